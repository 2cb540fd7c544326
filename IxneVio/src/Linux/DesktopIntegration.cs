/*
 * Registers the program as the mailto handler and in the application menu. On Linux it writes a
 * desktop entry into the per-user applications folder, stores the icon PNG through AppIcon, then
 * points mailto at the entry with xdg-mime and refreshes the MIME cache. On macOS it reads the
 * LaunchServices handler list with defaults and sets the handler through osascript. Every external
 * command goes through Run, which returns standard output only on exit code 0 and null otherwise,
 * so callers treat null as failure.
 */
using System.Diagnostics;
using System.Text;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Anmeldung im Programmliste-Menü und Standard-E-Mail-Programm.</summary>
/// <remarks>
/// Unter Linux über einen Desktopeintrag und xdg-mime, auf macOS über
/// LaunchServices für das .app-Programmpaket.
/// </remarks>
public static class DesktopIntegration
{
    /// <summary>Kennung des Desktopeintrags und der URL-Zuordnung.</summary>
    public const string DesktopFileName = "ixnevio.desktop";

    /// <summary>
    /// MIME type under which xdg-mime stores URL scheme handlers; the mailto association is looked
    /// up and written with this key.
    /// </summary>
    private const string MailtoType = "x-scheme-handler/mailto";

    /// <summary>Gebuendelungskennung des .app-Programmpakets (macOS).</summary>
    public const string MacBundleId = "at.welnotix.ixnevio";

    /// <summary>
    /// Per-user application folder following the XDG base directory rules: XDG_DATA_HOME, or
    /// ~/.local/share when it is unset, plus "applications"; recomputed on every access.
    /// </summary>
    private static string ApplicationsFolder
    {
        get
        {
            string? dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // An empty variable counts as unset, so "" also falls back to ~/.local/share.
            string root = dataHome is { Length: > 0 }
                ? dataHome
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            return Path.Combine(root, "applications");
        }
    }

    /// <summary>Ob mailto-Links (Absenderadresse im Browser) im Programm landen.</summary>
    public static bool IsDefaultMailApp()
    {
        if (OperatingSystem.IsMacOS())
        {
            return IsDefaultOnMac();
        }
        // xdg-mime prints the desktop id followed by a newline, hence Trim before the exact
        // ordinal match; a null from Run fails the comparison, and other systems return false.
        return OperatingSystem.IsLinux()
            && string.Equals(Run("xdg-mime", "query", "default", MailtoType)?.Trim(), DesktopFileName, StringComparison.Ordinal);
    }

    /// <summary>Ob das .app-Programmpakets als mailto-Handler eingetragen ist.</summary>
    /// <remarks>
    /// Die Prüfung wertet die mailto-Einträge einzeln aus, statt in der ganzen Liste
    /// nur auf die Kennung zu suchen.
    /// </remarks>
    private static bool IsDefaultOnMac()
    {
        // LSHandlers is printed as an old-style plist array of dictionaries; null when the key is
        // absent or defaults fails.
        string? output = Run("defaults", "read", "com.apple.LaunchServices/com.apple.launchservices.secure", "LSHandlers");
        if (output == null)
        {
            return false;
        }
        // Splitting on '}' gives roughly one chunk per handler dictionary, and the first chunk
        // naming the mailto scheme decides: it returns true only if that same chunk also contains
        // the bundle id.
        foreach (string entry in output.Split('}'))
        {
            if (entry.Contains("LSHandlerURLScheme = mailto;", StringComparison.OrdinalIgnoreCase))
            {
                return entry.Contains(MacBundleId, StringComparison.OrdinalIgnoreCase);
            }
        }
        return false;
    }

    /// <summary>
    /// Macht IxneVio zum mailto-Handler und meldet es im Programmliste-Menü an.
    /// </summary>
    public static void SetDefaultMailApp()
    {
        if (OperatingSystem.IsMacOS())
        {
            string? processPath = Environment.ProcessPath;
            // The bundle layout puts the executable under .app/Contents/MacOS/; "!= true" also
            // rejects a null ProcessPath.
            if (processPath?.Contains(".app/Contents/MacOS/", StringComparison.Ordinal) != true)
            {
                throw new InvalidOperationException(Localization.L.T(
                    "IxneVio läuft nicht aus dem Programmpaket (IxneVio.app). Bitte das Programm aus dem Ordner „Programme“ starten und erneut versuchen."));
            }

            // Runs JavaScript for Automation that calls LSSetDefaultHandlerForURLScheme; Run
            // yields null when osascript cannot start or exits non-zero.
            string? result = Run("osascript", "-l", "JavaScript", "-e",
                "ObjC.import('CoreServices'); $.LSSetDefaultHandlerForURLScheme($('mailto'), $('at.welnotix.ixnevio'))");
            if (result == null)
            {
                throw new InvalidOperationException(Localization.L.T(
                    "Die Zuordnung ließ sich nicht eintragen. Bitte in der App „Mail“ unter Einstellungen → Allgemein → Standard-E-Mail-Programm IxneVio wählen."));
            }
            return;
        }

        // The desktop entry must exist before xdg-mime default can name it as the mailto handler.
        WriteDesktopFile();
        // Null means the command was missing or exited non-zero; both cases produce the
        // missing-xdg-utils message.
        if (Run("xdg-mime", "default", DesktopFileName, MailtoType) == null)
        {
            throw new InvalidOperationException(Localization.L.T(
                "Das Programm „xdg-mime“ (Paket xdg-utils) fehlt. Bitte installieren und erneut versuchen."));
        }
        // Result ignored; the cache update is optional and the tool may be absent.
        Run("update-desktop-database", ApplicationsFolder);
    }

    /// <summary>Legt den Desktopeintrag mit der Kennung <see cref="DesktopFileName"/> an.</summary>
    public static void WriteDesktopFile()
    {
        Directory.CreateDirectory(ApplicationsFolder);
        // The entry is rebuilt on every call, so Exec follows the current process path and data
        // folder; %u is the field code that passes one clicked URL as an argument.
        string content = new StringBuilder()
            .AppendLine("[Desktop Entry]")
            .AppendLine("Type=Application")
            .AppendLine("Name=IxneVio")
            .AppendLine("GenericName=" + Localization.L.T("E-Mail-Programm"))
            .AppendLine("Comment=" + Localization.L.T("E-Mail, Kalender, Kontakte und Aufgaben"))
            .AppendLine("Exec=" + ExecLine() + " %u")
            .AppendLine("Icon=" + IconName())
            .AppendLine("Terminal=false")
            .AppendLine("Categories=Network;Email;Office;")
            .AppendLine("MimeType=x-scheme-handler/mailto;message/rfc822;text/calendar;text/vcard;text/x-vcard;")
            .AppendLine("StartupNotify=true")
            .ToString();
        File.WriteAllText(Path.Combine(ApplicationsFolder, DesktopFileName), content);
    }

    /// <summary>
    /// Benennt das Logo als einfachen Symboleintrag.
    /// </summary>
    /// <remarks>
    /// Das Programmsymbol wird als PNG im hicolor-Thema abgelegt. Gelingt das nicht,
    /// bleibt das allgemeine Symbol „mail-client“.</remarks>
    private static string IconName()
    {
        string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        string root = dataHome is { Length: > 0 }
            ? dataHome
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        // On success the entry names the theme icon "ixnevio", which resolves to this file;
        // otherwise it falls back to the generic "mail-client" icon.
        return AppIcon.SavePng(Path.Combine(root, "icons", "hicolor", "256x256", "apps", "ixnevio.png"))
            ? "ixnevio"
            : "mail-client";
    }

    /// <summary>Startbefehl mit Datenordner als absolutem Pfad.</summary>
    private static string ExecLine()
    {
        var parts = new List<string>();
        // Without a known process path the bare name is used, to be found through PATH.
        string executable = Environment.ProcessPath ?? "ixnevio";
        parts.Add(executable);

        // Beim Start über „dotnet“ muss die Programmdatei mit in den Aufruf.
        if (Path.GetFileNameWithoutExtension(executable).Equals("dotnet", StringComparison.OrdinalIgnoreCase))
        {
            // Assembly.Location is the program's own assembly file, which dotnet needs as its
            // first argument.
            parts.Add(typeof(Program).Assembly.Location);
        }

        // Passing the data folder makes menu and mailto launches use the same folder as this run.
        string? dataFolder = Program.DataFolder;
        if (dataFolder != null)
        {
            parts.Add("--data");
            parts.Add(dataFolder);
        }

        // Each part is quoted on its own, e.g. "/opt/my app/ixnevio" becomes "\"/opt/my
        // app/ixnevio\"".
        return string.Join(" ", parts.Select(Quote));
    }

    /// <summary>Einfaches Anfuehrungszeichen schuetzt Leerzeichen und den Wert ab Prozent %.</summary>
    private static string Quote(string arg)
    {
        // Only letters, digits and - . / _ stay bare; an empty string is quoted as "" so it still
        // counts as an argument.
        bool safe = arg.Length > 0 && arg.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '.' || c == '/' || c == '_');
        if (safe)
        {
            return arg;
        }
        // Inside double quotes an Exec value needs a backslash before backslash, double quote,
        // backtick and dollar; backslashes go first so the added ones are not doubled again, e.g.
        // a$b becomes "a\$b".
        string escaped = arg
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("`", "\\`")
            .Replace("$", "\\$");
        // % starts field codes in Exec, so it is doubled: 50% becomes "50%%".
        return "\"" + escaped.Replace("%", "%%") + "\"";
    }

    /// <summary>
    /// Arguments go through ArgumentList with UseShellExecute off, so no shell interprets them.
    /// </summary>
    private static string? Run(string program, params string[] args)
    {
        try
        {
            var start = new ProcessStartInfo(program) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process? process = Process.Start(start);
            if (process == null)
            {
                return null;
            }
            // Reads all of stdout, then waits up to ten seconds; an exception such as a missing
            // program is logged as info and gives null.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(10000);
            return process.ExitCode == 0 ? output : null;
        }
        catch (Exception ex)
        {
            Services.Log.Info(program + ": " + ex.Message);
            return null;
        }
    }
}
