/*
 * Provides find and replace for the compose editor in two ways. One is pure C# over plain text:
 * Find, IsMatch and ReplaceAll, all driven by the query's regex. The other is an embedded
 * JavaScript library that FindCall, ReplaceCall and ReplaceAllCall prepend to a single
 * window.dcFind call; its guard installs the library only once per page. That script answers with
 * an "index/total/wrapped" string or a count, which ParseResult and ParseCount read back after
 * Unquote strips any JSON string quoting. Both paths ignore zero-length matches.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.Compose;

/// <summary>
/// Suche/Ersetzen im Texteditor – rein deklarativ, ohne UI-Bibliothek. Zwei Wege:
/// <list type="bullet">
///   <item><see cref="Find"/> für reinen Text.</item>
///   <item>die eingebettete JavaScript-Bibliothek <see cref="Script"/> für Text mit
///   Markup: sie sucht in der WYSIWYG-WebView am tatsächlichen Text ohne HTML-Tokens, markiert
///   mit der CSS-Custom-Highlight-API, scrollt, setzt die Textauswahl für "Ersetzen" und
///   ersetzt unter erhaltenem Markup. Einzelersetzung und Ersetzen aller laufen über
///   <c>document.execCommand</c>.</item>
/// </list>
/// </summary>
public static class TextSearch
{
    /// <summary>Leert die Hervorhebung im Editor (WYSIWYG-WebView).</summary>
    public const string ClearCall = "if (window.dcFind) window.dcFind.clear(); ''";

    /// <summary>
    /// Suchbibliothek: sucht und ersetzt im Text des <c>contentEditable</c>-Dokuments.
    /// Blockelemente werden als Zeilenumbruch gezählt, Skripte, Styles und ähnliche
    /// Elemente übersprungen.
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

    /// <summary>Sucht den nächsten (bzw. vorherigen) Treffer relativ zur aktuellen Auswahl. Rein, ohne UI-Zustand.</summary>
    public static TextSearchResult Find(string text, TextSearchQuery query, int selectionStart, int selectionLength, bool backwards,
        out int matchStart, out int matchLength)
    {
        // The out values are zeroed first, so every early return still leaves them defined; an
        // empty query returns None.
        matchStart = matchLength = 0;
        if (query.IsEmpty) return TextSearchResult.None;
        // Dropping zero-length matches keeps a pattern such as "x*" from reporting an empty hit at
        // every position. If only empty matches exist, the result is None.
        var matches = query.ToRegex().Matches(text).Where(m => m.Length > 0).ToList();
        if (matches.Count == 0) return TextSearchResult.None;

        int index;
        var wrapped = false;
        if (backwards)
        {
            // Backwards picks the last match that ends at or before the selection start, so a hit
            // touching the selection counts. Example: matches at 2 and 10 (length 3 each),
            // selection at 10 with length 3: 2+3=5 <= 10, so index 0.
            index = matches.FindLastIndex(m => m.Index + m.Length <= selectionStart);
            // When nothing lies before the selection, the search wraps to the last match and flags
            // the result as wrapped.
            if (index < 0) { index = matches.Count - 1; wrapped = true; }
        }
        else
        {
            // Forwards picks the first match starting at or after the selection end, so the
            // currently selected hit is skipped. Example: selection 10..13 with matches at 2, 10
            // and 20 gives index 2 (the match at 20). With an empty selection at 10, the match at
            // 10 itself is found.
            index = matches.FindIndex(m => m.Index >= selectionStart + selectionLength);
            // When nothing follows the selection, the search wraps to the first match.
            if (index < 0) { index = 0; wrapped = true; }
        }

        matchStart = matches[index].Index;
        matchLength = matches[index].Length;
        // The index is zero-based among the non-empty matches, and Count is returned with it so a
        // caller can show a position out of the total.
        return new TextSearchResult(index, matches.Count, wrapped);
    }

    /// <summary>Prüft, ob der aktuell markierte Text exakt zum Suchbegriff passt (für "Ersetzen").</summary>
    public static bool IsMatch(string selectedText, TextSearchQuery query)
    {
        // An empty selection never counts as a match, whatever the pattern.
        if (query.IsEmpty || string.IsNullOrEmpty(selectedText)) return false;
        var match = query.ToRegex().Match(selectedText);
        // Match returns only the leftmost match, which must cover the whole selection. Example:
        // pattern "ab" on selected "abab" matches at 0 with length 2, not 4, so the result is
        // false.
        return match.Success && match.Index == 0 && match.Length == selectedText.Length;
    }

    /// <summary>Ersetzt alle Treffer und liefert Anzahl zurück.</summary>
    public static string ReplaceAll(string text, TextSearchQuery query, string replacement, out int count)
    {
        // For an empty query the text comes back unchanged and the count stays 0.
        count = 0;
        if (query.IsEmpty) return text;
        var found = 0;
        var result = query.ToRegex().Replace(text, match =>
        {
            // Zero-length matches keep their original value and are not counted, which matches how
            // Find skips them.
            if (match.Length == 0) return match.Value;
            found++;
            // A string returned from a MatchEvaluator is inserted literally, so "$1" in the
            // replacement is not expanded as a group reference.
            return replacement;
        });
        // The count goes through a local, because a lambda cannot capture an out parameter. The
        // count is final only once Replace has finished.
        count = found;
        return result;
    }

    /// <summary>JavaScript zum Weitersuchen im Editor (nach Treffer scrollen, auswählen und markieren).</summary>
    public static string FindCall(TextSearchQuery query, bool backwards)
        => Script + $"window.dcFind.find({Js(query.Pattern)},{Bool(query.MatchCase)},{Bool(backwards)})";

    /// <summary>JavaScript zum Ersetzen der aktuellen Auswahl, sofern sie dem Suchbegriff entspricht, und anschließendem Weitersuchen.</summary>
    public static string ReplaceCall(TextSearchQuery query, string replacement)
        => Script + $"window.dcFind.replace({Js(query.Pattern)},{Bool(query.MatchCase)},{Js(replacement)})";

    /// <summary>JavaScript zum Ersetzen aller Treffer; liefert die Anzahl als Zeichenkette.</summary>
    public static string ReplaceAllCall(TextSearchQuery query, string replacement)
        => Script + $"window.dcFind.replaceAll({Js(query.Pattern)},{Bool(query.MatchCase)},{Js(replacement)})";

    /// <summary>Liest das Ergebnis von <see cref="FindCall"/> zurück.</summary>
    public static TextSearchResult ParseResult(string? raw)
    {
        // The WebView may return the script's string JSON-quoted. Example: "\"3/7/1\"" unquotes to
        // "3/7/1", giving index 3, total 7 and wrapped true.
        var parts = Unquote(raw).Split('/');
        // Anything other than exactly three numeric-led parts gives None. The script's no-hit
        // answer "-1/0/0" parses to index -1 and total 0, and only "1" in the third part means
        // wrapped.
        return parts.Length == 3
               && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var index)
               && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var total)
            ? new TextSearchResult(index, total, parts[2] == "1") : TextSearchResult.None;
    }

    /// <summary>Liest das Ergebnis von <see cref="ReplaceAllCall"/> zurück.</summary>
    public static int ParseCount(string? raw)
        => int.TryParse(Unquote(raw), NumberStyles.Integer, CultureInfo.InvariantCulture, out var count) ? count : 0;

    /// <summary>
    /// Normalizes a raw script result: null, empty or the literal text "null" all become an empty
    /// string, which then fails to parse as a number.
    /// </summary>
    private static string Unquote(string? raw)
    {
        if (string.IsNullOrEmpty(raw) || raw == "null") return string.Empty;
        // A leading quote is treated as a JSON string, so escapes are decoded. If the JSON is
        // malformed, the value falls back to the raw text with its surrounding quotes trimmed.
        if (raw.StartsWith('"'))
        {
            try { return JsonSerializer.Deserialize<string>(raw) ?? string.Empty; }
            catch (JsonException) { return raw.Trim('"'); }
        }
        // Unquoted results such as a bare number are returned as they are.
        return raw;
    }

    /// <summary>
    /// JSON serialization yields a quoted JavaScript string literal with quotes, backslashes and
    /// control characters escaped, so pattern and replacement arrive as data inside the call. A
    /// null value becomes the literal null.
    /// </summary>
    private static string Js(string? value) => JsonSerializer.Serialize(value);
    /// <summary>
    /// Writes lowercase literals, because bool.ToString produces "True" or "False", which are not
    /// JavaScript literals.
    /// </summary>
    private static string Bool(bool value) => value ? "true" : "false";
}
