/*
 * Keeps the main window's folder tree counts and expansion state in step with the mail store,
 * reacts to folder and message-list selection, and runs mail actions (reply, forward, delete,
 * move, flag, mark read) on the selected mails. The handlers share the same fields: _tree and the
 * _unread/_total count maps feed the folder badges, _messages backs the message list, and _list
 * holds the current folder and footer state. Every action that takes mails out of the list goes
 * through RemoveFromList, which finds the successor before removing anything so the selection can
 * move on to it. Changing the read state sets _foldersDirty and starts _reloadTimer, so the counts
 * are reloaded later rather than at once. Several handlers are async void, so most of them catch
 * their own exceptions and report them through Log or Dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Das Hauptfenster: Ordnerbaum, Mailliste, Vorschaubereich und Befehlsleiste.
/// </summary>
public partial class MainWindow : Window
{
    // ---- Ordner ---------------------------------------------------

    /// <summary>Zählstände der Ordner neu setzen; hat sich der Baum geändert, wird er neu geladen.</summary>
    private async Task RefreshFoldersAsync()
    {
        try
        {
            // Fresh accounts, folders and All-Inboxes options are loaded first, so the structure
            // can be checked before any counts are touched.
            var (accounts, folders) = await LoadMailFoldersAsync();
            var allInboxes = await AllInboxesOptions.LoadAsync(Session.Store);
            // SameStructure compares the current tree with the fresh data; counts are only updated
            // in place when the structure is unchanged.
            if (!_tree.SameStructure(accounts, folders, allInboxes))
            {
                // Die Struktur hat sich geändert: den ganzen Baum neu laden.
                await ReloadFoldersAsync(false);
                return;
            }

            // The flag is cleared before the count queries, so a MarkReadAsync that sets it again
            // while they run is not lost.
            _foldersDirty = false;
            _unread = await Session.Mail.GetUnreadCountsAsync();
            _total = await Session.Mail.GetTotalCountsAsync();
            // The tree is rebuilt from the fresh folder objects even though its shape is the same,
            // and is then passed to the list controller.
            _tree = new MailFolderTree(accounts, folders, allInboxes);

            _list.Tree = _tree;
            // Ein Ordner, dessen Sichtbarkeit nicht zu seinem Eintrag im Baum passt, erzwingt
            // einen Neuaufbau.
            if (_tree.Folders.Any(f => IsHiddenLocalFolder(f) != (FindEntry(f.Id) == null)))
            {
                await ReloadFoldersAsync(false);
                return;
            }

            // The window badge is updated first, then every entry, including nested ones, gets its
            // own count.
            UpdateUnreadBadge();
            foreach (var entry in _folderEntries.SelectMany(e => e.SelfAndDescendants()))
            {
                UpdateCount(entry);
            }
        }
        catch (Exception ex)
        {
            // On failure the error is only logged, and entries keep their previous counts.
            Log.Error("Ordnerzähler", ex);
        }
    }

    // ---- Ausklappen im Baum ---------------------------------------

    /// <summary>Merkt, welche Ordner aufgeklappt sind, und speichert den Zustand gebündelt.</summary>
    private async void FolderEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only IsExpanded changes count, and only for entries in the current tree; events from
        // entries of a replaced tree are ignored.
        if (e.PropertyName != nameof(FolderEntry.IsExpanded) || sender is not FolderEntry entry
            || !_folderEntries.SelectMany(t => t.SelfAndDescendants()).Contains(entry))
        {
            return;
        }

        // The in-memory options change at once; only the write to the store is bundled below.
        MailFolderTree.RememberExpansion(_options, entry.Key, entry.IsExpanded);

        // Speichern bündeln: Nur der letzte Wechsel innerhalb einer Sekunde schreibt.
        int version = ++_expansionSaveVersion;
        await Task.Delay(1000);
        // Example: toggles at 0 s and 0.4 s get versions 1 and 2. After the first delay, 1 no
        // longer matches 2 and that call returns, so only the second one writes, at about 1.4 s.
        if (version != _expansionSaveVersion)
        {
            return;
        }

        try
        {
            // Nur den eigenen Ausklappstand übernehmen; die übrigen gespeicherten
            // Einstellungen bleiben, wie sie sind.
            var latest = await AppOptions.LoadAsync(Session.Store);
            latest.ExpandedMailFolders = _options.ExpandedMailFolders;
            latest.CollapsedMailFolders = _options.CollapsedMailFolders;
            await latest.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            // A failed save is only logged; the expansion state stays in _options.
            Log.Error("Ordnerbaum-Zustand speichern", ex);
        }
    }

    /// <summary>
    /// Folder nodes show the first value of Badge. The All-Inboxes node shows AllInboxesUnread. Any
    /// other node gets 0, and a count of 0 is shown as an empty string, not "0".
    /// </summary>
    private void UpdateCount(FolderEntry entry)
    {
        long count = 0;
        if (entry.Node.Folder is { } folder)
        {
            count = MailFolderTree.Badge(folder, _unread, _total).Item1;
        }
        else if (entry.Node.IsAllInboxes)
        {
            count = _tree.AllInboxesUnread(_unread);
        }

        entry.Count = count > 0 ? count.ToString() : string.Empty;
    }

    /// <summary>
    /// A null id returns null. Otherwise the whole tree is flattened on every call, and keys
    /// starting with "fav:" mark favourite entries.
    /// </summary>
    private FolderEntry FindEntry(string folderId)
    {
        if (folderId is null)
        {
            return null;
        }

        var all = _folderEntries.SelectMany(e => e.SelfAndDescendants()).ToList();
        // Erst der eigentliche Ordner, dann sein Favoriteneintrag.
        return all.FirstOrDefault(e => e.FolderId == folderId && !e.Key.StartsWith("fav:", StringComparison.Ordinal))
            ?? all.FirstOrDefault(e => e.FolderId == folderId);
    }

    /// <summary>
    /// _selectingFolder suppresses this handler, and entries without a FolderId are ignored.
    /// Correspondence and the reader are cleared before the reload, so the new folder starts
    /// unfiltered, with no mail shown and no selection kept.
    /// </summary>
    private async void FolderTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_selectingFolder || FolderTree.SelectedItem is not FolderEntry entry || entry.FolderId is not { } folderId)
        {
            return;
        }

        _list.CurrentFolderId = folderId;
        _list.Correspondence = null;
        _list.FolderChanged();
        Reader.ClearReading();
        await ReloadMessagesAsync(keepSelection: false);
    }

    // ---- Mailliste ------------------------------------------------

    /// <summary>Nimmt Gruppenzeilen aus einer gemischten Auswahl; true, wenn sich die Auswahl
    /// dadurch geändert hat.</summary>
    private bool DeselectGroupRows()
    {
        // Returns false when no group row is selected or only group rows are selected. Example:
        // indexes 2 (group), 3 and 4 lose 2 and return true.
        var selection = MessageList.Selection;
        var selected = selection.SelectedIndexes.ToList();
        var groups = selected.Where(i => EntryAt(i)?.IsGroup ?? false).ToList();
        if (groups.Count == 0 || groups.Count == selected.Count)
        {
            return false;
        }

        // The anchor is saved and restored so that deselecting does not move the start point of
        // Shift-selection. The batch update turns all the deselects into a single change.
        int anchor = selection.AnchorIndex;
        selection.BeginBatchUpdate();
        foreach (int index in groups)
        {
            selection.Deselect(index);
        }

        selection.AnchorIndex = anchor;
        selection.EndBatchUpdate();
        return true;
    }

    /// <summary>
    /// Returns the MessageEntry bound to the focused control, or null when focus is elsewhere or
    /// there is no top level.
    /// </summary>
    private MessageEntry FocusedEntry() =>
        (TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Control)?.DataContext as MessageEntry;

    /// <summary>
    /// Out-of-range indexes return null instead of throwing.
    /// </summary>
    private MessageEntry EntryAt(int index)
    {
        if (index < 0 || index >= _messages.Count)
        {
            return null;
        }

        return _messages[index];
    }

    /// <summary>
    /// Linear search over _messages. Entries without an Item are skipped, and a null id or no match
    /// returns -1.
    /// </summary>
    private int IndexOf(string itemId)
    {
        if (itemId is null)
        {
            return -1;
        }

        for (int i = 0; i < _messages.Count; i++)
        {
            if (_messages[i].Item?.Id == itemId)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>Setzt den Fokus auf die Zeile (oder die aktuelle Auswahl) der Liste.</summary>
    private void RestoreListFocus(int index)
    {
        // A negative index falls back to the selected row; with nothing selected, the list itself
        // gets focus.
        if (index < 0)
        {
            index = MessageList.Selection.SelectedIndex;
        }

        if (index < 0)
        {
            MessageList.Focus();
            return;
        }

        // Posted at Loaded priority so that, after ScrollIntoView, the row container has been
        // created. If it still does not exist, focus goes to the list.
        Dispatcher.UIThread.Post(() =>
        {
            MessageList.ScrollIntoView(index);
            if (MessageList.ContainerFromIndex(index) is { } container)
            {
                container.Focus();
                return;
            }

            MessageList.Focus();
        }, DispatcherPriority.Loaded);
    }

    private async void FooterButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The footer's current action decides the work: closing the correspondence view,
            // searching on the server, or by default loading older mails.
            switch (_list.FooterClickAction)
            {
                case MailListController.FooterAction.CloseCorrespondence:
                    _list.Correspondence = null;
                    break;
                case MailListController.FooterAction.SearchOnServer:
                    if (await _list.SearchOnServerAsync(() => ReloadMessagesAsync(true)) is { } message)
                    {
                        // A non-null result from the server search is shown to the user as
                        // information.
                        await Dialogs.InfoAsync(this, L.T("Auf dem Server suchen"), message);
                    }

                    break;
                default:
                    await _list.LoadOlderAsync(() => ReloadMessagesAsync(true));
                    break;
            }
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Laden"), ex);
        }

        // Runs even after an error, so the list always reflects what was loaded, keeping the
        // selection.
        await ReloadMessagesAsync(true);
    }

    private async void MessageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A removed group row changes the selection again, and that new change does the work, so
        // this pass stops.
        if (DeselectGroupRows())
        {
            return;
        }

        var items = Selection;
        // Command buttons follow the selection for every count, including zero.
        UpdateExternalCommandButtons(items);
        // With no selection the reader is left as it is; with several, it shows how many are
        // selected.
        if (items.Count != 1)
        {
            if (items.Count > 1)
            {
                Reader.ShowReadingText(L.T("{0} Elemente ausgewählt", items.Count));
            }

            return;
        }

        var item = items[0];
        // If the same mail is already shown or the reading pane is hidden, neither a reload nor
        // mark-as-read happens.
        if (Reader.Shown?.Id == item.Id || !ReadingPaneVisible)
        {
            return;
        }

        await Reader.ShowMessageAsync(item);
        // The delay is set per mailbox, and MarksReadInPane decides whether marking happens in the
        // pane at all. A delay of 0 marks at once.
        int delay = _options.MarkAsReadFor(_tree.MailboxKey(item.FolderId));
        if (item.IsRead || !AppOptions.MarksReadInPane(delay))
        {
            return;
        }

        if (delay > 0)
        {
            // Example: with a delay of 5, the mail is marked after 5 seconds only if it is still
            // the one shown and still unread.
            await Task.Delay(TimeSpan.FromSeconds(delay));
        }

        // Nur als gelesen markieren, wenn die Mail nach der Wartezeit noch angezeigt wird.
        if (Reader.Shown?.Id == item.Id && !item.IsRead)
        {
            await MarkReadAsync([item], true);
        }
    }

    // ---- Nachricht im Fenster öffnen ------------------------------

    /// <summary>Öffnet die erste ausgewählte Mail; Entwürfe öffnen sich zum Bearbeiten.</summary>
    private void OpenSelected()
    {
        // Only the first selected mail opens. Mails that open for editing go to the draft path
        // without being awaited; all others open in a MessageWindow, which gets a function so it
        // always sees the current _tree.
        var item = Selection.FirstOrDefault();
        if (item is null)
        {
            return;
        }

        if (MailCommands.OpensForEditing(item, _tree.Find(item.FolderId)))
        {
            _ = OpenDraftAsync(item);
            return;
        }

        new MessageWindow(Session, _options, () => _tree, item).Show(this);
    }

    public void OpenMessageFile(string path)
    {
        // Opens a message from a file path in the same window type, without touching the list.
        new MessageWindow(Session, _options, () => _tree, path).Show(this);
    }

    private async Task OpenDraftAsync(MailItem item)
    {
        try
        {
            // The draft is recalled from the outbox before the compose window opens; any failure
            // ends in an error dialog.
            await Commands.RecallFromOutboxAsync(item);
            await ComposeWindow.OpenDraftAsync(this, Session, item);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Entwurf öffnen"), ex);
        }
    }

    // ---- Aktionen -------------------------------------------------

    private void Reply(bool all)
    {
        // Replies to the first selected mail, passing on whether the reader showed its images; the
        // returned task is not awaited.
        var item = Selection.FirstOrDefault();
        if (item is not null)
        {
            ComposeWindow.ReplyAsync(this, Session, item, all, Reader.ImagesShownFor(item));
        }
    }

    private void Forward()
    {
        // A single mail is forwarded inline, with the reader's image state. Several mails go to
        // ForwardManyAsync.
        var items = Selection;
        if (items.Count == 1)
        {
            ComposeWindow.ForwardAsync(this, Session, items[0], asAttachment: false, Reader.ImagesShownFor(items[0]));
        }
        else if (items.Count > 1)
        {
            ComposeWindow.ForwardManyAsync(this, Session, items);
        }
    }

    private void ForwardAsAttachment()
    {
        // Same as Forward for one mail but as an attachment; several mails take the same
        // ForwardManyAsync path.
        var items = Selection;
        if (items.Count == 1)
        {
            ComposeWindow.ForwardAsync(this, Session, items[0], asAttachment: true);
        }
        else if (items.Count > 1)
        {
            ComposeWindow.ForwardManyAsync(this, Session, items);
        }
    }

    private async Task ReactAsync(string emoji)
    {
        var item = Selection.FirstOrDefault();
        if (item is null)
        {
            return;
        }

        try
        {
            // After sending, the reader is refreshed so the reaction shows up, and the status line
            // confirms it.
            await ReactionLogic.SendAsync(Session, item, emoji);
            Reader.UpdateItem(item);
            SetStatus(L.T("Reaktion {0} gesendet.", emoji));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Reaktion senden"), ex);
        }
    }

    private async Task DeleteAsync()
    {
        var items = Selection;
        if (items.Count == 0)
        {
            return;
        }

        // If all selected mails are already in the trash, the delete is permanent, and
        // confirmation is asked only when ConfirmPermanentDelete is set.
        var inTrash = MailCommands.AllInTrash(items, _tree.Folders);
        if (inTrash && _options.ConfirmPermanentDelete
            && !await Dialogs.ConfirmAsync(this, L.T("Löschen"),
                items.Count == 1
                    ? L.T("Das Element wird endgültig gelöscht. Fortfahren?")
                    : L.T("{0} Elemente werden endgültig gelöscht. Fortfahren?", items.Count)))
        {
            return;
        }

        // A second question may come from ForeignDeleteQuestion; it is asked only when it is not
        // null.
        if (MailCommands.ForeignDeleteQuestion(items, _tree, _list.CurrentFolderId) is { } question
            && !await Dialogs.ConfirmAsync(this, L.T("Löschen"), question))
        {
            return;
        }

        await RunAsync(L.T("Löschen"), async () =>
        {
            // Mails leave the list before the store call, so the list updates at once.
            RemoveFromList(items);
            await Commands.DeleteAsync(items, inTrash);
        });
    }

    /// <summary>
    /// RemoveFromList is passed in, so Commands decides which mails leave the list.
    /// </summary>
    private Task ArchiveAsync() =>
        RunAsync(L.T("Archivieren"), () => Commands.ArchiveAsync(Selection, _tree, RemoveFromList));

    private async Task MoveAsync()
    {
        var items = Selection;
        if (items.Count == 0)
        {
            return;
        }

        // Cancelling the picker returns null and nothing is moved.
        var target = await FolderPickerWindow.PickAsync(this, _tree, L.T("In Ordner verschieben"));
        if (target is null)
        {
            return;
        }

        await RunAsync(L.T("Verschieben"), async () =>
        {
            RemoveFromList(items);
            await Commands.MoveAsync(items, target);
        });
    }

    /// <summary>Verschieben nach Standardordner (Absendermuster).</summary>
    private async Task MoveToDefaultAsync()
    {
        var items = Selection;
        if (items.Count == 0)
        {
            return;
        }

        try
        {
            // Je Absender: zum Muster oder einmal fragen und merken.
            var map = await AddressFolders.LoadAsync(Session.Store);
            foreach (var group in items.GroupBy(
                i => Partner(i)?.Address.Trim().ToLowerInvariant() ?? string.Empty).ToList())
            {
                var target = group.Key.Length == 0 ? null : _tree.Find(map.FolderOf(group.Key) ?? string.Empty);
                if (target is null)
                {
                    target = await FolderPickerWindow.PickAsync(this, _tree,
                        group.Key.Length == 0 ? L.T("In Ordner verschieben")
                            : L.T("Standardordner für {0}", group.Key));
                    if (target is not null && group.Key.Length > 0)
                    {
                        map.Set(group.Key, target.Id);
                        await map.SaveAsync(Session.Store);
                    }
                }

                // Cancelling for one sender stops the loop; groups already handled stay moved.
                if (target is null)
                {
                    return;
                }

                var moved = group.ToList();
                await RunAsync(L.T("Verschieben"), async () =>
                {
                    RemoveFromList(moved);
                    await Commands.MoveAsync(moved, target);
                });
            }
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Verschieben"), ex);
        }
    }

    /// <summary>Standardordner für den Absender der ersten Mail ändern; auf Wunsch werden die
    /// Mails aus dem alten Zielordner mit verschoben.</summary>
    private async Task ChangeDefaultFolderAsync()
    {
        // Needs a first selected mail whose partner has a non-empty address; otherwise nothing
        // happens.
        if (Selection.FirstOrDefault() is not { } item
            || Partner(item)?.Address.Trim().ToLowerInvariant() is not { Length: > 0 } address)
        {
            return;
        }

        try
        {
            var map = await AddressFolders.LoadAsync(Session.Store);
            // old is null when no mapping exists or the mapped folder is no longer in the tree,
            // and then the move-old option is not offered.
            var old = _tree.Find(map.FolderOf(address) ?? string.Empty);
            var (target, moveOld) = await FolderPickerWindow.PickWithOptionAsync(
                this, _tree, L.T("Standardordner für {0}", address),
                old is null ? null : L.T("Mails aus dem alten Zielordner verschieben"), old?.Id);
            // Cancelling, or picking the same folder again, leaves the mapping unchanged.
            if (target is null || target.Id == old?.Id)
            {
                return;
            }

            map.Set(address, target.Id);
            await map.SaveAsync(Session.Store);
            if (old is not null && moveOld)
            {
                // Only mails with this address in the old folder are moved, after the new mapping
                // has been saved.
                var mails = await AddressFolders.MessagesWithAsync(Session, old.Id, address);
                await RunAsync(L.T("Verschieben"), async () =>
                {
                    RemoveFromList(mails);
                    await Commands.MoveAsync(mails, target);
                });
            }
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Standardordner"), ex);
        }
    }

    /// <summary>Setzt die Kennzeichnung der ausgewählten Mails.</summary>
    private async Task FlagAsync(FlagStatus status, DateTime? dueUtc = null)
    {
        var items = Selection;
        // Refresh runs after RunAsync, so entries and the reader show the new flag state.
        await RunAsync(L.T("Kennzeichnen"), () => Session.Mail.SetFlagAsync(items, status, dueUtc));
        Refresh(items);
    }

    /// <summary>Nachverfolgung mit Fälligkeitsdatum.</summary>
    private Task FollowUpAsync(FollowUp when) => Selection.Count == 0
        ? Task.CompletedTask
        : FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(when, DateTime.Today));

    /// <summary>Nachverfolgung mit frei gewähltem Fälligkeitsdatum aus der Datumsauswahl.</summary>
    private Task FollowUpDateAsync(DateTime day) =>
        Selection.Count == 0
            ? Task.CompletedTask
            : FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(day));

    /// <summary>Legt aus den ausgewählten Mails Aufgaben an.</summary>
    private async Task CreateTaskAsync()
    {
        // The && chain means no tasks are created without a session or a selection; Refresh then
        // reads the selection again.
        var done = _session is not null && Selection.Count > 0
            && await MailActions.CreateTasksAsync(this, Session, Selection);
        if (done)
        {
            Refresh(Selection);
        }
    }

    /// <summary>Setzt den Gelesen-Status und lässt die Ordnerzähler verzögert neu laden.</summary>
    private async Task MarkReadAsync(IReadOnlyList<MailItem> items, bool read)
    {
        if (items.Count == 0)
        {
            return;
        }

        // After the change, entries are refreshed; the folder counts are not reloaded here but
        // marked dirty and left to the reload timer.
        await RunAsync(L.T("Gelesen-Status"), () => Session.Mail.SetReadAsync(items, read));
        Refresh(items);
        _foldersDirty = true;
        _reloadTimer.Start();
    }

    /// <summary>Aktualisiert die Darstellung der Einträge zu diesen Mails.</summary>
    private void Refresh(IEnumerable<MailItem> items)
    {
        // Every entry with a matching id gets the new item, and the reader is told as well; this
        // costs items times entries.
        foreach (var item in items)
        {
            foreach (var entry in AllMessageEntries().Where(m => m.Item?.Id == item.Id))
            {
                entry.Item = item;
            }

            Reader.UpdateItem(item);
        }
    }

    /// <summary>Nimmt die Mails aus der Liste und wählt danach den Nachfolger aus.</summary>
    private void RemoveFromList(IReadOnlyList<MailItem> items)
    {
        // A hash set of ids makes the membership checks below cheap.
        var ids = items.Select(i => i.Id).ToHashSet();

        // Vorher merken, ob der Fokus in der Liste lag.
        var hadFocus = MessageList.IsKeyboardFocusWithin;
        // Den Nachfolger schon vorher merken, das Entfernen schiebt alles darunter hoch.
        var neighbor = NextAfterRemoval(ids);

        // ToList takes a copy so _messages can be changed while looping.
        foreach (var entry in _messages.Where(m => m.Item is not null && ids.Contains(m.Item.Id)).ToList())
        {
            _messages.Remove(entry);
        }

        // Auch aus den eingeklappten Einträgen der Gruppen entfernen.
        foreach (var group in _messages.Where(m => m.IsGroup))
        {
            group.Hidden.RemoveAll(m => m.Item is not null && ids.Contains(m.Item.Id));
        }

        // If the mail in the reader was removed, the reader is cleared.
        if (Reader.Shown is { } shown && ids.Contains(shown.Id))
        {
            Reader.ClearReading();
        }

        // Focus is restored only if the list had it before the removal.
        SelectAfterRemoval(neighbor, hadFocus);
    }
}
