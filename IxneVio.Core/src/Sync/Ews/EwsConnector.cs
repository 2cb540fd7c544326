/*
 * Keeps an account's mail, calendar, contact and task folders in step with an EWS server, and
 * sends queued local changes back to it. A sync first reconciles the folder list in
 * SyncFoldersAsync. It then pulls each folder page by page from a stored sync state, and
 * ApplyChangesAsync turns each page into store deletions and upserts. PIM folders are synced
 * before mail folders, but their first error is held back and rethrown only after all mail folders
 * have run. Every entry point gets its EwsClient through Client, which caches one instance per
 * connector and rebuilds it when the connection settings change. ExecuteAsync replays pending
 * operations and writes ids assigned by the server back into the store.
 */
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync.ActiveSync;

namespace WelnoTix.MailClient.IxneVio.Sync.Ews;

// Exchange Web Services: Ordner, Nachrichten, Kalender, Kontakte und Aufgaben werden per EWS syncronisiert

public sealed class EwsConnector : IAccountConnector, IAsyncDisposable
{
    // Distinguished-Folder-IDs, die der Server selbst kennt
    private static readonly string[] DistinguishedNames =
        ["inbox", "drafts", "sentitems", "deleteditems", "junkemail", "outbox", "calendar", "contacts", "tasks", "msgfolderroot"];

    /// <summary>
    /// Cached client shared by every sync and operation call. Only Client replaces it, and
    /// DisposeAsync disposes it.
    /// </summary>
    private EwsClient? _client;
    /// <summary>
    /// Settings key that built _client. It stays empty until the first Client call, so that first
    /// call always builds a client.
    /// </summary>
    private string _clientKey = string.Empty;

    /// <summary>
    /// Returns the cached client while the account's connection settings are unchanged. Otherwise
    /// it disposes the old client and builds a new one from the account and ctx.Password.
    /// </summary>
    private EwsClient Client(SyncContext ctx)
    {
        var a = ctx.Account;
        // Joins host, user name, protected password and certificate flag with '|'. Changing any
        // one of them, for example the host, gives a different key and forces a new client on the
        // next call.
        var key = a.IncomingHost + "|" + a.UserName + "|" + a.ProtectedPassword + "|" + a.AcceptAllCertificates;
        if (_client is not null && key == _clientKey) return _client;
        // The replaced client is disposed here, because after this line nothing references it
        // anymore.
        _client?.Dispose();
        _client = new EwsClient(a, ctx.Password);
        _clientKey = key;
        return _client;
    }

    /// <summary>
    /// Connection test that uses its own client, disposed by the using declaration, and neither the
    /// cached client nor the store. It lists the folders and returns a localized summary with the
    /// server version and the folder count per kind.
    /// </summary>
    public static async Task<string> TestAsync(MailAccount account, string password, CancellationToken ct)
    {
        using var client = new EwsClient(account, password);
        var folders = await client.FoldersAsync(ct).ConfigureAwait(false);
        // ServerVersion is read only after FoldersAsync has completed. An empty version is shown
        // as "?".
        var version = client.ServerVersion.Length > 0 ? client.ServerVersion : "?";
        // Each count goes through KindOf. A folder whose class maps to null is counted in none of
        // the four numbers, and no folder can fall into two of them.
        return string.Format(L.T("Version {0}: {1} Mailordner, {2} Kalender, {3} Kontaktordner, {4} Aufgabenlisten"),
            version,
            folders.Count(f => KindOf(f.FolderClass) == FolderKind.Mail),
            folders.Count(f => KindOf(f.FolderClass) == FolderKind.Calendar),
            folders.Count(f => KindOf(f.FolderClass) == FolderKind.Contacts),
            folders.Count(f => KindOf(f.FolderClass) == FolderKind.Tasks));
    }

    /// <summary>
    /// Full sync: the folder list first, then the PIM folders unless ctx.SkipPim is set, then every
    /// syncable mail folder.
    /// </summary>
    public async Task SyncAsync(SyncContext ctx, CancellationToken ct)
    {
        ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
        var folders = await SyncFoldersAsync(ctx, ct).ConfigureAwait(false);

        // PIM failures are returned rather than thrown, so that one broken calendar or contact
        // folder does not stop the mail folders from syncing.
        Exception? pimError = ctx.SkipPim ? null : await SyncPimFoldersAsync(ctx, folders, ct).ConfigureAwait(false);

        // Only mail folders that are bound to a server id and not marked NoSync are synced. They
        // are ordered by the sort order of their special role, then by name.
        foreach (var folder in folders
            .Where(f => f.RemoteId is not null && f.Kind == FolderKind.Mail && !f.NoSync)
            .OrderBy(f => FolderNames.Order(f.Special))
            .ThenBy(f => f.Name))
        {
            ct.ThrowIfCancellationRequested();
            // A checkpoint is taken before each mail folder, so cancellation or other checkpoint
            // handling can take effect between folders.
            await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
            await SyncFolderAsync(ctx, folder, ct).ConfigureAwait(false);
            // New inbox messages are handled as soon as the inbox is done, before the remaining
            // folders run, and only if the inbox produced any.
            if (folder.Special == SpecialFolder.Inbox && ctx.NewInboxMessages.Count > 0)
                await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
        }
        // ExceptionDispatchInfo.Throw rethrows the first PIM error with its original stack trace.
        // It runs only after every mail folder has completed.
        if (pimError is not null) ExceptionDispatchInfo.Throw(pimError);
    }

    /// <summary>
    /// Tells callers that this connector also handles calendars, contacts and tasks.
    /// </summary>
    public bool SyncsPim => true;

    /// <summary>Nur Kalender, Kontakte und Aufgaben</summary>
    public async Task SyncPimAsync(SyncContext ctx, CancellationToken ct)
    {
        ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
        // The folder list is refreshed first, because the PIM folders to sync are taken from its
        // result.
        var folders = await SyncFoldersAsync(ctx, ct).ConfigureAwait(false);
        // Rethrows the first PIM folder error, if there was one, with its original stack trace.
        if (await SyncPimFoldersAsync(ctx, folders, ct).ConfigureAwait(false) is { } error)
            ExceptionDispatchInfo.Throw(error);
    }

    /// <summary>
    /// Syncs every calendar, contact and task folder that has a server id. A failure in one folder
    /// does not stop the others, and the first such error is returned, or null if there was none.
    /// </summary>
    private async Task<Exception?> SyncPimFoldersAsync(SyncContext ctx, List<FolderItem> folders, CancellationToken ct)
    {
        Exception? pimError = null;
        foreach (var folder in folders.Where(f => f.RemoteId is not null && f.Kind is FolderKind.Calendar or FolderKind.Contacts or FolderKind.Tasks))
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
                await SyncFolderAsync(ctx, folder, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException)
            {
                // Only the first error is kept. Later errors are dropped. Cancellation and
                // LoginRequiredException are excluded by the filter above and propagate at once.
                pimError ??= ex;
            }
        }
        return pimError;
    }

    /// <summary>
    /// Inbox-only sync without a folder list refresh. It returns silently when there is no local
    /// inbox or the inbox is not yet bound to a server folder. HandleNewMessagesAsync is then
    /// called even if no new messages arrived.
    /// </summary>
    public async Task QuickSyncAsync(SyncContext ctx, CancellationToken ct)
    {
        var inbox = await ctx.Store.GetSpecialFolderAsync(ctx.Account.Id, SpecialFolder.Inbox).ConfigureAwait(false);
        if (inbox?.RemoteId is null) return;
        await SyncFolderAsync(ctx, inbox, ct).ConfigureAwait(false);
        await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Maps a folder class to a folder kind, ignoring case. A null result means the folder is left
    /// out of sync. For example, "IPF.Note.Voicenotes" gives Mail, but "IPF.Notes" gives null,
    /// since it neither equals "IPF.Note" nor starts with "IPF.Note.".
    /// </summary>
    private static FolderKind? KindOf(string folderClass)
    {
        // IPF.Note.Voicenotes u.ä. zählen ebenso als Mail-Ordner wie der Basistyp IPF.Note
        if (folderClass.Equals("IPF.Note", StringComparison.OrdinalIgnoreCase)
            || folderClass.StartsWith("IPF.Note.", StringComparison.OrdinalIgnoreCase)
            || folderClass.Equals("IPF", StringComparison.OrdinalIgnoreCase))
            return FolderKind.Mail;
        // The calendar, contact and task checks have no trailing dot. Any class beginning with
        // these prefixes, sub-classes included, maps to that kind.
        if (folderClass.StartsWith("IPF.Appointment", StringComparison.OrdinalIgnoreCase)) return FolderKind.Calendar;
        if (folderClass.StartsWith("IPF.Contact", StringComparison.OrdinalIgnoreCase)) return FolderKind.Contacts;
        if (folderClass.StartsWith("IPF.Task", StringComparison.OrdinalIgnoreCase)) return FolderKind.Tasks;
        return null;
    }

    /// <summary>
    /// Works out the special role of a mail folder. A match against the server's distinguished ids
    /// wins. Only after that is the role guessed from the name, and a guessed Inbox or Outbox is
    /// rejected. A guessed role is also rejected when the server reported a distinguished folder
    /// for it. For example, a folder whose name guesses to Drafts becomes None when "drafts" is in
    /// the dictionary, so it cannot compete with the real one.
    /// </summary>
    private static SpecialFolder SpecialOf(string id, string name, IReadOnlyDictionary<string, string> distinguished)
    {
        // Gives null for names the server did not resolve. For a non-null id the comparison is
        // then false.
        string? DId(string key) => distinguished.TryGetValue(key, out var v) ? v : null;
        if (id == DId("inbox")) return SpecialFolder.Inbox;
        if (id == DId("drafts")) return SpecialFolder.Drafts;
        if (id == DId("sentitems")) return SpecialFolder.Sent;
        if (id == DId("deleteditems")) return SpecialFolder.Trash;
        if (id == DId("junkemail")) return SpecialFolder.Junk;
        // Guessing by name is reached only when the id matched none of the five distinguished ids.
        var special = FolderNames.Guess(name);
        if (special is SpecialFolder.Inbox or SpecialFolder.Outbox || (special != SpecialFolder.None && distinguished.ContainsKey(Wanted(special))))
            return SpecialFolder.None;
        return special;
    }

    /// <summary>
    /// Maps a role to its distinguished name. Other roles give "-", which is not among
    /// DistinguishedNames.
    /// </summary>
    private static string Wanted(SpecialFolder special) => special switch
    {
        SpecialFolder.Drafts => "drafts", SpecialFolder.Sent => "sentitems",
        SpecialFolder.Trash => "deleteditems", SpecialFolder.Junk => "junkemail", _ => "-"
    };

    /// <summary>
    /// Fetches the server folder list and the distinguished ids, and matches each server folder
    /// against the local folders. It batch-upserts new and changed folders and links the mail
    /// subfolders to their parents. Local folders bound to a server id that is no longer listed are
    /// deleted together with their items. The return value is the full local list, which still
    /// contains folders that have no server id.
    /// </summary>
    private async Task<List<FolderItem>> SyncFoldersAsync(SyncContext ctx, CancellationToken ct)
    {
        var client = Client(ctx);
        var server = await client.FoldersAsync(ct).ConfigureAwait(false);
        var distinguished = await client.DistinguishedAsync(DistinguishedNames, ct).ConfigureAwait(false);
        // The outbox is left out of the server list and never becomes a local folder.
        var outbox = distinguished.GetValueOrDefault("outbox");
        // Folders whose class KindOf cannot map are dropped here. This is why KindOf(...)!.Value
        // below is never reached with null.
        server = [.. server.Where(f => KindOf(f.FolderClass) is not null && f.Id != outbox)];
        // Server ids of the default calendar, contacts and tasks folders. OfType<string> drops any
        // name the server did not resolve.
        var defaults = new HashSet<string>([.. new[] { "calendar", "contacts", "tasks" }
            .Select(n => distinguished.GetValueOrDefault(n))
            .OfType<string>()]);

        var local = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        var changed = new List<FolderItem>();
        var byId = new Dictionary<string, FolderItem>();
        foreach (var f in server)
        {
            var kind = KindOf(f.FolderClass)!.Value;
            var special = kind == FolderKind.Mail ? SpecialOf(f.Id, f.Name, distinguished) : SpecialFolder.None;
            // A folder is matched first by server id and kind. If that fails for a special mail
            // folder, a local mail folder with the same role and no server id yet is adopted, so a
            // locally created Sent folder, for example, gets bound to the server's.
            var item = local.FirstOrDefault(x => x.RemoteId == f.Id && x.Kind == kind)
                       ?? (special == SpecialFolder.None ? null : local.FirstOrDefault(x => x.Kind == FolderKind.Mail && x.Special == special && x.RemoteId is null));
            var isDefault = defaults.Contains(f.Id);
            // A special mail folder gets the display name of its role, and a default PIM folder
            // gets the display name of its kind. Every other folder keeps its server name.
            var name = special != SpecialFolder.None ? FolderNames.Display(special) : isDefault ? FolderNames.Display(kind) : f.Name;
            if (item is null)
            {
                // A new folder takes its sort order from its special role. Calendar folders get a
                // fixed color value, and every other kind gets 0.
                item = new FolderItem
                {
                    AccountId = ctx.Account.Id, Kind = kind, Special = special, RemoteId = f.Id,
                    Name = name, SortOrder = FolderNames.Order(special),
                    IsDefault = isDefault, Color = kind == FolderKind.Calendar ? unchecked((int)0xFF00897B) : 0
                };
                // The new folder is added to local so that the returned list contains it and later
                // matches in this loop can see it.
                local.Add(item);
                changed.Add(item);
            }
            else if (item.RemoteId != f.Id || item.Name != name || item.Special != special || isDefault && !item.IsDefault)
            {
                item.RemoteId = f.Id;
                item.Name = name;
                item.Special = special;
                if (isDefault) item.IsDefault = true;
                changed.Add(item);
            }
            // Lookup by server id, used by the parent pass below.
            byId[f.Id] = item;
        }

        // Unterordnerstruktur
        foreach (var f in server.Where(f => KindOf(f.FolderClass) == FolderKind.Mail))
        {
            // The parent link is set only when the server parent is a known mail folder, and it
            // stores the parent's local Id. A parent at the root, or one that is not a mail
            // folder, gives null, which makes the folder top-level.
            var item = byId[f.Id];
            var parent = byId.TryGetValue(f.ParentId, out var p) && p.Kind == FolderKind.Mail ? p.Id : null;
            if (item.ParentId != parent)
            {
                item.ParentId = parent;
                // The Contains check keeps a folder changed in both passes from being upserted
                // twice.
                if (!changed.Contains(item)) changed.Add(item);
            }
        }
        await ctx.Store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);

        // A local folder bound to a server folder that is missing from the server list, including
        // one filtered out above, is treated as gone.
        var ids = new HashSet<string>(server.Select(f => f.Id));
        // ToList takes a snapshot, because local is modified inside the loop.
        foreach (var gone in local.Where(f => f.RemoteId is not null && !ids.Contains(f.RemoteId)).ToList())
        {
            // The folder's items are deleted before the folder record itself.
            await ActiveSyncConnector.DeleteFolderItemsAsync(ctx.Store, gone).ConfigureAwait(false);
            await ctx.Store.DeleteAsync<FolderItem>(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
            local.Remove(gone);
        }
        return local;
    }

    /// <summary>
    /// Pulls one folder through repeated SyncItemsAsync pages, saving the sync state after each
    /// page, until the server reports Done. After a complete first sync, local items the server did
    /// not report are removed.
    /// </summary>
    private async Task SyncFolderAsync(SyncContext ctx, FolderItem folder, CancellationToken ct)
    {
        var client = Client(ctx);
        var store = ctx.Store;

        // Wurde das Offline-Fenster um mehr als zwei Tage nach hinten erweitert, beginnt der Abgleich neu,
        // damit die älteren Nachrichten nachgeladen werden
        if (folder.Kind == FolderKind.Mail && folder.SyncState.Length > 0 && folder.CachedSinceUtc is { } cachedSince
            && ctx.OfflineSinceUtc < cachedSince.AddDays(-2))
        {
            // If the window used to start 30 days back and now starts 33 days back, the new start
            // is more than two days earlier, so the state is cleared and the folder resyncs. A
            // move to 31 days back keeps the state.
            folder.SyncState = string.Empty;
        }

        // An empty sync state means a full download. Only in that case are the reported ids
        // collected in seen.
        var initial = folder.SyncState.Length == 0;
        var seen = initial ? new HashSet<string>() : null;
        // The window start is captured once and stored as CachedSinceUtc after every page, which
        // drives the reset check above on the next run.
        var since = ctx.OfflineSinceUtc;
        // Calendar folders use the start of the configured calendar range. Other kinds get
        // DateTime.MinValue, so the series-end filter never drops anything for them.
        var calendarFrom = folder.Kind == FolderKind.Calendar
            ? OfflineWindow.CalendarRange(ctx.Account, DateTime.UtcNow).Item1
            : DateTime.MinValue;

        // Mail pages ask for the received date as well. ApplyChangesAsync reads it from each
        // change to apply the offline window.
        var shape = folder.Kind == FolderKind.Mail
            ? new[] { "item:DateTimeReceived" }   // für das Offline-Fensterfilter je Nachricht das Eingangsdatum
            : [];
        // Page loop capped at 5000 rounds. Because the state is saved after every page, a later
        // sync can continue from where the cap stopped.
        for (var round = 0; round < 5000; round++)
        {
            ct.ThrowIfCancellationRequested();
            EwsChanges changes;
            try
            {
                changes = await client.SyncItemsAsync(folder.RemoteId!, folder.SyncState, shape, ct).ConfigureAwait(false);
            }
            catch (EwsException ex) when (ex.Code is "ErrorInvalidSyncStateData" or "ErrorSyncFolderNotFound" && folder.SyncState.Length > 0)
            {
                folder.SyncState = string.Empty;
                await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
                return;
            }

            // The page is applied before its new state is stored. If applying fails, the old state
            // remains and the same page is fetched again next time.
            await ApplyChangesAsync(ctx, folder, changes, initial, seen, since, calendarFrom, ct).ConfigureAwait(false);
            folder.SyncState = changes.SyncState;
            folder.LastSyncUtc = DateTime.UtcNow;
            folder.CachedSinceUtc = since;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
            if (changes.Done) break;
            // Zwischen den Seiten eines Mailordners (außer dem Posteingang) einen Sicherungspunkt setzen
            if (folder.Kind == FolderKind.Mail && folder.Special != SpecialFolder.Inbox)
                await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            // Dropping the reference lets the finished page be collected while the next one is
            // being fetched.
            changes = null!;   // Freigabe der Seite vor dem Abruf der nächsten
        }

        // If the server reported no items at all, nothing is removed.
        if (initial && seen is { Count: > 0 })
            await ActiveSyncConnector.RemoveUnseenAsync(ctx, folder, seen).ConfigureAwait(false);
    }

    /// <summary>Übernimmt eine Seite von Serveränderungen in den lokalen Speicher</summary>
    private async Task ApplyChangesAsync(SyncContext ctx, FolderItem folder, EwsChanges changes, bool initial,
        HashSet<string>? seen, DateTime since, DateTime calendarFrom, CancellationToken ct)
    {
        // Applies one page: deletions first, then the upserted ids are filtered, fetched in full
        // with the shape for the folder's kind, and merged into existing records or new ones.
        // Records with pending local changes are left untouched.
        var store = ctx.Store;
        var client = Client(ctx);

        foreach (var id in changes.Deletes)
            await ActiveSyncConnector.DeleteLocalAsync(ctx, folder, id).ConfigureAwait(false);

        var upsert = new List<string>();   // Server-Kennungen der abzurufenden Elemente
        foreach (var (id, el) in changes.Upserts)
        {
            // Every upserted id is recorded in seen, including those that the offline window skips
            // below.
            seen?.Add(id);
            // Das Offline-Fenster gilt je Nachricht
            if (folder.Kind == FolderKind.Mail && ctx.OfflineLimited
                && ActiveSyncMapping.ParseDate(el.Element(EwsClient.TypesNamespace + "DateTimeReceived")?.Value) is { } received
                && received < ctx.OfflineSinceUtc)
                continue;
            // When OfflineLimited is set, a mail change whose received date parses to a time
            // before OfflineSinceUtc is not fetched. A missing or unparsable date keeps the
            // message.
            upsert.Add(id);
        }

        switch (folder.Kind)
        {
            case FolderKind.Mail:
            {
                var items = new List<MailItem>();
                foreach (var el in await client.GetItemsAsync(upsert, EwsMapping.MailShape(), ct).ConfigureAwait(false))
                {
                    if (el.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("Id")?.Value is not { } remoteId) continue;
                    // Messages are looked up by account rather than by folder, so a message that
                    // moved to another folder is reused and its FolderId updated.
                    var existing = (await store.QueryAsync<MailItem>(Collections.Messages,
                        StoreQuery.By("AccountId", ctx.Account.Id).Where("RemoteId", remoteId).Limit(1))
                        .ConfigureAwait(false)).FirstOrDefault();
                    // A message with pending local changes keeps its local state. Its server copy
                    // is skipped for this page.
                    if (existing is not null && ctx.ItemsWithPendingChanges.Contains(existing.Id)) continue;
                    var mail = existing ?? new MailItem { AccountId = ctx.Account.Id, RemoteId = remoteId };
                    mail.FolderId = folder.Id;
                    EwsMapping.ApplyEmail(mail, el);
                    mail.ModifiedUtc = DateTime.UtcNow;
                    items.Add(mail);
                    // Only messages not yet in the store can count as new incoming mail. These are
                    // flagged for rule processing and queued in NewInboxMessages.
                    if (existing is null && RuleEngine.IsNewIncoming(folder, initial, mail, ctx.SharedInboxRules))
                    {
                        mail.RulesPending = true;
                        ctx.NewInboxMessages.Add(mail);
                    }
                }
                // ReadFlagChanged-Angaben nur auf bekannte Nachrichten ohne offene lokale Änderungen anwenden
                foreach (var (id, isRead) in changes.ReadChanges)
                {
                    // A read-state change is looked up first among this page's fetched messages,
                    // then in the store for this folder. Unknown ids are ignored.
                    var mail = items.FirstOrDefault(m => m.RemoteId == id) ?? (await store.QueryAsync<MailItem>(
                        Collections.Messages, StoreQuery.By("FolderId", folder.Id).Where("RemoteId", id).Limit(1)).ConfigureAwait(false)).FirstOrDefault();
                    if (mail is not null && mail.IsRead != isRead && !ctx.ItemsWithPendingChanges.Contains(mail.Id))
                    {
                        mail.IsRead = isRead;
                        mail.ModifiedUtc = DateTime.UtcNow;
                        // A message already in the batch is changed in place and is not added
                        // again.
                        if (!items.Contains(mail)) items.Add(mail);
                    }
                }
                // All fetched and read-changed messages are saved in one batch.
                await store.UpsertManyAsync(Collections.Messages, items).ConfigureAwait(false);
                break;
            }
            case FolderKind.Calendar:
            {
                // Events are matched by folder and server id. The series end is recomputed after
                // every mapping.
                var events = new List<CalendarEvent>();
                foreach (var el in await client.GetItemsAsync(upsert, EwsMapping.EventShape(), ct).ConfigureAwait(false))
                {
                    if (el.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("Id")?.Value is not { } remoteId) continue;
                    var existing = (await store.QueryAsync<CalendarEvent>(Collections.Events,
                        StoreQuery.By("FolderId", folder.Id).Where("RemoteId", remoteId).Limit(1)).ConfigureAwait(false)).FirstOrDefault();
                    if (existing is not null && ctx.ItemsWithPendingChanges.Contains(existing.Id)) continue;
                    var ev = existing ?? new CalendarEvent { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = remoteId };
                    EwsMapping.ApplyEvent(ev, el, ctx.Account);
                    ev.SeriesEndUtc = RecurrenceExpander.SeriesEnd(ev);
                    // A new event whose series ended before the start of the calendar range is not
                    // stored. An event already in the store keeps being updated even then.
                    if (existing is null && ev.SeriesEndUtc < calendarFrom) continue;
                    ev.ModifiedUtc = DateTime.UtcNow;
                    events.Add(ev);
                }
                await store.UpsertManyAsync(Collections.Events, events).ConfigureAwait(false);
                break;
            }
            case FolderKind.Contacts:
            {
                var contacts = new List<ContactItem>();
                foreach (var el in await client.GetItemsAsync(upsert, EwsMapping.ContactShape(), ct).ConfigureAwait(false))
                {
                    // Entries whose element name is not "Contact" are skipped, as are entries
                    // without an ItemId.
                    if (el.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("Id")?.Value is not { } remoteId || el.Name.LocalName != "Contact") continue;
                    var existing = (await store.QueryAsync<ContactItem>(Collections.Contacts,
                        StoreQuery.By("FolderId", folder.Id).Where("RemoteId", remoteId).Limit(1)).ConfigureAwait(false)).FirstOrDefault();
                    if (existing is not null && ctx.ItemsWithPendingChanges.Contains(existing.Id)) continue;
                    var contact = existing ?? new ContactItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = remoteId };
                    EwsMapping.ApplyContact(contact, el);
                    contact.ModifiedUtc = DateTime.UtcNow;
                    contacts.Add(contact);
                }
                await store.UpsertManyAsync(Collections.Contacts, contacts).ConfigureAwait(false);
                break;
            }
            case FolderKind.Tasks:
            {
                var tasks = new List<TaskItem>();
                foreach (var el in await client.GetItemsAsync(upsert, EwsMapping.TaskShape(), ct).ConfigureAwait(false))
                {
                    // As with contacts, only elements named "Task" that have an ItemId are stored.
                    if (el.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("Id")?.Value is not { } remoteId || el.Name.LocalName != "Task") continue;
                    var existing = (await store.QueryAsync<TaskItem>(Collections.Tasks,
                        StoreQuery.By("FolderId", folder.Id).Where("RemoteId", remoteId).Limit(1)).ConfigureAwait(false)).FirstOrDefault();
                    if (existing is not null && ctx.ItemsWithPendingChanges.Contains(existing.Id)) continue;
                    var task = existing ?? new TaskItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = remoteId };
                    EwsMapping.ApplyTask(task, el);
                    task.ModifiedUtc = DateTime.UtcNow;
                    tasks.Add(task);
                }
                await store.UpsertManyAsync(Collections.Tasks, tasks).ConfigureAwait(false);
                break;
            }
        }
    }

    /// <summary>
    /// Sends one pending operation to the server. Most kinds need a non-empty RemoteId or a
    /// matching store record in their case guard. When no case matches, the method does nothing and
    /// returns normally.
    /// </summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        var store = ctx.Store;
        var client = Client(ctx);
        switch (op.Kind)
        {
            case PendingOperationKind.SetRead when op.RemoteId.Length > 0:
                // Data "1" sets the message to read. Any other value marks it unread.
                await client.UpdateAsync(op.RemoteId, "Message",
                    [EwsClient.Set(EwsClient.Field("message:IsRead"), new XElement(EwsClient.TypesNamespace + "IsRead", op.Data == "1" ? "true" : "false"))],
                    ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.SetFlag when op.RemoteId.Length > 0:
            {
                // Data has the form "kind:state". For example, "forwarded:1" gives
                // VerbUpdates(true, true) and "complete:0" gives FlagUpdates(false, true). Any
                // other kind, such as "flagged:1", gives FlagUpdates(true, false), and a missing
                // state counts as false.
                var parts = op.Data.Split(':');
                var state = parts.ElementAtOrDefault(1) == "1";
                IEnumerable<XElement> updates = parts[0] switch
                {
                    "answered" => EwsMapping.VerbUpdates(false, state),
                    "forwarded" => EwsMapping.VerbUpdates(true, state),
                    "complete" => EwsMapping.FlagUpdates(state, true),
                    _ => EwsMapping.FlagUpdates(state, false)
                };
                await client.UpdateAsync(op.RemoteId, "Message", [.. updates], ct).ConfigureAwait(false);
                break;
            }
            case PendingOperationKind.Delete when op.RemoteId.Length > 0:
                await client.DeleteItemAsync(EwsClient.ItemId(op.RemoteId), ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.Move when op.RemoteId.Length > 0:
            {
                // Moves need a target folder that is bound to a server id. The id returned by the
                // move is then written back to the local message along with the new folder. If no
                // id comes back, the local record is left as it was.
                var target = await store.GetAsync<FolderItem>(Collections.Folders, op.TargetFolderId).ConfigureAwait(false);
                if (target?.RemoteId is null) break;
                var newId = await client.MoveItemAsync(op.RemoteId, target.RemoteId, ct).ConfigureAwait(false);
                if (await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false) is { } moved && newId is not null)
                {
                    moved.RemoteId = newId;
                    moved.FolderId = target.Id;
                    await store.UpsertAsync(Collections.Messages, moved).ConfigureAwait(false);
                }
                break;
            }
            case PendingOperationKind.Send:
            {
                // Sending needs both the stored message and its MIME blob. If either is missing,
                // the operation is dropped silently.
                if (await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false) is not { } sent
                    || await store.GetBlobAsync(sent.Id).ConfigureAwait(false) is not { } mime) break;
                ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, sent.Subject));
                // The message is moved to Sent only after SendMimeAsync returns. An exception
                // while sending leaves it in the outbox.
                await client.SendMimeAsync(mime, ctx.Account.SaveSentOnServer, ct).ConfigureAwait(false);
                await ImapConnector.MoveOutboxItemToSentAsync(store, sent).ConfigureAwait(false);
                break;
            }
            case PendingOperationKind.CreateFolder
                when await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false)
                     is { RemoteId: null, Kind: FolderKind.Mail } created:
            {
                // If there is no parent, or the parent has no server id yet, a null parent id is
                // passed to CreateFolderAsync.
                var parent = created.ParentId is not null
                    ? await store.GetAsync<FolderItem>(Collections.Folders, created.ParentId).ConfigureAwait(false)
                    : null;
                if (await client.CreateFolderAsync(parent?.RemoteId, created.Name, ct).ConfigureAwait(false) is { } remoteId)
                {
                    created.RemoteId = remoteId;
                    await store.UpsertAsync(Collections.Folders, created).ConfigureAwait(false);
                }
                break;
            }
            // The rename uses the folder's current local name, not a name stored in the operation.
            case PendingOperationKind.RenameFolder when op.RemoteId.Length > 0
                && await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false) is { } renamed:
                await client.RenameFolderAsync(op.RemoteId, renamed.Name, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.MoveFolder when op.RemoteId.Length > 0:
            {
                // The move target is the folder's current local parent. A null parent id goes to
                // MoveFolderAsync when there is no parent or it is not yet bound.
                var moved = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
                if (moved is null) break;
                var parent = moved.ParentId is not null
                    ? await store.GetAsync<FolderItem>(Collections.Folders, moved.ParentId).ConfigureAwait(false)
                    : null;
                // MoveFolder liefert eine neue Kennung
                if (await client.MoveFolderAsync(op.RemoteId, parent?.RemoteId, ct).ConfigureAwait(false) is { } remoteId
                    && remoteId != moved.RemoteId)
                {
                    moved.RemoteId = remoteId;
                    await store.UpsertAsync(Collections.Folders, moved).ConfigureAwait(false);
                }
                break;
            }
            case PendingOperationKind.DeleteFolder when op.RemoteId.Length > 0:
                await client.DeleteFolderAsync(op.RemoteId, ct).ConfigureAwait(false);
                break;
            // Emptying finds the folder through op.FolderId and needs it to be bound to a server
            // id.
            case PendingOperationKind.EmptyFolder
                when await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId).ConfigureAwait(false) is { RemoteId: not null } emptied:
                await client.EmptyFolderAsync(emptied.RemoteId, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.UpsertEvent:
                await UpsertEventAsync(op, ctx, client, ct).ConfigureAwait(false);
                break;
            // Contact groups, folders not bound to the server and read-only folders are skipped. A
            // contact without a server id is created, and any other contact is updated from the
            // same field set.
            case PendingOperationKind.UpsertContact
                when await store.GetAsync<ContactItem>(Collections.Contacts, op.ItemId).ConfigureAwait(false) is { IsGroup: false } contact
                     && await store.GetAsync<FolderItem>(Collections.Folders, contact.FolderId).ConfigureAwait(false) is { RemoteId: not null } folder
                     && !folder.ReadOnly:
            {
                var fields = EwsMapping.ContactFields(contact);
                if (contact.RemoteId is null)
                {
                    // The new server id is saved only when CreateAsync returns one. Otherwise the
                    // contact stays unbound.
                    contact.RemoteId = await client.CreateAsync(EwsMapping.BuildItem("Contact", fields), EwsClient.FolderId(folder.RemoteId!), ct).ConfigureAwait(false);
                    if (contact.RemoteId is not null)
                        await store.UpsertAsync(Collections.Contacts, contact).ConfigureAwait(false);
                }
                else
                {
                    await client.UpdateAsync(contact.RemoteId, "Contact", EwsMapping.Updates(fields), ct).ConfigureAwait(false);
                }
                break;
            }
            case PendingOperationKind.UpsertTask
                when await store.GetAsync<TaskItem>(Collections.Tasks, op.ItemId).ConfigureAwait(false) is { } task
                     && await store.GetAsync<FolderItem>(Collections.Folders, task.FolderId).ConfigureAwait(false) is { RemoteId: not null } folder
                     && !folder.ReadOnly:
            {
                // Tasks follow the same create-or-update path as contacts, with a trailing true
                // argument added to both the create and the update call.
                var fields = EwsMapping.TaskFields(task);
                if (task.RemoteId is null)
                {
                    task.RemoteId = await client.CreateAsync(EwsMapping.BuildItem("Task", fields), EwsClient.FolderId(folder.RemoteId!), ct, true).ConfigureAwait(false);
                    if (task.RemoteId is not null)
                        await store.UpsertAsync(Collections.Tasks, task).ConfigureAwait(false);
                }
                else
                {
                    await client.UpdateAsync(task.RemoteId, "Task", EwsMapping.Updates(fields), ct, true).ConfigureAwait(false);
                }
                break;
            }
            case PendingOperationKind.DeleteEvent when op.RemoteId.Length > 0:
                await client.DeleteItemAsync(EwsClient.ItemId(op.RemoteId), ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.DeleteContact when op.RemoteId.Length > 0:
                await client.DeleteItemAsync(EwsClient.ItemId(op.RemoteId), ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.DeleteTask when op.RemoteId.Length > 0:
                await client.DeleteItemAsync(EwsClient.ItemId(op.RemoteId), ct).ConfigureAwait(false);
                break;
        }
    }

    /// <summary>
    /// Termin neu anlegen bzw. vorhandenen ändern.
    /// Bei Serienterminen werden anschließend lokal gelöschte Vorkommen, die der Server noch führt, einzeln gelöscht.
    /// </summary>
    private static async Task UpsertEventAsync(PendingOperation op, SyncContext ctx, EwsClient client, CancellationToken ct)
    {
        // Returns without doing anything when the event or its folder is missing, or the folder is
        // unbound or read-only. A new event is created and its id saved. Occurrences that were
        // deleted locally are removed only on the update path.
        var store = ctx.Store;
        if (await store.GetAsync<CalendarEvent>(Collections.Events, op.ItemId).ConfigureAwait(false) is not { } ev
            || await store.GetAsync<FolderItem>(Collections.Folders, ev.FolderId).ConfigureAwait(false) is not { RemoteId: not null } folder
            || folder.ReadOnly) return;
        // An event without an iCalendar UID gets 32 hex digits from a new Guid plus a fixed
        // suffix. The UID is later used to match its occurrences.
        if (ev.ICalUid.Length == 0) ev.ICalUid = Guid.NewGuid().ToString("N") + "@ixnevio";
        var fields = EwsMapping.EventFields(ev);
        if (ev.RemoteId is null)
        {
            ev.RemoteId = await client.CreateAsync(EwsMapping.BuildItem("CalendarItem", fields), EwsClient.FolderId(folder.RemoteId!), ct, true).ConfigureAwait(false);
            if (ev.RemoteId is not null)
                await store.UpsertAsync(Collections.Events, ev).ConfigureAwait(false);
            return;
        }
        await client.UpdateAsync(ev.RemoteId, "CalendarItem", EwsMapping.Updates(fields), ct, true).ConfigureAwait(false);
        // Only recurring events with local exception dates go on to the occurrence clean-up.
        if (ev.Recurrence is null || ev.ExceptionDatesUtc.Count == 0) return;
        // The item is read back from the server so that local exception dates can be compared with
        // the ones the server already has.
        var serverItem = (await client.GetItemsAsync([ev.RemoteId], EwsMapping.EventShape(), ct).ConfigureAwait(false)).FirstOrDefault();
        if (serverItem is null) return;
        var onServer = new CalendarEvent();
        EwsMapping.ApplyEvent(onServer, serverItem, ctx.Account);
        // Dates within one minute count as the same. A local exception at 10:00:00 and a server
        // one at 10:00:30 differ by 0.5 minutes, so no delete is issued.
        foreach (var date in ev.ExceptionDatesUtc.Where(d => !onServer.ExceptionDatesUtc.Any(s => Math.Abs((s - d).TotalMinutes) < 1)))
        {
            // Looks for an occurrence or exception in a two-minute view around the date. Its UID
            // must be missing, empty or equal to the event's, and its start must lie within one
            // minute of the date.
            var occurrence = (await client.CalendarViewAsync(folder.RemoteId!, date.AddMinutes(-1), date.AddMinutes(1), ct).ConfigureAwait(false))
                .FirstOrDefault(o => (o.Element(EwsClient.TypesNamespace + "UID")?.Value is not { Length: > 0 } uid || uid == ev.ICalUid)
                    && o.Element(EwsClient.TypesNamespace + "CalendarItemType")?.Value is "Occurrence" or "Exception"
                    && ActiveSyncMapping.ParseDate(o.Element(EwsClient.TypesNamespace + "Start")?.Value) is { } start
                    && Math.Abs((start - date).TotalMinutes) < 1);
            // If no matching occurrence is found, nothing is deleted for that date.
            if (occurrence?.Element(EwsClient.TypesNamespace + "ItemId")?.Attribute("Id")?.Value is { } id)
                await client.DeleteItemAsync(EwsClient.ItemId(id), ct).ConfigureAwait(false);
        }
    }

    /// <summary>MIME-Quelle einer Nachricht vom Server</summary>
    public async Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct)
        => item.RemoteId is null ? null : await Client(ctx).MimeAsync(item.RemoteId, ct).ConfigureAwait(false);

    /// <summary>
    /// Always returns null without calling the server.
    /// </summary>
    public Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct)
        => Task.FromResult<string?>(null);

    /// <summary>
    /// Wait used between syncs, a plain five-minute delay. Cancelling ct ends it early with an
    /// exception from Task.Delay.
    /// </summary>
    public Task WaitForPushAsync(SyncContext ctx, CancellationToken ct) => Task.Delay(TimeSpan.FromMinutes(5), ct);

    public ValueTask DisposeAsync()
    {
        // The cached client is disposed but not reset. Client would still find it here and return
        // it while the key matches.
        _client?.Dispose();
        return ValueTask.CompletedTask;
    }
}
