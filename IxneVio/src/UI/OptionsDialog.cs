/*
 * Loads the profile's AppOptions when the dialog is shown, copies each value into a control or a
 * working field, and writes everything back only when OK is clicked. Sub-dialogs for link
 * protocols, shortcuts, meeting suggestions and snooze times leave their result in a field that
 * stays null until that sub-dialog returns OK, so saving overwrites only what was edited. The
 * colour tab edits a separate ColorSettings copy, refilling its grid after each change; OK
 * compares that copy with the loaded set to decide whether to mention a restart. OK first
 * validates the work hours and server addresses, then fills the options, applies the system-wide
 * settings and saves. Without a session, Load, OK and the session-bound buttons return at once.
 */
using System.Globalization;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// The Options dialog: application settings edited in tabs and saved to AppOptions.
/// </summary>
public class OptionsDialog : Form
{
    /// <summary>
    /// Null when the dialog is built with the parameterless constructor; each handler that needs
    /// the profile store checks it first and does nothing without it.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Starts as a fresh AppOptions so the sub-dialog buttons have values to start from even if
    /// loading fails; Load replaces it, and btnOk_Click changes this same object in place before
    /// saving it.
    /// </summary>
    private AppOptions _options = new();
    /// <summary>
    /// Stays null until LinkProtocolsDialog returns OK; btnOk_Click hands it to ExternalLinks only
    /// when it is set.
    /// </summary>
    private List<string> _linkProtocols;
    /// <summary>
    /// Working copy of the trusted image senders, replaced by ImageSendersDialog on OK and assigned
    /// to the options in btnOk_Click.
    /// </summary>
    private List<string> _imageSenders = [];
    /// <summary>
    /// Holds either an RGB hex string produced by ColorThemes.ToHex or an empty string; both
    /// readers parse it with ColorTranslator.FromHtml.
    /// </summary>
    private string _unreadBarColor = string.Empty;
    /// <summary>
    /// Culture names of the extra spell-check languages; ShowSpellExtra turns each one into a
    /// display name through CultureInfo.GetCultureInfo.
    /// </summary>
    private List<string> _spellExtra = [];

    /// <summary>
    /// Per-mailbox mark-as-read overrides, replaced as a whole when MarkReadMailboxesDialog returns
    /// OK.
    /// </summary>
    private Dictionary<string, int> _markReadByMailbox = new();
    /// <summary>
    /// Null until ShortcutsDialog returns OK; btnOk_Click then stores _shortcuts.ToOverrides()
    /// rather than the map itself.
    /// </summary>
    private ShortcutMap _shortcuts;
    /// <summary>
    /// Null until MeetingSuggestionDialog returns OK, so unedited suggestion settings keep the
    /// loaded object.
    /// </summary>
    private MeetingSuggestionOptions _meetingSuggestions;
    /// <summary>
    /// Null until SnoozeTimesDialog returns OK; btnOk_Click writes it back through SnoozeTimes.Set.
    /// </summary>
    private List<int> _snoozeMinutes;
    private bool _mapiWasDefault;
    /// <summary>
    /// Working colour set. LoadColors replaces it with a copy, every colour handler edits it, and
    /// btnOk_Click copies it into options.Colors.
    /// </summary>
    private ColorSettings _colors = new();
    private bool _colorEditForRow = true;

    /// <summary>
    /// Minute values in the same order as cboReminder's items, so index i stores ReminderValues[i];
    /// for example "1 Stunde" at index 5 gives 60 and "1 Tag" at index 7 gives 1440.
    /// </summary>
    private static readonly int[] ReminderValues = [0, 5, 10, 15, 30, 60, 120, 1440];
    /// <summary>
    /// Parallel to cboDuration's six items; "90 Minuten" at index 4 gives 90, and "2 Stunden" at
    /// index 5 gives 120.
    /// </summary>
    private static readonly int[] DurationValues = [15, 30, 45, 60, 90, 120];
    /// <summary>
    /// Parallel to cboSlot's three items, 15, 30 and 60 minutes.
    /// </summary>
    private static readonly int[] SlotValues = [15, 30, 60];

    public OptionsDialog()
    {
        // Localizer.Apply runs after InitializeComponent because it can only act on controls that
        // already exist.
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the controls are built before the session is
    /// set; the session is first used in Load, when the dialog is shown.
    /// </summary>
    public OptionsDialog(ProfileSession session) : this() => _session = session;

    /// <summary>
    /// Raised once, when the form is first shown; as an async void handler it awaits the options
    /// load and then fills all tabs in one pass.
    /// </summary>
    private async void OptionsDialog_Load(object? sender, EventArgs e)
    {
        if (_session is null) return;
        // OK stays disabled until every control holds the loaded values, so an early click cannot
        // save half-filled defaults over the profile.
        btnOk.Enabled = false;

        // A failed load is reported and the dialog then shows the defaults of a new AppOptions, so
        // OK can still save them.
        try { _options = await AppOptions.LoadAsync(_session.Store); }
        catch (Exception ex) { Program.ShowError(L.T("Optionen laden"), ex); }
        // The dialog may have been closed while loading; touching its controls after that would
        // fail.
        if (IsDisposed) return;

        var options = _options;
        // The item order Rechts, Unten, Aus must match ReadingPanePosition's numeric values;
        // btnOk_Click performs the reverse cast.
        cboReadingPane.SelectedIndex = (int)options.ReadingPane;
        // MarkAsReadSeconds encodes both the choice and the delay in one integer; MarkReadChoice
        // extracts the combo index, and btnOk_Click recombines both parts with MarkReadValue.
        cboMarkRead.SelectedIndex = AppOptions.MarkReadChoice(options.MarkAsReadSeconds);
        // NumericUpDown rejects values outside its 1 to 300 range, so MarkReadSecondsOf has to
        // return a value inside that range.
        numMarkReadSeconds.Value = AppOptions.MarkReadSecondsOf(options.MarkAsReadSeconds);
        // Working copy, so changes made in the per-mailbox dialog reach the options only on OK.
        _markReadByMailbox = new Dictionary<string, int>(options.MarkAsReadByMailbox);
        chkBlockImages.Checked = options.BlockExternalImages;
        // Copied with ToList, so the sub-dialog's edits do not reach the loaded options before OK.
        _imageSenders = options.TrustedImageSenders.ToList();
        chkConversations.Checked = options.ShowConversations;
        // Only RowColor selects the second item; any other value shows as dots.
        cboCategoryDisplay.SelectedIndex = options.CategoryDisplay == CategoryDisplay.RowColor ? 1 : 0;
        // The items Balken und fett, Nur Balken and Nur fett must match UnreadMarker's numeric
        // values. Setting the index can raise SelectedIndexChanged and redraw the swatch while
        // _unreadBarColor still holds its previous value.
        cboUnreadMarker.SelectedIndex = (int)options.UnreadMarker;
        _unreadBarColor = options.UnreadBarColor;
        UpdateUnreadBarColorButton();
        chkNotification.Checked = options.DesktopNotification;
        chkSound.Checked = options.PlaySound;
        chkIndexAttachments.Checked = options.IndexAttachments;
        // Only SingleClick selects the second item; any other value maps to double-click.
        cboAttachmentOpen.SelectedIndex = options.AttachmentOpen == AttachmentOpenMode.SingleClick ? 1 : 0;
        chkEmptyTrash.Checked = options.EmptyTrashOnExit;
        chkConfirmDelete.Checked = options.ConfirmPermanentDelete;
        // The MAPI box reflects the current system registration rather than a value stored in the
        // options.
        LoadMapi();

        chkAutoSalutation.Checked = options.AutoSalutation;
        chkAutoSignature.Checked = options.AutoSignature;
        chkAutoEmoji.Checked = options.AutoEmoji;
        chkSpellAuto.Checked = options.SpellAutoDetect;
        _spellExtra = options.SpellExtraLanguages.ToList();
        // Refreshes the label, because _spellExtra has just been replaced.
        ShowSpellExtra();

        // Each row keeps its DayOfWeek in Tag; btnOk_Click reads it back from there instead of
        // parsing the localized day name.
        var workHours = WorkHours.Of(options);
        // Rows follow WorkHours.Days, so the grid always has one row per listed day.
        foreach (var day in WorkHours.Days)
            gridWorkHours.Rows[gridWorkHours.Rows.Add(
                CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day),
                WorkHours.Format(workHours, day)!)].Tag = day;
        // The item order Sonntag…Samstag matches DayOfWeek, where Sunday is 0, so the enum value
        // is the index.
        cboFirstDay.SelectedIndex = (int)options.FirstDayOfWeek;
        // The stored minutes may not be in the list; the nearest entry is shown, and saving writes
        // that entry's value, for example 20 becomes 15 or 30.
        DialogHelper.SelectNearest(cboReminder, ReminderValues, options.DefaultReminderMinutes);
        // Rounds to the nearest entry in the same way as the reminder; for example 40 minutes
        // becomes 30 or 45.
        DialogHelper.SelectNearest(cboDuration, DurationValues, options.DefaultAppointmentMinutes);
        DialogHelper.SelectNearest(cboSlot, SlotValues, options.CalendarSlotMinutes);
        chkAppointmentReminders.Checked = options.AppointmentReminders;
        chkTaskReminders.Checked = options.TaskReminders;

        // Loads after the other tabs; it fills the colour combo boxes, which raise their own
        // change handlers.
        LoadColors(options.Colors);

        // Server addresses: an unset value inherits the administrator's setting (shown as the grey placeholder).
        txtLicenseServer.PlaceholderText = _session.Settings.LicenseApiUrl;
        // An empty Text lets the placeholder, the administrator's address, show through.
        txtLicenseServer.Text = options.LicenseServerUrl;
        txtBookingServer.PlaceholderText = _session.Settings.BookingServerUrl;
        txtBookingServer.Text = options.BookingServerUrl;

        // The policy comes from the session settings, not from the per-user options.
        var policy = UpdateCheck.Policy(_session.Settings);
        // The box can be changed only under the Auto policy and outside demo mode; in every other
        // case btnOk_Click leaves the per-user setting untouched.
        chkAutoUpdate.Enabled = policy == UpdatePolicy.Auto && !(IxneVioAppContext.Current?.IsDemo ?? false);
        // Under Manual or Off the box always appears unchecked, whatever the per-user flag holds.
        chkAutoUpdate.Checked = policy == UpdatePolicy.Auto && UpdateCheck.AutoCheckEnabled;
        // Under Auto, lblUpdatePolicy keeps its designer text.
        if (policy == UpdatePolicy.Manual)
            lblUpdatePolicy.Text = L.T("Vom Administrator vorgegeben: nur über Hilfe → Nach Updates suchen.");
        else if (policy == UpdatePolicy.Off)
            lblUpdatePolicy.Text = L.T("Vom Administrator abgeschaltet – Updates verteilt Ihre IT.");

        // Run once more after all values are set, so the seconds field matches the final mark-read
        // choice even if no change event fired.
        UpdateEnabled();
        // From here on every control holds loaded data, so OK can save.
        btnOk.Enabled = true;
    }

    // ----- Servers -----

    /// <summary>Validates an optional server address; returns the normalized value in <paramref name="url"/>.</summary>
    private bool TryServerUrl(TextBox box, out string url)
    {
        // Whitespace and any trailing slashes are removed first, so a value made of only slashes
        // or spaces counts as empty.
        url = box.Text.Trim().TrimEnd('/');
        if (url.Length == 0) return true;      // empty = inherit/revert to the administrator's value
        // Only the presence of "://" is checked, so a value with another scheme keeps it and is
        // rejected on the next line.
        if (!url.Contains("://", StringComparison.Ordinal)) url = "https://" + url;
        // Uri.Scheme is lower case, so an address typed with an upper-case HTTPS prefix still
        // passes. On success, url holds the trimmed and prefixed text, not a reformatted Uri.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https") return true;

        // Switches to the server tab so the warning points at a field the user can see.
        tabs.SelectedTab = tabServer;
        // The warning quotes the text as the user typed it, not the normalized value.
        DialogHelper.Warn(this, "„" + box.Text.Trim() + "“ ist keine gültige Serveradresse (z. B. https://appointments.welnotix.example).", box);
        // A false result makes btnOk_Click return before anything is applied or saved.
        return false;
    }

    // ----- MAPI -----

    private void LoadMapi()
    {
        // Remembered so that OK changes the system registration only when the box was actually
        // toggled.
        _mapiWasDefault = MapiRegistration.IsDefault;
        // Shows the live registration as the starting state.
        chkMapi.Checked = _mapiWasDefault;

        // Demo mode never registers the system-wide MAPI hook.
        if (IxneVioAppContext.Current?.IsDemo == true) { chkMapi.Enabled = false; return; }

        // Reached only outside demo mode.
        if (!MapiRegistration.IsInstalled)
        {
            // The component comes with the setup – nothing to register here.
            chkMapi.Enabled = _mapiWasDefault;                 // only an existing registration can be removed
            lblMapi.Text = L.T("Die MAPI-Komponente ist nicht installiert. Sie wird mit dem Setup von IxneVio installiert.");
        }
    }

    // ----- Rechtschreibung: weitere Sprachen -----

    private void ShowSpellExtra() => lblSpellExtra.Text = _spellExtra.Count == 0
        ? L.T("Keine weiteren Sprachen")
        : L.T("Weitere Sprachen: {0}", string.Join(", ", _spellExtra.Select(c =>
            CultureInfo.GetCultureInfo(c).DisplayName)));

    /// <summary>
    /// Opens the language picker with the current list; the picker's result replaces the list only
    /// on OK.
    /// </summary>
    private void btnSpellLanguages_Click(object? sender, EventArgs e)
    {
        using var dialog = new SpellLanguagesDialog(_spellExtra);
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // Replaces the list only on OK; Cancel keeps the earlier selection.
        _spellExtra = dialog.SelectedLanguages;
        ShowSpellExtra();
    }

    /// <summary>
    /// The seconds field applies only to the first choice, "Nach Wartezeit"; the other choices need
    /// no delay.
    /// </summary>
    private void UpdateEnabled() =>
        numMarkReadSeconds.Enabled = lblSeconds.Enabled = cboMarkRead.SelectedIndex == 0;

    /// <summary>
    /// Keeps the seconds field in step with each change of the mark-read choice.
    /// </summary>
    private void cboMarkRead_SelectedIndexChanged(object? sender, EventArgs e) => UpdateEnabled();

    /// <summary>
    /// async void event handler; the mailbox list comes from the session's folder tree.
    /// </summary>
    private async void btnMarkReadMailboxes_Click(object? sender, EventArgs e)
    {
        if (_session is null) return;

        List<(string Folder, string Display)> mailboxes;
        // The mailbox list is loaded on demand; a load error shows a message and the dialog is not
        // opened.
        try { mailboxes = (await MailFolderTree.LoadAsync(_session)).Mailboxes(); }
        catch (Exception ex) { Program.ShowError(L.T("Postfächer laden"), ex); return; }
        // The options dialog may have closed during the await.
        if (IsDisposed) return;

        // The dialog receives the working dictionary; on OK its Overrides replace that dictionary
        // as a whole.
        using var dialog = new MarkReadMailboxesDialog(mailboxes, _markReadByMailbox);
        if (dialog.ShowDialog(this) == DialogResult.OK) _markReadByMailbox = dialog.Overrides;
    }

    /// <summary>
    /// Called on load, on each unread-marker change and from both colour menu items; it keeps the
    /// button's enabled state, swatch and check mark consistent with _unreadBarColor.
    /// </summary>
    private void UpdateUnreadBarColorButton()
    {
        // Index 2 is "Nur fett", which draws no bar, so there is no colour to pick. Math.Max maps
        // "no selection" (-1) to 0.
        btnUnreadBarColor.Enabled = Math.Max(0, cboUnreadMarker.SelectedIndex) != 2;   // not in „Nur fett"

        // An empty string means "use the scheme accent", so the swatch shows Theme.Accent rather
        // than a stored colour.
        var color = _unreadBarColor.Length > 0 ? ColorTranslator.FromHtml(_unreadBarColor) : Theme.Accent;
        // 12 logical pixels scaled for the current DPI, for example 18 device pixels at 150 %.
        int swatchSize = LogicalToDeviceUnits(12);
        var swatch = new Bitmap(swatchSize, swatchSize);
        using (var graphics = Graphics.FromImage(swatch))
        using (var fill = new SolidBrush(color))
        {
            graphics.FillRectangle(fill, 0, 0, swatchSize, swatchSize);
            using var border = new Pen(Theme.Border);
            // The border is inset by one pixel because DrawRectangle paints width+1 by height+1
            // pixels.
            graphics.DrawRectangle(border, 0, 0, swatchSize - 1, swatchSize - 1);
        }

        // The previous swatch bitmap is released before it is replaced; otherwise each refresh
        // would leave a GDI bitmap behind.
        btnUnreadBarColor.Image?.Dispose();
        btnUnreadBarColor.Image = swatch;
        // The default menu item is checked exactly when no custom colour is stored.
        mnuUnreadBarColorDefault.Checked = _unreadBarColor.Length == 0;
    }

    /// <summary>
    /// Switching to or from "Nur fett" enables or disables the colour button.
    /// </summary>
    private void cboUnreadMarker_SelectedIndexChanged(object? sender, EventArgs e) =>
        UpdateUnreadBarColorButton();

    /// <summary>
    /// Point(0, Height) is the button's bottom-left corner, so the menu opens directly below it.
    /// </summary>
    private void btnUnreadBarColor_Click(object? sender, EventArgs e) =>
        ctxUnreadBarColor.Show(btnUnreadBarColor, new Point(0, btnUnreadBarColor.Height));

    /// <summary>
    /// The picker starts at the colour the swatch shows, which is the accent when nothing is
    /// stored.
    /// </summary>
    private void mnuUnreadBarColorChoose_Click(object? sender, EventArgs e)
    {
        colorDialog.Color = _unreadBarColor.Length > 0 ? ColorTranslator.FromHtml(_unreadBarColor) : Theme.Accent;
        if (colorDialog.ShowDialog(this) != DialogResult.OK) return;

        var chosen = colorDialog.Color;
        // Alpha is dropped; only RGB is stored.
        _unreadBarColor = ColorThemes.ToHex(chosen.R, chosen.G, chosen.B);
        UpdateUnreadBarColorButton();
    }

    private void mnuUnreadBarColorDefault_Click(object? sender, EventArgs e)
    {
        // An empty string returns the bar to the scheme accent.
        _unreadBarColor = string.Empty;
        UpdateUnreadBarColorButton();
    }

    /// <summary>
    /// The sender list is replaced only on OK; the dialog starts from the working copy.
    /// </summary>
    private void btnImageSenders_Click(object? sender, EventArgs e)
    {
        using var dialog = new ImageSendersDialog(_imageSenders);
        if (dialog.ShowDialog(this) == DialogResult.OK) _imageSenders = dialog.Senders;
    }

    private void btnLinkProtocols_Click(object? sender, EventArgs e)
    {
        // Null means "not edited"; the dialog starts from the current trusted schemes, and OK
        // writes them only if this is set.
        using var dialog = new LinkProtocolsDialog(_linkProtocols ?? ExternalLinks.TrustedSchemes.ToList());
        if (dialog.ShowDialog(this) == DialogResult.OK) _linkProtocols = dialog.Protocols;
    }

    private void btnShortcuts_Click(object? sender, EventArgs e)
    {
        // Same pattern: null until the sub-dialog returns OK, so unopened sub-dialogs never
        // overwrite stored values.
        using var dialog = new ShortcutsDialog(_shortcuts ?? _options.BuildShortcuts());
        if (dialog.ShowDialog(this) == DialogResult.OK) _shortcuts = dialog.Result;
    }

    /// <summary>
    /// MeetingSuggestionDialog needs the session, so without one the button does nothing.
    /// </summary>
    private void btnMeetingSuggestions_Click(object? sender, EventArgs e)
    {
        if (_session is null) return;
        // Until a first OK, the dialog starts from the loaded options' suggestions.
        using var dialog = new MeetingSuggestionDialog(_session, _meetingSuggestions ?? _options.MeetingSuggestions);
        if (dialog.ShowDialog(this) == DialogResult.OK) _meetingSuggestions = dialog.Options;
    }

    private void btnSnoozeTimes_Click(object? sender, EventArgs e)
    {
        // Until a first OK, SnoozeTimes.Of reads the times from the loaded options.
        using var dialog = new SnoozeTimesDialog(_snoozeMinutes ?? SnoozeTimes.Of(_options));
        if (dialog.ShowDialog(this) == DialogResult.OK) _snoozeMinutes = dialog.Minutes;
    }

    // ----- Farben -----

    /// <summary>True when the dark colors are edited.</summary>
    private bool EditDark => cboColorEditFor.SelectedIndex == 1;

    /// <summary>
    /// Fresh dictionaries, so edits in this tab do not change the loaded options before OK.
    /// </summary>
    private static ColorSettings CopyColors(ColorSettings source) => new()
    {
        Scheme = source.Scheme, Mode = source.Mode, DarkMessages = source.DarkMessages,
        Light = new Dictionary<string, string>(source.Light), Dark = new Dictionary<string, string>(source.Dark),
    };

    /// <summary>
    /// Schemes are compared after resolving through ColorThemes.Scheme, so two spellings of the
    /// same scheme id count as equal.
    /// </summary>
    private static bool SameColors(ColorSettings a, ColorSettings b) =>
        string.Equals(ColorThemes.Scheme(a.Scheme).Id, ColorThemes.Scheme(b.Scheme).Id, StringComparison.OrdinalIgnoreCase)
        && a.Mode == b.Mode && a.DarkMessages == b.DarkMessages
        && SameOverrides(a.Light, b.Light) && SameOverrides(a.Dark, b.Dark);

    /// <summary>
    /// Keys compare through y's own comparer; values compare case-insensitively, so "#AABBCC"
    /// equals "#aabbcc".
    /// </summary>
    internal static bool SameOverrides(Dictionary<string, string> x, Dictionary<string, string> y) =>
        x.Count == y.Count && x.All(p =>
            y.TryGetValue(p.Key, out var value) && string.Equals(value, p.Value, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Called once from Load; the combo boxes it sets raise handlers that refill the grid.
    /// </summary>
    private void LoadColors(ColorSettings settings)
    {
        // A null setting is treated as the default colours.
        _colors = CopyColors(settings ?? new ColorSettings());

        cboColorScheme.Items.Clear();
        // Items are added in ColorThemes.Schemes order, so combo index i is Schemes[i];
        // SelectScheme and cboColorScheme_SelectionChangeCommitted rely on this.
        foreach (var scheme in ColorThemes.Schemes) cboColorScheme.Items.Add(ColorThemes.DisplayName(scheme));
        SelectScheme();

        // Without "Wie Windows", UpdateColorEditFor replaces this with the fixed mode.
        cboColorEditFor.SelectedIndex = Theme.IsDark ? 1 : 0;
        // Clamped so an enum value without an entry in the list cannot throw.
        cboColorMode.SelectedIndex = Math.Clamp((int)_colors.Mode, 0, cboColorMode.Items.Count - 1);
        // DarkMessages is read back from the box in btnOk_Click.
        chkDarkMessages.Checked = _colors.DarkMessages;
        UpdateColorEditFor();
        // Filled explicitly, because the change events above refill the grid only when an index
        // actually changes.
        FillColors();
    }

    /// <summary>
    /// Each mode change can show or hide the light/dark row and change the edited set.
    /// </summary>
    private void cboColorMode_SelectedIndexChanged(object? sender, EventArgs e) => UpdateColorEditFor();

    /// <summary>
    /// The dark row is only for "Wie Windows"; in the fixed modes the scheme editor follows the active
    /// display instead. In modes without the row, the grid and its buttons move up; in "Wie Windows"
    /// they move back down and the current scheme is shown again.
    /// </summary>
    private void UpdateColorEditFor()
    {
        // With no selection, the mode is treated as the first item.
        var mode = (ThemeMode)Math.Max(0, cboColorMode.SelectedIndex);
        var followsWindows = mode == ThemeMode.System;
        // _colorEditForRow records the layout currently on screen; starting at true matches the
        // designer positions. Shifting only on a change keeps repeated calls from stacking
        // offsets.
        if (_colorEditForRow != followsWindows)
        {
            _colorEditForRow = followsWindows;
            const int offset = 34;
            // Hiding the row moves the grid from Top 58 to 24 and grows its height from 342 to
            // 376; showing it reverses both.
            int shift = followsWindows ? offset : -offset;
            // Every control below the row moves together, so their spacing is kept.
            foreach (Control control in new Control[] { gridColors, btnColorChange, btnColorReset, btnColorResetAll, lblColorsHint })
                control.Top += shift;
            // Top grows and Height shrinks by the same amount, so the grid's bottom edge stays in
            // place.
            gridColors.Height -= shift;
        }

        // The label and combo box are visible only in the mode that follows Windows.
        lblColorEditFor.Visible = cboColorEditFor.Visible = followsWindows;
        // In a fixed mode the light or dark set being edited follows the mode; this also raises
        // SelectedIndexChanged and refills the grid.
        if (mode != ThemeMode.System) cboColorEditFor.SelectedIndex = mode == ThemeMode.Dark ? 1 : 0;
    }

    /// <summary>
    /// Selects the combo entry whose scheme id matches the resolved id; without a match the
    /// selection is left unchanged.
    /// </summary>
    private void SelectScheme()
    {
        // Resolving first means an unknown or differently spelled stored scheme still maps to a
        // listed scheme.
        var id = ColorThemes.Scheme(_colors.Scheme).Id;
        for (int i = 0; i < ColorThemes.Schemes.Count; i++)
            if (ColorThemes.Schemes[i].Id == id) cboColorScheme.SelectedIndex = i;
    }

    /// <summary>
    /// Rebuilds every row from ColorKeys.All for the light or dark set being edited; every colour
    /// change ends by calling this.
    /// </summary>
    private void FillColors()
    {
        bool dark = EditDark;
        // The scheme's colours without overrides, used for the tick and for nothing else here.
        var baseColors = ColorThemes.Base(_colors.Scheme, dark);
        // Scheme colours with the current overrides applied; these are the values shown.
        var resolved = ColorThemes.Resolve(_colors, dark);
        // Remembered before the rows are cleared, so the same row stays selected after a refill.
        // The index is clamped when it is set again.
        int selected = gridColors.CurrentRow?.Index ?? 0;

        // Clearing the rows resets the selection, which is why the index was saved above.
        gridColors.Rows.Clear();
        foreach (var key in ColorKeys.All)
        {
            // resolved is indexed by every key in ColorKeys.All.
            string value = resolved[key];
            // The tick marks any difference from the scheme's base colour, which for a colour set
            // back by hand matches the stored overrides.
            bool changed = !string.Equals(value, baseColors[key], StringComparison.OrdinalIgnoreCase);

            // The sample cell has no text; it shows its colour only through its cell style.
            var rowIndex = gridColors.Rows.Add(
                ColorKeys.Label(key), string.Empty, value, changed ? "✓" : string.Empty);
            var row = gridColors.Rows[rowIndex];
            // SelectedColorKey reads the key back from the row's Tag.
            row.Tag = key;

            var sample = row.Cells[colColorSample.Index].Style;
            // The resolved hex value is parsed with ColorTranslator.FromHtml for the sample.
            sample.BackColor = ColorTranslator.FromHtml(value);
            // The selection colour is kept the same as the sample, so the selected row still shows
            // the real colour.
            sample.SelectionBackColor = sample.BackColor;
        }

        // With no rows there is nothing to select, and the buttons are disabled by
        // UpdateColorButtons.
        if (gridColors.Rows.Count > 0)
            gridColors.CurrentCell = gridColors.Rows[Math.Clamp(selected, 0, gridColors.Rows.Count - 1)]
                .Cells[colColorName.Index];

        // Refreshed here because the rebuild may leave a different row selected.
        UpdateColorButtons();
    }

    /// <summary>
    /// Null when no row is current.
    /// </summary>
    private string? SelectedColorKey => gridColors.CurrentRow?.Tag as string;

    private void UpdateColorButtons()
    {
        string? key = SelectedColorKey;
        // Change needs only a selected row.
        btnColorChange.Enabled = key != null;
        // Reset is offered only for keys that have an override in the set being edited, light or
        // dark.
        btnColorReset.Enabled = key != null && _colors.Overrides(EditDark).ContainsKey(key);
        // Reset all is offered only when the edited set has at least one override.
        btnColorResetAll.Enabled = _colors.Overrides(EditDark).Count > 0;
    }

    /// <summary>
    /// Switching between light and dark shows the other set.
    /// </summary>
    private void cboColorEditFor_SelectedIndexChanged(object? sender, EventArgs e) => FillColors();

    /// <summary>
    /// Keeps the reset buttons in step with the selected row.
    /// </summary>
    private void gridColors_SelectionChanged(object? sender, EventArgs e) => UpdateColorButtons();

    private void gridColors_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
    {
        // Header clicks give row -1 and are ignored.
        if (e.RowIndex >= 0) ChangeColor();
    }

    /// <summary>
    /// Same path as a double-click on a row.
    /// </summary>
    private void btnColorChange_Click(object? sender, EventArgs e) => ChangeColor();

    /// <summary>
    /// Shared by the double-click and the Change button; it stores a difference from the scheme as
    /// an override and removes the override when the scheme colour is chosen.
    /// </summary>
    private void ChangeColor()
    {
        string? key = SelectedColorKey;
        if (key == null) return;

        // Read once, so the dialog's start colour and the stored override refer to the same set.
        bool dark = EditDark;
        // The picker starts at the colour currently shown for that key.
        colorDialog.Color = ColorTranslator.FromHtml(ColorThemes.Resolve(_colors, dark)[key]);
        if (colorDialog.ShowDialog(this) != DialogResult.OK) return;

        var chosen = colorDialog.Color;
        // Only RGB is kept, the same as for the unread bar.
        string value = ColorThemes.ToHex(chosen.R, chosen.G, chosen.B);
        // Picking exactly the scheme colour removes the override rather than storing a copy, so
        // "Angepasst" and the reset buttons stay accurate.
        if (value.Equals(ColorThemes.Base(_colors.Scheme, dark)[key], StringComparison.OrdinalIgnoreCase))
            _colors.Overrides(dark).Remove(key);      // back to the scheme color
        else
            _colors.Overrides(dark)[key] = value;

        // Refills so the sample, value, tick and buttons reflect the change.
        FillColors();
    }

    private void btnColorReset_Click(object? sender, EventArgs e)
    {
        string? key = SelectedColorKey;
        if (key == null) return;
        // Removing a key that has no override changes nothing.
        _colors.Overrides(EditDark).Remove(key);
        FillColors();
    }

    private void btnColorResetAll_Click(object? sender, EventArgs e)
    {
        // Only the set being edited is cleared; the other side keeps its overrides.
        _colors.Overrides(EditDark).Clear();
        FillColors();
    }

    /// <summary>
    /// SelectionChangeCommitted is raised only by user choices, not by setting SelectedIndex in
    /// code, so the SelectScheme call below does not trigger this handler again.
    /// </summary>
    private void cboColorScheme_SelectionChangeCommitted(object? sender, EventArgs e)
    {
        // The combo index maps to ColorThemes.Schemes because the items were added in that order.
        var scheme = ColorThemes.Schemes[Math.Max(0, cboColorScheme.SelectedIndex)];
        // Re-choosing the current scheme must not clear the overrides.
        if (scheme.Id == ColorThemes.Scheme(_colors.Scheme).Id) return;

        // Overrides are specific to a scheme, so switching discards both the light and dark sets;
        // declining puts the old scheme back in the list.
        if (_colors.Light.Count + _colors.Dark.Count > 0 &&
            !DialogHelper.Confirm(this, L.T("Beim Wechsel des Farbschemas werden die einzeln geänderten Farben "
                                            + "zurückgesetzt. Fortfahren?"), Text))
        {
            // Puts the previous scheme back into the combo box without changing _colors.
            SelectScheme();
            return;
        }

        _colors.Light.Clear();
        _colors.Dark.Clear();
        // Only the scheme id is stored; the overrides for both sides are already empty.
        _colors.Scheme = scheme.Id;
        FillColors();
    }

    /// <summary>
    /// As an async void handler for the AcceptButton, it closes the dialog only by setting
    /// DialogResult once saving has succeeded.
    /// </summary>
    private async void btnOk_Click(object? sender, EventArgs e)
    {
        if (_session is null) return;

        // Commits a cell still being edited; otherwise the last typed value would not be in Value.
        gridWorkHours.EndEdit();
        // TryParse appends the parsed hours of each valid row to this list.
        var workHours = new List<WeeklyHours>();
        // Receives the text that failed to parse, for the warning.
        string? entry = null;
        // Each row's DayOfWeek comes from the Tag set in Load.
        foreach (DataGridViewRow row in gridWorkHours.Rows)
            if (!WorkHours.TryParse((DayOfWeek)row.Tag!, row.Cells[colWorkHours.Index].Value as string,
                    workHours, out entry))
            {
                // The warning is shown on the calendar tab, where the grid is visible.
                tabs.SelectedTab = tabCalendar;
                DialogHelper.Warn(this, L.T("{0}: „{1}“ ist keine gültige Zeit (z. B. 08:00-12:00).",
                    row.Cells[colWorkDay.Index].Value!, entry!), gridWorkHours);
                return;
            }

        // At least one day must have hours; blank rows are days off.
        if (workHours.Count == 0)
        {
            tabs.SelectedTab = tabCalendar;
            DialogHelper.Warn(this, L.T("Bitte mindestens einen Arbeitstag auswählen."), gridWorkHours);
            return;
        }

        // The same object that Load filled, so any field not set below keeps its loaded value.
        var options = _options;
        // Math.Max turns "no selection" (-1) into the first entry.
        options.ReadingPane = (ReadingPanePosition)Math.Max(0, cboReadingPane.SelectedIndex);
        // Recombines the choice and the seconds into the single stored integer.
        options.MarkAsReadSeconds = AppOptions.MarkReadValue(cboMarkRead.SelectedIndex, (int)numMarkReadSeconds.Value);
        // The working dictionary is assigned directly, not copied.
        options.MarkAsReadByMailbox = _markReadByMailbox;
        options.BlockExternalImages = chkBlockImages.Checked;
        options.TrustedImageSenders = _imageSenders;
        options.ShowConversations = chkConversations.Checked;
        // The second item maps to RowColor; any other index maps to Dots.
        options.CategoryDisplay = cboCategoryDisplay.SelectedIndex == 1 ? CategoryDisplay.RowColor : CategoryDisplay.Dots;
        options.UnreadMarker = (UnreadMarker)Math.Max(0, cboUnreadMarker.SelectedIndex);
        options.UnreadBarColor = _unreadBarColor;
        options.DesktopNotification = chkNotification.Checked;
        options.PlaySound = chkSound.Checked;
        options.IndexAttachments = chkIndexAttachments.Checked;
        // The second item maps to single-click; any other index maps to double-click.
        options.AttachmentOpen = cboAttachmentOpen.SelectedIndex == 1 ? AttachmentOpenMode.SingleClick : AttachmentOpenMode.DoubleClick;
        options.EmptyTrashOnExit = chkEmptyTrash.Checked;
        options.ConfirmPermanentDelete = chkConfirmDelete.Checked;
        options.AutoSalutation = chkAutoSalutation.Checked;
        options.AutoSignature = chkAutoSignature.Checked;
        options.AutoEmoji = chkAutoEmoji.Checked;
        options.SpellAutoDetect = chkSpellAuto.Checked;
        // A copy, so the list stays independent of the working field.
        options.SpellExtraLanguages = _spellExtra.ToList();
        WorkHours.Set(options, workHours);
        // Index 0 is Sonntag, which matches DayOfWeek.Sunday.
        options.FirstDayOfWeek = (DayOfWeek)Math.Max(0, cboFirstDay.SelectedIndex);
        // The indices map to the value arrays, whose order must match the combo box items.
        options.DefaultReminderMinutes = ReminderValues[Math.Max(0, cboReminder.SelectedIndex)];
        // Index to minutes, for example index 3 gives 60.
        options.DefaultAppointmentMinutes = DurationValues[Math.Max(0, cboDuration.SelectedIndex)];
        // Index to slot minutes, for example index 2 gives 60.
        options.CalendarSlotMinutes = SlotValues[Math.Max(0, cboSlot.SelectedIndex)];
        options.AppointmentReminders = chkAppointmentReminders.Checked;
        options.TaskReminders = chkTaskReminders.Checked;
        // Null sub-dialog results leave the stored values unchanged.
        if (_meetingSuggestions != null) options.MeetingSuggestions = _meetingSuggestions;
        // Only a confirmed SnoozeTimesDialog result is written.
        if (_snoozeMinutes != null) SnoozeTimes.Set(options, _snoozeMinutes);
        // Only a confirmed ShortcutsDialog result is written.
        if (_shortcuts != null) options.Shortcuts = _shortcuts.ToOverrides();

        // Blank server fields for an empty textbox (inherit), a valid URL otherwise.
        if (!TryServerUrl(txtLicenseServer, out string licenseUrl)) return;
        if (!TryServerUrl(txtBookingServer, out string bookingUrl)) return;
        // An empty string is stored so the administrator's address applies again.
        options.LicenseServerUrl = licenseUrl;
        options.BookingServerUrl = bookingUrl;

        // The mode and message flag are read into _colors before the comparison, so changing
        // either one alone counts as a colour change.
        _colors.Mode = (ThemeMode)Math.Max(0, cboColorMode.SelectedIndex);
        _colors.DarkMessages = chkDarkMessages.Checked;
        // Compared before options.Colors is replaced, otherwise the two would always match.
        bool colorsChanged = !SameColors(options.Colors, _colors);
        // A copy, so the saved options do not share dictionaries with the working set.
        options.Colors = CopyColors(_colors);

        // Disabled while saving so that a second click cannot start a second save.
        btnOk.Enabled = false;
        try
        {
            // The system-wide MAPI registration is touched only when the box was toggled.
            if (chkMapi.Checked != _mapiWasDefault) MapiRegistration.SetDefault(chkMapi.Checked);
            // Link schemes are applied only after a confirmed sub-dialog.
            if (_linkProtocols != null) ExternalLinks.SetTrustedSchemes(_linkProtocols);
            // A disabled box means the setting is fixed by policy or demo mode, so the value
            // stored per user is left as is.
            if (chkAutoUpdate.Enabled) UpdateCheck.AutoCheckEnabled = chkAutoUpdate.Checked;

            // MAPI, link schemes and the update flag are applied before saving the profile; if
            // saving fails, those stay applied.
            await options.SaveAsync(_session.Store);
            // Shown only after a successful save.
            if (colorsChanged)
                MessageBox.Show(this, L.T("Einige Fenster übernehmen die Farben erst nach einem Neustart."), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            // Re-enabled so the user can correct the problem and try again; the dialog stays open.
            Program.ShowError(L.T("Optionen speichern"), ex);
            btnOk.Enabled = true;
        }
    }

    /// <summary>
    /// components owns the tooltip and the colour context menu, so disposing it releases both.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and lays out all controls, wires every event handler, and defines each combo box's
    /// item order, which the code above turns into enum values or array indices.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        tabs = new TabControl();
        tabMail = new TabPage();
        tabCalendar = new TabPage();
        tabCompose = new TabPage();
        tabServer = new TabPage();
        grpServers = new GroupBox();
        grpUpdates = new GroupBox();
        chkAutoUpdate = new CheckBox();
        lblUpdatePolicy = new Label();
        lblServersInfo = new Label();
        lblLicenseServer = new Label();
        txtLicenseServer = new TextBox();
        lblLicenseServerHint = new Label();
        lblBookingServer = new Label();
        txtBookingServer = new TextBox();
        lblBookingServerHint = new Label();
        grpAutomation = new GroupBox();
        chkAutoSalutation = new CheckBox();
        lblAutoSalutationHint = new Label();
        chkAutoSignature = new CheckBox();
        lblAutoSignatureHint = new Label();
        grpTyping = new GroupBox();
        chkAutoEmoji = new CheckBox();
        grpSpelling = new GroupBox();
        chkSpellAuto = new CheckBox();
        lblSpellExtra = new Label();
        btnSpellLanguages = new Button();
        lblAutoEmojiHint = new Label();
        grpReading = new GroupBox();
        lblReadingPane = new Label();
        cboReadingPane = new ComboBox();
        lblMarkRead = new Label();
        cboMarkRead = new ComboBox();
        numMarkReadSeconds = new NumericUpDown();
        lblSeconds = new Label();
        chkBlockImages = new CheckBox();
        btnImageSenders = new Button();
        btnMarkReadMailboxes = new Button();
        grpMessages = new GroupBox();
        chkConversations = new CheckBox();
        chkNotification = new CheckBox();
        chkSound = new CheckBox();
        lblCategoryDisplay = new Label();
        cboCategoryDisplay = new ComboBox();
        grpDelete = new GroupBox();
        chkEmptyTrash = new CheckBox();
        chkConfirmDelete = new CheckBox();
        chkIndexAttachments = new CheckBox();
        lblAttachmentOpen = new Label();
        cboAttachmentOpen = new ComboBox();
        lblUnreadMarker = new Label();
        cboUnreadMarker = new ComboBox();
        btnUnreadBarColor = new Button();
        ctxUnreadBarColor = new ContextMenuStrip(components);
        mnuUnreadBarColorChoose = new ToolStripMenuItem();
        mnuUnreadBarColorDefault = new ToolStripMenuItem();
        grpPrograms = new GroupBox();
        chkMapi = new CheckBox();
        lblMapi = new Label();
        btnLinkProtocols = new Button();
        btnShortcuts = new Button();
        grpWorkTime = new GroupBox();
        gridWorkHours = new DataGridView();
        colWorkDay = new DataGridViewTextBoxColumn();
        colWorkHours = new DataGridViewTextBoxColumn();
        lblWorkHours = new Label();
        lblFirstDay = new Label();
        cboFirstDay = new ComboBox();
        grpAppointments = new GroupBox();
        lblReminder = new Label();
        cboReminder = new ComboBox();
        lblDuration = new Label();
        cboDuration = new ComboBox();
        lblSlot = new Label();
        cboSlot = new ComboBox();
        grpReminders = new GroupBox();
        grpMeetingSuggestions = new GroupBox();
        lblMeetingSuggestions = new Label();
        btnMeetingSuggestions = new Button();
        chkAppointmentReminders = new CheckBox();
        chkTaskReminders = new CheckBox();
        btnSnoozeTimes = new Button();
        tabColors = new TabPage();
        grpColorScheme = new GroupBox();
        lblColorScheme = new Label();
        cboColorScheme = new ComboBox();
        lblColorMode = new Label();
        cboColorMode = new ComboBox();
        chkDarkMessages = new CheckBox();
        grpColorEdit = new GroupBox();
        lblColorEditFor = new Label();
        cboColorEditFor = new ComboBox();
        gridColors = new DataGridView();
        colColorName = new DataGridViewTextBoxColumn();
        colColorSample = new DataGridViewTextBoxColumn();
        colColorValue = new DataGridViewTextBoxColumn();
        colColorChanged = new DataGridViewTextBoxColumn();
        btnColorChange = new Button();
        btnColorReset = new Button();
        btnColorResetAll = new Button();
        lblColorsHint = new Label();
        colorDialog = new ColorDialog();
        btnOk = new Button();
        btnCancel = new Button();
        tabs.SuspendLayout();
        tabColors.SuspendLayout();
        grpColorScheme.SuspendLayout();
        grpColorEdit.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)gridColors).BeginInit();
        tabMail.SuspendLayout();
        tabCalendar.SuspendLayout();
        tabServer.SuspendLayout();
        grpServers.SuspendLayout();
        grpUpdates.SuspendLayout();
        tabCompose.SuspendLayout();
        grpAutomation.SuspendLayout();
        grpTyping.SuspendLayout();
        grpReading.SuspendLayout();
        grpMessages.SuspendLayout();
        ctxUnreadBarColor.SuspendLayout();
        grpDelete.SuspendLayout();
        grpPrograms.SuspendLayout();
        grpWorkTime.SuspendLayout();
        grpAppointments.SuspendLayout();
        grpReminders.SuspendLayout();
        grpMeetingSuggestions.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)gridWorkHours).BeginInit();
        ((System.ComponentModel.ISupportInitialize)numMarkReadSeconds).BeginInit();
        SuspendLayout();
        //
        // tabs
        //
        tabs.Controls.Add(tabMail);
        tabs.Controls.Add(tabCompose);
        tabs.Controls.Add(tabCalendar);
        tabs.Controls.Add(tabColors);
        tabs.Controls.Add(tabServer);
        tabs.Location = new Point(12, 12);
        tabs.Name = "tabs";
        tabs.SelectedIndex = 0;
        tabs.Size = new Size(556, 667);
        tabs.TabIndex = 0;
        //
        // tabMail
        //
        tabMail.Controls.Add(grpReading);
        tabMail.Controls.Add(grpMessages);
        tabMail.Controls.Add(grpDelete);
        tabMail.Controls.Add(grpPrograms);
        tabMail.Location = new Point(4, 24);
        tabMail.Name = "tabMail";
        tabMail.Padding = new Padding(3);
        tabMail.Size = new Size(548, 614);
        tabMail.TabIndex = 0;
        tabMail.Text = "E-Mail";
        tabMail.UseVisualStyleBackColor = true;
        //
        // tabCompose
        //
        tabCompose.Controls.Add(grpAutomation);
        tabCompose.Controls.Add(grpTyping);
        tabCompose.Controls.Add(grpSpelling);
        tabCompose.Location = new Point(4, 24);
        tabCompose.Name = "tabCompose";
        tabCompose.Padding = new Padding(3);
        tabCompose.Size = new Size(548, 614);
        tabCompose.TabIndex = 1;
        tabCompose.Text = "Verfassen";
        tabCompose.UseVisualStyleBackColor = true;
        //
        // grpAutomation
        //
        grpAutomation.Controls.Add(chkAutoSalutation);
        grpAutomation.Controls.Add(lblAutoSalutationHint);
        grpAutomation.Controls.Add(chkAutoSignature);
        grpAutomation.Controls.Add(lblAutoSignatureHint);
        grpAutomation.Location = new Point(12, 8);
        grpAutomation.Name = "grpAutomation";
        grpAutomation.Size = new Size(518, 196);
        grpAutomation.TabIndex = 0;
        grpAutomation.TabStop = false;
        grpAutomation.Text = "Anrede und Signatur";
        //
        // chkAutoSalutation
        //
        chkAutoSalutation.AutoSize = true;
        chkAutoSalutation.Location = new Point(12, 24);
        chkAutoSalutation.Name = "chkAutoSalutation";
        chkAutoSalutation.Size = new Size(181, 19);
        chkAutoSalutation.TabIndex = 0;
        chkAutoSalutation.Text = "A&nredeautomatik verwenden";
        chkAutoSalutation.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAutoSalutation, "Gespeicherte Standardanrede des Empfängers an den Anfang der Nachricht setzen");
        //
        // lblAutoSalutationHint
        //
        lblAutoSalutationHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblAutoSalutationHint.Location = new Point(30, 46);
        lblAutoSalutationHint.Name = "lblAutoSalutationHint";
        lblAutoSalutationHint.Size = new Size(476, 48);
        lblAutoSalutationHint.TabIndex = 1;
        lblAutoSalutationHint.Text = "Beim Antworten und sobald Sie einen Empfänger (An) eintragen, steht dessen gespeicherte Standardanrede am Anfang der Nachricht; für Empfänger ohne gespeicherte Anrede schlägt das Verfassen-Fenster eine vor.";
        //
        // chkAutoSignature
        //
        chkAutoSignature.AutoSize = true;
        chkAutoSignature.Location = new Point(12, 104);
        chkAutoSignature.Name = "chkAutoSignature";
        chkAutoSignature.Size = new Size(185, 19);
        chkAutoSignature.TabIndex = 2;
        chkAutoSignature.Text = "S&ignaturautomatik verwenden";
        chkAutoSignature.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAutoSignature, "Bei Antworten an neue Empfänger die Signatur für neue Nachrichten verwenden");
        //
        // lblAutoSignatureHint
        //
        lblAutoSignatureHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblAutoSignatureHint.Location = new Point(30, 126);
        lblAutoSignatureHint.Name = "lblAutoSignatureHint";
        lblAutoSignatureHint.Size = new Size(476, 60);
        lblAutoSignatureHint.TabIndex = 3;
        lblAutoSignatureHint.Text = "Antworten und Weiterleitungen an jemanden, dem Sie noch nie geschrieben haben, bekommen die Signatur für neue Nachrichten statt der für Antworten. Ausgeschaltet gilt bei Antworten und Weiterleitungen immer die Signatur für Antworten.";
        //
        // grpTyping
        //
        grpTyping.Controls.Add(chkAutoEmoji);
        grpTyping.Controls.Add(lblAutoEmojiHint);
        grpTyping.Location = new Point(12, 212);
        grpTyping.Name = "grpTyping";
        grpTyping.Size = new Size(518, 104);
        grpTyping.TabIndex = 1;
        grpTyping.TabStop = false;
        grpTyping.Text = "Beim Schreiben";
        //
        // chkAutoEmoji
        //
        chkAutoEmoji.AutoSize = true;
        chkAutoEmoji.Location = new Point(12, 24);
        chkAutoEmoji.Name = "chkAutoEmoji";
        chkAutoEmoji.Size = new Size(290, 19);
        chkAutoEmoji.TabIndex = 0;
        chkAutoEmoji.Text = "S&mileys automatisch einfügen (z. B. ;-) → 😉)";
        chkAutoEmoji.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAutoEmoji, "Zeichenfolgen wie :-) beim Tippen durch das passende Smiley ersetzen");
        //
        // lblAutoEmojiHint
        //
        lblAutoEmojiHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblAutoEmojiHint.Location = new Point(30, 46);
        lblAutoEmojiHint.Name = "lblAutoEmojiHint";
        lblAutoEmojiHint.Size = new Size(476, 48);
        lblAutoEmojiHint.TabIndex = 1;
        lblAutoEmojiHint.Text = "Im Nachrichtentext und in Signaturen werden :-) ;-) :-( :-D :-P :-O <3 und ähnliche Zeichenfolgen durch das passende Smiley ersetzt, sobald sie fertig getippt sind. Strg+Z direkt danach stellt die Zeichenfolge wieder her.";
        //
        // grpSpelling
        //
        grpSpelling.Controls.Add(chkSpellAuto);
        grpSpelling.Controls.Add(lblSpellExtra);
        grpSpelling.Controls.Add(btnSpellLanguages);
        grpSpelling.Location = new Point(12, 324);
        grpSpelling.Name = "grpSpelling";
        grpSpelling.Size = new Size(518, 98);
        grpSpelling.TabIndex = 2;
        grpSpelling.TabStop = false;
        grpSpelling.Text = "Rechtschreibung";
        //
        // chkSpellAuto
        //
        chkSpellAuto.Location = new Point(12, 24);
        chkSpellAuto.Name = "chkSpellAuto";
        chkSpellAuto.Size = new Size(494, 22);
        chkSpellAuto.TabIndex = 0;
        chkSpellAuto.Text = "Sprache des Textes e&rkennen und das passende Wörterbuch verwenden";
        chkSpellAuto.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSpellAuto, "Sprache des Textes erkennen und mit dem passenden Wörterbuch prüfen");
        //
        // lblSpellExtra
        //
        lblSpellExtra.ForeColor = Color.FromArgb(104, 112, 114);
        lblSpellExtra.Location = new Point(30, 52);
        lblSpellExtra.Name = "lblSpellExtra";
        lblSpellExtra.Size = new Size(340, 34);
        lblSpellExtra.TabIndex = 1;
        //
        // btnSpellLanguages
        //
        btnSpellLanguages.Location = new Point(376, 52);
        btnSpellLanguages.Name = "btnSpellLanguages";
        btnSpellLanguages.Size = new Size(130, 27);
        btnSpellLanguages.TabIndex = 2;
        btnSpellLanguages.Text = "&Weitere Sprachen…";
        btnSpellLanguages.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnSpellLanguages, "Weitere Sprachen für die Rechtschreibprüfung wählen");
        btnSpellLanguages.Click += btnSpellLanguages_Click;
        //
        // tabCalendar
        //
        tabCalendar.Controls.Add(grpWorkTime);
        tabCalendar.Controls.Add(grpAppointments);
        tabCalendar.Controls.Add(grpReminders);
        tabCalendar.Controls.Add(grpMeetingSuggestions);
        tabCalendar.Location = new Point(4, 24);
        tabCalendar.Name = "tabCalendar";
        tabCalendar.Padding = new Padding(3);
        tabCalendar.Size = new Size(548, 614);
        tabCalendar.TabIndex = 2;
        tabCalendar.Text = "Kalender";
        tabCalendar.UseVisualStyleBackColor = true;
        //
        // grpReading
        //
        grpReading.Controls.Add(lblReadingPane);
        grpReading.Controls.Add(cboReadingPane);
        grpReading.Controls.Add(lblMarkRead);
        grpReading.Controls.Add(cboMarkRead);
        grpReading.Controls.Add(numMarkReadSeconds);
        grpReading.Controls.Add(lblSeconds);
        grpReading.Controls.Add(btnMarkReadMailboxes);
        grpReading.Controls.Add(chkBlockImages);
        grpReading.Controls.Add(btnImageSenders);
        grpReading.Location = new Point(12, 8);
        grpReading.Name = "grpReading";
        grpReading.Size = new Size(518, 150);
        grpReading.TabIndex = 0;
        grpReading.Text = "Lesebereich";
        //
        // lblReadingPane
        //
        lblReadingPane.AutoSize = true;
        lblReadingPane.Location = new Point(12, 28);
        lblReadingPane.Name = "lblReadingPane";
        lblReadingPane.Size = new Size(64, 15);
        lblReadingPane.TabIndex = 0;
        lblReadingPane.Text = "&Position:";
        //
        // cboReadingPane
        //
        cboReadingPane.DropDownStyle = ComboBoxStyle.DropDownList;
        cboReadingPane.FormattingEnabled = true;
        cboReadingPane.Location = new Point(190, 25);
        cboReadingPane.Name = "cboReadingPane";
        cboReadingPane.Size = new Size(180, 23);
        cboReadingPane.TabIndex = 1;
        toolTip.SetToolTip(cboReadingPane, "Lesebereich rechts, unter der Nachrichtenliste oder ausgeblendet");
        cboReadingPane.Items.AddRange(new object[] { "Rechts", "Unten", "Aus" });
        //
        // lblMarkRead
        //
        lblMarkRead.AutoSize = true;
        lblMarkRead.Location = new Point(12, 57);
        lblMarkRead.Name = "lblMarkRead";
        lblMarkRead.Size = new Size(142, 15);
        lblMarkRead.TabIndex = 2;
        lblMarkRead.Text = "Als &gelesen markieren:";
        //
        // cboMarkRead
        //
        cboMarkRead.DropDownStyle = ComboBoxStyle.DropDownList;
        cboMarkRead.FormattingEnabled = true;
        cboMarkRead.Location = new Point(190, 54);
        cboMarkRead.Name = "cboMarkRead";
        cboMarkRead.Size = new Size(180, 23);
        cboMarkRead.TabIndex = 3;
        toolTip.SetToolTip(cboMarkRead, "Wann eine Nachricht als gelesen markiert wird");
        cboMarkRead.Items.AddRange(new object[] { "Nach Wartezeit", "Sofort beim Anzeigen", "Nach Öffnen", "Nie" });
        cboMarkRead.SelectedIndexChanged += cboMarkRead_SelectedIndexChanged;
        //
        // numMarkReadSeconds
        //
        numMarkReadSeconds.Location = new Point(378, 54);
        numMarkReadSeconds.Maximum = 300;
        numMarkReadSeconds.Minimum = 1;
        numMarkReadSeconds.Name = "numMarkReadSeconds";
        numMarkReadSeconds.Size = new Size(56, 23);
        numMarkReadSeconds.TabIndex = 4;
        numMarkReadSeconds.Value = 3;
        toolTip.SetToolTip(numMarkReadSeconds, "Nach wie vielen Sekunden im Lesebereich die Nachricht als gelesen gilt");
        //
        // lblSeconds
        //
        lblSeconds.AutoSize = true;
        lblSeconds.Location = new Point(440, 57);
        lblSeconds.Name = "lblSeconds";
        lblSeconds.Size = new Size(52, 15);
        lblSeconds.TabIndex = 5;
        lblSeconds.Text = "Sekunden";
        //
        // chkBlockImages
        //
        chkBlockImages.AutoSize = true;
        chkBlockImages.Location = new Point(12, 118);
        chkBlockImages.Name = "chkBlockImages";
        chkBlockImages.Size = new Size(342, 19);
        chkBlockImages.TabIndex = 7;
        chkBlockImages.Text = "&Bilder aus dem Internet erst nach Klick laden";
        chkBlockImages.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkBlockImages, "Bilder aus dem Internet erst nach Klick laden – schützt vor Lesebestätigung durch Zählpixel");
        //
        // btnImageSenders
        //
        btnImageSenders.Location = new Point(378, 114);
        btnImageSenders.Name = "btnImageSenders";
        btnImageSenders.Size = new Size(128, 25);
        btnImageSenders.TabIndex = 8;
        btnImageSenders.Text = "&Absender…";
        btnImageSenders.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnImageSenders, "Absender bearbeiten, deren Bilder immer geladen werden");
        btnImageSenders.Click += btnImageSenders_Click;
        //
        // btnMarkReadMailboxes
        //
        btnMarkReadMailboxes.Location = new Point(190, 83);
        btnMarkReadMailboxes.Name = "btnMarkReadMailboxes";
        btnMarkReadMailboxes.Size = new Size(180, 25);
        btnMarkReadMailboxes.TabIndex = 6;
        btnMarkReadMailboxes.Text = "Je Post&fach…";
        btnMarkReadMailboxes.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnMarkReadMailboxes, "Je Postfach festlegen, wann Nachrichten als gelesen markiert werden");
        btnMarkReadMailboxes.Click += btnMarkReadMailboxes_Click;
        //
        // grpMessages
        //
        grpMessages.Controls.Add(chkConversations);
        grpMessages.Controls.Add(chkNotification);
        grpMessages.Controls.Add(chkSound);
        grpMessages.Controls.Add(lblCategoryDisplay);
        grpMessages.Controls.Add(cboCategoryDisplay);
        grpMessages.Controls.Add(lblUnreadMarker);
        grpMessages.Controls.Add(cboUnreadMarker);
        grpMessages.Controls.Add(btnUnreadBarColor);
        grpMessages.Controls.Add(chkIndexAttachments);
        grpMessages.Controls.Add(lblAttachmentOpen);
        grpMessages.Controls.Add(cboAttachmentOpen);
        grpMessages.Location = new Point(12, 164);
        grpMessages.Name = "grpMessages";
        grpMessages.Size = new Size(518, 216);
        grpMessages.TabIndex = 1;
        grpMessages.Text = "Nachrichten";
        //
        // chkConversations
        //
        chkConversations.AutoSize = true;
        chkConversations.Location = new Point(12, 24);
        chkConversations.Name = "chkConversations";
        chkConversations.Size = new Size(237, 19);
        chkConversations.TabIndex = 0;
        chkConversations.Text = "Nach &Unterhaltungen gruppieren";
        chkConversations.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkConversations, "Zusammengehörige Nachrichten als Unterhaltung gruppieren");
        //
        // chkNotification
        //
        chkNotification.AutoSize = true;
        chkNotification.Location = new Point(12, 49);
        chkNotification.Name = "chkNotification";
        chkNotification.Size = new Size(405, 19);
        chkNotification.TabIndex = 1;
        chkNotification.Text = "Bei neuen Nachrichten &Desktopbenachrichtigung anzeigen";
        chkNotification.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkNotification, "Bei neuen Nachrichten eine Windows-Benachrichtigung anzeigen");
        //
        // chkSound
        //
        chkSound.AutoSize = true;
        chkSound.Location = new Point(12, 74);
        chkSound.Name = "chkSound";
        chkSound.Size = new Size(328, 19);
        chkSound.TabIndex = 2;
        chkSound.Text = "Bei neuen Nachrichten einen &Ton wiedergeben";
        chkSound.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSound, "Bei neuen Nachrichten einen Ton abspielen");
        //
        // lblCategoryDisplay
        //
        lblCategoryDisplay.AutoSize = true;
        lblCategoryDisplay.Location = new Point(12, 104);
        lblCategoryDisplay.Name = "lblCategoryDisplay";
        lblCategoryDisplay.Size = new Size(137, 15);
        lblCategoryDisplay.TabIndex = 3;
        lblCategoryDisplay.Text = "&Kategorien in der Liste:";
        //
        // cboCategoryDisplay
        //
        cboCategoryDisplay.DropDownStyle = ComboBoxStyle.DropDownList;
        cboCategoryDisplay.FormattingEnabled = true;
        cboCategoryDisplay.Location = new Point(190, 100);
        cboCategoryDisplay.Name = "cboCategoryDisplay";
        cboCategoryDisplay.Size = new Size(180, 23);
        cboCategoryDisplay.TabIndex = 4;
        toolTip.SetToolTip(cboCategoryDisplay, "Wie Kategorien in der Nachrichtenliste angezeigt werden");
        cboCategoryDisplay.Items.AddRange(new object[] { "Als farbige Punkte", "Ganze Zeile einfärben" });
        //
        // lblUnreadMarker
        //
        lblUnreadMarker.AutoSize = true;
        lblUnreadMarker.Location = new Point(12, 132);
        lblUnreadMarker.Name = "lblUnreadMarker";
        lblUnreadMarker.Size = new Size(147, 15);
        lblUnreadMarker.TabIndex = 8;
        lblUnreadMarker.Text = "Ungelesene Nac&hrichten:";
        //
        // cboUnreadMarker
        //
        cboUnreadMarker.DropDownStyle = ComboBoxStyle.DropDownList;
        cboUnreadMarker.FormattingEnabled = true;
        cboUnreadMarker.Location = new Point(190, 128);
        cboUnreadMarker.Name = "cboUnreadMarker";
        cboUnreadMarker.Size = new Size(180, 23);
        cboUnreadMarker.TabIndex = 9;
        toolTip.SetToolTip(cboUnreadMarker, "Wie ungelesene Nachrichten in der Liste hervorgehoben werden");
        cboUnreadMarker.Items.AddRange(new object[] { "Balken und fett", "Nur Balken", "Nur fett" });
        cboUnreadMarker.SelectedIndexChanged += cboUnreadMarker_SelectedIndexChanged;
        //
        // btnUnreadBarColor
        //
        btnUnreadBarColor.ImageAlign = ContentAlignment.MiddleLeft;
        btnUnreadBarColor.Location = new Point(378, 127);
        btnUnreadBarColor.Name = "btnUnreadBarColor";
        btnUnreadBarColor.Size = new Size(128, 25);
        btnUnreadBarColor.TabIndex = 10;
        btnUnreadBarColor.Text = "Balkenfa&rbe…";
        btnUnreadBarColor.TextImageRelation = TextImageRelation.ImageBeforeText;
        btnUnreadBarColor.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnUnreadBarColor, "Farbe des Balkens für ungelesene Nachrichten wählen");
        btnUnreadBarColor.Click += btnUnreadBarColor_Click;
        //
        // ctxUnreadBarColor
        //
        ctxUnreadBarColor.Items.AddRange(new ToolStripItem[] { mnuUnreadBarColorChoose, mnuUnreadBarColorDefault });
        ctxUnreadBarColor.Name = "ctxUnreadBarColor";
        ctxUnreadBarColor.Size = new Size(250, 48);
        ctxUnreadBarColor.ShowItemToolTips = true;
        //
        // mnuUnreadBarColorChoose
        //
        mnuUnreadBarColorChoose.Name = "mnuUnreadBarColorChoose";
        mnuUnreadBarColorChoose.Size = new Size(249, 22);
        mnuUnreadBarColorChoose.Text = "&Farbe wählen…";
        mnuUnreadBarColorChoose.ToolTipText = "Eigene Farbe für den Balken wählen";
        mnuUnreadBarColorChoose.Click += mnuUnreadBarColorChoose_Click;
        //
        // mnuUnreadBarColorDefault
        //
        mnuUnreadBarColorDefault.Name = "mnuUnreadBarColorDefault";
        mnuUnreadBarColorDefault.Size = new Size(249, 22);
        mnuUnreadBarColorDefault.Text = "&Akzentfarbe des Farbschemas";
        mnuUnreadBarColorDefault.ToolTipText = "Akzentfarbe des Farbschemas für den Balken verwenden";
        mnuUnreadBarColorDefault.Click += mnuUnreadBarColorDefault_Click;
        //
        // chkIndexAttachments
        //
        chkIndexAttachments.AutoSize = true;
        chkIndexAttachments.Location = new Point(12, 157);
        chkIndexAttachments.Name = "chkIndexAttachments";
        chkIndexAttachments.Size = new Size(446, 19);
        chkIndexAttachments.TabIndex = 5;
        chkIndexAttachments.Text = "Text von &Anhängen für die Suche erfassen (PDF, Word, Excel, PowerPoint, Text)";
        chkIndexAttachments.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkIndexAttachments, "Auch den Text in Anhängen durchsuchbar machen");
        //
        // lblAttachmentOpen
        //
        lblAttachmentOpen.AutoSize = true;
        lblAttachmentOpen.Location = new Point(12, 187);
        lblAttachmentOpen.Name = "lblAttachmentOpen";
        lblAttachmentOpen.Size = new Size(103, 15);
        lblAttachmentOpen.TabIndex = 6;
        lblAttachmentOpen.Text = "Anlagen ö&ffnen:";
        //
        // cboAttachmentOpen
        //
        cboAttachmentOpen.DropDownStyle = ComboBoxStyle.DropDownList;
        cboAttachmentOpen.FormattingEnabled = true;
        cboAttachmentOpen.Location = new Point(190, 183);
        cboAttachmentOpen.Name = "cboAttachmentOpen";
        cboAttachmentOpen.Size = new Size(180, 23);
        cboAttachmentOpen.TabIndex = 7;
        toolTip.SetToolTip(cboAttachmentOpen, "Ob Anlagen mit einem Klick oder mit Doppelklick geöffnet werden");
        cboAttachmentOpen.Items.AddRange(new object[] { "Mit Doppelklick", "Mit einem Klick" });
        //
        // grpDelete
        //
        grpDelete.Controls.Add(chkEmptyTrash);
        grpDelete.Controls.Add(chkConfirmDelete);
        grpDelete.Location = new Point(12, 386);
        grpDelete.Name = "grpDelete";
        grpDelete.Size = new Size(518, 80);
        grpDelete.TabIndex = 2;
        grpDelete.Text = "Löschen";
        //
        // chkEmptyTrash
        //
        chkEmptyTrash.AutoSize = true;
        chkEmptyTrash.Location = new Point(12, 24);
        chkEmptyTrash.Name = "chkEmptyTrash";
        chkEmptyTrash.Size = new Size(307, 19);
        chkEmptyTrash.TabIndex = 0;
        chkEmptyTrash.Text = "„Gelöschte &Elemente“ beim Beenden leeren";
        chkEmptyTrash.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkEmptyTrash, "Beim Beenden alle Elemente in „Gelöschte Elemente“ endgültig löschen");
        //
        // chkConfirmDelete
        //
        chkConfirmDelete.AutoSize = true;
        chkConfirmDelete.Location = new Point(12, 49);
        chkConfirmDelete.Name = "chkConfirmDelete";
        chkConfirmDelete.Size = new Size(293, 19);
        chkConfirmDelete.TabIndex = 1;
        chkConfirmDelete.Text = "&Vor dem endgültigen Löschen nachfragen";
        chkConfirmDelete.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkConfirmDelete, "Vor dem endgültigen Löschen eine Rückfrage zeigen");
        //
        // grpPrograms
        //
        grpPrograms.Controls.Add(chkMapi);
        grpPrograms.Controls.Add(lblMapi);
        grpPrograms.Controls.Add(btnLinkProtocols);
        grpPrograms.Controls.Add(btnShortcuts);
        grpPrograms.Location = new Point(12, 472);
        grpPrograms.Name = "grpPrograms";
        grpPrograms.Size = new Size(518, 124);
        grpPrograms.TabIndex = 3;
        grpPrograms.Text = "Andere Programme";
        //
        // chkMapi
        //
        chkMapi.AutoSize = true;
        chkMapi.Location = new Point(12, 24);
        chkMapi.Name = "chkMapi";
        chkMapi.Size = new Size(443, 19);
        chkMapi.TabIndex = 0;
        chkMapi.Text = "Andere Programme &senden E-Mails mit IxneVio";
        chkMapi.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkMapi, "IxneVio als Standard-Mailprogramm für „Senden an“ aus anderen Programmen verwenden");
        //
        // lblMapi
        //
        lblMapi.ForeColor = SystemColors.GrayText;
        lblMapi.Location = new Point(29, 46);
        lblMapi.Name = "lblMapi";
        lblMapi.Size = new Size(477, 38);
        lblMapi.TabIndex = 1;
        lblMapi.Text = "Gilt für den angemeldeten Windows-Benutzer (Simple MAPI). Ausgeschaltet verwenden diese Programme wieder das Standardprogramm des Rechners, z. B. Outlook.";
        //
        // btnLinkProtocols
        //
        btnLinkProtocols.Location = new Point(12, 88);
        btnLinkProtocols.Name = "btnLinkProtocols";
        btnLinkProtocols.Size = new Size(220, 25);
        btnLinkProtocols.TabIndex = 2;
        btnLinkProtocols.Text = "&Links ohne Rückfrage öffnen…";
        btnLinkProtocols.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnLinkProtocols, "Protokolle bearbeiten, deren Links ohne Rückfrage geöffnet werden");
        btnLinkProtocols.Click += btnLinkProtocols_Click;
        //
        // btnShortcuts
        //
        btnShortcuts.Location = new Point(240, 88);
        btnShortcuts.Name = "btnShortcuts";
        btnShortcuts.Size = new Size(220, 25);
        btnShortcuts.TabIndex = 3;
        btnShortcuts.Text = "&Tastenkürzel…";
        btnShortcuts.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnShortcuts, "Tastenkürzel ansehen und ändern");
        btnShortcuts.Click += btnShortcuts_Click;
        //
        // grpWorkTime
        //
        grpWorkTime.Controls.Add(gridWorkHours);
        grpWorkTime.Controls.Add(lblFirstDay);
        grpWorkTime.Controls.Add(cboFirstDay);
        grpWorkTime.Controls.Add(lblWorkHours);
        grpWorkTime.Location = new Point(12, 8);
        grpWorkTime.Name = "grpWorkTime";
        grpWorkTime.Size = new Size(518, 220);
        grpWorkTime.TabIndex = 0;
        grpWorkTime.Text = "Arbeitszeit";
        //
        // gridWorkHours
        //
        gridWorkHours.AllowUserToAddRows = false;
        gridWorkHours.AllowUserToDeleteRows = false;
        gridWorkHours.AllowUserToResizeRows = false;
        gridWorkHours.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridWorkHours.BackgroundColor = SystemColors.Window;
        gridWorkHours.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridWorkHours.Columns.AddRange(new DataGridViewColumn[] { colWorkDay, colWorkHours });
        gridWorkHours.Location = new Point(12, 24);
        gridWorkHours.Name = "gridWorkHours";
        gridWorkHours.RowHeadersVisible = false;
        gridWorkHours.Size = new Size(330, 184);
        gridWorkHours.TabIndex = 0;
        //
        // colWorkDay
        //
        colWorkDay.FillWeight = 35F;
        colWorkDay.HeaderText = "Tag";
        colWorkDay.Name = "colWorkDay";
        colWorkDay.ReadOnly = true;
        colWorkDay.SortMode = DataGridViewColumnSortMode.NotSortable;
        colWorkDay.ToolTipText = "Wochentag";
        //
        // colWorkHours
        //
        colWorkHours.FillWeight = 65F;
        colWorkHours.HeaderText = "Zeiten";
        colWorkHours.MaxInputLength = 200;
        colWorkHours.Name = "colWorkHours";
        colWorkHours.SortMode = DataGridViewColumnSortMode.NotSortable;
        colWorkHours.ToolTipText = "Arbeitszeiten, z. B. „08:00-12:00, 13:00-17:00“ – leer = kein Arbeitstag";
        //
        // lblWorkHours
        //
        lblWorkHours.Location = new Point(356, 90);
        lblWorkHours.Name = "lblWorkHours";
        lblWorkHours.Size = new Size(150, 118);
        lblWorkHours.TabIndex = 3;
        lblWorkHours.Text = "Zeiten je Wochentag, z. B. „08:00-12:00, 13:00-17:00“. Leer = kein Arbeitstag. Gilt auch für Terminvorschläge und die Buchungsseite.";
        //
        // lblFirstDay
        //
        lblFirstDay.AutoSize = true;
        lblFirstDay.Location = new Point(356, 26);
        lblFirstDay.Name = "lblFirstDay";
        lblFirstDay.Size = new Size(112, 15);
        lblFirstDay.TabIndex = 1;
        lblFirstDay.Text = "Erster &Wochentag:";
        //
        // cboFirstDay
        //
        cboFirstDay.DropDownStyle = ComboBoxStyle.DropDownList;
        cboFirstDay.FormattingEnabled = true;
        cboFirstDay.Location = new Point(356, 46);
        cboFirstDay.Name = "cboFirstDay";
        cboFirstDay.Size = new Size(150, 23);
        cboFirstDay.TabIndex = 2;
        toolTip.SetToolTip(cboFirstDay, "Mit welchem Tag die Woche im Kalender beginnt");
        cboFirstDay.Items.AddRange(new object[] { "Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag" });
        //
        // grpAppointments
        //
        grpAppointments.Controls.Add(lblReminder);
        grpAppointments.Controls.Add(cboReminder);
        grpAppointments.Controls.Add(lblDuration);
        grpAppointments.Controls.Add(cboDuration);
        grpAppointments.Controls.Add(lblSlot);
        grpAppointments.Controls.Add(cboSlot);
        grpAppointments.Location = new Point(12, 234);
        grpAppointments.Name = "grpAppointments";
        grpAppointments.Size = new Size(518, 120);
        grpAppointments.TabIndex = 1;
        grpAppointments.Text = "Termine";
        //
        // lblReminder
        //
        lblReminder.AutoSize = true;
        lblReminder.Location = new Point(12, 28);
        lblReminder.Name = "lblReminder";
        lblReminder.Size = new Size(124, 15);
        lblReminder.TabIndex = 0;
        lblReminder.Text = "Standard&erinnerung:";
        //
        // cboReminder
        //
        cboReminder.DropDownStyle = ComboBoxStyle.DropDownList;
        cboReminder.FormattingEnabled = true;
        cboReminder.Location = new Point(190, 25);
        cboReminder.Name = "cboReminder";
        cboReminder.Size = new Size(180, 23);
        cboReminder.TabIndex = 1;
        toolTip.SetToolTip(cboReminder, "Erinnerung, die neue Termine erhalten");
        cboReminder.Items.AddRange(new object[] { "0 Minuten", "5 Minuten", "10 Minuten", "15 Minuten", "30 Minuten", "1 Stunde", "2 Stunden", "1 Tag" });
        //
        // lblDuration
        //
        lblDuration.AutoSize = true;
        lblDuration.Location = new Point(12, 57);
        lblDuration.Name = "lblDuration";
        lblDuration.Size = new Size(178, 15);
        lblDuration.TabIndex = 2;
        lblDuration.Text = "Standard&dauer neuer Termine:";
        //
        // cboDuration
        //
        cboDuration.DropDownStyle = ComboBoxStyle.DropDownList;
        cboDuration.FormattingEnabled = true;
        cboDuration.Location = new Point(190, 54);
        cboDuration.Name = "cboDuration";
        cboDuration.Size = new Size(180, 23);
        cboDuration.TabIndex = 3;
        toolTip.SetToolTip(cboDuration, "Dauer, mit der neue Termine angelegt werden");
        cboDuration.Items.AddRange(new object[] { "15 Minuten", "30 Minuten", "45 Minuten", "1 Stunde", "90 Minuten", "2 Stunden" });
        //
        // lblSlot
        //
        lblSlot.AutoSize = true;
        lblSlot.Location = new Point(12, 86);
        lblSlot.Name = "lblSlot";
        lblSlot.Size = new Size(76, 15);
        lblSlot.TabIndex = 4;
        lblSlot.Text = "&Zeitraster:";
        //
        // cboSlot
        //
        cboSlot.DropDownStyle = ComboBoxStyle.DropDownList;
        cboSlot.FormattingEnabled = true;
        cboSlot.Location = new Point(190, 83);
        cboSlot.Name = "cboSlot";
        cboSlot.Size = new Size(180, 23);
        cboSlot.TabIndex = 5;
        toolTip.SetToolTip(cboSlot, "Zeitraster der Tages- und Wochenansicht");
        cboSlot.Items.AddRange(new object[] { "15 Minuten", "30 Minuten", "60 Minuten" });
        //
        // grpReminders
        //
        grpReminders.Controls.Add(chkAppointmentReminders);
        grpReminders.Controls.Add(chkTaskReminders);
        grpReminders.Controls.Add(btnSnoozeTimes);
        grpReminders.Location = new Point(12, 360);
        grpReminders.Name = "grpReminders";
        grpReminders.Size = new Size(518, 80);
        grpReminders.TabIndex = 2;
        grpReminders.TabStop = false;
        grpReminders.Text = "Erinnerungen";
        //
        // chkAppointmentReminders
        //
        chkAppointmentReminders.AutoSize = true;
        chkAppointmentReminders.Location = new Point(12, 24);
        chkAppointmentReminders.Name = "chkAppointmentReminders";
        chkAppointmentReminders.Size = new Size(212, 19);
        chkAppointmentReminders.TabIndex = 0;
        chkAppointmentReminders.Text = "Erinnerungen für &Termine anzeigen";
        chkAppointmentReminders.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAppointmentReminders, "Vor Terminen ein Erinnerungsfenster zeigen");
        //
        // chkTaskReminders
        //
        chkTaskReminders.AutoSize = true;
        chkTaskReminders.Location = new Point(12, 49);
        chkTaskReminders.Name = "chkTaskReminders";
        chkTaskReminders.Size = new Size(218, 19);
        chkTaskReminders.TabIndex = 1;
        chkTaskReminders.Text = "Erinnerungen für &Aufgaben anzeigen";
        chkTaskReminders.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkTaskReminders, "Bei fälligen Aufgaben ein Erinnerungsfenster zeigen");
        //
        // btnSnoozeTimes
        //
        btnSnoozeTimes.Location = new Point(282, 20);
        btnSnoozeTimes.Name = "btnSnoozeTimes";
        btnSnoozeTimes.Size = new Size(224, 27);
        btnSnoozeTimes.TabIndex = 2;
        btnSnoozeTimes.Text = "Zeiten für „Erneut erinner&n“…";
        btnSnoozeTimes.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnSnoozeTimes, "Zeiten festlegen, die „Erneut erinnern“ anbietet");
        btnSnoozeTimes.Click += btnSnoozeTimes_Click;
        //
        // grpMeetingSuggestions
        //
        grpMeetingSuggestions.Controls.Add(lblMeetingSuggestions);
        grpMeetingSuggestions.Controls.Add(btnMeetingSuggestions);
        grpMeetingSuggestions.Location = new Point(12, 446);
        grpMeetingSuggestions.Name = "grpMeetingSuggestions";
        grpMeetingSuggestions.Size = new Size(518, 96);
        grpMeetingSuggestions.TabIndex = 3;
        grpMeetingSuggestions.TabStop = false;
        grpMeetingSuggestions.Text = "Terminvorschläge";
        //
        // lblMeetingSuggestions
        //
        lblMeetingSuggestions.ForeColor = SystemColors.GrayText;
        lblMeetingSuggestions.Location = new Point(12, 22);
        lblMeetingSuggestions.Name = "lblMeetingSuggestions";
        lblMeetingSuggestions.Size = new Size(494, 34);
        lblMeetingSuggestions.TabIndex = 0;
        lblMeetingSuggestions.Text = "Verfassen → Einfügen → Terminvorschläge: Kalender, Eintrag „mit Vorbehalt“, Zeitraum, Termintypen, Anzahl, Dauer, Vor- und Nachbereitung, Wochentage, Uhrzeiten, Standardorte und Texte.";
        //
        // btnMeetingSuggestions
        //
        btnMeetingSuggestions.Location = new Point(12, 60);
        btnMeetingSuggestions.Name = "btnMeetingSuggestions";
        btnMeetingSuggestions.Size = new Size(220, 25);
        btnMeetingSuggestions.TabIndex = 1;
        btnMeetingSuggestions.Text = "&Vorgaben für Terminvorschläge…";
        btnMeetingSuggestions.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnMeetingSuggestions, "Vorgaben für Terminvorschläge in Nachrichten festlegen");
        btnMeetingSuggestions.Click += btnMeetingSuggestions_Click;
        //
        // tabColors
        //
        tabColors.Controls.Add(grpColorScheme);
        tabColors.Controls.Add(grpColorEdit);
        tabColors.Location = new Point(4, 24);
        tabColors.Name = "tabColors";
        tabColors.Padding = new Padding(3);
        tabColors.Size = new Size(548, 614);
        tabColors.TabIndex = 3;
        tabColors.Text = "Farben";
        tabColors.UseVisualStyleBackColor = true;
        //
        // grpColorScheme
        //
        grpColorScheme.Controls.Add(lblColorScheme);
        grpColorScheme.Controls.Add(cboColorScheme);
        grpColorScheme.Controls.Add(lblColorMode);
        grpColorScheme.Controls.Add(cboColorMode);
        grpColorScheme.Controls.Add(chkDarkMessages);
        grpColorScheme.Location = new Point(12, 8);
        grpColorScheme.Name = "grpColorScheme";
        grpColorScheme.Size = new Size(518, 118);
        grpColorScheme.TabIndex = 0;
        grpColorScheme.TabStop = false;
        grpColorScheme.Text = "Erscheinungsbild";
        //
        // lblColorScheme
        //
        lblColorScheme.Location = new Point(16, 24);
        lblColorScheme.Name = "lblColorScheme";
        lblColorScheme.Size = new Size(130, 23);
        lblColorScheme.TabIndex = 0;
        lblColorScheme.Text = "&Farbschema:";
        lblColorScheme.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cboColorScheme
        //
        cboColorScheme.DropDownStyle = ComboBoxStyle.DropDownList;
        cboColorScheme.FormattingEnabled = true;
        cboColorScheme.Location = new Point(152, 24);
        cboColorScheme.Name = "cboColorScheme";
        cboColorScheme.Size = new Size(200, 23);
        cboColorScheme.TabIndex = 1;
        toolTip.SetToolTip(cboColorScheme, "Farbschema des Programms");
        cboColorScheme.SelectionChangeCommitted += cboColorScheme_SelectionChangeCommitted;
        //
        // lblColorMode
        //
        lblColorMode.Location = new Point(16, 56);
        lblColorMode.Name = "lblColorMode";
        lblColorMode.Size = new Size(130, 23);
        lblColorMode.TabIndex = 2;
        lblColorMode.Text = "&Darstellung:";
        lblColorMode.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cboColorMode
        //
        cboColorMode.DropDownStyle = ComboBoxStyle.DropDownList;
        cboColorMode.FormattingEnabled = true;
        cboColorMode.Items.AddRange(new object[] { "Hell", "Dunkel", "Wie Windows" });
        cboColorMode.Location = new Point(152, 56);
        cboColorMode.Name = "cboColorMode";
        cboColorMode.Size = new Size(200, 23);
        cboColorMode.TabIndex = 3;
        toolTip.SetToolTip(cboColorMode, "Helle oder dunkle Darstellung, oder wie in Windows eingestellt");
        cboColorMode.SelectedIndexChanged += cboColorMode_SelectedIndexChanged;
        //
        // chkDarkMessages
        //
        chkDarkMessages.AutoSize = true;
        chkDarkMessages.Location = new Point(16, 88);
        chkDarkMessages.Name = "chkDarkMessages";
        chkDarkMessages.Size = new Size(302, 19);
        chkDarkMessages.TabIndex = 4;
        chkDarkMessages.Text = "&Nachrichten in der dunklen Darstellung dunkel anzeigen";
        chkDarkMessages.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkDarkMessages, "Nachrichtentext in der dunklen Darstellung ebenfalls dunkel anzeigen");
        //
        // grpColorEdit
        //
        grpColorEdit.Controls.Add(lblColorEditFor);
        grpColorEdit.Controls.Add(cboColorEditFor);
        grpColorEdit.Controls.Add(gridColors);
        grpColorEdit.Controls.Add(btnColorChange);
        grpColorEdit.Controls.Add(btnColorReset);
        grpColorEdit.Controls.Add(btnColorResetAll);
        grpColorEdit.Controls.Add(lblColorsHint);
        grpColorEdit.Location = new Point(12, 134);
        grpColorEdit.Name = "grpColorEdit";
        grpColorEdit.Size = new Size(518, 414);
        grpColorEdit.TabIndex = 1;
        grpColorEdit.TabStop = false;
        grpColorEdit.Text = "Einzelne Farben";
        //
        // lblColorEditFor
        //
        lblColorEditFor.Location = new Point(16, 24);
        lblColorEditFor.Name = "lblColorEditFor";
        lblColorEditFor.Size = new Size(180, 23);
        lblColorEditFor.TabIndex = 0;
        lblColorEditFor.Text = "Farben &bearbeiten für:";
        lblColorEditFor.Visible = false;
        lblColorEditFor.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cboColorEditFor
        //
        cboColorEditFor.DropDownStyle = ComboBoxStyle.DropDownList;
        cboColorEditFor.FormattingEnabled = true;
        cboColorEditFor.Items.AddRange(new object[] { "Hell", "Dunkel" });
        cboColorEditFor.Location = new Point(202, 24);
        cboColorEditFor.Name = "cboColorEditFor";
        cboColorEditFor.Size = new Size(150, 23);
        cboColorEditFor.TabIndex = 1;
        cboColorEditFor.Visible = false;
        toolTip.SetToolTip(cboColorEditFor, "Ob die Farben der hellen oder der dunklen Darstellung bearbeitet werden");
        cboColorEditFor.SelectedIndexChanged += cboColorEditFor_SelectedIndexChanged;
        //
        // gridColors
        //
        gridColors.AllowUserToAddRows = false;
        gridColors.AllowUserToDeleteRows = false;
        gridColors.AllowUserToResizeRows = false;
        gridColors.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridColors.BackgroundColor = SystemColors.Window;
        gridColors.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridColors.Columns.AddRange(new DataGridViewColumn[] { colColorName, colColorSample, colColorValue, colColorChanged });
        gridColors.Location = new Point(16, 58);
        gridColors.MultiSelect = false;
        gridColors.Name = "gridColors";
        gridColors.ReadOnly = true;
        gridColors.RowHeadersVisible = false;
        gridColors.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        gridColors.Size = new Size(366, 342);
        gridColors.TabIndex = 2;
        gridColors.CellDoubleClick += gridColors_CellDoubleClick;
        gridColors.SelectionChanged += gridColors_SelectionChanged;
        //
        // colColorName
        //
        colColorName.FillWeight = 52F;
        colColorName.HeaderText = "Farbe";
        colColorName.Name = "colColorName";
        colColorName.ReadOnly = true;
        colColorName.SortMode = DataGridViewColumnSortMode.NotSortable;
        colColorName.ToolTipText = "Wofür die Farbe verwendet wird";
        //
        // colColorSample
        //
        colColorSample.FillWeight = 14F;
        colColorSample.HeaderText = "Muster";
        colColorSample.Name = "colColorSample";
        colColorSample.ReadOnly = true;
        colColorSample.SortMode = DataGridViewColumnSortMode.NotSortable;
        colColorSample.ToolTipText = "So sieht die Farbe aus";
        //
        // colColorValue
        //
        colColorValue.FillWeight = 20F;
        colColorValue.HeaderText = "Wert";
        colColorValue.Name = "colColorValue";
        colColorValue.ReadOnly = true;
        colColorValue.SortMode = DataGridViewColumnSortMode.NotSortable;
        colColorValue.ToolTipText = "Farbwert";
        //
        // colColorChanged
        //
        colColorChanged.FillWeight = 14F;
        colColorChanged.HeaderText = "Angepasst";
        colColorChanged.Name = "colColorChanged";
        colColorChanged.ReadOnly = true;
        colColorChanged.SortMode = DataGridViewColumnSortMode.NotSortable;
        colColorChanged.ToolTipText = "Ob die Farbe vom Farbschema abweicht";
        //
        // btnColorChange
        //
        btnColorChange.Location = new Point(390, 58);
        btnColorChange.Name = "btnColorChange";
        btnColorChange.Size = new Size(116, 25);
        btnColorChange.TabIndex = 3;
        btnColorChange.Text = "Ä&ndern…";
        btnColorChange.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnColorChange, "Markierte Farbe ändern");
        btnColorChange.Click += btnColorChange_Click;
        //
        // btnColorReset
        //
        btnColorReset.Location = new Point(390, 89);
        btnColorReset.Name = "btnColorReset";
        btnColorReset.Size = new Size(116, 25);
        btnColorReset.TabIndex = 4;
        btnColorReset.Text = "&Zurücksetzen";
        btnColorReset.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnColorReset, "Markierte Farbe auf das Farbschema zurücksetzen");
        btnColorReset.Click += btnColorReset_Click;
        //
        // btnColorResetAll
        //
        btnColorResetAll.Location = new Point(390, 120);
        btnColorResetAll.Name = "btnColorResetAll";
        btnColorResetAll.Size = new Size(116, 25);
        btnColorResetAll.TabIndex = 5;
        btnColorResetAll.Text = "&Alle zurücksetzen";
        btnColorResetAll.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnColorResetAll, "Alle geänderten Farben auf das Farbschema zurücksetzen");
        btnColorResetAll.Click += btnColorResetAll_Click;
        //
        // lblColorsHint
        //
        lblColorsHint.ForeColor = SystemColors.GrayText;
        lblColorsHint.Location = new Point(390, 156);
        lblColorsHint.Name = "lblColorsHint";
        lblColorsHint.Size = new Size(116, 200);
        lblColorsHint.TabIndex = 6;
        lblColorsHint.Text = "Doppelklick auf eine Zeile ändert die Farbe. Geänderte Farben gelten zusätzlich zum Farbschema, getrennt für hell und dunkel.";
        //
        // colorDialog
        //
        colorDialog.AnyColor = true;
        colorDialog.FullOpen = true;
        //
        // tabServer
        //
        tabServer.Controls.Add(grpServers);
        tabServer.Controls.Add(grpUpdates);
        tabServer.Location = new Point(4, 24);
        tabServer.Name = "tabServer";
        tabServer.Padding = new Padding(3);
        tabServer.Size = new Size(548, 614);
        tabServer.TabIndex = 4;
        tabServer.Text = "Server";
        tabServer.UseVisualStyleBackColor = true;
        //
        // grpServers
        //
        grpServers.Controls.Add(lblServersInfo);
        grpServers.Controls.Add(lblLicenseServer);
        grpServers.Controls.Add(txtLicenseServer);
        grpServers.Controls.Add(lblLicenseServerHint);
        grpServers.Controls.Add(lblBookingServer);
        grpServers.Controls.Add(txtBookingServer);
        grpServers.Controls.Add(lblBookingServerHint);
        grpServers.Location = new Point(12, 12);
        grpServers.Name = "grpServers";
        grpServers.Size = new Size(524, 206);
        grpServers.TabIndex = 0;
        grpServers.TabStop = false;
        grpServers.Text = "Server von WelnoTix.example";
        //
        // lblServersInfo
        //
        lblServersInfo.Location = new Point(16, 24);
        lblServersInfo.Name = "lblServersInfo";
        lblServersInfo.Size = new Size(492, 48);
        lblServersInfo.TabIndex = 0;
        lblServersInfo.Text = "Leer = Vorgabe des Administrators (appsettings.json, grau angezeigt). Die Adressen gelten für dieses Profil; Lizenz- und Terminserver sind getrennte Server.";
        //
        // lblLicenseServer
        //
        lblLicenseServer.Location = new Point(16, 80);
        lblLicenseServer.Name = "lblLicenseServer";
        lblLicenseServer.Size = new Size(130, 23);
        lblLicenseServer.TabIndex = 1;
        lblLicenseServer.Text = "&Lizenzserver:";
        lblLicenseServer.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtLicenseServer
        //
        txtLicenseServer.Location = new Point(152, 80);
        txtLicenseServer.MaxLength = 300;
        txtLicenseServer.Name = "txtLicenseServer";
        txtLicenseServer.Size = new Size(356, 23);
        txtLicenseServer.TabIndex = 2;
        toolTip.SetToolTip(txtLicenseServer, "Adresse des Lizenzservers – leer = Vorgabe des Administrators");
        //
        // lblLicenseServerHint
        //
        lblLicenseServerHint.ForeColor = SystemColors.GrayText;
        lblLicenseServerHint.Location = new Point(152, 106);
        lblLicenseServerHint.Name = "lblLicenseServerHint";
        lblLicenseServerHint.Size = new Size(356, 32);
        lblLicenseServerHint.TabIndex = 3;
        lblLicenseServerHint.Text = "Lizenz, Verbesserungsvorschläge, Supportanfragen, Anreden";
        //
        // lblBookingServer
        //
        lblBookingServer.Location = new Point(16, 142);
        lblBookingServer.Name = "lblBookingServer";
        lblBookingServer.Size = new Size(130, 23);
        lblBookingServer.TabIndex = 4;
        lblBookingServer.Text = "&Terminserver:";
        lblBookingServer.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtBookingServer
        //
        txtBookingServer.Location = new Point(152, 142);
        txtBookingServer.MaxLength = 300;
        txtBookingServer.Name = "txtBookingServer";
        txtBookingServer.Size = new Size(356, 23);
        txtBookingServer.TabIndex = 5;
        toolTip.SetToolTip(txtBookingServer, "Adresse des Terminservers für die Buchungsseiten – leer = Vorgabe des Administrators");
        //
        // lblBookingServerHint
        //
        lblBookingServerHint.ForeColor = SystemColors.GrayText;
        lblBookingServerHint.Location = new Point(152, 168);
        lblBookingServerHint.Name = "lblBookingServerHint";
        lblBookingServerHint.Size = new Size(356, 32);
        lblBookingServerHint.TabIndex = 6;
        lblBookingServerHint.Text = "Buchungsseiten der Terminvereinbarung (Datei → Terminvereinbarung)";
        //
        // grpUpdates
        //
        grpUpdates.Controls.Add(chkAutoUpdate);
        grpUpdates.Controls.Add(lblUpdatePolicy);
        grpUpdates.Location = new Point(12, 228);
        grpUpdates.Name = "grpUpdates";
        grpUpdates.Size = new Size(524, 90);
        grpUpdates.TabIndex = 1;
        grpUpdates.TabStop = false;
        grpUpdates.Text = "Updates";
        //
        // chkAutoUpdate
        //
        chkAutoUpdate.AutoSize = true;
        chkAutoUpdate.Location = new Point(16, 26);
        chkAutoUpdate.Name = "chkAutoUpdate";
        chkAutoUpdate.Size = new Size(310, 19);
        chkAutoUpdate.TabIndex = 0;
        chkAutoUpdate.Text = "&Automatisch nach Updates suchen (einmal am Tag)";
        chkAutoUpdate.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAutoUpdate, "Einmal am Tag am Lizenzserver nach einer neuen Version suchen");
        //
        // lblUpdatePolicy
        //
        lblUpdatePolicy.ForeColor = SystemColors.GrayText;
        lblUpdatePolicy.Location = new Point(34, 50);
        lblUpdatePolicy.Name = "lblUpdatePolicy";
        lblUpdatePolicy.Size = new Size(474, 32);
        lblUpdatePolicy.TabIndex = 1;
        lblUpdatePolicy.Text = "Gilt für alle Profile dieses Windows-Benutzers. Hilfe → Nach Updates suchen geht immer.";
        //
        // btnOk
        //
        btnOk.Location = new Point(386, 688);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 1;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
        btnOk.Click += btnOk_Click;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(480, 688);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 2;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        //
        // OptionsDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(580, 727);
        Controls.Add(tabs);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "OptionsDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Optionen";
        Load += OptionsDialog_Load;
        ((System.ComponentModel.ISupportInitialize)numMarkReadSeconds).EndInit();
        ((System.ComponentModel.ISupportInitialize)gridWorkHours).EndInit();
        ((System.ComponentModel.ISupportInitialize)gridColors).EndInit();
        tabs.ResumeLayout(false);
        tabColors.ResumeLayout(false);
        grpColorScheme.ResumeLayout(false);
        grpColorEdit.ResumeLayout(false);
        tabMail.ResumeLayout(false);
        tabMail.PerformLayout();
        tabCompose.ResumeLayout(false);
        grpAutomation.ResumeLayout(false);
        grpAutomation.PerformLayout();
        grpTyping.ResumeLayout(false);
        grpTyping.PerformLayout();
        tabCalendar.ResumeLayout(false);
        tabCalendar.PerformLayout();
        tabServer.ResumeLayout(false);
        grpServers.ResumeLayout(false);
        grpServers.PerformLayout();
        grpUpdates.ResumeLayout(false);
        grpUpdates.PerformLayout();
        grpReading.ResumeLayout(false);
        grpReading.PerformLayout();
        grpMessages.ResumeLayout(false);
        ctxUnreadBarColor.ResumeLayout(false);
        grpMessages.PerformLayout();
        grpDelete.ResumeLayout(false);
        grpDelete.PerformLayout();
        grpPrograms.ResumeLayout(false);
        grpPrograms.PerformLayout();
        grpWorkTime.ResumeLayout(false);
        grpWorkTime.PerformLayout();
        grpAppointments.ResumeLayout(false);
        grpAppointments.PerformLayout();
        grpReminders.ResumeLayout(false);
        grpReminders.PerformLayout();
        grpMeetingSuggestions.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Container for the tooltip and the context menu; it is disposed in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private TabControl tabs;
    /// <summary>
    /// Tab order at run time is E-Mail, Verfassen, Kalender, Farben, Server.
    /// </summary>
    private TabPage tabMail;
    /// <summary>
    /// Selected when the work hours are invalid or empty.
    /// </summary>
    private TabPage tabCalendar;
    private TabPage tabCompose;
    /// <summary>
    /// Selected when a server address is invalid.
    /// </summary>
    private TabPage tabServer;
    private GroupBox grpServers;
    private GroupBox grpUpdates;
    /// <summary>
    /// Enabled only under the Auto policy and outside demo mode; btnOk_Click writes the update flag
    /// only while it is enabled.
    /// </summary>
    private CheckBox chkAutoUpdate;
    private Label lblUpdatePolicy;
    private Label lblServersInfo;
    private Label lblLicenseServer;
    private TextBox txtLicenseServer;
    private Label lblLicenseServerHint;
    private Label lblBookingServer;
    private TextBox txtBookingServer;
    private Label lblBookingServerHint;
    private GroupBox grpAutomation;
    private CheckBox chkAutoSalutation;
    private Label lblAutoSalutationHint;
    private CheckBox chkAutoSignature;
    private Label lblAutoSignatureHint;
    private GroupBox grpTyping;
    private GroupBox grpSpelling;
    private CheckBox chkSpellAuto;
    private Label lblSpellExtra;
    private Button btnSpellLanguages;
    private CheckBox chkAutoEmoji;
    private Label lblAutoEmojiHint;
    private GroupBox grpReading;
    private Label lblReadingPane;
    private ComboBox cboReadingPane;
    private Label lblMarkRead;
    /// <summary>
    /// Index 0 is the delay choice, the only one that enables the seconds field.
    /// </summary>
    private ComboBox cboMarkRead;
    /// <summary>
    /// Range 1 to 300 seconds, with 3 as the designer default.
    /// </summary>
    private NumericUpDown numMarkReadSeconds;
    private Label lblSeconds;
    private CheckBox chkBlockImages;
    private Button btnImageSenders;
    private Button btnMarkReadMailboxes;
    private GroupBox grpMessages;
    private CheckBox chkConversations;
    private Label lblCategoryDisplay;
    private ComboBox cboCategoryDisplay;
    private CheckBox chkNotification;
    private CheckBox chkSound;
    private GroupBox grpDelete;
    private CheckBox chkEmptyTrash;
    private CheckBox chkConfirmDelete;
    private CheckBox chkIndexAttachments;
    private Label lblAttachmentOpen;
    private ComboBox cboAttachmentOpen;
    private Label lblUnreadMarker;
    /// <summary>
    /// Index 2, "Nur fett", disables the bar colour button.
    /// </summary>
    private ComboBox cboUnreadMarker;
    private Button btnUnreadBarColor;
    private ContextMenuStrip ctxUnreadBarColor;
    private ToolStripMenuItem mnuUnreadBarColorChoose;
    private ToolStripMenuItem mnuUnreadBarColorDefault;
    private GroupBox grpPrograms;
    /// <summary>
    /// Its state is compared with _mapiWasDefault on OK.
    /// </summary>
    private CheckBox chkMapi;
    private Label lblMapi;
    private Button btnLinkProtocols;
    private Button btnShortcuts;
    private GroupBox grpWorkTime;
    /// <summary>
    /// Users cannot add or delete rows; Load adds one row per day with the DayOfWeek in Tag.
    /// </summary>
    private DataGridView gridWorkHours;
    private DataGridViewTextBoxColumn colWorkDay;
    /// <summary>
    /// Editable cell that holds each day's hours as text, limited to 200 characters.
    /// </summary>
    private DataGridViewTextBoxColumn colWorkHours;
    private Label lblWorkHours;
    private Label lblFirstDay;
    /// <summary>
    /// Seven items, Sonntag first, matching DayOfWeek values.
    /// </summary>
    private ComboBox cboFirstDay;
    private GroupBox grpAppointments;
    private Label lblReminder;
    /// <summary>
    /// Items are parallel to ReminderValues.
    /// </summary>
    private ComboBox cboReminder;
    private Label lblDuration;
    /// <summary>
    /// Items are parallel to DurationValues.
    /// </summary>
    private ComboBox cboDuration;
    private Label lblSlot;
    /// <summary>
    /// Items are parallel to SlotValues.
    /// </summary>
    private ComboBox cboSlot;
    private GroupBox grpReminders;
    private CheckBox chkAppointmentReminders;
    private CheckBox chkTaskReminders;
    private Button btnSnoozeTimes;
    private GroupBox grpMeetingSuggestions;
    private Label lblMeetingSuggestions;
    private Button btnMeetingSuggestions;
    private TabPage tabColors;
    private GroupBox grpColorScheme;
    private Label lblColorScheme;
    /// <summary>
    /// Filled at run time from ColorThemes.Schemes.
    /// </summary>
    private ComboBox cboColorScheme;
    private Label lblColorMode;
    /// <summary>
    /// Items Hell, Dunkel and Wie Windows map to ThemeMode values by index.
    /// </summary>
    private ComboBox cboColorMode;
    private CheckBox chkDarkMessages;
    private GroupBox grpColorEdit;
    private Label lblColorEditFor;
    /// <summary>
    /// Hidden in the designer; UpdateColorEditFor shows it only when the mode follows Windows.
    /// </summary>
    private ComboBox cboColorEditFor;
    /// <summary>
    /// Read-only and single full-row selection, so SelectedColorKey always refers to one row.
    /// </summary>
    private DataGridView gridColors;
    private DataGridViewTextBoxColumn colColorName;
    /// <summary>
    /// Shows a colour through its cell style, not through text.
    /// </summary>
    private DataGridViewTextBoxColumn colColorSample;
    private DataGridViewTextBoxColumn colColorValue;
    private DataGridViewTextBoxColumn colColorChanged;
    private Button btnColorChange;
    private Button btnColorReset;
    private Button btnColorResetAll;
    private Label lblColorsHint;
    /// <summary>
    /// Shared by the unread bar colour and the colour grid; each caller sets Color before showing
    /// it.
    /// </summary>
    private ColorDialog colorDialog;
    /// <summary>
    /// AcceptButton without its own DialogResult, so Enter runs btnOk_Click and the form closes
    /// only when that handler succeeds.
    /// </summary>
    private Button btnOk;
    /// <summary>
    /// Its DialogResult Cancel closes the form without saving, and the working copies are
    /// discarded.
    /// </summary>
    private Button btnCancel;
    private ToolTip toolTip;
}
