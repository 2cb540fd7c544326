/*
 * Tests parsing chart input from semicolon-separated text and rendering a column chart to an image
 * whose pixels are then inspected.
 */
using SkiaSharp;
using WelnoTix.MailClient.IxneVio.Imaging;

namespace IxneVio.Imaging.Tests;

public class ChartTests
{
    [Fact]
    public void Parse_ReadsLabelRowAndSeparator()
    {
        var spec = new ChartSpec();
        // The first row names the label column and the series; "Feb;12" lacks a Kosten value,
        // which the asserts expect as 0.
        ChartData.Parse("Monat;Umsatz;Kosten\nJan;10;4\nFeb;12", spec);
        Assert.Equal(["Jan", "Feb"], spec.Categories);
        Assert.Equal(["Umsatz", "Kosten"], spec.Series.Select(s => s.Name));
        Assert.Equal([4d, 0d], spec.Series[1].Values);
    }

    [Fact]
    public void Render_DrawsAColumnChartAtDoubleScale()
    {
        var spec = new ChartSpec { Kind = ChartKind.Column, Width = 300, Height = 200, ShowLegend = false };
        ChartData.Parse("A;5\nB;10", spec);
        using var bitmap = SKBitmap.Decode(ChartRenderer.Render(spec));
        // Render returns encoded image bytes at twice the spec's size, so 300×200 becomes 600×400.
        Assert.Equal((600, 400), (bitmap.Width, bitmap.Height));
        // The first palette colour fills the columns.
        var columnPixels = 0;
        // Sampling every second pixel in both directions checks a quarter of the image, so 1000
        // sampled hits stand for about 4000 pixels.
        for (int x = 0; x < bitmap.Width; x += 2)
            for (int y = 0; y < bitmap.Height; y += 2)
                if (bitmap.GetPixel(x, y) == ChartRenderer.Palette[0]) columnPixels++;
        Assert.True(columnPixels > 1000, $"{columnPixels} column pixels");
    }
}
