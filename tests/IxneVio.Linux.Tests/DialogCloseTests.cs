/*
 * Opens a question dialog and an input dialog on a plain owner window and closes each with Close
 * instead of a button. The question must then answer with a negative index and the input with
 * null.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux.Views;

namespace IxneVio.Linux.Tests;

/// <summary>A question or input dialog closed by its window frame, without a button, counts as cancel.</summary>
public sealed class DialogCloseTests
{
    [Fact]
    public async Task Dialog_closed_without_a_button_gives_cancel()
    {
        await TestAppBuilder.Session.Dispatch(async () =>
        {
            var owner = new Window();
            owner.Show();
            try
            {
                var answer = new DialogWindow("Frage", "Neu starten?", ["Ja", "Nein"]).ShowDialog<int>(owner);
                owner.OwnedWindows.OfType<DialogWindow>().Single().Close();
                Assert.True(await answer < 0);

                var text = Dialogs.InputAsync(owner, "Name", "Neuer Name:", "Liste");
                owner.OwnedWindows.OfType<DialogWindow>().Single().Close();
                Assert.Null(await text);
            }
            finally
            {
                // The owner is closed in finally, so a failed assertion leaves no window open in
                // the shared headless session.
                owner.Close();
            }
            return true;
        }, CancellationToken.None);
    }
}
