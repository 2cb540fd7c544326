/*
 * Implements the account connector contract as no-ops: sync, pending operations and disposal
 * finish at once, and MIME fetch and append return null.
 */
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// "Local folders only" account: exists only in the profile, nothing ever leaves the machine.
/// </summary>
public sealed class LocalConnector : IAccountConnector
{
    public Task SyncAsync(SyncContext ctx, CancellationToken ct) => Task.CompletedTask;
    public Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct) => Task.CompletedTask;
    public Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct) => Task.FromResult<byte[]?>(null);
    public Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct) => Task.FromResult<string?>(null);
    /// <summary>
    /// The push wait never completes on its own; only cancelling ct ends the infinite delay, as a
    /// cancelled task.
    /// </summary>
    public Task WaitForPushAsync(SyncContext ctx, CancellationToken ct) => Task.Delay(Timeout.Infinite, ct);
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
