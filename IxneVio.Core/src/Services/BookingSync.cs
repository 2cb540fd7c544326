/*
 * Keeps a booking page on a remote server in step with the local mailbox. It publishes the page
 * settings, uploads busy times from the selected calendars, pulls booking requests and turns them
 * into calendar events, and exchanges meeting-proposal decisions in both directions. PublishAsync
 * registers or updates the page and stores the credentials it gets back. RunAsync is one sync pass
 * that checks the page is still bound to the session's server and then runs work hours, busy
 * upload, requests and proposals in that order. A static gate keeps RunAsync and DecideAsync from
 * overlapping while they load, change and save BookingState, which holds the cursors and the map
 * from request ids to event ids.
 */
using System.Globalization;
using System.Net;
using WelnoTix.Booking;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Gleicht die Buchungsseite mit dem Terminserver und dem Kalender ab: Sichtbare Termine werden als belegte
/// Zeiten nach draußen geschickt, Terminanfragen herein geholt und als Termin im Kalender eingetragen.
/// </summary>
public sealed class BookingSync
{
    public static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);

    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// One slot shared by every instance, so only one RunAsync or DecideAsync pass runs at a time
    /// in the process; both hold it from loading BookingState until saving it.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);
    /// <summary>
    /// Heading used in each event body; for confirmed requests it is prefixed with the localized
    /// "Bestätigte ".
    /// </summary>
    private const string Marker = "Terminanfrage über die Buchungsseite";

    private readonly ProfileSession _session;

    public BookingSync(ProfileSession session)
    {
        _session = session;
    }

    private IMailStore Store => _session.Store;

    /// <summary>
    /// Every call builds a new client for the session's current server URL, and each caller
    /// disposes it with using or finally.
    /// </summary>
    private BookingApiClient CreateClient() => new(_session.BookingServerUrl);

    /// <summary>
    /// Die Buchungsseite ist mit dem Terminserver verbunden, der in den Profileinstellungen eingestellt ist.
    /// </summary>
    public bool IsConnected(BookingSettings settings) => settings.IsConnectedTo(_session.BookingServerUrl);

    /// <summary>
    /// Überträgt die Einstellungen der Seite auf den Server. Ist die Seite dort nicht (mehr) bekannt, mit einem
    /// anderen Server verbunden oder hat sich ihre Adresse geändert, wird sie neu angemeldet und die
    /// Zugangsdaten werden ersetzt.
    /// </summary>
    public async Task PublishAsync(BookingSettings settings, string licenseEmail, string licenseKey,
        CancellationToken ct = default)
    {
        var client = CreateClient();
        try
        {
            // The page language follows the current UI language on every publish and is saved with
            // the settings at the end.
            settings.Page.Language = L.Language;

            var slug = settings.Slug.Trim().ToLowerInvariant();
            // A new registration is forced when the page is bound to another server or when
            // normalizing changed the slug; for example, " Beratung" becomes "beratung", which no
            // longer equals the stored value, so the page is registered under the normalized slug
            // instead of updated.
            var connect = !IsConnected(settings) || !string.Equals(slug, settings.Slug, StringComparison.Ordinal);
            if (!connect)
            {
                try
                {
                    // The normal path updates the page with the stored token; 401 or 404 falls
                    // through to registration, and any other error propagates without saving.
                    await client.UpdateSettingsAsync(slug, settings.Token, settings.Page, ct).ConfigureAwait(false);
                }
                catch (BookingApiException error) when (error.Status is HttpStatusCode.Unauthorized or HttpStatusCode.NotFound)
                {
                    connect = true; // der Server kennt die Seite nicht (mehr)
                }
            }

            if (connect)
            {
                // Whatever slug, token and URL the server returns replace the stored ones.
                // ServerUrl binds the page to this session's server, so IsConnected holds
                // afterwards.
                var account = await client.RegisterAsync(new RegisterPageRequest
                {
                    Slug = slug,
                    Email = licenseEmail,
                    LicenseKey = licenseKey,
                    Settings = settings.Page
                }, ct).ConfigureAwait(false);
                settings.Slug = account.Slug;
                settings.Token = account.Token;
                settings.PageUrl = account.Url;
                settings.ServerUrl = _session.BookingServerUrl;
            }
            // Reached on both paths, so the language change is saved even when only an update was
            // done.
            await settings.SaveAsync(Store).ConfigureAwait(false);
        }
        finally
        {
            client.Dispose();
        }
    }

    /// <summary>Ein Durchlauf des Abgleichs.</summary>
    public async Task RunAsync(CancellationToken ct = default, bool uploadBusy = true)
    {
        // A disabled or never-connected page ends the pass silently, without touching the state.
        var settings = await BookingSettings.LoadAsync(Store).ConfigureAwait(false);
        if (!settings.Enabled || !settings.IsConnected)
            return;
        // The page belongs to a different server than the session uses: no sync is attempted, and
        // only an instruction to reconnect is stored as LastError. This happens before the gate is
        // taken.
        if (!IsConnected(settings))
        {
            var stale = await BookingState.LoadAsync(Store).ConfigureAwait(false);
            stale.LastError = L.T("Der Terminserver wurde auf {0} geändert. Bitte Datei → Terminvereinbarung öffnen und mit OK neu verbinden.", _session.BookingServerUrl);
            await stale.SaveAsync(Store).ConfigureAwait(false);
            return;
        }

        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var state = await BookingState.LoadAsync(Store).ConfigureAwait(false);
            // A slug differing from the one the state was built for starts a fresh state, dropping
            // cursors and the event map of the other page.
            if (state.Slug != settings.Slug)
                state = new BookingState { Slug = settings.Slug };

            try
            {
                using var client = CreateClient();
                // Work hours, optional busy upload, requests, then proposals. A failure in any
                // step skips the rest, but cursor progress already made is still saved below.
                await ApplyWorkHoursAsync(client, settings, ct).ConfigureAwait(false);
                if (uploadBusy)
                {
                    await UploadBusyAsync(client, settings, ct).ConfigureAwait(false);
                    // Set only when the upload was requested and did not throw.
                    state.LastBusyUploadUtc = DateTime.UtcNow;
                }

                // Only requests changed since the cursor are fetched; the cursor is null on the
                // first pass or after a slug change.
                var requests = await client.GetRequestsAsync(
                    settings.Slug, settings.Token, state.RequestsCursorUtc, ct).ConfigureAwait(false);
                foreach (var request in requests)
                {
                    await ApplyAsync(client, settings, state, request, ct).ConfigureAwait(false);
                    // The cursor moves to the newest ModifiedUtc after each applied request. For
                    // requests modified at 10:00, 10:05 and 10:03, it ends at 10:05. A failure
                    // midway keeps the progress made so far.
                    if (state.RequestsCursorUtc is null || request.ModifiedUtc > state.RequestsCursorUtc)
                        state.RequestsCursorUtc = request.ModifiedUtc;
                }
                await SyncProposalsAsync(client, settings, state, ct).ConfigureAwait(false);
                // Cleared only when the whole pass got through.
                state.LastError = string.Empty;
            }
            catch (Exception error) when (error is BookingApiException or HttpRequestException or TaskCanceledException
                                          && !ct.IsCancellationRequested)
            {
                // The catch takes API, network and timeout errors but lets cancellation by the
                // caller propagate. Server errors show their own message, and network errors get a
                // localized "unreachable" prefix. Other exception types leave without saving the
                // state.
                state.LastError = error is BookingApiException
                    ? error.Message
                    : L.T("Der Terminserver ist nicht erreichbar: ") + error.Message;
                Log.Info("Terminvereinbarung: " + state.LastError);
            }

            // Stamped and saved after a successful pass and after a caught failure alike.
            state.LastSyncUtc = DateTime.UtcNow;
            await state.SaveAsync(Store).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Übernimmt die Arbeitszeiten des Postfachs als Buchungszeiten, sofern die Seite keine eigenen hat, und
    /// lädt die Einstellungen der Seite hoch, wenn sich die Zeiten geändert haben.
    /// </summary>
    private async Task ApplyWorkHoursAsync(BookingApiClient client, BookingSettings settings, CancellationToken ct)
    {
        // Mailbox work hours are used only when the page has none of its own, the options define
        // some, and they differ from the page's current hours.
        var options = await AppOptions.LoadAsync(Store).ConfigureAwait(false);
        var hours = WorkHours.Of(options);
        if (settings.HasOwnHours(options) || hours.Count == 0 || WorkHours.Same(settings.Page.Hours, hours))
            return;

        settings.Page.Hours = hours;
        // Uploaded before saving locally; if the upload throws, the local save is skipped and the
        // next pass compares again.
        await client.UpdateSettingsAsync(settings.Slug, settings.Token, settings.Page, ct).ConfigureAwait(false);
        await settings.SaveAsync(Store).ConfigureAwait(false);
        Log.Info("Terminvereinbarung: Buchungszeiten aus der Arbeitszeit übernommen.");
    }

    /// <summary>
    /// Ob eine verbundene Buchungsseite vorhanden ist, und die Terminvorschläge, die ihre Links
    /// brauchen, dort also erst angemeldet werden müssen.
    /// </summary>
    public async Task<bool> OffersProposalLinksAsync()
    {
        var settings = await BookingSettings.LoadAsync(Store).ConfigureAwait(false);
        // Requires the page to be enabled and bound to the session's server.
        return settings.Enabled && IsConnected(settings);
    }

    /// <summary>Meldet einen Terminvorschlag auf der Buchungsseite an und liefert seine Links.</summary>
    public async Task<List<string>> RegisterProposalAsync(MeetingProposal proposal, CancellationToken ct = default)
    {
        var settings = await BookingSettings.LoadAsync(Store).ConfigureAwait(false);
        using var client = CreateClient();
        // Each slot is sent with proposal.ServerIndex, the same index used when deciding and when
        // matching a booked index. Online is an empty string when there is no provider.
        var links = await client.UploadProposalAsync(settings.Slug, settings.Token, proposal.Id, new ProposalUpload
        {
            Subject = proposal.Subject,
            Location = proposal.Location,
            TypeName = proposal.TypeName,
            Online = proposal.Online == OnlineMeetingProvider.None ? string.Empty : OnlineMeetings.Name(proposal.Online),
            Slots = proposal.Slots.Select(s => new ProposalSlotInfo
            {
                Index = proposal.ServerIndex(s),
                StartUtc = s.StartUtc,
                EndUtc = s.EndUtc
            }).ToList()
        }, ct).ConfigureAwait(false);
        return links.Links;
    }

    /// <summary>
    /// Meldet die Entscheidungen, die in der Anwendung gefallen sind – Vorschlag versendet, Zeiten entfernt,
    /// Vorschlag bestätigt oder abgelehnt – an den Server nach.
    /// </summary>
    public async Task PushProposalDecisionsAsync(CancellationToken ct = default)
    {
        var settings = await BookingSettings.LoadAsync(Store).ConfigureAwait(false);
        // Disabled or not connected to the session's server means nothing is pushed.
        if (!settings.Enabled || !IsConnected(settings))
            return;
        using var client = CreateClient();
        await PushProposalDecisionsAsync(client, settings, ct).ConfigureAwait(false);
    }

    private async Task PushProposalDecisionsAsync(BookingApiClient client, BookingSettings settings, CancellationToken ct)
    {
        var list = await MeetingProposalList.LoadAsync(Store).ConfigureAwait(false);
        // Selects proposals known to the server that are open and sent but not yet activated, or
        // open with removed slots, or closed but not yet reported. A confirmed proposal with
        // ServerHandled false, for example, is picked to send its decision.
        var pending = list.Items.Where(p => p.OnServer
            && ((p.IsOpen && ((p.SentUtc is not null && !p.Activated) || p.RemovedSlots.Count > 0))
                || (!p.IsOpen && !p.ServerHandled))).ToList();
        foreach (var proposal in pending)
        {
            var activated = false;
            // A snapshot, so only these indexes are cleared from the stored item later; slots
            // removed meanwhile stay for the next pass.
            var removed = proposal.RemovedSlots.ToList();
            try
            {
                // Each removal ignores 404, so a slot already gone on the server still counts as
                // removed.
                if (proposal.IsOpen)
                    foreach (var index in removed)
                        try { await client.RemoveProposalSlotAsync(settings.Slug, settings.Token, proposal.Id, index, ct).ConfigureAwait(false); }
                        catch (BookingApiException error) when (error.Status == HttpStatusCode.NotFound) { /* dort schon nicht (mehr) vorhanden */ }

                if (proposal.IsOpen)
                {
                    if (proposal.SentUtc is not null && !proposal.Activated)
                    {
                        // Set before the call, so a 404 for the proposal still records it as
                        // activated. Any other error leaves the whole loop before the stored list
                        // is updated.
                        activated = true;
                        await client.ActivateProposalAsync(settings.Slug, settings.Token, proposal.Id, new ProposalActivation
                        {
                            Subject = proposal.Subject,
                            Attendees = proposal.Attendees.Select(a => new ProposalAttendee
                            {
                                Address = a.Address,
                                Name = a.Name,
                                Required = a.Required
                            }).ToList()
                        }, ct).ConfigureAwait(false);
                    }
                }
                else
                {
                    // Bestätigt: die gebuchte Zeit melden und benachrichtigen; sonst ohne Zeit abschließen.
                    var subject = proposal.Status == ProposalStatus.Confirmed
                        ? proposal.Slots.FirstOrDefault(s => s.StartUtc == proposal.BookedStartUtc)
                        : null;
                    // SlotIndex is null and Notify false when the proposal was not confirmed or
                    // its booked start matches no slot.
                    await client.DecideProposalAsync(settings.Slug, settings.Token, proposal.Id, new ProposalDecision
                    {
                        SlotIndex = subject is null ? null : proposal.ServerIndex(subject),
                        Notify = subject is not null
                    }, ct).ConfigureAwait(false);
                }
            }
            catch (BookingApiException error) when (error.Status == HttpStatusCode.NotFound)
            {
                /* Der Server kennt den Vorschlag nicht – nichts mehr abzugleichen. */
            }

            // The changes go into a freshly loaded list, keeping edits made since the snapshot was
            // read. A 404 also reaches this point, so the proposal is then treated as done.
            await MeetingProposalList.UpdateAsync(Store, current =>
            {
                foreach (var item in current.Items.Where(p => p.Id == proposal.Id))
                {
                    if (proposal.IsOpen)
                    {
                        item.Activated |= activated;
                        item.RemovedSlots.RemoveAll(removed.Contains);
                    }
                    else
                        item.ServerHandled = true;
                }
                // Proposals deleted locally disappear only once the server has been told about
                // them.
                current.Items.RemoveAll(p => p.Deleted && p.ServerHandled);
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Meldet die eigenen Entscheidungen nach und holt die Terminvorschläge von der Buchungsseite: Per Link
    /// gebuchte, noch offene Vorschläge werden mit der gebuchten Zeit bestätigt.
    /// </summary>
    private async Task SyncProposalsAsync(BookingApiClient client, BookingSettings settings,
        BookingState state, CancellationToken ct)
    {
        // Local decisions go out before server changes are read.
        await PushProposalDecisionsAsync(client, settings, ct).ConfigureAwait(false);

        // Without a cursor, proposals changed in the last 60 days are fetched.
        var proposals = await client.GetProposalsAsync(
            settings.Slug, settings.Token, state.ProposalsCursorUtc ?? DateTime.UtcNow.AddDays(-60), ct).ConfigureAwait(false);
        foreach (var info in proposals)
        {
            // Only link bookings that carry a slot index are confirmed, and only when the local
            // proposal is still open and has a slot whose server index matches. Unknown ids or
            // indexes are skipped, but the cursor still advances.
            if (info.State == ProposalState.Booked && info.BookedVia == "Link" && info.BookedIndex is { } bookedIndex)
            {
                // Read again for every booked entry instead of once for the loop.
                var list = await MeetingProposalList.LoadAsync(Store).ConfigureAwait(false);
                var proposal = list.Items.FirstOrDefault(p => p.Id == info.Id);
                var slot = proposal?.Slots.FirstOrDefault(s => proposal.ServerIndex(s) == bookedIndex);
                if (proposal is not null && proposal.IsOpen && slot is not null)
                {
                    await MeetingProposalActions.ConfirmAsync(_session, proposal, slot, false).ConfigureAwait(false);
                    Log.Info($"Terminvereinbarung: Terminvorschlag „{proposal.Subject}“ per Link gebucht");
                }
            }
            if (state.ProposalsCursorUtc is null || info.ModifiedUtc > state.ProposalsCursorUtc)
                state.ProposalsCursorUtc = info.ModifiedUtc;
        }
    }

    /// <summary>Schickt eine Zugangsanfrage an den Terminserver.</summary>
    public async Task<AccessRequestResult> RequestAccessAsync(AccessRequest request, CancellationToken ct = default)
    {
        using var client = CreateClient();
        // The access request is sent in the current UI language.
        request.Language = L.Language;
        return await client.RequestAccessAsync(request, ct).ConfigureAwait(false);
    }

    /// <summary>Mögliche Adressen aus dem Namen und der E-Mail-Adresse liefern.</summary>
    public async Task<List<SlugSuggestion>> GetSlugSuggestionsAsync(string name, string email,
        CancellationToken ct = default)
    {
        using var client = CreateClient();
        return await client.GetSlugSuggestionsAsync(name, email, ct).ConfigureAwait(false);
    }

    /// <summary>Alle Buchungen und Anfragen aus der Buchungsseite.</summary>
    public async Task<List<BookingRequestInfo>> GetRequestsAsync(CancellationToken ct = default)
    {
        var settings = await BookingSettings.LoadAsync(Store).ConfigureAwait(false);
        // Does not look at Enabled; only a page bound to another server yields an empty list.
        if (!IsConnected(settings))
            return new List<BookingRequestInfo>();
        using var client = CreateClient();
        // A null cursor asks for all requests rather than only recent changes.
        return await client.GetRequestsAsync(settings.Slug, settings.Token, null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Bestätigt eine Anfrage auf der Buchungsseite oder lehnt sie ab (<paramref name="confirm"/> = false)
    /// und überträgt das Ergebnis in den Kalender.
    /// </summary>
    public async Task<BookingRequestInfo> DecideAsync(string requestId, bool confirm, string note,
        CancellationToken ct = default)
    {
        var settings = await BookingSettings.LoadAsync(Store).ConfigureAwait(false);
        // Checked before taking the gate, so a page bound to another server fails at once.
        if (!IsConnected(settings))
            throw new InvalidOperationException(
                L.T("Die Buchungsseite ist nicht (mehr) mit dem eingestellten Terminserver verbunden."));
        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            using var client = CreateClient();
            // The server decides first, and its returned request is then applied to the calendar
            // and the state saved inside the gate, so this cannot interleave with a sync pass.
            var result = await client.DecideAsync(settings.Slug, settings.Token, requestId,
                new BookingDecision { Confirm = confirm, Note = note }, ct).ConfigureAwait(false);
            var state = await BookingState.LoadAsync(Store).ConfigureAwait(false);
            if (state.Slug != settings.Slug)
                state = new BookingState { Slug = settings.Slug };
            await ApplyAsync(client, settings, state, result, ct).ConfigureAwait(false);
            await state.SaveAsync(Store).ConfigureAwait(false);
            return result;
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>Schickt die sichtbaren Termine als belegte Zeiten zum Server.</summary>
    private async Task UploadBusyAsync(BookingApiClient client, BookingSettings settings, CancellationToken ct)
    {
        var from = DateTime.UtcNow.Date;
        // The window runs from today's UTC midnight for MaxDaysAhead, clamped to 1..400, plus two
        // days. A value of 30 gives 32 days, 0 gives 3, and 1000 gives 402.
        var to = from.AddDays(Math.Clamp(settings.Page.MaxDaysAhead, 1, 400) + 2);

        var folders = await _session.Items.GetFoldersAsync(FolderKind.Calendar).ConfigureAwait(false);
        // Keeps only selected ids that still exist as calendar folders, so ids of removed
        // calendars drop out.
        var calendarIds = folders
            .Where(f => settings.CalendarIds.Contains(f.Id))
            .Select(f => f.Id)
            .ToList();

        var occurrences = await _session.Items.GetOccurrencesAsync(calendarIds, from, to).ConfigureAwait(false);
        // Occurrences shown as Free are skipped, and blocks whose end is not after their start are
        // dropped.
        var blocks = occurrences
            .Where(o => o.Event.ShowAs != ShowAs.Free) // „Frei" bindet keine Zeit
            .Select(o => new BusyBlock
            {
                StartUtc = BlockUtc(o.LocalStart, o.Event.AllDay),
                EndUtc = BlockUtc(o.LocalEnd, o.Event.AllDay)
            })
            .Where(b => b.EndUtc > b.StartUtc)
            .ToList();

        await client.UploadBusyAsync(settings.Slug, settings.Token, new BusyUpload
        {
            FromUtc = from,
            ToUtc = to,
            Blocks = blocks
        }, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// All-day times are cut to local midnight before conversion. In UTC+1, an all-day event on the
    /// 3rd starts at 23:00 UTC on the 2nd. Timed values of unspecified kind are treated as local by
    /// ToUniversalTime.
    /// </summary>
    private static DateTime BlockUtc(DateTime local, bool allDay) =>
        (allDay ? DateTime.SpecifyKind(local.Date, DateTimeKind.Local) : local).ToUniversalTime();

    /// <summary>
    /// Überträgt eine vom Server gemeldete Entscheidung ins eigene Postfach
    /// (<paramref name="state"/> wird dabei ergänzt, aber nicht gespeichert – das macht der Aufrufer).
    /// </summary>
    private async Task ApplyAsync(BookingApiClient client, BookingSettings settings, BookingState state,
        BookingRequestInfo request, CancellationToken ct)
    {
        // The event recorded in the state wins over the one the server reports; an empty id means
        // none is known.
        var eventId = state.Events.TryGetValue(request.Id, out var recorded)
            ? recorded
            : request.ClientEventId;

        var ev = eventId.Length > 0 ? await _session.Items.GetEventAsync(eventId).ConfigureAwait(false) : null;

        switch (request.Status)
        {
            case BookingStatus.Pending:
            case BookingStatus.Confirmed:
                var confirmed = request.Status == BookingStatus.Confirmed;
                if (ev is null)
                {
                    // A known id without an event means it was deleted locally, so it is not
                    // recreated. Requests already ended are not entered either.
                    if (eventId.Length > 0 || request.EndUtc < DateTime.UtcNow)
                        return; // wurde gelöscht, oder der Termin liegt schon in der Vergangenheit
                    var calendar = await _session.Items.GetDefaultCalendarAsync(
                        settings.AccountId.Length > 0 ? settings.AccountId : null).ConfigureAwait(false);
                    // Status OK only wraps the message as a BookingApiException, so RunAsync
                    // records it as LastError.
                    if (calendar is null)
                        throw new BookingApiException(L.T("Kein Kalender für neue Termine gefunden."), HttpStatusCode.OK, "");
                    ev = new CalendarEvent
                    {
                        AccountId = calendar.AccountId,
                        FolderId = calendar.Id,
                        StartUtc = DateTime.SpecifyKind(request.StartUtc, DateTimeKind.Utc),
                        EndUtc = DateTime.SpecifyKind(request.EndUtc, DateTimeKind.Utc),
                        ReminderMinutes = (await AppOptions.LoadAsync(Store).ConfigureAwait(false)).DefaultReminderMinutes
                    };
                    Describe(ev, request, confirmed);
                    await _session.Items.SaveEventAsync(ev).ConfigureAwait(false);
                    // Recorded before reporting to the server. A failed report is only logged, so
                    // the next pass finds the event instead of creating a second one.
                    state.Events[request.Id] = ev.Id;
                    try
                    {
                        await client.MarkEnteredAsync(settings.Slug, settings.Token, request.Id, ev.Id, ct).ConfigureAwait(false);
                    }
                    catch (BookingApiException error)
                    {
                        Log.Info("Terminvereinbarung: eingetragen melden: " + error.Message);
                    }
                }
                else if (confirmed && (ev.ShowAs == ShowAs.Tentative || ev.Subject.StartsWith("Vorbehalt: ", StringComparison.Ordinal)))
                {
                    Describe(ev, request, confirmed);
                    await _session.Items.SaveEventAsync(ev).ConfigureAwait(false);
                    state.Events[request.Id] = ev.Id;
                }
                break;

            default: // storniert, abgelehnt, vom Server entfernt
                if (ev is not null)
                    await _session.Items.DeleteEventAsync(ev).ConfigureAwait(false);
                // The id is kept after deletion, so a later Pending or Confirmed report finds a
                // known id without an event and does not recreate it.
                if (eventId.Length > 0)
                    state.Events[request.Id] = eventId;
                break;
        }
    }

    private static void Describe(CalendarEvent ev, BookingRequestInfo request, bool confirmed)
    {
        // With a customer subject there is no prefix. Otherwise unconfirmed events get "Vorbehalt:
        // ", which the confirmation check in ApplyAsync looks for.
        ev.Subject = request.Subject.Length > 0
            ? $"{request.Subject} – {request.CustomerName}"
            : $"{(confirmed ? string.Empty : "Vorbehalt: ")}{request.TypeName} – {request.CustomerName}";
        ev.ShowAs = confirmed ? ShowAs.Busy : ShowAs.Tentative;
        // Location and online provider are filled only when empty, keeping values the user set.
        if (ev.Location.Length == 0)
            ev.Location = request.Location.Length > 0 ? request.Location : request.Online;
        if (ev.OnlineMeetingProvider == OnlineMeetingProvider.None)
            ev.OnlineMeetingProvider = OnlineMeetings.FromName(request.Online);

        // The creation time is shown in the fixed culture's short date-and-time pattern.
        var received = request.CreatedUtc.ToLocalTime().ToString("g", CultureInfo.GetCultureInfo("de-AT"));
        var rows = new List<string>
        {
            $"<p><b>{Html(confirmed ? L.T("Bestätigte ") + Marker : Marker)}</b> ({Html(received)})</p>",
            "<table>",
            Row(L.T("Terminart"), request.TypeName),
            Row("Name", request.CustomerName),
            $"<tr><td>E-Mail</td><td><a href=\"mailto:{Html(request.CustomerEmail)}\">{Html(request.CustomerEmail)}</a></td></tr>"
        };
        if (request.CustomerPhone.Length > 0)
            rows.Add(Row(L.T("Telefon"), request.CustomerPhone));
        if (request.Subject.Length > 0)
            rows.Add(Row(L.T("Betreff"), request.Subject));
        // The online name decides between remote support and online; "on site" appears only when
        // there is a location and no online name.
        if (request.Online.Length > 0)
            rows.Add(Row(L.T("Art"), RemoteSupport.IsTool(request.Online)
                ? L.T("Fernwartung ({0})", request.Online)
                : L.T("Online ({0})", request.Online)));
        else if (request.Location.Length > 0)
            rows.Add(Row(L.T("Art"), L.T("Vor Ort")));
        // Ort is added unless the location just repeats the online name.
        if (request.Location.Length > 0 && request.Location != request.Online)
            rows.Add(Row(L.T("Ort"), request.Location));
        if (request.Message.Length > 0)
            rows.Add(Row(L.T("Nachricht"), request.Message));
        if (request.DecisionNote.Length > 0)
            rows.Add(Row(L.T("Antwort"), request.DecisionNote));
        rows.Add("</table>");
        if (!confirmed)
            rows.Add("<p>Bestätigen oder ablehnen: Datei → Terminanfragen.</p>");
        ev.BodyHtml = string.Join(Environment.NewLine, rows);
    }

    /// <summary>
    /// pre-wrap keeps the line breaks of multi-line values such as the customer message.
    /// </summary>
    private static string Row(string label, string value) =>
        $"<tr><td>{Html(label)}</td><td style=\"white-space:pre-wrap\">{Html(value)}</td></tr>";

    private static string Html(string text) => WebUtility.HtmlEncode(text);
}
