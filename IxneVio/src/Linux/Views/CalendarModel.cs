/*
 * Holds the shared state of the calendar views: the visible Days, the Occurrences to draw, slot
 * and working-hour settings, and the current selection. The selection is one or more occurrences
 * or a time Range, never both at once. Views call the mutators and request methods, and the model
 * only raises events: Changed prompts repaints, and the Requested and Activated events go to
 * whoever handles them. CalendarDrag follows one pointer gesture from press to release. A press on
 * an item stays pending until it moves past a small threshold, and Finish turns the last Preview
 * into a move or resize result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed class CalendarModel
{
    public CalendarSpan Span { get; set; } = CalendarSpan.Week;

    public DateTime Date { get; set; } = DateTime.Today;

    public List<DateTime> Days { get; set; } = [DateTime.Today];
    public List<CalendarOccurrence> Occurrences { get; set; } = [];

    public int SlotMinutes { get; set; } = 30;
    public int WorkStart { get; set; } = 8;
    public int WorkEnd { get; set; } = 17;
    public IReadOnlyCollection<DayOfWeek> WorkDays { get; set; } = [];

    public Func<CalendarOccurrence, Color> ColorOf { get; set; } = _ => Palette.Accent;
    public Func<CalendarOccurrence, string> Describe { get; set; } = o => o.Event.Subject;

    public CalendarOccurrence? Selected { get; private set; }

    public (DateTime Start, DateTime End, bool AllDay)? Range { get; private set; }

    private readonly List<CalendarOccurrence> _moreSelected = [];

    public double SlotHeight => 22;
    /// <summary>
    /// With the default 30-minute slots this is 22 × (60 / 30) = 44 px per hour. SlotMinutes must
    /// be positive for a finite height.
    /// </summary>
    public double HourHeight => SlotHeight * (60.0 / SlotMinutes);

    /// <summary>
    /// Width of the left time column; the day header also skips it when laying out and hit-testing
    /// columns.
    /// </summary>
    public const double Gutter = 56;

    public event Action? Changed;
    public event Action? SelectionChanged;
    public event Action<CalendarOccurrence>? Activated;
    public event Action<DateTime, DateTime, bool>? NewRequested;
    public event Action<DateTime>? DayRequested;

    public event Action<CalendarOccurrence, DateTime, DateTime, bool>? MoveRequested;

    /// <summary>
    /// Two occurrences match when they share the event Id and start time, so each instance of a
    /// recurring event is told apart. Null never matches, not even null against null.
    /// </summary>
    public static bool Same(CalendarOccurrence? a, CalendarOccurrence? b) =>
        a is not null && b is not null && a.Event.Id == b.Event.Id && a.StartUtc == b.StartUtc;

    /// <summary>
    /// The primary selection comes first, then the extra ones in their stored order.
    /// </summary>
    public IReadOnlyList<CalendarOccurrence> SelectedOccurrences => Selected is null
        ? Array.Empty<CalendarOccurrence>()
        : [Selected, .. _moreSelected];

    public bool IsSelected(CalendarOccurrence o) => Same(o, Selected) || _moreSelected.Any(s => Same(s, o));

    public void Select(CalendarOccurrence? occurrence)
    {
        Selected = occurrence;
        _moreSelected.Clear();
        // Clearing the selection with null leaves any Range in place, while picking an occurrence
        // drops it.
        if (occurrence is not null) Range = null;
        Changed?.Invoke();
        SelectionChanged?.Invoke();
    }

    /// <summary>
    /// Example: Selected A with extras [B]. Toggling C gives Selected C with extras [A, B].
    /// Toggling C again promotes A back, leaving extras [B]. Toggling B then just removes it from
    /// the extras.
    /// </summary>
    public void Toggle(CalendarOccurrence o)
    {
        if (Same(Selected, o))
        {
            Selected = _moreSelected.Count > 0 ? _moreSelected[0] : null;
            if (_moreSelected.Count > 0) _moreSelected.RemoveAt(0);
        }
        else if (_moreSelected.RemoveAll(s => Same(s, o)) == 0)
        {
            if (Selected is not null) _moreSelected.Insert(0, Selected);
            Selected = o;
        }

        Range = null;
        Changed?.Invoke();
        SelectionChanged?.Invoke();
    }

    public void SelectRange(DateTime start, DateTime end, bool allDay)
    {
        Selected = null;
        _moreSelected.Clear();
        Range = (start, end, allDay);
        Changed?.Invoke();
        SelectionChanged?.Invoke();
    }

    public void SetOccurrences(List<CalendarOccurrence> occurrences)
    {
        Occurrences = occurrences;
        // Keep the selection, and the same item if it recurs, but drop one that is gone.
        if (Selected is not null) Selected = occurrences.FirstOrDefault(o => Same(o, Selected));
        // Extras are matched against the new list and dropped if missing. If the primary is gone,
        // all extras are cleared as well, so an extra never remains without a primary.
        var more = _moreSelected.Select(m => occurrences.FirstOrDefault(o => Same(o, m)))
            .OfType<CalendarOccurrence>().ToList();
        _moreSelected.Clear();
        if (Selected is not null) _moreSelected.AddRange(more);
        // Drops a range whose start falls outside the visible days, from Days[0] to the end of the
        // last day. Days must not be empty here.
        if (Range is { } r && (r.Start < Days[0] || r.Start >= Days[^1].AddDays(1))) Range = null;
        Changed?.Invoke();
        SelectionChanged?.Invoke();
    }

    public void Refresh() => Changed?.Invoke();
    public void Activate(CalendarOccurrence occurrence) => Activated?.Invoke(occurrence);
    public void RequestNew(DateTime start, DateTime end, bool allDay) => NewRequested?.Invoke(start, end, allDay);
    public void RequestDay(DateTime day) => DayRequested?.Invoke(day);

    public void RequestMove(CalendarOccurrence o, DateTime start, DateTime end, bool resized)
        => MoveRequested?.Invoke(o, start, end, resized);
}

internal sealed class CalendarDrag
{
    /// <summary>
    /// None and SelectRange carry no item. The Pending states mark a press on an item that has not
    /// moved far enough yet. Move and Resize are live drags.
    /// </summary>
    public enum Kind { None, SelectRange, PendingMove, PendingResize, Move, Resize }

    private const double Threshold = 4;

    public Kind State { get; set; }
    public Point PressPoint { get; private set; }
    public CalendarOccurrence? Occurrence { get; private set; }
    public DateTime Pressed { get; private set; }
    public DateTime AnchorStart { get; private set; }
    public DateTime AnchorEnd { get; private set; }

    public (DateTime Start, DateTime End)? Preview { get; set; }
    public bool Moving => State is Kind.Move or Kind.Resize;

    public void StartItem(CalendarOccurrence o, Point p, DateTime pressed, bool resize)
    {
        State = resize ? Kind.PendingResize : Kind.PendingMove;
        Occurrence = o;
        PressPoint = p;
        Pressed = pressed;
        Preview = null;
    }

    public void StartRange(Point p, DateTime start, DateTime end)
    {
        State = Kind.SelectRange;
        Occurrence = null;
        PressPoint = p;
        AnchorStart = start;
        AnchorEnd = end;
        Preview = null;
    }

    /// <summary>Returns true once the press turns into a real drag.</summary>
    public bool Promote(Point p)
    {
        // Outside the pending states nothing changes: Move and Resize keep returning true, and
        // None and SelectRange return false.
        if (State is not (Kind.PendingMove or Kind.PendingResize)) return Moving;
        // Example: for a press at (100, 200), a move to (102, 203) stays pending, while a move to
        // (104, 200) promotes, since 4 is not below the threshold.
        if (Math.Abs(p.X - PressPoint.X) < Threshold && Math.Abs(p.Y - PressPoint.Y) < Threshold) return false;
        State = State == Kind.PendingResize ? Kind.Resize : Kind.Move;
        return true;
    }

    public (CalendarOccurrence Occurrence, DateTime Start, DateTime End, bool Resized)? Finish()
    {
        // CalendarMoving.Result may yield null, and then no move is reported. State is read here,
        // before Reset clears it at the end.
        var result = Moving && Occurrence is not null && Preview is { } p
            ? CalendarMoving.Result(Occurrence, p.Start, p.End, State == Kind.Resize)
            : null;
        (CalendarOccurrence Occurrence, DateTime Start, DateTime End, bool Resized)? finished = result is { } r
            ? (Occurrence!, r.Item1, r.Item2, State == Kind.Resize)
            : null;
        Reset();
        return finished;
    }

    public void Reset()
    {
        State = Kind.None;
        Occurrence = null;
        Preview = null;
    }

    /// <summary>
    /// Grows the anchored range to take in the whole of day; End is exclusive. Example: with
    /// anchors Mon 00:00 to Thu 00:00, day Fri gives (Mon, Sat 00:00) and the Sunday before gives
    /// (Sun, Thu). The anchors are set only by StartRange.
    /// </summary>
    public (DateTime Start, DateTime End) DayRange(DateTime day) =>
        (day < AnchorStart ? day : AnchorStart, day.AddDays(1) > AnchorEnd ? day.AddDays(1) : AnchorEnd);

    public static readonly Cursor SizeNs = new(StandardCursorType.SizeNorthSouth);
    public static readonly Cursor SizeAll = new(StandardCursorType.SizeAll);

    /// <summary>
    /// Draws a translucent fill of the colour, alpha 90 of 255 by default, plus a dashed 2 px
    /// border inset by 1. Rects under 2 px are skipped.
    /// </summary>
    public static void Ghost(DrawingContext ctx, Rect rect, Color color, byte alpha = 90)
    {
        if (rect.Width < 2 || rect.Height < 2) return;
        ctx.FillRectangle(new SolidColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B)), rect);
        ctx.DrawRectangle(new Pen(new SolidColorBrush(Colors2.Dark(color, 0.35), 1), 2, DashStyle.Dash),
            rect.Deflate(1));
    }
}
