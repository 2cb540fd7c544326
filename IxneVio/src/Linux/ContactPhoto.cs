using System;
using System.IO;
using Avalonia.Media.Imaging;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Lädt ein Kontaktfoto als Avalonia-Bitmap. Fehlt ein Foto oder ist es nicht
/// lesbar, liefert die Methode <c>null</c>; die Anzeige bleibt dann
/// beim Buchstaben-Avatar.
/// </summary>
public static class ContactPhoto
{
    public static Bitmap? Load(byte[]? data)
    {
        // Null and zero-length data both mean no photo.
        if (data == null || data.Length == 0)
        {
            return null;
        }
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
}
