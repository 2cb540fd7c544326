/*
 * Connects the message list's header menu, the search-setting dropdowns and the folder tree's
 * context menu to the mail list state in `_list` and to the saved options in `_host.Options`. Each
 * search setting has an Apply method and a Save path. The Apply method updates `_list`, the menu
 * check marks and the button text, then re-runs the search only when a value changed and a search
 * text is active. The Save path applies first and then writes the option, and it does nothing more
 * when there is no host. Folder commands call the `Session` services, then reload folders, counts
 * or messages so the tree and list reflect the result.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Text.Json;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;


/// <summary>E-Mail-Modul: Ordnerbaum, Nachrichtenliste und Lesefenster.</summary>
public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
{
    private void mnuHeaderColumn_Click(object sender, EventArgs e)
    {
        // Only menu items whose `Tag` holds a `MailListColumn` act. The tag's presence in the
        // current column set decides whether the click removes or adds that column.
        if (sender is not ToolStripMenuItem { Tag: MailListColumn column }) return;
        // Edits a separate list and hands the result to `SetColumns`, so the view changes in one
        // step.
        var columns = messageList.Columns.ToList();
        var index = columns.FindIndex(c => c.Column == column);
        if (index >= 0)
        {
            // Removing the sole remaining column is ignored, so the list can never end up without
            // columns.
            if (columns.Count == 1) return; // mindestens eine Spalte muss bleiben
            columns.RemoveAt(index);
        }
        else
        {
            // vor „Status" einfügen — der Empfangsstatus schließt die Zeile; fehlt er, ans Ende
            var status = columns.FindIndex(c => c.Column == MailListColumn.Icon);
            // Example: with [Subject, From, Icon], adding Date finds Icon at 2 and yields
            // [Subject, From, Date, Icon]. Without Icon the index is `Count`, which appends. New
            // columns start at the default width for their kind.
            columns.Insert(status >= 0 ? status : columns.Count, new MailListColumnSetting
            {
                Column = column,
                Width = MailListOptions.DefaultWidth(column),
            });
        }
        // The new layout is applied first and then persisted through `SaveListView`.
        messageList.SetColumns(columns);
        SaveListView();
    }

    private void mnuHeaderGroups_Click(object sender, EventArgs e)
    {
        // Toggles grouping and persists it the same way as a column change.
        messageList.ShowGroups = !messageList.ShowGroups;
        SaveListView();
    }

    /// <summary>
    /// The returned task is not awaited, so the menu handler returns immediately.
    /// </summary>
    private void mnuHeaderCustomize_Click(object sender, EventArgs e) => CustomizeListViewAsync();

    // --- Sucheinstellungen (Symbolleisten-Dropdowns) -------------------

    /// <summary>Schnittstelle für den Inline-Suchbereich: aktuelle Auswahl (0–3, siehe
    /// <see cref="MailSearchScope"/>).</summary>
    public int SearchScopeIndex => (int)_list.Scope;

    /// <summary>Suchbereich oder Suchfelder haben sich geändert.</summary>
    public event EventHandler SearchScopeChanged;

    /// <summary>Setzt den Suchbereich unabhängig vom Dropdown; gespeichert und ggf. neu
    /// gesucht — gedacht für einen Inline-„Suchbereich“-Button neben dem Suchfeld.</summary>
    public void SetSearchScopeIndex(int index)
    {
        // The index is cast straight to the scope enum. Saving and any re-search happen only when
        // it differs from the current scope, and the include-deleted setting is kept as it is.
        var scope = (MailSearchScope)index;
        if (scope != _list.Scope)
            SaveSearchScope(scope, _list.IncludeDeleted);
    }

    /// <summary>Aktuelle Felder-Auswahl als Bit-Maske – Bit <i>i</i> =
    /// <see cref="MailSearchFields.Order"/>[i], gemeinsam für Dropdown und Inline-Button.</summary>
    public int SearchFields
    {
        get
        {
            // Example: if fields 0 and 2 of `Order` are set in `_list.Fields`, the mask is 1 | 4 =
            // 5.
            var mask = 0;
            for (var i = 0; i < MailSearchFields.Order.Length; i++)
                if (_list.Fields.HasFlag(MailSearchFields.Order[i])) mask |= 1 << i;
            return mask;
        }
    }

    /// <summary>Setzt die Auswahl per Bit-Maske (<see cref="SearchFields"/>) — ohne eine
    /// einzige Auswahl wird <b>alles</b> durchsucht.</summary>
    public void SetSearchFields(int fields)
    {
        var selected = MailSearchField.None;
        // The reverse of the getter: each set bit i adds `Order[i]`. Bits at or beyond
        // `Order.Length` are ignored.
        for (var i = 0; i < MailSearchFields.Order.Length; i++)
            if ((fields & (1 << i)) != 0) selected |= MailSearchFields.Order[i];
        // A mask of 0, or one holding only ignored bits, becomes `All` instead of a search over
        // nothing.
        if (selected == MailSearchField.None) selected = MailSearchField.All;
        // Nothing is saved or re-searched when the translated selection equals the current one.
        if (selected != _list.Fields) SaveSearchFields(selected);
    }

    private void ApplySearchFields(MailSearchField fields)
    {
        // `ApplySearchFields` repeats the None-to-All rule, so the rule holds for every caller and
        // not only for `SetSearchFields`.
        if (fields == MailSearchField.None) fields = MailSearchField.All;
        var changed = fields != _list.Fields;
        _list.Fields = fields;
        // A changed field set re-runs the query only while a search text is entered. The discarded
        // task is not awaited.
        if (changed && _list.Search.Length > 0) _ = ReloadMessagesAsync(keepSelection: true);
        // The event fires on any change, even with no search text, so an inline control can
        // refresh its display.
        if (changed) SearchScopeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs as async void: the UI state changes synchronously, and the later save failure is only
    /// logged, not shown to the user.
    /// </summary>
    private async void SaveSearchFields(MailSearchField fields)
    {
        ApplySearchFields(fields);
        if (_host == null) return;
        // Stores the value from `_list.Fields` after normalization, so None is never persisted.
        try { _host.Options.MailSearchFields = _list.Fields; await _host.Options.SaveAsync(Session.Store); }
        catch (Exception exception) { Log.Error("Suchfelder speichern", exception); }
    }

    /// <summary>Wendet einen Suchbereich auf Liste, Häkchen und Knopftext an — sofern er sich
    /// ändert, wird neu gesucht; gemeinsam für Dropdown und den Inline-Button.</summary>
    private void ApplySearchScope(MailSearchScope scope, bool includeDeleted)
    {
        // `changed` must be computed before `_list` is overwritten, or it would always be false.
        var changed = scope != _list.Scope || includeDeleted != _list.IncludeDeleted;
        _list.Scope = scope;
        _list.IncludeDeleted = includeDeleted;
        mnuScopeFolder.Checked = scope == MailSearchScope.CurrentFolder;
        mnuScopeSubfolders.Checked = scope == MailSearchScope.Subfolders;
        mnuScopeMailbox.Checked = scope == MailSearchScope.CurrentMailbox;
        mnuScopeAll.Checked = scope == MailSearchScope.AllMailboxes;
        mnuScopeIncludeDeleted.Checked = includeDeleted;
        // Including deleted items is only offered for the two mailbox-wide scopes. The check mark
        // keeps its value when the item is disabled.
        mnuScopeIncludeDeleted.Enabled = scope is MailSearchScope.CurrentMailbox or MailSearchScope.AllMailboxes;
        // The toolbar button shows the short name of the active scope.
        btnScope.Text = MailListController.ScopeShortName(scope);
        // Re-searching and the event follow the same rules as in `ApplySearchFields`.
        if (changed && _list.Search.Length > 0) _ = ReloadMessagesAsync(keepSelection: true);
        if (changed) SearchScopeChanged?.Invoke(this, EventArgs.Empty);
    }

    private async void SaveSearchScope(MailSearchScope scope, bool includeDeleted)
    {
        // Applies before persisting, so the list and menus update even when there is no host or
        // the save fails.
        ApplySearchScope(scope, includeDeleted);
        if (_host == null) return;
        try
        {
            _host.Options.MailSearchScope = scope;
            _host.Options.SearchIncludeDeleted = includeDeleted;
            await _host.Options.SaveAsync(Session.Store);
        }
        catch (Exception exception) { Log.Error("Suchbereich speichern", exception); }
    }

    /// <summary>
    /// Any sender other than the three named items, including the current-folder item, falls
    /// through to `CurrentFolder`.
    /// </summary>
    private void mnuScope_Click(object sender, EventArgs e)
        => SaveSearchScope(
            sender == mnuScopeSubfolders ? MailSearchScope.Subfolders
            : sender == mnuScopeMailbox ? MailSearchScope.CurrentMailbox
            : sender == mnuScopeAll ? MailSearchScope.AllMailboxes
            : MailSearchScope.CurrentFolder,
            _list.IncludeDeleted);

    /// <summary>
    /// Toggles only the deleted-items flag and keeps the current scope.
    /// </summary>
    private void mnuScopeIncludeDeleted_Click(object sender, EventArgs e)
        => SaveSearchScope(_list.Scope, !_list.IncludeDeleted);

    /// <summary>Wendet „auch in Anhängen suchen“ an — sofern er sich ändert, wird neu gesucht;
    /// gemeinsam für Dropdown und den Inline-Button.</summary>
    private void ApplySearchAttachments(bool include)
    {
        // Unlike scope and fields, a change here raises no `SearchScopeChanged`.
        var changed = include != _list.IncludeAttachments;
        _list.IncludeAttachments = include;
        mnuScopeAttachments.Checked = include;
        if (changed && _list.Search.Length > 0) _ = ReloadMessagesAsync(keepSelection: true);
    }

    private async void mnuScopeAttachments_Click(object sender, EventArgs e)
    {
        // Toggles in memory first, then persists the resulting value; a save error is logged.
        ApplySearchAttachments(!_list.IncludeAttachments);
        if (_host == null) return;
        try
        {
            _host.Options.SearchAttachments = _list.IncludeAttachments;
            await _host.Options.SaveAsync(Session.Store);
        }
        catch (Exception exception) { Log.Error("Suche in Anhängen speichern", exception); }
    }

    // --- Postfach-Kontextmenü: Ordnerverwaltung -----------------------

    private FolderItem SelectedFolder => folderTree.SelectedNode?.Tag as FolderItem;

    /// <summary>
    /// An account row yields its account directly. A folder row yields the account whose `Id`
    /// equals the folder's `AccountId`. Without either the result is null.
    /// </summary>
    private MailAccount SelectedAccount
        => folderTree.SelectedNode?.Tag as MailAccount
            ?? _accounts.FirstOrDefault(a => a.Id == SelectedFolder?.AccountId);

    private void ctxFolder_Opening(object sender, CancelEventArgs e)
    {
        var folder = SelectedFolder;
        var account = SelectedAccount;
        var node = folderTree.SelectedNode;
        // The menu does not open when the row is neither a folder, an account nor a movable node.
        if (folder == null && account == null && !IsMovableNode(node)) { e.Cancel = true; return; }

        var special = folder?.Special ?? SpecialFolder.None;
        // Folders whose `RemoteId` starts with "mbx:" count as external. Rename, delete,
        // mark-all-read, empty and import are disabled for them.
        var isExternal = folder?.RemoteId?.StartsWith("mbx:", StringComparison.Ordinal) == true;
        // Group mailboxes block creating, renaming, deleting, emptying and importing.
        var isGroup = GraphConnector.IsGroupMailbox(folder?.Mailbox);
        mnuFolderNew.Enabled = account != null && special != SpecialFolder.Outbox && !isGroup;
        mnuFolderRename.Enabled = mnuFolderDelete.Enabled = folder != null && special == SpecialFolder.None && !isExternal && !isGroup;
        // Only the group root row itself blocks mark-all-read.
        var isGroups = folder?.RemoteId == GraphConnector.GroupRoot;
        mnuFolderMarkAllRead.Enabled = folder != null && !isExternal && !isGroups;
        mnuFolderEmpty.Enabled = folder != null && !isExternal && !isGroup;
        // Trash and Junk are offered as "empty folder"; other folders get the wording "delete all
        // items".
        mnuFolderEmpty.Text = special == SpecialFolder.Trash || special == SpecialFolder.Junk
            ? L.T("Ordner l&eeren…") : L.T("Alle Elemente &löschen…");
        // An inbox can only be toggled as favorite when its `Mailbox` string is non-empty.
        mnuFolderFavorite.Enabled = folder != null && (special != SpecialFolder.Inbox || folder.Mailbox.Length > 0);
        mnuFolderFavorite.Checked = folder?.IsFavorite ?? false;

        // „Alle Posteingänge“: Zugehörigkeit und Farbe der markierten Zeile
        var tree = Tree;
        // The account is passed only when no folder is selected, so a folder row always decides by
        // itself.
        var inboxTarget = tree.AllInboxesTargetOf(folder, folder == null ? account : null);
        // A color value of 0 means no marking, and it is also used when there is no target.
        var color = inboxTarget == null ? 0 : tree.AllInboxesColor(inboxTarget);
        mnuFolderAllInboxes.Visible = mnuFolderAllInboxesColor.Visible = inboxTarget != null;
        mnuFolderAllInboxes.Checked = inboxTarget != null && tree.IsInAllInboxes(inboxTarget);
        mnuAllInboxesColorNone.Checked = inboxTarget != null && color == 0;
        mnuAllInboxesColorChoose.Checked = color != 0;
        // altes Swatch-Bild bei jedem Öffnen freigeben, bevor ein neues gesetzt wird
        mnuAllInboxesColorChoose.Image?.Dispose();
        // `ColorSwatch` creates a new bitmap on every opening, and that bitmap is disposed on the
        // next opening.
        mnuAllInboxesColorChoose.Image = color != 0 ? ColorSwatch(Theme.FromArgbInt(color)) : null;

        // Sync and account settings are disabled for local accounts. The show-empty option appears
        // only for them.
        mnuFolderSync.Enabled = account != null && account.Kind != AccountKind.Local;
        mnuFolderImport.Enabled = folder != null && !isExternal && !isGroup;
        mnuFolderAccount.Enabled = account != null && account.Kind != AccountKind.Local;
        mnuFolderShowEmpty.Visible = account != null && account.Kind == AccountKind.Local;
        mnuFolderShowEmpty.Checked = _host?.Options.ShowEmptyLocalMailFolders ?? false;
        UpdateMarkReadMenu();

        var favorite = IsFavoriteNode(node);
        // `moveIndex` is -1 for rows that cannot be moved, which also leaves "move up" disabled.
        var moveIndex = IsMovableNode(node) ? MoveIndex(node) : -1;
        sepFolder4.Visible = mnuFolderMoveUp.Visible = mnuFolderMoveDown.Visible = IsMovableNode(node);
        mnuFolderMoveUp.Text = favorite ? L.T("In Favoriten nach &oben") : L.T("Postfach nach &oben");
        mnuFolderMoveDown.Text = favorite ? L.T("In Favoriten nach &unten") : L.T("Postfach nach &unten");
        mnuFolderMoveUp.Enabled = moveIndex > 0;
        // Example: with three siblings and index 2, 2 < 2 is false, so "move down" is disabled on
        // the last entry.
        mnuFolderMoveDown.Enabled = IsMovableNode(node) && moveIndex < MoveSiblings(node).Count - 1;
    }

    /// <summary>Schlüssel des Ordners bzw. Postfachs der markierten Zeile
    /// (<see cref="MailFolderTree.MailboxKey"/>); sonst null.</summary>
    private string SelectedMailboxKey
        => folderTree.SelectedNode?.Tag switch
        {
            MailAccount account => "acc:" + account.Id,
            FolderItem folder => Tree.MailboxKey(folder.Id),
            _ => null
        };

    /// <summary>
    /// Builds a new array on each access. Its order maps menu index 0 to "as set globally" and
    /// index i to stored choice i − 1.
    /// </summary>
    private ToolStripMenuItem[] MarkReadModeItems => new[]
    {
        mnuMarkReadDefault, mnuMarkReadDelay, mnuMarkReadImmediately, mnuMarkReadOnOpen, mnuMarkReadNever,
    };

    /// <summary>Häkchen und Beschriftungen des Menüs „Als gelesen markieren“ für die markierte
    /// Zeile; „Wie allgemein eingestellt“ nennt die allgemeine Voreinstellung.</summary>
    private void UpdateMarkReadMenu()
    {
        var mailbox = SelectedMailboxKey;
        // The whole submenu is hidden when neither a folder nor an account row is selected, or
        // when there is no host.
        mnuFolderMarkReadMode.Visible = mailbox != null && _host != null;
        if (mailbox == null || _host == null) return;
        var choice = _host.Options.MarkReadChoiceFor(mailbox);
        var items = MarkReadModeItems;
        // Example: choice null gives (-1) + 1 = 0, so the default item is checked. Choice 2 checks
        // item 3, the on-open entry.
        for (var i = 0; i < items.Length; i++) items[i].Checked = i == (choice ?? -1) + 1;
        var global = _host.Options.MarkAsReadSeconds;
        // The global seconds value is mapped to a choice index, and that index selects the text
        // shown in the default entry.
        var global_text = AppOptions.MarkReadChoiceTexts()[AppOptions.MarkReadChoice(global)];
        // The seconds count is added to the label only when the global value is positive.
        mnuMarkReadDefault.Text = global > 0
            ? L.T("Wie allgemein eingestellt ({0}, {1} Sekunden)", global_text, global)
            : L.T("Wie allgemein eingestellt ({0})", global_text);
        // Anzeigewert des Verzögerungs-Eintrags: der eigene Sekundenwert, falls einer für
        // genau diesen Ordner gespeichert ist — sonst der allgemeine
        var seconds = choice == 0 && _host.Options.MarkAsReadByMailbox.TryGetValue(mailbox, out var custom)
            ? custom : AppOptions.MarkReadSecondsOf(global);
        // The value comes from `MarkAsReadByMailbox` only when choice 0 is stored for exactly this
        // key. Otherwise it is derived from the global value.
        mnuMarkReadDelay.Text = L.T("Nach Wartezeit ({0} Sekunden)", seconds);
    }

    private async void mnuMarkReadMode_Click(object sender, EventArgs e)
    {
        var mailbox = SelectedMailboxKey;
        // `IndexOf` compares references, so it finds the sender in the freshly built array.
        // Foreign senders give -1 and are ignored.
        var index = Array.IndexOf(MarkReadModeItems, sender);
        if (mailbox == null || _host == null || index < 0) return;
        try
        {
            // 0 = „wie allgemein eingestellt“ → den Eintrag entfernen (null), sonst ist der
            // Menüindex − 1 die gewählte Einstellung
            _host.Options.SetMarkReadChoiceFor(mailbox, index == 0 ? null : index - 1);
            // The check marks are not updated here; `UpdateMarkReadMenu` sets them the next time
            // the menu opens.
            await _host.Options.SaveAsync(Session.Store);
        }
        catch (Exception exception) { Program.ShowError(L.T("Als gelesen markieren"), exception); }
    }

    // --- Postfächer / Ordner umordnen ----------------------------------

    private async void mnuFolderMoveUp_Click(object sender, EventArgs e)
    {
        var node = folderTree.SelectedNode;
        // The target index is not range-checked here. Bounds are kept only through the `Enabled`
        // states set when the menu opens.
        if (node != null && IsMovableNode(node)) await MoveNodeAsync(node, MoveIndex(node) - 1);
    }

    private async void mnuFolderMoveDown_Click(object sender, EventArgs e)
    {
        var node = folderTree.SelectedNode;
        if (node != null && IsMovableNode(node)) await MoveNodeAsync(node, MoveIndex(node) + 1);
    }

    private async void mnuFolderNew_Click(object sender, EventArgs e)
    {
        var account = SelectedAccount;
        if (account == null) return;
        // The dialog starts empty. A blank or whitespace answer cancels, and the name is trimmed
        // before use.
        var name = TextInputDialog.Ask(this, L.T("Neuer Ordner"), L.T("Name des neuen Ordners:"), "");
        if (string.IsNullOrWhiteSpace(name)) return;
        try
        {
            // The selected folder is passed as well, and it is null when an account row is
            // selected. The new folder is selected once the tree has been reloaded.
            var folder = await Session.Mail.CreateFolderAsync(account, SelectedFolder, name.Trim(), FolderKind.Mail);
            await ReloadFoldersAsync();
            SelectFolder(folder.Id);
        }
        catch (Exception exception) { Program.ShowError(L.T("Neuer Ordner"), exception); }
    }

    private async void mnuFolderRename_Click(object sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null) return;
        var name = TextInputDialog.Ask(this, L.T("Ordner umbenennen"), L.T("Neuer Name:"), folder.Name);
        // The unchanged check compares the untrimmed input with the current name.
        if (string.IsNullOrWhiteSpace(name) || name == folder.Name) return;
        try { await Session.Mail.RenameFolderAsync(folder, name.Trim()); await ReloadFoldersAsync(); }
        catch (Exception exception) { Program.ShowError(L.T("Ordner umbenennen"), exception); }
    }

    private async void mnuFolderDelete_Click(object sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null) return;
        // The confirmation defaults to "No" (`Button2`), so pressing Enter does not delete.
        if (MessageBox.Show(this,
                L.T("Ordner „{0}“ mit allen Unterordnern und Nachrichten löschen?", folder.Name),
                L.T("Ordner löschen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
        try
        {
            // Clearing the current folder before deleting lets the reload with `selectDefault`
            // pick another folder instead of the removed one.
            if (_list.CurrentFolderId == folder.Id) _list.CurrentFolderId = null;
            await Session.Mail.DeleteFolderAsync(folder);
            await ReloadFoldersAsync(selectDefault: true);
        }
        catch (Exception exception) { Program.ShowError(L.T("Ordner löschen"), exception); }
    }

    private async void mnuFolderMarkAllRead_Click(object sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null) return;
        try
        {
            await Session.Mail.MarkAllReadAsync(folder);
            await ReloadCountsAsync();
            // The message list is reloaded only when the affected folder is the one being shown.
            if (folder.Id == _list.CurrentFolderId) await ReloadMessagesAsync(keepSelection: true);
        }
        catch (Exception exception) { Program.ShowError(L.T("Alle als gelesen markieren"), exception); }
    }

    private async void mnuFolderEmpty_Click(object sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null) return;
        if (MessageBox.Show(this,
                L.T("Alle Elemente in „{0}“ endgültig löschen?", folder.Name),
                L.T("Ordner leeren"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
        try
        {
            await Session.Mail.EmptyFolderAsync(folder);
            // The reading pane is cleared first because its message no longer exists. The list
            // reloads without keeping the selection, then the counts are refreshed.
            readingPane.Clear();
            await ReloadMessagesAsync(keepSelection: false);
            await ReloadCountsAsync();
        }
        catch (Exception exception) { Program.ShowError(L.T("Ordner leeren"), exception); }
    }

    private async void mnuFolderFavorite_Click(object sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null) return;
        // The flag is toggled in memory before saving; if saving throws, the previous value is
        // restored and the error is shown.
        folder.IsFavorite = !folder.IsFavorite;
        try { await Session.Items.SaveFolderAsync(folder); }
        catch (Exception exception)
        {
            // The revert is a second toggle, which restores the value from before the click.
            folder.IsFavorite = !folder.IsFavorite;
            Program.ShowError(L.T("Favoriten"), exception);
            return;
        }
        // The tree is reloaded only after a successful save; on failure the method has already
        // returned.
        await ReloadFoldersAsync();
    }

    // --- „Alle Posteingänge“ --------------------------------------------

    /// <summary>Posteingang (oder sein Konto bzw. die Postfach-Zeile), für den die Befehle
    /// „Alle Posteingänge“/Farbe gelten; null, wenn die Auswahl dafür nicht in Frage kommt.</summary>
    private FolderItem AllInboxesTarget
        => Tree.AllInboxesTargetOf(SelectedFolder, SelectedFolder == null ? SelectedAccount : null);

    /// <summary>Kleine Farbfläche mit Rahmen fürs Menü.</summary>
    private Bitmap ColorSwatch(Color color)
    {
        // The 14 logical pixels are scaled to the control's DPI.
        var size = LogicalToDeviceUnits(14);
        var bitmap = new Bitmap(size, size);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            using (var brush = new SolidBrush(color)) graphics.FillRectangle(brush, 0, 0, size, size);
            // The border is drawn at size − 1 so its right and bottom edges stay inside the
            // bitmap.
            using (var pen = new Pen(Theme.Border)) graphics.DrawRectangle(pen, 0, 0, size - 1, size - 1);
        }
        return bitmap;
    }

    private async void mnuAllInboxesColorChoose_Click(object sender, EventArgs e)
    {
        var inbox = AllInboxesTarget;
        if (inbox == null) return;
        var current = Tree.AllInboxesColor(inbox);
        // The dialog starts with the current marking color, or with the theme accent when none is
        // set.
        colorDialog.Color = current != 0 ? Theme.FromArgbInt(current) : Theme.Accent;
        if (colorDialog.ShowDialog(FindForm()) != DialogResult.OK) return;
        await SetAllInboxesColorAsync(inbox, colorDialog.Color.ToArgb());
    }

    private async void mnuAllInboxesColorNone_Click(object sender, EventArgs e)
    {
        var inbox = AllInboxesTarget;
        if (inbox != null) await SetAllInboxesColorAsync(inbox, 0);
    }

    private async Task SetAllInboxesColorAsync(FolderItem inbox, int argb)
    {
        try
        {
            await Tree.SetAllInboxesColorAsync(Session, inbox, argb);
            await ReloadFoldersAsync();
            // Mailbox colors in the list are refreshed only while the combined "All Inboxes" view
            // is shown.
            if (_list.CurrentFolderId == AllInboxesId)
                messageList.SetMailboxColors(MailboxColorLookup());
        }
        catch (Exception exception) { Program.ShowError(L.T("Kennzeichnung in „Alle Posteingänge“"), exception); }
    }

    private async void mnuFolderAllInboxes_Click(object sender, EventArgs e)
    {
        var inbox = AllInboxesTarget;
        if (inbox == null) return;
        try
        {
            var tree = Tree;
            // Toggles the membership based on its current state in the tree.
            await tree.SetInAllInboxesAsync(Session, inbox, !tree.IsInAllInboxes(inbox));
            await ReloadFoldersAsync();
            // steht gerade die Sammelansicht offen, ändert sich ihr Inhalt
            if (_list.CurrentFolderId == AllInboxesId) await ReloadMessagesAsync(keepSelection: true);
        }
        catch (Exception exception) { Program.ShowError(L.T("In „Alle Posteingänge“ anzeigen"), exception); }
    }

    // --- Aktionen rund um Import, Sync & Datenverzeichnis --------------

    private void mnuFolderSync_Click(object sender, EventArgs e)
    {
        var account = SelectedAccount;
        // The sync request is started and not awaited.
        if (account != null) Session.RequestSyncAsync(account.Id);
    }

    private async void mnuFolderImport_Click(object sender, EventArgs e)
    {
        var folder = SelectedFolder;
        if (folder == null) return;
        using var dialog = new OpenFileDialog
        {
            Filter = L.T("E-Mail-Nachrichten (*.eml)|*.eml|Alle Dateien (*.*)|*.*"),
            Multiselect = true,
            Title = L.T("Nachrichten importieren"),
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // All selected files go to the folder that was selected when the menu was used.
        await ImportFilesAsync(folder, dialog.FileNames);
    }

    private async void mnuFolderShowEmpty_Click(object sender, EventArgs e)
    {
        if (_host == null) return;
        try
        {
            // The option is toggled and saved, then the tree is rebuilt. The current folder is
            // selected again afterwards so the view stays on it.
            _host.Options.ShowEmptyLocalMailFolders = !_host.Options.ShowEmptyLocalMailFolders;
            await _host.Options.SaveAsync(Session.Store);
            BuildTree();
            if (_list.CurrentFolderId != null) SelectFolder(_list.CurrentFolderId);
        }
        catch (Exception exception) { Program.ShowError(L.T("Ordner anzeigen"), exception); }
    }

    private void mnuFolderAccount_Click(object sender, EventArgs e)
    {
        // The accounts dialog is modal and disposed when it closes.
        using var dialog = new AccountsDialog(Session);
        dialog.ShowDialog(this);
    }

    // --- Drag&drop im Ordnerbaum ----------------------------------------

    private void folderTree_ItemDrag(object sender, ItemDragEventArgs e)
    {
        // Only left-button drags of movable nodes start a drag. The payload is the node's `Name`
        // under `MailboxDragFormat`, offered as a move.
        if (e.Button == MouseButtons.Left && e.Item is TreeNode node && IsMovableNode(node))
            folderTree.DoDragDrop(new DataObject(MailboxDragFormat, node.Name), DragDropEffects.Move);
    }
}
