/*
 * The constructor loads the default user's settings, copies each value into the dialog's controls
 * and wires buttons that open sub-dialogs or act at once; Apply reads the controls back into the
 * same settings object, saves the edited lists, applies theme and language, saves again and closes
 * with true. Cancel closes with false and writes nothing from the controls. Colour edits made
 * through the swatches, the unread bar button and the reset button go into the settings when
 * chosen, not in Apply. Combo box positions and stored values are converted in both directions, so
 * item order and the mappings must stay matched.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Shell;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Linux options window.</summary>
public partial class OptionsWindow : Window
{
    /// <summary>
    /// Each array maps a combo box position to minutes, so its order must match the items of
    /// ReminderBox, DurationBox and SlotBox: the constructor finds the position with Array.IndexOf
    /// and Apply indexes back directly, e.g. a stored reminder of 30 selects index 4 and index 4
    /// saves 30.
    /// </summary>
    private static readonly int[] ReminderValues = [0, 5, 10, 15, 30, 60, 120, 1440];
    private static readonly int[] DurationValues = [15, 30, 45, 60, 90, 120];
    private static readonly int[] SlotValues = [15, 30, 60];

    public OptionsWindow()
    {
        InitializeComponent();

        // Apply closes the window itself with true once everything is written.
        OkButton.Click += (_, _) => Apply();
        CancelButton.Click += (_, _) => Close(false);

        // The range is set before Value is assigned below, and the clamp there uses the same 1 to
        // 120 bounds.
        MarkReadSecondsBox.Minimum = 1;
        MarkReadSecondsBox.Maximum = 120;

        var settings = Users.DefaultUser.Settings;
        // Loading before any control is filled makes the dialog show the stored values.
        settings.Load();

        // Mail: message panel layout, notifications and list appearance
        ReadingPaneBox.SelectedIndex = settings.UseSplitView ? 1 : 0;
        MarkReadBox.SelectedIndex = settings.MarkReadEnabled ? 1 : 0;
        // A stored value outside the range is shown clamped and saved that way on OK, e.g. 0
        // appears as 1 and 300 as 120.
        MarkReadSecondsBox.Value = Math.Clamp(settings.MarkReadSeconds, 1, 120);
        MarkReadMailboxesButton.Click += async (_, _) =>
        {
            await new MarkReadMailboxesWindow().ShowDialog<bool?>(this);
        };
        BlockImagesBox.IsChecked = settings.BlockRemoteContent;
        var isAdmin = Users.DefaultUser.User.Administrator;
        // Only administrators get the image senders button; all other controls are shown to every
        // user.
        ImageSendersButton.IsVisible = isAdmin;
        ImageSendersButton.Click += async (_, _) =>
        {
            await new ImageSendersWindow().ShowDialog<bool?>(this);
        };
        ConversationsBox.IsChecked = settings.DisplayConversations;
        NotificationBox.IsChecked = settings.EnableNotifications;
        SoundBox.IsChecked = settings.EnableMailSound;
        IndexAttachmentsBox.IsChecked = settings.IndexPdfAttachments;
        // Any display other than Squares selects index 0, which Apply turns back into Text.
        CategoryDisplayBox.SelectedIndex = settings.CategoryDisplay == CategoryDisplay.Squares ? 1 : 0;
        AttachmentOpenBox.SelectedIndex = settings.AttachmentOpenSingle ? 1 : 0;
        // The enum value is used as the index directly, while Apply maps the index back with an
        // explicit switch in which 0 or any unknown index gives Bold.
        UnreadMarkerBox.SelectedIndex = (int)settings.UnreadMarker;
        UnreadBarColorButton.Click += async (_, _) =>
        {
            // The colour is read from the settings on each click, so a second edit starts from the
            // last choice; with no stored colour the editor starts from DefaultUnreadBar, and a
            // cancelled editor returns null and changes nothing.
            var current = Users.DefaultUser.Settings.UnreadBarColor;
            var color = await SettingsColorEditor.ShowAsync(this, Txt.Get("OPT_UNREAD_MARKER"),
                current ?? SettingsColorEditor.DefaultUnreadBar);
            if (color == null)
            {
                return;
            }

            Users.DefaultUser.Settings.UnreadBarColor = color;
            UnreadBarColorButton.Background = new Avalonia.Media.SolidColorBrush(color.Value);
        };

        // Delete behaviour
        EmptyTrashBox.IsChecked = settings.EmptyTrashOnExit;
        ConfirmDeleteBox.IsChecked = settings.ConfirmDelete;

        LinkProtocolsButton.Click += async (_, _) =>
        {
            // The handler is registered only on an explicit true; a false or null result does
            // nothing.
            var result = await SettingsDialog.Confirm(this, Txt.Get("OPT_PROTOCOLS_LINUX_CONFIRM"),
                icon: Symbol.Link, title: Txt.Get("OPT_PROTOCOLS_BUTTON"));
            if (result == true)
            {
                DesktopShortcuts.RegisterProtocolHandler();
            }
        };
        ShortcutsButton.Click += (_, _) => DesktopShortcuts.CreateDesktopLauncher();

        // Compose: automatic text and spell check
        AutoSalutationBox.IsChecked = settings.AutoSalutation;
        AutoSignatureBox.IsChecked = settings.AutoSignature;
        AutoEmojiBox.IsChecked = settings.AutoReplaceEmoji;
        SpellAutoBox.IsChecked = settings.AutoSpellCheck;
        ShowSpellLanguages();

        // Calendar: week start, appointment defaults
        FirstDayBox.SelectedIndex = settings.CalendarFirstDay == 0 ? 0 : 1;

        // Values missing from an array fall back to a fixed index: reminder 3 (15 minutes),
        // duration 2 (45), slot 1 (30); a stored reminder of 20 gives -1 here and is saved as 15
        // on OK.
        int reminderIndex = Array.IndexOf(ReminderValues, settings.AppointmentReminderMinutes);
        ReminderBox.SelectedIndex = reminderIndex < 0 ? 3 : reminderIndex;

        int durationIndex = Array.IndexOf(DurationValues, settings.AppointmentDefaultMinutes);
        DurationBox.SelectedIndex = durationIndex < 0 ? 2 : durationIndex;

        int slotIndex = Array.IndexOf(SlotValues, settings.CalendarSlotMinutes);
        SlotBox.SelectedIndex = slotIndex < 0 ? 1 : slotIndex;
        AppointmentRemindersBox.IsChecked = settings.AppointmentRemindersEnabled;
        TaskRemindersBox.IsChecked = settings.TaskRemindersEnabled;
        SnoozeTimesButton.Click += async (_, _) =>
        {
            await new SnoozeTimesWindow().ShowDialog<bool?>(this);
        };

        // Automatic meeting suggestions
        RefreshMeetingSuggestions();
        MeetingSuggestionsButton.Click += async (_, _) =>
        {
            // The summary text is refreshed only when the sub-dialog reports true.
            if (await new MeetingProposalsWindow().ShowDialog<bool?>(this) == true)
            {
                RefreshMeetingSuggestions();
            }
        };

        // Servers: license and booking server
        LicenseServerBox.Text = settings.LicenseServerUrl;
        // The booking field shows the address derived from the license server address; Apply
        // derives it again from the old license address to detect a change.
        BookingServerBox.Text = Product.BookingServerUrl(settings.LicenseServerUrl);

        // Updates
        AutoUpdateBox.IsChecked = settings.AutomaticUpdates;
        UpdatePolicyText.Text = AppUpdate.UpdatePolicyText();

        // Colors: the colour scheme and the appearance
        SchemeBox.SelectedIndex = (int)settings.Scheme;

        // Positions are Dark, Automatic and Light, with any other mode shown as Automatic; Apply
        // uses the inverse switch.
        ThemeModeBox.SelectedIndex = settings.ThemeMode switch
        {
            ThemeMode.Dark => 0,
            ThemeMode.Light => 2,
            _ => 1,
        };
        // The two boxes are set as complements, and Apply reads only EditDarkBox.
        EditLightBox.IsChecked = settings.EditAppearance != ThemeMode.Dark;
        EditDarkBox.IsChecked = settings.EditAppearance == ThemeMode.Dark;
        DarkMessagesBox.IsChecked = settings.DarkMessagePane;
        RefreshColorRows();

        ResetColorsButton.Click += async (_, _) =>
        {
            var result = await SettingsDialog.Confirm(this, Txt.Get("OPTIONS_RESET_COLORS_CONFIRM"));
            if (result != true)
            {
                return;
            }

            // Both panels' custom colours are dropped as soon as the user confirms, and the rows
            // are rebuilt to show the result.
            Users.DefaultUser.Settings.SchemeColors.Remove(SchemePanel.Light);
            Users.DefaultUser.Settings.SchemeColors.Remove(SchemePanel.Dark);
            RefreshColorRows();
        };
    }

    /// <summary>
    /// One checkbox is built per installed language, and Apply reads them back by their Content
    /// string; a stored language that is not installed gets no checkbox and is dropped when Apply
    /// replaces the list.
    /// </summary>
    private void ShowSpellLanguages()
    {
        var settings = Users.DefaultUser.Settings;
        SpellLanguagesPanel.Children.Clear();
        foreach (var language in NHunspellBridge.InstalledLanguages())
        {
            var box = new CheckBox
            {
                Content = language,
                IsChecked = settings.SpellLanguages.Contains(language),
                Margin = new Avalonia.Thickness(0, 2, 16, 2),
            };
            SpellLanguagesPanel.Children.Add(box);
        }
    }

    /// <summary>One row per list with a swatch for its current colour.</summary>
    private void RefreshColorRows()
    {
        // Clearing first keeps the rows from doubling when this runs again after a reset.
        ColorRowsPanel.Children.Clear();
        foreach (var list in Users.DefaultUser.DefaultAccount.PatternLists)
        {
            // For this list type the first pattern colour is overwritten with AlertLevel before
            // the swatch takes its colour.
            if (list is PatternListInformation dateList)
            {
                list.PatternColors[0] = dateList.AlertLevel;
            }

            var swatch = new Button
            {
                Content = "  ",
                Margin = new Avalonia.Thickness(0, 3),
                Background = new Avalonia.Media.SolidColorBrush(list.PatternColors[0]),
                Tag = list,
            };
            // The handler captures this iteration's list and swatch; a chosen colour goes into
            // PatternColors[0] and the default account's lists are assigned to the settings at
            // once, while null leaves all unchanged.
            swatch.Click += async (_, _) =>
            {
                var color = await SettingsColorEditor.ShowAsync(this, list.Name, list.PatternColors[0]);
                if (color == null)
                {
                    return;
                }

                list.PatternColors[0] = color.Value;
                Users.DefaultUser.Settings.ColorPatternLists = Users.DefaultUser.DefaultAccount.PatternLists;
                swatch.Background = new Avalonia.Media.SolidColorBrush(color.Value);
            };

            var panel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 12 };
            panel.Children.Add(new TextBlock
            {
                Text = list.Name,
                Width = 200,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            });
            panel.Children.Add(swatch);
            ColorRowsPanel.Children.Add(panel);
        }
    }

    /// <summary>Saves the category list, the senders that load images and the pattern lists.</summary>
    private void SaveEditedLists()
    {
        var settings = Users.DefaultUser.Settings;
        // Categories are rebuilt from CategoryList, with a null name stored as an empty string.
        settings.Categories.Clear();
        foreach (var category in CategoryList.Load())
        {
            settings.Categories.Add(category.Name ?? "");
        }
        settings.Save();

        // Image senders and each account's pattern lists are loaded and written back with their
        // own Save calls, separate from the settings.
        TrustList.Save(TrustList.LoadImageSenders());

        foreach (var account in Users.DefaultUser.Accounts)
        {
            AlertType.Save(account, AlertType.LoadPatternLists(account));
        }
        Users.DefaultUser.Settings.ColorPatternLists = Users.DefaultUser.DefaultAccount.PatternLists;
    }

    /// <summary>Shows whether automatic meeting suggestions are switched on.</summary>
    private void RefreshMeetingSuggestions()
    {
        var settings = MeetingSuggestionSettings.Load(Users.DefaultUser.DefaultAccount);
        MeetingSuggestionsText.Text = Txt.Get(settings.Enabled ? "OPT_MEETING_ON" : "OPT_MEETING_OFF");
    }

    private void Apply()
    {
        var settings = Users.DefaultUser.Settings;

        settings.UseSplitView = ReadingPaneBox.SelectedIndex == 1;
        settings.MarkReadEnabled = MarkReadBox.SelectedIndex == 1;
        // An empty number box falls back to 10 seconds.
        settings.MarkReadSeconds = (int)(MarkReadSecondsBox.Value ?? 10);
        settings.BlockRemoteContent = BlockImagesBox.IsChecked == true;
        settings.DisplayConversations = ConversationsBox.IsChecked == true;
        settings.EnableNotifications = NotificationBox.IsChecked == true;
        settings.EnableMailSound = SoundBox.IsChecked == true;
        settings.IndexPdfAttachments = IndexAttachmentsBox.IsChecked == true;
        settings.CategoryDisplay = CategoryDisplayBox.SelectedIndex == 1
            ? CategoryDisplay.Squares : CategoryDisplay.Text;
        settings.AttachmentOpenSingle = AttachmentOpenBox.SelectedIndex == 1;
        settings.UnreadMarker = UnreadMarkerBox.SelectedIndex switch
        {
            1 => UnreadMarkerStyle.Bar, 2 => UnreadMarkerStyle.Squares,
            3 => UnreadMarkerStyle.Shade, 4 => UnreadMarkerStyle.Background,
            _ => UnreadMarkerStyle.Bold,
        };
        settings.EmptyTrashOnExit = EmptyTrashBox.IsChecked == true;
        settings.ConfirmDelete = ConfirmDeleteBox.IsChecked == true;

        settings.AutoSalutation = AutoSalutationBox.IsChecked == true;
        settings.AutoSignature = AutoSignatureBox.IsChecked == true;
        settings.AutoReplaceEmoji = AutoEmojiBox.IsChecked == true;
        settings.AutoSpellCheck = SpellAutoBox.IsChecked == true;
        // A fresh list replaces the old one, so unchecked languages disappear and order follows
        // the panel.
        settings.SpellLanguages = new List<string>();
        foreach (var child in SpellLanguagesPanel.Children)
        {
            if (child is CheckBox box && box.IsChecked == true && box.Content is string name)
            {
                settings.SpellLanguages.Add(name);
            }
        }

        settings.CalendarFirstDay = FirstDayBox.SelectedIndex;
        // Direct indexing relies on the constructor having selected a valid position in each box.
        settings.AppointmentReminderMinutes = ReminderValues[ReminderBox.SelectedIndex];
        settings.AppointmentDefaultMinutes = DurationValues[DurationBox.SelectedIndex];
        settings.CalendarSlotMinutes = SlotValues[SlotBox.SelectedIndex];
        settings.AppointmentRemindersEnabled = AppointmentRemindersBox.IsChecked == true;
        settings.TaskRemindersEnabled = TaskRemindersBox.IsChecked == true;

        var newLicenseUrl = LicenseServerBox.Text?.Trim() ?? "";
        var newBookingUrl = BookingServerBox.Text?.Trim() ?? "";
        // This must run before the license address is overwritten: the booking field is compared
        // with the address derived from the old license address, so editing only the booking field
        // also counts as a change.
        bool serversChanged = settings.LicenseServerUrl != newLicenseUrl
            || newBookingUrl != Product.BookingServerUrl(settings.LicenseServerUrl);
        settings.LicenseServerUrl = newLicenseUrl;
        // The booking address goes to Product.BookingServer, not into the settings object.
        Product.BookingServer = newBookingUrl;
        settings.AutomaticUpdates = AutoUpdateBox.IsChecked == true;

        settings.ThemeMode = ThemeModeBox.SelectedIndex switch
        {
            0 => ThemeMode.Dark,
            2 => ThemeMode.Light,
            _ => ThemeMode.Automatic,
        };

        settings.Scheme = (ColorScheme)SchemeBox.SelectedIndex;

        settings.EditAppearance = EditDarkBox.IsChecked == true ? ThemeMode.Dark : ThemeMode.Light;
        settings.DarkMessagePane = DarkMessagesBox.IsChecked == true;
        // The edited lists are saved before theme and language are applied and the settings are
        // saved a second time.
        SaveEditedLists();
        ThemeManager.MinimumContrast = 4.5f;
        // Automatic resolves to the user's own ThemeMode value before the theme is applied.
        ThemeManager.Apply(settings.ThemeMode == ThemeMode.Automatic
            ? Users.DefaultUser.ThemeMode : settings.ThemeMode);
        LanguageHelper.ChangeLanguage();
        settings.Save();

        // Rebuild the editor's tables after a language switch
        MarkdownEditing.Reload();
        Shell.EditingCorner.Chat.Markdown.Reload();

        // All windows are restyled after the editors have been reloaded.
        ThemeManager.ApplyAll();
        if (serversChanged)
        {
            // Customer information is adopted again only when either server address changed.
            Users.DefaultUser.AdoptCustomerInformation();
        }

        // Closing with true comes last, after every setting has been written and saved.
        Close(true);
    }
}
