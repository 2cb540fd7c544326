using System.Diagnostics;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Opens a terminal for installing something that needs sudo. The
/// script shows what runs and waits for Enter before the window closes.</summary>
public static class TerminalInstaller
{
    /// <summary>Terminal emulators to try in order, with the option that comes
    /// before the command and the desktop they belong to.</summary>
    static readonly (string Program, string[] Option, string Desktop)[] Terminals =
    [
        ("gnome-terminal", ["--"], "GNOME"),
        ("konsole", ["-e"], "KDE"),
        ("xfce4-terminal", ["-x"], "XFCE"),
        ("mate-terminal", ["-x"], "MATE"),
        ("x-terminal-emulator", ["-e"], string.Empty),
        ("kitty", [], string.Empty),
        ("alacritty", ["-e"], string.Empty),
        ("xterm", ["-e"], string.Empty),
    ];

    /// <summary>Set when running under WSL with Windows' cmd.exe and wsl.exe
    /// available. null elsewhere.</summary>
    static string? WslDistro
    {
        get
        {
            if (!OperatingSystem.IsLinux())
                return null;
            var distro = Environment.GetEnvironmentVariable("WSL_DISTRO_NAME");
            // Both Windows programs must be on PATH, since the window is opened through them.
            return distro is { Length: > 0 } && Exists("cmd.exe") && Exists("wsl.exe")
                ? distro
                : null;
        }
    }

    public static bool IsAvailable => OperatingSystem.IsLinux()
        && (WslDistro != null || FindTerminal() != null);

    static (string Program, string[] Option)? FindTerminal()
    {
        var desktop = (Environment.GetEnvironmentVariable("XDG_CURRENT_DESKTOP") ?? string.Empty).ToUpperInvariant();
        // The desktop's own terminal first, then the others in order.
        foreach (var terminal in Terminals.Where(t => t.Desktop.Length > 0 && desktop.Contains(t.Desktop))
                                          .Concat(Terminals))
        {
            // The desktop's own terminal appears twice in the sequence; the first hit returns, so
            // the repeat does no harm. "UBUNTU:GNOME" still contains "GNOME".
            if (Exists(terminal.Program))
                return (terminal.Program, terminal.Option);
        }
        return null;
    }

    /// <summary>
    /// Works like a PATH lookup; empty entries are skipped rather than taken as the current folder.
    /// </summary>
    static bool Exists(string program) => (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
        .Split(':')
        .Any(dir => dir.Length > 0 && File.Exists(Path.Combine(dir, program)));

    /// <summary>Opens a terminal that shows <paramref name="command"/> running and
    /// waits for Enter before closing, so the output and a failure stay readable.
    /// The heading says what is being installed. Returns false when no terminal
    /// is around.</summary>
    public static bool Open(string command, string what)
    {
        if (!IsAvailable)
            return false;
        try
        {
            var script = WriteScript(command, what);
            ProcessStartInfo start;
            if (WslDistro is { } distro)
            {
                // Under WSL the script runs in a window Windows opens. The Linux
                // working directory doesn't exist on the Windows side.
                start = new ProcessStartInfo("cmd.exe") { UseShellExecute = false, WorkingDirectory = "/mnt/c" };
                // start opens a new console window, so cmd.exe returns right away.
                foreach (var arg in new[] { "/c", "start", "wsl.exe", "-d", distro, "--", "sh", script })
                    start.ArgumentList.Add(arg);
            }
            else
            {
                // Run the script with sh, so the executable bit doesn't matter.
                if (FindTerminal() is not { } terminal)
                    return false;
                var (program, option) = terminal;
                start = new ProcessStartInfo(program) { UseShellExecute = false };
                // kitty takes no option, so "sh script" follows the program directly.
                foreach (var arg in option.Concat(["sh", script]))
                    start.ArgumentList.Add(arg);
            }
            // The process isn't awaited, so true only means a terminal was started, not that the
            // installation succeeded.
            Process.Start(start)?.Dispose();
            Log.Info($"Terminal zum Installieren geöffnet ({start.FileName}): {command}");
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Terminal zum Installieren öffnen", ex);
            return false;
        }
    }

    static string WriteScript(string command, string what)
    {
        var folder = Path.Combine(Path.GetTempPath(), "IxneVio");
        FileNames.CreatePrivateFolder(folder, true);
        // The fixed name means each call overwrites the previous script.
        var script = Path.Combine(folder, "installieren.sh");
        var text = new StringBuilder();
        text.Append("#!/bin/sh\n");
        text.Append("echo ").Append(Quote(L.T("IxneVio installiert: {0}", what))).Append('\n');
        text.Append("echo ").Append(Quote(L.T("Für sudo ist Ihr Kennwort nötig."))).Append('\n');
        text.Append("echo\n");
        // The command is quoted here so this line prints it; the next line runs it.
        text.Append("echo ").Append(Quote("$ " + command)).Append('\n');
        text.Append(command).Append('\n');
        // $? is saved at once, before the echo lines overwrite it.
        text.Append("status=$?\n");
        text.Append("echo\n");
        text.Append("if [ $status -eq 0 ]; then echo ").Append(Quote(L.T("Fertig. Sie können dieses Fenster schließen.")))
            .Append("; else echo ").Append(Quote(L.T("Die Installation ist fehlgeschlagen (Code $status).")))
            .Append("; fi\n");
        // printf without a newline keeps the cursor after the prompt.
        text.Append("printf ").Append(Quote(L.T("Enter drücken zum Schließen …") + " ")).Append('\n');
        text.Append("read dummy\n");
        File.WriteAllText(script, text.ToString());
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(script, UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead);
        return script;
    }

    /// <summary>Single-quoted when the text holds no "$status", so it stays
    /// literal; otherwise double-quoted with only "$status" left to expand.</summary>
    static string Quote(string text)
    {
        if (!text.Contains("$status"))
            return "'" + text.Replace("'", "'\"'\"'") + "'";
        // Protect "$status", escape everything else that would expand, then
        // bring "$status" back.
        const string marker = "\u0001";
        // Backslashes are doubled first, so the backslashes added afterwards aren't doubled again.
        return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("`", "\\`")
            .Replace("$status", marker).Replace("$", "\\$").Replace(marker, "$status") + "\"";
    }
}
