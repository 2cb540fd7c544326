/*
 * Each helper builds a DialogWindow with localized button labels, awaits it modally on the owner
 * window and turns the returned button index into its own result. The first button is index 0, so
 * only 0 counts as yes or OK; closing by the window frame gives -1, which counts like the last
 * button.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Services;
using System;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Small modal message boxes (info, yes/no, input).</summary>
public static class Dialogs
{
    public static async Task InfoAsync(Window owner, string title, string message)
    {
        var dialog = new DialogWindow(title, message, [Localization.L.T("OK")]);
        await dialog.ShowDialog<int>(owner);
    }

    public static Task ErrorAsync(Window owner, string title, Exception ex)
    {
        // Logs the full exception before the dialog opens; the box itself shows only the message
        // text.
        Log.Error(title, ex);
        return InfoAsync(owner, Localization.L.T("IxneVio – ") + title, ex.Message);
    }

    /// <summary>True = Yes/OK (first button), false = No/Cancel.</summary>
    public static async Task<bool> ConfirmAsync(Window owner, string title, string message, string? yes = null, string? no = null)
    {
        var dialog = new DialogWindow(title, message, [yes ?? Localization.L.T("Ja"), no ?? Localization.L.T("Nein")]);
        // Both 1 (No) and -1 (closed by the frame) give false.
        return await dialog.ShowDialog<int>(owner) == 0;
    }

    /// <summary>The text on OK, null on cancel.</summary>
    public static async Task<string?> InputAsync(Window owner, string title, string message, string text = "")
    {
        var dialog = new DialogWindow(title, message, [Localization.L.T("OK"), Localization.L.T("Abbrechen")], input: true, text: text);
        // Enter in the input box also closes with 0, so it returns the typed text.
        return await dialog.ShowDialog<int>(owner) == 0 ? dialog.InputText : null;
    }

    /// <summary>The text on OK (masked while typing), null on cancel.</summary>
    public static async Task<string?> PasswordAsync(Window owner, string title, string message)
    {
        var dialog = new DialogWindow(title, message, [Localization.L.T("OK"), Localization.L.T("Abbrechen")], input: true, password: true);
        return await dialog.ShowDialog<int>(owner) == 0 ? dialog.InputText : null;
    }
}
