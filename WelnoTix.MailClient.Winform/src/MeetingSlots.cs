using System.Net;
using System.Text;
using WelnoTix.Localization;

namespace WelnoTix.MailClient;

/// <summary>Parameters for generating appointment slots into your own calendar.</summary>
public sealed class MeetingSlotSettings
{
    public int StartDays { get; set; } = 1; // default tomorrow
    public int RangeDays { get; set; } = 14;
    public int Count { get; set; } = 5;
    public int DurationMinutes { get; set; } = 30;
    public List<DayOfWeek> Days { get; set; } = new() {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
    };

    /// <summary>Minute of day from which slots fit (global default window); e.g. 480 = 08:00.</summary>
    public int FromMinutes { get; set; } = 8 * 60;
    /// <summary>Minute of day until which slots fit (exclusive).</summary>
    public int ToMinutes { get; set; } = 17 * 60;

    /// <summary>Free buffer before each slot (travel/preparation). Counts as busy time but is not sent.</summary>
    public int BeforeMinutes { get; set; }
    /// <summary>Free buffer after each slot. Counts as busy time but is not sent.</summary>
    public int AfterMinutes { get; set; }

    public string Location { get; set; } = string.Empty;
    public string IntroText { get; set; } = string.Empty;
    public string OutroText { get; set; } = string.Empty;
}

public readonly record struct CalendarSlot(DateTime Start, DateTime End);

/// <summary>Generates selectable slots based on your own calendar.</summary>
public static class MeetingSlots
{
    public const int StepMinutes = 15; // quantization of the free slots to 15-min grid

    /// <summary>Generates up to <see cref="MeetingSlotSettings.Count"/> selectable slots.</summary>
    /// <param name="settings">Generation parameters (range, working hours, buffers).</param>
    /// <param name="busy">Own busy slots including buffers (a candidate overlapping one is not offered).</param>
    /// <param name="now">Current time; slots with lead time begin after now.</param>
    /// <param name="previous">Previous selection; new slots avoid repeating it.</param>
    public static List<CalendarSlot> Generate(
        MeetingSlotSettings settings,
        IEnumerable<CalendarSlot> busy,
        DateTime now,
        IEnumerable<CalendarSlot>? previous = null)
    {
        // Durations below the 15-minute grid are raised to it, so zero or negative values still
        // yield slots.
        var duration = TimeSpan.FromMinutes(Math.Max(StepMinutes, settings.DurationMinutes));
        var fromMin = Math.Clamp(settings.FromMinutes, 0, 24 * 60);
        var toMin = Math.Clamp(settings.ToMinutes, 0, 24 * 60);
        var count = Math.Max(1, settings.Count);
        // Zero-length and reversed busy entries are dropped, since they could never satisfy the
        // overlap test meaningfully.
        var busyList = busy.Where(b => b.End > b.Start).OrderBy(b => b.Start).ToList();
        var before = TimeSpan.FromMinutes(Math.Max(0, settings.BeforeMinutes));
        var after = TimeSpan.FromMinutes(Math.Max(0, settings.AfterMinutes));
        var previousSlots = (previous ?? []).ToList();
        var candidates = new List<CalendarSlot>();
        var firstDay = now.Date.AddDays(Math.Max(0, settings.StartDays));

        for (var offset = 0; offset < Math.Max(1, settings.RangeDays); offset++)
        {
            var day = firstDay.AddDays(offset);
            if (!settings.Days.Contains(day.DayOfWeek))
                continue;

            // Setting a daily time window does not mean free: grid points are
            // candidates, the actual free slots follow from the busy list.
            for (var minute = fromMin; minute + duration.TotalMinutes <= toMin; minute += StepMinutes)
            {
                var slot = new CalendarSlot(day.AddMinutes(minute), day.AddMinutes(minute) + duration);
                // Buffers are busy but not sent; the lead time ensures the
                // recipient still sees the slot in time.
                var needStart = slot.Start - before;
                var needEnd = slot.End + after;
                // Compared with the buffered start, so a slot whose preparation buffer would
                // already have begun is skipped as well.
                if (needStart < now)
                    continue;
                // Half-open overlap test: a busy entry ending exactly at needStart, or starting
                // exactly at needEnd, does not block the slot.
                if (busyList.Any(b => b.Start < needEnd && b.End > needStart))
                    continue;

                candidates.Add(slot);
            }
        }

        var chosen = new List<CalendarSlot>();
        // Floor of 60 keeps the closeness divisor positive when the window is empty or reversed
        // (To before From), in which case no candidates exist anyway.
        var spanMinutes = Math.Max(60, toMin - fromMin);
        var dates = candidates
            .Select(c => c.Start.Date)
            .Distinct()
            .OrderBy(d => d)
            .ToList();
        // Number of distinct candidate dates before the given date; the chosen slots are compared
        // by this index, not by calendar days, so gaps with no free slot do not count.
        double Position(DateTime date) => dates.Count(d => d < date.Date);
        // Spacing in date index that counts as "far enough apart"; e.g. 10 candidate dates and 5
        // slots gives 2, with a floor of 1 when there are fewer dates than slots.
        var idealStep = Math.Max(1.0, dates.Count / (double)count);

        // Weighted choice instead of just the first hits: balances times of day,
        // weekdays and position in the overall range.
        while (chosen.Count < count)
        {
            CalendarSlot? best = null;
            var bestScore = double.MaxValue;
            foreach (var c in candidates)
            {
                // Candidates overlapping an already chosen slot are skipped, so the chosen slots
                // never overlap each other.
                if (chosen.Any(x => x.Start < c.End && x.End > c.Start))
                    continue;
                var score = 0.0;
                var position = Position(c.Start);
                foreach (var other in chosen)
                {
                    // Avoid several appointments on the same day, and if so,
                    // at clearly different times of day.
                    if (other.Start.Date == c.Start.Date)
                        score += 100 + 60 * TimeCloseness(other, c, spanMinutes);
                    // No two chosen appointments close together in the date range.
                    score += 40 * Math.Max(0, 1 - Math.Abs(Position(other.Start) - position) / idealStep);
                    if (other.Start.DayOfWeek == c.Start.DayOfWeek)
                        score += 10;
                    // Spread times of day: similar times are penalized.
                    score += 30 * TimeCloseness(other, c, spanMinutes);
                }
                // New slots should differ from the previous ones: same day and
                // similar times are penalized.
                foreach (var old in previousSlots)
                {
                    // Repeating the exact time is penalized most.
                    if (old.Start == c.Start)
                    {
                        score += 60;
                    }
                    else if (old.Start.Date == c.Start.Date)
                    {
                        score += 20 + 30 * TimeCloseness(old, c, spanMinutes);
                    }
                }
                // Tie-breaker of 0.1 per day; small against the other weights, so it only decides
                // between otherwise equal candidates.
                score += (c.Start.Date - firstDay).TotalDays * 0.1; // earlier days slightly favored
                // Strict comparison keeps the first candidate among equal scores, i.e. the
                // earliest one by candidate order.
                if (score < bestScore)
                {
                    bestScore = score;
                    best = c;
                }
            }
            // Fewer than Count slots are returned when every remaining candidate overlaps a chosen
            // one or none were found.
            if (best is null)
                break;
            chosen.Add(best.Value);
        }

        // Selection order follows scores; the result is sorted chronologically for display.
        return chosen.OrderBy(c => c.Start).ToList();
    }

    /// <summary>How close two slots lie in time of day, 0..1 (1 = same time).</summary>
    private static double TimeCloseness(CalendarSlot a, CalendarSlot b, int span)
    {
        var diff = Math.Abs(a.Start.TimeOfDay.TotalMinutes - b.Start.TimeOfDay.TotalMinutes);
        // Falls linearly to 0 at a third of the daily window; with the default 08:00–17:00 (540
        // min) that is 180 min, so starts 90 min apart give 0.5.
        return Math.Max(0, 1 - diff / (span / 3.0));
    }

    /// <summary>Date + range for displaying a single slot.</summary>
    public static string Format(CalendarSlot slot) =>
        L.T("{0}, {1} – {2} Uhr", slot.Start.ToString("D"), slot.Start.ToString("t"), slot.End.ToString("t"));

    // HTML escaping + <br>, so the mail body keeps intro/outro paragraphs.
    private static string Encode(string text) =>
        WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>");

    /// <summary>Intro + list of slots + location + outro as plain HTML (no app chrome).</summary>
    public static string ToHtml(IEnumerable<CalendarSlot> slots, string intro, string location, string outro)
    {
        var b = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(intro))
            b.Append("<p>").Append(Encode(intro.Trim())).Append("</p>");
        // Each formatted slot is escaped as well, since the localized date text is inserted into
        // HTML.
        b.Append("<ul>").Append(string.Concat(slots.Select(s => "<li>" + Encode(Format(s)) + "</li>"))).Append("</ul>");
        if (!string.IsNullOrWhiteSpace(location))
            b.Append("<p>").Append(Encode(L.T("Ort: {0}", location.Trim()))).Append("</p>");
        if (!string.IsNullOrWhiteSpace(outro))
            b.Append("<p>").Append(Encode(outro.Trim())).Append("</p>");
        return b.ToString();
    }
}
