/*
 * Builds a dialog with one grid row per mailbox, where the user picks a per-mailbox mark-read
 * override. On OK it returns a key-to-option dictionary; on Cancel it returns null. The
 * constructor fills the grid and records each row's key and controls in _rows, and Result later
 * reads those controls back. Overrides whose keys are not among the given mailboxes go into _kept
 * and are returned unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    public partial class MarkReadMailboxesWindow : Window
    {
        /// <summary>
        /// Filled in constructor order; Result reads the current selections from these controls
        /// when OK is clicked.
        /// </summary>
        private readonly List<(string Key, ComboBox Mode, NumericUpDown Seconds)> _rows = [];
        /// <summary>
        /// Holds overrides for keys absent from the mailbox list; Result starts from a copy of it.
        /// </summary>
        private readonly Dictionary<string, int> _kept = [];

        /// <summary>Designer-/Loader-Konstruktor.</summary>
        public MarkReadMailboxesWindow() => InitializeComponent();

        public MarkReadMailboxesWindow(IEnumerable<(string Key, string Name)> mailboxes,
            IReadOnlyDictionary<string, int> overrides) : this()
        {
            UiText.Apply(this);

            // Index 0 is the "as generally set" entry, so each AppOptions choice sits one index
            // higher than its number; the +1 below and the -1 in Result undo this shift.
            List<string> choices = [L.T("Wie allgemein eingestellt"), .. AppOptions.MarkReadChoiceTexts()];
            // Materialized because the list is searched again when looking for overrides without a
            // mailbox.
            var list = mailboxes.ToList();
            foreach ((string key, string name) in list)
            {
                bool have = overrides.TryGetValue(key, out int o);
                // The new row's index equals the row count before adding, so each mailbox gets the
                // next row.
                int row = MailboxGrid.RowDefinitions.Count;
                MailboxGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

                // Lange Bezeichner mit "..." kuerzen.
                var label = new TextBlock
                {
                    Text = name,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis
                };
                var mode = new ComboBox
                {
                    ItemsSource = choices,
                    SelectedIndex = have ? AppOptions.MarkReadChoice(o) + 1 : 0,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                    Margin = new Avalonia.Thickness(8, 3, 0, 3)
                };
                // Without an override the field starts at 3, within the range 1 to 300.
                var seconds = new NumericUpDown
                {
                    Minimum = 1, Maximum = 300,
                    Value = have ? AppOptions.MarkReadSecondsOf(o) : 3,
                    FormatString = "0", Width = 110,
                    Margin = new Avalonia.Thickness(8, 3, 6, 3)
                };
                var unit = new TextBlock
                {
                    Text = L.T("Sekunden"),
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                };

                // Seconds and unit are enabled only at index 1, the first choice after the default
                // entry; the direct call sets the initial state.
                void Sync() => seconds.IsEnabled = unit.IsEnabled = mode.SelectedIndex == 1;
                mode.SelectionChanged += (_, _) => Sync();
                Sync();

                // Columns 0 to 3 hold name, mode, seconds and unit.
                foreach ((Avalonia.Controls.Control c, int col) in new (Avalonia.Controls.Control, int)[] { (label, 0), (mode, 1), (seconds, 2), (unit, 3) })
                {
                    Grid.SetRow(c, row);
                    Grid.SetColumn(c, col);
                    MailboxGrid.Children.Add(c);
                }

                _rows.Add((key, mode, seconds));
            }

            // Ausserdem eingestellte Postfaecher, die es aktuell nicht (mehr) gibt: UNVERAENDERT
            // zeigen und beim OK zurueckgeben. Sonst gingen sie fuer diesen User verloren und er
            // haette sie nicht einmal mehr sehen oder aendern koennen.
            foreach (var p in overrides.Where(p => !list.Any(m => m.Key == p.Key)))
                _kept[p.Key] = p.Value;

            // Result runs at click time, so the latest selections are used.
            OkButton.Click += (_, _) => Close(Result());
            CancelButton.Click += (_, _) => Close(null);
        }

        /// <summary>Gewaehlte Uebersteuerungen (Schluessel -> Option), ohne „Wie allgemein
        /// eingestellt". Postfaecher, die es nicht (mehr) gibt, bleiben unveraendert erhalten.</summary>
        private Dictionary<string, int> Result()
        {
            // Visible keys never occur in _kept, so rows only add entries.
            var result = new Dictionary<string, int>(_kept);
            foreach ((string key, ComboBox mode, NumericUpDown seconds) in _rows)
            {
                // Index 0 means no override, so that mailbox is left out; index 2 passes choice 1,
                // and an empty seconds value falls back to 3.
                if (mode.SelectedIndex > 0)
                    result[key] = AppOptions.MarkReadValue(mode.SelectedIndex - 1,
                        (int)(seconds.Value ?? 3));
            }
            return result;
        }
    }
}
