using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Services;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>
/// "Terminvereinbarung" against the booking server stand-in (.ci/servers/booking.sh, 127.0.0.1:22091), set as
/// the profile's "Terminserver" option: addresses are suggested from the name, publishing the page is refused
/// for the licence and the window shows the server's answer.
/// </summary>
public sealed class BookingWindowTests
{
    [Fact]
    public Task Publish_gets_licence_refusal_and_slugs_are_suggested() => RunAsync("Mail", async (window, session) =>
    {
        var options = await AppOptions.LoadAsync(session.Store);
        options.BookingServerUrl = "http://127.0.0.1:22091";
        await options.SaveAsync(session.Store);
        session.ApplyServerOptions(options);

        var booking = new BookingWindow(session);
        _ = booking.ShowDialog(window);
        var ok = booking.FindControl<Button>("OkButton")!;
        await Until(() => ok.IsEnabled);
        booking.FindControl<TextBox>("OwnerBox")!.Text = "Jürgen Müller";
        booking.FindControl<TextBox>("NotifyBox")!.Text = "alice@ixnevio.test";
        Click(booking.FindControl<Button>("SuggestButton")!);
        var slugs = booking.FindControl<ComboBox>("SlugBox")!;
        await Until(() => slugs.SelectedItem is "juergen-mueller");
        Assert.Contains("mueller", slugs.Items.OfType<string>());

        booking.FindControl<CheckBox>("EnabledBox")!.IsChecked = true;
        Click(ok);
        await Until(() => booking.OwnedWindows.OfType<DialogWindow>().Any());
        var answer = booking.OwnedWindows.OfType<DialogWindow>().Single();
        Assert.StartsWith("Für die Buchungsseite ist ein Lizenzschlüssel nötig", answer.FindControl<SelectableTextBlock>("MessageText")!.Text);
        answer.Close();
    });
}
