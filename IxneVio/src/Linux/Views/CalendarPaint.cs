/*
 * Shared painting helpers for the calendar views. Brushes are looked up from AppTheme on every
 * access, so each repaint follows the current theme. Text2 builds trimmed FormattedText. Block
 * draws one occurrence as a rounded box whose fill, stripes, side bar, border and text colours
 * depend on its ShowAs status, response and selection, and Dot draws the compact form. Tooltip
 * changes a control's tip only when the occurrence under the pointer changes.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

internal static class CalendarPaint
{
    public static readonly Typeface Normal = new(FontFamily.Default);
    public static readonly Typeface Bold = new(FontFamily.Default, weight: FontWeight.SemiBold);

    // Theme tokens come from the active palette, so this reads live — a repaint after a theme
    // change picks up the new scheme.
    public static IBrush Line => AppTheme.Brush("Border");
    public static IBrush LineLight => AppTheme.Brush("LineLight");
    public static IBrush OffHours => AppTheme.Brush("Pane");
    public static IBrush TodayBack => AppTheme.Brush("TodayBack");
    public static IBrush Selection => AppTheme.Brush("Selection");
    public static IBrush Text => AppTheme.Brush("Text");
    public static IBrush Muted => AppTheme.Brush("TextMuted");
    public static IBrush Accent => AppTheme.Brush("Accent");
    public static IBrush OnAccent => AppTheme.Brush("OnAccent");
    public static IBrush Background => AppTheme.Brush("Background");
    public static IBrush NowLine => AppTheme.Brush("Danger");

    /// <summary>
    /// Without a maxHeight the text is held to one line; with one it wraps up to that height.
    /// Either way, overflow ends in a character ellipsis.
    /// </summary>
    public static FormattedText Text2(string text, double size, IBrush brush, bool bold = false,
        double maxWidth = 0, double maxHeight = 0)
    {
        var ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            bold ? Bold : Normal, size, brush) { Trimming = TextTrimming.CharacterEllipsis };
        if (maxHeight <= 0) ft.MaxLineCount = 1;
        if (maxWidth > 0) ft.MaxTextWidth = maxWidth;
        if (maxHeight > 0) ft.MaxTextHeight = maxHeight;
        return ft;
    }

    // Tentative blocks are white so busy blocks stand out from them; every
    // other status is shades of its own colour. In a dark theme the fill and the text swap the
    // palette's own two colours, which is how the contrast holds.
    public static void Block(DrawingContext ctx, Rect rect, CalendarOccurrence o, Color color,
        bool selected, bool timed)
    {
        if (rect.Width < 2 || rect.Height < 2) return;
        var e = o.Event;
        var dark = AppTheme.Current.IsDark;

        // Tentative gets the background.
        var fill = e.ShowAs == ShowAs.Tentative
            ? AppTheme.ColorOf("Background")
            : dark ? Colors2.Dark(color, 0.6) : Colors2.Light(color, 0.78);
        ctx.FillRectangle(new SolidColorBrush(fill), rect, 3);

        using (ctx.PushClip(new RoundedRect(rect, 3)))
        {
            if (e.ShowAs == ShowAs.Tentative)
            {
                // Perceived brightness uses the common 299/587/114 luma weights on a 0–255 scale.
                // Bright colours and selected blocks get a smaller Colors2.Light amount (0.2 or
                // 0.1 instead of 0.4).
                var bright = (color.R * 299 + color.G * 587 + color.B * 114) / 1000 > 170;
                var stripe = new Pen(new SolidColorBrush(Colors2.Light(color, selected ? 0.1 : bright ? 0.2 : 0.4)), 3);
                // Diagonal stripes every 8 px. Starting one block-height left of the box lets the
                // slanted lines reach the left corner, and the clip trims the ends.
                for (var x = rect.Left - rect.Height; x < rect.Right + 8; x += 8)
                    ctx.DrawLine(stripe, new Point(x, rect.Bottom + 1), new Point(x + rect.Height + 2, rect.Top - 1));
            }

            if (e.ShowAs != ShowAs.Tentative)
            {
                // A 4 px bar on the left edge. WorkingElsewhere uses its own fixed colour instead
                // of the event's.
                var wash = e.ShowAs == ShowAs.WorkingElsewhere ? Color.Parse("#8E5CC8") : color;
                ctx.FillRectangle(new SolidColorBrush(wash), new Rect(rect.X, rect.Y, 4, rect.Height));
            }
        }

        ctx.DrawRectangle(new Pen(new SolidColorBrush(selected ? Colors2.Dark(color, 0.35)
            : e.ShowAs == ShowAs.Tentative ? color : Colors2.Light(color, 0.45)), selected ? 2 : 1),
            rect.Deflate(0.5), 3);

        // Declined events draw their text in the muted brush whatever the event colour.
        IBrush ev = e.MyResponse == AttendeeResponse.Declined
            ? Muted
            : new SolidColorBrush(dark ? Colors2.Light(color, 0.75) : Colors2.Dark(color, 0.55));

        // The text area is inset 7 px from the left and 2 px from the top; if it is narrower than
        // 6 px, no text is drawn.
        var text = new Rect(rect.X + 7, rect.Y + 2, Math.Max(0, rect.Width - 10), Math.Max(0, rect.Height - 3));
        if (text.Width < 6) return;

        using (ctx.PushClip(text))
        {
            // Cancelled events get the L.T prefix ahead of the subject, and any markers follow
            // after two spaces.
            var line = (e.IsCancelled ? L.T("Abgesagt: ") : "") + CalendarEditing.SubjectOf(e);
            var marks = Markers(o);
            if (marks.Length > 0) line += "  " + marks;

            // Timed blocks let the title wrap and keep 15 px for the time line once the area is at
            // least 44 px tall. A 60 px area gives the title 45 px and a 30 px one gives 30 px,
            // never under 15. All-day blocks pass 0 and stay on one line.
            var title = Text2(line, 12, ev, true, text.Width, timed ? Math.Max(15, text.Height - (text.Height >= 44 ? 15 : 0)) : 0);
            ctx.DrawText(title, text.TopLeft);

            var y = text.Y + title.Height;
            // The time and location line appears only if at least 13 px remain under the title.
            if (timed && text.Bottom - y >= 13)
            {
                var sub = $"{o.LocalStart:t}–{o.LocalEnd:t}";
                if (e.Location.Length > 0) sub += "  " + e.Location;
                var body = Text2(sub, 11, ev, false, text.Width, text.Bottom - y);
                ctx.DrawText(body, new Point(text.X, y));
            }
        }
    }

    /// <summary>A small round dot; tentative is striped inside a ring.</summary>
    public static void Dot(DrawingContext ctx, Point center, double radius, Color color, bool tentative)
    {
        if (!tentative)
        {
            ctx.DrawEllipse(new SolidColorBrush(color), null, center, radius, radius);
            return;
        }

        var box = new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2);
        // Tentative dots are first filled with the background, so only the stripes and the ring
        // carry the colour.
        ctx.DrawEllipse(Background, null, center, radius, radius);
        using (ctx.PushClip(new RoundedRect(box, radius)))
        {
            var stripe = new Pen(new SolidColorBrush(Colors2.Light(color, 0.2)), 1.5);
            // Same diagonal pattern as a tentative block, at 3 px spacing to suit the small size.
            for (var x = box.Left - box.Height; x < box.Right; x += 3)
                ctx.DrawLine(stripe, new Point(x, box.Bottom), new Point(x + box.Height, box.Top));
        }

        ctx.DrawEllipse(null, new Pen(new SolidColorBrush(color), 1), center, radius, radius);
    }

    public static string Markers(CalendarOccurrence o)
    {
        // Only recurring occurrences get a marker, which Block appends after the subject.
        if (!o.IsRecurring) return string.Empty;
        return "↻";
    }

    /// <summary>One tooltip per hit, set only when the target changes.</summary>
    public static void Tooltip(Control control, CalendarModel model, CalendarOccurrence? hit,
        ref CalendarOccurrence? shown)
    {
        // Same treats two nulls as different, so the second check stops a repeated null from
        // resetting the tip on each call.
        if (CalendarModel.Same(hit, shown) || hit is null && shown is null) return;
        shown = hit;
        ToolTip.SetTip(control, hit is null ? null : model.Describe(hit));
    }
}
