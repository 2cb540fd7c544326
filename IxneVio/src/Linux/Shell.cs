using Avalonia.Input;
using WelnoTix.MailClient.IxneVio.Services;
using System;
using System.Diagnostics;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Dateien und Internetadressen mit den Anwendungen des Systems öffnen. Je Betriebssystem läuft dessen
/// Start-Befehl (<c>xdg-open</c> unter Linux, <c>open</c> unter macOS).
/// </summary>
public static class Shell
{
    /// <summary>Datei oder Adresse mit dem vorgesehenen Programm öffnen - auf anderen Systemen über die Shell.</summary>
    public static void Open(string target)
    {
        try
        {
            // On Linux and macOS the target becomes a single argument of the opener and is not
            // parsed by a shell. On other systems the target itself is started through shell
            // execution.
            ProcessStartInfo start = OperatingSystem.IsLinux() ? new ProcessStartInfo("xdg-open") { UseShellExecute = false }
                : OperatingSystem.IsMacOS() ? new ProcessStartInfo("open") { UseShellExecute = false }
                : new ProcessStartInfo(target) { UseShellExecute = true };
            // Ohne Shell-Ausführung wird das Ziel als Argument übergeben.
            if (!start.UseShellExecute) start.ArgumentList.Add(target);
            // The handle is released at once and the opener is not waited for. Failures are only
            // logged.
            Process.Start(start)?.Dispose();
        }
        catch (Exception ex)
        {
            Log.Error("Öffnen: " + target, ex);
        }
    }
}

/// <summary>Die Menütaste entspricht unter macOS Befehltaste, sonst Strg.</summary>
public static class PlatformKeys
{
    public static KeyModifiers Command => OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;
}
