/*
 * Syncs Microsoft Graph group conversations into a local group folder, mirrors a mailbox's mail
 * folder tree onto stored folders, and copies Graph message JSON onto stored mail items. Group
 * sync pages the thread list and keeps only threads whose last delivery time differs from the
 * per-group state stored as a setting. It then reads each kept thread's posts, builds MIME for
 * each new post through GroupPostMimeAsync and saves it. A one-time repair pass re-reads posts
 * whose saved bodies lack inline images. Folder sync caches the well-known folder ids, walks the
 * tree breadth-first, upserts new or changed folders, deletes vanished ones, and fills the server
 * counts that NeedsMessageSync compares.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;
namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Microsoft Graph connector: mail folders, messages and group threads.
/// </summary>
public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Imports new posts of changed threads into the group folder. The state is saved only after
    /// every thread is processed, so a cancellation loses that run's state. The next run then
    /// fetches those threads again, but the existing-id set stops their posts from being imported
    /// twice.
    /// </summary>
    private static async System.Threading.Tasks.Task SyncGroupThreadsAsync(GraphHttp http, SyncContext ctx, FolderItem folder, string? groupMail, string groupName, CancellationToken ct)
    {
        var store = ctx.Store;
        // The state key combines the account id with the folder's mailbox text after GroupPrefix,
        // giving one state per account and group.
        var key = GroupStateKey(ctx.Account.Id, folder.Mailbox[GroupPrefix.Length..]);
        var state = await store.GetSettingAsync<GroupSyncState>(key).ConfigureAwait(false);
        // A folder that has never been synced marks every imported post as read.
        var first = folder.LastSyncUtc is null;
        var since = ctx.OfflineSinceUtc; // limited offline: the period's own posts only
        var root = Root(folder.Mailbox);
        // Page through the thread roots first — they lead to the few changed
        // conversations — then read each changed conversation's posts.
        var threads = new List<JsonElement>();
        string? next = root + "/threads";
        while (next is not null)
        {
            ct.ThrowIfCancellationRequested();
            using var doc = await http.GetAsync(next, ct).ConfigureAwait(false);
            // Paging ends at the first page that adds no thread, even if it carries a next link.
            // Under OfflineLimited, threads older than since also add nothing, so such a page ends
            // the paging too.
            var changed = false;
            foreach (var t in doc.RootElement.GetProperty("value").EnumerateArray())
            {
                // A thread without a date gets MinValue, which matches a stored MinValue next
                // time, so that thread is skipped as unchanged.
                var delivered = Date(t, "lastDeliveredDateTime") ?? DateTime.MinValue;
                if (ctx.OfflineLimited && delivered < since) continue;
                // Example: stored Delivered is 10:00 and the thread now reports 10:05, so the
                // thread is kept; if it reports 10:00 again, it is skipped.
                if (state.Threads.TryGetValue(Str(t, "id"), out var old) && old.Delivered == delivered)
                    continue; // unchanged since the last sync
                // Clone is needed because doc is disposed when the page iteration ends, and
                // elements of a disposed JsonDocument can no longer be read.
                threads.Add(t.Clone());
                changed = true;
            }
            // Once a page holds nothing new, stop paging.
            next = changed && doc.RootElement.TryGetProperty("@odata.nextLink", out var nx)
                ? nx.GetString() : null;
        }
        // Remote ids of every message already stored in this folder. Together with the thread's
        // recorded post ids, this set guards against duplicate imports.
        var existing = (await store.QueryKeysAsync<MailItem>(Collections.Messages,
                StoreQuery.By(nameof(MailItem.FolderId), folder.Id), nameof(MailItem.RemoteId))
                .ConfigureAwait(false))
            .Select(k => k.Value).ToHashSet();
        var done = 0;
        foreach (var t in threads)
        {
            ct.ThrowIfCancellationRequested();
            await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            // The progress line appears only when there are more than NewestCheckCount threads,
            // and short-circuiting leaves done at 0 otherwise. Example: with a value of 10 and 25
            // threads, reports are made at 10 and 20.
            if (threads.Count > NewestCheckCount && ++done % NewestCheckCount == 0) // progress line per few threads
                ctx.Report(L.T("{0}: Gruppe {1} ({2} von {3} Unterhaltungen)",
                    ctx.Account.DisplayName, groupName, done, threads.Count));
            var threadId = Str(t, "id");
            var threadPath = root + "/threads/" + Escape(threadId);
            // A thread missing from the state starts with an empty post list, so all its posts are
            // candidates.
            var thread = state.Threads.GetValueOrDefault(threadId) ?? new();
            var imported = thread.Posts.ToHashSet();
            var page = await http.GetAllAsync(threadPath + "/posts", ct, 100000).ConfigureAwait(false);
            foreach (var p in page)
            {
                var postId = Str(p, "id");
                // A post already held in this folder is never imported twice.
                if (imported.Contains(postId) || existing.Contains(postId)) continue;
                // The date falls back from the post's date to the thread's last delivery time,
                // then to the current time.
                var received = Date(p, "receivedDateTime")
                               ?? Date(t, "lastDeliveredDateTime") ?? DateTime.UtcNow;
                if (ctx.OfflineLimited && received < since) continue;
                var mime = await GroupPostMimeAsync(http, threadPath, t, p, groupMail, groupName, received, ct)
                    .ConfigureAwait(false);
                var item = new MailItem
                {
                    AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = postId, ReceivedUtc = received,
                };
                MessageMapper.Apply(item, mime, true);
                item.ConversationKey = Str(p, "conversationId");
                // A post sent from the account's own address also counts as read, compared without
                // regard to case.
                item.IsRead = first || string.Equals(item.FromAddress, ctx.Account.EmailAddress,
                    StringComparison.OrdinalIgnoreCase); // first sync: the archive is history, not news
                await MessageMapper.SaveBodyAsync(store, item, MessageMapper.ToBytes(mime)).ConfigureAwait(false);
                // Adding the id here skips any repeat of the same post id later in this run.
                existing.Add(postId);
            }
            // The state records the current delivery time, so an unchanged thread is skipped on
            // the next sync.
            thread.Delivered = Date(t, "lastDeliveredDateTime") ?? DateTime.MinValue;
            // All post ids of the thread are listed, including posts skipped as old or already
            // stored. RepairGroupImagesAsync uses this list to map posts back to their threads.
            thread.Posts = page.Select(p => Str(p, "id")).ToList();
            state.Threads[threadId] = thread;
        }
        // Wherever a kept body still misses resolved inline images, the post
        // is re-read once: a best-effort repair, marked into the sync state.
        if (state.RepairFormat < 1)
        {
            await RepairGroupImagesAsync(http, ctx, folder, state, root, groupMail, groupName, ct)
                .ConfigureAwait(false);
            state.RepairFormat = 1;
        }
        // A pruned thread has no entry left, so if it comes back into range with a newer delivery
        // time it is treated as changed.
        if (ctx.OfflineLimited)
            foreach (var id in state.Threads.Where(x => x.Value.Delivered < since).Select(x => x.Key).ToList())
                state.Threads.Remove(id); // outside the kept range
        await store.SetSettingAsync(key, state).ConfigureAwait(false);
        // LastSyncUtc is set only here, so a run that fails beforehand still counts as a first
        // sync next time.
        folder.LastSyncUtc = DateTime.UtcNow;
        folder.CachedSinceUtc = since;
        await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
    }

    /// <summary>
    /// Re-imports the posts whose kept bodies miss resolved inline images.
    /// Requests go out only where a repair is needed.
    /// </summary>
    private static async System.Threading.Tasks.Task RepairGroupImagesAsync(GraphHttp http, SyncContext ctx,
        FolderItem folder, GroupSyncState state, string root, string? groupMail, string groupName,
        CancellationToken ct)
    {
        var store = ctx.Store;
        // A post that appears in no thread's list is skipped by the repair, because its thread
        // path cannot be built.
        var threadOf = new Dictionary<string, string>(); // post id -> thread id
        foreach (var (tid, st) in state.Threads)
            foreach (var postId in st.Posts)
                threadOf[postId] = tid;
        // Every message of the folder is read, but requests go out only for bodies that parse as
        // missing inline images.
        var items = await store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By(nameof(MailItem.FolderId), folder.Id)).ConfigureAwait(false);
        foreach (var item in items)
        {
            ct.ThrowIfCancellationRequested();
            // Items without a downloaded body have nothing to repair.
            if (!item.BodyAvailable || !threadOf.TryGetValue(item.RemoteId, out var threadId)) continue;
            var blob = await store.GetBlobAsync(item.Id).ConfigureAwait(false);
            if (blob is null) continue;
            var parsed = MessageMapper.Parse(blob);
            if (!MessageMapper.MissesInlineImages(parsed)) continue; // nothing to repair
            try
            {
                var threadPath = root + "/threads/" + Escape(threadId);
                // The thread is re-read as well, because GroupPostMimeAsync takes the subject and
                // the recipients from it.
                using var thread = await http.GetAsync(threadPath, ct).ConfigureAwait(false);
                using var post = await http.GetAsync(threadPath + "/posts/" + Escape(item.RemoteId), ct)
                    .ConfigureAwait(false);
                var mime = await GroupPostMimeAsync(http, threadPath, thread.RootElement, post.RootElement,
                    groupMail, groupName, item.ReceivedUtc, ct).ConfigureAwait(false);
                item.Size = 0; // re-measured with the new bytes
                await MessageMapper.SaveBodyAsync(store, item, MessageMapper.ToBytes(mime)).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is GraphException or FormatException) // the old body stays
            { Log.Error($"Gruppe {groupName} ({ctx.Account.DisplayName}): Bilder nachladen", ex); }
        }
    }

    /// <summary>
    /// Turns one thread post into a mail for the group folder: From is the
    /// post's author, To and Cc the thread's recipients plus the group
    /// address. The group stays addressable either way (Reply-To). Graph
    /// inline attachments (<c>isInline</c>) come with their content id and
    /// are referenced as <c>cid:</c> parts.
    /// </summary>
    private static async Task<MimeMessage> GroupPostMimeAsync(GraphHttp http, string threadPath, JsonElement thread,
        JsonElement post, string? groupMail, string groupName, DateTime received, CancellationToken ct)
    {
        var message = new MimeMessage();
        var group = CreateMailbox(groupName, groupMail);
        // A "from" object wins; otherwise "sender" is used; otherwise an empty address, which lets
        // the group become the From.
        var sender = post.TryGetProperty("from", out var f) && f.ValueKind == JsonValueKind.Object ? Address(f)
            : post.TryGetProperty("sender", out var s) ? Address(s) : new AddressInfo();
        // If no mailbox can be built from the sender, the group mailbox is used. If both are
        // missing, the message has no From.
        var from = CreateMailbox(sender.Name, sender.Address) ?? group;
        if (from is not null) message.From.Add(from);
        foreach (var a in Addresses(thread, "toRecipients"))
            if (CreateMailbox(a.Name, a.Address) is { } m) message.To.Add(m);
        // The group is added to To only if it is not already there; the match ignores case, so the
        // address is never listed twice.
        if (group is not null && !message.To.Mailboxes.Any(m => string.Equals(m.Address, group.Address,
            StringComparison.OrdinalIgnoreCase)))
            message.To.Add(group);
        foreach (var a in Addresses(thread, "ccRecipients"))
            if (CreateMailbox(a.Name, a.Address) is { } m) message.Cc.Add(m);
        if (group is not null) message.ReplyTo.Add(group);
        message.Subject = Str(thread, "topic");
        // The received time is treated as UTC, whatever Kind it carries.
        message.Date = new DateTimeOffset(DateTime.SpecifyKind(received, DateTimeKind.Utc));
        // Stable id per post: the message id must not depend on the fetch time.
        var digest = System.Security.Cryptography.SHA256.HashData(
            Encoding.UTF8.GetBytes(Str(post, "id")));
        // The first 16 bytes of the SHA-256 of the post id become 32 lowercase hex characters plus
        // a fixed domain. The same post therefore always gets the same Message-Id, on import and
        // on repair.
        message.MessageId = Convert.ToHexString(digest, 0, 16).ToLowerInvariant() + "@groups.ixnevio";
        var builder = new BodyBuilder();
        if (post.TryGetProperty("body", out var body) && body.ValueKind == JsonValueKind.Object)
        {
            // Only a contentType of "html", in any case, gives an HTML body; any other type is
            // stored as plain text.
            if (string.Equals(Str(body, "contentType"), "html", StringComparison.OrdinalIgnoreCase))
                builder.HtmlBody = Str(body, "content");
            else
                builder.TextBody = Str(body, "content");
        }
        // Attachments are fetched when the post reports some or when the HTML refers to cid:
        // parts. A Graph or Base64 error is swallowed only when hasAttachments is false. Otherwise
        // the error propagates and the caller fails, as the repair does for that post.
        if (Bool(post, "hasAttachments") || builder.HtmlBody?.Contains("cid:", StringComparison.OrdinalIgnoreCase) == true)
            try
            {
                var atts = await http.GetAllAsync(
                    threadPath + "/posts/" + Escape(Str(post, "id")) + "/attachments", ct, 100000).ConfigureAwait(false);
                // Only file attachments carry contentBytes; attachments of other @odata.type
                // values are left out.
                foreach (var a in atts.Where(a => Str(a, "@odata.type") == "#microsoft.graph.fileAttachment"))
                {
                    var bytes = Convert.FromBase64String(Str(a, "contentBytes"));
                    var name = Str(a, "name") is { Length: > 0 } nm ? nm : L.T("Anhang");
                    var contentType = MimeKit.ContentType.TryParse(Str(a, "contentType"), out var c)
                                  ? c : new MimeKit.ContentType("application", "octet-stream");
                    var cid = Str(a, "contentId");
                    // An inline part becomes a linked resource only with a non-empty content id
                    // and an HTML body to refer to it; otherwise it is added as a normal
                    // attachment.
                    if (Bool(a, "isInline") && cid.Length > 0 && builder.HtmlBody is not null)
                        builder.LinkedResources.Add(name, bytes, contentType).ContentId = cid;
                    else
                        builder.Attachments.Add(name, bytes, contentType);
                }
            }
            catch (Exception ex) when ((ex is GraphException or FormatException) && !Bool(post, "hasAttachments")) { /* body without images */ }
        // The builder decides the MIME structure from whichever bodies, linked resources and
        // attachments were filled.
        message.Body = builder.ToMessageBody();
        return message;
    }

    /// <summary>
    /// Mail only needs a message re-listing when the sync is full, the folder
    /// is new or predates the current sync format, it is the inbox, drafts or
    /// sent folder, or its server counts differ from the stored ones.
    /// </summary>
    private static bool NeedsMessageSync(FolderItem folder, Dictionary<string, (int Total, int Unread)>
        serverCounts, bool full) =>
        full || folder.SyncState.Length == 0 || folder.SyncFormat < 2
        || folder.Special is SpecialFolder.Inbox or SpecialFolder.Drafts or SpecialFolder.Sent
        || !serverCounts.TryGetValue(folder.Id, out var srv)
        || srv.Total != folder.TotalCount || srv.Unread != folder.UnreadCount;

    /// <summary>
    /// Lists every remote folder of one mailbox, or of the account's own mailbox when the string is
    /// empty. The result holds the folders in breadth-first order, without the outbox. Folders
    /// whose stored data changed are upserted, and stored folders no longer listed are deleted with
    /// their contents.
    /// </summary>
    private static async Task<List<FolderItem>> SyncMailFoldersAsync(GraphHttp http, SyncContext ctx,
        string mailbox, string? rootParentId, Dictionary<string, (int Total, int Unread)> serverCounts,
        CancellationToken ct)
    {
        var store = ctx.Store;
        // Well-known ids (inbox, junk, …) never change: asked once, stored.
        var key = "graphwk:" + ctx.Account.Id + (mailbox.Length > 0 ? ":" + mailbox : string.Empty);
        var wk = await store.GetSettingAsync<WellKnownIds>(key).ConfigureAwait(false);
        // The ids are queried only when the cache is empty. If every name returns 404, an empty
        // cache is saved and the queries run again next time.
        if (wk.Ids.Count == 0)
        {
            foreach (var name in WellKnown)
                try
                {
                    using var doc = await http.GetAsync(Root(mailbox) + "/mailFolders/" + name + "?$select=id",
                        ct).ConfigureAwait(false);
                    // The map goes from remote folder id to well-known name, so the folder loop
                    // can look up each id directly.
                    wk.Ids[Str(doc.RootElement, "id")] = name;
                }
                catch (GraphException ex) when (ex.Status == HttpStatusCode.NotFound) { /* absent at this provider */ }
            await store.SetSettingAsync(key, wk).ConfigureAwait(false);
        }
        var remote = new List<(JsonElement Json, string? Parent)>();
        var queue = new Queue<(string Path, string? Parent)>();
        // The queue carries each request path with the remote id of the parent whose children it
        // lists; top-level folders have null.
        queue.Enqueue((Root(mailbox) + "/mailFolders?$top=100"
                       + "&$select=id,displayName,parentFolderId,childFolderCount,totalItemCount,unreadItemCount",
            null));
        while (queue.Count > 0)
        {
            var (path, parentRemote) = queue.Dequeue();
            foreach (var f in await http.GetAllAsync(path, ct, 100000).ConfigureAwait(false))
            {
                remote.Add((f, parentRemote));
                // Children are requested only for folders that report a child count above 0.
                if (f.TryGetProperty("childFolderCount", out var cc) && cc.GetInt32() > 0)
                    queue.Enqueue((Root(mailbox) + "/mailFolders/" + Escape(Str(f, "id"))
                        + "/childFolders?$top=100"
                        + "&$select=id,displayName,parentFolderId,childFolderCount,totalItemCount,unreadItemCount",
                        Str(f, "id")));
            }
        }

        // Shared roots are excluded here, so the deletion step below never removes them.
        var mine = (await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false))
                   .Where(f => f.Kind == FolderKind.Mail && f.RemoteId is not null && f.Mailbox == mailbox
                               && !f.RemoteId.StartsWith(SharedRootPrefix, StringComparison.Ordinal)).ToList();
        var byRemote = mine.ToDictionary(f => f.RemoteId!);
        var changed = new List<FolderItem>();
        var result = new List<FolderItem>();
        // special is reassigned for every folder before it is used.
        var special = SpecialFolder.None;
        foreach (var (f, parentRemote) in remote)
        {
            var remoteId = Str(f, "id");
            special = wk.Ids.TryGetValue(remoteId, out var known) ? SpecialOf(known) : SpecialFolder.None;
            // The outbox is never synced, never shown.
            if (special == SpecialFolder.Outbox) continue;
            if (!byRemote.TryGetValue(remoteId, out var item))
            {
                item = new FolderItem { AccountId = ctx.Account.Id, RemoteId = remoteId, Kind = FolderKind.Mail, Mailbox = mailbox };
                byRemote[remoteId] = item;
                changed.Add(item);
            }
            var name = special != SpecialFolder.None ? FolderNames.Display(special) : Str(f, "displayName");
            // Breadth-first order lists a parent before its children, so the parent's local id is
            // normally found. Top-level folders, and children whose parent is unknown, go under
            // rootParentId.
            var parent = parentRemote is null ? rootParentId : byRemote.TryGetValue(parentRemote, out var p) ? p.Id : rootParentId;
            // A folder is upserted only when its name, parent or special role changed, or when it
            // is new. The sort order follows the special role.
            if (item.Name != name || item.ParentId != parent || item.Special != special)
            {
                item.Name = name;
                item.ParentId = parent;
                item.Special = special;
                item.SortOrder = FolderNames.Order(special);
                if (!changed.Contains(item)) changed.Add(item);
            }
            result.Add(item);
            // Counts are stored under the local folder id, and only when both numbers are present.
            if (f.TryGetProperty("totalItemCount", out var tc) && tc.ValueKind == JsonValueKind.Number
                && f.TryGetProperty("unreadItemCount", out var uc) && uc.ValueKind == JsonValueKind.Number)
                serverCounts[item.Id] = (tc.GetInt32(), uc.GetInt32());
        }
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
        var remoteIds = remote.Select(r => Str(r.Json, "id")).ToHashSet();
        // Folder contents are deleted before the folder itself.
        foreach (var gone in mine.Where(f => !remoteIds.Contains(f.RemoteId!)))
        {
            await ImapConnector.DeleteFolderContentAsync(store, gone).ConfigureAwait(false);
            await store.DeleteAsync(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>Sender, recipients, flags, date of a mail — whatever the (sub-)document carries.</summary>
    private static void ApplyMessage(MailItem item, JsonElement m)
    {
        // A member holding JSON null counts the same as a missing one, so a null value never
        // clears a stored field.
        bool Has(string name) => m.TryGetProperty(name, out var e) && e.ValueKind != JsonValueKind.Null;
        // A metadata-only listing omits what it did not select; an absent
        // member means "leave the stored value alone" — never "no value".
        if (Has("subject")) item.Subject = Str(m, "subject");
        if (Has("from") || Has("sender"))
        {
            var from = m.TryGetProperty("from", out var fr) && fr.ValueKind == JsonValueKind.Object ? Address(fr)
                : m.TryGetProperty("sender", out var se) ? Address(se) : new AddressInfo();
            // A sender without an address leaves the stored sender unchanged.
            if (from.Address.Length > 0) { item.FromName = from.Name; item.FromAddress = from.Address; }
        }
        if (Has("toRecipients")) item.To = Addresses(m, "toRecipients");
        if (Has("ccRecipients")) item.Cc = Addresses(m, "ccRecipients");
        if (Has("bccRecipients")) item.Bcc = Addresses(m, "bccRecipients");
        // Missing dates keep the stored ones.
        item.ReceivedUtc = Date(m, "receivedDateTime") ?? item.ReceivedUtc;
        item.SentUtc = Date(m, "sentDateTime") ?? item.SentUtc;
        if (Has("isRead")) item.IsRead = Bool(m, "isRead");
        if (Has("isDraft")) item.IsDraft = Bool(m, "isDraft");
        if (Has("hasAttachments")) item.HasAttachments = Bool(m, "hasAttachments");
        if (Has("bodyPreview")) item.Preview = HtmlUtil.Preview(Str(m, "bodyPreview"), 200);
        // The RFC Message-Id identifies the mail.
        if (Has("internetMessageId")) item.MessageId = MessageMapper.NormalizeMessageId(Str(m, "internetMessageId"));
        if (Has("conversationId")) item.ConversationKey = Str(m, "conversationId");
        if (Has("categories")) item.Categories = Strings(m, "categories");
        // Any importance other than "high" or "low" maps to Normal.
        if (Has("importance"))
            item.Importance = Str(m, "importance") switch
            {
                "high" => Importance.High, "low" => Importance.Low, _ => Importance.Normal,
            };
        if (m.TryGetProperty("flag", out var flag))
        {
            // Any flag status other than "flagged" or "complete" maps to None.
            item.Flag = Str(flag, "flagStatus") switch
            {
                "flagged" => FlagStatus.Flagged, "complete" => FlagStatus.Completed, _ => FlagStatus.None,
            };
            item.FlagDueUtc = ZoneDate(flag, "dueDateTime");
        }
        // The last action taken on the mail comes as an extended property.
        if (m.TryGetProperty("singleValueExtendedProperties", out var ext)
            && ext.ValueKind == JsonValueKind.Array)
            ApplyLastVerb(item, ext);
    }
}
