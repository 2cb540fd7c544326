using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Wählt einen Tag im Kalenderblatt; Doppelklick oder OK übernimmt ihn.</summary>
public sealed class DatePickerWindow : Window
{
    private readonly Calendar _calendar = new() { SelectionMode = CalendarSelectionMode.SingleDate };

    public DatePickerWindow()
    {
        Width = 320;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var ok = new Button { Content = L.T("OK"), IsDefault = true, MinWidth = 90 };
        var cancel = new Button { Content = L.T("Abbrechen"), IsCancel = true, MinWidth = 90 };
        ok.Click += (_, _) => Close(_calendar.SelectedDate?.Date);
        cancel.Click += (_, _) => Close(null);
        _calendar.DoubleTapped += (_, _) => Close(_calendar.SelectedDate?.Date);
        Content = new StackPanel
        {
            Margin = new Thickness(12),
            Spacing = 10,
            Children =
            {
                _calendar,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
            }
        };
    }

    /// <summary>Fragt nach einem Tag; <c>null</c> bei Abbruch.</summary>
    public static async Task<DateTime?> PickAsync(Window owner, string title, DateTime? initial = null)
    {
        var window = new DatePickerWindow { Title = title };
        var day = (initial ?? DateTime.Today).Date;
        window._calendar.SelectedDate = day;
        window._calendar.DisplayDate = day;
        return await window.ShowDialog<DateTime?>(owner);
    }

    /// <summary>Der Freitag dieser Woche (ab Samstag der der nächsten), um Mitternacht.</summary>
    public static DateTime EndOfWeekFriday(DateTime now)
    {
        var today = now.Date;
        int days = ((int)DayOfWeek.Friday - (int)today.DayOfWeek + 7) % 7;
        return today.AddDays(days);
    }
}
