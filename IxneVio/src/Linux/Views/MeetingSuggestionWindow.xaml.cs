/*
 * A dialog for meeting suggestions, opened in one of two modes. The subject-and-recipients
 * constructor loads the stored defaults and generates suggestions right away. The settings-only
 * constructor edits a copy of the given options and hides the results and the Generate button.
 * Both constructors call Init, which wires the handlers and keeps Apply and Generate disabled.
 * LoadAsync runs once the window has opened: it fetches accounts, calendars and working hours,
 * fills the controls from options resolved against those hours, and only then sets _loaded and
 * enables the buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MeetingSuggestionWindow : Window
{
    /// <summary>Öffnet den Dialog ohne Vorvorschläge nur, um die Vorgaben zu ändern (Einstellungen); die Vorschau bleibt leer.</summary>
    public MeetingSuggestionWindow(ProfileSession session, MeetingSuggestionOptions options) : this()
    {
        _session = session;
        _settingsOnly = true;
        // Cloning keeps the caller's instance apart from _options, which the Options property
        // exposes.
        _options = options.Clone();
        Init();
        Title = L.T("Vorgaben für Terminvorschläge");
        ResultsPanel.IsVisible = false;
        GenerateButton.IsVisible = false;
        ApplyButton.Content = L.T("OK");
        // A single star column leaves only the settings column, since the results panel is hidden
        // in this mode.
        MainGrid.ColumnDefinitions = new ColumnDefinitions("*");
        Width = 600;
        MinWidth = 600;
    }

    readonly string _subject = string.Empty;
    readonly List<AddressInfo> _recipients = [];
    /// <summary>
    /// Each busy-calendar checkbox is paired with its calendar id; LoadAsync adds one pair per
    /// listed calendar.
    /// </summary>
    readonly List<(CheckBox Box, string Id)> _busy = [];
    readonly ObservableCollection<SlotEntry> _slots = [];

    MeetingSuggestionOptions _options = new();
    List<MeetingSlot> _shown = [];
    List<WeeklyHours> _hours = [];
    List<string> _locations = [];
    List<MeetingType> _types = [];
    readonly List<OnlineChoice> _kinds = OnlineChoice.All();

    public MeetingSuggestionWindow()
    {
        InitializeComponent();
    }

    public MeetingSuggestionWindow(ProfileSession session, string subject, List<AddressInfo> recipients) : this()
    {
        _session = session;
        _subject = subject;
        _recipients = recipients;
        Init();
        SubjectBox.Text = subject;
    }

    ProfileSession? _session;
    bool _settingsOnly;
    bool _loaded;
    bool _busyWorking;

    /// <summary>Vorauswahl plus Vorgaben – Inhalt des Dialogs, sobald er bestätigt wurde.</summary>
    public MeetingSuggestionOptions Options => _options;

    void Init()
    {
        UiText.Apply(this);
        SlotList.ItemsSource = _slots;
        GenerateButton.Click += async (_, _) => await GenerateAsync();
        ApplyButton.Click += async (_, _) => await ApplyAsync();
        CancelButton.Click += (_, _) => Close(null);
        TypesButton.Click += async (_, _) => await EditTypesAsync();
        LocationButton.Click += async (_, _) => await ToggleLocationAsync();
        PreviewButton.Click += async (_, _) => await PreviewAsync();
        SlotList.DoubleTapped += async (_, _) => await PreviewAsync();
        RemoveButton.Click += (_, _) => RemoveSelected();
        AddOneButton.Click += async (_, _) => await AddOneAsync();
        SlotList.SelectionChanged += (_, _) => UpdateSuggestionButtons();
        TypeBox.SelectionChanged += (_, _) => TypeChanged();
        LocationBox.PropertyChanged += (_, e) =>
        {
            if (e.Property == ComboBox.TextProperty)
                UpdateLocationButton();
        };
        // The buttons stay disabled until LoadAsync finishes; if loading fails or there is no
        // session, they are never enabled.
        ApplyButton.IsEnabled = GenerateButton.IsEnabled = false;
        UpdateLocationButton();
        UpdateSuggestionButtons();
        Opened += async (_, _) => await LoadAsync();
    }

    /// <summary>
    /// Throws for a window built with the parameterless constructor, where _session stays null.
    /// </summary>
    ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// <summary>Der Reihe nach von Sonntag bis Samstag – so stehen sie auch im Aufruf und in den gespeicherten Vorgaben (System.DayOfWeek).</summary>
    CheckBox[] DayBoxes => [SundayBox, MondayBox, TuesdayBox, WednesdayBox, ThursdayBox, FridayBox, SaturdayBox];

    /// <summary>Dauer-Liste am nächsten Wert (gespeicherte Vorgaben können außerhalb der Voreinstellungen liegen).</summary>
    void SelectDuration(int minutes)
    {
        // Picks the preset nearest to the stored value; with presets 30 and 60, 50 minutes selects
        // 60 (distance 10 against 20), and a tie keeps the earlier preset because OrderBy is
        // stable.
        DurationBox.SelectedIndex = Array.IndexOf(DurationValues, DurationValues.OrderBy(v => Math.Abs(v - minutes)).First());
    }

    async Task LoadAsync()
    {
        if (_session == null)
            return;
        List<MailAccount> accounts;
        List<FolderItem> calendars;
        FolderItem? defaultCalendar;
        try
        {
            AppOptions appOptions = await AppOptions.LoadAsync(_session.Store);
            _hours = await WorkHours.ForAppointmentsAsync(_session.Store, appOptions);
            // Settings mode keeps the options handed to the constructor; otherwise the stored
            // defaults replace _options.
            if (!_settingsOnly)
                _options = appOptions.MeetingSuggestions.Clone();
            accounts = (await _session.Accounts.GetAllAsync()).Where(a => a.Enabled).OrderBy(a => a.SortOrder).ToList();
            calendars = await _session.Items.GetFoldersAsync(FolderKind.Calendar);
            defaultCalendar = await _session.Items.GetDefaultCalendarAsync(null);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Terminvorschläge laden"), ex);
            return;
        }
        MeetingSuggestionOptions o = _options.Resolve(_hours);
        // Only enabled accounts are keyed here, so calendars of disabled accounts are dropped by
        // the filter below.
        Dictionary<string, string> names = accounts.ToDictionary(a => a.Id, a => a.Name);
        List<string> busyIds = MeetingSuggestions.BusyCalendarIds(o, calendars);
        // The first entry, with an empty id, stands for not entering the meeting in any calendar.
        List<Choice> targets = [new(string.Empty, L.T("(nicht eintragen)"))];
        foreach (FolderItem calendar in calendars.Where(c => names.ContainsKey(c.AccountId))
            .OrderBy(c => accounts.FindIndex(a => a.Id == c.AccountId))
            .ThenBy(c => c.Mailbox.Length > 0).ThenBy(c => c.Mailbox).ThenBy(c => c.SortOrder).ThenBy(c => c.Name))
        {
            // Gives "Account – Calendar", or "Account – Mailbox – Calendar" for a calendar from
            // another mailbox.
            string label = names[calendar.AccountId] + " – " + (calendar.Mailbox.Length > 0 ? calendar.Mailbox + " – " : string.Empty) + calendar.Name;
            CheckBox box = new() { Content = label, IsChecked = busyIds.Contains(calendar.Id) };
            _busy.Add((box, calendar.Id));
            BusyPanel.Children.Add(box);
            // Read-only calendars can still count as busy but cannot be a target.
            if (!calendar.ReadOnly)
                targets.Add(new Choice(calendar.Id, label));
        }
        TargetBox.ItemsSource = targets;
        // Falls back from the stored target to the default calendar, then to the first writable
        // calendar, and finally to the do-not-enter entry.
        TargetBox.SelectedItem = o.DoNotEnter ? targets[0]
            : targets.Skip(1).FirstOrDefault(c => c.Id == o.TargetCalendarId)
              ?? targets.Skip(1).FirstOrDefault(c => c.Id == defaultCalendar?.Id)
              ?? targets.Skip(1).FirstOrDefault() ?? targets[0];
        StartBox.Value = Math.Clamp(o.StartDays, 0, 365);
        RangeBox.Value = Math.Clamp(o.RangeDays, 1, 365);
        CountBox.Value = Math.Clamp(o.Count, 1, 20);
        SelectDuration(o.DurationMinutes);
        CheckBox[] dayBoxes = DayBoxes;
        // Index i equals the DayOfWeek value, so box 0 is Sunday.
        for (int i = 0; i < 7; i++)
            dayBoxes[i].IsChecked = o.Days.Contains((DayOfWeek)i);
        // The .Value access throws if the resolved options carry no start or end time.
        FromTime.SelectedTime = TimeValue(o.FromMinutes!.Value);
        ToTime.SelectedTime = TimeValue(o.ToMinutes!.Value);
        foreach (CheckBox box in dayBoxes)
            box.IsEnabled = !_settingsOnly;
        FromTime.IsEnabled = ToTime.IsEnabled = !_settingsOnly;
        OnlineBox.ItemsSource = _kinds;
        OnlineBox.SelectedItem = OnlineChoice.Find(_kinds, o.Online);
        _locations = o.Locations.ToList();
        // The combo box gets its own copy, so later changes to _locations show only once
        // ItemsSource is set again.
        LocationBox.ItemsSource = _locations.ToList();
        LocationBox.Text = o.Location;
        IntroBox.Text = o.IntroText;
        OutroBox.Text = o.OutroText;
        // Types are cloned so that editing them does not change the resolved options.
        _types = o.Types.Select(t => t.Clone()).ToList();
        FillTypes(o.TypeId);
        BeforeBox.Value = Math.Clamp(o.BeforeMinutes, 0, 480);
        AfterBox.Value = Math.Clamp(o.AfterMinutes, 0, 480);
        UpdateLocationButton();
        // Set only after every control is filled.
        _loaded = true;
        ApplyButton.IsEnabled = GenerateButton.IsEnabled = true;
        UpdateSuggestionButtons();
        if (!_settingsOnly)
            await GenerateAsync();
    }

    void FillTypes(string? selectedId)
    {
        // _loaded is cleared while the items are swapped and then restored, so the selection
        // change raised here happens while it is false.
        bool was = _loaded;
        _loaded = false;
        List<object> items = [new Choice(string.Empty, L.T("(kein Termintyp)"))];
        items.AddRange(_types);
        TypeBox.ItemsSource = items;
        // A null or unknown id selects the "(kein Termintyp)" entry.
        TypeBox.SelectedItem = _types.FirstOrDefault(t => t.Id == selectedId) ?? items[0];
        _loaded = was;
    }
}
