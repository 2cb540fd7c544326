/*
 * Supplies the HTML fragments that the Insert tab of the compose window adds to a message. Shapes,
 * pictograms and formulas come back as newly built arrays of groups, and each item pairs a visible
 * caption with the literal markup it inserts; two private helpers produce the table-cell boxes and
 * the large coloured characters. The other methods build markup from what the user gives: selected
 * text, a bookmark name, a URL, or the content of a chosen file. The drop cap, bookmark and URL
 * methods return null when nothing usable is left.
 */
using System.Net;
using System.Text.RegularExpressions;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.Compose;

/// <summary>One insertable object: the visible caption and the markup it inserts.</summary>
public sealed record InsertionItem(string Text, string Html);

/// <summary>A titled group of insertable objects shown on one Insert tab.</summary>
public sealed record InsertionGroup(string Name, IReadOnlyList<InsertionItem> Items);

/// <summary>
/// The objects the Insert tab can add beyond pictures and plain text, and the
/// literal markup each one inserts.
/// </summary>
public static class ComposeInsertions
{
    /// <summary>
    /// Border colour of every box and of the text box, and the colour that every blue glyph passes
    /// explicitly.
    /// </summary>
    private const string Blue = "#0f6cbd";
    private const string LightBlue = "#cfe4fa";

    /// <summary>
    /// Each shape is a one-cell table whose outline comes from border-radius: "0" gives square
    /// corners, and "50%" gives a circle on 100 by 100 or an oval on 160 by 80.
    /// border-collapse:separate is kept because CSS ignores radius on collapsed table borders. The
    /// &amp;nbsp; keeps the empty cell from collapsing, and the trailing &lt;br&gt; starts what
    /// follows on a new line.
    /// </summary>
    private static string Box(string radius, string width, string height, string fill)
    {
        return "<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:separate\"><tr>"
            + $"<td width=\"{width}\" height=\"{height}\" style=\"border:2px solid {Blue};background:{fill};border-radius:{radius}\">&nbsp;</td>"
            + "</tr></table><br>";
    }

    /// <summary>
    /// The glyph is inserted as given, normally a numeric character reference. line-height:1 keeps
    /// the 48px character from making its line taller than the glyph.
    /// </summary>
    private static string Glyph(string glyph, string color = "#0f6cbd")
    {
        return $"<span style=\"font-size:48px;line-height:1;color:{color}\">{glyph}</span>";
    }

    /// <summary>Rectangles, ovals and symbol characters.</summary>
    public static IReadOnlyList<InsertionGroup> Shapes()
    {
        // The captions are computed on every call, so each call returns new groups.
        return new[]
        {
            new InsertionGroup(L.T("Rechtecke"), new[]
            {
                new InsertionItem(L.T("Rechteck"), Box("0", "160", "80", LightBlue)),
                new InsertionItem(L.T("Abgerundetes Rechteck"), Box("14px", "160", "80", LightBlue)),
                new InsertionItem(L.T("Quadrat"), Box("0", "100", "100", LightBlue)),
                new InsertionItem(L.T("Oval"), Box("50%", "160", "80", LightBlue)),
                new InsertionItem(L.T("Kreis"), Box("50%", "100", "100", LightBlue)),
                new InsertionItem(L.T("Rahmen ohne Füllung"), Box("0", "160", "80", "transparent")),
            }),
            new InsertionGroup(L.T("Zeichen"), new[]
            {
                new InsertionItem(L.T("Pfeil nach rechts"), Glyph("&#10132;", Blue)),
                new InsertionItem(L.T("Pfeil nach links"), Glyph("&#11013;", Blue)),
                new InsertionItem(L.T("Pfeil nach oben"), Glyph("&#11014;", Blue)),
                new InsertionItem(L.T("Pfeil nach unten"), Glyph("&#11015;", Blue)),
                new InsertionItem(L.T("Doppelpfeil"), Glyph("&#8596;", Blue)),
                new InsertionItem(L.T("Dreieck"), Glyph("&#9650;", Blue)),
                new InsertionItem(L.T("Raute"), Glyph("&#9670;", Blue)),
                new InsertionItem(L.T("Stern"), Glyph("&#9733;", "#e8a400")),
                new InsertionItem(L.T("Herz"), Glyph("&#9829;", "#c4314b")),
                new InsertionItem(L.T("Haken"), Glyph("&#10004;", "#107c10")),
                new InsertionItem(L.T("Kreuz"), Glyph("&#10008;", "#c4314b")),
            }),
        };
    }

    /// <summary>Emoji and common business pictograms.</summary>
    public static IReadOnlyList<InsertionGroup> Pictograms()
    {
        // Each string is both the caption and, after encoding by Group, the inserted markup.
        return new[]
        {
            Group(L.T("Gesichter"), "😀", "😃", "😄", "😁", "😆", "😅", "😂", "🙂", "😉", "😊", "😍", "😘", "😎", "🤔", "😐", "😢", "😭", "😡", "🙄", "😴"),
            Group(L.T("Gesten"), "👍", "👎", "👏", "🙌", "🙏", "👋", "🤝", "✌", "👌", "💪", "☝", "👉"),
            Group(L.T("Büro"), "📧", "📎", "📅", "📞", "💻", "📝", "📌", "📊", "📈", "📁", "🔒", "🔑", "💡", "⏰", "✅", "❌", "⚠", "❓", "❗"),
            Group(L.T("Natur und Wetter"), "☀", "⛅", "☁", "🌧", "❄", "🌈", "🔥", "🌱", "🌻", "🌍"),
            Group(L.T("Sonstiges"), "🎉", "🎁", "🎂", "🏆", "⭐", "❤", "💯", "🚀", "🚗", "✈", "🏠", "☕", "🍕"),
        };
    }

    private static InsertionGroup Group(string name, params string[] symbols)
    {
        // The caption keeps the raw symbol, while the markup passes through HtmlEncode so that any
        // character HTML treats specially is escaped.
        return new InsertionGroup(name, symbols.Select(s => new InsertionItem(s, WebUtility.HtmlEncode(s))).ToArray());
    }

    /// <summary>Formulas assembled from styled text: super- and subscript tags and a stroke built from a one pixel border.</summary>
    public static IReadOnlyList<InsertionGroup> Formulas()
    {
        // The fraction stacks two block spans inside an inline-block, and the upper span's bottom
        // border draws the fraction stroke. The root sign's bar is a top border over the radicand,
        // so the bar spans exactly the enclosed text.
        return new[]
        {
            new InsertionGroup(L.T("Bausteine"), new[]
            {
                new InsertionItem("a / b", "<span style=\"display:inline-block;text-align:center;vertical-align:middle\">" +
                    "<span style=\"display:block;border-bottom:1px solid\">a</span>" +
                    "<span style=\"display:block\">b</span></span>"),
                new InsertionItem("x²", "x<sup>2</sup>"),
                new InsertionItem("xⁿ", "x<sup>n</sup>"),
                new InsertionItem("xᵢ", "x<sub>i</sub>"),
                new InsertionItem("√x", "&radic;<span style=\"border-top:1px solid\">x</span>"),
                new InsertionItem("Σ", "&sum;<sub>i=1</sub><sup>n</sup> x<sub>i</sub>"),
                new InsertionItem("∫", "&int;<sub>a</sub><sup>b</sup> f(x) dx"),
            }),
            new InsertionGroup(L.T("Bekannte Formeln"), new[]
            {
                new InsertionItem(L.T("Satz des Pythagoras"), "a<sup>2</sup> + b<sup>2</sup> = c<sup>2</sup>"),
                new InsertionItem(L.T("Binomische Formel"), "(a + b)<sup>2</sup> = a<sup>2</sup> + 2ab + b<sup>2</sup>"),
                new InsertionItem(L.T("Kreisfläche"), "A = &pi; &middot; r<sup>2</sup>"),
                new InsertionItem(L.T("Energie"), "E = m &middot; c<sup>2</sup>"),
                new InsertionItem(L.T("Quadratische Gleichung"), "x = (&minus;b &plusmn; &radic;<span style=\"border-top:1px solid\">b<sup>2</sup> &minus; 4ac</span>) / 2a"),
            }),
            new InsertionGroup(L.T("Zeichen"), new[]
                {
                    "±", "×", "÷", "≠", "≈", "≤", "≥", "∞", "π", "α", "β", "γ", "Δ", "Ω", "µ", "‰",
                    "½", "¼", "¾", "∈", "∀", "∃", "∂", "∇",
                }.Select(s => new InsertionItem(s, WebUtility.HtmlEncode(s))).ToArray()),
        };
    }

    /// <summary>
    /// A framed cell at 60% of the available width, holding placeholder text for the user to type
    /// over; the trailing &lt;br&gt; leaves a line to continue after the box.
    /// </summary>
    public static string TextBox()
    {
        return "<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:separate;width:60%\"><tr>"
            + $"<td style=\"border:1px solid {Blue};padding:8px 12px;background:#f3f9fd\">{L.T("Text eingeben")}</td>"
            + "</tr></table><br>";
    }

    /// <summary>The selected text with its first character dropped as a large initial.</summary>
    public static string DropCap(string selectedText)
    {
        // selectedText must not be null. Only leading whitespace is dropped, so the initial is a
        // visible character; input that is entirely whitespace yields null.
        var text = selectedText.TrimStart();
        if (text.Length == 0) {
            return null;
        }
        // A high surrogate starts a two-char character, so both chars go into the initial. For
        // "😀abc", cap is 2 and the rest is "abc". A lone high surrogate of length 1 takes cap 1.
        var cap = char.IsHighSurrogate(text[0]) && text.Length > 1 ? 2 : 1;
        // float:left with line-height 0.85 lets the following text wrap beside the enlarged
        // initial. Both parts are encoded, so the selection is inserted as text, never as markup.
        return "<span style=\"float:left;font-size:3.2em;line-height:0.85;font-weight:bold;padding:2px 6px 0 0\">"
            + WebUtility.HtmlEncode(text.Substring(0, cap)) + "</span>"
            + WebUtility.HtmlEncode(text.Substring(cap));
    }

    /// <summary>A named anchor that a link can jump to.</summary>
    public static string Bookmark(string name, out string cleaned)
    {
        // Runs of characters other than letters, digits, '_' and '-' become one '_', then edge
        // underscores are cut: "  Kapitel 3: Ende " becomes "Kapitel_3_Ende", and "!!" becomes "".
        // cleaned is assigned before the null return, so the caller sees the result either way.
        cleaned = Regex.Replace(name.Trim(), @"[^\p{L}\p{N}_-]+", "_").Trim('_');
        if (cleaned.Length == 0) {
            return null;
        }
        var id = WebUtility.HtmlEncode(cleaned);
        // The anchor carries both id and name, with the same encoded value.
        return $"<a id=\"{id}\" name=\"{id}\"></a>";
    }

    /// <summary>
    /// An image reference for a URL. The element carries only the URL.
    /// </summary>
    public static string ImageFromUrl(string url)
    {
        url = url.Trim();
        if (url.Length == 0) {
            return null;
        }
        if (!url.Contains("://", StringComparison.Ordinal)) {
            url = "https://" + url;
        }
        // Anything that does not parse as absolute, or that uses a scheme other than http or
        // https, yields null.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) {
            return null;
        }
        // The URL is encoded for the attribute. max-width keeps a wide picture within the message
        // width.
        return "<img src=\"" + WebUtility.HtmlEncode(uri.AbsoluteUri) + "\" style=\"max-width:100%\">";
    }

    /// <summary>
    /// The text a chosen file contributes to the message.
    /// HTML files contribute their body without scripts; other text is encoded with its line breaks kept.
    /// </summary>
    public static string TextFromFile(string fileName, string content)
    {
        // The extension is lowercased, so ".HTML" counts; a name without an extension takes the
        // plain-text branch.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        if (extension == ".htm" || extension == ".html") {
            // The greedy group spans from the first <body ...> to the last </body>. Without a body
            // element, the whole content is used.
            var body = Regex.Match(content, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var markup = body.Success ? body.Groups[1].Value : content;
            // The lazy match removes each script element separately, keeping the text between two
            // scripts.
            return Regex.Replace(markup, @"<script\b.*?</script>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }
        // Encoding runs first, so the inserted <br> is not escaped. "\r\n" is replaced before
        // "\n", so "a\r\nb" gives "a<br>b" with no stray "\r".
        return WebUtility.HtmlEncode(content).Replace("\r\n", "<br>").Replace("\n", "<br>");
    }
}
