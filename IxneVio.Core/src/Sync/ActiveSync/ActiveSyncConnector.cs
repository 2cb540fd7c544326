/*
 * Connects one mail account to a server over ActiveSync. It mirrors the server's folder list into
 * the local store, pulls mail, calendar, contact and task changes batch by batch, and pushes
 * queued local operations back. One ActiveSyncClient is cached per connector and rebuilt only when
 * the account's connection data change, and its policy key is read from and written to a store
 * setting. All item pulls go through SyncFolderAsync, whose per-folder SyncState holds the
 * server's sync key; CommandAsync needs that key as well and syncs the folder first if it has
 * none. Incoming item changes and item deletions skip anything listed in ItemsWithPendingChanges,
 * so local edits stay until they are pushed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Sync.ActiveSync;

using static ActiveSyncClient;

/// <summary>
/// Synchronisation ueber ActiveSync (MS-ASHTTP).
/// </summary>
public sealed class ActiveSyncConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Fingerprint of the connection data the cached client was built with. ClientAsync compares it
    /// to decide whether _client can be reused. It is empty until the first client exists.
    /// </summary>
    private string _clientKey = string.Empty;

    /// <summary>
    /// Holds the policy key of one account, persisted as a store setting under "easpolicy:" plus
    /// the account Id. A new instance starts with PolicyKey "0", as in TestAsync.
    /// </summary>
    public sealed class EasState { public string PolicyKey { get; set; } = "0"; }

    /// <summary>
    /// One folder as read from a FolderSync reply. ParentId "0" marks a top-level folder, and Type
    /// is the raw server folder type that KindOf and SpecialOf map.
    /// </summary>
    private sealed record ServerFolder(string Id, string ParentId, string Name, int Type);

    /// <summary>
    /// Shared by all sync, command and push methods. ClientAsync creates it lazily and disposes it
    /// when it is replaced; DisposeAsync disposes it as well.
    /// </summary>
    private ActiveSyncClient? _client;

    /// <summary>
    /// Derives a device identifier from the account Id: "dc" followed by only its letters and
    /// digits, cut to 32 characters. For Id "ab-12_c" the result is "dcab12c". A 40-character
    /// alphanumeric Id yields "dc" plus its first 30 characters.
    /// </summary>
    private static string DeviceId(MailAccount account)
    {
        var id = "dc" + new string(account.Id.Where(char.IsLetterOrDigit).ToArray());
        return id.Length <= 32 ? id : id[..32];
    }

    /// <summary>
    /// Returns the cached client or builds a new one. The password handed to the client comes from
    /// ctx.Password, while the reuse decision rests on the account fields joined below.
    /// </summary>
    private async Task<ActiveSyncClient> ClientAsync(SyncContext ctx)
    {
        var account = ctx.Account;
        // Host, user name, protected password and certificate setting are joined, so a change to
        // any of them forces a new client on the next call.
        var key = account.IncomingHost + "|" + account.UserName + "|" + account.ProtectedPassword
                + "|" + account.AcceptAllCertificates;
        // The same instance is returned for every call as long as the connection data stay the
        // same.
        if (_client != null && key == _clientKey) return _client;

        // The replaced client is disposed before its successor is built. References obtained
        // earlier from ClientAsync point at a disposed instance from then on.
        _client?.Dispose();
        var stateKey = "easpolicy:" + account.Id;
        // The state is loaded once per client and captured by both lambdas below, so the getter
        // and the setter share the same EasState object.
        var state = await ctx.Store.GetSettingAsync<EasState>(stateKey).ConfigureAwait(false);
        _client = new ActiveSyncClient(account, ctx.Password, DeviceId(account),
            () => state.PolicyKey, v =>
            {
                state.PolicyKey = v;
                // The new key is set in memory at once and the store write is started without
                // awaiting it. The next request therefore sees the new key even before the write
                // completes.
                _ = ctx.Store.SetSettingAsync(stateKey, state);
            });
        // The fingerprint is recorded only after the client has been created.
        _clientKey = key;
        return _client;
    }

    /// <summary>Prueft die Zugangsdaten und liest die Ordnerliste.</summary>
    public static async Task<string> TestAsync(MailAccount account, string password, CancellationToken ct)
    {
        // A throwaway state starting at "0". Policy keys negotiated during the test stay in this
        // object and are not written to the store.
        var state = new EasState();
        using var client = new ActiveSyncClient(account, password, DeviceId(account),
            () => state.PolicyKey, v => state.PolicyKey = v);
        // The folder list is fetched only after ConnectAsync has succeeded. Any failure in either
        // step propagates to the caller as an exception.
        await client.ConnectAsync(ct).ConfigureAwait(false);
        // FetchFoldersAsync already drops entries whose type KindOf does not map, so every folder
        // counted below has a kind.
        var folders = await FetchFoldersAsync(client, ct).ConfigureAwait(false);
        // Returns a localized summary with the negotiated protocol version and one count each for
        // mail, calendar, contact and task folders.
        return string.Format(L.T("Version {0}: {1} Mailordner, {2} Kalender, {3} Kontaktordner, {4} Aufgabenlisten"),
            client.Version,
            folders.Count(f => KindOf(f.Type) == FolderKind.Mail),
            folders.Count(f => KindOf(f.Type) == FolderKind.Calendar),
            folders.Count(f => KindOf(f.Type) == FolderKind.Contacts),
            folders.Count(f => KindOf(f.Type) == FolderKind.Tasks));
    }

    /// <summary>Ordnertypen von ActiveSync (MS-ASCMD, FolderHierarchy).</summary>
    private static FolderKind? KindOf(int type) => type switch
    {
        1 or 2 or 3 or 4 or 5 or 12 => FolderKind.Mail,
        8 or 13 => FolderKind.Calendar,
        9 or 14 => FolderKind.Contacts,
        7 or 15 => FolderKind.Tasks,
        _ => null,
    };

    /// <summary>Liest die Ordnerliste vom Server.</summary>
    private static async Task<List<ServerFolder>> FetchFoldersAsync(ActiveSyncClient client,
        CancellationToken ct)
    {
        // Requests the hierarchy with SyncKey "0" on every call, so only the Add entries of the
        // reply are read below. The hierarchy key the reply returns is not kept here.
        var response = await client.SendAsync("FolderSync",
            new XElement(FolderHierarchyNamespace + "FolderSync", new XElement(FolderHierarchyNamespace + "SyncKey", "0")), ct)
            .ConfigureAwait(false);
        // A missing response and any status other than "1" both throw. The message shows "-" when
        // no status was present.
        var status = response?.Element(FolderHierarchyNamespace + "Status")?.Value;
        if (response == null || status != "1")
            throw new ActiveSyncException(
                string.Format(L.T("Die Ordnerliste konnte nicht geladen werden (Status {0})."), status ?? "-"));
        // A reply without a Changes element yields an empty list instead of an exception.
        var changes = response.Element(FolderHierarchyNamespace + "Changes");
        // A missing ParentId becomes "0", meaning top level. A Type that is missing or not numeric
        // becomes 18, which KindOf does not map, so such entries are dropped together with those
        // lacking a ServerId.
        return changes?.Elements(FolderHierarchyNamespace + "Add")
            .Select(a => new ServerFolder(
                a.Element(FolderHierarchyNamespace + "ServerId")?.Value ?? string.Empty,
                a.Element(FolderHierarchyNamespace + "ParentId")?.Value ?? "0",
                a.Element(FolderHierarchyNamespace + "DisplayName")?.Value ?? string.Empty,
                int.TryParse(a.Element(FolderHierarchyNamespace + "Type")?.Value, out var type) ? type : 18))
            .Where(f => f.Id.Length > 0 && KindOf(f.Type) != null).ToList() ?? [];
    }

    /// <summary>Ordnet einen Serverordner einem Standardordner zu.</summary>
    private static SpecialFolder SpecialOf(ServerFolder f)
    {
        // Server types 2 to 5 decide the role directly. Only other mail types fall back to
        // guessing from the display name.
        if (f.Type == 2) return SpecialFolder.Inbox;
        if (f.Type == 3) return SpecialFolder.Drafts;
        if (f.Type == 4) return SpecialFolder.Trash;
        if (f.Type == 5) return SpecialFolder.Sent;
        var guessed = FolderNames.Guess(f.Name);
        // A name that merely looks like an inbox or outbox is not given that role. A user folder
        // named like an inbox stays ordinary, so type 2 is the only source of Inbox.
        return guessed is SpecialFolder.Inbox or SpecialFolder.Outbox ? SpecialFolder.None : guessed;
    }

    /// <summary>Gleicht die Ordnerliste des Servers am lokalen Datenbestand ab.</summary>
    private async Task<List<FolderItem>> SyncFoldersAsync(SyncContext ctx, CancellationToken ct)
    {
        // The server list is fetched first. The local list is then changed in place and returned,
        // so callers see new folders and no longer see removed ones without reloading the store.
        var server = await FetchFoldersAsync(await ClientAsync(ctx).ConfigureAwait(false), ct)
            .ConfigureAwait(false);
        var store = ctx.Store;
        var local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        // Only folders that were created or altered are added here, so the single UpsertManyAsync
        // call below writes nothing else.
        var changed = new List<FolderItem>();
        // Maps each server id to the local folder chosen for it. The hierarchy loop resolves
        // parent ids through this map.
        var byServerId = new Dictionary<string, FolderItem>();
        var hadDefault = new HashSet<FolderKind>();
        foreach (var f in server)
        {
            var kind = KindOf(f.Type)!.Value;
            var special = kind == FolderKind.Mail ? SpecialOf(f) : SpecialFolder.None;
            // A local folder matches only when both its RemoteId and its kind agree.
            var folder = local.FirstOrDefault(x => x.RemoteId == f.Id && x.Kind == kind);
            // A special mail folder with no remote match adopts a local folder of the same role
            // that has no RemoteId yet, instead of creating a duplicate. For example, a local
            // Drafts folder that existed before the first sync receives the server's Drafts id.
            if (folder == null && special != SpecialFolder.None)
                folder = local.FirstOrDefault(x =>
                    x.Kind == FolderKind.Mail && x.Special == special
                    && x.RemoteId == null && special != SpecialFolder.Outbox);
            // Types 7, 8 and 9 are the ones KindOf maps to tasks, calendar and contacts, and these
            // folders are flagged as the account's default folder of their kind.
            var isDefault = f.Type is 7 or 8 or 9;
            // Special and default folders get a localized standard name, and only the remaining
            // folders use the server's display name. Renaming such a folder on the server
            // therefore does not change its local name.
            var name = special != SpecialFolder.None ? FolderNames.Display(special)
                : isDefault ? FolderNames.Display(kind) : f.Name;
            if (folder == null)
            {
                // New folders take their sort order from their role, and only calendars get a
                // non-zero Color.
                folder = new FolderItem
                {
                    AccountId = ctx.Account.Id, Kind = kind, Special = special,
                    RemoteId = f.Id, Name = name, SortOrder = FolderNames.Order(special),
                    IsDefault = isDefault, Color = kind == FolderKind.Calendar ? unchecked((int)0xFF00897B) : 0,
                };
                local.Add(folder);
                changed.Add(folder);
            }
            else if (folder.RemoteId != f.Id || folder.Name != name
                     || folder.Special != special
                     || (isDefault && !folder.IsDefault))
            {
                // An existing folder is rewritten only if its remote id, name or role differ, or
                // if it has just become a default. IsDefault is set here but never cleared.
                folder.RemoteId = f.Id;
                folder.Name = name;
                folder.Special = special;
                if (isDefault) folder.IsDefault = true;
                changed.Add(folder);
            }
            // Every server folder is registered, whether it is new, updated or unchanged, so
            // parent lookups can find all of them.
            byServerId[f.Id] = folder;
            if (isDefault) hadDefault.Add(kind);
        }
        // Hierarchie der Mailordner nachziehen.
        foreach (var f in server.Where(f => KindOf(f.Type) == FolderKind.Mail))
        {
            // Every mail entry of server is present in byServerId, because the first loop added
            // each server folder.
            var folder = byServerId[f.Id];
            // A ParentId of "0", or one not in this server list, yields null and makes the folder
            // top level locally. Otherwise the parent's local Id is stored, not its remote id.
            var parent = f.ParentId != "0" && byServerId.TryGetValue(f.ParentId, out var p)
                ? p.Id : null;
            if (folder.ParentId != parent)
            {
                folder.ParentId = parent;
                // The Contains check keeps a folder that changed in both loops from being written
                // twice.
                if (!changed.Contains(folder)) changed.Add(folder);
            }
        }
        // Folders are saved before any removal, so new ids and the hierarchy are already stored
        // even if a deletion below throws.
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);

        // Verschwundene Ordner und ihre Inhalte entfernen.
        var ids = new HashSet<string>(server.Select(f => f.Id));
        // Only folders that came from the server (RemoteId set) are removed once their id is no
        // longer listed. Local folders that were never created on the server keep a null RemoteId
        // and survive. ToList takes a snapshot because local is changed inside the loop.
        foreach (var gone in local.Where(f => f.RemoteId != null && !ids.Contains(f.RemoteId!)).ToList())
        {
            // A folder's contents are deleted before its own record.
            await DeleteFolderItemsAsync(store, gone).ConfigureAwait(false);
            await store.DeleteAsync<FolderItem>(Collections.Folders, gone.Id, gone.Id)
                .ConfigureAwait(false);
            local.Remove(gone);
        }
        return local;
    }

    /// <summary>Entfernt die Inhalte eines Ordners.</summary>
    internal static async Task DeleteFolderItemsAsync(IMailStore store, FolderItem folder)
    {
        // Mail needs a pass over each message because every message has a blob stored under its
        // Id. Calendar, contact and task items are removed with one query-based delete, and
        // folders of any other kind are left untouched.
        if (folder.Kind == FolderKind.Mail)
        {
            var messages = await store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
            // The blobs are removed first, while the query result still supplies the message ids,
            // and the message rows follow.
            foreach (var m in messages) await store.DeleteBlobAsync(m.Id).ConfigureAwait(false);
            await store.DeleteManyAsync<MailItem>(Collections.Messages,
                StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false);
        }
        else if (folder.Kind == FolderKind.Calendar)
            await store.DeleteManyAsync<CalendarEvent>(Collections.Events,
                StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false);
        else if (folder.Kind == FolderKind.Contacts)
            await store.DeleteManyAsync<ContactItem>(Collections.Contacts,
                StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false);
        else if (folder.Kind == FolderKind.Tasks)
            await store.DeleteManyAsync<TaskItem>(Collections.Tasks,
                StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Full sync of one account: the folder list first, then the PIM folders unless SkipPim is set,
    /// then the mail folders. A PIM failure is held back so that mail is still synchronized.
    /// </summary>
    public async Task SyncAsync(SyncContext ctx, CancellationToken ct)
    {
        ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
        // The folder list returned here already reflects additions and removals, so the loops
        // below work on current folders.
        var folders = await SyncFoldersAsync(ctx, ct).ConfigureAwait(false);
        // Fehler der PIM-Ordner werden erst nach dem Mailabgleich weitergegeben.
        Exception? pimError = ctx.SkipPim ? null : await SyncPimFoldersAsync(ctx, folders, ct).ConfigureAwait(false);
        // Mail folders without a server id or marked NoSync are skipped. The rest are ordered by
        // the sort order of their role, then by name.
        foreach (var folder in folders.Where(f => f.RemoteId != null && f.Kind == FolderKind.Mail && !f.NoSync)
                                      .OrderBy(f => FolderNames.Order(f.Special))
                                      .ThenBy(f => f.Name))
        {
            // Cancellation is checked before each folder, so a cancelled run stops between folders
            // at the latest.
            ct.ThrowIfCancellationRequested();
            // The checkpoint is awaited before every folder. Inside SyncFolderAsync it is also
            // awaited between batches of non-inbox mail folders.
            await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
            await SyncFolderAsync(ctx, folder, ct).ConfigureAwait(false);
            // New inbox messages collected by ApplyCommandsAsync are handed over right after the
            // inbox, before the remaining mail folders run.
            if (folder.Special == SpecialFolder.Inbox && ctx.NewInboxMessages.Count > 0)
                await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
        }
        // ExceptionDispatchInfo.Throw rethrows the first PIM error with its original stack trace,
        // and only after all mail folders are done.
        if (pimError != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(pimError);
    }

    /// <summary>Termine, Kontakte und Aufgaben werden mit abgeglichen.</summary>
    public bool SyncsPim => true;

    /// <summary>
    /// PIM-only path. The folder list is refreshed first, so new or removed calendars, contact
    /// folders and task lists are known before their contents are pulled.
    /// </summary>
    public async Task SyncPimAsync(SyncContext ctx, CancellationToken ct)
    {
        ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
        var folders = await SyncFoldersAsync(ctx, ct).ConfigureAwait(false);
        var error = await SyncPimFoldersAsync(ctx, folders, ct).ConfigureAwait(false);
        // The first folder error is rethrown only after all PIM folders have been tried.
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
    }

    /// <summary>Gleicht die PIM-Ordner ab und gibt den ersten Fehler zurueck.</summary>
    private async Task<Exception?> SyncPimFoldersAsync(SyncContext ctx, List<FolderItem> folders,
        CancellationToken ct)
    {
        // Keeps only the first failure. Later failures are swallowed, but their folders do not
        // stop the loop.
        Exception? pimError = null;
        // Selects server-backed calendar, contact and task folders. Unlike the mail loop in
        // SyncAsync, NoSync is not consulted here.
        foreach (var folder in folders.Where(f => f.RemoteId != null
                     && f.Kind is FolderKind.Calendar or FolderKind.Contacts or FolderKind.Tasks))
        {
            // Because this check sits outside the try, a cancellation between folders always
            // propagates.
            ct.ThrowIfCancellationRequested();
            try
            {
                ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
                // Exceptions other than OperationCanceledException and LoginRequiredException are
                // recorded and the loop continues with the next folder. Those two propagate at
                // once and end the whole PIM pass.
                await SyncFolderAsync(ctx, folder, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException
                                       and not LoginRequiredException)
            {
                // Der erste Fehler wird gemerkt, die uebrigen Ordner laufen weiter.
                pimError ??= ex;
            }
        }
        // Null when every folder succeeded.
        return pimError;
    }

    /// <summary>
    /// Syncs only the inbox and does not refresh the folder list. Nothing happens until a full sync
    /// has given the inbox a RemoteId.
    /// </summary>
    public async Task QuickSyncAsync(SyncContext ctx, CancellationToken ct)
    {
        var inbox = await ctx.Store.GetSpecialFolderAsync(ctx.Account.Id, SpecialFolder.Inbox)
            .ConfigureAwait(false);
        if (inbox?.RemoteId == null) return;
        await SyncFolderAsync(ctx, inbox, ct).ConfigureAwait(false);
        // Called even when the inbox brought no new messages.
        await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Maps the offline window to a mail filter value, returning 0 when the window is not limited.
    /// Days are rounded up, so a start 5.2 days back gives 6 days and the value 3. A start more
    /// than 31 days back also gives 0, the same value as an unlimited window.
    /// </summary>
    private static int MailFilter(SyncContext ctx)
    {
        if (!ctx.OfflineLimited) return 0;
        var days = (int)Math.Ceiling((DateTime.UtcNow - ctx.OfflineSinceUtc).TotalDays);
        return days <= 1 ? 1 : days <= 3 ? 2 : days <= 7 ? 3 : days <= 14 ? 4 : days <= 31 ? 5 : 0;
    }

    /// <summary>
    /// Same scheme for calendars, starting from the calendar range of OfflineWindow. A start 60
    /// days back gives 6, one 10 days back gives 4, and one more than 186 days back gives 0.
    /// </summary>
    private static int CalendarFilter(SyncContext ctx)
    {
        var start = WelnoTix.MailClient.IxneVio.Services.OfflineWindow.CalendarRange(ctx.Account, DateTime.UtcNow).Since;
        var days = (int)Math.Ceiling((DateTime.UtcNow - start).TotalDays);
        return days <= 14 ? 4 : days <= 31 ? 5 : days <= 93 ? 6 : days <= 186 ? 7 : 0;
    }

    /// <summary>
    /// Builds a BodyPreference element for the requested body type and adds TruncationSize only
    /// when a value is given. Numbers are written with the invariant culture, so the XML carries no
    /// culture-specific digits.
    /// </summary>
    private static XElement BodyPreference(int type, int? truncation = null)
    {
        var preference = new XElement(Base + "BodyPreference",
            new XElement(Base + "Type", type.ToString(CultureInfo.InvariantCulture)));
        if (truncation.HasValue)
            preference.Add(new XElement(Base + "TruncationSize",
                truncation.Value.ToString(CultureInfo.InvariantCulture)));
        return preference;
    }

    /// <summary>
    /// Pulls one folder's changes in rounds until the server reports no more. The sync key is saved
    /// after every round, so an interrupted sync resumes after the last stored batch.
    /// </summary>
    private async Task SyncFolderAsync(SyncContext ctx, FolderItem folder, CancellationToken ct)
    {
        var client = await ClientAsync(ctx).ConfigureAwait(false);
        var store = ctx.Store;
        // The offline window start is read once and later stored as CachedSinceUtc with each
        // round.
        var since = ctx.OfflineSinceUtc;
        // Drops the key when a mail folder was cached from a later start than the window now
        // needs, by more than two days. Example: cached since 10 days ago but now 30 days wanted
        // gives since < cached minus 2, so everything is fetched again; a shift of one day keeps
        // the key.
        if (folder.Kind == FolderKind.Mail && folder.SyncState.Length > 0
            && folder.CachedSinceUtc is { } cached && since < cached.AddDays(-2))
            folder.SyncState = string.Empty; // Zeitfenster weiter als der Bestand geht -> neu abgleichen.
        // Beim Erstabgleich werden die gesehenen Eintraege gesammelt, um lokal verschwundene zu entfernen.
        var initial = string.IsNullOrEmpty(folder.SyncState) || folder.SyncState == "0";
        // The set exists only on an initial sync. Later syncs pass null, so ApplyCommandsAsync
        // records nothing.
        HashSet<string>? seen = initial ? [] : null;
        var completeInitial = false;
        // The round limit bounds the loop. If it is reached before the server finishes,
        // completeInitial stays false and no local items are removed.
        for (var round = 0; round < 2000; round++)
        {
            ct.ThrowIfCancellationRequested();
            var syncKey = string.IsNullOrEmpty(folder.SyncState) ? "0" : folder.SyncState;
            var collection = new XElement(AirSyncNamespace + "Collection",
                new XElement(AirSyncNamespace + "SyncKey", syncKey),
                new XElement(AirSyncNamespace + "CollectionId", folder.RemoteId));
            // A request with key "0" only obtains a first key, so GetChanges, WindowSize and
            // options are sent from the second round on. Each later round asks for at most 100
            // changes.
            if (syncKey != "0")
            {
                collection.Add(new XElement(AirSyncNamespace + "GetChanges", "1"),
                    new XElement(AirSyncNamespace + "WindowSize", "100"));
                var options = new XElement(AirSyncNamespace + "Options");
                // Mail und Kalender werden zeitlich gefiltert.
                switch (folder.Kind)
                {
                    case FolderKind.Mail:
                        // Mail gets the offline filter and body type 1 truncated to 255. Calendars
                        // get the calendar filter and body type 2. Contacts and tasks get body
                        // type 1 without a time filter.
                        options.Add(new XElement(AirSyncNamespace + "FilterType", MailFilter(ctx).ToString(CultureInfo.InvariantCulture)),
                            BodyPreference(1, truncation: 255));
                        break;
                    case FolderKind.Calendar:
                        options.Add(new XElement(AirSyncNamespace + "FilterType", CalendarFilter(ctx).ToString(CultureInfo.InvariantCulture)),
                            BodyPreference(2));
                        break;
                    default:
                        options.Add(BodyPreference(1));
                        break;
                }
                collection.Add(options);
            }
            var response = await client.SendAsync("Sync",
                new XElement(AirSyncNamespace + "Sync", new XElement(AirSyncNamespace + "Collections", collection)), ct)
                .ConfigureAwait(false);
            // A null response counts as nothing left to fetch and marks the sync as complete.
            if (response == null)
            {
                completeInitial = true;
                break;
            }
            var col = response.Element(AirSyncNamespace + "Collections")?.Element(AirSyncNamespace + "Collection");
            // The collection's status takes precedence over the top-level one. When neither is
            // present, the round is treated as successful.
            var status = col?.Element(AirSyncNamespace + "Status")?.Value
                         ?? response.Element(AirSyncNamespace + "Status")?.Value ?? "1";
            if (status != "1")
            {
                // Any failing status discards the stored key, so the next sync starts over with
                // "0".
                folder.SyncState = string.Empty;
                await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
                if (status is "3" or "12") return; // Schluessel zurueckgesetzt: im naechsten Lauf neu
                // Any other status raises an ActiveSyncException carrying the numeric status, or 0
                // when the status is not a number.
                throw new ActiveSyncException(
                    string.Format(
                        L.T("Der Abgleich von „{0}“ schlug fehl (Status {1})."),
                        folder.Name, status),
                    int.TryParse(status, out var st) ? st : 0);
            }
            // When the reply carries no SyncKey, the current key is kept.
            var newKey = col?.Element(AirSyncNamespace + "SyncKey")?.Value ?? syncKey;
            var commands = col?.Element(AirSyncNamespace + "Commands");
            // Commands are applied before the new key is stored. If applying them throws, the old
            // key remains and the same batch is requested again next time.
            if (commands != null)
                await ApplyCommandsAsync(ctx, folder, commands, initial, seen, ct)
                    .ConfigureAwait(false);
            folder.SyncState = newKey;
            folder.LastSyncUtc = DateTime.UtcNow;
            // Records the window start that the reset check at the top of this method compares
            // against on the next call.
            folder.CachedSinceUtc = since;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
            var more = col?.Element(AirSyncNamespace + "MoreAvailable") != null;
            // The round with key "0" never ends the loop on its own, so the next round can fetch
            // items with the key it obtained.
            if (syncKey != "0")
            {
                if (!more)
                {
                    completeInitial = true;
                    break;
                }
                // Between batches of non-inbox mail folders the checkpoint is awaited. Inbox
                // batches run straight through.
                if (folder.Kind == FolderKind.Mail && folder.Special != SpecialFolder.Inbox)
                    await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            }
        }
        // Removal runs only after an initial sync that finished and saw at least one item. An
        // empty seen set skips it, so an initial reply without items leaves the local folder as it
        // was.
        if (!completeInitial || !initial || seen is not { Count: > 0 }) return;
        await RemoveUnseenAsync(ctx, folder, seen).ConfigureAwait(false);
    }

    /// <summary>Entfernt beim Erstabgleich alle lokalen Eintraege, die der Server nicht mehr bereitstellt.</summary>
    internal static async Task RemoveUnseenAsync(SyncContext ctx, FolderItem folder, HashSet<string> seen)
    {
        // For every kind, only server-backed items missing from seen are deleted. Items without a
        // RemoteId and items with pending local changes are kept.
        var store = ctx.Store;
        switch (folder.Kind)
        {
            case FolderKind.Mail:
                var messages = await store.QueryAsync<MailItem>(Collections.Messages,
                    StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
                foreach (var m in messages.Where(m => m.RemoteId != null
                         && !seen.Contains(m.RemoteId!) && !ctx.ItemsWithPendingChanges.Contains(m.Id)))
                {
                    // A message's blob goes first, then its row.
                    await store.DeleteBlobAsync(m.Id).ConfigureAwait(false);
                    await store.DeleteAsync<MailItem>(Collections.Messages, m.Id, folder.Id)
                        .ConfigureAwait(false);
                }
                break;
            case FolderKind.Calendar:
                var events = await store.QueryAsync<CalendarEvent>(Collections.Events,
                    StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
                foreach (var e in events.Where(e => e.RemoteId != null
                         && !seen.Contains(e.RemoteId!) && !ctx.ItemsWithPendingChanges.Contains(e.Id)))
                    await store.DeleteAsync<CalendarEvent>(Collections.Events, e.Id, folder.Id)
                        .ConfigureAwait(false);
                break;
            case FolderKind.Contacts:
                var contacts = await store.QueryAsync<ContactItem>(Collections.Contacts,
                    StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
                foreach (var c in contacts.Where(c => c.RemoteId != null
                         && !seen.Contains(c.RemoteId!) && !ctx.ItemsWithPendingChanges.Contains(c.Id)))
                    await store.DeleteAsync<ContactItem>(Collections.Contacts, c.Id, folder.Id)
                        .ConfigureAwait(false);
                break;
            case FolderKind.Tasks:
                var tasks = await store.QueryAsync<TaskItem>(Collections.Tasks,
                    StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
                foreach (var t in tasks.Where(t => t.RemoteId != null
                         && !seen.Contains(t.RemoteId!) && !ctx.ItemsWithPendingChanges.Contains(t.Id)))
                    await store.DeleteAsync<TaskItem>(Collections.Tasks, t.Id, folder.Id)
                        .ConfigureAwait(false);
                break;
        }
    }

    /// <summary>
    /// Applies one batch of server commands to the local store. Deletions happen immediately, while
    /// additions and changes are collected and written with one UpsertManyAsync per item kind at
    /// the end.
    /// </summary>
    private async Task ApplyCommandsAsync(SyncContext ctx, FolderItem folder, XElement commands,
        bool initial, HashSet<string>? seen, CancellationToken ct)
    {
        var store = ctx.Store;
        var mails = new List<MailItem>();
        var events = new List<CalendarEvent>();
        var contacts = new List<ContactItem>();
        var tasks = new List<TaskItem>();
        foreach (var command in commands.Elements())
        {
            var serverId = command.Element(AirSyncNamespace + "ServerId")?.Value;
            // Commands without a ServerId are ignored entirely.
            if (string.IsNullOrEmpty(serverId)) continue;
            switch (command.Name.LocalName)
            {
                case "Delete" or "SoftDelete":
                    // Verschwindet ein Eintrag (z. B. in ein nicht synchronisiertes Unterfach), wird er lokal entfernt.
                    await DeleteLocalAsync(ctx, folder, serverId).ConfigureAwait(false);
                    continue;
                case "Add" or "Change":
                    // The id is recorded before ApplicationData is checked and before any
                    // pending-change or offline-window skip. Such items therefore still count as
                    // present and survive RemoveUnseenAsync.
                    seen?.Add(serverId);
                    break;
                default:
                    // Any other command type is skipped without touching seen.
                    continue;
            }
            var data = command.Element(AirSyncNamespace + "ApplicationData");
            if (data == null) continue;
            switch (folder.Kind)
            {
                case FolderKind.Mail:
                    // Mail is looked up by account and remote id across all folders. A known
                    // message reported here is therefore moved into this folder by the FolderId
                    // assignment below rather than duplicated.
                    var existing = (await store.QueryAsync<MailItem>(Collections.Messages,
                        StoreQuery.By("AccountId", ctx.Account.Id).Where("RemoteId", serverId).Limit(1))
                        .ConfigureAwait(false)).FirstOrDefault();
                    // A message with unsent local changes is left untouched, and the server data
                    // for it is dropped in this round.
                    if (existing != null && ctx.ItemsWithPendingChanges.Contains(existing.Id)) break;
                    var isNew = existing == null;
                    var mail = existing ?? new MailItem { AccountId = ctx.Account.Id, RemoteId = serverId };
                    mail.FolderId = folder.Id;
                    ActiveSyncMapping.ApplyEmail(mail, data);
                    mail.ModifiedUtc = DateTime.UtcNow;
                    // When the window is limited, a new message received before the offline start
                    // is not stored, although its id already sits in seen. Existing messages are
                    // always updated.
                    if (isNew && ctx.OfflineLimited && mail.ReceivedUtc < ctx.OfflineSinceUtc)
                        break;
                    mails.Add(mail);
                    // New messages that RuleEngine.IsNewIncoming accepts are marked RulesPending
                    // and queued on the context for HandleNewMessagesAsync.
                    if (isNew && WelnoTix.MailClient.IxneVio.Services.RuleEngine.IsNewIncoming(folder, initial, mail, ctx.SharedInboxRules))
                    {
                        mail.RulesPending = true;
                        ctx.NewInboxMessages.Add(mail);
                    }
                    break;
                case FolderKind.Calendar:
                    // Events, contacts and tasks are looked up within this folder only, unlike
                    // mail.
                    var existingEvent = (await store.QueryAsync<CalendarEvent>(Collections.Events,
                        StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId).Limit(1))
                        .ConfigureAwait(false)).FirstOrDefault();
                    if (existingEvent != null && ctx.ItemsWithPendingChanges.Contains(existingEvent.Id)) break;
                    var ev = existingEvent ?? new CalendarEvent
                    {
                        AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = serverId,
                    };
                    ActiveSyncMapping.ApplyEvent(ev, data, ctx.Account);
                    // SeriesEndUtc is recomputed from the freshly mapped data on every add or
                    // change.
                    ev.SeriesEndUtc = WelnoTix.MailClient.IxneVio.Services.RecurrenceExpander.SeriesEnd(ev);
                    ev.ModifiedUtc = DateTime.UtcNow;
                    events.Add(ev);
                    break;
                case FolderKind.Contacts:
                    var existingContact = (await store.QueryAsync<ContactItem>(Collections.Contacts,
                        StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId).Limit(1))
                        .ConfigureAwait(false)).FirstOrDefault();
                    if (existingContact != null && ctx.ItemsWithPendingChanges.Contains(existingContact.Id)) break;
                    var c = existingContact ?? new ContactItem
                    {
                        AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = serverId,
                    };
                    ActiveSyncMapping.ApplyContact(c, data);
                    c.ModifiedUtc = DateTime.UtcNow;
                    contacts.Add(c);
                    break;
                case FolderKind.Tasks:
                    var existingTask = (await store.QueryAsync<TaskItem>(Collections.Tasks,
                        StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId).Limit(1))
                        .ConfigureAwait(false)).FirstOrDefault();
                    if (existingTask != null && ctx.ItemsWithPendingChanges.Contains(existingTask.Id)) break;
                    var t = existingTask ?? new TaskItem
                    {
                        AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = serverId,
                    };
                    ActiveSyncMapping.ApplyTask(t, data);
                    t.ModifiedUtc = DateTime.UtcNow;
                    tasks.Add(t);
                    break;
            }
        }
        // Written after the loop, so deletions issued above take effect before these upserts.
        // Empty lists are passed as well.
        await store.UpsertManyAsync(Collections.Messages, mails).ConfigureAwait(false);
        await store.UpsertManyAsync(Collections.Events, events).ConfigureAwait(false);
        await store.UpsertManyAsync(Collections.Contacts, contacts).ConfigureAwait(false);
        await store.UpsertManyAsync(Collections.Tasks, tasks).ConfigureAwait(false);
    }

    /// <summary>Löscht einen Eintrag lokal, sofern er keine ausstehenden Änderungen hat.</summary>
    internal static async Task DeleteLocalAsync(SyncContext ctx, FolderItem folder,
        string serverId)
    {
        // Removes every local item in this folder that carries the given remote id, skipping those
        // with pending changes. An id with no local match does nothing.
        var store = ctx.Store;
        switch (folder.Kind)
        {
            case FolderKind.Mail:
                var found = await store.QueryAsync<MailItem>(Collections.Messages,
                    StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId)).ConfigureAwait(false);
                foreach (var m in found)
                {
                    if (ctx.ItemsWithPendingChanges.Contains(m.Id)) continue;
                    await store.DeleteBlobAsync(m.Id).ConfigureAwait(false);
                    await store.DeleteAsync<MailItem>(Collections.Messages, m.Id, folder.Id)
                        .ConfigureAwait(false);
                }
                break;
            case FolderKind.Calendar:
                var events = await store.QueryAsync<CalendarEvent>(Collections.Events,
                    StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId)).ConfigureAwait(false);
                foreach (var e in events)
                    if (!ctx.ItemsWithPendingChanges.Contains(e.Id))
                        await store.DeleteAsync<CalendarEvent>(Collections.Events, e.Id, folder.Id)
                            .ConfigureAwait(false);
                break;
            case FolderKind.Contacts:
                var contacts = await store.QueryAsync<ContactItem>(Collections.Contacts,
                    StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId)).ConfigureAwait(false);
                foreach (var c in contacts)
                    if (!ctx.ItemsWithPendingChanges.Contains(c.Id))
                        await store.DeleteAsync<ContactItem>(Collections.Contacts, c.Id, folder.Id)
                            .ConfigureAwait(false);
                break;
            case FolderKind.Tasks:
                var tasks = await store.QueryAsync<TaskItem>(Collections.Tasks,
                    StoreQuery.By("FolderId", folder.Id).Where("RemoteId", serverId)).ConfigureAwait(false);
                foreach (var t in tasks)
                    if (!ctx.ItemsWithPendingChanges.Contains(t.Id))
                        await store.DeleteAsync<TaskItem>(Collections.Tasks, t.Id, folder.Id)
                            .ConfigureAwait(false);
                break;
        }
    }

    /// <summary>Schickt eine Einzelaktion für einen Ordner ab.</summary>
    private async Task<XElement?> CommandAsync(SyncContext ctx, FolderItem folder, XElement command,
        bool permanentDelete, CancellationToken ct)
    {
        // Sends one item command (Add, Change or Delete) inside the folder's Sync collection and
        // stores the key the server returns.
        var client = await ClientAsync(ctx).ConfigureAwait(false);
        var store = ctx.Store;
        // The folder is reloaded because a sync may have changed its SyncState after the caller
        // read it. The passed object is the fallback when the store returns none.
        folder = await store.GetAsync<FolderItem>(Collections.Folders, folder.Id).ConfigureAwait(false)
                 ?? folder;
        if (string.IsNullOrEmpty(folder.SyncState) || folder.SyncState == "0")
        {
            // Zunächst den Ordner abgleichen, damit er einen Synchronisationsschlüssel hat.
            await SyncFolderAsync(ctx, folder, ct).ConfigureAwait(false);
            // Reloaded again to pick up the key that SyncFolderAsync saved.
            folder = await store.GetAsync<FolderItem>(Collections.Folders, folder.Id).ConfigureAwait(false)
                     ?? folder;
        }
        // If there is still no key, for example because that sync got status 3 or 12 and cleared
        // it, the command is not sent and an exception is thrown.
        if (string.IsNullOrEmpty(folder.SyncState) || folder.SyncState == "0")
            throw new ActiveSyncException(
                string.Format(L.T("Der Ordner „{0}“ ist noch nicht abgeglichen."), folder.Name));
        var collection = new XElement(AirSyncNamespace + "Collection",
            new XElement(AirSyncNamespace + "SyncKey", folder.SyncState),
            new XElement(AirSyncNamespace + "CollectionId", folder.RemoteId));
        // DeletesAsMoves is added only to Delete commands: "0" for a permanent delete, "1"
        // otherwise.
        if (command.Name.LocalName == "Delete")
            collection.Add(new XElement(AirSyncNamespace + "DeletesAsMoves", permanentDelete ? "0" : "1"));
        // GetChanges "0" means server changes are not requested together with the command.
        collection.Add(new XElement(AirSyncNamespace + "GetChanges", "0"), new XElement(AirSyncNamespace + "Commands", command));
        var response = await client.SendAsync("Sync",
            new XElement(AirSyncNamespace + "Sync", new XElement(AirSyncNamespace + "Collections", collection)), ct)
            .ConfigureAwait(false);
        var result = response?.Element(AirSyncNamespace + "Collections")?.Element(AirSyncNamespace + "Collection");
        // A null response and a reply without a collection both count as not confirmed.
        if (result == null) throw new ActiveSyncException(L.T("Der Server hat die Änderung nicht bestätigt."));
        var status = result.Element(AirSyncNamespace + "Status")?.Value ?? "1";
        if (status != "1")
        {
            // Schlüssel verwerfen; der nächste Abgleich beginnt neu.
            folder.SyncState = string.Empty;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
            throw new ActiveSyncException(
                string.Format(L.T("Der Server hat die Änderung abgelehnt (Status {0})."), status),
                int.TryParse(status, out var st) ? st : 0);
        }
        // The new key is saved before the per-item results are checked, so it advances even when
        // the item itself is rejected below.
        var newKey = result.Element(AirSyncNamespace + "SyncKey")?.Value;
        if (!string.IsNullOrEmpty(newKey))
        {
            folder.SyncState = newKey;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        }
        // Abgelehnte Einzeländerungen melden (Status 8 beim Löschen ausgenommen).
        var innerStatus = result.Element(AirSyncNamespace + "Responses")?.Elements()
            .Select(r => r.Element(AirSyncNamespace + "Status")?.Value).FirstOrDefault(v => v != null && v != "1");
        if (innerStatus != null && !(command.Name.LocalName == "Delete" && innerStatus == "8"))
            throw new ActiveSyncException(
                string.Format(L.T("Der Server hat die Änderung abgelehnt (Status {0})."), innerStatus),
                int.TryParse(innerStatus, out var inner) ? inner : 0);
        // Returned so that UpsertAsync can read the server id of an added item.
        return result;
    }

    /// <summary>Stellt die Clientkennung aus der Kennung des Eintrags her.</summary>
    private static string ClientId(string id) => id.Length <= 30 ? id : id[..30];

    /// <summary>Liest die Serverkennung eines gerade angelegten Eintrags aus der Antwort.</summary>
    private static string? AddedServerId(XElement col, string clientId)
    {
        // Prefers the Add response whose ClientId matches. Otherwise it takes the ServerId of the
        // first Add response, and returns null when there is none.
        var responses = col.Element(AirSyncNamespace + "Responses");
        return responses?.Elements(AirSyncNamespace + "Add")
            .FirstOrDefault(a => a.Element(AirSyncNamespace + "ClientId")?.Value == clientId)
            ?.Element(AirSyncNamespace + "ServerId")?.Value
            ?? responses?.Elements(AirSyncNamespace + "Add").FirstOrDefault()?.Element(AirSyncNamespace + "ServerId")?.Value;
    }

    /// <summary>Ausgehende Änderung an den Server schicken (E-Mail, Termin, Kontakt, Aufgabe, Ordner).</summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        // Cases that need a server id are guarded by a non-empty RemoteId, so an operation without
        // one matches no case and returns without action. Lookups that find no server-backed
        // folder also end without a request.
        var store = ctx.Store;
        switch (op.Kind)
        {
            // Data "1" marks the message read; any other value marks it unread.
            case PendingOperationKind.SetRead when op.RemoteId.Length > 0:
                if (await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId)
                        .ConfigureAwait(false) is { RemoteId: not null } read)
                    await CommandAsync(ctx, read, new XElement(AirSyncNamespace + "Change",
                        new XElement(AirSyncNamespace + "ServerId", op.RemoteId),
                        new XElement(AirSyncNamespace + "ApplicationData",
                            new XElement(Mail + "Read", op.Data == "1" ? "1" : "0"))),
                        false, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.SetFlag when op.RemoteId.Length > 0:
                // Data has the form "name:value". "complete:1" sets a completed flag stamped with
                // the current time, any other name with value "1" sets an active flag, and any
                // other value sends an empty Flag element.
                var parts = op.Data.Split(':');
                // Answered and forwarded states are not sent through this operation.
                if (parts[0] is "answered" or "forwarded") break;
                if (await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId)
                        .ConfigureAwait(false) is { RemoteId: not null } flagged)
                {
                    // ElementAtOrDefault yields null when there is no value part, which counts as
                    // not set.
                    var set = parts.ElementAtOrDefault(1) == "1";
                    var flag = new XElement(Mail + "Flag");
                    if (set && parts[0] == "complete")
                        flag.Add(new XElement(Mail + "FlagStatus", "1"),
                            new XElement(Mail + "FlagType", "Flag for follow up"),
                            new XElement(Mail + "CompleteTime", ActiveSyncMapping.IsoDate(DateTime.UtcNow)));
                    else if (set)
                        flag.Add(new XElement(Mail + "FlagStatus", "2"),
                            new XElement(Mail + "FlagType", "Flag for follow up"));
                    await CommandAsync(ctx, flagged, new XElement(AirSyncNamespace + "Change",
                        new XElement(AirSyncNamespace + "ServerId", op.RemoteId),
                        new XElement(AirSyncNamespace + "ApplicationData", flag)), false, ct).ConfigureAwait(false);
                }
                break;
            case PendingOperationKind.Delete when op.RemoteId.Length > 0:
                if (await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId)
                        .ConfigureAwait(false) is { RemoteId: not null } del)
                    // Endgueltig loeschen (DeletesAsMoves=0).
                    await CommandAsync(ctx, del, new XElement(AirSyncNamespace + "Delete",
                        new XElement(AirSyncNamespace + "ServerId", op.RemoteId)), true, ct)
                        .ConfigureAwait(false);
                break;
            case PendingOperationKind.Move when op.RemoteId.Length > 0:
                await MoveAsync(op, ctx, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.Send:
                await SendAsync(op, ctx, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.CreateFolder
                or PendingOperationKind.RenameFolder
                or PendingOperationKind.DeleteFolder
                or PendingOperationKind.MoveFolder:
                await FolderOperationAsync(op, ctx, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.EmptyFolder:
                // Needs a folder that has a RemoteId; its id is captured as emptyId for the
                // request.
                if (await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId)
                        .ConfigureAwait(false) is not { RemoteId: { } emptyId } folder) break;
                // Leert den Ordner einschließlich seiner Unterordner.
                await (await ClientAsync(ctx).ConfigureAwait(false)).SendAsync("ItemOperations",
                    new XElement(ItemOperationsNamespace + "ItemOperations", new XElement(ItemOperationsNamespace + "EmptyFolderContents",
                        new XElement(AirSyncNamespace + "CollectionId", emptyId),
                        new XElement(ItemOperationsNamespace + "Options", new XElement(ItemOperationsNamespace + "DeleteSubFolders")))),
                    ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.UpsertEvent:
                var event0 = await store.GetAsync<CalendarEvent>(Collections.Events,
                        op.ItemId).ConfigureAwait(false);
                // Events are pushed only into server-backed folders that are not read-only.
                // Otherwise the operation ends without contacting the server.
                if (event0 == null || await store.GetAsync<FolderItem>(Collections.Folders,
                        event0.FolderId).ConfigureAwait(false) is not { RemoteId: not null } eventFolder
                    || eventFolder.ReadOnly) break;
                // Ein Termin ohne UID bekommt eine neue.
                if (event0.ICalUid.Length == 0)
                    event0.ICalUid = Guid.NewGuid().ToString("N") + "@ixnevio";
                // The data is built after any UID assignment, so a newly generated UID is part of
                // what is sent.
                var eventData = ActiveSyncMapping.EventData(event0, ctx.Account);
                // The callback runs only after an Add whose reply names a server id, and it stores
                // that id with the event.
                await UpsertAsync(ctx, eventFolder, event0.RemoteId, event0.Id, eventData,
                    async serverId =>
                    {
                        event0.RemoteId = serverId;
                        await store.UpsertAsync(Collections.Events, event0).ConfigureAwait(false);
                    }, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.UpsertContact:
                var contact = await store.GetAsync<ContactItem>(Collections.Contacts,
                        op.ItemId).ConfigureAwait(false);
                // Contact groups are not sent, and neither are contacts in read-only or unsynced
                // folders.
                if (contact == null || contact.IsGroup
                    || await store.GetAsync<FolderItem>(Collections.Folders,
                        contact.FolderId).ConfigureAwait(false) is not { RemoteId: not null } contactFolder
                    || contactFolder.ReadOnly) break;
                await UpsertAsync(ctx, contactFolder, contact.RemoteId, contact.Id,
                    ActiveSyncMapping.ContactData(contact),
                    async serverId =>
                    {
                        contact.RemoteId = serverId;
                        await store.UpsertAsync(Collections.Contacts, contact).ConfigureAwait(false);
                    }, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.UpsertTask:
                var task = await store.GetAsync<TaskItem>(Collections.Tasks,
                        op.ItemId).ConfigureAwait(false);
                // Tasks follow the same rules as events: a server-backed folder that is not
                // read-only is required.
                if (task == null || await store.GetAsync<FolderItem>(Collections.Folders,
                        task.FolderId).ConfigureAwait(false) is not { RemoteId: not null } taskFolder
                    || taskFolder.ReadOnly) break;
                await UpsertAsync(ctx, taskFolder, task.RemoteId, task.Id,
                    ActiveSyncMapping.TaskData(task),
                    async serverId =>
                    {
                        task.RemoteId = serverId;
                        await store.UpsertAsync(Collections.Tasks, task).ConfigureAwait(false);
                    }, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.DeleteEvent when op.RemoteId.Length > 0:
            case PendingOperationKind.DeleteContact when op.RemoteId.Length > 0:
            case PendingOperationKind.DeleteTask when op.RemoteId.Length > 0:
                // Deletions of events, contacts and tasks share this branch and delete
                // permanently, as mail deletions do.
                if (await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId)
                        .ConfigureAwait(false) is { RemoteId: not null } pimFolder)
                    // Endgueltig loeschen (DeletesAsMoves=0).
                    await CommandAsync(ctx, pimFolder, new XElement(AirSyncNamespace + "Delete",
                        new XElement(AirSyncNamespace + "ServerId", op.RemoteId)), true, ct)
                        .ConfigureAwait(false);
                break;
        }
    }

    /// <summary>Legt einen Eintrag auf dem Server an oder ändert ihn.</summary>
    private async Task UpsertAsync(SyncContext ctx, FolderItem folder, string? remoteId, string itemId,
        XElement data, Func<string, Task> saved, CancellationToken ct)
    {
        // A null remoteId means the item is not yet on the server, so an Add with a ClientId
        // derived from the local id is sent. Otherwise a Change is sent, and the saved callback is
        // not used.
        if (remoteId == null)
        {
            // Keeps at most 30 characters of the local id. The same value is used to find the
            // matching Add response.
            var clientId = ClientId(itemId);
            var result = await CommandAsync(ctx, folder, new XElement(AirSyncNamespace + "Add",
                new XElement(AirSyncNamespace + "ClientId", clientId), data), false, ct).ConfigureAwait(false);
            // CommandAsync either returns a non-null collection or throws, so result is
            // dereferenced directly.
            if (AddedServerId(result!, clientId) is { } serverId)
                await saved(serverId).ConfigureAwait(false);
        }
        else
            await CommandAsync(ctx, folder, new XElement(AirSyncNamespace + "Change",
                new XElement(AirSyncNamespace + "ServerId", remoteId), data), false, ct).ConfigureAwait(false);
    }

    /// <summary>Verschiebt eine Nachricht in einen anderen Ordner.</summary>
    private async Task MoveAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        // Moves one message with MoveItems. If either folder is missing or has no server id,
        // nothing is sent.
        var store = ctx.Store;
        var source = await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId)
            .ConfigureAwait(false);
        var target = await store.GetAsync<FolderItem>(Collections.Folders, op.TargetFolderId)
            .ConfigureAwait(false);
        if (source?.RemoteId == null || target?.RemoteId == null) return;
        var response = await (await ClientAsync(ctx).ConfigureAwait(false)).SendAsync("MoveItems",
            new XElement(MoveNamespace + "MoveItems", new XElement(MoveNamespace + "Move",
                new XElement(MoveNamespace + "SrcMsgId", op.RemoteId),
                new XElement(MoveNamespace + "SrcFldId", source.RemoteId),
                new XElement(MoveNamespace + "DstFldId", target.RemoteId))), ct)
            .ConfigureAwait(false);
        var result = response?.Element(MoveNamespace + "Response");
        // A reply without any status is accepted too. Only a status that is present and not "2" or
        // "3" throws.
        var resultStatus = result?.Element(MoveNamespace + "Status")?.Value;
        // Status 2 und 3 gelten als Erfolg.
        if (resultStatus != null && resultStatus != "2" && resultStatus != "3")
            throw new ActiveSyncException(
                string.Format(L.T("Der Server konnte die Nachricht nicht verschieben (Status {0})."), resultStatus), 0);
        // Eine neue Serverkennung wird abgelegt.
        if (await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false)
                is { } moved)
        {
            // The local message is updated only when the server returns a new DstMsgId. Without
            // one, its RemoteId and FolderId stay as they were.
            var newId = result?.Element(MoveNamespace + "DstMsgId")?.Value;
            if (!string.IsNullOrEmpty(newId))
            {
                moved.RemoteId = newId;
                moved.FolderId = target.Id;
                await store.UpsertAsync(Collections.Messages, moved).ConfigureAwait(false);
            }
        }
    }

    /// <summary>Schickt eine Nachricht aus dem Postausgang ueber den Server.</summary>
    private async Task SendAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        // Sends a queued message from its stored MIME blob.
        var store = ctx.Store;
        var item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
        var mime = item == null ? null : await store.GetBlobAsync(item.Id).ConfigureAwait(false);
        // Without the message or its MIME blob the operation ends without an error.
        if (item == null || mime == null) return;
        ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, item.Subject));
        var client = await ClientAsync(ctx).ConfigureAwait(false);
        // The local id, cut to 30 characters, serves as the client id, and the account's
        // SaveSentOnServer setting is passed through.
        await client.SendMailAsync(mime, ClientId(item.Id), ctx.Account.SaveSentOnServer, ct)
            .ConfigureAwait(false);
        // Once the server has accepted the message, the local copy is moved from the outbox to the
        // sent folder by a static helper of ImapConnector.
        await ImapConnector.MoveOutboxItemToSentAsync(store, item)
            .ConfigureAwait(false);
    }

    /// <summary>Sendet eine Ordneränderung an den Server.</summary>
    private async Task FolderOperationAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        // Pushes one folder operation using a current hierarchy key fetched just before the
        // command.
        var store = ctx.Store;
        var client = await ClientAsync(ctx).ConfigureAwait(false);
        var folder = await store.GetAsync<FolderItem>(Collections.Folders, op.ItemId).ConfigureAwait(false);
        // Nur neue lokale Mailordner werden auf dem Server angelegt.
        if (op.Kind == PendingOperationKind.CreateFolder
            && (folder is not { RemoteId: null, Kind: FolderKind.Mail })) return;
        // Rename, move and delete need the server id stored on the operation, and end silently
        // without it.
        if (op.Kind != PendingOperationKind.CreateFolder && op.RemoteId.Length == 0) return;

        // A fresh hierarchy sync with key "0" supplies the key the folder commands must carry. The
        // method throws when no key comes back.
        var list = await client.SendAsync("FolderSync",
            new XElement(FolderHierarchyNamespace + "FolderSync", new XElement(FolderHierarchyNamespace + "SyncKey", "0")), ct)
            .ConfigureAwait(false);
        var key = list?.Element(FolderHierarchyNamespace + "SyncKey")?.Value
            ?? throw new ActiveSyncException(L.T("Die Ordnerliste konnte nicht geladen werden."));

        // Looks up the remote id of the local parent. A null result, for a top-level folder or a
        // parent not yet on the server, becomes "0" in the commands.
        var parentId = folder?.ParentId == null
            ? null
            : (await store.GetAsync<FolderItem>(Collections.Folders, folder.ParentId)
                   .ConfigureAwait(false))?.RemoteId;
        // Rename and move both send FolderUpdate with the current name and parent. DeleteFolder
        // needs only the server id, so it still works when the local folder is already gone.
        XElement? cmd = op.Kind switch
        {
            PendingOperationKind.CreateFolder when folder != null => new XElement(FolderHierarchyNamespace + "FolderCreate",
                new XElement(FolderHierarchyNamespace + "SyncKey", key),
                new XElement(FolderHierarchyNamespace + "ParentId", parentId ?? "0"),
                new XElement(FolderHierarchyNamespace + "DisplayName", folder.Name),
                new XElement(FolderHierarchyNamespace + "Type", "12")), // „User created folder (Mail)"
            PendingOperationKind.RenameFolder or PendingOperationKind.MoveFolder
                when folder != null => new XElement(FolderHierarchyNamespace + "FolderUpdate",
                new XElement(FolderHierarchyNamespace + "SyncKey", key),
                new XElement(FolderHierarchyNamespace + "ServerId", op.RemoteId),
                new XElement(FolderHierarchyNamespace + "ParentId", parentId ?? "0"),
                new XElement(FolderHierarchyNamespace + "DisplayName", folder.Name)),
            PendingOperationKind.DeleteFolder => new XElement(FolderHierarchyNamespace + "FolderDelete",
                new XElement(FolderHierarchyNamespace + "SyncKey", key),
                new XElement(FolderHierarchyNamespace + "ServerId", op.RemoteId)),
            _ => null,
        };
        // Null when a create, rename or move finds no local folder, in which case nothing is sent.
        if (cmd == null) return;
        // The element's local name doubles as the request command, for example FolderCreate.
        var response = await client.SendAsync(cmd.Name.LocalName, cmd, ct).ConfigureAwait(false);
        var status = response?.Element(FolderHierarchyNamespace + "Status")?.Value;
        // For DeleteFolder, status "4" is accepted as well as "1". Any other or missing status
        // throws with its numeric value, or 0.
        if (status != "1" && !(op.Kind == PendingOperationKind.DeleteFolder && status == "4"))
            throw new ActiveSyncException(
                string.Format(L.T("Der Server hat die Änderung der Ordner abgelehnt (Status {0})."),
                    status ?? "-"),
                int.TryParse(status, out var st) ? st : 0);
        // Only a successful create with a non-empty ServerId stores the new remote id, which lets
        // later operations on this folder find it.
        if (op.Kind == PendingOperationKind.CreateFolder && folder != null
            && response?.Element(FolderHierarchyNamespace + "ServerId")?.Value is { Length: > 0 } newId)
        {
            folder.RemoteId = newId;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        }
    }

    /// <summary>Holt die Originalnachricht als MIME-Dokument.</summary>
    public async Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct)
    {
        // Requires a server id for both the message and its folder; otherwise it returns null
        // without a request.
        if (item.RemoteId == null) return null;
        var folder = await ctx.Store.GetAsync<FolderItem>(Collections.Folders, item.FolderId)
            .ConfigureAwait(false);
        if (folder?.RemoteId == null) return null;
        var client = await ClientAsync(ctx).ConfigureAwait(false);
        // Zuerst MIME, sonst HTML, sonst Text.
        foreach (var type in new[] { 4, 2, 1 })
        {
            // Tries body types 4, 2 and 1 in turn, one request each, and the first reply carrying
            // Data wins. If type 4 yields nothing but type 2 does, that HTML is wrapped into a
            // MIME message.
            var response = await client.SendAsync("ItemOperations",
                new XElement(ItemOperationsNamespace + "ItemOperations", new XElement(ItemOperationsNamespace + "Fetch",
                    new XElement(ItemOperationsNamespace + "Store", "Mailbox"),
                    new XElement(AirSyncNamespace + "ServerId", item.RemoteId),
                    new XElement(AirSyncNamespace + "CollectionId", folder.RemoteId),
                    new XElement(ItemOperationsNamespace + "Options", BodyPreference(type)))), ct).ConfigureAwait(false);
            var body = response?.Element(ItemOperationsNamespace + "Response")?.Element(ItemOperationsNamespace + "Fetch")
                           ?.Element(ItemOperationsNamespace + "Properties")?.Element(Base + "Body");
            if (body?.Element(Base + "Data") is not { } data) continue;
            // An opaque attribute marks base64 content; otherwise the text is taken as UTF-8.
            var raw = data.Attribute("opaque") != null
                ? Convert.FromBase64String(data.Value) : Encoding.UTF8.GetBytes(data.Value);
            // The body type in the reply takes precedence over the requested one, so HTML returned
            // to a type 4 request is still wrapped rather than returned raw.
            var bodyType = int.TryParse(body.Element(Base + "Type")?.Value, out var t) ? t : type;
            return bodyType == 4 ? raw
                : ActiveSyncMapping.BuildMime(item, Encoding.UTF8.GetString(raw),
                    html: bodyType == 2);
        }
        // Null when none of the three requests returned data.
        return null;
    }

    /// <summary>Ablegen von Nachrichten wird nicht unterstützt.</summary>
    public Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx,
        CancellationToken ct) => Task.FromResult<string?>(null);

    /// <summary>Wartet per Ping, bis der Server eine Änderung meldet.</summary>
    public async Task WaitForPushAsync(SyncContext ctx, CancellationToken ct)
    {
        // Watches the inbox and the default calendar with Ping requests.
        var client = await ClientAsync(ctx).ConfigureAwait(false);
        var folders = (await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false))
            .Where(f => f.RemoteId != null
                        && (f.Special == SpecialFolder.Inbox
                            || (f.Kind == FolderKind.Calendar && f.IsDefault)))
            .ToList();
        // Without such folders it only waits five minutes, unless cancelled, and then returns.
        if (folders.Count == 0)
        {
            await Task.Delay(TimeSpan.FromMinutes(5), ct).ConfigureAwait(false);
            return;
        }
        while (!ct.IsCancellationRequested)
        {
            // Each round rebuilds the Ping with a heartbeat of 480 and one entry per folder,
            // classed as Calendar or Email.
            var ping = new XElement(PingNs + "Ping",
                new XElement(PingNs + "HeartbeatInterval", "480"),
                new XElement(PingNs + "Folders", folders.Select(f =>
                    new XElement(PingNs + "Folder",
                        new XElement(PingNs + "Id", f.RemoteId),
                        new XElement(PingNs + "Class",
                            f.Kind == FolderKind.Calendar ? "Calendar" : "Email")))));
            var response = await client.SendAsync("Ping", ping, ct).ConfigureAwait(false);
            var status = response?.Element(PingNs + "Status")?.Value;
            // A null response is followed by a 30-second pause. The status is null as well, so the
            // method then returns.
            if (response == null) await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            // The loop repeats only while the status is "1". Any other value returns control to
            // the caller, which decides what to sync next.
            if (status != "1") break;
        }
    }

    public ValueTask DisposeAsync()
    {
        // Disposes the cached client, if any, and completes synchronously.
        _client?.Dispose();
        return ValueTask.CompletedTask;
    }
}
