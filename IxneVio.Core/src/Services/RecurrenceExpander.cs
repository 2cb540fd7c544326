/*
 * Expands a calendar event's recurrence rule into concrete occurrences inside a UTC time window,
 * and also computes a series' last end and a short readable description of the rule. Expand pulls
 * local start times lazily from Starts, converts each with ToStored, and applies the series
 * limits, the window and the exception dates. All-day events keep their calendar date as a
 * UTC-kinded value, while timed events go through real local/UTC conversion. SeriesEnd reuses
 * Expand when the series is bounded only by a count.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Localization;
using System.Globalization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Erweitert eine Terminserie in konkrete Termine für einen Zeitraum.</summary>
public static class RecurrenceExpander
{
    /// <summary>
    /// Sentinel end for unbounded series; SeriesEnd returns it, and it serves as the upper window
    /// bound when SeriesEnd expands a counted series.
    /// </summary>
    public static readonly DateTime Forever = new(9999, 12, 31, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Caps loop passes per frequency; in the weekly case one pass is a whole week, so up to 20000
    /// weeks are covered.
    /// </summary>
    const int MaxIterations = 20000;

    /// <summary>Konvertiert den Beginn eines Termins zum gespeicherten Wert: bei ganztägigen Terminen der Kalender­tag
    /// unverändert (sonst verschiebt die UTC-Umrechnung den Tag in Zeitzonen östlich von UTC), sonst die Uhrzeit.</summary>
    public static DateTime ToStored(DateTime local, bool allDay)
        => allDay ? DateTime.SpecifyKind(local.Date, DateTimeKind.Utc) : DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();

    /// <summary>
    /// Inverse of ToStored: all-day values keep their date and are only relabelled Unspecified, and
    /// timed values are converted to local time.
    /// </summary>
    static DateTime ToLocal(DateTime stored, bool allDay)
        => allDay ? DateTime.SpecifyKind(stored, DateTimeKind.Unspecified) : stored.ToLocalTime();

    /// <summary>Alle Vorkommen (Start, Ende) im Zeitbereich [<paramref name="fromUtc"/>, <paramref name="toUtc"/>).</summary>
    public static IEnumerable<CalendarOccurrence> Expand(
        CalendarEvent ev, DateTime fromUtc, DateTime toUtc)
    {
        // A negative length is clamped to zero so computed occurrence ends never precede their
        // starts.
        var duration = ev.EndUtc - ev.StartUtc;
        if (duration < TimeSpan.Zero)
            duration = TimeSpan.Zero;
        var r = ev.Recurrence;
        if (r is null || r.Frequency == RecurrenceFrequency.None)
        {
            // For a single event, this widened end (24 hours for an all-day event without positive
            // length) only drives the overlap test; the returned occurrence keeps the stored
            // EndUtc.
            var end = ev.EndUtc > ev.StartUtc ? ev.EndUtc : ev.StartUtc.AddMinutes(ev.AllDay ? 24 * 60 : 0);
            // A zero-length event starting exactly at fromUtc still qualifies through the second
            // operand.
            if (ev.StartUtc < toUtc && (end > fromUtc || ev.StartUtc >= fromUtc))
                yield return new CalendarOccurrence(ev, ev.StartUtc, ev.EndUtc);
            yield break;
        }

        // Exceptions match only by exact equality with the stored start value.
        var exceptions = new HashSet<DateTime>(ev.ExceptionDatesUtc);
        var count = 0;
        foreach (var start in Starts(ev))
        {
            var s = ToStored(start, ev.AllDay);
            // Every generated start counts toward Count, including those before the window or
            // excluded as exceptions; with Count 3, the fourth start ends the series.
            if (r.Count > 0 && ++count > r.Count) yield break;
            // The end date is inclusive and is compared against the local calendar date of the
            // start.
            if (r.EndDate is { } serieEnd && start.Date > serieEnd.Date) yield break;
            // Starts are chronological, so the first start at or after toUtc ends enumeration.
            if (s >= toUtc) yield break;
            var e = s + duration;
            // Only occurrences entirely before the window are skipped; one that begins earlier but
            // runs past fromUtc is kept.
            if (e <= fromUtc && s < fromUtc) continue;
            if (exceptions.Contains(s)) continue;
            yield return new CalendarOccurrence(ev, s, e);
        }
    }

    /// <summary>Alle lokalen Startzeitpunkte der Serie in chronologischer Folge.</summary>
    static IEnumerable<DateTime> Starts(CalendarEvent ev)
    {
        // Expand only reaches this point after ruling out a null recurrence.
        var r = ev.Recurrence!;
        var start = ToLocal(ev.StartUtc, ev.AllDay);
        var time = start.TimeOfDay;
        // An interval of zero or less is treated as 1.
        var interval = Math.Max(1, r.Interval);
        var iterations = 0;
        switch (r.Frequency)
        {
            case RecurrenceFrequency.Daily:
                for (var d = start; iterations++ < MaxIterations; d = d.AddDays(interval))
                    yield return d;
                break;
            case RecurrenceFrequency.Weekly:
            {
                // Weekdays are mapped to Monday-based indices, so Sunday becomes 6 and Monday 0.
                // An empty list falls back to the start's own weekday.
                var days = (r.DaysOfWeek.Count > 0 ? r.DaysOfWeek : new List<DayOfWeek> { start.DayOfWeek })
                    .Select(o => ((int)o + 6) % 7).OrderBy(p => p).ToList(); // Montag = 0
                // For a Wednesday start, the index is (3+6)%7 = 2, so two days are subtracted.
                var weekStart = start.Date.AddDays(-(((int)start.DayOfWeek + 6) % 7)); // Montag derselben Woche
                for (var w = weekStart; iterations++ < MaxIterations; w = w.AddDays(7 * interval))
                    foreach (var d in days)
                    {
                        var s = w.AddDays(d) + time;
                        // Days in the first week that fall before the series start are dropped.
                        if (s >= start)
                            yield return s;
                    }
                break;
            }
            case RecurrenceFrequency.Monthly:
            {
                var day = r.DayOfMonth > 0 ? r.DayOfMonth : start.Day;
                // The loop walks from the first of each month so AddMonths never drifts from a
                // clamped day.
                for (var m = new DateTime(start.Year, start.Month, 1); iterations++ < MaxIterations; m = m.AddMonths(interval))
                {
                    // The day is clamped to the month length; for example, day 31 yields 28 in
                    // February 2023.
                    var s = new DateTime(m.Year, m.Month, Math.Min(day, DateTime.DaysInMonth(m.Year, m.Month))) + time;
                    if (s >= start)
                        yield return s;
                }
                break;
            }
            case RecurrenceFrequency.Yearly:
            {
                var month = r.Month > 0 ? r.Month : start.Month;
                var day = r.DayOfMonth > 0 ? r.DayOfMonth : start.Day;
                // Stepping stops at year 9998 regardless of the iteration cap.
                for (var y = start.Year; iterations++ < MaxIterations && y < 9998; y += interval)
                {
                    // The same clamp turns 29 February into 28 February in non-leap years.
                    var s = new DateTime(y, month, Math.Min(day, DateTime.DaysInMonth(y, month))) + time;
                    if (s >= start)
                        yield return s;
                }
                break;
            }
        }
    }

    /// <summary>Letztes Vorkommens-Ende einer Serie oder Forever bei unbegrenzter Serie.</summary>
    public static DateTime SeriesEnd(CalendarEvent ev)
    {
        var r = ev.Recurrence;
        if (r is null || r.Frequency == RecurrenceFrequency.None)
            return ev.EndUtc > ev.StartUtc ? ev.EndUtc : ev.StartUtc.AddDays(ev.AllDay ? 1 : 0);
        if (r.EndDate is { } end)
            return ToStored(end.Date.AddDays(1), ev.AllDay) + (ev.EndUtc - ev.StartUtc);
        if (r.Count > 0)
            return Expand(ev, DateTime.MinValue.ToUniversalTime(), Forever).Take(r.Count).LastOrDefault()?.EndUtc ?? ev.EndUtc;
        return Forever;
    }

    /// <summary>Kurze, lesbare Beschreibung der Wiederholung (z. B. „Jede Woche am Mo, Mi.“).</summary>
    public static string Describe(RecurrencePattern? r)
    {
        if (r is null || r.Frequency == RecurrenceFrequency.None)
            return L.T("Keine Wiederholung");
        var culture = CultureInfo.CurrentCulture;
        var b = r.Frequency switch
        {
            RecurrenceFrequency.Daily => r.Interval > 1 ? L.T("Alle {0} Tage", r.Interval) : L.T("Täglich"),
            RecurrenceFrequency.Weekly => (r.Interval > 1 ? L.T("Alle {0} Wochen", r.Interval) : L.T("Jede Woche"))
                + (r.DaysOfWeek.Count > 0
                    ? " am " + string.Join(", ", r.DaysOfWeek.OrderBy(d => ((int)d + 6) % 7).Select(d => culture.DateTimeFormat.GetDayName(d)))
                    : string.Empty),
            RecurrenceFrequency.Monthly => (r.Interval > 1 ? L.T("Alle {0} Monate", r.Interval) : L.T("Jeden Monat"))
                + (r.DayOfMonth > 0 ? $" am {r.DayOfMonth}." : string.Empty),
            _ => r.Interval > 1 ? L.T("Alle {0} Jahre", r.Interval) : L.T("Jedes Jahr"),
        };
        // An end date takes precedence over a count in the text.
        if (r.EndDate is { } end)
            b += $" bis {end:d}";
        else if (r.Count > 0)
            b += $", {r.Count} Mal";
        return b;
    }
}
