/*
 * Builds the task view's due-date menu and custom date picker, sets the view up from a profile
 * session, and builds the tile template for task rows. The preset menu items and the picker both
 * hand the chosen date to SetDueAsync. InitializeAsync stores the session and owner, loads options
 * before applying them to the folder scope and completed-tasks controls, then registers a
 * refresher and does the first reload.
 */
using System;
using System.Linq;
using Avalonia;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio;
namespace WelnoTix.MailClient.IxneVio.Linux.Views {
    public partial class TasksView : UserControl, IModuleView {
        /// <summary>
        /// Clearing first means rebuilding the same flyout replaces its items instead of appending
        /// duplicates.
        /// </summary>
        private void __build_flyout(MenuFlyout flyout) { flyout.Items.Clear();
                void Add(string text, DateTime? due, Symbol symbol) {
                    MenuItem mi = new MenuItem { Header = text };
                    mi.Icon = new SymbolIcon { Symbol = symbol, FontSize = 16 };
                    // Each item captures its own due value, so a click applies the date computed
                    // when the flyout was built.
                    mi.Click += async (a, b) => await SetDueAsync(due);
                    flyout.Items.Add(mi);
                }
                // Every preset is taken from the same moment and cut to midnight. AddMonths clamps
                // to the month's end, so January 31 plus one month becomes February 28 or 29.
                DateTime now = DateTime.Now;
                Add(L.T("Heute"), new DateTime(now.Year, now.Month, now.Day), Symbol.CalendarToday);
                Add(L.T("Morgen"), new DateTime(now.Year, now.Month, now.Day).AddDays(1), Symbol.CalendarDay);
                Add(L.T("Diese Woche (Freitag)"), DatePickerWindow.EndOfWeekFriday(now), Symbol.CalendarWorkWeek);
                Add(L.T("Nächste Woche (Freitag)"), DatePickerWindow.EndOfWeekFriday(now).AddDays(7), Symbol.CalendarWorkWeek);
                Add(L.T("In 2 Wochen"), new DateTime(now.Year, now.Month, now.Day).AddDays(14), Symbol.CalendarDay);
                Add(L.T("In einem Monat"), new DateTime(now.Year, now.Month, now.Day).AddMonths(1), Symbol.CalendarMonth);
        }
        private async void PickDue(object? s, RoutedEventArgs e) {
            // The picker opens on the first selected row's due date, or null when nothing is
            // selected.
            DateTime? current = SelectedRows.FirstOrDefault()?.DueDate;
            DateTime? picked = await DatePickerWindow.PickAsync(Owner, L.T("Fälligkeit festlegen"), current);
            // A cancelled picker returns null and leaves due dates unchanged.
            if (picked.HasValue) await SetDueAsync(picked.Value);
        }
        public async Task InitializeAsync(ProfileSession session, Window owner) {
            _session = session;
            _owner = owner;
            _options = await AppOptions.LoadAsync(session.Store);
            // Index 1 means all folders and index 0 the narrower scope.
            FolderScope.SelectedIndex = _options.TasksShowAllFolders ? 1 : 0;
            // _filling is raised only around this programmatic checkbox assignment.
            _filling = true;
            ShowDoneBox.IsChecked = _options.TasksShowCompleted;
            _filling = false;
            // Reloads on task changes, and on message changes only while the flagged entry is
            // selected.
            new ModuleRefresher(this, session,
                c => c.Collection == Collections.Tasks.Name || _selectedKey == FlaggedKey && c.Collection == Collections.Messages.Name,
                ReloadAsync);
            PropertyChanged += (_, e) => {
                // Each time the view becomes visible, it restores its status text in the main
                // window.
                if (e.Property == IsVisibleProperty && IsVisible) {
                    if (_owner is MainWindow main) main.SetStatus(_status);
                }
            };
            await ReloadAsync();
        }
        private static Control BuildTileTemplate() {
            var panel = new DockPanel();
            var caption = new TextBlock { Margin = new Thickness(8, 0, 0, 0) };
            // The caption is docked right and added first, so the title row fills the remaining
            // width and trims with an ellipsis.
            DockPanel.SetDock(caption, Dock.Right);
            caption.Bind(TextBlock.TextProperty, new Binding("Caption"));
            caption.Classes.Add("caption");
            panel.Children.Add(caption);
            var row = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            var icon = new SymbolIcon { FontSize = 16 };
            icon.Bind(SymbolIcon.SymbolProperty, new Binding("_tileIcon"));
            row.Children.Add(icon);
            var title = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            title.Bind(TextBlock.TextProperty, new Binding("_tileTitle"));
            title.Bind(TextBlock.FontWeightProperty, new Binding("_tileWeight"));
            row.Children.Add(title);
            panel.Children.Add(row);
            return panel;
        }
    }
}
