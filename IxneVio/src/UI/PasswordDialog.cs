using System.Diagnostics;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Der Kennwort-Dialog — wie Outlooks Anmeldefenster gibt er zusätzlich den Benutzernamen vor, denn der
/// stimmt nicht immer mit der E-Mail-Adresse überein (Fund 153).
/// </summary>
public partial class PasswordDialog : Form
{
    private MailAccount? _account;

    public PasswordDialog()
    {
        InitializeComponent();
        Localization.WinForms.Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>Fragt nach dem Kennwort; liefert null, wenn abgebrochen wurde.</summary>
    public static string? Ask(IWin32Window? owner, MailAccount account, string reason)
    {
        using var dialog = new PasswordDialog();
        dialog._account = account;
        dialog.Text = L.T("Anmeldung – ") + account.DisplayName;
        dialog.lblReason.Text = string.IsNullOrWhiteSpace(reason) ? L.T("Bitte geben Sie das Kennwort für dieses Konto ein.") : reason;
        dialog.lblAccount.Text = string.IsNullOrWhiteSpace(account.EmailAddress) || account.EmailAddress == account.DisplayName
            ? account.DisplayName
            : account.DisplayName + " (" + account.EmailAddress + ")";
        // When no separate user name is stored, the e-mail address is shown as the user name.
        dialog.lblUser.Text = string.IsNullOrWhiteSpace(account.UserName) ? account.EmailAddress : account.UserName;
        dialog.btnOk.Enabled = false;

        // Aus einem Nebenfenster (Gmail-Anmeldung) ohne Besitzer: dann eigenes Fenster in der Taskleiste.
        if (owner is null)
        {
            dialog.StartPosition = FormStartPosition.CenterScreen;
            dialog.ShowInTaskbar = true;
        }

        // The password is read after ShowDialog returns but before the using block disposes the
        // dialog; cancelling returns null, never an empty string.
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.txtPassword.Text : null;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // The icon is rendered at 32 logical pixels scaled to the screen's DPI.
        picIcon.Image = AppIcons.Get(AppIcon.Account, LogicalToDeviceUnits(32), Theme.Accent);

        // Das App-Passwort braucht nur, wer sich an Gmail anmeldet; bei anderen Konten verschwinden Hinweis
        // und Link, und das Fenster wird um dieselbe Höhe kleiner.
        if (_account is null || !Sync.GoogleAuth.IsGoogleAccount(_account))
        {
            lblGoogleHint.Visible = false;
            lnkAppPassword.Visible = false;

            // The height freed by hiding the hint and link is the distance from the checkbox's
            // bottom to the link's bottom; buttons and window move up by that amount so no gap is
            // left. With the designer layout: 241 − 165 = 76 pixels.
            int gained = lnkAppPassword.Bottom - chkShowPassword.Bottom;
            btnOk.Top -= gained;
            btnCancel.Top -= gained;
            ClientSize = new Size(ClientSize.Width, ClientSize.Height - gained);
        }

        ActiveControl = txtPassword;
    }

    private void txtPassword_TextChanged(object? sender, EventArgs e)
    {
        btnOk.Enabled = txtPassword.Text.Length > 0;
    }

    private void chkShowPassword_CheckedChanged(object? sender, EventArgs e)
    {
        txtPassword.UseSystemPasswordChar = !chkShowPassword.Checked;
    }

    private void lnkAppPassword_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // Die Google-Seite soll das richtige Konto vorgeben — authuser= nimmt die Adresse.
        string url = "https://myaccount.google.com/apppasswords";
        if (_account is not null && !string.IsNullOrWhiteSpace(_account.EmailAddress))
            url += "?authuser=" + Uri.EscapeDataString(_account.EmailAddress.Trim());

        try
        {
            // UseShellExecute is required on .NET to open a URL in the default browser; a failure
            // is shown and does not close the dialog.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("App-Passwort bei Google erzeugen…"), ex);
        }
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Enter triggers AcceptButton even when OK is disabled, so the empty check is repeated
        // here.
        if (txtPassword.Text.Length == 0) return;
        DialogResult = DialogResult.OK;
    }
}
