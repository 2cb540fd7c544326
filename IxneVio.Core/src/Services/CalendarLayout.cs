namespace WelnoTix.MailClient.IxneVio.Services;

using System.Globalization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// Zeitbau und Terminverteilung der Kalenderansicht – die Entscheidungen dahinter,
/// ohne Oberfläche, damit sie ohne Fenster prüfbar bleiben.
/// 
/// Ein Ganztagstermin liegt nicht zwischen zwei Uhrzeiten, sondern auf einem oder mehreren
/// ganzen Tagen – er gehört in die Leiste über dem Raster, nicht hinein. Was also in die
/// Zeitspalte wandert, sind ausschließlich Termine mit einer echten Uhrzeit; der Rest wird
/// hier aufgeteilt, bevor noch irgendetwas gemalt wird.
/// 
/// Zeiten kommen als UTC aus dem Speicher. Alles hier rechnet in der Ortszeit des Benutzers:
/// ein Termin um 10:00 soll in seinem Kalender auch so aussehen, ob er in Berlin, in New York
/// oder in Sydney sitzt. Gerundet wird beim Anlegen und Verschieben auf das eingestellte
/// Raster, gelesen dagegen wird exakt – ein Termin um 10:07 steht um 10:07, nicht im Block
/// darunter.
/// </summary>
public static class CalendarLayout
{
    /// <summary>
    /// Alpha is forced to 0xFF so a colour is always fully opaque; unchecked keeps the sign bit
    /// from tripping overflow checks.
    /// </summary>
    private static int Argb(int r, int g, int b) { return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b; }
    /// <summary>
    /// Palette entries are opaque ARGB ints; CalendarColor picks one by folder position, so order
    /// matters and reordering changes every uncoloured calendar's colour.
    /// </summary>
    public static readonly int[] Palette =
    {
        Argb(0, 120, 110),
        Argb(47, 128, 237),
        Argb(142, 92, 200),
        Argb(231, 72, 86),
        Argb(247, 137, 74),
        Argb(76, 175, 80),
        Argb(0, 150, 190),
        Argb(190, 120, 0),
    };

    public static readonly int Accent = Argb(0, 120, 110);

    /// <summary>
    /// The +7 before % 7 keeps the offset in 0..6 when the day lies before firstDayOfWeek in enum
    /// order, e.g. Sunday(0) with Monday(1) first gives (0-1+7)%7 = 6 days back.
    /// </summary>
    public static DateTime StartOfWeek(DateTime day, DayOfWeek firstDayOfWeek) =>
        day.Date.AddDays(-((day.DayOfWeek - firstDayOfWeek + 7) % 7));

    /// <summary>
    /// Die Tage der angezeigten Zeitspanne.
    /// Der Monat beginnt immer auf der ersten Woche, die Mitte wird aufgefüllt – so hat jeder
    /// Monat dieselbe Höhe, und Tage aus dem Vor- oder Folgemonat sind als solche zu erkennen.
    /// </summary>
    public static List<DateTime> Days(CalendarSpan span, DateTime date, DayOfWeek firstDayOfWeek, IReadOnlyCollection<DayOfWeek> workDays)
    {
        date = date.Date;
        switch (span)
        {
            case CalendarSpan.Day:
                return new List<DateTime> { date };
            case CalendarSpan.Month:
                // Month always starts on the week holding the 1st and shows 42 days, six full
                // weeks, so every month grid has the same height even when the month spans six
                // weeks.
                var first = StartOfWeek(new DateTime(date.Year, date.Month, 1), firstDayOfWeek);
                return Enumerable.Range(0, 42).Select(i => first.AddDays(i)).ToList();
            case CalendarSpan.WorkWeek:
                var start = StartOfWeek(date, firstDayOfWeek);
                var work = Enumerable.Range(0, 7).Select(i => start.AddDays(i)).Where(d => workDays.Contains(d.DayOfWeek)).ToList();
                // If no configured work day falls in the week, the full week is shown rather than
                // an empty span.
                return work.Count > 0 ? work : Enumerable.Range(0, 7).Select(i => start.AddDays(i)).ToList();
            default:
                var week = StartOfWeek(date, firstDayOfWeek);
                return Enumerable.Range(0, 7).Select(i => week.AddDays(i)).ToList();
        }
    }

    public static DateTime Navigate(CalendarSpan span, DateTime date, int direction)
    {
        // Work week and week both move by seven days; month uses AddMonths, so 31 January plus one
        // lands on the last day of February.
        return span switch
        {
            CalendarSpan.Day => date.Date.AddDays(direction),
            CalendarSpan.Month => date.Date.AddMonths(direction),
            _ => date.Date.AddDays(7 * direction),
        };
    }

    public static string Title(CalendarSpan span, DateTime date, IReadOnlyList<DateTime> days)
    {
        var culture = CultureInfo.CurrentCulture;
        if (span == CalendarSpan.Month) return date.ToString(L.T("MMMM yyyy"), culture);
        // Non-month spans rely on days holding at least one entry; an empty list would throw here.
        var from = days[0];
        var to = days[^1];
        // One day shows the weekday; otherwise the range drops the repeated year or month only
        // when from and to share it.
        if (from == to) return from.ToString(L.T("dddd, d. MMMM yyyy"), culture);
        if (from.Year != to.Year) return from.ToString(L.T("d. MMMM yyyy"), culture) + " – " + to.ToString(L.T("d. MMMM yyyy"), culture);
        if (from.Month != to.Month) return from.ToString(L.T("d. MMMM"), culture) + " – " + to.ToString(L.T("d. MMMM yyyy"), culture);
        return from.ToString(L.T("d."), culture) + "–" + to.ToString(L.T("d. MMMM yyyy"), culture);
    }

    /// <summary>
    /// Ein ganzer Tag oder länger gehört an den Kopf, nicht auf die Zeitachse.
    /// «AllDay» allein reicht nicht – auch ein Nicht-Ganztagstermin kann einen ganzen Tag
    /// oder länger dauern und gehört dann dort hinein.
    /// </summary>
    public static bool IsBandItem(CalendarOccurrence o)
        => o.Event.AllDay || (o.LocalEnd - o.LocalStart).TotalHours >= 24;

    /// <summary>
    /// Das Ende, das man sieht. Mindestens eine Minute, damit ein Termin ohne Dauer überhaupt
    /// einen Block hergibt, den man anfassen kann.
    /// </summary>
    public static DateTime EffectiveEnd(CalendarOccurrence o)
    {
        var start = o.LocalStart;
        var end = o.LocalEnd;
        if (end > start) return end;
        // A zero or negative length all-day event fills its start day; a timed one gets one
        // minute, so it still overlaps the day and can be grabbed.
        return o.Event.AllDay ? start.Date.AddDays(1) : start.AddMinutes(1);
    }

    /// <summary>
    /// Die Leiste über dem Raster. Sortiert nach dem ersten Tag, längere Spannen zuerst,
    /// bei Gleichstand nach Beginn.
    /// Was vor oder hinter der Spanne beginnt, reicht einfach in den ersten oder letzten Tag hinein.
    /// </summary>
    public static List<CalendarBandItem> Band(IReadOnlyList<DateTime> days, IEnumerable<CalendarOccurrence> occurrences, bool bandOnly)
    {
        var items = new List<CalendarBandItem>();
        foreach (var o in occurrences)
        {
            if (bandOnly && !IsBandItem(o)) continue;
            var start = o.LocalStart;
            var end = EffectiveEnd(o);
            int first = -1, last = -1;
            for (var i = 0; i < days.Count; i++)
            {
                var day = days[i];
                // Half-open test: an event ending exactly at midnight does not reach the next day,
                // and one starting at midnight belongs to that day.
                if (start < day.AddDays(1) && end > day) { if (first < 0) first = i; last = i; }
            }
            if (first < 0) continue;  // der Termin berührt die Spanne gar nicht
            items.Add(new CalendarBandItem { Occurrence = o, First = first, Last = last });
        }
        // Earlier first day, then longer span, then earlier start: long bars claim upper rows
        // first, keeping the stacking compact.
        items = items.OrderBy(b => b.First)
            .ThenByDescending(b => b.Last - b.First)
            .ThenBy(b => b.Occurrence.LocalStart)
            .ToList();

        // Zeilen belegen: ein Termin darf in eine Zeile, wenn diese vorher frei ist.
        var lastUsed = new List<int>();
        foreach (var b in items)
        {
            var placed = -1;
            for (var row = 0; row < lastUsed.Count; row++)
            {
                // A row is free only if its last used day index is before this item's first day;
                // sharing a day needs a new row.
                if (lastUsed[row] >= b.First) continue;
                lastUsed[row] = b.Last; placed = row; break;
            }
            // No free row means a new row at the bottom; rows are never removed, so their count is
            // the band's height.
            if (placed < 0) { lastUsed.Add(b.Last); placed = lastUsed.Count - 1; }
            b.Row = placed;
        }
        return items;
    }

    /// <summary>
    /// Die Zeitblöcke eines Tages. Überschneidende Termine stehen nebeneinander.
    /// </summary>
    public static List<CalendarSegment> LayoutDay(DateTime dayStart, IEnumerable<CalendarOccurrence> occurrences, int slotMinutes)
    {
        // dayEnd is computed before dayStart is truncated, but both use Date, so the order does
        // not change the result.
        var dayEnd = dayStart.Date.AddDays(1);
        dayStart = dayStart.Date;
        var segments = new List<CalendarSegment>();
        foreach (var o in occurrences)
        {
            if (IsBandItem(o)) continue;
            var start = o.LocalStart;
            var end = EffectiveEnd(o);
            if (start >= dayEnd || end <= dayStart) continue;   // liegt nicht an diesem Tag
            var s = start < dayStart ? dayStart : start;
            var e = end > dayEnd ? dayEnd : end;
            // Short blocks are stretched to at least 15 minutes or half a slot, whichever is
            // larger, e.g. 60-minute slots give 30; the stretch may run past midnight.
            var minimum = s.AddMinutes(Math.Max(15, slotMinutes / 2));   // ein Termin muss greifbar und anklickbar sein
            segments.Add(new CalendarSegment { Occurrence = o, Start = s, End = e < minimum ? minimum : e });
        }
        // Longer segments come first among equal starts so they take the left column.
        segments = segments.OrderBy(s => s.Start).ThenByDescending(s => s.End).ToList();

        // Spaltenzählung: jeder Block kennt seine Spalte UND
        // wie viele Spalten die überschneidende Reihe insgesamt hat. Ein Termin, der allein steht, nimmt
        // dann die volle Breite – sonst gäbe es rechts eine Lücke, als gehörten ihm die anderen Spalten.
        var cluster = new List<CalendarSegment>();
        var columnsEnd = new List<DateTime>();
        // All segments in one overlapping run get the same column count, the most columns open at
        // once in that run.
        void Finish() { foreach (var c in cluster) c.Columns = Math.Max(1, columnsEnd.Count); cluster.Clear(); columnsEnd.Clear(); }
        DateTime clusterEnd = DateTime.MinValue;
        foreach (var s in segments)
        {
            // A segment starting at or after the run's latest end begins a new run; touching ends
            // do not overlap.
            if (cluster.Count > 0 && s.Start >= clusterEnd) Finish();
            // Reuse the leftmost column whose last block has ended, otherwise open a new one to
            // the right.
            var column = columnsEnd.FindIndex(end => end <= s.Start);
            if (column < 0) { columnsEnd.Add(s.End); column = columnsEnd.Count - 1; }
            else columnsEnd[column] = s.End;
            s.Column = column;
            cluster.Add(s);
            if (cluster.Count == 1 || s.End > clusterEnd) clusterEnd = s.End;
        }
        // Closes the last run; without it the final segments keep no column count.
        Finish();
        return segments;
    }

    /// <summary>Die Farbe eines Kalenderordners – eigene Farbe, sonst eine aus der Palette nach seiner Position.</summary>
    public static int CalendarColor(FolderItem folder, int index)
        => folder.Color != 0 ? folder.Color | unchecked((int)0xFF000000) : Palette[Math.Abs(index) % Palette.Length];

    /// <summary>
    /// Welche Farbe ein Termin zeigt: die der ersten seiner Kategorien, die eine Farbe hat,
    /// sonst die seines Kalenders, sonst die Hausfarbe.
    /// </summary>
    public static int EventColor(
        CalendarEvent ev,
        IEnumerable<CategoryItem> categories,
        IReadOnlyDictionary<string, int> calendarColors)
    {
        foreach (var name in ev.Categories)
        {
            // Category names match case-insensitively; a category without a colour (0) is skipped
            // and the next one tried.
            var category = categories.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (category != null && category.Color != 0) return category.Color;
        }
        return calendarColors.TryGetValue(ev.FolderId, out var own) ? own : Accent;
    }

    public static (DateTime Start, DateTime End) NewRange(DateTime day, DateTime now, AppOptions options)
    {
        // Today the new appointment starts at the next full hour, capped at 23:00; other days
        // start at the configured work start hour, clamped to 0..23.
        var start = day.Date == now.Date
            ? now.Date.AddHours(Math.Min(23, now.Hour + 1))
            : day.Date.AddHours(Math.Clamp(options.WorkDayStartHour, 0, 23));
        // Length is at least five minutes whatever the option says.
        return (start, start.AddMinutes(Math.Max(5, options.DefaultAppointmentMinutes)));
    }

    /// <summary>
    /// Die einstellbaren Zeilen der Zeitspalte – jede Zahl ist ein voller Block; jeder andere
    /// Wert gilt als 30.
    /// </summary>
    public static int SlotMinutes(AppOptions options) =>
        options.CalendarSlotMinutes is 5 or 6 or 10 or 15 or 20 or 30 or 60 ? options.CalendarSlotMinutes : 30;
}
