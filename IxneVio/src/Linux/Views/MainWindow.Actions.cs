/*
 * Handles user actions in the main window: picking a new list row after messages are removed,
 * running actions that show errors, keyboard shortcuts, switching between mail and the other
 * modules, changing the display language, offering a missing spell-check dictionary, and wiring
 * the message context menu and reader events. Modules are attached on first use and recorded in
 * _attached. The record is undone when attaching fails, so a later attempt tries again. The mail
 * status line is kept in _mailStatus so that returning from a module restores it. NextAfterRemoval
 * has to run while the removed items are still in _messages, and SelectAfterRemoval afterwards,
 * using the id it returned.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using Task = System.Threading.Tasks.Task;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow
{
    /// <summary>Vorgänger oder Nachfolger der Auswahl in der Liste, um nach dem Löschen oder Verschieben einen Ankerpunkt zu haben.</summary>
    private string? NextAfterRemoval(HashSet<string> ids)
    {
        // The anchor ends as the index of the last row whose item is among the ids. Rows without
        // an Item are skipped. Example: rows A,B,C,D with ids {B,C} give anchor 2, and the forward
        // search returns D.
        int anchor = -1;
        for (int i = 0; i < _messages.Count; i++)
            if (_messages[i].Item is { } it && ids.Contains(it.Id)) anchor = i;
        // None of the ids is listed, so there is no position to start from.
        if (anchor < 0) return null;
        for (int i = anchor + 1; i < _messages.Count; i++)
            if (_messages[i].Item is { } it && !ids.Contains(it.Id)) return it.Id;
        // Nothing remains after the anchor, so take the nearest remaining row above it. Example:
        // ids {C,D} give anchor 3, and the backward search skips C and returns B.
        for (int i = anchor - 1; i >= 0; i--)
            if (_messages[i].Item is { } it && !ids.Contains(it.Id)) return it.Id;
        // Reached only when every item row is among the ids.
        return null;
    }

    /// <summary>
    /// Nach dem Entfernen von Einträgen muss wieder eine Zeile markiert sein – sonst zeigt die
    /// Vorschau noch Gelesenes, das sich nicht mehr per Pfeiltaste ansteuern lässt. Hatte die Liste
    /// den Fokus, bekommt die neue Zeile ihn zurück, damit die Tastatur weiterführt.
    /// </summary>
    private void SelectAfterRemoval(string? nextId, bool hadFocus)
    {
        // If any row is still selected, that selection is left as it is.
        if (Selection.Count > 0) return;
        int index = IndexOf(nextId);
        // If nextId gives no row, this falls back to the first row that holds an item. The loop
        // stops as soon as index is set.
        for (int i = 0; i < _messages.Count && index < 0; i++)
            if (_messages[i].Item != null) index = i;
        // No item rows are left, so only the focus is given back to the list.
        if (index < 0)
        {
            if (hadFocus) MessageList.Focus();
            return;
        }

        MessageList.SelectedIndex = index;
        // Setting the anchor as well means a following range selection starts from this row.
        MessageList.Selection.AnchorIndex = index;
        if (hadFocus) RestoreListFocus(index);
    }

    /// <summary>
    /// Führt einen Vorgang aus und zeigt einen Fehler an, statt ihn zu verlieren; danach wird die
    /// Liste neu geladen.
    /// </summary>
    private async Task RunAsync(string title, Func<Task> action)
    {
        // Only a failure leads to a reload here. The reload keeps the selection and shows whatever
        // the action changed before it failed. Successful actions such as UndoAsync do their own
        // reloading.
        try { await action(); }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, title, ex); await ReloadMessagesAsync(keepSelection: true); }
    }

    /// <summary>
    /// Menü- und Listentasten zuerst; sonst öffnet Enter die markierte Nachricht und
    /// Esc verlässt die Korrespondenzansicht.
    /// </summary>
    private async void MainWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        // Without a session, no shortcut in this handler does anything.
        if (_session == null) return;
        // Of the keys another control has already handled, only Enter (taken by the list) is ours.
        if (e.Handled && e.Key != Key.Enter) return;
        // Menu and list shortcuts come first. If either one consumes the key, the calendar, Enter
        // and Escape handling below is skipped.
        if (HandleMenuKey(e) || HandleListKey(e)) return;
        // While the calendar is shown, its shortcuts act wherever the focus is in the window.
        if (ReferenceEquals(_activeModule, CalendarModule)) CalendarModule.HandleKey(e);
        // Enter opens the selection only without modifiers and only while the keyboard focus is
        // inside the message list.
        if (e.Key == Key.Enter && e.KeyModifiers == KeyModifiers.None && MessageList.IsKeyboardFocusWithin)
        {
            e.Handled = true;
            OpenSelected();
        }
        else if (e.Key == Key.Escape && _list.Correspondence != null)
        {
            e.Handled = true;
            // Clearing the correspondence before the reload means the reload lists messages
            // without it.
            _list.Correspondence = null;
            await ReloadMessagesAsync(keepSelection: true);
        }
    }

    /// <summary>
    /// If the undo returns a result, its first part's Action and its second part (the element
    /// count) go to the status line. The list is reloaded either way.
    /// </summary>
    private Task UndoAsync() => RunAsync(L.T("Rückgängig"), async () =>
    {
        if (await Session.Mail.UndoAsync() is { } result)
            StatusText.Text = L.T("Rückgängig: {0} ({1} Elemente)", result.Item1.Action, result.Item2);
        await ReloadMessagesAsync(keepSelection: true);
    });

    // ------------------------------------------------------------ Navigation

    private void SetUpNavigation()
    {
        // Mail passes null as its module. ShowModuleAsync treats null as the mail view.
        NavMail.Click += (_, _) => ShowModule(NavMail, null);
        NavCalendar.Click += (_, _) => ShowModule(NavCalendar, CalendarModule);
        NavContacts.Click += (_, _) => ShowModule(NavContacts, ContactsModule);
        NavTasks.Click += (_, _) => ShowModule(NavTasks, TasksModule);
        NavNotes.Click += (_, _) => ShowModule(NavNotes, NotesModule);
        // Options is not a module, so its toggle is unchecked at once and the options dialog opens
        // instead.
        NavOptions.Click += async (_, _) => { NavOptions.IsChecked = false; await ShowOptionsAsync(); };
    }

    /// <summary>
    /// Bridges the click handlers to ShowModuleAsync. Attach errors are caught inside the async
    /// method.
    /// </summary>
    private async void ShowModule(NavButton button, IModuleView? module) => await ShowModuleAsync(button, module);

    private async Task ShowModuleAsync(NavButton button, IModuleView? module)
    {
        // Only the clicked navigation button stays checked.
        foreach (var b in new[] { NavMail, NavCalendar, NavContacts, NavTasks, NavNotes })
            b.IsChecked = b == button;

        // A null module shows the mail view and hides the other four. Otherwise only the matching
        // module is visible.
        MailModule.IsVisible = module == null;
        foreach (var m in new Control[] { CalendarModule, ContactsModule, TasksModule, NotesModule })
            m.IsVisible = m == module;

        _activeModule = module;
        // The search text is cleared on every switch. The scope selector is shown only for mail.
        SearchBox.Text = string.Empty;
        SearchScopeBox.IsVisible = module == null;
        UpdateSearchFieldsButton();
        // Restores the mail status remembered by SetMailStatus.
        if (module == null) StatusText.Text = _mailStatus;

        // The mail view needs no attaching. Without a session, a module is shown but not attached.
        if (module == null || _session == null) return;
        try
        {
            // HashSet.Add returns true only the first time, so AttachAsync runs once per module.
            // The status and search button are refreshed on every show.
            if (_attached.Add(module)) await module.AttachAsync(Session, this);
            StatusText.Text = module.Status;
            UpdateSearchFieldsButton();
        }
        catch (Exception ex)
        {
            // Forgetting the failed module lets the next show or new item attempt to attach it
            // again.
            _attached.Remove(module);
            await Dialogs.ErrorAsync(this, button.Text, ex);
        }
    }

    // --------------------------------------------------------- Optionsmenüs

    /// <summary>
    /// Wechselt die Anzeigesprache. Nach Bestätigung wird sie im Profil gespeichert und das
    /// Programm neu gestartet; sonst gilt wieder die bisherige Sprache.
    /// </summary>
    private async Task ChangeLanguageAsync(string code)
    {
        // Choosing the current language does nothing.
        if (code == L.Language) return;
        {
            var language = L.Find(code);
            var previous = L.Language;
            // The language is switched before the question, so the confirmation text and buttons
            // already appear in the chosen language.
            L.SetLanguage(code);
            var restart = L.T("IxneVio wird jetzt in der gewählten Sprache neu gestartet. Fortfahren?");
            if (!await Dialogs.ConfirmAsync(this, language.NativeName, restart, L.T("OK"), L.T("Abbrechen")))
            {
                // On cancel, the old language returns. The menu checkmarks are reset by matching
                // each header against the current language's native name.
                L.SetLanguage(previous);
                foreach (var item in MenuLanguage.Items.OfType<MenuItem>())
                    item.IsChecked = (item.Header as string) == L.Current.NativeName;
                return;
            }
            // The choice is saved to the profiles before RestartAsync. CheckAfterRestart is set
            // only on this confirmed path.
            var profiles = ProfileManager.Load();
            profiles.Language = code;
            ProfileManager.Save(profiles);
            SpellChecking.CheckAfterRestart = true;
            await Program.RestartAsync();
        }
    }

    // ----------------------------------------------- Rechtschreibung-Wörterbuch

    /// <summary>
    /// Fehlt der Sprache das Wörterbuch, bietet ein Dialog den Installationsbefehl an: zum
    /// Installieren, wo das möglich ist, oder zum Kopieren.
    /// </summary>
    private async Task OfferDictionaryAsync(LanguageInfo language)
    {
        // No dialog appears when the dictionary is present or when no install command is known for
        // the culture.
        if (!SpellChecking.DictionaryMissing(language.Culture)) return;
        if (SpellChecking.InstallCommand(language.Culture) is not { } command) return;

        var packages = SpellChecking.DictionaryPackages(language.Culture);
        var terminal = TerminalInstaller.IsAvailable;
        // Installing is offered when a terminal installer exists or WebKitSupport can install the
        // packages. The terminal takes precedence.
        var canInstall = terminal || WebKitSupport.CanInstallPackages(packages);
        var text = L.T("Für die Rechtschreibprüfung in {0} fehlt das Wörterbuch. Es lässt sich mit diesem Befehl installieren:", language.NativeName)
               + Environment.NewLine + Environment.NewLine + command;
        // Button indexes with install: 0 install, 1 copy, 2 later. Without install: 0 copy, 1
        // later.
        var buttons = canInstall
            ? new[] { terminal ? L.T("Im Terminal installieren") : L.T("Jetzt installieren"), L.T("Befehl kopieren"), L.T("Später") }
            : new[] { L.T("Befehl kopieren"), L.T("Später") };
        // The dialog returns the index of the button chosen.
        var choice = await new DialogWindow(L.T("Rechtschreibprüfung"), text, buttons, false).ShowDialog<int>(this);

        if (canInstall && choice == 0 && terminal)
        {
            // If the terminal cannot be opened, the command is shown so it can be run by hand.
            if (!TerminalInstaller.Open(command, L.T("Wörterbuch für die Rechtschreibprüfung")))
                await Dialogs.InfoAsync(this, L.T("Rechtschreibprüfung"),
                    L.T("Das Wörterbuch konnte nicht installiert werden. Bitte den Befehl im Terminal ausführen:")
                    + Environment.NewLine + Environment.NewLine + command);
        }
        else if (canInstall && choice == 0)
        {
            // If the package install reports false, the same manual command is shown.
            if (!await WebKitSupport.InstallAsync(packages))
                await Dialogs.InfoAsync(this, L.T("Rechtschreibprüfung"),
                    L.T("Das Wörterbuch konnte nicht installiert werden. Bitte den Befehl im Terminal ausführen:")
                    + Environment.NewLine + Environment.NewLine + command);
        }
        else if (choice == (canInstall ? 1 : 0))
        {
            // Reached for the copy button: index 1 when installing is offered, otherwise 0.
            // Nothing is copied when no clipboard is available.
            if (Clipboard is { } clipboard) await clipboard.SetTextAsync(command);
        }
    }

    // ------------------------------------------------------------ Module

    /// <summary>Legt im Modul einen neuen Eintrag an.</summary>
    private async void NewItemIn(NavButton button, IModuleView module)
    {
        // Attaches the module the same way as ShowModuleAsync but does not switch the visible
        // module.
        if (_session == null) return;
        try
        {
            if (_attached.Add(module)) await module.AttachAsync(Session, this);
            module.NewItem();
        }
        catch (Exception ex)
        {
            // Undoing the record lets a later attempt attach the module again.
            _attached.Remove(module);
            await Dialogs.ErrorAsync(this, button.Text, ex);
        }
    }

    // ------------------------------------------------------ Statusanzeigen

    public void SetStatus(string text) => StatusText.Text = text;

    /// <summary>Merkt sich die E-Mail-Statuszeile für Modulwechsel.</summary>
    private void SetMailStatus(string text)
    {
        // The mail status is always remembered but shown only while the mail view is active.
        _mailStatus = text;
        if (_activeModule == null) StatusText.Text = text;
    }

    /// <summary>Ungelesene Nachrichten aller Posteingänge im Navigationsknopf.</summary>
    private void UpdateUnreadBadge()
    {
        // Adds up the unread counts of every inbox folder. A folder without a count adds 0.
        var unread = _tree.AllInboxFolders().Sum(f => _unread.GetValueOrDefault(f.Id));
        // Example: 0 shows no badge, 42 shows "42", and 1500 shows "999+".
        NavMail.Badge = unread <= 0 ? null : unread > 999 ? "999+" : unread.ToString();
    }

    // ------------------------------------------------------------ Kontextmenü

    /// <summary>
    /// Verdrahtet das Kontextmenü der Nachrichtenliste und die Aktionen der Vorschau.
    /// Ohne Auswahl öffnet sich das Menü nicht.
    /// </summary>
    private void SetUpContextMenu()
    {
        MessageContextMenu.Opening += async (_, e) =>
        {
            // With nothing selected, the menu is prevented from opening.
            if (Selection.Count == 0) { e.Cancel = true; return; }
            await UpdateContextMenuAsync();
        };
        MessageList.ContextRequested += (_, e) =>
        {
            // The request is also marked handled when nothing is selected. Otherwise the menu
            // contents are refreshed without awaiting.
            if (Selection.Count == 0) { e.Handled = true; return; }
            _ = UpdateContextMenuAsync();
        };

        MenuOpen.Click += (_, _) => OpenSelected();
        MenuShowTopic.Click += async (_, _) => await ShowCorrespondenceAsync(withTopic: true);
        MenuShowContact.Click += async (_, _) => await ShowCorrespondenceAsync(withTopic: false);
        MenuShowAll.Click += async (_, _) => await CloseCorrespondenceAsync();
        MenuFlagComplete.Click += async (_, _) => await FlagAsync(FlagStatus.Completed);
        MenuCopy.Click += async (_, _) => await CopyAsync();
        MenuArchive.Click += async (_, _) => await ArchiveAsync();
        MenuJunk.Click += async (_, _) => await JunkAsync();
        MenuAllInboxesHide.Click += async (_, _) => await HideFromAllInboxesAsync();
        MenuCreateTask.Click += async (_, _) => await CreateTaskAsync();
        MenuCreateEvent.Click += async (_, _) =>
        {
            // Acts only on the first selected item, and only when a session exists.
            if (_session is { } and var session && Selection.FirstOrDefault() is { } item)
                await MailActions.CreateAppointmentAsync(this, Session, _options, item);
        };
        MenuCreateContact.Click += async (_, _) => await CreateContactAsync();
        MenuSalutation.Click += async (_, _) =>
        {
            // The reader's loaded message is passed only when the reader shows this same item.
            // Otherwise null is passed.
            if (_session is { } and var session && Selection.FirstOrDefault() is { } item)
                await MailActions.GenerateSalutationAsync(
                    this, Session, Reader.Shown?.Id == item.Id ? Reader.Message : null, item);
        };
        MenuCreateRule.Click += async (_, _) =>
        {
            // The status line changes only when CreateRuleAsync returns a status. The item's
            // folder is looked up in the tree.
            if (_session is { } and var session && Selection.FirstOrDefault() is { } item
                && await MailActions.CreateRuleAsync(this, Session, item, _tree.Find(item.FolderId)) is { } status)
                SetMailStatus(status);
        };
        MenuCopyItems.Click += async (_, _) => await CopySelectionAsync();
        MenuSaveAs.Click += async (_, _) => await SaveAsAsync();
        MenuPrint.Click += async (_, _) => await PrintAsync();
        MenuDeletePermanent.Click += async (_, _) => await DeletePermanentlyAsync();

        // Reader actions use the item the reader shows, not the list selection. The compose tasks
        // are not awaited.
        Reader.ReplyRequested += (_, all) => { if (Reader.Shown is { } item) _ = ComposeWindow.ReplyAsync(this, Session, item, all, Reader.ImagesShownFor(item)); };
        Reader.QuoteRequested += (_, text) => { if (Reader.Shown is { } item) _ = ComposeWindow.QuoteAsync(this, Session, item, text, Reader.ImagesShownFor(item)); };
        Reader.ForwardRequested += (_, _) => { if (Reader.Shown is { } item) _ = ComposeWindow.ForwardAsync(this, Session, item, false, Reader.ImagesShownFor(item)); };
        // Ein Klick auf einen Absender öffnet dessen Kontakt.
        Reader.ContactRequested += async (_, sender) =>
        {
            // The account of the shown message is passed along and may be null.
            if (_session is { } and var session)
                await MailActions.OpenContactForAddressAsync(this, Session, sender.Name, sender.Address, Reader.Shown?.AccountId);
        };
    }

    /// <summary>
    /// Das Gegenüber einer Nachricht: in empfangenen Ordnern der Absender; in Gesendeten,
    /// Entwürfen und Postausgang oder bei eigenem Absender der erste fremde Empfänger.
    /// Liefert keinen, wenn nur eigene Adressen beteiligt sind.
    /// </summary>
    private AddressInfo? Partner(MailItem item)
    {
        // Own addresses are the trimmed account addresses without empty ones, compared
        // case-insensitively.
        var own = new HashSet<string>(
            _tree.Accounts.Select(a => a.EmailAddress.Trim()).Where(a => a.Length > 0),
            StringComparer.OrdinalIgnoreCase);
        // A folder that cannot be found counts as received, not sent.
        bool sent = _tree.Find(item.FolderId)?.Special is SpecialFolder.Sent or SpecialFolder.Drafts or SpecialFolder.Outbox;
        // In a received folder with a foreign sender, the sender is the partner. If that address
        // has no '@', null is returned without looking at recipients.
        if (!sent && !own.Contains(item.FromAddress.Trim()))
            return item.FromAddress.Contains('@') ? new AddressInfo(item.FromName, item.FromAddress.Trim()) : null;
        // Otherwise the partner is the first recipient in To, Cc, Bcc order with an '@' that is
        // not own. Example: From me@x, To me@x, Cc bob@y gives bob@y.
        return item.To.Concat(item.Cc).Concat(item.Bcc)
            .FirstOrDefault(a => a.Address.Contains('@') && !own.Contains(a.Address.Trim()));
    }

    /// <summary>Der Name des Gegenübers, notfalls die Adresse.</summary>
    private static string PartnerName(AddressInfo partner)
        => string.IsNullOrWhiteSpace(partner.Name) || partner.Name.Contains('@') ? partner.Address.Trim() : partner.Name.Trim();
}
