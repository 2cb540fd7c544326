/*
 * Converts a task to and from the text of an iCalendar VTODO component. Parse unfolds continuation
 * lines, reads the properties of the first VTODO into a TaskItem, takes one absolute reminder from
 * a nested alarm, and then reconciles status, progress and recurrence. Build writes the same
 * fields back through Add, which folds long lines so that Parse's unfolding can rejoin them. Start
 * and due dates are written as plain calendar days and read back on the local calendar.
 */
using System.Globalization;
using System.Text;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Übersetzt Aufgaben in VTODO-Komponenten und zurück (RFC 5545) – das Protokoll des
/// WebDAV-Task-Transports, der die Aufgabenliste auch für Drittclients bereitstellt.
/// </summary>
public static class DavTasks
{
    /// <summary>
    /// Escapes are read left to right in one pass so that an escaped backslash is not read again as the
    /// start of another escape.
    /// </summary>
    private static string Unescape(string value)
    {
        // Only the five listed escapes are decoded: a backslash before any other character, or at
        // the end of the value, is kept as it stands, so `\x` stays `\x`.
        var sb = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 1 < value.Length && (value[i + 1] is 'n' or 'N' or ',' or ';' or '\\'))
            {
                var next = value[++i];
                sb.Append(next is 'n' or 'N' ? '\n' : next);
            }
            else sb.Append(value[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// The backslash has to be doubled first, or the backslashes added for ';' and ',' would be
    /// doubled again. CRLF and lone CR are turned into LF before LF becomes \n, so a Windows line
    /// break yields one escape and not two.
    /// </summary>
    private static string Escape(string value) => value
        .Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");

    /// <summary>
    /// With dateOnly, or when the value has exactly 8 characters, only the leading yyyyMMdd is used
    /// and it comes back as midnight marked UTC. Otherwise the value must be yyyyMMddTHHmmss: a
    /// trailing Z marks it as UTC, and without one it is read as local time and converted to UTC.
    /// Parameters such as TZID never reach this method, because only the value is passed. Anything
    /// else returns null.
    /// </summary>
    private static DateTime? ParseDate(string value, bool dateOnly)
    {
        value = value.Trim();
        if (value.Length >= 8 && DateTime.TryParseExact(value[..8], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
        {
            if (dateOnly || value.Length == 8) return DateTime.SpecifyKind(d, DateTimeKind.Utc);
        }
        var utcZ = value.EndsWith('Z');
        if (DateTime.TryParseExact(value.TrimEnd('Z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            return utcZ ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : DateTime.SpecifyKind(dt, DateTimeKind.Local).ToUniversalTime();
        return null;
    }

    /// Datum-nur-Felder liegen im LOKALEN Kalender des Absenders – ein UTC-Stempel würde einen
    /// Termin um den Zeitzonen-Versatz verschieben.
    private static DateTime? ParseLocalDate(string value)
    {
        var d = ParseDate(value, false);
        if (d is null) return null;
        if (value.Trim().Length == 8) return d;
        // A date-time value is moved to the local zone before its day is taken. A UTC time late in
        // the evening can therefore become the next day for a zone east of UTC. The day is then
        // marked UTC like a date-only value.
        return DateTime.SpecifyKind(d.Value.ToLocalTime().Date, DateTimeKind.Utc);
    }

    public static TaskItem? Parse(string text)
    {
        var lines = new List<string>();
        foreach (var raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            // A line that starts with a space or tab continues the previous line and loses exactly
            // that one character. This is the counterpart of the leading space that Add puts on
            // each folded line.
            if (raw.Length > 0 && (raw[0] is ' ' or '\t') && lines.Count > 0) { lines[^1] += raw[1..]; continue; }
            lines.Add(raw);
        }
        var inTodo = false; var depth = 0;
        TaskItem? task = null;
        string? rrule = null;
        foreach (var line in lines)
        {
            var c = line.IndexOf(':');
            // Lines without a colon, or whose name would be empty, are skipped. The value is
            // everything after the first colon, so later colons stay part of it.
            if (c <= 0) continue;
            var name = line[..c]; var value = line[(c + 1)..];
            var key = name.Split(';')[0].ToUpperInvariant();
            // Everything before the first BEGIN:VTODO is ignored. A further BEGIN:VTODO inside the
            // task only raises the nesting depth.
            if (key == "BEGIN" && value.Equals("VTODO", StringComparison.OrdinalIgnoreCase) && !inTodo)
            {
                inTodo = true; task = new TaskItem();
                continue;
            }
            if (!inTodo || task is null) continue;
            if (key == "BEGIN") { depth++; continue; }
            // An END at depth 0 closes the VTODO and stops the loop, so any later VTODO in the
            // same text is never read.
            if (key == "END") { if (depth-- > 0) continue; break; }
            if (depth > 0) // VALARM
            {
                // Only a trigger with an absolute DATE-TIME value is used, and the first one wins.
                // Relative triggers are skipped.
                if (key == "TRIGGER" && name.ToUpperInvariant().Contains("VALUE=DATE-TIME"))
                    task.ReminderUtc ??= ParseDate(value, false);
                continue;
            }
            switch (key)
            {
                case "SUMMARY": task.Subject = Unescape(value); break;
                case "DESCRIPTION": task.Body = Unescape(value); break;
                case "DTSTART": task.StartDate = ParseLocalDate(value); break;
                case "DUE": task.DueDate = ParseLocalDate(value); break;
                case "COMPLETED": task.CompletedUtc = ParseDate(value, false); break;
                case "RRULE": rrule = value; break;
                // A value that cannot be parsed gives 0. Other values are clamped, so 150 becomes
                // 100 and -5 becomes 0.
                case "PERCENT-COMPLETE": task.PercentComplete = int.TryParse(value.Trim(), out var pc) ? Math.Clamp(pc, 0, 100) : 0; break;
                case "PRIORITY":
                    // Priority 0 or a value that is not a number leaves Importance unchanged.
                    // Values 1 to 4 give High, 5 gives Normal, and 6 and above give Low.
                    if (int.TryParse(value.Trim(), out var pr) && pr > 0)
                        task.Importance = pr <= 4 ? Importance.High : pr >= 6 ? Importance.Low : Importance.Normal;
                    break;
                case "STATUS":
                    task.Status = value.Trim().ToUpperInvariant() switch
                    {
                        "COMPLETED" => TaskState.Completed, "IN-PROCESS" => TaskState.InProgress,
                        "CANCELLED" => TaskState.Deferred, _ => TaskState.NotStarted,
                    };
                    break;
                case "CATEGORIES":
                    // The value is split at commas before each part is unescaped. Repeated
                    // CATEGORIES lines add to the same list.
                    task.Categories.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Unescape));
                    break;
            }
        }
        if (task is null) return null;
        // The rule is applied after the loop because DUE or DTSTART may come after the RRULE line.
        // It is anchored on the due date, else the start date, else today, which is the same
        // anchor Build uses.
        if (rrule is not null) task.Recurrence = IcsConverter.ParseRRule(rrule, (task.DueDate ?? task.StartDate ?? DateTime.Today).Date);
        // A completion stamp upgrades NotStarted to Completed. This runs before the next two
        // checks, so such a task also ends at 100 percent. A NotStarted task with progress above 0
        // becomes InProgress.
        if (task.Status == TaskState.NotStarted && task.CompletedUtc is not null) task.Status = TaskState.Completed;
        if (task.Status == TaskState.Completed) task.PercentComplete = 100;
        else if (task.Status == TaskState.NotStarted && task.PercentComplete > 0) task.Status = TaskState.InProgress;
        return task;
    }

    private static void Add(StringBuilder sb, string line)
    {
        // Pieces are cut every 73 characters, and each continuation gets a leading space. A
        // 160-character line becomes 73 characters, then a space plus 73, then a space plus the
        // last 14.
        const int Max = 73;
        var first = true;
        while (line.Length > Max) { sb.Append(first ? "" : " ").Append(line, 0, Max).Append("\r\n"); line = line[Max..]; first = false; }
        sb.Append(first ? "" : " ").Append(line).Append("\r\n");
    }

    public static string Build(TaskItem t)
    {
        var sb = new StringBuilder();
        Add(sb, "BEGIN:VCALENDAR"); Add(sb, "VERSION:2.0"); Add(sb, "PRODID:-//WelnoTix//IxneVio//DE");
        Add(sb, "BEGIN:VTODO"); Add(sb, "UID:" + t.Id);
        Add(sb, "DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
        Add(sb, "SUMMARY:" + Escape(t.Subject));
        if (t.Body.Length > 0) Add(sb, "DESCRIPTION:" + Escape(t.Body));
        // Dates are formatted from the stored value's own day with no zone conversion, matching
        // the local calendar day that ParseLocalDate stores.
        if (t.StartDate is { } start) Add(sb, "DTSTART;VALUE=DATE:" + start.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        if (t.DueDate is { } due) Add(sb, "DUE;VALUE=DATE:" + due.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        // Waiting is written as IN-PROCESS, so Parse reads it back as InProgress.
        Add(sb, "STATUS:" + t.Status switch
        {
            TaskState.Completed => "COMPLETED",
            TaskState.InProgress or TaskState.Waiting => "IN-PROCESS",
            TaskState.Deferred => "CANCELLED",
            _ => "NEEDS-ACTION",
        });
        Add(sb, "PERCENT-COMPLETE:" + (t.Status == TaskState.Completed ? 100 : t.PercentComplete).ToString(CultureInfo.InvariantCulture));
        // The values 1, 5 and 9 fall inside the ranges that Parse maps back to High, Normal and
        // Low.
        Add(sb, "PRIORITY:" + (t.Importance == Importance.High ? "1" : t.Importance == Importance.Low ? "9" : "5"));
        if (t.Status == TaskState.Completed)
            Add(sb, "COMPLETED:" + (t.CompletedUtc ?? DateTime.UtcNow).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
        if (t.Categories.Count > 0) Add(sb, "CATEGORIES:" + string.Join(",", t.Categories.Select(Escape)));
        if (t.IsRecurring)
            Add(sb, "RRULE:" + IcsConverter.RRule(t.Recurrence, (t.DueDate ?? t.StartDate ?? DateTime.Today).Date, true));
        // A dismissed reminder is left out. The trigger is written as an absolute UTC time, which
        // is the only trigger form Parse reads back.
        if (t.ReminderUtc.HasValue && !t.ReminderDismissed)
        {
            Add(sb, "BEGIN:VALARM"); Add(sb, "ACTION:DISPLAY");
            Add(sb, "DESCRIPTION:" + Escape(t.Subject));
            Add(sb, "TRIGGER;VALUE=DATE-TIME:" + t.ReminderUtc.Value.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            Add(sb, "END:VALARM");
        }
        Add(sb, "END:VTODO"); Add(sb, "END:VCALENDAR");
        return sb.ToString();
    }
}
