using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Zeile der EINEN Aufgaben-Liste: echte Outlook-Task ODER als Aufgabe
/// gekennzeichnete Mail. <see cref="IsMail"/> trennt die beiden, damit Aktionen
/// jeder Art auf das jeweils richtige Objekt greifen. Sortierung/Filter nutzen
/// die einheitlichen Felder.
/// </summary>
public sealed class TaskEntry : Observable
{
    private readonly Func<TaskEntry, bool, Task> _setDone;

    public TaskEntry(TaskItem task, MailItem mail, string folderName,
        IReadOnlyList<CategoryItem> categories, Func<TaskEntry, bool, Task> setDone)
    {
        Task = task; Mail = mail; FolderName = folderName;
        // Task and Mail are assigned first because Categories reads them. The dots are built once
        // here, so later category changes do not update them.
        Dots = CategoryMenu.Dots(Categories, categories).ToList();
        _setDone = setDone;
    }

    public TaskItem? Task { get; }
    public MailItem? Mail { get; }

    /// <summary>Ist diese Zeile eine als Aufgabe gekennzeichnete Mail?</summary>
    public bool IsMail => Mail is not null;

    public string FolderName { get; }

    /// <summary>Kategorie-Punkte wie am Mail-/Kalender-Eintrag — farbliche Klammer.</summary>
    public List<IBrush> Dots { get; }

    /// <summary>Gruppen-Überschrift oberhalb dieser Zeile (gesetzt, wenn Gruppieren aktiv).</summary>
    public string GroupTitle { get; set; } = string.Empty;

    /// <summary>True, wenn die Gruppen-Überschrift über dieser Zeile gezeigt wird.</summary>
    public bool ShowGroupTitle { get; set; }

    /// <summary>
    /// A real task always wins over the mail. When Task is null, Mail must be set, or these getters
    /// throw.
    /// </summary>
    public string Id => Task?.Id ?? Mail!.Id;
    public string RawSubject => Task?.Subject ?? Mail!.Subject;
    public string Subject => RawSubject.Length > 0 ? RawSubject : L.T("(ohne Betreff)");
    /// <summary>
    /// The flag due time is converted from UTC to local before the date is taken, so a due time
    /// late in the UTC day can fall on the next local day.
    /// </summary>
    public DateTime? DueDate => Task is null ? Mail!.FlagDueUtc?.ToLocalTime().Date : Task.DueDate;
    public DateTime? StartDate => Task?.StartDate;
    public bool Completed => Task?.IsCompleted ?? Mail!.Flag == FlagStatus.Completed;
    public Importance Importance => Task?.Importance ?? Mail!.Importance;
    public List<string> Categories => Task?.Categories ?? Mail!.Categories;
    public bool Overdue => !Completed && DueDate is { } d && d.Date < DateTime.Today;
    public int Percent => Task?.PercentComplete ?? 0;

    // Anzeige über die gemeinsamen Formatter — für JEDEN Bereich gleich.
    public string Due => TaskRules.FormatDate(DueDate);
    public string Start => TaskRules.FormatDate(StartDate);
    public string StatusText => Task is null ? L.T("Gekennzeichnet") : TaskRules.StatusText(Task.Status);
    public string PercentText => Task is null ? string.Empty : $"{Percent} %";
    public string PriorityText => TaskRules.PriorityText(Importance);
    public string CategoriesText => string.Join(", ", Categories);

    public string SearchText => Task is null
        ? string.Join(" ", Mail!.Subject, Mail.FromName, Mail.FromAddress, Mail.Preview,
            string.Join(" ", Mail.Categories))
        : string.Join(" ", Task.Subject, Task.Body, string.Join(" ", Task.Categories));

    /// <summary>Volltext NUR über die angewählten Felder (leer = überall).</summary>
    public string SearchTextOf(int fields)
    {
        // Only the full set includes sender name and address for mails. For a selected subset,
        // "notes" means the mail preview.
        if (ItemSearchFields.IsAll(ItemSearchArea.Tasks, fields)) return SearchText;
        var parts  = ItemSearchFields.Parts(ItemSearchArea.Tasks, fields) ?? Array.Empty<string>();
        var values = new List<string>();
        if (parts.Contains("subject")) values.Add(Subject);
        if (parts.Contains("notes")) values.Add(Task is null ? Mail!.Preview : Task.Body);
        if (parts.Contains("categories")) values.Add(string.Join(" ", Categories));
        return string.Join(" ", values);
    }

    // Farben wie in Outlook: überfällig = rot, heute fällig = hervorgehoben.
    public IBrush Foreground => Completed ? Muted
        : Overdue ? Danger
        : DueDate is { } d && d.Date == DateTime.Today ? Accent
        : Normal;

    public TextDecorationCollection? Decorations =>
        Completed ? TextDecorations.Strikethrough : null;

    /// <summary>Erledigt-Checkbox in der Zeile — echte Task ODER als Aufgabe gekennzeichnete Mail.</summary>
    public bool IsDone
    {
        get => Completed;
        set
        {
            // Re-setting the current value does nothing. The callback runs unawaited, and the
            // checkbox only changes after the item changes and Refresh is called.
            if (value == Completed) return;
            _ = _setDone(this, value);
        }
    }

    public void Refresh()
    {
        // Only the properties that depend on completion are raised. Subject, dates and categories
        // keep their displayed values.
        foreach (var p in new[] { nameof(IsDone), nameof(Foreground), nameof(Decorations),
            nameof(StatusText), nameof(PercentText) }) Raise(p);
    }

    /// <summary>
    /// The brush is looked up on every read, so a theme change shows on the next Refresh.
    /// </summary>
    private static IBrush Danger => AppTheme.Brush("Danger");
    private static IBrush Muted => AppTheme.Brush("TextMuted");
    private static IBrush Accent => AppTheme.Brush("AccentDark");
    private static IBrush Normal => AppTheme.Brush("Text");
}
