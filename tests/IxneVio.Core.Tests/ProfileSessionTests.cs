using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace IxneVio.Core.Tests;

/// <summary>
/// Tests that open a <see cref="ProfileSession"/> in a temp profile folder (with a fresh secret key) against the local servers
/// of .ci/servers; they belong to the <see cref="ProfileFolders"/> collection.
/// </summary>
public abstract class ProfileSessionTests : IDisposable
{
    private static readonly string Servers = Environment.GetEnvironmentVariable("IXNEVIO_SERVERS") ?? "/tmp/ixnevio-servers";
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "ixnevio-session-" + Guid.NewGuid().ToString("N"));

    protected ProfileSessionTests()
    {
        ProfileManager.Configure(Path.Combine(Root, "app"), Path.Combine(Root, "data"));
        SecretProtector.Provider = new AesGcmProtection(AesGcmProtection.NewKey());
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }

    /// <summary>Opens a new profile, adds the account and starts the session's sync with the host made for it.</summary>
    protected static async Task<ProfileSession> OpenSessionAsync(MailAccount? account, Func<ProfileSession, ISyncHost> host)
    {
        var session = await ProfileSession.OpenAsync(new MailProfile { Name = "Test", FilePath = ProfileManager.SuggestFilePath("Test") }, new AppSettings());
        if (account is not null) await session.Accounts.AddAsync(account);
        session.Coordinator.Start(host(session));
        return session;
    }

    /// <summary>How often <see cref="UntilAsync"/> asks, every 250 ms.</summary>
    protected virtual int Tries => 240;

    /// <summary>Asks the probe every 250 ms until it finds something; a <see cref="TimeoutException"/> after <see cref="Tries"/>.</summary>
    protected async Task<T> UntilAsync<T>(Func<Task<T?>> probe) where T : class
    {
        for (var i = 0; i < Tries; i++)
        {
            if (await probe() is { } found) return found;
            await Task.Delay(250);
        }
        throw new TimeoutException();
    }

    /// <summary>The account's mail with that subject, once the sync has stored it.</summary>
    protected Task<MailItem> ReceivedAsync(ProfileSession session, MailAccount account, string subject) =>
        UntilAsync(async () => (await session.Store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("AccountId", account.Id)))
            .FirstOrDefault(m => m.Subject == subject));

    /// <summary>The file of the mail with that subject in the SMTP server's sink Maildir, once it is there.</summary>
    protected Task<string> SentThroughSmtpAsync(string subject) =>
        UntilAsync(async () => Directory.EnumerateFiles(Path.Combine(Servers, "smtp-sink", "new"))
            .FirstOrDefault(f => File.ReadAllText(f).Contains("Subject: " + subject)));

    /// <summary>The UI side: a login request goes through the program's <see cref="LoginFlow"/> to <see cref="AskPasswordAsync"/>.</summary>
    protected abstract class PromptHost(ProfileSession session) : ISyncHost, ILoginPrompts
    {
        public nint OwnerWindowHandle => 0;
        public void OnNewMail(MailAccount account, IReadOnlyList<MailItem> messages, IReadOnlyList<string> sounds) { }
        public Task<bool> RequestLoginAsync(MailAccount account, string reason) => new LoginFlow(session, new AppSettings(), this).PromptAsync(account, reason);
        public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(false);
        public Task WarnAsync(string title, string message) => Task.CompletedTask;
        public abstract Task<string?> AskPasswordAsync(MailAccount account, string reason);
        public Task ShowAdminConsentAsync(MailAccount account) => Task.CompletedTask;
        public object? LoginParent => null;
        public void OpenBrowser(string url) { }
    }
}
