using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Die Update-Prüfung unter Windows: <see cref="UpdateService"/> mit dem Windows-Setup, der Vorgabe des Rechners
/// (Registrierung, vom Setup oder der IT gesetzt) und dem Signal, mit dem das Setup die übrigen Instanzen beendet.
/// </summary>
public static class UpdateCheck
{
    /// <summary>Die Plattform, für die der Lizenzserver das Setup anbietet.</summary>
    private const string Platform = "win-x64";

    /// <summary>Das Ereignis, auf das alle Instanzen dieses Benutzers warten; gesetzt, wenn eine das Setup startet.</summary>
    private const string ExitEventName = @"Local\IxneVio.Update.Exit";

    /// <summary>Setzt diese Instanz das Ereignis selbst, schließt sie ihre Fenster ohnehin.</summary>
    private static bool _signalling;

    public static TimeSpan Interval => UpdateService.Interval;

    public static Version CurrentVersion => UpdateService.CurrentVersion;

    public static bool AutoCheckEnabled
    {
        get => UpdateService.AutoCheckEnabled;
        set => UpdateService.AutoCheckEnabled = value;
    }

    /// <summary>Die Update-Politik: Vorgabe des Rechners vor Umgebungsvariable vor Einstellung.</summary>
    public static UpdatePolicy Policy(AppSettings settings) => UpdateService.Policy(settings, MachinePolicy());

    public static bool AutoCheckActive(AppSettings settings) => UpdateService.AutoCheckActive(settings, MachinePolicy());

    public static bool IsNewer(ReleaseInfo release) => UpdateService.IsNewer(release);

    public static bool IsSkipped(ReleaseInfo release) => UpdateService.IsSkipped(release);

    public static void Skip(ReleaseInfo release) => UpdateService.Skip(release);

    /// <summary>Das aktuelle Windows-Setup vom Lizenzserver; <c>null</c>, wenn keines hinterlegt ist.</summary>
    public static Task<ReleaseInfo?> GetReleaseAsync(string serverUrl) => UpdateService.GetReleaseAsync(serverUrl, Platform);

    /// <summary>Prüft die Signatur und lädt das Setup herunter; liefert den Pfad der geprüften Datei.</summary>
    public static async Task<string> DownloadAsync(ReleaseInfo release, IProgress<long> progress, CancellationToken ct)
    {
        await UpdateService.VerifySignatureAsync(release, Platform, ct);
        return await UpdateService.DownloadAsync(release, progress, ct, "IxneVio-Setup.exe", [".exe", ".msi"]);
    }

    /// <summary>
    /// Startet das Setup und bittet die übrigen Instanzen, sich zu beenden. <c>false</c>, wenn der Start abgelehnt
    /// wurde (Rückfrage der Benutzerkontensteuerung verneint); andere Fehler meldet der Aufrufer.
    /// </summary>
    public static async Task<bool> StartSetupAsync(IWin32Window owner, string setupPath)
    {
        try
        {
            Process.Start(new ProcessStartInfo(setupPath) { UseShellExecute = true });
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            // ERROR_CANCELLED: die Benutzerkontensteuerung wurde abgelehnt.
            return false;
        }

        Log.Info("Update: Setup gestartet – " + setupPath);
        _signalling = true;
        using var exit = new EventWaitHandle(false, EventResetMode.ManualReset, ExitEventName);
        exit.Set();
        // Lange genug gesetzt, dass jede wartende Instanz es sieht; danach wieder frei für spätere Starts.
        await Task.Delay(1000);
        exit.Reset();
        return true;
    }

    /// <summary>Ruft <paramref name="onExit"/> auf, sobald eine andere Instanz das Setup startet.</summary>
    public static IDisposable ListenForExit(Action onExit)
    {
        var exit = new EventWaitHandle(false, EventResetMode.ManualReset, ExitEventName);
        var registration = ThreadPool.RegisterWaitForSingleObject(exit, (_, _) =>
        {
            if (!_signalling) onExit();
        }, null, Timeout.Infinite, executeOnlyOnce: true);
        return new Listener(exit, registration);
    }

    /// <summary>Die Vorgabe des Rechners (Wert „Updates“ unter HKLM\Software\WelnoTix\IxneVio), sonst leer.</summary>
    private static string? MachinePolicy()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey("Software\\WelnoTix\\IxneVio");
            return key?.GetValue("Updates") as string;
        }
        catch (Exception ex)
        {
            Log.Error("Update-Vorgabe des Rechners lesen", ex);
            return null;
        }
    }

    private sealed class Listener(EventWaitHandle exit, RegisteredWaitHandle registration) : IDisposable
    {
        public void Dispose()
        {
            registration.Unregister(null);
            exit.Dispose();
        }
    }
}
