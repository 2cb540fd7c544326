/*
 * Draws a grid with one column per visible day and 24 hour rows, and turns pointer and key input
 * into calls on the model. Render rebuilds the hit list on every paint, and HitTest reads that
 * list, so clicks are matched against the last frame drawn. A press selects an item or a range and
 * may start a drag in _drag. Moves then grow the range or update a preview ghost, and a release
 * hands the result to Model.RequestMove. A lost capture or Escape drops the drag, and every model
 * Changed event causes a new measure and redraw.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
///     The shared time canvas: 24 hour rows × the visible days. Occurrences are rendered
///     from <see cref="CalendarLayout" />; pointer input is translated into gestures for
///     the pure <see cref="CalendarModel" />, with <see cref="CalendarDrag" /> owning the
///     transient pointer state.
/// </summary>
public sealed class CalendarTimeGrid : Control
{
    /// <summary>
    /// Height in pixels of the strip at the bottom of a block that starts a resize instead of a
    /// move.
    /// </summary>
    private const double ResizeZone = 6d;

    /// <summary>
    /// Filled during Render in drawing order. Timed is true only for the segment that reaches the
    /// occurrence's effective end, so a block split over several days can be resized only in its
    /// last part.
    /// </summary>
    private readonly List<(Rect Rect, CalendarOccurrence Occ, bool Timed)> _hits = new();
    private readonly CalendarDrag _drag = new();

    private CalendarModel _model = null!;
    /// <summary>
    /// Passed by ref to CalendarPaint.Tooltip and cleared once a drag actually moves.
    /// </summary>
    private CalendarOccurrence? _tip;

    public CalendarTimeGrid()
    {
        // Needed so that Focus() in OnPointerPressed works and OnKeyDown can see Escape during a
        // drag.
        Focusable = true;
    }

    public CalendarModel Model
    {
        get => _model;
        set
        {
            _model = value;
            // Model changes can alter HourHeight as well as content, so both layout and painting
            // are invalidated.
            if (value is not null) value.Changed += () =>
            {
                InvalidateMeasure();
                InvalidateVisual();
            };
            InvalidateMeasure();
        }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Width 0 lets the parent decide the width. Height is 24 hours at HourHeight, for example
        // 24 × 44 = 1056 px when no model is set.
        return new Size(0, (Model?.HourHeight ?? 44d) * 24);
    }

    /// <summary>
    /// A 56 px gutter for hour labels comes first. For example, a width of 756 with 7 days gives
    /// columns 100 px wide.
    /// </summary>
    private double ColumnWidth => Model is { Days.Count: > 0 } ? (Bounds.Width - 56d) / Model.Days.Count : 0;

    public override void Render(DrawingContext ctx)
    {
        _hits.Clear();
        var m = Model;

        ctx.FillRectangle(CalendarPaint.Background, new Rect(Bounds.Size));
        if (m is not { Days.Count: > 0 }) return;

        var cw = ColumnWidth;
        var h = m.HourHeight;

        // Working hours and today's column tint.
        for (var i = 0; i < m.Days.Count; i++)
        {
            var day = m.Days[i];
            var x = 56d + i * cw;
            // The whole column is painted with the off-hours brush, and then the working band is
            // painted over it. For example, WorkStart 9, WorkEnd 17 and h 44 give a band at y 396
            // that is 352 px tall. On a non-working day, only today gets a tint.
            ctx.FillRectangle(CalendarPaint.OffHours, new Rect(x, 0, cw, Bounds.Height));
            if (m.WorkDays.Contains(day.DayOfWeek))
                ctx.FillRectangle(day == DateTime.Today ? CalendarPaint.TodayBack : CalendarPaint.Background,
                    new Rect(x, m.WorkStart * h, cw, (m.WorkEnd - m.WorkStart) * h));
            else if (day == DateTime.Today)
                ctx.FillRectangle(CalendarPaint.TodayBack, new Rect(x, 0, cw, Bounds.Height));

            // A timed range selection is drawn only in the column of its start date, and it is
            // always at least 2 px tall.
            if (m.Range is { } r && !r.AllDay && r.Start.Date == day)
            {
                var y = (r.Start - day).TotalHours * h;
                var y2 = (r.End - day).TotalHours * h;
                ctx.FillRectangle(CalendarPaint.Selection, new Rect(x + 1, y, cw - 2, Math.Max(2, y2 - y)));
            }
        }

        // Hour rows + quarter ticks.
        var slots = 60 / m.SlotMinutes;
        for (var hour = 0; hour < 24; hour++)
        {
            var y = hour * h;
            // The 0.5 offset places each 1 px line on pixel centres. Hour lines start at x 50 so
            // they reach into the gutter.
            ctx.DrawLine(new Pen(CalendarPaint.Line), new Point(50d, y + 0.5), new Point(Bounds.Width, y + 0.5));
            // With slots = 60 / SlotMinutes, a 15-minute slot gives 4 slots and so 3 light ticks
            // inside each hour.
            for (var q = 1; q < slots; q++)
                ctx.DrawLine(new Pen(CalendarPaint.LineLight), new Point(56d, y + q * m.SlotHeight + 0.5),
                    new Point(Bounds.Width, y + q * m.SlotHeight + 0.5));
            // Labels are centred on their hour line, so the midnight label would sit half above
            // the top edge. It is skipped.
            if (hour > 0)
            {
                var label = CalendarPaint.Text2(DateTime.Today.AddHours(hour).ToString("t", CultureInfo.CurrentCulture),
                    11d, CalendarPaint.Muted);
                ctx.DrawText(label, new Point(48d - label.Width, y - label.Height / 2));
            }
        }

        // Column dividers.
        for (var i = 0; i <= m.Days.Count; i++)
        {
            // The loop runs Days.Count + 1 times, so the right edge also gets a divider.
            var x = 56d + i * cw;
            ctx.DrawLine(new Pen(CalendarPaint.Line), new Point(x + 0.5, 0), new Point(x + 0.5, Bounds.Height));
        }

        // Occurrence blocks (overlap columns).
        for (var i = 0; i < m.Days.Count; i++)
        {
            var day = m.Days[i];
            var left = 56d + i * cw;
            // Overlapping blocks share the column minus 8 px. For example, cw 100 with 3 overlap
            // columns gives w ≈ 30.7, each block is w − 2 wide, and blocks are at least 10 px
            // tall.
            var inner = cw - 8;
            foreach (var seg in CalendarLayout.LayoutDay(day, m.Occurrences, m.SlotMinutes))
            {
                var top = (seg.Start - day).TotalHours * h;
                var bottom = (seg.End - day).TotalHours * h;
                var w = inner / seg.Columns;
                var rect = new Rect(left + 2 + seg.Column * w, top + 1, Math.Max(4, w - 2), Math.Max(10, bottom - top - 2));
                CalendarPaint.Block(ctx, rect, seg.Occurrence, m.ColorOf(seg.Occurrence), m.IsSelected(seg.Occurrence), true);
                _hits.Add((rect, seg.Occurrence, seg.End >= CalendarLayout.EffectiveEnd(seg.Occurrence)));
            }

            if (day == DateTime.Today)
            {
                // The now line is placed with the same hours × HourHeight mapping that positions
                // blocks.
                var y = (DateTime.Now - day).TotalHours * h;
                ctx.DrawLine(new Pen(CalendarPaint.NowLine, 2), new Point(left, y), new Point(left + cw, y));
                ctx.DrawEllipse(CalendarPaint.NowLine, null, new Point(left, y), 4, 4);
            }
        }

        // Drag ghost.
        if (_drag.Moving && _drag.Preview is { } preview && _drag.Occurrence is { } occ)
        {
            var color = m.ColorOf(occ);
            var label = $"{preview.Start:t} – {preview.End:t}";
            for (var i = 0; i < m.Days.Count; i++)
            {
                var day = m.Days[i];
                var next = day.AddDays(1);
                // The preview is cut to each visible day [day, next day) and skipped where it
                // doesn't overlap. For example, 22:00–02:00 gives two ghosts, and each shows the
                // full time label.
                var s = preview.Start > day ? preview.Start : day;
                var e = preview.End < next ? preview.End : next;
                if (e <= s) continue;
                var top = (s - day).TotalHours * h;
                // The ghost is at least 18 px tall so its label stays readable.
                var bottom = Math.Max((e - day).TotalHours * h, top + 18d);
                var rect = new Rect(56d + i * cw + 2, top + 1, Math.Max(4, cw - 12), bottom - top - 2);
                CalendarDrag.Ghost(ctx, rect, color);
                // The clip keeps the label inside the ghost. It is disposed at the end of each
                // loop pass.
                using var clip = ctx.PushClip(rect);
                ctx.DrawText(CalendarPaint.Text2(label, 12, CalendarPaint.Text, true, Math.Max(1, rect.Width - 6)),
                    new Point(rect.X + 4, rect.Y + 2));
            }
        }
    }

    // ----- Input -----

    /// <summary>Topmost block under the pointer (later-drawn block wins).</summary>
    private (Rect Rect, CalendarOccurrence Occ, bool Timed)? HitTest(Point p)
    {
        // The list is searched from the end because later blocks were drawn on top.
        for (var i = _hits.Count - 1; i >= 0; i--)
            if (_hits[i].Rect.Contains(p))
                return _hits[i];
        return null;
    }

    private static bool InResizeZone((Rect Rect, CalendarOccurrence _, bool Timed) hit, Point p)
    {
        // Only a block holding the occurrence's real end can be resized.
        return hit.Timed && p.Y >= hit.Rect.Bottom - ResizeZone;
    }

    /// <summary>The moment under <paramref name="p" /> — null off-range unless clamped.</summary>
    private DateTime? RawTimeAt(Point p, bool clamp)
    {
        var m = Model;
        if (m is not { Days.Count: > 0 }) return null;
        // Unless clamp is set, a point in the gutter or past the last column gives an index out of
        // range and so null. With clamp, the nearest day is used.
        var index = (int)Math.Floor((p.X - 56d) / ColumnWidth);
        if (clamp) index = Math.Clamp(index, 0, m.Days.Count - 1);
        if (index < 0 || index >= m.Days.Count) return null;
        // Y is clamped to the control and minutes are capped at 1439, so the result stays on the
        // same day. For example, y 500 with h 44 gives about 681.8 minutes, which is 11:21.
        var minutes = Math.Clamp(p.Y, 0, Bounds.Height - 1) / m.HourHeight * 60;
        return m.Days[index].AddMinutes(Math.Min(minutes, 1439));
    }

    private DateTime? TimeAt(Point p, bool clamp = false)
    {
        if (RawTimeAt(p, clamp) is not { } raw || Model is null) return null;
        // The raw moment is snapped by CalendarMoving.Floor using the slot size.
        return CalendarMoving.Floor(raw, Model.SlotMinutes);
    }

    /// <summary>Scrolls the enclosing viewport when the pointer nears its edge.</summary>
    private void AutoScroll(PointerEventArgs e)
    {
        // When the pointer is within 12 px of the viewport's top or bottom, each move scrolls by
        // one slot height. Scrolling up stops at offset 0.
        if (this.FindAncestorOfType<ScrollViewer>() is not { } scroll || Model is null) return;
        var p = e.GetPosition(scroll);
        var step = Model.SlotHeight;
        var offset = scroll.Offset;
        if (p.Y < 12)
            scroll.Offset = new Vector(offset.X, Math.Max(0, offset.Y - step));
        else if (p.Y > scroll.Bounds.Height - 12)
            scroll.Offset = new Vector(offset.X, offset.Y + step);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // The order of checks matters. Command-click toggles the item, a right-click on part of a
        // multi-selection keeps it, a double-click activates, and otherwise a left press starts a
        // move or resize.
        if (Model is not { } m) return;
        Focus();

        var p = e.GetPosition(this);
        var point = e.GetCurrentPoint(this);
        var hit = HitTest(p);
        if (hit is { } blk)
        {
            if (point.Properties.IsLeftButtonPressed && e.KeyModifiers.HasFlag(PlatformKeys.Command))
            {
                m.Toggle(blk.Occ); // additive selection
                return;
            }

            if (point.Properties.IsRightButtonPressed && m.IsSelected(blk.Occ) && m.SelectedOccurrences.Count > 1)
                return; // keep the multi-selection for the context menu

            m.Select(blk.Occ);
            if (e.ClickCount == 2)
            {
                m.Activate(blk.Occ);
                return;
            }

            // Clamping ensures a press on a block always yields a time to use as the drag anchor.
            if (point.Properties.IsLeftButtonPressed && TimeAt(p, clamp: true) is { } pressed)
            {
                _drag.StartItem(blk.Occ, p, pressed, InResizeZone(blk, p));
                // Capturing the pointer keeps move and release events coming even when the pointer
                // leaves the control.
                e.Pointer.Capture(this);
            }
        }
        else if (TimeAt(p) is { } t)
        {
            // A right click inside the selected range keeps it for the context menu.
            if (point.Properties.IsRightButtonPressed && m.Range is { AllDay: false } r && t >= r.Start && t < r.End) return;
            // A press on empty grid selects one slot. A double-click asks for a new item over that
            // slot.
            m.SelectRange(t, t.AddMinutes(m.SlotMinutes), false);
            if (e.ClickCount == 2)
            {
                m.RequestNew(t, t.AddMinutes(m.SlotMinutes), false);
                return;
            }

            if (point.Properties.IsLeftButtonPressed)
            {
                _drag.StartRange(p, t, t.AddMinutes(m.SlotMinutes));
                e.Pointer.Capture(this);
            }
        }
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (Model is not { } m) return;
        var p = e.GetPosition(this);

        switch (_drag.State)
        {
            case CalendarDrag.Kind.None:
            {
                var hit = HitTest(p);
                Cursor = hit is { } h && InResizeZone(h, p) ? CalendarDrag.SizeNs : null;
                // With no drag, the cursor shows the resize shape over a resize zone, and the
                // tooltip follows the block under the pointer.
                CalendarPaint.Tooltip(this, m, hit?.Occ, ref _tip);
                return;
            }
            case CalendarDrag.Kind.SelectRange:
                AutoScroll(e);
                if (TimeAt(p, clamp: true) is not { } t) return;
                // The pointer's time of day is moved onto the anchor's date, so the range stays on
                // one day. For example, with an anchor of 10:00–10:15, a pointer at 8:30 gives
                // 8:30–10:15 and a pointer at 11:00 gives 10:00–11:15.
                t = _drag.AnchorStart.Date.Add(t.TimeOfDay);
                var start = t < _drag.AnchorStart ? t : _drag.AnchorStart;
                var end = t.AddMinutes(m.SlotMinutes) > _drag.AnchorEnd ? t.AddMinutes(m.SlotMinutes) : _drag.AnchorEnd;
                // SelectRange is called only when start or end has actually changed.
                if (m.Range is not { } cur || cur.Start != start || cur.End != end)
                    m.SelectRange(start, end, false);
                return;
            default:
                // Work goes on only while _drag.Promote accepts the point. The tooltip is then
                // removed so it doesn't cover the ghost.
                if (!_drag.Promote(p) || _drag.Occurrence is not { } occ) return;
                ToolTip.SetTip(this, null);
                _tip = null;
                AutoScroll(e);
                // The unsnapped time is passed on, and CalendarMoving receives the slot size along
                // with it.
                if (RawTimeAt(p, clamp: true) is not { } raw) return;
                var mode = _drag.State;
                var dates = mode == CalendarDrag.Kind.Resize
                    ? CalendarMoving.Resize(occ, raw, m.SlotMinutes)
                    : CalendarMoving.MoveInGrid(occ, _drag.Pressed, raw, m.SlotMinutes);
                // The control redraws only when the previewed dates change.
                if (_drag.Preview != dates) { _drag.Preview = dates; InvalidateVisual(); }
                Cursor = mode == CalendarDrag.Kind.Resize ? CalendarDrag.SizeNs : CalendarDrag.SizeAll;
                return;
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // Finish gives the drop, if any. The drag state is settled, capture is released and the
        // ghost is cleared before the model is asked to apply the move.
        var drop = _drag.Finish();
        Cursor = null;
        e.Pointer.Capture(null);
        InvalidateVisual();
        if (drop is { } d)
            Model?.RequestMove(d.Occurrence, d.Start, d.End, d.Resized);
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        Cancel();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Escape is marked handled only while a drag is active. Otherwise it is left for other
        // handlers.
        if (e.Key == Key.Escape && _drag.State != CalendarDrag.Kind.None)
        {
            e.Handled = true;
            Cancel();
        }
    }

    /// <summary>
    /// Drops any drag and its preview without calling the model, so the occurrence keeps its dates.
    /// </summary>
    private void Cancel()
    {
        if (_drag.State == CalendarDrag.Kind.None) return;
        _drag.Reset();
        Cursor = null;
        InvalidateVisual();
    }
}
