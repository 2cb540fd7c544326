/*
 * Drives the tasks module through its controls: NewItem opens an owned task window, a subject is
 * typed and saved, and the test then polls the task list until an entry with that subject shows
 * up.
 */
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using static IxneVio.Linux.Tests.PimProgram;

namespace IxneVio.Linux.Tests;

/// <summary>The tasks view follows the store: a task saved in the task window appears without choosing another list.</summary>
public sealed class TasksViewRefreshTests
{
    [Fact]
    public Task Saved_task_appears_in_the_list() => RunAsync("Tasks", async (window, session) =>
    {
        var view = window.FindControl<TasksView>("TasksModule")!;
        var list = view.FindControl<ListBox>("TaskList")!;
        view.NewItem();
        await Until(() => window.OwnedWindows.OfType<TaskWindow>().Any());
        var task = window.OwnedWindows.OfType<TaskWindow>().Single();
        await Pump();
        task.FindControl<TextBox>("SubjectBox")!.Text = "Steuererklärung abgeben";
        Click(task.FindControl<Button>("SaveButton")!);

        // No other list is selected first, so the entry can only come from the view refreshing on
        // its own after the save.
        await Until(() => list.Items.OfType<TaskEntry>().Any(e => e.Task?.Subject == "Steuererklärung abgeben"));
    });
}
