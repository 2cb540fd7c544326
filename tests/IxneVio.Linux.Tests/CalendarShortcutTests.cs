/*
 * Drives the calendar module through keyboard shortcuts in the headless main window and watches
 * the shared view model's Date and Span, once with the focus outside the module.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>
/// The calendar module answers its shortcuts wherever the focus is in the main window: Alt+Home goes to today, Ctrl+Alt+4
/// shows the month, Ctrl+Alt+1 the day again.
/// </summary>
public sealed class CalendarShortcutTests
{
    [Fact]
    public Task Shortcuts_change_date_and_view() => RunAsync("Calendar", async (window, session) =>
    {
        var view = window.FindControl<CalendarView>("CalendarModule")!;
        var grid = view.GetVisualDescendants().OfType<CalendarTimeGrid>().Single();
        var month = view.GetVisualDescendants().OfType<CalendarMonthGrid>().Single();
        var model = grid.Model;
        // Moving forward first puts the date past today, so Alt+Home has something to change.
        Click(view.GetVisualDescendants().OfType<RibbonButton>().Single(b => b.Text == "Weiter"));
        await Until(() => model.Date > DateTime.Today);
        // Focus starts inside the calendar time grid.
        grid.Focus();

        window.KeyPress(Key.Home, RawInputModifiers.Alt, PhysicalKey.Home, null);
        await Until(() => model.Date == DateTime.Today);
        // Going to today keeps the work-week span.
        Assert.Equal(CalendarSpan.WorkWeek, model.Span);

        // Focus moves to the navigation button outside the module; the next assert confirms this
        // before the shortcut is sent.
        window.FindControl<NavButton>("NavCalendar")!.Focus();
        Assert.False(view.IsKeyboardFocusWithin);
        window.KeyPress(Key.D4, RawInputModifiers.Control | RawInputModifiers.Alt, PhysicalKey.Digit4, null);
        await Until(() => model.Span == CalendarSpan.Month && month.IsVisible);
        // Switching the view keeps the date that Alt+Home set.
        Assert.Equal(DateTime.Today, model.Date);

        window.KeyPress(Key.D1, RawInputModifiers.Control | RawInputModifiers.Alt, PhysicalKey.Digit1, null);
        // Going back to the day view must also hide the month grid.
        await Until(() => model.Span == CalendarSpan.Day && !month.IsVisible);
    });
}
