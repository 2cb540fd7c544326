/*
 * Runs calendar commands that several views share: open, create, delete, move, copy, categorize,
 * and send meeting messages. Most commands first reload the event from the store by id, ask the
 * user through message boxes or SeriesChoiceDialog, and then pass the result to the session
 * services or open an AppointmentForm. Series are handled in two ways: a local series can get a
 * separate exception event or lose one occurrence date, while a server occurrence is edited or
 * deleted as its own event. Meeting notifications depend on the account kind: Microsoft 365
 * accounts go through CalendarEditing, and other accounts queue an iCalendar mail from a chosen
 * sending account. Move and copy pass to CalendarMoving and CalendarCopying with callbacks that
 * show the dialogs.
 */
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Besitzlose Aktionen am Kalender, die mehrere Einstiege haben (Monatskalender, Wochenansicht, Tagesleiste):
/// Öffnen, Neu, Löschen, Einladungen senden. Alle fragen den Benutzer und arbeiten auf einer frisch geladenen Kopie des Termins.
/// </summary>
internal static class CalendarActions
{
    /// <summary>
    /// Evaluated on every access, so each dialog calls L.T again instead of using a cached value.
    /// </summary>
    private static string Title => L.T("Kalender");

    /// <summary>Eine lokal verwaltete Serie: der Termin wiederholt sich und ist kein einzelnes Vorkommen.</summary>
    public static bool IsLocalSeries(CalendarEvent ev) => ev.Recurrence is { Frequency: not RecurrenceFrequency.None } && !ev.IsOccurrence;

    /// <summary>Eine Besprechung mit Teilnehmern, die der Benutzer nicht selbst organisiert.</summary>
    public static bool IsReceivedInvitation(CalendarEvent ev) => ev.MyResponse != AttendeeResponse.Organizer && ev.Attendees.Count > 0;

    /// <summary>
    /// An empty or whitespace-only subject is replaced by a placeholder, so the dialog texts never
    /// show blank quotes.
    /// </summary>
    private static string SubjectOf(CalendarEvent ev) => string.IsNullOrWhiteSpace(ev.Subject) ? L.T("(ohne Betreff)") : ev.Subject;

    /// <summary>Eine frische Kopie des Termins über JSON. Der Dialog bearbeitet Kopien und speichert sie erst bei OK.</summary>
    public static CalendarEvent Clone(CalendarEvent ev) =>
        JsonSerializer.Deserialize<CalendarEvent>(JsonSerializer.Serialize(ev)) ?? throw new InvalidOperationException(L.T("Termin konnte nicht kopiert werden."));

    /// <summary>Liest den Termin frisch aus dem Speicher. Der Monatskalender hält nur Kopien der Ansicht.</summary>
    public static Task<CalendarEvent?> ReloadAsync(MainForm host, string id) => host.Session.Store.GetAsync<CalendarEvent>(Collections.Events, id);

    /// <summary>
    /// Legt aus einer Serie einen eigenständigen Termin für ein einzelnes Vorkommen an:
    /// neue Id, ohne Wiederholung, mit Beginn und Ende des Vorkommens.
    /// </summary>
    public static CalendarEvent CreateException(CalendarEvent master, DateTime occurrenceStartUtc, DateTime occurrenceEndUtc)
    {
        // The JSON clone leaves the master untouched; every field reset below only affects the new
        // exception.
        var exception = Clone(master);
        // A new Id means saving the exception cannot overwrite the master record.
        exception.Id = StoreItem.NewId();
        // The remote identity, recurrence, exception dates and series link copied from the master
        // are cleared, so the exception is a standalone, non-recurring event.
        exception.RemoteId = null;
        exception.RemoteChangeKey = string.Empty;
        exception.Recurrence = null;
        exception.ExceptionDatesUtc = [];
        exception.IsOccurrence = false;
        exception.SeriesMasterRemoteId = string.Empty;
        exception.StartUtc = occurrenceStartUtc;
        exception.EndUtc = occurrenceEndUtc;
        // Reminder dismissal and snooze state copied from the master are cleared for the new
        // event.
        exception.ReminderDismissedUntilUtc = null;
        exception.SnoozedUntilUtc = null;
        // Anything after an existing "#RID" is cut off, and then "#RID" plus the occurrence start
        // is appended. For example, "u1#RIDold" becomes "u1#RID" followed by the new timestamp.
        // The 'Z' is a literal and no conversion happens, so the start must already be UTC. The
        // invariant culture keeps the digits culture-independent. An empty master UID stays empty.
        exception.ICalUid = master.ICalUid.Length > 0
            ? master.ICalUid.Split("#RID")[0] + "#RID" + occurrenceStartUtc.ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture)
            : string.Empty;
        return exception;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, followed by the fixed suffix.
    /// </summary>
    public static string NewUid() => Guid.NewGuid().ToString("N") + "@ixnevio";

    /// <summary>Legt eine Kopie eines Termins für den Kalender target an: neue Id, unbesetzt, aber mit kopiertem Inhalt.</summary>
    public static CalendarEvent CopyForCalendar(CalendarEvent source, FolderItem target, bool keepAttendees, bool keepUid)
    {
        // Clones the source, gives it a new Id, and moves it into the target's account and folder.
        // The remote identity, occurrence link, cancelled flag and LoadedUtc are reset, so the
        // copy starts as a new local event.
        var copy = Clone(source);
        copy.Id = StoreItem.NewId();
        copy.AccountId = target.AccountId;
        copy.FolderId = target.Id;
        copy.RemoteId = null;
        copy.RemoteChangeKey = string.Empty;
        copy.IsOccurrence = false;
        copy.SeriesMasterRemoteId = string.Empty;
        copy.IsCancelled = false;
        copy.LoadedUtc = null;
        // Without keepUid the copy gets its own iCalendar UID instead of sharing the source's.
        if (!keepUid)
            copy.ICalUid = NewUid();
        // Dropping attendees makes the user the organizer and empties the organizer fields, so the
        // copy is no longer a received invitation.
        if (!keepAttendees)
        {
            copy.Attendees = [];
            copy.MyResponse = AttendeeResponse.Organizer;
            copy.OrganizerName = string.Empty;
            copy.OrganizerAddress = string.Empty;
        }
        // A Teams provider without a meeting URL is reset to None, because the copy would carry no
        // link to join.
        if (copy.OnlineMeetingProvider == OnlineMeetingProvider.Teams && copy.OnlineMeetingUrl.Length == 0)
            copy.OnlineMeetingProvider = OnlineMeetingProvider.None;
        return copy;
    }

    /// <summary>
    /// Der Form, der hinter einem IWin32Window steckt.
    /// Null, wenn kein Form dahinter hängt, dann fällt das Öffnen auf das Hauptfenster zurück.
    /// </summary>
    private static Form? OwnerForm(IWin32Window owner) => owner as Form ?? (owner as Control)?.FindForm();

    /// <summary>Öffnet den Termin des Vorkommens zum Ändern. owner ist der Form, von dem der Aufruf kommt, der Termin erscheint über ihm.</summary>
    public static async Task OpenAsync(IWin32Window owner, MainForm host, CalendarOccurrence occurrence, bool forceSeries = false)
    {
        // Reloads by id because occurrence.Event may be a view copy; the form must edit the stored
        // state.
        var ev = await ReloadAsync(host, occurrence.Event.Id);
        if (ev == null)
        {
            MessageBox.Show(owner, L.T("Der Termin ist nicht mehr vorhanden."), Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Defaults used by a plain single event: edit the loaded event itself, with no master.
        var mode = AppointmentEditMode.Single;
        var target = ev;
        CalendarEvent? importedMaster = null;
        // For a local series, forceSeries skips the question and opens the series. Choosing the
        // occurrence builds an exception from the occurrence's own start and end and passes the
        // series as importedMaster. A null answer means the dialog was cancelled.
        if (IsLocalSeries(ev))
        {
            // Serie ändern oder nur das Vorkommen.
            var answer = forceSeries
                ? SeriesChoice.Series
                : SeriesChoiceDialog.Ask(owner, L.T("Serientermin öffnen"),
                    L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie öffnen?", SubjectOf(ev)),
                    null, null, SeriesChoice.Occurrence);
            if (answer == null) return;
            if (answer == SeriesChoice.Occurrence)
            {
                importedMaster = ev;
                target = CreateException(ev, occurrence.StartUtc, occurrence.EndUtc);
                mode = AppointmentEditMode.Occurrence;
            }
            else mode = AppointmentEditMode.Series;
        }
        else if (ev.IsOccurrence)
        {
            var answer = SeriesChoiceDialog.Ask(owner, L.T("Serientermin öffnen"),
                L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie öffnen?\n", SubjectOf(ev)) +
                L.T("(Bei der Serie lassen sich Beginn und Ende nicht ändern.)"),
                null, null, SeriesChoice.Occurrence);
            if (answer == null) return;
            mode = answer == SeriesChoice.Series ? AppointmentEditMode.Series : AppointmentEditMode.Occurrence;
        }
        // The form appears over the caller's form; if owner is not inside a Form, it falls back to
        // the main window.
        new AppointmentForm(host, target, mode, importedMaster, occurrence.StartUtc, false, ev.IsMeeting).Show(OwnerForm(owner) ?? host);
    }

    /// <summary>Legt einen neuen Termin an. start/end setzt der Aufrufer aus Klick oder Zeit-Strich der Leiste.</summary>
    public static async Task NewAsync(IWin32Window owner, MainForm host, FolderItem? folder, DateTime start, DateTime end, bool allDay, bool meeting)
    {
        // A missing or read-only folder is replaced by the default calendar of the same account,
        // or of no particular account when folder is null.
        if (folder == null || folder.ReadOnly)
            folder = await host.Session.Items.GetDefaultCalendarAsync(folder?.AccountId);
        if (folder == null)
        {
            MessageBox.Show(owner, L.T("Es ist noch kein Kalender vorhanden. Bitte zuerst einen Kalender anlegen."), Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // An empty or reversed range is repaired. An all-day event ends at the next midnight after
        // the start date. Otherwise the configured default length is used with a minimum of 5
        // minutes, so a setting of 0 gives start plus 5 minutes.
        if (end <= start)
            end = allDay ? start.Date.AddDays(1) : start.AddMinutes(Math.Max(5, host.Options.DefaultAppointmentMinutes));
        // Both times go through RecurrenceExpander.ToStored with the allDay flag, so the stored
        // values follow the same conversion the rest of the calendar uses.
        var ev = new CalendarEvent
        {
            AccountId = folder.AccountId,
            FolderId = folder.Id,
            AllDay = allDay,
            StartUtc = RecurrenceExpander.ToStored(start, allDay)
        };
        // For all-day events the end is cut to its date, so a computed next-midnight end stays
        // exactly on that day boundary.
        ev.EndUtc = RecurrenceExpander.ToStored(allDay ? end.Date : end, allDay);
        ev.ShowAs = allDay ? ShowAs.Free : ShowAs.Busy;
        // A negative default reminder setting means no reminder, so null is stored.
        ev.ReminderMinutes = host.Options.DefaultReminderMinutes < 0 ? null : host.Options.DefaultReminderMinutes;
        ev.ICalUid = NewUid();
        ev.MyResponse = AttendeeResponse.Organizer;
        new AppointmentForm(host, ev, AppointmentEditMode.Single, null, null, true, meeting).Show(OwnerForm(owner) ?? host);
    }

    /// <summary>Löscht das Vorkommen. Bei einer Serie wird gefragt, ob nur dieses Vorkommen oder die Serie gelöscht wird.</summary>
    public static async Task<bool> DeleteAsync(IWin32Window owner, MainForm host, CalendarOccurrence occurrence)
    {
        // True means the event is gone or was deleted; false means the user cancelled. An event
        // that no longer exists counts as done.
        var ev = await ReloadAsync(host, occurrence.Event.Id);
        if (ev == null) return true; // schon weg, also gibt es nichts mehr zu tun
        var subject = SubjectOf(ev);
        // Series and server occurrences are asked about first, then the meeting dialog runs. Only
        // a local series can drop a single date by passing the occurrence start. A server
        // occurrence is deleted as its own event. Choosing the whole series goes to
        // DeleteSeriesAsync.
        if (IsLocalSeries(ev) || ev.IsOccurrence)
        {
            var choice = SeriesChoiceDialog.Ask(owner, L.T("Serientermin löschen"), L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie löschen?", subject),
                L.T("Nur dieses Vorkommen löschen"), L.T("Die ganze Serie löschen"), SeriesChoice.Occurrence);
            if (choice == null) return false;
            if (!await ConfirmMeetingDeleteAsync(owner, host, ev)) return false;
            if (choice == SeriesChoice.Occurrence)
            {
                if (IsLocalSeries(ev))
                    await host.Session.Items.DeleteEventAsync(ev, occurrence.StartUtc);
                else
                    await host.Session.Items.DeleteEventAsync(ev);
            }
            else await DeleteSeriesAsync(host, ev);
            return true;
        }
        // The plain yes/no confirmation only appears for events that are neither received
        // invitations nor meetings the user organizes. Those two kinds go to the dialog in
        // ConfirmMeetingDeleteAsync, so the user is not asked twice.
        if (!IsReceivedInvitation(ev) && !(ev.IsMeeting && ev.MyResponse == AttendeeResponse.Organizer) && MessageBox.Show(
                owner, L.T("Termin „{0}“ löschen?", subject), Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
        if (!await ConfirmMeetingDeleteAsync(owner, host, ev)) return false;
        await host.Session.Items.DeleteEventAsync(ev);
        return true;
    }

    /// <summary>Löscht mehrere markierte Vorkommen. Bei lokalen Serien wird nur das markierte Vorkommen gelöscht.</summary>
    public static async Task<bool> DeleteManyAsync(IWin32Window owner, MainForm host, IReadOnlyList<CalendarOccurrence> occurrences)
    {
        // A single selection goes through DeleteAsync so the series question still appears.
        if (occurrences.Count == 1) return await DeleteAsync(owner, host, occurrences[0]);
        // One confirmation covers the whole batch. After that the result is always true, even if
        // individual items were skipped.
        if (MessageBox.Show(owner, L.T("{0} Termine löschen?", occurrences.Count), Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
        foreach (var occurrence in occurrences)
        {
            // Each item is reloaded. Missing events are skipped, and cancelling one meeting dialog
            // skips only that item. Local series lose only the marked occurrence date, so two
            // marked dates of one series are deleted one after another on fresh reloads.
            var ev = await ReloadAsync(host, occurrence.Event.Id);
            if (ev != null && await ConfirmMeetingDeleteAsync(owner, host, ev))
            {
                if (IsLocalSeries(ev)) await host.Session.Items.DeleteEventAsync(ev, occurrence.StartUtc);
                else await host.Session.Items.DeleteEventAsync(ev);
            }
        }
        return true;
    }

    /// <summary>
    /// The whole series is deleted in one call to Items.DeleteEventSeriesAsync.
    /// </summary>
    public static Task DeleteSeriesAsync(MainForm host, CalendarEvent ev) => host.Session.Items.DeleteEventSeriesAsync(ev);

    /// <summary>
    /// Fragt vor dem Löschen einer Besprechung, ob die Teilnehmer beziehungsweise der Organisator eine Absage erhalten.
    /// False bedeutet, dass der Benutzer abgebrochen hat.
    /// </summary>
    public static async Task<bool> ConfirmMeetingDeleteAsync(IWin32Window owner, MainForm host, CalendarEvent ev)
    {
        // Non-meetings need no notification, so deletion may go ahead.
        if (!ev.IsMeeting) return true;
        // A missing account counts as not server-managed.
        var account = await host.Session.Mail.GetAccountAsync(ev.AccountId);
        var serverManaged = account?.Kind == AccountKind.Microsoft365;
        // For the organizer, a Microsoft 365 account needs only OK/Cancel because the server
        // informs the attendees. Otherwise Yes mails a CANCEL, No deletes without notice, and
        // Cancel aborts.
        if (ev.MyResponse == AttendeeResponse.Organizer)
        {
            if (serverManaged)
            {
                return MessageBox.Show(owner, L.T("Besprechung „{0}“ löschen? Die Teilnehmer erhalten eine Absage.", SubjectOf(ev)),
                       Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
            }
            var answer = MessageBox.Show(owner,
                L.T("Besprechung „{0}“ löschen.\n\nAbsage an die Teilnehmer senden?", SubjectOf(ev)),
                Title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Cancel) return false;
            if (answer == DialogResult.Yes)
                await SendAsync(host, ev, "CANCEL");
            return true;
        }
        // For an attendee, the question only appears when the event is not already declined and an
        // organizer address is known; in every other case deletion goes ahead silently.
        if (ev.MyResponse != AttendeeResponse.Declined && ev.OrganizerAddress.Length > 0)
        {
            var declineAnswer = MessageBox.Show(owner,
                L.T("Besprechung „{0}“ löschen.\n\nDem Organisator eine Absage senden?", SubjectOf(ev)),
                Title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (declineAnswer == DialogResult.Cancel)
                return false;
            if (declineAnswer == DialogResult.Yes)
            {
                // Yes first records Declined on the event. A REPLY mail is sent only outside
                // Microsoft 365, where no server sends it.
                await host.Session.Items.RespondAsync(ev, AttendeeResponse.Declined);
                if (!serverManaged)
                    await SendAsync(host, ev, "REPLY");
            }
        }
        return true;
    }

    /// <summary>Verschiebt das Vorkommen per Drag and Drop auf newStart bis newEnd.</summary>
    public static Task<bool> MoveAsync(IWin32Window owner, MainForm host, CalendarOccurrence occurrence, DateTime newStart, DateTime newEnd)
        => CalendarMoving.MoveAsync(host.Session, occurrence, newStart, newEnd, new CalendarMoveQuestions
        {
            RefusedAsync = (block, calendar) =>
            {
                // Any block other than a read-only calendar gets the text about invitations that
                // only the organizer may move.
                var text = block == CalendarMoveBlock.ReadOnlyCalendar
                    ? L.T("In den Kalender „{0}“ können keine Termine eingetragen werden.", calendar)
                    : L.T("Besprechungen, zu denen Sie eingeladen wurden, kann nur der Organisator verschieben.");
                MessageBox.Show(owner, text, Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return Task.CompletedTask;
            },
            AskUpdateAsync = ev => AskUpdateAsync(owner, host, ev),
            AskWholeSeriesAsync = ev =>
            {
                var answer = SeriesChoiceDialog.Ask(owner, L.T("Serientermin verschieben"),
                    L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie ändern?", SubjectOf(ev)),
                    L.T("Nur dieses Vorkommen"), L.T("Die ganze Serie"), SeriesChoice.Occurrence);
                // Null means the user cancelled; true means the whole series, false means only
                // this occurrence.
                return Task.FromResult(answer == null ? (bool?)null : answer == SeriesChoice.Series);
            },
            AskCopiesAsync = question => Task.FromResult(AskCopies(owner, question))
        });

    /// <summary>Fragt, ob zu einem Termin mehrere Kopien entstehen sollen (Kopieren oder Verschieben in einen anderen Kalender).</summary>
    public static bool AskCopies(IWin32Window owner, string question) =>
        MessageBox.Show(owner, question, L.T("Kopien des Termins"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

    /// <summary>Kopiert oder verschiebt das Vorkommen in einen anderen Kalender der angemeldeten Konten.</summary>
    public static Task<bool> CopyToCalendarAsync(IWin32Window owner, MainForm host, CalendarOccurrence occurrence, FolderItem target, bool move)
    {
        // The title is chosen once from the move flag and shared by all three callbacks.
        var title = CalendarCopying.Title(move);
        return CalendarCopying.CopyToCalendarAsync(host.Session, occurrence, target, move, new CalendarCopyQuestions
        {
            InfoAsync = text =>
            {
                MessageBox.Show(owner, text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return Task.CompletedTask;
            },
            ConfirmAsync = (text, warning) =>
                Task.FromResult(MessageBox.Show(owner, text, title, MessageBoxButtons.OKCancel,
                    warning ? MessageBoxIcon.Warning : MessageBoxIcon.Question) == DialogResult.OK),
            AskWholeSeriesAsync = text =>
            {
                // Uses the same null, true or false mapping as the move callbacks.
                var answer = SeriesChoiceDialog.Ask(owner, title, text,
                    L.T("Nur dieses Vorkommen"), L.T("Die ganze Serie"), SeriesChoice.Occurrence);
                return Task.FromResult(answer == null ? (bool?)null : answer == SeriesChoice.Series);
            }
        });
    }

    /// <summary>Setzt oder entfernt eine Kategorie. Arbeitet auf einer frischen Kopie und speichert sie.</summary>
    public static async Task ToggleCategoryAsync(MainForm host, CalendarOccurrence occurrence, string category)
    {
        // Matching ignores case, so toggling "work" removes a stored "Work". The stored entry is
        // removed with its own casing, and a new category is added exactly as given.
        var ev = await ReloadAsync(host, occurrence.Event.Id);
        if (ev == null) return;
        var existing = ev.Categories.FirstOrDefault(c => c.Equals(category, StringComparison.OrdinalIgnoreCase));
        if (existing != null) ev.Categories.Remove(existing); else ev.Categories.Add(category);
        await host.Session.Items.SaveEventAsync(ev);
    }

    public static async Task ClearCategoriesAsync(MainForm host, CalendarOccurrence occurrence)
    {
        var ev = await ReloadAsync(host, occurrence.Event.Id);
        // Returns early without saving when the event is gone or has no categories.
        if (ev == null || ev.Categories.Count == 0) return;
        ev.Categories.Clear();
        await host.Session.Items.SaveEventAsync(ev);
    }

    public static async Task SetShowAsAsync(MainForm host, CalendarOccurrence occurrence, ShowAs showAs)
    {
        var ev = await ReloadAsync(host, occurrence.Event.Id);
        // Returns early without saving when the event is gone or the value is unchanged.
        if (ev == null || ev.ShowAs == showAs) return;
        ev.ShowAs = showAs;
        await host.Session.Items.SaveEventAsync(ev);
    }

    /// <summary>
    /// Liefert das Konto, das eine Besprechungsnachricht senden darf: das IMAP-/POP3-Konto des Kalenders,
    /// sonst ein Sendekonto mit der Adresse des Organisators, ein anderes Sendekonto oder das erste vorhandene.
    /// </summary>
    public static async Task<MailAccount?> GetSendingAccountAsync(MainForm host, CalendarEvent ev)
    {
        // A Microsoft 365 calendar returns null, because that server sends meeting mail itself.
        var account = await host.Session.Mail.GetAccountAsync(ev.AccountId);
        if (account != null && account.Kind == AccountKind.Microsoft365)
            return null;
        // The calendar's own IMAP or POP3 account is preferred.
        if (account?.Kind is AccountKind.Imap or AccountKind.Pop3)
            return account;
        // Otherwise the order is: a non-365 sending account whose address matches the organizer,
        // ignoring case; then any non-365 account; then the first account of any kind. The last
        // step can return a 365 account, which SendAsync rejects. An empty list gives null.
        var sendingAccounts = await host.Session.Accounts.GetSendingAccountsAsync();
        return sendingAccounts.FirstOrDefault(a =>
                   a.Kind != AccountKind.Microsoft365 && a.EmailAddress.Equals(ev.OrganizerAddress, StringComparison.OrdinalIgnoreCase))
               ?? sendingAccounts.FirstOrDefault(a => a.Kind != AccountKind.Microsoft365)
               ?? sendingAccounts.FirstOrDefault();
    }

    /// <summary>Termine in Microsoft-365-Konten benachrichtigen die Teilnehmer über den Server selbst.</summary>
    public static async Task<bool> IsServerManagedAsync(MainForm host, CalendarEvent ev) =>
        (await host.Session.Mail.GetAccountAsync(ev.AccountId))?.Kind == AccountKind.Microsoft365;

    /// <summary>Verschickt eine Kalendernachricht (REQUEST/CANCEL/REPLY) als iCalendar per Mail.</summary>
    public static async Task SendAsync(MainForm host, CalendarEvent ev, string method)
    {
        // Server-managed accounts only store the server-sent copy; no mail is built here.
        if (await IsServerManagedAsync(host, ev))
        {
            await CalendarEditing.SaveServerSentCopyAsync(host.Session, ev, method);
            return;
        }
        // The account is resolved before the recipient checks, so a missing account throws even
        // when nothing would be sent.
        var account = await GetSendingAccountAsync(host, ev)
            ?? throw new InvalidOperationException(L.T("Es ist kein E-Mail-Konto zum Senden der Besprechungsnachricht vorhanden."));
        if (account.Kind == AccountKind.Microsoft365)
            throw new InvalidOperationException(L.T("Für diesen Kalender ist kein IMAP-/POP3-Konto zum Senden vorhanden."));
        // A REPLY needs an organizer address, and any other method needs attendees. Without them
        // the call returns silently.
        if (method == "REPLY" && ev.OrganizerAddress.Length == 0) return;
        if (method != "REPLY" && ev.Attendees.Count == 0) return;
        var message = IcsConverter.BuildInvitation(ev, account, method);
        await host.Session.Mail.QueueSendAsync(account, message);
    }

    /// <summary>Nach einer Änderung an einer schon versendeten Besprechung: fragen, ob die Aktualisierung an die Teilnehmer geht.</summary>
    public static async Task<bool?> AskUpdateAsync(IWin32Window owner, MainForm host, CalendarEvent ev)
    {
        // True means save and send, false means save only, and null means do not save.
        var subject = SubjectOf(ev);
        // The server-managed dialog can only give true (OK) or null (Cancel), never false.
        if (await IsServerManagedAsync(host, ev))
        {
            return MessageBox.Show(owner, L.T("Die Besprechung „{0}“ wurde geändert. Microsoft 365 benachrichtigt die Teilnehmer beim Speichern automatisch.", subject)
                                          + L.T("{0}{1}Änderung speichern und Teilnehmer benachrichtigen?", Environment.NewLine, Environment.NewLine),
                Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK ? true : null;
        }
        var answer = MessageBox.Show(owner, L.T("Die Besprechung „{0}“ wurde geändert. Aktualisierung an die Teilnehmer senden?", subject)
                                            + L.T("{0}{1}Ja: speichern und Aktualisierung senden{2}Nein: nur speichern{3}Abbrechen: nicht speichern", Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine),
            Title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        return answer switch { DialogResult.Yes => true, DialogResult.No => false, _ => null };
    }

    /// <summary>Versendet die geänderte Besprechung an die verbliebenen Teilnehmer, die entfernten bekommen CANCEL.</summary>
    public static async Task SendUpdateAsync(MainForm host, CalendarEvent ev, IReadOnlyCollection<Attendee> removed)
    {
        // On Microsoft 365 a single REQUEST copy is stored; removed attendees get no separate
        // message on this path.
        if (await IsServerManagedAsync(host, ev))
            await CalendarEditing.SaveServerSentCopyAsync(host.Session, ev, "REQUEST");
        else
        {
            // A REQUEST goes out only while attendees remain.
            if (ev.Attendees.Count > 0) await SendAsync(host, ev, "REQUEST");
            if (removed.Count > 0)
            {
                // The clone's attendee list is replaced by the removed attendees, so the CANCEL
                // reaches only them. Because removed is non-empty here, the attendee check in
                // SendAsync lets it through.
                var cancelled = DialogHelper.Clone(ev);
                cancelled.Attendees = [.. removed];
                await SendAsync(host, cancelled, "CANCEL");
            }
        }
    }

    /// <summary>Nimmt eine Einladung an, lehnt sie ab oder antwortet auf einen Vorschlag und schickt dem Organisator die Antwort.</summary>
    public static async Task RespondAsync(IWin32Window owner, MainForm host, CalendarEvent ev, AttendeeResponse response)
    {
        // The response is recorded before any question, so it is kept even if the user then
        // declines to send a reply.
        await host.Session.Items.RespondAsync(ev, response);
        // No reply mail for server-managed accounts or when the organizer address is unknown.
        if (await IsServerManagedAsync(host, ev) || ev.OrganizerAddress.Length == 0) return;
        if (MessageBox.Show(owner, L.T("Antwort an den Organisator senden?"), Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            await SendAsync(host, ev, "REPLY");
    }
}
