using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// UI side of the sync. The workspace implements this to surface newly arrived mail
/// (sounds, notifications) on the UI thread and to reopen login dialogs for rejected credentials.
/// </summary>
public interface ISyncHost
{
    nint OwnerWindowHandle { get; }

    /// <summary>Called on the UI thread once per account and service round with everything received in that round.</summary>
    void OnNewMail(MailAccount account, IReadOnlyList<MailItem> messages, IReadOnlyList<string> sounds);

    /// <summary>Asks on the UI thread whether the account settings dialog should open for updated credentials.</summary>
    Task<bool> RequestLoginAsync(MailAccount account, string reason);

    /// <summary>
    /// Hands spam/rule commands to the host for execution. The default does nothing;
    /// hosts that can execute commands override this.
    /// </summary>
    public void OnRuleCommands(MailAccount account, IReadOnlyList<PreparedCommand> commands)
    {
    }
}

/// <summary>Account rejected the stored credentials; UI should prompt for a new password.</summary>
public sealed class LoginRequiredException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>
/// Everything one account sync needs.
/// </summary>
public sealed class SyncContext(ProfileSession session, MailAccount account, ISyncHost host, Action<string> report)
{
    public ProfileSession Session { get; } = session;
    public IMailStore Store => Session.Store;
    /// <summary>
    /// Settable so the round can swap in a newer account record; Password, SmtpUser, SmtpPassword
    /// and the offline window read Account on every access and follow the swap.
    /// </summary>
    public MailAccount Account { get; set; } = account;
    public ISyncHost Host { get; } = host;
    public Action<string> Report { get; } = report;

    /// <summary>
    /// Messages that landed in the account's Inbox during this sync round; they are handed to
    /// <see cref="NewMessagesHandler"/> once the connector has finished.
    /// </summary>
    public List<MailItem> NewInboxMessages { get; } = [];

    /// <summary>
    /// Message copies that have local changes not yet written back to the server.
    /// </summary>
    public HashSet<string> ItemsWithPendingChanges { get; } = [];

    /// <summary>
    /// Runs the rules over everything new in the Inbox; only called when there are new messages.
    /// </summary>
    public Func<Task>? NewMessagesHandler { get; set; }

    /// <summary>
    /// Both an empty list and a missing handler give a completed task, so rules never run for a
    /// round without new Inbox mail.
    /// </summary>
    public Task HandleNewMessagesAsync() =>
        NewInboxMessages.Count > 0 && NewMessagesHandler is not null
            ? NewMessagesHandler()
            : Task.CompletedTask;

    /// <summary>
    /// Makes the round persistent right now, so what the round achieved survives if the app
    /// is ended shortly afterwards.
    /// </summary>
    public Func<CancellationToken, Task>? CheckpointHandler { get; set; }

    /// <summary>
    /// Without a handler nothing is persisted early; the round's results are then written only by
    /// whatever saves at the end.
    /// </summary>
    public Task CheckpointAsync(CancellationToken ct) =>
        CheckpointHandler is not null ? CheckpointHandler(ct) : Task.CompletedTask;

    /// <summary>Runs the synchronization but not the PIM import.</summary>
    public bool SkipPim { get; set; }

    /// <summary>
    /// Set when two or more accounts use the same server with the same login, so the Inbox
    /// rules are shared between them.
    /// </summary>
    public bool SharedInboxRules { get; set; }

    /// <summary>
    /// Decrypted on every access and not cached, so each read calls Unprotect again.
    /// </summary>
    public string Password => SecretProtector.Unprotect(Account.ProtectedPassword);

    /// <summary>User name and password for account-separate SMTP credentials.</summary>
    public string SmtpUser => Account.SmtpUseIncomingCredentials ? Account.UserName : Account.SmtpUserName;
    /// <summary>
    /// With incoming credentials, user and password both come from the incoming login, never mixed
    /// with the separate SMTP fields.
    /// </summary>
    public string SmtpPassword => Account.SmtpUseIncomingCredentials
        ? Password
        : SecretProtector.Unprotect(Account.SmtpProtectedPassword);

    /// <summary>
    /// The offline account's cutoff: only messages newer than this are transferred
    /// (or <see cref="DateTime.MinValue"/> when the account is not limited).
    /// </summary>
    public DateTime OfflineSinceUtc => OfflineWindow.SinceUtc(Account, DateTime.UtcNow);

    public bool OfflineLimited => OfflineWindow.IsLimited(Account);
}
