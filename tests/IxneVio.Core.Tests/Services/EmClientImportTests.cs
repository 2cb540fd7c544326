/*
 * Builds a minimal EmClient source as SQLite files under the test root, runs the client importer's
 * scan and then its import, and checks how a contact with first and last name and one with only an
 * organization are named in the store. XDG_CONFIG_HOME is pointed at the test root for the whole
 * test and restored in finally, so the process environment seen by other tests is unchanged
 * afterwards. Execute creates each database file and fills it before the scan runs.
 */
using Microsoft.Data.Sqlite;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace IxneVio.Core.Tests.Services;

[Collection(nameof(ProfileFolders))]
public sealed class EmClientImportTests : ProfileSessionTests
{
    /// <summary>
    /// Acts both as the prompt host and as the progress sink handed to ScanAsync and ImportAsync;
    /// it answers nothing and records nothing.
    /// </summary>
    private sealed class Host(ProfileSession session) : PromptHost(session), IProgress<string>
    {
        /// <summary>
        /// Every password request gets null at once, so nothing in the import waits on input.
        /// </summary>
        public override Task<string?> AskPasswordAsync(MailAccount account, string reason) => Task.FromResult<string?>(null);
        public void Report(string value) { }
    }

    /// <summary>
    /// An eM Client folder (found under the config folder, as on Linux) with a contact with first and last name and one with
    /// a company only: the scan lists them named and they are stored with FileAs and DisplayName as Thunderbird contacts.
    /// </summary>
    [Fact]
    public async Task Import_names_contacts_like_thunderbird()
    {
        // The previous value may be null; passing null back in finally removes the variable again.
        var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        try
        {
            var local = Directory.CreateDirectory(Path.Combine(Root, "config", "eM Client", "Local Folders")).FullName;
            // Created empty, so the file exists but holds no account data.
            File.WriteAllText(Path.Combine(Root, "config", "eM Client", "accounts.dat"), string.Empty);
            // One folder with id 1 plus its type attribute; both contact rows below refer to
            // folder 1.
            Execute(Path.Combine(local, "folders.dat"), "CREATE TABLE Folders (id INTEGER, name TEXT, displayName TEXT, folderFlags INTEGER);"
                + " CREATE TABLE FolderAttributes (parentId INTEGER, name TEXT, value TEXT);"
                + " INSERT INTO Folders VALUES (1, 'Contacts', NULL, 0); INSERT INTO FolderAttributes VALUES (1, 'type', '4');");
            // Contact 1 sets first and last name only, contact 2 only the organization; every
            // column left out of an insert stays NULL.
            Execute(Path.Combine(local, "contact_index.dat"), "CREATE TABLE ContactItems (id INTEGER, folder INTEGER, type INTEGER, firstName TEXT,"
                + " middleName TEXT, lastName TEXT, suffix TEXT, displayName TEXT, nickName TEXT, prefix TEXT, organization TEXT, department TEXT,"
                + " title TEXT, comment TEXT, birthday INTEGER);"
                + " INSERT INTO ContactItems (id, folder, type, firstName, lastName) VALUES (1, 1, 0, 'Erika', 'Muster');"
                + " INSERT INTO ContactItems (id, folder, type, organization) VALUES (2, 1, 0, 'Muster GmbH');");

            // Assigned inside the factory callback once OpenSessionAsync has the session, so the
            // null! value is never used.
            Host host = null!;
            await using var session = await OpenSessionAsync(null, opened => host = new Host(opened));
            var importer = new ClientImporter(session, ImportSource.EmClient);
            var entries = await importer.ScanAsync(new OutlookImportOptions { Contacts = true }, host, CancellationToken.None);
            // The named contact is listed as "last, first", and the organization-only contact
            // takes the organization as its name.
            Assert.Equal(["Muster, Erika", "Muster GmbH"], entries.Select(e => e.Name));
            Assert.Empty((await importer.ImportAsync(entries, false, host, CancellationToken.None)).Errors);

            var contacts = await session.Store.QueryAsync(Collections.Contacts, StoreQuery.All());
            // FileAs keeps the "last, first" form while DisplayName puts the first name first.
            Assert.Contains(contacts, c => c.FileAs == "Muster, Erika" && c.DisplayName == "Erika Muster");
            Assert.Contains(contacts, c => c.FileAs == "Muster GmbH" && c.DisplayName == "Muster GmbH");
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }
    }

    /// <summary>
    /// Opening the connection creates the file if it is missing; the whole multi-statement script
    /// runs in one ExecuteNonQuery, and the connection is disposed before the importer reads the
    /// file.
    /// </summary>
    private static void Execute(string file, string sql)
    {
        using var connection = new SqliteConnection("Data Source=" + file);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
