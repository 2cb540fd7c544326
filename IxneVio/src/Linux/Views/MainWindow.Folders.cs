/*
 * Builds the search, filter and scope flyouts and the folder tree context menu for the main
 * window, and runs the folder commands behind them. Search settings are first written to `_list`.
 * The message list is reloaded only when a value really changed and a search text is present. The
 * settings are then persisted by loading `AppOptions` from the session store, changing them and
 * saving, with the same values mirrored into `_options`. `SetUpFolderMenu` wires the handlers
 * once. Each time the context menu opens, `UpdateFolderMenu` recomputes which items are enabled,
 * visible and checked, and the opening is cancelled when it returns false. Folder commands run
 * inside `RunAsync` and reload the folder tree afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// Linux-MainWindow, Ordner: Ordner-Kontextmenü und Such-Menüs.
public partial class MainWindow
{
    // Suchfelder-Menü: „Alles“ (alle Felder) plus die einzelnen Felder.
    private void ShowSearchFieldsMenu()
    {
        // Bit i of the mask stands for `names[i]`; with no names there is nothing to offer, so no
        // menu is shown.
        var (names, fields) = SearchFieldsOfActive();
        if (names.Length == 0)
        {
            return;
        }
        // Mask with one bit per name; for three names this is (1 << 3) - 1 = 7, binary 111.
        var all = (1 << names.Length) - 1;
        // Bits beyond the known names are dropped, and an empty selection counts as "all", so
        // fields 0 gives cur 7 and fields 13 with three names gives 13 & 7 = 5.
        var cur = (fields & all) == 0 ? all : fields & all;
        var menu = new MenuFlyout();
        // "Alles" is checked only when every bit is set, and clicking it always applies the full
        // mask.
        var every = new MenuItem
        {
            Header = L.T("Alles"),
            ToggleType = MenuItemToggleType.CheckBox,
            IsChecked = cur == all,
        };
        ToolTip.SetTip(every, L.T("Im ganzen Element suchen"));
        every.Click += async (_, _) => await ApplySearchFieldsAsync(all);
        menu.Items.Add(every);
        menu.Items.Add(new Separator());
        for (var i = 0; i < names.Length; i++)
        {
            var bit = 1 << i;
            var item = new MenuItem
            {
                Header = names[i],
                ToggleType = MenuItemToggleType.CheckBox,
                IsChecked = cur != all && (cur & bit) != 0,
            };
            item.Click += async (_, _) =>
            {
                // From the "all" state the toggle starts at 0, so clicking a field then selects
                // just that field: cur 7, bit 2 gives state 0 and next 2. Clearing the last
                // remaining field (state 2, bit 2) yields 0, which falls back to all.
                var state = cur == all ? 0 : cur;
                var next = (state & bit) != 0 ? state & ~bit : state | bit;
                await ApplySearchFieldsAsync(next == 0 ? all : next);
            };
            menu.Items.Add(item);
        }
        // The flyout is rebuilt on every call, so each handler works from the `cur` captured when
        // the menu was built.
        menu.ShowAt(SearchFieldsButton);
    }

    // Änderung der Suchfelder anwenden: beim aktiven Modul dort setzen, sonst für
    // die Nachrichtensuche übernehmen und merken.
    private async Task ApplySearchFieldsAsync(int mask)
    {
        // With an active module, the raw mask goes to that module and nothing is persisted here.
        if (_activeModule is { } active)
        {
            active.SetSearchFields(mask);
            UpdateSearchFieldsButton();
            return;
        }
        var fields = MailSearchField.None;
        // Bit i maps to `MailSearchFields.Order[i]`, and bits beyond its length are ignored; for
        // example, mask 5 gives `Order[0] | Order[2]`.
        for (var i = 0; i < MailSearchFields.Order.Length; i++)
        {
            if ((mask & (1 << i)) != 0)
            {
                fields |= MailSearchFields.Order[i];
            }
        }
        await SaveSearchFieldsAsync(fields == MailSearchField.None ? MailSearchField.All : fields);
    }

    // Suchfelder übernehmen. Geändert und Suche aktiv: Liste neu aufbauen. In allen Fällen
    // dauerhaft merken.
    private async Task SaveSearchFieldsAsync(MailSearchField fields)
    {
        // The comparison has to happen before the assignment, otherwise the change could not be
        // detected.
        var changed = fields != _list.Fields;
        _list.Fields = fields;
        UpdateFilterUi();
        // Fields only matter for an active search, so without search text the list is left as it
        // is.
        if (changed && _list.Search.Length > 0)
        {
            await ReloadMessagesAsync();
        }
        // Without a session the new value stays only in `_list` for this run.
        if (_session == null)
        {
            return;
        }
        try
        {
            // Options are freshly loaded, one value is changed and they are saved, so other stored
            // settings are kept from the store rather than from `_options`. `_options` is updated
            // only after the save succeeded; on failure the error is logged and `_list` keeps the
            // new value.
            var options = await AppOptions.LoadAsync(Session.Store);
            options.MailSearchFields = fields;
            await options.SaveAsync(Session.Store);
            _options.MailSearchFields = fields;
        }
        catch (Exception ex)
        {
            Log.Error("Suchfelder speichern", ex);
        }
    }

    // Filter-Menü der Nachrichtenliste.
    private void ShowFilterMenu()
    {
        // Radio items built from `FilterChoices`; the one equal to the current filter is checked.
        var menu = new MenuFlyout();
        foreach (var (filter, text) in FilterChoices)
        {
            var item = new MenuItem
            {
                Header = L.T(text),
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = _list.Filter == filter,
            };
            item.Click += async (_, _) =>
            {
                // A filter choice always reloads, even when it is unchanged or no search text is
                // present.
                _list.Filter = filter;
                UpdateFilterUi();
                await ReloadMessagesAsync();
            };
            menu.Items.Add(item);
        }
        menu.ShowAt(FilterButton);
    }

    // Such-Umschalter: Suchbereich und „Gelöschte Elemente einbeziehen“.
    private void ShowScopeMenu()
    {
        var menu = new MenuFlyout();
        var scopes = MailListController.ScopeNames();
        for (var i = 0; i < scopes.Length; i++)
        {
            // The name index is cast to `MailSearchScope`, so the order of `ScopeNames()` must
            // match the enum values.
            var scope = (MailSearchScope)i;
            var item = new MenuItem
            {
                Header = scopes[i],
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = _list.Scope == scope,
            };
            // A scope change keeps the current "include deleted" setting.
            item.Click += async (_, _) =>
                await SaveSearchScopeAsync(scope, _list.IncludeDeleted);
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        // The switch is only enabled for the two mailbox scopes; in other scopes its stored value
        // stays untouched.
        var includeDeleted = new MenuItem
        {
            Header = L.T("Gelöschte Elemente einbeziehen"),
            ToggleType = MenuItemToggleType.CheckBox,
            IsChecked = _list.IncludeDeleted,
            IsEnabled = _list.Scope is MailSearchScope.CurrentMailbox or MailSearchScope.AllMailboxes,
        };
        ToolTip.SetTip(includeDeleted,
            L.T("Bei der Suche in Postfächern auch den Ordner „Gelöschte Elemente“ durchsuchen"));
        // Both values are read from `_list` at click time, so the toggle inverts the state current
        // then.
        includeDeleted.Click += async (_, _) =>
            await SaveSearchScopeAsync(_list.Scope, !_list.IncludeDeleted);
        menu.Items.Add(includeDeleted);
        // Suche in Anhängen als Eintrag dieses Menüs.
        var includeAttachments = new MenuItem
        {
            Header = L.T("In Anhängen suchen"),
            ToggleType = MenuItemToggleType.CheckBox,
            IsChecked = _list.IncludeAttachments,
        };
        ToolTip.SetTip(includeAttachments,
            L.T("Bei der Suche auch den Text von Anhängen durchsuchen (PDF, Word, Excel, PowerPoint, Text)"));
        includeAttachments.Click += async (_, _) =>
            await SaveSearchAttachmentsAsync(!_list.IncludeAttachments);
        menu.Items.Add(includeAttachments);
        menu.ShowAt(ScopeButton);
    }

    // Schalter „In Anhängen suchen“ einzeln ändern und merken.
    private async Task SaveSearchAttachmentsAsync(bool include)
    {
        var changed = include != _list.IncludeAttachments;
        // As in the other save methods, `changed` is computed before overwriting, and persistence
        // follows the same load, change and save pattern.
        _list.IncludeAttachments = include;
        // Ohne Suchtext zählt der Schalter erst mit dem nächsten Suchtext.
        if (changed && _list.Search.Length > 0)
        {
            await ReloadMessagesAsync();
        }
        if (_session == null)
        {
            return;
        }
        try
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            options.SearchAttachments = include;
            await options.SaveAsync(Session.Store);
            _options.SearchAttachments = include;
        }
        catch (Exception ex)
        {
            Log.Error("Suche in Anhängen speichern", ex);
        }
    }

    // Suchbereich/„Gelöschte Elemente einbeziehen“ ändern und Suche neu ausführen.
    private async Task SaveSearchScopeAsync(MailSearchScope scope, bool includeDeleted)
    {
        // Counts as changed if either the scope or the deleted-items switch differs.
        var changed = scope != _list.Scope || includeDeleted != _list.IncludeDeleted;
        _list.Scope = scope;
        _list.IncludeDeleted = includeDeleted;
        // The filter UI is refreshed right away, before any reload or save.
        UpdateFilterUi();
        // Ohne Suchtext zählt der Bereich erst mit der nächsten Eingabe.
        if (changed && _list.Search.Length > 0)
        {
            await ReloadMessagesAsync();
        }
        if (_session == null)
        {
            return;
        }
        try
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            options.MailSearchScope = scope;
            options.SearchIncludeDeleted = includeDeleted;
            await options.SaveAsync(Session.Store);
            _options.MailSearchScope = scope;
            _options.SearchIncludeDeleted = includeDeleted;
        }
        catch (Exception ex)
        {
            Log.Error("Suchbereich speichern", ex);
        }
    }

    // Kontextmenü einmalig verdrahten: Auswahl folgt der Markierung, Öffnen aktualisiert es.
    private void SetUpFolderMenu()
    {
        // Registered with tunnel routing, so the tree sees the right-button press on its way down,
        // before the item under the pointer handles it.
        FolderTree.AddHandler(PointerPressedEvent, (_, e) =>
        {
            if (!e.GetCurrentPoint(FolderTree).Properties.IsRightButtonPressed)
            {
                return;
            }
            // Markieren, bevor das Kontextmenü öffnet: den Eintrag unter dem Mauszeiger auswählen.
            if (e.Source is Visual v
                && v.FindAncestorOfType<TreeViewItem>(includeSelf: true) is { DataContext: FolderEntry entry })
            {
                FolderTree.SelectedItem = entry;
            }
        }, RoutingStrategies.Tunnel);
        // State is recomputed on every opening; a false result cancels it, so an empty menu never
        // shows.
        FolderContextMenu.Opening += (_, e) =>
        {
            if (!UpdateFolderMenu())
            {
                e.Cancel = true;
            }
        };
        MenuFolderNew.Click += async (_, _) => await NewFolderAsync();
        MenuFolderRename.Click += async (_, _) => await RenameFolderAsync();
        MenuFolderDelete.Click += async (_, _) => await DeleteFolderAsync();
        MenuFolderMarkAllRead.Click += async (_, _) => await MarkAllReadAsync();
        MenuFolderEmpty.Click += async (_, _) => await EmptyFolderAsync();
        MenuFolderFavorite.Click += async (_, _) => await ToggleFavoriteAsync();
        MenuFolderAllInboxes.Click += async (_, _) => await ToggleAllInboxesAsync();
        MenuFolderAllInboxesColor.Click += (_, _) => ShowAllInboxesColorFlyout();
        MenuFolderSync.Click += async (_, _) =>
        {
            // Sync needs an account; without one the click does nothing.
            if (SelectedAccount is { } account)
            {
                await Session.RequestSyncAsync(account.Id);
            }
        };
        MenuFolderImport.Click += async (_, _) => await ImportEmlAsync();
        MenuFolderAccount.Click += async (_, _) => await ShowAccountsAsync();
        MenuFolderShowEmpty.Click += async (_, _) => await ToggleShowEmptyAsync();
        for (var i = 0; i < MarkReadModeItems.Length; i++)
        {
            int? choice = i == 0 ? null : i - 1; // null = Ordner folgt den allgemeinen Regeln, sonst Index in MarkReadChoiceTexts
            // Item 0 maps to null, and item i maps to i - 1; for example, `MenuMarkReadDelay` at
            // index 1 passes 0.
            MarkReadModeItems[i].Click += async (_, _) => await SetMarkReadModeAsync(choice);
        }
        // The argument is a step: -1 moves one place up, 1 one place down.
        MenuFolderMoveUp.Click += async (_, _) => await MoveSelectedNodeAsync(-1);
        MenuFolderMoveDown.Click += async (_, _) => await MoveSelectedNodeAsync(1);
    }

    private FolderEntry? SelectedEntry => FolderTree.SelectedItem as FolderEntry;
    private FolderItem? SelectedFolder => SelectedEntry?.Node.Folder;
    /// <summary>
    /// Uses the node's own account if present, otherwise the account whose Id matches the selected
    /// folder's `AccountId`; null when neither exists.
    /// </summary>
    private MailAccount? SelectedAccount => SelectedEntry?.Node.Account
        ?? _tree.Accounts.FirstOrDefault(a => a.Id == SelectedFolder?.AccountId);

    // Postfach- und Favoriteneinträge im Ordnerbaum.
    private bool IsMailboxEntry(FolderEntry? entry) => entry != null && _folderEntries.Contains(entry) && entry.Key != "fav";
    /// <summary>
    /// A favorite is a direct child of the top-level entry keyed "fav"; false when that entry is
    /// absent.
    /// </summary>
    private bool IsFavoriteEntry(FolderEntry? entry) =>
        entry != null && _folderEntries.FirstOrDefault(e => e.Key == "fav")?.Children.Contains(entry) == true;
    // Alles, was im Baum umgeordnet werden kann – Postfächer und ihre Favoriten einzeln.
    private bool IsMovableEntry(FolderEntry? entry) => IsMailboxEntry(entry) || IsFavoriteEntry(entry);
    // Geschwisterliste des Eintrags mit den Nachbar-Knöpfen: entweder die Postfächer oder
    // – bei Favoriten – die Favoritenliste.
    private List<FolderEntry> MoveSiblings(FolderEntry entry) => IsFavoriteEntry(entry)
        ? _folderEntries.First(e => e.Key == "fav").Children.ToList()
        : _folderEntries.Where(IsMailboxEntry).ToList();

    /// <summary>
    /// Sets enabled, visible and checked state for every folder menu item and reports whether the
    /// menu may open at all: false without a session or without any usable selection.
    /// </summary>
    private bool UpdateFolderMenu()
    {
        if (_session == null)
        {
            return false;
        }
        var entry = SelectedEntry;
        var folder = SelectedFolder;
        var account = SelectedAccount;
        // Weder Ordner noch Konto noch Postfach-/Favoriteneintrag: nichts anzuzeigen.
        if (folder == null && account == null && !IsMovableEntry(entry))
        {
            return false;
        }
        var special = folder?.Special ?? SpecialFolder.None;
        // These three flags come from the `RemoteId` prefix, the exact `RemoteId` value and the
        // folder's `Mailbox`, and each one switches off a different set of commands below.
        var isGroup = folder?.RemoteId?.StartsWith("mbx:", StringComparison.Ordinal) == true;
        var ordered = GraphConnector.IsGroupMailbox(folder?.Mailbox);
        var isMyMailbox = folder?.RemoteId == "grp:";
        MenuFolderNew.IsEnabled = account != null && special != SpecialFolder.Outbox && !ordered;
        MenuFolderRename.IsEnabled = folder != null && special == SpecialFolder.None && !ordered && !isGroup;
        MenuFolderDelete.IsEnabled = folder != null && special == SpecialFolder.None && !ordered && !isGroup;
        MenuFolderMarkAllRead.IsEnabled = folder != null && !isGroup && !isMyMailbox;
        MenuFolderEmpty.IsEnabled = folder != null && !isGroup && !ordered;
        // Junk and Trash get the "empty folder" wording, while all other folders get "delete all
        // items".
        MenuFolderEmpty.Header = special is SpecialFolder.Junk or SpecialFolder.Trash
            ? L.T("Ordner leeren…") : L.T("Alle Elemente löschen…");
        // An Inbox can only be made a favorite when its `Mailbox` is non-empty.
        MenuFolderFavorite.IsEnabled = folder != null && (special != SpecialFolder.Inbox || folder.Mailbox.Length > 0);
        MenuFolderFavorite.IsChecked = folder?.IsFavorite == true;
        // Mehrere Posteingänge mischen: nur mit Ziel-Posteingang.
        var target = AllInboxesTarget;
        // Without a target inbox both the toggle and its color item are hidden.
        MenuFolderAllInboxes.IsVisible = MenuFolderAllInboxesColor.IsVisible = target != null;
        MenuFolderAllInboxes.IsChecked = target != null && _tree.IsInAllInboxes(target);
        MenuFolderSync.IsEnabled = account != null && account.Kind != AccountKind.Local;
        MenuFolderImport.IsEnabled = folder != null && !isGroup && !ordered;
        MenuFolderAccount.IsEnabled = account != null && account.Kind != AccountKind.Local;
        MenuFolderShowEmpty.IsVisible = account != null && account.Kind == AccountKind.Local;
        MenuFolderShowEmpty.IsChecked = _options.ShowEmptyLocalMailFolders;
        UpdateMarkReadMenu();
        // Postfach verschieben: nur auf Knoten, die im Baum eine feste Geschwisterliste haben.
        var movable = IsMovableEntry(entry);
        var favorite = IsFavoriteEntry(entry);
        // The index is -1 when the entry is not movable, and `entry!` is only dereferenced when it
        // is movable.
        var index = movable ? MoveSiblings(entry!).IndexOf(entry!) : -1;
        MenuFolderMoveUp.IsVisible = MenuFolderMoveDown.IsVisible = FolderMoveSeparator.IsVisible = movable;
        MenuFolderMoveUp.Header = favorite ? L.T("In Favoriten nach oben") : L.T("Postfach nach oben");
        MenuFolderMoveDown.Header = favorite ? L.T("In Favoriten nach unten") : L.T("Postfach nach unten");
        // Index 0 (first place) and -1 (not movable) both disable "up".
        MenuFolderMoveUp.IsEnabled = index > 0;
        // With three siblings, index 2 disables "down"; the `movable` check keeps the
        // null-forgiven call from running on a null entry.
        MenuFolderMoveDown.IsEnabled = movable && index < MoveSiblings(entry!).Count - 1;
        return true;
    }

    // Schlüssel des ausgewählten Postfachs für die postfachgenaue Wartezeit:
    // das Konto oder das Postfach des gewählten Ordners.
    private string? SelectedMailboxKey
    {
        get
        {
            var node = SelectedEntry?.Node;
            // Account nodes give "acc:" plus the account Id, folder nodes take their key from
            // `_tree.MailboxKey`, and anything else gives null, which hides the mark-read submenu.
            return node?.Account is { } account ? "acc:" + account.Id
                : node?.Folder is { } folder ? _tree.MailboxKey(folder.Id)
                : null;
        }
    }

    /// <summary>
    /// The order here defines the index mapping used in `SetUpFolderMenu` and `UpdateMarkReadMenu`:
    /// index 0 is "as set in general".
    /// </summary>
    private MenuItem[] MarkReadModeItems => [MenuMarkReadDefault, MenuMarkReadDelay, MenuMarkReadImmediately, MenuMarkReadOnOpen, MenuMarkReadNever];

    // Häkchen und Beschriftung des Untermenüs „Als gelesen markieren“ auf den gemerkten Wert setzen.
    private void UpdateMarkReadMenu()
    {
        var key = SelectedMailboxKey;
        MenuFolderMarkReadMode.IsVisible = key != null;
        if (key == null)
        {
            return;
        }
        var choice = _options.MarkReadChoiceFor(key);
        var items = MarkReadModeItems;
        for (var i = 0; i < items.Length; i++)
        {
            // The stored choice is shifted by one: null checks item 0, and choice 2 checks item 3
            // (`MenuMarkReadOnOpen`).
            items[i].IsChecked = i == (choice ?? -1) + 1;
        }
        var seconds = _options.MarkAsReadSeconds;
        // The general seconds value is mapped to one of the choice texts, which the default item
        // shows.
        var generalText = AppOptions.MarkReadChoiceTexts()[AppOptions.MarkReadChoice(seconds)];
        MenuMarkReadDefault.Header = seconds > 0
            ? L.T("Wie allgemein eingestellt ({0}, {1} Sekunden)", generalText, seconds)
            : L.T("Wie allgemein eingestellt ({0})", generalText);
        // Only with choice 0 and a per-mailbox entry is the mailbox's own delay shown; otherwise
        // the delay derived from the general seconds is shown.
        var delay = choice == 0 && _options.MarkAsReadByMailbox.TryGetValue(key, out var own)
            ? own : AppOptions.MarkReadSecondsOf(seconds);
        MenuMarkReadDelay.Header = L.T("Nach Wartezeit ({0} Sekunden)", delay);
    }

    private async Task SetMarkReadModeAsync(int? choice)
    {
        if (SelectedMailboxKey is not { } key)
        {
            return;
        }
        // Stores or clears the per-mailbox choice; afterwards only the per-mailbox dictionary is
        // copied back into `_options`.
        await RunAsync(L.T("Als gelesen markieren"), async () =>
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            options.SetMarkReadChoiceFor(key, choice);
            await options.SaveAsync(Session.Store);
            _options.MarkAsReadByMailbox = options.MarkAsReadByMailbox;
        });
    }

    private async Task NewFolderAsync()
    {
        if (SelectedAccount is not { } account)
        {
            return;
        }
        // Cancelling or entering only whitespace creates nothing; otherwise the name is used
        // trimmed.
        var name = await Dialogs.InputAsync(this, L.T("Neuer Ordner"), L.T("Name des neuen Ordners:"));
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }
        await RunAsync(L.T("Neuer Ordner"), async () =>
        {
            // The new folder goes under the selected folder, which is null when an account node is
            // selected.
            var folder = await Session.Mail.CreateFolderAsync(account, SelectedFolder, name.Trim(), FolderKind.Mail);
            // The tree is reloaded without the default selection, so that the new folder can be
            // selected.
            await ReloadFoldersAsync(selectDefault: false);
            SelectFolder(folder.Id);
        });
    }

    private async Task RenameFolderAsync()
    {
        if (SelectedFolder is not { } folder)
        {
            return;
        }
        var name = await Dialogs.InputAsync(this, L.T("Ordner umbenennen"), L.T("Neuer Name:"), folder.Name);
        // The unchanged-name check compares the untrimmed input, while the rename itself uses the
        // trimmed name.
        if (string.IsNullOrWhiteSpace(name) || name == folder.Name)
        {
            return;
        }
        await RunAsync(L.T("Ordner umbenennen"), async () =>
        {
            await Session.Mail.RenameFolderAsync(folder, name.Trim());
            await ReloadFoldersAsync(selectDefault: false);
        });
    }

    private async Task DeleteFolderAsync()
    {
        if (SelectedFolder is not { } folder)
        {
            return;
        }
        if (!await Dialogs.ConfirmAsync(this, L.T("Ordner löschen"),
            L.T("Ordner „{0}“ mit allen Unterordnern und Nachrichten löschen?", folder.Name)))
        {
            return;
        }
        await RunAsync(L.T("Ordner löschen"), async () =>
        {
            // The list stops pointing at the folder before it is deleted; the reload afterwards
            // uses the default selection.
            if (_list.CurrentFolderId == folder.Id)
            {
                _list.CurrentFolderId = null;
            }
            await Session.Mail.DeleteFolderAsync(folder);
            await ReloadFoldersAsync();
        });
    }

    private async Task MarkAllReadAsync()
    {
        if (SelectedFolder is not { } folder)
        {
            return;
        }
        await RunAsync(L.T("Alle als gelesen markieren"), async () =>
        {
            // After marking, the tree is reloaded while keeping the current selection.
            await Session.Mail.MarkAllReadAsync(folder);
            await ReloadFoldersAsync(selectDefault: false);
        });
    }
}
