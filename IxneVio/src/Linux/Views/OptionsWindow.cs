/*
 * Loads the stored application options into the window's controls, lets sub-dialogs edit
 * per-mailbox timings, trusted image senders and meeting suggestions, checks server addresses and
 * runs a save that cannot start twice. LoadAsync reads the options from the session store, fills
 * each page, builds one work-hours row per day, then calls LoadColors and only enables OK at the
 * very end. The color editor keeps light and dark override dictionaries in _colors. The
 * _colorsUpdating flag stops the change handlers from firing while code sets controls itself.
 * SetUpColors must run before LoadColors, because FillColorValues only updates rows that
 * CreateColorRow has added to _colorRows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AvColor = Avalonia.Media.Color;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class OptionsWindow
{
    /// <summary>Reads the settings from the profile database.</summary>
    async Task LoadAsync()
    {
        // OK is only enabled at the end of this method, so any early return leaves it as it was
        // and SaveAsync will refuse to run.
        if (_session == null) return;
        try { _options = await AppOptions.LoadAsync(_session.Store); }
        // Without the stored options, OK stays disabled, so the defaults never overwrite them.
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Optionen laden"), ex); return; }

        var o = _options;
        // The clamp keeps out-of-range stored values inside the three entries; for example, a
        // stored 5 shows index 2.
        ReadingPaneBox.SelectedIndex = Math.Clamp((int)o.ReadingPane, 0, 2);
        MarkReadBox.SelectedIndex = AppOptions.MarkReadChoice(o.MarkAsReadSeconds);
        MarkReadSecondsBox.Value = AppOptions.MarkReadSecondsOf(o.MarkAsReadSeconds);
        // The copy means the per-mailbox dialog only changes this field, never
        // o.MarkAsReadByMailbox, until the options are saved.
        _markReadByMailbox = new Dictionary<string, int>(o.MarkAsReadByMailbox);

        BlockImagesBox.IsChecked = o.BlockExternalImages;
        _imageSenders = [.. o.TrustedImageSenders];

        ConversationsBox.IsChecked = o.ShowConversations;
        // Only RowColor maps to index 1; every other value shows index 0.
        CategoryDisplayBox.SelectedIndex = o.CategoryDisplay == CategoryDisplay.RowColor ? 1 : 0;
        UnreadMarkerBox.SelectedIndex = Math.Clamp((int)o.UnreadMarker, 0, 2);
        _unreadBarColor = o.UnreadBarColor;
        UpdateUnreadBarColorButton();
        NotificationBox.IsChecked = o.DesktopNotification;
        SoundBox.IsChecked = o.PlaySound;

        IndexAttachmentsBox.IsChecked = o.IndexAttachments;
        // Likewise, only SingleClick selects index 1.
        AttachmentOpenBox.SelectedIndex = o.AttachmentOpen == AttachmentOpenMode.SingleClick ? 1 : 0;
        EmptyTrashBox.IsChecked = o.EmptyTrashOnExit;
        ConfirmDeleteBox.IsChecked = o.ConfirmPermanentDelete;

        AutoSalutationBox.IsChecked = o.AutoSalutation;
        AutoSignatureBox.IsChecked = o.AutoSignature;
        AutoEmojiBox.IsChecked = o.AutoEmoji;
        SpellAutoBox.IsChecked = o.SpellAutoDetect;
        FillSpellLanguages(o);

        // Each day gets a grid with the culture's day name in a 150-pixel column and a text box
        // filling the rest. Each tuple in _workHours keeps the day, the name and the box so the
        // entered text can be read back later.
        var hours = WorkHours.Of(o);
        foreach (var day in WorkHours.Days)
        {
            var name = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day);
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("150,*") };
            var label = new TextBlock
            {
                Text = name,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            };
            var box = new TextBox
            {
                Text = WorkHours.Format(hours, day),
                MaxLength = 200,
            };
            Grid.SetColumn(box, 1);
            row.Children.Add(label);
            row.Children.Add(box);
            WorkHoursPanel.Children.Add(row);
            _workHours.Add((day, name, box));
        }
        // The seven entries cover indexes 0 to 6, and any other stored value is clamped into that
        // range.
        FirstDayBox.SelectedIndex = Math.Clamp((int)o.FirstDayOfWeek, 0, 6);

        // Stored minutes need not be one of the presets, so the closest preset is shown instead.
        ReminderBox.SelectedIndex = Nearest(ReminderValues, o.DefaultReminderMinutes);
        DurationBox.SelectedIndex = Nearest(DurationValues, o.DefaultAppointmentMinutes);
        SlotBox.SelectedIndex = Nearest(SlotValues, o.CalendarSlotMinutes);
        AppointmentRemindersBox.IsChecked = o.AppointmentReminders;
        TaskRemindersBox.IsChecked = o.TaskReminders;

        // The placeholder shows the session's configured address as a hint, and the text holds
        // only the stored override, which may be empty.
        LicenseServerBox.PlaceholderText = _session.Settings.LicenseApiUrl;
        LicenseServerBox.Text = o.LicenseServerUrl;
        BookingServerBox.PlaceholderText = _session.Settings.BookingServerUrl;
        BookingServerBox.Text = o.BookingServerUrl;

        // The box can be checked yet disabled when the policy is Auto but no installer platform
        // key exists. It is checked only under Auto with automatic checks on.
        var policy = UpdateService.Policy(_session.Settings);
        AutoUpdateBox.IsEnabled = policy == UpdatePolicy.Auto
            && UpdateInstaller.PlatformKey != null;
        AutoUpdateBox.IsChecked = policy == UpdatePolicy.Auto
            && UpdateService.AutoCheckEnabled;
        UpdatePolicyText.Text = policy switch
        {
            UpdatePolicy.Manual => L.T("Vom Administrator vorgegeben: nur über Hilfe → Nach Updates suchen."),
            UpdatePolicy.Off => L.T("Vom Administrator abgeschaltet – Updates verteilt Ihre IT."),
            _ when UpdateInstaller.PlatformKey == null => L.T("Diese Installation aktualisiert sich nicht selbst (nur Pakete und die Einrichtung mit install.sh)."),
            _ => string.Empty,
        };
        UpdatePolicyText.IsVisible = UpdatePolicyText.Text.Length > 0;

        // OK is enabled after everything else is filled, so a save never reads a half-loaded page.
        LoadColors(o);
        UpdateEnabled();
        OkButton.IsEnabled = true;
    }

    /// <summary>Index of the value nearest to the stored one.</summary>
    static int Nearest(int[] values, int value)
    {
        // A candidate replaces the current best only when it is strictly closer, so ties keep the
        // earlier index. For example, with {5, 15, 30} and a value of 10 the distances are 5, 5
        // and 20, giving index 0. An empty array yields 0.
        var best = 0;
        for (var i = 1; i < values.Length; i++)
            if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value)) best = i;
        return best;
    }

    /// <summary>The seconds box is only relevant for the timed choice.</summary>
    void UpdateEnabled()
    {
        // Index 0 is the timed choice; the number box and its label are switched together.
        MarkReadSecondsBox.IsEnabled = SecondsText.IsEnabled = MarkReadBox.SelectedIndex == 0;
    }

    /// <summary>Opens the per-mailbox timing dialog.</summary>
    async Task EditMarkReadMailboxesAsync()
    {
        if (_session == null) return;
        try
        {
            // The folder tree is loaded each time the dialog opens. If loading fails, the error
            // dialog is shown and the existing map is kept.
            var tree = await MailFolderTree.LoadAsync(_session);
            var dialog = new MarkReadMailboxesWindow(tree.Mailboxes(), _markReadByMailbox);
            var result = await dialog.ShowDialog<Dictionary<string, int>?>(this);
            // A null result (the dialog was cancelled) keeps the previous map; otherwise the whole
            // map is replaced.
            if (result != null) _markReadByMailbox = result;
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Postfächer laden"), ex); }
    }

    /// <summary>Opens the list of senders whose images are shown.</summary>
    async Task EditImageSendersAsync()
    {
        var result = await new ImageSendersWindow(_imageSenders).ShowDialog<List<string>?>(this);
        // A null result keeps the current list.
        if (result != null) _imageSenders = result;
    }

    /// <summary>Opens the setup for meeting suggestions.</summary>
    async Task EditMeetingSuggestionsAsync()
    {
        if (_session == null) return;
        // A result edited earlier in this window is reopened; otherwise the dialog starts from the
        // loaded options.
        var dialog = new MeetingSuggestionWindow(_session, _meetingSuggestions ?? _options.MeetingSuggestions);
        var result = await dialog.ShowDialog<MeetingSuggestionOptions?>(this);
        if (result != null) _meetingSuggestions = result;
    }

    /// <summary>Says why the page cannot be saved and puts the cursor there.</summary>
    async Task WarnAsync(string message, Control focus)
    {
        // Focus moves only after the dialog closes, so the cursor lands in the offending control.
        await Dialogs.InfoAsync(this, Title ?? L.T("Optionen"), message);
        focus.Focus();
    }

    /// <summary>A server address as it is stored: without trailing slash and with a scheme. Null when it is no address.</summary>
    async Task<string?> ServerUrlAsync(TextBox box)
    {
        var raw = (box.Text ?? string.Empty).Trim();
        var cleaned = raw.TrimEnd('/');
        if (cleaned.Length == 0) return cleaned;
        if (!cleaned.Contains("://", StringComparison.Ordinal)) cleaned = "https://" + cleaned;
        var valid = Uri.TryCreate(cleaned, UriKind.Absolute, out var parsed)
            && parsed.Scheme is "http" or "https";
        if (valid) return cleaned;
        // The server tab is selected first so the box that receives focus is visible.
        Tabs.SelectedItem = ServerTab;
        await WarnAsync(L.T("„{0}“ ist keine gültige Serveradresse (z. B. https://appointments.welnotix.at).", raw), box);
        return null;
    }

    /// <summary>Saves the settings; a save already running is not started twice.</summary>
    async Task SaveAsync()
    {
        // _saving blocks a second click while the first save is still awaiting. A disabled OK
        // means loading has not finished.
        if (_session == null || _saving || !OkButton.IsEnabled) return;
        _saving = true;
        // The finally block clears the flag even when saving throws, so a later attempt can run.
        try { await SaveCoreAsync(_session); }
        finally { _saving = false; }
    }

    /// <summary>The check boxes of the additional spell-checking languages.</summary>
    IEnumerable<CheckBox> SpellLanguageBoxes => SpellLanguagesPanel.Children.OfType<CheckBox>();

    /// <summary>One check box per additional language; a missing dictionary is named.</summary>
    void FillSpellLanguages(AppOptions o)
    {
        SpellLanguagesPanel.Children.Clear();
        // Tag holds the language code so it can be read back from the box. Matching against the
        // stored list ignores case.
        foreach (var (code, name, installed) in SpellChecking.ExtraChoices())
        {
            var box = new CheckBox
            {
                Tag = code,
                Content = installed ? name : name + " " + L.T("(Wörterbuch nicht installiert)"),
                IsChecked = o.SpellExtraLanguages.Contains(code, StringComparer.OrdinalIgnoreCase),
            };
            SpellLanguagesPanel.Children.Add(box);
        }
    }

    /// <summary>Whether the colors of the dark variant are edited (otherwise the light one).</summary>
    bool EditDark => EditDarkBox.IsChecked == true;

    /// <summary>Fills the scheme combo, wires the color controls and builds the color list (once).</summary>
    void SetUpColors()
    {
        // The display names keep the order of Schemes, so SchemeBox.SelectedIndex indexes Schemes
        // directly, as SchemeChangedAsync relies on.
        SchemeBox.ItemsSource = ColorThemes.Schemes.Select(ColorThemes.DisplayName).ToList();
        SchemeBox.SelectionChanged += async (_, _) => await SchemeChangedAsync();
        EditDarkBox.IsCheckedChanged += (_, _) => FillColorValues();
        ThemeModeBox.SelectionChanged += (_, _) => UpdateEditVariant();
        // Reset clears the overrides of both variants, not just the one being edited.
        ResetColorsButton.Click += (_, _) =>
        {
            _colors.Light.Clear();
            _colors.Dark.Clear();
            FillColorValues();
        };

        // One row per key.
        foreach (var key in ColorKeys.All)
            ColorRowsPanel.Children.Add(CreateColorRow(key));
    }

    /// <summary>Label, color picker, hex value in text and reset - one row of the list.</summary>
    Control CreateColorRow(string key)
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
        };
        var label = new TextBlock
        {
            Text = ColorKeys.Label(key),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // Alpha is off because colors are kept as six-digit hex without transparency.
        var picker = new ColorPicker
        {
            IsAlphaEnabled = false,
            IsAlphaVisible = false,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 6, 0),
        };
        ToolTip.SetTip(picker, L.T("Farbe auswählen"));
        // Seven characters allow a leading '#' plus six hex digits.
        var hex = new TextBox
        {
            Width = 90,
            MaxLength = 7,
            Margin = new Thickness(0, 2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var reset = new Button
        {
            Content = new SymbolIcon { Symbol = Symbol.ArrowCounterclockwise, FontSize = 14 },
            Padding = new Thickness(6, 4),
            MinWidth = 0,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTip.SetTip(reset, L.T("Zurücksetzen"));

        Grid.SetColumn(picker, 1);
        Grid.SetColumn(hex, 2);
        Grid.SetColumn(reset, 3);
        row.Children.Add(label);
        row.Children.Add(picker);
        row.Children.Add(hex);
        row.Children.Add(reset);

        var line = new ColorRow(key, label, picker, hex, reset);
        _colorRows.Add(line);

        // While UpdateColorRow sets the picker, _colorsUpdating is true, so programmatic changes
        // do not loop back into SetColor. A user pick also rewrites the hex text.
        picker.ColorChanged += (_, e) =>
        {
            if (!_colorsUpdating)
                SetColor(line, ColorThemes.ToHex(e.NewColor.R, e.NewColor.G, e.NewColor.B), true);
        };
        // updateHex is false so the text being typed is not overwritten.
        hex.TextChanged += (_, _) =>
        {
            if (_colorsUpdating) return;
            var value = ColorThemes.Normalize(hex.Text);
            // Only a complete six-digit code is taken while typing; partial input is ignored.
            if (value != null && (hex.Text ?? string.Empty).Trim().TrimStart('#').Length == 6)
                SetColor(line, value, updateHex: false);
        };
        // Leaving the box shows the resolved value again, which discards any incomplete input.
        hex.LostFocus += (_, _) =>
            UpdateColorRow(line, ColorThemes.Resolve(_colors, EditDark), updateHex: true);
        // Enter takes any value Normalize accepts, without the six-digit length check applied
        // while typing. It writes the normalized text back and marks the key handled only when the
        // value is taken.
        hex.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            var value = ColorThemes.Normalize(hex.Text);
            if (value == null) return;
            SetColor(line, value, updateHex: true);
            e.Handled = true;
        };
        reset.Click += (_, _) =>
        {
            // Only the override of the variant being edited is removed.
            _colors.Overrides(EditDark).Remove(key);
            UpdateColorRow(line, ColorThemes.Resolve(_colors, EditDark), updateHex: true);
        };
        return row;
    }

    /// <summary>Fills the page from the saved colors; the variant edited first follows the current theme.</summary>
    void LoadColors(AppOptions o)
    {
        // New dictionaries are built so that edits change only _colors; SaveColors later assigns
        // _colors to the options.
        var saved = o.Colors ?? new ColorSettings();
        _colors = new ColorSettings
        {
            Scheme = ColorThemes.Scheme(saved.Scheme).Id,
            Mode = saved.Mode,
            DarkMessages = saved.DarkMessages,
            Light = new Dictionary<string, string>(saved.Light ?? new Dictionary<string, string>()),
            Dark = new Dictionary<string, string>(saved.Dark ?? new Dictionary<string, string>()),
        };

        // With the flag set, the selection and check changes below do not start SchemeChangedAsync
        // or FillColorValues. Both are then run explicitly at the end.
        _colorsUpdating = true;
        // FindIndex returns -1 for an unknown scheme, and Math.Max turns that into the first
        // scheme.
        _schemeIndex = Math.Max(0, ColorThemes.Schemes.ToList().FindIndex(s => s.Id == _colors.Scheme));
        SchemeBox.SelectedIndex = _schemeIndex;
        ThemeModeBox.SelectedIndex = Math.Clamp((int)_colors.Mode, 0, 2);
        DarkMessagesBox.IsChecked = _colors.DarkMessages;
        // The variant edited first matches whether the current theme is dark.
        var dark = AppTheme.Current.IsDark;
        EditDarkBox.IsChecked = dark;
        EditLightBox.IsChecked = !dark;
        _colorsUpdating = false;

        UpdateEditVariant();
        FillColorValues();
    }

    /// <summary>The variant choice is only shown in the custom mode; otherwise it follows the mode.</summary>
    void UpdateEditVariant()
    {
        // Math.Max maps no selection (-1) to enum value 0.
        var mode = (ThemeMode)Math.Max(0, ThemeModeBox.SelectedIndex);
        EditVariantLabel.IsVisible = EditVariantPanel.IsVisible = mode == ThemeMode.System;
        // Outside the System mode the edited variant is forced to match the mode. Changing
        // EditDarkBox refills the color list through its handler.
        if (mode != ThemeMode.System)
        {
            EditDarkBox.IsChecked = mode == ThemeMode.Dark;
            EditLightBox.IsChecked = mode != ThemeMode.Dark;
        }
    }

    /// <summary>Saves the edited colors into the options.</summary>
    void SaveColors(AppOptions o)
    {
        // Mode is clamped as on load; the overrides already live in _colors.
        _colors.Mode = (ThemeMode)Math.Clamp(ThemeModeBox.SelectedIndex, 0, 2);
        _colors.DarkMessages = DarkMessagesBox.IsChecked == true;
        o.Colors = _colors;
    }

    /// <summary>
    /// The whole scheme changes. The single overrides of the old scheme would colour the new
    /// one only in parts, so changing the scheme goes back to its plain colors - once the user
    /// says so.
    /// </summary>
    async Task SchemeChangedAsync()
    {
        var index = SchemeBox.SelectedIndex;
        if (_colorsUpdating || index < 0 || index == _schemeIndex) return;
        // The user is asked only when either variant holds at least one override.
        var overridden = _colors.Light.Count + _colors.Dark.Count > 0;
        if (overridden
            && !await Dialogs.ConfirmAsync(this, L.T(""), L.T("Beim Wechsel des Farbschemas gehen die einzeln geänderten Farben verloren. Trotzdem wechseln?")))
        {
            _colorsUpdating = true;
            SchemeBox.SelectedIndex = _schemeIndex;
            _colorsUpdating = false;
            return;
        }
        _schemeIndex = index;
        _colors.Scheme = ColorThemes.Schemes[index].Id;
        _colors.Light.Clear();
        _colors.Dark.Clear();
        FillColorValues();
    }

    /// <summary>
    /// Stores a picked color in the edited variant: equal to the base it is dropped so the
    /// own setting follows the scheme again. 
    /// </summary>
    void SetColor(ColorRow row, string hex, bool updateHex)
    {
        var overrides = _colors.Overrides(EditDark);
        // Hex values are compared case-insensitively with the scheme's base for the edited
        // variant. For example, picking the base color again removes the override, so the row
        // loses its bold label and its reset button is disabled.
        if (string.Equals(hex, ColorThemes.Base(_colors.Scheme, EditDark)[row.Key], StringComparison.OrdinalIgnoreCase))
            overrides.Remove(row.Key);
        else
            overrides[row.Key] = hex;
        UpdateColorRow(row, ColorThemes.Resolve(_colors, EditDark), updateHex);
    }

    /// <summary>Puts the values of the shown variant into the list.</summary>
    void FillColorValues()
    {
        // Calls made while controls are being set are skipped; LoadColors calls this again
        // afterwards.
        if (_colorsUpdating) return;
        var palette = ColorThemes.Resolve(_colors, EditDark);
        foreach (var row in _colorRows)
            UpdateColorRow(row, palette, updateHex: true);
    }

    /// <summary>One row shows the value, bold the individually changed entries.</summary>
    void UpdateColorRow(ColorRow row, ColorPalette palette, bool updateHex)
    {
        var hex = palette[row.Key];
        // The flag suppresses the picker and hex handlers during these writes. The finally block
        // clears it even if parsing throws.
        _colorsUpdating = true;
        try
        {
            row.Picker.Color = AvColor.Parse(hex);
            if (updateHex) row.Hex.Text = hex;
        }
        finally
        {
            _colorsUpdating = false;
        }
        // The label is bold and reset is enabled exactly when the edited variant holds an override
        // for this key.
        var changed = _colors.Overrides(EditDark).ContainsKey(row.Key);
        row.Label.FontWeight = changed ? FontWeight.SemiBold : FontWeight.Normal;
        row.Reset.IsEnabled = changed;
    }
}
