using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

// Scoped HTML mail styling. Clients embed thoughtful <style> blocks (Stripe's
// receipt template sets font-size:14px on its wrapper, for example) and a
// bgcolor on <body>. Quoting drops both, so the message falls back to the
// renderer's defaults and everything inside — and the reply/forward box —
// renders at the wrong size and on the wrong background.
public static partial class QuoteStyles
{
    /// <summary>
    /// Non-greedy and Singleline so each block ends at its own closing tag even when the CSS spans
    /// lines; a document with several blocks yields several matches.
    /// </summary>
    [GeneratedRegex("<style\\b[^>]*>(.*?)</style\\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex StyleBlock();

    [GeneratedRegex("<body\\b([^>]*)>", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex BodyTag();

    [GeneratedRegex("\\bstyle\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase)]
    private static partial Regex StyleAttribute();

    /// <summary>
    /// The value may be unquoted; only '#' and word characters are taken, so a bgcolor ends at the
    /// first other character.
    /// </summary>
    [GeneratedRegex("\\bbgcolor\\s*=\\s*[\"']?([#\\w]+)", RegexOptions.IgnoreCase)]
    private static partial Regex BgColor();

    [GeneratedRegex("/\\*.*?\\*/", RegexOptions.Singleline)]
    private static partial Regex Comment();

    // Every rule of every <style> block, re-scoped to `scope` (a wrapper div id)
    // and re-emitted as one block that goes straight into the document head.
    public static string Collect(string html, string scope)
    {
        var css = new System.Text.StringBuilder();
        foreach (Match block in StyleBlock().Matches(html))
            css.Append(block.Groups[1].Value).Append('\n');
        // No <style> block gives an empty string rather than an empty scoped block.
        return css.Length > 0 ? Scope(css.ToString(), scope) : string.Empty;
    }

    // The document's own styling: its style="" attribute, plus its bgcolor as a
    // fallback the attribute outranks. body{margin} is dropped — our canvas
    // inset replaces it — and what remains has to sit on the wrapper div as an
    // inline style, so its quotes become single ones.
    public static string BodyStyle(string html)
    {
        var body = BodyTag().Match(html);
        if (!body.Success)
            return string.Empty;

        var attrs = body.Groups[1].Value;
        var style = StyleAttribute().Match(attrs) is { Success: true } s
            ? s.Groups[1].Success ? s.Groups[1].Value : s.Groups[2].Value
            : string.Empty;
        // The bgcolor goes first so a later background declaration in the attribute still wins;
        // the Contains check skips it entirely when the attribute already sets any background.
        if (BgColor().Match(attrs) is { Success: true } b && !style.Contains("background", StringComparison.OrdinalIgnoreCase))
            style = $"background-color:{b.Groups[1].Value};{style}";

        // Removes each margin declaration while keeping the ';' before it, so "color:red;margin:0"
        // becomes "color:red;" and then "color:red" after the trim.
        return Regex.Replace(style, @"(^|;)\s*margin[^;]*", "$1")
            .Replace('"', '\'')
            .Trim(' ', ';');
    }

    public static string Scope(string css, string scope)
    {
        // Block comments routinely contain braces and would swallow everything
        // after them; HTML comment markers keep the delimiters in a <style>.
        css = Comment().Replace(css, string.Empty).Replace("<!--", string.Empty).Replace("-->", string.Empty);
        var output = new System.Text.StringBuilder();
        var i = 0;
        ScopeBlock(css, ref i, scope, output, nested: false);
        // The result is raw text inside a <style> element, where a '<' could end
        // it; as a CSS escape it keeps its meaning in strings and identifiers.
        return output.ToString().Replace("<", "\\3C ");
    }

    private static void ScopeBlock(string css, ref int i, string scope, System.Text.StringBuilder output, bool nested)
    {
        while (i < css.Length)
        {
            SkipWhitespace(css, ref i);
            if (i >= css.Length)
                return;
            if (css[i] == '}')
            {
                i++;
                if (nested)
                    return;
                continue;
            }

            var open = css.IndexOf('{', i);
            var semi = css.IndexOf(';', i);
            // A statement at-rule such as @import or @charset ends at ';' before any '{' and is
            // dropped whole.
            if (css[i] == '@' && semi >= 0 && (open < 0 || semi < open))
            {
                i = semi + 1;
                continue;
            }
            // Text after the last '{' with no block is discarded.
            if (open < 0)
                return;

            var selector = css[i..open].Trim();
            i = open + 1;

            if (selector.StartsWith('@'))
            {
                var name = selector.Split([' ', '('], 2)[0].ToLowerInvariant();
                if (name is "@media" or "@supports")
                {
                    var inner = new System.Text.StringBuilder();
                    ScopeBlock(css, ref i, scope, inner, nested: true);
                    // A @media or @supports whose rules all scope to nothing is left out instead
                    // of emitted empty.
                    if (inner.Length > 0)
                        output.Append(selector).Append('{').Append(inner).Append('}');
                }
                else
                {
                    // Other block at-rules (@font-face, @keyframes and the like) are dropped with
                    // their nested braces.
                    SkipBlock(css, ref i);
                }
                continue;
            }

            // Rule bodies are taken as ending at the first '}', so a plain rule cannot contain
            // nested braces; a missing '}' runs to the end of the text.
            var close = css.IndexOf('}', i);
            if (close < 0)
                close = css.Length;
            var declarations = css[i..close].Trim();
            i = Math.Min(css.Length, close + 1);

            // Each comma-separated selector is scoped on its own: "p, td" becomes "#scope p,#scope
            // td".
            var scoped = selector.Split(',')
                .Select(s => ScopeSelector(s.Trim(), scope))
                .Where(s => s.Length > 0)
                .ToList();
            if (scoped.Count > 0 && declarations.Length > 0)
                output.Append(string.Join(",", scoped)).Append('{').Append(declarations).Append('}');
        }
    }

    // :root declarations carry the document's custom properties, which our wrapper
    // div has to define. body selectors keep their rules: on non-WebView renderers
    // body{margin:0} and the background shorthand is what widens the document to our
    // canvas and paints it.
    private static string ScopeSelector(string selector, string scope)
    {
        if (selector.Length == 0)
            return string.Empty;

        // ":root" and "html" prefixes are removed, so ":root" alone maps to the scope itself and
        // "html p" to "#scope p".
        var unrooted = Regex.Replace(selector, @"^(?::root|html)\b\s*", string.Empty, RegexOptions.IgnoreCase);
        // "body.dark > p" gives more ".dark" and tail "> p", producing "#scope.dark > p";
        // "bodytext" does not match because of \b.
        var bodyMatch = Regex.Match(unrooted, @"^body\b(?<more>[^\s>+~]*)\s*(?<tail>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (bodyMatch.Success)
        {
            return (scope + bodyMatch.Groups["more"].Value + (bodyMatch.Groups["tail"].Value.Length > 0 ? " " + bodyMatch.Groups["tail"].Value : string.Empty)).Trim();
        }

        return unrooted.Length == 0 ? scope : $"{scope} {unrooted}";
    }

    private static void SkipWhitespace(string css, ref int i)
    {
        while (i < css.Length && char.IsWhiteSpace(css[i]))
            i++;
    }

    private static void SkipBlock(string css, ref int i)
    {
        // Starts at depth 1 because the opening '{' has already been consumed by the caller.
        var depth = 1;
        while (i < css.Length && depth > 0)
        {
            if (css[i] == '{')
                depth++;
            else if (css[i] == '}')
                depth--;
            i++;
        }
    }
}
