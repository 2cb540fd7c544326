/*
 * Sends one queued local change to the Graph REST endpoints and writes any identifiers or change
 * keys the server returns back into the local store. ExecuteAsync first resolves the mailbox that
 * owns the operation and its URL root. For group mailboxes it drops every kind except event and
 * category changes. It then dispatches on the operation kind, builds a JSON body from the
 * operation's Data string or from the stored item, and sends it through GraphHttp. Sending mail
 * also records a follow-up deadline in _sentMailboxes and immediately syncs the sent items of the
 * mailbox it was sent from.
 */
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Sync;

public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// Returning normally means the operation is finished, including the many early breaks for
    /// items that are missing or were never on the server. Only the NotFound and cancel cases that
    /// are caught below are absorbed; any other GraphException, JsonException or cancellation
    /// propagates to the caller.
    /// </summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        GraphHttp http = Http(ctx);
        IMailStore store = ctx.Store;
        // Escaped once here and reused in most URLs below; op.RemoteId is the server id of the
        // item or folder the operation targets.
        string? id = Escape(op.RemoteId);
        // Only DeleteFolder reads these parts: Data like "Calendar|<mailbox>" gives parts[0] =
        // "Calendar" as the folder kind and parts[1] as the owning mailbox. The other kinds
        // interpret Data in their own formats.
        string[] parts = op.Data.Split('|');
        // Geteilt: der gemerkte Eigentümer zählt, auch wenn der Ordner
        // verschwunden ist
        string mailbox = op.Kind == PendingOperationKind.DeleteFolder && parts.Length > 1
            ? parts[1]
            : await MailboxOfFolderAsync(store, op.FolderId).ConfigureAwait(false);
        // Message, event, contact and mail-folder paths below are built on this root. Task-list
        // paths use "/me" directly instead.
        string root = Root(mailbox);
        // Any other kind in a group mailbox returns without a request, so the queued change counts
        // as done without reaching the server.
        if (IsGroupMailbox(mailbox)
            && op.Kind is not (PendingOperationKind.UpsertEvent or PendingOperationKind.DeleteEvent or PendingOperationKind.SetCategories))
        {    // Gruppenpostfach: außer Terminen und Kategorien wird dort
             // nichts geändert
            return;
        }

        // A missing folder record also returns here, because null?.Kind is never
        // FolderKind.Calendar.
        if (op.Kind == PendingOperationKind.SetCategories
            && IsGroupMailbox(mailbox))
        {    // in einer Gruppe nur die Kategorien von Terminen
            FolderItem? group = await store.GetAsync<FolderItem>(Collections.Folders,
                op.FolderId).ConfigureAwait(false);
            // Group category changes therefore only pass for event folders, which then take the
            // events path in the SetCategories case below.
            if (group?.Kind != FolderKind.Calendar)
            {
                return;
            }
        }

        switch (op.Kind)
        {
            // An empty RemoteId means the message never reached the server, so there is nothing to
            // patch. The same guard recurs in most cases below.
            case PendingOperationKind.SetRead:
                if (op.RemoteId.Length <= 0)
                {
                    break;
                }

                // Data "1" marks the message read; any other value, including an empty string,
                // marks it unread.
                await PatchIgnoreMissingAsync(http,
                    $"{root}/messages/{id}", new JsonObject { ["isRead"] = op.Data == "1" }, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.SetFlag:
            {
                if (op.RemoteId.Length <= 0)
                {
                    break;
                }

                // Data has the shape "state:value:ticks". For example, "answered" alone gives
                // state.Length 1, so no time is parsed; "flag:1:<ticks>" sets a due date.
                string[] state = op.Data.Split(':');
                switch (state[0])
                {
                    case "answered": case "forwarded":
                        {
                            // Only "answered" and "forwarded" reach this block; every other state
                            // falls to the flag branch.
                            bool forwarded = state[0] == "forwarded";
                            // The third part is DateTime ticks in UTC. If it is missing or not a
                            // number, the current UTC time is used.
                            DateTime when = state.Length > 2
                                && long.TryParse(state[2], out long t)
                                    ? new DateTime(t, DateTimeKind.Utc) : DateTime.UtcNow;
                            JsonArray arr = new();
                            // All three extended properties are written in one PATCH, each
                            // choosing its value by forwarded versus answered. They only take
                            // effect together, as a single body.
                            arr.Add(new JsonObject { ["id"] = LastVerbProperty, ["value"] = forwarded ? "104" : "102" });
                            // The invariant culture and the fixed pattern with a literal Z keep
                            // the timestamp independent of the machine's locale.
                            arr.Add(new JsonObject { ["id"] = LastVerbTimeProperty, ["value"] = when.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) });
                            arr.Add(new JsonObject { ["id"] = IconIndexProperty, ["value"] = forwarded ? "262" : "261" });
                            await PatchIgnoreMissingAsync(http, $"{root}/messages/{id}", new JsonObject
                            {
                                ["singleValueExtendedProperties"] = arr,
                            }, ct).ConfigureAwait(false);
                            break;
                        }
                    default:
                        {
                            // ElementAtOrDefault avoids an index error when Data has no colon.
                            // Traced: "complete:1" gives complete, "complete:0" gives notFlagged,
                            // "x:1" gives flagged, and "x" gives notFlagged.
                            string? flag = state[0] == "complete" && state.ElementAtOrDefault(1) == "1"
                                ? "complete"
                                : state.ElementAtOrDefault(1) == "1"
                                    ? "flagged" : "notFlagged";
                            JsonObject body = new() { ["flagStatus"] = flag };
                            // Only a flagged state with parsable ticks gets dates. The complete
                            // and notFlagged bodies carry flagStatus alone.
                            if (flag == "flagged" && state.Length > 2 && long.TryParse(state[2], out long date))
                            {    // Stichtag (UTC): dasselbe Datum als
                                 // Beginn und Fälligkeit
                                DateTime when = new(date, DateTimeKind.Utc);
                                // The time is written without a zone suffix because the zone
                                // travels separately in timeZone; both objects use the same
                                // instant.
                                body["startDateTime"] = new JsonObject
                                {
                                    ["dateTime"] = when.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                                    ["timeZone"] = "UTC",
                                };
                                body["dueDateTime"] = new JsonObject
                                {
                                    ["dateTime"] = when.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                                    ["timeZone"] = "UTC",
                                };
                            }
                            await PatchIgnoreMissingAsync(http,
                                $"{root}/messages/{id}",
                                new JsonObject { ["flag"] = body }, ct).ConfigureAwait(false);
                            break;
                        }
                }

                break;
            }

            case PendingOperationKind.SetCategories:
            {
                if (op.RemoteId.Length <= 0)
                {
                    break;
                }

                // Data is a JSON array of strings. A JSON null becomes an empty list, which clears
                // all categories on the server; malformed JSON throws.
                List<string>? categories = JsonSerializer.Deserialize<List<string>>(op.Data) ?? new();
                // An empty FolderId or a folder record that is no longer stored falls back to the
                // messages path.
                bool isCalendar = op.FolderId.Length > 0
                    && (await store.GetAsync<FolderItem>(Collections.Folders,
                        op.FolderId).ConfigureAwait(false))?.Kind == FolderKind.Calendar;
                string path = isCalendar
                    ? $"{root}/events/{id}"
                    : $"{root}/messages/{id}";
                await PatchIgnoreMissingAsync(http, path, new JsonObject { ["categories"] = StringArray(categories) }, ct).ConfigureAwait(false);
                break;
            }

            case PendingOperationKind.Move:
                {
                    if (op.RemoteId.Length <= 0)
                    {
                        break;
                    }

                    // The destination comes from op.TargetFolderId. If that folder is unknown or
                    // not yet created on the server, the move is dropped without a request.
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders,
                        op.TargetFolderId).ConfigureAwait(false);
                    if (folder?.RemoteId == null)
                    {
                        break;
                    }

                    // Declared outside the try so the finally block can dispose the response even
                    // when the store update throws. A NotFound response means the message no
                    // longer exists and ends the operation quietly.
                    JsonDocument? result = null;
                    try
                    {
                        // The move response describes the moved message, whose id is taken below
                        // as the new RemoteId.
                        result = await http.SendAsync(HttpMethod.Post, $"{root}/messages/{id}/move",
                            new JsonObject { ["destinationId"] = folder.RemoteId }, ct).ConfigureAwait(false);
                        MailItem? moved = await store.GetAsync<MailItem>(Collections.Messages,
                            op.ItemId).ConfigureAwait(false);
                        // If the local message was deleted meanwhile, only the server move takes
                        // effect.
                        if (moved != null && result != null)
                        {    // das Abbild zieht sofort um und übernimmt
                             // die neue Kennung
                            moved.RemoteId = Str(result.RootElement, "id");
                            // The local folder is set to the target right away, so later queued
                            // operations for this message use the new id and folder.
                            moved.FolderId = folder.Id;
                            await store.UpsertAsync(Collections.Messages, moved).ConfigureAwait(false);
                        }
                    }
                    catch (GraphException gex) when (gex.Status == HttpStatusCode.NotFound)
                    {
                        // spurlos verschwunden
                    }
                    finally
                    {
                        result?.Dispose();
                    }

                    break;
                }

            case PendingOperationKind.Delete:
                // permanentDelete is used rather than a plain DELETE, and a NotFound response is
                // treated as already done.
                if (op.RemoteId.Length > 0)
                {
                    try
                    {    // endgültig, nicht über den Papierkorb
                        using JsonDocument _d = await http.SendAsync(HttpMethod.Post,
                            $"{root}/messages/{id}/permanentDelete", null, ct).ConfigureAwait(false);
                    }
                    catch (GraphException gex) when (gex.Status == HttpStatusCode.NotFound)
                    {
                        // bereits endgültig entfernt
                    }
                }

                break;
            case PendingOperationKind.Send:
                {
                    // Both the stored message and its MIME blob are needed. If either is missing,
                    // the send is dropped without any report.
                    MailItem? sent = await store.GetAsync<MailItem>(Collections.Messages,
                        op.ItemId).ConfigureAwait(false);
                    byte[]? mime = sent == null ? null
                        : await store.GetBlobAsync(sent.Id).ConfigureAwait(false);
                    if (sent == null || mime == null)
                    {
                        break;
                    }

                    ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, sent.Subject));
                    // Absender aus einem geteilten Postfach: als dessen
                    // Eigentümer senden
                    string owner = sent.FromAddress.ToLowerInvariant();
                    // A sender found in the shared list sends through that mailbox's root; every
                    // other sender sends through "/me".
                    string der = SharedList(ctx.Account).Contains(owner) ? Root(owner) : "/me";
                    await http.SendMimeAsync(mime, ct, der)
                        .ConfigureAwait(false);
                    // This runs only after SendMimeAsync returned. If sending throws, the local
                    // item stays where it was.
                    await ImapConnector.MoveOutboxItemToSentAsync(store, sent).ConfigureAwait(false);
                    // An empty key stands for the account's own mailbox and the owner address for
                    // a shared one; the same key selects the mailbox for the sent-items sync
                    // below.
                    string key = der == "/me" ? string.Empty : owner;
                    // Stores the time until which this mailbox stays marked for sent-items
                    // follow-up: now plus SentFollowUp.
                    _sentMailboxes[key] = DateTime.UtcNow + SentFollowUp;
                    // Waits two seconds before reading the sent items. Cancelling ct during the
                    // wait throws, and then the sync below does not run.
                    await Task.Delay(TimeSpan.FromSeconds(2), ct).ConfigureAwait(false);
                    await SyncSentItemsAsync(http, ctx, key, ct).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.Append:
                {
                    // Append uploads a locally stored message into its own folder on the server,
                    // taking the folder from item.FolderId rather than from the operation.
                    MailItem? item = await store.GetAsync<MailItem>(Collections.Messages,
                        op.ItemId).ConfigureAwait(false);
                    FolderItem? appendTarget = item == null ? null
                        : await store.GetAsync<FolderItem>(
                            Collections.Folders, item.FolderId).ConfigureAwait(false);
                    byte[]? mime = item == null ? null
                        : await store.GetBlobAsync(item.Id).ConfigureAwait(false);
                    // Throwing keeps the operation from finishing silently while the target folder
                    // still has no server id, unless the message is already uploaded or the folder
                    // belongs to a group mailbox.
                    if (appendTarget != null && appendTarget.RemoteId == null
                        && item?.RemoteId == null
                        && !IsGroupMailbox(appendTarget.Mailbox))
                    {
                        throw new InvalidOperationException(L.T(
                            "Ordner „{0}“ ist noch nicht auf dem Server angelegt.",
                            appendTarget.Name));
                    }
                    // A message that already has a RemoteId is skipped, so running the operation
                    // again does not upload a second copy. Group mailboxes and missing blobs are
                    // skipped as well.
                    if (item == null || appendTarget?.RemoteId == null || mime == null
                        || item.RemoteId != null
                        || IsGroupMailbox(appendTarget.Mailbox))
                    {
                        break;
                    }
                    ctx.Report(L.T("{0}: \"{1}\" nach {2} übertragen", ctx.Account.DisplayName, item.Subject, appendTarget.Name));
                    // CreateMessageAsync returns the server id of the new message.
                    string created = await CreateMessageAsync(http, appendTarget, item,
                        mime, ct).ConfigureAwait(false);
                    // The message is read again after the upload so changes made while awaiting
                    // are kept. If it was deleted in that time, the new server id is not recorded.
                    item = await store.GetAsync<MailItem>(Collections.Messages,
                        op.ItemId).ConfigureAwait(false);
                    if (item == null)
                    {
                        break;
                    }

                    item.RemoteId = created;
                    // Once the message exists on the server it is no longer treated as a local
                    // draft.
                    item.IsDraft = false;
                    await store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.CreateFolder:
                {
                    // For CreateFolder, op.ItemId is the local folder id. A folder that already
                    // has a RemoteId is skipped, which prevents a second server folder.
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders,
                        op.ItemId).ConfigureAwait(false);
                    if (folder == null || folder.RemoteId != null)
                    {
                        break;
                    }
                    // The parent matters only for mail folders. They are created under the
                    // parent's childFolders unless the parent is absent, has no server id, or its
                    // id starts with SharedRootPrefix; then they go top level. Task lists are
                    // always created under "/me", and other kinds send nothing.
                    FolderItem? parent = folder.ParentId != null
                        ? await store.GetAsync<FolderItem>(Collections.Folders,
                            folder.ParentId).ConfigureAwait(false)
                        : null;
                    using JsonDocument? _r = folder.Kind switch
                    {
                        FolderKind.Calendar => await http.SendAsync(HttpMethod.Post,
                            $"{Root(folder.Mailbox)}/calendars",
                            new JsonObject { ["name"] = folder.Name }, ct).ConfigureAwait(false),
                        FolderKind.Contacts => await http.SendAsync(HttpMethod.Post,
                            $"{Root(folder.Mailbox)}/contactFolders",
                            new JsonObject { ["displayName"] = folder.Name }, ct).ConfigureAwait(false),
                        FolderKind.Tasks => await http.SendAsync(HttpMethod.Post,
                            "/me/todo/lists", new JsonObject { ["displayName"] = folder.Name }, ct).ConfigureAwait(false),
                        FolderKind.Mail => await http.SendAsync(HttpMethod.Post, parent?.RemoteId != null && !parent.RemoteId!.StartsWith(SharedRootPrefix, StringComparison.Ordinal) ? $"{Root(folder.Mailbox)}/mailFolders/{Escape(parent.RemoteId!)}/childFolders" : $"{Root(folder.Mailbox)}/mailFolders",
                            new JsonObject { ["displayName"] = folder.Name }, ct).ConfigureAwait(false),
                        _ => null
                    };
                    // A null response, including the one for unsupported kinds, leaves the folder
                    // without a server id.
                    if (_r != null)
                    {
                        // Saving the server id lets later rename, move and delete operations
                        // address this folder.
                        folder.RemoteId = Str(_r.RootElement, "id");
                        await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
                    }

                    break;
                }

            case PendingOperationKind.RenameFolder:
                {
                    if (op.RemoteId.Length <= 0)
                    {
                        break;
                    }

                    // The new name is read from the current local folder record, not from Data.
                    // Calendars take the "name" property; contacts, tasks and every other kind
                    // take "displayName", with unknown kinds handled as mail folders.
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders,
                        op.ItemId).ConfigureAwait(false);
                    if (folder == null)
                    {
                        break;
                    }

                    (string path, string key) = folder.Kind switch
                    {
                        FolderKind.Calendar => ($"{Root(folder.Mailbox)}/calendars/{id}", "name"),
                        FolderKind.Contacts => ($"{Root(folder.Mailbox)}/contactFolders/{id}", "displayName"),
                        FolderKind.Tasks => ($"/me/todo/lists/{id}", "displayName"),
                        _ => ($"{Root(folder.Mailbox)}/mailFolders/{id}", "displayName")
                    };
                    using JsonDocument _r = await http.SendAsync(HttpMethod.Patch, path,
                        new JsonObject { [key] = folder.Name }, ct).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.MoveFolder:
                {
                    if (op.RemoteId.Length <= 0)
                    {
                        break;
                    }

                    // The target is the folder's current local parent, so the parent must already
                    // be updated in the store when this runs. Only mail folders are addressed
                    // here.
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders,
                        op.ItemId).ConfigureAwait(false);
                    FolderItem? newParent = folder?.ParentId == null ? null : await store.GetAsync<FolderItem>(Collections.Folders,
                        folder.ParentId).ConfigureAwait(false);
                    string? target = newParent?.RemoteId;
                    // Without a parent, with a parent that has no server id, or with a shared-root
                    // pseudo-folder as parent, the folder moves to "msgfolderroot", the top of the
                    // mailbox.
                    string? destination = target != null && !target.StartsWith(SharedRootPrefix, StringComparison.Ordinal)
                        ? target : "msgfolderroot";
                    using JsonDocument _r = await http.SendAsync(HttpMethod.Post,
                        $"{root}/mailFolders/{id}/move", new JsonObject { ["destinationId"] = destination }, ct).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.DeleteFolder:
                if (op.RemoteId.Length <= 0)
                {
                    break;
                }

                {
                    // The kind comes from parts[0] because the local folder record may be gone.
                    // "Calendar", "Contacts" and "Tasks" select their collections, and anything
                    // else deletes a mail folder.
                    string path = parts[0] switch
                    {
                        "Calendar" => $"{root}/calendars/{id}",
                        "Contacts" => $"{root}/contactFolders/{id}",
                        "Tasks" => $"/me/todo/lists/{id}",
                        _ => $"{root}/mailFolders/{id}"
                    };
                    using JsonDocument _ = await http.SendAsync(HttpMethod.Delete, path, ct: ct).ConfigureAwait(false);
                }

                break;
            case PendingOperationKind.EmptyFolder:
                {    // auf dem Server leeren
                    // EmptyFolder reads the first 100 message ids again each round and deletes
                    // them permanently, so at most BodiesPerRound × 100 messages are removed per
                    // run.
                    FolderItem? folder = await store.GetAsync<FolderItem>(Collections.Folders,
                        op.FolderId).ConfigureAwait(false);
                    if (folder?.RemoteId == null)
                    {
                        break;
                    }

                    for (int _p = 0; _p < BodiesPerRound; _p++)
                    {
                        using JsonDocument? page = await http.GetAsync(
                            $"{Root(folder.Mailbox)}/mailFolders/{Escape(folder.RemoteId)}" +
                            "/messages?$select=id&$top=100", ct).ConfigureAwait(false);
                        // The first page is queried again each round instead of following a next
                        // link, since the messages already deleted drop out of the results.
                        List<string> ids = page.RootElement.GetProperty("value")
                            .EnumerateArray().Select(m => Str(m, "id")).ToList();
                        // An empty page means the folder is empty and ends the loop early.
                        if (ids.Count == 0)
                        {
                            break;
                        }

                        foreach (string messageId in ids)
                        {
                            try
                            {
                                using JsonDocument _r = await http.SendAsync(HttpMethod.Post,
                                    $"{root}/messages/{Escape(messageId)}" +
                                    "/permanentDelete", ct: ct).ConfigureAwait(false);
                            }
                            catch (GraphException gex) when (gex.Status == HttpStatusCode.NotFound)
                            {
                                // bereits weg
                            }
                        }
                    }

                    break;
                }

            case PendingOperationKind.UpsertEvent:
                {
                    // UpsertEvent creates the event when it has no RemoteId and otherwise patches
                    // it.
                    CalendarEvent? evt = await store.GetAsync<CalendarEvent>(Collections.Events,
                        op.ItemId).ConfigureAwait(false);
                    if (evt == null)
                    {
                        break;
                    }

                    FolderItem? evtTarget = await store.GetAsync<FolderItem>(
                        Collections.Folders, evt.FolderId).ConfigureAwait(false);
                    // Creation needs the target calendar to exist on the server; otherwise the
                    // operation is dropped.
                    if (evt.RemoteId == null)
                    {
                        if (evtTarget?.RemoteId == null)
                        {
                            break;
                        }

                        using JsonDocument _new = await http.SendAsync(HttpMethod.Post,
                            $"{CalendarPath(evtTarget)}/events", EventJson(evt, true, true), ct).ConfigureAwait(false);
                        // For a series the server generates the occurrences. A null creation
                        // response or a failed load makes the session run another pass, and the
                        // local placeholder is deleted in both cases.
                        if (evt.Recurrence != null
                            && evt.Recurrence.Frequency != RecurrenceFrequency.None)
                        {    // Serie: die Vorkommen kommen vom Server, der
                             // lokale Eintrag entfällt
                            if (_new == null || !await LoadCreatedSeriesAsync(http, ctx, evtTarget,
                                Str(_new.RootElement, "id"), ct).ConfigureAwait(false))
                            {
                                ctx.Session.SignalWork();
                            }

                            await store.DeleteAsync<CalendarEvent>(Collections.Events,
                                evt.Id, evt.FolderId).ConfigureAwait(false);
                        }
                        else if (_new != null)
                        {
                            // For a single event, the server id, the change key and the fields
                            // applied by ApplyCreatedMeeting are copied back and stored.
                            evt.RemoteId = Str(_new.RootElement, "id");
                            evt.RemoteChangeKey = Str(_new.RootElement, "changeKey");
                            ApplyCreatedMeeting(evt, _new.RootElement);
                            await store.UpsertAsync(Collections.Events, evt).ConfigureAwait(false);
                        }

                        break;
                    }

                    // „series“: die Änderung gilt dem Serienmaster
                    bool own = op.Data == "series" && evt.SeriesMasterRemoteId.Length > 0;
                    string respond = own ? $"{root}/events/{Escape(evt.SeriesMasterRemoteId)}"
                        : $"{root}/events/{Escape(evt.RemoteId)}";
                    using JsonDocument? _r = await http.SendAsync(HttpMethod.Patch, respond,
                        EventJson(evt, !own, false), ct).ConfigureAwait(false);
                    // A response for the master does not describe this occurrence, so its change
                    // key and fields are kept as they are.
                    if (_r != null && !own)
                    {    // beim Serienmaster bleibt das Vorkommen
                         // unangetastet
                        evt.RemoteChangeKey = Str(_r.RootElement, "changeKey");
                        ApplyCreatedMeeting(evt, _r.RootElement);
                        await store.UpsertAsync(Collections.Events, evt).ConfigureAwait(false);
                    }

                    break;
                }

            case PendingOperationKind.DeleteEvent:
                // Only Data "cancel" tries a cancellation first; every other value deletes
                // directly.
                if (op.RemoteId.Length > 0)
                {    // verschickte Besprechung absagen statt löschen –
                    // der Server versendet die Mitteilung an die
                    // eingeladenen Personen
                    if (op.Data == "cancel")
                    {
                        // A successful cancel or a NotFound response ends the case there.
                        // BadRequest and Forbidden fall through to the plain DELETE below, and
                        // other errors propagate.
                        try
                        {
                            using JsonDocument _c = await http.SendAsync(HttpMethod.Post,
                                $"{root}/events/{id}/cancel",
                                new JsonObject { ["comment"] = string.Empty }, ct)
                                .ConfigureAwait(false);
                            break;
                        }
                        catch (GraphException gex) when (gex.Status == HttpStatusCode.NotFound)
                        {
                            break;
                        }
                        catch (GraphException gex) when (
                            gex.Status is HttpStatusCode.BadRequest or HttpStatusCode.Forbidden)
                        {    // nicht abzusagen: stattdessen löschen
                            // After logging, control continues to the DELETE request below.
                            Log.Info(
                                "Besprechung absagen nicht möglich, wird gelöscht: "
                                + gex.Message);
                        }
                    }

                    using JsonDocument _d = await http.SendAsync(HttpMethod.Delete,
                        $"{root}/events/{id}", ct: ct).ConfigureAwait(false);
                }

                break;
            case PendingOperationKind.RespondEvent:
                {
                    if (op.RemoteId.Length <= 0)
                    {
                        break;
                    }

                    // "accept" maps to accept and "tentative" to tentativelyAccept; anything else,
                    // including an empty Data, declines. sendResponse true asks the server to
                    // notify the organizer.
                    string response = op.Data switch
                    {
                        "accept" => "accept", "tentative" => "tentativelyAccept", _ => "decline"
                    };
                    using JsonDocument? _r = await http.SendAsync(HttpMethod.Post,
                        $"{root}/events/{id}/{response}",
                        new JsonObject { ["sendResponse"] = true }, ct).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.DismissReminder:
                if (op.RemoteId.Length <= 0)
                {
                    break;
                }

                // Dismissing takes no body.
                await ReminderActionAsync(http,
                    $"{root}/events/{id}/dismissReminder", null, ct).ConfigureAwait(false);

                break;
            case PendingOperationKind.SnoozeReminder:
                // Data is parsed with the invariant culture; a time without a zone is taken as UTC
                // and any offset is converted to UTC. Text that does not parse drops the
                // operation.
                if (op.RemoteId.Length <= 0
                    || !DateTime.TryParse(op.Data, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime until))
                {
                    break;
                }

                {
                    // Zone formats the UTC time into the body's newReminderTime value.
                    await ReminderActionAsync(http,
                        $"{root}/events/{id}/snoozeReminder",
                        new JsonObject { ["newReminderTime"] = Zone(until, false) }, ct).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.UpsertContact:
                {
                    // Contact groups are not sent; only single contacts are created or patched.
                    ContactItem? contact = await store.GetAsync<ContactItem>(Collections.Contacts,
                        op.ItemId).ConfigureAwait(false);
                    if (contact == null || contact.IsGroup)
                    {
                        break;
                    }

                    if (contact.RemoteId == null)
                    {
                        FolderItem? contactTarget = await store.GetAsync<FolderItem>(
                            Collections.Folders, contact.FolderId).ConfigureAwait(false);
                        // A contact folder that is missing, has no server id, or has the server id
                        // "default" sends the contact to the mailbox's main contacts collection;
                        // any other folder uses its own contacts path.
                        string block = contactTarget?.RemoteId == null || contactTarget.RemoteId == "default"
                            ? $"{root}/contacts"
                            : $"{root}/contactFolders/{Escape(contactTarget.RemoteId)}/contacts";
                        using JsonDocument _new = await http.SendAsync(HttpMethod.Post,
                            block, ContactJson(contact), ct).ConfigureAwait(false);
                        // Storing the new id makes later runs take the PATCH path instead of
                        // creating a duplicate.
                        if (_new != null)
                        {
                            contact.RemoteId = Str(_new.RootElement, "id");
                            contact.RemoteChangeKey = Str(_new.RootElement, "changeKey");
                            await store.UpsertAsync(Collections.Contacts, contact).ConfigureAwait(false);
                        }

                        break;
                    }

                    // Updates address the contact by id under the root contacts path, whatever
                    // folder it is in.
                    using (
                        JsonDocument _ = await http.SendAsync(HttpMethod.Patch, $"{root}/contacts/{Escape(contact.RemoteId)}",
                            ContactJson(contact), ct).ConfigureAwait(false))
                    {
                        if (_ != null)
                        {
                            contact.RemoteChangeKey = Str(_.RootElement, "changeKey");
                            await store.UpsertAsync(Collections.Contacts, contact).ConfigureAwait(false);
                        }
                    }

                    break;
                }

            case PendingOperationKind.DeleteContact:
                if (op.RemoteId.Length > 0)
                {
                    using JsonDocument _ = await http.SendAsync(HttpMethod.Delete, $"{root}/contacts/{id}", ct: ct).ConfigureAwait(false);
                }

                break;
            case PendingOperationKind.UpsertTask:
                {
                    TaskItem? task = await store.GetAsync<TaskItem>(Collections.Tasks,
                        op.ItemId).ConfigureAwait(false);
                    if (task == null)
                    {
                        break;
                    }

                    FolderItem? list = await store.GetAsync<FolderItem>(Collections.Folders,
                        task.FolderId).ConfigureAwait(false);
                    if (list?.RemoteId == null)
                    {
                        break;
                    }

                    // Without a RemoteId the task is created with POST, otherwise it is patched.
                    // The id is read from either response.
                    string listId = Escape(list.RemoteId);
                    using JsonDocument? _saved = task.RemoteId == null
                        ? await http.SendAsync(HttpMethod.Post, $"/me/todo/lists/{listId}/tasks", TaskJson(task), ct).ConfigureAwait(false)
                        : await http.SendAsync(HttpMethod.Patch,
                            $"/me/todo/lists/{listId}/tasks/{Escape(task.RemoteId)}",
                            TaskJson(task), ct).ConfigureAwait(false);
                    if (_saved != null)
                    {
                        task.RemoteId = Str(_saved.RootElement, "id");
                        // Tasks keep lastModifiedDateTime as their change key instead of a
                        // changeKey property.
                        task.RemoteChangeKey = Str(_saved.RootElement, "lastModifiedDateTime");
                        await store.UpsertAsync(Collections.Tasks, task).ConfigureAwait(false);
                    }

                    break;
                }

            case PendingOperationKind.DeleteTask:
                {
                    if (op.RemoteId.Length <= 0)
                    {
                        break;
                    }

                    // The list comes from op.FolderId rather than from a stored task record;
                    // without a server id for the list the delete is dropped.
                    FolderItem? list = await store.GetAsync<FolderItem>(Collections.Folders,
                        op.FolderId).ConfigureAwait(false);
                    if (list?.RemoteId == null)
                    {
                        break;
                    }

                    using JsonDocument _ = await http.SendAsync(HttpMethod.Delete, $"/me/todo/lists/{Escape(list.RemoteId)}/tasks/{id}", ct: ct).ConfigureAwait(false);
                    break;
                }

            case PendingOperationKind.SetAutoReply:
                {
                    // Data is a serialized AutoReplySettings; a JSON null falls back to default
                    // settings. Missing start or end times are sent as JSON null.
                    AutoReplySettings settings = JsonSerializer.Deserialize<AutoReplySettings>(op.Data)
                        ?? new AutoReplySettings();
                    using JsonDocument _ = await http.SendAsync(HttpMethod.Patch, "/me/mailboxSettings", new JsonObject
                    {
                        ["automaticRepliesSetting"] = new JsonObject
                        {
                            ["status"] = settings.Status,
                            ["internalReplyMessage"] = settings.InternalMessage,
                            ["externalReplyMessage"] = settings.ExternalMessage,
                            ["externalAudience"] = settings.ExternalAudience,
                            ["scheduledStartDateTime"] = settings.StartUtc.HasValue ? Zone(settings.StartUtc.Value, false) : null,
                            ["scheduledEndDateTime"] = settings.EndUtc.HasValue ? Zone(settings.EndUtc.Value, false) : null,
                        }
                    }, ct).ConfigureAwait(false);
                    // The settings are stored with ReadUtc only after the PATCH succeeds. If the
                    // request throws, the stored copy stays unchanged.
                    settings.ReadUtc = DateTime.UtcNow;
                    await store.SetSettingAsync(AutoReplyKey(ctx.Account.Id), settings).ConfigureAwait(false);
                    break;
                }
        }
    }
}
