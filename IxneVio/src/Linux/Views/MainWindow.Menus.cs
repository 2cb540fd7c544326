/*
 * Connects the main window's menus and global shortcuts to their actions: creating items, opening
 * dialogs, switching modules, arranging the reading pane, syncing and maintenance. SetUpMenus
 * attaches every handler once and then runs the remaining setup routines, while UpdateSessionMenus
 * adjusts visibility once a session is loaded. Most handlers test the _session field and return
 * early before they touch Session. The reading-pane position lives in AppOptions in the store:
 * SetReadingPaneAsync saves it and has each open window reload its options, which rebuilds the
 * grid in ApplyReadingPane. Splitter sizes the user drags are kept in _paneLayout and saved when a
 * drag completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using WelnoTix.Licensing;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.Localization;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Hauptfenster: Symbolleiste, Mailordner, Mailliste und Lesebereich.</summary>
public partial class MainWindow : Window
{
    private void SetUpMenus()
    {
        // The new window opens on the same module as this one, by way of CurrentModuleName.
        MenuNewWindow.Click += (_, _) => App.OpenMainWindow(CurrentModuleName);
        MenuNewMail.Click += (_, _) =>
        {
            // The compose task is not awaited, so the click handler returns at once.
            if (_session != null) _ = ComposeWindow.NewAsync(this, Session);
        };
        // Each new-item entry passes its navigation entry together with the module that should
        // create the item.
        MenuNewEvent.Click += (_, _) => NewItemIn(NavCalendar, CalendarModule);
        MenuNewContact.Click += (_, _) => NewItemIn(NavContacts, ContactsModule);
        MenuNewTask.Click += (_, _) => NewItemIn(NavTasks, TasksModule);
        MenuNewNote.Click += (_, _) => NewItemIn(NavNotes, NotesModule);
        MenuSignatures.Click += async (_, _) =>
        {
            if (_session != null) await new SignaturesWindow(Session).ShowDialog(this);
        };
        MenuTemplates.Click += async (_, _) =>
        {
            // One dialog serves both message templates and the quick-parts snippets below; only
            // the TemplateKind differs.
            if (_session != null) await new TemplatesWindow(Session, TemplateKind.Message).ShowDialog(this);
        };
        MenuQuickParts.Click += async (_, _) =>
        {
            if (_session != null) await new TemplatesWindow(Session, TemplateKind.Snippet).ShowDialog(this);
        };
        MenuAccounts.Click += async (_, _) => await ShowAccountsAsync();
        MenuResetSalutationData.Click += async (_, _) => await ResetSalutationDataAsync();
        MenuDefaultApp.Click += async (_, _) => await SetDefaultAppAsync();
        MenuCompact.Click += async (_, _) => await CompactAsync();
        MenuExit.Click += (_, _) => App.CloseAll();

        // Darstellungssprache: jede verfügbare Sprache als Umschalter.
        foreach (LanguageInfo language in L.Languages)
        {
            // Language entries form a radio group; only the entry whose code equals L.Language
            // when the menu is built starts checked.
            MenuItem item = new()
            {
                Header = language.NativeName,
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = language.Code == L.Language
            };
            // The code string is copied into a local so that each click handler captures its own
            // language code.
            string code = language.Code;
            item.Click += async (_, _) => await ChangeLanguageAsync(code);
            MenuLanguage.Items.Add(item);
        }

        // The default-app checkmark is checked again every time the File menu opens, because the
        // desktop association can change outside the program.
        FileMenuRoot.SubmenuOpened += (_, _) =>
            MenuDefaultApp.IsChecked = DesktopIntegration.IsDefaultMailApp();

        MenuViewMail.Click += (_, _) => ShowModule("Mail");
        MenuViewCalendar.Click += (_, _) => ShowModule("Calendar");
        MenuViewContacts.Click += (_, _) => ShowModule("Contacts");
        MenuViewTasks.Click += (_, _) => ShowModule("Tasks");
        MenuViewNotes.Click += (_, _) => ShowModule("Notes");
        MenuReadingRight.Click += async (_, _) => await SetReadingPaneAsync(ReadingPanePosition.Right);
        MenuReadingBottom.Click += async (_, _) => await SetReadingPaneAsync(ReadingPanePosition.Bottom);
        MenuReadingOff.Click += async (_, _) => await SetReadingPaneAsync(ReadingPanePosition.Off);
        MenuSyncAll.Click += async (_, _) => await SyncAllAsync();
        MenuSyncStatus.Click += async (_, _) => await ShowSyncStatusAsync();
        MenuLogFolder.Click += (_, _) =>
        {
            // The folder is created before it is opened, so opening works even before anything has
            // been written there; if the folder already exists, nothing changes.
            Directory.CreateDirectory(Log.Folder);
            Shell.Open(Log.Folder);
        };
        MenuDataFolder.Click += (_, _) =>
        {
            // With the SQLite store, the folder holding its database file is opened; without a
            // session, or with another store, ProfileManager.DataFolder is used.
            string folder = _session?.Store is SqliteMailStore store
                ? Path.GetDirectoryName(store.FilePath)!
                : ProfileManager.DataFolder;
            Directory.CreateDirectory(folder);
            Shell.Open(folder);
        };

        MenuCheckUpdates.IsVisible = false;

        // The other setup routines run only after the menu handlers above are attached, and in
        // this order.
        SetUpListView();
        SetUpContextMenu();
        SetUpGroups();
        SetUpFolderMenu();
        SetUpFilter();
        SetUpDialogMenus();
    }

    /// <summary>Menüs, die von den geladenen Zugängen abhängen.</summary>
    private void UpdateSessionMenus()
    {
        // „Komprimieren" wirkt nur auf die lokale Datendatei.
        MenuCompact.IsVisible = CompactSeparator.IsVisible =
            Session.Profile.Storage == StorageKind.File;
        // Resetting salutation data is offered only in test mode.
        MenuResetSalutationData.IsVisible = Program.Settings.TestMode;
        // ApplyReadingPane also sets the checkmarks of the three reading-pane menu entries.
        ApplyReadingPane();
    }

    /// <summary>
    /// Globale Tastenkürzel; liefert true, wenn das Kürzel behandelt wurde.
    /// </summary>
    private bool HandleMenuKey(Avalonia.Input.KeyEventArgs e)
    {
        // Each case only records its delegate through Act; it runs after e.Handled is set, so the
        // key is marked handled before any action opens a window or moves focus.
        Action? action = null;
        // Find maps the pressed chord to a command name in the global scope; a chord with no
        // command, null included, reaches the default case and returns false so other handlers can
        // still see the key.
        switch (ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Global))
        {
            case "Global.NewWindow": Act(() => App.OpenMainWindow(CurrentModuleName)); break;
            // Act takes an Action, so the task returned here, and by the sync and options cases,
            // is discarded.
            case "Global.NewMail": Act(() => ComposeWindow.NewAsync(this, Session)); break;
            case "Global.NewAppointment": Act(() => NewItemIn(NavCalendar, CalendarModule)); break;
            case "Global.NewContact": Act(() => NewItemIn(NavContacts, ContactsModule)); break;
            case "Global.NewTask": Act(() => NewItemIn(NavTasks, TasksModule)); break;
            case "Global.NewNote": Act(() => NewItemIn(NavNotes, NotesModule)); break;
            case "Global.NewItem":
                Act(() =>
                {
                    // In the mail view _activeModule is null, so the generic new-item shortcut
                    // composes a mail; any other module creates its own kind of item.
                    if (_activeModule != null) _activeModule.NewItem();
                    else _ = ComposeWindow.NewAsync(this, Session);
                });
                break;
            case "Global.ModuleMail": Act(() => ShowModule("Mail")); break;
            case "Global.ModuleCalendar": Act(() => ShowModule("Calendar")); break;
            case "Global.ModuleContacts": Act(() => ShowModule("Contacts")); break;
            case "Global.ModuleTasks": Act(() => ShowModule("Tasks")); break;
            case "Global.ModuleNotes": Act(() => ShowModule("Notes")); break;
            case "Global.SyncAll": Act(() => SyncAllAsync()); break;
            case "Global.Options": Act(() => ShowOptionsAsync()); break;
            // Both search command names lead to the same action.
            case "Global.SearchAlt":
            case "Global.Search":
                Act(() =>
                {
                    SearchBox.Focus();
                    // The first TextBox inside the search box gets all of its text selected, so
                    // typing replaces the previous query.
                    SearchBox.GetVisualDescendants().OfType<TextBox>().FirstOrDefault()?.SelectAll();
                });
                break;
            default: return false;
        }
        e.Handled = true;
        // action is set here, because every case that does not return has called Act.
        action!();
        return true;

        void Act(Action chosen)
        { action = chosen; }
    }

    /// <summary>
    /// Trägt die gewählten Tastenkürzel in die Menüeinträge ein.
    /// </summary>
    private void ApplyShortcutLabels()
    {
        // Each call writes the chord now assigned to the command into the menu item;
        // ReloadOptionsAsync calls this after rebuilding ShortcutMap.Current so the labels match
        // the new map.
        KeyChords.Label(MenuNewWindow, "Global.NewWindow");
        KeyChords.Label(MenuNewMail, "Global.NewMail");
        KeyChords.Label(MenuNewEvent, "Global.NewAppointment");
        KeyChords.Label(MenuNewContact, "Global.NewContact");
        KeyChords.Label(MenuNewTask, "Global.NewTask");
        KeyChords.Label(MenuNewNote, "Global.NewNote");
        KeyChords.Label(MenuViewMail, "Global.ModuleMail");
        KeyChords.Label(MenuViewCalendar, "Global.ModuleCalendar");
        KeyChords.Label(MenuViewContacts, "Global.ModuleContacts");
        KeyChords.Label(MenuViewTasks, "Global.ModuleTasks");
        KeyChords.Label(MenuViewNotes, "Global.ModuleNotes");
        KeyChords.Label(MenuSyncAll, "Global.SyncAll");
        KeyChords.Label(MenuOptions, "Global.Options");
        KeyChords.Label(MenuForwardAttachment, "Mail.ForwardAttachment");
        KeyChords.Label(MenuFolderNew, "Mail.NewFolder");
        KeyChords.Label(MenuOpenReply, "Mail.Reply");
        KeyChords.Label(MenuReplyAll, "Mail.ReplyAll");
        KeyChords.Label(MenuOpenForward, "Mail.Forward");
        KeyChords.Label(MenuMarkRead, "Mail.MarkRead");
        KeyChords.Label(MenuMarkUnread, "Mail.MarkUnread");
        KeyChords.Label(MenuFlag, "Mail.Flag");
        KeyChords.Label(MenuMove, "Mail.Move");
        KeyChords.Label(MenuPrint, "Mail.Print");
        KeyChords.Label(MenuDelete, "Mail.Delete");
        KeyChords.Label(MenuDeletePermanent, "Mail.DeletePermanently");
        KeyChords.Label(MenuArchive, "Mail.Archive");
        KeyChords.Label(MenuJunk, "Mail.Junk");
    }

    /// <summary>Bezeichnung des gerade offenen Moduls (für den Fenstererhalt).</summary>
    public string CurrentModuleName =>
        ReferenceEquals(_activeModule, CalendarModule) ? "Calendar"
        : ReferenceEquals(_activeModule, ContactsModule) ? "Contacts"
        : ReferenceEquals(_activeModule, TasksModule) ? "Tasks"
        : ReferenceEquals(_activeModule, NotesModule) ? "Notes" : "Mail";

    void OpenHandbookCore()
    {
        // The handbook opens in the background and the caller does not wait for it.
        _ = HelpFiles.OpenHandbookAsync(this);
    }

    void OpenHandbook() => OpenHandbookCore();

    /// <summary>Zeigt das Modul mit dem angegebenen Namen.</summary>
    public void ShowModule(string name)
    {
        // Names are matched without regard to case, so "CALENDAR" opens the calendar; "Mail" and
        // any unknown name show the mail view, which is the state where the module is null.
        switch (name.ToLowerInvariant())
        {
            case "calendar": ShowModule(NavCalendar, CalendarModule); break;
            case "contacts": ShowModule(NavContacts, ContactsModule); break;
            case "tasks": ShowModule(NavTasks, TasksModule); break;
            case "notes": ShowModule(NavNotes, NotesModule); break;
            default: ShowModule(NavMail, null); break;
        }
    }

    /// <summary>Termin im Kalender öffnen.</summary>
    public async Task ShowCalendarItemAsync(string eventId)
    {
        // A minimized window is restored before Activate so it can come to the front; the module
        // switch is awaited before ShowItemAsync so the calendar is shown before the event is
        // looked up.
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
        await ShowModuleAsync(NavCalendar, CalendarModule);
        await CalendarModule.ShowItemAsync(eventId);
    }

    /// <summary>Zugänge:Verwaltungsdialog zeigen.</summary>
    async Task ShowAccountsAsync()
    {
        if (_session == null) return;
        await new Views.AccountsWindow(Session).ShowDialog(this);
        // The folder list is reloaded after the dialog closes, because accounts may have been
        // added or removed in it.
        await ReloadFoldersAsync(false);
    }

    /// <summary>
    /// Löscht alle je Empfänger gespeicherten Anreden und setzt den Versandverlauf
    /// zurück, damit nachfolgende Antworten wieder wie beim ersten Anschreiben
    /// angelegt werden.
    /// </summary>
    async Task ResetSalutationDataAsync()
    {
        if (_session == null) return;
        string title = L.T("Anrede- und Signaturdaten löschen");
        // Declining the confirmation leaves all data untouched.
        if (!await Dialogs.ConfirmAsync(this, title,
                "Alle gespeicherten Standardanreden je Empfänger löschen und alle Empfänger wieder als „noch nie angeschrieben“ behandeln (Antworten bekommen dann wieder die Signatur für neue Nachrichten)?\n\n" + L.T("Nachrichten werden dabei nicht gelöscht. Die Vornamen- und Titellisten bleiben, wie sie sind.")))
            return;
        try
        {
            // Both deletions run on the thread pool and in this order; if resetting the history
            // fails, the error dialog appears but the salutations are already gone, and count is
            // the number of deleted entries shown in the message.
            long count = await Task.Run(() => Session!.Salutations.DeleteAllAsync());
            await Task.Run(() => Session!.Mail.ResetSentHistoryAsync());
            await Dialogs.InfoAsync(this, title,
                L.T("{0:N0} gespeicherte Anreden gelöscht. Alle Empfänger gelten wieder als noch nie angeschrieben.", count));
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, title, ex); }
    }

    /// <summary>
    /// Legt das Programm als Standard-E-Mail-Programm fest und meldet, ob die
    /// Desktopumgebung die Zuordnung tatsächlich verwendet.
    /// </summary>
    async Task SetDefaultAppAsync()
    {
        string title = L.T("Als Standard-E-Mail-Programm festlegen");
        // If the program is already the default, only the checkmark is synced and the user is told
        // where to change it; nothing is written.
        if (DesktopIntegration.IsDefaultMailApp())
        {
            MenuDefaultApp.IsChecked = true;
            await Dialogs.InfoAsync(this, title,
                L.T("IxneVio ist bereits das Standard-E-Mail-Programm. Ändern lässt sich" + " das in den Systemeinstellungen unter „Standardanwendungen“."));
            return;
        }
        try
        {
            DesktopIntegration.SetDefaultMailApp();
            // The state is queried again after setting it, because the desktop may ignore the
            // entry; the result sets both the checkmark and which message is shown.
            MenuDefaultApp.IsChecked = DesktopIntegration.IsDefaultMailApp();
            await Dialogs.InfoAsync(this, title,
                MenuDefaultApp.IsChecked
                    ? L.T("IxneVio öffnet jetzt E-Mail-Links (mailto)." +
                        " Kalender- und vCard-Dateien lassen sich über „Öffnen mit“ mit IxneVio öffnen.")
                    : L.T("Die Zuordnung wurde eingetragen, wird aber von der" +
                        " Desktopumgebung nicht verwendet. Bitte in den Systemeinstellungen" +
                        " unter „Standardanwendungen“ IxneVio wählen."));
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, title, ex); }
    }

    /// <summary>
    /// Komprimiert die lokale Datendatei (VACUUM) und meldet die Größe davor
    /// und danach – nur für den lokalen Speicher sinnvoll, sonst ausgeblendet.
    /// </summary>
    async Task CompactAsync()
    {
        // Does nothing without a session or when the store is not the SQLite file store.
        if (_session?.Store is not SqliteMailStore store) return;
        string title = L.T("Datendatei komprimieren");
        // The wait cursor is restored in finally, so it goes back to normal even when compacting
        // fails.
        Cursor = new Cursor(StandardCursorType.Wait);
        try
        {
            // Sizes in bytes are divided by 1048576 (1024 × 1024) and shown with one decimal, so
            // 52428800 bytes reads as 50.0 MB; the "\n" argument fills {0} as a line break.
            long before = new FileInfo(store.FilePath).Length;
            await store.CompactAsync();
            long after = new FileInfo(store.FilePath).Length;
            await Dialogs.InfoAsync(this, title,
                L.T("Die Datendatei wurde komprimiert.{0}Vorher: {1:0.0} MB, nachher: {2:0.0} MB",
                    "\n", before / 1048576.0, after / 1048576.0));
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, title, ex); }
        finally { Cursor = Cursor.Default; }
    }

    /// <summary>Ordnet Liste und Lesefenster gemäß den Optionen an.</summary>
    void ApplyReadingPane()
    {
        // The position comes from the cached _options, not from the store.
        ReadingPanePosition position = _options.ReadingPane;
        bool reading = position != ReadingPanePosition.Off;

        MenuReadingRight.IsChecked = position == ReadingPanePosition.Right;
        MenuReadingBottom.IsChecked = position == ReadingPanePosition.Bottom;
        MenuReadingOff.IsChecked = position == ReadingPanePosition.Off;

        Grid grid = ListReadGrid;
        // Both definition lists are cleared so no rows or columns from the previous layout remain;
        // Off leaves them empty, giving a single cell.
        grid.ColumnDefinitions.Clear();
        grid.RowDefinitions.Clear();
        ReadingSplitter.IsVisible = ReadingPaneHost.IsVisible = reading;

        switch (position)
        {
            case ReadingPanePosition.Bottom:
                // A stored list height above zero gives, for example with 300, "300,4,*": 300 px
                // list, 4 px splitter, the rest for the reader; without one, list and reader share
                // the height evenly.
                grid.RowDefinitions = new RowDefinitions(
                    _paneLayout.ListHeight > 0 ? $"{_paneLayout.ListHeight},4,*" : "*,4,*");
                Grid.SetRow(ListPane, 0); Grid.SetColumn(ListPane, 0);
                Grid.SetRow(ReadingSplitter, 1); Grid.SetColumn(ReadingSplitter, 0);
                Grid.SetRow(ReadingPaneHost, 2); Grid.SetColumn(ReadingPaneHost, 0);
                ReadingSplitter.ResizeDirection = GridResizeDirection.Rows;
                break;
            case ReadingPanePosition.Off:
                // All three elements share the single cell, but the splitter and reader host are
                // hidden, so only the list shows.
                Grid.SetRow(ListPane, 0); Grid.SetColumn(ListPane, 0);
                Grid.SetRow(ReadingSplitter, 0); Grid.SetColumn(ReadingSplitter, 0);
                Grid.SetRow(ReadingPaneHost, 0); Grid.SetColumn(ReadingPaneHost, 0);
                // Lesefenster ausgeblendet: die eben angezeigte Nachricht wird geleert.
                Reader.ClearReading();
                break;
            default: // Right
                // Without a stored width the list starts at 420 px, giving "420,4,*"; the reader
                // takes the remaining width.
                grid.ColumnDefinitions = new ColumnDefinitions(
                    $"{(_paneLayout.ListWidth > 0 ? _paneLayout.ListWidth : 420)},4,*");
                Grid.SetRow(ListPane, 0); Grid.SetColumn(ListPane, 0);
                Grid.SetRow(ReadingSplitter, 0); Grid.SetColumn(ReadingSplitter, 1);
                Grid.SetRow(ReadingPaneHost, 0); Grid.SetColumn(ReadingPaneHost, 2);
                ReadingSplitter.ResizeDirection = GridResizeDirection.Columns;
                break;
        }
        // The list view is applied again after its container's layout has changed.
        ApplyListView();
    }

    /// <summary>Merkt die vom Benutzer gezogenen Breiten für den nächsten Start vor.</summary>
    void SetUpPaneLayout()
    {
        // The folder width is restored only when one above zero was stored; otherwise the width
        // from the layout definition stays.
        if (_paneLayout.FolderWidth > 0)
            MailGrid.ColumnDefinitions[0].Width = new GridLength(_paneLayout.FolderWidth);

        FolderSplitter.DragCompleted +=
            (_, _) =>
            {
                // The width is read from the folder tree's rendered bounds and truncated to whole
                // pixels.
                _paneLayout.FolderWidth = (int)FolderTree.Bounds.Width;
                _paneLayout.Save();
            };
        ReadingSplitter.DragCompleted +=
            (_, _) =>
            {
                // Bottom stores the list height and Right the list width, so each position keeps
                // its own size; with the pane off nothing is saved.
                if (_options.ReadingPane == ReadingPanePosition.Bottom)
                    _paneLayout.ListHeight = (int)ListPane.Bounds.Height;
                else if (_options.ReadingPane == ReadingPanePosition.Right)
                    _paneLayout.ListWidth = (int)ListPane.Bounds.Width;
                else return;
                _paneLayout.Save();
            };
    }

    /// <summary>Ob das Lesefenster laut Optionen angezeigt wird.</summary>
    bool ReadingPaneVisible => _options.ReadingPane != ReadingPanePosition.Off;

    /// <summary>Schaltet das Lesefenster um und zeigt die Wahl auch ohne Ansichtswechsel.</summary>
    async Task SetReadingPaneAsync(ReadingPanePosition position)
    {
        if (_session == null) return;
        try
        {
            // Options are loaded fresh from the store and only ReadingPane is changed, so other
            // settings already in the store are saved back as they were.
            AppOptions options = await AppOptions.LoadAsync(Session.Store);
            options.ReadingPane = position;
            await options.SaveAsync(Session.Store);
            // Windows reload one after another, this one included, so each rebuilds its layout
            // from the saved position.
            foreach (MainWindow window in App.Windows) await window.ReloadOptionsAsync();
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Optionen speichern"), ex); }
    }

    /// <summary>Übernimmt Änderungen der Optionen sofort.</summary>
    public async Task ReloadOptionsAsync()
    {
        if (_session == null) return;
        // ShortcutMap.Current is set through the type, so the rebuilt map applies to every window;
        // the labels are refreshed right after it.
        _options = await AppOptions.LoadAsync(Session.Store);
        ShortcutMap.Current = _options.BuildShortcuts();
        ApplyShortcutLabels();
        SpellChecking.Configure(_options.SpellAutoDetect, _options.SpellExtraLanguages);
        Reader.Options = _options;
        _list.Scope = _options.MailSearchScope;
        _list.IncludeDeleted = _options.SearchIncludeDeleted;
        _list.IncludeAttachments = _options.SearchAttachments;
        // The layout is applied before messages reload; for Off this also clears the reader.
        ApplyReadingPane();
        await ReloadMessagesAsync(true);
        // With the pane visible and exactly one message selected, that message is shown again
        // after the list reloads.
        if (ReadingPaneVisible && Selection.Count == 1)
            await Reader.ShowMessageAsync(Selection[0]);
    }

    /// <summary>Fordert Senden/Empfangen für alle Zugänge an.</summary>
    async Task SyncAllAsync()
    {
        if (_session == null) return;
        SetMailStatus(L.T("Senden/Empfangen angefordert…"));
        // Passing null requests a sync for every account rather than a single one.
        await Session.RequestSyncAsync(null);
    }

    /// <summary>Status der Arbeit im Hintergrund – Instanzen, Aufträge, Fehler.</summary>
    async Task ShowSyncStatusAsync()
    {
        if (_session == null) return;
        try
        {
            // The stored sync status supplies the owner description, which is shown only when
            // another instance owns the synchronization.
            SyncStatusInfo status = await _session.Store.GetSettingAsync<SyncStatusInfo>("syncstatus");
            var accounts = await _session.Accounts.GetAllAsync();
            var pending = await _session.Store.QueryAsync<PendingOperation>(
                Collections.Pending, StoreQuery.All());
            // A completion time is converted to local time in the short "g" format; without one a
            // dash is shown.
            var lines = new List<string>
            {
                L.T("Profil: {0}", _session.Profile.Name),
                "Speicher: " + _session.Store.Description,
                L.T("Diese Instanz: {0}", _session.InstanceId),
                L.T("Synchronisierung durch: {0}",
                    _session.Coordinator.IsSyncOwner ? "diese Instanz" : status.OwnerDescription),
                L.T("Zuletzt vollständig: {0}",
                    status.LastCompletedUtc.HasValue ? status.LastCompletedUtc.Value.ToLocalTime().ToString("g") : "–"),
                L.T("Ausstehende Aufträge: {0}", pending.Count),
                "",
            };
            // Local accounts are skipped; for each other account a required login outranks a
            // stored error, and only an account with neither shows OK.
            foreach (MailAccount account in accounts.Where(a => a.Kind != AccountKind.Local))
                lines.Add(account.DisplayName + ": " + (account.NeedsLogin ? L.T("Anmeldung erforderlich") : account.LastError.Length > 0 ? L.T("Fehler – ") + account.LastError : "OK"));
            // Only the first ten pending operations with an error are listed, each as its kind,
            // its attempt count and its last error.
            var failed = pending.Where(p => p.LastError.Length > 0).Take(10).ToList();
            if (failed.Count > 0)
            {
                lines.Add("");
                lines.Add(L.T("Fehlgeschlagene Aufträge (werden wiederholt):"));
                lines.AddRange(failed.Select(p => $"  {p.Kind} ({p.Attempts}×): {p.LastError}"));
            }
            await Dialogs.InfoAsync(this, L.T(""), string.Join("\n", lines));
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T(""), ex); }
    }
}
