using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Profiles;
using static IxneVio.Linux.Tests.PimProgram;

// The tests share one headless app and the program's static session (LinuxHost), so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxneVio.Linux.Tests;

/// <summary>Starts the real <see cref="App"/> headless (Skia drawing) for the tests of this assembly.</summary>
public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>The one headless session of this assembly; every test dispatches its UI work into it.</summary>
    public static readonly HeadlessUnitTestSession Session = HeadlessUnitTestSession.StartNew(typeof(TestAppBuilder));
}

public sealed class MainWindowTests : IDisposable
{
    static HeadlessUnitTestSession Session => TestAppBuilder.Session;
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>
    /// First start with an empty data folder creates the default profile and its SQLite file there, the main
    /// window shows each module on its own; a second start with the same folder opens that profile again.
    /// </summary>
    [Fact]
    public async Task Start_creates_profile_shows_modules_and_reopens_it()
    {
        UseFolder(_folder);

        var first = await Session.Dispatch(() =>
        {
            var profile = DefaultProfile();
            return OpenMainWindowAsync(profile, new MainWindow(), async (window, session) =>
            {
                await window.AttachAsync(session, offerAccounts: false);
                string[] modules = ["CalendarModule", "ContactsModule", "TasksModule", "NotesModule"];
                foreach (var (name, module) in new[] { ("Calendar", 0), ("Contacts", 1), ("Tasks", 2), ("Notes", 3) })
                {
                    window.ShowModule(name);
                    await Pump(20); // the module attaches asynchronously on its first show
                    for (int i = 0; i < modules.Length; i++)
                        Assert.Equal(i == module, window.FindControl<Control>(modules[i])!.IsVisible);
                    Assert.False(window.FindControl<Control>("MailModule")!.IsVisible);
                    Assert.True(window.FindControl<NavButton>("Nav" + name)!.IsChecked);
                }
                window.ShowModule("Mail");
                await Pump(20);
                Assert.True(window.FindControl<Control>("MailModule")!.IsVisible);
                Assert.All(modules, m => Assert.False(window.FindControl<Control>(m)!.IsVisible));
                await session.Items.SaveNoteAsync(new WelnoTix.MailClient.IxneVio.Model.NoteItem { FolderId = "test", Text = "Merkzettel" });
                return profile;
            });
        }, CancellationToken.None);

        Assert.StartsWith(Path.Combine(_folder, "data"), first.FilePath);
        Assert.True(File.Exists(first.FilePath));

        var again = ProfileManager.Load();
        var reopened = ProfileManager.EnsureDefaultProfile(again);
        Assert.Equal(first.Id, reopened.Id);
        await Session.Dispatch(async () =>
        {
            var session = await LinuxHost.OpenAsync(null, reopened);
            try
            {
                Assert.Equal(first.Id, session.Profile.Id);
                Assert.Contains(await session.Items.GetNotesAsync("test"), n => n.Text == "Merkzettel");
            }
            finally
            {
                await LinuxHost.CloseAsync();
            }
            return true;
        }, CancellationToken.None);
    }
}
