/*
 * Runs one profile session as a WinForms application context: it owns the open main windows and
 * passes session events to them. The constructor wires the change, role and reminder events and
 * applies the saved colours. It then opens the first main window and either starts demo mode or
 * starts sync coordination, the update timer, the open-request and API channels and the first-run
 * dialog. Events from other threads (changes, role changes, new mail, rule commands, login
 * requests) reach the UI thread through OnUi or the captured context _ui before any form is
 * touched. The tray icon and the reminder timer are active only while this instance owns
 * synchronisation.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.UI.Demo;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

public sealed class IxneVioAppContext : ApplicationContext, ISyncHost
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed context.
    /// </summary>
    public static IxneVioAppContext? Current { get; private set; }
    static System.Drawing.Icon? _icon;
    /// <summary>
    /// The icon is loaded on first access and then cached in _icon.
    /// </summary>
    public static System.Drawing.Icon WindowIcon => _icon ??= LoadIcon();

    /// <summary>
    /// Tries IxneVio.ico next to the executable, then the executable's associated icon, then the
    /// generic system icon; any exception while loading also falls back to the system icon.
    /// </summary>
    static System.Drawing.Icon LoadIcon()
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "IxneVio.ico");
            if (File.Exists(path)) return new System.Drawing.Icon(path);
            return System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? System.Drawing.SystemIcons.Application;
        }
        catch (Exception) { return System.Drawing.SystemIcons.Application; }
    }

    public ProfileSession Session { get; }
    public AppSettings Settings { get; }
    public ComposeService Compose { get; }
    public TemplateService Templates { get; }
    public bool IsDemo { get; }
    /// <summary>
    /// Returns the same list instance that OpenMainWindow and the FormClosed handler change, so
    /// callers see later additions and removals.
    /// </summary>
    public IReadOnlyList<MainForm> Windows => _windows;

    readonly List<MainForm> _windows = new();
    readonly SynchronizationContext _ui;
    /// <summary>
    /// Fires every 20 seconds, but it is started only in OnRoleChanged when this instance becomes
    /// sync owner.
    /// </summary>
    readonly System.Windows.Forms.Timer _reminderTimer = new() { Interval = 20000 };
    /// <summary>
    /// Earliest time passed to ItemService.RemindersReady; OnRoleChanged sets it when this instance
    /// takes over synchronisation.
    /// </summary>
    DateTime _remindersFromUtc;
    /// <summary>
    /// The first tick comes 15 seconds after start; CheckForUpdateAsync then raises the interval to
    /// one hour.
    /// </summary>
    readonly System.Windows.Forms.Timer _updateTimer = new() { Interval = 15000 };
    /// <summary>
    /// MinValue makes the first interval comparison in CheckForUpdateAsync pass.
    /// </summary>
    DateTime _lastUpdateCheckUtc = DateTime.MinValue;
    bool _checkingUpdate;
    NotifyIcon? _tray;
    ReminderForm? _reminderForm;
    /// <summary>
    /// Handle of the main window activated last; HandleOpen, ShowItem and the tray's new-mail entry
    /// use it to choose the target window.
    /// </summary>
    nint _ownerHandle;
    DemoController? _demo;
    /// <summary>
    /// Used as a concurrent set of account ids (the byte value is ignored), so each account has at
    /// most one login prompt pending.
    /// </summary>
    readonly ConcurrentDictionary<string, byte> _loginPrompts = new();
    readonly OpenRequestChannel? _openChannel;
    readonly ApiChannel? _apiChannel;
    readonly IDisposable _exitListener;

    public IxneVioAppContext(ProfileSession session, AppSettings settings, StartOptions options)
    {
        Current = this;
        Session = session;
        Settings = settings;
        IsDemo = options.Demo;
        DcServices.UseLicenseServer(session.LicenseApiUrl);
        Templates = new TemplateService(session);
        Compose = new ComposeService(session, Templates);
        // Outside a UI context a fresh WindowsFormsSynchronizationContext is used, so posts to _ui
        // still have a target.
        _ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();

        session.Changes.Changed += OnChanges;
        session.Coordinator.RoleChanged += OnRoleChanged;
        // Reminders are checked once after the startup PIM sync and then on every tick of the
        // reminder timer.
        session.Coordinator.StartupPimSyncCompleted += async (_, _) => await CheckRemindersAsync();
        _reminderTimer.Tick += async (_, _) => await CheckRemindersAsync();

        // The options load runs on a pool thread and is blocked on here, so its continuations do
        // not need this thread. A failure is only logged and startup continues.
        try { Theme.ApplySettings(Task.Run(() => AppOptions.LoadAsync(session.Store)).GetAwaiter().GetResult().Colors); }
        catch (Exception ex) { Log.Error("Farben anwenden", ex); }
        var window = OpenMainWindow(options.Module);
        // Registers the first window as the context's main form; the FormClosed handler in
        // OpenMainWindow moves this role to another open window.
        MainForm = window;
        // When another instance signals an update, CloseForUpdate runs on the UI thread.
        _exitListener = UpdateCheck.ListenForExit(() => OnUi(CloseForUpdate));

        // In demo mode nothing else starts: no sync coordinator, update timer, open or API
        // channel, and no first-run dialog.
        if (IsDemo)
        {
            // BeginInvoke defers the demo start until the Shown event has finished.
            window.Shown += (_, _) =>
                window.BeginInvoke(() =>
                {
                    if (options.DemoAutoRun)
                    {
                        _demo = new DemoController(window);
                        _demo.RunOnceAndExit(options.DemoNarration);
                    }
                    else
                        StartDemo(window);
                });
        }
        else
        {
            // Starts coordination with this object as ISyncHost; ownership changes come back
            // through OnRoleChanged.
            session.Coordinator.Start(this);
            _updateTimer.Tick += async (_, _) => await CheckForUpdateAsync();
            // The tick handler is always attached, but the timer runs only under the Auto update
            // policy.
            if (UpdateCheck.Policy(settings) == UpdatePolicy.Auto) _updateTimer.Start();
            // Start arguments forwarded by another process are parsed and handled on the UI thread
            // with forwarded set.
            _openChannel = OpenRequestChannel.Listen(args =>
                OnUi(() => HandleOpen(StartOptions.Parse(args), forwarded: true)));
            _apiChannel = ApiChannel.Listen(HandleApiRequestAsync);
            // Runs in the background without being awaited; the method logs its own errors.
            _ = Task.Run(ProcessPendingProposalsAsync);
            if (options.HasOpenRequest)
                window.BeginInvoke(() => HandleOpen(options, forwarded: false));
            if (Program.LicenseReminderDue)
            {
                // The static flag is cleared before the dialog is queued, so the licence reminder
                // is shown once.
                Program.LicenseReminderDue = false;
                window.Shown += (_, _) => window.BeginInvoke(() =>
                    DcServices.Current.ShowLicense(window));
            }
            // The window stays disabled while the accounts dialog runs. If that dialog returns
            // false the application exits; otherwise the first-steps view follows.
            window.Shown += (_, _) => window.BeginInvoke(async () =>
            {
                window.Enabled = false;
                if (!await AccountsDialog.ShowFirstRunIfNeededAsync(window, session))
                {
                    Application.Exit();
                    return;
                }
                window.Enabled = true;
                await window.ShowFirstStepsAsync();
            });
        }
    }

    /// <summary>
    /// Does nothing when demos are not allowed. A normal instance launches a separate demo instance
    /// instead, and a demo instance reuses one controller.
    /// </summary>
    public void StartDemo(MainForm window)
    {
        if (!Settings.AllowDemo) return;
        if (!IsDemo) { DemoMode.LaunchNewInstance(); return; }
        _demo ??= new DemoController(window);
        _demo.ShowStartDialog();
    }

    // ---- Schnittstelle für andere Programme: Terminvorschlag anbieten --------

    Task<DcLinkResponse> HandleApiRequestAsync(DcLinkRequest request)
    {
        // Only two commands are understood: proposalsSent runs on the calling thread,
        // proposeMeeting is moved to the UI thread, and any other command returns an error
        // response.
        if (request.Command == "proposalsSent") return ProposalsSentAsync(request);
        if (request.Command != "proposeMeeting")
            return Task.FromResult(new DcLinkResponse { Error = L.T("Unbekannte Anfrage „{0}“.", request.Command) });
        // RunContinuationsAsynchronously keeps the caller's continuation from running inline on
        // the UI thread inside SetResult. An exception from the dialog becomes an error response,
        // not a faulted task.
        var tcs = new TaskCompletionSource<DcLinkResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        OnUi(() =>
        {
            try { tcs.SetResult(ProposeMeetingOnUi(request)); }
            catch (Exception ex)
            {
                Log.Error("Terminvorschläge für ein anderes Programm", ex);
                tcs.SetResult(new DcLinkResponse { Error = ex.Message });
            }
        });
        return tcs.Task;
    }

    /// <summary>
    /// Refuses in demo mode; otherwise shows the meeting suggestion dialog modally and returns
    /// Cancelled, or Ok with the dialog's Html and ProposalId.
    /// </summary>
    DcLinkResponse ProposeMeetingOnUi(DcLinkRequest request)
    {
        if (IsDemo)
            return new DcLinkResponse
                { Error = L.T("Im Demo-Profil sind keine Terminvorschläge für andere Programme möglich.") };
        var recipients = request.To.Select(r => new EmailContact { Email = r.Email, Name = r.Name }).ToList();
        using var dialog = new MeetingSuggestionDialog(Session, request.Subject, recipients);
        // Bildschirmmittig, im Vordergrund und in der Taskleiste
        dialog.StartPosition = FormStartPosition.CenterScreen;
        dialog.ShowInTaskbar = true;
        dialog.TopMost = true;
        dialog.Shown += (_, _) => dialog.Activate();
        if (dialog.ShowDialog() != DialogResult.OK)
            return new DcLinkResponse { Cancelled = true };
        return new DcLinkResponse { Ok = true, Html = dialog.Html, ProposalId = dialog.ProposalId };
    }

    /// <summary>
    /// Keeps only the request ids that belong to proposals stored in this profile. For example, ids
    /// {a, b, c} with only b stored marks just b; with no match it returns an error.
    /// </summary>
    async Task<DcLinkResponse> ProposalsSentAsync(DcLinkRequest request)
    {
        var known = (await MeetingProposalList.LoadAsync(Session.Store)).Items
            .Select(p => p.Id).ToHashSet();
        var ids = request.ProposalIds.Where(known.Contains).ToList();
        if (ids.Count == 0)
            return new DcLinkResponse { Error = L.T("Die Terminvorschläge gehören nicht zu diesem Profil.") };
        await ComposeLogic.MarkProposalsSentAsync(Session, request.Subject,
            request.To.Select(r => (r.Email, r.Name)),
            request.Cc.Select(r => (r.Email, r.Name)), ids);
        Log.Info("Terminvorschläge aus einem anderen Programm gesendet: " + string.Join(", ", ids));
        return new DcLinkResponse { Ok = true };
    }

    // Gemerkte Meldungen anderer Programme bearbeiten, deren Vorschläge zu diesem Profil gehören
    async Task ProcessPendingProposalsAsync()
    {
        try
        {
            // TakePending receives a filter that selects requests with at least one known id.
            // ProposalsSentAsync filters each request again, and an exception ends the loop and is
            // logged.
            var known = (await MeetingProposalList.LoadAsync(Session.Store)).Items
                .Select(p => p.Id).ToHashSet();
            foreach (var request in IxneVioLink.TakePending(
                r => r.ProposalIds.Any(known.Contains)))
                await ProposalsSentAsync(request);
        }
        catch (Exception ex) { Log.Error("Gemerkte Terminvorschläge anderer Programme", ex); }
    }

    // Start mit vorgeöffneter Datei oder E-Mail-Entwurf (Doppelklick, "Öffnen mit",
    // mailto:/MAPI) – in einem bereits laufenden Programm wird das Fenster nach vorn
    // geholt und der Entwurf darin geöffnet
    public void HandleOpen(StartOptions options, bool forwarded)
    {
        // The target is the last activated main window, or else the first one; without any window
        // the request is dropped.
        var window = _windows.FirstOrDefault(w => w.Handle == _ownerHandle) ?? _windows.FirstOrDefault();
        if (window == null) return;
        // A forwarded start without anything to open only brings the window forward.
        if (forwarded && !options.HasOpenRequest) { ActivateWindow(); return; }
        // mailto, MAPI and files can all be present and each is handled; the compose calls and
        // file opens are started but not awaited.
        if (options.Mailto != null) Compose.NewFromMailtoAsync(window, options.Mailto);
        if (options.MapiRequest != null) Compose.NewFromMapiAsync(window, options.MapiRequest);
        foreach (var file in options.Files) _ = OpenFileAsync(window, file);
    }

    /// <summary>
    /// Chooses the action by the lower-cased extension, and other extensions are ignored. Any
    /// exception is shown with the file name.
    /// </summary>
    async Task OpenFileAsync(MainForm window, string path)
    {
        try
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".eml":
                {
                    var msg = new MessageWindow();
                    msg.InitializeFile(window, path);
                    msg.Show();
                    msg.Activate();
                    break;
                }
                case ".ics":
                    CalendarInvitations.Handle(window, Session, await File.ReadAllTextAsync(path));
                    break;
                case ".vcf" or ".vcard":
                    await OpenVCardAsync(window, path);
                    break;
            }
        }
        catch (Exception ex) { Program.ShowError(L.T("Datei öffnen – ") + Path.GetFileName(path), ex); }
    }

    async Task OpenVCardAsync(MainForm window, string path)
    {
        // An empty file and a missing default contacts folder both give the same "no contacts"
        // message.
        var contacts = VCardConverter.ImportVCard(VCardConverter.ReadText(path));
        var folder = await Session.Items.GetDefaultFolderAsync(FolderKind.Contacts);
        if (contacts.Count == 0 || folder == null)
        {
            MessageBox.Show(window, L.T("Die Datei enthält keine Kontakte."),
                L.T("vCard öffnen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Up to five contacts open as unsaved forms; six or more are saved directly after a
        // confirmation.
        if (contacts.Count <= 5)
        {
            // wenige Kontakte: offen zur Bearbeitung (§10.4), erst mit „Speichern&Schließen“ gespeichert
            foreach (var contact in contacts)
            {
                // Each contact gets a fresh id and the default contacts folder and its account,
                // with no remote id.
                contact.Id = StoreItem.NewId();
                contact.FolderId = folder.Id;
                contact.AccountId = folder.AccountId;
                contact.RemoteId = null;
                var form = new ContactForm(window, contact, isNew: true);
                form.Show();
                form.Activate();
            }
            return;
        }
        if (MessageBox.Show(window,
                L.T("Die Datei enthält {0} Kontakte. In den Ordner „{1}“ importieren?", contacts.Count, folder.Name),
                L.T("vCard öffnen"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
            return;
        foreach (var contact in contacts)
        {
            contact.Id = StoreItem.NewId();
            contact.FolderId = folder.Id;
            contact.AccountId = folder.AccountId;
            contact.RemoteId = null;
            // A failing save ends the loop, and its exception reaches the handler in
            // OpenFileAsync.
            await Session.Items.SaveContactAsync(contact);
        }
        // Runs only after all contacts are saved, so the address book is rebuilt with them.
        Compose.InvalidateAddressBook();
        MessageBox.Show(window, L.T("{0} Kontakte importiert.", contacts.Count),
            L.T("vCard öffnen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // ---- Hauptfenster ---------------------------------------------------------

    public MainForm OpenMainWindow(AppModule module = AppModule.Mail)
    {
        var form = new MainForm();
        form.Initialize(this, module);
        // When the last window closes, the message loop ends. If the closed window was MainForm,
        // the first remaining window takes over.
        form.FormClosed += (_, _) =>
        {
            _windows.Remove(form);
            if (_windows.Count == 0) ExitThread();
            else if (MainForm == form) MainForm = _windows[0];
        };
        // Activation updates _ownerHandle, which later requests use to choose their target window.
        form.Activated += (_, _) => _ownerHandle = form.Handle;
        // A window opened after an update was found shows the notice as well.
        if (AvailableUpdate != null)
            form.ShowUpdateAvailable(AvailableUpdate);
        _windows.Add(form);
        form.Show();
        // The new window becomes the owner before any activation happens.
        _ownerHandle = form.Handle;
        return form;
    }

    public void ShowItem(AppModule module, string itemId)
    {
        // Restores a minimised window before activating it and showing the item.
        var window = _windows.FirstOrDefault(w => w.Handle == _ownerHandle) ?? _windows.FirstOrDefault();
        if (window == null) return;
        if (window.WindowState == FormWindowState.Minimized) window.WindowState = FormWindowState.Normal;
        window.Activate();
        window.ShowItem(module, itemId);
    }

    public void OnUi(Action action)
    {
        // The first live window picks the thread. From another thread the action is queued with
        // BeginInvoke; with no window and no current context it is posted to _ui; otherwise it
        // runs at once.
        var form = _windows.FirstOrDefault(w => w.IsHandleCreated && !w.IsDisposed);
        if (form != null && form.InvokeRequired) form.BeginInvoke(action);
        else if (form == null && SynchronizationContext.Current == null) _ui.Post(_ => action(), null);
        else action();
    }

    void OnChanges(object? sender, IReadOnlyList<ChangeEntry> changes)
    {
        // If called off the UI thread, it queues itself there through OnUi and returns.
        if (_windows.FirstOrDefault(w => w.IsHandleCreated)?.InvokeRequired == true)
        {
            OnUi(() => OnChanges(sender, changes));
            return;
        }
        // A change in the contacts collection rebuilds the address book used by compose.
        if (changes.Any(c => c.Collection == Collections.Contacts.Name))
            Compose.InvalidateAddressBook();
        // The loop runs over a copy, so windows closing during updates do not break it. An error
        // in one window is logged and the other windows are still updated.
        foreach (var window in _windows.ToList())
        {
            try { window.OnChanges(changes); }
            catch (Exception ex) { Log.Error("Aktualisieren der Anzeige", ex); }
        }
    }

    void OnRoleChanged(object? sender, EventArgs e)
    {
        // Queues itself on the UI thread in the same way as OnChanges.
        if (_windows.FirstOrDefault(w => w.IsHandleCreated)?.InvokeRequired == true)
        {
            OnUi(() => OnRoleChanged(sender, e));
            return;
        }
        var isOwner = Session.Coordinator.IsSyncOwner;
        Log.Info(isOwner ? "Diese Instanz synchronisiert." : "Eine andere Instanz synchronisiert.");
        if (isOwner)
        {
            _tray ??= CreateTray();
            _tray.Visible = true;
            // Reminders are held back for ItemService.ReminderMaxStartDelay after this instance
            // becomes owner.
            _remindersFromUtc = DateTime.UtcNow + ItemService.ReminderMaxStartDelay;
            _reminderTimer.Start();
        }
        else
        {
            // When another instance takes over, the tray is hidden, the reminder timer stops and
            // any open reminder form closes.
            if (_tray != null) _tray.Visible = false;
            _reminderTimer.Stop();
            _reminderForm?.Close();
        }
        foreach (var window in _windows) window.UpdateSyncStatus();
    }

    /// <summary>
    /// Built once, on the first move to ownership. "New mail" uses the owner window or the first
    /// window; a balloon click opens the single notified message or else activates a window.
    /// </summary>
    NotifyIcon CreateTray()
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add(L.T("Öffnen"), AppIcons.Small(AppIcon.Mail), (_, _) => ActivateWindow());
        menu.Items.Add(L.T("Neue E-Mail"), AppIcons.Small(AppIcon.NewMail),
            (_, _) => Compose.NewMessageAsync(_windows.FirstOrDefault(w => w.Handle == _ownerHandle) ?? _windows.FirstOrDefault()!));
        menu.Items.Add("Senden/Empfangen", AppIcons.Small(AppIcon.Sync),
            (_, _) => Session.RequestSyncAsync());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(L.T("Beenden"), null, (_, _) => CloseAll());
        Theme.Apply(menu);
        var tray = new NotifyIcon
        {
            Icon = WindowIcon,
            Text = L.T("IxneVio – ") + Session.Profile.Name,
            ContextMenuStrip = menu,
        };
        tray.DoubleClick += (_, _) => ActivateWindow();
        tray.BalloonTipClicked += (_, _) =>
        {
            if (_lastNotified != null) ShowItem(AppModule.Mail, _lastNotified.Id);
            else ActivateWindow();
        };
        return tray;
    }

    /// <summary>
    /// Always uses the first window, not the last activated one.
    /// </summary>
    void ActivateWindow()
    {
        var form = _windows.FirstOrDefault();
        if (form == null) return;
        if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
        form.Activate();
    }

    public void CloseAll()
    {
        // The loop runs over a copy because each Close removes the window from _windows in its
        // FormClosed handler.
        foreach (var window in _windows.ToList()) window.Close();
    }

    // Update in einer zweiten Instanz bestätigt: zuerst die übrigen offenen
    // Fenster schließen – bleibt eines davon offen, bleiben auch die Hauptfenster.
    void CloseForUpdate()
    {
        // The loop runs over a snapshot because closing forms changes Application.OpenForms.
        Log.Info("Update in einer anderen Instanz: IxneVio wird beendet");
        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
        {
            if (!_windows.Contains(form) && form.Visible && !form.IsDisposed) form.Close();
        }
        if (Application.OpenForms.Cast<Form>().Any(f => !_windows.Contains(f) && f.Visible && !f.IsDisposed))
            return;
        CloseAll();
    }

    // ---- Update-Hinweis -------------------------------------------------------

    public ReleaseInfo? AvailableUpdate { get; private set; }

    public void ShowUpdateAvailable(ReleaseInfo release)
    {
        // Stored so that windows opened later show it too.
        AvailableUpdate = release;
        foreach (var window in _windows) window.ShowUpdateAvailable(release);
    }

    async Task CheckForUpdateAsync()
    {
        // After the first tick, the timer fires every hour.
        _updateTimer.Interval = 3600000;
        if (!UpdateCheck.AutoCheckActive(Settings)) return;
        // Returns early while a check is running or if the last successful check is newer than
        // UpdateCheck.Interval.
        if (_checkingUpdate || DateTime.UtcNow - _lastUpdateCheckUtc < UpdateCheck.Interval) return;
        _checkingUpdate = true;
        try
        {
            var release = await Task.Run(() => UpdateCheck.GetReleaseAsync(Session.LicenseApiUrl));
            // Set only after a successful fetch, so a failed fetch is tried again on the next
            // tick.
            _lastUpdateCheckUtc = DateTime.UtcNow;
            if (release != null && UpdateCheck.IsNewer(release) && !UpdateCheck.IsSkipped(release))
            {
                Log.Info($"Update-Prüfung: Version {release.Version} verfügbar (installiert {UpdateCheck.CurrentVersion})");
                ShowUpdateAvailable(release);
            }
        }
        catch (Exception ex) { Log.Error("Update-Prüfung", ex); }
        finally { _checkingUpdate = false; }
    }

    // ---- Erinnerungen ---------------------------------------------------------

    async Task CheckRemindersAsync()
    {
        // Does nothing until RemindersReady allows it for _remindersFromUtc. The options are
        // reloaded on every check.
        if (!ItemService.RemindersReady(Session, _remindersFromUtc)) return;
        try
        {
            var settings = await AppOptions.LoadAsync(Session.Store);
            var due = await Session.Items.GetDueRemindersAsync(
                DateTime.UtcNow, settings.AppointmentReminders, settings.TaskReminders);
            // With nothing due, any open reminder form closes.
            if (due.Count == 0) { _reminderForm?.Close(); return; }
            if (_reminderForm == null || _reminderForm.IsDisposed)
            {
                // nicht bei einem offenen Dialog stören
                if (Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible)) return;
                // A new form is opened only when no modal dialog is visible, and the next tick
                // tries again. Only a new form plays the sound; an open form is just updated.
                _reminderForm = new ReminderForm();
                // Clearing the field lets the next due reminders open a new form.
                _reminderForm.FormClosed += (_, _) => _reminderForm = null;
                _reminderForm.SetReminders(due);
                _reminderForm.Show();
                _ = Task.Run(() => System.Media.SystemSounds.Asterisk.Play());
            }
            else
                _reminderForm.SetReminders(due);
        }
        catch (Exception ex) { Log.Error("Erinnerungen", ex); }
    }

    // ---- Benachrichtigung -----------------------------------------------------

    /// <summary>Zuletzt aktives Hauptfenster der Anwendung.</summary>
    public nint OwnerWindowHandle => _ownerHandle;

    /// <summary>Mit der Regel hinterlegte Befehle – am UI-Thread, im synchronisierenden Prozess.</summary>
    public void OnRuleCommands(MailAccount account, IReadOnlyList<PreparedCommand> commands)
    {
        // Sync ownership is checked again when the post runs. The first live window may be null
        // and is passed on as is.
        _ui.Post(async _ =>
        {
            if (!Session.Coordinator.IsSyncOwner) return;
            try
            {
                await ExternalCommandUi.RunPreparedAsync(
                    _windows.FirstOrDefault(w => w.IsHandleCreated && !w.IsDisposed), Session, commands);
            }
            catch (Exception ex) { Log.Error("Externe Befehle aus Regeln", ex); }
        }, null);
    }

    public void OnNewMail(MailAccount account, IReadOnlyList<MailItem> messages, IReadOnlyList<string> sounds)
    {
        // Skipped without a tray or without ownership; if loading the options fails, defaults are
        // used.
        _ui.Post(async _ =>
        {
            if (_tray == null || !Session.Coordinator.IsSyncOwner) return;
            AppOptions settings;
            try { settings = await AppOptions.LoadAsync(Session.Store); }
            catch (Exception ex) { Log.Error("Optionen laden", ex); settings = new AppOptions(); }
            // Regelton löst allein aus; eine Regel ohne Ton erzeugt kein Tonsignal (§11.3)
            if (sounds.Count > 0) NewMailSound.PlayFiles(sounds);
            else if (settings.PlaySound && messages.Count > 0) NewMailSound.PlayDefault();
            // Sounds can play for an empty list, but flashing and notifications need at least one
            // message.
            if (messages.Count == 0) return;
            foreach (var window in _windows) window.FlashIfInactive();
            if (!settings.DesktopNotification) return;
            // One message keeps a reference for a balloon click; more than one clears it. For
            // example, five messages give the title with count 5 and lines for the first three.
            _lastNotified = messages.Count == 1 ? messages[0] : null;
            var first = messages[0];
            var title = messages.Count == 1
                ? first.FromDisplay
                : L.T("{0} neue Nachrichten", messages.Count);
            var text = messages.Count == 1
                ? (string.IsNullOrWhiteSpace(first.Subject) ? L.T("(kein Betreff)") : first.Subject)
                : string.Join(Environment.NewLine, messages.Take(3).Select(m => m.FromDisplay + ": " + m.Subject));
            // The text is cut to 250 characters and the balloon is shown with a 6000 ms timeout.
            _tray.ShowBalloonTip(6000, title, HtmlUtil.Truncate(text, 250), ToolTipIcon.None);
        }, null);
    }

    /// <summary>
    /// Read by the tray's balloon click handler.
    /// </summary>
    MailItem? _lastNotified;

    public Task<bool> RequestLoginAsync(MailAccount account, string reason)
    {
        // A second request for an account with a pending prompt gets false at once.
        if (!_loginPrompts.TryAdd(account.Id, 0)) return Task.FromResult(false);
        var tcs = new TaskCompletionSource<bool>();
        _ui.Post(async _ =>
        {
            // Errors become false, and the finally step clears the account so that later requests
            // can prompt again.
            try { tcs.TrySetResult(await PromptLoginAsync(account, reason)); }
            catch (Exception ex) { Log.Error("Anmeldung", ex); tcs.TrySetResult(false); }
            finally { _loginPrompts.TryRemove(account.Id, out byte _); }
        }, null);
        return tcs.Task;
    }

    /// <summary>Anmelde-Ablauf für das Konto mit den Dialogen dieser Anwendung.</summary>
    public Task<bool> PromptLoginAsync(MailAccount account, string reason)
        => new LoginFlow(Session, Settings, new WinFormsLoginPrompts(this)).PromptAsync(account, reason);

    // ---- Google Meet (Termine einladen) ---------------------------------------

    public Task<List<MailAccount>> GetGoogleMeetAccountsAsync()
        => GoogleMeet.AccountsAsync(Session, Settings);

    /// <summary>
    /// OpenBrowser is passed in for the browser login step.
    /// </summary>
    public Task<string> CreateGoogleMeetAsync(MailAccount account, Action? loginStarted, CancellationToken ct)
        => GoogleMeet.CreateAsync(Session, Settings, account, OpenBrowser, loginStarted, ct);

    /// <summary>
    /// UseShellExecute hands the URL to the shell, which opens it in the default browser.
    /// </summary>
    static void OpenBrowser(string url) =>
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    ///<inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _reminderTimer.Dispose();
            _updateTimer.Dispose();
            _openChannel?.Dispose();
            _apiChannel?.Dispose();
            _exitListener.Dispose();
            // The tray icon is hidden before it is disposed.
            if (_tray != null) { _tray.Visible = false; _tray.Dispose(); }
        }
        base.Dispose(disposing);
    }
}
