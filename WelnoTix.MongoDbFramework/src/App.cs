using System.Collections.Concurrent;
using System.Linq.Expressions;
using System;
using MongoDB.Driver.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;
using MongoDB.Bson.Serialization.Conventions;
using System.IO;
using System.Text.RegularExpressions;

namespace WelnoTix.MongoDbFramework;

/// <summary>
/// Ausnahmeklasse für schreibgeschützte Repositories.
/// Wird geworfen, wenn versucht wird, Schreiboperationen auf schreibgeschützte Repositories auszuführen.
/// </summary>
/// <remarks>
/// Repositories werden als schreibgeschützt markiert, indem das <see cref="ReadOnlyAttribute"/> auf die Klasse
/// angewendet wird. Alle Schreiboperationen (Insert, Update, Delete) werden dann verhindert und
/// stattdessen diese Ausnahme geworfen.
/// </remarks>
public class RepositoryReadOnlyException : InvalidOperationException
{
    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="RepositoryReadOnlyException"/> Klasse.
    /// </summary>
    /// <param name="repositoryName">Der Name des schreibgeschützten Repositories.</param>
    /// <param name="reason">Der Grund, warum Schreiboperationen verweigert wurden.</param>
    public RepositoryReadOnlyException(string repositoryName, string reason)
        : base($"Das Repository '{repositoryName}' ist schreibgeschützt ({reason}). " +
               $"Schreiboperationen (Insert, Update, Delete) sind nicht erlaubt.")
    {
    }
}

/// <summary>
/// Client-Pool, der Verbindungs-Strings (Netzwerkadressen wie z. B. "mongodb://host:port")
/// einmal pro Anwendung auf einen einzelnen Client abbildet.
/// </summary>
public static class MongoClientPool
{
    /// <summary>
    /// Keyed by the exact connection string, so two strings that differ only in spacing or option
    /// order get separate clients. Entries are never removed, so each client lives for the rest of
    /// the process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, IMongoClient> Clients = new();

    /// <summary>
    /// Gibt den gemeinsam genutzten <see cref="IMongoClient"/> für einen Verbindungs-String
    /// zurück. Nutzt <c>GetOrAdd</c> für thread-sicheres Lazy-Initialisieren.
    /// </summary>
    public static IMongoClient GetClient(string connectionString) =>
        Clients.GetOrAdd(connectionString ?? string.Empty,
            cs => new MongoClient(cs));
}
/// <summary>
/// MongoDB-Bucket für die Verwaltung von GridFS-Dateien mit SVG-Unterstützung.
/// </summary>
/// <remarks>
/// Diese Klasse stellt einen speziellen MongoDB-Bucket für die Verwaltung von Dateien bereit,
/// einschließlich spezieller Unterstützung für SVG-Dateien. SVG-Dateien werden mit korrekten
/// Content-Type-Headern gespeichert und können heruntergeladen werden.
/// </remarks>
public class MongoBucket
{
    private readonly MongoDbConfiguration config;
    protected readonly DbConnection connection;
    protected readonly IMongoDatabase database;

    /// <summary>
    /// Chunk-Größe für die Speicherung. Standardwert: 255 KB.
    /// </summary>
    [BsonElement("chunkSizeBytes")]
    public int ChunkSizeBytes { get; set; } = 255 * 1024;

    /// <summary>
    /// Initialisiert eine neue Instanz der MongoBucket-Klasse.
    /// </summary>
    /// <param name="mongoDbContext">Der Kontext mit der Datenbankverbindung</param>
    public MongoBucket(MongoDbContext mongoDbContext)
    {
        // Connection lookup order: first the context's own MongoConnectionName attribute, then the
        // one on this bucket type, and with neither the first configured connection.
        MongoConnectionNameAttribute? connectionName;
        MongoCollectionNameAttribute? collectionName;

        connectionName =  (mongoDbContext.GetType().GetCustomAttributes(typeof(MongoConnectionNameAttribute), true)
                .FirstOrDefault() as MongoConnectionNameAttribute);
        if (connectionName == null)
            connectionName = (this.GetType().GetCustomAttributes(typeof(MongoConnectionNameAttribute), true)
                .FirstOrDefault() as MongoConnectionNameAttribute);

        // First() throws when Connections is empty and no attribute is present. With an attribute,
        // a name that matches nothing leaves connection null for the check below.
        connection = connectionName == null ? mongoDbContext.Connections.First() : mongoDbContext.Connections.FirstOrDefault(c => c.Name == connectionName.ConnectionName);
        // Read here but not used further in this constructor; the bucket name comes from Name
        // instead.
        collectionName = (this.GetType().GetCustomAttributes(typeof(MongoCollectionNameAttribute), true)
                .FirstOrDefault() as MongoCollectionNameAttribute);

        if (connection == null)
        {
            // Reached only when an attribute named a connection, because the First() branch either
            // returns a value or throws, so connectionName is not null here.
            throw new Exception("Connection " + connectionName!.ConnectionName + " not defined in configuration.");
        }

        // Shares the pooled client for this server string, so every bucket and context on the same
        // server reuses one client.
        var client = MongoClientPool.GetClient(connection.Server);
        database = client.GetDatabase(connection.Database);
    }

    /// <summary>
    /// Name des Buckets. 
    /// </summary>
    [BsonElement("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gibt den GridFS-Bucket für diese MongoDB-Erweiterungsklasse zurück.
    /// </summary>
    public GridFSBucket Bucket 
    {
        // Builds a new GridFSBucket on every access, so changes to Name or ChunkSizeBytes apply to
        // the next call. One upload reads this property twice, for the name check and for the
        // upload.
        get => FSBasket(database);
    }

    /// <summary>
    /// Gibt einen vollständig konfigurierten GridFS-Bucket für diese MongoDB-Erweiterungsklasse zurück.
    /// </summary>
    /// <param name="database">Die MongoDB-Datenbank, zu der der Bucket gehört</param>
    /// <returns>Ein konfigurierter <see cref="GridFSBucket"/></returns>
    public GridFSBucket FSBasket(IMongoDatabase database)
    {
        if (database == null)
            throw new ArgumentNullException(nameof(database));

        // Majority write concern and primary reads let a file written here be found right away by
        // the existence check and the download, which both read from the primary.
        var bucketOptions = new GridFSBucketOptions
        {
            BucketName = Name,
            ChunkSizeBytes = ChunkSizeBytes,
            WriteConcern = WriteConcern.WMajority,
            ReadPreference = ReadPreference.Primary
        };

        return new GridFSBucket(database, bucketOptions);
    }

    /// <summary>
    /// Gibt einen vollständig konfigurierten GridFS-Bucket für diese MongoDB-Erweiterungsklasse zurück.
    /// </summary>
    /// <param name="database">Die MongoDB-Datenbank, zu der der Bucket gehört</param>
    /// <param name="customBucketName">Der spezifische Bucket-Name, der verwendet werden soll</param>
    /// <returns>Ein konfigurierter <see cref="GridFSBucket"/></returns>
    public GridFSBucket FSBasket(IMongoDatabase database, string customBucketName)
    {
        if (database == null)
            throw new ArgumentNullException(nameof(database));

        // A null or empty customBucketName falls back to Name.
        var bucketOptions = new GridFSBucketOptions
        {
            BucketName = string.IsNullOrEmpty(customBucketName) ? Name : customBucketName,
            ChunkSizeBytes = ChunkSizeBytes,
            WriteConcern = WriteConcern.WMajority,
            ReadPreference = ReadPreference.Primary
        };

        return new GridFSBucket(database, bucketOptions);
    }

    /// <summary>
    /// Lädt einen Datei-Datenstrom aus einem Byte-Array in den GridFS-Speicher.
    /// </summary>
    /// <param name="filename">Der zu verwendende Dateiname</param>
    /// <param name="source">Das Quell-Byte-Array mit Dateiinhalt</param>
    /// <param name="options">Upload-Optionen (optional)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>Ein <see cref="UploadResult"/> mit ObjectId und eindeutigem FileName</returns>
    public async Task<UploadResult> UploadFromBytesAsync(
        string filename,
        byte[] source,
        string extension,
        string targetfilename = null,
        GridFSUploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(filename))
            throw new ArgumentNullException(nameof(filename));

        if (source == null)
            throw new ArgumentNullException(nameof(source));

        // When no target name is given, the stored name is the bare file name without extension.
        // For "a/logo.svg" called from UploadFromFileAsync, that is "logo".
        if (string.IsNullOrEmpty(targetfilename))
        {
            targetfilename = filename;
        }

        // Upload-Options konfigurieren
        var uploadOptions = options ?? new GridFSUploadOptions();

        // Metadaten hinzufügen
        uploadOptions.Metadata = uploadOptions.Metadata ?? new BsonDocument();
        // The content type comes only from the extension argument, matched case-insensitively, so
        // ".SVG" is stored as image/svg+xml. targetfilename is not looked at.
        uploadOptions.Metadata["ContentType"] = GetContentType(targetfilename, extension);
        // Caller-supplied options are changed in place, so passing the same options object to
        // several uploads reuses and overwrites its Metadata.
        uploadOptions.Metadata["OriginalSize"] = source.Length;
        uploadOptions.Metadata["UploadedAt"] = DateTime.UtcNow;

        // Eindeutigen Dateinamen generieren
        var uniqueFilename = await GetUniqueFilenameAsync(Bucket, targetfilename, cancellationToken);

        // Upload mit Byte-Array durchführen
        var fileId = await Bucket.UploadFromBytesAsync(
            uniqueFilename,
            source,
            uploadOptions,
            cancellationToken);

        // Reads ContentType back from Metadata, so it reflects the value just set above, not
        // anything the caller put in beforehand.
        return new UploadResult
        {
            FileId = fileId.ToString(),
            FileName = uniqueFilename,
            ContentType = uploadOptions.Metadata["ContentType"]!.ToString()!,
            FileSize = source.Length
        };
    }

    /// <summary>
    /// Prüft, ob eine Datei ein SVG ist.
    /// </summary>
    private bool IsSvgFile(string filename)
    {
        return filename.EndsWith(".svg", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ermittelt den Content-Type basierend auf der Dateiendung.
    /// </summary>
    private string GetContentType(string filename, string extension)
    {
        // The extension must include the leading dot, as Path.GetExtension returns it. "svg"
        // without the dot falls to octet-stream.
        return extension?.ToLowerInvariant() switch
        {
            ".svg" => "image/svg+xml",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".pdf" => "application/pdf",
            ".txt" => "text/plain",
            ".json" => "application/json",
            ".xml" => "application/xml",
            _ => "application/octet-stream"
        };
    }

    /// <summary>
    /// Validiert SVG-Inhalt und ergänzt bei Bedarf die XML-Deklaration.
    /// </summary>
    private byte[] ValidateAndSanitizeSvg(byte[] source)
    {
        try
        {
            // UTF-8 decoding does not throw on invalid bytes; it replaces them. The only failure
            // here is the missing <svg tag, which is wrapped again by the catch below.
            var svgContent = System.Text.Encoding.UTF8.GetString(source);

            // Basis-Validierung: Prüfe auf gültige SVG-Struktur
            if (!svgContent.Contains("<svg", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Die Datei enthält kein gültiges SVG-Format.");
            }

            // Stelle sicher, dass ein korrektes XML-Declaration vorhanden ist
            if (!svgContent.StartsWith("<?xml"))
            {
                // The check is case-sensitive and checks the very start of the text. A leading BOM
                // or whitespace makes it fail, and a second declaration is then prepended.
                svgContent = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + svgContent;
            }

            return System.Text.Encoding.UTF8.GetBytes(svgContent);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"SVG-Validierung fehlgeschlagen: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Entfernt potenziell gefährliche Inhalte aus SVG.
    /// </summary>
    private string RemoveMaliciousContent(string svgContent)
    {
        // Entferne <script> Tags
        svgContent = Regex.Replace(svgContent, @"<script[^>]*>.*?</script>", "",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Entferne Event-Handler
        svgContent = Regex.Replace(svgContent, @"\s*on\w+\s*=\s*[""'][^""']*[""']", "",
            RegexOptions.IgnoreCase);

        return svgContent;
    }

    /// <summary>
    /// Lädt eine SVG-Datei aus GridFS herunter mit korrekten Headern.
    /// </summary>
    /// <param name="fileId">Die ObjectId der Datei</param>
    /// <returns>Tuple mit Byte-Array und erkanntem ContentType</returns>
    public async Task<(byte[] fileData, string contentType)> DownloadSvgAsync(ObjectId fileId, CancellationToken cancellationToken = default)
    {
        // Datei aus GridFS laden
        var fileData = await Bucket.DownloadAsBytesAsync(fileId, null, cancellationToken);

        // Metadaten abrufen
        var filter = Builders<GridFSFileInfo>.Filter.Eq(f => f.Id, fileId);
        var fileInfo = await Bucket.Find(filter).FirstOrDefaultAsync(cancellationToken);
        // If the file record or its ContentType is missing, image/svg+xml is assumed. The bytes
        // are downloaded first, so an unknown id fails there before this lookup runs.
        var contentType = fileInfo?.Metadata?["ContentType"]?.ToString() ?? "image/svg+xml";

        return (fileData, contentType);
    }

    /// <summary>
    /// Generiert einen eindeutigen Dateinamen im Bucket.
    /// </summary>
    private async Task<string> GetUniqueFilenameAsync(
        GridFSBucket bucket,
        string filename,
        CancellationToken cancellationToken = default)
    {
        // Appends a counter until the name is free. For "logo" with "logo" and "logo_1" taken, it
        // returns "logo_2". Check and upload are separate steps, so two uploads running at once
        // can end up with the same name.
        var candidateFilename = filename;
        var counter = 1;

        while (await FileExistsAsync(bucket, candidateFilename, cancellationToken))
        {
            // The suffix goes after the whole name, including any extension, as in "a.png_1".
            candidateFilename = $"{filename}_{counter}";
            counter++;
        }

        return candidateFilename;
    }

    /// <summary>
    /// Prüft, ob eine Datei mit dem gegebenen Namen im Bucket existiert.
    /// </summary>
    private async Task<bool> FileExistsAsync(
        GridFSBucket bucket,
        string filename,
        CancellationToken cancellationToken = default)
    {
        // An exact, case-sensitive match on the stored filename, counting all revisions with that
        // name.
        var filter = Builders<GridFSFileInfo>.Filter.Eq(x => x.Filename, filename);
        var files = await bucket.FindAsync(filter, null, cancellationToken);
        return await files.AnyAsync(cancellationToken);
    }

    /// <summary>
    /// Lädt eine Datei von einem lokalen Dateisystempfad in den GridFS-Speicher.
    /// </summary>
    /// <param name="localFileName">Der vollständige Pfad zur Datei auf dem lokalen System</param>
    /// <param name="targetFileName">Der Name/Titel, der in GridFS für diese Datei verwendet werden soll (optional, standardmäßig der Dateiname)</param>
    /// <param name="options">Upload-Optionen (optional)</param>
    /// <param name="cancellationToken">Cancellation Token für die Operation</param>
    /// <returns>Ein <see cref="UploadResult"/> mit der ObjectId und dem tatsächlich verwendeten FileName in GridFS</returns>
    public async Task<UploadResult> UploadFromFileAsync(
        string localFileName,
        string? targetFileName = null,
        GridFSUploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        // Computed before the null check. GetFileNameWithoutExtension and GetExtension return null
        // for null input rather than throwing, so the check below still raises
        // ArgumentNullException.
        var filename = Path.GetFileNameWithoutExtension(localFileName);
        var extension = Path.GetExtension(localFileName);

        if (string.IsNullOrEmpty(localFileName))
            throw new ArgumentNullException(nameof(localFileName));

        if (!File.Exists(localFileName))
            throw new FileNotFoundException($"Die Datei '{localFileName}' wurde nicht gefunden.", localFileName);


        // Dateiinhalt als Byte-Array laden
        var source = await File.ReadAllBytesAsync(localFileName, cancellationToken);

        // Upload mit Byte-Array durchführen
        return  await UploadFromBytesAsync(
            filename,
            source,
            extension,
            targetFileName,
            options,
            cancellationToken);
    }

    /// <summary>
    /// Lädt mehrere Dateien aus einem Verzeichnis hoch, wobei der Dateiname als Basis für den GridFS-Name verwendet wird.
    /// </summary>
    /// <param name="localDirectoryName">Der Pfad zum lokalen Verzeichnis</param>
    /// <param name="extension">Dateiendung (z.B. "*.png", "*.pdf" oder "*" für alle)</param>
    /// <param name="options">Upload-Optionen (optional)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>Dictionary mit LocalFileName als Schlüssel und UploadResult als Wert</returns>
    public async Task<Dictionary<string, UploadResult>> UploadDirectoryFromBytesAsync(
        string localDirectoryName,
        bool autoFileName = false,
        string extension = "*",
        GridFSUploadOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(localDirectoryName))
            throw new ArgumentNullException(nameof(localDirectoryName));

        if (!Directory.Exists(localDirectoryName))
            throw new DirectoryNotFoundException($"Das Verzeichnis '{localDirectoryName}' wurde nicht gefunden.");

        var results = new Dictionary<string, UploadResult>();
        // Lower-cased only for building the pattern. Each file's own extension is used for the
        // content type, and "LOGO.PNG" gets image/png.
        extension = extension.ToLower();

        // Dateimuster bestimmen
        var searchPattern = extension == "*" ? "*.*" : (extension.StartsWith("*.") ? extension : $"*.{extension.TrimStart('.')}");

        // Alle passenden Dateien im Verzeichnis finden
        var files = Directory.GetFiles(localDirectoryName, searchPattern);

        foreach (var file in files)
        {
            // Cancellation is checked between files, so files already uploaded stay stored and are
            // not in the returned dictionary when it throws.
            cancellationToken.ThrowIfCancellationRequested();

            // Dateiname ohne Verzeichnis-Pfad extrahieren (als GridFS-Basis-Name verwenden)
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(file);

            // Upload der Datei mit dem Dateinamen als GridFS-Name
            var result = await UploadFromFileAsync(
                file,
                autoFileName ? ObjectId.GenerateNewId().ToString() : filenameWithoutExtension,
                options,
                cancellationToken);

            // Speichere den Upload-Ergebnis mit dem lokalen Pfad als Schlüssel
            results.Add(file, result);
        }

        return results;
    }
}

/// <summary>
/// Repräsentiert das Ergebnis eines Upload-Vorgangs.
/// </summary>
public class UploadResult
{
    /// <summary>
    /// ObjectId der hochgeladenen Datei in GridFS.
    /// </summary>
    public string? FileId { get; set; }

    public string? LocalFileName  { get; set; }

    /// <summary>
    /// Eindeutiger Dateiname in GridFS (wird automatisch angepasst falls der Name bereits existiert).
    /// </summary>
    public string? FileName { get; set; }

    /// <summary>
    /// Erkannter oder gesetzter ContentType der Datei.
    /// </summary>
    public string? ContentType { get; set; }

    /// <summary>
    /// Größe der hochgeladenen Datei in Bytes.
    /// </summary>
    public long FileSize { get; set; }
}


/// <summary>
/// Abstrakte Basisklasse für MongoDB-Datenbankkontakte.
/// </summary>
/// <remarks>
/// Diese Klasse stellt die Grundinfrastruktur für MongoDB-Verbindungen bereit, einschließlich
/// Konventions-Registrierung und Verbindungsverwaltung. Sie sollte für spezifische
/// Datenbankimplementierungen erweitert werden.
/// </remarks>
public abstract class MongoDbContext : IMongoDbContext
{
    private readonly MongoDbConfiguration config;
    private List<DbConnection> connections;

    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="MongoDbContext"/> Klasse.
    /// </summary>
    /// <param name="config">Die MongoDB-Konfiguration mit Verbindungszeichenfolge und Datenbank-Details</param>
    /// <remarks>
    /// Der Konstruktor übernimmt die konfigurierten Verbindungen und registriert Serialisierungskonventionen.
    /// </remarks>
    public MongoDbContext(MongoDbConfiguration config)
    {
        this.connections = config.Connections;
        RegisterConventions();
    }

    /// <summary>
    /// Conventions are registered once per process because ConventionRegistry is global.
    /// Registering again on each context creation would pile up duplicate packs.
    /// </summary>
    private static bool conventionsRegistered = false;
    private static readonly object lockObject = new object();

    private static void RegisterConventions()
    {
        if (!conventionsRegistered)
        {
            lock (lockObject)
            {
                if (!conventionsRegistered)
                {
                    var pack = new ConventionPack
                    {
                        new DateTimeAsLocalConvention()
                    };

                    // The filter t => true applies local-time DateTime deserialization to every
                    // type, including types outside this library.
                    ConventionRegistry.Register("DateTimeConventions", pack, t => true);
                    conventionsRegistered = true;
                }
            }
        }
    }

    /// <summary>
    /// Gibt den MongoDB-Client für diese Datenbankverbindung zurück.
    /// </summary>
    /// <returns>Der <see cref="MongoClient"/> für die aktuelle Datenbankverbindung.</returns>
    public IMongoClient GetMongoClient()
    {
        // Unlike MongoBucket, there is no fallback to the first connection. A context without the
        // attribute throws NullReferenceException inside the lambda instead of the message below.
        var connectionName = (this.GetType().GetCustomAttributes(typeof(MongoConnectionNameAttribute), true)
                .FirstOrDefault() as MongoConnectionNameAttribute);

        var conn = connections.FirstOrDefault(c => c.Name == connectionName!.ConnectionName);
        if (conn == null)
        {
            throw new Exception($"Connection with name '{connectionName!.ConnectionName}' not found.");
        }

        return MongoClientPool.GetClient(conn.Server);
    }

    /// <summary>
    /// Gibt den Datenbanknamen für diese Datenbankverbindung zurück.
    /// </summary>
    /// <returns>Der Datenbankname des MongoDB-Servers.</returns>
    public string GetDatabaseName()
    {
        var connectionName = (this.GetType().GetCustomAttributes(typeof(MongoConnectionNameAttribute), true)
                .FirstOrDefault() as MongoConnectionNameAttribute);

        var conn = connections.FirstOrDefault(c => c.Name == connectionName!.ConnectionName);
        if (conn == null)
        {
            throw new Exception($"Connection with name '{connectionName!.ConnectionName}' not found.");
        }

        return conn.Database;
    }

    /// <summary>
    /// The list is shared with the configuration object given to the constructor, so changes
    /// through this property are seen by every context built from the same configuration.
    /// </summary>
    public List<DbConnection> Connections
    {
        get => connections;
        set => connections = value;
    }
}
