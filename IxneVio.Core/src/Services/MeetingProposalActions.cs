/*
 * Loads stored meeting proposals for the calendar's proposals tab, builds their display and
 * confirmation texts, and carries out confirming or discarding a proposal. Confirming books the
 * chosen slot by reusing its tentative entry or creating a new event, deletes the other slots'
 * entries, records the decision in the stored list and then pushes pending decisions to the
 * booking server. Discarding deletes every entry before the same record and push. Deletions made
 * here set an async-local flag so that OnEventDeletedAsync, which otherwise removes the deleted
 * event's slot from open proposals, ignores them.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Laden und Handeln für das Terminvorschläge-Tab des Kalenders.</summary>
public static class MeetingProposalActions
{
    /// <summary>
    /// Returns the proposals that match the filter, newest first by send time, or by creation time
    /// when a proposal was never sent. It also returns the current calendar event for each slot of
    /// an open proposal that has an event id. Handled proposals get no lookups, so StateText judges
    /// them by Status alone.
    /// </summary>
    public static async Task<(List<MeetingProposal> Proposals, Dictionary<string, CalendarEvent?> Events)> LoadAsync(ProfileSession session, ProposalFilter filter = ProposalFilter.Open)
    {
        MeetingProposalList list = await MeetingProposalList.LoadAsync(session.Store);
        List<MeetingProposal> proposals = list.Items.Where(p => Matches(p, filter))
            .OrderByDescending(p => p.SentUtc ?? p.CreatedUtc).ToList();
        // Die vom Versand eingetragenen Termine – so zeigt die Liste den Terminzustand genauer.
        Dictionary<string, CalendarEvent?> events = [];
        // A repeated event id just overwrites the same key. A null result stays in the dictionary,
        // and StateText reads it as a deleted entry.
        foreach (string id in proposals.Where(p => p.IsOpen).SelectMany(p => p.Slots)
                     .Select(s => s.EventId).Where(id => id.Length > 0))
        {
            events[id] = await session.Items.GetEventAsync(id);
        }

        return (proposals, events);
    }

    /// <summary>
    /// Deleted proposals are hidden under every filter, and any filter value other than Open or
    /// Handled shows all the rest.
    /// </summary>
    public static bool Matches(MeetingProposal p, ProposalFilter filter) => !p.Deleted && filter switch
    {
        ProposalFilter.Open => p.IsOpen,
        ProposalFilter.Handled => !p.IsOpen,
        _ => true,
    };

    public static string FilterText(ProposalFilter filter) => filter switch
    {
        ProposalFilter.Open => L.T("Offen"),
        ProposalFilter.Handled => L.T("Bearbeitet"),
        _ => L.T("Alle"),
    };

    /// <summary>
    /// The handled time is shown in local time with the short general format "g". A proposal
    /// without HandledUtc gets the plain status word.
    /// </summary>
    public static string StatusText(MeetingProposal p) => p.Status switch
    {
        ProposalStatus.Confirmed => p.HandledUtc is { } h ? L.T("Bestätigt am {0}", h.ToLocalTime().ToString("g")) : L.T("Bestätigt"),
        ProposalStatus.Discarded => p.HandledUtc is { } h ? L.T("Verworfen am {0}", h.ToLocalTime().ToString("g")) : L.T("Verworfen"),
        _ => L.T("Offen"),
    };

    public static string Subject(MeetingProposal p) => p.Subject.Length > 0 ? p.Subject : L.T("Termin");

    public static string AttendeesText(MeetingProposal p) =>
        string.Join(", ", p.Attendees.Select(a => (a.Name.Length > 0 ? a.Name : a.Address) + (a.Required ? string.Empty : L.T(" (optional)"))));

    public static string SentText(MeetingProposal p) => p.SentUtc is { } s ? s.ToLocalTime().ToString("g") : L.T("nicht gesendet");

    /// <summary>
    /// Only non-empty parts are joined, so a proposal with just a location yields the location
    /// alone and one with neither yields an empty string.
    /// </summary>
    public static string KindText(MeetingProposal p) => string.Join(" – ", new[] { p.TypeName, p.Location }.Where(x => x.Length > 0));

    /// <summary>Was aus einem Zeitraum eines Vorschlags geworden ist.</summary>
    public static string StateText(MeetingProposal p, ProposalSlot slot, IReadOnlyDictionary<string, CalendarEvent?> events)
    {
        // For a confirmed proposal the booked start marks the chosen slot; ConfirmAsync deleted
        // the entries of all the other slots.
        if (p.Status == ProposalStatus.Confirmed)
        {
            return p.BookedStartUtc == slot.StartUtc ? L.T("gebucht") : L.T("Eintrag gelöscht");
        }

        if (p.Status == ProposalStatus.Discarded)
        {
            return L.T("Eintrag gelöscht");
        }

        // The proposal is open and this slot was never entered in the calendar.
        if (slot.EventId.Length == 0)
        {
            return L.T("nicht eingetragen – wird beim Bestätigen angelegt");
        }

        // A missing key and a null value both mean the entry is gone. An entry that is still
        // tentative is untouched, while any other ShowAs value counts as changed.
        CalendarEvent? ev = events.GetValueOrDefault(slot.EventId);
        return ev == null
            ? L.T("Eintrag gelöscht – wird beim Bestätigen neu angelegt")
            : ev.ShowAs == ShowAs.Tentative ? L.T("eingetragen „mit Vorbehalt“") : L.T("eingetragen, inzwischen geändert");
    }

    /// <summary>Der Vorschlag liegt beim Terminserver, der die Bestätigung selbst verschickt.</summary>
    public static bool ServerConfirms(MeetingProposal p) => p.OnServer;

    /// <summary>
    /// On server confirmation, a join link is wanted only for proposals with attendees and a real
    /// online provider that is not remote support.
    /// </summary>
    private static bool NeedsJoinLink(MeetingProposal p) =>
        p.Attendees.Count > 0 && p.Online != OnlineMeetingProvider.None && !OnlineMeetings.IsRemoteSupport(p.Online);

    public static string ConfirmText(MeetingProposal p, ProposalSlot slot, bool invite)
    {
        // Counts only the other slots that have a calendar entry, since those are the ones
        // ConfirmAsync deletes; three entered slots give a count of 2.
        List<ProposalSlot> others = p.Slots.Where(s => !ReferenceEquals(s, slot) && s.EventId.Length > 0).ToList();
        string text = L.T("Termin „{0}“ am {1} bestätigen?", Subject(p), MeetingSuggestions.Format(slot.Local));
        if (others.Count > 0)
        {
            text += Environment.NewLine + Environment.NewLine + L.T("Die übrigen {0} Einträge „mit Vorbehalt“ werden gelöscht.", others.Count);
        }

        // For server-held proposals the attendees are named whenever there are any, whatever
        // invite says; for local ones they are named only when invite is set.
        if (ServerConfirms(p))
        {
            if (p.Attendees.Count > 0)
            {
                text += Environment.NewLine + Environment.NewLine + L.T("Die Bestätigung mit Kalenderdatei geht wie beim Buchen über den Link an: {0}", string.Join(", ", p.Attendees.Select(a => a.Address)));
            }
        }
        else if (invite)
        {
            text += Environment.NewLine + Environment.NewLine + L.T("Die Einladung geht an: {0}", string.Join(", ", p.Attendees.Select(a => a.Address)));
        }

        return text;
    }

    public static string DiscardText(MeetingProposal p) =>
        L.T("Terminvorschlag „{0}“ verwerfen? Alle seine Einträge „mit Vorbehalt“ werden gelöscht.", Subject(p));

    public static string DiscardManyText(int count) =>
        L.T("{0} Terminvorschläge verwerfen? Alle ihre Einträge „mit Vorbehalt“ werden gelöscht.", count);

    /// <summary>Einen Vorschlag bestätigen: passenden Eintrag bestätigen, übrige löschen, anderen melden.</summary>
    public static async Task ConfirmAsync(ProfileSession session, MeetingProposal p, ProposalSlot slot, bool invite)
    {
        // Buchen geht über den Terminserver – er verschickt Kalenderdatei und Sitzung selbst.
        await BookAsync(session, p, slot, ServerConfirms(p) ? NeedsJoinLink(p) : invite);
        // Deletion runs after booking, and the chosen slot is excluded by reference, so its entry,
        // now turned busy, survives while the others go.
        await DeleteEntriesAsync(session, p, p.Slots.Where(s => !ReferenceEquals(s, slot)));
        // The stored record keeps the chosen slot's start, which StateText later compares to tell
        // which slot shows as booked.
        await MarkHandledAsync(session, p, ProposalStatus.Confirmed, slot.StartUtc);
        await TellServerAsync(session);
    }

    /// <summary>Einen Vorschlag verwerfen; seine „mit Vorbehalt“-Einträge verschwinden.</summary>
    public static async Task DiscardAsync(ProfileSession session, MeetingProposal p)
    {
        // Every slot's entry is deleted, then the proposal is stored as discarded with no booked
        // start.
        await DeleteEntriesAsync(session, p, p.Slots);
        await MarkHandledAsync(session, p, ProposalStatus.Discarded, null);
        await TellServerAsync(session);
    }

    /// <summary>Den Terminserver über alle bereit stehenden Vorschlags-Aktionen sofort verständigen.</summary>
    private static async Task TellServerAsync(ProfileSession session)
    {
        // Booking API, HTTP and cancellation failures are only logged, so a decision already
        // stored locally stays in place. Any other exception reaches the caller.
        try
        {
            await new BookingSync(session).PushProposalDecisionsAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is Booking.BookingApiException or HttpRequestException or TaskCanceledException)
        {
            Log.Info("Terminvorschlag: Terminserver nicht verständigt: " + ex.Message);
        }
    }

    /// <summary>
    /// Changes the stored copy found by id rather than the object passed in, so the caller's
    /// instance keeps its old status. HandledUtc takes the current UTC time.
    /// </summary>
    private static Task MarkHandledAsync(ProfileSession session, MeetingProposal p, ProposalStatus status, DateTime? bookedStartUtc) =>
        MeetingProposalList.UpdateAsync(session.Store, list =>
        {
            foreach (MeetingProposal x in list.Items.Where(x => x.Id == p.Id))
            {
                x.Status = status;
                x.HandledUtc = DateTime.UtcNow;
                x.BookedStartUtc = bookedStartUtc;
            }
        });

    /// <summary>Einen Zeitraum eintragen – am Termin des Vorschlags, oder den vorhandenen Eintrag bestätigen.</summary>
    private static async Task BookAsync(ProfileSession session, MeetingProposal p, ProposalSlot slot, bool invite)
    {
        ItemService items = session.Items;
        // Reuses the slot's existing entry when one is found. Otherwise it creates an event in the
        // proposal's calendar, falls back to the default calendar, and throws when neither exists.
        CalendarEvent? ev = await FindEntryAsync(session, p, slot);
        if (ev == null)
        {
            FolderItem calendar = (p.CalendarId.Length > 0
                ? (await items.GetFoldersAsync(FolderKind.Calendar)).FirstOrDefault(f => f.Id == p.CalendarId)
                : null)
                ?? await items.GetDefaultCalendarAsync()
                ?? throw new InvalidOperationException(L.T("Kein Kalender für neue Termine gefunden."));
            // SpecifyKind marks the new event's times as UTC, whatever kind the slot values carry.
            ev = new CalendarEvent
            {
                AccountId = calendar.AccountId,
                FolderId = calendar.Id,
                StartUtc = DateTime.SpecifyKind(slot.StartUtc, DateTimeKind.Utc),
                EndUtc = DateTime.SpecifyKind(slot.EndUtc, DateTimeKind.Utc),
            };
        }

        AppOptions options = await AppOptions.LoadAsync(session.Store);
        ev.Subject = Subject(p);
        ev.Location = p.Location;
        ev.OnlineMeetingProvider = p.Online;
        // Busy replaces the tentative state. The body is rebuilt from scratch below, so the
        // earlier body of a reused entry is overwritten.
        ev.ShowAs = ShowAs.Busy;
        ev.ReminderMinutes = options.DefaultReminderMinutes;
        // Each text is HTML-encoded before it is wrapped in paragraph tags.
        List<string> lines = [$"<p>{System.Net.WebUtility.HtmlEncode(p.SentUtc is { } s ? L.T("Bestätigter Terminvorschlag vom {0}.", s.ToLocalTime().ToString("g")) : L.T("Bestätigter Terminvorschlag."))}</p>"];
        if (p.TypeName.Length > 0)
        {
            lines.Add($"<p>{System.Net.WebUtility.HtmlEncode(L.T("Termintyp: {0}", p.TypeName))}</p>");
        }

        // Remote-support providers get their fixed support HTML. Other providers get a join line
        // only when a link was actually created.
        if (OnlineMeetings.IsRemoteSupport(p.Online))
        {
            lines.Add(OnlineMeetings.SupportHtml(p.Online));
        }
        else
        {
            string join = await CreateJoinLinkAsync(session, ev, p.Online);
            if (join is { Length: > 0 })
            {
                lines.Add(OnlineMeetings.JoinHtml(p.Online, join));
            }
        }

        // With invite, the attendees become real event attendees with the user as organizer, and a
        // UID is assigned when missing; after the save a REQUEST is sent. Without invite, they are
        // only listed in the body.
        if (invite)
        {
            ev.Attendees = p.Attendees.Select(a => new Attendee { Name = a.Name, Address = a.Address, Required = a.Required }).ToList();
            ev.MyResponse = AttendeeResponse.Organizer;
            if (ev.ICalUid.Length == 0)
            {
                ev.ICalUid = CalendarEditing.NewUid();
            }

            await CalendarEditing.SetOrganizerAsync(session, ev);
        }
        else if (p.Attendees.Count > 0)
        {
            lines.Add($"<p>{System.Net.WebUtility.HtmlEncode(L.T("Teilnehmer:"))}</p><ul>" +
                       string.Concat(p.Attendees.Select(a => $"<li>{System.Net.WebUtility.HtmlEncode((a.Name.Length > 0 ? a.Name + " <" + a.Address + ">" : a.Address) + (a.Required ? string.Empty : L.T(" (optional)")))}</li>")) +
                       "</ul>");
        }

        ev.BodyHtml = string.Join(Environment.NewLine, lines);
        await items.SaveEventAsync(ev);
        if (invite)
        {
            await CalendarEditing.SendAsync(session, ev, "REQUEST");
        }
    }

    /// <summary>
    /// Einen Online-Besprechungslink anlegen, falls der Dienst dafür eingerichtet ist. Einmal.
    /// </summary>
    private static async Task<string> CreateJoinLinkAsync(ProfileSession session, CalendarEvent ev, OnlineMeetingProvider online)
    {
        // An event that already has a meeting URL gets no new one. The empty return means
        // BookAsync adds no join line.
        if (ev.OnlineMeetingUrl.Length > 0)
        {
            return string.Empty;
        }

        try
        {
            string url = string.Empty;
            // For Google Meet, the account that owns the event is preferred when signed in, then
            // any signed-in Google account. Other providers need support, configuration and a
            // stored sign-in. When no route applies, the URL stays empty.
            if (online == OnlineMeetingProvider.GoogleMeet)
            {
                List<MailAccount> accounts = await GoogleMeet.AccountsAsync(session, session.Settings);
                MailAccount? account = accounts.FirstOrDefault(a => a.Id == ev.AccountId && GoogleAuth.IsSignedIn(a)) ?? accounts.FirstOrDefault(GoogleAuth.IsSignedIn);
                if (account != null)
                {
                    url = await GoogleAuth.CreateMeetingAsync(account, session.Settings, CancellationToken.None);
                }
            }
            else if (MeetingApi.IsSupported(online) && MeetingApi.IsConfigured(online, session.Settings) && await MeetingApi.IsSignedInAsync(session, online))
            {
                url = await MeetingApi.CreateWithStoredLoginAsync(session, session.Settings, online, new MeetingRequest(ev.Subject, ev.StartUtc, ev.EndUtc), CancellationToken.None);
            }

            // The link is stored on the event before it is saved, so later calls for the same
            // event return early.
            ev.OnlineMeetingUrl = url;
            return url;
        }
        catch (Exception ex)
        {
            // Any failure is logged and yields an empty link, and booking goes on without one.
            Log.Info($"Terminvorschlag: {OnlineMeetings.Name(online)}-Link nicht angelegt: {ex.Message}");
            return string.Empty;
        }
    }

    /// <summary>Einträge löschen, ohne dass das wieder als Absage hinaus ginge.</summary>
    private static readonly AsyncLocal<bool> SuppressCleanup = new();

    /// <summary>Die Einträge der übrigen Zeiträume löschen, ohne das anderen zu melden.</summary>
    private static async Task DeleteEntriesAsync(ProfileSession session, MeetingProposal p, IEnumerable<ProposalSlot> slots)
    {
        // Die Aufräum-Rückmeldung der eigenen Löschung darf die Entscheidung nicht wieder streichen.
        SuppressCleanup.Value = true;
        try
        {
            // The sequence is copied first because callers pass a lazy query over p.Slots.
            foreach (ProposalSlot slot in slots.ToList())
            {
                if (await FindEntryAsync(session, p, slot) is { } ev)
                {
                    await session.Items.DeleteEventAsync(ev);
                }
            }
        }
        finally
        {
            // The finally block clears the flag even when a deletion throws. An
            // OnEventDeletedAsync reached from DeleteEventAsync in the same async flow still sees
            // true and returns early.
            SuppressCleanup.Value = false;
        }
    }

    /// <summary>
    /// First tries the stored event id. When the id is set but the event is gone and the proposal
    /// has a calendar, it searches that calendar in the slot's range. It takes a non-all-day,
    /// non-recurring event with exactly the slot's times and a subject that matches ordinally.
    /// </summary>
    private static async Task<CalendarEvent?> FindEntryAsync(ProfileSession session, MeetingProposal p, ProposalSlot slot)
    {
        ItemService items = session.Items;
        if (slot.EventId.Length > 0 && await items.GetEventAsync(slot.EventId) is { } direct)
        {
            return direct;
        }

        if (slot.EventId.Length == 0 || p.CalendarId.Length == 0)
        {
            return null;
        }

        // Den Eintrag am Zeitraum und am Titel suchen.
        string title = p.Subject.Length > 0 ? p.Subject : L.T("");
        return (await items.GetOccurrencesAsync([p.CalendarId], slot.StartUtc, slot.EndUtc))
            .Select(o => o.Event)
            .FirstOrDefault(e => !e.AllDay && e.StartUtc == slot.StartUtc && e.EndUtc == slot.EndUtc
                                 && (e.Recurrence is not { Frequency: not RecurrenceFrequency.None })
                                 && string.Equals(e.Subject, title, StringComparison.Ordinal));
    }

    /// <summary>
    /// Wird der Eintrag eines offenen Vorschlags gelöscht, fällt sein Zeitraum weg. Bleibt kein
    /// Zeitraum übrig, ist der Vorschlag verworfen.
    /// </summary>
    public static async Task OnEventDeletedAsync(ProfileSession session, string eventId)
    {
        // Skips deletions issued by DeleteEntriesAsync and empty ids.
        if (SuppressCleanup.Value || eventId.Length == 0)
        {
            return;
        }

        bool changed = false;
        await MeetingProposalList.UpdateAsync(session.Store, list =>
        {
            foreach (MeetingProposal p in list.Items.Where(p => p.IsOpen && p.Slots.Any(s => s.EventId == eventId)).ToList())
            {
                // Numbering before removal fixes each slot's Index to its original position, so
                // RemovedSlots and ServerIndex keep the server's numbering. Removing the second of
                // three slots records 1, and the third slot keeps Index 2.
                p.NumberSlots();
                foreach (ProposalSlot slot in p.Slots.Where(s => s.EventId == eventId).ToList())
                {
                    if (p.OnServer)
                    {
                        p.RemovedSlots.Add(slot.Index);
                    }

                    p.Slots.Remove(slot);
                }

                // Removing the last slot discards the proposal and marks it deleted.
                if (p.Slots.Count == 0)
                {
                    p.Status = ProposalStatus.Discarded;
                    p.HandledUtc = DateTime.UtcNow;
                    p.Deleted = true;
                }

                changed = true;
            }

            // Deleted proposals that are not on the server are dropped from storage. Server-held
            // ones stay, marked deleted and hidden by Matches.
            list.Items.RemoveAll(p => p.Deleted && !p.OnServer);
        }).ConfigureAwait(false);
        // The server is told only when at least one open proposal held the event.
        if (changed)
        {
            await TellServerAsync(session).ConfigureAwait(false);
        }
    }
}

/// <summary>Ein Zeitraum eines Vorschlags und der Termin, der ihn trägt.</summary>
public sealed class ProposalSlot
{
    public DateTime StartUtc { get; set; }

    public DateTime EndUtc { get; set; }

    /// <summary>Der Eintrag im Kalender, sobald der Vorschlag verschickt ist. Sonst leer.</summary>
    public string EventId { get; set; } = string.Empty;

    /// <summary>Wo der Zeitraum in der Übersicht des Terminvorschlags steht – stabil, auch wenn Zeiträume gelöscht werden.</summary>
    public int Index { get; set; } = -1;

    /// <summary>
    /// Converts the UTC times to local time for display, as used by ConfirmText.
    /// </summary>
    public MeetingSlot Local => new(StartUtc.ToLocalTime(), EndUtc.ToLocalTime());
}

/// <summary>Ein verschickter Terminvorschlag mit seinen Zeiträumen.</summary>
public sealed class MeetingProposal
{
    /// <summary>
    /// The "N" format gives 32 hexadecimal digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    public string Subject { get; set; } = string.Empty;

    public List<Attendee> Attendees { get; set; } = [];

    /// <summary>Der Kalender, in den sich der bestätigte Termin einträgt.</summary>
    public string CalendarId { get; set; } = string.Empty;

    public string Location { get; set; } = string.Empty;

    public string TypeName { get; set; } = string.Empty;

    private OnlineMeetingProvider _online;

    public List<ProposalSlot> Slots { get; set; } = [];

    /// <summary>
    /// Holds the Index values of slots removed from server-held proposals by OnEventDeletedAsync.
    /// </summary>
    public List<int> RemovedSlots { get; set; } = [];

    public ProposalStatus Status { get; set; }

    public DateTime? HandledUtc { get; set; }

    public DateTime? BookedStartUtc { get; set; }

    public bool IsOpen => Status == ProposalStatus.Open;

    /// <summary>Wann der Vorschlag verschickt wurde – ohne Angabe unbekannt.</summary>
    public DateTime? SentUtc { get; set; }

    /// <summary>
    /// Die Anbindung. Fehlt die Angabe, dann kommt sie aus dem Ort des Termins.
    /// </summary>
    public OnlineMeetingProvider Online
    {
        get => OnlineMeetings.OrFromLocation(_online, Location);
        set => _online = value;
    }

    public bool Deleted { get; set; }

    /// <summary>
    /// A slot numbered by NumberSlots keeps its Index. An unnumbered slot falls back to its current
    /// list position, which shifts after removals, or to -1 when it is not in the list.
    /// </summary>
    public int ServerIndex(ProposalSlot slot) => slot.Index >= 0 ? slot.Index : Slots.IndexOf(slot);

    /// <summary>
    /// Only slots without an Index are given one, so repeated calls keep earlier numbers.
    /// </summary>
    public void NumberSlots()
    {
        for (int i = 0; i < Slots.Count; i++)
        {
            if (Slots[i].Index < 0)
            {
                Slots[i].Index = i;
            }
        }
    }

    /// <summary>
    /// Der Vorschlag liegt beim Terminserver: Er verschickt die Kalenderdatei selbst.
    /// </summary>
    public bool OnServer { get; set; }

    /// <summary>Der Server hat den Vorschlag freigegeben.</summary>
    public bool Activated { get; set; }

    /// <summary>Der Server hat die Entscheidung übernommen.</summary>
    public bool ServerHandled { get; set; }

    /// <summary>
    /// To entries become required attendees and Cc entries optional. To is handled first, so a
    /// person on both lists stays required. Addresses without '@' and repeats, compared ignoring
    /// case, are skipped. Addresses and names are trimmed, and a null name becomes empty.
    /// </summary>
    public static List<Attendee> AttendeesFrom(IEnumerable<(string, string)> to, IEnumerable<(string, string)> cc)
    {
        List<Attendee> list = [];
        foreach ((IEnumerable<(string Address, string Name)> people, bool required) in new[] { (to, true), (cc, false) })
        {
            foreach ((string address, string name) in people)
            {
                if (!address.Contains('@') || list.Any(a => a.Address.Equals(address, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                list.Add(new Attendee { Address = address.Trim(), Name = name?.Trim() ?? string.Empty, Required = required });
            }
        }

        return list;
    }
}
