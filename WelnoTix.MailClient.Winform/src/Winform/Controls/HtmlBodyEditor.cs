using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// HTML editor for the mail body, based on WebView2 (contenteditable + document.execCommand).
/// Until WebView2 is started, and when the runtime is missing or the start fails, the editor falls
/// back to a plain text editor; the HTML editing functions then have no effect.
/// </summary>
[ToolboxItem(true)]
public class HtmlBodyEditor : UserControl, ITextFindTarget
{
    /// <summary>
    /// WebView2 environment shared by the process. After a failed start in this process the next start
    /// waits a shorter time (<see cref="s_startFailed"/>).
    /// </summary>
    private static Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment>? s_environment;
    private static bool s_startFailed;

    public static Func<Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment>>? EnvironmentProvider { get; set; }
    public static Action<string, Exception>? StartFailed { get; set; }

    private Microsoft.Web.WebView2.WinForms.WebView2? _web;
    private readonly TextBox _plain;
    private readonly TextBoxSpellCheck _plainSpelling;
    private bool _richReady;
    private bool _plainTextMode;
    private bool _initializing;
    private bool _startSlow;
    private string _plainAtStart = string.Empty;
    private string? _baseStyle;
    private bool _tidyPastedSpacing;

    /// <summary>
    /// How long the start may take; after a failed start in this process the shorter time applies.
    /// </summary>
    private const int StartSeconds = 30;
    private const int StartSecondsAfterFailure = 5;

    /// <summary>
    /// If the start takes this long, the plain text editor is shown in the meantime,
    /// so that reading/replying is immediately possible.
    /// </summary>
    private const int ShowPlainAfterSeconds = 2;

    private string _pendingHtml = string.Empty;
    private string? _placeholder;
    private int _quickPartStart = -1;
    private int _quickPartEnd = -1;
    private bool _spellCheck = true;

    /// <summary>
    /// Language detected for the text, used for the spelling suggestions.
    /// </summary>
    private string? _docLanguage;
    private int _languageTick;
    private const Keys DefaultSendKey = Keys.Enter | Keys.Control;
    private bool _autoEmoji = DefaultAutoEmoji;
    private Keys _sendKey = DefaultSendKey;
    private Keys _sendKeyAlt;
    /// <summary>
    /// Last smiley replacement in the plain text editor, so that Ctrl+Z can take it back: start of the
    /// shortcut, inserted smiley, typed shortcut, caret and text after the replacement.
    /// </summary>
    private (int OldCaret, string Emoji, string Shortcut, int NewCaret, string Text)? _plainEmoji;
    private PainterReleaseFilter? _painterFilter;
    /// <summary>
    /// Document of the WebView2 editor (contenteditable).
    /// </summary>
    private const string EditorDocument = """
        <!DOCTYPE html>
        <html lang="de">
        <head>
        <meta charset="utf-8">
        <meta http-equiv="Content-Security-Policy" content="default-src 'none'; img-src data: cid: blob:; style-src 'unsafe-inline'; script-src 'unsafe-inline';">
        <style>
          html, body { margin:0; padding:0; height:100%; background:#ffffff; }
          #ed {
            box-sizing:border-box; min-height:100%; padding:14px 16px; outline:none;
            font-family:'Segoe UI', Arial, sans-serif; font-size:11pt; color:#1b1b1b;
            line-height:1.45; word-wrap:break-word;
          }
          #ed:empty:before { content:attr(data-placeholder); color:#9a9a9a; }
          /* :where: styles of quoted messages (e.g. white text on buttons) take precedence */
          :where(#ed) img { max-width:100%; height:auto; }
          :where(#ed) blockquote {
            border-left:3px solid #cfd6dd; margin:0 0 0 4px; padding:2px 0 2px 12px; color:#555;
          }
          :where(#ed) a { color:#0f6cbd; }
          #ed:not(.painter) a[href], #ed:not(.painter) a[href] * { cursor:pointer; }
          #ed.dc-ctrl a[href], #ed.dc-ctrl a[href] * { cursor:text; }
          #ed img.dc-sel { outline:2px solid #0f6cbd; outline-offset:1px; }
          #ed img.dc-sel::selection { background:transparent; }
          #dc-handle {
            position:absolute; display:none; width:10px; height:10px; margin:-6px 0 0 -6px; z-index:10;
            background:#0f6cbd; border:1px solid #ffffff; cursor:nwse-resize;
          }
          #ed.dragover { outline:2px dashed #0f6cbd; outline-offset:-6px; }
          #ed.painter, #ed.painter * {
            cursor:url("data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' width='24' height='24'%3E%3Cpath d='M4 2v18M2 2h4M2 20h4' stroke='%23000' stroke-width='1.5' fill='none'/%3E%3Crect x='10' y='3' width='11' height='6' rx='1' fill='%230f6cbd' stroke='%23000'/%3E%3Cpath d='M15.5 9v4M15.5 13v8' stroke='%23000' stroke-width='2'/%3E%3C/svg%3E") 4 11, text;
          }
        </style>
        </head>
        <body>
        <div id="ed" contenteditable="true" spellcheck="true" data-placeholder="Nachricht schreiben..."></div>
        <div id="dc-handle" title="Größe ändern"></div>
        <script>
          var ed = document.getElementById('ed');
          function post(o) { window.chrome.webview.postMessage(JSON.stringify(o)); }
          try { document.execCommand('styleWithCSS', false, true); } catch (e) { }
          try { document.execCommand('defaultParagraphSeparator', false, 'div'); } catch (e) { }

          var stateKeys = ['bold','italic','underline','strikeThrough','insertUnorderedList',
                           'insertOrderedList','justifyLeft','justifyCenter','justifyRight','justifyFull'];

          function state() {
            var s = { t: 'state' };
            for (var i = 0; i < stateKeys.length; i++) {
              try { s[stateKeys[i]] = document.queryCommandState(stateKeys[i]); } catch (e) { s[stateKeys[i]] = false; }
            }
            try { s.fontName = document.queryCommandValue('fontName'); } catch (e) { }
            post(s);
          }

          function dirty() { post({ t: 'dirty' }); }

          document.addEventListener('selectionchange', state);
          ed.addEventListener('keyup', state);
          ed.addEventListener('mouseup', state);
          ed.addEventListener('input', dirty);

          // F3: Quick Part - the text before the caret goes to the application, which looks up the component
          var qpNode = null, qpOff = 0;
          function quickText() {
            qpNode = null;
            var sel = window.getSelection();
            if (!sel || sel.rangeCount === 0) return '';
            var r = sel.getRangeAt(0);
            var node = r.endContainer, off = r.endOffset;
            if (node.nodeType !== 3) {
              var prev = off > 0 ? node.childNodes[off - 1] : null;
              if (!prev || prev.nodeType !== 3) return '';
              node = prev; off = prev.data.length;
            }
            qpNode = node; qpOff = off;
            return node.data.substring(Math.max(0, off - 80), off);
          }
          function replaceQuickText(len, h) {
            ed.focus();
            if (qpNode && qpNode.isConnected && len > 0) {
              var r = document.createRange();
              r.setStart(qpNode, Math.max(0, qpOff - len));
              r.setEnd(qpNode, qpOff);
              var s = window.getSelection();
              s.removeAllRanges();
              s.addRange(r);
            }
            document.execCommand('insertHTML', false, h);
            qpNode = null;
            dirty();
          }
          ed.addEventListener('keydown', function (e) {
            if (e.key === 'F3' && !e.ctrlKey && !e.altKey && !e.shiftKey) {
              e.preventDefault();
              post({ t: 'quickpart', text: quickText() });
            }
          });

          // Automatically link web addresses (like Outlook): on Space or Enter after an address
          // with http(s)://, with www. or as a domain with a common ending (beispiel.example)
          var urlRe = /^(?:https?:\/\/[^\s<>"]+|www\.[a-z0-9-]+(?:\.[a-z0-9-]+)+(?:[\/?#][^\s<>"]*)?|[a-z0-9-]+(?:\.[a-z0-9-]+)*\.(?:at|de|ch|li|eu|com|net|org|info|biz|io|app|dev|online|shop|co\.uk)(?:[\/?#][^\s<>"]*)?)$/i;
          function autoLink(e) {
            var sel = window.getSelection();
            if (!sel || sel.rangeCount === 0 || !sel.isCollapsed) return;
            var node = sel.anchorNode, off = sel.anchorOffset;
            if (!node || node.nodeType !== 3 || !ed.contains(node)) return;
            for (var p = node.parentNode; p && p !== ed; p = p.parentNode) if (p.nodeName === 'A') return;
            var before = node.data.substring(0, off);
            var start = Math.max(before.lastIndexOf(' '), before.lastIndexOf('\u00A0'), before.lastIndexOf('\t')) + 1;
            var word = before.substring(start);
            // Brackets, quotation marks and punctuation before or after the address do not belong to it
            var lead = /^[(\['"„«]+/.exec(word);
            var leadLen = lead ? lead[0].length : 0;
            var trail = /[.,;:!?)\]'"»“]+$/.exec(word.substring(leadLen));
            var trailLen = trail ? trail[0].length : 0;
            var url = word.substring(leadLen, word.length - trailLen);
            if (url.indexOf('@') >= 0 || !urlRe.test(url)) return;
            var href = /^https?:\/\//i.test(url) ? url : 'https://' + url;
            var rest = node.splitText(start + leadLen);
            var after = rest.splitText(url.length);
            var a = document.createElement('a');
            a.href = href;
            a.textContent = url;
            rest.parentNode.replaceChild(a, rest);
            var r = document.createRange();
            if (e.key === ' ') {
              // Place the space itself after the link, otherwise it lands inside the link
              e.preventDefault();
              after.insertData(trailLen, after.data.length === trailLen ? '\u00A0' : ' ');
              r.setStart(after, trailLen + 1);
            } else if (trailLen > 0) {
              r.setStart(after, trailLen);
            } else {
              var idx = Array.prototype.indexOf.call(a.parentNode.childNodes, a) + 1;
              r.setStart(a.parentNode, idx);
            }
            r.collapse(true);
            sel.removeAllRanges();
            sel.addRange(r);
            dirty();
          }
          // Start bulleted lists automatically (as in Outlook): '-', '*' or '1.' at the start of a line followed by Space.
          // Inside the list: Enter a new bullet point, Shift+Enter a line break within the bullet, Enter in an empty bullet point closes the list.
          var listRe = /^(?:([-*•])|(\d{1,3})[.)])$/;
          function atLineStart(n) {
            while (n && n !== ed) {
              var p = n.previousSibling;
              while (p && p.nodeType === 3 && p.data.length === 0) p = p.previousSibling;
              if (p) return p.nodeName === 'BR';
              n = n.parentNode;
              if (!n || n.nodeName === 'LI') return false;
              if (/^(DIV|P|TD|TH|BLOCKQUOTE)$/.test(n.nodeName)) return true;
            }
            return n === ed;
          }
          function autoList(e) {
            var sel = window.getSelection();
            if (!sel || sel.rangeCount === 0 || !sel.isCollapsed) return false;
            var node = sel.anchorNode, off = sel.anchorOffset;
            if (!node || node.nodeType !== 3 || !ed.contains(node)) return false;
            for (var p = node.parentNode; p && p !== ed; p = p.parentNode) if (p.nodeName === 'LI' || p.nodeName === 'A') return false;
            var marker = node.data.substring(0, off);
            var m = listRe.exec(marker);
            if (!m || !atLineStart(node)) return false;
            e.preventDefault();
            var r = document.createRange();
            r.setStart(node, 0);
            r.setEnd(node, off);
            sel.removeAllRanges();
            sel.addRange(r);
            document.execCommand('delete');
            document.execCommand(m[1] ? 'insertUnorderedList' : 'insertOrderedList');
            // '3.' starts the numbering at 3
            if (m[2] && m[2] !== '1') {
              var s = window.getSelection(), n = s && s.anchorNode;
              while (n && n !== ed && n.nodeName !== 'OL') n = n.parentNode;
              if (n && n.nodeName === 'OL') n.setAttribute('start', String(parseInt(m[2], 10)));
            }
            state(); dirty();
            return true;
          }
          ed.addEventListener('keydown', function (e) {
            if (e.ctrlKey || e.altKey || e.metaKey || e.isComposing) return;
            if (e.key === ' ' && autoList(e)) return;
            if (e.key === ' ' || e.key === 'Enter') autoLink(e);
          });

          // Automatically insert smileys (like the AutoCorrect in Outlook/Word), same rules as EmojiAutoCorrect in C#:
          // ';-)' becomes 😉 as soon as the closing bracket is typed, ':-D' or '<3' only with a space, Enter or
          // punctuation. Before the shortcut there must be the start of the line or a space, inside links and
          // code everything is left alone. Ctrl+Z right after it takes the replacement back (back to ';-)'), like in Word.
          var emojiOn = false, emojiList = [], emojiBusy = false, lastEmoji = null;
          var sendKeys = [{ c: true, a: false, s: false, k: 'enter' }, null];
          function setSendKey(list) { sendKeys = list || []; }
          function setAutoEmoji(on, list) { emojiOn = !!on; emojiList = list || []; lastEmoji = null; }
          function emojiDelim(c) { return /[\s.,!?]/.test(c); }
          function emojiMatch(before, typed) {
            var byDelim = emojiDelim(typed), text = byDelim ? before : before + typed;
            for (var i = 0; i < emojiList.length; i++) {
              var k = emojiList[i][0];
              if (/[\p{L}\p{N}]/u.test(k[k.length - 1]) !== byDelim) continue;
              if (text.length < k.length || text.substring(text.length - k.length) !== k) continue;
              var start = text.length - k.length;
              if (start > 0 && !/\s/.test(text[start - 1])) continue;
              return { start: start, emoji: emojiList[i][1], delim: byDelim };
            }
            return null;
          }
          // Last character before the text node in the same paragraph ('' at the start of the line)
          function emojiCharBefore(node) {
            var n = node;
            while (n && n !== ed) {
              var p = n.previousSibling;
              if (p) {
                if (p.nodeType === 1 && /^(BR|DIV|P|LI|TD|TH|BLOCKQUOTE|TABLE|UL|OL|HR)$/.test(p.nodeName)) return '';
                var t = p.textContent || '';
                if (t.length) return t[t.length - 1];
                n = p;
                continue;
              }
              n = n.parentNode;
              if (n && /^(DIV|P|LI|TD|TH|BLOCKQUOTE)$/.test(n.nodeName)) return '';
            }
            return '';
          }
          // Look for a shortcut before the caret; end = end of the text before the typed character
          function emojiFind(typed, endOffset) {
            if (!emojiOn) return null;
            var s = window.getSelection();
            if (!s || s.rangeCount === 0 || !s.isCollapsed) return null;
            var node = s.anchorNode;
            if (!node || node.nodeType !== 3 || !ed.contains(node) || endOffset(s.anchorOffset) < 0) return null;
            for (var p = node.parentNode; p && p !== ed; p = p.parentNode) if (/^(A|CODE|PRE)$/.test(p.nodeName)) return null;
            var end = endOffset(s.anchorOffset), pre = emojiCharBefore(node);
            var m = emojiMatch(pre + node.data.substring(0, end), typed);
            if (!m || m.start < pre.length) return null;
            m.node = node; m.start -= pre.length; m.end = m.delim ? end : s.anchorOffset;
            return m;
          }
          // Own undo step: select the shortcut and replace it with the smiley
          function emojiReplace(m) {
            var r = document.createRange();
            r.setStart(m.node, m.start);
            r.setEnd(m.node, m.end);
            var s = window.getSelection();
            s.removeAllRanges();
            s.addRange(r);
            emojiBusy = true;
            try { document.execCommand('insertText', false, m.emoji); } finally { emojiBusy = false; }
          }
          function emojiCaret(n, o) {
            var r = document.createRange();
            r.setStart(n, o);
            r.collapse(true);
            var s = window.getSelection();
            s.removeAllRanges();
            s.addRange(r);
          }
          ed.addEventListener('input', function (e) {
            if (emojiBusy) return;
            lastEmoji = null;
            if (e.isComposing || e.inputType !== 'insertText' || !e.data || e.data.length !== 1) return;
            var s = window.getSelection(), node = s && s.anchorNode, off = s ? s.anchorOffset : 0;
            if (!node || node.nodeType !== 3 || off < 1) return;
            var m = emojiFind(node.data[off - 1], function (o) { return o - 1; });
            if (!m) return;
            emojiReplace(m);
            // On space or punctuation the caret goes back behind the typed character
            s = window.getSelection();
            var n = s.anchorNode, o = s.anchorOffset;
            if (m.delim && n && n.nodeType === 3 && o < n.data.length && emojiDelim(n.data[o])) emojiCaret(n, ++o);
            lastEmoji = { node: n, off: o, delim: m.delim };
          });
          ed.addEventListener('keydown', function (e) {
            // Enter closes a shortcut like ':-D': the smiley is put in before the line break
            if (e.key !== 'Enter' || e.ctrlKey || e.altKey || e.metaKey || e.isComposing) return;
            var m = emojiFind('\n', function (o) { return o; });
            if (m) emojiReplace(m);
          });
          ed.addEventListener('keydown', function (e) {
            if (!lastEmoji || e.key === 'Control' || e.key === 'Shift') return;
            var last = lastEmoji;
            lastEmoji = null;
            if (!e.ctrlKey || e.shiftKey || e.altKey || (e.key || '').toLowerCase() !== 'z') return;
            var s = window.getSelection();
            if (!s || !s.isCollapsed || s.anchorNode !== last.node || s.anchorOffset !== last.off) return;
            e.preventDefault();
            emojiBusy = true;
            try { document.execCommand('undo'); } finally { emojiBusy = false; }
            // The undo selects the shortcut: caret behind it (and behind the delimiter)
            s = window.getSelection();
            if (!s || s.rangeCount === 0) return;
            var r = s.getRangeAt(0), n = r.endContainer, o = r.endOffset;
            if (last.delim && n.nodeType === 3 && o < n.data.length && emojiDelim(n.data[o])) o++;
            emojiCaret(n, o);
          }, true);
          ed.addEventListener('mousedown', function () { lastEmoji = null; });

          function insertTable(rows, cols) {
            var h = '<table style="border-collapse:collapse;width:100%">';
            for (var i = 0; i < rows; i++) {
              h += '<tr>';
              for (var j = 0; j < cols; j++) h += '<td style="border:1px solid #bfbfbf;padding:4px 8px">&nbsp;</td>';
              h += '</tr>';
            }
            insertHtml(h + '</table><div><br></div>');
          }
          function setSpellcheck(on) { ed.spellcheck = on; ed.setAttribute('spellcheck', on ? 'true' : 'false'); }
          // After Add to dictionary: have the wavy lines recalculated
          function refreshSpellcheck() {
            if (!ed.spellcheck) return;
            setSpellcheck(false);
            setTimeout(function () { setSpellcheck(true); }, 0);
          }

          // Spelling suggestions in the context menu: remember the word under the mouse, the application checks it with Windows
          var ctxRange = null;
          function isWordChar(c) { return /[\p{L}\p{M}\p{N}'’-]/u.test(c); }
          function wordRangeAt(x, y) {
            var r = document.caretRangeFromPoint(x, y);
            if (!r || r.startContainer.nodeType !== 3 || !ed.contains(r.startContainer)) return null;
            var t = r.startContainer.data, s = r.startOffset, e = r.startOffset;
            while (s > 0 && isWordChar(t[s - 1])) s--;
            while (e < t.length && isWordChar(t[e])) e++;
            while (s < e && /['’-]/.test(t[s])) s++;
            while (e > s && /['’-]/.test(t[e - 1])) e--;
            if (s === e) return null;
            var w = document.createRange();
            w.setStart(r.startContainer, s);
            w.setEnd(r.startContainer, e);
            return w;
          }
          function ctxWord() { return ctxRange ? ctxRange.toString() : ''; }
          function replaceCtxWord(text) {
            if (!ctxRange) return;
            var sel = window.getSelection();
            sel.removeAllRanges();
            sel.addRange(ctxRange);
            document.execCommand('insertText', false, text);
            ctxRange = null;
          }

          // Copy the formatting (as in Outlook/Word): remember font, size, colours and emphasis of the
          // caret and apply them to the next selection; a click without selection hits the word underneath.
          // Once or persistent (double-click on the button) until Esc or the next click; Ctrl+Shift+C/V copy or apply.
          var painter = null, painterSticky = false, copiedFormat = null, painterDown = false;
          var markKeys = ['bold', 'italic', 'underline', 'strikeThrough'];
          function transparent(c) { return !c || c === 'transparent' || c === 'rgba(0, 0, 0, 0)'; }
          function formatAt() {
            var s = window.getSelection();
            if (!s || s.rangeCount === 0) return null;
            var n = s.getRangeAt(0).startContainer;
            if (n.nodeType === 3) n = n.parentNode;
            if (!ed.contains(n)) n = ed;
            var cs = window.getComputedStyle(n);
            var f = { family: cs.fontFamily, size: Math.round(parseFloat(cs.fontSize) * 0.75 * 2) / 2, color: cs.color, bg: '' };
            // Highlight only counts within the text, not the background of the editor itself
            for (var e = n; e && e !== ed; e = e.parentNode) {
              var b = window.getComputedStyle(e).backgroundColor;
              if (!transparent(b)) { f.bg = b; break; }
            }
            for (var i = 0; i < markKeys.length; i++) {
              try { f[markKeys[i]] = document.queryCommandState(markKeys[i]); } catch (x) { f[markKeys[i]] = false; }
            }
            return f;
          }
          function selectWordAtCaret(s) {
            var r = s.getRangeAt(0), n = r.startContainer, o = r.startOffset;
            if (n.nodeType !== 3) return false;
            var t = n.data, a = o, b = o, w = /[\p{L}\p{N}_]/u;
            while (a > 0 && w.test(t[a - 1])) a--;
            while (b < t.length && w.test(t[b])) b++;
            if (a === b) return false;
            var nr = document.createRange();
            nr.setStart(n, a); nr.setEnd(n, b);
            s.removeAllRanges(); s.addRange(nr);
            return true;
          }
          function applyFormat(f) {
            var s = window.getSelection();
            if (!f || !s || s.rangeCount === 0 || !ed.contains(s.getRangeAt(0).startContainer)) return false;
            if (s.isCollapsed && !selectWordAtCaret(s)) return false;
            document.execCommand('removeFormat');
            document.execCommand('fontName', false, f.family);
            document.execCommand('foreColor', false, f.color);
            if (f.bg) document.execCommand('hiliteColor', false, f.bg);
            for (var i = 0; i < markKeys.length; i++) {
              var k = markKeys[i];
              if (document.queryCommandState(k) !== !!f[k]) document.execCommand(k);
            }
            // Last: rewriting the size replaces the nodes and removes the selection
            fontSizeCore(f.size);
            state(); dirty();
            return true;
          }
          function startPainter(sticky) {
            painter = formatAt();
            painterSticky = !!sticky;
            painterDown = false;
            if (painter) { copiedFormat = painter; ed.classList.add('painter'); }
            post({ t: 'painter', on: !!painter });
          }
          function stopPainter() {
            if (!painter) return;
            painter = null;
            painterDown = false;
            ed.classList.remove('painter');
            post({ t: 'painter', on: false });
          }
          // The selection is final only after releasing. If while selecting upwards the mouse is released outside
          // the editor (toolbar, window frame), no mouseup reaches here: the application reports the release via
          // painterPointerUp, as a safety net the next mouse move without a pressed key also takes over.
          function painterPointerUp() {
            if (!painter || !painterDown) return;
            painterDown = false;
            setTimeout(function () {
              if (painter && applyFormat(painter) && !painterSticky) stopPainter();
            }, 0);
          }
          ed.addEventListener('mousedown', function () { if (painter) painterDown = true; });
          ed.addEventListener('mouseup', function () {
            if (!painter) return;
            painterDown = true;
            painterPointerUp();
          });
          ed.addEventListener('mousemove', function (e) { if (painterDown && (e.buttons & 1) === 0) painterPointerUp(); });
          ed.addEventListener('keydown', function (e) {
            if (e.key === 'Escape' && painter) { e.preventDefault(); stopPainter(); return; }
            if (!e.ctrlKey || !e.shiftKey || e.altKey) return;
            var k = (e.key || '').toLowerCase();
            if (k === 'c') { e.preventDefault(); copiedFormat = formatAt(); }
            else if (k === 'v') { e.preventDefault(); applyFormat(copiedFormat); }
          });

          // Tab in the text: indent in lists, next cell in tables, otherwise a tab character
          // (as in Outlook/Word). Shift+Tab outdents or goes to the previous cell,
          // outside of it to the previous field (subject). Without this the focus leaves the editor.
          function tabKey(back) {
            var s = window.getSelection();
            var n = s && s.rangeCount ? s.getRangeAt(0).startContainer : null;
            if (n && n.nodeType !== 1) n = n.parentNode;
            var li = null, cell = null;
            for (var p = n; p && p !== ed; p = p.parentNode) {
              if (!li && p.nodeName === 'LI') li = p;
              if (!cell && (p.nodeName === 'TD' || p.nodeName === 'TH')) cell = p;
            }
            if (!n || !ed.contains(n)) { if (back) post({ t: 'focusprev' }); return; }
            if (li) { exec(back ? 'outdent' : 'indent'); return; }
            if (cell) {
              var table = cell.closest('table');
              var cells = Array.prototype.slice.call(table.querySelectorAll('td,th'));
              var next = cells[cells.indexOf(cell) + (back ? -1 : 1)];
              if (next) {
                var r = document.createRange();
                r.selectNodeContents(next);
                s.removeAllRanges(); s.addRange(r);
                return;
              }
              if (back) return;
            }
            if (back) { post({ t: 'focusprev' }); return; }
            insertHtml('<span style="white-space:pre">\t</span>');
          }

          ed.addEventListener('keydown', function (e) {
            if (e.key === 'Tab' && !e.ctrlKey && !e.altKey && !e.metaKey) {
              e.preventDefault(); tabKey(e.shiftKey); return;
            }
            var k = (e.key || '').toLowerCase();
            for (var si = 0; si < sendKeys.length; si++) {
              var sk = sendKeys[si];
              if (sk && k === sk.k && e.ctrlKey === sk.c && e.altKey === sk.a && e.shiftKey === sk.s) {
                e.preventDefault(); post({ t: 'send' }); return;
              }
            }
            if (!e.ctrlKey || e.altKey) return;
            if (k === 'k') { e.preventDefault(); post({ t: selImg ? 'imageprops' : 'link' }); }
            else if (k === 'b') { e.preventDefault(); exec('bold'); }
            else if (k === 'i') { e.preventDefault(); exec('italic'); }
            else if (k === 'u') { e.preventDefault(); exec('underline'); }
          });

          function sendFile(file, asImage) {
            var reader = new FileReader();
            reader.onload = function () {
              var result = String(reader.result);
              var comma = result.indexOf(',');
              if (asImage) {
                insertHtml('<img src="' + result + '" style="max-width:100%">');
              } else {
                post({ t: 'file', name: file.name, mime: file.type || 'application/octet-stream',
                       data: comma >= 0 ? result.substring(comma + 1) : '' });
              }
            };
            reader.readAsDataURL(file);
          }

          ed.addEventListener('paste', function (e) {
            var items = e.clipboardData && e.clipboardData.items;
            if (!items) return;
            // Files copied in Explorer (only 'Files', no text, no image): as attachment - the application reads the paths
            var types = Array.prototype.slice.call(e.clipboardData.types || []);
            var hasImage = Array.prototype.some.call(items, function (i) { return i.kind === 'file' && (i.type || '').indexOf('image/') === 0; });
            if (types.indexOf('Files') >= 0 && types.indexOf('text/plain') < 0 && types.indexOf('text/html') < 0 && !hasImage) {
              e.preventDefault();
              post({ t: 'pastefiles' });
              return;
            }
            // HTML containing images as local files (Word, copy from the reading pane): the page must not load them,
            // the application embeds them and inserts the HTML afterwards
            var html = types.indexOf('text/html') >= 0 ? e.clipboardData.getData('text/html') : '';
            if (/<img\b[^>]*\bsrc\s*=\s*["']?file:/i.test(html)) {
              e.preventDefault();
              post({ t: 'pastehtml', html: html });
              return;
            }
            // Signatures and templates: take pasted paragraphs from Word/Outlook without their spacing
            if (pasteTidy && html) {
              e.preventDefault();
              insertTidyHtml(pastedFragment(html));
              return;
            }
            // Excel/Word/tables additionally place an image (picture): text or HTML takes precedence, otherwise an image is made of it
            if (types.indexOf('text/plain') >= 0) return;
            for (var i = 0; i < items.length; i++) {
              if (items[i].kind === 'file' && (items[i].type || '').indexOf('image/') === 0) {
                e.preventDefault();
                sendFile(items[i].getAsFile(), true);
                return;
              }
            }
          });

          ed.addEventListener('dragover', function (e) { e.preventDefault(); ed.classList.add('dragover'); });
          ed.addEventListener('dragleave', function () { ed.classList.remove('dragover'); });
          ed.addEventListener('drop', function (e) {
            ed.classList.remove('dragover');
            var files = e.dataTransfer && e.dataTransfer.files;
            if (!files || files.length === 0) return;
            e.preventDefault();
            for (var i = 0; i < files.length; i++) {
              sendFile(files[i], (files[i].type || '').indexOf('image/') === 0);
            }
          });

          // Images: a click marks the image (frame, drag handle at the bottom right for the size), Delete/Backspace
          // deletes it, double-click or Ctrl+K opens the image properties (link, alt text, width).
          var selImg = null, handle = document.getElementById('dc-handle'), sizing = null;
          function placeHandle() {
            if (!selImg || !selImg.isConnected) { handle.style.display = 'none'; return; }
            var r = selImg.getBoundingClientRect();
            handle.style.left = (r.right + window.scrollX) + 'px';
            handle.style.top = (r.bottom + window.scrollY) + 'px';
            handle.style.display = 'block';
          }
          function selectImage(img) {
            if (selImg && selImg !== img) selImg.classList.remove('dc-sel');
            selImg = img;
            img.classList.add('dc-sel');
            var r = document.createRange();
            r.selectNode(img);
            var s = window.getSelection();
            s.removeAllRanges();
            s.addRange(r);
            placeHandle();
          }
          function clearImage() {
            if (!selImg) return;
            selImg.classList.remove('dc-sel');
            if (!selImg.className) selImg.removeAttribute('class');
            selImg = null;
            handle.style.display = 'none';
          }
          function linkOf(img) {
            for (var n = img.parentNode; n && n !== ed; n = n.parentNode) if (n.nodeName === 'A') return n;
            return null;
          }
          ed.addEventListener('click', function (e) {
            // A click on a link opens it (NewWindowRequested hands it to the browser), with Ctrl or when selecting by dragging
            // editing continues. Images inside a link get selected, not opened.
            var link = !e.ctrlKey && !e.shiftKey && !e.altKey && !ed.classList.contains('painter') && e.target && e.target.nodeName !== 'IMG' && e.target.closest
              ? e.target.closest('a[href]') : null;
            var sel = window.getSelection();
            if (link && ed.contains(link) && (!sel || sel.isCollapsed)) { e.preventDefault(); window.open(link.href); return; }
            if (e.target && e.target.nodeName === 'IMG') { e.preventDefault(); selectImage(e.target); }
            else clearImage();
          });
          // Links show a hand; while holding Ctrl the usual text cursor for editing
          function ctrlCursor(e) { ed.classList.toggle('dc-ctrl', e.ctrlKey); }
          document.addEventListener('keydown', ctrlCursor);
          document.addEventListener('keyup', ctrlCursor);
          document.addEventListener('mousemove', ctrlCursor);
          window.addEventListener('blur', function () { ed.classList.remove('dc-ctrl'); });
          ed.addEventListener('contextmenu', function (e) {
            ctxRange = e.target && e.target.nodeName === 'IMG' ? null : wordRangeAt(e.clientX, e.clientY);
            if (e.target && e.target.nodeName === 'IMG') selectImage(e.target);
          });
          ed.addEventListener('dblclick', function (e) {
            if (e.target && e.target.nodeName === 'IMG') { e.preventDefault(); selectImage(e.target); post({ t: 'imageprops' }); }
          });
          ed.addEventListener('keydown', function (e) {
            if (!selImg) return;
            if (e.key === 'Delete' || e.key === 'Backspace') { e.preventDefault(); deleteImage(); }
            else if (e.key === 'Escape') { clearImage(); }
          }, true);
          document.addEventListener('selectionchange', function () {
            if (!selImg || sizing) return;
            var s = window.getSelection();
            if (!s || s.rangeCount === 0 || !s.getRangeAt(0).intersectsNode(selImg) || s.isCollapsed) clearImage();
          });
          window.addEventListener('scroll', placeHandle);
          window.addEventListener('resize', placeHandle);
          ed.addEventListener('input', function () { if (selImg && !selImg.isConnected) clearImage(); else placeHandle(); });
          handle.addEventListener('mousedown', function (e) {
            if (!selImg) return;
            e.preventDefault();
            sizing = { x: e.clientX, w: selImg.getBoundingClientRect().width };
          });
          document.addEventListener('mousemove', function (e) {
            if (!sizing || !selImg) return;
            var w = Math.max(16, Math.round(sizing.w + e.clientX - sizing.x));
            selImg.style.width = w + 'px';
            selImg.style.height = 'auto';
            selImg.removeAttribute('width');
            selImg.removeAttribute('height');
            placeHandle();
          });
          document.addEventListener('mouseup', function () {
            if (!sizing) return;
            sizing = null;
            if (selImg) selectImage(selImg);
            dirty();
          });
          function deleteImage() {
            if (!selImg) return;
            var img = selImg, a = linkOf(img);
            clearImage();
            // A link containing only the image is removed with it
            var target = a && a.textContent.trim() === '' && a.querySelectorAll('img').length === 1 ? a : img;
            target.parentNode.removeChild(target);
            ed.focus();
            dirty();
          }
          function imageInfo() {
            if (!selImg) return null;
            var a = linkOf(selImg);
            return JSON.stringify({ href: a ? a.getAttribute('href') || '' : '', alt: selImg.getAttribute('alt') || '',
              width: Math.round(selImg.getBoundingClientRect().width), natural: selImg.naturalWidth || 0 });
          }
          function setImage(href, alt, width) {
            if (!selImg) return;
            var img = selImg, a = linkOf(img);
            if (alt) img.setAttribute('alt', alt); else img.removeAttribute('alt');
            if (width > 0) {
              img.style.width = width + 'px';
              img.style.height = 'auto';
              img.removeAttribute('width');
              img.removeAttribute('height');
            }
            if (href) {
              if (!a) {
                a = document.createElement('a');
                img.parentNode.insertBefore(a, img);
                a.appendChild(img);
              }
              a.setAttribute('href', href);
            } else if (a) {
              // Remove link: the content remains
              while (a.firstChild) a.parentNode.insertBefore(a.firstChild, a);
              a.parentNode.removeChild(a);
            }
            selectImage(img);
            dirty();
          }
          // Without the marking of the selected image
          function cleanCopy() {
            var copy = ed.cloneNode(true), sel = copy.querySelectorAll('.dc-sel');
            for (var i = 0; i < sel.length; i++) {
              sel[i].classList.remove('dc-sel');
              if (!sel[i].className) sel[i].removeAttribute('class');
            }
            return copy;
          }
          function setPlaceholder(t) { ed.setAttribute('data-placeholder', t); }

          function exec(c, v) {
            ed.focus();
            document.execCommand(c, false, (v === undefined || v === null) ? null : v);
            state(); dirty();
          }

          function insertHtml(h) { ed.focus(); document.execCommand('insertHTML', false, h); dirty(); }
          function setHtml(h) { clearImage(); ed.innerHTML = h; dirty(); }

          // Quoting: quotes (blockquote.dc-zitat) with an empty line for the answer below. The answers go
          // above the signature or the quoted original message (data-dc-signature, data-dc-original).
          function topBlock(n) { while (n && n.parentNode !== ed) n = n.parentNode; return n; }
          function isBlank(n) {
            if (n.nodeName === 'BR') return true;
            if (n.nodeType === 3) return !n.nodeValue.replace(/[\s\u00A0\u200B]/g, '');
            return n.nodeType === 1 && !n.querySelector('img,table,hr') && !(n.textContent || '').replace(/[\s\u00A0\u200B]/g, '');
          }
          function isQuote(n) { return !!n && n.nodeType === 1 && n.nodeName === 'BLOCKQUOTE' && n.classList.contains('dc-zitat'); }
          function answersEnd() {
            var mark = ed.querySelector('[data-dc-signature],[data-dc-original]');
            return mark ? topBlock(mark) : null;
          }
          function follows(a, b) { return !!(b.compareDocumentPosition(a) & Node.DOCUMENT_POSITION_FOLLOWING); }
          // Paragraph at the caret ({block}) or node that the caret is before ({before}); null = not in the text
          function caretPos() {
            var s = window.getSelection();
            if (!s || !s.rangeCount || !ed.contains(s.getRangeAt(0).startContainer)) return null;
            var r = s.getRangeAt(0);
            if (r.startContainer === ed) return { before: ed.childNodes[r.startOffset] || null };
            return { block: topBlock(r.startContainer) };
          }
          function caretInto(n) {
            var r = document.createRange();
            r.setStart(n, 0);
            r.collapse(true);
            var s = window.getSelection();
            s.removeAllRanges();
            s.addRange(r);
          }
          function rectOf(n) {
            var r = n.getBoundingClientRect();
            return { x: Math.round(r.left), y: Math.round(r.bottom) };
          }
          // At the caret (an empty line becomes part of the quote, unless it is the answer line of a quote above it);
          // without a caret into the answers, or with atEnd after your own text. Returns the position of the new line.
          function insertQuote(h, atEnd) {
            var end = answersEnd(), pos = atEnd ? null : caretPos(), greeting = ed.querySelector('[data-dc-greeting]');
            var at = pos ? (pos.block || pos.before) : null;
            if (at && end && (at === end || follows(at, end))) pos = null;
            if (at && greeting && (at === topBlock(greeting) || follows(topBlock(greeting), at))) pos = null;
            if (pos && !pos.block && pos.before === null && end) pos = null;
            var t = document.createElement('div');
            t.innerHTML = h;
            var quote = t.firstElementChild || t;
            var line = document.createElement('div');
            line.innerHTML = '<br>';
            var ref, replace = null;
            if (pos && pos.block) {
              if (isBlank(pos.block) && !isQuote(pos.block.previousSibling)) replace = pos.block;
              ref = replace || pos.block.nextSibling;
            } else if (pos) {
              ref = pos.before;
            } else {
              // After the last paragraph with text, before the signature or the original message; leave the empty lines behind it below
              ref = end;
              for (var p = ref ? ref.previousSibling : ed.lastChild; p && isBlank(p) && !isQuote(p.previousSibling); p = p.previousSibling) ref = p;
            }
            ed.insertBefore(quote, ref);
            ed.insertBefore(line, ref);
            if (replace) ed.removeChild(replace);
            ed.focus();
            caretInto(line);
            line.scrollIntoView({ block: 'nearest' });
            dirty();
            return rectOf(line);
          }
          // Enter in a quote: split the quote at the caret, a normal line for the answer in between. The first part
          // gets the closing, the second the opening quotation mark (data-close, data-open). At the end of the quote
          // only the line below is added, at the start the line above.
          function trimEdge(q, atEnd) {
            for (;;) {
              var n = atEnd ? q.lastChild : q.firstChild;
              if (!n) return;
              if (n.nodeName === 'BR' || (n.nodeType === 3 && !n.nodeValue.replace(/[\s\u00A0\u200B]/g, ''))) { q.removeChild(n); continue; }
              if (n.nodeType === 3) n.nodeValue = atEnd ? n.nodeValue.replace(/[\s\u00A0]+$/, '') : n.nodeValue.replace(/^[\s\u00A0]+/, '');
              return;
            }
          }
          function bare(q) {
            var t = (q.textContent || '').replace(/[\s\u00A0\u200B]/g, '');
            var o = q.getAttribute('data-open') || '', c = q.getAttribute('data-close') || '';
            return t.replace(o.replace(/\s/g, ''), '').replace(c.replace(/\s/g, ''), '');
          }
          function splitQuote() {
            var s = window.getSelection();
            if (!s || !s.rangeCount) return false;
            var q = s.getRangeAt(0).startContainer;
            while (q && q !== ed && !isQuote(q)) q = q.parentNode;
            if (!q || q === ed || q.parentNode !== ed) return false;
            var r = s.getRangeAt(0);
            r.deleteContents();
            var tail = document.createRange();
            tail.setStart(r.startContainer, r.startOffset);
            tail.setEnd(q, q.childNodes.length);
            var q2 = q.cloneNode(false);
            q2.appendChild(tail.extractContents());
            var line = document.createElement('div');
            line.innerHTML = '<br>';
            var open = q.getAttribute('data-open') || '', close = q.getAttribute('data-close') || '';
            if (!bare(q2)) {
              // At the end: the closing character stays in the quote
              while (q2.firstChild) q.appendChild(q2.firstChild);
              trimEdge(q, true);
              ed.insertBefore(line, q.nextSibling);
            } else if (!bare(q)) {
              // At the start: line above, the quote stays complete
              while (q.firstChild) q2.insertBefore(q.lastChild, q2.firstChild);
              trimEdge(q2, false);
              ed.insertBefore(line, q);
              ed.insertBefore(q2, line.nextSibling);
              ed.removeChild(q);
            } else {
              trimEdge(q, true);
              trimEdge(q2, false);
              if (close) q.appendChild(document.createTextNode(close));
              if (open) q2.insertBefore(document.createTextNode(open), q2.firstChild);
              ed.insertBefore(line, q.nextSibling);
              ed.insertBefore(q2, line.nextSibling);
            }
            caretInto(line);
            line.scrollIntoView({ block: 'nearest' });
            dirty();
            return true;
          }
          ed.addEventListener('keydown', function (e) {
            if (e.key !== 'Enter' || e.shiftKey || e.ctrlKey || e.altKey || e.metaKey || e.isComposing) return;
            if (splitQuote()) { e.preventDefault(); e.stopImmediatePropagation(); }
          }, true);
          // Quote under or in which the caret is: text and position of the caret; null = none
          function quoteAtCaret() {
            var pos = caretPos(), end = answersEnd();
            if (!pos) return null;
            var n = pos.block || (pos.before ? pos.before.previousSibling : ed.lastChild);
            for (; n; n = n.previousSibling) {
              if (end && (n === end || follows(n, end))) return null;
              if (isQuote(n)) {
                var r = window.getSelection().getRangeAt(0).getBoundingClientRect();
                var at = r.bottom > 0 ? { x: Math.round(r.left), y: Math.round(r.bottom) } : rectOf(n);
                return { text: n.innerText || n.textContent || '', x: at.x, y: at.y };
              }
            }
            return null;
          }

          // Replaces the signature block marked with data-dc-signature. Without one, the signature
          // is placed at the caret (otherwise at the end).
          function replaceSignature(id, h) {
            var sig = document.createElement('div');
            sig.setAttribute('data-dc-signature', id);
            sig.innerHTML = h;
            var old = ed.querySelector('[data-dc-signature="' + id + '"]');
            if (old) {
              old.parentNode.replaceChild(sig, old);
            } else {
              var s = window.getSelection();
              if (s && s.rangeCount > 0 && ed.contains(s.getRangeAt(0).startContainer)) {
                var r = s.getRangeAt(0);
                r.deleteContents();
                r.insertNode(sig);
              } else {
                ed.appendChild(sig);
              }
            }
            dirty();
          }

          // Greeting block at the start of the text (data-dc-greeting) with a blank line below. Returns 'ok',
          // 'edited' (changed by the user) or 'removed' (deleted by the user) - and leaves things as they are.
          var greetingHtml = null;
          function setGreeting(id, h, caretBelow) {
            var old = ed.querySelector('[data-dc-greeting="' + id + '"]');
            if (old) {
              if (greetingHtml !== null && old.innerHTML !== greetingHtml) return 'edited';
              if (!h) {
                for (var n = 0; n < 2; n++) {
                  var gap = old.nextSibling;
                  if (gap && gap.nodeType === 1 && gap.innerHTML === '<br>') gap.parentNode.removeChild(gap); else break;
                }
                old.parentNode.removeChild(old);
                greetingHtml = null;
              } else {
                old.innerHTML = h;
                greetingHtml = old.innerHTML;
              }
              dirty();
              return 'ok';
            }
            if (greetingHtml !== null) return 'removed';
            if (!h) return 'ok';
            var g = document.createElement('div');
            g.setAttribute('data-dc-greeting', id);
            g.innerHTML = h;
            var blank = document.createElement('div');
            blank.innerHTML = '<br>';
            ed.insertBefore(blank, ed.firstChild);
            ed.insertBefore(g, blank);
            greetingHtml = g.innerHTML;
            if (caretBelow) {
              // Own line for the text: a blank line remains between greeting and text
              var line = document.createElement('div');
              line.innerHTML = '<br>';
              ed.insertBefore(line, blank.nextSibling);
              var r = document.createRange();
              r.setStart(line, 0);
              r.collapse(true);
              var s = window.getSelection();
              s.removeAllRanges();
              s.addRange(r);
            }
            dirty();
            return 'ok';
          }
          // Focus in the text (Tab out of the subject): the caret goes below the greeting with a blank line
          // in between. If there is already your own text, the caret stays where it was.
          function focusBelowGreeting() {
            var g = ed.querySelector('[data-dc-greeting]');
            if (!g) { ed.focus(); return 'none'; }
            g = topBlock(g);
            var blank = g.nextElementSibling;
            if (!blank || !isBlank(blank)) {
              blank = document.createElement('div');
              blank.innerHTML = '<br>';
              ed.insertBefore(blank, g.nextSibling);
            }
            var line = blank.nextElementSibling, end = answersEnd();
            if (!line || (end && (line === end || follows(line, end)))) {
              line = document.createElement('div');
              line.innerHTML = '<br>';
              ed.insertBefore(line, blank.nextSibling);
            } else if (!isBlank(line)) {
              ed.focus();
              return 'text';
            }
            ed.focus();
            caretInto(line);
            return 'ok';
          }
          function getHtml() { return cleanCopy().innerHTML; }
          // Version for dispatch, see GetMailHtmlAsync. Image sizes and fonts come from the displayed
          // editor, only the copy is modified.
          // An image that is neither data:, cid: nor a web address (pasted from another program, dropped from the
          // clipboard) would otherwise be an outside reference the recipient cannot resolve: it is redrawn as a
          // data: location from the displayed image. Large images as jpeg, otherwise the mail becomes huge.
          function embeddedSrc(img) {
            var src = img.getAttribute('src') || '';
            if (!src || /^\s*(data:|cid:|https?:)/i.test(src)) return null;
            var w = img.naturalWidth, h = img.naturalHeight;
            if (!(w > 0) || !(h > 0)) return null;
            try {
              var canvas = document.createElement('canvas');
              canvas.width = w;
              canvas.height = h;
              canvas.getContext('2d').drawImage(img, 0, 0);
              return canvas.toDataURL(w * h > 4000000 ? 'image/jpeg' : 'image/png', 0.92);
            } catch (e) {
              return null;
            }
          }
          function getMailHtml(maxWidth) {
            var copy = cleanCopy();
            var imgs = ed.querySelectorAll('img'), copyImgs = copy.querySelectorAll('img');
            for (var i = 0; i < imgs.length; i++) {
              var img = imgs[i], c = copyImgs[i];
              var embedded = embeddedSrc(img);
              if (embedded) c.setAttribute('src', embedded);
              if (c.hasAttribute('width')) continue;
              var w = parseInt(img.style.width, 10);
              if (!(w > 0) || String(img.style.width).indexOf('px') < 0) w = img.naturalWidth;
              if (!(w > 0)) continue;
              if (w > maxWidth) w = maxWidth;
              c.setAttribute('width', String(w));
              c.style.width = w + 'px';
              c.style.maxWidth = '100%';
              c.style.height = 'auto';
              c.removeAttribute('height');
            }
            var cells = ed.querySelectorAll('td,th'), copyCells = copy.querySelectorAll('td,th');
            for (var j = 0; j < cells.length; j++) {
              var cs = window.getComputedStyle(cells[j]), cc = copyCells[j];
              if (!cc.style.fontFamily) cc.style.fontFamily = cs.fontFamily.replace(/"/g, "'");
              if (!cc.style.fontSize) cc.style.fontSize = cs.fontSize;
              if (!cc.style.color) cc.style.color = cs.color;
            }
            return copy.innerHTML;
          }
          function getText() { return ed.innerText; }
          function selText() { var s = window.getSelection(); return s ? String(s) : ''; }
          function selHtml() {
            var s = window.getSelection();
            if (!s || !s.rangeCount || s.isCollapsed || !ed.contains(s.anchorNode)) return '';
            var d = document.createElement('div');
            for (var i = 0; i < s.rangeCount; i++) d.appendChild(s.getRangeAt(i).cloneContents());
            return d.innerHTML;
          }
          function focusEditor() { ed.focus(); }
          function setBaseFont(f, s) { ed.style.fontFamily = f; ed.style.fontSize = s; }
          function setBaseStyle(css) { ed.style.cssText = css; }

          // Line and paragraph spacing of the marked paragraphs; empty = again the base spacing of the text.
          // Paragraph is the innermost block around the text, text directly in the editor gets a div first.
          // With whole the spacing without a selection applies to the whole text (signature window).
          var lineBlocks = 'div,p,li,h1,h2,h3,h4,h5,h6,blockquote,pre,td,th';
          function blockOf(n) {
            for (; n && n !== ed; n = n.parentNode)
              if (n.nodeType === 1 && n.matches(lineBlocks)) return n;
            return null;
          }
          function nodeAt(c, o, end) {
            if (c.nodeType !== 1) return c;
            return c.childNodes[end ? o - 1 : o] || c;
          }
          // Of nested paragraphs only the innermost, otherwise a spacing is counted twice.
          function innerBlocks(hit) {
            var out = [];
            for (var j = 0; j < hit.length; j++) {
              var inner = false;
              for (var k = 0; k < hit.length && !inner; k++) inner = k !== j && hit[j].contains(hit[k]);
              if (!inner) out.push(hit[j]);
            }
            return out;
          }
          function spacingBlocks(whole) {
            ed.focus();
            var s = window.getSelection();
            var r = s && s.rangeCount && ed.contains(s.getRangeAt(0).commonAncestorContainer) ? s.getRangeAt(0) : null;
            if (whole && (!r || r.collapsed)) {
              if (!ed.querySelector(lineBlocks)) {
                document.execCommand('selectAll');
                document.execCommand('formatBlock', false, 'div');
              }
              return innerBlocks(Array.prototype.slice.call(ed.querySelectorAll(lineBlocks)));
            }
            if (!r) return [];
            if (!blockOf(nodeAt(r.startContainer, r.startOffset, false)) || !blockOf(nodeAt(r.endContainer, r.endOffset, r.collapsed ? false : true))) {
              document.execCommand('formatBlock', false, 'div');
              r = s.getRangeAt(0);
            }
            var hit = [], all = ed.querySelectorAll(lineBlocks);
            for (var i = 0; i < all.length; i++)
              if (r.intersectsNode(all[i])) hit.push(all[i]);
            return innerBlocks(hit);
          }
          function applySpacing(whole, fn) {
            var hit = spacingBlocks(whole);
            for (var i = 0; i < hit.length; i++) {
              fn(hit[i]);
              if (!hit[i].getAttribute('style')) hit[i].removeAttribute('style');
            }
            state(); dirty();
          }
          function setLineHeight(v, whole) { applySpacing(whole, function (b) { b.style.lineHeight = v; }); }
          // Spacing above and below the paragraphs ('0', '6pt' ...); empty = again the spacing of the template.
          function setBlockSpacing(v, whole) {
            applySpacing(whole, function (b) { b.style.marginTop = v; b.style.marginBottom = v; });
          }

          // Normalise spacing from Word/Outlook: paragraphs (p) become div without their own spacing,
          // fixed line spacing and Word remnants (Mso classes, <o:p>, style blocks) are removed. Empty lines stay.
          function tidySpacing() { ed.focus(); tidyNode(ed); state(); dirty(); }
          function tidyHtml(h) {
            var box = document.createElement('div');
            box.innerHTML = h;
            tidyNode(box);
            return box.innerHTML;
          }
          function tidyNode(root) {
            var paragraphs = root.querySelectorAll('p');
            for (var i = 0; i < paragraphs.length; i++) renameTag(paragraphs[i], 'div');
            var all = root.querySelectorAll('*');
            for (var j = 0; j < all.length; j++) {
              var n = all[j];
              if (/^(STYLE|META|LINK|TITLE|SCRIPT|BASE)$/.test(n.tagName)) {
                if (n.parentNode) n.parentNode.removeChild(n);
                continue;
              }
              if (n.tagName.indexOf(':') >= 0) { unwrap(n); continue; }
              if (/\bMso/.test(n.getAttribute('class') || '')) n.removeAttribute('class');
              if (!n.style) continue;
              n.style.lineHeight = '';
              if (n.matches(lineBlocks)) {
                // Word writes the spacing often as a margin shorthand: that goes, an indentation remains
                var left = n.style.marginLeft, right = n.style.marginRight;
                n.style.margin = '';
                n.style.marginTop = '';
                n.style.marginBottom = '';
                if (left && (parseFloat(left) || left === 'auto')) n.style.marginLeft = left;
                if (right && (parseFloat(right) || right === 'auto')) n.style.marginRight = right;
              }
              if (!n.getAttribute('style')) n.removeAttribute('style');
            }
          }
          function renameTag(old, tag) {
            var n = document.createElement(tag);
            for (var i = 0; i < old.attributes.length; i++) n.setAttribute(old.attributes[i].name, old.attributes[i].value);
            while (old.firstChild) n.appendChild(old.firstChild);
            if (!n.firstChild) n.appendChild(document.createElement('br'));
            if (old.parentNode) old.parentNode.replaceChild(n, old);
            return n;
          }
          function unwrap(n) {
            var p = n.parentNode;
            if (!p) return;
            while (n.firstChild) p.insertBefore(n.firstChild, n);
            p.removeChild(n);
          }

          // Normalise the spacing already on paste from Word/Outlook (signatures, templates).
          var pasteTidy = false;
          function setPasteTidy(on) { pasteTidy = !!on; }
          function insertTidyHtml(h) { insertHtml(tidyHtml(h)); }
          function pastedFragment(h) {
            var a = h.indexOf('<!--StartFragment-->'), b = h.indexOf('<!--EndFragment-->');
            return a >= 0 && b > a ? h.substring(a + 20, b) : h;
          }

          function caretToStart() {
            var range = document.createRange();
            range.setStart(ed, 0);
            range.collapse(true);
            var sel = window.getSelection();
            sel.removeAllRanges();
            sel.addRange(range);
            ed.focus();
          }

          // execCommand only supports sizes 1-7. For exact point sizes
          // the selection is marked with 7 and then rewritten into a span.
          function setFontSize(pt) {
            ed.focus();
            fontSizeCore(pt);
            state(); dirty();
          }
          function fontSizeCore(pt) {
            document.execCommand('fontSize', false, '7');
            var fonts = ed.querySelectorAll('font[size="7"], span[style*="xxx-large"]');
            for (var i = 0; i < fonts.length; i++) {
              // A span can already carry font or colour (copied format): change the size only
              if (fonts[i].tagName === 'SPAN') { fonts[i].style.fontSize = pt + 'pt'; continue; }
              var span = document.createElement('span');
              span.style.fontSize = pt + 'pt';
              span.innerHTML = fonts[i].innerHTML;
              fonts[i].parentNode.replaceChild(span, fonts[i]);
            }
          }
        </script>
        </body>
        </html>
        """;

    [Browsable(false)]
    public bool IsRichAvailable => _richReady;
    /// <summary>Why <see cref="IsRichAvailable"/> is false.</summary>
    [Browsable(false)]
    public string? RichUnavailableReason { get; private set; }

    [DefaultValue(false)]
    public bool PlainTextMode
    {
        get => _plainTextMode || !_richReady;
        set
        {
            _plainTextMode = value;
            UpdateVisibility();
        }
    }

    /// <summary>Whether plain text mode was chosen, regardless of whether the HTML editor is available.</summary>
    [Browsable(false)]
    public bool PlainTextChosen => _plainTextMode;

    [Browsable(false)]
    public string PlainText
    {
        get => _plain.Text;
        set => _plain.Text = value ?? string.Empty;
    }

    public event EventHandler? ContentChanged;
    public event EventHandler<EditorSelectionState>? SelectionStateChanged;
    public event EventHandler? SendRequested;
    public event EventHandler? LinkRequested;
    public event EventHandler<EditorFileEventArgs>? FileDropped;
    public event EventHandler? FilesPasted;
    public event EventHandler<QuickPartRequestEventArgs>? QuickPartRequested;

    public HtmlBodyEditor()
    {
        // Not in the designer: the global cursor change would otherwise stay with the designer process.
        if (!DesignMode) CursorVisibilityGuard.Install();
        BackColor = MailTheme.Surface;
        Padding = Padding.Empty;

        _plain = new TextBox
        {
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            BorderStyle = BorderStyle.None,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 10F),
            BackColor = MailTheme.Surface,
            ForeColor = MailTheme.Text,
            AcceptsTab = true,
            Visible = true,
        };
        _plain.TextChanged += (_, _) => ContentChanged?.Invoke(this, EventArgs.Empty);
        _plainSpelling = TextBoxSpellCheck.Attach(_plain);
        WindowsSpelling.Changed += SpellingDictionaryChanged;
        _plain.KeyDown += PlainKeyDown;
        _plain.KeyPress += PlainKeyPress;
        Controls.Add(_plain);
    }

    /// <summary>
    /// Starts the WebView2 control; until then (and if the runtime is missing) the plain text
    /// editor is active. Must be called once after the handle and the language are created.
    /// </summary>
    public async Task<bool> InitializeAsync()
    {
        if (_richReady || _initializing) return _richReady;
        _initializing = true;
        UpdateVisibility();
        try
        {
            try
            {
                await CreateWebViewAsync(GetEnvironment(renew: false));
            }
            catch (Exception ex) when (ex is not Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException
                                       // A timeout of the built-in start is not retried; with an EnvironmentProvider it is
                                       && !(ex is TimeoutException && EnvironmentProvider == null))
            {
                // The start with the shared environment failed: try again with a fresh environment.
                StartFailed?.Invoke(L.T("HTML-Editor starten, neuer Versuch"), ex);
                RemoveWebView();
                await CreateWebViewAsync(GetEnvironment(renew: true));
            }
            var settings = _web!.CoreWebView2.Settings;
            settings.AreDefaultContextMenusEnabled = true;
            settings.AreDevToolsEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.IsZoomControlEnabled = false;
            settings.IsSwipeNavigationEnabled = false;

            _web.CoreWebView2.WebMessageReceived += WebMessageReceived;
            _web.CoreWebView2.ContextMenuRequested += ContextMenuRequested;
            _web.CoreWebView2.NewWindowRequested += (_, e) =>
            {
                e.Handled = true;
                OpenExternal(e.Uri);
            };
            _web.CoreWebView2.NavigationStarting += (_, e) =>
            {
                if (!e.Uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase)
                    && !e.Uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase)
                    // file: addresses are allowed
                    && !e.Uri.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                    OpenExternal(e.Uri);
                }
            };

            var ready = new TaskCompletionSource<bool>();
            EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>? completed = null;
            completed = (_, args) =>
            {
                _web.CoreWebView2.NavigationCompleted -= completed;
                ready.TrySetResult(args.IsSuccess);
            };
            _web.CoreWebView2.NavigationCompleted += completed;
            _web.CoreWebView2.NavigateToString(EditorDocument);
            await ready.Task;

            _richReady = true;
            RichUnavailableReason = null;
            if (_baseStyle != null)
            {
                await ScriptAsync("setBaseStyle(" + JsonSerializer.Serialize(_baseStyle) + ")");
            }
            if (_tidyPastedSpacing)
            {
                await ScriptAsync("setPasteTidy(true)");
            }
            if (!_spellCheck) await ScriptAsync("setSpellcheck(false)");
            if (_autoEmoji) await ScriptAsync(AutoEmojiScript());
            if (_sendKey != DefaultSendKey || _sendKeyAlt != Keys.None) await ScriptAsync(SendKeyScript());
            if (_placeholder != null)
            {
                await ScriptAsync("setPlaceholder(" + JsonSerializer.Serialize(_placeholder) + ")");
            }
            if (_pendingHtml.Length > 0 || (_startSlow && _plain.Text != _plainAtStart))
            {
                // If the user typed in the plain text editor while the editor was starting, that text wins:
                // the buffered HTML must not overwrite it.
                var html = _startSlow && _plain.Text != _plainAtStart
                    ? HtmlText.FromPlainText(_plain.Text)
                    : _pendingHtml;
                await SetHtmlAsync(html);
                _pendingHtml = string.Empty;
            }
            _startSlow = false;
            UpdateVisibility();
            return true;
        }
        catch (Exception ex)
        {
            StartFailed?.Invoke(L.T("HTML-Editor starten"), ex);
            RichUnavailableReason = ex is Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException
                ? L.T("WebView2-Runtime ist nicht installiert – es steht nur der Nur-Text-Modus zur Verfügung.")
                : L.T("HTML-Editor nicht verfügbar: {0}", ex.Message);
            RemoveWebView();
            _richReady = false;
            s_startFailed = true;
            if (_pendingHtml.Length > 0 && _plain.TextLength == 0)
                _plain.Text = HtmlText.ToPlainText(_pendingHtml);
            _pendingHtml = string.Empty;
            UpdateVisibility();
            return false;
        }
        finally
        {
            _initializing = false;
            UpdateVisibility();
        }
    }

    /// <summary>
    /// Supplies the environment from <see cref="EnvironmentProvider"/> or the built-in shared one.
    /// With <paramref name="renew"/> a new built-in environment is created and stored; a faulted or
    /// cancelled one is also replaced.
    /// </summary>
    private static Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> GetEnvironment(bool renew)
    {
        if (!renew && EnvironmentProvider != null) return EnvironmentProvider();
        if (renew || s_environment == null || s_environment.IsFaulted || s_environment.IsCanceled)
            s_environment = CreateEnvironmentAsync();
        return s_environment;
    }

    /// <summary>
    /// Own WebView2 user data folder of the mail client, per process name.
    /// </summary>
    private static Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> CreateEnvironmentAsync()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WelnoTix", "MailClient", "WebView2", Process.GetCurrentProcess().ProcessName);
        Directory.CreateDirectory(folder);
        return Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(userDataFolder: folder);
    }

    /// <summary>
    /// Creates the WebView2 control and waits for the environment, but at most for the start duration.
    /// After <see cref="ShowPlainAfterSeconds"/> seconds the plain text editor (editable) is shown in parallel so that
    /// reading and replying is possible; if the timeout expires, <see cref="TimeoutException"/> is thrown.
    /// </summary>
    private async Task CreateWebViewAsync(Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> environmentTask)
    {
        var environment = await environmentTask;
        _web = new Microsoft.Web.WebView2.WinForms.WebView2
        {
            Dock = DockStyle.Fill,
            DefaultBackgroundColor = MailTheme.Surface,
        };
        Controls.Add(_web);
        _web.CreateControl();
        var initTask = _web.EnsureCoreWebView2Async(environment);

        var seconds = s_startFailed ? StartSecondsAfterFailure : StartSeconds;
        var timeout = Task.Delay(TimeSpan.FromSeconds(seconds));
        var slow = Task.Delay(TimeSpan.FromSeconds(ShowPlainAfterSeconds));
        if (await Task.WhenAny(initTask, slow) == slow) ShowPlainWhileStarting();
        if (await Task.WhenAny(initTask, timeout) == timeout)
            throw new TimeoutException(L.T("Der HTML-Editor hat nicht innerhalb von {0} Sekunden gestartet.", seconds));
        await initTask;
    }

    /// <summary>
    /// Shows the plain text editor while the HTML editor is still starting, with the text of the buffered HTML.
    /// <see cref="InitializeAsync"/> takes over text typed meanwhile once the HTML editor is ready.
    /// </summary>
    private void ShowPlainWhileStarting()
    {
        if (_richReady || _startSlow) return;
        if (_pendingHtml.Length > 0 && _plain.TextLength == 0)
            _plain.Text = HtmlText.ToPlainText(_pendingHtml);
        _plainAtStart = _plain.Text;
        _startSlow = true;
        UpdateVisibility();
    }

    private void RemoveWebView()
    {
        if (_web == null) return;
        Controls.Remove(_web);
        _web.Dispose();
        _web = null;
    }

    private void OpenExternal(string uri)
    {
        try
        {
            ExternalLinks.Open(FindForm(), uri);
        }
        catch { }
    }

    private void UpdateVisibility()
    {
        var plainActive = PlainTextMode;
        _plain.Visible = plainActive && (!_initializing || _plainTextMode || _startSlow);
        if (_web != null && !_initializing) _web.Visible = !plainActive;
    }

    public async Task SetHtmlAsync(string? html)
    {
        html ??= string.Empty;
        if (!_richReady)
        {
            _pendingHtml = html;
            _plain.Text = HtmlText.ToPlainText(html);
            return;
        }
        await ScriptAsync("setHtml(" + JsonSerializer.Serialize(html) + ")");
    }

    public async Task<string> GetHtmlAsync()
    {
        if (!_richReady)
            return _pendingHtml.Length > 0 && !(_startSlow && _plain.Text != _plainAtStart)
                ? _pendingHtml
                : HtmlText.FromPlainText(_plain.Text);
        return DecodeScriptString(await ScriptAsync("getHtml()"));
    }

    public async Task<string> GetMailHtmlAsync(int maxImageWidth)
    {
        if (!_richReady) return await GetHtmlAsync();
        return DecodeScriptString(await ScriptAsync($"getMailHtml({maxImageWidth})"));
    }

    public async Task<string> GetPlainTextAsync()
    {
        if (PlainTextMode || !_richReady) return _plain.Text;
        return DecodeScriptString(await ScriptAsync("getText()"));
    }

    public async Task<string> GetSelectionTextAsync()
    {
        if (PlainTextMode || !_richReady) return _plain.SelectedText;
        return DecodeScriptString(await ScriptAsync("selText()"));
    }

    /// <summary>HTML of the selection for copying (plain text editor: the selected text as text).</summary>
    public async Task<string> GetSelectionHtmlAsync()
    {
        if (PlainTextMode || !_richReady)
            return WebUtility.HtmlEncode(_plain.SelectedText).Replace("\r\n", "<br>").Replace("\n", "<br>");
        return DecodeScriptString(await ScriptAsync("selHtml()"));
    }

    public async Task InsertHtmlAsync(string html)
    {
        if (PlainTextMode || !_richReady)
        {
            _plain.SelectedText = HtmlText.ToPlainText(html);
            return;
        }
        await ScriptAsync("insertHtml(" + JsonSerializer.Serialize(html) + ")");
    }

    /// <summary>
    /// Inserts the HTML as a quote: at the caret (an empty line becomes part of the quote, unless it is the answer
    /// line of a quote above it) or - atEnd or without a caret in the answers - after your own text.
    /// Returns the position below the inserted quote line in control coordinates (null in plain text mode).
    /// </summary>
    public async Task<Point?> InsertQuoteAsync(string html, bool atEnd)
    {
        if (PlainTextMode || !_richReady)
        {
            _plain.SelectedText = HtmlText.ToPlainText(html) + Environment.NewLine;
            return null;
        }
        return ParsePoint(await ScriptAsync("insertQuote(" + JsonSerializer.Serialize(html) + "," + (atEnd ? "true" : "false") + ")"), out _);
    }

    /// <summary>
    /// The quote (blockquote.dc-zitat) the caret is in or below, plus the position below the caret in control
    /// coordinates; text is empty if there is no such quote (or in plain text mode).
    /// </summary>
    public async Task<(string Text, Point? At)> GetQuoteAtCaretAsync()
    {
        if (PlainTextMode || !_richReady) return (string.Empty, null);
        var raw = await ScriptAsync("quoteAtCaret()");
        var at = ParsePoint(raw, out var text);
        return (text, at);
    }

    /// <summary>Position below the line from a {"x":…,"y":…,"text":…} JSON response, or none if there is none.</summary>
    private Point? ParsePoint(string raw, out string text)
    {
        text = string.Empty;
        if (string.IsNullOrEmpty(raw) || raw == "null" || _web == null) return null;
        try
        {
            using var doc = JsonDocument.Parse(raw);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            if (root.TryGetProperty("text", out var t) && t.ValueKind == JsonValueKind.String)
                text = t.GetString() ?? string.Empty;
            double js = DeviceDpi / 96.0 * _web.ZoomFactor;
            int x = _web.Left + (int)(root.GetProperty("x").GetDouble() * js);
            int y = _web.Top + (int)(root.GetProperty("y").GetDouble() * js);
            return new Point(x, y);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Clipboard HTML from Word/Outlook contains the selection between
    /// <c>&lt;!--StartFragment--&gt;</c> and <c>&lt;!--EndFragment--&gt;</c>; without this the complete CF_HTML description (Version:…
    /// StartHTML:…) would be inserted as text.
    /// </summary>
    private static string PastedFragment(string html)
    {
        var start = html.IndexOf("<!--StartFragment-->", StringComparison.OrdinalIgnoreCase);
        var end = html.IndexOf("<!--EndFragment-->", StringComparison.OrdinalIgnoreCase);
        if (start < 0 || end < start) return html;
        start += "<!--StartFragment-->".Length;
        return html[start..end];
    }

    /// <summary>
    /// Word and Outlook place images in the clipboard HTML only as <c>file:</c> locations, which the recipient
    /// could not resolve. Such images (known image types up to 20 MB) are embedded as data: locations.
    /// </summary>
    private static string WithEmbeddedImages(string html)
    {
        return Regex.Replace(html, @"(?<=<img\b[^>]*\bsrc\s*=\s*)([""']?)(file:[^""'\s>]+)\1", m =>
        {
            try
            {
                var path = new Uri(WebUtility.HtmlDecode(m.Groups[2].Value)).LocalPath;
                string? mime = Path.GetExtension(path).ToLowerInvariant() switch
                {
                    ".png" => "image/png",
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".gif" => "image/gif",
                    ".bmp" => "image/bmp",
                    ".webp" => "image/webp",
                    ".svg" => "image/svg+xml",
                    _ => null,
                };
                var file = new FileInfo(path);
                if (mime == null || !file.Exists || file.Length > 20 * 1024 * 1024) return m.Value;
                return "\"data:" + mime + ";base64," + Convert.ToBase64String(File.ReadAllBytes(path)) + "\"";
            }
            catch
            {
                return m.Value;
            }
        }, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Replaces the signature block marked with data-dc-signature; where there is none yet, the signature
    /// is placed at the caret, otherwise at the end.
    /// </summary>
    public async Task ReplaceSignatureAsync(string signatureId, string? previousHtml, string html)
    {
        if (PlainTextMode || !_richReady)
        {
            var old = string.IsNullOrWhiteSpace(previousHtml) ? string.Empty : HtmlText.ToPlainText(previousHtml!).Trim();
            var at = old.Length > 0 ? _plain.Text.LastIndexOf(old, StringComparison.Ordinal) : -1;
            if (at >= 0) _plain.Select(at, old.Length);
            _plain.SelectedText = HtmlText.ToPlainText(html);
            return;
        }
        await ScriptAsync($"replaceSignature({JsonSerializer.Serialize(signatureId)},{JsonSerializer.Serialize(html)})");
    }

    /// <summary>
    /// Greeting block at the start of the text (a blank line below). False = changed by the user, do nothing.
    /// <paramref name="caretBelow"/>: put the text caret right below the greeting (new message) instead of leaving it alone.
    /// </summary>
    public async Task<bool> SetGreetingAsync(string greetingId, string? html, bool caretBelow)
    {
        if (PlainTextMode || !_richReady) return false;
        return DecodeScriptString(await ScriptAsync(
            $"setGreeting({JsonSerializer.Serialize(greetingId)},{JsonSerializer.Serialize(html)},{(caretBelow ? "true" : "false")})")) == "ok";
    }

    /// <summary>
    /// Replaces the text of the given length before the position remembered at F3 with the Quick Part
    /// (plain text editor: as text, HTML editor: via the page script).
    /// </summary>
    public async Task ReplaceQuickPartAsync(int length, string html)
    {
        if (PlainTextMode || !_richReady)
        {
            if (_quickPartEnd >= 0 && length > 0 && length <= _quickPartEnd && _quickPartEnd <= _plain.TextLength)
                _plain.Select(_quickPartEnd - length, length);
            _plain.SelectedText = HtmlText.ToPlainText(html);
            _quickPartStart = _quickPartEnd = -1;
            return;
        }
        await ScriptAsync($"replaceQuickText({length},{JsonSerializer.Serialize(html)})");
    }

    public Task InsertTableAsync(int rows, int columns)
    {
        if (PlainTextMode || !_richReady) return Task.CompletedTask;
        return ScriptAsync($"insertTable({Math.Clamp(rows, 1, 50)},{Math.Clamp(columns, 1, 20)})");
    }

    /// <summary>Whether an image is currently selected (for the image toolbar buttons).</summary>
    public async Task<bool> HasSelectedImageAsync()
        => !PlainTextMode && _richReady && DecodeScriptString(await ScriptAsync("imageInfo()")).Length > 0;

    /// <summary>
    /// Shows the image properties dialog for the image selected by a click; false if no image is selected.
    /// </summary>
    public async Task<bool> EditSelectedImageAsync()
    {
        if (PlainTextMode || !_richReady) return false;
        var raw = DecodeScriptString(await ScriptAsync("imageInfo()"));
        if (raw.Length == 0) return false;
        string href, alt;
        int width, natural;
        try
        {
            using var doc = JsonDocument.Parse(raw);
            var root = doc.RootElement;
            href = root.GetProperty("href").GetString() ?? string.Empty;
            alt = root.GetProperty("alt").GetString() ?? string.Empty;
            width = root.GetProperty("width").GetInt32();
            natural = root.GetProperty("natural").GetInt32();
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return false;
        }
        using var dialog = new ImagePropertiesDialog
        {
            Link = href,
            AltText = alt,
            NaturalWidth = natural,
            ImageWidth = width > 0 ? width : natural,
        };
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
        {
            FocusEditor();
            return true;
        }
        var w = dialog.ImageWidth == width ? 0 : dialog.ImageWidth;
        await ScriptAsync($"setImage({JsonSerializer.Serialize(dialog.Link)},{JsonSerializer.Serialize(dialog.AltText)},{w})");
        FocusEditor();
        return true;
    }

    /// <summary>Removes the link around the selected image, keeping the image.</summary>
    public async Task RemoveSelectedImageLinkAsync()
    {
        if (PlainTextMode || !_richReady) return;
        var raw = DecodeScriptString(await ScriptAsync("imageInfo()"));
        if (raw.Length == 0) return;
        using var doc = JsonDocument.Parse(raw);
        var alt = doc.RootElement.GetProperty("alt").GetString() ?? string.Empty;
        await ScriptAsync("setImage(''," + JsonSerializer.Serialize(alt) + ",0)");
    }

    /// <summary>Deletes the selected image (with its link, if it is the only thing inside it).</summary>
    public Task DeleteSelectedImageAsync()
        => PlainTextMode || !_richReady ? Task.CompletedTask : ScriptAsync("deleteImage()");

    /// <summary>
    /// Hint text in the empty HTML editor. Null = none.
    /// </summary>
    [DefaultValue((string?)null)]
    public string? PlaceholderText
    {
        get => _placeholder;
        set
        {
            _placeholder = value;
            if (_richReady && value != null)
                _ = ScriptAsync("setPlaceholder(" + JsonSerializer.Serialize(value) + ")");
        }
    }

    /// <summary>Character and word count of the selected text, or of the whole text if nothing is selected.</summary>
    public async Task<EditorTextStatistics> GetTextStatisticsAsync()
    {
        bool selectionOnly;
        string text;
        if (PlainTextMode || !_richReady)
        {
            selectionOnly = _plain.SelectionLength > 0;
            text = selectionOnly ? _plain.SelectedText : _plain.Text;
        }
        else
        {
            var selection = await GetSelectionTextAsync();
            selectionOnly = selection.Trim().Length > 0;
            text = selectionOnly ? selection : await GetPlainTextAsync();
        }
        text = text.Replace('\u00a0', ' ');
        return new EditorTextStatistics
        {
            SelectionOnly = selectionOnly,
            Words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length,
            Characters = text.Replace("\r", string.Empty).Replace("\n", string.Empty).Length,
            CharactersNoSpaces = text.Count(c => !char.IsWhiteSpace(c)),
            Paragraphs = text.Split('\n').Count(line => line.Trim().Length > 0),
        };
    }

    [DefaultValue(true)]
    public bool SpellCheck
    {
        get => _spellCheck;
        set
        {
            _spellCheck = value;
            _plainSpelling.Enabled = value;
            if (_richReady) _ = ScriptAsync("setSpellcheck(" + (value ? "true" : "false") + ")");
        }
    }

    /// <summary>After a dictionary change: recalculate the wavy lines and detect the language again.</summary>
    private void SpellingDictionaryChanged(object? sender, EventArgs e)
    {
        if (_richReady && _spellCheck)
        {
            _docLanguage = null;
            _ = ScriptAsync("refreshSpellcheck()");
            ScheduleLanguageUpdate();
        }
    }

    /// <summary>
    /// Detects the language of the text after a pause in typing and sets it on the editor element,
    /// so that the spelling check uses it.
    /// </summary>
    private async void ScheduleLanguageUpdate()
    {
        if (!_spellCheck || !_richReady || !WindowsSpelling.IsAvailable) return;
        var tick = ++_languageTick;
        try
        {
            await Task.Delay(1500);
            if (tick != _languageTick || IsDisposed || !_richReady) return;
            var language = WindowsSpelling.DetectLanguage(await GetPlainTextAsync());
            if (language == null || language == _docLanguage) return;
            _docLanguage = language;
            await ScriptAsync("document.getElementById('ed').lang=" + JsonSerializer.Serialize(language));
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
        }
    }

    // Default for the automatic smileys of new editors.
    public static bool DefaultAutoEmoji { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool AutoEmoji
    {
        get => _autoEmoji;
        set { _autoEmoji = value; _plainEmoji = null; if (_richReady) _ = ScriptAsync(AutoEmojiScript()); }
    }

    /// <summary>Send key of the editor (from the settings).</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Keys SendKey
    {
        get => _sendKey;
        set { _sendKey = value; if (_richReady) _ = ScriptAsync(SendKeyScript()); }
    }

    /// <summary>Second send key; None = none.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Keys SendKeyAlt
    {
        get => _sendKeyAlt;
        set { _sendKeyAlt = value; if (_richReady) _ = ScriptAsync(SendKeyScript()); }
    }
    private string SendKeyScript() => $"setSendKey([{KeyScript(_sendKey)},{KeyScript(_sendKeyAlt)}])";
    private static string KeyScript(Keys keys)
    {
        if (keys == Keys.None) return "null";
        var k = keys & Keys.KeyCode;
        var name = k switch
        {
            >= Keys.D0 and <= Keys.D9 => ((char)('0' + (k - Keys.D0))).ToString(),
            Keys.Oemcomma => ",",
            Keys.Back => "backspace",
            Keys.Space => " ",
            Keys.Left => "arrowleft",
            Keys.Right => "arrowright",
            Keys.Up => "arrowup",
            Keys.Down => "arrowdown",
            _ => k.ToString().ToLowerInvariant() == "return" ? "enter" : k.ToString().ToLowerInvariant(),
        };
        return $"{{c:{((keys & Keys.Control) != 0 ? "true" : "false")},a:{((keys & Keys.Alt) != 0 ? "true" : "false")}," +
               $"s:{((keys & Keys.Shift) != 0 ? "true" : "false")},k:{JsonSerializer.Serialize(name)}}}";
    }

    private string AutoEmojiScript() =>
        $"setAutoEmoji({(_autoEmoji ? "true" : "false")},{JsonSerializer.Serialize(EmojiAutoCorrect.Shortcuts.Select(p => new[] { p.Key, p.Value }))})";

    /// <summary>
    /// Smileys are inserted while typing, as in Outlook: ';-)' as soon as the closing bracket is typed,
    /// ':-D' or '&lt;3' only with the next space, Enter or punctuation. In plain text mode the characters
    /// are checked directly on the KeyPress event, the field is modified by code.
    /// </summary>
    private void PlainKeyPress(object? sender, KeyPressEventArgs e)
    {
        _plainEmoji = null;
        if (!_autoEmoji || _plain.SelectionLength > 0 || char.IsControl(e.KeyChar) && e.KeyChar != '\r') return;
        int caret = _plain.SelectionStart;
        int lineStart = _plain.Text.LastIndexOf('\n', Math.Max(0, caret - 1)) + 1;
        if (lineStart > caret) lineStart = caret;
        var match = EmojiAutoCorrect.Match(_plain.Text[lineStart..caret], e.KeyChar == '\r' ? '\n' : e.KeyChar);
        if (match == null) return;
        int from = lineStart + match.Start;
        string emoji = match.Emoji, shortcut = match.Shortcut;
        if (!match.ByDelimiter)
        {
            e.Handled = true;
        }
        else if (e.KeyChar != '\r')
        {
            emoji += e.KeyChar;
            shortcut += e.KeyChar;
            e.Handled = true;
        }
        _plain.Select(from, caret - from);
        _plain.Paste(emoji);
        if (e.KeyChar != '\r')
            _plainEmoji = (from, emoji, shortcut, _plain.SelectionStart, _plain.Text);
    }

    /// <summary>Own undo step for the smiley replacement (in rich mode the undo stack of the editor handles it).</summary>
    private bool UndoPlainEmoji()
    {
        if (_plainEmoji is not { } e || _plain.SelectionLength > 0 || _plain.SelectionStart != e.NewCaret
            || _plain.Text != e.Text) return false;
        _plainEmoji = null;
        _plain.Select(e.OldCaret, e.Emoji.Length);
        _plain.Paste(e.Shortcut);
        return true;
    }

    public void Print()
    {
        if (PlainTextMode || !_richReady || _web?.CoreWebView2 == null)
        {
            MessageBox.Show(FindForm(),
                L.T("Drucken ist nur im HTML-Format möglich."),
                L.T("Drucken"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        _web.CoreWebView2.ShowPrintUI(Microsoft.Web.WebView2.Core.CoreWebView2PrintDialogKind.Browser);
    }

    public void SelectAll()
    {
        if (PlainTextMode || !_richReady)
        {
            _plain.Focus();
            _plain.SelectAll();
            return;
        }
        _ = ExecAsync("selectAll");
    }

    public void Undo()
    {
        if (PlainTextMode || !_richReady)
        {
            if (!UndoPlainEmoji() && _plain.CanUndo) _plain.Undo();
            return;
        }
        _ = ExecAsync("undo");
    }

    public void Redo()
    {
        if (PlainTextMode || !_richReady)
        {
            if (_plain.CanUndo) _plain.Undo();
            return;
        }
        _ = ExecAsync("redo");
    }

    // ---------------------------------------------------------------------
    // Search and replace - see ITextFindTarget
    // ---------------------------------------------------------------------

    [Browsable(false)]
    public bool CanReplace => true;

    private Task<string> RunFindScript(string script) => ScriptAsync(script);

    private bool RichFind => !PlainTextMode && _richReady;

    public async Task<string?> GetSelectedTextAsync()
        => RichFind ? DecodeScriptString(await ScriptAsync("window.getSelection().toString()")) : _plain.SelectedText;

    public Task<FindOutcome> FindAsync(FindRequest request, bool backwards) =>
        RichFind
            ? TextFind.FindAsync(RunFindScript, request, backwards)
            : Task.FromResult(TextFind.Find(_plain, request, backwards));

    public Task<FindOutcome> ReplaceAsync(FindRequest request, string replacement) =>
        RichFind
            ? TextFind.ReplaceAsync(RunFindScript, request, replacement)
            : Task.FromResult(TextFind.Replace(_plain, request, replacement));

    public Task<int> ReplaceAllAsync(FindRequest request, string replacement) =>
        RichFind
            ? TextFind.ReplaceAllAsync(RunFindScript, request, replacement)
            : Task.FromResult(TextFind.ReplaceAll(_plain, request, replacement));

    public Task ClearFindAsync() => RichFind ? TextFind.ClearAsync(RunFindScript) : Task.CompletedTask;

    /// <summary>Executes an execCommand command (e.g. <c>bold</c>). <paramref name="value"/> for fontName.</summary>
    public async Task ExecAsync(string command, string? value = null)
    {
        if (PlainTextMode || !_richReady) return;
        await ScriptAsync($"exec({JsonSerializer.Serialize(command)},{JsonSerializer.Serialize(value)})");
    }

    /// <summary>Activates the format painter; the next selection takes the format of the caret.</summary>
    public Task StartFormatPainterAsync(bool sticky)
        => PlainTextMode || !_richReady ? Task.CompletedTask : ScriptAsync("startPainter(" + (sticky ? "true" : "false") + ")");

    public Task StopFormatPainterAsync()
        => PlainTextMode || !_richReady ? Task.CompletedTask : ScriptAsync("stopPainter()");

    /// <summary>Whether the format painter is active.</summary>
    [Browsable(false)]
    public bool FormatPainterActive { get; private set; }

    public event EventHandler? FormatPainterChanged;

    /// <summary>The mouse release is also checked for by a message filter: it can happen outside the editor.</summary>
    private void UpdatePainterFilter()
    {
        if (FormatPainterActive && _painterFilter == null)
        {
            _painterFilter = new PainterReleaseFilter(this);
            System.Windows.Forms.Application.AddMessageFilter(_painterFilter);
        }
        else if (!FormatPainterActive && _painterFilter != null)
        {
            System.Windows.Forms.Application.RemoveMessageFilter(_painterFilter);
            _painterFilter = null;
        }
    }

    /// <summary>Font size in points - exact, via a temporary point size.</summary>
    public Task SetFontSizeAsync(double points)
        => PlainTextMode || !_richReady ? Task.CompletedTask : ScriptAsync("setFontSize(" + points.ToString(CultureInfo.InvariantCulture) + ")");

    public Task SetFontFamilyAsync(string family) => ExecAsync("fontName", family);

    /// <summary>
    /// Line spacing as multiple (CSS line-height); not positive = again the base spacing of the text.
    /// <paramref name="wholeTextWithoutSelection"/>: without a selection the spacing applies to the paragraphs under the
    /// caret (default); the signature window uses true so that the spacing applies to the whole signature.
    /// </summary>
    public Task SetLineHeightAsync(double lineHeight, bool wholeTextWithoutSelection = false)
        => PlainTextMode || !_richReady
            ? Task.CompletedTask
            : ScriptAsync($"setLineHeight({JsonSerializer.Serialize(lineHeight > 0 ? lineHeight.ToString(CultureInfo.InvariantCulture) : string.Empty)},{(wholeTextWithoutSelection ? "true" : "false")})");

    /// <summary>
    /// Spacing above and below the paragraphs in points; negative = again the spacing of the template;
    /// <paramref name="wholeTextWithoutSelection"/>: see <see cref="SetLineHeightAsync"/>.
    /// </summary>
    public Task SetBlockSpacingAsync(double points, bool wholeTextWithoutSelection = false)
    {
        if (PlainTextMode || !_richReady) return Task.CompletedTask;
        var css = points < 0 ? string.Empty : points.ToString(CultureInfo.InvariantCulture) + "pt";
        return ScriptAsync($"setBlockSpacing({JsonSerializer.Serialize(css)},{(wholeTextWithoutSelection ? "true" : "false")})");
    }

    /// <summary>
    /// Normalise spacing inserted from Word/Outlook: paragraphs lose their own spacing,
    /// fixed line spacing and Word remnants are removed.
    /// </summary>
    public Task TidySpacingAsync()
        => PlainTextMode || !_richReady ? Task.CompletedTask : ScriptAsync("tidySpacing()");

    /// <summary>
    /// When pasting HTML (Office) the spacing is normalised: paragraphs become div without their own spacing,
    /// fixed line spacing is removed. For signatures and templates.
    /// </summary>
    public bool TidyPastedSpacing
    {
        get => _tidyPastedSpacing;
        set
        {
            _tidyPastedSpacing = value;
            if (_richReady) _ = ScriptAsync("setPasteTidy(" + (value ? "true" : "false") + ")");
        }
    }

    /// <summary>
    /// Sets the font family and size (CSS values) of the editor element, used for typing without a selection.
    /// </summary>
    public Task SetBaseFontAsync(string family, string size)
        => PlainTextMode || !_richReady ? Task.CompletedTask : ScriptAsync($"setBaseFont({JsonSerializer.Serialize(family)},{JsonSerializer.Serialize(size)})");

    /// <summary>
    /// Base style (CSS) of the editor element: font family, size and line spacing of the mail.
    /// Remembered and applied again once the editor has started.
    /// </summary>
    public Task SetBaseStyleAsync(string css)
    {
        _baseStyle = css ?? string.Empty;
        return !_richReady ? Task.CompletedTask : ScriptAsync("setBaseStyle(" + JsonSerializer.Serialize(_baseStyle) + ")");
    }

    public void FocusEditor()
    {
        if (PlainTextMode || !_richReady)
        {
            _plain.Focus();
            return;
        }
        _web?.Focus();
        _ = ScriptAsync("focusEditor()");
    }

    /// <summary>
    /// Tab into the text (when arriving from the subject): with a greeting the caret goes
    /// below it and below a blank line, unless there is already text there.
    /// </summary>
    public void FocusBelowGreeting()
    {
        if (PlainTextMode || !_richReady)
        {
            _plain.Focus();
            return;
        }
        _web?.Focus();
        _ = ScriptAsync("focusBelowGreeting()");
    }

    public Task CaretToStartAsync()
    {
        if (PlainTextMode || !_richReady)
        {
            _plain.SelectionStart = 0;
            return Task.CompletedTask;
        }
        return ScriptAsync("caretToStart()");
    }

    // ---------------------------------------------------------------------
    // Script communication
    // ---------------------------------------------------------------------

    private async Task<string> ScriptAsync(string script)
    {
        if (_web?.CoreWebView2 == null) return string.Empty;
        try
        {
            return await _web.ExecuteScriptAsync(script);
        }
        catch (Exception)
        {
            // The editor already detached (dispatch/tab change while a call was still running) - the caller keeps running
            return string.Empty;
        }
    }

    /// <summary>Return value of ExecuteScript: a JSON serialisation of the result value ("null" without a value).</summary>
    private static string DecodeScriptString(string raw)
    {
        if (string.IsNullOrEmpty(raw) || raw == "null") return string.Empty;
        try
        {
            return JsonSerializer.Deserialize<string>(raw) ?? string.Empty;
        }
        catch
        {
            return raw;
        }
    }

    private void WebMessageReceived(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
    {
        string raw;
        try
        {
            raw = e.TryGetWebMessageAsString();
        }
        catch
        {
            return;
        }
        Dictionary<string, JsonElement>? map;
        try
        {
            map = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(raw);
        }
        catch
        {
            return;
        }
        if (map == null || !map.TryGetValue("t", out var kind)) return;

        switch (kind.GetString())
        {
            case "state":
                SelectionStateChanged?.Invoke(this, new EditorSelectionState
                {
                    Bold = Flag(map, "bold"),
                    Italic = Flag(map, "italic"),
                    Underline = Flag(map, "underline"),
                    Strikethrough = Flag(map, "strikeThrough"),
                    BulletList = Flag(map, "insertUnorderedList"),
                    NumberList = Flag(map, "insertOrderedList"),
                    AlignLeft = Flag(map, "justifyLeft"),
                    AlignCenter = Flag(map, "justifyCenter"),
                    AlignRight = Flag(map, "justifyRight"),
                    AlignJustify = Flag(map, "justifyFull"),
                    FontName = TextValue(map, "fontName"),
                });
                break;
            case "dirty":
                ContentChanged?.Invoke(this, EventArgs.Empty);
                ScheduleLanguageUpdate();
                break;
            case "send":
                SendRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "link":
                LinkRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "file":
                RaiseFileDropped(map);
                break;
            case "pastefiles":
                FilesPasted?.Invoke(this, EventArgs.Empty);
                break;
            case "pastehtml":
                var html = WithEmbeddedImages(PastedFragment(TextValue(map, "html") ?? string.Empty));
                if (_tidyPastedSpacing) _ = ScriptAsync("insertTidyHtml(" + JsonSerializer.Serialize(html) + ")");
                else _ = InsertHtmlAsync(html);
                break;
            case "quickpart":
                QuickPartRequested?.Invoke(this, new QuickPartRequestEventArgs(TextValue(map, "text") ?? string.Empty));
                break;
            case "painter":
                FormatPainterActive = Flag(map, "on");
                UpdatePainterFilter();
                FormatPainterChanged?.Invoke(this, EventArgs.Empty);
                break;
            case "focusprev":
                BeginInvoke(FocusPreviousControl);
                break;
            case "imageprops":
                BeginInvoke(() => _ = EditSelectedImageAsync());
                break;
        }
    }

    private void FocusPreviousControl()
    {
        // SelectNextControl with forward=false goes to the field BEFORE the editor in the tab order (subject)
        FindForm()?.SelectNextControl(this, forward: false, tabStopOnly: true, nested: true, wrap: true);
    }

    /// <summary>
    /// Context menu of the WebView2 editor: suggested spelling corrections for the word under the mouse,
    /// the own format entries, after that the browser menu entries.
    /// </summary>
    private async void ContextMenuRequested(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuRequestedEventArgs e)
    {
        if (_web?.CoreWebView2 == null) return;
        var environment = _web.CoreWebView2.Environment;
        if (e.ContextMenuTarget.Kind == Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuTargetKind.Image)
        {
            // Images: own entries for the properties, removing the link and deleting; of the browser entries only the copy ones remain
            var custom = new List<Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItem>();
            var properties = environment.CreateContextMenuItem(L.T("Bildeigenschaften (Link, Größe)…"), null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            properties.CustomItemSelected += (_, _) => BeginInvoke(() => _ = EditSelectedImageAsync());
            custom.Add(properties);
            if (e.ContextMenuTarget.HasLinkUri)
            {
                var removeLink = environment.CreateContextMenuItem(L.T("Link entfernen"), null,
                    Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
                removeLink.CustomItemSelected += (_, _) => BeginInvoke(() => _ = RemoveSelectedImageLinkAsync());
                custom.Add(removeLink);
            }
            var remove = environment.CreateContextMenuItem(L.T("Bild löschen"), null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            remove.CustomItemSelected += (_, _) => BeginInvoke(() => _ = DeleteSelectedImageAsync());
            custom.Add(remove);
            var rest = e.MenuItems.Where(i => i.Name is "cut" or "copy" or "copyImage").ToList();
            e.MenuItems.Clear();
            foreach (var item in custom) e.MenuItems.Add(item);
            if (rest.Count > 0)
            {
                e.MenuItems.Add(environment.CreateContextMenuItem(string.Empty, null,
                    Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Separator));
                foreach (var item in rest) e.MenuItems.Add(item);
            }
            return;
        }
        if (!e.ContextMenuTarget.IsEditable) return;
        while (e.MenuItems.Count > 0 && e.MenuItems[0].Name == "spellcheck") e.MenuItems.RemoveAt(0);
        if (e.MenuItems.Count > 0 && e.MenuItems[0].Kind == Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Separator)
            e.MenuItems.RemoveAt(0);

        if (_spellCheck && WindowsSpelling.IsAvailable)
        {
            var deferral = e.GetDeferral();
            try
            {
                var word = DecodeScriptString(await ScriptAsync("ctxWord()"));
                var spelling = SpellingMenuItems(environment, word);
                for (var i = 0; i < spelling.Count; i++) e.MenuItems.Insert(i, spelling[i]);
                AddFormatItems(environment, e, spelling.Count);
            }
            finally
            {
                deferral.Complete();
            }
            return;
        }
        AddFormatItems(environment, e, 0);
    }

    /// <summary>Spelling entries for the word under the mouse: suggestions from Windows, then "Add to dictionary".</summary>
    private List<Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItem> SpellingMenuItems(
        Microsoft.Web.WebView2.Core.CoreWebView2Environment environment, string word)
    {
        var items = new List<Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItem>();
        var issue = WindowsSpelling.Check(word, _docLanguage)
            .FirstOrDefault(i => i.Action != SpellingAction.Delete);
        if (issue.Length == 0) return items;
        var suggestions = issue.Action == SpellingAction.Replace && !string.IsNullOrEmpty(issue.Replacement)
            ? [issue.Replacement]
            : WindowsSpelling.Suggest(issue.Word, 6);
        foreach (var suggestion in suggestions)
        {
            var replacement = word[..issue.Start] + suggestion + word[issue.End..];
            var item = environment.CreateContextMenuItem(suggestion.Replace("&", "&&"), null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            item.CustomItemSelected += (_, _) =>
                BeginInvoke(() => _ = ScriptAsync("replaceCtxWord(" + JsonSerializer.Serialize(replacement) + ")"));
            items.Add(item);
        }
        if (suggestions.Count == 0)
        {
            var none = environment.CreateContextMenuItem(L.T("(Keine Vorschläge)"), null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            none.IsEnabled = false;
            items.Add(none);
        }
        if (issue.Action == SpellingAction.Add)
        {
            var add = environment.CreateContextMenuItem(L.T("Ins Wörterbuch aufnehmen"), null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            add.CustomItemSelected += (_, _) => BeginInvoke(() => WindowsSpelling.AddToDictionary(issue.Word));
            items.Add(add);
        }
        items.Add(environment.CreateContextMenuItem(string.Empty, null,
            Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Separator));
        return items;
    }

    private void AddFormatItems(Microsoft.Web.WebView2.Core.CoreWebView2Environment environment,
        Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuRequestedEventArgs e, int at)
    {
        var copy = environment.CreateContextMenuItem(L.T("Format übertragen"), null,
            Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
        copy.CustomItemSelected += (_, _) => BeginInvoke(() => _ = StartFormatPainterAsync(sticky: false));
        e.MenuItems.Insert(at, copy);
        var inserted = at + 1;
        if (!string.IsNullOrEmpty(DefaultFontMenuText))
        {
            var defaultFont = environment.CreateContextMenuItem(DefaultFontMenuText, null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            defaultFont.CustomItemSelected += (_, _) => BeginInvoke(() => _ = RaiseDefaultFontPickedAsync());
            e.MenuItems.Insert(inserted++, defaultFont);
        }
        if (!string.IsNullOrEmpty(SaveQuickPartMenuText) && e.ContextMenuTarget.HasSelection)
        {
            var saveQuickPart = environment.CreateContextMenuItem(SaveQuickPartMenuText, null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            saveQuickPart.CustomItemSelected += (_, _) => BeginInvoke(() => SaveQuickPartRequested?.Invoke(this, EventArgs.Empty));
            e.MenuItems.Insert(inserted++, saveQuickPart);
        }
        if (!string.IsNullOrEmpty(QuoteSelectionMenuText) && e.ContextMenuTarget.HasSelection)
        {
            var quote = environment.CreateContextMenuItem(QuoteSelectionMenuText, null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            quote.CustomItemSelected += (_, _) => BeginInvoke(() => QuoteSelectionRequested?.Invoke(this, EventArgs.Empty));
            e.MenuItems.Insert(inserted++, quote);
        }
        if (!string.IsNullOrEmpty(CitationSuggestionsMenuText))
        {
            var suggestions = environment.CreateContextMenuItem(CitationSuggestionsMenuText, null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Command);
            suggestions.CustomItemSelected += (_, _) => BeginInvoke(() => CitationSuggestionsRequested?.Invoke(this, EventArgs.Empty));
            e.MenuItems.Insert(inserted++, suggestions);
        }
        if (e.MenuItems.Count > inserted)
            e.MenuItems.Insert(inserted, environment.CreateContextMenuItem(string.Empty, null,
                Microsoft.Web.WebView2.Core.CoreWebView2ContextMenuItemKind.Separator));
    }

    /// <summary>Menu text of the "Set as default font" entry; null = no entry.</summary>
    [DefaultValue(null)] public string? DefaultFontMenuText { get; set; }
    /// <summary>Menu text of the "Save as Quick Part" entry (with a selection).</summary>
    [DefaultValue(null)] public string? SaveQuickPartMenuText { get; set; }
    public event EventHandler? SaveQuickPartRequested;
    /// <summary>Menu text of the "Quote" entry (with a selection).</summary>
    [DefaultValue(null)] public string? QuoteSelectionMenuText { get; set; }
    public event EventHandler? QuoteSelectionRequested;
    /// <summary>Menu text of the "Suggested citations" entry.</summary>
    [DefaultValue(null)] public string? CitationSuggestionsMenuText { get; set; }
    public event EventHandler? CitationSuggestionsRequested;
    public event EventHandler<MailBaseFont>? DefaultFontPicked;

    private async Task RaiseDefaultFontPickedAsync()
    {
        var raw = DecodeScriptString(await ScriptAsync("JSON.stringify(formatAt())"));
        if (raw.Length == 0 || raw == "null") return;
        try
        {
            using var doc = JsonDocument.Parse(raw);
            if (MailBaseFont.FromCss(doc.RootElement) is { } font) DefaultFontPicked?.Invoke(this, font);
        }
        catch (JsonException) { }
    }

    private void RaiseFileDropped(Dictionary<string, JsonElement> map)
    {
        var name = TextValue(map, "name") ?? L.T("Anhang");
        var mime = TextValue(map, "mime") ?? "application/octet-stream";
        var data = TextValue(map, "data");
        if (string.IsNullOrEmpty(data)) return;
        try
        {
            var bytes = Convert.FromBase64String(data);
            FileDropped?.Invoke(this, new EditorFileEventArgs(name, mime, bytes));
        }
        catch (FormatException) { }
    }

    private static bool Flag(Dictionary<string, JsonElement> map, string key)
        => map.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.True;

    private static string? TextValue(Dictionary<string, JsonElement> map, string key)
        => map.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private sealed class PainterReleaseFilter(HtmlBodyEditor editor) : System.Windows.Forms.IMessageFilter
    {
        private const int WM_LBUTTONUP = 0x0202;

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_LBUTTONUP) _ = editor.ScriptAsync("painterPointerUp()");
            return false;
        }
    }

    private void PlainKeyDown(object? sender, KeyEventArgs e)
    {
        // Send keys of the editor (from the settings; default: Ctrl+Enter)
        if (e.KeyData != Keys.None && (e.KeyData == _sendKey || e.KeyData == _sendKeyAlt))
        {
            e.Handled = e.SuppressKeyPress = true;
            SendRequested?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Shift)
        {
            e.Handled = e.SuppressKeyPress = true;
            FocusPreviousControl();
            return;
        }
        if (e.KeyCode == Keys.Z && e.Modifiers == Keys.Control && UndoPlainEmoji())
        {
            e.Handled = e.SuppressKeyPress = true;
            return;
        }
        // F3 (without modifiers): remember the text before the caret, insert quick part afterwards
        if (e.KeyCode == Keys.F3 && e.Modifiers == Keys.None)
        {
            e.Handled = e.SuppressKeyPress = true;
            _quickPartEnd = _plain.SelectionStart + _plain.SelectionLength;
            _quickPartStart = Math.Max(0, _quickPartEnd - 80);
            var before = _plain.Text[_quickPartStart.._quickPartEnd];
            var newLine = before.LastIndexOf('\n');
            if (newLine >= 0) before = before[(newLine + 1)..];
            QuickPartRequested?.Invoke(this, new QuickPartRequestEventArgs(before));
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (_painterFilter != null)
            {
                System.Windows.Forms.Application.RemoveMessageFilter(_painterFilter);
                _painterFilter = null;
            }
            WindowsSpelling.Changed -= SpellingDictionaryChanged;
            _web?.Dispose();
            _web = null;
        }
        base.Dispose(disposing);
    }
}
