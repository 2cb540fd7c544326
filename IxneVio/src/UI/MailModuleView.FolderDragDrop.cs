/*
 * Handles drag-and-drop on the folder tree in two modes: reordering favorite or mailbox nodes when
 * the data carries MailboxDragFormat, and dropping mail item ids or external files onto a folder
 * node. DragOver picks the allowed effect and keeps the highlighted node in _dropTarget, which
 * DragLeave and DragDrop clear. DragDrop works out the target again from the drop point, then
 * imports, copies or moves asynchronously.
 */
using WelnoTix.AppServices.WinForms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
{
    /// <summary>
    /// A favorite may only land on another favorite. Any other node climbs from the node under the
    /// cursor to its top-level ancestor, which must be a mailbox node. A dragged name that matches
    /// no node gives null, and so does dropping a node onto itself.
    /// </summary>
    private TreeNode? MailboxDropTarget(DragEventArgs e, string draggedName)
    {
        var target = folderTree.GetNodeAt(folderTree.PointToClient(new Point(e.X, e.Y)));
        var dragged = FindNode(folderTree.Nodes, draggedName);
        if (dragged is null) return null;
        // favorite -> onto another favorite; mailbox -> onto the top-level section under the cursor
        TreeNode? section;
        if (IsFavoriteNode(dragged))
        {
            section = IsFavoriteNode(target) ? target : null;
        }
        else
        {
            while (target?.Parent is not null) target = target.Parent;
            section = IsMailboxNode(target) ? target : null;
        }
        return section != dragged ? section : null;
    }

    private void folderTree_DragOver(object? sender, DragEventArgs e)
    {
        var point = folderTree.PointToClient(new Point(e.X, e.Y));
        if (e.Data?.GetDataPresent(MailboxDragFormat) == true)
        {
            var target = MailboxDropTarget(e, (string)e.Data.GetData(MailboxDragFormat)!);
            e.Effect = target is null ? DragDropEffects.None : DragDropEffects.Move;
            // DragOver fires on every mouse move, so the tree is only invalidated when the
            // highlighted node actually changes.
            if (_dropTarget != target)
            {
                _dropTarget = e.Effect == DragDropEffects.None ? null : target;
                folderTree.Invalidate();
            }
            return;
        }

        var node = folderTree.GetNodeAt(point);
        var folder = node?.Tag as FolderItem;
        var descriptorDrag = e.Data?.GetDataPresent("IxneVio.MailItemIds") ?? false;
        var externalDrag = e.Data?.GetDataPresent(DataFormats.FileDrop) ?? false;
        // Bit 8 of KeyState is the Ctrl key, so DropDecision can choose copy over move. Any other
        // DropEffect refuses the drop.
        e.Effect = MailCommands.DropDecision(folder, descriptorDrag, externalDrag,
            (e.KeyState & 8) != 0) switch
            {
                DropEffect.Copy => DragDropEffects.Copy,
                DropEffect.Move => DragDropEffects.Move,
                _ => DragDropEffects.None
            };
        if (_dropTarget != node)
        {
            _dropTarget = e.Effect == DragDropEffects.None ? null : node;
            folderTree.Invalidate();
        }
        // Auto-scrolls while dragging: within 20 pixels of the top or bottom edge, the
        // neighbouring visible node is brought into view.
        if (point.Y < 20 && node?.PrevVisibleNode is TreeNode previous)
        {
            previous.EnsureVisible();
        }
        else if (point.Y > folderTree.Height - 20)
        {
            if (node?.NextVisibleNode is TreeNode next) next.EnsureVisible();
        }
    }

    private void folderTree_DragLeave(object? sender, EventArgs e)
    {
        _dropTarget = null;
        folderTree.Invalidate();
    }

    private async void folderTree_DragDrop(object? sender, DragEventArgs e)
    {
        // The highlight is cleared first so it also disappears when the drop is rejected below.
        _dropTarget = null;
        folderTree.Invalidate();

        if (e.Data?.GetData(MailboxDragFormat) is string draggedName)
        {
            var section = MailboxDropTarget(e, draggedName);
            var dragged = section is null ? null : FindNode(folderTree.Nodes, draggedName);
            if (section is not null && dragged is not null) await MoveNodeAsync(dragged, MoveIndex(section));
            return;
        }

        var node = folderTree.GetNodeAt(folderTree.PointToClient(new Point(e.X, e.Y)));
        if (node?.Tag is not FolderItem target || e.Data is null) return;
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files) await ImportFilesAsync(target, files);
            return;
        }
        var data = e.Data.GetData("IxneVio.MailItemIds");
        if (data is not string[] ids) return;
        // Only ids still present in the message list are used; if none match, the drop does
        // nothing.
        var items = messageList.Items.Where(i => ids.Contains(i.Id)).ToList();
        if (items.Count == 0) return;
        try
        {
            if (e.Effect == DragDropEffects.Copy)
            {
                await Commands.CopyAsync(items, target);
            }
            else
            {
                // Items leave the list before the move is awaited, so the view updates at once. If
                // the move throws, the reload in the catch brings them back.
                messageList.RemoveItems(items.Select(i => i.Id));
                await Commands.MoveAsync(items, target);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(e.Effect == DragDropEffects.Copy ? L.T("Kopieren") : L.T("Verschieben"), ex);
            await ReloadMessagesAsync(keepSelection: true);
        }
    }

    /// <summary>
    /// The designer components container is disposed only on an explicit dispose, before the base
    /// control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
