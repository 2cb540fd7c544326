/*
 * Mirrors Microsoft Graph contacts and To Do tasks into the local store, and converts contacts
 * between Graph JSON and ContactItem. Each sync first ensures a local FolderItem for every remote
 * folder or list, saves changed folders in one batch and removes folders that are gone remotely.
 * It then fetches each folder's items and compares them by change key with stored items keyed by
 * RemoteId, upserting or deleting as needed. Items in ctx.ItemsWithPendingChanges are skipped for
 * both update and delete, so local edits awaiting upload are not overwritten.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;
using MimeKit.Tnef;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
///     Microsoft Graph: mail, calendar, contacts and tasks.
/// </summary>
public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>Syncs the address book: one source per contact folder.</summary>
    private static async Task SyncContactsAsync(GraphHttp http, SyncContext ctx, string mailbox,
        CancellationToken ct)
    {
        var store = ctx.Store;
        var root = Root(mailbox);
        var remoteFolders = await http
            .GetAllAsync(root + "/contactFolders?$top=100&$select=id,displayName", ct, 100000)
            .ConfigureAwait(false);
        var local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        var changed = new List<FolderItem>();
        var sources = new List<(FolderItem folder, string url)>();
        // The default contacts folder is added first under the fixed remote id "default" and is
        // read from the mailbox's top-level /contacts endpoint; it never appears in remoteFolders.
        sources.Add((await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Contacts, "default",
            FormatWithMailbox("Kontakte", mailbox), 0, changed, mailbox).ConfigureAwait(false),
            root + "/contacts?$top=500&$select=" + ContactSelect));

        foreach (var f in remoteFolders)
            sources.Add((await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Contacts,
                Str(f, "id"), FormatWithMailbox(Str(f, "displayName"), mailbox), 0, changed, mailbox).ConfigureAwait(false),
                root + $"/contactFolders/{Escape(Str(f, "id"))}/contacts?$top=500&$select=" + ContactSelect));

        // Folders are saved before the per-folder loop, so every FolderItem in sources is stored
        // before its contacts reference folder.Id.
        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
        // "default" is added by hand because Graph does not list it among contactFolders; without
        // it RemoveMissingFoldersAsync would remove the default folder on every sync.
        var remoteIds = new HashSet<string>(remoteFolders.Select(f => Str(f, "id"))) { "default" };
        await RemoveMissingFoldersAsync<ContactItem>(store, local, FolderKind.Contacts, remoteIds,
            Collections.Contacts, mailbox).ConfigureAwait(false);

        foreach (var (folder, url) in sources)
        {
            ct.ThrowIfCancellationRequested();
            var contacts = await http.GetAllAsync(url, ct, 100000).ConfigureAwait(false);
            // Stored contacts without a RemoteId are left out. Rows sharing one RemoteId collapse
            // to the first, so the extra rows are neither updated nor deleted by this loop.
            var existing = (await store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.By("FolderId", folder.Id))
                .ConfigureAwait(false)).Where(c => c.RemoteId != null).GroupBy(c => c.RemoteId!)
                .ToDictionary(g => g.Key, g => g.First());
            var upserts = new List<ContactItem>();
            var seen = new HashSet<string>();
            foreach (var c in contacts)
            {
                var id = Str(c, "id");
                // The id is marked seen before the skip checks, so an unchanged or locally pending
                // contact still counts as present and escapes the deletion pass below.
                seen.Add(id);
                existing.TryGetValue(id, out var item);
                // Example: a stored contact with changeKey "A" and a remote one with "A" is
                // skipped. With remote "B" it is re-read by ApplyContact and upserted, keeping its
                // local Id.
                if (item != null && (item.RemoteChangeKey == Str(c, "changeKey") ||
                                     ctx.ItemsWithPendingChanges.Contains(item.Id))) continue;
                item ??= new ContactItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = id };
                ApplyContact(item, c);
                upserts.Add(item);
            }

            await store.UpsertManyAsync(Collections.Contacts, upserts).ConfigureAwait(false);
            // Deletes only stored contacts whose RemoteId did not come back in this folder's
            // listing and which have no pending local change.
            foreach (var (id, item) in existing)
                if (!seen.Contains(id) && !ctx.ItemsWithPendingChanges.Contains(item.Id))
                    await store.DeleteAsync<ContactItem>(Collections.Contacts, item.Id, folder.Id)
                        .ConfigureAwait(false);
        }
    }

    private static PostalAddress Postal(JsonElement e, string name)
    {
        // A missing or non-object address yields an empty PostalAddress rather than null, so
        // callers can read its fields without checks.
        if (!e.TryGetProperty(name, out var a) || a.ValueKind != JsonValueKind.Object)
            return new PostalAddress();
        return new PostalAddress
        {
            Street = Str(a, "street"), City = Str(a, "city"), State = Str(a, "state"),
            PostalCode = Str(a, "postalCode"), Country = Str(a, "countryOrRegion")
        };
    }

    private static JsonObject PostalJson(PostalAddress a) => new()
    {
        ["street"] = a.Street, ["city"] = a.City, ["state"] = a.State,
        ["postalCode"] = a.PostalCode, ["countryOrRegion"] = a.Country
    };

    private static void ApplyContact(ContactItem item, JsonElement c)
    {
        item.RemoteChangeKey = Str(c, "changeKey");
        item.Title = Str(c, "title");
        item.GivenName = Str(c, "givenName");
        item.MiddleName = Str(c, "middleName");
        item.Surname = Str(c, "surname");
        item.Suffix = Str(c, "generation");
        item.DisplayName = Str(c, "displayName");
        item.Nickname = Str(c, "nickName");
        item.Company = Str(c, "companyName");
        item.Department = Str(c, "department");
        item.JobTitle = Str(c, "jobTitle");
        // Only the address of each entry is kept; entries with an empty address are dropped and
        // display names are discarded.
        item.Emails = c.TryGetProperty("emailAddresses", out var e) && e.ValueKind == JsonValueKind.Array
            ? e.EnumerateArray().Select(x => Str(x, "address")).Where(x => x.Length > 0).ToList()
            : new List<string>();
        // Graph sends phone arrays but the item holds one business and one home number, so only
        // the first is taken; an empty array gives an empty string.
        item.BusinessPhone = Strings(c, "businessPhones").FirstOrDefault() ?? string.Empty;
        item.HomePhone = Strings(c, "homePhones").FirstOrDefault() ?? string.Empty;
        item.MobilePhone = Str(c, "mobilePhone");
        item.BusinessAddress = Postal(c, "businessAddress");
        item.HomeAddress = Postal(c, "homeAddress");
        item.WebPage = Str(c, "businessHomePage");
        item.Birthday = Date(c, "birthday");
        item.Notes = Str(c, "personalNotes");
        item.Categories = Strings(c, "categories");
        // ModifiedUtc records the local sync time, not the server's modification time.
        item.ModifiedUtc = DateTime.UtcNow;
    }

    private static JsonObject ContactJson(ContactItem c)
    {
        // displayName is written from FileAs, not DisplayName. At most three non-empty emails are
        // sent, each named with FileAs, and blank phones become empty arrays. A birthday is sent
        // as midnight UTC, so 1990-05-14 becomes "1990-05-14T00:00:00Z", or null when unset.
        var o = new JsonObject
        {
            ["title"] = c.Title, ["givenName"] = c.GivenName, ["middleName"] = c.MiddleName,
            ["surname"] = c.Surname, ["generation"] = c.Suffix, ["displayName"] = c.FileAs,
            ["nickName"] = c.Nickname, ["companyName"] = c.Company, ["department"] = c.Department,
            ["jobTitle"] = c.JobTitle,
            ["emailAddresses"] = new JsonArray(c.Emails.Where(e => e.Length > 0).Take(3)
                .Select(e => (JsonNode)new JsonObject { ["address"] = e, ["name"] = c.FileAs }).ToArray()),
            ["businessPhones"] =
                StringArray(string.IsNullOrWhiteSpace(c.BusinessPhone) ? Array.Empty<string>() : [c.BusinessPhone]),
            ["homePhones"] =
                StringArray(string.IsNullOrWhiteSpace(c.HomePhone) ? Array.Empty<string>() : [c.HomePhone]),
            ["mobilePhone"] = c.MobilePhone,
            ["businessAddress"] = PostalJson(c.BusinessAddress), ["homeAddress"] = PostalJson(c.HomeAddress),
            ["businessHomePage"] = c.WebPage,
            ["birthday"] = c.Birthday.HasValue
                ? c.Birthday.Value.ToString("yyyy-MM-dd'T'00:00:00'Z'", CultureInfo.InvariantCulture)
                : null,
            ["personalNotes"] = c.Notes,
            ["categories"] = StringArray(c.Categories)
        };
        return o;
    }

    /// <summary>
    /// Reads To Do lists from the /me endpoint, so unlike contacts this takes no mailbox.
    /// </summary>
    private static async Task SyncTasksAsync(GraphHttp http, SyncContext ctx, CancellationToken ct)
    {
        var store = ctx.Store;
        var local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        List<JsonElement> lists;
        try
        {
            // A Forbidden or NotFound response ends task sync without touching local task folders;
            // other errors propagate.
            lists = await http.GetAllAsync("/me/todo/lists", ct, 100000).ConfigureAwait(false);
        }
        catch (GraphException ge) when (ge.Status is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
        {
            return; // no Microsoft To Do access
        }

        var changed = new List<FolderItem>();
        var folders = new List<FolderItem>();
        var flaggedListIds = new HashSet<string>();
        foreach (var l in lists)
        {
            var wellknown = Str(l, "wellknownListName");
            // Well-known lists get fixed local names; any other list uses the server's
            // displayName.
            var name = wellknown switch
            {
                "defaultList" => "Aufgaben",
                "flaggedEmails" => "Gekennzeichnete E-Mails",
                _ => Str(l, "displayName")
            };
            var folder = await EnsureFolderAsync(store, local, ctx.Account, FolderKind.Tasks,
                Str(l, "id"), name, 0, changed).ConfigureAwait(false);
            folders.Add(folder);
            // flaggedListIds holds local folder Ids, not remote list ids, matching the folder.Id
            // lookups later.
            if (wellknown == "flaggedEmails") flaggedListIds.Add(folder.Id);
        }

        await store.UpsertManyAsync(Collections.Folders, changed).ConfigureAwait(false);
        // Local task folders whose remote id is absent from the fetched lists are removed.
        await RemoveMissingFoldersAsync<TaskItem>(store, local, FolderKind.Tasks,
            new HashSet<string>(lists.Select(l => Str(l, "id"))), Collections.Tasks).ConfigureAwait(false);

        foreach (var folder in folders)
        {
            ct.ThrowIfCancellationRequested();
            // The Flagged-Mail list carries linked resources; expand them to find the mail.
            var expand = flaggedListIds.Contains(folder.Id) ? "&$expand=linkedResources" : string.Empty;
            var tasks = await http.GetAllAsync(
                "/me/todo/lists/" + Escape(folder.RemoteId) + "/tasks?$top=200" + expand,
                ct, 100000).ConfigureAwait(false);
            var existing = (await store.QueryAsync<TaskItem>(Collections.Tasks, StoreQuery.By("FolderId", folder.Id))
                .ConfigureAwait(false)).Where(t => t.RemoteId != null).GroupBy(t => t.RemoteId!)
                .ToDictionary(g => g.Key, g => g.First());
            // The list returned here is what gets compared and marked seen. Any task absent from
            // it counts as unseen, so its stored row falls to the deletion pass unless it has
            // pending changes.
            tasks = await RemoveSeriesDuplicatesAsync(http, ctx, folder, tasks, existing, ct).ConfigureAwait(false);

            var upserts = new List<TaskItem>();
            var seen = new HashSet<string>();
            foreach (var t in tasks)
            {
                var id = Str(t, "id");
                seen.Add(id);
                existing.TryGetValue(id, out var item);
                // lastModifiedDateTime serves as the change key; a stored task with the same
                // value, or one with pending changes, is skipped.
                var changeKey = Str(t, "lastModifiedDateTime");
                if (item != null && (item.RemoteChangeKey == changeKey ||
                                     ctx.ItemsWithPendingChanges.Contains(item.Id))) continue;
                item ??= new TaskItem { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = id };
                item.RemoteChangeKey = changeKey;
                item.Subject = Str(t, "title");
                // A missing body gives empty text; otherwise the body content is converted to
                // plain text.
                item.Body = t.TryGetProperty("body", out var body) ? HtmlUtil.ToText(Str(body, "content")) : string.Empty;
                // An unknown or missing status maps to NotStarted.
                item.Status = Str(t, "status") switch
                {
                    "inProgress" => TaskState.InProgress,
                    "completed" => TaskState.Completed,
                    "waitingOnOthers" => TaskState.Waiting,
                    "deferred" => TaskState.Deferred,
                    _ => TaskState.NotStarted
                };
                // Only Completed overwrites PercentComplete; other states keep the stored value.
                item.PercentComplete = item.Status == TaskState.Completed ? BodiesPerRound : item.PercentComplete;
                item.Importance = Str(t, "importance") switch
                {
                    "high" => Importance.High,
                    "low" => Importance.Low,
                    _ => Importance.Normal
                };
                // Due and start dates keep only the date part, while CompletedUtc keeps the full
                // value.
                item.DueDate = ZoneDate(t, "dueDateTime")?.Date;
                item.StartDate = ZoneDate(t, "startDateTime")?.Date;
                item.CompletedUtc = ZoneDate(t, "completedDateTime");
                // A reminder time is passed only when isReminderOn is true; otherwise null goes to
                // TaskRules.
                TaskRules.ApplyServerReminder(item, Bool(t, "isReminderOn") ? ZoneDate(t, "reminderDateTime") : null);
                item.Categories = Strings(t, "categories");
                item.Recurrence = ParseRecurrence(t);
                // The linked mail is looked up only for the flagged list and only while no link is
                // stored, so a found link is kept on later updates.
                if (flaggedListIds.Contains(folder.Id) && item.LinkedMailId.Length == 0)
                    item.LinkedMailId = await LinkedMailIdAsync(store, ctx.Account.Id, t).ConfigureAwait(false);
                item.ModifiedUtc = DateTime.UtcNow;
                upserts.Add(item);
            }

            await store.UpsertManyAsync(Collections.Tasks, upserts).ConfigureAwait(false);
            // Uses the same deletion rule as contacts: unseen and not pending.
            foreach (var (id, item) in existing)
                if (!seen.Contains(id) && !ctx.ItemsWithPendingChanges.Contains(item.Id))
                    await store.DeleteAsync<TaskItem>(Collections.Tasks, item.Id, folder.Id)
                        .ConfigureAwait(false);
        }
    }
}
