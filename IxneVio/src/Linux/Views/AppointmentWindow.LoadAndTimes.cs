/*
 * Wires up the appointment editor window, fills its controls from a calendar event once the window
 * opens, and keeps times, calendar choice, invitation buttons and title consistent while the user
 * edits. The constructor only stores the session, event and edit mode and attaches handlers;
 * LoadAsync runs on Opened, fills everything, then clears _loading and calls UpdateMode. Most
 * handlers return early while _loading is set, and SetPickers and RefreshLocationsAsync set it
 * temporarily so their own control writes don't retrigger them. _duration holds the span between
 * start and end, so moving the start also moves the end.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AppointmentWindow : Window
{
    /// <summary>
    /// Handlers are attached here but no data is loaded until Opened fires. _meeting is true if the
    /// caller asked for a meeting or the event already is one.
    /// </summary>
    public AppointmentWindow(ProfileSession session, AppOptions options, CalendarEvent ev, AppointmentEditMode mode, CalendarEvent master, DateTime? occurrenceStartUtc, bool isNew, bool meeting = false) : this()
    {
        _session = session;
        _options = options;
        _event = ev;
        _mode = mode;
        _master = master;
        _occurrenceStartUtc = occurrenceStartUtc;
        _isNew = isNew;
        _meeting = meeting || ev.IsMeeting;
        UiText.Apply(this);
        RequiredBox.PlaceholderText = L.T(RequiredBox.PlaceholderText);
        OptionalBox.PlaceholderText = L.T(OptionalBox.PlaceholderText);
        Editor.PlaceholderText = L.T("Beschreibung");
        Editor.AutoEmoji = options.AutoEmoji;
        Editor.SetShortcuts(default(KeyChord), KeyChord.Parse("Ctrl+S"), KeyChord.Parse("Ctrl+P"), default(KeyChord), default(KeyChord), default(KeyChord));
        WireRibbon();
        WireFormatBar();
        WireEditor();
        RecurrenceLink.Click += async (_, _) => await EditRecurrenceAsync();
        MapsButton.Click += (_, _) => OpenMaps();
        // The location box is watched through its Text property; changes made while _loading is
        // set, such as RefreshLocationsAsync restoring the typed text, don't update the maps
        // button.
        LocationBox.PropertyChanged += (_, e) => { if (e.Property == ComboBox.TextProperty && !_loading) UpdateMaps(); };
        OnlineBox.SelectionChanged += (_, _) => OnlineChanged();
        OnlineUrlBox.TextChanged += (_, _) => { if (!_loading) UpdateOnline(); };
        OnlineLinkButton.Click += async (_, _) => await OnlineLinkAsync();
        AllDayBox.IsCheckedChanged += (_, _) => AllDayChanged();
        StartDate.SelectedDateChanged += (_, _) => StartChanged();
        StartTime.SelectedTimeChanged += (_, _) => StartChanged();
        EndDate.SelectedDateChanged += (_, _) => EndChanged();
        EndTime.SelectedTimeChanged += (_, _) => EndChanged();
        CalendarBox.SelectionChanged += (_, _) => CalendarChanged();
        // Toggling the checkbox refills the calendar list and keeps the current choice if it is
        // still in the new list.
        AllCalendarsBox.IsCheckedChanged += (_, _) =>
        {
            if (_loading) return;
            FillCalendars(CalendarBox.SelectedItem as CalendarChoice);
            UpdateMode();
        };
        MoreCalendarsLink.Click += (_, _) => ShowMoreCalendars();
        SubjectBox.TextChanged += (_, _) => UpdateTitle();
        RequiredBox.Changed += (_, _) => AttendeesChanged();
        OptionalBox.Changed += (_, _) => AttendeesChanged();
        KeyDown += OnKeyDown;
        Closing += OnClosing;
        // Closing the window cancels any pending request that uses _meetCts.
        Closed += (_, _) => _meetCts?.Cancel();
        Opened += async (_, _) => await LoadAsync();
    }

    /// <summary>
    /// Throws InvalidOperationException when _session is null.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException();
    private bool IsReceived => !_isNew && CalendarEditing.IsReceivedInvitation(_event);
    private bool TimesEditable => CalendarEditing.TimesEditable(_event, _mode);
    private bool CanRecur => CalendarEditing.CanRecur(_event, _mode, _remote);
    private bool AllDay => AllDayBox.IsChecked == true;
    /// <summary>
    /// A SelectedIndex of -1 becomes provider value 0. The index is cast directly, so the combo
    /// items must follow the enum's order.
    /// </summary>
    private OnlineMeetingProvider SelectedOnline => (OnlineMeetingProvider)Math.Max(0, OnlineBox.SelectedIndex);
    private bool TeamsByServer => _remote && SelectedOnline == OnlineMeetingProvider.Teams;
    /// <summary>
    /// True for an existing remote event that already carries a Teams link.
    /// </summary>
    private bool TeamsFixed => _remote && _event.RemoteId != null && _event.OnlineMeetingProvider == OnlineMeetingProvider.Teams && _event.OnlineMeetingUrl.Length > 0;

    /// <summary>Das Google-Konto der Kalendermappe; sonst das erste angemeldete.</summary>
    private MailAccount? GoogleAccount
    {
        get
        {
            // For a new event the account comes from the chosen calendar folder, otherwise from
            // the event. The fallbacks are the first signed-in Google account, then the first at
            // all, and null if _googleAccounts is empty.
            string accountId = _isNew && CalendarBox.SelectedItem is CalendarChoice choice
                ? choice.Folder.AccountId
                : _event.AccountId;
            return _googleAccounts.FirstOrDefault(a => a.Id == accountId)
                ?? _googleAccounts.FirstOrDefault(GoogleAuth.IsSignedIn)
                ?? _googleAccounts.FirstOrDefault();
        }
    }
    private bool MeetByGoogle => SelectedOnline == OnlineMeetingProvider.GoogleMeet && GoogleAccount != null;

    private bool MeetByApi => MeetingApi.IsConfigured(SelectedOnline, Program.Settings);

    private bool MeetAutomatic => MeetByGoogle || MeetByApi;

    private bool HasAttendees => RequiredBox.HasContent || OptionalBox.HasContent;

    /// <summary>
    /// The order matters: FillFromEvent renders the attendees before RefreshLocationsAsync reads
    /// them, and _loading is cleared only after all filling so the handlers fired by it do nothing.
    /// The snapshots are taken after UpdateMode and capture the loaded state.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            _addressBook = new AddressBook(Session);
            await _addressBook.LoadAsync();
            // Both attendee boxes share one suggestion function over the loaded address book.
            RequiredBox.SuggestProvider = OptionalBox.SuggestProvider = text => _addressBook.Suggest(text);
            ShowAsBox.ItemsSource = Enum.GetValues<ShowAs>().Select(CalendarEditing.ShowAsText).ToList();
            FillFromEvent();
            await LoadBodyAsync();
            await RefreshLocationsAsync();
            await LoadCalendarsAsync();
            _googleAccounts = await GoogleMeet.AccountsAsync(Session, Program.Settings);
            await ShowCategoriesAsync();
            _loading = false;
            UpdateMode();
            _snapshot = Snapshot();
            _meetingSnapshot = MeetingSnapshot();
            _savedAttendees = _event.Attendees.ToList();
            if (_meeting && _isNew)
                RequiredBox.FocusInput();
            else
                SubjectBox.Focus();
        }
        catch (Exception ex)
        {
            // Clearing _loading on failure keeps the window responsive after the error dialog.
            _loading = false;
            await Dialogs.ErrorAsync(this, L.T("Termin laden"), ex);
        }
    }

    private void FillFromEvent()
    {
        CalendarEvent e = _event;
        SubjectBox.Text = e.Subject;
        LocationBox.Text = e.Location;
        // Clamps the provider to the combo's range: enum value 5 with three items selects index 2.
        OnlineBox.SelectedIndex = Math.Clamp((int)e.OnlineMeetingProvider, 0, OnlineBox.ItemCount - 1);
        OnlineUrlBox.Text = e.OnlineMeetingUrl;
        RenderAttendees(e.Attendees);
        AllDayBox.IsChecked = e.AllDay;
        DateTime start = CalendarEditing.LocalOf(e.StartUtc, e.AllDay);
        DateTime end = CalendarEditing.LocalOf(e.EndUtc, e.AllDay);
        // An all-day end at or before the start becomes one day after the start. A timed end
        // before the start is pulled back to the start, giving zero duration.
        if (e.AllDay && end <= start) end = start.AddDays(1);
        if (!e.AllDay && end < start) end = start;
        SetPickers(start, end, e.AllDay);
        // For example, 09:00 to 10:30 gives a _duration of 1.5 hours.
        _duration = end - start;
        StartTime.IsVisible = EndTime.IsVisible = !e.AllDay;
        ShowAsBox.SelectedIndex = Math.Clamp((int)e.ShowAs, 0, Enum.GetValues<ShowAs>().Length - 1);
        _reminders.AddRange(CalendarEditing.ReminderPresets);
        // A reminder value that isn't a preset, such as 7 minutes, is appended so it can still be
        // shown and selected.
        if (!_reminders.Contains(e.ReminderMinutes)) _reminders.Add(e.ReminderMinutes);
        ReminderBox.ItemsSource = _reminders.Select(CalendarEditing.ReminderText).ToList();
        ReminderBox.SelectedIndex = Math.Max(0, _reminders.IndexOf(e.ReminderMinutes));
        // Copying the pattern, including a new days-of-week list, means later changes to
        // _recurrence don't alter the event's own pattern object.
        _recurrence = ClonePattern(e.Recurrence);
        RecurrenceLink.Content = RecurrenceExpander.Describe(_recurrence);
        _private = e.IsPrivate;
        _importance = e.Importance;
        UpdateToggles();
        _categories = e.Categories.ToList();
    }

    private static RecurrencePattern? ClonePattern(RecurrencePattern? p)
        => p == null ? null : new RecurrencePattern
        {
            Frequency = p.Frequency,
            Interval = p.Interval,
            DaysOfWeek = p.DaysOfWeek.ToList(),
            DayOfMonth = p.DayOfMonth,
            Month = p.Month,
            Count = p.Count,
            EndDate = p.EndDate
        };

    /// <summary>
    /// Existing events list every calendar. New events list only visible folders unless the
    /// checkbox is on. If the previous selection drops out of the list, a new event falls back to
    /// the first choice and an existing one to no selection.
    /// </summary>
    private void FillCalendars(CalendarChoice? selected)
    {
        bool all = !_isNew || AllCalendarsBox.IsChecked == true;
        var choices = _calendarChoices.Where(c => all || c.Folder.IsVisible).ToList();
        CalendarBox.ItemsSource = choices;
        if (selected == null || !choices.Contains(selected))
            selected = _isNew ? choices.FirstOrDefault() : null;
        CalendarBox.SelectedItem = selected;
    }

    private void CalendarChanged()
    {
        // Only new events react. _remote follows the chosen calendar, and that choice is removed
        // from _extraCalendars.
        if (CalendarBox.SelectedItem is CalendarChoice c && _isNew)
        {
            _remote = c.Remote;
            _extraCalendars.Remove(c);
            if (!_loading) UpdateMode();
        }
    }

    private void UpdateMode()
    {
        // Recomputes visibility and enablement from the current state; it runs after loading and
        // after calendar changes.
        bool received = IsReceived;
        UpdateInvitationButtons();
        RespondGroup.IsVisible = received;
        AcceptButton.Classes.Set("active", received && _event.MyResponse == AttendeeResponse.Accepted);
        TentativeButton.Classes.Set("active", received && _event.MyResponse == AttendeeResponse.Tentative);
        DeclineButton.Classes.Set("active", received && _event.MyResponse == AttendeeResponse.Declined);
        DeleteButton.Text = _isNew ? L.T("Verwerfen") : L.T("Löschen");
        RequiredBox.IsEnabled = OptionalBox.IsEnabled = !received;
        RecurrenceButton.IsEnabled = RecurrenceLink.IsEnabled = CanRecur;
        foreach (Control c in new Control[] { StartDate, StartTime, EndDate, EndTime, AllDayBox })
            c.IsEnabled = TimesEditable;
        CalendarBox.IsEnabled = _isNew;
        AllCalendarsBox.IsVisible = _isNew && _calendarChoices.Any(c => !c.Folder.IsVisible);
        MoreCalendarsLink.IsVisible = _isNew && MoreCalendarChoices().Any();
        UpdateMoreCalendarsText();
        UpdateOnline();
        string? info = null;
        // The info text is chosen by priority: received invitation, series edited from an
        // occurrence, series, single occurrence, then a summary for an existing meeting. For
        // example, 3 attendees with 2 accepted and 1 declined gives counts 3, 2 and 1.
        if (received)
        {
            string organizer = _event.OrganizerName.Length > 0 ? _event.OrganizerName : _event.OrganizerAddress;
            info = L.T("Einladung von {0}. Ihre Antwort: {1}.", organizer, CalendarEditing.ResponseText(_event.MyResponse));
        }
        else if (_mode == AppointmentEditMode.Series && _event.IsOccurrence)
            info = L.T("Sie bearbeiten die ganze Serie. Beginn, Ende und Wiederholung der Serie können hier nicht geändert werden.");
        else if (_mode == AppointmentEditMode.Series)
            info = L.T("Sie bearbeiten die ganze Serie.");
        else if (_mode == AppointmentEditMode.Occurrence)
            info = L.T("Sie bearbeiten nur dieses Vorkommen der Serie.");
        else if (!_isNew && _event.Attendees.Count > 0)
            info = L.T("Besprechung mit {0} Teilnehmer(n): {1} angenommen, {2} abgelehnt.",
                _event.Attendees.Count,
                _event.Attendees.Count(a => a.Response == AttendeeResponse.Accepted),
                _event.Attendees.Count(a => a.Response == AttendeeResponse.Declined));
        InfoText.Text = info ?? string.Empty;
        InfoBar.IsVisible = info != null;
        UpdateTitle();
    }

    private void UpdateTitle()
    {
        // An empty or blank subject shows as "Unbenannt", and the suffix depends on whether any
        // attendees are entered.
        string subject = string.IsNullOrWhiteSpace(SubjectBox.Text) ? L.T("Unbenannt") : SubjectBox.Text.Trim();
        Title = subject + (HasAttendees ? L.T(" – Besprechung") : L.T(" – Termin"));
    }

    private void UpdateInvitationButtons()
    {
        bool received = IsReceived;
        // For an event that isn't a received invitation, exactly one of the send and invite
        // buttons is visible. For a received invitation both are hidden, and so is the group.
        SendInvitationButton.IsVisible = HasAttendees && !received;
        SendInvitationButton.Text = _isNew ? L.T("Einladung senden") : L.T("Aktualisierung senden");
        InviteButton.IsVisible = !HasAttendees && !received;
        InviteGroup.IsVisible = SendInvitationButton.IsVisible || InviteButton.IsVisible;
    }

    private void AttendeesChanged()
    {
        if (_loading) return;
        UpdateInvitationButtons();
        UpdateTitle();
        // The refresh is not awaited; it catches and logs its own errors.
        _ = RefreshLocationsAsync();
    }

    private async Task RefreshLocationsAsync()
    {
        try
        {
            // Choices come from the configured meeting locations plus the current attendee
            // addresses.
            List<string> choices = await LocationChoices.BuildAsync(
                Session, _options.MeetingSuggestions.Locations, RequiredBox.Items.Concat(OptionalBox.Items).Select(a => a.Address));
            string typed = LocationBox.Text;
            // Replacing ItemsSource can change the text, so the typed text is put back. _loading
            // is raised meanwhile and then restored, not cleared, so during LoadAsync it stays
            // set.
            bool old = _loading;
            _loading = true;
            LocationBox.ItemsSource = choices;
            LocationBox.Text = typed;
            _loading = old;
        }
        catch (Exception ex)
        {
            Log.Error("Ortsvorschläge", ex);
        }
    }

    private void UpdateToggles()
    {
        PrivateButton.Classes.Set("active", _private);
        HighButton.Classes.Set("active", _importance == Importance.High);
        LowButton.Classes.Set("active", _importance == Importance.Low);
    }

    private void SetPickers(DateTime start, DateTime end, bool allDay)
    {
        bool old = _loading;
        _loading = true;
        StartDate.SelectedDate = start.Date;
        StartTime.SelectedTime = start.TimeOfDay;
        // All-day ends are exclusive, so the end picker shows the day before. For example, a start
        // on day 3 and an end at 00:00 on day 5 shows day 4. The end is never shown before the
        // start date.
        DateTime last = allDay ? end.Date.AddDays(-1) : end;
        if (last < start.Date) last = start.Date;
        EndDate.SelectedDate = last.Date;
        EndTime.SelectedTime = last.TimeOfDay;
        _loading = old;
    }

    /// <summary>
    /// A missing date falls back to today, and all-day events ignore the time picker.
    /// </summary>
    private DateTime GetStart() => (StartDate.SelectedDate ?? DateTime.Today).Date
        + (AllDay ? TimeSpan.Zero : StartTime.SelectedTime ?? TimeSpan.Zero);

    /// <summary>
    /// For all-day events the day removed by SetPickers is added back, making the end exclusive
    /// again.
    /// </summary>
    private DateTime GetEnd() => AllDay
        ? (EndDate.SelectedDate ?? DateTime.Today).Date.AddDays(1)
        : (EndDate.SelectedDate ?? DateTime.Today).Date + (EndTime.SelectedTime ?? TimeSpan.Zero);

    private void StartChanged()
    {
        if (_loading) return;
        DateTime start = GetStart();
        // Moving the start keeps _duration, so the end shifts with it.
        SetPickers(start, start + _duration, AllDay);
    }

    private void EndChanged()
    {
        if (_loading) return;
        TimeSpan d = GetEnd() - GetStart();
        // A negative span is ignored, and the pickers are left as the user set them.
        if (d >= TimeSpan.Zero) _duration = d;
    }

    private void AllDayChanged()
    {
        // Time pickers are shown or hidden even while loading, since FillFromEvent sets the
        // checkbox.
        StartTime.IsVisible = EndTime.IsVisible = !AllDay;
        if (_loading) return;
        if (AllDay)
        {
            if (ShowAsBox.SelectedIndex == 2) ShowAsBox.SelectedIndex = 0;
            DateTime day = GetStart().Date;
            // Partial days round up with a minimum of one: 90 minutes becomes 1 day and 25 hours
            // becomes 2 days.
            int days = Math.Max(1, (int)Math.Ceiling(_duration.TotalDays));
            _duration = TimeSpan.FromDays(days);
            SetPickers(day, day + _duration, true);
        }
        else
        {
            if (ShowAsBox.SelectedIndex == 0) ShowAsBox.SelectedIndex = 2;
            DateTime day = GetStart().Date;
            // Switching back to timed starts at the configured workday hour, clamped to 0–23. The
            // length is the default appointment length, at least 5 minutes.
            DateTime start = day.AddHours(Math.Clamp(_options.WorkDayStartHour, 0, 23));
            _duration = TimeSpan.FromMinutes(Math.Max(5, _options.DefaultAppointmentMinutes));
            SetPickers(start, start + _duration, false);
        }
    }

    private async Task EditRecurrenceAsync()
    {
        // The dialog starts from the current pattern and start. A null result means it was
        // cancelled, and the pattern is kept.
        if (!CanRecur) return;
        RecurrenceResult? r = await new RecurrenceWindow(_recurrence, GetStart()).ShowDialog<RecurrenceResult?>(this);
        if (r == null) return;
        _recurrence = r.Pattern;
        RecurrenceLink.Content = RecurrenceExpander.Describe(_recurrence);
    }

    private async Task ShowCategoryMenuAsync()
    {
        // Each pick toggles that category in _categories and redraws the category display.
        MenuFlyout flyout = await CategoryMenu.BuildAsync(Session, _categories, async name =>
        {
            _categories = CategoryMenu.Toggle(_categories, name);
            await ShowCategoriesAsync();
        });
        flyout.ShowAt(CategorizeButton);
    }
}
