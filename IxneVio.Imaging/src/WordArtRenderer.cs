/*
 * Renders a text string as a supersampled WordArt image and returns PNG bytes together with the
 * image's logical size. Render picks a preset Look, measures the text with the requested font, and
 * sizes a canvas either around straight text or around a 110 degree arc whose length equals the
 * text width. The local Draw helper then paints layers back to front with different paints:
 * extrusion, shadow, outline and fill. The bitmap is drawn at twice the reported width and height.
 */
using System;
using SkiaSharp;

namespace WelnoTix.MailClient.IxneVio.Imaging;

/// <summary>
/// Draws WordArt-style text looks and shapes - gradient fills, outlines, shadows and glows, extrusion and
/// text on an arc - returning a transparent PNG.
/// </summary>
public static class WordArtRenderer
{
    /// <summary>Supersampling factor, so the glyph edges (and soft shadows) stay smooth against square pixels.</summary>
    private const int Scale = 2;

    /// <summary>Preset looks, picked by the spec's style index.</summary>
    private static readonly Look[] Looks =
    [
        new("#4472C4", "#1F3864", null, 0, "#80000000", 3, null, 0), new("#F4B183", "#C55A11", "#843C0C", 1.5f, "#60000000", 3, null, 0),
        new("#FFE699", "#BF8F00", "#7F6000", 1.5f, "#60000000", 2, null, 0), new("#FF4D4D", "#8E44AD", null, 0, "#60000000", 3, null, 0),
        new("#F2F2F2", "#7F7F7F", "#404040", 1.5f, "#70000000", 3, null, 0), new("#FFD966", "#E03C00", null, 0, "#80FF6A00", 8, null, 0),
        new("#FFFFFF", "#CCFFFF", "#00B0F0", 2.5f, "#FF00B0F0", 10, null, 0), new("#262626", null, null, 0, "#80000000", 5, null, 0),
        new("#FFFFFF", null, "#0F6CBD", 3, null, 0, null, 0), new("#70AD47", "#548235", null, 0, null, 0, "#385723", 6),
        new("#BDD7EE", "#F8CBAD", "#8497B0", 1.5f, null, 0, null, 0), new("#000000", null, "#FFFFFF", 3, "#FF000000", 0, null, 0)
    ];

    /// <summary>
    /// Number of preset looks; Render clamps any out-of-range style index into 0..StyleCount-1.
    /// </summary>
    public static int StyleCount => Looks.Length;

    public static byte[] Render(WordArtSpec spec, out int width, out int height)
    {
        var look = Looks[Math.Clamp(spec.Style, 0, Looks.Length - 1)];
        var text = string.IsNullOrEmpty(spec.Text) ? " " : spec.Text;
        // The size is clamped before supersampling, so a requested 300 becomes 200 and then 400
        // pixels on the bitmap.
        var fontPx = Math.Clamp(spec.Size, 12, 200) * Scale;

        var style = new SKFontStyle(spec.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
            spec.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
        using var typeface = SKTypeface.FromFamilyName(spec.Family, style) ?? SKTypeface.Default;
        using var font = new SKFont(typeface, fontPx);

        var textWidth = font.MeasureText(text);
        font.GetFontMetrics(out var metrics);
        // The margin grows with every effect that spills past the glyphs; for look 0 it is
        // (0+3+0+4)*2+6 = 20 pixels on each side.
        var margin = (look.StrokeWidth + look.Blur + look.Depth + 4) * Scale + 6;
        var textHeight = metrics.Descent - metrics.Ascent;

        SKPath? path = null;
        float canvasW, canvasH, baseline;
        if (spec.Shape == WordArtShape.Straight)
        {
            canvasW = textWidth + 2 * margin;
            canvasH = textHeight + 2 * margin;
            // Ascent is negative, so the baseline sits below the top margin by the font's ascent.
            baseline = margin - metrics.Ascent;
        }
        else
        {
            // the path is a 110 degree arc whose length matches the text width
            const float sweep = 110f * (float)Math.PI / 180f;
            // Dividing the width by the sweep in radians makes the arc length equal the text
            // width; for a width of 192 the radius is about 100, the chord about 164 and the sag
            // about 43.
            var arcRadius = textWidth / sweep;
            var arcChord = 2 * arcRadius * (float)Math.Sin(sweep / 2);
            var arcSag = arcRadius * (1 - (float)Math.Cos(sweep / 2));

            canvasW = Math.Max(arcChord, textWidth * 0.6f) + 2 * textHeight + 2 * margin;
            canvasH = arcSag + textHeight * 1.3f + 2 * margin;

            // For ArchUp the top of the circle lands at margin plus 0.9 text heights. For ArchDown
            // the arc's two ends land at that same height.
            var center = new SKPoint(canvasW / 2, spec.Shape == WordArtShape.ArchUp
                ? margin + textHeight * 0.9f + arcRadius                       // centre below, arc bulging upwards
                : margin + textHeight * 0.9f - arcRadius * (float)Math.Cos(sweep / 2)); // centre above, arc bulging downwards
            path = new SKPath();
            var oval = new SKRect(center.X - arcRadius, center.Y - arcRadius, center.X + arcRadius, center.Y + arcRadius);
            // y grows down, so 215..325 is the top of the circle and 145..35 the bottom
            if (spec.Shape == WordArtShape.ArchUp) path.AddArc(oval, 215, 110);
            else path.AddArc(oval, 145, -110);
            // Unused on the arc path, because Draw places text along the path instead.
            baseline = 0;
        }

        // The reported size is the bitmap size divided by Scale, rounded up, so the caller can
        // show the image at its logical size.
        width = (int)Math.Ceiling(canvasW / Scale);
        height = (int)Math.Ceiling(canvasH / Scale);

        using var bitmap = new SKBitmap((int)Math.Ceiling(canvasW), (int)Math.Ceiling(canvasH));
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Transparent);

            // extrusion first (it sits behind everything), as stacked copies offset diagonally
            if (look.Extrude != null)
            {
                using var p = new SKPaint { Color = SKColor.Parse(look.Extrude), IsAntialias = true };
                // Copies are drawn from the farthest offset to the nearest, so nearer copies cover
                // farther ones; with Depth 6 that is 12 copies, offset from 8.4 down to 0.7.
                for (var d = look.Depth * 2; d >= 1; d--)
                    Draw(p, d * 0.7f, d * 0.7f);
            }

            // then the shadow under the main text
            if (look.Shadow != null)
            {
                using var p = new SKPaint { Color = SKColor.Parse(look.Shadow), IsAntialias = true };
                // The blur sigma is half the scaled Blur value, and the shadow is moved 6 pixels
                // when blurred and 4 when sharp.
                if (look.Blur > 0) p.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, look.Blur * Scale / 2f);
                var depth = (look.Blur > 0 ? 3 : 2) * Scale;
                Draw(p, depth, depth);
            }

            // outline
            if (look.Stroke != null && look.StrokeWidth > 0)
            {
                // The stroke is centred on the glyph outline and the fill drawn later covers its
                // inner half. Doubling the width leaves a visible outline of about StrokeWidth
                // times Scale.
                using var p = new SKPaint { Color = SKColor.Parse(look.Stroke), IsAntialias = true, Style = SKPaintStyle.Stroke,
                    StrokeWidth = look.StrokeWidth * Scale * 2, StrokeJoin = SKStrokeJoin.Round };
                Draw(p, 0, 0);
            }

            // fill
            using var fill = new SKPaint { IsAntialias = true, Color = SKColor.Parse(look.Top) };
            // The gradient runs vertically between the top and bottom margins and clamps beyond
            // them.
            if (look.Bottom != null)
                fill.Shader = SKShader.CreateLinearGradient(new SKPoint(0, margin), new SKPoint(0, canvasH - margin),
                    [SKColor.Parse(look.Top), SKColor.Parse(look.Bottom)], null, SKShaderTileMode.Clamp);
            Draw(fill, 0, 0);

            // Captures the canvas, font, text and path, so it can only be called inside this
            // block, before the path is disposed.
            void Draw(SKPaint paint, float dx, float dy)
            {
                if (path == null)
                    canvas.DrawText(text, margin + dx, baseline + dy, SKTextAlign.Left, font, paint);
                else
                {
                    // Offsets a copy, so every layer starts from the same untouched arc.
                    using var p = new SKPath(path);
                    p.Offset(dx, dy);
                    using var measure = new SKPathMeasure(p);
                    // Centres the text along the path; the value is held at 0 when the text is
                    // longer than the path.
                    var offset = Math.Max(0, (measure.Length - textWidth) / 2);
                    canvas.DrawTextOnPath(text, p, offset, 0, font, paint);
                }
            }
        }

        path?.Dispose();
        using var image = SKImage.FromBitmap(bitmap);
        using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
        return encoded.ToArray();
    }

    /// <summary>
    /// One preset. A null Bottom means a flat fill, a null Stroke means no outline, and a null
    /// Shadow or Extrude means no such layer. Depth sets the number of extrusion copies.
    /// </summary>
    private sealed record Look(
        string Top, string? Bottom, string? Stroke, float StrokeWidth,
        string? Shadow, float Blur, string? Extrude, int Depth);
}
