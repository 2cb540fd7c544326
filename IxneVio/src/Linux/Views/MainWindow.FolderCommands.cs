/*
 * Folder-tree commands of the main window. Each action reads the current selection
 * (SelectedFolder, SelectedEntry or AllInboxesTarget) and returns early when there is none, then
 * does its work inside RunAsync under a localized title. After it changes folders, favorites, All
 * Inboxes membership or colors, or stored options, it reloads the folder tree. When the virtual
 * All Inboxes folder is the one shown, the message list is reloaded as well. Option changes are
 * loaded fresh from Session.Store, changed, saved, and only then copied into the in-memory
 * _options.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow
{
    // --- Aktionen ---

    /// Löscht nach Bestätigung alle Einträge des markierten Ordners.
    private async Task EmptyFolderAsync()
    {
        // The folder is captured before the confirmation await, so the folder that was confirmed
        // is the one emptied even if the selection changes while the dialog is open.
        var folder = SelectedFolder;
        if (folder is null)
        {
            return;
        }
        var confirmed = await Dialogs.ConfirmAsync(this, L.T("Ordner leeren"),
            L.T("Alle Elemente in „{0}“ endgültig löschen?", folder.Name));
        if (!confirmed)
        {
            return;
        }
        await RunAsync(L.T("Ordner leeren"), async () =>
        {
            await Session.Mail.EmptyFolderAsync(folder);
            // The reading pane is cleared because the message it shows may have been one of the
            // deleted items.
            Reader.ClearReading();
            await ReloadFoldersAsync();
        });
    }

    /// Nimmt den markierten Ordner in die Favoriten auf bzw. entfernt ihn wieder.
    private async Task ToggleFavoriteAsync()
    {
        var folder = SelectedFolder;
        if (folder is null)
        {
            return;
        }
        await RunAsync(L.T("In Favoriten anzeigen"), async () =>
        {
            // The flag is flipped before saving. If the save fails, it is flipped back and the
            // exception is rethrown, so the in-memory folder keeps its stored state and RunAsync
            // still sees the error.
            folder.IsFavorite = !folder.IsFavorite;
            try { await Session.Items.SaveFolderAsync(folder); }
            catch { folder.IsFavorite = !folder.IsFavorite; throw; }
            await ReloadFoldersAsync();
        });
    }

    /// Der Posteingang, für den „In Alle Posteingänge anzeigen“ gelten soll: der
    /// markierte Eintrag selbst oder der Posteingang des markierten Kontos.
    private FolderItem? AllInboxesTarget => _tree.AllInboxesTargetOf(SelectedFolder,
        SelectedFolder is null ? SelectedAccount : null);

    /// Nimmt den Posteingang in den virtuellen Ordner „Alle Posteingänge“ auf bzw.
    /// entfernt ihn wieder.
    private async Task ToggleAllInboxesAsync()
    {
        if (AllInboxesTarget is not { } inbox)
        {
            return;
        }
        await RunAsync(L.T("In „Alle Posteingänge“ anzeigen"), async () =>
        {
            // The new membership is the inverse of the current one, so each call adds or removes
            // the inbox.
            await _tree.SetInAllInboxesAsync(Session, inbox, !_tree.IsInAllInboxes(inbox));
            await ReloadFoldersAsync();
            // Only the virtual All Inboxes list depends on membership, so other folders are not
            // reloaded.
            if (_list.CurrentFolderId == "virtual:inboxes")
            {
                await ReloadMessagesAsync(true);
            }
        });
    }

    /// Wählt die Kennzeichnungsfarbe des Posteingangs in „Alle Posteingänge“.
    private void ShowAllInboxesColorFlyout()
    {
        if (AllInboxesTarget is not { } inbox)
        {
            return;
        }
        // The flyout anchors at the tree container of the selected entry. It falls back to the
        // tree itself when nothing is selected or no container is found.
        ColorChoice.Show(SelectedEntry is { } e
                ? FolderTree.TreeContainerFromItem(e) ?? FolderTree
                : FolderTree, this, _tree.AllInboxesColor(inbox), L.T("Keine Kennzeichnung"),
            argb => SetAllInboxesColorAsync(inbox, argb));
    }

    private async Task SetAllInboxesColorAsync(FolderItem inbox, int argb)
    {
        await RunAsync(L.T("Kennzeichnung in „Alle Posteingänge“"), async () =>
        {
            await _tree.SetAllInboxesColorAsync(Session, inbox, argb);
            await ReloadFoldersAsync();
            if (_list.CurrentFolderId == "virtual:inboxes")
            {
                await ReloadMessagesAsync(true);
            }
        });
    }

    // --- Import ---

    /// Importiert gewählte .eml-Dateien in den markierten Ordner.
    private async Task ImportEmlAsync()
    {
        var folder = SelectedFolder;
        if (folder is null)
        {
            return;
        }
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Nachrichten importieren"),
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(L.T("E-Mail-Nachrichten (*.eml)")) { Patterns = new[] { "*.eml" } },
                new FilePickerFileType(L.T("Alle Dateien")) { Patterns = new[] { "*" } }
            }
        });
        // Picked files without a local path are dropped. If nothing is left, for example when the
        // picker was cancelled, the import is skipped.
        var paths = files.Select(f => f.TryGetLocalPath()).OfType<string>().ToList();
        if (paths.Count == 0)
        {
            return;
        }
        await RunAsync(L.T("Importieren"), async () =>
        {
            var count = await Commands.ImportEmlFilesAsync(folder, paths);
            SetMailStatus(L.T("{0} Nachricht(en) importiert.", count));
        });
    }

    /// Schaltet das Anzeigen leerer lokaler Postfächer um.
    private async Task ToggleShowEmptyAsync()
    {
        await RunAsync(L.T("Ordner anzeigen"), async () =>
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            // The toggle is based on the in-memory value rather than the freshly loaded one, and
            // the saved result is copied back afterwards.
            options.ShowEmptyLocalMailFolders = !_options.ShowEmptyLocalMailFolders;
            await options.SaveAsync(Session.Store);
            _options.ShowEmptyLocalMailFolders = options.ShowEmptyLocalMailFolders;
            await ReloadFoldersAsync();
        });
    }

    /// Verschiebt den markierten Baumeintrag innerhalb seiner Ebene um
    /// <paramref name="direction"/> Stellen (-1 nach oben, 1 nach unten) und merkt sich die
    /// Reihenfolge geordnet nach Favoriten und übrigen Postfächern.
    private async Task MoveSelectedNodeAsync(int direction)
    {
        if (SelectedEntry is not { } entry || !IsMovableEntry(entry))
        {
            return;
        }
        var isFavoriteNode = IsFavoriteEntry(entry);
        var siblings = MoveSiblings(entry);
        // The target index is the current sibling position plus direction; for example, an entry
        // at index 2 moved with -1 targets index 1. When Move returns null, nothing is saved.
        var order = MailFolderTree.Move(siblings.Select(e => e.Key).ToList(), entry.Key,
            siblings.IndexOf(entry) + direction);
        if (order is null)
        {
            return;
        }
        await RunAsync(L.T("Ordner anzeigen"), async () =>
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            if (isFavoriteNode)
            {
                options.FavoriteOrder = order;
            }
            else
            {
                options.MailboxOrder = order;
            }
            await options.SaveAsync(Session.Store);
            // Both orders are copied because the options were reloaded from the store and may
            // differ from the in-memory copy.
            _options.FavoriteOrder = options.FavoriteOrder;
            _options.MailboxOrder = options.MailboxOrder;
            // The key is kept because the reload rebuilds the entries; the moved node is then
            // found again by key among all entries and their descendants and reselected.
            var moved = entry.Key;
            await ReloadFoldersAsync();
            if (_folderEntries.SelectMany(e => e.SelfAndDescendants())
                .FirstOrDefault(e => e.Key == moved) is { } match)
            {
                FolderTree.SelectedItem = match;
            }
        });
    }

    /// Wählt den Ordner am Baumeintrag des angegebenen Ordners aus, falls er im aktuellen
    /// Baum zu finden ist.
    private void SelectFolder(string folderId)
    {
        // Nothing changes when the folder is not in the current tree.
        if (FindEntry(folderId) is { } entry)
        {
            FolderTree.SelectedItem = entry;
        }
    }
}
