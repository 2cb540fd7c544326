using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace IxneVio.Core.Tests.Services;

[Collection(nameof(ProfileFolders))]
public sealed class ThunderbirdImportTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "ixnevio-tb-" + Guid.NewGuid().ToString("N"));

    public ThunderbirdImportTests()
    {
        ProfileManager.Configure(Path.Combine(_root, "app"), Path.Combine(_root, "data"));
        SecretProtector.Provider = new AesGcmProtection(AesGcmProtection.NewKey());
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// The UI side of the imported account's first sync (it has no password): the password prompt goes through the
    /// program's <see cref="LoginFlow"/>, opens while the import still runs and is answered once the import is done.
    /// </summary>
    private sealed class Host(Func<ProfileSession> session) : ISyncHost, ILoginPrompts, IProgress<string>
    {
        public readonly TaskCompletionSource Asked = new(), Imported = new();
        public nint OwnerWindowHandle => 0;
        public void OnNewMail(MailAccount account, IReadOnlyList<MailItem> messages, IReadOnlyList<string> sounds) { }
        public Task<bool> RequestLoginAsync(MailAccount account, string reason) => new LoginFlow(session(), new AppSettings(), this).PromptAsync(account, reason);
        public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(false);
        public Task WarnAsync(string title, string message) => Task.CompletedTask;
        public async Task<string?> AskPasswordAsync(MailAccount account, string reason)
        {
            Asked.TrySetResult();
            await Imported.Task;
            return "pw1";
        }
        public Task ShowAdminConsentAsync(MailAccount account) => Task.CompletedTask;
        public object? LoginParent => null;
        public void OpenBrowser(string url) { }

        /// <summary>The import's progress: the contacts come after the account, by then the prompt is open.</summary>
        public void Report(string value)
        {
            if (value.StartsWith("Kontakt", StringComparison.Ordinal)) Asked.Task.Wait(TimeSpan.FromSeconds(30));
        }
    }

    /// <summary>
    /// A Thunderbird profile with an IMAP account (Dovecot, 127.0.0.1:22143), its identity's signature and an address
    /// book whose cards have no vCard: the account keeps the signature as default after the password typed at its
    /// first sync is saved, the property contact and the list get names.
    /// </summary>
    [Fact]
    public async Task Import_keeps_the_default_signature_and_names_property_contacts()
    {
        var profile = Directory.CreateDirectory(Path.Combine(_root, "thunderbird")).FullName;
        File.WriteAllLines(Path.Combine(profile, "prefs.js"),
        [
            "user_pref(\"mail.accountmanager.accounts\", \"account1\");",
            "user_pref(\"mail.account.account1.server\", \"server1\");",
            "user_pref(\"mail.account.account1.identities\", \"id1\");",
            "user_pref(\"mail.server.server1.type\", \"imap\");",
            "user_pref(\"mail.server.server1.hostname\", \"127.0.0.1\");",
            "user_pref(\"mail.server.server1.port\", 22143);",
            "user_pref(\"mail.server.server1.socketType\", 0);",
            "user_pref(\"mail.identity.id1.useremail\", \"alice@ixnevio.test\");",
            "user_pref(\"mail.identity.id1.htmlSigText\", \"Gruß, Alice\");",
        ]);
        using (var book = new SqliteConnection("Data Source=" + Path.Combine(profile, "abook.sqlite")))
        {
            book.Open();
            using var command = book.CreateCommand();
            command.CommandText = "CREATE TABLE properties (card TEXT, name TEXT, value TEXT); CREATE TABLE lists (uid TEXT, name TEXT);"
                + " CREATE TABLE list_cards (list TEXT, card TEXT);"
                + " INSERT INTO properties VALUES ('c1', 'FirstName', 'Erika'), ('c1', 'LastName', 'Muster'), ('c1', 'PrimaryEmail', 'erika@ixnevio.test');"
                + " INSERT INTO lists VALUES ('l1', 'Team'); INSERT INTO list_cards VALUES ('l1', 'c1');";
            command.ExecuteNonQuery();
        }

        ProfileSession? opened = null;
        await using var session = opened = await ProfileSession.OpenAsync(new MailProfile { Name = "Test", FilePath = ProfileManager.SuggestFilePath("Test") }, new AppSettings());
        var host = new Host(() => opened);
        session.Coordinator.Start(host);
        var importer = new ClientImporter(session, ImportSource.Thunderbird);
        var entries = await importer.ScanAsync(new OutlookImportOptions { Contacts = true, ThunderbirdProfile = profile }, host, CancellationToken.None);
        var result = await importer.ImportAsync(entries, false, host, CancellationToken.None);
        host.Imported.SetResult();
        Assert.Empty(result.Errors);

        var signature = Assert.Single(await session.Items.GetSignaturesAsync(), s => s.Html.Contains("Gruß, Alice"));
        var account = Assert.Single(await session.Accounts.GetAllAsync(), a => a.EmailAddress == "alice@ixnevio.test");
        for (var i = 0; i < 120 && account.ProtectedPassword.Length == 0; i++)
        {
            await Task.Delay(250);
            account = (await session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id))!;
        }
        Assert.NotEmpty(account.ProtectedPassword);
        Assert.Equal((signature.Id, signature.Id), (account.SignatureIdNew, account.SignatureIdReply));

        var contacts = await session.Store.QueryAsync(Collections.Contacts, StoreQuery.All());
        Assert.Contains(contacts, c => c.FileAs == "Muster, Erika" && c.DisplayName == "Erika Muster");
        Assert.Contains(contacts, c => c.IsGroup && c.FileAs == "Team");
    }
}
