/*
 * Lists the profile's mail accounts and lets the user create, edit, rename, remove, reorder, log
 * in, sync, mark as default and transfer them. Load builds the icon list, subscribes to the
 * session's change feed and fills the list through ReloadAsync. Most actions share one sequence:
 * SetBusy(true), a call into the account service, ReloadAsync with the account id so the same row
 * stays selected, then SetBusy(false) in a finally block. Change notifications for the accounts
 * collection restart a short timer, so a burst of changes ends in a single reload, which is
 * skipped while an action is busy. A static entry point repeats a first-run setup loop until the
 * profile has at least one non-local account.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Kontoeinstellungen für das Profil: Neu / Ändern / Entfernen / Reihenfolge.</summary>
public partial class AccountsDialog : Form
{
    /// <summary>
    /// Null only when the parameterless constructor is used without a session; every handler checks
    /// for this and returns early.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// When true, the Shown handler opens the new-account wizard right away.
    /// </summary>
    private readonly bool _firstRun;
    /// <summary>
    /// True while an account action is awaiting. UpdateButtons disables the actions, and the timer
    /// tick skips its reload, so the list is not rebuilt halfway through an operation.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Debounce timer: each accounts change restarts it, so the reload runs 300 ms after the last
    /// change. For example, three changes 100 ms apart give one reload 300 ms after the third.
    /// </summary>
    private readonly System.Windows.Forms.Timer _reloadTimer = new() { Interval = 300 };
    /// <summary>
    /// Owned by this form. FormClosed detaches it from the list view before disposing it.
    /// </summary>
    private readonly ImageList _images = new();

    /// <summary>Account, der beim letzten Laden als Standardkonto galt.</summary>
    private string? _defaultAccountId;

    public AccountsDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public AccountsDialog(ProfileSession session) : this()
    {
        _session = session;
    }

    /// <summary>
    /// Replaces the title and info text set in the base constructor. Each replacement goes through
    /// L.T on its own.
    /// </summary>
    public AccountsDialog(ProfileSession session, bool firstRun) : this(session)
    {
        _firstRun = firstRun;
        if (firstRun)
        {
            Text = L.T("Willkommen bei IxneVio");
            lblInfo.Text = L.T("Willkommen! Bitte legen Sie zuerst Ihr E-Mail-Konto an (Neu):");
        }
    }

    /// <summary>Zeigt beim ersten Start dieses Profils den Einrichtungsdialog, bis ein E-Mail-Konto vorhanden ist.</summary>
    public static async Task<bool> ShowFirstRunIfNeededAsync(Form owner, ProfileSession session)
    {
        // Each round shows FirstRunDialog and then the dialog for the chosen path, and checks
        // again for a non-local account. If there is still none, a Yes/No question decides whether
        // to loop again, and No returns false. Example: the user picks Account, cancels the wizard
        // and answers Yes, so FirstRunDialog appears again. A disposed owner also returns false.
        // Any exception is shown and returns true, so the caller carries on.
        try
        {
            while (!(await session.Accounts.GetAllAsync())
                .Any(a => a.Kind != AccountKind.Local))
            {
                if (owner.IsDisposed)
                    return false;

                // The choice is read before the dialog is disposed. A value other than the three
                // handled choices goes straight to the re-check.
                FirstRunChoice choice;
                using (var dialog = new FirstRunDialog())
                {
                    dialog.ShowDialog(owner);
                    choice = dialog.Choice;
                }

                if (choice == FirstRunChoice.Account)
                {
                    using var accounts = new AccountsDialog(session, firstRun: true);
                    accounts.ShowDialog(owner);
                }
                else if (choice == FirstRunChoice.Settings)
                {
                    using var transfer = new SettingsTransferDialog(session, export: false);
                    transfer.ShowDialog(owner);
                }
                else if (choice == FirstRunChoice.Program)
                {
                    using var outlook = new OutlookImportDialog(session);
                    outlook.ShowDialog(owner);
                }
                // Nach Übernahme bzw. Konto-Assistenten: wieder prüfen, ob jetzt ein Konto da ist.
                if ((await session.Accounts.GetAllAsync())
                    .Any(a => a.Kind != AccountKind.Local))
                    break;

                // Reached only when the chosen dialog still left no usable account.
                if (MessageBox.Show(
                        owner,
                        L.T("Ohne E-Mail-Konto kann IxneVio nicht verwendet werden. Konto jetzt anlegen?"),
                        L.T("Willkommen bei IxneVio"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                    return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konto anlegen"), ex);
            return true;
        }
    }

    /// <summary>
    /// The wizard opens only once the dialog is visible. Checking btnNew.Enabled keeps it from
    /// opening while an action is busy.
    /// </summary>
    private void AccountsDialog_Shown(object? sender, EventArgs e)
    {
        if (_firstRun && btnNew.Enabled)
            btnNew_Click(sender, e); // öffnet den Konto-Assistenten direkt
    }

    /// <summary>
    /// MultiSelect is off, so at most one row is selected. Its Tag holds the MailAccount that
    /// ReloadAsync attached to it.
    /// </summary>
    private MailAccount? SelectedAccount =>
        lvAccounts.SelectedItems.Count > 0 ? lvAccounts.SelectedItems[0].Tag as MailAccount : null;

    /// <summary>
    /// Icons are 16 logical pixels scaled to the device, for example 24 px at 150 %. The keys must
    /// match the iconKey strings chosen in ReloadAsync. The session subscription starts before the
    /// first reload, so changes made while loading still schedule a refresh.
    /// </summary>
    private async void AccountsDialog_Load(object? sender, EventArgs e)
    {
        if (_session is null)
            return; // Designer

        var size = LogicalToDeviceUnits(16);
        _images.ColorDepth = ColorDepth.Depth32Bit;
        _images.ImageSize = new Size(size, size);
        _images.Images.Add("Account", AppIcons.Get(AppIcon.Account, size, Theme.AccentDark));
        _images.Images.Add("Globe", AppIcons.Get(AppIcon.Globe, size, Theme.AccentDark));
        _images.Images.Add("Database", AppIcons.Get(AppIcon.Database, size, Theme.AccentDark));
        _images.Images.Add("Warning", AppIcons.Get(AppIcon.Warning, size, Theme.Danger));
        lvAccounts.SmallImageList = _images;

        _reloadTimer.Tick += ReloadTimer_Tick;
        _session.Changes.Changed += Session_Changed;
        await ReloadAsync();
    }

    /// <summary>
    /// Unsubscribing stops the session from calling into the closed dialog.
    /// </summary>
    private void AccountsDialog_FormClosed(object? sender, FormClosedEventArgs e)
    {
        if (_session is not null)
            _session.Changes.Changed -= Session_Changed;
        _reloadTimer.Dispose();
        lvAccounts.SmallImageList = null; // ListView besitzt die ImageList nicht
        _images.Dispose();
    }

    /// <summary>
    /// Changes to any other collection are ignored. Stop followed by Start resets the full interval
    /// instead of keeping the remaining time.
    /// </summary>
    private void Session_Changed(object? sender, IReadOnlyList<ChangeEntry> changes)
    {
        if (IsDisposed)
            return;
        if (changes.Any(c => c.Collection == Collections.Accounts.Name))
        {
            _reloadTimer.Stop();
            _reloadTimer.Start();
        }
    }

    /// <summary>
    /// Stopping first makes each restart fire only once.
    /// </summary>
    private async void ReloadTimer_Tick(object? sender, EventArgs e)
    {
        _reloadTimer.Stop();
        if (!_busy)
            await ReloadAsync();
    }

    // ---------------- Liste & Buttons ----------------

    private async Task ReloadAsync(string? selectId = null)
    {
        // Without an explicit id, the current selection is kept. Sort keys: Local maps to 1 and
        // the rest to 0, then SortOrder, then DisplayName. Example: B (SortOrder 2), C (SortOrder
        // 1) and Local (SortOrder 0) are listed as C, B, Local.
        if (_session is null || IsDisposed)
            return;

        selectId ??= SelectedAccount?.Id;

        List<MailAccount> accounts;
        try
        {
            var all = await _session.Accounts.GetAllAsync();
            accounts = all
                .OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0) // Persönliche Ordner ans Ende
                .ThenBy(a => a.SortOrder)
                .ThenBy(a => a.DisplayName)
                .ToList();
            // Nur aktive Konten, die senden können, kommen als Standardkonto in Frage; ein
            // deaktivierter Standard ist keine gültige Auswahl.
            var activeForDefault = await _session.Accounts.GetSendingAccountsAsync();
            // The default is looked up only among the enabled sending accounts (the core's rule), so a
            // disabled or CalDAV account never shows as "(Standard)", and btnDefault stays enabled for it.
            _defaultAccountId = (await _session.Accounts.GetDefaultSendingAccountAsync(activeForDefault))?.Id;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konten laden"), ex);
            return;
        }

        // The dialog can close while the awaits above are running.
        if (IsDisposed)
            return;

        // Hinweiszeile nur überschreiben, wenn sie nicht gerade eine Benutzer-Meldung zeigt.
        if (accounts.All(a => a.Kind != AccountKind.Local) && lblHint.ForeColor != Theme.Accent)
            lblHint.Text = L.T("Kalender, Kontakte usw. für IMAP/POP3 entstehen bei Bedarf in „Persönliche Ordner“.");

        // BeginUpdate and EndUpdate batch the clear-and-refill into one repaint.
        lvAccounts.BeginUpdate();
        try
        {
            lvAccounts.Items.Clear();
            foreach (var account in accounts)
            {
                // A warning needs an enabled non-local account that requires login or has an
                // error. For example, an enabled IMAP account with LastError "timeout" gets the
                // Warning icon and a red status, while a disabled account with the same error
                // keeps its kind icon and is shown in muted text.
                var needsLogin = account.Kind != AccountKind.Local && account.Enabled
                    && (account.NeedsLogin || account.LastError.Length > 0);
                var iconKey = needsLogin ? "Warning" : account.Kind == AccountKind.Local
                    ? "Database" : account.Kind == AccountKind.Microsoft365 ? "Globe" : "Account";
                var isDefault = account.Id == _defaultAccountId;
                // The default account gets the " (Standard)" suffix and bold text. With
                // UseItemStyleForSubItems off, the sub-item colours below apply per cell.
                var item = new ListViewItem(isDefault ? account.DisplayName + " (Standard)" : account.DisplayName,
                    iconKey)
                {
                    Tag = account,
                    UseItemStyleForSubItems = false,
                };
                if (isDefault)
                    item.Font = new Font(lvAccounts.Font, FontStyle.Bold);
                // Sub-items are added in column order 1–3; FitAccountColumns reads them by these
                // indices.
                item.SubItems.Add(GraphAuth.IsPersonalMicrosoft(account) ? "Outlook.com" : KindText(account.Kind));
                item.SubItems.Add(account.EmailAddress);
                var status = item.SubItems.Add(StatusText(account));
                if (needsLogin)
                    status.ForeColor = Theme.Danger;
                if (!account.Enabled)
                    foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
                        sub.ForeColor = Theme.TextMuted;
                // The full error text appears as the tooltip; otherwise the tooltip repeats the
                // status.
                item.ToolTipText = account.LastError.Length > 0 ? account.LastError : StatusText(account);
                lvAccounts.Items.Add(item);
                if (account.Id == selectId)
                    item.Selected = true;
            }

            // If the wanted id is gone, for example after a removal, the first row is selected.
            if (lvAccounts.SelectedItems.Count == 0 && lvAccounts.Items.Count > 0)
                lvAccounts.Items[0].Selected = true;
            // Auch ein per Code gesetztes selectId muss fokussiert *und* sichtbar sein.
            if (lvAccounts.SelectedItems.Count > 0)
            {
                lvAccounts.SelectedItems[0].Focused = true;
                lvAccounts.SelectedItems[0].EnsureVisible();
            }
        }
        finally
        {
            lvAccounts.EndUpdate();
        }

        // Runs after the refill, because the widths depend on the new texts and fonts.
        FitAccountColumns();
        UpdateButtons();
    }

    /// <summary>
    /// Only the fallback text is localized. Local and any kind not listed here both show as
    /// "Lokal".
    /// </summary>
    public static string KindText(AccountKind kind) => kind switch
    {
        AccountKind.Imap => "IMAP/SMTP",
        AccountKind.Pop3 => "POP3/SMTP",
        AccountKind.Microsoft365 => "Microsoft 365",
        AccountKind.CalDav => "CalDAV/CardDAV",
        AccountKind.ExchangeActiveSync => "Exchange (ActiveSync)",
        AccountKind.ExchangeMapiHttp => "Exchange (MAPI/HTTP)",
        AccountKind.ExchangeEws => "Exchange (EWS)",
        AccountKind.Jmap => "JMAP",
        _ => L.T("Lokal"),
    };

    /// <summary>
    /// Checked in priority order: local, disabled, needs login, error, OK. A disabled account with
    /// an error therefore reads "Deaktiviert".
    /// </summary>
    private static string StatusText(MailAccount account)
    {
        if (account.Kind == AccountKind.Local)
            return L.T("Lokal");

        if (!account.Enabled)
            return L.T("Deaktiviert");
        if (account.NeedsLogin)
            return L.T("Anmeldung erforderlich");
        if (account.LastError.Length > 0)
            return L.T("Fehler: ") + account.LastError;
        return "OK";
    }

    private void lvAccounts_Resize(object? sender, EventArgs e) => FitAccountColumns();

    /// <summary>
    /// Spalten so breit wie der Inhalt (inkl. Fett-Schrift des Standard-Kontos) samt Rand;
    /// die übrige Breite bekommt die Adressspalte.
    /// </summary>
    private void FitAccountColumns()
    {
        // Each column is as wide as the widest of its header and its cell texts, each measured in
        // its own font; column 0 uses the item font, so the bold default name counts. Icon space
        // and padding are then added. The address column gets the rest but never less than its
        // content. Example: 524 client width − 17 scrollbar − 2 gives 505; with name 150, kind 100
        // and status 80, the address column gets max(content, 175).
        var pad = LogicalToDeviceUnits(16);
        int Content(int column, int icon)
        {
            var width = TextRenderer.MeasureText(lvAccounts.Columns[column].Text, lvAccounts.Font).Width;
            foreach (ListViewItem item in lvAccounts.Items)
            {
                var font = column == 0 ? item.Font : item.SubItems[column].Font;
                width = Math.Max(width, TextRenderer.MeasureText(item.SubItems[column].Text, font).Width);
            }
            return width + icon + pad;
        }

        // Name/Status orientieren sich am belegten Inhalt.
        var nameWidth = Content(0, LogicalToDeviceUnits(20));
        var kindWidth = Content(1, 0);
        var statusWidth = Content(3, 0);
        // If the columns need more than the available width, their sum exceeds the client width.
        var available = lvAccounts.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 2;
        var addressWidth = Math.Max(Content(2, 0), available - nameWidth - kindWidth - statusWidth);

        colName.Width = nameWidth;
        colKind.Width = kindWidth;
        colAddress.Width = addressWidth;
        colStatus.Width = statusWidth;
    }

    /// <summary>
    /// Edit and Remove also work for the local folders; the other actions need a non-local account.
    /// The index counts only non-local rows. Example: with A, B and Local and B selected, the index
    /// is 1, so Up is enabled and Down is not.
    /// </summary>
    private void UpdateButtons()
    {
        var selected = SelectedAccount;
        var hasAccount = selected is not null && selected.Kind != AccountKind.Local && !_busy;

        // Reihenfolge nur zwischen den Konten; die Persönlichen Ordner bleiben am Ende.
        var ordered = lvAccounts.Items.Cast<ListViewItem>()
            .Select(i => (MailAccount)i.Tag!)
            .Where(a => a.Kind != AccountKind.Local)
            .ToList();
        var index = selected is null ? -1 : ordered.FindIndex(a => a.Id == selected.Id);

        btnNew.Enabled = !_busy;
        btnEdit.Enabled = selected is not null && !_busy;
        btnRemove.Enabled = selected is not null && !_busy;
        btnLogin.Enabled = hasAccount;
        btnSync.Enabled = hasAccount && selected!.Enabled;
        // Only enabled, non-CalDAV accounts that are not already the default can become the
        // default.
        btnDefault.Enabled = hasAccount && selected!.Enabled && selected.Kind != AccountKind.CalDav && selected.Id != _defaultAccountId;
        btnUp.Enabled = hasAccount && index > 0;
        btnDown.Enabled = hasAccount && index >= 0 && index < ordered.Count - 1;
        // Transfer needs at least one non-local account.
        btnTransfer.Enabled = ordered.Count > 0 && !_busy;
    }

    /// <summary>
    /// Every caller pairs SetBusy(true) with SetBusy(false) in a finally block, so the buttons come
    /// back even after an error.
    /// </summary>
    private void SetBusy(bool busy)
    {
        _busy = busy;
        UseWaitCursor = busy;
        UpdateButtons();
    }

    private void lvAccounts_SelectedIndexChanged(object? sender, EventArgs e) => UpdateButtons();

    private void lvAccounts_DoubleClick(object? sender, EventArgs e)
    {
        if (btnEdit.Enabled)
            btnEdit_Click(sender, e);
    }

    /// <summary>
    /// Keys reuse the button handlers only while those buttons are enabled, so the same rules apply
    /// as for clicks.
    /// </summary>
    private void lvAccounts_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete && btnRemove.Enabled)
        {
            e.Handled = true;
            btnRemove_Click(sender, e);
        }
        else if (e.KeyCode == Keys.Enter && btnEdit.Enabled)
        {
            e.Handled = true;
            btnEdit_Click(sender, e);
        }
    }

    // ---------------- Aktionen ----------------

    private void btnNew_Click(object? sender, EventArgs e) => NewAccount();

    /// <summary>
    /// A complete wizard result without a request to open the settings is saved directly. Otherwise
    /// AccountEditDialog gets the same account object that is saved afterwards, and its DavAccount
    /// replaces the wizard's. Cancelling either dialog saves nothing.
    /// </summary>
    private async void NewAccount()
    {
        if (_session is null)
            return;

        AutoSetupResult? result;
        bool openSettings;
        using (var wizard = new AccountWizardDialog())
        {
            if (wizard.ShowDialog(this) != DialogResult.OK || wizard.Result is null)
                return;
            result = wizard.Result;
            openSettings = wizard.OpenSettings;
        }
        var account = result.Account;
        MailAccount? davAccount = result.DavAccount;

        if (result.Complete && !openSettings)
        {
            await SaveNewAccountAsync(account, davAccount);
            return;
        }

        using (var edit = new AccountEditDialog(account, isNew: true))
        {
            // The derived DAV account's host is preferred; the wizard's DavUrl is the fallback.
            edit.SuggestedDavUrl = davAccount?.IncomingHost ?? result.DavUrl;
            if (edit.ShowDialog(this) != DialogResult.OK)
                return;
            davAccount = edit.DavAccount;
        }
        await SaveNewAccountAsync(account, davAccount);
    }

    /// <summary>Speichert Konto (und ggf. das abgeleitete CalDAV-/CardDAV-Konto) neu.</summary>
    private async Task SaveNewAccountAsync(MailAccount account, MailAccount? davAccount)
    {
        // The main account is added before the DAV account. If the second add fails, the first
        // stays saved and the error is shown.
        if (_session is null)
            return;
        SetBusy(true);
        try
        {
            await _session.Accounts.AddAsync(account);
            if (davAccount is not null)
                await _session.Accounts.AddAsync(davAccount);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konto anlegen"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Local folders go to RenameLocalAsync instead of the settings dialog.
    /// </summary>
    private async void btnEdit_Click(object? sender, EventArgs e)
    {
        var selected = SelectedAccount;
        // Local folders have no account settings; Edit, double-click and Enter rename them
        // through RenameLocalAsync.
        if (_session is null || selected is null)
            return;
        if (selected.Kind == AccountKind.Local)
        {
            await RenameLocalAsync(selected);
            return;
        }

        try
        {
            // Frisch aus der DB holen, damit zwischenzeitliche Änderungen nicht mit dem
            // beim letzten Laden der Liste festgehaltenen Stand überschrieben werden.
            var fresh = await _session.Store.GetAsync<MailAccount>(Collections.Accounts, selected.Id);
            var account = fresh ?? selected;

            using (var dialog = new AccountEditDialog(account, isNew: false))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
            }

            // Busy is set only after the dialog closes. A cancel still passes through finally,
            // which resets busy without harm.
            SetBusy(true);
            await _session.Accounts.UpdateAsync(account);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konto speichern"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Blank input, or input that equals DisplayName after trimming, changes nothing. Example: "
    /// Archiv " is stored as "Archiv". The account is written through Store.UpsertAsync rather than
    /// the accounts service.
    /// </summary>
    private async Task RenameLocalAsync(MailAccount selected)
    {
        var name = TextInputDialog.Ask(
            this,
            L.T("Persönliche Ordner umbenennen"),
            L.T("Name der lokalen Ordner (Kalender, Kontakte, Aufgaben, Notizen und lokale Mailordner):"),
            selected.DisplayName);
        if (string.IsNullOrWhiteSpace(name) || name.Trim() == selected.DisplayName || _session is null)
            return;

        try
        {
            var fresh = await _session.Store.GetAsync<MailAccount>(Collections.Accounts, selected.Id);
            var account = fresh ?? selected;
            account.Name = name.Trim();
            await _session.Store.UpsertAsync(Collections.Accounts, account);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Umbenennen"), ex);
        }
    }

    private async void btnRemove_Click(object? sender, EventArgs e)
    {
        var account = SelectedAccount;
        if (_session is null || account is null)
            return;

        // The warning differs: removing the local folders deletes their content, while removing an
        // account deletes only its local copy.
        var question = account.Kind == AccountKind.Local
            ? L.T("Alles darin wird gelöscht: lokale E-Mails, Kalender, Kontakte, Aufgaben und Notizen. "
                + "Braucht IxneVio später wieder lokale Ordner, etwa für Kalender und Kontakte eines "
                + "IMAP-Kontos, legt es sie leer neu an.")
            : L.T("Alle lokal gespeicherten Daten dieses Kontos werden gelöscht. Auf dem Server bleibt alles erhalten.");
        if (!DialogHelper.Confirm(
                this,
                L.T("Konto „{0}“ entfernen?{1}{2}", account.DisplayName, Environment.NewLine, Environment.NewLine) + question,
                L.T("Konto entfernen")))
            return;

        SetBusy(true);
        try
        {
            var accounts = _session.Accounts;
            // The removal runs inside StatusDialog with a progress reporter. The list is reloaded
            // once Run returns.
            StatusDialog.Run(
                this, L.T("Konto entfernen"), L.T("Konto „{0}“ wird mit allen lokalen Daten entfernt …", account.DisplayName),
                progress => accounts.RemoveAsync(account, progress));
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konto entfernen"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Direction −1 moves up and +1 moves down. Reloading with the id keeps the moved account
    /// selected.
    /// </summary>
    private async void MoveSelected(int direction)
    {
        var account = SelectedAccount;
        if (_session is null || account is null)
            return;

        SetBusy(true);
        try
        {
            await _session.Accounts.MoveAsync(account, direction);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Konto verschieben"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void btnUp_Click(object? sender, EventArgs e) => MoveSelected(-1);

    private void btnDown_Click(object? sender, EventArgs e) => MoveSelected(1);

    /// <summary>
    /// Uses the application context instead of the session; the list is reloaded only when the
    /// login prompt reports success.
    /// </summary>
    private async void btnLogin_Click(object? sender, EventArgs e)
    {
        var account = SelectedAccount;
        if (account is null || IxneVioAppContext.Current is null)
            return;

        SetBusy(true);
        try
        {
            if (await IxneVioAppContext.Current.PromptLoginAsync(account, L.T("Anmeldung für das Konto „{0}“.", account.DisplayName)))
                await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Anmeldung"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// The hint is set after the reload and in the Accent colour. ReloadAsync leaves an
    /// Accent-coloured hint alone, so this message survives later automatic reloads.
    /// </summary>
    private async void btnDefault_Click(object? sender, EventArgs e)
    {
        var account = SelectedAccount;
        if (_session is null || account is null || account.Kind == AccountKind.Local)
            return;

        SetBusy(true);
        try
        {
            await _session.Accounts.SetDefaultAccountAsync(account);
            await ReloadAsync(account.Id);
            lblHint.ForeColor = Theme.Accent;
            lblHint.Text = L.T("Neue Nachrichten (auch aus anderen Programmen) werden von „{0}“ gesendet.", account.DisplayName);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Standardkonto"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Shown modally; no reload follows here.
    /// </summary>
    private void btnTransfer_Click(object? sender, EventArgs e)
    {
        if (_session is null)
            return;
        using var dialog = new AccountTransferDialog(_session);
        dialog.ShowDialog(this);
    }

    /// <summary>
    /// Only requests a sync and does not set busy. The hint confirms the request in the same Accent
    /// style that ReloadAsync leaves untouched.
    /// </summary>
    private async void btnSync_Click(object? sender, EventArgs e)
    {
        var account = SelectedAccount;
        if (_session is null || account is null)
            return;

        try
        {
            await _session.RequestSyncAsync(account.Id);
            lblHint.ForeColor = Theme.Accent;
            lblHint.Text = L.T("Senden/Empfangen für „{0}“ wurde angestoßen.", account.DisplayName);
        }
        catch (Exception ex)
        {
            Program.ShowError("Senden/Empfangen", ex);
        }
    }
}
