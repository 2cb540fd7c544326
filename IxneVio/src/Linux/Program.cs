using Avalonia;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Einstiegspunkt unter Linux und macOS.
/// </summary>
internal static class Program
{
    /// <summary>Der mit <c>--data</c> gewählte Datenordner, sonst <c>null</c>.</summary>
    public static string? DataFolder { get; private set; }

    /// <summary>Beendet die Anwendung und startet sie danach neu, auf Wunsch mit einem anderen Profil.</summary>
    public static async Task RestartAsync(string? profileId = null)
    {
        // Main reads this flag after the UI lifetime has ended and starts the new process only
        // then.
        _restart = true;
        // This replaces the arguments: only --data and --profile remain, and files and other
        // switches from the first start are dropped.
        if (profileId != null) _args = WithProfile(_args, profileId, keepData: true);
        // The profile is closed before shutdown so the session is disposed while the app is still
        // running.
        await LinuxHost.CloseAsync();
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime) lifetime.Shutdown(0);
    }

    /// <summary>Startet die eigene Datei als neue, getrennte Ausführung.</summary>
    private static void StartAgain()
    {
        try { System.Diagnostics.Process.Start(StartInfo(_args))?.Dispose(); }
        catch (Exception ex) { Log.Error("Neustart", ex); }
    }

    /// <summary>Argumente, die das angegebene Profil öffnen, auf Wunsch mit dem bisherigen Datenordner.</summary>
    public static string[] WithProfile(System.Collections.Generic.IReadOnlyList<string> args, string profileId, bool keepData)
    {
        var list = new System.Collections.Generic.List<string>();
        // For example, ["--data", "/x", "a.eml"] with profile "p1" and keepData gives ["--data",
        // "/x", "--profile", "p1"].
        string[] all = args.ToArray();
        string? data = ArgumentAfter(all, "--data");
        if (keepData && data != null) list.AddRange(["--data", data]);
        list.AddRange(["--profile", profileId]);
        return list.ToArray();
    }

    /// <summary>Öffnet ein Profil in einer neuen Ausführung.</summary>
    public static void StartWithProfile(string profileId)
    {
        try { System.Diagnostics.Process.Start(StartInfo(WithProfile(_args, profileId, keepData: true)))?.Dispose(); }
        catch (Exception ex) { Log.Error("Profil öffnen", ex); }
    }

    /// <summary>Startinformationen für eine neue Ausführung, unter Linux mit <c>setsid</c> vom eigenen Prozess gelöst.</summary>
    private static System.Diagnostics.ProcessStartInfo StartInfo(System.Collections.Generic.IEnumerable<string> args)
    {
        string self = Environment.ProcessPath ?? "ixnevio";
        // setsid is used only on Linux and only at this path; otherwise the program itself is
        // started directly.
        bool detach = OperatingSystem.IsLinux() && System.IO.File.Exists("/usr/bin/setsid");
        var start = new System.Diagnostics.ProcessStartInfo(detach ? "/usr/bin/setsid" : self) { UseShellExecute = false };
        if (detach) start.ArgumentList.Add(self);
        // When the app runs under the dotnet host, the assembly path must come before the app's
        // own arguments.
        if (System.IO.Path.GetFileNameWithoutExtension(self).Equals("dotnet", StringComparison.OrdinalIgnoreCase))
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
        foreach (string arg in args) start.ArgumentList.Add(arg);
        return start;
    }

    /// <summary>Der Wert hinter einem Schalter oder <c>null</c>.</summary>
    private static string? ArgumentAfter(string[] args, string name)
    {
        // Matches case-insensitively and uses the first occurrence. A switch given as the last
        // argument yields null.
        int index = Array.FindIndex(args, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
    }

    [STAThread]
    public static int Main(string[] args)
    {
        // Registered before anything decodes mail.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);   // Codeseiten wie 1252 für ältere Nachrichten
        _args = args;
        // Eigener Datenordner: so laufen mehrere Instanzen nebeneinander.
        string? folder = ArgumentAfter(args, "--data");
        if (folder != null)
        {
            string data = Path.GetFullPath(folder);
            DataFolder = data;
            // Configured before the settings and profiles below are loaded, so they come from the
            // chosen folder.
            ProfileManager.Configure(Path.Combine(data, "config"), Path.Combine(data, "data"));
        }

        // Passwords and tokens are protected with a key from the platform keyring (Secret Service);
        // without a keyring the key lies in a file that only this user can read.
        SecretProtector.Provider = new KeyringProtection();
        Settings = AppSettings.Load();
        // Order of preference: profile language, app setting, system UI culture. The first one
        // L.Find knows is used; if none is known, null is passed.
        string[] defaults = [ProfileManager.Load().Language, Settings.Language, CultureInfo.CurrentUICulture.Name];
        L.SetLanguage(defaults.FirstOrDefault(l => L.Find(l) != null));
        // Eine leere Kultur heißt invariant, unter Unix oft statt »en-US«.
        // Dann gilt die Kultur der gewählten Sprache.
        if (string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name))
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(L.Current.Culture);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.CurrentCulture = culture;
        }
        DbPhoneSourceReader.Register();
        Options = StartOptions.Parse(args);

        // Hand-off happens only for plain open requests. A start that names a profile or asks for
        // the chooser always runs its own instance.
        if (Options.HasOpenRequest && Options.Profile == null && !Options.ChooseProfile)
        {
            var files = new System.Collections.Generic.List<string>(Options.Files);
            if (Options.Mailto != null) files.Add(Options.Mailto);
            // If nobody accepts the request, this process starts normally and keeps the request in
            // Options.
            if (OpenRequestChannel.TrySend(files)) return 0;   // Eine laufende Instanz übernimmt den Aufruf.
        }

        // Log cleanup and the handlers below run only for real starts, not for launches that just
        // handed off.
        Log.Cleanup();
        Log.Info("IxneVio für " + System.Runtime.InteropServices.RuntimeInformation.OSDescription + " gestartet");
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Log.Error(e.IsTerminating ? "Absturz (unbehandelter Fehler)" : "Unbehandelter Fehler",
                e.ExceptionObject as Exception ?? new InvalidOperationException(e.ExceptionObject?.ToString() ?? "?"));
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Log.Error("Unbeobachteter Task-Fehler", e.Exception);
            // Marking the exception as observed keeps the runtime from escalating it.
            e.SetObserved();
        };

        int exit = BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        // Runs after the Avalonia lifetime has returned, so the old UI is gone before the new
        // process starts.
        if (_restart) StartAgain();
        return exit;
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();

    /// <summary>Die Einstellungen der Anwendung.</summary>
    public static AppSettings Settings { get; private set; } = new();
    public static StartOptions Options { get; private set; } = new();

    private static string[] _args = [];
    /// <summary>Wird von <see cref="RestartAsync"/> gesetzt; nach dem Ende startet <see cref="Main"/> die Anwendung neu.</summary>
    private static bool _restart;
}
