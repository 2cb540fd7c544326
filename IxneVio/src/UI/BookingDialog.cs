/*
 * Sets up the booking page in a dialog. On Load it reads options, booking settings, sync state,
 * accounts and calendars from the session store and fills four tabs. While the page is not yet
 * connected to the current server, it asks the server for slug suggestions based on the owner
 * name. On OK, Collect checks every tab and writes the values into the shared _settings. The
 * settings are then saved and a BookingSync run follows. If the server answers Forbidden or
 * Conflict, the dialog offers to request access. OK stays disabled until Load has filled the form,
 * and _settings is only changed once validation passes.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Mail;
using WelnoTix.AppServices.WinForms;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Einrichtung der Terminvereinbarung: Buchungsseite, Terminarten, Zeiten und Kalender.</summary>
public partial class BookingDialog : Form
{
    /// <summary>
    /// Index-aligned with the items "15", "30", "60" of cboStep. Collect maps cboStep.SelectedIndex
    /// straight into this array, so both lists must keep the same order and length.
    /// </summary>
    private static readonly int[] StepValues = [15, 30, 60];
    /// <summary>
    /// Sets the Monday-first row order of gridHours. Each row's Tag holds its DayOfWeek, which
    /// Collect and chkOwnHours_CheckedChanged cast back with a non-null assertion.
    /// </summary>
    private static readonly DayOfWeek[] Days =
        [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
         DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];

    /// <summary>
    /// List item for cboAccount and clbCalendars. ToString returns Text, so the list controls show
    /// the readable label, while Collect reads back Id.
    /// </summary>
    private sealed record Choice(string Id, string Text)
    {
        public override string ToString() => Text;
    }

    /// <summary>
    /// When null, Load returns at once and btnOk_Click returns after validation without saving or
    /// syncing.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Data source of the grid's combo column. Because ValueMember is Provider, cell values are
    /// OnlineMeetingProvider values, not display texts.
    /// </summary>
    private readonly List<OnlineChoice> _onlineChoices = OnlineChoice.All();
    /// <summary>
    /// Replaced by the loaded or default settings in Load, filled by Collect, and saved by
    /// btnOk_Click and OfferAccessRequestAsync.
    /// </summary>
    private BookingSettings _settings = new();
    /// <summary>
    /// Working hours from the options. They are shown read-only in gridHours whenever own hours are
    /// switched off.
    /// </summary>
    private List<WeeklyHours> _workHours = [];
    /// <summary>
    /// Owner name of the latest suggestion request. It lets SuggestAsync drop answers for an older
    /// name, and stops txtOwner_Leave from asking again for an unchanged name.
    /// </summary>
    private string? _suggestedFor;

    public BookingDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent, because it can only localize controls that already
        // exist.
        Localizer.Apply(this);
        // The column binding is set here, before Load adds rows that put provider values into this
        // column.
        colTypeOnline.DataSource = _onlineChoices;
        colTypeOnline.DisplayMember = nameof(OnlineChoice.Text);
        colTypeOnline.ValueMember = nameof(OnlineChoice.Provider);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public BookingDialog(ProfileSession? session) : this()
    {
        _session = session;
    }

    private string ServerUrl => (_session?.BookingServerUrl ?? "https://appointments.example").TrimEnd('/');

    /// <summary>
    /// True only when the saved settings belong to the server currently configured. This decides
    /// whether the slug is locked, which status text appears and whether the link is usable.
    /// </summary>
    private bool Connected => _settings.IsConnectedTo(ServerUrl);

    /// <summary>
    /// Stays an async void event handler, so its exceptions must be caught inside. On a load error
    /// the message is shown and the method returns before btnOk is enabled again.
    /// </summary>
    private async void BookingDialog_Load(object? sender, EventArgs e)
    {
        if (_session == null) return;
        btnOk.Enabled = false;
        AppOptions appOptions;
        BookingState state;
        List<MailAccount> accounts;
        List<FolderItem> calendars;
        try
        {
            appOptions = await AppOptions.LoadAsync(_session.Store);
            _settings = await BookingSettings.LoadAsync(_session.Store);
            state = await BookingState.LoadAsync(_session.Store);
            accounts = (await _session.Store.GetAccountsAsync()).Where(a => a.Enabled).OrderBy(a => a.SortOrder)
                .ToList();
            calendars = await _session.Items.GetFoldersAsync(FolderKind.Calendar);

            // Erstmalige Öffnung: Standardwerte aus den Optionen vorschlagen; Konto = Standardkonto, Kalender = Haupt-Kalender
            if (_settings.Page.Types.Count == 0)
            {
                var defaultId = await _session.Accounts.GetDefaultAccountIdAsync();
                // Prefers the default account unless it is local, otherwise the first non-local
                // account. The result can be null when only local accounts exist.
                var account = accounts.FirstOrDefault(a => a.Id == defaultId && a.Kind != AccountKind.Local)
                              ?? accounts.FirstOrDefault(a => a.Kind != AccountKind.Local);
                _settings = BookingSettings.CreateDefault(appOptions, account);
                // Adds one main calendar per account, if ItemService finds one in that account's
                // group.
                foreach (var group in calendars.GroupBy(c => c.AccountId))
                {
                    if (ItemService.MainCalendar(group) is { } main) _settings.CalendarIds.Add(main.Id);
                }
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Terminvereinbarung laden"), ex);
            return;
        }

        // The awaits above may have outlasted the dialog, so no control is touched once it is
        // disposed.
        if (IsDisposed) return;
        var settings = _settings;
        var page = settings.Page;
        chkEnabled.Checked = settings.Enabled;
        txtTitle.Text = page.Title;
        txtOwner.Text = page.OwnerName;
        // Stored text uses LF, but the multiline TextBox needs CRLF. CRLF is first collapsed so
        // the second Replace does not double it, e.g. "a\r\nb" becomes "a\nb" and then "a\r\nb".
        // Collect reverses this.
        txtDescription.Text = page.Description.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        txtNotify.Text = page.NotifyEmail;

        // Maps account Id to name. Calendars whose account is disabled or missing are left out of
        // the list below.
        var names = accounts.ToDictionary(a => a.Id, a => a.Name);
        // Only accounts that own at least one writable calendar are offered, since requests are
        // entered into that account's calendar.
        foreach (var account in accounts.Where(a => calendars.Any(c => c.AccountId == a.Id && !c.ReadOnly)))
            cboAccount.Items.Add(new Choice(account.Id, account.Name));
        // Falls back to the first offered account. It stays null when the list is empty, and
        // Collect then rejects OK.
        cboAccount.SelectedItem = cboAccount.Items.Cast<Choice>().FirstOrDefault(c => c.Id == settings.AccountId)
                                  ?? cboAccount.Items.Cast<Choice>().FirstOrDefault();

        // Sorts by account order, then own calendars (empty Mailbox) before shared mailboxes, then
        // mailbox name, sort order and calendar name.
        foreach (var calendar in calendars.Where(c => names.ContainsKey(c.AccountId))
                     .OrderBy(c => accounts.FindIndex(a => a.Id == c.AccountId))
                     .ThenBy(c => c.Mailbox.Length != 0 ? 1 : 0)
                     .ThenBy(c => c.Mailbox)
                     .ThenBy(c => c.SortOrder)
                     .ThenBy(c => c.Name))
        {
            // For example, account "Büro" and calendar "Kalender" without a mailbox give "Büro –
            // Kalender". A shared mailbox adds its own middle segment.
            var text = names[calendar.AccountId] + " – " +
                       (calendar.Mailbox.Length > 0 ? calendar.Mailbox + " – " : string.Empty) + calendar.Name;
            clbCalendars.Items.Add(new Choice(calendar.Id, text), settings.CalendarIds.Contains(calendar.Id));
        }

        foreach (var type in page.Types)
        {
            // Numbers go in as current-culture strings, because Collect parses the cells as
            // strings. The combo cell gets the provider that matches the stored online name.
            var index = gridTypes.Rows.Add(
                type.Name,
                type.Minutes.ToString(CultureInfo.CurrentCulture),
                type.BufferMinutes.ToString(CultureInfo.CurrentCulture),
                OnlineChoice.Find(_onlineChoices, type.Online).Provider,
                type.Location,
                type.Description);
            // Keeps the existing type Id on the row, so Collect reuses it; rows added by the user
            // carry no Id.
            gridTypes.Rows[index].Tag = type.Id;
        }

        _workHours = WorkHours.Of(appOptions);
        // When false, the grid shows the working hours from the options instead of the page's
        // stored hours.
        var ownHours = settings.HasOwnHours(appOptions);
        foreach (var day in Days)
        {
            var index = gridHours.Rows.Add(
                CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day),
                WorkHours.Format(ownHours ? page.Hours : _workHours, day));
            gridHours.Rows[index].Tag = day;
        }

        chkOwnHours.Checked = ownHours;
        ShowOwnHours();
        // Stored values are clamped into the control range, because NumericUpDown rejects
        // out-of-range values; e.g. MaxDaysAhead 0 is shown as 1.
        numLead.Value = Math.Clamp(page.MinLeadHours, (int)numLead.Minimum, (int)numLead.Maximum);
        numMaxDays.Value = Math.Clamp(page.MaxDaysAhead, (int)numMaxDays.Minimum, (int)numMaxDays.Maximum);
        DialogHelper.SelectNearest(cboStep, StepValues, page.SlotStepMinutes);
        lblStatus.Text = StatusText(state);
        btnOk.Enabled = true;
        // Once the page exists on this server, the slug is shown fixed and suggestions are turned
        // off.
        if (Connected)
        {
            // Die Adresse ist angelegt: fest zeigen – nur der Name darf sich ändern
            cboSlug.Items.Add(settings.Slug);
            cboSlug.SelectedIndex = 0;
            cboSlug.Enabled = false;
            btnSuggest.Enabled = false;
            lblSlugInfo.Text = L.T("Die Adresse bleibt, auch wenn Sie den Namen ändern.");
            UpdateUrl();
        }
        else
        {
            UpdateUrl();
            // Suggestions are fetched automatically only when a name is already present.
            if (txtOwner.Text.Trim().Length > 0) await SuggestAsync();
        }
    }

    /// <summary>
    /// Asks the server for free slugs for the trimmed owner name and fills cboSlug. The list is
    /// cleared first so an old slug is never kept for a new name.
    /// </summary>
    private async Task SuggestAsync()
    {
        if (_session == null || Connected) return;
        var name = txtOwner.Text.Trim();
        _suggestedFor = name;
        cboSlug.Items.Clear();
        UpdateUrl();
        if (name.Length == 0)
        {
            lblSlugInfo.Text = L.T("Bitte zuerst Ihren Namen eingeben – daraus wird die Adresse gebildet.");
            return;
        }

        lblSlugInfo.Text = L.T("Vorschläge werden geladen …");
        btnSuggest.Enabled = false;
        try
        {
            var (licenseEmail, _) = Identity();
            // Sends the license email, or else the notification address, along with the name.
            var suggestions = await new BookingSync(_session).GetSlugSuggestionsAsync(name,
                licenseEmail.Length > 0 ? licenseEmail : txtNotify.Text.Trim());
            // If the name changed while waiting, a newer call has set _suggestedFor and this
            // answer is dropped, so a late reply cannot overwrite newer suggestions.
            if (IsDisposed || name != _suggestedFor) return;
            // Offers at most eight slugs, and only those the server marks as available.
            foreach (var s in suggestions.Where(x => x.Available).Take(8)) cboSlug.Items.Add(s.Slug);
            if (cboSlug.Items.Count > 0) cboSlug.SelectedIndex = 0;
            // Four cases: no slug could be built at all, every slug is taken, the first suggestion
            // is taken but others are free, or the first suggestion is free.
            lblSlugInfo.Text = suggestions.Count == 0
                ? L.T("Aus diesem Namen lässt sich keine Adresse bilden.")
                : cboSlug.Items.Count == 0
                    ? L.T("Alle Adressen zu diesem Namen sind vergeben – bitte an uns wenden.")
                    : !suggestions[0].Available
                        ? L.T("„{0}“ ist schon vergeben – bitte eine der freien Adressen wählen.", suggestions[0].Slug)
                        : L.T("Aus Ihrem Namen gebildet; weitere freie Adressen in der Auswahl.");
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            // Only network and API failures are turned into a hint; the button is re-enabled in
            // finally either way.
            if (!IsDisposed) lblSlugInfo.Text = L.T("Der Terminserver ist nicht erreichbar – Vorschläge später mit „Vorschläge“ holen.");
        }
        finally
        {
            if (!IsDisposed) btnSuggest.Enabled = true;
        }

        UpdateUrl();
    }

    private async void txtOwner_Leave(object? sender, EventArgs e)
    {
        // Asks again only when the trimmed name differs from the one last used for suggestions.
        if (!Connected && txtOwner.Text.Trim() != _suggestedFor) await SuggestAsync();
    }

    private async void btnSuggest_Click(object? sender, EventArgs e) => await SuggestAsync();

    private void cboSlug_SelectedIndexChanged(object? sender, EventArgs e) => UpdateUrl();

    /// <summary>
    /// The first line always names the server. Without a connection the second part says whether
    /// the page lives on another server, access was already requested, or OK will create the page.
    /// </summary>
    private string StatusText(BookingState state)
    {
        var text = L.T("Terminserver: {0} (Datei → Optionen → Server).", ServerUrl) + Environment.NewLine;
        if (!Connected)
        {
            text += _settings.IsConnected
                ? L.T("Die Seite ist auf einem anderen Terminserver angelegt – OK legt sie auf diesem neu an.")
                : _settings.AccessRequestedUtc is { } asked
                    ? L.T("Zugang am {0:d} angefragt. Nach der Freischaltung legt OK die Seite an.", asked.ToLocalTime())
                    : L.T("OK legt die Seite auf dem Terminserver an. Dafür ist die Freischaltung durch den Betreiber nötig.");
            return text;
        }

        // When connected, reports the last sync time and any last error from the sync state.
        text += state.LastSyncUtc is { } last
            ? L.T("Zuletzt abgeglichen: {0:g}", last.ToLocalTime())
            : L.T("Noch nicht abgeglichen – IxneVio gleicht alle paar Minuten ab.");
        if (state.LastError.Length > 0) text += Environment.NewLine + L.T("Fehler: ") + state.LastError;
        return text;
    }

    /// <summary>
    /// The link text always previews the address for the selected slug. Opening and copying are
    /// enabled only when connected and that slug equals the saved one, i.e. the page already exists
    /// at that address.
    /// </summary>
    private void UpdateUrl()
    {
        var slug = cboSlug.SelectedItem as string ?? string.Empty;
        lnkUrl.Text = ServerUrl + "/" + slug;
        var published = Connected && slug == _settings.Slug;
        lnkUrl.Enabled = published;
        btnCopyUrl.Enabled = published;
    }

    private void lnkUrl_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // UseShellExecute hands the URL to the shell, which opens it in the default browser.
        Process.Start(new ProcessStartInfo(lnkUrl.Text) { UseShellExecute = true });
    }

    private void btnCopyUrl_Click(object? sender, EventArgs e) => Clipboard.SetText(lnkUrl.Text);

    /// <summary>
    /// Defaults for the new-row line: 30 minutes, 0 buffer, no online meeting. They are strings
    /// because Collect parses the text cells, and the enum fits the combo column's ValueMember.
    /// </summary>
    private void gridTypes_DefaultValuesNeeded(object? sender, DataGridViewRowEventArgs e)
    {
        e.Row.Cells[colTypeMinutes.Index].Value = "30";
        e.Row.Cells[colTypeBuffer.Index].Value = "0";
        e.Row.Cells[colTypeOnline.Index].Value = OnlineMeetingProvider.None;
    }

    private async void btnOk_Click(object? sender, EventArgs e)
    {
        // Validation runs before the session check, so errors are reported even without a session.
        if (!Collect(out var error, out var focus))
        {
            MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            DialogHelper.FocusSafely(focus);
            return;
        }

        if (_session == null) return;
        btnOk.Enabled = false;
        btnCancel.Enabled = false;
        Cursor = Cursors.WaitCursor;
        try
        {
            // Saving comes before the sync, so the settings survive even if the server cannot be
            // reached, as the message below states.
            await _settings.SaveAsync(_session.Store);
            await new BookingSync(_session).RunAsync(uploadBusy: true);
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (BookingApiException ex) when (ex.Status is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.Conflict)
        {
            await OfferAccessRequestAsync(ex.Message);
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            var ask = MessageBox.Show(this,
                L.T("Der Terminserver {0} ist nicht erreichbar:", ServerUrl) + Environment.NewLine +
                ex.Message + Environment.NewLine + Environment.NewLine +
                L.T("Die Einstellungen sind gespeichert und werden übernommen, sobald der Server wieder erreichbar ist. Schließen?"),
                Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            // Only on OK does the dialog close with OK; Cancel leaves it open with its inputs.
            if (ask == DialogResult.OK)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Terminvereinbarung einrichten"), ex);
        }
        finally
        {
            // Controls are restored only if the form still exists after the await.
            if (!IsDisposed)
            {
                btnOk.Enabled = true;
                btnCancel.Enabled = true;
                Cursor = Cursors.Default;
            }
        }
    }

    /// <summary>
    /// Asks whether to send an access request to the server operator, mentioning the date of an
    /// earlier request if there was one. No, or a missing session, returns without doing anything.
    /// </summary>
    private async Task OfferAccessRequestAsync(string serverMessage)
    {
        var email = Identity().LicenseEmail;
        var asked = _settings.AccessRequestedUtc;
        if (MessageBox.Show(
                this,
                serverMessage + Environment.NewLine + Environment.NewLine +
                L.T("Soll IxneVio beim Betreiber des Terminservers ({0}) den Zugang für {1} anfragen? ",
                    ServerUrl, email) +
                L.T("Er meldet sich dann bei Ihnen und bespricht die Möglichkeiten – etwa die Nutzung dieses Terminservers oder einen eigenen Server.") +
                (asked is { } d ? L.T("{0}{1}Sie haben am {2:d} bereits angefragt.", Environment.NewLine, Environment.NewLine, d.ToLocalTime()) : string.Empty),
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes || _session == null)
            return;

        UseWaitCursor = true;
        try
        {
            var result = await new BookingSync(_session).RequestAccessAsync(new AccessRequest
            {
                Email = email,
                Name = txtOwner.Text.Trim(),
                Slug = cboSlug.SelectedItem as string ?? string.Empty,
                NotifyEmail = txtNotify.Text.Trim(),
                AppVersion = "IxneVio " + DialogHelper.AppVersion
            });
            // The request time is saved so StatusText and later prompts can show it.
            _settings.AccessRequestedUtc = DateTime.UtcNow;
            await _settings.SaveAsync(_session.Store);
            UseWaitCursor = false;
            MessageBox.Show(
                this,
                result.Status == "allowed"
                    ? L.T("Ihre Adresse ist inzwischen freigeschaltet. Bitte noch einmal OK klicken.")
                    : L.T("Ihre Anfrage ist beim Betreiber des Terminservers eingegangen. Sie erhalten ein Mail, sobald Ihr Zugang freigeschaltet ist.") +
                      Environment.NewLine + Environment.NewLine +
                      L.T("Ihre Einstellungen sind gespeichert – danach genügt hier OK."),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            UseWaitCursor = false;
            MessageBox.Show(
                this,
                L.T("Die Anfrage konnte nicht gesendet werden: ") + ex.Message,
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>Lizenz- und Benachrichtigungs-Adresse, wie sie an den Terminserver gehen.</summary>
    private (string LicenseEmail, string LicenseKey) Identity()
    {
        // An empty license email falls back to the trimmed notification address.
        var (licenseEmail, licenseKey) = License();
        return (licenseEmail.Length > 0 ? licenseEmail : txtNotify.Text.Trim(), licenseKey);
    }

    /// <summary>
    /// Without a license service, or in demo mode, both parts are empty.
    /// </summary>
    private static (string LicenseEmail, string LicenseKey) License()
    {
        var services = DcServices.Current;
        var license = services.License;
        if (services.Options.IsDemo || license == null) return (string.Empty, string.Empty);
        var data = license.Load();
        return (license.LicensedEmail(data) ?? string.Empty, license.ValidKey(data) ?? string.Empty);
    }

    /// <summary>Liest das Formular aus; bei Fehlern wird der passende Tab gewählt.</summary>
    private bool Collect(out string error, out Control? focus)
    {
        error = string.Empty;
        focus = null;

        if (txtOwner.Text.Trim().Length == 0)
        {
            tabs.SelectedTab = tabGeneral;
            error = L.T("Bitte Ihren Namen angeben – daraus wird die Adresse der Seite gebildet.");
            focus = txtOwner;
            return false;
        }

        var slug = cboSlug.SelectedItem as string ?? string.Empty;
        // A slug is needed only when the page is enabled or already connected, so a disabled page
        // can still be saved without one.
        if (slug.Length == 0 && (chkEnabled.Checked || Connected))
        {
            tabs.SelectedTab = tabGeneral;
            error = L.T("Bitte eine Adresse wählen (Schaltfläche „Vorschläge“).");
            focus = btnSuggest;
            return false;
        }

        if (txtTitle.Text.Trim().Length == 0)
        {
            tabs.SelectedTab = tabGeneral;
            error = L.T("Bitte eine Überschrift für die Seite angeben.");
            focus = txtTitle;
            return false;
        }

        var notify = txtNotify.Text.Trim();
        if (notify.Length > 0 && !MailAddress.TryCreate(notify, out _))
        {
            tabs.SelectedTab = tabGeneral;
            error = L.T("Die Adresse für Benachrichtigungen ist ungültig.");
            focus = txtNotify;
            return false;
        }

        if (cboAccount.SelectedItem is not Choice account)
        {
            tabs.SelectedTab = tabGeneral;
            error = L.T("Bitte das Konto wählen, in dessen Kalender die Anfragen eingetragen werden.");
            focus = cboAccount;
            return false;
        }

        var types = new List<AppointmentType>();
        foreach (DataGridViewRow row in gridTypes.Rows)
        {
            if (row.IsNewRow) continue;
            var name = (row.Cells[colTypeName.Index].Value as string ?? string.Empty).Trim();
            // Rows without a name are skipped, even if their other cells are filled.
            if (name.Length == 0) continue;
            // An empty buffer counts as "0". The duration must be 5 to 1440 and the buffer 0 to
            // 1440; a cell value that is not a string fails the parse.
            if (!int.TryParse(row.Cells[colTypeMinutes.Index].Value as string, out var minutes) || minutes is < 5 or > 1440 ||
                !int.TryParse(row.Cells[colTypeBuffer.Index].Value as string ?? "0", out var buffer) || buffer is < 0 or > 1440)
            {
                tabs.SelectedTab = tabTypes;
                error = L.T("Terminart „{0}“: Dauer 5 bis 1440 Minuten, Puffer 0 bis 1440 Minuten.", name);
                focus = gridTypes;
                return false;
            }

            // Anything other than a provider value counts as no online meeting, which is stored as
            // an empty Online name.
            var provider = row.Cells[colTypeOnline.Index].Value is OnlineMeetingProvider p
                ? p
                : OnlineMeetingProvider.None;
            var type = new AppointmentType
            {
                Name = name,
                Minutes = minutes,
                BufferMinutes = buffer,
                Online = provider == OnlineMeetingProvider.None ? string.Empty : OnlineMeetings.Name(provider),
                Location = (row.Cells[colTypeLocation.Index].Value as string ?? string.Empty).Trim(),
                Description = (row.Cells[colTypeDescription.Index].Value as string ?? string.Empty).Trim()
            };
            if (row.Tag is string id) type.Id = id;
            types.Add(type);
        }

        if (types.Count == 0)
        {
            tabs.SelectedTab = tabTypes;
            error = L.T("Bitte mindestens eine Terminart anlegen.");
            focus = gridTypes;
            return false;
        }

        var hours = new List<WeeklyHours>();
        foreach (DataGridViewRow row in gridHours.Rows)
        {
            var day = (DayOfWeek)row.Tag!;
            // Splits the cell at commas or semicolons, then each interval at a hyphen or en dash.
            // For example, "08:00-12:00; 13:00–17:00" gives two intervals, while "12:00-08:00" is
            // rejected because the end is not after the start.
            var intervals = (row.Cells[colHours.Index].Value as string ?? string.Empty).Trim()
                .Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var interval in intervals)
            {
                var parts = interval.Split(['-', '–'], StringSplitOptions.TrimEntries);
                if (parts.Length != 2 ||
                    !WeeklyHours.TryParseTime(parts[0], out var from) ||
                    !WeeklyHours.TryParseTime(parts[1], out var to) || to <= from)
                {
                    tabs.SelectedTab = tabHours;
                    error = L.T("{0}: „{1}“ ist keine gültige Zeit (z. B. 08:00-12:00).",
                        row.Cells[colDay.Index].Value, interval);
                    focus = gridHours;
                    return false;
                }

                hours.Add(new WeeklyHours { Day = day, From = Format(from), To = Format(to) });
            }
        }

        // With own hours off, the grid holds the working hours, so those are still collected and
        // checked here.
        if (chkEnabled.Checked && hours.Count == 0)
        {
            tabs.SelectedTab = tabHours;
            error = L.T("Bitte mindestens eine Buchungszeit eintragen.");
            focus = gridHours;
            return false;
        }

        var calendars = clbCalendars.CheckedItems.Cast<Choice>().Select(c => c.Id).ToList();
        if (chkEnabled.Checked && calendars.Count == 0)
        {
            tabs.SelectedTab = tabCalendars;
            error = L.T("Bitte mindestens einen Kalender wählen, dessen Termine die Zeit belegen.");
            focus = clbCalendars;
            return false;
        }

        _settings.Enabled = chkEnabled.Checked;
        _settings.Slug = slug;
        _settings.AccountId = account.Id;
        _settings.CalendarIds = calendars;

        var page = _settings.Page;
        page.Title = txtTitle.Text.Trim();
        page.OwnerName = txtOwner.Text.Trim();
        page.Description = txtDescription.Text.Trim().Replace("\r\n", "\n");
        page.NotifyEmail = notify;
        page.Types = types;
        page.Hours = hours;
        _settings.OwnHours = chkOwnHours.Checked;
        page.MinLeadHours = (int)numLead.Value;
        page.MaxDaysAhead = (int)numMaxDays.Value;
        // Falls back to 30 minutes when no step is selected.
        page.SlotStepMinutes = cboStep.SelectedIndex >= 0 ? StepValues[cboStep.SelectedIndex] : 30;
        page.Enabled = _settings.Enabled;
        // Sets the local time zone only when none is stored; an existing zone is kept.
        if (string.IsNullOrWhiteSpace(page.TimeZone)) page.TimeZone = BookingSettings.LocalTimeZoneId();
        return true;
    }

    /// <summary>Eigene Buchungszeiten statt der Arbeitszeit an/aus: die Zeiten-Tabelle ist je nach Modus bearbeitbar.</summary>
    private void chkOwnHours_CheckedChanged(object? sender, EventArgs e)
    {
        // Switching off cancels any pending cell edit and resets every row to the working hours.
        // Switching on keeps the current text as a starting point.
        if (!chkOwnHours.Checked)
        {
            // Beim Ausschalten sieht man sofort, welche Zeiten nun gelten
            gridHours.CancelEdit();
            foreach (DataGridViewRow row in gridHours.Rows)
                row.Cells[colHours.Index].Value = WorkHours.Format(_workHours, (DayOfWeek)row.Tag!);
        }

        ShowOwnHours();
    }

    private void ShowOwnHours()
    {
        // Makes the hours column read-only and dims its text while the working hours apply, using
        // theme colors in dark mode.
        colHours.ReadOnly = !chkOwnHours.Checked;
        gridHours.DefaultCellStyle.ForeColor = Theme.IsDark
            ? chkOwnHours.Checked ? Theme.Text : Theme.TextMuted
            : chkOwnHours.Checked ? SystemColors.WindowText : SystemColors.GrayText;
    }

    /// <summary>
    /// "hh" shows only the hour part of a TimeSpan, so 24 hours would print "00:00". Values of 24
    /// hours or more are therefore written as "24:00".
    /// </summary>
    private static string Format(TimeSpan time) =>
        time.TotalHours >= 24 ? "24:00" : time.ToString("hh\\:mm", CultureInfo.InvariantCulture);
}
