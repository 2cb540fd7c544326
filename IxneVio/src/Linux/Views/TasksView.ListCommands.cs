/*
 * Handles the task-list side of the tasks module: dragging tasks onto another list, creating,
 * renaming and deleting lists, copying selected rows to the clipboard, and the task search fields.
 * A drop takes the pending tasks from _dragged, which is filled elsewhere, and moves them one at a
 * time through the session. Each list command changes data through the session, sets _selectedKey
 * so that the following ReloadAsync selects the intended list, and shows any exception in an error
 * dialog instead of throwing it. Commands return early when there is no session or no selected
 * list.
 */
using System.Collections.Concurrent;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;

using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Aufgabenmodul: Aufgabenlisten links, die Aufgaben der gewählten Liste rechts.
/// </summary>
public partial class TasksView : UserControl, IModuleView
{
    /// <summary>
    /// The drag and drop handlers only check that this format is present; the tasks that are moved
    /// are read from _dragged, not from the drag data.
    /// </summary>
    private static readonly DataFormat<string> DragFormat =
        DataFormat.CreateInProcessFormat<string>("IxneVio.TaskIds");

    /// <summary>Aufgaben per Ziehen auf eine andere Aufgabenliste verschieben.</summary>
    private void SetUpDrop()
    {
        DragDrop.SetAllowDrop(FolderList, true);
        FolderList.AddHandler(DragDrop.DragOverEvent, (_, e) =>
        {
            // Move is offered only when the data carries this format and the pointer is over a
            // writable list; otherwise None tells the user the drop is refused.
            e.DragEffects = e.DataTransfer.Contains(DragFormat) && DropTarget(e) != null
                ? DragDropEffects.Move
                : DragDropEffects.None;
            e.Handled = true;
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        FolderList.AddHandler(DragDrop.DropEvent, async (_, e) =>
        {
            var target = DropTarget(e);
            if (target == null || !e.DataTransfer.Contains(DragFormat))
            {
                return;
            }
            e.Handled = true;
            // _dragged is copied and replaced before the await, so a new drag started during the
            // move begins with an empty list.
            var tasks = _dragged.ToList();
            _dragged = new List<TaskItem>();
            await MoveAsync(tasks, target);
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    private static FolderItem? DropTarget(DragEventArgs e)
    {
        // Walks up from the visual under the pointer to the enclosing tree item, which may be the
        // visual itself; empty space or an entry without a folder yields null.
        var entry = (e.Source as Visual)?.FindAncestorOfType<TreeViewItem>(true)?.DataContext as PimFolderEntry;
        var folder = entry?.Folder;
        // Read-only lists are rejected here, so both DragOver and Drop refuse them.
        if (folder == null || folder.ReadOnly)
        {
            return null;
        }
        return folder;
    }

    private async Task MoveAsync(List<TaskItem> tasks, FolderItem target)
    {
        if (tasks.Count == 0 || _session == null)
        {
            return;
        }
        try
        {
            // An exception stops the loop: tasks already moved stay moved, the reload is skipped,
            // and the error dialog is shown.
            foreach (var task in tasks)
            {
                TaskWindow.CloseFor(task.Id);
                await Session.Items.MoveTaskAsync(task, target);
            }
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Aufgaben verschieben"), ex);
        }
    }

    private async Task NewListAsync()
    {
        if (_session == null)
        {
            return;
        }
        try
        {
            // The account is chosen in this order: the explicitly selected account, then the
            // selected list's account, then the account of the default tasks folder.
            var accountId = _selectedAccountId
                ?? SelectedList?.AccountId
                ?? (await Session.Items.GetDefaultFolderAsync(FolderKind.Tasks, true, null))?.AccountId;
            // If no loaded account matches, including a null id, the local account is used.
            var account = _accounts.FirstOrDefault(a => a.Id == accountId)
                ?? await Session.Accounts.GetLocalAccountAsync();
            var name = await Dialogs.InputAsync(Owner, L.T("Neue Aufgabenliste"),
                L.T("Name der neuen Aufgabenliste in „{0}“:", AccountName(account)), "");
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            var folder = await Session.Mail.CreateFolderAsync(account, null, name.Trim(), FolderKind.Tasks);
            // Selecting the new folder's id and clearing the account selection makes the reload
            // highlight the new list.
            _selectedKey = folder.Id;
            _selectedAccountId = null;
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Aufgabenliste anlegen"), ex);
        }
    }

    private async Task RenameListAsync()
    {
        var folder = SelectedList;
        if (folder == null)
        {
            return;
        }
        try
        {
            var name = await Dialogs.InputAsync(Owner, L.T("Aufgabenliste umbenennen"),
                L.T("Neuer Name der Aufgabenliste:"), folder.Name);
            // A blank name or a name that only differs by surrounding spaces skips the rename
            // call.
            if (string.IsNullOrWhiteSpace(name) || name.Trim() == folder.Name)
            {
                return;
            }
            await Session.Mail.RenameFolderAsync(folder, name.Trim());
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Aufgabenliste umbenennen"), ex);
        }
    }

    private async Task DeleteListAsync()
    {
        var folder = SelectedList;
        if (folder == null)
        {
            return;
        }
        try
        {
            var standard = await Session.Store.GetDefaultFolderAsync(folder.AccountId, FolderKind.Tasks);
            // Ids are compared, so an account's default task list can never be deleted; a missing
            // default folder lets the deletion go ahead.
            if (standard?.Id == folder.Id)
            {
                await Dialogs.InfoAsync(Owner, L.T("Liste löschen"),
                    L.T("Die Standard-Aufgabenliste eines Kontos kann nicht gelöscht werden."));
                return;
            }
            var answer = await new DialogWindow(L.T("Liste löschen"),
                L.T("Die Aufgabenliste „{0}“ mit allen darin enthaltenen Aufgaben löschen?", folder.Name),
                new[] { L.T("Ja"), L.T("Nein") }, false, false, null).ShowDialog<int>(Owner);
            // Only index 0, the first button ("Ja"), confirms the deletion.
            if (answer != 0)
            {
                return;
            }
            await Session.Mail.DeleteFolderAsync(folder);
            // The deleted list can no longer be selected, so the selection falls back to the
            // all-tasks entry.
            _selectedKey = AllKey;
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Aufgabenliste löschen"), ex);
        }
    }

    /// <summary>Gewählte Aufgaben und gekennzeichnete Nachrichten als Dateien und Text kopieren.</summary>
    private async Task CopySelectedAsync()
    {
        var rows = SelectedRows;
        // A row that has a task counts only as a task; its mail is taken only when the row has no
        // task.
        var tasks = rows.Where(r => r.Task != null).Select(r => r.Task).ToList();
        var mails = rows.Where(r => r.Task == null && r.Mail != null).Select(r => r.Mail).ToList();
        if (tasks.Count == 0 && mails.Count == 0)
        {
            return;
        }
        try
        {
            var files = ItemClipboard.TaskFiles(tasks);
            if (mails.Count > 0)
            {
                files.AddRange(await ItemClipboard.MessageFilesAsync(Session, mails, default));
            }
            // Empty text parts are dropped, so with tasks only there is no trailing blank line;
            // when both parts are present, one blank line separates them.
            var text = string.Join(Environment.NewLine + Environment.NewLine,
                new[] { ItemClipboard.TasksAsText(tasks), ItemClipboard.MessagesAsText(mails) }
                    .Where(t => t.Length > 0));
            await ClipboardCommands.CopyAsync(TopLevel.GetTopLevel(this), files, text);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Owner, L.T("Kopieren"), ex);
        }
    }

    /// <summary>Die bei der Suche in Aufgaben berücksichtigten Felder.</summary>
    public int SearchFields => _options.TasksSearchFields;

    /// <summary>Die Suchfelder ändern und in den Optionen speichern.</summary>
    public void SetSearchFields(int fields)
    {
        if (_session == null || fields == _options.TasksSearchFields)
        {
            return;
        }
        // The new value applies at once in memory; saving runs without being awaited, and a
        // failure is only logged.
        _options.TasksSearchFields = fields;
        _ = SaveSearchFieldsAsync(fields);
    }

    private async Task SaveSearchFieldsAsync(int fields)
    {
        try
        {
            await _options.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            Log.Error("Suchfelder speichern", ex);
        }
        // Eingetragene Suche mit den neuen Feldern erneut anwenden.
        if (_search.Length > 0)
        {
            FillList();
        }
    }

    private bool IsRelevantChange(ChangeEntry change)
    {
        // Task changes always matter; message changes matter only while the flagged view is
        // selected, because that view lists messages.
        return change.Collection == Collections.Tasks.Name
            || (_selectedKey == FlaggedKey && change.Collection == Collections.Messages.Name);
    }

    private void OnVisibilityChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // The view's own status text is put back into the main window's status bar each time the
        // view becomes visible.
        if (e.Property == IsVisibleProperty && IsVisible && _owner is MainWindow main)
        {
            main.SetStatus(_status);
        }
    }

    internal static string FormatCount(long n)
    {
        // Zero or negative counts give an empty string, so 0 shows nothing and 5 shows "5".
        if (n <= 0)
        {
            return string.Empty;
        }
        return n.ToString();
    }
}
