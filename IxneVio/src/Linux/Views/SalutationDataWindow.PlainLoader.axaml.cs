/*
 * Builds this Avalonia window by loading its XAML markup during construction.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class SalutationDataWindow : Window
{
    public SalutationDataWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the XAML tied to this class into the window.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
