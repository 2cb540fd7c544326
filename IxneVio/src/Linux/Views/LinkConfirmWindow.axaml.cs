/*
 * Shows a confirmation dialog for a link about to be opened by an external program, and closes
 * with the chosen trust level for its scheme, or with null on cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public enum LinkTrust
{
    Ask,
    Session,
    Always
}

public partial class LinkConfirmWindow : Window
{
    public LinkConfirmWindow()
    {
        InitializeComponent();
    }

    public LinkConfirmWindow(string uri, string scheme, string program)
        : this()
    {
        UiText.Apply(this);
        QuestionText.Text = L.T("Dieser Link wird mit einem externen Programm geöffnet ({0}):", program);
        UriBox.Text = uri;
        SessionRadio.Content = L.T("Bei „{0}:“-Links bis zum Programmende nicht mehr fragen", scheme);
        AlwaysRadio.Content = L.T("Bei „{0}:“-Links nie wieder fragen", scheme);

        // Always is tested before Session; with neither radio checked the result is Ask, which is
        // distinct from Cancel's null.
        OpenButton.Click += (_, _) => Close(AlwaysRadio.IsChecked == true ? LinkTrust.Always
            : SessionRadio.IsChecked == true ? LinkTrust.Session : LinkTrust.Ask);
        CancelButton.Click += (_, _) => Close(null);
        Opened += (_, _) => OpenButton.Focus();
    }
}
