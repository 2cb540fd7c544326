using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;

namespace IxneVio.Linux.Tests;

/// <summary>
/// The program as the contacts, tasks, calendar and booking tests open it: a fresh profile in a temp folder,
/// the main window attached to its session, the given module shown.
/// </summary>
static class PimProgram
{
    public static async Task RunAsync(string module, Func<MainWindow, ProfileSession, Task> test)
    {
        var folder = Path.Combine(Path.GetTempPath(), "ixnevio-test-" + Guid.NewGuid().ToString("N"));
        ProfileManager.Configure(Path.Combine(folder, "config"), Path.Combine(folder, "data"));
        SecretProtector.Provider = new KeyringProtection();
        try
        {
            await TestAppBuilder.Session.Dispatch(async () =>
            {
                var list = ProfileManager.Load();
                var profile = ProfileManager.EnsureDefaultProfile(list);
                ProfileManager.Save(list);
                var window = new MainWindow { Width = 1400, Height = 900 };
                window.Show();
                var session = await LinuxHost.OpenAsync(window, profile);
                try
                {
                    await window.AttachAsync(session, offerAccounts: false);
                    // The local account ("Persönliche Ordner") holds the calendar, contacts and tasks.
                    await session.Accounts.EnsureLocalAccountAsync();
                    window.ShowModule(module);
                    await Pump();
                    await test(window, session);
                }
                finally
                {
                    foreach (var owned in window.OwnedWindows.ToList()) owned.Close();
                    window.Close();
                    await LinuxHost.CloseAsync();
                }
                return true;
            }, CancellationToken.None);
        }
        finally
        {
            try { Directory.Delete(folder, recursive: true); }
            catch (IOException) { }
        }
    }

    public static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Runs the dispatcher until the condition holds; fails after 20 seconds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var end = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < end; await Pump())
            if (condition()) return;
        Assert.Fail("Bedingung nicht erreicht");
    }

    public static async Task Pump()
    {
        for (int i = 0; i < 10; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
    }
}
