using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using WelnoTix.ObjectExtensions;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Leitet aus HTML einen Klartext für E-Mail-Clients ab, die keine HTML-Mails zeigen.
    /// </summary>
    public static class MailPlainText
    {
        // Unsichtbare Markierung für Blockgrenzen; aufeinanderfolgende Markierungen werden
        // nach dem Entfernen der Tags zu einem einzigen Zeilenumbruch zusammengefasst.
        private const string BlockMark = "\u0001";

        /// <summary>
        /// The lookahead requires a space, slash or closing bracket after the tag name, so "&lt;b"
        /// matches but "&lt;bx" and text such as "a &lt; b" do not.
        /// </summary>
        private static readonly Regex HtmlTagRegex = new("</?(html|body|div|p|br|table|td|span|a|img|b|i|u|ul|ol|li|h[1-6]|font|blockquote|style)(?=[\\s/>])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex InvisibleRegex = new("<\\s*(script|style|head|title)\\b[^>]*>.*?</\\s*\\1\\s*>|<!--.*?-->", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex LinkRegex = new("<a\\b[^>]*?\\bhref\\s*=\\s*(?<q>[\"'])(?<url>(https?|mailto):[^\"']*)\\k<q>[^>]*>(?<text>.*?)</a\\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex ListItemRegex = new("<\\s*li\\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex CellEndRegex = new("</\\s*(td|th)\\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex BlockBreakRegex = new("</\\s*(p|div|tr|li|h[1-6]|blockquote|table|ul|ol)\\s*>|<\\s*(hr|table|ul|ol)\\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Collapses runs of block marks, with only spaces or tabs between them, into one line
        /// break, so nested closing tags give one break, not several.
        /// </summary>
        private static readonly Regex BlockRunRegex = new("\u0001([ \\t]*\u0001)*", RegexOptions.Compiled);
        private static readonly Regex LineBreakRegex = new("<\\s*br\\s*/?\\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex TagRegex = new("<[^>]+>", RegexOptions.Compiled);
        private static readonly Regex SourceWhitespaceRegex = new("[ \\t\\r\\n]+", RegexOptions.Compiled);
        private static readonly Regex ExcessBlankLinesRegex = new("\\n{3,}", RegexOptions.Compiled);

        /// <summary>
        /// Prüft, ob ein Text echte HTML-Tags enthält.
        /// </summary>
        public static bool IsHtml(string? text)
        {
            return !string.IsNullOrWhiteSpace(text) && HtmlTagRegex.IsMatch(text);
        }

        /// <summary>
        /// Gibt den nutzbaren Text eines HTML-Dokuments zurück. Ohne echte HTML-Tags wird der Text
        /// unverändert geliefert, sodass reiner Text nicht durch eine falsche Annahme zerstört wird.
        /// </summary>
        public static string FromHtml(string? html)
        {
            // Null, empty or whitespace-only input gives an empty string, never null.
            if (string.IsNullOrWhiteSpace(html))
            {
                return string.Empty;
            }

            // Text without known tags is returned with normalised line endings, e.g. "a\r\nb\rc"
            // becomes three lines.
            if (!HtmlTagRegex.IsMatch(html))
            {
                return html.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", Environment.NewLine).Trim();
            }

            // Script, style, head, title and comments are removed with their content before any
            // other step, so their text never shows up.
            string text = InvisibleRegex.Replace(html, string.Empty);

            // Der rohe Zeilenumbruch ist im Quellcode nur Formatierung - im Rendering zählt nur br.
            text = SourceWhitespaceRegex.Replace(text, " ");

            // Link und Ziel müssen vor dem Entfernen des restlichen Markups erhalten bleiben.
            text = LinkRegex.Replace(text, match =>
            {
                // Example: href "mailto:x@y" with text "Write" becomes "Write <x@y>"; text that
                // already contains the address is kept as it is.
                string url = match.Groups["url"].Value;
                string linkText = WebUtility.HtmlDecode(TagRegex.Replace(match.Groups["text"].Value, string.Empty)).Trim();
                string address = url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;

                return linkText.Length == 0 || linkText.Contains(address, StringComparison.OrdinalIgnoreCase) ? match.Groups["text"].Value : $"{match.Groups["text"].Value} &lt;{WebUtility.HtmlEncode(WebUtility.HtmlDecode(address))}&gt;";
            });

            // Line breaks are put back only after the source whitespace has been collapsed, so
            // they survive.
            text = LineBreakRegex.Replace(text, "\n");
            text = ListItemRegex.Replace(text, BlockMark + "• ");
            text = CellEndRegex.Replace(text, "\t");
            text = BlockBreakRegex.Replace(text, BlockMark);
            // Encoded entities are decoded only after all tags are gone, so decoded angle brackets
            // are not taken for tags.
            text = TagRegex.Replace(text, string.Empty);
            text = BlockRunRegex.Replace(text, "\n");
            text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');

            // Vor dem Zusammenziehen der Leerzeilen stehen Tabs und Leerzeichen noch am Zeilenende.
            IEnumerable<string> lines = text.Split('\n').Select(line => line.Trim(' ', '\t'));
            text = ExcessBlankLinesRegex.Replace(string.Join("\n", lines), "\n\n").Trim();

            return text.Replace("\n", Environment.NewLine);
        }
    }
}
