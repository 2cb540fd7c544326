/*
 * Connects one mail account to a JMAP server: it mirrors the server's mailboxes as local folders,
 * keeps local messages in step with the server, and carries out queued local actions such as flag
 * changes, moves, folder edits and sending. SyncAsync always reconciles folders first. It then
 * either replays the server's change list from a stored email state or, if there is none, does a
 * full pass that collects every folder's ids. Both paths end in ApplyEmailsAsync, which writes
 * messages to the store and queues new inbox arrivals for the rules. One JmapClient is cached per
 * set of credentials and shared by all instance methods until DisposeAsync releases it.
 */
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync.ActiveSync;

namespace WelnoTix.MailClient.IxneVio.Sync.Jmap;

/// <summary>JMAP-Konto: Ordner und Nachrichten über den Client, Gesendetes über EmailSubmission.</summary>
public sealed class JmapConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Built lazily by Client and reused across calls. It is replaced whenever the credential key
    /// changes.
    /// </summary>
    private JmapClient? _client;
    /// <summary>
    /// The credential key that built _client. It starts empty, so the first call to Client always
    /// builds a client.
    /// </summary>
    private string _clientKey = string.Empty;

    /// <summary>Den Client je Zugangsangaben zwischenspeichern; ändert sich eine davon, wird er neu gebaut.</summary>
    private JmapClient Client(SyncContext ctx)
    {
        MailAccount account = ctx.Account;
        // Host, user, protected password, certificate mode and the two Harbor fields are joined
        // with "|". A change to any one of them gives a new key, so an edited password or server
        // rebuilds the client.
        string key = account.IncomingHost + "|" + account.UserName + "|" + account.ProtectedPassword
                 + "|" + account.AcceptAllCertificates + "|" + account.HarborIssuer + "|" + account.HarborClientId;
        // Same key as last time: the cached client is returned without touching the connection.
        if (_client != null && key == _clientKey) return _client;
        // The old client is released before the replacement is assigned, so a credential change
        // leaves nothing open.
        _client?.Dispose();
        // Harbor accounts authenticate through the OAuth context, so they are given an empty
        // password. Other accounts need ctx.Password to be set, which the null-forgiving operator
        // assumes.
        _client = JmapClient.For(account, HarborAuth.UsesHarbor(account) ? string.Empty : ctx.Password!, OAuthContext.Of(ctx));
        _clientKey = key;
        return _client;
    }

    // ---- Test -------------------------------------------------------------

    /// <summary>Sitzung holen, die Ordner zählen, ob Senden angeboten wird.</summary>
    public static async Task<string> TestAsync(MailAccount account, string? password, CancellationToken ct, OAuthContext? oauth = null)
    {
        using JmapClient client = JmapClient.For(account, password, oauth);
        // The session is needed here for CanSubmit, which chooses between the two result texts.
        JmapSession session = await client.SessionAsync(ct).ConfigureAwait(false);
        // With ids set to null, Mailbox/get returns every mailbox. Asking only for "id" keeps the
        // reply small, since only the count matters.
        JsonObject response = await client.CallAsync("Mailbox/get", new JsonObject { ["ids"] = null, ["properties"] = new JsonArray("id") }, ct).ConfigureAwait(false);
        // A missing or non-array "list" counts as zero mailboxes instead of failing.
        int count = (response["list"] as JsonArray)?.Count ?? 0;
        return session.CanSubmit
            ? L.T("JMAP: {0} Mailordner", count)
            : L.T("JMAP: {0} Mailordner (Senden über JMAP bietet der Server nicht an)", count);
    }

    // ---- Ordner -----------------------------------------------------------

    /// <summary>Serverordner holen und mit dem Lokalen abgleichen. Liefert die Liste inklusive der neuen.</summary>
    private async Task<List<FolderItem>> SyncFoldersAsync(SyncContext ctx, CancellationToken ct)
    {
        JmapClient client = Client(ctx);
        JsonObject response = await client.CallAsync("Mailbox/get", new JsonObject
        {
            ["ids"] = null,
            ["properties"] = new JsonArray("id", "name", "parentId", "role", "sortOrder")
        }, ct).ConfigureAwait(false);

        // A reply without a list is treated as a server with no mailboxes. Step 3 would then
        // delete every local mail folder that has a RemoteId.
        JsonArray list = response["list"] as JsonArray ?? [];
        // Each mailbox becomes a tuple with the server role already mapped. Entries without an id
        // are dropped, because id is the only key used to match them later.
        List<(string Id, string Name, string? Parent, SpecialFolder Role)> server = list.OfType<JsonObject>()
            .Select(m => (
                Id: (string?)m["id"] ?? string.Empty,
                Name: (string?)m["name"] ?? string.Empty,
                Parent: (string?)m["parentId"],
                Role: JmapMapping.SpecialOf((string?)m["role"])))
            .Where(m => m.Id.Length > 0)
            .ToList();

        // Rollen, die der Server meldet – die Namensschätzung darf keinem
        // Ordner mit echter Rolle diese Rolle streitig machen.
        HashSet<SpecialFolder> roles = new(server.Select(m => m.Role).Where(s => s != SpecialFolder.None));

        List<FolderItem> local = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        List<FolderItem> changed = [];
        Dictionary<string, FolderItem> byRemote = [];  // Schlüssel: Mailbox-id, nicht der Name

        // 1. Anlegen oder zuordnen; Sonderordner ohne Serverkennung werden
        //    über ihre Rolle übernommen.
        foreach ((string remote, string name, _, SpecialFolder roleStruct) in server)
        {
            // The server's own role wins. Only folders without one fall back to guessing from the
            // name, and that guess may never yield Inbox or Outbox, or any role the server already
            // gave another mailbox. For example, if the server marks one mailbox as Sent and
            // another is named like a sent folder, the second stays an ordinary folder.
            SpecialFolder special = roleStruct == SpecialFolder.None
                ? FolderNames.Guess(name) switch
                {
                    SpecialFolder.Inbox or SpecialFolder.Outbox => SpecialFolder.None,
                    var s when roles.Contains(s) => SpecialFolder.None,
                    var s => s
                }
                : roleStruct;

            // A folder is matched by remote id first. A special folder can also adopt a local mail
            // folder with the same role that has no RemoteId yet, so a locally created Sent or
            // Drafts is linked instead of duplicated.
            FolderItem? folder = local.FirstOrDefault(x => x.RemoteId == remote && x.Kind == FolderKind.Mail)
                              ?? (special == SpecialFolder.None
                                  ? null
                                  : local.FirstOrDefault(x => x.Kind == FolderKind.Mail && x.Special == special && x.RemoteId == null));
            // Special folders take the app's display name for their role. Other folders keep the
            // server's name.
            string display = special != SpecialFolder.None ? FolderNames.Display(special) : name;
            if (folder == null)
            {
                // A new local folder is created with its special role's sort order. Step 2 sets
                // its parent.
                folder = new FolderItem
                {
                    AccountId = ctx.Account.Id, Kind = FolderKind.Mail, Special = special,
                    RemoteId = remote, Name = display, SortOrder = FolderNames.Order(special)
                };
                // The new folder is added to local so later lookups in this loop and the deletion
                // pass in step 3 can see it.
                local.Add(folder);
                changed.Add(folder);
            }
            else if (folder.RemoteId != remote || folder.Name != display || folder.Special != special)
            {
                folder.RemoteId = remote;
                folder.Name = display;
                folder.Special = special;
                changed.Add(folder);
            }
            // Keyed by remote id so the hierarchy pass can turn server parent ids into local
            // folder ids.
            byRemote[remote] = folder;
        }

        // 2. Hierarchie nachziehen.
        foreach ((string remote, string _, string? parent, SpecialFolder _) in server)
        {
            // Every tuple in server was put into byRemote in step 1, so this lookup cannot miss.
            FolderItem folder = byRemote[remote];
            // The parent is a local folder id. A parentId that points to a mailbox missing from
            // the reply leaves the folder at top level.
            string? parentId = parent != null && byRemote.TryGetValue(parent, out FolderItem? p) ? p.Id : null;
            if (folder.ParentId != parentId)
            {
                folder.ParentId = parentId;
                // A folder may already be in changed from step 1. The check keeps it from being
                // upserted twice.
                if (!changed.Contains(folder)) changed.Add(folder);
            }
        }

        // Creations, renames and parent changes are written in one batch, before the deletion pass
        // below.
        await ctx.Store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);

        // 3. Weg, was auf dem Server nicht mehr ist, samt den Nachrichten darin.
        HashSet<string> ids = new(server.Select(m => m.Id));
        // Only mail folders that once had a RemoteId can be removed here. Local folders not yet
        // created on the server have none and survive. ToList copies the matches first, because
        // local is changed inside the loop.
        foreach (FolderItem gone in local.Where(f => f.Kind == FolderKind.Mail && f.RemoteId != null && !ids.Contains(f.RemoteId!)).ToList())
        {
            // The folder's messages are deleted before the folder record, so no message is left
            // pointing at a missing folder.
            await ActiveSyncConnector.DeleteFolderItemsAsync(ctx.Store, gone).ConfigureAwait(false);
            await ctx.Store.DeleteAsync(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
            local.Remove(gone);
        }
        // The returned list holds the surviving, new and updated folders. The message sync works
        // from it.
        return local;
    }

    /// <summary>Den lokalen Ordner einer Nachricht aus ihren <c>mailboxIds</c>; Sonderordner vor den übrigen.</summary>
    public static FolderItem? FolderOf(JsonObject email, IReadOnlyDictionary<string, FolderItem> folders)
    {
        // Without a mailboxIds object the message cannot be placed, so null tells callers to treat
        // it as outside every synced folder.
        if (email["mailboxIds"] is not JsonObject boxes) return null;
        // Entries set to false are ignored, and ids not in the map drop out. Special folders sort
        // before ordinary ones and then by role order, so a message in both Inbox and a user
        // folder lands in Inbox.
        return boxes.Where(i => (bool?)i.Value != false)
            .Select(i => folders.GetValueOrDefault(i.Key))
            .OfType<FolderItem>()
            .OrderBy(f => f.Special == SpecialFolder.None ? 1 : 0)
            .ThenBy(f => FolderNames.Order(f.Special))
            .FirstOrDefault();
    }

    // ---- Nachrichten ------------------------------------------------------

    /// <summary>Ordner abgleichen, dann Änderungen oder, wenn nötig, den kompletten Bestand holen.</summary>
    public async Task SyncAsync(SyncContext ctx, CancellationToken ct)
    {
        // Progress text shown while folders are reconciled.
        ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
        // Folders go first so both the change replay and the full pass have an up-to-date folder
        // map.
        List<FolderItem> folders = await SyncFoldersAsync(ctx, ct).ConfigureAwait(false);

        // Holds the last processed email state and the start of the offline window at that time.
        // Both are stored per account.
        JmapSyncState state = await ctx.Store.GetSettingAsync<JmapSyncState>(JmapSyncState.Key(ctx.Account.Id)).ConfigureAwait(false);

        // Reicht das Offline-Fenster weiter zurück als beim letzten Abgleich,
        // bringt die Änderungsliste das Ältere nicht, es bleibt nur die Vollabfrage.
        DateTime since = ctx.OfflineSinceUtc;
        // A two-day grace keeps small drifts from forcing a reload. For example, if the cached
        // window started 30 days back and the window now starts 40 days back, since falls more
        // than two days earlier, so the state is dropped and a full pass fetches the older mail.
        if (state.EmailState.Length > 0 && state.CachedSinceUtc is { } c && since < c.AddDays(-2))
        {
            state.EmailState = string.Empty;
        }

        // With a stored state only the change list is read. The early return skips the full pass.
        if (state.EmailState.Length > 0)
        {
            // Nur die Änderungen seit dem gemerkten Zustand holen.
            try
            {
                // SyncChangesAsync saves the new state itself after each round.
                await SyncChangesAsync(ctx, folders, state, ct).ConfigureAwait(false);
                return;
            }
            catch (JmapException x) when (x.Type == "cannotCalculateChanges")
            {
                // Der Server kennt den alten Zustand nicht mehr. Neu laden.
                state.EmailState = string.Empty;
            }
        }

        // Reached on first sync, after the window grew, or after the server could not calculate
        // changes from the old state.
        await FullSyncAsync(ctx, folders, state, since, ct).ConfigureAwait(false);
    }

    /// <summary>Kurzabgleich: nur die Änderungen seit dem gemerkten Zustand.</summary>
    public async Task QuickSyncAsync(SyncContext ctx, CancellationToken ct)
    {
        // The quick path runs only when a state was stored by an earlier full sync. Without one it
        // does nothing.
        JmapSyncState state = await ctx.Store.GetSettingAsync<JmapSyncState>(JmapSyncState.Key(ctx.Account.Id)).ConfigureAwait(false);
        if (state.EmailState.Length == 0) return;
        // Folders are taken from the store unchanged. The quick path does not ask the server for
        // the mailbox list.
        List<FolderItem> folders = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        try
        {
            // A failure other than cannotCalculateChanges propagates to the caller.
            await SyncChangesAsync(ctx, folders, state, ct).ConfigureAwait(false);
        }
        catch (JmapException x) when (x.Type == "cannotCalculateChanges")
        {
            // QuickSync still and silent: the next full sync will pick up what changed.
        }
    }
    /// Remote folders restricted to those we really sync: mail, not excluded, Junk only if the account takes it.
    private static Dictionary<string, FolderItem> SyncedFolders(IEnumerable<FolderItem> folders, MailAccount account) =>
        folders.Where(f => f.Kind == FolderKind.Mail && f.RemoteId != null && !f.NoSync
                           && (account.SyncJunk || f.Special != SpecialFolder.Junk))
               .GroupBy(f => f.RemoteId!)
               .ToDictionary(g => g.Key, g => g.First());
    /// <summary>Kompletter Abgleich: je Ordner die Ids holen, Kennzeichen der bekannten
    /// Nachrichten nachziehen und die fehlenden im Offline-Fenster gebündelt anfordern.</summary>
    private async Task FullSyncAsync(SyncContext ctx, List<FolderItem> folders, JmapSyncState state, DateTime since, CancellationToken ct)
    {
        // The session supplies the per-request limits used to size the batches below.
        JmapClient client = Client(ctx);
        JmapSession session = await client.SessionAsync(ct).ConfigureAwait(false);
        IMailStore store = ctx.Store;

        // Vor dem ersten Abfragen den aktuellen Zustand merken, dann holt die
        // Änderungsliste danach nur, was seitdem kam.
        JsonObject state0 = await client.CallAsync("Email/get", new JsonObject { ["ids"] = new JsonArray() }, ct).ConfigureAwait(false);
        string newState = (string?)state0["state"] ?? string.Empty;
        // Excluded, non-mail and (unless enabled) Junk folders are left out. Messages found only
        // in them are not stored.
        Dictionary<string, FolderItem> synced = SyncedFolders(folders, ctx.Account);
        // With no stored state this is a first load. ApplyEmailsAsync passes it on to the rule
        // check.
        bool initial = state.EmailState.Length == 0;

        // Folders are visited in role order, then by name, so special folders come before the
        // rest.
        foreach (FolderItem folder in synced.Values.OrderBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.Name))
        {
            ct.ThrowIfCancellationRequested();
            // The checkpoint is skipped for Inbox so the inbox is handled without pausing first.
            if (folder.Special != SpecialFolder.Inbox) await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);

            // The complete id list is always fetched, because RemoveUnseenAsync needs every id the
            // server still has.
            List<string> all = await QueryIdsAsync(client, folder.RemoteId!, null, ct).ConfigureAwait(false);
            // Only when the offline window is limited is a second query made for messages received
            // since that point. Otherwise the two lists are the same.
            List<string> wanted = ctx.OfflineLimited ? await QueryIdsAsync(client, folder.RemoteId!, since, ct).ConfigureAwait(false) : all;

            List<MailItem> have = await store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
            // Local messages of this folder by server id. Duplicates keep the first entry.
            Dictionary<string, MailItem> known = have.Where(m => m.RemoteId != null)
                .GroupBy(m => m.RemoteId!).ToDictionary(g => g.Key, g => g.First());

            // Gelesen/Markiert an den Eintrag halten, der schon da ist.
            List<MailItem> update = [];
            // Only ids already stored locally are refreshed here, and only their keywords are
            // fetched, in batches no larger than the server's get limit.
            foreach (string[] batch in all.Where(known.ContainsKey).Chunk(session.MaxObjectsInGet))
            {
                JsonObject part = await client.CallAsync("Email/get", new JsonObject
                {
                    ["ids"] = new JsonArray(batch.Select(i => (JsonNode)i).ToArray()),
                    ["properties"] = new JsonArray("id", "keywords")
                }, ct).ConfigureAwait(false);

                JsonArray posted = part["list"] as JsonArray ?? [];
                foreach (JsonObject pm in posted.OfType<JsonObject>())
                {
                    string? key = (string?)pm["id"];
                    // Ids the server did not return, or not known locally, are skipped.
                    if (key == null || !known.TryGetValue(key, out MailItem? item)) continue;
                    // An item with a queued local change keeps its local flags until that change
                    // has been sent.
                    if (ctx.ItemsWithPendingChanges.Contains(item.Id)) continue;
                    // ApplyKeywords reports whether anything changed, so unchanged messages are
                    // not rewritten.
                    if (JmapMapping.ApplyKeywords(item, pm["keywords"] as JsonObject))
                    {
                        item.ModifiedUtc = DateTime.UtcNow;
                        update.Add(item);
                    }
                }
            }
            await store.UpsertManyAsync(Collections.Messages, update).ConfigureAwait(false);

            // Was noch fehlt, holt Email/get gebündelt.
            List<string> add = wanted.Where(i => !known.ContainsKey(i)).ToList();
            // Batches are capped at 100 even when the server allows more, since full message
            // properties are fetched.
            foreach (string[] batch in add.Chunk(Math.Min(session.MaxObjectsInGet, 100)))
            {
                ct.ThrowIfCancellationRequested();
                List<JsonObject> emails = await GetEmailsAsync(client, batch, ct).ConfigureAwait(false);
                // The folder map is passed instead of this folder. A message sitting in several
                // mailboxes may be stored under a different synced folder.
                await ApplyEmailsAsync(ctx, emails, synced, initial, ct).ConfigureAwait(false);
            }
            folder.LastSyncUtc = DateTime.UtcNow;
            // Records the window this folder was filled for. FetchOlderAsync falls back to it.
            folder.CachedSinceUtc = since;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
            // The full id list, not the window list, decides which local messages are gone from
            // the server.
            await ActiveSyncConnector.RemoveUnseenAsync(ctx, folder, new HashSet<string>(all)).ConfigureAwait(false);
            // New inbox mail is handed to the rules right after the inbox, without waiting for the
            // other folders.
            if (folder.Special == SpecialFolder.Inbox && ctx.NewInboxMessages.Count > 0)
                await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
        }

        // Erst merken, wenn alles durch ist, sonst hätte ein Stoppen gerade noch neue Nachrichten verschluckt.
        state.EmailState = newState;
        // The state and window are saved only after every folder has finished. A pass that is
        // cancelled keeps the old state and runs in full again.
        state.CachedSinceUtc = since;
        // Once saved, the next SyncAsync replays changes instead of doing a full pass.
        await store.SetSettingAsync(JmapSyncState.Key(ctx.Account.Id), state).ConfigureAwait(false);

        // Und die Mails aufsammeln, die während der Vollabfrage eingegangen sind.
        if (newState.Length > 0)
        {
            // The replay starts from the state taken before the pass, so mail that arrived during
            // it is picked up. A cannotCalculateChanges failure here is ignored.
            try { await SyncChangesAsync(ctx, folders, state, ct).ConfigureAwait(false); }
            catch (JmapException x) when (x.Type == "cannotCalculateChanges") { }
        }
    }

    /// <summary>Alle Serverids eines Ordners, vom neuesten Posten an. Mit <paramref name="since"/>
    /// nur die ab diesem Zeitpunkt eingegangenen.</summary>
    private static async Task<List<string>> QueryIdsAsync(JmapClient client, string mailboxId, DateTime? since, CancellationToken ct)
    {
        // Restricts the query to one mailbox. The filter is cloned for each request, because a
        // JsonNode can belong to only one parent.
        JsonObject filter = new() { ["inMailbox"] = mailboxId };
        // The date filter is added only for a real window start later than the Unlimited value. A
        // null or unlimited since queries the whole mailbox.
        if (since is { } from && from > OfflineWindow.Unlimited)
        {
            filter["after"] = JmapMapping.Utc(from);
        }

        List<string> ids = [];
        // Pages of up to 1000 ids, at most 1000 pages. For example, a total of 2500 takes three
        // rounds at positions 0, 1000 and 2000, and the loop stops when 2500 ≥ 2500.
        for (int round = 0; round < 1000; round++)
        {
            JsonObject part = await client.CallAsync("Email/query", new JsonObject
            {
                ["filter"] = filter.DeepClone(),
                ["sort"] = new JsonArray(new JsonObject { ["property"] = "receivedAt", ["isAscending"] = false }),
                ["position"] = ids.Count,
                ["limit"] = 1000,
                ["calculateTotal"] = true
            }, ct).ConfigureAwait(false);
            List<string> inside = (part["ids"] as JsonArray ?? []).Select(n => (string?)n).OfType<string>().ToList();
            // An empty page ends the loop even if total is missing.
            if (inside.Count == 0) break;
            ids.AddRange(inside);
            // Stops once the reported total is reached. Without a total it keeps paging until a
            // page comes back empty.
            if (part["total"] is { } t && ids.Count >= (int)t) break;
        }
        return ids;
    }

    /// <summary>Email/get mit den Eigenschaften, die der lokale Eintrag braucht.</summary>
    private static async Task<List<JsonObject>> GetEmailsAsync(JmapClient client, IEnumerable<string> ids, CancellationToken ct)
    {
        // The property list comes from JmapMapping, so this fetch matches what ApplyEmail reads.
        JsonObject reply = await client.CallAsync("Email/get", new JsonObject
        {
            ["ids"] = new JsonArray(ids.Select(i => (JsonNode)i).ToArray()),
            ["properties"] = new JsonArray([.. JmapMapping.EmailProperties.Select(p => (JsonNode)p)])
        }, ct).ConfigureAwait(false);

        // Ids the server no longer has are missing from "list", so the result can be shorter than
        // the request.
        JsonArray list = reply["list"] as JsonArray ?? [];
        return list.OfType<JsonObject>().ToList();
    }

    /// <summary>Änderungsliste seit dem gemerkten Zustand abarbeiten: Gelöschtes entfernen,
    /// Neues und Geändertes gebündelt per Email/get holen.</summary>
    private async Task SyncChangesAsync(SyncContext ctx, List<FolderItem> folders, JmapSyncState state, CancellationToken ct)
    {
        JmapClient client = Client(ctx);
        JmapSession session = await client.SessionAsync(ct).ConfigureAwait(false);
        // The same folder filter as the full pass, so both paths store the same set of messages.
        Dictionary<string, FolderItem> synced = SyncedFolders(folders, ctx.Account);
        bool any = false;

        // One round per chunk of changes, bounded at 1000 rounds. maxChanges keeps each chunk
        // within what one Email/get can fetch.
        for (int round = 0; round < 1000; round++)
        {
            ct.ThrowIfCancellationRequested();
            JsonObject changes = await client.CallAsync("Email/changes", new JsonObject
            {
                ["sinceState"] = state.EmailState,
                ["maxChanges"] = session.MaxObjectsInGet
            }, ct).ConfigureAwait(false);

            // Created and updated ids are handled alike by fetching them again. Distinct avoids
            // fetching an id twice when it appears in both lists.
            List<string> changed = NodeToStringList(changes["created"]).Concat(NodeToStringList(changes["updated"])).Distinct().ToList();
            List<string> destroyed = NodeToStringList(changes["destroyed"]);
            // Records whether any round changed something, which decides whether the inbox
            // timestamp is updated.
            any |= changed.Count > 0 || destroyed.Count > 0;

            foreach (string removed in destroyed)
            {
                // Local copies with queued changes are kept. DeleteLocalAsync skips them.
                await DeleteLocalAsync(ctx, removed).ConfigureAwait(false);
            }

            foreach (string[] batch in changed.Chunk(Math.Min(session.MaxObjectsInGet, 100)))
            {
                List<JsonObject> emails = await GetEmailsAsync(client, batch, ct).ConfigureAwait(false);

                // Ein Zustand nur nach voll verarbeitetem Paket merken, sonst
                // verschluckt der nächste Lauf, was gerade noch nicht da war.
                await ApplyEmailsAsync(ctx, emails, synced, false, ct).ConfigureAwait(false);
            }

            // If the reply lacks newState, the current one is kept, so nothing is saved.
            string next = (string?)changes["newState"] ?? state.EmailState;
            if (next != state.EmailState)
            {
                state.EmailState = next;
                // The state is saved after each round, so a cancelled replay resumes from the last
                // finished round instead of starting over.
                await ctx.Store.SetSettingAsync(JmapSyncState.Key(ctx.Account.Id), state).ConfigureAwait(false);
            }
            // Continues only when hasMoreChanges is true. If it is false or missing the negation
            // gives true or null, and the null falls back to true, so the loop stops.
            if (!((bool?)changes["hasMoreChanges"]) ?? true) break;
        }

        // The inbox's last-sync time moves only when something actually changed.
        if (any && synced.Values.FirstOrDefault(f => f.Special == SpecialFolder.Inbox) is { } inbox)
        {
            inbox.LastSyncUtc = DateTime.UtcNow;
            await ctx.Store.UpsertAsync(Collections.Folders, inbox).ConfigureAwait(false);
        }
        // Always called, so arrivals queued during this run reach the rules even when no round
        // changed anything.
        await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
    }

    /// <summary>Gelieferte Nachrichten in den lokalen Bestand übernehmen und neue
    /// Eingänge für die Regeln vormerken.</summary>
    private static async Task ApplyEmailsAsync(SyncContext ctx, List<JsonObject> emails, IReadOnlyDictionary<string, FolderItem> folders, bool initial, CancellationToken ct)
    {
        IMailStore store = ctx.Store;
        List<MailItem> messages = [];
        foreach (JsonObject email in emails)
        {
            ct.ThrowIfCancellationRequested();
            // Emails without an id cannot be matched to a local entry and are skipped.
            string id = (string?)email["id"] ?? string.Empty;
            if (id.Length == 0) continue;

            // Local lookup by account and server id, not by folder, so a message the server moved
            // is still found.
            List<MailItem> existing = await store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.By("AccountId", ctx.Account.Id).Where("RemoteId", id).Limit(1)).ConfigureAwait(false);
            MailItem? known = existing.FirstOrDefault();
            // Items with unsent local changes are left alone, whether the server changed or
            // deleted them.
            if (known != null && ctx.ItemsWithPendingChanges.Contains(known.Id)) continue;

            FolderItem? folder = FolderOf(email, folders);
            // The message now lies only in mailboxes that are not synced, so any local copy is
            // deleted and nothing new is created.
            if (folder == null)
            {
                // In keinem synchronisierten Ordner mehr: der lokale Eintrag verschwindet.
                if (known != null) await DeleteLocalAsync(ctx, id).ConfigureAwait(false);
                continue;
            }

            // New messages that arrived before the offline window start are not stored. Known
            // messages are always updated, whatever their date.
            if (known == null && ctx.OfflineLimited && JmapMapping.Date(email["receivedAt"]) is { } offered && offered < ctx.OfflineSinceUtc)
            {
                continue;
            }

            MailItem item = known ?? new MailItem { AccountId = ctx.Account.Id, RemoteId = id };
            // A move is seen as a folder id that differs from the stored one. An empty stored
            // folder id is not treated as a move.
            if (known != null && known.FolderId != folder.Id && known.FolderId.Length > 0)
            {
                // Der Server hat die Nachricht in einen anderen Ordner gelegt. Der
                // lokale Eintrag hängt am alten Ordner, also den dort löschen und
                // neu anlegen, sonst bleibt ein zweites Exemplar stehen.
                await store.DeleteAsync(Collections.Messages, known.Id, known.FolderId).ConfigureAwait(false);
            }
            // The same item object is reused, so it keeps its local Id while its folder changes.
            item.FolderId = folder.Id;
            JmapMapping.ApplyEmail(item, email);
            item.ModifiedUtc = DateTime.UtcNow;
            messages.Add(item);

            // Only newly created items can be new arrivals. RuleEngine decides from the folder,
            // the first-load flag and the shared-inbox rules.
            if (known == null && RuleEngine.IsNewIncoming(folder, initial, item, ctx.SharedInboxRules))
            {
                // Marks the item as still waiting for the rules when it is stored.
                // NewInboxMessages is drained later by HandleNewMessagesAsync.
                item.RulesPending = true;
                ctx.NewInboxMessages.Add(item);
            }
        }
        // All messages from this batch are written in one upsert. Deletions and moves above were
        // already done one at a time.
        await store.UpsertManyAsync(Collections.Messages, messages).ConfigureAwait(false);
    }

    private static async Task DeleteLocalAsync(SyncContext ctx, string remoteId)
    {
        IMailStore store = ctx.Store;
        // Every local entry with this server id for the account is removed, since several can
        // exist.
        List<MailItem> local = await store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("AccountId", ctx.Account.Id).Where("RemoteId", remoteId)).ConfigureAwait(false);
        foreach (MailItem m in local)
        {
            if (ctx.ItemsWithPendingChanges.Contains(m.Id)) continue;
            // Blob mitnehmen, sonst bleibt er als Waise im Speicher stehen.
            await store.DeleteBlobAsync(m.Id).ConfigureAwait(false);
            // The delete is given the message's folder id along with its own id, as with every
            // delete in this class.
            await store.DeleteAsync(Collections.Messages, m.Id, m.FolderId).ConfigureAwait(false);
        }
    }

    // ---- Senden & Co. -----------------------------------------------------

    /// <summary>Eine anstehende Handlung auf dem Server ausführen.</summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        IMailStore store = ctx.Store;
        // A single client serves every case in this switch, including the send and append helpers.
        JmapClient client = Client(ctx);
        switch (op.Kind)
        {
            case PendingOperationKind.SetRead:
                // Operations without a RemoteId never reached the server, so there is nothing to
                // change there.
                if (op.RemoteId.Length > 0)
                    await UpdateEmailAsync(client, op.RemoteId, new JsonObject { ["keywords/$seen"] = op.Data == "1" ? true : null }, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.SetFlag:
                if (op.RemoteId.Length > 0)
                {
                    (string keyword, bool added) = JmapMapping.FlagKeyword(op.Data);
                    await UpdateEmailAsync(client, op.RemoteId, new JsonObject { ["keywords/" + keyword] = added ? true : null }, ct).ConfigureAwait(false);
                }
                break;
            case PendingOperationKind.Delete:
                if (op.RemoteId.Length > 0)
                {
                    // Destroy removes the message from the server outright, not just from one
                    // mailbox.
                    await SetAsync(client, "Email/set", new JsonObject { ["destroy"] = new JsonArray(op.RemoteId) }, ct).ConfigureAwait(false);
                }
                break;
            case PendingOperationKind.Move:
                if (op.RemoteId.Length > 0)
                {
                    // The target folder is read from the store. A target that is missing or not
                    // yet on the server makes the move do nothing.
                    FolderItem? target = await store.GetAsync<FolderItem>(Collections.Folders, op.TargetFolderId).ConfigureAwait(false);
                    if (target?.RemoteId is { } mailbox)
                    {
                        // Replacing mailboxIds with a single entry takes the message out of every
                        // other mailbox.
                        await UpdateEmailAsync(client, op.RemoteId, new JsonObject { ["mailboxIds"] = new JsonObject { [mailbox] = true } }, ct).ConfigureAwait(false);
                    }
                }
                break;
            case PendingOperationKind.Send:
                // SendAsync also moves the local outbox item. A thrown error leaves it where it
                // is.
                await SendAsync(op, ctx, client, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.Append:
            {
                MailItem? item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
                FolderItem? folder = item == null ? null : await store.GetAsync<FolderItem>(Collections.Folders, item.FolderId).ConfigureAwait(false);
                byte[]? mime = item == null ? null : await store.GetBlobAsync(item.Id).ConfigureAwait(false);
                // A folder that exists locally but not yet on the server makes this operation
                // throw instead of being dropped. The message names the folder.
                if (folder != null && folder.RemoteId == null && item?.RemoteId == null) throw new InvalidOperationException(L.T("Ordner „{0}“ ist noch nicht auf dem Server angelegt.", folder.Name));
                // Nothing to do if the item, its blob or the folder's server id is missing, or if
                // the item already has a RemoteId and so is on the server already.
                if (item is null || folder?.RemoteId == null || mime == null || item.RemoteId != null) break;
                // Imports with the item's read state. The returned server id is stored, so the
                // next sync matches it instead of adding a copy.
                string? imported = await AppendAsync(folder, mime, item.IsRead, ctx, ct).ConfigureAwait(false);
                if (imported != null)
                {
                    item.RemoteId = imported;
                    await store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
                }
                break;
            }
            case PendingOperationKind.CreateFolder:
            {
                // Name und Oberordner kommen aus dem lokalen Eintrag.
                FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
                // A folder that is already on the server, or is not a mail folder, is skipped, so
                // repeating this operation does not create duplicates.
                if (folder is null || folder.RemoteId != null || folder.Kind != FolderKind.Mail) break;
                FolderItem? parent = folder.ParentId == null ? null : await store.GetAsync<FolderItem>(Collections.Folders, folder.ParentId).ConfigureAwait(false);
                // "f" is the creation id the result is read back under. If the parent has no
                // server id, parentId is null and the folder is created at top level.
                JsonObject made = await SetAsync(client, "Mailbox/set", new JsonObject
                {
                    ["create"] = new JsonObject { ["f"] = new JsonObject { ["name"] = folder.Name, ["parentId"] = parent?.RemoteId } }
                }, ct).ConfigureAwait(false);
                // The new server id is read from created.f. If it is missing the folder keeps a
                // null RemoteId.
                string? id = (string?)made["created"]?["f"]?["id"];
                if (id != null)
                {
                    folder.RemoteId = id;
                    await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
                }
                break;
            }
            case PendingOperationKind.RenameFolder:
                if (op.RemoteId.Length > 0)
                {
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
                    if (folder is not null)
                    {
                        // The name comes from the stored folder, not from the operation, so the
                        // rename always sends the latest local name.
                        await SetAsync(client, "Mailbox/set", new JsonObject { ["update"] = new JsonObject { [op.RemoteId] = new JsonObject { ["name"] = folder.Name } } }, ct).ConfigureAwait(false);
                    }
                }
                break;
            case PendingOperationKind.MoveFolder:
                if (op.RemoteId.Length > 0)
                {
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
                    if (folder is not null)
                    {
                        // Neuen Oberordner setzen, ohne den Namen zu berühren.
                        FolderItem? parent = folder.ParentId == null ? null : await store.GetAsync<FolderItem>(Collections.Folders, folder.ParentId).ConfigureAwait(false);
                        // A parent that is missing or not yet on the server gives null, which
                        // moves the mailbox to top level.
                        await SetAsync(client, "Mailbox/set", new JsonObject { ["update"] = new JsonObject { [op.RemoteId] = new JsonObject { ["parentId"] = parent?.RemoteId } } }, ct).ConfigureAwait(false);
                    }
                }
                break;
            case PendingOperationKind.DeleteFolder:
                if (op.RemoteId.Length > 0)
                {
                    // onDestroyRemoveEmails makes the server delete the mailbox's messages with it
                    // instead of refusing a non-empty mailbox.
                    await SetAsync(client, "Mailbox/set", new JsonObject { ["destroy"] = new JsonArray(op.RemoteId), ["onDestroyRemoveEmails"] = true }, ct).ConfigureAwait(false);
                }
                break;
            case PendingOperationKind.EmptyFolder:
            {
                FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId).ConfigureAwait(false);
                // A folder that is not on the server leaves nothing to empty.
                if (folder?.RemoteId is not { } mailbox) break;
                JmapSession session = await client.SessionAsync(ct).ConfigureAwait(false);
                // All ids are listed first, then destroyed in batches no larger than the server's
                // set limit.
                List<string> all = await QueryIdsAsync(client, mailbox, null, ct).ConfigureAwait(false);
                foreach (string[] batch in all.Chunk(session.MaxObjectsInSet))
                {
                    await SetAsync(client, "Email/set", new JsonObject { ["destroy"] = new JsonArray([.. batch.Select(i => (JsonNode)i)]) }, ct).ConfigureAwait(false);
                }
                break;
            }
        }
    }

    /// <summary>Email/set mit der Rückmeldung abgewiesener Posten.</summary>
    private static Task UpdateEmailAsync(JmapClient client, string id, JsonObject patch, CancellationToken ct) =>
        SetAsync(client, "Email/set", new JsonObject { ["update"] = new JsonObject { [id] = patch } }, ct);

    /// <summary>Ein <c>/set</c> prüfen: abgewiesene Posten als Fehler je Methode melden,
    /// statt sie wortlos zu übergehen.</summary>
    private static async Task<JsonObject> SetAsync(JmapClient client, string method, JsonObject args, CancellationToken ct)
    {
        // The call itself can throw. The loop below also turns per-item rejections in a successful
        // reply into exceptions.
        JsonObject response = await client.CallAsync(method, args, ct).ConfigureAwait(false);
        // Checks the three per-item error maps that JMAP /set methods return.
        foreach (string part in new[] { "notCreated", "notUpdated", "notDestroyed" })
            if (response[part] is JsonObject bad)
                foreach ((string _, JsonNode? error) in bad)
                {
                    string type = (string?)error?["type"] ?? string.Empty;
                    // An item the server no longer has counts as done, so repeated deletes and
                    // updates succeed.
                    if (type == "notFound") continue;  // Ziel war schon weg
                    string? detail = (string?)error?["description"];
                    // Throws on the first other rejection and carries its type, so callers can
                    // catch specific types.
                    throw new JmapException(L.T("{0}: {1}", method, detail is { Length: > 0 } ? type + " (" + detail + ")" : type), type);
                }
        return response;
    }

    /// <summary>
    /// Non-string entries and a missing node give an empty or shortened list instead of an
    /// exception.
    /// </summary>
    internal static List<string> NodeToStringList(JsonNode? node) =>
        (node as JsonArray ?? []).Select(n => (string?)n).OfType<string>().ToList();

    // ---- Senden -----------------------------------------------------------

    /// <summary>Nachricht hochladen, importieren und in derselben Serverrunde per
    /// EmailSubmission senden; danach den Ausgangseintrag nach Gesendet verschieben.</summary>
    private async Task SendAsync(PendingOperation op, SyncContext ctx, JmapClient client, CancellationToken ct)
    {
        IMailStore store = ctx.Store;
        MailItem? item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
        byte[]? mime = item == null ? null : await store.GetBlobAsync(item.Id).ConfigureAwait(false);
        // Without the item or its stored MIME there is nothing to send, and the method returns
        // without an error.
        if (item == null || mime == null) return;
        ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, item.Subject));

        JmapSession session = await client.SessionAsync(ct).ConfigureAwait(false);
        // Checked before any upload so a server that cannot send does not receive stray imports.
        if (!session.CanSubmit) throw new JmapException(L.T("Der Server bietet Senden über JMAP nicht an."), "");

        MimeKit.MimeMessage message = MessageMapper.Parse(mime);
        // The envelope sender is the first From address, then Sender, then the account address.
        string from = message.From.Mailboxes.FirstOrDefault()?.Address ?? message.Sender?.Address ?? ctx.Account.EmailAddress;
        // Envelope recipients are To, Cc and Bcc together. Empty addresses are dropped and
        // case-insensitive duplicates collapse.
        List<string> recipients = message.To.Mailboxes.Concat(message.Cc.Mailboxes).Concat(message.Bcc.Mailboxes)
            .Select(m => m.Address).Where(a => a.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (recipients.Count == 0) throw new InvalidOperationException(L.T("Die Nachricht hat keine Empfänger."));

        // Die Absender-Identität auf dem Server, auslesen oder neu anlegen.
        string identity = await IdentityAsync(client, from, item.FromName, ct).ConfigureAwait(false);

        FolderItem? sentFolder = await store.GetSpecialFolderAsync(ctx.Account.Id, SpecialFolder.Sent).ConfigureAwait(false);
        // A server copy is possible only if the account wants one and the Sent folder exists on
        // the server.
        bool makeCopy = ctx.Account.SaveSentOnServer && sentFolder?.RemoteId != null;
        bool bccOnServer = message.Bcc.Count > 0;
        // Mit Bcc wird eine Fassung ohne Bcc-Kopfzeile versandt; die vollständige
        // Nachricht kommt danach eigens in den Gesendet-Ordner.
        byte[] checkBytes = mime;
        // With Bcc the header is removed from the parsed message and the bytes rebuilt, so the
        // submitted copy does not reveal Bcc recipients. They stay in rcptTo.
        if (bccOnServer) { message.Headers.RemoveAll(MimeKit.HeaderId.Bcc); checkBytes = MessageMapper.ToBytes(message); }
        // The submitted import can serve as the Sent copy only when nothing was stripped from it.
        bool copied = makeCopy && !bccOnServer;

        // Die importierte Nachricht muss in einem Ordner liegen; ohne Kopie wird
        // sie nach erfolgreichem Senden wieder entfernt.
        string? mailbox = sentFolder?.RemoteId;
        // Without a usable copy the message is imported into any existing mailbox and destroyed
        // after submission.
        if (!copied) mailbox = await AnyMailboxAsync(ctx, ct).ConfigureAwait(false);

        // The bytes sent are the ones uploaded and imported, so with Bcc the full original is
        // never submitted.
        string blob = await client.UploadAsync(checkBytes, ct).ConfigureAwait(false);
        JsonObject submission = new()
        {
            ["create"] = new JsonObject
            {
                ["s"] = new JsonObject
                {
                    ["identityId"] = identity,
                    ["emailId"] = "#m",
                    ["envelope"] = new JsonObject
                    {
                        ["mailFrom"] = new JsonObject { ["email"] = from },
                        ["rcptTo"] = new JsonArray(recipients.Select(r => (JsonNode)new JsonObject { ["email"] = r }).ToArray())
                    }
                }
            }
        };
        // "#s" points to the submission created in the same request. The server destroys the
        // imported email once that submission succeeds.
        if (!copied) submission["onSuccessDestroyEmail"] = new JsonArray("#s");
        // Import and submission go in one request. The submission's emailId "#m" resolves to the
        // email created by the import.
        List<JsonObject> response = await client.CallAsync(
        [
            ("Email/import", new JsonObject
            {
                ["emails"] = new JsonObject { ["m"] = new JsonObject
                {
                    ["blobId"] = blob,
                    ["mailboxIds"] = new JsonObject { [mailbox!] = true },
                    ["keywords"] = new JsonObject { ["$seen"] = true }
                } }
            }),
            ("EmailSubmission/set", submission)
        ], ct).ConfigureAwait(false);

        // Import failed: the server's notCreated reason is passed on in the exception.
        string created = (string?)response[0]["created"]?["m"]?["id"]
            ?? throw new JmapException(L.T("Die Nachricht wurde vom Server nicht angenommen: {0}", NotCreated(response[0], "m")), "");

        // A missing created.s means the submission was rejected even though the import worked.
        if (response[1]["created"]?["s"] == null)
        {
            // Senden abgewiesen: die importierte Nachricht wieder entfernen.
            try
            {
                // The imported copy is removed so no unsent message lingers. Errors from the
                // removal are dropped so the rejection reason is what gets thrown.
                await SetAsync(client, "Email/set", new JsonObject { ["destroy"] = new JsonArray(created) }, ct).ConfigureAwait(false);
            }
            catch (JmapException) { }
            throw new JmapException(L.T("Senden abgelehnt: {0}", NotCreated(response[1], "s")), "");
        }

        // The imported email is the server's Sent copy only when copied is true.
        string? sentId = copied ? created : null;
        if (makeCopy && bccOnServer)
        {
            try
            {
                // After a Bcc send the full original, Bcc included, is imported into Sent marked
                // as read. If that fails, the message still counts as sent, just without a server
                // id.
                sentId = await AppendAsync(sentFolder!, mime, true, ctx, ct).ConfigureAwait(false);
            }
            catch (JmapException) { }
        }
        // The local item goes to Sent with the server id when one exists. If the account keeps no
        // server copy, the Sent folder argument is null.
        await ImapConnector.MoveOutboxItemToSentAsync(store, item, makeCopy ? sentFolder : null, sentId).ConfigureAwait(false);
    }

    /// <summary>Fehlertyp und Beschreibung eines abgewiesenen Anlegens.</summary>
    private static string NotCreated(JsonObject response, string key)
    {
        // Reads notCreated for the given creation id. A missing entry is reported as type "?".
        JsonNode? entry = response["notCreated"]?[key];
        string type = (string?)entry?["type"] ?? "?";
        string? detail = (string?)entry?["description"];
        // Gives "type (description)" when the server sent a description, otherwise the type alone.
        return detail is { Length: > 0 } ? type + " (" + detail + ")" : type;
    }

    /// <summary>Die Identität zur Absenderadresse: genaue Adresse, sonst ein passender
    /// <c>*@domain</c>-Eintrag, sonst die erste; gibt es keine, wird eine angelegt.</summary>
    private static async Task<string> IdentityAsync(JmapClient client, string address, string name, CancellationToken ct)
    {
        JsonObject show = await client.CallAsync("Identity/get", new JsonObject { ["ids"] = null }, ct).ConfigureAwait(false);
        List<JsonObject> all = (show["list"] as JsonArray ?? []).OfType<JsonObject>().ToList();
        bool MatchesEmail(JsonObject i) => string.Equals((string?)i["email"], address, StringComparison.OrdinalIgnoreCase);
        bool MatchesWildcardDomain(JsonObject i) => (string?)i["email"] is { } e && e.StartsWith("*@", StringComparison.Ordinal) && address.EndsWith(e[1..], StringComparison.OrdinalIgnoreCase);
        // An exact address wins, then a wildcard domain, then simply the first identity.
        JsonObject? who = all.FirstOrDefault(MatchesEmail) ?? all.FirstOrDefault(MatchesWildcardDomain) ?? all.FirstOrDefault();
        // An identity without an id is treated like no identity, and a new one is created.
        if ((string?)who?["id"] is { } id) return id;

        // If the server has no identities at all, one is created with the message's sender name
        // and address.
        JsonObject made = await SetAsync(client, "Identity/set", new JsonObject
        {
            ["create"] = new JsonObject { ["i"] = new JsonObject { ["name"] = name, ["email"] = address } }
        }, ct).ConfigureAwait(false);
        return (string?)made["created"]?["i"]?["id"]
            ?? throw new JmapException(L.T("Der Server kennt keine Absender-Identität für {0}.", address), "");
    }

    /// <summary>Ein Serverordner für die zu sendende Nachricht: Entwürfe, Gesendet,
    /// Posteingang oder der erste beste. Es muss einen geben.</summary>
    private static async Task<string> AnyMailboxAsync(SyncContext ctx, CancellationToken ct)
    {
        // Drafts, Sent, then Inbox: the first of these that exists on the server is used.
        foreach (SpecialFolder role in new[] { SpecialFolder.Drafts, SpecialFolder.Sent, SpecialFolder.Inbox })
        {
            if ((await ctx.Store.GetSpecialFolderAsync(ctx.Account.Id, role).ConfigureAwait(false))?.RemoteId is { } id) return id;
        }
        List<FolderItem> folders = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        // Otherwise the first mail folder with a server id is used. With none, the send fails
        // before anything is uploaded.
        return folders.FirstOrDefault(f => f.Kind == FolderKind.Mail && f.RemoteId != null)?.RemoteId
            ?? throw new JmapException(L.T("Auf dem Server gibt es noch keinen Ordner."), "");
    }

    /// <summary>Nachricht als RFC-822-Blob vom Server holen.</summary>
    public async Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct)
    {
        // Items that have never been on the server have nothing to download.
        if (item.RemoteId == null) return null;
        JmapClient client = Client(ctx);
        JsonObject got = await client.CallAsync("Email/get", new JsonObject { ["ids"] = new JsonArray(item.RemoteId), ["properties"] = new JsonArray("blobId") }, ct).ConfigureAwait(false);
        // A missing message or a missing blobId gives null instead of an exception.
        string? blobId = (got["list"] as JsonArray)?.FirstOrDefault()?["blobId"] is { } n ? (string?)n : null;
        return blobId == null ? null : await client.DownloadAsync(blobId, "message.eml", "message/rfc822", ct).ConfigureAwait(false);
    }

    /// <summary>Nachricht hochladen und per Email/import im Ordner ablegen; im
    /// Entwurfsordner als Entwurf gekennzeichnet.</summary>
    public async Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct)
    {
        // A folder not yet on the server gets nothing, and null is returned.
        if (folder.RemoteId == null) return null;
        JmapClient client = Client(ctx);
        string blob = await client.UploadAsync(mime, ct).ConfigureAwait(false);
        JsonObject keywords = new();
        if (seen) keywords["$seen"] = true;
        // Only the Drafts role adds $draft. Other folders get just the read keyword when seen is
        // set.
        if (folder.Special == SpecialFolder.Drafts) keywords["$draft"] = true;
        JsonObject response = await client.CallAsync("Email/import", new JsonObject
        {
            ["emails"] = new JsonObject { ["m"] = new JsonObject
            {
                ["blobId"] = blob,
                ["mailboxIds"] = new JsonObject { [folder.RemoteId] = true },
                ["keywords"] = keywords
            } }
        }, ct).ConfigureAwait(false);
        // The server id of the imported email. A rejection throws with the server's reason.
        return (string?)response["created"]?["m"]?["id"]
               ?? throw new JmapException(L.T("Die Nachricht wurde vom Server nicht angenommen: {0}", NotCreated(response, "m")), "");
    }

    // ---- Suche ------------------------------------------------------------

    /// <summary>Ältere Nachrichten eines Ordners vor dem bisher geladenen Stand nachholen.
    /// Kommt nichts mehr, gilt der Ordner als ganz geladen.</summary>
    public async Task<(List<MailItem> New, bool HasMore)> FetchOlderAsync(FolderItem folder, int max, SyncContext ctx, CancellationToken ct)
    {
        if (folder.RemoteId == null) return ([], false);
        JmapClient client = Client(ctx);
        // Loading continues from the oldest point reached earlier, else from the window the folder
        // was synced with, else from the current offline window.
        DateTime before = folder.LoadedSinceUtc ?? folder.CachedSinceUtc ?? ctx.OfflineSinceUtc;

        // Query and get go in one request. The get takes its ids from the query result by
        // back-reference.
        List<JsonObject> results = await client.CallAsync(
        [
            ("Email/query", new JsonObject
            {
                ["filter"] = new JsonObject { ["inMailbox"] = folder.RemoteId, ["before"] = JmapMapping.Utc(before.AddSeconds(1)) },
                ["sort"] = new JsonArray(new JsonObject { ["property"] = "receivedAt", ["isAscending"] = false }),
                ["limit"] = max,
                ["calculateTotal"] = true
            }),
            ("Email/get", new JsonObject
            {
                ["#ids"] = JmapClient.Ref(0, "Email/query", "/ids"),
                ["properties"] = new JsonArray([.. JmapMapping.EmailProperties.Select(p => (JsonNode)p)])
            })
        ], ct).ConfigureAwait(false);

        List<MailItem> items = ToItems(ctx, folder, (results[1]["list"] as JsonArray ?? []).OfType<JsonObject>());
        // More remains when the total of older messages exceeds what came back in this call.
        bool more = results[0]["total"] is { } t && (int)t > items.Count;

        // The folder is read fresh from the store so this update does not overwrite changes saved
        // since the caller loaded it.
        FolderItem fresh = await ctx.Store.GetAsync<FolderItem>(Collections.Folders, folder.Id).ConfigureAwait(false) ?? folder;
        if (items.Count > 0)
        {
            DateTime reached = items.Min(i => i.ReceivedUtc);
            // If the oldest result is not older than the boundary, only boundary messages came
            // back. The mark then moves one second earlier so the next call skips them. Otherwise
            // it moves to the oldest message received.
            fresh.LoadedSinceUtc = reached >= before ? before.AddSeconds(-1) : reached;
        }
        else fresh.LoadedSinceUtc = OfflineWindow.Unlimited;
        await ctx.Store.UpsertAsync(Collections.Folders, fresh).ConfigureAwait(false);
        return (items, more);
    }

    /// <summary>JMAP-Volltextsuche über die gewählten Ordner.</summary>
    public async Task<List<MailItem>> SearchAsync(string text, IReadOnlyList<FolderItem> folders, int max, SyncContext ctx, CancellationToken ct)
    {
        // Only folders that exist on the server can be searched.
        Dictionary<string, FolderItem> wanted = folders.Where(f => f.RemoteId != null).ToDictionary(f => f.RemoteId!);
        // A blank search text or no searchable folder returns nothing without asking the server.
        if (text.Trim().Length == 0 || wanted.Count == 0) return [];

        JsonObject filter = new() { ["text"] = text.Trim() };
        // One folder is filtered on the server. With several, the query covers the whole account
        // and FolderOf filters the results below.
        if (wanted.Count == 1) filter["inMailbox"] = wanted.Keys.First();
        JmapClient client = Client(ctx);
        List<JsonObject> response = await client.CallAsync(
        [
            ("Email/query", new JsonObject
            {
                ["filter"] = filter,
                ["sort"] = new JsonArray(new JsonObject { ["property"] = "receivedAt", ["isAscending"] = false }),
                ["limit"] = wanted.Count == 1 ? max : max * 2     // Treffer außerhalb der Ordner fallen unten weg
            }),
            ("Email/get", new JsonObject
            {
                ["#ids"] = JmapClient.Ref(0, "Email/query", "/ids"),
                ["properties"] = new JsonArray([.. JmapMapping.EmailProperties.Select(p => (JsonNode)p)])
            })
        ], ct).ConfigureAwait(false);

        List<MailItem> result = [];
        foreach (JsonObject email in (response[1]["list"] as JsonArray ?? []).OfType<JsonObject>())
        {
            if (FolderOf(email, wanted) is not { } folder) continue;
            // Each hit is assigned to the best matching selected folder. The loop stops once max
            // items are collected.
            result.AddRange(ToItems(ctx, folder, [email]));
            if (result.Count >= max) break;
        }
        return result;
    }

    /// <summary>
    /// Builds detached items for display. Nothing is written to the store.
    /// </summary>
    private static List<MailItem> ToItems(SyncContext ctx, FolderItem folder, IEnumerable<JsonObject> emails)
    {
        List<MailItem> result = [];
        foreach (JsonObject email in emails)
        {
            string id = (string?)email["id"] ?? string.Empty;
            if (id.Length == 0) continue;
            MailItem item = new() { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = id };
            JmapMapping.ApplyEmail(item, email);
            result.Add(item);
        }
        // Newest first, matching the receivedAt order of the queries.
        return result.OrderByDescending(m => m.ReceivedUtc).ToList();
    }

    // ---- Umlauf -----------------------------------------------------------

    /// <summary>Auf eine Serveränderung warten, sonst fünf Minuten.</summary>
    public async Task WaitForPushAsync(SyncContext ctx, CancellationToken ct)
    {
        // Push waiting is used only when the account enables it.
        if (ctx.Account.UseIdle)
        {
            JmapSyncState state = await ctx.Store.GetSettingAsync<JmapSyncState>(JmapSyncState.Key(ctx.Account.Id)).ConfigureAwait(false);
            string? mailboxState = null;
            if (await Client(ctx).WaitForChangeAsync(states =>
            {
                // A mailbox state change counts only after a previous one was seen, so the first
                // report just records the starting value.
                string? before = mailboxState;
                string? m = states.GetValueOrDefault("Mailbox");
                bool box = m != null && before != null && m != before;
                mailboxState = m ?? mailboxState;
                // The email state is compared with the stored one, so any difference from the last
                // processed state ends the wait.
                return box || (states.TryGetValue("Email", out string? e) && e != state.EmailState);
            }, ct).ConfigureAwait(false))
            {
                // Returning here lets the caller sync at once. Otherwise it falls through to the
                // five-minute pause.
                return;
            }
        }
        // Also reached when push is off or the wait ends without a matching change. Cancellation
        // ends the pause early.
        await Task.Delay(TimeSpan.FromMinutes(5), ct).ConfigureAwait(false);
    }

    /// <summary>Den Client freigeben.</summary>
    public ValueTask DisposeAsync()
    {
        // Only the cached client is released. Clients made in TestAsync are disposed by their own
        // using.
        _client?.Dispose();
        return ValueTask.CompletedTask;
    }
}
