/*
 * Runs the main window of a profile session. The constructor only builds and localizes the
 * controls; Initialize must run before anything else, because App stays null until then and
 * Session, Compose and most handlers read through it. Initialize loads the options, initializes
 * the five module views and shows one of them, then starts the status updates. The search box
 * feeds the active module through a debounce timer, keeps a separate text for each module, and
 * offers a history popup, a scope combo and a field bitmask button. OnChanges may arrive from any
 * thread; it is re-posted to the UI thread, passed to every module, and then refreshes the sync,
 * login, unread and option state. The remaining handlers open modal dialogs, persist the window
 * placement as JSON, and map help topics to the menu items that open their dialogs.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.Json;
using WelnoTix.Feedback.WinForms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.Windows.Forms.Extensions;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Hauptfenster mit Navigation, Suche und Statusleiste.</summary>
public partial class MainForm : Form, IFeedbackContext
{
    /// <summary>
    /// Combo box message that sets the grey placeholder (cue banner) text of the search box;
    /// SetSearchPlaceholder sends it.
    /// </summary>
    private const int CB_SETCUEBANNER = 0x1703;

    /// <summary>
    /// The Unicode string marshalling passes the placeholder text to the native control as UTF-16,
    /// matching CB_SETCUEBANNER, which takes a wide-character string.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, string lParam);

    /// <summary>
    /// Sequential layout keeps the fields in the declared order that FlashWindowEx expects, and
    /// FlashIfInactive sets cbSize to the marshalled size of this struct before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct FLASHWINFO
    {
        public uint cbSize;
        public nint hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    [DllImport("user32.dll")]
    private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

    /// <summary>
    /// Debounce for typing. txtSearch_TextChanged restarts it on every change, so the Tick handler
    /// attached in Initialize searches only after typing has paused for 350 ms. Every path that
    /// searches right away stops it first, so the same text is not searched a second time.
    /// </summary>
    private readonly System.Windows.Forms.Timer _searchTimer = new() { Interval = 350 };

    /// <summary>
    /// Replaced as a whole by ReloadOptionsAsync and Initialize. It starts as a default instance,
    /// so code that reads it before loading sees defaults instead of null.
    /// </summary>
    public AppOptions Options { get; private set; } = new();

    /// <summary>Zustand des nicht ausgewählten Bereichs je Bereich.</summary>
    private readonly Dictionary<AppModule, string> _searchTexts = [];
    /// <summary>
    /// Set while FillSearchHistoryItems rewrites the combo's items and text, so the TextChanged
    /// events it raises do not open the history popup.
    /// </summary>
    private bool _fillingSearchHistory;
    /// <summary>
    /// The list and the popup are created together, on the first history match in
    /// ShowSearchHistory, and are reused afterwards. The Disposed handler from Initialize disposes
    /// the popup.
    /// </summary>
    private ListBox? _historyList;
    private ToolStripDropDown? _historyPopup;
    // Benutzeroberfläche
    private IModuleView? _active;
    /// <summary>
    /// Enabled accounts that needed a login at the last UpdateAccountStateAsync. lblLogin_Click
    /// iterates over a copy, so a refresh during its awaited prompts cannot change the list being
    /// walked.
    /// </summary>
    private List<MailAccount> _needLogin = [];
    /// <summary>
    /// Holds the latest placeholder so the deferred HandleCreated callback sends the current text,
    /// even if the placeholder changed again before the handle existed.
    /// </summary>
    private string _searchPlaceholder = string.Empty;

    /// <summary>
    /// Set while TakeSearchHistory writes the chosen entry into the box, so that text change does
    /// not reopen the popup it just closed.
    /// </summary>
    private bool _takingHistory;
    /// <summary>
    /// Set while ShowSearchScope fills and selects the combo, so the SelectedIndexChanged it raises
    /// is not pushed back into the module and does not move focus.
    /// </summary>
    private bool _showingScope;
    /// <summary>
    /// Makes the vote prompt appear at most once for this window, even if ShowVotesMenuAsync runs
    /// more than once.
    /// </summary>
    private bool _votePromptDone;

    /// <summary>
    /// Builds and localizes the controls only. Initialize must follow before the window is shown.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
        // Set after Localizer.Apply, so this text is what ends up on the language menu.
        mnuLanguage.Text = L.LanguageMenuText(true);
    }

    /// <summary>
    /// Null until Initialize. Session and Compose read through it and throw before then.
    /// </summary>
    public IxneVioAppContext App { get; private set; } = null!;
    public ProfileSession Session => App.Session;
    public ComposeService Compose => App.Compose;

    /// <summary>Optionen wurden neu geladen.</summary>
    public event EventHandler? OptionsChanged;

    /// <summary>
    /// The five module views in a fixed order. ShowModule picks one with First, so any AppModule
    /// passed there must match one view's Module.
    /// </summary>
    private IEnumerable<IModuleView> Modules => [mailModule, calendarModule, contactsModule, tasksModule, notesModule];

    public IModuleView? ActiveModule => _active;

    /// <summary>
    /// Gives feedback reports the active module's name, or an empty text while no module is shown
    /// yet.
    /// </summary>
    string IFeedbackContext.FeedbackContext => _active is not null ? "Bereich " + _active.Module : string.Empty;

    /// <summary>
    /// Order matters here. App is assigned first because Session depends on it. The placement is
    /// restored before the options load, and the options are loaded before the editor settings and
    /// the module views read them. Each module is then initialized in its own try, the requested
    /// module is shown, and the status refreshes start.
    /// </summary>
    public void Initialize(IxneVioAppContext app, AppModule module)
    {
        App = app;
        Icon = IxneVioAppContext.WindowIcon;
        Text = L.T("{0} – IxneVio", Session.Profile.Name);

        // For a profile named "Work" with file storage, the label reads "Work  ·  Datendatei"
        // (localized); any other storage kind shows the fixed store name instead.
        lblProfile.Text = Session.Profile.Name + "  ·  " +
                          (Session.Profile.Storage == StorageKind.File ? L.T("Datendatei") : "MongoDB");

        // Kopfzeile passend zur gewählten Designvorlage.
        Theme.Apply(menuStrip);
        menuStrip.BackColor = Theme.Surface;
        Theme.MarkHeader(menuStrip);
        ApplyHeaderColors();
        // Theme.Changed is a static event. Removing the handler on FormClosed stops the theme from
        // calling into a closed window and from keeping it referenced.
        Theme.Changed += OnThemeChanged;
        FormClosed += (_, _) => Theme.Changed -= OnThemeChanged;
        Theme.Apply(statusStrip);
        ApplyMenuImages();

        // The Tick stops the timer first, so it fires once per pause, and it searches the trimmed
        // text in the active module only.
        _searchTimer.Tick += (_, _) =>
        {
            _searchTimer.Stop();
            _active?.Search(txtSearch.Text.Trim());
        };

        // Fensterposition wird im Formular wiederhergestellt.
        RestorePlacement();

        // The timer and the popup are not in the components container that Dispose cleans up, so
        // they are disposed here.
        Disposed += (_, _) =>
        {
            _searchTimer.Dispose();
            _historyPopup?.Dispose();
        };

        // These entries are hidden in the designer and made visible per setting. The update check
        // stays hidden in demo mode or when the update policy is Off.
        mnuDemo.Visible = app.Settings.AllowDemo;
        mnuCheckUpdates.Visible = !app.IsDemo && UpdateCheck.Policy(app.Settings) != UpdatePolicy.Off;
        mnuResetSalutationData.Visible = app.Settings.TestMode;
        // Not awaited. The method waits for Shown by itself before it prompts.
        _ = ShowVotesMenuAsync();
        // Loaded on the thread pool and waited for, so every step below sees the stored options
        // and not the defaults.
        Options = Task.Run(() => AppOptions.LoadAsync(Session.Store)).GetAwaiter().GetResult();
        ApplyEditorOptions();
        UpdateReadingPaneMenu();

        // Initialization errors are caught per module, so one failing view is logged and the
        // others still initialize.
        foreach (var item in Modules)
        try
        {
            item.Initialize(this);
        }
        catch (Exception ex)
        {
            Log.Error($"Bereich {item.Module} initialisieren", ex);
        }

        // Scope changes from hidden modules are ignored; only the active module drives the scope
        // combo.
        foreach (var item in Modules)
            item.SearchScopeChanged += (sender, _) =>
            {
                if (sender == _active) ShowSearchScope();
            };
        // ShowModule also sets the scope combo, the field button and the placeholder for the
        // chosen module.
        ShowModule(module);
        // Filled only now, because the history comes from the options loaded above.
        FillSearchHistoryItems();
        UpdateSyncStatus();
        // These refreshes are started without awaiting; each one catches and logs its own errors.
        UpdateAccountStateAsync();
        UpdateUnreadBadgeAsync();
        UpdateSalutationDataAsync();
    }

    /// <summary>
    /// Asks the session to fetch salutation data without forcing it; a failure is only logged and
    /// startup goes on.
    /// </summary>
    private async Task UpdateSalutationDataAsync()
    {
        try
        {
            await Task.Run(() => Session.Salutations.UpdateFromServerAsync(force: false));
        }
        catch (Exception ex)
        {
            Log.Error("Anredendaten vom Lizenzserver holen", ex);
        }
    }

    private void ApplyMenuImages()
    {
        mnuNewWindow.Image = AppIcons.Small(AppIcon.NewWindow);
        mnuNewMail.Image = AppIcons.Small(AppIcon.NewMail);
        mnuNewItem.Image = AppIcons.Small(AppIcon.NewItem);
        mnuNewAppointment.Image = AppIcons.Small(AppIcon.Calendar);
        mnuNewContact.Image = AppIcons.Small(AppIcon.Person);
        mnuNewTask.Image = AppIcons.Small(AppIcon.Tasks);
        mnuNewNote.Image = AppIcons.Small(AppIcon.Notes);
        mnuOpenProfile.Image = AppIcons.Small(AppIcon.Profile);
        mnuImportOutlook.Image = AppIcons.Small(AppIcon.Import);
        mnuImportPst.Image = AppIcons.Small(AppIcon.Import);
        mnuExportSettings.Image = AppIcons.Small(AppIcon.Import);
        mnuImportSettings.Image = AppIcons.Small(AppIcon.Import);
        mnuAccounts.Image = AppIcons.Small(AppIcon.Account);
        mnuAutoReply.Image = AppIcons.Small(AppIcon.AutoReply);
        mnuRules.Image = AppIcons.Small(AppIcon.Rules);
        mnuCategories.Image = AppIcons.Small(AppIcon.Category);
        mnuSignatures.Image = AppIcons.Small(AppIcon.Signature);
        mnuOptions.Image = AppIcons.Small(AppIcon.Settings);
        mnuCompact.Image = AppIcons.Small(AppIcon.Database);
        mnuViewMail.Image = AppIcons.Small(AppIcon.Mail);
        mnuViewCalendar.Image = AppIcons.Small(AppIcon.Calendar);
        mnuViewContacts.Image = AppIcons.Small(AppIcon.Contacts);
        mnuViewTasks.Image = AppIcons.Small(AppIcon.Tasks);
        mnuViewNotes.Image = AppIcons.Small(AppIcon.Notes);
        mnuSyncAll.Image = AppIcons.Small(AppIcon.Sync);
        mnuSyncStatus.Image = AppIcons.Small(AppIcon.Info);
        mnuHandbook.Image = AppIcons.Small(AppIcon.Info);
        // With context help enabled, F1 is left to the help system (see ProcessCmdKey), so the F1
        // hint is removed from the handbook entry.
        if (WinFormExtender.ContextHelpEnabled)
            mnuHandbook.ShortcutKeyDisplayString = "";
        mnuLicense.Image = AppIcons.Small(AppIcon.Star);
        mnuSuggestion.Image = AppIcons.Small(AppIcon.NewMail);
        mnuMySuggestions.Image = AppIcons.Small(AppIcon.Info);
        mnuSupport.Image = AppIcons.Small(AppIcon.NewMail);
        mnuMySupport.Image = AppIcons.Small(AppIcon.Info);
        mnuCheckUpdates.Image = AppIcons.Small(AppIcon.Refresh);
        lblUpdate.Image = AppIcons.Small(AppIcon.Refresh);
        // Compaction is shown only for file storage, because mnuCompact_Click works only with a
        // SqliteMailStore.
        mnuCompact.Visible = Session.Profile.Storage == StorageKind.File;
    }

    /// <summary>
    /// Before the module changes, a pending debounced search is flushed into the old module, so its
    /// last typed text takes effect, and that text is stored for later. Example: typing "abc" in
    /// Mail and switching to Calendar within 350 ms searches Mail for "abc", stores "abc" for Mail,
    /// and the box then shows whatever Calendar had before.
    /// </summary>
    public void ShowModule(AppModule module)
    {
        // Throws if no view has this module.
        var next = Modules.First(m => m.Module == module);
        if (_active is not null && !ReferenceEquals(_active, next))
        {
            if (_searchTimer.Enabled)
            {
                _searchTimer.Stop();
                _active.Search(txtSearch.Text.Trim());
            }

            _searchTexts[_active.Module] = txtSearch.Text;
        }

        foreach (var item in Modules)
            ((Control)item).Visible = ReferenceEquals(item, next);

        _active = next;
        navBar.SelectedModule = module;
        // Writing Text raises TextChanged, which restarts the timer, so the timer is stopped right
        // after. The restored text then does not search the new module again.
        txtSearch.Text = _searchTexts.GetValueOrDefault(module, string.Empty);
        _searchTimer.Stop();
        ShowSearchScope();
        // Any module other than the four listed, including Mail, gets the mail placeholder.
        var placeholder = module switch
        {
            AppModule.Calendar => L.T("Kalender durchsuchen (Strg+E)"),
            AppModule.Contacts => L.T("Kontakte durchsuchen (Strg+E)"),
            AppModule.Tasks => L.T("Aufgaben durchsuchen (Strg+E)"),
            AppModule.Notes => L.T("Notizen durchsuchen (Strg+E)"),
            _ => L.T("E-Mails durchsuchen (Strg+E)")
        };
        SetSearchPlaceholder(placeholder);
        // An activation error is only logged; the window stays on the new module.
        try
        {
            next.OnActivated();
        }
        catch (Exception ex)
        {
            Log.Error($"Bereich {module} anzeigen", ex);
        }
    }

    public void ShowItem(AppModule module, string itemId)
    {
        // ShowItem switches modules first, so the item is opened in the view that just became
        // active.
        ShowModule(module);
        _active?.ShowItem(itemId);
    }

    public void SetStatus(string text)
    {
        lblItems.Text = text;
    }

    private void navBar_ModuleSelected(object? sender, AppModule e)
    {
        ShowModule(e);
    }

    private void navBar_SettingsClicked(object? sender, EventArgs e)
    {
        mnuOptions_Click(sender, e);
    }

    /// <summary>
    /// May be called from a background thread, so it re-posts itself to the UI thread. Every module
    /// receives the full list of changes, and afterwards only the status parts touched by the
    /// changes are refreshed.
    /// </summary>
    public void OnChanges(IReadOnlyList<ChangeEntry> changes)
    {
        if (InvokeRequired)
        {
            BeginInvoke(() => OnChanges(changes));
            return;
        }

        foreach (var module in Modules)
        try
        {
            module.OnChanges(changes);
        }
        catch (Exception ex)
        {
            Log.Error($"Bereich {module.Module} aktualisieren", ex);
        }

        // Status entries refresh the sync label, account changes refresh the login hint, and
        // message changes refresh the unread badge.
        if (changes.Any(c => c.Kind == ChangeKind.Status)) UpdateSyncStatus();
        if (changes.Any(c => c.Collection == Collections.Accounts.Name)) _ = UpdateAccountStateAsync();
        // Neue Nachrichten oder Wechsel von Gelesen/Ungelesen ändern die Zähler
        // in der Leiste.
        if (changes.Any(c => c.Collection == Collections.Messages.Name)) _ = UpdateUnreadBadgeAsync();
        // Optionen können an einem anderen Standort geändert worden sein.
        if (changes.Any(c => c.Collection == Collections.Settings.Name && c.ItemId == "options"))
            _ = ReloadOptionsAsync();
        // Anrede-Daten (Ansprache, Titel) können an einem anderen Standort bearbeitet worden sein.
        if (changes.Any(c => c.Collection == Collections.Settings.Name &&
                             (c.ItemId == "salutation.own" || c.ItemId == "salutation.state")))
            Session.Salutations.Invalidate();
    }

    /// <summary>
    /// The theme can change while no handle exists or after the window is disposed. BeginInvoke
    /// needs a handle, and it moves the repaint onto the UI thread.
    /// </summary>
    private void OnThemeChanged(object? sender, EventArgs e)
    {
        if (IsHandleCreated && !IsDisposed)
            BeginInvoke(ApplyHeaderColors);
    }

    /// <summary>
    /// A custom header uses the header colors for the menu bar, the top panel and both labels.
    /// Otherwise the menu takes the surface color and the panel takes the navigation colors. The
    /// profile label is a blend of header text and header color, with factor .15.
    /// </summary>
    private void ApplyHeaderColors()
    {
        // Benutzerdefinierte Kopfzeile unabhängig von der Vorlage,
        // sonst passend zur gewählten Vorlage.
        var custom = Theme.HeaderCustom;
        menuStrip.BackColor = custom ? Theme.Header : Theme.Surface;
        panelTop.BackColor = custom ? Theme.Header : Theme.NavBackground;
        lblTitle.ForeColor = custom ? Theme.HeaderText : Color.White;
        lblProfile.ForeColor = custom ? Theme.Mix(Theme.HeaderText, Theme.Header, .15) : Theme.NavText;
        // Nur die obere Leiste neu zeichnen; statusStrip aussparen.
        menuStrip.Invalidate();
        panelTop.Invalidate(true);
    }

    /// <summary>
    /// After reloading, this applies the editor settings, then the theme colors, then the server
    /// options and the license server URL. It then updates the reading pane checks and raises
    /// OptionsChanged so listeners read the new values.
    /// </summary>
    public async Task ReloadOptionsAsync()
    {
        Options = await AppOptions.LoadAsync(Session.Store);
        ApplyEditorOptions();
        Theme.ApplySettings(Options.Colors);
        // Serveroptionen des Profils nachziehen und den Lizenzserver neu setzen.
        Session.ApplyServerOptions(Options);
        DcServices.UseLicenseServer(Session.LicenseApiUrl);
        UpdateReadingPaneMenu();
        OptionsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Wendet die für die Editoren relevanten Optionen übergreifend an.</summary>
    private void ApplyEditorOptions()
    {
        // These are static settings, so they apply to every editor in the process, including those
        // in other main windows.
        HtmlBodyEditor.DefaultAutoEmoji = Options.AutoEmoji;
        AttachmentStrip.OpenWithSingleClick = Options.AttachmentOpen == AttachmentOpenMode.SingleClick;
        WindowsSpelling.Configure(Options.SpellAutoDetect, Options.SpellExtraLanguages);
        // The shortcut map is replaced before the labels are drawn, so the menu shows the chords
        // that ProcessCmdKey now matches.
        ShortcutMap.Current = Options.BuildShortcuts();
        ApplyShortcutLabels();
    }

    private void ApplyShortcutLabels()
    {
        KeyChords.Label(mnuNewMail, "Global.NewMail");
        KeyChords.Label(mnuNewAppointment, "Global.NewAppointment");
        KeyChords.Label(mnuNewContact, "Global.NewContact");
        KeyChords.Label(mnuNewTask, "Global.NewTask");
        KeyChords.Label(mnuNewNote, "Global.NewNote");
        KeyChords.Label(mnuNewWindow, "Global.NewWindow");
        KeyChords.Label(mnuViewMail, "Global.ModuleMail");
        KeyChords.Label(mnuViewCalendar, "Global.ModuleCalendar");
        KeyChords.Label(mnuViewContacts, "Global.ModuleContacts");
        KeyChords.Label(mnuViewTasks, "Global.ModuleTasks");
        KeyChords.Label(mnuViewNotes, "Global.ModuleNotes");
        KeyChords.Label(mnuSyncAll, "Global.SyncAll");
        KeyChords.Label(mnuOptions, "Global.Options");
        if (WinFormExtender.ContextHelpEnabled) mnuHandbook.ShortcutKeyDisplayString = string.Empty;
        else KeyChords.Label(mnuHandbook, "Global.Help");
    }

    /// <summary>
    /// Adds the unread counts of every folder marked Inbox, across all accounts. A folder missing
    /// from the counts adds zero. Example: inboxes with 4 and 7 unread give a badge of 11.
    /// </summary>
    private async Task UpdateUnreadBadgeAsync()
    {
        try
        {
            var inboxes = await Session.Store.QueryAsync<FolderItem>(Collections.Folders,
                StoreQuery.By(nameof(FolderItem.Special), SpecialFolder.Inbox));
            var counts = await Session.Mail.GetUnreadCountsAsync();
            navBar.UnreadCount = (int)inboxes.Sum(f => counts.GetValueOrDefault(f.Id));
        }
        catch (Exception ex)
        {
            Log.Error("Ungelesene zählen", ex);
        }
    }

    /// <summary>
    /// Marshals itself to the UI thread and catches its own errors. If the store read fails, the
    /// label shows "store not reachable" with the exception message as its tooltip.
    /// </summary>
    public async void UpdateSyncStatus()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(UpdateSyncStatus));
            return;
        }

        try
        {
            var info = await Session.Store.GetSettingAsync<SyncStatusInfo>("syncstatus");
            // Empty status text shows "Bereit". A non-empty LastError turns the text red. The icon
            // shows busy first, then error, then the check mark.
            lblSync.Text = info.Text.Length == 0 ? L.T("Bereit") : info.Text;
            lblSync.ForeColor = info.LastError.Length > 0 ? Theme.Danger : Theme.Text;
            lblSync.Image = info.Busy ? AppIcons.Small(AppIcon.Sync)
                : info.LastError.Length > 0 ? AppIcons.Get(AppIcon.Warning, color: Theme.Danger)
                : AppIcons.Small(AppIcon.Check);
            lblSync.ToolTipText = info.LastError.Length > 0 ? info.LastError
                : info.LastCompletedUtc is not null ? L.T("Zuletzt aktualisiert: {0:g}", info.LastCompletedUtc.Value.ToLocalTime())
                : string.Empty;
            // Demo mode replaces the owner text. Otherwise it tells whether this instance or
            // another one talks to the mail servers.
            lblSyncOwner.Text = App.IsDemo
                ? L.T("Demo – ohne Serververbindung")
                : Session.Coordinator.IsSyncOwner
                    ? L.T("Synchronisierung: diese Instanz")
                    : L.T("Synchronisierung: andere Instanz");
            lblSyncOwner.ToolTipText = Session.Coordinator.IsSyncOwner
                ? L.T("Diese Instanz spricht mit den Mailservern; weitere offene Instanzen nutzen dieselben Daten.")
                : L.T("Eine andere Instanz ({0}) synchronisiert – diese Instanz nutzt dieselben Daten.",
                    info.OwnerDescription);
            // Example: with 3 pending operations the owner text becomes "Synchronisierung: diese
            // Instanz  ·  3 ausstehend".
            if (info.PendingOperations > 0) lblSyncOwner.Text += $"  ·  {info.PendingOperations} ausstehend";
        }
        catch (Exception ex)
        {
            lblSync.Text = L.T("Speicher nicht erreichbar");
            lblSync.ToolTipText = ex.Message;
        }
    }

    private async Task UpdateAccountStateAsync()
    {
        try
        {
            var accounts = await Session.Accounts.GetAllAsync();
            // Only enabled accounts count. One account shows its display name, and two or more
            // show the number of accounts.
            _needLogin = accounts.Where(a => a.NeedsLogin && a.Enabled).ToList();
            lblLogin.Visible = _needLogin.Count > 0;
            lblLogin.Text = _needLogin.Count == 1
                ? L.T("Anmeldung erforderlich: {0}", _needLogin[0].DisplayName)
                : L.T("Anmeldung erforderlich ({0} Konten)", _needLogin.Count);
        }
        catch (Exception ex)
        {
            Log.Error("Kontostatus", ex);
        }
    }

    /// <summary>
    /// Prompts one account after another. A failure for one account is shown and the loop goes on
    /// with the next.
    /// </summary>
    private async void lblLogin_Click(object sender, EventArgs e)
    {
        foreach (var account in _needLogin.ToList())
            try
            {
                await App.PromptLoginAsync(account,
                    account.LastError.Length > 0 ? account.LastError : L.T("Die Anmeldung ist fehlgeschlagen."));
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Anmeldung"), ex);
            }
    }

    /// <summary>
    /// Runs before the focused control sees the key. F1 goes to the help system when context help
    /// is on. Global chords from the current map are handled here, and all other keys go to the
    /// active module unless the search box has focus, so typing in the box is not taken away.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.F1 && WinFormExtender.ContextHelpEnabled) return base.ProcessCmdKey(ref msg, keyData);

        var action = ShortcutMap.Current.Find(KeyChords.From(keyData), ShortcutScope.Global);
        switch (action)
        {
            case "Global.ModuleMail": ShowModule(AppModule.Mail); return true;
            case "Global.ModuleCalendar": ShowModule(AppModule.Calendar); return true;
            case "Global.ModuleContacts": ShowModule(AppModule.Contacts); return true;
            case "Global.ModuleTasks": ShowModule(AppModule.Tasks); return true;
            case "Global.ModuleNotes": ShowModule(AppModule.Notes); return true;
            case "Global.SyncAll": mnuSyncAll_Click(this, EventArgs.Empty); return true;
            case "Global.Help": mnuHandbook_Click(this, EventArgs.Empty); return true;
            // Focuses the box and selects its text, so the next typing replaces the old search.
            case "Global.Search" or "Global.SearchAlt": txtSearch.Focus(); txtSearch.SelectAll(); return true;
            case "Global.NewMail": mnuNewMail_Click(this, EventArgs.Empty); return true;
            case "Global.NewAppointment": mnuNewAppointment_Click(this, EventArgs.Empty); return true;
            case "Global.NewContact": mnuNewContact_Click(this, EventArgs.Empty); return true;
            case "Global.NewTask": mnuNewTask_Click(this, EventArgs.Empty); return true;
            case "Global.NewNote": mnuNewNote_Click(this, EventArgs.Empty); return true;
            case "Global.NewWindow": mnuNewWindow_Click(this, EventArgs.Empty); return true;
            case "Global.Options": mnuOptions_Click(this, EventArgs.Empty); return true;
            case "Global.NewItem":
                _active?.NewItem();
                return true;
        }

        if (!txtSearch.Focused && _active is not null && _active.HandleKey(keyData)) return true;
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Every change shows or hides the clear button and restarts the debounce, so the search waits
    /// until typing pauses.
    /// </summary>
    private void txtSearch_TextChanged(object? sender, EventArgs e)
    {
        btnClearSearch.Visible = txtSearch.Text.Length > 0;
        _searchTimer.Stop();
        _searchTimer.Start();
        ShowSearchHistory();
    }

    /// <summary>
    /// The cue banner needs the native handle. If the handle does not exist yet, the message is
    /// sent on HandleCreated, using the latest stored placeholder.
    /// </summary>
    private void SetSearchPlaceholder(string text)
    {
        _searchPlaceholder = text;
        if (txtSearch.IsHandleCreated) SendMessage(txtSearch.Handle, CB_SETCUEBANNER, 0, text);
        else
            txtSearch.HandleCreated += (_, _) =>
                SendMessage(txtSearch.Handle, CB_SETCUEBANNER, 0, _searchPlaceholder);
    }

    /// <summary>
    /// Rebuilding the items can change the combo's text, so the user's text and caret position are
    /// saved and put back. The flag keeps the history popup closed during the rebuild.
    /// </summary>
    private void FillSearchHistoryItems()
    {
        if (Options is null) return;
        _fillingSearchHistory = true;
        try
        {
            var text = txtSearch.Text;
            var pos = txtSearch.SelectionStart;
            txtSearch.BeginUpdate();
            txtSearch.Items.Clear();
            txtSearch.Items.AddRange(Options.SearchHistory.ToArray());
            txtSearch.EndUpdate();
            txtSearch.Text = text;
            txtSearch.SelectionStart = pos;
            txtSearch.SelectionLength = 0;
        }
        finally
        {
            _fillingSearchHistory = false;
        }
    }

    /// <summary>
    /// Shows matches only while the box has focus and the trimmed text has more than two
    /// characters. For example, "ab" closes the popup and "abc" looks up matching history. Guard
    /// flags and missing options do nothing at all.
    /// </summary>
    private void ShowSearchHistory()
    {
        if (_fillingSearchHistory || _takingHistory || Options is null) return;
        var text = txtSearch.Text;
        var matches = txtSearch.Focused && text.Trim().Length > 2
            ? Options.MatchingSearchHistory(text)
            : [];
        if (matches.Count == 0)
        {
            CloseSearchHistory();
            return;
        }

        if (_historyList is null)
        {
            _historyList = new ListBox { IntegralHeight = false, BorderStyle = BorderStyle.None, TabStop = false };
            _historyList.MouseClick += (_, e) =>
            {
                var index = _historyList.IndexFromPoint(e.Location);
                if (index >= 0) TakeSearchHistory((string)_historyList.Items[index]);
            };
            _historyList.MouseMove += (_, e) =>
            {
                var index = _historyList.IndexFromPoint(e.Location);
                if (index >= 0) _historyList.SelectedIndex = index;
            };
            // AutoClose is off, so the popup does not close or take focus by itself. It is closed
            // explicitly on Leave, Escape, a pick, or no matches.
            _historyPopup = new ToolStripDropDown { AutoClose = false, Padding = Padding.Empty, TabStop = false };
            _historyPopup.Items.Add(new ToolStripControlHost(_historyList)
                { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false });
        }

        _historyList.Font = txtSearch.Font;
        _historyList.BeginUpdate();
        _historyList.Items.Clear();
        _historyList.Items.AddRange(matches.Cast<object>().ToArray());
        _historyList.EndUpdate();
        // The height is up to 10 rows plus 4 px. For example, 3 matches with 15 px rows give 49
        // px, and 25 matches are capped at 10 rows, giving 154 px with a scrollable list.
        var size = new Size(txtSearch.Width, Math.Min(matches.Count, 10) * _historyList.ItemHeight + 4);
        _historyList.Size = size;
        _historyPopup!.Items[0].Size = size;
        _historyPopup.Size = size;
        // Nach unten statt nach oben öffnen; die Leiste oben im Fenster ist zu schmal.
        if (!_historyPopup.Visible) _historyPopup.Show(txtSearch, new Point(0, txtSearch.Height));
    }

    private void CloseSearchHistory()
    {
        if (_historyPopup?.Visible == true) _historyPopup.Close();
    }

    /// <summary>
    /// Writes the chosen entry under the guard, then searches it at once, bypassing the debounce,
    /// and records it in the history.
    /// </summary>
    private void TakeSearchHistory(string text)
    {
        _takingHistory = true;
        try
        {
            CloseSearchHistory();
            txtSearch.Text = text;
            txtSearch.SelectionStart = text.Length;
        }
        finally
        {
            _takingHistory = false;
        }

        _searchTimer.Stop();
        _active?.Search(text.Trim());
        RememberSearch();
    }

    /// <summary>
    /// Only when AddSearchHistory reports a change are the combo items refilled and the options
    /// saved. The save is not awaited and logs its own errors.
    /// </summary>
    private void RememberSearch()
    {
        if (Options?.AddSearchHistory(txtSearch.Text) != true) return;
        FillSearchHistoryItems();
        _ = SaveSearchHistoryAsync();
    }

    private async Task SaveSearchHistoryAsync()
    {
        try
        {
            await Options!.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            Log.Error("Suchverlauf speichern", ex);
        }
    }

    /// <summary>
    /// When SelectionChangeCommitted fires, the combo's Text still holds the old value, so the
    /// search is posted to run after the text has become the picked item.
    /// </summary>
    private void txtSearch_SelectionChangeCommitted(object? sender, EventArgs e)
    {
        BeginInvoke(new Action(() =>
        {
            _searchTimer.Stop();
            _active?.Search(txtSearch.Text.Trim());
            RememberSearch();
        }));
    }

    private void txtSearch_Leave(object? sender, EventArgs e)
    {
        // The popup stays open if the mouse is over it, so a click that moved focus out of the box
        // can still pick an entry.
        if (_historyPopup?.Visible != true || !_historyPopup.Bounds.Contains(Cursor.Position))
            CloseSearchHistory();
        RememberSearch();
    }

    /// <summary>
    /// Stops the debounce, empties the box, shows everything again in the active module, and moves
    /// focus to the module.
    /// </summary>
    private void ClearSearch()
    {
        _searchTimer.Stop();
        txtSearch.Text = string.Empty;
        _active?.Search(string.Empty);
        (_active as Control)?.Focus();
    }

    private void btnClearSearch_Click(object sender, EventArgs e)
    {
        ClearSearch();
    }

    // Setzt den Suchtext zurück, ohne erneut zu suchen.
    public void ClearSearchText()
    {
        // Resets the box without searching. The timer is stopped after the text change, because
        // that change restarts it.
        txtSearch.Text = string.Empty;
        _searchTimer.Stop();
    }

    /// <summary>Zeigt die Bereiche des aktiven Moduls; das Modul wählt die sinnvollen aus.</summary>
    private void ShowSearchScope()
    {
        // The combo is refilled only when the module's scope names differ from the current items,
        // so an unchanged list keeps its state. The module's index is clamped into the list, so
        // index 5 with 4 names selects 3.
        if (_active is null) return;
        _showingScope = true;
        try
        {
            var names = _active.SearchScopeNames;
            if (!cboSearchScope.Items.Cast<string>().SequenceEqual(names))
            {
                cboSearchScope.Items.Clear();
                cboSearchScope.Items.AddRange(names);
            }

            cboSearchScope.SelectedIndex = Math.Clamp(_active.SearchScopeIndex, 0, names.Length - 1);
        }
        finally
        {
            _showingScope = false;
        }

        // Called after the guard is cleared; it lays out the field button for the same module.
        ShowSearchFields();
    }

    /// <summary>Die Felder-Schaltfläche gehört zum aktiven Modul; ohne Felder bleibt Platz für die Suche frei.</summary>
    private void ShowSearchFields()
    {
        var names = _active?.SearchFieldNames ?? [];
        btnSearchFields.Visible = names.Length > 0;
        // With fields present, the search box starts 6 px right of the button and keeps its right
        // edge. Its width never drops below 120 px.
        var left = names.Length > 0 ? btnSearchFields.Right + 6 : btnSearchFields.Left;
        if (txtSearch.Left != left)
        {
            var right = txtSearch.Right;
            txtSearch.Left = left;
            txtSearch.Width = Math.Max(120, right - left);
        }

        if (names.Length == 0) return;
        btnSearchFields.Text = SearchFieldsText(names, _active!.SearchFields);
    }

    /// <summary>Ein leerer oder voller Satz heißt "alles"; dann zeigt die Schaltfläche auch so.</summary>
    private static string SearchFieldsText(string[] names, int fields)
    {
        // Bit i stands for names[i]. Example with names [Subject, From, Body]: all is 7. Fields 0
        // or 7 show "Alles", fields 5 (bits 0 and 2) shows "Subject, Body", and fields 13 are
        // masked to 5.
        var all = (1 << names.Length) - 1;
        fields &= all;
        return fields is 0 || fields == all
            ? L.T("Alles")
            : string.Join(", ", names.Where((_, i) => (fields & (1 << i)) != 0));
    }

    /// <summary>Felder, in denen gesucht wird.</summary>
    private void btnSearchFields_Click(object? sender, EventArgs e)
    {
        // The module stores 0 or the full mask for "all fields". While everything is selected, the
        // single entries stay unchecked, so checking one narrows the search to that field only.
        // Example with three fields: all selected (7), checking the second field (bit 2) gives 2.
        // Unchecking the last checked field gives 0, which is stored as all.
        var module = _active;
        if (module is null) return;
        var names = module.SearchFieldNames;
        if (names.Length == 0) return;
        var all = (1 << names.Length) - 1;
        var current = module.SearchFields & all;
        var selected = current == 0 ? all : current;
        var menu = new ContextMenuStrip();
        var everything = new ToolStripMenuItem(L.T("Alles"))
            { Checked = selected == all, CheckOnClick = false };
        everything.Click += (_, _) =>
        {
            module.SetSearchFields(all);
            ShowSearchFields();
        };
        menu.Items.Add(everything);
        menu.Items.Add(new ToolStripSeparator());
        for (var i = 0; i < names.Length; i++)
        {
            var bit = 1 << i;
            var item = new ToolStripMenuItem(names[i]) { Checked = selected != all && (selected & bit) != 0, CheckOnClick = true };
            item.CheckedChanged += (s, _) =>
            {
                var now = module.SearchFields & all;
                // A full set is treated as empty here, so checking one entry starts a new narrower
                // set instead of adding to everything.
                if (now == 0 || now == all) now = 0;
                var next = ((ToolStripMenuItem)s!).Checked ? now | bit : now & ~bit;
                module.SetSearchFields(next == 0 ? all : next);
                ShowSearchFields();
            };
            menu.Items.Add(item);
        }
        // Menü nach dem Schließen freigeben.
        menu.Closed += (_, _) => BeginInvoke(menu.Dispose);
        // The menu opens just below the field button.
        menu.Show(btnSearchFields, new Point(0, btnSearchFields.Height));
    }

    private void cboSearchScope_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Ignores changes made by ShowSearchScope and the -1 index of an empty selection; a real
        // pick goes to the module and focus returns to the box.
        if (_showingScope || cboSearchScope.SelectedIndex < 0) return;
        _active?.SetSearchScopeIndex(cboSearchScope.SelectedIndex);
        txtSearch.Focus();
    }

    /// <summary>
    /// With the popup open, Up and Down move the highlight. Escape first closes the popup and only
    /// a second Escape clears the search. Enter takes the highlighted entry, or else searches the
    /// typed text at once. Handled keys are suppressed, so the combo does not act on them too.
    /// </summary>
    private void txtSearch_KeyDown(object? sender, KeyEventArgs e)
    {
        var history = _historyPopup is not null && _historyPopup.Visible && _historyList is not null;
        if (history)
        {
            if (e.KeyCode is Keys.Down or Keys.Up)
            {
                var count = _historyList!.Items.Count;
                var next = e.KeyCode == Keys.Down ? _historyList.SelectedIndex + 1 : _historyList.SelectedIndex - 1;
                // Clamped into the list: from no selection (-1), Down selects 0, and Down at the
                // last row stays there.
                _historyList.SelectedIndex = Math.Clamp(next, 0, count - 1);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
        }

        if (e.KeyCode == Keys.Escape)
        {
            if (history) CloseSearchHistory();
            else ClearSearch();
            e.Handled = e.SuppressKeyPress = true;
            return;
        }

        if (e.KeyCode == Keys.Enter)
        {
            if (history && _historyList!.SelectedIndex >= 0)
            {
                TakeSearchHistory((string)_historyList.SelectedItem!);
            }
            else
            {
                _searchTimer.Stop();
                CloseSearchHistory();
                _active?.Search(txtSearch.Text.Trim());
                RememberSearch();
                // Also closes the combo's own drop-down of history items.
                txtSearch.DroppedDown = false;
            }

            e.Handled = e.SuppressKeyPress = true;
        }
    }

    private void mnuNewWindow_Click(object sender, EventArgs e)
    {
        // The new window opens on the current module, or on Mail if none is active.
        App.OpenMainWindow(_active?.Module ?? AppModule.Mail);
    }

    private void mnuNewMail_Click(object sender, EventArgs e)
    {
        Compose.NewMessageAsync(this);
    }

    /// <summary>
    /// New items are created by the specific module view, whichever module is active, without
    /// switching the visible module.
    /// </summary>
    private void mnuNewAppointment_Click(object sender, EventArgs e)
    {
        calendarModule.NewItem();
    }

    private void mnuNewContact_Click(object sender, EventArgs e)
    {
        contactsModule.NewItem();
    }

    private void mnuNewTask_Click(object sender, EventArgs e)
    {
        tasksModule.NewItem();
    }

    private void mnuNewNote_Click(object sender, EventArgs e)
    {
        notesModule.NewItem();
    }

    private void mnuOpenProfile_Click(object sender, EventArgs e)
    {
        // Starts a new process with "--profile" and the chosen id, so the other profile gets its
        // own process; a cancelled choice does nothing.
        var profile = ProfileSelectDialog.Choose(ProfileManager.Load());
        if (profile is null) return;
        // Zweites Fenster im ausgewählten Profil.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
            Application.ExecutablePath, "--profile \"" + profile.Id + "\"") { UseShellExecute = false });
    }

    private void mnuLanguage_DropDownOpening(object? sender, EventArgs e)
    {
        // Rebuilt each time the menu opens, with the current language checked; each item's Tag
        // holds its language code.
        mnuLanguage.DropDownItems.Clear();
        foreach (var lang in L.Languages)
        {
            var item = new ToolStripMenuItem(lang.NativeName)
            {
                Checked = lang.Code == L.Language,
                Tag = lang.Code
            };
            item.Click += (_, _) => ChangeLanguage((string)item.Tag!);
            mnuLanguage.DropDownItems.Add(item);
        }
    }

    /// <summary>
    /// Switches the language before asking, so the question appears in the chosen language. "No"
    /// switches back. "Yes" stores the code in the profile list, asks for a restart with the
    /// current profile and closes all windows.
    /// </summary>
    private void ChangeLanguage(string code)
    {
        if (code == L.Language) return;
        var info = L.Find(code);
        var previous = L.Language;
        L.SetLanguage(code);
        var text = L.T("IxneVio wird jetzt in der gewählten Sprache neu gestartet. Fortfahren?");
        if (MessageBox.Show(this, text, info.NativeName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
            DialogResult.Yes)
        {
            L.SetLanguage(previous);
            return;
        }

        var profiles = ProfileManager.Load();
        profiles.Language = code;
        ProfileManager.Save(profiles);
        Program.RestartRequested = true;
        Program.RestartProfile = Session.Profile;
        App.CloseAll();
    }

    private void mnuSwitchProfile_Click(object sender, EventArgs e)
    {
        var profile = ProfileSelectDialog.Choose(ProfileManager.Load());
        // Picking the current profile, or cancelling, does nothing. Otherwise the same restart
        // path as a language change is used, with the chosen profile.
        if (profile is null || profile.Id == Session.Profile.Id) return;
        Program.RestartRequested = true;
        Program.RestartProfile = profile;
        App.CloseAll();
    }

    private void mnuImportOutlook_Click(object sender, EventArgs e)
    {
        // Each dialog is shown modally with this window as owner and is disposed when it closes.
        using var dialog = new OutlookImportDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuImportPst_Click(object sender, EventArgs e)
    {
        using var dialog = new PstImportDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuExportSettings_Click(object sender, EventArgs e)
    {
        using var dialog = new SettingsTransferDialog(Session, true);
        dialog.ShowDialog(this);
    }

    private void mnuImportSettings_Click(object sender, EventArgs e)
    {
        using var dialog = new SettingsTransferDialog(Session, false);
        dialog.ShowDialog(this);
    }

    private void mnuFile_DropDownOpening(object? sender, EventArgs e)
    {
        // Re-read each time the File menu opens, because the default app can be changed outside
        // the program.
        mnuDefaultApp.Checked = IsDefaultMailApp();
    }

    /// <summary>
    /// Reads the per-user mailto choice, checking UserChoiceLatest before UserChoice. The first key
    /// that has a ProgId decides, compared without case. Missing keys or any registry error give
    /// false.
    /// </summary>
    private static bool IsDefaultMailApp()
    {
        try
        {
            foreach (var key in new[]
                     {
                         @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\mailto\UserChoiceLatest",
                         @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\mailto\UserChoice"
                     })
            {
                using var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key);
                var progId = k?.GetValue("ProgId") as string;
                if (progId is not null)
                    return string.Equals(progId, "IxneVio.mailto", StringComparison.OrdinalIgnoreCase);
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    private void mnuDefaultApp_Click(object sender, EventArgs e)
    {
        try
        {
            // Opens the Windows default-apps settings page through the shell. The check mark on
            // the menu is only read by IsDefaultMailApp, never set here.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "ms-settings:defaultapps?registeredAppMachine=IxneVio") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Standard-Apps öffnen"), ex);
        }
    }

    private void mnuAccounts_Click(object sender, EventArgs e)
    {
        using var dialog = new AccountsDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuAutoReply_Click(object sender, EventArgs e)
    {
        using var dialog = new AutoReplyDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuRules_Click(object sender, EventArgs e)
    {
        using var dialog = new RulesDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuExternalCommands_Click(object sender, EventArgs e)
    {
        using var dialog = new ExternalCommandsDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuCategories_Click(object sender, EventArgs e)
    {
        using var dialog = new CategoriesDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuSignatures_Click(object sender, EventArgs e)
    {
        using var dialog = new SignatureManagerDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuSalutations_Click(object sender, EventArgs e)
    {
        using var dialog = new SalutationDataDialog(Session);
        dialog.ShowDialog(this);
    }

    private async void mnuResetSalutationData_Click(object sender, EventArgs e)
    {
        // Gespeicherte Anrede-Daten löschen und den Empfängerverlauf zurücksetzen; Nachrichten bleiben unberührt.
        if (!DialogHelper.Confirm(this,
                "Alle gespeicherten Standardanreden je Empfänger löschen und alle Empfänger wieder als „noch nie angeschrieben“ behandeln (Antworten bekommen dann wieder die Signatur für neue Nachrichten)?" +
                Environment.NewLine + Environment.NewLine +
                L.T("Nachrichten werden dabei nicht gelöscht. Die Vornamen- und Titellisten bleiben, wie sie sind."),
                L.T("Anrede- und Signaturdaten löschen"))) return;
        // Both steps run on the thread pool, salutations first, then the sent history. The message
        // shows how many salutations were deleted.
        try
        {
            var count = await Task.Run(() => Session.Salutations.DeleteAllAsync());
            await Task.Run(() => Session.Mail.ResetSentHistoryAsync());
            MessageBox.Show(this,
                L.T("{0:N0} gespeicherte Anreden gelöscht. Alle Empfänger gelten wieder als noch nie angeschrieben.",
                    count),
                L.T("Anrede- und Signaturdaten löschen"), MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anrede- und Signaturdaten löschen"), ex);
        }
    }

    private void mnuTemplates_Click(object sender, EventArgs e)
    {
        Compose.ManageTemplates(this);
    }

    private void mnuBooking_Click(object sender, EventArgs e)
    {
        using var dialog = new BookingDialog(Session);
        dialog.ShowDialog(this);
    }

    private void mnuBookingRequests_Click(object sender, EventArgs e)
    {
        using var dialog = new BookingRequestsDialog(Session);
        dialog.ShowDialog(this);
    }

    private async void mnuOptions_Click(object sender, EventArgs e)
    {
        using var dialog = new OptionsDialog(Session);
        // Options are reloaded only when the dialog closes with OK.
        if (dialog.ShowDialog(this) == DialogResult.OK) await ReloadOptionsAsync();
    }

    private async void mnuCompact_Click(object sender, EventArgs e)
    {
        // Only a SqliteMailStore can be compacted; other stores return silently.
        if (Session.Store is not SqliteMailStore file) return;
        Cursor = Cursors.WaitCursor;
        try
        {
            var before = new FileInfo(file.FilePath).Length;
            await file.CompactAsync();
            var after = new FileInfo(file.FilePath).Length;
            // Sizes are in MB (1048576 bytes each), for example 52428800 bytes shows as 50.0 MB.
            MessageBox.Show(this,
                L.T("Die Datendatei wurde komprimiert.{0}Vorher: {1:0.0} MB, nachher: {2:0.0} MB",
                    Environment.NewLine, before / 1048576.0, after / 1048576.0),
                L.T("Datendatei komprimieren"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Datendatei komprimieren"), ex);
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    private void mnuExit_Click(object sender, EventArgs e)
    {
        App.CloseAll();
    }

    private void mnuViewMail_Click(object sender, EventArgs e)
    {
        ShowModule(AppModule.Mail);
    }

    private void mnuViewCalendar_Click(object sender, EventArgs e)
    {
        ShowModule(AppModule.Calendar);
    }

    private void mnuViewContacts_Click(object sender, EventArgs e)
    {
        ShowModule(AppModule.Contacts);
    }

    private void mnuViewTasks_Click(object sender, EventArgs e)
    {
        ShowModule(AppModule.Tasks);
    }


    private void mnuViewNotes_Click(object sender, EventArgs e)
    {
        ShowModule(AppModule.Notes);
    }

    public async Task AlwaysLoadImagesAsync(string? senderAddress)
    {
        try
        {
            // Adds the sender to the trusted image senders, saves the options and notifies
            // listeners. A failure is shown to the user.
            Options.TrustImages(senderAddress);
            await Options.SaveAsync(Session.Store);
            OptionsChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Optionen speichern"), ex);
        }
    }

    /// <summary>
    /// Exactly one of the three entries is checked, matching the stored position.
    /// </summary>
    private void UpdateReadingPaneMenu()
    {
        mnuReadingRight.Checked = Options.ReadingPane == ReadingPanePosition.Right;
        mnuReadingBottom.Checked = Options.ReadingPane == ReadingPanePosition.Bottom;
        mnuReadingOff.Checked = Options.ReadingPane == ReadingPanePosition.Off;
    }

    private async Task SetReadingPaneAsync(ReadingPanePosition position)
    {
        // Changes the in-memory options, saves them, then updates the checks and raises
        // OptionsChanged so the views rearrange.
        Options.ReadingPane = position;
        await Options.SaveAsync(Session.Store);
        UpdateReadingPaneMenu();
        OptionsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void mnuReadingRight_Click(object sender, EventArgs e)
    {
        _ = SetReadingPaneAsync(ReadingPanePosition.Right);
    }

    private void mnuReadingBottom_Click(object sender, EventArgs e)
    {
        _ = SetReadingPaneAsync(ReadingPanePosition.Bottom);
    }

    private void mnuReadingOff_Click(object sender, EventArgs e)
    {
        _ = SetReadingPaneAsync(ReadingPanePosition.Off);
    }

    private void mnuListView_Click(object sender, EventArgs e)
    {
        // Customizing the list belongs to the mail view, so Mail is shown first.
        ShowModule(AppModule.Mail);
        mailModule.CustomizeListViewAsync();
    }

    private void mnuSyncAll_Click(object sender, EventArgs e)
    {
        // The label changes at once. The real status arrives later as a Status change in
        // OnChanges, which calls UpdateSyncStatus.
        lblSync.Text = L.T("Senden/Empfangen angefordert…");
        Session.RequestSyncAsync();
    }

    /// <summary>
    /// Builds a text report of profile, store, instance, sync owner, last full sync and pending
    /// count. One line follows per non-local account. At most ten failed pending operations are
    /// listed, each as kind, attempts and error, for example "  Send (3×): timeout".
    /// </summary>
    private async void mnuSyncStatus_Click(object sender, EventArgs e)
    {
        var info = await Session.Store.GetSettingAsync<SyncStatusInfo>("syncstatus");
        var accounts = await Session.Accounts.GetAllAsync();
        var pending = await Session.Store.QueryAsync<PendingOperation>(Collections.Pending, StoreQuery.All());
        var sb = new List<string>
        {
            L.T("Profil: {0}", Session.Profile.Name),
            "Speicher: " + Session.Store.Description,
            L.T("Diese Instanz: {0}", Session.InstanceId),
            L.T("Synchronisierung durch: {0}", Session.Coordinator.IsSyncOwner ? "diese Instanz" : info.OwnerDescription),
            L.T("Zuletzt vollständig: {0}", info.LastCompletedUtc?.ToLocalTime().ToString("g") ?? "–"),
            L.T("Ausstehende Aufträge: {0}", pending.Count),
            string.Empty
        };
        foreach (var account in accounts.Where(a => a.Kind != AccountKind.Local))
            sb.Add(account.DisplayName + ": " +
                   (account.NeedsLogin ? L.T("Anmeldung erforderlich")
                       : account.LastError.Length > 0 ? L.T("Fehler – ") + account.LastError
                       : "OK"));
        var failed = pending.Where(p => p.LastError.Length > 0).Take(10).ToList();
        if (failed.Count > 0)
        {
            sb.Add(string.Empty);
            sb.Add(L.T("Fehlgeschlagene Aufträge (werden wiederholt):"));
            sb.AddRange(failed.Select(p => $"  {p.Kind} ({p.Attempts}×): {p.LastError}"));
        }

        MessageBox.Show(this, string.Join(Environment.NewLine, sb), L.T(""), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void mnuHandbook_Click(object sender, EventArgs e)
    {
        // Opens the installed handbook with the shell's default viewer, or reports that it is
        // missing.
        var file = FirstStepsDialog.HandbookFile("IxneVio-Benutzerhandbuch.pdf");
        if (System.IO.File.Exists(file))
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
        else MessageBox.Show(this, L.T("Das Handbuch wurde nicht mitinstalliert."), L.T("Handbuch"),
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void mnuFirstSteps_Click(object sender, EventArgs e)
    {
        FirstStepsDialog.OpenPdf(this);
    }

    /// <summary>
    ///     Erste Schritte beim ersten Hauptfenster.
    ///     Im Demo-Modus oder mit gesetzter Einstellung gibt es keine Einblendung.
    /// </summary>
    internal async Task ShowFirstStepsAsync()
    {
        // No dialog in demo mode, when more than one window is open, when the user hid it, or once
        // the window is disposed.
        if (App.IsDemo || App.Windows.Count > 1 || Options.HideFirstSteps || IsDisposed) return;
        using var dialog = new FirstStepsDialog();
        dialog.ShowDialog(this);
        if (!dialog.DontShowAgain) return;
        try
        {
            // Aktuelle Optionen laden, damit nur diese Einstellung geändert wird.
            var options = await AppOptions.LoadAsync(Session.Store);
            options.HideFirstSteps = true;
            await options.SaveAsync(Session.Store);
            // Also updates the in-memory options, so later saves from this window keep the flag.
            Options.HideFirstSteps = true;
        }
        catch (Exception ex)
        {
            Log.Error("Erste Schritte: Einstellung speichern", ex);
        }
    }

    private void mnuLogFolder_Click(object sender, EventArgs e)
    {
        // Creates the folder first, so the shell never opens a missing path.
        Directory.CreateDirectory(Log.Folder);
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Log.Folder) { UseShellExecute = true });
    }

    private void mnuDataFolder_Click(object sender, EventArgs e)
    {
        // For file storage this is the folder of the data file; for other storage it is the
        // profile data folder.
        var folder = Session.Store is SqliteMailStore file
            ? Path.GetDirectoryName(file.FilePath)!
            : ProfileManager.DataFolder;
        Directory.CreateDirectory(folder);
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
    }

    private void mnuDemo_Click(object sender, EventArgs e)
    {
        App.StartDemo(this);
    }

    private void mnuLicense_Click(object sender, EventArgs e)
    {
        DcServices.Current.ShowLicense(this);
    }

    private void mnuSuggestion_Click(object sender, EventArgs e)
    {
        DcServices.Current.ShowSubmit(this, WelnoTix.Feedback.Client.FeedbackBoard.Suggestion);
    }

    private void mnuMySuggestions_Click(object sender, EventArgs e)
    {
        DcServices.Current.ShowMine(this, WelnoTix.Feedback.Client.FeedbackBoard.Suggestion);
    }

    /// <summary>
    /// Shows the votes entry only if voting is offered. The one-time prompt waits until the window
    /// has been shown, or has been disposed, and checks disposal again before prompting.
    /// </summary>
    private async Task ShowVotesMenuAsync()
    {
        var offered = await DcServices.Current.IsVotingOfferedAsync();
        if (IsDisposed) return;
        mnuVotes.Visible = offered;
        if (!offered || _votePromptDone) return;
        _votePromptDone = true;
        if (!Visible)
        {
            var shown = new TaskCompletionSource();
            Shown += (_, _) => shown.TrySetResult();
            Disposed += (_, _) => shown.TrySetResult();
            await shown.Task;
        }

        if (IsDisposed) return;
        await DcServices.Current.PromptOpenVotesAsync(this);
    }

    private void mnuVotes_Click(object sender, EventArgs e)
    {
        DcServices.Current.ShowVotes(this);
    }

    private void mnuSupport_Click(object sender, EventArgs e)
    {
        DcServices.Current.ShowSubmit(this, WelnoTix.Feedback.Client.FeedbackBoard.Support);
    }

    private void mnuMySupport_Click(object sender, EventArgs e)
    {
        DcServices.Current.ShowMine(this, WelnoTix.Feedback.Client.FeedbackBoard.Support);
    }

    private void mnuAbout_Click(object sender, EventArgs e)
    {
        using var dialog = new AboutDialog();
        dialog.ShowDialog(this);
    }

    /// <summary>Zeigt in der Leiste, dass eine neuere Version bereitsteht.</summary>
    public void ShowUpdateAvailable(ReleaseInfo? release)
    {
        // Kept for lblUpdate_Click; null hides the label.
        _update = release;
        lblUpdate.Visible = release is not null;
        if (release is null) return;
        lblUpdate.Text = L.T("Update auf {0} verfügbar", release.Version);
        lblUpdate.ToolTipText = L.T("Klicken, um IxneVio zu aktualisieren");
    }

    private ReleaseInfo? _update;

    private void lblUpdate_Click(object sender, EventArgs e)
    {
        if (_update is not null) ShowUpdateDialog(_update);
    }

    /// <summary>
    ///     Sucht auf Anforderung am Lizenzserver nach einer neueren Version.
    /// </summary>
    private async void mnuCheckUpdates_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(Session.LicenseApiUrl))
        {
            MessageBox.Show(this, L.T("Es ist kein Lizenzserver eingestellt (Datei → Optionen → Server)."),
                L.T("Nach Updates suchen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The entry is disabled during the check so checks cannot overlap. The finally block
        // re-enables it even when the error path returns.
        mnuCheckUpdates.Enabled = false;
        UseWaitCursor = true;
        ReleaseInfo? release;
        try
        {
            release = await UpdateCheck.GetReleaseAsync(Session.LicenseApiUrl);
        }
        catch (Exception ex)
        {
            Log.Error("Nach Updates suchen", ex);
            // A cancellation is reported as the server not answering; any other error shows its
            // message.
            var reason = ex is OperationCanceledException ? L.T("Der Lizenzserver antwortet nicht.") : ex.Message;
            MessageBox.Show(this, L.T("Die Suche nach Updates ist fehlgeschlagen:{0}{1}", Environment.NewLine, reason),
                L.T("Nach Updates suchen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        finally
        {
            UseWaitCursor = false;
            mnuCheckUpdates.Enabled = true;
        }

        // No release, or one that is not newer, counts as up to date.
        if (release is null || !UpdateCheck.IsNewer(release))
        {
            MessageBox.Show(this, L.T("Sie verwenden die neueste Version ({0}).", DialogHelper.AppVersion),
                L.T("Nach Updates suchen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The app context hears of the release before the dialog opens.
        App.ShowUpdateAvailable(release);
        ShowUpdateDialog(release);
    }

    /// <summary>
    /// If setup has started, all windows are closed so it can proceed. "Ignore" clears the update
    /// notice through the app context.
    /// </summary>
    private void ShowUpdateDialog(ReleaseInfo release)
    {
        using var dialog = new UpdateDialog(release, Session.LicenseApiUrl);
        var result = dialog.ShowDialog(this);
        if (dialog.SetupStarted)
        {
            // Der Assistent wartet im Hintergrund auf das Schließen aller Fenster.
            App.CloseAll();
            return;
        }

        if (result == DialogResult.Ignore) App.ShowUpdateAvailable(null);
    }

    // Fordert Aufmerksamkeit, wenn das Fenster nicht im Vordergrund ist.
    public void FlashIfInactive()
    {
        // Only flashes when this form is not the active one; the taskbar button flashes three
        // times.
        if (ActiveForm == this) return;
        var info = new FLASHWINFO
        {
            cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
            hwnd = Handle,
            dwFlags = 0x0002 | 0x0004 | 0x0008, // Taskleiste, bis das Fenster in den Vordergrund kommt
            uCount = 3
        };
        FlashWindowEx(ref info);
    }

    /// <summary>
    /// One file under the app data folder, shared by all profiles and windows.
    /// </summary>
    private static string PlacementPath => Path.Combine(ProfileManager.AppDataFolder, "window.json");

    /// <summary>
    /// Only the first window uses the saved placement. The saved size must be larger than 400×300
    /// and must overlap some screen's working area. Otherwise the window is placed at 5/6 of the
    /// primary working area, shifted 30 px per open window. Example: area 1920×1040 at 0,0 with one
    /// window open gives X 190, Y 116, size 1600×866.
    /// </summary>
    private void RestorePlacement()
    {
        try
        {
            if (System.IO.File.Exists(PlacementPath) && App.Windows.Count == 0)
            {
                var p = JsonSerializer.Deserialize<Placement>(System.IO.File.ReadAllText(PlacementPath));
                if (p is not null && p.Width > 400 && p.Height > 300)
                {
                    var bounds = new Rectangle(p.X, p.Y, p.Width, p.Height);
                    if (Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(bounds)))
                    {
                        Bounds = bounds;
                        if (p.Maximized) WindowState = FormWindowState.Maximized;
                        return;
                    }
                }
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
        }

        // Weitere Fenster versetzt am Bildschirm.
        var area = Screen.PrimaryScreen?.WorkingArea ?? new Rectangle(0, 0, 1280, 800);
        var offset = App.Windows.Count * 30;
        Bounds = new Rectangle(area.X + area.Width / 12 + offset, area.Y + area.Height / 12 + offset,
            area.Width * 5 / 6, area.Height * 5 / 6);
    }

    /// <summary>
    /// Serialized to and from window.json by System.Text.Json under these property names.
    /// </summary>
    private sealed class Placement
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Maximized { get; set; }
    }

    /// <summary>
    /// When maximized or minimized, RestoreBounds is stored, so the normal size survives. A
    /// minimized window is saved as not maximized. Demo mode saves nothing, and I/O errors are
    /// ignored.
    /// </summary>
    private void SavePlacement()
    {
        if (App.IsDemo) return;
        try
        {
            var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Directory.CreateDirectory(ProfileManager.AppDataFolder);
            System.IO.File.WriteAllText(PlacementPath, JsonSerializer.Serialize(new Placement
            {
                X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height,
                Maximized = WindowState == FormWindowState.Maximized
            }));
        }
        catch (IOException)
        {
        }
    }

    private void MainForm_Shown(object? sender, EventArgs e)
    {
        (_active as Control)?.Focus();
    }

    /// <summary>
    /// Vor dem Schließen: Fensterposition sichern und beim letzten Fenster auf Wunsch
    /// die gelöschten Elemente leeren.
    /// </summary>
    private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        SavePlacement();
        // Gelöschte Elemente leeren: nur beim letzten Fenster.
        if (App.Windows.Count == 1 && Options.EmptyTrashOnExit)
            try
            {
                // Waits at most ten seconds. If emptying takes longer, closing goes on while the
                // task keeps running.
                Task.Run(Session.Mail.EmptyTrashAsync).Wait(TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                Log.Error("Gelöschte Elemente leeren", ex);
            }
    }

    /// <summary>
    /// A static event, so one subscription serves every main window in the process.
    /// </summary>
    public static void RegisterHelpTopics()
    {
        WinFormExtender.HelpTopicOpening += OnHelpTopicOpening;
    }

    /// <summary>
    /// A topic of another visible form is left to that form. Otherwise the first visible main
    /// window handles it and marks it handled.
    /// </summary>
    private static void OnHelpTopicOpening(object? sender, HelpTopicOpeningEventArgs e)
    {
        if (e.FormName != "MainForm" &&
            Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Name == e.FormName)) return;
        var main = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible && !f.IsDisposed);
        if (main is null) return;
        e.Handled = true;
        main.OpenHelpTopic(e.FormName, e.ControlName);
    }

    /// <summary>
    /// A main-window topic shows the module that holds the named control, then restores and
    /// activates the window. A dialog topic clicks the menu item that opens that dialog, posted so
    /// the help event returns first. Hidden or disabled items, and unknown names, are skipped.
    /// </summary>
    private void OpenHelpTopic(string formName, string controlName)
    {
        if (formName == "MainForm")
        {
            ShowModuleOf(controlName);
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate();
            return;
        }

        ToolStripMenuItem? item = formName switch
        {
            "AccountsDialog" or "FirstRunDialog" or "AccountEditDialog" or "AccountTransferDialog"
                or "AdminConsentDialog" => mnuAccounts,
            "AutoReplyDialog" => mnuAutoReply,
            "RuleEditDialog" or "PhoneSourceDialog" or "PhoneLookupRuleDialog" or "AreaCodesDialog"
                or "RulesDialog" => mnuRules,
            "CategoriesDialog" => mnuCategories,
            "SignatureManagerDialog" => mnuSignatures,
            "SalutationDataDialog" => mnuSalutations,
            "TemplateManagerDialog" or "TemplateStorageDialog" => mnuTemplates,
            "BookingDialog" => mnuBooking,
            "BookingRequestsDialog" => mnuBookingRequests,
            "ImageSendersDialog" or "OptionsDialog" or "LinkProtocolsDialog" => mnuOptions,
            "OutlookImportDialog" => mnuImportOutlook,
            "SettingsTransferDialog" => mnuImportSettings,
            "AboutDialog" => mnuAbout,
            "LicenseKeyDialog" or "LicenseDialog" => mnuLicense,
            "SuggestionSubmitForm" => mnuSuggestion,
            "SuggestionListForm" or "SuggestionDetailForm" => mnuMySuggestions,
            "SuggestionVotesForm" => mnuVotes,
            "NewMailForm" => mnuNewMail,
            "AppointmentForm" or "RecurrenceDialog" => mnuNewAppointment,
            "ContactForm" => mnuNewContact,
            "TaskForm" => mnuNewTask,
            "NoteForm" => mnuNewNote,
            _ => null
        };
        if (item is null || !item.Enabled || !item.Available) return;
        BeginInvoke(new Action(item.PerformClick));
    }

    private void ShowModuleOf(string controlName)
    {
        if (controlName.Length == 0) return;
        // Finds the control anywhere in the window by name and walks up its parents to the first
        // module view. If there is none, nothing changes.
        for (var control = Controls.Find(controlName, true).FirstOrDefault(); control is not null; control = control.Parent)
            if (control is IModuleView view)
            {
                ShowModule(view.Module);
                return;
            }
    }
}
