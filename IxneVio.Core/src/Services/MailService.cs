using System.Text.Json;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using MimeKit;
using MimeKit.Utils;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Reads, organizes, sends and imports messages and manages folders.
/// Changes go to the store and the pending queue; the connectors carry
/// them to the server later.
/// </summary>
public sealed class MailService
{
    private readonly ProfileSession _session;

    /// <summary>Settings key for the time sent mails count from.</summary>
    private const string SentHistoryResetKey = "senthistoryreset";

    /// <summary>Settings key for the messages kept out of the "all inboxes" views.</summary>
    private const string HiddenFromAllInboxesKey = "allinboxes-hidden";

    /// <summary>How many moves the undo history keeps per session.</summary>
    private const int MaxUndo = 20;
    private readonly object _undoLock = new();
    private readonly List<MailUndo> _undo = new();

    public MailService(ProfileSession session) => _session = session;

    private IMailStore Store => _session.Store;

    /// <summary>
    /// Whether a mailbox has a remote folder tree to manage its local
    /// folders against — IMAP, Graph, EAS, EWS, MAPI/HTTP or JMAP. POP3 and
    /// the local mailbox have no folder tree, so there the purely local
    /// structural operations stand unchanged.
    /// </summary>
    public static bool HasRemoteFolders(MailAccount? account) => account?.Kind is
        AccountKind.Imap or AccountKind.Microsoft365 or AccountKind.ExchangeActiveSync or
        AccountKind.ExchangeMapiHttp or AccountKind.ExchangeEws or AccountKind.Jmap;

    public Task<MailAccount?> GetAccountAsync(string id)
        => Store.GetAsync<MailAccount>(Collections.Accounts, id);

    public Task<List<MailItem>> GetMessagesAsync(string folderId, string? search = null, int take = 0)
        => Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By("FolderId", folderId)
                      .Search(search)
                      .OrderByDesc("ReceivedUtc")
                      .Limit(take));

    /// <summary>
    /// Finds stored mail in one folder, a set of folders or everywhere,
    /// searching the chosen fields and, if asked, the attachments.
    /// </summary>
    public Task<List<MailItem>> SearchAsync(string? search,
        IReadOnlyCollection<string>? folderIds = null, int take = 1000,
        bool includeAttachments = false, MailSearchField fields = MailSearchField.All)
    {
        var query = folderIds is null ? StoreQuery.All() : StoreQuery.All().WhereIn("FolderId", folderIds);
        return Store.QueryAsync<MailItem>(Collections.Messages, query.Search(search, includeAttachments)
                                                          .SearchIn(MailSearchFields.Parts(fields))
                                                          .OrderByDesc("ReceivedUtc")
                                                          .Limit(take));
    }

    /// <summary>
    /// Six-digit codes at the end of subjects that name the app, in mail to
    /// <paramref name="address"/> received since <paramref name="sinceUtc"/>.
    /// Newest first, every code at most once.
    /// </summary>
    public async Task<List<string>> FindVerificationCodesAsync(string appName, string address,
        DateTime sinceUtc)
    {
        // Only the newest 200 mails since sinceUtc are scanned, so codes in older mails within the
        // window can be missed.
        var mails = await Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.All().Where("ReceivedUtc", QueryOp.Ge, sinceUtc)
                      .OrderByDesc("ReceivedUtc").Limit(200))
            .ConfigureAwait(false);
        var codes = new List<string>();
        foreach (var m in mails)
        {
            if (!m.Subject.Contains(appName, StringComparison.OrdinalIgnoreCase))
                continue;
            if (!m.To.Any(a => string.Equals(a.Address, address,
                                              StringComparison.OrdinalIgnoreCase)))
                continue;
            // The pattern needs a colon, ASCII or full-width, then exactly six digits at the very
            // end of the subject. "Login: 123456" matches, "123456 is your code" does not.
            var match = VerificationCodePattern.Match(m.Subject);
            // The mails come newest first, so a repeated code keeps the position of its newest
            // mail.
            if (match.Success && !codes.Contains(match.Groups[1].Value))
                codes.Add(match.Groups[1].Value);
        }
        return codes;
    }

    /// <summary>Whether mail to <paramref name="address"/> has been sent
    /// from any account since the last reset.</summary>
    public async Task<bool> HasSentToAsync(string address)
    {
        address = address.Trim();
        // Input without '@' is treated as no address at all and never matches.
        if (!address.Contains('@')) return false;
        // Mails sent before the last reset stop counting.
        var reset = (await Store.GetSettingAsync<SentHistoryReset>(SentHistoryResetKey)
            .ConfigureAwait(false)).ResetUtc;
        // The Sent and Outbox folders of every account — mails still
        // waiting in the Outbox count as sent as well.
        var sentFolders = new List<string>();
        foreach (var kind in new[] { SpecialFolder.Sent, SpecialFolder.Outbox })
        {
            var folders = await Store.QueryAsync<FolderItem>(Collections.Folders,
                    StoreQuery.By("Special", kind))
                .ConfigureAwait(false);
            sentFolders.AddRange(folders.Select(f => f.Id));
        }
        // If no account has a Sent or Outbox folder, nothing can have been sent.
        if (sentFolders.Count == 0) return false;
        var mails = await Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.All().WhereIn("FolderId", sentFolders)
                          .Search(address).OrderByDesc("ReceivedUtc").Limit(200))
            .ConfigureAwait(false);
        // The reset time defaults to DateTime.MinValue when it was never set, so then every stored
        // sent mail counts. Only the newest 200 search hits are checked.
        return mails.Any(m => m.ReceivedUtc > reset && m.To.Concat(m.Cc)
            .Any(a => a.Address.Trim().Equals(address, StringComparison.OrdinalIgnoreCase)));
    }

    public async Task<List<MailItem>> GetCorrespondenceAsync(string address,
        string? topic = null, string? conversationKey = null, int take = 2000)
    {
        address = address.Trim();
        if (!address.Contains('@')) return new List<MailItem>();
        var trash = (await Store.QueryAsync<FolderItem>(Collections.Folders,
                StoreQuery.By("Special", SpecialFolder.Trash)).ConfigureAwait(false))
            .Select(f => f.Id).ToHashSet();

        bool AddressMatch(string a) => a.Trim().Equals(address, StringComparison.OrdinalIgnoreCase);
        bool Involves(MailItem m) => AddressMatch(m.FromAddress)
                                  || m.To.Concat(m.Cc).Concat(m.Bcc).Any(a => AddressMatch(a.Address));
        // This is always false when no conversation key is given, so then only the subject topic
        // can match.
        bool SameTopic(MailItem m) => !string.IsNullOrEmpty(conversationKey) && m.ConversationKey == conversationKey;

        // The text search fetches at least 5000 rows because the address, trash and topic filters
        // run afterwards in memory. With take = 2000 it still reads 5000, so enough rows survive
        // the filters to fill the result.
        var found = await Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.All().Search(address).OrderByDesc("ReceivedUtc")
                          .Limit(Math.Max(take, 5000))).ConfigureAwait(false);
        // Mails in the same conversation may not contain the address text that the search looks
        // for, so they are added here. Duplicates with the first query are removed by the GroupBy
        // on Id below.
        if (!string.IsNullOrEmpty(conversationKey))
        {
            var same = await Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.By("ConversationKey", conversationKey).Limit(take)).ConfigureAwait(false);
            found.AddRange(same);
        }
        // Mails in any account's Trash are dropped, and each id is kept once. A null topic accepts
        // every mail that involves the address.
        return found
            .Where(m => !trash.Contains(m.FolderId) && Involves(m)
                     && (topic is null || SameTopic(m) || MessageRenderer.TopicOf(m.Subject) == topic))
            .GroupBy(m => m.Id).Select(g => g.First())
            .OrderByDescending(m => m.ReceivedUtc)
            .Take(take)
            .ToList();
    }

    /// <summary>Starts counting sent mails from now on.</summary>
    public Task ResetSentHistoryAsync() => Store.SetSettingAsync(SentHistoryResetKey,
        new SentHistoryReset { ResetUtc = DateTime.UtcNow });

    /// <summary>Folder id → number of unread messages.</summary>
    public async Task<Dictionary<string, long>> GetUnreadCountsAsync()
    {
        var counts = await Store.CountByAsync<MailItem>(Collections.Messages, "FolderId",
            StoreQuery.By("IsRead", false)).ConfigureAwait(false);
        // Unread messages kept out of the "all inboxes" views are counted
        // once more under a key of their own per folder.
        var hidden = await GetHiddenFromAllInboxesAsync().ConfigureAwait(false);
        // A hidden unread message is counted twice: under its folder id and under "hidden:" plus
        // that folder id. For folder "f1" the second key is "hidden:f1".
        foreach (var message in await GetMessagesByIdAsync(hidden).ConfigureAwait(false))
        {
            if (!message.IsRead)
                counts[HiddenUnreadKey(message.FolderId)] = counts.GetValueOrDefault(HiddenUnreadKey(message.FolderId)) + 1;
        }
        return counts;
    }

    /// <summary>The given messages by id, queried in chunks of 500.</summary>
    private async Task<List<MailItem>> GetMessagesByIdAsync(IEnumerable<string> ids)
    {
        var result = new List<MailItem>();
        // 1200 ids become three queries of 500, 500 and 200 ids. An empty id list makes no query.
        foreach (var chunk in ids.Chunk(500))
            result.AddRange(await Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.All().WhereIn("Id", chunk)).ConfigureAwait(false));
        return result;
    }

    /// <summary>Unread-count key for the messages of <c>folderId</c> that
    /// are kept out of the "all inboxes" views.</summary>
    public static string HiddenUnreadKey(string folderId) => "hidden:" + folderId;

    /// <summary>Ids of messages the user keeps out of the "all inboxes"
    /// views.</summary>
    public async Task<HashSet<string>> GetHiddenFromAllInboxesAsync()
    {
        var setting = await Store.GetSettingAsync<HiddenFromAllInboxes>(HiddenFromAllInboxesKey)
            .ConfigureAwait(false);
        return setting.Ids.ToHashSet();
    }

    /// <summary>Persists whether messages are kept out of the "all
    /// inboxes" views.</summary>
    public async Task SetHiddenFromAllInboxesAsync(IEnumerable<string> messageIds, bool hidden)
    {
        var ids = await GetHiddenFromAllInboxesAsync().ConfigureAwait(false);
        foreach (var id in messageIds)
        {
            if (hidden) ids.Add(id);
            else ids.Remove(id);
        }
        // Keep the setting bounded by what still exists — ids of deleted
        // messages would otherwise pile up forever.
        var existing = await GetMessagesByIdAsync(ids).ConfigureAwait(false);
        var kept = existing.Select(m => m.Id).ToList();
        await Store.SetSettingAsync(HiddenFromAllInboxesKey, new HiddenFromAllInboxes { Ids = kept })
            .ConfigureAwait(false);
    }

    /// <summary>Folder id → number of messages.</summary>
    public Task<Dictionary<string, long>> GetTotalCountsAsync()
        => Store.CountByAsync<MailItem>(Collections.Messages, "FolderId", StoreQuery.All());

    /// <summary>
    /// Returns the raw MIME of a message, fetching the body from the server
    /// first if it hasn't been downloaded yet.
    /// </summary>
    public async Task<byte[]?> GetMimeAsync(MailItem item, CancellationToken ct = default)
    {
        var cached = await Store.GetBlobAsync(item.Id).ConfigureAwait(false);
        if (cached is not null) return cached;

        var account = await GetAccountAsync(item.AccountId).ConfigureAwait(false);
        // Accounts without a remote folder tree, and messages never stored on the server, have no
        // body to fetch. They return null at once instead of waiting.
        if (!HasRemoteFolders(account) || item.RemoteId is null) return null;

        var queued = await Store.QueryAsync<PendingOperation>(Collections.Pending,
            StoreQuery.By("ItemId", item.Id).Where("Kind", PendingOperationKind.FetchBody))
            .ConfigureAwait(false);
        // A fetch already queued for this message is not queued twice; the worker is only woken.
        if (queued.Count == 0)
        {
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = item.AccountId, Kind = PendingOperationKind.FetchBody,
                ItemId = item.Id, RemoteId = item.RemoteId, FolderId = item.FolderId,
                Priority = 10
            }).ConfigureAwait(false);
        }
        else _session.SignalWork();

        // The blob is polled every 250 ms for up to 90 seconds, about 360 polls. Cancelling ct
        // makes Task.Delay throw instead of returning null.
        var until = DateTime.UtcNow.AddSeconds(90);
        while (DateTime.UtcNow < until)
        {
            await Task.Delay(250, ct).ConfigureAwait(false);
            cached = await Store.GetBlobAsync(item.Id).ConfigureAwait(false);
            if (cached is not null) return cached;
        }
        throw new TimeoutException(L.T("Die Nachricht konnte nicht vom Server geladen werden. Besteht eine Verbindung?"));
    }

    public async Task<MimeMessage?> LoadMessageAsync(MailItem item, CancellationToken ct = default)
    {
        var bytes = await GetMimeAsync(item, ct).ConfigureAwait(false);
        return bytes is null ? null : MessageMapper.Parse(bytes);
    }

    /// <summary>
    /// Whether older messages can be fetched from the server for this
    /// folder — only for the account's own mail folders that exist on the
    /// server, and only while the limited offline window is on.
    /// </summary>
    public static bool CanLoadOlder(MailAccount? account, FolderItem? folder) =>
        account is not null && OfflineWindow.IsLimited(account) && folder is not null &&
        folder.Kind == FolderKind.Mail && folder.RemoteId is not null &&
        folder.AccountId == account.Id;

    public async Task<List<MailAccount>> GetServerSearchAccountsAsync()
    {
        var accounts = await Store.GetAccountsAsync().ConfigureAwait(false);
        return accounts.Where(a => a.Enabled && OfflineWindow.IsLimited(a)).ToList();
    }

    /// <summary>
    /// Downloads up to <paramref name="count"/> messages older than what
    /// is already stored in the folder.
    /// </summary>
    public Task<ServerRequestResult> FetchOlderAsync(FolderItem folder, int count = 100,
        CancellationToken ct = default) =>
        _session.RunServerRequestAsync(new PendingOperation
        {
            AccountId = folder.AccountId, Kind = PendingOperationKind.FetchOlder,
            FolderId = folder.Id, Data = count.ToString(), Priority = 10
        }, ct);

    /// <summary>
    /// Searches the server — every enabled limited-history account, or
    /// just <paramref name="folderIds"/> — across the full remote history,
    /// not just what is stored. A <c>null</c> <paramref name="folderIds"/>
    /// leaves the folder list empty for each account.
    /// </summary>
    public async Task<ServerRequestResult> SearchServerAsync(string text,
        IReadOnlyCollection<string>? folderIds, int max = 200, CancellationToken ct = default)
    {
        var accounts = await GetServerSearchAccountsAsync().ConfigureAwait(false);
        var requests = new List<Task<ServerRequestResult>>();
        foreach (var account in accounts)
        {
            List<string> folders;
            // With a null folder list each account gets an empty list. With a given list, accounts
            // that own none of those server folders get no request at all.
            if (folderIds is null)
                folders = new List<string>();
            else
            {
                var all = await Store.GetFoldersAsync(account.Id).ConfigureAwait(false);
                var wanted = all.Where(f => f.Kind == FolderKind.Mail && f.RemoteId is not null &&
                                            folderIds.Contains(f.Id)).Select(f => f.Id).ToList();
                if (wanted.Count == 0) continue;
                folders = wanted;
            }
            var request = new ServerSearchRequest { Text = text, FolderIds = folders, Max = max };
            requests.Add(_session.RunServerRequestAsync(new PendingOperation
            {
                AccountId = account.Id, Kind = PendingOperationKind.ServerSearch,
                Priority = 10, Data = JsonSerializer.Serialize(request)
            }, ct));
        }
        // The requests run in parallel. Ids found by several accounts appear once, and only
        // non-empty errors are joined, one per line.
        var results = await Task.WhenAll(requests).ConfigureAwait(false);
        return new ServerRequestResult
        {
            Done = true,
            ItemIds = results.SelectMany(r => r.ItemIds).Distinct().ToList(),
            More = results.Any(r => r.More),
            Error = string.Join(Environment.NewLine,
                results.Select(r => r.Error).Where(e => e.Length > 0))
        };
    }

    private async Task EnqueueManyAsync(IEnumerable<PendingOperation> ops)
    {
        var list = ops.ToList();
        // An empty batch neither writes nor wakes the worker.
        if (list.Count == 0) return;
        await Store.UpsertManyAsync(Collections.Pending, list).ConfigureAwait(false);
        _session.SignalWork();
    }

    private async Task<Dictionary<string, MailAccount>> AccountsAsync()
        => (await Store.GetAccountsAsync().ConfigureAwait(false)).ToDictionary(a => a.Id);

    public async Task SetReadAsync(IEnumerable<MailItem> items, bool read)
    {
        var accounts = await AccountsAsync().ConfigureAwait(false);
        // Messages already in the wanted state are neither rewritten nor queued.
        var changed = items.Where(i => i.IsRead != read).ToList();
        foreach (var item in changed)
        {
            item.IsRead = read;
            item.ModifiedUtc = DateTime.UtcNow;
        }
        await Store.UpsertManyAsync(Collections.Messages, changed).ConfigureAwait(false);
        await EnqueueManyAsync(changed
            .Where(i => i.RemoteId is not null && HasRemoteFolders(accounts.GetValueOrDefault(i.AccountId)))
            .Select(i => new PendingOperation
            {
                AccountId = i.AccountId, Kind = PendingOperationKind.SetRead,
                ItemId = i.Id, RemoteId = i.RemoteId, FolderId = i.FolderId,
                Data = read ? "1" : "0"
            })).ConfigureAwait(false);
    }

    public async Task SetFlagAsync(IEnumerable<MailItem> items, FlagStatus status, DateTime? dueUtc = null)
    {
        var accounts = await AccountsAsync().ConfigureAwait(false);
        var changed = items.ToList();
        foreach (var item in changed)
        {
            item.Flag = status;
            // A due date is kept only for Flagged; Completed and cleared flags drop it.
            item.FlagDueUtc = status == FlagStatus.Flagged ? dueUtc : null;
            item.ModifiedUtc = DateTime.UtcNow;
        }
        await Store.UpsertManyAsync(Collections.Messages, changed).ConfigureAwait(false);
        await EnqueueManyAsync(changed
            .Where(i => i.RemoteId is not null && HasRemoteFolders(accounts.GetValueOrDefault(i.AccountId)))
            .Select(i => new PendingOperation
            {
                AccountId = i.AccountId, Kind = PendingOperationKind.SetFlag,
                ItemId = i.Id, RemoteId = i.RemoteId, FolderId = i.FolderId,
                Data = status switch
                {
                    FlagStatus.Flagged => dueUtc is null ? "flagged:1" : $"flagged:1:{dueUtc.Value.ToUniversalTime().Ticks}",
                    FlagStatus.Completed => "complete:1",
                    _ => "flagged:0"
                }
            })).ConfigureAwait(false);
    }

    public async Task SetCategoriesAsync(MailItem item, List<string> categories)
    {
        item.Categories = categories.Distinct().ToList();
        item.ModifiedUtc = DateTime.UtcNow;
        await Store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);

        var account = await GetAccountAsync(item.AccountId).ConfigureAwait(false);
        // Categories reach the server only for Microsoft 365 accounts. Other accounts keep them
        // locally.
        if (account?.Kind == AccountKind.Microsoft365 && item.RemoteId is not null)
        {
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = item.AccountId, Kind = PendingOperationKind.SetCategories,
                ItemId = item.Id, RemoteId = item.RemoteId, FolderId = item.FolderId,
                Data = System.Text.Json.JsonSerializer.Serialize(item.Categories)
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Flags the message as answered (or forwarded) and, on IMAP,
    /// Microsoft 365 and JMAP accounts, queues the flag for the server so
    /// other clients see it too. Other accounts keep it locally.
    /// </summary>
    public async Task MarkRepliedAsync(MailItem item, bool forwarded)
    {
        var now = DateTime.UtcNow;
        if (forwarded) { item.IsForwarded = true; item.ForwardedUtc = now; }
        else { item.IsAnswered = true; item.AnsweredUtc = now; }
        await Store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);

        var account = await GetAccountAsync(item.AccountId).ConfigureAwait(false);
        if (account?.Kind is AccountKind.Imap or AccountKind.Microsoft365 or AccountKind.Jmap
            && item.RemoteId is not null)
        {
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = item.AccountId, Kind = PendingOperationKind.SetFlag,
                ItemId = item.Id, RemoteId = item.RemoteId, FolderId = item.FolderId,
                Data = (forwarded ? "forwarded" : "answered") + ":1:" + now.Ticks
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// When the given message was answered/forwarded: the stored times
    /// first, else the latest mail in the account's Sent folder that shares
    /// this conversation and was sent at or after the original arrived.
    /// </summary>
    public async Task<(DateTime? answered, DateTime? forwarded)> RepliedAtAsync(MailItem item)
    {
        var answered = item.AnsweredUtc;
        var forwarded = item.ForwardedUtc;
        // The Sent folder is searched only when a flag is set but its time is missing. Stored
        // times are returned unchanged.
        if ((item.IsAnswered && answered is null) || (item.IsForwarded && forwarded is null))
        {
            if (item.ConversationKey.Length > 0)
            {
                var sent = await Store.GetSpecialFolderAsync(item.AccountId, SpecialFolder.Sent).ConfigureAwait(false);
                if (sent is not null)
                {
                    var replies = (await Store.QueryAsync<MailItem>(Collections.Messages,
                        StoreQuery.By("AccountId", item.AccountId).Where("ConversationKey", item.ConversationKey)).ConfigureAwait(false))
                        .Where(m => m.FolderId == sent.Id && m.Id != item.Id
                            && m.SentUtc >= item.ReceivedUtc.AddMinutes(-1)).ToList();
                    if (item.IsAnswered && answered is null)
                        answered = replies.Where(m => (item.MessageId.Length > 0 && m.InReplyTo == item.MessageId) || MessageRenderer.IsReplySubject(m.Subject))
                            .Max(m => (DateTime?)m.SentUtc);
                    if (item.IsForwarded && forwarded is null)
                        forwarded = replies.Where(m => MessageRenderer.IsForwardSubject(m.Subject))
                            .Max(m => (DateTime?)m.SentUtc);
                }
            }
        }
        return (answered, forwarded);
    }

    public async Task MarkAllReadAsync(FolderItem folder)
    {
        var items = await Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By("FolderId", folder.Id).Where("IsRead", false)).ConfigureAwait(false);
        await SetReadAsync(items, true).ConfigureAwait(false);
    }

    /// <summary>Moves items within an account (queued for the server where it has
    /// a folder tree); across accounts it copies them and deletes the originals.</summary>
    public async Task MoveAsync(IEnumerable<MailItem> items, FolderItem target)
    {
        var accounts = await AccountsAsync().ConfigureAwait(false);
        // Items already in the target folder are skipped, so they neither change nor get queued.
        var list = items.Where(i => i.FolderId != target.Id).ToList();
        var targetAccount = accounts.GetValueOrDefault(target.AccountId);
        var sameAccount = list.Where(i => i.AccountId == target.AccountId).ToList();
        // Graph mail folders belong to exactly one container (the mailbox
        // user, or a group of a group mailbox). Messages from another
        // container of the same account are carried over like a
        // cross-account move.
        var otherMailbox = new List<MailItem>();
        if (targetAccount?.Kind == AccountKind.Microsoft365 && sameAccount.Count > 0)
        {
            var all = await Store.GetFoldersAsync(target.AccountId).ConfigureAwait(false);
            var mailboxOf = all.ToDictionary(f => f.Id, f => f.Mailbox);
            // Messages whose folder belongs to another container than the target, or to an unknown
            // folder, leave the same-account path here. They go through copy and delete below.
            otherMailbox = sameAccount
                .Where(i => mailboxOf.GetValueOrDefault(i.FolderId) != target.Mailbox).ToList();
            sameAccount = sameAccount.Except(otherMailbox).ToList();
        }
        // The source folders are taken before FolderId is rewritten below; afterwards they would
        // all read as the target.
        var sources = sameAccount.Select(i => i.FolderId).Distinct().ToList();

        var ops = new List<PendingOperation>();
        foreach (var item in sameAccount)
        {
            // Without a server id or a remote folder tree, the move is only local.
            if (item.RemoteId is not null && HasRemoteFolders(targetAccount))
            {
                ops.Add(new PendingOperation
                {
                    AccountId = item.AccountId, Kind = PendingOperationKind.Move,
                    ItemId = item.Id, RemoteId = item.RemoteId, FolderId = item.FolderId,
                    TargetFolderId = target.Id
                });
            }
            item.FolderId = target.Id;
            item.ModifiedUtc = DateTime.UtcNow;
        }
        await Store.UpsertManyAsync(Collections.Messages, sameAccount).ConfigureAwait(false);
        await EnqueueManyAsync(ops).ConfigureAwait(false);

        // Any open view of a source folder moves through the change signal.
        foreach (var source in sources)
            await Store.AppendChangeAsync(Collections.Messages.Name, "", source, ChangeKind.Reset).ConfigureAwait(false);

        // The same-account part is already stored and queued at this point. The group-mailbox
        // error below leaves those messages moved.
        var crossAccount = list.Where(i => i.AccountId != target.AccountId).Concat(otherMailbox).ToList();
        if (crossAccount.Count == 0) return;
        if (GraphConnector.IsGroupMailbox(target.Mailbox))
            throw new InvalidOperationException(L.T(
                "Nachrichten können nicht in eine Microsoft-365-Gruppe verschoben werden. Bitte stattdessen weiterleiten."));
        foreach (var item in crossAccount)
        {
            // A message whose body can't be loaded stops the whole move. Copies made before it
            // stay in the target, and no original is deleted.
            var mime = await GetMimeAsync(item).ConfigureAwait(false)
                       ?? throw new InvalidOperationException(L.T("\"{0}\" konnte nicht geladen werden.", item.Subject));
            var copy = CloneForFolder(item, target);
            await Store.PutBlobAsync(copy.Id, mime).ConfigureAwait(false);
            await Store.UpsertAsync(Collections.Messages, copy).ConfigureAwait(false);
            if (HasRemoteFolders(targetAccount) && target.RemoteId is not null)
                await _session.EnqueueAsync(new PendingOperation
                {
                    AccountId = target.AccountId, Kind = PendingOperationKind.Append, ItemId = copy.Id
                }).ConfigureAwait(false);
        }
        // The originals are removed for good only after every copy is stored, so a failure above
        // never loses a message.
        await DeleteAsync(crossAccount, permanent: true).ConfigureAwait(false);
    }

    private static MailItem CloneForFolder(MailItem item, FolderItem target)
    {
        // The JSON round trip gives an independent copy, including lists such as recipients and
        // categories. The original keeps its own values.
        var copy = JsonSerializer.Deserialize<MailItem>(JsonSerializer.Serialize(item))!;
        copy.Id = StoreItem.NewId();
        copy.AccountId = target.AccountId;
        copy.FolderId = target.Id;
        // The copy has no server id, so the queued Append creates a new server message rather than
        // touching the original's.
        copy.RemoteId = null;
        copy.BodyAvailable = true;
        copy.ModifiedUtc = DateTime.UtcNow;
        return copy;
    }

    /// <summary>Copies items into another folder within and across accounts.</summary>
    public async Task CopyAsync(IEnumerable<MailItem> items, FolderItem target)
    {
        var targetAccount = await GetAccountAsync(target.AccountId).ConfigureAwait(false);
        if (GraphConnector.IsGroupMailbox(target.Mailbox))
            throw new InvalidOperationException(L.T(
                "Nachrichten können nicht in eine Microsoft-365-Gruppe kopiert werden. Bitte stattdessen weiterleiten."));
        foreach (var item in items)
        {
            var mime = await GetMimeAsync(item).ConfigureAwait(false);
            // Unlike MoveAsync, a body that can't be loaded just skips that message.
            if (mime is null) continue;
            var copy = CloneForFolder(item, target);
            await Store.PutBlobAsync(copy.Id, mime).ConfigureAwait(false);
            await Store.UpsertAsync(Collections.Messages, copy).ConfigureAwait(false);
            if (HasRemoteFolders(targetAccount) && target.RemoteId is not null)
                await _session.EnqueueAsync(new PendingOperation
                {
                    AccountId = target.AccountId, Kind = PendingOperationKind.Append, ItemId = copy.Id
                }).ConfigureAwait(false);
        }
    }

    /// <summary>Deletes permanently, or moves into Trash first when outside of it.</summary>
    public async Task DeleteAsync(IEnumerable<MailItem> items, bool permanent = false)
    {
        var accounts = await AccountsAsync().ConfigureAwait(false);
        foreach (var group in items.ToList().GroupBy(i => i.AccountId))
        {
            var account = accounts.GetValueOrDefault(group.Key);
            var folders = await Store.GetFoldersAsync(group.Key).ConfigureAwait(false);
            // "Mailbox" of a folder is its container: the mailbox user
            // for own folders, the group id for the local tree of a group
            // mailbox. A mail that lives in a group's tree goes to that
            // container's Trash, never the account's own one.
            var mailboxOf = folders.ToDictionary(f => f.Id, f => f.Mailbox);
            var toTrash = new List<MailItem>();
            // Messages in folders with no known container are grouped under the empty string. They
            // only find a Trash whose Mailbox is empty too.
            foreach (var byMailbox in group.GroupBy(i => mailboxOf.GetValueOrDefault(i.FolderId) ?? string.Empty))
            {
                // With permanent set there is no trash, so every message in the group is deleted
                // below.
                var trash = permanent ? null
                    : folders.FirstOrDefault(f => f.Kind == FolderKind.Mail && f.Special == SpecialFolder.Trash
                                               && f.Mailbox == byMailbox.Key);
                if (trash is not null)
                {
                    // Messages already in Trash are not moved. They stay out of toTrash and are
                    // therefore deleted for good.
                    var move = byMailbox.Where(i => i.FolderId != trash.Id).ToList();
                    if (move.Count > 0)
                    {
                        await MoveAsync(move, trash).ConfigureAwait(false);
                        toTrash.AddRange(move);
                    }
                }
            }
            var toDelete = group.Except(toTrash).ToList();

            var ops = new List<PendingOperation>();
            foreach (var item in toDelete)
            {
                await Store.DeleteBlobAsync(item.Id).ConfigureAwait(false);
                await Store.DeleteAsync<MailItem>(Collections.Messages, item.Id, item.FolderId).ConfigureAwait(false);
                if (item.RemoteId is not null && HasRemoteFolders(account))
                    ops.Add(new PendingOperation
                    {
                        AccountId = item.AccountId, Kind = PendingOperationKind.Delete,
                        ItemId = item.Id, RemoteId = item.RemoteId, FolderId = item.FolderId
                    });
                // Every queued operation of the item is cleared, and its new Delete is queued only
                // afterwards at the end of the loop. Swapping the order would wipe that Delete
                // too.
                await Store.DeleteManyAsync<PendingOperation>(Collections.Pending,
                    StoreQuery.By("ItemId", item.Id)).ConfigureAwait(false);
            }
            await EnqueueManyAsync(ops).ConfigureAwait(false);
        }
    }

    // Undo: restore messages to the folders they were in. Prefers just
    // cancelling their own queued move; otherwise issues the inverse move.

    public static MailUndo CaptureUndo(string action, IEnumerable<MailItem> items)
        => new(action, items.Select(i => (i.Id, i.FolderId)).ToList());

    /// <summary>Records an undoable change; the oldest beyond <see cref="MaxUndo"/> drop out.</summary>
    public void PushUndo(MailUndo undo)
    {
        lock (_undoLock)
        {
            _undo.Add(undo);
            // Only the newest MaxUndo entries are kept; the oldest is dropped.
            if (_undo.Count > MaxUndo)
                _undo.RemoveAt(0);
        }
    }

    public bool CanUndo
    {
        get { lock (_undoLock) return _undo.Count > 0; }
    }

    public async Task<(MailUndo undo, int restored, int missing)?> UndoAsync()
    {
        MailUndo? undo;
        lock (_undoLock)
        {
            // The entry is taken out under the lock, so two concurrent undos never get the same
            // one. The store work runs outside the lock.
            undo = _undo.LastOrDefault();
            if (undo is not null)
                _undo.RemoveAt(_undo.Count - 1);
        }
        if (undo is null) return null;
        var restored = 0; var missing = 0;
        var moveBack = new Dictionary<string, List<MailItem>>();

        foreach (var (id, folderId) in undo.Items)
        {
            var item = await Store.GetAsync<MailItem>(Collections.Messages, id).ConfigureAwait(false);
            if (item is null) { missing++; continue; }
            // A message still in its original folder counts as neither restored nor missing.
            if (item.FolderId == folderId) continue; // never moved

            // The most recent move of this message, as long as it also started in
            // the folder we want back: cancelling it reverts it with no trace left.
            var lastMove = (await Store.QueryAsync<PendingOperation>(Collections.Pending,
                    StoreQuery.By("ItemId", item.Id))
                .ConfigureAwait(false))
                .Where(p => p.Kind == PendingOperationKind.Move)
                .OrderBy(p => p.CreatedUtc).LastOrDefault();
            // The queued move is cancelled only if it goes exactly from the wanted folder to the
            // current one. Any other history falls back to a real inverse move.
            if (lastMove is not null && lastMove.FolderId == folderId && lastMove.TargetFolderId == item.FolderId)
            {
                var cameFrom = item.FolderId;
                await Store.DeleteAsync<PendingOperation>(Collections.Pending, lastMove.Id).ConfigureAwait(false);
                item.FolderId = folderId;
                item.ModifiedUtc = DateTime.UtcNow;
                await Store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
                // Cancelling the queued move bypasses MoveAsync, so the old folder's views are
                // signalled here.
                await Store.AppendChangeAsync(Collections.Messages.Name, "", cameFrom, ChangeKind.Reset).ConfigureAwait(false);
                restored++;
                continue;
            }

            if (!moveBack.TryGetValue(folderId, out var list))
                moveBack[folderId] = list = new List<MailItem>();
            list.Add(item);
        }

        foreach (var (folderId, items) in moveBack)
        {
            var folder = await Store.GetAsync<FolderItem>(Collections.Folders, folderId).ConfigureAwait(false);
            // If the original folder no longer exists, all its messages count as missing.
            if (folder is null) { missing += items.Count; continue; }
            await MoveAsync(items, folder).ConfigureAwait(false);
            restored += items.Count;
        }
        return (undo, restored, missing);
    }

    // ------------------------------------------------------------------
    // Sending and importing
    // ------------------------------------------------------------------

    private static void Prepare(MailAccount account, MimeMessage message)
    {
        if (message.From.Count == 0)
            message.From.Add(new MailboxAddress(account.SenderName, account.EmailAddress));

        if (string.IsNullOrEmpty(message.MessageId))
        {
            // An address without '@' gets the fixed fallback domain for its Message-ID.
            var domain = account.EmailAddress.Contains('@')
                ? account.EmailAddress[(account.EmailAddress.IndexOf('@') + 1)..]
                : "welnotix.local";
            message.MessageId = MimeUtils.GenerateMessageId(domain);
        }
        // DateTimeOffset.MinValue is taken to mean no date has been set.
        if (message.Date == DateTimeOffset.MinValue)
            message.Date = DateTimeOffset.Now;

        if (!string.IsNullOrWhiteSpace(account.ReplyTo) && message.ReplyTo.Count == 0
            && MailboxAddress.TryParse(account.ReplyTo, out var reply))
            message.ReplyTo.Add(reply);

        message.Headers.Replace(HeaderId.UserAgent, "IxneVio");
    }

    /// <summary>Queues a message for sending and keeps a copy in Outbox.</summary>
    public async Task<MailItem> QueueSendAsync(MailAccount account, MimeMessage message)
    {
        if (account.Kind == AccountKind.Local)
            throw new InvalidOperationException(L.T("Über lokale Ordner kann nicht gesendet werden. Bitte ein E-Mail-Konto als Absender wählen."));

        Prepare(account, message);
        // The send time replaces any date already on the message, unlike in Prepare.
        message.Date = DateTimeOffset.Now;
        var outbox = await _session.Accounts.EnsureOutboxAsync(account).ConfigureAwait(false);
        var bytes = MessageMapper.ToBytes(message);
        var item = MessageMapper.CreateItem(message, account.Id, outbox.Id, bytes.Length);
        item.IsRead = true;
        await MessageMapper.SaveBodyAsync(Store, item, bytes).ConfigureAwait(false);

        await _session.EnqueueAsync(new PendingOperation
        {
            AccountId = account.Id, Kind = PendingOperationKind.Send,
            ItemId = item.Id, FolderId = outbox.Id, Priority = 3
        }).ConfigureAwait(false);
        return item;
    }

    /// <summary>Saves a message as a draft, replacing the previous one.</summary>
    public async Task<MailItem> SaveDraftAsync(MailAccount account, MimeMessage message, MailItem? previous)
    {
        Prepare(account, message);
        FolderItem? drafts = null;
        if (account.Kind is AccountKind.Imap or AccountKind.Jmap)
            drafts = await Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Drafts).ConfigureAwait(false);
        // Drafts go to the local account's Drafts folder when the account has no Drafts folder
        // known to its server.
        if (drafts is null || (account.Kind is AccountKind.Imap or AccountKind.Jmap && drafts.RemoteId is null))
        {
            var local = await _session.Accounts.GetLocalAccountAsync().ConfigureAwait(false);
            drafts = await Store.GetSpecialFolderAsync(local.Id, SpecialFolder.Drafts).ConfigureAwait(false)
                     ?? throw new InvalidOperationException(L.T("Kein Ordner \"Entwürfe\" vorhanden."));
        }

        // The previous draft is deleted for good before the new one is stored. If saving fails
        // after this point, neither draft remains.
        if (previous is not null)
            await DeleteAsync([previous], permanent: true).ConfigureAwait(false);

        var mime = MessageMapper.ToBytes(message);
        var item = MessageMapper.CreateItem(message, drafts.AccountId, drafts.Id, mime.Length);
        item.IsRead = true;
        item.IsDraft = true;
        await MessageMapper.SaveBodyAsync(Store, item, mime).ConfigureAwait(false);

        var draftAccount = await GetAccountAsync(drafts.AccountId).ConfigureAwait(false);
        if (draftAccount?.Kind is AccountKind.Imap or AccountKind.Jmap && drafts.RemoteId is not null)
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = drafts.AccountId, Kind = PendingOperationKind.Append, ItemId = item.Id
            }).ConfigureAwait(false);
        return item;
    }

    /// <summary>Imports a parsed .eml into a folder.</summary>
    public async Task<MailItem> ImportAsync(FolderItem folder, byte[] mime, bool folderPending = false)
    {
        var message = MessageMapper.Parse(mime);
        var item = MessageMapper.CreateItem(message, folder.AccountId, folder.Id, mime.Length);
        item.IsRead = true;
        await MessageMapper.SaveBodyAsync(Store, item, mime).ConfigureAwait(false);
        // folderPending lets a message be queued for a folder whose own create is still pending
        // and that therefore has no RemoteId yet.
        if (HasRemoteFolders(await GetAccountAsync(folder.AccountId).ConfigureAwait(false))
            && (folder.RemoteId is not null || folderPending))
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = folder.AccountId, Kind = PendingOperationKind.Append, ItemId = item.Id
            }).ConfigureAwait(false);
        return item;
    }

    // ------------------------------------------------------------------
    // Folders
    // ------------------------------------------------------------------

    /// <summary>Creates a folder on the account's server, or purely locally.</summary>
    public async Task<FolderItem> CreateFolderAsync(MailAccount account, FolderItem? parent, string name, FolderKind kind)
    {
        var folder = new FolderItem
        {
            AccountId = account.Id, ParentId = parent?.Id, Mailbox = parent?.Mailbox ?? string.Empty,
            Name = name, Kind = kind, SortOrder = 100
        };
        await Store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        if (SupportsRemoteFolder(account, kind))
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = account.Id, Kind = PendingOperationKind.CreateFolder, ItemId = folder.Id
            }).ConfigureAwait(false);
        return folder;
    }

    /// <summary>
    /// Which folder kinds an account keeps on its server — IMAP, EAS, EWS
    /// and MAPI/HTTP only mail, Graph every kind but notes.
    /// </summary>
    private static bool SupportsRemoteFolder(MailAccount account, FolderKind kind) => account.Kind switch
    {
        AccountKind.Imap or AccountKind.ExchangeActiveSync
            or AccountKind.ExchangeMapiHttp or AccountKind.ExchangeEws => kind == FolderKind.Mail,
        AccountKind.Microsoft365 => kind != FolderKind.Notes,
        _ => false
    };

    /// <summary>Renames a local folder, and the folder on its server.</summary>
    public async Task RenameFolderAsync(FolderItem folder, string name)
    {
        var oldRemote = folder.RemoteId;
        folder.Name = name;
        folder.ModifiedUtc = DateTime.UtcNow;
        await Store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        var account = await GetAccountAsync(folder.AccountId).ConfigureAwait(false);
        // A folder that never reached the server has no old remote id. Its pending create already
        // carries the new name.
        if (account is not null && oldRemote is not null && SupportsRemoteFolder(account, folder.Kind))
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = account.Id, Kind = PendingOperationKind.RenameFolder,
                ItemId = folder.Id, RemoteId = oldRemote
            }).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves a folder — and its subfolders — in the local tree, mirrored on
    /// the server too where the account supports a folder tree.
    /// </summary>
    public async Task MoveFolderAsync(FolderItem folder, FolderItem? newParent)
    {
        // Only inside one account's own tree — a cross-account move
        // would also need to carry the folder's messages along.
        if (newParent is not null && newParent.AccountId != folder.AccountId)
            throw new InvalidOperationException(L.T("Ordner können nur innerhalb eines Kontos verschoben werden."));

        var oldRemote = folder.RemoteId;
        folder.ParentId = newParent?.Id;
        await Store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        var account = await GetAccountAsync(folder.AccountId).ConfigureAwait(false);
        // A brand-new local folder that never reached the server yet is simply
        // created there with its final parent, once the pending create runs.
        if (account is not null && oldRemote is not null && SupportsRemoteFolder(account, folder.Kind))
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = account.Id, Kind = PendingOperationKind.MoveFolder,
                ItemId = folder.Id, RemoteId = oldRemote
            }).ConfigureAwait(false);
    }

    /// <summary>Deletes a folder with its contents and its subfolders.</summary>
    public async Task DeleteFolderAsync(FolderItem folder)
    {
        var all = await Store.GetFoldersAsync(folder.AccountId).ConfigureAwait(false);
        var toDelete = new List<FolderItem> { folder };
        // The list grows while it is walked, so each added subfolder's children are found too. An
        // index loop is needed because foreach would fail on the change.
        for (var i = 0; i < toDelete.Count; i++)
            toDelete.AddRange(all.Where(f => f.ParentId == toDelete[i].Id));

        foreach (var f in toDelete)
        {
            await DeleteFolderContentLocalAsync(f).ConfigureAwait(false);
            await Store.DeleteAsync<FolderItem>(Collections.Folders, f.Id, folderId: f.Id).ConfigureAwait(false);
        }
        var account = await GetAccountAsync(folder.AccountId).ConfigureAwait(false);
        // One DeleteFolder operation is queued, for the top folder only, and only if that folder
        // exists on the server.
        if (account is not null && folder.RemoteId is not null && SupportsRemoteFolder(account, folder.Kind))
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = account.Id, Kind = PendingOperationKind.DeleteFolder,
                ItemId = folder.Id, RemoteId = folder.RemoteId, Data = folder.Kind + "|" + folder.Mailbox
            }).ConfigureAwait(false);
    }

    private async Task DeleteFolderContentLocalAsync(FolderItem folder)
    {
        switch (folder.Kind)
        {
            case FolderKind.Mail:
                await ImapConnector.DeleteFolderContentAsync(Store, folder).ConfigureAwait(false);
                break;
            case FolderKind.Calendar:
                await Store.DeleteManyAsync<CalendarEvent>(Collections.Events,
                    StoreQuery.By("FolderId", folder.Id), folderId: folder.Id).ConfigureAwait(false);
                break;
            case FolderKind.Contacts:
                await Store.DeleteManyAsync<ContactItem>(Collections.Contacts,
                    StoreQuery.By("FolderId", folder.Id), folderId: folder.Id).ConfigureAwait(false);
                break;
            case FolderKind.Tasks:
                await Store.DeleteManyAsync<TaskItem>(Collections.Tasks,
                    StoreQuery.By("FolderId", folder.Id), folderId: folder.Id).ConfigureAwait(false);
                break;
            case FolderKind.Notes:
                await Store.DeleteManyAsync<NoteItem>(Collections.Notes,
                    StoreQuery.By("FolderId", folder.Id), folderId: folder.Id).ConfigureAwait(false);
                break;
        }
    }

    /// <summary>Empties the trash of every account (the option to empty it at exit, both front ends) and waits,
    /// at most 8 seconds (the Windows quit waits 10 for this call), until the sync has emptied it on the server too,
    /// since the session closes right after.</summary>
    public async Task EmptyTrashAsync()
    {
        var synced = new List<string>();
        foreach (var account in await _session.Accounts.GetAllAsync().ConfigureAwait(false))
        {
            var trash = await Store.GetSpecialFolderAsync(account.Id, SpecialFolder.Trash).ConfigureAwait(false);
            if (trash is not null) await EmptyFolderAsync(trash).ConfigureAwait(false);
            // Disabled accounts and accounts waiting for a login have no worker running their jobs.
            if (account.Enabled && !account.NeedsLogin) synced.Add(account.Id);
        }
        // EnqueueAsync has woken the sync; a job leaves the queue once the server has done it.
        var until = DateTime.UtcNow.AddSeconds(8);
        while (DateTime.UtcNow < until && await Store.CountAsync<PendingOperation>(Collections.Pending,
                   StoreQuery.By("Kind", PendingOperationKind.EmptyFolder).WhereIn("AccountId", synced)).ConfigureAwait(false) > 0)
            await Task.Delay(300).ConfigureAwait(false);
    }

    /// <summary>Removes every item in a folder, leaving the folder itself.</summary>
    public async Task EmptyFolderAsync(FolderItem folder)
    {
        await DeleteFolderContentLocalAsync(folder).ConfigureAwait(false);
        var account = await GetAccountAsync(folder.AccountId).ConfigureAwait(false);
        if (HasRemoteFolders(account) && folder.RemoteId is not null)
            await _session.EnqueueAsync(new PendingOperation
            {
                AccountId = folder.AccountId, Kind = PendingOperationKind.EmptyFolder, FolderId = folder.Id
            }).ConfigureAwait(false);
    }

    /// <summary>
    /// The pattern is anchored at the end, so six digits followed by more text do not match.
    /// </summary>
    private static readonly Regex VerificationCodePattern =
        new(@"[:：]\s*(\d{6})\s*$");

    private sealed class SentHistoryReset
    {
        /// <summary>
        /// DateTime.MinValue as the default makes every sent mail count until the first reset.
        /// </summary>
        public DateTime ResetUtc { get; set; } = DateTime.MinValue;
    }

    private sealed class HiddenFromAllInboxes
    {
        public List<string> Ids { get; set; } = new();
    }

    /// <summary>
    /// One change that undo can take back, with every original location
    /// captured before the store rewrites them.
    /// </summary>
    public sealed class MailUndo
    {
        internal MailUndo(string action, List<(string Id, string FolderId)> items)
        {
            Action = action;
            Items = items;
        }

        public string Action { get; }
        internal List<(string Id, string FolderId)> Items { get; }
    }
}
