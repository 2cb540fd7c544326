/*
 * Rewrites every img tag whose src is a base64 data URI for PNG, JPEG, GIF or BMP so the image is
 * resampled down to its displayed width times a scale factor. Shrink hands each matched tag to
 * ShrinkTag, which decodes the bitmap with SkiaSharp, derives the display width from style or
 * attribute sizes, draws a scaled copy and re-encodes it as PNG or, when it is fully opaque and
 * smaller, as JPEG. The new data URI replaces the old one only when its bytes are fewer than the
 * original's. Any exception leaves that tag as it was.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using WelnoTix.MailClient.IxneVio.Services;
using SkiaSharp;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Verkleinert eingebettete Bilder im HTML auf ihre angezeigte Größe.
/// <para>Kleine GIFs (unter 4 KB) und Bilder unter 2 px bleiben unangetastet.
/// Ein Bild wird nur ersetzt, wenn das Ergebnis kleiner ist als das Original.</para></summary>
internal static partial class TransferImages
{
    /// <summary>Anzeigebreite, wenn das Bild keine deklarierte Breite hat.</summary>
    private const int DefaultWidth = 600;

    /// <summary>
    /// Matches a whole img tag up to the first closing angle bracket; the other patterns then
    /// search only inside that text.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("<img\\b[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex ImgTag();
    /// <summary>
    /// Group 1 is the image subtype and group 2 the base64 payload up to the closing double quote;
    /// a src that is unquoted or in single quotes does not match, so the tag stays unchanged.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("src\\s*=\\s*\"data:image/(png|jpe?g|gif|bmp);base64,([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex DataSrc();
    /// <summary>
    /// The lookahead rejects a number followed by a digit, dot or percent sign, so width="50%" or
    /// width="1.5" yields no attribute width.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("\\bwidth\\s*=\\s*\"?(\\d+)(?![\\d.%])", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex WidthAttribute();
    [System.Text.RegularExpressions.GeneratedRegex("\\bheight\\s*=\\s*\"?(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex HeightAttribute();
    /// <summary>
    /// A semicolon, quote or whitespace must come before width, so properties such as max-width do
    /// not match; only px values count.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("[;\"\\s]width\\s*:\\s*(\\d+(?:\\.\\d+)?)px", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex WidthStyle();
    [System.Text.RegularExpressions.GeneratedRegex("[;\"\\s]height\\s*:\\s*(\\d+(?:\\.\\d+)?)px", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex HeightStyle();

    /// <summary>HTML mit auf die Anzeige skalierten eingebetteten Bildern.
    /// Was nicht verkleinert werden kann, bleibt unverändert.</summary>
    public static string Shrink(string html, double scale)
        => ImgTag().Replace(html, m =>
        {
            try { return ShrinkTag(m.Value, scale); }
            catch (Exception ex)
            {
                // Ein Bild, das sich nicht verkleinern lässt, bleibt wie es ist.
                Log.Info("Signaturbild verkleinern: " + ex.Message);
                return m.Value;
            }
        });

    private static string ShrinkTag(string tag, double scale)
    {
        var m = DataSrc().Match(tag);
        if (!m.Success) return tag;
        // The payload is decoded before any checks because the final size comparison uses this
        // decoded byte count.
        var data = Convert.FromBase64String(m.Groups[2].Value);
        using var bitmap = SKBitmap.Decode(data);
        if (bitmap == null) return tag;
        bool gif = m.Groups[1].Value.Equals("gif", StringComparison.OrdinalIgnoreCase);
        // && binds tighter than ||, so the 4096-byte limit applies only to GIFs, while images
        // narrower or shorter than 2 px are kept for every type.
        if (bitmap.Width < 2 || bitmap.Height < 2
            || gif && data.Length < 4096) return tag;

        // Die vom Absender deklarierte Anzeigebreite (Style vor Attribut).
        // Ohne Breite folgt sie aus der Höhe und dem Seitenverhältnis.
        double? width = Number(WidthStyle(), tag) ?? Number(WidthAttribute(), tag);
        double? height = Number(HeightStyle(), tag) ?? Number(HeightAttribute(), tag);
        // Example: with no width, height 100 and a 400×200 bitmap give 100·400/200 = 200; with
        // neither size, a 1000 px wide bitmap gives 600.
        double display = width
            ?? (height is { } h
                ? h * bitmap.Width / bitmap.Height
                : Math.Min(bitmap.Width, DefaultWidth));
        // Example: declared width 300 at scale 2 gives 600, so a 1200×800 bitmap becomes 600×400,
        // while a 500 px wide bitmap keeps its width but is still redrawn and re-encoded.
        int target = (int)Math.Ceiling(display * scale);
        if (target >= bitmap.Width) target = bitmap.Width;  // nie vergrößern

        // Das Seitenverhältnis des Bildes gewinnt. Mind. ein Pixel, sonst ist
        // das Ziel nicht zu zeichnen.
        int targetHeight = Math.Max(1,
            (int)Math.Round((double)bitmap.Height * target / bitmap.Width));
        // Rgba8888 with unpremultiplied alpha keeps the alpha channel that HasTransparency reads
        // afterwards.
        using var scaled = new SKBitmap(new SKImageInfo(target, targetHeight,
            SKColorType.Rgba8888, SKAlphaType.Unpremul));
        using (var canvas = new SKCanvas(scaled))
        using (var source = SKImage.FromBitmap(bitmap))
        using (var paint = new SKPaint { IsAntialias = true })
        {
            canvas.Clear(SKColors.Transparent);
            // Draws the whole source into the target rectangle with Mitchell cubic resampling; the
            // canvas is disposed before the bitmap is encoded.
            canvas.DrawImage(source, new SKRect(0, 0, target, targetHeight),
                new SKSamplingOptions(SKCubicResampler.Mitchell), paint);
        }

        byte[] png = Encode(scaled, SKEncodedImageFormat.Png, 100);
        string type = "png";
        byte[] encoded = png;
        // JPEG is tried only when every pixel is fully opaque, since Jpeg flattens onto white, and
        // it is chosen only when strictly smaller than the PNG.
        if (!HasTransparency(scaled))
        {
            byte[] jpeg = Jpeg(scaled);
            if (jpeg.Length < png.Length) { type = "jpeg"; encoded = jpeg; }
        }
        // The comparison is against the decoded original bytes, not the length of the base64 text.
        if (encoded.Length >= data.Length) return tag;

        string replacement = "src=\"data:image/" + type
            + ";base64," + Convert.ToBase64String(encoded) + "\"";
        var result = tag.Replace(m.Value, replacement);
        // Ohne deklarierte Maße die Anzeigebreite ins HTML schreiben.
        if (width == null && height == null && !Regex.IsMatch(tag, "\\bwidth\\s*=", RegexOptions.IgnoreCase))
            result = result.Insert(4, $" width=\"{Math.Min(bitmap.Width, DefaultWidth)}\"");
        return result;
    }

    /// <summary>Die dimensionierende Zahl eines Tag-Attributs.</summary>
    private static double? Number(System.Text.RegularExpressions.Regex regex, string tag)
    {
        // Only group 1 is parsed, with invariant culture so "12.5" reads the same in every locale;
        // zero or unparsable values yield null, so the caller falls back to the next source.
        var m = regex.Match(tag);
        return m.Success && double.TryParse(m.Groups[1].Value,
            NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 0
                ? value : null;
    }

    private static byte[] Encode(SKBitmap bitmap, SKEncodedImageFormat format, int quality)
    {
        using var image = SKImage.FromBitmap(bitmap);
        using SKData data = image.Encode(format, quality);
        return data.ToArray();
    }

    /// <summary>Weiße Fläche statt transparentem Grund.</summary>
    private static byte[] Jpeg(SKBitmap bitmap)
    {
        // Rgb888x with opaque alpha has no alpha channel, so clearing to white fills the
        // background before the bitmap is drawn at the origin.
        using var flattened = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height,
            SKColorType.Rgb888x, SKAlphaType.Opaque));
        using (var canvas = new SKCanvas(flattened))
        {
            canvas.Clear(SKColors.White);
            canvas.DrawBitmap(bitmap, 0, 0);
        }
        return Encode(flattened, SKEncodedImageFormat.Jpeg, 85);
    }

    private static bool HasTransparency(SKBitmap bitmap)
    {
        // Returns at the first pixel with alpha below 255; a fully opaque image has every pixel
        // read.
        for (int y = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++)
                if (bitmap.GetPixel(x, y).Alpha < 255)
                    return true;
        return false;
    }
}
