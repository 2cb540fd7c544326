/*
 * Fills in, in the background, two kinds of data taken from each message's stored raw MIME: the
 * searchable text of its attachments and the extra recipients stored in DeliveredTo. RunAsync
 * first waits one minute, then runs rounds until cancelled. Each round reloads AppOptions, runs
 * IndexBatchAsync only while IndexAttachments is on, and always runs FillDeliveredToBatchAsync. If
 * a round did any work, the next starts after one second; otherwise after two minutes. Both passes
 * write a result even when parsing fails or finds nothing, so the same message is not picked up
 * again.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Holt die Texte von Anhängen nach: aus dem MIME-Rohstück, in kleinen Häppchen,
/// im Hintergrund.
/// </summary>
public sealed class AttachmentIndexer
{
    /// <summary>
    /// Both passes take at most this many messages per round, so one round stays short and
    /// cancellation is checked often.
    /// </summary>
    private const int BatchSize = 20;
    private static readonly TimeSpan StartDelay = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan BusyPause = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan IdlePause = TimeSpan.FromMinutes(2);

    private readonly ProfileSession _session;

    public AttachmentIndexer(ProfileSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Read through the session on every access rather than kept in a field of its own.
    /// </summary>
    private IMailStore Store => _session.Store;

    /// <summary>
    /// Der Fortschritt dieses Durchgangs je Konto (siehe FillDeliveredToBatchAsync): wo weitergemacht
    /// wird und dass das Konto einmal ganz durch ist.
    /// </summary>
    public sealed class DeliveredToCursor
    {
        /// <summary>
        /// Null means the account starts from its newest messages. Otherwise the next batch takes
        /// only messages received strictly before this time.
        /// </summary>
        public DateTime? OlderThanUtc { get; set; }

        /// <summary>
        /// Once set, the account is never queried again by FillDeliveredToBatchAsync.
        /// </summary>
        public bool Done { get; set; }
    }

    /// <summary>
    /// Cancellation ends the loop quietly through the outer catch, whether it arrives during a
    /// delay or inside a pass. Any other error is logged and the loop goes on.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        try
        {
            await Task.Delay(StartDelay, ct).ConfigureAwait(false);
            while (!ct.IsCancellationRequested)
            {
                // Stays 0 if the first pass throws, so a failing round waits the idle pause
                // instead of retrying every second.
                var worked = 0;
                try
                {
                    // Kurz vorher abfragen: Die Einstellung darf sich im Lauf ändern
                    var options = await AppOptions.LoadAsync(Store).ConfigureAwait(false);
                    if (options.IndexAttachments)
                    {
                        worked = await IndexBatchAsync(ct).ConfigureAwait(false);
                    }
                    worked += await FillDeliveredToBatchAsync(ct).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Log.Error("Anhänge indizieren", ex);
                }
                // Nach einer Runde, die Arbeit fand, die nächste gleich
                await Task.Delay(worked > 0 ? BusyPause : IdlePause, ct).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Trägt bei E-Mails, deren Rohstück vorliegt, die Empfänger aus dem MIME-Rohstück nach;
    /// jede Nachricht nur einmal.
    /// </summary>
    public async Task<int> FillDeliveredToBatchAsync(CancellationToken ct)
    {
        // Only accounts that show aliases in the list and have at least one alias are scanned.
        var accounts = (await _session.Accounts.GetAllAsync().ConfigureAwait(false))
            .Where(a => a.ShowAliasInList && a.AllAliases.Count > 0).ToList();
        var done = 0;
        foreach (var account in accounts)
        {
            ct.ThrowIfCancellationRequested();
            var cursor = await Store.GetSettingAsync<DeliveredToCursor>(CursorKey(account.Id))
                .ConfigureAwait(false);
            // Each account advances by one batch per call, newest messages first, walking back
            // through time across rounds.
            if (!cursor.Done)
            {
                // Wo der letzte Durchgang aufgehört hat
                var query = StoreQuery.By("AccountId", account.Id).Where("BodyAvailable", true);
                if (cursor.OlderThanUtc is { } cut)
                    query = query.Where("ReceivedUtc", QueryOp.Lt, cut);
                var batch = await Store.QueryAsync<MailItem>(Collections.Messages,
                    query.OrderByDesc("ReceivedUtc").Limit(BatchSize)).ConfigureAwait(false);
                if (batch.Count == 0)
                {
                    // An empty batch means every older message has been seen, so the account is
                    // marked done for good.
                    await Store.SetSettingAsync(CursorKey(account.Id), new DeliveredToCursor { Done = true })
                        .ConfigureAwait(false);
                }
                else
                {
                    // Messages that already have a DeliveredTo list, even an empty one, are passed
                    // over but still move the cursor.
                    foreach (var item in batch.Where(i => i.DeliveredTo == null))
                    {
                        ct.ThrowIfCancellationRequested();
                        await FillDeliveredToAsync(item, ct).ConfigureAwait(false);
                        done++;
                    }
                    // The batch is sorted newest first, so its last item is the oldest, and the
                    // next round continues below it.
                    await Store.SetSettingAsync(CursorKey(account.Id), new DeliveredToCursor
                    {
                        OlderThanUtc = batch[^1].ReceivedUtc,
                    }).ConfigureAwait(false);
                    // A non-empty batch counts as work even if every item was skipped, so RunAsync
                    // keeps the short pause until the cursor reaches the end.
                    done++;
                }
            }
        }
        return done;
    }

    private static string CursorKey(string accountId) => "deliveredto:" + accountId;

    /// <summary>
    /// An unreadable or missing blob leaves the list empty, and that empty list is still saved, so
    /// the message is not retried.
    /// </summary>
    private async Task FillDeliveredToAsync(MailItem item, CancellationToken ct)
    {
        var extra = new List<string>();
        try
        {
            var mime = await Store.GetBlobAsync(item.Id).ConfigureAwait(false);
            if (mime != null)
            {
                // Parsen im Hintergrund: Parse(byte[]) ist nicht async
                extra = await Task.Run(() => MessageMapper.ExtraRecipients(item, MessageMapper.Parse(mime)), ct)
                    .ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error("Empfänger nachtragen: " + item.Subject, ex);
        }
        // Reloads the message instead of writing the batch copy, so the write starts from what is
        // stored now. If the message was deleted in the meantime, nothing is written.
        var current = await Store.GetAsync<MailItem>(Collections.Messages, item.Id).ConfigureAwait(false);
        if (current == null) return;
        current.DeliveredTo = extra;             // auch [] — einmal geprüft, Ende
        await Store.UpsertAsync(Collections.Messages, current).ConfigureAwait(false);
    }

    /// <summary>
    /// Holt die Texte einer Handvoll E-Mails mit Anhang ohne Text nach; liefert die Anzahl
    /// der geprüften E-Mails.
    /// </summary>
    public async Task<int> IndexBatchAsync(CancellationToken ct)
    {
        // Newest first, only messages whose raw content is stored and that have not been marked
        // indexed yet.
        var batch = await Store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By("HasAttachments", true)
                .Where("BodyAvailable", true)
                .Where("AttachmentIndexed", QueryOp.Ne, true)
                .OrderByDesc("ReceivedUtc").Limit(BatchSize)).ConfigureAwait(false);
        foreach (var item in batch)
        {
            ct.ThrowIfCancellationRequested();
            await IndexAsync(item, ct).ConfigureAwait(false);
        }
        // Counts every message examined, including those that yielded no text, so RunAsync sees
        // work while unmarked messages remain.
        return batch.Count;
    }

    /// <summary>
    /// Parsing and extraction run on the thread pool. The token only keeps Task.Run from starting
    /// and does not stop a parse that is already running.
    /// </summary>
    private async Task IndexAsync(MailItem item, CancellationToken ct)
    {
        var text = string.Empty;
        try
        {
            var mime = await Store.GetBlobAsync(item.Id).ConfigureAwait(false);
            if (mime != null)
            {
                text = await Task.Run(() => AttachmentText.Extract(MessageMapper.Parse(mime)), ct)
                    .ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error("Anhänge indizieren: " + item.Subject, ex);
        }
        // Auch ohne Text markieren, sonst fasst dieselbe E-Mail in jedem Durchgang wieder an
        await Store.SetAttachmentTextAsync(item.Id, text).ConfigureAwait(false);
    }
}
