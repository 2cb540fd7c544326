/*
 * Edits a recurrence pattern for a given start date in a dialog and closes with the result. The
 * constructor fills every control from the pattern, or from the start date where the pattern gives
 * no value. It then wires the handlers, and UpdatePanels shows only the options for the checked
 * frequency. OkAsync reads the controls back into a new pattern, checks the weekdays or the day
 * within the month, and closes with a RecurrenceResult. Remove closes with a result holding null,
 * and Cancel closes with null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;

using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class RecurrenceWindow : Window
{
    private readonly DateTime _start = DateTime.Today;
    /// <summary>
    /// Stays true while the form is being filled, so the CountBox and EndByDate change handlers
    /// leave the end-option radios alone.
    /// </summary>
    private bool _loading = true;

    public RecurrenceWindow()
    {
        InitializeComponent();
    }

    public RecurrenceWindow(RecurrencePattern? pattern, DateTime start) : this()
    {
        _start = start;

        UiText.Apply(this);

        var culture = CultureInfo.CurrentCulture;

        // Wochentage in aktueller Sprache
        foreach (var (box, day) in DayBoxes)
            box.Content = culture.DateTimeFormat.GetDayName(day);

        // Monatsnamen (1.-12. in aktueller Sprache)
        MonthBox.ItemsSource = Enumerable.Range(1, 12).Select(m => culture.DateTimeFormat.GetMonthName(m)).ToList();

        // StartText
        StartText.Text = start.ToString(L.T("dddd, d. MMMM yyyy"), culture);

        var frequency = pattern?.Frequency ?? RecurrenceFrequency.Weekly;
        // There is no radio for None, so a None pattern is shown as weekly.
        if (frequency == RecurrenceFrequency.None) frequency = RecurrenceFrequency.Weekly;
        DailyRadio.IsChecked = frequency == RecurrenceFrequency.Daily;
        WeeklyRadio.IsChecked = frequency == RecurrenceFrequency.Weekly;
        MonthlyRadio.IsChecked = frequency == RecurrenceFrequency.Monthly;
        YearlyRadio.IsChecked = frequency == RecurrenceFrequency.Yearly;

        IntervalBox.Value = Math.Clamp(pattern?.Interval ?? 1, 1, 999);

        // With no stored weekdays, the start date's weekday is used; for example, a Tuesday start
        // checks only Tuesday.
        var days = (pattern?.DaysOfWeek?.Count > 0) ? pattern.DaysOfWeek : [start.DayOfWeek];
        foreach (var (box, day) in DayBoxes)
            box.IsChecked = days.Contains(day);

        // The month and year day boxes share one day value, clamped to 1–31.
        var dayOfMonth = pattern?.DayOfMonth > 0 ? pattern.DayOfMonth : start.Day;
        MonthDayBox.Value = Math.Clamp(dayOfMonth, 1, 31);
        YearDayBox.Value = Math.Clamp(dayOfMonth, 1, 31);

        // The pattern's month is 1-based and the list index is 0-based; for example, month 3
        // selects index 2.
        MonthBox.SelectedIndex = Math.Clamp((pattern?.Month > 0 ? pattern.Month : start.Month) - 1, 0, 11);

        // Enddatum
        EndByDate.DisplayDateStart = start.Date;
        if (pattern?.EndDate is { } end)
        {
            // An end date earlier than the start is raised to the start date.
            EndByDate.SelectedDate = end.Date < start.Date ? start.Date : end.Date;
            EndByRadio.IsChecked = true;
        }
        else if (pattern?.Count > 0)
        {
            CountBox.Value = Math.Clamp(pattern.Count, 1, 999);
            EndAfterRadio.IsChecked = true;
            // The picker still gets a default three months after the start, so choosing "end by"
            // later has a date ready.
            EndByDate.SelectedDate = start.Date.AddMonths(3);
        }
        else
        {
            NoEndRadio.IsChecked = true;
            EndByDate.SelectedDate = start.Date.AddMonths(3);
        }

        // Removing is offered only when an actual recurrence was passed in.
        RemoveButton.IsEnabled = pattern is not null && pattern.Frequency != RecurrenceFrequency.None;

        foreach (var radio in new[] { DailyRadio, WeeklyRadio, MonthlyRadio, YearlyRadio })
            radio.IsCheckedChanged += (_, _) => UpdatePanels();

        CountBox.ValueChanged += (_, _) =>
        {
            // Changing the count selects the "end after" option, except while loading.
            if (!_loading) EndAfterRadio.IsChecked = true;
        };
        EndByDate.SelectedDateChanged += (_, _) =>
        {
            if (!_loading) EndByRadio.IsChecked = true;
        };

        OkButton.Click += async (_, _) => await OkAsync();
        RemoveButton.Click += (_, _) => Close(new RecurrenceResult(null));
        CancelButton.Click += (_, _) => Close(null);

        UpdatePanels();
        // Clearing _loading is posted at background priority after Opened, so change events raised
        // before that still see it set.
        Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(() => _loading = false, Avalonia.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// The array is rebuilt on each access and runs Monday to Sunday.
    /// </summary>
    private (CheckBox box, DayOfWeek day)[] DayBoxes =>
    [
        (MondayBox, DayOfWeek.Monday), (TuesdayBox, DayOfWeek.Tuesday), (WednesdayBox, DayOfWeek.Wednesday),
        (ThursdayBox, DayOfWeek.Thursday), (FridayBox, DayOfWeek.Friday), (SaturdayBox, DayOfWeek.Saturday),
        (SundayBox, DayOfWeek.Sunday)
    ];

    private void UpdatePanels()
    {
        // Wochentage wählbar
        WeeklyPanel.IsVisible = WeeklyRadio.IsChecked == true;
        MonthlyPanel.IsVisible = MonthlyRadio.IsChecked == true;
        YearlyPanel.IsVisible = YearlyRadio.IsChecked == true;
        // Yearly is the fallback label when none of the other three radios is checked.
        UnitText.Text = DailyRadio.IsChecked == true ? L.T("Tag(e)")
            : WeeklyRadio.IsChecked == true ? L.T("Woche(n) am:")
            : MonthlyRadio.IsChecked == true ? L.T("Monat(e)")
            : L.T("Jahr(e)");
    }

    private async Task OkAsync()
    {
        // Frequency likewise falls back to Yearly when none of the first three radios is checked.
        var pattern = new RecurrencePattern
            {
                Frequency = DailyRadio.IsChecked == true ? RecurrenceFrequency.Daily
                    : WeeklyRadio.IsChecked == true ? RecurrenceFrequency.Weekly
                    : MonthlyRadio.IsChecked == true ? RecurrenceFrequency.Monthly
                    : RecurrenceFrequency.Yearly,
                Interval = (int)(IntervalBox.Value ?? 1)
            };

        if (pattern.Frequency == RecurrenceFrequency.Weekly)
        {
            pattern.DaysOfWeek = DayBoxes.Where(d => d.box.IsChecked == true).Select(d => d.day).ToList();
            // An empty weekday selection shows a message and returns without closing, so the user
            // can correct it.
            if (pattern.DaysOfWeek.Count == 0)
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Bitte mindestens einen Wochentag auswählen."));
                return;
            }
        }
        else if (pattern.Frequency == RecurrenceFrequency.Monthly)
        {
            pattern.DayOfMonth = (int)(MonthDayBox.Value ?? _start.Day);
        }
        else if (pattern.Frequency == RecurrenceFrequency.Yearly)
        {
            pattern.DayOfMonth = (int)(YearDayBox.Value ?? _start.Day);
            pattern.Month = MonthBox.SelectedIndex + 1;
            // Because 2024 has 29 February, day 29 passes for February, while 30 and 31 are
            // rejected.
            if (pattern.DayOfMonth > DateTime.DaysInMonth(2024, pattern.Month)) // Beispielmonat: Schaltjahr; Tag gibt es in diesem Monat, z.B. nicht 31. Februar
            {
                await Dialogs.InfoAsync(this, Title ?? string.Empty, L.T("Diesen Tag gibt es im gewählten Monat nicht."));
                return;
            }
        }

        // Only the selected end option is written. With "no end", Count and EndDate keep the new
        // pattern's initial values.
        if (EndAfterRadio.IsChecked == true)
            pattern.Count = (int)(CountBox.Value ?? 1);
        else if (EndByRadio.IsChecked == true)
            pattern.EndDate = EndByDate.SelectedDate is { } selectedEndDate ? DateTime.SpecifyKind(selectedEndDate.Date, DateTimeKind.Unspecified) : null;

        // Closing hands the new pattern to the caller inside a RecurrenceResult.
        Close(new RecurrenceResult(pattern));
    }
}
