using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Core.Tests.Services;

[Collection(nameof(ProfileFolders))]
public sealed class AddressOnlyContactImportTests : ProfileSessionTests
{
    private sealed class Host(ProfileSession session) : PromptHost(session), IProgress<string>
    {
        public override Task<string?> AskPasswordAsync(MailAccount account, string reason) => Task.FromResult<string?>(null);
        public void Report(string value) { }
    }

    /// <summary>A Thunderbird address book card whose vCard holds only an address: it is listed and stored named by that address.</summary>
    [Fact]
    public async Task Import_names_a_contact_with_only_an_address_by_it()
    {
        var profile = Directory.CreateDirectory(Path.Combine(Root, "thunderbird")).FullName;
        File.WriteAllText(Path.Combine(profile, "prefs.js"), string.Empty);
        using (var book = new SqliteConnection("Data Source=" + Path.Combine(profile, "abook.sqlite")))
        {
            book.Open();
            using var command = book.CreateCommand();
            command.CommandText = "CREATE TABLE properties (card TEXT, name TEXT, value TEXT);"
                + " INSERT INTO properties VALUES ('c1', '_vCard', 'BEGIN:VCARD\r\nVERSION:3.0\r\nEMAIL:nur@ixnevio.test\r\nEND:VCARD\r\n');";
            command.ExecuteNonQuery();
        }

        Host host = null!;
        await using var session = await OpenSessionAsync(null, opened => host = new Host(opened));
        var importer = new ClientImporter(session, ImportSource.Thunderbird);
        var entries = await importer.ScanAsync(new OutlookImportOptions { Contacts = true, ThunderbirdProfile = profile }, host, CancellationToken.None);
        Assert.Equal("nur@ixnevio.test", Assert.Single(entries, e => e.Kind == OutlookImportKind.Contact).Name);
        Assert.Empty((await importer.ImportAsync(entries, false, host, CancellationToken.None)).Errors);

        var contact = Assert.Single(await session.Store.QueryAsync(Collections.Contacts, StoreQuery.All()));
        Assert.Equal(("nur@ixnevio.test", "nur@ixnevio.test"), (contact.FileAs, contact.DisplayName));
    }
}
