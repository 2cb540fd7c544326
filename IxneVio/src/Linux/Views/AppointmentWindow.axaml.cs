/*
 * Turns the editor's controls into a calendar event, checks the input, saves it, and sends
 * invitations or updates; it also deletes events and answers received invitations. SaveAsync runs
 * in a fixed order: validate, parse attendees, optionally create a meeting link, ask about
 * notifying attendees, copy the fields onto _event, save, then send. Two snapshot strings taken
 * after loading or saving act as baselines. Snapshot drives IsDirty, and MeetingSnapshot decides
 * whether attendees should hear about a change. The _busy flag stops saves and deletes from
 * overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Termin bearbeiten oder neu anlegen (Outlook-nahe Oberfläche, im eigenen Fenster).</summary>
public partial class AppointmentWindow : Window
{
    /// <summary>
    /// Builds attendees from the required box first, then the optional box. Unresolved entries from
    /// both boxes are returned through invalid, and SaveAsync treats any of them as an error unless
    /// the event is a received invitation.
    /// </summary>
    private List<Attendee> ParseAttendees(out List<string> invalid)
    {
        invalid = RequiredBox.ResolveNames().Concat(OptionalBox.ResolveNames())
            .Select(a => a.ToString()).ToList();

        var list = new List<Attendee>();
        foreach (var (box, required) in new[]
            {
                (RequiredBox, true), (OptionalBox, false),
            })
        {
            // Only items whose address passes RecipientBox.IsValid are used; all other items are
            // left out of the list.
            foreach (var addr in box.Items.Where(a => RecipientBox.IsValid(a.Address)))
            {
                // Duplicates are matched without regard to case, and the first match wins, so an
                // address in both boxes stays required.
                if (list.Any(r => r.Address.Equals(addr.Address, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                // The earlier attendee is looked up in the event as currently stored. This lets an
                // empty display name fall back to the stored name and keeps the attendee's
                // recorded response.
                var previous = _event.Attendees.FirstOrDefault(
                    p => p.Address.Equals(addr.Address, StringComparison.OrdinalIgnoreCase));
                list.Add(new Attendee
                {
                    Name = addr.Name.Length > 0 ? addr.Name : previous?.Name ?? string.Empty,
                    Address = addr.Address.Trim(),
                    Required = required,
                    // Die Antwort bleibt Sache des Teilnehmers - wird nie rückwärts gesetzt.
                    Response = previous?.Response ?? AttendeeResponse.None,
                });
            }
        }
        return list;
    }

    /// <summary>
    /// Joins every saved field with the unit separator character into one string. IsDirty compares
    /// it with _snapshot, so any field added to SaveAsync must also be added here, or changes to it
    /// will go unnoticed.
    /// </summary>
    private string Snapshot() => string.Join("\u001F",
        SubjectBox.Text, LocationBox.Text, GetStart().Ticks, GetEnd().Ticks, AllDay,
        RecurrenceExpander.Describe(_recurrence), CalendarBox.SelectedIndex, ShowAsBox.SelectedIndex,
        ReminderBox.SelectedIndex, _private, _importance, string.Join(",", _categories),
        _bodyEdits, OnlineBox.SelectedIndex, OnlineUrlBox.Text, AttendeeKey(),
        string.Join(",", _extraCalendars.Select(c => c.Folder.Id)));

    /// <summary>
    /// Holds only the fields attendees care about. Reminder, privacy, categories, calendar and
    /// show-as are absent, so changing only those never triggers the update question.
    /// </summary>
    private string MeetingSnapshot() => string.Join("\u001F",
        SubjectBox.Text, LocationBox.Text, GetStart().Ticks, GetEnd().Ticks, AllDay,
        _bodyEdits, RecurrenceExpander.Describe(_recurrence),
        OnlineBox.SelectedIndex, OnlineUrlBox.Text, AttendeeKey());

    /// <summary>
    /// Lowercases addresses in box order and puts "|" between the required and optional lists.
    /// Moving an address from required to optional, or reordering entries, therefore changes the
    /// key.
    /// </summary>
    private string AttendeeKey() =>
        string.Join(";", RequiredBox.Items.Select(a => a.Address.ToLowerInvariant())) + "|"
        + string.Join(";", OptionalBox.Items.Select(a => a.Address.ToLowerInvariant()));

    /// <summary>
    /// Always false while loading, so filling the controls does not count as an edit.
    /// </summary>
    private bool IsDirty => !_loading && Snapshot() != _snapshot;

    /// <summary>
    /// Stops at the first failed check, shows one message, and sometimes focuses the control at
    /// fault.
    /// </summary>
    private async Task<bool> ValidateAsync()
    {
        if (TimesEditable && GetEnd() < GetStart())
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Das Ende liegt vor dem Beginn."));
            EndDate.Focus();
            return false;
        }
        if (_isNew && CalendarBox.SelectedItem is not CalendarChoice)
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte einen Kalender auswählen."));
            return false;
        }
        // Link checks are skipped for received invitations, fixed or server-created Teams
        // meetings, and when no online provider is selected.
        if (!IsReceived && !TeamsFixed && SelectedOnline != OnlineMeetingProvider.None && !TeamsByServer)
        {
            var name = OnlineMeetings.Name(SelectedOnline);
            var url = (OnlineUrlBox.Text ?? string.Empty).Trim();
            // An empty link is accepted with automatic creation, because SaveAsync then creates
            // one, and for remote-support providers.
            if (url.Length == 0 && !MeetAutomatic && !OnlineMeetings.IsRemoteSupport(SelectedOnline))
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T(
                    "Bitte den Link der {0}-Besprechung eintragen.\n\nÜber „Link erstellen…“ legen Sie im Browser eine neue Besprechung an und kopieren deren Link hierher.", name));
                OnlineUrlBox.Focus();
                return false;
            }
            if (url.Length > 0 && !OnlineMeetings.IsValidUrl(SelectedOnline, url))
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Der Link ist kein gültiger {0}-Besprechungslink.", name));
                OnlineUrlBox.Focus();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Has three outcomes: true saves and notifies, false only saves, null cancels. On the
    /// server-managed path, confirming gives true and anything else gives null, never false.
    /// </summary>
    private async Task<bool?> AskUpdateAsync()
    {
        var subject = CalendarEditing.SubjectOf(_event);
        if (await CalendarEditing.IsServerManagedAsync(Session, _event))
        {
            // Der Server benachrichtigt die Teilnehmer selbst.
            return await Dialogs.ConfirmAsync(this, L.T("Kalender"), L.T(
                "Die Besprechung „{0}“ wurde geändert. Microsoft 365 benachrichtigt die Teilnehmer beim Speichern automatisch.", subject),
                L.T("Speichern"), L.T("Abbrechen"))
                ? true : null;
        }
        var choice = await new DialogWindow(L.T("Kalender"), L.T(
            "Die Besprechung „{0}“ wurde geändert. Aktualisierung an die Teilnehmer senden?", subject),
            new[] { L.T("Speichern und senden"), L.T("Nur speichern"), L.T("Abbrechen") })
            .ShowDialog<int>(this);
        // Any other index gives null, which cancels, just like "Abbrechen".
        return choice switch { 0 => true, 1 => false, _ => (bool?)null };
    }

    /// <summary>
    /// Returns true only once everything is saved. With sendInvitation set, notification is forced
    /// and at least one attendee is required.
    /// </summary>
    private async Task<bool> SaveAsync(bool sendInvitation)
    {
        if (_busy || _loading)
        {
            return false;
        }
        if (!await ValidateAsync())
        {
            return false;
        }
        var attendees = ParseAttendees(out var invalid);
        // For received invitations, unresolved entries are ignored, since the attendee list is not
        // written back for them.
        if (invalid.Count > 0 && !IsReceived)
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty,
                L.T("Diese Teilnehmer sind unbekannt oder die Adressen ungültig:\n") + string.Join("\n", invalid));
            RequiredBox.FocusInput();
            return false;
        }
        if (sendInvitation && attendees.Count == 0)
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte mindestens einen Teilnehmer eintragen."));
            RequiredBox.FocusInput();
            return false;
        }

        // Set before the try, so every early return inside it still runs the finally block that
        // clears _busy and resets the cursor.
        _busy = true;
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            // Captured before saving because _isNew is cleared afterwards, and the later choice
            // between REQUEST and update depends on the old value.
            var wasNew = _isNew;
            var received = IsReceived;

            // Online-Besprechung als eigenständigen Link anlegen ("Automatisch").
            if (!received && MeetAutomatic && (OnlineUrlBox.Text ?? string.Empty).Trim().Length == 0
                && !await CreateMeetLinkAsync())
            {
                // Fails before anything is written when no link could be created.
                return false;
            }

            // Attendees from the last saved state that are missing from the new list, compared
            // without regard to case; they are passed to SendUpdateAsync.
            var removed = _savedAttendees.Where(a => attendees.All(
                n => !n.Address.Equals(a.Address, StringComparison.OrdinalIgnoreCase))).ToList();

            // Defaults to notifying on an explicit send, or for a new event with attendees. For
            // example, saving an existing meeting with only its subject changed leaves this false
            // until the question below.
            var notify = sendInvitation || (wasNew && attendees.Count > 0);
            // The question appears only when meeting fields differ from the baseline. Removing
            // every attendee still asks, because removed is then non-empty.
            if (!wasNew && !sendInvitation && !received && (attendees.Count > 0 || removed.Count > 0)
                && MeetingSnapshot() != _meetingSnapshot)
            {
                var answer = await AskUpdateAsync();
                if (answer is null)
                {
                    return false;
                }
                notify = answer.Value;
            }

            var ev = _event;
            ev.Subject = (SubjectBox.Text ?? string.Empty).Trim();
            ev.Location = (LocationBox.Text ?? string.Empty).Trim();

            if (TimesEditable)
            {
                CalendarEditing.SetTimes(ev, GetStart(), GetEnd(), AllDay);
            }
            // An unselected box (-1) becomes 0 instead of an undefined enum value.
            ev.ShowAs = (ShowAs)Math.Max(0, ShowAsBox.SelectedIndex);
            // Keeps the index inside _reminders; for example, -1 picks the first entry.
            ev.ReminderMinutes = _reminders[Math.Clamp(ReminderBox.SelectedIndex, 0, _reminders.Count - 1)];
            if (CanRecur)
            {
                CalendarEditing.SetRecurrence(ev, _recurrence);
            }
            ev.IsPrivate = _private;
            ev.Importance = _importance;
            ev.Categories = new List<string>(_categories);

            // Only new events take the chosen calendar and account; existing events keep theirs.
            if (_isNew && CalendarBox.SelectedItem is CalendarChoice choice)
            {
                ev.FolderId = choice.Folder.Id;
                ev.AccountId = choice.Folder.AccountId;
                _remote = choice.Remote;
            }

            await ApplyOnlineMeetingAsync(ev);

            // Eigene Formatierung erst beim Speichern auswerten - nicht bei jedem Tastendruck.
            if (_bodyEdits != _savedBodyEdits)
            {
                ev.BodyHtml = await BodyHtmlAsync();
            }

            if (!received)
            {
                ev.Attendees = attendees;
                ev.MyResponse = AttendeeResponse.Organizer;
                await CalendarEditing.SetOrganizerAsync(Session, ev);
            }

            // Copy handling can ask the user through the callback. The real save is passed in as a
            // delegate, using _mode, _master and _occurrenceStartUtc.
            await CalendarCopies.SaveAsync(Session, ev,
                question => Dialogs.ConfirmAsync(this, L.T("Kopien des Termins"), question),
                () => CalendarEditing.SaveAsync(Session, ev, _mode, _master, _occurrenceStartUtc));
            // Cleared right after the save, so a later failure or a second save does not create
            // the event again.
            _isNew = false;
            if (wasNew)
            {
                // Extra calendars are written only on the first save.
                await SaveExtraCalendarsAsync();
            }

            if (!received && notify)
            {
                if (wasNew)
                {
                    // A new meeting goes out as "REQUEST", while an existing one is sent as an
                    // update that includes the removed attendees.
                    await CalendarEditing.SendAsync(Session, ev, "REQUEST");
                }
                else
                {
                    await CalendarEditing.SendUpdateAsync(Session, ev, removed);
                }
            }

            // Resets the baselines, so IsDirty becomes false and the next update question compares
            // against this save.
            _savedBodyEdits = _bodyEdits;
            _savedAttendees = ev.Attendees.ToList();
            if (!received)
            {
                RenderAttendees(ev.Attendees);
            }
            UpdateMode();
            _snapshot = Snapshot();
            _meetingSnapshot = MeetingSnapshot();
            return true;
        }
        catch (Exception ex)
        {
            // If a later step throws, the earlier steps stay done and the baselines are not
            // refreshed, so the window stays dirty.
            await Dialogs.ErrorAsync(this, L.T("Termin speichern"), ex);
            return false;
        }
        finally
        {
            _busy = false;
            Cursor = Cursor.Default;
        }
    }

    /// <summary>
    /// An unsaved event just closes. Otherwise the deletion depends on the edit mode, and the
    /// window closes only after it succeeds.
    /// </summary>
    private async Task DeleteAsync()
    {
        if (_busy)
        {
            return;
        }
        if (_isNew)
        {
            CloseConfirmed();
            return;
        }
        _busy = true;
        try
        {
            var subject = CalendarEditing.SubjectOf(_event);
            if (_mode == AppointmentEditMode.Occurrence)
            {
                if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                    L.T("Dieses Vorkommen von „{0}“ löschen?", subject)))
                {
                    return;
                }
                // Removes the instance from a freshly loaded master by its start time, then
                // deletes the separate occurrence item if one exists under the event id.
                if (_master is not null && _occurrenceStartUtc.HasValue)
                {
                    var master = await Session.Items.GetEventAsync(_master.Id);
                    if (master is not null)
                    {
                        await Session.Items.DeleteEventAsync(master, _occurrenceStartUtc.Value);
                    }
                    var occurrence = await Session.Items.GetEventAsync(_event.Id);
                    if (occurrence is not null)
                    {
                        await Session.Items.DeleteEventAsync(occurrence);
                    }
                }
                else
                {
                    await Session.Items.DeleteEventAsync(_event);
                }
            }
            else if (_mode == AppointmentEditMode.Series)
            {
                if (!await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                    L.T("Die ganze Serie „{0}“ löschen?", subject)))
                {
                    return;
                }
                // Declining this second meeting-specific confirmation cancels the deletion.
                if (!await CalendarView.ConfirmMeetingDeleteAsync(this, Session, _event))
                {
                    return;
                }
                await Session.Items.DeleteEventSeriesAsync(_event);
            }
            else
            {
                // Meetings skip the generic question and rely only on the meeting confirmation
                // below.
                if (!_event.IsMeeting && !await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                    L.T("Termin „{0}“ löschen?", subject)))
                {
                    return;
                }
                if (!await CalendarView.ConfirmMeetingDeleteAsync(this, Session, _event))
                {
                    return;
                }
                await Session.Items.DeleteEventAsync(_event);
            }
            // Reached only after a successful delete; on an error, the window stays open.
            CloseConfirmed();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Termin löschen"), ex);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Has no _busy guard. The delegate lets the user choose whether the answer goes to the
    /// organizer, and the window closes once responding succeeds.
    /// </summary>
    private async Task RespondAsync(AttendeeResponse response)
    {
        try
        {
            await CalendarEditing.RespondAsync(Session, _event, response,
                () => Dialogs.ConfirmAsync(this, Title ?? string.Empty, L.T("Antwort an den Organisator senden?")));
            CloseConfirmed();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Einladung beantworten"), ex);
        }
    }

    /// <summary>
    /// Index 0 is null, so the tab panels start at index 1.
    /// </summary>
    private StackPanel[] Tabs => new StackPanel[] { null, TabAppointment, TabInsert, TabFormat, TabReview, TabHelp };
}
