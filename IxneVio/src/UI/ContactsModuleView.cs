/*
 * Shows the contacts module: a folder tree on the left, the contacts as cards or as a sortable
 * table in the middle, and a detail pane on the right. Data comes from the session store in two
 * steps. ReloadFoldersAsync puts accounts and contact folders into the tree. ReloadContactsAsync
 * loads the selected folder, all folders or a search result into _contacts, and Populate pushes
 * that list into whichever view is active. Change notifications and the periodic timer set _stale
 * and _foldersStale and restart reloadTimer, so a burst of changes ends in one ReloadAllAsync.
 * Commands for folders, contacts, categories, drag and drop, import, export and the clipboard work
 * on SelectedContacts() and then reload; Initialize must run first, since most entry points return
 * early while _host is null.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Modulansicht "Meine Kontakte" mit zwei Darstellungen (Visitenkarten bzw. Tabelle), Suche, Alphabet-Sprungleiste und Detailansicht.</summary>
public partial class ContactsModuleView : UserControl, IModuleView
{
    /// <summary>
    /// Marker value kept in _selectedFolderId and in the tag of the root tree node; it stands for
    /// the contacts of every loaded folder rather than for a real folder id.
    /// </summary>
    private const string AllContactsKey = "*alle*";
    /// <summary>
    /// Private data format for drags; the payload is the selected contact ids joined with newline
    /// characters, read back in treeFolders_DragDrop.
    /// </summary>
    private const string DragFormat = "IxneVio.ContactIds";
    /// <summary>
    /// Main window, set by Initialize; while it is null most public members and handlers return at
    /// once.
    /// </summary>
    private MainForm? _host;
    private List<MailAccount> _accounts = new();
    /// <summary>
    /// Contact folders of all accounts as loaded by ReloadFoldersAsync, hidden ones included; the
    /// tree, the move/copy menus and the all-contacts listing are built from it.
    /// </summary>
    private List<FolderItem> _folders = new();
    private List<ContactItem> _contacts = new();   // angezeigt, in Reihenfolge
    /// <summary>
    /// Categories from the last contact load; the categorize menus are built from this list.
    /// </summary>
    private List<CategoryItem> _categories = new();
    /// <summary>
    /// Category name to colour, compared case-insensitively. Initialize hands this same instance to
    /// cardView and detailView, so it is cleared and refilled in place rather than replaced.
    /// </summary>
    private readonly Dictionary<string, Color> _categoryColors = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Current search text; an empty value means the folder is listed without filtering.
    /// </summary>
    private string _search = string.Empty;
    /// <summary>
    /// Id of the selected folder, or AllContactsKey. It is null before the first folder load and
    /// after a folder is deleted, and null makes ReloadFoldersAsync choose the default folder.
    /// </summary>
    private string? _selectedFolderId;

    /// <summary>Umschaltbare Optionen der Suche für dieses Modul (<see cref="IModuleView.SearchScopeNames"/>).</summary>
    public string[] SearchScopeNames { get; } = { L.T("Aktueller Ordner"), L.T("Alle Kontakte") };

    /// <summary>
    /// Namen der an-/abwählbaren Kontaktfelder (<see cref="IModuleView.SearchFieldNames"/>),
    /// aus der modulübergreifenden Reihenfolge (<see cref="ItemSearchFields"/>).
    /// </summary>
    public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Contacts);

    /// <summary>
    /// Contacts must be reloaded before the next display. Changes, the timers and deletions set it;
    /// only a ReloadContactsAsync that completes clears it.
    /// </summary>
    private bool _stale = true;
    /// <summary>
    /// The folder tree must be rebuilt; ReloadFoldersAsync clears it before its first await.
    /// </summary>
    private bool _foldersStale = true;
    /// <summary>
    /// True shows cardView and false shows listContacts; it also decides how SortContacts orders
    /// and where SelectedContacts reads the selection.
    /// </summary>
    private bool _cardsMode = true;
    /// <summary>
    /// Index of the list column used for sorting (0 name … 5 categories); ignored in card mode.
    /// </summary>
    private int _sortColumn;
    private bool _sortDescending;
    /// <summary>
    /// Set while code changes the tree or the scope combo box, so treeFolders_AfterSelect and
    /// cboContactScope_SelectedIndexChanged ignore those events.
    /// </summary>
    private bool _suppressTreeSelect;
    /// <summary>
    /// Set while Populate rebuilds the list, so the many selection changes of the rebuild do not
    /// restart selectionTimer.
    /// </summary>
    private bool _suppressListSelection;

    public ContactsModuleView()
    {
        InitializeComponent();
        // Applies translations once the designer controls exist.
        Localizer.Apply(this);
    }

    public AppModule Module => AppModule.Contacts;
    /// <summary>
    /// Session of the host; only valid after Initialize has set _host.
    /// </summary>
    private ProfileSession S => _host!.Session;

    public void Initialize(MainForm host)
    {
        _host = host;

        // Periodische Aktualisierung
        PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, host.Session);

        // Search scope and field mask are taken from the saved options, so the module starts with
        // the user's last choice.
        _searchScope = host.Options.ContactsSearchScope;
        _searchFields = host.Options.ContactsSearchFields;
        Theme.Apply(toolStrip);
        Theme.Apply(ctxContacts);
        Theme.Apply(ctxFolders);

        // Filling the combo box and setting SelectedIndex raises SelectedIndexChanged. The flag
        // keeps the handler from saving the option back and starting a reload during setup.
        _suppressTreeSelect = true;
        cboContactScope.Items.Add(L.T("Ausgewählte Ordner"));
        cboContactScope.Items.Add(L.T("Alle Ordner"));
        // Index 1 means "all folders", the same meaning cboContactScope_SelectedIndexChanged
        // checks for.
        cboContactScope.SelectedIndex = host.Options.ContactsShowAllFolders ? 1 : 0;
        _suppressTreeSelect = false;

        btnNewContact.Image = AppIcons.Large(AppIcon.Person);
        btnNewGroup.Image = AppIcons.Large(AppIcon.People);
        btnOpen.Image = AppIcons.Large(AppIcon.Edit);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnSendMail.Image = AppIcons.Large(AppIcon.NewMail);
        btnMeeting.Image = AppIcons.Large(AppIcon.Meeting);
        btnMove.Image = AppIcons.Large(AppIcon.Move);
        btnCopy.Image = AppIcons.Large(AppIcon.Copy);
        btnCategorize.Image = AppIcons.Large(AppIcon.Category);
        btnViewCards.Image = AppIcons.Large(AppIcon.Grid);
        btnViewList.Image = AppIcons.Large(AppIcon.List);
        btnFolder.Image = AppIcons.Large(AppIcon.FolderAdd);
        btnImport.Image = AppIcons.Large(AppIcon.Import);
        btnExport.Image = AppIcons.Large(AppIcon.Export);
        btnQrCode.Image = AppIcons.Large(AppIcon.Phone);
        // The toolbar entry and the context menu entry for the same folder command share one
        // image.
        mnuNewFolder.Image = mnuCtxNewFolder.Image = AppIcons.Small(AppIcon.FolderAdd);
        mnuRenameFolder.Image = mnuCtxRenameFolder.Image = AppIcons.Small(AppIcon.Edit);
        mnuDeleteFolder.Image = mnuCtxDeleteFolder.Image = AppIcons.Small(AppIcon.Delete);
        mnuImportVCard.Image = AppIcons.Small(AppIcon.Person);
        mnuImportCsv.Image = AppIcons.Small(AppIcon.List);
        mnuCtxOpen.Image = AppIcons.Small(AppIcon.Edit);
        mnuCtxSendMail.Image = AppIcons.Small(AppIcon.NewMail);
        mnuCtxCategorize.Image = AppIcons.Small(AppIcon.Category);
        mnuCtxExport.Image = AppIcons.Small(AppIcon.Export);
        mnuCtxQrCode.Image = AppIcons.Small(AppIcon.Phone);
        mnuCtxDelete.Image = AppIcons.Small(AppIcon.Delete);

        // These keys are the ImageKey values used by BuildTree, AddFolderNodes and ToListItem, so
        // a renamed key must be changed there too.
        imgFolders.Images.Add("all", AppIcons.Get(AppIcon.People, 16, Theme.AccentDark));
        imgFolders.Images.Add("account", AppIcons.Get(AppIcon.Account, 16, Theme.AccentDark));
        imgFolders.Images.Add("local", AppIcons.Get(AppIcon.Database, 16, Theme.AccentDark));
        imgFolders.Images.Add("folder", AppIcons.Get(AppIcon.Contacts, 16, Theme.AccentDark));
        imgFolders.Images.Add("contact", AppIcons.Get(AppIcon.Person, 16, Theme.TextMuted));
        imgFolders.Images.Add("group", AppIcons.Get(AppIcon.People, 16, Theme.Accent));
        // The list reuses the tree's image list for its contact and group icons.
        listContacts.SmallImageList = imgFolders;

        cardView.CategoryColors = _categoryColors;
        detailView.CategoryColors = _categoryColors;
        // Syncs the toolbar check states and the view visibility with _cardsMode, which starts as
        // true, before any data is loaded.
        ApplyViewMode();
        UpdateCommandState();
    }

    public void OnActivated()
    {
        if (_host is null) return;
        // The first activation, or pending changes, trigger a full reload; otherwise only the
        // status bar text is refreshed.
        if (!_loaded || _stale || _foldersStale) _ = ReloadAllAsync();
        else UpdateStatus();
    }

    public void OnChanges(IReadOnlyList<ChangeEntry> changes)
    {
        if (_host is null) return;
        // A reset or a change to folders or accounts requires rebuilding the tree. Contact or
        // category changes only require the contacts to be reloaded.
        bool folders = changes.Any(c => c.Kind == ChangeKind.Reset
            || c.Collection == Collections.Folders.Name || c.Collection == Collections.Accounts.Name);
        bool data = changes.Any(c => c.Collection == Collections.Contacts.Name
            || c.Collection == Collections.Categories.Name);
        // Changes to unrelated collections leave the module untouched.
        if (!folders && !data) return;

        if (folders) _foldersStale = true;
        _stale = true;
        // Only a visible view that has loaded once reloads now; otherwise the stale flags make
        // OnActivated reload later. Restarting reloadTimer (300 ms) means a burst of changes ends
        // in one reload after the last change.
        if (Visible && _loaded)
        {
            reloadTimer.Stop();
            reloadTimer.Start();
        }
    }

    public bool HandleKey(Keys keyData)
    {
        if (_host is null) return false;
        // Contact shortcuts only act when a contact view or the detail pane has focus, so they
        // leave keys for the folder tree and other controls alone.
        bool inContacts = listContacts.Focused || cardView.Focused || detailView.Focused;
        // Configurable shortcuts are tried first. A match whose focus condition fails breaks out
        // of the switch and falls through to the fixed keys below.
        switch (ShortcutMap.Current.Find(KeyChords.From(keyData), new[] { ShortcutScope.Contacts }))
        {
            case "Contacts.RenameFolder":
                if (treeFolders.Focused) { mnuRenameFolder_Click(this, EventArgs.Empty); return true; }
                break;
            case "Contacts.SelectAll":
                if (inContacts) { SelectAll(); return true; }
                break;
        }
        // Ctrl+C is handled here, not through the shortcut map.
        if (keyData == (Keys.Control | Keys.C) && inContacts && SelectedContacts().Count > 0)
        {
            CopySelection();
            return true;
        }
        switch (keyData)
        {
            case Keys.Enter when inContacts && SelectedContacts().Count > 0:
                btnOpen_Click(this, EventArgs.Empty);
                return true;
            // Delete in the tree deletes the selected folder after the confirmation in
            // mnuDeleteFolder_Click. This case comes before the contact case, so tree focus wins.
            case Keys.Delete when treeFolders.Focused:
                mnuDeleteFolder_Click(this, EventArgs.Empty);
                return true;
            case Keys.Delete when inContacts && SelectedContacts().Count > 0:
                btnDelete_Click(this, EventArgs.Empty);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Fire and forget; ShowItemAsync shows its own errors.
    /// </summary>
    public void ShowItem(string itemId) => _ = ShowItemAsync(itemId);

    /// <inheritdoc cref="IModuleView.Search"/>
    public void Search(string text)
    {
        // Stored even before Initialize, so the text is used at the first load.
        _search = text ?? string.Empty;
        if (_host is null) return;     // noch nicht geladen: Text wird bei der ersten Anzeige übernommen
        // SafeAsync shows any error under this title instead of letting it vanish with the
        // discarded task.
        _ = SafeAsync(L.T("Kontakte suchen"), async () =>
        {
            // Ordnerbaum nur laden, wenn noch nie geladen wurde oder die Ordnerliste veraltet ist.
            if (!_loaded || _foldersStale) await ReloadFoldersAsync();
            // keepSelection is false, so a new search result starts with no selection.
            await ReloadContactsAsync(false);
            _loaded = true;
        });
    }

    /// <inheritdoc cref="IModuleView.NewItem"/>
    public void NewItem() => btnNewContact_Click(this, EventArgs.Empty);

    // ---- Suchbereich (Symbolleiste der Suchleiste im Hauptfenster) ----

    private ItemSearchScope _searchScope;

    /// <inheritdoc cref="IModuleView.SearchScopeIndex"/>
    public int SearchScopeIndex => (int)_searchScope;

    /// <inheritdoc cref="IModuleView.SearchScopeChanged"/>
    public event EventHandler? SearchScopeChanged;

    /// <inheritdoc cref="IModuleView.SetSearchScopeIndex"/>
    public void SetSearchScopeIndex(int index)
    {
        // The index is cast directly to the enum, so it must follow the ItemSearchScope order,
        // which SearchScopeNames mirrors (current folder, all contacts).
        var scope = (ItemSearchScope)index;
        if (scope == _searchScope || _host is null) return;
        _searchScope = scope;
        // Saved before the event is raised, so listeners see the stored value.
        SearchScopeOptions.Save(_host, o => o.ContactsSearchScope = scope);
        SearchScopeChanged?.Invoke(this, EventArgs.Empty);
        // Reruns the search so the visible result matches the new scope; a listing without search
        // text does not depend on the scope.
        if (!string.IsNullOrWhiteSpace(_search)) Search(_search);
    }

    // ---- Suchfelder (an/aus, modulabhängige Reihenfolge) ----

    /// <summary>Maske der gesuchten Kontaktfelder.</summary>
    private int _searchFields;

    /// <inheritdoc cref="IModuleView.SearchFields"/>
    public int SearchFields => _searchFields;

    /// <inheritdoc cref="IModuleView.SetSearchFields"/>
    public void SetSearchFields(int fields)
    {
        // Mask of field flags in ItemSearchFields order; it is passed unchanged to the store's
        // search calls.
        if (fields == _searchFields || _host is null) return;
        _searchFields = fields;
        SearchScopeOptions.Save(_host, o => o.ContactsSearchFields = fields);
        SearchScopeChanged?.Invoke(this, EventArgs.Empty);
        if (!string.IsNullOrWhiteSpace(_search)) Search(_search);
    }

    /// <summary>
    /// Wraps fire-and-forget work: any exception is shown to the user under the title instead of
    /// being lost in an unobserved task.
    /// </summary>
    private async Task SafeAsync(string title, Func<Task> action)
    {
        try { await action(); }
        catch (Exception ex) { Program.ShowError(title, ex); }
    }

    /// <summary>
    /// Full reload that keeps the current selection; folders are only read again when they were
    /// never loaded or are marked stale.
    /// </summary>
    private Task ReloadAllAsync() => SafeAsync(L.T("Kontakte laden"), async () =>
    {
        if (!_loaded || _foldersStale) await ReloadFoldersAsync();
        await ReloadContactsAsync(true);
        _loaded = true;
    });

    /// <summary>
    /// Vom Aktualisierungstimer <see cref="PeriodicRefresh"/> aufgerufen (im UI-Thread): Ordner
    /// und Kontakte aus dem Speicher nachladen.
    /// </summary>
    private async void timerPeriodicRefresh_Tick(object? sender, EventArgs e)
    {
        // Marks both folders and contacts stale, so the next reload reads everything again.
        _foldersStale = true;
        _stale = true;
        // Same debounce as in OnChanges.
        if (Visible && _loaded)
        {
            reloadTimer.Stop();
            reloadTimer.Start();
        }
        // Reapplies the timer settings from the session after each tick.
        await PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, _host!.Session);
    }

    private void reloadTimer_Tick(object? sender, EventArgs e)
    {
        // Stopped on every tick, so it fires once per restart.
        reloadTimer.Stop();
        // A view that was hidden in the meantime reloads later through OnActivated, since the
        // stale flags stay set.
        if (Visible) _ = ReloadAllAsync();
    }

    /// <summary>
    /// Null when AllContactsKey or an id missing from _folders is selected.
    /// </summary>
    private FolderItem? CurrentFolder => _folders.FirstOrDefault(f => f.Id == _selectedFolderId);

    private async Task ReloadFoldersAsync()
    {
        // Cleared before the awaits, so a change that arrives during the load marks the folders
        // stale again instead of being lost.
        _foldersStale = false;
        // Local accounts are sorted after all others, each group by SortOrder; the tree and the
        // move/copy menus follow this order.
        _accounts = (await S.Accounts.GetAllAsync()).OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0)
            .ThenBy(a => a.SortOrder).ToList();
        _folders = await S.Items.GetFoldersAsync(FolderKind.Contacts);
        // The selection falls back to the default folder in three cases: none is set, the selected
        // folder no longer exists, or it exists but is hidden while only selected folders are
        // shown. Example: folder F has IsVisible false and ContactsShowAllFolders is false, so
        // All() is true and the default folder is chosen. With no default folder, all contacts are
        // shown.
        if (_selectedFolderId == null || (_selectedFolderId != AllContactsKey
            && _folders.All(f => f.Id != _selectedFolderId || (!_host!.Options.ContactsShowAllFolders && !f.IsVisible))))
        {
            _selectedFolderId = (await S.Items.GetDefaultFolderAsync(FolderKind.Contacts))?.Id ?? AllContactsKey;
        }
        BuildTree();
    }

    private void BuildTree()
    {
        // Clearing and refilling the tree raises AfterSelect; the flag stops that from changing
        // _selectedFolderId or starting loads.
        _suppressTreeSelect = true;
        try
        {
            // Zugeklappte Ordner mit Unterordnern merken, damit das Neuaufbauen sie nicht wieder öffnet.
            var collapsed = AllNodes(treeFolders.Nodes)
                .Where(n => !n.IsExpanded && n.Nodes.Count > 0)
                .Select(NodeKey)
                .ToHashSet();

            treeFolders.BeginUpdate();
            treeFolders.Nodes.Clear();
            // Root node for all contacts, always first; its tag is the marker string.
            var all = new TreeNode(L.T("Alle Kontakte")) { Tag = AllContactsKey, ImageKey = "all", SelectedImageKey = "all" };
            treeFolders.Nodes.Add(all);
            foreach (var account in _accounts)
            {
                // Without a host, all folders are shown.
                bool showAll = _host?.Options.ContactsShowAllFolders ?? true;
                var mine = _folders.Where(f => f.AccountId == account.Id && (showAll || f.IsVisible)).ToList();
                // An account with no shown contact folder gets no node at all.
                if (mine.Count == 0) continue;
                string icon = account.Kind == AccountKind.Local ? "local" : "account";
                var accNode = new TreeNode(account.DisplayName)
                    { Tag = account, ImageKey = icon, SelectedImageKey = icon, ForeColor = Theme.AccentDark };
                treeFolders.Nodes.Add(accNode);
                AddFolderNodes(accNode.Nodes, mine, null);
                // Only the account node's key is checked. If that node was expanded before, or is
                // new, ExpandAll opens it and every folder beneath it.
                if (!collapsed.Contains(NodeKey(accNode))) accNode.ExpandAll();
            }
            // Falls back to the root node when the selected folder is not in the tree;
            // _selectedFolderId itself is left unchanged here.
            treeFolders.SelectedNode = FindNode(_selectedFolderId) ?? all;
        }
        finally
        {
            // Runs even if building throws, so the tree is not left frozen and the flag does not
            // stay set.
            treeFolders.EndUpdate();
            _suppressTreeSelect = false;
        }
    }

    private void AddFolderNodes(TreeNodeCollection target, List<FolderItem> folders, string? parentId)
    {
        // Ids of the folders passed in; a folder whose parent is not among them is treated as top
        // level.
        var ids = folders.Select(f => f.Id).ToHashSet();
        // At the top level (parentId null) it takes folders with no parent, or with a parent
        // missing from the list, such as one filtered out as hidden. Deeper down it takes the
        // children of parentId. Order: default folder first, then SortOrder, then name ignoring
        // case.
        foreach (var f in folders.Where(f => parentId == null ? (f.ParentId == null || !ids.Contains(f.ParentId)) : f.ParentId == parentId)
                     .OrderBy(f => IsDefaultFolder(f) ? 0 : 1).ThenBy(f => f.SortOrder)
                     .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            var node = new TreeNode(f.Name) { Tag = f, ImageKey = "folder", SelectedImageKey = "folder" };
            target.Add(node);
            // Recurses with the same full list to add the children below this node.
            AddFolderNodes(node.Nodes, folders, f.Id);
        }
    }

    /// <summary>Schlüssel zum Wiederfinden eines Knotens beim Neuaufbauen des Ordnerbaums.</summary>
    private static string NodeKey(TreeNode n) => n.Tag switch
    {
        MailAccount a => "a:" + a.Id,
        FolderItem f => "f:" + f.Id,
        _ => "x"
    };

    /// <summary>
    /// Depth-first, pre-order walk over every node, nested ones included.
    /// </summary>
    private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
    {
        foreach (TreeNode n in nodes)
        {
            yield return n;
            foreach (var c in AllNodes(n.Nodes)) yield return c;
        }
    }

    private TreeNode? FindNode(string? folderId)
    {
        if (folderId == null) return null;
        // Matches folder nodes by id and the root node by its string tag, so AllContactsKey finds
        // the root; account nodes never match.
        return AllNodes(treeFolders.Nodes).FirstOrDefault(n =>
            (n.Tag as FolderItem)?.Id == folderId || (n.Tag as string) == folderId);
    }

    /// <summary>
    /// Decides which folder is protected from rename and delete and which one sorts first.
    /// </summary>
    private bool IsDefaultFolder(FolderItem f)
    {
        // A folder whose remote id is "default" always counts as the default.
        if (f.RemoteId == "default") return true;
        // Otherwise only a top-level folder can be the default. It must be the first top-level
        // folder of its account by SortOrder, with local folders (null RemoteId) ahead of remote
        // ones at equal SortOrder, and the account must have no folder with remote id "default".
        // Example: remote A and local B both with SortOrder 0 and no "default" folder, so B is the
        // default.
        if (f.ParentId == null)
        {
            var first = _folders.Where(x => x.AccountId == f.AccountId && x.ParentId == null)
                .OrderBy(x => x.SortOrder).ThenBy(x => x.RemoteId != null ? 1 : 0).FirstOrDefault();
            return first?.Id == f.Id && _folders.All(x => x.AccountId != f.AccountId || x.RemoteId != "default");
        }
        return false;
    }

    /// <summary>
    /// True after the first complete load; until then OnActivated and Search also load the folders.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Raised by each contact load; a load whose number is no longer current discards its result.
    /// </summary>
    private int _loadVersion;

    private async Task ReloadContactsAsync(bool keepSelection)
    {
        // Example: a search keystroke starts load 5 and the next starts load 6. When load 5
        // finishes after load 6 began, the check below drops its result, so the older query cannot
        // overwrite the newer one.
        int version = ++_loadVersion;
        // Ids are taken before any await, from the selection as it is now.
        var keepIds = keepSelection ? SelectedContacts().Select(c => c.Id).ToHashSet() : new HashSet<string>();
        var categories = await S.Items.GetCategoriesAsync();
        string? query = string.IsNullOrWhiteSpace(_search) ? null : _search.Trim();
        List<ContactItem> list;
        // All folders are read when the root is selected, or when a search runs with scope "all
        // contacts" while a folder is selected.
        if (_selectedFolderId == AllContactsKey || (query != null && _searchScope == ItemSearchScope.All))
        {
            if (query != null)
            {
                // Suche über alle Kontakte
                list = await S.Items.SearchContactsAsync(query, 5000, _searchFields);
            }
            else
            {
                list = new List<ContactItem>();
                // Without a search, each folder in _folders is read in turn. That list holds every
                // contact folder, so hidden folders are included here too.
                foreach (var folder in _folders) list.AddRange(await S.Items.GetContactsAsync(folder.Id));
            }
        }
        else if (_selectedFolderId != null)
        {
            // Ordner: Suche im Ordner (oder die gesamte Auflistung ohne Suchbegriff)
            list = await S.Items.GetContactsAsync(_selectedFolderId, query, _searchFields);
        }
        else list = new List<ContactItem>();
        if (version != _loadVersion) return;     // überholt – inzwischen wurde etwas neu geladen

        // State is only touched after the version check, so a superseded load changes nothing.
        _stale = false;
        _categories = categories;
        _categoryColors.Clear();
        // Refilled in place, so the views that share the dictionary see the new colours.
        foreach (var c in categories) _categoryColors[c.Name] = Theme.FromArgbInt(c.Color);

        _contacts = SortContacts(list);
        Populate(keepIds);
    }

    private List<ContactItem> SortContacts(IEnumerable<ContactItem> list)
    {
        // Comparison is culture-aware and ignores case.
        var cmp = StringComparer.Create(CultureInfo.CurrentCulture, true);
        // Cards always sort by FileAs ascending; list mode uses the clicked column. Groups sort by
        // an empty e-mail, so in ascending e-mail order they come first.
        Func<ContactItem, string?> key = (_cardsMode ? 0 : _sortColumn) switch
        {
            1 => c => c.Company,
            2 => c => c.IsGroup ? string.Empty : c.PrimaryEmail,
            3 => c => c.BusinessPhone,
            4 => c => c.MobilePhone,
            5 => c => string.Join(", ", c.Categories),
            _ => c => c.FileAs
        };
        // Example: list mode, column 3, descending gives business phone descending, with ties
        // ordered by FileAs ascending.
        var query = _cardsMode || !_sortDescending ? list.OrderBy(key, cmp) : list.OrderByDescending(key, cmp);
        // FileAs as the secondary key gives contacts with equal keys a fixed order.
        return query.ThenBy(c => c.FileAs, cmp).ToList();
    }

    private void Populate(HashSet<string> selectIds)
    {
        // The rebuild's selection changes must not restart selectionTimer;
        // UpdateSelectionDependent runs once at the end instead.
        _suppressListSelection = true;
        try
        {
            if (_cardsMode)
            {
                // The inactive view is emptied, so only one view holds items at a time.
                listContacts.Items.Clear();
                cardView.SetItems(_contacts);
                // Positions in _contacts of the contacts to reselect; the first one becomes the
                // focused card, or -1 when none are kept.
                var indices = _contacts.Select((c, i) => (c, i)).Where(x => selectIds.Contains(x.c.Id))
                    .Select(x => x.i).ToList();
                cardView.SetSelection(indices, indices.Count > 0 ? indices[0] : -1, false);
            }
            else
            {
                cardView.SetItems(Array.Empty<ContactItem>());
                listContacts.BeginUpdate();
                listContacts.Items.Clear();
                // Item order equals _contacts order, so a list index is also an index into
                // _contacts, which SelectIndex relies on.
                listContacts.Items.AddRange(_contacts.Select(ToListItem).ToArray());
                ListViewItem? focused = null;
                foreach (ListViewItem item in listContacts.Items)
                    if (selectIds.Contains(((ContactItem)item.Tag!).Id))
                    {
                        item.Selected = true;
                        // The first reselected item gets the focus and is scrolled into view.
                        focused ??= item;
                    }
                if (focused != null)
                {
                    focused.Focused = true;
                    focused.EnsureVisible();
                }
                // Headers are rewritten before EndUpdate, so the arrow matches the new order.
                UpdateSortGlyph();
                listContacts.EndUpdate();
            }
        }
        finally
        {
            // Reset in finally, so a failed rebuild does not leave selection events suppressed.
            _suppressListSelection = false;
        }

        // Letters that have at least one contact, for the alphabet bar.
        alphaBar.AvailableLetters = _contacts.Select(ContactVisuals.LetterOf).Distinct().ToList();
        // The title is "all contacts", the folder name, or a generic title when the folder is
        // unknown; during a search the trimmed query is appended.
        string folderName = _selectedFolderId == AllContactsKey ? L.T("Alle Kontakte") : (CurrentFolder?.Name ?? L.T("Kontakte"));
        lblFolderTitle.Text = string.IsNullOrWhiteSpace(_search) ? folderName : L.T("{0} – Suche: „{1}“", folderName, _search.Trim());
        cardView.EmptyText = string.IsNullOrWhiteSpace(_search) ? L.T("Dieser Ordner enthält keine Kontakte.") : L.T("Keine passenden Kontakte gefunden.");

        // Detail pane, command states and status follow the new content at once.
        UpdateSelectionDependent();
    }

    private ListViewItem ToListItem(ContactItem c)
    {
        // Values follow the order of the designer's columns; a group shows its member count
        // instead of an e-mail address.
        var item = new ListViewItem(new[]
        {
            c.FileAs, c.Company,
            c.IsGroup ? $"(Gruppe, {c.Members.Count} Mitglieder)" : c.PrimaryEmail,
            c.BusinessPhone, c.MobilePhone, string.Join(", ", c.Categories)
        }) { Tag = c, ImageKey = c.IsGroup ? "group" : "contact" };
        if (c.IsGroup) item.ForeColor = Theme.AccentDark;
        return item;
    }

    private void UpdateSortGlyph()
    {
        // These repeat the designer's header texts because each header is rewritten; only the sort
        // column gets the arrow.
        string[] titles = { "Name", L.T("Firma"), "E-Mail", L.T("Telefon geschäftlich"), L.T("Mobiltelefon"), L.T("Kategorien") };
        for (int i = 0; i < listContacts.Columns.Count && i < titles.Length; i++)
            listContacts.Columns[i].Text = i == _sortColumn ? titles[i] + (_sortDescending ? "  ▼" : "  ▲") : titles[i];
    }

    private async Task ShowItemAsync(string itemId)
    {
        if (_host is null) return;
        try
        {
            // An unknown id does nothing.
            var contact = await S.Store.GetAsync<ContactItem>(Collections.Contacts, itemId);
            if (contact == null) return;
            // The folder list must be current so the contact's folder can be found in the tree.
            if (!_loaded || _foldersStale) await ReloadFoldersAsync();
            // The search is cleared so it cannot filter the contact out.
            _search = string.Empty;
            // With the root selected, the contact is already in the listing. Otherwise the view
            // switches to the contact's folder with tree events suppressed, so no second load
            // starts.
            if (_selectedFolderId != AllContactsKey && _selectedFolderId != contact.FolderId)
            {
                _selectedFolderId = contact.FolderId;
                _suppressTreeSelect = true;
                treeFolders.SelectedNode = FindNode(contact.FolderId);
                _suppressTreeSelect = false;
            }
            await ReloadContactsAsync(false);
            _loaded = true;
            // FindIndex gives -1 when the contact is not listed, and SelectIndex then does
            // nothing.
            SelectIndex(_contacts.FindIndex(c => c.Id == itemId), false);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kontakt anzeigen"), ex);
        }
    }

    /// <summary>
    /// Reads from whichever view is active; in list mode each item's Tag holds the contact set by
    /// ToListItem.
    /// </summary>
    private List<ContactItem> SelectedContacts()
        => _cardsMode ? cardView.SelectedItems
            : listContacts.SelectedItems.Cast<ListViewItem>().Select(i => (ContactItem)i.Tag!).ToList();

    private void SelectAll()
    {
        // Selects every index of _contacts in the card view.
        if (_cardsMode) cardView.SetSelection(Enumerable.Range(0, _contacts.Count), -1, true);
        else
        {
            listContacts.BeginUpdate();
            foreach (ListViewItem item in listContacts.Items) item.Selected = true;
            listContacts.EndUpdate();
        }
    }

    /// <summary>
    /// Selects one contact by its index in _contacts and focuses the view; with top set, the list
    /// scrolls so the item sits at the top.
    /// </summary>
    private void SelectIndex(int index, bool top)
    {
        // Out-of-range indices are ignored, including -1 from a failed lookup.
        if (index < 0 || index >= _contacts.Count) return;
        if (_cardsMode)
        {
            cardView.SetSelection(new[] { index }, index, true);
            cardView.Focus();
        }
        else
        {
            listContacts.SelectedItems.Clear();
            var item = listContacts.Items[index];
            item.Selected = true;
            item.Focused = true;
            if (top)
            {
                // Scrolling to the last item first and then setting TopItem puts the item at the
                // top of the visible area.
                listContacts.EnsureVisible(listContacts.Items.Count - 1);
                listContacts.TopItem = item;
            }
            item.EnsureVisible();
            listContacts.Focus();
        }
    }

    private void listContacts_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Ignored while Populate rebuilds the list.
        if (_suppressListSelection) return;
        // Restarting selectionTimer (40 ms) merges a run of selection events, such as a range
        // selection, into one update.
        selectionTimer.Stop();
        selectionTimer.Start();
    }

    private void cardView_SelectionChanged(object? sender, EventArgs e)
    {
        selectionTimer.Stop();
        selectionTimer.Start();
    }

    private void selectionTimer_Tick(object? sender, EventArgs e)
    {
        selectionTimer.Stop();
        UpdateSelectionDependent();
    }

    private void UpdateSelectionDependent()
    {
        var selected = SelectedContacts();
        // With zero or one contact selected the empty text reads "no contact selected"; with
        // exactly one, the contact is shown instead.
        detailView.EmptyText = selected.Count > 1 ? L.T("{0} Kontakte ausgewählt", selected.Count) : L.T("Kein Kontakt ausgewählt");
        detailView.Contact = selected.Count == 1 ? selected[0] : null;
        UpdateCommandState();
        UpdateStatus();
    }

    private void UpdateCommandState()
    {
        var selected = SelectedContacts();
        bool any = selected.Count > 0;
        // Commands that act on the selection need at least one contact.
        btnOpen.Enabled = btnDelete.Enabled = btnSendMail.Enabled = btnMeeting.Enabled
            = btnMove.Enabled = btnCopy.Enabled = btnCategorize.Enabled = any;
        // Export also works without a selection, and then uses every displayed contact.
        btnExport.Enabled = _contacts.Count > 0;
        // The QR code needs exactly one contact that is not a group.
        btnQrCode.Enabled = selected.Count == 1 && !selected[0].IsGroup;
    }

    private void UpdateStatus()
    {
        // Only the visible module writes to the shared status bar.
        if (_host is null || !Visible) return;
        int count = _contacts.Count;
        // Example: 12 contacts with 3 selected gives a text like "12 contacts · 3 selected"; a
        // single selection adds nothing.
        string text = count == 1 ? L.T("1 Kontakt") : L.T("{0} Kontakte", count);
        int sel = SelectedContacts().Count;
        if (sel > 1) text += L.T(" · {0} ausgewählt", sel);
        _host.SetStatus(text);
    }

    private void listContacts_ItemActivate(object? sender, EventArgs e) => btnOpen_Click(sender, e);
    private void cardView_ItemActivate(object? sender, EventArgs e) => btnOpen_Click(sender, e);

    private void listContacts_ColumnClick(object? sender, ColumnClickEventArgs e)
    {
        // Clicking the current sort column flips the direction; a new column starts ascending.
        if (e.Column == _sortColumn) _sortDescending = !_sortDescending;
        else { _sortColumn = e.Column; _sortDescending = false; }
        var keep = SelectedContacts().Select(c => c.Id).ToHashSet();
        // Re-sorts the loaded list without reading the store again.
        _contacts = SortContacts(_contacts);
        Populate(keep);
    }

    private void alphaBar_LetterClicked(object? sender, LetterClickedEventArgs e)
    {
        if (_contacts.Count == 0) return;
        // Jump order; '#' is the last entry.
        const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ#";
        // A letter not in the string gives -1, so the loop does not run and the last contact is
        // selected.
        int start = letters.IndexOf(e.Letter);
        // When no contact starts with the clicked letter, the next letter that has contacts is
        // used. Example: click C with no C contacts but some under D, and the first D contact is
        // selected.
        for (int i = start; i >= 0 && i < letters.Length; i++)
        {
            int index = _contacts.FindIndex(c => ContactVisuals.LetterOf(c) == letters[i]);
            if (index >= 0)
            {
                SelectIndex(index, true);
                return;
            }
        }
        // No contact at or after the letter, so the last contact is selected.
        SelectIndex(_contacts.Count - 1, true);
    }

    private void btnViewCards_Click(object? sender, EventArgs e) => SetViewMode(true);
    private void btnViewList_Click(object? sender, EventArgs e) => SetViewMode(false);

    private void SetViewMode(bool cards)
    {
        // Clicking the mode that is already active does nothing.
        if (_cardsMode == cards) return;
        // The selection is read from the old view before the switch.
        var keep = SelectedContacts().Select(c => c.Id).ToHashSet();
        _cardsMode = cards;
        ApplyViewMode();
        // Sorted again because card mode ignores the list's sort column.
        _contacts = SortContacts(_contacts);
        Populate(keep);
    }

    private void ApplyViewMode()
    {
        btnViewCards.Checked = _cardsMode;
        btnViewList.Checked = !_cardsMode;
        cardView.Visible = _cardsMode;
        listContacts.Visible = !_cardsMode;
    }

    // ---- Ordnerbaum ----

    private void treeFolders_AfterSelect(object? sender, TreeViewEventArgs e)
    {
        if (_suppressTreeSelect || e.Node == null) return;
        // Account nodes are not targets. Selecting one moves the selection to its first folder,
        // which raises AfterSelect again and loads that folder.
        if (e.Node.Tag is MailAccount)
        {
            if (e.Node.Nodes.Count > 0) treeFolders.SelectedNode = e.Node.Nodes[0];
            return;
        }
        // The root node, which has a string tag, maps to AllContactsKey.
        string folderId = e.Node.Tag is FolderItem f ? f.Id : AllContactsKey;
        // Selecting the same folder again does not reload.
        if (folderId == _selectedFolderId) return;
        _selectedFolderId = folderId;
        _ = SafeAsync(L.T("Kontakte laden"), () => ReloadContactsAsync(false));
    }

    private void treeFolders_NodeMouseClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        // Right-click selects the node first, so the context menu and its commands act on the node
        // under the mouse.
        if (e.Button == MouseButtons.Right && e.Node != null) treeFolders.SelectedNode = e.Node;
    }

    private void ctxFolders_Opening(object? sender, System.ComponentModel.CancelEventArgs e) => UpdateFolderCommands();

    private void btnFolder_DropDownOpening(object? sender, EventArgs e) => UpdateFolderCommands();

    private void UpdateFolderCommands()
    {
        var f = CurrentFolder;
        // Rename and delete are disabled for the default folder, and when the root or an account
        // node is selected.
        bool manageable = f != null && !IsDefaultFolder(f);
        mnuRenameFolder.Enabled = mnuCtxRenameFolder.Enabled = manageable;
        mnuDeleteFolder.Enabled = mnuCtxDeleteFolder.Enabled = manageable;
        mnuCtxFolderSelected.Enabled = f != null;
        // The check mark shows whether the folder is among the "selected folders".
        mnuCtxFolderSelected.Checked = f?.IsVisible ?? false;
    }

    private async void mnuCtxFolderSelected_Click(object? sender, EventArgs e)
    {
        var folder = CurrentFolder;
        if (folder == null || _host == null) return;
        try
        {
            // The flag is flipped and saved, then the tree is rebuilt, since in "selected folders"
            // mode the folder may disappear. ReloadFoldersAsync then switches to the default
            // folder if the current one is now hidden.
            folder.IsVisible = !folder.IsVisible;
            await S.Items.SaveFolderAsync(folder);
            await ReloadFoldersAsync();
            await ReloadContactsAsync(true);
        }
        catch (Exception ex) { Program.ShowError(L.T("Ordner ein-/ausblenden"), ex); }
    }

    private async void cboContactScope_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Ignores changes made during Initialize and any change before the host is set.
        if (_suppressTreeSelect || _host == null) return;
        bool all = cboContactScope.SelectedIndex == 1;
        // Nothing to do when the saved option already matches.
        if (_host.Options.ContactsShowAllFolders == all) return;
        // Saved first, because ReloadFoldersAsync and BuildTree read ContactsShowAllFolders from
        // the options.
        SearchScopeOptions.Save(_host, o => o.ContactsShowAllFolders = all);
        await SafeAsync(L.T("Kontakte laden"), async () =>
        {
            await ReloadFoldersAsync();
            await ReloadContactsAsync(true);
        });
    }

    /// <summary>Das Konto, in dem ein neuer Kontaktordner angelegt wird: das des gerade gewählten Ordners bzw. Kontos, sonst das persönliche Konto.</summary>
    private async Task<MailAccount?> AccountForNewFolderAsync()
    {
        // Account of the selected folder, otherwise of the selected account node.
        string? accountId = CurrentFolder?.AccountId ?? (treeFolders.SelectedNode?.Tag as MailAccount)?.Id;
        var account = _accounts.FirstOrDefault(a => a.Id == accountId);
        // Only accounts of these kinds are used directly; any other kind, or no account, falls
        // back to the local account.
        if (account is { Kind: AccountKind.Imap or AccountKind.Pop3 or AccountKind.Local }) return account;
        return await S.Accounts.GetLocalAccountAsync();
    }

    private async void mnuNewFolder_Click(object? sender, EventArgs e)
    {
        if (_host == null) return;
        try
        {
            var account = await AccountForNewFolderAsync();
            var name = TextInputDialog.Ask(FindForm(), L.T("Neuer Kontaktordner"),
                L.T("Name des neuen Kontaktordners in „{0}“:", account.DisplayName), "")?.Trim();
            // Cancel or a blank name ends without creating anything.
            if (string.IsNullOrEmpty(name)) return;

            var folder = await S.Mail.CreateFolderAsync(account, null, name, FolderKind.Contacts);
            // The new folder becomes the selection, and ReloadAllAsync rebuilds the tree with it
            // selected.
            _selectedFolderId = folder.Id;
            _foldersStale = true;
            await ReloadAllAsync();
        }
        catch (Exception ex) { Program.ShowError(L.T("Ordner anlegen"), ex); }
    }

    private async void mnuRenameFolder_Click(object? sender, EventArgs e)
    {
        var folder = CurrentFolder;
        if (_host == null || folder == null) return;
        // The same check as in UpdateFolderCommands, repeated because the keyboard path in
        // HandleKey bypasses the menu state.
        if (IsDefaultFolder(folder))
        {
            MessageBox.Show(FindForm(), L.T("Der Standard-Kontaktordner kann nicht umbenannt werden."), L.T("Ordner umbenennen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        try
        {
            var newName = TextInputDialog.Ask(FindForm(), L.T("Ordner umbenennen"), L.T("Neuer Name des Ordners:"), folder.Name)?.Trim();
            // An unchanged name is not sent.
            if (string.IsNullOrEmpty(newName) || newName == folder.Name) return;
            await S.Mail.RenameFolderAsync(folder, newName);
            _foldersStale = true;
            await ReloadAllAsync();
        }
        catch (Exception ex) { Program.ShowError(L.T("Ordner umbenennen"), ex); }
    }

    private async void mnuDeleteFolder_Click(object? sender, EventArgs e)
    {
        var folder = CurrentFolder;
        if (_host == null || folder == null) return;
        if (IsDefaultFolder(folder))
        {
            MessageBox.Show(FindForm(), L.T("Der Standard-Kontaktordner kann nicht gelöscht werden."), L.T("Ordner löschen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // "No" is the default button.
        var answer = MessageBox.Show(FindForm(), L.T("Den Ordner „{0}“ und alle darin enthaltenen Kontakte löschen?", folder.Name),
            L.T("Ordner löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        if (answer != DialogResult.Yes) return;
        try
        {
            await S.Mail.DeleteFolderAsync(folder);
            // Null makes ReloadFoldersAsync select the default folder.
            _selectedFolderId = null;
            _foldersStale = true;
            await ReloadAllAsync();
            // Tells the compose service to refresh its address book, which may still list the
            // deleted contacts.
            _host.Compose.InvalidateAddressBook();
        }
        catch (Exception ex) { Program.ShowError(L.T("Ordner löschen"), ex); }
    }

    // ---- Drag & Drop: Kontakte auf einen Kontaktordner ziehen ----

    private void listContacts_ItemDrag(object? sender, ItemDragEventArgs e) => StartDrag(listContacts);
    private void cardView_ItemDrag(object? sender, EventArgs e) => StartDrag(cardView);

    private void StartDrag(Control source)
    {
        // The whole selection is dragged, not just the item under the mouse.
        var ids = SelectedContacts().Select(c => c.Id).ToArray();
        if (ids.Length == 0) return;
        var data = new DataObject();
        data.SetData(DragFormat, string.Join("\n", ids));
        // Both effects are offered; DragOver picks one.
        source.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
    }

    private FolderItem? DropTarget(DragEventArgs e)
    {
        // Drag coordinates are in screen space and are converted to tree client coordinates.
        var node = treeFolders.GetNodeAt(treeFolders.PointToClient(new Point(e.X, e.Y)));
        // Only folder nodes are targets; root and account nodes give null.
        return node?.Tag as FolderItem;
    }

    private void treeFolders_DragOver(object? sender, DragEventArgs e)
    {
        // Requires the private data format and a folder under the pointer.
        bool ok = (e.Data?.GetDataPresent(DragFormat) ?? false) && DropTarget(e) != null;
        if (!ok) { e.Effect = DragDropEffects.None; return; }
        // KeyState bit 8 is the Ctrl key: with Ctrl held the drop copies, otherwise it moves.
        e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
    }

    private async void treeFolders_DragDrop(object? sender, DragEventArgs e)
    {
        var target = DropTarget(e);
        if (target == null || e.Data?.GetData(DragFormat) is not string ids) return;
        var moving = ids.Split('\n').ToHashSet();
        // Ids are matched against the displayed contacts; an id missing from _contacts is ignored.
        var contacts = _contacts.Where(c => moving.Contains(c.Id)).ToList();
        // The copy flag follows the effect last set in DragOver.
        await MoveOrCopyAsync(contacts, target, copy: e.Effect == DragDropEffects.Copy);
    }

    // ---- Anlegen und Bearbeiten ----

    /// <summary>Der Ordner für neue sowie für nach der Bearbeitung gesicherte Kontakte: der gewählte, sonst der Standardordner.</summary>
    private async Task<FolderItem?> TargetFolderAsync()
    {
        // Falls back to the default contact folder when the root or an account is selected.
        var folder = CurrentFolder ?? await S.Items.GetDefaultFolderAsync(FolderKind.Contacts, true);
        // The user is told when there is no contact folder; callers then stop.
        if (folder == null) MessageBox.Show(FindForm(), L.T("Es ist kein Kontaktordner vorhanden."), L.T("Kontakte"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        return folder;
    }

    private async void btnNewContact_Click(object? sender, EventArgs e)
    {
        if (_host == null) return;
        try
        {
            var folder = await TargetFolderAsync();
            if (folder == null) return;
            ContactForm.ShowNew(_host, folder);
        }
        catch (Exception ex) { Program.ShowError(L.T("Neuer Kontakt"), ex); }
    }

    private async void btnNewGroup_Click(object? sender, EventArgs e)
    {
        if (_host == null) return;
        try
        {
            var folder = await TargetFolderAsync();
            if (folder == null) return;
            ContactGroupForm.ShowNew(_host, folder, null);
        }
        catch (Exception ex) { Program.ShowError(L.T("Neue Kontaktgruppe"), ex); }
    }

    private void btnOpen_Click(object? sender, EventArgs e)
    {
        if (_host == null) return;
        var selected = SelectedContacts();
        // More than 10 contacts need a confirmation first, since each opens its own window.
        if (selected.Count > 10 && MessageBox.Show(FindForm(), L.T("{0} Kontakte öffnen?", selected.Count),
                L.T("Öffnen"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        foreach (var contact in selected)
        {
            // Groups and contacts open in different editors.
            if (contact.IsGroup) ContactGroupForm.ShowExisting(_host, contact);
            else ContactForm.ShowExisting(_host, contact);
        }
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        if (_host == null) return;
        var selected = SelectedContacts();
        if (selected.Count == 0) return;
        string question = selected.Count == 1 ? L.T("„{0}“ löschen?", selected[0].FileAs) : L.T("{0} Kontakte löschen?", selected.Count);
        if (MessageBox.Show(FindForm(), question, L.T("Löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try
        {
            // Contacts are deleted one at a time. If one fails, those already deleted stay deleted
            // and the error is shown.
            UseWaitCursor = true;
            foreach (var contact in selected)
            {
                await S.Items.DeleteContactAsync(contact);
            }
            _host.Compose.InvalidateAddressBook();
            // The selection is not kept, since the selected contacts are gone.
            _stale = true;
            await ReloadContactsAsync(false);
        }
        catch (Exception ex) { Program.ShowError(L.T("Kontakte löschen"), ex); }
        finally { UseWaitCursor = false; }
    }

    private async void btnSendMail_Click(object? sender, EventArgs e) => await SendMailAsync(null);
    /// <summary>
    /// A meeting request uses the same path with a fixed subject.
    /// </summary>
    private async void btnMeeting_Click(object? sender, EventArgs e) => await SendMailAsync(L.T("Besprechung"));

    private async Task SendMailAsync(string? subject)
    {
        if (_host == null) return;
        // Addresses of the selected contacts; contacts without e-mail add nothing.
        var recipients = ContactVisuals.Recipients(SelectedContacts());
        if (recipients.Count == 0)
        {
            MessageBox.Show(FindForm(), L.T("Die ausgewählten Kontakte haben keine E-Mail-Adresse."), L.T("E-Mail senden"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        try
        {
            await _host.Compose.NewMessageAsync(_host, recipients, subject);
        }
        catch (Exception ex) { Program.ShowError(L.T("E-Mail senden"), ex); }
    }

    private void detailView_LinkClicked(object? sender, ContactLinkEventArgs e)
    {
        if (_host == null) return;
        // An e-mail link starts a new message to that address; every other link kind is opened as
        // a web page.
        if (e.Kind == ContactLinkKind.Email)
            _ = SafeAsync(L.T("E-Mail senden"), () => _host.Compose.NewMessageAsync(_host, new[] { new AddressInfo(e.Name, e.Value) }));
        else OpenWebPage(e.Value);
    }

    internal static void OpenWebPage(string url)
    {
        url = url.Trim();
        if (!url.Contains("://", StringComparison.Ordinal)) url = "https://" + url;
        // Only absolute http or https addresses are opened; anything else returns without a
        // message.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return;
        // UseShellExecute lets the system's default handler for the address open it.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }); }
        catch (Exception ex) { Program.ShowError(L.T("Webseite öffnen"), ex); }
    }

    // ---- Verschieben, Kopieren, Kategorisieren ----

    private void btnMove_DropDownOpening(object? sender, EventArgs e) => BuildFolderMenu(btnMove.DropDownItems, copy: false);
    private void btnCopy_DropDownOpening(object? sender, EventArgs e) => BuildFolderMenu(btnCopy.DropDownItems, copy: true);

    /// <summary>
    /// Rebuilt each time the drop-down opens, so it reflects the current folders and selection.
    /// </summary>
    private void BuildFolderMenu(ToolStripItemCollection items, bool copy)
    {
        items.Clear();
        string? currentFolderId = CurrentFolder?.Id;
        foreach (var account in _accounts)
        {
            var folders = _folders.Where(f => f.AccountId == account.Id)
                .OrderBy(f => IsDefaultFolder(f) ? 0 : 1).ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            if (folders.Count == 0) continue;
            // A separator goes between accounts, each followed by a bold, disabled header with the
            // account name.
            if (items.Count > 0) items.Add(new ToolStripSeparator());
            items.Add(new ToolStripMenuItem(account.DisplayName) { Enabled = false, Font = new Font(Font, FontStyle.Bold) });
            foreach (var folder in folders)
            {
                // Local copy for the click handler to capture.
                var f = folder;
                // Moving into the current folder is disabled; copying into it is allowed.
                var item = new ToolStripMenuItem(folder.Name, AppIcons.Small(AppIcon.Contacts))
                {
                    Enabled = copy || folder.Id != currentFolderId
                };
                // The selection is read when the item is clicked, not when the menu was built.
                item.Click += async (_, _) => await MoveOrCopyAsync(SelectedContacts(), f, copy);
                items.Add(item);
            }
        }
        // Placeholder entry when there are no contact folders.
        if (items.Count == 0) items.Add(new ToolStripMenuItem(L.T("(keine Ordner)")) { Enabled = false });
    }

    private async Task MoveOrCopyAsync(List<ContactItem> contacts, FolderItem target, bool copy)
    {
        if (_host == null || contacts.Count == 0) return;
        try
        {
            UseWaitCursor = true;
            // ContactCommands does the move or copy; this method then refreshes the address book
            // and the status text.
            await ContactCommands.MoveOrCopyAsync(S, contacts, target, copy);
            _host.Compose.InvalidateAddressBook();
            _host.SetStatus(ContactCommands.MoveOrCopyStatus(copy, contacts.Count, target.Name));
            // After a copy the selection is kept; after a move the contacts have left the folder,
            // so nothing is reselected.
            await ReloadContactsAsync(copy);
        }
        catch (Exception ex) { Program.ShowError(copy ? L.T("Kontakte kopieren") : L.T("Kontakte verschieben"), ex); }
        finally { UseWaitCursor = false; }
    }

    private void btnCategorize_DropDownOpening(object? sender, EventArgs e) => BuildCategoryMenu(btnCategorize.DropDownItems);
    private void mnuCtxCategorize_DropDownOpening(object? sender, EventArgs e) => BuildCategoryMenu(mnuCtxCategorize.DropDownItems);

    private void BuildCategoryMenu(ToolStripItemCollection items)
    {
        items.Clear();
        var selected = SelectedContacts();
        foreach (var category in _categories.OrderBy(c => c.SortOrder).ThenBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            string name = category.Name;
            // Checked only when every selected contact has the category, compared ignoring case.
            bool all = selected.Count > 0 && selected.All(c => c.Categories.Contains(name, StringComparer.OrdinalIgnoreCase));
            var item = new ToolStripMenuItem(name, ContactVisuals.CategorySwatch(Theme.FromArgbInt(category.Color))) { Checked = all };
            // A click removes the category from all when it was checked, otherwise adds it.
            // Example: three selected, two with "Work", so it is unchecked; the click adds "Work"
            // to the third and leaves the other two unsaved.
            item.Click += async (_, _) => await SetCategoryAsync(name, !all);
            items.Add(item);
        }
        if (_categories.Count > 0) items.Add(new ToolStripSeparator());
        // Enabled when at least one selected contact has a category.
        var none = new ToolStripMenuItem(L.T("Alle Kategorien entfernen")) { Enabled = selected.Any(c => c.Categories.Count > 0) };
        none.Click += async (_, _) => await SetCategoryAsync(null, false);
        items.Add(none);
        var manage = new ToolStripMenuItem(L.T("Kategorien verwalten …"), AppIcons.Small(AppIcon.Settings));
        manage.Click += (_, _) =>
        {
            if (_host == null) return;
            // The dialog is modal; after it closes, categories and contacts are reloaded, since
            // names or colours may have changed.
            using var dlg = new CategoriesDialog(_host.Session);
            dlg.ShowDialog(FindForm());
            _stale = true;
            _ = ReloadAllAsync();
        };
        items.Add(manage);
    }

    private async Task SetCategoryAsync(string? name, bool add)
    {
        if (_host == null) return;
        try
        {
            foreach (var contact in SelectedContacts())
            {
                // Changes are made on the object returned by ContactVisuals.Clone, and that object
                // is saved.
                var c = ContactVisuals.Clone(contact);
                // A null name removes all categories. Add inserts the name only when it is
                // missing, and remove drops every match ignoring case. Adding a category the
                // contact already has skips the save.
                if (name == null) c.Categories.Clear();
                else if (add && !c.Categories.Contains(name, StringComparer.OrdinalIgnoreCase)) c.Categories.Add(name);
                else if (!add) c.Categories.RemoveAll(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
                else continue;
                await S.Items.SaveContactAsync(c);
            }
            // Reloads keeping the selection, so the same contacts can be categorized again.
            await ReloadContactsAsync(true);
        }
        catch (Exception ex) { Program.ShowError(L.T("Kategorisieren"), ex); }
    }

    private void ctxContacts_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        var selected = SelectedContacts();
        // No menu opens without a selection.
        if (selected.Count == 0) { e.Cancel = true; return; }
        // Send is enabled only when at least one selected contact yields an address.
        mnuCtxSendMail.Enabled = ContactVisuals.Recipients(selected).Count > 0;
        mnuCtxQrCode.Enabled = selected.Count == 1 && !selected[0].IsGroup;
    }

    // ---- Import, Export, QR-Code ----

    private async void mnuImportVCard_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog
        {
            Title = L.T("vCard-Dateien importieren"),
            Filter = L.T("vCard-Dateien (*.vcf;*.vcard)|*.vcf;*.vcard|Alle Dateien (*.*)|*.*"),
            Multiselect = true
        };
        if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
        try
        {
            var list = new List<ContactItem>();
            // Every chosen file is read and the results are merged into one import.
            foreach (var file in dlg.FileNames) list.AddRange(VCardConverter.ImportVCard(VCardConverter.ReadText(file)));
            await ImportAsync(list, "vCard");
        }
        catch (Exception ex) { Program.ShowError("vCard importieren", ex); }
    }

    private async void mnuImportCsv_Click(object? sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog
        {
            Title = L.T("CSV-Datei importieren"),
            Filter = L.T("CSV-Dateien (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*")
        };
        if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
        try
        {
            var list = VCardConverter.ImportCsv(VCardConverter.ReadText(dlg.FileName), out List<string> columns);
            // A file with columns but none recognised gets this specific message; a file with no
            // columns falls through to ImportAsync's "no contacts" message.
            if (list.Count == 0 && columns.Count > 0)
            {
                MessageBox.Show(FindForm(), L.T("In der Datei wurden keine bekannten Spalten gefunden (z. B. „Vorname“, „Nachname“, „E-Mail-Adresse“ bzw. „First Name“, „Last Name“, „E-mail Address“)."), L.T("CSV importieren"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            await ImportAsync(list, "CSV");
        }
        catch (Exception ex) { Program.ShowError(L.T("CSV importieren"), ex); }
    }

    private async Task ImportAsync(List<ContactItem> list, string source)
    {
        if (_host == null) return;
        if (list.Count == 0)
        {
            MessageBox.Show(FindForm(), L.T("Die Datei enthält keine Kontakte."), source + " importieren", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Uses the same target folder rule as a new contact.
        var folder = await TargetFolderAsync();
        if (folder == null) return;
        string question = (list.Count == 1 ? L.T("1 Kontakt in den Ordner „{0}“ importieren?\n\n", folder.Name)
            : L.T("{0} Kontakte in den Ordner „{1}“ importieren?\n\n", list.Count, folder.Name))
            + L.T("Bereits vorhandene Kontakte (gleicher Name und gleiche E-Mail-Adresse) werden übersprungen.");
        if (MessageBox.Show(FindForm(), question, source + " importieren", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
        try
        {
            UseWaitCursor = true;
            // Returns how many contacts were imported and how many were skipped; both counts go
            // into the summary.
            var (imported, skipped) = await ContactCommands.ImportAsync(S, list, folder);
            _host.Compose.InvalidateAddressBook();
            await ReloadContactsAsync(false);
            string summary = (imported == 1 ? L.T("1 Kontakt importiert") : L.T("{0} Kontakte importiert", imported)) + (skipped > 0 ? L.T(", {0} übersprungen", skipped) : string.Empty) + ".";
            _host.SetStatus(summary);
            MessageBox.Show(FindForm(), summary, source + " importieren", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        finally { UseWaitCursor = false; }
    }

    private void btnQrCode_Click(object? sender, EventArgs e)
    {
        var selected = SelectedContacts();
        if (selected.Count == 1) ContactQrDialog.ShowFor(FindForm(), selected[0]);
    }

    private void btnExport_Click(object? sender, EventArgs e)
    {
        var selected = SelectedContacts();
        // With no selection, every displayed contact is exported.
        if (selected.Count == 0) selected = _contacts.ToList();
        if (selected.Count == 0) return;
        // One contact suggests its FileAs, passed through SafeFileName, as the file name; several
        // get a generic name.
        string suggestion = selected.Count == 1 ? ContactCommands.SafeFileName(selected[0].FileAs) : L.T("Kontakte");
        using var dlg = new SaveFileDialog
        {
            Title = selected.Count == 1 ? L.T("Kontakt als vCard speichern") : L.T("{0} Kontakte als vCard speichern", selected.Count),
            Filter = L.T("vCard-Datei (*.vcf)|*.vcf"),
            FileName = suggestion + ".vcf",
            OverwritePrompt = true
        };
        if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
        try
        {
            // Written as UTF-8 without a byte order mark.
            File.WriteAllText(dlg.FileName, VCardConverter.ExportVCard(selected), new UTF8Encoding(false));
            _host?.SetStatus(selected.Count == 1 ? L.T("1 Kontakt exportiert.") : L.T("{0} Kontakte exportiert.", selected.Count));
        }
        catch (Exception ex) { Program.ShowError(L.T("Kontakte exportieren"), ex); }
    }

    // ---- Kopieren (Datei und Text für deren Einfügen in Excel) ----

    private void mnuCtxCopy_Click(object? sender, EventArgs e) => CopySelection();

    private void CopySelection()
    {
        var contacts = SelectedContacts();
        if (contacts.Count == 0) return;
        // Both clipboard formats are set in one call; an exception is shown to the user, not
        // passed on.
        try { ClipboardCommands.Copy(ItemClipboard.ContactFiles(contacts), ItemClipboard.ContactsAsText(contacts)); }
        catch (Exception ex) { Program.ShowError(L.T("Kopieren"), ex); }
    }
}
