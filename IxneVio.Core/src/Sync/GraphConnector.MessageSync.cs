/*
 * Keeps one mail folder's local copy in step with the Microsoft Graph mailbox. SyncMessagesAsync
 * walks the pages of a delta query, either fresh or resumed from the stored deltaLink in
 * folder.SyncState. It deletes removed messages and upserts changed ones, enriching them through
 * ApplyLastVerbsAsync, which batches requests and hands each result to ApplyLastVerb. After a
 * complete initial run, RemoveUnseenAsync drops local copies the server no longer listed.
 * FetchNewestMissingAsync and ReconcileFolderAsync are catch-up passes that add messages the delta
 * query missed. All of them share the SyncContext (store, offline window, items with pending
 * changes, new inbox list) and skip messages with pending local work.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
	/// <summary>Aktualisiert den Beantwortet-/Weitergeleitet-Status einer Nachricht aus ihren Erweiterungseigenschaften (letzter Vorgang: 102 Antwort, 103 Allen antworten, 104 Weiterleitung; dazu der Zeitpunkt des Vorgangs).</summary>
	private static void ApplyLastVerb(MailItem item, JsonElement props)
	{
		// Both stay null when their property is absent; a null lastVerb matches no case, so the
		// item is left untouched. If an id repeats, the later entry wins.
		string? lastVerb = null;
		DateTime? at = null;
		foreach (JsonElement p in props.EnumerateArray())
		{
			string id = Str(p, "id");
			if (string.Equals(id, LastVerbProperty, StringComparison.OrdinalIgnoreCase))
			{
				lastVerb = Str(p, "value");
			}
			else if (string.Equals(id, LastVerbTimeProperty, StringComparison.OrdinalIgnoreCase))
			{
				at = Date(p, "value");
			}
		}

		// Only these three values change the item, and the flags are only ever set here, never
		// cleared.
		switch (lastVerb)
		{
			case "102": // Antwort
			case "103": // Allen antworten
				item.IsAnswered = true;
				// The timestamp only moves forward: stored 10:00 and incoming 09:00 keeps 10:00. A
				// missing time still sets the flag without touching the timestamp.
				if (at is not null && (item.AnsweredUtc is null || at > item.AnsweredUtc))
				{
					item.AnsweredUtc = at;
				}

				break;

			case "104": // Nachricht wurde weitergeleitet
				item.IsForwarded = true;
				if (at is not null && (item.ForwardedUtc is null || at > item.ForwardedUtc))
				{
					item.ForwardedUtc = at;
				}

				break;
		}
	}

	/// <summary>Gleicht die Nachrichten eines Ordners über die Änderungsabfrage (delta) ab; ohne gültigen Änderungsstand beginnt ein Initiallauf, der im Anschluss lokale Kopien entfernt, die der Server nicht mehr meldet.</summary>
	private static async Task SyncMessagesAsync(GraphHttp http, FolderItem folder, SyncContext ctx, CancellationToken ct, Dictionary<string, (int Total, int Unread)>? serverCounts = null)
	{
		IMailStore store = ctx.Store;
		DateTime since = ctx.OfflineSinceUtc;

		// Der Offline-Zeitraum reicht weiter zurück als der zwischengespeicherte: neu beginnen
		if (folder.SyncState.Length > 0 && folder.CachedSinceUtc is DateTime cachedSince && since < cachedSince.AddDays(-2))
		{
			// Clearing the state forces an initial run. For example, if the cached window began on
			// day 10, a new window starting on day 7 restarts (7 < 8), while day 9 would not.
			folder.SyncState = string.Empty;
		}

		// States saved under an older format are discarded; because every initial run sets format
		// 2, states stored by this code are kept.
		if (folder.SyncState.Length > 0 && folder.SyncFormat < 2)
		{
			folder.SyncState = string.Empty;
		}

		// Decided only after both resets above, so either reset turns this call into an initial
		// run.
		bool initial = string.IsNullOrEmpty(folder.SyncState);
		if (initial)
		{
			folder.SyncFormat = 2;
		}

		// The initial URL adds the receivedDateTime filter only when the offline window is
		// limited; a resumed run uses the stored deltaLink verbatim as a complete URL.
		string? url = initial
			? $"{Root(folder.Mailbox)}/mailFolders/{Escape(folder.RemoteId)}/messages/delta?$select={MessageSelect}"
				+ (ctx.OfflineLimited ? FormattableString.Invariant($"&$filter=receivedDateTime+ge+{since:yyyy-MM-ddTHH:mm:ssZ}") : string.Empty)
			: folder.SyncState;
		// Collected only in initial runs, because resumed delta pages list just the changes, not
		// every message, which RemoveUnseenAsync would need.
		HashSet<string>? seen = initial ? new HashSet<string>() : null;
		int pages = 0;
		while (url != null)
		{
			ct.ThrowIfCancellationRequested();
			JsonDocument doc;
			try
			{
				doc = await http.GetAsync(url, ct).ConfigureAwait(false);
			}
			catch (GraphException ex) when (!initial && (ex.Status == HttpStatusCode.Gone || ex.Status == HttpStatusCode.BadRequest))
			{
				// Änderungsstand ungültig: die nächste Runde beginnt neu
				folder.SyncState = string.Empty;
				// Only resumed runs reach this handler, for 410 or 400; an initial run lets the
				// exception propagate. Pages already written stay stored, and the empty state
				// makes the next call initial.
				await store.UpsertAsync<FolderItem>(Collections.Folders, folder).ConfigureAwait(false);
				return;
			}

			using (doc)
			{
				JsonElement root = doc.RootElement;
				List<MailItem> upserts = [];
				foreach (JsonElement m in root.GetProperty("value").EnumerateArray())
				{
					string id = Str(m, "id");
					// Removed ids are added too, so they still count as reported by the server.
					seen?.Add(id);
					// Tombstone entry: matching local copies are deleted, blob before record,
					// except those with pending local changes.
					if (m.TryGetProperty("@removed", out _))
					{
						List<KeyValuePair<string, string>> removed = await store.QueryKeysAsync<MailItem>(
							Collections.Messages, StoreQuery.By(nameof(MailItem.FolderId), folder.Id).Where(nameof(MailItem.RemoteId), id), nameof(MailItem.RemoteId)).ConfigureAwait(false);
						foreach (KeyValuePair<string, string> key in removed.Where(r => !ctx.ItemsWithPendingChanges.Contains(r.Key)))
						{
							await store.DeleteBlobAsync(key.Key).ConfigureAwait(false);
							await store.DeleteAsync<MailItem>(Collections.Messages, key.Key, folder.Id).ConfigureAwait(false);
						}

						continue;
					}

					// Looked up across the whole account, so a message the server moved into this
					// folder is reassigned by setting FolderId rather than stored twice.
					MailItem? existing = (await store.QueryAsync<MailItem>(
						Collections.Messages, StoreQuery.By(nameof(MailItem.AccountId), ctx.Account.Id).Where(nameof(MailItem.RemoteId), id).Limit(1, 0)).ConfigureAwait(false)).FirstOrDefault();
					// Pending local changes take precedence over the server state until they have
					// been sent.
					if (existing != null && ctx.ItemsWithPendingChanges.Contains(existing.Id))
					{
						continue;
					}

					bool isNew = existing == null;
					MailItem item = existing ?? new MailItem { AccountId = ctx.Account.Id, RemoteId = id };
					item.FolderId = folder.Id;
					ApplyMessage(item, m);
					// The check comes after ApplyMessage so ReceivedUtc is filled; new messages
					// older than the window are dropped, but only if the server actually supplied
					// receivedDateTime.
					if (isNew && ctx.OfflineLimited && item.ReceivedUtc < since && Date(m, "receivedDateTime") is not null)
					{
						continue;
					}

					item.ModifiedUtc = DateTime.UtcNow;
					upserts.Add(item);
					if (isNew && RuleEngine.IsNewIncoming(folder, initial, item, ctx.SharedInboxRules))
					{
						item.RulesPending = true;
						ctx.NewInboxMessages.Add(item);
					}
				}

				// Enriching before the write stores the answered and forwarded flags in the same
				// upsert.
				await ApplyLastVerbsAsync(http, folder.Mailbox, upserts, ct).ConfigureAwait(false);
				await store.UpsertManyAsync<MailItem>(Collections.Messages, upserts).ConfigureAwait(false);
				if (root.TryGetProperty("@odata.nextLink", out JsonElement next))
				{
					url = next.GetString();
					// Progress is reported every fifth page of an initial run (pages 5, 10, …).
					if (initial && ++pages % 5 == 0)
					{
						ctx.Report(L.T("{0}: {1} ({2} Nachrichten)", new object[] { ctx.Account.DisplayName, folder.Name, pages * BodiesPerRound }));
					}

					// Every folder except the Inbox gets a checkpoint between pages.
					if (folder.Special != SpecialFolder.Inbox)
					{
						await ctx.CheckpointAsync(ct).ConfigureAwait(false);
					}
				}
				else
				{
					url = null;
					// The deltaLink arrives only on the last page. If it is missing, an initial
					// run leaves SyncState empty, so RemoveUnseenAsync is skipped and the next
					// call starts over.
					if (root.TryGetProperty("@odata.deltaLink", out JsonElement delta))
					{
						folder.SyncState = delta.GetString() ?? string.Empty;
					}
				}
			}
		}

		// Deletion of unseen copies runs only after an initial run that ended with a valid
		// deltaLink.
		if (seen != null && folder.SyncState.Length > 0)
		{
			await RemoveUnseenAsync(store, folder, seen, since, ctx).ConfigureAwait(false);
		}

		folder.LastSyncUtc = DateTime.UtcNow;
		// Recording the window used here feeds the restart check at the top on the next call.
		folder.CachedSinceUtc = since;
		// Counts are keyed by folder.Id; without an entry the previous counts remain.
		if (serverCounts != null && serverCounts.TryGetValue(folder.Id, out (int Total, int Unread) counts))
		{
			folder.TotalCount = counts.Total;
			folder.UnreadCount = counts.Unread;
		}

		await store.UpsertAsync<FolderItem>(Collections.Folders, folder).ConfigureAwait(false);
	}

	/// <summary>Fragt die neuesten Nachrichten eines Ordners ab und übernimmt jene, die lokal fehlen, obwohl die Änderungsabfrage sie nicht gemeldet hat.</summary>
	private static async Task FetchNewestMissingAsync(GraphHttp http, FolderItem folder, SyncContext ctx, CancellationToken ct)
	{
		if (folder.RemoteId == null)
		{
			return;
		}

		IMailStore store = ctx.Store;
		// A single page of the NewestCheckCount newest messages, newest first; no nextLink is
		// followed.
		string url = $"{Root(folder.Mailbox)}/mailFolders/{Escape(folder.RemoteId)}/messages?$select={MessageSelect}{MessageExpand}&$orderby=receivedDateTime+desc&$top={NewestCheckCount}";
		JsonDocument doc;
		try
		{
			doc = await http.GetAsync(url, ct).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is GraphException or HttpRequestException)
		{
			// Errors end this best-effort pass silently, with nothing written.
			return;
		}

		HashSet<string>? pending = null;
		List<MailItem> added = [];
		using (doc)
		{
			foreach (JsonElement m in doc.RootElement.GetProperty("value").EnumerateArray())
			{
				string id = Str(m, "id");
				if (id.Length == 0)
				{
					continue;
				}

				// Loaded lazily and only once, and only if some message carries an id.
				pending ??= await PendingRemoteIdsAsync(ctx).ConfigureAwait(false);
				if (pending.Contains(id))
				{
					continue;
				}

				// Checked across the whole account, so a message stored in another folder is not
				// duplicated here.
				List<KeyValuePair<string, string>> hits = await store.QueryKeysAsync<MailItem>(
					Collections.Messages, StoreQuery.By(nameof(MailItem.AccountId), ctx.Account.Id).Where(nameof(MailItem.RemoteId), id), nameof(MailItem.RemoteId)).ConfigureAwait(false);
				if (hits.Count > 0)
				{
					continue;
				}

				MailItem item = new() { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = id };
				ApplyMessage(item, m);
				if (ctx.OfflineLimited && item.ReceivedUtc < ctx.OfflineSinceUtc)
				{
					continue;
				}

				item.ModifiedUtc = DateTime.UtcNow;
				added.Add(item);
				// Passes false for the initial flag because this pass always runs outside an
				// initial delta run.
				if (RuleEngine.IsNewIncoming(folder, false, item, ctx.SharedInboxRules))
				{
					item.RulesPending = true;
					ctx.NewInboxMessages.Add(item);
				}
			}
		}

		// Nothing is written or logged when no gaps were found.
		if (added.Count == 0)
		{
			return;
		}

		await store.UpsertManyAsync<MailItem>(Collections.Messages, added).ConfigureAwait(false);
		Log.Info($"{ctx.Account.DisplayName}: {added.Count} Nachricht(en) in {folder.Name} übernommen, die die Delta-Abfrage nicht gemeldet hat (neueste vom {added.Max(i => i.ReceivedUtc):u})");
	}

	/// <summary>Server-IDs der Nachrichten, für die noch ausstehende Vorgänge des Kontos vorliegen.</summary>
	private static async Task<HashSet<string>> PendingRemoteIdsAsync(SyncContext ctx)
	{
		// Empty remote ids are dropped; the set compares ordinally, like the server ids it is
		// checked against.
		return (await ctx.Store.QueryAsync<PendingOperation>(Collections.Pending, StoreQuery.By("AccountId", ctx.Account.Id)).ConfigureAwait(false))
			.Select(p => p.RemoteId)
			.Where(r => r.Length > 0)
			.ToHashSet(StringComparer.Ordinal);
	}

	/// <summary>Vergleicht die Nachrichtenzahl eines Ordners im Offline-Zeitraum mit dem Server und übernimmt fehlende Nachrichten (höchstens <see cref="ReconcileMax"/> je Abgleich).</summary>
	private static async Task ReconcileFolderAsync(GraphHttp http, FolderItem folder, SyncContext ctx, (int Total, int Unread)? serverCount, CancellationToken ct)
	{
		// Skipped for folders without a remote id, folders marked NoSync, folders with no delta
		// state yet, and group mailboxes.
		if (folder.RemoteId == null || folder.NoSync || folder.SyncState.Length == 0 || IsGroupMailbox(folder.Mailbox))
		{
			return;
		}

		IMailStore store = ctx.Store;
		List<KeyValuePair<string, string>> local = await store.QueryKeysAsync<MailItem>(
			Collections.Messages, StoreQuery.By(nameof(MailItem.FolderId), folder.Id), nameof(MailItem.RemoteId)).ConfigureAwait(false);
		// Cheap exit: no request is made when the server's total does not exceed the local count.
		// A missing serverCount always proceeds.
		if (serverCount is { } counts && counts.Total <= local.Count)
		{
			return;
		}

		DateTime since = ctx.OfflineSinceUtc;
		string filter = ctx.OfflineLimited ? FormattableString.Invariant($"&$filter=receivedDateTime+ge+{since:yyyy-MM-ddTHH:mm:ssZ}") : string.Empty;
		string baseUrl = Root(folder.Mailbox) + "/mailFolders/" + Escape(folder.RemoteId) + "/messages";
		try
		{
			int serverInWindow;
			// $top=1 with $count=true returns only the count; a missing or non-numeric count ends
			// the check.
			using (JsonDocument countDoc = await http.GetAsync(baseUrl + "?$select=id&$top=1&$count=true" + filter, ct).ConfigureAwait(false))
			{
				if (!countDoc.RootElement.TryGetProperty("@odata.count", out JsonElement total) || total.ValueKind != JsonValueKind.Number)
				{
					return;
				}

				serverInWindow = total.GetInt32();
			}

			// Both sides are counted over the same window: server 120 against local 115 reports 5
			// missing.
			int localInWindow = ctx.OfflineLimited
				? (await store.QueryKeysAsync<MailItem>(
					Collections.Messages, StoreQuery.By(nameof(MailItem.FolderId), folder.Id).Where(nameof(MailItem.ReceivedUtc), QueryOp.Ge, since), nameof(MailItem.RemoteId)).ConfigureAwait(false)).Count
				: local.Count;
			if (serverInWindow <= localInWindow)
			{
				return;
			}

			ctx.Report(L.T("{0}: {1} ({2} fehlende Nachrichten)", new object[] { ctx.Account.DisplayName, folder.Name, serverInWindow - localInWindow }));
			// Seeded from this folder's local keys and grown as messages are added, so later pages
			// skip them.
			HashSet<string> known = local.Select(k => k.Value).Where(r => r.Length > 0).ToHashSet(StringComparer.Ordinal);
			HashSet<string> pending = await PendingRemoteIdsAsync(ctx).ConfigureAwait(false);
			int added = 0;
			string? url = $"{baseUrl}?$select={MessageSelect}{MessageExpand}&$top=100{filter}";
			// The limit is checked only between pages, so a page of up to 100 can push added past
			// ReconcileMax.
			while (url != null && added < ReconcileMax)
			{
				ct.ThrowIfCancellationRequested();
				using (JsonDocument doc = await http.GetAsync(url, ct).ConfigureAwait(false))
				{
					List<MailItem> upserts = [];
					foreach (JsonElement m in doc.RootElement.GetProperty("value").EnumerateArray())
					{
						string id = Str(m, "id");
						if (id.Length == 0 || known.Contains(id) || pending.Contains(id))
						{
							continue;
						}

						List<KeyValuePair<string, string>> hits = await store.QueryKeysAsync<MailItem>(
							Collections.Messages, StoreQuery.By(nameof(MailItem.AccountId), ctx.Account.Id).Where(nameof(MailItem.RemoteId), id), nameof(MailItem.RemoteId)).ConfigureAwait(false);
						if (hits.Count > 0)
						{
							continue;
						}

						// Unlike the other passes, these items get no last-verb enrichment and no
						// rule marking.
						MailItem item = new() { AccountId = ctx.Account.Id, FolderId = folder.Id, RemoteId = id, ModifiedUtc = DateTime.UtcNow };
						ApplyMessage(item, m);
						upserts.Add(item);
						known.Add(id);
					}

					await store.UpsertManyAsync<MailItem>(Collections.Messages, upserts).ConfigureAwait(false);
					added += upserts.Count;
					// A checkpoint runs only when another page follows.
					url = doc.RootElement.TryGetProperty("@odata.nextLink", out JsonElement next) ? next.GetString() : null;
					if (url != null)
					{
						await ctx.CheckpointAsync(ct).ConfigureAwait(false);
					}
				}
			}

			if (added > 0)
			{
				Log.Info($"{ctx.Account.DisplayName}: {folder.Name} – laut Server {serverInWindow} Nachrichten im Offline-Zeitraum, lokal {localInWindow}; {added} fehlende übernommen, die die Delta-Abfrage nicht gemeldet hat");
			}
		}
		catch (Exception ex) when (ex is GraphException or HttpRequestException)
		{
			// Failures are logged; messages written from earlier pages remain.
			Log.Error($"Ordnerabgleich {folder.Name} ({ctx.Account.DisplayName})", ex);
		}
	}

	/// <summary>Holt die Erweiterungseigenschaften zum letzten Vorgang der Nachrichten blockweise per $batch (20 je Anfrage) und wendet sie an.</summary>
	private static async Task ApplyLastVerbsAsync(GraphHttp http, string mailbox, List<MailItem> items, CancellationToken ct)
	{
		// Items without a remote id are skipped; the rest go out in batches of 20.
		foreach (MailItem[] chunk in items.Where(static i => i.RemoteId != null).Chunk(20))
		{
			ct.ThrowIfCancellationRequested();
			JsonArray requests = new(chunk.Select((m, i) => (JsonNode)new JsonObject
			{
				// The request id is the item's index within its chunk, so responses are matched
				// back by id rather than by position.
				["id"] = i.ToString(System.Globalization.CultureInfo.InvariantCulture),
				["method"] = "GET",
				["url"] = $"{Root(mailbox)}/messages/{Escape(m.RemoteId)}?$select=id{MessageExpand}"
			}).ToArray());

			JsonDocument? doc;
			try
			{
				doc = await http.SendAsync(HttpMethod.Post, "/$batch", new JsonObject { ["requests"] = requests }, ct).ConfigureAwait(false);
			}
			catch (Exception ex) when (ex is GraphException or HttpRequestException)
			{
				// A failed batch only affects its own chunk; later chunks are still sent.
				continue; // Ein fehlgeschlagener Batch lässt die Merker dieser Nachrichten unverändert
			}

			using (doc)
			{
				if (doc is null || !doc.RootElement.TryGetProperty("responses", out JsonElement responses))
				{
					continue;
				}

				foreach (JsonElement r in responses.EnumerateArray())
				{
					// NumberStyles.None rejects signs and whitespace, so the index cannot be
					// negative, and i < chunk.Length bounds it. Non-200 responses and bodies
					// without an array are skipped.
					if (int.TryParse(Str(r, "id"), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int i)
						&& i < chunk.Length && r.TryGetProperty("status", out JsonElement status) && status.GetInt32() == 200
						&& r.TryGetProperty("body", out JsonElement body)
						&& body.TryGetProperty("singleValueExtendedProperties", out JsonElement props)
						&& props.ValueKind == JsonValueKind.Array)
					{
						ApplyLastVerb(chunk[i], props);
					}
				}
			}
		}
	}

	/// <summary>Entfernt lokale Kopien ohne ausstehende Änderungen, die der Server im Offline-Zeitraum nicht mehr gemeldet hat.</summary>
	private static async Task RemoveUnseenAsync(IMailStore store, FolderItem folder, HashSet<string> seen, DateTime since, SyncContext ctx)
	{
		// Only copies received on or after since are considered, so older local copies survive
		// even if unseen, in line with the filtered initial query.
		foreach (var (id, rid) in await store.QueryKeysAsync<MailItem>(
			Collections.Messages, StoreQuery.By(nameof(MailItem.FolderId), folder.Id).Where(nameof(MailItem.ReceivedUtc), QueryOp.Ge, since), nameof(MailItem.RemoteId)).ConfigureAwait(false))
		{
			// Copies with an empty remote id, copies the server listed, and copies with pending
			// changes are kept.
			if (rid.Length == 0 || seen.Contains(rid) || ctx.ItemsWithPendingChanges.Contains(id))
			{
				continue;
			}

			await store.DeleteBlobAsync(id).ConfigureAwait(false);
			await store.DeleteAsync<MailItem>(Collections.Messages, id, folder.Id).ConfigureAwait(false);
		}
	}
}
