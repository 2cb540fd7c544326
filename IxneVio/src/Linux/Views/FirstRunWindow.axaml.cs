using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Willkommensdialog beim ersten Start: Konto einrichten – oder
/// Daten aus einem Export oder aus einem anderen Programm übernehmen.
/// </summary>
public partial class FirstRunWindow : Window
{
    public FirstRunWindow()
    {
        InitializeComponent();
        UiText.Apply(this);

        // Each button closes the dialog and hands its choice back to the caller awaiting
        // ShowDialog.
        AccountButton.Click += (_, _) => Close(FirstRunChoice.Account);
        SettingsButton.Click += (_, _) => Close(FirstRunChoice.Settings);
        ProgramButton.Click += (_, _) => Close(FirstRunChoice.Program);
        // Escape also ends up here because this is the cancel button.
        QuitButton.Click += (_, _) => Close(FirstRunChoice.None);
    }
}
