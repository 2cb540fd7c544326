/*
 * Reads and writes the two SQLite files that hold signatures, text snippets and templates, so that
 * items from elsewhere can be compared with what is already stored and then inserted or
 * overwritten. ReadAll turns rows from both files into ImportItem objects. MatchAgainstExisting
 * marks each candidate as new, existing or locked by kind and name. Import backs up the files and
 * then writes the selected items. Every method opens its own unpooled connection and disposes it
 * before returning, and each reads the table's column list from the live schema, so queries and
 * inserts can leave out columns a given database lacks.
 */
using System.Data;
using WelnoTix.EmClient.Importer.Model;
using Microsoft.Data.Sqlite;

namespace WelnoTix.EmClient.Importer.Target;

/// <summary>
/// Die beiden SQLite-Datenbanken von eM Client, die fuer Vorlagen und
/// Textbausteine benutzt werden:
/// <list type="bullet">
/// <item><c>snippets.dat</c> - Signaturen (Type 0) und Textbausteine (Type 1)</item>
/// <item><c>templates.dat</c> - Vorlagen (Type 100) mit Inhalt und Anhaengen</item>
/// </list>
/// 
/// Standardort:
/// <list type="bullet">
/// <item><b>Windows</b>: <c>%APPDATA%\eM Client</c></item>
/// <item><b>macOS</b>: <c>~/Library/Application Support/eM Client</c></item>
/// </list>
/// 
/// Die Datenbanken werden nicht offen gehalten - der Importer oeffnet sie nur
/// kurz und gibt die Verbindung sofort wieder frei.
/// </summary>
public sealed class EmClientDatabase
{
    /// <summary>
    /// Values of the Snippets type column. Templates have no such column and are given type 100 in
    /// code, so one ExistingEntry list can hold all three kinds.
    /// </summary>
    private const int TypeSignature = 0;
    private const int TypeSnippet = 1;

    /// <summary>Der Anwendungsordner. Aus <see cref="DefaultFolder"/> oder vom Aufrufer vorgegeben.</summary>
    public string Folder { get; }

    /// <summary>
    /// A null folder falls back to DefaultFolder; a given folder is used as is, without checking
    /// that it exists.
    /// </summary>
    public EmClientDatabase(string? folder = null)
    {
        Folder = folder ?? DefaultFolder;
    }

    /// <summary>
    /// Der Standardordner von eM Client: unter macOS
    /// <c>~/Library/Application Support/eM Client</c>, sonst
    /// <c>%APPDATA%\eM Client</c>.
    /// </summary>
    public static string DefaultFolder => OperatingSystem.IsMacOS()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "eM Client")
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "eM Client");

    /// <summary>
    /// Both paths are built from Folder on every access, so they always follow the folder chosen in
    /// the constructor.
    /// </summary>
    public string SnippetsPath => Path.Combine(Folder, "snippets.dat");
    public string TemplatesPath => Path.Combine(Folder, "templates.dat");

    /// <summary>Ob die Datenbank <c>snippets.dat</c> vorhanden ist.</summary>
    public bool IsAvailable => File.Exists(SnippetsPath);

    /// <summary>
    /// Die Prozessnamen von eM Client: <c>MailClient</c>, unter macOS zusaetzlich <c>eM Client</c>.
    /// </summary>
    private static string[] ProcessNames => OperatingSystem.IsMacOS()
        ? ["eM Client", "MailClient"]
        : ["MailClient"];

    /// <summary>
    /// Ob eM Client auf diesem Computer bereits laeuft.
    /// </summary>
    public static bool IsRunning =>
        ProcessNames.Any(name => System.Diagnostics.Process.GetProcessesByName(name).Length > 0);

    /// <summary>
    /// Bittet jede laufende eM-Client-Instanz, ihr Hauptfenster zu schliessen.
    /// </summary>
    public static void ActivateRunningInstance()
    {
        // CloseMainWindow only posts a close request and does not wait for the process to exit. A
        // process that exits before the call throws InvalidOperationException, which is swallowed
        // so the remaining processes are still asked.
        foreach (string name in ProcessNames)
        {
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(name))
            {
                try { process.CloseMainWindow(); }
                catch (InvalidOperationException) { }
            }
        }
    }

    /// <summary>Die vorhandenen Signaturen und Textbausteine.</summary>
    public List<ExistingEntry> ReadSnippets()
    {
        var entries = new List<ExistingEntry>();
        // A missing file gives an empty list, not an error, so callers see the same thing as an
        // empty store.
        if (!File.Exists(SnippetsPath)) return entries;

        using var connection = Open(SnippetsPath, readOnly: true);
        // The columns are read first so that a database without dataSource gets a NULL literal in
        // its place; the SELECT then always has seven columns and dataSource is at index 6.
        var columns = GetColumns(connection, "Snippets");
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT id, uniqueId, type, name, body, styles, "
                            + OptionalColumn(columns, "dataSource") + " FROM Snippets";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // The constructor takes dataSource before body and styles, so the reader indexes do
            // not run in order. A NULL body or styles becomes an empty string, and a NULL
            // dataSource becomes 4 through ResolveDataSource.
            entries.Add(new ExistingEntry(
                reader.GetInt64(0),
                reader.GetString(1),
                reader.GetInt32(2),
                reader.GetString(3),
                ResolveDataSource(reader.IsDBNull(6) ? null : reader.GetInt32(6)),
                reader.IsDBNull(4) ? "" : reader.GetString(4),
                reader.IsDBNull(5) ? "" : reader.GetString(5)));
        }
        return entries;
    }

    /// <summary>Die vorhandenen Vorlagen (einschliesslich des Inhalts).</summary>
    public List<ExistingEntry> ReadTemplates()
    {
        var entries = new List<ExistingEntry>();
        if (!File.Exists(TemplatesPath)) return entries;

        using var connection = Open(TemplatesPath, readOnly: true);
        var columns = GetColumns(connection, "Templates");
        using var command = connection.CreateCommand();
        // The LEFT JOIN keeps templates that have no TemplateContent row, and COALESCE turns their
        // missing body and styles into empty strings, so GetString at indexes 4 and 5 does not
        // meet NULL.
        command.CommandText = "SELECT t.id, t.uniqueId, t.name, "
                            + OptionalColumn(columns, "dataSource", "t.")
                            + ", COALESCE(c.body, ''), COALESCE(c.styles, '') "
                            + "FROM Templates t LEFT JOIN TemplateContent c ON c.parentId = t.id";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // The fixed type 100 matches the target type that MatchAgainstExisting uses for
            // templates.
            entries.Add(new ExistingEntry(
                reader.GetInt64(0),
                reader.GetString(1),
                100,
                reader.GetString(2),
                ResolveDataSource(reader.IsDBNull(3) ? null : reader.GetInt32(3)),
                reader.GetString(4),
                reader.GetString(5)));
        }
        return entries;
    }

    /// <summary>
    /// Alle Inhalte aus den beiden eM-Client-Datenbanken: Signaturen, Textbausteine und Vorlagen.
    /// </summary>
    public List<ImportItem> ReadAll()
    {
        var items = new List<ImportItem>();

        foreach (var entry in ReadSnippets())
        {
            // Rows with any type other than 0 or 1 are left out of the result.
            if (entry.Type != TypeSignature && entry.Type != TypeSnippet) continue;
            items.Add(ToItem(entry, entry.Type == TypeSignature ? ItemKind.Signature : ItemKind.Snippet));
        }

        // Subjects and attachments are loaded once, over their own connection, and then looked up
        // by template id inside the loop.
        var extras = ReadTemplateExtras();
        foreach (var entry in ReadTemplates())
        {
            var item = ToItem(entry, ItemKind.Template);
            // Templates without a subject row or attachment rows keep the ImportItem defaults.
            if (extras.Subjects.TryGetValue(entry.Id, out var subject)) item.Subject = subject;
            if (extras.Attachments.TryGetValue(entry.Id, out var attachments))
                item.Attachments.AddRange(attachments);
            items.Add(item);
        }

        return items;
    }

    /// <summary>
    /// Only the source label depends on IsServerManaged. Existing ids are not copied here, because
    /// MatchAgainstExisting sets them later.
    /// </summary>
    private static ImportItem ToItem(ExistingEntry entry, ItemKind kind) =>
        new()
        {
            Name = entry.Name,
            Kind = kind,
            SourceLabel = entry.IsServerManaged ? "eM Client (vom Server verwaltet)" : "eM Client",
            Body = entry.Body,
            Styles = entry.Styles,
            ImageCount = CountImages(entry.Body)
        };

    /// <summary>Betreff und Anhaenge der Vorlagen, getrennt von der Inhaltsabfrage gelesen.</summary>
    private TemplateExtras ReadTemplateExtras()
    {
        // Both dictionaries are keyed by Templates.id. A missing file returns them empty.
        var subjects = new Dictionary<long, string>();
        var attachments = new Dictionary<long, List<ItemAttachment>>();
        if (!File.Exists(TemplatesPath)) return new TemplateExtras(subjects, attachments);

        using var connection = Open(TemplatesPath, readOnly: true);

        using (var command = connection.CreateCommand())
        {
            // A NULL subject is stored as an empty string, so every template row has an entry.
            command.CommandText = "SELECT id, COALESCE(subject, '') FROM Templates";
            using var reader = command.ExecuteReader();
            while (reader.Read()) subjects[reader.GetInt64(0)] = reader.GetString(1);
        }

        // A SqliteException here, for example when the table or a column is missing, is swallowed.
        // Subjects are still returned, and attachments keep whatever rows were read before the
        // error.
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText =
                "SELECT parentId, contentId, contentType, FileName, Content FROM TemplateAttachment";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var parentId = reader.GetInt64(0);
                // Rows are grouped per parent template, and a list is created on the first row for
                // each parentId.
                if (!attachments.TryGetValue(parentId, out var list))
                    attachments[parentId] = list = [];
                // A NULL file name becomes "anhang", a NULL blob becomes an empty array, and
                // ContentId and ContentType stay null.
                list.Add(new ItemAttachment
                {
                    FileName = reader.IsDBNull(3) ? "anhang" : reader.GetString(3),
                    Content = reader.IsDBNull(4) ? [] : (byte[])reader.GetValue(4),
                    ContentId = reader.IsDBNull(1) ? null : reader.GetString(1),
                    ContentType = reader.IsDBNull(2) ? null : reader.GetString(2)
                });
            }
        }
        catch (SqliteException) { }

        return new TemplateExtras(subjects, attachments);
    }

    /// <summary>
    /// Counts case-insensitive occurrences of "&lt;img". Each search resumes four characters after
    /// the last hit, so "&lt;IMG a&gt;&lt;img b&gt;" gives 2 and an empty body gives 0.
    /// </summary>
    private static int CountImages(string body)
    {
        var count = 0;
        for (var index = body.IndexOf("<img", StringComparison.OrdinalIgnoreCase);
             index >= 0;
             index = body.IndexOf("<img", index + 4, StringComparison.OrdinalIgnoreCase))
            count++;
        return count;
    }

    /// <summary>Gleicht die gewaehlten Eintraege mit dem Bestand von eM Client ab.</summary>
    public void MatchAgainstExisting(IEnumerable<ImportItem> items)
    {
        // The existing entries are read once, from both files, before the loop.
        var existing = ReadSnippets().Concat(ReadTemplates()).ToList();
        foreach (var item in items)
        {
            // Every kind other than signature or snippet is compared against the template type
            // 100.
            var targetType = item.Kind switch
            {
                ItemKind.Signature => TypeSignature,
                ItemKind.Snippet => TypeSnippet,
                _ => 100
            };
            // Names are compared ignoring case under the current culture. If several entries share
            // a name and type, only the first one found is used.
            var match = existing.FirstOrDefault(entry => entry.Type == targetType
                && string.Equals(entry.Name, item.Name, StringComparison.CurrentCultureIgnoreCase));

            if (match == null)
            {
                // New items are preselected only when they are importable.
                item.Status = ItemStatus.New;
                item.Selected = item.IsImportable;
                continue;
            }

            // These fields make Import overwrite the stored row instead of inserting a new one.
            // Matches are never preselected, and server-managed ones are marked Locked.
            item.ExistingId = match.Id;
            item.ExistingUniqueId = match.UniqueId;
            item.ExistingBody = match.Body;
            item.ExistingStyles = match.Styles;
            item.Status = match.IsServerManaged ? ItemStatus.Locked : ItemStatus.Exists;
            item.Selected = false;
        }
    }

    /// <summary>Sicherungsordner fuer die Datenbanken.</summary>
    public static string BackupRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "WelnoTix", "EmClient.Importer", "Backups");

    /// <summary>Sichert die Datenbank(en) vor dem Einfuegen.</summary>
    public string CreateBackup(bool includeTemplates)
    {
        // The folder name has second resolution. Two backups within the same second share one
        // folder, and the copies then overwrite each other.
        var folder = Path.Combine(BackupRoot, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        Directory.CreateDirectory(folder);
        var paths = new List<string> { SnippetsPath };
        if (includeTemplates) paths.Add(TemplatesPath);

        foreach (var path in paths)
        {
            // -wal und -shm gehoeren zur Datenbank und werden mitgesichert.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                // Any file in the list that does not exist, including the database file itself, is
                // skipped silently.
                var source = path + suffix;
                if (File.Exists(source)) File.Copy(source, Path.Combine(folder, Path.GetFileName(source)), overwrite: true);
            }
        }
        return folder;
    }

    /// <summary>Fuegt die gewaehlten Eintraege ein.</summary>
    public ImportReport Import(IReadOnlyList<ImportItem> items, IProgress<string>? progress = null)
    {
        // Only items that are both selected and importable are written. Signatures and snippets go
        // to snippets.dat, templates to templates.dat.
        var chosen = items.Where(i => i.Selected && i.IsImportable).ToList();
        var errors = new List<string>();
        var inserted = 0;
        var updated = 0;
        var failed = 0;

        var snippets = chosen.Where(i => i.Kind != ItemKind.Template).ToList();
        var templates = chosen.Where(i => i.Kind == ItemKind.Template).ToList();
        // The backup is taken before any write. templates.dat is copied only when at least one
        // template will be written.
        var backup = CreateBackup(includeTemplates: templates.Count > 0);

        if (snippets.Count > 0)
            WriteSnippets(snippets, progress, errors, ref inserted, ref updated, ref failed);

        if (templates.Count > 0)
            WriteTemplates(templates, progress, errors, ref inserted, ref updated, ref failed);

        return new ImportReport(inserted, updated, failed, backup, errors);
    }

    /// <summary>
    /// All items share one transaction. A SqliteException on one item is counted as failed and
    /// recorded with its name, and the loop goes on with the next item. The transaction is
    /// committed at the end, followed by a checkpoint.
    /// </summary>
    private void WriteSnippets(
        List<ImportItem> items,
        IProgress<string>? progress,
        List<string> errors,
        ref int inserted,
        ref int updated,
        ref int failed)
    {
        using var connection = Open(SnippetsPath, readOnly: false);
        var columns = GetColumns(connection, "Snippets");
        using var transaction = connection.BeginTransaction();

        foreach (var item in items)
        {
            progress?.Report(item.Name);
            try
            {
                // ExistingId is set by MatchAgainstExisting; without it the item is inserted as a
                // new row.
                if (item.ExistingId is { } id)
                {
                    UpdateSnippet(connection, transaction, columns, id, item);
                    updated++;
                }
                else
                {
                    InsertSnippet(connection, transaction, columns, item);
                    inserted++;
                }
            }
            catch (SqliteException exception)
            {
                failed++;
                errors.Add($"{item.Name}: {exception.Message}");
            }
        }

        transaction.Commit();
        Checkpoint(connection);
    }

    private static void InsertSnippet(
        SqliteConnection connection,
        SqliteTransaction transaction,
        HashSet<string> columns,
        ImportItem item)
    {
        // Keys are case-insensitive because ExecuteInsert matches them against the schema's column
        // names and drops those the table lacks. Each insert gets a new version-7 GUID as
        // uniqueId.
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["uniqueId"] = Guid.CreateVersion7().ToString("D"),
            ["type"] = item.Kind == ItemKind.Signature ? TypeSignature : TypeSnippet,
            ["name"] = item.Name,
            ["priority"] = 0,
            ["allowEdit"] = 1,
            ["body"] = item.Body,
            ["styles"] = item.Styles,
            ["account"] = null,
            ["alias"] = null,
            ["serverId"] = null,
            ["version"] = 0,
            ["isModifiedOnClient"] = 1,
            ["dataSource"] = 4,
            ["emSyncPayloadFormatVersion"] = null
        };
        ExecuteInsert(connection, transaction, "Snippets", columns, values);
    }

    private static void UpdateSnippet(
        SqliteConnection connection,
        SqliteTransaction transaction,
        HashSet<string> columns,
        long id,
        ImportItem item)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // Only body and styles are replaced. Name, type and uniqueId of the stored row stay
        // unchanged, and isModifiedOnClient is set only where the column exists.
        command.CommandText = columns.Contains("isModifiedOnClient")
            ? "UPDATE Snippets SET body = @body, styles = @styles, isModifiedOnClient = 1 WHERE id = @id"
            : "UPDATE Snippets SET body = @body, styles = @styles WHERE id = @id";
        command.Parameters.AddWithValue("@body", item.Body);
        command.Parameters.AddWithValue("@styles", item.Styles);
        command.Parameters.AddWithValue("@id", id);
        command.ExecuteNonQuery();
    }

    private void WriteTemplates(
        List<ImportItem> items,
        IProgress<string>? progress,
        List<string> errors,
        ref int inserted,
        ref int updated,
        ref int failed)
    {
        // Without templates.dat, every template is reported as failed and no connection is opened.
        if (!File.Exists(TemplatesPath))
        {
            foreach (var item in items) errors.Add($"{item.Name}: templates.dat nicht gefunden");
            failed += items.Count;
            return;
        }

        using var connection = Open(TemplatesPath, readOnly: false);
        var columns = GetColumns(connection, "Templates");
        using var transaction = connection.BeginTransaction();

        foreach (var item in items)
        {
            progress?.Report(item.Name);
            try
            {
                long templateId;
                // An existing template keeps its Templates row unchanged, including its subject.
                // Only its content and attachments are rewritten below.
                if (item.ExistingId is { } existingId)
                {
                    templateId = existingId;
                    updated++;
                }
                else
                {
                    templateId = InsertTemplate(connection, transaction, columns, item);
                    inserted++;
                }

                // Content and attachments are written for new and existing templates alike, under
                // the id chosen above.
                WriteTemplateContent(connection, transaction, templateId, item);
                WriteTemplateAttachments(connection, transaction, templateId, item);
            }
            catch (SqliteException exception)
            {
                failed++;
                errors.Add($"{item.Name}: {exception.Message}");
            }
        }

        transaction.Commit();
        Checkpoint(connection);
    }

    private static long InsertTemplate(
        SqliteConnection connection,
        SqliteTransaction transaction,
        HashSet<string> columns,
        ImportItem item)
    {
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["uniqueId"] = Guid.CreateVersion7().ToString("D"),
            ["name"] = item.Name,
            ["priority"] = 0,
            ["allowEdit"] = 1,
            ["subject"] = item.Subject,
            ["fontFamily"] = "Segoe UI",
            ["fontSize"] = 10,
            ["fontIsBold"] = 0,
            ["fontIsItalic"] = 0,
            ["textColor"] = null,
            ["backgroundColor"] = null,
            ["backgroundImage"] = null,
            ["addr_to"] = null,
            ["addr_cc"] = null,
            ["addr_bcc"] = null,
            ["version"] = 0,
            ["isModifiedOnClient"] = 1,
            ["dataSource"] = 4,
            ["emSyncPayloadFormatVersion"] = null
        };
        ExecuteInsert(connection, transaction, "Templates", columns, values);

        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT last_insert_rowid()";
        // last_insert_rowid reads the rowid from this connection's most recent insert, which is
        // the row just added by ExecuteInsert. It becomes the parentId for content and
        // attachments.
        return (long)command.ExecuteScalar()!;
    }

    private static void WriteTemplateContent(
        SqliteConnection connection, SqliteTransaction transaction, long parentId, ImportItem item)
    {
        // Deleting before inserting leaves exactly one content row per template from this write.
        using var delete = connection.CreateCommand();
        delete.Transaction = transaction;
        delete.CommandText = "DELETE FROM TemplateContent WHERE parentId = @parentId";
        delete.Parameters.AddWithValue("@parentId", parentId);
        delete.ExecuteNonQuery();

        using var insert = connection.CreateCommand();
        insert.Transaction = transaction;
        insert.CommandText = "INSERT INTO TemplateContent (parentId, body, styles) VALUES (@parentId, @body, @styles)";
        insert.Parameters.AddWithValue("@parentId", parentId);
        insert.Parameters.AddWithValue("@body", item.Body);
        insert.Parameters.AddWithValue("@styles", item.Styles);
        insert.ExecuteNonQuery();
    }

    private static void WriteTemplateAttachments(
        SqliteConnection connection, SqliteTransaction transaction, long parentId, ImportItem item)
    {
        // All stored attachments of the template are removed first, so an item with no attachments
        // leaves the template with none.
        using var delete = connection.CreateCommand();
        delete.Transaction = transaction;
        delete.CommandText = "DELETE FROM TemplateAttachment WHERE parentId = @parentId";
        delete.Parameters.AddWithValue("@parentId", parentId);
        delete.ExecuteNonQuery();

        foreach (var attachment in item.Attachments)
        {
            using var insert = connection.CreateCommand();
            insert.Transaction = transaction;
            insert.CommandText =
                "INSERT INTO TemplateAttachment (parentId, contentId, contentType, FileName, Size, Content)\n" +
                "VALUES (@parentId, @contentId, @contentType, @fileName, @size, @content)";
            insert.Parameters.AddWithValue("@parentId", parentId);
            // A null ContentId or ContentType is stored as SQL NULL. Size is the byte length of
            // Content.
            insert.Parameters.AddWithValue("@contentId", (object?)attachment.ContentId ?? DBNull.Value);
            insert.Parameters.AddWithValue("@contentType", (object?)attachment.ContentType ?? DBNull.Value);
            insert.Parameters.AddWithValue("@fileName", attachment.FileName);
            insert.Parameters.AddWithValue("@size", attachment.Content.Length);
            insert.Parameters.AddWithValue("@content", attachment.Content);
            insert.ExecuteNonQuery();
        }
    }

    private static SqliteConnection Open(string path, bool readOnly)
    {
        // Pooling is off so that disposing the connection releases the file at once. ReadWrite
        // mode does not create a missing file, so opening a path that does not exist throws.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite,
            Pooling = false
        };
        var connection = new SqliteConnection(builder.ToString());
        connection.Open();
        return connection;
    }

    private static HashSet<string> GetColumns(SqliteConnection connection, string table)
    {
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var command = connection.CreateCommand();
        command.CommandText = $"PRAGMA table_info(\"{table}\")";
        using var reader = command.ExecuteReader();
        while (reader.Read()) columns.Add(reader.GetString(1));
        return columns;
    }

    /// <summary>Liegt ein Wert vor, bleibt er - sonst gilt der Standardwert 4.</summary>
    private static int ResolveDataSource(int? dataSource) => dataSource ?? 4;

    /// <summary>
    /// Baut den Zugriff auf eine Spalte, die es in dieser eM-Client-Version
    /// nicht unbedingt gibt, und liefert sonst <c>NULL</c>.
    /// </summary>
    private static string OptionalColumn(HashSet<string> columns, string name, string prefix = "") =>
        columns.Contains(name) ? $"{prefix}\"{name}\"" : "NULL";

    private static void ExecuteInsert(
        SqliteConnection connection,
        SqliteTransaction transaction,
        string table,
        HashSet<string> columns,
        Dictionary<string, object?> values)
    {
        // Only keys that are also real columns are kept. For example, if a table lacks
        // emSyncPayloadFormatVersion, that key is dropped and the remaining columns are inserted.
        var usable = values.Keys.Where(columns.Contains).ToList();
        if (usable.Count == 0)
            throw new InvalidOperationException($"Tabelle {table} hat keine der erwarteten Spalten.");

        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"INSERT INTO \"{table}\" ({string.Join(", ", usable.Select(c => $"\"{c}\""))}) "
                            + $"VALUES ({string.Join(", ", usable.Select(c => "@" + c))})";
        foreach (var column in usable)
            command.Parameters.AddWithValue("@" + column, values[column] ?? DBNull.Value);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Uebernimmt die Aenderungen aus der WAL-Datei in die Hauptdatei.
    /// </summary>
    private static void Checkpoint(SqliteConnection connection)
    {
        // TRUNCATE copies the WAL content into the main file and truncates the WAL to zero bytes.
        // If the checkpoint fails, for example while another process holds the database, the error
        // is swallowed and the committed changes stay in the WAL.
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA wal_checkpoint(TRUNCATE)";
            command.ExecuteNonQuery();
        }
        catch (SqliteException) { }
    }

    /// <summary>
    /// Subjects and attachments keyed by template id, produced by ReadTemplateExtras and consumed
    /// by ReadAll.
    /// </summary>
    private sealed record TemplateExtras(
        Dictionary<long, string> Subjects,
        Dictionary<long, List<ItemAttachment>> Attachments);
}
