namespace WelnoTix.MailClient.IxneVio.Linux.Views;

using Avalonia.Controls;
using Avalonia.Interactivity;

/// <summary>"Link einfügen" dialog (URL/mail address plus optional display text).</summary>
public partial class LinkWindow : Window
{
    public LinkWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Creates the dialog for the given selected text.
    /// Result: (address, text), or <c>null</c> when cancelled.
    /// When text is selected the text field is hidden.
    /// </summary>
    public LinkWindow(string selectedText) : this()
    {
        UiText.Apply(this);

        // A whitespace-only selection counts as none; selectedText must not be null.
        bool hasSelection = selectedText.Trim().Length > 0;
        TextCaption.IsVisible = TextBox2.IsVisible = !hasSelection;

        // Result is the (address, text) tuple, both trimmed; a null field yields an empty string.
        OkButton.Click += (_, _) => Close((
            (AddressBox.Text ?? string.Empty).Trim(),
            (TextBox2.Text ?? string.Empty).Trim()));
        CancelButton.Click += (_, _) => Close(null);
        this.Opened += (_, _) => AddressBox.Focus();
    }
}
