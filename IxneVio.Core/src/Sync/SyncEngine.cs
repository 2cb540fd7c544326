/*
 * Runs background synchronisation for one profile session. Start launches four tasks sharing one
 * cancellation source: the main loop, a status writer, a booking loop and an attachment indexer.
 * The main loop keeps one AccountWorker per enabled account, handles pending operations that have
 * no account, wakes every worker, then waits up to 15 seconds for the session's work signal.
 * Workers feed Report, and StatusLoopAsync turns those reports into one stored status at most once
 * a second. The first pass snapshots the workers, and CheckStartupPimSynced raises
 * StartupPimSyncCompleted once when all of them have synced appointments and tasks.
 */
using System.Collections.Concurrent;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

public sealed class SyncEngine : IAsyncDisposable {
  private readonly ProfileSession _session;
  private readonly ISyncHost _host;
  private readonly CancellationTokenSource _cts = new();
  /// <summary>
  /// Changed only by the main loop; DisposeAsync reads it only after that loop has ended, so a
  /// plain dictionary is enough.
  /// </summary>
  private readonly Dictionary<string, AccountWorker> _workers = new();
  /// <summary>
  /// Holds the latest report per account id; written through Report and read by StatusLoopAsync on
  /// another task.
  /// </summary>
  private readonly ConcurrentDictionary<string, (string Text, bool Busy, string Error)> _status = new();
  /// <summary>
  /// Starts true so the first status pass writes a status even before any worker reports.
  /// </summary>
  private volatile bool _statusDirty = true;
  private Task? _loop, _statusLoop, _bookingLoop, _attachmentLoop;

  public SyncEngine(ProfileSession session, ISyncHost host) { _session = session; _host = host; }

  public void Start() {
    _loop = Task.Run(() => LoopAsync(_cts.Token));
    _statusLoop = Task.Run(() => StatusLoopAsync(_cts.Token));
    _bookingLoop = Task.Run(() => BookingLoopAsync(_cts.Token));
    _attachmentLoop = Task.Run(() => new AttachmentIndexer(_session).RunAsync(_cts.Token));
  }

  /// Terminvereinbarung: erste Runde nach einer halben Minute, danach im Abfrageintervall;
  /// vollständiger Abgleich, sobald BookingSync.Interval verstrichen ist.
  private async Task BookingLoopAsync(CancellationToken ct) {
    var sync = new BookingSync(_session);
    try {
      await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
      // MinValue makes the first round full, since UtcNow minus MinValue exceeds any interval.
      var lastFull = DateTime.MinValue;
      while (!ct.IsCancellationRequested) {
        try {
          var full = DateTime.UtcNow - lastFull >= BookingSync.Interval;
          await sync.RunAsync(ct, full).ConfigureAwait(false);
          // Set only after a full run succeeds, so a full run that throws is tried again as full
          // next round.
          if (full) { lastFull = DateTime.UtcNow; }
        } catch (Exception ex) when (ex is not OperationCanceledException) { Log.Error("Terminvereinbarung", ex); }
        // The delay sits outside the inner try, so cancellation here leaves through the outer
        // catch.
        await Task.Delay(BookingSync.PollInterval, ct).ConfigureAwait(false);
      }
    } catch (OperationCanceledException) { }
  }

  // Gilt, sobald jeder beim Start angelegte Worker Termine und Aufgaben abgeglichen hat; wird danach nie zurückgesetzt.
  public bool StartupPimSynced => Volatile.Read(ref _startupPimSynced) == 1;
  /// <summary>
  /// Null until the first successful main-loop pass; workers added later for new or changed
  /// accounts are not part of the snapshot.
  /// </summary>
  private volatile List<AccountWorker>? _startupWorkers;
  /// <summary>
  /// An int rather than a bool so Interlocked.Exchange can set it; 0 means not yet, 1 means done.
  /// </summary>
  private int _startupPimSynced;
  public event EventHandler? StartupPimSyncCompleted;

  internal void CheckStartupPimSynced() {
    var workers = _startupWorkers;
    // With an empty snapshot All returns true, so having no accounts completes at once.
    if (workers == null || StartupPimSynced || !workers.All(w => w.StartupPimSynced)) { return; }
    // Exchange lets only one of two concurrent callers that both passed the check raise the event.
    if (Interlocked.Exchange(ref _startupPimSynced, 1) == 1) { return; }
    Log.Info("Termine und Aufgaben abgeglichen, Erinnerungen werden angezeigt.");
    StartupPimSyncCompleted?.Invoke(this, EventArgs.Empty);
  }

  internal void Report(string accountId, string text, bool busy, string error = "") {
    _status[accountId] = (text, busy, error);
    _statusDirty = true;  // geschrieben wird die Statusausgabe von StatusLoopAsync
  }

  private async Task LoopAsync(CancellationToken ct) {
    while (!ct.IsCancellationRequested) {
      try {
        await RefreshWorkersAsync(ct).ConfigureAwait(false);
        // If RefreshWorkersAsync throws, the snapshot waits for a later pass that succeeds.
        if (_startupWorkers == null) {
          _startupWorkers = _workers.Values.ToList();
          CheckStartupPimSynced(); // ohne Konten gilt der Abgleich sofort als erledigt
        }
        await ProcessGlobalOperationsAsync().ConfigureAwait(false);
        foreach (var worker in _workers.Values) { worker.Wake(); }
      } catch (Exception ex) when (ex is not OperationCanceledException) {
      }
      // WaitAny blocks a thread, so it runs on the pool; the pass repeats when the work signal is
      // set, when cancellation fires, or after 15 seconds at the latest.
      try { await Task.Run(() => WaitHandle.WaitAny([_session.WorkSignal, ct.WaitHandle], TimeSpan.FromSeconds(15)), ct).ConfigureAwait(false); }
      catch (OperationCanceledException) { break; }
    }
  }

  /// Hält für jedes aktivierte Konto einen Worker bereit. Worker entfernter oder deaktivierter Konten werden beendet;
  /// geänderte Konten bekommen einen neuen Worker.
  private async Task RefreshWorkersAsync(CancellationToken ct) {
    var accounts = (await _session.Store.GetAccountsAsync().ConfigureAwait(false)).Where(a => a.Enabled).ToList();
    var ids = new HashSet<string>(accounts.Select(a => a.Id));
    // The ToList copy is needed because removing entries while enumerating Keys would throw.
    foreach (var gone in _workers.Keys.Where(k => !ids.Contains(k)).ToList()) {
      await _workers[gone].DisposeAsync().ConfigureAwait(false);
      _workers.Remove(gone); _status.TryRemove(gone, out _); _statusDirty = true;
    }
    foreach (var account in accounts) {
      if (_workers.TryGetValue(account.Id, out var existing)) {
        // The account's ModifiedUtc serves as the stamp: unchanged keeps the worker, any other
        // value disposes it and starts a fresh one.
        if (existing.ConfigurationStamp == account.ModifiedUtc) { continue; }
        await existing.DisposeAsync().ConfigureAwait(false);
        _workers.Remove(account.Id);
      }
      var worker = new AccountWorker(this, _session, _host, account);
      _workers[account.Id] = worker;
      worker.Start(ct);
    }
  }

  /// Kontoübergreifende Vorgänge (ohne KontoId): das Signal »jetzt synchronisieren« geht an alle Worker,
  /// danach wird der Vorgang gelöscht. Vorgänge von Konten, die es nicht mehr gibt, werden ebenfalls entfernt.
  private async Task ProcessGlobalOperationsAsync() {
    // An empty AccountId marks an operation as global.
    var items = await _session.Store.QueryAsync<PendingOperation>(Collections.Pending, StoreQuery.By("AccountId", string.Empty)).ConfigureAwait(false);
    foreach (var op in items) {
      if (op.Kind == PendingOperationKind.SyncNow) {
        foreach (var worker in _workers.Values) { worker.RequestSync(resumed: op.Data == "resume"); }
      }
      // Every global operation is deleted, whatever its kind; only SyncNow has an effect.
      await _session.Store.DeleteAsync<PendingOperation>(Collections.Pending, op.Id).ConfigureAwait(false);
    }
    // Vorgänge gelöschter Konten kann kein Worker abarbeiten.
    var accountIds = new HashSet<string>(_workers.Keys);
    var entries = await _session.Store.QueryKeysAsync<PendingOperation>(Collections.Pending, StoreQuery.All(), nameof(PendingOperation.AccountId)).ConfigureAwait(false);
    foreach (var (id, accountId) in entries) {
      // The store lookup keeps operations of accounts that still exist but have no worker, such as
      // disabled ones; only those of deleted accounts are removed.
      if (accountId.Length > 0 && !accountIds.Contains(accountId) && await _session.Store.GetAsync<MailAccount>(Collections.Accounts, accountId).ConfigureAwait(false) == null) {
        await _session.Store.DeleteAsync<PendingOperation>(Collections.Pending, id).ConfigureAwait(false);
      }
    }
  }

  private async Task StatusLoopAsync(CancellationToken ct) {
    while (!ct.IsCancellationRequested) {
      try {
        await Task.Delay(1000, ct).ConfigureAwait(false);
        // Statusausgabe nur schreiben, wenn sich seit dem letzten Mal etwas geändert hat.
        if (!_statusDirty) { continue; }
        _statusDirty = false;
        // Snapshot taken so the counts below agree with one another.
        var entries = _status.Values.ToList();
        var busy = entries.Where(e => e.Busy).Select(e => e.Text).ToList();
        var errors = entries.Where(e => e.Error.Length > 0).Select(e => e.Error).ToList();
        var pending = await _session.Store.CountAsync<PendingOperation>(Collections.Pending, StoreQuery.All()).ConfigureAwait(false);
        var previous = await _session.Store.GetSettingAsync<SyncStatusInfo>("syncstatus").ConfigureAwait(false);
        var info = new SyncStatusInfo {
          OwnerDescription = $"{Environment.MachineName}, Prozess {Environment.ProcessId}",
          Busy = busy.Count > 0,
          Text = busy.Count > 0 ? busy[0] : errors.Count > 0 ? L.T("Fehler bei der Synchronisierung") : L.T("Alle Ordner sind aktuell"),
          LastError = string.Join(Environment.NewLine, errors),
          LastCompletedUtc = busy.Count == 0 ? DateTime.UtcNow : previous.LastCompletedUtc,
          PendingOperations = (int)pending
        };
        await _session.Store.SetSettingAsync("syncstatus", info).ConfigureAwait(false);
        await _session.Store.AppendChangeAsync("#status", string.Empty, string.Empty, ChangeKind.Status).ConfigureAwait(false);
      } catch (OperationCanceledException) { break; }
      catch (Exception) { }
    }
  }

  public async ValueTask DisposeAsync() {
    _cts.Cancel();
    // The worker loop is awaited first: a pass still running could otherwise remove or replace (and
    // dispose) a worker while the workers are disposed here.
    try { if (_loop != null) { await _loop.ConfigureAwait(false); } } catch (OperationCanceledException) { }
    // Safe to enumerate now because the main loop, the only writer, has finished.
    foreach (var worker in _workers.Values) { await worker.DisposeAsync().ConfigureAwait(false); }
    _workers.Clear();
    try { if (_statusLoop != null) { await _statusLoop.ConfigureAwait(false); } if (_bookingLoop != null) { await _bookingLoop.ConfigureAwait(false); } if (_attachmentLoop != null) { await _attachmentLoop.ConfigureAwait(false); } }
    catch (OperationCanceledException) { }
    // Disposed last, after every task that uses its token has ended.
    _cts.Dispose();
  }
}
