using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelnoTix.EmClient.Importer.Model;

namespace WelnoTix.EmClient.Importer.Transfer;

/// <summary>
/// Kopf eines Uebertragungspakets <c>.emcpaket</c>: ein ZIP-Archiv
/// aus <c>paket.json</c> mit den Vorlagen plus den Anhaengen je
/// Vorlage.
/// </summary>
public sealed record PackageInfo(
    int FormatVersion, DateTimeOffset Created,
    string Machine, string User, int ItemCount)
{
    /// <summary>
    /// Example: "01.02.2024 10:15 von PC1 (anna)"; without machine name the text falls back to
    /// "unbekanntem Rechner", without user the parentheses are left out.
    /// </summary>
    public string Herkunft =>
        $"{Created:g} von {(string.IsNullOrWhiteSpace(Machine) ? "unbekanntem Rechner" : Machine)}" +
        (string.IsNullOrWhiteSpace(User) ? "" : $" ({User})");
}

/// <summary>
/// Inhalt eines Pakets: Kopf plus die fertig geladenen Vorlagen
/// samt deren Anhaengen.
/// </summary>
public sealed record PackageContent(PackageInfo Info, List<ImportItem> Items);

/// <summary>
/// Schreiben und Lesen der Uebertragungspakete.
/// </summary>
public static class TransferPackage
{
    /// <summary>
    /// Version des Paketformats. Ist die Version eines Pakets hoeher,
    /// weist das Lesen es mit einer verstaendlichen Meldung ab.
    /// </summary>
    public const int CurrentFormatVersion = 1;

    public const string FileExtension = ".emcpaket";

    /// <summary>Filter fuer Datei-Dialoge.</summary>
    public static string FileFilter =>
        "eM-Client-Paket (*.emcpaket)|*.emcpaket|Alle Dateien (*.*)|*.*";

    const string HeaderEntry = "paket.json";
    const string AttachmentFolder = "anhaenge";

    static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        // Umlaute bleiben lesbar statt als \u00FC escaped zu werden.
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// Schreibt die Vorlagen als Paket. Geschrieben wird erst in eine
    /// Nebendatei, die erst auf Erfolg an ihren Namen tritt: ein
    /// abgebrochener Export laesst kein halbes Paket zurueck.
    /// </summary>
    public static void Write(string path, IReadOnlyList<ImportItem> items)
    {
        var header = new PackageFile
        {
            FormatVersion = CurrentFormatVersion,
            Erstellt = DateTimeOffset.Now,
            Rechner = Environment.MachineName,
            Benutzer = Environment.UserName,
        };

        // The side file sits next to the target so the final move stays on the same volume; a
        // leftover .tmp from an earlier crash is overwritten by File.Create.
        var temporary = path + ".tmp";
        try
        {
            using (var file = File.Create(temporary))
            using (var archive = new ZipArchive(file, ZipArchiveMode.Create))
            {
                var attachmentNumber = 0;
                foreach (var item in items)
                {
                    var packageItem = new PackageItem
                    {
                        Name = item.Name,
                        Art = (int)item.Kind,
                        Betreff = item.Subject,
                        Body = item.Body,
                        Styles = item.Styles,
                        Bilder = item.ImageCount,
                    };

                    foreach (var attachment in item.Attachments)
                    {
                        // Der Inhalt liegt als eigener Eintrag im Archiv;
                        // der Kopf verweist darauf.
                        var entryName = $"{AttachmentFolder}/" +
                            $"{++attachmentNumber:D4}-{SafeName(attachment.FileName)}";
                        using (var stream = archive
                                   .CreateEntry(entryName, CompressionLevel.Optimal).Open())
                        {
                            stream.Write(attachment.Content);
                        }

                        packageItem.Anhaenge.Add(new PackageAttachment
                        {
                            Eintrag = entryName,
                            Dateiname = attachment.FileName,
                            ContentId = attachment.ContentId,
                            ContentType = attachment.ContentType,
                        });
                    }

                    header.Elemente.Add(packageItem);
                }

                // The header is written last because it lists the entry names assigned while the
                // attachments were being added.
                using (var stream = archive
                           .CreateEntry(HeaderEntry, CompressionLevel.Optimal).Open())
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(JsonSerializer.Serialize(header, Options));
                }
            }

            // The move happens only after the archive and file streams are disposed, so the
            // central directory is complete; with overwrite an existing package at the target path
            // is replaced only on success.
            File.Move(temporary, path, overwrite: true);
        }
        catch
        {
            try
            {
                File.Delete(temporary);
            }
            catch (IOException)
            {
                // Die Nebendatei bleibt; Aufraeumen ist Komfort.
            }

            // Rethrowing keeps the original exception; a failed delete must not hide why the
            // export failed.
            throw;
        }
    }

    /// <summary>
    /// Liest nur den Kopf des Pakets, ohne die Vorlagen zu laden.
    /// </summary>
    public static PackageInfo ReadInfo(string path)
    {
        using var archive = ZipFile.OpenRead(path);
        return ToInfo(ReadHeader(archive));
    }

    /// <summary>
    /// Laedt das ganze Paket. Die Vorlagen erhalten als Quelle den
    /// Dateinamen des Pakets. Ein fehlender Anhang oder eine unbekannte
    /// Art (dann als Vorlage) wird zum Eintrag mit Fehler - die
    /// uebrigen Vorlagen bleiben importierbar.
    /// </summary>
    public static PackageContent Read(string path)
    {
        using var archive = ZipFile.OpenRead(path);
        var header = ReadHeader(archive);

        var source = Path.GetFileName(path);
        var items = new List<ImportItem>();
        foreach (var packageItem in header.Elemente)
        {
            // Art is stored as a plain int; a value this build does not know falls back to
            // Template and is flagged, so the rest of the package stays importable.
            var knownKind = Enum.IsDefined(typeof(ItemKind), packageItem.Art);
            var item = new ImportItem
            {
                Name = packageItem.Name,
                Kind = knownKind ? (ItemKind)packageItem.Art : ItemKind.Template,
                SourceLabel = source,
                Body = packageItem.Body,
                Styles = packageItem.Styles,
                Subject = packageItem.Betreff,
                ImageCount = packageItem.Bilder,
            };
            if (!knownKind)
            {
                item.Error = $"Unbekannte Art {packageItem.Art} - vermutlich aus einer neueren Version.";
            }

            foreach (var attachment in packageItem.Anhaenge)
            {
                var entry = archive.GetEntry(attachment.Eintrag);
                if (entry is null)
                {
                    // ??= keeps the first error only: an unknown kind or an earlier missing
                    // attachment is not overwritten.
                    item.Error ??= $"Anhang fehlt im Paket: {attachment.Dateiname}";
                    continue;
                }

                using var stream = entry.Open();
                using var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                item.Attachments.Add(new ItemAttachment
                {
                    FileName = attachment.Dateiname,
                    Content = buffer.ToArray(),
                    ContentId = attachment.ContentId,
                    ContentType = attachment.ContentType,
                });
            }

            items.Add(item);
        }

        // The count passed is the number of items actually loaded, which equals the header list
        // since every element is added even with an error.
        return new PackageContent(ToInfo(header, items.Count), items);
    }

    /// <summary>
    /// Liest <c>paket.json</c> und prueft die Formatversion.
    /// </summary>
    static PackageFile ReadHeader(ZipArchive archive)
    {
        var entry = archive.GetEntry(HeaderEntry)
            ?? throw new InvalidDataException("Die Datei ist kein Übertragungspaket - der Eintrag paket.json fehlt.");
        using var stream = entry.Open();
        // Deserialize returns null for a JSON literal null, which is treated as a damaged package.
        var header = JsonSerializer.Deserialize<PackageFile>(stream, Options)
            ?? throw new InvalidDataException("Das Paket ist leer oder beschädigt.");
        // Only newer versions are rejected; older or zero versions are read with the current model
        // and missing properties keep their defaults.
        if (header.FormatVersion > CurrentFormatVersion)
        {
            throw new InvalidDataException(
                $"Das Paket wurde mit einer neueren Programmversion erstellt (Format {header.FormatVersion}). " +
                "Bitte zuerst den Importer aktualisieren.");
        }

        return header;
    }

    /// <summary>
    /// Baut die Paketangaben aus dem gelesenen Kopf.
    /// </summary>
    static PackageInfo ToInfo(PackageFile header, int? itemCount = null) =>
        new(header.FormatVersion, header.Erstellt, header.Rechner, header.Benutzer,
            itemCount ?? header.Elemente.Count);

    /// <summary>
    /// Bereinigt einen Dateinamen fuer den ZIP-Eintrag - nur die letzte
    /// Pfadkomponente bleibt, alle in Dateinamen unzulaessigen Zeichen
    /// werden ersetzt.
    /// </summary>
    static string SafeName(string name)
    {
        // Backslashes are turned into slashes first so Windows paths are cut to their last
        // component on every platform, e.g. "C:\\x\\a.pdf" becomes "a.pdf".
        var simple = Path.GetFileName(name.Replace('\\', '/'));
        if (string.IsNullOrWhiteSpace(simple))
        {
            // An empty or path-only name such as "dir/" still yields a usable entry name.
            return "anhang";
        }

        // Invalid characters depend on the running platform, so the same name can be cleaned
        // differently on Windows and elsewhere.
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            simple = simple.Replace(invalid, '_');
        }

        return simple;
    }

    /// <summary>
    /// Wire-Format des Pakets.
    /// </summary>
    sealed class PackageFile
    {
        /// <summary>
        /// Property names are written in camelCase, so these names are part of the file format;
        /// renaming one breaks reading older packages.
        /// </summary>
        public int FormatVersion { get; set; }
        public DateTimeOffset Erstellt { get; set; }
        public string Rechner { get; set; } = "";
        public string Benutzer { get; set; } = "";
        public List<PackageItem> Elemente { get; set; } = [];
    }

    sealed class PackageItem
    {
        public string Name { get; set; } = "";
        public int Art { get; set; }
        public string Betreff { get; set; } = "";
        public string Body { get; set; } = "";
        public string Styles { get; set; } = "";
        public int Bilder { get; set; }
        public List<PackageAttachment> Anhaenge { get; set; } = [];
    }

    sealed class PackageAttachment
    {
        /// <summary>
        /// Archive entry name as written by Write; Read looks the content up by exactly this
        /// string.
        /// </summary>
        public string Eintrag { get; set; } = "";
        public string Dateiname { get; set; } = "";
        public string? ContentId { get; set; }
        public string? ContentType { get; set; }
    }
}
