/*
 * Downloads message bodies and mirrors Graph calendars and their events into the local store. The
 * body download takes a limited, newest-first batch of messages that still lack a body inside the
 * account's offline window and saves the raw MIME of each one. Calendar sync lists a mailbox's
 * calendars, reconciles them with the local folders, and then syncs each calendar's events over
 * one shared date range. Event sync compares change keys and never touches items with pending
 * local changes. The on-demand fetch reuses that event path, and the search pages through index
 * hits and resolves each one to its full event.
 */
using System.Net;
using System.Text.Json;

using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

// Body-Download und Graph-Kalender.
public sealed partial class GraphConnector
{
    /// <summary>
    /// Each call handles at most BodiesPerRound messages, newest first, so a large backlog is
    /// worked off over several calls.
    /// </summary>
    private static async Task DownloadBodiesAsync(GraphHttp http, SyncContext ctx, CancellationToken ct)
    {
        List<FolderItem> local = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        // Maps folder id to mailbox, both to skip group-mailbox messages and to build each
        // request's root. ToDictionary throws if two local folders share an Id.
        Dictionary<string, string> mailboxOf = local.ToDictionary(f => f.Id, f => f.Mailbox);
        List<MailItem> pending = await ctx.Store.QueryAsync<MailItem>(
            Collections.Messages,
            StoreQuery.By("AccountId", ctx.Account.Id)
                .Where("BodyAvailable", false)
                // Group mailboxes are left out here, so their messages never fill the round.
                .WhereIn("FolderId", local.Where(f => !IsGroupMailbox(f.Mailbox)).Select(f => f.Id))
                // Nur Nachrichten ab der Offline-Grenze des Kontos.
                .Where("ReceivedUtc", QueryOp.Ge, ctx.OfflineSinceUtc)
                .OrderByDesc("ReceivedUtc").Limit(BodiesPerRound)).ConfigureAwait(false);
        int done = 0;
        // `$value` liefert die rohe MIME-Nachricht. Nachrichten aus Gruppenpostfaechern werden
        //  uebersprungen.
        foreach (MailItem item in pending.Where(p => p.RemoteId != null && !IsGroupMailbox(mailboxOf.GetValueOrDefault(p.FolderId))))
        {
            ct.ThrowIfCancellationRequested();
            // Checking before every message lets a pause take effect between single downloads.
            await ctx.CheckpointAsync(ct).ConfigureAwait(false);   // Pausieren mitten im Body-Download
            // The counter counts only non-group messages, and the total is pending.Count, which
            // already excludes group messages.
            ctx.Report(L.T("{0}: Nachrichten laden ({1} von {2})", ctx.Account.DisplayName, ++done, pending.Count));
            try
            {
                // Falls back to an empty mailbox when the message's folder is not in the local
                // folder map.
                byte[] bytes = await http.GetBytesAsync(
                    $"{Root(mailboxOf.GetValueOrDefault(item.FolderId) ?? string.Empty)}/messages/{Escape(item.RemoteId!)}/$value", ct).ConfigureAwait(false);
                await MessageMapper.SaveBodyAsync(ctx.Store, item, bytes).ConfigureAwait(false);
            }
            catch (GraphException e) when (e.Status == HttpStatusCode.NotFound)
            {
                // Auf dem Server nicht mehr vorhanden.
            }
        }
    }

    #region Kalender

    // Gleicht einen Ordner aus dem Server-Listing mit dem lokalen Bestand ab; neue oder geaenderte
    //  Ordner landen in `changed`.
    private static async Task<FolderItem> EnsureFolderAsync(IMailStore store, List<FolderItem> local,
        MailAccount account, FolderKind kind, string remoteId, string name, int color, List<FolderItem> changed,
        string mailbox = "")
    {
        // The match needs kind, remote id and mailbox, so the same remote id in two mailboxes
        // yields two separate folders.
        FolderItem folder = local.FirstOrDefault(f => f.Kind == kind && f.RemoteId == remoteId && f.Mailbox == mailbox);
        if (folder is null)
        {
            folder = new FolderItem { AccountId = account.Id, Kind = kind, RemoteId = remoteId, Name = name, Color = color, Mailbox = mailbox };
            // Adding to `local` lets later lookups in the same pass, and
            // RemoveMissingFoldersAsync, see the new folder.
            local.Add(folder);
            changed.Add(folder);
        }
        else if (folder.Name != name || (color != 0 && folder.Color != color))
        {
            folder.Name = name;
            if (color != 0)
                folder.Color = color;
            changed.Add(folder);
        }
        await Task.CompletedTask.ConfigureAwait(false);
        return folder;
    }
    // Ordner und deren Inhalt, die das Server-Listing nicht mehr nennt, werden geloescht.
    private static async Task RemoveMissingFoldersAsync<T>(IMailStore store, List<FolderItem> local,
        FolderKind kind, HashSet<string> remoteIds, CollectionDef<T> items, string mailbox = "")
        where T : StoreItem
    {
        // Only folders of this kind and mailbox that have a RemoteId are candidates, so folders
        // without a RemoteId are never removed here. A folder's items are deleted before the
        // folder itself.
        foreach (FolderItem gone in local.Where(f => f.Kind == kind && f.Mailbox == mailbox
            && f.RemoteId != null && !remoteIds.Contains(f.RemoteId)).ToList())
        {
            await store.DeleteManyAsync(items, StoreQuery.By("FolderId", gone.Id), gone.Id).ConfigureAwait(false);
            await store.DeleteAsync(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
        }
    }

    // Graph liefert die Kalenderfarbe als "#RRGGBB" — im Store stehen ARGB-Farben mit voller Deckkraft.
    private static int ParseColor(string hex) =>
        hex.Length == 7 && hex[0] == '#' && int.TryParse(hex.AsSpan(1), System.Globalization.NumberStyles.HexNumber,
            System.Globalization.CultureInfo.InvariantCulture, out int value) ? unchecked((int)(0xFF000000 | (uint)value)) : 0;

    /// <summary>
    /// An empty mailbox stands for the account's own mailbox. It is the only case that can mark a
    /// default calendar or sync reminder state.
    /// </summary>
    private static async Task SyncCalendarsAsync(GraphHttp http, SyncContext ctx, string mailbox, CancellationToken ct)
    {
        IMailStore store = ctx.Store;
        List<FolderItem> local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        List<JsonElement> calendars = await http.GetAllAsync(
            $"{Root(mailbox)}/calendars?$select=id,name,hexColor,isDefaultCalendar,canEdit", ct).ConfigureAwait(false);

        List<FolderItem> changed = [];
        List<FolderItem> folders = [];
        foreach (JsonElement calendar in calendars)
        {
            // The default calendar always gets the fixed name "Kalender", whatever the server
            // calls it.
            string remoteName = Bool(calendar, "isDefaultCalendar") ? "Kalender" : Str(calendar, "name");
            // For example, calendar "Urlaub" in mailbox "X" is stored as "Urlaub (X)", which keeps
            // names apart across mailboxes.
            string name = mailbox.Length == 0 ? remoteName : $"{remoteName} ({mailbox})";
            FolderItem folder = await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Calendar,
                Str(calendar, "id"), name, ParseColor(Str(calendar, "hexColor")), changed, mailbox).ConfigureAwait(false);
            bool isDefault = mailbox.Length == 0 && Bool(calendar, "isDefaultCalendar");
            bool readOnly = !Bool(calendar, "canEdit");
            if (folder.IsDefault != isDefault || folder.ReadOnly != readOnly)
            {
                folder.IsDefault = isDefault;
                folder.ReadOnly = readOnly;
                // EnsureFolderAsync may already have listed the folder, and the Contains check
                // stops it from being upserted twice.
                if (!changed.Contains(folder))
                    changed.Add(folder);
            }
            folders.Add(folder);
        }
        // Flag changes made after EnsureFolderAsync are written in this single upsert, together
        // with new and renamed folders.
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
        // The id set comes from the full listing, so calendars gone on the server lose their
        // folder and all of its events.
        await RemoveMissingFoldersAsync(store, local, FolderKind.Calendar,
            [.. calendars.Select(c => Str(c, "id"))], Collections.Events, mailbox).ConfigureAwait(false);

        (DateTime from, DateTime to) = OfflineWindow.CalendarRange(ctx.Account, DateTime.UtcNow);
        foreach (FolderItem folder in folders)
        {
            ct.ThrowIfCancellationRequested();
            await SyncEventsAsync(http, ctx, folder, from, to, false, ct).ConfigureAwait(false);
        }
        if (mailbox.Length == 0)
            await SyncReminderStateAsync(http, ctx, folders, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Group mailboxes are addressed through their single /calendar, and the folder's RemoteId is
    /// not used there.
    /// </summary>
    private static string CalendarPath(FolderItem folder) =>
        IsGroupMailbox(folder.Mailbox) ? $"{Root(folder.Mailbox)}/calendar" : $"{Root(folder.Mailbox)}/calendars/{Escape(folder.RemoteId!)}";

    /// <summary>
    /// Events without a RemoteId are left out, so they are never matched to server data and never
    /// deleted by SyncEventsAsync.
    /// </summary>
    private static async Task<Dictionary<string, CalendarEvent>> ExistingEventsAsync(IMailStore store, FolderItem folder)
    {
        // Bei doppelten RemoteIds gilt der erste Eintrag.
        return (await store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false)).Where(e => e.RemoteId != null)
            .GroupBy(e => e.RemoteId!).ToDictionary(g => g.Key, g => g.First());
    }

    // Uebernimmt die calendarView-Ereignisse in den lokalen Bestand; liefert die lokalen IDs und
    //  die gesehenen RemoteIds.
    private static async Task<(List<string> Ids, HashSet<string> Seen)> SaveEventsAsync(SyncContext ctx, FolderItem folder,
        IEnumerable<JsonElement> events, Dictionary<string, CalendarEvent> existing, bool onDemand, DateTime now)
    {
        List<CalendarEvent> rows = [];
        List<string> ids = [];
        HashSet<string> seen = [];
        foreach (JsonElement e in events)
        {
            string remoteId = Str(e, "id");
            // A remote id that appears twice in the listing is processed only once.
            if (!seen.Add(remoteId))
                continue;
            existing.TryGetValue(remoteId, out CalendarEvent? item);
            // True for new events and for those whose changeKey differs from the stored one.
            bool changedUpstream = item is null || item.RemoteChangeKey != Str(e, "changeKey");
            // Pending local changes always win. In a regular sync an unchanged event is skipped,
            // but an on-demand sync still rewrites it to stamp LoadedUtc.
            if (item is not null && (ctx.ItemsWithPendingChanges.Contains(item.Id) || (!changedUpstream && !onDemand)))
            {
                ids.Add(item.Id);   // unveraendert oder lokal noch offen
                continue;
            }
            bool isNew = item is null;
            item ??= new CalendarEvent { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = remoteId };
            // With an unchanged changeKey during an on-demand fetch, only LoadedUtc is updated.
            if (changedUpstream)
                ApplyEvent(item, e);
            // New events always ran ApplyEvent first, so StartUtc, Subject and the ids that
            // CarryReminderState compares are already filled.
            if (isNew)
                CarryReminderState(item, existing.Values);
            if (onDemand)
                item.LoadedUtc = now;
            rows.Add(item);
            // Skipped events are still added, so the result lists every local id the server
            // returned for the window.
            ids.Add(item.Id);
        }
        await ctx.Store.UpsertManyAsync(Collections.Events, rows).ConfigureAwait(false);
        return (ids, seen);
    }
    /// <summary>
    /// Uebernimmt fuer ein neu angelegtes Ereignis den Erinnerungsstand (verworfen/zurueckgestellt)
    /// eines vorhandenen Eintrags mit anderer RemoteId, gleichem Start und gleicher iCalUId,
    /// gleicher Serie oder gleichem Betreff.
    /// </summary>
    private static void CarryReminderState(CalendarEvent item, IEnumerable<CalendarEvent> existing)
    {
        // Searches only the events of this folder that were loaded before the pass. The first
        // match wins, and a same-start event with an equal Subject is enough, even without
        // matching ids.
        CalendarEvent? old = existing.FirstOrDefault(x => x.RemoteId != item.RemoteId
            && x.StartUtc == item.StartUtc
            && (x.ReminderDismissedUntilUtc is not null || x.SnoozedUntilUtc is not null)
            && ((item.ICalUid.Length > 0 && x.ICalUid == item.ICalUid)
                || (item.SeriesMasterRemoteId.Length > 0 && x.SeriesMasterRemoteId == item.SeriesMasterRemoteId)
                || x.Subject == item.Subject));
        if (old is null)
            return;
        // `??=` keeps any value the event already has and fills only missing ones.
        item.ReminderDismissedUntilUtc ??= old.ReminderDismissedUntilUtc;
        item.SnoozedUntilUtc ??= old.SnoozedUntilUtc;
    }

    private static async Task<List<string>> SyncEventsAsync(GraphHttp http, SyncContext ctx, FolderItem folder,
        DateTime from, DateTime to, bool onDemand, CancellationToken ct)
    {
        IMailStore store = ctx.Store;
        // The format writes the DateTime unchanged with a literal Z, so `from` and `to` must
        // already be UTC.
        List<JsonElement> events = await http.GetAllAsync(
            FormattableString.Invariant($"{CalendarPath(folder)}/calendarView?startDateTime={from:yyyy-MM-ddTHH:mm:ssZ}&endDateTime={to:yyyy-MM-ddTHH:mm:ssZ}") +
            $"&$top=250&$select={EventSelect}", ct).ConfigureAwait(false);

        // Loaded after the server fetch, so the comparison uses the store's state just before
        // saving.
        Dictionary<string, CalendarEvent> existing = await ExistingEventsAsync(store, folder).ConfigureAwait(false);
        DateTime now = DateTime.UtcNow;
        (List<string> ids, HashSet<string> seen) = await SaveEventsAsync(ctx, folder, events, existing, onDemand, now).ConfigureAwait(false);

        // Lokale Ereignisse im abgefragten Fenster, die der Server nicht mehr liefert, werden geloescht.
        //  Beim regulaeren Sync bleiben vor dem Fenster beginnende Serien, die noch hineinreichen, und
        //  bei Bedarf nachgeladene Ereignisse fuer `LoadedEventsKeep` erhalten.
        DateTime keepLoadedAfter = now - LoadedEventsKeep;
        // Worked case for a regular sync with a window from day 10 to day 40. An unseen event
        // starting on day 5 whose SeriesEndUtc is day 12 is kept, because it starts before `from`
        // but still reaches into the window. If SeriesEndUtc is day 8 and LoadedUtc is within
        // LoadedEventsKeep, it is also kept; otherwise it is deleted. An on-demand fetch deletes
        // only unseen events that overlap the window, and it has no such exception.
        foreach ((string remoteId, CalendarEvent other) in existing)
            if (!seen.Contains(remoteId) && !ctx.ItemsWithPendingChanges.Contains(other.Id) &&
                    (onDemand
                        ? other.StartUtc < to && other.SeriesEndUtc > from
                        : other.StartUtc <= to) &&
                    !(!onDemand && other.StartUtc < from &&
                        (other.SeriesEndUtc >= from || other.LoadedUtc > keepLoadedAfter)))
                await store.DeleteAsync(Collections.Events, other.Id, folder.Id).ConfigureAwait(false);
        return ids;
    }

    /// <summary>
    /// Laedt die Ereignisse der angegebenen Kalender im Zeitraum bei Bedarf nach. Kalender ohne
    /// Zugriff oder nicht mehr vorhandene werden uebersprungen.
    /// </summary>
    public async Task<List<string>> FetchEventsAsync(IReadOnlyList<FolderItem> calendars, DateTime fromUtc, DateTime toUtc,
        SyncContext ctx, CancellationToken ct)
    {
        // Results of all calendars are joined in order. A calendar that is forbidden or not found
        // is skipped, while any other error stops the whole fetch.
        GraphHttp http = Http(ctx);
        List<string> ids = [];
        foreach (FolderItem calendar in calendars)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                ids.AddRange(await SyncEventsAsync(http, ctx, calendar, fromUtc, toUtc, true, ct).ConfigureAwait(false));
            }
            catch (GraphException e) when (e.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
            {
            }
        }
        return ids;
    }

    /// <summary>
    /// Sucht ueber Graphs Exchange-Suche (`POST /search/query`) Ereignisse nach `text` und sammelt
    /// die Treffer aus den angegebenen Kalendern in `found`. Liefert true, wenn `max` erreicht wurde.
    /// </summary>
    private static async Task<bool> SearchIndexAsync(GraphHttp http, List<FolderItem> calendars, string text, int max,
        List<(FolderItem Calendar, JsonElement Event)> found, CancellationToken ct)
    {
        // Calendars with the same RemoteId collapse to the first one. The map links each hit's
        // calendar id back to a local folder.
        Dictionary<string, FolderItem> byRemoteId = calendars.GroupBy(f => f.RemoteId!)
            .ToDictionary(g => g.Key, g => g.First());
        // Double quotes are removed from the text before it is sent as the query string.
        string query = text.Replace("\"", string.Empty);
        // The loop has no exit condition of its own and ends only through the returns below.
        for (int from = 0; ; from += SearchPageSize)
        {
            var body = new System.Text.Json.Nodes.JsonObject
            {
                ["requests"] = new System.Text.Json.Nodes.JsonArray(new System.Text.Json.Nodes.JsonObject
                {
                    ["entityTypes"] = new System.Text.Json.Nodes.JsonArray("event"),
                    ["query"] = new System.Text.Json.Nodes.JsonObject
                    {
                        ["queryString"] = query,
                    },
                    ["from"] = from,
                    ["size"] = SearchPageSize,
                }),
            };
            using JsonDocument? doc = await http.SendAsync(HttpMethod.Post, "/search/query", body, ct).ConfigureAwait(false);
            // A null response ends the search with false.
            if (doc is null)
                return false;
            List<string> hitIds = [];
            bool moreAvailable = false;
            if (doc.RootElement.TryGetProperty("value", out JsonElement value))
                foreach (JsonElement container in value.EnumerateArray().SelectMany(r =>
                    r.TryGetProperty("hitsContainers", out JsonElement c) ? c.EnumerateArray() : []))
                {
                    // More pages are requested if any hits container reports further results.
                    moreAvailable |= Bool(container, "moreResultsAvailable");
                    if (container.TryGetProperty("hits", out JsonElement hits))
                        hitIds.AddRange(hits.EnumerateArray().Select(h => Str(h, "hitId")).Where(id => id.Length > 0));
                }
            foreach (string hitId in hitIds)
            {
                ct.ThrowIfCancellationRequested();
                // Checked before each fetch, so `found` can reach `max` exactly. True is returned
                // only when another hit arrives after that; if `found` may already hold entries
                // when the call starts, they count toward `max` too.
                if (found.Count >= max)
                    return true;
                JsonElement ev;
                try
                {
                    using JsonDocument d = await http.GetAsync($"/me/events/{Escape(hitId)}?$select={EventSelect}" +
                        "&$expand=calendar($select=id)", ct).ConfigureAwait(false);
                    // Cloning lets the element outlive the disposed document.
                    ev = d.RootElement.Clone();
                }
                // Seit der Indizierung geloescht.
                catch (GraphException e) when (e.Status == HttpStatusCode.NotFound) { continue; }
                string calendarId = ev.TryGetProperty("calendar", out JsonElement c) ? Str(c, "id") : string.Empty;
                // Hits from calendars that are not in the given list are dropped.
                if (byRemoteId.TryGetValue(calendarId, out FolderItem? calendar))
                    found.Add((calendar, ev));
            }
            // Stops when the server reports no further results or a page brings no hits.
            if (!moreAvailable || hitIds.Count == 0)
                return false;
        }
    }
    #endregion
}
