/*
 * Edits a list of meeting types in a grid and hands back the edited list on OK, or null on Cancel.
 * The constructor builds one row per given type while _filling is set, then appends a trailing
 * empty row. Each row calls EnsureNewRow when it changes, so typing into the last row adds a fresh
 * empty one. A single handler on the list catches the delete clicks of all rows. OkAsync checks
 * rows in order and stops at the first invalid one, showing a message and focusing the offending
 * field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// The meeting type window: a grid of name, location (list with free text), online kind, duration and
    /// before/after minutes per row; an empty row at the end adds another. OK hands the rows back as
    /// <see cref="MeetingType"/>.
    /// </summary>
    public partial class MeetingTypesWindow : Window
    {
        /// <summary>
        /// Upper bound shared by the duration, before and after checks in Minutes.
        /// </summary>
        private const int MaxMinutes = 480;

        private readonly ObservableCollection<MeetingTypeRow> _rows = new();
        private readonly List<string> _locations = new();
        private readonly List<OnlineChoice> _kinds = OnlineChoice.All();
        /// <summary>
        /// Set while the constructor fills rows, so EnsureNewRow cannot append an empty row between
        /// the existing ones.
        /// </summary>
        private bool _filling;

        public MeetingTypesWindow()
        {
            InitializeComponent();
        }

        public MeetingTypesWindow(IEnumerable<MeetingType> types, IEnumerable<string> locations) : this()
        {
            UiText.Apply(this);
            // Assigned before any row is built, because NewRow hands this list to each row.
            _locations = locations.ToList();
            _filling = true;
            foreach (var type in types)
            {
                var row = NewRow(type.Id);
                row.Name = type.Name;
                row.Location = type.Location;
                row.Kind = OnlineChoice.Find(_kinds, type.Online);
                // A duration of zero or less shows as an empty cell, which Minutes reads back as
                // 0.
                row.Duration = type.DurationMinutes > 0 ? type.DurationMinutes.ToString(CultureInfo.CurrentCulture) : "";
                row.Before = type.BeforeMinutes.ToString(CultureInfo.CurrentCulture);
                row.After = type.AfterMinutes.ToString(CultureInfo.CurrentCulture);
                _rows.Add(row);
            }
            _filling = false;
            EnsureNewRow();

            RowList.ItemsSource = _rows;
            // The click source may be an element inside the button, so FindButton walks up to the
            // button itself, and its Tag picks out the delete button. Because the last argument is
            // false, clicks already marked handled are ignored.
            RowList.AddHandler(Button.ClickEvent, (_, e) =>
            {
                if (e.Source is Control control && control.DataContext is MeetingTypeRow row && FindButton(control) is { } button
                    && button.Tag as string == "delete")
                {
                    _rows.Remove(row);
                    // Restores the trailing empty row if the removed row was the last filled one,
                    // and recomputes which rows may be deleted.
                    EnsureNewRow();
                }
            }, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, false);

            OkButton.Click += async (_, _) => await OkAsync();
            CancelButton.Click += (_, _) => Close(null);
        }

        /// <summary>the row's own button, not just something near the click</summary>
        private static Button? FindButton(Control control)
            => control as Button ?? control.FindAncestorOfType<Button>();

        private MeetingTypeRow NewRow(string? id)
        {
            // The callback lets every row trigger EnsureNewRow on its own; its argument is
            // ignored.
            return new MeetingTypeRow(_locations, _kinds, _ => EnsureNewRow()) { Id = id };
        }

        /// <summary>there's always one empty row at the end to add another one</summary>
        private void EnsureNewRow()
        {
            if (_filling)
                return;
            // A row is added only when the list is empty or the last row has content, so one call
            // appends at most one row.
            if (_rows.Count == 0 || !_rows[^1].IsEmpty)
                _rows.Add(NewRow(null));
            for (var i = 0; i < _rows.Count; i++)
                _rows[i].CanDelete = i < _rows.Count - 1;   // the trailing empty row can only grow
        }

        private async Task OkAsync()
        {
            var result = new List<MeetingType>();
            foreach (var row in _rows)
            {
                // Empty rows, including the trailing one, are skipped rather than rejected.
                if (row.IsEmpty)
                    continue;
                var name = row.Name.Trim();
                var location = row.Location.Trim();
                var durationText = row.Duration.Trim();
                var beforeText = row.Before.Trim();
                var afterText = row.After.Trim();

                if (name.Length == 0)
                { await InvalidAsync(row, "name", L.T("Bitte jedem Termintyp einen Namen geben.")); return; }
                // Compares only against rows accepted so far, ignoring case in the current
                // culture; for example, "Call" after "call" is rejected.
                if (result.Any(t => string.Equals(t.Name, name, StringComparison.CurrentCultureIgnoreCase)))
                { await InvalidAsync(row, "name", L.T("Den Termintyp „{0}“ gibt es schon.", name)); return; }
                // An empty duration parses as 0 and passes, but any value from 1 to 14 is refused:
                // 10 fails, while 15 and 480 pass.
                if (!Minutes(durationText, out var duration) || duration > 0 && duration < 15)
                { await InvalidAsync(row, "duration", L.T("Die Dauer bitte leer lassen oder in Minuten angeben (15 bis {0}).", MaxMinutes)); return; }
                if (!Minutes(beforeText, out var before))
                { await InvalidAsync(row, "before", L.T("Die Vorbereitung bitte in Minuten angeben (0 bis {0}).", MaxMinutes)); return; }
                if (!Minutes(afterText, out var after))
                { await InvalidAsync(row, "after", L.T("Die Nachbereitung bitte in Minuten angeben (0 bis {0}).", MaxMinutes)); return; }

                // Rows loaded from an existing type keep their id; new rows get a fresh GUID in
                // "N" format, without dashes.
                result.Add(new MeetingType
                {
                    Id = row.Id ?? Guid.NewGuid().ToString("N"),
                    Name = name,
                    Location = location,
                    Online = row.Kind.Provider,
                    DurationMinutes = duration,
                    BeforeMinutes = before,
                    AfterMinutes = after
                });
            }
            Close(result);
        }

        /// <summary>leer zählt als null; sonst eine ganze Zahl in den erlaubten Grenzen</summary>
        private static bool Minutes(string text, out int minutes)
        {
            minutes = 0;
            // Empty text returns true with 0. "-5" and "500" parse but fail the range check, and
            // text that does not parse returns false.
            return text.Length == 0 || int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out minutes) && minutes >= 0 && minutes <= MaxMinutes;
        }

        private async Task InvalidAsync(MeetingTypeRow row, string field, string text)
        {
            await Dialogs.InfoAsync(this, Title ?? L.T("Termintypen"), text);
            // Finds the row's container and its first descendant whose Tag names the field; if no
            // container is realized for the row, nothing gets focused.
            var container = RowList.ContainerFromIndex(_rows.IndexOf(row));
            var target = (container as Visual)?.GetVisualDescendants().OfType<Control>().FirstOrDefault(c => c.Tag as string == field);
            // Focus is posted to the dispatcher rather than set directly, so it runs on a later UI
            // pass.
            if (target is not null)
                Dispatcher.UIThread.Post(() => target.Focus());
        }
    }
}
