/*
 * Handles the mail module's list commands and events: it loads the message list through the list
 * controller and pushes the result into the list, the reading pane and the status bar, enables
 * buttons from the selection, and runs delete, archive, junk, read, reply, forward, open and undo.
 * Most selection commands go through RunOnSelection. It does nothing on an empty selection or
 * without a session, awaits the action, reloads with the selection kept unless told not to, and
 * shows any error of the action. Selection changes feed the reading pane and arm a delayed
 * mark-read through _markReadCandidate and timerMarkRead, which SetRead and the tick handler clear
 * again.
 */
using System.Drawing;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Die Befehle der Nachrichtenliste (Neu, Löschen, Archiv, Antworten, Weiterleiten, Gelesen, Junk …),
/// das Laden der Liste und die Ereignisse von Liste, Ordnerbaum und Lesebereich.
/// </summary>
public partial class MailModuleView
{
    /// <summary>Die in der Liste gewählten Nachrichten.</summary>
    private List<MailItem> Selection => messageList.SelectedItems;

    /// <summary>Die eine gewählte Nachricht, sonst <c>null</c>.</summary>
    private MailItem? SingleSelection => Selection is { Count: 1 } s ? s[0] : null;

    // ---------- Liste laden ----------

    /// <summary>Lädt die Nachrichtenliste des aktuellen Ordners, der Suche oder der Korrespondenz neu.</summary>
    private async Task ReloadMessagesAsync(bool keepSelection = false)
    {
        // Without a session there is nothing to load, and _messagesDirty is left as it is.
        if (_session == null) return;
        // Before the await, so a change flagged while loading marks the list dirty again.
        _messagesDirty = false;
        try
        {
            // A null result leaves the list, the title label and the reading pane exactly as they
            // were.
            var result = await _list.LoadAsync();
            if (result == null) return;

            lblFolder.Text = result.Title;
            messageList.ShowRecipients = result.ShowRecipients;
            // Folder names are given the tree's path lookup only when the result asks for them;
            // otherwise null is passed.
            messageList.SetFolderNames(result.ShowFolderNames ? Tree.FolderPath : null);
            messageList.SetMailboxColors(MailboxColorLookup());
            messageList.EmptyText = result.EmptyText;
            // keepSelection is passed through, so reloads that follow a command can hold on to the
            // user's selection.
            messageList.SetItems(result.Items, keepSelection);
            messageList.SetFooter(result.Footer, result.FooterClickable);

            // The reading pane keeps its message only while that message is still listed.
            var shown = readingPane.Item;
            // For example, once the shown message's Id no longer appears in result.Items, as after
            // it was deleted or moved away, the pane is cleared.
            if (shown != null && result.Items.All(i => i.Id != shown.Id))
                readingPane.Clear();
            UpdateStatus();
            UpdateCommandState();
        }
        catch (Exception ex)
        {
            // Load errors go to the log and the status bar, not to a dialog, and are not rethrown,
            // so callers that await the reload carry on.
            Log.Error("Nachrichten laden", ex);
            _host.SetStatus(L.T("Fehler beim Laden: ") + ex.Message);
        }
    }

    /// <summary>Zeigt Anzahl und Ungelesene der Liste in der Statusleiste.</summary>
    private void UpdateStatus()
    {
        // Both the host and a session are needed; otherwise the status text stays unchanged.
        if (_host == null || _session == null) return;
        var items = messageList.Items;
        // The counts come from the rows now in the list; for example, 12 listed items of which 3
        // have IsRead false give the numbers 12 and 3.
        _host.SetStatus(L.T("Elemente: {0}   Ungelesen: {1}", items.Count, items.Count(i => !i.IsRead)));
    }

    /// <summary>Schaltet die Befehle nach der Auswahl frei.</summary>
    private void UpdateCommandState()
    {
        var selected = Selection;
        var any = selected.Count > 0;
        var one = selected.Count == 1;
        // Most commands need at least one selected message, while reply and reply-all need exactly
        // one.
        btnDelete.Enabled = btnArchive.Enabled = btnMove.Enabled = btnCategorize.Enabled = btnFlag.Enabled = btnCreateTask.Enabled = any;
        btnReply.Enabled = btnReplyAll.Enabled = one;
        btnForward.Enabled = any;
        btnReadUnread.Enabled = any;
        // The caption follows MailCommands.ReadButton, the same value btnReadUnread_Click passes
        // to SetRead, so the label names what a click will do.
        if (any)
            btnReadUnread.Text = MailCommands.ReadButton(selected) ? L.T("Gelesen") : L.T("Ungelesen");
    }

    /// <summary>Der Pfad eines Ordners, z. B. „Konto › Posteingang › Projekte“.</summary>
    private string FolderPath(string folderId) => Tree.FolderPath(folderId);

    /// <summary>In „Alle Posteingänge“: die Farbe des Postfachs einer Nachricht.</summary>
    private Func<MailItem, Color?>? MailboxColorLookup()
    {
        // Colors apply only when the combined inbox view is listed; anywhere else null means no
        // color lookup.
        if (_list.CurrentFolderId != AllInboxesId) return null;
        var tree = Tree;
        var colors = new Dictionary<string, Color?>();
        foreach (var inbox in tree.AllInboxFolders())
        {
            var argb = tree.AllInboxesColor(inbox);
            // A stored value of 0 maps to null, so that inbox gets no color.
            colors[inbox.Id] = argb != 0 ? Theme.FromArgbInt(argb) : null;
        }
        // An empty map gives no lookup at all; otherwise an item whose FolderId is not one of the
        // inboxes gets null through GetValueOrDefault.
        return colors.Count == 0 ? null : item => colors.GetValueOrDefault(item.FolderId);
    }

    /// <summary>Springt über die Ordnerauswahl zu einem Ordner.</summary>
    private void GoToFolder()
    {
        if (_session == null) return;
        // A null result from the picker leaves the current folder selected.
        var target = FolderPickerDialog.Pick(this, Session, FolderKind.Mail, L.T("Gehe zu Ordner"));
        if (target != null) SelectFolder(target.Id);
    }

    /// <summary>Macht das letzte Löschen, Verschieben, Archivieren oder Junk-Markieren rückgängig.</summary>
    private async void UndoAsync()
    {
        // Returns at once when there is no session or the store reports nothing to undo.
        if (_session == null || !Session.Mail.CanUndo) return;
        try
        {
            var outcome = await Session.Mail.UndoAsync();
            // With a null outcome the list is not reloaded and no status is shown.
            if (outcome is not { } done) return;
            await ReloadMessagesAsync(keepSelection: true);
            // The wording depends on missing; for example, restored 3 and missing 1 report both
            // counts, while missing 0 mentions only the 3 restored.
            _host.SetStatus(done.missing > 0
                ? L.T("„{0}“ rückgängig gemacht: {1} wiederhergestellt, {2} nicht mehr vorhanden.", done.undo.Action, done.restored, done.missing)
                : L.T("„{0}“ rückgängig gemacht: {1} wiederhergestellt.", done.undo.Action, done.restored));
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Rückgängig"), ex);
        }
    }

    /// <summary>Importiert .eml-Dateien in einen Ordner.</summary>
    private async Task ImportFilesAsync(FolderItem folder, IEnumerable<string> files)
    {
        if (Commands == null) return;
        try
        {
            var count = await Commands.ImportEmlFilesAsync(folder, files);
            // The list is reloaded only when the import went into the folder that is currently
            // listed.
            if (folder.Id == _list.CurrentFolderId) await ReloadMessagesAsync(keepSelection: true);
            _host.SetStatus(L.T("{0} Nachricht(en) importiert.", count));
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("E-Mails importieren"), ex);
        }
    }

    /// <summary>Führt einen Befehl auf der Auswahl aus und meldet Fehler.</summary>
    private async void RunOnSelection(string title, Func<List<MailItem>, Task> action, bool reload = true)
    {
        // The selection is read once here, and that list is what the action receives.
        var selected = Selection;
        if (selected.Count == 0 || _session == null) return;
        try
        {
            await action(selected);
            // SetRead passes reload: false because it redraws the changed rows itself through
            // UpdateItem.
            if (reload) await ReloadMessagesAsync(keepSelection: true);
        }
        catch (Exception ex)
        {
            // A failing action shows a dialog titled with the command name and skips the reload.
            // The method is async void, so callers do not wait for it.
            Program.ShowError(title, ex);
        }
    }

    // ---------- Befehle ----------

    private async void btnNewMail_Click(object? sender, EventArgs e)
    {
        try
        {
            // A new message is sent from the account of the selected folder when there is one.
            var account = CurrentFolder is { } folder ? _accounts.FirstOrDefault(a => a.Id == folder.AccountId) : null;
            await _host.Compose.NewMessageAsync(_host, from: account);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Neue E-Mail"), ex);
        }
    }

    private void btnDelete_Click(object? sender, EventArgs e)
    {
        var selected = Selection;
        if (selected.Count == 0 || Commands == null) return;
        // ForeignDeleteQuestion returns null when no question is needed, and then the delete runs
        // without asking.
        var question = MailCommands.ForeignDeleteQuestion(selected, Tree, _list.CurrentFolderId);
        if (question != null && MessageBox.Show(this, question, L.T("Löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return;
        // Rows leave the list before DeleteAsync is awaited, so they disappear at once. The reload
        // afterwards rebuilds the list from the controller.
        RunOnSelection(L.T("Löschen"), items =>
        {
            messageList.RemoveItems(items.Select(i => i.Id));
            return Commands.DeleteAsync(items);
        });
    }

    private void mnuDeletePermanent_Click(object? sender, EventArgs e)
    {
        var selected = Selection;
        if (selected.Count == 0 || Commands == null) return;
        // This confirmation is always shown and names the count; for example, 3 selected messages
        // ask about 3.
        if (MessageBox.Show(this, L.T("{0} Nachricht(en) endgültig löschen? Das lässt sich nicht rückgängig machen.", selected.Count),
                L.T("Endgültig löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            return;
        RunOnSelection(L.T("Endgültig löschen"), items =>
        {
            messageList.RemoveItems(items.Select(i => i.Id));
            return Commands.DeletePermanentlyAsync(items);
        });
    }

    private void btnArchive_Click(object? sender, EventArgs e)
    {
        if (Commands == null) return;
        // ArchiveAsync gets a callback for removing rows, so only the messages it passes to that
        // callback leave the list before the reload.
        RunOnSelection(L.T("Archivieren"), items =>
            Commands.ArchiveAsync(items, Tree, moving => messageList.RemoveItems(moving.Select(i => i.Id))));
    }

    private void mnuCtxJunk_Click(object? sender, EventArgs e)
    {
        if (Commands == null) return;
        RunOnSelection(L.T("Junk"), async items =>
        {
            // A result of 0 moved messages is reported as a missing junk folder for the account.
            var moved = await Commands.JunkAsync(items, Tree, moving => messageList.RemoveItems(moving.Select(i => i.Id)));
            if (moved == 0) _host.SetStatus(L.T("Für dieses Konto gibt es keinen Junk-Ordner."));
        });
    }

    private async void btnReply_Click(object? sender, EventArgs e) => await ReplyAsync(false);

    private async void btnReplyAll_Click(object? sender, EventArgs e) => await ReplyAsync(true);

    private async Task ReplyAsync(bool all)
    {
        // With several messages selected the reading pane can still hold a message, and in that
        // case that message is the one answered.
        var item = readingPane.Item ?? SingleSelection;
        if (item == null) return;
        try
        {
            await _host.Compose.ReplyAsync(_host, item, all);
        }
        catch (Exception ex)
        {
            Program.ShowError(all ? L.T("Allen antworten") : L.T("Antworten"), ex);
        }
    }

    private async void btnForward_Click(object? sender, EventArgs e)
    {
        var selected = Selection;
        try
        {
            // Several selected messages are forwarded together; otherwise the pane's message or
            // the single selection is forwarded, and with neither nothing happens.
            if (selected.Count > 1)
                await _host.Compose.ForwardManyAsync(_host, selected);
            else if ((readingPane.Item ?? SingleSelection) is { } item)
                await _host.Compose.ForwardAsync(_host, item);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Weiterleiten"), ex);
        }
    }

    private async void mnuForwardAttachment_Click(object? sender, EventArgs e)
    {
        var selected = Selection;
        try
        {
            // Several messages take the same ForwardManyAsync path as plain forwarding; only a
            // single message is sent on with asAttachment.
            if (selected.Count > 1)
                await _host.Compose.ForwardManyAsync(_host, selected);
            else if (SingleSelection is { } item)
                await _host.Compose.ForwardAsync(_host, item, asAttachment: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Als Anlage weiterleiten"), ex);
        }
    }

    private async void mnuResend_Click(object? sender, EventArgs e)
    {
        if (SingleSelection is not { } item) return;
        try
        {
            await _host.Compose.ResendAsync(_host, item);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Erneut senden"), ex);
        }
    }

    private void btnReadUnread_Click(object? sender, EventArgs e)
    {
        var selected = Selection;
        if (selected.Count == 0) return;
        // ReadButton picks one direction for the whole selection, matching the caption that
        // UpdateCommandState set.
        SetRead(selected, MailCommands.ReadButton(selected));
    }

    private void mnuMarkRead_Click(object? sender, EventArgs e) => SetRead(Selection, true);

    private void mnuMarkUnread_Click(object? sender, EventArgs e) => SetRead(Selection, false);

    private void SetRead(List<MailItem> items, bool read)
    {
        if (items.Count == 0) return;
        // A message marked by hand is no longer waiting for the delayed mark-read.
        if (_markReadCandidate != null && items.Any(i => i.Id == _markReadCandidate.Id))
        {
            timerMarkRead.Stop();
            _markReadCandidate = null;
        }
        // RunOnSelection hands the current list selection to the action. Reload is off because
        // each changed row is redrawn in place.
        RunOnSelection(read ? L.T("Als gelesen markieren") : L.T("Als ungelesen markieren"), async list =>
        {
            await Session.Mail.SetReadAsync(list, read);
            foreach (var item in list) messageList.UpdateItem(item);
        }, reload: false);
    }

    private void mnuAllInboxesHide_Click(object? sender, EventArgs e)
    {
        // The menu offers hiding or showing again, whichever the selection needs.
        var hide = _list.AllInboxesMenu(Selection);
        // null means the hide/show entry does not apply to this selection, so nothing is done.
        if (hide is null) return;
        // hide.Value true hides the messages from the combined inbox, and false shows them again,
        // as the menu caption states.
        RunOnSelection(L.T("Alle Posteingänge"), items => Session.Mail.SetHiddenFromAllInboxesAsync(items.Select(i => i.Id), hide.Value));
    }

    private void mnuOpen_Click(object? sender, EventArgs e)
    {
        // At most ten of the selected messages are opened, each through OpenItem.
        foreach (var item in Selection.Take(10))
            OpenItem(item);
    }

    /// <summary>Öffnet eine Nachricht: Entwürfe und wartende Nachrichten zum Bearbeiten, sonst im eigenen Fenster.</summary>
    private async void OpenItem(MailItem item)
    {
        try
        {
            var folder = Tree.Find(item.FolderId);
            if (MailCommands.OpensForEditing(item, folder))
            {
                // A message waiting in the outbox is recalled before the draft editor opens it.
                if (folder?.Special == SpecialFolder.Outbox && Commands != null)
                    await Commands.RecallFromOutboxAsync(item);
                await _host.Compose.OpenDraftAsync(_host, item);
                return;
            }

            var window = new MessageWindow();
            window.Initialize(_host, item);
            window.Show(_host);
            // Opening a message marks it read unless the mailbox says never.
            var mode = _host.Options.MarkAsReadFor(Tree.MailboxKey(item.FolderId));
            if (!item.IsRead && AppOptions.MarksReadOnOpen(mode))
            {
                await Session.Mail.SetReadAsync([item], true);
                messageList.UpdateItem(item);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Nachricht öffnen"), ex);
        }
    }

    // ---------- Liste ----------

    private void messageList_SelectionChanged(object? sender, EventArgs e)
    {
        // Any pending delayed mark-read is cancelled first, so moving on before the delay runs out
        // leaves the previous message unread.
        UpdateCommandState();
        timerMarkRead.Stop();
        _markReadCandidate = null;
        var item = SingleSelection;
        if (item == null)
        {
            // With several messages selected the pane keeps what it shows; only an empty selection
            // clears it.
            if (Selection.Count == 0) readingPane.Clear();
            return;
        }

        // The pane load is not awaited, so the mark-read timer starts without waiting for the
        // message body.
        _ = readingPane.ShowMessageAsync(item);
        if (item.IsRead) return;
        // Mark read after the mailbox's delay; zero marks at once, never/on-open leaves it unread.
        var mode = _host.Options.MarkAsReadFor(Tree.MailboxKey(item.FolderId));
        if (!AppOptions.MarksReadInPane(mode)) return;
        _markReadCandidate = item;
        if (mode == 0)
        {
            // Calling the tick handler directly reuses its checks for a zero delay.
            timerMarkRead_Tick(this, EventArgs.Empty);
            return;
        }
        // The mode is a delay in seconds; for example, mode 5 gives a timer interval of 5000 ms.
        timerMarkRead.Interval = mode * 1000;
        timerMarkRead.Start();
    }

    private async void timerMarkRead_Tick(object? sender, EventArgs e)
    {
        // The timer is stopped first, so each armed candidate is handled at most once.
        timerMarkRead.Stop();
        var item = _markReadCandidate;
        _markReadCandidate = null;
        // Only when the message is still the one shown.
        if (item == null || SingleSelection?.Id != item.Id || item.IsRead) return;
        try
        {
            await Session.Mail.SetReadAsync([item], true);
            messageList.UpdateItem(item);
            UpdateStatus();
        }
        catch (Exception ex)
        {
            // Errors here are only logged, with no dialog.
            Log.Error("Als gelesen markieren", ex);
        }
    }

    private void messageList_ItemActivated(object? sender, MailItem item) => OpenItem(item);

    private void messageList_FlagClicked(object? sender, MailItem item)
        => _ = SetFlagAsync([item], MailCommands.NextFlag(item.Flag));

    private async void messageList_ReadToggleClicked(object? sender, MailItem item)
    {
        try
        {
            // Only this row is toggled and redrawn in place, with no list reload.
            await Session.Mail.SetReadAsync([item], !item.IsRead);
            messageList.UpdateItem(item);
            UpdateStatus();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Gelesen/Ungelesen"), ex);
        }
    }

    private void messageList_ContextMenuRequested(object? sender, Point location)
    {
        var selected = Selection;
        if (selected.Count == 0) return;
        var one = selected.Count == 1;
        // The folder is looked up only for a single selection, so Resend is offered only for one
        // message in the Sent folder.
        var folder = one ? Tree.Find(selected[0].FolderId) : null;
        mnuOpen.Enabled = mnuReply.Enabled = mnuReplyAll.Enabled = one;
        mnuResend.Visible = one && folder?.Special is SpecialFolder.Sent;
        // Mark-read and mark-unread are enabled separately, so a mixed selection enables both.
        mnuMarkRead.Enabled = selected.Any(i => !i.IsRead);
        mnuMarkUnread.Enabled = selected.Any(i => i.IsRead);
        var hide = _list.AllInboxesMenu(selected);
        mnuAllInboxesHide.Visible = hide is not null;
        if (hide is not null)
            mnuAllInboxesHide.Text = hide.Value ? L.T("In „Alle Posteingänge“ ausblenden") : L.T("In „Alle Posteingänge“ wieder anzeigen");
        ctxMessage.Show(messageList, location);
    }

    private async void messageList_FooterClicked(object? sender, EventArgs e)
    {
        try
        {
            // The controller decides what the footer does; any value other than the two named ones
            // loads older messages.
            switch (_list.FooterClickAction)
            {
                case MailListController.FooterAction.CloseCorrespondence:
                    // Clearing Correspondence and then reloading closes the correspondence list.
                    _list.Correspondence = null;
                    await ReloadMessagesAsync();
                    break;
                case MailListController.FooterAction.SearchOnServer:
                    // The reload is handed over as a callback for the controller to call. A
                    // non-null info is shown as status text.
                    var info = await _list.SearchOnServerAsync(() => ReloadMessagesAsync(keepSelection: true));
                    if (info != null) _host.SetStatus(info);
                    break;
                default:
                    await _list.LoadOlderAsync(() => ReloadMessagesAsync(keepSelection: true));
                    break;
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Weitere Elemente"), ex);
        }
    }

    private void messageList_KeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            // Enter is handled only with exactly one message selected; otherwise the key is left
            // unhandled.
            case Keys.Enter when SingleSelection is { } item:
                OpenItem(item);
                e.Handled = true;
                break;
            // Shift+Delete has to be tested before plain Delete, because the unguarded Delete case
            // would match it too.
            case Keys.Delete when e.Shift:
                mnuDeletePermanent_Click(sender, e);
                e.Handled = true;
                break;
            case Keys.Delete:
                btnDelete_Click(sender, e);
                e.Handled = true;
                break;
            case Keys.A when e.Control:
                messageList.SelectAll();
                e.Handled = true;
                break;
        }
    }

    // ---------- Ordnerbaum ----------

    private void folderTree_NodeMouseClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        // The right button selects the node first, so the folder menu acts on the node under the pointer.
        if (e.Button == MouseButtons.Right)
            folderTree.SelectedNode = e.Node;
    }

    /// <summary>Zeichnet einen Ordner mit seiner Zahl ungelesener (bei Entwürfen: aller) Elemente.</summary>
    private void folderTree_DrawNode(object? sender, DrawTreeNodeEventArgs e)
    {
        if (e.Node == null || e.Bounds.IsEmpty) return;
        var selected = (e.State & TreeNodeStates.Selected) != 0;
        var focused = folderTree.Focused;
        var back = selected ? (focused ? Theme.Selection : Theme.SelectionInactive) : folderTree.BackColor;
        // The band reaches from the node's left edge to the tree's right edge, so selection and
        // drop outline cover the whole row, not just the text.
        var bounds = new Rectangle(e.Bounds.X, e.Bounds.Y, folderTree.ClientSize.Width - e.Bounds.X, e.Bounds.Height);
        using (var brush = new SolidBrush(back))
            e.Graphics.FillRectangle(brush, bounds);
        // The drop target gets an accent outline drawn one pixel inside the band.
        if (_dropTarget == e.Node)
        {
            using var pen = new Pen(Theme.Accent);
            e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }

        long count = 0;
        var isAccount = e.Node.Tag is MailAccount;
        // The combined inbox node adds up the unread counts of all inbox folders; for example,
        // inboxes with 3 and 4 unread show 7.
        if (e.Node.Tag is FolderItem folder)
            count = folder.Special == SpecialFolder.Drafts || folder.Special == SpecialFolder.Outbox
                ? _total.GetValueOrDefault(folder.Id)
                : _unread.GetValueOrDefault(folder.Id);
        else if (e.Node.Tag is string id && id == AllInboxesId)
            count = Tree.AllInboxFolders().Sum(f => _unread.GetValueOrDefault(f.Id));

        // Bold marks nodes with a nonzero count and every account node.
        var font = count > 0 || isAccount ? Theme.UiBold : Theme.UiFont;
        var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
        var countText = count > 0 ? count.ToString(System.Globalization.CultureInfo.CurrentCulture) : string.Empty;
        // The count takes its measured width plus 6 logical units. The name gets the rest minus a
        // 4-unit margin, never below 0, and is cut with an ellipsis.
        var countWidth = countText.Length > 0 ? TextRenderer.MeasureText(e.Graphics, countText, font, Size.Empty, flags).Width + LogicalToDeviceUnits(6) : 0;
        var textRect = new Rectangle(bounds.X, bounds.Y, Math.Max(0, bounds.Width - countWidth - LogicalToDeviceUnits(4)), bounds.Height);
        TextRenderer.DrawText(e.Graphics, e.Node.Text, font, textRect, Theme.Text, flags);
        // The count is right-aligned inside the same 4-unit margin, in the unread color.
        if (countText.Length > 0)
            TextRenderer.DrawText(e.Graphics, countText, font,
                new Rectangle(bounds.Right - countWidth - LogicalToDeviceUnits(4), bounds.Y, countWidth, bounds.Height), Theme.Unread,
                flags | TextFormatFlags.Right);
    }

    // ---------- Lesebereich ----------

    private async void readingPane_ReactClicked(object? sender, string reaction)
    {
        var item = readingPane.Item;
        if (item == null) return;
        try
        {
            // After sending, only the pane's message is refreshed; the list is not reloaded.
            await ReactionLogic.SendAsync(Session, item, reaction);
            readingPane.UpdateItem(item);
            _host.SetStatus(L.T("Reaktion {0} gesendet.", reaction));
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Reagieren"), ex);
        }
    }

    private void readingPane_CalendarInvitationClicked(object? sender, CalendarInvitationEventArgs e)
        => CalendarInvitations.Handle(_host, Session, e);
}
