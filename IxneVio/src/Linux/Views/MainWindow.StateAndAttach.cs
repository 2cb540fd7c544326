/*
 * Wires the main mail window's controls to its commands and holds the window's state: the folder
 * and message collections, the read and total counts per key, the loaded options and the built
 * folder tree. AttachAsync must run before anything that uses Session. It stores the profile
 * session, loads the options and applies them, then subscribes to change notifications. Those
 * notifications only set dirty flags and restart a 400 ms timer, whose tick reloads folders and
 * messages. Search typing restarts a 350 ms timer instead. Its tick hands the text either to the
 * active module or to the list controller before reloading messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Das Haupt-Mail-Fenster: Ordnerbaum, Nachrichtenliste, Kopf-/Nachrichtenleiste.</summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Throws until AttachAsync has assigned _session, so any handler that reaches Session before
    /// attaching fails with InvalidOperationException.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException("Kein Profil geöffnet.");

    /// <summary>
    /// Does nothing without a session or when AddSearchHistory reports no change. Otherwise it
    /// refreshes the dropdown and saves the options. A save failure is only logged, so it never
    /// leaves this async void method.
    /// </summary>
    private async void RememberSearch()
    {
        if (_session == null || !_options.AddSearchHistory(SearchBox.Text))
            return;
        // A new list is assigned so the dropdown picks up the changed history.
        SearchBox.ItemsSource = _options.SearchHistory.ToList();
        try { await _options.SaveAsync(_session.Store); }
        catch (Exception ex) { Log.Error("Suchverlauf speichern", ex); }
    }

    private readonly MailListController _list = new();
    private readonly ObservableCollection<FolderEntry> _folderEntries = new();
    private readonly ObservableCollection<MessageEntry> _messages = new();
    /// <summary>
    /// Every change batch restarts this timer, so a burst of changes leads to one reload 400 ms
    /// after the last batch.
    /// </summary>
    private readonly DispatcherTimer _reloadTimer = new() { Interval = TimeSpan.FromMilliseconds(400) };
    /// <summary>
    /// Debounces the search: typing "abc" quickly restarts the timer three times, and only one
    /// search runs, 350 ms after the "c".
    /// </summary>
    private readonly DispatcherTimer _searchTimer = new() { Interval = TimeSpan.FromMilliseconds(350) };
    private AppOptions _options = new();
    private MailFolderTree _tree = new(Array.Empty<MailAccount>(), Array.Empty<FolderItem>(), null);
    /// <summary>
    /// Both count maps are replaced as a whole by ReloadFoldersAsync and read by UpdateCount and
    /// the hidden-folder check.
    /// </summary>
    private Dictionary<string, long> _unread = new();
    private Dictionary<string, long> _total = new();

    private readonly PaneLayout _paneLayout = PaneLayout.Load();

    private readonly HashSet<IModuleView> _attached = new();

    private MailCommands Commands => _commands;

    /// <summary>
    /// Built fresh on each access from the selected rows whose Item is set. With no selection list
    /// it yields an empty list, never null.
    /// </summary>
    private List<MailItem> Selection =>
        MessageList.SelectedItems?.OfType<MessageEntry>().Where(e => e.Item != null).Select(e => e.Item).ToList()
        ?? new List<MailItem>();

    private string _mailStatus = string.Empty;

    private List<ExternalCommand> _externalCommands = new();

    /// <summary>
    /// Keys that differ only in case under the current culture count as the same entry.
    /// </summary>
    private readonly HashSet<string> _collapsed = new(StringComparer.CurrentCultureIgnoreCase);

    public MainWindow()
    {
        InitializeComponent(true);
        UiText.Apply(this);
        FolderTree.ItemsSource = _folderEntries;
        MessageList.ItemsSource = _messages;
        StatusText.Text = L.T("Profil wird geöffnet …");

        FolderTree.SelectionChanged += FolderTree_SelectionChanged;
        MessageList.SelectionChanged += MessageList_SelectionChanged;
        MessageList.DoubleTapped += (_, _) => OpenSelected();
        FooterButton.Click += FooterButton_Click;
        SearchBox.TextChanged += (_, _) =>
        {
            _searchTimer.Stop();
            _searchTimer.Start();
        };
        // Matches dropdown entries against the typed text through the options' history rule;
        // non-string items are passed as null.
        SearchBox.ItemFilter = (typed, item) => AppOptions.SearchHistoryMatches(typed, item as string);
        SearchBox.LostFocus += (_, _) => RememberSearch();
        // Queued instead of called directly, so it runs after the current selection-change
        // handling has finished.
        SearchBox.SelectionChanged += (_, _) => Dispatcher.UIThread.Post(RememberSearch);
        SearchBox.KeyDown += (_, e) =>
        {
            // Enter records the search at once and restarts the timer, so the search also runs
            // when the text did not change.
            if (e.Key == Avalonia.Input.Key.Enter)
            {
                _searchTimer.Stop();
                RememberSearch();
                _searchTimer.Start();
            }
        };
        _searchTimer.Tick += async (_, _) =>
        {
            // Stopping first makes each tick fire once per restart.
            _searchTimer.Stop();
            // der aktive Übersichtsartefakt berechnet die Suche selbst neu (für ihn
            // kommt das Filterfeld - er hat keine Nachrichtenliste)
            if (_activeModule is { } module)
            {
                module.Search((SearchBox.Text ?? string.Empty).Trim());
                StatusText.Text = module.Status;
                return;
            }
            // The text is trimmed, so a whitespace-only entry becomes an empty search and leaves
            // Correspondence as it is.
            _list.Search = (SearchBox.Text ?? string.Empty).Trim();
            if (_list.Search.Length > 0)
                _list.Correspondence = null; // eine schriftliche Suche löst den Verkehr ab
            await ReloadMessagesAsync(keepSelection: true);
        };

        _reloadTimer.Tick += async (_, _) =>
        {
            _reloadTimer.Stop();
            // Folders are refreshed before messages when both flags are set.
            if (_foldersDirty) await RefreshFoldersAsync();
            if (_messagesDirty) await ReloadMessagesAsync(keepSelection: true);
        };

        // Like the other Session-based handlers, this throws if clicked before AttachAsync.
        NewButton.Click += (_, _) => ComposeWindow.NewAsync(this, Session, null, null);
        ReplyButton.Click += (_, _) => Reply(false);
        ReplyAllButton.Click += (_, _) => Reply(true);
        ForwardButton.Click += (_, _) => Forward();
        ReactButton.Click += (_, _) => MailActions.ShowReactionMenu(ReactButton, ReactAsync);
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        ArchiveButton.Click += async (_, _) => await ArchiveAsync();
        MoveButton.Click += async (_, _) => await MoveAsync();
        // The flag status to apply is derived from the current selection.
        FlagButton.Click += async (_, _) => await FlagAsync(MailCommands.FlagButton(Selection));
        FollowUpButton.Click += (_, _) => MailActions.ShowFollowUpMenu(FollowUpButton, this,
            f => FollowUpAsync(f), FollowUpDateAsync);
        TaskButton.Click += async (_, _) => await CreateTaskAsync();
        // die Wiedervorlagen schlagen gleich zu; "Datum festlegen" fragt erst
        MenuFollowUpToday.Click += async (_, _) => await FollowUpAsync(FollowUp.Today);
        MenuFollowUpTomorrow.Click += async (_, _) => await FollowUpAsync(FollowUp.Tomorrow);
        MenuFollowUpThisWeek.Click += async (_, _) => await FollowUpAsync(FollowUp.ThisWeek);
        MenuFollowUpNextWeek.Click += async (_, _) => await FollowUpAsync(FollowUp.NextWeek);
        MenuFollowUpPickDate.Click += async (_, _) =>
        {
            // The date is only asked for when messages are selected; a cancelled picker returns
            // null and nothing happens.
            if (Selection.Count > 0
                && await DatePickerWindow.PickAsync(this, L.T("Wiedervorlage")) is { } date)
                await FollowUpDateAsync(date);
        };
        ReadButton.Click += async (_, _) => await MarkReadAsync(Selection, MailCommands.ReadButton(Selection));
        SyncButton.Click += async (_, _) => await Session.RequestSyncAsync(null);
        AccountsButton.Click += async (_, _) =>
        {
            await new AccountsWindow(Session).ShowDialog(this);
            await ReloadFoldersAsync();
        };
        MenuOpenReply.Click += (_, _) => Reply(false);
        MenuReplyAll.Click += (_, _) => Reply(true);
        MenuOpenForward.Click += (_, _) => Forward();
        MenuForwardAttachment.Click += (_, _) => ForwardAsAttachment();
        MenuResend.Click += (_, _) =>
        {
            if (Selection.FirstOrDefault() is { } item)
                ComposeWindow.ResendAsync(this, Session, item);
        };
        SetUpMenus();
        MenuMarkRead.Click += async (_, _) => await MarkReadAsync(Selection, true);
        MenuMarkUnread.Click += async (_, _) => await MarkReadAsync(Selection, false);
        MenuFlag.Click += async (_, _) => await FlagAsync(FlagStatus.Flagged);
        MenuFlagClear.Click += async (_, _) => await FlagAsync(FlagStatus.None);
        MenuMove.Click += async (_, _) => await MoveAsync();
        MenuMoveDefault.Click += async (_, _) => await MoveToDefaultAsync();
        MenuChangeDefault.Click += async (_, _) => await ChangeDefaultFolderAsync();
        MenuDelete.Click += async (_, _) => await DeleteAsync();

        // Handled events too: the message list marks Enter as handled before it reaches the window.
        AddHandler(KeyDownEvent, MainWindow_KeyDown, handledEventsToo: true);
        SetUpNavigation();
        SetUpPaneLayout();
    }

    /// <summary>
    /// The session, list controller and commands are set first so Session works for everything that
    /// follows. The options are then loaded before the theme, shortcuts, spelling, reader and
    /// search settings are applied from them.
    /// </summary>
    public async Task AttachAsync(ProfileSession session, bool offerAccounts = true)
    {
        _session = session;
        _list.Session = session;
        _commands = new MailCommands(session);
        Title = L.T("IxneVio – {0}", session.Profile.Name);
        ProfileText.Text = session.Profile.Name;

        _options = await AppOptions.LoadAsync(session.Store);
        AppTheme.Apply(_options.Colors);
        ShortcutMap.Current = _options.BuildShortcuts();
        ApplyShortcutLabels();
        SpellChecking.Configure(_options.SpellAutoDetect, _options.SpellExtraLanguages);
        Reader.Attach(session, _options);
        SearchBox.ItemsSource = _options.SearchHistory.ToList();
        _list.Scope = _options.MailSearchScope;
        _list.IncludeDeleted = _options.SearchIncludeDeleted;
        _list.IncludeAttachments = _options.SearchAttachments;
        // A stored value of 0 means all search fields.
        _list.Fields = _options.MailSearchFields == 0 ? MailSearchField.All : _options.MailSearchFields;
        UpdateSessionMenus();
        AttachExternalCommands();

        // Batches that touch neither messages, folders nor accounts and contain no reset are
        // ignored. Any other batch marks both folders and messages dirty and restarts the reload
        // timer rather than reloading immediately.
        session.Changes.Changed += (_, changes) =>
        {
            if (changes.Where(c => c.Collection is "messages" or "folders" or "accounts"
                || c.Kind == ChangeKind.Reset).ToList().Count == 0)
                return;
            _foldersDirty = true;
            _messagesDirty = true;
            _reloadTimer.Stop();
            _reloadTimer.Start();
        };
        // selectDefault makes the tree's default folder current when no folder is selected yet.
        await ReloadFoldersAsync(selectDefault: true);
        if (offerAccounts)
        {
            // With only local accounts, or none at all, the window is disabled and the first-run
            // dialog repeats until a non-local account exists.
            if (_tree.Accounts.All(a => a.Kind == AccountKind.Local))
            {
                StatusText.Text = L.T("Noch kein E-Mail-Konto eingerichtet – über „Konten …“ hinzufügen.");
                IsEnabled = false;
                while (_tree.Accounts.All(a => a.Kind == AccountKind.Local))
                {
                    var choice = await new FirstRunWindow().ShowDialog<FirstRunChoice>(this);
                    if (choice == FirstRunChoice.Account)
                        await new AccountsWindow(Session, firstRun: true).ShowDialog(this);
                    else if (choice == FirstRunChoice.Settings)
                        await new SettingsTransferWindow(Session, export: false).ShowDialog(this);
                    else if (choice == FirstRunChoice.Program)
                        await new ImportWindow(Session).ShowDialog(this);
                    await ReloadFoldersAsync(selectDefault: true);
                    // Example: with still only local accounts, choosing None closes the window and
                    // returns. Choosing Settings or Program with no account added shows the dialog
                    // again.
                    if (_tree.Accounts.All(a => a.Kind == AccountKind.Local) && choice == FirstRunChoice.None)
                    {
                        Close();
                        return;
                    }
                }
                IsEnabled = true;
            }
        }
        // nach Spracheinstellung/Wörterbuch-Download: jetzt ist das Wörterbuch der
            // neuen Sprache da
        if (SpellChecking.CheckAfterRestart)
        {
            // The flag is cleared before the offer so it is made once.
            SpellChecking.CheckAfterRestart = false;
            if (L.Find(L.Language) is { } language)
                await OfferDictionaryAsync(language);
        }
    }

    private async Task ReloadFoldersAsync(bool selectDefault = false)
    {
        try
        {
            // Cleared at the start, so a change that arrives during loading sets it again and
            // causes another reload.
            _foldersDirty = false;
            var (accounts, folders) = await LoadMailFoldersAsync();
            _unread = await Session.Mail.GetUnreadCountsAsync();
            _total = await Session.Mail.GetTotalCountsAsync();
            _tree = new MailFolderTree(accounts, folders, await AllInboxesOptions.LoadAsync(Session.Store));
            _list.Tree = _tree;
            UpdateUnreadBadge();
            // The current folder is kept unless its id is null, or it is not the virtual
            // all-inboxes folder and no longer resolves. Example: a deleted folder gives a
            // non-null id with a null CurrentFolder, so the default is chosen. A null id with
            // selectDefault false stays null.
            if (_list.CurrentFolderId == null || (_list.CurrentFolderId != "virtual:inboxes"
                                                  && _list.CurrentFolder == null))
                _list.CurrentFolderId = selectDefault || _list.CurrentFolderId != null
                    ? _tree.DefaultFolderId()
                    : null;
            var roots = _tree.Build(new MailFolderTreeOptions
            {
                FavoriteOrder = _options.FavoriteOrder,
                MailboxOrder = _options.MailboxOrder,
                Hide = f => IsHiddenLocalFolder(f)
            });
            // The flag must be reset on every path; the catch block does the same on failure.
            _selectingFolder = true; // die SelectedItem-Zuweisung am Ende darf hier nicht anstoßen
            _folderEntries.Clear();
            foreach (var node in roots)
                _folderEntries.Add(new FolderEntry(node));
            // Covers nested entries too. Expansion comes from the options, and the third argument
            // is true only for top-level entries. Handlers are attached to the newly created
            // entries, since the old ones were cleared.
            foreach (var entry in _folderEntries.SelectMany(e => e.SelfAndDescendants()))
            {
                entry.IsExpanded = MailFolderTree.IsExpanded(_options, entry.Key, _folderEntries.Contains(entry));
                entry.PropertyChanged += FolderEntry_PropertyChanged;
                UpdateCount(entry);
            }
            FolderTree.SelectedItem = FindEntry(_list.CurrentFolderId);
            _selectingFolder = false;
            // keepSelection keeps the selected messages across the rebuild where possible.
            await ReloadMessagesAsync(keepSelection: true);
        }
        catch (Exception ex)
        {
            // Without this reset a failed load would leave later folder selections suppressed.
            _selectingFolder = false;
            Log.Error("Ordner laden", ex);
            StatusText.Text = L.T("Fehler beim Laden: ") + ex.Message;
        }
    }

    private async Task<(List<MailAccount> Accounts, List<FolderItem> Folders)> LoadMailFoldersAsync()
    {
        // Disabled accounts are dropped, but local accounts are kept whether enabled or not. Only
        // folders of kind Mail are collected.
        var accounts = (await Session.Accounts.GetAllAsync()).Where(a => a.Enabled || a.Kind == AccountKind.Local).ToList();
        var folders = new List<FolderItem>();
        foreach (var account in accounts)
            folders.AddRange((await Session.Store.GetFoldersAsync(account.Id)).Where(f => f.Kind == FolderKind.Mail));
        return (accounts, folders);
    }

    /// <summary>
    /// Used as the tree's Hide predicate. It passes the current option, the selected folder id and
    /// the total counts on to the tree's own rule.
    /// </summary>
    private bool IsHiddenLocalFolder(FolderItem folder) =>
        _tree.IsHiddenLocalFolder(folder, _options.ShowEmptyLocalMailFolders, _list.CurrentFolderId, _total);
}
