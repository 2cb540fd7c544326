using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Pflege des bereits geladenen Konto-Caches.
///
/// <para><b>Offline-Zeitraum aufräumen.</b> Im eingeschränkten Modus bleiben nur E-Mails ab
/// dem vereinbarten Zeitpunkt im Cache. <see cref="PruneAsync"/> löscht ältere E-Mails
/// und entfernt dabei auch ihre Storage-Blobs.</para>
/// </summary>
internal static class CacheMaintenance
{
    /// <summary>Wie lange online-only-E-Mails nach ihrer letzten Änderung noch im Cache bleiben.</summary>
    private static readonly TimeSpan OnlineOnlyKeep = TimeSpan.FromDays(7);

    /// <summary>Werte pro Schlüsselabfrage.</summary>
    private const int Chunk = 500;

    /// <summary>
    /// E-Mails älter als der eingeschränkte Zeitraum entfernen. Nur Ordner mit Server-Gegenstück
    /// (nicht Entwürfe/Ausgangsordner) und E-Mails ohne ausstehende lokale Änderungen sind
    /// gemeint. Wurde in einem Ordner etwas gelöscht, wird sein Ladezeitpunkt zurückgesetzt.
    /// </summary>
    public static async Task PruneAsync(SyncContext ctx, CancellationToken ct)
    {
        // Without the limited offline mode nothing is pruned.
        if (!ctx.OfflineLimited) return;
        var store = ctx.Store;

        var since = ctx.OfflineSinceUtc;
        // Online-only items changed within the last seven days stay even when they are older than
        // the offline date.
        var keepLoadedAfter = DateTime.UtcNow - OnlineOnlyKeep;
        var folders = (await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false))
            .Where(f => f.Kind == FolderKind.Mail && f.RemoteId != null
                && f.Special is not (SpecialFolder.Drafts or SpecialFolder.Outbox))
            .ToList();

        var removed = 0;
        foreach (var folder in folders)
        {
            ct.ThrowIfCancellationRequested();
            // Used after the loop to see whether this folder lost any items.
            var removedBefore = removed;

            // Markierte E-Mails und solche mit ausstehenden Änderungen bleiben.
            var before = await store.QueryKeysAsync<MailItem>(Collections.Messages,
                StoreQuery.By(nameof(MailItem.FolderId), folder.Id).Where(nameof(MailItem.ReceivedUtc), QueryOp.Lt, since),
                nameof(MailItem.Flag))
                .ConfigureAwait(false);
            // A Flag value of "1" marks a flagged mail, which is kept; items with pending local
            // changes are never removed.
            var candidates = before.Where(k => k.Value != "1"
                && !ctx.ItemsWithPendingChanges.Contains(k.Key)).Select(k => k.Key).ToList();
            for (var i = 0; i < candidates.Count; i += Chunk)
            {
                ct.ThrowIfCancellationRequested();
                // Candidates are reloaded in chunks of 500 so each key query stays bounded and
                // draft and online-only state is checked against current data.
                var current = await store.QueryAsync<MailItem>(Collections.Messages,
                    StoreQuery.All().WhereIn(nameof(MailItem.Id), candidates.Skip(i).Take(Chunk)))
                    .ConfigureAwait(false);
                var delete = current.Where(m => !m.IsDraft && (!m.OnlineOnly || m.ModifiedUtc <= keepLoadedAfter)).ToList();
                if (delete.Count == 0) continue;

                ctx.Report(L.T("{0}: Offline-Zeitraum aufräumen ({1})", ctx.Account.DisplayName, removed + delete.Count));
                // Body blobs are removed before the records, so no stored blob remains without a
                // mail that refers to it.
                foreach (var item in delete.Where(m => m.BodyAvailable))
                    await store.DeleteBlobAsync(item.Id).ConfigureAwait(false);
                var deletedIds = delete.Select(m => m.Id).ToList();
                await store.DeleteManyAsync<MailItem>(Collections.Messages,
                    StoreQuery.All().WhereIn(nameof(MailItem.Id), deletedIds), folder.Id).ConfigureAwait(false);
                removed += delete.Count;
            }

            // The folder's load time is cleared only when this folder actually lost items; it is
            // reloaded fresh before writing so other changes to the folder are kept.
            if (removed > removedBefore && folder.LoadedSinceUtc is not null)
            {
                var fresh = await store.GetAsync<FolderItem>(Collections.Folders, folder.Id).ConfigureAwait(false);
                if (fresh is not null)
                {
                    fresh.LoadedSinceUtc = null;
                    await store.UpsertAsync(Collections.Folders, fresh).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Speichert noch nicht vorhandene Server-E-Mails; solche vor dem Offline-Zeitpunkt werden
    /// als online-only markiert. Liefert die lokalen Schlüssel aller E-Mails mit RemoteId.
    /// </summary>
    public static async Task<List<string>> SaveServerItemsAsync(SyncContext ctx, IReadOnlyList<MailItem> items)
    {
        var store = ctx.Store;
        var since = ctx.OfflineSinceUtc;
        // Keys are per folder, so the same RemoteId in two folders maps to two local items.
        var idOf = new Dictionary<(string FolderId, string RemoteId), string>(); // RemoteId -> lokaler Schlüssel je Ordner
        var create = new List<MailItem>();
        foreach (var group in items.Where(i => i.RemoteId is not null).GroupBy(i => i.FolderId))
        {
            // Vorhandene E-Mails in Stapeln nachschlagen
            var remoteIds = group.Select(i => i.RemoteId).Distinct().ToList();
            // Existing items are looked up in chunks of 500 RemoteIds per query.
            for (var i = 0; i < remoteIds.Count; i += Chunk)
            {
                var existing = store.QueryKeysAsync<MailItem>(Collections.Messages,
                    StoreQuery.By(nameof(MailItem.FolderId), group.Key)
                        .WhereIn(nameof(MailItem.RemoteId), remoteIds.Skip(i).Take(Chunk)),
                nameof(MailItem.RemoteId)).ConfigureAwait(false);
                foreach (var (key, remoteId) in await existing)
                    idOf[(group.Key, remoteId)] = key;
            }
            foreach (var item in group)
            {
                // Items already stored, or already queued earlier in this call, are skipped, so
                // duplicate inputs create only one record.
                if (idOf.ContainsKey((group.Key, item.RemoteId!))) continue;
                item.AccountId = ctx.Account.Id;
                // Mails received before the offline date are stored as online-only and are later
                // subject to the seven-day rule in PruneAsync.
                item.OnlineOnly = item.ReceivedUtc < since;
                item.ModifiedUtc = DateTime.UtcNow;
                // A new item's own Id becomes its local key, which the result then returns.
                idOf[(group.Key, item.RemoteId!)] = item.Id;
                create.Add(item);
            }
        }
        await store.UpsertManyAsync(Collections.Messages, create).ConfigureAwait(false);

        // Items without a RemoteId are left out; duplicates collapse through Distinct, while the
        // order of first occurrence is kept.
        return items.Where(i => i.RemoteId is not null)
            .Select(i => idOf[(i.FolderId, i.RemoteId!)]).Distinct().ToList();
    }

}
