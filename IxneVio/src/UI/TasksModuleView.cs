/*
 * Shows tasks and flagged mails in three panes: a tree of fixed views and per-account task lists,
 * a list of rows, and a detail panel for a single selected row. Loading runs from ReloadAsync,
 * which can first rebuild the tree through LoadFoldersAsync, into LoadListAsync, which picks a row
 * source by _selectedKey and stores the rows in _rows. FillList then filters those rows by search
 * text and the done option and rebuilds the list items. Store changes, the periodic timer and
 * quick add all restart the 300 ms reloadTimer, and _loadVersion lets only the newest load fill
 * the list. The complete, delete, due, category and move commands save through the session without
 * reloading, so their effect shows once OnChanges or the periodic refresh reloads.
 */
using System.ComponentModel;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Ansicht „Aufgaben": die Aufgabenlisten links, die Aufgaben in der Mitte, die Details rechts;
/// dazu eine feste Ansicht mit den gekennzeichneten E-Mails.
/// </summary>
public class TasksModuleView : UserControl, IModuleView
{
    /// <summary>
    /// Keys of the fixed views. Each is used as node Name and Tag in the tree and as a value of
    /// _selectedKey. Task lists are selected under the key "f:" plus the folder id, which
    /// LoadListAsync and IsTaskList recognise by that prefix.
    /// </summary>
    private const string KeyAll = "v:all";
    private const string KeyToday = "v:today";
    private const string KeyOverdue = "v:overdue";
    private const string KeyDone = "v:done";
    private const string KeyFlagged = "v:flagged";
    /// <summary>
    /// Private data format name for dragged task ids. DragOver and DragDrop accept only data that
    /// carries it, so drags from other sources find no target.
    /// </summary>
    private const string DragFormat = "IxneVio.TaskIds";

    /// <summary>
    /// Set once by Initialize. The public entry points and most handlers return early while it is
    /// null.
    /// </summary>
    private MainForm? _host;
    /// <summary>
    /// True until the first load and again whenever changes arrive while the view is hidden.
    /// OnActivated reloads with folders while it is set.
    /// </summary>
    private bool _stale = true;
    /// <summary>
    /// Requests a tree rebuild on the next ReloadAsync. OnChanges and the periodic timer set it,
    /// and ReloadAsync clears it just before LoadFoldersAsync runs.
    /// </summary>
    private bool _foldersPending = true;
    /// <summary>
    /// True while code changes items, check boxes or selection in lvTasks. The SelectedIndexChanged
    /// and ItemCheck handlers ignore events raised during that time.
    /// </summary>
    private bool _fillingList;
    /// <summary>
    /// True while BuildTree runs and while Initialize sets the scope combo and the done box.
    /// AfterSelect, the combo handler and the done box handler return at once while it is set.
    /// </summary>
    private bool _buildingTree;
    /// <summary>
    /// Set by MouseDown on a multi-click away from the check box and cleared on MouseUp. ItemCheck
    /// reverts any toggle while it is set.
    /// </summary>
    private bool _suppressCheck;
    /// <summary>
    /// Incremented by every load request. A load compares its own number against this after each
    /// await and drops its rows if a newer request has started.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// Trimmed search text. Empty means no search, and every search check in the class tests its
    /// length.
    /// </summary>
    private string _search = string.Empty;
    /// <summary>
    /// Current view key. It survives tree rebuilds; BuildTree resets it to KeyAll if the node is
    /// gone, and list create and delete set it directly before reloading.
    /// </summary>
    private string _selectedKey = KeyAll;
    /// <summary>
    /// Id to select after the next fill. ShowItem and quick add set it, and FillList clears it only
    /// once that row is in the list.
    /// </summary>
    private string? _pendingSelectId;
    /// <summary>
    /// Caches replaced by LoadFoldersAsync. _folders holds every task folder, including those
    /// hidden from the tree under "Ausgewählte Listen".
    /// </summary>
    private List<MailAccount> _accounts = new();
    private List<FolderItem> _folders = new();
    /// <summary>
    /// Maps a mail folder id to an "account › folder" label for the flagged view.
    /// LoadMailFolderNamesAsync fills it only when a flagged mail's folder is missing.
    /// </summary>
    private Dictionary<string, string> _mailFolderNames = new();
    private List<CategoryItem> _categories = new();
    private List<TaskRow> _rows = new();
    /// <summary>
    /// Single comparer kept across refills. Column clicks change its state, and FillList detaches
    /// it and sets it again.
    /// </summary>
    private readonly RowComparer _sorter = new();
    /// <summary>
    /// Search scope and field mask, read from the options in Initialize and saved back whenever
    /// they change.
    /// </summary>
    private ItemSearchScope _searchScope;
    private int _searchFields;
    /// <summary>
    /// Display names for the host's scope picker. Their positions are read back as ItemSearchScope
    /// values through SearchScopeIndex and SetSearchScopeIndex.
    /// </summary>
    public string[] SearchScopeNames { get; } = new[] { L.T("Aktuelle Ansicht"), L.T("Alle Aufgaben") };
    public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Tasks);
    /// <summary>
    /// Created in Initialize from the list font and disposed by TasksModuleView_Disposed.
    /// CreateItem uses it only when it is not null.
    /// </summary>
    private Font? _strikeFont;
    private TreeNode? _dropNode;           // beim Ziehen hervorgehobener Ziel-Ordner

    /// <summary>
    /// The designer builds every control first, so Localizer.Apply has to run afterwards to reach
    /// them.
    /// </summary>
    public TasksModuleView()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    public AppModule Module => AppModule.Tasks;

    /// <summary>
    /// Dereferences _host without a check, so it is valid only after Initialize.
    /// </summary>
    private ProfileSession Session => _host!.Session;

    /// <summary>
    /// Has to run once before the view is used. It stores the host, reads the search and list
    /// options, applies theme and icons, and attaches the sorter. It does not load data; the first
    /// OnActivated does that because _stale starts out true.
    /// </summary>
    public void Initialize(MainForm host)
    {
        _host = host;
        // Sets up the periodic timer from the session's settings without waiting for it. The tick
        // handler applies the settings again after each tick.
        _ = PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, host.Session);
        _searchScope = host.Options.TasksSearchScope;
        _searchFields = host.Options.TasksSearchFields;
        Theme.Apply(toolStrip);
        ctxTask.Renderer = Theme.Renderer;
        ctxFolder.Renderer = Theme.Renderer;
        // Guards the scope combo and check box events while their start values are set.
        _buildingTree = true;
        cboTaskScope.Items.Add(L.T("Ausgewählte Listen"));
        cboTaskScope.Items.Add(L.T("Alle Listen"));
        // A missing option counts as "Alle Listen".
        cboTaskScope.SelectedIndex = host.Options.TasksShowAllFolders != false ? 1 : 0;
        // Set inside the guard, so chkShowDone_CheckedChanged neither saves the option again nor
        // refills the list.
        chkShowDone.Checked = host.Options.TasksShowCompleted;
        _buildingTree = false;
        btnNewTask.Image = AppIcons.Large(AppIcon.NewItem);
        btnOpen.Image = AppIcons.Large(AppIcon.Edit);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnComplete.Image = AppIcons.Large(AppIcon.Check);
        btnReopen.Image = AppIcons.Large(AppIcon.Refresh);
        ddDue.Image = AppIcons.Large(AppIcon.Today);
        ddCategorize.Image = AppIcons.Large(AppIcon.Category);
        btnNewList.Image = AppIcons.Large(AppIcon.FolderAdd);
        btnRenameList.Image = AppIcons.Large(AppIcon.Edit);
        btnDeleteList.Image = AppIcons.Large(AppIcon.Trash);
        ctxOpen.Image = AppIcons.Small(AppIcon.Edit);
        ctxComplete.Image = AppIcons.Small(AppIcon.Check);
        ctxDelete.Image = AppIcons.Small(AppIcon.Delete);
        ctxNewList.Image = AppIcons.Small(AppIcon.FolderAdd);
        ctxDeleteList.Image = AppIcons.Small(AppIcon.Trash);
        mnuDueToday.Image = AppIcons.Small(AppIcon.Today);
        mnuDueTomorrow.Image = AppIcons.Small(AppIcon.Day);
        mnuDueThisWeek.Image = AppIcons.Small(AppIcon.WorkWeek);
        mnuDueNextWeek.Image = AppIcons.Small(AppIcon.Week);
        mnuDuePickDate.Image = AppIcons.Small(AppIcon.Month);
        mnuDueNone.Image = AppIcons.Small(AppIcon.Close);
        // These keys are the image names used by AddFixedNode and BuildTree ("account", "list").
        // Renaming a key here breaks the tree icons.
        imgTree.Images.Add("tasks", AppIcons.Get(AppIcon.Tasks, 16, Theme.AccentDark));
        imgTree.Images.Add("today", AppIcons.Get(AppIcon.Today, 16, Theme.AccentDark));
        imgTree.Images.Add("overdue", AppIcons.Get(AppIcon.Warning, 16, Theme.Danger));
        imgTree.Images.Add("done", AppIcons.Get(AppIcon.Check, 16, Theme.AccentDark));
        imgTree.Images.Add("flag", AppIcons.Get(AppIcon.Flag, 16, Theme.FlagColor));
        imgTree.Images.Add("account", AppIcons.Get(AppIcon.Account, 16, Theme.TextMuted));
        imgTree.Images.Add("list", AppIcons.Get(AppIcon.List, 16, Theme.AccentDark));
        // Strikeout font for completed rows; it is disposed with the view.
        _strikeFont = new Font(lvTasks.Font, FontStyle.Strikeout);
        // Attaching the sorter makes new items sort by due date, column 2, ascending at first.
        lvTasks.ListViewItemSorter = _sorter;
        Disposed += TasksModuleView_Disposed;
        // With no selection yet, this disables every row command and both list commands.
        UpdateCommands();
    }

    private void TasksModuleView_Disposed(object? sender, EventArgs e)
    {
        _strikeFont?.Dispose();
    }

    public void OnActivated()
    {
        if (_host is null)
        {
            return;
        }
        // A stale view reloads both tree and list. Otherwise only the status text is sent to the
        // host again, because the host holds a single status line.
        if (_stale)
        {
            _ = ReloadAsync(foldersToo: true);
        }
        else
        {
            UpdateStatus();
        }
    }

    public void OnChanges(IReadOnlyList<ChangeEntry> changes)
    {
        if (_host is null)
        {
            return;
        }
        // A reset or any change to folders, accounts or categories can change the tree nodes or
        // their labels.
        var listsChanged = changes.Any(c => c.Kind == ChangeKind.Reset ||
            c.Collection == Collections.Folders.Name ||
            c.Collection == Collections.Accounts.Name ||
            c.Collection == Collections.Categories.Name);
        // Changes to any task count here, even tasks from lists not currently shown.
        var tasksChanged = changes.Any(c => c.Collection == Collections.Tasks.Name);
        // Mail changes matter only while the flagged-mail view is showing.
        var flaggedView = _selectedKey == KeyFlagged && changes.Any(c => c.Collection == Collections.Messages.Name);
        if (!listsChanged && !tasksChanged && !flaggedView)
        {
            return;
        }
        // Task changes also refresh the tree, because the open counts in the list names come from
        // LoadFoldersAsync.
        _foldersPending |= listsChanged || tasksChanged;
        // While hidden, only note that a reload is due; OnActivated then reloads with folders when
        // the view is shown again.
        if (!Visible)
        {
            _stale = true;
            return;
        }
        // Restarting the timer debounces bursts of changes into one reload 300 ms after the last
        // one.
        reloadTimer.Stop();
        reloadTimer.Start();
    }

    /// <summary>
    /// Handles keys only while the task list has focus; returning false lets the host handle the
    /// key.
    /// </summary>
    public bool HandleKey(Keys keyData)
    {
        if (!lvTasks.Focused)
        {
            return false;
        }

        // The configurable shortcut map is checked first. The fixed keys below apply only when it
        // finds no command for the chord.
        switch (ShortcutMap.Current.Find(KeyChords.From(keyData), ShortcutScope.Tasks))
        {
            case "Tasks.ToggleDone":
                var rows = SelectedRows();
                if (rows.Count > 0)
                {
                    // Reopens all rows when every selected row is already done; otherwise
                    // completes them all. E.g. two done rows and one open row all become done.
                    _ = SetCompletedAsync(rows, !rows.All(r => r.Completed));
                }
                return true;
            case "Tasks.SelectAll":
                // Suppresses a selection event for each item; UpdateSelectionUi then runs once for
                // the whole list.
                _fillingList = true;
                foreach (ListViewItem listItem in lvTasks.Items)
                {
                    listItem.Selected = true;
                }
                _fillingList = false;
                UpdateSelectionUi();
                return true;
        }
        switch (keyData)
        {
            case Keys.Enter:
                OpenSelected();
                return true;
            case Keys.Delete:
                btnDelete_Click(this, EventArgs.Empty);
                return true;
            // With no selection the case is skipped and false is returned, so Ctrl+C reaches the
            // host.
            case Keys.Control | Keys.C when SelectedRows().Count > 0:
                _ = CopySelectionAsync();
                return true;
        }
        return false;
    }

    /// <summary>Springt zu einer Aufgabe und öffnet sie.</summary>
    public async void ShowItem(string itemId)
    {
        if (_host is null)
        {
            return;
        }
        try
        {
            // The task is read from the store instead of the list, so it can be shown even when
            // the current view does not hold it.
            TaskItem? task = await Session!.Store.GetAsync<TaskItem>(Collections.Tasks, itemId);
            if (task == null)
            {
                return;
            }

            _pendingSelectId = task.Id;
            // The view switches to the task's list unless "Meine Aufgaben" is showing, which
            // already holds it.
            if (_selectedKey != KeyAll && _selectedKey != "f:" + task.FolderId)
            {
                _selectedKey = "f:" + task.FolderId;
            }
            // Reload with folders so the tree selects the new key and the pending id gets
            // selected.
            await ReloadAsync(foldersToo: true);
            // The editor opens only after the reload, so the list already shows and selects the
            // task behind it.
            TaskForm.ShowTask(Session!, task, isNew: false);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabe anzeigen"), ex);
        }
    }

    /// <summary>Suchergebnisse gelten hier für jede gerade ausgewählte Liste oder für alle Aufgabenlisten.</summary>
    public void Search(string text)
    {
        // Read before _search is replaced: leaving an all-tasks search also needs a reload, since
        // _rows still hold every task.
        bool wasAll = _search.Length > 0 && _searchScope == ItemSearchScope.All;
        // A null argument counts as no search.
        _search = text?.Trim() ?? string.Empty;
        if (_host is null)
        {
            return;
        }
        // Only the all-tasks scope reads a different set from the store; any other search just
        // filters the rows already loaded.
        if (wasAll || (_search.Length > 0 && _searchScope == ItemSearchScope.All))
        {
            // Bei der Suche über alle Aufgaben den Inhalt neu laden, statt nur die sichtbare Liste zu filtern.
            _ = LoadListOnlyAsync();
        }
        else
        {
            // Only re-filters _rows in memory; the store is not read again.
            FillList();
        }
    }

    public int SearchScopeIndex => (int)_searchScope;
    public event EventHandler? SearchScopeChanged;
    /// <summary>
    /// Saves the new scope in the options and tells listeners. The store is read again only while a
    /// search is active, since without search text the scope has no effect.
    /// </summary>
    public void SetSearchScopeIndex(int index)
    {
        ItemSearchScope scope = (ItemSearchScope)index;
        if (scope == _searchScope || _host is null)
        {
            return;
        }
        _searchScope = scope;
        SearchScopeOptions.Save(_host, o => o.TasksSearchScope = scope);
        SearchScopeChanged?.Invoke(this, EventArgs.Empty);
        if (_search.Length > 0)
        {
            _ = LoadListOnlyAsync();
        }
    }

    public int SearchFields => _searchFields;
    /// <summary>
    /// Changes only which fields FillList matches against. A full list reload still runs when a
    /// search is active, and a change with no search text is only saved.
    /// </summary>
    public void SetSearchFields(int fields)
    {
        if (fields == _searchFields || _host is null)
        {
            return;
        }
        _searchFields = fields;
        SearchScopeOptions.Save(_host, o => o.TasksSearchFields = fields);
        SearchScopeChanged?.Invoke(this, EventArgs.Empty);
        if (_search.Length > 0)
        {
            _ = LoadListOnlyAsync();
        }
    }

    /// <summary>Legt im Ordner der ausgewählten Liste oder bei einer festen Ansicht im Standardordner eine neue Aufgabe an.</summary>
    public async void NewItem()
    {
        if (_host is null)
        {
            return;
        }
        try
        {
            // Uses the selected list, or the default task list for fixed views and account nodes.
            // Null means there is no list at all.
            FolderItem? folder = await GetTargetFolderAsync();
            if (folder is null)
            {
                MessageBox.Show(this, L.T("Es gibt noch keine Aufgabenliste. Legen Sie zuerst eine Liste an."),
                    L.T("Neue Aufgabe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The task is not saved here; the TaskForm opened with isNew true receives it unsaved.
            var task = new TaskItem { AccountId = folder.AccountId, FolderId = folder.Id };
            // Same rule as quick add: tasks created from the today or overdue view are due today.
            if (_selectedKey is KeyToday or KeyOverdue)
            {
                task.DueDate = TaskNoteUi.FloatingDate(DateTime.Today);
            }
            TaskForm.ShowTask(Session!, task, true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Neue Aufgabe"), ex);
        }
    }
    #region Daten laden

    /// <summary>
    /// Every tick marks the tree as due. A visible view reloads after the debounce, and a hidden
    /// one waits for OnActivated.
    /// </summary>
    private async void timerPeriodicRefresh_Tick(object? sender, EventArgs e)
    {
        // The periodic refresh also reloads the tree so the open counts stay current.
        _foldersPending = true;
        if (Visible)
        {
            reloadTimer.Stop();
            reloadTimer.Start();
        }
        else
        {
            _stale = true;
        }
        // The timer is set up again after each tick from the session's settings.
        await PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, Session!);
    }

    /// <summary>
    /// Stopping first makes the timer fire once per burst of restarts. E.g. three changes within
    /// 300 ms cause a single reload.
    /// </summary>
    private void reloadTimer_Tick(object? sender, EventArgs e)
    {
        reloadTimer.Stop();
        _ = ReloadAsync(_foldersPending);
    }

    /// <summary>
    /// The shared reload path for the tree and the list. Errors are only logged, because callers
    /// start it without awaiting it.
    /// </summary>
    private async Task ReloadAsync(bool foldersToo)
    {
        if (_host is null)
        {
            return;
        }
        // Cleared before the await so a change arriving during the load marks the view stale again
        // instead of being lost.
        _stale = false;
        // Each load takes a new version; a load that finds _loadVersion moved on after an await
        // drops its result, so only the newest request fills the list.
        var version = ++_loadVersion;
        try
        {
            // An empty tree also forces folders to load, as on the very first call.
            if (foldersToo || _foldersPending || tvFolders.Nodes.Count == 0)
            {
                _foldersPending = false;
                await LoadFoldersAsync();
                // A newer load started while folders were loading; stop here so this stale call
                // does not fill the list.
                if (version != _loadVersion)
                {
                    return;
                }
            }
            // The version from above is passed on, so LoadListAsync can tell whether a newer
            // request has started while it awaits.
            await LoadListAsync(version);
        }
        catch (Exception ex)
        {
            Log.Error("Aufgaben laden", ex);
        }
    }

    /// <summary>
    /// All data is fetched before any field is assigned. If a query throws, the previous accounts,
    /// folders and categories stay in place and the tree is not rebuilt.
    /// </summary>
    private async Task LoadFoldersAsync()
    {
        List<MailAccount> accounts = TaskNoteUi.SortAccounts(await Session!.Accounts.GetAllAsync());
        List<FolderItem> folders = await Session.Items.GetFoldersAsync(FolderKind.Tasks);
        List<CategoryItem> categories = await Session.Items.GetCategoriesAsync();
        // Counts only tasks that are not completed, one count per folder id; lists with zero show
        // no number.
        Dictionary<string, long> counts = await Session.Store.CountByAsync<TaskItem>(
            Collections.Tasks, nameof(TaskItem.FolderId),
            StoreQuery.All().Where(nameof(TaskItem.Status), QueryOp.Ne, TaskState.Completed));
        _accounts = accounts;
        _folders = folders;
        _categories = categories;
        BuildTree(counts);
    }

    /// <summary>
    /// Rebuilds the whole tree: the five fixed views first, then one node per account with its task
    /// lists. The counts come from LoadFoldersAsync and apply only to list labels.
    /// </summary>
    private void BuildTree(Dictionary<string, long> counts)
    {
        // _buildingTree blocks AfterSelect while nodes are added and selected, so building the
        // tree does not start a list load.
        _buildingTree = true;
        tvFolders.BeginUpdate();
        try
        {
            // The highlighted node is removed from the tree below, so the reference is dropped
            // before clearing.
            _dropNode = null;
            tvFolders.Nodes.Clear();
            AddFixedNode(KeyAll, L.T("Meine Aufgaben"), "tasks");
            AddFixedNode(KeyToday, L.T("Heute fällig"), "today");
            AddFixedNode(KeyOverdue, L.T("Überfällig"), "overdue");
            AddFixedNode(KeyDone, L.T("Erledigt"), "done");
            AddFixedNode(KeyFlagged, L.T("Gekennzeichnete E-Mails"), "flag");
            foreach (MailAccount account in _accounts)
            {
                // With "Ausgewählte Listen" only lists marked visible are shown; accounts without
                // a list shown get no node.
                bool showAll = _host?.Options.TasksShowAllFolders ?? true;
                // Under "Ausgewählte Listen" only lists with IsVisible set are kept. Without a
                // host the option counts as "Alle Listen".
                var accountFolders = _folders.Where(f =>
                    f.AccountId == account.Id && (showAll || f.IsVisible)).ToList();
                if (accountFolders.Count == 0)
                {
                    continue;
                }
                var accountNode = new TreeNode(TaskNoteUi.AccountName(account))
                {
                    Tag = account, Name = "a:" + account.Id, ImageKey = "account", SelectedImageKey = "account",
                    ForeColor = Theme.TextMuted
                };
                tvFolders.Nodes.Add(accountNode);
                // A list with open tasks gets its count in the label, e.g. "Einkauf (3)". A list
                // with no entry or a count of 0 shows its bare name.
                TaskNoteUi.AddFolderNodes(accountNode.Nodes, accountFolders,
                    f => counts.TryGetValue(f.Id, out var c) && c > 0 ? $"{f.Name} ({c})" : f.Name, "list");
            }
            // Expanding all account nodes keeps every list visible without extra clicks.
            tvFolders.ExpandAll();
            TreeNode? node = TaskNoteUi.FindNode(tvFolders, _selectedKey);
            // If the previous selection is gone or an account node would be selected, fall back to
            // "Meine Aufgaben".
            if (node == null || node.Tag is MailAccount)
            {
                node = tvFolders.Nodes[0];
                _selectedKey = KeyAll;
            }
            // Selected while the guard is on, so AfterSelect loads nothing. ReloadAsync loads the
            // list itself afterwards.
            tvFolders.SelectedNode = node;
        }
        finally
        {
            tvFolders.EndUpdate();
            _buildingTree = false;
        }
        UpdateViewTitle();
    }

    /// <summary>
    /// The key string serves as both Name and Tag, so SelectedFolder gets null for a fixed view and
    /// TaskNoteUi.FindNode can locate the node by key.
    /// </summary>
    private void AddFixedNode(string key, string text, string image)
    {
        tvFolders.Nodes.Add(new TreeNode(text)
        {
            Name = key, Tag = key, ImageKey = image, SelectedImageKey = image
        });
    }

    /// <summary>
    /// Null for fixed views and account nodes; the list commands and the folder context menu depend
    /// on it.
    /// </summary>
    private FolderItem? SelectedFolder => tvFolders.SelectedNode?.Tag as FolderItem;

    /// <summary>
    /// Picks a row source by view: an all-tasks search, the flagged mails, done tasks, one list, or
    /// the open tasks filtered by date. The rows are stored and shown only if no newer load has
    /// started.
    /// </summary>
    private async Task LoadListAsync(int version)
    {
        // ToDictionary needs unique folder ids. Tasks whose folder is not in _folders get an empty
        // folder name.
        var folderNames = _folders.ToDictionary(f => f.Id, f => f.Name);
        DateTime today = DateTime.Today;
        List<TaskRow> rows;
        // An all-tasks search loads every folder in _folders one by one, including lists hidden
        // from the tree.
        if (_search.Length > 0 && _searchScope == ItemSearchScope.All)
        {
            var all = new List<TaskItem>();
            foreach (var folder in _folders)
            {
                all.AddRange(await Session!.Items.GetTasksAsync(folder.Id));
            }
            rows = all.Select(t => new TaskRow { Task = t, FolderName = folderNames.GetValueOrDefault(t.FolderId, string.Empty) }).ToList();
        }
        else if (_selectedKey == KeyFlagged)
        {
            // Only mails whose flag is Flagged are read. Mails whose flag is Completed are not
            // part of this view.
            List<MailItem> mails = await Session!.Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.By(nameof(MailItem.Flag), FlagStatus.Flagged));
            // Folder names are fetched again only when a mail's folder is unknown, so repeated
            // loads of the same mails make no extra queries.
            if (mails.Any(m => !_mailFolderNames.ContainsKey(m.FolderId)))
            {
                await LoadMailFolderNamesAsync();
            }
            rows = mails.Select(m => new TaskRow { Mail = m, FolderName = _mailFolderNames.GetValueOrDefault(m.FolderId, string.Empty) }).ToList();
        }
        else
        {
            List<TaskItem> tasks;
            if (_selectedKey == KeyDone)
            {
                tasks = await Session!.Store.QueryAsync<TaskItem>(Collections.Tasks,
                    StoreQuery.By(nameof(TaskItem.Status), TaskState.Completed));
            }
            else if (_selectedKey.StartsWith("f:", StringComparison.Ordinal))
            {
                // Strips the "f:" prefix to get the folder id.
                tasks = await Session!.Items.GetTasksAsync(_selectedKey[2..]);
            }
            else
            {
                // Today and Overdue filter the open tasks in memory by the due date's day. E.g. on
                // 10 Mar a task due 10 Mar 18:00 is in Today, and one due 9 Mar is in Overdue.
                tasks = await Session!.Items.GetOpenTasksAsync();
                if (_selectedKey == KeyToday)
                {
                    tasks = tasks.Where(t => t.DueDate.HasValue && t.DueDate.Value.Date == today).ToList();
                }
                else if (_selectedKey == KeyOverdue)
                {
                    tasks = tasks.Where(t => t.DueDate.HasValue && t.DueDate.Value.Date < today).ToList();
                }
            }
            rows = tasks.Select(t => new TaskRow { Task = t, FolderName = folderNames.GetValueOrDefault(t.FolderId, string.Empty) }).ToList();
        }
        // A newer ReloadAsync or LoadListOnlyAsync has started while this one awaited; its rows
        // win and these are discarded.
        if (version != _loadVersion)
        {
            return;
        }
        // Replacing _rows here is what lets FillList and the drag-and-drop handler see the new
        // rows.
        _rows = rows;
        FillList();
    }

    /// <summary>
    /// Builds a new map of every mail folder of every account and then swaps it in. Each label has
    /// the form "account › folder name".
    /// </summary>
    private async Task LoadMailFolderNamesAsync()
    {
        var names = new Dictionary<string, string>();
        foreach (MailAccount account in await Session!.Accounts.GetAllAsync())
        {
            string accountName = TaskNoteUi.AccountName(account);
            foreach (FolderItem folder in await Session.Store.GetFoldersAsync(account.Id))
            {
                names[folder.Id] = accountName + " › " + folder.Name;
            }
        }
        _mailFolderNames = names;
    }

    #endregion

    #region Liste

    /// <summary>Füllt die Liste neu und lässt zuvor markierte Aufgaben wieder wirken.</summary>
    private void FillList()
    {
        // Ids are taken before the list is cleared so the same rows can be selected again after
        // the refill.
        var selected = SelectedRows().Select(r => r.Id).ToHashSet();
        // A pending id from ShowItem or quick add replaces the previous selection.
        if (_pendingSelectId != null)
        {
            selected.Clear();
            selected.Add(_pendingSelectId);
        }

        // Search filters rows in memory; an empty search text keeps all rows, as far as
        // TaskNoteUi.Matches allows.
        var visible = _rows.Where(r => TaskNoteUi.Matches(r.SearchTextOf(_searchFields), _search)).ToList();
        // The done filter and done groups apply only to a single task list, not to the fixed views
        // or an all-tasks search.
        bool showDoneControl = IsTaskList;
        // The done groups follow the check box only inside a single list; other views show every
        // row they loaded.
        bool addDoneGroups = showDoneControl && chkShowDone.Checked;
        if (showDoneControl && !addDoneGroups)
        {
            visible = visible.Where(r => !r.Completed).ToList();
        }
        // Groups are shown only when both open and completed rows are visible; with one kind only,
        // a flat list is used.
        bool openGroupNeeded = addDoneGroups && visible.Any(r => r.Completed) && visible.Any(r => !r.Completed);

        // Suppresses selection events while items are rebuilt; UpdateSelectionUi runs once at the
        // end instead.
        _fillingList = true;
        lvTasks.BeginUpdate();
        try
        {
            // The sorter is removed during the bulk add and set again afterwards, which sorts the
            // items once.
            lvTasks.ListViewItemSorter = null;
            lvTasks.Items.Clear();
            lvTasks.Groups.Clear();
            ListViewGroup? openGroup = null;
            ListViewGroup? doneGroup = null;
            if (openGroupNeeded)
            {
                openGroup = new ListViewGroup(L.T("Offene Aufgaben"));
                doneGroup = new ListViewGroup(L.T("Erledigte Aufgaben"));
                lvTasks.Groups.AddRange([openGroup, doneGroup]);
            }
            lvTasks.ShowGroups = openGroupNeeded;
            // Items are created in the order of the filtered rows; the sorter fixes their order
            // once it is set again.
            ListViewItem[] items = visible.Select(CreateItem).ToArray();
            lvTasks.Items.AddRange(items);
            if (openGroupNeeded)
            {
                foreach (ListViewItem item in items)
                {
                    // Each item joins the group that matches its row's completed state.
                    item.Group = ((TaskRow)item.Tag!).Completed ? doneGroup : openGroup;
                }
            }
            lvTasks.ListViewItemSorter = _sorter;
            ListViewItem? first = null;
            // Runs after the sorter was set again, so first ends up as the topmost selected item
            // in sorted order.
            foreach (ListViewItem item in lvTasks.Items)
            {
                if (selected.Contains(((TaskRow)item.Tag!).Id))
                {
                    item.Selected = true;
                    first ??= item;
                }
            }
            if (first != null)
            {
                first.Focused = true;
                first.EnsureVisible();
                // The pending id is cleared only once its row is actually in the list; otherwise
                // the next refill tries again.
                if (_pendingSelectId is string pending && first.Tag is TaskRow firstRow && firstRow.Id == pending)
                {
                    _pendingSelectId = null;
                }
            }
        }
        finally
        {
            lvTasks.EndUpdate();
            _fillingList = false;
        }
        // The last column shows the mail folder for flagged mails and the task list otherwise.
        colFolder.Text = _selectedKey == KeyFlagged ? L.T("Ordner") : L.T("Aufgabenliste");
        // The done check box is shown only where it has an effect, that is in a single task list.
        chkShowDone.Visible = showDoneControl;
        UpdateSelectionUi();
        // The status counts the items just added, so it reflects the filters.
        UpdateStatus();
    }

    /// <summary>
    /// The sub-items are added in column order; their positions have to match the columns and the
    /// cases in RowComparer. Checked is set while _fillingList is true, so ItemCheck does not save
    /// it.
    /// </summary>
    private ListViewItem CreateItem(TaskRow row)
    {
        var item = new ListViewItem(string.Empty)
        {
            Tag = row,
            Checked = row.Completed
        };
        item.SubItems.Add(row.Subject.Length == 0 ? L.T("(ohne Betreff)") : row.Subject);
        item.SubItems.Add(TaskNoteUi.FormatDate(row.Due));
        item.SubItems.Add(TaskNoteUi.FormatDate(row.Start));
        item.SubItems.Add(row.StatusText);
        // Mail rows leave the percent column empty.
        item.SubItems.Add(row.Task is null ? string.Empty : row.Percent + " %");
        item.SubItems.Add(TaskNoteUi.PriorityText(row.Importance));
        item.SubItems.Add(string.Join(", ", row.Categories));
        item.SubItems.Add(row.FolderName);
        // Colour goes by the first case that applies: done rows are muted and struck through, then
        // overdue rows are red, then rows due today use the accent colour.
        if (row.Completed)
        {
            item.ForeColor = Theme.TextMuted;
            if (_strikeFont != null)
            {
                item.Font = _strikeFont;
            }
        }
        else if (row.Overdue)
        {
            item.ForeColor = Theme.Danger;
        }
        else if (row.Due is { } due && due.Date == DateTime.Today)
        {
            item.ForeColor = Theme.AccentDark;
        }
        return item;
    }

    /// <summary>
    /// Called after the tree selection changes. For a list key the title comes from the selected
    /// tree node, with "Aufgaben" if none is found.
    /// </summary>
    private void UpdateViewTitle()
    {
        lblViewTitle.Text = _selectedKey switch
        {
            KeyAll => L.T("Meine Aufgaben"),
            KeyToday => L.T("Heute fällig"),
            KeyOverdue => L.T("Überfällig"),
            KeyDone => L.T("Erledigt"),
            KeyFlagged => L.T("Gekennzeichnete E-Mails"),
            _ => SelectedFolder?.Name ?? L.T("Aufgaben")
        };
        // Quick add is hidden in views that cannot take a new task: flagged mails and done.
        pnlQuickAdd.Visible = _selectedKey is not KeyFlagged and not KeyDone;
    }

    /// <summary>
    /// True only for a single list without an all-tasks search. It controls the done check box and
    /// the grouping in FillList.
    /// </summary>
    private bool IsTaskList => _selectedKey.StartsWith("f:", StringComparison.Ordinal) &&
        !(_search.Length > 0 && _searchScope == ItemSearchScope.All);

    /// <summary>
    /// Saves the option and only refilters rows already loaded; the store is not read.
    /// </summary>
    private void chkShowDone_CheckedChanged(object? sender, EventArgs e)
    {
        if (_host is null || _buildingTree)
        {
            return;
        }
        SearchScopeOptions.Save(_host, o => o.TasksShowCompleted = chkShowDone.Checked);
        FillList();
    }

    #endregion

    #region Status und Auswahl

    /// <summary>
    /// Writes nothing while hidden, because the host's status line belongs to the active module.
    /// </summary>
    private void UpdateStatus()
    {
        if (_host is null || !Visible)
        {
            return;
        }
        // Counts list items, so rows hidden by search or the done filter are left out.
        int total = lvTasks.Items.Count;
        string text;
        if (_selectedKey == KeyFlagged)
        {
            // This text does not go through L.T and so is not translated.
            text = total == 1 ? "1 gekennzeichnete E-Mail" : $"{total} gekennzeichnete E-Mails";
        }
        else
        {
            // In the flagged view the count above is used instead, since mails have no open/done
            // split in the text.
            int open = lvTasks.Items.Cast<ListViewItem>().Count(i => !((TaskRow)i.Tag!).Completed);
            // E.g. five items with two done give "3 offene Aufgaben, 2 erledigt".
            int done = total - open;
            text = open == 1 ? L.T("1 offene Aufgabe") : L.T("{0} offene Aufgaben", open);
            if (done > 0)
            {
                text += $", {done} erledigt";
            }
        }
        // The active search text is appended so a filtered count can be recognised.
        if (_search.Length > 0)
        {
            text += L.T(" (Suche: „{0}“)", _search);
        }
        _host.SetStatus(text);
    }

    /// <summary>
    /// Every list item carries its TaskRow in Tag, which this cast relies on.
    /// </summary>
    private List<TaskRow> SelectedRows() =>
        lvTasks.SelectedItems.Cast<ListViewItem>().Select(i => (TaskRow)i.Tag!).ToList();

    /// <summary>
    /// Selection changes made by FillList or select-all are skipped here; those callers run
    /// UpdateSelectionUi once at the end.
    /// </summary>
    private void lvTasks_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!_fillingList)
        {
            UpdateSelectionUi();
        }
    }

    private void UpdateSelectionUi()
    {
        UpdateDetail();
        UpdateCommands();
    }

    /// <summary>
    /// Fills the detail pane from the single selected row. Task and mail rows show different status
    /// lines, bodies and link texts.
    /// </summary>
    private void UpdateDetail()
    {
        var rows = SelectedRows();
        // Zero or several rows selected: show only the count and hide the open link.
        if (rows.Count != 1)
        {
            lblDetailSubject.Text = rows.Count == 0 ? L.T("Keine Aufgabe ausgewählt") : L.T("{0} Elemente ausgewählt", rows.Count);
            lblDetailDue.Text = lblDetailStatus.Text = lblDetailCategories.Text = txtDetailBody.Text = string.Empty;
            lblDetailDue.ForeColor = Theme.Text;
            lnkDetailOpen.Visible = false;
            return;
        }
        TaskRow row = rows[0];
        lblDetailSubject.Text = row.Subject.Length == 0 ? L.T("(ohne Betreff)") : row.Subject;
        // Without a due date a fixed text is shown. Otherwise the date is phrased as overdue
        // since, or as due on, that day.
        lblDetailDue.Text = row.Due is null
            ? L.T("Kein Fälligkeitsdatum")
            : row.Overdue ? L.T("Überfällig seit {0:dddd, dd.MM.yyyy}", row.Due.Value) : L.T("Fällig: {0:dddd, dd.MM.yyyy}", row.Due.Value);
        lblDetailDue.ForeColor = row.Overdue ? Theme.Danger : Theme.Text;
        if (row.Task is { } task)
        {
            // A completed task with a completion time shows the local completion date; otherwise
            // status, percent and priority.
            lblDetailStatus.Text = task.IsCompleted && task.CompletedUtc is { } completed
                ? L.T("Erledigt am {0:dd.MM.yyyy}", completed.ToLocalTime())
                : L.T("{0} · {1} % · Priorität {2}", TaskNoteUi.StatusText(task.Status), task.PercentComplete, TaskNoteUi.PriorityText(task.Importance));
            // Line ends are unified to the platform newline so the multiline box breaks lines
            // correctly.
            txtDetailBody.Text = (task.Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            lnkDetailOpen.Text = L.T("Aufgabe öffnen");
        }
        else
        {
            // A row without a task always has a mail, as LoadListAsync builds it.
            MailItem mail = row.Mail!;
            lblDetailStatus.Text = L.T("Von {0} · {1:dd.MM.yyyy HH:mm}",
                mail.FromDisplay, mail.ReceivedUtc.ToLocalTime());
            txtDetailBody.Text = TaskMailLink.BodyText(mail).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            lnkDetailOpen.Text = L.T("E-Mail anzeigen");
        }
        // The categories line stays empty when there are none.
        lblDetailCategories.Text = row.Categories.Count == 0 ? string.Empty : L.T("Kategorien: ") + string.Join(", ", row.Categories);
        lnkDetailOpen.Visible = true;
    }

    /// <summary>
    /// Enables commands from the list selection and the tree selection. It runs after every
    /// selection change, refill and tree change.
    /// </summary>
    private void UpdateCommands()
    {
        var rows = SelectedRows();
        bool any = rows.Count > 0;
        bool flaggedView = _selectedKey == KeyFlagged;
        btnOpen.Enabled = rows.Count == 1;
        btnDelete.Enabled = any;
        // The flagged view names the delete command "Kennzeichnung entfernen", since
        // btnDelete_Click only unflags mails there.
        btnDelete.Text = flaggedView ? L.T("Kennzeichnung entfernen") : L.T("Löschen");
        btnComplete.Enabled = any && rows.Any(r => !r.Completed);
        // Reopen needs a done task; done mails cannot be reopened here.
        btnReopen.Enabled = any && rows.Any(r => r.Completed && r.Task != null);
        ddDue.Enabled = any;
        ddCategorize.Enabled = any;
        // The list commands depend on the tree selection, not the list selection.
        FolderItem? selected = SelectedFolder;
        btnRenameList.Enabled = selected != null;
        btnDeleteList.Enabled = selected != null;
    }

    /// <summary>Klick auf den Detailbereich: die Aufgabe im eigenen Fenster öffnen.</summary>
    private void lnkDetailOpen_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        OpenSelected();
    }

    #endregion

    #region Aufgabenlisten

    /// <summary>
    /// Switching views reloads only the list; the tree stays as it is.
    /// </summary>
    private void tvFolders_AfterSelect(object? sender, TreeViewEventArgs e)
    {
        if (_buildingTree || e.Node == null)
        {
            return;
        }
        // Account nodes are headers only; selecting one changes commands but keeps the current
        // list.
        if (e.Node.Tag is MailAccount)
        {
            UpdateCommands();
            return;
        }
        _selectedKey = e.Node.Name;
        // A pending id from another view would otherwise be selected in the new one.
        _pendingSelectId = null;
        UpdateViewTitle();
        UpdateCommands();
        _ = LoadListOnlyAsync();
    }

    /// <summary>
    /// Takes a new version, so a ReloadAsync still in flight drops its result in favour of this
    /// load.
    /// </summary>
    private async Task LoadListOnlyAsync()
    {
        try
        {
            await LoadListAsync(++_loadVersion);
        }
        catch (Exception ex)
        {
            Log.Error("Aufgaben laden", ex);
        }
    }

    /// <summary>
    /// WinForms does not move the tree selection on a right-click by itself.
    /// </summary>
    private void tvFolders_NodeMouseClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            // Right-click selects the node first so the context menu works on the clicked list.
            tvFolders.SelectedNode = e.Node;
        }
    }

    /// <summary>
    /// Rename, delete and the visibility toggle need a task list. "Neue Aufgabenliste" stays
    /// enabled on any node.
    /// </summary>
    private void ctxFolder_Opening(object? sender, CancelEventArgs e)
    {
        FolderItem? folder = SelectedFolder;
        ctxRenameList.Enabled = folder != null;
        ctxDeleteList.Enabled = folder != null;
        ctxListSelected.Enabled = folder != null;
        // The tick mirrors the list's IsVisible flag, which decides whether it shows under
        // "Ausgewählte Listen".
        ctxListSelected.Checked = folder?.IsVisible == true;
    }

    private async void ctxListSelected_Click(object? sender, EventArgs e)
    {
        FolderItem? folder = SelectedFolder;
        if (folder is null)
        {
            return;
        }
        try
        {
            // IsVisible is flipped on the cached folder and saved; the tree rebuild then shows or
            // hides it.
            folder.IsVisible = !folder.IsVisible;
            await Session!.Items.SaveFolderAsync(folder);
            await ReloadAsync(foldersToo: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabenliste ein-/ausblenden"), ex);
        }
    }

    /// <summary>Umschaltung zwischen ausgewählten Listen und allen Aufgabenlisten merken.</summary>
    private async void cboTaskScope_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (_host is null || _buildingTree)
        {
            return;
        }
        // Index 1 is "Alle Listen", the second entry added in Initialize.
        bool all = cboTaskScope.SelectedIndex == 1;
        // No-op when the saved option already matches, e.g. when the index is set back to its old
        // value.
        if (_host.Options.TasksShowAllFolders == all)
        {
            return;
        }
        SearchScopeOptions.Save(_host, o => o.TasksShowAllFolders = all);
        await ReloadAsync(foldersToo: true);
    }

    /// <summary>Ausgewählte Aufgabenliste oder bei einer festen Ansicht die Standardliste.</summary>
    private async Task<FolderItem?> GetTargetFolderAsync()
    {
        FolderItem? folder = SelectedFolder;
        // Fixed views and account nodes have no folder; then the default task list is used and
        // created if missing.
        folder ??= await Session!.Items.GetDefaultFolderAsync(FolderKind.Tasks, createLocal: true);
        return folder;
    }

    /// <summary>Legt eine neue Aufgabenliste im ausgewählten Konto an.</summary>
    private async void btnNewList_Click(object? sender, EventArgs e)
    {
        try
        {
            // Account of the new list: the selected account node, else the account of the selected
            // list, else that of the default list, else the local account.
            string? accountId = tvFolders.SelectedNode?.Tag is MailAccount selectedAccount ? selectedAccount.Id
                : SelectedFolder?.AccountId ?? (await Session!.Items.GetDefaultFolderAsync(FolderKind.Tasks, createLocal: true))?.AccountId;
            // An account id with no matching account in _accounts falls back to the local account.
            var account = _accounts.FirstOrDefault(a => a.Id == accountId) ?? await Session!.Accounts.GetLocalAccountAsync();
            string? name = TextInputDialog.Ask(FindForm(), L.T("Neue Aufgabenliste"),
                L.T("Name der neuen Aufgabenliste in „{0}“:", TaskNoteUi.AccountName(account)), string.Empty);
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            FolderItem folder = await Session!.Mail.CreateFolderAsync(account, null, name.Trim(), FolderKind.Tasks);
            // Setting the key before the reload makes BuildTree select the new list.
            _selectedKey = "f:" + folder.Id;
            await ReloadAsync(foldersToo: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabenliste anlegen"), ex);
        }
    }

    private async void btnRenameList_Click(object? sender, EventArgs e)
    {
        FolderItem? folder = SelectedFolder;
        if (folder is null)
        {
            return;
        }
        try
        {
            string? name = TextInputDialog.Ask(FindForm(), L.T("Aufgabenliste umbenennen"),
                L.T("Neuer Name der Aufgabenliste:"), folder.Name);
            // A blank name or an unchanged name after trimming ends the rename without saving.
            if (string.IsNullOrWhiteSpace(name) || name.Trim() == folder.Name)
            {
                return;
            }
            await Session!.Mail.RenameFolderAsync(folder, name.Trim());
            await ReloadAsync(foldersToo: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabenliste umbenennen"), ex);
        }
    }

    private async void btnDeleteList_Click(object? sender, EventArgs e)
    {
        FolderItem? folder = SelectedFolder;
        if (folder is null)
        {
            return;
        }
        try
        {
            // The default list is looked up for the folder's own account, not for the selected
            // account.
            FolderItem? defaultFolder = await Session!.Store.GetDefaultFolderAsync(folder.AccountId, FolderKind.Tasks);
            // The default task list of an account cannot be deleted.
            if (defaultFolder?.Id == folder.Id)
            {
                MessageBox.Show(this, L.T("Die Standard-Aufgabenliste eines Kontos kann nicht gelöscht werden."),
                    L.T("Liste löschen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show(this,
                    L.T("Die Aufgabenliste „{0}“ mit allen darin enthaltenen Aufgaben löschen?", folder.Name),
                    L.T("Liste löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2)
                != DialogResult.Yes)
            {
                return;
            }
            await Session.Mail.DeleteFolderAsync(folder);
            // The deleted list's node disappears, so the view moves to "Meine Aufgaben".
            _selectedKey = KeyAll;
            await ReloadAsync(foldersToo: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabenliste löschen"), ex);
        }
    }

    #endregion

    #region Liste bedienen

    /// <summary>
    /// Clicking the sorted column again flips the direction; another column starts ascending.
    /// e.Column is the index in the Columns collection, so reordering columns on screen does not
    /// change the comparer case.
    /// </summary>
    private void lvTasks_ColumnClick(object? sender, ColumnClickEventArgs e)
    {
        if (_sorter.Column == e.Column)
        {
            _sorter.Descending = !_sorter.Descending;
        }
        else
        {
            _sorter.Column = e.Column;
            _sorter.Descending = false;
        }
        lvTasks.Sort();
    }

    /// <summary>
    /// ItemCheck fires before the check state changes, so NewValue holds the value the user is
    /// about to set.
    /// </summary>
    private void lvTasks_ItemCheck(object? sender, ItemCheckEventArgs e)
    {
        // Reverts the check change while a double click is in progress, so opening a task does not
        // complete it.
        if (_suppressCheck)
        {
            e.NewValue = e.CurrentValue;
            return;
        }
        // Check changes made while FillList sets Checked from the data are not user actions and
        // must not save anything.
        if (_fillingList || _host is null || e.Index < 0 || e.Index >= lvTasks.Items.Count)
        {
            return;
        }
        // A check box click completes or reopens only the clicked row, whatever else is selected.
        var row = (TaskRow)lvTasks.Items[e.Index].Tag!;
        bool completed = e.NewValue == CheckState.Checked;
        // Nothing to do if the check already matches the row, e.g. after a refill.
        if (completed == row.Completed)
        {
            return;
        }
        _ = SetCompletedAsync([row], completed);
    }

    private void lvTasks_DoubleClick(object? sender, EventArgs e)
    {
        OpenSelected();
    }

    /// <summary>Ein Doppelklick auf eine Zeile außerhalb des Hakens soll den Haken nicht umschalten.</summary>
    private void lvTasks_MouseDown(object? sender, MouseEventArgs e)
    {
        // Only a multi-click outside the check box suppresses the toggle; a double click on the
        // box itself still changes it.
        _suppressCheck = e.Clicks > 1 && lvTasks.HitTest(e.Location).Location != ListViewHitTestLocations.StateImage;
    }

    private void lvTasks_MouseUp(object? sender, MouseEventArgs e)
    {
        _suppressCheck = false;
    }

    /// <summary>
    /// With no selection the menu does not open at all.
    /// </summary>
    private void ctxTask_Opening(object? sender, CancelEventArgs e)
    {
        var rows = SelectedRows();
        if (rows.Count == 0)
        {
            e.Cancel = true;
            return;
        }
        ctxOpen.Enabled = rows.Count == 1;
        ctxComplete.Enabled = rows.Any(r => !r.Completed);
        ctxReopen.Enabled = rows.Any(r => r.Completed && r.Task != null);
        ctxDelete.Text = _selectedKey == KeyFlagged ? L.T("Kennzeichnung entfernen") : L.T("Löschen");
    }

    /// <summary>
    /// Tasks open in their own editor; mails are handed to the host, which shows them in the mail
    /// module.
    /// </summary>
    private void OpenSelected()
    {
        var rows = SelectedRows();
        if (rows.Count == 0 || _host is null)
        {
            return;
        }
        // At most 10 windows are opened at once for a large selection.
        foreach (TaskRow row in rows.Take(10))
        {
            if (row.Task is { } task)
            {
                TaskForm.ShowTask(Session!, task, isNew: false);
            }
            else
            {
                _host.ShowItem(AppModule.Mail, row.Mail!.Id);
            }
        }
    }
    #endregion

    #region Schnelleingabe und Bearbeitung

    /// <summary>Eingabe im Schnelleingabefeld legt eine Aufgabe in der gerade gewählten Liste an.</summary>
    private async void txtQuickAdd_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            txtQuickAdd.Clear();
            lvTasks.Focus();
            e.Handled = e.SuppressKeyPress = true;
            return;
        }
        if (e.KeyCode != Keys.Enter)
        {
            return;
        }
        // Enter is consumed even when the box is empty, so the key never reaches other handlers.
        e.Handled = e.SuppressKeyPress = true;
        string subject = txtQuickAdd.Text.Trim();
        if (subject.Length == 0 || _host is null)
        {
            return;
        }
        try
        {
            FolderItem? folder = await GetTargetFolderAsync();
            if (folder is null)
            {
                MessageBox.Show(this, L.T("Es gibt noch keine Aufgabenliste. Legen Sie zuerst eine Liste an."),
                    L.T("Neue Aufgabe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var task = new TaskItem { AccountId = folder.AccountId, FolderId = folder.Id, Subject = subject };
            // In the today and overdue views a new task gets today as due date so that it appears
            // in the view.
            if (_selectedKey is KeyToday or KeyOverdue)
            {
                task.DueDate = TaskNoteUi.FloatingDate(DateTime.Today);
            }
            // Unlike NewItem, quick add saves the task right away without opening an editor.
            await Session!.Items.SaveTaskAsync(task);
            txtQuickAdd.Clear();
            // Selects the new task once the debounced reload fills the list.
            _pendingSelectId = task.Id;
            // Restarting the debounce instead of reloading lets the reload merge with the change
            // notice caused by the save.
            reloadTimer.Stop();
            reloadTimer.Start();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabe anlegen"), ex);
        }
    }
    #endregion

    #region Ziehen auf Listen

    /// <summary>Markierte Aufgaben in einer anderen Aufgabenliste ablegen: Drag von der Liste auf die Liste links.</summary>
    private void lvTasks_ItemDrag(object? sender, ItemDragEventArgs e)
    {
        if (e.Button != MouseButtons.Left)
        {
            return;
        }
        // Mail rows cannot be dragged; only tasks can move between lists.
        string[] ids = SelectedRows().Where(r => r.Task != null).Select(r => r.Id).ToArray();
        if (ids.Length == 0)
        {
            return;
        }
        var data = new DataObject();
        data.SetData(DragFormat, string.Join("\n", ids));
        // Only a move is offered, which matches the effect DragOver sets on valid targets.
        lvTasks.DoDragDrop(data, DragDropEffects.Move);
    }

    /// <summary>
    /// Drag events give screen coordinates, so they are converted to tree coordinates before the
    /// hit test.
    /// </summary>
    private TreeNode? DropNode(DragEventArgs e)
    {
        Point point = tvFolders.PointToClient(new Point(e.X, e.Y));
        return tvFolders.GetNodeAt(point);
    }

    /// <summary>
    /// Recomputed on every mouse move, so the highlight follows the node under the pointer.
    /// </summary>
    private void tvFolders_DragOver(object? sender, DragEventArgs e)
    {
        TreeNode? node = e.Data?.GetDataPresent(DragFormat) == true ? DropNode(e) : null;
        // Dropping is allowed only on task list nodes that are not read-only; fixed views and
        // accounts refuse it.
        if (node?.Tag is not FolderItem folder || folder.ReadOnly)
        {
            e.Effect = DragDropEffects.None;
            HighlightDropNode(null);
            return;
        }
        e.Effect = DragDropEffects.Move;
        HighlightDropNode(node);
    }

    private void tvFolders_DragLeave(object? sender, EventArgs e)
    {
        HighlightDropNode(null);
    }

    /// <summary>
    /// Resetting the colours to Color.Empty returns the node to the tree's normal look.
    /// </summary>
    private void HighlightDropNode(TreeNode? node)
    {
        // Skips repainting while the mouse stays over the same node.
        if (ReferenceEquals(_dropNode, node))
        {
            return;
        }
        if (_dropNode != null)
        {
            _dropNode.BackColor = Color.Empty;
            _dropNode.ForeColor = Color.Empty;
        }
        _dropNode = node;
        if (_dropNode != null)
        {
            _dropNode.BackColor = Theme.Selection;
            _dropNode.ForeColor = Theme.Text;
        }
    }

    /// <summary>
    /// Checks the target again before moving, since the drop can land elsewhere than the last
    /// highlighted node.
    /// </summary>
    private async void tvFolders_DragDrop(object? sender, DragEventArgs e)
    {
        HighlightDropNode(null);
        if (DropNode(e)?.Tag is not FolderItem target || target.ReadOnly ||
            e.Data?.GetData(DragFormat) is not string ids)
        {
            return;
        }
        // Ids travel as one newline-separated string in the private drag format; only rows still
        // loaded in _rows are moved.
        var idSet = ids.Split('\n').ToHashSet();
        // Tasks are taken from the loaded rows, so ids that are no longer in _rows are skipped.
        List<TaskItem> tasks = _rows.Where(r => r.Task != null && idSet.Contains(r.Id)).Select(r => r.Task!).ToList();
        await MoveAsync(tasks, target);
    }

    /// <summary>
    /// Moves the tasks one at a time. The first failure stops the rest and is reported, while moves
    /// already done stay.
    /// </summary>
    private async Task MoveAsync(List<TaskItem> tasks, FolderItem target)
    {
        if (tasks.Count == 0 || _host is null)
        {
            return;
        }
        try
        {
            foreach (TaskItem task in tasks)
            {
                // The open editor is closed before the move, since the task changes list.
                TaskForm.CloseFor(task.Id);
                await Session!.Items.MoveTaskAsync(task, target);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgaben verschieben"), ex);
        }
    }
    #endregion

    #region Befehle

    private void btnNewTask_Click(object? sender, EventArgs e)
    {
        NewItem();
    }

    private void btnOpen_Click(object? sender, EventArgs e)
    {
        OpenSelected();
    }

    /// <summary>
    /// Mail rows are unflagged and task rows are deleted after one confirmation. A selection of
    /// only mails asks nothing.
    /// </summary>
    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        var rows = SelectedRows();
        if (rows.Count == 0 || _host is null)
        {
            return;
        }
        try
        {
            // Bei E-Mails nur die Kennzeichnung entfernen, nicht die E-Mail selbst
            var mails = rows.Where(r => r.Mail != null).Select(r => r.Mail!).ToList();
            // Mails are unflagged before the confirmation prompt, so cancelling the task deletion
            // keeps the mails unflagged.
            if (mails.Count > 0)
            {
                await Session!.Mail.SetFlagAsync(mails, FlagStatus.None);
            }
            // The tasks are deleted one by one after the prompt; a failure stops the remaining
            // deletions.
            var tasks = rows.Where(r => r.Task != null).Select(r => r.Task!).ToList();
            if (tasks.Count > 0)
            {
                string prompt = tasks.Count == 1
                    ? L.T("Die Aufgabe „{0}“ löschen?", tasks[0].Subject)
                    : L.T("Die {0} ausgewählten Aufgaben löschen?", tasks.Count);
                if (MessageBox.Show(this, prompt, L.T("Aufgaben löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    != DialogResult.Yes)
                {
                    return;
                }
                foreach (TaskItem task in tasks)
                {
                    // The open editor for the task is closed before the task is deleted.
                    TaskForm.CloseFor(task.Id);
                    await Session!.Items.DeleteTaskAsync(task);
                }
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Löschen"), ex);
        }
    }

    /// <summary>
    /// Completes every selected row; rows already done are skipped in SetCompletedAsync.
    /// </summary>
    private void btnComplete_Click(object? sender, EventArgs e)
    {
        _ = SetCompletedAsync(SelectedRows(), true);
    }

    /// <summary>
    /// Reopens every selected row. For mail rows this only refills the list, which clears their
    /// check boxes.
    /// </summary>
    private void btnReopen_Click(object? sender, EventArgs e)
    {
        _ = SetCompletedAsync(SelectedRows(), false);
    }

    /// <summary>Für Aufgaben Fertigstellung und Status setzen, bei E-Mails das Kennzeichen „Erledigt".</summary>
    private async Task SetCompletedAsync(List<TaskRow> rows, bool completed)
    {
        if (rows.Count == 0 || _host is null)
        {
            return;
        }
        try
        {
            // Done mails get the Completed flag. Reopening mails instead refills the list, which
            // puts the check box back to the mail's actual flag.
            var mails = rows.Where(r => r.Mail != null).Select(r => r.Mail!).ToList();
            if (mails.Count > 0)
            {
                if (completed)
                {
                    await Session!.Mail.SetFlagAsync(mails, FlagStatus.Completed);
                }
                else
                {
                    // E-Mails werden hier nicht wieder geöffnet; den Haken per Neuanzeige zurücksetzen
                    FillList();
                }
            }
            // Only tasks whose state differs are saved, so running this on an already done task
            // writes nothing.
            foreach (TaskItem task in rows.Where(r => r.Task != null).Select(r => r.Task!))
            {
                if (task.IsCompleted != completed)
                {
                    if (completed)
                    {
                        // Only the status is set here; the percentage stays as it is.
                        task.Status = TaskState.Completed;
                    }
                    else
                    {
                        // Reopening also resets the percentage to 0.
                        task.Status = TaskState.NotStarted;
                        task.PercentComplete = 0;
                    }
                    await Session!.Items.SaveTaskAsync(task);
                }
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(completed ? L.T("Als erledigt markieren") : L.T("Wieder öffnen"), ex);
        }
    }

    /// <summary>
    /// Each due menu item passes a local day to SetDueAsync, which reads the current selection
    /// itself.
    /// </summary>
    private void mnuDueToday_Click(object? sender, EventArgs e)
    {
        _ = SetDueAsync(DateTime.Today);
    }

    private void mnuDueTomorrow_Click(object? sender, EventArgs e)
    {
        _ = SetDueAsync(DateTime.Today.AddDays(1));
    }

    private void mnuDueThisWeek_Click(object? sender, EventArgs e)
    {
        // The target day is computed by TaskNoteUi from today.
        _ = SetDueAsync(TaskNoteUi.EndOfThisWeek(DateTime.Today));
    }

    private void mnuDueNextWeek_Click(object? sender, EventArgs e)
    {
        _ = SetDueAsync(TaskNoteUi.EndOfNextWeek(DateTime.Today));
    }

    private void mnuDuePickDate_Click(object? sender, EventArgs e)
    {
        var rows = SelectedRows();
        if (rows.Count == 0)
        {
            return;
        }
        // The picker starts at the due date of the first selected row; the chosen date applies to
        // all selected rows.
        DateTime? date = DatePickerDialog.Pick(FindForm(), L.T("Fälligkeit festlegen"), rows[0].Due);
        if (date != null)
        {
            _ = SetDueAsync(date);
        }
    }

    /// <summary>
    /// Null clears the due date of tasks and the flag due time of mails.
    /// </summary>
    private void mnuDueNone_Click(object? sender, EventArgs e)
    {
        _ = SetDueAsync(null);
    }

    /// <summary>Setzt die Fälligkeit. Bei E-Mails landet das Datum im Fälligkeitstermin der Kennzeichnung.</summary>
    private async Task SetDueAsync(DateTime? localDate)
    {
        var rows = SelectedRows();
        if (rows.Count == 0 || _host is null)
        {
            return;
        }
        try
        {
            var mails = rows.Where(r => r.Mail != null).Select(r => r.Mail!).ToList();
            if (mails.Count > 0)
            {
                // Mail flags keep a UTC due time: local midnight of the chosen day, converted to
                // UTC. E.g. local 10 Mar 00:00 at UTC+1 becomes 9 Mar 23:00 UTC.
                DateTime? dueUtc = localDate is DateTime local
                    ? DateTime.SpecifyKind(local.Date, DateTimeKind.Local).ToUniversalTime()
                    : null;
                await Session!.Mail.SetFlagAsync(mails, FlagStatus.Flagged, dueUtc);
            }
            foreach (TaskItem task in rows.Where(r => r.Task != null).Select(r => r.Task!))
            {
                // Tasks keep a floating date without time zone.
                task.DueDate = localDate is DateTime local ? TaskNoteUi.FloatingDate(local) : null;
                // A start after the new due date is pulled back to the due date, so the start
                // never lies after the due date.
                if (task.DueDate != null && task.StartDate != null && task.StartDate.Value.Date > task.DueDate.Value.Date)
                {
                    task.StartDate = task.DueDate;
                }
                await Session!.Items.SaveTaskAsync(task);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Fälligkeit festlegen"), ex);
        }
    }

    /// <summary>
    /// The menu shows the cached categories and the selected rows' current ones. A category click
    /// toggles it, and the clear entry empties the categories of all rows.
    /// </summary>
    private void ddCategorize_DropDownOpening(object? sender, EventArgs e)
    {
        var rows = SelectedRows();
        // The menu is rebuilt each time it opens from the current selection and categories.
        TaskNoteUi.FillCategoryMenu(ddCategorize.DropDownItems, _categories,
            rows.Select<TaskRow, IReadOnlyCollection<string>>(r => r.Categories).ToList(),
            name => _ = ToggleCategoryAsync(rows, name),
            () => _ = SetCategoriesAsync(rows, _ => []));
    }

    /// <summary>
    /// E.g. three rows where two carry "Rot": add is true, so "Rot" goes onto all three.
    /// </summary>
    private Task ToggleCategoryAsync(List<TaskRow> rows, string name)
    {
        // If every selected row already has the category it is removed from all; otherwise it is
        // added to all.
        bool add = !TaskNoteUi.AllHave(rows.Select(r => r.Categories), name);
        return SetCategoriesAsync(rows, current => TaskNoteUi.Toggle(current, name, add));
    }

    /// <summary>
    /// The change function gets each row's current list. Tasks are saved with the result; mails get
    /// it through the mail service. Rows are saved one at a time, and a failure stops the rest.
    /// </summary>
    private async Task SetCategoriesAsync(List<TaskRow> rows, Func<List<string>, List<string>> change)
    {
        if (_host is null)
        {
            return;
        }
        try
        {
            foreach (TaskRow row in rows)
            {
                if (row.Task is { } task)
                {
                    task.Categories = change(task.Categories);
                    await Session!.Items.SaveTaskAsync(task);
                }
                else if (row.Mail is { } mail)
                {
                    await Session!.Mail.SetCategoriesAsync(mail, change(mail.Categories));
                }
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kategorisieren"), ex);
        }
    }
    #endregion

    #region Kopieren

    /// <summary>
    /// Same action as Ctrl+C in HandleKey.
    /// </summary>
    private void ctxCopy_Click(object? sender, EventArgs e)
    {
        _ = CopySelectionAsync();
    }

    /// <summary>Aufgaben mit Text und Mails mit Nachrichtendateien in die Zwischenablage kopieren.</summary>
    private async Task CopySelectionAsync()
    {
        var rows = SelectedRows();
        var tasks = rows.Where(r => r.Task is not null).Select(r => r.Task!).ToList();
        // Rows count as mail only when there is no task, so no row is copied twice.
        var mails = rows.Where(r => r.Task is null && r.Mail is not null).Select(r => r.Mail!).ToList();
        if (tasks.Count == 0 && mails.Count == 0)
        {
            return;
        }
        try
        {
            // The task files form the list that the mail files are appended to.
            var files = ItemClipboard.TaskFiles(tasks);
            if (mails.Count > 0)
            {
                files.AddRange(await ItemClipboard.MessageFilesAsync(Session!, mails));
            }
            // Task text and mail text are joined by an empty line; an empty part is left out.
            string text = string.Join(Environment.NewLine + Environment.NewLine,
                new[] { ItemClipboard.TasksAsText(tasks), ItemClipboard.MessagesAsText(mails) }
                    .Where(t => t.Length > 0));
            // Files and text are written in one call, so both formats are on the clipboard
            // together.
            ClipboardCommands.Copy(files, text);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kopieren"), ex);
        }
    }
    #endregion

    #region Sortierung

    /// <summary>
    /// Sorts list items by the clicked column; equal values fall back to the subject. Column
    /// indexes match the order of the columns in lvTasks.
    /// </summary>
    private sealed class RowComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Default column 2 sorts by due date.
        /// </summary>
        public int Column { get; set; } = 2;
        public bool Descending { get; set; }

        /// <summary>
        /// The Tag of both items is cast to TaskRow, so every item in the list must carry one.
        /// </summary>
        public int Compare(object? x, object? y)
        {
            var a = (TaskRow)((ListViewItem)x!).Tag!;
            var b = (TaskRow)((ListViewItem)y!).Tag!;
            // Ascending order puts open rows before done ones (false < true) and names A to Z.
            // Percent sorts low to high.
            int result = Column switch
            {
                0 => a.Completed.CompareTo(b.Completed),
                1 => string.Compare(a.Subject, b.Subject, StringComparison.CurrentCultureIgnoreCase),
                2 => CompareDates(a.Due, b.Due),
                3 => CompareDates(a.Start, b.Start),
                4 => string.Compare(a.StatusText, b.StatusText, StringComparison.CurrentCultureIgnoreCase),
                5 => a.Percent.CompareTo(b.Percent),
                6 => b.Importance.CompareTo(a.Importance),
                7 => string.Compare(string.Join(", ", a.Categories), string.Join(", ", b.Categories),
                        StringComparison.CurrentCultureIgnoreCase),
                8 => string.Compare(a.FolderName, b.FolderName, StringComparison.CurrentCultureIgnoreCase),
                _ => 0
            };
            // The subject tie-break is negated too, so in descending order equal values sort by
            // subject Z to A.
            if (result == 0 && Column != 1)
            {
                result = string.Compare(a.Subject, b.Subject, StringComparison.CurrentCultureIgnoreCase);
            }
            return Descending ? -result : result;
        }

        /// <summary>
        /// Rows without a date always sort last: the result is flipped ahead of the final negation
        /// in Compare, so it stays last in both directions.
        /// </summary>
        private int CompareDates(DateTime? a, DateTime? b)
        {
            if (a is null && b is null)
            {
                return 0;
            }
            // E.g. descending with a missing: -1 here becomes 1 after the negation in Compare, so
            // a still sorts after b.
            if (a is null)
            {
                return Descending ? -1 : 1;
            }
            if (b is null)
            {
                return Descending ? 1 : -1;
            }
            // Only the day counts; the time of day is ignored.
            return a.Value.Date.CompareTo(b.Value.Date);
        }
    }

    #endregion

    #region Objekt je Trefferzeile

    /// <summary>Eine Zeile der Ansicht – Aufgabe oder gekennzeichnete E-Mail.</summary>
    private sealed class TaskRow
    {
        public TaskItem? Task { get; init; }
        public MailItem? Mail { get; init; }
        /// <summary>
        /// These members use the mail with the null-forgiving operator, so a row with neither item
        /// set would throw.
        /// </summary>
        public string Id => Task?.Id ?? Mail!.Id;
        public string Subject => Task?.Subject ?? Mail!.Subject;
        /// <summary>
        /// A mail's flag due time is stored in UTC and shown as its local day.
        /// </summary>
        public DateTime? Due => Task != null ? Task.DueDate : Mail!.FlagDueUtc?.ToLocalTime().Date;
        public DateTime? Start => Task?.StartDate;
        /// <summary>
        /// A mail counts as done when its flag is Completed.
        /// </summary>
        public bool Completed => Task?.IsCompleted ?? Mail!.Flag == FlagStatus.Completed;
        public Importance Importance => Task?.Importance ?? Mail!.Importance;
        /// <summary>
        /// Returns the item's own list, which SetCategoriesAsync replaces instead of changing it.
        /// </summary>
        public List<string> Categories => Task?.Categories ?? Mail!.Categories;
        /// <summary>
        /// Overdue means not done and due before today; a task due today is not overdue.
        /// </summary>
        public bool Overdue => !Completed && Due is { } d && d.Date < DateTime.Today;

        public string StatusText => Task is { } t ? TaskNoteUi.StatusText(t.Status) : L.T("Gekennzeichnet");
        /// <summary>
        /// Mails have no percentage and count as 0 when sorted.
        /// </summary>
        public int Percent => Task?.PercentComplete ?? 0;

        /// <summary>
        /// Set when the row is created, from the task list names or the mail folder labels.
        /// </summary>
        public string FolderName { get; init; } = string.Empty;

        /// <summary>Alle Texte, in denen die Suche läuft.</summary>
        public string SearchText => Task is { } t
            ? t.Subject + " " + t.Body + " " + string.Join(" ", t.Categories)
            : Mail!.Subject + " " + Mail.FromName + " " + Mail.FromAddress + " " + Mail.Preview + " " +
              string.Join(" ", Mail.Categories);

        /// <summary>
        /// With all fields selected the full search text is used, which for mails also holds sender
        /// name and address.
        /// </summary>
        public string SearchTextOf(int fields)
        {
            if (ItemSearchFields.IsAll(ItemSearchArea.Tasks, fields))
            {
                return SearchText;
            }
            string[]? parts = ItemSearchFields.Parts(ItemSearchArea.Tasks, fields);
            var matches = new List<string>();
            if (parts?.Contains("subject") == true)
            {
                matches.Add(Subject);
            }
            if (parts?.Contains("notes") == true)
            {
                // For mails the notes field searches the preview text.
                matches.Add(Task is { } task ? task.Body : Mail!.Preview);
            }
            if (parts?.Contains("categories") == true)
            {
                matches.Add(string.Join(" ", Categories));
            }
            return string.Join(" ", matches);
        }
    }
    #endregion

    #region Komponenten-Designer

    /// <summary>
    /// The designer container; components created with it are disposed in Dispose.
    /// </summary>
    private IContainer? components;
    private ToolStrip toolStrip;
    private ToolStripButton btnNewTask;
    private ToolStripSeparator sep1;
    private ToolStripButton btnOpen;
    private ToolStripButton btnDelete;
    private ToolStripSeparator sep2;
    private ToolStripButton btnComplete;
    private ToolStripButton btnReopen;
    private ToolStripSeparator sep3;
    private ToolStripDropDownButton ddDue;
    private ToolStripMenuItem mnuDueToday;
    private ToolStripMenuItem mnuDueTomorrow;
    private ToolStripMenuItem mnuDueThisWeek;
    private ToolStripMenuItem mnuDueNextWeek;
    private ToolStripMenuItem mnuDuePickDate;
    private ToolStripMenuItem mnuDueNone;
    private ToolStripDropDownButton ddCategorize;
    private ToolStripMenuItem mnuCategoryPlaceholder;
    private ToolStripSeparator sep4;
    private ToolStripButton btnNewList;
    private ToolStripButton btnRenameList;
    private ToolStripButton btnDeleteList;
    private SplitContainer splitMain;
    private TreeView tvFolders;
    private ContextMenuStrip ctxFolder;
    private ToolStripMenuItem ctxNewList;
    private ToolStripMenuItem ctxRenameList;
    private ToolStripMenuItem ctxDeleteList;
    private ToolStripMenuItem ctxListSelected;
    private ComboBox cboTaskScope;
    private ImageList imgTree;
    private SplitContainer splitContent;
    private ListView lvTasks;
    private ColumnHeader colDone;
    private ColumnHeader colSubject;
    private ColumnHeader colDue;
    private ColumnHeader colStart;
    private ColumnHeader colStatus;
    private ColumnHeader colPercent;
    private ColumnHeader colPriority;
    private ColumnHeader colCategories;
    private ColumnHeader colFolder;
    private ContextMenuStrip ctxTask;
    private ToolStripMenuItem ctxOpen;
    private ToolStripMenuItem ctxComplete;
    private ToolStripMenuItem ctxReopen;
    private ToolStripSeparator ctxSep1;
    private ToolStripMenuItem ctxDelete;
    private ToolStripMenuItem ctxCopy;
    private Panel pnlQuickAdd;
    private TextBox txtQuickAdd;
    private Panel pnlListHeader;
    private Label lblViewTitle;
    private CheckBox chkShowDone;
    private Panel pnlDetail;
    private TextBox txtDetailBody;
    private LinkLabel lnkDetailOpen;
    private Label lblDetailCategories;
    private Label lblDetailStatus;
    private Label lblDetailDue;
    private Label lblDetailSubject;
    /// <summary>
    /// 300 ms debounce timer. OnChanges, the periodic tick and quick add restart it, and its tick
    /// stops it before reloading.
    /// </summary>
    private System.Windows.Forms.Timer reloadTimer;
    /// <summary>
    /// Periodic refresh timer. Its designer interval is replaced by PeriodicRefresh.ApplyAsync from
    /// the session's settings.
    /// </summary>
    private System.Windows.Forms.Timer timerPeriodicRefresh;
    private ToolTip toolTip;

    /// <summary>
    /// Disposes the container's timers, menus, tool tip and image list along with the view.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the control tree and wires every event handler. The column order colDone to colFolder
    /// gives indexes 0 to 8, which CreateItem and RowComparer rely on. The German texts are
    /// defaults that the constructor passes to Localizer.Apply afterwards.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        toolStrip = new ToolStrip();
        btnNewTask = new ToolStripButton();
        sep1 = new ToolStripSeparator();
        btnOpen = new ToolStripButton();
        btnDelete = new ToolStripButton();
        sep2 = new ToolStripSeparator();
        btnComplete = new ToolStripButton();
        btnReopen = new ToolStripButton();
        sep3 = new ToolStripSeparator();
        ddDue = new ToolStripDropDownButton();
        mnuDueToday = new ToolStripMenuItem();
        mnuDueTomorrow = new ToolStripMenuItem();
        mnuDueThisWeek = new ToolStripMenuItem();
        mnuDueNextWeek = new ToolStripMenuItem();
        mnuDuePickDate = new ToolStripMenuItem();
        mnuDueNone = new ToolStripMenuItem();
        ddCategorize = new ToolStripDropDownButton();
        mnuCategoryPlaceholder = new ToolStripMenuItem();
        sep4 = new ToolStripSeparator();
        btnNewList = new ToolStripButton();
        btnRenameList = new ToolStripButton();
        btnDeleteList = new ToolStripButton();
        splitMain = new SplitContainer();
        tvFolders = new TreeView();
        ctxFolder = new ContextMenuStrip(components);
        ctxNewList = new ToolStripMenuItem();
        ctxRenameList = new ToolStripMenuItem();
        ctxDeleteList = new ToolStripMenuItem();
        ctxListSelected = new ToolStripMenuItem();
        cboTaskScope = new ComboBox();
        imgTree = new ImageList(components);
        splitContent = new SplitContainer();
        lvTasks = new ListView();
        colDone = new ColumnHeader();
        colSubject = new ColumnHeader();
        colDue = new ColumnHeader();
        colStart = new ColumnHeader();
        colStatus = new ColumnHeader();
        colPercent = new ColumnHeader();
        colPriority = new ColumnHeader();
        colCategories = new ColumnHeader();
        colFolder = new ColumnHeader();
        ctxTask = new ContextMenuStrip(components);
        ctxOpen = new ToolStripMenuItem();
        ctxComplete = new ToolStripMenuItem();
        ctxReopen = new ToolStripMenuItem();
        ctxCopy = new ToolStripMenuItem();
        ctxSep1 = new ToolStripSeparator();
        ctxDelete = new ToolStripMenuItem();
        pnlQuickAdd = new Panel();
        txtQuickAdd = new TextBox();
        pnlListHeader = new Panel();
        lblViewTitle = new Label();
        chkShowDone = new CheckBox();
        pnlDetail = new Panel();
        txtDetailBody = new TextBox();
        lnkDetailOpen = new LinkLabel();
        lblDetailCategories = new Label();
        lblDetailStatus = new Label();
        lblDetailDue = new Label();
        lblDetailSubject = new Label();
        reloadTimer = new System.Windows.Forms.Timer(components);
        timerPeriodicRefresh = new System.Windows.Forms.Timer(components);
        toolStrip.SuspendLayout();
        ((ISupportInitialize)splitMain).BeginInit();
        splitMain.Panel1.SuspendLayout();
        splitMain.Panel2.SuspendLayout();
        splitMain.SuspendLayout();
        ctxFolder.SuspendLayout();
        ((ISupportInitialize)splitContent).BeginInit();
        splitContent.Panel1.SuspendLayout();
        splitContent.Panel2.SuspendLayout();
        splitContent.SuspendLayout();
        ctxTask.SuspendLayout();
        pnlQuickAdd.SuspendLayout();
        pnlListHeader.SuspendLayout();
        pnlDetail.SuspendLayout();
        SuspendLayout();

        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.Items.AddRange(new ToolStripItem[]
        {
            btnNewTask, sep1, btnOpen, btnDelete, sep2, btnComplete, btnReopen, sep3, ddDue, ddCategorize, sep4,
            btnNewList, btnRenameList, btnDeleteList
        });
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new Padding(6, 2, 6, 2);
        toolStrip.Size = new Size(900, 58);
        toolStrip.TabIndex = 0;

        btnNewTask.ImageScaling = ToolStripItemImageScaling.None;
        btnNewTask.Name = "btnNewTask";
        btnNewTask.Size = new Size(84, 51);
        btnNewTask.Text = "Neue Aufgabe";
        btnNewTask.TextImageRelation = TextImageRelation.ImageAboveText;
        btnNewTask.ToolTipText = "Neue Aufgabe (Strg+N)";
        btnNewTask.Click += btnNewTask_Click;

        sep1.Name = "sep1";
        sep1.Size = new Size(6, 54);

        btnOpen.ImageScaling = ToolStripItemImageScaling.None;
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new Size(50, 51);
        btnOpen.Text = "Öffnen";
        btnOpen.TextImageRelation = TextImageRelation.ImageAboveText;
        btnOpen.ToolTipText = "Ausgewählte Aufgabe öffnen (Eingabe)";
        btnOpen.Click += btnOpen_Click;

        btnDelete.ImageScaling = ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(52, 51);
        btnDelete.Text = "Löschen";
        btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDelete.ToolTipText = "Ausgewählte Aufgaben löschen (Entf)";
        btnDelete.Click += btnDelete_Click;

        sep2.Name = "sep2";
        sep2.Size = new Size(6, 54);

        btnComplete.ImageScaling = ToolStripItemImageScaling.None;
        btnComplete.Name = "btnComplete";
        btnComplete.Size = new Size(128, 51);
        btnComplete.Text = "Als erledigt markieren";
        btnComplete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnComplete.ToolTipText = "Als erledigt markieren (Leertaste)";
        btnComplete.Click += btnComplete_Click;

        btnReopen.ImageScaling = ToolStripItemImageScaling.None;
        btnReopen.Name = "btnReopen";
        btnReopen.Size = new Size(88, 51);
        btnReopen.Text = "Wieder öffnen";
        btnReopen.ToolTipText = "Erledigte Aufgaben wieder als offen markieren";
        btnReopen.TextImageRelation = TextImageRelation.ImageAboveText;
        btnReopen.Click += btnReopen_Click;

        sep3.Name = "sep3";
        sep3.Size = new Size(6, 54);

        ddDue.DropDownItems.AddRange(new ToolStripItem[]
        {
            mnuDueToday, mnuDueTomorrow, mnuDueThisWeek, mnuDueNextWeek, mnuDuePickDate, mnuDueNone
        });
        ddDue.ImageScaling = ToolStripItemImageScaling.None;
        ddDue.Name = "ddDue";
        ddDue.Size = new Size(51, 51);
        ddDue.Text = "Fällig";
        ddDue.TextImageRelation = TextImageRelation.ImageAboveText;
        ddDue.ToolTipText = "Fälligkeit festlegen";

        mnuDueToday.Name = "mnuDueToday";
        mnuDueToday.Size = new Size(180, 22);
        mnuDueToday.Text = "Heute";
        mnuDueToday.ToolTipText = "Heute fällig";
        mnuDueToday.Click += mnuDueToday_Click;

        mnuDueTomorrow.Name = "mnuDueTomorrow";
        mnuDueTomorrow.Size = new Size(180, 22);
        mnuDueTomorrow.Text = "Morgen";
        mnuDueTomorrow.ToolTipText = "Morgen fällig";
        mnuDueTomorrow.Click += mnuDueTomorrow_Click;

        mnuDueThisWeek.Name = "mnuDueThisWeek";
        mnuDueThisWeek.Size = new Size(180, 22);
        mnuDueThisWeek.Text = "Diese Woche";
        mnuDueThisWeek.ToolTipText = "Bis Ende dieser Woche fällig";
        mnuDueThisWeek.Click += mnuDueThisWeek_Click;

        mnuDueNextWeek.Name = "mnuDueNextWeek";
        mnuDueNextWeek.Size = new Size(180, 22);
        mnuDueNextWeek.Text = "Nächste Woche";
        mnuDueNextWeek.ToolTipText = "Nächste Woche fällig";
        mnuDueNextWeek.Click += mnuDueNextWeek_Click;

        mnuDuePickDate.Name = "mnuDuePickDate";
        mnuDuePickDate.Size = new Size(180, 22);
        mnuDuePickDate.Text = "An einem Tag…";
        mnuDuePickDate.ToolTipText = "Fälligkeitsdatum wählen";
        mnuDuePickDate.Click += mnuDuePickDate_Click;

        mnuDueNone.Name = "mnuDueNone";
        mnuDueNone.Size = new Size(180, 22);
        mnuDueNone.Text = "Kein Datum";
        mnuDueNone.ToolTipText = "Fälligkeitsdatum entfernen";
        mnuDueNone.Click += mnuDueNone_Click;

        ddCategorize.DropDownItems.AddRange(new ToolStripItem[] { mnuCategoryPlaceholder });
        ddCategorize.ImageScaling = ToolStripItemImageScaling.None;
        ddCategorize.Name = "ddCategorize";
        ddCategorize.Size = new Size(88, 51);
        ddCategorize.Text = "Kategorisieren";
        ddCategorize.ToolTipText = "Ausgewählten Aufgaben eine Kategorie zuweisen";
        ddCategorize.TextImageRelation = TextImageRelation.ImageAboveText;
        ddCategorize.DropDownOpening += ddCategorize_DropDownOpening;

        mnuCategoryPlaceholder.Enabled = false;
        mnuCategoryPlaceholder.Name = "mnuCategoryPlaceholder";
        mnuCategoryPlaceholder.Size = new Size(180, 22);
        mnuCategoryPlaceholder.Text = "(keine Kategorien)";

        sep4.Name = "sep4";
        sep4.Size = new Size(6, 54);

        btnNewList.ImageScaling = ToolStripItemImageScaling.None;
        btnNewList.Name = "btnNewList";
        btnNewList.Size = new Size(66, 51);
        btnNewList.Text = "Neue Liste";
        btnNewList.TextImageRelation = TextImageRelation.ImageAboveText;
        btnNewList.ToolTipText = "Neue Aufgabenliste anlegen";
        btnNewList.Click += btnNewList_Click;

        btnRenameList.ImageScaling = ToolStripItemImageScaling.None;
        btnRenameList.Name = "btnRenameList";
        btnRenameList.Size = new Size(66, 51);
        btnRenameList.Text = "Umbenennen";
        btnRenameList.TextImageRelation = TextImageRelation.ImageAboveText;
        btnRenameList.ToolTipText = "Aufgabenliste umbenennen";
        btnRenameList.Click += btnRenameList_Click;

        btnDeleteList.ImageScaling = ToolStripItemImageScaling.None;
        btnDeleteList.Name = "btnDeleteList";
        btnDeleteList.Size = new Size(76, 51);
        btnDeleteList.Text = "Liste löschen";
        btnDeleteList.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDeleteList.ToolTipText = "Aufgabenliste mit allen Aufgaben löschen";
        btnDeleteList.Click += btnDeleteList_Click;

        splitMain.Dock = DockStyle.Fill;
        splitMain.FixedPanel = FixedPanel.Panel1;
        splitMain.Location = new Point(0, 58);
        splitMain.Name = "splitMain";
        splitMain.Panel1.Controls.Add(tvFolders);
        splitMain.Panel1.Controls.Add(cboTaskScope);
        splitMain.Panel2.Controls.Add(splitContent);
        splitMain.Size = new Size(900, 542);
        splitMain.SplitterDistance = 220;
        splitMain.SplitterWidth = 3;
        splitMain.TabIndex = 1;

        tvFolders.BackColor = Color.FromArgb(247, 248, 248);
        tvFolders.BorderStyle = BorderStyle.None;
        tvFolders.ContextMenuStrip = ctxFolder;
        tvFolders.Dock = DockStyle.Fill;
        tvFolders.FullRowSelect = true;
        tvFolders.HideSelection = false;
        tvFolders.ImageIndex = 0;
        tvFolders.ImageList = imgTree;
        tvFolders.ItemHeight = 24;
        tvFolders.Location = new Point(0, 0);
        tvFolders.Name = "tvFolders";
        tvFolders.SelectedImageIndex = 0;
        tvFolders.ShowLines = false;
        tvFolders.Size = new Size(220, 542);
        tvFolders.TabIndex = 0;
        tvFolders.AllowDrop = true;
        tvFolders.AfterSelect += tvFolders_AfterSelect;
        tvFolders.NodeMouseClick += tvFolders_NodeMouseClick;
        tvFolders.DragDrop += tvFolders_DragDrop;
        tvFolders.DragOver += tvFolders_DragOver;
        tvFolders.DragLeave += tvFolders_DragLeave;
        toolTip.SetToolTip(tvFolders, "Aufgabenlisten – Rechtsklick zeigt weitere Befehle");

        ctxFolder.Items.AddRange(new ToolStripItem[] { ctxNewList, ctxRenameList, ctxDeleteList, ctxListSelected });
        ctxFolder.Name = "ctxFolder";
        ctxFolder.Size = new Size(200, 92);
        ctxFolder.Opening += ctxFolder_Opening;

        ctxListSelected.Name = "ctxListSelected";
        ctxListSelected.Size = new Size(199, 22);
        ctxListSelected.Text = "In Auswahl anzeigen";
        ctxListSelected.ToolTipText = "Liste in der Auswahl ein- oder ausblenden";
        ctxListSelected.Click += ctxListSelected_Click;

        cboTaskScope.Dock = DockStyle.Top;
        cboTaskScope.DropDownStyle = ComboBoxStyle.DropDownList;
        cboTaskScope.FormattingEnabled = true;
        cboTaskScope.Location = new Point(0, 0);
        cboTaskScope.Name = "cboTaskScope";
        cboTaskScope.Size = new Size(220, 23);
        cboTaskScope.TabIndex = 1;
        cboTaskScope.SelectedIndexChanged += cboTaskScope_SelectedIndexChanged;
        toolTip.SetToolTip(cboTaskScope, "Aufgaben der ausgewählten oder aller Listen anzeigen");

        ctxNewList.Name = "ctxNewList";
        ctxNewList.Size = new Size(199, 22);
        ctxNewList.Text = "Neue Aufgabenliste …";
        ctxNewList.ToolTipText = "Neue Aufgabenliste anlegen";
        ctxNewList.Click += btnNewList_Click;

        ctxRenameList.Name = "ctxRenameList";
        ctxRenameList.Size = new Size(199, 22);
        ctxRenameList.Text = "Umbenennen …";
        ctxRenameList.ToolTipText = "Aufgabenliste umbenennen";
        ctxRenameList.Click += btnRenameList_Click;

        ctxDeleteList.Name = "ctxDeleteList";
        ctxDeleteList.Size = new Size(199, 22);
        ctxDeleteList.Text = "Liste löschen";
        ctxDeleteList.ToolTipText = "Aufgabenliste mit allen Aufgaben löschen";
        ctxDeleteList.Click += btnDeleteList_Click;

        imgTree.ColorDepth = ColorDepth.Depth32Bit;
        imgTree.ImageSize = new Size(16, 16);
        imgTree.TransparentColor = Color.Transparent;

        splitContent.Dock = DockStyle.Fill;
        splitContent.FixedPanel = FixedPanel.Panel2;
        splitContent.Location = new Point(0, 0);
        splitContent.Name = "splitContent";
        splitContent.Panel1.Controls.Add(lvTasks);
        splitContent.Panel1.Controls.Add(pnlQuickAdd);
        splitContent.Panel1.Controls.Add(pnlListHeader);
        splitContent.Panel2.Controls.Add(pnlDetail);
        splitContent.Size = new Size(677, 542);
        splitContent.SplitterDistance = 420;
        splitContent.SplitterWidth = 3;
        splitContent.TabIndex = 0;

        lvTasks.AllowColumnReorder = true;
        lvTasks.BorderStyle = BorderStyle.None;
        lvTasks.CheckBoxes = true;
        lvTasks.Columns.AddRange(new[]
        {
            colDone, colSubject, colDue, colStart, colStatus, colPercent, colPriority, colCategories, colFolder
        });
        lvTasks.ContextMenuStrip = ctxTask;
        lvTasks.Dock = DockStyle.Fill;
        lvTasks.FullRowSelect = true;
        lvTasks.HideSelection = false;
        lvTasks.Location = new Point(0, 70);
        lvTasks.Name = "lvTasks";
        lvTasks.Size = new Size(420, 472);
        lvTasks.TabIndex = 2;
        lvTasks.UseCompatibleStateImageBehavior = false;
        lvTasks.View = View.Details;
        lvTasks.ColumnClick += lvTasks_ColumnClick;
        lvTasks.ItemCheck += lvTasks_ItemCheck;
        lvTasks.ItemDrag += lvTasks_ItemDrag;
        lvTasks.SelectedIndexChanged += lvTasks_SelectedIndexChanged;
        lvTasks.DoubleClick += lvTasks_DoubleClick;
        lvTasks.MouseDown += lvTasks_MouseDown;
        lvTasks.MouseUp += lvTasks_MouseUp;
        toolTip.SetToolTip(lvTasks, "Aufgaben – Haken markiert als erledigt, Doppelklick öffnet");

        colDone.Text = "";
        colDone.Width = 28;
        colSubject.Text = "Betreff";
        colSubject.Width = 260;
        colDue.Text = "Fällig";
        colDue.Width = 100;
        colStart.Text = "Beginn";
        colStart.Width = 100;
        colStatus.Text = "Status";
        colStatus.Width = 110;
        colPercent.Text = "% erledigt";
        colPercent.TextAlign = HorizontalAlignment.Right;
        colPercent.Width = 70;
        colPriority.Text = "Priorität";
        colPriority.Width = 70;
        colCategories.Text = "Kategorien";
        colCategories.Width = 120;
        colFolder.Text = "Ordner";
        colFolder.Width = 140;

        ctxTask.Items.AddRange(new ToolStripItem[] { ctxOpen, ctxComplete, ctxReopen, ctxCopy, ctxSep1, ctxDelete });
        ctxTask.Name = "ctxTask";
        ctxTask.Size = new Size(200, 98);
        ctxTask.Opening += ctxTask_Opening;

        ctxOpen.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
        ctxOpen.Name = "ctxOpen";
        ctxOpen.Size = new Size(199, 22);
        ctxOpen.Text = "Öffnen";
        ctxOpen.ToolTipText = "Ausgewählte Aufgabe öffnen (Eingabe)";
        ctxOpen.Click += btnOpen_Click;

        ctxComplete.Name = "ctxComplete";
        ctxComplete.Size = new Size(199, 22);
        ctxComplete.Text = "Als erledigt markieren";
        ctxComplete.ToolTipText = "Als erledigt markieren (Leertaste)";
        ctxComplete.Click += btnComplete_Click;

        ctxReopen.Name = "ctxReopen";
        ctxReopen.Size = new Size(199, 22);
        ctxReopen.Text = "Wieder öffnen";
        ctxReopen.ToolTipText = "Erledigte Aufgaben wieder als offen markieren";
        ctxReopen.Click += btnReopen_Click;

        ctxCopy.Name = "ctxCopy";
        ctxCopy.ShortcutKeyDisplayString = "Strg+C";
        ctxCopy.Size = new Size(199, 22);
        ctxCopy.Text = "&Kopieren";
        ctxCopy.ToolTipText = "Ausgewählte Aufgaben in die Zwischenablage kopieren";
        ctxCopy.Click += ctxCopy_Click;

        ctxSep1.Name = "ctxSep1";
        ctxSep1.Size = new Size(196, 6);

        ctxDelete.Name = "ctxDelete";
        ctxDelete.Size = new Size(199, 22);
        ctxDelete.Text = "Löschen";
        ctxDelete.ToolTipText = "Ausgewählte Aufgaben löschen (Entf)";
        ctxDelete.Click += btnDelete_Click;

        pnlQuickAdd.BackColor = Color.White;
        pnlQuickAdd.Controls.Add(txtQuickAdd);
        pnlQuickAdd.Dock = DockStyle.Top;
        pnlQuickAdd.Location = new Point(0, 34);
        pnlQuickAdd.Name = "pnlQuickAdd";
        pnlQuickAdd.Size = new Size(420, 36);
        pnlQuickAdd.TabIndex = 1;

        txtQuickAdd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtQuickAdd.Location = new Point(8, 6);
        txtQuickAdd.Name = "txtQuickAdd";
        txtQuickAdd.PlaceholderText = "Neue Aufgabe eingeben und Eingabetaste drücken";
        txtQuickAdd.Size = new Size(404, 23);
        txtQuickAdd.TabIndex = 0;
        txtQuickAdd.KeyDown += txtQuickAdd_KeyDown;
        toolTip.SetToolTip(txtQuickAdd, "Betreff eingeben und Eingabe drücken, um eine Aufgabe anzulegen");

        pnlListHeader.BackColor = Color.White;
        pnlListHeader.Controls.Add(lblViewTitle);
        pnlListHeader.Controls.Add(chkShowDone);
        pnlListHeader.Dock = DockStyle.Top;
        pnlListHeader.Location = new Point(0, 0);
        pnlListHeader.Name = "pnlListHeader";
        pnlListHeader.Size = new Size(420, 34);
        pnlListHeader.TabIndex = 0;

        lblViewTitle.BackColor = Color.White;
        lblViewTitle.Dock = DockStyle.Fill;
        lblViewTitle.Font = new Font("Segoe UI Semilight", 14F, FontStyle.Regular, GraphicsUnit.Point);
        lblViewTitle.ForeColor = Color.FromArgb(0, 84, 78);
        lblViewTitle.Location = new Point(0, 0);
        lblViewTitle.Name = "lblViewTitle";
        lblViewTitle.Padding = new Padding(6, 0, 0, 0);
        lblViewTitle.Size = new Size(420, 34);
        lblViewTitle.TabIndex = 0;
        lblViewTitle.Text = "Meine Aufgaben";
        lblViewTitle.TextAlign = ContentAlignment.MiddleLeft;

        chkShowDone.AutoSize = true;
        chkShowDone.BackColor = Color.White;
        chkShowDone.Dock = DockStyle.Right;
        chkShowDone.Location = new Point(290, 0);
        chkShowDone.Name = "chkShowDone";
        chkShowDone.Padding = new Padding(0, 0, 8, 0);
        chkShowDone.Size = new Size(130, 34);
        chkShowDone.TabIndex = 1;
        chkShowDone.Text = "Erledigte anzeigen";
        chkShowDone.TextAlign = ContentAlignment.MiddleLeft;
        chkShowDone.UseVisualStyleBackColor = false;
        chkShowDone.CheckedChanged += chkShowDone_CheckedChanged;
        toolTip.SetToolTip(chkShowDone, "Erledigte Aufgaben in der Liste anzeigen");

        pnlDetail.BackColor = Color.FromArgb(247, 248, 248);
        pnlDetail.Controls.Add(txtDetailBody);
        pnlDetail.Controls.Add(lnkDetailOpen);
        pnlDetail.Controls.Add(lblDetailCategories);
        pnlDetail.Controls.Add(lblDetailStatus);
        pnlDetail.Controls.Add(lblDetailDue);
        pnlDetail.Controls.Add(lblDetailSubject);
        pnlDetail.Dock = DockStyle.Fill;
        pnlDetail.Location = new Point(0, 0);
        pnlDetail.Name = "pnlDetail";
        pnlDetail.Size = new Size(254, 542);
        pnlDetail.TabIndex = 0;

        txtDetailBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtDetailBody.BackColor = Color.FromArgb(247, 248, 248);
        txtDetailBody.BorderStyle = BorderStyle.None;
        txtDetailBody.Location = new Point(12, 160);
        txtDetailBody.Multiline = true;
        txtDetailBody.Name = "txtDetailBody";
        txtDetailBody.ReadOnly = true;
        txtDetailBody.ScrollBars = ScrollBars.Vertical;
        txtDetailBody.Size = new Size(230, 370);
        txtDetailBody.TabIndex = 5;
        toolTip.SetToolTip(txtDetailBody, "Notizen der gewählten Aufgabe");

        lnkDetailOpen.AutoSize = true;
        lnkDetailOpen.LinkColor = Color.FromArgb(0, 120, 110);
        lnkDetailOpen.Location = new Point(12, 132);
        lnkDetailOpen.Name = "lnkDetailOpen";
        lnkDetailOpen.Size = new Size(44, 15);
        lnkDetailOpen.TabIndex = 4;
        lnkDetailOpen.TabStop = true;
        lnkDetailOpen.Text = "Öffnen";
        lnkDetailOpen.LinkClicked += lnkDetailOpen_LinkClicked;
        toolTip.SetToolTip(lnkDetailOpen, "Gewählte Aufgabe im eigenen Fenster öffnen");

        lblDetailCategories.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblDetailCategories.AutoEllipsis = true;
        lblDetailCategories.ForeColor = Color.FromArgb(104, 112, 114);
        lblDetailCategories.Location = new Point(12, 106);
        lblDetailCategories.Name = "lblDetailCategories";
        lblDetailCategories.Size = new Size(230, 20);
        lblDetailCategories.TabIndex = 3;

        lblDetailStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblDetailStatus.AutoEllipsis = true;
        lblDetailStatus.Location = new Point(12, 84);
        lblDetailStatus.Name = "lblDetailStatus";
        lblDetailStatus.Size = new Size(230, 20);
        lblDetailStatus.TabIndex = 2;

        lblDetailDue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblDetailDue.AutoEllipsis = true;
        lblDetailDue.Location = new Point(12, 62);
        lblDetailDue.Name = "lblDetailDue";
        lblDetailDue.Size = new Size(230, 20);
        lblDetailDue.TabIndex = 1;

        lblDetailSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblDetailSubject.AutoEllipsis = true;
        lblDetailSubject.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Regular, GraphicsUnit.Point);
        lblDetailSubject.ForeColor = Color.FromArgb(30, 36, 38);
        lblDetailSubject.Location = new Point(12, 12);
        lblDetailSubject.Name = "lblDetailSubject";
        lblDetailSubject.Size = new Size(230, 46);
        lblDetailSubject.TabIndex = 0;
        lblDetailSubject.Text = "Keine Aufgabe ausgewählt";

        reloadTimer.Interval = 300;
        reloadTimer.Tick += reloadTimer_Tick;

        timerPeriodicRefresh.Interval = 60000;
        timerPeriodicRefresh.Tick += timerPeriodicRefresh_Tick;

        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        Controls.Add(splitMain);
        Controls.Add(toolStrip);
        Name = "TasksModuleView";
        Size = new Size(900, 600);
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        splitMain.Panel1.ResumeLayout(false);
        splitMain.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitMain).EndInit();
        splitMain.ResumeLayout(false);
        ctxFolder.ResumeLayout(false);
        splitContent.Panel1.ResumeLayout(false);
        splitContent.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitContent).EndInit();
        splitContent.ResumeLayout(false);
        ctxTask.ResumeLayout(false);
        pnlQuickAdd.ResumeLayout(false);
        pnlQuickAdd.PerformLayout();
        pnlListHeader.ResumeLayout(false);
        pnlListHeader.PerformLayout();
        pnlDetail.ResumeLayout(false);
        pnlDetail.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
