using System.Diagnostics;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.UI;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.Windows.Forms.Extensions;
using Microsoft.Win32;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient.IxneVio;

/// <summary>
/// Startup entry point. The three static properties carry state between the main window and the
/// restart decision at the end of Main.
/// </summary>
internal static class Program
{
    /// <summary>Beim Start ermittelt: ein Lizenzhinweis ist fällig.</summary>
    public static bool LicenseReminderDue { get; set; }

    /// <summary>Eine Einstellung erfordert einen Neustart (Sprache, Design…).</summary>
    public static bool RestartRequested { get; set; }

    /// <summary>Profil des neuen Prozesses; null fragt erneut.</summary>
    public static MailProfile? RestartProfile { get; set; }

    [STAThread]
    private static int Main(string[] args)
    {
        // Einige Altdaten sind mit einzelbytigen Codepages kodiert. Das .NET-
        // Encoding-Angebot muss daher vor allen MIME-Dekodierungen
        // registriert werden.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        ApplicationConfiguration.Initialize();

        // Jede unerwartete Ausnahme soll als klare Meldung erscheinen statt als
        // stiller Absturz des gesamten Prozesses.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += (_, e) => ShowError(L.T("Unerwarteter Fehler"), e.Exception);
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Log.Error("Unbehandelter Fehler", e.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Log.Error("Unbeobachteter Fehler", e.Exception);
            // Marking the exception as observed keeps a faulted, unawaited task from escalating
            // once it is collected.
            e.SetObserved();
        };

        // Installed before the first form exists, so code that captures the current context here
        // already gets the UI context.
        System.Threading.SynchronizationContext.SetSynchronizationContext(
            new WindowsFormsSynchronizationContext());

        Log.Cleanup();
        MapiRequest.CleanupStale();
        Theme.ApplyToComposeWindow();
        DbPhoneSourceReader.Register();
        WinFormExtender.EnableContextHelp();
        MainForm.RegisterHelpTopics();

        var settings = AppSettings.Load();

        // Die Sprache wird vor dem ersten Fenster gesetzt, vor Splash und
        // Hauptfenster. Vorrang hat die eigene Sprache des Profils, danach die
        // Wahl in den Einstellungen und zuletzt die im Setup gewählte Sprache.
        var first = ProfileManager.Load();
        // The first candidate that L.Find recognises wins. An empty or unknown value is skipped,
        // so a missing registry entry falls through harmlessly.
        L.SetLanguage(new[] { first.Language, settings.Language, MachineLanguage() }
            .FirstOrDefault(l => L.Find(l) != null));

        var options = StartOptions.Parse(args);
        DcServices.Configure(settings);

        if (options.Demo)
        {
            // Demo mode returns before the licence check and before any handover to a running
            // instance. When demo is not allowed, the process exits with 0.
            return settings.AllowDemo ? DemoMode.Run(settings, options) : 0;
        }

        LicenseReminderDue = DcServices.Current.Start();

        // Zweitstart mit Anforderung: an die laufende Instanz übergeben. Ohne
        // laufende Instanz geht es in diesem Prozess weiter.
        if (options.HasOpenRequest && options.Profile == null && !options.ChooseProfile
            && options.DataFile == null)
        {
            var request = new List<string>(options.Files);
            if (options.Mailto != null)
            {
                request.Add(options.Mailto);
            }

            if (options.MapiRequest != null)
            {
                // The MAPI request travels as the pair "--mapi" and its value.
                request.AddRange(["--mapi", options.MapiRequest]);
            }

            // If no instance accepts the request, start-up continues here and this process handles
            // the request.
            if (OpenRequestChannel.TrySend(request.ToArray()))
            {
                return 0;
            }
        }

        // The list is loaded again here rather than reusing the earlier copy.
        var list = ProfileManager.Load();
        ExternalLinks.StorePath = Path.Combine(ProfileManager.AppDataFolder, "link-protocols.json");

        HtmlBodyEditor.EnvironmentProvider = ReadingPane.Environment;
        HtmlBodyEditor.StartFailed = (message, ex) => Log.Error(message, ex);
        CursorVisibilityGuard.Install();

        var profile = SelectProfile(list, options);
        while (profile != null)
        {
            ProfileSession session;
            try
            {
                using (var splash = SplashForm.ShowFor(profile))
                {
                    // Opening runs on the thread pool so the UI thread stays free. The loop below
                    // pumps messages every 15 ms so the splash keeps painting.
                    var open = Task.Run(() => ProfileSession.OpenAsync(profile, settings));

                    while (!open.IsCompleted)
                    {
                        Application.DoEvents();
                        Thread.Sleep(15);
                    }

                    // GetResult rethrows the original exception rather than an AggregateException,
                    // so the catch shows its own message.
                    session = open.GetAwaiter().GetResult();
                }

                // The message pumping above can leave a different context current. The WinForms
                // context must be in place before Rebind so change notifications reach the UI
                // thread.
                if (System.Threading.SynchronizationContext.Current is not
                    WindowsFormsSynchronizationContext)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                        new WindowsFormsSynchronizationContext());
                }

                session.Changes.Rebind(System.Threading.SynchronizationContext.Current!);
            }
            catch (Exception ex)
            {
                Log.Error($"Profil {profile.Name} öffnen", ex);
                MessageBox.Show(
                    L.T("Das Profil \"{0}\" konnte nicht geöffnet werden:{1}{2}{3}",
                        profile.Name, Environment.NewLine, Environment.NewLine, ex.Message),
                    "IxneVio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Es kann ein anderes Profil gewählt werden.
                profile = ProfileSelectDialog.Choose(ProfileManager.Load());
                // If the dialog returns null, the loop condition ends the program.
                continue;
            }

            Log.Info($"Profil {profile.Name} geöffnet ({session.Store.Description}), Instanz {session.InstanceId}");

            using (var context = new IxneVioAppContext(session, settings, options))
            {
                Application.Run(context);
            }

            // Das Freigeben der Sitzung darf das Beenden nicht beliebig verzögern.
            var dispose = Task.Run(() => session.DisposeAsync().AsTask());
            // After 15 seconds the process goes on and exits even if releasing the session has not
            // finished.
            dispose.Wait(TimeSpan.FromSeconds(15));

            if (!RestartRequested)
            {
                break;
            }

            // The new process is started first. This one then leaves the loop and returns 0.
            Restart(RestartProfile);
            break;
        }

        return 0;
    }

    private static void Restart(MailProfile? profile)
    {
        try
        {
            var start = new ProcessStartInfo(
                Environment.ProcessPath ?? Application.ExecutablePath)
            {
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory
            };
            if (profile != null)
            {
                // SelectProfile in the new process matches this value against both Id and Name.
                start.ArgumentList.Add("--profile");
                start.ArgumentList.Add(profile.Id);
            }
            else
            {
                // Without a profile, the new process asks for a choice.
                start.ArgumentList.Add("--profiles");
            }

            Process.Start(start);
        }
        catch (Exception ex)
        {
            ShowError(L.T("Neu starten"), ex);
        }
    }

    /// <summary>
    /// Sprache aus dem Setup, in der Registrierung des Rechners hinterlegt.
    /// </summary>
    private static string MachineLanguage()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey("Software\\WelnoTix\\IxneVio");
            // A missing key or a value that is not a string gives an empty string, which the
            // language lookup skips.
            return key?.GetValue("Language") as string ?? string.Empty;
        }
        catch (Exception ex)
        {
            Log.Error("Sprache aus dem Setup lesen", ex);
            return string.Empty;
        }
    }

    /// <summary>
    /// Welches Profil der Start nimmt: eine angegebene Datendatei, ein benanntes
    /// Profil, ohne Profile ein Standardprofil; bei Auswahlanforderung oder
    /// fehlendem Standard bei mehreren Profilen die Auswahl, sonst das
    /// Standardprofil.
    /// </summary>
    private static MailProfile? SelectProfile(ProfileList list, StartOptions options)
    {
        if (options.DataFile != null)
        {
            // The stored path is normalised with GetFullPath and compared case-insensitively
            // against the data file as given.
            var known = list.Profiles.FirstOrDefault(p =>
                p.Storage == StorageKind.File
                && string.Equals(Path.GetFullPath(p.FilePath), options.DataFile,
                    StringComparison.OrdinalIgnoreCase));
            if (known != null)
            {
                return known;
            }

            // Ein unbekannter Datenspeicher wird als neues Profil gespeichert.
            var profile = new MailProfile
            {
                Name = Path.GetFileNameWithoutExtension(options.DataFile),
                Storage = StorageKind.File,
                FilePath = options.DataFile
            };
            list.Profiles.Add(profile);
            ProfileManager.Save(list);
            return profile;
        }

        // A name or Id that matches nothing falls through to the normal selection.
        if (!string.IsNullOrWhiteSpace(options.Profile))
        {
            var named = list.Profiles.FirstOrDefault(p =>
                string.Equals(p.Name, options.Profile, StringComparison.OrdinalIgnoreCase)
                || p.Id == options.Profile);
            if (named != null)
            {
                return named;
            }
        }

        if (list.Profiles.Count == 0)
        {
            return ProfileManager.EnsureDefaultProfile(list);
        }

        // Ask when the choice is requested, when the list says always ask, or when there are
        // several profiles and none carries the default Id.
        if (options.ChooseProfile || list.AlwaysAsk
            || (list.Profiles.Count > 1
                && list.Profiles.All(p => p.Id != list.DefaultProfileId)))
        {
            return ProfileSelectDialog.Choose(list);
        }

        // The first profile is the fallback when the default Id matches nothing, which this point
        // only reaches with a single profile.
        return list.Profiles.FirstOrDefault(p => p.Id == list.DefaultProfileId)
            ?? list.Profiles[0];
    }

    /// <summary>
    /// Zeigt eine Fehlermeldung. Der Fehler wird zusätzlich in die
    /// Protokolldatei geschrieben.
    /// </summary>
    public static void ShowError(string title, Exception ex)
    {
        Log.Error(title, ex);
        MessageBox.Show(
            ex.Message,
            L.T("IxneVio – ") + title,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
    }
}
