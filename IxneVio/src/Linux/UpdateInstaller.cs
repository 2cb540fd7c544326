using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Installs a downloaded update on the machine.</summary>
public static class UpdateInstaller
{
    static string? _key;
    static bool _detected;

    /// <summary>The key in the platform-packages folder, or null where we don't
    /// update. Valid until the application ends, since the process path won't
    /// change underneath it.</summary>
    public static string? PlatformKey
    {
        get
        {
            // The flag, not a null check, marks detection as done, because null is a valid cached
            // answer (no updates here).
            if (!_detected)
            {
                _key = Detect();
                _detected = true;
            }
            return _key;
        }
    }

    static string? Detect()
    {
        if (OperatingSystem.IsMacOS())
            return UpdateService.MacPlatform;

        // Only x64 Linux has a build, so updating is offered only there.
        if (!OperatingSystem.IsLinux()
            || RuntimeInformation.OSArchitecture != Architecture.X64)
        {
            return null;
        }

        // An unknown process path becomes empty, which matches neither install prefix below, so
        // Linux then gets null.
        var path = Environment.ProcessPath ?? string.Empty;
        // Package installs live under /opt; whether dpkg is present decides between the deb and
        // the rpm package.
        if (path.StartsWith("/opt/ixnevio/", StringComparison.Ordinal))
            return File.Exists("/usr/bin/dpkg") ? "linux-x64-deb" : "linux-x64-rpm";

        // The user install lives under the XDG data folder.
        var share = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        if (string.IsNullOrEmpty(share))
            share = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".local", "share");

        // The trailing separator keeps a sibling folder whose name only starts with
        // "ixnevio" from matching. With XDG_DATA_HOME unset and home "/home/u", the prefix
        // is "/home/u/.local/share/ixnevio/".
        return path.StartsWith(Path.Combine(share, "ixnevio") + Path.DirectorySeparatorChar,
            StringComparison.Ordinal)
            ? "linux-x64-tar"
            : null;
    }

    /// <summary>
    /// Every other key, including the macOS one and null, falls through to ".dmg".
    /// </summary>
    static string Extension => PlatformKey switch
    {
        { } key when key.EndsWith("-deb") => ".deb",
        { } key when key.EndsWith("-rpm") => ".rpm",
        { } key when key.EndsWith("-tar") => ".tar.gz",
        _ => ".dmg",
    };

    /// <summary>Asks the server for this machine's package. Null means the
    /// server hasn't published one for it.</summary>
    public static Task<ReleaseInfo?> GetReleaseAsync(string serverUrl, CancellationToken ct = default)
        => PlatformKey is { } key
            ? UpdateService.GetReleaseAsync(serverUrl, key, ct)
            : Task.FromResult<ReleaseInfo?>(null);

    /// <summary>Downloads the package. Outside macOS its signature is verified
    /// first; on macOS the downloaded image's publisher is checked.</summary>
    public static async Task<string> DownloadAsync(
        ReleaseInfo release, IProgress<long>? progress, CancellationToken ct)
    {
        // The signature check is awaited before the download starts.
        if (!OperatingSystem.IsMacOS())
            await UpdateService.VerifySignatureAsync(release, PlatformKey ?? string.Empty, ct);

        return await UpdateService.DownloadAsync(release, progress, ct,
            "IxneVio-Update" + Extension, new[] { Extension },
            OperatingSystem.IsMacOS() ? VerifyPublisher : null);
    }

    /// <summary>The note for the confirm step on macOS, where the image is
    /// installed by hand; null elsewhere.</summary>
    public static string? InstallHint
        => OperatingSystem.IsMacOS()
            ? L.T("Das Installationsabbild wird geöffnet. Ziehen Sie IxneVio " +
                  "in den Ordner „Programme“ und ersetzen Sie die vorhandene Version. " +
                  "IxneVio wird jetzt beendet.")
            : null;

    /// <summary>Installs the downloaded package. On macOS the image opens and
    /// the application quits so it can be replaced; elsewhere the package
    /// manager runs with the elevation it needs and the installed application
    /// is then started again.</summary>
    public static async Task<InstallOutcome> InstallAsync(string path)
    {
        if (OperatingSystem.IsMacOS())
        {
            // The image is handed to the system's open, and the copy is replaced by hand, so the
            // caller is told to quit rather than restart.
            var (code, error) = await RunAsync("open", path);
            if (code != 0)
                throw new InvalidOperationException(error);
            return InstallOutcome.Quit;
        }

        var key = PlatformKey ?? throw new InvalidOperationException(
            L.T("Für diese Installation gibt es keine automatische Aktualisierung."));

        (int code, string error) result;
        if (key.EndsWith("-deb"))
        {
            // pkexec asks for administrator rights in a dialog. -y keeps apt-get from waiting for
            // an answer nobody can type.
            result = await RunAsync("pkexec", "apt-get", "install", "-y", path);
        }
        else if (key.EndsWith("-rpm"))
        {
            // dnf is used where it exists; otherwise zypper.
            result = File.Exists("/usr/bin/dnf")
                ? await RunAsync("pkexec", "dnf", "install", "-y", "--nogpgcheck", path)
                : await RunAsync("pkexec", "zypper", "--non-interactive", "--no-gpg-checks",
                    "install", path);
        }
        else
        {
            // The archive's install script does the installation; its exit
            // code decides what the caller does next.
            var temp = Directory.CreateTempSubdirectory("ixnevio-update-").FullName;
            try
            {
                var extracted = await RunAsync("tar", "-xzf", path, "-C", temp);
                if (extracted.code != 0)
                    throw new InvalidOperationException(extracted.error);
                result = await RunAsync("sh", Path.Combine(temp, "ixnevio", "install.sh"));
            }
            finally
            {
                // Only the unpacked staging copy is removed.
                try { Directory.Delete(temp, recursive: true); }
                catch (IOException) { }
            }
        }
        // pkexec exits with 126 when its dialog is dismissed and 127 when authorization fails, so
        // these count as a cancel. The tar script has no pkexec in front, so its codes are real
        // failures.
        if (result.code is 126 or 127 && (key.EndsWith("-deb") || key.EndsWith("-rpm")))
            return InstallOutcome.Cancelled;
        // The tool's own output explains the failure best; the exit code is only the fallback
        // message.
        if (result.code != 0)
            throw new InvalidOperationException(result.error.Length > 0
                ? result.error
                : L.T("Das Update ließ sich nicht installieren (Exitcode {0}).", result.code));

        return InstallOutcome.Restart;
    }

    static async Task<(int code, string error)> RunAsync(string program, params string[] args)
    {
        var start = new ProcessStartInfo(program)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in args)
            start.ArgumentList.Add(arg);

        using var process = Process.Start(start)
            ?? throw new InvalidOperationException(program);
        // Read both while waiting: a package manager can fill either pipe.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();

        // stderr comes first so the reason for a failure leads. The log keeps the last 400
        // characters and the caller gets the last 600: for 1000 characters of output, that is
        // characters 400 to 999.
        var text = (await error + "\n" + await output).Trim();
        Log.Info($"Update: {program} {string.Join(' ', args)} → {process.ExitCode} " +
            (text.Length > 400 ? text[^400..] : text));
        return (process.ExitCode, text.Length > 600 ? text[^600..] : text);
    }

    /// <summary>Replacing this copy with one another publisher signed isn't an
    /// update, so a mismatching image is removed and not installed.</summary>
    static void VerifyPublisher(string path)
    {
        // A running copy without a team id gives nothing to compare against, so the check is
        // skipped.
        var mine = TeamId(Environment.ProcessPath ?? string.Empty);
        if (mine == null)
            return;
        var downloaded = TeamId(path);
        // A downloaded image with no team id (null) also counts as a mismatch here.
        if (!string.Equals(mine, downloaded, StringComparison.Ordinal))
        {
            UpdateService.TryDelete(path);
            throw new InvalidDataException(L.T(
                "Das heruntergeladene Abbild stammt von einem anderen Herausgeber ({0}) und wird nicht geöffnet.",
                downloaded ?? "–"));
        }
    }

    static string? TeamId(string path)
    {
        try
        {
            var start = new ProcessStartInfo("codesign")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            foreach (var arg in new[] { "-dv", "--verbose=2", path })
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            if (process == null)
                return null;
            // codesign -dv prints its details on standard error, not standard output.
            var output = process.StandardError.ReadToEnd();
            process.WaitForExit(10000);
            var line = output.Split('\n').FirstOrDefault(l => l.StartsWith("TeamIdentifier=", StringComparison.Ordinal));
            // "TeamIdentifier=" is 15 characters long, so [15..] is the value. "not set" is
            // treated the same as having no id.
            return line?[15..].Trim() is { Length: > 0 } id && id != "not set" ? id : null;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            // A missing codesign program ends up here and counts as no id.
            return null;
        }
    }
}
