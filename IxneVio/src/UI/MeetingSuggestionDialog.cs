/*
 * Edits the options for meeting suggestions and, when opened from a draft, searches free times in
 * the chosen calendars and turns the checked ones into a proposal. The constructor picks one of
 * three modes. Without a session, Load returns early and every action that checks _session or
 * _loaded does nothing. In settings mode the results are hidden and OK hands back Options. In
 * draft mode the recipients become guests. The Load handler reads the saved app options, work
 * hours, accounts and calendars, fills the controls and sets _loaded. ReadOptions then turns the
 * controls back into options for Generate, Recheck, add-one and Apply, and each search first loads
 * busy times for the chosen range.
 */
using WelnoTix.Booking;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.Windows.Forms.Extensions;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Vorgaben und gefundene Vorschläge für Terminvorschläge. „Generieren“ sucht zu den
/// Vorgaben freie Zeiten in den ausgewählten Kalendern; die angehakten Vorschläge lassen
/// sich „mit Vorbehalt“ in einen Kalender eintragen – oder nur zur Nachricht hinzufügen.
/// </summary>
public class MeetingSuggestionDialog : Form
{
    /// <summary>
    /// Index-aligned with the cboDuration items: "1 Stunde" sits at index 3 and maps to 60.
    /// ReadOptions looks the duration up by SelectedIndex, so both lists must change together.
    /// </summary>
    private static readonly int[] DurationValues = { 15, 30, 45, 60, 90, 120, 180, 240 };

    /// <summary>
    /// Null only after the parameterless constructor; Load, the search handlers and Apply all
    /// return early when it is null.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// True only from the settings constructor. It locks days and hours, and keeps changed types
    /// and locations from being saved at once.
    /// </summary>
    private readonly bool _settingsOnly;
    /// <summary>
    /// False until Load has filled every control. The search and apply handlers and
    /// cboType_SelectedIndexChanged check it, and FillTypes clears it for a moment.
    /// </summary>
    private bool _loaded;
    private readonly string _subject = string.Empty;
    private readonly IReadOnlyList<EmailContact> _recipients = Array.Empty<EmailContact>();
    /// <summary>
    /// Replaced in Load by the saved defaults in draft mode, and by the options read on OK in
    /// settings mode; the Options property returns it.
    /// </summary>
    private MeetingSuggestionOptions _options = new MeetingSuggestionOptions();
    /// <summary>
    /// Every slot offered during this dialog's life. It is passed to Generate so later searches
    /// skip these times, and it only grows.
    /// </summary>
    private List<MeetingSlot> _shown = new List<MeetingSlot>();

    /// <summary>Von Übernehmen.</summary>
    public string Html { get; private set; } = string.Empty;

    /// <summary>Von Übernehmen: ID der Vorschlagsnachricht zum Protokollieren, oder leer.</summary>
    public string ProposalId { get; private set; } = string.Empty;

    /// <summary>Zum Entwerfen: die finalen Vorgaben – um sie als Standard einzustellen.</summary>
    public MeetingSuggestionOptions Options => _options;

    /// <summary>
    /// Work hours loaded in Load; handed to Resolve and carried unchanged into every ReadOptions
    /// result.
    /// </summary>
    private List<WeeklyHours> _hours = new List<WeeklyHours>();
    /// <summary>
    /// Standard locations shown in cboLocation; changed by btnLocation_Click and saved at once in
    /// draft mode.
    /// </summary>
    private List<string> _locations = new List<string>();
    /// <summary>
    /// Working list of meeting types, filled from the resolved options in Load and replaced by
    /// btnTypes_Click when MeetingTypesDialog returns OK.
    /// </summary>
    private List<MeetingType> _types = new List<MeetingType>();

    /// <summary>Nur zur Ansicht und zum Entwerfen (ohne Profil): Vorgaben bearbeiten.</summary>
    public MeetingSuggestionDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the controls and their texts exist when
        // Localizer.Apply is called.
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Nur zum Einstellen der Standard-Vorgaben (Einstellungen → App).
    /// </summary>
    public MeetingSuggestionDialog(ProfileSession session, MeetingSuggestionOptions options)
        : this()
    {
        _session = session;
        _settingsOnly = true;
        // Stored before Load runs; in settings mode Load keeps these options instead of reading
        // the saved defaults.
        _options = options.Clone();

        Text = L.T("Vorgaben für Terminvorschläge");
        grpResults.Visible = false;
        btnGenerate.Visible = false;
        btnApply.Text = L.T("OK");
        // The buttons are right-aligned under grpSettings with a 6-pixel gap, and the width
        // shrinks to the group plus equal margins. With the designer sizes, Cancel goes to 548 -
        // 88 = 460, Apply to 460 - 6 - 88 = 366, and the client width becomes 548 + 12 = 560.
        btnCancel.Left = grpSettings.Right - btnCancel.Width;
        btnApply.Left = btnCancel.Left - 6 - btnApply.Width;
        ClientSize = new System.Drawing.Size(grpSettings.Right + grpSettings.Left,
            ClientSize.Height);
    }

    /// <summary>
    /// Im E-Mail-Entwurf: die Empfänger des Entwurfs sind von Anfang an die Gäste der Termine.
    /// </summary>
    public MeetingSuggestionDialog(ProfileSession session, string subject,
        IReadOnlyList<EmailContact> recipients)
        : this()
    {
        // The subject is shown in txtSubject for editing; the recipients are only read again in
        // btnApply_Click to build the guest list.
        _session = session;
        _subject = subject;
        _recipients = recipients;
        txtSubject.Text = subject;
    }

    /// <summary>
    /// Array order follows DayOfWeek, Sunday = 0 to Saturday = 6, so index i is (DayOfWeek)i when
    /// loading and reading the days; the on-screen order Monday to Sunday comes only from the
    /// control positions.
    /// </summary>
    private CheckBox[] DayBoxes => new[]
    {
        chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday
    };

    /// <summary>
    /// Runs as async void, so the form is shown while loading goes on. Apply and Generate stay
    /// disabled until every control is filled.
    /// </summary>
    private async void MeetingSuggestionDialog_Load(object? sender, EventArgs e)
    {
        // Parameterless constructor: nothing is loaded, _loaded stays false and the buttons keep
        // their designer state.
        if (_session == null)
        {
            return;
        }
        btnApply.Enabled = btnGenerate.Enabled = false;

        AppOptions appOptions;
        List<MailAccount> accounts;
        List<FolderItem> calendars;
        FolderItem? defaultCalendar;
        try
        {
            // The app options are read once here, and the work hours for appointments are derived
            // from them.
            appOptions = await AppOptions.LoadAsync(_session.Store);
            _hours = await WorkHours.ForAppointmentsAsync(_session.Store, appOptions);
            if (!_settingsOnly)
            {
                // In the draft the saved defaults are the starting point; in settings mode the
                // options passed in are kept.
                _options = appOptions.MeetingSuggestions.Clone();
            }
            // Only enabled accounts are kept, in their sort order; that order also sorts the
            // calendars below.
            accounts = (await _session.Store.GetAccountsAsync())
                .Where(a => a.Enabled).OrderBy(a => a.SortOrder).ToList();
            calendars = await _session.Items.GetFoldersAsync(FolderKind.Calendar);
            defaultCalendar = await _session.Items.GetDefaultCalendarAsync();
        }
        catch (Exception ex)
        {
            // On failure the error is shown and the method returns, so _loaded stays false and
            // Apply and Generate stay disabled.
            Program.ShowError(L.T("Terminvorschläge laden"), ex);
            return;
        }
        // The dialog may have been closed while loading ran; writing to disposed controls would
        // then throw.
        if (IsDisposed)
        {
            return;
        }

        // Resolve is given the work hours; the fields read below, including FromMinutes.Value and
        // ToMinutes.Value, are taken from its result.
        var o = _options.Resolve(_hours);
        // Maps account id to display name. Calendars whose account is not in this map, such as
        // those of disabled accounts, are filtered out of both lists below.
        var names = accounts.ToDictionary(a => a.Id, a => a.Name);
        // Gives the calendar ids that start checked in the busy list.
        var busy = MeetingSuggestions.BusyCalendarIds(o, calendars);

        cboTarget.Items.Add(new Choice(string.Empty, L.T("(nicht eintragen)")));
        // Calendars are grouped by account order. Within an account, the false key of an empty
        // Mailbox sorts first, so the calendars without a mailbox come before the others; then the
        // order is by mailbox, SortOrder and name.
        foreach (var c in calendars
            .Where(c => names.ContainsKey(c.AccountId))
            .OrderBy(c => accounts.FindIndex(a => a.Id == c.AccountId))
            .ThenBy(c => c.Mailbox.Length > 0).ThenBy(c => c.Mailbox).ThenBy(c => c.SortOrder)
            .ThenBy(c => c.Name))
        {
            // Shown as "Account – Mailbox – Calendar", with the mailbox part left out when it is
            // empty.
            var text = names[c.AccountId] + " – " + (c.Mailbox.Length > 0 ? c.Mailbox + " – " : "")
                + c.Name;
            clbBusyCalendars.Items.Add(new Choice(c.Id, text), busy.Contains(c.Id));
            // Read-only calendars can still count as busy but cannot take tentative entries.
            if (!c.ReadOnly)
            {
                cboTarget.Items.Add(new Choice(c.Id, text));
            }
        }
        // A snapshot of the target entries, taken after all writable calendars have been added.
        var choices = cboTarget.Items.Cast<Choice>().ToList();
        // Index 0 is always "(nicht eintragen)". Fallback order: the saved target, the default
        // calendar, the first writable calendar, and last "(nicht eintragen)" when none is
        // writable.
        cboTarget.SelectedItem = o.DoNotEnter ? choices[0]
            : choices.Skip(1).FirstOrDefault(c => c.Id == o.TargetCalendarId) ??
              choices.Skip(1).FirstOrDefault(c => c.Id == defaultCalendar?.Id) ??
              choices.Skip(1).FirstOrDefault() ?? choices[0];

        // Saved values may lie outside the control limits, and setting NumericUpDown.Value outside
        // them throws, so every value is clamped first.
        numStartDays.Value = Math.Clamp(o.StartDays, (int)numStartDays.Minimum,
            (int)numStartDays.Maximum);
        numRangeDays.Value = Math.Clamp(o.RangeDays, (int)numRangeDays.Minimum,
            (int)numRangeDays.Maximum);
        numCount.Value = Math.Clamp(o.Count, (int)numCount.Minimum, (int)numCount.Maximum);
        // DurationValues is index-aligned with cboDuration, so the helper works on the same
        // positions that ReadOptions reads back.
        DialogHelper.SelectNearest(cboDuration, DurationValues, o.DurationMinutes);

        var boxes = DayBoxes;
        for (var i = 0; i < 7; i++)
        {
            // Index i is (DayOfWeek)i. With Days holding Monday to Friday, boxes 1 to 5 are
            // checked, while Sunday (0) and Saturday (6) are not.
            boxes[i].Checked = o.Days.Contains((DayOfWeek)i);
        }
        // TimeValue clamps to 0–1439, so a stored end of 1440 shows as 23:59, and Minutes reads it
        // back as 1440.
        dtpFrom.Value = TimeValue(o.FromMinutes.Value);
        dtpTo.Value = TimeValue(o.ToMinutes.Value);
        // In settings mode the days and hours stay locked; they appear as resolved for display and
        // are still written back through ReadOptions.
        foreach (var b in boxes)
        {
            b.Enabled = !_settingsOnly;
        }
        dtpFrom.Enabled = dtpTo.Enabled = !_settingsOnly;

        // cboOnline is filled before SelectOnline runs, because SelectOnline falls back to
        // Items[0].
        cboOnline.Items.AddRange(OnlineChoice.All().Cast<object>().ToArray());
        SelectOnline(o.Online);
        _locations = o.Locations.ToList();
        cboLocation.Items.AddRange(_locations.Cast<object>().ToArray());
        // The items come from the standard locations, but the text may be any location, typed or
        // stored.
        cboLocation.Text = o.Location;
        // Stored texts use \n; MultiLine turns them into the line breaks a multiline TextBox
        // shows.
        txtIntro.Text = MultiLine(o.IntroText);
        txtOutro.Text = MultiLine(o.OutroText);

        _types = o.Types.Select(t => t.Clone()).ToList();
        // Runs while _loaded is still false, so selecting the saved type does not overwrite the
        // buffers and location set next.
        FillTypes(o.TypeId);
        numBefore.Value = Math.Clamp(o.BeforeMinutes, (int)numBefore.Minimum,
            (int)numBefore.Maximum);
        numAfter.Value = Math.Clamp(o.AfterMinutes, (int)numAfter.Minimum,
            (int)numAfter.Maximum);
        // The button states depend on the location text and list contents set above, so they are
        // updated only now.
        UpdateLocationButton();
        UpdateSuggestionButtons();

        // Must be set before GenerateAsync, which returns at once while _loaded is false.
        _loaded = true;
        btnApply.Enabled = btnGenerate.Enabled = true;
        // In the draft the first suggestions are searched for right away; in settings mode nothing
        // is searched for.
        if (!_settingsOnly)
        {
            // Awaited here; GenerateAsync catches and shows its own errors.
            await GenerateAsync();
        }
    }

    /// <summary>
    /// Rebuilds cboType with the "(kein Termintyp)" Choice at index 0 followed by _types. It
    /// selects the type whose Id equals selectedId, or index 0 when no type matches.
    /// </summary>
    private void FillTypes(string selectedId)
    {
        // Setting SelectedItem fires cboType_SelectedIndexChanged; clearing _loaded meanwhile
        // keeps that handler from copying the type's duration, buffers and location over what the
        // user set. The previous state is restored afterwards rather than set to true, because the
        // Load handler calls this before loading has finished.
        var loaded = _loaded;
        _loaded = false;
        cboType.Items.Clear();
        cboType.Items.Add(new Choice(string.Empty, L.T("(kein Termintyp)")));
        foreach (var t in _types)
        {
            cboType.Items.Add(t);
        }
        cboType.SelectedItem = _types.FirstOrDefault(t => t.Id == selectedId) ??
                               (object)cboType.Items[0];
        _loaded = loaded;
    }

    /// <summary>
    /// Copies the chosen type's duration, buffers, online kind and location into the controls, so
    /// the user can still change them afterwards.
    /// </summary>
    private void cboType_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // The "(kein Termintyp)" entry is a Choice, not a MeetingType, so picking it keeps the
        // current values.
        if (!_loaded || cboType.SelectedItem is not MeetingType t)
        {
            return;
        }
        // A duration of zero or less leaves the current duration selection as it is.
        if (t.DurationMinutes > 0)
        {
            DialogHelper.SelectNearest(cboDuration, DurationValues, t.DurationMinutes);
        }
        numBefore.Value = Math.Clamp(t.BeforeMinutes, (int)numBefore.Minimum,
            (int)numBefore.Maximum);
        numAfter.Value = Math.Clamp(t.AfterMinutes, (int)numAfter.Minimum,
            (int)numAfter.Maximum);
        SelectOnline(t.Online);
        cboLocation.Text = t.Location;
        // With suggestions on screen, a type change checks whether they still fit the new duration
        // and buffers. Recheck runs fire-and-forget; its own catch reports errors.
        if (!_settingsOnly && clbSuggestions.Items.Count > 0)
        {
            _ = RecheckAsync();
        }
    }

    /// <summary>
    /// Selects the online entry whose Provider matches, or the first entry when none does.
    /// cboOnline must already be filled, as Load does before the first call.
    /// </summary>
    private void SelectOnline(OnlineMeetingProvider provider)
    {
        cboOnline.SelectedItem = cboOnline.Items.Cast<OnlineChoice>()
                                     .FirstOrDefault(c => c.Provider == provider) ??
                                 (object)cboOnline.Items[0];
    }

    /// <summary>
    /// Reloads busy times and keeps each shown suggestion for which Recheck still returns a slot,
    /// along with its checkmark. It fills the gap with new slots and rewrites the list sorted by
    /// start.
    /// </summary>
    private async Task RecheckAsync()
    {
        // With no calendar picked the recheck does nothing, and the old suggestions stay as they
        // were.
        if (_session == null || ReadOptions() is not { } o || o.CalendarIds.Count == 0)
        {
            return;
        }
        // btnAddOne is disabled as well; the finally block enables it again through
        // UpdateSuggestionButtons.
        btnApply.Enabled = btnGenerate.Enabled = btnAddOne.Enabled = false;
        try
        {
            // Read once, so Recheck and Generate both judge against the same moment.
            var now = DateTime.Now;
            var days = now.Date.AddDays(o.StartDays);
            // Busy times are loaded from StartDays days after today's midnight through RangeDays +
            // 1 days, so the last day of the range is covered in full.
            var busy = await MeetingSuggestions.LoadBusyAsync(_session, o.CalendarIds, days,
                days.AddDays(o.RangeDays + 1));
            if (IsDisposed)
            {
                return;
            }

            // Vorschläge behalten, die noch frei und passend sind; andere durch neue ersetzen.
            var items = clbSuggestions.Items.Cast<SlotItem>().ToList();
            var keep = new List<(MeetingSlot Slot, bool Checked)>();
            for (var i = 0; i < items.Count; i++)
            {
                // A kept slot must not overlap an earlier kept one. A longer duration or buffers
                // from the new type can make neighbouring suggestions collide, and the later one
                // is then replaced.
                if (MeetingSuggestions.Recheck(o, busy, now, items[i].Slot.Start)
                    is { } slot &&
                    !keep.Any(k => k.Slot.Start < slot.End && k.Slot.End > slot.Start))
                {
                    // The slot returned by Recheck is kept, not the old item, together with the
                    // old checkmark.
                    keep.Add((slot, clbSuggestions.GetItemChecked(i)));
                }
            }
            // Each dropped suggestion is made up for by one new slot; o.Count is lowered so
            // Generate looks for exactly that many, keeping the list the same length as before.
            var missing = items.Count - keep.Count;
            var replacements = new List<MeetingSlot>();
            if (missing > 0)
            {
                o.Count = missing;
                // _shown holds every slot offered in this dialog so far, so repeated "Generieren"
                // clicks and replacements move on to other times rather than repeating earlier
                // ones.
                replacements = MeetingSuggestions.Generate(o, busy, now, _shown,
                    keep.Select(k => k.Slot));
                _shown.AddRange(replacements);
            }

            clbSuggestions.Items.Clear();
            // Replacements are added checked, then everything is merged by start, so new slots sit
            // between kept ones in time order.
            foreach (var (slot, isChecked) in
                keep.Concat(replacements.Select(a => (Slot: a, Checked: true)))
                    .OrderBy(x => x.Slot.Start))
            {
                clbSuggestions.Items.Add(new SlotItem(slot), isChecked);
            }
            // Three outcomes: all kept; all replaced; or fewer free times found than were dropped,
            // shown with both counts.
            lblStatus.Text = missing == 0
                ? L.T("Alle Vorschläge passen auch zum gewählten Termintyp.")
                : replacements.Count == missing
                    ? L.T("{0} Vorschläge passten nicht zum gewählten Termintyp " +
                          "(Dauer, Vor- oder Nachbereitung) und wurden ersetzt.", missing)
                    : L.T("{0} Vorschläge passten nicht zum gewählten Termintyp; " +
                          "nur {1} freie Zeiten als Ersatz gefunden.",
                        missing, replacements.Count);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Terminvorschläge"), ex);
        }
        finally
        {
            // The controls are touched only while the form exists; the buttons come back whether
            // the recheck succeeded or failed.
            if (!IsDisposed)
            {
                btnApply.Enabled = btnGenerate.Enabled = true;
                UpdateSuggestionButtons();
            }
        }
    }

    /// <summary>
    /// Opens MeetingTypesDialog with the current types and locations. On OK it replaces _types and
    /// refills cboType, keeping the selected type by Id, or falling back to "(kein Termintyp)" if
    /// that type is gone.
    /// </summary>
    private async void btnTypes_Click(object? sender, EventArgs e)
    {
        if (_session != null && _loaded)
        {
            using var dialog = new MeetingTypesDialog(_types, _locations);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Read before _types is replaced, since the items in cboType are the old
                // MeetingType objects.
                var selectedId = (cboType.SelectedItem as MeetingType)?.Id ?? string.Empty;
                _types = dialog.Types;
                FillTypes(selectedId);
                // In the draft, changed types are saved to the app options at once; in settings
                // mode they go out with Options only when the dialog is confirmed with OK.
                if (!_settingsOnly)
                {
                    try
                    {
                        // The app options are loaded again just before saving, so only the Types
                        // list changes compared with what is stored.
                        var appOptions = await AppOptions.LoadAsync(_session.Store);
                        appOptions.MeetingSuggestions.Types = _types
                            .Select(t => t.Clone()).ToList();
                        await appOptions.SaveAsync(_session.Store);
                    }
                    catch (Exception ex)
                    {
                        Program.ShowError(L.T("Termintypen speichern"), ex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stored texts use \n; a multiline TextBox needs \r\n for line breaks.
    /// </summary>
    private static string MultiLine(string? text) =>
        (text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

    /// <summary>Steht der Ort schon in den Standardorten?</summary>
    private bool IsStandardLocation(string location) =>
        _locations.Contains(location, StringComparer.CurrentCultureIgnoreCase);

    private void cboLocation_TextChanged(object? sender, EventArgs e)
    {
        UpdateLocationButton();
    }

    /// <summary>
    /// The trimmed text is compared with the standard locations by current culture, ignoring case.
    /// Empty text disables the button, and the button label switches between add and remove.
    /// </summary>
    private void UpdateLocationButton()
    {
        var location = cboLocation.Text.Trim();
        btnLocation.Enabled = location.Length > 0;
        btnLocation.Text = location.Length > 0 && IsStandardLocation(location)
            ? L.T("Aus Standardorten entfe&rnen")
            : L.T("Zu &Standardorten hinzufügen");
    }

    /// <summary>
    /// Adds the trimmed location or removes it. Removal drops every entry equal to it ignoring
    /// case, e.g. both "Büro" and "büro".
    /// </summary>
    private async void btnLocation_Click(object? sender, EventArgs e)
    {
        var location = cboLocation.Text.Trim();
        if (_session == null || location.Length == 0)
        {
            return;
        }
        if (IsStandardLocation(location))
        {
            _locations.RemoveAll(l => string.Equals(l, location,
                StringComparison.CurrentCultureIgnoreCase));
        }
        else
        {
            _locations.Add(location);
        }
        // After the items are rebuilt, the text and the caret at its end are set again, so the
        // entry stays as the user typed it.
        cboLocation.Items.Clear();
        cboLocation.Items.AddRange(_locations.Cast<object>().ToArray());
        cboLocation.Text = location;
        cboLocation.SelectionStart = location.Length;
        UpdateLocationButton();
        // As with types, a changed location list is saved at once only in the draft. The button
        // stays disabled while saving so a second click cannot start another save.
        if (!_settingsOnly)
        {
            btnLocation.Enabled = false;
            try
            {
                var appOptions = await AppOptions.LoadAsync(_session.Store);
                appOptions.MeetingSuggestions.Locations = _locations.ToList();
                await appOptions.SaveAsync(_session.Store);
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Standardorte speichern"), ex);
            }
            finally
            {
                if (!IsDisposed)
                {
                    // Restores the Enabled state and label once saving has ended, whether it
                    // succeeded or failed.
                    UpdateLocationButton();
                }
            }
        }
    }

    /// <summary>
    /// Puts the minutes on a fixed day, clamped to 0–1439; for example 510 shows as 08:30, and 1440
    /// shows as 23:59.
    /// </summary>
    private static DateTime TimeValue(int minutes) =>
        new DateTime(2026, 1, 1).AddMinutes(Math.Clamp(minutes, 0, 1439));

    /// <summary>
    /// Reads the picker as minutes since midnight, e.g. 17:30 gives 1050.
    /// </summary>
    private static int Minutes(DateTimePicker picker)
    {
        var minutes = picker.Value.Hour * 60 + picker.Value.Minute;
        // The picker can show at most 23:59, which is read as 1440 so "bis 23:59" means up to
        // midnight; with 08:00 to 23:59 the span is 480 to 1440, i.e. 960 minutes.
        return minutes == 1439 ? 1440 : minutes;
    }

    /// <summary>
    /// Builds a new options object from the controls on every call, so callers such as RecheckAsync
    /// and btnAddOne_Click may change Count freely. It returns null after a warning when no weekday
    /// is checked or the time window is shorter than the duration.
    /// </summary>
    private MeetingSuggestionOptions? ReadOptions()
    {
        var boxes = DayBoxes;
        if (!boxes.Any(b => b.Checked))
        {
            DialogHelper.Warn(this, L.T("Bitte mindestens einen Wochentag auswählen."),
                chkMonday);
            return null;
        }
        // With nothing selected, SelectedIndex is -1 and the first value (15 minutes) is used.
        var duration = DurationValues[Math.Max(0, cboDuration.SelectedIndex)];
        // The window must hold at least one meeting; 08:00 to 08:30 with 45 minutes is refused.
        // Buffers are not counted here.
        if (Minutes(dtpTo) - Minutes(dtpFrom) < duration)
        {
            DialogHelper.Warn(this,
                L.T("Zwischen „von“ und „bis“ muss mindestens die Dauer eines Termins liegen."),
                dtpTo);
            return null;
        }

        // A null target or the empty-Id "(nicht eintragen)" entry both lead to DoNotEnter.
        var target = cboTarget.SelectedItem as Choice;
        // Days are listed in DayOfWeek order with Sunday first. TypeId is empty when "(kein
        // Termintyp)" is chosen. Intro and outro texts become null when they equal the standard
        // texts.
        return new MeetingSuggestionOptions
        {
            CalendarIds = clbBusyCalendars.CheckedItems.Cast<Choice>().Select(c => c.Id)
                .ToList(),
            DoNotEnter = target == null || target.Id.Length == 0,
            TargetCalendarId = target?.Id ?? string.Empty,
            StartDays = (int)numStartDays.Value,
            RangeDays = (int)numRangeDays.Value,
            Count = (int)numCount.Value,
            DurationMinutes = duration,
            Hours = _hours,
            Days = boxes.Select((b, i) => (b, i)).Where(x => x.b.Checked)
                .Select(x => (DayOfWeek)x.i).ToList(),
            FromMinutes = Minutes(dtpFrom),
            ToMinutes = Minutes(dtpTo),
            Locations = _locations.ToList(),
            Types = _types.Select(t => t.Clone()).ToList(),
            TypeId = (cboType.SelectedItem as MeetingType)?.Id ?? string.Empty,
            BeforeMinutes = (int)numBefore.Value,
            AfterMinutes = (int)numAfter.Value,
            Online = (cboOnline.SelectedItem as OnlineChoice)?.Provider
                     ?? OnlineMeetingProvider.None,
            Location = cboLocation.Text.Trim(),
            IntroText = CustomText(txtIntro, MeetingSuggestions.DefaultIntro),
            OutroText = CustomText(txtOutro, MeetingSuggestions.DefaultOutro)
        };
    }

    /// <summary>
    /// The text is trimmed and turned to \n line breaks before the comparison, so a standard text
    /// with extra spaces around it, or with \r\n breaks, still counts as the standard.
    /// </summary>
    private static string? CustomText(TextBox box, string standard)
    {
        var text = box.Text.Trim().Replace("\r\n", "\n");
        // A text equal to the standard text is stored as null, so the options carry no copy of it.
        return text == standard ? null : text;
    }

    private async void btnGenerate_Click(object? sender, EventArgs e)
    {
        await GenerateAsync();
    }

    /// <summary>
    /// Replaces the list with newly generated slots, all checked. They are added to _shown, so the
    /// next click offers other times.
    /// </summary>
    private async Task GenerateAsync()
    {
        if (_session == null || !_loaded || ReadOptions() is not { } o)
        {
            return;
        }
        // Without a busy calendar there is nothing to search against, so the user is warned and no
        // search starts.
        if (o.CalendarIds.Count == 0)
        {
            DialogHelper.Warn(this,
                L.T("Bitte mindestens einen Kalender für frei/besetzt auswählen."),
                clbBusyCalendars);
            return;
        }

        btnGenerate.Enabled = btnApply.Enabled = false;
        lblStatus.Text = L.T("Freie Zeiten werden gesucht …");
        try
        {
            var now = DateTime.Now;
            // With StartDays 1 and RangeDays 14, busy times load from tomorrow 00:00 to 15 days
            // after that.
            var days = now.Date.AddDays(o.StartDays);
            var busy = await MeetingSuggestions.LoadBusyAsync(_session, o.CalendarIds, days,
                days.AddDays(o.RangeDays + 1));
            if (IsDisposed)
            {
                return;
            }

            // Null as the last argument: unlike Recheck and add-one, no current slots are kept
            // alongside.
            var slots = MeetingSuggestions.Generate(o, busy, now, _shown, null);
            // A new list is built from the old slots plus the new ones.
            _shown = _shown.Concat(slots).ToList();
            clbSuggestions.Items.Clear();
            foreach (var slot in slots)
            {
                clbSuggestions.Items.Add(new SlotItem(slot), true);
            }
            // The status reports none found, fewer than Count, or a full set.
            lblStatus.Text = slots.Count == 0
                ? L.T("Im gewählten Zeitraum ist keine passende Zeit frei.")
                : slots.Count < o.Count
                    ? L.T("Nur {0} freie Zeiten gefunden. " +
                          "„Generieren“ sucht erneut, mit anderen Vorgaben auch andere Zeiten.",
                        slots.Count)
                    : L.T("„Generieren“ schlägt andere Zeiten vor. " +
                          "Übernommen werden die angehakten.");
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Terminvorschläge"), ex);
        }
        finally
        {
            if (!IsDisposed)
            {
                btnGenerate.Enabled = btnApply.Enabled = true;
                UpdateSuggestionButtons();
            }
        }
    }

    /// <summary>Die aktuell gezeigten Vorschläge – die angehakten kommen auch in die Nachricht.</summary>
    private List<MeetingSlot> CurrentSlots =>
        clbSuggestions.Items.Cast<SlotItem>().Select(i => i.Slot).ToList();

    private void clbSuggestions_SelectedIndexChanged(object? sender, EventArgs e)
    {
        UpdateSuggestionButtons();
    }

    /// <summary>
    /// Preview and remove depend on the selection; add-one follows btnGenerate, which is disabled
    /// while a search runs.
    /// </summary>
    private void UpdateSuggestionButtons()
    {
        // Preview and remove need a selected suggestion. Adding one is allowed only while no
        // search is running, which shows as btnGenerate being enabled.
        btnPreview.Enabled = btnRemove.Enabled = clbSuggestions.SelectedItem is SlotItem;
        btnAddOne.Enabled = _loaded && btnGenerate.Enabled;
    }

    /// <summary>
    /// Also wired to the list's double-click. It passes the currently checked busy calendars, all
    /// shown slots and the selected one to the preview.
    /// </summary>
    private void btnPreview_Click(object? sender, EventArgs e)
    {
        if (_session == null || clbSuggestions.SelectedItem is not SlotItem item)
        {
            return;
        }
        // Termine des eigenen Kalenders zwischen den Vorschlägen zeigen.
        var busyIds = clbBusyCalendars.CheckedItems.Cast<Choice>().Select(c => c.Id).ToList();
        using (var dialog = new MeetingPreviewForm(_session, busyIds, CurrentSlots, item.Slot))
        {
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// After a removal the selection stays at the same index, or moves to the new last item.
    /// Removing index 4 of 5 selects index 3.
    /// </summary>
    private void btnRemove_Click(object? sender, EventArgs e)
    {
        var index = clbSuggestions.SelectedIndex;
        if (index < 0)
        {
            return;
        }
        clbSuggestions.Items.RemoveAt(index);
        if (clbSuggestions.Items.Count > 0)
        {
            clbSuggestions.SelectedIndex = Math.Min(index, clbSuggestions.Items.Count - 1);
        }
        UpdateSuggestionButtons();
    }

    /// <summary>
    /// Searches one more free slot, avoiding both _shown and the current suggestions, and inserts
    /// it checked at its place by start time.
    /// </summary>
    private async void btnAddOne_Click(object? sender, EventArgs e)
    {
        if (_session == null || !_loaded || ReadOptions() is not { } o)
        {
            return;
        }
        if (o.CalendarIds.Count == 0)
        {
            DialogHelper.Warn(this,
                L.T("Bitte mindestens einen Kalender für frei/besetzt auswählen."),
                clbBusyCalendars);
            return;
        }

        btnGenerate.Enabled = btnApply.Enabled = btnAddOne.Enabled = false;
        try
        {
            var now = DateTime.Now;
            var days = now.Date.AddDays(o.StartDays);
            var busy = await MeetingSuggestions.LoadBusyAsync(_session, o.CalendarIds, days,
                days.AddDays(o.RangeDays + 1));
            if (IsDisposed)
            {
                return;
            }

            // Changes only this local options object; the controls still show the chosen count.
            o.Count = 1;
            var current = CurrentSlots;
            var slot = MeetingSuggestions.Generate(o, busy, now, _shown, current)
                .FirstOrDefault();
            // Generate gave no slot: FirstOrDefault on an empty list yields a default MeetingSlot
            // whose Start has 0 ticks.
            if (slot.Start.Ticks > 0)
            {
                // Recorded in _shown, so later searches skip this time too.
                _shown.Add(slot);
                // The list is kept sorted by start, so the insert position is the count of
                // suggestions that start earlier; for starts at 9:00 and 14:00, a new 11:00 goes
                // in at index 1.
                var index = current.Count(s => s.Start < slot.Start);
                clbSuggestions.Items.Insert(index, new SlotItem(slot));
                clbSuggestions.SetItemChecked(index, true);
                clbSuggestions.SelectedIndex = index;
                lblStatus.Text = L.T("Zusätzlicher Vorschlag: {0}",
                    MeetingSuggestions.Format(slot));
            }
            else
            {
                lblStatus.Text = L.T("Im gewählten Zeitraum ist keine weitere passende Zeit frei.");
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Terminvorschläge"), ex);
        }
        finally
        {
            if (!IsDisposed)
            {
                btnGenerate.Enabled = btnApply.Enabled = true;
                UpdateSuggestionButtons();
            }
        }
    }

    /// <summary>
    /// In settings mode, OK stores the options. In the draft, a subject and at least one checked
    /// suggestion are needed before ProposeAsync is called; it sets Html and ProposalId, and the
    /// dialog closes with OK.
    /// </summary>
    private async void btnApply_Click(object? sender, EventArgs e)
    {
        if (_session == null || !_loaded || ReadOptions() is not { } opts)
        {
            return;
        }
        // In settings mode OK only takes over the options; nothing is searched for or entered.
        if (_settingsOnly)
        {
            _options = opts;
            DialogResult = DialogResult.OK;
            return;
        }
        if (string.IsNullOrWhiteSpace(txtSubject.Text))
        {
            DialogHelper.Warn(this,
                L.T("Bitte einen Betreff für den Terminvorschlag eingeben."), txtSubject);
            return;
        }
        // Only checked suggestions are proposed, sorted by start time whatever order the list is
        // in.
        var slots = clbSuggestions.CheckedItems.Cast<SlotItem>().Select(i => i.Slot)
            .OrderBy(s => s.Start).ToList();
        if (slots.Count == 0)
        {
            DialogHelper.Warn(this,
                L.T("Bitte zuerst Vorschläge generieren und die gewünschten anhaken."),
                btnGenerate);
            return;
        }

        btnGenerate.Enabled = btnApply.Enabled = btnAddOne.Enabled = false;
        try
        {
            var type = cboType.SelectedItem as MeetingType;
            // Guests come from the draft's recipients; a null name becomes an empty string.
            var guests = _recipients.Select(r =>
                new AddressInfo(r.Name ?? string.Empty, r.Email)).ToList();
            (Html, ProposalId) = await MeetingSuggestions.ProposeAsync(_session, opts, slots,
                txtSubject.Text.Trim(), guests, type);
            // Setting DialogResult closes the modal dialog, and the caller then reads Html and
            // ProposalId.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Terminvorschläge eintragen"), ex);
            // Buttons are enabled again only on failure; on success the dialog closes.
            btnGenerate.Enabled = btnApply.Enabled = true;
            UpdateSuggestionButtons();
        }
    }

    /// <summary>
    /// ToString is the text the list controls show.
    /// </summary>
    private sealed record Choice(string Id, string Text)
    {
        /// <summary>
        /// Its Id is a calendar id, or empty for "(nicht eintragen)" and "(kein Termintyp)".
        /// </summary>
        public override string ToString() => Text;
    }

    private sealed record SlotItem(MeetingSlot Slot)
    {
        /// <summary>
        /// Uses the same formatting as the "Zusätzlicher Vorschlag" status text.
        /// </summary>
        public override string ToString() => MeetingSuggestions.Format(Slot);
    }

    /// <summary>
    /// Disposes the container that owns the tooltip, then the form itself.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer? components = null;
    private GroupBox grpSettings;
    private Label lblBusyCalendars;
    /// <summary>
    /// Its items are Choice objects whose Id is a calendar id; its checked items become
    /// CalendarIds.
    /// </summary>
    private CheckedListBox clbBusyCalendars;
    private Label lblTarget;
    /// <summary>
    /// Its items are Choice objects; index 0 is always the empty-Id "(nicht eintragen)" entry.
    /// </summary>
    private ComboBox cboTarget;
    private Label lblStart;
    private NumericUpDown numStartDays;
    private Label lblStartUnit;
    private Label lblRange;
    private NumericUpDown numRangeDays;
    private Label lblRangeUnit;
    private Label lblType;
    /// <summary>
    /// Index 0 is a Choice and the other items are MeetingType objects; the handlers tell them
    /// apart by type.
    /// </summary>
    private ComboBox cboType;
    private Button btnTypes;
    private Label lblCount;
    private NumericUpDown numCount;
    private Label lblDuration;
    /// <summary>
    /// Its items must stay index-aligned with DurationValues.
    /// </summary>
    private ComboBox cboDuration;
    private Label lblBefore;
    private NumericUpDown numBefore;
    private Label lblBeforeUnit;
    private Label lblAfter;
    private NumericUpDown numAfter;
    private Label lblAfterUnit;
    private Label lblDays;
    private CheckBox chkMonday;
    private CheckBox chkTuesday;
    private CheckBox chkWednesday;
    private CheckBox chkThursday;
    private CheckBox chkFriday;
    private CheckBox chkSaturday;
    private CheckBox chkSunday;
    private Label lblFrom;
    private DateTimePicker dtpFrom;
    private Label lblTo;
    private DateTimePicker dtpTo;
    private Label lblOnline;
    /// <summary>
    /// Its items are OnlineChoice objects, filled in Load.
    /// </summary>
    private ComboBox cboOnline;
    private Label lblLocation;
    private ComboBox cboLocation;
    private Button btnLocation;
    private Label lblIntro;
    private TextBox txtIntro;
    private Label lblOutro;
    private TextBox txtOutro;
    private GroupBox grpResults;
    private Label lblSubject;
    private TextBox txtSubject;
    /// <summary>
    /// Its items are SlotItem objects; CurrentSlots, Recheck and Apply cast to that type.
    /// </summary>
    private CheckedListBox clbSuggestions;
    private Button btnPreview;
    private Button btnRemove;
    private Button btnAddOne;
    private Label lblStatus;
    private Button btnGenerate;
    private Button btnApply;
    private Button btnCancel;
    private ToolTip toolTip;

    /// <summary>
    /// Lays out fixed-position controls: settings on the left, results on the right and action
    /// buttons below. It wires the handlers, including Load and the double-click preview. Enter
    /// triggers Apply and Escape triggers Cancel. The cboDuration items are added here and must
    /// match DurationValues.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        grpSettings = new GroupBox();
        lblBusyCalendars = new Label();
        clbBusyCalendars = new CheckedListBox();
        lblTarget = new Label();
        cboTarget = new ComboBox();
        lblStart = new Label();
        numStartDays = new NumericUpDown();
        lblStartUnit = new Label();
        lblRange = new Label();
        numRangeDays = new NumericUpDown();
        lblRangeUnit = new Label();
        lblType = new Label();
        cboType = new ComboBox();
        btnTypes = new Button();
        lblCount = new Label();
        numCount = new NumericUpDown();
        lblDuration = new Label();
        cboDuration = new ComboBox();
        lblBefore = new Label();
        numBefore = new NumericUpDown();
        lblBeforeUnit = new Label();
        lblAfter = new Label();
        numAfter = new NumericUpDown();
        lblAfterUnit = new Label();
        lblDays = new Label();
        chkMonday = new CheckBox();
        chkTuesday = new CheckBox();
        chkWednesday = new CheckBox();
        chkThursday = new CheckBox();
        chkFriday = new CheckBox();
        chkSaturday = new CheckBox();
        chkSunday = new CheckBox();
        lblFrom = new Label();
        dtpFrom = new DateTimePicker();
        lblTo = new Label();
        dtpTo = new DateTimePicker();
        lblOnline = new Label();
        cboOnline = new ComboBox();
        lblLocation = new Label();
        cboLocation = new ComboBox();
        btnLocation = new Button();
        lblIntro = new Label();
        txtIntro = new TextBox();
        lblOutro = new Label();
        txtOutro = new TextBox();
        grpResults = new GroupBox();
        lblSubject = new Label();
        txtSubject = new TextBox();
        clbSuggestions = new CheckedListBox();
        btnPreview = new Button();
        btnRemove = new Button();
        btnAddOne = new Button();
        lblStatus = new Label();
        btnGenerate = new Button();
        btnApply = new Button();
        btnCancel = new Button();
        grpSettings.SuspendLayout();
        grpResults.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)numStartDays).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numRangeDays).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numCount).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numBefore).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numAfter).BeginInit();
        SuspendLayout();
        //
        // grpSettings
        //
        grpSettings.Controls.Add(lblBusyCalendars);
        grpSettings.Controls.Add(clbBusyCalendars);
        grpSettings.Controls.Add(lblTarget);
        grpSettings.Controls.Add(cboTarget);
        grpSettings.Controls.Add(lblStart);
        grpSettings.Controls.Add(numStartDays);
        grpSettings.Controls.Add(lblStartUnit);
        grpSettings.Controls.Add(lblRange);
        grpSettings.Controls.Add(numRangeDays);
        grpSettings.Controls.Add(lblRangeUnit);
        grpSettings.Controls.Add(lblType);
        grpSettings.Controls.Add(cboType);
        grpSettings.Controls.Add(btnTypes);
        grpSettings.Controls.Add(lblCount);
        grpSettings.Controls.Add(numCount);
        grpSettings.Controls.Add(lblDuration);
        grpSettings.Controls.Add(cboDuration);
        grpSettings.Controls.Add(lblBefore);
        grpSettings.Controls.Add(numBefore);
        grpSettings.Controls.Add(lblBeforeUnit);
        grpSettings.Controls.Add(lblAfter);
        grpSettings.Controls.Add(numAfter);
        grpSettings.Controls.Add(lblAfterUnit);
        grpSettings.Controls.Add(lblDays);
        grpSettings.Controls.Add(chkMonday);
        grpSettings.Controls.Add(chkTuesday);
        grpSettings.Controls.Add(chkWednesday);
        grpSettings.Controls.Add(chkThursday);
        grpSettings.Controls.Add(chkFriday);
        grpSettings.Controls.Add(chkSaturday);
        grpSettings.Controls.Add(chkSunday);
        grpSettings.Controls.Add(lblFrom);
        grpSettings.Controls.Add(dtpFrom);
        grpSettings.Controls.Add(lblTo);
        grpSettings.Controls.Add(dtpTo);
        grpSettings.Controls.Add(lblOnline);
        grpSettings.Controls.Add(cboOnline);
        grpSettings.Controls.Add(lblLocation);
        grpSettings.Controls.Add(cboLocation);
        grpSettings.Controls.Add(btnLocation);
        grpSettings.Controls.Add(lblIntro);
        grpSettings.Controls.Add(txtIntro);
        grpSettings.Controls.Add(lblOutro);
        grpSettings.Controls.Add(txtOutro);
        grpSettings.Location = new System.Drawing.Point(12, 8);
        grpSettings.Name = "grpSettings";
        grpSettings.Size = new System.Drawing.Size(536, 526);
        grpSettings.TabIndex = 0;
        grpSettings.TabStop = false;
        grpSettings.Text = "Vorgaben";
        //
        // lblBusyCalendars
        //
        lblBusyCalendars.AutoSize = true;
        lblBusyCalendars.Location = new System.Drawing.Point(12, 22);
        lblBusyCalendars.Name = "lblBusyCalendars";
        lblBusyCalendars.Size = new System.Drawing.Size(232, 15);
        lblBusyCalendars.TabIndex = 0;
        lblBusyCalendars.Text = "&Frei/besetzt aus diesen Kalendern:";
        //
        // clbBusyCalendars
        //
        clbBusyCalendars.CheckOnClick = true;
        clbBusyCalendars.FormattingEnabled = true;
        clbBusyCalendars.IntegralHeight = false;
        clbBusyCalendars.Location = new System.Drawing.Point(12, 40);
        clbBusyCalendars.Name = "clbBusyCalendars";
        clbBusyCalendars.Size = new System.Drawing.Size(512, 94);
        clbBusyCalendars.TabIndex = 1;
        toolTip.SetToolTip(clbBusyCalendars, "Kalender, deren Termine bei der Suche als belegt gelten");
        //
        // lblTarget
        //
        lblTarget.AutoSize = true;
        lblTarget.Location = new System.Drawing.Point(12, 145);
        lblTarget.Name = "lblTarget";
        lblTarget.Size = new System.Drawing.Size(190, 15);
        lblTarget.TabIndex = 2;
        lblTarget.Text = "&Eintragen „mit Vorbehalt“ in:";
        //
        // cboTarget
        //
        cboTarget.DropDownStyle = ComboBoxStyle.DropDownList;
        cboTarget.FormattingEnabled = true;
        cboTarget.Location = new System.Drawing.Point(220, 142);
        cboTarget.Name = "cboTarget";
        cboTarget.Size = new System.Drawing.Size(304, 23);
        cboTarget.TabIndex = 3;
        toolTip.SetToolTip(cboTarget, "Kalender, in den die Vorschläge „mit Vorbehalt“ eingetragen werden");
        //
        // lblStart
        //
        lblStart.AutoSize = true;
        lblStart.Location = new System.Drawing.Point(12, 177);
        lblStart.Name = "lblStart";
        lblStart.Size = new System.Drawing.Size(90, 15);
        lblStart.TabIndex = 4;
        lblStart.Text = "Frühes&tens in:";
        //
        // numStartDays
        //
        numStartDays.Location = new System.Drawing.Point(120, 175);
        numStartDays.Maximum = 365;
        numStartDays.Minimum = 0;
        numStartDays.Name = "numStartDays";
        numStartDays.Size = new System.Drawing.Size(56, 23);
        numStartDays.TabIndex = 5;
        numStartDays.Value = 1;
        toolTip.SetToolTip(numStartDays, "Frühestens so viele Tage ab heute vorschlagen");
        //
        // lblStartUnit
        //
        lblStartUnit.AutoSize = true;
        lblStartUnit.Location = new System.Drawing.Point(182, 177);
        lblStartUnit.Name = "lblStartUnit";
        lblStartUnit.Size = new System.Drawing.Size(36, 15);
        lblStartUnit.TabIndex = 6;
        lblStartUnit.Text = "Tagen";
        //
        // lblRange
        //
        lblRange.AutoSize = true;
        lblRange.Location = new System.Drawing.Point(290, 177);
        lblRange.Name = "lblRange";
        lblRange.Size = new System.Drawing.Size(70, 15);
        lblRange.TabIndex = 7;
        lblRange.Text = "&Zeitraum:";
        //
        // numRangeDays
        //
        numRangeDays.Location = new System.Drawing.Point(380, 175);
        numRangeDays.Maximum = 365;
        numRangeDays.Minimum = 1;
        numRangeDays.Name = "numRangeDays";
        numRangeDays.Size = new System.Drawing.Size(56, 23);
        numRangeDays.TabIndex = 8;
        numRangeDays.Value = 14;
        toolTip.SetToolTip(numRangeDays, "Über wie viele Tage nach freien Zeiten gesucht wird");
        //
        // lblRangeUnit
        //
        lblRangeUnit.AutoSize = true;
        lblRangeUnit.Location = new System.Drawing.Point(442, 177);
        lblRangeUnit.Name = "lblRangeUnit";
        lblRangeUnit.Size = new System.Drawing.Size(30, 15);
        lblRangeUnit.TabIndex = 9;
        lblRangeUnit.Text = "Tage";
        //
        // lblType
        //
        lblType.AutoSize = true;
        lblType.Location = new System.Drawing.Point(12, 209);
        lblType.Name = "lblType";
        lblType.Size = new System.Drawing.Size(70, 15);
        lblType.TabIndex = 10;
        lblType.Text = "Ter&mintyp:";
        //
        // cboType
        //
        cboType.DropDownStyle = ComboBoxStyle.DropDownList;
        cboType.FormattingEnabled = true;
        cboType.Location = new System.Drawing.Point(120, 206);
        cboType.Name = "cboType";
        cboType.Size = new System.Drawing.Size(220, 23);
        cboType.TabIndex = 11;
        toolTip.SetToolTip(cboType, "Termintyp mit Dauer, Ort und Vor-/Nachbereitung");
        cboType.SelectedIndexChanged += cboType_SelectedIndexChanged;
        //
        // btnTypes
        //
        btnTypes.Location = new System.Drawing.Point(346, 205);
        btnTypes.Name = "btnTypes";
        btnTypes.Size = new System.Drawing.Size(178, 25);
        btnTypes.TabIndex = 12;
        btnTypes.Text = "Typen &verwalten…";
        btnTypes.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnTypes, "Termintypen anlegen, ändern oder löschen");
        btnTypes.Click += btnTypes_Click;
        //
        // lblCount
        //
        lblCount.AutoSize = true;
        lblCount.Location = new System.Drawing.Point(12, 241);
        lblCount.Name = "lblCount";
        lblCount.Size = new System.Drawing.Size(100, 15);
        lblCount.TabIndex = 13;
        lblCount.Text = "&Anzahl:";
        //
        // numCount
        //
        numCount.Location = new System.Drawing.Point(120, 239);
        numCount.Maximum = 20;
        numCount.Minimum = 1;
        numCount.Name = "numCount";
        numCount.Size = new System.Drawing.Size(56, 23);
        numCount.TabIndex = 14;
        numCount.Value = 5;
        toolTip.SetToolTip(numCount, "Wie viele Terminvorschläge erzeugt werden");
        //
        // lblDuration
        //
        lblDuration.AutoSize = true;
        lblDuration.Location = new System.Drawing.Point(290, 241);
        lblDuration.Name = "lblDuration";
        lblDuration.Size = new System.Drawing.Size(46, 15);
        lblDuration.TabIndex = 15;
        lblDuration.Text = "&Dauer:";
        //
        // cboDuration
        //
        cboDuration.DropDownStyle = ComboBoxStyle.DropDownList;
        cboDuration.FormattingEnabled = true;
        cboDuration.Location = new System.Drawing.Point(380, 238);
        cboDuration.Name = "cboDuration";
        cboDuration.Size = new System.Drawing.Size(144, 23);
        cboDuration.TabIndex = 16;
        toolTip.SetToolTip(cboDuration, "Dauer des Termins");
        cboDuration.Items.AddRange(new object[]
        {
            "15 Minuten", "30 Minuten", "45 Minuten", "1 Stunde", "90 Minuten", "2 Stunden",
            "3 Stunden", "4 Stunden"
        });
        //
        // lblBefore
        //
        lblBefore.AutoSize = true;
        lblBefore.Location = new System.Drawing.Point(12, 273);
        lblBefore.Name = "lblBefore";
        lblBefore.Size = new System.Drawing.Size(80, 15);
        lblBefore.TabIndex = 17;
        lblBefore.Text = "Vor&bereitung:";
        //
        // numBefore
        //
        numBefore.Location = new System.Drawing.Point(120, 271);
        numBefore.Maximum = 480;
        numBefore.Minimum = 0;
        numBefore.Name = "numBefore";
        numBefore.Size = new System.Drawing.Size(56, 23);
        numBefore.TabIndex = 18;
        numBefore.Value = 0;
        toolTip.SetToolTip(numBefore, "Freie Zeit vor dem Termin in Minuten, z. B. für die Anfahrt");
        //
        // lblBeforeUnit
        //
        lblBeforeUnit.AutoSize = true;
        lblBeforeUnit.Location = new System.Drawing.Point(182, 273);
        lblBeforeUnit.Name = "lblBeforeUnit";
        lblBeforeUnit.Size = new System.Drawing.Size(30, 15);
        lblBeforeUnit.TabIndex = 19;
        lblBeforeUnit.Text = "Min.";
        //
        // lblAfter
        //
        lblAfter.AutoSize = true;
        lblAfter.Location = new System.Drawing.Point(290, 273);
        lblAfter.Name = "lblAfter";
        lblAfter.Size = new System.Drawing.Size(86, 15);
        lblAfter.TabIndex = 20;
        lblAfter.Text = "Na&chbereitung:";
        //
        // numAfter
        //
        numAfter.Location = new System.Drawing.Point(380, 271);
        numAfter.Maximum = 480;
        numAfter.Minimum = 0;
        numAfter.Name = "numAfter";
        numAfter.Size = new System.Drawing.Size(56, 23);
        numAfter.TabIndex = 21;
        numAfter.Value = 0;
        toolTip.SetToolTip(numAfter, "Freie Zeit nach dem Termin in Minuten");
        //
        // lblAfterUnit
        //
        lblAfterUnit.AutoSize = true;
        lblAfterUnit.Location = new System.Drawing.Point(442, 273);
        lblAfterUnit.Name = "lblAfterUnit";
        lblAfterUnit.Size = new System.Drawing.Size(30, 15);
        lblAfterUnit.TabIndex = 22;
        lblAfterUnit.Text = "Min.";
        //
        // lblDays
        //
        lblDays.AutoSize = true;
        lblDays.Location = new System.Drawing.Point(12, 306);
        lblDays.Name = "lblDays";
        lblDays.Size = new System.Drawing.Size(76, 15);
        lblDays.TabIndex = 23;
        lblDays.Text = "Wochentage:";
        //
        // chkMonday
        //
        chkMonday.AutoSize = true;
        chkMonday.Location = new System.Drawing.Point(120, 305);
        chkMonday.Name = "chkMonday";
        chkMonday.Size = new System.Drawing.Size(44, 19);
        chkMonday.TabIndex = 24;
        chkMonday.Text = "Mo";
        chkMonday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkMonday, "Montags Termine vorschlagen");
        //
        // chkTuesday
        //
        chkTuesday.AutoSize = true;
        chkTuesday.Location = new System.Drawing.Point(176, 305);
        chkTuesday.Name = "chkTuesday";
        chkTuesday.Size = new System.Drawing.Size(44, 19);
        chkTuesday.TabIndex = 25;
        chkTuesday.Text = "Di";
        chkTuesday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkTuesday, "Dienstags Termine vorschlagen");
        //
        // chkWednesday
        //
        chkWednesday.AutoSize = true;
        chkWednesday.Location = new System.Drawing.Point(232, 305);
        chkWednesday.Name = "chkWednesday";
        chkWednesday.Size = new System.Drawing.Size(44, 19);
        chkWednesday.TabIndex = 26;
        chkWednesday.Text = "Mi";
        chkWednesday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkWednesday, "Mittwochs Termine vorschlagen");
        //
        // chkThursday
        //
        chkThursday.AutoSize = true;
        chkThursday.Location = new System.Drawing.Point(288, 305);
        chkThursday.Name = "chkThursday";
        chkThursday.Size = new System.Drawing.Size(44, 19);
        chkThursday.TabIndex = 27;
        chkThursday.Text = "Do";
        chkThursday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkThursday, "Donnerstags Termine vorschlagen");
        //
        // chkFriday
        //
        chkFriday.AutoSize = true;
        chkFriday.Location = new System.Drawing.Point(344, 305);
        chkFriday.Name = "chkFriday";
        chkFriday.Size = new System.Drawing.Size(44, 19);
        chkFriday.TabIndex = 28;
        chkFriday.Text = "Fr";
        chkFriday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkFriday, "Freitags Termine vorschlagen");
        //
        // chkSaturday
        //
        chkSaturday.AutoSize = true;
        chkSaturday.Location = new System.Drawing.Point(400, 305);
        chkSaturday.Name = "chkSaturday";
        chkSaturday.Size = new System.Drawing.Size(44, 19);
        chkSaturday.TabIndex = 29;
        chkSaturday.Text = "Sa";
        chkSaturday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSaturday, "Samstags Termine vorschlagen");
        //
        // chkSunday
        //
        chkSunday.AutoSize = true;
        chkSunday.Location = new System.Drawing.Point(456, 305);
        chkSunday.Name = "chkSunday";
        chkSunday.Size = new System.Drawing.Size(44, 19);
        chkSunday.TabIndex = 30;
        chkSunday.Text = "So";
        chkSunday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSunday, "Sonntags Termine vorschlagen");
        //
        // lblFrom
        //
        lblFrom.AutoSize = true;
        lblFrom.Location = new System.Drawing.Point(12, 339);
        lblFrom.Name = "lblFrom";
        lblFrom.Size = new System.Drawing.Size(80, 15);
        lblFrom.TabIndex = 31;
        lblFrom.Text = "&Uhrzeit von:";
        //
        // dtpFrom
        //
        dtpFrom.CustomFormat = "HH:mm";
        dtpFrom.Format = DateTimePickerFormat.Custom;
        dtpFrom.Location = new System.Drawing.Point(120, 336);
        dtpFrom.Name = "dtpFrom";
        dtpFrom.ShowUpDown = true;
        dtpFrom.Size = new System.Drawing.Size(70, 23);
        dtpFrom.TabIndex = 32;
        dtpFrom.Value = new DateTime(2026, 1, 1, 8, 0, 0, 0);
        toolTip.SetToolTip(dtpFrom, "Früheste Uhrzeit für einen Termin");
        //
        // lblTo
        //
        lblTo.AutoSize = true;
        lblTo.Location = new System.Drawing.Point(200, 339);
        lblTo.Name = "lblTo";
        lblTo.Size = new System.Drawing.Size(24, 15);
        lblTo.TabIndex = 33;
        lblTo.Text = "b&is:";
        //
        // dtpTo
        //
        dtpTo.CustomFormat = "HH:mm";
        dtpTo.Format = DateTimePickerFormat.Custom;
        dtpTo.Location = new System.Drawing.Point(232, 336);
        dtpTo.Name = "dtpTo";
        dtpTo.ShowUpDown = true;
        dtpTo.Size = new System.Drawing.Size(70, 23);
        dtpTo.TabIndex = 34;
        dtpTo.Value = new DateTime(2026, 1, 1, 8, 0, 0, 0);
        toolTip.SetToolTip(dtpTo, "Späteste Uhrzeit, zu der ein Termin endet");
        //
        // lblOnline
        //
        lblOnline.AutoSize = true;
        lblOnline.Location = new System.Drawing.Point(12, 371);
        lblOnline.Name = "lblOnline";
        lblOnline.Size = new System.Drawing.Size(30, 15);
        lblOnline.TabIndex = 35;
        lblOnline.Text = "A&rt:";
        //
        // cboOnline
        //
        cboOnline.DropDownStyle = ComboBoxStyle.DropDownList;
        cboOnline.FormattingEnabled = true;
        cboOnline.Location = new System.Drawing.Point(120, 368);
        cboOnline.Name = "cboOnline";
        cboOnline.Size = new System.Drawing.Size(220, 23);
        cboOnline.TabIndex = 36;
        toolTip.SetToolTip(cboOnline, "Vor Ort, Online-Besprechung oder Fernwartung");
        //
        // lblLocation
        //
        lblLocation.AutoSize = true;
        lblLocation.Location = new System.Drawing.Point(12, 403);
        lblLocation.Name = "lblLocation";
        lblLocation.Size = new System.Drawing.Size(30, 15);
        lblLocation.TabIndex = 37;
        lblLocation.Text = "&Ort:";
        //
        // cboLocation
        //
        cboLocation.FormattingEnabled = true;
        cboLocation.Location = new System.Drawing.Point(120, 400);
        cboLocation.Name = "cboLocation";
        cboLocation.Size = new System.Drawing.Size(220, 23);
        cboLocation.TabIndex = 38;
        toolTip.SetToolTip(cboLocation, "Ort des Termins – Standardort wählen oder frei eingeben");
        cboLocation.TextChanged += cboLocation_TextChanged;
        //
        // btnLocation
        //
        btnLocation.Location = new System.Drawing.Point(346, 399);
        btnLocation.Name = "btnLocation";
        btnLocation.Size = new System.Drawing.Size(178, 25);
        btnLocation.TabIndex = 39;
        btnLocation.Text = "Zu &Standardorten hinzufügen";
        btnLocation.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnLocation, "Den eingegebenen Ort in die Liste der Standardorte aufnehmen");
        btnLocation.Click += btnLocation_Click;
        //
        // lblIntro
        //
        lblIntro.AutoSize = true;
        lblIntro.Location = new System.Drawing.Point(12, 435);
        lblIntro.Name = "lblIntro";
        lblIntro.Size = new System.Drawing.Size(70, 15);
        lblIntro.TabIndex = 40;
        lblIntro.Text = "Te&xt davor:";
        //
        // txtIntro
        //
        txtIntro.Location = new System.Drawing.Point(120, 432);
        txtIntro.Multiline = true;
        txtIntro.Name = "txtIntro";
        txtIntro.ScrollBars = ScrollBars.Vertical;
        txtIntro.Size = new System.Drawing.Size(404, 40);
        txtIntro.TabIndex = 41;
        toolTip.SetToolTip(txtIntro, "Text, der vor den Terminvorschlägen in die Nachricht kommt");
        //
        // lblOutro
        //
        lblOutro.AutoSize = true;
        lblOutro.Location = new System.Drawing.Point(12, 481);
        lblOutro.Name = "lblOutro";
        lblOutro.Size = new System.Drawing.Size(76, 15);
        lblOutro.TabIndex = 42;
        lblOutro.Text = "Text da&nach:";
        //
        // txtOutro
        //
        txtOutro.Location = new System.Drawing.Point(120, 478);
        txtOutro.Multiline = true;
        txtOutro.Name = "txtOutro";
        txtOutro.ScrollBars = ScrollBars.Vertical;
        txtOutro.Size = new System.Drawing.Size(404, 40);
        txtOutro.TabIndex = 43;
        toolTip.SetToolTip(txtOutro, "Text, der nach den Terminvorschlägen in die Nachricht kommt");
        //
        // grpResults
        //
        grpResults.Controls.Add(lblSubject);
        grpResults.Controls.Add(txtSubject);
        grpResults.Controls.Add(clbSuggestions);
        grpResults.Controls.Add(btnPreview);
        grpResults.Controls.Add(btnRemove);
        grpResults.Controls.Add(btnAddOne);
        grpResults.Controls.Add(lblStatus);
        grpResults.Location = new System.Drawing.Point(560, 8);
        grpResults.Name = "grpResults";
        grpResults.Size = new System.Drawing.Size(400, 526);
        grpResults.TabIndex = 1;
        grpResults.TabStop = false;
        grpResults.Text = "Vorschläge";
        //
        // lblSubject
        //
        lblSubject.AutoSize = true;
        lblSubject.Location = new System.Drawing.Point(12, 25);
        lblSubject.Name = "lblSubject";
        lblSubject.Size = new System.Drawing.Size(50, 15);
        lblSubject.TabIndex = 5;
        lblSubject.Text = "&Betreff:";
        //
        // txtSubject
        //
        txtSubject.Location = new System.Drawing.Point(80, 22);
        txtSubject.Name = "txtSubject";
        txtSubject.Size = new System.Drawing.Size(308, 23);
        txtSubject.TabIndex = 6;
        toolTip.SetToolTip(txtSubject, "Betreff der Einträge „mit Vorbehalt“ im Kalender");
        //
        // clbSuggestions
        //
        clbSuggestions.CheckOnClick = true;
        clbSuggestions.FormattingEnabled = true;
        clbSuggestions.IntegralHeight = false;
        clbSuggestions.Location = new System.Drawing.Point(12, 54);
        clbSuggestions.Name = "clbSuggestions";
        clbSuggestions.Size = new System.Drawing.Size(376, 344);
        clbSuggestions.TabIndex = 0;
        toolTip.SetToolTip(clbSuggestions,
            "Gefundene Vorschläge – angehakte werden übernommen, Doppelklick zeigt sie im Kalender");
        clbSuggestions.SelectedIndexChanged += clbSuggestions_SelectedIndexChanged;
        clbSuggestions.DoubleClick += btnPreview_Click;
        //
        // btnPreview
        //
        btnPreview.Location = new System.Drawing.Point(12, 406);
        btnPreview.Name = "btnPreview";
        btnPreview.Size = new System.Drawing.Size(120, 42);
        btnPreview.TabIndex = 1;
        btnPreview.Text = "Vorschau im &Kalender";
        btnPreview.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnPreview, "Markierten Vorschlag zwischen Ihren Terminen im Kalender zeigen");
        btnPreview.Click += btnPreview_Click;
        //
        // btnRemove
        //
        btnRemove.Location = new System.Drawing.Point(140, 406);
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new System.Drawing.Size(120, 42);
        btnRemove.TabIndex = 2;
        btnRemove.Text = "Vorschlag &löschen";
        btnRemove.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnRemove, "Markierten Vorschlag aus der Liste löschen");
        btnRemove.Click += btnRemove_Click;
        //
        // btnAddOne
        //
        btnAddOne.Location = new System.Drawing.Point(268, 406);
        btnAddOne.Name = "btnAddOne";
        btnAddOne.Size = new System.Drawing.Size(120, 42);
        btnAddOne.TabIndex = 3;
        btnAddOne.Text = "Zusätzlic&hen Vorschlag generieren";
        btnAddOne.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnAddOne, "Einen weiteren freien Termin suchen und anfügen");
        btnAddOne.Click += btnAddOne_Click;
        //
        // lblStatus
        //
        lblStatus.ForeColor = System.Drawing.SystemColors.GrayText;
        lblStatus.Location = new System.Drawing.Point(12, 456);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new System.Drawing.Size(376, 62);
        lblStatus.TabIndex = 4;
        lblStatus.Text = "Mit „Generieren“ freie Zeiten aus Ihren Kalendern suchen. " +
                         "Übernommen werden die angehakten Vorschläge.";
        //
        // btnGenerate
        //
        btnGenerate.Location = new System.Drawing.Point(12, 546);
        btnGenerate.Name = "btnGenerate";
        btnGenerate.Size = new System.Drawing.Size(110, 27);
        btnGenerate.TabIndex = 2;
        btnGenerate.Text = "&Generieren";
        btnGenerate.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnGenerate, "Freie Zeiten in den gewählten Kalendern suchen");
        btnGenerate.Click += btnGenerate_Click;
        //
        // btnApply
        //
        btnApply.Location = new System.Drawing.Point(778, 546);
        btnApply.Name = "btnApply";
        btnApply.Size = new System.Drawing.Size(88, 27);
        btnApply.TabIndex = 3;
        btnApply.Text = "&Übernehmen";
        btnApply.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnApply, "Angehakte Vorschläge in die Nachricht einfügen");
        btnApply.Click += btnApply_Click;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(872, 546);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(88, 27);
        btnCancel.TabIndex = 4;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        //
        // MeetingSuggestionDialog
        //
        AcceptButton = btnApply;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(972, 585);
        Controls.Add(grpSettings);
        Controls.Add(grpResults);
        Controls.Add(btnGenerate);
        Controls.Add(btnApply);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "MeetingSuggestionDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Terminvorschläge";
        Load += MeetingSuggestionDialog_Load;
        ((System.ComponentModel.ISupportInitialize)numStartDays).EndInit();
        ((System.ComponentModel.ISupportInitialize)numRangeDays).EndInit();
        ((System.ComponentModel.ISupportInitialize)numCount).EndInit();
        ((System.ComponentModel.ISupportInitialize)numBefore).EndInit();
        ((System.ComponentModel.ISupportInitialize)numAfter).EndInit();
        grpSettings.ResumeLayout(false);
        grpSettings.PerformLayout();
        grpResults.ResumeLayout(false);
        grpResults.PerformLayout();
        ResumeLayout(false);
    }
}
