/*
 * Drives the notes module. It shows note folders grouped under their accounts, lists the selected
 * folder's notes as tiles or as a sortable list, and runs the note and folder commands. Folder
 * data is loaded first and feeds note loading, and both end in FillViews, which rebuilds both list
 * controls from _notes. The _filling flag silences selection handlers while code changes the
 * controls itself, and _loadVersion keeps an older, slower load from overwriting a newer one.
 * Session and Owner throw until AttachAsync has run, so most entry points return early while
 * _session is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class NotesView : UserControl, IModuleView
{
	/// <summary>
	/// Set by AttachAsync; until then the Session and Owner properties throw and most actions do
	/// nothing.
	/// </summary>
	private ProfileSession? _session;
	private Window? _owner;
	/// <summary>
	/// Bound as FolderList's items: one header entry per account that has note folders, with that
	/// account's folder tree beneath it.
	/// </summary>
	private readonly System.Collections.ObjectModel.ObservableCollection<PimFolderEntry> _folders = new();
	private AppOptions _options = new();
	private List<MailAccount> _accounts = [];
	private List<FolderItem> _noteFolders = [];
	private List<CategoryItem> _categories = [];
	private List<NoteItem> _notes = [];
	/// <summary>
	/// Key of the current folder entry, which for a real folder is its folder id; SelectedFolder
	/// resolves it against _noteFolders.
	/// </summary>
	private string? _selectedKey;
	/// <summary>
	/// Set only while an account header is selected, so that new folders go to that account's top
	/// level and rename and delete stay disabled.
	/// </summary>
	private string? _selectedAccountId;
	private string _search = string.Empty;
	private string _status = string.Empty;
	private bool _listView;
	/// <summary>
	/// True while code itself fills or reselects the lists, so that the resulting SelectionChanged
	/// events do not trigger loads or button updates.
	/// </summary>
	private bool _filling;
	/// <summary>
	/// Incremented by every note load; a load whose number is no longer current drops its result.
	/// </summary>
	private int _loadVersion;
	/// <summary>
	/// Sort column: 0 title, 1 modified time, 2 categories; any other value also sorts by modified
	/// time.
	/// </summary>
	private int _sortColumn = 1;
	private bool _sortDescending = true;

	/// <summary>Suchfeld-Namen der Notiz-Suche (für den Umschalter im Such-Menü).</summary>
	public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Notes);

	/// <summary>
	/// Wires both note lists to the same handlers, so keys, double taps and menus behave the same
	/// in tile view and list view.
	/// </summary>
	public NotesView()
	{
		InitializeComponent();
		UiText.Apply(this);

		FolderList.ItemsSource = _folders;
		FolderList.SelectionChanged += async (_, _) => await FolderSelectedAsync();

		foreach (var list in new[] { NoteTiles, NoteList })
		{
			list.SelectionChanged += (_, _) => { if (!_filling) UpdateButtons(); };
			list.DoubleTapped += (_, _) => OpenSelected();
			list.KeyDown += async (_, e) =>
			{
				// The configurable Select All shortcut is checked first; Copy, Delete and Enter
				// are fixed keys, and Delete and Enter only fire with no modifier held.
				if (ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Notes) == "Notes.SelectAll")
				{
					e.Handled = true;
					list.SelectAll();
				}
				else if (e.Key == Key.C && e.KeyModifiers == PlatformKeys.Command && Selected.Count > 0)
				{
					e.Handled = true;
					await CopySelectedAsync();
				}
				else if (e.KeyModifiers == KeyModifiers.None && e.Key == Key.Delete)
				{
					e.Handled = true;
					await DeleteSelectedAsync();
				}
				else if (e.KeyModifiers == KeyModifiers.None && e.Key == Key.Enter)
				{
					e.Handled = true;
					OpenSelected();
				}
			};
		}
		NewNoteButton.Click += (_, _) => NewItem();
		OpenButton.Click += (_, _) => OpenSelected();
		TileMenuOpen.Click += (_, _) => OpenSelected();
		ListMenuOpen.Click += (_, _) => OpenSelected();
		DeleteButton.Click += async (_, _) => await DeleteSelectedAsync();
		TileMenuCopy.Click += async (_, _) => await CopySelectedAsync();
		ListMenuCopy.Click += async (_, _) => await CopySelectedAsync();
		TileMenuDelete.Click += async (_, _) => await DeleteSelectedAsync();
		ListMenuDelete.Click += async (_, _) => await DeleteSelectedAsync();
		// Cancelling the opening keeps the context menus from appearing over empty space when no
		// note is selected.
		TileMenu.Opening += (_, e) => e.Cancel = Selected.Count == 0;
		ListMenu.Opening += (_, e) => e.Cancel = Selected.Count == 0;
		ColorButton.Click += (_, _) => ColorMenu(ColorButton, null, SetColorAsync);
		CategorizeButton.Click += async (_, _) => await ShowCategoryMenuAsync();
		TilesButton.Click += (_, _) => SetListView(false);
		ListButton.Click += (_, _) => SetListView(true);
		NewFolderButton.Click += async (_, _) => await NewFolderAsync();
		MenuNewFolder.Click += async (_, _) => await NewFolderAsync();
		MenuRenameFolder.Click += async (_, _) => await RenameFolderAsync();
		MenuDeleteFolder.Click += async (_, _) => await DeleteFolderAsync();
		// Rename and delete need a real folder; with an account header selected, SelectedFolder
		// may still hold the previous folder, so _selectedAccountId blocks them.
		FolderMenu.Opening += (_, _) =>
			MenuRenameFolder.IsEnabled = MenuDeleteFolder.IsEnabled = SelectedFolder is not null && _selectedAccountId is null;

		foreach (var header in new[] { HeaderTitle, HeaderModified, HeaderCategories })
			header.PointerPressed += (s, e) =>
			{
				// Each header's Tag holds its column number as text, which SortBy receives; only a
				// left click sorts.
				if (s is TextBlock { Tag: string tag } && e.GetCurrentPoint(null).Properties.IsLeftButtonPressed)
					SortBy(int.Parse(tag));
			};

		TilesButton.Classes.Set("active", true);
		UpdateButtons();
	}

	public string Status => _status;

	private ProfileSession Session => _session ?? throw new InvalidOperationException();

	private Window Owner => _owner ?? throw new InvalidOperationException();

	// ---------------- IModuleView ----------------

	public async Task AttachAsync(ProfileSession session, Window owner)
	{
		_session = session;
		_owner = owner;
		_options = await AppOptions.LoadAsync(session.Store);
		// Reloads the view through ReloadAsync when a change passes the filter, which only admits
		// changes to the notes collection.
		new ModuleRefresher(this, session, c => c.Collection == Collections.Notes.Name, ReloadAsync);
		// The status text is stored even while the view is hidden, and it is pushed to the main
		// window each time the view becomes visible.
		PropertyChanged += (_, e) =>
		{
			if (e.Property == IsVisibleProperty && IsVisible)
				(_owner as MainWindow)?.SetStatus(_status);
		};
		await ReloadAsync();
	}

	/// <summary>
	/// Runs as async void, so the catch below is the only place its errors are handled. Options are
	/// read again on each search so that a changed search scope or field set applies.
	/// </summary>
	public async void Search(string text)
	{
		// A null or blank text yields an empty string, which LoadNotesAsync treats as no search.
		_search = text?.Trim() ?? string.Empty;
		if (_session is null)
			return;
		try
		{
			_options = await AppOptions.LoadAsync(Session.Store);
			await LoadNotesAsync();
		}
		catch (Exception ex)
		{
			Log.Error("Notizen suchen", ex);
		}
	}

	/// <summary>
	/// Fire-and-forget; NewNoteAsync reports its own errors in a dialog.
	/// </summary>
	public void NewItem() => _ = NewNoteAsync();

	/// <summary>Zeigt das Farbmenü an <paramref name="anchor"/>; <paramref name="current"/> ist das jetzige
	/// Farbfeld (null ohne Markierung), <paramref name="pick"/> wird für die gewählte Farbe aufgerufen.</summary>
	public static void ColorMenu(Control anchor, NoteColor? current, Func<NoteColor, Task> pick)
	{
		var menu = new MenuFlyout();
		foreach (var item in ColorItems(current, pick))
			menu.Items.Add(item);
		menu.ShowAt(anchor);
	}

	/// <summary>Menüeinträge der sechs Notizfarben (Symbol = Feldfarbe, Häkchen am Feld des Objekts).</summary>
	public static List<MenuItem> ColorItems(NoteColor? current, Func<NoteColor, Task> pick)
	{
		// With current null, for example when several notes are selected, the items have no radio
		// marks; otherwise the matching color is checked.
		var items = new List<MenuItem>();
		foreach (var color in new[] { NoteColor.Yellow, NoteColor.Blue, NoteColor.Green, NoteColor.Pink, NoteColor.Purple, NoteColor.White })
		{
			var item = new MenuItem
			{
				Header = NoteRules.Name(color),
				Icon = new Border
				{
					Width = 14,
					Height = 14,
					CornerRadius = new CornerRadius(3),
					Background = Colors2.Brush(NoteRules.Header(color)),
					BorderBrush = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0)),
					BorderThickness = new Thickness(1)
				},
				ToggleType = current is null ? MenuItemToggleType.None : MenuItemToggleType.Radio,
				IsChecked = current == color
			};
			item.Click += async (_, _) =>
			{
				// Errors are logged here because a MenuItem click handler has no caller to pass
				// them to.
				try { await pick(color); } catch (Exception ex) { Log.Error("Notizfarbe", ex); }
			};
			items.Add(item);
		}
		return items;
	}

	// ---------------- Laden ----------------

	private async Task ReloadAsync()
	{
		if (_session is null)
			return;
		await LoadFoldersAsync();
		await LoadNotesAsync();
	}

	/// <summary>
	/// Falls back from the account name to a fixed label for the local account and to the mail
	/// address for any other kind.
	/// </summary>
	private static string AccountName(MailAccount account) => !string.IsNullOrWhiteSpace(account.Name)
		? account.Name
		: account.Kind == AccountKind.Local ? "Persönliche Ordner" : account.EmailAddress;

	private async Task LoadFoldersAsync()
	{
		// Loads accounts, folders, categories and per-folder note counts before the tree is
		// rebuilt. _selectedKey falls back to the default notes folder only if nothing is selected
		// yet.
		_accounts = PimFolders.SortAccounts(await Session.Accounts.GetAllAsync());
		_noteFolders = await Session.Items.GetFoldersAsync(FolderKind.Notes);
		_categories = await Session.Items.GetCategoriesAsync();
		var counts = await Session.Store.CountByAsync(Collections.Notes, "FolderId", StoreQuery.All());
		_selectedKey ??= (await Session.Items.GetDefaultFolderAsync(FolderKind.Notes))?.Id;

		// Clearing and refilling _folders raises FolderList selection events; the flag keeps
		// FolderSelectedAsync from reacting to them.
		_filling = true;
		try
		{
			_folders.Clear();
			foreach (var account in _accounts)
			{
				var folders = _noteFolders.Where(f => f.AccountId == account.Id).ToList();
				if (folders.Count == 0)
					continue;
				// Header keys carry the "a:" prefix so that FolderSelectedAsync can tell them from
				// folder ids and recover the account id.
				var header = new PimFolderEntry("a:" + account.Id, AccountName(account), FluentIcons.Common.Symbol.Person, null, true);
				var byId = new Dictionary<string, PimFolderEntry>();
				// A folder is nested under its parent only if the parent entry was already built
				// in this pass; otherwise it is placed directly under the account header.
				foreach (var (folder, _) in PimFolders.Tree(folders))
				{
					var entry = new PimFolderEntry(folder.Id, folder.Name, FluentIcons.Common.Symbol.Notepad, folder)
						{ Count = Count(counts.GetValueOrDefault(folder.Id)) };
					byId[folder.Id] = entry;
					if (folder.ParentId is not null && byId.TryGetValue(folder.ParentId, out var parent))
						parent.Children.Add(entry);
					else
						header.Children.Add(entry);
				}
				_folders.Add(header);
			}
			var all = _folders.SelectMany(f => f.SelfAndDescendants()).ToList();
			// If the remembered folder no longer exists, for example after a delete, the first
			// non-header entry is chosen; with no folders at all the selection becomes null.
			var current = all.FirstOrDefault(f => !f.IsHeader && f.Key == _selectedKey) ?? all.FirstOrDefault(f => !f.IsHeader);
			_selectedKey = current?.Key;
			_selectedAccountId = null;
			FolderList.SelectedItem = current;
		}
		finally
		{
			_filling = false;
		}
		ListTitle.Text = SelectedFolder?.Name ?? L.T("Notizen");
		UpdateButtons();

		// Zero or negative counts show as blank rather than "0".
		static string Count(long n) => n <= 0 ? string.Empty : n.ToString();
	}

	private async Task FolderSelectedAsync()
	{
		// Ignores events raised while the tree is being refilled and deselection to null.
		if (_filling || FolderList.SelectedItem is not PimFolderEntry entry)
			return;
		if (entry.IsHeader)
		{
			// Choosing an account header only records the account for NewFolderAsync; the note
			// list keeps showing the previous folder.
			_selectedAccountId = entry.Key.StartsWith("a:", StringComparison.Ordinal) ? entry.Key[2..] : null;
			return;
		}
		_selectedAccountId = null;
		// Clicking the folder that is already shown does not reload it.
		if (entry.Key == _selectedKey)
			return;
		_selectedKey = entry.Key;
		ListTitle.Text = entry.Folder?.Name ?? entry.Title;
		try
		{
			await LoadNotesAsync();
		}
		catch (Exception ex)
		{
			Log.Error("Notizen laden", ex);
		}
	}

	private async Task LoadNotesAsync()
	{
		if (_session is null)
			return;
		// Taken before the first await; if another load starts meanwhile, the counter moves on and
		// this result is discarded at the check below.
		var version = ++_loadVersion;
		var search = _search.Length > 0 ? _search : null;
		var notes = new List<NoteItem>();
		// With search scope All, every note folder of every account is queried one after another
		// and the results are merged. Otherwise only the selected folder is queried, or nothing if
		// no folder is selected.
		if (search is not null && _options.NotesSearchScope == ItemSearchScope.All)
		{
			// Auch eingeklappte Unterordner werden durchsucht
			foreach (var folder in _noteFolders)
				notes.AddRange(await Session.Items.GetNotesAsync(folder.Id, search, _options.NotesSearchFields));
		}
		else if (SelectedFolder is { } f)
			notes = await Session.Items.GetNotesAsync(f.Id, search, _options.NotesSearchFields);
		if (version != _loadVersion)
			return;
		_notes = notes;
		FillViews();
	}

	private void FillViews()
	{
		// geöffnete/markierte Notizen merken können (die Auswahl lebt in den Anzeigeelementen)
		var keep = Selected.Select(n => n.Id).ToHashSet();
		var entries = Sort(_notes).Select(n => new NoteEntry(n, _categories)).ToList();
		_filling = true;
		try
		{
			// Both controls share one entry list; only ActiveList gets the restored selection.
			NoteTiles.ItemsSource = entries;
			NoteList.ItemsSource = entries;
			foreach (var entry in entries.Where(e => keep.Contains(e.Note.Id)))
				ActiveList.SelectedItems?.Add(entry);
		}
		finally
		{
			_filling = false;
		}
		EmptyText.Text = _search.Length > 0 ? L.T("Keine Notizen gefunden.") : L.T("Keine Notizen in diesem Ordner.");
		// Only the tile view shows the empty text; list view keeps its column headers visible
		// instead.
		EmptyText.IsVisible = entries.Count == 0 && !_listView;
		_status = _notes.Count == 1 ? L.T("1 Notiz") : L.T("{0} Notizen", _notes.Count);
		if (_search.Length > 0)
			_status += L.T(" (Suche: „{0}“)", _search!);
		if (_owner is MainWindow window && IsVisible)
			window.SetStatus(_status);
		UpdateButtons();
	}

	private IEnumerable<NoteItem> Sort(IEnumerable<NoteItem> notes)
	{
		// Sorting is always ascending first. Categories sort by their joined text, so ["A", "B"]
		// sorts as "A, B".
		IEnumerable<NoteItem> ordered = _sortColumn switch
		{
			0 => notes.OrderBy(n => n.Title, StringComparer.CurrentCultureIgnoreCase),
			2 => notes.OrderBy(n => string.Join(", ", n.Categories), StringComparer.CurrentCultureIgnoreCase),
			_ => notes.OrderBy(n => n.ModifiedUtc)
		};
		var list = ordered.ToList();
		// Descending order reverses the ascending list, which also reverses the order of equal
		// keys.
		if (_sortDescending)
			list.Reverse();
		return list;
	}

	private void SortBy(int column)
	{
		if (_sortColumn == column)
			_sortDescending = !_sortDescending;
		else
		{
			_sortColumn = column;
			// A new column starts ascending, except column 1 (modified), which starts newest
			// first; clicking the same column again flips the direction.
			_sortDescending = column == 1; // Datumsspalten beginnen absteigend
		}
		FillViews();
	}

	// ---------------- Auswahl / Ansicht ----------------

	private ListBox ActiveList => _listView ? NoteList : NoteTiles;

	/// <summary>
	/// Returns a fresh list of the active control's selected notes, or an empty list if it has no
	/// SelectedItems collection.
	/// </summary>
	private List<NoteItem> Selected => ActiveList.SelectedItems?.OfType<NoteEntry>().Select(e => e.Note).ToList() ?? [];

	/// <summary>
	/// Null while _selectedKey names an account header or a folder that is no longer loaded.
	/// </summary>
	private FolderItem? SelectedFolder => _noteFolders.FirstOrDefault(f => f.Id == _selectedKey);

	private void SetListView(bool list)
	{
		if (_listView == list)
			return;
		// Auswahl über den Wechsel hinweg behalten
		var selectedIds = Selected.Select(n => n.Id).ToHashSet();
		_listView = list;
		TilesButton.Classes.Set("active", !list);
		ListButton.Classes.Set("active", list);
		NoteTiles.IsVisible = !list;
		ListPanel.IsVisible = list;
		_filling = true;
		try
		{
			ActiveList.SelectedItems?.Clear();
			// Selection changes here are muted by _filling; UpdateButtons runs once at the end
			// instead.
			foreach (var entry in (ActiveList.ItemsSource as IEnumerable<NoteEntry> ?? Array.Empty<NoteEntry>()).Where(e => selectedIds.Contains(e.Note.Id)))
				ActiveList.SelectedItems?.Add(entry);
		}
		finally
		{
			_filling = false;
		}
		EmptyText.IsVisible = _notes.Count == 0 && !list;
		ActiveList.Focus();
		UpdateButtons();
	}

	private void UpdateButtons()
	{
		bool sel = Selected.Count > 0;
		OpenButton.IsEnabled = sel;
		DeleteButton.IsEnabled = sel;
		ColorButton.IsEnabled = sel;
		CategorizeButton.IsEnabled = sel;
		NewFolderButton.IsEnabled = _session is not null;
	}

	// ---------------- Aktionen ----------------

	private async Task NewNoteAsync()
	{
		if (_session is null)
			return;
		try
		{
			var folder = SelectedFolder ?? await Session.Items.GetDefaultFolderAsync(FolderKind.Notes, true);
			if (folder is null)
			{
				await Dialogs.InfoAsync(Owner, L.T("Neue Notiz"), L.T("Es gibt noch keinen Notizordner."));
				return;
			}
			// New notes go into the selected folder, or the default notes folder, with yellow as
			// the starting color.
			var note = new NoteItem { AccountId = folder.AccountId, FolderId = folder.Id, Color = NoteColor.Yellow };
			NoteWindow.ShowNote(Session, note, true, Owner);
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Neue Notiz"), ex);
		}
	}

	private void OpenSelected()
	{
		if (_session is null)
			return;
		// Opens at most the first ten selected notes, each in its own window.
		foreach (var note in Selected.Take(10))
			NoteWindow.ShowNote(Session, note, false, Owner);
	}

	private async Task DeleteSelectedAsync()
	{
		var notes = Selected;
		if (notes.Count == 0 || _session is null)
			return;
		// A single note is named in the question; for several notes only their count is given.
		var message = notes.Count == 1 ? L.T("Die Notiz „{0}“ löschen?", notes[0].Title) : L.T("Die {0} ausgewählten Notizen löschen?", notes.Count);
		if (!await Dialogs.ConfirmAsync(Owner, L.T("Notizen löschen"), message))
			return;
		try
		{
			foreach (var note in notes)
			{
				// Any open window for the note is closed before the note is deleted from storage.
				// An error stops the loop and leaves the remaining notes in place.
				NoteWindow.CloseDeleted(note.Id);
				await Session.Items.DeleteNoteAsync(note);
			}
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Notizen löschen"), ex);
		}
	}

	private async Task SetColorAsync(NoteColor color)
	{
		try
		{
			foreach (var note in Selected)
			{
				// A note that is open in a window is changed through that window, so that the
				// window and storage stay in step; otherwise the list's copy is changed and saved.
				var open = NoteWindow.Find(note.Id);
				if (open is not null)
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
			await Dialogs.ErrorAsync(Owner, L.T("Farbe ändern"), ex);
		}
	}

	private async Task ShowCategoryMenuAsync()
	{
		var selected = Selected;
		if (selected.Count == 0)
			return;
		// Only categories that every selected note has count as current, compared
		// case-insensitively; for notes with [Work, Home] and [work], current is [Work].
		var current = selected.SelectMany(n => n.Categories).Distinct(StringComparer.OrdinalIgnoreCase)
			.Where(c => selected.All(n => n.Categories.Contains(c, StringComparer.OrdinalIgnoreCase))).ToList();
		var menu = await CategoryMenu.BuildAsync(Session, current, async name =>
		{
			// Choosing a current category removes it from all selected notes; choosing any other
			// adds it. A null name clears all categories.
			bool add = name is not null && !current.Contains(name, StringComparer.OrdinalIgnoreCase);
			try
			{
				foreach (var note in selected)
				{
					var open = NoteWindow.Find(note.Id);
					if (open is not null)
						await open.SetCategoriesAsync(Apply(open.Categories));
					else
					{
						note.Categories = Apply(note.Categories);
						await Session.Items.SaveNoteAsync(note);
					}
				}
			}
			catch (Exception ex)
			{
				await Dialogs.ErrorAsync(Owner, L.T("Kategorisieren"), ex);
			}

			List<string> Apply(List<string> list)
			{
				// Any existing copy of the name is removed, case-insensitively, before it may be
				// added again. With [A, B] and the new name c, the result is [A, B, c]; with
				// current name a, it is [B].
				var updated = name is null ? [] : list.Where(c => !c.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
				if (add)
					updated.Add(name!);
				return updated;
			}
		});
		menu.ShowAt(CategorizeButton);
	}

	private async Task NewFolderAsync()
	{
		if (_session is null)
			return;
		try
		{
			// With an account header selected, the folder is created at that account's top level;
			// otherwise inside the selected or default folder. If no account matches, the local
			// account is used.
			FolderItem? parent = _selectedAccountId is null ? SelectedFolder ?? await Session.Items.GetDefaultFolderAsync(FolderKind.Notes, true) : null;
			var account = _accounts.FirstOrDefault(a => a.Id == (_selectedAccountId ?? parent?.AccountId)) ?? await Session.Accounts.GetLocalAccountAsync();
			// A parent from another account is dropped, so the folder is created at the top level
			// of the chosen account.
			if (parent is not null && parent.AccountId != account.Id)
				parent = null;
			var where = parent is not null ? "„" + parent.Name + "“" : "„" + AccountName(account) + "“";
			var name = await Dialogs.InputAsync(Owner, L.T("Neuer Notizordner"), L.T("Name des neuen Ordners in {0}:", where), "");
			if (string.IsNullOrWhiteSpace(name))
				return;
			var folder = await Session.Mail.CreateFolderAsync(account, parent, name.Trim(), FolderKind.Notes);
			// Selects the new folder, so that the following reload shows it.
			_selectedKey = folder.Id;
			await ReloadAsync();
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Notizordner anlegen"), ex);
		}
	}

	private async Task RenameFolderAsync()
	{
		if (SelectedFolder is not FolderItem folder)
			return;
		try
		{
			var name = await Dialogs.InputAsync(Owner, L.T("Ordner umbenennen"), L.T("Neuer Name des Ordners:"), folder.Name);
			// Blank names and unchanged names, after trimming, do nothing.
			if (string.IsNullOrWhiteSpace(name) || name.Trim() == folder.Name)
				return;
			await Session.Mail.RenameFolderAsync(folder, name.Trim());
			await ReloadAsync();
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Ordner umbenennen"), ex);
		}
	}

	private async Task DeleteFolderAsync()
	{
		if (SelectedFolder is not FolderItem folder)
			return;
		try
		{
			// Each account's default notes folder is protected from deletion; the check runs
			// before the user is asked to confirm.
			var defaultFolder = await Session.Store.GetDefaultFolderAsync(folder.AccountId, FolderKind.Notes);
			if (defaultFolder?.Id == folder.Id)
			{
				await Dialogs.InfoAsync(Owner, L.T("Ordner löschen"), L.T("Der Standard-Notizordner eines Kontos kann nicht gelöscht werden."));
				return;
			}
			if (!await Dialogs.ConfirmAsync(Owner, L.T("Ordner löschen"), L.T("Den Ordner „{0}“ mit allen darin enthaltenen Notizen löschen?", folder.Name)))
				return;
			await Session.Mail.DeleteFolderAsync(folder);
			// Clearing the key lets LoadFoldersAsync fall back to the default folder, or the first
			// one, after the reload.
			_selectedKey = null;
			await ReloadAsync();
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Ordner löschen"), ex);
		}
	}

	private async Task CopySelectedAsync()
	{
		var notes = Selected;
		if (notes.Count == 0)
			return;
		try
		{
			// Puts the notes on the clipboard both as files and as plain text.
			await ClipboardCommands.CopyAsync(TopLevel.GetTopLevel(this), ItemClipboard.NoteFiles(notes), ItemClipboard.NotesAsText(notes));
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(Owner, L.T("Kopieren"), ex);
		}
	}

	// ---------------- Suchoptionen ----------------

	public int SearchFields => _options.NotesSearchFields;

	public void SetSearchFields(int fields)
	{
		// Does nothing before attach or when the fields are unchanged. The new value takes effect
		// in memory at once, while saving runs in the background.
		if (_session is null || fields == _options.NotesSearchFields)
			return;
		_options.NotesSearchFields = fields;
		_ = SaveSearchFieldsAsync(fields);
	}

	private async Task SaveSearchFieldsAsync(int fields)
	{
		try
		{
			await _options.SaveAsync(Session.Store);
		}
		catch (Exception ex)
		{
			Log.Error("Suchfelder speichern", ex);
		}
		// Only an active search depends on the field set, so only then is the list reloaded.
		if (_search.Length > 0)
			await LoadNotesAsync();
	}
}
