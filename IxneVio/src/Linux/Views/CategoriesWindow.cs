using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Kategorien verwalten: anlegen, umbenennen (in allen Elementen), Farbe, löschen, Reihenfolge.</summary>
public sealed class CategoriesWindow : Window
{
    /// <summary>
    /// Null only when built with the parameterless constructor, which every action below checks for
    /// and then skips.
    /// </summary>
    private readonly ProfileSession? _session;
    private readonly ListBox _list = new();
    /// <summary>
    /// Sorted by SortOrder, then by Name. NameExists, the palette choice and the moves all read
    /// this list.
    /// </summary>
    private List<CategoryItem> _categories = new();

    public CategoriesWindow()
    {
        Title = L.T("Kategorien");
        Width = 420;
        Height = 420;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // A missing item falls back to colour 0, which as ARGB is fully transparent.
        _list.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<CategoryItem>((category, _) => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new Rectangle { Width = 14, Height = 14, RadiusX = 3, RadiusY = 3, Fill = new SolidColorBrush(Color.FromUInt32(unchecked((uint)(category?.Color ?? 0)))) },
                new TextBlock { Text = category?.Name ?? string.Empty }
            }
        });
        var buttons = new StackPanel { Spacing = 6, Margin = new Thickness(10, 0, 0, 0), MinWidth = 110 };
        Button Add(string text, Func<Task> action)
        {
            var button = new Button { Content = L.T(text), HorizontalAlignment = HorizontalAlignment.Stretch };
            // Every action that saves wraps its work in RunAsync, so a failed save opens an error
            // dialog.
            button.Click += async (_, _) => await action();
            buttons.Children.Add(button);
            return button;
        }
        Add("Neu…", NewAsync);
        Add("Umbenennen…", RenameAsync);
        // The colour picker needs the button as its anchor, so its action does nothing and the
        // real handler is attached next.
        var colorButton = Add("Farbe…", () => Task.CompletedTask);
        colorButton.Click += (_, _) => PickColor(colorButton);
        Add("Löschen", DeleteAsync);
        Add("Nach oben", () => MoveAsync(-1));
        Add("Nach unten", () => MoveAsync(1));
        var close = new Button { Content = L.T("Schließen"), IsCancel = true, HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 12, 0, 0) };
        close.Click += (_, _) => Close();
        buttons.Children.Add(close);
        var root = new DockPanel { Margin = new Thickness(12) };
        DockPanel.SetDock(buttons, Dock.Right);
        root.Children.Add(buttons);
        root.Children.Add(_list);
        Content = root;
    }

    public CategoriesWindow(ProfileSession session) : this()
    {
        _session = session;
        // Loading waits for Opened, so the list is filled once the window is shown.
        Opened += async (_, _) => await ReloadAsync(null);
    }

    private CategoryItem? Selected => _list.SelectedItem as CategoryItem;

    private async Task ReloadAsync(string? selectId)
    {
        if (_session is null) return;
        _categories = (await _session.Items.GetCategoriesAsync()).OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ToList();
        _list.ItemsSource = _categories;
        // Keeps the wanted item selected by Id, else selects the first. An empty list leaves
        // nothing selected.
        _list.SelectedItem = _categories.FirstOrDefault(c => c.Id == selectId) ?? _categories.FirstOrDefault();
    }

    /// <summary>
    /// Comparison uses the current culture and ignores case. Excluding the renamed item lets a
    /// rename change only the case.
    /// </summary>
    private bool NameExists(string name, CategoryItem? except)
        => _categories.Any(c => c != except && string.Equals(c.Name, name, StringComparison.CurrentCultureIgnoreCase));

    private async Task RunAsync(string title, Func<Task> action)
    {
        try { await action(); }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, title, ex); }
    }

    private async Task NewAsync()
    {
        if (_session is null) return;
        var name = (await Dialogs.InputAsync(this, L.T("Neue Kategorie"), L.T("Name der Kategorie:")))?.Trim();
        if (string.IsNullOrEmpty(name)) return;
        if (NameExists(name, null))
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Die Kategorie „{0}“ gibt es bereits.", name));
            return;
        }
        // The first palette colour not yet used, else one by position.
        var used = _categories.Select(c => c.Color).ToHashSet();
        // When every palette colour is taken, the position decides. With 5 colours and 7
        // categories the index is 7 % 5 = 2.
        var palette = ItemService.DefaultCategories.Select(c => c.Color).ToList();
        var category = new CategoryItem
        {
            Name = name,
            Color = palette.FirstOrDefault(c => !used.Contains(c), palette[_categories.Count % palette.Count]),
            SortOrder = _categories.Select(c => c.SortOrder + 1).DefaultIfEmpty(0).Max()
        };
        await RunAsync(L.T("Kategorie anlegen"), async () =>
        {
            await _session.Items.SaveCategoryAsync(category);
            await ReloadAsync(category.Id);
        });
    }

    private async Task RenameAsync()
    {
        if (_session is null || Selected is not { } category) return;
        var name = (await Dialogs.InputAsync(this, L.T("Kategorie umbenennen"),
            L.T("Neuer Name für „{0}“ (wird in allen Elementen mitgeändert):", category.Name), category.Name))?.Trim();
        if (string.IsNullOrEmpty(name) || name == category.Name) return;
        if (NameExists(name, category))
        {
            await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Die Kategorie „{0}“ gibt es bereits.", name));
            return;
        }
        await RunAsync(L.T("Kategorie umbenennen"), async () =>
        {
            await _session.Items.RenameCategoryAsync(category, name);
            await ReloadAsync(category.Id);
        });
    }

    private void PickColor(Control anchor)
    {
        if (_session is null || Selected is not { } category) return;
        ColorChoice.Show(anchor, this, category.Color, L.T("Keine Farbe"), async color =>
        {
            // The colour is set on the listed item before saving. The reload afterwards replaces
            // the list.
            category.Color = color;
            category.ModifiedUtc = DateTime.UtcNow;
            await RunAsync(L.T("Kategorie ändern"), async () =>
            {
                await _session.Items.SaveCategoryAsync(category);
                await ReloadAsync(category.Id);
            });
        });
    }

    private async Task DeleteAsync()
    {
        if (_session is null || Selected is not { } category) return;
        if (!await Dialogs.ConfirmAsync(this, L.T("Kategorie löschen"),
                L.T("Kategorie „{0}“ löschen?{1}{2}", category.Name, Environment.NewLine, Environment.NewLine)
                + L.T("Elemente, denen die Kategorie zugewiesen ist, bleiben unverändert.")))
            return;
        // After deleting, the next item is selected, else the previous one. Deleting the only item
        // leaves nothing selected.
        int index = _categories.IndexOf(category);
        var next = _categories.ElementAtOrDefault(index + 1) ?? _categories.ElementAtOrDefault(index - 1);
        await RunAsync(L.T("Kategorie löschen"), async () =>
        {
            await _session.Items.DeleteCategoryAsync(category);
            await ReloadAsync(next?.Id);
        });
    }

    private async Task MoveAsync(int direction)
    {
        if (_session is null || Selected is not { } category) return;
        // A copy is reordered, so the shown list only changes through the reload.
        var ordered = _categories.ToList();
        int index = ordered.IndexOf(category);
        int target = index + direction;
        // Moving the first item up or the last item down does nothing.
        if (index < 0 || target < 0 || target >= ordered.Count) return;
        (ordered[index], ordered[target]) = (ordered[target], ordered[index]);
        await RunAsync(L.T("Kategorie verschieben"), async () =>
        {
            // Renumbers every item to its position and saves only the changed ones. Orders 0, 1, 5
            // with the third moved up become A 0 (unchanged), C 1, B 2.
            for (int i = 0; i < ordered.Count; i++)
            {
                if (ordered[i].SortOrder == i) continue;
                ordered[i].SortOrder = i;
                ordered[i].ModifiedUtc = DateTime.UtcNow;
                await _session.Items.SaveCategoryAsync(ordered[i]);
            }
            await ReloadAsync(category.Id);
        });
    }
}
