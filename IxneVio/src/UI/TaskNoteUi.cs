using System.Collections.Concurrent;
using System.Drawing.Drawing2D;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Gemeinsame UI-Bausteine für die Aufgaben- und die Notiz-Ansicht: Kategorie-Swatches und
/// -Menü, TreeNodes für Mailordner, Datumsanzeige/-vorgaben und die Suchfilter.
/// </summary>
internal static class TaskNoteUi
{
    /// <summary>Anzeigename eines Kontos: Name, sonst E-Mail-Adresse; die „Persönlichen Ordner“ haben keine.</summary>
    public static string AccountName(MailAccount account)
        => !string.IsNullOrWhiteSpace(account.Name)
            ? account.Name
            : account.Kind != AccountKind.Local
                ? account.EmailAddress
                : "Persönliche Ordner";

    /// <summary>Echte Konten alphabetisch, «Persönliche Ordner» zuletzt.</summary>
    public static List<MailAccount> SortAccounts(IEnumerable<MailAccount> accounts)
        => accounts
            .OrderBy(a => a.Kind == AccountKind.Local ? 1 : 0)
            .ThenBy(a => a.SortOrder)
            .ThenBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>Ordnerhierarchie als TreeNodes (Ordnername, Icon je nach TreeView).</summary>
    public static void AddFolderNodes(TreeNodeCollection target, IReadOnlyList<FolderItem> accountFolders,
        Func<FolderItem, string> text, string imageKey)
    {
        var ids = accountFolders.Select(f => f.Id).ToHashSet();
        // Folders whose parent is missing from this account's list are treated as roots, so they
        // still appear instead of being dropped.
        AddChildren(target, accountFolders, f => f.ParentId == null || !ids.Contains(f.ParentId), text, imageKey, 0);
    }

    private static void AddChildren(TreeNodeCollection target, IReadOnlyList<FolderItem> all,
        Func<FolderItem, bool> filter, Func<FolderItem, string> text, string imageKey, int depth)
    {
        // Stops recursion after 32 levels, which also bounds a parent cycle that would otherwise
        // recurse without end.
        if (depth > 32)
            return;
        foreach (var f in all.Where(filter).OrderBy(f => f.SortOrder).ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            // The "f:" prefix plus Id forms the key that FindNode searches for across the whole
            // tree.
            var node = new TreeNode(text(f)) { Tag = f, Name = "f:" + f.Id, ImageKey = imageKey, SelectedImageKey = imageKey };
            target.Add(node);
            // Copies the id into a local so the filter lambda for the child level compares against
            // this folder only.
            var id = f.Id;
            AddChildren(node.Nodes, all, x => x.ParentId == id, text, imageKey, depth + 1);
        }
    }

    /// <summary>Knoten anhand des Name-Schlüssels (leer oder unbekannt: null).</summary>
    public static TreeNode? FindNode(TreeView tree, string key)
        => string.IsNullOrEmpty(key) ? null : tree.Nodes.Find(key, true).FirstOrDefault();

    /// <summary>
    /// Keyed by ARGB value, so each distinct color is drawn once; entries are never removed or
    /// disposed.
    /// </summary>
    private static readonly ConcurrentDictionary<int, Bitmap> Swatches = new();

    /// <summary>Runde Farbmarkierung der Kategorien (16x16). Gecacht und nicht freigegeben.</summary>
    public static Bitmap Swatch(Color color)
        => Swatches.GetOrAdd(color.ToArgb(), argb =>
        {
            // The bitmap is returned and cached, so only the drawing objects below are disposed.
            var bitmap = new Bitmap(16, 16);
            using var g = Graphics.FromImage(bitmap);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using var path = Theme.RoundedRect(new Rectangle(2, 2, 11, 11), 3);
            using var fill = new SolidBrush(Color.FromArgb(argb));
            using var pen = new Pen(ControlPaint.Dark(Color.FromArgb(argb), 0.1f));
            g.FillPath(fill, path);
            g.DrawPath(pen, path);
            return bitmap;
        });

    /// <summary>Befüllt das Kategorienmenü einer Aufgabe beziehungsweise einer Notiz:
    /// Kategorien mit Swatch, Häkchen zeigen den Anteil der ausgewählten Elemente.</summary>
    public static void FillCategoryMenu(ToolStripItemCollection items, IReadOnlyList<CategoryItem> categories,
        IReadOnlyList<IReadOnlyCollection<string>> selection, Action<string> toggle, Action clear)
    {
        items.Clear();
        if (categories.Count == 0)
        {
            items.Add(new ToolStripMenuItem(L.T("(keine Kategorien vorhanden)")) { Enabled = false });
            return;
        }
        foreach (var category in categories.OrderBy(c => c.SortOrder).ThenBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            var name = category.Name;
            // Counts how many selected elements carry this category, case-insensitively, to derive
            // the check state.
            var count = selection.Count(s => s.Contains(name, StringComparer.OrdinalIgnoreCase));
            var item = new ToolStripMenuItem(name, Swatch(Theme.FromArgbInt(category.Color)))
            {
                // With nothing selected there is nothing to toggle, so every category entry is
                // disabled.
                Enabled = selection.Count > 0,
                CheckState = selection.Count > 0 && count == selection.Count ? CheckState.Checked
                    : (count > 0 ? CheckState.Indeterminate : CheckState.Unchecked),
            };
            // Captures the local name rather than the loop variable so each entry toggles its own
            // category.
            item.Click += (_, _) => toggle(name);
            items.Add(item);
        }
        items.Add(new ToolStripSeparator());
        // Clearing is offered only if at least one selected element has any category.
        var clearItem = new ToolStripMenuItem(L.T("Alle Kategorien entfernen")) { Enabled = selection.Any(s => s.Count > 0) };
        clearItem.Click += (_, _) => clear();
        items.Add(clearItem);
    }

    /// <summary>Enthalten alle ausgewählten Kategorielisten die genannte?</summary>
    public static bool AllHave(IEnumerable<IReadOnlyCollection<string>> selection, string category)
        => selection.All(s => s.Contains(category, StringComparer.OrdinalIgnoreCase));

    /// <summary>Kategorie hinzufügen (<paramref name="add"/>) oder entfernen; Sortierung bleibt.</summary>
    public static List<string> Toggle(IEnumerable<string> categories, string category, bool add)
    {
        // Removes every case-insensitive match first, so adding never creates a duplicate and
        // removing drops all spellings; the remaining order is kept.
        var result = categories.Where(c => !string.Equals(c, category, StringComparison.OrdinalIgnoreCase)).ToList();
        if (add)
            result.Add(category);
        return result;
    }

    /// <summary>Kalenderdatum, wie es der Datetimepicker liefert, als UTC-Datum ohne Uhrzeit.</summary>
    public static DateTime FloatingDate(DateTime localDate) => DateTime.SpecifyKind(localDate.Date, DateTimeKind.Utc);

    /// <summary>Kalenderdatum in der lokalen Anzeige- und Datetimepicker-Konvention.</summary>
    public static DateTime LocalDate(DateTime floating) => DateTime.SpecifyKind(floating.Date, DateTimeKind.Unspecified);

    /// <summary>Datum mit Wochentag; leer, wenn nicht gesetzt.</summary>
    public static string FormatDate(DateTime? date)
        => date is { } d ? d.ToString("ddd dd.MM.yyyy") : string.Empty;

    /// <summary>Letzter Arbeitstag (Freitag) der Woche, in der <paramref name="today"/> liegt.
    /// Ist der Freitag bereits verstrichen (heute Samstag/Sonntag), gilt heute.</summary>
    public static DateTime EndOfThisWeek(DateTime today)
    {
        // Maps DayOfWeek (Sunday = 0) to a Monday-based index: Monday 0 … Sunday 6. Example:
        // Sunday gives (0 + 6) % 7 = 6, so Friday lies 2 days back.
        var shift = ((int)today.DayOfWeek + 6) % 7; // Montag = 0
        var friday = today.AddDays(4 - shift);
        // On Saturday or Sunday the computed Friday is already past, so today is returned instead
        // of a date in the past.
        return friday < today ? today : friday;
    }

    /// <summary>Letzter Arbeitstag der kommenden Woche: deren Freitag.</summary>
    public static DateTime EndOfNextWeek(DateTime today)
    {
        var shift = ((int)today.DayOfWeek + 6) % 7; // Montag = 0
        // Next Monday is 7 - shift days away, plus 4 reaches its Friday. Example: Wednesday (shift
        // 2) gives 7 - 2 + 4 = 9 days ahead.
        return today.AddDays(7 - shift + 4);
    }

    /// <summary>Passt der Text zur Suche? Alle Wörter der Suche müssen darin vorkommen.</summary>
    public static bool Matches(string text, string search)
        => string.IsNullOrWhiteSpace(search)
           || search.Split(' ', StringSplitOptions.RemoveEmptyEntries)
               .All(w => text.Contains(w, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>Status-Text der Aufgabe.</summary>
    public static string StatusText(TaskState state) => state switch
    {
        TaskState.InProgress => L.T("In Bearbeitung"),
        TaskState.Completed => L.T("Erledigt"),
        TaskState.Waiting => L.T("Wartet auf jemand anderen"),
        TaskState.Deferred => L.T("Zurückgestellt"),
        _ => L.T("Nicht begonnen"),
    };

    /// <summary>Prioritäts-Text der Aufgabe.</summary>
    public static string PriorityText(Importance importance) => importance switch
    {
        Importance.Low => L.T("Niedrig"),
        Importance.High => L.T("Hoch"),
        _ => "Normal",
    };
}
