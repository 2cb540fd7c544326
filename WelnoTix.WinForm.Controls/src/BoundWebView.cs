/*
 * Holds an HTML string in a WebView2 control, shows it once the browser core is ready, and mirrors
 * it into a previewer control on the same form that is found by its name. Initialization starts
 * when the window handle is created. It uses one process-wide environment with its own user data
 * folder unless CreationProperties are set. Until initialization finishes, Html and zoom changes
 * are only stored; OnWebViewInitialized applies them afterwards. Content can come from direct
 * assignment, a plain HTTP download, or a navigation whose rendered DOM is read back. It can also
 * come from a custom context menu that offers a modal edit dialog, an external program editing a
 * temporary file, and a copy to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.ObjectExtensions;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace WelnoTix.WinForm.Controls
{
    public class BoundWebView : WebView2
    {
        /// <summary>
        /// Set only after EnsureCoreWebView2Async has succeeded. The Html setter, Zoom and the
        /// refresh tick check it before touching the page, so that before initialization values are
        /// only stored.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Reused only within one ShowEditor call, because that method disposes it and sets it to
        /// null afterwards.
        /// </summary>
        private frmHTMLEdit frmEdit;
        /// <summary>
        /// Exists only while an external edit is running and RefreshInterval is above zero.
        /// StopRefreshTimer disposes it and sets it to null.
        /// </summary>
        private Timer _externalEditorRefreshTimer;
        /// <summary>
        /// Path of the most recently started external edit. The refresh timer polls this file, and
        /// the exit handler of that same edit clears the path.
        /// </summary>
        private string _currentTempFilePath;
        /// <summary>
        /// Static, so every BoundWebView in the process shares one environment task. It is created
        /// lazily on first use.
        /// </summary>
        private static Task<CoreWebView2Environment> _sharedEnvironment;

        //  context menu parameter
        #region ContextMenu Parameter
        /// <summary>Callback nach HTML-Änderung durch Benutzer</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Action OnSave { get; set; }
         /// <summary>
         /// Maps the current Html to the text sent to the previewer. It is called on every
         /// previewer update.
         /// </summary>
         [Browsable(false)]
         [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
         [Description("Funktion zur Generierung des Preview-HTML. Wenn null, wird das Html des BoundWebView verwendet.")]
         public Func<string, string> GenerateHtml { get; set; }

        #endregion
        #region Design-Parameter
        /// <summary>
        /// Backing field. CaptureRenderedHtmlAsync and the refresh tick write it directly to skip
        /// the setter's side effects.
        /// </summary>
        private string html { get; set; } = "";
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Html
        {
            get => html;
            // Null is stored as an empty string. Before initialization the value is only kept, and
            // OnWebViewInitialized navigates to it later.
            set
            {
                html = value ?? string.Empty;
                if (_isInitialized && CoreWebView2 != null)
                {
                    try
                    {
                        NavigateToString(html);
                        UpdatePreviewer();
                    }
                    catch (Exception ex)
                    {
                        // Navigation errors are shown to the user instead of being thrown to
                        // whoever set the property.
                        MessageBox.Show("NavigateToString failed: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Kept separately so that a zoom requested before initialization can be applied
        /// afterwards. The default 1.0 means 100 %.
        /// </summary>
        private double _zoomFactor = 1.0;

        [Browsable(true)]
        [Category("Data Binding")]
        [Description("Name des Objekts (Feld/Property des Formulars), an das gebunden wird")]
        [TypeConverter(typeof(ObjectNameConverter))]
        public string ObjectName { get; set; } = "";

        [Browsable(true)]
        [Category("Data Binding")]
        [Description("Name der Property innerhalb des Objekts")]
        [TypeConverter(typeof(PropertyNameConverter))]
        public string PropertyName { get; set; } = "";

        /// <summary>
        /// Program path started with the temp file path as its only, quoted argument. When it is
        /// empty, the context menu leaves out the external editor entry.
        /// </summary>
        [Browsable(true)]
        [Category("Editor")]
        public string ExternalEditor { get; set; } = "";

        /// <summary>
        /// Read once, at the end of initialization, to decide whether the custom context menu
        /// handler is attached. Changing it later has no effect.
        /// </summary>
        [Browsable(true)]
        [Category("Editor")]
        public bool EditOnDoubleClick { get; set; } = true;

        /// <summary>
        /// Matched against Control.Name anywhere below the parent form. The first match found
        /// depth-first is used.
        /// </summary>
        [Browsable(true)]
        [Category("Preview")]
        [Description("Name des WebView2-Controls im Parent, das als Vorschau dient")]
        public string MyPreviewer { get; set; } = "";

        /// <summary>
        /// Value in seconds. For example, 5 gives a 5000 ms timer. Zero or less turns off polling
        /// of the external editor's file.
        /// </summary>
        [Browsable(true)]
        [Category("Editor")]
        [Description("Intervall in Sekunden für die Aktualisierung während der externe Editor geöffnet ist")]
        public int RefreshInterval { get; set; } = 5;

        #endregion
        public BoundWebView()
        {
            InitializeComponent();
            // Initialization waits for HandleCreated because WebView2 needs a window handle.
            HandleCreated += BoundWebView_HandleCreated;
        }

        private void OnInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                _isInitialized = true;
                OnWebViewInitialized();
            }
        }

        /// <summary>
        /// Runs once the core exists. It applies the stored zoom first and then the HTML that was
        /// set before initialization. Overrides can extend this step.
        /// </summary>
        protected virtual void OnWebViewInitialized()
        {
            // gespeicherten Zoom anwenden
            try
            {
                // A failure to set the zoom is ignored, so the stored HTML is still shown.
                ZoomFactor = _zoomFactor;
            }
            catch (Exception)
            {
                // ignore
            }

            // With empty HTML the control keeps its default blank page.
            if (!string.IsNullOrEmpty(html))
            {
                try
                {
                    NavigateToString(html);
                    UpdatePreviewer();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Initial NavigateToString failed: " + ex.Message);
                }
            }
        }

        #region Methods
        /// <summary>  
        /// Setzt das HTML sicher aus einem Hintergrund-Thread heraus,
        /// indem es den UI-Thread des Ziel-Form mittels Invoke/BeginInvoke verwendet.
        /// Batch-sicher fuer viele schnelle Aufrufe.
        /// </summary>
        public void SetHtmlSafe(string value)
        {
            // When called from another thread it queues the call and returns at once, before Html
            // changes. Queued calls run in order, so the last value wins.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetHtmlSafe), value);
                return;
            }
            Html = value;
        }

        /// <summary>
        /// Setzt den Seiten-Zoom in Prozent (100 = 100 %, 120 = 120 %, ...).
        /// Wird sicher vom UI-Thread ausgeführt. Vor der WebView2-Initialisierung
        /// wird der Wert gespeichert und nach dem Start angewendet.
        /// </summary>
        public void Zoom(int percent)
        {
            // Begrenzen auf einen vernünftigen Bereich
            percent = Math.Max(25, Math.Min(500, percent));
            // The value is clamped and stored before the thread check, so even the queued call
            // sees the same value. For example, Zoom(600) becomes 500 and gives a factor of 5.0;
            // Zoom(10) becomes 25 and gives 0.25.
            _zoomFactor = percent / 100.0;

            if (InvokeRequired)
            {
                BeginInvoke(new Action<int>(Zoom), percent);
                return;
            }

            // Before initialization only _zoomFactor changes, and OnWebViewInitialized applies it
            // later.
            if (_isInitialized && CoreWebView2 != null)
            {
                try
                {
                    ZoomFactor = _zoomFactor;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Zoom({percent}) fehlgeschlagen: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Aktueller Zoom in Prozent (z. B. 120 für 120 %).
        /// </summary>
        [Browsable(false)]
        public int ZoomPercent => (int)Math.Round(_zoomFactor * 100.0);

        /// <summary>
        /// Öffnet eine URL im WebView2 (asynchron, thread-sicher).
        /// Beispiel: await boundWebView1.OpenUrlAsync("https://www.google.com");
        /// </summary>
        public async Task OpenUrlAsync(string url)
        {
            // A blank URL is ignored without a message.
            if (string.IsNullOrWhiteSpace(url)) return;

            if (InvokeRequired)
            {
                // Off the UI thread it queues itself again and returns. The returned task
                // completes without waiting for the navigation.
                BeginInvoke(new Action<string>(u => OpenUrlAsync(u)), url);
                return;
            }

            try
            {
                // Stelle sicher, dass CoreWebView2 vorhanden ist
                await EnsureCoreWebView2Async();
                // Navigate is called only after EnsureCoreWebView2Async, so CoreWebView2 is not
                // null here.
                CoreWebView2.Navigate(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"OpenUrl('{url}') fehlgeschlagen: {ex.Message}");
            }
        }

        /// <summary>Fire-and-forget Variante von OpenUrlAsync</summary>
        public void OpenUrl(string url)
        {
            // Errors do not escape, because OpenUrlAsync catches them and shows a message box.
            _ = OpenUrlAsync(url);
        }

        /// <summary>
        /// Navigiert zu einer URL und wartet auf NavigationCompleted,
        /// dann liest den gerenderten DOM via document.documentElement.outerHTML und
        /// setzt das Ergebnis als Html-Property (private html).
        /// Thread-sicher und Timeout/Fehlerbehandlung enthalten.
        /// </summary>
        public async Task<bool> OpenUrlAndWaitAsync(string url, int timeoutMs = 30000)
        {
            // Unlike OpenUrlAsync this method does not switch to the UI thread itself. A blank URL
            // returns false without navigating.
            if (string.IsNullOrWhiteSpace(url)) return false;

            // Sicherstellen, dass CoreWebView2 initialisiert ist
            await EnsureCoreWebView2Async();

            // RunContinuationsAsynchronously keeps the code after the await from running inline
            // inside the NavigationCompleted event.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The handler removes itself on the first NavigationCompleted, so only the navigation
            // started here is awaited. TrySetResult tolerates a late second call.
            void Handler(object s, CoreWebView2NavigationCompletedEventArgs e)
            {
                CoreWebView2.NavigationCompleted -= Handler;
                // Setze Ergebnis; e.IsSuccess indicates HTTP navigation success
                tcs.TrySetResult(e.IsSuccess);
            }

            // Subscribing before Navigate keeps a fast completion from being missed.
            CoreWebView2.NavigationCompleted += Handler;
            try
            {
                CoreWebView2.Navigate(url);

                // Warte auf Abschluss oder Timeout
                var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs));
                // On timeout the method returns false and leaves Html unchanged. The navigation
                // itself is not cancelled.
                if (completed != tcs.Task)
                {
                    // Timeout: abbestellen
                    CoreWebView2.NavigationCompleted -= Handler;
                    return false;
                }

                var success = await tcs.Task;
                // Only a successful navigation replaces the stored HTML with the rendered DOM. A
                // failed one returns false and keeps the previous value.
                if (success)
                {
                    await CaptureRenderedHtmlAsync();
                }
                return success;
            }
            catch
            {
                // The handler is removed before the exception is rethrown to the caller. Unlike
                // the other navigation methods, no message box is shown here.
                CoreWebView2.NavigationCompleted -= Handler;
                throw;
            }
        }

        /// <summary>
        /// Writes the field, not Html, so the view is not navigated again to a string copy of the
        /// page it has just loaded. Only the previewer is updated.
        /// </summary>
        private async Task CaptureRenderedHtmlAsync()
        {
            if (CoreWebView2 == null) return;

            try
            {
                // ExecuteScriptAsync liefert immer einen JSON-String
                var json = await CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                // An empty result or the literal null means the script produced no value, and the
                // stored HTML is kept.
                if (string.IsNullOrEmpty(json) || json == "null") return;

                // The script result arrives as a JSON string literal. For example, "\"<html>…\""
                // decodes to <html>…
                var unquoted = JsonSerializer.Deserialize<string>(json);
                html = unquoted ?? string.Empty;
                UpdatePreviewer();
            }
            catch (Exception)
            {
                // Navigation completed .. no page
            }
        }

        /// <summary>
        /// One HttpClient is shared by all instances for every download.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Downloads the server's raw HTML without running any scripts, unlike OpenUrlAndWaitAsync.
        /// It can add a base tag so that relative links resolve against the URL, then hands the
        /// text to SetHtmlSafe, because the code after the await may run off the UI thread.
        /// </summary>
        public async Task LoadHtmlFromUrlAsync(string url, bool injectBaseTag = true)
        {
            if (string.IsNullOrWhiteSpace(url)) return;

            try
            {
                using var response = await _httpClient.GetAsync(url);
                // A status outside the success range throws, which leads to the error message
                // below.
                response.EnsureSuccessStatusCode();

                string content = await response.Content.ReadAsStringAsync();

                if (injectBaseTag)
                {
                    content = InjectBaseHref(content, url);
                }

                SetHtmlSafe(content);
            }
            catch (Exception ex)
            {
                // The error is reported only while a handle exists, because BeginInvoke needs one.
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(() =>
                        MessageBox.Show($"LoadHtmlFromUrl('{url}') fehlgeschlagen: {ex.Message}")));
                }
            }
        }

        // nicht blockierende Variante
        public void LoadHtmlFromUrl(string url)
        {
            // Fire-and-forget; it uses the default of injecting a base tag.
            _ = LoadHtmlFromUrlAsync(url);
        }
        /// <summary>
        /// Inserts a base tag right after the first head tag, or at the very start when none
        /// matches. For example, "&lt;head lang=\"x\"&gt;&lt;title&gt;" becomes "&lt;head
        /// lang=\"x\"&gt;&lt;base href=\"URL\"&gt;&lt;title&gt;". Any occurrence of "&lt;base", in
        /// any case, leaves the text unchanged.
        /// </summary>
        private static string InjectBaseHref(string html, string url)
        {
            if (string.IsNullOrEmpty(html)) return html;

            if (html.IndexOf("<base", StringComparison.OrdinalIgnoreCase) >= 0)
                return html; // schon vorhanden

            var baseTag = $"<base href=\"{url}\">";

            var match = Regex.Match(html, @"<head[^>]*>", RegexOptions.IgnoreCase);
            if (!match.Success)
                return baseTag + html;

            return html.Insert(match.Index + match.Length, baseTag);
        }
        /// <summary>
        /// Looks the previewer up again on every call, so controls added or renamed later are
        /// found. Any error is swallowed, so Html and navigation never fail because of the
        /// previewer.
        /// </summary>
        private void UpdatePreviewer()
        {
            if (string.IsNullOrEmpty(MyPreviewer))
                return;

            try
            {
                var parentForm = FindForm();
                if (parentForm == null)
                    return;

                var previewer = FindControlRecursive(parentForm, MyPreviewer);
                if (previewer == null)
                    return;

                string htmlForPreview;
                // GenerateHtml receives the current Html and can reshape it for the preview.
                if (GenerateHtml != null)
                    htmlForPreview = GenerateHtml(Html);
                else
                    htmlForPreview = Html;

                // A WebView2 previewer is skipped until its own CoreWebView2 exists. It is not
                // refreshed until the next update.
                if (previewer is WebView2 webView)
                {
                    if (webView.CoreWebView2 != null)
                        webView.NavigateToString(htmlForPreview ?? string.Empty);
                }
                else if (previewer is BoundWebView boundWebView)
                {
                    boundWebView.Html = htmlForPreview;
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        #endregion

        /// <summary>
        /// Depth-first search that includes the starting control itself. It returns the first
        /// control whose Name matches, or null if none does.
        /// </summary>
        private Control FindControlRecursive(Control parent, string name)
        {
            if (parent.Name == name)
                return parent;

            foreach (Control child in parent.Controls)
            {
                var found = FindControlRecursive(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Creates the shared environment on first call and returns the same task afterwards. The
        /// folder name includes the process ID, so separate processes use separate folders.
        /// </summary>
        private static Task<CoreWebView2Environment> GetSharedEnvironment()
        {
            if (_sharedEnvironment == null)
            {
                string tempDir = Path.Combine(Path.GetTempPath(), "MyAppWebView2_Debug_" +
                    Environment.ProcessId.ToString());

                // ALTEN Ordner loeschen falls vorhanden  
                try
                {
                    // A leftover folder from earlier is removed first. If another process or a
                    // lock blocks the removal, the existing folder is used as it is.
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, true);
                }
                catch { } // LOCK abfangen

                // The first argument is null, so CreateAsync chooses the browser runtime itself
                // and only the user data folder is given.
                _sharedEnvironment = CoreWebView2Environment.CreateAsync(null, tempDir);
            }
            return _sharedEnvironment;
        }

        /// <summary>
        /// Blocks a second initialization while one is running, for example when HandleCreated
        /// fires again after the handle is recreated.
        /// </summary>
        private bool _initStarted;
        /// <summary>
        /// Counts silent retries over the whole life of the control. The retry branch allows at
        /// most three.
        /// </summary>
        private int _initRetries;

        /// <summary>
        /// An async void event handler, so every exception has to be caught in the catch blocks
        /// below.
        /// </summary>
        private async void BoundWebView_HandleCreated(object sender, EventArgs e)
        {
            if (DesignMode || _initStarted || _isInitialized)
                return;

            _initStarted = true;
            try
            {
                // Without CreationProperties the shared environment is used. Otherwise
                // EnsureCoreWebView2Async builds one from CreationProperties.
                if (CreationProperties == null)
                {
                    var env = await GetSharedEnvironment();
                    await EnsureCoreWebView2Async(env);
                }
                else
                {
                    await EnsureCoreWebView2Async();
                }

                // Marks the control initialized here, then lets OnWebViewInitialized apply the
                // stored state.
                _isInitialized = true;
                OnWebViewInitialized();

                // The context menu handler is attached only once, here.
                if (EditOnDoubleClick)
                    CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;
            }
            catch (Exception ex) when (ex.HResult == unchecked((int)0x80004004) || IsDisposed || Disposing)
            {
                // Abbruch, Form schließt → leise retry
                _initStarted = false;
                // Posts a retry only while the control is alive and has a handle. For example, a
                // fourth matching failure ends silently with the control left uninitialized.
                if (!IsDisposed && !Disposing && IsHandleCreated && ++_initRetries <= 3)
                {
                    BeginInvoke(new Action(() =>
                        BoundWebView_HandleCreated(this, EventArgs.Empty)));
                }
            }
            catch (Exception ex)
            {
                // The flag is reset so that a later HandleCreated can try again. The error and its
                // stack trace are shown to the user.
                _initStarted = false;
                MessageBox.Show("WebView2 Init failed: " + ex.Message + "\n\nStack: " + ex.StackTrace);
            }
        }

        #region Callbacks
        /// <summary>
        /// Replaces the whole default menu with its own entries. The deferral is taken and
        /// completed within this call.
        /// </summary>
        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            // The deferral holds the menu open until deferral.Complete at the end of this method.
            var deferral = e.GetDeferral(); // synchron

            e.MenuItems.Clear();

            var itemEdit = CoreWebView2.Environment.CreateContextMenuItem(
                "HTML bearbeiten", null, CoreWebView2ContextMenuItemKind.Command);

            var itemExternal = CoreWebView2.Environment.CreateContextMenuItem(
                "externer Editor", null, CoreWebView2ContextMenuItemKind.Command);

            var itemHtml = CoreWebView2.Environment.CreateContextMenuItem(
                "in Zwischenablage", null, CoreWebView2ContextMenuItemKind.Command);

            // der Klick auf ein Event **muss** auf dem UI-Thread laufen, daher BeginInvoke
            itemEdit.CustomItemSelected += (object s, object args) =>
            {
                // BeginInvoke needs a window handle, so a click after the handle is gone does
                // nothing.
                if (IsHandleCreated)
                    BeginInvoke(new Action(ShowEditor));
            };

            itemExternal.CustomItemSelected += (object s, object args) =>
            {
                if(IsHandleCreated)
                    BeginInvoke(new Action(ShowExternalEditor));
            };

            itemHtml.CustomItemSelected += (object s, object args) =>
            {
                if(IsHandleCreated)
                    BeginInvoke(new Action(() => 
                    {
                        try
                        {
                            // Copies the beautified stored HTML, not the DOM the page has
                            // rendered.
                            Clipboard.SetText(html.BeautifyHtml() ?? "");
                        }
                        catch(Exception ex)
                        {
                            MessageBox.Show("Fehler beim Kopieren in die Zwischenablage: " + ex.Message);
                        }
                    }));
            };

            e.MenuItems.Add(itemEdit);
            // The external editor entry appears only when a program is configured.
            if(ExternalEditor != "")
                e.MenuItems.Add(itemExternal);
            e.MenuItems.Add(itemHtml);

            deferral.Complete();
        }

        /// <summary>
        /// Writes the beautified HTML to a temp file, starts the refresh timer, and launches the
        /// editor. When the editor exits, it compares the file with the text originally written and
        /// asks whether to keep the changes.
        /// </summary>
        private void ShowExternalEditor()
        {
            string beautiful;

            try
            {
                // 1. Temporäre Datei erstellen
                _currentTempFilePath = Path.GetTempFileName();
                // GetTempFileName creates an empty .tmp file, which is then moved to the .html
                // name. If the move fails, the catch below reports it.
                var htmlFilePath = Path.ChangeExtension(_currentTempFilePath, ".html");

                // GetTempFileName erstellt eine .tmp-Datei - umbenennen
                if (File.Exists(_currentTempFilePath))
                {
                    File.Move(_currentTempFilePath, htmlFilePath);
                    _currentTempFilePath = htmlFilePath;
                }

                // 2. HTML beautifizieren und in Datei schreiben (UTF-8 mit BOM, damit Umlaute erhalten bleiben)
                beautiful = html.BeautifyHtml();
                File.WriteAllText(_currentTempFilePath, beautiful, Encoding.UTF8);
                // Captured in a local so the exit handler works on this edit's file even after
                // _currentTempFilePath has moved on to a newer edit.
                var tempFilePath = _currentTempFilePath;

                // 3. Periodische Aktualisierung starten (falls konfiguriert)
                StartRefreshTimer();

                // 4. Externen Editor starten
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = ExternalEditor,
                        Arguments = $"\"{_currentTempFilePath}\"",
                    },
                    EnableRaisingEvents = true
                };

                // 5. Event-Handler für Prozess-Ende
                process.Exited += (s, e) =>
                {
                    // Timer stoppen
                    StopRefreshTimer();

                    // 5. Datei einlesen
                    try
                    {
                        // This reads the file of this edit, kept in a local, so a second external
                        // edit started before this one exits keeps its own file.
                        string updatedHtml = File.ReadAllText(tempFilePath, Encoding.UTF8);

                        // 6. Auf UI-Thread aktualisieren
                        if (IsHandleCreated)
                        {
                            // Process.Exited is raised on a thread-pool thread here, so the UI
                            // work is queued onto the control's thread.
                            BeginInvoke(new Action(() =>
                            {
                                // Compares with the text written at the start, not with the
                                // current Html. If the file is unchanged, nothing is applied and
                                // OnSave is not called.
                                if (updatedHtml != beautiful)
                                {
                                    // User fragen ob Änderungen übernommen werden sollen
                                    var result = MessageBox.Show(
                                        "Die HTML-Datei wurde geändert. Änderungen übernehmen?",
                                        "Bestätigung",
                                        MessageBoxButtons.YesNo);

                                    if(result == DialogResult.Yes)
                                    {
                                        // Yes applies the edited text through the setter, writes
                                        // the parent form's bound values, and reports the change
                                        // through OnSave.
                                        Html = updatedHtml;
                                        FormFunctions.SetBoundValues(GetParentForm());
                                        OnSave?.Invoke();
                                    }
                                    else
                                    {
                                        // No restores the text written at the start, undoing
                                        // whatever the refresh timer loaded from the file. OnSave
                                        // is still invoked.
                                        Html = beautiful;
                                        OnSave?.Invoke();
                                    }
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (IsHandleCreated)
                        {
                            BeginInvoke(new Action(() =>
                                MessageBox.Show("Fehler beim Einlesen der Datei: " + ex.Message)));
                        }
                    }
                    finally
                    {
                        // 7. Temporäre Datei löschen
                        try
                        {
                            if (File.Exists(tempFilePath))
                            {
                                File.Delete(tempFilePath);
                            }
                        }
                        catch
                        {
                            // Löschen fehlgeschlagen
                        }
                        finally
                        {
                            // The shared path is cleared only if it still points to this edit's
                            // file, so a newer running edit keeps its path.
                            if (_currentTempFilePath == tempFilePath)
                                _currentTempFilePath = null;
                        }
                    }
                };

                // Starts only after the Exited handler is attached and EnableRaisingEvents is set,
                // so the exit is always observed.
                process.Start();
            }
            catch (Exception ex)
            {
                // If creating the file or starting the program fails, polling stops before the
                // error is shown.
                StopRefreshTimer();
                MessageBox.Show("Fehler beim Starten des externen Editors: " + ex.Message);
            }
        }

        /// <summary>
        /// A WinForms Timer ticks on the UI thread, so the tick can touch the control directly. Any
        /// previous timer is replaced, so only one polls at a time.
        /// </summary>
        private void StartRefreshTimer()
        {
            if(RefreshInterval <= 0) return;

            StopRefreshTimer(); // stop alter Timer

            _externalEditorRefreshTimer = new Timer { Interval = RefreshInterval * 1000 };
            _externalEditorRefreshTimer.Tick += ExternalEditorRefreshTimer_Tick;
            _externalEditorRefreshTimer.Start();
        }

        /// <summary>
        /// Safe to call repeatedly. With no timer it does nothing.
        /// </summary>
        private void StopRefreshTimer()
        {
            if (_externalEditorRefreshTimer != null)
            {
                _externalEditorRefreshTimer.Stop();
                _externalEditorRefreshTimer.Tick -= ExternalEditorRefreshTimer_Tick;
                _externalEditorRefreshTimer.Dispose();
                _externalEditorRefreshTimer = null;
            }
        }

        /// <summary>
        /// Pushes changes that the external editor saves into the view and the previewer while the
        /// editor is still open. It does not write bound values and does not call OnSave.
        /// </summary>
        private void ExternalEditorRefreshTimer_Tick(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(_currentTempFilePath) || !File.Exists(_currentTempFilePath))
                return;

            try
            {
                string htmlOld = File.ReadAllText(_currentTempFilePath, Encoding.UTF8);
                // The view is renavigated only when the file's text differs from the stored HTML,
                // which avoids reloading on every tick.
                if (htmlOld != html)
                {
                    html = htmlOld;
                    if (_isInitialized && CoreWebView2 != null)
                    {
                        NavigateToString(html);
                        UpdatePreviewer();
                    }
                }
            }
            catch(IOException)
            {
                // datei missing
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Shows the modal edit dialog with the current Html. Only OK applies the result, writes
        /// the bound values, and calls OnSave.
        /// </summary>
        private void ShowEditor()
        { 
            try 
            {
                if (frmEdit == null || frmEdit.IsDisposed) 
                {
                    frmEdit = new frmHTMLEdit(); 
                } 
                frmEdit.StartPosition = FormStartPosition.CenterParent;

                var parentForm = FindForm();

                frmEdit.EditedText = Html;
                // When the control sits on a form, that form owns the dialog, which CenterParent
                // needs to position it.
                var result = (parentForm != null) ? frmEdit.ShowDialog(parentForm) : frmEdit.ShowDialog();
                if(result == DialogResult.OK)
                {
                    Html = frmEdit.Html;
                    FormFunctions.SetBoundValues(GetParentForm());
                    OnSave?.Invoke();
                }
                // The dialog is disposed after each use, so the next call creates a new one.
                frmEdit.Dispose();
                frmEdit = null;
            } 
            catch (Exception ex) 
            { 
                MessageBox.Show("Fehler beim Öffnen des Editors: " + ex.Message); 
            }
        }

        private Form GetParentForm()
        {
            Control parent = this;
            // This stops at the first ancestor that is a Form, including forms derived through
            // another custom form class.
            while (parent.Parent != null && !(parent.Parent is Form))
            {
                parent = parent.Parent;
            };

            // If no ancestor is a Form, the loop stops at the top of the parent chain and null is
            // returned.
            return parent.Parent as Form;
        }
        #endregion
        #region vom Controller aufzurufen

        /// <summary>
        /// Liest den sichtbaren Text (document.body.innerText) über ExecuteScriptAsync.
        /// </summary>
        public async Task<string> GetVisibleTextAsync()
        {
            // Returns an empty string before initialization instead of waiting for it.
            if (CoreWebView2 == null) return "";
            // The script yields an empty string when the document has no body yet.
            var json = await CoreWebView2.ExecuteScriptAsync("document.body ? document.body.innerText : ''");
            if (string.IsNullOrEmpty(json) || json == "null") return "";
            var unquoted = JsonSerializer.Deserialize<string>(json);
            return unquoted ?? "";
        }
        #endregion

        #region Components
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopping the timer first keeps a Tick from reaching a disposed control.
                StopRefreshTimer();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden. 
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // boundWebView
            // 
            this.Name = "boundWebView";
            this.ResumeLayout(false);
        }

        #endregion
        #endregion
    }
}
