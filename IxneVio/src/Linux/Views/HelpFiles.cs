/*
 * Finds the bundled PDF manuals under the program directory and opens them with the shell. If a
 * file is missing, a dialog tells the user instead. Both open methods resolve their file through
 * HandbookFile, so they share the same language fallback.
 */
using Avalonia.Controls;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public static class HelpFiles
{
    public const string HandbookName = "IxneVio-Benutzerhandbuch.pdf";
    public const string FirstStepsName = "First Steps.pdf";

    /// <summary>Handbuchdatei der Sitzungssprache aus <c>Handbuch/&lt;Sprache&gt;</c>; auf Deutsch
    /// oder wenn die Fassung der Sprache fehlt, die Datei direkt im Ordner <c>Handbuch</c>.</summary>
    public static string HandbookFile(string name)
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "Handbuch");
        var localized = Path.Combine(dir, L.Language, name);
        // For example, with language "en", Handbuch/en/First Steps.pdf is used if it exists. In
        // German, or when that file is absent, Handbuch/First Steps.pdf is used.
        return L.IsGerman || !File.Exists(localized) ? Path.Combine(dir, name) : localized;
    }

    public static async Task OpenHandbookAsync(Window owner)
    {
        var file = HandbookFile(HandbookName);
        if (File.Exists(file)) Shell.Open(file);
        else await Dialogs.InfoAsync(owner, L.T("Handbuch"), L.T("Das Handbuch wurde nicht mitinstalliert."));
    }

    public static async Task OpenFirstStepsAsync(Window owner)
    {
        var file = HandbookFile(FirstStepsName);
        if (File.Exists(file)) Shell.Open(file);
        else await Dialogs.InfoAsync(owner, L.T("Erste Schritte"), L.T("„Erste Schritte“ wurde nicht mitinstalliert."));
    }
}
