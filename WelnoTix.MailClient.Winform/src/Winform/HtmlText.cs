/*
 * Converts mail bodies between plain text and HTML, and moves inline images between two forms:
 * data: URIs inside the HTML, and separate inline attachments referenced by cid: URLs.
 * HarvestInlineImages turns data: images into attachments, and EmbedInlineImages turns cid:
 * references back into data: URIs. The only state is the two precompiled regexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.Winform
{
    /// <summary>
    /// Konvertierung und Erkennung von HTML-Nachrichtentext.
    /// </summary>
    public static class HtmlText
    {
        /// <summary>Heuristik: enthält der Text typische HTML-Tags? (case-insensitive)</summary>
        public static bool LooksLikeHtml(string text)
        {
            // Only opening tags from the listed set match, with optional space after "<". The \b
            // rejects longer names, so "<abbr>" alone does not match, and neither does a closing
            // tag such as "</div>".
            return !string.IsNullOrWhiteSpace(text) && Regex.IsMatch(text, @"<\s*(html|body|div|p|br|table|span|a|img|b|i|u|ul|ol|h[1-6])\b", RegexOptions.IgnoreCase);
        }

        /// <summary>HTML → lesbarer Klartext (für Vorschau/Suche).</summary>
        public static string ToPlainText(string? html)
        {
            return MailPlainText.FromHtml(html);
        }

        /// <summary>Klartext → HTML (minimale Einbettung mit konservativer Systemschrift).</summary>
        public static string FromPlainText(string? text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Encoding runs before the breaks become <br>, so the inserted tags stay unescaped.
            // CRLF is normalized first, so "a\r\nb" gives "a<br>b" with one break instead of two.
            string escaped = WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br>");
            return "<div style=\"font-family:'Segoe UI',Arial,sans-serif;font-size:11pt;color:#1b1b1b\">" + escaped + "</div>";
        }

        /// <summary>
        /// Group q captures the opening quote, and \k&lt;q&gt; requires the same quote to close the
        /// value.
        /// </summary>
        private static readonly Regex DataImageRegex = new Regex(@"src\s*=\s*(?<q>[""'])data:(?<mime>image/[\w.+-]+);base64,(?<data>[^""']+)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Ersetzt data-URI-Bilder durch cid-Referenzen und liefert die extrahierten Bilder als Inline-Anhaenge.
        /// </summary>
        public static string HarvestInlineImages(string? html, out List<EmailAttachment> inlineImages)
        {
            // Assigned before the early return, so callers always get a list, which is empty when
            // nothing was harvested.
            inlineImages = new List<EmailAttachment>();
            if (string.IsNullOrEmpty(html))
            {
                return html ?? string.Empty;
            }
            // A local copy is needed because a C# lambda cannot capture an out parameter.
            List<EmailAttachment> images = inlineImages;
            int counter = 0;
            return DataImageRegex.Replace(html, match =>
            {
                string mime = match.Groups["mime"].Value.ToLowerInvariant();
                string data = match.Groups["data"].Value;
                byte[] imageBytes;
                try
                {
                    imageBytes = Convert.FromBase64String(Regex.Replace(data, @"\s+", string.Empty));
                }
                catch (FormatException)
                {
                    // Undecodable data leaves the attribute as it was and does not advance the
                    // counter, so image numbers stay consecutive.
                    return match.Value;
                }
                counter++;
                // The first decoded image gets "img01." plus a new 32-digit GUID as its cid, and
                // the file name "Bild01" plus the extension for its MIME type.
                string cid = $"img{counter:00}.{Guid.NewGuid():N}@welnotix";
                images.Add(new EmailAttachment
                {
                    FileName = $"Bild{counter:00}{MimeTypes.ImageExtension(mime)}",
                    Content = imageBytes,
                    ContentType = mime,
                    ContentId = cid,
                    IsInline = true,
                });
                // Always written with double quotes, whatever quote the source used.
                return "src=\"cid:" + cid + "\"";
            });
        }

        private static readonly Regex CidImageRegex = new Regex(@"src\s*=\s*(?<q>[""'])cid:(?<cid>[^""']+)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Ersetzt cid-Referenzen durch data-URIs der passenden Anhaenge.
        /// </summary>
        public static string EmbedInlineImages(string? html, IEnumerable<EmailAttachment>? attachments)
        {
            if (string.IsNullOrEmpty(html) || attachments == null)
            {
                return html ?? string.Empty;
            }
            // Only attachments with a ContentId and non-empty content are indexed. Angle brackets
            // are trimmed, and case is ignored, so "<IMG01>" and "img01" share a key. For
            // duplicate IDs, the first attachment wins.
            Dictionary<string, EmailAttachment> byId = attachments
                .Where(a => !string.IsNullOrEmpty(a.ContentId) && a.Content != null && a.Content.Length > 0)
                .GroupBy(a => a.ContentId!.Trim('<', '>'), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            if (byId.Count == 0)
            {
                return html;
            }
            return CidImageRegex.Replace(html, match =>
            {
                string cid = match.Groups["cid"].Value.Trim('<', '>');
                if (!byId.TryGetValue(cid, out EmailAttachment? attachment))
                {
                    return match.Value;
                }
                // Attachments without a ContentType are embedded as image/png.
                string mime = attachment.ContentType ?? "image/png";
                return "src=\"data:" + mime + ";base64," + Convert.ToBase64String(attachment.Content!) + "\"";
            });
        }

        /// <summary>
        /// Zitat einer Originalnachricht als blockquote mit vorangestellter Kopfzeile.
        /// </summary>
        public static string BuildQuote(string headerLine, string quotedHtml)
        {
            // Only headerLine is HTML-encoded. quotedHtml is appended as markup unchanged, so the
            // caller passes HTML, for example the output of FromPlainText.
            StringBuilder builder = new StringBuilder();
            builder.Append("<br><div style=\"border-top:1px solid #d0d0d0;padding-top:8px;margin-top:8px\">");
            builder.Append("<div style=\"color:#616161;font-size:9pt;margin-bottom:6px\">");
            builder.Append(WebUtility.HtmlEncode(headerLine));
            builder.Append("</div><blockquote style=\"border-left:3px solid #cfd6dd;margin:0;padding-left:12px\">");
            builder.Append(quotedHtml);
            builder.Append("</blockquote></div>");
            return builder.ToString();
        }
    }
}
