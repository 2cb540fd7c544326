using System.Diagnostics;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Systembenachrichtigungen ohne zusätzliche Laufzeitbindung.</summary>
/// <remarks>
/// Auf Linux über notify-send, auf macOS über ein Skript für osascript. Läuft der
/// Befehl nicht, meldet die Funktion false.
/// Beide Aufrufe geben den Parameter als getrennte Argumente, nicht als Textzusammensetzung.
/// </remarks>
public static class DesktopNotifier
{
    /// <summary>Zeigt eine Benachrichtigung; false, wenn sich kein Befehl dafür starten ließ.</summary>
    public static bool Show(string title, string text, string linuxIcon)
    {
        if (OperatingSystem.IsLinux())
        {
            return TryStart("notify-send", new[] { "--app-name=IxneVio", "--icon=" + linuxIcon, title, text });
        }
        // Title and text reach the script as argv items, so their content never becomes part of
        // the AppleScript source.
        return OperatingSystem.IsMacOS()
            && TryStart(
                "osascript",
                new[]
                {
                    "-e", "on run argv",
                    "-e", "display notification (item 2 of argv) with title \"IxneVio\" subtitle (item 1 of argv)",
                    "-e", "end run",
                    title, text
                });
    }

    /// <summary>Startet ein Programm mit getrennten Argumenten.</summary>
    public static bool TryStart(string program, IEnumerable<string> args)
    {
        try
        {
            var start = new ProcessStartInfo(program) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using var process = Process.Start(start);
            // True only means the process started. It is not waited for and its exit code is not
            // checked.
            return process != null;
        }
        catch (Exception ex)
        {
            Services.Log.Info(program + ": " + ex.Message);
            return false;
        }
    }
}
