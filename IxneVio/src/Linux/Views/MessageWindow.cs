/*
 * Shows one mail message in its own window, either an account item or the raw bytes of an .eml
 * file. Both public constructors chain through a private one that stores the session, options and
 * folder-tree accessor, attaches the reader and wires every toolbar button and the key handler.
 * Each public constructor then sets the title and registers an Opened handler that loads the
 * content. Account actions run through RunAsync, so delete, move, import and mark-unread close the
 * window only when the action succeeded. In file view _item stays null, so item-bound actions
 * return early and the move button imports the file bytes instead.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Einzelne Nachrichten (aus dieser Sicht oder als .eml-Datei) in eigenen Fenstern.
/// Sie können mehrere gleichzeitig geöffnet haben.
/// </summary>
public partial class MessageWindow : Window
{
    /// <summary>
    /// Stays null only when the parameterless constructor is used; the Session property throws in
    /// that case.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Kept as a function so the folder tree is fetched at the moment it is needed, for example
    /// when the folder picker opens.
    /// </summary>
    private readonly Func<MailFolderTree>? _tree;
    private readonly AppOptions? _options;
    /// <summary>
    /// Exactly one of _item and _fileMime is set by the public constructors, and which one is
    /// non-null decides between account mode and file mode.
    /// </summary>
    private readonly MailItem? _item;
    /// <summary>Rohdaten bei Dateiansicht – ohne Kontoabruf (keine Antwort, kein Verschieben).</summary>
    private readonly byte[]? _fileMime;

    /// <summary>
    /// Only loads the XAML components; with no session, any handler that reads Session would throw
    /// InvalidOperationException.
    /// </summary>
    public MessageWindow()
    {
        InitializeComponent();
    }

    public MessageWindow(ProfileSession session, AppOptions options,
        Func<MailFolderTree> tree, MailItem item) : this(session, options, tree)
    {
        _item = item;
        // A null or whitespace subject falls back to the localized "no subject" text.
        Title = (string.IsNullOrWhiteSpace(item.Subject) ? L.T("(kein Betreff)") : item.Subject) +
            L.T(" – Nachricht");
        // External commands load fire-and-forget so they do not delay the display. Printing awaits
        // ShowMessageAsync so it runs on the loaded content. Marking as read comes last.
        Opened += async (_, _) =>
        {
            _ = LoadExternalCommandsAsync();
            await Reader.ShowMessageAsync(item);
            if (PrintWhenLoaded)
                await PrintAsync();  // wartet beim Nachladen – danach das Drucken
            // Marks as read only when the item is unread and the option for the mailbox key
            // derived from its folder id allows marking on open; a failure is shown as an error
            // dialog.
            if (!item.IsRead && AppOptions.MarksReadOnOpen(options.MarkAsReadFor(
                    tree().MailboxKey(item.FolderId))))
                await RunAsync(L.T("Als gelesen markieren"), () =>
                    session.Mail.SetReadAsync([item], true));
        };
    }

    /// <summary>Einzelne Nachricht aus einer .eml-Datei – ohne Konto-Aktionen.</summary>
    public MessageWindow(ProfileSession session, AppOptions options,
        Func<MailFolderTree> tree, string path) : this(session, options, tree)
    {
        // Reads synchronously in the constructor, so an unreadable path throws to the caller
        // before any window exists.
        _fileMime = File.ReadAllBytes(path);
        var message = MessageMapper.Parse(_fileMime);
        Title = (string.IsNullOrWhiteSpace(message.Subject)
            ? Path.GetFileName(path) : message.Subject) + L.T(" – Nachricht (Datei)");
        // Dateiansicht: übernehmen statt verschieben, keine Antwort/Kennzeichnung
        MoveButton.Text = L.T("In Ordner übernehmen");
        MoveButton.Symbol = FluentIcons.Common.Symbol.Checkmark;
        // The chained assignment hides every button whose action needs an account item.
        ReplyButton.IsVisible = ReplyAllButton.IsVisible = ForwardButton.IsVisible =
            QuoteButton.IsVisible = ReactButton.IsVisible = ReplySeparator.IsVisible =
            DeleteButton.IsVisible = FlagButton.IsVisible = FollowUpButton.IsVisible =
            TaskButton.IsVisible = UnreadButton.IsVisible = false;
        // File view only renders the parsed message: no external commands, no printing on load, no
        // read state.
        Opened += (_, _) => Reader.ShowStandalone(message);
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// <summary>
    /// Chaining to this() runs InitializeComponent before any control is touched below.
    /// </summary>
    private MessageWindow(ProfileSession session, AppOptions options,
        Func<MailFolderTree> tree) : this()
    {
        _session = session;
        _options = options;
        _tree = tree;
        UiText.Apply(this);
        Reader.Attach(session, options);
        Reader.ShowActions = false;  // Die Aktionen stehen in der Leiste darüber
        ReplyButton.Click += (_, _) => Reply(false);
        ReplyAllButton.Click += (_, _) => Reply(true);
        ForwardButton.Click += (_, _) => Forward();
        QuoteButton.Click += async (_, _) => await Reader.QuoteSelectionAsync();
        ToolTip.SetTip(QuoteButton, L.T(
            "Markierten Text als Zitat in die Antwort übernehmen, darunter die eigene Antwort schreiben"));
        // Quoting into a reply only works in account mode; in file view the request is ignored.
        Reader.QuoteRequested += (_, text) =>
        {
            if (_item is not null)
                _ = ComposeWindow.QuoteAsync(this, Session, _item, text,
                    Reader.ImagesShownFor(_item));
        };
        ReactButton.Click += (_, _) => MailActions.ShowReactionMenu(ReactButton, ReactAsync);
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        MoveButton.Click += async (_, _) => await MoveAsync();
        FlagButton.Click += async (_, _) => await FlagAsync();
        FollowUpButton.Click += (_, _) =>
            MailActions.ShowFollowUpMenu(FollowUpButton, this, FollowUpAsync, FollowUpDateAsync);
        TaskButton.Click += async (_, _) =>
        {
            if (_item is not null)
                await MailActions.CreateTasksAsync(this, Session, [_item]);
        };
        UnreadButton.Click += async (_, _) => await MarkUnreadAsync();
        SaveButton.Click += async (_, _) => await SaveAsync();
        PrintButton.Click += async (_, _) => await PrintAsync();
        FindButton.Click += (_, _) => FindReplaceWindow.Open(this, Reader);
        // The selected text is awaited before the call; _item may be null here in file view.
        ContactButton.Click += async (_, _) => await MailActions.CreateContactFromSignatureAsync(
            this, Session, Reader.Message, _item, await Reader.SelectedTextAsync());
        ToolTip.SetTip(ContactButton, L.T("Kontakt aus Signatur erstellen…"));
        SalutationButton.Click += async (_, _) => await MailActions.GenerateSalutationAsync(
            this, Session, Reader.Message, _item ?? Reader.Shown);
        ToolTip.SetTip(SalutationButton, L.T("Standardanrede generieren…"));
        Reader.ContactRequested += async (_, sender) =>
            await MailActions.OpenContactForAddressAsync(this, Session, sender.Name,
                sender.Address, _item?.AccountId);
        // Tastatur (Message.*-Befehle) nur im Nachrichtenfenster
        KeyDown += OnKeyDown;
    }

    /// <summary>Nach dem Anzeigen direkt drucken.</summary>
    public bool PrintWhenLoaded { get; set; }

    /// <summary>Über die Schaltfläche Externe Befehle: Diese Nachricht an einen Befehl geben.
    /// Nur im Kontoabruf – nicht bei der Dateivorschau.</summary>
    private async Task LoadExternalCommandsAsync()
    {
        // Returns without effect in file view, because commands are resolved per account item.
        if (_session is null || _item is null)
            return;
        IReadOnlyList<ExternalCommand> commands;
        try
        {
            commands = await ExternalCommands.ForItemsAsync(_session, [_item]);
        }
        catch (Exception ex) { Log.Error("Externe Befehle laden", ex); return; }
        if (commands.Count == 0)
            return;
        // The lambdas below capture this local, which the null check above has already proved
        // non-null.
        var item = _item;
        CommandsButton.IsVisible = CommandsSeparator.IsVisible = true;
        ToolTip.SetTip(CommandsButton, L.T("Externe Befehle für diese Nachricht ausführen"));
        var flyout = new MenuFlyout();
        // Each command appears both as a flyout entry and as its own toolbar button.
        foreach (var menu in ExternalCommandUi.MenuItems(this, _session, commands, () => [item]))
            flyout.Items.Add(menu);
        CommandsButton.Flyout = flyout;
        // Zusätzlich als eigene Schaltflächen direkt in der Leiste
        foreach (var button in ExternalCommandUi.Buttons(this, _session, commands, () => [item]))
            ToolBar.Children.Add(button);
    }

    private async Task PrintAsync()
    {
        // Print reports false when the reader cannot print, and only then the info dialog appears.
        if (!Reader.Print())  // nur WebKit kann HTML drucken
            await Dialogs.InfoAsync(this, L.T("Drucken"),
                L.T("Drucken ist nur mit WebKitGTK möglich (vollständige HTML-Anzeige)."));
    }

    private void Reply(bool all)
    {
        // Starts the compose window fire-and-forget; the flag tells the reply whether images were
        // shown for this item.
        if (_item is not null)
            _ = ComposeWindow.ReplyAsync(this, Session, _item, all,
                Reader.ImagesShownFor(_item));
    }

    private void Forward()
    {
        if (_item is not null)
            _ = ComposeWindow.ForwardAsync(this, Session, _item, false,
                Reader.ImagesShownFor(_item));
    }

    private async Task ReactAsync(string emoji)
    {
        // The reader refreshes the item only after the reaction was sent successfully.
        if (_item is not null && await RunAsync(L.T("Reaktion senden"),
                () => ReactionLogic.SendAsync(Session, _item, emoji)))
            Reader.UpdateItem(_item);
    }

    private async Task DeleteAsync()
    {
        if (_item is null)
            return;
        if (await RunAsync(L.T("Löschen"),
                () => new MailCommands(Session).DeleteAsync([_item])))
            Close();
    }

    private async Task MoveAsync()
    {
        if (_tree is null)
            return;
        // The file check comes first, because _item is always null in file mode.
        if (_fileMime is not null)
        {
            // Dateiansicht: direkt in einen Ordner übernehmen
            var folder = await FolderPickerWindow.PickAsync(this, _tree(),
                L.T("In Ordner übernehmen"));
            // A null folder means the picker was cancelled, and nothing happens.
            if (folder is not null && await RunAsync(L.T("In Ordner übernehmen"),
                    () => Session.Mail.ImportAsync(folder, _fileMime)))
                Close();
            return;
        }
        if (_item is null)
            return;
        var target = await FolderPickerWindow.PickAsync(this, _tree(),
            L.T("In Ordner verschieben"));
        if (target is not null && await RunAsync(L.T("Verschieben"),
                () => new MailCommands(Session).MoveAsync([_item], target)))
            Close();
    }

    private async Task FlagAsync()
    {
        if (_item is not null)
            await RunAsync(L.T("Kennzeichnen"),
                () => Session.Mail.SetFlagAsync([_item],
                    MailCommands.FlagButton([_item])));
    }

    private async Task FollowUpAsync(FollowUp when)
    {
        if (_item is not null)
            await RunAsync(L.T("Kennzeichnen"), () => Session.Mail.SetFlagAsync([_item],
                FlagStatus.Flagged,
                MailCommands.FollowUpDueUtc(when, DateTime.Today)));
    }

    private async Task FollowUpDateAsync(DateTime day)
    {
        if (_item is not null)
            await RunAsync(L.T("Kennzeichnen"), () => Session.Mail.SetFlagAsync([_item],
                FlagStatus.Flagged, MailCommands.FollowUpDueUtc(day)));
    }

    private async Task MarkUnreadAsync()
    {
        // On success the window closes, so the item is not marked read again while it stays open.
        if (_item is not null && await RunAsync(L.T("Ungelesen"),
                () => Session.Mail.SetReadAsync([_item], false)))
            Close();
    }

    private async Task SaveAsync()
    {
        // Saving works in both modes; in file view the original bytes are passed as well, and in
        // account mode null is passed.
        if (Reader.Message is { } message)
            await MessageReader.SaveEmlAsync(this, message, _fileMime);
    }

    /// <summary>
    /// Turns any exception into an error dialog titled after the action and returns false. Callers
    /// use the result to decide whether to close the window or refresh it.
    /// </summary>
    private async Task<bool> RunAsync(string title, Func<Task> action)
    {
        try
        {
            await action();
            return true;
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, title, ex); return false; }
    }

    /// <summary>
    /// Event handlers must be async void. Each case sets Handled before its first await, so
    /// Avalonia sees the key as handled. A lookup result that matches no case leaves the key
    /// unhandled.
    /// </summary>
    private async void OnKeyDown(object? sender, KeyEventArgs e)
    {
        switch (ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Message))
        {
            case "Message.Close": e.Handled = true; Close(); break;
            case "Message.Reply": e.Handled = true; Reply(false); break;
            case "Message.ReplyAll": e.Handled = true; Reply(true); break;
            case "Message.Forward": e.Handled = true; Forward(); break;
            case "Message.Print": e.Handled = true; await PrintAsync(); break;
            case "Message.Delete": e.Handled = true; await DeleteAsync(); break;
            case "Message.Quote": e.Handled = true; await Reader.QuoteSelectionAsync(); break;
            case "Message.Find": e.Handled = true; FindReplaceWindow.Open(this, Reader); break;
        }
    }
}
