/*
 * Avalonia window that lists a profile's mail accounts and lets the user add, edit, rename,
 * remove, reorder, log in, sync and choose the default sending account. Each action calls the
 * session's account service, then ReloadAsync rebuilds the rows from storage and reselects the
 * affected account. UpdateButtons then works out from the selection and the _busy flag which
 * buttons are enabled. Account changes made elsewhere arrive through the session's change feed,
 * and a 300 ms timer merges them into one reload. In first-run mode, or when only local accounts
 * exist, the new-account wizard opens right after the first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountsWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, which is why the actions and
    /// ReloadAsync check it before touching the session.
    /// </summary>
    private readonly ProfileSession _session;
    /// <summary>
    /// Each accounts change restarts this timer, so a burst of changes within 300 ms leads to a
    /// single reload.
    /// </summary>
    private readonly DispatcherTimer _reloadTimer = new() { Interval = TimeSpan.FromMilliseconds(300) };
    /// <summary>
    /// Rows currently bound to the list. UpdateButtons also uses them to find the selected
    /// account's position among server accounts.
    /// </summary>
    private List<AccountRow> _rows = new();
    /// <summary>
    /// Set by SetFirstRun. It makes OpenedAsync start the new-account wizard.
    /// </summary>
    private bool _firstRun;
    /// <summary>
    /// True while an operation runs. It disables most buttons and makes the reload timer skip its
    /// tick.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Once ShowHint has written a message, ReloadAsync no longer overwrites HintText with the
    /// IMAP/POP3 hint.
    /// </summary>
    private bool _hintAccent;
    /// <summary>
    /// Id of the default sending account as resolved in the last reload. It is null when none was
    /// found.
    /// </summary>
    private string? _defaultAccountId;

    /// <summary>
    /// Theme brushes are looked up by key from AppTheme each time they are read.
    /// </summary>
    private static IBrush Danger => AppTheme.Brush("Danger");

    private static IBrush Muted => AppTheme.Brush("TextMuted");

    private static IBrush Text => AppTheme.Brush("Text");

    private static IBrush AccentDark => AppTheme.Brush("AccentDark");

    private static IBrush Accent => AppTheme.Brush("Accent");

    public AccountsWindow()
    {
        InitializeComponent();
    }

    public AccountsWindow(ProfileSession session)
        : this(session, false)
    {
    }

    public AccountsWindow(ProfileSession session, bool firstRun)
        : this()
    {
        _session = session;
        // SetFirstRun runs after UiText.Apply, so the welcome title and info text it sets are the
        // last ones written.
        UiText.Apply(this);
        if (firstRun)
        {
            SetFirstRun();
        }
        NewButton.Click += async (_, _) => await NewAccountAsync();
        EditButton.Click += async (_, _) => await EditAsync();
        RemoveButton.Click += async (_, _) => await RemoveAsync();
        // Up and Down pass -1 and 1 as the direction for moving the selected account within the
        // order.
        UpButton.Click += async (_, _) => await MoveSelectedAsync(-1);
        DownButton.Click += async (_, _) => await MoveSelectedAsync(1);
        LoginButton.Click += async (_, _) => await LoginAsync();
        SyncButton.Click += async (_, _) => await SyncAsync();
        DefaultButton.Click += async (_, _) => await SetDefaultAsync();
        TransferButton.Click += async (_, _) => await new AccountTransferWindow(Session).ShowDialog(this);
        CloseButton.Click += (_, _) => Close();
        AccountList.SelectionChanged += (_, _) => UpdateButtons();
        // Double-tap and Enter edit only when the Edit button is enabled, so mouse and keyboard
        // follow the same selection and busy rules as the buttons.
        AccountList.DoubleTapped += async (_, _) => { if (EditButton.IsEnabled) await EditAsync(); };
        AccountList.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Delete && RemoveButton.IsEnabled)
            {
                // Handled must be set before the first await, because event routing goes on as
                // soon as the handler yields.
                e.Handled = true;
                await RemoveAsync();
            }
            else if (e.Key == Key.Enter && EditButton.IsEnabled)
            {
                e.Handled = true;
                await EditAsync();
            }
        };
        _reloadTimer.Tick += async (_, _) =>
        {
            // Stopping first makes each restart of the timer fire once. A busy tick is dropped
            // because the running operation reloads on its own when it succeeds.
            _reloadTimer.Stop();
            if (!_busy)
            {
                await ReloadAsync();
            }
        };
        // The handler is removed on Closed, so the session's change feed no longer reaches this
        // window or restarts its timer after closing.
        session.Changes.Changed += Session_Changed;
        Closed += (_, _) =>
        {
            session.Changes.Changed -= Session_Changed;
            _reloadTimer.Stop();
        };
        // The first load runs on Opened, not in the constructor, so error dialogs and the wizard
        // have a shown owner window.
        Opened += async (_, _) => await OpenedAsync();
    }

    private ProfileSession Session => _session;

    private MailAccount? SelectedAccount => (AccountList.SelectedItem as AccountRow)?.Account;

    private void SetFirstRun()
    {
        _firstRun = true;
        Title = L.T("Willkommen bei IxneVio");
        InfoText.Text = L.T("Willkommen! Bitte legen Sie zuerst Ihr E-Mail-Konto an (Neu):");
    }

    private async Task OpenedAsync()
    {
        await ReloadAsync();
        // A profile with only local accounts counts as a first run. All on an empty list is true,
        // so a profile with no accounts switches too.
        if (!_firstRun && _rows.All(r => r.Account.Kind == AccountKind.Local))
        {
            SetFirstRun();
        }
        // Checking NewButton keeps the wizard from starting while an operation is busy.
        if (_firstRun && NewButton.IsEnabled)
        {
            await NewAccountAsync();
        }
    }

    private void Session_Changed(object? sender, IReadOnlyList<ChangeEntry> changes)
    {
        // Only changes to the accounts collection matter here. Restarting the timer pushes the
        // reload out by another 300 ms.
        if (changes.Any(c => c.Collection == Collections.Accounts.Name))
        {
            _reloadTimer.Stop();
            _reloadTimer.Start();
        }
    }

    private async Task ReloadAsync(string? selectId = null)
    {
        if (_session == null)
        {
            return;
        }
        // Without an explicit id the current selection is kept. After a removal that id is gone,
        // and the first row gets selected.
        selectId ??= SelectedAccount?.Id;
        List<MailAccount> accounts;
        try
        {
            List<MailAccount> all = await Session.Accounts.GetAllAsync();
            // Server accounts come first and local ones last, each group ordered by SortOrder and
            // then by DisplayName. For example, a local account with SortOrder 0 still sorts after
            // an IMAP account with SortOrder 5.
            accounts = all
                .OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0)
                .ThenBy(a => a.SortOrder)
                .ThenBy(a => a.DisplayName)
                .ToList();
            // Only the accounts that can send (the core's rule) are candidates for the default sending account.
            List<MailAccount> sending = await Session.Accounts.GetSendingAccountsAsync();
            MailAccount? standard = await Session.Accounts.GetDefaultSendingAccountAsync(sending);
            _defaultAccountId = standard?.Id;
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Konten laden"), ex);
            return;
        }
        // The IMAP/POP3 hint appears only when no local account exists and no ShowHint message is
        // on display.
        if (accounts.All(a => a.Kind != AccountKind.Local) && !_hintAccent)
        {
            HintText.Text = L.T("Kalender, Kontakte usw. für IMAP/POP3 entstehen bei Bedarf in „Persönliche Ordner“.");
        }
        _rows = accounts.Select(account =>
        {
            // Attention marks an enabled server account that needs a login or has a stored error.
            // Disabled and local accounts are never flagged.
            bool attention = account.Kind != AccountKind.Local && account.Enabled
                && (account.NeedsLogin || account.LastError.Length > 0);
            bool isDefault = account.Id == _defaultAccountId;
            bool inactive = !account.Enabled;
            return new AccountRow
            {
                Account = account,
                Name = isDefault ? account.DisplayName + " (Standard)" : account.DisplayName,
                Kind = GraphAuth.IsPersonalMicrosoft(account) ? "Outlook.com" : KindText(account.Kind),
                Address = account.EmailAddress,
                Status = StatusText(account),
                Tip = account.LastError.Length > 0 ? account.LastError : StatusText(account),
                Icon = attention ? (Symbol)314 : account.Kind == AccountKind.Local ? (Symbol)1491
                    : account.Kind == AccountKind.Microsoft365 ? (Symbol)149 : (Symbol)215,
                IconBrush = attention ? Danger : AccentDark,
                NameWeight = isDefault ? FontWeight.Bold : FontWeight.Normal,
                TextBrush = inactive ? Muted : Text,
                StatusBrush = inactive ? Muted : (attention ? Danger : Text)
            };
        }).ToList();
        AccountList.ItemsSource = _rows;
        // Falls back to the first row, or to null when the list is empty, in which case nothing is
        // scrolled.
        AccountRow? select = _rows.FirstOrDefault(r => r.Account.Id == selectId) ?? _rows.FirstOrDefault();
        AccountList.SelectedItem = select;
        if (select != null)
        {
            AccountList.ScrollIntoView(select);
        }
        UpdateButtons();
    }

    /// <summary>
    /// Any kind not listed, including Local, gets the localized "local" label.
    /// </summary>
    public static string KindText(AccountKind kind)
    {
        return kind switch
        {
            AccountKind.Imap => "IMAP/SMTP",
            AccountKind.Pop3 => "POP3/SMTP",
            AccountKind.Microsoft365 => "Microsoft 365",
            AccountKind.CalDav => "CalDAV/CardDAV",
            AccountKind.ExchangeActiveSync => "Exchange (ActiveSync)",
            AccountKind.ExchangeMapiHttp => "Exchange (MAPI/HTTP)",
            AccountKind.ExchangeEws => "Exchange (EWS)",
            AccountKind.Jmap => "JMAP",
            _ => L.T("Lokal")
        };
    }

    /// <summary>
    /// Only POP3 and Microsoft 365 are told apart. Every other kind, Local and the Exchange kinds
    /// included, yields "IMAP".
    /// </summary>
    public static string Kind(AccountKind kind)
    {
        return kind == AccountKind.Pop3 ? "POP3" : kind == AccountKind.Microsoft365 ? L.T("Microsoft 365") : "IMAP";
    }

    /// <summary>
    /// Checks run in order: local, disabled, login needed, error, OK. A disabled account with a
    /// stored error therefore shows as disabled.
    /// </summary>
    private static string StatusText(MailAccount account)
    {
        if (account.Kind == AccountKind.Local)
        {
            return L.T("Lokal");
        }
        if (!account.Enabled)
        {
            return L.T("Deaktiviert");
        }
        if (account.NeedsLogin)
        {
            return L.T("Anmeldung erforderlich");
        }
        return account.LastError.Length > 0 ? L.T("Fehler: ") + account.LastError : "OK";
    }

    private void UpdateButtons()
    {
        MailAccount? account = SelectedAccount;
        // True only when a non-local account is selected and nothing is running.
        bool server = account != null && account.Kind != AccountKind.Local && !_busy;
        List<MailAccount> serverAccounts = _rows.Select(r => r.Account).Where(a => a.Kind != AccountKind.Local).ToList();
        // The position is counted among server accounts only, so a selected local account gives -1
        // and cannot be moved.
        int index = account == null ? -1 : serverAccounts.FindIndex(a => a.Id == account.Id);
        NewButton.IsEnabled = !_busy;
        EditButton.IsEnabled = account != null && !_busy;
        RemoveButton.IsEnabled = account != null && !_busy;
        LoginButton.IsEnabled = server;
        SyncButton.IsEnabled = server && account!.Enabled;
        // Default needs an enabled server account that is not CalDav and is not already the
        // default.
        DefaultButton.IsEnabled = server && account!.Enabled && account.Kind != AccountKind.CalDav && account.Id != _defaultAccountId;
        // With 3 server accounts, index 0 disables Up and enables Down, and index 2 enables Up and
        // disables Down.
        UpButton.IsEnabled = server && index > 0;
        DownButton.IsEnabled = server && index >= 0 && index < serverAccounts.Count - 1;
        // Transfer needs at least one server account in the list, whatever is selected.
        TransferButton.IsEnabled = serverAccounts.Count > 0 && !_busy;
    }

    private void SetBusy(bool busy)
    {
        _busy = busy;
        Cursor = busy ? new Cursor(StandardCursorType.Wait) : Cursor.Default;
        UpdateButtons();
    }

    private void ShowHint(string text)
    {
        // Switches the hint to the accent colour and sets _hintAccent, which stays set for the
        // rest of the window's life.
        _hintAccent = true;
        HintText.Foreground = Accent;
        HintText.Text = text;
    }

    private async Task NewAccountAsync()
    {
        if (_session == null)
        {
            return;
        }
        AccountWizardWindow wizard = new();
        bool ok = await wizard.ShowDialog<bool>(this);
        // Cancelling the wizard or getting no result ends the process without saving anything.
        if (!ok || wizard.Result == null)
        {
            return;
        }
        AutoSetupResult result = wizard.Result;
        MailAccount account = result.Account;
        MailAccount? davAccount = result.DavAccount;
        // A complete result is saved directly unless the user asked to open the settings.
        // Otherwise the account settings window is shown, with its DAV URL taken from the DAV
        // account's incoming host or else from the wizard's URL.
        if (result.Complete && !wizard.OpenSettings)
        {
            await SaveNewAccountAsync(account, davAccount);
            return;
        }
        AccountWindow window = new(Session, account, true)
        {
            SuggestedDavUrl = davAccount?.IncomingHost ?? result.DavUrl
        };
        bool saved = await window.ShowDialog<bool>(this);
        if (!saved)
        {
            return;
        }
        // The DAV account from the settings window replaces the one from the wizard and may be
        // null.
        davAccount = window.DavAccount;
        await SaveNewAccountAsync(account, davAccount);
    }

    private async Task SaveNewAccountAsync(MailAccount account, MailAccount? davAccount)
    {
        SetBusy(true);
        try
        {
            // The main account is added before the DAV account. If adding the DAV account fails,
            // the main account stays saved and the error is shown.
            await Session.Accounts.AddAsync(account);
            if (davAccount != null)
            {
                await Session.Accounts.AddAsync(davAccount);
            }
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Konto anlegen"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task EditAsync()
    {
        MailAccount? selected = SelectedAccount;
        if (_session == null || selected == null)
        {
            return;
        }
        if (selected.Kind == AccountKind.Local)
        {
            await RenameLocalAsync(selected);
            return;
        }
        try
        {
            // The stored copy is read again so the dialog edits current data, with the row's copy
            // as fallback. UpdateAsync gets the same object, so it saves whatever the dialog wrote
            // into it.
            MailAccount account = await Session.Store.GetAsync<MailAccount>(Collections.Accounts, selected.Id) ?? selected;
            AccountWindow window = new(Session, account, false);
            bool ok = await window.ShowDialog<bool>(this);
            if (!ok)
            {
                return;
            }
            // Busy is set only after the dialog closes, so the list stays usable while the dialog
            // is open.
            SetBusy(true);
            await Session.Accounts.UpdateAsync(account);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Konto speichern"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task RenameLocalAsync(MailAccount selected)
    {
        string? name = await Dialogs.InputAsync(this, L.T("Persönliche Ordner umbenennen"),
            L.T("Name der lokalen Ordner (Kalender, Kontakte, Aufgaben, Notizen und lokale Mailordner):"), selected.DisplayName);
        // An empty name, or one that matches DisplayName after trimming, ends the rename without
        // saving.
        if (string.IsNullOrWhiteSpace(name) || name.Trim() == selected.DisplayName)
        {
            return;
        }
        try
        {
            MailAccount account = await Session.Store.GetAsync<MailAccount>(Collections.Accounts, selected.Id) ?? selected;
            account.Name = name.Trim();
            // Local accounts are renamed by writing the record straight to the store with
            // UpsertAsync rather than through the account service.
            await Session.Store.UpsertAsync(Collections.Accounts, account);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Umbenennen"), ex);
        }
    }

    private async Task RemoveAsync()
    {
        MailAccount? account = SelectedAccount;
        if (_session == null || account == null)
        {
            return;
        }
        // The warning differs: removing local folders deletes all their data, while removing a
        // server account deletes only the data stored locally.
        string extra = account.Kind == AccountKind.Local
            ? L.T("Alles darin wird gelöscht: lokale E-Mails, Kalender, Kontakte, Aufgaben und Notizen. Braucht IxneVio später wieder lokale Ordner, etwa für Kalender und Kontakte eines IMAP-Kontos, legt es sie leer neu an.")
            : L.T("Alle lokal gespeicherten Daten dieses Kontos werden gelöscht. Auf dem Server bleibt alles erhalten.");
        bool confirm = await Dialogs.ConfirmAsync(this, L.T("Konto entfernen"),
            L.T("Konto „{0}“ entfernen?{1}{2}", account.DisplayName, Environment.NewLine, Environment.NewLine) + extra, null, null);
        if (!confirm)
        {
            return;
        }
        SetBusy(true);
        try
        {
            // Progress<T> captures the UI thread's synchronization context, so reports from the
            // background removal update the hint safely, for example "step (3/10)".
            Progress<(string, int, int)> progress = new(p => ShowHint($"{p.Item1} ({p.Item2}/{p.Item3})"));
            // Removal runs on the thread pool so the window stays responsive while the progress
            // hints update.
            await Task.Run(() => Session.Accounts.RemoveAsync(account, progress));
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Konto entfernen"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task MoveSelectedAsync(int direction)
    {
        MailAccount? account = SelectedAccount;
        if (_session == null || account == null)
        {
            return;
        }
        SetBusy(true);
        try
        {
            // The session moves the account by one place, -1 up and 1 down. The reload then shows
            // the new order with the same account selected.
            await Session.Accounts.MoveAsync(account, direction);
            await ReloadAsync(account.Id);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Konto verschieben"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task LoginAsync()
    {
        MailAccount? account = SelectedAccount;
        if (account == null || _session == null)
        {
            return;
        }
        SetBusy(true);
        try
        {
            LoginFlow login = new(Session, Program.Settings, new LoginPrompts(this));
            bool ok = await login.PromptAsync(account, L.T("Anmeldung für das Konto „{0}“.", account.DisplayName));
            // The list reloads only after a successful login, which updates the status and
            // attention icon.
            if (ok)
            {
                await ReloadAsync(account.Id);
            }
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Anmeldung"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task SetDefaultAsync()
    {
        MailAccount? account = SelectedAccount;
        if (_session == null || account == null || account.Kind == AccountKind.Local)
        {
            return;
        }
        SetBusy(true);
        try
        {
            await Session.Accounts.SetDefaultAccountAsync(account);
            await ReloadAsync(account.Id);
            // The hint is shown after the reload so the confirmation names the account that is now
            // marked as default.
            ShowHint(L.T("Neue Nachrichten (auch aus anderen Programmen) werden von „{0}“ gesendet.", account.DisplayName));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Standardkonto"), ex);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task SyncAsync()
    {
        MailAccount? account = SelectedAccount;
        if (_session == null || account == null)
        {
            return;
        }
        try
        {
            // Sync is only requested. The window is not marked busy, and the hint reports that the
            // request was made, not that sending and receiving finished.
            await Session.RequestSyncAsync(account.Id);
            ShowHint(L.T("Senden/Empfangen für „{0}“ wurde angestoßen.", account.DisplayName));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, "Senden/Empfangen", ex);
        }
    }
}
