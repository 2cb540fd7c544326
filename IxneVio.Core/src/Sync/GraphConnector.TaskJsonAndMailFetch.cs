/*
 * Handles the Microsoft To-Do task JSON, the mailbox auto-reply setting and several mail fetches
 * for the Graph connector, all through the GraphHttp client and the store held by SyncContext.
 * Task lists are cleaned of duplicate series before use: matches are deleted on the server and in
 * the local store. Tasks are written back as a full PATCH body, and Graph recurrence objects are
 * parsed back into RecurrencePattern. The mail side fetches raw MIME, pages older messages into an
 * offline-limited folder by moving its LoadedSinceUtc boundary back, searches the default folders,
 * and appends MIME as a new message.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>Kontokonnektor für Microsoft 365 über Graph: Ordner, Mails, Kontakte und Termine.</summary>
public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Returns the input tasks minus those removed as duplicates, and removes the same ids from the
    /// existing map. Ids skipped because of pending local changes stay both on the server and in
    /// the returned list.
    /// </summary>
    private static async Task<List<JsonElement>> RemoveSeriesDuplicatesAsync(GraphHttp http, SyncContext ctx,
        FolderItem folder, List<JsonElement> tasks, Dictionary<string, TaskItem> existing, CancellationToken ct)
    {
        // Each task becomes a tuple of id, title, due day, recurrence, an open flag (status other
        // than completed) and creation time in UTC. An unparsable creation time becomes
        // DateTime.MaxValue.
        var dups = TaskRules.SeriesDuplicates(tasks.Select(t =>
            (Str(t, "id"), Str(t, "title"), ZoneDate(t, "dueDateTime")?.Date, ParseRecurrence(t),
                Str(t, "status") != "completed",
                DateTime.TryParse(Str(t, "createdDateTime"), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal, out var created) ? created : DateTime.MaxValue)));
        if (dups.Count == 0)
            return tasks;
        var removed = new HashSet<string>();
        foreach (var id in dups)
        {
            // The item is null when the duplicate was never stored locally; then only the server
            // copy is deleted.
            existing.TryGetValue(id, out var item);
            if (item is not null && ctx.ItemsWithPendingChanges.Contains(item.Id))
                continue; // noch nicht gesendet: keine Server-Löschung, die lokale Arbeit geht vor
            // A 404 is swallowed, so a task already gone on the server still counts as removed.
            // Any other GraphException escapes and stops the loop, but deletions made before it
            // stay in effect.
            try { await http.SendAsync(HttpMethod.Delete, "/me/todo/lists/" + Escape(folder.RemoteId!)
                + "/tasks/" + Escape(id), null, ct).ConfigureAwait(false); }
            catch (GraphException e) when (e.Status == HttpStatusCode.NotFound) { }
            if (item is not null)
            {
                // The local copy is deleted only after the server delete succeeded or found
                // nothing. This keeps a failed request from dropping a task that still exists
                // remotely.
                await ctx.Store.DeleteAsync<TaskItem>(Collections.Tasks, item.Id, folder.Id).ConfigureAwait(false);
                existing.Remove(id);
            }
            removed.Add(id);
        }
        if (removed.Count > 0)
            Log.Info($"Aufgabenliste {folder.Name}: {removed.Count} doppelte Serie(n) entfernt.");
        return tasks.Where(t => !removed.Contains(Str(t, "id"))).ToList();
    }

    /// <summary>Verweis einer Aufgabe (linkedResources) auf die lokale Mail-ID.</summary>
    private static async Task<string> LinkedMailIdAsync(IMailStore store, string accountId, JsonElement t)
    {
        // Each link's externalId is looked up as a message RemoteId within this account, one query
        // per link. The first hit wins; no usable link or no match yields an empty string.
        if (!t.TryGetProperty("linkedResources", out var links) || links.ValueKind != JsonValueKind.Array)
            return string.Empty;
        foreach (var link in links.EnumerateArray())
        {
            var remote = Str(link, "externalId");
            if (remote.Length == 0)
                continue;
            var mail = (await store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("RemoteId", remote)
                .Where("AccountId", accountId).Limit(1)).ConfigureAwait(false)).FirstOrDefault();
            if (mail is not null)
                return mail.Id;
        }
        return string.Empty;
    }

    /// <summary>To-Do-Aufgabe als Graph-JSON (PATCH: alle Felder; ohne Fälligkeit muss null kommen – Graph bietet nur diesen Weg).</summary>
    private static JsonObject TaskJson(TaskItem t)
    {
        // Status values without their own case, including NotStarted, are sent as notStarted.
        // Importance values other than High and Low are sent as normal. The reminder flag is true
        // only when ReminderUtc is set and the reminder has not been dismissed. Missing due and
        // start dates are written as JSON null rather than left out.
        var body = new JsonObject
        {
            ["title"] = t.Subject,
            ["body"] = new JsonObject { ["contentType"] = "text", ["content"] = t.Body },
            ["status"] = t.Status switch
            {
                TaskState.InProgress => "inProgress",
                TaskState.Completed => "completed",
                TaskState.Waiting => "waitingOnOthers",
                TaskState.Deferred => "deferred",
                _ => "notStarted",
            },
            ["importance"] = t.Importance switch
            {
                Importance.High => "high",
                Importance.Low => "low",
                _ => "normal",
            },
            ["categories"] = StringArray(t.Categories),
            // Erinnerung: Graph kennt Termin und Uhrzeit – Datum reicht nicht mehr.
            ["isReminderOn"] = t.ReminderUtc.HasValue && !t.ReminderDismissed,
            ["dueDateTime"] = t.DueDate is null ? null : Zone(t.DueDate.Value, true),
            ["startDateTime"] = t.StartDate is null ? null : Zone(t.StartDate.Value, true),
        };
        // reminderDateTime is added only when a reminder time exists; otherwise the key is absent
        // from the body.
        if (t.ReminderUtc is { } remindAt)
            body["reminderDateTime"] = Zone(remindAt, false);
        // Recurrence is emitted only when a due date exists, so in that case start is the due date
        // cut to midnight. For example, a due time of 15:30 gives that day at 00:00, formatted as
        // yyyy-MM-dd.
        var start = (t.DueDate ?? t.StartDate ?? DateTime.Today).Date;
        // A non-recurring task, or one without a due date, sends recurrence null.
        body["recurrence"] = t.IsRecurring && t.DueDate is not null
            ? RecurrenceJson(t.Recurrence!, start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), start)
            : null;
        return body;
    }

    /// <summary>Serienmuster eines Graph-Termins – null bei Einzeltermin oder unbekanntem Muster.</summary>
    private static RecurrencePattern? ParseRecurrence(JsonElement item)
    {
        // Without a recurrence object that contains a pattern object, the item is treated as a
        // single occurrence.
        if (!item.TryGetProperty("recurrence", out var rec) || rec.ValueKind != JsonValueKind.Object
            || !rec.TryGetProperty("pattern", out var pat) || pat.ValueKind != JsonValueKind.Object)
            return null;
        // Absolute and relative monthly and yearly types collapse to one frequency each. A
        // missing, non-integer or non-positive interval becomes 1. A missing dayOfMonth or month
        // becomes 0.
        var pattern = new RecurrencePattern
        {
            Frequency = Str(pat, "type") switch
            {
                "daily" => RecurrenceFrequency.Daily,
                "weekly" => RecurrenceFrequency.Weekly,
                "absoluteMonthly" or "relativeMonthly" => RecurrenceFrequency.Monthly,
                "absoluteYearly" or "relativeYearly" => RecurrenceFrequency.Yearly,
                _ => RecurrenceFrequency.None,
            },
            Interval = pat.TryGetProperty("interval", out var iv) && iv.TryGetInt32(out var n) && n > 0 ? n : 1,
            DayOfMonth = pat.TryGetProperty("dayOfMonth", out var dom) && dom.TryGetInt32(out var d) ? d : 0,
            Month = pat.TryGetProperty("month", out var m) && m.TryGetInt32(out var mo) ? mo : 0,
        };
        // Unknown pattern types return null, exactly like a single occurrence.
        if (pattern.Frequency == RecurrenceFrequency.None)
            return null;
        // Day names are parsed case-insensitively; unknown names are dropped and repeats removed.
        // For example, "monday", "Monday" and "funday" give just Monday.
        if (pattern.Frequency == RecurrenceFrequency.Weekly)
            pattern.DaysOfWeek = Strings(pat, "daysOfWeek")
                .Select(x => Enum.TryParse<DayOfWeek>(x, true, out var day) ? day : (DayOfWeek?)null)
                .Where(x => x.HasValue).Select(x => x!.Value).Distinct().ToList();
        // An endDate range sets EndDate to the date part with Unspecified kind. A numbered range
        // with a positive count sets Count. Any other range type, such as noEnd, leaves both
        // unset.
        if (rec.TryGetProperty("range", out var range) && range.ValueKind == JsonValueKind.Object)
        {
            if (Str(range, "type") == "endDate" && DateTime.TryParse(Str(range, "endDate"),
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                pattern.EndDate = DateTime.SpecifyKind(end.Date, DateTimeKind.Unspecified);
            else if (Str(range, "type") == "numbered" && range.TryGetProperty("numberOfOccurrences", out var num)
                     && num.TryGetInt32(out var count) && count > 0)
                pattern.Count = count;
        }
        return pattern;
    }

    /// <summary>Schlüssel der Abwesenheitseinstellung (je Konto).</summary>
    public static string AutoReplyKey(string accountId) => "autoreply:" + accountId;

    /// <summary>Liest die automatische Antwort des Kontos (<c>/me/mailboxSettings</c>) in die Einstellungen.</summary>
    private static async Task SyncAutoReplyAsync(GraphHttp http, SyncContext ctx, CancellationToken ct)
    {
        // Any GraphException leaves the stored setting untouched, not just a missing permission.
        try
        {
            using var doc = await http.GetAsync("/me/mailboxSettings/automaticRepliesSetting", ct).ConfigureAwait(false);
            var j = doc.RootElement;
            // The whole setting is replaced with a new object each time. ReadUtc records when it
            // was fetched.
            await ctx.Store.SetSettingAsync(AutoReplyKey(ctx.Account.Id), new AutoReplySettings
            {
                Status = Str(j, "status"),
                InternalMessage = Str(j, "internalReplyMessage"),
                ExternalMessage = Str(j, "externalReplyMessage"),
                ExternalAudience = Str(j, "externalAudience"),
                StartUtc = ZoneDate(j, "scheduledStartDateTime"),
                EndUtc = ZoneDate(j, "scheduledEndDateTime"),
                ReadUtc = DateTime.UtcNow,
            }).ConfigureAwait(false);
        }
        catch (GraphException) { } // ohne Berechtigung (MailboxSettings.Read) bleibt die Einstellung unverändert
    }

    /// <summary>Serverseitige Regeln über Graph ausführen.</summary>
    public Task<string> ServerRulesAsync(ServerRulesRequest request, SyncContext ctx, CancellationToken ct)
        => GraphServerRules.ExecuteAsync(Http(ctx), ctx, request, ct);

    /// <summary>
    /// Only 404 is tolerated; other failures propagate. The response is disposed without being
    /// read.
    /// </summary>
    private static async Task PatchIgnoreMissingAsync(GraphHttp http, string path, JsonObject body, CancellationToken ct)
    {
        try { using var doc = await http.SendAsync(HttpMethod.Patch, path, body, ct).ConfigureAwait(false); }
        catch (GraphException e) when (e.Status == HttpStatusCode.NotFound)
        {
            // Objekt wurde bereits an anderer Stelle gelöscht
        }
    }

    /// <summary>Erinnerungsaktion per POST; BadRequest und NotFound werden ignoriert.</summary>
    private static async Task ReminderActionAsync(GraphHttp http, string path, JsonObject? body, CancellationToken ct)
    {
        try
        {
            // POST always carries a body; an empty JSON object is used when none is given.
            using var doc = await http.SendAsync(HttpMethod.Post, path, body ?? [], ct).ConfigureAwait(false);
        }
        catch (GraphException e) when (e.Status is HttpStatusCode.BadRequest or HttpStatusCode.NotFound)
        {
            // Erinnerung bereits erledigt oder entfernt
        }
    }

    /// <summary>Rohes MIME-Dokument aus Graph; null ohne RemoteId oder bei Gruppenpostfach.</summary>
    public async Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct)
    {
        // Messages without a RemoteId exist only locally and have no server MIME to fetch.
        if (item.RemoteId is null)
            return null;
        // The mailbox is found through the message's folder; group mailboxes return null. The
        // /$value segment makes Graph return the raw MIME bytes.
        var mailbox = await MailboxOfFolderAsync(ctx.Store, item.FolderId).ConfigureAwait(false);
        if (IsGroupMailbox(mailbox)) return null;
        return await Http(ctx).GetBytesAsync(Root(mailbox) + "/messages/" + Escape(item.RemoteId) + "/$value",
            ct).ConfigureAwait(false);
    }

    /// <summary>Nächste ältere Seite eines offline begrenzten Ordners.</summary>
    public async Task<(List<MailItem> New, bool HasMore)> FetchOlderAsync(FolderItem folder, int max,
        SyncContext ctx, CancellationToken ct)
    {
        if (folder.RemoteId is null || IsGroupMailbox(folder.Mailbox))
            return ([], false); // lokaler Ordner oder Gruppenpostfach
        var http = Http(ctx);
        // The paging boundary is LoadedSinceUtc first, then CachedSinceUtc, then the context's
        // offline start.
        var before = folder.LoadedSinceUtc ?? folder.CachedSinceUtc ?? ctx.OfflineSinceUtc;
        // Filtering with le and sorting newest first returns the newest max messages at or before
        // the boundary. A message exactly at the boundary can therefore come back on the next
        // page.
        var path = $"{Root(folder.Mailbox)}/mailFolders/{Escape(folder.RemoteId)}/messages?$select={MessageSelect}" +
            MessageExpand + FormattableString.Invariant($"&$filter=receivedDateTime+le+{before:yyyy-MM-ddTHH:mm:ssZ}") +
            $"&$orderby=receivedDateTime+desc&$top={max}";
        using var doc = await http.GetAsync(path, ct).ConfigureAwait(false);
        var root = doc.RootElement;
        var items = new List<MailItem>();
        foreach (var item in root.GetProperty("value").EnumerateArray())
        {
            var m = new MailItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = Str(item, "id") };
            ApplyMessage(m, item);
            items.Add(m);
        }
        // More pages exist when Graph returns an @odata.nextLink.
        var more = root.TryGetProperty("@odata.nextLink", out _);
        // The folder is reloaded from the store so that only LoadedSinceUtc is changed on its
        // latest state. The passed folder is used if none is stored.
        var current = await ctx.Store.GetAsync<FolderItem>(Collections.Folders, folder.Id).ConfigureAwait(false)
            ?? folder;
        if (items.Count > 0)
        {
            var oldest = items.Min(i => i.ReceivedUtc);
            // If the oldest message sits exactly on the boundary, the page did not move past it,
            // so the boundary steps back one second. For example, boundary 10:00:00 with oldest
            // 10:00:00 becomes 09:59:59, which stops the same page from repeating forever.
            current.LoadedSinceUtc = oldest == before ? oldest.AddSeconds(-1) : oldest;
        }
        else current.LoadedSinceUtc = OfflineWindow.Unlimited;
        await ctx.Store.UpsertAsync(Collections.Folders, current).ConfigureAwait(false);
        return (items, more);
    }

    /// <summary>Server-Suche über Graph (<c>$search</c>) in Posteingang, Gesendet und Archiv.</summary>
    public async Task<List<MailItem>> SearchAsync(string text, IReadOnlyList<FolderItem> folders, int max,
        SyncContext ctx, CancellationToken ct)
    {
        var http = Http(ctx);
        // Loads every folder of the account to find the default search targets: Inbox, Sent and
        // Archive.
        var terms = await ctx.Store.QueryAsync<FolderItem>(Collections.Folders, StoreQuery.By(nameof(FolderItem.AccountId),
            ctx.Account.Id)).ConfigureAwait(false);
        var defaults = terms.Where(f => f.Special is SpecialFolder.Inbox or SpecialFolder.Sent or SpecialFolder.Archive).ToList();
        // Passed folders are narrowed to those three special kinds that also have a RemoteId.
        // Passing only other folders leads to no requests at all.
        var targets = folders.Count > 0 ? folders.Where(f => f.Special is SpecialFolder.Inbox or SpecialFolder.Sent
            or SpecialFolder.Archive && f.RemoteId is not null) : defaults;
        var results = new List<MailItem>();
        foreach (var folder in targets)
        {
            ct.ThrowIfCancellationRequested();
            var path = $"{Root(folder.Mailbox)}/mailFolders/{Escape(folder.RemoteId!)}/messages?$select={MessageSelect}" +
                MessageExpand;
            // Graph erlaubt $search nicht zusammen mit $orderby; die Reihenfolge sortiert das Abbild lokal.
            using var doc = await http.GetAsync(path + "&$search=" + Escape("\"" + text.Replace("\"", " ", StringComparison.Ordinal) + "\""), ct).ConfigureAwait(false);
            foreach (var item in doc.RootElement.GetProperty("value").EnumerateArray())
            {
                var message = new MailItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = Str(item, "id") };
                ApplyMessage(message, item);
                results.Add(message);
                // Reaching max returns at once, in fetch order, without the final sort.
                if (results.Count >= max)
                    return results;
            }
        }
        // Results from all folders are merged newest first.
        return results.OrderByDescending(m => m.ReceivedUtc).ToList();
    }

    /// <summary>Legt eine Nachricht per Graph im Ordner ab.</summary>
    public async Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen,
        SyncContext ctx, CancellationToken ct)
    {
        // The stored item's size is the MIME byte length, and its read flag comes from seen. The
        // returned string is whatever CreateMessageAsync yields for the new message.
        var parsed = MessageMapper.Parse(mime);
        var item = MessageMapper.CreateItem(parsed, ctx.Account.Id, folder.Id, mime.Length);
        item.IsRead = seen;
        var http = Http(ctx);
        return await CreateMessageAsync(http, folder, item, mime, ct).ConfigureAwait(false);
    }
}
