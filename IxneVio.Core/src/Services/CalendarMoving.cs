using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die Fragen, die das Verschieben stellt – eine Antwort <c>null</c> bricht ab, als wäre
/// der Termin nie bewegt worden.
/// 
/// Eine empfangene Einladung und ein schreibgeschützter Kalender werden abgewiesen, bevor
/// überhaupt gefragt wird. Wer eine Besprechung organisiert, wird gefragt, ob die Teilnehmer
/// es erfahren sollen. Eine Reihe fragt, was verschoben werden soll – die ganze Reihe, oder
/// nur dieses eine.
/// </summary>
public sealed class CalendarMoveQuestions
{
    public required Func<CalendarMoveBlock, string, Task> RefusedAsync { get; init; }
    public required Func<CalendarEvent, Task<bool?>> AskUpdateAsync { get; init; }
    public required Func<CalendarEvent, Task<bool?>> AskWholeSeriesAsync { get; init; }
    /// <summary>
    /// Fragt, ob Kopien, die die Zeiten des Termins mittragen, mitgezogen werden sollen.
    /// Ohne diese Frage wird nach Kopien gar nicht erst gesucht.
    /// </summary>
    public Func<string, Task<bool>>? AskCopiesAsync { get; init; }
}

public static class CalendarMoving
{
    /// <summary>Auf den Anfang des Blocks abgerundet, in dem der Zeitpunkt liegt.</summary>
    public static DateTime Floor(DateTime t, int slotMinutes)
    {
        // Math.Max guards against division by zero or a negative slot size.
        var m = Math.Max(1, slotMinutes);
        var minute = (int)(t - t.Date).TotalMinutes;
        // Integer division drops seconds and the part-slot, e.g. 10:07 with 15-minute slots gives
        // 10:00.
        return t.Date.AddMinutes(minute / m * m);
    }

    public static DateTime Round(DateTime t, int slotMinutes)
    {
        var m = Math.Max(1, slotMinutes);
        var day = t.Date;
        // Rounds to the nearest slot boundary; can yield the next day's midnight, e.g. 23:50 with
        // 30-minute slots.
        return day.AddMinutes(Math.Round((t - day).TotalMinutes / m) * m);
    }

    public static (DateTime Start, DateTime End) Move(CalendarOccurrence o, TimeSpan delta)
        => (o.LocalStart + delta, CalendarLayout.EffectiveEnd(o) + delta);

    /// <summary>
    /// Verschieben im Zeitraster – es zählt der Abstand zum Anfassen, nicht die Mausposition,
    /// sonst springt der Block unters Zeigegerät.
    /// </summary>
    public static (DateTime Start, DateTime End) MoveInGrid(
        CalendarOccurrence o, DateTime pressedSlot, DateTime pointer, int slotMinutes)
    {
        // Delta between the pointer's slot and the slot first pressed, so the block keeps its
        // offset to the grab point.
        return Move(o, Floor(pointer, slotMinutes) - pressedSlot);
    }

    /// <summary>
    /// Monatsansicht: nur der Tag zählt, die Uhrzeit bleibt.
    /// </summary>
    public static (DateTime Start, DateTime End) MoveDays(CalendarOccurrence o, DateTime pressedDay, DateTime pointerDay)
    {
        // Only whole calendar days count, so the time of day is kept.
        var days = (pointerDay.Date - pressedDay.Date).Days;
        return Move(o, TimeSpan.FromDays(days));
    }

    public static (DateTime Start, DateTime End) Resize(CalendarOccurrence o, DateTime pointer, int slotMinutes)
    {
        var start = o.LocalStart;
        var snapped = Round(pointer, slotMinutes);
        // The end cannot come closer than one slot to the start, so dragging above the start
        // cannot invert the block.
        var minimum = start.AddMinutes(Math.Max(1, slotMinutes));          // mindestens ein Block
        return (start, snapped < minimum ? minimum : snapped);
    }

    /// <summary>
    /// Mausklick ohne Ziehen, oder Vorschau wieder dort angelangt, wo der Block steht → kein Vorgang.
    /// 
    /// Ein Termin ohne Dauer behält beim bloßen Verschieben seine gespeicherte Länge statt der
    /// angezeigten Mindestlänge.
    /// </summary>
    public static (DateTime Start, DateTime End)? Result(CalendarOccurrence o, DateTime previewStart, DateTime previewEnd, bool resized)
    {
        // No change compares against the displayed end, so a zero-length event still counts as
        // unmoved.
        if (previewStart == o.LocalStart && previewEnd == CalendarLayout.EffectiveEnd(o)) return null;
        var endLocal = previewEnd;
        // A zero-length event moved, not resized, keeps its stored length instead of the displayed
        // minimum.
        if (o.LocalEnd <= o.LocalStart && !resized)
            endLocal = previewStart + (o.LocalEnd - o.LocalStart);
        return (previewStart, endLocal);
    }

    // ------------------------------------------------------------------ der Vorgang
    /// <summary>
    /// Der Einwand oder <see cref="CalendarMoveBlock.None"/> – in dieser Reihenfolge. Eine
    /// empfangene Einladung gehört dem Organisator, ein schreibgeschützter Kalender wird verwiesen.
    /// </summary>
    public static CalendarMoveBlock CheckMovable(CalendarEvent ev, FolderItem? folder)
    {
        // Received invitations are checked before the folder, so they report that reason even in a
        // read-only calendar.
        if (CalendarEditing.IsReceivedInvitation(ev)) return CalendarMoveBlock.ReceivedInvitation;
        if (folder?.ReadOnly == true) return CalendarMoveBlock.ReadOnlyCalendar;
        return CalendarMoveBlock.None;
    }

    /// <summary>
    /// Die Reihe um eine Uhrzeit und einen Tag weiterschieben, als hätte man an der Seite gezogen.
    /// Wochentage, Monatstag und Monat des Musters sowie die ausgelassenen Termine wandern mit.
    /// </summary>
    public static void ShiftSeries(CalendarEvent ev, DateTime occurrenceLocalStart, DateTime newStart, DateTime newEnd)
    {
        var allDay = ev.AllDay;
        var delta = newStart - occurrenceLocalStart;
        // The series master moves by the same delta as the dragged occurrence, which can differ
        // from the master's own date.
        var masterStart = CalendarEditing.LocalOf(ev.StartUtc, allDay) + delta;
        var masterEnd = masterStart + (newEnd - newStart);
        ev.StartUtc = RecurrenceExpander.ToStored(masterStart, allDay);
        ev.EndUtc = RecurrenceExpander.ToStored(masterEnd, allDay);
        var dayShift = (newStart.Date - occurrenceLocalStart.Date).Days;
        var pattern = ev.Recurrence;
        if (pattern != null && dayShift != 0)
        {
            if (pattern.Frequency == RecurrenceFrequency.Weekly && pattern.DaysOfWeek.Count > 0)
                pattern.DaysOfWeek = pattern.DaysOfWeek
                    .Select(d => (DayOfWeek)((((int)d + dayShift) % 7 + 7) % 7)).Distinct().ToList();
            if (pattern.Frequency is RecurrenceFrequency.Monthly or RecurrenceFrequency.Yearly)
                if (pattern.DayOfMonth > 0) pattern.DayOfMonth = Math.Clamp(masterStart.Day, 1, 31);
            if (pattern.Frequency == RecurrenceFrequency.Yearly && pattern.Month > 0)
                pattern.Month = masterStart.Month;
        }
        // Skipped dates move with the series so they still cancel the same occurrences.
        ev.ExceptionDatesUtc = ev.ExceptionDatesUtc
            .Select(x => RecurrenceExpander.ToStored(CalendarEditing.LocalOf(x, allDay) + delta, allDay)).ToList();
    }

    public static async Task<bool> MoveAsync(ProfileSession session, CalendarOccurrence occurrence, DateTime newStart, DateTime newEnd, CalendarMoveQuestions ask)
    {
        // The event is reloaded from the store instead of using the occurrence's copy, so checks
        // and edits see the stored state.
        var ev = await session.Store.GetAsync<CalendarEvent>(Collections.Events, occurrence.Event.Id);
        if (ev == null) return false;
        var folder = await session.Store.GetAsync<FolderItem>(Collections.Folders, ev.FolderId);
        var block = CheckMovable(ev, folder);
        if (block != CalendarMoveBlock.None)
        {
            await ask.RefusedAsync(block, folder?.Name ?? string.Empty);
            return false;
        }
        var notify = false;
        if (ev.IsMeeting && ev.MyResponse == AttendeeResponse.Organizer)
        {
            var answer = await ask.AskUpdateAsync(ev);
            // null means cancel, before anything is written; false still moves but sends nothing.
            if (answer == null) return false;
            notify = answer == true;
        }
        var allDay = ev.AllDay;
        // Kopien, die die Zeiten dieses Termins mittragen. Gesucht wird nur, wenn danach
        // auch gefragt werden kann.
        var copies = ask.AskCopiesAsync == null ? null : await CalendarCopies.FindAsync(session, ev);
        if (CalendarEditing.IsLocalSeries(ev))
        {
            var wholeSeries = await ask.AskWholeSeriesAsync(ev);
            if (wholeSeries == null) return false;
            if (wholeSeries == false)
            {
                var exception = CalendarEditing.CreateException(ev, RecurrenceExpander.ToStored(newStart, allDay), RecurrenceExpander.ToStored(newEnd, allDay));
                // The original occurrence start is added as a skipped date once, so the series no
                // longer produces it beside the new exception.
                if (!ev.ExceptionDatesUtc.Contains(occurrence.StartUtc)) ev.ExceptionDatesUtc.Add(occurrence.StartUtc);
                await session.Items.SaveEventAsync(ev);
                await session.Items.SaveEventAsync(exception);
                if (notify) await CalendarEditing.SendUpdateAsync(session, exception, []);
                return true;
            }
            ShiftSeries(ev, occurrence.LocalStart, newStart, newEnd);
            await SaveWithCopiesAsync(session, ev, copies, ask, () => session.Items.SaveEventAsync(ev));
            if (notify) await CalendarEditing.SendUpdateAsync(session, ev, []);
            return true;
        }
        var newStartUtc = RecurrenceExpander.ToStored(newStart, allDay);
        // Reminder dismissal and snooze are cleared only when the start actually changes, so a
        // pure resize keeps them.
        if (newStartUtc != ev.StartUtc)
        {
            ev.ReminderDismissedUntilUtc = null;
            ev.SnoozedUntilUtc = null;
        }
        ev.StartUtc = newStartUtc;
        ev.EndUtc = RecurrenceExpander.ToStored(newEnd, allDay);
        await SaveWithCopiesAsync(session, ev, copies, ask, () => session.Items.SaveEventAsync(ev));
        if (notify) await CalendarEditing.SendUpdateAsync(session, ev, []);
        return true;
    }

    /// <summary>
    /// Gefragt wird nur, wenn eine Kopie wirklich anders aussieht als der Stamm.
    /// </summary>
    private static async Task SaveWithCopiesAsync(ProfileSession session, CalendarEvent ev,
        CalendarCopySet? copies, CalendarMoveQuestions ask, Func<Task> save)
    {
        // The null-forgiving call holds because copies is non-null only when AskCopiesAsync was
        // set.
        var update = copies != null && CalendarCopies.HasChanges(copies, ev) && await ask.AskCopiesAsync!(copies.Question);
        await save();  // erst der Stamm, dann die Kopien
        if (update) await CalendarCopies.ApplyAsync(session, copies!, ev);
    }
}
