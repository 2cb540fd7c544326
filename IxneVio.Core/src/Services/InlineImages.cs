/*
 * Moves images between the forms rich-text mail needs. Extract turns base64 data: image sources
 * into inline attachments referenced by cid: URLs, adding them to the caller's list.
 * EmbedLocalFiles turns file: image sources into double-quoted data: URIs, the shape Extract
 * matches. PastedFragment trims clipboard HTML to its marked fragment. Each method works on the
 * strings and list it is given and keeps no state between calls.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Rich-text embedding of images, both ways.
/// </summary>
public static partial class InlineImages
{
    /// <summary>
    /// 20 &lt;&lt; 20 is 20 MiB (20,971,520 bytes). A file of exactly that size is still embedded;
    /// one byte more keeps its file: link.
    /// </summary>
    private const long MaxEmbeddedFileSize = 20L << 20;

    /// <summary>data: URIs become real cid: parts and inline attachments willing to ride along.</summary>
    [GeneratedRegex("(<img\\b[^>]*?\\bsrc\\s*=\\s*)([\"'])data:(?<type>image/[a-z0-9.+-]+);base64,(?<data>[A-Za-z0-9+/=\\s]+)\\2", RegexOptions.IgnoreCase)]
    private static partial Regex DataImage();

    public static string Extract(string html, List<ComposeAttachment> attachments)
    {
        if (string.IsNullOrEmpty(html) || !html.Contains("data:image", StringComparison.OrdinalIgnoreCase))
        {
            return html;
        }
        // Maps a content hash to its cid for this call only, so the same picture pasted twice
        // becomes one attachment referenced twice.
        var known = new Dictionary<string, string>();
        // Numbering continues after the inline attachments already in the list. With two present,
        // the first new image is image003.
        var counter = attachments.Count(a => a.IsInline);
        return DataImage().Replace(html, m =>
        {
            var data = m.Groups["data"].Value;
            byte[] bytes;
            try
            {
                // The pattern lets whitespace into the base64 run, so it is stripped before
                // decoding. Data that still fails to decode leaves the tag as it was.
                bytes = Convert.FromBase64String(Regex.Replace(data, @"\s", ""));
            }
            catch (FormatException)
            {
                return m.Value;
            }
            var hash = Convert.ToBase64String(SHA256.HashData(bytes));
            if (!known.TryGetValue(hash, out var cid))
            {
                var type = m.Groups["type"].Value.ToLowerInvariant();
                // Unlisted image types get a .png file name, while ContentType keeps the type
                // taken from the URI.
                var extension = type switch
                {
                    "image/jpeg" => ".jpg",
                    "image/gif" => ".gif",
                    "image/svg+xml" => ".svg",
                    "image/webp" => ".webp",
                    _ => ".png"
                };
                counter++;
                // Example: image003.png@ followed by the 32 hex digits of a new Guid, so the cid
                // stays unique even when file names repeat.
                cid = $"image{counter:000}{extension}@{Guid.NewGuid():N}";
                attachments.Add(new ComposeAttachment
                {
                    FileName = $"image{counter:000}{extension}",
                    Content = bytes,
                    ContentType = type,
                    ContentId = cid,
                    IsInline = true
                });
                known[hash] = cid;
            }
            // Rebuilds the attribute from the captured prefix and the original quote character, so
            // only the URL changes.
            return m.Groups[1].Value + m.Groups[2].Value + "cid:" + cid + m.Groups[2].Value;
        });
    }

    /// <summary>file: image URLs become data: URIs.</summary>
    [GeneratedRegex("(?<=<img\\b[^>]*?\\bsrc\\s*=\\s*)([\"']?)(file:[^\"'\\s>]+)\\1", RegexOptions.IgnoreCase)]
    private static partial Regex FileImage();

    public static string EmbedLocalFiles(string html)
    {
        if (string.IsNullOrEmpty(html) || !html.Contains("file:", StringComparison.OrdinalIgnoreCase))
        {
            return html;
        }
        // The lookbehind keeps "<img ... src=" out of the match, so the replacement swaps only the
        // optional quote and the URL. It always writes double quotes, which also quotes a formerly
        // unquoted value.
        return FileImage().Replace(html, m =>
        {
            try
            {
                // Attribute values are HTML-encoded, so an &amp; in the path is decoded before the
                // URI is built.
                var uri = new Uri(System.Net.WebUtility.HtmlDecode(m.Groups[2].Value));
                // A URI that parses but is not a file URI is left as it was.
                if (!uri.IsFile)
                {
                    return m.Value;
                }
                var path = uri.LocalPath;
                var type = Path.GetExtension(path).ToLowerInvariant() switch
                {
                    ".png" => "image/png",
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".gif" => "image/gif",
                    ".bmp" => "image/bmp",
                    ".webp" => "image/webp",
                    ".svg" => "image/svg+xml",
                    _ => null
                };
                var info = new FileInfo(path);
                // Unknown extensions, missing files and files over the size limit keep their file:
                // link.
                if (type is null || !info.Exists || info.Length > MaxEmbeddedFileSize)
                {
                    return m.Value;
                }
                return "\"data:" + type + ";base64,"
                    + Convert.ToBase64String(File.ReadAllBytes(path)) + "\"";
            }
            catch (Exception e) when (e is ArgumentException or UriFormatException or IOException or UnauthorizedAccessException or NotSupportedException)
            {
                // Paths that Uri or the file APIs reject or cannot read leave only this link
                // unchanged, instead of failing the whole replacement.
                return m.Value;
            }
        });
    }

    /// <summary>What a pasted fragment is placed from — between the clipboard's fragment comments when present.</summary>
    public static string PastedFragment(string? html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return "";
        }
        var start = html.IndexOf("<!--StartFragment-->", StringComparison.OrdinalIgnoreCase);
        var end = html.IndexOf("<!--EndFragment-->", StringComparison.OrdinalIgnoreCase);
        // Without both markers in order, the whole HTML is used. This includes a start marker with
        // no end marker, where IndexOf gives -1.
        if (start < 0 || end < start)
        {
            return html;
        }
        start += "<!--StartFragment-->".Length;
        return html[start..end];
    }
}
