/*
 * Loads an existing recurrence pattern and a start date into the recurrence dialog's controls. It
 * builds a new pattern from those controls on OK, or reports no recurrence on Remove.
 * RecurrenceDialog_Load fills the day and month names and sets every control from _pattern,
 * falling back to values taken from _start. The _loading flag stops the end-date and count
 * handlers from changing the end choice while those controls are being filled. Edit wraps the
 * modal run: it returns the built Pattern on OK and the unchanged input pattern otherwise.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Localization.WinForms;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Wiederholungsmuster eines Kalendertermins (Täglich/Wöchentlich/Monatlich/Jährlich).</summary>
public partial class RecurrenceDialog : Form
{
    private RecurrencePattern? _pattern;
    private DateTime _start = DateTime.Today;
    private bool _loading;

    public RecurrenceDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>Öffnet den Dialog mit einem vorhandenen Muster (<c>null</c> = keine Wiederholung).</summary>
    public RecurrenceDialog(RecurrencePattern? pattern, DateTime start) : this()
    {
        _pattern = pattern;
        _start = start;
    }

    /// <summary>Ergebnis-Muster; <c>null</c> bedeutet keine Wiederholung. Nach <see cref="DialogResult.OK"/> gesetzt.</summary>
    public RecurrencePattern? Pattern { get; private set; }

    /// <summary>Bearbeitet ein Wiederholungsmuster modal. Rückgabe: <c>true</c> bei OK.</summary>
    public static bool Edit(IWin32Window? owner, RecurrencePattern? pattern, DateTime start, out RecurrencePattern? result)
    {
        using RecurrenceDialog dlg = new RecurrenceDialog(pattern, start);
        bool ok = dlg.ShowDialog(owner) == DialogResult.OK;
        result = ok ? dlg.Pattern : pattern;
        return ok;
    }

    /// <summary>Wochentag-Checkboxen inkl. zugehörigem <see cref="DayOfWeek"/> — in Monday-first-Reihenfolge.</summary>
    private (CheckBox Box, DayOfWeek Day)[] DayBoxes => new (CheckBox, DayOfWeek)[]
    {
        (chkMonday, DayOfWeek.Monday), (chkTuesday, DayOfWeek.Tuesday), (chkWednesday, DayOfWeek.Wednesday),
        (chkThursday, DayOfWeek.Thursday), (chkFriday, DayOfWeek.Friday), (chkSaturday, DayOfWeek.Saturday),
        (chkSunday, DayOfWeek.Sunday)
    };

    /// <summary>
    /// Control values are read only by btnOk_Click, so this method is the only place that sets them
    /// from the input pattern.
    /// </summary>
    private void RecurrenceDialog_Load(object? sender, EventArgs e)
    {
        if (DesignMode) return;

        Icon = IxneVioAppContext.WindowIcon;

        _loading = true;

        // Lokalisierte Wochentags- und Monatsnamen in den Controls einsetzen.
        var ci = System.Globalization.CultureInfo.CurrentCulture;
        foreach ((CheckBox box, DayOfWeek day) in DayBoxes)
            box.Text = ci.DateTimeFormat.GetDayName(day);
        cboMonth.Items.Clear();
        for (int m = 1; m <= 12; m++)
            cboMonth.Items.Add(ci.DateTimeFormat.GetMonthName(m));

        lblStartValue.Text = _start.ToString("dddd, d. MMMM yyyy", ci);

        // Vorhandenes Muster laden, sonst Neuanlage (Standard: wöchentlich am Starttag).
        RecurrencePattern? pattern = _pattern;

        // A missing pattern or one with frequency None opens as weekly.
        RecurrenceFrequency freq = pattern?.Frequency ?? RecurrenceFrequency.Weekly;
        if (freq == RecurrenceFrequency.None) freq = RecurrenceFrequency.Weekly;
        rbDaily.Checked = freq == RecurrenceFrequency.Daily;
        rbWeekly.Checked = freq == RecurrenceFrequency.Weekly;
        rbMonthly.Checked = freq == RecurrenceFrequency.Monthly;
        rbYearly.Checked = freq == RecurrenceFrequency.Yearly;
        // Out-of-range stored intervals are clamped into the spinner's 1–999 range rather than
        // throwing.
        nudInterval.Value = Math.Clamp(pattern?.Interval ?? 1, 1, 999);

        // With no stored weekdays, only the start's weekday is checked. For example, a start on a
        // Wednesday checks just Wednesday.
        List<DayOfWeek> days = pattern?.DaysOfWeek is { Count: > 0 } d ? d : new List<DayOfWeek> { _start.DayOfWeek };
        foreach ((CheckBox box, DayOfWeek day) in DayBoxes)
            box.Checked = days.Contains(day);

        // Monthly and yearly share one day value. A pattern with DayOfMonth 0 falls back to the
        // start's day, e.g. the 15th.
        int day0 = pattern is not null && pattern.DayOfMonth > 0 ? pattern.DayOfMonth : _start.Day;
        nudMonthDay.Value = Math.Clamp(day0, 1, 31);
        nudYearDay.Value = Math.Clamp(day0, 1, 31);
        // Month is 1-based and the combo index is 0-based. Stored month 3 selects index 2; a start
        // in December selects index 11.
        cboMonth.SelectedIndex = Math.Clamp((pattern is not null && pattern.Month > 0 ? pattern.Month : _start.Month) - 1, 0, 11);

        // Beendigung: per Anzahl, per Datum oder ohne Ende.
        dtpEndBy.MinDate = _start.Date;
        // A stored end date earlier than the start is raised to the start date, because the
        // picker's MinDate is the start.
        if (pattern?.EndDate is { } end)
        {
            dtpEndBy.Value = end.Date < _start.Date ? _start.Date : end.Date;
            rbEndBy.Checked = true;
        }
        else if (pattern is { Count: > 0 })
        {
            nudCount.Value = Math.Clamp(pattern.Count, 1, 999);
            rbEndAfter.Checked = true;
            // The end picker is preset three months after the start, e.g. 15 Jan → 15 Apr.
            dtpEndBy.Value = _start.Date.AddMonths(3);
        }
        else
        {
            rbNoEnd.Checked = true;
            dtpEndBy.Value = _start.Date.AddMonths(3);
        }

        // Remove is offered only when an actual recurrence was passed in.
        btnRemove.Enabled = pattern is not null && pattern.Frequency != RecurrenceFrequency.None;

        // The flag is cleared before the panels are shown, so user edits from here on select the
        // matching end option.
        _loading = false;
        UpdatePatternPanels();
    }

    /// <summary>Zeigt je nach Häufigkeit die passenden Optionen (Wochentage / Tag im Monat / Tag im Jahr).</summary>
    private void UpdatePatternPanels()
    {
        pnlWeekly.Visible = rbWeekly.Checked;
        pnlMonthly.Visible = rbMonthly.Checked;
        pnlYearly.Visible = rbYearly.Checked;
        lblUnit.Text = rbDaily.Checked ? "Tag(e)" : rbWeekly.Checked ? L.T("Woche(n) am:") : rbMonthly.Checked ? "Monat(e)" : "Jahr(e)";
    }

    private void rbPattern_CheckedChanged(object? sender, EventArgs e)
    {
        if (sender is RadioButton rb && rb.Checked) UpdatePatternPanels();
    }

    private void nudCount_ValueChanged(object? sender, EventArgs e)
    {
        // Changing the count implies "ends after", so that option is selected automatically.
        if (!_loading) rbEndAfter.Checked = true;
    }

    private void dtpEndBy_ValueChanged(object? sender, EventArgs e)
    {
        if (!_loading) rbEndBy.Checked = true;
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Any frequency other than daily, weekly or monthly is saved as yearly.
        var result = new RecurrencePattern
        {
            Frequency = rbDaily.Checked ? RecurrenceFrequency.Daily
                      : rbWeekly.Checked ? RecurrenceFrequency.Weekly
                      : rbMonthly.Checked ? RecurrenceFrequency.Monthly
                      : RecurrenceFrequency.Yearly,
            Interval = (int)nudInterval.Value
        };

        switch (result.Frequency)
        {
            case RecurrenceFrequency.Weekly:
                // Days are collected in Monday-first order from DayBoxes.
                result.DaysOfWeek = DayBoxes.Where(d => d.Box.Checked).Select(d => d.Day).ToList();
                if (result.DaysOfWeek.Count == 0)
                {
                    MessageBox.Show(this, L.T("Bitte mindestens einen Wochentag auswählen."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return; // Dialog bleibt offen
                }
                break;
            case RecurrenceFrequency.Monthly:
                result.DayOfMonth = (int)nudMonthDay.Value;
                break;
            case RecurrenceFrequency.Yearly:
                result.DayOfMonth = (int)nudYearDay.Value;
                result.Month = cboMonth.SelectedIndex + 1;
                // The check uses a leap year, so 29 February is accepted. 30 February or 31 April
                // keeps the dialog open with a message.
                if (result.DayOfMonth > DateTime.DaysInMonth(2024, result.Month))
                {
                    MessageBox.Show(this, L.T("Diesen Tag gibt es im gewählten Monat nicht."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return; // Dialog bleibt offen
                }
                break;
        }

        // At most one limit is stored. "No end" leaves both Count and EndDate unset, and EndDate
        // keeps only the date with an unspecified kind.
        if (rbEndAfter.Checked) result.Count = (int)nudCount.Value;
        else if (rbEndBy.Checked) result.EndDate = DateTime.SpecifyKind(dtpEndBy.Value.Date, DateTimeKind.Unspecified);

        Pattern = result;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnRemove_Click(object? sender, EventArgs e)
    {
        // Removing still closes with OK, so the caller sees success with a null pattern.
        Pattern = null;
        DialogResult = DialogResult.OK;
        Close();
    }
}
