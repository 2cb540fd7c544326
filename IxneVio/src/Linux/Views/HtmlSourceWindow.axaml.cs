/*
 * Dialog that shows the given HTML source in an editable box. OK closes with the box text, or an
 * empty string if it is null. Cancel closes with null.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class HtmlSourceWindow : Window
{
    public HtmlSourceWindow()
    {
        InitializeComponent();
    }

    public HtmlSourceWindow(string html) : this()
    {
        UiText.Apply(this);
        SourceBox.Text = html;
        OkButton.Click += (_, _) => Close(SourceBox.Text ?? string.Empty);
        CancelButton.Click += (_, _) => Close(null);
    }
}
