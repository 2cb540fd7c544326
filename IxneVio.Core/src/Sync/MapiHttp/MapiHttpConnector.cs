/*
 * Mirrors a mailbox over MAPI/HTTP into the local store, carries out queued user changes against
 * the server, and sends mail over SMTP. One MapiClient with its logon handle and well-known folder
 * IDs is cached in fields and shared by every public entry point; ClientAsync builds it on first
 * use and rebuilds it after the account settings change or after ResetAsync. A sync run first
 * reconciles the folder tree under the IPM subtree, then pages each folder's message table into
 * local MailItems. Any MapiException drops the session before it is rethrown, so the next call
 * logs on again.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync.MapiHttp;

/// <summary>
/// Postfach-Abgleich via MAPI/HTTP (MS-OXCSTOR/MS-OXCFOLD/MS-OXCTABL); Senden ueber SMTP.
/// </summary>
/// <remarks>
/// Der MAPI/HTTP-Sessionstatus (Logon-Handle, Well-Known-Ordner) lebt im Prozess. Bei MAPI-Fehlern
/// wird die Verbindung verworfen und beim naechsten Zugriff neu aufgebaut.
/// </remarks>
public sealed class MapiHttpConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>Zustand, der Prozessneustarts ueberdauert (Endpoint-Entdeckung).</summary>
    public sealed class MapiState
    {
        /// <summary>
        /// An empty StoreUrl or UserDn means nothing has been discovered yet; ClientAsync hands the
        /// stored values to the client only when both are non-empty.
        /// </summary>
        public string StoreUrl { get; set; } = string.Empty;
        public string UserDn { get; set; } = string.Empty;
    }

    /// <summary>
    /// Holds the account fields the cached client was built from, joined with '|'. A different
    /// value on the next call forces a new connection.
    /// </summary>
    private string _clientKey = string.Empty;

    /// <summary>
    /// Returns the cached client while the account fields still match and a logon handle exists.
    /// Otherwise it tears down the old session, connects, persists any newly discovered endpoint,
    /// logs on and caches the result.
    /// </summary>
    private async Task<MapiClient> ClientAsync(SyncContext ctx, CancellationToken ct)
    {
        var a = ctx.Account;
        var key = a.IncomingHost + "|" + a.UserName + "|" + a.ProtectedPassword + "|" + a.EmailAddress + "|" + a.AcceptAllCertificates;
        // _logon equal to uint.MaxValue means there is no valid logon, so the client is not reused
        // even when the key matches.
        if (_client != null && key == _clientKey && _logon != uint.MaxValue) return _client;
        // The old session is released before the new client is built, so at most one client is
        // held at a time.
        await ResetAsync().ConfigureAwait(false);

        var stateKey = "mapi:" + a.Id;
        var state = await ctx.Store.GetSettingAsync<MapiState>(stateKey).ConfigureAwait(false);
        var client = new MapiClient(a, ctx.Password);
        if (state.StoreUrl.Length > 0 && state.UserDn.Length > 0) client.Use(state.StoreUrl, state.UserDn);
        try
        {
            await client.ConnectAsync(ct).ConfigureAwait(false);
            // Writes the endpoint setting only when the server reported a different store URL or
            // user DN than the stored one, which avoids a store write on every reconnect.
            if (state.StoreUrl != client.StoreUrl || state.UserDn != client.UserDn)
            {
                state.StoreUrl = client.StoreUrl;
                state.UserDn = client.UserDn;
                await ctx.Store.SetSettingAsync(stateKey, state).ConfigureAwait(false);
            }
            (_logon, _wellKnown) = await client.LogonAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            // The half-built client is disposed and not cached. _client is already null from
            // ResetAsync, so the next call starts over.
            client.Dispose();
            throw;
        }
        // The key is stored only after a successful logon, so a failed attempt never leaves a
        // matching key behind.
        _client = client;
        _clientKey = key;
        return client;
    }

    /// <summary>
    /// Clears the session state so ClientAsync must reconnect. It runs on dispose, before every
    /// rebuild and after MAPI errors.
    /// </summary>
    private async Task ResetAsync()
    {
        if (_client != null)
        {
            // Disconnect failures are swallowed so the client is still disposed and the fields are
            // still cleared. CancellationToken.None keeps a cancelled caller from cutting the
            // disconnect short.
            try { await _client.DisconnectAsync(CancellationToken.None).ConfigureAwait(false); } catch { }
            _client.Dispose();
        }
        _client = null;
        _logon = uint.MaxValue;
    }

    /// <summary>
    /// Stores a 64-bit MAPI ID as 16 uppercase hex digits. The signed value is reinterpreted as
    /// unsigned, so for example 255 gives "00000000000000FF" and -1 gives "FFFFFFFFFFFFFFFF".
    /// </summary>
    private static string Hex(long id) => ((ulong)id).ToString("X16", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Inverse of Hex: parses a RemoteId string back into the ID that the MAPI calls take.
    /// </summary>
    private static ulong Id(string hex) => ulong.Parse(hex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

    private MapiClient? _client;
    /// <summary>
    /// uint.MaxValue marks "not logged on"; it is set by ResetAsync and replaced by LogonAsync.
    /// </summary>
    private uint _logon = uint.MaxValue;
    /// <summary>
    /// Filled by LogonAsync and read by position: index 3 is the IPM subtree root, 4, 6 and 7
    /// become Inbox, Sent and Trash, and 5 is skipped during the folder sync.
    /// </summary>
    private ulong[] _wellKnown = Array.Empty<ulong>();

    // PID_TAG_FOLDER_ID / PID_TAG_PARENT_FOLDER_ID / PID_TAG_DISPLAY_NAME / PID_TAG_CONTAINER_CLASS
    private static readonly uint[] FolderColumns = [0x67480014, 0x67490014, 0x3001001F, 0x3613001F];

    // Nachrichten: MID, Betreff, Absendername, Absenderadresse (SMTP), Absenderadresse (legacy), Datum, Flags
    private static readonly uint[] MessageColumns =
    [
        0x674A0014, 0x0037001F, 0x0C1A001F, 0x5D01001F, 0x0C1F001F, 0x0E060040, 0x0E070003,
        // Wichtigkeit, Internet-Message-ID, An, Cc
        0x00170003, 0x1035001F, 0x0E04001F, 0x0E03001F
    ];
    /// <summary>
    /// These named tags repeat the array entries. Rows come back in column order and are read by
    /// index: folder rows use 0 to 3 in FolderColumns order, and message rows use 0 = MID, 1
    /// subject, 2 to 4 sender, 5 delivery time, 6 flags, 7 importance, 8 message ID, 9 To, 10 Cc.
    /// Reordering an array means changing those indexes.
    /// </summary>
    private const uint PidFolderId = 0x67480014;
    private const uint PidParentFolderId = 0x67490014;
    private const uint PidDisplayName = 0x3001001F;
    private const uint PidContainerClass = 0x3613001F;
    private const uint PidMid = 0x674A0014;
    private const uint PidSubject = 0x0037001F;
    private const uint PidSenderName = 0x0C1A001F;
    private const uint PidSenderSmtp = 0x5D01001F;
    private const uint PidSenderEmail = 0x0C1F001F;
    private const uint PidDeliveryTime = 0x0E060040;
    private const uint PidMessageFlags = 0x0E070003;
    private const uint PidImportance = 0x00170003;
    private const uint PidMessageId = 0x1035001F;
    private const uint PidDisplayTo = 0x0E04001F;
    private const uint PidDisplayCc = 0x0E03001F;
    /// <summary>
    /// PidHtml and PidBody are not part of the table columns and are read one message at a time in
    /// FetchMimeAsync.
    /// </summary>
    private const uint PidHtml = 0x10130102;
    private const uint PidBody = 0x1000001F;
    /// <summary>
    /// Caps the rows fetched per folder and run. The paging loop stops once the count reaches or
    /// passes this value, and the deletion pass then treats the list as incomplete.
    /// </summary>
    private const int MaxMessages = 1000;

    /// <summary>
    /// Runs one full pass for the account: the folder tree first, then each syncable folder in
    /// turn, with a cancellation check and a checkpoint before each folder.
    /// </summary>
    public async Task SyncAsync(SyncContext ctx, CancellationToken ct)
    {
        try
        {
            ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
            var client = await ClientAsync(ctx, ct).ConfigureAwait(false);
            var folders = await SyncFoldersAsync(ctx, client, ct).ConfigureAwait(false);
            // Folders are handled in the order FolderNames.Order gives their special role, then by
            // name, so the processing order is stable from run to run.
            foreach (var folder in folders.OrderBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.Name))
            {
                ct.ThrowIfCancellationRequested();
                await ctx.CheckpointAsync(ct).ConfigureAwait(false);
                ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
                await SyncMessagesAsync(ctx, client, folder, ct).ConfigureAwait(false);
                // New inbox messages collected during this folder's sync are handed on right after
                // the inbox is done, instead of waiting for the remaining folders.
                if (folder.Special == SpecialFolder.Inbox && ctx.NewInboxMessages.Count > 0)
                    await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
            }
        }
        catch (MapiException)
        {
            // Sessionstatus verwerfen: beim naechsten Lauf neu anmelden
            await ResetAsync().ConfigureAwait(false);
            // The error still reaches the caller; only the cached session is discarded.
            throw;
        }
    }

    /// <summary>
    /// Reads the complete folder table under the IPM subtree, reconciles it with the local Mail
    /// folders (add, rename, re-parent, remove), and returns the folders that have a RemoteId and
    /// are not marked NoSync.
    /// </summary>
    private async Task<List<FolderItem>> SyncFoldersAsync(SyncContext ctx, MapiClient client, CancellationToken ct)
    {
        // Ordnertabelle unter dem IPM-Subtree (well-known-Ordner 3)
        var ipm = await client.OpenFolderAsync(_logon, _wellKnown[3], ct).ConfigureAwait(false);
        // The two flags are passed unchanged to the table-opening call.
        var table = await client.OpenTableAsync(ipm, true, true, ct).ConfigureAwait(false);
        var server = new List<object?[]>();
        try
        {
            await client.SetColumnsAsync(table, FolderColumns, ct).ConfigureAwait(false);
            while (true)
            {
                // Pages in batches of 100 until an empty batch arrives, so the whole tree is held
                // in memory before any local change is made.
                var rows = await client.QueryRowsAsync(table, FolderColumns, 100, ct).ConfigureAwait(false);
                if (rows.Count == 0) break;
                server.AddRange(rows);
            }
        }
        finally
        {
            // Handles are released even if paging fails, the table before the folder it belongs
            // to.
            await client.ReleaseAsync(table, ct).ConfigureAwait(false);
            await client.ReleaseAsync(ipm, ct).ConfigureAwait(false);
        }

        var store = ctx.Store;
        var local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        var changed = new List<FolderItem>();
        var map = new Dictionary<ulong, FolderItem>();
        var specialByWellKnown = new Dictionary<ulong, SpecialFolder>
        {
            [_wellKnown[4]] = SpecialFolder.Inbox,
            [_wellKnown[6]] = SpecialFolder.Sent,
            [_wellKnown[7]] = SpecialFolder.Trash
        };
        var suppressedWellKnown = new HashSet<ulong> { _wellKnown[5] };
        foreach (var row in server)
        {
            // A missing folder ID turns into 0, and the next line skips that row.
            var rid = (ulong)(long)(row[0] ?? 0L);
            if (rid == 0 || suppressedWellKnown.Contains(rid)) continue;
            var container = row[3] as string ?? string.Empty;
            // Suchordner und search roots sind keine Nachrichtenordner
            if (container.Length > 0 && !container.StartsWith("IPF.Note", StringComparison.OrdinalIgnoreCase)) continue;
            var name = row[2] as string ?? string.Empty;
            SpecialFolder special;
            if (!specialByWellKnown.TryGetValue(rid, out special))
            {
                var guessed = FolderNames.Guess(name);
                // Name guessing never yields Inbox or Outbox, so only the well-known inbox ID can
                // produce the Inbox role.
                special = guessed == SpecialFolder.Inbox || guessed == SpecialFolder.Outbox ? SpecialFolder.None : guessed;
            }
            var remote = Hex((long)rid);
            // Vorrang: RemoteId, sonst das Systemfach (schon angelegt, noch ohne RemoteId)
            var known = local.FirstOrDefault(f => f.Kind == FolderKind.Mail && f.RemoteId == remote)
                        ?? (special == SpecialFolder.None ? null : local.FirstOrDefault(f => f.Kind == FolderKind.Mail && f.Special == special && f.RemoteId == null));
            // Special folders get the localized system name, so a server-side rename of the inbox
            // does not change its local title.
            var title = special != SpecialFolder.None ? FolderNames.Display(special) : name;
            if (known == null)
            {
                known = new FolderItem { AccountId = ctx.Account.Id, Kind = FolderKind.Mail, Special = special, RemoteId = remote, Name = title, SortOrder = FolderNames.Order(special) };
                local.Add(known);
                changed.Add(known);
            }
            else if (known.RemoteId != remote || known.Name != title || known.Special != special)
            {
                known.RemoteId = remote;
                known.Name = title;
                known.Special = special;
                changed.Add(known);
            }
            // The map goes from server ID to local folder and feeds both the parent pass and the
            // list of surviving RemoteIds.
            map[rid] = known;
        }
        // Parent-Beziehungen auf Basis der lokalen IDs
        foreach (var row in server)
        {
            var rid = (ulong)(long)(row[0] ?? 0L);
            if (!map.TryGetValue(rid, out var folder)) continue;
            var parent = map.TryGetValue((ulong)(long)(row[1] ?? 0L), out var p) ? p.Id : null;
            if (folder.ParentId != parent)
            {
                folder.ParentId = parent;
                // Contains keeps a folder that was already added in the first pass from being
                // listed twice for the upsert.
                if (!changed.Contains(folder)) changed.Add(folder);
            }
        }
        // Only new or modified folders are written.
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);

        // Ordner, die am Server verschwunden sind, mitsamt Inhalt weg
        var remotes = new HashSet<string>(map.Keys.Select(k => Hex((long)k)));
        // ToList takes a snapshot because local is changed inside the loop. For each vanished
        // folder, the message blobs are deleted first, then the message records, then the folder.
        foreach (var gone in local.Where(f => f.Kind == FolderKind.Mail && f.RemoteId != null && !remotes.Contains(f.RemoteId)).ToList())
        {
            var messages = await store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("FolderId", gone.Id)).ConfigureAwait(false);
            foreach (var m in messages) await store.DeleteBlobAsync(m.Id).ConfigureAwait(false);
            await store.DeleteManyAsync<MailItem>(Collections.Messages, StoreQuery.By("FolderId", gone.Id), gone.Id).ConfigureAwait(false);
            await store.DeleteAsync<FolderItem>(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
            local.Remove(gone);
        }
        // Folders that were just created are included, because each one was added to local with
        // its RemoteId set.
        return local.Where(f => f.Kind == FolderKind.Mail && f.RemoteId != null && !f.NoSync).ToList();
    }

    /// <summary>
    /// Fetches the newest rows of one folder, updates the read state of known messages, creates
    /// records for new ones, and deletes local copies missing from the server, limited to the
    /// fetched time window when the list was capped.
    /// </summary>
    private async Task SyncMessagesAsync(SyncContext ctx, MapiClient client, FolderItem folder, CancellationToken ct)
    {
        // Safe to dereference because SyncFoldersAsync returns only folders with a RemoteId.
        var remote = Id(folder.RemoteId!);
        var handle = await client.OpenFolderAsync(_logon, remote, ct).ConfigureAwait(false);
        var rows = new List<object?[]>();
        // The table starts at uint.MaxValue so the finally block has a value to release even if
        // opening the table throws.
        uint table = uint.MaxValue;
        bool complete = true;
        try
        {
            table = await client.OpenTableAsync(handle, false, false, ct).ConfigureAwait(false);
            await client.SetColumnsAsync(table, MessageColumns, ct).ConfigureAwait(false);
            // Sorted by delivery time, newest first. The cut-off checks below depend on this
            // order.
            await client.SortTableAsync(table, PidDeliveryTime, true, ct).ConfigureAwait(false);
            while (rows.Count < MaxMessages)
            {
                var batch = await client.QueryRowsAsync(table, MessageColumns, 50, ct).ConfigureAwait(false);
                if (batch.Count == 0) break;
                rows.AddRange(batch);
                // Liste absteigend nach Datum: reicht die aelteste Zeile unter die Cache-Untergrenze,
                // ist das Fenster abgedeckt
                if (ctx.OfflineLimited && batch[^1][5] is DateTime last && last < ctx.OfflineSinceUtc)
                {
                    complete = false;
                    break;
                }
            }
            // Example: 20 pages of 50 reach 1000 rows, so complete becomes false and only local
            // messages inside the fetched window can be deleted.
            if (rows.Count >= MaxMessages) complete = false;
        }
        finally
        {
            await client.ReleaseAsync(table, ct).ConfigureAwait(false);
            await client.ReleaseAsync(handle, ct).ConfigureAwait(false);
        }

        var store = ctx.Store;
        var local = await store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false);
        // When several local records share a RemoteId, only the first is used for matching and for
        // deletion.
        var existing = local.Where(m => m.RemoteId != null).GroupBy(m => m.RemoteId!).ToDictionary(g => g.Key, g => g.First());
        var firstSync = !folder.LastSyncUtc.HasValue;
        var seen = new HashSet<string>();
        var changed = new List<MailItem>();
        DateTime? oldest = null;
        foreach (var row in rows)
        {
            var remoteId = Hex((long)(row[0] ?? 0L));
            seen.Add(remoteId);
            // A missing delivery time falls back to the current time, which keeps the row inside
            // any offline window.
            var received = row[5] as DateTime? ?? DateTime.UtcNow;
            if (oldest == null || received < oldest) oldest = received;
            var flags = (int)(row[6] ?? 0);
            var read = (flags & 0x00000001) != 0;
            existing.TryGetValue(remoteId, out var item);
            // Items with unsent local edits are left alone so the server state does not overwrite
            // them before the queue runs.
            if (item != null && ctx.ItemsWithPendingChanges.Contains(item.Id)) continue;
            if (item != null)
            {
                // The read flag is the only thing updated on a known message; the other fields are
                // written only when the message is first created.
                if (item.IsRead != read)
                {
                    item.IsRead = read;
                    item.ModifiedUtc = DateTime.UtcNow;
                    changed.Add(item);
                }
                continue;
            }
            // New messages older than the cache limit are not stored, but their IDs are already in
            // seen, so they do not cause any local deletions.
            if (ctx.OfflineLimited && received < ctx.OfflineSinceUtc) continue;
            item = new MailItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = remoteId };
            item.Subject = row[1] as string ?? string.Empty;
            item.FromName = row[2] as string ?? string.Empty;
            // PR_SENDER_EMAIL_ADDRESS liegt bei internen Nachrichten in DN-Form: SMTP-Adresse bevorzugen
            var smtp = row[3] as string ?? string.Empty;
            // The SMTP-address column is used when it contains '@'; otherwise the sender-address
            // column is used. If neither contains '@' (for example a DN-style address),
            // FromAddress is left empty.
            var address = smtp.Contains('@') ? smtp : row[4] as string ?? string.Empty;
            item.FromAddress = address.Contains('@') ? address : string.Empty;
            item.ReceivedUtc = received;
            item.SentUtc = received;
            item.IsRead = read;
            item.HasAttachments = ((int)(row[6] ?? 0) & 0x00000010) != 0; // mfHasAttach
            // Example: 0 maps to Low and 2 to High. A missing value defaults to 1, so it maps to
            // Normal along with every other value.
            item.Importance = (int)(row[7] ?? 1) switch { 0 => Importance.Low, 2 => Importance.High, _ => Importance.Normal };
            item.MessageId = MessageMapper.NormalizeMessageId(row[8] as string);
            item.To = Names(row[9] as string);
            item.Cc = Names(row[10] as string);
            item.ModifiedUtc = DateTime.UtcNow;
            changed.Add(item);
            // Only messages the rule engine treats as newly arrived are marked RulesPending and
            // queued for SyncAsync to hand on after the inbox.
            if (RuleEngine.IsNewIncoming(folder, firstSync, item, ctx.SharedInboxRules))
            {
                item.RulesPending = true;
                ctx.NewInboxMessages.Add(item);
            }
        }
        await store.UpsertManyAsync(Collections.Messages, changed).ConfigureAwait(false);
        // Am Server verschwundene Nachrichten: bei lueckenloser Liste endgueltig, bei gekappter
        // nur im abgedeckten Fenster
        foreach (var (remoteId, item) in existing)
        {
            if (seen.Contains(remoteId) || ctx.ItemsWithPendingChanges.Contains(item.Id)) continue;
            // Example: the oldest fetched row is from March 3, so an unseen local message from
            // March 1 is kept, because it lies outside the window the server list covered.
            if (!complete && oldest != null && item.ReceivedUtc < oldest) continue;
            await store.DeleteBlobAsync(item.Id).ConfigureAwait(false);
            await store.DeleteAsync<MailItem>(Collections.Messages, item.Id, folder.Id).ConfigureAwait(false);
        }
        // The folder is stamped only after the changes are written, so the next run treats it as
        // already synced (firstSync false).
        folder.LastSyncUtc = DateTime.UtcNow;
        folder.CachedSinceUtc = ctx.OfflineSinceUtc;
        await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
    }

    /// <summary>
    /// Splits a display list on ';', dropping empty and blank parts. For example "Anna; Ben;;"
    /// gives two entries that carry only a Name and no address.
    /// </summary>
    private static List<AddressInfo> Names(string? text) =>
        (text ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(n => new AddressInfo { Name = n }).ToList();

    /// <summary>
    /// Applies one queued change. Operations without a RemoteId, or whose folders are missing
    /// locally or have no RemoteId, are skipped without error, so the caller treats them as done.
    /// </summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        var store = ctx.Store;
        try
        {
            switch (op.Kind)
            {
                case PendingOperationKind.SetRead:
                {
                    if (op.RemoteId.Length == 0) break;
                    var folder = await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId).ConfigureAwait(false);
                    if (folder?.RemoteId == null) break;
                    var client = await ClientAsync(ctx, ct).ConfigureAwait(false);
                    var message = await client.OpenMessageAsync(_logon, Id(folder.RemoteId), Id(op.RemoteId), true, ct).ConfigureAwait(false);
                    // op.Data "1" marks the message read; any other value marks it unread.
                    try { await client.SetReadFlagAsync(message, op.Data == "1", ct).ConfigureAwait(false); }
                    finally { await client.ReleaseAsync(message, ct).ConfigureAwait(false); }
                    break;
                }
                case PendingOperationKind.Delete:
                {
                    if (op.RemoteId.Length == 0) break;
                    var folder = await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId).ConfigureAwait(false);
                    if (folder?.RemoteId == null) break;
                    var client = await ClientAsync(ctx, ct).ConfigureAwait(false);
                    var f = await client.OpenFolderAsync(_logon, Id(folder.RemoteId), ct).ConfigureAwait(false);
                    try { await client.DeleteMessagesAsync(f, [Id(op.RemoteId)], ct).ConfigureAwait(false); }
                    finally { await client.ReleaseAsync(f, ct).ConfigureAwait(false); }
                    break;
                }
                case PendingOperationKind.Move:
                {
                    if (op.RemoteId.Length == 0) break;
                    var source = await store.GetAsync<FolderItem>(Collections.Folders, op.FolderId).ConfigureAwait(false);
                    var target = await store.GetAsync<FolderItem>(Collections.Folders, op.TargetFolderId).ConfigureAwait(false);
                    if (source?.RemoteId == null || target?.RemoteId == null) break;
                    var client = await ClientAsync(ctx, ct).ConfigureAwait(false);
                    var f = await client.OpenFolderAsync(_logon, Id(source.RemoteId), ct).ConfigureAwait(false);
                    var t = await client.OpenFolderAsync(_logon, Id(target.RemoteId), ct).ConfigureAwait(false);
                    // Handles are released in reverse order of opening, even if the move fails.
                    try { await client.MoveMessagesAsync(f, t, [Id(op.RemoteId)], ct).ConfigureAwait(false); }
                    finally
                    {
                        await client.ReleaseAsync(t, ct).ConfigureAwait(false);
                        await client.ReleaseAsync(f, ct).ConfigureAwait(false);
                    }
                    // Lokale Kopie verwerfen; der Zielordner liefert die Nachricht beim Abgleich neu
                    var item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
                    if (item == null) break;
                    await store.DeleteBlobAsync(item.Id).ConfigureAwait(false);
                    await store.DeleteAsync<MailItem>(Collections.Messages, item.Id, item.FolderId).ConfigureAwait(false);
                    break;
                }
                // Sending goes over SMTP from the stored EML blob rather than through MAPI. A
                // missing item or blob ends the operation silently.
                case PendingOperationKind.Send:
                {
                    var item = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
                    var eml = item == null ? null : await store.GetBlobAsync(item.Id).ConfigureAwait(false);
                    if (item == null || eml == null) break;
                    ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, item.Subject));
                    await SmtpSender.SendAsync(ctx, MessageMapper.Parse(eml), ct).ConfigureAwait(false);
                    // The outbox item is moved into the local Sent folder only after SendAsync
                    // returns, so a failed send leaves it in the outbox.
                    await ImapConnector.MoveOutboxItemToSentAsync(store, item, await store.GetSpecialFolderAsync(ctx.Account.Id, SpecialFolder.Sent).ConfigureAwait(false), null).ConfigureAwait(false);
                    break;
                }
            }
        }
        catch (MapiException)
        {
            // The session is dropped for every operation kind before the error is rethrown.
            await ResetAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Builds a MIME message from the server body on demand. It returns null when the message or
    /// its folder has no RemoteId.
    /// </summary>
    public async Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct)
    {
        if (item.RemoteId == null) return null;
        var folder = await ctx.Store.GetAsync<FolderItem>(Collections.Folders, item.FolderId).ConfigureAwait(false);
        if (folder?.RemoteId == null) return null;
        try
        {
            var client = await ClientAsync(ctx, ct).ConfigureAwait(false);
            var message = await client.OpenMessageAsync(_logon, Id(folder.RemoteId), Id(item.RemoteId), false, ct).ConfigureAwait(false);
            try
            {
                var html = await client.ReadPropertyAsync(message, PidHtml, ct).ConfigureAwait(false);
                // An HTML body that is present and non-empty wins. Otherwise the plain body is
                // decoded as UTF-16 (Encoding.Unicode), and a missing body gives an empty text
                // part.
                if (html != null && html.Length > 0)
                    return ActiveSync.ActiveSyncMapping.BuildMime(item, DecodeHtml(html), true);
                var body = await client.ReadPropertyAsync(message, PidBody, ct).ConfigureAwait(false);
                return ActiveSync.ActiveSyncMapping.BuildMime(item,
                    body == null ? string.Empty : System.Text.Encoding.Unicode.GetString(body), false);
            }
            finally { await client.ReleaseAsync(message, ct).ConfigureAwait(false); }
        }
        catch (MapiException) { await ResetAsync().ConfigureAwait(false); throw; }
    }

    /// <summary>
    /// Returns the HTML bytes as text. Invalid UTF-8 raises a DecoderFallbackException, which is an
    /// ArgumentException, and the Latin-1 fallback accepts any byte sequence.
    /// </summary>
    private static string DecodeHtml(byte[] data)
    {
        // PR_HTML liegt als Bytestrom vor: zuerst striktes UTF-8 (ungueltige Sequenzen werfen),
        // sonst Latin1.
        try { return new System.Text.UTF8Encoding(false, true).GetString(data); }
        catch (ArgumentException) { return System.Text.Encoding.Latin1.GetString(data); }
    }

    /// <summary>
    /// Returns a completed task with null and never contacts the server.
    /// </summary>
    public Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct) =>
        Task.FromResult<string?>(null);

    /// <summary>MAPI/HTTP hat keinen Pushkanal.</summary>
    public Task WaitForPushAsync(SyncContext ctx, CancellationToken ct) => Task.Delay(-1, ct);

    /// <summary>
    /// Disposal only ends the cached MAPI session; no other state is held.
    /// </summary>
    public async ValueTask DisposeAsync() => await ResetAsync().ConfigureAwait(false);
}
