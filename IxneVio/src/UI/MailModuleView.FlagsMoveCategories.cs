/*
 * Runs the flag, follow-up, move, copy, category and external-command actions of the mail view
 * against the current selection, and sets up the message context menu. Most handlers read
 * Selection once and pass it to an async helper. That helper is either discarded with "_ =" or
 * awaited in an async void handler, and it reports failures through Program.ShowError instead of
 * throwing. Flag and category changes go to Session.Mail and then refresh each affected row. Moves
 * remove rows first and reload the list only on failure. Per-counterpart default folders live in
 * an AddressFolders map that is loaded from and saved back to Session.Store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
{
    /// <summary>
    /// The items are materialized once, so the service call and the refresh loop see the same list
    /// even if the caller passes a lazily evaluated sequence. Errors are shown rather than
    /// rethrown, which lets callers discard the returned task.
    /// </summary>
    private async Task SetFlagAsync(IEnumerable<MailItem> items, FlagStatus status, DateTime? dueUtc = null)
    {
        try
        {
            var list = items.ToList();
            await Session.Mail.SetFlagAsync(list, status, dueUtc);
            // Rows are refreshed only after the whole service call succeeds; on an exception no
            // row is updated.
            foreach (var item in list)
                messageList.UpdateItem(item);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kennzeichnen"), ex);
        }
    }

    private void btnFlag_ButtonClick(object sender, EventArgs e)
    {
        // The status to set is derived from the selection by MailCommands.FlagButton; an empty
        // selection does nothing.
        var selected = Selection;
        if (selected.Count > 0)
            _ = SetFlagAsync(selected, MailCommands.FlagButton(selected));
    }

    private void mnuFlagSet_Click(object sender, EventArgs e)
        => _ = SetFlagAsync(Selection, FlagStatus.Flagged);

    // Wiedervorlage setzt das Datum immer und macht die Mail so zur Aufgabe –
    // bewusst getrennt vom schlichten „Kennzeichnen“.
    private void FollowUpSelection(FollowUp when)
    {
        // The due time is computed by MailCommands.FollowUpDueUtc from the chosen FollowUp with
        // today's local date as the reference day.
        var selected = Selection;
        if (selected.Count > 0)
            _ = SetFlagAsync(selected, FlagStatus.Flagged, MailCommands.FollowUpDueUtc(when, DateTime.Today));
    }

    private void readingPane_FollowUpClicked(object sender, FollowUp when) => FollowUpSelection(when);

    /// <summary>
    /// Picking a date from the reading pane reuses the menu handler, so both paths share the same
    /// prefill and empty-selection check.
    /// </summary>
    private void readingPane_FollowUpDateClicked(object sender, EventArgs e) => mnuFlagPickDate_Click(sender, e);

    private void mnuFlagToday_Click(object sender, EventArgs e) => FollowUpSelection(FollowUp.Today);

    private void mnuFlagTomorrow_Click(object sender, EventArgs e) => FollowUpSelection(FollowUp.Tomorrow);

    private void mnuFlagThisWeek_Click(object sender, EventArgs e) => FollowUpSelection(FollowUp.ThisWeek);

    private void mnuFlagNextWeek_Click(object sender, EventArgs e) => FollowUpSelection(FollowUp.NextWeek);

    private void mnuFlagPickDate_Click(object sender, EventArgs e)
    {
        // With several mails selected, the prefill comes from the first one only, but the chosen
        // date is applied to all of them.
        var selected = Selection;
        if (selected.Count == 0) return;
        // Vorbelegt mit dem vorhandenen Termin (lokal).
        var date = DatePickerDialog.Pick(FindForm(), L.T("Wiedervorlage"), selected[0].FlagDueUtc?.ToLocalTime());
        if (date != null)
            _ = SetFlagAsync(selected, FlagStatus.Flagged, MailCommands.FollowUpDueUtc(date.Value));
    }

    private void mnuFlagComplete_Click(object sender, EventArgs e)
        => _ = SetFlagAsync(Selection, FlagStatus.Completed);

    private void mnuFlagClear_Click(object sender, EventArgs e)
        => _ = SetFlagAsync(Selection, FlagStatus.None);

    private void btnSync_Click(object sender, EventArgs e)
        => Session.RequestSyncAsync(null);

    private void btnMove_DropDownOpening(object sender, EventArgs e)
    {
        // The dropdown is rebuilt on every opening, so the recent targets always reflect the
        // latest list.
        btnMove.DropDownItems.Clear();
        
        // Zuletzt verwendete Ordner zuerst.
        foreach (var id in Commands.RecentTargets.Take(8))
        {
            // Recent ids whose folder is no longer in _folders are skipped, so fewer than eight
            // entries can appear.
            var folder = _folders.FirstOrDefault(x => x.Id == id);
            if (folder == null) continue;
            var item = new ToolStripMenuItem(FolderPath(folder.Id), AppIcons.Small(AppIcon.Folder)) { Tag = folder };
            item.Click += async (_, _) => await MoveSelectionAsync((FolderItem)item.Tag);
            btnMove.DropDownItems.Add(item);
        }
        // The separator is added only when at least one recent folder was listed, so the menu
        // never starts with a separator.
        if (btnMove.DropDownItems.Count > 0)
            btnMove.DropDownItems.Add(new ToolStripSeparator());
        
        // „Anderer Ordner…" öffnet den Ordner-Auswahldialog.
        var other = new ToolStripMenuItem(L.T("Anderer Ordner…"), AppIcons.Small(AppIcon.Move));
        other.Click += (_, _) => mnuMoveTo_Click(this, EventArgs.Empty);
        btnMove.DropDownItems.Add(other);
        
        // „In Ordner kopieren" öffnet den Ordner-Auswahldialog; kopiert statt zu verschieben.
        var copy = new ToolStripMenuItem(L.T("In Ordner kopieren…"), AppIcons.Small(AppIcon.Copy));
        copy.Click += (_, _) => mnuCopyTo_Click(this, EventArgs.Empty);
        btnMove.DropDownItems.Add(copy);
    }

    private Task MoveSelectionAsync(FolderItem target)
        => MoveItemsAsync(Selection, target);

    /// Verschiebt die übergebenen Mails in den Zielordner.
    private async Task MoveItemsAsync(IReadOnlyList<MailItem> items, FolderItem target)
    {
        // An empty list returns before the message list is touched.
        if (items.Count == 0) return;
        try
        {
            // Rows disappear before the service call so the view reacts immediately; the catch
            // block reloads the list while keeping the selection, which brings the rows back if
            // the move failed.
            messageList.RemoveItems(items.Select(i => i.Id));
            await Commands.MoveAsync(items, target);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Verschieben"), ex);
            await ReloadMessagesAsync(keepSelection: true);
        }
    }

    /// <summary>
    /// MoveItemsAsync handles its own errors, so no exception escapes this async void handler.
    /// </summary>
    private async void mnuMoveTo_Click(object sender, EventArgs e)
    {
        if (Selection.Count == 0) return;
        var target = FolderPickerDialog.Pick(this, Session, FolderKind.Mail, L.T("In Ordner verschieben"));
        if (target != null)
            await MoveSelectionAsync(target);
    }

    /// <summary>
    /// Verschiebt die ausgewählten Mails in den eingestellten Standardordner des jeweiligen
    /// Gegenübers. Für Gegenüber ohne Standardordner wird ein Ordner ausgewählt und gemerkt.
    /// </summary>
    private async void mnuMoveDefault_Click(object sender, EventArgs e)
    {
        var items = Selection;
        if (items.Count == 0) return;
        try
        {
            var map = await AddressFolders.LoadAsync(Session.Store);
            // Gruppenweise nach Gegenüber, damit pro Gegenüber nachgefragt werden kann.
            var groups = items.GroupBy(i => Partner(i)?.Address.Trim().ToLowerInvariant() ?? string.Empty).ToList();
            foreach (var group in groups)
            {
                // The empty key never consults the map. A stored folder id that is missing from
                // _folders counts as having no default.
                var target = group.Key.Length == 0 ? null :
                    _folders.FirstOrDefault(f => f.Id == map.FolderOf(group.Key));
                if (target == null)
                {
                    target = FolderPickerDialog.Pick(this, Session, FolderKind.Mail,
                        group.Key.Length == 0
                            ? L.T("In Ordner verschieben")
                            : L.T("Standardordner für {0}", group.Key));
                    // Cancelling the picker ends the whole operation: groups already moved stay
                    // moved and the remaining groups are left untouched.
                    if (target == null) return;
                    // A picked folder is remembered only for a real address, and the map is saved
                    // immediately for each group.
                    if (group.Key.Length > 0)
                    {
                        map.Set(group.Key, target.Id);
                        await map.SaveAsync(Session.Store);
                    }
                }
                // MoveItemsAsync catches its own errors, so a failed group does not stop the loop
                // from handling the next one.
                await MoveItemsAsync(group.ToList(), target);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Verschieben"), ex);
        }
    }

    private async void mnuChangeDefault_Click(object sender, EventArgs e)
    {
        var item = Selection.FirstOrDefault();
        // Uses the same normalization as the grouping in mnuMoveDefault_Click so the map keys
        // match; only the first selected mail is considered.
        var address = item == null ? null : Partner(item)?.Address.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(address)) return;
        try
        {
            var map = await AddressFolders.LoadAsync(Session.Store);
            var old = _folders.FirstOrDefault(f => f.Id == map.FolderOf(address));
            using var dialog = new FolderPickerDialog(Session, FolderKind.Mail,
                L.T("Standardordner für {0}", address)) { InitialFolderId = old?.Id };
            // The option to move existing mails is offered only when an old default folder exists.
            if (old != null)
                dialog.OptionText = L.T("Mails aus dem alten Zielordner verschieben");
            // Cancelling, selecting nothing or choosing the current default ends without saving
            // the map.
            if (dialog.ShowDialog(this) != DialogResult.OK || dialog.SelectedFolder == null
                || dialog.SelectedFolder.Id == old?.Id)
                return;
            var target = dialog.SelectedFolder;
            map.Set(address, target.Id);
            await map.SaveAsync(Session.Store);
            if (old != null && dialog.OptionChecked)
            {
                // The mails to move are those in the old folder that involve this address. After
                // moving them, the list is reloaded with the selection kept.
                var moved = await AddressFolders.MessagesWithAsync(Session, old.Id, address);
                await MoveItemsAsync(moved, target);
                await ReloadMessagesAsync(keepSelection: true);
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Standardordner"), ex);
        }
    }

    private async void mnuCopyTo_Click(object sender, EventArgs e)
    {
        var selected = Selection;
        if (selected.Count == 0) return;
        // The picker runs outside the try block, so only the copy itself is covered by the error
        // message. The list is not changed, because the originals stay where they are.
        var target = FolderPickerDialog.Pick(this, Session, FolderKind.Mail, L.T("In Ordner kopieren"));
        if (target == null) return;
        try
        {
            await Session.Mail.CopyAsync(selected, target);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kopieren"), ex);
        }
    }

    /// Füllt ein Kategorien-Sammelmenü gegen die aktuelle Auswahl.
    private void FillCategoryMenu(ToolStripItemCollection menu)
    {
        menu.Clear();
        var selected = Selection;
        foreach (var category in _categories)
        {
            // The check mark appears only when every selected mail has the category; an empty
            // selection leaves every entry unchecked.
            var assigned = selected.Count > 0 && selected.All(i => i.Categories.Contains(category.Name));
            var item = new ToolStripMenuItem(category.Name,
                AppIcons.Get(AppIcon.Category, 16, Theme.FromArgbInt(category.Color))) { Checked = assigned };
            // The assigned flag is captured when the menu is built. Clicking removes the category
            // from all mails if all had it, otherwise it adds it where it is missing. Example:
            // with three mails, two of them already tagged, the entry is unchecked and clicking
            // adds the category to the third mail only.
            item.Click += async (_, _) =>
            {
                try
                {
                    // Selection is read again at click time and each mail is saved on its own. An
                    // exception stops the loop, and the mails handled before it keep their change.
                    foreach (var message in Selection)
                    {
                        var categories = message.Categories.ToList();
                        if (assigned) categories.Remove(category.Name);
                        else if (!categories.Contains(category.Name)) categories.Add(category.Name);
                        await Session.Mail.SetCategoriesAsync(message, categories);
                        messageList.UpdateItem(message);
                    }
                }
                catch (Exception ex)
                {
                    Program.ShowError(L.T("Kategorisieren"), ex);
                }
            };
            menu.Add(item);
        }
        menu.Add(new ToolStripSeparator());
        var clear = new ToolStripMenuItem(L.T("Alle Kategorien entfernen"));
        clear.Click += async (_, _) =>
        {
            try
            {
                foreach (var message in Selection)
                {
                    // Clearing writes an empty category list to each selected mail, one call per
                    // mail.
                    await Session.Mail.SetCategoriesAsync(message, []);
                    messageList.UpdateItem(message);
                }
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Kategorisieren"), ex);
            }
        };
        menu.Add(clear);
        var manage = new ToolStripMenuItem(L.T("Kategorien verwalten…"), AppIcons.Small(AppIcon.Settings));
        manage.Click += (_, _) =>
        {
            using var dialog = new CategoriesDialog(Session);
            dialog.ShowDialog(this);
            // Categories are reloaded after the dialog closes so the changes show the next time
            // the menu opens.
            _ = LoadCategoriesAsync();
        };
        menu.Add(manage);
    }

    /// <summary>
    /// Rebuilt on every opening so the check marks match the current selection.
    /// </summary>
    private void btnCategorize_DropDownOpening(object sender, EventArgs e)
        => FillCategoryMenu(btnCategorize.DropDownItems);

    private void ExternalCommandUi_Changed(object? sender, EventArgs e)
    {
        // Die Meldung kann von einem anderen Thread kommen.
        if (IsDisposed) return;
        // BeginInvoke marshals the reload onto the UI thread without blocking the sender.
        if (InvokeRequired)
        {
            BeginInvoke(() => _ = LoadExternalCommandsAsync());
            return;
        }
        _ = LoadExternalCommandsAsync();
    }

    private async Task LoadExternalCommandsAsync()
    {
        if (_session == null)
            return;
        try
        {
            // Die Seite bleibt weiter schließbar, während die Beschaffung ausläuft; ein späterer
            // Hintergrundwert darf dann nicht mehr auf die zerstörten Buttons zugreifen.
            _externalCommands = await ExternalCommands.LoadAsync(Session.Store);
        }
        catch (Exception ex)
        {
            // A load failure is only logged, and the existing buttons stay as they are.
            Log.Error("Externe Befehle laden", ex);
            return;
        }
        // The control may have been disposed while the load was awaited; touching the toolbar then
        // is skipped.
        if (IsDisposed)
            return;
        // Old buttons are removed and disposed before new ones are added, so repeated loads never
        // accumulate buttons.
        foreach (var button in _externalCommandButtons)
        {
            toolStrip.Items.Remove(button);
            button.Dispose();
        }
        _externalCommandButtons.Clear();
        var commands = ExternalCommandUi.Buttons(this, Session, _externalCommands, () => Selection);
        // The separator is kept in _externalCommandButtons too, so the next reload removes it
        // along with the buttons.
        if (commands.Count > 0)
            _externalCommandButtons.Add(new ToolStripSeparator());
        _externalCommandButtons.AddRange(commands);
        toolStrip.Items.AddRange(_externalCommandButtons.ToArray());
        UpdateExternalCommandButtons();
    }

    /// <summary>
    /// The folder may be null when the mail's folder is not in _folders. The set of own addresses
    /// is rebuilt with the same trim-and-lowercase normalization on every call.
    /// </summary>
    private bool IsSentItem(MailItem item) =>
        ExternalCommands.IsSent(item,
            _folders.FirstOrDefault(f =>
                f.Id == item.FolderId), ComposeLogic.OwnAddresses(_accounts).Select(a => a.Trim().ToLowerInvariant()).ToHashSet());

    private void UpdateExternalCommandButtons()
    {
        if (_externalCommandButtons.Count == 0)
            return;
        var selected = Selection;
        foreach (var button in _externalCommandButtons)
        {
            // The separator and any other item without an ExternalCommand tag are skipped.
            if (button.Tag is not ExternalCommand command)
                continue;
            button.Enabled = ExternalCommandUi.AppliesToAll(command, selected,
                IsSentItem);
        }
    }

    private void ctxMessage_Opening(object sender, CancelEventArgs e)
    {
        var items = Selection;
        if (items.Count == 0)
        {
            // An empty selection cancels the context menu entirely.
            e.Cancel = true;
            return;
        }
        // The folder of the first mail is used only for the resend check, which requires a single
        // mail anyway.
        var folder = _folders.FirstOrDefault(f => f.Id == items[0].FolderId);
        mnuCtxJunk.Text = MailCommands.AllInJunk(items, Tree)
            ? L.T("Kein Junk")
            : L.T("Als Junk markieren");
        // In a mixed selection both mark items are visible.
        mnuMarkRead.Visible = items.Any(i => !i.IsRead);
        mnuMarkUnread.Visible = items.Any(i => i.IsRead);
        // A null result hides the entry; false offers showing the mails again; true offers hiding
        // them.
        var all = _list.AllInboxesMenu(items);
        mnuAllInboxesHide.Visible = all != null;
        mnuAllInboxesHide.Text = all == false
            ? L.T("Wieder in „Alle Posteingänge“ anzeigen")
            : L.T("Nicht in „Alle Posteingänge“ anzeigen");
        // Neu Absenden nur für eine einzelne Mail im Postausgang.
        mnuResend.Visible = folder?.Special == SpecialFolder.Outbox && items.Count == 1;
        mnuReply.Enabled = mnuReplyAll.Enabled = items.Count == 1;
        mnuForward.Enabled = mnuForwardAttachment.Enabled = true;
        mnuCreateContact.Enabled = mnuSalutation.Enabled = mnuCreateRule.Enabled = items.Count == 1;
        FillExternalCommandsMenu(items);
        // The default-folder entries appear when any mail has a partner, but changing the default
        // is enabled only for a single mail.
        mnuChangeDefault.Visible = mnuMoveDefault.Visible =
            items.Any(i => Partner(i) != null);
        mnuChangeDefault.Enabled = items.Count == 1;
        var contact = items.Count == 1 ? Partner(items[0]) : null;
        mnuShowContact.Visible = mnuShowTopic.Visible = contact != null;
        mnuShowAll.Visible = _list.Correspondence != null;
        sepCtx6.Visible = contact != null || _list.Correspondence != null;
        if (contact != null)
        {
            // Ampersands are doubled so the menu does not turn them into mnemonics.
            var name = PartnerName(contact).Replace("&", "&&");
            mnuShowTopic.Text = L.T("Korres&pondenz mit {0} zu diesem Thema", name);
            mnuShowContact.Text = L.T("Alle &Mails mit {0}", name);
            // The topic entry is enabled when the subject yields a topic or the mail has a
            // conversation key.
            mnuShowTopic.Enabled = MessageRenderer.TopicOf(items[0].Subject).Length > 0
                || items[0].ConversationKey.Length > 0;
        }
        FillCategoryMenu(mnuCtxCategorize.DropDownItems);
    }
}
