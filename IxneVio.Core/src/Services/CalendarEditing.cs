/*
 * Static helpers create, copy, reschedule and save calendar events, and send meeting messages for
 * them. Copies come from Clone's JSON round-trip, and CreateException and CopyForCalendar then
 * strip the copy of its server identity. Sending depends on the account kind. For a Microsoft 365
 * account no mail is queued; a REQUEST only gets a copy stored under Sent plus an enqueued Append.
 * Other accounts build an iCalendar message with IcsConverter and queue it through the mail
 * service. SaveAsync adds an occurrence's start to the master's exception dates before it saves
 * the detached exception.
 */
using System.Text.Json;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;
namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Anlegen, Bearbeiten, Antworten und Einladungsversand von Terminen.</summary>
public static class CalendarEditing
{
    /// <summary>
    /// True only for a series master with a real frequency; expanded occurrences carry IsOccurrence
    /// and are excluded, and a null Recurrence or Frequency None also gives false.
    /// </summary>
    public static bool IsLocalSeries(CalendarEvent ev) => ev.Recurrence is { Frequency: not RecurrenceFrequency.None } && !ev.IsOccurrence;
    /// <summary>
    /// Any event that has attendees and where the local user is not the organizer counts as a
    /// received invitation.
    /// </summary>
    public static bool IsReceivedInvitation(CalendarEvent ev) => ev.MyResponse != AttendeeResponse.Organizer && ev.Attendees.Count > 0;

    public static string SubjectOf(CalendarEvent ev) =>
        string.IsNullOrWhiteSpace(ev.Subject) ? L.T("(ohne Betreff)") : ev.Subject;

    /// <summary>
    /// The GUID's 32 hex digits without hyphens, plus a fixed suffix.
    /// </summary>
    public static string NewUid() => Guid.NewGuid().ToString("N") + "@ixnevio";

    /// <summary>Tiefe Kopie — für unabhängige Terminreihen (Serienausnahme).</summary>
    public static CalendarEvent Clone(CalendarEvent ev) =>
        JsonSerializer.Deserialize<CalendarEvent>(JsonSerializer.Serialize(ev)) ?? throw new InvalidOperationException(L.T("Termin konnte nicht kopiert werden."));

    /// <summary>
    /// Builds a standalone single event for one occurrence of a series; SaveAsync pairs it with an
    /// exception date on the master, so the series skips that slot.
    /// </summary>
    public static CalendarEvent CreateException(CalendarEvent master, DateTime occurrenceStartUtc, DateTime occurrenceEndUtc)
    {
        var ev = Clone(master);
        // A new local id keeps the copy from overwriting the master when it is saved.
        ev.Id = StoreItem.NewId();
        // Server id, change key, recurrence and series link are cleared so the copy is stored as a
        // new, non-recurring record.
        ev.RemoteId = null;
        ev.RemoteChangeKey = string.Empty;
        ev.Recurrence = null;
        ev.ExceptionDatesUtc = [];
        ev.IsOccurrence = false;
        ev.SeriesMasterRemoteId = string.Empty;
        ev.StartUtc = occurrenceStartUtc;
        ev.EndUtc = occurrenceEndUtc;
        // Reminder state is reset, so the exception's reminder can fire on its own.
        ev.ReminderDismissedUntilUtc = null;
        ev.SnoozedUntilUtc = null;
        // Split keeps the text before any existing "#RID", so a UID taken from an earlier
        // exception is not suffixed twice; the occurrence start is appended as yyyyMMddTHHmmss
        // with a literal Z, in the invariant culture.
        ev.ICalUid = master.ICalUid.Length > 0
            ? master.ICalUid.Split("#RID")[0] + "#RID" + occurrenceStartUtc.ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture)
            : string.Empty;
        return ev;
    }

    /// <summary>Kopie eines Termins für einen anderen Kalender (kopieren): neuer Datensatz ohne Server-Bezug.</summary>
    public static CalendarEvent CopyForCalendar(CalendarEvent source, FolderItem target, bool keepAttendees, bool keepUid)
    {
        // Cloning leaves the source untouched; the fields below detach the copy from the source's
        // server record and series.
        var ev = Clone(source);
        ev.Id = StoreItem.NewId();
        ev.AccountId = target.AccountId;
        ev.FolderId = target.Id;
        ev.RemoteId = null;
        ev.RemoteChangeKey = string.Empty;
        ev.IsOccurrence = false;
        ev.SeriesMasterRemoteId = string.Empty;
        ev.IsCancelled = false;
        ev.LoadedUtc = null;
        // Without keepUid the copy gets a fresh UID, so it is a separate meeting rather than a
        // second record of the same one.
        if (!keepUid)
            ev.ICalUid = NewUid();
        // Dropping attendees turns the copy into an own appointment, which is why MyResponse
        // becomes Organizer and the organizer fields are emptied.
        if (!keepAttendees)
        {
            ev.Attendees = [];
            ev.MyResponse = AttendeeResponse.Organizer;
            ev.OrganizerName = string.Empty;
            ev.OrganizerAddress = string.Empty;
        }
        // A Teams provider without a join URL is reset to None.
        if (ev.OnlineMeetingProvider == OnlineMeetingProvider.Teams && ev.OnlineMeetingUrl.Length == 0)
            ev.OnlineMeetingProvider = OnlineMeetingProvider.None;
        return ev;
    }

    /// <summary>Einladung aktualisieren: alle Teilnehmer benachrichtigen, Entfernten absagen (sofern nicht der Server sendet).</summary>
    public static async Task SendUpdateAsync(ProfileSession session, CalendarEvent ev, IReadOnlyCollection<Attendee> removed)
    {
        // For Microsoft 365 only the sent copy is stored; removed attendees get no CANCEL from
        // this method.
        if (await IsServerManagedAsync(session, ev))
        {
            await SaveServerSentCopyAsync(session, ev, "REQUEST");
            return;
        }
        // Current attendees get the updated REQUEST.
        if (ev.Attendees.Count > 0)
            await SendAsync(session, ev, "REQUEST");
        if (removed.Count > 0)
        {
            // The cancellation goes to a clone that lists only the removed attendees, so ev keeps
            // its own attendee list.
            var cancel = Clone(ev);
            cancel.Attendees = removed.ToList();
            await SendAsync(session, cancel, "CANCEL");
        }
    }

    /// <summary>Organizer aus dem verwendeten E-Mail-Konto vorbesetzen (falls noch nicht gesetzt).</summary>
    public static async Task SetOrganizerAsync(ProfileSession session, CalendarEvent ev)
    {
        // An existing organizer is kept, and an event without attendees needs none.
        if (ev.OrganizerAddress.Length > 0 || ev.Attendees.Count == 0)
            return;
        // Microsoft 365 uses the event's own account; otherwise GetSendingAccountAsync may pick a
        // different sending account.
        var account = await IsServerManagedAsync(session, ev)
            ? await session.Mail.GetAccountAsync(ev.AccountId)
            : await GetSendingAccountAsync(session, ev);
        if (account is null)
            return;
        // SenderName is preferred, with DisplayName as the fallback.
        ev.OrganizerName = account.SenderName.Length > 0 ? account.SenderName : account.DisplayName;
        ev.OrganizerAddress = account.EmailAddress;
    }

    /// <summary>Einen neuen Termin aus der Ansicht vorbelegen — Zeitspanne, optional ganztägig.</summary>
    public static CalendarEvent NewEvent(FolderItem folder, DateTime start, DateTime end, bool allDay, AppOptions options)
    {
        // When end is not after start, an all-day event ends at the next midnight and a timed one
        // after DefaultAppointmentMinutes, at least 5; a setting of 0 gives a 5-minute event.
        if (end <= start)
            end = allDay ? start.Date.AddDays(1) : start.AddMinutes(Math.Max(5, options.DefaultAppointmentMinutes));
        // All-day events show as free and timed ones as busy; a negative default reminder setting
        // means no reminder.
        var ev = new CalendarEvent
        {
            AccountId = folder.AccountId,
            FolderId = folder.Id,
            AllDay = allDay,
            StartUtc = RecurrenceExpander.ToStored(allDay ? start.Date : start, allDay),
            EndUtc = RecurrenceExpander.ToStored(allDay ? end.Date : end, allDay),
            ShowAs = allDay ? ShowAs.Free : ShowAs.Busy,
            ReminderMinutes = options.DefaultReminderMinutes < 0 ? null : options.DefaultReminderMinutes,
            ICalUid = NewUid(),
            MyResponse = AttendeeResponse.Organizer
        };
        return ev;
    }

    /// <summary>Zeitpunkt eines gespeicherten Zeitstempels in lokaler Darstellung (Ganztagstermine ohne Verschiebung).</summary>
    public static DateTime LocalOf(DateTime stored, bool allDay) =>
        allDay ? DateTime.SpecifyKind(stored, DateTimeKind.Unspecified) : stored.ToLocalTime();

    /// <summary>Lokale Zeiten in gespeichertes Format schreiben.</summary>
    public static void SetTimes(CalendarEvent ev, DateTime localStart, DateTime localEnd, bool allDay)
    {
        // The new start is computed first and compared with the stored values, because the
        // exception shift below needs the old StartUtc.
        var start = RecurrenceExpander.ToStored(allDay ? localStart.Date : localStart, allDay);
        if (start != ev.StartUtc || allDay != ev.AllDay)
        {
            // Geänderte Zeit: die zuletzt übergangene/zurückgestellte Erinnerung ist überholt
            ev.ReminderDismissedUntilUtc = null;
            ev.SnoozedUntilUtc = null;
            // Bestehende Ausnahmen mit der Verschiebung mitnehmen — sonst sind sie abgekoppelt
            if (IsLocalSeries(ev) && allDay == ev.AllDay && ev.ExceptionDatesUtc.Count > 0)
            {
                // The shift is measured in local time. Moving a series from 09:00 to 10:30 gives a
                // delta of 1.5 hours, and each exception date moves by 1.5 hours. This only runs
                // when the all-day flag is unchanged; when it toggles, the exceptions stay as they
                // are.
                var delta = (allDay ? localStart.Date : localStart) - LocalOf(ev.StartUtc, allDay);
                ev.ExceptionDatesUtc = ev.ExceptionDatesUtc
                    .Select(x => RecurrenceExpander.ToStored(LocalOf(x, allDay) + delta, allDay)).ToList();
            }
        }
        // Only now are the new values written, after the delta was taken from the old start.
        ev.AllDay = allDay;
        ev.StartUtc = start;
        // The end is stored the same way as the start.
        ev.EndUtc = RecurrenceExpander.ToStored(allDay ? localEnd.Date : localEnd, allDay);
    }

    public static void SetRecurrence(CalendarEvent ev, RecurrencePattern? pattern)
    {
        // A pattern with Frequency None counts as no recurrence.
        ev.Recurrence = pattern is { Frequency: not RecurrenceFrequency.None } ? pattern : null;
        // Exception dates only make sense for a series, so they are emptied when the recurrence
        // goes away.
        if (ev.Recurrence is null)
            ev.ExceptionDatesUtc.Clear();
    }

    /// <summary>Zeiten sind nicht änderbar, wenn ein einzelnes Serienvorkommen als ganze Serie bearbeitet wird.</summary>
    public static bool TimesEditable(CalendarEvent ev, AppointmentEditMode mode) => mode != AppointmentEditMode.Series || !ev.IsOccurrence;

    /// <summary>Wiederholung nur änderbar, wenn kein einzelnes Vorkommen bearbeitet wird und kein entfernter Termin mit Server-Bezug vorliegt.</summary>
    public static bool CanRecur(CalendarEvent ev, AppointmentEditMode mode, bool remote) =>
        mode != AppointmentEditMode.Occurrence && !ev.IsOccurrence && !(remote && ev.RemoteId != null);

    /// <summary>
    /// The Occurrence branch needs both master and occurrenceStartUtc; without either, the event is
    /// saved like any other.
    /// </summary>
    public static async Task SaveAsync(ProfileSession session, CalendarEvent ev, AppointmentEditMode mode, CalendarEvent? master, DateTime? occurrenceStartUtc)
    {
        if (mode == AppointmentEditMode.Occurrence && master is not null && occurrenceStartUtc is not null)
        {
            // The master is reloaded from the store, falling back to the passed object, so the
            // exception date is added to the latest stored version.
            var owner = await session.Store.GetAsync<CalendarEvent>(Collections.Events, master.Id) ?? master;
            // A start already listed is not added twice, and the master is only saved when its
            // list changed.
            if (!owner.ExceptionDatesUtc.Contains(occurrenceStartUtc.Value))
            {
                owner.ExceptionDatesUtc.Add(occurrenceStartUtc.Value);
                await session.Items.SaveEventAsync(owner, false);
            }
            // ev is expected to be the detached exception from CreateException.
            await session.Items.SaveEventAsync(ev, false);
            return;
        }
        // The flag passed to SaveEventAsync is true only when a series edit was started from a
        // single occurrence.
        await session.Items.SaveEventAsync(ev, mode == AppointmentEditMode.Series && ev.IsOccurrence);
    }

    /// <summary>Konto eines Termins — bei Microsoft 365 sendet der Server ohnehin.</summary>
    public static async Task<bool> IsServerManagedAsync(ProfileSession session, CalendarEvent ev) =>
        (await session.Mail.GetAccountAsync(ev.AccountId))?.Kind == AccountKind.Microsoft365;

    /// <summary>Mit welchem Konto soll eine Einladung versendet werden?</summary>
    public static async Task<MailAccount?> GetSendingAccountAsync(ProfileSession session, CalendarEvent ev)
    {
        var account = await session.Mail.GetAccountAsync(ev.AccountId);
        // Null tells callers not to send: the Microsoft 365 server does it.
        if (account?.Kind == AccountKind.Microsoft365)
            return null;
        // IMAP, POP3 and JMAP accounts send from the event's own account.
        if (account?.Kind is AccountKind.Imap or AccountKind.Pop3 or AccountKind.Jmap)
            return account;
        // Otherwise the order is: a non-365 account whose address matches the organizer
        // (case-insensitive), then any non-365 account, then the first account of any kind; with
        // no sending accounts the result is null.
        var accounts = await session.Accounts.GetSendingAccountsAsync();
        return accounts.FirstOrDefault(a => a.Kind != AccountKind.Microsoft365 && a.EmailAddress.Equals(ev.OrganizerAddress, StringComparison.OrdinalIgnoreCase))
            ?? accounts.FirstOrDefault(a => a.Kind != AccountKind.Microsoft365) ?? accounts.FirstOrDefault();
    }

    /// <summary>Einladung/Besprechungsnachricht über das sendende Konto versenden.</summary>
    public static async Task SendAsync(ProfileSession session, CalendarEvent ev, string method)
    {
        // A REPLY needs an organizer to go to; other methods need attendees.
        if (method == "REPLY" && ev.OrganizerAddress.Length == 0)
            return;
        if (method != "REPLY" && ev.Attendees.Count == 0)
            return;
        if (await IsServerManagedAsync(session, ev))
        {
            await SaveServerSentCopyAsync(session, ev, method);
            return;
        }
        // A null account, or a Microsoft 365 one from the last fallback, ends in an exception
        // instead of a send.
        var account = await GetSendingAccountAsync(session, ev)
            ?? throw new InvalidOperationException(L.T("Es ist kein E-Mail-Konto zum Senden der Besprechungsnachricht vorhanden."));
        if (account.Kind == AccountKind.Microsoft365)
            throw new InvalidOperationException(L.T("Für diesen Kalender ist kein IMAP-/POP3-Konto zum Senden vorhanden."));
        var message = IcsConverter.BuildInvitation(ev, account, method);
        await session.Mail.QueueSendAsync(account, message);
    }

    /// <summary>
    /// Vom Server versendete Einladung als Kopie unter „Gesendete Elemente" des
    /// Kontos ablegen. Robust: jeder Fehler (fehlender Ordner u. a.) wird protokolliert —
    /// der Versand darf daran nicht scheitern.
    /// </summary>
    public static async Task SaveServerSentCopyAsync(ProfileSession session, CalendarEvent ev, string method)
    {
        // Only REQUEST messages, in any letter case, get a sent copy.
        if (!method.Equals("REQUEST", StringComparison.OrdinalIgnoreCase))
            return; // nur Einladungen
        try
        {
            var account = await session.Mail.GetAccountAsync(ev.AccountId);
            if (account?.Kind != AccountKind.Microsoft365)
                return;
            // The user's own address is the organizer, or else the account address.
            var own = ev.OrganizerAddress.Length > 0 ? ev.OrganizerAddress : account.EmailAddress;
            // Only when at least one attendee has a non-empty address other than the user's own.
            if (!ev.Attendees.Any(a => a.Address.Length > 0 && !a.Address.Equals(own, StringComparison.OrdinalIgnoreCase)))
                return; // keine externen Teilnehmer — nichts abzulegen
            var folder = await session.Store.GetAsync<FolderItem>(Collections.Folders, ev.FolderId);
            var mailbox = folder?.Mailbox ?? string.Empty;
            // The Sent folder must exist on the server (RemoteId set) and belong to the same
            // mailbox as the event's folder.
            var sentFolder = (await session.Store.GetFoldersAsync(account.Id)).FirstOrDefault(f =>
                f.Kind == FolderKind.Mail && f.Special == SpecialFolder.Sent && f.RemoteId is not null
                && string.Equals(f.Mailbox, mailbox, StringComparison.OrdinalIgnoreCase));
            if (sentFolder is null || mailbox.StartsWith("grp:", StringComparison.OrdinalIgnoreCase))
                return; // Gruppenkalender: keine Ablage im eigenen Postfach
            MailAccount sender = account;
            // For a named mailbox, a sender is built from that mailbox address and the organizer's
            // name.
            if (mailbox.Length > 0)
                sender = new MailAccount { EmailAddress = mailbox, SenderName = ev.OrganizerName };
            var message = IcsConverter.BuildInvitation(ev, sender, method);
            message.Date = DateTimeOffset.Now;
            // The domain is the part after the first '@', with a fixed fallback.
            var domain = own.Contains('@') ? own[(own.IndexOf('@') + 1)..] : "welnotix.local";
            message.MessageId = MimeKit.Utils.MimeUtils.GenerateMessageId(domain);
            message.Headers.Replace(MimeKit.HeaderId.XMailer, "IxneVio");
            var bytes = MessageMapper.ToBytes(message);
            // The copy is stored locally as read and its body saved, and then an Append operation
            // is enqueued to upload it to the server folder.
            var item = MessageMapper.CreateItem(message, account.Id, sentFolder.Id, bytes.Length);
            item.IsRead = true;
            await MessageMapper.SaveBodyAsync(session.Store, item, bytes);
            await session.EnqueueAsync(new PendingOperation { AccountId = account.Id, Kind = PendingOperationKind.Append, ItemId = item.Id });
        }
        catch (Exception ex)
        {
            // Every exception is logged and swallowed, so the surrounding send or update still
            // completes.
            Log.Error("Einladung unter „Gesendete Elemente“ ablegen", ex);
        }
    }

    /// <summary>Antwort auf eine erhaltene Einladung senden; lokale Antwort merken.</summary>
    public static async Task RespondAsync(ProfileSession session, CalendarEvent ev, AttendeeResponse response, Func<Task<bool>> askSendReply)
    {
        // The local response is always recorded, whether or not a reply is sent.
        await session.Items.RespondAsync(ev, response);
        // askSendReply is only called when a reply can and should be sent by this client.
        if (await IsServerManagedAsync(session, ev) || ev.OrganizerAddress.Length == 0)
            return;
        if (await askSendReply())
            await SendAsync(session, ev, "REPLY");
    }

    /// <summary>
    /// Whole days are tested before whole hours, so 1440 reads as 1 day, 120 as 2 hours and 90 as
    /// 90 minutes.
    /// </summary>
    public static string ReminderText(int? minutes) => minutes switch
    {
        null => L.T("Keine"),
        0 => L.T("Zum Beginn"),
        var m when m.Value % 1440 == 0 => L.T("{0} Tag(e)", m.Value / 1440),
        var m when m.Value % 60 == 0 => L.T("{0} Stunde(n)", m.Value / 60),
        var m => L.T("{0} Minuten", m.Value)
    };

    /// <summary>
    /// Offsets in minutes: null is no reminder, 0 is at start, and 10080 is 7 days.
    /// </summary>
    public static readonly IReadOnlyList<int?> ReminderPresets =
        [null, 0, 5, 10, 15, 30, 60, 120, 240, 720, 1440, 2880, 10080];

    /// <summary>
    /// Any other value, including no response yet, reads as no answer.
    /// </summary>
    public static string ResponseText(AttendeeResponse response) => response switch
    {
        AttendeeResponse.Accepted => L.T("Zugesagt"),
        AttendeeResponse.Tentative => L.T("Mit Vorbehalt"),
        AttendeeResponse.Declined => L.T("Abgesagt"),
        AttendeeResponse.Organizer => L.T("Organisator"),
        _ => L.T("Keine Antwort")
    };

    /// <summary>
    /// Busy and any other value read as busy.
    /// </summary>
    public static string ShowAsText(ShowAs showAs) => showAs switch
    {
        ShowAs.Free => L.T("Frei"),
        ShowAs.Tentative => L.T("Mit Vorbehalt"),
        ShowAs.OutOfOffice => L.T("Abwesend"),
        ShowAs.WorkingElsewhere => L.T("Woanders tätig"),
        _ => L.T("Gebucht")
    };
}
