/*
 * Handles calendar invitations received by mail. KindOf and BannerText classify the iTIP METHOD
 * and word the banner. AnalyzeAsync parses the first event once, finds a local copy and its
 * folder, and packs them into an InvitationInfo that RespondAsync and ApplyReplyAsync then act on.
 * RespondAsync imports the invitation when needed, records the answer and mails a REPLY unless the
 * copy is server managed. ApplyReplyAsync writes an incoming attendee answer onto the local copy.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>iTIP messages: the banner text, the analysis behind it, and the answer machinery.</summary>
public static class InvitationMessages
{
    /// <summary>
    /// Only REPLY and CANCEL are recognised. Any other METHOD, or none at all, is treated as a
    /// request.
    /// </summary>
    public static InvitationKind KindOf(string ics) => IcsConverter.MethodOf(ics) switch
    {
        "REPLY" => InvitationKind.Reply,
        "CANCEL" => InvitationKind.Cancel,
        _ => InvitationKind.Request
    };

    public static string BannerText(string ics)
    {
        // Any failure while parsing a REPLY falls back to the generic invitation text, so a banner
        // text is always returned.
        try
        {
            return KindOf(ics) switch
            {
                InvitationKind.Reply => ReplyText(IcsConverter.Parse(ics, null).FirstOrDefault()?.Event)
                    + " " + L.T("Klicken Sie hier, um den Termin anzuzeigen."),
                InvitationKind.Cancel => L.T("Diese Nachricht enthält eine Absage. Klicken Sie hier, um den Termin aus dem Kalender zu entfernen."),
                _ => L.T("Diese Nachricht enthält eine Termineinladung. Klicken Sie hier, um sie im Kalender anzuzeigen oder zu übernehmen.")
            };
        }
        catch (Exception)
        {
            return L.T("Diese Nachricht enthält eine Termineinladung. Klicken Sie hier, um sie im Kalender anzuzeigen oder zu übernehmen.");
        }
    }

    public static string ReplyText(CalendarEvent? reply)
    {
        // Only the first attendee is read, since a REPLY carries the answering attendee. Without
        // one, the generic participant label is used.
        var attendee = reply?.Attendees.FirstOrDefault();
        var who = attendee is null ? L.T("Der Teilnehmer")
            : (attendee.Name.Length > 0 ? attendee.Name : attendee.Address);
        // A null attendee, or a response other than the three listed, yields the neutral "has
        // answered" sentence.
        return attendee?.Response switch
        {
            AttendeeResponse.Accepted => L.T("{0} hat zugesagt.", who),
            AttendeeResponse.Tentative => L.T("{0} hat mit Vorbehalt zugesagt.", who),
            AttendeeResponse.Declined => L.T("{0} hat abgesagt.", who),
            _ => L.T("{0} hat geantwortet.", who)
        };
    }

    /// <summary>Everything a banner action needs, looked up once when the message opens.</summary>
    public static async Task<InvitationInfo?> AnalyzeAsync(ProfileSession session, string ics)
    {
        // Only the first parsed component is analysed. Text without any component yields null.
        var parsed = IcsConverter.Parse(ics, new List<string>());
        if (parsed.Count == 0)
        {
            return null;
        }
        var kind = KindOf(ics);
        var ev = parsed[0].Event;
        var existing = await FindExistingAsync(session, ev, kind);
        var existingFolder = existing is null ? null
            : await session.Store.GetAsync<FolderItem>(Collections.Folders, existing.FolderId);
        // Unchanged is set only for requests. It compares subject, start, end, the all-day flag
        // and the trimmed location; attendees and other fields are not compared.
        var unchanged = existing is not null
            && kind == InvitationKind.Request
            && existing.Subject == ev.Subject
            && existing.StartUtc == ev.StartUtc
            && existing.EndUtc == ev.EndUtc
            && existing.AllDay == ev.AllDay
            && existing.Location.Trim() == ev.Location.Trim();
        return new InvitationInfo
        {
            Kind = kind,
            Ics = ics,
            Event = ev,
            Existing = existing,
            ExistingFolder = existingFolder,
            Responder = kind == InvitationKind.Reply ? ev.Attendees.FirstOrDefault() : null,
            Unchanged = unchanged
        };
    }

    private static async Task<CalendarEvent?> FindExistingAsync(ProfileSession session, CalendarEvent ev, InvitationKind kind)
    {
        // Looks up by UID first. An event without a UID starts from an empty list.
        var matches = ev.ICalUid.Length > 0
            ? await session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("ICalUid", ev.ICalUid))
            : new List<CalendarEvent>();
        // Fallback: events at exactly the same start time whose subject matches ignoring case. It
        // is tried only when there is a subject to compare.
        if (matches.Count == 0 && ev.Subject.Length > 0)
        {
            matches = (await session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("StartUtc", ev.StartUtc)))
                .Where(e => e.Subject.Equals(ev.Subject, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        // A REPLY belongs to the organizer's own copy; anything else prefers the series over an occurrence.
        return kind != InvitationKind.Reply
            ? matches.FirstOrDefault(e => !e.IsOccurrence) ?? matches.FirstOrDefault()
            : matches.FirstOrDefault(e => e.MyResponse == AttendeeResponse.Organizer) ?? matches.FirstOrDefault();
    }

    /// <summary>The calendar an invitation lands in: the receiving account's own writable calendar,
    /// default and top-level first, the profile default otherwise.</summary>
    public static async Task<FolderItem?> TargetCalendarAsync(ProfileSession session, string? accountId)
        => await TargetCalendarAsync(session, accountId is null ? null : await session.Mail.GetAccountAsync(accountId));

    private static async Task<FolderItem?> TargetCalendarAsync(ProfileSession session, MailAccount? account)
    {
        if (account is not null)
        {
            // Candidates are the account's writable calendar folders with an empty Mailbox.
            // Sorting puts the default first, then top-level folders, so a top-level non-default
            // calendar wins over a nested non-default one.
            var calendar = (await session.Store.GetFoldersAsync(account.Id))
                .Where(f => f.Kind == FolderKind.Calendar && f.Mailbox.Length == 0 && !f.ReadOnly)
                .OrderBy(f => f.IsDefault ? 0 : 1)
                .ThenBy(f => f.ParentId is null ? 0 : 1)
                .FirstOrDefault();
            if (calendar is not null)
            {
                return calendar;
            }
        }
        // Reached when there is no account or no fitting folder in it.
        return await session.Items.GetDefaultFolderAsync(FolderKind.Calendar, true);
    }

    /// <summary>Accept / tentative / decline: imported, answered on the local copy, the answer sent.</summary>
    public static async Task<string> RespondAsync(ProfileSession session, InvitationInfo info,
        AttendeeResponse response, string? receivingAccountId)
    {
        var account = receivingAccountId is null ? null : await session.Mail.GetAccountAsync(receivingAccountId);
        // A local account is treated like no account: the profile default calendar is used, and
        // the sender comes from the sending accounts.
        if (account?.Kind == AccountKind.Local)
        {
            account = null;
        }
        var existing = info.Existing;
        // Refuses only when the local copy is the user's own meeting with attendees. An organizer
        // copy without attendees is answered normally.
        if (existing is not null && existing.MyResponse == AttendeeResponse.Organizer && existing.Attendees.Count > 0)
        {
            return L.T("Sie sind der Organisator dieser Besprechung.");
        }
        var subject = info.Event.Subject;
        CalendarEvent? ev = existing;
        // A decline with no local copy imports nothing, and the reply is then built from the
        // parsed event.
        if (ev is null && response != AttendeeResponse.Declined)
        {
            // A calendar-capable account answers for itself through its server; copying iTIP into a
            // local calendar yourself would create a second copy that drifts.
            if (account?.Kind == AccountKind.Microsoft365)
            {
                return L.T("Microsoft 365 hat die Einladung „{0}“ noch nicht in Ihren Kalender eingetragen. Bitte versuchen Sie es nach dem nächsten Abgleich noch einmal.", subject);
            }
            var folder = await TargetCalendarAsync(session, account)
                ?? throw new InvalidOperationException(L.T("Es ist kein Kalender vorhanden."));
            await IcsConverter.ImportTextAsync(session, folder, info.Ics);
            // The import result is not used, so the copy is found again by UID within the target
            // folder. It can still be null, and the later steps allow for that.
            var copies = await session.Store.QueryAsync<CalendarEvent>(Collections.Events,
                StoreQuery.By("ICalUid", info.Event.ICalUid));
            ev = copies.FirstOrDefault(e => e.FolderId == folder.Id);
        }
        // Only a copy that existed before this call is checked. A copy imported above counts as
        // not server managed.
        var serverManaged = info.Existing is not null
            && await CalendarEditing.IsServerManagedAsync(session, info.Existing);
        // The stored answer is updated only on copies that have attendees or are server managed.
        if (ev is not null && (ev.Attendees.Count > 0 || serverManaged))
        {
            await session.Items.RespondAsync(ev, response);
        }
        var reply = ev ?? info.Event;
        var sent = false;
        // A calendar account publishes the answer through its server reconcile; mailing an iTIP
        // answer as well would only add a duplicate answer mail.
        if (!serverManaged && reply.OrganizerAddress.Length > 0)
        {
            // The answer is written onto the event the REPLY is built from, which may be the
            // parsed event held in info.
            reply.MyResponse = response;
            // Without a receiving account, the first sending account is used. With none, no mail
            // goes out and sent stays false.
            var sender = account ?? (await session.Accounts.GetSendingAccountsAsync()).FirstOrDefault();
            if (sender is not null)
            {
                await session.Mail.QueueSendAsync(sender, IcsConverter.BuildInvitation(reply, sender, "REPLY"));
                sent = true;
            }
        }
        // Declining removes the local copy, but a server-managed copy is left for the server
        // reconcile.
        if (ev is not null && response == AttendeeResponse.Declined && !serverManaged)
        {
            await session.Items.DeleteEventAsync(ev);
        }
        var result = response switch
        {
            AttendeeResponse.Accepted => L.T("Sie haben „{0}“ zugesagt.", subject),
            AttendeeResponse.Tentative => L.T("Sie haben „{0}“ mit Vorbehalt zugesagt.", subject),
            _ => L.T("Sie haben „{0}“ abgelehnt.", subject)
        };
        // The folder name is appended only when the event stays in a calendar. A folder that
        // cannot be loaded falls back to the plain calendar label.
        if (response != AttendeeResponse.Declined && ev is not null)
        {
            var folder = await session.Store.GetAsync<FolderItem>(Collections.Folders, ev.FolderId);
            result += " " + L.T("Der Termin steht in „{0}“.", folder?.Name ?? L.T("Kalender"));
        }
        // The organizer is named only when the answer actually goes out, by mail or through the
        // server. The name is preferred, the address used otherwise.
        if (serverManaged || sent)
        {
            result += " " + L.T("Die Antwort geht an {0}.",
                reply.OrganizerName.Length > 0 ? reply.OrganizerName : reply.OrganizerAddress);
        }
        return result;
    }

    /// <summary>Answer that arrived as an attendee's REPLY: matching attendee marked responded on the local copy.</summary>
    public static async Task<string> ApplyReplyAsync(ProfileSession session, InvitationInfo info)
    {
        var summary = ReplyText(info.Event);
        // Without a local copy, the summary gets a note that the event is not in the calendar, and
        // nothing is saved.
        if (info.Existing is null)
        {
            return summary + Environment.NewLine + Environment.NewLine
                + L.T("Der Termin „{0}“ ist nicht in Ihrem Kalender.", info.Event.Subject);
        }
        // A calendar account syncs the server's own answer; writing the reply attendee over it would
        // overwrite the true state (and be pushed away again on the next reconcile).
        if (info.Responder is null || await CalendarEditing.IsServerManagedAsync(session, info.Existing))
        {
            return summary;
        }
        // The responder is matched by address, ignoring case. An attendee not on the local copy
        // changes nothing.
        var attendee = info.Existing.Attendees.FirstOrDefault(a =>
            a.Address.Equals(info.Responder.Address, StringComparison.OrdinalIgnoreCase));
        // Skips saving when that response is already recorded or when the reply carries no
        // response.
        if (attendee is null || attendee.Response == info.Responder.Response
            || info.Responder.Response == AttendeeResponse.None)
        {
            return summary;
        }
        // The copy is saved only after a real change, so opening the same reply again writes
        // nothing.
        attendee.Response = info.Responder.Response;
        await session.Items.SaveEventAsync(info.Existing, false);
        return summary + Environment.NewLine + Environment.NewLine
            + L.T("Die Antwort wurde im Termin „{0}“ vermerkt.", info.Existing.Subject);
    }
}
