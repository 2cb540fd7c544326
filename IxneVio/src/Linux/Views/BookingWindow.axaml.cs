/*
 * Edits a profile's booking page and pushes it to the booking server. LoadAsync runs when the
 * window opens. It reads the stored settings, sync state, enabled accounts and calendars, fills in
 * defaults when no appointment types exist yet, and builds the rows for calendars, appointment
 * types and weekday hours. Until the page is connected to the current server, the owner name
 * drives address (slug) suggestions fetched from the server; once connected, the address is fixed.
 * OK runs Collect, which checks every tab and writes the inputs into the shared _settings. OkAsync
 * then saves, publishes and syncs, and a 403 or 409 answer leads to OfferAccessRequestAsync.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using FluentIcons.Common;
using System.Globalization;
using System.Net.Mail;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Buchungsseite einrichten: Terminarten, eigene Buchungszeiten, Kalender, Benachrichtigung.</summary>
public partial class BookingWindow : Window
{
    /// <summary>Grössen, zwischen denen der Zeitraster wählbar ist.</summary>
    private static readonly int[] StepValues = [15, 30, 60];

    /// <summary>
    /// Monday-first order; it sets the order of the rows in the hours panel and of the WeeklyHours
    /// entries that Collect builds.
    /// </summary>
    private static readonly DayOfWeek[] Days =
        [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];

    /// <summary>
    /// Null only when the parameterless constructor is used; LoadAsync, SuggestAsync and OkAsync
    /// then return without doing anything.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Trimmed name of the last suggestion request; it skips a refetch on LostFocus when the name
    /// is unchanged and lets SuggestAsync drop a late response for an older name.
    /// </summary>
    private string? _suggestedFor;
    /// <summary>
    /// Set by SetBusy; OkAsync ignores a second OK click while a server call is running.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Replaced in LoadAsync, filled by Collect only when every check passes, and saved by OkAsync
    /// and OfferAccessRequestAsync.
    /// </summary>
    private BookingSettings _settings = new();
    /// <summary>
    /// Each calendar checkbox paired with the calendar Id it stands for; Collect reads the checked
    /// ones.
    /// </summary>
    private readonly List<(CheckBox Box, string Id)> _calendars = [];
    /// <summary>
    /// Rows in the same order as in TypesPanel; the delete button removes a row from both.
    /// </summary>
    private readonly List<TypeRow> _types = [];
    /// <summary>
    /// One entry per day in Days order, with the localized day name used in error messages.
    /// </summary>
    private readonly List<(DayOfWeek Day, string Name, TextBox Hours)> _hours = [];
    /// <summary>
    /// Inherited work hours from the app options; the hour boxes show these whenever own hours are
    /// off.
    /// </summary>
    private List<WeeklyHours> _workHours = [];
    private List<string> _slugs = [];

    /// <summary>
    /// Builds only the controls; no handlers are wired and _session stays null.
    /// </summary>
    public BookingWindow()
    {
        InitializeComponent();
    }

    /// <param name="session">Das Profil, dessen Terminserver-Zugang und Terminkonto die Seite pflegen.</param>
    public BookingWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);
        // The check reads _suggestedFor, so tabbing through an unchanged name never sends a second
        // request.
        OwnerBox.LostFocus += async (_, _) =>
        {
            // Vorschläge aus dem Namen holen – solange die Seite nicht schon an eine Adresse gebunden ist
            // und der Name seit den letzten Vorschlägen geändert wurde.
            if (!Connected && (OwnerBox.Text ?? string.Empty).Trim() != _suggestedFor)
                await SuggestAsync();
        };
        SuggestButton.Click += async (_, _) => await SuggestAsync();
        SlugBox.SelectionChanged += (_, _) => UpdateUrl();
        // The link is enabled only when UpdateUrl judged the address live, so a dimmed, not yet
        // created address never opens.
        UrlLink.Click += (_, _) => { if (UrlLink.IsEnabled) Shell.Open(UrlText.Text ?? string.Empty); };
        CopyUrlButton.Click += async (_, _) => await CopyAsync(UrlText.Text ?? string.Empty);
        // A new row has no Id, a 30-minute duration and no buffer; the focus moves to its name
        // box.
        AddTypeButton.Click += (_, _) =>
            AddTypeRow(null, string.Empty, "30", "0", OnlineMeetingProvider.None, string.Empty, string.Empty).Name.Focus();
        OkButton.Click += async (_, _) => await OkAsync();
        CancelButton.Click += (_, _) => Close(false);

        // Loading starts once the window is shown; LoadAsync keeps OK disabled until the tabs are
        // filled.
        Opened += async (_, _) => await LoadAsync();
    }

    /// <summary>
    /// The trailing slash is trimmed so that ServerUrl + "/" + slug has exactly one slash, e.g. a
    /// value ending in "/" loses it before the slug is added; without a session a built-in default
    /// server is used.
    /// </summary>
    private string ServerUrl => (_session?.BookingServerUrl ?? "https://appointments.example").TrimEnd('/');
    /// <summary>
    /// Depends on _settings, so before LoadAsync finishes it reflects a fresh, empty
    /// BookingSettings.
    /// </summary>
    private bool Connected => _settings.IsConnectedTo(ServerUrl);
    /// <summary>
    /// Empty when nothing is selected, which Collect treats as no address chosen.
    /// </summary>
    private string SelectedSlug => SlugBox.SelectedItem is string s ? s : string.Empty;

    /// <summary>Lädt Einstellungen, Konten und Kalender und füllt die Reiter.</summary>
    private async Task LoadAsync()
    {
        if (_session is null)
            return;
        // OK stays off while loading, and also for good if loading fails, because the catch
        // returns before it is enabled again.
        OkButton.IsEnabled = false;

        AppOptions appOptions;
        BookingState state;
        List<MailAccount> accounts;
        List<FolderItem> calendars;
        try
        {
            appOptions = await AppOptions.LoadAsync(_session.Store);
            _settings = await BookingSettings.LoadAsync(_session.Store);
            state = await BookingState.LoadAsync(_session.Store);
            // Only enabled accounts, in SortOrder; this order later groups the calendar list.
            accounts = (await _session.Store.GetAccountsAsync()).Where(a => a.Enabled).OrderBy(a => a.SortOrder).ToList();
            calendars = await _session.Items.GetFoldersAsync(FolderKind.Calendar);
            // No appointment types at all counts as never set up, and the whole settings object is
            // replaced by defaults.
            if (_settings.Page.Types.Count == 0)
            {
                // Noch nie eingerichtet: Vorgaben aus dem Standardkonto und dessen Hauptkalendern.
                var defaultId = await _session.Accounts.GetDefaultAccountIdAsync();
                // Falls back to the first enabled account; with no accounts at all the defaults
                // are built with null.
                var account = accounts.FirstOrDefault(a => a.Id == defaultId)
                    ?? accounts.FirstOrDefault();
                _settings = BookingSettings.CreateDefault(appOptions, account);
                // At most one main calendar per account is preselected, and only when ItemService
                // finds one.
                foreach (var group in calendars.GroupBy(c => c.AccountId))
                {
                    var main = ItemService.MainCalendar(group);
                    if (main is not null)
                        _settings.CalendarIds.Add(main.Id);
                }
            }
        }
        catch (Exception ex)
        {
            // After this the window stays open with empty tabs and a disabled OK.
            await Dialogs.ErrorAsync(this, L.T("Terminvereinbarung laden"), ex);
            return;
        }

        var s = _settings;
        var page = s.Page;
        EnabledBox.IsChecked = s.Enabled;
        TitleBox.Text = page.Title;
        OwnerBox.Text = page.OwnerName;
        // Line ends are normalized to LF for the text box; Collect normalizes the same way when
        // saving.
        DescriptionBox.Text = page.Description.Replace("\r\n", "\n");
        NotifyBox.Text = page.NotifyEmail;

        var names = accounts.ToDictionary(a => a.Id, a => a.Name);
        // Only accounts owning at least one writable calendar can receive booked appointments.
        var choices = accounts.Where(a => calendars.Any(c => c.AccountId == a.Id && !c.ReadOnly))
            .Select(a => new Choice(a.Id, a.Name)).ToList();
        AccountBox.ItemsSource = choices;
        // Keeps the stored account if it is still offered, else the first choice; with no choices
        // nothing is selected and Collect rejects the form.
        AccountBox.SelectedItem = choices.FirstOrDefault(c => c.Id == s.AccountId) ?? choices.FirstOrDefault();

        // Calendars of disabled accounts are left out. The sort is by account order, then
        // calendars without a mailbox before shared ones, then mailbox, sort order and name.
        foreach (var calendar in calendars.Where(c => names.ContainsKey(c.AccountId))
                     .OrderBy(c => accounts.FindIndex(a => a.Id == c.AccountId))
                     .ThenBy(c => c.Mailbox.Length != 0 ? 1 : 0)
                     .ThenBy(c => c.Mailbox)
                     .ThenBy(c => c.SortOrder)
                     .ThenBy(c => c.Name))
        {
            // Label is "account – mailbox – calendar", or "account – calendar" when the mailbox is
            // empty.
            var text = names[calendar.AccountId] + " – " + (calendar.Mailbox.Length > 0 ? calendar.Mailbox + " – " : string.Empty) + calendar.Name;
            var box = new CheckBox { Content = text, IsChecked = s.CalendarIds.Contains(calendar.Id) };
            CalendarPanel.Children.Add(box);
            _calendars.Add((box, calendar.Id));
        }

        // Existing types keep their Id in the row, so Collect writes it back and the server sees
        // the same type rather than a new one.
        foreach (var type in page.Types)
            AddTypeRow(type.Id, type.Name, type.Minutes.ToString(CultureInfo.CurrentCulture),
                type.BufferMinutes.ToString(CultureInfo.CurrentCulture), OnlineMeetings.FromName(type.Online),
                type.Location, type.Description);

        _workHours = WorkHours.Of(appOptions);
        // Decides whether the hour boxes show the page's own hours, editable, or the inherited
        // work hours, read-only.
        var own = s.HasOwnHours(appOptions);
        foreach (var day in Days)
        {
            var dayName = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day);
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("150,*") };
            var label = new TextBlock { Text = dayName, VerticalAlignment = VerticalAlignment.Center };
            var box = new TextBox { Text = WorkHours.Format(own ? page.Hours : _workHours, day), MaxLength = 200, IsReadOnly = !own };
            Grid.SetColumn(box, 1);
            grid.Children.Add(label);
            grid.Children.Add(box);
            HoursPanel.Children.Add(grid);
            _hours.Add((day, dayName, box));
        }
        // Set after all rows exist, so OwnHoursBox_IsCheckedChanged finds every box in _hours when
        // it runs.
        OwnHoursBox.IsChecked = own;

        // Stored values outside a spinner's range are pulled to its nearest bound instead of being
        // shown as invalid.
        LeadBox.Value = Math.Clamp(page.MinLeadHours, (int)LeadBox.Minimum, (int)LeadBox.Maximum);
        MaxDaysBox.Value = Math.Clamp(page.MaxDaysAhead, (int)MaxDaysBox.Minimum, (int)MaxDaysBox.Maximum);
        // Picks the StepValues entry closest to the stored step. For 45: 15 differs by 30, then 30
        // differs by 15 and wins, then 60 also differs by 15 but the strict < keeps 30, so ties go
        // to the smaller step.
        var step = 0;
        for (var i = 1; i < StepValues.Length; i++)
        {
            if (Math.Abs(StepValues[i] - page.SlotStepMinutes) < Math.Abs(StepValues[step] - page.SlotStepMinutes))
                step = i;
        }
        StepBox.SelectedIndex = step;

        StatusText.Text = Status(state);
        OkButton.IsEnabled = true;

        // A connected page keeps its stored address: the list holds only that slug and the
        // suggestion controls are switched off.
        if (Connected)
        {
            SetSlugs([s.Slug]);
            SlugBox.IsEnabled = false;
            SuggestButton.IsEnabled = false;
            SlugInfoText.Text = L.T("Die Adresse bleibt, auch wenn Sie den Namen ändern.");
            UpdateUrl();
        }
        else
        {
            // Shows the address dimmed, then fetches suggestions if a name is already known.
            UpdateUrl();
            if ((OwnerBox.Text ?? string.Empty).Trim().Length > 0)
                await SuggestAsync();
        }
    }

    /// <summary>
    /// Builds one seven-column row (name, minutes, buffer, online kind, location, description,
    /// delete), appends it to TypesPanel and _types, and returns it so the caller can focus it.
    /// </summary>
    private TypeRow AddTypeRow(string? id, string name, string minutes, string buffer, OnlineMeetingProvider online, string location, string description)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("26*,11*,11*,22*,24*,26*,36") };
        var nameBox = new TextBox { Text = name, MaxLength = 100 };
        var minutesBox = new TextBox { Text = minutes, MaxLength = 4, Margin = new Thickness(4, 0, 0, 0) };
        var bufferBox = new TextBox { Text = buffer, MaxLength = 4, Margin = new Thickness(4, 0, 0, 0) };
        // Each row gets its own list of choices; Find selects the entry for the stored provider.
        var onlineChoices = OnlineChoice.All();
        var kindBox = new ComboBox
        {
            ItemsSource = onlineChoices,
            SelectedItem = OnlineChoice.Find(onlineChoices, online),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(4, 0, 0, 0)
        };
        var locationBox = new TextBox { Text = location, MaxLength = 200, Margin = new Thickness(4, 0, 0, 0) };
        var descriptionBox = new TextBox { Text = description, MaxLength = 500, Margin = new Thickness(4, 0, 0, 0) };
        var deleteButton = new RibbonSmallButton
        {
            Symbol = Symbol.Delete,
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        ToolTip.SetTip(deleteButton, L.T("Terminart löschen"));

        Grid.SetColumn(minutesBox, 1);
        Grid.SetColumn(bufferBox, 2);
        Grid.SetColumn(kindBox, 3);
        Grid.SetColumn(locationBox, 4);
        Grid.SetColumn(descriptionBox, 5);
        Grid.SetColumn(deleteButton, 6);
        grid.Children.Add(nameBox);
        grid.Children.Add(minutesBox);
        grid.Children.Add(bufferBox);
        grid.Children.Add(kindBox);
        grid.Children.Add(locationBox);
        grid.Children.Add(descriptionBox);
        grid.Children.Add(deleteButton);

        var row = new TypeRow
        {
            Id = id, Panel = grid, Name = nameBox, Minutes = minutesBox, Buffer = bufferBox,
            Kind = kindBox, Location = locationBox, Description = descriptionBox
        };
        // The closure holds this row and grid, so delete removes exactly this entry from both the
        // list and the panel.
        deleteButton.Click += (_, _) =>
        {
            _types.Remove(row);
            TypesPanel.Children.Remove(grid);
        };
        TypesPanel.Children.Add(grid);
        _types.Add(row);
        return row;
    }

    /// <summary>
    /// Replaces the offered addresses and selects the first, or nothing when empty; the selection
    /// change makes UpdateUrl run through SlugBox.SelectionChanged.
    /// </summary>
    private void SetSlugs(List<string> slugs)
    {
        _slugs = slugs;
        SlugBox.ItemsSource = _slugs;
        SlugBox.SelectedIndex = _slugs.Count > 0 ? 0 : -1;
    }

    /// <summary>Holt beim Terminserver freie Adressen zum eingegebenen Namen.</summary>
    private async Task SuggestAsync()
    {
        // Does nothing for a connected page, whose address is fixed.
        if (_session is null || Connected)
            return;
        var name = (OwnerBox.Text ?? string.Empty).Trim();
        // Stored before the await so that a LostFocus with the same name does not refetch, and so
        // that the response can be matched to this name.
        _suggestedFor = name;
        // Old suggestions are cleared so that no stale address stays selectable while the request
        // runs.
        SetSlugs([]);
        UpdateUrl();
        if (name.Length == 0)
        {
            SlugInfoText.Text = L.T("Bitte zuerst Ihren Namen eingeben – daraus wird die Adresse gebildet.");
            return;
        }

        SlugInfoText.Text = L.T("Vorschläge werden geladen …");
        // The button stays off during the request; finally turns it back on in every case.
        SuggestButton.IsEnabled = false;
        try
        {
            // Identity gives the notification address, which is sent with the name as the contact.
            var (email, _) = Identity();
            var suggestions = await new BookingSync(_session).GetSlugSuggestionsAsync(name,
                email.Length > 0 ? email : (NotifyBox.Text ?? string.Empty).Trim());
            // Inzwischen geschlossen oder der Name wurde erneut geändert.
            if (!IsVisible || name != _suggestedFor)
                return;
            // Only free addresses, at most eight; the first of them is selected.
            SetSlugs(suggestions.Where(x => x.Available).Take(8).Select(x => x.Slug).ToList());
            // The message depends on the result: no suggestions at all, none free, the first
            // suggestion (the one built from the name) taken, or success.
            SlugInfoText.Text = suggestions.Count == 0
                ? L.T("Aus diesem Namen lässt sich keine Adresse bilden.")
                : _slugs.Count == 0
                    ? L.T("Alle Adressen zu diesem Namen sind vergeben – bitte an uns wenden.")
                    : !suggestions[0].Available
                        ? L.T("„{0}“ ist schon vergeben – bitte eine der freien Adressen wählen.", suggestions[0].Slug)
                        : L.T("Aus Ihrem Namen gebildet; weitere freie Adressen in der Auswahl.");
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            // Only server, network and cancel errors are shown here; any other exception leaves
            // the method.
            SlugInfoText.Text = L.T("Der Terminserver ist nicht erreichbar – Vorschläge später mit „Vorschläge“ holen.");
        }
        finally
        {
            SuggestButton.IsEnabled = true;
        }
        // Reached after an applied response or a failed request; the early return for a stale
        // response skips it.
        UpdateUrl();
    }

    /// <summary>
    /// The first line names the server; the rest is either how OK will create the page or, for a
    /// connected page, the last sync and last error.
    /// </summary>
    private string Status(BookingState state)
    {
        var text = L.T("Terminserver: {0} (Datei → Optionen → Server).", ServerUrl) + Environment.NewLine;
        if (!Connected)
        {
            // IsConnected without a URL is true when the page exists on some server, which here
            // cannot be the current one.
            return text + (_settings.IsConnected
                ? L.T("Die Seite ist auf einem anderen Terminserver angelegt – OK legt sie auf diesem neu an.")
                : _settings.AccessRequestedUtc is { } sent
                    ? L.T("Zugang am {0:d} angefragt. Nach der Freischaltung legt OK die Seite an.", sent.ToLocalTime())
                    : L.T("OK legt die Seite auf dem Terminserver an. Dafür ist die Freischaltung durch den Betreiber nötig."));
        }

        // Times are stored in UTC and shown in local time.
        text += state.LastSyncUtc is { } synced
            ? L.T("Zuletzt abgeglichen: {0:g}", synced.ToLocalTime())
            : L.T("Noch nicht abgeglichen – IxneVio gleicht alle paar Minuten ab.");
        if (state.LastError.Length > 0)
            text += Environment.NewLine + L.T("Fehler: ") + state.LastError;
        return text;
    }

    /// <summary>Zeigt die Adresse der Seite; öffnen und kopieren lässt sie sich erst, wenn sie auf dem Terminserver angelegt ist.</summary>
    private void UpdateUrl()
    {
        // The address is live only when the page is connected and the selected slug is the stored
        // one; until then it is dimmed and cannot be opened or copied.
        var slug = SelectedSlug;
        UrlText.Text = ServerUrl + "/" + slug;
        var live = Connected && slug == _settings.Slug;
        UrlLink.IsEnabled = live;
        UrlText.Opacity = live ? 1 : 0.5;
        CopyUrlButton.IsEnabled = live;
    }

    private async Task CopyAsync(string text)
    {
        // The clipboard can be null, and empty text is not copied.
        var clipboard = Clipboard;
        if (clipboard is not null && text.Length > 0)
            await clipboard.SetTextAsync(text);
    }

    /// <summary>Schaltet OK während eines Anrufs beim Terminserver ab und zeigt den Warte-Cursor.</summary>
    private void SetBusy(bool busy)
    {
        // Only OK is switched here; OkAsync disables Cancel on its own.
        _busy = busy;
        Cursor = busy ? new Cursor(StandardCursorType.Wait) : Cursor.Default;
        OkButton.IsEnabled = !busy;
    }

    /// <summary>Prüft die Eingaben, speichert sie, legt die Seite auf dem Terminserver an oder überträgt sie und gleicht ab.</summary>
    private async Task OkAsync()
    {
        // Validation runs first; on failure Collect has already chosen the tab, and the field gets
        // focus after the message closes.
        if (!Collect(out var error, out var focus))
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, error);
            focus?.Focus();
            return;
        }
        if (_session is null || _busy)
            return;
        SetBusy(true);
        // Cancel is off too, so the window cannot close while the request runs; finally turns it
        // back on.
        CancelButton.IsEnabled = false;
        try
        {
            // Saved before the server is asked, so the settings persist when it fails.
            await _settings.SaveAsync(_session.Store);
            // A page that is disabled and was never connected is only saved and synced, not
            // published.
            var sync = new BookingSync(_session);
            // An enabled page is created or updated on the server; a connected one learns that it was switched off.
            if (_settings.Enabled || Connected)
                await sync.PublishAsync(_settings, Identity().Email, string.Empty);
            // A sync follows every successful save or publish before the window closes with true.
            await sync.RunAsync(uploadBusy: true);
            Close(true);
        }
        catch (BookingApiException ex) when (ex.Status is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.Conflict)
        {
            // 403 or 409: the dialog stays open and offers to ask the operator for access.
            SetBusy(false);
            // The settings are already saved; the dialog stays open so OK can be retried after
            // access is granted.
            await OfferAccessRequestAsync(ex.Message);
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            // Other server, network or cancel failures: the user decides whether to close, and the
            // settings are applied on a later sync.
            SetBusy(false);
            if (await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                    L.T("Der Terminserver {0} ist nicht erreichbar:", ServerUrl) + Environment.NewLine + ex.Message +
                    Environment.NewLine + Environment.NewLine +
                    L.T("Die Einstellungen sind gespeichert und werden übernommen, sobald der Server wieder erreichbar ist. Schließen?")))
                Close(true);
        }
        catch (Exception ex)
        {
            // Any other error is reported and the window stays open.
            await Dialogs.ErrorAsync(this, L.T("Terminvereinbarung einrichten"), ex);
        }
        finally
        {
            // Runs after every path, including Close, so busy state and Cancel are always reset.
            SetBusy(false);
            CancelButton.IsEnabled = true;
        }
    }

    /// <summary>Bietet an, beim Betreiber des Terminservers den Zugang anzufragen, und merkt sich den Zeitpunkt der Anfrage.</summary>
    private async Task OfferAccessRequestAsync(string serverMessage)
    {
        var (email, _) = Identity();
        // When access was requested before, the question also tells the user the local date of
        // that request.
        var since = _settings.AccessRequestedUtc is { } sent
            ? L.T("{0}{1}Sie haben am {2:d} bereits angefragt.", Environment.NewLine, Environment.NewLine, sent.ToLocalTime())
            : string.Empty;
        // Declining, or having no session, leaves everything unchanged.
        if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                serverMessage + Environment.NewLine + Environment.NewLine +
                L.T("Soll IxneVio beim Betreiber des Terminservers ({0}) den Zugang für {1} anfragen? ", ServerUrl, email) +
                L.T("Er meldet sich dann bei Ihnen und bespricht die Möglichkeiten – etwa die Nutzung dieses Terminservers oder einen eigenen Server.") +
                since) || _session is null)
            return;

        SetBusy(true);
        try
        {
            var result = await new BookingSync(_session).RequestAccessAsync(new AccessRequest
            {
                Email = email,
                Name = (OwnerBox.Text ?? string.Empty).Trim(),
                Slug = SelectedSlug,
                NotifyEmail = (NotifyBox.Text ?? string.Empty).Trim(),
                AppVersion = "IxneVio " + AppVersion
            });
            // Recorded only after the request went through, and saved at once so Status shows the
            // date the next time the window loads.
            _settings.AccessRequestedUtc = DateTime.UtcNow;
            await _settings.SaveAsync(_session.Store);
            SetBusy(false);
            // An "allowed" answer means access already exists, so the user is asked to press OK
            // again.
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                result.Status == "allowed"
                    ? L.T("Ihre Adresse ist inzwischen freigeschaltet. Bitte noch einmal OK klicken.")
                    : L.T("Ihre Anfrage ist beim Betreiber des Terminservers eingegangen. Sie erhalten ein Mail, sobald Ihr Zugang freigeschaltet ist.")
                      + Environment.NewLine + Environment.NewLine
                      + L.T("Ihre Einstellungen sind gespeichert – danach genügt hier OK."));
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            SetBusy(false);
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                L.T("Die Anfrage konnte nicht gesendet werden: ") + ex.Message);
        }
    }

    private static string AppVersion
        => typeof(BookingWindow).Assembly.GetName().Version is { } v ? $"{v.Major}.{v.Minor}.{v.Build}.{v.Revision}" : string.Empty;

    /// <summary>
    /// The notification address serves as Email; Name is always empty.
    /// </summary>
    private (string Email, string Name) Identity()
        => ((NotifyBox.Text ?? string.Empty).Trim(), string.Empty);

    /// <summary>Liest die Felder in die Einstellungen. Ist eine Eingabe ungültig, wird ihr Reiter gewählt und
    /// mit der Meldung (<paramref name="error"/>) und dem Feld für den Fokus (<paramref name="focus"/>) <c>false</c> zurückgegeben.</summary>
    private bool Collect(out string error, out Control? focus)
    {
        // Checks run tab by tab and the first failure wins, so the error shown and the tab opened
        // follow this order.
        error = string.Empty;
        focus = null;
        var owner = OwnerBox.Text?.Trim() ?? string.Empty;
        var enabled = EnabledBox.IsChecked.GetValueOrDefault();

        if (owner.Length == 0)
        {
            Tabs.SelectedItem = GeneralTab;
            error = L.T("Bitte Ihren Namen angeben – daraus wird die Adresse der Seite gebildet.");
            focus = OwnerBox;
            return false;
        }
        var slug = SelectedSlug;
        // An address is needed only when the page is enabled or already connected; a disabled,
        // unconnected page can be saved without one.
        if (slug.Length == 0 && (enabled || Connected))
        {
            Tabs.SelectedItem = GeneralTab;
            error = L.T("Bitte eine Adresse wählen (Schaltfläche „Vorschläge“).");
            focus = SuggestButton;
            return false;
        }
        var title = TitleBox.Text?.Trim() ?? string.Empty;
        if (title.Length == 0)
        {
            Tabs.SelectedItem = GeneralTab;
            error = L.T("Bitte eine Überschrift für die Seite angeben.");
            focus = TitleBox;
            return false;
        }
        var notify = NotifyBox.Text?.Trim() ?? string.Empty;
        // An empty notification address is allowed; anything else must parse as a mail address.
        if (notify.Length > 0 && !MailAddress.TryCreate(notify, out _))
        {
            Tabs.SelectedItem = GeneralTab;
            error = L.T("Die Adresse für Benachrichtigungen ist ungültig.");
            focus = NotifyBox;
            return false;
        }
        if (AccountBox.SelectedItem is not Choice account)
        {
            Tabs.SelectedItem = GeneralTab;
            error = L.T("Bitte das Konto wählen, in dessen Kalender die Anfragen eingetragen werden.");
            focus = AccountBox;
            return false;
        }

        var types = new List<AppointmentType>();
        foreach (var row in _types)
        {
            var name = row.Name.Text?.Trim() ?? string.Empty;
            var kind = (row.Kind.SelectedItem as OnlineChoice)?.Provider ?? OnlineMeetingProvider.None;
            var location = row.Location.Text?.Trim() ?? string.Empty;
            // Fully blank rows are skipped. Minutes and buffer are not looked at here, so a fresh
            // row with only 30 and 0 is ignored.
            if (name.Length == 0 && kind == OnlineMeetingProvider.None && location.Length == 0
                && (row.Description.Text?.Trim() ?? string.Empty).Length == 0)
                continue;
            if (name.Length == 0)
            {
                Tabs.SelectedItem = TypesTab;
                error = L.T("Bitte für jede Terminart einen Namen angeben.");
                focus = row.Name;
                return false;
            }
            var buffer = (row.Buffer.Text?.Trim() ?? string.Empty);
            // Parsed with the current culture; an empty buffer counts as 0. For "45" and "" the
            // type gets 45 and 0, while "3" or "1500" minutes is rejected.
            if (!int.TryParse(row.Minutes.Text, out var minutes) || minutes < 5 || minutes > 1440
                || !int.TryParse(buffer.Length == 0 ? "0" : buffer, out var bufferMinutes) || bufferMinutes < 0 || bufferMinutes > 1440)
            {
                Tabs.SelectedItem = TypesTab;
                error = L.T("Terminart „{0}“: Dauer 5 bis 1440 Minuten, Puffer 0 bis 1440 Minuten.", name);
                focus = row.Minutes;
                return false;
            }
            var type = new AppointmentType
            {
                Name = name, Minutes = minutes, BufferMinutes = bufferMinutes,
                Online = kind == OnlineMeetingProvider.None ? string.Empty : OnlineMeetings.Name(kind),
                Location = location, Description = row.Description.Text?.Trim() ?? string.Empty
            };
            // New rows have no Id and keep whatever AppointmentType assigns itself.
            if (row.Id is not null)
                type.Id = row.Id;
            types.Add(type);
        }
        if (types.Count == 0)
        {
            Tabs.SelectedItem = TypesTab;
            error = L.T("Bitte mindestens eine Terminart anlegen.");
            focus = AddTypeButton;
            return false;
        }

        var hours = new List<WeeklyHours>();
        foreach (var (day, dayName, box) in _hours)
        {
            // A box like "08:00-12:00, 13:00-17:00" gives two ranges. Comma or semicolon separate
            // ranges and hyphen or en dash separate bounds; an empty box means the day is not
            // bookable.
            foreach (var part in (box.Text ?? string.Empty).Trim().Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var bounds = part.Split(['-', '–'], StringSplitOptions.TrimEntries);
                if (bounds.Length != 2 || !WeeklyHours.TryParseTime(bounds[0], out var from)
                    || !WeeklyHours.TryParseTime(bounds[1], out var to) || to <= from)
                {
                    Tabs.SelectedItem = HoursTab;
                    error = L.T("{0}: „{1}“ ist keine gültige Zeit (z. B. 08:00-12:00).", dayName, part);
                    focus = box;
                    return false;
                }
                // Both bounds are rewritten through Format, so stored times always look like
                // "hh:mm" or "24:00".
                hours.Add(new WeeklyHours { Day = day, From = Format(from), To = Format(to) });
            }
        }
        // Hours and calendars are required only for an enabled page.
        if (enabled && hours.Count == 0)
        {
            Tabs.SelectedItem = HoursTab;
            error = L.T("Bitte mindestens eine Buchungszeit eintragen.");
            focus = _hours.Count > 0 ? _hours[0].Hours : null;
            return false;
        }

        var calendars = _calendars.Where(c => c.Box.IsChecked == true).Select(c => c.Id).ToList();
        if (enabled && calendars.Count == 0)
        {
            Tabs.SelectedItem = CalendarsTab;
            error = L.T("Bitte mindestens einen Kalender wählen, dessen Termine die Zeit belegen.");
            focus = _calendars.Count > 0 ? _calendars[0].Box : null;
            return false;
        }
        // Reached only after every check passed, so a failed validation leaves _settings as it
        // was.
        var s = _settings;
        s.Enabled = enabled;
        s.Slug = slug;
        s.AccountId = account.Id;
        s.CalendarIds = calendars;
        var page = s.Page;
        page.Title = title;
        page.OwnerName = owner;
        page.Description = (DescriptionBox.Text?.Trim() ?? string.Empty).Replace("\r\n", "\n");
        page.NotifyEmail = notify;
        page.Types = types;
        page.Hours = hours;
        s.OwnHours = OwnHoursBox.IsChecked.GetValueOrDefault();
        page.MinLeadHours = (int)(LeadBox.Value ?? 0);
        page.MaxDaysAhead = (int)(MaxDaysBox.Value ?? 60);
        // Falls back to 30 minutes if no step is selected.
        page.SlotStepMinutes = StepBox.SelectedIndex >= 0 ? StepValues[StepBox.SelectedIndex] : 30;
        // Die Buchungsseite folgt dem Schalter im Konto.
        page.Enabled = s.Enabled;
        // Eine bereits gespeicherte Zeitzone bleibt; sonst gilt die lokale.
        if (string.IsNullOrWhiteSpace(page.TimeZone))
            page.TimeZone = BookingSettings.LocalTimeZoneId();
        return true;
    }

    /// <summary>
    /// Turning own hours on keeps the inherited text as an editable start; turning it off discards
    /// any edits and shows the work hours again.
    /// </summary>
    private void OwnHoursBox_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        // Ist „Eigene Buchungszeiten“ aus, zeigen die Textfelder die geerbten Arbeitszeiten und sind nicht zu bearbeiten.
        var own = OwnHoursBox.IsChecked.GetValueOrDefault();
        foreach (var (day, _, box) in _hours)
        {
            if (!own)
                box.Text = WorkHours.Format(_workHours, day);
            box.IsReadOnly = !own;
        }
    }

    /// <summary>
    /// Times of 24 hours or more become "24:00", because the hh format would wrap them to "00:00";
    /// 8.5 hours gives "08:30".
    /// </summary>
    private static string Format(TimeSpan time) => time.TotalHours >= 24 ? "24:00" : time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);

    /// <summary>Eintrag der Kontoauswahl.</summary>
    private sealed record Choice(string Id, string Text)
    {
        /// <summary>
        /// The ComboBox shows this text for each account.
        /// </summary>
        public override string ToString() => Text;
    }

    /// <summary>Die Eingabefelder einer Terminart-Zeile.</summary>
    private sealed class TypeRow
    {
        /// <summary>
        /// Null for rows added with the add button, otherwise the Id of the stored type.
        /// </summary>
        public string? Id;
        public required Grid Panel;
        public required TextBox Name;
        public required TextBox Minutes;
        public required TextBox Buffer;
        public required ComboBox Kind;
        public required TextBox Location;
        public required TextBox Description;
    }
}
