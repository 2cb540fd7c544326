using System.Globalization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

// Reine Logik des Aufgaben-Ordners (M5): Frist-Prüfung, Status, Sortierung,
// Wiederholung.
public static class TaskRules
{
    /// <summary>
    /// Deep copy by a JSON round trip, so only members that System.Text.Json serializes are carried
    /// over; throws if the payload deserializes to null.
    /// </summary>
    public static TaskItem Clone(TaskItem task)
        => System.Text.Json.JsonSerializer.Deserialize<TaskItem>(
            System.Text.Json.JsonSerializer.Serialize(task))
           ?? throw new InvalidOperationException();

    // Fristdatum (im MAPI-Stil ein UTC-Zeitpunkt) ↔ lokales Kalenderdatum.
    public static DateTime FloatingDate(DateTime localDate)
        => DateTime.SpecifyKind(localDate.Date, DateTimeKind.Utc);

    /// <summary>
    /// Inverse of FloatingDate: keeps the calendar day stored as UTC and drops the kind, with no
    /// time-zone conversion, so the day never shifts.
    /// </summary>
    public static DateTime LocalDate(DateTime floating)
        => DateTime.SpecifyKind(floating.Date, DateTimeKind.Unspecified);

    public static string FormatDate(DateTime? date)
        => date is DateTime d
            ? d.ToString(WelnoTix.Localization.L.T("ddd dd.MM.yyyy"), CultureInfo.CurrentCulture)
            : string.Empty;

    /// <summary>
    /// Compares calendar days only, so a task due today is not overdue until tomorrow; completed
    /// tasks and tasks without a due date are never overdue.
    /// </summary>
    public static bool IsOverdue(TaskItem task, DateTime today)
        => !task.IsCompleted && task.DueDate is DateTime due && due.Date < today.Date;

    public static bool IsDueToday(TaskItem task, DateTime today)
        => !task.IsCompleted && task.DueDate is DateTime due && due.Date == today.Date;

    // Fristdatum vorhanden → naheliegendstes zuerst; danach Betreff.
    public static List<TaskItem> Sort(IEnumerable<TaskItem> tasks)
        => tasks
            .OrderBy(t => t.DueDate == null ? 1 : 0)
            .ThenBy(t => t.DueDate)
            .ThenBy(t => t.Subject, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    // MAPI hält je Aufgabe Status und Fortschritt (TASK_STATUS/ PERCENTDONE).
    public static TaskState StatusForPercent(TaskState status, int percent)
    {
        // Any value of 100 or more forces Completed, whatever status was passed in.
        if (percent >= 100)
            return TaskState.Completed;   // 100 % heißt erledigt
        // Dropping below 100 from Completed reopens the task as InProgress, not NotStarted.
        if (status == TaskState.Completed)
            return TaskState.InProgress;  // von Erledigt zurück unter 100 %
        return percent > 0 && status == TaskState.NotStarted
            ? TaskState.InProgress
            : status;
    }

    /// <summary>
    /// Completed always means 100; any other status with 100 or more resets to 0 so it cannot read
    /// as finished.
    /// </summary>
    public static int PercentForStatus(TaskState status, int percent)
        => status == TaskState.Completed ? 100 : (percent >= 100 ? 0 : percent);

    // Die Erinnerung einer Aufgabe (M5.7) vom Server übernehmen. Eine vom
    // Benutzer weggeklickte Erinnerung feuert erst wieder, wenn der Server
    // eine neue Zeit vorgibt.
    public static void ApplyServerReminder(TaskItem task, DateTime? reminderUtc)
    {
        // The dismissal survives only if the server time lies within a minute of the stored one,
        // e.g. 09:00:30 against 09:00 keeps it, 09:05 clears it; a null server time always clears
        // it.
        var dismissed = task.ReminderDismissed && reminderUtc is DateTime r
                        && task.ReminderUtc is DateTime n
                        && Math.Abs((r - n).TotalMinutes) < 1;
        task.ReminderUtc = reminderUtc;
        task.ReminderDismissed = dismissed;
    }

    public static void SetCompleted(TaskItem task, bool completed)
    {
        task.Status = completed ? TaskState.Completed : TaskState.NotStarted;
        task.PercentComplete = completed ? 100 : 0;
    }

    // Nächste Fälligkeit einer wiederkehrenden Aufgabe (M5.17): das erste
    // Vorkommen nach der aktuellen Fälligkeit; null ohne Wiederholung oder
    // beim letzten Vorkommen der Serie.
    public static DateTime? NextDue(TaskItem task)
    {
        // A Count of 1 means the current due date is the last occurrence, so nothing follows.
        if (!task.IsRecurring || task.Recurrence.Count == 1)
            return null;
        // The base falls back to the start date, then today, so an undated series still advances.
        var baseDate = (task.DueDate ?? task.StartDate ?? DateTime.Today).Date;
        // Searching from the day after the base skips the current occurrence itself.
        return Occurrence(task.Recurrence, baseDate, baseDate.AddDays(1));
    }

    // Erstes Vorkommen des Musters ab dem gewählten Datum (einschließlich).
    public static DateTime? FirstDue(RecurrencePattern r, DateTime date)
        => Occurrence(r, date.Date, date.Date);

    /// <summary>
    /// Expands the pattern as an all-day event from start and returns the first occurrence on or
    /// after from, as a UTC midnight, or null when the end date cuts the series off.
    /// </summary>
    static DateTime? Occurrence(RecurrencePattern r, DateTime start, DateTime from)
    {
        var seriesStart = DateTime.SpecifyKind(start, DateTimeKind.Utc);
        var expanded = RecurrenceExpander.Expand(new CalendarEvent
        {
            AllDay = true, StartUtc = seriesStart, EndUtc = seriesStart.AddDays(1),
            // Muster ohne Anzahl: die verbleibenden Vorkommen zählt
            // CompleteOccurrence selbst herunter.
            Recurrence = new RecurrencePattern
            {
                Frequency = r.Frequency, Interval = r.Interval,
                DaysOfWeek = r.DaysOfWeek.ToList(), DayOfMonth = r.DayOfMonth,
                Month = r.Month, EndDate = r.EndDate,
            },
        }, DateTime.SpecifyKind(from, DateTimeKind.Utc), RecurrenceExpander.Forever).FirstOrDefault();
        return expanded is null
            ? null : DateTime.SpecifyKind(expanded.StartUtc.Date, DateTimeKind.Utc);
    }

    // Ein Vorkommen einer Serie erledigen: liefert eine erledigte Kopie und
    // rückt die Aufgabe selbst (Fälligkeit, Beginn, Erinnerung) auf das
    // nächste Vorkommen vor; null, wenn keines mehr folgt.
    public static TaskItem? CompleteOccurrence(TaskItem task)
    {
        // Checked before anything is changed, so the last occurrence leaves the task untouched.
        if (NextDue(task) is not DateTime next)
            return null;
        var done = new TaskItem
        {
            AccountId = task.AccountId, FolderId = task.FolderId,
            Subject = task.Subject, Body = task.Body,
            StartDate = task.StartDate, DueDate = task.DueDate,
            Status = TaskState.Completed, PercentComplete = 100,
            CompletedUtc = task.CompletedUtc ?? DateTime.UtcNow,
            Importance = task.Importance, Categories = task.Categories.ToList(),
        };
        // The offset moves start and reminder by the same number of days as the due date, e.g. due
        // 3 Mar to 10 Mar shifts a start of 1 Mar to 8 Mar.
        var due = next.Date;
        var prev = (task.DueDate ?? task.StartDate ?? DateTime.Today).Date;
        var offset = due - prev;
        // A task with only a start date keeps no due date; one with neither gets the new due date.
        if (task.DueDate is not null || task.StartDate is null)
            task.DueDate = due;
        if (task.StartDate is not null)
            task.StartDate = task.StartDate.Value.Date + offset;
        if (task.ReminderUtc is DateTime rem)
            task.ReminderUtc = rem + offset;
        task.ReminderDismissed = false;
        task.Status = TaskState.NotStarted;
        task.PercentComplete = 0;
        task.CompletedUtc = null;
        // Counting down keeps the series finite; a Count of 0 or 1 is left as it is.
        if (task.Recurrence.Count > 1)
            task.Recurrence.Count--;
        return done;
    }

    // Serien-Dubletten (M5.17): Aufgaben mit gleichem Betreff und gleichem
    // Muster werden je Gruppe von der spätesten Fälligkeit an geprüft (bei
    // gleichem Tag die zuerst angelegte zuerst). Eine Aufgabe ist Dublette,
    // wenn eine schon behaltene am selben Tag fällig ist oder ihr eigenes
    // Muster auf die Fälligkeit einer behaltenen führt.
    public static List<string> SeriesDuplicates(
        IEnumerable<(string Id, string Subject, DateTime? Due, RecurrencePattern? Recurrence, bool InSeries, DateTime Created)> tasks)
    {
        var ids = new List<string>();
        // Only tasks in a series with a due date and a real pattern are compared; subject matching
        // ignores case and surrounding blanks.
        foreach (var group in tasks.Where(t => t.InSeries && t.Due is not null
                                               && t.Recurrence is { Frequency: not RecurrenceFrequency.None })
                                   .GroupBy(t => (Key: t.Subject.Trim().ToLowerInvariant(),
                                                  Pat: PatternKey(t.Recurrence!))))
        {
            var base_ = new List<(DateTime Due, RecurrencePattern R)>();
            // The latest due date is kept first, so an older copy counts as a duplicate of a newer
            // one when its own pattern reaches the newer date; Id breaks ties for a stable result.
            foreach (var t in group.OrderByDescending(t => t.Due!.Value.Date)
                                   .ThenBy(t => t.Created)
                                   .ThenBy(t => t.Id, StringComparer.Ordinal))
            {
                var due = t.Due!.Value.Date;
                if (base_.Any(b => b.Due == due
                                   || Occurrence(t.Recurrence!, due, b.Due) == b.Due))
                    ids.Add(t.Id);
                else
                    base_.Add((due, t.Recurrence!));
            }
        }
        return ids;
    }

    /// <summary>
    /// Days of week are sorted so the same set in a different order gives the same key; the end
    /// date is left out of the key.
    /// </summary>
    static string PatternKey(RecurrencePattern r)
        => $"{r.Frequency}|{r.Interval}|{string.Join(",", r.DaysOfWeek.OrderBy(d => d))}"
           + $"|{r.DayOfMonth}|{r.Month}";

    public static string StatusText(TaskState state)
        => state switch
        {
            TaskState.InProgress => WelnoTix.Localization.L.T("In Bearbeitung"),
            TaskState.Completed => WelnoTix.Localization.L.T("Erledigt"),
            TaskState.Waiting => WelnoTix.Localization.L.T("Wartet auf jemand anderen"),
            TaskState.Deferred => WelnoTix.Localization.L.T("Zurückgestellt"),
            _ => WelnoTix.Localization.L.T("Nicht begonnen"),
        };

    public static string PriorityText(Importance importance)
        => importance switch { Importance.High => WelnoTix.Localization.L.T("Hoch"), Importance.Low => WelnoTix.Localization.L.T("Niedrig"), _ => WelnoTix.Localization.L.T("Normal") };
}
