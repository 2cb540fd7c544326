/*
 * Renders a fixed set of UI icons as vector drawings on a 24-unit grid, with no image files
 * involved. Get turns an icon, size and colour into a cached square bitmap; on a cache miss it
 * creates the bitmap and calls Draw. Draw saves the Graphics state, turns on antialiasing and
 * scales the 24-unit grid to the target bounds. It then builds a pen, a solid brush and a
 * translucent brush, and hands off to Paint, restoring the state afterwards. Paint switches on the
 * icon and builds each shape from small helpers, such as Envelope, Arrow and Person, that all
 * assume the 24-unit coordinate space Draw sets up.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Vector-only icon set in the Fluent System Icons spirit (regular, 24px grid),
/// simplified and hand-drawn for crisp rendering at 16/20/24px. No image assets.
/// </summary>
public static class AppIcons
{
    /// <summary>
    /// Entries are keyed by icon, pixel size and the colour's ARGB value, and nothing removes them.
    /// Every caller asking for the same key gets the same Bitmap instance, so a caller that
    /// disposes or draws onto a returned bitmap changes it for everyone else.
    /// </summary>
    private static readonly ConcurrentDictionary<(AppIcon, int, int), Bitmap> Cache = new();

    /// <summary>
    /// The size is used for both width and height. A size of zero or less makes the Bitmap
    /// constructor throw. Under concurrent misses the factory may run more than once for a key, but
    /// every caller receives the single stored bitmap.
    /// </summary>
    public static Bitmap Get(AppIcon icon, int size = 16, Color? color = null)
    {
        // A null colour is resolved to Theme.Text before the key is built. Because the key holds
        // only the ARGB integer, a named colour and an identical literal colour share one cache
        // entry.
        var ink = color ?? Theme.Text;
        // The factory rebuilds everything from the key tuple: Item1 is the icon, Item2 the size
        // and Item3 the ARGB value, which is turned back into a Color.
        return Cache.GetOrAdd((icon, size, ink.ToArgb()), key =>
        {
            // The new bitmap starts fully transparent, so any pixel Paint does not touch stays
            // see-through. Unknown icons therefore come out as empty bitmaps.
            var bmp = new Bitmap(key.Item2, key.Item2);
            using var g = Graphics.FromImage(bmp);
            Draw(g, key.Item1, new RectangleF(0, 0, key.Item2, key.Item2), Color.FromArgb(key.Item3));
            return bmp;
        });
    }

    /// <summary>
    /// A 32 px icon in the dark accent colour. It shares cache entries with any Get call that uses
    /// the same size and colour.
    /// </summary>
    public static Bitmap Large(AppIcon icon) => Get(icon, 32, Theme.AccentDark);

    /// <summary>
    /// A 16 px counterpart of Large, using the same accent colour and the same cache.
    /// </summary>
    public static Bitmap Small(AppIcon icon) => Get(icon, 16, Theme.AccentDark);

    /// <summary>Draws an icon into the given rect (sizes up smoothly).</summary>
    public static void Draw(Graphics g, AppIcon icon, RectangleF bounds, Color color)
    {
        // The smoothing mode, pixel offset mode and transform below are all part of the saved
        // state. Restoring it in the finally block hands the caller's Graphics back unchanged,
        // even if painting throws.
        var state = g.Save();
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
        g.TranslateTransform(bounds.X, bounds.Y);
        // Both axes use the smaller side, so the icon stays square and sits at the top-left of
        // non-square bounds. For example, bounds of 32x20 give 20/24 ≈ 0.833, and the icon fills
        // only the left 20x20.
        var scale = Math.Min(bounds.Width, bounds.Height) / 24f;
        g.ScaleTransform(scale, scale);
        // The pen width is in grid units and is multiplied by scale on screen. At 16 px the scale
        // is 0.667, giving 1.2/0.667+0.9 = 2.7 units, which is 1.8 px. At 24 px it is 2.1 units,
        // or 2.1 px. At 48 px the formula gives 1.5, so the 1.6 floor applies, giving 3.2 px.
        // Round joins and caps soften polyline corners and the ends of chevrons and ticks.
        using var pen = new Pen(color, Math.Max(1.6f, 1.2f / scale + 0.9f))
        {
            LineJoin = LineJoin.Round,
            StartCap = LineCap.Round,
            EndCap = LineCap.Round
        };
        using var brush = new SolidBrush(color);
        // This brush is the ink colour with its alpha replaced by 48 of 255, about 19% opacity,
        // whatever alpha the ink had. Shapes use it as a faint body fill under their outlines.
        using var soft = new SolidBrush(Color.FromArgb(48, color));
        try
        {
            Paint(g, icon, pen, brush, soft, color);
        }
        finally
        {
            g.Restore(state);
        }
    }

    /// <summary>
    /// The fill is drawn before the outline so the stroke stays on top. The flap is a V from the
    /// two top corners down to the horizontal centre, at 55% of the height. The defaults span x 3
    /// to 21 and y 6 to 19.
    /// </summary>
    private static void Envelope(Graphics g, Pen p, Brush soft, float x = 3, float y = 6, float w = 18, float h = 13)
    {
        g.FillRectangle(soft, x, y, w, h);
        g.DrawRectangle(p, x, y, w, h);
        g.DrawLines(p, new[] { new PointF(x, y), new PointF(x + w / 2, y + h * 0.55f), new PointF(x + w, y) });
    }

    /// <summary>
    /// Each arm reaches r on either side of the centre, so the cross is 2r wide and 2r tall.
    /// </summary>
    private static void Plus(Graphics g, Pen p, float cx, float cy, float r)
    {
        g.DrawLine(p, cx - r, cy, cx + r, cy);
        g.DrawLine(p, cx, cy - r, cx, cy + r);
    }

    /// <summary>
    /// The head strokes leave the tip at ±0.8π (144°) from the shaft direction, so they slant back
    /// along it. For example, a rightward shaft with head 3.5 puts the head ends about 2.83 units
    /// back and 2.06 units above and below the tip. A head of 0 draws both strokes with zero
    /// length, leaving only the shaft.
    /// </summary>
    private static void Arrow(Graphics g, Pen p, PointF from, PointF to, float head = 3.5f)
    {
        g.DrawLine(p, from, to);
        var a = Math.Atan2(to.Y - from.Y, to.X - from.X);
        var h1 = a + Math.PI * 0.8;
        var h2 = a - Math.PI * 0.8;
        g.DrawLine(p, to, new PointF(to.X + (float)(Math.Cos(h1) * head), to.Y + (float)(Math.Sin(h1) * head)));
        g.DrawLine(p, to, new PointF(to.X + (float)(Math.Cos(h2) * head), to.Y + (float)(Math.Sin(h2) * head)));
    }

    /// <summary>
    /// The body covers x 3 to 21 and y 5 to 21, with a header line at y 9.5. Two binder posts at x
    /// 8 and 16 run from y 3 to 6.5 and cross the top edge. Callers draw their day marks below the
    /// header.
    /// </summary>
    private static void CalendarBase(Graphics g, Pen p, Brush soft)
    {
        g.FillRectangle(soft, 3, 5, 18, 16);
        g.DrawRectangle(p, 3, 5, 18, 16);
        g.DrawLine(p, 3, 9.5f, 21, 9.5f);
        g.DrawLine(p, 8, 3, 8, 6.5f);
        g.DrawLine(p, 16, 3, 16, 6.5f);
    }

    /// <summary>
    /// The head is a circle of diameter 7s whose top edge sits at 'top'. The shoulders are an arc
    /// of a 14s by 11s ellipse starting 8.5s lower. GDI+ measures angles clockwise from the x axis,
    /// so the sweep from 200° to 340° traces the upper curve of that ellipse.
    /// </summary>
    private static void Person(Graphics g, Pen p, Brush soft, float cx, float top, float s = 1f)
    {
        g.FillEllipse(soft, cx - 3.5f * s, top, 7f * s, 7f * s);
        g.DrawEllipse(p, cx - 3.5f * s, top, 7f * s, 7f * s);
        g.DrawArc(p, cx - 7f * s, top + 8.5f * s, 14f * s, 11f * s, 200, 140);
    }

    /// <summary>
    /// The outline starts with a tab from x 3 to 9, slopes down to y 8 at x 11, and encloses a body
    /// down to y 19.
    /// </summary>
    private static void Folder(Graphics g, Pen p, Brush soft)
    {
        var pts = new[] { new PointF(3, 6), new PointF(9, 6), new PointF(11, 8), new PointF(21, 8), new PointF(21, 19), new PointF(3, 19) };
        g.FillPolygon(soft, pts);
        g.DrawPolygon(p, pts);
    }

    /// <summary>
    /// The pole runs the full height at x 6. The pennant has a notch pointing inward at (15.5,
    /// 8.5), and its fill brush is supplied by the caller.
    /// </summary>
    private static void Flag(Graphics g, Pen p, Brush fill)
    {
        g.DrawLine(p, 6, 3, 6, 21);
        var pts = new[] { new PointF(6, 4), new PointF(19, 4), new PointF(15.5f, 8.5f), new PointF(19, 13), new PointF(6, 13) };
        g.FillPolygon(fill, pts);
        g.DrawPolygon(p, pts);
    }

    /// <summary>
    /// Several enum values share one case and so draw identical shapes. Any icon without a case
    /// draws nothing.
    /// </summary>
    private static void Paint(Graphics g, AppIcon icon, Pen p, Brush b, Brush soft, Color color)
    {
        switch (icon)
        {
            // ---------------- mail ----------------
            case AppIcon.Mail:
            case AppIcon.Read:
            case AppIcon.MailOpen:
                Envelope(g, p, soft);
                break;
            case AppIcon.Unread:
                Envelope(g, p, soft);
                // A solid dot spanning x 16 to 23 and y 2 to 9 sits over the envelope's top-right
                // corner at (21, 6).
                g.FillEllipse(b, 16, 2, 7, 7);
                break;
            case AppIcon.NewMail:
                // The envelope is smaller and shifted left to leave room for the plus sign centred
                // at (19, 5).
                Envelope(g, p, soft, 2, 7, 15, 11);
                Plus(g, p, 19, 5, 3.5f);
                break;

            // ---------------- calendar ----------------
            case AppIcon.Calendar:
            case AppIcon.Month:
                CalendarBase(g, p, soft);
                // This draws a 3 by 4 grid of 1.8-unit squares. Columns start at 5.5, 9.3, 13.1
                // and 16.9, and rows at 11.5, 14.7 and 17.9, so the last square ends at (18.7,
                // 19.7), inside the body edge at 21.
                for (int r = 0; r < 3; r++)
                {
                    for (int cdx = 0; cdx < 4; cdx++)
                    {
                        g.FillRectangle(b, 5.5f + cdx * 3.8f, 11.5f + r * 3.2f, 1.8f, 1.8f);
                    }
                }
                break;
            case AppIcon.Today:
            case AppIcon.Day:
                CalendarBase(g, p, soft);
                g.FillRectangle(b, 9, 12, 6, 6);
                break;
            case AppIcon.Week:
            case AppIcon.WorkWeek:
                CalendarBase(g, p, soft);
                // Week draws five bars spaced 3.1 apart, the last ending at 19.7. WorkWeek draws
                // four bars spaced 3.8 apart, ending at 18.7.
                for (int dd = 0; dd < (icon == AppIcon.Week ? 5 : 4); dd++)
                {
                    g.FillRectangle(b, 5.5f + dd * (icon == AppIcon.Week ? 3.1f : 3.8f), 12, 1.8f, 7);
                }
                break;

            // ---------------- people ----------------
            case AppIcon.Contacts:
            case AppIcon.People:
                // The second figure is smaller, placed to the right and starting lower, so it
                // reads as standing behind the first.
                Person(g, p, soft, 9f, 4f, 0.9f);
                Person(g, p, soft, 16.5f, 6f, 0.75f);
                break;
            case AppIcon.Account:
            case AppIcon.Person:
                Person(g, p, soft, 12f, 3f, 1.1f);
                break;

            // ---------------- tasks / notes ----------------
            case AppIcon.Tasks:
            case AppIcon.List:
                // Two checkbox rows are drawn, and only the top box gets a tick.
                g.DrawRectangle(p, 3, 4, 5, 5);
                g.DrawLines(p, new[] { new PointF(4, 6.5f), new PointF(5.3f, 8f), new PointF(7.5f, 5f) });
                g.DrawLine(p, 11, 6.5f, 21, 6.5f);
                g.DrawRectangle(p, 3, 14, 5, 5);
                g.DrawLine(p, 11, 16.5f, 21, 16.5f);
                break;
            case AppIcon.Notes:
                var note = new[] { new PointF(4, 3), new PointF(20, 3), new PointF(20, 15), new PointF(14, 21), new PointF(4, 21) };
                g.FillPolygon(soft, note);
                g.DrawPolygon(p, note);
                // This fold line marks the cut bottom-right corner of the note polygon.
                g.DrawLines(p, new[] { new PointF(20, 15), new PointF(14, 15), new PointF(14, 21) });
                g.DrawLine(p, 7, 8, 16, 8);
                g.DrawLine(p, 7, 11.5f, 14, 11.5f);
                break;
            case AppIcon.NewItem:
            case AppIcon.Plus:
                Plus(g, p, 12, 12, 7);
                break;

            // ---------------- verbs ----------------
            case AppIcon.Reply:
                g.DrawBezier(p, 20, 18, 19, 11, 14, 9, 5, 9);
                // With a head of 0, Arrow draws only a short straight stroke from x 8 to 4. It
                // links the curve's end at (5, 9) to the chevron tip at (4.5, 9).
                Arrow(g, p, new PointF(8, 9), new PointF(4, 9), 0);
                g.DrawLines(p, new[] { new PointF(9, 4.5f), new PointF(4.5f, 9), new PointF(9, 13.5f) });
                break;
            case AppIcon.ReplyAll:
                g.DrawBezier(p, 21, 18, 20, 11, 16, 9, 9, 9);
                // The two chevrons are the same shape, offset 5 units horizontally.
                g.DrawLines(p, new[] { new PointF(12, 4.5f), new PointF(7.5f, 9), new PointF(12, 13.5f) });
                g.DrawLines(p, new[] { new PointF(7, 4.5f), new PointF(2.5f, 9), new PointF(7, 13.5f) });
                break;
            case AppIcon.Forward:
                g.DrawBezier(p, 4, 18, 5, 11, 10, 9, 19, 9);
                g.DrawLines(p, new[] { new PointF(15, 4.5f), new PointF(19.5f, 9), new PointF(15, 13.5f) });
                break;
            case AppIcon.Delete:
            case AppIcon.Trash:
                g.DrawLine(p, 4, 6, 20, 6);
                g.DrawLines(p, new[] { new PointF(9, 6), new PointF(9.5f, 3.5f), new PointF(14.5f, 3.5f), new PointF(15, 6) });
                // The fill and the outline use the same four points, so the tinted body lines up
                // exactly with its stroke.
                g.FillPolygon(soft, new[] { new PointF(6, 6), new PointF(18, 6), new PointF(17, 21), new PointF(7, 21) });
                g.DrawPolygon(p, new[] { new PointF(6, 6), new PointF(18, 6), new PointF(17, 21), new PointF(7, 21) });
                g.DrawLine(p, 10, 10, 10, 17);
                g.DrawLine(p, 14, 10, 14, 17);
                break;
            case AppIcon.Archive:
                g.FillRectangle(soft, 3, 4, 18, 5);
                g.DrawRectangle(p, 3, 4, 18, 5);
                g.DrawRectangle(p, 4.5f, 9, 15, 11);
                g.DrawLine(p, 10, 13, 14, 13);
                break;
            case AppIcon.Move:
                Folder(g, p, soft);
                // The arrow runs across the folder body, from x 8 to 17 at y 13.5.
                Arrow(g, p, new PointF(8, 13.5f), new PointF(17, 13.5f), 3.5f);
                break;
            case AppIcon.Copy:
                g.DrawRectangle(p, 8, 8, 12, 13);
                // The back sheet is an open polyline that stops where it would meet the front
                // rectangle, so no line shows through the front sheet.
                g.DrawLines(p, new[] { new PointF(5, 17), new PointF(4, 17), new PointF(4, 3), new PointF(16, 3), new PointF(16, 5) });
                break;
            case AppIcon.Flag:
                // The flag's pennant is filled with the translucent brush rather than the solid
                // one.
                Flag(g, p, soft);
                break;
            case AppIcon.FlagComplete:
                g.DrawEllipse(p, 3, 3, 18, 18);
                g.DrawLines(p, new[] { new PointF(7.5f, 12), new PointF(10.5f, 15.5f), new PointF(16.5f, 8.5f) });
                break;
            case AppIcon.Check:
            case AppIcon.Accept:
                g.DrawLines(p, new[] { new PointF(4.5f, 12.5f), new PointF(9.5f, 17.5f), new PointF(19.5f, 6.5f) });
                break;
            case AppIcon.Close:
            case AppIcon.Decline:
                g.DrawLine(p, 6, 6, 18, 18);
                g.DrawLine(p, 18, 6, 6, 18);
                break;
            case AppIcon.Tentative:
                g.DrawEllipse(p, 3, 3, 18, 18);
                g.DrawBezier(p, 9, 9.5f, 9, 5.5f, 15, 5.5f, 15, 9.5f);
                g.DrawBezier(p, 15, 9.5f, 15, 12, 12, 12, 12, 14.5f);
                g.FillEllipse(b, 11, 16.5f, 2.2f, 2.2f);
                break;
            case AppIcon.Sync:
            case AppIcon.Refresh:
                // Two 150° arcs leave gaps from 350° to 20° and from 170° to 200°. The arrowheads
                // drawn next sit at those breaks.
                g.DrawArc(p, 4, 4, 16, 16, 200, 150);
                g.DrawArc(p, 4, 4, 16, 16, 20, 150);
                g.DrawLines(p, new[] { new PointF(18.5f, 3.5f), new PointF(19, 8), new PointF(14.5f, 8) });
                g.DrawLines(p, new[] { new PointF(5.5f, 20.5f), new PointF(5, 16), new PointF(9.5f, 16) });
                break;
            case AppIcon.Search:
                g.DrawEllipse(p, 4, 4, 12, 12);
                g.DrawLine(p, 14.5f, 14.5f, 20, 20);
                break;
            case AppIcon.Folder:
                Folder(g, p, soft);
                break;
            case AppIcon.FolderAdd:
                Folder(g, p, soft);
                Plus(g, p, 12, 13.5f, 3);
                break;
            case AppIcon.Inbox:
                g.FillRectangle(soft, 3, 5, 18, 15);
                g.DrawRectangle(p, 3, 5, 18, 15);
                g.DrawLines(p, new[] { new PointF(3, 13), new PointF(8, 13), new PointF(9.5f, 16), new PointF(14.5f, 16), new PointF(16, 13), new PointF(21, 13) });
                break;
            case AppIcon.Sent:
                g.FillPolygon(soft, new[] { new PointF(3, 11), new PointF(21, 3), new PointF(15, 21), new PointF(11, 13) });
                g.DrawPolygon(p, new[] { new PointF(3, 11), new PointF(21, 3), new PointF(15, 21), new PointF(11, 13) });
                g.DrawLine(p, 11, 13, 21, 3);
                break;
            case AppIcon.Drafts:
            case AppIcon.Draft:
            case AppIcon.Edit:
            case AppIcon.Signature:
                g.DrawPolygon(p, new[] { new PointF(15, 4), new PointF(20, 9), new PointF(9, 20), new PointF(4, 20), new PointF(4, 15) });
                g.DrawLine(p, 13, 6, 18, 11);
                if (icon == AppIcon.Signature)
                {
                    g.DrawBezier(p, 12, 21, 15, 18, 17, 22, 21, 19);
                }
                break;
            case AppIcon.Outbox:
                g.FillRectangle(soft, 3, 9, 18, 11);
                g.DrawRectangle(p, 3, 9, 18, 11);
                Arrow(g, p, new PointF(12, 15), new PointF(12, 2.5f), 3.5f);
                break;
            case AppIcon.Junk:
                g.DrawEllipse(p, 3, 3, 18, 18);
                g.DrawLine(p, 6.5f, 6.5f, 17.5f, 17.5f);
                break;
            case AppIcon.Settings:
                // Eight teeth are placed at 45° steps around (12, 12), each running from radius
                // 6.5 to 9.5. The body circle is then filled and outlined over their inner ends.
                for (int t = 0; t < 8; t++)
                {
                    var ang = t * Math.PI / 4;
                    g.DrawLine(p, 12 + (float)Math.Cos(ang) * 6.5f, 12 + (float)Math.Sin(ang) * 6.5f,
                                    12 + (float)Math.Cos(ang) * 9.5f, 12 + (float)Math.Sin(ang) * 9.5f);
                }
                g.FillEllipse(soft, 5.5f, 5.5f, 13, 13);
                g.DrawEllipse(p, 5.5f, 5.5f, 13, 13);
                g.DrawEllipse(p, 9.5f, 9.5f, 5, 5);
                break;
            case AppIcon.Rules:
            case AppIcon.Filter:
                g.FillPolygon(soft, new[] { new PointF(3, 4), new PointF(21, 4), new PointF(14, 12), new PointF(14, 20), new PointF(10, 18), new PointF(10, 12) });
                g.DrawPolygon(p, new[] { new PointF(3, 4), new PointF(21, 4), new PointF(14, 12), new PointF(14, 20), new PointF(10, 18), new PointF(10, 12) });
                break;
            case AppIcon.Category:
                g.FillPolygon(soft, new[] { new PointF(3, 3), new PointF(12, 3), new PointF(21, 12), new PointF(12, 21), new PointF(3, 12) });
                g.DrawPolygon(p, new[] { new PointF(3, 3), new PointF(12, 3), new PointF(21, 12), new PointF(12, 21), new PointF(3, 12) });
                g.FillEllipse(b, 6.5f, 6.5f, 3, 3);
                break;
            case AppIcon.Attachment:
                g.DrawLines(p, new[] { new PointF(16, 7), new PointF(16, 16) });
                g.DrawArc(p, 8, 12, 8, 8, 0, 180);
                g.DrawLine(p, 8, 16, 8, 6);
                g.DrawArc(p, 8, 2, 5.5f, 5.5f, 180, 180);
                g.DrawLine(p, 13.5f, 5, 13.5f, 15);
                g.DrawArc(p, 10.7f, 13.5f, 2.8f, 2.8f, 0, 180);
                break;
            case AppIcon.Print:
                g.DrawRectangle(p, 7, 3, 10, 5);
                g.FillRectangle(soft, 3, 8, 18, 9);
                g.DrawRectangle(p, 3, 8, 18, 9);
                // The paper is filled with opaque white, not a shade of the ink colour. It covers
                // the lower part of the tinted printer body whatever ink or background is used.
                g.FillRectangle(Brushes.White, 7, 14, 10, 7);
                g.DrawRectangle(p, 7, 14, 10, 7);
                break;
            case AppIcon.ChevronLeft:
                g.DrawLines(p, new[] { new PointF(15, 5), new PointF(8, 12), new PointF(15, 19) });
                break;
            case AppIcon.ChevronRight:
                g.DrawLines(p, new[] { new PointF(9, 5), new PointF(16, 12), new PointF(9, 19) });
                break;
            case AppIcon.ChevronDown:
                g.DrawLines(p, new[] { new PointF(5, 9), new PointF(12, 16), new PointF(19, 9) });
                break;
            case AppIcon.Save:
            case AppIcon.Database:
                // Save and Database share one case and split here on the icon value.
                if (icon == AppIcon.Database)
                {
                    g.FillEllipse(soft, 4, 3, 16, 6);
                    g.DrawEllipse(p, 4, 3, 16, 6);
                    g.DrawLine(p, 4, 6, 4, 18);
                    g.DrawLine(p, 20, 6, 20, 18);
                    // Arcs from 0° to 180° are the lower halves of their ellipses. This one forms
                    // the bottom rim, and the next forms a middle band at y 12.
                    g.DrawArc(p, 4, 15, 16, 6, 0, 180);
                    g.DrawArc(p, 4, 9, 16, 6, 0, 180);
                }
                else
                {
                    g.FillRectangle(soft, 4, 4, 16, 16);
                    g.DrawRectangle(p, 4, 4, 16, 16);
                    g.DrawRectangle(p, 8, 4, 8, 5);
                    g.DrawRectangle(p, 7, 13, 10, 7);
                }
                break;
            case AppIcon.Bell:
                // The translucent fill is a plain rectangle standing in for the bell's body. The
                // two Bézier curves drawn next give the rounded outline.
                g.FillPolygon(soft, new[] { new PointF(6, 17), new PointF(6, 10), new PointF(18, 10), new PointF(18, 17) });
                g.DrawBezier(p, 6, 17, 6, 12, 6, 5, 12, 5);
                g.DrawBezier(p, 12, 5, 18, 5, 18, 12, 18, 17);
                g.DrawLine(p, 4, 17, 20, 17);
                g.DrawArc(p, 10, 17, 4, 4, 0, 180);
                break;
            case AppIcon.Clock:
                g.DrawEllipse(p, 3, 3, 18, 18);
                g.DrawLines(p, new[] { new PointF(12, 7), new PointF(12, 12), new PointF(16, 14) });
                break;
            case AppIcon.Location:
                g.FillEllipse(soft, 5, 2, 14, 14);
                // The two mirrored Bézier curves meet at the top (12, 2) and at the pin's point
                // (12, 22).
                g.DrawBezier(p, 12, 22, 4, 14, 4, 2, 12, 2);
                g.DrawBezier(p, 12, 2, 20, 2, 20, 14, 12, 22);
                g.DrawEllipse(p, 9.5f, 6.5f, 5, 5);
                break;
            case AppIcon.Phone:
                g.DrawBezier(p, 6, 3, 2, 8, 12, 22, 21, 18);
                g.DrawLine(p, 6, 3, 9, 7.5f);
                g.DrawLine(p, 21, 18, 16.5f, 15);
                break;
            case AppIcon.Import:
                g.DrawLines(p, new[] { new PointF(4, 14), new PointF(4, 20), new PointF(20, 20), new PointF(20, 14) });
                Arrow(g, p, new PointF(12, 3), new PointF(12, 15), 3.5f);
                break;
            case AppIcon.Export:
                g.DrawLines(p, new[] { new PointF(4, 14), new PointF(4, 20), new PointF(20, 20), new PointF(20, 14) });
                Arrow(g, p, new PointF(12, 15), new PointF(12, 3), 3.5f);
                break;
            case AppIcon.NewWindow:
                g.DrawRectangle(p, 3, 6, 14, 14);
                g.DrawLines(p, new[] { new PointF(8, 3), new PointF(21, 3), new PointF(21, 16) });
                break;
            case AppIcon.Info:
                g.DrawEllipse(p, 3, 3, 18, 18);
                g.DrawLine(p, 12, 11, 12, 17);
                g.FillEllipse(b, 10.8f, 6.5f, 2.4f, 2.4f);
                break;
            case AppIcon.Warning:
                g.FillPolygon(soft, new[] { new PointF(12, 3), new PointF(22, 20), new PointF(2, 20) });
                g.DrawPolygon(p, new[] { new PointF(12, 3), new PointF(22, 20), new PointF(2, 20) });
                g.DrawLine(p, 12, 9, 12, 14);
                g.FillEllipse(b, 10.9f, 16, 2.2f, 2.2f);
                break;
            case AppIcon.Recurrence:
                // The 280° sweep leaves a gap from 310° to 30°, on the right side, where the
                // arrowhead is drawn.
                g.DrawArc(p, 4, 4, 16, 16, 30, 280);
                g.DrawLines(p, new[] { new PointF(20.5f, 9), new PointF(19.5f, 4.5f), new PointF(15, 6) });
                break;
            case AppIcon.Private:
                g.DrawRectangle(p, 5, 11, 14, 10);
                // The shackle is the upper half of an ellipse spanning x 8 to 16 and y 4 to 16. It
                // ends at y 10, just above the body's top edge at y 11.
                g.DrawArc(p, 8, 4, 8, 12, 180, 180);
                break;
            case AppIcon.ImportanceHigh:
                g.DrawLine(p, 12, 3, 12, 15);
                g.FillEllipse(b, 10.5f, 18, 3, 3);
                break;
            case AppIcon.ImportanceLow:
                Arrow(g, p, new PointF(12, 3), new PointF(12, 20), 3.5f);
                break;
            case AppIcon.Meeting:
                CalendarBase(g, p, soft);
                Person(g, p, soft, 12f, 11f, 0.55f);
                break;
            case AppIcon.Globe:
                g.DrawEllipse(p, 3, 3, 18, 18);
                g.DrawEllipse(p, 8, 3, 8, 18);
                g.DrawLine(p, 3, 12, 21, 12);
                break;
            case AppIcon.AutoReply:
                Envelope(g, p, soft, 2, 5, 15, 11);
                g.DrawEllipse(p, 13, 12, 9, 9);
                g.DrawLines(p, new[] { new PointF(17.5f, 14), new PointF(17.5f, 16.5f), new PointF(19.5f, 17.5f) });
                break;
            case AppIcon.Profile:
                Person(g, p, soft, 9f, 4f, 0.9f);
                g.DrawRectangle(p, 15, 12, 6, 8);
                break;
            case AppIcon.Star:
                // The ten vertices alternate between an outer radius of 9.5 and an inner radius of
                // 4, stepping 36° from the top. For example, i=0 gives (12, 3) and i=1 gives about
                // (14.35, 9.26). The centre is set at y 12.5 to balance the figure vertically.
                var star = new PointF[10];
                for (int i = 0; i < 10; i++)
                {
                    var rad = i % 2 == 0 ? 9.5f : 4f;
                    var ang = -Math.PI / 2 + i * Math.PI / 5;
                    star[i] = new PointF(12 + (float)Math.Cos(ang) * rad, 12.5f + (float)Math.Sin(ang) * rad);
                }
                g.FillPolygon(soft, star);
                g.DrawPolygon(p, star);
                break;
            case AppIcon.Grid:
                // Four 7.5-unit squares sit in a 2 by 2 layout with a 3-unit gutter, filling x and
                // y from 3 to 21.
                g.DrawRectangle(p, 3f, 3f, 7.5f, 7.5f);
                g.DrawRectangle(p, 13.5f, 3f, 7.5f, 7.5f);
                g.DrawRectangle(p, 3f, 13.5f, 7.5f, 7.5f);
                g.DrawRectangle(p, 13.5f, 13.5f, 7.5f, 7.5f);
                break;
        }
    }
}
