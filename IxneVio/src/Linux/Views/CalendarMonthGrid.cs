/*
 * A custom-drawn month view that paints six weeks of seven cells from the model's 42 days, with
 * each week's events laid out in rows of bars or dotted lines. Render rebuilds two lists of
 * rectangles, one for drawn events and one for "+n more" labels, and the pointer handlers hit-test
 * against whatever the last render produced. Pressing starts either a day-range selection or an
 * event move in a CalendarDrag. Moving updates the selection or a ghost preview. Releasing sends
 * the move to the model, while Escape or loss of capture drops it. Any Changed event from the
 * model triggers a redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Der Monat: sechs Wochen zu je sieben Tagen, die Termine als Balken und Zeilen je Woche</summary>
public sealed class CalendarMonthGrid : Control
{
    private CalendarModel? _model;
    /// <summary>
    /// The occurrence whose tooltip is currently shown, updated by reference in
    /// CalendarPaint.Tooltip and cleared once a move drag starts.
    /// </summary>
    private CalendarOccurrence? _tip;
    /// <summary>
    /// Height of the weekday-name strip above the grid, subtracted before dividing the rest into
    /// six rows.
    /// </summary>
    private const double HeaderHeight = 26;
    /// <summary>
    /// Vertical space reserved for the day number at the top of each cell before the first event
    /// row.
    /// </summary>
    private const double DayLabel = 22;
    /// <summary>
    /// Pitch of one event row. Each bar is 17 high, leaving a 2-unit gap.
    /// </summary>
    private const double RowHeight = 19;
    /// <summary>
    /// Rebuilt on every render, in drawing order, so it only covers events actually drawn in the
    /// last frame.
    /// </summary>
    private readonly List<(Rect Place, CalendarOccurrence Occurrence)> _hits = [];
    private readonly List<(Rect Place, DateTime Day)> _more = [];
    private readonly CalendarDrag _drag = new();

    public CalendarMonthGrid()
    {
        Focusable = true;
    }

    public CalendarModel? Model
    {
        get => _model;
        // The setter subscribes the new model's Changed event to a redraw and redraws once
        // immediately.
        set
        {
            _model = value;
            if (value is not null) value.Changed += InvalidateVisual;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Maps a row-major index from 0 to 41 to its cell. For example, with bounds of 700 by 626,
    /// each cell is 100 by 100, and index 9 gives column 2, row 1, the rectangle at (200, 126).
    /// </summary>
    private Rect Cell(int index)
    {
        double columnWidth = Bounds.Width / 7;
        double rowHeight = (Bounds.Height - HeaderHeight) / 6;
        return new Rect(
            (index % 7) * columnWidth,
            HeaderHeight + (index / 7) * rowHeight,
            columnWidth,
            rowHeight);
    }

    public override void Render(DrawingContext ctx)
    {
        _hits.Clear();
        _more.Clear();
        var model = Model;
        ctx.FillRectangle(CalendarPaint.Background, new Rect(Bounds.Size));
        // With fewer than 42 days only the background is painted. The pointer handlers apply the
        // same check, so _hits and _more stay empty.
        if (model is null || model.Days.Count < 42) return;
        double columnWidth = Bounds.Width / 7;
        double rowHeight = (Bounds.Height - HeaderHeight) / 6;
        // Weekday names come from the first seven days, so the header follows whichever weekday
        // the model's days start on.
        for (int w = 0; w < 7; w++)
        {
            var name = CalendarPaint.Text2(
                model.Days[w].ToString("dddd", System.Globalization.CultureInfo.CurrentCulture),
                12,
                CalendarPaint.Muted,
                false,
                columnWidth - 10,
                0);
            ctx.DrawText(name, new Point(w * columnWidth + 8, 5));
        }
        ctx.DrawLine(new Pen(CalendarPaint.Line, 1), new Point(0, HeaderHeight - 0.5), new Point(Bounds.Width, HeaderHeight - 0.5));
        // The number of event rows that fit below the day label. For example, a row height of 100
        // gives (100 − 22 − 2) / 19, which is 4 rows. Math.Max keeps it at 0 when cells are tiny.
        int maxRows = Math.Max(0, (int)((rowHeight - DayLabel - 2) / RowHeight));
        for (int row = 0; row < 6; row++)
        {
            var days = model.Days.Skip(row * 7).Take(7).ToList();
            double top = HeaderHeight + row * rowHeight;
            for (int col = 0; col < 7; col++)
            {
                var day = days[col];
                var cell = new Rect(col * columnWidth, top, columnWidth, rowHeight);
                if (day.Month != model.Date.Month) ctx.FillRectangle(CalendarPaint.OffHours, cell);
                if (day == DateTime.Today) ctx.FillRectangle(CalendarPaint.TodayBack, cell);
                var selection = model.Range;
                // An all-day range shades from its start date up to, but not including, its end
                // date. A timed range shades only its start day.
                if (selection is not null && day >= selection.Value.Start.Date
                    && day < (selection.Value.AllDay ? selection.Value.End.Date : selection.Value.Start.Date.AddDays(1)))
                {
                    ctx.FillRectangle(CalendarPaint.Selection, cell);
                }
                ctx.DrawRectangle(new Pen(CalendarPaint.Line, 1), cell);
                // The first day of a month shows the localized "d. MMM" form instead of a bare
                // number. Today's number is bold, drawn on an accent pill that is filled first so
                // the text stays on top.
                var number = CalendarPaint.Text2(day.Day == 1 ? day.ToString(L.T("d. MMM"), System.Globalization.CultureInfo.CurrentCulture) : day.Day.ToString(System.Globalization.CultureInfo.CurrentCulture), 12, day == DateTime.Today ? CalendarPaint.OnAccent : day.Month == model.Date.Month ? CalendarPaint.Text : CalendarPaint.Muted, day == DateTime.Today);
                if (day == DateTime.Today) ctx.FillRectangle(CalendarPaint.Accent, new Rect(cell.X + 4, top + 3, number.Width + 8, 17), 8);
                ctx.DrawText(number, new Point(cell.X + 8, top + 3));
            }
            var band = CalendarLayout.Band(days, model.Occurrences, false);
            var more = new int[7];
            foreach (var item in band)
            {
                // Items past the last visible row are counted into the "+n" totals of every column
                // they span. An item in the last visible row is counted instead of drawn when a
                // hidden item overlaps its columns. For example, with 4 rows, a row-3 item over
                // columns 1 to 2 is hidden when a row-4 item covers column 2.
                if (item.Row >= maxRows || (item.Row == maxRows - 1 && band.Any(o => o.Row >= maxRows && o.First <= item.Last && o.Last >= item.First)))
                {
                    for (int c = item.First; c <= item.Last; c++) more[c]++;
                    continue;
                }
                double y = top + DayLabel + item.Row * RowHeight;
                var o = item.Occurrence;
                var color = model.ColorOf(o);
                var selected = model.IsSelected(o);
                Rect place;
                // Band items and items spanning several columns are drawn as bars across those
                // columns. A single-day item gets a dot plus its local start time and subject,
                // clipped to its slot.
                if (CalendarLayout.IsBandItem(o) || item.Last > item.First)
                {
                    place = new Rect(item.First * columnWidth + 3, y, (item.Last - item.First + 1) * columnWidth - 6, 17);
                    CalendarPaint.Block(ctx, place, o, color, selected, false);
                }
                else
                {
                    place = new Rect(item.First * columnWidth + 3, y, columnWidth - 6, 17);
                    if (selected) ctx.FillRectangle(CalendarPaint.Selection, place, 3);
                    CalendarPaint.Dot(ctx, new Point(place.X + 6, place.Y + place.Height / 2), 4, color, o.Event.ShowAs == ShowAs.Tentative);
                    using (ctx.PushClip(place))
                    {
                        var label = CalendarPaint.Text2($"{o.LocalStart:t} {CalendarEditing.SubjectOf(o.Event)}", 12, CalendarPaint.Text, false, place.Width - 14, 0);
                        ctx.DrawText(label, new Point(place.X + 13, place.Y + (place.Height - label.Height) / 2));
                    }
                }
                // Only drawn items are recorded, so items that went into the "+n" totals cannot be
                // clicked directly.
                _hits.Add((place, o));
            }
            for (int col = 0; col < 7; col++)
            {
                if (more[col] == 0) continue;
                var label = CalendarPaint.Text2(L.T("+{0} weitere", more[col]), 11, CalendarPaint.Accent, true);
                // The "+n more" label is right-aligned in the cell's top strip beside the day
                // number, and its rectangle is stored with the cell's day for clicks.
                var place = new Rect(col * columnWidth + columnWidth - label.Width - 8, top + 4, label.Width + 4, label.Height);
                ctx.DrawText(label, place.TopLeft);
                _more.Add((place, days[col]));
            }
        }
        // While a move is in progress, every cell whose day overlaps the preview gets a ghost. A
        // day is skipped when the preview starts on a later day, or ends at or before the day's
        // start without starting on it, so a zero-length preview still marks its start day.
        if (_drag.Moving && _drag.Preview is { } preview && _drag.Occurrence is { } dragged)
        {
            var color = model.ColorOf(dragged);
            for (int i = 0; i < model.Days.Count; i++)
            {
                var dayStart = model.Days[i];
                if (preview.Start >= dayStart.AddDays(1) || (preview.End <= dayStart && preview.Start.Date != dayStart)) continue;
                CalendarDrag.Ghost(ctx, Cell(i).Deflate(2), color);
            }
        }
    }

    /// <summary>
    /// LastOrDefault gives the item drawn last when rectangles overlap. With no match, the default
    /// tuple yields a null occurrence.
    /// </summary>
    private CalendarOccurrence? HitTest(Point p) => _hits.LastOrDefault(h => h.Place.Contains(p)).Occurrence;

    private DateTime DayAt(Point p)
    {
        var model = Model!;
        double columnWidth = Bounds.Width / 7;
        double rowHeight = (Bounds.Height - HeaderHeight) / 6;
        // Clamping maps points in the header or beyond the edges, which captured pointer moves can
        // produce, to the nearest edge cell.
        int row = Math.Clamp((int)Math.Floor((p.Y - HeaderHeight) / rowHeight), 0, 5);
        int col = Math.Clamp((int)Math.Floor(p.X / columnWidth), 0, 6);
        return model.Days[row * 7 + col];
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var model = Model;
        if (model is null || model.Days.Count < 42) return;
        Focus();
        var p = e.GetPosition(this);
        var properties = e.GetCurrentPoint(this).Properties;
        var more = _more.FirstOrDefault(m => m.Place.Contains(p));
        // A miss returns the default tuple, whose Day is the default DateTime, so that comparison
        // tells whether a "+n" label was hit.
        if (more.Day != default && properties.IsLeftButtonPressed)
        {
            model.RequestDay(more.Day);
            return;
        }
        var hit = HitTest(p);
        if (hit is not null)
        {
            // Command with a left click toggles the item in the selection. A right click on one of
            // several selected items keeps the multi-selection, and any other press selects only
            // the hit item.
            bool command = e.KeyModifiers.HasFlag(PlatformKeys.Command);
            if (properties.IsLeftButtonPressed && command) model.Toggle(hit);
            else if (!(properties.IsRightButtonPressed && model.IsSelected(hit) && model.SelectedOccurrences.Count > 1)) model.Select(hit);
            // A double click activates the item instead of starting a drag. A left press records
            // the pressed day as the origin for day shifts and captures the pointer so the release
            // arrives even outside the control.
            if (e.ClickCount == 2) model.Activate(hit);
            else if (properties.IsLeftButtonPressed)
            {
                _drag.StartItem(hit, p, DayAt(p), resize: false);
                e.Pointer.Capture(this);
            }
            return;
        }
        // Presses in the weekday header do nothing.
        if (p.Y < HeaderHeight) return;
        var day = DayAt(p);
        // A right click inside the current all-day range keeps that range. Otherwise the clicked
        // day becomes a one-day all-day range, and a double click asks the model for a new event
        // on it.
        if (properties.IsRightButtonPressed && model.Range is { AllDay: true } inside && day >= inside.Start.Date && day < inside.End.Date) return;
        model.SelectRange(day, day.AddDays(1), allDay: true);
        if (e.ClickCount == 2) model.RequestNew(day, day.AddDays(1), allDay: true);
        else if (properties.IsLeftButtonPressed)
        {
            _drag.StartRange(p, day, day.AddDays(1));
            e.Pointer.Capture(this);
        }
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var model = Model;
        if (model is null || model.Days.Count < 42) return;
        var p = e.GetPosition(this);
        switch (_drag.State)
        {
            case CalendarDrag.Kind.SelectRange:
                var selection = _drag.DayRange(DayAt(p));
                var current = model.Range;
                // SelectRange is only called when start or end actually differ, so staying on the
                // same day does not notify the model again.
                if (current?.Start != selection.Start || current?.End != selection.End) model.SelectRange(selection.Start, selection.End, allDay: true);
                return;
            case CalendarDrag.Kind.PendingMove:
            case CalendarDrag.Kind.Move:
                // Nothing is previewed until Promote reports a real move. From then on, the
                // preview is the occurrence shifted by the days between the pressed day and the
                // day under the pointer, with a redraw only when it changes.
                if (!_drag.Promote(p) || _drag.Occurrence is not { } dragged) return;
                ToolTip.SetTip(this, null);
                _tip = null;
                var next = CalendarMoving.MoveDays(dragged, _drag.Pressed, DayAt(p));
                if (_drag.Preview != next) { _drag.Preview = next; InvalidateVisual(); }
                Cursor = CalendarDrag.SizeAll;
                return;
        }
        // Without a drag, hovering shows the tooltip for the item under the pointer.
        CalendarPaint.Tooltip(this, model, HitTest(p), ref _tip);
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // Cursor, capture and drawing are reset on every release, and only a non-null result from
        // Finish is passed to the model.
        var move = _drag.Finish();
        Cursor = null;
        e.Pointer.Capture(null);
        InvalidateVisual();
        if (move is not null) Model?.RequestMove(move.Value.Occurrence, move.Value.Start, move.Value.End, move.Value.Resized);
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Losing capture drops the drag without sending a move.
        Cancel();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Escape is only consumed while a drag is in progress, so it still reaches other handlers
        // otherwise.
        if (e.Key != Key.Escape || _drag.State == CalendarDrag.Kind.None) return;
        e.Handled = true;
        Cancel();
    }

    private void Cancel()
    {
        if (_drag.State == CalendarDrag.Kind.None) return;
        _drag.Reset();
        Cursor = null;
        InvalidateVisual();
    }
}
