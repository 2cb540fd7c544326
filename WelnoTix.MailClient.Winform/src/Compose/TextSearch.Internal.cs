/*
 * Computes matches, replacements and match counts for plain text, and builds the script calls that
 * do the same inside the preview HTML. The text side runs the query's regex over the whole string,
 * drops empty matches, and picks the match before or after the current selection, wrapping at
 * either end. The HTML side puts the injected script in front of every call, so the first call
 * installs window.dcFind and later ones reuse it. The page answers with a string, which
 * ParseResult or ParseCount turns back into numbers. Both sides report a zero-based match index,
 * the total and a wrap flag in the same form.
 */
namespace WelnoTix.MailClient.Compose;

using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Rechnet im reinen Text die Suche, den ersetzten Text und die Trefferzahl aus – unabhängig
/// von der Oberfläche.
/// </summary>
internal static class TextSearch
{
    /// <summary>
    /// Returns the range of the match to select and its zero-based index among all non-empty
    /// matches. A forward search takes the first match that starts at or after the selection end,
    /// so a match that is already selected is skipped. Example: matches at 2, 10 and 20, each 3
    /// long, and selection 10..13 give index 2 at 20 with no wrap. With the selection at 20..23, no
    /// match qualifies, so the result is index 0 and wrapped.
    /// </summary>
    public static TextSearchResult Find(string text, TextSearchQuery query, int selectionStart, int selectionLength, bool backwards, out int matchStart, out int matchLength)
    {
        // When no match is returned, the out values stay zero, so callers must check the result
        // rather than these values.
        matchStart = matchLength = 0;
        if (query.IsEmpty)
        {
            return TextSearchResult.None;
        }

        // Empty matches are dropped so they are neither counted nor selected. The script's ranges
        // function skips them too, which keeps the counts equal between the text box and the
        // preview.
        var matches = query.ToRegex().Matches(text).Where(m => m.Length > 0).ToList();
        if (matches.Count == 0)
        {
            return TextSearchResult.None;
        }

        int index;
        var wrapped = false;
        if (backwards)
        {
            // A backward search takes the last match that ends at or before the selection start.
            // With matches at 2, 10 and 20 (each 3 long) and the caret at 15, this is the match at
            // 10, index 1.
            index = matches.FindLastIndex(m => m.Index + m.Length <= selectionStart);
            if (index < 0)
            {
                index = matches.Count - 1;
                wrapped = true;
            }
        }
        else
        {
            index = matches.FindIndex(m => m.Index >= selectionStart + selectionLength);
            if (index < 0)
            {
                index = 0;
                wrapped = true;
            }
        }

        matchStart = matches[index].Index;
        matchLength = matches[index].Length;
        // The index is zero-based, like k in the script's find.
        return new TextSearchResult(index, matches.Count, wrapped);
    }

    /// <summary>Das Auswahl-Ersetzen gilt nur, wenn die Auswahl genau der Treffer ist – alles andere geht die Markierung unberührt weiter.</summary>
    public static bool IsMatch(string? selectedText, TextSearchQuery query)
    {
        // A null or empty selection never counts as a match, so a replace then only moves on to
        // the next match.
        if (query.IsEmpty || string.IsNullOrEmpty(selectedText))
        {
            return false;
        }

        var match = query.ToRegex().Match(selectedText);
        // Match also succeeds on a substring, so the index and length checks demand that the regex
        // covers the whole selection. For a query matching only "cat", the selection "cats" fails.
        return match.Success && match.Index == 0 && match.Length == selectedText.Length;
    }

    /// <summary>
    /// Replaces every non-empty match in a single pass and reports through count how many were
    /// replaced.
    /// </summary>
    public static string ReplaceAll(string text, TextSearchQuery query, string replacement, out int count)
    {
        count = 0;
        if (query.IsEmpty)
        {
            return text;
        }

        var found = 0;
        var result = query.ToRegex().Replace(text, _ =>
        {
            // Empty matches are returned unchanged and not counted, following Find's rule. Because
            // the evaluator's return value is inserted literally, $ references in the replacement
            // are not expanded.
            if (_.Length == 0)
            {
                return _.Value;
            }

            found++;
            return replacement;
        });
        // An out parameter cannot be used inside a lambda, so the local found collects the count
        // and is copied out afterwards.
        count = found;
        return result;
    }

    #region Für das HTML der Vorschau

    /// <summary>
    /// Script comes first so the call can define window.dcFind on its first use; later runs return
    /// at once because the object already exists. The page answers "index/count/wrapped", for
    /// example "-1/0/0" when nothing matches.
    /// </summary>
    public static string FindCall(TextSearchQuery query, bool backwards) => Script + $"window.dcFind.find({Js(query.Pattern)},{Bool(query.MatchCase)},{Bool(backwards)})";

    /// <summary>
    /// The page replaces only when the current selection matches the pattern as a whole and the
    /// editor is editable. It then searches forward, so the answer has the same shape as
    /// FindCall's.
    /// </summary>
    public static string ReplaceCall(TextSearchQuery query, string replacement) => Script + $"window.dcFind.replace({Js(query.Pattern)},{Bool(query.MatchCase)},{Js(replacement)})";

    /// <summary>
    /// The page answers with the count as a string, and with "0" when the editor is not editable or
    /// nothing matches.
    /// </summary>
    public static string ReplaceAllCall(TextSearchQuery query, string replacement) => Script + $"window.dcFind.replaceAll({Js(query.Pattern)},{Bool(query.MatchCase)},{Js(replacement)})";

    /// <summary><c>"3/17/1"</c> → aktueller Treffer 3 von 17, zurück auf den Anfang umgebrochen.</summary>
    public static TextSearchResult ParseResult(string? raw)
    {
        // Unquote accepts the answer either JSON-quoted or bare. Example: "\"0/3/1\"" becomes
        // "0/3/1", which gives index 0, count 3 and wrapped.
        var parts = Unquote(raw).Split('/');
        // Anything that does not have three parts with two integers becomes None. Only the exact
        // "1" in the third part counts as wrapped.
        return parts.Length == 3
            && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var index)
            && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var count)
                ? new TextSearchResult(index, count, parts[2] == "1")
                : TextSearchResult.None;
    }

    /// <summary>
    /// A missing or unparsable answer counts as zero replacements.
    /// </summary>
    public static int ParseCount(string? raw) => int.TryParse(Unquote(raw), NumberStyles.Integer, CultureInfo.InvariantCulture, out var count) ? count : 0;

    /// <summary>
    /// Null, empty and the literal null become an empty string, which then fails to parse. Quoted
    /// text is decoded as a JSON string so that escapes are resolved; if decoding throws, only the
    /// surrounding quotes are trimmed.
    /// </summary>
    private static string Unquote(string? raw)
    {
        if (string.IsNullOrEmpty(raw) || raw == "null")
        {
            return string.Empty;
        }

        if (!raw.StartsWith('"'))
        {
            return raw;
        }

        try
        {
            return JsonSerializer.Deserialize<string>(raw) ?? string.Empty;
        }
        catch (JsonException)
        {
            return raw.Trim('"');
        }
    }

    /// <summary>
    /// A serialized JSON string is a quoted, escaped literal that is also valid JavaScript, so
    /// quotes or backslashes in a pattern or replacement cannot end the call's argument early.
    /// </summary>
    private static string Js(string value) => JsonSerializer.Serialize(value);

    /// <summary>
    /// bool.ToString gives True and False, which JavaScript does not recognise, so lowercase
    /// literals are written instead.
    /// </summary>
    private static string Bool(bool value) => value ? "true" : "false";

    /// <summary>
    /// The guard makes this a no-op on a page where the script was never run. The trailing empty
    /// string makes the evaluated result a string.
    /// </summary>
    public const string ClearCall = "if (window.dcFind) window.dcFind.clear(); ''";

    #endregion Für das HTML der Vorschau

    #region Script für das HTML der Vorschau

    /// <summary>
    /// collect joins the text nodes under #ed (or the body) into one string, skipping SCRIPT-like
    /// elements and adding one newline around block elements. at maps an offset back to a node by
    /// binary search; with end=true it prefers the earlier node at a boundary. Highlights use
    /// CSS.highlights only where it exists. find wraps like TextSearch.Find, but without a
    /// selection in the editor it starts at the first or last match and does not set the wrap flag.
    /// replaceAll edits from the last match backwards, so each insertion leaves the ranges before
    /// it in place.
    /// </summary>
    public const string Script = """
        (function () {
          if (window.dcFind) return;
          var BLOCK = /^(ADDRESS|ARTICLE|ASIDE|BLOCKQUOTE|BR|DD|DIV|DL|DT|FIELDSET|FIGCAPTION|FIGURE|FOOTER|FORM|H[1-6]|HEADER|HR|LI|MAIN|NAV|OL|P|PRE|SECTION|TABLE|TBODY|TD|TFOOT|TH|THEAD|TR|UL)$/;
          var SKIP = /^(SCRIPT|STYLE|HEAD|TITLE|NOSCRIPT|TEMPLATE|SVG)$/;
          var styled = false;
          function root() { return document.getElementById('ed') || document.body; }
          function style() {
            if (styled) return;
            styled = true;
            try {
              var s = new CSSStyleSheet();
              s.replaceSync('::highlight(dc-find){background-color:#fde68a;color:#000}::highlight(dc-find-cur){background-color:#f59e0b;color:#000}');
              document.adoptedStyleSheets = document.adoptedStyleSheets.concat([s]);
            } catch (e) { }
          }
          function collect() {
            var nodes = [], text = '';
            function brk() { if (text.length && text.charAt(text.length - 1) !== '\n') text += '\n'; }
            function walk(el) {
              for (var c = el.firstChild; c; c = c.nextSibling) {
                if (c.nodeType === 3) {
                  if (c.data.length) { nodes.push({ n: c, s: text.length }); text += c.data; }
                } else if (c.nodeType === 1) {
                  var t = c.nodeName.toUpperCase();
                  if (SKIP.test(t)) continue;
                  var b = BLOCK.test(t);
                  if (b) brk();
                  walk(c);
                  if (b) brk();
                }
              }
            }
            var r = root();
            if (r) walk(r);
            return { nodes: nodes, text: text };
          }
          function at(m, i, end) {
            var a = m.nodes, lo = 0, hi = a.length - 1;
            while (lo < hi) {
              var mid = (lo + hi + 1) >> 1;
              if (end ? a[mid].s < i : a[mid].s <= i) lo = mid; else hi = mid - 1;
            }
            var o = a[lo];
            return [o.n, Math.max(0, Math.min(i - o.s, o.n.data.length))];
          }
          function rx(p, cs) { return new RegExp(p, cs ? 'gu' : 'giu'); }
          function ranges(m, re) {
            var out = [], x;
            while ((x = re.exec(m.text))) {
              if (!x[0].length) { re.lastIndex++; continue; }
              var s = at(m, x.index, false), e = at(m, x.index + x[0].length, true);
              var r = document.createRange();
              r.setStart(s[0], s[1]);
              r.setEnd(e[0], e[1]);
              out.push(r);
            }
            return out;
          }
          function show(list, cur) {
            try {
              if (!window.CSS || !CSS.highlights || typeof Highlight === 'undefined') return;
              if (list.length) CSS.highlights.set('dc-find', new Highlight(...list)); else CSS.highlights.delete('dc-find');
              if (cur) CSS.highlights.set('dc-find-cur', new Highlight(cur)); else CSS.highlights.delete('dc-find-cur');
            } catch (e) { }
          }
          function cmp(node, off, rangeNode, rangeOff) {
            // < 0: Punkt (node, off) liegt vor (rangeNode, rangeOff), 0: gleich, > 0: dahinter
            var r = document.createRange();
            r.setStart(rangeNode, rangeOff);
            return r.comparePoint(node, off);
          }
          function reveal(r) {
            try {
              var el = r.startContainer.nodeType === 1 ? r.startContainer : r.startContainer.parentElement;
              if (el && el.scrollIntoView) el.scrollIntoView({ block: 'nearest', inline: 'nearest' });
              var rc = r.getBoundingClientRect(), h = window.innerHeight;
              if (rc.top < 30 || rc.bottom > h - 30) window.scrollBy(0, rc.top - h / 3);
            } catch (e) { }
          }
          function current() {
            var sel = window.getSelection();
            if (!sel || !sel.rangeCount) return null;
            var c = sel.getRangeAt(0), r = root();
            return r && r.contains(c.startContainer) ? c : null;
          }
          function find(p, cs, back) {
            style();
            var list = ranges(collect(), rx(p, cs));
            if (!list.length) { show([], null); return '-1/0/0'; }
            var cur = current(), k = -1, wrapped = false, i;
            if (cur) {
              if (back) {
                for (i = list.length - 1; i >= 0; i--)
                  if (cmp(list[i].endContainer, list[i].endOffset, cur.startContainer, cur.startOffset) <= 0) { k = i; break; }
              } else {
                for (i = 0; i < list.length; i++)
                  if (cmp(list[i].startContainer, list[i].startOffset, cur.endContainer, cur.endOffset) >= 0) { k = i; break; }
              }
              if (k < 0) { k = back ? list.length - 1 : 0; wrapped = true; }
            } else {
              k = back ? list.length - 1 : 0;
            }
            var sel = window.getSelection();
            sel.removeAllRanges();
            sel.addRange(list[k].cloneRange());
            show(list, list[k]);
            reveal(list[k]);
            return k + '/' + list.length + '/' + (wrapped ? 1 : 0);
          }
          function replace(p, cs, repl) {
            var cur = current(), r = root();
            if (cur && !cur.collapsed && r.isContentEditable) {
              var whole = new RegExp('^(?:' + p + ')$', cs ? 'u' : 'iu');
              if (whole.test(cur.toString())) {
                r.focus();
                document.execCommand('insertText', false, repl);
              }
            }
            return find(p, cs, false);
          }
          function replaceAll(p, cs, repl) {
            var r = root();
            if (!r || !r.isContentEditable) return '0';
            var list = ranges(collect(), rx(p, cs));
            if (!list.length) return '0';
            r.focus();
            var sel = window.getSelection();
            for (var i = list.length - 1; i >= 0; i--) {
              sel.removeAllRanges();
              sel.addRange(list[i]);
              document.execCommand('insertText', false, repl);
            }
            show([], null);
            return String(list.length);
          }
          function clear() { show([], null); }
          window.dcFind = { find: find, replace: replace, replaceAll: replaceAll, clear: clear };
        })();
        """;

    #endregion Script für das HTML der Vorschau
}
