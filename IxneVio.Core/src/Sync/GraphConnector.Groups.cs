/*
 * Extends the Graph connector past the account's own mailbox. It finds readable mailboxes of other
 * users by listing the directory and probing each inbox, and picks up aliases from the account's
 * proxy addresses. It syncs the folders and messages of those mailboxes under their own root
 * folders, and the conversations and calendars of Microsoft 365 groups under one container folder.
 * It also searches events and applies the server's reminder state. Discovered lists are written
 * both to the in-memory account and to the stored account record, and folders of mailboxes or
 * groups that no longer apply are deleted with their content before the current ones are ensured.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Microsoft Graph connector: mailboxes of other users (shared and delegated), Microsoft 365
/// groups, aliases and the server's reminder state.
/// </summary>
public sealed partial class GraphConnector
{
    /// <summary>Ob die Postfachangabe eines Ordners eine Microsoft-365-Gruppe bezeichnet.</summary>
    public static bool IsGroupMailbox(string? mailbox) =>
        mailbox is not null && mailbox.StartsWith(GroupPrefix, StringComparison.Ordinal);

    /// <summary>Requests below /groups need the group token (Group.ReadWrite.All).</summary>
    private static bool IsGroupPath(string path)
    {
        // An absolute URL is first cut down to its part after GraphHttp.Root, so absolute and
        // relative request paths are judged alike, ignoring case.
        if (path.StartsWith(GraphHttp.Root, StringComparison.OrdinalIgnoreCase)) path = path[GraphHttp.Root.Length..];
        // The trailing slash means only paths below a specific group match; "/groups" itself or
        // "/groups?$filter=…" does not.
        return path.StartsWith("/groups/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// SyncGroupsAsync simply returns when no group token is available, but this helper turns a
    /// missing token into a Forbidden GraphException, so the callers' Forbidden handlers treat it
    /// like a refused request.
    /// </summary>
    private static async Task<string> GroupTokenAsync(SyncContext ctx, CancellationToken ct) =>
        await GraphAuth.TryGetGroupTokenAsync(ctx.Account, ctx.Session.Settings, ct).ConfigureAwait(false)
        ?? throw new GraphException(HttpStatusCode.Forbidden, L.T(
            "Für Gruppenpostfächer fehlt die Zustimmung des Administrators (Group.ReadWrite.All)."));

    /// <summary>
    /// One setting key per account and group, e.g. account "a1" and group "g7" give
    /// "graphgroup:a1:g7".
    /// </summary>
    private static string GroupStateKey(string accountId, string groupId) => "graphgroup:" + accountId + ":" + groupId;

    /// <summary>The mailbox a folder belongs to; empty for the account's own mailbox or an unknown folder.</summary>
    private static async Task<string> MailboxOfFolderAsync(IMailStore store, string folderId) =>
        folderId.Length == 0 ? string.Empty
        : (await store.GetAsync<FolderItem>(Collections.Folders, folderId).ConfigureAwait(false))?.Mailbox ?? string.Empty;

    // ------------------------------------------------------ Postfachsuche

    /// <summary>Sucht stündlich die Postfächer, auf die das Konto zugreifen darf.</summary>
    private static async Task DiscoverMailboxesAsync(SyncContext ctx, CancellationToken ct)
    {
        // The throttle state is kept per account id in the settings store.
        var key = "graphdiscover:" + ctx.Account.Id;
        var state = await ctx.Store.GetSettingAsync<DiscoverState>(key).ConfigureAwait(false);
        // Returns without any request while less than DiscoverInterval has passed since the last
        // recorded check.
        if (DateTime.UtcNow - state.CheckedUtc < DiscoverInterval) return;
        // Recorded before the search, so a failing search is not repeated on every round.
        state.CheckedUtc = DateTime.UtcNow;
        await ctx.Store.SetSettingAsync(key, state).ConfigureAwait(false);
        // Errors from the search, such as Forbidden for missing directory consent, reach the
        // caller, but the check time is already saved, so the next try waits a full interval.
        await DiscoverMailboxesNowAsync(ctx.Session, ctx.Account, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Sucht im Verzeichnis (User.ReadBasic.All, Zustimmung des Administrators) die Postfächer,
    /// deren Posteingang das Konto lesen darf, und speichert sie als gefundene Postfächer.
    /// Postfächer ohne aktives Benutzerkonto gelten als freigegebene Postfächer.
    /// </summary>
    public static async Task<List<string>> DiscoverMailboxesNowAsync(ProfileSession session, MailAccount account, CancellationToken ct)
    {
        var settings = session.Settings;
        // Without the directory token, the method fails with Forbidden before it sends any
        // request.
        var directoryToken = await GraphAuth.TryGetDirectoryTokenAsync(account, settings, ct).ConfigureAwait(false)
            ?? throw new GraphException(HttpStatusCode.Forbidden, L.T(
                "Für die Postfachsuche fehlt die Zustimmung des Administrators zum Verzeichniszugriff (User.ReadBasic.All)."));
        // Two clients: the directory listing uses the fixed directory token, and the inbox probes
        // use the account's normal mail token, fetched through GraphAuth for each request.
        var directory = new GraphHttp(_ => Task.FromResult<string?>(directoryToken));
        var mail = new GraphHttp(c => GraphAuth.GetTokenAsync(account, settings, c)!);
        // Only mail and accountEnabled are selected, with 999 users per page.
        var users = await directory.GetAllAsync("/users?$select=mail,accountEnabled&$top=999", ct, 5000).ConfigureAwait(false);
        var found = new List<string>();
        var sharedType = new List<string>();
        foreach (var user in users)
        {
            ct.ThrowIfCancellationRequested();
            // Addresses are trimmed and lowercased, so the stored lists stay comparable. Users
            // without a mail value become empty and are skipped by the next line, as is the
            // account's own address.
            var address = Str(user, "mail").Trim().ToLowerInvariant();
            if (address.Length == 0 || address.Equals(account.EmailAddress, StringComparison.OrdinalIgnoreCase)) continue;
            try
            {
                // A probe: only the inbox id is requested, and the response is disposed unread.
                // Success alone counts as read access.
                using var _ = await mail.GetAsync("/users/" + Escape(address) + "/mailFolders/inbox?$select=id", ct).ConfigureAwait(false);
            }
            catch (GraphException ex) when (ex.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound
                                               or HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized)
            {
                // These four statuses mean no access to that mailbox. Any other GraphException
                // ends the whole search before the account lists are touched.
                continue; // kein Zugriff
            }
            found.Add(address);
            // Only an explicit accountEnabled of false marks a mailbox as shared; a missing
            // property or true does not.
            if (user.TryGetProperty("accountEnabled", out var enabled) && enabled.ValueKind == JsonValueKind.False)
                sharedType.Add(address);
        }
        account.DiscoveredMailboxes = found;
        account.SharedTypeMailboxes = account.SharedTypeMailboxes.Concat(sharedType)
            .Select(m => m.Trim().ToLowerInvariant()).Distinct().ToList();
        // Written into the stored account without touching ModifiedUtc, so the running worker is kept.
        if (await session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id).ConfigureAwait(false) is { } live)
        {
            // Only the two list fields are copied onto the freshly loaded record, so other fields
            // of the stored account keep their stored values rather than the caller's copy.
            live.DiscoveredMailboxes = account.DiscoveredMailboxes;
            live.SharedTypeMailboxes = account.SharedTypeMailboxes;
            await session.Store.UpsertAsync(Collections.Accounts, live).ConfigureAwait(false);
        }
        // The result is returned even when no stored account exists to update.
        return found;
    }

    /// <summary>Übernimmt die weiteren Adressen des Postfachs (proxyAddresses) als gefundene Aliase.</summary>
    private static async Task DiscoverAliasesAsync(GraphHttp http, SyncContext ctx, CancellationToken ct)
    {
        List<string> aliases;
        try
        {
            // Any GraphException from this request, or from reading its result, is swallowed and
            // leaves the aliases unchanged.
            using var doc = await http.GetAsync("/me?$select=mail,proxyAddresses", ct).ConfigureAwait(false);
            aliases = Strings(doc.RootElement, "proxyAddresses")
                .Where(a => a.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
                .Select(a => a[5..].Trim().ToLowerInvariant())
                .Where(a => a.Contains('@') && !a.Equals(ctx.Account.EmailAddress, StringComparison.OrdinalIgnoreCase))
                .Distinct().OrderBy(a => a, StringComparer.Ordinal).ToList();
        }
        catch (GraphException) { return; }
        // The comparison depends on order; the ordinal sort keeps it stable, so an unchanged alias
        // set causes no store write.
        if (aliases.SequenceEqual(ctx.Account.DiscoveredAliases)) return;
        ctx.Account.DiscoveredAliases = aliases;
        // As with mailbox discovery, only the alias field is written into the stored record.
        if (await ctx.Store.GetAsync<MailAccount>(Collections.Accounts, ctx.Account.Id).ConfigureAwait(false) is { } live)
        {
            live.DiscoveredAliases = aliases;
            await ctx.Store.UpsertAsync(Collections.Accounts, live).ConfigureAwait(false);
        }
    }

    // ------------------------------------------- Postfächer anderer Benutzer

    /// <summary>
    /// Ordnerlisten der synchronisierten fremden Postfächer, je unter einem eigenen Wurzelordner;
    /// Ordner von Postfächern, die nicht mehr synchronisiert werden, werden entfernt.
    /// </summary>
    private static async Task<Dictionary<string, List<FolderItem>>> SyncSharedFolderListsAsync(GraphHttp http, SyncContext ctx,
        Dictionary<string, (int Total, int Unread)> serverCounts, CancellationToken ct)
    {
        var store = ctx.Store;
        // Mailbox keys ignore case, matching the case-insensitive comparison used to find removed
        // mailboxes.
        var result = new Dictionary<string, List<FolderItem>>(StringComparer.OrdinalIgnoreCase);
        var mailboxes = SyncedMailboxes(ctx);
        // Only mail folders are considered; folders of other kinds are neither deleted nor reused
        // here.
        var local = (await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false)).Where(f => f.Kind == FolderKind.Mail).ToList();
        // A folder that belongs to another user's mailbox (non-empty Mailbox, not a group) that is
        // no longer synced loses its content and then its record. Removing it from local keeps
        // EnsureFolderAsync from finding it again.
        foreach (var gone in local.Where(f => f.Mailbox.Length > 0 && !IsGroupMailbox(f.Mailbox)
                     && !mailboxes.Contains(f.Mailbox, StringComparer.OrdinalIgnoreCase)).ToList())
        {
            await ImapConnector.DeleteFolderContentAsync(store, gone).ConfigureAwait(false);
            await store.DeleteAsync(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
            local.Remove(gone);
        }
        foreach (var mailbox in mailboxes)
        {
            ct.ThrowIfCancellationRequested();
            var changed = new List<FolderItem>();
            // One root folder per mailbox, with remote id SharedRootPrefix plus the address and
            // the address as its name. EnsureFolderAsync may already have put it into changed,
            // hence the Contains check below.
            var root = await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Mail, SharedRootPrefix + mailbox,
                mailbox, 0, changed, mailbox).ConfigureAwait(false);
            // The root is only a container: it is never synced and is sorted at 1000, ahead of the
            // group container at 1001. It is rewritten only when either value differs.
            if (!root.NoSync || root.SortOrder != 1000)
            {
                root.NoSync = true;
                root.SortOrder = 1000;
                if (!changed.Contains(root)) changed.Add(root);
            }
            // The root is stored before the mailbox's folders are synced beneath root.Id.
            await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
            try
            {
                // On Forbidden or NotFound the mailbox is only logged and gets no entry in the
                // result, so SyncSharedMessagesAsync skips it. Other errors end the whole loop.
                result[mailbox] = await SyncMailFoldersAsync(http, ctx, mailbox, root.Id, serverCounts, ct).ConfigureAwait(false);
            }
            catch (GraphException ex) when (ex.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
            {
                Log.Info($"Microsoft 365 {ctx.Account.EmailAddress}: kein Zugriff auf das Postfach {mailbox}: {ex.Message}");
            }
        }
        return result;
    }

    /// <summary>Nachrichten der Ordner fremder Postfächer, nach denselben Regeln wie die eigenen.</summary>
    private static async Task SyncSharedMessagesAsync(GraphHttp http, SyncContext ctx,
        Dictionary<string, List<FolderItem>> sharedFolders, Dictionary<string, (int Total, int Unread)> serverCounts,
        bool full, CancellationToken ct)
    {
        foreach (var (mailbox, folders) in sharedFolders)
        {
            // Folders marked NoSync, including the roots, are skipped. The rest go by
            // FolderNames.Order of their special kind, then by name.
            foreach (var folder in folders.Where(f => !f.NoSync).OrderBy(f => FolderNames.Order(f.Special)).ThenBy(f => f.Name))
            {
                ct.ThrowIfCancellationRequested();
                await ctx.CheckpointAsync(ct).ConfigureAwait(false);
                try
                {
                    // Unless this is a full pass, NeedsMessageSync decides from the server counts
                    // whether the folder needs a message sync.
                    if (NeedsMessageSync(folder, serverCounts, full))
                    {
                        ctx.Report(ctx.Account.DisplayName + ": " + FormatWithMailbox(folder.Name, mailbox));
                        await SyncMessagesAsync(http, folder, ctx, ct, serverCounts).ConfigureAwait(false);
                    }
                    // A full pass also reconciles every folder, passing the server count when one
                    // is known and null otherwise.
                    if (full)
                        await ReconcileFolderAsync(http, folder, ctx,
                            serverCounts.TryGetValue(folder.Id, out var count) ? count : null, ct).ConfigureAwait(false);
                }
                catch (GraphException ex) when (ex.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
                {
                    // An access error in one folder is logged, and the loop goes on with the next
                    // folder.
                    Log.Info($"Microsoft 365 {ctx.Account.EmailAddress}: {mailbox}/{folder.Name}: {ex.Message}");
                }
            }
        }
    }

    // ------------------------------------------------------------- Gruppen

    /// <summary>Remote id and mailbox of the "Gruppen" container above the group folders.</summary>
    public const string GroupRoot = GroupPrefix;

    /// <summary>
    /// Microsoft-365-Gruppen des Benutzers unter dem Bereich „Gruppen“: je Gruppe ein Ordner mit
    /// den Unterhaltungen und, wenn Termine abgeglichen werden, der Gruppenkalender. Ohne
    /// Zustimmung für Gruppen geschieht nichts.
    /// </summary>
    private static async Task SyncGroupsAsync(GraphHttp http, SyncContext ctx, CancellationToken ct)
    {
        var token = await GraphAuth.TryGetGroupTokenAsync(ctx.Account, ctx.Session.Settings, ct).ConfigureAwait(false);
        // Without group consent, nothing happens, not even the cleanup below, so previously synced
        // group folders stay as they are.
        if (token is null) return;
        var membership = new GraphHttp(_ => Task.FromResult<string?>(token));
        // Only groups whose groupTypes contain "Unified" are kept, which excludes security and
        // distribution groups.
        var groups = (await membership.GetAllAsync("/me/memberOf/microsoft.graph.group?$select=id,displayName,mail,groupTypes&$top=100",
                ct, 1000).ConfigureAwait(false))
            .Where(g => Strings(g, "groupTypes").Contains("Unified")).ToList();
        var store = ctx.Store;
        var local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        // The group folders still valid are collected by their Mailbox value. GroupRoot joins the
        // set only when groups exist, so with none left the container is deleted too.
        var ids = groups.Select(g => GroupPrefix + Str(g, "id")).ToHashSet(StringComparer.Ordinal);
        if (groups.Count > 0) ids.Add(GroupRoot);
        // Deletion depends on the kind: mail folders lose their messages, and calendar folders
        // lose their events in the Events collection, before the folder record goes.
        foreach (var gone in local.Where(f => IsGroupMailbox(f.Mailbox) && !ids.Contains(f.Mailbox)).ToList())
        {
            if (gone.Kind == FolderKind.Mail)
                await ImapConnector.DeleteFolderContentAsync(store, gone).ConfigureAwait(false);
            else if (gone.Kind == FolderKind.Calendar)
                await store.DeleteManyAsync(Collections.Events, StoreQuery.By("FolderId", gone.Id), gone.Id).ConfigureAwait(false);
            await store.DeleteAsync(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
            local.Remove(gone);
        }
        // With no groups, only the cleanup runs and no container is created.
        if (groups.Count == 0) return;
        var changed = new List<FolderItem>();
        // The container is a local mail folder whose remote id and mailbox are both GroupRoot,
        // sorted at 1001 and never synced itself.
        var container = await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Mail, GroupRoot, L.T("Gruppen"), 0, changed, GroupRoot)
            .ConfigureAwait(false);
        if (!container.NoSync || container.SortOrder != 1001)
        {
            container.NoSync = true;
            container.SortOrder = 1001;
            if (!changed.Contains(container)) changed.Add(container);
        }
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
        // One calendar range from OfflineWindow is computed for all groups.
        var (from, to) = OfflineWindow.CalendarRange(ctx.Account, DateTime.UtcNow);
        foreach (var group in groups)
        {
            ct.ThrowIfCancellationRequested();
            var mailbox = GroupPrefix + Str(group, "id");
            var name = Str(group, "displayName");
            // A new change list for each group, so every upsert writes only that group's folders.
            changed = [];
            var folder = await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Mail, mailbox, name, 0, changed, mailbox)
                .ConfigureAwait(false);
            // The group folder is moved under the container whenever it is elsewhere, for example
            // after being created at top level.
            if (folder.ParentId != container.Id)
            {
                folder.ParentId = container.Id;
                if (!changed.Contains(folder)) changed.Add(folder);
            }
            // A group has one calendar, addressed through /groups/{id}/calendar (see CalendarPath).
            var calendar = ctx.SkipPim ? null : await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Calendar, mailbox,
                L.T("Kalender ({0})", name), 0, changed, mailbox).ConfigureAwait(false);
            // The mail folder and the calendar of a group share the same Mailbox and remote id and
            // differ only in kind. With SkipPim, no calendar is ensured or synced.
            await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
            try
            {
                ctx.Report(L.T("{0}: Gruppe {1}", ctx.Account.DisplayName, name));
                var groupMail = Str(group, "mail");
                // The group's address is passed only when Graph returned one; otherwise null is
                // passed.
                await SyncGroupThreadsAsync(http, ctx, folder, groupMail.Length > 0 ? groupMail : null, name, ct).ConfigureAwait(false);
                if (calendar is not null) await SyncEventsAsync(http, ctx, calendar, from, to, false, ct).ConfigureAwait(false);
            }
            catch (GraphException ex) when (ex.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
            {
                // An access error for one group is logged, and the next group is still synced.
                Log.Info($"Microsoft 365 {ctx.Account.EmailAddress}: Gruppe {name}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Termin-Suche über die Exchange-Suche von Graph: die Treffer der angegebenen Kalender werden
    /// als bei Bedarf geladene Ereignisse gespeichert. Liefert ihre Ids und ob es weitere gibt.
    /// </summary>
    public async Task<(List<string> JsonEintraege, bool More)> SearchEventsAsync(string text, IReadOnlyList<FolderItem> calendars,
        int max, SyncContext ctx, CancellationToken ct)
    {
        var http = Http(ctx);
        var found = new List<(FolderItem Calendar, JsonElement Event)>();
        // Calendars without a remote id cannot be queried and are left out.
        var searchable = calendars.Where(c => c.RemoteId is not null).ToList();
        // The search index covers the own mailbox only; calendars of other mailboxes and groups are scanned.
        var more = await SearchIndexAsync(http, searchable.Where(c => c.Mailbox.Length == 0).ToList(), text, max, found, ct)
            .ConfigureAwait(false);
        // Calendars of other mailboxes and groups are scanned one at a time. For example, with max
        // 20 and 20 index hits, the first loop pass stops and reports more.
        foreach (var calendar in searchable.Where(c => c.Mailbox.Length > 0))
        {
            // Once more results are known to exist or the limit is reached, the scan stops and
            // flags more.
            if (more || found.Count >= max) { more = true; break; }
            // Each scan sets more anew. A calendar that is refused or missing adds nothing and
            // leaves more unchanged.
            try { more = await ScanEventsAsync(http, calendar, text, max, found, ct).ConfigureAwait(false); }
            catch (GraphException e) when (e.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound) { }
        }
        var ids = new List<string>();
        // Hits are saved per calendar, so each batch is matched against that calendar's existing
        // events.
        foreach (var hits in found.GroupBy(f => f.Calendar))
        {
            var existing = await ExistingEventsAsync(ctx.Store, hits.Key).ConfigureAwait(false);
            // The ids returned are those SaveEventsAsync reports as saved, across all calendars.
            var (saved, _) = await SaveEventsAsync(ctx, hits.Key, hits.Select(h => h.Event), existing, true, DateTime.UtcNow)
                .ConfigureAwait(false);
            ids.AddRange(saved);
        }
        return (ids, more);
    }

    // ----------------------------------------------------------- Erinnerungen

    /// <summary>
    /// Übernimmt den Erinnerungsstand des Servers (reminderView) für die eigenen Kalender: eine
    /// später als vorgesehen fällige Erinnerung ist zurückgestellt, eine fällige, die der Server
    /// nicht mehr meldet, wurde verworfen.
    /// </summary>
    private static async Task SyncReminderStateAsync(GraphHttp http, SyncContext ctx, List<FolderItem> folders, CancellationToken ct)
    {
        var now = DateTime.UtcNow;
        // Only reminders for events starting within one day before or after now are considered.
        var from = now.AddDays(-1);
        var to = now.AddDays(1);
        List<JsonElement> reminders;
        try
        {
            // The window bounds are sent in invariant culture without a zone suffix. Any
            // GraphException skips the whole update.
            reminders = await http.GetAllAsync(
                $"/me/reminderView(startDateTime='{from.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)}'," +
                $"endDateTime='{to.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)}')", ct, 1000).ConfigureAwait(false);
        }
        catch (GraphException) { return; }
        // Maps the event id to the server's fire time; reminders without a readable fire time are
        // ignored.
        var fireTimes = new Dictionary<string, DateTime>();
        foreach (var r in reminders)
            if (ZoneDate(r, "reminderFireTime") is { } fire)
                fireTimes[Str(r, "eventId")] = fire;
        var changed = new List<CalendarEvent>();
        foreach (var folder in folders)
        {
            foreach (var ev in (await ExistingEventsAsync(ctx.Store, folder).ConfigureAwait(false)).Values)
            {
                // Events without a reminder, or starting outside the queried window, are skipped,
                // because the server list says nothing about them.
                if (ev.ReminderMinutes is not { } minutes || ev.StartUtc < from || ev.StartUtc > to) continue;
                // The planned fire time: a start of 10:00 with 15 minutes gives a due time of
                // 09:45.
                var due = ev.StartUtc.AddMinutes(-minutes);
                if (fireTimes.TryGetValue(ev.RemoteId!, out var fire))
                {
                    // Fires later than planned: snoozed on another device.
                    if (fire > due.AddMinutes(1) && ev.SnoozedUntilUtc != fire)
                    {
                        // One minute of tolerance: a fire time of 09:46 is not later than 09:45
                        // plus one minute, but 09:50 is, and then the event counts as snoozed
                        // until 09:50. It is written only when the value differs.
                        ev.SnoozedUntilUtc = fire;
                        changed.Add(ev);
                    }
                }
                else if (due <= now && (ev.ReminderDismissedUntilUtc is not { } dismissed || dismissed < ev.StartUtc))
                {
                    // A reminder that is already due but no longer listed by the server counts as
                    // dismissed up to the event's start, and any snooze is cleared. An event
                    // already dismissed at or after its start is left as it is.
                    ev.ReminderDismissedUntilUtc = ev.StartUtc;
                    ev.SnoozedUntilUtc = null;
                    changed.Add(ev);
                }
            }
        }
        // All changes are stored in one batch, and only if there are any.
        if (changed.Count > 0) await ctx.Store.UpsertManyAsync(Collections.Events, changed).ConfigureAwait(false);
    }
}
