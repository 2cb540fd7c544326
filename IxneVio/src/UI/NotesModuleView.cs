/*
 * Shows the notes of a profile as a folder tree grouped by account beside either a tile view or a
 * sortable table, and routes the notes commands (open, delete, color, categorize, copy, folder
 * management) to the session services. Initialize must run first: until it sets the host, every
 * public entry point returns early. Data flows from the session into the cached account, folder,
 * category and note lists, then through FillViews into both views, which are always filled
 * together so switching views needs no reload. Change broadcasts and the periodic timer feed a 300
 * ms debounce timer, or mark the view stale while hidden. A load version counter makes any slower,
 * older load drop its result.
 */
using System.ComponentModel;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Notes module: a tree of the "Notes" folders grouped by account and a result list
/// that shows the notes either as large colored tiles (<see cref="NoteTileView"/>) or
/// as a table. New notes are opened in a floating note window
/// (<see cref="NoteForm"/>); double-clicking a note does the same. The notes search
/// runs over the selected folder or, depending on the search scope, over all notes
/// folders.
/// </summary>
public partial class NotesModuleView : UserControl, IModuleView
{
    /// <summary>
    /// Set only by Initialize; a null host makes the public entry points and most handlers do
    /// nothing.
    /// </summary>
    private MainForm? _host;
    /// <summary>
    /// True while LoadFoldersAsync rebuilds the tree, so that selecting a node there does not start
    /// a second list load through tvFolders_AfterSelect.
    /// </summary>
    private bool _buildingTree;
    /// <summary>
    /// True while selection is changed in code; the selection handlers then skip UpdateCommands,
    /// which is called once afterwards instead.
    /// </summary>
    private bool _fillingList;
    /// <summary>
    /// Incremented by every load; a load whose captured number no longer matches drops its result,
    /// e.g. load 5 still pending when load 6 starts never replaces the notes.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// Name of the tree node to select after a rebuild, in the "a:"/"f:" key form that
    /// TaskNoteUi.FindNode looks up; null lets LoadFoldersAsync choose the default folder.
    /// </summary>
    private string? _selectedKey;
    /// <summary>
    /// Note id that the next FillViews selects instead of keeping the current selection; cleared
    /// once used.
    /// </summary>
    private string? _pendingSelectId;
    /// <summary>
    /// False shows the tiles, true the table; decides which view SelectedNotes reads from.
    /// </summary>
    private bool _listView;
    private ItemSearchScope _searchScope;
    private int _searchFields;

    // Data of the currently displayed state.
    private List<MailAccount> _accounts = [];
    private List<FolderItem> _folders = [];
    private List<CategoryItem> _categories = [];
    private List<NoteItem> _notes = [];
    /// <summary>
    /// Set while the view is hidden and data changed, so OnActivated reloads instead of only
    /// refreshing the status text.
    /// </summary>
    private bool _stale = true;
    /// <summary>
    /// Starts true so the first reload also builds the tree.
    /// </summary>
    private bool _foldersPending = true; // fetch the folder structure on the next reload — persists until a reload ran

    private string _search = string.Empty;
    /// <summary>
    /// Column index of lvNotes: 0 title, 1 changed, 2 categories.
    /// </summary>
    private int _sortColumn = 1; // Changed
    private bool _sortDescending = true;

    public AppModule Module => AppModule.Notes;

    /// <summary>ProfileSession of the host window.</summary>
    private ProfileSession Session => _host!.Session;

    /// <summary>Folder selected in the tree; null for an account node.</summary>
    private FolderItem? SelectedFolder => tvFolders.SelectedNode?.Tag as FolderItem;

    public NotesModuleView()
    {
        // Localizer.Apply runs after InitializeComponent because it works on the controls that
        // InitializeComponent creates.
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// SetSearchScopeIndex casts a position in this array straight to ItemSearchScope, so the order
    /// here is read as enum values.
    /// </summary>
    public string[] SearchScopeNames { get; } = [L.T("Aktueller Ordner"), L.T("Alle Notizen")];

    public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Notes);

    public void Initialize(MainForm host)
    {
        _host = host;
        // Timer setup depends on the session, which is why it happens here rather than in the
        // constructor.
        PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, host.Session);
        _searchScope = host.Options.NotesSearchScope;
        _searchFields = host.Options.NotesSearchFields;

        Theme.Apply(toolStrip);
        ctxNote.Renderer = Theme.Renderer;
        ctxFolder.Renderer = Theme.Renderer;

        // Large toolbar icons.
        btnNewNote.Image = AppIcons.Large(AppIcon.NewItem);
        btnOpen.Image = AppIcons.Large(AppIcon.NewWindow);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        ddColor.Image = AppIcons.Large(AppIcon.Notes);
        ddCategorize.Image = AppIcons.Large(AppIcon.Category);
        btnViewTiles.Image = AppIcons.Large(AppIcon.Grid);
        btnViewList.Image = AppIcons.Large(AppIcon.List);
        btnNewFolder.Image = AppIcons.Large(AppIcon.FolderAdd);
        ctxOpen.Image = AppIcons.Small(AppIcon.NewWindow);
        ctxDelete.Image = AppIcons.Small(AppIcon.Delete);
        ctxNewFolder.Image = AppIcons.Small(AppIcon.FolderAdd);
        ctxDeleteFolder.Image = AppIcons.Small(AppIcon.Trash);

        // Note-color menu (same set as the note window).
        SetColorItem(mnuColorYellow, NoteColor.Yellow);
        SetColorItem(mnuColorBlue, NoteColor.Blue);
        SetColorItem(mnuColorGreen, NoteColor.Green);
        SetColorItem(mnuColorPink, NoteColor.Pink);
        SetColorItem(mnuColorPurple, NoteColor.Purple);
        SetColorItem(mnuColorWhite, NoteColor.White);

        // Keys "notes" and "account" are the image keys given to tree nodes in LoadFoldersAsync.
        imgTree.Images.Add("notes", AppIcons.Get(AppIcon.Notes, 16, Theme.AccentDark));
        imgTree.Images.Add("account", AppIcons.Get(AppIcon.Account, 16, Theme.TextMuted));
        // Each swatch is stored under the color's enum name, which FillViews uses as the ImageKey
        // of every table row.
        foreach (var color in NoteColors.All)
            imgNoteColors.Images.Add(color.ToString(), NoteColors.Swatch(color));

        UpdateCommands();
    }

    /// <summary>
    /// The Tag holds the color that mnuColor_Click reads back from the clicked item.
    /// </summary>
    private static void SetColorItem(ToolStripMenuItem item, NoteColor color)
    {
        item.Tag = color;
        item.Text = NoteColors.Name(color);
        item.Image = NoteColors.Swatch(color);
    }

    public void OnActivated()
    {
        if (_host == null)
            return;
        // A stale view reloads folders and notes; otherwise only the status bar text is restored,
        // since the data is current.
        if (_stale)
            _ = ReloadAsync(folders: true);
        else
            UpdateStatus();
    }

    public void OnChanges(IReadOnlyList<ChangeEntry> changes)
    {
        if (_host == null)
            return;
        // Resets and changes to folders, accounts or categories affect the tree; note changes
        // affect the list.
        bool folders = changes.Any(c =>
            c.Kind == ChangeKind.Reset ||
            c.Collection == Collections.Folders.Name ||
            c.Collection == Collections.Accounts.Name ||
            c.Collection == Collections.Categories.Name);
        bool notes = changes.Any(c => c.Collection == Collections.Notes.Name);
        if (!folders && !notes)
            return;
        // Any relevant change forces the folder tree to be refetched, because the tree labels
        // carry note counts that change with the notes.
        _foldersPending |= folders || notes;
        if (!Visible)
            _stale = true;
        else
        {
            // Restarting the timer debounces bursts: three batches within 300 ms lead to a single
            // reload.
            reloadTimer.Stop();
            reloadTimer.Start();
        }
    }

    public bool HandleKey(Keys keyData)
    {
        // Keys are handled only while the tiles or the table have focus; elsewhere they are left
        // to the host.
        if (!noteTiles.Focused && !lvNotes.Focused)
            return false;
        // Select all is looked up in the shortcut map, while copy, open and delete keep fixed
        // keys.
        if (ShortcutMap.Current.Find(KeyChords.From(keyData), ShortcutScope.Notes) == "Notes.SelectAll")
        {
            if (_listView)
            {
                // Rows are selected in code, so the per-row selection event is suppressed and
                // commands are updated once.
                _fillingList = true;
                foreach (ListViewItem item in lvNotes.Items)
                    item.Selected = true;
                _fillingList = false;
                UpdateCommands();
            }
            else
                noteTiles.SelectAll();
            return true;
        }
        // With nothing selected, Ctrl+C is not consumed and falls through to return false.
        if (keyData == (Keys.Control | Keys.C) && SelectedNotes().Count > 0)
        {
            CopySelection();
            return true;
        }
        if (keyData == Keys.Enter)
        {
            OpenSelected();
            return true;
        }
        if (keyData == Keys.Delete)
        {
            btnDelete_Click(this, EventArgs.Empty);
            return true;
        }
        return false;
    }

    /// <summary>Selects the folder of the note and shows it in its own window.</summary>
    public async void ShowItem(string itemId)
    {
        if (_host == null)
            return;
        try
        {
            var note = await Session.Store.GetAsync<NoteItem>(Collections.Notes, itemId);
            if (note == null)
                return;
            // The folder key and pending note id make the following reload select that folder and
            // that note.
            _selectedKey = "f:" + note.FolderId;
            _pendingSelectId = note.Id;
            await ReloadAsync(folders: true);
            NoteForm.ShowNote(Session, note, create: false);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Notiz anzeigen"), ex);
        }
    }

    public void Search(string text)
    {
        // A null text counts as an empty search, which loads the selected folder unfiltered.
        _search = text?.Trim() ?? string.Empty;
        // A search reloads only the note list; the tree is left as it is.
        if (_host != null)
            LoadListOnlyAsync();
    }

    public int SearchScopeIndex => (int)_searchScope;

    public event EventHandler? SearchScopeChanged;

    public void SetSearchScopeIndex(int index)
    {
        var scope = (ItemSearchScope)index;
        if (scope == _searchScope || _host == null)
            return;
        _searchScope = scope;
        // Only a real change of scope is saved and announced; a search reload is needed only while
        // a search text is active.
        SearchScopeOptions.Save(_host, o => o.NotesSearchScope = scope);
        SearchScopeChanged?.Invoke(this, EventArgs.Empty);
        if (_search.Length > 0)
            LoadListOnlyAsync();
    }

    public int SearchFields => _searchFields;

    public void SetSearchFields(int fields)
    {
        if (fields == _searchFields || _host == null)
            return;
        _searchFields = fields;
        SearchScopeOptions.Save(_host, o => o.NotesSearchFields = fields);
        SearchScopeChanged?.Invoke(this, EventArgs.Empty);
        if (_search.Length > 0)
            LoadListOnlyAsync();
    }

    public async void NewItem()
    {
        if (_host == null)
            return;
        try
        {
            // With an account node selected, the default notes folder is used, created locally if
            // missing.
            var folder = SelectedFolder
                ?? await Session.Items.GetDefaultFolderAsync(FolderKind.Notes, createLocal: true);
            if (folder == null)
            {
                MessageBox.Show(this, L.T("Es gibt noch keinen Notizordner."), L.T("Neue Notiz"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The note is not saved here; it is handed to the note window with create: true.
            var note = new NoteItem
            {
                AccountId = folder.AccountId,
                FolderId = folder.Id,
                Color = NoteColor.Yellow
            };
            NoteForm.ShowNote(Session, note, create: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Neue Notiz"), ex);
        }
    }

    /// <summary>
    /// Periodic refresh: reloads folders and notes regularly in addition to the
    /// change broadcasts.
    /// </summary>
    private async void timerPeriodicRefresh_Tick(object? sender, EventArgs e)
    {
        // Forces a full reload with folders, debounced like a change broadcast, or deferred until
        // activation while hidden.
        _foldersPending = true;
        if (Visible)
        {
            reloadTimer.Stop();
            reloadTimer.Start();
        }
        else
            _stale = true;
        await PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, Session);
    }

    private void reloadTimer_Tick(object? sender, EventArgs e)
    {
        // One-shot: stopped at once so it fires a single reload per burst.
        reloadTimer.Stop();
        _ = ReloadAsync(_foldersPending);
    }

    // ---------------------------------------------------------------------------
    // Data loading
    // ---------------------------------------------------------------------------

    private async Task ReloadAsync(bool folders)
    {
        if (_host == null)
            return;
        // Cleared before loading, so a change arriving during the load marks the view stale again.
        _stale = false;
        int version = ++_loadVersion;
        try
        {
            // Folders are also loaded when the tree is still empty, e.g. on the first activation.
            if (folders || _foldersPending || tvFolders.Nodes.Count == 0)
            {
                _foldersPending = false;
                await LoadFoldersAsync();
                // A newer load started during the folder fetch owns the list, so this one stops
                // here.
                if (version != _loadVersion)
                    return;
            }
            await LoadListAsync(version);
        }
        catch (Exception ex)
        {
            Log.Error("Notizen laden", ex);
        }
    }

    private async Task LoadListOnlyAsync()
    {
        try
        {
            // Gets its own version, so a quicker search or folder change discards this result if
            // it is newer.
            int version = ++_loadVersion;
            await LoadListAsync(version);
        }
        catch (Exception ex)
        {
            Log.Error("Notizen laden", ex);
        }
    }

    private async Task LoadFoldersAsync()
    {
        // All data is fetched before any field or control is touched, so a failure leaves the
        // previous state shown.
        var accounts = TaskNoteUi.SortAccounts(await Session.Accounts.GetAllAsync());
        var folders = await Session.Items.GetFoldersAsync(FolderKind.Notes);
        var categories = await Session.Items.GetCategoriesAsync();
        // Note count per folder for the tree.
        var counts = await Session.Store.CountByAsync<NoteItem>(
            Collections.Notes, nameof(NoteItem.FolderId), StoreQuery.All());

        // Without an earlier choice, the default notes folder is preferred; it is not created
        // here.
        if (_selectedKey == null)
        {
            var def = await Session.Items.GetDefaultFolderAsync(FolderKind.Notes, createLocal: false);
            if (def != null)
                _selectedKey = "f:" + def.Id;
        }

        _accounts = accounts;
        _folders = folders;
        _categories = categories;

        // Categories with the same name in different case share one entry; the first one's color
        // wins.
        noteTiles.SetCategoryColors(categories.GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => Theme.FromArgbInt(g.First().Color), StringComparer.OrdinalIgnoreCase));

        _buildingTree = true;
        tvFolders.BeginUpdate();
        try
        {
            tvFolders.Nodes.Clear();
            foreach (var account in accounts)
            {
                var accountFolders = folders.Where(f => f.AccountId == account.Id).ToList();
                // Accounts without notes folders get no node at all.
                if (accountFolders.Count == 0)
                    continue;
                var accountNode = new TreeNode(TaskNoteUi.AccountName(account))
                {
                    Tag = account,
                    Name = "a:" + account.Id,
                    ImageKey = "account",
                    SelectedImageKey = "account",
                    ForeColor = Theme.TextMuted
                };
                tvFolders.Nodes.Add(accountNode);
                // Labels show the note count only when it is above zero, e.g. "Ideen (3)"; an
                // empty folder shows just "Ideen".
                TaskNoteUi.AddFolderNodes(accountNode.Nodes, accountFolders,
                    f => counts.TryGetValue(f.Id, out var n) && n > 0 ? $"{f.Name} ({n})" : f.Name, "notes");
            }
            tvFolders.ExpandAll();
            var selected = TaskNoteUi.FindNode(tvFolders, _selectedKey);
            if (selected == null)
            {
                // If the remembered node is gone, e.g. after a folder was deleted, the first
                // folder under the first account is chosen and remembered.
                selected = tvFolders.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).FirstOrDefault();
                _selectedKey = selected?.Name;
            }
            // AfterSelect fires here but is ignored because _buildingTree is set; ReloadAsync
            // loads the list afterwards.
            tvFolders.SelectedNode = selected;
        }
        finally
        {
            tvFolders.EndUpdate();
            _buildingTree = false;
        }

        // With no folder selected the title falls back to the generic heading.
        lblFolderTitle.Text = SelectedFolder?.Name ?? L.T("Notizen");
        UpdateCommands();
    }

    private async Task LoadListAsync(int version)
    {
        var folder = SelectedFolder;
        List<NoteItem> notes;
        // A search over all folders queries each cached notes folder in turn and concatenates the
        // results; without search text the scope setting has no effect.
        if (_search.Length > 0 && _searchScope == ItemSearchScope.All)
        {
            // Search across all notes folders.
            notes = [];
            foreach (var fd in _folders)
                notes.AddRange(await Session.Items.GetNotesAsync(fd.Id, _search, _searchFields));
        }
        else
            notes = folder == null
                ? []
                : await Session.Items.GetNotesAsync(folder.Id, _search, _searchFields);
        // Drops results of a load overtaken by a newer one.
        if (version != _loadVersion)
            return;
        _notes = notes;
        FillViews();
    }

    /// <summary>Fills the tile view and the table from the loaded notes.</summary>
    private void FillViews()
    {
        // Selection is kept by id across reloads, since the note objects are replaced.
        var selectedIds = SelectedNotes().Select(n => n.Id).ToList();
        if (_pendingSelectId != null)
        {
            selectedIds = [_pendingSelectId];
            _pendingSelectId = null;
        }
        var sorted = Sort(_notes).ToList();
        _fillingList = true;
        try
        {
            // Both views are filled every time, so SetListView can switch without reloading.
            noteTiles.SetNotes(sorted, selectedIds);

            lvNotes.BeginUpdate();
            lvNotes.Items.Clear();
            foreach (var note in sorted)
            {
                var item = new ListViewItem(note.Title)
                {
                    Tag = note,
                    ImageKey = note.Color.ToString()
                };
                item.SubItems.Add(note.ModifiedUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm"));
                item.SubItems.Add(string.Join(", ", note.Categories));
                // List.Contains is linear per row, which matters only with large selections.
                item.Selected = selectedIds.Contains(note.Id);
                lvNotes.Items.Add(item);
            }
            // The first selected row gets focus and is scrolled into view, so a note selected
            // through ShowItem is visible.
            var focused = lvNotes.SelectedItems.Cast<ListViewItem>().FirstOrDefault();
            if (focused != null)
            {
                focused.Focused = true;
                focused.EnsureVisible();
            }
            lvNotes.EndUpdate();
            // A single selected note is also scrolled to in the tile view.
            if (selectedIds.Count == 1)
                noteTiles.SelectNote(selectedIds[0]);
        }
        finally
        {
            _fillingList = false;
        }
        UpdateCommands();
        UpdateStatus();
    }

    private IEnumerable<NoteItem> Sort(IEnumerable<NoteItem> notes)
    {
        // Sorting is always ascending first; descending reverses the whole list. Any column other
        // than 0 or 2 sorts by the change time.
        IOrderedEnumerable<NoteItem> ordered = _sortColumn switch
        {
            0 => notes.OrderBy(n => n.Title, StringComparer.CurrentCultureIgnoreCase),
            2 => notes.OrderBy(n => string.Join(", ", n.Categories), StringComparer.CurrentCultureIgnoreCase),
            _ => notes.OrderBy(n => n.ModifiedUtc)
        };
        var list = ordered.ToList();
        // Reverse also reverses the order of equal keys, so ties swap position between directions.
        if (_sortDescending)
            list.Reverse();
        return list;
    }

    private void UpdateStatus()
    {
        // The status bar belongs to the visible module, so a hidden view does not write to it.
        if (_host == null || !Visible)
            return;
        string text = _notes.Count == 1 ? L.T("1 Notiz") : L.T("{0} Notizen", _notes.Count);
        if (_search.Length > 0)
            text += L.T(" (Suche: „{0}“)", _search);
        _host.SetStatus(text);
    }

    // ---------------------------------------------------------------------------
    // Selection and commands
    // ---------------------------------------------------------------------------

    private List<NoteItem> SelectedNotes()
    {
        // A new list is returned so callers can iterate it while the views change.
        if (!_listView)
            return new List<NoteItem>(noteTiles.SelectedNotes);
        // Every row's Tag holds its NoteItem, set in FillViews.
        return lvNotes.SelectedItems.Cast<ListViewItem>()
            .Select(i => (NoteItem)i.Tag!).ToList();
    }

    private void noteTiles_SelectionChanged(object? sender, EventArgs e)
    {
        if (!_fillingList)
            UpdateCommands();
    }

    private void lvNotes_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!_fillingList)
            UpdateCommands();
    }

    private void UpdateCommands()
    {
        // Note commands need at least one selected note; creating a folder needs only the host.
        bool any = SelectedNotes().Count > 0;
        btnOpen.Enabled = any;
        btnDelete.Enabled = any;
        ddColor.Enabled = any;
        ddCategorize.Enabled = any;
        btnNewFolder.Enabled = _host != null;
    }

    private void noteTiles_NoteActivated(object? sender, NoteItem e)
    {
        if (_host != null)
            NoteForm.ShowNote(Session, e, create: false);
    }

    private void lvNotes_DoubleClick(object? sender, EventArgs e) => OpenSelected();

    private void lvNotes_ColumnClick(object? sender, ColumnClickEventArgs e)
    {
        // A second click on the same column flips the direction; a new column starts ascending,
        // except the date column, which starts newest first.
        if (_sortColumn == e.Column)
            _sortDescending = !_sortDescending;
        else
        {
            _sortColumn = e.Column;
            _sortDescending = e.Column == 1; // dates newest first
        }
        // FillViews re-sorts both views and keeps the selection by id.
        FillViews();
    }

    /// <summary>Opens the selected notes in their own floating note windows.</summary>
    private void OpenSelected()
    {
        // Takes the selection in current view order, so with 15 selected only the first 10 open.
        if (_host == null)
            return;
        // A note window per note, at most ten at once.
        foreach (var note in SelectedNotes().Take(10))
            NoteForm.ShowNote(Session, note, create: false);
    }

    private void ctxNote_Opening(object? sender, CancelEventArgs e)
    {
        // With nothing selected, the note context menu does not open.
        if (SelectedNotes().Count == 0)
            e.Cancel = true;
    }

    private void btnNewNote_Click(object? sender, EventArgs e) => NewItem();

    private void btnOpen_Click(object? sender, EventArgs e) => OpenSelected();

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        var notes = SelectedNotes();
        if (notes.Count == 0 || _host == null)
            return;
        // One note is named by title; several are counted.
        string question = notes.Count == 1
            ? L.T("Die Notiz „{0}“ löschen?", notes[0].Title)
            : L.T("Die {0} ausgewählten Notizen löschen?", notes.Count);
        if (MessageBox.Show(this, question, L.T("Notizen löschen"),
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        try
        {
            // Each open window of a note is closed before the note is deleted. The loop stops at
            // the first failure, leaving earlier notes deleted; the view does not reload itself
            // here.
            foreach (var note in notes)
            {
                NoteForm.CloseDeleted(note.Id);
                await Session.Items.DeleteNoteAsync(note);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Notizen löschen"), ex);
        }
    }

    private async void mnuColor_Click(object? sender, EventArgs e)
    {
        // The color comes from the Tag set by SetColorItem; items without a NoteColor tag are
        // ignored.
        if (sender is not ToolStripMenuItem { Tag: NoteColor color } || _host == null)
            return;
        try
        {
            foreach (var note in SelectedNotes())
            {
                // An open note window receives the change itself so its own state matches;
                // otherwise the note object is changed and saved directly.
                var open = NoteForm.Find(note.Id);
                if (open != null)
                    await open.SetColorAsync(color);
                else
                {
                    note.Color = color;
                    await Session.Items.SaveNoteAsync(note);
                }
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Farbe ändern"), ex);
        }
    }

    private void ddCategorize_DropDownOpening(object? sender, EventArgs e)
    {
        // The menu is rebuilt on every opening from the current selection, which the callbacks
        // keep.
        var notes = SelectedNotes();
        TaskNoteUi.FillCategoryMenu(ddCategorize.DropDownItems, _categories,
            notes.Select(n => (IReadOnlyCollection<string>)n.Categories).ToList(),
            name =>
            {
                // Toggle rule: if every selected note already has the category it is removed from
                // all, otherwise added to all; e.g. with two notes and only one in "Arbeit", both
                // get it.
                bool add = !TaskNoteUi.AllHave(notes.Select(n => (IReadOnlyCollection<string>)n.Categories), name);
                _ = SetCategoriesAsync(notes, current => TaskNoteUi.Toggle(current, name, add));
            },
            () => _ = SetCategoriesAsync(notes, _ => new List<string>()));
    }

    private async Task SetCategoriesAsync(List<NoteItem> notes, Func<List<string>, List<string>> change)
    {
        if (_host == null)
            return;
        try
        {
            foreach (var note in notes)
            {
                // As with colors, an open window applies the change to its own category list;
                // otherwise the note is changed and saved.
                var open = NoteForm.Find(note.Id);
                if (open != null)
                    await open.SetCategoriesAsync(change(open.Categories));
                else
                {
                    note.Categories = change(note.Categories);
                    await Session.Items.SaveNoteAsync(note);
                }
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kategorisieren"), ex);
        }
    }

    private void btnViewTiles_Click(object? sender, EventArgs e) => SetListView(false);

    private void btnViewList_Click(object? sender, EventArgs e) => SetListView(true);

    private void SetListView(bool list)
    {
        if (_listView == list)
            return;
        // Ids are taken from the old view before the switch so the new view can show the same
        // selection.
        var selectedIds = SelectedNotes().Select(n => n.Id).ToList();
        _listView = list;
        btnViewTiles.Checked = !list;
        btnViewList.Checked = list;
        lvNotes.Visible = list;
        noteTiles.Visible = !list;
        _fillingList = true;
        if (list)
        {
            // The table already holds the same notes from FillViews; only selection is copied
            // over.
            foreach (ListViewItem item in lvNotes.Items)
                item.Selected = selectedIds.Contains(((NoteItem)item.Tag!).Id);
            lvNotes.Focus();
        }
        else
        {
            // The tiles are given their current notes again with the carried selection.
            noteTiles.SetNotes(noteTiles.Notes, selectedIds);
            noteTiles.Focus();
        }
        _fillingList = false;
        UpdateCommands();
    }

    private void tvFolders_AfterSelect(object? sender, TreeViewEventArgs e)
    {
        // Ignores selections made while the tree is rebuilt and selections without a node.
        if (_buildingTree || e.Node == null)
            return;
        if (e.Node.Tag is not FolderItem)
            return; // account node selected — the notes list stays on its folder
        // The node name becomes the key restored after the next tree rebuild.
        _selectedKey = e.Node.Name;
        lblFolderTitle.Text = ((FolderItem)e.Node.Tag).Name;
        LoadListOnlyAsync();
    }

    private void tvFolders_NodeMouseClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        // A right-click selects the node first, so the folder context menu acts on the clicked
        // node.
        if (e.Button == MouseButtons.Right)
            tvFolders.SelectedNode = e.Node;
    }

    private void ctxFolder_Opening(object? sender, CancelEventArgs e)
    {
        // Rename and delete apply only to folder nodes, not to account nodes.
        ctxRenameFolder.Enabled = SelectedFolder != null;
        ctxDeleteFolder.Enabled = SelectedFolder != null;
    }

    /// <summary>New, empty notes folder under the selected folder (or below an account root).</summary>
    private async void btnNewFolder_Click(object? sender, EventArgs e)
    {
        if (_host == null)
            return;
        try
        {
            // The parent falls back to the default notes folder when an account node is selected.
            var parent = SelectedFolder
                ?? await Session.Items.GetDefaultFolderAsync(FolderKind.Notes, createLocal: true);
            // An account node's account wins over the parent's; if neither gives an account, the
            // local account is used.
            string? accountId = (tvFolders.SelectedNode?.Tag as MailAccount)?.Id ?? parent?.AccountId;
            var account = _accounts.FirstOrDefault(a => a.Id == accountId)
                ?? await Session.Accounts.GetLocalAccountAsync();
            // A parent from another account is dropped, e.g. with account B's node selected and
            // the default folder in account A, the new folder goes to B's root.
            if (parent != null && parent.AccountId != account.Id)
                parent = null;

            string where = parent != null ? "„" + parent.Name + "“" : "„" + TaskNoteUi.AccountName(account) + "“";
            string? name = TextInputDialog.Ask(FindForm(), L.T("Neuer Notizordner"),
                L.T("Name des neuen Ordners in {0}:", where), "");
            // Cancel, an empty or a blank name all abort without creating anything.
            if (string.IsNullOrWhiteSpace(name))
                return;
            var folder = await Session.Mail.CreateFolderAsync(account, parent, name.Trim(), FolderKind.Notes);
            // The new folder is selected after the reload.
            _selectedKey = "f:" + folder.Id;
            await ReloadAsync(folders: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Notizordner anlegen"), ex);
        }
    }

    private async void ctxRenameFolder_Click(object? sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null || _host == null)
            return;
        try
        {
            string? name = TextInputDialog.Ask(FindForm(), L.T("Ordner umbenennen"), L.T("Neuer Name des Ordners:"), folder.Name);
            // A name equal to the current one after trimming changes nothing.
            if (string.IsNullOrWhiteSpace(name) || name.Trim() == folder.Name)
                return;
            await Session.Mail.RenameFolderAsync(folder, name.Trim());
            await ReloadAsync(folders: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Ordner umbenennen"), ex);
        }
    }

    private async void ctxDeleteFolder_Click(object? sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null || _host == null)
            return;
        try
        {
            var def = await Session.Store.GetDefaultFolderAsync(folder.AccountId, FolderKind.Notes);
            // Each account's default notes folder is protected from deletion.
            if (def?.Id == folder.Id)
            {
                MessageBox.Show(this, L.T("Der Standard-Notizordner eines Kontos kann nicht gelöscht werden."),
                    L.T("Ordner löschen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The dialog defaults to No, because the folder's notes are deleted with it.
            if (MessageBox.Show(this, L.T("Den Ordner „{0}“ mit allen darin enthaltenen Notizen löschen?", folder.Name),
                L.T("Ordner löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;
            await Session.Mail.DeleteFolderAsync(folder);
            // Clearing the key lets the reload select the default folder again.
            _selectedKey = null;
            await ReloadAsync(folders: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Ordner löschen"), ex);
        }
    }

    /// <summary>Copies the selected notes to the clipboard.</summary>
    private void ctxCopy_Click(object? sender, EventArgs e) => CopySelection();

    private void CopySelection()
    {
        var notes = SelectedNotes();
        if (notes.Count == 0)
            return;
        try
        {
            // The notes are put on the clipboard both as files and as plain text.
            ClipboardCommands.Copy(ItemClipboard.NoteFiles(notes), ItemClipboard.NotesAsText(notes));
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kopieren"), ex);
        }
    }
}
