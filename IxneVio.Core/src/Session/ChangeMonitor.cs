/*
 * Polls the store's change log on a background loop and raises Changed with entries not reported
 * before, including ones written by other instances. StartAsync records the current last sequence
 * number and the caller's synchronization context, then starts the loop. Each pass waits for Poke
 * or the store's poll interval, reads from a little before the last seen number, drops duplicates
 * and posts the new batch. DisposeAsync cancels and awaits the loop.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Session;

/// <summary>Beobachtet das Änderungsprotokoll des Speichers und meldet neue Einträge (auch die anderer Instanzen)
/// über ein Ereignis, zugestellt im Synchronisationskontext des Aufrufers.</summary>
public sealed class ChangeMonitor : IAsyncDisposable
{
    private const int Overlap = 64; // Überlappung beim Abruf, damit gleichzeitig vergebene Nummern nicht verloren gehen

    private readonly IMailStore _store;
    private SynchronizationContext? _context;
    private Task _loop = Task.CompletedTask;
    private long _lastSeq;
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// _seen and _seenOrder form a bounded set of reported numbers; the queue keeps insertion order
    /// so the oldest are evicted once more than 4096 are held.
    /// </summary>
    private readonly HashSet<long> _seen = new();
    private readonly Queue<long> _seenOrder = new();
    private readonly SemaphoreSlim _poke = new(0, 1);

    public ChangeMonitor(IMailStore store) => _store = store;
    /// <summary>Neue Änderungseinträge seit dem letzten Abruf</summary>
    public event EventHandler<IReadOnlyList<ChangeEntry>>? Changed;

    public async Task StartAsync()
    {
        _context = SynchronizationContext.Current;
        _lastSeq = await _store.GetLastChangeSeqAsync().ConfigureAwait(false);
        _loop = Task.Run(() => LoopAsync(_cts.Token));
    }

    /// <summary>Ereignisse künftig in einem anderen Synchronisationskontext zustellen</summary>
    public void Rebind(SynchronizationContext? context) => _context = context;

    /// <summary>Sofortigen Abruf anstoßen, ohne das Abfrageintervall abzuwarten</summary>
    public void Poke() { if (_poke.CurrentCount == 0) try { _poke.Release(); } catch (SemaphoreFullException) { } }

    private async Task LoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // Returns when Poke released the semaphore or when the interval elapsed, and a
                // fetch follows in both cases.
                await _poke.WaitAsync(_store.ChangePollInterval, ct).ConfigureAwait(false);
                // Example: with _lastSeq 500 the read starts at 436, so entries written late with
                // numbers below 500 are still caught, while ones already in _seen are skipped; at
                // most 2000 entries are read per pass.
                var changes = await _store.GetChangesSinceAsync(Math.Max(0, _lastSeq - Overlap), 2000).ConfigureAwait(false);
                var fresh = new List<ChangeEntry>();
                foreach (var c in changes)
                {
                    if (_seen.Add(c.Seq))
                    {
                        _seenOrder.Enqueue(c.Seq);
                        fresh.Add(c);
                        // _lastSeq only grows, so an out-of-order batch never moves the read
                        // window back.
                        if (c.Seq > _lastSeq) _lastSeq = c.Seq;
                    }
                }
                while (_seenOrder.Count > 4096) _seen.Remove(_seenOrder.Dequeue());
                if (fresh.Count > 0) Raise(fresh);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                _ = ex; // Abruffehler beenden die Schleife nicht - nächster Versuch später.
                try { await Task.Delay(2000, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
        }
    }

    private void Raise(IReadOnlyList<ChangeEntry> changes)
    {
        var handler = Changed;
        if (handler == null) return;
        // Without a captured context the handler runs on the loop's thread-pool thread.
        if (_context != null) _context.Post(_ => handler(this, changes), null);
        else handler(this, changes);
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        try { await _loop.ConfigureAwait(false); } catch (OperationCanceledException) { }
        _cts.Dispose();
    }
}
