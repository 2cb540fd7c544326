/*
 * Maps each note color to paint values: a light background, a stronger header tone, a border
 * derived from the header, a localized name and a small cached swatch image for the color picker.
 * Every lookup uses a switch expression whose default arm is yellow, so any value not listed,
 * yellow included, gets the yellow tones.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using System.Collections.Concurrent;
using System.Drawing.Drawing2D;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Die sechs Notiz-Farben als Zeichenwerte (Haftnotiz-Töne).
/// </summary>
public static class NoteColors
{
    public static Color Back(NoteColor color) => color switch
    {
        NoteColor.Blue => Color.FromArgb(214, 234, 250),
        NoteColor.Green => Color.FromArgb(218, 242, 210),
        NoteColor.Pink => Color.FromArgb(252, 219, 231),
        NoteColor.Purple => Color.FromArgb(232, 220, 246),
        NoteColor.White => Color.FromArgb(252, 252, 250),
        _ => Color.FromArgb(255, 243, 176), // Gelb
    };

    /// <summary>Ton der Überschrift-Leiste; der Selektor-Balken zeigt den vollen Ton.</summary>
    public static Color Header(NoteColor color) => color switch
    {
        NoteColor.Blue => Color.FromArgb(178, 214, 244),
        NoteColor.Green => Color.FromArgb(184, 226, 172),
        NoteColor.Pink => Color.FromArgb(246, 186, 208),
        NoteColor.Purple => Color.FromArgb(208, 190, 236),
        NoteColor.White => Color.FromArgb(232, 234, 232),
        _ => Color.FromArgb(255, 226, 120), // Gelb
    };

    /// <summary>
    /// The border is the header tone darkened by 5 percent, so it follows any change to the header
    /// table.
    /// </summary>
    public static Color Border(NoteColor color) => ControlPaint.Dark(Header(color), 0.05f);

    public static string Name(NoteColor color) => color switch
    {
        NoteColor.Blue => L.T("Blau"),
        NoteColor.Green => L.T("Grün"),
        NoteColor.Pink => L.T("Rosa"),
        NoteColor.Purple => L.T("Lila"),
        NoteColor.White => L.T("Weiß"),
        _ => L.T("Gelb"),
    };

    /// <summary>Um die Abrundung transparentes Farbfeld für den Farb-Selektor –
    /// gecached je Farbe (einmal erzeugte Bilder gehören dem Cache und werden nie
    /// extern entsorgt).</summary>
    public static Bitmap Swatch(NoteColor color)
        => Swatches.GetOrAdd(color, static c =>
        {
            // The bitmap is 16 by 16, with the rounded shape drawn at 1,1 in a 13 by 13 box and
            // the rest left transparent. The outline uses the header tone darkened by 20 percent.
            Bitmap bmp = new(16, 16);
            using Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using GraphicsPath path = Theme.RoundedRect(new Rectangle(1, 1, 13, 13), 3);
            using SolidBrush fill = new(Header(c));
            using Pen border = new(ControlPaint.Dark(Header(c), 0.2f));
            g.FillPath(fill, path);
            g.DrawPath(border, path);
            return bmp;
        });

    /// <summary>
    /// Holds one bitmap per color. When several threads make the first call at the same time,
    /// GetOrAdd may run the factory more than once, but it stores a single result.
    /// </summary>
    private static readonly ConcurrentDictionary<NoteColor, Bitmap> Swatches = new();

    /// <summary>
    /// Holds every NoteColor value, sorted by underlying value.
    /// </summary>
    public static readonly NoteColor[] All = Enum.GetValues<NoteColor>();
}
