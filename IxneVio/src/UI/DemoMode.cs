/*
 * Runs a self-contained demo. LaunchNewInstance starts the same executable with "--demo" in a
 * separate process. Run creates a fresh temp folder, opens a file-backed profile in it and seeds
 * demo data behind a splash screen. It then makes sure a Windows Forms synchronization context
 * exists, rebinds the session's change notifications to it and runs the application loop.
 * Afterwards it disposes the session and deletes all demo run folders.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Startet DcMail als Vorführung. Die Datenbasis liegt in einem eigenen Temp-Ordner.</summary>
internal static class DemoMode
{
    /// <summary>Startet die Vorführung in einem eigenen Prozess, damit eine normale Sitzung unberührt bleibt.</summary>
    public static void LaunchNewInstance()
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath ?? Application.ExecutablePath, "--demo") { UseShellExecute = false });
        }
        catch (Exception exception)
        {
            Program.ShowError(L.T("Demo starten"), exception);
        }
    }

    /// <summary>Eigener Lauf im Prozess: Datenablage in einem Temp-Ordner, Profil nur im
    /// Speicher, beim Ende alles wieder weg.</summary>
    public static int Run(AppSettings settings, StartOptions options)
    {
        // Each run gets its own GUID subfolder under the shared IxneVio-Demo temp folder, and the
        // finally block clears that shared folder later.
        string folder = Path.Combine(Path.GetTempPath(), "IxneVio-Demo", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var profile = new MailProfile
        {
            Name = L.T("Demo"), Storage = StorageKind.File, FilePath = Path.Combine(folder, "Demo.dcmd"),
            TemplateStorage = TemplateStorageKind.File, TemplateFilePath = Path.Combine(folder, L.T("Demo") + ".dctemplates.json"),
        };
        ProfileSession? session = null;
        try
        {
            using (SplashForm.ShowFor(profile))
            {
                // Opening and seeding run on the thread pool while this thread pumps messages
                // every 15 ms, which keeps the splash screen painting. GetResult then rethrows any
                // failure without wrapping it, into the catch below.
                Task<ProfileSession> opening = Task.Run(async () =>
                {
                    ProfileSession opened = await ProfileSession.OpenAsync(profile, settings).ConfigureAwait(false);
                    await DemoData.SeedAsync(opened, profile.TemplateFilePath).ConfigureAwait(false);
                    return opened;
                });
                while (!opening.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(15);
                }

                session = opening.GetAwaiter().GetResult();
            }

            // Im Konsolenhost (dotnet run) gibt es keinen passenden Synchronisationskontext.
            if (SynchronizationContext.Current is not WindowsFormsSynchronizationContext)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            session.Changes.Rebind(SynchronizationContext.Current);
            Log.Info($"Demo gestartet ({folder})");
            using (IxneVioAppContext app = new IxneVioAppContext(session, settings, options))
            {
                Application.Run(app);
            }
        }
        catch (Exception exception)
        {
            Program.ShowError(L.T("Demo starten"), exception);
        }
        finally
        {
            if (session != null)
            {
                // Disposal runs on the thread pool and this thread waits at most 15 seconds for
                // it. The folders are deleted afterwards either way.
                Task.Run(async () => await session.DisposeAsync()).Wait(TimeSpan.FromSeconds(15));
            }

            // Alte Läufe unter …\Temp\IxneVio-Demo\ hier mitentsorgen, damit nichts übrig bleibt.
            DeleteFolder(Path.GetDirectoryName(folder));
        }

        // Returns 0 whether or not the demo started; a failure is reported only through
        // Program.ShowError.
        return 0;
    }

    private static void DeleteFolder(string? root)
    {
        // Directory.Exists also returns false for a null path, which covers a missing parent name.
        // Only subdirectories are removed, and folders that raise IO or access errors are skipped
        // silently and stay behind.
        if (!Directory.Exists(root))
        {
            return;
        }

        foreach (string sub in Directory.GetDirectories(root))
        {
            try
            {
                Directory.Delete(sub, true);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
