/*
 * Shows each given external command as a checkbox and closes with the list of checked commands, or
 * with null on cancel. With no preselected command every box starts checked, otherwise only the
 * box of that same instance. OK with nothing checked shows a notice and keeps the window open.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// Auswahl der zu exportierenden externen Befehle per Checkbox-Liste.
    /// </summary>
    public partial class ExternalCommandExportWindow : Window
    {
        /// <summary>
        /// Pairs each box with its command in input order, so OK and SetAll can map boxes back to
        /// commands.
        /// </summary>
        private readonly List<(CheckBox Box, ExternalCommand Command)> _entries =
            new List<(CheckBox, ExternalCommand)>();

        /// <summary>Designer-Konstruktor; in der Anwendung wird der andere genutzt.</summary>
        public ExternalCommandExportWindow()
        {
            InitializeComponent();
        }

        public ExternalCommandExportWindow(IReadOnlyList<ExternalCommand> commands, ExternalCommand preselect) : this()
        {
            UiText.Apply(this);
            foreach (var command in commands)
            {
                // Matches by instance, so an equal but separate command object stays unchecked.
                var box = new CheckBox { Content = command.Name, IsChecked = preselect == null || ReferenceEquals(preselect, command) };
                CommandPanel.Children.Add(box);
                _entries.Add((box, command));
            }

            AllButton.Click += (_, _) => SetAll(true);
            NoneButton.Click += (_, _) => SetAll(false);
            OkButton.Click += async (_, _) =>
            {
                // IsChecked is nullable, so comparing with true also skips indeterminate boxes.
                var selected = _entries.Where(e => e.Box.IsChecked == true).Select(e => e.Command).ToList();
                if (selected.Count == 0)
                {
                    await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte mindestens einen Befehl auswählen."));
                    return;
                }

                Close(selected);
            };
            CancelButton.Click += (_, _) => Close(null);
        }

        private void SetAll(bool check)
        {
            foreach (var (box, _) in _entries)
            {
                box.IsChecked = check;
            }
        }
    }
}
