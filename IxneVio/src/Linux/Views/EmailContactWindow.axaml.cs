/*
 * Dialog for creating or editing an e-mail contact. It prefills the fields from a contact that has
 * an address, checks the trimmed address when OK is clicked, and closes with a new AddressInfo as
 * the result; Cancel closes without a result.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class EmailContactWindow : Window
{
    /// <summary>
    /// When true, an empty address passes validation and is returned as an empty string.
    /// </summary>
    private readonly bool _allowEmpty;

    public EmailContactWindow()
    {
        InitializeComponent();
    }

    public EmailContactWindow(AddressInfo contact, bool allowEmpty = false)
        : this()
    {
        _allowEmpty = allowEmpty;
        // A contact with an empty address is treated like no contact, so the title and fields keep
        // their defaults.
        if (contact is not null && contact.Address.Length > 0)
        {
            Title = "E-Mail Kontakt bearbeiten";
            EmailBox.Text = contact.Address;
            NameBox.Text = contact.Name;
        }

        UiText.Apply(this);

        OkButton.Click += async (_, _) => await AcceptAsync();
        CancelButton.Click += (_, _) => Close();
        // Cursor direkt ins E-Mail-Feld
        Opened += (_, _) => EmailBox.Focus();
    }

    private async Task AcceptAsync()
    {
        string email = (EmailBox.Text ?? string.Empty).Trim();
        if (email.Length == 0 && !_allowEmpty)
        {
            await Dialogs.InfoAsync(this, L.T("Validierungsfehler"), L.T("Bitte geben Sie eine E-Mail-Adresse ein."));
            EmailBox.Focus();
            return;
        }
        // The format check only runs on non-empty input, so with _allowEmpty set, "  " closes with
        // "".
        if (email.Length > 0 && !RecipientBox.IsValid(email))
        {
            await Dialogs.InfoAsync(this, L.T("Validierungsfehler"), L.T("Bitte geben Sie eine gültige E-Mail-Adresse ein."));
            EmailBox.Focus();
            return;
        }

        // The name is trimmed like the address and may be empty.
        Close(new AddressInfo((NameBox.Text ?? string.Empty).Trim(), email));
    }
}
