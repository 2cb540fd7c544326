/*
 * Reads and changes the profile's calendar events, contacts, tasks, notes, categories, signatures,
 * templates, citation answers, rules and reminders. Each write goes to the local store first. For
 * items of server-backed accounts, EnqueueIfRemoteAsync then adds a pending operation to the
 * session queue so the change reaches the server later. FetchEventsAsync and
 * SearchEventsOnServerAsync instead run server requests at once and merge the per-account results.
 * Several methods build on one another: deleting one occurrence becomes a save, renaming a
 * category resaves each matching item, and reminder actions reload the stored item before changing
 * it.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using System.Text.Json;
using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed class ItemService
{
    /// <summary>
    /// Source of the store, the operation queue, server requests, account helpers, the mail
    /// service, the profile and the sync coordinator used throughout the class.
    /// </summary>
    private readonly ProfileSession _session;

    /// <summary>
    /// Marker put into the Data of a DeleteEvent operation when the deletion should also cancel the
    /// meeting for its attendees.
    /// </summary>
    public const string CancelMeeting = "cancel";

    public ItemService(ProfileSession session)
    {
        _session = session;
    }

    private IMailStore Store => _session.Store;


    /// <summary>
    /// Yields the cancel marker only when all three hold: the caller asked for it, the event is a
    /// meeting, and the user is its organizer. Otherwise the operation carries an empty string.
    /// </summary>
    private static string DeleteData(CalendarEvent ev, bool cancelMeeting)
        => cancelMeeting && ev.IsMeeting && ev.MyResponse == AttendeeResponse.Organizer ? CancelMeeting : string.Empty;

    /// <summary>
    /// An account id with no stored account gives null here, and the pattern test is then false.
    /// Only the four listed kinds count as remote; any other kind, such as a local account, keeps
    /// its changes local.
    /// </summary>
    private async Task<bool> IsRemoteAsync(string accountId)
    {
        var account = await Store.GetAsync<MailAccount>(Collections.Accounts, accountId).ConfigureAwait(false);
        return account?.Kind is AccountKind.Microsoft365 or AccountKind.CalDav or AccountKind.ExchangeActiveSync or AccountKind.ExchangeEws;
    }

    /// <summary>
    /// Changes for local accounts get no queue entry. The account id is stamped on the operation
    /// here, so callers never set it themselves.
    /// </summary>
    private async Task EnqueueIfRemoteAsync(string accountId, PendingOperation op)
    {
        if (!await IsRemoteAsync(accountId).ConfigureAwait(false))
        {
            return;
        }
        op.AccountId = accountId;
        await _session.EnqueueAsync(op).ConfigureAwait(false);
    }

    /// <summary>
    /// Collects folders of one kind across all stored accounts, disabled ones included, querying
    /// each account in turn and filtering by kind in memory.
    /// </summary>
    public async Task<List<FolderItem>> GetFoldersAsync(FolderKind kind)
    {
        var accounts = await Store.GetAccountsAsync().ConfigureAwait(false);
        var result = new List<FolderItem>();
        foreach (var account in accounts)
        {
            result.AddRange((await Store.GetFoldersAsync(account.Id).ConfigureAwait(false)).Where(f => f.Kind == kind));
        }
        return result;
    }

    /// <summary>
    /// Only stamps the change time and stores the folder; no server operation is queued for folder
    /// changes.
    /// </summary>
    public Task SaveFolderAsync(FolderItem folder)
    {
        folder.ModifiedUtc = DateTime.UtcNow;
        return Store.UpsertAsync(Collections.Folders, folder);
    }


    /// <summary>
    /// An empty id list short-circuits to an empty result instead of running a query with an empty
    /// WhereIn.
    /// </summary>
    public async Task<List<CalendarOccurrence>> GetOccurrencesAsync(IEnumerable<string> folderIds, DateTime fromUtc, DateTime toUtc)
    {
        var folders = folderIds.ToList();
        if (folders.Count == 0)
        {
            return new();
        }
        // The query and the recurrence expansion both use a window one day wider on each side than
        // requested. The exact cut is then made on local times below. SeriesEndUtc lets a
        // recurring series that started long before the range still match.
        var events = await Store.QueryAsync<CalendarEvent>(Collections.Events,
            StoreQuery.All().WhereIn("FolderId", folders)
                .Where("StartUtc", QueryOp.Lt, toUtc.AddDays(1))
                .Where("SeriesEndUtc", QueryOp.Gt, fromUtc.AddDays(-1))).ConfigureAwait(false);
        var fromLocal = fromUtc.ToLocalTime();
        var toLocal = toUtc.ToLocalTime();
        // Cancelled events are dropped. An occurrence is kept if it starts before the end and
        // either ends after the start or starts at or after it, so a zero-length item starting
        // exactly at fromLocal still appears. Example: range 09:00–10:00, item 08:30–09:00 is
        // dropped, item 09:00–09:00 is kept.
        return events.Where(e => !e.IsCancelled)
            .SelectMany(e => RecurrenceExpander.Expand(e, fromUtc.AddDays(-1), toUtc.AddDays(1)))
            .Where(o => o.LocalStart < toLocal && (o.LocalEnd > fromLocal || o.LocalStart >= fromLocal))
            .OrderBy(o => o.LocalStart)
            .ToList();
    }


    /// <summary>
    /// Local full-text search over all calendars, newest start first and capped at 500 hits. The
    /// fields value is passed through to ItemSearchFields.Parts for the calendar area.
    /// </summary>
    public Task<List<CalendarEvent>> SearchEventsAsync(string text, int fields = 0)
        => Store.QueryAsync<CalendarEvent>(Collections.Events,
            StoreQuery.All().Search(text).SearchIn(ItemSearchFields.Parts(ItemSearchArea.Calendar, fields)).OrderByDesc("StartUtc").Limit(500));

    /// <summary>
    /// Narrower than IsRemoteAsync: only an enabled Microsoft 365 account that needs no login
    /// qualifies. The folder must also be a calendar with a remote id and belong to that same
    /// account.
    /// </summary>
    public static bool CanFetchEvents(MailAccount account, FolderItem folder)
        => account is { Kind: AccountKind.Microsoft365, Enabled: true, NeedsLogin: false }
           && folder is { Kind: FolderKind.Calendar, RemoteId: not null }
           && folder.AccountId == account.Id;

    public Task<ServerRequestResult> FetchEventsAsync(IEnumerable<FolderItem> calendars, DateTime fromUtc, DateTime toUtc,
        CancellationToken ct = default)
        => RunPerAccountAsync(calendars, PendingOperationKind.FetchEvents,
            ids => new FetchEventsRequest { FolderIds = ids, FromUtc = fromUtc, ToUtc = toUtc }, ct);

    /// <summary>
    /// The max value goes into each account's request, so before deduplication the merged list can
    /// hold up to max items per account.
    /// </summary>
    public Task<ServerRequestResult> SearchEventsOnServerAsync(string text, IEnumerable<FolderItem> calendars,
        int max = 200, CancellationToken ct = default)
        => RunPerAccountAsync(calendars, PendingOperationKind.SearchEvents,
            ids => new ServerSearchRequest { Text = text, FolderIds = ids, Max = max }, ct);

    /// <summary>
    /// Groups the calendars by account and starts one server request per account at priority 10,
    /// with the request object serialized to JSON as the operation data. All requests run in
    /// parallel and are awaited together. An empty calendar list yields Done with no ids and no
    /// error.
    /// </summary>
    private async Task<ServerRequestResult> RunPerAccountAsync<TRequest>(IEnumerable<FolderItem> calendars,
        PendingOperationKind kind, Func<List<string>, TRequest> request, CancellationToken ct)
    {
        var results = await Task.WhenAll(calendars.GroupBy(f => f.AccountId).Select(g => _session.RunServerRequestAsync(new PendingOperation
        {
            AccountId = g.Key,
            Kind = kind,
            Priority = 10,
            Data = JsonSerializer.Serialize(request(g.Select(f => f.Id).ToList())),
        }, ct))).ConfigureAwait(false);
        // Merges the per-account answers. Item ids are deduplicated, More is set if any account
        // has more, and non-empty error texts are joined one per line.
        return new ServerRequestResult
        {
            Done = true,
            ItemIds = results.SelectMany(r => r.ItemIds).Distinct().ToList(),
            More = results.Any(r => r.More),
            Error = string.Join(Environment.NewLine, results.Select(r => r.Error).Where(e => e.Length > 0)),
        };
    }

    /// <summary>
    /// SeriesEndUtc is recomputed on every save because GetOccurrencesAsync filters on it. The Data
    /// of the queued operation is the text "series" when the whole series was edited, else empty.
    /// </summary>
    public async Task SaveEventAsync(CalendarEvent ev, bool series = false)
    {
        ev.SeriesEndUtc = RecurrenceExpander.SeriesEnd(ev);
        ev.ModifiedUtc = DateTime.UtcNow;
        await Store.UpsertAsync(Collections.Events, ev).ConfigureAwait(false);
        await EnqueueIfRemoteAsync(ev.AccountId, new PendingOperation { Kind = PendingOperationKind.UpsertEvent, ItemId = ev.Id, FolderId = ev.FolderId, Data = series ? nameof(series) : string.Empty }).ConfigureAwait(false);
    }

    /// <summary>
    /// Dropping one occurrence of a recurring event does not delete anything. The start is added to
    /// the exception dates and the event is saved, which queues an UpsertEvent rather than a
    /// DeleteEvent.
    /// </summary>
    public async Task DeleteEventAsync(CalendarEvent ev, DateTime? onlyOccurrenceStartUtc = null, bool cancelMeeting = false)
    {
        if (onlyOccurrenceStartUtc != null && ev.Recurrence is { Frequency: not RecurrenceFrequency.None })
        {
            ev.ExceptionDatesUtc.Add(onlyOccurrenceStartUtc.Value);
            await SaveEventAsync(ev).ConfigureAwait(false);
            return;
        }
        // The local copy is removed first. A server delete is queued only if the event ever
        // received a remote id, since an event never uploaded has nothing to remove remotely.
        await Store.DeleteAsync<CalendarEvent>(Collections.Events, ev.Id, ev.FolderId).ConfigureAwait(false);
        if (ev.RemoteId != null)
        {
            await EnqueueIfRemoteAsync(ev.AccountId, new PendingOperation
            {
                Kind = PendingOperationKind.DeleteEvent,
                ItemId = ev.Id,
                RemoteId = ev.RemoteId,
                FolderId = ev.FolderId,
                Data = DeleteData(ev, cancelMeeting),
            }).ConfigureAwait(false);
        }
        // Cleanup of meeting proposals tied to the event runs last. A failure there is only
        // logged, so the deletion already done stays in effect.
        try
        {
            await MeetingProposalActions.OnEventDeletedAsync(_session, ev.Id).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Info("Terminvorschlag: Termin nicht entfernt: " + ex.Message);
        }
    }


    public Task<CalendarEvent?> GetEventAsync(string id)
        => Store.GetAsync<CalendarEvent>(Collections.Events, id);

    /// <summary>
    /// Falls back to a plain delete when the event is not an occurrence or has no series master
    /// remote id.
    /// </summary>
    public async Task DeleteEventSeriesAsync(CalendarEvent ev, bool cancelMeeting = false)
    {
        if (!ev.IsOccurrence || ev.SeriesMasterRemoteId.Length == 0)
        {
            await DeleteEventAsync(ev, cancelMeeting: cancelMeeting).ConfigureAwait(false);
            return;
        }
        // Removes every stored event in the same folder that shares the master remote id, the
        // given occurrence included. It then queues a single server delete aimed at the series
        // master rather than at the occurrence.
        var siblings = await Store.QueryAsync<CalendarEvent>(Collections.Events,
            StoreQuery.By("FolderId", ev.FolderId)).ConfigureAwait(false);
        foreach (var sibling in siblings.Where(s => s.SeriesMasterRemoteId == ev.SeriesMasterRemoteId))
        {
            await Store.DeleteAsync<CalendarEvent>(Collections.Events, sibling.Id, sibling.FolderId).ConfigureAwait(false);
        }
        await EnqueueIfRemoteAsync(ev.AccountId, new PendingOperation
        {
            Kind = PendingOperationKind.DeleteEvent,
            ItemId = ev.Id,
            RemoteId = ev.SeriesMasterRemoteId,
            FolderId = ev.FolderId,
            Data = DeleteData(ev, cancelMeeting),
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Answering Tentative also marks the time as tentative; other answers leave ShowAs unchanged.
    /// The local response is stored even if the event has no remote id, in which case nothing is
    /// queued.
    /// </summary>
    public async Task RespondAsync(CalendarEvent ev, AttendeeResponse response)
    {
        ev.MyResponse = response;
        if (response == AttendeeResponse.Tentative)
        {
            ev.ShowAs = ShowAs.Tentative;
        }
        await Store.UpsertAsync(Collections.Events, ev).ConfigureAwait(false);
        if (ev.RemoteId != null)
        {
            await EnqueueIfRemoteAsync(ev.AccountId, new PendingOperation
            {
                Kind = PendingOperationKind.RespondEvent,
                ItemId = ev.Id,
                RemoteId = ev.RemoteId,
                FolderId = ev.FolderId,
                Data = response switch
                {
                    AttendeeResponse.Accepted => "accept",
                    AttendeeResponse.Tentative => "tentative",
                    _ => "decline",
                },
            }).ConfigureAwait(false);
        }
    }


    public Task<List<ContactItem>> GetContactsAsync(string? folderId, string? search = null, int fields = 0)
        => Store.QueryAsync<ContactItem>(Collections.Contacts,
            StoreQuery.By("FolderId", folderId).Search(search).SearchIn(ItemSearchFields.Parts(ItemSearchArea.Contacts, fields)));

    public Task<List<ContactItem>> SearchContactsAsync(string search, int take = 50, int fields = 0)
        => Store.QueryAsync<ContactItem>(Collections.Contacts,
            StoreQuery.All().Search(search).SearchIn(ItemSearchFields.Parts(ItemSearchArea.Contacts, fields)).Limit(take));

    /// <summary>
    /// Every save of a contact in a server-backed account queues an upsert, whether or not the
    /// contact already has a remote id.
    /// </summary>
    public async Task SaveContactAsync(ContactItem contact)
    {
        contact.ModifiedUtc = DateTime.UtcNow;
        await Store.UpsertAsync(Collections.Contacts, contact).ConfigureAwait(false);
        await EnqueueIfRemoteAsync(contact.AccountId, new PendingOperation
        {
            Kind = PendingOperationKind.UpsertContact,
            ItemId = contact.Id,
            FolderId = contact.FolderId,
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// The server delete is queued only for contacts that have a remote id.
    /// </summary>
    public async Task DeleteContactAsync(ContactItem contact)
    {
        await Store.DeleteAsync<ContactItem>(Collections.Contacts, contact.Id, contact.FolderId).ConfigureAwait(false);
        if (contact.RemoteId != null)
        {
            await EnqueueIfRemoteAsync(contact.AccountId, new PendingOperation
            {
                Kind = PendingOperationKind.DeleteContact,
                ItemId = contact.Id,
                RemoteId = contact.RemoteId,
                FolderId = contact.FolderId,
            }).ConfigureAwait(false);
        }
    }


    /// <summary>
    /// Blank or whitespace input returns an empty list without querying.
    /// </summary>
    public async Task<List<AddressInfo>> SuggestAddressesAsync(string text, int take = 12)
    {
        var result = new List<AddressInfo>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return result;
        }
        // Contacts are searched first, so their entries win when duplicates are removed below. A
        // group contributes its member addresses; any other contact contributes each non-empty
        // e-mail with its FileAs as the display name.
        foreach (var contact in await SearchContactsAsync(text, take).ConfigureAwait(false))
        {
            if (contact.IsGroup)
            {
                result.AddRange(contact.Members);
            }
            else
            {
                result.AddRange(contact.Emails.Where(e => e.Length > 0).Select(e => new AddressInfo(contact.FileAs, e)));
            }
        }
        // The 40 most recently received matching messages add their sender and any To recipients
        // whose name or address contains the text, ignoring case.
        var messages = await Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.All().Search(text).OrderByDesc("ReceivedUtc").Limit(40)).ConfigureAwait(false);
        foreach (var message in messages)
        {
            if (message.FromAddress.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                message.FromName.Contains(text, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(new AddressInfo(message.FromName, message.FromAddress));
            }
            result.AddRange(message.To.Where(a => a.Address.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                                                  a.Name.Contains(text, StringComparison.OrdinalIgnoreCase)));
        }
        return result.Where(a => a.Address.Contains('@'))
            .GroupBy(a => a.Address.ToLowerInvariant())
            .Select(g => g.First())
            .Take(take)
            .ToList();
    }


    public Task<List<TaskItem>> GetTasksAsync(string? folderId, string? search = null, int fields = 0)
        => Store.QueryAsync<TaskItem>(Collections.Tasks,
            StoreQuery.By("FolderId", folderId).Search(search).SearchIn(ItemSearchFields.Parts(ItemSearchArea.Tasks, fields)));

    /// <summary>
    /// Every task whose status is anything other than Completed counts as open.
    /// </summary>
    public Task<List<TaskItem>> GetOpenTasksAsync()
        => Store.QueryAsync<TaskItem>(Collections.Tasks,
            StoreQuery.All().Where("Status", QueryOp.Ne, TaskState.Completed));

    /// <summary>
    /// Completing a recurring task creates its next occurrence, which is saved first through this
    /// same method.
    /// </summary>
    public async Task SaveTaskAsync(TaskItem task)
    {
        if (task.Status == TaskState.Completed && task.IsRecurring)
        {
            // The stored copy is checked so that saving an already completed task again does not
            // create another occurrence. A task not yet stored (null) counts as not completed.
            var before = await Store.GetAsync<TaskItem>(Collections.Tasks, task.Id).ConfigureAwait(false);
            if (before is not { IsCompleted: true })
            {
                var next = TaskRules.CompleteOccurrence(task);
                if (next != null)
                {
                    await SaveTaskAsync(next).ConfigureAwait(false);
                }
            }
        }
        // Completion forces 100 percent and keeps an existing completion time. Any other status
        // clears the completion time but leaves PercentComplete as it is.
        if (task.Status == TaskState.Completed)
        {
            task.PercentComplete = 100;
            task.CompletedUtc ??= DateTime.UtcNow;
        }
        else
        {
            task.CompletedUtc = null;
        }
        task.ModifiedUtc = DateTime.UtcNow;
        await Store.UpsertAsync(Collections.Tasks, task).ConfigureAwait(false);
        await EnqueueIfRemoteAsync(task.AccountId, new PendingOperation { Kind = PendingOperationKind.UpsertTask, ItemId = task.Id, FolderId = task.FolderId }).ConfigureAwait(false);
    }

    public async Task DeleteTaskAsync(TaskItem task)
    {
        await Store.DeleteAsync<TaskItem>(Collections.Tasks, task.Id, task.FolderId).ConfigureAwait(false);
        if (task.RemoteId != null)
        {
            await EnqueueIfRemoteAsync(task.AccountId, new PendingOperation
            {
                Kind = PendingOperationKind.DeleteTask,
                ItemId = task.Id,
                RemoteId = task.RemoteId,
                FolderId = task.FolderId,
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Moving into the folder the task is already in does nothing.
    /// </summary>
    public async Task MoveTaskAsync(TaskItem task, FolderItem target)
    {
        if (task.FolderId == target.Id)
        {
            return;
        }
        var moved = TaskRules.Clone(task);
        // A task with no remote id that stays in the same account keeps its id. The old record is
        // deleted and the clone is stored in its place. Otherwise the clone gets a new id and no
        // remote identity, so it is uploaded as a new item in the target account.
        if (task.RemoteId == null && task.AccountId == target.AccountId)
        {
            await Store.DeleteAsync<TaskItem>(Collections.Tasks, task.Id, task.FolderId).ConfigureAwait(false);
        }
        else
        {
            moved.Id = StoreItem.NewId();
            moved.RemoteId = null;
            moved.RemoteChangeKey = string.Empty;
        }
        moved.FolderId = target.Id;
        moved.AccountId = target.AccountId;
        moved.ModifiedUtc = DateTime.UtcNow;
        // The copy is stored and queued before the original is removed. The original is deleted
        // through DeleteTaskAsync only when the id changed, which also queues its server delete if
        // it had a remote id.
        await Store.UpsertAsync(Collections.Tasks, moved).ConfigureAwait(false);
        await EnqueueIfRemoteAsync(moved.AccountId, new PendingOperation { Kind = PendingOperationKind.UpsertTask, ItemId = moved.Id, FolderId = moved.FolderId }).ConfigureAwait(false);
        if (moved.Id != task.Id)
        {
            await DeleteTaskAsync(task).ConfigureAwait(false);
        }
    }


    /// <summary>
    /// Only writable calendars are candidates. Without an account id, enabled accounts are tried,
    /// non-local before local and then by SortOrder. With an id, only that account is tried,
    /// enabled or not.
    /// </summary>
    public async Task<FolderItem?> GetDefaultCalendarAsync(string? accountId = null)
    {
        var all = (await GetFoldersAsync(FolderKind.Calendar).ConfigureAwait(false)).Where(f => !f.ReadOnly).ToList();
        foreach (var account in (await Store.GetAccountsAsync().ConfigureAwait(false))
                 .Where(a => accountId == null ? a.Enabled : a.Id == accountId)
                 .OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0).ThenBy(a => a.SortOrder))
        {
            var folders = all.Where(f => f.AccountId == account.Id).ToList();
            // An account's chosen default calendar wins if it is still present and writable;
            // otherwise MainCalendar ranks that account's calendars.
            var found = folders.FirstOrDefault(f => f.Id == account.DefaultCalendarId) ?? MainCalendar(folders);
            if (found != null)
            {
                return found;
            }
        }
        // If no account yields a calendar, a call without an account id falls back to the best
        // writable calendar overall. A call with an id retries once without it.
        return accountId == null ? MainCalendar(all) : await GetDefaultCalendarAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Ranks writable calendars by these keys in order: no Mailbox value, flagged default,
    /// top-level, named Kalender (ignoring case), then SortOrder. Example: a default subcalendar
    /// beats a non-default top-level one, because IsDefault is compared before ParentId.
    /// </summary>
    public static FolderItem? MainCalendar(IEnumerable<FolderItem> calendars)
        => calendars
            .Where(f => !f.ReadOnly)
            .OrderBy(f => f.Mailbox.Length != 0 ? 1 : 0)
            .ThenBy(f => !f.IsDefault ? 1 : 0)
            .ThenBy(f => f.ParentId != null ? 1 : 0)
            .ThenBy(f => !f.Name.Equals("Kalender", StringComparison.OrdinalIgnoreCase) ? 1 : 0)
            .ThenBy(f => f.SortOrder)
            .FirstOrDefault();


    /// <summary>
    /// Six name and colour pairs with names passed through T. The unchecked casts let hex literals
    /// at or above 0x80000000 be stored as int.
    /// </summary>
    public static readonly (string Name, int Color)[] DefaultCategories =
    {
        (T("Rote Kategorie"), unchecked((int)0xFFE74856)),
        (T("Orange Kategorie"), unchecked((int)0xFFF7894A)),
        (T("Gelbe Kategorie"), unchecked((int)0xFFFCD116)),
        (T("Grüne Kategorie"), unchecked((int)0xFF4CAF50)),
        (T("Blaue Kategorie"), unchecked((int)0xFF2F80ED)),
        (T("Lila Kategorie"), unchecked((int)0xFF8E5CC8)),
    };

    /// <summary>
    /// Accounts are ordered: the requested account first, then the session's default account, then
    /// non-local before local, then SortOrder. Disabled accounts are skipped unless requested.
    /// Unlike the calendar lookup, there is no overall fallback, so null is returned when no
    /// account has a writable contact folder.
    /// </summary>
    public async Task<FolderItem?> GetDefaultContactFolderAsync(string? accountId = null)
    {
        var all = (await GetFoldersAsync(FolderKind.Contacts).ConfigureAwait(false)).Where(f => !f.ReadOnly).ToList();
        var accounts = await Store.GetAccountsAsync().ConfigureAwait(false);
        var defaultId = await _session.Accounts.GetDefaultAccountIdAsync().ConfigureAwait(false);
        foreach (var account in accounts.Where(a => a.Enabled || a.Id == accountId)
                     .OrderBy(a => a.Id == accountId ? 0 : 1)
                     .ThenBy(a => a.Id == defaultId ? 0 : 1)
                     .ThenBy(a => a.Kind == AccountKind.Local ? 1 : 0).ThenBy(a => a.SortOrder))
        {
            var folders = all.Where(f => f.AccountId == account.Id).ToList();
            var found = folders.FirstOrDefault(f => f.Id == account.DefaultContactFolderId) ?? MainContactFolder(folders);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Same ranking as MainCalendar, except that a folder whose remote id is the text default takes
    /// the place of the IsDefault flag, and the preferred name is Kontakte.
    /// </summary>
    public static FolderItem? MainContactFolder(IEnumerable<FolderItem> folders)
        => folders
            .Where(f => !f.ReadOnly)
            .OrderBy(f => f.Mailbox.Length != 0 ? 1 : 0)
            .ThenBy(f => f.RemoteId != "default" ? 1 : 0)
            .ThenBy(f => f.ParentId != null ? 1 : 0)
            .ThenBy(f => !f.Name.Equals("Kontakte", StringComparison.OrdinalIgnoreCase) ? 1 : 0)
            .ThenBy(f => f.SortOrder)
            .FirstOrDefault();

    /// <summary>
    /// The account id only affects contact folders; other kinds use FindDefaultFolderAsync, which
    /// searches all accounts.
    /// </summary>
    public async Task<FolderItem?> GetDefaultFolderAsync(FolderKind kind, bool createLocal = true, string? accountId = null)
    {
        var folder = kind == FolderKind.Contacts
            ? await GetDefaultContactFolderAsync(accountId).ConfigureAwait(false)
            : await FindDefaultFolderAsync(kind).ConfigureAwait(false);
        // A found folder is returned as is. Mail folders and calls with createLocal false never
        // fall through to the local account.
        if (folder != null || !createLocal || kind == FolderKind.Mail)
        {
            return folder;
        }
        // When no account other than a local one exists, null is returned instead of creating a
        // local account and folder.
        if (!((await Store.GetAccountsAsync().ConfigureAwait(false)).Any(a => a.Kind != AccountKind.Local)))
        {
            return null;
        }
        // Otherwise the local account is made to exist and the store supplies its default folder
        // of the kind.
        var local = await _session.Accounts.EnsureLocalAccountAsync().ConfigureAwait(false);
        return await Store.GetDefaultFolderAsync(local.Id, kind).ConfigureAwait(false);
    }

    private async Task<FolderItem?> FindDefaultFolderAsync(FolderKind kind)
    {
        if (kind == FolderKind.Calendar)
        {
            return await GetDefaultCalendarAsync().ConfigureAwait(false);
        }
        var folders = await GetFoldersAsync(kind).ConfigureAwait(false);
        var accounts = (await Store.GetAccountsAsync().ConfigureAwait(false)).ToDictionary(a => a.Id);
        // Folders of known non-local accounts rank first, then local accounts, then folders whose
        // account is missing. Shorter Mailbox values and top-level folders come next. For tasks,
        // the first folder named Aufgaben is taken; for other kinds the predicate is always true.
        // If no task folder has that name, the first unsorted folder is used.
        return folders
            .OrderBy(f => accounts.TryGetValue(f.AccountId, out var a) ? a.Kind == AccountKind.Local ? 1 : 0 : 2)
            .ThenBy(f => f.Mailbox.Length)
            .ThenBy(f => f.ParentId != null ? 1 : 0)
            .FirstOrDefault(f => kind != FolderKind.Tasks || f.Name == "Aufgaben")
            ?? folders.FirstOrDefault();
    }


    public Task<List<NoteItem>> GetNotesAsync(string? folderId, string? search = null, int fields = 0)
        => Store.QueryAsync<NoteItem>(Collections.Notes,
            StoreQuery.By("FolderId", folderId).Search(search).SearchIn(ItemSearchFields.Parts(ItemSearchArea.Notes, fields)));

    public Task SaveNoteAsync(NoteItem note)
    {
        note.ModifiedUtc = DateTime.UtcNow;
        return Store.UpsertAsync(Collections.Notes, note);
    }

    public Task DeleteNoteAsync(NoteItem note)
        => Store.DeleteAsync<NoteItem>(Collections.Notes, note.Id, note.FolderId);


    public Task<List<CategoryItem>> GetCategoriesAsync()
        => Store.QueryAsync<CategoryItem>(Collections.Categories, StoreQuery.All().OrderByAsc("SortOrder"));

    public Task SaveCategoryAsync(CategoryItem category)
        => Store.UpsertAsync(Collections.Categories, category);

    /// <summary>
    /// The category record is saved under the new name before the items are updated.
    /// </summary>
    public async Task RenameCategoryAsync(CategoryItem category, string newName)
    {
        var oldName = category.Name;
        category.Name = newName;
        category.ModifiedUtc = DateTime.UtcNow;
        await SaveCategoryAsync(category).ConfigureAwait(false);
        // The full-text search on the old name only narrows the candidates. An exact match in each
        // item's category list decides which ones change.
        var query = StoreQuery.All().Search(oldName);
        foreach (var mail in (await Store.QueryAsync<MailItem>(Collections.Messages, query).ConfigureAwait(false))
                 .Where(x => x.Categories.Contains(oldName)))
        {
            // Messages are updated through the mail service. Events, contacts, tasks and notes go
            // through this class's save methods, which stamp the change time and, except for
            // notes, queue server updates.
            await _session.Mail.SetCategoriesAsync(mail, ReplaceCategoryName(mail.Categories, oldName, newName)).ConfigureAwait(false);
        }
        foreach (var ev in (await Store.QueryAsync<CalendarEvent>(Collections.Events, query).ConfigureAwait(false))
                 .Where(x => x.Categories.Contains(oldName)))
        {
            ev.Categories = ReplaceCategoryName(ev.Categories, oldName, newName);
            await SaveEventAsync(ev).ConfigureAwait(false);
        }
        foreach (var contact in (await Store.QueryAsync<ContactItem>(Collections.Contacts, query).ConfigureAwait(false))
                 .Where(x => x.Categories.Contains(oldName)))
        {
            contact.Categories = ReplaceCategoryName(contact.Categories, oldName, newName);
            await SaveContactAsync(contact).ConfigureAwait(false);
        }
        foreach (var task in (await Store.QueryAsync<TaskItem>(Collections.Tasks, query).ConfigureAwait(false))
                 .Where(x => x.Categories.Contains(oldName)))
        {
            task.Categories = ReplaceCategoryName(task.Categories, oldName, newName);
            await SaveTaskAsync(task).ConfigureAwait(false);
        }
        foreach (var note in (await Store.QueryAsync<NoteItem>(Collections.Notes, query).ConfigureAwait(false))
                 .Where(x => x.Categories.Contains(oldName)))
        {
            note.Categories = ReplaceCategoryName(note.Categories, oldName, newName);
            await SaveNoteAsync(note).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Duplicates are removed after renaming, so renaming A to B in the list A, B gives just B.
    /// </summary>
    internal static List<string> ReplaceCategoryName(List<string> list, string from, string to)
        => list.Select(c => c == from ? to : c).Distinct().ToList();

    /// <summary>
    /// Categories, signatures, templates, citation answers and rules are deleted with a null folder
    /// id.
    /// </summary>
    public Task DeleteCategoryAsync(CategoryItem category)
        => Store.DeleteAsync<CategoryItem>(Collections.Categories, category.Id, null);


    public async Task<List<SignatureItem>> GetSignaturesAsync()
        => (await Store.QueryAsync<SignatureItem>(Collections.Signatures, StoreQuery.All()).ConfigureAwait(false))
            .OrderBy(s => s.Name).ToList();

    public Task SaveSignatureAsync(SignatureItem signature)
        => Store.UpsertAsync(Collections.Signatures, signature);

    public Task DeleteSignatureAsync(SignatureItem signature)
        => Store.DeleteAsync<SignatureItem>(Collections.Signatures, signature.Id, null);


    /// <summary>
    /// A null kind lists all templates. Results are sorted by name in the current culture, ignoring
    /// case.
    /// </summary>
    public async Task<List<MailTemplateItem>> GetTemplatesAsync(TemplateKind? kind = null)
        => (await Store.QueryAsync<MailTemplateItem>(Collections.Templates,
            kind == null ? StoreQuery.All() : StoreQuery.By("Kind", kind.Value)).ConfigureAwait(false))
            .OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    public Task SaveTemplateAsync(MailTemplateItem template)
    {
        template.ModifiedUtc = DateTime.UtcNow;
        return Store.UpsertAsync(Collections.Templates, template);
    }

    public Task DeleteTemplateAsync(MailTemplateItem template)
        => Store.DeleteAsync<MailTemplateItem>(Collections.Templates, template.Id, null);

    /// <summary>
    /// The template storage the profile names (file or MongoDB), chosen as on Windows by
    /// <see cref="MailProfile.CreateTemplateStore"/>; null when none is set up.
    /// </summary>
    private IMailTemplateStore? SharedTemplates => _sharedTemplates ??= _session.Profile.CreateTemplateStore();
    /// <summary>
    /// Cache behind SharedTemplates; cleared by UseTemplateStorageOf. While CreateTemplateStore
    /// returns null, each access asks the profile again.
    /// </summary>
    private IMailTemplateStore? _sharedTemplates;

    /// <summary>Takes the template storage of the edited open profile; its store is built anew on next use.</summary>
    public void UseTemplateStorageOf(MailProfile profile)
    {
        // The settings are copied before the cache is cleared, so the next access builds the store
        // from the new settings.
        _session.Profile.CopyTemplateSettingsFrom(profile);
        _sharedTemplates = null;
    }

    /// <summary>
    /// The templates of a kind as the Linux front end lists them: the message templates of the template storage
    /// the profile names beside the profile's own (imported) ones, as the Windows compose window shows both.
    /// </summary>
    public async Task<List<MailTemplateItem>> GetTemplatesWithStorageAsync(TemplateKind kind)
    {
        var templates = await GetTemplatesAsync(kind).ConfigureAwait(false);
        // Only message templates come from the shared storage, and only when one is set up.
        if (kind != TemplateKind.Message || SharedTemplates is not { } shared)
            return templates;
        // Shared templates are mapped into profile-style items. A missing description falls back
        // to the id, and other missing texts become empty strings. The combined list is then
        // sorted again by name.
        templates.AddRange((await shared.GetTemplatesAsync().ConfigureAwait(false)).Select(t => new MailTemplateItem
        {
            Id = t.Id, Kind = TemplateKind.Message, Name = t.Description ?? t.Id,
            Subject = t.Subject ?? string.Empty, Html = t.Html ?? string.Empty, LayoutId = t.LayoutId ?? string.Empty
        }));
        return templates.OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>Saves a message template into the template storage the profile names, else into the profile.</summary>
    public async Task SaveTemplateToStorageAsync(MailTemplateItem template)
    {
        if (template.Kind != TemplateKind.Message || SharedTemplates is not { } shared)
        {
            await SaveTemplateAsync(template).ConfigureAwait(false);
            return;
        }
        // An entry already in the shared store keeps what only it knows (sender, copies, users).
        var entry = (await shared.GetTemplatesAsync().ConfigureAwait(false)).FirstOrDefault(t => t.Id == template.Id)
            ?? new MailTemplate { Id = template.Id, ManualSending = true };
        // Only these four fields are overwritten. A new entry starts with ManualSending set. An
        // empty layout id is stored as null in the shared entry.
        entry.Description = template.Name;
        entry.Subject = template.Subject;
        entry.Html = template.Html;
        entry.LayoutId = template.LayoutId.Length > 0 ? template.LayoutId : null;
        await shared.SaveTemplateAsync(entry).ConfigureAwait(false);
        // An imported template that is saved moves from the profile's store to the shared one.
        await DeleteTemplateAsync(template).ConfigureAwait(false);
    }

    /// <summary>
    /// Message templates are removed from the shared storage when one exists; the profile's own
    /// copy is deleted in every case.
    /// </summary>
    public async Task DeleteTemplateFromStorageAsync(MailTemplateItem template)
    {
        if (template.Kind == TemplateKind.Message && SharedTemplates is { } shared)
            await shared.DeleteTemplateAsync(template.Id).ConfigureAwait(false);
        await DeleteTemplateAsync(template).ConfigureAwait(false);
    }


    public Task<List<CitationAnswer>> GetCitationAnswersAsync()
        => Store.QueryAsync<CitationAnswer>(Collections.CitationAnswers, StoreQuery.All());

    /// <summary>
    /// Citation answers are local only: a save stamps the change time and queues nothing.
    /// </summary>
    public Task SaveCitationAnswerAsync(CitationAnswer answer)
    {
        answer.ModifiedUtc = DateTime.UtcNow;
        return Store.UpsertAsync(Collections.CitationAnswers, answer);
    }

    public Task DeleteCitationAnswerAsync(CitationAnswer answer)
        => Store.DeleteAsync<CitationAnswer>(Collections.CitationAnswers, answer.Id, null);


    public Task<List<MailRule>> GetRulesAsync()
        => Store.QueryAsync<MailRule>(Collections.Rules, StoreQuery.All().OrderByAsc("SortOrder"));

    public Task SaveRuleAsync(MailRule rule)
        => Store.UpsertAsync(Collections.Rules, rule);

    public Task DeleteRuleAsync(MailRule rule)
        => Store.DeleteAsync<MailRule>(Collections.Rules, rule.Id, null);

    public static readonly TimeSpan ReminderMaxStartDelay = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Reminders may run only on the instance that owns sync. They also wait until the startup PIM
    /// sync has finished or the given deadline has passed.
    /// </summary>
    public static bool RemindersReady(ProfileSession session, DateTime waitUntilUtc)
        => session.Coordinator.IsSyncOwner && (session.Coordinator.StartupPimSynced || DateTime.UtcNow >= waitUntilUtc);

    /// <summary>
    /// Appointment and task reminders are gathered separately and returned together, earliest due
    /// time first.
    /// </summary>
    public async Task<List<ReminderEntry>> GetDueRemindersAsync(DateTime nowUtc, bool appointments = true, bool tasks = true)
    {
        var result = new List<ReminderEntry>();
        if (appointments)
        {
            await AddDueAppointmentRemindersAsync(result, nowUtc).ConfigureAwait(false);
        }
        if (tasks)
        {
            var allTasks = await Store.QueryAsync<TaskItem>(Collections.Tasks,
                StoreQuery.All().Where("Status", QueryOp.Ne, TaskState.Completed)).ConfigureAwait(false);
            // A task is due when it is not completed, has a reminder time at or before now, and
            // its reminder has not been dismissed.
            result.AddRange(allTasks.Where(t => t.ReminderUtc.HasValue && t.ReminderUtc.Value <= nowUtc && !t.ReminderDismissed)
                .Select(t => new ReminderEntry { Task = t, DueUtc = t.ReminderUtc!.Value }));
        }
        return result.OrderBy(r => r.DueUtc).ToList();
    }

    private async Task AddDueAppointmentRemindersAsync(List<ReminderEntry> result, DateTime nowUtc)
    {
        var folders = (await GetFoldersAsync(FolderKind.Calendar).ConfigureAwait(false)).Select(f => f.Id).ToList();
        // Occurrences are expanded from one day back to eight days ahead of now across all
        // calendar folders.
        foreach (var occ in await GetOccurrencesAsync(folders, nowUtc.AddDays(-1), nowUtc.AddDays(8)).ConfigureAwait(false))
        {
            var ev = occ.Event;
            // Events without a reminder and events the user declined never remind.
            if (ev.ReminderMinutes is not { } minutes || ev.MyResponse == AttendeeResponse.Declined)
            {
                continue;
            }
            // An all-day occurrence's local start is read as local time and converted to UTC, so
            // its reminder is counted from local midnight. Timed occurrences use their UTC start.
            var start = ev.AllDay ? DateTime.SpecifyKind(occ.LocalStart, DateTimeKind.Local).ToUniversalTime() : occ.StartUtc;
            // Example: start 10:00 UTC with 15 minutes gives due 09:45. At 09:50 the entry is
            // included; at 09:40 it is skipped as not yet due.
            var due = start.AddMinutes(-minutes);
            if (due > nowUtc)
            {
                continue;
            }
            // Dismissal is stored as an occurrence start. It silences that occurrence and any
            // earlier ones, while later occurrences of the series still remind.
            if (ev.ReminderDismissedUntilUtc is { } dismissed && occ.StartUtc <= dismissed)
            {
                continue;
            }
            if (ev.SnoozedUntilUtc is { } snoozed && snoozed > nowUtc)
            {
                continue;
            }
            // Occurrences that ended more than 12 hours ago are no longer offered.
            if (occ.EndUtc < nowUtc.AddHours(-12))
            {
                continue;
            }
            result.Add(new ReminderEntry { Occurrence = occ, DueUtc = due });
        }
    }

    /// <summary>
    /// Each action reloads the item from the store, because the entry may hold an outdated copy. If
    /// the item has been deleted meanwhile, nothing happens.
    /// </summary>
    public async Task DismissReminderAsync(ReminderEntry entry)
    {
        if (entry.Occurrence != null)
        {
            var ev = await Store.GetAsync<CalendarEvent>(Collections.Events, entry.Occurrence.Event.Id).ConfigureAwait(false);
            if (ev == null)
            {
                return;
            }
            // Dismissing also clears any snooze. The event is written directly, without
            // SaveEventAsync, so no UpsertEvent is queued, only the reminder operation.
            ev.ReminderDismissedUntilUtc = entry.Occurrence.StartUtc;
            ev.SnoozedUntilUtc = null;
            await Store.UpsertAsync(Collections.Events, ev).ConfigureAwait(false);
            await EnqueueReminderAsync(ev, PendingOperationKind.DismissReminder, null).ConfigureAwait(false);
        }
        else if (entry.Task != null)
        {
            var task = await Store.GetAsync<TaskItem>(Collections.Tasks, entry.Task.Id).ConfigureAwait(false);
            if (task == null)
            {
                return;
            }
            // Task dismissal goes through SaveTaskAsync, so it is stored with a new change time
            // and queued as a task upsert.
            task.ReminderDismissed = true;
            await SaveTaskAsync(task).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Only task entries can be completed. A task that is already completed or no longer stored is
    /// left alone. SaveTaskAsync fills in the completion fields and, for recurring tasks, creates
    /// the next occurrence.
    /// </summary>
    public async Task CompleteReminderTaskAsync(ReminderEntry entry)
    {
        if (entry.Task == null)
        {
            return;
        }
        var task = await Store.GetAsync<TaskItem>(Collections.Tasks, entry.Task.Id).ConfigureAwait(false);
        if (task is null or { IsCompleted: true })
        {
            return;
        }
        task.Status = TaskState.Completed;
        task.ReminderDismissed = true;
        await SaveTaskAsync(task).ConfigureAwait(false);
    }

    /// <summary>
    /// Gives the appointment start the same way the due calculation does, including the
    /// local-midnight rule for all-day events. Task entries give null.
    /// </summary>
    private static DateTime? StartUtc(ReminderEntry entry)
        => entry.Occurrence is null ? null :
            entry.Occurrence.Event.AllDay
                ? DateTime.SpecifyKind(entry.Occurrence.LocalStart, DateTimeKind.Local).ToUniversalTime()
                : entry.Occurrence.StartUtc;

    /// <summary>
    /// Example: start 10:00, before 5 minutes, now 09:50 gives 09:55 &gt; 09:50, so true. At 09:56
    /// it is false, and task entries are always false.
    /// </summary>
    public static bool CanSnoozeBeforeStart(ReminderEntry entry, TimeSpan before)
        => StartUtc(entry) is { } start && start - before > DateTime.UtcNow;

    public async Task SnoozeBeforeStartAsync(ReminderEntry entry, TimeSpan before)
    {
        if (!CanSnoozeBeforeStart(entry, before))
        {
            return;
        }
        var ev = await Store.GetAsync<CalendarEvent>(Collections.Events, entry.Occurrence!.Event.Id).ConfigureAwait(false);
        if (ev == null)
        {
            return;
        }
        // The snooze ends the given span before the occurrence start. That time is then sent along
        // with the snooze operation.
        ev.SnoozedUntilUtc = StartUtc(entry)!.Value - before;
        await Store.UpsertAsync(Collections.Events, ev).ConfigureAwait(false);
        await EnqueueReminderAsync(ev, PendingOperationKind.SnoozeReminder, ev.SnoozedUntilUtc).ConfigureAwait(false);
    }

    /// <summary>
    /// Reminder changes are queued only for events with a non-empty remote id. The until time is
    /// written in round-trip ISO 8601 format with invariant culture; a dismissal sends an empty
    /// string.
    /// </summary>
    private Task EnqueueReminderAsync(Model.CalendarEvent ev, Model.PendingOperationKind kind, DateTime? untilUtc)
        => string.IsNullOrEmpty(ev.RemoteId)
            ? Task.CompletedTask
            : EnqueueIfRemoteAsync(ev.AccountId, new Model.PendingOperation
            {
                Kind = kind,
                ItemId = ev.Id,
                RemoteId = ev.RemoteId,
                FolderId = ev.FolderId,
                Data = untilUtc?.ToString("o", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            });

    public async Task SnoozeReminderAsync(ReminderEntry entry, TimeSpan duration)
    {
        if (entry.Occurrence != null)
        {
            var ev = await Store.GetAsync<CalendarEvent>(Collections.Events, entry.Occurrence.Event.Id).ConfigureAwait(false);
            if (ev == null)
            {
                return;
            }
            // An event snooze is stored on the event itself and ends the given span from now.
            ev.SnoozedUntilUtc = DateTime.UtcNow + duration;
            await Store.UpsertAsync(Collections.Events, ev).ConfigureAwait(false);
            await EnqueueReminderAsync(ev, PendingOperationKind.SnoozeReminder, ev.SnoozedUntilUtc).ConfigureAwait(false);
        }
        else if (entry.Task != null)
        {
            var task = await Store.GetAsync<TaskItem>(Collections.Tasks, entry.Task.Id).ConfigureAwait(false);
            if (task == null)
            {
                return;
            }
            // A task snooze moves the reminder time itself and clears the dismissed flag, so
            // GetDueRemindersAsync offers the task again once the new time passes.
            task.ReminderUtc = DateTime.UtcNow + duration;
            task.ReminderDismissed = false;
            await SaveTaskAsync(task).ConfigureAwait(false);
        }
    }
}
