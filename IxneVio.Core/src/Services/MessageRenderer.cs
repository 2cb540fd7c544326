using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Renders E-Mail bodies into a self-contained HTML document for the message
/// view and for Lupe/PDF/Archive export. Inline images (cid:) are embedded as
/// data URIs so a saved document stays complete; external images stay opt-in.
/// </summary>
public static partial class MessageRenderer
{
    private const string Style =
        "<style>" +
        "body{font-family:'Segoe UI',Arial,sans-serif;font-size:10.5pt;" +
        "color:#1e2426;margin:14px 18px;word-wrap:break-word}" +
        "pre.dc-text{font-family:'Segoe UI',Arial,sans-serif;" +
        "white-space:pre-wrap;margin:0}" +
        "blockquote{border-left:3px solid #b2dfdb;margin:0 0 0 4px;" +
        "padding-left:10px;color:#4b5557}" +
        "a{color:#00786e}img{max-width:100%;height:auto}</style>";

    public static string BodyHtml(MimeMessage message)
    {
        string? html = message.HtmlBody;
        if (string.IsNullOrWhiteSpace(html))
        {
            string escaped = WebUtility.HtmlEncode(message.TextBody ?? string.Empty);
            escaped = UrlRegex().Replace(escaped, "<a href=\"$1\">$1</a>");
            return "<pre class=\"dc-text\">" + escaped + "</pre>";
        }

        html = ScriptRegex().Replace(html, string.Empty);
        html = EventHandlerRegex().Replace(html, string.Empty);
        html = ScriptSchemeRegex().Replace(html, string.Empty);
        return ReplaceCid(message, html);
    }

    private static string ReplaceCid(MimeMessage message, string html)
    {
        foreach (var part in message.BodyParts.OfType<MimePart>())
        {
            if (string.IsNullOrEmpty(part.ContentId) || part.Content is null)
            {
                continue;
            }
            using var stream = new MemoryStream();
            part.Content.DecodeTo(stream);
            string dataUri = "data:" + part.ContentType.MimeType +
                             ";base64," + Convert.ToBase64String(stream.ToArray());
            string cid = part.ContentId.Trim('<', '>');
            html = html.Replace("cid:" + cid, dataUri,
                StringComparison.OrdinalIgnoreCase);
        }
        return html;
    }

    public static bool HasExternalImages(string html)
        => ExternalImageRegex().IsMatch(html);

    /// <summary>
    /// A complete, self-contained HTML document for the message body —
    /// the single document shown in the message view (and used for
    /// Lupe/PDF/Archive export). User styles (underline, font face and
    /// size, colors from the ribbon) are preserved; the defaults below
    /// only fill gaps for mails without their own markup.
    /// </summary>
    public static string Document(MimeMessage message)
    {
        string html = BodyHtml(message);
        if (!html.Contains("<html", StringComparison.OrdinalIgnoreCase))
        {
            return "<!DOCTYPE html><html><head>"
                + "<meta charset=\"utf-8\"><base target=\"_blank\">" + Style + "</head>"
                + $"<body>{html}</body></html>";
        }

        // External documents: always make links open in the system browser
        // (target=_blank) and give bare text a readable sans-serif font.
        const string defaults =
            "<meta charset=\"utf-8\"><base target=\"_blank\"><style>" +
            "body{font-family:'Segoe UI',Arial,sans-serif;font-size:10.5pt;" +
            "color:#1e2426;margin:14px 18px;word-wrap:break-word}" +
            "pre.dc-text{font-family:'Segoe UI',Arial,sans-serif;" +
            "white-space:pre-wrap;margin:0}" +
            "blockquote{border-left:3px solid #b2dfdb;margin:0 0 0 4px;" +
            "padding-left:10px;color:#4b5557}" +
            "a{color:#00786e}img{max-width:100%;height:auto}</style>";

        int headIndex = html.IndexOf("<head", StringComparison.OrdinalIgnoreCase);
        if (headIndex >= 0)
        {
            int close = html.IndexOf('>', headIndex);
            return close > 0 ? html.Insert(close + 1, defaults) : html;
        }
        int htmlTag = html.IndexOf("<html", StringComparison.OrdinalIgnoreCase);
        int gt = html.IndexOf('>', htmlTag);
        return gt > 0 ? html.Insert(gt + 1, "<head>" + defaults + "</head>") : html;
    }

    /// <summary>
    /// The same document with a crude page-side night mode: everything is
    /// inverted (light backgrounds dark, dark text light) and inverted back on images etc.
    /// Needs no parsing of the mail's colors, so it works for any document.
    /// </summary>
    public static string DarkDocument(string document, string background, string? media = null)
    {
        // The users background colour becomes the <html> base once inverted.
        var rgb = ColorThemes.Parse(background) ?? (24, 24, 24);
        string canvas = ColorThemes.ToHex((byte)(255 - rgb.Item1), (byte)(255 - rgb.Item2), (byte)(255 - rgb.Item3));
        string css = "html{background:" + canvas + " !important;"
            + "filter:invert(1) hue-rotate(180deg)}"
            + "img,video,picture,canvas,[background],[style*=\"url(\"]{"
            + "filter:invert(1) hue-rotate(180deg)}";
        if (media is not null)
        {
            css = "@media " + media + "{" + css + "}";
        }
        string style = "<style>" + css + "</style>";
        int headClose = document.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
        return headClose < 0 ? style + document : document.Insert(headClose, style);
    }

    /// <summary>
    /// Just the message body without a wrapping document, so it can be
    /// embedded inline in the composer as-is.
    /// </summary>
    public static string InnerBody(MimeMessage message)
    {
        string html = BodyHtml(message);
        var match = BodyRegex().Match(html);
        return match.Success ? match.Groups[1].Value : html;
    }

    /// <summary>
    /// The message body as a quote for the compose view: like
    /// <see cref="InnerBody"/>, but wrapped in a class-scoped copy of its own
    /// styles, so the quote keeps the mail's fonts and sizes in the compose
    /// view as well. The scope keeps the copy from styling anything outside
    /// the quote.
    /// </summary>
    public static string QuotedBody(MimeMessage message)
    {
        string html = BodyHtml(message);
        var match = BodyRegex().Match(html);
        string body = match.Success ? match.Groups[1].Value : html;

        // The mail's styles and its body style are collected from the full
        // document, not from the body whose style blocks are stripped below.
        // The copies are scoped to the quote's own container.
        string quoteClass = "dc-quote-" + Guid.NewGuid().ToString("N")[..8];
        string style = QuoteStyles.Collect(html, "." + quoteClass);
        string bodyStyle = QuoteStyles.BodyStyle(html);
        string divAttrs = bodyStyle.Length > 0 ? " style=\"" + bodyStyle + "\"" : string.Empty;
        // A mail's own CSS must not leak into (or fight) the surrounding
        // compose view, so its style blocks are stripped except the kept copy.
        string stripped = StyleBlockRegex().Replace(body, string.Empty);
        if (style.Length == 0 && bodyStyle.Length == 0)
        {
            return stripped;
        }
        return $"<div class=\"{quoteClass}\"{divAttrs}>"
            + (style.Length > 0 ? "<style>" + style + "</style>" : string.Empty)
            + stripped + "</div>";
    }

    [GeneratedRegex("<style\\b[^>]*>.*?</style\\s*>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex StyleBlockRegex();

    private static string Addresses(InternetAddressList list)
        => WebUtility.HtmlEncode(string.Join("; ",
            list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name)
                ? m.Address
                : m.Name + " <" + m.Address + ">")));

    /// <summary>
    /// Quote of the original message for replies: a date/from/to/subject
    /// header block followed by the body, as one HTML fragment for the
    /// composer.
    /// </summary>
    public static string QuoteHtml(MimeMessage original)
    {
        var sb = new StringBuilder();
        // data-dc-original marks the start of the quoted mail.
        sb.Append("<br><br><div data-dc-original=\"1\" style=\"border:none;border-top:solid #cfd8d8 1.0pt;"
            + "padding:6px 0 0 0;font-family:'Segoe UI',Arial,sans-serif;font-size:10pt\">");
        sb.Append("<b>").Append(WebUtility.HtmlEncode(Localization.L.TC("Kopfblock", "Von:"))).Append("</b> ")
            .Append(Addresses(original.From)).Append("<br>");
        sb.Append("<b>").Append(WebUtility.HtmlEncode(Localization.L.TC("Kopfblock", "Gesendet:"))).Append("</b> ")
            .Append(WebUtility.HtmlEncode(SentText(original.Date.LocalDateTime))).Append("<br>");
        sb.Append("<b>").Append(WebUtility.HtmlEncode(Localization.L.TC("Kopfblock", "An:"))).Append("</b> ")
            .Append(Addresses(original.To)).Append("<br>");
        if (original.Cc.Count > 0)
        {
            sb.Append("<b>").Append(WebUtility.HtmlEncode(Localization.L.TC("Kopfblock", "Cc:"))).Append("</b> ")
                .Append(Addresses(original.Cc)).Append("<br>");
        }
        sb.Append("<b>").Append(WebUtility.HtmlEncode(Localization.L.TC("Kopfblock", "Betreff:"))).Append("</b> ")
            .Append(WebUtility.HtmlEncode(original.Subject ?? string.Empty));
        sb.Append("</div><br>");
        sb.Append(QuotedBody(original));
        return sb.ToString();
    }

    private static string SentText(DateTime local)
    {
        // Written out, not "2026-05-21 05:45": that is how a machine dumps a
        // timestamp. The form follows the UI language — dates are the one
        // place where writing ordinals the German way ("16. Mai") would read
        // wrong in other languages, so every other language gets its own
        // culture's long pattern (which itself carries the weekday).
        var ui = System.Globalization.CultureInfo.CurrentUICulture;
        string pattern = Localization.L.IsGerman
            ? "dddd, d. MMMM yyyy HH:mm"
            : ui.DateTimeFormat.LongDatePattern + " " + ui.DateTimeFormat.ShortTimePattern;
        return local.ToString(pattern, ui);
    }

    private static readonly Regex ReplyPrefix = new(
        @"^\s*(AW|RE|Antw|Odp|SV|VS|Vá|答复|回复)\s*[:：]",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex ForwardPrefix = new(
        @"^\s*(WG|FW|FWD|TR|Wtr|VB|PD|Továbbítás|转发)\s*[:：]",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Does the subject already carry a reply prefix (AW:, RE:, Antw:, Odp:, ...)?
    /// </summary>
    public static bool IsReplySubject(string? subject)
        => ReplyPrefix.IsMatch(subject ?? string.Empty);

    /// <summary>
    /// Does the subject already carry a forward prefix (WG:, FW:, FWD:, TR:, ...)?
    /// </summary>
    public static bool IsForwardSubject(string? subject)
        => ForwardPrefix.IsMatch(subject ?? string.Empty);

    private static readonly Regex AnyPrefixes = new(
        @"^(\s*(AW|RE|Antw|Odp|SV|VS|Vá|答复|回复|WG|FW|FWD|TR|Wtr|VB|PD|Továbbítás|转发)\s*(\[\d+\])?\s*[:：])+\s*",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The subject with every stacked reply/forward prefix removed, keeping
    /// its own casing and spacing — what the message list shows, so "Test"
    /// and "RE: Test" are the same thread name. Only the display uses it;
    /// conversation grouping still folds case via <see cref="TopicOf"/>.
    /// </summary>
    public static string SubjectWithoutPrefixes(string? subject)
        => System.Text.RegularExpressions.Regex
            .Replace(AnyPrefixes.Replace(subject ?? string.Empty, string.Empty),
                @"\s+", " ").Trim();

    /// <summary>
    /// The subject's topic: lowercased, with every stacked reply prefix
    /// (AW:, RE:, Antw:, Odp:, Fwd:, ...) stripped. Two mails belong to the
    /// same conversation when their topics are equal and non-empty.
    /// </summary>
    public static string TopicOf(string? subject)
        => SubjectWithoutPrefixes(subject).ToLowerInvariant();

    /// <summary>
    /// The reply prefix in the UI language: "RE:" in English and Russian,
    /// "RE :" in French, "答复:" in Chinese, "Odp:" in Polish, "Vá:" in
    /// Hungarian — falling back to "AW:".
    /// </summary>
    private static string ReplyPrefixText => Localization.L.Language switch
    {
        "en" or "ru" => "RE: ",
        "fr"         => "RE : ",
        "zh"         => "答复: ",
        "pl"         => "Odp: ",
        "hu"         => "Vá: ",
        _            => "AW: ",
    };

    /// <summary>The forward prefix in the UI language ("WG:" by default).</summary>
    private static string ForwardPrefixText => Localization.L.Language switch
    {
        "en" or "ru" => "FW: ",
        "fr"         => "TR : ",
        "zh"         => "转发: ",
        "pl"         => "PD: ",
        "hu"         => "Továbbítás: ",
        _            => "WG: ",
    };

    /// <summary>Subject with the language's reply prefix added if not present.</summary>
    public static string ReplySubject(string? subject)
    {
        string value = subject ?? string.Empty;
        return IsReplySubject(value) ? value : ReplyPrefixText + value;
    }

    /// <summary>Subject with the language's forward prefix added if not present.</summary>
    public static string ForwardSubject(string? subject)
    {
        string value = subject ?? string.Empty;
        return IsForwardSubject(value) ? value : ForwardPrefixText + value;
    }

    [GeneratedRegex("<body[^>]*>(.*)</body>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex BodyRegex();

    [GeneratedRegex("<script\\b[^>]*>.*?(?:</script\\b[^>]*>|$)",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex ScriptRegex();

    // Inline event handler attributes (onload=, onerror=, ...) inside a tag.
    [GeneratedRegex("[\\s/]+on[a-z]+\\s*=(?<=<[^<>]*)\\s*(?:\"[^\"]*\"|'[^']*'|[^\\s>]+)",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex EventHandlerRegex();

    // Script-scheme URLs at the start of an attribute value inside a tag.
    [GeneratedRegex("(?<=<[^<>]*=\\s*[\"']?\\s*)(?:java|vb)\\s*script\\s*:",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex ScriptSchemeRegex();

    [GeneratedRegex("src\\s*=\\s*[\"']?https?://", RegexOptions.IgnoreCase)]
    private static partial Regex ExternalImageRegex();

    // Any URI scheme followed by "://", not just http(s). The lookbehind keeps
    // a match from starting in the middle of a word or address.
    [GeneratedRegex("(?<![\\w.+-])((?:https?|[a-z][a-z0-9+.-]{1,30})://[^\\s<>\"']+)",
        RegexOptions.IgnoreCase)]
    private static partial Regex UrlRegex();
}
