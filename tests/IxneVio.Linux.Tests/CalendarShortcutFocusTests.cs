using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The calendar's shortcuts act while it is shown even with the focus outside it, back and forth between month and day.</summary>
public sealed class CalendarShortcutFocusTests
{
    [Fact]
    public Task Shortcuts_act_with_focus_on_navigation() => RunAsync("Calendar", async (window, session) =>
    {
        var view = window.FindControl<CalendarView>("CalendarModule")!;
        var model = view.GetVisualDescendants().OfType<CalendarTimeGrid>().Single().Model;
        var month = view.GetVisualDescendants().OfType<CalendarMonthGrid>().Single();
        window.FindControl<NavButton>("NavCalendar")!.Focus();
        Assert.False(view.IsKeyboardFocusWithin);

        window.KeyPress(Key.D4, RawInputModifiers.Control | RawInputModifiers.Alt, PhysicalKey.Digit4, null);
        await Until(() => model.Span == CalendarSpan.Month && month.IsVisible);

        window.KeyPress(Key.D1, RawInputModifiers.Control | RawInputModifiers.Alt, PhysicalKey.Digit1, null);
        await Until(() => model.Span == CalendarSpan.Day && !month.IsVisible);
    });
}
