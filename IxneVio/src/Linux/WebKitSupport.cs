/*
 * Decides whether the platform web view component can be used, and installs WebKitGTK 4.1 through
 * the distribution's package manager. Availability and distribution family are each worked out
 * once and cached in nullable fields. InstallerFor maps the distribution family to an installer
 * and its arguments. That result feeds both the "sudo …" text shown to the user and the pkexec
 * launch in InstallAsync. A marker file in the app data folder records whether the user dismissed
 * the WebKitGTK hint.
 */
using System.Diagnostics;
using Avalonia.Platform;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Verfügbarkeit der Browser-Komponente (WebKitGTK) und ihre Installation über die
/// Paketverwaltung der Distribution.
/// </summary>
public static class WebKitSupport
{
    /// <summary>
    /// Null means detection has not run yet; after the first read the result holds for the rest of
    /// the process.
    /// </summary>
    private static bool? _available;

    public static bool IsAvailable => _available ??= Detect();

    private static bool Detect()
    {
        // Only the exact value "0" switches the component off; if the variable is unset or has any
        // other value, detection goes ahead.
        if (Environment.GetEnvironmentVariable("IXNEVIO_BROWSER") == "0")
        {
            Log.Info("Browser-Komponente abgeschaltet (IXNEVIO_BROWSER=0)");
            return false;
        }

        // Adapter passend zum Betriebssystem
        var adapter = OperatingSystem.IsLinux() ? WebViewAdapterType.WebKitGtk
                    : OperatingSystem.IsWindows() ? WebViewAdapterType.WebView2
                    : OperatingSystem.IsMacOS() ? WebViewAdapterType.WkWebView
                    : WebViewAdapterType.Unknown;
        // Any exception from the adapter query counts as "not available" instead of being passed
        // on.
        try
        {
            var info = WebViewAdapterInfo.GetAdapterInfo(adapter);
            if (!info.IsSupported || !info.IsInstalled)
                Log.Info($"Browser-Komponente nicht verfügbar ({adapter}): {info.UnavailableReason}");
            else
                Log.Info($"Browser-Komponente: {info.Type} {info.Engine} {info.Version}");
            // Both conditions are required; a supported but missing engine gives false.
            return info.IsSupported && info.IsInstalled;
        }
        catch (Exception e)
        {
            Log.Info($"Browser-Komponente nicht ermittelbar ({adapter}): {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Paketfamilie nach /etc/os-release.
    /// </summary>
    public enum Distro { Unknown, Debian, Fedora, Suse, Arch }

    public static Distro CurrentDistro => _distro ??= DetectDistro();
    private static Distro? _distro;

    private static Distro DetectDistro()
    {
        if (!OperatingSystem.IsLinux())
            return Distro.Unknown;
        // Values of ID and ID_LIKE are appended with quotes removed and in lower case. For
        // example, ID=ubuntu and ID_LIKE=debian give " ubuntu debian", and ID_LIKE="rhel fedora"
        // adds " rhel fedora".
        var ids = string.Empty;
        try
        {
            foreach (var line in File.ReadLines("/etc/os-release"))
                if (line.StartsWith("ID=", StringComparison.Ordinal) || line.StartsWith("ID_LIKE=", StringComparison.Ordinal))
                    ids += " " + line[(line.IndexOf('=') + 1)..].Trim('"').ToLowerInvariant();
        }
        catch (IOException) { return Distro.Unknown; }
        // Matching is by whole space-separated words, so "arch" matches an ID_LIKE of arch but not
        // a longer word that contains it.
        bool Has(params string[] names) => names.Any(n => ids.Split(' ').Contains(n));
        // The first match wins in this order. A system listing both a Debian and a Fedora name is
        // treated as Debian.
        return Has("debian", "ubuntu") ? Distro.Debian
             : Has("fedora", "rhel", "centos") ? Distro.Fedora
             : Has("opensuse", "suse") ? Distro.Suse
             : Has("arch") ? Distro.Arch
             : Distro.Unknown;
    }

    /// <summary>
    /// Paketverwaltung und Argumente, um <paramref name="packages"/> zu installieren.
    /// </summary>
    private static (string Installer, string[] Arguments)? InstallerFor(IReadOnlyCollection<string> packages) => CurrentDistro switch
    {
        Distro.Debian => ("apt-get", ["install", "-y", .. packages]),
        Distro.Fedora => ("dnf", ["install", "-y", .. packages]),
        Distro.Suse   => ("zypper", ["--non-interactive", "install", .. packages]),
        Distro.Arch   => ("pacman", ["-S", "--noconfirm", .. packages]),
        _ => null,
    };

    // Paketname von WebKitGTK 4.1 je Distribution.
    private static string[] WebKitPackages => CurrentDistro switch
    {
        Distro.Debian => ["libwebkit2gtk-4.1-0"],
        Distro.Fedora => ["webkit2gtk4.1"],
        Distro.Suse   => ["libwebkit2gtk-4_1-0"],
        Distro.Arch   => ["webkit2gtk-4.1"],
        _ => [],
    };

    /// <summary>Paketverwaltung und Argumente der Distribution, null wo keine bekannt ist.</summary>
    private static (string Installer, string[] Arguments)? PackageManager()
        => OperatingSystem.IsLinux() ? InstallerFor(WebKitPackages) : null;

    /// <summary>Installationsbefehl für <paramref name="packages"/>, null wenn keine nötig oder die Distribution unbekannt ist.</summary>
    public static string? CommandFor(IReadOnlyCollection<string> packages)
        => packages.Count > 0 && InstallerFor(packages) is { } m
            ? "sudo " + m.Installer + " " + string.Join(' ', m.Arguments)
            : null;

    /// <summary>Ob sich <paramref name="packages"/> hier, auf diesem System, einspielen ließen.</summary>
    public static bool CanInstallPackages(IReadOnlyCollection<string> packages)
        => packages.Count > 0 && InstallerFor(packages) is not null && Exists("pkexec");

    /// <summary>
    /// On Fedora, for example, this gives "sudo dnf install -y webkit2gtk4.1". On an unknown
    /// distribution or outside Linux, a localized instruction text is shown instead of a command.
    /// </summary>
    public static string InstallCommand => PackageManager() is { } m
        ? "sudo " + m.Installer + " " + string.Join(' ', m.Arguments)
        : L.T("WebKitGTK 4.1 (libwebkit2gtk-4.1) mit der Paketverwaltung installieren");

    /// <summary>
    /// Ob die Installation über die grafische Passwortabfrage via <c>pkexec</c> gehen würde
    /// — also: es gibt eine Paketverwaltung, die die Distribution kennt, und pkexec ist da.
    /// </summary>
    public static bool CanInstall => PackageManager() is not null && Exists("pkexec");

    /// <summary>
    /// Checks only that a file with this name exists in some PATH directory; it does not check that
    /// the file can be executed.
    /// </summary>
    private static bool Exists(string program)
        => (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
            .Split(':').Any(dir => File.Exists(Path.Combine(dir, program)));

    /// <summary>
    /// Spielt WebKitGTK 4.1 per pkexec mit der Paketverwaltung ein; true bei Exitcode 0.
    /// </summary>
    public static Task<bool> InstallAsync() => InstallAsync(WebKitPackages);

    public static async Task<bool> InstallAsync(IReadOnlyCollection<string> packages)
    {
        // Nothing is started when the list is empty or the distribution has no known installer.
        if (packages.Count == 0 || InstallerFor(packages) is not { } m)
            return false;

        // pkexec runs the installer as root after a graphical password prompt. The arguments are
        // added one by one through ArgumentList, so no shell quoting is involved.
        var info = new ProcessStartInfo("pkexec") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
        info.ArgumentList.Add(m.Installer);
        foreach (var a in m.Arguments)
            info.ArgumentList.Add(a);
        using var process = Process.Start(info);
        if (process is null)
            return false;

        // Exitcode, Fehlerausgabe und das Ende der Ausgabe kommen ins Log.
        var output = await process.StandardOutput.ReadToEndAsync();
        var error = await process.StandardError.ReadToEndAsync();
        // The wait comes after both streams have been read to the end, so ExitCode is valid when
        // it is read below.
        await process.WaitForExitAsync();
        // Only the last 400 characters of standard output are logged; a 1000-character output logs
        // characters 600 to 999.
        Log.Info($"Pakete installieren ({string.Join(' ', packages)}): " +
                 $"Exitcode {process.ExitCode} {error.Trim()} {(output.Length <= 400 ? output : output[^400..]).Trim()}");
        // Any nonzero exit code makes the result false.
        return process.ExitCode == 0;
    }

    //--------- Schalter: Hinweis auf WebKitGTK nicht mehr zeigen ----------

    private static string HintFile
        => Path.Combine(Profiles.ProfileManager.AppDataFolder, "webkit-hinweis-aus");

    public static bool HintDismissed
    {
        // The hint counts as dismissed exactly when the marker file exists; the file's content is
        // never read.
        get => File.Exists(HintFile);
        set
        {
            try
            {
                if (value)
                {
                    // The folder is created first because WriteAllText does not create missing
                    // directories.
                    Services.FileNames.CreatePrivateFolder(Profiles.ProfileManager.AppDataFolder);
                    File.WriteAllText(HintFile, "Hinweis auf WebKitGTK ausgeblendet");
                }
                else if (File.Exists(HintFile))
                    File.Delete(HintFile);
            }
            catch (IOException e)
            {
                // A failed write or delete is only logged, so the previous dismissed state stays
                // in effect.
                Log.Info("WebKit-Hinweis merken: " + e.Message);
            }
        }
    }
}
