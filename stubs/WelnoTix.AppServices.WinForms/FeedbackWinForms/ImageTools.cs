// Stand-in for WelnoTix.Feedback.WinForms.ImageTools, the image helpers of the vendor's WinForms feedback panel (no
// registry serves it): pictures and screenshots become attachments within the board's size limit.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using WelnoTix.Feedback.Client;

namespace WelnoTix.Feedback.WinForms;

/// <summary>Bilder für Anhänge: laden, verkleinern, als PNG oder JPEG unter der Größengrenze speichern.</summary>
public static class ImageTools
{
    /// <summary>Längste Seite eines gesendeten Bildes in Pixeln.</summary>
    public const int MaxSide = 2560;

    private static readonly string[] Extensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp"];

    /// <summary>Der Dateifilter der Bilder für Öffnen-Dialoge.</summary>
    public static string Filter => L.T("Bilder") + "|*.png;*.jpg;*.jpeg;*.gif;*.bmp";

    public static bool IsImageFile(string path) => Extensions.Contains(Path.GetExtension(path).ToLowerInvariant());

    /// <summary>„bildschirmfoto-20240101-120000“, ab dem zweiten mit laufender Nummer.</summary>
    public static string ScreenshotName(int number = 1)
        => "bildschirmfoto-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + (number > 1 ? "-" + number : null);

    /// <summary>
    /// Ein Bild aus einer Datei: PNG, JPEG und GIF innerhalb der Grenzen unverändert, sonst verkleinert bzw. umgewandelt.
    /// Liefert den Fehlertext, wenn die Datei kein lesbares Bild ist.
    /// </summary>
    public static (FeedbackAttachment? Attachment, string? Error) FromFile(string path, int maxBytes)
    {
        var fileName = Path.GetFileName(path);
        byte[] data;
        try
        {
            data = File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (null, L.T("„{0}“ kann nicht gelesen werden: {1}", fileName, ex.Message));
        }

        using var image = Load(data);
        if (image is null)
            return (null, L.T("„{0}“ ist kein unterstütztes Bild (PNG, JPEG, GIF, BMP).", fileName));
        if (Path.GetExtension(fileName).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" or ".gif"
            && data.Length <= maxBytes && Math.Max(image.Width, image.Height) <= MaxSide)
            return (new FeedbackAttachment(fileName, data), null);
        return (FromImage(image, Path.GetFileNameWithoutExtension(fileName), maxBytes), null);
    }

    /// <summary>
    /// Ein Bild als Anhang <paramref name="name"/>.png, bzw. als .jpg, wenn das PNG größer als
    /// <paramref name="maxBytes"/> ist; reicht auch das nicht, wird das Bild halbiert.
    /// </summary>
    public static FeedbackAttachment FromImage(Image image, string name, int maxBytes)
    {
        using var scaled = Scale(image, MaxSide);
        var png = Encode(scaled, null);
        if (png.Length <= maxBytes)
            return new FeedbackAttachment(name + ".png", png);

        var side = Math.Max(scaled.Width, scaled.Height);
        for (var quality = 85; ; quality -= 15)
        {
            var jpeg = Encode(scaled, quality);
            if (jpeg.Length <= maxBytes || quality <= 40)
            {
                if (jpeg.Length <= maxBytes || side <= 800)
                    return new FeedbackAttachment(name + ".jpg", jpeg);
                using var half = Scale(scaled, side / 2);
                return FromImage(half, name, maxBytes);
            }
        }
    }

    /// <summary>Das Bild aus den Daten; <c>null</c>, wenn sie kein lesbares Bild sind.</summary>
    public static Image? Load(byte[] data)
    {
        try
        {
            using var stream = new MemoryStream(data);
            using var image = Image.FromStream(stream);
            // Eine Kopie, damit das Bild nicht am (geschlossenen) Datenstrom hängt.
            return new Bitmap(image);
        }
        catch (Exception ex) when (ex is ArgumentException or ExternalException or OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>Ein Vorschaubild mit höchstens <paramref name="size"/> Pixeln Seitenlänge; <c>null</c>, wenn die Daten kein Bild sind.</summary>
    public static Image? Thumbnail(byte[] data, int size)
    {
        using var image = Load(data);
        return image is null ? null : Scale(image, size);
    }

    /// <summary>Ein Bildschirmfoto des Fensters, so wie es auf dem Bildschirm steht; <c>null</c>, wenn es nicht sichtbar ist.</summary>
    public static Bitmap? Capture(Form? window)
    {
        if (window is null || window.IsDisposed || !window.Visible || window.WindowState == FormWindowState.Minimized
            || window.Width < 1 || window.Height < 1)
            return null;
        var bounds = window.Bounds;
        var shot = new Bitmap(bounds.Width, bounds.Height);
        using var g = Graphics.FromImage(shot);
        g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        return shot;
    }

    private static Bitmap Scale(Image image, int maxSide)
    {
        var ratio = Math.Min(1.0, (double)maxSide / Math.Max(image.Width, image.Height));
        var bitmap = new Bitmap(Math.Max(1, (int)(image.Width * ratio)), Math.Max(1, (int)(image.Height * ratio)));
        using var g = Graphics.FromImage(bitmap);
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
        return bitmap;
    }

    private static byte[] Encode(Image image, int? quality)
    {
        using var stream = new MemoryStream();
        if (quality is int q)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)q);
            image.Save(stream, codec, parameters);
        }
        else
        {
            image.Save(stream, ImageFormat.Png);
        }
        return stream.ToArray();
    }
}
