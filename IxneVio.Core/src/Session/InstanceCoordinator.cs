/*
 * Decides per profile which running instance owns synchronization by repeatedly taking or renewing
 * a store lease named "sync" with a 30-second lifetime. Start keeps the host, captures the
 * caller's synchronization context and runs the loop, which retries every 5 seconds or sooner when
 * LeaseSignal or cancellation fires. Gaining the lease creates and starts a SyncEngine; losing it,
 * or a store error, disposes the engine. RoleChanged and StartupPimSyncCompleted are posted to the
 * captured context, and DisposeAsync stops the loop and releases a held lease.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using System.Threading;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Session;

/// <summary>Steuert je Profil, welche Instanz den Sync führt: Jede Instanz bewirbt sich regelmäßig um eine Lease;
/// der Inhaber startet die Sync-Engine, verliert er die Lease, gibt er die Rolle ab.</summary>
public sealed class InstanceCoordinator : IAsyncDisposable
{
    public event EventHandler? StartupPimSyncCompleted;
    public event EventHandler? RoleChanged;
    public const string SyncLease = "sync";
    private static readonly TimeSpan LeaseTtl = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan RenewInterval = TimeSpan.FromSeconds(5);

    private readonly ProfileSession _session;
    private ISyncHost? _host;
    private SyncEngine? _engine;
    private Task _loop = Task.CompletedTask;
    private SynchronizationContext? _context;
    private string? _lastLeaseError;
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// MinValue makes the first owning pass prune at once; after that pruning runs at most hourly
    /// and drops change entries older than one day.
    /// </summary>
    private DateTime _lastPrune = DateTime.MinValue;
    public InstanceCoordinator(ProfileSession session) => _session = session;

    public bool IsSyncOwner { get; private set; }
    public SyncEngine? Engine => _engine;
    public bool StartupPimSynced => _engine?.StartupPimSynced ?? false;

    public void Start(ISyncHost host)
    {
        _host = host;
        _context = SynchronizationContext.Current;
        _loop = Task.Run(() => LoopAsync(_cts.Token));
    }

    private async Task LoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var owned = await _session.Store.TryAcquireLeaseAsync(SyncLease, _session.InstanceId, LeaseTtl).ConfigureAwait(false);
                // Clearing the remembered error after a success lets the same failure be logged
                // again when it recurs.
                _lastLeaseError = null;
                if (owned && !IsSyncOwner) await BecomeOwnerAsync().ConfigureAwait(false);
                else if (!owned && IsSyncOwner) await StepDownAsync().ConfigureAwait(false);

                if (IsSyncOwner && DateTime.UtcNow - _lastPrune > TimeSpan.FromHours(1))
                {
                    _lastPrune = DateTime.UtcNow;
                    await _session.Store.PruneChangesAsync(DateTime.UtcNow.AddDays(-1)).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Only a message that differs from the previous one is logged, so a lasting store
                // failure does not flood the log; an owner steps down because its lease could not
                // be renewed.
                if (ex.Message != _lastLeaseError) { _lastLeaseError = ex.Message; Log.Error("Sync-Rolle (Lease)", ex); }
                if (IsSyncOwner) await StepDownAsync().ConfigureAwait(false);
            }
            try
            {
                // WaitAny blocks a pool thread until LeaseSignal is set, cancellation fires or 5
                // seconds pass; after cancellation the while condition ends the loop.
                await Task.Run(() => WaitHandle.WaitAny(new[] { _session.LeaseSignal, ct.WaitHandle }, RenewInterval), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { break; }
        }
    }

    private async Task BecomeOwnerAsync()
    {
        IsSyncOwner = true;
        Log.Info($"Sync-Rolle übernommen ({_session.InstanceId})");
        // A fresh engine is built on each takeover, and its startup event is forwarded through
        // Raise so subscribers receive it on the captured context.
        _engine = new SyncEngine(_session, _host!);
        _engine.StartupPimSyncCompleted += (_, _) => Raise(StartupPimSyncCompleted);
        _engine.Start();
        await _session.Store.SetSettingAsync("syncstatus", new SyncStatusInfo
        {
            OwnerDescription = $"{Environment.MachineName}, Prozess {Environment.ProcessId}",
            Text = L.T("Synchronisierung gestartet")
        }).ConfigureAwait(false);
        // The Status entry in the change log lets other instances' change monitors notice the new
        // sync status.
        await _session.Store.AppendChangeAsync("#status", string.Empty, string.Empty, ChangeKind.Status).ConfigureAwait(false);
        RaiseRoleChanged();
    }

    private async Task StepDownAsync()
    {
        IsSyncOwner = false;
        Log.Info("Sync-Rolle abgegeben");
        // _engine is cleared before disposal so Engine reports null while the old engine shuts
        // down.
        var engine = _engine;
        _engine = null;
        if (engine != null) await engine.DisposeAsync().ConfigureAwait(false);
        RaiseRoleChanged();
    }

    private void RaiseRoleChanged() => Raise(RoleChanged);

    private void Raise(EventHandler? handler)
    {
        if (handler == null) return;
        if (_context != null) _context.Post(_ => handler(this, EventArgs.Empty), null);
        else handler(this, EventArgs.Empty);
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        try { await _loop.ConfigureAwait(false); } catch (OperationCanceledException) { }
        if (IsSyncOwner)
        {
            IsSyncOwner = false;
            if (_engine != null) await _engine.DisposeAsync().ConfigureAwait(false);
            _engine = null;
            try
            {
                await _session.Store.ReleaseLeaseAsync(SyncLease, _session.InstanceId).ConfigureAwait(false);
                _session.LeaseSignal.Set(); // die andere Instanz kann sofort uebernehmen
            }
            catch (Exception) { } // Lease laeuft ohnehin aus
        }
        _cts.Dispose();
    }
}
