using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Core.Tests.Services;

[Collection(nameof(ProfileFolders))]
public sealed class ThunderbirdImportTests : ProfileSessionTests
{
    protected override int Tries => 120;

    /// <summary>
    /// The UI side of the imported account's first sync (it has no password): the password prompt goes through the
    /// program's <see cref="LoginFlow"/>, opens while the import still runs and is answered once the import is done.
    /// </summary>
    private sealed class Host(ProfileSession session) : PromptHost(session), IProgress<string>
    {
        public readonly TaskCompletionSource Asked = new(), Imported = new();
        public override async Task<string?> AskPasswordAsync(MailAccount account, string reason)
        {
            Asked.TrySetResult();
            await Imported.Task;
            return "pw1";
        }

        /// <summary>The import's progress: the contacts come after the account, by then the prompt is open.</summary>
        public void Report(string value)
        {
            if (value.StartsWith("Kontakt", StringComparison.Ordinal)) Asked.Task.Wait(TimeSpan.FromSeconds(30));
        }
    }

    /// <summary>
    /// A Thunderbird profile with an IMAP account (Dovecot, 127.0.0.1:22143), its identity's signature and an address
    /// book whose cards have no vCard or one with only an address: the account keeps the signature as default after the
    /// password typed at its first sync is saved, the property contact, the list and the address-only card get names.
    /// </summary>
    [Fact]
    public async Task Import_keeps_the_default_signature_and_names_property_contacts()
    {
        var profile = Directory.CreateDirectory(Path.Combine(Root, "thunderbird")).FullName;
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
                + " INSERT INTO properties VALUES ('c1', 'FirstName', 'Erika'), ('c1', 'LastName', 'Muster'), ('c1', 'PrimaryEmail', 'erika@ixnevio.test'),"
                + " ('c2', '_vCard', 'BEGIN:VCARD\r\nVERSION:3.0\r\nEMAIL:nur@ixnevio.test\r\nEND:VCARD\r\n');"
                + " INSERT INTO lists VALUES ('l1', 'Team'); INSERT INTO list_cards VALUES ('l1', 'c1');";
            command.ExecuteNonQuery();
        }

        Host host = null!;
        await using var session = await OpenSessionAsync(null, opened => host = new Host(opened));
        var importer = new ClientImporter(session, ImportSource.Thunderbird);
        var entries = await importer.ScanAsync(new OutlookImportOptions { Contacts = true, ThunderbirdProfile = profile }, host, CancellationToken.None);
        var result = await importer.ImportAsync(entries, false, host, CancellationToken.None);
        host.Imported.SetResult();
        Assert.Empty(result.Errors);

        var signature = Assert.Single(await session.Items.GetSignaturesAsync(), s => s.Html.Contains("Gruß, Alice"));
        var id = Assert.Single(await session.Accounts.GetAllAsync(), a => a.EmailAddress == "alice@ixnevio.test").Id;
        var account = await UntilAsync(async () => await session.Store.GetAsync<MailAccount>(Collections.Accounts, id) is { ProtectedPassword.Length: > 0 } saved ? saved : null);
        Assert.NotEmpty(account.ProtectedPassword);
        Assert.Equal((signature.Id, signature.Id), (account.SignatureIdNew, account.SignatureIdReply));

        var contacts = await session.Store.QueryAsync(Collections.Contacts, StoreQuery.All());
        Assert.Contains(contacts, c => c.FileAs == "Muster, Erika" && c.DisplayName == "Erika Muster");
        Assert.Contains(contacts, c => c.IsGroup && c.FileAs == "Team");
        Assert.Contains(contacts, c => c.FileAs == "nur@ixnevio.test" && c.DisplayName == "nur@ixnevio.test");
    }
}
