using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// POP3: only incoming mail, downloaded into the local Inbox; there is no server-side move
/// state besides UIDs. Messages are fetched in full; whether they stay on the server is
/// account specific (LeaveOnServer / RemoveFromServerDays).
/// Tracking is by UID list instead of destructive downloads so "leave on server" survives restarts.
/// </summary>
public sealed class Pop3Connector : IAccountConnector
{
    /// <summary>POP3 state is account global (no folder level), so key = account.</summary>
    private string StateKey(SyncContext ctx) => "pop3:" + ctx.Account.Id;

    public async Task SyncAsync(SyncContext ctx, CancellationToken ct)
    {
        var store = ctx.Store;
        var inbox = await store.GetSpecialFolderAsync(ctx.Account.Id, Model.SpecialFolder.Inbox).ConfigureAwait(false);
        if (inbox is null)
            return;

        using var client = new Pop3Client();
        SmtpSender.ConfigureCertificates(client, ctx.Account);
        ctx.Report(ctx.Account.DisplayName + ": Verbinden");
        await client.ConnectAsync(ctx.Account.IncomingHost, ctx.Account.IncomingPort,
            SmtpSender.Map(ctx.Account.IncomingSecurity, ctx.Account.IncomingPort), ct).ConfigureAwait(false);
        try
        {
            await MailOAuth.AuthenticateAsync(client, ctx.Account, ctx.Account.UserName, ctx.Password,
                OAuthContext.Of(ctx), ct).ConfigureAwait(false);
        }
        catch (AuthenticationException ex)
        {
            throw new LoginRequiredException(
                L.T("Anmeldung am POP3-Server {0} fehlgeschlagen.", ctx.Account.IncomingHost), ex);
        }

        var state = await store.GetSettingAsync<Pop3State>(StateKey(ctx)).ConfigureAwait(false);
        var known = new HashSet<string>(state.Downloaded);

        IList<string> uids;
        var uidl = client.Capabilities.HasFlag(Pop3Capabilities.UIDL);
        if (uidl)
            uids = await client.GetMessageUidsAsync(ct).ConfigureAwait(false);
        else
        {
            uids = Enumerable.Range(0, client.Count).Select(d => d.ToString()!).ToList();
        }

        var now = DateTime.UtcNow;
        var removeDays = ctx.Account.LeaveOnServer ? ctx.Account.RemoveFromServerDays : 0;
        var toDelete = new List<int>();

        for (var i = 0; i < uids.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            if (known.Contains(uids[i]))
            {
                // already downloaded in an earlier run: decide on server removal
                if (!ctx.Account.LeaveOnServer)
                    toDelete.Add(i);
                else if (removeDays > 0)
                {
                    if (!state.DownloadedAt.TryGetValue(uids[i], out var at))
                        state.DownloadedAt[uids[i]] = now;
                    else if (now - at >= TimeSpan.FromDays(removeDays))
                        toDelete.Add(i);
                }
                continue;
            }

            ctx.Report(L.T("{0}: Nachricht {1} von {2}", ctx.Account.DisplayName, i + 1, uids.Count));
            var message = await client.GetMessageAsync(i, ct).ConfigureAwait(false);
            var mime = MessageMapper.ToBytes(message);
            var item = MessageMapper.CreateItem(message, ctx.Account.Id, inbox.Id, mime.Length);
            item.RemoteId = null; // POP3 has no move operation: folder moves of the local copy stay local
            item.RulesPending = true;
            await MessageMapper.SaveBodyAsync(store, item, mime).ConfigureAwait(false);
            ctx.NewInboxMessages.Add(item);

            state.Downloaded.Add(uids[i]);
            state.DownloadedAt[uids[i]] = now;
            known.Add(uids[i]);
            if (!ctx.Account.LeaveOnServer)
                toDelete.Add(i);
            if (state.Downloaded.Count % 20 == 0)
                await store.SetSettingAsync(StateKey(ctx), state).ConfigureAwait(false);
        }

        // drop state for UIDs that are gone from the server
        var current = new HashSet<string>(uids);
        state.Downloaded = state.Downloaded.Where(current.Contains).ToList();
        state.DownloadedAt = state.DownloadedAt.Where(p => current.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
        if (!uidl && toDelete.Count > 0)
        {
            // no UIDL: the ids are positions, and the next session numbers the kept messages
            // without the deleted ones, so new mail takes the positions after them
            var next = Enumerable.Range(0, uids.Count).Except(toDelete)
                .Select((i, p) => (Old: uids[i], New: p.ToString())).ToDictionary(x => x.Old, x => x.New);
            state.Downloaded = state.Downloaded.Where(next.ContainsKey).Select(u => next[u]).ToList();
            state.DownloadedAt = state.DownloadedAt.Where(p => next.ContainsKey(p.Key)).ToDictionary(p => next[p.Key], p => p.Value);
        }
        await store.SetSettingAsync(StateKey(ctx), state).ConfigureAwait(false);

        if (toDelete.Count > 0)
            await client.DeleteMessagesAsync(toDelete, ct).ConfigureAwait(false);

        await client.DisconnectAsync(true, ct).ConfigureAwait(false);
    }

    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        if (op.Kind != PendingOperationKind.Send)
            return; // only sending is supported with POP3

        var store = ctx.Store;
        var save = await store.GetAsync<MailItem>(Collections.Messages, op.ItemId).ConfigureAwait(false);
        var data = save is null ? null : await store.GetBlobAsync(save.Id).ConfigureAwait(false);
        if (save is null || data is null)
            return;

        ctx.Report(L.T("{0}: Senden \"{1}\"", ctx.Account.DisplayName, save.Subject));
        await SmtpSender.SendAsync(ctx, MessageMapper.Parse(data), ct).ConfigureAwait(false);

        var sent = await store.GetSpecialFolderAsync(ctx.Account.Id, Model.SpecialFolder.Sent).ConfigureAwait(false);
        await ImapConnector.MoveOutboxItemToSentAsync(store, save, sent, null).ConfigureAwait(false);
    }

    public Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct) => Task.FromResult<byte[]?>(null);
    public Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct) => Task.FromResult<string?>(null);
    public Task WaitForPushAsync(SyncContext ctx, CancellationToken ct) => Task.Delay(Timeout.Infinite, ct);
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    /// <summary>Per account: which messages (by UID) are already local and since when.</summary>
    private sealed class Pop3State
    {
        public List<string> Downloaded { get; set; } = [];
        public Dictionary<string, DateTime> DownloadedAt { get; set; } = new();
    }
}
