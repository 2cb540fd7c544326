/*
 * Runs the task module. LoadFoldersAsync builds a sidebar with fixed views and, per account, a
 * tree of task lists with open-task counts. FolderSelectedAsync reacts to a sidebar choice, and
 * LoadListAsync fetches the rows for the selected key into _rows. FillList then searches, sorts,
 * groups and binds those rows, and refreshes the detail, commands and status. _filling suppresses
 * selection handling while the code repopulates a control, and _loadVersion drops results from
 * loads that have been overtaken. LoadListAsync and Row read _lists and _categories, so
 * LoadFoldersAsync has to run first.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using FluentIcons.Common;
using Symbol = FluentIcons.Common.Symbol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Aufgaben: eigene Aufgaben nach To-Do-Art (Fällig / Überfällig / Erledigt / gekennzeichnete E-Mails) und Aufgabenlisten-Ordner.</summary>
public partial class TasksView : UserControl, IModuleView
{
    private async Task LoadFoldersAsync()
    {
        var accs = await Session.Accounts.GetAllAsync();
        _accounts = PimFolders.SortAccounts(accs);
        _lists = await Session.Items.GetFoldersAsync(FolderKind.Tasks);
        _categories = await Session.Items.GetCategoriesAsync();

        // Counts every task whose Status is not Completed, grouped by FolderId; a folder missing
        // from the result counts as 0 and shows no number.
        var counts = await Session.Store.CountByAsync<TaskItem>(Collections.Tasks, "FolderId",
            StoreQuery.All().Where("Status", QueryOp.Ne, TaskState.Completed));
        // known includes hidden lists, so the virtual counts below still cover tasks in hidden
        // lists, while shown decides which lists appear in the tree.
        var known = _lists.Select(f => f.Id).ToHashSet();
        var shown = _lists.Where(f => _options.TasksShowAllFolders || f.IsVisible).Select(f => f.Id).ToHashSet();
        var open = (await Session.Items.GetOpenTasksAsync()).Where(t => known.Contains(t.FolderId)).ToList();

        // While _filling is set, FolderSelectedAsync returns at once, so clearing and refilling
        // the entries triggers no reload; finally resets it even if filling throws.
        _filling = true;
        try
        {
            _folders.Clear();
            _folders.Add(new PimFolderEntry(AllKey, L.T("Meine Aufgaben"), Symbol.ClipboardTask, null) { Count = CountText(open.Count) });
            _folders.Add(new PimFolderEntry(TodayKey, L.T("Heute fällig"), Symbol.CalendarToday, null)
            {
                Count = CountText(open.Count(t => TaskRules.IsDueToday(t, DateTime.Today)))
            });
            _folders.Add(new PimFolderEntry(OverdueKey, L.T("Überfällig"), Symbol.ClockAlarm, null)
            {
                Count = CountText(open.Count(t => TaskRules.IsOverdue(t, DateTime.Today)))
            });
            // Done and Flagged get no count.
            _folders.Add(new PimFolderEntry(DoneKey, L.T("Erledigt"), Symbol.Checkmark, null));
            _folders.Add(new PimFolderEntry(FlaggedKey, L.T("Gekennzeichnete E-Mails"), Symbol.Flag, null));
            foreach (var account in _accounts)
            {
                // An account with no shown list gets no header at all.
                var lists = _lists.Where(f => f.AccountId == account.Id && shown.Contains(f.Id)).ToList();
                if (lists.Count == 0) continue;
                // FolderSelectedAsync strips the "a:" prefix from this key to recover the account
                // id.
                var header = new PimFolderEntry("a:" + account.Id, AccountName(account), Symbol.Person, null, true);
                var built = new Dictionary<string, PimFolderEntry>();
                // A child is nested only if its parent was built earlier in this loop; otherwise,
                // for example when the parent is hidden, it goes directly under the account
                // header.
                foreach (var (folder, _) in PimFolders.Tree(lists))
                {
                    var entry = new PimFolderEntry(folder.Id, folder.Name, Symbol.ClipboardText, folder)
                    {
                        Count = CountText(counts.GetValueOrDefault(folder.Id))
                    };
                    built[folder.Id] = entry;
                    if (folder.ParentId != null && built.TryGetValue(folder.ParentId, out var parent)) parent.Children.Add(entry);
                    else header.Children.Add(entry);
                }
                _folders.Add(header);
            }
            // Keys with the "v:" prefix are kept as they are; a list key that is no longer shown
            // (hidden or removed) falls back to AllKey.
            if (!_selectedKey!.StartsWith("v:", StringComparison.Ordinal) && !shown.Contains(_selectedKey!)) _selectedKey = AllKey;
            // Searches the whole tree including children; if no entry has the key, the selection
            // becomes null.
            FolderList.SelectedItem = _folders.SelectMany(f => f.SelfAndDescendants()).FirstOrDefault(f => f.Key == _selectedKey);
        }
        finally { _filling = false; }
        UpdateViewTitle();
    }

    private async Task FolderSelectedAsync()
    {
        if (_filling || FolderList.SelectedItem is not PimFolderEntry entry) return;
        if (entry.IsHeader)
        {
            // Selecting an account header only records the account for the commands; the selected
            // list and the rows stay unchanged.
            _selectedAccountId = entry.Key.StartsWith("a:", StringComparison.Ordinal) ? entry.Key[2..] : null;
            UpdateCommands();
            return;
        }
        _selectedAccountId = null;
        // Choosing the list that is already selected skips the reload.
        if (entry.Key == _selectedKey) return;
        _selectedKey = entry.Key;
        _pendingSelectId = null;
        UpdateViewTitle();
        UpdateCommands();
        // The load runs from a selection event, so failures are logged here rather than passed on.
        try { await LoadListAsync(); } catch (Exception ex) { Log.Error("Aufgaben laden", ex); }
    }

    private async Task LoadListAsync()
    {
        if (_session == null) return;
        // Each call takes a new number and checks it after all awaits. For example, if A gets 5
        // and B gets 6 and A finishes last, then 5 != 6 and A's rows are dropped.
        var version = ++_loadVersion;
        var folderNames = _lists!.ToDictionary(f => f.Id, f => f.Name);
        var today = DateTime.Today;
        List<TaskEntry> rows;
        // A search with scope All ignores the selected key and reads every list in _lists,
        // including hidden ones.
        if (_search.Length > 0 && _options.TasksSearchScope == ItemSearchScope.All)
        {
            var all = new List<TaskItem>();
            foreach (var folder in _lists!) all.AddRange(await Session.Items.GetTasksAsync(folder.Id));
            rows = all.Select(t => Row(t, folderNames)).ToList();
        }
        else if (_selectedKey == FlaggedKey)
        {
            var mails = await Session.Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.By("Flag", FlagStatus.Flagged));
            // Folder names are reloaded only when a flagged mail lies in a folder not yet known.
            if (mails.Any(m => !_mailFolderNames!.ContainsKey(m.FolderId))) await LoadMailFolderNamesAsync();
            rows = mails.Select(m => new TaskEntry(null, m, _mailFolderNames!.GetValueOrDefault(m.FolderId, string.Empty), _categories!, SetDoneAsync)).ToList();
        }
        else
        {
            // Done reads completed tasks from the store across all folders, a key without "v:" is
            // a list id, and the other virtual keys start from all open tasks.
            var tasks = _selectedKey == DoneKey
                ? await Session.Store.QueryAsync<TaskItem>(Collections.Tasks, StoreQuery.By("Status", TaskState.Completed))
                : !_selectedKey!.StartsWith("v:", StringComparison.Ordinal)
                    ? await Session.Items.GetTasksAsync(_selectedKey!)
                    : await Session.Items.GetOpenTasksAsync();
            // Both filters compare the date part only, and Overdue means strictly before today;
            // tasks without a due date match neither.
            if (_selectedKey == TodayKey) tasks = tasks.Where(t => t.DueDate?.Date == today).ToList();
            else if (_selectedKey == OverdueKey) tasks = tasks.Where(t => t.DueDate is { } d && d.Date < today).ToList();
            // Drops tasks whose folder is not in _lists.
            rows = tasks.Where(t => folderNames.ContainsKey(t.FolderId)).Select(t => Row(t, folderNames)).ToList();
        }
        // A newer load has started, so this result is stale and must not replace its rows.
        if (version != _loadVersion) return;
        _rows = rows;
        FillList();
    }

    /// <summary>
    /// A task in an unknown folder gets an empty folder name.
    /// </summary>
    private TaskEntry Row(TaskItem task, Dictionary<string, string> folderNames)
        => new(task, null, folderNames.GetValueOrDefault(task.FolderId, string.Empty), _categories!, SetDoneAsync);

    /// <summary>Lädt Anzeigename je E-Mail-Ordner (Konto › Ordner) für Flag-Ansicht und Spalte „Ordner“.</summary>
    private async Task LoadMailFolderNamesAsync()
    {
        // Keyed by folder id with "account › folder" values; if the same id occurs twice, the
        // later account wins.
        var names = new Dictionary<string, string>();
        foreach (var account in await Session.Accounts.GetAllAsync())
        {
            var accountName = AccountName(account);
            foreach (var folder in await Session.Store.GetFoldersAsync(account.Id))
                names[folder.Id] = accountName + " › " + folder.Name;
        }
        _mailFolderNames = names;
    }

    private void FillList()
    {
        // The selection is kept by row Id across refreshes, but a pending id replaces it entirely.
        var keep = SelectedRows.Select(r => r.Id).ToHashSet();
        if (_pendingSelectId != null) keep = new HashSet<string> { _pendingSelectId };
        var rows = Sort(_rows!.Where(r => Matches(r.SearchTextOf(_options.TasksSearchFields), _search))).ToList();
        var isTaskList = IsTaskList;
        // Completed rows are hidden only in a task list with the checkbox off; virtual views such
        // as Done keep them.
        var showDone = isTaskList && (ShowDoneBox.IsChecked ?? false);
        if (isTaskList && !showDone) rows = rows.Where(r => !r.Completed).ToList();
        ShowDoneBox.IsVisible = isTaskList;
        // Grouping needs at least one open and one completed row, which SetGroups relies on when
        // it calls First.
        SetGroups(rows, showDone && rows.Any(r => r.Completed) && !rows.All(r => r.Completed));

        // Guards the selection changes below in the same way as during the folder fill.
        _filling = true;
        try
        {
            TaskList.ItemsSource = rows;
            TaskEntry? first = null;
            foreach (var row in rows.Where(r => keep.Contains(r.Id)))
            {
                TaskList.SelectedItems?.Add(row);
                first ??= row;
            }
            if (first != null)
            {
                TaskList.ScrollIntoView(first);
                // The pending id stays set until a fill actually finds its row.
                if (_pendingSelectId == first.Id) _pendingSelectId = null;
            }
        }
        finally { _filling = false; }

        HeaderFolder.Text = _selectedKey == FlaggedKey ? L.T("Ordner") : L.T("Aufgabenliste");
        EmptyText.Text = _search.Length > 0 ? L.T("Keine Aufgaben gefunden.") : L.T("Keine Aufgaben.");
        EmptyText.IsVisible = rows.Count == 0;
        UpdateSelectionUi();
        UpdateStatus();
    }

    /// <summary>True bei Aufgabenlisten-Ordner ohne Suche über mehrere Ordner — nur dort gibt es die Gruppe „Erledigte Aufgaben“.</summary>
    private bool IsTaskList => !_selectedKey!.StartsWith("v:", StringComparison.Ordinal)
        && (_search.Length <= 0 || _options.TasksSearchScope != ItemSearchScope.All);

    /// <summary>Ordnet Gruppenüberschriften zu; bei <paramref name="grouped"/> werden außerdem offene und erledigte Aufgaben zusammengezogen.</summary>
    private static void SetGroups(List<TaskEntry> rows, bool grouped)
    {
        // Rows are reused between fills, so titles left from an earlier grouping are cleared
        // first.
        foreach (var row in rows) { row.GroupTitle = string.Empty; row.ShowGroupTitle = false; }
        if (!grouped) return;

        // Erst ordnen, dann jede Gruppe unter einer Überschrift zusammenfassen.
        var ordered = rows.OrderBy(r => r.Completed).ToList();
        // The caller's list is reordered in place; OrderBy is stable, so the sort order holds
        // inside each group, with open rows (false) first.
        rows.Clear();
        rows.AddRange(ordered);

        var open = rows.First(r => !r.Completed);
        open.GroupTitle = L.T("Offene Aufgaben");
        open.ShowGroupTitle = true;

        var done = rows.First(r => r.Completed);
        done.GroupTitle = L.T("Erledigte Aufgaben");
        done.ShowGroupTitle = true;
    }

    /// <summary>
    /// Every space-separated word must occur, ignoring case, so "rep q3" matches "Q3 Report"; a
    /// blank search matches everything.
    /// </summary>
    private static bool Matches(string text, string search)
        => string.IsNullOrWhiteSpace(search)
           || search.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(w => text.Contains(w, StringComparison.CurrentCultureIgnoreCase));

    private void SortBy(int column)
    {
        // Clicking the same column flips the direction, and a new column always starts ascending.
        if (_sortColumn == column) _sortDescending = !_sortDescending;
        else { _sortColumn = column; _sortDescending = false; }
        FillList();
    }

    private IEnumerable<TaskEntry> Sort(IEnumerable<TaskEntry> rows)
    {
        var list = rows.ToList();
        list.Sort(Compare);
        return list;
    }

    private int Compare(TaskEntry a, TaskEntry b)
    {
        // Importance compares b to a, so ascending puts higher importance first.
        var cmp = _sortColumn switch
        {
            0 => a.Completed.CompareTo(b.Completed),
            1 => string.Compare(a.RawSubject, b.RawSubject, StringComparison.CurrentCultureIgnoreCase),
            2 => CompareDates(a.DueDate, b.DueDate),
            3 => CompareDates(a.StartDate, b.StartDate),
            4 => string.Compare(a.StatusText, b.StatusText, StringComparison.CurrentCultureIgnoreCase),
            5 => a.Percent.CompareTo(b.Percent),
            6 => b.Importance.CompareTo(a.Importance),
            7 => string.Compare(a.CategoriesText, b.CategoriesText, StringComparison.CurrentCultureIgnoreCase),
            8 => string.Compare(a.FolderName, b.FolderName, StringComparison.CurrentCultureIgnoreCase),
            _ => 0
        };
        // Ties are broken by subject, and negating the result below reverses that tie-break too.
        if (cmp == 0 && _sortColumn != 1) cmp = string.Compare(a.RawSubject, b.RawSubject, StringComparison.CurrentCultureIgnoreCase);
        return _sortDescending ? -cmp : cmp;
    }

    /// <summary>Sortiert Datum vor „keines“ — unabhängig von der Sortierrichtung.</summary>
    private int CompareDates(DateTime? a, DateTime? b)
    {
        // Rows without a date sort last either way: ascending, a null a gives 1; descending it
        // gives -1, which the negation in Compare turns back into 1. Only the date parts are
        // compared.
        if (a == null && b == null) return 0;
        if (a == null) return _sortDescending ? -1 : 1;
        if (b == null) return _sortDescending ? 1 : -1;
        return a.Value.Date.CompareTo(b.Value.Date);
    }

    private void UpdateViewTitle()
    {
        ListTitle.Text = _selectedKey switch
        {
            AllKey => L.T("Meine Aufgaben"),
            TodayKey => L.T("Heute fällig"),
            OverdueKey => L.T("Überfällig"),
            DoneKey => L.T("Erledigt"),
            FlaggedKey => L.T("Gekennzeichnete E-Mails"),
            _ => SelectedList?.Name ?? L.T("Aufgaben")
        };
        // Quick add is hidden where a new task would not fit: flagged mails and completed tasks.
        QuickAddBox.IsVisible = _selectedKey != FlaggedKey && _selectedKey != DoneKey;
    }

    private void UpdateStatus()
    {
        // Counts only the rows bound after filtering, not all of _rows.
        var rows = (TaskList.ItemsSource as List<TaskEntry>) ?? new List<TaskEntry>();
        var shown = rows.Count;
        if (_selectedKey == FlaggedKey)
        {
            _status = shown == 1 ? L.T("1 gekennzeichnete E-Mail") : L.T("{0} gekennzeichnete E-Mails", shown);
        }
        else
        {
            var open = rows.Count(r => !r.Completed);
            var done = shown - open;
            _status = open == 1 ? L.T("1 offene Aufgabe") : L.T("{0} offene Aufgaben", open);
            if (done > 0) _status += L.T(", {0} erledigt", done);
        }
        if (_search.Length > 0) _status += L.T(" (Suche: „{0}“)", _search);
        // The status reaches the main window only while this view is visible.
        if (_owner is MainWindow main && IsVisible) main.SetStatus(_status);
    }

    private void UpdateSelectionUi()
    {
        UpdateDetail();
        UpdateCommands();
    }

    /// <summary>The count shown beside a list; none for zero.</summary>
    private static string CountText(long n) => n <= 0 ? string.Empty : n.ToString();
}
