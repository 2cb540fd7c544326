/*
 * Builds a clipboard data object that holds HTML in the clipboard's HTML format and, if given,
 * plain Unicode text. Before the HTML is wrapped, each base64 data:image in a src attribute is
 * written to a temporary file, and the src is replaced with that file's URI. Folders from earlier
 * copies are removed once they are a day old. Format then puts the byte-offset header in front of
 * the markup.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>HTML in der Zwischenablage: eingebettete Bilder werden als temporäre Dateien abgelegt.</summary>
internal static partial class HtmlClipboard
{
    /// <summary>
    /// Each copy that has embedded images gets its own GUID subfolder below this root, so the
    /// numbered files of separate copies never collide.
    /// </summary>
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "IxneVio", "Kopiert");

    /// <summary>
    /// The lookbehind only matches data URIs that directly follow src=, with or without a quote.
    /// Whitespace is allowed inside the base64, and FromBase64String skips it.
    /// </summary>
    [GeneratedRegex("(?<=\\ssrc\\s*=\\s*[\"']?)data:image/(?<type>[a-z0-9.+-]+);base64,(?<data>[A-Za-z0-9+/=\\s]+)",
        RegexOptions.IgnoreCase)]
    private static partial Regex DataImage();

    public static DataObject Create(string html, string text)
    {
        var data = new DataObject();
        // The header offsets are UTF-8 byte counts, so the payload is handed over as exactly those
        // UTF-8 bytes.
        data.SetData(DataFormats.Html, new MemoryStream(Encoding.UTF8.GetBytes(Format(WithImageFiles(html)))));
        if (text.Length > 0) data.SetText(text, TextDataFormat.UnicodeText);
        return data;
    }

    /// <summary>Ersetzt jedes eingebettete Bild durch eine Datei-Adresse (nach einem Tag aufgeräumt).</summary>
    private static string WithImageFiles(string html)
    {
        if (!html.Contains("data:image/", StringComparison.OrdinalIgnoreCase)) return html;
        CleanUp();
        var folder = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
        var number = 0;
        return DataImage().Replace(html, m =>
        {
            try
            {
                var bytes = Convert.FromBase64String(m.Groups["data"].Value);
                var type = m.Groups["type"].Value.ToLowerInvariant();
                // For example, "png" gives ".png" and "x-icon" gives ".xicon", because only
                // letters and digits are kept.
                var extension = type switch
                {
                    "jpeg" or "jpg" or "pjpeg" => ".jpg",
                    "svg+xml"                  => ".svg",
                    _                          => "." + new string(type.Where(char.IsLetterOrDigit).ToArray()),
                };
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, $"bild{++number}{extension}");
                File.WriteAllBytes(path, bytes);
                return new Uri(path).AbsoluteUri;
            }
            catch (Exception ex) { Services.Log.Error("Bild für die Zwischenablage", ex); return m.Value; }
        });
    }

    private static void CleanUp()
    {
        try
        {
            if (!Directory.Exists(Folder)) return;
            foreach (var dir in Directory.GetDirectories(Folder))
                if (Directory.GetCreationTimeUtc(dir) < DateTime.UtcNow.AddDays(-1)) Directory.Delete(dir, true);
        }
        catch (Exception ex) { Services.Log.Info("Alte kopierte Bilder entfernen: " + ex.Message); }
    }

    private static string Format(string fragment)
    {
        const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
        var length = string.Format(header, 0, 0, 0, 0).Length;
        // The names don't match the roles: startHtml is where the fragment begins and is written
        // as StartFragment, and startFragment is where it ends and is written as EndFragment. The
        // header is always 105 characters, since every field has ten digits. The prefix is 67
        // bytes, so StartFragment is 172, and a 9-byte fragment gives EndFragment 181 and EndHTML
        // 213.
        var startHtml = length + Encoding.UTF8.GetByteCount("<html><head><meta charset=\"utf-8\"></head><body><!--StartFragment-->");
        var startFragment = startHtml + Encoding.UTF8.GetByteCount(fragment);
        var endOfBody = startFragment + Encoding.UTF8.GetByteCount("<!--EndFragment--></body></html>");
        return string.Format(header, length, endOfBody, startHtml, startFragment)
               + "<html><head><meta charset=\"utf-8\"></head><body><!--StartFragment-->" + fragment + "<!--EndFragment--></body></html>";
    }
}
