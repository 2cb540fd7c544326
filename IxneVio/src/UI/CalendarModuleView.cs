/*
 * Drives the calendar module: it loads accounts, calendar folders and categories into local lists,
 * fills the calendar list on the left, and asks the store for the occurrences of the visible
 * calendars in the range that calendarView shows. Outside changes, option changes and the periodic
 * timer all go through ScheduleReload, which debounces through reloadTimer and then reloads either
 * everything or only the occurrences. After each occurrence load, months that lie outside an
 * account's offline window are fetched from the server in the background and then loaded again. A
 * search swaps calendarView for the lvSearch result list until ExitSearchView swaps back, and the
 * commands act on whichever of the two is visible. Initialize must run first, since many members
 * either return early without the host or dereference it.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Kalender – die Ansicht entspricht dem Aufbau von Outlook: links Datumsnavigator und
/// Liste der eigenen Kalender, rechts eine Tages-, Arbeitswochen-, Wochen- oder
/// Monatsansicht. Serientermine werden vor dem Anzeigen ausgerollt
/// (<see cref="RecurrenceExpander"/>).
/// </summary>
public partial class CalendarModuleView : UserControl, IModuleView
{
	/// <summary>Namen der Suchbereiche.</summary>
	public string[] SearchScopeNames { get; } = [L.T("Aktueller Kalender"), L.T("Alle Kalender")];

	/// <summary>
	/// Namen der Felder, die die Kalendersuche einsetzen kann.
	/// </summary>
	public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Calendar);
	/// <summary>Feste Farbreihenfolge für die Kalender – vergeben sich stabil nach Anzeigename.</summary>
	private static readonly Color[] Palette =
	[
		Color.FromArgb(0, 120, 110), Color.FromArgb(47, 128, 237), Color.FromArgb(142, 92, 200),
		Color.FromArgb(231, 72, 86), Color.FromArgb(247, 137, 74), Color.FromArgb(76, 175, 80),
		Color.FromArgb(0, 150, 190), Color.FromArgb(190, 120, 0),
	];

	/// <summary>
	/// Set once in Initialize; until then most handlers return early, and members that go through S
	/// would dereference null.
	/// </summary>
	MainForm? _host;
	/// <summary>
	/// _stale and _staleFolders record changes that arrived while the control was hidden;
	/// OnActivated turns them into one deferred reload and clears them.
	/// </summary>
	bool _initialized, _stale, _staleFolders;
	/// <summary>
	/// _reloadFolders collects pending full-reload requests for reloadTimer; _populating silences
	/// the list and combo box handlers while code fills them; _syncingMonth makes
	/// monthCalendar_DateSelected ignore events raised while the navigator is being set from code.
	/// </summary>
	bool _reloadFolders, _populating, _syncingMonth;
	/// <summary>
	/// Version counters: each load takes a new number before its awaits and drops its result if
	/// another load of the same kind started meanwhile, so only the newest result reaches the
	/// screen.
	/// </summary>
	int _occurrenceVersion, _folderVersion;
	/// <summary>
	/// Range of the last occurrence load that was applied; calendarView_DateChanged compares
	/// against it to skip reloading when the range did not change.
	/// </summary>
	DateTime _loadedStart, _loadedEnd;
	string _searchText = string.Empty;
	List<FolderItem> _calendars = [];
	Dictionary<string, MailAccount> _accounts = [];
	/// <summary>
	/// Folder id to display color, rebuilt by ReloadAllAsync and read by the list swatches, the
	/// move/copy menus and ResolveColor.
	/// </summary>
	readonly Dictionary<string, Color> _folderColors = [];

	//当前可选择分类
	private Dictionary<string, System.Drawing.Color> _categoryColors = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Category catalog in its stored order; FillCategoryItems uses this order for the menu.
	/// </summary>
	private List<CategoryItem> _categories = [];


	/// <summary>
	/// Zeitbereiche, die bereits vom Server geladen wurden, schlüsselt
	/// nach Kalender und Monat auf und nennt den Zeitpunkt der letzten
	/// Anfrage. ZZaehlt auch Monate, in denen der Server nichts gefunden hat, sodass
	/// leere Monate nicht immer wieder erneut angefragt werden.
	/// </summary>
	private readonly Dictionary<string, DateTime> _fetchedMonths = [];

	/// <summary>
	/// How long a fetched month counts as current before FetchOutsideRangeAsync asks the server for
	/// it again.
	/// </summary>
	static readonly TimeSpan FetchedValid = TimeSpan.FromHours(1);

	/// <summary>
	/// Wait after a failed fetch; it is applied by backdating the stored time so the normal
	/// one-hour check expires after this span.
	/// </summary>
	static readonly TimeSpan FetchRetry = TimeSpan.FromMinutes(2);

	/// <summary>
	/// True while a background fetch runs; blocks a second fetch and adds the loading note to the
	/// status text.
	/// </summary>
	bool _fetching;
	/// <summary>
	/// Shared by the move and copy submenus and kept between openings: when set,
	/// FillCalendarTargets lists every possible target instead of the restricted set.
	/// </summary>
	bool _targetsAll;

	// Ergebnis einer „Auf dem Server suchen“-Anfrage – bleibt sichtbar, nachdem die lokalen
	// Ergebnisse neu in die Liste eingefügt wurden.
	ItemSearchScope _searchScope = ItemSearchScope.All;
	/// <summary>
	/// Field selection handed unchanged to the local and server searches and stored in the options.
	/// </summary>
	int _searchFields;
	bool _serverSearching;
	/// <summary>
	/// SearchKey of the last finished server search; its ids and info text only apply while the
	/// current key equals it.
	/// </summary>
	string? _serverSearchKey;
	List<string> _serverSearchIds = [];
	string _serverSearchInfo = string.Empty;

	public CalendarModuleView()
	{
		InitializeComponent();
		// Runs after InitializeComponent so the controls to be localized already exist.
		Localizer.Apply(this);
	}

	/// <inheritdoc />
	public AppModule Module => AppModule.Calendar;

	/// <summary>
	/// A new accessor is built on every use and reads _host.Session at that moment.
	/// </summary>
	ProfileSessionAccessor S => new(_host!);

	bool IsSearching => _searchText.Length > 0;

	/// <summary>
	/// Status text is only written while this module is the host's active one, so a hidden module
	/// does not overwrite another module's status.
	/// </summary>
	bool IsActive => _host != null && _host.ActiveModule == this;

	/// <inheritdoc />
	/// <param name="host">Mainform.</param>
	public void Initialize(MainForm host)
	{
		_host = host;
		PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, host.Session);
		_searchScope = host.Options.CalendarSearchScope;
		_searchFields = host.Options.CalendarSearchFields;
		Theme.Apply(tsCommands);
		btnNewAppointment.Image = AppIcons.Large(AppIcon.NewItem);
		btnNewMeeting.Image = AppIcons.Large(AppIcon.Meeting);
		btnToday.Image = AppIcons.Large(AppIcon.Today);
		btnBack.Image = AppIcons.Large(AppIcon.ChevronLeft);
		btnForward.Image = AppIcons.Large(AppIcon.ChevronRight);
		btnDay.Image = AppIcons.Large(AppIcon.Day);
		btnWorkWeek.Image = AppIcons.Large(AppIcon.WorkWeek);
		btnWeek.Image = AppIcons.Large(AppIcon.Week);
		btnMonth.Image = AppIcons.Large(AppIcon.Month);
		btnOpen.Image = AppIcons.Large(AppIcon.Edit);
		btnDelete.Image = AppIcons.Large(AppIcon.Delete);
		btnNewCalendar.Image = AppIcons.Large(AppIcon.FolderAdd);
		btnImport.Image = AppIcons.Large(AppIcon.Import);
		ddExport.Image = AppIcons.Large(AppIcon.Export);
		ddCategorize.Image = AppIcons.Large(AppIcon.Category);
		btnProposals.Image = AppIcons.Large(AppIcon.Tentative);
		mnuOpen.Image = AppIcons.Small(AppIcon.Edit);
		mnuDelete.Image = AppIcons.Small(AppIcon.Delete);
		mnuCategorize.Image = AppIcons.Small(AppIcon.Category);
		mnuShowAs.Image = AppIcons.Small(AppIcon.Clock);
		mnuNewAppointmentHere.Image = AppIcons.Small(AppIcon.NewItem);
		mnuNewMeetingHere.Image = AppIcons.Small(AppIcon.Meeting);
		mnuCalImport.Image = AppIcons.Small(AppIcon.Import);
		mnuCalExport.Image = AppIcons.Small(AppIcon.Export);
		mnuCalDelete.Image = AppIcons.Small(AppIcon.Delete);
		mnuCalRename.Image = AppIcons.Small(AppIcon.Edit);
		cmsEvent.Renderer = Theme.Renderer;
		cmsCalendars.Renderer = Theme.Renderer;
		splitMain.Panel1.BackColor = Theme.Pane;
		lvCalendars.BackColor = Theme.Pane;
		lblCalendars.ForeColor = Theme.AccentDark;
		// Adding items and setting SelectedIndex raise SelectedIndexChanged; the flag keeps that
		// handler from saving the option back while it is only being shown.
		_populating = true;
		cboCalendarScope.Items.Add(L.T("Ausgewählte Kalender"));
		cboCalendarScope.Items.Add(L.T("Alle Kalender"));
		// Anything other than an explicit false selects index 1, "all calendars".
		cboCalendarScope.SelectedIndex = host.Options.CalendarShowAllFolders != false ? 1 : 0;
		_populating = false;
		lblRange.ForeColor = Theme.Text;
		// The view asks these callbacks while drawing, so they read the color and name tables that
		// ReloadAllAsync fills.
		calendarView.ColorResolver = ResolveColor;
		calendarView.CalendarNameResolver = ResolveCalendarName;
		calendarView.CopiedFromResolver = ResolveCopiedFrom;
		ApplyOptions();
		host.OptionsChanged += Host_OptionsChanged;
		UpdateViewButtons();
		UpdateHeader();
		SyncMonthCalendar();
		// Set before the first load so DateChanged and change notifications from now on trigger
		// loads; the load itself is started without awaiting.
		_initialized = true;
		ReloadAllAsync();
	}

	public event EventHandler? SearchScopeChanged;

	public int SearchScopeIndex => (int)_searchScope;

	public void SetSearchScopeIndex(int index)
	{
		var scope = (ItemSearchScope)index;
		// Setting the same scope again, or calling before Initialize, does nothing; this avoids
		// saving options and rerunning the search for no change.
		if (scope == _searchScope || _host == null)
		{
			return;
		}
		_searchScope = scope;
		SearchScopeOptions.Save(_host, o => o.CalendarSearchScope = scope);
		SearchScopeChanged?.Invoke(this, EventArgs.Empty);
		// A running search is repeated so the list matches the new scope at once.
		if (IsSearching)
		{
			Search(_searchText);
		}
	}


	public int SearchFields => _searchFields;

	public void SetSearchFields(int fields)
	{
		// Same pattern as SetSearchScopeIndex: no-op on equal value or missing host, otherwise
		// save, notify and rerun any running search.
		if (fields == _searchFields || _host == null)
		{
			return;
		}
		_searchFields = fields;
		SearchScopeOptions.Save(_host, o => o.CalendarSearchFields = fields);
		SearchScopeChanged?.Invoke(this, EventArgs.Empty);
		if (IsSearching)
		{
			Search(_searchText);
		}
	}

	/// <inheritdoc />
	public void OnActivated()
	{
		if (!_initialized)
		{
			return;
		}
		// Changes collected while hidden become a single debounced reload; folder changes force
		// the full reload.
		if (_stale)
		{
			_stale = false;
			ScheduleReload(_staleFolders);
			_staleFolders = false;
		}
		UpdateStatus();
		// Focus goes to whichever of the two views is currently shown, so keyboard commands reach
		// it.
		if (IsSearching)
		{
			lvSearch.Focus();
		}
		else
		{
			calendarView.Focus();
		}
	}

	/// <inheritdoc />
	public void OnChanges(IReadOnlyList<ChangeEntry> changes)
	{
		if (!_initialized)
		{
			return;
		}
		// Event changes only require the occurrences again; folder, category or account changes
		// and any reset require the full reload, because colors, names and the list depend on
		// them.
		bool events = changes.Any(c => c.Collection == Collections.Events.Name);
		bool folders = changes.Any(c => c.Collection == Collections.Folders.Name ||
			c.Collection == Collections.Categories.Name ||
			c.Collection == Collections.Accounts.Name || c.Kind == ChangeKind.Reset);
		if (!events && !folders)
		{
			return;
		}
		// While hidden nothing is loaded; the flags are OR-ed so one folder change among several
		// event changes is not lost.
		if (!Visible)
		{
			_stale = true;
			_staleFolders |= folders;
			return;
		}
		ScheduleReload(folders);
	}

	/// <inheritdoc />
	public bool HandleKey(Keys keyData)
	{
		if (_host == null)
		{
			return false;
		}
		bool inCalendar = calendarView.Focused;
		bool inSearch = lvSearch.Focused;

		// Configured shortcuts are checked first, so they win over the fixed keys below whatever
		// control has focus.
		string? action = ShortcutMap.Current.Find(KeyChords.From(keyData), ShortcutScope.Calendar);
		switch (action)
		{
			case "Calendar.Today":
				GoToToday();
				return true;
			case "Calendar.GoTo":
				ExitSearchView();
				monthCalendar.Focus();
				return true;
			case "Calendar.Day":
				SetMode(CalendarViewMode.Day);
				return true;
			case "Calendar.WorkWeek":
				SetMode(CalendarViewMode.WorkWeek);
				return true;
			case "Calendar.Week":
				SetMode(CalendarViewMode.Week);
				return true;
			case "Calendar.Month":
				SetMode(CalendarViewMode.Month);
				return true;
		}

		// Ctrl+C only counts when the calendar or the result list has focus and something is
		// selected; otherwise the key is left to other handlers.
		if (keyData == (Keys.Control | Keys.C) && (inCalendar || inSearch) && SelectedEvents().Count > 0)
		{
			CopySelection();
			return true;
		}

		switch (keyData)
		{
			// The fixed keys need focus in the matching view; for example Return opens the
			// selection in the calendar through the view itself, but in the result list through
			// OpenSelected.
			case Keys.Delete when inCalendar || inSearch:
				DeleteSelected();
				return true;
			case Keys.Return when inCalendar:
				calendarView.ActivateSelection();
				return true;
			case Keys.Return when inSearch:
				OpenSelected();
				return true;
			case Keys.Left when inCalendar:
			case Keys.Right when inCalendar:
			case Keys.Up when inCalendar:
			case Keys.Down when inCalendar:
				// The view decides itself whether it used an arrow key, and that answer is passed
				// on.
				return calendarView.HandleNavigationKey(keyData);
			case Keys.PageUp when inCalendar:
				calendarView.Navigate(-1);
				return true;
			case Keys.PageDown when inCalendar:
				calendarView.Navigate(1);
				return true;
			case Keys.T when inCalendar:
				GoToToday();
				return true;
			default:
				return false;
		}
	}

	/// <inheritdoc />
	public async void ShowItem(string itemId)
	{
		if (_host == null)
		{
			return;
		}
		try
		{
			// The event is read from the store, so ids of events in calendars that are not loaded
			// yet can still be shown.
			var ev = await S.Store.GetAsync<CalendarEvent>(Collections.Events, itemId);
			if (ev == null)
			{
				return;
			}
			ExitSearchView();

			//Kalender einblenden, damit das Vorkommen angezeigt wird.
			var folder = _calendars.FirstOrDefault(f => f.Id == ev.FolderId);
			// A hidden calendar is switched visible and saved first; otherwise the occurrence
			// would not be loaded and could not be selected.
			if (folder is { IsVisible: false })
			{
				folder.IsVisible = true;
				await S.Items.SaveFolderAsync(folder);
				PopulateCalendarList();
			}

			//Nächstes Vorkommen ab heute, bei vergangenen Serien das erste
			var from = DateTime.UtcNow;
			// Picks the occurrence to jump to: the first one from yesterday up to two years ahead;
			// failing that, the first within a year of the event's start; failing that, one built
			// from the event's own start and end.
			var occurrence = RecurrenceExpander.Expand(ev, from.AddDays(-1), from.AddYears(2)).FirstOrDefault()
				?? RecurrenceExpander.Expand(ev, ev.StartUtc.AddDays(-1), ev.StartUtc.AddYears(1)).FirstOrDefault()
				?? new CalendarOccurrence(ev, ev.StartUtc, ev.EndUtc);
			calendarView.SetView(calendarView.ViewMode, occurrence.LocalStart.Date);
			// Loading is awaited so the occurrences of the new range exist before the matching one
			// is searched.
			await LoadOccurrencesAsync();
			// Prefers the occurrence with the chosen start; otherwise any occurrence of the event
			// in the range, since series expansion can give a different start.
			var target = calendarView.Occurrences.FirstOrDefault(o => o.Event.Id == ev.Id && o.StartUtc == occurrence.StartUtc)
				?? calendarView.Occurrences.FirstOrDefault(o => o.Event.Id == ev.Id);
			if (target != null)
			{
				calendarView.SelectedOccurrence = target;
				calendarView.EnsureVisible(target);
			}
			// Opens the loaded occurrence if found, else the computed one, so the item opens even
			// if it is not in the current range.
			await CalendarActions.OpenAsync(FindForm(), _host, target ?? occurrence, false);
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Termin anzeigen"), ex);
		}
	}

	public async void Search(string text)
	{
		// Whitespace-only text counts as empty and leaves the search view.
		_searchText = (text ?? string.Empty).Trim();
		if (!IsSearching)
		{
			ExitSearchView();
			return;
		}
		try
		{
			await RunSearchAsync();
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Kalender durchsuchen"), ex);
		}
	}

	/// <inheritdoc />
	public void NewItem()
	{
		// The range is taken before Run, so the selection at the moment of the command is used.
		var (start, end, allDay) = NewRange();
		Run(L.T("Neuer Termin"), () => CalendarActions.NewAsync(FindForm(), _host!, SelectedCalendar, start, end, allDay, false));
	}

	void Host_OptionsChanged(object? sender, EventArgs e)
	{
		ApplyOptions();
		// Options can change work days, slot size and visible calendars, so the occurrences are
		// loaded again.
		ScheduleReload();
	}

	void ApplyOptions()
	{
		if (_host == null)
		{
			return;
		}
		var o = _host.Options;
		calendarView.ApplyOptions(o.FirstDayOfWeek, o.WorkDays, o.WorkDayStartHour, o.WorkDayEndHour, o.CalendarSlotMinutes);
		// The Day enum numbers Monday as 0 and Sunday as 6, so adding 6 modulo 7 moves a
		// Sunday-is-zero index onto it: 1 becomes 0 (Monday), 0 becomes 6 (Sunday).
		monthCalendar.FirstDayOfWeek = (Day)(((int)o.FirstDayOfWeek + 6) % 7);
	}

	void ScheduleReload(bool folders = false)
	{
		// OR-ing keeps a pending full reload when a later call asks only for occurrences.
		_reloadFolders |= folders;
		reloadTimer.Stop();
		// Restarting the timer debounces: a burst of calls within 300 ms yields one reload, 300 ms
		// after the last call.
		reloadTimer.Start();
	}

	async void timerPeriodicRefresh_Tick(object sender, EventArgs e)
	{
		// Each tick asks for a full reload, or only marks the module stale while hidden so
		// OnActivated reloads when shown.
		if (_initialized)
		{
			if (Visible)
			{
				ScheduleReload(true);
			}
			else
			{
				_stale = true;
				_staleFolders = true;
			}
		}
		await PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, _host!.Session);
	}

	async void reloadTimer_Tick(object sender, EventArgs e)
	{
		// Stopping first makes the timer one-shot per ScheduleReload.
		reloadTimer.Stop();
		bool folders = _reloadFolders;
		// The flag is read and reset before any await, so a folder request that arrives during the
		// load sets it again for the next tick.
		_reloadFolders = false;
		try
		{
			if (folders)
			{
				await ReloadAllAsync();
			}
			else
			{
				await LoadOccurrencesAsync();
			}

			//Während die Suche geöffnet ist, Liste nachziehen
			if (IsSearching)
			{
				await RunSearchAsync();
			}
		}
		catch (Exception ex)
		{
			Log.Error("Kalender aktualisieren", ex);
		}
	}

	//-------------------------------------------------------------
	// Laden
	//-------------------------------------------------------------

	/// <summary>Liest Kalenderliste und Termine neu ein und baut Liste und Datumsnavigator auf.</summary>
	async Task ReloadAllAsync()
	{
		if (_host == null)
		{
			return;
		}
		// Takes the version before the three awaits; a newer reload started meanwhile makes this
		// one return without touching the lists.
		int version = ++_folderVersion;
		try
		{
			var accounts = await S.Accounts.GetAllAsync();
			var folders = await S.Items.GetFoldersAsync(FolderKind.Calendar);
			var cats = await S.Items.GetCategoriesAsync(); // Liste der Kategorien
			if (version != _folderVersion)
			{
				return;
			}
			_accounts = accounts.ToDictionary(a => a.Id);
			// Sort order: accounts by their sort order, with ids of unknown accounts last through
			// int.MaxValue, then account id, top-level calendars before sub-calendars, the
			// folder's own sort order, and finally the name ignoring case.
			_calendars = [.. folders.OrderBy(f => _accounts.TryGetValue(f.AccountId, out var a) ? a.SortOrder : int.MaxValue)
				.ThenBy(f => f.AccountId).ThenBy(f => f.ParentId == null ? 0 : 1).ThenBy(f => f.SortOrder)
				.ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)];
			_categories = cats;
			// A new dictionary is assigned rather than clearing the old one; categories with color
			// 0 get no entry, so ResolveColor falls through to the calendar color for them.
			_categoryColors = new Dictionary<string, System.Drawing.Color>(StringComparer.OrdinalIgnoreCase);
			foreach (var c in cats.Where(c => c.Color != 0))
				_categoryColors[c.Name] = System.Drawing.Color.FromArgb(c.Color);


			//Farbe: die im jeweiligen Kalender angezuordnete
			_folderColors.Clear();
			for (int i = 0; i < _calendars.Count; i++)
			{
				var f = _calendars[i];
				// A stored color is used with its alpha forced to 255; otherwise the palette
				// cycles by position in the sorted list, so the ninth calendar gets the first
				// palette color again.
				_folderColors[f.Id] = f.Color != 0
					? Color.FromArgb(255, Color.FromArgb(f.Color))
					: Palette[(i % Palette.Length)];
			}
			// The list is built before loading occurrences because it needs the new colors, and
			// the load reads the new _calendars.
			PopulateCalendarList();
			await LoadOccurrencesAsync();
		}
		catch (Exception ex)
		{
			Log.Error("Kalender laden", ex);
		}
	}

	/// <summary>
	/// Lädt die im aktuellen Zeitraum sichtbaren Termine, klappt Serientermine auf
	/// und zeigt sie an. Anschließend werden fehlende Monate im Hintergrund vom
	/// Server nachgeladen.
	/// </summary>
	async Task LoadOccurrencesAsync()
	{
		if (_host == null)
		{
			return;
		}
		// Only the newest call applies its result; an older call still awaiting the store returns
		// after it sees a changed version.
		int version = ++_occurrenceVersion;
		DateTime from = calendarView.RangeStart;
		DateTime to = calendarView.RangeEnd;
		// Only checked calendars are asked for; unchecked ones stay in _calendars but contribute
		// nothing.
		var folderIds = _calendars.Where(f => f.IsVisible).Select(f => f.Id).ToList();
		// The view's range is in local time and the store is queried in UTC.
		var fromUtc = DateTime.SpecifyKind(from, DateTimeKind.Local).ToUniversalTime();
		var toUtc = DateTime.SpecifyKind(to, DateTimeKind.Local).ToUniversalTime();
		var occurrences = await S.Items.GetOccurrencesAsync(folderIds, fromUtc, toUtc);
		if (version != _occurrenceVersion)
		{
			return;
		}
		_loadedStart = from;
		_loadedEnd = to;
		calendarView.SetOccurrences(occurrences);
		UpdateStatus();
		UpdateCommandState();
		// Started without awaiting: the local occurrences are already shown and the server fetch
		// completes afterwards.
		FetchOutsideRangeAsync(from, to);
	}

	/// <summary>
	/// Holt Termine vom Server für die Monate des angezeigten Zeitraums, die außerhalb
	/// des offline abgeglichenen Zeitraums eines Kalenders liegen. Pro Kalender und Monat
	/// wird höchstens einmal pro Stunde angefragt, nach einem Fehler nach kurzer Zeit erneut.
	/// </summary>
	async Task FetchOutsideRangeAsync(DateTime from, DateTime to)
	{
		// One fetch at a time; a call during a running fetch returns, and the reload that follows
		// the fetch starts a new check.
		if (_fetching || _host == null)
		{
			return;
		}
		var now = DateTime.UtcNow;
		var firstMonth = new DateTime(from.Year, from.Month, 1);
		var wanted = new List<(FolderItem Folder, string Key)>();
		foreach (var folder in _calendars.Where(f => f.IsVisible))
		{
			// Calendars whose account is unknown, or which ItemService.CanFetchEvents rejects, are
			// skipped.
			if (!_accounts.TryGetValue(folder.AccountId, out var account) || !ItemService.CanFetchEvents(account, folder))
			{
				continue;
			}
			var (windowFrom, windowTo) = OfflineWindow.CalendarRange(account, now);
			// Walks the months touched by the range, starting at the first of the month of from;
			// for a range 28 April to 2 June that is April, May and June.
			for (var month = firstMonth; month < to; month = month.AddMonths(1))
			{
				//innerhalb des abgeglichenen Zeitraums bereits lokal vorhanden
				if (LocalToUtc(month) >= windowFrom && LocalToUtc(month.AddMonths(1)) <= windowTo)
				{
					continue;
				}
				// Key is folder id plus year and month, for example "id|2024-05", one entry per
				// calendar and month.
				var key = $"{folder.Id}|{month:yyyy-MM}";
				if (_fetchedMonths.TryGetValue(key, out var at) && now - at < FetchedValid)
				{
					continue;
				}
				wanted.Add((folder, key));
			}
		}
		if (wanted.Count == 0)
		{
			return;
		}
		// The flag is set before UpdateStatus so the status line already shows the loading note.
		_fetching = true;
		UpdateStatus();
		// Time that will be stored for every wanted month; on success it stays the start time of
		// this fetch.
		var loaded = now;
		try
		{
			// The end is the first day after the last month touched: to minus one tick keeps an
			// exclusive end of exactly 1 March inside February, giving 1 March rather than 1
			// April.
			var firstNextMonth = new DateTime(to.AddTicks(-1).Year, to.AddTicks(-1).Month, 1).AddMonths(1);
			// One request covers all affected calendars for the whole month span, even if some of
			// them only needed some of the months.
			var result = await S.Items.FetchEventsAsync(
				wanted.Select(w => w.Folder).Distinct(), LocalToUtc(firstMonth), LocalToUtc(firstNextMonth));
			if (result.Error.Length > 0)
			{
				Log.Error("Termine vom Server laden", new InvalidOperationException(result.Error));
				//Kurzfristig nicht mehr überfordern – wird automatisch wiederholt
				loaded = now - FetchedValid + FetchRetry;
			}
		}
		catch (Exception ex)
		{
			Log.Error("Termine vom Server laden", ex);
			loaded = now - FetchedValid + FetchRetry;
		}
		finally
		{
			_fetching = false;
		}
		// Months are marked in both success and failure, so the reload below does not start the
		// same fetch again at once.
		foreach (var (_, key) in wanted)
		{
			_fetchedMonths[key] = loaded;
		}
		try
		{
			// Shows what the fetch added; this load calls FetchOutsideRangeAsync again, which now
			// finds the marked months and returns.
			await LoadOccurrencesAsync();
		}
		catch (Exception ex)
		{
			Log.Error("Kalender laden", ex);
		}
	}

	static DateTime LocalToUtc(DateTime local) => DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();

	Color ResolveColor(CalendarOccurrence o)
	{
		// The first of the event's categories that has a catalog color decides, in the event's own
		// category order; the dictionary ignores case.
		foreach (var categoryName in o.Event.Categories)
		{
			if (_categoryColors.TryGetValue(categoryName, out var catColor))
				return catColor;
		}

		// Sonst Kalenderfarbe als Fallback
		return _folderColors.TryGetValue(o.Event.FolderId, out var c) ? c : Theme.Accent;
	}

	string? ResolveCalendarName(CalendarOccurrence o) => CalendarTitle(o.Event.FolderId);

	string? ResolveCopiedFrom(CalendarOccurrence o) => CalendarCopying.CopiedFromText(o.Event, CalendarTitle);

	/// <summary>Kalender- und Kontoname eines Ordners für Hinweise wie „kopiert aus…“.</summary>
	string? CalendarTitle(string folderId)
	{
		var folder = _calendars.FirstOrDefault(f => f.Id == folderId);
		// Gives "calendar (account)", or null for ids not in _calendars.
		return folder == null ? null : $"{folder.Name} ({AccountTitle(folder.AccountId)})";
	}

	/// <summary>Kleines Farbquadrat für die Kalenderliste.</summary>
	static Bitmap Swatch(Color color)
	{
		// The caller owns the bitmap and must dispose it; the list and menus in this class dispose
		// the old swatches before building new ones.
		var bmp = new Bitmap(16, 16);
		using var g = Graphics.FromImage(bmp);
		g.SmoothingMode = SmoothingMode.AntiAlias;
		using var brush = new SolidBrush(color);
		// A 12-pixel rounded square inset by 2 pixels, leaving a margin inside the 16 by 16 image.
		using var path = Theme.RoundedRect(new Rectangle(2, 2, 12, 12), 3);
		g.FillPath(brush, path);
		return bmp;
	}

	string AccountTitle(string accountId) =>
		_accounts.TryGetValue(accountId, out var a) ? a.DisplayName : L.T("Weitere Kalender");

	/// <summary>Baut die Kalenderliste mit Kontogruppen, Farben und Sichtbarkeit auf.</summary>
	void PopulateCalendarList()
	{
		// Read before the list is cleared, so the same calendar can be selected again afterwards.
		string? selectedId = SelectedCalendar?.Id;
		// Adding checked items raises ItemChecked; the flag keeps lvCalendars_ItemChecked from
		// saving visibility while the list is only rebuilt.
		_populating = true;
		lvCalendars.BeginUpdate();
		try
		{
			lvCalendars.Items.Clear();
			lvCalendars.Groups.Clear();
			// Images are copied out before Clear so they can still be disposed after they leave
			// the list.
			var oldImages = imlCalendars.Images.Cast<Image>().ToList();
			imlCalendars.Images.Clear();
			foreach (var image in oldImages)
			{
				image.Dispose();
			}
			var groups = new Dictionary<string, ListViewGroup>();
			// Without a host every calendar is listed; otherwise unchecked calendars are left out
			// when only selected calendars are to be shown.
			bool showAll = _host?.Options.CalendarShowAllFolders ?? true;
			foreach (var f in _calendars)
			{
				if (!showAll && !f.IsVisible)
				{
					continue;
				}
				if (!groups.TryGetValue(f.AccountId, out var group))
				{
					group = new ListViewGroup(f.AccountId, AccountTitle(f.AccountId));
					groups[f.AccountId] = group;
					lvCalendars.Groups.Add(group);
				}
				Color color = _folderColors.TryGetValue(f.Id, out var c) ? c : Theme.Accent;
				// Images are keyed by folder id, and ImageKey below points each row to its own
				// swatch.
				imlCalendars.Images.Add(f.Id, Swatch(color));
				var item = new ListViewItem(f.Name)
				{
					Checked = f.IsVisible,
					Group = group,
					ImageKey = f.Id,
					Tag = f,
					ToolTipText = f.Name + " – " + AccountTitle(f.AccountId),
				};
				lvCalendars.Items.Add(item);
				if (f.Id == selectedId)
				{
					item.Selected = true;
				}
			}
			// Called directly because the column width must be set again after a rebuild even
			// without a resize.
			lvCalendars_Resize(lvCalendars, EventArgs.Empty);
		}
		finally
		{
			lvCalendars.EndUpdate();
			_populating = false;
		}
	}

	/// <summary>Markierter Kalender in der Kalenderliste.</summary>
	FolderItem? SelectedCalendar =>
		lvCalendars.SelectedItems.Count > 0 ? lvCalendars.SelectedItems[0].Tag as FolderItem : null;

	/// <summary>Ziel für einen neuen Termin: der markierte Kalender oder der Standardkalender.</summary>
	async Task<FolderItem?> TargetCalendarAsync() =>
		SelectedCalendar ?? await S.Items.GetDefaultFolderAsync(FolderKind.Calendar);

	//-------------------------------------------------------------
	// Anzeigeelemente
	//-------------------------------------------------------------

	void UpdateHeader()
	{
		// While searching the header shows the search text instead of the range title.
		lblRange.Text = IsSearching
			? L.T("Suchergebnisse für „{0}“", _searchText)
			: calendarView.RangeTitle;
	}

	void UpdateViewButtons()
	{
		var mode = calendarView.ViewMode;
		btnDay.Checked = mode == CalendarViewMode.Day;
		btnWorkWeek.Checked = mode == CalendarViewMode.WorkWeek;
		btnWeek.Checked = mode == CalendarViewMode.Week;
		btnMonth.Checked = mode == CalendarViewMode.Month;
	}

	void UpdateStatus()
	{
		if (!IsActive)
		{
			return;
		}
		if (IsSearching)
		{
			_host!.SetStatus($"{lvSearch.Items.Count} Treffer");
			return;
		}
		int count = calendarView.Occurrences.Count;
		var selected = calendarView.SelectedOccurrence;
		// Example: 3 occurrences with one selected read "3 Termine · markiert: subject"; an empty
		// subject is replaced by a placeholder.
		string text = count == 1 ? L.T("1 Termin") : L.T("{0} Termine", count);
		if (selected != null)
		{
			text += " · markiert: " + (string.IsNullOrWhiteSpace(selected.Event.Subject) ? L.T("(ohne Betreff)") : selected.Event.Subject);
		}
		if (_fetching)
		{
			text += L.T(" · Termine werden vom Server geladen …");
		}
		_host!.SetStatus(text);
	}

	void UpdateCommandState()
	{
		// Uses SelectedOccurrence, so the state follows the result list while searching and the
		// calendar otherwise.
		bool hasEvent = SelectedOccurrence != null;
		btnOpen.Enabled = hasEvent;
		btnDelete.Enabled = hasEvent;
	}

	/// <summary>Hebt im Datumsnavigator den angezeigten Zeitraum hervor, ohne Kreisläufe auszulösen.</summary>
	void SyncMonthCalendar()
	{
		_syncingMonth = true;
		try
		{
			DateTime start;
			DateTime end;
			if (calendarView.ViewMode == CalendarViewMode.Month)
			{
				// In month view the whole month is highlighted: a date of 15 May gives 1 May to 31
				// May.
				var d = calendarView.Date;
				start = new DateTime(d.Year, d.Month, 1);
				end = start.AddMonths(1).AddDays(-1);
			}
			else
			{
				start = calendarView.RangeStart;
				// RangeEnd is exclusive, so one day is taken off to get the last shown day.
				end = calendarView.RangeEnd.AddDays(-1);
			}
			// The range is only assigned when it differs, so the control is not reset needlessly.
			if (monthCalendar.SelectionStart != start || monthCalendar.SelectionEnd != end)
			{
				monthCalendar.SelectionRange = new SelectionRange(start, end);
			}
		}
		catch (ArgumentException)
		{
			// Datum außerhalb des vom Steuerelement unterstützten Bereichs
		}
		finally
		{
			_syncingMonth = false;
		}
	}

	void SetMode(CalendarViewMode mode)
	{
		ExitSearchView();
		// Dasselbe Datum behalten – etwa von der Woche in die Tagesansicht.
		calendarView.SetView(mode, calendarView.SelectedOccurrence?.LocalStart.Date ?? calendarView.SelectionStart?.Date ?? calendarView.Date);
		calendarView.Focus();
	}

	void GoToToday()
	{
		ExitSearchView();
		calendarView.GoToToday();
		calendarView.Focus();
	}

//-------------------------------------------------------------
// Suche
//-------------------------------------------------------------

	async Task RunSearchAsync()
	{
		if (_host == null || !IsSearching)
		{
			return;
		}
		string text = _searchText;
		// The text is copied so the check below can tell whether a newer search replaced it during
		// the awaits.
		var list = await S.Items.SearchEventsAsync(text, _searchFields);

		// Treffer eines früheren „Auf dem Server suchen“-Aufrufs mit denselben Suchangaben aus dem lokalen Bestand ergänzen, sofern sie noch passen.
		string serverKey = SearchKey();
		// Server hits only count while scope, fields, calendar and text are unchanged; ids the
		// local search did not return are read from the store and kept only if they still match.
		if (_serverSearchKey == serverKey)
		{
			var have = new HashSet<string>(list.Select(e => e.Id));
			var missing = _serverSearchIds.Where(id => !have.Contains(id)).ToList();
			if (missing.Count > 0)
			{
				list.AddRange((await S.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.All()
					.WhereIn(nameof(CalendarEvent.Id), missing))).Where(e => ItemSearchFields.Matches(
						ItemSearchArea.Calendar, Collections.Events, e, text, _searchFields)));
				// After merging, the list is sorted by start, newest first.
				list = list.OrderByDescending(e => e.StartUtc).ToList();
			}
		}
		if (text != _searchText)
		{
			return; //Während des Nachladens verändert
		}

		var culture = CultureInfo.CurrentCulture;
		//Bei Kalenderumfang nur Termine der angezeigten oder aller Kalender behalten
		var calendarIds = _calendars.ToDictionary(f => f.Id);
		string? onlyId = SearchCalendarId();
		// The selected event id is kept so the same row is selected again after the rebuild.
		string? selectedId = (lvSearch.SelectedItems.Count > 0 ? lvSearch.SelectedItems[0].Tag as CalendarEvent : null)?.Id;
		lvSearch.BeginUpdate();
		try
		{
			lvSearch.Items.Clear();
			foreach (var e in list.Where(e => !e.IsCancelled && calendarIds.ContainsKey(e.FolderId)
				&& (onlyId == null || e.FolderId == onlyId)))
			{
				// All-day starts are shown as stored without conversion to local time, so the date
				// does not move by the UTC offset.
				var local = e.AllDay ? DateTime.SpecifyKind(e.StartUtc, DateTimeKind.Unspecified) : e.StartUtc.ToLocalTime();
				string start = e.AllDay
					? local.ToString("ddd dd.MM.yyyy", culture) + L.T(" (ganztägig)")
					: local.ToString("ddd dd.MM.yyyy HH:mm", culture);
				// The suffix marks a series entry or a single occurrence of one.
				if (CalendarActions.IsLocalSeries(e))
				{
					start += " (Serie)";
				}
				else if (e.IsOccurrence)
				{
					start += " (Serientermin)";
				}
				var folder = calendarIds[e.FolderId];
				var item = new ListViewItem(string.IsNullOrWhiteSpace(e.Subject) ? L.T("(ohne Betreff)") : e.Subject) { Tag = e };
				item.SubItems.Add(start);
				item.SubItems.Add(e.Location);
				item.SubItems.Add(folder.Name + " (" + AccountTitle(folder.AccountId) + ")");
				if (e.Id == selectedId)
				{
					item.Selected = true;
				}
				lvSearch.Items.Add(item);
			}
		}
		finally
		{
			lvSearch.EndUpdate();
		}
		// The first results swap the views; later runs only refill the list.
		if (!lvSearch.Visible)
		{
			lvSearch.Visible = true;
			calendarView.Visible = false;
			lvSearch.BringToFront();
		}
		UpdateServerSearchLink(serverKey);
		UpdateHeader();
		UpdateStatus();
		UpdateCommandState();
	}

	/// <summary>
	/// Returns null for the all-calendars scope, and also when no calendar is selected, which then
	/// searches all calendars.
	/// </summary>
	string? SearchCalendarId() => _searchScope == ItemSearchScope.CurrentFolder ? SelectedCalendar?.Id : null;

	// Kennung aller Angaben, deren Änderungen die Suchergebnisse verändern: ein neuer Suchtext, ein anderes Feld oder ein anderer Suchumfang widerrufen ein früher gefundenes Ergebnis des Servers.
	string SearchKey() =>
		$"{(int)_searchScope}|{_searchFields}|{SearchCalendarId()}|{_searchText}";

	/// <summary>Kalender, in denen Termine serverseitig abgefragt werden können.</summary>
	List<FolderItem> ServerSearchCalendars()
	{
		string? onlyId = SearchCalendarId();
		// Only calendars in the scope whose account is known and which ItemService.CanFetchEvents
		// allows are offered for the server search.
		return _calendars.Where(f => (onlyId == null || f.Id == onlyId)
			&& _accounts.TryGetValue(f.AccountId, out var account) && ItemService.CanFetchEvents(account, f)).ToList();
	}

	/// <summary>Zeigt unter der Trefferliste den Hinweis bzw. den Link für die Suche auf dem Server.</summary>
	void UpdateServerSearchLink(string key)
	{
		string? text = null;
		bool actionable = false;
		// Three states: the stored result text while the key still matches, a progress note during
		// a search, or the clickable offer if any calendar can be searched; otherwise the label is
		// hidden.
		if (_serverSearchKey == key)
		{
			text = _serverSearchInfo;
		}
		else if (_serverSearching)
		{
			text = L.T("Auf dem Server wird gesucht …");
		}
		else if (ServerSearchCalendars().Count > 0)
		{
			text = L.T("Auf dem Server suchen (auch Termine außerhalb des abgeglichenen Zeitraums)");
			actionable = true;
		}
		lnkServerSearch.Visible = text != null;
		lnkServerSearch.Text = text ?? string.Empty;
		// A link area of length zero keeps the label visible as plain text that cannot be clicked.
		lnkServerSearch.LinkArea = actionable ? new LinkArea(0, lnkServerSearch.Text.Length) : new LinkArea(0, 0);
	}

	/// <summary>Sucht Termine zusätzlich auf dem Server, auch außerhalb des lokal abgeglichenen Zeitraums, und ergänzt die Trefferliste.</summary>
	async void lnkServerSearch_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
	{
		// Ignores clicks during a running server search or when the search was left meanwhile.
		if (_serverSearching || !IsSearching)
		{
			return;
		}
		string key = SearchKey();
		var folders = ServerSearchCalendars();
		if (folders.Count == 0)
		{
			return;
		}
		// The ids shown before the request are kept, so the message can count only the newly added
		// hits.
		var shown = new HashSet<string>(lvSearch.Items.Cast<ListViewItem>().Select(i => i.Tag).OfType<CalendarEvent>().Select(ev => ev.Id));
		_serverSearching = true;
		UpdateServerSearchLink(key);
		try
		{
			// At most 200 hits are requested; result.More then adds a note to narrow the search.
			var result = await S.Items.SearchEventsOnServerAsync(_searchText, folders, 200);
			// The key is stored only after a successful call; after an exception the old key
			// remains and the link is offered again.
			_serverSearchKey = key;
			_serverSearchIds = result.ItemIds;
			int more = result.ItemIds.Count(id => !shown.Contains(id));
			// Example: 5 server hits of which 2 are already shown gives "3 Termine vom Server
			// ergänzt."; 0 hits or 0 new hits produce their own messages.
			_serverSearchInfo = result.ItemIds.Count == 0
				? L.T("Keine Treffer auf dem Server.")
				: more == 0
					? L.T("Auf dem Server nichts Neues gefunden – {0} bereits angezeigt.",
						result.ItemIds.Count == 1 ? "der Treffer wird" : $"alle {result.ItemIds.Count} Treffer werden")
					: L.T("{0} {1} vom Server ergänzt.", more, more == 1 ? "Termin" : "Termine");
			if (result.More)
			{
				_serverSearchInfo += L.T(" Es gibt weitere, bitte die Suche eingrenzen.");
			}
			if (result.Error.Length > 0)
			{
				Program.ShowError(L.T("Auf dem Server suchen"), new InvalidOperationException(result.Error));
			}
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Auf dem Server suchen"), ex);
		}
		finally
		{
			_serverSearching = false;
		}
		try
		{
			if (IsSearching)
			{
				// The rerun merges the server ids through RunSearchAsync and shows the stored info
				// text under the list.
				await RunSearchAsync();
			}
		}
		catch (Exception ex)
		{
			Log.Error("Kalender durchsuchen", ex);
		}
	}

	void lvCalendars_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Only the current-calendar scope depends on the selection; the count check skips the
		// deselect step of a selection change.
		if (IsSearching && _searchScope == ItemSearchScope.CurrentFolder && lvCalendars.SelectedItems.Count > 0)
		{
			Search(_searchText);
		}
	}

	/// <summary>Schaltet von der Trefferliste zurück in den Zeitraum.</summary>
	void ExitSearchView()
	{
		// Returns when neither the result list is shown nor a text is set, so callers can use it
		// freely before navigating.
		if (!lvSearch.Visible && !IsSearching)
		{
			return;
		}
		// The text is cleared first, so IsSearching is false for the header and status updates
		// that follow.
		_searchText = string.Empty;
		lvSearch.Visible = false;
		lnkServerSearch.Visible = false;
		lvSearch.Items.Clear();
		calendarView.Visible = true;
		calendarView.BringToFront();
		UpdateHeader();
		UpdateStatus();
		UpdateCommandState();
	}

	void lvSearch_DoubleClick(object sender, EventArgs e)
	{
		OpenSelected();
	}

	/// <summary>Markiertes Vorkommen in der Kalenderansicht bzw. markierter Treffer der Suche.</summary>
	CalendarOccurrence? SelectedOccurrence
	{
		get
		{
			if (lvSearch.Visible)
			{
				// A search row holds the event itself; it is wrapped with the event's stored start
				// and end rather than an expanded occurrence.
				return lvSearch.SelectedItems.Count > 0 && lvSearch.SelectedItems[0].Tag is CalendarEvent ev
					? new CalendarOccurrence(ev, ev.StartUtc, ev.EndUtc)
					: null;
			}
			return calendarView.SelectedOccurrence;
		}
	}

	void Run(string title, Func<Task> action)
	{
		// Without a host nothing is started, because the actions below dereference _host!.
		if (_host == null)
		{
			return;
		}
		RunCore(title, action);
	}

	/// <summary>
	/// Async void wrapper: exceptions from the action are caught and shown with the given title
	/// instead of reaching the message loop.
	/// </summary>
	static async void RunCore(string title, Func<Task> action)
	{
		try
		{
			await action();
		}
		catch (Exception ex)
		{
			Program.ShowError(title, ex);
		}
	}

	void OpenSelected()
	{
		var occ = SelectedOccurrence;
		if (occ == null)
		{
			return;
		}
		bool fromSearch = lvSearch.Visible;
		// The last argument is true only when opening a local series from the result list.
		Run(L.T("Termin öffnen"), () => CalendarActions.OpenAsync(FindForm(), _host!, occ, fromSearch && CalendarActions.IsLocalSeries(occ.Event)));
	}

	void DeleteSelected()
	{
		var occ = SelectedOccurrence;
		if (occ == null)
		{
			return;
		}
		// From the result list every selected row counts; in the calendar the view's selected
		// occurrences do.
		var all = lvSearch.Visible
			? lvSearch.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).OfType<CalendarEvent>()
				.Select(ev => new CalendarOccurrence(ev, ev.StartUtc, ev.EndUtc)).ToList()
			: calendarView.SelectedOccurrences.ToList();
		// Several items use the batch delete; exactly one uses the single delete with the
		// occurrence read above.
		if (all.Count > 1)
		{
			Run(L.T("Termine löschen"), () => CalendarActions.DeleteManyAsync(FindForm(), _host!, all));
			return;
		}
		Run(L.T("Termin löschen"), () => CalendarActions.DeleteAsync(FindForm(), _host!, occ));
	}

//-------------------------------------------------------------
// Termine
//-------------------------------------------------------------

	/// <summary>
	/// Zeitraum für einen neuen Termin: der markierte Zeitraum, sonst die nächste volle
	/// Stunde (heute) bzw. der Arbeitsbeginn des angezeigten Tages.
	/// </summary>
	(DateTime Start, DateTime End, bool AllDay) NewRange()
	{
		var o = _host?.Options ?? new AppOptions();
		// The default length is at least 5 minutes.
		int minutes = Math.Max(5, o.DefaultAppointmentMinutes);
		// A time selection in the calendar is used first; the result list has none.
		if (!lvSearch.Visible && calendarView.SelectionStart is DateTime selStart && calendarView.SelectionEnd is DateTime selEnd)
		{
			if (calendarView.SelectionAllDay)
			{
				var startDay = selStart.Date;
				// All-day ends are exclusive days: a selection on 3 May alone gives 3 May to 4
				// May, and 3 to 5 May gives 3 to 5 May.
				var endDay = selEnd.Date > startDay ? selEnd.Date : startDay.AddDays(1);
				return (startDay, endDay, true);
			}
			// A selection of at most one slot is stretched to the default length: with 30-minute
			// slots and 60 minutes default, 9:00 to 9:30 becomes 9:00 to 10:00.
			if ((selEnd - selStart).TotalMinutes <= o.CalendarSlotMinutes)
			{
				selEnd = selStart.AddMinutes(minutes);
			}
			return (selStart, selEnd, false);
		}
		var day = calendarView.Date;
		// Today starts at the next full hour, so 14:20 gives 15:00; other days start at the work
		// start hour, so 8 gives 08:00.
		DateTime begin = day == DateTime.Today
			? (DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1))
			: day.AddHours(o.WorkDayStartHour);
		return (begin, begin.AddMinutes(minutes), false);
	}

	void btnNewAppointment_Click(object sender, EventArgs e)
	{
		NewItem();
	}

	void btnNewMeeting_Click(object sender, EventArgs e)
	{
		var (start, end, allDay) = NewRange();
		// Same range logic as NewItem, with the meeting flag set.
		Run(L.T("Neue Besprechung"), () => CalendarActions.NewAsync(FindForm(), _host!, SelectedCalendar, start, end, allDay, meeting: true));
	}

	void btnToday_Click(object sender, EventArgs e)
	{
		GoToToday();
	}

	void btnBack_Click(object sender, EventArgs e)
	{
		ExitSearchView();
		// Search is left first so the change of range is visible.
		calendarView.Navigate(-1);
	}

	void btnForward_Click(object sender, EventArgs e)
	{
		ExitSearchView();
		calendarView.Navigate(1);
	}

	void btnDay_Click(object sender, EventArgs e)
	{
		SetMode(CalendarViewMode.Day);
	}

	void btnWorkWeek_Click(object sender, EventArgs e)
	{
		SetMode(CalendarViewMode.WorkWeek);
	}

	void btnWeek_Click(object sender, EventArgs e)
	{
		SetMode(CalendarViewMode.Week);
	}

	void btnMonth_Click(object sender, EventArgs e)
	{
		SetMode(CalendarViewMode.Month);
	}

	void btnOpen_Click(object sender, EventArgs e)
	{
		OpenSelected();
	}

	void btnDelete_Click(object sender, EventArgs e)
	{
		DeleteSelected();
	}

	void calendarView_OccurrenceActivated(object? sender, CalendarOccurrenceEventArgs e)
	{
		Run(L.T("Termin öffnen"), () => CalendarActions.OpenAsync(FindForm(), _host!, e.Occurrence, false));
	}

	void calendarView_NewAppointmentRequested(object? sender, CalendarRangeEventArgs e)
	{
		var end = e.End;

		// Kurze Markierung (ein Raster) auf die Standarddauer verlängern
		if (!e.AllDay && _host != null && (e.End - e.Start).TotalMinutes <= _host.Options.CalendarSlotMinutes)
		{
			// The larger of the selection length and the default is used, with the default again
			// at least 5 minutes.
			end = e.Start.AddMinutes(Math.Max((e.End - e.Start).TotalMinutes, Math.Max(5, _host.Options.DefaultAppointmentMinutes)));
		}
		Run(L.T("Neuer Termin"), () => CalendarActions.NewAsync(FindForm(), _host!, SelectedCalendar, e.Start, end, e.AllDay, false));
	}

	void calendarView_OccurrenceMoved(object? sender, OccurrenceMovedEventArgs e)
	{
		Run(L.T("Termin verschieben"), async () =>
		{
			// A false result schedules a reload, so the view is redrawn from stored data.
			if (!await CalendarActions.MoveAsync(FindForm(), _host!, e.Occurrence, e.NewStart, e.NewEnd))
			{
				ScheduleReload();
			}
		});
	}

	void calendarView_SelectionChanged(object? sender, EventArgs e)
	{
		UpdateStatus();
		UpdateCommandState();
	}

	void calendarView_DateChanged(object? sender, EventArgs e)
	{
		UpdateHeader();
		UpdateViewButtons();
		SyncMonthCalendar();
		// Only a different range loads again; a date change within the range only updates the
		// header, buttons and navigator.
		if (_initialized && (calendarView.RangeStart != _loadedStart || calendarView.RangeEnd != _loadedEnd))
		{
			RunCore(L.T("Kalender laden"), LoadOccurrencesAsync);
		}
	}

	void monthCalendar_DateSelected(object? sender, DateRangeEventArgs e)
	{
		// Ignored while SyncMonthCalendar sets the selection itself.
		if (_syncingMonth)
		{
			return;
		}
		ExitSearchView();
		// Inclusive day count: 3 to 9 May is 7 days and switches to Week; more than 7 switches to
		// Month; one day keeps the current mode.
		int days = (e.End.Date - e.Start.Date).Days + 1;
		var mode = calendarView.ViewMode;
		if (days > 1 && days <= 7)
		{
			mode = CalendarViewMode.Week;
		}
		else if (days > 7)
		{
			mode = CalendarViewMode.Month;
		}
		calendarView.SetView(mode, e.Start.Date);
	}

	void cboCalendarScope_SelectedIndexChanged(object? sender, EventArgs e)
	{
		if (_populating || _host == null)
		{
			return;
		}
		// Index 1 is "all calendars", matching the order of the items added in Initialize.
		bool all = cboCalendarScope.SelectedIndex == 1;
		// Nothing is saved or rebuilt when the option already has this value.
		if (_host.Options.CalendarShowAllFolders == all)
		{
			return;
		}
		SearchScopeOptions.Save(_host, o => o.CalendarShowAllFolders = all);
		PopulateCalendarList();
	}

	void lvCalendars_Resize(object? sender, EventArgs e)
	{
		// Keeps the single column at the client width less 4 pixels; widths of 50 or less are left
		// alone.
		int width = lvCalendars.ClientSize.Width - 4;
		if (width > 50 && colCalendarName.Width != width)
		{
			colCalendarName.Width = width;
		}
	}

	async void lvCalendars_ItemChecked(object? sender, ItemCheckedEventArgs e)
	{
		// Skips rebuilds and checks that do not change the stored visibility.
		if (_populating || _host == null || e.Item.Tag is not FolderItem folder || folder.IsVisible == e.Item.Checked)
		{
			return;
		}
		try
		{
			// The folder object is changed in place, so _calendars already reflects it for the
			// load that follows.
			folder.IsVisible = e.Item.Checked;
			await S.Items.SaveFolderAsync(folder);
			await LoadOccurrencesAsync();
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Kalender ein-/ausblenden"), ex);
		}
	}

	void cmsCalendars_Opening(object? sender, CancelEventArgs e)
	{
		var folder = SelectedCalendar;
		// Calendar commands need a selected calendar; import stays enabled since it falls back to
		// the default calendar.
		mnuCalColor.Enabled = mnuCalRename.Enabled = mnuCalDelete.Enabled = mnuCalExport.Enabled = folder != null;
		// A group mailbox calendar cannot be deleted or renamed, so both entries are disabled
		// again.
		if (GraphConnector.IsGroupMailbox(folder?.Mailbox))
		{
			//Ein gemeinsamer Kalender ist nicht zu löschen oder umzubenennen
			mnuCalDelete.Enabled = mnuCalRename.Enabled = false;
		}
		if (folder != null)
		{
			// The previous swatch is disposed before a new one is created at each opening.
			mnuCalColor.Image?.Dispose();
			mnuCalColor.Image = Swatch(_folderColors.TryGetValue(folder.Id, out var color) ? color : Theme.Accent);
		}
	}

	void lvCalendars_MouseDown(object? sender, MouseEventArgs e)
	{
		if (e.Button != MouseButtons.Left)
		{
			return;
		}

		// Klick auf das Farbquadrat der Zeile
		var item = lvCalendars.GetItemAt(e.X, e.Y);
		// Only a click inside the icon area, where the swatch is drawn, opens the color dialog;
		// other clicks select as usual.
		if (item == null || !item.GetBounds(ItemBoundsPortion.Icon).Contains(e.Location))
		{
			return;
		}
		// The row is selected first because mnuCalColor_Click acts on SelectedCalendar.
		item.Selected = true;
		mnuCalColor_Click(sender, EventArgs.Empty);
	}

	async void mnuCalColor_Click(object? sender, EventArgs e)
	{
		var folder = SelectedCalendar;
		if (folder == null || _host == null)
		{
			return;
		}
		colorDialog.Color = _folderColors.TryGetValue(folder.Id, out var current) ? current : Theme.Accent;
		if (colorDialog.ShowDialog(FindForm()) != DialogResult.OK)
		{
			return;
		}
		try
		{
			// Stored as an ARGB integer; ReloadAllAsync rebuilds the colors and redraws the list
			// and occurrences.
			folder.Color = colorDialog.Color.ToArgb();
			await S.Items.SaveFolderAsync(folder);
			await ReloadAllAsync();
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Farbe ändern"), ex);
		}
	}

	async void mnuCalRename_Click(object? sender, EventArgs e)
	{
		var folder = SelectedCalendar;
		if (folder == null || _host == null)
		{
			return;
		}
		string? name = TextInputDialog.Ask(FindForm(), L.T("Kalender umbenennen"), L.T("Neuer Name des Kalenders:"), folder.Name)?.Trim();
		// An empty or unchanged name after trimming, or a cancelled dialog, does nothing.
		if (string.IsNullOrEmpty(name) || name == folder.Name)
		{
			return;
		}
		try
		{
			await S.Mail.RenameFolderAsync(folder, name);
			// The full reload updates the list and the names shown in the view.
			ScheduleReload(folders: true);
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Kalender umbenennen"), ex);
		}
	}

	async void mnuCalDelete_Click(object? sender, EventArgs e)
	{
		var folder = SelectedCalendar;
		if (folder == null || _host == null)
		{
			return;
		}
		try
		{
			// Der Standardkalender und der letzte Kalender eines Kontos bleiben erhalten.
			int calendarsInAccount = _calendars.Count(f => f.AccountId == folder.AccountId);
			// A calendar counts as main when it is flagged default or ItemService.MainCalendar
			// picks it among the account's calendars.
			bool isMain = folder.IsDefault
				|| ItemService.MainCalendar(_calendars.Where(f => f.AccountId == folder.AccountId))?.Id == folder.Id;
			// The && binds tighter than ||, so top-level special folders are refused as well,
			// together with an account's only calendar and its main calendar.
			if (calendarsInAccount <= 1 || isMain || folder.ParentId == null && folder.Special != SpecialFolder.None)
			{
				MessageBox.Show(FindForm(), L.T("Der Standardkalender eines Kontos kann nicht gelöscht werden."),
					L.T("Kalender"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// No is the default button, so Return does not delete.
			var answer = MessageBox.Show(FindForm(), L.T("Kalender „{0}“ mit allen Terminen löschen?", folder.Name),
				L.T("Kalender"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			if (answer != DialogResult.Yes)
			{
				return;
			}
			await S.Mail.DeleteFolderAsync(folder);
			ScheduleReload(folders: true);
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Kalender löschen"), ex);
		}
	}

	async void btnNewCalendar_Click(object? sender, EventArgs e)
	{
		if (_host == null)
		{
			return;
		}
		try
		{
			var selected = SelectedCalendar;
			MailAccount? account = null;
			if (selected != null)
			{
				account = await S.Mail.GetAccountAsync(selected.AccountId);
			}
			// New calendars go to the selected calendar's account, but to the local account when
			// nothing is selected or that account is local or IMAP.
			if (account is null or { Kind: AccountKind.Local or AccountKind.Imap })
			{
				account = await S.Accounts.GetLocalAccountAsync();
			}
			string? name = TextInputDialog.Ask(FindForm(), L.T("Neuer Kalender"), L.T("Name des neuen Kalenders in „{0}“:", account.DisplayName), "")?.Trim();
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			var folder = await S.Mail.CreateFolderAsync(account, null, name, FolderKind.Calendar);
			// Awaited so the new calendar's row exists and can be selected right after.
			await ReloadAllAsync();
			foreach (ListViewItem item in lvCalendars.Items)
			{
				item.Selected = (item.Tag as FolderItem)?.Id == folder.Id;
			}
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Neuer Kalender"), ex);
		}
	}

	/// <summary>Zeigt die offenen Terminvorschläge zum Bestätigen oder Verwerfen.</summary>
	void btnProposals_Click(object? sender, EventArgs e)
	{
		if (_host == null)
		{
			return;
		}
		using (var dialog = new MeetingProposalsDialog(_host))
		{
			dialog.ShowDialog(FindForm());
		}

		// Bestätigte Vorschläge können Termine ändern – neu laden.
		RunCore(L.T("Kalender laden"), LoadOccurrencesAsync);
	}

	async void btnImport_Click(object? sender, EventArgs e)
	{
		if (_host == null)
		{
			return;
		}
		try
		{
			// Imports into the selected calendar, otherwise the default calendar.
			var folder = await TargetCalendarAsync();
			if (folder == null)
			{
				MessageBox.Show(FindForm(), L.T("Bitte zuerst einen Kalender anlegen."), L.T("Importieren"),
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			openIcsDialog.Title = L.T("iCalendar-Datei in „{0}“ importieren", folder.Name);
			if (openIcsDialog.ShowDialog(FindForm()) != DialogResult.OK)
			{
				return;
			}
			// The wait cursor is reset in finally, so a failed import does not leave it on.
			UseWaitCursor = true;
			IcsImportResult result;
			try
			{
				result = await IcsConverter.ImportAsync(_host.Session, folder, openIcsDialog.FileName);
			}
			finally
			{
				UseWaitCursor = false;
			}
			var text = new StringBuilder();
			text.AppendLine(L.T("Neu: {0}, aktualisiert: {1}, entfernt: {2}, übersprungen: {3}.", result.Created, result.Updated, result.Deleted, result.Skipped));
			if (result.Warnings.Count > 0)
			{
				text.AppendLine();
				// At most 12 warnings are listed; with 15 warnings the last line reads "… und 3
				// weitere Hinweise.".
				foreach (string warning in result.Warnings.Take(12))
				{
					text.AppendLine("• " + warning);
				}
				if (result.Warnings.Count > 12)
				{
					text.AppendLine(L.T("… und {0} weitere Hinweise.", result.Warnings.Count - 12));
				}
			}
			MessageBox.Show(FindForm(), text.ToString(), L.T("Importieren"), MessageBoxButtons.OK,
				result.Warnings.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
			// Only occurrences are reloaded, since an import changes events and not calendars.
			ScheduleReload();
		}
		catch (Exception ex)
		{
			Program.ShowError("iCalendar importieren", ex);
		}
	}

	void ddExport_DropDownOpening(object? sender, EventArgs e)
	{
		// Enabled state is set each time the menu opens, so it follows the current selection.
		mnuExportItem.Enabled = SelectedOccurrence != null;
	}

	static string SafeFileName(string name)
	{
		char[] invalid = Path.GetInvalidFileNameChars();
		// Each character not allowed in file names becomes an underscore, then the result is
		// trimmed.
		string clean = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
		// An empty result uses a fallback name; longer names are cut to 80 characters.
		return clean.Length == 0 ? L.T("Kalender") : clean.Length > 80 ? clean[..80] : clean;
	}

	async void mnuExportCalendar_Click(object? sender, EventArgs e)
	{
		if (_host == null)
		{
			return;
		}
		try
		{
			var folder = await TargetCalendarAsync();
			if (folder == null)
			{
				return;
			}
			saveIcsDialog.FileName = SafeFileName(folder.Name) + ".ics";
			if (saveIcsDialog.ShowDialog(FindForm()) != DialogResult.OK)
			{
				return;
			}
			int count = await IcsConverter.ExportFolderAsync(_host.Session, folder, saveIcsDialog.FileName);
			_host.SetStatus(L.T("{0} Termine aus „{1}“ exportiert", count, folder.Name));
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Kalender exportieren"), ex);
		}
	}

	async void mnuExportItem_Click(object? sender, EventArgs e)
	{
		var occ = SelectedOccurrence;
		if (occ == null || _host == null)
		{
			return;
		}
		try
		{
			// Aktuelle Fassung aus dem Speicher holen
			var ev = await CalendarActions.ReloadAsync(_host, occ.Event.Id) ?? occ.Event;
			saveIcsDialog.FileName = SafeFileName(string.IsNullOrWhiteSpace(ev.Subject) ? L.T("Termin") : ev.Subject) + ".ics";
			if (saveIcsDialog.ShowDialog(FindForm()) != DialogResult.OK)
			{
				return;
			}
			// UTF-8 is written without a byte order mark.
			await File.WriteAllTextAsync(saveIcsDialog.FileName, IcsConverter.Export(ev), new UTF8Encoding(false));
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Termin exportieren"), ex);
		}
	}

	/// <summary>
	/// Füllt ein Kategorienmenü: die Kategorien aus dem Katalog und dazu die Kategorien des
	/// Termins, die dort fehlen – jeweils mit Farbquadrat und Haken für zugeordnete.
	/// </summary>
	void FillCategoryItems(ToolStripItemCollection items, CalendarOccurrence? occ)
	{
		// Old swatches are disposed before the items are cleared, because each opening creates new
		// ones.
		foreach (ToolStripItem oldItem in items)
		{
			oldItem.Image?.Dispose();
		}
		items.Clear();
		if (occ == null)
		{
			items.Add(new ToolStripMenuItem(L.T("(kein Termin markiert)")) { Enabled = false });
			return;
		}

		// Reihenfolge wie im Katalog
		var names = _categories.Select(c => c.Name).ToList();
		// Nicht im Katalog: ans Ende
		foreach (string name in occ.Event.Categories.Where(c => !names.Contains(c, StringComparer.OrdinalIgnoreCase)))
		{
			names.Add(name);
		}
		foreach (string name in names)
		{
			var category = _categories.FirstOrDefault(c => c.Name == name);
			var item = new ToolStripMenuItem(name)
			{
				Checked = occ.Event.Categories.Contains(name, StringComparer.OrdinalIgnoreCase),
				Image = Swatch(Theme.FromArgbInt(category?.Color ?? 0)),
			};
			// The handler captures the occurrence and name of this opening and toggles that
			// category.
			item.Click += (_, _) => Run(L.T("Kategorisieren"), () => CalendarActions.ToggleCategoryAsync(_host!, occ, name));
			items.Add(item);
		}
		if (names.Count == 0)
		{
			items.Add(new ToolStripMenuItem(L.T("(keine Kategorien vorhanden)")) { Enabled = false });
		}
		items.Add(new ToolStripSeparator());
		// Removing all categories is only enabled when the event has any.
		var clear = new ToolStripMenuItem(L.T("Alle Kategorien entfernen")) { Enabled = occ.Event.Categories.Count > 0 };
		clear.Click += (_, _) => Run(L.T("Kategorisieren"), () => CalendarActions.ClearCategoriesAsync(_host!, occ));
		items.Add(clear);
	}

	/// <summary>Füllt das Menü für das Ziel des Verschiebens bzw. Kopieren der Termine.</summary>
	void FillCalendarTargets(ToolStripItemCollection items, CalendarOccurrence? occ, bool move)
	{
		// The items are copied out before Clear so they can be disposed afterwards.
		var old = items.Cast<ToolStripItem>().ToList();
		items.Clear();
		foreach (var item in old)
		{
			item.Image?.Dispose();
			item.Dispose();
		}
		// The full target list is used when the toggle is on or when the restricted list is empty.
		bool all = _targetsAll || !CalendarCopying.Targets(_calendars, occ!.Event, false).Any();
		var targets = CalendarCopying.Targets(_calendars, occ!.Event, all);
		// The account name is appended only when targets span more than one account.
		bool multipleAccounts = targets.Select(f => f.AccountId).Distinct().Count() > 1;
		foreach (var folder in targets)
		{
			var item = new ToolStripMenuItem(multipleAccounts && _accounts.TryGetValue(folder.AccountId, out var account)
				? folder.Name + " (" + account.DisplayName + ")" : folder.Name)
			{
				Image = Swatch(_folderColors.TryGetValue(folder.Id, out var c) ? c : Theme.Accent),
			};
			// Copied to a local variable so each click handler refers to its own folder.
			var target = folder;
			item.Click += (_, _) => Run(move ? L.T("In Kalender verschieben") : L.T("In Kalender kopieren"),
				() => CalendarActions.CopyToCalendarAsync(this, _host!, occ!, target, move));
			items.Add(item);
		}
		if (targets.Count == 0)
		{
			items.Add(new ToolStripMenuItem(L.T("(keine weiteren Kalender)")) { Enabled = false });
		}
		if (CalendarCopying.HasHiddenTargets(_calendars, occ!.Event))
		{
			items.Add(new ToolStripSeparator());
			var more = new ToolStripMenuItem(L.T("Alle Kalender")) { Checked = all };
			more.Click += (_, _) =>
			{
				// Flipping the shared toggle and rebuilding keeps the submenu open with the other
				// list.
				_targetsAll = !all;
				FillCalendarTargets(items, occ, move);
				(move ? mnuMoveTo : mnuCopyTo).ShowDropDown();
			};
			items.Add(more);
		}
	}

	void ddCategorize_DropDownOpening(object? sender, EventArgs e)
	{
		FillCategoryItems(ddCategorize.DropDownItems, SelectedOccurrence);
	}

	void cmsEvent_Opening(object? sender, CancelEventArgs e)
	{
		// Tells whether the menu was opened on the calendar view or on the result list, since both
		// use it.
		bool inCalendar = (object?)cmsEvent.SourceControl == calendarView;
		var occ = SelectedOccurrence;
		bool hasEvent = occ != null;
		// Event commands are hidden when no event is selected; new-here items only appear in the
		// calendar, where a time can be selected.
		mnuOpen.Visible = mnuDelete.Visible = mnuSep1.Visible = mnuCategorize.Visible = mnuShowAs.Visible =
			mnuMoveTo.Visible = mnuCopyTo.Visible = hasEvent;
		mnuSep2.Visible = hasEvent && inCalendar;
		mnuNewAppointmentHere.Visible = mnuNewMeetingHere.Visible = inCalendar;
		if (hasEvent)
		{
			FillCategoryItems(mnuCategorize.DropDownItems, occ);
			FillCalendarTargets(mnuMoveTo.DropDownItems, occ, move: true);
			FillCalendarTargets(mnuCopyTo.DropDownItems, occ, move: false);
			var showAs = occ!.Event.ShowAs;
			mnuShowAsFree.Checked = showAs == ShowAs.Free;
			mnuShowAsTentative.Checked = showAs == ShowAs.Tentative;
			mnuShowAsBusy.Checked = showAs == ShowAs.Busy;
			mnuShowAsOof.Checked = showAs == ShowAs.OutOfOffice;
			mnuShowAsElsewhere.Checked = showAs == ShowAs.WorkingElsewhere;
		}
		// With no event in the result list the menu would be empty, so opening is cancelled.
		if (!hasEvent && !inCalendar)
		{
			e.Cancel = true;
		}
	}

	void mnuShowAs_Click(object? sender, EventArgs e)
	{
		var occ = SelectedOccurrence;
		if (occ == null)
		{
			return;
		}
		// The clicked item decides the value; mnuShowAsBusy and any other sender give Busy.
		ShowAs value = sender == mnuShowAsFree ? ShowAs.Free
			: sender == mnuShowAsTentative ? ShowAs.Tentative
			: sender == mnuShowAsOof ? ShowAs.OutOfOffice
			: sender == mnuShowAsElsewhere ? ShowAs.WorkingElsewhere
			: ShowAs.Busy;
		Run(L.T("Anzeigen als"), () => CalendarActions.SetShowAsAsync(_host!, occ, value));
	}

	void mnuCopyItem_Click(object? sender, EventArgs e)
	{
		CopySelection();
	}

	/// <summary>Die markierten Termine; mehrere Vorkommen desselben (Serien-)Eintrags zählen einmal.</summary>
	List<CalendarEvent> SelectedEvents()
	{
		IEnumerable<CalendarEvent> events = !lvSearch.Visible
			? calendarView.SelectedOccurrences.Select(o => o.Event)
			: lvSearch.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).OfType<CalendarEvent>();
		// Several selected occurrences of one series give its event once, keeping the first.
		return events.GroupBy(e => e.Id).Select(g => g.First()).ToList();
	}

	/// <summary>Kopiert die markierten Termine in die Zwischenablage (Format ICS und Text).</summary>
	void CopySelection()
	{
		var events = SelectedEvents();
		if (events.Count == 0)
		{
			return;
		}
		try
		{
			// Puts both the ICS file form and a text form of the events on the clipboard.
			ClipboardCommands.Copy(ItemClipboard.EventFiles(events), ItemClipboard.EventsAsText(events));
		}
		catch (Exception ex)
		{
			Program.ShowError(L.T("Kopieren"), ex);
		}
	}

	/// <summary>Zugriff auf die Dienste der Sitzung des Hauptfensters.</summary>
	readonly struct ProfileSessionAccessor
	{
		/// <summary>
		/// The host is held, and Session is read on every property access.
		/// </summary>
		readonly MainForm _host;

		public ProfileSessionAccessor(MainForm host)
		{
			_host = host;
		}

		public ItemService Items => _host.Session.Items;

		public MailService Mail => _host.Session.Mail;

		public AccountService Accounts => _host.Session.Accounts;

		public IMailStore Store => _host.Session.Store;
	}
}
