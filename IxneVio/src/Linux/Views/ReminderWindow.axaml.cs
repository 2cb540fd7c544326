/*
 * Shows a list of due reminders for a profile session and acts on the selected ones: dismiss,
 * complete, snooze by a preset, custom or before-start duration, or open the item. An outside
 * caller pushes fresh lists through SetReminders. Each action goes through HandleAsync, which
 * removes the rows at once, runs the service calls on a worker thread and marks their keys in the
 * static Pending set. That set is shared by every instance, so a refresh arriving mid-call cannot
 * bring back entries still being handled. Fill rebuilds the rows and restores the selection by
 * key, and UpdateDetails refreshes the detail pane and which buttons are enabled.
 */
using System.Collections.Concurrent;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Neu erscheinende Erinnerungen: liegen mehrere an, werden sie hier aufgelistet; eine erneute
/// Erinnerung gilt immer für die ganze Auswahl.
/// </summary>
public partial class ReminderWindow : Window
{
    /// <summary>
    /// The order matches the switch in CustomDuration: index 0 is minutes, 1 is hours and 2 is
    /// days.
    /// </summary>
    private static readonly string[] CustomUnitTexts = ["Minuten", "Stunden", "Tage"];
    private static readonly TimeSpan BeforeStart = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Keys of entries whose service call is running, shared across all windows; the byte value is
    /// unused and only the key set matters.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> Pending = new();
    private readonly ProfileSession? _session;
    /// <summary>
    /// True while Fill changes the selection, so the selection-changed handler does not run
    /// UpdateDetails once per row; Fill calls it a single time at the end.
    /// </summary>
    private bool _filling;
    private List<int> _snoozeMinutes = [];

    public ReminderWindow()
        => InitializeComponent();

    /// <summary>
    /// Only this constructor sets _session; with the parameterless one, Session throws and the
    /// actions return early.
    /// </summary>
    public ReminderWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);
        CustomUnitBox.ItemsSource = CustomUnitTexts.Select(t => L.T(t)).ToList();
        CustomUnitBox.SelectedIndex = 0;
        // Shows the default snooze times at once; the Opened handler below swaps in the stored
        // options, or keeps the defaults if loading fails.
        FillSnooze([.. SnoozeTimes.DefaultMinutes]);
        Opened += async (_, _) =>
        {
            try
            {
                FillSnooze(SnoozeTimes.Of(await AppOptions.LoadAsync(session.Store)));
            }
            catch
            {
                // Die Standardliste bleibt sichtbar.
            }
        };
        SnoozeBox.SelectionChanged += (_, _) =>
            CustomValueBox.IsVisible = CustomUnitBox.IsVisible = SnoozeBox.SelectedIndex == CustomIndex;
        ReminderList.SelectionChanged += (_, _) =>
        {
            if (!_filling)
                UpdateDetails();
        };
        // Opens only when the double-tap lands inside a row, not elsewhere in the list.
        ReminderList.DoubleTapped += (_, e) =>
        {
            if (e.Source is Control source && source.FindAncestorOfType<ListBoxItem>(true) is not null)
                _ = OpenSelectedAsync();
        };
        OpenButton.Click += (_, _) => _ = OpenSelectedAsync();
        DismissButton.Click += async (_, _) => await HandleAsync(SelectedEntries,
            entry => Session.Items.DismissReminderAsync(entry), L.T("Erinnerung schließen"));
        // Tasks are completed; calendar entries have nothing to complete, so they are dismissed
        // instead.
        CompleteButton.Click += async (_, _) => await HandleAsync(SelectedEntries,
            entry => entry.Task is not null
                ? Session.Items.CompleteReminderTaskAsync(entry)
                : Session.Items.DismissReminderAsync(entry), L.T("Als erledigt markieren"));
        DismissAllButton.Click += async (_, _) =>
            await HandleAsync([.. _entries], entry => Session.Items.DismissReminderAsync(entry), L.T("Erinnerungen schließen"));
        SnoozeButton.Click += async (_, _) =>
        {
            if (SnoozeBox.SelectedIndex == CustomIndex)
            {
                var custom = CustomDuration();
                await HandleAsync(SelectedEntries, entry => Session.Items.SnoozeReminderAsync(entry, custom),
                    L.T("Erneut erinnern"));
            }
            else if (SnoozeBox.SelectedIndex == BeforeStartIndex)
            {
                // Only entries that ItemService accepts for a before-start snooze are sent; the
                // others stay in the list untouched.
                var valid = SelectedEntries
                    .Where(r => ItemService.CanSnoozeBeforeStart(r, BeforeStart)).ToList();
                if (valid.Count == 0)
                {
                    await Dialogs.InfoAsync(this, L.T("Erneut erinnern"),
                        L.T("Diese Erinnerung kann nicht vor dem Start erneut erscheinen: Der Termin beginnt in weniger als 5 Minuten oder ist eine Aufgabe."));
                    return;
                }
                await HandleAsync(valid, entry => Session.Items.SnoozeBeforeStartAsync(entry, BeforeStart),
                    L.T("Erneut erinnern"));
            }
            else
            {
                // The clamp keeps the index inside _snoozeMinutes if the selection is briefly out
                // of range.
                var duration = TimeSpan.FromMinutes(_snoozeMinutes[Math.Clamp(SnoozeBox.SelectedIndex, 0,
                    _snoozeMinutes.Count - 1)]);
                await HandleAsync(SelectedEntries, entry => Session.Items.SnoozeReminderAsync(entry, duration),
                    L.T("Erneut erinnern"));
            }
        };
        UpdateDetails();
    }

    private TimeSpan CustomDuration()
    {
        // Null counts as 1, and the value is held to 1 to 999; for example 3 with "Stunden"
        // selected gives a 3-hour snooze.
        var value = (double)Math.Clamp(CustomValueBox.Value ?? 1, 1, 999);
        return CustomUnitBox.SelectedIndex switch
        {
            1 => TimeSpan.FromHours(value),
            2 => TimeSpan.FromDays(value),
            _ => TimeSpan.FromMinutes(value),
        };
    }

    /// <summary>
    /// The snooze list holds the preset minutes first, then "before start", then "custom"; with
    /// presets [5, 10, 15], BeforeStartIndex is 3 and CustomIndex is 4.
    /// </summary>
    private int BeforeStartIndex => _snoozeMinutes.Count;
    private int CustomIndex => _snoozeMinutes.Count + 1;

    private void FillSnooze(List<int> minutes)
    {
        // An identical list is skipped so that reloading the same options does not reset the
        // user's choice to index 0.
        if (minutes.SequenceEqual(_snoozeMinutes))
            return;
        _snoozeMinutes = minutes;
        SnoozeBox.ItemsSource = minutes.Select(SnoozeTimes.Format)
            .Append(L.T("5 Minuten vor dem Start"))
            .Append(L.T("Individuell")).ToList();
        SnoozeBox.SelectedIndex = 0;
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// <summary>
    /// Checked after each await so that a closed window is neither refilled nor used as a dialog
    /// owner.
    /// </summary>
    public bool IsClosed { get; private set; }
    protected override void OnClosed(EventArgs e)
    {
        IsClosed = true;
        base.OnClosed(e);
    }

    private readonly List<ReminderEntry> _entries = [];

    /// <summary>Markierte Erinnerungen, in der Reihenfolge der Liste.</summary>
    private List<ReminderEntry> SelectedEntries
        => (ReminderList.SelectedItems?.OfType<Control>() ?? Enumerable.Empty<Control>()).Select(c => c.Tag)
            .OfType<ReminderEntry>()
            .OrderBy(entry => _entries.IndexOf(entry)).ToList();

    /// <summary>
    /// The rows are the Grid controls built by Row, each carrying its ReminderEntry in Tag.
    /// </summary>
    private IEnumerable<Control> Rows
        => ReminderList.ItemsSource?.OfType<Control>() ?? Enumerable.Empty<Control>();

    /// <summary>Erneut hereingereichte Erinnerungen aktualisieren; bereits behandelte Einträge fallen weg.</summary>
    public void SetReminders(IReadOnlyList<ReminderEntry> reminders)
    {
        // An empty list, before or after removing pending keys, closes the window instead of
        // showing nothing.
        if (IsClosed)
            return;
        if (reminders.Count == 0)
        {
            Close();
            return;
        }
        // Einträge, die gerade behandelt werden, bleiben weg, bis der Aufruf durch ist.
        if (reminders.Any(r => Pending.ContainsKey(r.Key)))
            reminders = [.. reminders.Where(r => !Pending.ContainsKey(r.Key))];
        if (reminders.Count == 0)
        {
            Close();
            return;
        }
        // The selection is kept by key, since the new list may hold new ReminderEntry objects for
        // the same reminders.
        var selectedKeys = SelectedEntries.Select(r => r.Key).ToHashSet();
        _entries.Clear();
        _entries.AddRange(reminders);
        Fill(selectedKeys);
    }

    private void Fill(HashSet<string> selectedKeys)
    {
        _filling = true;
        try
        {
            var rows = _entries.Select(Row).ToList();
            ReminderList.ItemsSource = rows;
            ReminderList.SelectedItems?.Clear();
            foreach (var row in rows.Where(r => r.Tag is ReminderEntry entry && selectedKeys.Contains(entry.Key)))
                ReminderList.SelectedItems?.Add(row);
            // If none of the old selection survives, the first row is selected so the detail pane
            // and buttons have a target.
            if (ReminderList.SelectedItems is not { Count: > 0 } && rows.Count > 0)
                ReminderList.SelectedItem = rows[0];
        }
        finally
        {
            _filling = false;
        }
        UpdateTitle();
        UpdateDetails();
    }

    private static Control Row(ReminderEntry entry)
    {
        // Tag holds the entry, which SelectedEntries reads back; the columns split the width
        // 50/25/25 between subject, due text and location.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("50*,25*,25*"), Tag = entry };
        string[] cells =
        [
            entry.Subject.Length > 0 ? entry.Subject : L.T("(ohne Betreff)"),
            DueText(entry),
            entry.Occurrence?.Event.Location ?? string.Empty,
        ];
        for (var i = 0; i < cells.Length; i++)
        {
            var cell = new TextBlock
            {
                Text = cells[i],
                TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                Margin = new Avalonia.Thickness(0, 0, 8, 0),
            };
            Grid.SetColumn(cell, i);
            grid.Children.Add(cell);
        }
        return grid;
    }

    private void UpdateTitle()
        => Title = _entries.Count == 1 ? L.T("1 Erinnerung") : L.T("{0} Erinnerungen", _entries.Count);

    /// <summary>
    /// All-day events use the occurrence's local start unchanged, timed events convert their UTC
    /// start, and task due dates are marked as unspecified kind, being calendar dates.
    /// </summary>
    private static DateTime LocalStart(ReminderEntry entry)
        => entry.Occurrence is not null
            ? entry.Occurrence.Event.AllDay ? entry.Occurrence.LocalStart : entry.Occurrence.StartUtc.ToLocalTime()
            : entry.Task?.DueDate is { } dueDate
                ? DateTime.SpecifyKind(dueDate, DateTimeKind.Unspecified)
                : entry.DueUtc.ToLocalTime();

    /// <summary>Fällig-Angabe relativ zu jetzt, z.&#8239;B. „in 12 Minuten“ oder „3 Stunden überfällig“.</summary>
    public static string DueText(ReminderEntry entry)
    {
        // Tasks with a due date compare calendar days only: due in 3 days gives "in 3 Tagen",
        // tomorrow "morgen", and 2 days ago "2 Tage überfällig".
        if (entry.Task is { DueDate: { } dueDate })
        {
            var days = (dueDate.Date - DateTime.Today).TotalDays;
            return days > 1 ? L.T("in {0}", FormatSpan(TimeSpan.FromDays(days), dative: true))
                : days == 1 ? L.T("morgen")
                : days == 0 ? L.T("heute")
                : L.T("{0} überfällig", FormatSpan(TimeSpan.FromDays(-days)));
        }
        if (entry.Task is not null)
            return L.T("jetzt");
        // Within one minute either side of the start the text is "jetzt"; a span of 90 minutes
        // gives "in 2 Stunden".
        var span = LocalStart(entry) - DateTime.Now;
        return span.TotalMinutes >= 1 ? L.T("in {0}", FormatSpan(span, dative: true))
            : span.TotalMinutes > -1 ? L.T("jetzt")
            : FormatSpan(span) + L.T(" überfällig");
    }

    /// <summary>
    /// The sign is dropped, and callers add "in" or "überfällig". Dative selects "Tagen" after
    /// "in". Spans of 14 days or more switch to weeks, so 20 days gives 3 weeks.
    /// </summary>
    private static string FormatSpan(TimeSpan span, bool dative = false)
    {
        if (span < TimeSpan.Zero)
            span = span.Negate();
        if (span.TotalMinutes < 60)
        {
            // At least 1, so a span of a few seconds still reads "1 Minute".
            var minutes = Math.Max(1, (int)Math.Round(span.TotalMinutes));
            return minutes == 1 ? L.T("1 Minute") : L.T("{0} Minuten", minutes);
        }
        if (span.TotalHours < 24)
        {
            var hours = (int)Math.Round(span.TotalHours);
            return hours == 1 ? L.T("1 Stunde") : L.T("{0} Stunden", hours);
        }
        if (span.TotalDays < 14)
        {
            var days = (int)Math.Round(span.TotalDays);
            return days == 1 ? L.T("1 Tag") : dative ? L.T("{0} Tagen", days) : L.T("{0} Tage", days);
        }
        var weeks = (int)Math.Round(span.TotalDays / 7);
        return L.T("{0} Wochen", weeks);
    }

    /// <summary>
    /// The detail pane shows full data only for a single selection; zero or several selected shows
    /// a summary line.
    /// </summary>
    private void UpdateDetails()
    {
        var entries = SelectedEntries;
        if (entries.Count == 0)
        {
            HeaderIcon.Symbol = FluentIcons.Common.Symbol.Clock;
            SubjectText.Text = _entries.Count == 0 ? string.Empty : L.T("Keine Erinnerung ausgewählt");
            DetailsText.Text = string.Empty;
        }
        else if (entries.Count > 1)
        {
            HeaderIcon.Symbol = FluentIcons.Common.Symbol.Clock;
            SubjectText.Text = L.T("{0} Erinnerungen ausgewählt", entries.Count);
            DetailsText.Text = string.Empty;
        }
        else
        {
            var entry = entries[0];
            SubjectText.Text = entry.Subject.Length > 0 ? entry.Subject : L.T("(ohne Betreff)");
            if (entry.Occurrence is { Event: var item })
            {
                HeaderIcon.Symbol = FluentIcons.Common.Symbol.Calendar;
                var start = LocalStart(entry);
                var starts = item.AllDay
                    ? L.T("Ganztägig: {0:dddd, dd.MM.yyyy}", start)
                    : L.T("Beginn: {0:dddd, dd.MM.yyyy HH:mm}", start);
                DetailsText.Text = item.Location.Length > 0 ? starts + Environment.NewLine + L.T("Ort: ") + item.Location : starts;
            }
            else
            {
                HeaderIcon.Symbol = FluentIcons.Common.Symbol.Checkmark;
                DetailsText.Text = entry.Task?.DueDate is { } dueDate ? L.T("Aufgabe, fällig am {0:dddd, dd.MM.yyyy}", dueDate) : L.T("Aufgabe");
            }
        }
        var any = entries.Count > 0;
        OpenButton.IsEnabled = entries.Count == 1;
        DismissButton.IsEnabled = SnoozeButton.IsEnabled = any;
        // Enabled as soon as any task is selected, since events in the same selection are
        // dismissed instead.
        CompleteButton.IsEnabled = entries.Any(r => r.Task is not null);
        DismissAllButton.IsEnabled = _entries.Count > 0;
    }

    private async Task OpenSelectedAsync()
    {
        var entries = SelectedEntries;
        if (entries.Count != 1 || _session is null)
            return;
        await ReminderService.OpenAsync(_session, entries[0], this);
    }

    /// <summary>
    /// Markierte Erinnerungen abarbeiten. Der blockierende Dienstaufruf läuft abseits vom UI, und
    /// die Zeilen werden schon vorher entfernt, damit das Fenster sofort bedienbar bleibt.
    /// Bricht ein Aufruf mit einem Fehler ab, bleiben die übrigen liegen; sie erscheinen beim
    /// nächsten Umlauf der Erinnerungen erneut.
    /// </summary>
    private async Task HandleAsync(List<ReminderEntry> entries, Func<ReminderEntry, Task> action, string title)
    {
        // Rows are removed and the list refilled before the service calls start, so the window
        // reacts at once. The selection is kept for entries that remain.
        if (entries.Count == 0 || _session is null)
            return;
        foreach (var entry in entries)
        {
            Pending.TryAdd(entry.Key, 0);
            _entries.Remove(entry);
        }
        Fill(SelectedEntries.Where(_entries.Contains).Select(e => e.Key).ToHashSet());
        try
        {
            // The calls run one after another on a worker thread. The first failure ends the loop,
            // and the entries after it are not attempted.
            await Task.Run(async () =>
            {
                foreach (var entry in entries)
                {
                    try
                    {
                        await action(entry);
                    }
                    finally
                    {
                        // Each key is released as soon as its own call finishes, so a later
                        // refresh may show that entry again if the service still reports it.
                        Pending.TryRemove(entry.Key, out _);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            if (!IsClosed)
                await Dialogs.ErrorAsync(this, title, ex);
        }
        finally
        {
            // Also releases keys of entries that were never attempted after a failure, so the next
            // SetReminders can list them again.
            foreach (var entry in entries)
                Pending.TryRemove(entry.Key, out _);
        }
        if (IsClosed)
            return;
        if (_entries.Count == 0)
        {
            Close();
            return;
        }
        // _entries may have changed during the await through SetReminders, so the selection is
        // taken again from the current list.
        var selectedKeys = SelectedEntries.Where(_entries.Contains).Select(e => e.Key).ToHashSet();
        Fill(selectedKeys);
    }
}
