using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Kurze „Erste Schritte"-Übersicht mit Möglichkeit, die ausführliche Unterlage zu öffnen. Der Hinweis beim
/// Programmstart lässt sich hier dauerhaft abschalten; das Dokument bleibt jederzeit über Hilfe →
/// Erste Schritte erreichbar.
/// </summary>
public partial class FirstStepsWindow : Window
{
    public FirstStepsWindow()
    {
        InitializeComponent();
        UiText.Apply(this);
        OpenButton.Click += async (_, _) => await HelpFiles.OpenFirstStepsAsync(this);
        CloseButton.Click += (_, _) => Close(DontShowAgain);
    }

    /// <summary>Ob der Hinweis künftig ausgeblendet werden soll.</summary>
    public bool DontShowAgain => DontShowCheck.IsChecked == true;

    /// <summary>
    /// Zeigt die Erste-Schritte-Unterlage, falls der Hinweis noch nicht ausgeblendet wurde.
    /// </summary>
    public static async Task ShowAtStartAsync(Window owner, ProfileSession session)
    {
        // Failures are logged and swallowed so startup carries on.
        try
        {
            // Nur zeigen, wenn kein weiteres Fenster offen ist.
            if (App.Windows.Count <= 1 && !(await AppOptions.LoadAsync(session.Store)).HideFirstSteps)
            {
                var window = new FirstStepsWindow();
                await window.ShowDialog<bool>(owner);
                // Read from the checkbox rather than from the dialog result, so the choice also
                // counts when the window is closed by its title bar, where ShowDialog returns
                // false.
                if (window.DontShowAgain)
                {
                    // Loaded again instead of reusing the earlier options, so only HideFirstSteps
                    // changes against what is stored now.
                    var options = await AppOptions.LoadAsync(session.Store);
                    options.HideFirstSteps = true;
                    await options.SaveAsync(session.Store);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Erste Schritte: Einstellung speichern", ex);
        }
    }
}
