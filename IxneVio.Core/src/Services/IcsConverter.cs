/*
 * Converts between iCalendar text and the app's CalendarEvent model in both directions, and wraps
 * exported text in MIME mails for invitations, replies and cancellations. Reading detects base64,
 * unfolds continuation lines, splits each line into a Property and stacks them into a tree of
 * Component nodes. Parse then maps every VEVENT under the first VCALENDAR into ParsedEvent
 * records, and ImportTextAsync matches them by ICalUid against one folder to create, update,
 * delete or skip stored events. Writing goes the other way: Build emits a VCALENDAR from
 * WriteEvent output, with every line folded by AppendFolded, and BuildInvitation places that text
 * beside an HTML summary. Apart from the constant tables, no state is shared between calls.
 */
using System.Globalization;
using System.Text;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;
using MimeKit.Utils;

using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// iCalendar (RFC 5545) für Kalenderimport und -export sowie für Einladungen, Antworten und Absagen per E-Mail.
/// </summary>
public static class IcsConverter
{
    /// <summary>
    /// Written as the PRODID line of every calendar that Build produces.
    /// </summary>
    private const string ProductId = "-//WelnoTix.at//IxneVio//DE";
    /// <summary>
    /// Parse appends this marker and the UTC recurrence id to the UID, so a single exception gets
    /// its own store key apart from its series. SplitUid cuts at the same marker on export to
    /// recover UID and RECURRENCE-ID.
    /// </summary>
    private const string RidMarker = "#RID"; // kennzeichnet eine Ausnahme in der RECURRENCE-ID
    /// <summary>
    /// Maps two-letter BYDAY codes to DayOfWeek, ignoring case. DayCode performs the reverse
    /// mapping on export.
    /// </summary>
    private static readonly Dictionary<string, DayOfWeek> DayCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["MO"] = DayOfWeek.Monday, ["TU"] = DayOfWeek.Tuesday, ["WE"] = DayOfWeek.Wednesday,
        ["TH"] = DayOfWeek.Thursday, ["FR"] = DayOfWeek.Friday, ["SA"] = DayOfWeek.Saturday,
        ["SU"] = DayOfWeek.Sunday
    };

    // ---------------------------------------------------------------- Lesen

    /// <summary>Eine Zeile mit Parametern, z. B. DTSTART;TZID=Europe/Vienna</summary>
    private sealed class Property
    {
        /// <summary>
        /// ParseLine stores the name upper-cased. Parameter keys compare without case, and a
        /// repeated key keeps its last value.
        /// </summary>
        public string Name = "";
        public Dictionary<string, string> Parameters = new(StringComparer.OrdinalIgnoreCase);
        public string Value = "";

        /// <summary>
        /// Returns an empty string for an absent parameter, so callers can call Equals on the
        /// result without a null check.
        /// </summary>
        public string Param(string name) => Parameters.TryGetValue(name, out var v) ? v : "";
    }

    /// <summary>
    /// One node of the parsed tree. BEGIN adds a child and END closes it. Properties keep file
    /// order, so First returns the earliest line with a given name.
    /// </summary>
    private sealed class Component
    {
        public List<Component> Children = new();
        public string Name = "";
        public List<Property> Properties = new();

        /// <summary>Zeilen können mehrfach vorkommen (z. B. EXDATE) – deshalb immer Listen.</summary>
        public Property? First(string name) => Properties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Yields every line with that name in file order. It is used for the lines that may
        /// repeat: EXDATE, ATTENDEE, CATEGORIES and X-ALT-DESC.
        /// </summary>
        public IEnumerable<Property> All(string name)
            => Properties.Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Entfaltet Fortsetzungszeilen (Zeilen beginnen dann mit Leerzeichen/Tab).
    /// </summary>
    private static List<string> Unfold(string text)
    {
        // Line endings are normalised to \n first, so CRLF, CR and LF input unfold the same way.
        // Blank raw lines end the current line and are dropped, because only non-empty builders
        // are added.
        var lines = new List<string>();
        var current = new StringBuilder();
        foreach (var raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            // A leading space or tab marks a continuation, and exactly that one character is
            // removed. For example, "DESCRIPTION:Hel" followed by " lo" becomes
            // "DESCRIPTION:Hello".
            if (raw.Length > 0 && (raw[0] == ' ' || raw[0] == '\t'))
                current.Append(raw, 1, raw.Length - 1);
            else
            {
                // Flushes the previous logical line before starting a new one.
                if (current.Length > 0) lines.Add(current.ToString());
                current.Clear();
                current.Append(raw);
            }
        }
        if (current.Length > 0) lines.Add(current.ToString());
        return lines;
    }

    /// <summary>
    /// Scans the line once for the first unquoted semicolon and the first unquoted colon. The colon
    /// ends the scan, so colons inside the value stay part of it.
    /// </summary>
    private static Property? ParseLine(string line)
    {
        var p = new Property();
        // Der Doppelpunkt trennt Name/Parameter vom Wert – ausserhalb von Anführungszeichen, denn
        // Parameterwerte können ihn enthalten (z. B. CN="Müller: Anna").
        var colon = -1;
        var semi = -1;
        var inQuotes = false;
        // A quote toggles quoting, so a separator inside a quoted parameter value is neither taken
        // as the name end nor as the value start.
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '"') inQuotes = !inQuotes;
            else if (!inQuotes && c == ';' && semi < 0) semi = i;
            else if (!inQuotes && c == ':')
            {
                // colon holds the index just after the colon, which is where the value starts.
                // Without any parameter, semi moves to the colon so the name ends there: for
                // "SUMMARY:Hi", semi is 7 and colon is 8.
                colon = i + 1;
                if (semi < 0) semi = i;
                break;
            }
        }
        // A line without an unquoted colon is returned as null, and ParseComponents skips it.
        if (colon < 0) return null;

        // Name ist alles vor dem ersten nicht eingeklammerten Parameter.
        p.Name = line[..semi].Trim().ToUpperInvariant();
        p.Value = line[colon..];

        // For "ATTENDEE;CN=Anna;ROLE=CHAIR:mailto:…", semi is 8 and colon is 28, so paramText is
        // the range [9..27], "CN=Anna;ROLE=CHAIR". When no parameter exists, semi equals colon - 1
        // and paramText stays empty.
        var paramText = semi >= colon - 1 ? "" : line[(semi + 1)..(colon - 1)];
        foreach (var part in SplitOutsideQuotes(paramText, ';'))
        {
            var eq = part.IndexOf('=');
            // Parts without '=' or with an empty key are skipped.
            if (eq <= 0) continue;
            var key = part[..eq].Trim();
            var value = part[(eq + 1)..].Trim();
            // Surrounding quotes are removed, so a quoted CN containing a colon comes back without
            // its quotes. Only a value that both starts and ends with a quote is unquoted.
            if (value.Length >= 2 && value[0] == '"' && value[^1] == '"')
                value = value[1..^1];
            p.Parameters[key] = value;
        }
        return p;
    }

    /// <summary>
    /// Quote characters stay in the pieces, and ParseLine strips them afterwards. A trailing
    /// separator yields a final empty piece.
    /// </summary>
    private static IEnumerable<string> SplitOutsideQuotes(string text, char separator)
    {
        // Null or empty input yields no pieces at all. Any other input yields at least one piece.
        if (string.IsNullOrEmpty(text)) yield break;
        var sb = new StringBuilder();
        var inQuotes = false;
        foreach (var c in text)
        {
            if (c == '"') inQuotes = !inQuotes;
            if (c == separator && !inQuotes)
            {
                yield return sb.ToString();
                sb.Clear();
                continue;
            }
            sb.Append(c);
        }
        yield return sb.ToString();
    }

    /// <summary>
    /// Base64-kodiertes iCalendar erkennen und entschlüsseln; alles andere bleibt unverändert.
    /// </summary>
    private static string DecodeBase64Calendar(string text)
    {
        // The BOM is trimmed before the check, so a UTF-8 file with a BOM still counts as plain
        // text. Plain text is returned untrimmed.
        var trimmed = text.Trim().TrimStart('\uFEFF');
        if (trimmed.StartsWith("BEGIN:", StringComparison.OrdinalIgnoreCase)) return text;

        // All whitespace, including line breaks, is removed before the length check, so base64
        // wrapped over many lines is still accepted.
        var body = new string(trimmed.Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (body.Length == 0 || body.Length % 4 != 0) return text;
        try
        {
            // The bytes are read as UTF-8. The result is used only if it starts with
            // BEGIN:VCALENDAR after leading whitespace, otherwise the input is returned unchanged.
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(body)).TrimStart('\uFEFF');
            return decoded.TrimStart().StartsWith("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase) ? decoded : text;
        }
        catch (FormatException) { return text; }
    }

    /// <summary>
    /// A stack tracks open components, and each property attaches to the innermost open one. A
    /// component without an END stays open, so the lines after it attach to it.
    /// </summary>
    private static Component ParseComponents(string text)
    {
        var root = new Component { Name = "ROOT" };
        var stack = new Stack<Component>();
        stack.Push(root);
        foreach (var raw in Unfold(DecodeBase64Calendar(text)))
        {
            if (raw.Trim().Length == 0) continue;
            var prop = ParseLine(raw);
            if (prop is null) continue;
            if (prop.Name == "BEGIN")
            {
                // Component names are upper-cased, so Descendants and the VALARM filter can
                // compare them exactly.
                var c = new Component { Name = prop.Value.Trim().ToUpperInvariant() };
                stack.Peek().Children.Add(c);
                stack.Push(c);
            }
            else if (prop.Name == "END")
            {
                // END is not checked against the name on top of the stack; it closes whichever
                // component is innermost. The root is never popped, so a stray END has no effect.
                if (stack.Count > 1) stack.Pop();
            }
            else
                stack.Peek().Properties.Add(prop);
        }
        return root;
    }

    /// <summary>
    /// Walks depth-first in document order, yielding a parent before its children. Nested
    /// components with the same name are found as well.
    /// </summary>
    private static IEnumerable<Component> Descendants(Component c, string name)
    {
        foreach (var child in c.Children)
        {
            if (child.Name == name) yield return child;
            foreach (var d in Descendants(child, name)) yield return d;
        }
    }

    // ---------------------------------------------------------------- Text & Zeitzonen

    private static string Unescape(string value)
    {
        // A backslash followed by n or N becomes a newline, and any other escaped character is
        // kept as itself. A lone trailing backslash is kept.
        var sb = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            if (c == '\\' && i + 1 < value.Length)
            {
                var n = value[++i];
                sb.Append(n is 'n' or 'N' ? '\n' : n); // \, \; \\ stehen für das Zeichen selbst
            }
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>CATEGORIES:Arbeit,Privat,Familie – jede Kategorie wird einzeln entschärft.</summary>
    private static List<string> SplitList(string value)
    {
        // Escaped pairs are copied without change so that "\," does not split; each item is
        // unescaped only after splitting. For example, "A\,B,C" gives ["A,B", "C"].
        var items = new List<string>();
        var cur = new StringBuilder();
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            // Copies the backslash and the escaped character together, so the next loop step
            // starts after the escaped character.
            if (c == '\\' && i + 1 < value.Length)
            {
                cur.Append(c).Append(value[++i]);
                continue;
            }
            if (c == ',')
            {
                items.Add(Unescape(cur.ToString()).Trim());
                cur.Clear();
                continue;
            }
            cur.Append(c);
        }
        items.Add(Unescape(cur.ToString()).Trim());
        // Items that are empty after trimming are dropped, so "A,,B" gives two categories.
        return items.Where(s => s.Length > 0).ToList();
    }

    /// <summary>
    /// Returns null for a blank TZID. ParseDateTime then falls back to the machine's local zone.
    /// </summary>
    private static TimeZoneInfo? FindZone(string tzid)
    {
        if (string.IsNullOrWhiteSpace(tzid)) return null;
        var id = tzid.Trim().Trim('"').TrimStart('/');
        // Tries the identifier as written and then with underscores replaced by spaces. Each form
        // is looked up first as a system id, then converted from IANA to Windows. Lookup
        // exceptions are swallowed so the next form is tried.
        foreach (var candidate in new[] { id, id.Replace('_', ' ') })
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(candidate); } catch { /* anders schreiben */ }
            if (TimeZoneInfo.TryConvertIanaIdToWindowsId(candidate, out var win))
                try { return TimeZoneInfo.FindSystemTimeZoneById(win); } catch { }
        }
        // Last resort: the first system zone whose StandardName occurs inside the TZID, or whose
        // DisplayName equals it exactly.
        return TimeZoneInfo.GetSystemTimeZones()
            .FirstOrDefault(z => id.Contains(z.StandardName, StringComparison.OrdinalIgnoreCase)
                                 || id.Equals(z.DisplayName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Liefert die UTC-DateTime und ob die Angabe ein Tagesblock ist.</summary>
    private static (DateTime Utc, bool AllDay)? ParseDateTime(string value, string valueType, string tzid)
    {
        // Returns null for empty or unparsable values. Timed values come back in UTC with AllDay
        // false.
        value = value.Trim();
        if (value.Length == 0) return null;

        // A date-only value is recognised by VALUE=DATE or by being exactly eight digits. It is
        // returned as midnight of that date, marked UTC but not converted, so an all-day event
        // keeps its calendar date in every zone.
        if (valueType.Equals("DATE", StringComparison.OrdinalIgnoreCase) || (value.Length == 8 && value.All(char.IsDigit)))
        {
            if (DateTime.TryParseExact(value[..8], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return (DateTime.SpecifyKind(d.Date, DateTimeKind.Utc), true);
            return null;
        }

        // A trailing Z or z marks UTC; the value is then taken as is without a zone lookup. Times
        // are accepted with or without seconds.
        var utc = value.EndsWith('Z') || value.EndsWith('z');
        var body = utc ? value[..^1] : value;
        if (!DateTime.TryParseExact(body, new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            return null;

        if (utc) return (DateTime.SpecifyKind(dt, DateTimeKind.Utc), false);

        // A floating or zoned time is converted from the TZID zone when one is found.
        var zone = FindZone(tzid);
        if (zone is not null)
        {
            // ConvertTimeToUtc throws ArgumentException for a wall time inside the spring-forward
            // gap, which sends the conversion to the catch branch.
            try { return (TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), zone), false); }
            catch (ArgumentException) { /* nicht existente Zeit durch Zeitumstellung: eine Stunde später */ return (TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt.AddHours(1), DateTimeKind.Unspecified), zone), false); }
        }
        // Without a TZID, or with an unknown one, the time is read as machine-local time.
        return (DateTime.SpecifyKind(dt, DateTimeKind.Local).ToUniversalTime(), false);
    }

    /// <summary>
    /// Only the first value of a comma-separated list is used.
    /// </summary>
    private static (DateTime Utc, bool AllDay)? ParseDateProperty(Property? p)
        => p is null ? null : ParseDateTime(p.Value.Split(',')[0], p.Param("VALUE"), p.Param("TZID"));

    // ---------------------------------------------------------------- Zeitangaben

    /// <summary>
    /// DURATION: „PT1H30M“, „+PT15M“, „P1DT2H“ … Ergebnis als (vorzeichenbehaftete) Minuten,
    /// negativ bedeutet „vorher“.
    /// </summary>
    public static int? ParseDurationMinutes(string value)
    {
        // Digits are collected until a designator letter consumes them. W and D count anywhere,
        // while H, M and S count only after T, so "P1M" adds nothing. A missing leading P, or
        // empty input, gives null.
        value = value.Trim().ToUpperInvariant();
        if (value.Length == 0) return null;
        var sign = 1;
        if (value[0] == '+' || value[0] == '-')
        {
            sign = value[0] == '-' ? -1 : 1;
            value = value[1..];
        }
        if (!value.StartsWith('P')) return null;

        double minutes = 0;
        var number = new StringBuilder();
        var timePart = false;
        foreach (var ch in value[1..])
        {
            if (char.IsDigit(ch)) { number.Append(ch); continue; }
            if (ch == 'T') { timePart = true; continue; }
            // A designator with no digits before it counts as zero. Digits before an unknown
            // letter are consumed and add nothing.
            var n = number.Length > 0 ? double.Parse(number.ToString(), CultureInfo.InvariantCulture) : 0;
            number.Clear();
            minutes += ch switch
            {
                'W' => n * 7 * 1440,
                'D' => n * 1440,
                'H' when timePart => n * 60,
                'M' when timePart => n,
                'S' when timePart => n / 60,
                _ => 0
            };
        }
        // The total is rounded at the end, and Math.Round rounds halves to even. "-PT1H30M" gives
        // -90, "P1DT2H" gives 1560, "PT90S" gives 2 and "PT30S" gives 0.
        return sign * (int)Math.Round(minutes);
    }

    /// <summary>
    /// RRULE:FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,TU … – nur die unterstützten Teile werden übernommen,
    /// der Rest (BYSETPOS, WKST, BYWEEKNO …) wird ignoriert. Nicht unterstützte Frequenzen
    /// (z. B. stündlich) ergeben keine Wiederholung und eine Warnung.
    /// </summary>
    public static RecurrencePattern? ParseRRule(string value, DateTime startLocal)
        => ParseRRule(value, startLocal, new List<string>(), "");

    /// <summary>
    /// Warnings go to the caller's list and use subject to name the event. The public overload
    /// passes a list that is then discarded.
    /// </summary>
    private static RecurrencePattern? ParseRRule(string value, DateTime startLocal, List<string> warnings, string subject)
    {
        // Splits "KEY=VALUE" pairs and upper-cases the keys; parts without '=' are dropped. For a
        // repeated key the first value wins.
        var parts = value.Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
            .GroupBy(p => p[0].Trim().ToUpperInvariant())
            .ToDictionary(g => g.Key, g => g.First()[1].Trim());

        // A rule without FREQ yields no recurrence and no warning.
        if (!parts.TryGetValue("FREQ", out var freq)) return null;
        var pattern = new RecurrencePattern
        {
            Frequency = freq.ToUpperInvariant() switch
            {
                "DAILY" => RecurrenceFrequency.Daily,
                "WEEKLY" => RecurrenceFrequency.Weekly,
                "MONTHLY" => RecurrenceFrequency.Monthly,
                "YEARLY" => RecurrenceFrequency.Yearly,
                _ => RecurrenceFrequency.None
            }
        };
        // Unsupported frequencies such as HOURLY yield null, so the event is imported as a single
        // appointment.
        if (pattern.Frequency == RecurrenceFrequency.None)
        {
            warnings.Add(L.T("„{0}“: Wiederholung {1} wird nicht unterstützt, nur der erste Termin wurde übernommen.", subject, freq));
            return null;
        }
        // INTERVAL and COUNT are taken only when they are positive integers; otherwise the
        // pattern's defaults remain.
        if (parts.TryGetValue("INTERVAL", out var iv) && int.TryParse(iv, out var interval) && interval > 0)
            pattern.Interval = interval;
        if (parts.TryGetValue("COUNT", out var count) && int.TryParse(count, out var c) && c > 0)
            pattern.Count = c;
        // UNTIL is parsed without a zone. A Z value is converted to the machine-local date, a
        // floating value is read as local, and a date value is kept. The time of day is dropped,
        // so EndDate is a local date of kind Unspecified.
        if (parts.TryGetValue("UNTIL", out var until))
        {
            var u = ParseDateTime(until, "", "");
            if (u is not null)
                pattern.EndDate = DateTime.SpecifyKind((u.Value.AllDay ? u.Value.Utc : u.Value.Utc.ToLocalTime()).Date, DateTimeKind.Unspecified);
        }
        if (parts.TryGetValue("BYDAY", out var byday))
        {
            var ordinal = false;
            // Unknown day codes are ignored and repeated days are added once.
            foreach (var token in byday.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var code = token.Trim();
                // Tokens longer than two characters carry an ordinal prefix. Only their last two
                // letters are used, and ordinal is noted so a warning follows.
                if (code.Length > 2)
                {
                    ordinal = true;               // 2MO, -1FR …
                    code = code[^2..];
                }
                if (DayCodes.TryGetValue(code, out var day) && !pattern.DaysOfWeek.Contains(day))
                    pattern.DaysOfWeek.Add(day);
            }
            // FREQ=DAILY;BYDAY=MO,TU entspricht einer wöchentlichen Wiederholung an diesen Tagen.
            if (pattern.Frequency == RecurrenceFrequency.Daily && pattern.DaysOfWeek.Count > 0 && pattern.Interval == 1)
                pattern.Frequency = RecurrenceFrequency.Weekly;
            // This runs after a DAILY rule has become WEEKLY. Any other frequency that still has
            // weekdays loses them: FREQ=MONTHLY;BYDAY=2MO stays monthly with no weekday, and
            // FREQ=DAILY;INTERVAL=2;BYDAY=MO stays daily.
            if (pattern.Frequency != RecurrenceFrequency.Weekly && (ordinal || pattern.DaysOfWeek.Count > 0))
            {
                // Monatsmuster mit Wochentag wird als monatlich am gleichen Monatstag interpretiert.
                warnings.Add(L.T("„{0}“: Muster „{1}“ (z. B. \"jeden 2. Montag\") wird als fester Tag im Monat übernommen.", subject, value));
                pattern.DaysOfWeek.Clear();
            }
        }
        // Only the first listed day is used. Zero, negative values such as -1 and non-numbers get
        // a warning and leave DayOfMonth unset.
        if (parts.TryGetValue("BYMONTHDAY", out var mday))
        {
            if (int.TryParse(mday.Split(',')[0], out var day) && day > 0)
                pattern.DayOfMonth = day;
            else
                warnings.Add(L.T("„{0}“: Tag im Monat „{1}“ wird nicht unterstützt.", subject, mday));
        }
        // Only the first listed month in the range 1–12 is used. Other values are ignored without
        // a warning.
        if (parts.TryGetValue("BYMONTH", out var bymonth)
            && int.TryParse(bymonth.Split(',')[0], out var month) && month is >= 1 and <= 12)
            pattern.Month = month;
        if (pattern.Frequency == RecurrenceFrequency.Weekly && pattern.DaysOfWeek.Count == 0)
            pattern.DaysOfWeek.Add(startLocal.DayOfWeek);    // ohne BYDAY gilt der Wochentag des Beginns
        return pattern;
    }

    /// <summary>
    /// Unknown values, including NEEDS-ACTION and a missing PARTSTAT, map to None.
    /// </summary>
    private static AttendeeResponse ParsePartStat(string value) => value.ToUpperInvariant() switch
    {
        "ACCEPTED" => AttendeeResponse.Accepted,
        "TENTATIVE" => AttendeeResponse.Tentative,
        "DECLINED" => AttendeeResponse.Declined,
        _ => AttendeeResponse.None
    };

    /// <summary>
    /// Strips a "mailto:" prefix in any letter case and trims the rest.
    /// </summary>
    private static string MailAddress(string value)
    {
        var v = value.Trim();
        if (v.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) v = v[7..];
        return v.Trim();
    }

    // ---------------------------------------------------------------- Import

    /// <summary>
    /// Ein gelesener Termin mit UID, Ausnahmezeitpunkt und Absagekennzeichen.
    /// </summary>
    public sealed class ParsedEvent
    {
        /// <summary>
        /// Its ICalUid may carry the RID marker. Uid below is the bare UID that pairs an exception
        /// with its series.
        /// </summary>
        public CalendarEvent Event { get; init; } = new();
        /// <summary>
        /// Trimmed UID as found in the file. It is empty when the event had none, even though the
        /// event itself then gets a generated ICalUid.
        /// </summary>
        public string Uid { get; init; } = "";

        /// <summary>RECURRENCE-ID einer einzelnen Ausnahme einer Serie, sonst leer.</summary>
        public DateTime? RecurrenceId { get; init; }
        /// <summary>
        /// Set when the calendar's METHOD is CANCEL or the event's STATUS is CANCELLED.
        /// </summary>
        public bool Cancelled { get; init; }
    }

    /// <summary>Liefert die METHOD eines iCalendar-Textes (z. B. REQUEST, REPLY, CANCEL).</summary>
    public static string MethodOf(string text)
    {
        // Looks in the first VCALENDAR, or in the root when none exists. Returns the upper-cased
        // METHOD, or an empty string.
        var doc = ParseComponents(text);
        var calendar = Descendants(doc, "VCALENDAR").FirstOrDefault() ?? doc;
        return calendar.First("METHOD")?.Value.Trim().ToUpperInvariant() ?? "";
    }

    /// <summary>
    /// Wandelt iCalendar-Termine in die lokale Terminstruktur um. Was sich nicht abbilden lässt, wird
    /// übersprungen oder vereinfacht und in <paramref name="warnings"/> gemeldet.
    /// </summary>
    public static List<ParsedEvent> Parse(string text, List<string>? warnings = null)
    {
        // Without a caller list, warnings are collected and then discarded.
        warnings ??= new List<string>();
        var doc = ParseComponents(text);
        var calendar = Descendants(doc, "VCALENDAR").FirstOrDefault() ?? doc;
        var method = calendar.First("METHOD")?.Value.Trim().ToUpperInvariant() ?? "";
        var result = new List<ParsedEvent>();
        // Every VEVENT under the calendar is visited, including nested ones, in document order.
        foreach (var vevent in Descendants(calendar, "VEVENT"))
        {
            var subject = Unescape(vevent.First("SUMMARY")?.Value ?? "").Trim();
            var start = ParseDateProperty(vevent.First("DTSTART"));
            // Events without a parsable DTSTART are skipped with a warning.
            if (start is null) { warnings.Add(L.T("„{0}“: ohne gültigen Beginn übersprungen.", subject)); continue; }
            var allDay = start.Value.AllDay;

            // Ende, sonst Dauer; fehlt beides, dauert ein Ganztagstermin einen Tag, sonst nichts.
            DateTime end;
            // DTEND is used directly only when its all-day form matches DTSTART; otherwise
            // DURATION is tried, with negatives clamped to zero. A mismatched DTEND is used last.
            // For an all-day start, that DTEND becomes its local date. For a timed start with a
            // date-only DTEND, the end is that date's midnight value as parsed.
            var dtEnd = ParseDateProperty(vevent.First("DTEND"));
            if (dtEnd is not null && dtEnd.Value.AllDay == allDay)
                end = dtEnd.Value.Utc;
            else if (vevent.First("DURATION") is { } dur && ParseDurationMinutes(dur.Value) is { } minutes)
                end = start.Value.Utc.AddMinutes(Math.Max(0, minutes));
            else if (dtEnd is not null)
                end = allDay ? DateTime.SpecifyKind(dtEnd.Value.Utc.ToLocalTime().Date, DateTimeKind.Utc) : dtEnd.Value.Utc;
            else
                end = allDay ? start.Value.Utc.AddDays(1) : start.Value.Utc;
            // An all-day event lasts at least one day. For example, DTEND equal to DTSTART ends
            // one day later.
            if (allDay && end <= start.Value.Utc) end = start.Value.Utc.AddDays(1);
            // A timed event never ends before it starts; a reversed range collapses to zero
            // length.
            if (end < start.Value.Utc) end = start.Value.Utc;

            var ev = new CalendarEvent { Subject = subject };
            ev.Location = Unescape(vevent.First("LOCATION")?.Value ?? "").Trim();
            ev.AllDay = allDay;
            ev.StartUtc = start.Value.Utc;
            ev.EndUtc = end;
            // Stays null unless a VALARM below sets it.
            ev.ReminderMinutes = null;

            // text/html vor plain text: HTML ist der reichhaltige Teil.
            var html = vevent.All("X-ALT-DESC").FirstOrDefault(p => p.Param("FMTTYPE").Equals("text/html", StringComparison.OrdinalIgnoreCase));
            // X-ALT-DESC content is unescaped and used as HTML directly. A plain DESCRIPTION is
            // passed through HtmlUtil.FromText instead.
            if (html is not null) ev.BodyHtml = Unescape(html.Value);
            else if (vevent.First("DESCRIPTION") is { } desc) ev.BodyHtml = HtmlUtil.FromText(Unescape(desc.Value));

            // For all-day events the stored date itself is used; timed starts are converted to
            // machine-local time. The value supplies the default weekday for a rule without BYDAY
            // and the time of day for date-only EXDATEs.
            var startLocal = allDay ? DateTime.SpecifyKind(ev.StartUtc, DateTimeKind.Unspecified) : ev.StartUtc.ToLocalTime();
            if (vevent.First("RRULE") is { } rrule) ev.Recurrence = ParseRRule(rrule.Value, startLocal, warnings, subject);
            // Each comma-separated EXDATE value is parsed with its own VALUE and TZID and
            // converted to the event's form. Repeated values are stored once.
            foreach (var ex in vevent.All("EXDATE"))
                foreach (var part in ex.Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var d = ParseDateTime(part, ex.Param("VALUE"), ex.Param("TZID"));
                    if (d is null) continue;
                    var exdt = d.Value.Utc;
                    // A timed exception on an all-day event becomes the local date at midnight,
                    // marked UTC. A date-only exception on a timed event gets the series' local
                    // start time and is stored through RecurrenceExpander.ToStored.
                    if (allDay && !d.Value.AllDay) exdt = DateTime.SpecifyKind(exdt.ToLocalTime().Date, DateTimeKind.Utc);
                    else if (!allDay && d.Value.AllDay) exdt = RecurrenceExpander.ToStored(DateTime.SpecifyKind(exdt, DateTimeKind.Unspecified).Date + startLocal.TimeOfDay, false);
                    if (!ev.ExceptionDatesUtc.Contains(exdt)) ev.ExceptionDatesUtc.Add(exdt);
                }

            // The organizer's name comes from CN and the address from the value without mailto.
            if (vevent.First("ORGANIZER") is { } org)
            {
                ev.OrganizerName = org.Param("CN");
                ev.OrganizerAddress = MailAddress(org.Value);
            }
            // Attendees without an address are skipped.
            foreach (var att in vevent.All("ATTENDEE"))
            {
                // An attendee is required unless ROLE is OPT-PARTICIPANT or NON-PARTICIPANT. A
                // missing ROLE counts as required.
                var address = MailAddress(att.Value);
                if (address.Length == 0) continue;
                ev.Attendees.Add(new Attendee
                {
                    Name = att.Param("CN"),
                    Address = address,
                    Required = !att.Param("ROLE").Equals("OPT-PARTICIPANT", StringComparison.OrdinalIgnoreCase)
                               && !att.Param("ROLE").Equals("NON-PARTICIPANT", StringComparison.OrdinalIgnoreCase),
                    Response = ParsePartStat(att.Param("PARTSTAT"))
                });
            }
            // Categories from all CATEGORIES lines are merged. Duplicates that differ only in case
            // keep the first spelling.
            foreach (var cat in vevent.All("CATEGORIES"))
                foreach (var c in SplitList(cat.Value))
                    if (!ev.Categories.Contains(c, StringComparer.OrdinalIgnoreCase)) ev.Categories.Add(c);

            // The vendor meeting properties, URL, location and body are all handed over, and the
            // detected provider and link are stored on the event.
            var (meetingProvider, meetingUrl) = OnlineMeetings.Detect(
                vevent.First("X-MICROSOFT-SKYPETEAMSMEETINGURL")?.Value,
                vevent.First("X-GOOGLE-CONFERENCE")?.Value,
                vevent.First("URL")?.Value,
                ev.Location,
                ev.BodyHtml);
            ev.OnlineMeetingProvider = meetingProvider;
            ev.OnlineMeetingUrl = meetingUrl;

            // PRIVATE and CONFIDENTIAL mark the event private. Any other value, or no CLASS,
            // leaves it public.
            var classification = vevent.First("CLASS")?.Value.Trim().ToUpperInvariant() ?? "";
            ev.IsPrivate = classification is "PRIVATE" or "CONFIDENTIAL";
            // PRIORITY 1–4 (high), 5 (normal), 6–9 (low)
            if (int.TryParse(vevent.First("PRIORITY")?.Value.Trim(), out var prio) && prio > 0)
                ev.Importance = prio <= 4 ? Importance.High : prio >= 6 ? Importance.Low : Importance.Normal;

            // Precedence: the Microsoft busy status first, then TRANSP:TRANSPARENT as Free, then
            // Free for all-day and Busy for timed events.
            var busy = vevent.First("X-MICROSOFT-CDO-BUSYSTATUS")?.Value.Trim().ToUpperInvariant();
            ev.ShowAs = busy switch
            {
                "FREE" => ShowAs.Free,
                "TENTATIVE" => ShowAs.Tentative,
                "OOF" => ShowAs.OutOfOffice,
                "WORKINGELSEWHERE" => ShowAs.WorkingElsewhere,
                "BUSY" => ShowAs.Busy,
                _ when vevent.First("TRANSP") is { } transp && transp.Value.Trim().Equals("TRANSPARENT", StringComparison.OrdinalIgnoreCase) => ShowAs.Free,
                _ => allDay ? ShowAs.Free : ShowAs.Busy
            };
            // STATUS:TENTATIVE wins only when no busy-status line exists, and then it overrides a
            // TRANSPARENT Free too.
            if ((vevent.First("STATUS")?.Value.Trim().Equals("TENTATIVE", StringComparison.OrdinalIgnoreCase) ?? false) && busy is null)
                ev.ShowAs = ShowAs.Tentative;

            // Erinnerung: erster VALARM mit TRIGGER (negative DURATION = so viele Minuten vorher).
            foreach (var alarm in vevent.Children.Where(c => c.Name == "VALARM"))
            {
                // Alarms without a TRIGGER are passed over. The first alarm that has one decides,
                // and the break below ends the loop even when its trigger cannot be parsed.
                if (alarm.First("TRIGGER") is not { } trigger) continue;
                // An absolute trigger counts the minutes from the trigger to the start. For
                // all-day events, the start is local midnight of the stored date. A trigger 30
                // minutes before the start gives 30, and a trigger after the start gives 0.
                if (trigger.Param("VALUE").Equals("DATE-TIME", StringComparison.OrdinalIgnoreCase))
                {
                    if (ParseDateTime(trigger.Value, "", "") is not { } at) break;
                    var reference = allDay ? DateTime.SpecifyKind(startLocal, DateTimeKind.Local).ToUniversalTime() : ev.StartUtc;
                    ev.ReminderMinutes = Math.Max(0, (int)Math.Round((reference - at.Utc).TotalMinutes));
                }
                else if (ParseDurationMinutes(trigger.Value) is { } minutes)
                {
                    // RELATED=END adds the event length. For a 60-minute event, -PT15M related to
                    // the end gives -(-15 + 60) = -45, which is clamped to 0. Plain -PT15M gives
                    // 15.
                    var related = trigger.Param("RELATED").Equals("END", StringComparison.OrdinalIgnoreCase)
                        ? (int)(ev.EndUtc - ev.StartUtc).TotalMinutes : 0;
                    ev.ReminderMinutes = Math.Max(0, -(minutes + related));
                }
                break;
            }

            // The RECURRENCE-ID is parsed like DTSTART, and its UTC value identifies the
            // exception.
            var uid = (vevent.First("UID")?.Value ?? "").Trim();
            DateTime? recurrenceId = null;
            if (vevent.First("RECURRENCE-ID") is { } rid)
            {
                var d = ParseDateTime(rid.Value, rid.Param("VALUE"), rid.Param("TZID"));
                if (d is not null) recurrenceId = d.Value.Utc;
            }
            // An exception's key is the UID plus the marker plus its UTC recurrence id in
            // yyyyMMdd'T'HHmmss'Z' form, and a series keeps the bare UID.
            ev.ICalUid = uid.Length == 0 ? "" : (recurrenceId is null ? uid : uid + RidMarker + recurrenceId.Value.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            // An event without a UID gets a fresh random key. It therefore never matches a stored
            // event when the same file is imported again.
            if (ev.ICalUid.Length == 0) ev.ICalUid = Guid.NewGuid().ToString("N") + "@ixnevio";

            // Event carries the store key, while Uid and RecurrenceId feed the pairing pass below.
            result.Add(new ParsedEvent
            {
                Event = ev,
                Uid = uid,
                RecurrenceId = recurrenceId,
                Cancelled = method == "CANCEL" || vevent.First("STATUS")?.Value.Trim().Equals("CANCELLED", StringComparison.OrdinalIgnoreCase) == true
            });
        }
        // Ausnahmen (RECURRENCE-ID) als Ausnahmedatum in die zugehörige Serie eintragen.
        foreach (var instance in result.Where(p => p.RecurrenceId is not null))
        {
            // The pairing runs after all events are read, so a series and its exceptions may
            // appear in any order. Each exception adds its recurrence id to the first series with
            // the same bare UID that has a rule.
            var master = result.FirstOrDefault(p => p.RecurrenceId is null && p.Uid == instance.Uid && p.Event.Recurrence is not null);
            if (master is not null && !master.Event.ExceptionDatesUtc.Contains(instance.RecurrenceId!.Value))
                master.Event.ExceptionDatesUtc.Add(instance.RecurrenceId.Value);
        }
        return result;
    }

    /// <summary>Liest eine iCalendar-Datei ein und übernimmt die Termine in den Kalenderordner.</summary>
    public static async Task<IcsImportResult> ImportAsync(ProfileSession session, FolderItem folder, string path)
    {
        // Reads the file with File.ReadAllTextAsync's encoding detection and hands the text on.
        var text = await File.ReadAllTextAsync(path);
        return await ImportTextAsync(session, folder, text);
    }

    /// <summary>
    /// Parse warnings land directly in result.Warnings, so they are reported alongside the import
    /// counts.
    /// </summary>
    public static async Task<IcsImportResult> ImportTextAsync(ProfileSession session, FolderItem folder, string text)
    {
        var result = new IcsImportResult();
        var parsed = Parse(text, result.Warnings);
        var accounts = await session.Accounts.GetAllAsync();
        var account = accounts.FirstOrDefault(a => a.Id == folder.AccountId);
        // Set when the target folder belongs to a Microsoft 365 account; an unknown account counts
        // as not.
        var remoteInvited365 = account?.Kind == AccountKind.Microsoft365;
        // The addresses of every configured account identify "me", both as organizer and as
        // attendee.
        var myAddresses = new HashSet<string>(accounts.Select(a => a.EmailAddress).Where(a => a.Length > 0), StringComparer.OrdinalIgnoreCase);
        var skipped365 = false;

        foreach (var p in parsed)
        {
            var ev = p.Event;
            // Events are matched by ICalUid only within the target folder. The same UID in another
            // folder leads to a new event here.
            var existing = (await session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("ICalUid", ev.ICalUid)))
                .FirstOrDefault(e => e.FolderId == folder.Id);

            // A cancellation deletes the matching event; without a match it counts as skipped.
            if (p.Cancelled)
            {
                if (existing is not null)
                {
                    await session.Items.DeleteEventAsync(existing, null, false);
                    result.Deleted++;
                }
                else result.Skipped++;
                continue;
            }

            // Eigene Teilnahme: ohne Teilnehmer, ohne Organisator oder mit eigener Organisatoradresse ist man
            // selbst Organisator, sonst gilt der PARTSTAT der eigenen Adresse.
            ev.MyResponse = ev.Attendees.Count == 0 || ev.OrganizerAddress.Length == 0 || myAddresses.Contains(ev.OrganizerAddress)
                ? AttendeeResponse.Organizer
                : ev.Attendees.FirstOrDefault(a => myAddresses.Contains(a.Address))?.Response ?? AttendeeResponse.None;

            // For Microsoft 365 targets, the attendees are removed and the user becomes organizer.
            // The warning below is added once per import.
            if (remoteInvited365 && ev.Attendees.Count > 0)
            {
                ev.Attendees.Clear();
                ev.MyResponse = AttendeeResponse.Organizer;
                skipped365 = true;
            }

            if (existing is not null)
            {
                // Carries over the store id, remote ids and reminder dismissal, so saving replaces
                // the stored event instead of adding a second one.
                ev.Id = existing.Id;
                ev.RemoteId = existing.RemoteId;
                ev.RemoteChangeKey = existing.RemoteChangeKey;
                ev.ReminderDismissedUntilUtc = existing.ReminderDismissedUntilUtc;
                // Skips existing occurrence items, and for a Microsoft 365 event that already has
                // a RemoteId, any import where only one of the old and new versions has a
                // recurrence.
                if (existing.IsOccurrence || (remoteInvited365 && existing.RemoteId is not null && (ev.Recurrence is null) != (existing.Recurrence is null)))
                {
                    // Einzelne Vorkommen und der Wechsel zwischen Serie und Einzeltermin bei Microsoft 365 werden nicht überschrieben.
                    result.Skipped++;
                    continue;
                }
                result.Updated++;
            }
            else result.Created++;

            // The target folder's account and id replace whatever the event carried.
            ev.AccountId = folder.AccountId;
            ev.FolderId = folder.Id;
            await session.Items.SaveEventAsync(ev, false);
        }
        // Reported once per import, however many events lost their attendees.
        if (skipped365)
            result.Warnings.Add(L.T("Teilnehmer wurden beim Import in einen Microsoft-365-Kalender nicht übernommen (sonst würden Einladungen versendet)."));
        return result;
    }

    // ---------------------------------------------------------------- Export

    private static string Escape(string? text)
        => (text ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

    /// <summary>
    /// Double quotes cannot appear inside a parameter value, so they become apostrophes. Values
    /// containing ':', ';' or ',' are wrapped in quotes: Team: Nord becomes "Team: Nord".
    /// </summary>
    private static string QuoteParam(string value)
    {
        var v = value.Replace("\"", "'");
        return v.IndexOfAny(new[] { ':', ';', ',' }) >= 0 ? "\"" + v + "\"" : v;
    }

    /// <summary>
    /// Zeilen auf 75 Oktette brechen (RFC 5545); hier Zeichengrenzen, denn Umlaute dürfen nicht geteilt werden.
    /// </summary>
    private static void AppendFolded(StringBuilder sb, string line)
    {
        // Counts UTF-8 bytes per rune and breaks before any rune that would pass 75 bytes, so a
        // multi-byte character is never split. Every line, including the last, ends in CRLF.
        var limit = 75;
        var written = 0;
        foreach (var rune in line.EnumerateRunes())
        {
            var size = rune.Utf8SequenceLength;
            // A continuation line starts with CRLF and a space, and the space counts as its first
            // byte. For example, 80 ASCII characters give 75 on the first line, then the space and
            // 5 more.
            if (written + size > limit)
            {
                sb.Append("\r\n ");
                written = 1;
                limit = 75;
            }
            sb.Append(rune.ToString());
            written += size;
        }
        sb.Append("\r\n");
    }

    /// <summary>
    /// The kind is forced to UTC without converting, so callers must pass UTC values.
    /// </summary>
    private static string Utc(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

    /// <summary>
    /// Formats the date part exactly as stored; for all-day events, StartUtc already holds the
    /// calendar date.
    /// </summary>
    private static string DateOnlyText(DateTime d) => d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Machine-local wall time without a Z. It is paired with a TZID from LocalZoneId.
    /// </summary>
    private static string LocalText(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns the IANA name where the local system id converts to one, otherwise the system id
    /// itself.
    /// </summary>
    private static string LocalZoneId()
    {
        var id = TimeZoneInfo.Local.Id;
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(id, out var iana) ? iana : id;
    }

    private static string DayCode(DayOfWeek d) => d switch
    {
        DayOfWeek.Monday => "MO", DayOfWeek.Tuesday => "TU", DayOfWeek.Wednesday => "WE", DayOfWeek.Thursday => "TH",
        DayOfWeek.Friday => "FR", DayOfWeek.Saturday => "SA", _ => "SU"
    };

    private static string RRule(CalendarEvent ev)
        => RRule(ev.Recurrence!, ev.AllDay ? DateTime.SpecifyKind(ev.StartUtc, DateTimeKind.Unspecified) : ev.StartUtc.ToLocalTime(), ev.AllDay);

    /// <summary>
    /// Public so a pattern can be rendered without an event. startLocal supplies the default
    /// weekday, day and month.
    /// </summary>
    public static string RRule(RecurrencePattern r, DateTime startLocal, bool allDay)
    {
        // Any frequency other than the first three, None included, is written as YEARLY.
        // WriteEvent calls this only for non-None rules.
        var parts = new List<string> { "FREQ=" + r.Frequency switch
        {
            RecurrenceFrequency.Daily => "DAILY", RecurrenceFrequency.Weekly => "WEEKLY",
            RecurrenceFrequency.Monthly => "MONTHLY", _ => "YEARLY"
        } };
        // An interval of 1 or less is left out.
        if (r.Interval > 1) parts.Add("INTERVAL=" + r.Interval.ToString(CultureInfo.InvariantCulture));
        if (r.Frequency == RecurrenceFrequency.Weekly)
        {
            var days = r.DaysOfWeek.Count > 0 ? r.DaysOfWeek : new List<DayOfWeek> { startLocal.DayOfWeek };
            // Days are sorted Monday first, because ((int)d + 6) % 7 maps Monday to 0 and Sunday
            // to 6. {Sunday, Tuesday} becomes "TU,SU".
            parts.Add("BYDAY=" + string.Join(",", days.OrderBy(d => ((int)d + 6) % 7).Select(DayCode)));
            parts.Add("WKST=MO");
        }
        // Monthly and yearly rules name their day explicitly and fall back to the start day, so
        // Parse reads them back as a fixed day of the month.
        if (r.Frequency is RecurrenceFrequency.Monthly or RecurrenceFrequency.Yearly)
            parts.Add("BYMONTHDAY=" + (r.DayOfMonth > 0 ? r.DayOfMonth : startLocal.Day).ToString(CultureInfo.InvariantCulture));
        if (r.Frequency == RecurrenceFrequency.Yearly)
            parts.Add("BYMONTH=" + (r.Month > 0 ? r.Month : startLocal.Month).ToString(CultureInfo.InvariantCulture));
        if (r.EndDate is not null)
        {
            // UNTIL ist der letzte erlaubte Zeitpunkt: bei Ganztagsterminen das Datum, sonst das Ende
            // des letzten Tages (lokal), in UTC umgerechnet.
            var until = allDay
                ? DateOnlyText(r.EndDate.Value.Date)
                : Utc(DateTime.SpecifyKind(r.EndDate.Value.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Local).ToUniversalTime());
            // Example: a timed series ending on a local date gets 23:59:59 local on that day
            // converted to UTC, which is 22:59:59Z in a UTC+1 zone. UNTIL takes precedence, so
            // COUNT is written only without an end date.
            parts.Add("UNTIL=" + until);
        }
        else if (r.Count > 0) parts.Add("COUNT=" + r.Count.ToString(CultureInfo.InvariantCulture));
        return string.Join(";", parts);
    }

    // ---------------------------------------------------------------- Export

    /// <summary>
    /// SEQUENCE aus dem Änderungszeitpunkt (Minuten seit 2024) ableiten, damit spätere Fassungen
    /// eine höhere Nummer tragen.
    /// </summary>
    private static int Sequence(CalendarEvent ev)
        => Math.Max(0, (int)(ev.ModifiedUtc - new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMinutes);

    private static (string Uid, string? Rid) SplitUid(CalendarEvent ev)
    {
        var uid = ev.ICalUid;
        if (string.IsNullOrWhiteSpace(uid) || ev.IsOccurrence)
            uid = ev.IsOccurrence && ev.ICalUid.Length > 0 ? ev.ICalUid + "-" + Utc(ev.StartUtc) : ev.Id + "@ixnevio";
        var marker = uid.IndexOf(RidMarker, StringComparison.Ordinal);
        // Splits at the RID marker into UID and recurrence id text; a marker at position 0 is not
        // treated as a split point.
        return marker > 0 ? (uid[..marker], uid[(marker + RidMarker.Length)..]) : (uid, null);
    }

    /// <summary>
    /// Writes one VEVENT in this order: identity and stamp, times, rule and exceptions, texts,
    /// meeting link, classification, status, organizer, attendees and alarm. method decides the
    /// reply and cancel variants.
    /// </summary>
    private static void WriteEvent(StringBuilder sb, CalendarEvent ev, string method, MailAccount? me)
    {
        AppendFolded(sb, "BEGIN:VEVENT");
        var (uid, rid) = SplitUid(ev);
        AppendFolded(sb, "UID:" + uid);
        if (rid is not null) AppendFolded(sb, "RECURRENCE-ID:" + rid);
        AppendFolded(sb, "DTSTAMP:" + Utc(DateTime.UtcNow));
        AppendFolded(sb, "SEQUENCE:" + Sequence(ev).ToString(CultureInfo.InvariantCulture));
        // All-day events are written as dates with an end at least one day after the start,
        // matching what Parse expects.
        if (ev.AllDay)
        {
            var end = ev.EndUtc > ev.StartUtc ? ev.EndUtc : ev.StartUtc.AddDays(1);
            AppendFolded(sb, "DTSTART;VALUE=DATE:" + DateOnlyText(ev.StartUtc));
            AppendFolded(sb, "DTEND;VALUE=DATE:" + DateOnlyText(end));
        }
        else
        {
            // Series are written in local time with their zone, so rule weekdays and clock changes match.
            var series = ev.Recurrence is { Frequency: not RecurrenceFrequency.None };
            var tz = ";TZID=" + QuoteParam(LocalZoneId()) + ":";
            // A timed end before the start is written as the start.
            var end = ev.EndUtc >= ev.StartUtc ? ev.EndUtc : ev.StartUtc;
            AppendFolded(sb, series ? "DTSTART" + tz + LocalText(ev.StartUtc) : "DTSTART:" + Utc(ev.StartUtc));
            AppendFolded(sb, series ? "DTEND" + tz + LocalText(end) : "DTEND:" + Utc(end));
        }
        if (ev.Recurrence is { Frequency: not RecurrenceFrequency.None })
        {
            AppendFolded(sb, "RRULE:" + RRule(ev));
            // EXDATEs are only written with an RRULE, sorted ascending, in the same date or local
            // zone form as DTSTART.
            foreach (var ex in ev.ExceptionDatesUtc.OrderBy(d => d))
                AppendFolded(sb, ev.AllDay ? "EXDATE;VALUE=DATE:" + DateOnlyText(ex) : "EXDATE;TZID=" + QuoteParam(LocalZoneId()) + ":" + LocalText(ex));
        }

        AppendFolded(sb, "SUMMARY:" + Escape(ev.Subject));
        if (ev.Location.Length > 0) AppendFolded(sb, "LOCATION:" + Escape(ev.Location));
        // DESCRIPTION carries plain text from HtmlUtil.ToText. The HTML copy goes to X-ALT-DESC
        // except in replies, and Parse prefers it when importing.
        var text = HtmlUtil.ToText(ev.BodyHtml);
        if (text.Length > 0) AppendFolded(sb, "DESCRIPTION:" + Escape(text));
        if (ev.BodyHtml.Length > 0 && method != "REPLY")
            AppendFolded(sb, "X-ALT-DESC;FMTTYPE=text/html:" + Escape(ev.BodyHtml));
        // The link is written as URL. Teams and Google Meet also get their vendor property, which
        // Parse hands back to OnlineMeetings.Detect.
        if (ev.OnlineMeetingProvider != OnlineMeetingProvider.None && ev.OnlineMeetingUrl.Length > 0)
        {
            AppendFolded(sb, "URL:" + ev.OnlineMeetingUrl);
            if (ev.OnlineMeetingProvider is OnlineMeetingProvider.Teams or OnlineMeetingProvider.GoogleMeet)
                AppendFolded(sb, (ev.OnlineMeetingProvider == OnlineMeetingProvider.Teams
                    ? "X-MICROSOFT-SKYPETEAMSMEETINGURL:"
                    : "X-GOOGLE-CONFERENCE:") + ev.OnlineMeetingUrl);
        }
        if (ev.Categories.Count > 0)
            AppendFolded(sb, "CATEGORIES:" + string.Join(",", ev.Categories.Select(Escape)));
        // CLASS is written for every event. PRIVATE reads back as private and PUBLIC as not
        // private.
        AppendFolded(sb, "CLASS:" + (ev.IsPrivate ? "PRIVATE" : "PUBLIC"));
        // High maps to 1 and Low to 9, which Parse reads back as High and Low. Normal is left out.
        if (ev.Importance != Importance.Normal)
            AppendFolded(sb, "PRIORITY:" + (ev.Importance == Importance.High ? "1" : "9"));
        // Both TRANSP and the Microsoft busy status are written; on import the busy status takes
        // precedence.
        AppendFolded(sb, "TRANSP:" + (ev.ShowAs == ShowAs.Free ? "TRANSPARENT" : "OPAQUE"));
        AppendFolded(sb, "X-MICROSOFT-CDO-BUSYSTATUS:" + ev.ShowAs switch
        {
            ShowAs.Free => "FREE", ShowAs.Tentative => "TENTATIVE", ShowAs.OutOfOffice => "OOF",
            ShowAs.WorkingElsewhere => "WORKINGELSEWHERE", _ => "BUSY"
        });
        // CANCELLED when the mail is a cancellation or the event itself is cancelled, otherwise
        // CONFIRMED.
        AppendFolded(sb, "STATUS:" + (method == "CANCEL" || ev.IsCancelled ? "CANCELLED" : "CONFIRMED"));

        var orgName = ev.OrganizerName; var orgAddr = ev.OrganizerAddress;
        // The sending account becomes organizer when the event names none, except in replies.
        if (orgAddr.Length == 0 && me is not null && method != "REPLY")
        {
            orgName = me.SenderName.Length > 0 ? me.SenderName : me.DisplayName;
            orgAddr = me.EmailAddress;
        }
        if (orgAddr.Length > 0)
            AppendFolded(sb, "ORGANIZER" + (orgName.Length > 0 ? ";CN=" + QuoteParam(orgName) : "") + ":mailto:" + orgAddr);

        // A reply lists only the replying account, with its own answer. Organizer or None become
        // NEEDS-ACTION.
        if (method == "REPLY" && me is not null)
        {
            var status = ev.MyResponse switch
            {
                AttendeeResponse.Accepted => "ACCEPTED", AttendeeResponse.Tentative => "TENTATIVE",
                AttendeeResponse.Declined => "DECLINED", _ => "NEEDS-ACTION"
            };
            var name = me.SenderName.Length > 0 ? me.SenderName : me.DisplayName;
            AppendFolded(sb, "ATTENDEE;CN=" + QuoteParam(name) + ";PARTSTAT=" + status + ":mailto:" + me.EmailAddress);
        }
        else
            foreach (var a in ev.Attendees)
            {
                // An invitation resets every attendee to NEEDS-ACTION and asks for an answer with
                // RSVP=TRUE. Other methods keep the stored answers.
                var status = method == "REQUEST" ? "NEEDS-ACTION" : a.Response switch
                {
                    AttendeeResponse.Accepted => "ACCEPTED", AttendeeResponse.Tentative => "TENTATIVE",
                    AttendeeResponse.Declined => "DECLINED", _ => "NEEDS-ACTION"
                };
                AppendFolded(sb, "ATTENDEE" + (a.Name.Length > 0 ? ";CN=" + QuoteParam(a.Name) : "")
                    + ";ROLE=" + (a.Required ? "REQ-PARTICIPANT" : "OPT-PARTICIPANT")
                    + ";PARTSTAT=" + status + (method == "REQUEST" ? ";RSVP=TRUE" : "") + ":mailto:" + a.Address);
            }

        // Replies and cancellations carry no alarm.
        if (ev.ReminderMinutes is { } reminder && method != "REPLY" && method != "CANCEL")
        {
            AppendFolded(sb, "BEGIN:VALARM");
            AppendFolded(sb, "ACTION:DISPLAY");
            AppendFolded(sb, "DESCRIPTION:Erinnerung");
            // A reminder of 0 becomes PT0M, and 15 becomes -PT15M, which Parse reads back as 15.
            AppendFolded(sb, "TRIGGER:" + (reminder == 0 ? "PT0M" : "-PT" + reminder.ToString(CultureInfo.InvariantCulture) + "M"));
            AppendFolded(sb, "END:VALARM");
        }
        AppendFolded(sb, "END:VEVENT");
    }

    /// <summary>
    /// Wraps the events in a VCALENDAR header and footer. A null calendar name leaves out
    /// X-WR-CALNAME.
    /// </summary>
    private static string Build(IEnumerable<CalendarEvent> events, string method, MailAccount? me, string? calendarName)
    {
        var sb = new StringBuilder();
        AppendFolded(sb, "BEGIN:VCALENDAR");
        AppendFolded(sb, "PRODID:" + ProductId);
        AppendFolded(sb, "VERSION:2.0");
        AppendFolded(sb, "CALSCALE:GREGORIAN");
        // An empty method leaves out the METHOD line.
        if (!string.IsNullOrEmpty(method)) AppendFolded(sb, "METHOD:" + method);
        if (!string.IsNullOrEmpty(calendarName)) AppendFolded(sb, "X-WR-CALNAME:" + Escape(calendarName));
        // A null method reaches WriteEvent as PUBLISH.
        foreach (var ev in events) WriteEvent(sb, ev, method ?? "PUBLISH", me);
        AppendFolded(sb, "END:VCALENDAR");
        return sb.ToString();
    }

    /// <summary>Termine als .ics mit METHOD:PUBLISH exportieren.</summary>
    public static string Export(IEnumerable<CalendarEvent> events, string? calendarName = null)
        => Build(events, "PUBLISH", null, calendarName);

    /// <summary>Einen einzelnen Termin als .ics mit METHOD:PUBLISH exportieren.</summary>
    public static string Export(CalendarEvent ev) => Build(new[] { ev }, "PUBLISH", null, null);

    /// <summary>
    /// Exports a folder's events to a file and returns how many were written.
    /// </summary>
    public static async Task<int> ExportFolderAsync(ProfileSession session, FolderItem folder, string path)
    {
        var events = await session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("FolderId", folder.Id));
        // Cancelled events are left out, and the rest are ordered by start time.
        events = events.Where(e => !e.IsCancelled).OrderBy(e => e.StartUtc).ToList();
        // Written as UTF-8 without a BOM.
        await File.WriteAllTextAsync(path, Export(events, folder.Name), new UTF8Encoding(false));
        return events.Count;
    }

    // ---------------------------------------------------------------- Einladungen & Antworten

    /// <summary>
    /// Baut eine Einladung (REQUEST), Absage (CANCEL) oder Antwort (REPLY) als E-Mail mit
    /// HTML-Zusammenfassung und text/calendar-Teil.
    /// </summary>
    public static MimeMessage BuildInvitation(CalendarEvent ev, MailAccount organizer, string method)
    {
        // Upper-casing lets callers pass the method in any case, since every comparison below uses
        // upper-case literals.
        method = method.ToUpperInvariant();
        var message = new MimeMessage();
        var fromName = organizer.SenderName.Length > 0 ? organizer.SenderName : organizer.DisplayName;
        message.From.Add(new MailboxAddress(fromName, organizer.EmailAddress));
        // A reply goes to the event's organizer. Otherwise required attendees go to To and
        // optional ones to Cc, while empty addresses and the sender's own address are left out.
        if (method == "REPLY")
            message.To.Add(new MailboxAddress(ev.OrganizerName, ev.OrganizerAddress));
        else
            foreach (var a in ev.Attendees.Where(a => a.Address.Length > 0 && !a.Address.Equals(organizer.EmailAddress, StringComparison.OrdinalIgnoreCase)))
            {
                if (a.Required) message.To.Add(new MailboxAddress(a.Name, a.Address));
                else message.Cc.Add(new MailboxAddress(a.Name, a.Address));
            }

        var subject = string.IsNullOrWhiteSpace(ev.Subject) ? L.T("(ohne Betreff)") : ev.Subject;
        // Any reply answer other than accepted or tentative gets the declined prefix.
        message.Subject = method switch
        {
            "CANCEL" => L.T("Abgesagt: ") + subject,
            "REPLY" => ev.MyResponse switch
            {
                AttendeeResponse.Accepted => L.T("Zugesagt: "),
                AttendeeResponse.Tentative => L.T("Mit Vorbehalt: "),
                _ => L.T("Abgelehnt: ")
            } + subject,
            _ => subject
        };
        if (ev.Importance == Importance.High)
            message.Importance = MessageImportance.High;

        // The calendar text is built with the sender as the account, so an event without an
        // organizer names the sender.
        var calendarText = Build(new[] { ev }, method, organizer, null);
        var calendarPart = new TextPart("calendar") { Text = calendarText };
        // The method is also set as a content-type parameter of the text/calendar part.
        calendarPart.ContentType.Parameters.Add("method", method);
        calendarPart.ContentType.Charset = "utf-8";
        // Quoted-printable keeps the CRLF-folded calendar lines intact in the mail body.
        calendarPart.ContentTransferEncoding = ContentEncoding.QuotedPrintable;

        var htmlPart = new TextPart("html") { Text = SummaryHtml(ev, method) };
        htmlPart.ContentType.Charset = "utf-8";

        // The HTML summary comes first and the calendar part second inside multipart/alternative.
        var alternative = new MultipartAlternative();
        alternative.Add(htmlPart);
        alternative.Add(calendarPart);
        message.Body = alternative;
        return message;
    }

    /// <summary>
    /// text/html-Fassung der Einladung: fasst Betreff, Zeit, Ort, Organisator und Teilnehmer lesbar
    /// zusammen; die maschinenlesbaren Daten stehen im text/calendar-Teil.
    /// </summary>
    private static string SummaryHtml(CalendarEvent ev, string method)
    {
        // Uses the current culture for day and month names. All-day times use the stored dates,
        // and timed ones are converted to machine-local time.
        var culture = CultureInfo.CurrentCulture;
        var start = ev.AllDay ? DateTime.SpecifyKind(ev.StartUtc, DateTimeKind.Unspecified) : ev.StartUtc.ToLocalTime();
        var end = ev.AllDay ? DateTime.SpecifyKind(ev.EndUtc, DateTimeKind.Unspecified) : ev.EndUtc.ToLocalTime();
        // All-day ends are exclusive, so the last shown day is end minus one day. Monday to
        // Wednesday shows "Monday – Tuesday", and a one-day event shows one date. Timed events on
        // one local date show only the end time after the dash.
        var when = ev.AllDay
            ? (end > start ? end.AddDays(-1) : start).Date == start.Date
                ? start.ToString("dddd, d. MMMM yyyy", culture) + L.T(" (ganztägig)")
                : start.ToString("dddd, d. MMMM yyyy", culture) + " – " + (end > start ? end.AddDays(-1) : start).ToString("dddd, d. MMMM yyyy", culture) + L.T(" (ganztägig)")
            : start.Date == end.Date
                ? start.ToString("dddd, d. MMMM yyyy, HH:mm", culture) + " – " + end.ToString("HH:mm", culture)
                : start.ToString("dddd, d. MMMM yyyy, HH:mm", culture) + " – " + end.ToString("dddd, d. MMMM yyyy, HH:mm", culture);
        // Timed events get the local zone's display name.
        var zone = ev.AllDay ? "" : " (" + HtmlUtil.Encode(TimeZoneInfo.Local.DisplayName) + ")";

        var sb = new StringBuilder();
        // Encodes the label but inserts valueHtml unchanged, so callers encode values themselves.
        void Row(string label, string valueHtml)
            => sb.Append("<tr><td style=\"padding:2px 12px 2px 0;color:#687072;vertical-align:top\">").Append(HtmlUtil.Encode(label))
                .Append("</td><td style=\"padding:2px 0\">").Append(valueHtml).Append("</td></tr>");

        sb.Append("<div style=\"font-family:Segoe UI,Arial,sans-serif;font-size:11pt;color:#1e2426\">");
        var header = method switch
        {
            "CANCEL" => L.T("Diese Besprechung wurde abgesagt."),
            "REPLY" => ev.MyResponse switch
            {
                AttendeeResponse.Accepted => L.T("Die Einladung wurde angenommen."),
                AttendeeResponse.Tentative => L.T("Die Einladung wurde mit Vorbehalt angenommen."),
                _ => L.T("Die Einladung wurde abgelehnt.")
            },
            _ => L.T("Sie sind zu folgender Besprechung eingeladen.")
        };
        sb.Append("<p style=\"color:#00786e;font-weight:600\">").Append(HtmlUtil.Encode(header)).Append("</p>");
        sb.Append("<table style=\"border-collapse:collapse;font-size:10.5pt\">");
        Row(L.T("Betreff"), "<b>" + HtmlUtil.Encode(ev.Subject) + "</b>");
        Row(L.T("Wann"), HtmlUtil.Encode(when) + zone);
        if (ev.Recurrence is { Frequency: not RecurrenceFrequency.None })
            Row(L.T("Wiederholung"), HtmlUtil.Encode(RecurrenceExpander.Describe(ev.Recurrence)));
        if (ev.Location.Length > 0) Row(L.T("Ort"), HtmlUtil.Encode(ev.Location));
        if (ev.OrganizerAddress.Length > 0)
            Row(L.T("Organisator"), HtmlUtil.Encode(ev.OrganizerName.Length > 0 ? ev.OrganizerName + " <" + ev.OrganizerAddress + ">" : ev.OrganizerAddress));
        // Replies leave out the attendee list. Optional attendees are marked as such.
        if (ev.Attendees.Count > 0 && method != "REPLY")
            Row(L.T("Teilnehmer"), string.Join("<br>", ev.Attendees.Select(a => HtmlUtil.Encode(
                a.Name.Length > 0 ? a.Name + " <" + a.Address + ">" : a.Address) + (a.Required ? "" : " (optional)"))));
        sb.Append("</table>");
        // Except in replies, the event's HTML body is appended below a separator line.
        if (ev.BodyHtml.Length > 0 && method != "REPLY")
            sb.Append("<hr style=\"border:none;border-top:1px solid #dae0e0;margin:12px 0\">").Append(ev.BodyHtml);
        sb.Append("</div>");
        return sb.ToString();
    }
}
