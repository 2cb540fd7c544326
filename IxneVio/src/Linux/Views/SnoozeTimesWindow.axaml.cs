/*
 * A dialog for editing a list of snooze durations, each held as a number of minutes. The
 * constructor wires the controls: Add turns a value and a unit index into minutes through
 * SnoozeTimes.UnitMinutes, Remove drops the selected entries, and Default reloads
 * SnoozeTimes.DefaultMinutes. Every change goes through Fill, which removes duplicates, sorts,
 * rebuilds the displayed texts and refreshes the button states. OK closes with a copy of the list
 * and Cancel closes with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Bearbeitet die anderen Stufen des „Erneut erinnern in:“-Menüs:
/// Minuten, Stunden, Tage oder Wochen ergänzen, vorhandene entfernen und auf
/// die Standardwerte zurücksetzen.
/// „Vor dem Start“ und „Individuell“ stehen immer am Ende des Menüs und
/// erscheinen nicht in dieser Liste.
/// </summary>
public partial class SnoozeTimesWindow : Window
{
    private static readonly string[] UnitTexts =
    {
        "Minuten",
        "Stunden",
        "Tage",
        "Wochen",
    };

    private List<int> _minutes = new();

    public SnoozeTimesWindow()
    {
        InitializeComponent();
    }

    public SnoozeTimesWindow(IEnumerable<int> minutes) : this()
    {
        UiText.Apply(this);
        UnitBox.ItemsSource = UnitTexts.Select(t => WelnoTix.Localization.L.T(t)).ToList();
        UnitBox.SelectedIndex = 0;
        TimeList.SelectionChanged += (_, _) => UpdateEnabled();
        TimeList.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Space && RemoveButton.IsEnabled)
            {
                Remove();
            }
        };
        AddButton.Click += (_, _) =>
        {
            // An empty box counts as 1, and the value is clamped to 1–999. For example, 3 with
            // unit index 1 gives 3 * UnitMinutes[1].
            int value = (int)Math.Clamp(ValueBox.Value ?? 1, 1, 999);
            // With no unit selected, the first unit (index 0) is used.
            int units = UnitBox.SelectedIndex < 0 ? 0 : UnitBox.SelectedIndex;
            int add = value * SnoozeTimes.UnitMinutes[units];
            Fill(_minutes.Append(add), add);
        };
        RemoveButton.Click += (_, _) => Remove();
        DefaultButton.Click += (_, _) => Fill(SnoozeTimes.DefaultMinutes);
        OkButton.Click += (_, _) => Close(_minutes.ToList());
        CancelButton.Click += (_, _) => Close(null);
        Fill(minutes);
    }

    private void Fill(IEnumerable<int> minutes, int? select = null)
    {
        // Duplicates collapse, so adding a value that is already listed leaves one entry, which is
        // then selected.
        _minutes = minutes.Distinct()
            .Order()
            .ToList();
        TimeList.ItemsSource = _minutes.Select(SnoozeTimes.Format).ToList();
        // select is a minute value, not a list position, so it is looked up again after sorting.
        if (select is int index && _minutes.IndexOf(index) is >= 0 and int i)
        {
            TimeList.SelectedIndex = i;
        }
        UpdateEnabled();
    }

    private void UpdateEnabled()
    {
        int selected = TimeList.SelectedItems?.Count ?? 0;
        // Mindestens ein Wert bleibt immer übrig.
        RemoveButton.IsEnabled = selected > 0 && selected < _minutes.Count;
        OkButton.IsEnabled = _minutes.Count > 0;
    }

    private void Remove()
    {
        int index = TimeList.SelectedIndex;
        // Entries are matched by their formatted text, so every value whose Format text matches a
        // selected item is removed.
        HashSet<string> texts = (TimeList.SelectedItems?.Cast<string>() ?? Enumerable.Empty<string>()).ToHashSet();
        Fill(_minutes.Where(m => !texts.Contains(SnoozeTimes.Format(m))));
        if (_minutes.Count > 0)
        {
            // Keeps the selection near its old position. For example, removing the last of five
            // entries turns index 4 into 3.
            TimeList.SelectedIndex = Math.Clamp(index, 0, _minutes.Count - 1);
        }
    }
}
