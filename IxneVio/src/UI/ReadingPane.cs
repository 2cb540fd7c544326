/*
 * Renders one message at a time. ShowMessageAsync fills the header from the list item, fetches the
 * MIME message and passes it to ShowLoaded, which fills in the header, HTML body, notices,
 * attachments and phone numbers. The body goes through ShowHtml into a lazily started WebView2,
 * which navigates to a numbered URI served from memory and blocks other requests by
 * MessageView.Decide. Async steps check a version, a token or the shown id before touching
 * controls, and user commands leave the pane as events.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using MimeKit;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Der Lesebereich. Er zeigt Kopf, Text und Anlagen einer Nachricht in WebView2. Skripte der Mail laufen nie
/// (<see cref="MessageView.ContentPolicy"/>); Bilder aus dem Internet werden erst auf "Anzeigen" geladen, es sei
/// denn der Absender wurde freigegeben. Ohne WebView2-Runtime zeigt er den Text der Nachricht.
/// </summary>
public class ReadingPane : UserControl, ITextFindTarget
{
    /// <summary>Farben für die Avatare.</summary>
    private static readonly Color[] AvatarColors =
    [
        Color.FromArgb(0, 120, 110), Color.FromArgb(142, 92, 200), Color.FromArgb(214, 96, 48),
        Color.FromArgb(47, 128, 237), Color.FromArgb(76, 150, 80), Color.FromArgb(190, 60, 110),
    ];

    /// <summary>
    /// Shared by every pane in the process. A failed or cancelled creation is replaced on the next
    /// call to Environment.
    /// </summary>
    private static Task<CoreWebView2Environment>? s_environment;

    private ProfileSession? _session;
    /// <summary>
    /// Token source of the newest ShowMessageAsync call; cancelling it tells an older fetch not to
    /// show its result.
    /// </summary>
    private CancellationTokenSource? _loading;
    /// <summary>
    /// Null until the MIME content has arrived, while _shown is set at once from the list item.
    /// </summary>
    private MimeMessage? _message;
    private MailItem? _shown;
    /// <summary>
    /// Null means not loaded yet. Initialize resets it, so a new profile loads its own addresses.
    /// </summary>
    private HashSet<string>? _ownAddresses;
    private MessageHeader? _header;
    /// <summary>
    /// Last HTML passed to ShowHtml, kept so the message can be rendered again with images allowed.
    /// </summary>
    private string _html = string.Empty;
    /// <summary>
    /// The same HTML with the content policy applied; Browser_WebResourceRequested serves it for
    /// the message URI.
    /// </summary>
    private string _document = string.Empty;
    /// <summary>
    /// Decides both the content policy of the document and whether image requests are let through.
    /// </summary>
    private bool _allowExternal;
    private string? _invitationIcs;
    /// <summary>
    /// Counts ShowHtml calls; a render that finishes after a newer call sees a different number and
    /// stops.
    /// </summary>
    private int _renderVersion;
    /// <summary>
    /// Numbers the message URI; only the URI with the current number loads without being
    /// redirected.
    /// </summary>
    private int _navigation;
    /// <summary>
    /// Counts person card requests, so a slow contact lookup does not open a card the user has
    /// since replaced or closed.
    /// </summary>
    private int _cardVersion;
    /// <summary>
    /// The phone hit whose link was clicked last; the phone menu actions read it.
    /// </summary>
    private PhoneHit? _contextPhone;

    private WebView2? _web;
    /// <summary>
    /// Caches the single start attempt, so renders that overlap all await the same task.
    /// </summary>
    private Task<bool>? _browserStart;
    /// <summary>
    /// Once set, no further WebView2 start is tried for this pane, and bodies stay in the text box.
    /// </summary>
    private bool _browserFailed;

    private readonly Label _empty;
    private readonly Panel _panel;
    private readonly ToolStrip _actions;
    private readonly ToolStripMenuItem _mnuQuote;
    private readonly ToolStripMenuItem _mnuPrint;
    private readonly ToolStripButton _btnReply;
    private readonly ToolStripButton _btnReplyAll;
    private readonly ToolStripButton _btnForward;
    private readonly Label _subject;
    private readonly Panel _avatar;
    private readonly Label _date;
    private readonly TextBox _from;
    private readonly TextBox _to;
    private readonly TextBox _cc;
    private readonly TextBox _bcc;
    private readonly Label _replied;
    private readonly FlowLayoutPanel _info;
    private readonly Label _infoText;
    private readonly LinkLabel _invitationLink;
    private readonly FlowLayoutPanel _invitationPanel;
    private readonly FlowLayoutPanel _imagesPanel;
    private readonly LinkLabel _trustSender;
    private readonly FlowLayoutPanel _phones;
    private readonly ContextMenuStrip _phoneMenu;
    private readonly FlowLayoutPanel _attachments;
    private readonly Label _reactions;
    private readonly Panel _bodyHost;
    private readonly TextBox _plain;
    private readonly PersonCard _card;
    private readonly ToolTip _toolTip = new();

    public ReadingPane()
    {
        BackColor = Color.White;
        _empty = new Label
        {
            Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.Gray,
            Text = L.T("Wählen Sie ein Element aus, um es zu lesen."),
        };
        _panel = new Panel { Dock = DockStyle.Fill, Visible = false, Padding = new Padding(12, 6, 12, 6) };

        // ----- Aktionen -----
        _actions = new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden, BackColor = Color.White, Anchor = AnchorStyles.Right | AnchorStyles.Top };
        // The action buttons only raise events; the hosting form replies, forwards and so on.
        _btnReply = ActionButton(L.T("Antworten"), AppIcon.Reply, (_, _) => ReplyClicked?.Invoke(this, EventArgs.Empty));
        _btnReplyAll = ActionButton(L.T("Allen antworten"), AppIcon.ReplyAll, (_, _) => ReplyAllClicked?.Invoke(this, EventArgs.Empty));
        _btnForward = ActionButton(L.T("Weiterleiten"), AppIcon.Forward, (_, _) => ForwardClicked?.Invoke(this, EventArgs.Empty));
        var react = new ToolStripDropDownButton(L.T("Reagieren")) { ToolTipText = L.T("Mit einem Emoji reagieren") };
        // One menu item per emoji. Each lambda captures its own loop variable and passes that
        // emoji to ReactClicked.
        foreach (var emoji in ReactionLogic.Emojis)
            react.DropDownItems.Add(new ToolStripMenuItem(emoji, null, (_, _) => ReactClicked?.Invoke(this, emoji)));
        var followUp = new ToolStripDropDownButton(L.T("Wiedervorlage"), AppIcons.Small(AppIcon.Flag));
        followUp.DropDownItems.AddRange(new ToolStripItem[]
        {
            new ToolStripMenuItem(L.T("Heute"), null, (_, _) => FollowUpClicked?.Invoke(this, FollowUp.Today)),
            new ToolStripMenuItem(L.T("Morgen"), null, (_, _) => FollowUpClicked?.Invoke(this, FollowUp.Tomorrow)),
            new ToolStripMenuItem(L.T("Diese Woche"), null, (_, _) => FollowUpClicked?.Invoke(this, FollowUp.ThisWeek)),
            new ToolStripMenuItem(L.T("Nächste Woche"), null, (_, _) => FollowUpClicked?.Invoke(this, FollowUp.NextWeek)),
            new ToolStripMenuItem(L.T("Ohne Datum"), null, (_, _) => FollowUpClicked?.Invoke(this, FollowUp.NoDate)),
            new ToolStripMenuItem(L.T("An einem Tag…"), null, (_, _) => FollowUpDateClicked?.Invoke(this, EventArgs.Empty)),
        });
        var task = ActionButton(L.T("Aufgabe"), AppIcon.Tasks, (_, _) => TaskFromMailClicked?.Invoke(this, EventArgs.Empty));
        task.ToolTipText = L.T("Aufgabe aus der Nachricht erstellen");
        var more = new ToolStripDropDownButton(L.T("Mehr")) { ToolTipText = L.T("Weitere Aktionen") };
        // The selection is read when the item is clicked, not when the menu opens.
        _mnuQuote = new ToolStripMenuItem(L.T("In Antwort zitieren"), null, async (_, _) => await QuoteSelectionAsync())
        {
            ToolTipText = L.T("Markierten Text als Zitat in die Antwort übernehmen, darunter die eigene Antwort schreiben"),
        };
        _mnuPrint = new ToolStripMenuItem(L.T("Drucken…"), AppIcons.Small(AppIcon.Print), (_, _) => Print());
        more.DropDownItems.AddRange(new ToolStripItem[]
        {
            _mnuQuote,
            _mnuPrint,
            new ToolStripMenuItem(L.T("Als Datei speichern (.eml)…"), AppIcons.Small(AppIcon.Save), (_, _) => SaveAsEml()),
            new ToolStripMenuItem(L.T("Nachrichtenquelle anzeigen"), null, (_, _) => ShowSource()),
            new ToolStripSeparator(),
            new ToolStripMenuItem(L.T("Kontakt aus Signatur erstellen…"), AppIcons.Small(AppIcon.Person), (_, _) => CreateContact())
            {
                ToolTipText = L.T("Markierter Text wird bevorzugt, sonst wird die Signatur gesucht"),
            },
            new ToolStripMenuItem(L.T("Standardanrede generieren…"), AppIcons.Small(AppIcon.Edit), (_, _) => SalutationClicked?.Invoke(this, EventArgs.Empty))
            {
                ToolTipText = L.T("Du oder Sie aus dem Mailverlauf erkennen, Anrede anzeigen, ändern und speichern"),
            },
        });
        _actions.Items.AddRange(new ToolStripItem[] { _btnReply, _btnReplyAll, _btnForward, react, followUp, task, more });

        // ----- Kopf -----
        _subject = new Label { AutoSize = true, Font = new Font("Segoe UI", 13F, FontStyle.Bold), Margin = new Padding(0, 2, 0, 4) };
        // Painted in Avatar_Paint from the current header; double-clicking it opens the person
        // card for the sender.
        _avatar = new Panel { Size = new Size(40, 40), Margin = new Padding(0, 2, 10, 2), Cursor = Cursors.Hand };
        _avatar.Paint += Avatar_Paint;
        _avatar.DoubleClick += (_, _) => ShowPersonCard(_header?.Sender);
        _date = new Label { AutoSize = true, Dock = DockStyle.Right, ForeColor = Color.DimGray };
        _from = Line(bold: true);
        _to = Line();
        _cc = Line();
        _bcc = Line();
        var lines = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Fill, Margin = Padding.Empty };
        lines.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        _from.Dock = DockStyle.Fill;
        // The from line and the date share one row: the date docks right, and the from box fills
        // what is left.
        var fromRow = new Panel { Height = _from.Height + 2, Dock = DockStyle.Top, Margin = Padding.Empty };
        fromRow.Controls.Add(_from);
        fromRow.Controls.Add(_date);
        foreach (var line in new Control[] { fromRow, _to, _cc, _bcc })
        {
            line.Dock = DockStyle.Top;
            lines.Controls.Add(line);
        }
        var head = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top, Margin = Padding.Empty };
        head.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        head.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        head.Controls.Add(_avatar, 0, 0);
        head.Controls.Add(lines, 1, 0);
        _replied = new Label { AutoSize = true, ForeColor = Color.DimGray, Visible = false, Margin = new Padding(0, 4, 0, 0) };

        // ----- Hinweise: Einladung, Bilder -----
        _infoText = new Label { AutoSize = true, Margin = new Padding(0, 2, 0, 2) };
        _invitationLink = new LinkLabel { AutoSize = true, Visible = false };
        // Calendar messages that are not requests get only this link; it passes no response, as
        // does the calendar link on the request panel.
        _invitationLink.LinkClicked += (_, _) => InvitationClicked(null);
        _invitationPanel = Flow();
        _invitationPanel.Dock = DockStyle.None;
        _invitationPanel.Controls.Add(new Label { AutoSize = true, Text = L.T("Diese Nachricht enthält eine Termineinladung.") });
        _invitationPanel.Controls.Add(Link(L.T("Annehmen"), () => InvitationClicked(AttendeeResponse.Accepted)));
        _invitationPanel.Controls.Add(Link(L.T("Mit Vorbehalt"), () => InvitationClicked(AttendeeResponse.Tentative)));
        _invitationPanel.Controls.Add(Link(L.T("Ablehnen"), () => InvitationClicked(AttendeeResponse.Declined)));
        _invitationPanel.Controls.Add(Link(L.T("Im Kalender anzeigen"), () => InvitationClicked(null)));
        _imagesPanel = Flow();
        _imagesPanel.Dock = DockStyle.None;
        _imagesPanel.Controls.Add(Link(L.T("Anzeigen"), LoadExternalImages));
        // The sender's address is read when the link is clicked, so it belongs to the message on
        // screen at that moment.
        _trustSender = Link(L.T("Von diesem Absender immer laden"), () => TrustImages(SenderAddress()));
        _imagesPanel.Controls.Add(_trustSender);
        _imagesPanel.Controls.Add(Link(L.T("Immer laden"), () => TrustImages(null)));
        _info = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Dock = DockStyle.Top, Visible = false,
            BackColor = Color.FromArgb(240, 240, 240), Padding = new Padding(8, 4, 8, 4), Margin = new Padding(0, 4, 0, 0),
        };
        _info.Controls.AddRange(new Control[] { _infoText, _invitationLink, _invitationPanel, _imagesPanel });

        // ----- Telefonnummern, Anlagen -----
        _phones = new FlowLayoutPanel
        {
            Name = "panelPhones", FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Top,
            WrapContents = false, Visible = false, BackColor = Color.FromArgb(230, 242, 241), Margin = new Padding(0, 4, 0, 0),
        };
        _phoneMenu = new ContextMenuStrip();
        // Dial and copy both use the number as formatted by PhoneNumbers.Display.
        _phoneMenu.Items.Add(L.T("Anrufen"), null, (_, _) =>
        {
            if (_contextPhone is not null) Open("tel:" + PhoneNumbers.Display(_contextPhone.Number));
        });
        _phoneMenu.Items.Add(L.T("Nummer kopieren"), null, (_, _) =>
        {
            if (_contextPhone is not null) Clipboard.SetText(PhoneNumbers.Display(_contextPhone.Number));
        });
        _phoneMenu.Items.Add(L.T("Namen kopieren"), null, (_, _) =>
        {
            // Copying the name does nothing for hits without a name.
            if (_contextPhone is { Name.Length: > 0 }) Clipboard.SetText(_contextPhone.Name);
        });
        _attachments = Flow();
        _attachments.Visible = false;

        var top = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Top };
        top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // Rows are added top-down: actions, subject, header, replied line, notices, phone numbers,
        // attachments.
        foreach (var control in new Control[] { _actions, _subject, head, _replied, _info, _phones, _attachments })
            top.Controls.Add(control);

        _reactions = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 28, Visible = false, Font = new Font("Segoe UI", 11F), BackColor = Color.FromArgb(240, 240, 240), TextAlign = ContentAlignment.MiddleLeft };
        _plain = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None, BackColor = Color.White };
        _bodyHost = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0, 6, 0, 0) };
        _bodyHost.Controls.Add(_plain);

        _card = new PersonCard { Dock = DockStyle.Right, Width = 440, Visible = false };
        // Sending mail from the card needs the application context; without it the click does
        // nothing.
        _card.SendMailClicked += async (_, person) =>
        {
            if (IxneVioAppContext.Current is { } app) await app.Compose.NewMessageAsync(FindForm() ?? (IWin32Window)this, [person]);
        };
        _card.ContactClicked += (_, person) => ContactRequested?.Invoke(this, person);
        _card.SalutationClicked += async (_, person) =>
        {
            // The salutation editor opens only when a profile is set.
            if (_session is not null) await SalutationDialog.EditAsync(FindForm(), _session, person.Address, person.Name);
        };
        _card.CardClosed += (_, _) => HidePersonCard();

        // Docking runs from the last added control to the first: top, bottom and card before the body.
        _panel.Controls.Add(_bodyHost);
        _panel.Controls.Add(_card);
        _panel.Controls.Add(_reactions);
        _panel.Controls.Add(top);
        Controls.Add(_panel);
        Controls.Add(_empty);
        RefreshAttachmentTips();
    }

    // ----- Ereignisse --------------------------------------------------------------------------

    public event EventHandler? ReplyClicked;
    public event EventHandler? ReplyAllClicked;
    public event EventHandler? ForwardClicked;
    /// <summary>Reaktion mit dem gewählten Emoji.</summary>
    public event EventHandler<string>? ReactClicked;
    public event EventHandler<FollowUp>? FollowUpClicked;
    /// <summary>Wiedervorlage an einem zu wählenden Tag.</summary>
    public event EventHandler? FollowUpDateClicked;
    public event EventHandler? TaskFromMailClicked;
    public event EventHandler<CalendarInvitationEventArgs>? CalendarInvitationClicked;
    /// <summary>Kontakt aus der Signatur erstellen; das Argument ist der markierte Text (leer ohne Markierung).</summary>
    public event EventHandler<string>? CreateContactClicked;
    /// <summary>Zitieren von Text, den der Nutzer zuvor markiert hat; die Antwort übernimmt ihn.</summary>
    public event EventHandler<string>? QuoteClicked;
    public event EventHandler? SalutationClicked;
    /// <summary>Auf der Kontaktkarte wurde der Kontakt angefordert.</summary>
    public event EventHandler<AddressInfo>? ContactRequested;
    /// <summary>Bilder künftig immer laden: vom Absender (Adresse) oder von allen (<c>null</c>).</summary>
    public event EventHandler<string?>? AlwaysLoadImagesClicked;

    // ----- Zustand -----------------------------------------------------------------------------

    public AppOptions Options { get; set; } = new();

    /// <summary>Ob die Aktionszeile sichtbar ist.</summary>
    public bool ShowActions { get => _actions.Visible; set => _actions.Visible = value; }

    /// <summary>Das gerade angezeigte Element.</summary>
    public MailItem? Item => _shown;

    /// <summary>Die gerade angezeigte Nachricht.</summary>
    public MimeMessage? Message => _message;

    /// <summary>
    /// Throws before Initialize. Every caller here reads it inside a try block, so the error is
    /// logged or shown in the body.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException("Kein Profil geöffnet.");

    /// <summary>
    /// Dialogs are owned by the hosting form, or by the pane itself when it is not on a form.
    /// </summary>
    private IWin32Window Owner => FindForm() ?? (IWin32Window)this;

    /// <summary>Profil übernehmen.</summary>
    public void Initialize(ProfileSession session)
    {
        // Clearing the cached addresses makes the next header load the sending addresses of the
        // new profile.
        _session = session;
        _ownAddresses = null;
    }

    /// <summary>Die gemeinsame WebView2-Umgebung des Programms (auch für den HTML-Editor).</summary>
    public static Task<CoreWebView2Environment> Environment()
    {
        // A running or finished task is handed out again, so all panes and the editor share one
        // environment, whose data lives in a WebView2 subfolder of the app-data folder.
        if (s_environment is null || s_environment.IsFaulted || s_environment.IsCanceled)
        {
            var folder = Path.Combine(ProfileManager.AppDataFolder, "WebView2");
            Directory.CreateDirectory(folder);
            s_environment = CoreWebView2Environment.CreateAsync(userDataFolder: folder);
        }
        return s_environment;
    }

    /// <summary>Farbe des Avatars zu einem Namen; dieselbe Person hat überall dieselbe Farbe.</summary>
    public static Color AvatarColor(string? name) => AvatarColors[MessageView.AvatarIndex(name, AvatarColors.Length)];

    /// <summary>Die Tastenkürzel an den Einträgen anzeigen.</summary>
    public void ApplyShortcutLabels()
    {
        // Menu items get the shortcut through KeyChords. Buttons show it in the tooltip: if the
        // map displays "X" for Mail.Reply, the tooltip reads "Antworten (X)".
        KeyChords.Label(_mnuPrint, "Mail.Print");
        KeyChords.Label(_mnuQuote, "Mail.Quote");
        _btnReply.ToolTipText = Shortcut(L.T("Antworten"), "Mail.Reply");
        _btnReplyAll.ToolTipText = Shortcut(L.T("Allen antworten"), "Mail.ReplyAll");
        _btnForward.ToolTipText = Shortcut(L.T("Weiterleiten"), "Mail.Forward");
    }

    private static string Shortcut(string text, string id) =>
        ShortcutMap.Current.Display(id) is { Length: > 0 } keys ? $"{text} ({keys})" : text;

    /// <summary>Die Hinweise der Anlagen nach der Öffnen-Einstellung (Klick oder Doppelklick).</summary>
    public void RefreshAttachmentTips()
    {
        // The option is read on each call, so calling this after a settings change updates the
        // chips already shown.
        var tip = Options.AttachmentOpen == AttachmentOpenMode.SingleClick
            ? L.T("Klick öffnet; Rechtsklick für weitere Befehle")
            : L.T("Doppelklick öffnet; Rechtsklick für weitere Befehle");
        foreach (Control chip in _attachments.Controls)
            _toolTip.SetToolTip(chip, tip);
    }

    // ----- Anzeigen ----------------------------------------------------------------------------

    /// <summary>Anzeige leeren.</summary>
    public void Clear()
    {
        // Cancelling keeps a fetch that is still running from showing its result; HidePersonCard
        // also makes a pending card lookup drop its result.
        _loading?.Cancel();
        _shown = null;
        _message = null;
        HidePersonCard();
        _phones.Visible = false;
        _panel.Visible = false;
        _empty.Visible = true;
    }

    /// <summary>Ein Element anzeigen: Kopfzeile aus der Liste, der Inhalt wird vom Server geholt, wenn er fehlt.</summary>
    public async Task ShowMessageAsync(MailItem item)
    {
        // A new load cancels the previous one; _loading always holds the newest request.
        _loading?.Cancel();
        var cts = new CancellationTokenSource();
        _loading = cts;

        // The card stays open when the same item is shown again, for instance after the list
        // refreshes.
        if (_shown?.Id != item.Id) HidePersonCard();
        _shown = item;
        _message = null;
        // The header is drawn first from the list item alone; ShowLoaded draws it again with the
        // full message.
        ShowHeader(item, null);
        // The loading notice appears only when the body still has to come from the server;
        // otherwise the body stays blank until the message arrives.
        ShowBodyText(item.BodyAvailable ? string.Empty : L.T("Die Nachricht wird vom Server geladen…"));
        _attachments.Visible = false;
        _info.Visible = false;
        _empty.Visible = false;
        _panel.Visible = true;
        // Not awaited. Each lookup checks the shown id before showing its result.
        _ = ShowRepliedAsync(item);
        _ = ShowReactionsAsync(item);
        // Hits stored on the item appear at once; ShowPhoneNumbersAsync may replace them once the
        // message is loaded.
        ShowPhoneHits(item.PhoneHits);

        MimeMessage? message;
        try { message = await Session.Mail.LoadMessageAsync(item, cts.Token); }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            // The error text replaces the body only if no newer request has taken over.
            if (!cts.IsCancellationRequested) ShowBodyText(ex.Message);
            return;
        }
        // A slow fetch must not overwrite a message that was selected later.
        if (cts.IsCancellationRequested || _shown?.Id != item.Id) return;
        if (message is null)
        {
            // With no message returned, the preview text from the list stands in for the body.
            ShowBodyText(item.Preview);
            return;
        }
        ShowLoaded(item, message);
    }

    /// <summary>Eine Nachricht ohne Konto anzeigen, etwa aus einer .eml-Datei.</summary>
    public void ShowStandalone(MimeMessage message)
    {
        // A MailItem is built from the message so the header and the commands can work as usual.
        // The replied, reaction and phone lines are hidden, not looked up.
        var item = new MailItem();
        MessageMapper.Apply(item, message, true);
        // Cancelling the pending load keeps an earlier ShowMessageAsync from replacing this
        // message.
        _loading?.Cancel();
        HidePersonCard();
        _shown = item;
        _replied.Visible = false;
        _reactions.Visible = false;
        _phones.Visible = false;
        _empty.Visible = false;
        _panel.Visible = true;
        ShowLoaded(item, message);
    }

    /// <summary>Das angezeigte Element aktualisieren, ohne den Inhalt neu zu laden.</summary>
    public void UpdateItem(MailItem item)
    {
        // Ignored unless the item has the id on screen. Only the replied and reaction lines are
        // refreshed; header and body stay as they are.
        if (_shown?.Id != item.Id) return;
        _shown = item;
        _ = ShowRepliedAsync(item);
        _ = ShowReactionsAsync(item);
    }

    private void ShowLoaded(MailItem item, MimeMessage message)
    {
        _message = message;
        ShowHeader(item, message);
        // Read before ShowHtml: the content policy of the document depends on it.
        _allowExternal = Options.LoadExternalImages(SenderAddress());
        ShowHtml(MessageRenderer.Document(message));
        // All notices start hidden; below, at most one of the invitation and image notices is
        // turned on.
        _imagesPanel.Visible = false;
        _invitationLink.Visible = false;
        _invitationPanel.Visible = false;
        _infoText.Visible = true;
        _info.Visible = false;

        // An invitation takes precedence: a calendar message never shows the image notice, even
        // with blocked images.
        _invitationIcs = MessageView.InvitationIcs(message);
        if (_invitationIcs is not null)
        {
            // Invitations get answer links, other calendar messages one link.
            _infoText.Visible = false;
            if (InvitationMessages.KindOf(_invitationIcs) == InvitationKind.Request)
                _invitationPanel.Visible = true;
            else
            {
                _invitationLink.Text = InvitationMessages.BannerText(_invitationIcs);
                _invitationLink.Visible = true;
            }
            _info.Visible = true;
        }
        else if (!_allowExternal && MessageRenderer.HasExternalImages(_html))
        {
            _infoText.Text = L.T("Zum Schutz Ihrer Privatsphäre wurden Bilder aus dem Internet nicht geladen.");
            // The per-sender link appears only when a sender address is known from the message or
            // the list item.
            _trustSender.Visible = SenderAddress() is not null;
            _imagesPanel.Visible = true;
            _info.Visible = true;
        }
        ShowAttachments(message);
        // Not awaited. The lookup compares the message object afterwards to drop results for a
        // message no longer shown.
        _ = ShowPhoneNumbersAsync(item, message);
    }

    private void ShowHeader(MailItem item, MimeMessage? message)
    {
        var header = MessageView.Header(item, message, _ownAddresses);
        _header = header;
        _subject.Text = header.Subject;
        _from.Text = header.From;
        _to.Text = header.Recipients;
        _cc.Text = header.Cc;
        _cc.Visible = header.Cc.Length > 0;
        _bcc.Text = header.Bcc;
        _bcc.Visible = header.Bcc.Length > 0;
        _date.Text = header.Date;
        // Invalidate repaints the avatar with the new header's name and initials.
        _avatar.Invalidate();
        // Own addresses are loaded once per profile; the header is drawn again when they arrive.
        if (_ownAddresses is null) _ = LoadOwnAddressesAsync(item, message);
    }

    /// <summary>
    /// On failure the field stays null, so the next header tries again.
    /// </summary>
    private async Task LoadOwnAddressesAsync(MailItem item, MimeMessage? message)
    {
        if (_session is null) return;
        try
        {
            _ownAddresses = ComposeLogic.OwnAddresses(await _session.Accounts.GetSendingAccountsAsync());
        }
        catch (Exception ex)
        {
            Log.Error("Eigene Adressen laden", ex);
            return;
        }
        // The header is drawn again only if the same item is still shown.
        if (_shown?.Id == item.Id) ShowHeader(item, message);
    }

    /// <summary>
    /// Fills a circle one pixel inside the panel, so a 40 × 40 panel gets a 39 × 39 ellipse that is
    /// not clipped, then centres the initials on it in white.
    /// </summary>
    private void Avatar_Paint(object? sender, PaintEventArgs e)
    {
        var name = _header?.AvatarName;
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using (var brush = new SolidBrush(AvatarColor(name)))
            e.Graphics.FillEllipse(brush, 0, 0, _avatar.Width - 1, _avatar.Height - 1);
        using var font = new Font("Segoe UI", 11F, FontStyle.Bold);
        TextRenderer.DrawText(e.Graphics, MessageView.Initials(name), font, _avatar.ClientRectangle, Color.White,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }

    private async Task ShowRepliedAsync(MailItem item)
    {
        // Hidden first, so a previous message's line never stays; only answered or forwarded items
        // query the dates.
        _replied.Visible = false;
        if (!item.IsAnswered && !item.IsForwarded) return;
        DateTime? answered = null, forwarded = null;
        // A failed query leaves both dates null, and RepliedText still decides from the item
        // alone.
        try { (answered, forwarded) = await Session.Mail.RepliedAtAsync(item); }
        catch (Exception ex) { Log.Error("Antwortzeitpunkt ermitteln", ex); }
        if (_shown?.Id != item.Id || MessageView.RepliedText(item, answered, forwarded) is not { } reply) return;
        // The arrow marks forwarding and the hooked arrow a reply.
        _replied.Text = (reply.Forwarded ? "➜ " : "↩ ") + reply.Text;
        _replied.Visible = true;
    }

    private async Task ShowReactionsAsync(MailItem item)
    {
        // Hidden first; a null summary or a newer item leaves it hidden.
        _reactions.Visible = false;
        string? text = null;
        try { text = ReactionLogic.SummaryText(await ReactionLogic.ReactionsOfAsync(Session, item)); }
        catch (Exception ex) { Log.Error("Reaktionen ermitteln", ex); }
        if (_shown?.Id != item.Id || text is null) return;
        _reactions.Text = text;
        _reactions.Visible = true;
    }

    // ----- Inhalt (WebView2) -------------------------------------------------------------------

    private void ShowBodyText(string text) =>
        ShowHtml("<html><body style=\"font-family:'Segoe UI',sans-serif;color:#687072;margin:14px 18px\">" + HtmlUtil.Encode(text) + "</body></html>");

    private void ShowHtml(string html)
    {
        _html = html;
        // Each call takes a new version, and the async part drops its result if a later call
        // happened meanwhile.
        _ = ShowHtmlAsync(html, ++_renderVersion);
    }

    private async Task ShowHtmlAsync(string html, int version)
    {
        var ready = await EnsureBrowserAsync();
        // A newer document was shown while the browser started.
        if (version != _renderVersion) return;
        if (!ready)
        {
            // Text mode: the HTML is converted to text and shown in the read-only box.
            _plain.Text = HtmlUtil.ToText(html);
            return;
        }
        // Stored for Browser_WebResourceRequested, which serves it when the browser requests the
        // navigation URI.
        _document = MessageView.WithContentPolicy(html, _allowExternal);
        // The URI carries the navigation counter, and NavigationStarting lets only the latest
        // number load without interference.
        _web!.CoreWebView2.Navigate(MessageView.MessageUri(++_navigation));
    }

    private Task<bool> EnsureBrowserAsync()
    {
        // After a failure the pane stays in text mode; otherwise every caller awaits the same
        // start task.
        if (_browserFailed) return Task.FromResult(false);
        return _browserStart ??= StartBrowserAsync();
    }

    private async Task<bool> StartBrowserAsync()
    {
        try
        {
            // The control is created and placed over the text box before initialisation; on
            // failure the catch removes it again.
            var web = new WebView2 { Dock = DockStyle.Fill, DefaultBackgroundColor = Color.White };
            _bodyHost.Controls.Add(web);
            web.BringToFront();
            await web.EnsureCoreWebView2Async(await Environment());
            var core = web.CoreWebView2;
            // The mail's scripts never run; the find script is injected by the host and runs anyway.
            core.Settings.IsScriptEnabled = false;
            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            core.Settings.AreDefaultScriptDialogsEnabled = false;
            core.Settings.IsZoomControlEnabled = true;
            // Matching every URI in every context routes each request of the page through
            // Browser_WebResourceRequested.
            core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += Browser_WebResourceRequested;
            core.NavigationStarting += Browser_NavigationStarting;
            // Links that would open a new window never do; they go through OpenLinkAsync like
            // other links.
            core.NewWindowRequested += (_, e) =>
            {
                e.Handled = true;
                _ = OpenLinkAsync(e.Uri);
            };
            // _web is set only after the core is configured, so code that checks _web never sees a
            // half-set-up browser.
            _web = web;
            _plain.Visible = false;
            return true;
        }
        catch (Exception ex)
        {
            // Without the WebView2 runtime the text of the message is shown.
            Log.Error("WebView2 für den Lesebereich", ex);
            _browserFailed = true;
            // Removes the half-created control, so the text box underneath is visible again.
            foreach (var web in _bodyHost.Controls.OfType<WebView2>().ToList())
            {
                _bodyHost.Controls.Remove(web);
                web.Dispose();
            }
            return false;
        }
    }

    private void Browser_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        var environment = _web!.CoreWebView2.Environment;
        // ServeMessage answers with _document as UTF-8 and MessageView's headers, and Block
        // answers 403 with no body. Any other decision leaves Response unset, and the request goes
        // through as usual.
        switch (MessageView.Decide(e.Request.Uri, KindOf(e.ResourceContext), _allowExternal))
        {
            case WebResourceDecision.ServeMessage:
                e.Response = environment.CreateWebResourceResponse(
                    new MemoryStream(Encoding.UTF8.GetBytes(_document)), 200, "OK", MessageView.ResponseHeaders);
                break;
            case WebResourceDecision.Block:
                e.Response = environment.CreateWebResourceResponse(null, 403, "Blocked", string.Empty);
                break;
        }
    }

    /// <summary>
    /// Maps the WebView2 contexts onto the app's own kinds; any context not listed becomes Other.
    /// </summary>
    private static WebResourceKind KindOf(CoreWebView2WebResourceContext context) => context switch
    {
        CoreWebView2WebResourceContext.Document => WebResourceKind.Document,
        CoreWebView2WebResourceContext.Image => WebResourceKind.Image,
        CoreWebView2WebResourceContext.Stylesheet => WebResourceKind.Stylesheet,
        CoreWebView2WebResourceContext.Font => WebResourceKind.Font,
        CoreWebView2WebResourceContext.Media => WebResourceKind.Media,
        CoreWebView2WebResourceContext.Script => WebResourceKind.Script,
        CoreWebView2WebResourceContext.Fetch => WebResourceKind.Fetch,
        CoreWebView2WebResourceContext.XmlHttpRequest => WebResourceKind.XmlHttpRequest,
        CoreWebView2WebResourceContext.Websocket => WebResourceKind.WebSocket,
        _ => WebResourceKind.Other,
    };

    /// <summary>
    /// Der Browser zeigt nur die eigene Nachricht und Anker darin; alle anderen Adressen werden abgebrochen und
    /// außerhalb geöffnet (mailto: als neue Nachricht).
    /// </summary>
    private void Browser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        var uri = e.Uri;
        // The current message document loads normally.
        if (uri == MessageView.MessageUri(_navigation)) return;
        if (MessageView.AnchorOf(uri) is { } anchor)
        {
            e.Cancel = true;
            _ = _web!.CoreWebView2.ExecuteScriptAsync(MessageView.ScrollToAnchorScript(anchor));
            return;
        }
        // Stay lets the browser follow the address itself; everything else is cancelled and handed
        // to OpenLinkAsync.
        if (MessageView.LinkActionOf(uri) == LinkAction.Stay) return;
        e.Cancel = true;
        _ = OpenLinkAsync(uri);
    }

    private async Task OpenLinkAsync(string link)
    {
        // Compose needs the application context; other actions, including Stay, do nothing here.
        switch (MessageView.LinkActionOf(link))
        {
            case LinkAction.Compose:
                if (IxneVioAppContext.Current is { } app) await app.Compose.NewFromMailtoAsync(Owner, link);
                break;
            case LinkAction.OpenExternal:
                ExternalLinks.Open(Owner, link);
                break;
        }
    }

    private void LoadExternalImages()
    {
        // The permission applies to the message on screen; the next one reads it from the options again.
        _allowExternal = true;
        _imagesPanel.Visible = false;
        _info.Visible = false;
        // Rendering _html again applies the content policy with _allowExternal now true.
        ShowHtml(_html);
    }

    private void TrustImages(string? sender)
    {
        // The images load at once; storing the choice is left to the handler of
        // AlwaysLoadImagesClicked.
        LoadExternalImages();
        AlwaysLoadImagesClicked?.Invoke(this, sender);
    }

    private string? SenderAddress()
    {
        // Prefers the first From mailbox of the loaded message, then the list item's address.
        // Empty strings count as missing, so the result is either null or non-empty.
        var address = _message?.From.Mailboxes.FirstOrDefault()?.Address;
        if (!string.IsNullOrEmpty(address)) return address;
        address = _shown?.FromAddress;
        return string.IsNullOrEmpty(address) ? null : address;
    }

    private void InvitationClicked(AttendeeResponse? response)
    {
        // Without an invitation in the shown message, a click does nothing.
        if (_invitationIcs is not null)
            CalendarInvitationClicked?.Invoke(this, new CalendarInvitationEventArgs(_invitationIcs, _shown?.AccountId, response));
    }

    // ----- Befehle -----------------------------------------------------------------------------

    /// <summary>Markierten Text zitieren; ohne Markierung ein Hinweis.</summary>
    public async Task QuoteSelectionAsync()
    {
        if (_shown is null) return;
        // A selection of only whitespace counts as none and shows the hint.
        var selection = (await GetSelectedTextAsync())?.Trim() ?? string.Empty;
        if (selection.Length == 0)
        {
            MessageBox.Show(Owner, L.T("Markieren Sie im Nachrichtentext die Frage, die Sie zitieren möchten."),
                L.T("In Antwort zitieren"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        QuoteClicked?.Invoke(this, selection);
    }

    /// <summary>Kontakt aus der Signatur erstellen; markierter Text wird bevorzugt.</summary>
    public async void CreateContact()
    {
        // async void because menu items call it directly. With nothing selected the event receives
        // an empty string.
        var selection = (await GetSelectedTextAsync())?.Trim() ?? string.Empty;
        CreateContactClicked?.Invoke(this, selection);
    }

    /// <summary>Druckt die angezeigte Nachricht mit dem Druckdialog von WebView2.</summary>
    public void Print()
    {
        if (_shown is null) return;
        // Printing needs the browser; in text mode a message explains that WebView2 is required.
        if (_web?.CoreWebView2 is { } core)
            core.ShowPrintUI();
        else
            MessageBox.Show(Owner, L.T("Drucken ist nur mit der WebView2-Runtime möglich (vollständige HTML-Anzeige)."),
                L.T("Drucken"), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>Speichert die angezeigte Nachricht als .eml-Datei.</summary>
    public void SaveAsEml()
    {
        if (_message is null) return;
        // The file name is the subject, or a fallback word when the subject is blank, passed
        // through FileNames.Sanitize with '_' as the replacement character.
        using var dialog = new SaveFileDialog
        {
            Title = L.T("Nachricht speichern"),
            FileName = FileNames.Sanitize(string.IsNullOrWhiteSpace(_message.Subject) ? L.T("Nachricht") : _message.Subject, '_') + ".eml",
            DefaultExt = "eml",
            Filter = L.T("E-Mail-Nachricht") + " (*.eml)|*.eml",
        };
        if (dialog.ShowDialog(Owner) != DialogResult.OK) return;
        try
        {
            _message.WriteTo(dialog.FileName);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Nachricht speichern"), ex);
        }
    }

    private void ShowSource()
    {
        if (_message is null) return;
        // The raw source is written to a file by AttachmentFiles.WriteSource and opened with the
        // shell's default program.
        try { Open(AttachmentFiles.WriteSource(_message)); }
        catch (Exception ex) { Program.ShowError(L.T("Nachrichtenquelle anzeigen"), ex); }
    }

    /// <summary>
    /// UseShellExecute lets the shell pick the handler, such as the phone app for a tel: link or
    /// the associated program for a file.
    /// </summary>
    private static void Open(string target) => Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });

    // ----- Kontaktkarte ------------------------------------------------------------------------

    private void AddressLine_DoubleClick(object? sender, MouseEventArgs e)
    {
        if (sender is not TextBox line || _header is null) return;
        // The from line always means the sender. For the other lines, the character under the
        // mouse picks the person from the matching list.
        var person = line == _from ? _header.Sender
            : ContactCards.PersonAt(line.Text, line.GetCharIndexFromPosition(e.Location),
                line == _cc ? _header.CcPeople : line == _bcc ? _header.BccPeople : _header.ToPeople);
        // Clearing the selection undoes the word selection that a double-click makes in a text
        // box.
        line.SelectionLength = 0;
        ShowPersonCard(person);
    }

    private async void ShowPersonCard(AddressInfo? person)
    {
        // Entries without an address open no card.
        if (person is null || string.IsNullOrEmpty(person.Address)) return;
        // A newer double-click or HidePersonCard makes this result obsolete.
        var version = ++_cardVersion;
        ContactCardInfo info;
        try
        {
            // Without a session, or when the lookup throws, the card is built from the name and
            // address alone.
            info = _session is null
                ? ContactCards.Build(person.Name, person.Address, null)
                : await ContactCards.LoadAsync(_session, person.Name, person.Address);
        }
        catch (Exception ex)
        {
            Log.Error("Kontakt zur Adresse suchen", ex);
            info = ContactCards.Build(person.Name, person.Address, null);
        }
        // A newer request or HidePersonCard raised the version meanwhile, so this result is
        // dropped.
        if (version != _cardVersion) return;
        _card.ShowInfo(info);
        _card.Visible = true;
        _card.Focus();
    }

    private void HidePersonCard()
    {
        // Raising the version makes a lookup that is still running drop its result.
        _cardVersion++;
        _card.Visible = false;
    }

    // ----- Telefonnummern ----------------------------------------------------------------------

    private async Task ShowPhoneNumbersAsync(MailItem item, MimeMessage message)
    {
        if (_session is null) return;
        // The session is captured before Task.Run, so the background work and the store call use
        // the profile active at the start.
        var session = _session;
        List<PhoneHit> hits;
        try
        {
            // Runs on the thread pool, with the plain body or, if there is none, the HTML body
            // converted to text as input.
            hits = await Task.Run(() => PhoneLookup.FindAsync(session, item, message.TextBody ?? HtmlUtil.ToText(message.HtmlBody)));
        }
        catch (Exception ex)
        {
            Log.Error("Namen zu Telefonnummern suchen", ex);
            return;
        }
        // Another message may be shown by now; unchanged hits are neither drawn nor stored again.
        if (!ReferenceEquals(_message, message) || PhoneLookup.SameHits(item.PhoneHits, hits)) return;
        // Stored on the item, so the next ShowMessageAsync for it shows the hits at once.
        item.PhoneHits = hits;
        ShowPhoneHits(hits);
        // Storing errors are only logged; the hits stay on screen.
        try { await PhoneLookup.StoreAsync(session, item.Id, hits); }
        catch (Exception ex) { Log.Error("Namen zu Telefonnummern merken", ex); }
    }

    private void ShowPhoneHits(List<PhoneHit>? hits)
    {
        _phones.Controls.Clear();
        if (hits is null || hits.Count == 0)
        {
            _phones.Visible = false;
            return;
        }
        foreach (var hit in hits)
        {
            // Only the first hit.Text.Length characters form the link, so the name, the extension
            // and the source are plain text after the number.
            var suffix = "  –  " + hit.Name
                         + (hit.Extension.Length > 0 ? " (Durchwahl " + hit.Extension + ")" : string.Empty)
                         + "   · " + hit.Source;
            var link = new LinkLabel { AutoSize = true, Text = hit.Text + suffix, LinkArea = new LinkArea(0, hit.Text.Length), Margin = new Padding(8, 2, 8, 2) };
            link.LinkClicked += (_, _) =>
            {
                // The clicked hit is kept in a field for the menu actions, which run after the
                // menu is shown.
                _contextPhone = hit;
                _phoneMenu.Show(link, new Point(0, link.Height));
            };
            _phones.Controls.Add(link);
        }
        _phones.Visible = true;
    }

    // ----- Anlagen -----------------------------------------------------------------------------

    private void ShowAttachments(MimeMessage message)
    {
        // The list is copied first because disposing a control removes it from the panel's
        // collection.
        foreach (Control old in _attachments.Controls.Cast<Control>().ToList()) old.Dispose();
        foreach (var attachment in MessageMapper.AttachmentsOf(message))
        {
            var name = AttachmentFiles.SafeName(attachment);
            var chip = new Label
            {
                AutoSize = true, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(4, 3, 6, 3), Margin = new Padding(0, 2, 6, 2),
                Text = "      " + name + " (" + AttachmentFiles.FormatSize(AttachmentFiles.SizeOf(attachment)) + ")",
                Image = AppIcons.Small(AppIcon.Attachment), ImageAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Hand,
            };
            var menu = new ContextMenuStrip();
            menu.Items.Add(L.T("Öffnen"), null, (_, _) => OpenAttachment(attachment, name));
            menu.Items.Add(L.T("Kopieren"), null, (_, _) => CopyAttachment(attachment));
            menu.Items.Add(L.T("Speichern unter…"), null, async (_, _) => await SaveAttachmentAsync(attachment, name));
            menu.Items.Add(L.T("Alle Anlagen speichern…"), null, async (_, _) => await SaveAllAttachmentsAsync());
            menu.Items.Add(L.T("Anlagenordner für diese Adresse…"), null, async (_, _) => await ChooseAttachmentFolderAsync());
            menu.Items.Add(L.T("Anlagenordner entfernen"), null, async (_, _) => await ClearAttachmentFolderAsync());
            chip.ContextMenuStrip = menu;
            // Both handlers are attached and each reads the option when it fires, so a changed
            // setting takes effect without rebuilding the chips.
            chip.Click += (_, e) =>
            {
                if (e is MouseEventArgs { Button: MouseButtons.Left } && Options.AttachmentOpen == AttachmentOpenMode.SingleClick)
                    OpenAttachment(attachment, name);
            };
            chip.DoubleClick += (_, _) =>
            {
                if (Options.AttachmentOpen != AttachmentOpenMode.SingleClick) OpenAttachment(attachment, name);
            };
            // The panel shows only when at least one chip was added.
            EnableAttachmentDrag(chip, attachment);
            _attachments.Controls.Add(chip);
        }
        _attachments.Visible = _attachments.Controls.Count > 0;
        RefreshAttachmentTips();
    }

    private void OpenAttachment(MimeEntity attachment, string name)
    {
        // Names flagged by AttachmentFiles.IsDangerous need an explicit Yes, with No as the
        // default button.
        if (AttachmentFiles.IsDangerous(name)
            && MessageBox.Show(Owner, L.T("Die Anlage \"{0}\" kann Programme ausführen und Ihrem Computer schaden. Trotzdem öffnen?", name),
                L.T("Anlage öffnen"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            return;
        // The attachment is written to a temporary file and opened through the shell.
        try { Open(AttachmentFiles.WriteTemp(attachment)); }
        catch (Exception ex) { Program.ShowError(L.T("Anlage öffnen"), ex); }
    }

    /// <summary>Die Anlage als Datei in die Zwischenablage legen.</summary>
    private static void CopyAttachment(MimeEntity attachment)
    {
        // The clipboard holds a file drop list with the temporary file, so pasting into a folder
        // copies the file.
        try { Clipboard.SetFileDropList([AttachmentFiles.WriteTemp(attachment)]); }
        catch (Exception ex) { Program.ShowError(L.T("Anlage kopieren"), ex); }
    }

    /// <summary>Anlage als Datei herausziehen, sobald die Maus mit gedrückter linker Taste bewegt wurde.</summary>
    private static void EnableAttachmentDrag(Control chip, MimeEntity attachment)
    {
        // Holds the drag box, DragSize centred on the press point: with a 4 × 4 size, a press at
        // (10, 10) gives a box starting at (8, 8). The drag starts once the mouse leaves it.
        Rectangle? start = null;
        chip.MouseDown += (_, e) => start = e.Button == MouseButtons.Left
            ? new Rectangle(new Point(e.X - SystemInformation.DragSize.Width / 2, e.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize)
            : null;
        chip.MouseUp += (_, _) => start = null;
        chip.MouseMove += (_, e) =>
        {
            if (start is not { } box || e.Button != MouseButtons.Left || box.Contains(e.Location)) return;
            // Cleared first, so one press starts at most one drag.
            start = null;
            try
            {
                // The temporary file is written only when a drag actually starts, not on every
                // press.
                var data = new DataObject(DataFormats.FileDrop, new[] { AttachmentFiles.WriteTemp(attachment) });
                chip.DoDragDrop(data, DragDropEffects.Copy);
            }
            catch (Exception ex) { Log.Error("Anlage ziehen", ex); }
        };
    }

    private async Task<string?> StartFolderAsync()
    {
        // Null when no item is shown or the lookup fails; callers then start the dialog with an
        // empty directory.
        try { return _shown is null ? null : await Session.AttachmentFolders.FolderForAsync(_shown); }
        catch (Exception ex)
        {
            Log.Error("Anlagenordner", ex);
            return null;
        }
    }

    private async Task SaveAttachmentAsync(MimeEntity attachment, string name)
    {
        // The folder is looked up before the dialog opens, while the same item is still shown.
        using var dialog = new SaveFileDialog { Title = L.T("Anlage speichern"), FileName = name, InitialDirectory = await StartFolderAsync() ?? string.Empty };
        if (dialog.ShowDialog(Owner) != DialogResult.OK) return;
        try
        {
            using var stream = File.Create(dialog.FileName);
            AttachmentFiles.Decode(attachment, stream);
        }
        catch (Exception ex) { Program.ShowError(L.T("Anlage speichern"), ex); }
    }

    private async Task SaveAllAttachmentsAsync()
    {
        // The attachments saved belong to the message shown when the command was chosen.
        var message = _message;
        if (message is null) return;
        // A cancelled dialog or an empty selected path saves nothing.
        using var dialog = new FolderBrowserDialog { Description = L.T("Ordner für die Anlagen wählen"), UseDescriptionForTitle = true, InitialDirectory = await StartFolderAsync() ?? string.Empty };
        if (dialog.ShowDialog(Owner) != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath)) return;
        try { AttachmentFiles.SaveAll(message, dialog.SelectedPath); }
        catch (Exception ex) { Program.ShowError(L.T("Anlagen speichern"), ex); }
    }

    private async Task ChooseAttachmentFolderAsync()
    {
        // The item is captured so every await below works on the same message.
        var shown = _shown;
        if (shown is null) return;
        try
        {
            // Without a partner address there is nothing to attach a folder to.
            if (await Session.AttachmentFolders.PartnerAsync(shown) is not { Length: > 0 } address) return;
            var current = await Session.AttachmentFolders.GetAsync(address);
            using var dialog = new FolderBrowserDialog
            {
                Description = L.T("Ordner für die Anlagen von und an {0} wählen", address),
                UseDescriptionForTitle = true,
                InitialDirectory = current is not null && Directory.Exists(current) ? current : string.Empty,
            };
            if (dialog.ShowDialog(Owner) == DialogResult.OK && dialog.SelectedPath.Length > 0)
                await Session.AttachmentFolders.SetAsync(address, dialog.SelectedPath);
        }
        catch (Exception ex) { Program.ShowError(L.T("Anlagenordner"), ex); }
    }

    private async Task ClearAttachmentFolderAsync()
    {
        // The item is captured so the partner lookup refers to the message shown when the command
        // was chosen.
        var shown = _shown;
        if (shown is null) return;
        try
        {
            // A blank path removes the folder of this partner.
            if (await Session.AttachmentFolders.PartnerAsync(shown) is { Length: > 0 } address)
                await Session.AttachmentFolders.SetAsync(address, string.Empty);
        }
        catch (Exception ex) { Program.ShowError(L.T("Anlagenordner"), ex); }
    }

    // ----- Suchen (FindReplaceDialog) ----------------------------------------------------------

    /// <summary>Im Lesebereich wird nur gesucht, nicht ersetzt.</summary>
    public bool CanReplace => false;

    private async Task<string?> RunFindScriptAsync(string script)
    {
        // Without a browser, or when the script throws, the result is an empty string instead of
        // an exception.
        if (_web?.CoreWebView2 is not { } core) return string.Empty;
        try { return await core.ExecuteScriptAsync(script); }
        catch (Exception ex)
        {
            Log.Info("Suchen im Lesebereich: " + ex.Message);
            return string.Empty;
        }
    }

    public async Task<string?> GetSelectedTextAsync()
    {
        // In text mode the text box's own selection is used.
        if (_web?.CoreWebView2 is null) return _plain.SelectedText;
        var result = await RunFindScriptAsync("window.getSelection().toString()");
        // ExecuteScriptAsync returns JSON, so a selected string arrives quoted and escaped and is
        // decoded here; an empty result or "null" means no selection.
        try { return string.IsNullOrEmpty(result) || result == "null" ? string.Empty : JsonSerializer.Deserialize<string>(result); }
        catch (JsonException) { return string.Empty; }
    }

    /// <summary>
    /// Text mode searches the text box directly; otherwise TextFind's scripts run in the page
    /// through RunFindScriptAsync.
    /// </summary>
    public Task<FindOutcome> FindAsync(FindRequest request, bool backwards) =>
        _web?.CoreWebView2 is null
            ? Task.FromResult(TextFind.Find(_plain, request, backwards))
            : TextFind.FindAsync(RunFindScriptAsync, request, backwards);

    /// <summary>
    /// Replace only moves to the next match, matching CanReplace being false.
    /// </summary>
    Task<FindOutcome> ITextFindTarget.ReplaceAsync(FindRequest request, string replacement) => FindAsync(request, false);

    /// <summary>
    /// Nothing is replaced, so zero is reported.
    /// </summary>
    Task<int> ITextFindTarget.ReplaceAllAsync(FindRequest request, string replacement) => Task.FromResult(0);

    /// <summary>
    /// Only the browser view needs find marks cleared.
    /// </summary>
    public Task ClearFindAsync() => _web?.CoreWebView2 is null ? Task.CompletedTask : TextFind.ClearAsync(RunFindScriptAsync);

    // ----- Bausteine ---------------------------------------------------------------------------

    private static ToolStripButton ActionButton(string text, AppIcon icon, EventHandler click) =>
        new(text, AppIcons.Small(icon), click) { ToolTipText = text, DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };

    private TextBox Line(bool bold = false)
    {
        // Read-only text boxes let the user select and copy addresses; a double-click opens the
        // person card through AddressLine_DoubleClick.
        var line = new TextBox
        {
            ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = Color.White, TabStop = false, Margin = new Padding(0, 1, 0, 1),
            Font = new Font("Segoe UI", 9F, bold ? FontStyle.Bold : FontStyle.Regular),
        };
        line.MouseDoubleClick += AddressLine_DoubleClick;
        _toolTip.SetToolTip(line, L.T("Doppelklick: Kontaktkarte anzeigen"));
        return line;
    }

    /// <summary>
    /// Wraps its contents and docks to the top; callers that nest it in another flow reset the
    /// Dock.
    /// </summary>
    private static FlowLayoutPanel Flow() => new() { AutoSize = true, WrapContents = true, Dock = DockStyle.Top, Margin = Padding.Empty };

    private static LinkLabel Link(string text, Action click)
    {
        // The whole text is one link, and clicking it runs the given action.
        var link = new LinkLabel { AutoSize = true, Text = text, Margin = new Padding(0, 2, 12, 2) };
        link.LinkClicked += (_, _) => click();
        return link;
    }
}
