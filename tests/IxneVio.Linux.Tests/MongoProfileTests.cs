/*
 * Runs profiles backed by the MongoDB store against a server on the local machine, each with a
 * database name made unique by a Guid. The first test opens one profile twice through LinuxHost,
 * saving a note in the first pass and finding it in the second. The second test fills a new SQLite
 * profile with one account and one contact. It then drives the profile copy window to transfer
 * them into the MongoDB profile, answering its two questions. Finally it reads both records back
 * from a fresh store on the target.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Storage;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>A MongoDB profile against the MongoDB stand-in (stubs/MongoServer, started by .ci/servers/mongo.sh on 127.0.0.1:27017).</summary>
public sealed class MongoProfileTests : IDisposable
{
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>A MongoDB profile opens through LinuxHost like a file profile and keeps a note across a reopen.</summary>
    [Fact]
    public async Task Mongo_profile_opens_and_keeps_a_note_across_a_reopen()
    {
        UseFolder(_folder);
        var profile = new MailProfile
        {
            Name = "Mongo",
            Storage = StorageKind.MongoDb,
            MongoConnectionString = "mongodb://127.0.0.1:27017",
            MongoDatabase = "ixnevio_" + Guid.NewGuid().ToString("N"),
        };
        var text = "Merkzettel " + Guid.NewGuid().ToString("N");

        // Both passes share one profile object, and the session is closed between them, so the
        // second pass can only find the note through what the first pass stored.
        foreach (var reopen in new[] { false, true })
        {
            await TestAppBuilder.Session.Dispatch(async () =>
            {
                var session = await LinuxHost.OpenAsync(null, profile);
                try
                {
                    Assert.IsType<MongoMailStore>(session.Store);
                    if (!reopen)
                        await session.Items.SaveNoteAsync(new NoteItem { FolderId = "test", Text = text });
                    else
                        Assert.Contains(await session.Items.GetNotesAsync("test"), n => n.Text == text);
                }
                finally
                {
                    await LinuxHost.CloseAsync();
                }
                return true;
            }, CancellationToken.None);
        }
    }

    /// <summary>
    /// "Daten übernehmen…" (the profile copy window) copies a SQLite profile's accounts and contacts into an empty
    /// MongoDB profile.
    /// </summary>
    [Fact]
    public async Task Transfer_copies_a_file_profile_into_a_Mongo_profile()
    {
        UseFolder(_folder);
        var source = new MailProfile { Name = "Datei", FilePath = ProfileManager.SuggestFilePath("Datei") };
        var target = new MailProfile
        {
            Name = "Mongo",
            Storage = StorageKind.MongoDb,
            MongoConnectionString = "mongodb://127.0.0.1:27017",
            MongoDatabase = "ixnevio_" + Guid.NewGuid().ToString("N"),
        };
        // The source store is disposed once its two records are upserted, before any window is
        // shown.
        using (var store = source.CreateStore())
        {
            await store.InitializeAsync();
            await store.UpsertAsync(Collections.Accounts, new MailAccount { Kind = AccountKind.Imap, Name = "Büro", EmailAddress = "alice@ixnevio.test" });
            await store.UpsertAsync(Collections.Contacts, new ContactItem { FolderId = "contacts", FileAs = "Muster, Erika", Emails = ["erika@ixnevio.test"] });
        }
        var list = new ProfileList { Profiles = { source, target } };

        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var window = new ProfileCopyWindow(list, source);
            window.Show();
            window.FindControl<ComboBox>("TargetBox")!.SelectedIndex = 0;
            window.FindControl<Button>("StartButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await AnswerAsync(window, 0); // "Alle Daten … übernehmen?" – Ja
            await AnswerAsync(window, 1); // "… künftig beim Start verwenden?" – Nein
            // The window disappearing marks the end of the copy. Up to 200 pumps are allowed
            // before the assertion below fails.
            for (int i = 0; i < 200 && window.IsVisible; i++) await Pump(1);
            Assert.False(window.IsVisible);
            return true;
        }, CancellationToken.None);

        // A new store on the target profile, set up apart from the window, reads the copied
        // records straight from the database.
        using var copy = target.CreateStore();
        await copy.InitializeAsync();
        Assert.Contains(await copy.QueryAsync(Collections.Accounts, StoreQuery.All()), a => a.EmailAddress == "alice@ixnevio.test");
        Assert.Contains(await copy.QueryAsync(Collections.Contacts, StoreQuery.All()), c => c.FileAs == "Muster, Erika");
    }

    /// <summary>Waits for the window's next message box and presses its button <paramref name="button"/>.</summary>
    static async Task AnswerAsync(Window owner, int button)
    {
        // Up to 400 pumps are tried. The first DialogWindow among the owner's windows has the
        // button at the given index in its ButtonPanel clicked.
        for (int i = 0; i < 400; i++)
        {
            if (owner.OwnedWindows.OfType<DialogWindow>().FirstOrDefault() is { } dialog)
            {
                var panel = dialog.FindControl<StackPanel>("ButtonPanel")!;
                ((Button)panel.Children[button]).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                // One pump after the click gives the UI a turn before the caller goes on to the
                // next question.
                await Pump(1);
                return;
            }
            await Pump(1);
        }
        // If no dialog appears, the failure message carries the copy window's ProgressText, which
        // shows how far the transfer got.
        Assert.Fail("Keine Rückfrage erschienen: " + owner.FindControl<TextBlock>("ProgressText")!.Text);
    }
}
