/*
 * Shows one mail message in its own window, loaded either from the store through Initialize or
 * from a .eml/.msg file through InitializeFile. The constructor runs first, then one of the two
 * Initialize methods sets the shared fields _host, _item and _fileMime. The toolbar handlers read
 * those fields and pass work to the host's session, its compose service, MailCommands or the
 * embedded reading pane, and most of them return early while a field they need is null. Whether
 * _item or _fileMime is set decides what btnMove does. External commands load in the background
 * after Initialize, and keyboard shortcuts resolve through the shortcut map to the same handlers.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Separates Fenster für eine einzelne Nachricht.
/// </summary>
public class MessageWindow : Form
{
    /// <summary>
    /// Set by both Initialize methods. Supplies the session, options, compose service and status
    /// bar that the handlers use.
    /// </summary>
    private MainForm? _host;
    /// <summary>
    /// Set only by Initialize, so it stays null in a file window. Handlers that need a store item
    /// then return without doing anything.
    /// </summary>
    private MailItem? _item;

    /// <summary>Die rohe Nachricht bei geöffneten Dateien (.eml/.msg) – sonst null.</summary>
    private byte[]? _fileMime;

    /// <summary>
    /// Holds the tooltip, and is disposed in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer? components;
    private ToolStrip toolStrip = null!;
    private ToolStripButton btnReply = null!;
    private ToolStripButton btnReplyAll = null!;
    private ToolStripButton btnForward = null!;
    private ToolStripDropDownButton btnReact = null!;
    private ToolStripMenuItem mnuReactLike = null!;
    private ToolStripMenuItem mnuReactHeart = null!;
    private ToolStripMenuItem mnuReactParty = null!;
    private ToolStripMenuItem mnuReactLaugh = null!;
    private ToolStripMenuItem mnuReactWow = null!;
    private ToolStripMenuItem mnuReactSad = null!;
    private ToolStripSeparator sepTool1 = null!;
    private ToolStripButton btnDelete = null!;
    private ToolStripButton btnMove = null!;
    private ToolStripSplitButton btnFlag = null!;
    private ToolStripMenuItem mnuFlagSet = null!;
    private ToolStripMenuItem mnuFlagToday = null!;
    private ToolStripMenuItem mnuFlagTomorrow = null!;
    private ToolStripMenuItem mnuFlagThisWeek = null!;
    private ToolStripMenuItem mnuFlagNextWeek = null!;
    private ToolStripMenuItem mnuFlagPickDate = null!;
    private ToolStripMenuItem mnuFlagComplete = null!;
    private ToolStripMenuItem mnuFlagClear = null!;
    private ToolStripButton btnCreateTask = null!;
    private ToolStripButton btnUnread = null!;
    private ToolStripSeparator sepTool2 = null!;
    private ToolStripButton btnPrint = null!;
    private ToolStripButton btnSave = null!;
    private ToolStripSeparator sepTool3 = null!;
    private ToolStripButton btnFind = null!;
    private ToolStripButton btnCreateContact = null!;
    private ToolStripButton btnSalutation = null!;
    private ToolStripSeparator sepTool4 = null!;
    private ToolStripDropDownButton btnCommands = null!;
    private ReadingPane readingPane = null!;
    private ToolTip toolTip = null!;

    /// <summary>Befehlsdefinitionen passend zur geöffneten Nachricht.</summary>
    private List<ExternalCommand> _externalCommands = [];

    /// <summary>
    /// InitializeComponent creates the controls and their designer texts before Localizer.Apply
    /// walks the form, so the controls exist when localization is applied.
    /// </summary>
    public MessageWindow()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>Nachricht anzeigen: lädt sie und gibt sie im Lesebereich wieder.</summary>
    public void Initialize(MainForm host, MailItem item)
    {
        _host = host;
        _item = item;
        Icon = IxneVioAppContext.WindowIcon;
        // A subject that is null, empty or only whitespace is replaced by the localized
        // placeholder before the window suffix is appended.
        Text = (string.IsNullOrWhiteSpace(item.Subject) ? L.T("(kein Betreff)") : item.Subject) + L.T(" – Nachricht");

        Theme.Apply(toolStrip);
        btnReply.Image = AppIcons.Large(AppIcon.Reply);
        btnReplyAll.Image = AppIcons.Large(AppIcon.ReplyAll);
        btnForward.Image = AppIcons.Large(AppIcon.Forward);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnMove.Image = AppIcons.Large(AppIcon.Move);
        btnFlag.Image = AppIcons.Large(AppIcon.Flag);
        btnCreateTask.Image = AppIcons.Large(AppIcon.Tasks);
        btnUnread.Image = AppIcons.Large(AppIcon.Unread);
        btnPrint.Image = AppIcons.Large(AppIcon.Print);
        btnSave.Image = AppIcons.Large(AppIcon.Save);
        btnFind.Image = AppIcons.Large(AppIcon.Search);
        btnCreateContact.Image = AppIcons.Large(AppIcon.Person);
        btnSalutation.Image = AppIcons.Large(AppIcon.Edit);

        // The pane gets the host's session, then the action icons are hidden, then options are
        // set, and only after that is the message shown.
        readingPane.Initialize(host.Session);
        // Antwort-/Weiterleiten-Symbole gehören zur Symbolleiste oben – im Lesebereich sind sie
        // daher ausgeblendet.
        readingPane.ShowActions = false;
        readingPane.Options = host.Options;
        // Fenstergröße nach dem Arbeitsbereich des Bildschirms richten.
        var area = Screen.FromControl(host).WorkingArea;
        // The size is two thirds of the screen's working width and five sixths of its height,
        // using integer division and capped at 1000×820. A 1920×1040 area gives 1000×820 (1280 and
        // 866 are over the caps). A 1366×728 area gives 910×606. The designer's MinimumSize of
        // 500×400 still applies.
        Size = new Size(Math.Min(1000, area.Width * 2 / 3), Math.Min(820, area.Height * 5 / 6));
        // Called without awaiting, so Initialize can return while the message is still loading.
        readingPane.ShowMessageAsync(item);

        // "Befehle" (wie in Outlook) – wird beim Öffnen mit den passenden Befehlen gefüllt.
        btnCommands.Image = AppIcons.Large(AppIcon.NewWindow);
        // The chained assignment hides both the Commands button and its separator until
        // LoadExternalCommandsAsync finds at least one command.
        btnCommands.Visible = sepTool4.Visible = false;
        // Started without awaiting. The task handles its own errors, so the result is discarded.
        _ = LoadExternalCommandsAsync();
    }

    /// <summary>
    /// Asks ExternalCommands for the commands that apply to this one item. If the query fails, the
    /// error is logged and the button and separator stay hidden.
    /// </summary>
    private async Task LoadExternalCommandsAsync()
    {
        if (_host is null || _item is null) return;
        try
        {
            _externalCommands = [.. await ExternalCommands.ForItemsAsync(_host.Session, [_item])];
        }
        catch (Exception ex)
        {
            Log.Error("Externe Befehle laden", ex);
            return;
        }
        // The window may have been closed while the query ran. Returning here keeps the code from
        // touching disposed toolbar items.
        if (IsDisposed) return;

        btnCommands.Visible = sepTool4.Visible = _externalCommands.Count > 0;
        // Falls das Menü bereits offen ist (lange Ladezeit), direkt füllen.
        btnCommands_DropDownOpening(null, EventArgs.Empty);
        // Adds the per-command toolbar buttons after the existing items. The lambda reads _item
        // each time it runs, so a button gets the field's value at click time.
        toolStrip.Items.AddRange(ExternalCommandUi
            .Buttons(this, _host.Session, _externalCommands, () => [_item])
            .ToArray());
    }

    /// <summary>Das Menü jedes Mal gegen die geladenen Befehle aktualisieren.</summary>
    private void btnCommands_DropDownOpening(object? sender, EventArgs e)
    {
        // Clearing first keeps repeated openings from adding the same items twice. With no loaded
        // commands the menu stays empty.
        btnCommands.DropDownItems.Clear();
        if (_host is not null && _item is not null)
            btnCommands.DropDownItems.AddRange(
                ExternalCommandUi.MenuItems(this, _host.Session, _externalCommands, () => [_item]));
    }

    /// <summary>
    /// Eine Nachrichtendatei (.eml/.msg) anzeigen – die Nachricht liegt nicht im Store, sondern
    /// nur als Datei vor. Es stehen daher nur die Darstellung und die Übernahme in einen
    /// Ordner zur Verfügung.
    /// </summary>
    public void InitializeFile(MainForm host, string path)
    {
        _host = host;
        // Reads the whole file into memory and keeps the bytes for a later import. Failures from
        // reading or parsing are not caught here and go to the caller.
        _fileMime = File.ReadAllBytes(path);
        var message = MessageMapper.Parse(_fileMime);
        Icon = IxneVioAppContext.WindowIcon;
        // Falls back to the file name when the parsed subject is blank.
        Text = (string.IsNullOrWhiteSpace(message.Subject) ? Path.GetFileName(path) : message.Subject)
             + L.T(" – Nachricht (Datei)");

        Theme.Apply(toolStrip);
        // In a file window btnMove is reused as the import button. btnMove_Click tells the two
        // cases apart by _fileMime.
        btnMove.Image = AppIcons.Large(AppIcon.Import);
        btnMove.Text = L.T("In Ordner übernehmen");
        btnMove.ToolTipText = L.T("Nachricht aus der Datei in einen Ordner übernehmen");
        btnPrint.Image = AppIcons.Large(AppIcon.Print);
        btnSave.Image = AppIcons.Large(AppIcon.Save);
        btnFind.Image = AppIcons.Large(AppIcon.Search);
        btnCreateContact.Image = AppIcons.Large(AppIcon.Person);
        btnSalutation.Image = AppIcons.Large(AppIcon.Edit);

        // Aktionen ohne Bezug zur Datei ausblenden.
        btnReply.Visible = btnReplyAll.Visible = btnForward.Visible =
            btnDelete.Visible = btnFlag.Visible =
            btnCreateTask.Visible = btnUnread.Visible = false;

        readingPane.Initialize(host.Session);
        readingPane.ShowActions = false;
        readingPane.Options = host.Options;
        var area = Screen.FromControl(host).WorkingArea;
        Size = new Size(Math.Min(1000, area.Width * 2 / 3), Math.Min(820, area.Height * 5 / 6));
        // The pane is given the parsed message directly instead of a store item.
        readingPane.ShowStandalone(message);
    }

    /// <summary>
    /// After the host records the sender, Options is read again so the pane picks up the updated
    /// setting.
    /// </summary>
    private async void readingPane_AlwaysLoadImagesClicked(object? sender, string senderAddress)
    {
        if (_host is null) return;
        await _host.AlwaysLoadImagesAsync(senderAddress);
        readingPane.Options = _host.Options;
    }

    /// <summary>
    /// Starts the reply through the host's compose service without awaiting it. The message window
    /// stays open.
    /// </summary>
    private void btnReply_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        _host.Compose.ReplyAsync(this, _item, replyAll: false);
    }

    private void btnReplyAll_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        _host.Compose.ReplyAsync(this, _item, replyAll: true);
    }

    private void btnForward_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        _host.Compose.ForwardAsync(this, _item);
    }

    private async void mnuReact_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        // The chosen emoji is the menu item's own Text, which lets all six reaction items share
        // this handler.
        var emoji = ((ToolStripMenuItem)sender!).Text;
        try
        {
            await ReactionLogic.SendAsync(_host.Session, _item, emoji!);
            // After the reaction is sent, the pane is refreshed with the same item.
            readingPane.UpdateItem(_item);
            _host.SetStatus(L.T("Reaktion {0} gesendet.", emoji!));
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Reaktion senden"), ex);
        }
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        try
        {
            await new MailCommands(_host.Session).DeleteAsync([_item]);
            // The window closes only after the delete succeeds. On failure the error is shown and
            // the window stays open.
            Close();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Löschen"), ex);
        }
    }

    private async void btnMove_Click(object? sender, EventArgs e)
    {
        // _fileMime is set only by InitializeFile, so file windows import here instead of moving
        // an item.
        if (_fileMime is not null && _host is not null)
        {
            await ImportFileAsync();
            return;
        }
        if (_item is null || _host is null) return;
        var folder = FolderPickerDialog.Pick(this, _host.Session, FolderKind.Mail, L.T("In Ordner verschieben"));
        // Cancelling the folder picker returns null, and nothing is moved.
        if (folder is null) return;
        try
        {
            await new MailCommands(_host.Session).MoveAsync([_item], folder);
            Close();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Verschieben"), ex);
        }
    }

    /// <summary>
    /// Die Datei-Nachricht in einen Ordner übernehmen – sie wird dort als eigene Nachricht
    /// angelegt, die Datei bleibt unverändert. Danach das Ergebnis im Hauptfenster anzeigen.
    /// </summary>
    private async Task ImportFileAsync()
    {
        // Called only from btnMove_Click after that method has checked _host and _fileMime.
        var folder = FolderPickerDialog.Pick(this, _host!.Session, FolderKind.Mail, L.T("In Ordner übernehmen"));
        if (folder is null) return;
        try
        {
            var imported = await _host.Session.Mail.ImportAsync(folder, _fileMime!);
            // The window closes before the host switches to the Mail module and selects the newly
            // imported message by its id.
            Close();
            _host.ShowItem(AppModule.Mail, imported.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("In Ordner übernehmen"), ex);
        }
    }

    /// <summary>Kennzeichnung setzen/ändern – Zurückstellung bzw. Ablauf.</summary>
    private async Task FlagAsync(FlagStatus status, DateTime? dueUtc = null)
    {
        // Every flag menu item and the flag button end up here. A failure only shows an error, and
        // the window stays open.
        if (_item is null || _host is null) return;
        try
        {
            await _host.Session.Mail.SetFlagAsync([_item], status, dueUtc);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Kennzeichnen"), ex);
        }
    }

    /// <summary>Kennzeichnung direkt per Klick auf das Symbol umschalten (wie in Outlook).</summary>
    private async void btnFlag_Click(object? sender, EventArgs e)
    {
        // The split button's main click takes the status from MailCommands.FlagButton for the
        // current item. The dropdown items use the handlers below.
        if (_item is not null)
            await FlagAsync(MailCommands.FlagButton([_item]));
    }

    private async void mnuFlagSet_Click(object? sender, EventArgs e) => await FlagAsync(FlagStatus.Flagged);
    /// <summary>
    /// The due date is computed from the preset and today's local date by
    /// MailCommands.FollowUpDueUtc.
    /// </summary>
    private async void mnuFlagToday_Click(object? sender, EventArgs e) =>
        await FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(FollowUp.Today, DateTime.Today));
    private async void mnuFlagTomorrow_Click(object? sender, EventArgs e) =>
        await FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(FollowUp.Tomorrow, DateTime.Today));
    private async void mnuFlagThisWeek_Click(object? sender, EventArgs e) =>
        await FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(FollowUp.ThisWeek, DateTime.Today));
    private async void mnuFlagNextWeek_Click(object? sender, EventArgs e) =>
        await FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(FollowUp.NextWeek, DateTime.Today));
    private async void mnuFlagPickDate_Click(object? sender, EventArgs e)
    {
        // The dialog is preset with the item's current due date converted to local time, or no
        // date when there is no item or no due date. Cancelling returns null and nothing changes.
        var local = DatePickerDialog.Pick(this, L.T("Wiedervorlage"), _item?.FlagDueUtc?.ToLocalTime());
        if (local is not null)
            await FlagAsync(FlagStatus.Flagged, MailCommands.FollowUpDueUtc(local.Value));
    }
    /// <summary>
    /// Completed and None are sent without a due date.
    /// </summary>
    private async void mnuFlagComplete_Click(object? sender, EventArgs e) => await FlagAsync(FlagStatus.Completed);
    private async void mnuFlagClear_Click(object? sender, EventArgs e) => await FlagAsync(FlagStatus.None);

    private async void btnCreateTask_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        try
        {
            // Nothing opens when PrepareTasksAsync returns null. Otherwise only the first task
            // opens, matching the single item passed in.
            var tasks = await new MailCommands(_host.Session).PrepareTasksAsync([_item]);
            if (tasks is not null)
                TaskForm.ShowTask(_host.Session, tasks[0], isNew: true);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabe erstellen"), ex);
        }
    }

    private async void btnUnread_Click(object? sender, EventArgs e)
    {
        if (_item is null || _host is null) return;
        try
        {
            // Marks the item unread and closes the window, but only if the update succeeds.
            await _host.Session.Mail.SetReadAsync([_item], false);
            Close();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Ungelesen"), ex);
        }
    }

    /// <summary>
    /// Print, Save and Find work on whatever the reading pane is currently showing.
    /// </summary>
    private void btnPrint_Click(object? sender, EventArgs e) => readingPane.Print();

    private void btnSave_Click(object? sender, EventArgs e) => readingPane.SaveAsEml();

    private void btnFind_Click(object? sender, EventArgs e) => FindReplaceDialog.Open(this, readingPane, false);

    private void btnCreateContact_Click(object? sender, EventArgs e) => readingPane.CreateContact();
    /// <summary>
    /// Quotes the text passed by the pane into a new message about this item, started without
    /// awaiting.
    /// </summary>
    private void readingPane_QuoteClicked(object? sender, string text)
    {
        if (_item is not null && _host is not null)
            _host.Compose.QuoteAsync(this, _item, text);
    }
    /// <summary>
    /// Passes both the pane's Message and Item along with the selected text, and leaves the task
    /// unawaited.
    /// </summary>
    private void readingPane_CreateContactClicked(object? sender, string selection)
    {
        if (_host is not null)
            _ = ContactFromSignature.CreateAsync(_host, this, readingPane.Message, readingPane.Item, selection);
    }

    /// <summary>
    /// The toolbar button reuses the pane's handler, so both paths share the same checks.
    /// </summary>
    private void btnSalutation_Click(object? sender, EventArgs e) => readingPane_SalutationClicked(sender, e);

    private void readingPane_SalutationClicked(object? sender, EventArgs e)
    {
        // Runs only when the pane holds a message or an item.
        if (_host is not null && (readingPane.Message is not null || readingPane.Item is not null))
            _ = SalutationFromHistory.GenerateAsync(_host, this, readingPane.Message, readingPane.Item);
    }

    private void readingPane_ContactRequested(object? sender, AddressInfo person)
    {
        // The account id is null when the pane has no item.
        if (_host is not null) _ = ContactForm.ShowForAddressAsync(_host, person.Name, person.Address, readingPane.Item?.AccountId);
    }

    private void readingPane_CalendarInvitationClicked(object? sender, CalendarInvitationEventArgs e)
    {
        if (_host is not null) CalendarInvitations.Handle(this, _host.Session, e);
    }

    /// <summary>
    /// Tastenkürzel aus der konfigurierbaren Kürzelliste ausführen – dieselben Befehle wie in
    /// der Symbolleiste.
    /// </summary>
    private void MessageWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        // Looks up the pressed chord in the configurable shortcut map within the Message scope.
        // KeyPreview, set in InitializeComponent, lets the form see keys before its child controls
        // do.
        var action = ShortcutMap.Current.Find(KeyChords.From(e.KeyData), [ShortcutScope.Message]);

        switch (action)
        {
            case "Message.Close": Close(); break;
            case "Message.Reply": btnReply_Click(this, EventArgs.Empty); break;
            case "Message.ReplyAll": btnReplyAll_Click(this, EventArgs.Empty); break;
            case "Message.Forward": btnForward_Click(this, EventArgs.Empty); break;
            case "Message.Print": btnPrint_Click(this, EventArgs.Empty); break;
            case "Message.Delete": btnDelete_Click(this, EventArgs.Empty); break;
            case "Message.Find": btnFind_Click(this, EventArgs.Empty); break;
            case "Message.Quote": readingPane.QuoteSelectionAsync(); break;
            // Unmapped keys return without setting Handled, so they reach the focused control as
            // usual.
            default: return;
        }
        e.Handled = true;
    }

    /// <summary>
    /// Disposes the component container holding the tooltip, then lets the base form dispose its
    /// child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates every control, sets the toolbar order and wires each event handler. readingPane is
    /// added to Controls before toolStrip. Because of that order, the toolbar takes its docked
    /// strip at the top first, and the Fill-docked pane gets the remaining area.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        toolStrip = new ToolStrip();
        btnReply = new ToolStripButton();
        btnReplyAll = new ToolStripButton();
        btnForward = new ToolStripButton();
        btnReact = new ToolStripDropDownButton();
        mnuReactLike = new ToolStripMenuItem();
        mnuReactHeart = new ToolStripMenuItem();
        mnuReactParty = new ToolStripMenuItem();
        mnuReactLaugh = new ToolStripMenuItem();
        mnuReactWow = new ToolStripMenuItem();
        mnuReactSad = new ToolStripMenuItem();
        sepTool1 = new ToolStripSeparator();
        btnDelete = new ToolStripButton();
        btnMove = new ToolStripButton();
        btnFlag = new ToolStripSplitButton();
        mnuFlagSet = new ToolStripMenuItem();
        mnuFlagToday = new ToolStripMenuItem();
        mnuFlagTomorrow = new ToolStripMenuItem();
        mnuFlagThisWeek = new ToolStripMenuItem();
        mnuFlagNextWeek = new ToolStripMenuItem();
        mnuFlagPickDate = new ToolStripMenuItem();
        mnuFlagComplete = new ToolStripMenuItem();
        mnuFlagClear = new ToolStripMenuItem();
        btnCreateTask = new ToolStripButton();
        btnUnread = new ToolStripButton();
        sepTool2 = new ToolStripSeparator();
        btnPrint = new ToolStripButton();
        btnSave = new ToolStripButton();
        btnFind = new ToolStripButton();
        sepTool3 = new ToolStripSeparator();
        btnCreateContact = new ToolStripButton();
        btnSalutation = new ToolStripButton();
        sepTool4 = new ToolStripSeparator();
        btnCommands = new ToolStripDropDownButton();
        readingPane = new ReadingPane();
        toolStrip.SuspendLayout();
        SuspendLayout();
        //
        // toolStrip
        //
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.ImageScalingSize = new Size(32, 32);
        toolStrip.Items.AddRange(new ToolStripItem[]
        {
            btnReply, btnReplyAll, btnForward, btnReact, sepTool1, btnDelete, btnMove, btnFlag,
            btnCreateTask, btnUnread, sepTool2, btnPrint, btnSave, btnFind, sepTool3,
            btnCreateContact, btnSalutation, sepTool4, btnCommands
        });
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new Padding(6, 2, 6, 2);
        toolStrip.Size = new Size(900, 58);
        toolStrip.TabIndex = 0;
        //
        // btnReply
        //
        btnReply.ImageScaling = ToolStripItemImageScaling.None;
        btnReply.Name = "btnReply";
        btnReply.Size = new Size(66, 51);
        btnReply.Text = "Antworten";
        btnReply.ToolTipText = "Antworten (Strg+R)";
        btnReply.TextImageRelation = TextImageRelation.ImageAboveText;
        btnReply.Click += btnReply_Click;
        //
        // btnReplyAll
        //
        btnReplyAll.ImageScaling = ToolStripItemImageScaling.None;
        btnReplyAll.Name = "btnReplyAll";
        btnReplyAll.Size = new Size(94, 51);
        btnReplyAll.Text = "Allen antworten";
        btnReplyAll.ToolTipText = "Allen antworten (Strg+Umschalt+R)";
        btnReplyAll.TextImageRelation = TextImageRelation.ImageAboveText;
        btnReplyAll.Click += btnReplyAll_Click;
        //
        // btnReact
        //
        btnReact.DropDownItems.AddRange(new ToolStripItem[]
        {
            mnuReactLike, mnuReactHeart, mnuReactParty, mnuReactLaugh, mnuReactWow, mnuReactSad
        });
        btnReact.ImageScaling = ToolStripItemImageScaling.None;
        btnReact.Name = "btnReact";
        btnReact.Size = new Size(66, 51);
        btnReact.Text = "Reagieren";
        btnReact.ToolTipText = "Mit Emoji reagieren";
        btnReact.TextImageRelation = TextImageRelation.ImageAboveText;
        //
        // mnuReactLike
        //
        mnuReactLike.Name = "mnuReactLike";
        mnuReactLike.Size = new Size(80, 22);
        mnuReactLike.Text = "👍";
        mnuReactLike.ToolTipText = "Mit „Gefällt mir“ reagieren";
        mnuReactLike.Click += mnuReact_Click;
        //
        // mnuReactHeart
        //
        mnuReactHeart.Name = "mnuReactHeart";
        mnuReactHeart.Size = new Size(80, 22);
        mnuReactHeart.Text = "❤\uFE0F";
        mnuReactHeart.ToolTipText = "Mit einem Herz reagieren";
        mnuReactHeart.Click += mnuReact_Click;
        //
        // mnuReactParty
        //
        mnuReactParty.Name = "mnuReactParty";
        mnuReactParty.Size = new Size(80, 22);
        mnuReactParty.Text = "🎉";
        mnuReactParty.ToolTipText = "Mit „Feiern“ reagieren";
        mnuReactParty.Click += mnuReact_Click;
        //
        // mnuReactLaugh
        //
        mnuReactLaugh.Name = "mnuReactLaugh";
        mnuReactLaugh.Size = new Size(80, 22);
        mnuReactLaugh.Text = "😆";
        mnuReactLaugh.ToolTipText = "Mit Lachen reagieren";
        mnuReactLaugh.Click += mnuReact_Click;
        //
        // mnuReactWow
        //
        mnuReactWow.Name = "mnuReactWow";
        mnuReactWow.Size = new Size(80, 22);
        mnuReactWow.Text = "😮";
        mnuReactWow.ToolTipText = "Mit Staunen reagieren";
        mnuReactWow.Click += mnuReact_Click;
        //
        // mnuReactSad
        //
        mnuReactSad.Name = "mnuReactSad";
        mnuReactSad.Size = new Size(80, 22);
        mnuReactSad.Text = "😢";
        mnuReactSad.ToolTipText = "Mit Traurigkeit reagieren";
        mnuReactSad.Click += mnuReact_Click;
        //
        // btnForward
        //
        btnForward.ImageScaling = ToolStripItemImageScaling.None;
        btnForward.Name = "btnForward";
        btnForward.Size = new Size(74, 51);
        btnForward.Text = "Weiterleiten";
        btnForward.ToolTipText = "Weiterleiten (Strg+F)";
        btnForward.TextImageRelation = TextImageRelation.ImageAboveText;
        btnForward.Click += btnForward_Click;
        //
        // sepTool1
        //
        sepTool1.Name = "sepTool1";
        sepTool1.Size = new Size(6, 54);
        //
        // btnDelete
        //
        btnDelete.ImageScaling = ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(52, 51);
        btnDelete.Text = "Löschen";
        btnDelete.ToolTipText = "Löschen (Entf)";
        btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDelete.Click += btnDelete_Click;
        //
        // btnMove
        //
        btnMove.ImageScaling = ToolStripItemImageScaling.None;
        btnMove.Name = "btnMove";
        btnMove.Size = new Size(76, 51);
        btnMove.Text = "Verschieben";
        btnMove.ToolTipText = "In einen Ordner verschieben";
        btnMove.TextImageRelation = TextImageRelation.ImageAboveText;
        btnMove.Click += btnMove_Click;
        //
        // btnFlag
        //
        btnFlag.DropDownItems.AddRange(new ToolStripItem[]
        {
            mnuFlagSet, mnuFlagToday, mnuFlagTomorrow, mnuFlagThisWeek, mnuFlagNextWeek,
            mnuFlagPickDate, mnuFlagComplete, mnuFlagClear
        });
        btnFlag.ImageScaling = ToolStripItemImageScaling.None;
        btnFlag.Name = "btnFlag";
        btnFlag.Size = new Size(80, 51);
        btnFlag.Text = "Kennzeichnen";
        btnFlag.ToolTipText = "Zur Nachverfolgung kennzeichnen";
        btnFlag.TextImageRelation = TextImageRelation.ImageAboveText;
        btnFlag.ButtonClick += btnFlag_Click;
        //
        // mnuFlagSet
        //
        mnuFlagSet.Name = "mnuFlagSet";
        mnuFlagSet.Size = new Size(220, 22);
        mnuFlagSet.Text = "&Kennzeichnen";
        mnuFlagSet.ToolTipText = "Nachricht zur Nachverfolgung kennzeichnen";
        mnuFlagSet.Click += mnuFlagSet_Click;
        //
        // mnuFlagToday
        //
        mnuFlagToday.Name = "mnuFlagToday";
        mnuFlagToday.Size = new Size(220, 22);
        mnuFlagToday.Text = "Wiedervorlage &heute";
        mnuFlagToday.ToolTipText = "Nachricht heute wieder vorlegen";
        mnuFlagToday.Click += mnuFlagToday_Click;
        //
        // mnuFlagTomorrow
        //
        mnuFlagTomorrow.Name = "mnuFlagTomorrow";
        mnuFlagTomorrow.Size = new Size(220, 22);
        mnuFlagTomorrow.Text = "Wiedervorlage &morgen";
        mnuFlagTomorrow.ToolTipText = "Nachricht morgen wieder vorlegen";
        mnuFlagTomorrow.Click += mnuFlagTomorrow_Click;
        //
        // mnuFlagThisWeek
        //
        mnuFlagThisWeek.Name = "mnuFlagThisWeek";
        mnuFlagThisWeek.Size = new Size(220, 22);
        mnuFlagThisWeek.Text = "Wiedervorlage &diese Woche";
        mnuFlagThisWeek.ToolTipText = "Nachricht in dieser Woche wieder vorlegen";
        mnuFlagThisWeek.Click += mnuFlagThisWeek_Click;
        //
        // mnuFlagNextWeek
        //
        mnuFlagNextWeek.Name = "mnuFlagNextWeek";
        mnuFlagNextWeek.Size = new Size(220, 22);
        mnuFlagNextWeek.Text = "Wiedervorlage &nächste Woche";
        mnuFlagNextWeek.ToolTipText = "Nachricht nächste Woche wieder vorlegen";
        mnuFlagNextWeek.Click += mnuFlagNextWeek_Click;
        //
        // mnuFlagPickDate
        //
        mnuFlagPickDate.Name = "mnuFlagPickDate";
        mnuFlagPickDate.Size = new Size(220, 22);
        mnuFlagPickDate.Text = "Wiedervorlage &an einem Tag…";
        mnuFlagPickDate.ToolTipText = "Datum für die Wiedervorlage wählen";
        mnuFlagPickDate.Click += mnuFlagPickDate_Click;
        //
        // mnuFlagComplete
        //
        mnuFlagComplete.Name = "mnuFlagComplete";
        mnuFlagComplete.Size = new Size(220, 22);
        mnuFlagComplete.Text = "Als &erledigt markieren";
        mnuFlagComplete.ToolTipText = "Nachverfolgung als erledigt markieren";
        mnuFlagComplete.Click += mnuFlagComplete_Click;
        //
        // mnuFlagClear
        //
        mnuFlagClear.Name = "mnuFlagClear";
        mnuFlagClear.Size = new Size(220, 22);
        mnuFlagClear.Text = "Kennzeichnung &löschen";
        mnuFlagClear.ToolTipText = "Kennzeichnung der Nachricht entfernen";
        mnuFlagClear.Click += mnuFlagClear_Click;
        //
        // btnCreateTask
        //
        btnCreateTask.ImageScaling = ToolStripItemImageScaling.None;
        btnCreateTask.Name = "btnCreateTask";
        btnCreateTask.Size = new Size(68, 51);
        btnCreateTask.Text = "Aufgabe";
        btnCreateTask.TextImageRelation = TextImageRelation.ImageAboveText;
        btnCreateTask.ToolTipText = "Aus der E-Mail eine Aufgabe erstellen";
        btnCreateTask.Click += btnCreateTask_Click;
        //
        // btnUnread
        //
        btnUnread.ImageScaling = ToolStripItemImageScaling.None;
        btnUnread.Name = "btnUnread";
        btnUnread.Size = new Size(64, 51);
        btnUnread.Text = "Ungelesen";
        btnUnread.ToolTipText = "Als ungelesen markieren und das Fenster schließen";
        btnUnread.TextImageRelation = TextImageRelation.ImageAboveText;
        btnUnread.Click += btnUnread_Click;
        //
        // sepTool2
        //
        sepTool2.Name = "sepTool2";
        sepTool2.Size = new Size(6, 54);
        //
        // btnPrint
        //
        btnPrint.ImageScaling = ToolStripItemImageScaling.None;
        btnPrint.Name = "btnPrint";
        btnPrint.Size = new Size(52, 51);
        btnPrint.Text = "Drucken";
        btnPrint.ToolTipText = "Nachricht drucken (Strg+P)";
        btnPrint.TextImageRelation = TextImageRelation.ImageAboveText;
        btnPrint.Click += btnPrint_Click;
        //
        // btnSave
        //
        btnSave.ImageScaling = ToolStripItemImageScaling.None;
        btnSave.Name = "btnSave";
        btnSave.Size = new Size(64, 51);
        btnSave.Text = "Speichern";
        btnSave.ToolTipText = "Nachricht als Datei speichern (.eml)";
        btnSave.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSave.Click += btnSave_Click;
        //
        // btnFind
        //
        btnFind.ImageScaling = ToolStripItemImageScaling.None;
        btnFind.Name = "btnFind";
        btnFind.Size = new Size(52, 51);
        btnFind.Text = "Suchen";
        btnFind.TextImageRelation = TextImageRelation.ImageAboveText;
        btnFind.ToolTipText = "Im Nachrichtentext suchen (F4)";
        btnFind.Click += btnFind_Click;
        //
        // sepTool3
        //
        sepTool3.Name = "sepTool3";
        sepTool3.Size = new Size(6, 54);
        //
        // btnCreateContact
        //
        btnCreateContact.ImageScaling = ToolStripItemImageScaling.None;
        btnCreateContact.Name = "btnCreateContact";
        btnCreateContact.Size = new Size(52, 51);
        btnCreateContact.Text = "Kontakt";
        btnCreateContact.TextImageRelation = TextImageRelation.ImageAboveText;
        btnCreateContact.ToolTipText = "Kontakt aus Signatur erstellen (markierter Text wird bevorzugt)";
        btnCreateContact.Click += btnCreateContact_Click;
        //
        // btnSalutation
        //
        btnSalutation.ImageScaling = ToolStripItemImageScaling.None;
        btnSalutation.Name = "btnSalutation";
        btnSalutation.Size = new Size(52, 51);
        btnSalutation.Text = "Anrede";
        btnSalutation.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSalutation.ToolTipText = "Standardanrede generieren: Du oder Sie aus dem Mailverlauf erkennen, anzeigen, ändern und speichern";
        btnSalutation.Click += btnSalutation_Click;
        //
        // sepTool4
        //
        sepTool4.Name = "sepTool4";
        sepTool4.Size = new Size(6, 54);
        //
        // btnCommands
        //
        btnCommands.ImageScaling = ToolStripItemImageScaling.None;
        btnCommands.Name = "btnCommands";
        btnCommands.Size = new Size(62, 51);
        btnCommands.Text = "Befehle";
        btnCommands.TextImageRelation = TextImageRelation.ImageAboveText;
        btnCommands.ToolTipText = "Externe Befehle für diese Nachricht ausführen";
        btnCommands.DropDownOpening += btnCommands_DropDownOpening;
        //
        // readingPane
        //
        readingPane.BackColor = Color.White;
        readingPane.Dock = DockStyle.Fill;
        readingPane.Location = new Point(0, 58);
        readingPane.Name = "readingPane";
        readingPane.Size = new Size(900, 622);
        readingPane.TabIndex = 1;
        readingPane.CalendarInvitationClicked += readingPane_CalendarInvitationClicked;
        readingPane.CreateContactClicked += readingPane_CreateContactClicked;
        readingPane.QuoteClicked += readingPane_QuoteClicked;
        readingPane.SalutationClicked += readingPane_SalutationClicked;
        readingPane.ContactRequested += readingPane_ContactRequested;
        readingPane.AlwaysLoadImagesClicked += readingPane_AlwaysLoadImagesClicked;
        //
        // MessageWindow
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        ClientSize = new Size(900, 680);
        Controls.Add(readingPane);
        Controls.Add(toolStrip);
        KeyPreview = true;
        MinimumSize = new Size(500, 400);
        Name = "MessageWindow";
        StartPosition = FormStartPosition.WindowsDefaultLocation;
        Text = "Nachricht";
        KeyDown += MessageWindow_KeyDown;
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
