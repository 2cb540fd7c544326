/*
 * Runs the background synchronisation for a single mail account. A main loop sends queued
 * operations, runs a cheap quick sync on startup or resume, then a full sync, applies rules to new
 * inbox mail, and periodically prunes the cache. Up to two more tasks run beside it: a push waiter
 * and an interactive lane with its own connector for user-triggered fetches and searches. All
 * three share the pending-operation store, the account object and the wake semaphores. Start must
 * be called once before Wake or RequestSync have any effect, and DisposeAsync cancels and awaits
 * every task before closing both connectors.
 */
using System.Diagnostics;
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
///     Sync loop for one account. Work is signalled explicitly (Wake) – local
///     changes, push notifications, settings changes – or comes due by timer.
///     User actions run on a second connection and push waits on its own, so
///     neither has to wait for a long sync.
/// </summary>
internal sealed class AccountWorker : IAsyncDisposable
{
    /// <summary>
    /// Full cache pruning runs at most once per this interval, checked only after a full sync.
    /// </summary>
    private static readonly TimeSpan PruneInterval = TimeSpan.FromHours(6);
    /// <summary>
    /// Cancelled only by DisposeAsync; linked in Start with the engine token so either one stops
    /// all loops.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly ISyncHost _host;
    private readonly SyncEngine _engine;
    private readonly ProfileSession _session;
    /// <summary>
    /// Capacity 1, so any number of Wake calls between two passes collapse into a single extra pass
    /// of the main loop.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);
    /// <summary>
    /// Same coalescing semaphore for the interactive lane, released by Wake together with the main
    /// one.
    /// </summary>
    private readonly SemaphoreSlim _interactiveWake = new(0, 1);

    private MailAccount _account;
    /// <summary>
    /// Main-loop connection; replaced by ResetConnectorAsync after errors, so code must re-read the
    /// field rather than hold a copy across a failure.
    /// </summary>
    private IAccountConnector _connector;
    private Task? _loop;
    private Task? _push;
    private IAccountConnector? _interactiveConnector;
    private Task? _interactive;
    /// <summary>
    /// Set by Wake and cleared by CheckpointAsync, which then runs queued sends in the middle of a
    /// long sync.
    /// </summary>
    private volatile bool _operationsWaiting;
    /// <summary>
    /// False until the first quick pass has run; RequestSync with resumed set clears it again, so
    /// the cheap inbox pass repeats after sleep.
    /// </summary>
    private volatile bool _startupQuickDone;
    /// <summary>
    /// Consumed at the start of the next pass, which replaces the main connector before touching
    /// the server.
    /// </summary>
    private volatile bool _resetConnection;
    /// <summary>
    /// Starts true so the very first pass does a full sync regardless of timers.
    /// </summary>
    private volatile bool _syncRequested = true;
    /// <summary>
    /// Token source of the pass currently running, or null between passes; RequestSync cancels it
    /// to abort only that pass.
    /// </summary>
    private CancellationTokenSource? _running;
    private volatile bool _startupPimSynced;
    /// <summary>
    /// Cached once per pass from the rule engine and copied into each new SyncContext.
    /// </summary>
    private bool _sharedInboxRules;

    public AccountWorker(SyncEngine engine, ProfileSession session, ISyncHost host, MailAccount account)
    {
        this._engine = engine;
        this._session = session;
        this._host = host;
        this._account = account;
        // Taken from the account at construction and never updated here, so a changed ModifiedUtc
        // tells the owner this worker was built from older settings.
        this.ConfigurationStamp = account.ModifiedUtc;
        // Only the main connector is created now; the interactive one is created in Start, and
        // only for kinds with a second lane.
        this._connector = CreateConnector(account);
    }

    /// <summary>
    /// MinValue makes the first full sync and the first prune due immediately; MaxValue for the
    /// quick timer means no quick sync is scheduled.
    /// </summary>
    private DateTime _nextSync = DateTime.MinValue;
    private DateTime _nextQuick = DateTime.MaxValue;
    private DateTime _nextPrune = DateTime.MinValue;

    /// <summary>The <see cref="MailAccount.ModifiedUtc"/> seen last – settings edits bump it, so the loop sees them.</summary>
    public DateTime ConfigurationStamp { get; }

    /// <summary>The appointments/tasks first sync has finished (successfully or not).</summary>
    public bool StartupPimSynced => this._startupPimSynced;

    /// <summary>Marks the account's first PIM sync as finished, successful or not.</summary>
    private void MarkStartupPimSynced()
    {
        // Idempotent: only the first call flips the flag and notifies the engine, so later callers
        // (the loop, SyncPimFirstAsync, DisposeAsync) are harmless.
        if (this._startupPimSynced) return;
        this._startupPimSynced = true;
        this._engine.CheckStartupPimSynced();
    }

    /// <summary>
    /// Null for every kind except Microsoft365, and also when QuickPollSeconds is 0 or less; values
    /// below 10 are raised to 10, e.g. 5 gives a 10-second interval and 45 gives 45 seconds.
    /// </summary>
    private TimeSpan? QuickInterval =>
        this._account.Kind == AccountKind.Microsoft365 && this._account.QuickPollSeconds > 0
            ? TimeSpan.FromSeconds(Math.Max(10, this._account.QuickPollSeconds))
            : null;

    /// <summary>Syncs appointments and tasks before the mail folders; a failure here does not stop the run.</summary>
    private async Task<bool> SyncPimFirstAsync(SyncContext ctx, CancellationToken ct)
    {
        // Returns false both when the connector has no PIM support and when the PIM sync fails, so
        // the caller's SkipPim is true only after a successful PIM pass.
        if (!this._connector.SyncsPim) return false;
        try
        {
            await this._connector.SyncPimAsync(ctx, ct).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException)
        {
            Log.Error("Termine und Aufgaben " + this._account.DisplayName, ex);
            return false;
        }
        finally
        {
            // Runs on success, failure and exception alike, so the engine's startup PIM check
            // never waits on this account forever.
            MarkStartupPimSynced();
        }
    }

    /// <summary>
    /// Any kind not listed, including Local, gets a LocalConnector.
    /// </summary>
    private static IAccountConnector CreateConnector(MailAccount account) => account.Kind switch
    {
        AccountKind.Imap => new ImapConnector(),
        AccountKind.Pop3 => new Pop3Connector(),
        AccountKind.Microsoft365 => new GraphConnector(),
        AccountKind.CalDav => new DavConnector(),
        AccountKind.ExchangeActiveSync => new ActiveSync.ActiveSyncConnector(),
        AccountKind.ExchangeMapiHttp => new MapiHttp.MapiHttpConnector(),
        AccountKind.ExchangeEws => new Ews.EwsConnector(),
        AccountKind.Jmap => new Jmap.JmapConnector(),
        _ => new LocalConnector()
    };

    /// <summary>
    /// The linked token ends all loops when either the engine token or this worker's own source is
    /// cancelled.
    /// </summary>
    public void Start(CancellationToken engineToken)
    {
        var token = CancellationTokenSource.CreateLinkedTokenSource(engineToken, this._cts.Token).Token;
        this._loop = Task.Run(() => LoopAsync(token));
        // A push task is started only for Imap, ExchangeActiveSync and Jmap, and only when the
        // account has UseIdle set.
        switch (this._account.Kind)
        {
            case AccountKind.Imap or AccountKind.ExchangeActiveSync or AccountKind.Jmap when this._account.UseIdle:
                this._push = Task.Run(() => PushLoopAsync(token));
                break;
        }

        // Interactive lane: user actions run on their own connection.
        if (HasInteractiveLane)
        {
            // Separate connector instance so interactive requests never share a connection with
            // the running sync.
            this._interactiveConnector = CreateConnector(this._account);
            this._interactive = Task.Run(() => InteractiveLoopAsync(token));
        }
    }

    /// <summary>Whether the kind has a second connection for user actions.</summary>
    private bool HasInteractiveLane => this._account.Kind is AccountKind.Imap or AccountKind.Microsoft365
        or AccountKind.ExchangeActiveSync or AccountKind.ExchangeMapiHttp or AccountKind.ExchangeEws or AccountKind.Jmap;

    /// <summary>
    /// These kinds belong to the interactive lane; ProcessOperationsAsync uses this split only when
    /// the account kind has such a lane.
    /// </summary>
    private static bool IsInteractive(PendingOperationKind kind) =>
        kind is PendingOperationKind.FetchBody or PendingOperationKind.ServerSearch or PendingOperationKind.ServerRules or PendingOperationKind.FetchEvents or PendingOperationKind.SearchEvents or PendingOperationKind.FetchOlder;

    public void Wake()
    {
        // Marking operations as waiting lets a checkpoint inside a long-running sync pick up sends
        // without waiting for the sync to end.
        this._operationsWaiting = true;
        Release(this._wake);
        Release(this._interactiveWake);
    }

    private static void Release(SemaphoreSlim semaphore)
    {
        // The count check skips the release when a wake is already pending; the catch covers the
        // race where another thread releases between the check and the call.
        if (semaphore.CurrentCount == 0)
            try { semaphore.Release(); } catch (SemaphoreFullException) { }
    }

    /// <summary>Asks the loop for a full refresh of the whole account.</summary>
    /// <param name="resumed">The account was dormant (sleep, suspended) – its connections are dead: cancel the running refresh and reconnect at once.</param>
    public void RequestSync(bool resumed = false)
    {
        // After sleep the old connection may look alive but be dead, so the running pass is
        // cancelled and the next one reconnects and repeats the quick inbox pass first.
        if (resumed)
        {
            // The connection may have died during sleep without anything noticing yet.
            this._resetConnection = true;
            this._startupQuickDone = false; // cheap quick sync first, then the rest
            this._engine.Report(this._account.Id, L.T("{0}: suche neue Nachrichten", this._account.DisplayName), true);
            // The pass may have finished and disposed its source between reading the field and
            // cancelling, hence the ignored ObjectDisposedException.
            try { this._running?.Cancel(); } catch (ObjectDisposedException) { } // cancel the running pass – the next attempt reconnects
        }
        this._syncRequested = true;
        Wake();
    }

    private SyncContext NewContext()
    {
        // Progress text from the connector is reported with the account id, so the status line
        // updates while the sync runs.
        var ctx = new SyncContext(this._session, this._account, this._host, text => this._engine.Report(this._account.Id, text, true));
        // New messages are handled as soon as they are in the cache – not only after the whole account.
        ctx.NewMessagesHandler = () => HandleNewMessagesSafeAsync(ctx);
        ctx.SharedInboxRules = this._sharedInboxRules;
        return ctx;
    }

    /// <summary>
    /// Each pass runs operations, then a full or quick sync if one is due, then waits on the wake
    /// semaphore until the earlier of the two timers or a Wake call.
    /// </summary>
    private async Task LoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // Read every pass so a rules change takes effect on the next pass; on failure the
                // previous value is kept.
                bool rules = await RuleEngine.HasSharedMailboxRulesAsync(this._session, this._account).ConfigureAwait(false);
                this._sharedInboxRules = rules;
            }
            catch (Exception ex)
            {
                Log.Error("Regeln lesen (" + this._account.DisplayName + ")", ex);
            }
            var ctx = NewContext();
            DateTime nextDue;
            // Per-pass source linked to the loop token, disposed at the end of the iteration
            // including after continue.
            using var running = CancellationTokenSource.CreateLinkedTokenSource(ct);
            this._running = running; // a resume can cancel this one pass
            var run = running.Token;
            // These accounts never run a PIM sync in this pass, so startup PIM is marked finished
            // up front.
            if (this._account.NeedsLogin || this._account.Kind == AccountKind.Local || !this._connector.SyncsPim)
                MarkStartupPimSynced();
            try
            {
                if (!this._account.NeedsLogin)
                {
                    // Resetting before any operation ensures queued sends after a resume do not
                    // run on a dead connection.
                    if (this._resetConnection) { this._resetConnection = false; await ResetConnectorAsync().ConfigureAwait(false); }

                    // Operations first so mail a user just sent does not wait for a slow folder sync.
                    await ProcessOperationsAsync(ctx, run).ConfigureAwait(false);

                    if (this._account.Kind != AccountKind.Local)
                    {
                        // A full sync runs when explicitly requested (startup, resume, push,
                        // SyncNow operation) or when its timer has expired.
                        if (this._syncRequested || DateTime.UtcNow >= this._nextSync)
                        {
                            this._syncRequested = false;
                            // Startup path: pending set, PIM, then the quick sync and rule
                            // handling, so the inbox is current before the long folder sync
                            // starts.
                            if (!this._startupQuickDone)
                            {
                                this._startupQuickDone = true;
                                await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
                                // Appointments and tasks first: one small request rather
                                // than every mail folder before them.
                                ctx.SkipPim = await SyncPimFirstAsync(ctx, run).ConfigureAwait(false);
                                await this._connector.QuickSyncAsync(ctx, run).ConfigureAwait(false);
                                await HandleNewMessagesAsync(ctx).ConfigureAwait(false);
                                // Runs after the quick inbox sync so rules left pending earlier
                                // see the current inbox placement of each message.
                                await CatchUpRulesAsync(ctx).ConfigureAwait(false);
                                this._engine.Report(this._account.Id, L.T("{0}: Posteingang aktuell, weitere Ordner werden abgeglichen", this._account.DisplayName), true);
                            }
                            // Refreshed again because the startup steps and operations above may
                            // have changed which items have pending changes.
                            await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
                            if (QuickInterval is { } quick)
                            {
                                // Scheduled only if no quick sync is pending yet, so checkpoints
                                // during the long full sync can run quick syncs on time.
                                if (this._nextQuick == DateTime.MaxValue)
                                    this._nextQuick = DateTime.UtcNow + quick;
                            }
                            // The checkpoint handler is attached only for the duration of
                            // SyncAsync; other connector calls never reach CheckpointAsync.
                            ctx.CheckpointHandler = CheckpointAsync;
                            await this._connector.SyncAsync(ctx, run).ConfigureAwait(false);
                            ctx.CheckpointHandler = null;
                            // Timers restart from the end of the sync; an interval of 0 or less
                            // still waits 1 minute.
                            this._nextSync = DateTime.UtcNow.AddMinutes(Math.Max(1, this._account.SyncIntervalMinutes));
                            this._nextQuick = QuickInterval is { } q ? DateTime.UtcNow + q : DateTime.MaxValue;
                            await HandleNewMessagesAsync(ctx).ConfigureAwait(false);
                            // Operations are processed again so anything queued during the sync
                            // runs before the worker sleeps.
                            await ProcessOperationsAsync(ctx, run).ConfigureAwait(false);
                            if (DateTime.UtcNow >= this._nextPrune)
                            {
                                await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
                                await CacheMaintenance.PruneAsync(ctx, run).ConfigureAwait(false);
                                this._nextPrune = DateTime.UtcNow + PruneInterval;
                            }
                        }
                        else if (QuickInterval is { } quick && DateTime.UtcNow >= this._nextQuick)
                        {
                            await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
                            await this._connector.QuickSyncAsync(ctx, run).ConfigureAwait(false);
                            this._nextQuick = DateTime.UtcNow + quick;
                            await HandleNewMessagesAsync(ctx).ConfigureAwait(false);
                        }
                    }
                    // Reaching here means the pass succeeded, so any stored error and the login
                    // flag are cleared; SetErrorAsync writes only if they differ.
                    await SetErrorAsync(string.Empty).ConfigureAwait(false);
                    this._engine.Report(this._account.Id, $"{this._account.DisplayName}: aktualisiert um {DateTime.Now:HH:mm}", false);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (OperationCanceledException) when (run.IsCancellationRequested)
            {
                // Only this refresh was cancelled (the account came back from sleep):
                // report the mail found so far and fetch the rest on the fresh connection.
                this._running = null;
                await HandleNewMessagesSafeAsync(ctx).ConfigureAwait(false);
                continue;
            }
            catch (LoginRequiredException ex)
            {
                Log.Info(this._account.DisplayName + ": Anmeldung erforderlich – " + ex.Message);
                await HandleNewMessagesSafeAsync(ctx).ConfigureAwait(false);
                await SetErrorAsync(ex.Message, true).ConfigureAwait(false);
                this._engine.Report(this._account.Id, ex.Message, false, ex.Message);
                await ResetConnectorAsync().ConfigureAwait(false);
                // When the host reports a successful login, the session is signalled so work
                // resumes.
                if (await this._host.RequestLoginAsync(this._account, ex.Message).ConfigureAwait(false))
                    this._session.SignalWork();
            }
            catch (Exception ex)
            {
                Log.Error("Abgleich " + this._account.DisplayName, ex);
                await HandleNewMessagesSafeAsync(ctx).ConfigureAwait(false);
                string message = this._account.DisplayName + ": " + ex.Message;
                await SetErrorAsync(ex.Message).ConfigureAwait(false);
                this._engine.Report(this._account.Id, message, false, message);
                // A dead connection should not be kept; the next run connects again.
                await ResetConnectorAsync().ConfigureAwait(false);
                // Retry after 1 to 2 minutes: an interval of 15 gives 2, an interval of 1 or less
                // gives 1.
                this._nextSync = DateTime.UtcNow.AddMinutes(Math.Min(2, Math.Max(1, this._account.SyncIntervalMinutes)));
                // A failed pass cancels any scheduled quick sync until a later full sync succeeds.
                this._nextQuick = DateTime.MaxValue;
            }
            this._running = null;
            // Waits for whichever timer comes first; e.g. full sync due in 15 minutes and quick
            // sync in 30 seconds gives a 30-second wait.
            nextDue = this._nextQuick < this._nextSync ? this._nextQuick : this._nextSync;
            var wait = this._account.NeedsLogin ? Timeout.InfiniteTimeSpan : nextDue - DateTime.UtcNow;
            // Overdue timers give a negative span; raising it to one second stops the loop from
            // spinning when a deadline is already past.
            if (wait != Timeout.InfiniteTimeSpan && wait < TimeSpan.FromSeconds(1)) wait = TimeSpan.FromSeconds(1);
            try
            {
                // Returns early on Wake; a timeout returns false and the loop simply runs the next
                // pass.
                await this._wake.WaitAsync(wait, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    ///     Called by the connector between the steps of a long sync. Sends
    ///     queued meanwhile still run, and a quick sync is included when its
    ///     interval has elapsed.
    /// </summary>
    private async Task CheckpointAsync(CancellationToken ct)
    {
        // Reads the flags first and returns early, so the common checkpoint with nothing to do
        // costs no store access.
        bool send = this._operationsWaiting;
        TimeSpan? quick = QuickInterval is { } q && DateTime.UtcNow >= this._nextQuick ? q : null;
        if (!send && quick is null) return;

        // Uses a fresh context so its new-message list and pending set do not disturb the context
        // of the sync that called it.
        var ctx = NewContext();
        try
        {
            await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
            if (send)
            {
                // Cleared before sending so a Wake during the send sets it again and the next
                // checkpoint sees it.
                this._operationsWaiting = false;
                await ProcessOperationsAsync(ctx, ct, sendOnly: true).ConfigureAwait(false);
            }
            if (quick is not null)
            {
                // The next quick time is set before the call, so a failing quick sync is not
                // retried at every following checkpoint.
                this._nextQuick = DateTime.UtcNow + quick.Value;
                await this._connector.QuickSyncAsync(ctx, ct).ConfigureAwait(false);
                await HandleNewMessagesAsync(ctx).ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not LoginRequiredException)
        {
            Log.Error("Zwischenschritt " + this._account.DisplayName, ex);
        }
    }

    /// <summary>Closes a connection that is probably no longer usable; the next run reconnects.</summary>
    private async Task ResetConnectorAsync()
    {
        // Disposal errors are ignored because the old connection is being thrown away anyway.
        try { await this._connector.DisposeAsync().ConfigureAwait(false); } catch { }
        this._connector = CreateConnector(this._account);
    }

    private async Task ResetConnectorAsync(IAccountConnector which)
    {
        // Any connector other than the current interactive one is treated as the main connector,
        // which then gets replaced.
        if (!ReferenceEquals(which, this._interactiveConnector)) { await ResetConnectorAsync().ConfigureAwait(false); return; }
        try { await which.DisposeAsync().ConfigureAwait(false); } catch { }
        this._interactiveConnector = CreateConnector(this._account);
    }

    /// <summary>The second lane: runs user-triggered operations on its own connection as soon as they arrive, without waiting for a running sync.</summary>
    private async Task InteractiveLoopAsync(CancellationToken ct)
    {
        // Runs whenever woken or every 30 seconds, which also picks up interactive operations
        // whose retry time has passed.
        while (!ct.IsCancellationRequested)
        {
            if (!this._account.NeedsLogin)
            {
                // The interactive lane reports no progress text of its own.
                var ctx = new SyncContext(this._session, this._account, this._host, _ => { });
                try
                {
                    await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
                    await ProcessOperationsAsync(ctx, ct, interactive: true).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
                catch (Exception) { await ResetConnectorAsync(this._interactiveConnector!).ConfigureAwait(false); }
            }
            try
            {
                await this._interactiveWake.WaitAsync(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Updates the stored account record first and the in-memory copy only afterwards, so both
    /// agree; if the record is gone, neither is changed.
    /// </summary>
    private async Task SetErrorAsync(string error, bool needsLogin = false)
    {
        // Skips the store round trip when nothing changed, which is the usual case after each
        // successful pass.
        if (this._account.LastError == error && this._account.NeedsLogin == needsLogin) return;
        var stored = await this._session.Store.GetAsync<MailAccount>(Collections.Accounts, this._account.Id).ConfigureAwait(false);
        if (stored is null) return;
        stored.LastError = error;
        stored.NeedsLogin = needsLogin;
        await this._session.Store.UpsertAsync(Collections.Accounts, stored).ConfigureAwait(false);
        this._account.LastError = error;
        this._account.NeedsLogin = needsLogin;
    }

    /// <summary>
    /// Rebuilds the context's set of item ids that still have queued changes; operations with an
    /// empty ItemId are not item-bound and are left out.
    /// </summary>
    private async Task RefreshPendingSetAsync(SyncContext ctx)
    {
        var pending = await this._session.Store.QueryKeysAsync<PendingOperation>(
            Collections.Pending, StoreQuery.By(nameof(PendingOperation.AccountId), this._account.Id), nameof(PendingOperation.ItemId)).ConfigureAwait(false);
        ctx.ItemsWithPendingChanges.Clear();
        foreach (var key in pending.Where(k => k.Value.Length > 0)) ctx.ItemsWithPendingChanges.Add(key.Value);
    }

    /// <summary>
    /// Works through the account's queue on one lane: interactive picks only the interactive kinds,
    /// and sendOnly (used from checkpoints) picks only Send operations.
    /// </summary>
    private async Task ProcessOperationsAsync(SyncContext ctx, CancellationToken ct, bool interactive = false, bool sendOnly = false)
    {
        var store = this._session.Store;
        var connector = interactive ? this._interactiveConnector! : this._connector;
        var ops = await store.QueryAsync<PendingOperation>(Collections.Pending, StoreQuery.By(nameof(PendingOperation.AccountId), this._account.Id)).ConfigureAwait(false);
        var now = DateTime.UtcNow;
        // Higher priority runs first; within the same priority, older operations run first.
        foreach (var op in ops.OrderByDescending(o => o.Priority).ThenBy(o => o.CreatedUtc)) // highest priority first
        {
            ct.ThrowIfCancellationRequested();
            // Re-read each iteration because a failed operation may have replaced the connector
            // below.
            connector = interactive ? this._interactiveConnector! : this._connector;
            // With no interactive lane for the kind, every operation runs on the main loop.
            if (HasInteractiveLane && IsInteractive(op.Kind) != interactive) continue;
            if (sendOnly && op.Kind != PendingOperationKind.Send) continue;
            // Postponed retries are skipped until their NotBeforeUtc time.
            if (op.NotBeforeUtc > now)
            {
                // Wake the loop in time for the retry; the interactive lane has its own timer.
                if (!interactive && op.NotBeforeUtc < this._nextSync) this._nextSync = op.NotBeforeUtc;
                continue;
            }
            try
            {
                switch (op.Kind)
                {
                    // SyncNow only sets the flag and is deleted below like any finished operation;
                    // the sync itself runs later in the same pass.
                    case PendingOperationKind.SyncNow:
                        this._syncRequested = true;
                        break;
                    case PendingOperationKind.FetchBody:
                        await FetchBodyAsync(connector, op, ctx, ct).ConfigureAwait(false);
                        break;
                    case PendingOperationKind.ServerSearch or PendingOperationKind.ServerRules or PendingOperationKind.FetchEvents or PendingOperationKind.SearchEvents or PendingOperationKind.FetchOlder:
                        await ServerRequestAsync(connector, op, ctx, ct).ConfigureAwait(false);
                        break;
                    default:
                        await connector.ExecuteAsync(op, ctx, ct).ConfigureAwait(false);
                        break;
                }
                // Completed operations are removed; failures stay and are retried with backoff.
                await store.DeleteAsync<PendingOperation>(Collections.Pending, op.Id).ConfigureAwait(false);
            }
            catch (LoginRequiredException)
            {
                throw;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                op.Attempts++;
                op.LastError = ex.Message;
                if (op.Kind != PendingOperationKind.FetchBody)
                    Log.Info($"Auftrag {op.Kind} ({this._account.DisplayName}) fehlgeschlagen, Versuch {op.Attempts}: {ex.Message}");
                // Loading a message is retried within seconds, everything else with backoff.
                op.NotBeforeUtc = op.Kind == PendingOperationKind.FetchBody && op.Attempts <= 5
                    ? DateTime.UtcNow.AddSeconds(2 * op.Attempts)
                    : DateTime.UtcNow.AddSeconds(Math.Min(1800, 15 * Math.Pow(2, Math.Min(op.Attempts, 7))));
                if (op.Kind == PendingOperationKind.FetchBody)
                    Log.Info($"Nachricht laden ({this._account.DisplayName}) fehlgeschlagen, Versuch {op.Attempts}: {ex.Message}");
                // After more than 12 failures an operation is discarded, except Send and Append,
                // which stay queued however often they fail.
                bool drop = op.Attempts > 12 && op.Kind is not (PendingOperationKind.Send or PendingOperationKind.Append);
                if (drop)
                    await store.DeleteAsync<PendingOperation>(Collections.Pending, op.Id).ConfigureAwait(false);
                else
                    await store.UpsertAsync(Collections.Pending, op).ConfigureAwait(false);
                if (op.Kind == PendingOperationKind.Send)
                    this._engine.Report(this._account.Id, L.T("Senden fehlgeschlagen: {0}", ex.Message), false,
                        L.T("{0}: Senden fehlgeschlagen – {1}", this._account.DisplayName, ex.Message));
                // Checkpoint runs happen inside the connector's own SyncAsync, so the connector is
                // not replaced under the running sync; otherwise a failure replaces the lane's
                // connection.
                if (!sendOnly)
                    await ResetConnectorAsync(connector).ConfigureAwait(false);
            }
        }
    }

    private async Task FetchBodyAsync(IAccountConnector connector, PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        var item = await this._session.Store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
        // Nothing to do if the message was deleted or its body already arrived, e.g. through a
        // duplicate request.
        if (item is null || item.BodyAvailable) return;
        ctx.Report(L.T("{0}: Nachricht laden", this._account.DisplayName));
        var watch = Stopwatch.StartNew();
        // CreatedUtc marks when the request was queued, so this is the time spent waiting before
        // the fetch started.
        var waited = DateTime.UtcNow - op.CreatedUtc; // time the request sat in its lane
        byte[]? mime = await connector.FetchMimeAsync(item, ctx, ct).ConfigureAwait(false);
        var fetched = watch.Elapsed;
        // A null result saves nothing, but the operation still counts as done and is removed.
        if (mime is not null) await MessageMapper.SaveBodyAsync(this._session.Store, item, mime).ConfigureAwait(false);
        // Timing is logged only for slow cases: a wait or total time over 3 seconds, split into
        // queue wait, fetch and save time.
        if (waited > TimeSpan.FromSeconds(3) || watch.Elapsed > TimeSpan.FromSeconds(3))
            Log.Info($"Nachricht laden ({this._account.DisplayName}): {waited.TotalSeconds:0.0} s bis zum Start, {fetched.TotalSeconds:0.0} s Abruf, {(watch.Elapsed - fetched).TotalSeconds:0.0} s Speichern");
    }

    private async Task ServerRequestAsync(IAccountConnector connector, PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        // Done is set from the start, so even a failed or skipped request produces a finished
        // result for whoever waits on it.
        var result = new ServerRequestResult { Done = true };
        try
        {
            if (op.Kind == PendingOperationKind.FetchOlder)
            {
                // A missing folder leaves the result empty but done.
                if (await this._session.Store.GetAsync<FolderItem>(Collections.Folders, op.FolderId).ConfigureAwait(false) is { } folder)
                {
                    ctx.Report(L.T("{0}: ältere Elemente in {1} laden", this._account.DisplayName, folder.Name));
                    // Data holds the page size: "50" gives 50, while a missing, non-numeric or
                    // non-positive value gives 100.
                    int limit = int.TryParse(op.Data, out int n) && n > 0 ? n : 100;
                    var (items, more) = await connector.FetchOlderAsync(folder, limit, ctx, ct).ConfigureAwait(false);
                    result.ItemIds = await CacheMaintenance.SaveServerItemsAsync(ctx, items).ConfigureAwait(false);
                    result.More = more;
                }
            }
            else if (op.Kind == PendingOperationKind.ServerRules)
            {
                var request = JsonSerializer.Deserialize<ServerRulesRequest>(op.Data) ?? new ServerRulesRequest();
                result.Json = await connector.ServerRulesAsync(request, ctx, ct).ConfigureAwait(false);
            }
            else if (op.Kind == PendingOperationKind.FetchEvents)
            {
                var request = JsonSerializer.Deserialize<FetchEventsRequest>(op.Data) ?? new FetchEventsRequest();
                var folders = (await this._session.Store.GetFoldersAsync(this._account.Id).ConfigureAwait(false))
                    .Where(f => f.Kind == FolderKind.Calendar && f.RemoteId is not null && request.FolderIds.Contains(f.Id)).ToList();
                // Nothing is fetched unless at least one requested folder is a synced calendar and
                // the time range is not empty or reversed.
                if (folders.Count > 0 && request.ToUtc > request.FromUtc)
                {
                    ctx.Report(L.T("{0}: Termine laden", this._account.DisplayName));
                    result.ItemIds = await connector.FetchEventsAsync(folders, request.FromUtc, request.ToUtc, ctx, ct).ConfigureAwait(false);
                }
            }
            else if (op.Kind == PendingOperationKind.SearchEvents)
            {
                var request = JsonSerializer.Deserialize<ServerSearchRequest>(op.Data) ?? new ServerSearchRequest();
                var folders = (await this._session.Store.GetFoldersAsync(this._account.Id).ConfigureAwait(false))
                    .Where(f => f.Kind == FolderKind.Calendar && f.RemoteId is not null && request.FolderIds.Contains(f.Id)).ToList();
                // Blank search text or no matching calendar leaves the result empty; Max is raised
                // to at least 1.
                if (folders.Count > 0 && request.Text.Trim().Length > 0)
                {
                    ctx.Report(L.T("{0}: Termine auf dem Server suchen", this._account.DisplayName));
                    (result.ItemIds, result.More) = await connector.SearchEventsAsync(request.Text.Trim(), folders, Math.Max(1, request.Max), ctx, ct).ConfigureAwait(false);
                }
            }
            else
            {
                var request = JsonSerializer.Deserialize<ServerSearchRequest>(op.Data) ?? new ServerSearchRequest();
                var folders = (await this._session.Store.GetFoldersAsync(this._account.Id).ConfigureAwait(false))
                    .Where(f => f.Kind == FolderKind.Mail && f.RemoteId is not null && !f.NoSync && f.Special != SpecialFolder.Outbox).ToList();
                // An empty FolderIds list means all searchable mail folders: synced, with a remote
                // id and not the outbox.
                var folder = request.FolderIds.Count == 0 ? folders : folders.Where(f => request.FolderIds.Contains(f.Id)).ToList();
                if (folder.Count > 0 && request.Text.Trim().Length > 0)
                {
                    ctx.Report(L.T("{0}: auf dem Server suchen", this._account.DisplayName));
                    var items = await connector.SearchAsync(request.Text.Trim(), folder, Math.Max(1, request.Max), ctx, ct).ConfigureAwait(false);
                    result.ItemIds = await CacheMaintenance.SaveServerItemsAsync(ctx, items).ConfigureAwait(false);
                    // A full page, with as many hits as requested, is taken as a sign that more
                    // results exist on the server.
                    result.More = items.Count >= request.Max;
                }
            }
        }
        catch (Exception ex) when (ex is not LoginRequiredException and not OperationCanceledException)
        {
            // The error goes into the result for the caller to show; the operation itself is not
            // retried, and the connection is replaced.
            result.Error = ex.Message;
            await ResetConnectorAsync(connector).ConfigureAwait(false);
        }
        // The operation may have been cancelled meanwhile (closed window) – then nobody waits for the result.
        if (await this._session.Store.GetAsync<PendingOperation>(Collections.Pending, op.Id).ConfigureAwait(false) is not null)
            await this._session.Store.SetSettingAsync(ServerRequestResult.Key(op.Id), result).ConfigureAwait(false);
    }

    private async Task HandleNewMessagesAsync(SyncContext ctx)
    {
        // The pending list is copied and cleared before rules run, so a message is never handled
        // twice when this runs again from a handler.
        if (ctx.NewInboxMessages.Count == 0) return;
        var fresh = ctx.NewInboxMessages.ToList();
        ctx.NewInboxMessages.Clear();
        var sounds = new List<string>();
        var commands = new List<PreparedCommand>();
        var remaining = await RuleEngine.ApplyAsync(this._session, this._account, fresh,
            item => this._connector.FetchMimeAsync(item, ctx, CancellationToken.None), sounds, commands).ConfigureAwait(false);
        if (commands.Count > 0) this._host.OnRuleCommands(this._account, commands);
        // Fewer remaining messages means rules acted on some of them, possibly queuing operations,
        // so the pending set is rebuilt.
        if (remaining.Count < fresh.Count) await RefreshPendingSetAsync(ctx).ConfigureAwait(false);
        if (ctx.SharedInboxRules)
        {
            var shared = await RuleEngine.SharedFolderIdsAsync(this._session, this._account.Id).ConfigureAwait(false);
            // Messages in shared mailbox folders get rules when shared rules are enabled, but
            // trigger no new-mail notification.
            remaining = remaining.Where(m => !shared.Contains(m.FolderId)).ToList();
        }
        var unread = remaining.Where(m => !m.IsRead).ToList();
        // Only unread messages are reported; a rule sound alone also triggers the call, even with
        // no unread mail.
        if (unread.Count > 0 || sounds.Count > 0) this._host.OnNewMail(this._account, unread, sounds);
        // Started without awaiting, so phone lookups never delay the sync.
        _ = Task.Run(() => PhoneLookup.FindAndStoreAsync(this._session, remaining));
    }

    /// <summary>
    ///     Rules still pending for messages in the inbox are caught up here
    ///     once the inbox is current; messages moved away since are cleared.
    /// </summary>
    private async Task CatchUpRulesAsync(SyncContext ctx)
    {
        var store = this._session.Store;
        var pending = await store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.By(nameof(MailItem.AccountId), this._account.Id).Where(nameof(MailItem.RulesPending), true)).ConfigureAwait(false);
        if (pending.Count == 0) return;
        var folders = await store.GetFoldersAsync(this._account.Id).ConfigureAwait(false);
        // Only the own inbox counts, plus shared-mailbox inboxes when shared rules are on.
        var inboxes = folders.Where(f => f.Special == SpecialFolder.Inbox && (f.Mailbox.Length == 0 || ctx.SharedInboxRules)).Select(f => f.Id).ToHashSet();
        // The pending rule flag is cleared for messages no longer in an eligible inbox, so they
        // are not retried.
        foreach (var stale in pending.Where(m => !inboxes.Contains(m.FolderId))) // moved away since
            await RuleEngine.ClearPendingAsync(this._session, stale.Id).ConfigureAwait(false);
        var due = pending.Where(m => inboxes.Contains(m.FolderId)).ToList();
        if (due.Count == 0) return;
        Log.Info($"{this._account.DisplayName}: Regeln für {due.Count} Nachricht(en) nachgeholt");
        // Due messages go through the normal new-message path, so rules, notifications and lookups
        // behave as for fresh mail.
        ctx.NewInboxMessages.AddRange(due);
        await HandleNewMessagesAsync(ctx).ConfigureAwait(false);
    }

    /// <summary>
    /// Used in error and cancellation paths, where a rule failure must not hide or replace the
    /// original problem.
    /// </summary>
    private async Task HandleNewMessagesSafeAsync(SyncContext ctx)
    {
        try
        {
            await HandleNewMessagesAsync(ctx).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error("Regeln für neue Nachrichten (" + this._account.DisplayName + ")", ex);
        }
    }

    /// <summary>
    ///     Holds a connection open and waits for server notifications;
    ///     on change the loop runs.
    /// </summary>
    private async Task PushLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // While login is needed, the loop only checks again once a minute and does not
                // connect.
                if (this._account.NeedsLogin)
                {
                    await Task.Delay(TimeSpan.FromMinutes(1), ct).ConfigureAwait(false);
                    continue;
                }
                var ctx = NewContext();
                // Own connection for the wait, to not disturb a concurrently running sync.
                await using var idle = CreateConnector(this._account);
                await idle.WaitForPushAsync(ctx, ct).ConfigureAwait(false);
                // Any return from the wait is treated as a change and triggers a full sync of the
                // account.
                RequestSync();
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception)
            {
                // Connection lost – wait a little and reconnect.
                try { await Task.Delay(TimeSpan.FromMinutes(1), ct).ConfigureAwait(false); } catch (OperationCanceledException) { break; }
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Marked first so the engine's startup PIM check does not wait for an account that is
        // being shut down.
        MarkStartupPimSynced();
        // Cancelling the worker's own source ends all loops through the linked token created in
        // Start.
        this._cts.Cancel();
        try
        {
            // Loops are awaited before their connectors are disposed, so no pass is still using a
            // connection that is being closed.
            if (this._loop is not null) await this._loop.ConfigureAwait(false);
            if (this._push is not null) await this._push.ConfigureAwait(false);
            if (this._interactive is not null) await this._interactive.ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }
        catch (Exception) { } // errors on shutdown are not reported
        await this._connector.DisposeAsync().ConfigureAwait(false);
        if (this._interactiveConnector is not null) await this._interactiveConnector.DisposeAsync().ConfigureAwait(false);
        this._cts.Dispose();
    }
}
