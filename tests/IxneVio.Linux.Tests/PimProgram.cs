using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;

namespace IxneVio.Linux.Tests;

/// <summary>
/// The program as the tests open it: a fresh profile in a temp folder, the main window on its session. <see cref="RunAsync"/>
/// is how the contacts, tasks, calendar and booking tests open it: attached, the local account there, the given module shown.
/// </summary>
static class PimProgram
{
    public static async Task RunAsync(string module, Func<MainWindow, ProfileSession, Task> test)
    {
        var folder = NewFolder();
        UseFolder(folder);
        try
        {
            await TestAppBuilder.Session.Dispatch(() => OpenMainWindowAsync(DefaultProfile(), new MainWindow { Width = 1400, Height = 900 }, async (window, session) =>
            {
                await window.AttachAsync(session, offerAccounts: false);
                // The local account ("Persönliche Ordner") holds the calendar, contacts and tasks.
                await session.Accounts.EnsureLocalAccountAsync();
                window.ShowModule(module);
                await Pump();
                await test(window, session);
                return true;
            }), CancellationToken.None);
        }
        finally
        {
            DeleteFolder(folder);
        }
    }

    /// <summary>A temp folder name of its own for a test's profiles.</summary>
    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "ixnevio-test-" + Guid.NewGuid().ToString("N"));

    public static void DeleteFolder(string folder)
    {
        try { Directory.Delete(folder, recursive: true); }
        catch (IOException) { }
    }

    /// <summary>Profiles keep their config and data in <paramref name="folder"/>, secrets are protected by the keyring.</summary>
    public static void UseFolder(string folder)
    {
        ProfileManager.Configure(Path.Combine(folder, "config"), Path.Combine(folder, "data"));
        SecretProtector.Provider = new KeyringProtection();
    }

    /// <summary>The default profile, created (and set up by <paramref name="setup"/>) and saved if there is none.</summary>
    public static MailProfile DefaultProfile(Action<MailProfile>? setup = null)
    {
        var list = ProfileManager.Load();
        var profile = ProfileManager.EnsureDefaultProfile(list);
        setup?.Invoke(profile);
        ProfileManager.Save(list);
        return profile;
    }

    /// <summary>
    /// On the UI thread: shows the window, opens the profile into it and runs <paramref name="test"/>; then closes the
    /// windows it owns, the window and the session.
    /// </summary>
    public static async Task<T> OpenMainWindowAsync<T>(MailProfile profile, MainWindow window, Func<MainWindow, ProfileSession, Task<T>> test)
    {
        window.Show();
        var session = await LinuxHost.OpenAsync(window, profile);
        try
        {
            return await test(window, session);
        }
        finally
        {
            foreach (var owned in window.OwnedWindows.ToList()) owned.Close();
            window.Close();
            await LinuxHost.CloseAsync();
        }
    }

    public static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Runs the dispatcher until the condition holds; fails after <paramref name="seconds"/> seconds.</summary>
    public static Task Until(Func<bool> condition, int seconds = 20) => Until(() => Task.FromResult(condition()), seconds);

    public static async Task Until(Func<Task<bool>> condition, int seconds = 20)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Pump())
            if (await condition()) return;
        Assert.Fail("Bedingung nicht erreicht");
    }

    /// <summary>Runs the dispatcher's jobs <paramref name="times"/> times, 25 ms apart.</summary>
    public static async Task Pump(int times = 10)
    {
        for (int i = 0; i < times; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
    }
}
