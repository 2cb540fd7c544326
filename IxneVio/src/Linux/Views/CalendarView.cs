/*
 * Calendar module view. One CalendarModel feeds the day header, the all-day band, the time grid
 * and the month grid, and the model's request events call back into this view to open, create,
 * move or zoom in on appointments. AttachAsync has to run first: it stores the session and owner,
 * loads options, registers reloading and shows today as a work week. Until then ShowDateAsync and
 * the proposal and go-to actions return early, and the Session and Owner properties throw
 * InvalidOperationException. Every navigation ends in ShowDateAsync, which rebuilds the displayed
 * days and loads their occurrences. ApplyOccurrences then filters those occurrences by the search
 * text and updates the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Common;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Kalendermodul: Menüband (neuer Termin, zurück, heute, weiter, Tag/Arbeitswoche/Woche/Monat), darunter die
/// Tageskopfzeile, das Band der ganztägigen Termine und das Zeitraster, in der Monatsansicht das Monatsraster.
/// </summary>
public sealed class CalendarView : UserControl, IModuleView
{
    /// <summary>Die Grundfarben, die für Kalender und Kategorien angeboten werden.</summary>
    public static IEnumerable<string> BasicColors => CalendarLayout.Palette.Select(c => $"#{c & 0xFFFFFF:X6}");

    /// <summary>
    /// This single model is shared by all four child views. The constructor assigns it to each of
    /// them and subscribes to its events.
    /// </summary>
    private readonly CalendarModel _model = new();
    private readonly CalendarDayHeader _dayHeader = new();
    private readonly CalendarAllDayBand _allDayBand = new();
    private readonly CalendarTimeGrid _timeGrid = new();
    private readonly CalendarMonthGrid _monthGrid = new();
    /// <summary>
    /// With horizontal scrolling disabled, the time grid is laid out to the viewport width and only
    /// scrolls vertically.
    /// </summary>
    private readonly ScrollViewer _timeScroll = new() { HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled };
    /// <summary>
    /// The header and the all-day band dock at the top, and the scrolling time grid fills the rest.
    /// The whole panel is hidden in the month span.
    /// </summary>
    private readonly DockPanel _weekPanel = new();
    private readonly TextBlock _title = new() { FontSize = 18, FontWeight = FontWeight.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0) };
    /// <summary>
    /// ShowDateAsync uses this map to give the button of the current span the "checked" class.
    /// </summary>
    private readonly Dictionary<CalendarSpan, RibbonButton> _spanButtons = new();
    private ProfileSession? _session;
    private Window? _owner;
    private AppOptions _options = new();
    private List<FolderItem> _calendars = new();
    /// <summary>
    /// Holds every occurrence loaded for the displayed range, unfiltered, so a new search text can
    /// be applied without reloading.
    /// </summary>
    private List<CalendarOccurrence> _all = new();
    private string _search = string.Empty;
    private string _status = string.Empty;
    /// <summary>
    /// The automatic scroll to the start of the working day happens only once per view, the first
    /// time a non-month span is shown. After that, navigation keeps the user's scroll position.
    /// </summary>
    private bool _scrolled;

    public CalendarView()
    {
        var ribbon = new StackPanel { Orientation = Orientation.Horizontal };
        // Localizes the label, wires the click and appends the button, so the order of calls below
        // is the ribbon's left-to-right order.
        RibbonButton Add(Symbol symbol, string text, Action click)
        {
            var button = new RibbonButton { Symbol = symbol, Text = L.T(text) };
            button.Click += (_, _) => click();
            ribbon.Children.Add(button);
            return button;
        }
        Add(Symbol.CalendarAdd, "Neuer Termin", NewItem);
        ribbon.Children.Add(new RibbonSeparator());
        Add(Symbol.ChevronLeft, "Zurück", () => _ = NavigateAsync(-1));
        Add(Symbol.CalendarToday, "Heute", () => _ = ShowDateAsync(DateTime.Today));
        Add(Symbol.ChevronRight, "Weiter", () => _ = NavigateAsync(1));
        ribbon.Children.Add(new RibbonSeparator());
        _spanButtons[CalendarSpan.Day] = Add(Symbol.CalendarDay, "Tag", () => _ = SetSpanAsync(CalendarSpan.Day));
        _spanButtons[CalendarSpan.WorkWeek] = Add(Symbol.CalendarWorkWeek, "Arbeitswoche", () => _ = SetSpanAsync(CalendarSpan.WorkWeek));
        _spanButtons[CalendarSpan.Week] = Add(Symbol.CalendarWeekNumbers, "Woche", () => _ = SetSpanAsync(CalendarSpan.Week));
        _spanButtons[CalendarSpan.Month] = Add(Symbol.CalendarMonth, "Monat", () => _ = SetSpanAsync(CalendarSpan.Month));
        ribbon.Children.Add(new RibbonSeparator());
        Add(Symbol.CalendarCheckmark, "Offene Terminvorschläge", () => _ = ShowProposalsAsync());
        // The title is added after all buttons, so it sits at the right end of the ribbon.
        ribbon.Children.Add(_title);

        var commandBar = new Border { Child = ribbon, Padding = new Thickness(4, 2), BorderThickness = new Thickness(0, 0, 0, 1) };
        // Resource observables keep the background and border brushes in step with the current
        // theme resources.
        commandBar.Bind(Border.BackgroundProperty, commandBar.GetResourceObservable("DcRibbon"));
        commandBar.Bind(Border.BorderBrushProperty, commandBar.GetResourceObservable("DcBorder"));
        DockPanel.SetDock(commandBar, Dock.Top);

        DockPanel.SetDock(_dayHeader, Dock.Top);
        DockPanel.SetDock(_allDayBand, Dock.Top);
        _timeScroll.Content = _timeGrid;
        _weekPanel.Children.Add(_dayHeader);
        _weekPanel.Children.Add(_allDayBand);
        _weekPanel.Children.Add(_timeScroll);

        var root = new DockPanel();
        root.Children.Add(commandBar);
        // The week panel and the month grid overlap in one Panel. ShowDateAsync toggles their
        // IsVisible so that only one of them shows.
        root.Children.Add(new Panel { Children = { _weekPanel, _monthGrid } });
        Content = root;

        _dayHeader.Model = _model;
        _allDayBand.Model = _model;
        _timeGrid.Model = _model;
        _monthGrid.Model = _model;
        _model.Activated += occurrence => _ = OpenAsync(occurrence);
        _model.NewRequested += (start, end, allDay) => _ = NewAsync(start, end, allDay);
        // The span is switched to Day before ShowDateAsync, so the range it builds is the single
        // clicked day.
        _model.DayRequested += day => { _model.Span = CalendarSpan.Day; _ = ShowDateAsync(day); };
        // The resized flag is not used; the new start and end are passed on as they are.
        _model.MoveRequested += (occurrence, start, end, resized) => _ = MoveAsync(occurrence, start, end);
    }

    /// <summary>The module's shortcuts: the main window hands it every key while it is shown, wherever the focus is.</summary>
    public async void HandleKey(Avalonia.Input.KeyEventArgs e)
    {
        // Looks up the action id bound to this key chord in the calendar scope. Any unbound key
        // yields null and is left unhandled.
        Task? action = ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Calendar) switch
        {
            "Calendar.Today" => ShowDateAsync(DateTime.Today),
            "Calendar.GoTo" => GoToDateAsync(),
            "Calendar.Day" => SetSpanAsync(CalendarSpan.Day),
            "Calendar.WorkWeek" => SetSpanAsync(CalendarSpan.WorkWeek),
            "Calendar.Week" => SetSpanAsync(CalendarSpan.Week),
            "Calendar.Month" => SetSpanAsync(CalendarSpan.Month),
            _ => null
        };
        if (action is null) return;
        // Handled is set before the first await, because after awaiting, the key event has already
        // finished routing.
        e.Handled = true;
        await action;
    }

    public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Calendar);

    /// <summary>
    /// Reads the setting loaded in AttachAsync; before that it comes from a default AppOptions.
    /// </summary>
    public int SearchFields => _options.CalendarSearchFields;

    public string Status => _status;

    /// <summary>
    /// Throws until AttachAsync has stored a session.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    private Window Owner => _owner ?? throw new InvalidOperationException();

    public async Task AttachAsync(ProfileSession session, Window owner)
    {
        _session = session;
        _owner = owner;
        // Options must be loaded before the model settings and before the first ShowDateAsync,
        // because the days and new-appointment ranges are computed from them.
        _options = await AppOptions.LoadAsync(session.Store);
        _model.SlotMinutes = CalendarLayout.SlotMinutes(_options);
        _model.WorkStart = _options.WorkDayStartHour;
        _model.WorkEnd = _options.WorkDayEndHour;
        _model.WorkDays = _options.WorkDays;
        // Reloads whenever events or calendar folders change.
        new ModuleRefresher(this, session,
            c => c.Collection == Collections.Events.Name || c.Collection == Collections.Folders.Name, ReloadAsync);
        // ApplyOccurrences only pushes the status while the view is visible, so the last status is
        // pushed again whenever the view becomes visible.
        PropertyChanged += (_, e) =>
        {
            if (e.Property == IsVisibleProperty && IsVisible)
                (_owner as MainWindow)?.SetStatus(_status);
        };
        // The initial span has to be set before ShowDateAsync computes the days.
        _model.Span = CalendarSpan.WorkWeek;
        await ShowDateAsync(DateTime.Today);
    }

    public void Search(string text)
    {
        // Null counts as an empty search, and because the text is trimmed, whitespace-only input
        // clears the filter.
        _search = text?.Trim() ?? string.Empty;
        ApplyOccurrences();
    }

    public void NewItem()
    {
        // The new range starts from the first displayed day, or from the model date when there is
        // no range. It is computed together with the current time and the options.
        var (start, end) = CalendarLayout.NewRange(_model.Range?.Start.Date ?? _model.Date, DateTime.Now, _options);
        _ = NewAsync(start, end, false);
    }

    public void SetSearchFields(int fields)
    {
        // Does nothing before AttachAsync or when the value is unchanged. The save is not awaited.
        if (_session is null || fields == _options.CalendarSearchFields)
            return;
        _options.CalendarSearchFields = fields;
        _ = _options.SaveAsync(Session.Store);
    }

    /// <summary>Zeigt den Termin mit dieser Id: springt zu seinem Tag und wählt ihn aus.</summary>
    public async Task ShowItemAsync(string eventId)
    {
        var ev = await Session.Items.GetEventAsync(eventId);
        if (ev is null)
            return;
        // Jumps to the event's start date in local time, then selects from the freshly loaded
        // occurrences. For a series, the first matching occurrence in Occurrences order is
        // selected.
        await ShowDateAsync(CalendarEditing.LocalOf(ev.StartUtc, ev.AllDay).Date);
        _model.Select(_model.Occurrences.FirstOrDefault(o => o.Event.Id == eventId));
    }

    /// <summary>
    /// Fragt vor dem Löschen einer Besprechung, ob die Teilnehmer beziehungsweise der Organisator eine Absage
    /// erhalten. False heißt: abgebrochen.
    /// </summary>
    public static async Task<bool> ConfirmMeetingDeleteAsync(Window owner, ProfileSession session, CalendarEvent ev)
    {
        // A plain appointment needs no reply, so deletion goes ahead without a dialog.
        if (!ev.IsMeeting) return true;
        string caption = L.T("Kalender");
        // When the server manages the meeting, no CANCEL or REPLY is sent from here.
        bool serverManaged = await CalendarEditing.IsServerManagedAsync(session, ev);
        if (ev.MyResponse == AttendeeResponse.Organizer)
        {
            // For a server-managed meeting the organizer only confirms; this method itself sends
            // nothing.
            if (serverManaged)
                return await Dialogs.ConfirmAsync(owner, caption,
                    L.T("Besprechung „{0}“ löschen? Die Teilnehmer erhalten eine Absage.", CalendarEditing.SubjectOf(ev)));
            int answer = await new DialogWindow(caption,
                L.T("Besprechung „{0}“ löschen.\n\nAbsage an die Teilnehmer senden?", CalendarEditing.SubjectOf(ev)),
                [L.T("Ja"), L.T("Nein"), L.T("Abbrechen")]).ShowDialog<int>(owner);
            // The dialog returns button indices 0, 1 and 2. A negative value or 2 (Abbrechen)
            // cancels, 0 sends CANCEL, and 1 deletes without any message.
            if (answer is < 0 or 2) return false;
            if (answer == 0) await CalendarEditing.SendAsync(session, ev, "CANCEL");
            return true;
        }
        // Already declined invitations, or those without an organizer address, are deleted without a reply.
        if (ev.MyResponse != AttendeeResponse.Declined && ev.OrganizerAddress.Length > 0)
        {
            // Asks an attendee who has not declined and knows the organizer's address whether to
            // send a decline. The answers map as in the organizer dialog.
            int answer = await new DialogWindow(caption,
                L.T("Besprechung „{0}“ löschen.\n\nDem Organisator eine Absage senden?", CalendarEditing.SubjectOf(ev)),
                [L.T("Ja"), L.T("Nein"), L.T("Abbrechen")]).ShowDialog<int>(owner);
            if (answer is < 0 or 2) return false;
            if (answer == 0)
            {
                // The decline is recorded through Items first, and a REPLY follows only when the
                // server does not manage the meeting.
                await session.Items.RespondAsync(ev, AttendeeResponse.Declined);
                if (!serverManaged) await CalendarEditing.SendAsync(session, ev, "REPLY");
            }
        }
        return true;
    }

    /// <summary>Zeigt die offenen Terminvorschläge zum Bestätigen oder Verwerfen.</summary>
    private async Task ShowProposalsAsync()
    {
        if (_session is null)
            return;
        // Waits for the modal window to close before reloading.
        await new MeetingProposalsWindow(Session).ShowDialog(Owner);
        // Bestätigte Vorschläge können Termine ändern – neu laden.
        await ReloadAsync();
    }

    /// <summary>Zu Datum / Suche beenden: leert die Suche und zeigt den gewählten Tag.</summary>
    private async Task GoToDateAsync()
    {
        if (_session is null)
            return;
        // Empties the main window's search box while a search is active. The filter is also
        // cleared directly below.
        if (_search.Length > 0 && _owner is MainWindow main)
            main.SearchBox.Text = string.Empty;
        Search(string.Empty);
        // The picker starts at the current date. Cancelling leaves the view on its date, but the
        // search stays cleared.
        if (await DatePickerWindow.PickAsync(Owner, L.T("Zu Datum"), _model.Date) is { } day)
            await ShowDateAsync(day);
    }

    /// <summary>
    /// A direction of -1 or 1 is turned into the previous or next date for the current span by
    /// CalendarLayout.Navigate.
    /// </summary>
    private Task NavigateAsync(int direction) => ShowDateAsync(CalendarLayout.Navigate(_model.Span, _model.Date, direction));

    private Task SetSpanAsync(CalendarSpan span)
    {
        // The span is set first, because ShowDateAsync computes the days from it.
        _model.Span = span;
        return ShowDateAsync(_model.Date);
    }

    /// <summary>
    /// Reloading keeps the current date and span.
    /// </summary>
    private Task ReloadAsync() => ShowDateAsync(_model.Date);

    private async Task ShowDateAsync(DateTime date)
    {
        if (_session is null)
            return;
        try
        {
            // Strips the time of day, so the model always holds midnight.
            _model.Date = date.Date;
            _model.Days = CalendarLayout.Days(_model.Span, _model.Date, _options.FirstDayOfWeek, _options.WorkDays);
            _title.Text = CalendarLayout.Title(_model.Span, _model.Date, _model.Days);
            bool month = _model.Span == CalendarSpan.Month;
            _monthGrid.IsVisible = month;
            _weekPanel.IsVisible = !month;
            foreach (var (span, button) in _spanButtons)
                button.Classes.Set("checked", span == _model.Span);

            // Hidden calendar folders are left out of loading and out of the color map.
            _calendars = (await Session.Items.GetFoldersAsync(FolderKind.Calendar)).Where(f => f.IsVisible).ToList();
            // Each calendar's color is computed from the folder and its position among the visible
            // calendars.
            var colors = _calendars.Select((f, i) => (f.Id, Color: CalendarLayout.CalendarColor(f, i)))
                .ToDictionary(x => x.Id, x => x.Color);
            var categories = await Session.Items.GetCategoriesAsync();
            // The int color is reinterpreted bit for bit as ARGB for Color.FromUInt32; unchecked
            // lets negative values, those with alpha at 0x80 or above, convert.
            _model.ColorOf = o => Color.FromUInt32(unchecked((uint)CalendarLayout.EventColor(o.Event, categories, colors)));
            var from = _model.Days[0].ToUniversalTime();
            // The range runs from midnight of the first day to midnight after the last day, both
            // in UTC. For Monday to Friday it ends at Saturday 00:00 local time.
            var to = _model.Days[^1].AddDays(1).ToUniversalTime();
            _all = await Session.Items.GetOccurrencesAsync(_calendars.Select(f => f.Id), from, to);
            ApplyOccurrences();
            if (!_scrolled && !month)
            {
                _scrolled = true;
                // Posting at Loaded priority sets the offset after layout. With WorkStart 8 and an
                // HourHeight of 48, the offset is 376, which leaves 8 pixels above the start of
                // the working day.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    _timeScroll.Offset = new Vector(0, Math.Max(0, _model.WorkStart * _model.HourHeight - 8)),
                    Avalonia.Threading.DispatcherPriority.Loaded);
            }
        }
        catch (Exception ex)
        {
            // Errors from any step, including the item store, are logged. They are only shown as a
            // dialog once an owner window exists.
            Log.Error("Kalender laden", ex);
            if (_owner is not null) await Dialogs.ErrorAsync(Owner, L.T("Kalender"), ex);
        }
    }

    private void ApplyOccurrences()
    {
        // An empty search reuses the full list. Otherwise an occurrence stays when its subject or
        // location contains the text, ignoring case under the current culture.
        var shown = _search.Length == 0 ? _all
            : _all.Where(o => Contains(o.Event.Subject) || Contains(o.Event.Location)).ToList();
        _model.SetOccurrences(shown);
        // The count is taken from the filtered list, so it reflects the search.
        _status = L.T("{0} Termine", shown.Count);
        if (IsVisible) (_owner as MainWindow)?.SetStatus(_status);

        bool Contains(string? text) => text?.Contains(_search, StringComparison.CurrentCultureIgnoreCase) == true;
    }

    private async Task NewAsync(DateTime start, DateTime end, bool allDay)
    {
        try
        {
            // New appointments always go into the default calendar folder.
            var calendar = await Session.Items.GetDefaultFolderAsync(FolderKind.Calendar);
            if (calendar is null)
            {
                await Dialogs.InfoAsync(Owner, L.T("Kalender"), L.T("Es ist noch kein Kalender vorhanden. Bitte zuerst einen Kalender anlegen."));
                return;
            }
            var ev = CalendarEditing.NewEvent(calendar, start, end, allDay, _options);
            // Opens non-modally as a single appointment, with the event as both the edited item
            // and the master, and no occurrence start.
            new AppointmentWindow(Session, _options, ev, AppointmentEditMode.Single, ev, null, true).Show(Owner);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Neuer Termin"), ex);
        }
    }

    private async Task OpenAsync(CalendarOccurrence occurrence)
    {
        try
        {
            // Reloads the event by id, because the occurrence in the model may be out of date. A
            // deleted event only produces an info message.
            var ev = await Session.Items.GetEventAsync(occurrence.Event.Id);
            if (ev is null)
            {
                await Dialogs.InfoAsync(Owner, L.T("Kalender"), L.T("Der Termin ist nicht mehr vorhanden."));
                return;
            }
            var mode = AppointmentEditMode.Single;
            var edit = ev;
            CalendarEvent master = ev;
            // Both locally stored series and occurrences delivered as such ask whether to open one
            // occurrence or the whole series.
            if (CalendarEditing.IsLocalSeries(ev) || ev.IsOccurrence)
            {
                int choice = await new DialogWindow(L.T("Serientermin öffnen"),
                    L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie öffnen?", CalendarEditing.SubjectOf(ev)),
                    [L.T("Nur dieses Vorkommen"), L.T("Die ganze Serie"), L.T("Abbrechen")]).ShowDialog<int>(Owner);
                // Choice 1 edits the series. Choice 0 edits one occurrence: a local series gets a
                // new exception for this occurrence's start and end, while an occurrence from the
                // server is edited as loaded.
                if (choice is < 0 or 2) return;
                if (choice == 1) mode = AppointmentEditMode.Series;
                else
                {
                    mode = AppointmentEditMode.Occurrence;
                    if (CalendarEditing.IsLocalSeries(ev))
                        edit = CalendarEditing.CreateException(ev, occurrence.StartUtc, occurrence.EndUtc);
                }
            }
            // The master is always the loaded event, and the occurrence start tells the window
            // which instance was opened.
            new AppointmentWindow(Session, _options, edit, mode, master, occurrence.StartUtc, false).Show(Owner);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Termin öffnen"), ex);
        }
    }

    private async Task MoveAsync(CalendarOccurrence occurrence, DateTime start, DateTime end)
    {
        try
        {
            // CalendarMoving performs the move and asks these callbacks for decisions. In each
            // callback a null answer stands for cancelling.
            await CalendarMoving.MoveAsync(Session, occurrence, start, end, new CalendarMoveQuestions
            {
                RefusedAsync = (block, calendar) => Dialogs.InfoAsync(Owner, L.T("Kalender"),
                    block == CalendarMoveBlock.ReadOnlyCalendar
                        ? L.T("In den Kalender „{0}“ können keine Termine eingetragen werden.", calendar)
                        : L.T("Besprechungen, zu denen Sie eingeladen wurden, kann nur der Organisator verschieben.")),
                AskUpdateAsync = async ev =>
                {
                    // For a server-managed meeting the answer is true (save) or null (cancel),
                    // never false.
                    if (await CalendarEditing.IsServerManagedAsync(Session, ev))
                        return await Dialogs.ConfirmAsync(Owner, L.T("Kalender"), L.T(
                            "Die Besprechung „{0}“ wurde geändert. Microsoft 365 benachrichtigt die Teilnehmer beim Speichern automatisch.",
                            CalendarEditing.SubjectOf(ev))) ? true : null;
                    int choice = await new DialogWindow(L.T("Kalender"), L.T(
                        "Die Besprechung „{0}“ wurde geändert. Aktualisierung an die Teilnehmer senden?", CalendarEditing.SubjectOf(ev)),
                        [L.T("Speichern und senden"), L.T("Nur speichern"), L.T("Abbrechen")]).ShowDialog<int>(Owner);
                    // Maps the buttons: 0 saves and sends, 1 only saves, and anything else,
                    // including closing the window, gives null.
                    return choice switch { 0 => true, 1 => false, _ => (bool?)null };
                },
                AskWholeSeriesAsync = async ev =>
                {
                    int choice = await new DialogWindow(L.T("Serientermin verschieben"),
                        L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie ändern?", CalendarEditing.SubjectOf(ev)),
                        [L.T("Nur dieses Vorkommen"), L.T("Die ganze Serie"), L.T("Abbrechen")]).ShowDialog<int>(Owner);
                    // Index 0 means this occurrence only (false), index 1 the whole series (true),
                    // and anything else gives null.
                    return choice switch { 0 => false, 1 => true, _ => (bool?)null };
                },
                AskCopiesAsync = question => Dialogs.ConfirmAsync(Owner, L.T("Kopien des Termins"), question)
            });
            // Reloads after every completed call, including one the user cancelled, so the model
            // drops any position left over from dragging.
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Termin verschieben"), ex);
        }
    }
}
