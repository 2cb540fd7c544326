/*
 * Implements the main window's mail-list commands, the keyboard shortcut dispatch, the external
 * command bar and menu, and the search filter, scope and field controls. Most commands read the
 * current `Selection` first and return when it is empty or no session is open. Commands that
 * change the message list run inside `RunAsync` and update the list either locally through
 * `RemoveFromList` or by calling `ReloadMessagesAsync`. The methods share the list state in
 * `_list` (correspondence, search text, filter, scope and fields), the folder tree `_tree`, the
 * loaded `_externalCommands` and the `_showingScope` flag.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using FluentIcons.Common;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Narrows the list to messages exchanged with the partner of the first selected item, and with
    /// `withTopic` also to that item's topic. After the reload it expands the item's group and
    /// selects the item again, so the user stays on the message they started from.
    /// </summary>
    async Task ShowCorrespondenceAsync(bool withTopic)
    {
        var item = Selection.FirstOrDefault();
        // When there is no selection or `Partner` finds no partner, the method returns and the
        // list is left unchanged.
        var p = item is null ? null : Partner(item);
        if (p is null) return;
        _list.Correspondence = new(p.Address.Trim(), PartnerName(p),
            withTopic ? MessageRenderer.TopicOf(item.Subject) : null,
            MessageRenderer.SubjectWithoutPrefixes(item.Subject),
            item.ConversationKey);
        // Any old search text would further filter the correspondence view, so it is cleared in
        // `_list` and in the visible box together to keep the two in sync.
        if (_list.Search.Length > 0) { _list.Search = string.Empty; SearchBox.Text = string.Empty; }
        Reader.ClearReading();
        await ReloadMessagesAsync();
        // The group is expanded before the lookup below so the selected entry sits in an open
        // group; if the item is missing from the reloaded list, the selection stays as it was.
        ExpandGroupOf(item.Id);
        if (_messages.FirstOrDefault(m => m.Item?.Id == item.Id) is { } entry) MessageList.SelectedItem = entry;
        MessageList.Focus();
    }

    /// <summary>
    /// Clearing `Correspondence` and reloading brings back the normal folder list; the reading pane
    /// is emptied because its message may no longer be listed.
    /// </summary>
    async Task CloseCorrespondenceAsync()
    {
        _list.Correspondence = null;
        Reader.ClearReading();
        await ReloadMessagesAsync();
        MessageList.Focus();
    }

    async Task CopyAsync()
    {
        // The selection is read once, before the picker opens, and that same list is passed to
        // `CopyAsync`. Cancelling the picker (a null target) copies nothing.
        var items = Selection;
        if (items.Count == 0) return;
        var target = await FolderPickerWindow.PickAsync(this, _tree, L.T("In Ordner kopieren"));
        if (target is not null)
            await RunAsync(L.T("Kopieren"), () => Session.Mail.CopyAsync(items, target));
    }

    async Task DeletePermanentlyAsync()
    {
        var items = Selection;
        if (items.Count == 0) return;
        // The confirmation text is singular for one item and carries the count otherwise, so three
        // items give the plural text with 3. Declining returns before anything is removed.
        if (!await Dialogs.ConfirmAsync(this, L.T("Endgültig löschen"),
                items.Count == 1
                    ? L.T("Das Element wird endgültig gelöscht und kann nicht wiederhergestellt werden. Fortfahren?")
                    : L.T("{0} Elemente werden endgültig gelöscht und können nicht wiederhergestellt werden. Fortfahren?", items.Count)))
            return;
        await RunAsync(L.T("Löschen"), async () =>
        {
            // The items leave the visible list before the permanent delete is sent, inside the
            // same `RunAsync` call.
            RemoveFromList(items);
            await Commands.DeletePermanentlyAsync(items);
        });
    }

    async Task CreateContactAsync()
    {
        if (_session is null) return;
        if (Selection.FirstOrDefault() is not { } item) return;
        MimeKit.MimeMessage? message = null;
        string? selection = null;
        // If the reader already shows this item, its parsed message and the text the user selected
        // in it are reused. Otherwise the message is loaded, and a load failure is only logged, so
        // `CreateContactFromSignatureAsync` is then called with a null message and no selection.
        if (Reader.Shown?.Id == item.Id && Reader.Message is not null)
        {
            message = Reader.Message;
            selection = await Reader.SelectedTextAsync();
        }
        else
        {
            try { message = await Session.Mail.LoadMessageAsync(item); }
            catch (Exception ex) { Log.Error("Nachricht laden", ex); }
        }
        await MailActions.CreateContactFromSignatureAsync(this, Session, message, item, selection);
    }

    async Task SaveAsAsync()
    {
        if (_session is null) return;
        if (Selection.FirstOrDefault() is not { } item) return;
        try
        {
            // Reuses the reader's message when it shows this item, otherwise loads it; a null
            // result saves nothing, and a failure while loading or saving is shown in an error
            // dialog.
            var message = Reader.Shown?.Id == item.Id && Reader.Message is not null
                ? Reader.Message
                : await Session.Mail.LoadMessageAsync(item);
            if (message is not null) await MessageReader.SaveEmlAsync(this, message);
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Nachricht speichern"), ex); }
    }

    async Task PrintAsync()
    {
        if (_session is null) return;
        if (Selection.FirstOrDefault() is not { } item) return;
        // Printing happens in place only when the item is shown and the reading pane is visible.
        // `Print` returning false leads to a hint about the WebKitGTK requirement.
        if (Reader.Shown?.Id == item.Id && ReadingPaneVisible)
        {
            if (!Reader.Print())
                await Dialogs.InfoAsync(this, L.T("Drucken"),
                    L.T("Drucken ist nur mit WebKitGTK möglich (vollständige HTML-Anzeige)."));
            return;
        }
        // Otherwise a separate message window opens and prints once loaded; the tree is passed as
        // a lambda, so the window reads `_tree` when it needs it.
        new MessageWindow(Session, _options, () => _tree, item) { PrintWhenLoaded = true }.Show(this);
    }

    async Task JunkAsync()
    {
        var items = Selection;
        if (items.Count == 0) return;
        await RunAsync(L.T("Als Junk markieren"), async () =>
        {
            // A result of 0 from `JunkAsync` is taken as "no junk folder" and reported in the
            // status bar; `RemoveFromList` is passed as a callback for the items it moves.
            if (await Commands.JunkAsync(items, _tree, RemoveFromList) == 0)
                SetMailStatus(L.T("Diese Nachrichten lassen sich nicht als Junk markieren: Das Konto hat keinen Junk-Ordner."));
        });
    }

    async Task HideFromAllInboxesAsync()
    {
        var items = Selection;
        // `AllInboxesMenu` yields null when the command does not apply; true means hide and false
        // means show again.
        var hide = _list.AllInboxesMenu(items);
        if (!hide.HasValue) return;
        await RunAsync(hide.Value ? L.T("Nicht in „Alle Posteingänge“ anzeigen")
            : L.T("Wieder in „Alle Posteingänge“ anzeigen"), async () =>
        {
            await Session.Mail.SetHiddenFromAllInboxesAsync(items.Select(i => i.Id), hide.Value);
            // Hidden items can simply be removed locally, but items shown again are not in the
            // current list yet and need a full reload. The folder list is refreshed in both cases.
            if (hide.Value) RemoveFromList(items);
            else await ReloadMessagesAsync(true);
            await RefreshFoldersAsync();
        });
    }

    async Task GoToFolderAsync()
    {
        var f = await FolderPickerWindow.PickAsync(this, _tree, L.T("Gehe zu Ordner"));
        if (f is not null) SelectFolder(f.Id);
    }

    bool HandleListKey(KeyEventArgs e)
    {
        // Ein offenes Modul ist zuständig.
        if (_activeModule is not null) return false;
        // `inList` and `inSearch` tell whether keyboard focus is in the message list or the search
        // box; they gate which shortcuts fire, so typing in the search box does not trigger reply,
        // forward, quote or undo.
        bool inList = MessageList.IsKeyboardFocusWithin, inSearch = SearchBox.IsKeyboardFocusWithin;
        bool hasItems = Selection.Count > 0;
        // The chord is resolved to a command name within the mail scope. Delete needs only list
        // focus, not a selection, while New Folder and Go To Folder fire under any focus.
        // Synchronous commands are wrapped to return a completed task.
        Func<Task>? action = ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Mail)
            switch
            {
                "Mail.Delete" when inList => DeleteAsync,
                "Mail.DeletePermanently" when inList && hasItems => DeletePermanentlyAsync,
                "Mail.Archive" when inList && hasItems => ArchiveAsync,
                "Mail.MarkRead" when inList && hasItems => () => MarkReadAsync(Selection, true),
                "Mail.MarkUnread" when inList && hasItems => () => MarkReadAsync(Selection, false),
                "Mail.Flag" when inList && hasItems => () => FlagAsync(MailCommands.FlagButton(Selection)),
                "Mail.Move" when inList && hasItems => MoveAsync,
                "Mail.Print" when inList && hasItems => PrintAsync,
                "Mail.Open" when hasItems => () =>
                {
                    OpenSelected();
                    return Task.CompletedTask;
                },
                "Mail.Reply" when !inSearch => () =>
                {
                    Reply(false);
                    return Task.CompletedTask;
                },
                "Mail.ReplyAll" when !inSearch => () =>
                {
                    Reply(true);
                    return Task.CompletedTask;
                },
                "Mail.Quote" when !inSearch => Reader.QuoteSelectionAsync,
                "Mail.Forward" when !inSearch => () =>
                {
                    Forward();
                    return Task.CompletedTask;
                },
                "Mail.Undo" when !inSearch => UndoAsync,
                "Mail.ForwardAttachment" when hasItems => () =>
                {
                    ForwardAsAttachment();
                    return Task.CompletedTask;
                },
                "Mail.Junk" when inList && hasItems => JunkAsync,
                "Mail.NewFolder" => NewFolderAsync,
                "Mail.GoToFolder" => GoToFolderAsync,
                _ => null
            };
        // Command+C in the list with a selection copies the messages, but only when no mapped
        // shortcut has already matched.
        action ??= inList && hasItems && e.Key == Key.C && e.KeyModifiers == PlatformKeys.Command
            ? CopySelectionAsync : null;
        if (action is null) return false;
        // The key is marked handled before the action starts; the returned task is not awaited, so
        // the handler returns at once.
        e.Handled = true;
        action();
        return true;
    }

    async Task CopySelectionAsync()
    {
        var items = Selection;
        if (items.Count == 0 || _session is null) return;
        try
        {
            // The messages are placed on the clipboard both as files and as text; any failure is
            // shown in an error dialog.
            var files = await ItemClipboard.MessageFilesAsync(Session, items);
            await ClipboardCommands.CopyAsync(this, files, ItemClipboard.MessagesAsText(items));
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Kopieren"), ex); }
    }

    async Task ShowSessionDialogAsync(Func<ProfileSession, Window> create)
    {
        if (_session is null) return;
        // The factory receives the session, and errors from creating or showing the dialog both
        // end in one error dialog.
        try { await create(Session).ShowDialog(this); }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("IxneVio"), ex); }
    }

    async Task ShowOptionsAsync()
    {
        if (_session is null) return;
        // Options are applied only when the window returns true.
        if (!await new OptionsWindow(Session).ShowDialog<bool>(this)) return;
        await ApplySavedOptionsAsync();
    }

    /// <summary>Übernimmt die gerade gespeicherten Optionen in diesem Fenster und
    /// in allen anderen geöffneten Fenstern.</summary>
    async Task ApplySavedOptionsAsync()
    {
        try
        {
            // The options are read back from the store, then applied in order: server options,
            // colours, license server URL and a reminder check. Every open main window then
            // reloads its options.
            var options = await AppOptions.LoadAsync(Session.Store);
            Session.ApplyServerOptions(options);
            AppTheme.Apply(options.Colors);
            LinuxServices.UseLicenseServer(Session.LicenseApiUrl);
            // The reminder check is started without being awaited.
            ReminderService.CheckNowAsync();
            foreach (MainWindow w in App.Windows) await w.ReloadOptionsAsync();
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Optionen"), ex); }
    }

    /// <summary>Lizenzverbindung sowie Erste-Schritte-Hinweis beim Start der
    /// Sitzung.</summary>
    public async Task StartServicesAsync()
    {
        try
        {
            // The license server URL is set before the services start; any failure here or in the
            // first-steps window is only logged.
            LinuxServices.UseLicenseServer(Session.LicenseApiUrl);
            await LinuxServices.StartAsync(this);
            await FirstStepsWindow.ShowAtStartAsync(this, Session);
        }
        catch (Exception ex) { Log.Error("Lizenz und Erste Schritte beim Start", ex); }
    }

    // --- Externe Befehle -------------------------------------------------

    /// <summary>Externe Befehle aus dem Speicher laden - einmalig an die
    /// geteilte Liste anbinden, danach bei jeder Änderung erneut (auch die der
    /// anderen Fenster).</summary>
    void AttachExternalCommands()
    {
        // The flag keeps this window from subscribing twice. The `Closed` handler unsubscribes, so
        // a closed window stops reloading when another window changes the commands.
        if (!_externalCommandsAttached)
        {
            _externalCommandsAttached = true;
            ExternalCommandUi.Changed += OnExternalCommandsChanged;
            Closed += (_, _) => ExternalCommandUi.Changed -= OnExternalCommandsChanged;
        }
        // Each call reloads the commands, whether or not this call subscribed; the task is not
        // awaited.
        LoadExternalCommandsAsync();
    }

    /// <summary>
    /// The change event may arrive from work started by another window, so the reload is posted to
    /// the UI thread.
    /// </summary>
    void OnExternalCommandsChanged(object? _, EventArgs _e) =>
        Avalonia.Threading.Dispatcher.UIThread.Post(() => LoadExternalCommandsAsync());

    async Task LoadExternalCommandsAsync()
    {
        if (_session is null) return;
        // If loading fails, the error is logged and the existing buttons stay as they were.
        try { _externalCommands = await ExternalCommands.LoadAsync(Session.Store); }
        catch (Exception ex)
        {
            Log.Error("Externe Befehle laden", ex);
            return;
        }
        ExternalCommandsPanel.Children.Clear();
        // Buttons get the selection as a lambda and read it at click time. The separator shows
        // only when at least one button exists, and the enabled states are then set for the
        // current selection.
        var buttons = ExternalCommandUi.Buttons(this, Session, _externalCommands, () => Selection);
        foreach (var button in buttons) ExternalCommandsPanel.Children.Add(button);
        ExternalCommandsSeparator.IsVisible = buttons.Count > 0;
        UpdateExternalCommandButtons(Selection);
    }

    /// <summary>Ist die Nachricht eine gesendete? Geprüft an ihrem Ordner und an
    /// den eigenen Adressen der Konten.</summary>
    bool IsSentItem(MailItem item) =>
        ExternalCommands.IsSent(item, _tree.Find(item.FolderId),
            ComposeLogic.OwnAddresses([.. _tree.Accounts])
                .Select(a => a.Trim().ToLowerInvariant()).ToHashSet());

    /// <summary>Schaltflächen der Leiste dem Zustand der Auswahl anpassen:
    /// aktiv nur, wenn der Befehl für alle gewählten Nachrichten gilt.</summary>
    void UpdateExternalCommandButtons(IReadOnlyList<MailItem> items)
    {
        // Only buttons tagged with an `ExternalCommand` are touched; each is enabled when
        // `AppliesToAll` holds for every selected item.
        foreach (var button in ExternalCommandsPanel.Children.OfType<RibbonButton>())
            if (button.Tag is ExternalCommand command)
                button.IsEnabled =
                    ExternalCommandUi.AppliesToAll(command, items, IsSentItem);
    }

    /// <summary>Menüeinträge immer neu füllen: nur Befehle, die für alle
    /// gewählten Nachrichten gelten.</summary>
    void FillExternalCommandsMenu(IReadOnlyList<MailItem> items)
    {
        MenuExternalCommands.Items.Clear();
        var applicable = _externalCommands
            .Where(c => ExternalCommandUi.AppliesToAll(c, items, IsSentItem)).ToList();
        // Visibility is set before the session check, so without a session the menu can be visible
        // but empty.
        MenuExternalCommands.IsVisible = applicable.Count > 0;
        if (_session is null) return;
        // `ToList` takes a new list, so the menu items act on the messages selected when the menu
        // was filled.
        var snapshot = items.ToList();
        foreach (var item in ExternalCommandUi.MenuItems(this, Session, applicable,
                     () => snapshot))
            MenuExternalCommands.Items.Add(item);
    }

    // --- Suche: Filter und Bereich ----------------------------------------

    void SetUpFilter()
    {
        FilterButton.Click += (_, _) => ShowFilterMenu();
        ScopeButton.Click += (_, _) => ShowScopeMenu();
        SearchScopeBox.ItemsSource = MailListController.ScopeNames();
        SearchScopeBox.SelectionChanged += async (_, _) =>
        {
            // `_showingScope` is true while `UpdateFilterUi` sets the index itself, so displaying
            // a scope does not save it again. An index of -1, or one equal to the current scope,
            // is also ignored. The combo index is used directly as the scope enum value.
            if (!_showingScope && SearchScopeBox.SelectedIndex >= 0
                               && SearchScopeBox.SelectedIndex != (int)_list.Scope)
                await SaveSearchScopeAsync((MailSearchScope)SearchScopeBox.SelectedIndex,
                    _list.IncludeDeleted);
        };
        ToolTip.SetTip(SearchScopeBox, L.T("Suchbereich"));
        SearchFieldsButton.Click += (_, _) => ShowSearchFieldsMenu();
        ToolTip.SetTip(SearchFieldsButton, L.T("Worin gesucht wird"));
        UpdateFilterUi();
    }

    void UpdateFilterUi()
    {
        // The icon is the plain filter for `MailFilter.All` and the add-filter icon otherwise; the
        // label comes from the matching `FilterChoices` entry.
        FilterButton.Content = IconText.With(_list.Filter == MailFilter.All ? Symbol.Filter : Symbol.FilterAdd,
            L.T(FilterChoices.First(c => c.Filter == _list.Filter).Label));
        ScopeButton.Content = IconText.With(Symbol.FolderSearch, MailListController.ScopeShortName(_list.Scope));
        // Setting `SelectedIndex` raises `SelectionChanged`, so the flag is raised around it.
        _showingScope = true;
        SearchScopeBox.SelectedIndex = (int)_list.Scope;
        _showingScope = false;
        UpdateSearchFieldsButton();
    }

    /// <summary>Suchfelder des im Vordergrund geöffneten Moduls samt ihrer Auswahl
    /// - gibt es das Modul nicht, die der Nachrichtenliste.</summary>
    (string[] Names, int Fields) SearchFieldsOfActive()
    {
        // An open module supplies its own names and bit mask; otherwise the mail fields are used,
        // with their flags turned into a mask.
        if (_activeModule is { } module) return (module.SearchFieldNames, module.SearchFields);
        return (MailSearchFields.Names(), MailFieldsToMask(_list.Fields));
    }

    static int MailFieldsToMask(MailSearchField fields)
    {
        int mask = 0;
        // Bit i is set when the flag at `Order[i]` is present; with flags at positions 0 and 2 the
        // mask is 0b101 = 5.
        for (int i = 0; i < MailSearchFields.Order.Length; i++)
            if (fields.HasFlag(MailSearchFields.Order[i])) mask |= 1 << i;
        return mask;
    }

    /// <summary>Anzeige der Suchfelder neu rechnen: keines oder alle stehen als
    /// „Alles“, sonst die Namen der gewählten Felder.</summary>
    internal void UpdateSearchFieldsButton()
    {
        var (names, fields) = SearchFieldsOfActive();
        SearchFieldsButton.IsVisible = names.Length > 0;
        if (names.Length == 0) return;
        // With three names, `all` is 7. Bits beyond the names are dropped, 0 or 7 both show
        // "Alles", and 5 shows the first and third names.
        int all = (1 << names.Length) - 1;
        fields &= all;
        string label = fields == 0 || fields == all
            ? L.T("Alles")
            : string.Join(", ", names.Where((_, i) => (fields & 1 << i) != 0));
        SearchFieldsButton.Content = IconText.With(Symbol.TextAlignJustify, label);
    }
}
