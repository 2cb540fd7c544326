/*
 * Validates the Options window's inputs, copies them into the shared `_options` object and saves
 * that object to the profile store. Work hours are parsed first: an invalid entry or an empty week
 * switches to the calendar tab, shows a warning and returns before any option is touched. Next
 * each control's value is written, then both server URLs are checked, and colours are applied. The
 * save runs with OK disabled; success closes the window with `true`, while failure shows an error
 * and re-enables OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using Avalonia.Markup.Xaml;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Optionen — alle Einstellungen auf einen Blick, ein Reiter je Thema.</summary>
public partial class OptionsWindow : Window
{
    /// <summary>Eine Farbreihe: Name, Auswahlfarbe, Hex-Feld, Zurücksetzen.</summary>
    private sealed record ColorRow(string Key, TextBlock Label,
        ColorPicker Picker, TextBox Hex, Button Reset);

    /// <summary>Speichern: die Eingaben prüfen, in die Optionen übernehmen und im Profil speichern.</summary>
    private async System.Threading.Tasks.Task SaveCoreAsync(ProfileSession session)
    {
        // `WorkHours.TryParse` receives this list for every row, so it collects the parsed hours
        // of all days, and the first row that fails stops the loop.
        List<WelnoTix.Booking.WeeklyHours> week = new();
        foreach (var row in _workHours)
            if (!WorkHours.TryParse(row.day, row.box.Text, week, out string bad))
            {
                Tabs.SelectedItem = CalendarTab;
                await WarnAsync(L.T("{0}: „{1}“ ist keine gültige Zeit (z. B. 08:00-12:00).",
                    row.label, bad), row.box);
                return;
            }
        // All rows parsed, but the list is empty, so no working day was chosen.
        if (week.Count == 0)
        {
            Tabs.SelectedItem = CalendarTab;
            await WarnAsync(L.T("Bitte mindestens einen Arbeitstag auswählen."), _workHours[0].box);
            return;
        }
        var o = _options;
        // `Math.Max(0, …)` turns the "nothing selected" index -1 into the first entry, so the enum
        // cast and the array lookups below never see a negative value.
        o.ReadingPane = (ReadingPanePosition)Math.Max(0, ReadingPaneBox.SelectedIndex);
        // If the seconds box is empty, 3 seconds is passed.
        o.MarkAsReadSeconds = AppOptions.MarkReadValue(MarkReadBox.SelectedIndex,
            (int)(MarkReadSecondsBox.Value ?? 3));
        o.MarkAsReadByMailbox = _markReadByMailbox;
        o.BlockExternalImages = BlockImagesBox.IsChecked == true;
        o.TrustedImageSenders = _imageSenders;
        o.ShowConversations = ConversationsBox.IsChecked == true;
        o.CategoryDisplay = CategoryDisplayBox.SelectedIndex == 1
            ? CategoryDisplay.RowColor : CategoryDisplay.Dots;
        o.UnreadMarker = (UnreadMarker)Math.Max(0, UnreadMarkerBox.SelectedIndex);
        o.UnreadBarColor = _unreadBarColor;
        o.DesktopNotification = NotificationBox.IsChecked == true;
        o.PlaySound = SoundBox.IsChecked == true;
        o.IndexAttachments = IndexAttachmentsBox.IsChecked == true;
        o.AttachmentOpen = AttachmentOpenBox.SelectedIndex == 1
            ? AttachmentOpenMode.SingleClick : AttachmentOpenMode.DoubleClick;
        o.EmptyTrashOnExit = EmptyTrashBox.IsChecked == true;
        o.ConfirmPermanentDelete = ConfirmDeleteBox.IsChecked == true;
        o.AutoSalutation = AutoSalutationBox.IsChecked == true;
        o.AutoSignature = AutoSignatureBox.IsChecked == true;
        o.AutoEmoji = AutoEmojiBox.IsChecked == true;
        o.SpellAutoDetect = SpellAutoBox.IsChecked == true;
        // Each checked language box carries its language code in `Tag`, and only checked boxes are
        // kept.
        o.SpellExtraLanguages = SpellLanguageBoxes
            .Where(b => b.IsChecked == true).Select(b => (string)b.Tag!).ToList();
        WorkHours.Set(o, week);
        o.FirstDayOfWeek = (System.DayOfWeek)Math.Max(0, FirstDayBox.SelectedIndex);
        o.DefaultReminderMinutes = ReminderValues[Math.Max(0, ReminderBox.SelectedIndex)];
        o.DefaultAppointmentMinutes = DurationValues[Math.Max(0, DurationBox.SelectedIndex)];
        o.CalendarSlotMinutes = SlotValues[Math.Max(0, SlotBox.SelectedIndex)];
        o.AppointmentReminders = AppointmentRemindersBox.IsChecked == true;
        o.TaskReminders = TaskRemindersBox.IsChecked == true;
        // These settings are written only when their field is non-null; otherwise the value
        // already in the options stays.
        if (_meetingSuggestions != null) o.MeetingSuggestions = _meetingSuggestions;
        if (_snoozeMinutes != null)
            SnoozeTimes.Set(o, _snoozeMinutes);
        if (_shortcuts != null) o.Shortcuts = _shortcuts.ToOverrides();
        // This static call takes effect at once, even if the URL check below later ends the save
        // early.
        if (_linkProtocols != null) ExternalLinks.SetTrustedSchemes(_linkProtocols);
        string? license = await ServerUrlAsync(LicenseServerBox);
        // The booking URL is only asked for when the license URL was accepted, so at most one
        // problem is reported per attempt.
        string? booking = license == null ? null
            : await ServerUrlAsync(BookingServerBox);
        // A null URL stops the save here, and the window stays open.
        if (license == null || booking == null) return;
        o.LicenseServerUrl = license;
        o.BookingServerUrl = booking;
        // The auto-update setting is only written while its box is enabled.
        if (AutoUpdateBox.IsEnabled)
            UpdateService.AutoCheckEnabled = AutoUpdateBox.IsChecked == true;
        SaveColors(o);
        // OK stays disabled while the store save runs, so a second click can't start another save.
        OkButton.IsEnabled = false;
        try
        {
            await o.SaveAsync(session.Store);
            Close(true);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Optionen speichern"), ex);
            OkButton.IsEnabled = true;
        }
    }

}
