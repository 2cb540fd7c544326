/*
 * Shows a modal password prompt for one mail account and hands the typed password, or null on
 * cancel, back to whoever awaits AskAsync. The account constructor fills the labels, shows the
 * app-password hint and link only for Google accounts, and wires the buttons so a non-empty
 * password closes the dialog with it as the result.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class PasswordWindow : Window
{
    private readonly MailAccount _account;

    public PasswordWindow()
    {
        InitializeComponent();
    }

    public PasswordWindow(MailAccount account, string reason) : this()
    {
        _account = account;

        UiText.Apply(this);
        Title = L.T("Anmeldung – ") + account.DisplayName;
        ReasonText.Text = string.IsNullOrWhiteSpace(reason)
            ? L.T("Bitte geben Sie das Kennwort für dieses Konto ein.")
            : reason;
        AccountText.Text = string.IsNullOrWhiteSpace(account.EmailAddress) || account.EmailAddress == account.DisplayName
            ? account.DisplayName
            : account.DisplayName + " (" + account.EmailAddress + ")";
        UserText.Text = string.IsNullOrWhiteSpace(account.UserName) ? account.EmailAddress : account.UserName;

        // Google: Hinweis + Link zu den App-Passwörtern sind nur dort sinnvoll, wo sie gebraucht werden.
        var google = GoogleAuth.IsGoogleAccount(account);
        GoogleHintText.IsVisible = google;
        AppPasswordLink.IsVisible = google;

        PasswordBox.TextChanged += (_, _) => OkButton.IsEnabled = !string.IsNullOrEmpty(PasswordBox.Text);
        ShowPasswordBox.IsCheckedChanged += (_, _) =>
            PasswordBox.PasswordChar = ShowPasswordBox.IsChecked == true ? '\0' : '●';
        AppPasswordLink.Click += (_, _) => OpenAppPasswords();

        OkButton.Click += (_, _) =>
        {
            // Close(text) becomes the result of the ShowDialog awaited in AskAsync.
            if (!string.IsNullOrEmpty(PasswordBox.Text))
                Close(PasswordBox.Text);
        };
        CancelButton.Click += (_, _) => Close(null);

        // Focus is set on Opened, once the window is shown.
        Opened += (_, _) => PasswordBox.Focus();
    }

    /// <summary>
    /// Fragt das Kennwort für ein Konto ab. Gibt das eingegebene Kennwort zurück, oder
    /// <c>null</c> wenn der Benutzer abbricht.
    /// </summary>
    public static Task<string?> AskAsync(Window owner, MailAccount account, string reason)
    {
        return new PasswordWindow(account, reason).ShowDialog<string?>(owner);
    }

    private void OpenAppPasswords()
    {
        var url = "https://myaccount.google.com/apppasswords";
        // _account is null after the parameterless constructor, so it is checked before use.
        if (_account != null && !string.IsNullOrWhiteSpace(_account.EmailAddress))
            url += "?authuser=" + Uri.EscapeDataString(_account.EmailAddress.Trim());
        Shell.Open(url);
    }
}
