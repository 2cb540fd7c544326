/*
 * Runs sync passes for one account against Microsoft Graph. SyncAsync first checks the mailbox
 * identity and lists folders. It then looks for other mailboxes, lists their folders and syncs
 * calendars, contacts and tasks. Next it syncs and reconciles mail folders, then shared-mailbox
 * and group messages. It ends by repairing headers, downloading bodies, and reading auto-reply
 * settings and aliases. One GraphHttp instance is created lazily and cached in _http; it picks an
 * access token from each request path. Small static helpers read Graph JSON leniently, using
 * empty, false or null defaults, and build request bodies. Root turns a mailbox string into a URL
 * base.
 */
using System.Buffers;
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Klient des Microsoft Graph API.
/// </summary>
public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable {
    public const string SharedRootPrefix = "mbx:";
    /// <summary>
    /// Root strips this prefix before building a group path, so "grp:abc" becomes "/groups/abc".
    /// </summary>
    public const string GroupPrefix = "grp:";

    private const int GroupRepairFormat = 1;
    private const string MessageSelect =
        "id,subject,from,sender,toRecipients,ccRecipients,bccRecipients," +
        "receivedDateTime,sentDateTime,isRead,flag,importance,hasAttachments," +
        "bodyPreview,internetMessageId,conversationId,categories,isDraft,parentFolderId";
    private const string LastVerbProperty = "Integer 0x1081";
    private const string LastVerbTimeProperty = "SystemTime 0x1082";
    private const string IconIndexProperty = "Integer 0x1080";
    private const int MessageSyncFormat = 2;
    /// <summary>
    /// Already URL-encoded, with %20 for spaces, and begins with "&amp;", so it can only be
    /// appended to a URL whose query string has already started. It asks for the extended
    /// properties whose ids match LastVerbProperty and LastVerbTimeProperty.
    /// </summary>
    private const string MessageExpand =
        "&$expand=singleValueExtendedProperties($filter=id%20eq%20'Integer%200x1081'%20or%20id%20eq%20'SystemTime%200x1082')";
    /// <summary>
    /// Created on the first Http call and then reused. Its token callback captures the SyncContext
    /// from that first call.
    /// </summary>
    private GraphHttp? _http;
    /// <summary>
    /// Set only after SyncAsync finishes a whole reconciliation loop. Later passes that are not
    /// full then skip ReconcileFolderAsync.
    /// </summary>
    private bool _reconciled;

    private const int NewestCheckCount = 10;

    private const int ReconcileMax = 2000;

    private const string EventSelect =
        "id,iCalUId,changeKey,subject,location,body,start,end,isAllDay,showAs,importance," +
        "sensitivity,categories,isReminderOn,reminderMinutesBeforeStart,organizer,attendees," +
        "type,seriesMasterId,isCancelled,isOnlineMeeting,onlineMeetingProvider,onlineMeeting," +
        "responseStatus,isOrganizer,recurrence";
    private const int SearchPageSize = 25;
    private const string ContactSelect =
        "id,changeKey,title,givenName,middleName,surname,generation,displayName,nickName," +
        "companyName,department,jobTitle,emailAddresses,businessPhones,mobilePhone," +
        "homePhones,businessAddress,homeAddress,businessHomePage,birthday,personalNotes,categories";
    private const string MessageFlagsProperty = "Integer 0x0E07";
    private const string DeliveryTimeProperty = "SystemTime 0x0E06";
    private const string SubmitTimeProperty = "SystemTime 0x0039";
    private const string InReplyToProperty = "String 0x1042";
    private const string ReferencesProperty = "String 0x1039";

    private const int CreateRequestBudget = 2_500_000;

    /// <summary>
    /// 3,145,728 bytes is 3 × 1,048,576, that is 3 MiB.
    /// </summary>
    private const int SmallAttachmentSize = 3_145_728;
    /// <summary>
    /// 3,276,800 bytes is 10 × 327,680, that is ten blocks of 320 KiB.
    /// </summary>
    private const int UploadChunkSize = 3_276_800;

    /// <summary>
    /// Picks the first Sent mail folder of the given mailbox, with the mailbox matched
    /// case-insensitively. The folder must be syncable, have a remote id and have a non-empty sync
    /// state, so it has already been synced once. If there is no such folder, nothing happens.
    /// </summary>
    private static async Task SyncSentItemsAsync(GraphHttp http, SyncContext ctx,
        string mailbox, CancellationToken ct) {
        var folders = await ctx.Store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        var sent = folders.FirstOrDefault(f =>
            f.Kind == FolderKind.Mail && f.Special == SpecialFolder.Sent && !f.NoSync &&
            f.RemoteId != null && f.SyncState.Length > 0 &&
            string.Equals(f.Mailbox, mailbox, StringComparison.OrdinalIgnoreCase));
        if (sent == null) return;
        try {
            await SyncMessagesAsync(http, sent, ctx, ct, null).ConfigureAwait(false);
            await FetchNewestMissingAsync(http, sent, ctx, ct).ConfigureAwait(false);
        } catch (Exception ex) when (ex is GraphException or HttpRequestException) {
            Log.Error($"Gesendete Elemente abgleichen ({ctx.Account.DisplayName})", ex);
        }
    }

    /// <summary>
    /// The first test that matches wins. Group paths get the group token, paths to another user's
    /// contacts get the shared-contact token, and all other paths get the account's normal token.
    /// </summary>
    private GraphHttp Http(SyncContext ctx) => _http ??= new GraphHttp((path, ct) =>
        IsGroupPath(path) ? GroupTokenAsync(ctx, ct)
        : IsSharedContactPath(path) ? SharedContactTokenAsync(ctx, ct)
        : GraphAuth.GetTokenAsync(ctx.Account, ctx.Session.Settings, ct));

    /// <summary>
    /// Pfad zu Kontakten eines fremden Postfachs: diese liegen im Bereich
    /// <c>Contacts.ReadWrite.Shared</c>.
    /// </summary>
    private static bool IsSharedContactPath(string path) =>
        path.StartsWith("/users/", StringComparison.OrdinalIgnoreCase)
        && path.IndexOf('/', "/users/".Length) is var seg and >= 0
        && path.IndexOf("/contact", seg, StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// If no shared-contact token can be obtained, this throws a GraphException with status
    /// Forbidden. The per-mailbox catch in SyncPimAsync treats that status as "skip this mailbox".
    /// </summary>
    private static async Task<string> SharedContactTokenAsync(SyncContext ctx, CancellationToken ct) =>
        await GraphAuth.TryGetSharedContactTokenAsync(ctx.Account, ctx.Session.Settings, ct).ConfigureAwait(false)
        ?? throw new GraphException(HttpStatusCode.Forbidden, L.T(
            "Für Kontakte freigegebener Postfächer fehlt die Zustimmung des Administrators (Contacts.ReadWrite.Shared)."));

    /// <summary>
    /// Gives an empty string when the property is missing, null or not a string. A number, for
    /// example, yields "".
    /// </summary>
    private static string Str(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? (v.GetString() ?? string.Empty) : string.Empty;

    /// <summary>
    /// Only a literal JSON true gives true. A missing property, false, null or the string "true"
    /// all give false.
    /// </summary>
    private static bool Bool(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

    /// <summary>
    /// Parses with the invariant culture. A value with no offset is taken as UTC, and one with an
    /// offset is converted to UTC. A missing or unparsable value gives null.
    /// </summary>
    private static DateTime? Date(JsonElement e, string name) =>
        DateTime.TryParse(Str(e, name), CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    /// <summary>
    /// Reads the dateTime field of a Graph dateTimeTimeZone object. Its timeZone field is ignored,
    /// so the value is always read as UTC.
    /// </summary>
    private static DateTime? ZoneDate(JsonElement e, string name) =>
        e.TryGetProperty(name, out var obj) && obj.ValueKind == JsonValueKind.Object &&
        DateTime.TryParse(Str(obj, "dateTime"), CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    /// <summary>
    /// Returns a default AddressInfo when the element is not an object or has no emailAddress
    /// object.
    /// </summary>
    private static AddressInfo Address(JsonElement recipient) {
        if (recipient.ValueKind != JsonValueKind.Object ||
            !recipient.TryGetProperty("emailAddress", out var a)) return new AddressInfo();
        return new AddressInfo(Str(a, "name"), Str(a, "address"));
    }

    /// <summary>
    /// A missing or non-array property gives an empty list. Entries whose address is empty are
    /// dropped, including ones where Address found no emailAddress.
    /// </summary>
    private static List<AddressInfo> Addresses(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray().Select(Address).Where(a => a.Address.Length > 0).ToList() : [];

    /// <summary>
    /// Null elements and empty strings are dropped. A missing or non-array property gives an empty
    /// list.
    /// </summary>
    private static List<string> Strings(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray().Select(x => x.GetString() ?? string.Empty).Where(x => x.Length > 0).ToList() : [];

    /// <summary>
    /// Written without an offset, with timeZone set to "UTC". For all-day events the time is cut to
    /// midnight, so 14:30 becomes 00:00:00 of the same day.
    /// </summary>
    private static JsonObject Zone(DateTime utc, bool allDay) => new() {
        ["dateTime"] = (allDay ? utc.Date : utc).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture),
        ["timeZone"] = "UTC"
    };

    private static JsonObject Recipient(AddressInfo a) => new() {
        ["emailAddress"] = new JsonObject { ["name"] = a.Name, ["address"] = a.Address }
    };

    /// <summary>
    /// The cast to JsonNode? lets the collection expression fill the JsonArray constructor's node
    /// array.
    /// </summary>
    private static JsonArray Recipients(IEnumerable<AddressInfo> list) =>
        new([.. list.Select(a => (JsonNode?)Recipient(a))]);

    private static JsonArray StringArray(IEnumerable<string> list) =>
        new([.. list.Select(s => (JsonNode?)JsonValue.Create(s))]);

    /// <summary>
    /// Percent-encodes a Graph id so it stays one path segment. For example, "a/b+c=" becomes
    /// "a%2Fb%2Bc%3D".
    /// </summary>
    private static string Escape(string id) => Uri.EscapeDataString(id);

    public async Task SyncAsync(SyncContext ctx, CancellationToken ct) {
        var http = Http(ctx);
        // Runs before any folder work, so every later step works on the mailbox it has confirmed.
        await CheckMailboxIdentityAsync(http, ctx, ct).ConfigureAwait(false);
        ctx.Report(ctx.Account.DisplayName + ": Ordnerliste");
        // Filled by SyncMailFoldersAsync and later looked up by the local folder Id.
        var serverCounts = new Dictionary<string, (int Total, int Unread)>();
        var folders = await SyncMailFoldersAsync(http, ctx, "", null, serverCounts, ct).ConfigureAwait(false);
        // Decided once at the start. _nextFullMessageSyncUtc only moves forward after shared
        // messages sync, so an exception before then makes the next pass full again.
        var full = DateTime.UtcNow >= _nextFullMessageSyncUtc;
        try {
            await DiscoverMailboxesAsync(ctx, ct).ConfigureAwait(false);
        } catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException) {
            Log.Info($"Microsoft 365 {ctx.Account.EmailAddress}: Postfachsuche fehlgeschlagen: {ex.Message}");
        }
        var sharedCounts = new Dictionary<string, (int Total, int Unread)>();
        Dictionary<string, List<FolderItem>>? sharedFolders = null;
        try {
            // If this fails, sharedFolders stays null and the call is retried after reconciliation
            // with no catch, so a second failure aborts the pass.
            sharedFolders = await SyncSharedFolderListsAsync(http, ctx, sharedCounts, ct).ConfigureAwait(false);
        } catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException) {
            Log.Info($"Microsoft 365 {ctx.Account.EmailAddress}: Ordner der Postfächer anderer Benutzer: {ex.Message}");
        }
        Exception? pimError = null;
        try {
            if (!ctx.SkipPim) await SyncPimAsync(http, ctx, ct).ConfigureAwait(false);
        } catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException) {
            pimError = ex;
        }
        // Only folders that NeedsMessageSync reports as due are synced, ordered first by
        // special-folder rank and then by name.
        foreach (var folder in folders.Where(f => !f.NoSync && NeedsMessageSync(f, serverCounts, full))
                     .OrderBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.Name)) {
            ct.ThrowIfCancellationRequested();
            // Checkpoint before each folder, so a pass can pause or stop between folders.
            await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
            await SyncMessagesAsync(http, folder, ctx, ct, serverCounts).ConfigureAwait(false);
            // Runs only for an inbox that already has a sync state.
            if (folder.Special == SpecialFolder.Inbox && folder.SyncState.Length > 0)
                await FetchNewestMissingAsync(http, folder, ctx, ct).ConfigureAwait(false);
            // For new inbox messages, bodies are fetched before HandleNewMessagesAsync runs.
            if (folder.Special == SpecialFolder.Inbox && ctx.NewInboxMessages.Count > 0) {
                await PrefetchBodiesAsync(http, folder, ctx.NewInboxMessages, ctx, ct).ConfigureAwait(false);
                await ctx.HandleNewMessagesAsync().ConfigureAwait(false);
            }
        }
        if (full || !_reconciled) {
            // Reconciliation covers every syncable folder, not only those synced above. It passes
            // the server count when one is known and null otherwise.
            foreach (var folder in folders.Where(f => !f.NoSync)) {
                await ctx.CheckpointAsync(ct).ConfigureAwait(false);
                await ReconcileFolderAsync(http, folder, ctx,
                    serverCounts.TryGetValue(folder.Id, out var count) ? count : null, ct).ConfigureAwait(false);
            }
            _reconciled = true;
        }
        sharedFolders ??= await SyncSharedFolderListsAsync(http, ctx, sharedCounts, ct).ConfigureAwait(false);
        await SyncSharedMessagesAsync(http, ctx, sharedFolders, sharedCounts, full, ct).ConfigureAwait(false);
        // Moved forward only after shared-mailbox messages were synced without an exception.
        if (full) _nextFullMessageSyncUtc = DateTime.UtcNow + FullMessageSyncInterval;
        await SyncGroupsAsync(http, ctx, ct).ConfigureAwait(false);
        await RepairIncompleteMessagesAsync(ctx).ConfigureAwait(false);
        await DownloadBodiesAsync(http, ctx, ct).ConfigureAwait(false);
        await SyncAutoReplyAsync(http, ctx, ct).ConfigureAwait(false);
        await DiscoverAliasesAsync(http, ctx, ct).ConfigureAwait(false);
        // ExceptionDispatchInfo rethrows the deferred PIM exception and keeps its original stack
        // trace.
        if (pimError != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(pimError);
    }

    // --------------------------------------------------------------------- PIM

    /// <summary>Kalender, Kontakte und Aufgaben.</summary>
    public bool SyncsPim => true;

    /// <inheritdoc />
    public async Task SyncPimAsync(SyncContext ctx, CancellationToken ct) {
        // Unlike SyncAsync, this entry point runs only the identity check and PIM. No mail folders
        // are touched.
        var http = Http(ctx);
        await CheckMailboxIdentityAsync(http, ctx, ct).ConfigureAwait(false);
        await SyncPimAsync(http, ctx, ct).ConfigureAwait(false);
    }

    private async Task SyncPimAsync(GraphHttp http, SyncContext ctx, CancellationToken ct) {
        ctx.Report(L.T("{0}: Kalender", ctx.Account.DisplayName));
        // An empty mailbox string means the account's own mailbox, as Root maps it to /me.
        await SyncCalendarsAsync(http, ctx, "", ct).ConfigureAwait(false);
        // Geteilte Postfächer; ohne Berechtigung überspringen wir sie, wie
        // auch Postfächer, zu denen kein Kalender gehört.
        foreach (var mailbox in SyncedMailboxes(ctx)) {
            try {
                await SyncCalendarsAsync(http, ctx, mailbox, ct).ConfigureAwait(false);
            } catch (GraphException ex) when (ex.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound) {
            }
        }
        await ctx.CheckpointAsync(ct).ConfigureAwait(false);
        ctx.Report(L.T("{0}: Kontakte", ctx.Account.DisplayName));
        await SyncContactsAsync(http, ctx, "", ct).ConfigureAwait(false);
        // Kontakte fremder Postfächer liegen im Berechtigungsbereich
        // Contacts.ReadWrite.Shared; ohne dessen Token werden sie übersprungen.
        var shared = SyncedMailboxes(ctx);
        // The token is checked once before the loop. If it is missing, every shared mailbox's
        // contacts are skipped rather than each request failing.
        if (shared.Count > 0 && await GraphAuth
                .TryGetSharedContactTokenAsync(ctx.Account, ctx.Session.Settings, ct)
                .ConfigureAwait(false) != null) {
            foreach (var mailbox in shared) {
                try {
                    await SyncContactsAsync(http, ctx, mailbox, ct).ConfigureAwait(false);
                } catch (GraphException ex) when (ex.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound) {
                }
            }
        }
        await ctx.CheckpointAsync(ct).ConfigureAwait(false);
        ctx.Report(L.T("{0}: Aufgaben", ctx.Account.DisplayName));
        // Tasks are synced only for the account, not for shared mailboxes.
        await SyncTasksAsync(http, ctx, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Compares case-sensitively with Graph well-known folder names. Any other value, including a
    /// case variant such as "Inbox", yields None.
    /// </summary>
    private static SpecialFolder SpecialOf(string wellKnown) => wellKnown switch {
        "inbox" => SpecialFolder.Inbox,
        "sentitems" => SpecialFolder.Sent,
        "drafts" => SpecialFolder.Drafts,
        "deleteditems" => SpecialFolder.Trash,
        "junkemail" => SpecialFolder.Junk,
        "archive" => SpecialFolder.Archive,
        "outbox" => SpecialFolder.Outbox,
        _ => SpecialFolder.None
    };

    private const int BodiesPerRound = 100;

    private static async Task PrefetchBodiesAsync(
        GraphHttp http, FolderItem folder, IEnumerable<MailItem> items, SyncContext ctx, CancellationToken ct) {
        // At most 20 messages are handled, each with a remote id and no stored body. The list is
        // materialized before any request is made.
        foreach (var item in items.Where(i => i.RemoteId != null && !i.BodyAvailable).Take(20).ToList()) {
            ct.ThrowIfCancellationRequested();
            try {
                // The /$value request returns the whole raw message as bytes, which SaveBodyAsync
                // then stores.
                var bytes = await http.GetBytesAsync(
                    Root(folder.Mailbox) + "/messages/" + Escape(item.RemoteId!) + "/$value", ct).ConfigureAwait(false);
                await MessageMapper.SaveBodyAsync(ctx.Store, item, bytes).ConfigureAwait(false);
            } catch (GraphException ex) when (ex.Status == HttpStatusCode.NotFound) {
                // In der Zwischenzeit gelöscht.
            } catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException) {
                Log.Error($"Nachricht vorladen ({ctx.Account.DisplayName})", ex);
            }
        }
    }

    /// <summary>
    /// Nachrichten ohne Absender und Betreff, deren Inhalt schon vorliegt:
    /// die Kopfdaten werden aus dem gespeicherten Inhalt neu gesetzt.
    /// </summary>
    private static async Task RepairIncompleteMessagesAsync(SyncContext ctx) {
        // Fetches at most 200 messages with an empty sender and a stored body. The empty-subject
        // filter runs afterwards in memory, so fewer than 200 messages may be repaired in one
        // pass.
        var repair = await ctx.Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By("AccountId", ctx.Account.Id).Where("FromAddress", "")
                .Where("BodyAvailable", true).Limit(200, 0)).ConfigureAwait(false);
        foreach (var item in repair.Where(i => i.Subject.Length == 0)) {
            var bytes = await ctx.Store.GetBlobAsync(item.Id).ConfigureAwait(false);
            // A message whose stored blob is missing is left as it is.
            if (bytes == null) continue;
            try {
                // A FormatException during parsing leaves the message unchanged and unsaved.
                MessageMapper.Apply(item, MessageMapper.Parse(bytes), true);
                await ctx.Store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
            } catch (FormatException) {
            }
        }
    }

    /// <summary>
    /// Wurzel eines Postfachs: das eigene ist <c>/me</c>, eine Gruppe liegt
    /// unter <c>/groups</c>, ein fremdes Postfach unter <c>/users</c>.
    /// </summary>
    private static string Root(string mailbox) =>
        mailbox.Length == 0 ? "/me"
        : IsGroupMailbox(mailbox) ? "/groups/" + Escape(mailbox.Substring(GroupPrefix.Length))
        : "/users/" + Escape(mailbox);

    // --------------------------------------------- freigegebene Ordner

    private static List<string> SharedList(MailAccount account) => account.AllSharedMailboxes;

    /// <summary>
    /// Zu synchronisierende freigegebene Postfächer: je Kategorie (freigegebenes
    /// Postfach oder Stellvertretung) gilt der eigene Haken.
    /// </summary>
    private static List<string> SyncedMailboxes(SyncContext ctx) =>
        FilterMailboxes(ctx.Account, ctx.Session.Settings);

    /// <summary>
    /// Keeps an entry from AllSharedMailboxes if its category's setting is on. Shared-type entries
    /// follow SyncSharedMailboxes, and all others follow SyncDelegatedMailboxes.
    /// </summary>
    public static List<string> FilterMailboxes(MailAccount account, AppSettings settings) {
        // Names in the lookup set are trimmed and lower-cased, but list entries are looked up
        // exactly as stored. An entry only counts as shared type if it is already trimmed and
        // lower-case.
        var sharedType = account.SharedTypeMailboxes.Select(m => m.Trim().ToLowerInvariant()).ToHashSet();
        return SharedList(account).Where(m => sharedType.Contains(m) ? settings.SyncSharedMailboxes : settings.SyncDelegatedMailboxes).ToList();
    }
}
