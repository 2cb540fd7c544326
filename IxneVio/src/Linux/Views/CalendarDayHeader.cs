/*
 * Draws the strip of day headings above the calendar grid and turns a left click on a heading into
 * a day request. The model's Days are split into equal columns to the right of
 * CalendarModel.Gutter, and Render and OnPointerPressed use the same width formula, so a click
 * maps to the column it was drawn in. Setting Model hooks its Changed event, so model changes
 * repaint the strip.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed class CalendarDayHeader : Control
{
    private CalendarModel? _model;

    public CalendarModel? Model
    {
        get => _model;
        // Subscribes before repainting, so later changes to the new model also trigger
        // InvalidateVisual.
        set { _model = value; if (value is not null) value.Changed += InvalidateVisual; InvalidateVisual(); }
    }

    /// <summary>
    /// Asks for no width of its own and a fixed 46 px height, leaving the width to the parent.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new(0, 46);

    public override void Render(DrawingContext ctx)
    {
        var model = Model;
        ctx.FillRectangle(CalendarPaint.Background, new Rect(Bounds.Size));
        if (model is not { Days.Count: > 0 }) return;

        const double gutter = CalendarModel.Gutter;
        // Example: Bounds 756 wide with 7 days gives (756 − 56) / 7 = 100 px per column, so day 2
        // starts at x = 256.
        var width = (Bounds.Width - gutter) / model.Days.Count;

        for (var i = 0; i < model.Days.Count; i++)
        {
            var day = model.Days[i];
            var x = gutter + i * width;
            // The equality check with DateTime.Today only matches when Days hold midnight values.
            var today = day == DateTime.Today;

            if (today) ctx.FillRectangle(CalendarPaint.TodayBack, new Rect(x, 0, width, Bounds.Height));
            ctx.DrawLine(new Pen(CalendarPaint.Line), new Point(x, 8), new Point(x, Bounds.Height));

            var name = CalendarPaint.Text2(day.ToString("ddd", CultureInfo.CurrentCulture).ToUpper(CultureInfo.CurrentCulture),
                11, CalendarPaint.Muted, maxWidth: width - 12);
            ctx.DrawText(name, new Point(x + 8, 4));

            var number = CalendarPaint.Text2(day.Day.ToString(CultureInfo.CurrentCulture),
                18, today ? CalendarPaint.OnAccent : CalendarPaint.Text, today);
            // The day number is centred 21 px into the column, which is also the centre of the 15
            // px accent circle drawn for today.
            var cx = x + 8 + 13;
            if (today) ctx.DrawEllipse(CalendarPaint.Accent, null, new Point(cx, 19 + number.Height / 2), 15, 15);
            ctx.DrawText(number, new Point(cx - number.Width / 2, 19));
        }

        ctx.DrawLine(new Pen(CalendarPaint.Line), new Point(0, Bounds.Height - 0.5), new Point(Bounds.Width, Bounds.Height - 0.5));
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var model = Model;
        // A single-day view has no other day to switch to, so clicks are ignored there, as are
        // clicks without the left button.
        if (model is not { Days.Count: > 1 } || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;

        var x = e.GetPosition(this).X;
        if (x < CalendarModel.Gutter) return;
        var width = (Bounds.Width - CalendarModel.Gutter) / model.Days.Count;
        // Example: a click at x = 290 with 100 px columns gives (290 − 56) / 100 = 2.34, so index
        // 2. The clamp stops a click on the far right edge from indexing past the last day.
        var index = Math.Clamp((int)((x - CalendarModel.Gutter) / width), 0, model.Days.Count - 1);

        e.Handled = true;
        model.RequestDay(model.Days[index]);
    }
}
