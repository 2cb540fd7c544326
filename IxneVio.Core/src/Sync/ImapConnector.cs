/*
 * Keeps a local mail store in step with one IMAP account and carries queued local changes out to
 * the server. A single MailKit connection per instance is opened lazily by ClientAsync and reused
 * while it stays connected and authenticated; sync, quick check, server search, older-message
 * fetch, append and queued operations all share it, while push waiting opens its own. A full sync
 * first reconciles the folder list, then for each folder fetches new UIDs, drops messages the
 * server no longer lists and refreshes flags, and finally downloads missing bodies newest first,
 * capped per round. Per-folder state (UIDVALIDITY, last UID, highest mod-sequence, window start)
 * is written back after each folder so the next run resumes from it. Reads open folders read-only;
 * queued flag, delete, move and empty operations open them read-write.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>IMAP-Verbindung. Eine Verbindung je Konto, die sich alle Funktionen teilen.</summary>
public sealed class ImapConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Number of UIDs per FETCH, both in SyncFolderAsync and SummariesAsync; 450 new UIDs become
    /// fetches of 200, 200 and 50.
    /// </summary>
    private const int FetchBatch = 200;
    /// <summary>
    /// Upper bound on bodies loaded per sync; the rest wait for the next run, which again picks the
    /// newest first.
    /// </summary>
    private const int BodiesPerRound = 150;

    /// <summary>
    /// Shared connection: null until the first ClientAsync, replaced when it is no longer usable,
    /// cleared by DisposeAsync.
    /// </summary>
    ImapClient? _client;

    /// <summary>
    /// Returns the cached client only if it is both connected and authenticated; otherwise the old
    /// one is disposed and a fresh one is opened with the account credentials, so callers never
    /// reconnect on their own.
    /// </summary>
    async Task<ImapClient> ClientAsync(SyncContext ctx, CancellationToken ct)
    {
        if (_client is { IsConnected: true, IsAuthenticated: true }) return _client;
        // The previous client is disposed before being replaced, so a dropped or unauthenticated
        // connection is not left open.
        _client?.Dispose();
        _client = await ConnectAsync(ctx.Account, ctx.Account.UserName, ctx.Password, ct,
            OAuthContext.Of(ctx)).ConfigureAwait(false);
        return _client;
    }

    /// <summary>
    /// Overload that builds the OAuth context from optional app settings; WaitForPushAsync uses it
    /// for its separate connection.
    /// </summary>
    public static Task<ImapClient> ConnectAsync(MailAccount account, string user, string password,
        CancellationToken ct, AppSettings? settings = null)
        => ConnectAsync(account, user, password, ct, OAuthContext.Of(settings));

    /// <summary>
    /// Connects and authenticates a new client. On any failure the client is disposed and the
    /// exception rethrown, so the caller owns a client only when this returns normally.
    /// </summary>
    public static async Task<ImapClient> ConnectAsync(MailAccount account, string user, string password,
        CancellationToken ct, OAuthContext oauth)
    {
        ImapClient? client = new();
        try
        {
            // Certificate handling is set up before connecting, because the TLS handshake happens
            // inside ConnectAsync.
            SmtpSender.ConfigureCertificates(client, account);
            // The socket security option comes from the account's incoming security setting and
            // port, using the same mapping as the SMTP side.
            await client.ConnectAsync(account.IncomingHost, account.IncomingPort,
                SmtpSender.Map(account.IncomingSecurity, account.IncomingPort), ct).ConfigureAwait(false);
            try
            {
                // Only AuthenticationException is turned into LoginRequiredException carrying the
                // host name; connection and TLS errors pass through unchanged.
                await MailOAuth.AuthenticateAsync(client, account, user, password, oauth, ct).ConfigureAwait(false);
            }
            catch (AuthenticationException ex)
            {
                throw new LoginRequiredException(L.T("Anmeldung am Posteingangsserver {0} fehlgeschlagen.",
                    account.IncomingHost), ex);
            }
            return client;
        }
        catch
        {
            // The outer catch also sees the LoginRequiredException thrown above, so the client is
            // disposed on a failed login too.
            client.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Full sync: the folder list first, then every syncable folder, then bodies. Folders marked
    /// NoSync (such as NoSelect nodes), folders without a RemoteId, and Junk when the account does
    /// not sync it are skipped. The rest are ordered by FolderNames.Order of their special kind,
    /// with ties broken by name.
    /// </summary>
    public async Task SyncAsync(SyncContext ctx, CancellationToken ct)
    {
        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        ctx.Report($"{ctx.Account.DisplayName}: Ordnerliste");

        List<FolderItem> folders = await SyncFolderListAsync(client, ctx, ct).ConfigureAwait(false);
        foreach (FolderItem folder in folders.Where(f => !f.NoSync && f.RemoteId != null
                     && (ctx.Account.SyncJunk || f.Special != Model.SpecialFolder.Junk))
                     .OrderBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.Name))
        {
            // Cancellation is checked between folders, so a cancelled run does not start another
            // folder.
            ct.ThrowIfCancellationRequested();
            ctx.Report($"{ctx.Account.DisplayName}: {folder.Name}");
            await SyncFolderAsync(client, folder, ctx, ct).ConfigureAwait(false);
            // Neue Nachrichten im Posteingang prüfen, bevor der nächste Ordner an der Reihe ist.
            if (folder.Special == Model.SpecialFolder.Inbox)
                await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
        }
        // Bodies come after all folders, so the store query in DownloadBodiesAsync also sees the
        // headers stored in this run.
        await DownloadBodiesAsync(client, ctx, ct).ConfigureAwait(false);
    }

    /// <summary>Schlanker Abgleich für „Jetzt prüfen": nur der Posteingang, ohne Ordnerliste.</summary>
    public async Task QuickSyncAsync(SyncContext ctx, CancellationToken ct)
    {
        IReadOnlyList<FolderItem> local = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        // Only an inbox that has been synced at least once (LastUid > 0), is on the server and is
        // not NoSync qualifies. Before the first full sync this method does nothing, so the
        // initial load is left to SyncAsync.
        FolderItem? inbox = local.FirstOrDefault(f => f.Kind == FolderKind.Mail
            && f.Special == Model.SpecialFolder.Inbox && !f.NoSync && f.RemoteId != null && f.LastUid > 0);
        // Returns before ClientAsync, so no connection is opened when there is no eligible inbox.
        if (inbox is null) return;

        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        ctx.Report($"{ctx.Account.DisplayName}: {inbox.Name}");
        await SyncFolderAsync(client, inbox, ctx, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Server-reported attributes win: the client's Inbox object or the \Inbox attribute, then the
    /// special-use attributes in a fixed order. A name guess is used only for top-level folders and
    /// folders directly under the inbox. For example, "INBOX/Sent" without attributes is guessed by
    /// name, while "Projects/Sent" becomes None.
    /// </summary>
    static Model.SpecialFolder SpecialOf(ImapClient client, IMailFolder f)
    {
        if (f == client.Inbox || f.Attributes.HasFlag(FolderAttributes.Inbox))
            return Model.SpecialFolder.Inbox;
        if (f.Attributes.HasFlag(FolderAttributes.Sent)) return Model.SpecialFolder.Sent;
        if (f.Attributes.HasFlag(FolderAttributes.Drafts)) return Model.SpecialFolder.Drafts;
        if (f.Attributes.HasFlag(FolderAttributes.Trash)) return Model.SpecialFolder.Trash;
        if (f.Attributes.HasFlag(FolderAttributes.Junk)) return Model.SpecialFolder.Junk;
        if (f.Attributes.HasFlag(FolderAttributes.Archive)) return Model.SpecialFolder.Archive;
        // Unterordner außerhalb des Posteingangs nicht nach dem Namen als Sonderordner einordnen.
        if (f.ParentFolder is { FullName.Length: > 0 } && f.ParentFolder != client.Inbox)
            return Model.SpecialFolder.None;
        // Fallback for top-level folders and direct children of the inbox only.
        return FolderNames.Guess(f.Name);
    }

    /// <summary>
    /// Matches server folders to local mail folders by full name (RemoteId), creates or updates
    /// items, writes only those that changed, and deletes local folders the server no longer lists,
    /// together with their messages. Returns the items in processing order, so parents come before
    /// their children.
    /// </summary>
    static async Task<List<FolderItem>> SyncFolderListAsync(ImapClient client, SyncContext ctx,
        CancellationToken ct)
    {
        Storage.IMailStore store = ctx.Store;
        List<FolderItem> local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        // Keyed by server full name; ToDictionary throws if two local mail folders share a
        // RemoteId.
        Dictionary<string, FolderItem> byRemote = local.Where(f => f.RemoteId != null && f.Kind == FolderKind.Mail)
            .ToDictionary(f => f.RemoteId!);

        // Uses the first personal namespace; when the server reports none, it falls back to a root
        // with '/' separator and empty prefix.
        FolderNamespace ns = client.PersonalNamespaces.FirstOrDefault() ?? new FolderNamespace('/', string.Empty);
        IList<IMailFolder> top = await client.GetFoldersAsync(ns, cancellationToken: ct).ConfigureAwait(false);
        List<IMailFolder> remote = top.ToList();
        // The inbox is put in front if the listing left it out, so it is always matched and
        // classified.
        if (!remote.Contains(client.Inbox)) remote.Insert(0, client.Inbox);

        var taken = new HashSet<Model.SpecialFolder>();
        var result = new List<FolderItem>();
        var touched = new List<FolderItem>();
        // Sorting by separator count handles "A" (depth 0) before "A/B" (depth 1). A parent's
        // entry, including one created in this run, is therefore already in byRemote when its
        // children look up parentId.
        foreach (IMailFolder f in remote.OrderBy(f => f.FullName.Count(c => c == f.DirectorySeparator)))
        {
            // Folders the server marks as non-existent get no item, but their names are still in
            // remoteNames below, so existing local entries survive.
            if (f.Attributes.HasFlag(FolderAttributes.NonExistent)) continue;
            Model.SpecialFolder special = SpecialOf(client, f);
            // Only the first folder of each special kind keeps it; later ones become plain
            // folders. Given the depth sort, two folders flagged \Sent yield one Sent, the
            // shallower one.
            if (special != Model.SpecialFolder.None && !taken.Add(special)) special = Model.SpecialFolder.None;

            string? parentId = null;
            if (f.ParentFolder is { FullName.Length: > 0 } && byRemote.TryGetValue(f.ParentFolder.FullName, out FolderItem? parent))
                parentId = parent.Id;

            // Special folders get the display name from FolderNames.Display regardless of their
            // server name; others keep the server name.
            string name = special != Model.SpecialFolder.None ? FolderNames.Display(special) : f.Name;
            bool noSelect = f.Attributes.HasFlag(FolderAttributes.NoSelect);

            if (!byRemote.TryGetValue(f.FullName, out FolderItem? item))
            {
                // A new item is registered in byRemote right away, so subfolders processed later
                // in this loop can resolve it as their parent.
                item = new FolderItem { AccountId = ctx.Account.Id, RemoteId = f.FullName, Kind = FolderKind.Mail };
                byRemote[f.FullName] = item;
                touched.Add(item);
            }
            else if (item.Name != name || item.ParentId != parentId || item.Special != special
                     || (noSelect && !item.NoSync))
            {
                // An existing item is written only when name, parent or special kind changed, or
                // when a NoSelect folder is not yet NoSync; unchanged items cause no store write.
                touched.Add(item);
            }

            // Values are assigned to every item, written or not, so the returned list carries the
            // current server view.
            item.Name = name;
            item.ParentId = parentId;
            item.Special = special;
            // This method only sets NoSync and never clears it.
            if (noSelect) item.NoSync = true;  // nur als Knoten anzeigen
            item.SortOrder = FolderNames.Order(special);
            result.Add(item);
        }
        // All new and changed folders go to the store in one batched write.
        if (touched.Count > 0) await store.UpsertManyAsync(Collections.Folders, touched).ConfigureAwait(false);

        // Ordner, die auf dem Server nicht mehr existieren, gehören samt ihrem Inhalt weg;
        // sonst lässt jeder Abgleich die alte Ordnerliste im Baum stehen.
        var remoteNames = new HashSet<string>(remote.Select(f => f.FullName));
        // The local list is snapshotted with ToList, and any local mail folder whose full name was
        // not in the server listing is removed.
        foreach (FolderItem gone in local.Where(f => f.Kind == FolderKind.Mail
                     && f.RemoteId != null && !remoteNames.Contains(f.RemoteId)).ToList())
        {
            // Messages and blobs go before the folder row, so no message is left pointing at a
            // deleted folder.
            await DeleteFolderContentAsync(store, gone).ConfigureAwait(false);
            await store.DeleteAsync<FolderItem>(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>
    /// Removes every message of a folder plus the blobs of those with a loaded body.
    /// SyncFolderListAsync uses it for vanished folders, and SyncFolderAsync uses it when
    /// UIDVALIDITY changes.
    /// </summary>
    internal static async Task DeleteFolderContentAsync(Storage.IMailStore store, FolderItem folder)
    {
        // Blobs per Schlüssel gesucht statt die Nachrichten einzeln nachzuladen.
        IReadOnlyList<KeyValuePair<string, string>> bodies = await store.QueryKeysAsync<MailItem>(Collections.Messages,
            StoreQuery.By("FolderId", folder.Id).Where("BodyAvailable", true), "BodyAvailable")
            .ConfigureAwait(false);
        // Blobs are deleted first, because once the message rows are gone the body keys can no
        // longer be found by folder.
        await store.DeleteBlobsAsync(bodies.Select(i => i.Key).ToList()).ConfigureAwait(false);
        await store.DeleteManyAsync<MailItem>(Collections.Messages, StoreQuery.By("FolderId", folder.Id),
            folder.Id).ConfigureAwait(false);
    }

    /// <summary>Zusammenfassung der benötigten Felder (ohne Hauptteil), siehe MessageMapper.Apply.</summary>
    static FetchRequest SummaryRequest() => new(MessageSummaryItems.BodyStructure | MessageSummaryItems.Envelope
        | MessageSummaryItems.Flags | MessageSummaryItems.InternalDate | MessageSummaryItems.Size
        | MessageSummaryItems.References | MessageSummaryItems.UniqueId | MessageSummaryItems.PreviewText)
    {
        Headers = new HeaderSet([HeaderId.MessageId, HeaderId.References]),
    };

    /// <summary>
    /// Syncs one folder, opened read-only. A missing or unopenable folder is skipped without
    /// touching its state. The method resets on a UIDVALIDITY change, collects new UIDs, fetches
    /// their summaries newest first, matches waiting drafts, flags new incoming mail, removes
    /// messages gone from the server, refreshes flags and finally saves the folder state.
    /// </summary>
    static async Task SyncFolderAsync(ImapClient client, FolderItem folder, SyncContext ctx, CancellationToken ct)
    {
        Storage.IMailStore store = ctx.Store;
        IMailFolder imap;
        try
        {
            imap = await client.GetFolderAsync(folder.RemoteId!, ct).ConfigureAwait(false);
            await imap.OpenAsync(FolderAccess.ReadOnly, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is FolderNotFoundException or ImapCommandException)
        {
            // Returns without updating LastSyncUtc or other state, so the folder is simply retried
            // on the next sync.
            return;
        }
        try
        {
            // UIDVALIDITY geändert: alles verworfen, von null.
            if (folder.UidValidity != 0 && (long)imap.UidValidity != folder.UidValidity)
            {
                // For example, a stored value of 1234 against a server value of 5678 discards all
                // local content and zeroes LastUid and HighestModSeq, so the run below proceeds as
                // an initial load. A stored value of 0 (never synced) never triggers this.
                await DeleteFolderContentAsync(store, folder).ConfigureAwait(false);
                folder.LastUid = 0;
                folder.HighestModSeq = 0;
            }
            // Decided after the possible reset, so a UIDVALIDITY change also leads to a full
            // window search.
            bool initial = folder.LastUid == 0;
            // Only changed on the in-memory item here; it reaches the store with the UpsertAsync
            // at the end of the method.
            folder.UidValidity = imap.UidValidity;
            // Captured once, so the window saved as CachedSinceUtc is the one actually searched.
            DateTime since = ctx.OfflineSinceUtc;

            List<UniqueId> newUids;
            // Holds the pre-run last UID; folder.LastUid is raised later, but the new-incoming
            // test must compare against the old value.
            long lastUid = folder.LastUid;
            // Loaded at most once per run, either for the widened window or lazily before
            // fetching.
            HashSet<string>? known = null;
            if (initial)
            {
                // Ersteinrichtung: das Datumsfenster als SEARCH mit Internaldate auf dem
                // Server, nicht per Durchlauf über alle UIDs.
                newUids = (await imap.SearchAsync(InWindow(ctx), ct).ConfigureAwait(false)).ToList();
            }
            else
            {
                // The range starts one above the last known UID, clamped to uint.MaxValue; for
                // LastUid 4100 this searches 4101:*.
                UniqueIdRange range = new(new UniqueId(imap.UidValidity,
                    (uint)Math.Min(folder.LastUid + 1, uint.MaxValue)), UniqueId.MaxValue);
                // Filtered again because an IMAP "n:*" range always includes the highest UID even
                // when it is below n. With LastUid 4100 and no new mail, the server answers 4100,
                // and this filter drops it.
                newUids = (await imap.SearchAsync(SearchQuery.Uids(range), ct).ConfigureAwait(false))
                    .Where(u => (long)u.Id > folder.LastUid).ToList();

                // Fensteränderung: nach längerem Rückblick nachschlagen, was im neuen, weiteren
                // Fenster liegt und nicht lokal ist. Die letzte UID allein weiß davon nichts.
                if (folder.CachedSinceUtc is { } cached && since < cached.AddDays(-2))
                {
                    known = await KnownUidsAsync(store, folder).ConfigureAwait(false);
                    IList<UniqueId> window = await imap.SearchAsync(InWindow(ctx), ct).ConfigureAwait(false);
                    // Keeps window UIDs at or below LastUid that are not stored; UIDs above
                    // LastUid are already in newUids.
                    List<UniqueId> widened = window.Where(u => (long)u.Id <= folder.LastUid
                        && !known.Contains(u.Id.ToString())).ToList();
                    if (widened.Count > 0)
                        newUids = newUids.Concat(widened).ToList();
                }
            }

            if (newUids.Count > 0)
            {
                // Die vorhandenen UIDs nicht je Nachricht nachfragen (n-mal Nachrichten lesen),
                // sondern einmal laden.
                known ??= await KnownUidsAsync(store, folder).ConfigureAwait(false);
                // Unterwegs als Entwurf abgelegte Nachrichten tragen ihre Kennung noch nicht und
                // warten darauf. Ohne diese Zuordnung entstünde beim Speichern eine zweite Kopie.
                List<MailItem> waiting = await store.QueryAsync<MailItem>(Collections.Messages,
                    StoreQuery.By("FolderId", folder.Id).Where("RemoteId", null)).ConfigureAwait(false);
                // Drafts of this folder with no RemoteId, keyed by Message-ID. Empty IDs are left
                // out, duplicates keep the first draft, and each draft can be claimed only once
                // because matches are removed.
                var unassigned = waiting.Where(m => m.MessageId.Length > 0)
                    .GroupBy(m => m.MessageId).ToDictionary(g => g.Key, g => g.First());

                // Von hinten her, also die neuesten zuerst.
                List<UniqueId> ordered = newUids.OrderByDescending(u => u.Id).ToList();
                // Each batch is fetched, mapped and stored before the next one. If the run is
                // cancelled midway, LastUid is not advanced, and the next run's known set skips
                // the batches already stored.
                for (int i = 0; i < ordered.Count; i += FetchBatch)
                {
                    ct.ThrowIfCancellationRequested();
                    List<MailItem> batch = (await imap.FetchAsync(ordered.Skip(i).Take(FetchBatch).ToList(),
                        SummaryRequest(), ct).ConfigureAwait(false)).Select(s =>
                    {
                        string id = s.UniqueId.Id.ToString();
                        if (known.Contains(id)) return null;  // schon lokal (Eigenkopie beim Senden/Kopieren)
                        // Unterwegs beim Senden abgelegte Entwürfe erreichen den Server nicht
                        // gleichzeitig. Wer im selben Durchlauf eintrifft, wird erkannt.
                        string key = MessageMapper.NormalizeMessageId(s.Envelope?.MessageId);
                        // A server message whose normalized Message-ID matches a waiting draft
                        // takes over that draft instead of creating a second item.
                        if (key.Length > 0 && unassigned.Remove(key, out MailItem? draft))
                        {
                            // The draft keeps its local Id and content and only gains its server
                            // UID, so the upsert below updates it in place.
                            draft.RemoteId = id;
                            return draft;
                        }
                        // Otherwise a fresh item is built from the summary, using the same mapping
                        // as SummariesAsync.
                        MailItem item = new() { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = id };
                        MessageMapper.Apply(item, s);
                        return item;
                    }).Where(m => m != null).Cast<MailItem>().ToList();

                    // Neu eingetroffene an der letzten bekannten UID messen, alte Nachrichten nicht.
                    List<MailItem> incoming = batch.Where(m =>
                        long.TryParse(m.RemoteId, out long uid) && uid > lastUid
                        && RuleEngine.IsNewIncoming(folder, initial, m, ctx.SharedInboxRules)).ToList();
                    // Marks the message for the rule pass.
                    foreach (MailItem m in incoming) m.RulesPending = true;
                    List<MailItem> unread = incoming.Where(m => m.IsRead).ToList();
                    // New incoming messages that arrive already read are set unread locally. A
                    // SetRead operation with Data "0" is queued below, and ExecuteAsync turns it
                    // into a removal of \Seen on the server.
                    foreach (MailItem m in unread) m.IsRead = false;

                    // The batch is stored before the pending operations that refer to its items.
                    await store.UpsertManyAsync(Collections.Messages, batch).ConfigureAwait(false);
                    if (unread.Count > 0)
                        await store.UpsertManyAsync(Collections.Pending,
                            unread.Select(m => new PendingOperation
                            {
                                AccountId = ctx.Account.Id, Kind = PendingOperationKind.SetRead,
                                ItemId = m.Id, RemoteId = m.RemoteId, FolderId = m.FolderId, Data = "0",
                            }).ToList()).ConfigureAwait(false);
                    // Collected for SyncAsync, which calls HandleNewMessagesAsync right after the
                    // inbox folder.
                    ctx.NewInboxMessages.AddRange(incoming);
                    // Progress is reported only on initial loads; 450 UIDs report 200, 400 and
                    // then 450 of 450.
                    if (initial) ctx.Report(L.T("{0}: {1} ({2} von {3})", ctx.Account.DisplayName, folder.Name,
                        Math.Min(i + FetchBatch, ordered.Count), ordered.Count));
                }
                // Max keeps LastUid from dropping when only older, widened-window UIDs were
                // fetched.
                folder.LastUid = Math.Max(folder.LastUid, newUids.Max(u => (long)u.Id));
            }

            // Nachrichten, die der Server nicht mehr kennt: von einem anderen Rechner gelöscht
            // oder verschoben. Bei der Ersteinrichtung gibt es noch nichts Lokales, das
            // abzugleichen wäre.
            if (!initial)
            {
                // The full server UID list, compared as strings against the stored RemoteId
                // values.
                IList<UniqueId> all = await imap.SearchAsync(SearchQuery.All, ct).ConfigureAwait(false);
                HashSet<string> serverUids = [.. all.Select(u => u.Id.ToString())];
                List<KeyValuePair<string, string>> localKeys = await store.QueryKeysAsync<MailItem>(Collections.Messages,
                    StoreQuery.By("FolderId", folder.Id), nameof(MailItem.RemoteId)).ConfigureAwait(false);
                foreach ((string id, string uid) in localKeys)
                {
                    // Entries are kept when their key value is empty (not yet on the server), when
                    // the server still has the UID, or when local changes to the item are still
                    // pending.
                    if (uid.Length == 0 || serverUids.Contains(uid) || ctx.ItemsWithPendingChanges.Contains(id))
                        continue;
                    // Blob and row are deleted one message at a time.
                    await store.DeleteBlobAsync(id).ConfigureAwait(false);
                    await store.DeleteAsync<MailItem>(Collections.Messages, id, folder.Id).ConfigureAwait(false);
                }

                // Only messages still on the server take part in flag sync. localKeys was read
                // before the deletions above, so it is filtered by serverUids.
                await SyncFlagsAsync(client, imap, folder,
                    [.. localKeys.Where(k => serverUids.Contains(k.Value))], ctx, ct).ConfigureAwait(false);
            }

            // Stored only after SyncFlagsAsync, which compares the previous value with the
            // server's value to find changes.
            folder.HighestModSeq = (long)imap.HighestModSeq;
            folder.LastSyncUtc = DateTime.UtcNow;
            // Saved so the next run can detect a wider window by comparing against it.
            folder.CachedSinceUtc = since;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        }
        finally
        {
            // Closing in finally leaves no folder selected on the shared connection, even after an
            // exception.
            if (imap.IsOpen) await imap.CloseAsync().ConfigureAwait(false);
        }
    }

    /// <summary>Die Suche nach dem Datenabrufzeitpunkt, nicht nach der Sendung, in deren
    /// Ortszeit: sie bezeichnet, wann die Nachricht den Server erreichte.</summary>
    static SearchQuery InWindow(SyncContext ctx) => ctx.OfflineLimited
        ? SearchQuery.DeliveredAfter(ctx.OfflineSinceUtc.ToLocalTime())
        : SearchQuery.All;

    /// <summary>
    /// Returns the stored RemoteId values of a folder's messages as a set, using one key query
    /// instead of loading each message.
    /// </summary>
    static async Task<HashSet<string>> KnownUidsAsync(Storage.IMailStore store, FolderItem folder)
        => (await store.QueryKeysAsync<MailItem>(Collections.Messages,
            StoreQuery.By("FolderId", folder.Id), nameof(MailItem.RemoteId)).ConfigureAwait(false))
            .Select(k => k.Value).ToHashSet();

    /// <summary>
    /// Refreshes local flags from the server. With CONDSTORE and a stored mod-sequence, it fetches
    /// only messages changed since then; otherwise it fetches flags for every given UID. Read and
    /// flagged state are compared via key queries, and a message is loaded only when something
    /// differs.
    /// </summary>
    static async Task SyncFlagsAsync(ImapClient client, IMailFolder imap, FolderItem folder,
        List<KeyValuePair<string, string>> localKeys, SyncContext ctx, CancellationToken ct)
    {
        // Nothing local to compare, so there is no server round trip.
        if (localKeys.Count == 0) return;
        Storage.IMailStore store = ctx.Store;
        // Maps a server UID string to the local item id.
        Dictionary<string, string> idByUid = localKeys.ToDictionary(k => k.Value, k => k.Key);
        // HighestModSeq is 0 after an initial load or a UIDVALIDITY reset, so the first flag sync
        // afterwards fetches all UIDs.
        bool changesOnly = client.Capabilities.HasFlag(ImapCapabilities.CondStore)
                           && folder.HighestModSeq > 0;

        IList<IMessageSummary> summaries;
        if (changesOnly)
        {
            // Liefert nur Nachrichten, deren Markierungen sich seit dem letzten Lauf geändert haben.
            if (folder.HighestModSeq == (long)imap.HighestModSeq) return;
            // A CHANGEDSINCE fetch over all UIDs. Results for UIDs with no local item are skipped
            // by the lookup below.
            summaries = await imap.FetchAsync(UniqueIdRange.All, (ulong)folder.HighestModSeq,
                MessageSummaryItems.Flags | MessageSummaryItems.UniqueId, ct).ConfigureAwait(false);
        }
        else
        {
            // Stored RemoteIds are parsed back into UIDs.
            List<UniqueId> uids = localKeys.Select(k => new UniqueId(uint.Parse(k.Value))).ToList();
            summaries = await imap.FetchAsync(uids, MessageSummaryItems.Flags | MessageSummaryItems.UniqueId,
                ct).ConfigureAwait(false);
        }

        // Read and flagged states are each loaded once as key values; "1" counts as true, anything
        // else as false.
        Dictionary<string, bool> readState = (await store.QueryKeysAsync<MailItem>(Collections.Messages,
            StoreQuery.By("FolderId", folder.Id), nameof(MailItem.IsRead)).ConfigureAwait(false))
            .ToDictionary(k => k.Key, k => k.Value == "1");
        Dictionary<string, bool> flagState = (await store.QueryKeysAsync<MailItem>(Collections.Messages,
            StoreQuery.By("FolderId", folder.Id), nameof(MailItem.Flag)).ConfigureAwait(false))
            .ToDictionary(k => k.Key, k => k.Value == "1");
        List<MailItem> updates = new();

        // Gelesen und markiert lassen sich an den Schlüssellisten prüfen; beantwortet und
        // weitergeleitet erst am geladenen Eintrag.
        var candidates = new List<(string MailId, IMessageSummary Summary)>();
        foreach (IMessageSummary s in summaries)
        {
            // Summaries the server returned without flags are ignored.
            if (!s.Flags.HasValue) continue;
            if (!idByUid.TryGetValue(s.UniqueId.Id.ToString(), out string? mailId)) continue;
            // Woran gerade etwas geschrieben wird, behält seinen Stand.
            if (ctx.ItemsWithPendingChanges.Contains(mailId)) continue;

            bool read = s.Flags.Value.HasFlag(MessageFlags.Seen);
            bool flag = s.Flags.Value.HasFlag(MessageFlags.Flagged);
            // True when the server has \Answered set or the forwarded keyword present.
            bool needSummary = s.Flags.Value.HasFlag(MessageFlags.Answered) || MessageMapper.IsForwarded(s.Keywords);
            // When read and flagged both match, no item is loaded. A missing key falls through to
            // the full load.
            if (readState.TryGetValue(mailId, out bool r) && r == read
                && flagState.TryGetValue(mailId, out bool f) && f == flag)
            {
                // Only in changes-only mode does a message with unchanged read and flagged state
                // get a second look for answered or forwarded.
                if (needSummary && changesOnly) candidates.Add((mailId, s));
                continue;
            }
            // Something differs, so the item is loaded and all its flags are applied from the
            // server.
            MailItem? item = await store.GetAsync<MailItem>(Collections.Messages, mailId).ConfigureAwait(false);
            if (item is null) continue;
            MessageMapper.ApplyFlags(item, s.Flags.Value, s.Keywords);
            updates.Add(item);
        }
        // Beantwortet und weitergeleitet nur für Nachrichten mit geänderten Markierungen prüfen.
        foreach ((string mailId, IMessageSummary s) in candidates)
        {
            // Candidates are loaded only after the loop, and only those whose answered or
            // forwarded state differs are written.
            MailItem? item = await store.GetAsync<MailItem>(Collections.Messages, mailId).ConfigureAwait(false);
            if (item is null) continue;
            // Flags has a value here, because summaries without flags were skipped before becoming
            // candidates.
            if (item.IsAnswered != s.Flags!.Value.HasFlag(MessageFlags.Answered)
                || item.IsForwarded != MessageMapper.IsForwarded(s.Keywords))
            {
                MessageMapper.ApplyFlags(item, s.Flags.Value, s.Keywords);
                updates.Add(item);
            }
        }
        // All changes are written in one batch.
        if (updates.Count > 0)
            await store.UpsertManyAsync(Collections.Messages, updates).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads up to BodiesPerRound messages of the account that lack a body and were received at or
    /// after OfflineSinceUtc, newest first. They are grouped by folder so each folder is opened
    /// once, and each message is fetched whole and saved through MessageMapper.SaveBodyAsync.
    /// </summary>
    static async Task DownloadBodiesAsync(ImapClient client, SyncContext ctx, CancellationToken ct)
    {
        // Neueste zuerst, nur im Zeitfenster.
        List<MailItem> pending = await ctx.Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By("AccountId", ctx.Account.Id).Where("BodyAvailable", false)
            .Where("ReceivedUtc", QueryOp.Ge, ctx.OfflineSinceUtc)
            .OrderByDesc(nameof(MailItem.ReceivedUtc)).Limit(BodiesPerRound)).ConfigureAwait(false);
        if (pending.Count == 0) return;
        // Je Ordner gruppiert, damit jeder Ordner nur einmal geöffnet wird.
        List<FolderItem> folderList = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        Dictionary<string, FolderItem> folders = folderList.ToDictionary(f => f.Id);
        int done = 0;

        // Items without a RemoteId exist only locally and are skipped; groups follow the
        // newest-first order of their first message.
        foreach (IGrouping<string, MailItem> group in pending.Where(p => p.RemoteId != null).GroupBy(p => p.FolderId))
        {
            // Groups whose folder is unknown or not on the server are skipped.
            if (!folders.TryGetValue(group.Key, out FolderItem? folder) || folder.RemoteId is null) continue;
            IMailFolder imap = await client.GetFolderAsync(folder.RemoteId, ct).ConfigureAwait(false);
            // Unlike SyncFolderAsync, errors opening a folder are not caught here and end the body
            // round.
            await imap.OpenAsync(FolderAccess.ReadOnly, ct).ConfigureAwait(false);
            try
            {
                foreach (MailItem item in group)
                {
                    ct.ThrowIfCancellationRequested();
                    // The counter runs across all groups, against the size of the whole query
                    // result.
                    ctx.Report(L.T("{0}: Nachrichten laden ({1} von {2})", ctx.Account.DisplayName, ++done, pending.Count));
                    try
                    {
                        using MemoryStream ms = new();
                        // A message no longer on the server is skipped by the catch below; its
                        // body stays unavailable, so it is queried again in the next round.
                        MimeMessage mime = await imap.GetMessageAsync(new UniqueId(uint.Parse(item.RemoteId!)), ct).ConfigureAwait(false);
                        await mime.WriteToAsync(ms, ct).ConfigureAwait(false);
                        await MessageMapper.SaveBodyAsync(ctx.Store, item, ms.ToArray()).ConfigureAwait(false);
                    }
                    catch (MessageNotFoundException) { }
                }
            }
            finally { await imap.CloseAsync().ConfigureAwait(false); }
        }
    }

    /// <summary>Die ganze Nachricht direkt vom Server holen (noch nicht geladener Hauptteil).</summary>
    public async Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct)
    {
        // Returns null when the folder is unknown or either the folder or the message has no
        // server id. Otherwise it uses the shared connection and closes the folder afterwards.
        FolderItem? folder = await ctx.Store.GetAsync<FolderItem>(Collections.Folders, item.FolderId).ConfigureAwait(false);
        if (folder?.RemoteId is null || item.RemoteId is null) return null;
        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        IMailFolder imap = await client.GetFolderAsync(folder.RemoteId, ct).ConfigureAwait(false);
        await imap.OpenAsync(FolderAccess.ReadOnly, ct).ConfigureAwait(false);
        try
        {
            MimeMessage mime = await imap.GetMessageAsync(new UniqueId(uint.Parse(item.RemoteId)), ct).ConfigureAwait(false);
            return MessageMapper.ToBytes(mime);
        }
        finally { await imap.CloseAsync().ConfigureAwait(false); }
    }

    /// <summary>Noch nicht lokal vorhandene Nachrichten eines Ordners nachladen („Mehr laden“). Zurück:
    /// die neuen Kopfzeilen und ob es weitere gibt.</summary>
    public async Task<(List<MailItem> New, bool HasMore)> FetchOlderAsync(FolderItem folder, int max,
        SyncContext ctx, CancellationToken ct)
    {
        // Lists all server UIDs, removes those already stored and returns summaries of the newest
        // max; the items are not stored here. With 500 missing and max 100, it returns 100 items
        // and HasMore true.
        if (folder.RemoteId is null) return ([], false);
        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        IMailFolder imap = await client.GetFolderAsync(folder.RemoteId, ct).ConfigureAwait(false);
        await imap.OpenAsync(FolderAccess.ReadOnly, ct).ConfigureAwait(false);
        try
        {
            HashSet<string> known = await KnownUidsAsync(ctx.Store, folder).ConfigureAwait(false);
            IList<UniqueId> all = await imap.SearchAsync(SearchQuery.All, ct).ConfigureAwait(false);
            List<UniqueId> missing = all.Where(u => !known.Contains(u.Id.ToString())).OrderByDescending(u => u.Id).ToList();
            // SummariesAsync re-sorts by received time, so the result order is by date, not by
            // UID.
            List<MailItem> items = await SummariesAsync(imap, folder, missing.Take(max).ToList(), ct).ConfigureAwait(false);
            return (items, missing.Count > max);
        }
        finally { await imap.CloseAsync().ConfigureAwait(false); }
    }

    /// <summary>Suche nach Stichwörtern (Text, Kopf und Hauptteil) in den angegebenen Ordnern. Mehrere
    /// Stichwörter müssen alle zutreffen (UND).</summary>
    public async Task<List<MailItem>> SearchAsync(string text, IReadOnlyList<FolderItem> folders,
        int max, SyncContext ctx, CancellationToken ct)
    {
        // Words are ANDed as message-contains searches, so "report budget" must match both. An
        // empty word list returns before any connection is made.
        IReadOnlyList<string> words = StoreQuery.SplitWords(text);
        if (words.Count == 0) return [];
        SearchQuery query = words.Select<string, SearchQuery>(SearchQuery.MessageContains).Aggregate((a, b) => a.And(b));
        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        List<MailItem> result = [];
        foreach (FolderItem folder in folders.Where(f => f.RemoteId != null)
                                             .OrderBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.Name))
        {
            ct.ThrowIfCancellationRequested();
            // Stops once max results are collected; with max 50 and 30 hits in the first folder,
            // the next folder contributes at most 20.
            if (result.Count >= max) break;
            ctx.Report(L.T("{0}: auf dem Server suchen ({1})", ctx.Account.DisplayName, folder.Name));
            IMailFolder imap;
            try
            {
                imap = await client.GetFolderAsync(folder.RemoteId!, ct).ConfigureAwait(false);
                // Folders that are missing on the server or cannot be opened are skipped and the
                // search goes on.
                await imap.OpenAsync(FolderAccess.ReadOnly, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is FolderNotFoundException or ImapCommandException) { continue; }
            try
            {
                IList<UniqueId> hits = await imap.SearchAsync(query, ct).ConfigureAwait(false);
                // Takes the highest UIDs, meaning the newest in that folder, up to the remaining
                // room.
                List<UniqueId> newest = hits.OrderByDescending(u => u.Id).Take(max - result.Count).ToList();
                result.AddRange(await SummariesAsync(imap, folder, newest, ct).ConfigureAwait(false));
            }
            finally { await imap.CloseAsync().ConfigureAwait(false); }
        }
        return result;
    }

    /// <summary>
    /// Fetches summaries in FetchBatch chunks and maps them to unsaved MailItems. The result is
    /// sorted by received time across all batches.
    /// </summary>
    static async Task<List<MailItem>> SummariesAsync(IMailFolder imap, FolderItem folder, IList<UniqueId> uids,
        CancellationToken ct)
    {
        var items = new List<MailItem>();
        for (int i = 0; i < uids.Count; i += FetchBatch)
        {
            IList<IMessageSummary> summaries = await imap.FetchAsync(uids.Skip(i).Take(FetchBatch).ToList(),
                SummaryRequest(), ct).ConfigureAwait(false);
            foreach (IMessageSummary s in summaries)
            {
                MailItem item = new()
                {
                    AccountId = folder.AccountId, FolderId = folder.Id, RemoteId = s.UniqueId.Id.ToString(),
                };
                MessageMapper.Apply(item, s);
                items.Add(item);
            }
        }
        return items.OrderByDescending(m => m.ReceivedUtc).ToList();
    }

    /// <summary>Nachricht in einen Ordner ablegen. Zurück: die UID auf dem Server.</summary>
    public async Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct)
    {
        // Returns null when the folder is not on the server, or when the server reports no UID for
        // the appended message.
        if (folder.RemoteId is null) return null;
        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        IMailFolder imap = await client.GetFolderAsync(folder.RemoteId, ct).ConfigureAwait(false);
        MimeMessage message = MessageMapper.Parse(mime);
        // Only \Seen is ever set on the appended copy.
        MessageFlags flags = seen ? MessageFlags.Seen : MessageFlags.None;
        UniqueId? uid = await imap.AppendAsync(new AppendRequest(message, flags), ct).ConfigureAwait(false);
        return uid?.Id.ToString();
    }

    /// <summary>
    /// Opens a local folder's server counterpart read-write on the shared connection. It returns
    /// null when the folder is unknown or not on the server, and the caller must close the returned
    /// folder.
    /// </summary>
    async Task<(IMailFolder Imap, FolderItem Item)?> OpenAsync(SyncContext ctx, string folderId, CancellationToken ct)
    {
        FolderItem? local = await ctx.Store.GetAsync<FolderItem>(Collections.Folders, folderId).ConfigureAwait(false);
        if (local?.RemoteId is null) return null;
        ImapClient client = await ClientAsync(ctx, ct).ConfigureAwait(false);
        IMailFolder imap = await client.GetFolderAsync(local.RemoteId, ct).ConfigureAwait(false);
        await imap.OpenAsync(FolderAccess.ReadWrite, ct).ConfigureAwait(false);
        return (imap, local);
    }

    /// <summary>
    /// Runs one queued operation against the server. When the required local or server parts are
    /// missing, most kinds return without error; unknown kinds do nothing.
    /// </summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        Storage.IMailStore store = ctx.Store;
        ImapClient client;
        switch (op.Kind)
        {
            case PendingOperationKind.SetRead:
            case PendingOperationKind.SetFlag:
            case PendingOperationKind.Delete:
                if (op.RemoteId.Length == 0) return;  // nie auf dem Server angelegt
                // Operations whose folder is unknown locally or not on the server end here without
                // error.
                if (await OpenAsync(ctx, op.FolderId, ct).ConfigureAwait(false) is not (IMailFolder imap, _)) return;
                try
                {
                    try
                    {
                        // The queued RemoteId is the message UID in its source folder.
                        UniqueId uid = new(uint.Parse(op.RemoteId));
                        if (op.Kind == PendingOperationKind.SetRead)
                        {
                            // Data "1" adds \Seen and any other value removes it; Silent
                            // suppresses the server's flag echo.
                            StoreFlagsRequest req = new(op.Data == "1" ? StoreAction.Add : StoreAction.Remove,
                                MessageFlags.Seen) { Silent = true };
                            await imap.StoreAsync(uid, req, ct).ConfigureAwait(false);
                        }
                        else if (op.Kind == PendingOperationKind.SetFlag)
                        {
                            (MessageFlags Flag, bool On) cmd = ParseFlag(op.Data);
                            StoreAction act = cmd.On ? StoreAction.Add : StoreAction.Remove;
                            // Data starting with "forwarded:" stores the $Forwarded keyword, using
                            // only the on/off part from ParseFlag. "answered:0" removes \Answered,
                            // and any other prefix sets or clears \Flagged.
                            StoreFlagsRequest req = op.Data.StartsWith("forwarded:", StringComparison.Ordinal)
                                ? new StoreFlagsRequest(act, new[] { "$Forwarded" }) { Silent = true }
                                : new StoreFlagsRequest(act, cmd.Flag) { Silent = true };
                            await imap.StoreAsync(uid, req, ct).ConfigureAwait(false);
                        }
                        else
                        {
                            // Marks the message \Deleted, then expunges. With UIDPLUS only this
                            // UID is expunged; without it, a plain EXPUNGE removes every message
                            // in the folder already marked \Deleted.
                            await imap.StoreAsync(uid, new StoreFlagsRequest(StoreAction.Add, MessageFlags.Deleted)
                            { Silent = true }, ct).ConfigureAwait(false);
                            if (_client!.Capabilities.HasFlag(ImapCapabilities.UidPlus))
                                await imap.ExpungeAsync([uid], ct).ConfigureAwait(false);
                            else
                                await imap.ExpungeAsync(ct).ConfigureAwait(false);
                        }
                    }
                    catch (MessageNotFoundException) { }
                }
                finally { await imap.CloseAsync().ConfigureAwait(false); }
                break;

            case PendingOperationKind.Move:
                FolderItem? target = await store.GetAsync<FolderItem>(Collections.Folders, op.TargetFolderId).ConfigureAwait(false);
                // Both the target folder and the message must exist on the server, otherwise the
                // move is dropped.
                if (target?.RemoteId is null || op.RemoteId.Length == 0) return;
                if (await OpenAsync(ctx, op.FolderId, ct).ConfigureAwait(false) is not (IMailFolder src, _)) return;
                try
                {
                    try
                    {
                        IMailFolder dst = await _client!.GetFolderAsync(target.RemoteId, ct).ConfigureAwait(false);
                        // newUid is the message's UID in the target folder when the server reports
                        // one.
                        UniqueId? newUid = await src.MoveToAsync(new UniqueId(uint.Parse(op.RemoteId)), dst, ct).ConfigureAwait(false);

                        MailItem? item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
                        if (item is not null)
                        {
                            if (newUid is not null)
                            {
                                // With a new UID, the local item follows the message into the
                                // target folder and keeps its Id and body.
                                item.RemoteId = newUid.Value.Id.ToString();
                                item.FolderId = target.Id;
                                await store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
                            }
                            else
                            {
                                // Without a new UID, the local copy is removed; a later sync of
                                // the target folder can fetch the message as a new one.
                                await store.DeleteBlobAsync(item.Id).ConfigureAwait(false);
                                await store.DeleteAsync<MailItem>(Collections.Messages, item.Id, item.FolderId).ConfigureAwait(false);
                            }
                        }
                    }
                    catch (MessageNotFoundException) { }
                }
                finally { await src.CloseAsync().ConfigureAwait(false); }
                break;

            case PendingOperationKind.Send:
                await SendAsync(op, ctx, ct).ConfigureAwait(false);
                break;

            case PendingOperationKind.Append:
                MailItem? draft = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
                FolderItem? folderItem = draft is null ? null
                    : await store.GetAsync<FolderItem>(Collections.Folders, draft.FolderId).ConfigureAwait(false);
                // The draft, its folder and its MIME blob are all needed; each lookup is skipped
                // once the draft is missing.
                byte[]? mime = draft is null ? null : await store.GetBlobAsync(draft.Id).ConfigureAwait(false);
                // A draft whose folder exists only locally throws, so the caller sees that the
                // folder still has to be created on the server.
                if (folderItem is { RemoteId: null } && draft?.RemoteId is null)
                    throw new InvalidOperationException(L.T("Ordner „{0}“ ist noch nicht auf dem Server angelegt.", folderItem.Name));
                // Any other missing piece, or a draft that already has a server UID, ends the
                // operation silently, so a draft is never appended twice.
                if (draft is null || folderItem?.RemoteId is null || mime is null || draft.RemoteId is not null) return;
                string? appended = await AppendAsync(folderItem, mime, draft.IsRead, ctx, ct).ConfigureAwait(false);
                if (appended is not null)
                {
                    // The returned UID becomes the draft's RemoteId, which lets the next folder
                    // sync recognize it as known.
                    draft.RemoteId = appended;
                    await store.UpsertAsync(Collections.Messages, draft).ConfigureAwait(false);
                }
                break;

            case PendingOperationKind.CreateFolder:
                FolderItem? created = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
                // Already created on the server, so nothing is done.
                if (created is null || created.RemoteId is not null) return;
                client = await ClientAsync(ctx, ct).ConfigureAwait(false);
                FolderItem? createdParent = created.ParentId is null ? null
                    : await store.GetAsync<FolderItem>(Collections.Folders, created.ParentId).ConfigureAwait(false);
                // The folder is created under its parent when that parent is on the server,
                // otherwise under the personal namespace root.
                IMailFolder parentImap = createdParent?.RemoteId is not null
                    ? await client.GetFolderAsync(createdParent.RemoteId, ct).ConfigureAwait(false)
                    : client.GetFolder(client.PersonalNamespaces.FirstOrDefault() ?? new FolderNamespace('/', string.Empty));
                IMailFolder? ns = await parentImap.CreateAsync(created.Name, isMessageFolder: true, ct).ConfigureAwait(false);
                if (ns is null) return;
                // Recording the new full name lets the next folder list sync match this item
                // instead of adding a duplicate.
                created.RemoteId = ns.FullName;
                await store.UpsertAsync(Collections.Folders, created).ConfigureAwait(false);
                break;

            case PendingOperationKind.RenameFolder:
            case PendingOperationKind.MoveFolder:
                FolderItem? rfolder = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
                // op.RemoteId holds the folder's old full name on the server.
                if (rfolder is null || op.RemoteId.Length == 0) return;
                client = await ClientAsync(ctx, ct).ConfigureAwait(false);
                IMailFolder orig = await client.GetFolderAsync(op.RemoteId, ct).ConfigureAwait(false);
                FolderItem? rparent = rfolder.ParentId is null ? null
                    : await store.GetAsync<FolderItem>(Collections.Folders, rfolder.ParentId).ConfigureAwait(false);
                // The new parent is the local parent's server folder when it exists. With no local
                // parent, the namespace root is used; otherwise the folder stays under its current
                // server parent.
                IMailFolder to = rparent?.RemoteId is not null
                    ? await client.GetFolderAsync(rparent.RemoteId, ct).ConfigureAwait(false)
                    : rfolder.ParentId is null
                        ? client.GetFolder(client.PersonalNamespaces.FirstOrDefault() ?? new FolderNamespace('/', string.Empty))
                        : orig.ParentFolder ?? client.GetFolder(client.PersonalNamespaces.First());
                // After RenameAsync, orig.FullName holds the new name, which is passed on for
                // rewriting the local RemoteIds.
                await orig.RenameAsync(to, rfolder.Name, ct).ConfigureAwait(false);
                await UpdateRemoteNamesAsync(store, ctx.Account.Id, op.RemoteId, orig.FullName).ConfigureAwait(false);
                break;

            case PendingOperationKind.DeleteFolder:
                // A folder never created on the server is skipped; one already gone on the server
                // counts as done.
                if (op.RemoteId.Length == 0) return;
                client = await ClientAsync(ctx, ct).ConfigureAwait(false);
                try
                {
                    IMailFolder del = await client.GetFolderAsync(op.RemoteId, ct).ConfigureAwait(false);
                    await del.DeleteAsync(ct).ConfigureAwait(false);
                }
                catch (FolderNotFoundException) { }
                break;

            case PendingOperationKind.EmptyFolder:
                // Marks every message in the folder \Deleted and expunges; local messages are not
                // touched here.
                if (await OpenAsync(ctx, op.FolderId, ct).ConfigureAwait(false) is not (IMailFolder ef, _)) return;
                try
                {
                    IList<UniqueId> all = await ef.SearchAsync(SearchQuery.All, ct).ConfigureAwait(false);
                    if (all.Count > 0)
                    {
                        await ef.StoreAsync(all, new StoreFlagsRequest(StoreAction.Add, MessageFlags.Deleted)
                        { Silent = true }, ct).ConfigureAwait(false);
                        await ef.ExpungeAsync(ct).ConfigureAwait(false);
                    }
                }
                finally { await ef.CloseAsync().ConfigureAwait(false); }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Rewrites the RemoteId of the renamed folder and of its descendants. For example, "Work"
    /// becoming "Archive/Work" turns "Work/Old" into "Archive/Work/Old".
    /// </summary>
    static async Task UpdateRemoteNamesAsync(Storage.IMailStore store, string accountId, string oldName, string newName)
    {
        List<FolderItem> all = await store.GetFoldersAsync(accountId).ConfigureAwait(false);
        var changed = new List<FolderItem>();
        Dictionary<string, FolderItem> byId = all.ToDictionary(f => f.Id);
        // The local folder that carried the old name, used as the root for the descendant check.
        string? rootId = all.FirstOrDefault(f => f.RemoteId == oldName)?.Id;
        foreach (FolderItem f in all.Where(f => f.RemoteId != null))
        {
            // A folder that shares only the prefix, such as "Workshop", is not rewritten, because
            // IsBelow requires its local parent chain to reach the root.
            if (f.RemoteId == oldName) f.RemoteId = newName;
            else if (f.RemoteId!.StartsWith(oldName, StringComparison.Ordinal) && f.RemoteId.Length > oldName.Length
                     && IsBelow(byId, f, rootId))
                f.RemoteId = newName + f.RemoteId[oldName.Length..];
            else continue;
            changed.Add(f);
        }
        // Runs even when no folder changed.
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
    }

    /// <summary>
    /// Follows ParentId links upward and stops at the root (true) or at a missing id (false).
    /// Without a root it always returns false.
    /// </summary>
    static bool IsBelow(Dictionary<string, FolderItem> byId, FolderItem f, string? rootId)
    {
        if (rootId is null) return false;
        for (string? p = f.ParentId; p != null; p = byId.TryGetValue(p, out FolderItem? up) ? up.ParentId : null)
            if (p == rootId) return true;
        return false;
    }

    /// <summary>
    /// Parses "name:value", where value "1" means on and a missing or other value means off.
    /// "answered:1" gives (Answered, true); any other name gives Flagged.
    /// </summary>
    internal static (MessageFlags Flag, bool On) ParseFlag(string data)
    {
        string[] parts = data.Split(':');
        bool on = parts.Length > 1 && parts[1] == "1";
        return parts[0] == "answered" ? (MessageFlags.Answered, on) : (MessageFlags.Flagged, on);
    }

    /// <summary>
    /// Sends a queued outbox item over SMTP and then files it under Sent. A missing item or MIME
    /// blob ends the operation without sending.
    /// </summary>
    async Task SendAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        Storage.IMailStore store = ctx.Store;
        MailItem? item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
        byte[]? mime = item is null ? null : await store.GetBlobAsync(item.Id).ConfigureAwait(false);
        if (item is null || mime is null) return;

        MimeMessage message = MessageMapper.Parse(mime);
        ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, item.Subject));
        await SmtpSender.SendAsync(ctx, message, ct).ConfigureAwait(false);

        FolderItem? sent = await store.GetSpecialFolderAsync(ctx.Account.Id, Model.SpecialFolder.Sent).ConfigureAwait(false);
        string? remoteId = null;
        // When the outgoing host name contains the checked substring, no copy is appended to the
        // Sent folder.
        bool gmail = ctx.Account.SmtpHost.Contains("gmail", StringComparison.OrdinalIgnoreCase);
        if (sent?.RemoteId is not null && ctx.Account.SaveSentOnServer && !gmail)
        {
            // Listed append errors are swallowed, so a failed copy to Sent does not fail a send
            // that has already completed; the item then stays in Sent without a UID.
            try { remoteId = await AppendAsync(sent, mime, true, ctx, ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is ImapCommandException or FolderNotFoundException) { }
        }
        // The local item is moved whether or not the server copy succeeded.
        await MoveOutboxItemToSentAsync(store, item, sent, remoteId).ConfigureAwait(false);
    }

    /// <summary>Den soeben gesendeten Postausgangs-Eintrag in den Sendeordner umlegen.</summary>
    internal static async Task MoveOutboxItemToSentAsync(Storage.IMailStore store, MailItem item, FolderItem? sent = null, string? remoteId = null)
    {
        // The outbox folder id is kept because FolderId is overwritten below, and both the delete
        // and the change record need the old value.
        string outboxFolderId = item.FolderId;
        // Without a Sent folder the local item is dropped; without a server UID it stays in Sent
        // and the next sync matches a server copy, if any, by its Message-ID.
        if (sent is null)
        {
            await store.DeleteBlobAsync(item.Id).ConfigureAwait(false);
            await store.DeleteAsync<MailItem>(Collections.Messages, item.Id, outboxFolderId).ConfigureAwait(false);
            return;
        }
        item.FolderId = sent.Id;
        item.RemoteId = remoteId;
        item.IsRead = true;
        // Received time is set to the moment of sending, so the item sorts as the newest in Sent.
        item.ReceivedUtc = DateTime.UtcNow;
        item.ModifiedUtc = DateTime.UtcNow;
        await store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
        // Records a Delete change for the item under the old outbox folder id.
        await store.AppendChangeAsync(Collections.Messages.Name, item.Id, outboxFolderId, ChangeKind.Delete).ConfigureAwait(false);
    }

    /// <summary>IDLE je Konto. Ohne IDLE wartet die Methode bis zum Abbruch; das Konto wird dann
    /// über seinen Takt abgefragt.</summary>
    public async Task WaitForPushAsync(SyncContext ctx, CancellationToken ct)
    {
        // With IDLE disabled for the account, this waits until cancellation and never connects.
        if (!ctx.Account.UseIdle) { await Task.Delay(Timeout.Infinite, ct).ConfigureAwait(false); return; }
        using ImapClient client = await ConnectAsync(ctx.Account, ctx.Account.UserName, ctx.Password, ct,
            ctx.Session.Settings).ConfigureAwait(false);
        // Uses its own connection, disposed on exit, separate from the shared client. A server
        // without IDLE is treated the same as disabled IDLE.
        if (!client.Capabilities.HasFlag(ImapCapabilities.Idle))
        {
            await Task.Delay(Timeout.Infinite, ct).ConfigureAwait(false);
            return;
        }

        IMailFolder inbox = client.Inbox;
        // Only the inbox is watched.
        await inbox.OpenAsync(FolderAccess.ReadOnly, ct).ConfigureAwait(false);

        // Viele Dienste kappen die IDLE-Verbindung nach etwa zehn Minuten. Nach spätestens neun
        // Minuten die Verbindung von sich aus nehmen und neu beginnen.
        using CancellationTokenSource done = new(TimeSpan.FromMinutes(9));
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Set by the event handler; tells whether IDLE ended because of a change or because of the
        // nine-minute limit.
        bool changed = false;
        // Any count, flag or expunge event ends IDLE early by cancelling the done source. The
        // catch covers an event arriving after that source was disposed.
        void Hit(object? s, EventArgs e)
        {
            changed = true;
            try { done.Cancel(); } catch (ObjectDisposedException) { }
        }
        inbox.CountChanged += Hit;
        inbox.MessageFlagsChanged += Hit;
        inbox.MessageExpunged += Hit;
        try
        {
            // The done token ends IDLE normally, while the linked caller token aborts it with an
            // OperationCanceledException.
            await client.IdleAsync(done.Token, linked.Token).ConfigureAwait(false);
        }
        finally
        {
            // Handlers are removed first, then the connection is closed with QUIT.
            // CancellationToken.None lets this cleanup run even when the caller has cancelled.
            inbox.CountChanged -= Hit;
            inbox.MessageFlagsChanged -= Hit;
            inbox.MessageExpunged -= Hit;
            if (client.IsConnected) await client.DisconnectAsync(true, CancellationToken.None).ConfigureAwait(false);
        }
        // When the limit passed without a change, a fresh connection starts a new IDLE. After a
        // change the method returns, so the caller can sync.
        if (!changed) await WaitForPushAsync(ctx, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Disconnect errors are swallowed, and the client is always disposed and cleared, so a later
    /// ClientAsync would open a new connection.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_client is not null)
        {
            try { if (_client.IsConnected) await _client.DisconnectAsync(true).ConfigureAwait(false); }
            catch (Exception) { }
            _client.Dispose();
            _client = null;
        }
    }
}
