using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Rewrites mail HTML into markup that a simpler rendering engine displays as intended.</summary>
public static partial class SimpleHtml
{
    /// <summary>
    /// A CSS `background` shorthand declaration, such as `background:#0f62fe`, where a declaration
    /// starts: after a brace, a semicolon or a style attribute's quote, so body text such as
    /// "Background: …" is left alone. It is rewritten as _background-color_ with the first colour
    /// it holds. Regex, not a CSS parser: where no colour is found, the declaration simply stays as
    /// it was.
    /// </summary>
    [GeneratedRegex(@"(?<=[{;""']\s*)background\s*:\s*(?<value>[^;""'}]+)", RegexOptions.IgnoreCase)]
    private static partial Regex BackgroundShorthand();
    /// <summary>
    /// Alternatives are tried left to right, so a hex value or a functional colour wins over the
    /// bare words inside it. Bare words also catch units and keywords, which NotColors filters out.
    /// </summary>
    [GeneratedRegex(@"#[0-9a-f]{3,8}\b|(?:rgba?|hsla?)\([^)]*\)|\b[a-z]+\b", RegexOptions.IgnoreCase)]
    private static partial Regex ColorToken();

    /// <summary>
    /// A table row, up to its own closing tag: rows of tables nested in its cells are counted, so
    /// their closing tags don't end it. Where the row carries a background colour, every cell of it
    /// that has none of its own gets the row's colour.
    /// </summary>
    [GeneratedRegex(@"<tr\b(?<attrs>[^>]*)>(?<cells>(?>[^<]+|<tr\b(?<open>)|</tr>(?<-open>)|<(?!/?tr\b))*)(?(open)(?!))</tr>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex TableRow();
    /// <summary>
    /// Accepts either a CSS background-color or a bgcolor attribute. The first group that matches
    /// supplies the colour.
    /// </summary>
    [GeneratedRegex(@"background-color\s*:\s*(?<color>[^;""']+)|\bbgcolor\s*=\s*[""']?(?<color>[#\w]+)", RegexOptions.IgnoreCase)]
    private static partial Regex RowColor();
    [GeneratedRegex(@"<t[dh]\b(?<attrs>[^>]*)>", RegexOptions.IgnoreCase)]
    private static partial Regex Cell();
    /// <summary>
    /// The match ends just after the opening quote, so text inserted at its end becomes the first
    /// declaration of the style.
    /// </summary>
    [GeneratedRegex(@"\bstyle\s*=\s*(?<q>[""'])", RegexOptions.IgnoreCase)]
    private static partial Regex StyleAttribute();

    /// <summary>
    /// Words of a background declaration that are not colours, so the colour is never e.g.
    /// _!important_, which the shorthand may carry.
    /// </summary>
    private static readonly HashSet<string> NotColors = new(StringComparer.OrdinalIgnoreCase)
    {
        "none", "url", "repeat", "no", "x", "y", "space", "round", "center", "top", "bottom",
        "left", "right", "fixed", "scroll", "local", "inherit", "initial", "unset", "revert",
        "auto", "cover", "contain", "border", "padding", "content", "box", "text", "important",
        "px", "em", "rgb", "rgba", "hsl", "hsla",
    };

    /// <summary>A _&lt;style&gt;_ block with its content.</summary>
    [GeneratedRegex(@"<style\b[^>]*>.*?</style>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex StyleBlock();

    /// <summary>
    /// A _display:table_, _table-row_ or _table-cell_ declaration. Only those inside a
    /// _&lt;style&gt;_ block are rewritten; a _style=&quot;&quot;_ attribute is left as it is.
    /// </summary>
    [GeneratedRegex(@"display\s*:\s*table(?:-row|-cell)?\b", RegexOptions.IgnoreCase)]
    private static partial Regex CssTableDisplay();

    /// <summary>A paragraph or division holding only a non-breaking space, mostly Office markup's vertical spacers.</summary>
    [GeneratedRegex(@"(?<open><(?<tag>p|div)\b[^>]*>)\s*(?:&nbsp;|&#160;|&#xa0;|\u00A0)\s*(?<close></\k<tag>>)",
        RegexOptions.IgnoreCase)]
    private static partial Regex EmptyBlock();

    /// <summary>An image hidden with _display:none_; it is removed.</summary>
    [GeneratedRegex(@"<img\b[^>]*?\bstyle\s*=\s*[""'][^""']*?display\s*:\s*none[^>]*>",
        RegexOptions.IgnoreCase)]
    private static partial Regex HiddenImage();

    /// <summary>
    /// Markup authored for inline elements (_img_, _a_) may use _display:block_ to add layout.
    /// Keep the rest of the style, only that declaration goes.
    /// </summary>
    [GeneratedRegex(@"(?<before><(?:a|img)\b[^>]*?\bstyle\s*=\s*(?<q>[""']))(?<style>[^""']*)\k<q>",
        RegexOptions.IgnoreCase)]
    private static partial Regex LinkOrImageStyle();
    /// <summary>
    /// Also removes an optional !important and the trailing semicolon, so the remaining
    /// declarations stay well formed.
    /// </summary>
    [GeneratedRegex(@"display\s*:\s*(?:inline-)?block\s*(?:!important)?\s*;?", RegexOptions.IgnoreCase)]
    private static partial Regex BlockDisplay();

    /// <summary>
    /// A translucent colour. The only colour beneath it is taken to be the page's own white, so the
    /// tint is blended there and handed over opaque, built from the red, green, blue and alpha groups.
    /// </summary>
    [GeneratedRegex(@"rgba\(\s*(?<r>\d+)\s*,\s*(?<g>\d+)\s*,\s*(?<b>\d+)\s*,\s*(?<a>[\d.]+%?)\s*\)",
        RegexOptions.IgnoreCase)]
    private static partial Regex Rgba();

    /// <summary>
    /// A table with <c>align=center</c>. The attribute is rewritten as auto left and right margins,
    /// which centre the table under every engine.
    /// </summary>
    [GeneratedRegex(@"<table(?<a>\b[^>]*?)\s+align\s*=\s*[""']?center[""']?(?<b>[^>]*)>", RegexOptions.IgnoreCase)]
    private static partial Regex CenteredTable();

    /// <summary>Media queries mark enlarged fonts, desktop-only tables and single-column switches. An
    /// engine ignores them, so the author's width feature is evaluated against the engine's actual
    /// viewport and its rules are kept or dropped.</summary>
    [GeneratedRegex(@"\(\s*(?<feature>min-width|max-width)\s*:\s*(?<value>[\d.]+)\s*(?<unit>px|em|rem)?\s*\)",
        RegexOptions.IgnoreCase)]
    private static partial Regex WidthFeature();

    /// <summary>Adjusts a message's markup for a rendering engine: every _@media_ block whose condition
    /// matches the viewport is kept and the others dropped, then CSS the engine handles poorly is
    /// rewritten.</summary>
    public static string Prepare(string html, int viewportWidth = 800)
    {
        // This runs first so that the later rewrites only see rules from media blocks that were
        // kept, with their @media wrappers already gone.
        html = ResolveMediaQueries(html, viewportWidth);
        // Inside <style> blocks, table displays become block displays.
        html = StyleBlock().Replace(html, match =>
            CssTableDisplay().Replace(match.Value, "display:block"));
        // Replacing the non-breaking space with a line break keeps the spacer's height.
        html = EmptyBlock().Replace(html, "${open}<br>${close}");
        // The whole tag goes, not just its style, so the hidden image takes no space.
        html = HiddenImage().Replace(html, string.Empty);
        // The matched closing quote is consumed by the pattern, so it is appended again to close
        // the style attribute.
        html = LinkOrImageStyle().Replace(html,
            match => match.Groups["before"].Value
                + BlockDisplay().Replace(match.Groups["style"].Value, string.Empty)
                + match.Groups["q"].Value);
        // Translucent colours become opaque hex before the background rewrite. For example,
        // rgba(0,0,0,0.5) gives 127.5 per channel, which rounds to 128, so the result is #808080.
        html = Rgba().Replace(html, match => BlendOnWhite(match));
        // Existing style text is kept, and the margins are added in front of it.
        html = CenteredTable().Replace(html, m => CenterTable(m));
        // A `background` shorthand becomes `background-color` with the colour read out of it.
        html = BackgroundShorthand().Replace(html, match =>
        {
            // A null colour leaves the declaration unchanged, including any image or position it
            // holds.
            var color = ColorOf(match.Groups["value"].Value);
            return color is null ? match.Value : "background-color:" + color;
        });
        // A row's colour is put on the cells that lack one of their own.
        return TableRow().Replace(html, m => PropagateRowColor(m));
    }

    /// <summary>The first colour in a background declaration's value: a hex or functional colour, or
    /// any keyword that is not of a known non-colour set.</summary>
    public static string? ColorOf(string value)
    {
        // url(...) is blanked first, so words from an image path are never read as a colour.
        value = Regex.Replace(value, @"url\([^)]*\)", " ", RegexOptions.IgnoreCase);
        foreach (Match token in ColorToken().Matches(value))
        {
            var color = token.Value;
            // Hex and functional tokens are returned without checking NotColors.
            if (color.StartsWith('#') || color.Contains('('))
                return color;
            if (!NotColors.Contains(color))
                return color;
        }
        // No colour token was found. The caller keeps the shorthand as written.
        return null;
    }

    /// <summary>A row carrying a colour pushes it into the cells that lack one.</summary>
    private static string PropagateRowColor(Match row)
    {
        var attrs = row.Groups["attrs"].Value;
        // Rows nested in the cells are done first, so their own colour wins in their cells.
        var content = TableRow().Replace(row.Groups["cells"].Value, m => PropagateRowColor(m));
        // Only the row's own attributes are checked, never its cells. Rows without a colour keep
        // their cells as they were.
        var owner = RowColor().Match(attrs);
        if (!owner.Success)
            return "<tr" + attrs + ">" + content + "</tr>";
        var color = owner.Groups["color"].Value.Trim();
        var cells = Cell().Replace(content, cell =>
        {
            var cellAttrs = cell.Groups["attrs"].Value;
            // A cell with its own background-color or bgcolor keeps it.
            if (RowColor().IsMatch(cellAttrs))
                return cell.Value;
            var style = StyleAttribute().Match(cellAttrs);
            // This is the literal "<td" or "<th" exactly as written, so the tag's original case is
            // kept.
            var tag = cell.Value[..3];
            return style.Success
                ? tag + cellAttrs.Insert(style.Index + style.Length, "background-color:" + color + ";") + ">"
                : tag + cellAttrs + " style=\"background-color:" + color + "\">";
        });
        // The row is rebuilt from its parts. Only cell opening tags can differ from the input.
        return "<tr" + attrs + ">" + cells + "</tr>";
    }

    /// <summary>
    /// The tint over white the rgba approximates:
    /// over=(1-a) x backdrop + a x colour, in 8-bit channels, rounded half away from zero. The alpha
    /// is clamped to the range from 0 to 1.
    /// </summary>
    private static string BlendOnWhite(Match m)
    {
        // A percentage alpha is divided by 100, so 50% becomes 0.5.
        var alpha = m.Groups["a"].Value.EndsWith('%')
            ? decimal.Parse(m.Groups["a"].Value.TrimEnd('%'), CultureInfo.InvariantCulture) / 100
            : decimal.Parse(m.Groups["a"].Value, CultureInfo.InvariantCulture);
        // Channels above 255 are capped before blending.
        int Channel(string name) => (int)Math.Round(
            alpha * Math.Min(255, int.Parse(m.Groups[name].Value)) + (1 - alpha) * 255,
            MidpointRounding.AwayFromZero);
        alpha = Math.Clamp(alpha, 0, 1);
        // Each channel is written as two lowercase hex digits.
        return $"#{Channel("r"):x2}{Channel("g"):x2}{Channel("b"):x2}";
    }

    private static string CenterTable(Match m)
    {
        // Joining the text on both sides of the match drops align=center and keeps every other
        // attribute.
        var attrs = m.Groups["a"].Value + m.Groups["b"].Value;
        var style = StyleAttribute().Match(attrs);
        var centred = "margin-left:auto;margin-right:auto";
        attrs = style.Success
            ? attrs.Insert(style.Index + style.Length, centred + ";")
            : attrs + " style=\"" + centred + "\"";
        return "<table" + attrs + ">";
    }

    /// <summary>Keeps the content of each @media block, bounded by its brace pair, whose condition
    /// matches the viewport width, and drops the others.</summary>
    public static string ResolveMediaQueries(string html, int viewportWidth)
    {
        // Text outside media blocks is copied unchanged. A kept block loses only its @media header
        // and its outer braces.
        var builder = new System.Text.StringBuilder(html.Length);
        var position = 0;
        while (true)
        {
            var atMedia = html.IndexOf("@media", position, StringComparison.OrdinalIgnoreCase);
            if (atMedia < 0)
                break;
            // The first brace after @media opens the block. The condition is everything in
            // between.
            var open = html.IndexOf('{', atMedia);
            if (open < 0)
                break;
            // If there is no brace or no balanced closing brace, the loop stops and the rest of
            // the input is copied verbatim.
            var close = MatchingBrace(html, open);
            if (close < 0)
                break;
            builder.Append(html, position, atMedia - position);
            // The offset of 6 skips the "@media" keyword itself.
            var condition = html[(atMedia + 6)..open];
            if (MediaMatches(condition, viewportWidth))
                builder.Append(html, open + 1, close - open - 1);
            position = close + 1;
        }
        builder.Append(html, position, html.Length - position);
        return builder.ToString();
    }

    private static int MatchingBrace(string text, int open)
    {
        var depth = 0;
        // Counting depth lets the rule braces inside the block pass without ending it. Only the
        // brace that returns depth to zero closes the block.
        for (var index = open; index < text.Length; index++)
        {
            if (text[index] == '{')
                depth++;
            else if (text[index] == '}' && --depth == 0)
                return index;
        }
        return -1;
    }

    /// <summary>Whether any comma-separated alternative of a media condition list matches the
    /// viewport width.</summary>
    public static bool MediaMatches(string condition, int viewportWidth) =>
        condition.Split(',').Any(part => PartMatches(part.Trim().ToLowerInvariant(), viewportWidth));

    /// <summary>A single comma-free alternative with its width features checked. A part describing
    /// any medium other than screen or all never applies.</summary>
    private static bool PartMatches(string part, int width)
    {
        // An empty alternative never matches, and neither does a negated one.
        if (part.Length == 0 || part.StartsWith("not ", StringComparison.Ordinal))
            return false;
        var widthOk = true;
        var rest = WidthFeature().Replace(part, match =>
        {
            var value = double.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture);
            var unit = match.Groups["unit"].Value;
            // em and rem are taken as 16 pixels, so 40em is compared as 640.
            if (unit is "em" or "rem")
                value *= 16;
            // Every width feature in the alternative must hold. For example, with a width of 800,
            // max-width:600px fails.
            widthOk &= match.Groups["feature"].Value == "min-width" ? width >= value : width <= value;
            return " ";
        });
        if (!widthOk)
            return false;
        // Once the width features are removed, only medium words and "and" should remain. Any
        // other leftover word makes the alternative fail.
        var media = rest.Replace("and", " ")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(word => word != "only");
        return media.All(word => word is "screen" or "all");
    }

    /// <summary>An image loaded over http or https.</summary>
    [GeneratedRegex(@"<img\b[^>]*?\bsrc\s*=\s*[""']?https?://[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex ExternalImage();

    [GeneratedRegex(@"\balt\s*=\s*(?<q>[""'])(?<alt>.*?)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex AltText();

    /// <summary>
    /// Every http or https image is replaced, either by its bracketed alt label or by nothing.
    /// </summary>
    public static string WithoutExternalImages(string html) =>
        ExternalImage().Replace(html, match =>
        {
            var alt = AltText().Match(match.Value);
            // The label is decoded and then encoded again when output, so entities in alt text
            // show as characters and never as markup.
            var label = alt is { Success: true } ? WebUtility.HtmlDecode(alt.Groups["alt"].Value).Trim() : string.Empty;
            // A tiny image, or one without a label, is removed with no trace.
            return !IsTiny(match.Value) && label.Length > 0
                ? "<span style=\"color:#687072\">[" + WebUtility.HtmlEncode(label) + "]</span>"
                : string.Empty;
        });

    /// <summary>An image's width or height, as an attribute or a CSS declaration. An image 32 pixels
    /// or less in either is removed outright; every other image keeps its place through its label.</summary>
    [GeneratedRegex(@"\b(?:width|height)\s*(?:=\s*[""']?|:\s*)(?<size>\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex ImageSize();

    /// <summary>
    /// If either size is 32 or less, the image counts as tiny, even when the other size is large.
    /// </summary>
    private static bool IsTiny(string img) => ImageSize().Matches(img).Any(m => int.Parse(m.Groups["size"].Value) <= 32);
}
