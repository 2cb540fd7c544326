/*
 * Builds the categorize submenu for a selection of messages and applies category changes to each
 * of them. FillCategoryMenuAsync rebuilds the menu from the mailbox categories on every call. Each
 * entry's click handler captures the item list and the checked state at build time.
 * SetCategoryAsync and ClearCategoriesAsync write each item's categories through Session.Mail, set
 * a status line and reload the list with the selection kept. Errors are shown through RunAsync.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using Task = System.Threading.Tasks.Task;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow
{
    /// <summary>Füllt das Kategorien-Untermenü mit den vorhandenen Kategorien des Postfachs.</summary>
    private async Task FillCategoryMenuAsync(IReadOnlyList<MailItem> items)
    {
        // Clearing first keeps entries from earlier openings from piling up. If loading fails, the
        // menu stays empty and the error is only logged.
        MenuCategorize.Items.Clear();
        List<CategoryItem> categories;
        try { categories = (await Session.Items.GetCategoriesAsync()).OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ToList(); }
        catch (Exception ex) { Log.Error("Kategorien laden", ex); return; }

        // Ob die Kategorie bereits bei allen Auswahl-Elementen aktiv ist – eine Nachricht allein
        // darf nicht den alten Zustand bei den übrigen Elementen einer Auswahl überschreiben.
        foreach (var category in categories)
        {
            var name = category.Name;
            // An entry is checked only if every item has the category, and a click adds it when
            // unchecked and removes it when checked. Example: three items, two tagged "Work",
            // leave it unchecked, so a click adds it to all three.
            bool assigned = items.All(i => i.Categories.Contains(name));
            // A default color is drawn as a gray swatch.
            var entry = new MenuItem
            {
                Header = name,
                ToggleType = MenuItemToggleType.CheckBox,
                IsChecked = assigned,
                Icon = new Border
                {
                    Width = 12, Height = 12, CornerRadius = new CornerRadius(3),
                    Background = category.Color != default ? Colors2.Brush(category.Color) : Brushes.Gray
                }
            };
            entry.Click += async (_, _) => await SetCategoryAsync(items, name, add: !assigned);
            MenuCategorize.Items.Add(entry);
        }
        // A disabled placeholder keeps the submenu from looking broken when no categories exist.
        if (categories.Count == 0)
        {
            MenuCategorize.Items.Add(new MenuItem { Header = L.T("(keine Kategorien vorhanden)"), IsEnabled = false });
        }
        MenuCategorize.Items.Add(new Separator());
        // Enabled only if at least one item has a category.
        var clear = new MenuItem
        {
            Header = L.T("Alle Kategorien entfernen"),
            IsEnabled = items.Any(i => i.Categories.Count > 0)
        };
        clear.Click += async (_, _) => await ClearCategoriesAsync(items);
        MenuCategorize.Items.Add(clear);

        var manage = new MenuItem { Header = L.T("Kategorien…") };
        manage.Click += async (_, _) => await new CategoriesWindow(Session).ShowDialog(this);
        MenuCategorize.Items.Add(manage);
    }

    private Task SetCategoryAsync(IReadOnlyList<MailItem> items, string name, bool add)
        => RunAsync(L.T("Kategorisieren"), async () =>
        {
            foreach (var item in items)
            {
                // Any existing entry is dropped case-insensitively before the name is added, so
                // none is doubled. Example: ["Work","Private"] with "work" added gives
                // ["Private","work"].
                var categories = item.Categories.Where(c => !c.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
                if (add) categories.Add(name);
                // One call per item. If one fails, earlier items keep their change, and RunAsync
                // reports the error and reloads.
                await Session.Mail.SetCategoriesAsync(item, categories);
            }
            StatusText.Text = add
                ? L.T("„{0}“ auf {1} Nachrichten angewendet.", name, items.Count)
                : L.T("„{0}“ von {1} Nachrichten entfernt.", name, items.Count);
            await ReloadMessagesAsync(keepSelection: true);
        });

    /// <summary>Entfernt alle Kategorien der ausgewählten Nachrichten.</summary>
    private Task ClearCategoriesAsync(IReadOnlyList<MailItem> items)
        => RunAsync(L.T("Kategorisieren"), async () =>
        {
            foreach (var item in items)
                await Session.Mail.SetCategoriesAsync(item, new List<string>());
            StatusText.Text = L.T("Kategorien von {0} Nachrichten entfernt.", items.Count);
            await ReloadMessagesAsync(keepSelection: true);
        });
}
