using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Macht aus dem HTML-Quelltext einer Mail brauchbaren Klartext. Die Umwandlung trennt die
/// HTML-Struktur heraus (Absätze, Zeilenumbrüche, Listen, Tabellenzellen, Links, Entities);
/// Text ohne HTML wird nur auf einheitliche Zeilenenden gebracht.
/// </summary>
public static class MailPlainText
{
    /// <summary>
    /// Marks a block boundary while tags are still in the text; a control character is used because
    /// it does not occur in ordinary mail text, so BlockRunRegex can merge runs of it without
    /// touching real content.
    /// </summary>
    private const string BlockMark = "\x01";
    private const string NewLine = "\r\n";

    /// <summary>
    /// Erkennt HTML-Quelltext (an typischen Tags) – so wird keine Klartext-Mail umgewandelt und
    /// kein Code verfälscht, in dem zufällig ein „&lt;“ vorkommt.
    /// </summary>
    public static bool IsHtml(string? text) =>
        !string.IsNullOrWhiteSpace(text) && HtmlTagRegex.IsMatch(text);

    /// <summary>
    /// Wandelt HTML in Klartext um: Absätze, Zeilenumbrüche, Listen, Tabellenzellen und Links
    /// werden zu Text, alle übrigen Tags werden entfernt. Kein HTML: der Text wird nur
    /// auf Windows-Zeilenenden vereinheitlicht.
    /// </summary>
    public static string FromHtml(string? html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;
        // Only text with a known tag counts as HTML; anything else keeps its content and is only
        // brought to CRLF line ends, e.g. "a\rb\nc" becomes "a\r\nb\r\nc".
        if (!HtmlTagRegex.IsMatch(html))
            return html.Replace(NewLine, "\n").Replace('\r', '\n').Replace("\n", NewLine).Trim();

        // Zeilenumbrüche, die zum HTML-Quelltext gehören, haben keine Bedeutung.
        string text = InvisibleRegex.Replace(html, string.Empty);
        // Inside pre the line breaks are the text's own (a plain-text mail shown as HTML), so they
        // become br before the source whitespace is collapsed.
        text = PreRegex.Replace(text, m => m.Value.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "<br>"));
        // Line breaks in the HTML source carry no meaning, so every run of whitespace collapses to
        // one space before br and block tags produce the real line breaks.
        text = SourceWhitespaceRegex.Replace(text, " ");
        // Links als Text samt Adresse, ohne schließendes "</a>" und ohne Tag – sonst blieben im
        // reinen Tag-Durchgang bei verschachtelten Links oder Bildlinks "</a>"-Reste hängen.
        text = LinkRegex.Replace(text, m =>
        {
            // Only http, https and mailto links match, so other links lose their tag in the
            // general tag pass and keep only their text.
            string url = m.Groups["url"].Value;
            string linkText = WebUtility.HtmlDecode(TagRegex.Replace(m.Groups["text"].Value, string.Empty)).Trim();
            string address = url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url[7..] : url;

            // Adresse nur anhängen, wenn der Link sie nicht schon als Text zeigt.
            return linkText.Length != 0 && !linkText.Contains(address, StringComparison.OrdinalIgnoreCase)
                ? m.Groups["text"].Value + " &lt;" + WebUtility.HtmlEncode(WebUtility.HtmlDecode(address)) + "&gt;"
                : m.Groups["text"].Value;
        });
        // br becomes a real line break, while block ends become BlockMark, so several closing tags
        // in a row give only one break.
        text = LineBreakRegex.Replace(text, "\n");
        text = ListItemRegex.Replace(text, BlockMark + "• ");
        // A cell end becomes a tab, so the cells of one table row stay on one line.
        text = CellEndRegex.Replace(text, "\t");
        text = BlockBreakRegex.Replace(text, BlockMark);
        // Runs after the link, list and block replacements, because those need the tags it
        // removes.
        text = TagRegex.Replace(text, string.Empty);
        // Leer werdende Zeilen dürfen keine Einzüge (HTML-Rand der Tabellenzellen) tragen.
        text = BlockRunRegex.Replace(text, "\n");
        // Decoding happens only after the tags are gone, so an encoded "&lt;" becomes text and is
        // never taken for a tag; non-breaking spaces become normal spaces so the trim below can
        // remove them.
        text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');

        // Trims only spaces and tabs on each line, so the indent left by table cells is removed
        // while the bullets stay.
        var lines = text.Split('\n').Select(l => l.Trim(' ', '\t'));
        // At most one blank line is kept between paragraphs, e.g. four line feeds in a row become
        // two.
        text = ExcessBlankLinesRegex.Replace(string.Join("\n", lines), "\n\n").Trim();
        return text.Replace("\n", NewLine);
    }

    /// <summary>
    /// The lookahead requires a space, "/" or "&gt;" after the tag name, so "&lt;br&gt;" counts as
    /// HTML but text like "&lt;bold" or "x&lt;b" in code does not.
    /// </summary>
    private static readonly Regex HtmlTagRegex = new(
        @"<\s*/?\s*(html|body|div|p|pre|br|table|td|span|a|img|b|i|u|ul|ol|li|h[1-6]|font|blockquote|style)(?=[\s/>])",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex PreRegex = new(@"<\s*pre\b[^>]*>.*?</\s*pre\s*>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
    /// <summary>
    /// Lazy matching with Singleline removes the whole content of script, style, head and title
    /// blocks and of comments, even across lines; the backreference ties each closing tag to its
    /// own opening tag.
    /// </summary>
    private static readonly Regex InvisibleRegex = new(
        @"<\s*(script|style|head|title)\b[^>]*>.*?</\s*\1\s*>|<!--.*?-->",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
    // Nur Links mit http(s)- oder mailto-Adresse; vor dem reinen Tag-Durchgang, sonst blieben
    // bei verschachtelten Links oder Bildlinks "</a>"-Reste im Text.
    private static readonly Regex LinkRegex = new(
        @"<a\b[^>]*?\bhref\s*=\s*(?<q>[""'])(?<url>(https?|mailto):[^""']*)\k<q>[^>]*>(?<text>.*?)</a\s*>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
    private static readonly Regex ListItemRegex = new(@"<\s*li\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex CellEndRegex = new(@"</\s*(td|th)\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    // Blockgrenzen werden markiert und später zu einem einzigen Zeilenumbruch zusammengefasst.
    private static readonly Regex BlockBreakRegex = new(
        @"</\s*(p|pre|div|tr|li|h[1-6]|blockquote|table|ul|ol)\s*>|<\s*(hr|table|ul|ol)\b[^>]*>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Merges a run of block marks, even with spaces or tabs between them, into one line feed, e.g.
    /// "\x01 \t\x01\x01" gives "\n".
    /// </summary>
    private static readonly Regex BlockRunRegex = new(@"\x01([ \t]*\x01)*", RegexOptions.Compiled);
    private static readonly Regex LineBreakRegex = new(@"<\s*br\s*/?\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex TagRegex = new(@"<[^>]+>", RegexOptions.Compiled);
    private static readonly Regex SourceWhitespaceRegex = new(@"[ \t\r\n]+", RegexOptions.Compiled);
    private static readonly Regex ExcessBlankLinesRegex = new(@"\n{3,}", RegexOptions.Compiled);
}
