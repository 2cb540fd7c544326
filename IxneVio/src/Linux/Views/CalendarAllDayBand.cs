/*
 * Draws the all-day strip of a calendar, with one column per day to the right of a 56-pixel label
 * gutter, and turns pointer and key input into model requests. Item positions come from
 * CalendarLayout.Band. Render paints the items and records each drawn rectangle in _hits, which
 * the pointer handlers then use to find what lies under the cursor. Pressing an item selects it
 * and may start a move, and pressing empty space selects a day range and may start a range drag.
 * _drag carries that state across moved events until release, capture loss or Escape ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed class CalendarAllDayBand : Control
{
    /// <summary>
    /// Rows past MaxRows are laid out but not drawn, so the strip never grows taller than 6 × 22 +
    /// 6 = 138 pixels.
    /// </summary>
    const double RowHeight = 22, MaxRows = 6;
    CalendarModel? _model;
    CalendarOccurrence? _tip;
    /// <summary>
    /// Rebuilt on every Render, so hit testing always matches the last painted frame.
    /// </summary>
    readonly List<(Rect Rect, CalendarOccurrence Occurrence)> _hits = [];
    readonly CalendarDrag _drag = new();

    public CalendarAllDayBand() => Focusable = true;

    public CalendarModel? Model
    {
        get => _model;
        set
        {
            _model = value;
            // A model change remeasures the strip, because its row count can change, and repaints
            // it.
            if (value != null)
                value.Changed += () =>
                {
                    InvalidateMeasure(); InvalidateVisual();
                };
            InvalidateMeasure();
        }
    }

    /// <summary>
    /// Recomputed on every access, so Measure and Render each run the layout afresh.
    /// </summary>
    List<CalendarBandItem> Items => Model == null ? new() : CalendarLayout.Band(Model.Days, Model.Occurrences, true);

    protected override Size MeasureOverride(Size availableSize)
    {
        // Row is zero-based, so the row count is the highest Row plus 1, and an empty list gives
        // 0. Math.Max keeps one row visible, so rows 0–2 give 3 × 22 + 6 = 72 pixels.
        var rows = Items.Select(i => i.Row + 1).DefaultIfEmpty(0).Max();
        return new Size(0, Math.Min(MaxRows, Math.Max(1, rows)) * RowHeight + 6);
    }

    /// <summary>
    /// For example, 7 days in a width of 756 give (756 − 56) / 7 = 100 pixels per column.
    /// </summary>
    double ColumnWidth => Model == null || Model.Days.Count == 0 ? 0 : (Bounds.Width - 56) / Model.Days.Count;

    public override void Render(DrawingContext ctx)
    {
        _hits.Clear();
        var m = Model;
        ctx.FillRectangle(CalendarPaint.Background, new Rect(Bounds.Size));
        if (m == null || m.Days.Count == 0) return;
        var col = ColumnWidth;
        var label = CalendarPaint.Text2(L.T("ganztägig"), 10, CalendarPaint.Muted, bold: false, maxWidth: 50);
        ctx.DrawText(label, new Point(4, 6));
        for (var i = 0; i < m.Days.Count; i++)
        {
            var x = 56 + i * col;
            if (m.Days[i] == DateTime.Today)
                ctx.FillRectangle(CalendarPaint.TodayBack, new Rect(x, 0, col, Bounds.Height));
            // Item3 marks an all-day range, and its end is exclusive, so days from Item1.Date up
            // to but not including Item2.Date are shaded.
            if (m.Range is { } range && range.Item3 && m.Days[i] >= range.Item1.Date && m.Days[i] < range.Item2.Date)
                ctx.FillRectangle(CalendarPaint.Selection, new Rect(x, 0, col, Bounds.Height));
            ctx.DrawLine(new Pen(CalendarPaint.Line), new Point(x, 0), new Point(x, Bounds.Height));
        }
        foreach (var item in Items.Where(i => i.Row < MaxRows))
        {
            // Example: First = 1, Last = 2, Row = 1 and col = 100 give x = 158, y = 25, width 196
            // and height 20.
            var rect = new Rect(56 + item.First * col + 2, 3 + item.Row * RowHeight, (item.Last - item.First + 1) * col - 4, RowHeight - 2);
            CalendarPaint.Block(ctx, rect, item.Occurrence, m.ColorOf(item.Occurrence), m.IsSelected(item.Occurrence), false);
            _hits.Add((rect, item.Occurrence));
        }
        ctx.DrawLine(new Pen(CalendarPaint.Line), new Point(0, Bounds.Height - 0.5), new Point(Bounds.Width, Bounds.Height - 0.5));

        if (_drag.Moving && _drag.Preview is { } span && _drag.Occurrence is { } occurrence)
        {
            // Finds the first and last shown day that the preview span overlaps, treating each day
            // as [day, day + 1). If no day overlaps, no ghost is drawn.
            var first = -1;
            var last = -1;
            for (var i = 0; i < m.Days.Count; i++)
                if (span.Start < m.Days[i].AddDays(1) && span.End > m.Days[i])
                {
                    if (first < 0) first = i;
                    last = i;
                }
            if (first >= 0)
                CalendarDrag.Ghost(ctx,
                    new Rect(56 + first * col + 2, 2, (last - first + 1) * col - 5, Math.Max(RowHeight, Bounds.Height - 5)),
                    m.ColorOf(occurrence));
        }
    }

    /// <summary>
    /// LastOrDefault picks the most recently drawn rectangle. With no hit, the default tuple yields
    /// a null occurrence.
    /// </summary>
    CalendarOccurrence? HitTest(Point p) => _hits.LastOrDefault(h => h.Rect.Contains(p)).Occurrence;

    DateTime? DayAt(Point p, bool clamp)
    {
        var m = Model;
        if (m == null || m.Days.Count == 0) return null;
        // Floor makes points in the gutter negative. Clamping pins drags to the first or last day,
        // while without it such points return null.
        var index = (int)Math.Floor((p.X - 56) / ColumnWidth);
        if (clamp) index = Math.Clamp(index, 0, m.Days.Count - 1);
        return index >= 0 && index < m.Days.Count ? m.Days[index] : null;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var m = Model;
        if (m == null || m.Days.Count == 0) return;
        Focus();
        var p = e.GetPosition(this);
        var point = e.GetCurrentPoint(this).Properties;
        var hit = HitTest(p);
        if (hit != null)
        {
            // A left click with the Command modifier toggles the item in the selection and starts
            // no drag.
            if (point.IsLeftButtonPressed
                && e.KeyModifiers.HasFlag(PlatformKeys.Command))
            {
                m.Toggle(hit);
                return;
            }
            // A right click on an item that is already part of a multi-selection leaves the
            // selection unchanged.
            if (point.IsRightButtonPressed
                && m.IsSelected(hit)
                && m.SelectedOccurrences.Count > 1)
                return;

            m.Select(hit);
            if (e.ClickCount == 2) m.Activate(hit);
            else if (point.IsLeftButtonPressed && DayAt(p, true) is { } pressedDay)
            {
                // The pressed day is stored so that MoveDays can shift the item by the offset to
                // the target day. Capture keeps move events coming when the pointer leaves the
                // strip.
                _drag.StartItem(hit, p, pressedDay, false);
                e.Pointer.Capture(this);
            }
            return;
        }

        if (DayAt(p, false) is not { } day) return;
        // A right click inside the current all-day range keeps that range.
        if (point.IsRightButtonPressed
            && m.Range is { Item3: true } selectedRange
            && day >= selectedRange.Item1.Date && day < selectedRange.Item2.Date)
            return;

        m.SelectRange(day, day.AddDays(1), true);
        if (e.ClickCount == 2) m.RequestNew(day, day.AddDays(1), true);
        else if (point.IsLeftButtonPressed)
        {
            _drag.StartRange(p, day, day.AddDays(1));
            e.Pointer.Capture(this);
        }
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var m = Model;
        if (m == null) return;
        var p = e.GetPosition(this);

        switch (_drag.State)
        {
        case CalendarDrag.Kind.SelectRange:
            if (DayAt(p, true) is { } day)
            {
                // The model is updated only when the target range differs from the current one.
                var target = _drag.DayRange(day);
                if (m.Range is not { } current ||
                    current.Item1 != target.Start || current.Item2 != target.End)
                    m.SelectRange(target.Start, target.End, true);
            }
            break;

        case CalendarDrag.Kind.PendingMove or CalendarDrag.Kind.Move:
            // No move happens until _drag.Promote accepts the position and a day lies under the
            // pointer.
            if (!_drag.Promote(p) || _drag.Occurrence is not { } moving ||
                DayAt(p, true) is not { } targetDay)
                break;

            // The hover tooltip is cleared while moving.
            ToolTip.SetTip(this, null);
            _tip = null;
            var span = CalendarMoving.MoveDays(moving, _drag.Pressed, targetDay);
            // Repaints only when the preview span actually changes.
            if (_drag.Preview is not { } old
                || old.Start != span.Start
                || old.End != span.End)
            {
                _drag.Preview = span;
                InvalidateVisual();
            }
            Cursor = CalendarDrag.SizeAll;
            break;

        default:
            // When no drag is active, the tooltip follows the hovered item.
            CalendarPaint.Tooltip(this, m, HitTest(p), ref _tip);
            break;
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // Cursor, capture and repaint are reset on every release. A model move is requested only
        // when Finish returns a drop.
        var finish = _drag.Finish();
        Cursor = null;
        e.Pointer.Capture(null);
        InvalidateVisual();
        if (finish is { } drop)
            Model?.RequestMove(drop.Occurrence, drop.Start, drop.End, drop.Resized);
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Losing capture abandons the drag without requesting a move.
        Cancel();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Escape is marked handled only while a drag is active, so otherwise it passes on.
        if (e.Key == Key.Escape && _drag.State != CalendarDrag.Kind.None)
        {
            e.Handled = true;
            Cancel();
        }
    }

    void Cancel()
    {
        // Does nothing when idle, which avoids a needless repaint.
        if (_drag.State == CalendarDrag.Kind.None) return;

        _drag.Reset();
        Cursor = null;
        InvalidateVisual();
    }
}
