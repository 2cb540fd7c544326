using System.Data;
using System.Globalization;
using System.Text;
using WelnoTix.MailClient.IxneVio.Services;
using Microsoft.Data.Sqlite;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Small helpers every client reader needs, in one place so each one does
/// not carry its own copy: opening a profile database and reading a value
/// as text or number whatever SQLite thought it was.
/// </summary>
public static class ForeignClientHelper {
    public static SqliteConnection OpenReadOnly(string path) {
        // Pooling is off so no pooled handle keeps the profile file open after the connection is
        // disposed.
        var conn = new SqliteConnection(new SqliteConnectionStringBuilder {
            DataSource = path,
            Mode       = SqliteOpenMode.ReadOnly,
            Pooling    = false
        }.ToString());
        conn.Open();
        return conn;
    }

    /// <summary>True when the table exists at all - a section of a client's
    /// database may simply never have been used.</summary>
    public static bool HasTable(SqliteConnection connection, string table) {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name=$n";
        cmd.Parameters.AddWithValue("$n", table);
        // ExecuteScalar returns null when no row matches, which is what marks a missing table.
        return cmd.ExecuteScalar() != null;
    }

    /// <summary>The columns a table really has, by name - the client's table
    /// changes shape between releases, so a reader asks before assuming.</summary>
    public static HashSet<string> Columns(SqliteConnection connection, string table) {
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var cmd = connection.CreateCommand();
        cmd.CommandText = $"PRAGMA table_info(\"{table.Replace("\"", "\"\"", StringComparison.Ordinal)}\")";
        using var reader = cmd.ExecuteReader();
        while (reader.Read()) columns.Add(reader.GetString(1));
        return columns;
    }

    /// <summary>A cell as text, whatever type SQLite actually returns for
    /// it - reading a number column with GetString throws instead.</summary>
    public static string Text(SqliteDataReader reader, int i) {
        return reader.IsDBNull(i)
            ? string.Empty
            : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>A cell as a number, whatever type SQLite stores it as.</summary>
    public static long Long(SqliteDataReader reader, int i) {
        // A null cell reads as 0, so a missing value and a real zero look the same to the caller.
        return reader.IsDBNull(i) ? 0 : Convert.ToInt64(reader.GetValue(i), CultureInfo.InvariantCulture);
    }

    /// <summary>Turn a snippet or template that is plain text into HTML the
    /// rest of the pipeline can carry as it is: every "&" "<" ">" would
    /// otherwise be read as markup, and the line breaks are kept so the
    /// text lays out the way it was written.</summary>
    public static string PlainToHtml(string text) {
        // The ampersand must be escaped first; done later it would turn the "&lt;" and "&gt;" just
        // produced into "&amp;lt;" and "&amp;gt;".
        return text
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal)
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace("\n", "<br>", StringComparison.Ordinal);
    }

    /// <summary>How many <c>&lt;img</c> a body carries.</summary>
    public static int CountImages(string html) {
        var count = 0;
        var at    = 0;
        while ((at = html.IndexOf("<img", at, StringComparison.OrdinalIgnoreCase)) >= 0) {
            count++;
            // Skipping past the match lets the search move on; "<IMG" and "<img" both count, and
            // so would any tag that merely starts with "<img".
            at   += 4;
        }
        return count;
    }

    /// <summary>A name not already taken, by adding " (2)", " (3)" - so a
    /// collision does not simply overwrite.</summary>
    public static string UniqueName(string name, HashSet<string> used) {
        var candidate = name;
        // HashSet.Add both tests and claims the name, so the returned name is already recorded as
        // used; "Memo" taken twice yields "Memo (2)", then "Memo (3)".
        for (var n = 2; !used.Add(candidate); n++) candidate = $"{name} ({n})";
        return candidate;
    }

    /// <summary>Keep the low 24 bits of a colour and force the alpha byte to
    /// FF: everything downstream reads this as ARGB, where an alpha of 0
    /// means transparent.</summary>
    public static int Argb(int rgb) {
        // For example 0x123456 becomes 0xFF123456; any high byte the input had is dropped.
        return (unchecked((int)0xFF000000)) | (rgb & 0x00FFFFFF);
    }

    /// <summary>Parse a "#RRGGBB" string to an opaque ARGB colour, or the
    /// fallback when it is not one - shared by every reader.</summary>
    public static int ParseHexColor(string value, int fallback) {
        var hex = value.Trim().TrimStart('#');
        // Only exactly six hex digits count, so a three-digit "#abc" or an eight-digit value with
        // alpha falls back.
        return hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb)
            ? Argb(rgb)
            : fallback;
    }

    /// <summary>Escape text for an iCalendar <c>TEXT</c> value.</summary>
    public static string IcsEscape(string text) {
        // Backslashes go first, otherwise the backslashes added for ";" and "," would be doubled
        // again.
        return text.Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace(";", "\\;", StringComparison.Ordinal)
            .Replace(",", "\\,", StringComparison.Ordinal)
            .Replace("\r\n", "\\n", StringComparison.Ordinal)
            .Replace("\n", "\\n", StringComparison.Ordinal)
            .Replace("\r", "\\n", StringComparison.Ordinal);
    }

    /// <summary>A date or a date-time as an iCalendar property line -
    /// UTC, or a floating date-time for a time shown where it
    /// was made.</summary>
    public static string IcsTime(string name, DateTime value, bool allDay, bool floating) {
        // An all-day value writes only the date, so its time part is ignored; the Z form assumes
        // the caller already passed UTC.
        return allDay
            ? name + ";VALUE=DATE:" + value.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
            : floating
                ? name + ":" + value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)
                : name + ":" + value.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
    }

    /// <summary>Hand a collected set of VEVENTs to the ICS importer to read.</summary>
    public static List<IcsConverter.ParsedEvent> ParseEvents(
        IEnumerable<string> vevents, List<string> warnings) {
        var sb = new StringBuilder();
        // The VEVENTs are wrapped in a minimal calendar so the importer sees a complete VCALENDAR;
        // each vevent must bring its own CRLF endings.
        sb.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//WelnoTix//IxneVio Import//DE\r\n");
        foreach (var vevent in vevents) sb.Append(vevent);
        sb.Append("END:VCALENDAR\r\n");
        return IcsConverter.Parse(sb.ToString(), warnings);
    }
}
