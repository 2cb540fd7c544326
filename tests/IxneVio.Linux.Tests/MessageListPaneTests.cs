/*
 * Both tests open the main window at a fixed size on a fresh profile whose local inbox holds one
 * imported message. One test switches the reading pane to right, bottom and off, reloading options
 * each time, and checks that every column header button's drawn area lies inside the list pane.
 * The other clicks a message row, presses Enter and expects a message window among the owned
 * windows. Shown computes the drawn area by intersecting window-space bounds with each clipping
 * ancestor.
 */
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The message list of the mail module: its column header and opening a message with Enter.</summary>
public sealed class MessageListPaneTests : IDisposable
{
    static HeadlessUnitTestSession Session => TestAppBuilder.Session;
    readonly string _folder = NewFolder();

    public void Dispose() => DeleteFolder(_folder);

    /// <summary>Opens the main window on a fresh profile whose local inbox holds one message.</summary>
    async Task WithMainWindowAsync(Func<MainWindow, ProfileSession, Task> test)
    {
        UseFolder(_folder);
        await Session.Dispatch(() => OpenMainWindowAsync(DefaultProfile(), new MainWindow { Width = 1400, Height = 900 }, async (window, session) =>
        {
            var local = await session.Accounts.EnsureLocalAccountAsync();
            var inbox = (await session.Store.GetFoldersAsync(local.Id)).Single(f => f.Special == SpecialFolder.Inbox);
            // The raw message uses CRLF line ends and a blank line before the body. A new Guid in
            // the subject and in the Message-ID keeps each import distinct.
            await session.Mail.ImportAsync(inbox, Encoding.UTF8.GetBytes(
                "From: Anna <anna@ixnevio.test>\r\nTo: bob@ixnevio.test\r\nSubject: Liste " + Guid.NewGuid() +
                "\r\nDate: Mon, 2 Mar 2026 10:00:00 +0100\r\nMessage-ID: <" + Guid.NewGuid() + "@ixnevio.test>\r\n\r\nHallo\r\n"));
            await window.AttachAsync(session, offerAccounts: false);
            await Pump(20);
            await test(window, session);
            return true;
        }), CancellationToken.None);
    }

    [Fact]
    public async Task Column_header_stays_inside_the_list_column_for_each_reading_pane_position()
    {
        await WithMainWindowAsync(async (window, session) =>
        {
            var listPane = window.FindControl<Control>("ListPane")!;
            var header = window.FindControl<Border>("ColumnHeaderHost")!;
            foreach (var position in new[] { ReadingPanePosition.Right, ReadingPanePosition.Bottom, ReadingPanePosition.Off })
            {
                var options = await AppOptions.LoadAsync(session.Store);
                options.ReadingPane = position;
                await options.SaveAsync(session.Store);
                await window.ReloadOptionsAsync();
                await Pump(20);

                Assert.True(header.IsVisible);
                // The list pane's bounds are mapped into window coordinates as an axis-aligned
                // box, the frame each header button has to fit in.
                var column = new Rect(listPane.Bounds.Size).TransformToAABB(listPane.TransformToVisual(window)!.Value);
                foreach (var button in header.Child!.GetVisualChildren())
                {
                    var shown = Shown(button, window);
                    // A button with no drawn width passes, because it is clipped away entirely and
                    // so cannot show outside the column.
                    Assert.True(shown.Width <= 0 || column.Contains(shown), $"{position}: {shown} outside {column}");
                }
            }
        });
    }

    [Fact]
    public async Task Enter_on_a_selected_message_opens_its_window()
    {
        await WithMainWindowAsync((window, _) =>
        {
            var row = window.FindControl<ListBox>("MessageList")!.GetVisualDescendants().OfType<ListBoxItem>()
                .First(i => i.DataContext is MessageEntry { Item: not null });
            // The row's centre is turned into window coordinates, so the simulated press lands on
            // the row and selects it.
            var at = row.TranslatePoint(new Point(row.Bounds.Width / 2, row.Bounds.Height / 2), window)!.Value;
            window.MouseDown(at, MouseButton.Left);
            window.MouseUp(at, MouseButton.Left);
            // RunJobs drains the dispatcher queue, so the selection from the click takes effect
            // before Enter is pressed.
            Dispatcher.UIThread.RunJobs();

            window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
            window.KeyReleaseQwerty(PhysicalKey.Enter, RawInputModifiers.None);
            Dispatcher.UIThread.RunJobs();

            Assert.Contains(window.OwnedWindows, w => w is MessageWindow);
            return Task.CompletedTask;
        });
    }

    /// <summary>The part of a control that is drawn: its bounds in window coordinates, cut by every clipping ancestor.</summary>
    static Rect Shown(Visual visual, Visual root)
    {
        var shown = new Rect(visual.Bounds.Size).TransformToAABB(visual.TransformToVisual(root)!.Value);
        // Walking up to the root, each ancestor with ClipToBounds cuts the rect down. For example,
        // a button 300 wide under a clipping parent 200 wide at the same origin is left 200 wide.
        for (var parent = visual.GetVisualParent(); parent != null; parent = parent.GetVisualParent())
            if (parent.ClipToBounds)
                shown = shown.Intersect(new Rect(parent.Bounds.Size).TransformToAABB(parent.TransformToVisual(root)!.Value));
        return shown;
    }
}
