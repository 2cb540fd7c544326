using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using Collections = WelnoTix.MailClient.IxneVio.Storage.Collections;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Der Mail-Bereich: Ordnerbaum, Nachrichtenliste und Lesebereich.</summary>
public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
{
    /// <summary>Änderungen am Speicher eingetroffen: die Ordnerzähler neu laden, die Nachrichtenliste
    /// nur, soweit eine Änderung die angezeigte Liste berühren kann.</summary>
    public void OnChanges(IReadOnlyList<ChangeEntry> changes)
    {
        // Account changes count as folder changes because the tree lists folders per account.
        var foldersChanged = changes.Any(c => c.Collection == Collections.Folders.Name
                                              || c.Collection == Collections.Accounts.Name);
        var messageChanges = changes
            .Where(c => c.Collection == Collections.Messages.Name)
            .ToList();
        // Category changes only recolour the list. They are loaded here, before the early return,
        // so they are never skipped.
        if (changes.Any(c => c.Collection == Collections.Categories.Name))
            LoadCategoriesAsync();
        if (!foldersChanged && messageChanges.Count == 0)
            return; // Kategorien, Adressbuch, Profile: hier nichts anzuzeigen
        // Every message change can alter unread or total counts, so the counts are marked dirty
        // even when only messages changed.
        if (foldersChanged || messageChanges.Count > 0)
            _foldersDirty = true;
        if (messageChanges.Any(AffectsCurrentList))
            _messagesDirty = true;
        // Erst nach einer kurzen Ruhepause neu laden: der Mail-Store-Dienst arbeitet oft viele Nachrichten ab,
        // jede löst ein Ereignis aus, und ein Neuladen je Ereignis bremst die Bedienoberfläche aus.
        if (Visible)
        {
            // Stop followed by Start restarts the interval. A burst of events therefore produces a
            // single tick, one pause after the last event, not one tick per event.
            timerReload.Stop();
            timerReload.Start();
        }
    }

    /// <summary>Ob eine Nachrichten-Änderung die gerade angezeigte Liste berühren kann — sonst reicht das
    /// Neuladen der Zähler. Suche, Korrespondenz und »Alle Postfächer« werden immer neu geladen.</summary>
    private bool AffectsCurrentList(ChangeEntry change)
    {
        // Search hits, a correspondence view and "All Inboxes" span several folders, so the folder
        // id of a change cannot tell whether the list is affected. These lists are therefore
        // always reloaded.
        if (_list.Search.Length > 0 || _list.Correspondence != null || _list.CurrentFolderId == AllInboxesId)
            return true;
        // A deleted message arrives with an empty folder id, so it counts as affecting the list.
        // The item-id check catches a message moved out of the shown folder while it is still
        // visible in the list.
        return change.FolderId == _list.CurrentFolderId
               || change.FolderId.Length == 0 // gelöschte Nachricht: Ordner nicht bekannt
               || change.ItemId.Length > 0 && messageList.Items.Any(i => i.Id == change.ItemId);
    }

    /// <summary>Ruhepause abgelaufen: die angelaufenen Änderungen gesammelt nachladen.</summary>
    private async void timerReload_Tick(object sender, EventArgs e)
    {
        // Stop first so the collected changes are handled once. Counts come before messages so the
        // tree and status are current when the list reloads.
        timerReload.Stop();
        if (_foldersDirty)
            await ReloadCountsAsync();
        if (_messagesDirty)
            await ReloadMessagesAsync(keepSelection: true);
    }

    /// <summary>
    /// Regelmäßiger Aktualisierungs-Durchlauf: die Zähler neu laden — den Baum nur dann umbauen, wenn sich der
    /// Aufbau des Baums wirklich geändert hat — und die Nachrichtenliste mitziehen.
    /// </summary>
    private async void timerPeriodicRefresh_Tick(object sender, EventArgs e)
    {
        // Mark both dirty so this pass reloads everything, whether or not any change events
        // arrived.
        _foldersDirty = true;
        _messagesDirty = true;
        try
        {
            // While a full folder load is running, ReloadFoldersAsync would return at once. The
            // pass is skipped and the next tick catches up.
            if (Visible && !_loadingFolders)
            {
                await ReloadCountsAsync();
                // ReloadCountsAsync does not clear this flag, so the list reload here always runs.
                if (_messagesDirty)
                    await ReloadMessagesAsync(keepSelection: true);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Ordner aktualisieren", ex);
        }
        // This runs after the try block, so the timer keeps being rescheduled even when a refresh
        // failed.
        await PeriodicRefresh.ApplyAsync(timerPeriodicRefresh, Session);
    }

    // ---------- Tastenkürzel ----------

    /// <summary>Trägt die aktuell belegten Kürzel in die Menüeinträge ein — so zeigt das Kontextmenü
    /// auch nach Änderung der Belegung das richtige Kürzel.</summary>
    private void ApplyShortcutLabels()
    {
        KeyChords.Label(mnuReply, "Mail.Reply");
        KeyChords.Label(mnuReplyAll, "Mail.ReplyAll");
        KeyChords.Label(mnuForward, "Mail.Forward");
        KeyChords.Label(mnuMarkRead, "Mail.MarkRead");
        KeyChords.Label(mnuMarkUnread, "Mail.MarkUnread");
        KeyChords.Label(mnuCtxFlag, "Mail.Flag");
        KeyChords.Label(mnuMoveTo, "Mail.Move");
        KeyChords.Label(mnuPrint, "Mail.Print");
        KeyChords.Label(mnuCtxDelete, "Mail.Delete");
        KeyChords.Label(mnuDeletePermanent, "Mail.DeletePermanently");
        KeyChords.Label(mnuForwardAttachment, "Mail.ForwardAttachment");
        KeyChords.Label(mnuFolderNew, "Mail.NewFolder");
        KeyChords.Label(mnuCtxJunk, "Mail.Junk");
        readingPane.ApplyShortcutLabels();
    }

    /// <inheritdoc />
    /// <summary>Führt die Taste <paramref name="keyData"/> als Tastenkürzel des Mail-Bereichs aus; false, wenn sie nicht zum Mail-Bereich gehört.</summary>
    public bool HandleKey(Keys keyData)
    {
        // Kürzel nur, wenn der Mail-Bereich oder die Nachrichtenliste den Fokus hält.
        if (!ContainsFocus && !messageList.Focused)
            return false;
        // Configured chords are looked up first, so a user binding takes precedence over the fixed
        // Escape, Ctrl+C and Home keys below.
        switch (ShortcutMap.Current.Find(KeyChords.From(keyData), ShortcutScope.Mail))
        {
            case "Mail.Delete":
                btnDelete_Click(this, EventArgs.Empty);
                return true;
            case "Mail.DeletePermanently":
                mnuDeletePermanent_Click(this, EventArgs.Empty);
                return true;
            // Archive and Junk act only when the list itself has focus, so the same chord still
            // works in other controls of the area.
            case "Mail.Archive" when messageList.Focused:
                btnArchive_Click(this, EventArgs.Empty);
                return true;
            case "Mail.Reply":
                btnReply_Click(this, EventArgs.Empty);
                return true;
            case "Mail.ReplyAll":
                btnReplyAll_Click(this, EventArgs.Empty);
                return true;
            case "Mail.Quote":
                readingPane.QuoteSelectionAsync();
                return true;
            case "Mail.Forward":
                btnForward_Click(this, EventArgs.Empty);
                return true;
            case "Mail.MarkRead":
                mnuMarkRead_Click(this, EventArgs.Empty);
                return true;
            case "Mail.MarkUnread":
                mnuMarkUnread_Click(this, EventArgs.Empty);
                return true;
            case "Mail.Flag":
                btnFlag_ButtonClick(this, EventArgs.Empty);
                return true;
            case "Mail.Move":
                mnuMoveTo_Click(this, EventArgs.Empty);
                return true;
            case "Mail.Print":
                readingPane.Print();
                return true;
            case "Mail.Open":
                mnuOpen_Click(this, EventArgs.Empty);
                return true;
            case "Mail.ForwardAttachment":
                mnuForwardAttachment_Click(this, EventArgs.Empty);
                return true;
            case "Mail.NewFolder":
                mnuFolderNew_Click(this, EventArgs.Empty);
                return true;
            case "Mail.GoToFolder":
                GoToFolder();
                return true;
            case "Mail.Junk" when messageList.Focused:
                mnuCtxJunk_Click(this, EventArgs.Empty);
                return true;
            // Outside a text box only, so Ctrl+Z style undo inside text fields is left to the text
            // box.
            case "Mail.Undo" when ActiveTextBox() == null:
                UndoAsync();
                return true;
        }
        switch (keyData)
        {
            // Escape closes the correspondence view only when no text box would use the key
            // itself.
            case Keys.Escape when _list.Correspondence != null && ActiveTextBox() == null:
                CloseCorrespondence();
                return true;
            case Keys.Control | Keys.C when messageList.Focused: // Strg+C: Zwischenablage nur aus der Liste — in Textfeldern gehört sie Windows Forms
                CopySelectionAsync();
                return true;
            case Keys.Home when folderTree.Focused:
                // An den Vorgabe-Ordner (Posteingang oder den ersten Ordner, wenn keiner da ist) gehen.
                var firstFolder = DefaultFolderId();
                if (firstFolder != null)
                {
                    SelectFolder(firstFolder);
                    return true;
                }
                // With no default folder the key is not handled, and the tree applies its own Home
                // behaviour.
                break;
        }
        return false;
    }

    /// <summary>Das Textfeld, das im Formular gerade den Fokus hat — durch verschachtelte Container hindurch gesucht.</summary>
    private TextBoxBase ActiveTextBox()
    {
        Control active = FindForm()?.ActiveControl;
        // The form's ActiveControl can be a container such as a UserControl or SplitContainer, so
        // the focused leaf is found by walking down through nested ActiveControl values.
        while (active is ContainerControl hop && hop.ActiveControl != null)
            active = hop.ActiveControl;
        return active as TextBoxBase;
    }

    // ---------- ModuleView-Schnittstelle ----------

    /// <inheritdoc />
    /// <summary>Eine neue E-Mail anlegt.</summary>
    public void NewItem() => btnNewMail_Click(this, EventArgs.Empty);

    /// <inheritdoc />
    /// <summary>Zeigt die angegebene E-Mail.</summary>
    public async void ShowItem(string itemId)
    {
        try
        {
            // An unknown id yields null and is silently ignored.
            var mail = await Session.Store.GetAsync<MailItem>(Collections.Messages, itemId);
            if (mail == null) return;
            // Search and correspondence are cleared first, otherwise the list would not show the
            // mail's folder and the item could not be selected.
            if (_list.Search.Length > 0)
                Search(string.Empty);
            _list.Correspondence = null;
            SelectFolder(mail.FolderId);
            // Awaited so the mail is in the list before SelectItem runs. SelectFolder alone may
            // only start a reload that is not awaited.
            await ReloadMessagesAsync(keepSelection: true);
            messageList.SelectItem(mail.Id);
            messageList.Focus();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Nachricht anzeigen"), ex);
        }
    }

    /// <inheritdoc />
    /// <summary>Durchsucht die im Mail-Bereich gerade angezeigten Daten nach <paramref name="text"/>.</summary>
    public void Search(string text)
    {
        // Null is treated as an empty search, which shows the folder contents again.
        _list.Search = text ?? string.Empty;
        if (_list.Search.Length > 0)
            _list.Correspondence = null;
        ReloadMessagesAsync(keepSelection: true);
    }

    // ---------- Daten ----------

    private async Task LoadCategoriesAsync()
    {
        _categories = await Session.Items.GetCategoriesAsync();
        // Categories are grouped by name so that duplicate names do not make ToDictionary throw.
        // The first entry's colour wins.
        messageList.CategoryColors = _categories
            .GroupBy(c => c.Name)
            .ToDictionary(g => g.Key, g => Theme.FromArgbInt(g.First().Color));
    }

    /// <summary>
    /// Lädt die Zähler der Ordner neu. Hat sich der Aufbau der Konten und Ordner geändert, wird alles neu geladen;
    /// sonst wird der Baum nur neu gezeichnet.
    /// </summary>
    private async Task ReloadCountsAsync()
    {
        try
        {
            _unread = await Session.Mail.GetUnreadCountsAsync();
            _total = await Session.Mail.GetTotalCountsAsync();
            // The same account and folder filter as in ReloadFoldersAsync, so the structure
            // comparison compares like with like.
            var accounts = (await Session.Accounts.GetAllAsync()).Where(a => a.Enabled || a.Kind == AccountKind.Local).ToList();
            var folders = new List<FolderItem>();
            foreach (var account in accounts)
                folders.AddRange((await Session.Store.GetFoldersAsync(account.Id)).Where(f => f.Kind == FolderKind.Mail));

            // Der Baum hängt nur noch am Aufbau dieser Ordner — trifft das neue Bild die alte Struktur, wird der
            // Baum nicht angefasst: ein Neubau kostet die Position, und der Baum sollte nicht auf jede Änderung hin scrollen.
            var tree = Tree;
            var hiddenLocal = await AllInboxesOptions.LoadAsync(Session.Store);
            if (!tree.SameStructure(accounts, folders, hiddenLocal))
            {
                // A full reload rebuilds the tree and reloads the counts itself, so nothing
                // further is needed here.
                await ReloadFoldersAsync(selectDefault: false);
                return;
            }
            _foldersDirty = false;
            // Ein lokaler Ordner ist durch die neuen Zähler sichtbar oder unsichtbar geworden: Baum neu aufbauen.
            if (_folders.Any(f => IsHiddenLocalFolder(f) != (FindNode(folderTree.Nodes, f.Id) == null)))
                BuildTree();
            folderTree.Invalidate(); // Zähler neu zeichnen
            UpdateStatus();
        }
        catch (Exception ex)
        {
            Log.Error("Ordnerzähler", ex);
        }
    }

    /// <summary>Lädt Konten und Ordner und baut den Baum neu auf. <paramref name="selectDefault"/>: beim ersten Laden den Posteingang
    /// auswählen; danach die letzte Auswahl beibehalten.</summary>
    private async Task ReloadFoldersAsync(bool selectDefault = false)
    {
        // Reentry guard. A second call while loading returns without doing anything, and the
        // periodic refresh checks the same flag.
        if (_loadingFolders) return;
        _loadingFolders = true;
        try
        {
            await LoadCategoriesAsync();
            // Aktive E-Mail-Konten und das Windows-Konto.
            var allAccounts = await Session.Accounts.GetAllAsync();
            _accounts = allAccounts.Where(a => a.Enabled || a.Kind == AccountKind.Local).ToList();
            var folders = new List<FolderItem>();
            foreach (var account in _accounts)
                folders.AddRange((await Session.Store.GetFoldersAsync(account.Id)).Where(f => f.Kind == FolderKind.Mail));
            _folders = folders;
            _allInboxes = await AllInboxesOptions.LoadAsync(Session.Store);
            _list.Tree = Tree;
            _unread = await Session.Mail.GetUnreadCountsAsync();
            _total = await Session.Mail.GetTotalCountsAsync();
            _foldersDirty = false;

            // Auswahl zwingend neu setzen, wenn noch gar keine Wahl getroffen wurde oder der ausgewählte Ordner verschwunden ist.
            if (_list.CurrentFolderId == null ||
                _list.CurrentFolderId != AllInboxesId && CurrentFolder == null)
            {
                var def = DefaultFolderId();
                // On the first load, or when the previous folder disappeared, the default folder
                // is chosen. When there was no choice yet and selectDefault is false, the
                // selection stays null. When there is no default folder at all, it also becomes
                // null.
                _list.CurrentFolderId = def != null && (selectDefault || _list.CurrentFolderId != null) ? def : null;
            }

            // The tree is built after the counts and the current folder are set, because hiding
            // empty local folders reads both.
            BuildTree();

            if (_list.CurrentFolderId != null)
                SelectFolder(_list.CurrentFolderId);
            // The refresh interval follows the accounts just loaded.
            PeriodicRefresh.Apply(timerPeriodicRefresh, _accounts);
        }
        catch (Exception ex)
        {
            Log.Error("Ordner laden", ex);
        }
        finally
        {
            _loadingFolders = false;
        }
    }

    /// <summary>Baut den Ordnerbaum neu auf — das Baummodell liefert <see cref="MailFolderTree"/>.</summary>
    private void BuildTree()
    {
        // Solange der Baum aufgebaut wird, darf AfterSelect die Nachrichtenliste nicht neu laden.
        _buildingTree = true;
        // BeginUpdate and EndUpdate suppress repainting while all nodes are recreated.
        folderTree.BeginUpdate();
        folderTree.Nodes.Clear();
        var tree = Tree;
        var options = new MailFolderTreeOptions
        {
            FavoriteOrder = _host?.Options.FavoriteOrder,
            MailboxOrder = _host?.Options.MailboxOrder,
            Hide = IsHiddenLocalFolder
        };
        foreach (var root in tree.Build(options))
            folderTree.Nodes.Add(ToTreeNode(root));
        // This runs while _buildingTree is still true, so the expand events it raises are not
        // saved back to the profile.
        RestoreExpanded(folderTree.Nodes);
        folderTree.EndUpdate();
        _buildingTree = false;
    }

    /// <summary>Wandelt einen Knoten des Baummodells samt seinen Kindern in einen TreeNode um.</summary>
    private static TreeNode ToTreeNode(MailFolderNode node)
    {
        var icon = node.Icon.ToString();
        var treeNode = new TreeNode(node.Title)
        {
            Name = node.Key,
            Tag = node.IsAllInboxes ? AllInboxesId : (object)node.Folder ?? node.Account,
            ImageKey = icon,
            SelectedImageKey = icon
        };
        foreach (var child in node.Children)
            treeNode.Nodes.Add(ToTreeNode(child));
        return treeNode;
    }

    // ---------- Postfächer und Favoriten verschieben ----------

    /// <summary>Ein Postfach: Knoten der obersten Ebene außer dem Favoriten-Knoten.</summary>
    private static bool IsMailboxNode(TreeNode node)
        => node != null && node.Parent == null && node.Name != "fav";

    /// <summary>Ein Favorit: direktes Kind des Favoriten-Knotens.</summary>
    private static bool IsFavoriteNode(TreeNode node)
    {
        var parent = node?.Parent;
        return parent != null && parent.Parent == null && parent.Name == "fav";
    }

    /// <summary>Ob sich der Knoten in der Reihenfolge verschieben lässt.</summary>
    private static bool IsMovableNode(TreeNode node)
        => IsMailboxNode(node) || IsFavoriteNode(node);

    /// <summary>Die Knoten, zwischen denen <paramref name="node"/> verschoben werden kann: die Favoriten oder die Postfächer.</summary>
    private List<TreeNode> MoveSiblings(TreeNode node)
    {
        var siblings = IsFavoriteNode(node)
            ? node.Parent.Nodes.Cast<TreeNode>()
            : folderTree.Nodes.Cast<TreeNode>().Where(IsMailboxNode);
        return siblings.ToList();
    }

    /// <summary>Stelle des Knotens unter seinen verschiebbaren Geschwistern.</summary>
    private int MoveIndex(TreeNode node)
        => MoveSiblings(node).IndexOf(node);

    /// <summary>Verschiebt ein Postfach oder einen Favoriten an die Stelle <paramref name="newIndex"/>, speichert die
    /// Reihenfolge im Profil und baut den Baum neu auf.</summary>
    private async Task MoveNodeAsync(TreeNode node, int newIndex)
    {
        if (_host == null || !IsMovableNode(node)) return;
        var favorite = IsFavoriteNode(node);
        // A null order means there is nothing to change, for example an unknown name or the same
        // position.
        var order = MailFolderTree.Move(MoveSiblings(node).Select(n => n.Name).ToList(), node.Name, newIndex);
        if (order == null) return;
        try
        {
            if (favorite)
                _host.Options.FavoriteOrder = order;
            else
                _host.Options.MailboxOrder = order;
            await _host.Options.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            Program.ShowError(favorite ? L.T("Favorit verschieben") : L.T("Postfach verschieben"), ex);
        }
        // The order is already set in the options in memory, so the tree is rebuilt even when
        // saving failed.
        BuildTree();
        // The old TreeNode objects were discarded by the rebuild, so the moved node is found again
        // by its Name.
        var moved = FindNode(folderTree.Nodes, node.Name);
        if (moved != null)
        {
            folderTree.SelectedNode = moved;
            moved.EnsureVisible();
        }
        else if (_list.CurrentFolderId != null)
            SelectFolder(_list.CurrentFolderId);
    }

    /// <summary>Ob <paramref name="f"/> die Wurzel eines freigegebenen Postfachs ist — das entscheidet
    /// <see cref="MailFolderTree.IsSharedRoot"/>.</summary>
    private static bool IsSharedRoot(FolderItem f)
        => MailFolderTree.IsSharedRoot(f);

    /// <summary>Ob ein leerer lokaler Ordner im Baum ausgeblendet wird — das entscheidet
    /// <see cref="MailFolderTree.IsHiddenLocalFolder"/>.</summary>
    private bool IsHiddenLocalFolder(FolderItem f)
        => Tree.IsHiddenLocalFolder(f,
            _host?.Options.ShowEmptyLocalMailFolders ?? true,
            _list.CurrentFolderId, _total);

    /// <summary>Klappt die im Profil als aufgeklappt gemerkten Knoten nach dem Neuaufbau des Baums wieder auf.</summary>
    private void RestoreExpanded(TreeNodeCollection nodes)
    {
        var options = _host?.Options;
        foreach (TreeNode node in nodes)
        {
            // Only nodes with children are expanded. Root nodes are passed as such because their
            // default expansion can differ.
            if (MailFolderTree.IsExpanded(options, node.Name, node.Parent == null) && node.Nodes.Count > 0)
                node.Expand();
            RestoreExpanded(node.Nodes);
        }
    }

    private void folderTree_AfterExpand(object sender, TreeViewEventArgs e)
        => RememberExpansion(e.Node, true);

    private void folderTree_AfterCollapse(object sender, TreeViewEventArgs e)
        => RememberExpansion(e.Node, false);

    /// <summary>Merkt sich, welcher Knoten von Hand auf- oder zugeklappt wurde, und legt die Merkliste im Profil ab.</summary>
    private async void RememberExpansion(TreeNode node, bool expanded)
    {
        // Changes made during BuildTree, and nodes without a name, are not remembered.
        if (_buildingTree || _host == null || node == null || string.IsNullOrEmpty(node.Name)) return;
        var options = _host.Options;
        MailFolderTree.RememberExpansion(options, node.Name, expanded);

        // Mehrere Klicks kurz hintereinander zusammenfassen: erst nach einer Sekunde Ruhe speichern.
        var version = ++_expansionSaveVersion;
        await Task.Delay(1000);
        if (version != _expansionSaveVersion) return;
        try { await options.SaveAsync(Session.Store); }
        catch (Exception ex) { Log.Error("Ordnerbaum-Zustand speichern", ex); }
    }

    /// <summary>Sucht den Knoten anhand des <see cref="TreeNode.Name"/> rekursiv im ganzen Baum.</summary>
    private TreeNode FindNode(TreeNodeCollection nodes, string name)
    {
        foreach (TreeNode node in nodes)
        {
            if (node.Name == name) return node;
            var inside = FindNode(node.Nodes, name);
            if (inside != null) return inside;
        }
        return null;
    }

    /// <summary>Der Ordner, der als Vorgabe ausgewählt wird — bestimmt vom Baummodell.</summary>
    private string DefaultFolderId()
        => Tree.DefaultFolderId();

    /// <summary>Ausgewählten Ordner wechseln.</summary>
    private void SelectFolder(string folderId)
    {
        // The All Inboxes entry is looked up under its favourites key "fav:" plus the id.
        var node = folderId == AllInboxesId ? FindNode(folderTree.Nodes, "fav:" + AllInboxesId) : FindNode(folderTree.Nodes, folderId);
        if (node == null) return;
        node.EnsureVisible();
        if (folderTree.SelectedNode == node)
            // Schon ausgewählt: AfterSelect kommt nicht, also die Liste selbst neu laden.
            ReloadMessagesAsync(keepSelection: true);
        else
            folderTree.SelectedNode = node; // löst AfterSelect aus und lädt die Nachrichten
    }

    private void folderTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // During a rebuild the selection changes only as a side effect, and the messages must not
        // reload.
        if (_buildingTree) return;
        switch (e.Node?.Tag)
        {
            case FolderItem folder: _list.CurrentFolderId = folder.Id; break;
            case AllInboxesId: _list.CurrentFolderId = AllInboxesId; break;
            // Account nodes and other nodes leave the current folder and the list unchanged.
            default: return;
        }
        _list.Correspondence = null;
        _list.FolderChanged();
        readingPane.Clear();
        // A different folder was chosen, so the previous selection is not carried over.
        ReloadMessagesAsync(keepSelection: false);
    }
}
