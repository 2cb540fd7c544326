/*
 * Dialog that asks for an e-mail address and a license key and activates the license through a
 * LicenseClient. It closes with true only after a successful activation and with false on Cancel.
 * Errors are shown inline and cleared as soon as either field is edited.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.Licensing;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class LicenseKeyWindow : Window
{
    /// <summary>
    /// This stays null when the parameterless constructor is used, and Activate then throws.
    /// </summary>
    private readonly LicenseClient? _license;

    public LicenseKeyWindow()
    {
        InitializeComponent();
    }

    public LicenseKeyWindow(LicenseClient license, string email) : this()
    {
        _license = license;
        UiText.Apply(this);
        EmailBox.Text = email;

        // A stored key that looks valid is filled in already.
        var info = license.Load();
        if (license.LooksLikeKey(info.Key))
            KeyBox.Text = info.Key;

        EmailBox.TextChanged += (_, _) => ErrorText.Text = string.Empty;
        KeyBox.TextChanged += (_, _) => ErrorText.Text = string.Empty;
        // OK runs the local Activate method below, which validates the input and activates the
        // license.
        OkButton.Click += (_, _) => Activate();
        CancelButton.Click += (_, _) => Close(false);

        Opened += (_, _) =>
        {
            // Put the cursor where the user needs to type: the address if none
            // was given, otherwise the key field.
            if (email.Length > 0)
                KeyBox.Focus();
            else
                EmailBox.Focus();
        };
    }

    /// <summary>
    /// The key's format is checked before activation is attempted, so each failure can name and
    /// focus the field that caused it.
    /// </summary>
    private void Activate()
    {
        var license = _license ?? throw new InvalidOperationException();
        // The key is taken without any whitespace, so "AB CD\n" becomes "ABCD", which tolerates
        // line breaks pasted from an e-mail.
        var email = (EmailBox.Text ?? string.Empty).Trim();
        // Keep only non-whitespace characters in the key.
        var key = new string((KeyBox.Text ?? string.Empty)
            .Where(c => !char.IsWhiteSpace(c)).ToArray());

        if (!license.LooksLikeKey(key))
        {
            ErrorText.Text = L.T("Der Lizenzschlüssel ist ungültig. Bitte kopieren Sie ihn vollständig aus der E-Mail.");
            KeyBox.Focus();
            return;
        }

        // A well-formed key that is rejected is reported as not matching the address, so the
        // e-mail field gets focus.
        if (!license.Activate(key, email))
        {
            ErrorText.Text = L.T("Der Lizenzschlüssel passt nicht zu dieser E-Mail-Adresse.");
            EmailBox.Focus();
            return;
        }

        Close(true);
    }
}
