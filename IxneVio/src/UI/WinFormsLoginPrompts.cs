using System.Diagnostics;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Die Nachfragen der Anmeldung mit den WinForms-Dialogen, über dem zuletzt aktiven Hauptfenster.</summary>
public sealed class WinFormsLoginPrompts(IxneVioAppContext app) : ILoginPrompts
{
    /// <summary>Das zuletzt aktive Hauptfenster; <c>null</c>, solange keines offen ist.</summary>
    private Form? Owner => Control.FromHandle(app.OwnerWindowHandle) as Form;

    /// <summary>Ja/Nein (Standard: Nein).</summary>
    public Task<bool> ConfirmAsync(string title, string message)
        => Task.FromResult(MessageBox.Show(Owner, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button2) == DialogResult.Yes);

    /// <summary>Eine Warnung ohne Auswahl.</summary>
    public Task WarnAsync(string title, string message)
    {
        MessageBox.Show(Owner, message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return Task.CompletedTask;
    }

    /// <summary>Fragt nach dem Kennwort; <c>null</c>, wenn abgebrochen wird.</summary>
    public Task<string?> AskPasswordAsync(MailAccount account, string reason)
        => Task.FromResult(PasswordDialog.Ask(Owner, account, reason));

    /// <summary>Zeigt den Hinweis zur Administratorzustimmung.</summary>
    public Task ShowAdminConsentAsync(MailAccount account)
    {
        AdminConsentDialog.ShowFor(Owner, account, app.Settings, afterFailedLogin: true);
        return Task.CompletedTask;
    }

    /// <summary>Das Fensterhandle, über dem die Microsoft-Anmeldung erscheint.</summary>
    public object? LoginParent => app.OwnerWindowHandle;

    /// <summary>Öffnet eine Internetadresse im Standardbrowser.</summary>
    public void OpenBrowser(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
}
