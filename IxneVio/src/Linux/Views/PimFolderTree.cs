/*
 * Provides the pieces shared by the PIM side panels and menus: a checkable, expandable tree entry,
 * colour helpers that turn argb ints and names into brushes, a refresher that reloads a view when
 * session changes arrive, and a category flyout with its toggle logic. The refresher listens to
 * session.Changes, funnels every trigger through one 300 ms timer and defers the reload while its
 * view is hidden. The category menu builds its items from session.Items and passes each click back
 * through a callback supplied by the caller.
 */
using Avalonia;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using FluentIcons.Common;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// One node of a folder tree. Header entries render semibold. Children holds the sub-entries, and
/// each entry may carry an optional FolderItem, a swatch brush and a check box.
/// </summary>
public sealed class PimFolderEntry : Observable
{
    public PimFolderEntry(string key, string title, Symbol icon,
        FolderItem? folder = null, bool header = false)
    {
        Key = key;
        Title = title;
        Icon = icon;
        Folder = folder;
        IsHeader = header;
    }

    public string Key { get; }
    public string Title { get; }
    public Symbol Icon { get; }
    public FolderItem? Folder { get; }
    public bool IsHeader { get; }
    public FontWeight Weight => IsHeader ? FontWeight.SemiBold : FontWeight.Normal;

    public IBrush? Swatch { get; init; }
    public bool HasSwatch => Swatch is not null;

    public bool HasCheck { get; init; }

    private bool _isChecked;

    public event EventHandler? CheckedChanged;
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // The equality check comes before Set, so CheckedChanged fires only on a real change
            // and only after the new value is stored.
            if (_isChecked == value) return;
            Set(ref _isChecked, value);
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Setzt das Häkchen, ohne <see cref="CheckedChanged"/> auszulösen.</summary>
    public void InitChecked(bool value)
    {
        // Writes the field directly and calls Raise, so bound views update but CheckedChanged
        // listeners do not react to the initial state.
        _isChecked = value;
        Raise(nameof(IsChecked));
    }

    private string _count = "";
    public string Count { get => _count; set => Set(ref _count, value); }

    /// <summary>
    /// New entries start expanded.
    /// </summary>
    private bool _isExpanded = true;
    public bool IsExpanded { get => _isExpanded; set => Set(ref _isExpanded, value); }

    public ObservableCollection<PimFolderEntry> Children { get; } = new();

    /// <summary>
    /// This is a pre-order walk: the entry itself comes first, then each child's subtree in
    /// Children order. For a root with children A (which has child A1) and B, the sequence is root,
    /// A, A1, B.
    /// </summary>
    public IEnumerable<PimFolderEntry> SelfAndDescendants()
        => Children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
}

/// <summary>Farben (argb-Ints) auf der Desktop-Seite als Pinsel und Namensfarben.</summary>
public static class Colors2
{
    /// <summary>
    /// The cast keeps the int's bits, so the highest byte becomes alpha and negative ints with full
    /// alpha still map correctly.
    /// </summary>
    public static Avalonia.Media.Color FromArgb(int argb)
        => Color.FromUInt32((uint)argb);

    /// <summary>
    /// An argb of 0 means the item has no colour of its own and falls back to
    /// CalendarLayout.Accent.
    /// </summary>
    public static IBrush Brush(int argb)
        => new SolidColorBrush(FromArgb(argb == 0 ? CalendarLayout.Accent : argb));

    public static IBrush Brush(string hex) => new SolidColorBrush(Color.Parse(hex));

    /// <summary>Farbton aufhellen.</summary>
    public static Avalonia.Media.Color Light(Avalonia.Media.Color c, double amount)
        => Color.FromRgb(
            (byte)(c.R + (255 - c.R) * amount),
            (byte)(c.G + (255 - c.G) * amount),
            (byte)(c.B + (255 - c.B) * amount));

    /// <summary>
    /// Scales each channel toward black and drops alpha. With amount 0.25, a red of 200 becomes
    /// 150. Amounts between 0 and 1 keep the results in byte range.
    /// </summary>
    public static Avalonia.Media.Color Dark(Avalonia.Media.Color c, double amount)
        => Color.FromRgb(
            (byte)(c.R * (1 - amount)),
            (byte)(c.G * (1 - amount)),
            (byte)(c.B * (1 - amount)));

    /// <summary>Für Namen (Kategorie, Ordner) ohne eigene Farbe: eine
    /// feste, aus dem Namen berechnete Palettenfarbe.</summary>
    public static Avalonia.Media.Color ForName(string key)
    {
        // Ten fixed colours; the same name always maps to the same entry.
        string[] palette =
        {
            "#00786E", "#C47800", "#5668AA", "#A04878", "#3A803C",
            "#AA5032", "#286E96", "#78603C", "#6E50A0", "#006058",
        };
        unchecked
        {
            // The hash starts at 17 and multiplies by 31 per upper-cased character, so names that
            // differ only in case share a colour, and unchecked lets it wrap on overflow. Example:
            // "a" gives 17*31+65 = 592, and 592 % 10 = 2, which selects the third colour. A null
            // key hashes as empty: 17 % 10 = 7.
            var h = 17;
            foreach (var ch in key ?? string.Empty)
                h = h * 31 + char.ToUpperInvariant(ch);
            // Masking the sign bit keeps the index non-negative after the hash wraps around.
            return Color.Parse(palette[(h & 0x7fffffff) % palette.Length]);
        }
    }
}

/// <summary>Lädt einen Bereich entprellt neu, sobald sich Ordner, Konten,
/// Kategorien oder für den Bereich relevante Einträge ändern; ist der Bereich
/// gerade nicht sichtbar, wird er beim nächsten Sichtbarwerden nachgeladen.</summary>
public sealed class ModuleRefresher
{
    /// <summary>
    /// Its visibility decides whether a reload runs now or is deferred.
    /// </summary>
    private readonly Avalonia.Controls.Control _view;
    private readonly Func<Task> _reload;
    /// <summary>
    /// Debounce timer: each Request restarts it, so a burst of changes leads to one reload 300 ms
    /// after the last one.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(300) };
    /// <summary>
    /// Gets an interval only when the account settings provide one; otherwise it never starts.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer _periodic = new();
    /// <summary>
    /// Set when a reload was due while the view was hidden.
    /// </summary>
    private bool _stale;

    public ModuleRefresher(
        Avalonia.Controls.Control view,
        ProfileSession session,
        Func<ChangeEntry, bool> relevant,
        Func<Task> reload)
    {
        _view = view;
        _reload = reload;

        _timer.Tick += async (_, _) =>
        {
            // Stopping first makes the tick one-shot until the next Request.
            _timer.Stop();
            await RunAsync();
        };

        // Periodic ticks go through Request, so they share the debounce with change-driven
        // reloads.
        _periodic.Tick += (_, _) => Request();

        session.Changes.Changed += (_, changes) =>
        {
            // Folder, account and category changes and resets always trigger a reload; other
            // entries trigger one only when the caller's relevant predicate accepts them.
            if (changes.Any(c => c.Collection is "folders" or "accounts" or "categories"
                                 || c.Kind == ChangeKind.Reset
                                 || relevant(c)))
            {
                Request();
            }
        };

        // Ein veralteter Bereich lädt nach, sobald er wieder sichtbar wird.
        view.PropertyChanged += async (_, e) =>
        {
            if (e.Property == Avalonia.Visual.IsVisibleProperty && view.IsVisible && _stale)
                await RunAsync();
        };

        // Started without awaiting; failures while reading accounts are logged inside.
        StartPeriodicAsync(session);
    }

    private async Task StartPeriodicAsync(ProfileSession session)
    {
        try
        {
            var accounts = await session.Accounts.GetAllAsync();
            if (PimFolders.RefreshMinutes(accounts) is { } minutes)
            {
                // Intervals under one minute are raised to one minute.
                _periodic.Interval = TimeSpan.FromMinutes(Math.Max(1, minutes));
                _periodic.Start();
            }
        }
        catch (Exception ex)
        {
            Log.Error("Regelmäßiges Neuladen", ex);
        }
    }

    public void Request()
    {
        _timer.Stop();
        _timer.Start();
    }

    private async Task RunAsync()
    {
        // A hidden view is not reloaded now; the visibility handler runs the reload when the view
        // is shown.
        if (!_view.IsVisible)
        {
            _stale = true;
            return;
        }

        // Cleared before the reload, so a failed reload is not repeated on the next show; its
        // exception is only logged.
        _stale = false;
        try
        {
            await _reload();
        }
        catch (Exception ex)

        {
            Log.Error("Bereich neu laden", ex);
        }
    }
}

/// <summary>Kategorien-Menü: Liste der Kategorien mit Häkchen je nach Belegung,
/// darunter „Alle Kategorien entfernen“.</summary>
public static class CategoryMenu
{
    public static async Task<MenuFlyout> BuildAsync(
        ProfileSession session,
        IReadOnlyCollection<string> current,
        Func<string?, Task> toggle)
    {
        var categories = await session.Items.GetCategoriesAsync();
        // Known categories come first, ordered by SortOrder and then by Name.
        var names = categories.OrderBy(c => c.SortOrder).ThenBy(c => c.Name)
            .Select(c => c.Name).ToList();
        // Auch eine Kategorie, die es in der Kategorienliste nicht (mehr)
        // gibt, soll sich entfernen lassen.
        names.AddRange(current.Where(n => !names.Contains(n, StringComparer.OrdinalIgnoreCase)));

        var flyout = new MenuFlyout();
        foreach (var name in names)
        {
            // The lookup is case-insensitive. Unknown names and colour 0 get a gray icon here
            // rather than the accent that Colors2.Brush would use.
            var color = categories.FirstOrDefault(
                c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Color ?? 0;
            var item = new MenuItem { Header = name };
            item.Icon = new Border
            {
                Width = 12, Height = 12, CornerRadius = new CornerRadius(3),
                Background = color == 0 ? Brushes.Gray : Colors2.Brush(color),
            };
            item.ToggleType = MenuItemToggleType.CheckBox;
            // Assigned categories are compared case-insensitively, so "work" checks the "Work"
            // item.
            item.IsChecked = current.Contains(name, StringComparer.OrdinalIgnoreCase);
            var captured = name;
            // Each item's click passes its own name to toggle; only the clear item passes null.
            item.Click += async (_, _) => await toggle(captured);
            flyout.Items.Add(item);
        }
        // names also contains the assigned categories, so it is empty only when no categories
        // exist and none are assigned.
        if (names.Count == 0)
        {
            flyout.Items.Add(new MenuItem { Header = WelnoTix.Localization.L.T("(keine Kategorien vorhanden)"), IsEnabled = false });
        }
        else
        {
            flyout.Items.Add(new Separator());
            // Disabled when nothing is assigned.
            var clear = new MenuItem { Header = WelnoTix.Localization.L.T("Alle Kategorien entfernen"), IsEnabled = current.Count > 0 };
            clear.Click += async (_, _) => await toggle(null);
            flyout.Items.Add(clear);
        }
        return flyout;
    }

    /// <summary>Hinzufügen, wenn die Kategorie fehlt, entfernen, wenn sie da ist;
    /// ohne Namen werden alle Kategorien entfernt.</summary>
    public static List<string> Toggle(IEnumerable<string> current, string? name)
    {
        // A null name clears everything, matching the clear item's toggle(null).
        if (name is null) return new List<string>();
        var result = current.ToList();
        // Removes every case-insensitive match, duplicates included, and appends the name only
        // when nothing was removed. Example: ["Work","Home"] with "work" gives ["Home"]; with
        // "Travel" it gives ["Work","Home","Travel"].
        if (result.RemoveAll(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)) == 0)
            result.Add(name);
        return result;
    }

    /// <summary>Bis zu fünf Farbpunkte für die Kategorien eines Eintrags,
    /// Kategorien ohne Farbe erscheinen grau.</summary>
    public static IEnumerable<IBrush> Dots(
        IEnumerable<string> names, IReadOnlyList<CategoryItem> categories)
        => names
            .Select(n => categories.FirstOrDefault(
                c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase)))
            .Select(c => c?.Color ?? 0)
            .Select(c => c == 0 ? (IBrush)new SolidColorBrush(Color.FromRgb(150, 156, 158))
                                : Colors2.Brush(c))
            .Take(5);
}
