/*
 * Reads a read-only SQLite help file. Open loads each entry's id and display name once and, for
 * non-German languages, replaces names with translations. The sorted list stays in memory for Find
 * and ControlsOf, alongside NamesMatch for linking control names. GetRtf opens a fresh connection
 * per call and returns the translated RTF when one exists, else the base text. Open yields null
 * and GetRtf an empty string when the file is missing or reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Ein Hilfeeintrag.
/// </summary>
public sealed record HelpTopic(string Id, string Name)
{
    /// <summary>Das Formular vor der Raute.</summary>
    public string FormId =>
        Id.Contains('#') ? Id[..Id.IndexOf('#')] : Id;

    /// <summary>
    /// Takes the text after the first '#': for "Options#chkSpell", FormId is "Options" and
    /// ControlName is "chkSpell". An id without '#' gives an empty name and IsForm true.
    /// </summary>
    public string ControlName =>
        Id.Contains('#') ? Id[(Id.IndexOf('#') + 1)..] : string.Empty;

    public bool IsForm => !Id.Contains('#');
}

/// <summary>
/// Die Hilfe aus der mitgelieferten Datei.
/// </summary>
public sealed class HelpDatabase
{
    private readonly string _path;
    private readonly List<HelpTopic> _topics;

    private HelpDatabase(string path, List<HelpTopic> topics)
    {
        _path = path;
        _topics = topics;
    }

    /// <summary>
    /// Die Einträge, nach Kennung sortiert.
    /// </summary>
    public IReadOnlyList<HelpTopic> Topics => _topics;

    /// <summary>
    /// Die Hilfe; fehlt sie, still —
    /// die Programmhilfe bleibt das Letzte.
    /// </summary>
    public static HelpDatabase? Open(string path, string language)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            using SqliteConnection connection = Connect(path);
            // Keys are case-insensitive, so a translation whose EntryId differs from the entry id
            // only in case still replaces that entry's name.
            Dictionary<string, string> names = new(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand c = connection.CreateCommand())
            {
                c.CommandText = "SELECT Id, ReadableName FROM HelpEntry";
                using SqliteDataReader r = c.ExecuteReader();
                while (r.Read())
                {
                    names[r.GetString(0)] = r.GetString(1);
                }
            }
            if (!IsGerman(language))
            {
                using SqliteCommand c = connection.CreateCommand();
                // Rows with an empty translated name are excluded so the base name stays;
                // translations for ids that are not in HelpEntry add new topics.
                c.CommandText =
                    "SELECT EntryId, ReadableName FROM HelpText " +
                    "WHERE Language = $l AND ReadableName <> ''";
                c.Parameters.AddWithValue("$l", language);
                using SqliteDataReader r = c.ExecuteReader();
                while (r.Read())
                {
                    names[r.GetString(0)] = r.GetString(1);
                }
            }

            List<HelpTopic> topics = [.. names
                .Select(kv => new HelpTopic(kv.Key, kv.Value.Length > 0 ? kv.Value : kv.Key))
                .OrderBy(t => t.Id, StringComparer.OrdinalIgnoreCase)];
            return new HelpDatabase(path, topics);
        }
        catch (Exception ex) when (ex is SqliteException or IOException)
        {
            Log.Error("Hilfe öffnen", ex);
            return null;
        }
    }

    /// <summary>
    /// Das Fenster unter seinem Fensternamen.
    /// </summary>
    public HelpTopic? Find(string id)
    {
        // A linear, case-insensitive search; ids are unique ignoring case because they came from
        // the case-insensitive dictionary.
        return _topics.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Die Steuerungen unter dem Fenster.
    /// </summary>
    public IEnumerable<HelpTopic> ControlsOf(string formId)
    {
        return _topics.Where(t => !t.IsForm
            && string.Equals(t.FormId, formId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Der Hilfetext im reinen RTF.
    /// </summary>
    public string GetRtf(string id, string language)
    {
        try
        {
            using SqliteConnection connection = Connect(_path);
            if (!IsGerman(language))
            {
                using SqliteCommand c = connection.CreateCommand();
                // Empty translations are excluded by the WHERE clause, so they fall through to the
                // HelpEntry text instead of returning an empty string.
                c.CommandText =
                    "SELECT HelpText FROM HelpText WHERE EntryId = $id AND Language = $l " +
                    "AND HelpText <> ''";
                c.Parameters.AddWithValue("$id", id);
                c.Parameters.AddWithValue("$l", language);
                if (c.ExecuteScalar() is string translated)
                {
                    return translated;
                }
            }
            using SqliteCommand fallback = connection.CreateCommand();
            fallback.CommandText = "SELECT HelpText FROM HelpEntry WHERE Id = $id";
            fallback.Parameters.AddWithValue("$id", id);
            return fallback.ExecuteScalar() as string ?? string.Empty;
        }
        catch (Exception ex) when (ex is SqliteException or IOException)
        {
            Log.Error("Hilfetext lesen", ex);
            return string.Empty;
        }
    }

    private static bool IsGerman(string language)
    {
        // Null, empty or any tag starting with "de" (such as "de-AT") uses the HelpEntry names and
        // texts directly.
        return string.IsNullOrEmpty(language) || language.StartsWith("de", StringComparison.OrdinalIgnoreCase);
    }

    private static SqliteConnection Connect(string path)
    {
        // Pooling is off, so disposing each connection closes the file instead of keeping it in a
        // pool.
        SqliteConnection connection = new(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false,
        }.ToString());
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Ob ein Steuerungsname zu einem anderen Namen passt: ohne ungarische
    /// Vorsilbe und Typendung, ohne Mehrzahl-s.
    /// </summary>
    public static bool NamesMatch(string windowsName, string otherName)
    {
        if (windowsName.Length == 0 || otherName.Length == 0)
        {
            return false;
        }
        // Compares a prefixed control name with a name that carries a type ending. "cboFolders"
        // becomes "folder" via StripPrefix and Key, and "FolderCombo" becomes "folder" via
        // StripSuffix and Key, so the two match. The fallback compares both whole names after Key
        // only.
        string w = Key(StripPrefix(windowsName));
        string o = Key(StripSuffix(otherName));
        // An empty key left after stripping the prefix never matches.
        return w.Length > 0 && (w == o || Key(windowsName) == Key(otherName));
    }

    /// <summary>
    /// Ungarische Vorsilben wie <c>cbo</c> oder <c>btn</c> entfernen.
    /// </summary>
    private static string StripPrefix(string name)
    {
        int i = 0;
        while (i < name.Length && char.IsLower(name[i]))
        {
            i++;
        }
        // A name that is all lowercase, such as "ok", has no prefix to strip and is kept whole, as
        // is one that starts upper case.
        return i > 0 && i < name.Length ? name[i..] : name;
    }

    /// <summary>
    /// Typendungen von Steuerungsnamen.
    /// </summary>
    private static readonly string[] Suffixes =
    [
        "Check", "CheckBox", "Button", "Box", "Combo", "ComboBox",
        "Text", "TextBox", "List", "ListBox", "Edit", "Grid", "Tree",
        "TreeView", "View", "Panel", "Label", "Bar", "Link",
    ];

    private static string StripSuffix(string name)
    {
        // Longer endings are tried first, so "ComboBox" is removed whole instead of only "Box".
        // The ordinal check is case-sensitive, and a name equal to an ending is kept.
        foreach (string s in Suffixes.OrderByDescending(s => s.Length))
        {
            if (name.Length > s.Length && name.EndsWith(s, StringComparison.Ordinal))
            {
                return name[..^s.Length];
            }
        }
        return name;
    }

    /// <summary>
    /// Kleinschreibung; ein Endungs-s fällt ab vier Zeichen weg.
    /// </summary>
    private static string Key(string name)
    {
        string s = name.ToLowerInvariant();
        // "items" becomes "item", but "bus" keeps its s because it has only three characters.
        return s.Length > 3 && s.EndsWith('s') ? s[..^1] : s;
    }
}
