/*
 * Opens, reads and writes a SQLite database of context help entries, with text fallback per
 * language, and merges an update database into it. Both factory methods pick the project database
 * when a debugger is attached and the entry assembly names one. Otherwise they use Help.db in a
 * resolved directory, and each runs EnsureSchema before the store is returned. Every operation
 * opens its own unpooled connection, so calls share no connection state; only the static Language
 * steers which translation is read or written. ImportUpdate attaches the update file, applies
 * renames, copies newer entries and then translations, and deletes the file only when all of that
 * succeeded.
 */
namespace WelnoTix.Windows.Forms.Extensions;

using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json;

using Microsoft.Data.Sqlite;

using static System.IO.File;

// Texterfassung, Übersetzung von Texten und Datenbankformat:
// Projekt: WelnoTix.Windows.Forms.Extensions\DeveloperNotes.md

// Kapselt die Zugriffe auf die SQLite-Datenbank der Kontexthilfe
/// <summary>Dienst-Klasse für die Kontexthilfe-SQLite-Datenbank.</summary>
public sealed class HelpStore
{
    // Name der Datei in Produktion
    public const string FileName = "Help.db"; // Direkt neben appsettings.json des aufrufenden Projekts
    /// <summary>
    /// FromAppSettings looks for this file in AppContext.BaseDirectory, not in the HelpPath
    /// directory where Help.db is kept.
    /// </summary>
    public const string UpdateFileName = "Help_new.db"; // Update-Datei, liegt ebenso in Produktion neben appsettings.json

    // Spaltenausdrücke: Übersetzung der gewählten Sprache, sonst Text der Quellsprache
    const string NameColumn = "COALESCE(NULLIF(t.ReadableName, ''), e.ReadableName)";
    /// <summary>
    /// Same fallback for the text: with Language "en" and t.HelpText = '', NULLIF yields NULL and
    /// the German e.HelpText is returned.
    /// </summary>
    const string TextColumn = "COALESCE(NULLIF(t.HelpText, ''), e.HelpText)";
    const string JoinText = "LEFT JOIN HelpText t ON t.EntryId = e.Id AND t.Language = @lang";
    /// <summary>
    /// Static and shared by all instances; each read or save evaluates it at call time, so changing
    /// it affects all later calls.
    /// </summary>
    public static string Language { get; set; } = "de"; // Aktuelle Sprache

    /// <summary>
    /// A null or empty Language counts as the source language, so SaveAuthored then writes straight
    /// into HelpEntry instead of HelpText.
    /// </summary>
    private static bool IsGerman => string.IsNullOrEmpty(Language) || Language.Equals("de", StringComparison.OrdinalIgnoreCase);

    // Name der appsettings-Datei in Produktion
    public const string DefaultSettingsFile = "appsettings.json";

    // Schlüssel des Assembly-Metadatums mit dem Pfad der Hilfe-Datenbank im Projektverzeichnis
    internal const string SourceFileMetadataKey = "WelnoTix.HelpSourceFile";

    /// <summary>
    /// Keys are looked up in a dictionary with OrdinalIgnoreCase, so their case in appsettings.json
    /// does not matter.
    /// </summary>
    private const string EnabledSetting = "ContextSensitiveHelp";    // Kennzeichen: Kontexthilfe auswerten?
    /// <summary>
    /// Resolved by ResolveDirectory; a missing or blank value means the program directory.
    /// </summary>
    private const string PathSetting = "HelpPath";                         // Verzeichnis mit der Hilfe-Datei (relativ zum Programmverzeichnis)
    /// <summary>
    /// Its value becomes AuthorMode of the store opened from appsettings.
    /// </summary>
    private const string AdminSetting = "IsAdmin";                       // Kennzeichen: Benutzer Admin bzw. ist das Programm in Entwicklung?

    /// <summary>
    /// Built once in the constructor and reused by every Open call.
    /// </summary>
    private readonly string connectionString;

    public string FilePath { get; }
    /// <summary>
    /// Only SaveAuthored checks this flag; SaveNotes and ImportUpdate write regardless of it.
    /// </summary>
    public bool AuthorMode { get; }
    /// <summary>
    /// True only for the database found through the assembly metadata while a debugger is attached.
    /// </summary>
    public bool IsProjectFile { get; }

    /// <param name="filePath">Pfad der Kontexthilfe-Datenbank.</param>
    /// <param name="authorMode">Autorenmodus, u.U. kann die Datenbank editiert werden (Weitere Informationen in "Projekt: WelnoTix.Windows.Forms.Extensions\DeveloperNotes.md").</param>
    /// <param name="isProjectFile">Die Datenbank liegt direkt im Projektverzeichnis</param>
    private HelpStore(string filePath, bool authorMode, bool isProjectFile)
    {
        FilePath = filePath;
        AuthorMode = authorMode;
        IsProjectFile = isProjectFile;
        // With Pooling = false, disposing a connection really closes the file, so the database is
        // not kept open between calls.
        connectionString = new SqliteConnectionStringBuilder
                           {
                               DataSource = filePath, Pooling = false
                           }.ToString();
    }

    // -------------------------------------------------------------------------
    // Öffnen
    // -------------------------------------------------------------------------
    [SuppressMessage("Design", "CA1031:Keine allgemeinen Ausnahmetypen abfangen")]
    internal static HelpStore? FromAppSettings(string? settingsFile = null, Action<int, int>? importProgress = null)
    {
        // Any failure here, such as invalid JSON, an IO error or a SQLite error, is traced and
        // turned into null, so the caller gets no help instead of an exception.
        try
        {
            // A missing settings file yields an empty dictionary, so the enabled flag is absent
            // and the method returns null without touching any database.
            var settings = ReadAppSettings(ResolveSettingsFile(settingsFile));

            // Kennzeichen muss zum Öffnen der Datenbank gesetzt sind
            if (!settings.TryGetValue(EnabledSetting, out var enabled) || !IsOn(enabled))
                return null;  

            // The project database takes precedence over HelpPath and IsAdmin, always opens in
            // author mode, and receives no update import.
            var authorSource = GetAuthorSourceFile();
            if (authorSource is not null)
            {
                var store = new HelpStore(authorSource, authorMode: true, isProjectFile: true);
                store.EnsureSchema();
                return store;
            }

            var admin = settings.TryGetValue(AdminSetting, out var a) && IsOn(a);
            // If the key is absent, path stays null and ResolveDirectory falls back to the program
            // directory.
            _ = settings.TryGetValue(PathSetting, out var path);

            var directory = ResolveDirectory(path);
            // SQLite creates the database file when it is missing, but not its folder; this call
            // does nothing if the folder already exists.
            Directory.CreateDirectory(directory);

            var result = new HelpStore(Path.Combine(directory, FileName), authorMode: admin, isProjectFile: false);
            result.EnsureSchema();
            // ImportUpdate returns silently when the file is absent, so a normal start without an
            // update costs only an existence check.
            result.ImportUpdate(Path.Combine(AppContext.BaseDirectory, UpdateFileName), importProgress);
            return result;
        }
        catch (Exception ex)
        {
            Trace.TraceError($"Kontexthilfe konnte nicht geöffnet werden: {ex}");
            return null;
        }
    }

    // Öffnen nur nach Optionen - Default ist Nicht-Anzeigen, der Aufrufer entscheidet darüber
    [SuppressMessage("Design", "CA1031:Keine allgemeinen Ausnahmetypen abfangen")]
    [SuppressMessage("Reliability", "CA2015:Muss definitiv bestätigiert werden")]
    internal static HelpStore? FromOptions(ContextHelpOptions options, Action<int, int>? importProgress = null)
    {
        try
        {
            var authorSource = GetAuthorSourceFile();
            if (authorSource is not null)
            {
                var store = new HelpStore(authorSource, authorMode: true, isProjectFile: true);
                store.EnsureSchema();
                return store;
            }

            // HelpDirectory follows the same rules as HelpPath: empty means the program directory,
            // and a relative path is taken relative to it.
            var directory = ResolveDirectory(options.HelpDirectory);
            Directory.CreateDirectory(directory);

            // Here options.IsAdmin sets AuthorMode, whereas FromAppSettings uses the IsAdmin
            // setting.
            var result = new HelpStore(Path.Combine(directory, FileName), options.IsAdmin, isProjectFile: false);
            result.EnsureSchema();

            // Update-Provider liefert den Stream je nach Quelle: Datei, Netzwerk oder Ressource
            using var updateStream = options.UpdateSource?.Invoke();

            // A missing UpdateSource or a null stream skips the import; the stream is disposed by
            // the using declaration when the method ends.
            if (updateStream is not null)
            {
                // Temporär in die Anwendung für ImportUpdate ablegen
                var updateFile = Path.Combine(directory, $"Help_new.{Guid.NewGuid():N}.db");
                // ATTACH needs a file path, so the stream is copied to disk; the GUID in "N"
                // format gives a fresh 32-digit file name on each call.
                using (var file = File.Create(updateFile))
                    updateStream.CopyTo(file);

                // ImportUpdate deletes the file itself only on success; after a failed import the
                // file is still there and is removed below.
                result.ImportUpdate(updateFile, importProgress);

                try
                { 
                    // File.Delete does not throw when the file was already deleted by
                    // ImportUpdate.
                    File.Delete(updateFile); 
                }
                catch (IOException) 
                {
                    // Datei ist von einem anderen Prozess gesperrt - egal, sie wird hier temporär erzeugt.
                } 
                catch (UnauthorizedAccessException) 
                {
                    // Keine Rechte auf Löschung - egal, sie wird hier temporär erzeugt.
                } 
            }

            return result;
        }
        catch (Exception ex)
        {
            // Trace statt Messagebox, da ... keine UI!
            Trace.TraceError($"Kontexthilfe konnte nicht geöffnet werden: {ex}");
            return null;
        }
    }

    // -------------------------------------------------------------------------
    // Lesen
    // -------------------------------------------------------------------------
    /// <summary>Alle Einträge ohne große Texte - für die Überblick-Ansicht.</summary>
    public List<HelpEntry> GetIndex()
    {
        // Only Id, name and Revision are read, so HelpText and Notes keep the defaults of
        // HelpEntry.
        List<HelpEntry> result = [];

        using (var connection = Open())
        {
            using var command = connection.CreateCommand();
            // There is no ORDER BY, so the rows come in whatever order SQLite returns them.
            command.CommandText = "SELECT e.Id, " + NameColumn + ", e.Revision FROM HelpEntry e " + JoinText;
            command.Parameters.AddWithValue("@lang", Language);

            using var reader = command.ExecuteReader();
            while (reader.Read())
                result.Add(new HelpEntry
                {
                    Id = reader.GetString(0),
                    ReadableName = reader.GetString(1),
                    Revision = reader.GetInt32(2)
                });
        }

        return result;
    }

    /// <summary>Alle Einträge mit allen Texten - für die Überblick-Ansicht.</summary>
    public List<HelpEntry> GetAll()
    {
        List<HelpEntry> result = [];

        using (var connection = Open())
        {
            using var command = connection.CreateCommand();
            // Notes always come from HelpEntry, because notes are stored once for all languages.
            command.CommandText = "SELECT e.Id, " + NameColumn + ", " + TextColumn + ", e.Notes, e.Revision FROM HelpEntry e " + JoinText;
            command.Parameters.AddWithValue("@lang", Language);

            using var reader = command.ExecuteReader();
            while (reader.Read())
                result.Add(new()
                {
                    Id = reader.GetString(0),
                    ReadableName = reader.GetString(1),
                    HelpText = reader.GetString(2),
                    Notes = reader.GetString(3),
                    Revision = reader.GetInt32(4)
                });
        }

        return result;
    }

    [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor der Gültigkeitsbereich verloren geht")]
    public HelpEntry? Get(string id)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Id is declared COLLATE NOCASE, so the lookup ignores case.
        command.CommandText = "SELECT e.Id, " + NameColumn + ", " + TextColumn + ", e.Notes, e.Revision FROM HelpEntry e "
                              + JoinText + " WHERE e.Id = @id";
        command.Parameters.AddWithValue("@id", id);
        command.Parameters.AddWithValue("@lang", Language);

        using var reader = command.ExecuteReader();
        // No matching row gives null rather than an empty entry.
        if (!reader.Read())
            return null;

        return new HelpEntry
        {
            Id = reader.GetString(0),
            ReadableName = reader.GetString(1),
            HelpText = reader.GetString(2),
            Notes = reader.GetString(3),
            Revision = reader.GetInt32(4)
        };
    }

    // -------------------------------------------------------------------------
    // Autorenmodus - Hilfetext
    // -------------------------------------------------------------------------
    /// <summary>Speichert Bezeichnung, Hilfetext und Notiz einer Quellsprache.</summary>
    public void SaveAuthored(HelpEntry entry)
    {
        // Only SaveAuthored enforces this flag; the same store still accepts SaveNotes.
        if (!AuthorMode)
            throw new InvalidOperationException("Der Hilfetext kann nur im Autorenmodus geändert werden.");

        // Bei anderen Sprachen soll der Hilfetext nicht verändert werden.
        if (!IsGerman)
        {
            // For other languages HelpEntry's name and text stay untouched, and only the notes
            // there are updated.
            SaveAuthoredTranslation(entry);
            return;
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        // A new row starts at Revision 0 with empty text and at 1 otherwise. An existing row's
        // Revision rises only when name or text change: 3 with a changed text becomes 4, while a
        // notes-only change stays 3. The DELETE then drops a row left with Revision 0 and empty
        // text and notes, even if it has a name.
        command.CommandText = """
            INSERT INTO HelpEntry (Id, ReadableName, HelpText, Notes, Revision)
            VALUES (@id, @name, @text, @notes, CASE WHEN @text = '' THEN 0 ELSE 1 END)
            ON CONFLICT(Id) DO UPDATE SET
                Revision = CASE WHEN HelpEntry.ReadableName <> excluded.ReadableName OR HelpEntry.HelpText <> excluded.HelpText
                                THEN HelpEntry.Revision + 1 ELSE HelpEntry.Revision END,
                ReadableName = excluded.ReadableName,
                HelpText = excluded.HelpText,
                Notes = excluded.Notes;
            DELETE FROM HelpEntry WHERE Id = @id AND Revision = 0 AND Notes = '' AND HelpText = '';
            """;
        command.Parameters.AddWithValue("@id", entry.Id);
        command.Parameters.AddWithValue("@name", entry.ReadableName);
        command.Parameters.AddWithValue("@text", entry.HelpText);
        command.Parameters.AddWithValue("@notes", entry.Notes);
        // Microsoft.Data.Sqlite runs all statements of the CommandText in order, so the upsert and
        // the cleanup DELETE execute together.
        _ = command.ExecuteNonQuery();
    }

    // Fremde Sprache: Bezeichnung + Hilfetext in HelpText der gewählten Sprache.
    // Touchpoint-Notiz bleibt sprachunabhängig im HelpEntry.
    private void SaveAuthoredTranslation(HelpEntry entry)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // A missing HelpEntry row is created with the translated name, empty text and Revision 0;
        // an existing one only gets its Notes replaced. A new translation row starts at Revision
        // 1, even with empty text. The final UPDATE raises a Revision 0 entry to 1 once translated
        // text exists, so ImportUpdate, which skips Revision 0, picks it up.
        command.CommandText = """
            INSERT INTO HelpEntry (Id, ReadableName, Notes, Revision) VALUES (@id, @name, @notes, 0)
            ON CONFLICT(Id) DO UPDATE SET Notes = excluded.Notes;
            INSERT INTO HelpText (EntryId, Language, ReadableName, HelpText, Revision)
            VALUES (@id, @lang, @name, @text, 1)
            ON CONFLICT(EntryId, Language) DO UPDATE SET
                Revision = CASE WHEN HelpText.ReadableName <> excluded.ReadableName OR HelpText.HelpText <> excluded.HelpText
                                THEN HelpText.Revision + 1 ELSE HelpText.Revision END,
                ReadableName = excluded.ReadableName,
                HelpText = excluded.HelpText;
            -- Ein neuer Eintrag nur mit Übersetzung wird mit ausgeliefert
            UPDATE HelpEntry SET Revision = 1 WHERE Id = @id AND Revision = 0 AND @text <> '';
            """;
        command.Parameters.AddWithValue("@id", entry.Id);
        // Languages are stored in lower case; reads bind Language unchanged and rely on the NOCASE
        // column.
        command.Parameters.AddWithValue("@lang", Language.ToLowerInvariant());
        command.Parameters.AddWithValue("@name", entry.ReadableName);
        command.Parameters.AddWithValue("@text", entry.HelpText);
        command.Parameters.AddWithValue("@notes", entry.Notes);
        _ = command.ExecuteNonQuery();
    }

    // -------------------------------------------------------------------------
    // Autorenmodus - nur Notiz
    // -------------------------------------------------------------------------
    /// <summary>Speichert nur die Notiz - für beliebige Touchpoints.</summary>
    public void SaveNotes(HelpEntry entry)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // A new row gets the default Revision 0 and empty HelpText. On an existing row the name is
        // replaced only while Revision is 0, so a name that belongs to authored text is kept. The
        // DELETE removes a row once its notes are cleared and it has no text.
        command.CommandText = """
            INSERT INTO HelpEntry (Id, ReadableName, Notes) VALUES (@id, @name, @notes)
            ON CONFLICT(Id) DO UPDATE SET
                Notes = excluded.Notes,
                ReadableName = CASE WHEN HelpEntry.Revision = 0 THEN excluded.ReadableName ELSE HelpEntry.ReadableName END;
            DELETE FROM HelpEntry WHERE Id = @id AND Revision = 0 AND Notes = '' AND HelpText = '';
            """;
        command.Parameters.AddWithValue("@id", entry.Id);
        command.Parameters.AddWithValue("@name", entry.ReadableName);
        command.Parameters.AddWithValue("@notes", entry.Notes);
        _ = command.ExecuteNonQuery();
    }

    // -------------------------------------------------------------------------
    // Update-Datenbank übernehmen
    // -------------------------------------------------------------------------
    [SuppressMessage("Design", "CA1031:Keine allgemeinen Ausnahmetypen abfangen")]
    public void ImportUpdate(string updateFile, Action<int, int>? progress = null)
    {
        // A missing file is a plain no-op, so nothing is deleted.
        if (!Exists(updateFile))
            return;

        // Attaching the store's own file to itself is skipped; the path comparison ignores case.
        if (string.Equals(Path.GetFullPath(updateFile), Path.GetFullPath(FilePath), StringComparison.OrdinalIgnoreCase))
            return;

        try
        {
            using (var connection = Open())
            {
                using (var attach = connection.CreateCommand())
                {
                    attach.CommandText = "ATTACH DATABASE @file AS upd";
                    // The file name is bound as a parameter, so quotes in the path need no
                    // escaping.
                    _ = attach.Parameters.AddWithValue("@file", updateFile); _ = attach.ExecuteNonQuery();
                }

                // Bevor eingefügt wird: umbenannte Einträge (HelpRename des Updates) zusammenführen,
                // damit keine UNIQUE-Verletzung durch Kollision der alten und neuen ID entsteht
                using (var rename = connection.CreateCommand())
                {
                    rename.CommandText = "SELECT COUNT(*) FROM upd.sqlite_master WHERE type = 'table' AND name = 'HelpRename'";
                    // An update without a HelpRename table skips the whole rename step.
                    if (Convert.ToInt32(rename.ExecuteScalar()) > 0)
                    {
                        // For example, with the rename btnOk → OkButton, the local btnOk row
                        // becomes OkButton. If OkButton already exists, UPDATE OR IGNORE leaves
                        // btnOk alone instead of failing. Translations move only when their old Id
                        // is gone from HelpEntry, so they follow a renamed entry and otherwise
                        // stay. The mapping is then copied into the local HelpRename.
                        rename.CommandText = """
                            UPDATE OR IGNORE main.HelpEntry SET Id = (SELECT r.NewId FROM upd.HelpRename r WHERE r.OldId = HelpEntry.Id)
                            WHERE Id IN (SELECT OldId FROM upd.HelpRename);

                            UPDATE OR IGNORE main.HelpText SET EntryId = (SELECT r.NewId FROM upd.HelpRename r WHERE r.OldId = HelpText.EntryId)
                            WHERE EntryId IN (SELECT OldId FROM upd.HelpRename)
                              AND EntryId NOT IN (SELECT Id FROM main.HelpEntry);

                            INSERT OR REPLACE INTO main.HelpRename (OldId, NewId) SELECT OldId, NewId FROM upd.HelpRename;
                            """;
                        _ = rename.ExecuteNonQuery();
                    }
                }

                // All rows are read into memory first, so the reader is closed before the write
                // transaction begins.
                List<HelpEntry> pending = [];

                using (var select = connection.CreateCommand())
                {
                    // Only published update rows (Revision > 0) that are new locally or newer are
                    // taken: local 2 and update 3 is imported, while update 2 is skipped.
                    select.CommandText = """
                        SELECT u.Id, u.ReadableName, u.HelpText, u.Revision
                        FROM upd.HelpEntry u
                        LEFT JOIN main.HelpEntry m ON m.Id = u.Id
                        WHERE u.Revision > 0 AND (m.Id IS NULL OR u.Revision > m.Revision)
                        """;
                    using var reader = select.ExecuteReader();
                    while (reader.Read())
                        pending.Add(new HelpEntry
                        {
                            Id = reader.GetString(0),
                            ReadableName = reader.GetString(1),
                            HelpText = reader.GetString(2),
                            Revision = reader.GetInt32(3)
                        });
                }

                // The callback reports (0, n) once, then (i + 1, n) after each row: with three
                // pending rows it gets (0,3), (1,3), (2,3), (3,3). Nothing is reported when no row
                // is pending.
                if (pending.Count > 0)
                    progress?.Invoke(0, pending.Count);

                // Zweiter Durchgang: schreiben
                using (var transaction = connection.BeginTransaction())
                using (var insert = connection.CreateCommand())
                {
                    // Microsoft.Data.Sqlite requires commands on a connection with an open
                    // transaction to name it; otherwise ExecuteNonQuery throws.
                    insert.Transaction = transaction;
                    // New rows get empty Notes; on conflict the local Notes are kept, and the
                    // WHERE repeats the revision check at write time.
                    insert.CommandText = """
                        INSERT INTO main.HelpEntry (Id, ReadableName, HelpText, Notes, Revision)
                        VALUES (@id, @name, @text, '', @revision)
                        ON CONFLICT(Id) DO UPDATE SET
                            ReadableName = excluded.ReadableName,
                            HelpText = excluded.HelpText,
                            Revision = excluded.Revision
                        WHERE excluded.Revision > HelpEntry.Revision
                        """;
                    // The parameters are created once and only their values change per row.
                    var idParam = insert.Parameters.Add("@id", SqliteType.Text);
                    var nameParam = insert.Parameters.Add("@name", SqliteType.Text);
                    var textParam = insert.Parameters.Add("@text", SqliteType.Text);
                    var revisionParam = insert.Parameters.Add("@revision", SqliteType.Integer);

                    for (var i = 0; i < pending.Count; i++)
                    {
                        idParam.Value = pending[i].Id;
                        nameParam.Value = pending[i].ReadableName;
                        textParam.Value = pending[i].HelpText;
                        revisionParam.Value = pending[i].Revision;
                        _ = insert.ExecuteNonQuery();
                        progress?.Invoke(i + 1, pending.Count);
                    }

                    // If an insert throws first, the transaction is disposed without commit and
                    // the entry writes are rolled back; the rename step before it was not part of
                    // this transaction.
                    transaction.Commit();
                }

                // Translations are imported after the entries, so the EXISTS check also sees
                // entries inserted just now.
                using (var translation = connection.CreateCommand())
                {
                    translation.CommandText = "SELECT COUNT(*) FROM upd.sqlite_master WHERE type = 'table' AND name = 'HelpText'";
                    if (Convert.ToInt32(translation.ExecuteScalar()) > 0)
                    {
                        // A translation is taken only when it is published, its entry exists
                        // locally, and no local row for that language has the same or a higher
                        // Revision.
                        translation.CommandText = """
                            INSERT INTO main.HelpText (EntryId, Language, ReadableName, HelpText, Revision)
                            SELECT u.EntryId, u.Language, u.ReadableName, u.HelpText, u.Revision
                            FROM upd.HelpText u
                            WHERE u.Revision > 0
                              AND EXISTS (SELECT 1 FROM main.HelpEntry e WHERE e.Id = u.EntryId)
                              AND NOT EXISTS (SELECT 1 FROM main.HelpText m WHERE m.EntryId = u.EntryId AND m.Language = u.Language AND m.Revision >= u.Revision)
                            ON CONFLICT(EntryId, Language) DO UPDATE SET
                                ReadableName = excluded.ReadableName,
                                HelpText = excluded.HelpText,
                                Revision = excluded.Revision
                            """;
                        _ = translation.ExecuteNonQuery();
                    }
                }

                using (var detach = connection.CreateCommand())
                {
                    detach.CommandText = "DETACH DATABASE upd"; _ = detach.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            // Eine defekte Update-Datei verhindert nicht, dass die Hilfe in der alten Fassung erscheint
            Trace.TraceError($"Hilfe-Update {updateFile} konnte nicht übernommen werden: {ex}");
            // After a failure the update file is kept and the store stays usable with its current
            // content.
            return;
        }

        // Reached only after a successful import; a locked or protected file is simply left in
        // place.
        try { File.Delete(updateFile); }

        catch (IOException) 
        {
            // Datei ist von einem anderen Prozess gesperrt - egal, sie wird hier temporär erzeugt.
        } 
        catch (UnauthorizedAccessException)
        {
            // Keine Rechte auf Löschung - egal, sie wird hier temporär erzeugt.
        } 
    }

    // -------------------------------------------------------------------------
    // Intern
    // -------------------------------------------------------------------------
    private SqliteConnection Open()
    {
        // Ownership passes to the caller; every caller here disposes the connection with using.
        var connection = new SqliteConnection(connectionString);
        connection.Open();
        return connection;
    }

    // Legt fehlende Tabellen an (Hilfe-Einträge, Übersetzungen, Umbenennungen) - Schema-Version 3
    private void EnsureSchema()
    {
        // CREATE TABLE IF NOT EXISTS makes this repeatable on existing databases; existing tables
        // are not altered, yet user_version is set to 3 every time.
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS HelpEntry (
                Id           TEXT    NOT NULL PRIMARY KEY COLLATE NOCASE,
                ReadableName TEXT    NOT NULL DEFAULT '',
                HelpText     TEXT    NOT NULL DEFAULT '',
                Notes        TEXT    NOT NULL DEFAULT '',
                Revision     INTEGER NOT NULL DEFAULT 0
            );
            CREATE TABLE IF NOT EXISTS HelpText (
                EntryId      TEXT    NOT NULL COLLATE NOCASE,
                Language     TEXT    NOT NULL COLLATE NOCASE,
                ReadableName TEXT    NOT NULL DEFAULT '',
                HelpText     TEXT    NOT NULL DEFAULT '',
                Revision     INTEGER NOT NULL DEFAULT 0,
                PRIMARY KEY (EntryId, Language)
            );
            CREATE TABLE IF NOT EXISTS HelpRename (
                OldId TEXT NOT NULL PRIMARY KEY COLLATE NOCASE,
                NewId TEXT NOT NULL COLLATE NOCASE
            );
            PRAGMA user_version = 3;
            """;
        _ = command.ExecuteNonQuery();
    }

    // Kombiniert Verzeichnis und Dateiname (nicht datenbankspezifisch)
    internal static string ResolveSettingsFile(string? settingsFile)
    {
        // A null or blank argument falls back to appsettings.json.
        if (string.IsNullOrWhiteSpace(settingsFile))
            settingsFile = DefaultSettingsFile;

        // Environment variables such as %APPDATA% are expanded; Path.Combine returns a rooted
        // second path unchanged, so absolute paths ignore the program directory.
        var expanded = Environment.ExpandEnvironmentVariables(settingsFile.Trim());
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, expanded));
    }

    // Kommentare sind erlaubt
    static Dictionary<string, string> ReadAppSettings(string file)
    {
        // Keys ignore case; if a key appears twice, the later value wins.
        Dictionary<string, string> settings = new(StringComparer.OrdinalIgnoreCase);

        // A missing file leaves the dictionary empty, which FromAppSettings treats as help
        // switched off.
        if (!Exists(file))
            return settings;

        // Comments and trailing commas are accepted; any other invalid JSON throws a
        // JsonException, which FromAppSettings catches.
        var options = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        using var document = JsonDocument.Parse(File.ReadAllText(file), options);
        // A root that is an array or a plain value yields no settings.
        if (document.RootElement.ValueKind != JsonValueKind.Object)
            return settings;

        foreach (var property in document.RootElement.EnumerateObject())
            switch (property.Value.ValueKind)
            {
                case JsonValueKind.String:
                    settings[property.Name] = property.Value.GetString() ?? "";
                    break;
                case JsonValueKind.Number:
                case JsonValueKind.True:
                case JsonValueKind.False:
                    // Numbers keep their written form, and true/false become "true"/"false", which
                    // IsOn accepts.
                    settings[property.Name] = property.Value.GetRawText();
                    break;
                    // Object und Array, und andere Werte werden ignoriert
            }

        return settings;
    }

    // Schalter für 'IsAdmin' und 'ContextSensitiveHelp':
    // true, on, 1, ja, yes oder eine Zahl ungleich 0 (Invariant-Kultur!) gelten als eingeschaltet,
    // alles andere als ausgeschaltet.
    [SuppressMessage("Globalization", "CA1311:Geben Sie einen Gebietsschemaspezifizierer an, um die Groß-/Kleinschreibung anzupassen.")]
    [SuppressMessage("Globalization", "CA1304:Geben Sie einen Gebietsschemaspezifizierer an, um die Groß-/Kleinschreibung anzupassen.")]
    static bool IsOn(string value)
    {
        // Trimming and lowercasing make " YES " and "True" match the literals below.
        value = value.Trim().ToLowerInvariant();

        if (value is "true" or "on" or "1" or "ja" or "yes")
            return true;

        // NumberStyles.Float with the invariant culture: "0.0" is off, while "2" and "1e3" are on;
        // "0,5" does not parse, since thousands separators are not allowed, and so counts as off.
        return decimal.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) && number != 0;
    }

    // Verzeichnis, in dem die Kontexthilfe liegen
    // Wenn HelpDirectory (oder HelpPath aus appsettings) leer ist, liegt sie im Executable-Verzeichnis
    // Wenn ein Pfad vorgeben ist, wird dieser genutzt
    // Bei einem relativen Pfad zum Executable-Verzeichnis
    static string ResolveDirectory(string? helpPath)
    {
        // A missing or blank path means the program directory itself.
        if (string.IsNullOrWhiteSpace(helpPath))
            return AppContext.BaseDirectory;

        var expanded = Environment.ExpandEnvironmentVariables(helpPath.Trim());
        // A relative path is taken relative to the program directory, and GetFullPath normalizes
        // segments such as "..".
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, expanded));
    }

    // Nur mit angeschlossenem Debugger: Die Datenbank im Projektverzeichnis des aufrufenden Projekts verwenden.
    // Ihr Pfad steht als Assembly-Metadatum im Executable; sie wird nur genutzt, wenn das Verzeichnis existiert.
    private static string? GetAuthorSourceFile()
    {
        // Without an attached debugger the project database is never used.
        if (!Debugger.IsAttached)
            return null;

        // A null entry assembly or a missing metadata key both yield null.
        var sourceFile = Assembly.GetEntryAssembly()?
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => attribute.Key == SourceFileMetadataKey)?.Value;
        if (string.IsNullOrWhiteSpace(sourceFile))
            return null;

        var directory = Path.GetDirectoryName(sourceFile);
        // Only the folder must exist; a missing file is created by SQLite, and EnsureSchema then
        // adds the tables.
        return directory is not null && Directory.Exists(directory) ? sourceFile : null;
    }
}
