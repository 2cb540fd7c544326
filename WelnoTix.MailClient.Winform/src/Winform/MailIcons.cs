/*
 * Renders each MailIcon value as vector art with GDI+, in one colour, inside a rectangle the
 * caller supplies. Draw is the only public entry point. It centres a square glyph box in the
 * bounds, turns on antialiasing, and builds one rounded pen and one solid brush sized from that
 * box. A switch then passes them to the private routine for the icon. Most routines place their
 * strokes as fractions of an Inset square, so every icon scales with the box. Text-based glyphs
 * change the text rendering hint of the shared Graphics, and Draw puts that hint and the smoothing
 * mode back once the routine returns.
 */
using System.Drawing;

namespace WelnoTix.MailClient.Winform;

/// <summary>
/// The glyph set the ribbon draws. Icons are vector art drawn with GDI+ in a single glyph colour,
/// so the whole bar reads as one set.
/// </summary>
public static class MailIcons
{
    /// <summary>
    /// Draw one icon into <paramref name="bounds"/>, using <paramref name="color"/> for the lines
    /// and fills. Does nothing for <see cref="MailIcon.None"/> or an empty rectangle.
    /// </summary>
    public static void Draw(Graphics g, MailIcon icon, Rectangle bounds, Color color)
    {
        // This early exit comes before any state is changed or any GDI+ object is made, so nothing
        // needs restoring or disposing. A zero or negative width or height draws nothing, as does
        // MailIcon.None.
        if (icon == MailIcon.None || bounds.Width <= 0 || bounds.Height <= 0)
        {
            return;
        }

        // Both settings are saved because the routines change this shared Graphics. Smoothing is
        // set just below, and DrawLetter and DrawWordCount set the text hint. Restoring them at
        // the end keeps the caller's later drawing unaffected.
        var snap = g.SmoothingMode;
        var text = g.TextRenderingHint;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

        // Square off the largest glyph that fits; every icon is drawn inside the same box.
        var edge = Math.Min(bounds.Width, bounds.Height);
        // The largest square that fits is centred on the longer axis. For example, bounds (10, 5,
        // 40, 24) give edge 24, and the glyph box becomes (18, 5, 24, 24).
        var glyph = new Rectangle(bounds.X + (bounds.Width - edge) / 2, bounds.Y + (bounds.Height - edge) / 2, edge, edge);

        // The stroke width scales with the box. Edge 24 gives 24 / 12 = 2 px, while edge 12 gives
        // 1.0, which is raised to the 1.2 floor so small icons keep a visible line. Round caps and
        // joins soften line ends and corners; DrawKeyboard relies on the round caps to turn very
        // short strokes into dots.
        using var pen = new Pen(color, Math.Max(1.2f, edge / 12f))
        {
            StartCap = System.Drawing.Drawing2D.LineCap.Round,
            EndCap = System.Drawing.Drawing2D.LineCap.Round,
            LineJoin = System.Drawing.Drawing2D.LineJoin.Round,
        };
        // This single brush serves every fill and every text glyph, so fills and strokes always
        // share one colour. The pen and brush are disposed when Draw returns, so routines must not
        // keep them.
        using var brush = new SolidBrush(color);

        // Some values share a routine. File draws the Template page, Reply draws the same arrow as
        // Undo, and PlainText draws the AlignLeft lines. A value with no case here draws nothing
        // but still gets the saved settings restored.
        switch (icon)
        {
            case MailIcon.Send:
                DrawSend(g, glyph, pen, brush);
                break;
            case MailIcon.Attach:
                DrawAttach(g, glyph, pen);
                break;
            case MailIcon.Image:
                DrawImage(g, glyph, pen, brush);
                break;
            case MailIcon.Template:
                DrawTemplate(g, glyph, pen);
                break;
            case MailIcon.Signature:
                DrawSignature(g, glyph, pen);
                break;
            case MailIcon.Flag:
                DrawFlag(g, glyph, pen, brush);
                break;
            case MailIcon.Settings:
                DrawSettings(g, glyph, pen);
                break;
            case MailIcon.Save:
                DrawSave(g, glyph, pen);
                break;
            case MailIcon.Discard:
                DrawDiscard(g, glyph, pen);
                break;
            case MailIcon.Person:
                DrawPerson(g, glyph, pen);
                break;
            case MailIcon.Code:
                DrawCode(g, glyph, pen);
                break;
            case MailIcon.Bold:
                // Letter glyphs differ only in their text and FontStyle. Italic, underline and
                // strikeout are all combined with Bold so their strokes match the weight of the
                // vector icons.
                DrawLetter(g, glyph, "B", FontStyle.Bold, brush);
                break;
            case MailIcon.Italic:
                DrawLetter(g, glyph, "I", FontStyle.Bold | FontStyle.Italic, brush);
                break;
            case MailIcon.Underline:
                DrawLetter(g, glyph, "U", FontStyle.Bold | FontStyle.Underline, brush);
                break;
            case MailIcon.Strikethrough:
                DrawLetter(g, glyph, "S", FontStyle.Bold | FontStyle.Strikeout, brush);
                break;
            case MailIcon.TextColor:
                DrawTextColor(g, glyph, brush, pen);
                break;
            case MailIcon.Highlight:
                DrawHighlight(g, glyph, brush, pen);
                break;
            case MailIcon.BulletList:
                // Bullet and numbered lists share one layout and differ only in the marker drawn
                // on each row.
                DrawList(g, glyph, pen, brush, numbered: false);
                break;
            case MailIcon.NumberList:
                DrawList(g, glyph, pen, brush, numbered: true);
                break;
            case MailIcon.IndentMore:
                DrawIndent(g, glyph, pen, brush, more: true);
                break;
            case MailIcon.IndentLess:
                DrawIndent(g, glyph, pen, brush, more: false);
                break;
            case MailIcon.AlignLeft:
                // The integer mode selects the alignment in DrawAlign: 0 is left, 1 is centre, 2
                // is right and 3 is justify.
                DrawAlign(g, glyph, pen, 0);
                break;
            case MailIcon.AlignCenter:
                DrawAlign(g, glyph, pen, 1);
                break;
            case MailIcon.AlignRight:
                DrawAlign(g, glyph, pen, 2);
                break;
            case MailIcon.AlignJustify:
                DrawAlign(g, glyph, pen, 3);
                break;
            case MailIcon.Link:
                // Link and Unlink share the two loops; the crossed flag swaps the joining bar for
                // a diagonal slash.
                DrawLink(g, glyph, pen, crossed: false);
                break;
            case MailIcon.Unlink:
                DrawLink(g, glyph, pen, crossed: true);
                break;
            case MailIcon.HorizontalRule:
                DrawRule(g, glyph, pen);
                break;
            case MailIcon.Quote:
                DrawQuote(g, glyph, brush);
                break;
            case MailIcon.ClearFormat:
                DrawClearFormat(g, glyph, pen, brush);
                break;
            case MailIcon.Undo:
                DrawArrow(g, glyph, pen, forward: false);
                break;
            case MailIcon.Redo:
                DrawArrow(g, glyph, pen, forward: true);
                break;
            case MailIcon.Remove:
                DrawRemove(g, glyph, pen);
                break;
            case MailIcon.ChevronDown:
                DrawChevron(g, glyph, pen);
                break;
            case MailIcon.File:
                DrawTemplate(g, glyph, pen);
                break;
            case MailIcon.Paste:
                DrawPaste(g, glyph, pen, brush);
                break;
            case MailIcon.Cut:
                DrawCut(g, glyph, pen);
                break;
            case MailIcon.Copy:
                DrawCopy(g, glyph, pen);
                break;
            case MailIcon.AddressBook:
                DrawAddressBook(g, glyph, pen, brush);
                break;
            case MailIcon.CheckNames:
                DrawCheckNames(g, glyph, pen);
                break;
            case MailIcon.Important:
                DrawImportant(g, glyph, pen, brush);
                break;
            case MailIcon.LowImportance:
                DrawLowImportance(g, glyph, pen);
                break;
            case MailIcon.ChevronUp:
                DrawChevronUp(g, glyph, pen);
                break;
            case MailIcon.ReadReceipt:
                // Read receipt shows the flap opened and no check. Delivery receipt shows the
                // closed envelope with a check mark.
                DrawEnvelope(g, glyph, pen, open: true, check: false);
                break;
            case MailIcon.DeliveryReceipt:
                DrawEnvelope(g, glyph, pen, open: false, check: true);
                break;
            case MailIcon.Reply:
                DrawArrow(g, glyph, pen, forward: false);
                break;
            case MailIcon.RichText:
                DrawLetter(g, glyph, "Aa", FontStyle.Regular, brush);
                break;
            case MailIcon.PlainText:
                DrawAlign(g, glyph, pen, 0);
                break;
            case MailIcon.Microphone:
                DrawMicrophone(g, glyph, pen);
                break;
            case MailIcon.QuickParts:
                DrawQuickParts(g, glyph, pen, brush);
                break;
            case MailIcon.Table:
                DrawTable(g, glyph, pen);
                break;
            case MailIcon.DateTime:
                DrawClock(g, glyph, pen);
                break;
            case MailIcon.Symbol:
                DrawLetter(g, glyph, "Ω", FontStyle.Regular, brush);
                break;
            case MailIcon.Search:
                DrawSearch(g, glyph, pen);
                break;
            case MailIcon.Replace:
                DrawReplace(g, glyph, pen);
                break;
            case MailIcon.Help:
                DrawHelp(g, glyph, pen, brush);
                break;
            case MailIcon.Spelling:
                DrawSpelling(g, glyph, pen, brush);
                break;
            case MailIcon.WordCount:
                DrawWordCount(g, glyph, brush);
                break;
            case MailIcon.Heading:
                DrawLetter(g, glyph, "H", FontStyle.Bold, brush);
                break;
            case MailIcon.Print:
                DrawPrint(g, glyph, pen);
                break;
            case MailIcon.Keyboard:
                DrawKeyboard(g, glyph, pen);
                break;
            case MailIcon.Paragraph:
                DrawLetter(g, glyph, "¶", FontStyle.Regular, brush);
                break;
            case MailIcon.SelectAll:
                DrawSelectAll(g, glyph, pen);
                break;
            case MailIcon.FormatPainter:
                DrawFormatPainter(g, glyph, pen, brush);
                break;
            case MailIcon.Calendar:
                DrawCalendar(g, glyph, pen);
                break;
            case MailIcon.LineSpacing:
                DrawLineSpacing(g, glyph, pen, brush);
                break;
            case MailIcon.Shapes:
                DrawShapes(g, glyph, pen);
                break;
            case MailIcon.Pictogram:
                DrawPictogram(g, glyph, pen, brush);
                break;
            case MailIcon.Screenshot:
                DrawScreenshot(g, glyph, pen);
                break;
            case MailIcon.Bookmark:
                DrawBookmark(g, glyph, pen);
                break;
            case MailIcon.TextBox:
                DrawTextBox(g, glyph, pen);
                break;
            case MailIcon.DropCap:
                DrawDropCap(g, glyph, pen, brush);
                break;
            case MailIcon.Formula:
                DrawLetter(g, glyph, "π", FontStyle.Regular, brush);
                break;
            case MailIcon.Chart:
                DrawChart(g, glyph, pen, brush);
                break;
            case MailIcon.SmartArt:
                DrawSmartArt(g, glyph, pen);
                break;
            case MailIcon.WordArt:
                DrawLetter(g, glyph, "A", FontStyle.Bold | FontStyle.Italic, brush);
                break;
            case MailIcon.Poll:
                DrawPoll(g, glyph, pen);
                break;
        }

        // This restores the settings saved at the top. The text hint is restored even for icons
        // that never changed it, which costs nothing.
        g.SmoothingMode = snap;
        g.TextRenderingHint = text;
    }

    /// <summary>
    /// The margin is taken from the width alone and applied to all four sides. For b = 24 x 24 and
    /// factor 0.1, the margin is 2.4 and the result is (X + 2.4, Y + 2.4, 19.2, 19.2). A non-square
    /// b would lose the width-based margin from its height as well. Callers here use factors from
    /// 0.06 to 0.3.
    /// </summary>
    private static RectangleF Inset(Rectangle b, float factor)
    {
        var margin = b.Width * factor;
        return new RectangleF(b.X + margin, b.Y + margin, b.Width - 2 * margin, b.Height - 2 * margin);
    }

    /// <summary>
    /// Draws a paintbrush. The bristle head is outlined, and its lower 45% is filled solid to read
    /// as paint. The handle leaves the right side of the head at mid-height, drops below the head
    /// and turns back to the head's centre line. A thick grip then runs from there to the bottom of
    /// the inset box.
    /// </summary>
    private static void DrawFormatPainter(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.08f);
        var w = r.Width;
        var h = r.Height;

        // A paintbrush head: an angled handle into a wide, blunt bristle block.
        var head = new RectangleF(r.Left + w * 0.1f, r.Top, w * 0.72f, h * 0.3f);
        g.DrawRectangle(pen, head.X, head.Y, head.Width, head.Height);
        // The fill starts 55% down the head and is 45% of its height, so it ends exactly at the
        // head's bottom edge.
        g.FillRectangle(brush, head.X, head.Y + head.Height * 0.55f, head.Width, head.Height * 0.45f);

        // The angled handle, running down to the grip at the bottom right.
        var elbowX = head.Right + w * 0.1f;
        var elbowY = head.Top + head.Height / 2;
        g.DrawLine(pen, head.Right, elbowY, elbowX, elbowY);
        // All three handle segments meet at head.Bottom + 14% of the inset height. That shared y
        // keeps the corners joined.
        g.DrawLine(pen, elbowX, elbowY, elbowX, head.Bottom + h * 0.14f);
        var gripX = head.Left + head.Width / 2;
        g.DrawLine(pen, elbowX, head.Bottom + h * 0.14f, gripX, head.Bottom + h * 0.14f);
        // The grip pen copies only the colour and doubles the width. It sets its own round caps
        // because a new Pen does not inherit them. It is disposed when the method ends.
        using var grip = new Pen(pen.Color, pen.Width * 2) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round };
        g.DrawLine(grip, gripX, head.Bottom + h * 0.14f, gripX, r.Bottom);
    }

    /// <summary>
    /// Draws a paper plane as one filled four-point polygon: the left wing point, the nose at the
    /// top right, the bottom tail and an inner notch at 34% across and 60% down.
    /// </summary>
    private static void DrawSend(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        var points = new[]
        {
            new PointF(r.Left, r.Top + r.Height * 0.42f),
            new PointF(r.Right, r.Top),
            new PointF(r.Left + r.Width * 0.4f, r.Bottom),
            new PointF(r.Left + r.Width * 0.34f, r.Top + r.Height * 0.6f),
        };
        g.FillPolygon(brush, points);
        // The stroke joins the nose (points[1]) to the notch (points[3]), tracing the fold across
        // the filled body.
        g.DrawLine(pen, points[1], points[3]);
    }

    /// <summary>
    /// Draws a paperclip upright and then tilts it. The transform rotates 40 degrees anticlockwise
    /// about the box centre: translate the centre to the origin, rotate, translate back. Otherwise
    /// the rotation would pivot on the Graphics origin.
    /// </summary>
    private static void DrawAttach(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.06f);
        var center = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);
        // Save captures the current transform so Restore at the end undoes the rotation. Without
        // it the tilt would carry over to anything drawn later on this Graphics.
        var state = g.Save();
        g.TranslateTransform(center.X, center.Y);
        g.RotateTransform(-40);
        g.TranslateTransform(-center.X, -center.Y);

        var outerWidth = r.Width * 0.34f;
        var outer = new RectangleF(center.X - outerWidth / 2, r.Top + r.Height * 0.06f, outerWidth, r.Height * 0.88f);
        using (var path = new System.Drawing.Drawing2D.GraphicsPath())
        {
            // The outer loop is a top half-circle (start 180, sweep 180) and a right side. It
            // continues into a bottom half-circle (start 0, sweep 180) and stops on the left side
            // at 30% of its height, leaving the wire end open.
            path.AddArc(outer.Left, outer.Top, outer.Width, outer.Width, 180, 180);
            path.AddLine(outer.Right, outer.Top + outer.Width / 2, outer.Right, outer.Bottom - outer.Width / 2);
            path.AddArc(outer.Left, outer.Bottom - outer.Width, outer.Width, outer.Width, 0, 180);
            path.AddLine(outer.Left, outer.Bottom - outer.Width / 2, outer.Left, outer.Top + outer.Height * 0.3f);
            g.DrawPath(pen, path);
        }

        // The inner hook has a bottom half-circle and a left side rising to its top. It sits 26%
        // in from the outer loop's left edge and is about half as wide.
        var inner = new RectangleF(outer.Left + outer.Width * 0.26f, outer.Top + outer.Height * 0.16f, outer.Width * 0.48f, outer.Height * 0.56f);
        using (var path = new System.Drawing.Drawing2D.GraphicsPath())
        {
            path.AddArc(inner.Left, inner.Bottom - inner.Width, inner.Width, inner.Width, 0, 180);
            path.AddLine(inner.Left, inner.Bottom - inner.Width / 2, inner.Left, inner.Top);
            g.DrawPath(pen, path);
        }

        g.Restore(state);
    }

    /// <summary>
    /// Draws a picture frame covering 80% of the height, a filled sun 16% of the width across, and
    /// a filled triangular mountain. The mountain's base stays 12% of the height above the inset
    /// bottom, so it sits inside the frame, whose bottom is at 90%.
    /// </summary>
    private static void DrawImage(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.12f);
        g.DrawRectangle(pen, r.Left, r.Top + r.Height * 0.1f, r.Width, r.Height * 0.8f);
        g.FillEllipse(brush, r.Left + r.Width * 0.18f, r.Top + r.Height * 0.26f, r.Width * 0.16f, r.Width * 0.16f);
        var mountain = new[]
        {
            new PointF(r.Left + r.Width * 0.08f, r.Bottom - r.Height * 0.12f),
            new PointF(r.Left + r.Width * 0.42f, r.Top + r.Height * 0.48f),
            new PointF(r.Left + r.Width * 0.7f, r.Bottom - r.Height * 0.12f),
        };
        g.FillPolygon(brush, mountain);
    }

    /// <summary>
    /// Draws a page with a dog-eared top-right corner. The fold is 32% of the inset width on both
    /// axes, so the cut is a 45-degree diagonal.
    /// </summary>
    private static void DrawTemplate(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.16f);
        var fold = r.Width * 0.32f;
        using var path = new System.Drawing.Drawing2D.GraphicsPath();
        path.AddLines(new[]
        {
            new PointF(r.Left, r.Top),
            new PointF(r.Right - fold, r.Top),
            new PointF(r.Right, r.Top + fold),
            new PointF(r.Right, r.Bottom),
            new PointF(r.Left, r.Bottom),
        });
        // CloseFigure adds the left edge back from the bottom-left corner to the top-left corner,
        // completing the outline.
        path.CloseFigure();
        g.DrawPath(pen, path);
        // This L-shaped stroke is the inside edge of the turned-down corner, drawn from the top
        // edge down and across to the right edge.
        g.DrawLines(pen, new[] { new PointF(r.Right - fold, r.Top), new PointF(r.Right - fold, r.Top + fold), new PointF(r.Right, r.Top + fold) });
    }

    /// <summary>
    /// Draws a signature: a baseline from 10% to the right edge, and above it a five-point zigzag
    /// that alternates between high and low points to read as handwriting.
    /// </summary>
    private static void DrawSignature(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        g.DrawLine(pen, r.Left + r.Width * 0.1f, r.Bottom, r.Right, r.Bottom);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.1f, r.Bottom - r.Height * 0.22f),
            new PointF(r.Left + r.Width * 0.34f, r.Top + r.Height * 0.1f),
            new PointF(r.Left + r.Width * 0.52f, r.Bottom - r.Height * 0.26f),
            new PointF(r.Left + r.Width * 0.72f, r.Top + r.Height * 0.3f),
            new PointF(r.Right - r.Width * 0.02f, r.Bottom - r.Height * 0.3f),
        });
    }

    /// <summary>
    /// Draws a pole down the left edge and a filled pennant. The pennant starts one pen width to
    /// the right of the pole line, reaches the right edge 16% down and returns at 52% of the
    /// height.
    /// </summary>
    private static void DrawFlag(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.14f);
        g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom);
        g.FillPolygon(brush, new[] { new PointF(r.Left + pen.Width, r.Top), new PointF(r.Right, r.Top + r.Height * 0.16f), new PointF(r.Left + pen.Width, r.Top + r.Height * 0.52f) });
    }

    /// <summary>
    /// Draws a gear as a hub ring plus eight radial teeth. The hub diameter is 32% of the width,
    /// and each tooth runs from radius 34% to 48% of the width. The width is used for both axes,
    /// which assumes the square box Draw supplies.
    /// </summary>
    private static void DrawSettings(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.14f);
        var center = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);
        var outer = r.Width * 0.48f;
        var inner = r.Width * 0.34f;
        g.DrawEllipse(pen, center.X - r.Width * 0.16f, center.Y - r.Width * 0.16f, r.Width * 0.32f, r.Width * 0.32f);
        for (var i = 0; i < 8; i++)
        {
            // The step is 45 degrees in radians. Because y grows downward in GDI+, i = 2 (90
            // degrees) gives the tooth pointing straight down.
            var a = i * Math.PI / 4;
            g.DrawLine(pen,
                center.X + (float)(Math.Cos(a) * inner), center.Y + (float)(Math.Sin(a) * inner),
                center.X + (float)(Math.Cos(a) * outer), center.Y + (float)(Math.Sin(a) * outer));
        }
    }

    /// <summary>
    /// Draws a floppy disk from three outlines: the body, a shutter 48% wide on the top edge, and a
    /// label covering the bottom 40%, inset 20% on each side.
    /// </summary>
    private static void DrawSave(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.14f);
        g.DrawRectangle(pen, r.Left, r.Top, r.Width, r.Height);
        g.DrawRectangle(pen, r.Left + r.Width * 0.26f, r.Top, r.Width * 0.48f, r.Height * 0.32f);
        g.DrawRectangle(pen, r.Left + r.Width * 0.2f, r.Bottom - r.Height * 0.4f, r.Width * 0.6f, r.Height * 0.4f);
    }

    /// <summary>
    /// Draws a bin. The lid line is 18% down, with a handle line on the top edge between 34% and
    /// 66% across. The open body starts under the lid at 14% in and narrows to 22% in at the
    /// bottom.
    /// </summary>
    private static void DrawDiscard(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.16f);
        g.DrawLine(pen, r.Left, r.Top + r.Height * 0.18f, r.Right, r.Top + r.Height * 0.18f);
        g.DrawLine(pen, r.Left + r.Width * 0.34f, r.Top, r.Left + r.Width * 0.66f, r.Top);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.14f, r.Top + r.Height * 0.18f),
            new PointF(r.Left + r.Width * 0.22f, r.Bottom),
            new PointF(r.Right - r.Width * 0.22f, r.Bottom),
            new PointF(r.Right - r.Width * 0.14f, r.Top + r.Height * 0.18f),
        });
    }

    /// <summary>
    /// Draws a head and shoulders. The head is a circle 44% of the width at the top. The shoulders
    /// are the top half of an ellipse whose top is 52% down and whose height is 84%, so the drawn
    /// half ends at 52% + 42% = 94% of the height.
    /// </summary>
    private static void DrawPerson(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.14f);
        g.DrawEllipse(pen, r.Left + r.Width * 0.28f, r.Top, r.Width * 0.44f, r.Width * 0.44f);
        using var path = new System.Drawing.Drawing2D.GraphicsPath();
        path.AddArc(r.Left + r.Width * 0.08f, r.Top + r.Height * 0.52f, r.Width * 0.84f, r.Height * 0.84f, 180, 180);
        g.DrawPath(pen, path);
    }

    /// <summary>
    /// Draws two angle brackets. Each reaches 34% of the width in from its side and points to the
    /// middle height, with ends 18% in from the top and bottom.
    /// </summary>
    private static void DrawCode(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.34f, r.Top + r.Height * 0.18f),
            new PointF(r.Left, r.Top + r.Height * 0.5f),
            new PointF(r.Left + r.Width * 0.34f, r.Bottom - r.Height * 0.18f),
        });
        g.DrawLines(pen, new[]
        {
            new PointF(r.Right - r.Width * 0.34f, r.Top + r.Height * 0.18f),
            new PointF(r.Right, r.Top + r.Height * 0.5f),
            new PointF(r.Right - r.Width * 0.34f, r.Bottom - r.Height * 0.18f),
        });
    }

    /// <summary>
    /// Centres the text both ways in b, with a pixel font size of 62% of b's height. For a 24 px
    /// box that is about 14.9 px. Multi-character text such as "Aa" or "abc" gets the same size.
    /// The ClearType hint set here is not restored in this method; Draw restores it afterwards.
    /// </summary>
    private static void DrawLetter(Graphics g, Rectangle b, string letter, FontStyle style, Brush brush)
    {
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        using var font = new Font("Segoe UI", b.Height * 0.62f, style, GraphicsUnit.Pixel);
        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        g.DrawString(letter, font, brush, b, format);
    }

    /// <summary>
    /// Draws a bold "A" in the top 74% of the box with a filled colour bar underneath. For a 24 px
    /// box, the letter box is (int)17.76 = 17 px tall and the bar runs from y 19.2 to 23.04. The
    /// pen parameter is not used.
    /// </summary>
    private static void DrawTextColor(Graphics g, Rectangle b, Brush brush, Pen pen)
    {
        var letter = new Rectangle(b.X, b.Y, b.Width, (int)(b.Height * 0.74f));
        DrawLetter(g, letter, "A", FontStyle.Bold, brush);
        var bar = new RectangleF(b.Left + b.Width * 0.12f, b.Bottom - b.Height * 0.2f, b.Width * 0.76f, b.Height * 0.16f);
        g.FillRectangle(brush, bar);
    }

    /// <summary>
    /// Draws a marker nib as an open four-point outline, then a filled band across the inset
    /// bottom. The band is 16% of the height and ends 2% above the bottom.
    /// </summary>
    private static void DrawHighlight(Graphics g, Rectangle b, Brush brush, Pen pen)
    {
        var r = Inset(b, 0.1f);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.2f, r.Bottom - r.Height * 0.34f),
            new PointF(r.Left + r.Width * 0.62f, r.Top + r.Height * 0.06f),
            new PointF(r.Right - r.Width * 0.04f, r.Top + r.Height * 0.34f),
            new PointF(r.Left + r.Width * 0.46f, r.Bottom - r.Height * 0.28f),
        });
        g.FillRectangle(brush, r.Left, r.Bottom - r.Height * 0.18f, r.Width, r.Height * 0.16f);
    }

    /// <summary>
    /// Lays out three rows at 14%, 48% and 82% of the inset height. Each row has a marker near the
    /// left and a text line from 38% to the right edge. The digit font is 24% of the inset height
    /// in pixels.
    /// </summary>
    private static void DrawList(Graphics g, Rectangle b, Pen pen, Brush brush, bool numbered)
    {
        var r = Inset(b, 0.1f);
        var bullet = r.Left + r.Width * 0.06f;
        var textLeft = r.Left + r.Width * 0.38f;
        using var font = new Font("Segoe UI", r.Height * 0.24f, FontStyle.Regular, GraphicsUnit.Pixel);
        for (var i = 0; i < 3; i++)
        {
            var y = r.Top + r.Height * (0.14f + i * 0.34f);
            if (numbered)
            {
                // DrawString at a point places the text's top-left corner there. Moving it up by
                // 14% of the height roughly centres the digit on the row's line.
                g.DrawString((i + 1).ToString(), font, brush, bullet - r.Width * 0.02f, y - r.Height * 0.14f);
            }
            else
            {
                // The bullet is 15% of the width across and starts 7% above the row y, so the row
                // line passes near its middle.
                g.FillEllipse(brush, bullet, y - r.Width * 0.07f, r.Width * 0.15f, r.Width * 0.15f);
            }

            g.DrawLine(pen, textLeft, y, r.Right, y);
        }
    }

    /// <summary>
    /// Draws four text lines at 8%, 36%, 64% and 92% of the height, starting 44% in. To their left
    /// is a vertical double-headed arrow.
    /// </summary>
    private static void DrawLineSpacing(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        // The four short lines of text.
        for (var i = 0; i < 4; i++)
        {
            var y = r.Top + r.Height * (0.08f + i * 0.28f);
            g.DrawLine(pen, r.Left + r.Width * 0.44f, y, r.Right, y);
        }

        // A double-headed arrow down the left, pointing to the space between lines.
        var x = r.Left + r.Width * 0.16f;
        var head = r.Width * 0.3f;
        var top = r.Top;
        var bottom = r.Bottom;
        // The shaft stops 0.6 of the head size short of each end. The filled heads reach 0.7 of
        // that size, so the shaft ends inside them and does not stick out past the points.
        g.DrawLine(pen, x, top + head * 0.6f, x, bottom - head * 0.6f);
        g.FillPolygon(brush, new[] { new PointF(x - head / 2, top + head * 0.7f), new PointF(x, top), new PointF(x + head / 2, top + head * 0.7f) });
        g.FillPolygon(brush, new[] { new PointF(x - head / 2, bottom - head * 0.7f), new PointF(x, bottom), new PointF(x + head / 2, bottom - head * 0.7f) });
    }

    /// <summary>
    /// Draws four lines at the same spacing as DrawLineSpacing. Rows 1 and 2 start 44% in, and rows
    /// 0 and 3 span the full width. A filled triangle in the gap points right to indent more or
    /// left to indent less.
    /// </summary>
    private static void DrawIndent(Graphics g, Rectangle b, Pen pen, Brush brush, bool more)
    {
        var r = Inset(b, 0.1f);
        for (var i = 0; i < 4; i++)
        {
            var y = r.Top + r.Height * (0.08f + i * 0.28f);
            var indent = i == 1 || i == 2 ? r.Left + r.Width * 0.44f : r.Left;
            g.DrawLine(pen, indent, y, r.Right, y);
        }

        // The triangle spans 6% to 32% of the width at mid-height, so it stays clear of the
        // indented rows that start at 44%.
        var tabLeft = r.Left + r.Width * 0.06f;
        var tabY = r.Top + r.Height * 0.5f;
        var tabSize = r.Width * 0.26f;
        var points = more
            ? new[] { new PointF(tabLeft, tabY - tabSize / 2), new PointF(tabLeft + tabSize, tabY), new PointF(tabLeft, tabY + tabSize / 2) }
            : new[] { new PointF(tabLeft + tabSize, tabY - tabSize / 2), new PointF(tabLeft, tabY), new PointF(tabLeft + tabSize, tabY + tabSize / 2) };
        g.FillPolygon(brush, points);
    }

    /// <summary>
    /// Draws four lines. Odd rows (1 and 3) are shortened to 64% unless mode is 3 (justify), where
    /// every row is full width.
    /// </summary>
    private static void DrawAlign(Graphics g, Rectangle b, Pen pen, int mode)
    {
        var r = Inset(b, 0.12f);
        for (var i = 0; i < 4; i++)
        {
            var y = r.Top + r.Height * (0.08f + i * 0.28f);
            var width = (i % 2 == 1 && mode != 3) ? r.Width * 0.64f : r.Width;
            // For centre alignment the short row starts at (100% − 64%) / 2 = 18% in. For right
            // alignment it starts at 36% in, so it ends at the right edge. Mode 0 and any other
            // value align left.
            var x = mode switch
            {
                1 => r.Left + (r.Width - width) / 2,
                2 => r.Right - width,
                _ => r.Left,
            };
            g.DrawLine(pen, x, y, x + width, y);
        }
    }

    /// <summary>
    /// Draws two chain ends. The left arc (start 90, sweep 180) is the left half of an ellipse, and
    /// the right arc (start 270, sweep 180) is the right half. Each ellipse is 46% of the width
    /// wide and 86% of that tall, and both start 18% down.
    /// </summary>
    private static void DrawLink(Graphics g, Rectangle b, Pen pen, bool crossed)
    {
        var r = Inset(b, 0.14f);
        var size = r.Width * 0.46f;
        using (var left = new System.Drawing.Drawing2D.GraphicsPath())
        {
            left.AddArc(r.Left, r.Top + r.Height * 0.18f, size, size * 0.86f, 90, 180);
            g.DrawPath(pen, left);
        }

        using (var right = new System.Drawing.Drawing2D.GraphicsPath())
        {
            right.AddArc(r.Right - size, r.Top + r.Height * 0.18f, size, size * 0.86f, 270, 180);
            g.DrawPath(pen, right);
        }

        // The link shows a horizontal bar across the gap between the loops, at 60% of the height.
        // The unlink shows a diagonal slash from bottom-left to top-right instead.
        if (!crossed)
        {
            // The joining bar between the two loops.
            g.DrawLine(pen, r.Left + r.Width * 0.32f, r.Top + r.Height * 0.6f, r.Right - r.Width * 0.32f, r.Top + r.Height * 0.6f);
        }
        else
        {
            // Remove-link: the chain snapped apart.
            g.DrawLine(pen, r.Left + r.Width * 0.1f, r.Bottom, r.Right - r.Width * 0.1f, r.Top);
        }
    }

    /// <summary>
    /// Draws three full-width lines at 20%, 52% and 84% of the height. The middle one uses the
    /// normal pen, and the outer two use a thinner pen.
    /// </summary>
    private static void DrawRule(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.1f);
        // The thin pen is 70% of the normal width but at least 1 px. It copies only the colour, so
        // it has flat caps.
        using var thin = new Pen(pen.Color, Math.Max(1, pen.Width * 0.7f));
        g.DrawLine(thin, r.Left, r.Top + r.Height * 0.2f, r.Right, r.Top + r.Height * 0.2f);
        g.DrawLine(pen, r.Left, r.Top + r.Height * 0.52f, r.Right, r.Top + r.Height * 0.52f);
        g.DrawLine(thin, r.Left, r.Top + r.Height * 0.84f, r.Right, r.Top + r.Height * 0.84f);
    }

    /// <summary>
    /// Draws a single typographic opening quote mark in bold Georgia, at a pixel size of 115% of
    /// the inset height.
    /// </summary>
    private static void DrawQuote(Graphics g, Rectangle b, Brush brush)
    {
        var r = Inset(b, 0.14f);
        using var font = new Font("Georgia", r.Height * 1.15f, FontStyle.Bold, GraphicsUnit.Pixel);
        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        // The layout box is 130% of the inset height, so its centre, where the glyph is centred,
        // sits at 65% rather than 50% of the inset height. This moves the mark down within the
        // icon.
        g.DrawString("“", font, brush, new RectangleF(r.Left, r.Top, r.Width, r.Height * 1.3f), format);
    }

    /// <summary>
    /// Draws a bold "A" in the left 66% of the box and a small X in the top-right corner of the
    /// inset square. Each stroke of the X spans 34% of the width and runs from 10% to 42% of the
    /// height.
    /// </summary>
    private static void DrawClearFormat(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var letter = new Rectangle(b.X, b.Y, (int)(b.Width * 0.66f), b.Height);
        DrawLetter(g, letter, "A", FontStyle.Bold, brush);
        // A small cross in the corner, marking the formatting as removed.
        var cross = Inset(b, 0.1f);
        g.DrawLine(pen, cross.Right - cross.Width * 0.34f, cross.Top + cross.Height * 0.1f, cross.Right, cross.Top + cross.Height * 0.42f);
        g.DrawLine(pen, cross.Right, cross.Top + cross.Height * 0.1f, cross.Right - cross.Width * 0.34f, cross.Top + cross.Height * 0.42f);
    }

    /// <summary>
    /// Draws the top half of an ellipse from the left edge to the right edge, with an open
    /// arrowhead at one end. The ellipse starts 16% down and is 84% tall, so its ends lie at 16% +
    /// 42% = 58% of the height. That is why the arrowhead is centred on 58%.
    /// </summary>
    private static void DrawArrow(Graphics g, Rectangle b, Pen pen, bool forward)
    {
        var r = Inset(b, 0.12f);
        using var path = new System.Drawing.Drawing2D.GraphicsPath();
        path.AddArc(r.Left, r.Top + r.Height * 0.16f, r.Width, r.Height * 0.84f, 180, 180);
        g.DrawPath(pen, path);
        var tip = forward ? r.Right : r.Left;
        var head = r.Width * 0.26f;
        // The sign turns the head's arms back toward the middle. For forward the tip is at the
        // right edge and the arms extend left; otherwise the tip is at the left edge and the arms
        // extend right. Each arm reaches 26% of the width sideways and 0.8 of that vertically.
        var sign = forward ? -1f : 1f;
        g.DrawLines(pen, new[]
        {
            new PointF(tip + sign * head, r.Top + r.Height * 0.58f - head * 0.8f),
            new PointF(tip, r.Top + r.Height * 0.58f),
            new PointF(tip + sign * head, r.Top + r.Height * 0.58f + head * 0.8f),
        });
    }

    /// <summary>
    /// The large 0.28 inset keeps the X small. A 24 px box leaves a 10.56 px square for the two
    /// diagonals.
    /// </summary>
    private static void DrawRemove(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.28f);
        g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
        g.DrawLine(pen, r.Right, r.Top, r.Left, r.Bottom);
    }

    /// <summary>
    /// Draws a clipboard board 70% wide, with a filled clip across its top edge. A sheet overlaps
    /// its lower right.
    /// </summary>
    private static void DrawPaste(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        // A clipboard clip at the top, sheet of paper in front of it.
        g.DrawRectangle(pen, r.Left, r.Top + r.Height * 0.1f, r.Width * 0.7f, r.Height * 0.86f);
        g.FillRectangle(brush, r.Left + r.Width * 0.2f, r.Top, r.Width * 0.3f, r.Height * 0.18f);
        var sheet = new RectangleF(r.Left + r.Width * 0.44f, r.Top + r.Height * 0.4f, r.Width * 0.56f, r.Height * 0.6f);
        // The sheet is filled with MailTheme.Surface before it is outlined. This hides the board's
        // outline where the two overlap, so the sheet appears in front.
        using (var background = new SolidBrush(MailTheme.Surface))
        {
            g.FillRectangle(background, sheet);
        }

        g.DrawRectangle(pen, sheet.X, sheet.Y, sheet.Width, sheet.Height);
    }

    /// <summary>
    /// Draws two scissor rings in the bottom corners, each 30% of the width across. Each blade
    /// starts 85% of a ring size in from its ring's outer corner and crosses to the opposite side
    /// near the top, 22% in from that edge.
    /// </summary>
    private static void DrawCut(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.1f);
        // Two scissor rings and the blades crossing to a point at the top.
        var ring = r.Width * 0.3f;
        g.DrawEllipse(pen, r.Left, r.Bottom - ring, ring, ring);
        g.DrawEllipse(pen, r.Right - ring, r.Bottom - ring, ring, ring);
        g.DrawLine(pen, r.Left + ring * 0.85f, r.Bottom - ring * 0.85f, r.Right - r.Width * 0.22f, r.Top);
        g.DrawLine(pen, r.Right - ring * 0.85f, r.Bottom - ring * 0.85f, r.Left + r.Width * 0.22f, r.Top);
    }

    /// <summary>
    /// Draws two overlapping sheets, each 62% wide and 70% tall. The second is offset 38% right and
    /// 30% down and is painted after the first. Its MailTheme.Surface fill hides the first sheet's
    /// outline where they overlap, so the second sheet appears on top.
    /// </summary>
    private static void DrawCopy(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        g.DrawRectangle(pen, r.Left, r.Top, r.Width * 0.62f, r.Height * 0.7f);
        var back = new RectangleF(r.Left + r.Width * 0.38f, r.Top + r.Height * 0.3f, r.Width * 0.62f, r.Height * 0.7f);
        using (var background = new SolidBrush(MailTheme.Surface))
        {
            g.FillRectangle(background, back);
        }

        g.DrawRectangle(pen, back.X, back.Y, back.Width, back.Height);
    }

    private static void DrawAddressBook(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        var book = new RectangleF(r.Left + r.Width * 0.12f, r.Top, r.Width * 0.76f, r.Height);
        g.DrawRectangle(pen, book.X, book.Y, book.Width, book.Height);
        g.DrawLine(pen, book.Left + book.Width * 0.18f, book.Top, book.Left + book.Width * 0.18f, book.Bottom);
        // A head and shoulders at top right.
        var head = book.Left + book.Width * 0.6f;
        var size = book.Width * 0.3f;
        g.FillEllipse(brush, head - size / 2, book.Top + book.Height * 0.2f, size, size);
        using var shoulders = new System.Drawing.Drawing2D.GraphicsPath();
        shoulders.AddArc(head - size, book.Top + book.Height * 0.52f, size * 2, size * 1.6f, 180, 180);
        g.DrawPath(pen, shoulders);
    }

    /// <summary>
    /// Draws DrawPerson shrunk to 84% and shifted left by a tenth of the width to make room for a
    /// check mark at the bottom right. The shift uses integer division, so a 24 px box moves left
    /// by 2 px.
    /// </summary>
    private static void DrawCheckNames(Graphics g, Rectangle b, Pen pen)
    {
        // A person with a small checkmark at the bottom right.
        var person = new Rectangle(b.X - b.Width / 10, b.Y, (int)(b.Width * 0.84f), (int)(b.Height * 0.84f));
        DrawPerson(g, person, pen);
        // The check mark is placed in the unshifted inset square, so its right end reaches 40% up
        // from the bottom at the right edge.
        var check = Inset(b, 0.08f);
        g.DrawLines(pen, new[]
        {
            new PointF(check.Right - check.Width * 0.4f, check.Bottom - check.Height * 0.18f),
            new PointF(check.Right - check.Width * 0.26f, check.Bottom - check.Height * 0.02f),
            new PointF(check.Right, check.Bottom - check.Height * 0.4f),
        });
    }

    /// <summary>
    /// Draws an exclamation mark: a bar at 1.8 times the stroke width from 6% to 60% of the height,
    /// then a filled dot 20% of the width across resting on the bottom.
    /// </summary>
    private static void DrawImportant(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        var x = r.Left + r.Width / 2;
        // This pen sets its own round caps because a new Pen starts with flat caps.
        using var thick = new Pen(pen.Color, pen.Width * 1.8f) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round };
        g.DrawLine(thick, x, r.Top + r.Height * 0.06f, x, r.Top + r.Height * 0.6f);
        var dot = r.Width * 0.2f;
        g.FillEllipse(brush, x - dot / 2, r.Bottom - dot, dot, dot);
    }

    /// <summary>
    /// Draws a down arrow: a full-height shaft plus two arms from 18% in on each side, rising 34%
    /// of the height, that meet at the bottom centre.
    /// </summary>
    private static void DrawLowImportance(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        var x = r.Left + r.Width / 2;
        g.DrawLine(pen, x, r.Top, x, r.Bottom);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.18f, r.Bottom - r.Height * 0.34f),
            new PointF(x, r.Bottom),
            new PointF(r.Right - r.Width * 0.18f, r.Bottom - r.Height * 0.34f),
        });
    }

    /// <summary>
    /// The large 0.3 inset makes this a small mark. The arms rise from 70% to 25% of the height,
    /// the reverse of DrawChevron.
    /// </summary>
    private static void DrawChevronUp(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.3f);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left, r.Top + r.Height * 0.7f),
            new PointF(r.Left + r.Width / 2, r.Top + r.Height * 0.25f),
            new PointF(r.Right, r.Top + r.Height * 0.7f),
        });
    }

    /// <summary>
    /// Draws an envelope whose body starts 30% down. The inner V dips to 55% of the body's height.
    /// The open flag adds the flap as a peak at the inset top. The check flag adds a check mark
    /// over the upper right.
    /// </summary>
    private static void DrawEnvelope(Graphics g, Rectangle b, Pen pen, bool open, bool check)
    {
        var r = Inset(b, 0.1f);
        var top = r.Top + r.Height * 0.3f;
        g.DrawRectangle(pen, r.Left, top, r.Width, r.Bottom - top);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left, top),
            new PointF(r.Left + r.Width / 2, top + (r.Bottom - top) * 0.55f),
            new PointF(r.Right, top),
        });
        if (open)
        {
            // The flap swung up.
            g.DrawLines(pen, new[]
            {
                new PointF(r.Left, top),
                new PointF(r.Left + r.Width / 2, r.Top),
                new PointF(r.Right, top),
            });
        }

        if (check)
        {
            // The check mark's last point is 6% of the inset height above the inset top. That lies
            // within the 10% margin Inset leaves, so it stays inside the glyph box.
            g.DrawLines(pen, new[]
            {
                new PointF(r.Left + r.Width * 0.52f, r.Top + r.Height * 0.1f),
                new PointF(r.Left + r.Width * 0.66f, r.Top + r.Height * 0.22f),
                new PointF(r.Right, r.Top - r.Height * 0.06f),
            });
        }
    }

    /// <summary>
    /// Uses the same 0.3 inset as DrawChevronUp, with the arms descending from 25% to 70% of the
    /// height to point down.
    /// </summary>
    private static void DrawChevron(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.3f);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left, r.Top + r.Height * 0.25f),
            new PointF(r.Left + r.Width / 2, r.Top + r.Height * 0.7f),
            new PointF(r.Right, r.Top + r.Height * 0.25f),
        });
    }

    /// <summary>
    /// Draws a capsule 36% of the width wide, running from the top to 56% of the height. A top
    /// half-circle and a bottom half-circle are joined by CloseFigure, which adds the left side;
    /// the path itself adds the right side between the arcs.
    /// </summary>
    private static void DrawMicrophone(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.1f);
        var head = r.Left + r.Width / 2;
        var width = r.Width * 0.36f;
        using (var body = new System.Drawing.Drawing2D.GraphicsPath())
        {
            body.AddArc(head - width / 2, r.Top, width, width, 180, 180);
            body.AddArc(head - width / 2, r.Top + r.Height * 0.56f - width, width, width, 0, 180);
            body.CloseFigure();
            g.DrawPath(pen, body);
        }

        var wider = r.Width * 0.64f;
        // The cradle is the bottom half of an ellipse from 16% to 72% of the height. Its lowest
        // point is therefore at 72%, exactly where the stand line begins. The stand runs to a base
        // 40% of the width wide.
        g.DrawArc(pen, head - wider / 2, r.Top + r.Height * 0.16f, wider, r.Height * 0.56f, 0, 180);
        g.DrawLine(pen, head, r.Top + r.Height * 0.72f, head, r.Bottom);
        g.DrawLine(pen, head - r.Width * 0.2f, r.Bottom, head + r.Width * 0.2f, r.Bottom);
    }

    /// <summary>
    /// Draws a page 70% wide with three text lines at 30%, 50% and 70% of the height. A filled
    /// six-point lightning bolt sits along the right edge and overlaps the page's right side.
    /// </summary>
    private static void DrawQuickParts(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        // A page with a few text lines.
        g.DrawRectangle(pen, r.Left, r.Top + r.Height * 0.1f, r.Width * 0.7f, r.Height * 0.8f);
        for (var i = 0; i < 3; i++)
        {
            var y = r.Top + r.Height * (0.3f + i * 0.2f);
            g.DrawLine(pen, r.Left + r.Width * 0.14f, y, r.Left + r.Width * 0.5f, y);
        }

        // A lightning bolt — an autotext shortcut.
        g.FillPolygon(brush, new[]
        {
            new PointF(r.Right - r.Width * 0.14f, r.Top),
            new PointF(r.Right - r.Width * 0.34f, r.Top + r.Height * 0.52f),
            new PointF(r.Right - r.Width * 0.18f, r.Top + r.Height * 0.52f),
            new PointF(r.Right - r.Width * 0.28f, r.Bottom),
            new PointF(r.Right, r.Top + r.Height * 0.4f),
            new PointF(r.Right - r.Width * 0.14f, r.Top + r.Height * 0.4f),
        });
    }

    /// <summary>
    /// Draws a frame with lines at one third and two thirds of the height and one vertical line at
    /// mid-width, giving a grid of two columns and three rows.
    /// </summary>
    private static void DrawTable(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        g.DrawRectangle(pen, r.Left, r.Top, r.Width, r.Height);
        g.DrawLine(pen, r.Left, r.Top + r.Height / 3, r.Right, r.Top + r.Height / 3);
        g.DrawLine(pen, r.Left, r.Top + r.Height * 2 / 3, r.Right, r.Top + r.Height * 2 / 3);
        g.DrawLine(pen, r.Left + r.Width / 2, r.Top, r.Left + r.Width / 2, r.Bottom);
    }

    /// <summary>
    /// Draws a calendar body starting 12% down, with a header line a further 22% of the height
    /// below that. Two short binding strokes at 28% in from each side run from the inset top into
    /// the header. A check mark sits on the page.
    /// </summary>
    private static void DrawCalendar(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        var top = r.Top + r.Height * 0.12f;
        g.DrawRectangle(pen, r.Left, top, r.Width, r.Bottom - top);
        g.DrawLine(pen, r.Left, top + r.Height * 0.22f, r.Right, top + r.Height * 0.22f);
        // The two binding rings.
        g.DrawLine(pen, r.Left + r.Width * 0.28f, r.Top, r.Left + r.Width * 0.28f, top + r.Height * 0.08f);
        g.DrawLine(pen, r.Right - r.Width * 0.28f, r.Top, r.Right - r.Width * 0.28f, top + r.Height * 0.08f);
        // A check mark on the page.
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.26f, r.Top + r.Height * 0.66f),
            new PointF(r.Left + r.Width * 0.44f, r.Top + r.Height * 0.82f),
            new PointF(r.Left + r.Width * 0.76f, r.Top + r.Height * 0.48f),
        });
    }

    /// <summary>
    /// Draws a square at the top left, a circle overlapping it to the right and 30% down, and a
    /// triangle across the bottom left. The square and circle are 54% of the width; the triangle's
    /// base and height are taken from that size.
    /// </summary>
    private static void DrawShapes(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.1f);
        var size = r.Width * 0.54f;
        g.DrawRectangle(pen, r.Left, r.Top, size, size);
        g.DrawEllipse(pen, r.Right - size, r.Top + r.Height * 0.3f, size, size);
        g.DrawPolygon(pen, new[]
        {
            new PointF(r.Left + size * 0.5f, r.Bottom - size * 0.62f),
            new PointF(r.Left + size, r.Bottom),
            new PointF(r.Left, r.Bottom),
        });
    }

    /// <summary>
    /// Draws a face: a circle over the whole inset box and two filled eyes. The eyes are 11% of the
    /// width but at least 1.6 px so they stay visible in small boxes.
    /// </summary>
    private static void DrawPictogram(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.1f);
        g.DrawEllipse(pen, r);
        var eye = Math.Max(1.6f, r.Width * 0.11f);
        g.FillEllipse(brush, r.Left + r.Width * 0.3f, r.Top + r.Height * 0.34f, eye, eye);
        g.FillEllipse(brush, r.Right - r.Width * 0.3f - eye, r.Top + r.Height * 0.34f, eye, eye);
        // Angles run clockwise in GDI+ because y grows downward. A sweep of 130 degrees from 25
        // degrees therefore traces the lower part of the ellipse, giving a smile.
        g.DrawArc(pen, r.Left + r.Width * 0.24f, r.Top + r.Height * 0.3f, r.Width * 0.52f, r.Height * 0.46f, 25, 130);
    }

    /// <summary>
    /// Each corner bracket is two strokes, 30% of the width long, meeting at a corner of the inset
    /// square. A small rectangle sits in the middle as the captured area.
    /// </summary>
    private static void DrawScreenshot(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        var corner = r.Width * 0.3f;
        // Four corner brackets, like a camera viewfinder.
        g.DrawLines(pen, new[] { new PointF(r.Left, r.Top + corner), new PointF(r.Left, r.Top), new PointF(r.Left + corner, r.Top) });
        g.DrawLines(pen, new[] { new PointF(r.Right - corner, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Top + corner) });
        g.DrawLines(pen, new[] { new PointF(r.Left, r.Bottom - corner), new PointF(r.Left, r.Bottom), new PointF(r.Left + corner, r.Bottom) });
        g.DrawLines(pen, new[] { new PointF(r.Right - corner, r.Bottom), new PointF(r.Right, r.Bottom), new PointF(r.Right, r.Bottom - corner) });
        g.DrawRectangle(pen, r.Left + r.Width * 0.3f, r.Top + r.Height * 0.32f, r.Width * 0.4f, r.Height * 0.36f);
    }

    /// <summary>
    /// Draws a ribbon bookmark as a closed five-point outline. The bottom has a notch that rises to
    /// 26% of the height above the bottom edge at the centre.
    /// </summary>
    private static void DrawBookmark(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.18f);
        g.DrawPolygon(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.12f, r.Top),
            new PointF(r.Right - r.Width * 0.12f, r.Top),
            new PointF(r.Right - r.Width * 0.12f, r.Bottom),
            new PointF(r.Left + r.Width / 2, r.Bottom - r.Height * 0.26f),
            new PointF(r.Left + r.Width * 0.12f, r.Bottom),
        });
    }

    /// <summary>
    /// Draws a frame covering 80% of the height, with two text lines at 38% and 62% of the height.
    /// The second line is shorter, ending 38% from the right edge.
    /// </summary>
    private static void DrawTextBox(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        g.DrawRectangle(pen, r.Left, r.Top + r.Height * 0.1f, r.Width, r.Height * 0.8f);
        g.DrawLine(pen, r.Left + r.Width * 0.2f, r.Top + r.Height * 0.38f, r.Right - r.Width * 0.2f, r.Top + r.Height * 0.38f);
        g.DrawLine(pen, r.Left + r.Width * 0.2f, r.Top + r.Height * 0.62f, r.Right - r.Width * 0.38f, r.Top + r.Height * 0.62f);
    }

    /// <summary>
    /// Draws a large bold "A" in the left 55% of the box. Two short lines run beside it from 60%
    /// across, and one full-width line runs beneath it at 84% of the height.
    /// </summary>
    private static void DrawDropCap(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var big = new Rectangle(b.X, b.Y, (int)(b.Width * 0.55f), b.Height);
        DrawLetter(g, big, "A", FontStyle.Bold, brush);
        var r = Inset(b, 0.1f);
        g.DrawLine(pen, r.Left + r.Width * 0.6f, r.Top + r.Height * 0.3f, r.Right, r.Top + r.Height * 0.3f);
        g.DrawLine(pen, r.Left + r.Width * 0.6f, r.Top + r.Height * 0.52f, r.Right, r.Top + r.Height * 0.52f);
        g.DrawLine(pen, r.Left, r.Top + r.Height * 0.84f, r.Right, r.Top + r.Height * 0.84f);
    }

    /// <summary>
    /// Draws two axes and three filled bars 18% wide, reaching 50%, 80% and 62% up.
    /// </summary>
    private static void DrawChart(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        var r = Inset(b, 0.12f);
        g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom);
        g.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Bottom);
        var bar = r.Width * 0.18f;
        // Each bar's height is shortened by the pen width, so its bottom stops one pen width above
        // the inset bottom, where the x-axis is drawn.
        g.FillRectangle(brush, r.Left + r.Width * 0.22f, r.Top + r.Height * 0.5f, bar, r.Height * 0.5f - pen.Width);
        g.FillRectangle(brush, r.Left + r.Width * 0.5f, r.Top + r.Height * 0.2f, bar, r.Height * 0.8f - pen.Width);
        g.FillRectangle(brush, r.Left + r.Width * 0.78f, r.Top + r.Height * 0.38f, bar, r.Height * 0.62f - pen.Width);
    }

    /// <summary>
    /// Draws an organisation chart. One box is centred at the top, two boxes sit in the bottom
    /// corners, and connectors join them through a crossbar at 60% of the height. Each box is 38%
    /// of the width wide and 80% of that tall.
    /// </summary>
    private static void DrawSmartArt(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.1f);
        var box = r.Width * 0.38f;
        g.DrawRectangle(pen, r.Left + r.Width * 0.31f, r.Top, box, box * 0.8f);
        g.DrawRectangle(pen, r.Left, r.Bottom - box * 0.8f, box, box * 0.8f);
        g.DrawRectangle(pen, r.Right - box, r.Bottom - box * 0.8f, box, box * 0.8f);
        g.DrawLine(pen, r.Left + r.Width / 2, r.Top + box * 0.8f, r.Left + r.Width / 2, r.Top + r.Height * 0.6f);
        g.DrawLine(pen, r.Left + box / 2, r.Top + r.Height * 0.6f, r.Right - box / 2, r.Top + r.Height * 0.6f);
        g.DrawLine(pen, r.Left + box / 2, r.Top + r.Height * 0.6f, r.Left + box / 2, r.Bottom - box * 0.8f);
        g.DrawLine(pen, r.Right - box / 2, r.Top + r.Height * 0.6f, r.Right - box / 2, r.Bottom - box * 0.8f);
    }

    /// <summary>
    /// Draws three rows at 8%, 42% and 76% of the height. Each row has a square check box 24% of
    /// the height across, followed by a line from just past the box to the right edge. Only the
    /// first row's box is ticked.
    /// </summary>
    private static void DrawPoll(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        for (var i = 0; i < 3; i++)
        {
            var y = r.Top + r.Height * (0.08f + i * 0.34f);
            var box = r.Height * 0.24f;
            g.DrawRectangle(pen, r.Left, y, box, box);
            g.DrawLine(pen, r.Left + box + r.Width * 0.14f, y + box / 2, r.Right, y + box / 2);
            if (i == 0)
            {
                g.DrawLines(pen, new[] { new PointF(r.Left + box * 0.2f, y + box * 0.55f), new PointF(r.Left + box * 0.45f, y + box * 0.8f), new PointF(r.Left + box * 0.85f, y + box * 0.2f) });
            }
        }
    }

    /// <summary>
    /// Draws a clock face over the whole inset square. One hand points up to 20% of the height, and
    /// the other points right and slightly down from the centre.
    /// </summary>
    private static void DrawClock(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        g.DrawEllipse(pen, r);
        var center = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);
        g.DrawLine(pen, center.X, center.Y, center.X, r.Top + r.Height * 0.2f);
        g.DrawLine(pen, center.X, center.Y, center.X + r.Width * 0.24f, center.Y + r.Height * 0.1f);
    }

    /// <summary>
    /// Draws a lens 64% of the width across at the top left. The handle starts at 85% across the
    /// lens's bounding box, which is about 0.495 of the diameter from the centre and so sits on the
    /// rim. It runs to the bottom-right corner.
    /// </summary>
    private static void DrawSearch(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.14f);
        var lens = r.Width * 0.64f;
        g.DrawEllipse(pen, r.Left, r.Top, lens, lens);
        g.DrawLine(pen, r.Left + lens * 0.85f, r.Top + lens * 0.85f, r.Right, r.Bottom);
    }

    private static void DrawReplace(Graphics g, Rectangle b, Pen pen)
    {
        // A small lens at the top-left over a lower-right arrow — find on the way to replace.
        var r = Inset(b, 0.1f);
        // The lens is 46% of the width with a short handle, using the same rim point as
        // DrawSearch. The handle stops at 1.25 lens sizes so it stays above the arrow.
        var lens = r.Width * 0.46f;
        g.DrawEllipse(pen, r.Left, r.Top, lens, lens);
        g.DrawLine(pen, r.Left + lens * 0.85f, r.Top + lens * 0.85f, r.Left + lens * 1.25f, r.Top + lens * 1.25f);

        // The arrow runs 14% above the inset bottom, from 30% across to the right edge. It ends in
        // an open head 18% of the width long.
        var arrowY = r.Bottom - r.Height * 0.14f;
        var head = r.Width * 0.18f;
        g.DrawLine(pen, r.Left + r.Width * 0.3f, arrowY, r.Right, arrowY);
        g.DrawLines(pen, new[] { new PointF(r.Right - head, arrowY - head), new PointF(r.Right, arrowY), new PointF(r.Right - head, arrowY + head) });
    }

    /// <summary>
    /// Draws a ring over the 0.08 inset and a bold "?" centred in the slightly smaller 0.14 inset.
    /// Rectangle.Round converts that inset because DrawLetter takes an integer Rectangle.
    /// </summary>
    private static void DrawHelp(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        g.DrawEllipse(pen, Inset(b, 0.08f));
        DrawLetter(g, Rectangle.Round(Inset(b, 0.14f)), "?", FontStyle.Bold, brush);
    }

    private static void DrawSpelling(Graphics g, Rectangle b, Pen pen, Brush brush)
    {
        // Check-spelling glyph: "abc" with a check mark beneath.
        var letter = new Rectangle(b.X, b.Y - b.Height / 10, b.Width, (int)(b.Height * 0.62f));
        DrawLetter(g, letter, "abc", FontStyle.Bold, brush);
        var r = Inset(b, 0.1f);
        g.DrawLines(pen, new[]
        {
            new PointF(r.Left + r.Width * 0.3f, r.Bottom - r.Height * 0.18f),
            new PointF(r.Left + r.Width * 0.46f, r.Bottom),
            new PointF(r.Right - r.Width * 0.1f, r.Top + r.Height * 0.6f),
        });
    }

    /// <summary>
    /// Uses its own font, at 42% of the height, instead of DrawLetter's 62%, so that three digits
    /// fit. The layout box extends 20% of the width past each side of the glyph box, giving the
    /// text room beyond the square. The text hint set here is restored by Draw.
    /// </summary>
    private static void DrawWordCount(Graphics g, Rectangle b, Brush brush)
    {
        // The "123" word-count glyph.
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        using var font = new Font("Segoe UI", b.Height * 0.42f, FontStyle.Bold, GraphicsUnit.Pixel);
        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        g.DrawString("123", font, brush, new RectangleF(b.X - b.Width * 0.2f, b.Y, b.Width * 1.4f, b.Height), format);
    }

    /// <summary>
    /// Draws three outlines: a paper tray on top, a body from 30% to 72% of the height, and an
    /// output sheet from 58% down to the inset bottom. The output sheet overlaps the lower part of
    /// the body.
    /// </summary>
    private static void DrawPrint(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.1f);
        g.DrawRectangle(pen, r.Left + r.Width * 0.22f, r.Top, r.Width * 0.56f, r.Height * 0.3f);
        g.DrawRectangle(pen, r.Left, r.Top + r.Height * 0.3f, r.Width, r.Height * 0.42f);
        g.DrawRectangle(pen, r.Left + r.Width * 0.22f, r.Top + r.Height * 0.58f, r.Width * 0.56f, r.Height * 0.42f);
    }

    /// <summary>
    /// Draws a keyboard body 56% of the inset height tall, starting 22% down. It holds two rows of
    /// key dots and a space bar.
    /// </summary>
    private static void DrawKeyboard(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.08f);
        var top = r.Top + r.Height * 0.22f;
        var body = new RectangleF(r.Left, top, r.Width, r.Height * 0.56f);
        g.DrawRectangle(pen, body.X, body.Y, body.Width, body.Height);
        // Two rows of keys, plus a space bar.
        for (var row = 0; row < 2; row++)
        {
            for (var key = 0; key < 4; key++)
            {
                var kx = body.Left + body.Width * (0.17f + key * 0.22f);
                var ky = body.Top + body.Height * (0.3f + row * 0.26f);
                // Each key is a stroke only 0.5 px long. With the round caps from Draw's pen, it
                // renders as a dot about one pen width across. Keys sit at 17%, 39%, 61% and 83%
                // of the body width, and rows at 30% and 56% of its height.
                g.DrawLine(pen, kx, ky, kx + 0.5f, ky);
            }
        }

        // The space bar spans the middle 44% of the body width, 20% of the body height above its
        // bottom.
        g.DrawLine(pen, body.Left + body.Width * 0.28f, body.Bottom - body.Height * 0.2f, body.Right - body.Width * 0.28f, body.Bottom - body.Height * 0.2f);
    }

    private static void DrawSelectAll(Graphics g, Rectangle b, Pen pen)
    {
        var r = Inset(b, 0.12f);
        // The clone copies the colour and width and is disposed by the using block. Its caps are
        // set to flat because round caps would extend each dash and fill the gaps in the marquee.
        using (var dashed = (Pen)pen.Clone())
        {
            dashed.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            dashed.StartCap = System.Drawing.Drawing2D.LineCap.Flat;
            dashed.EndCap = System.Drawing.Drawing2D.LineCap.Flat;
            g.DrawRectangle(dashed, r.Left, r.Top, r.Width, r.Height);
            // A few lines of "selected" text inside the marquee.
            for (var i = 0; i < 3; i++)
            {
                // Text lines sit at 30%, 50% and 70% of the height, inset 22% from each side. They
                // use the original solid pen, not the dashed clone.
                var y = r.Top + r.Height * (0.3f + i * 0.2f);
                g.DrawLine(pen, r.Left + r.Width * 0.22f, y, r.Right - r.Width * 0.22f, y);
            }
        }
    }
}
