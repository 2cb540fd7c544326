/*
 * Provides the compose editor as an Avalonia panel with two children: a WebKit view that runs an
 * embedded contenteditable page, and a TextBox that stands in when WebKit is missing, when loading
 * fails, or when plain-text mode is chosen. Each public operation checks PlainTextMode first and
 * then either works on the TextBox or sends a script call into the page. Calls into the page are
 * dropped, or yield empty strings, until LoadDocumentAsync sets _ready. Settings such as
 * placeholder, base style, spell check, paste tidying, emoji and shortcuts are kept in fields and
 * replayed into every freshly loaded page, which reports back through JSON web messages that
 * OnMessage turns into events.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Der Verfassen-Editor: ein contenteditable-Dokument im WebView. Fehlt WebKit,
/// bleibt der Text in einem einfachen TextBox-Ersatz erhalten.
/// </summary>
public sealed class HtmlEditor : Panel, ITextFindTarget
{
    /// <summary>
    /// Always in Children; UpdateVisibility shows it or the web view, never both.
    /// </summary>
    private readonly TextBox _plain;
    /// <summary>
    /// Null when WebKit support is absent at construction; after a failed load it stays set but is
    /// removed from Children while _ready stays false.
    /// </summary>
    private readonly NativeWebView? _web;
    /// <summary>
    /// Becomes true only after navigation completes in LoadDocumentAsync; while false, ScriptAsync,
    /// CallAsync and RawScriptAsync return at once and PlainTextMode reads true.
    /// </summary>
    private bool _ready;
    /// <summary>
    /// Language last applied by automatic detection; RefreshSpellCheckAsync clears it so the next
    /// detection is applied even if it gives the same language.
    /// </summary>
    private string? _spellLanguage;
    /// <summary>
    /// Generation counter for ScheduleLanguageUpdate: each call bumps it, and a delayed run
    /// proceeds only if no newer call has started since.
    /// </summary>
    private int _languageTick;
    /// <summary>
    /// Completed by NavigationCompleted and replaced before each navigation; continuations run
    /// asynchronously so the awaiting load does not resume inside the web view's event handler.
    /// </summary>
    private TaskCompletionSource<bool> _loaded = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// HTML handed over before the page is ready; InitializeAsync loads it into the document.
    /// </summary>
    private string _pendingHtml = string.Empty;

    public event EventHandler? ContentChanged;
    public event EventHandler<EditorState>? SelectionStateChanged;
    public event EventHandler? SendRequested;
    public event EventHandler? LinkRequested;
    public event EventHandler<EditorFile>? FileDropped;
    public event EventHandler? FilesPasted;
    public event EventHandler<string>? QuickPartRequested;
    public event EventHandler? FormatPainterChanged;
    public event EventHandler? ImagePropertiesRequested;
    public event EventHandler? FocusPreviousRequested;
    public event EventHandler? SaveRequested;
    public event EventHandler? PrintRequested;
    /// <summary>Strg+F (false) und Strg+H (true) im Editorfokus.</summary>
    public event EventHandler<bool>? FindRequested;

    /// <summary>
    /// True only once the page has loaded and plain mode was not requested.
    /// </summary>
    public bool IsRich => _ready && !_plainMode;

    /// <summary>WebKit fehlt.</summary>
    public bool RichUnavailable => _web == null;

    public bool FormatPainterActive { get; private set; }

    /// <summary>Reiner Text ohne Formatierung.</summary>
    private bool _plainMode;
    /// <summary>
    /// The getter reads true while the page is not ready, so every method falls back to the TextBox
    /// until then even if _plainMode is false; the setter only changes the flag and visibility and
    /// does not move text between TextBox and page.
    /// </summary>
    public bool PlainTextMode
    {
        get => _plainMode || !_ready;
        set { _plainMode = value; UpdateVisibility(); }
    }

    /// <summary>
    /// Shows exactly one of the two editors; without a web view only the TextBox visibility
    /// changes.
    /// </summary>
    private void UpdateVisibility()
    {
        bool plain = PlainTextMode;
        _plain.IsVisible = plain;
        if (_web != null) _web.IsVisible = !plain;
    }

    public HtmlEditor()
    {
        _plain = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = false,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(16, 14),
            FontSize = 14,
            IsVisible = false,
            VerticalContentAlignment = VerticalAlignment.Top
        };
        // In rich mode the page reports edits through the "dirty" message instead, so TextBox
        // changes count only while it is the active editor; text assigned by SetHtmlAsync before
        // loading also raises ContentChanged here.
        _plain.TextChanged += (_, _) =>
        {
            if (_plainMode || !_ready) ContentChanged?.Invoke(this, EventArgs.Empty);
        };
        _plain.KeyDown += PlainKeyDown;
        Children.Add(_plain);
        Background = Brushes.White;
        Focusable = true;
        IsTabStop = false;

        // Availability is decided once at construction; without WebKit the TextBox is shown and
        // _web stays null for the editor's lifetime.
        if (WebKitSupport.IsAvailable)
        {
            _web = new NativeWebView { Background = Brushes.White, Focusable = true };
            // Developer tools are disabled and, on the GTK backend, an ephemeral data manager is
            // requested for the view.
            _web.EnvironmentRequested += (_, e) =>
            {
                e.EnableDevTools = false;
                if (e is GtkWebViewEnvironmentRequestedEventArgs gtkEnv)
                    gtkEnv.EphemeralDataManager = true;
            };
            _web.NavigationCompleted += (_, _) => _loaded.TrySetResult(true);
            // Only requests with an empty URI or the about or data scheme go through, so clicking
            // a link can't replace the editor page; links reach the app through the "openlink"
            // message instead.
            _web.NavigationStarted += (_, e) =>
            {
                if (e.Request is { OriginalString.Length: > 0 } uri
                    && uri.Scheme is not ("about" or "data"))
                    e.Cancel = true;
            };
            // New-window requests are marked handled so no second window opens.
            _web.NewWindowRequested += (_, e) => e.Handled = true;
            // WebKitFocus keeps the native WebKit focus in step with Avalonia focus; the string is
            // a reason text passed along with the call.
            _web.GotFocus += (_, _) =>
            {
                WebKitFocus.SetAsync(_web, true, "WebView hat den Fokus");
            };
            // The check is posted at Input priority so the focus manager already knows the new
            // element; native focus is dropped only when focus went to an element other than the
            // web view or this panel.
            _web.LostFocus += (_, _) =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    var now = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement();
                    if (now != null && !ReferenceEquals(now, _web) && !ReferenceEquals(now, this))
                        WebKitFocus.SetAsync(_web, false, "Fokus bei " + now.GetType().Name);
                }, Avalonia.Threading.DispatcherPriority.Input);
            };
            // When the window is activated again while the web view still holds Avalonia focus,
            // native focus is set once more.
            this.AttachedToVisualTree += (_, _) =>
            {
                if (TopLevel.GetTopLevel(this) is Window w)
                    w.Activated += (_, _) =>
                    {
                        if (_web.IsFocused) WebKitFocus.SetAsync(_web, true, "Fenster aktiviert");
                    };
            };
            // Each message is posted to the UI thread before OnMessage handles it, so all editor
            // events are raised there.
            _web.WebMessageReceived += (_, e) => Dispatcher.UIThread.Post(() => OnMessage(e.Body));
            Children.Add(_web);
        }
        else _plain.IsVisible = true;
    }

    /// <summary>
    /// Returns false without WebKit. On any failure, such as a missing resource, the 15-second
    /// timeout or a script error, the web view leaves the panel and the pending HTML appears as
    /// text in the visible TextBox.
    /// </summary>
    public async Task<bool> InitializeAsync()
    {
        if (_web == null) return false;
        try
        {
            await LoadDocumentAsync(_pendingHtml);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("HTML-Editor starten", ex);
            Children.Remove(_web);
            _ready = false;
            _plain.Text = ToText(_pendingHtml);
            _plain.IsVisible = true;
            return false;
        }
    }

    /// <summary>
    /// Backs AllowExternalImages; LoadDocumentAsync reads it on every load to decide the image
    /// policy of the page.
    /// </summary>
    private bool _allowExternalImages;
    public bool AllowExternalImages => _allowExternalImages;

    /// <summary>Remote-Bilder freigeben: das Dokument wird mit gelockerter CSP
    /// neu geladen.</summary>
    public async Task SetAllowExternalImagesAsync(bool allow)
    {
        // An unchanged value does nothing; before the page is ready only the flag is stored and
        // takes effect at the next load.
        if (allow == _allowExternalImages) return;
        _allowExternalImages = allow;
        if (!_ready || _web == null) return;
        // The current content is read first because navigating to a fresh page discards it.
        string html = await CallAsync("getHtml()");
        try
        {
            // On failure the same fallback as in InitializeAsync applies, using the HTML read just
            // before.
            await LoadDocumentAsync(html);
        }
        catch (Exception ex)
        {
            Log.Error("HTML-Editor neu laden", ex);
            Children.Remove(_web);
            _ready = false;
            _plain.Text = ToText(html);
            _plain.IsVisible = true;
        }
    }

    /// <summary>
    /// Order matters: _ready must be true before the script calls below, because ScriptAsync drops
    /// calls while it is false.
    /// </summary>
    private async Task LoadDocumentAsync(string html)
    {
        using var stream = typeof(HtmlEditor).Assembly.GetManifestResourceStream(
            "IxneVio.Editor.html")
            ?? throw new InvalidOperationException("Editor-Dokument fehlt");
        using var reader = new StreamReader(stream);
        string document = await reader.ReadToEndAsync();
        // Takes effect only if the page contains this exact img-src text: "img-src data: cid:
        // blob:" becomes "img-src data: cid: blob: https: http:"; otherwise the page loads
        // unchanged.
        if (_allowExternalImages)
            document = document.Replace(
                "img-src data: cid: blob:", "img-src data: cid: blob: https: http:");
        // Clearing _ready and renewing the completion source before navigating means script calls
        // during the reload are dropped and a completion from an earlier navigation can't release
        // this wait.
        _ready = false;
        _loaded = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _web!.NavigateToString(document);
        // Throws after 15 seconds without NavigationCompleted; both callers catch it and fall back
        // to the TextBox.
        if (await Task.WhenAny(_loaded.Task, Task.Delay(TimeSpan.FromSeconds(15))) != _loaded.Task)
            throw new TimeoutException("Editor nicht geladen");
        _ready = true;
        await ScriptAsync("setHtml(" + Json(html) + ")");
        // A null placeholder sends the localized default text instead.
        await ScriptAsync("setPlaceholder(" + Json(_placeholder ?? L.T("Nachricht schreiben...")) + ")");
        // An empty base style is not sent at all.
        if (_baseStyle.Length > 0)
            await ScriptAsync("setBaseStyle(" + Json(_baseStyle) + ")");
        await ScriptAsync("setSpellcheck(" + (_spellCheck ? "true" : "false") + ")");
        if (_tidyPastedSpacing) await ScriptAsync("setPasteTidy(true)");
        // Records whether spell checking could be set up for the current UI culture; the
        // SpellCheck setter does not update this value.
        SpellCheckAvailable = await SpellChecking.ApplyAsync(_web, _spellCheck, L.Current.Culture);
        await ScriptAsync(AutoEmojiScript());
        await ScriptAsync(ShortcutsScript());
        // Visibility is updated last, so the web view appears only once content and settings are
        // in place.
        UpdateVisibility();
    }

    /// <summary>
    /// Null becomes empty. Before the page is ready the HTML is kept for InitializeAsync and
    /// mirrored as text into the TextBox, so a failed load still shows it; in plain mode both
    /// TextBox and page receive it.
    /// </summary>
    public async Task SetHtmlAsync(string html)
    {
        html ??= string.Empty;
        if (!_ready)
        {
            _pendingHtml = html;
            _plain.Text = ToText(html);
            return;
        }
        if (_plainMode) _plain.Text = ToText(html);
        await ScriptAsync("setHtml(" + Json(html) + ")");
    }

    public async Task<string> GetHtmlAsync()
    {
        // In plain mode the TextBox text is turned into HTML by HtmlUtil.FromText; otherwise the
        // page's getHtml() result is returned through CallAsync.
        if (PlainTextMode) return HtmlUtil.FromText(_plain.Text ?? string.Empty);
        return await CallAsync("getHtml()");
    }

    /// <summary>Entwurf für den Versand: eingefügte Bilder auf die Versandbreite
    /// skalieren; das Dokument im Editor bleibt in voller Größe.</summary>
    public async Task<string> GetMailHtmlAsync(int maxImageWidth = 640)
    {
        if (PlainTextMode) return await GetHtmlAsync();
        // The width goes into the call as a bare integer; plain mode returns the unscaled HTML
        // from GetHtmlAsync.
        return await CallAsync($"getMailHtml({maxImageWidth})");
    }

    public async Task<string> GetPlainTextAsync()
    {
        // Empty string when the page call fails or the page is not ready, as with every CallAsync
        // result.
        if (PlainTextMode) return _plain.Text ?? string.Empty;
        return await CallAsync("getText()");
    }

    public async Task<string> GetSelectionTextAsync()
    {
        if (PlainTextMode) return _plain.SelectedText ?? string.Empty;
        return await CallAsync("selText()");
    }

    public async Task<string> GetSelectionHtmlAsync()
    {
        // The plain selection is HTML-encoded with line breaks turned into <br> by Encode.
        if (PlainTextMode) return Encode(_plain.SelectedText ?? string.Empty);
        return await CallAsync("selHtml()");
    }

    public async Task InsertHtmlAsync(string html)
    {
        // Plain mode inserts the text form of the HTML over the current selection.
        if (PlainTextMode)
        {
            InsertPlain(ToText(html));
            return;
        }
        await ScriptAsync("insertHtml(" + Json(html) + ")");
    }

    /// <summary>
    /// Returns the caret position reported by the page after inserting the quote, or null in plain
    /// mode, where the text plus a newline goes in at the selection.
    /// </summary>
    public async Task<Point?> InsertQuoteAsync(string html, bool atEnd)
    {
        if (PlainTextMode)
        {
            InsertPlain(ToText(html) + Environment.NewLine);
            return null;
        }
        // CallAsync only returns string values, so the page stringifies the insertQuote result
        // itself and ParsePoint reads that JSON text.
        string raw = await CallAsync($"JSON.stringify(insertQuote({Json(html)},{(atEnd ? "true" : "false")}))");
        return ParsePoint(raw, out _);
    }

    public async Task<(string text, Point? caret)> QuoteAtCaretAsync()
    {
        // Plain mode has no quote at caret and returns empty text and a null caret.
        if (PlainTextMode) return (string.Empty, null);
        string raw = await CallAsync("JSON.stringify(quoteAtCaret())");
        Point? caret = ParsePoint(raw, out string text);
        return (text, caret);
    }

    /// <summary>
    /// Expects an object with numeric x and y and an optional string text. "null", empty or
    /// non-object input gives null; a missing x or y throws KeyNotFoundException and a wrong type
    /// InvalidOperationException, both caught. {"x":10,"y":240,"text":"Hi"} gives (10, 240) and
    /// "Hi"; {"text":"Hi"} gives null but text is already "Hi".
    /// </summary>
    private static Point? ParsePoint(string json, out string text)
    {
        text = string.Empty;
        if (string.IsNullOrEmpty(json) || json == "null") return null;
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            if (root.TryGetProperty("text", out var t) && t.ValueKind == JsonValueKind.String)
                text = t.GetString() ?? string.Empty;
            return new Point(root.GetProperty("x").GetDouble(),
                root.GetProperty("y").GetDouble());
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException
            or InvalidOperationException)
        {
            return null;
        }
    }

    private void InsertPlain(string text)
    {
        // Ordering and clamping the endpoints lets a backward or out-of-range selection work
        // without throwing. Example: text "abcdef", selection 4 to 2, insert "X": start 2, end 4,
        // result "abXef", caret 3.
        int start = Math.Min(_plain.SelectionStart, _plain.SelectionEnd);
        int end = Math.Max(_plain.SelectionStart, _plain.SelectionEnd);
        string value = _plain.Text ?? string.Empty;
        start = Math.Clamp(start, 0, value.Length);
        end = Math.Clamp(end, start, value.Length);
        _plain.Text = value[..start] + text + value[end..];
        _plain.CaretIndex = start + text.Length;
    }

    /// <summary>
    /// In rich mode the page locates the signature by its id, so previousHtml is only used in plain
    /// mode.
    /// </summary>
    public async Task ReplaceSignatureAsync(string signatureId, string previousHtml, string html)
    {
        if (PlainTextMode)
        {
            // Im Textfeld gibt es keine Markierung: den zuletzt eingefügten Text
            // suchen und ersetzen, sonst neu anfügen.
            string old = string.IsNullOrWhiteSpace(previousHtml) ? string.Empty
                : ToText(previousHtml).Trim();
            string value = _plain.Text ?? string.Empty;
            // Ordinal LastIndexOf replaces the last occurrence: text "Hi\n--\nA" with old "--\nA"
            // and new "--\nB" becomes "Hi\n--\nB"; without a match the new text goes in at the
            // current selection.
            int at = old.Length > 0 ? value.LastIndexOf(old, StringComparison.Ordinal) : -1;
            string text = ToText(html).Trim();
            if (at >= 0)
                _plain.Text = value[..at] + text + value[(at + old.Length)..];
            else
                InsertPlain(text);
            return;
        }
        await ScriptAsync($"replaceSignature({Json(signatureId)},{Json(html)})");
    }

    public async Task<bool> SetGreetingAsync(string greetingId, string html, bool caretBelow)
    {
        // Returns true only when the page answers exactly "ok"; plain mode always gives false.
        if (PlainTextMode) return false;
        return await CallAsync($"setGreeting({Json(greetingId)},{Json(html)},{(caretBelow ? "true" : "false")})") == "ok";
    }

    /// <summary>
    /// Caret index recorded when F3 is pressed in the TextBox; -1 means no pending quick part.
    /// </summary>
    private int _quickPartEnd = -1;

    /// <summary>
    /// In plain mode it selects the length characters that end at the position recorded by F3 and
    /// replaces them. Example: _quickPartEnd 9 and length 3 select 6 to 9. If the guard fails, the
    /// text goes in at the current selection and nothing is removed; the recorded position is reset
    /// either way.
    /// </summary>
    public async Task ReplaceQuickPartAsync(int length, string html)
    {
        if (PlainTextMode)
        {
            string value = _plain.Text ?? string.Empty;
            if (_quickPartEnd >= 0 && length > 0 && length <= _quickPartEnd
                && _quickPartEnd <= value.Length)
            {
                _plain.SelectionStart = _quickPartEnd - length;
                _plain.SelectionEnd = _quickPartEnd;
            }
            InsertPlain(ToText(html));
            _quickPartEnd = -1;
            return;
        }
        await ScriptAsync($"replaceQuickText({length},{Json(html)})");
    }

    /// <summary>
    /// Rows are clamped to 1..50 and columns to 1..20: 0 rows and 30 columns become
    /// insertTable(1,20).
    /// </summary>
    public Task InsertTableAsync(int rows, int columns)
        => PlainTextMode ? Task.CompletedTask
            : ScriptAsync($"insertTable({Math.Clamp(rows, 1, 50)},{Math.Clamp(columns, 1, 20)})");

    /// <summary>
    /// The page returns JSON for the selected image, or empty when none is selected; missing
    /// properties or wrong types give null.
    /// </summary>
    public async Task<EditorImage?> SelectedImageAsync()
    {
        if (PlainTextMode) return null;
        string raw = await CallAsync("imageInfo()");
        if (raw.Length == 0) return null;
        try
        {
            using var doc = JsonDocument.Parse(raw);
            var root = doc.RootElement;
            return new EditorImage(root.GetProperty("href").GetString() ?? string.Empty,
                root.GetProperty("alt").GetString() ?? string.Empty,
                root.GetProperty("width").GetInt32(),
                root.GetProperty("natural").GetInt32());
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// href and alt go in as JSON string literals and width as a bare integer.
    /// </summary>
    public Task SetImageAsync(string href, string alt, int width)
        => ScriptAsync($"setImage({Json(href)},{Json(alt)},{width})");

    public Task DeleteSelectedImageAsync()
        => PlainTextMode ? Task.CompletedTask : ScriptAsync("deleteImage()");

    private string? _placeholder;
    public string? PlaceholderText
    {
        get => _placeholder;
        // The TextBox is updated directly; the page gets the value only when ready and non-null,
        // and a reload sends the stored value or the localized default.
        set { _placeholder = value; _plain.PlaceholderText = value; if (_ready && value != null) _ = ScriptAsync("setPlaceholder(" + Json(value) + ")"); }
    }

    private bool _spellCheck = true;
    public bool SpellCheck
    {
        get => _spellCheck;
        set
        {
            // Both the page's spellcheck setting and the SpellChecking setup are updated without
            // awaiting them.
            _spellCheck = value;
            if (_ready && _web != null)
            {
                _ = ScriptAsync("setSpellcheck(" + (value ? "true" : "false") + ")");
                _ = SpellChecking.ApplyAsync(_web, value, L.Current.Culture);
            }
        }
    }

    /// <summary>
    /// Runs after every "dirty" message. It waits 1.5 seconds and continues only if no later call
    /// bumped the tick: three edits within that time give ticks 1, 2 and 3, and only the run
    /// holding 3 detects a language, which is applied only when it differs from the last one.
    /// </summary>
    private async void ScheduleLanguageUpdate()
    {
        if (!_spellCheck || !_ready || _web == null || PlainTextMode) return;
        int tick = ++_languageTick;
        try
        {
            await Task.Delay(1500);
            if (tick != _languageTick || !_ready || _web == null) return;
            string? language = SpellChecking.DetectLanguage(await GetPlainTextAsync(), L.Current.Culture);
            if (language == null || language == _spellLanguage) return;
            _spellLanguage = language;
            await SpellChecking.ApplyAsync(_web, true, L.Current.Culture, language);
        }
        catch (Exception ex) when (ex is InvalidOperationException or TimeoutException)
        {
            Log.Info("Sprache für die Rechtschreibung: " + ex.Message);
        }
    }

    /// <summary>
    /// Clearing _spellLanguage makes the next automatic detection apply its result even if it
    /// matches the previous language.
    /// </summary>
    public async Task<bool> RefreshSpellCheckAsync()
    {
        if (_web == null || !_ready) return false;
        _spellLanguage = null;
        SpellCheckAvailable = await SpellChecking.ApplyAsync(_web, _spellCheck, L.Current.Culture);
        return SpellCheckAvailable;
    }

    public bool SpellCheckAvailable { get; private set; }

    private bool _autoEmoji = true;
    public bool AutoEmoji
    {
        get => _autoEmoji;
        // The whole emoji script, including the shortcut table, is resent on every change.
        set { _autoEmoji = value; if (_ready) _ = ScriptAsync(AutoEmojiScript()); }
    }

    /// <summary>
    /// Defaults come from the shortcut catalog; _sendAltChord stays empty until SetShortcuts sets
    /// it.
    /// </summary>
    private KeyChord _sendChord = KeyChord.Parse(ShortcutCatalog.Find("Compose.Send").DefaultChord);
    private KeyChord _sendAltChord;
    private KeyChord _saveChord = KeyChord.Parse(ShortcutCatalog.Find("Compose.Save").DefaultChord);
    private KeyChord _printChord = KeyChord.Parse(ShortcutCatalog.Find("Compose.Print").DefaultChord);

    private KeyChord _findChord = KeyChord.Parse(ShortcutCatalog.Find("Compose.Find").DefaultChord);
    private KeyChord _replaceChord = KeyChord.Parse(ShortcutCatalog.Find("Compose.Replace").DefaultChord);

    /// <summary>
    /// Omitted arguments store empty chords, which replace the catalog defaults for find, replace
    /// and the second send chord; PlainKeyDown never matches a pressed chord against an empty one
    /// because pressed chords are checked for IsEmpty.
    /// </summary>
    public void SetShortcuts(KeyChord send, KeyChord save, KeyChord print,
        KeyChord sendAlt = default, KeyChord find = default, KeyChord replace = default)
    {
        _findChord = find;
        _replaceChord = replace;
        _sendChord = send;
        _sendAltChord = sendAlt;
        _saveChord = save;
        _printChord = print;
        if (_ready) _ = ScriptAsync(ShortcutsScript());
    }

    /// <summary>
    /// Builds a JavaScript object literal; the doubled braces are literal braces in the
    /// interpolated string and each chord is written by ToScript.
    /// </summary>
    private string ShortcutsScript() =>
        $"setShortcuts({{send:{_sendChord.ToScript()}," +
        $"save:{_saveChord.ToScript()},print:{_printChord.ToScript()}," +
        $"sendalt:{_sendAltChord.ToScript()}," +
        $"find:{_findChord.ToScript()},replace:{_replaceChord.ToScript()}}})";

    /// <summary>
    /// The shortcut table is serialized as a JSON array of two-element [key, value] arrays after
    /// the on/off flag.
    /// </summary>
    private string AutoEmojiScript() => $"setAutoEmoji({(_autoEmoji ? "true" : "false")}," +
        JsonSerializer.Serialize(EmojiAutoCorrect.Shortcuts.Select(p => new[] { p.Key, p.Value })) + ")";

    public async Task<(bool selectionOnly, int words, int charactersWithSpaces,
        int characters, int paragraphs)> TextStatisticsAsync()
    {
        string selection = await GetSelectionTextAsync();
        // A selection of only whitespace counts as no selection, and the whole text is measured
        // instead.
        bool selectionOnly = selection.Trim().Length > 0;
        // Non-breaking spaces become plain spaces so they separate words. Example "Hallo
        // Welt\n\nNeu": 3 words, 13 characters with spaces, 12 without, 2 paragraphs.
        string text = (selectionOnly ? selection : await GetPlainTextAsync()).Replace('\u00A0', ' ');
        // A null separator array splits on every whitespace character.
        int words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        // Only CR and LF are removed, so spaces and tabs still count here.
        int charactersWithSpaces = text.Replace("\r", string.Empty).Replace("\n", string.Empty).Length;
        int characters = text.Count(c => !char.IsWhiteSpace(c));
        int paragraphs = text.Split('\n').Count(line => line.Trim().Length > 0);
        return (selectionOnly, words, charactersWithSpaces, characters, paragraphs);
    }

    /// <summary>
    /// In plain mode only undo, redo and selectAll have an effect; other commands are ignored. A
    /// null value is sent as JSON null.
    /// </summary>
    public Task ExecAsync(string command, string? value = null)
    {
        if (PlainTextMode)
        {
            if (command == "undo") _plain.Undo();
            else if (command == "redo") _plain.Redo();
            else if (command == "selectAll") _plain.SelectAll();
            return Task.CompletedTask;
        }
        return ScriptAsync($"exec({Json(command)},{Json(value)})");
    }
    public Task SetFontSizeAsync(double points)
        => PlainTextMode ? Task.CompletedTask
            : ScriptAsync("setFontSize(" + points.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");

    /// <summary>
    /// Goes through ExecAsync, so it is ignored in plain mode.
    /// </summary>
    public Task SetFontFamilyAsync(string family) => ExecAsync("fontName", family);

    public Task SetLineHeightAsync(double lineHeight, bool wholeTextWithoutSelection = false)
        => PlainTextMode ? Task.CompletedTask
            : ScriptAsync($"setLineHeight({Json(lineHeight > 0 ? lineHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty)},{(wholeTextWithoutSelection ? "true" : "false")})");

    public Task SetBlockSpacingAsync(double points, bool wholeTextWithoutSelection = false)
        => PlainTextMode ? Task.CompletedTask
            : ScriptAsync($"setBlockSpacing({Json(points < 0 ? string.Empty : points.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt")},{(wholeTextWithoutSelection ? "true" : "false")})");

    public Task TidySpacingAsync()
        => PlainTextMode ? Task.CompletedTask : ScriptAsync("tidySpacing()");

    /// <summary>
    /// Decides in OnMessage whether pasted HTML goes through insertTidyHtml or InsertHtmlAsync; a
    /// reload resends it only when true.
    /// </summary>
    private bool _tidyPastedSpacing;
    public bool TidyPastedSpacing
    {
        get => _tidyPastedSpacing;
        set { _tidyPastedSpacing = value; if (_ready) _ = ScriptAsync("setPasteTidy(" + (value ? "true" : "false") + ")"); }
    }
    /// <summary>
    /// Kept so LoadDocumentAsync can apply it again to a reloaded page.
    /// </summary>
    private string _baseStyle = string.Empty;
    public Task SetBaseStyleAsync(string css)
    {
        _baseStyle = css ?? string.Empty;
        return _ready ? ScriptAsync("setBaseStyle(" + Json(_baseStyle) + ")")
            : Task.CompletedTask;
    }

    /// <summary>
    /// FormatPainterActive is not set here; it follows the page's "painter" message.
    /// </summary>
    public Task StartFormatPainterAsync(bool sticky) => PlainTextMode ? Task.CompletedTask
        : ScriptAsync("startPainter(" + (sticky ? "true" : "false") + ")");

    public Task StopFormatPainterAsync() => PlainTextMode ? Task.CompletedTask
        : ScriptAsync("stopPainter()");

    public Task FormatPainterPointerUpAsync() => PlainTextMode ? Task.CompletedTask
        : ScriptAsync("painterPointerUp()");

    public Task CaretToStartAsync()
    {
        // Plain mode moves the caret to index 0 directly.
        if (PlainTextMode) { _plain.CaretIndex = 0; return Task.CompletedTask; }
        return ScriptAsync("caretToStart()");
    }

    /// <summary>
    /// Sets Avalonia and native focus, then runs focusEditor() once now and once more after queued
    /// work at Background priority has run.
    /// </summary>
    public void FocusEditor()
    {
        if (PlainTextMode) _plain.Focus();
        else
        {
            if (_web != null)
            {
                _web.Focus();
                WebKitFocus.SetAsync(_web, true, "FocusEditor");
            }
            _ = ScriptAsync("focusEditor()");
            Dispatcher.UIThread.Post(() => _ = ScriptAsync("focusEditor()"),
                Avalonia.Threading.DispatcherPriority.Background);
        }
    }

    public void FocusBelowGreeting()
    {
        // Same two-step focus pattern as FocusEditor, but the page places the caret below the
        // greeting.
        if (PlainTextMode) { _plain.Focus(); return; }
        if (_web != null) { _web.Focus(); WebKitFocus.SetAsync(_web, true, "FocusEditor"); }
        _ = ScriptAsync("focusBelowGreeting()");
        Dispatcher.UIThread.Post(() => _ = ScriptAsync("focusBelowGreeting()"),
            Avalonia.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// In rich mode the web view's command manager handles the clipboard when one is available;
    /// otherwise nothing happens.
    /// </summary>
    public void Cut() { if (PlainTextMode) _plain.Cut(); else _web?.TryGetCommandManager()?.Cut(); }
    public void Copy() { if (PlainTextMode) _plain.Copy(); else _web?.TryGetCommandManager()?.Copy(); }
    public void Paste() { if (PlainTextMode) _plain.Paste(); else _web?.TryGetCommandManager()?.Paste(); }

    public bool CanReplace => true;

    /// <summary>
    /// Find is offered for the TextBox at any time and for the page only once it is loaded.
    /// </summary>
    public bool CanFind => PlainTextMode || (_web != null && _ready);

    /// <summary>
    /// Unlike CallAsync, returns the script result unchanged, for TextSearch to parse; errors are
    /// logged and give an empty string.
    /// </summary>
    private async Task<string> RawScriptAsync(string script)
    {
        if (_web == null || !_ready) return string.Empty;
        try
        {
            return await _web.InvokeScript(script) ?? string.Empty;
        }
        catch (Exception ex)
        {
            Log.Info("Editor-Skript: " + ex.Message);
            return string.Empty;
        }
    }

    public async Task<string> GetSelectedTextAsync()
    {
        if (PlainTextMode) return _plain.SelectedText ?? string.Empty;
        // The rich branch reads the selection through window.getSelection() instead of the page's
        // selText() helper.
        return await CallAsync("String(window.getSelection())");
    }

    public async Task<TextSearchResult> FindAsync(TextSearchQuery query, bool backwards)
    {
        if (query.IsEmpty) return TextSearchResult.None;
        if (PlainTextMode) return FindInPlain(query, backwards);
        // An empty query returns None without touching either editor.
        return TextSearch.ParseResult(await RawScriptAsync(TextSearch.FindCall(query, backwards)));
    }

    public async Task<TextSearchResult> ReplaceAsync(TextSearchQuery query, string replacement)
    {
        if (query.IsEmpty) return TextSearchResult.None;
        if (PlainTextMode)
        {
            // The selection is replaced only if it matches the query, and the next match forward
            // is then selected; on a non-matching selection the call only finds.
            if (TextSearch.IsMatch(_plain.SelectedText ?? string.Empty, query))
                _plain.SelectedText = replacement;
            return FindInPlain(query, false);
        }
        return TextSearch.ParseResult(
            await RawScriptAsync(TextSearch.ReplaceCall(query, replacement)));
    }

    public async Task<int> ReplaceAllAsync(TextSearchQuery query, string replacement)
    {
        if (query.IsEmpty) return 0;
        if (PlainTextMode)
        {
            // The whole text is swapped in through SelectAll and SelectedText with the caret at 0;
            // nothing changes when no match is found, and the count is returned.
            string replaced = TextSearch.ReplaceAll(_plain.Text ?? string.Empty, query, replacement, out int n);
            if (n > 0) { _plain.SelectAll(); _plain.SelectedText = replaced; _plain.CaretIndex = 0; }
            return n;
        }
        return TextSearch.ParseCount(await RawScriptAsync(TextSearch.ReplaceAllCall(query, replacement)));
    }

    public Task ClearFindAsync()
        => PlainTextMode ? Task.CompletedTask
            : RawScriptAsync("if (window.dcFind) window.dcFind.clear(); ''");

    /// <summary>
    /// Passing the current selection start and length lets TextSearch search on from the current
    /// match; on a hit the match is selected with the caret at its end, and on a miss the selection
    /// stays.
    /// </summary>
    private TextSearchResult FindInPlain(TextSearchQuery query, bool backwards)
    {
        int start = Math.Min(_plain.SelectionStart, _plain.SelectionEnd);
        int length = Math.Abs(_plain.SelectionEnd - _plain.SelectionStart);
        TextSearchResult result = TextSearch.Find(
            _plain.Text ?? string.Empty, query, start, length, backwards, out int matchStart, out int matchLen);
        if (result.Found)
        {
            _plain.SelectionStart = matchStart;
            _plain.SelectionEnd = matchStart + matchLen;
            _plain.CaretIndex = matchStart + matchLen;
        }
        return result;
    }

    public bool Print()
    {
        // Returns false in plain mode or without WebKit; otherwise opens the web view's print
        // dialog.
        if (PlainTextMode || _web == null) return false;
        _web.ShowPrintUI();
        return true;
    }

    /// <summary>
    /// Produces a JSON string literal, which the script calls embed as a JavaScript string; null
    /// becomes null.
    /// </summary>
    private static string Json(string value) => JsonSerializer.Serialize(value);

    /// <summary>
    /// Errors are logged and never thrown, and the call is skipped while the page is not ready.
    /// </summary>
    private async Task ScriptAsync(string script)
    {
        if (_web == null || !_ready) return;
        try
        {
            await _web.InvokeScript(script);
        }
        catch (Exception ex)
        {
            Log.Info("Editor-Skript: " + ex.Message);
        }
    }

    /// <summary>
    /// Wraps the expression as {v: expression} and stringifies it in the page, so any result comes
    /// back as JSON. A result starting with a quote is first decoded once as a JSON string; only a
    /// string v is returned, numbers, objects and null give empty. Example: getHtml() giving
    /// "&lt;p&gt;a&lt;/p&gt;" arrives as {"v":"&lt;p&gt;a&lt;/p&gt;"} and returns
    /// "&lt;p&gt;a&lt;/p&gt;".
    /// </summary>
    private async Task<string> CallAsync(string expression)
    {
        if (_web == null || !_ready) return string.Empty;
        string raw;
        try
        {
            raw = await _web.InvokeScript("JSON.stringify({v:" + expression + "})");
        }
        catch (Exception ex)
        {
            Log.Info("Editor-Skript: " + ex.Message); return string.Empty;
        }
        if (string.IsNullOrEmpty(raw) || raw == "null") return string.Empty;
        try
        {
            if (raw.StartsWith('"')) raw = JsonSerializer.Deserialize<string>(raw) ?? string.Empty;
            using var doc = JsonDocument.Parse(raw);
            return doc.RootElement.TryGetProperty("v", out var v)
                && v.ValueKind == JsonValueKind.String ? v.GetString() ?? string.Empty : string.Empty;
        }
        catch (JsonException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The body is a JSON object whose "t" names the message, possibly wrapped once as a JSON
    /// string. Flag is true only for a JSON true value, Text is empty for missing or non-string
    /// values, and unknown message types are ignored.
    /// </summary>
    private void OnMessage(string body)
    {
        if (string.IsNullOrEmpty(body)) return;
        Dictionary<string, JsonElement>? map;
        bool Flag(string key) => map!.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.True;
        string Text(string key) => map!.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String
            ? e.GetString() ?? string.Empty : string.Empty;
        try
        {
            if (body.StartsWith('"')) body = JsonSerializer.Deserialize<string>(body) ?? string.Empty;
            map = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(body);
        }
        catch (JsonException)
        {
            return;
        }
        if (map == null || !map.TryGetValue("t", out var t)) return;
        switch (t.GetString())
        {
            case "state":
                // FontName keeps the first family of a CSS list without quotes: '"My Font", serif'
                // gives "My Font".
                SelectionStateChanged?.Invoke(this, new EditorState
                {
                    Bold = Flag("bold"),
                    Italic = Flag("italic"),
                    Underline = Flag("underline"),
                    Strikethrough = Flag("strikeThrough"),
                    BulletList = Flag("insertUnorderedList"),
                    NumberList = Flag("insertOrderedList"),
                    AlignLeft = Flag("justifyLeft"),
                    AlignCenter = Flag("justifyCenter"),
                    AlignRight = Flag("justifyRight"),
                    AlignJustify = Flag("justifyFull"),
                    FontName = Text("fontName").Split(',')[0].Trim().Trim('"', '\'')
                });
                break;
            case "dirty":
                ContentChanged?.Invoke(this, EventArgs.Empty);
                // Each edit also restarts the delayed language detection.
                ScheduleLanguageUpdate();
                break;
            case "send":
                SendRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "link":
                LinkRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "save":
                SaveRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "print":
                PrintRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "find":
                FindRequested?.Invoke(this, false);
                break;
            case "replace":
                FindRequested?.Invoke(this, true);
                break;
            case "file":
                // The MIME type defaults to application/octet-stream; data that is not valid
                // Base64 drops the file without raising FileDropped.
                try
                {
                    FileDropped?.Invoke(this, new EditorFile(
                        Text("name"),
                        Text("mime").Length > 0 ? Text("mime") : "application/octet-stream",
                        Convert.FromBase64String(Text("data"))));
                }
                catch (FormatException)
                {
                }
                break;
            case "pastefiles":
                FilesPasted?.Invoke(this, EventArgs.Empty);
                break;
            case "pastehtml":
            {
                // The pasted fragment is extracted and local files are embedded before insertion,
                // either tidied by the page or as is.
                string html = InlineImages.EmbedLocalFiles(InlineImages.PastedFragment(Text("html")));
                if (!_tidyPastedSpacing) InsertHtmlAsync(html);
                else _ = ScriptAsync("insertTidyHtml(" + Json(html) + ")");
                break;
            }
            case "quickpart":
                QuickPartRequested?.Invoke(this, Text("text"));
                break;
            case "painter":
                // Mirrors the page's painter state so FormatPainterChanged handlers can read it.
                FormatPainterActive = Flag("on");
                FormatPainterChanged?.Invoke(this, EventArgs.Empty);
                break;
            case "focus":
                if (_web != null)
                {
                    // When the web view already has Avalonia focus, focus moves to the panel first
                    // so that _web.Focus() actually moves it back and GotFocus runs.
                    if (_web.IsFocused)
                        base.Focus();
                    _web.Focus();
                    WebKitFocus.SetAsync(_web, true, "Klick in den Text");
                }
                break;
            case "focusprev":
                FocusPreviousRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "imageprops":
                ImagePropertiesRequested?.Invoke(this, EventArgs.Empty);
                break;
            case "openlink":
                // A link opens only with a non-empty href and a Window as owner.
                if (Text("href").Length > 0)
                    if (TopLevel.GetTopLevel(this) is Window owner)
                        _ = ExternalLinks.OpenAsync(owner, Text("href"));
                break;
        }
    }

    /// <summary>
    /// Mirrors some page shortcuts for the TextBox: the send chords, Command+K for links, F3 for
    /// quick parts and Shift+Tab to focus the previous control.
    /// </summary>
    private void PlainKeyDown(object? sender, KeyEventArgs e)
    {
        bool command = e.KeyModifiers.HasFlag(PlatformKeys.Command);
        var chord = KeyChords.From(e);
        if (!chord.IsEmpty && (chord == _sendChord || chord == _sendAltChord))
        {
            e.Handled = true;
            SendRequested?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (command && e.Key == Key.K)
        {
            e.Handled = true;
            LinkRequested?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (e.Key == Key.F3 && e.KeyModifiers == KeyModifiers.None)
        {
            e.Handled = true;
            int caret = _plain.CaretIndex;
            string value = _plain.Text ?? string.Empty;
            // F3 records the caret and sends at most 80 characters before it, cut after the last
            // newline. Example: "Hallo\nmfg" with caret 9 gives _quickPartEnd 9 and the text
            // "mfg", which ReplaceQuickPartAsync(3, …) later replaces.
            _quickPartEnd = Math.Clamp(caret, 0, value.Length);
            int before = Math.Max(0, _quickPartEnd - 80);
            string line = value[before.._quickPartEnd];
            int newline = line.LastIndexOf('\n');
            QuickPartRequested?.Invoke(this, newline >= 0 ? line[(newline + 1)..] : line);
            return;
        }
        if (e.Key == Key.Tab && e.KeyModifiers == KeyModifiers.Shift)
        {
            e.Handled = true;
            FocusPreviousRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// CRLF is replaced before LF so each CRLF gives one &lt;br&gt;: "a&lt;b\r\nc" becomes
    /// "a&amp;lt;b&lt;br&gt;c".
    /// </summary>
    public static string Encode(string text)
        => System.Net.WebUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>");

    /// <summary>
    /// The editor's HTML as its text box shows it. HTML without a tag is HTML still, so its entities are decoded as the
    /// web document shows them: "betr&amp;#228;gt" becomes "beträgt", and GetHtmlAsync gives back "betr&amp;#228;gt".
    /// </summary>
    private static string ToText(string html) => IxneVio.Services.MailPlainText.IsHtml(html) ? HtmlUtil.ToText(html)
        : System.Net.WebUtility.HtmlDecode(HtmlUtil.ToText(html));
}
