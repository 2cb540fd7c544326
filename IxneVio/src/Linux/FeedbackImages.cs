/*
 * Turns image files, raw bytes and window captures into FeedbackAttachment values that fit a byte
 * limit and a longest side of 2560 pixels. FromFile reads the bytes and passes them to FromBytes.
 * FromBytes decodes them through Load and keeps the original bytes when format and size already
 * fit. Otherwise FromBitmap shrinks the image with Scale and re-encodes it with Encode, first as
 * PNG and then as JPEG at falling quality, halving the image while it is still too large. Capture
 * renders a window into a bitmap, and Thumbnail decodes small previews.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Bild-Helfer für das Fehlertool (Kopieren, Einfügen, Anhänge,
/// Bildschirmfoto): Laden, Verkleinern, Kodieren, Fenster aufnehmen.</summary>
public static class FeedbackImages
{
    /// <summary>Längere Kante maximal 2560 Pixel.</summary>
    public const int MaxSide = 2560;

    /// <summary>
    /// Public glob patterns for the same five formats that Extensions lists.
    /// </summary>
    public static readonly string[] Patterns = { "*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp" };
    private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

    /// <summary>
    /// Only the lowercased extension is compared, so "Shot.PNG" matches; the file content is not
    /// read.
    /// </summary>
    public static bool IsImageFile(string path)
        => Extensions.Contains(Path.GetExtension(path).ToLowerInvariant());

    /// <summary>Lädt eine Bilddatei: kleine PNG/JPEG/GIF in passender Größe bleiben als Datei
    /// erhalten, alles andere wird skaliert/umkodiert. Fehlermeldung bei Fehlschlag.</summary>
    public static (FeedbackAttachment? attachment, string? error) FromFile(string path, int maxBytes)
    {
        // Only IOException and UnauthorizedAccessException become an error text; any other
        // exception reaches the caller.
        try
        {
            return FromBytes(File.ReadAllBytes(path), Path.GetFileName(path), maxBytes);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (null, L.T("„{0}“ kann nicht gelesen werden: {1}", Path.GetFileName(path), ex.Message));
        }
    }

    public static (FeedbackAttachment? attachment, string? error) FromBytes(byte[] data, string fileName, int maxBytes)
    {
        using var image = Load(data);
        // Load returns null for any data it cannot decode, so bad data gives this localized error
        // instead of an exception.
        if (image == null)
            return (null, L.T("„{0}“ ist kein unterstütztes Bild (PNG, JPEG, GIF, BMP).", fileName));
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        // Original bytes are kept only for PNG, JPEG or GIF names within maxBytes and at most 2560
        // pixels on the longest side; BMP always goes through FromBitmap. Example: a 3000x2000
        // JPEG of 400 KB with a 1 MB limit is re-encoded because 3000 > 2560.
        if (ext is ".png" or ".jpg" or ".jpeg" or ".gif" && data.Length <= maxBytes
            && Math.Max(image.PixelSize.Width, image.PixelSize.Height) <= MaxSide)
        {
            return (new FeedbackAttachment(fileName, data), null);
        }
        // The extension is dropped because FromBitmap appends .png or .jpg to match the encoding
        // it chooses.
        return (FromBitmap(image, Path.GetFileNameWithoutExtension(fileName), maxBytes), null);
    }

    /// <summary>Bild passend machen: längste Kante höchstens 2560 Pixel, dann als PNG
    /// und mit absinkender JPEG-Qualität kleiner als maxBytes.</summary>
    public static FeedbackAttachment? FromBitmap(Bitmap image, string name, int maxBytes)
    {
        // Renderbilder vorher über PNG neu laden.
        using var source = image is RenderTargetBitmap ? Load(Encode(image, null)) : null;
        using var scaled = Scale(source ?? image, MaxSide);
        var png = Encode(scaled, null);
        if (png.Length <= maxBytes)
            return new FeedbackAttachment(name + ".png", png);
        var side = Math.Max(scaled.PixelSize.Width, scaled.PixelSize.Height);
        // Tries qualities 85, 70, 55 and 40, stopping at the first JPEG that fits or at 40.
        for (var quality = 85; ; quality -= 15)
        {
            var jpeg = Encode(scaled, quality);
            if (jpeg.Length <= maxBytes || quality <= 40)
            {
                // If even quality 40 is too large, the image is halved and the whole process
                // repeats. Once the longest side is 800 or less, the quality-40 JPEG is returned
                // even above maxBytes. Example: 2560 becomes 1280 and then 640, and the 640 result
                // is returned as it is.
                if (jpeg.Length <= maxBytes || side <= 800)
                    return new FeedbackAttachment(name + ".jpg", jpeg);
                using var half = Scale(scaled, side / 2);
                return FromBitmap(half, name, maxBytes);
            }
        }
    }

    /// <summary>
    /// Any decoding exception gives null; the caller disposes the returned bitmap.
    /// </summary>
    public static Bitmap? Load(byte[] data)
    {
        try
        {
            using var stream = new MemoryStream(data);
            return new Bitmap(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Vorschaubild verkleinert kodieren spart RAM bei großen Anhängen.</summary>
    public static Bitmap? Thumbnail(byte[]? data, int size)
    {
        if (data == null)
            return null;
        try
        {
            // This full decode only supplies the dimensions; the result comes from a second decode
            // of a fresh stream over the same bytes.
            using var preview = Load(data);
            if (preview == null)
                return null;
            using var stream = new MemoryStream(data);
            // The longer side is decoded to size, but never above its original length. Example:
            // 4000x3000 with size 200 decodes to width 200.
            return preview.PixelSize.Width >= preview.PixelSize.Height
                ? Bitmap.DecodeToWidth(stream, Math.Min(size, preview.PixelSize.Width), BitmapInterpolationMode.HighQuality)
                : Bitmap.DecodeToHeight(stream, Math.Min(size, preview.PixelSize.Height), BitmapInterpolationMode.HighQuality);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Das ganze Fenster als Bild.</summary>
    public static Bitmap? Capture(Window? window)
    {
        // Hidden, minimized or zero-sized windows give null instead of an empty image.
        if (window == null || !window.IsVisible || window.WindowState == WindowState.Minimized
            || window.Bounds.Width < 1 || window.Bounds.Height < 1)
        {
            return null;
        }
        // Pixel size follows the render scaling: an 800x600 window at 1.5 gives 1200x900 pixels at
        // 144 DPI.
        var scale = window.RenderScaling;
        var target = new RenderTargetBitmap(
            new PixelSize(Math.Max(1, (int)(window.Bounds.Width * scale)), Math.Max(1, (int)(window.Bounds.Height * scale))),
            new Vector(96 * scale, 96 * scale));
        target.Render(window);
        return target;
    }

    /// <summary>
    /// Uses local time and adds no extension; a number of 1 or less adds no suffix, and 2 adds
    /// "-2".
    /// </summary>
    public static string ScreenshotName(int number = 1)
        => "bildschirmfoto-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + (number > 1 ? "-" + number : null);

    private static Bitmap Scale(Bitmap image, int maxSide)
    {
        // The ratio is capped at 1, so images only shrink: 5120x2880 with 2560 gives 0.5 and so
        // 2560x1440. Math.Max(1, …) stops very thin images from reaching a zero dimension.
        var ratio = Math.Min(1.0, (double)maxSide / Math.Max(image.PixelSize.Width, image.PixelSize.Height));
        var size = new PixelSize(Math.Max(1, (int)(image.PixelSize.Width * ratio)), Math.Max(1, (int)(image.PixelSize.Height * ratio)));
        return image.CreateScaledBitmap(size, BitmapInterpolationMode.HighQuality);
    }

    private static byte[] Encode(Bitmap image, int? quality)
    {
        using var stream = new MemoryStream();
        // A quality value selects JPEG at that quality; null selects PNG.
        if (quality is int q)
            image.Save(stream, new JpegBitmapEncoderOptions { Quality = q });
        else
            image.Save(stream, PngBitmapEncoderOptions.Default);
        return stream.ToArray();
    }
}
