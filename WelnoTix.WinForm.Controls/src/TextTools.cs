using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using WelnoTix.ObjectExtensions;

namespace WelnoTix.WinForm.Controls
{
    /// <summary>
    /// Text helpers of the editors: line-break normalising, the "Text aufräumen" tools of
    /// frmTextEdit and the HTML indenting used before the HTML editor opens.
    /// </summary>
    public static class TextTools
    {
        // Elements that start a line of their own in BeautifyHtml.
        private static readonly HashSet<string> BlockTags = new(StringComparer.OrdinalIgnoreCase)
        {
            "html", "head", "body", "title", "meta", "link", "style", "script", "div", "p", "table", "thead", "tbody",
            "tfoot", "tr", "td", "th", "ul", "ol", "li", "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "section",
            "article", "header", "footer", "nav", "form", "hr", "br", "pre", "center", "colgroup", "col", "dl", "dt", "dd"
        };

        // Elements without a closing tag.
        private static readonly HashSet<string> VoidTags = new(StringComparer.OrdinalIgnoreCase)
        {
            "br", "hr", "img", "meta", "link", "input", "col", "area", "base", "wbr", "source", "param", "embed"
        };

        // Elements whose content is kept exactly as it is.
        private static readonly HashSet<string> RawTags = new(StringComparer.OrdinalIgnoreCase)
        {
            "pre", "script", "style", "textarea"
        };

        private static readonly Regex HtmlToken = new(@"<!--.*?-->|<![^>]*>|<[^>]+>|[^<]+", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex TagName = new(@"^</?\s*([A-Za-z][A-Za-z0-9]*)", RegexOptions.Compiled);

        /// <summary>CR+LF and single CR become LF.</summary>
        public static string NormalizeLineBreaks(string text)
        {
            return (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
        }

        /// <summary>Removes spaces and tabs at the start and end of every line.</summary>
        public static string TrimLines(string text)
        {
            return string.Join("\n", NormalizeLineBreaks(text).Split('\n').Select(l => l.Trim(' ', '\t')));
        }

        /// <summary>Runs of spaces and tabs become one space; line breaks stay.</summary>
        public static string CollapseSpaces(string text)
        {
            return Regex.Replace(text ?? "", @"[ \t]{2,}", " ");
        }

        /// <summary>Every line break, with the blanks around it, becomes one space.</summary>
        public static string RemoveLineBreaks(string text)
        {
            return Regex.Replace(NormalizeLineBreaks(text), @"[ \t]*\n+[ \t]*", " ");
        }

        /// <summary>Drops lines that are empty or hold only blanks.</summary>
        public static string RemoveEmptyLines(string text)
        {
            return string.Join("\n", NormalizeLineBreaks(text).Split('\n').Where(l => l.Trim().Length > 0));
        }

        public static string ToUpper(string text)
        {
            return (text ?? "").ToUpper(CultureInfo.CurrentCulture);
        }

        public static string ToLower(string text)
        {
            return (text ?? "").ToLower(CultureInfo.CurrentCulture);
        }

        /// <summary>Each word starts with a capital, the rest is lower case ("hALLO welt" => "Hallo Welt").</summary>
        public static string ToTitleCase(string text)
        {
            var culture = CultureInfo.CurrentCulture;
            return culture.TextInfo.ToTitleCase((text ?? "").ToLower(culture));
        }

        /// <summary>HTML to plain text (see <see cref="StringExtensions.RemoveHtml"/>).</summary>
        public static string StripHtml(string text)
        {
            return (text ?? "").RemoveHtml();
        }

        /// <summary>
        /// Typographic characters become their plain forms: quotes, dashes, ellipsis, special
        /// spaces; soft hyphens and zero-width characters are dropped. Umlauts stay.
        /// </summary>
        public static string NormalizeSpecialChars(string text)
        {
            var sb = new StringBuilder((text ?? "").Length);
            foreach (var c in text ?? "")
            {
                switch (c)
                {
                    case '\u201C': case '\u201D': case '\u201E': case '\u201F': case '\u00AB': case '\u00BB': case '\u2033':
                        sb.Append('"');
                        break;
                    case '\u2018': case '\u2019': case '\u201A': case '\u201B': case '\u2039': case '\u203A': case '\u00B4': case '\u0060': case '\u2032':
                        sb.Append('\'');
                        break;
                    case '\u2010': case '\u2011': case '\u2012': case '\u2013': case '\u2014': case '\u2015': case '\u2212':
                        sb.Append('-');
                        break;
                    case '\u2026':
                        sb.Append("...");
                        break;
                    case '\u2022': case '\u00B7':
                        sb.Append('*');
                        break;
                    case '\u00A0': case '\u2002': case '\u2003': case '\u2007': case '\u2008': case '\u2009': case '\u200A': case '\u202F': case '\u3000':
                        sb.Append(' ');
                        break;
                    case '\u00AD': case '\u200B': case '\u200C': case '\u200D': case '\u2060': case '\uFEFF':
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Puts block elements on lines of their own and indents them by nesting depth (two
        /// spaces). Inline markup and text stay on their line; the content of pre, script, style
        /// and textarea is kept as it is.
        /// </summary>
        public static string BeautifyHtml(this string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return html ?? "";
            }

            var sb = new StringBuilder();
            var depth = 0;
            // Set after a block tag: the next text or inline tag starts a new, indented line.
            var needBreak = false;
            string rawTag = null;

            void NewLine()
            {
                while (sb.Length > 0 && sb[sb.Length - 1] == ' ')
                {
                    sb.Length--;
                }
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append(new string(' ', Math.Max(0, depth) * 2));
                needBreak = false;
            }

            foreach (Match token in HtmlToken.Matches(html))
            {
                var value = token.Value;

                if (rawTag != null)
                {
                    // Inside pre/script/style/textarea everything up to the closing tag is copied.
                    var rawName = TagName.Match(value);
                    if (value.StartsWith("</") && rawName.Success && rawName.Groups[1].Value.Equals(rawTag, StringComparison.OrdinalIgnoreCase))
                    {
                        rawTag = null;
                        depth--;
                        needBreak = true;
                    }
                    sb.Append(value);
                    continue;
                }

                if (!value.StartsWith("<"))
                {
                    var text = Regex.Replace(value, @"\s+", " ");
                    if (text.Trim().Length == 0)
                    {
                        // Blanks between inline parts stay one space; around block tags they go.
                        if (!needBreak && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                        {
                            sb.Append(' ');
                        }
                        continue;
                    }
                    if (needBreak || sb.Length == 0)
                    {
                        NewLine();
                        text = text.TrimStart();
                    }
                    sb.Append(text);
                    continue;
                }

                var nameMatch = TagName.Match(value);
                var name = nameMatch.Success ? nameMatch.Groups[1].Value : "";
                var isBlock = value.StartsWith("<!") || BlockTags.Contains(name);
                var isClosing = value.StartsWith("</");
                var selfClosing = value.EndsWith("/>") || VoidTags.Contains(name) || value.StartsWith("<!");

                if (!isBlock)
                {
                    if (needBreak)
                    {
                        NewLine();
                    }
                    sb.Append(value);
                    continue;
                }

                if (isClosing)
                {
                    depth--;
                }
                NewLine();
                sb.Append(value);
                needBreak = true;
                if (!isClosing && !selfClosing)
                {
                    depth++;
                    if (RawTags.Contains(name))
                    {
                        rawTag = name;
                    }
                }
            }

            return sb.ToString();
        }
    }
}
