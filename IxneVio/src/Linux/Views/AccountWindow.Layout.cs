/*
 * Builds the account settings window entirely in code: a fixed-width dialog with six tabs above a
 * row of buttons. Every control that other code may need is created through Named, which sets its
 * Name, registers it in the private name scope and stores it in a field. The scope is attached to
 * the window and completed only after all tab builders have run. InitializeComponent must
 * therefore run before any of these fields is read, since each stays null until its builder
 * assigns it. Small static helpers place controls in grid cells, add style classes, and produce
 * the recurring captions, hints, pages, port boxes and combo boxes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountWindow : Window
{
    /// <summary>
    /// Shared vertical spacing of 3 above and below each input, so rows in the different grids line
    /// up the same way.
    /// </summary>
    private static readonly Thickness FieldMargin = new(0, 3, 0, 3);

    /// <summary>
    /// Both encryption combo boxes get these four entries in this order, so a given selected index
    /// means the same option on the incoming and outgoing side: 0 automatic, 1 SSL/TLS, 2 STARTTLS,
    /// 3 none.
    /// </summary>
    private static readonly string[] SecurityOptions = { "Automatisch", "SSL/TLS", "STARTTLS", "Keine (unverschlüsselt)" };

    /// <summary>
    /// Filled by every Named call, then attached to the window and completed at the end of
    /// InitializeComponent; after completion no further names can be registered.
    /// </summary>
    private readonly NameScope _nameScope = new();

    /// <summary>
    /// Like all control fields below, these are assigned only while InitializeComponent builds the
    /// tabs and stay null before it runs.
    /// </summary>
    private Button TestButton, OkButton, CancelButton, ComposeFontButton, ComposeFontResetButton, AutoDetectButton,
        HarborLoginButton, HarborLogoutButton, DavDetectButton, LoginButton, AdminConsentButton, DiscoverNowButton,
        GoogleLoginButton, GoogleLogoutButton;

    /// <summary>
    /// Link-styled buttons without a target set here; what a click does is decided by handlers
    /// elsewhere in the class.
    /// </summary>
    private HyperlinkButton ConsentWhyLink, EntraHelpLink, GoogleHelpLink;

    private TabControl Tabs;

    /// <summary>
    /// Kept so the tabs can be selected or hidden individually; the TabControl holds them in the
    /// order General, Server, DAV, Microsoft 365, Google, Advanced (indexes 0 to 5).
    /// </summary>
    private TabItem GeneralTab, ServerTab, DavTab, M365Tab, GoogleTab, AdvancedTab;

    private TextBox AccountNameBox, SenderNameBox, EmailBox, ReplyToBox, AliasesBox, InHostBox, UserBox, PasswordBox,
        OutHostBox, SmtpUserBox, SmtpPasswordBox, DavUrlBox, SharedBox, TenantBox, ClientIdBox, GoogleClientIdBox,
        GoogleSecretBox;

    private CheckBox ShowAliasBox, EnabledBox, SmtpAuthBox, SmtpSameBox, DavBox, GoogleMailBox, LeaveOnServerBox,
        RemoveFromServerBox, SaveSentBox, IdleBox, SyncJunkBox, AcceptAllBox;

    /// <summary>
    /// InSecurityBox and OutSecurityBox are filled from SecurityOptions, OfflineBox and
    /// QuickPollBox from literal lists; the signature, line-height and default folder boxes start
    /// empty.
    /// </summary>
    private ComboBox SigNewBox, SigReplyBox, LineHeightBox, DefaultCalendarBox, DefaultContactsBox, InSecurityBox,
        OutSecurityBox, OfflineBox, QuickPollBox;

    private NumericUpDown InPortBox, OutPortBox, IntervalBox, RemoveDaysBox;

    /// <summary>
    /// Captions, group headings, hints and status lines that are named so that their text or
    /// visibility can be changed after construction; purely static labels are created with Caption
    /// and stay unnamed.
    /// </summary>
    private TextBlock SignaturesGroup, ComposeFontSample, DefaultCalendarCaption, DefaultContactsCaption, GeneralHint,
        IncomingGroup, InHostCaption, InPortCaption, InSecurityCaption, PasswordCaption, PasswordHint, HarborStatus,
        OutgoingGroup, SmtpUserCaption, SmtpPasswordCaption, SmtpPasswordHint, DavHint, DavUrlCaption, DavStatus,
        M365Info, LoginStatus, ConsentHint, SharedHint, SharedFound, CustomAppGroup, ClientIdHint, GoogleInfo,
        GoogleStatus, GoogleAppGroup, GoogleClientHint, GoogleMailHint, IntervalUnit, OfflineCaption, OfflineHint,
        RemoveDaysUnit, AcceptAllHint, QuickPollCaption, QuickPollHint;

    /// <summary>
    /// Holds the auto-detect button and the incoming encryption box in one cell, so both can be
    /// shown or hidden together with the caption.
    /// </summary>
    private DockPanel InSecurityPanel;

    /// <summary>
    /// Containers that group several controls, so a whole section can be toggled through a single
    /// IsVisible.
    /// </summary>
    private StackPanel HarborPanel, OutgoingPanel, CustomAppPanel, RemoveFromServerPanel;

    /// <summary>
    /// Sets up the window at 620 wide with the height following the content, adds the hint and page
    /// styles, then builds the button row and the six tabs, and docks them into a root DockPanel.
    /// The button row is added to the root before Tabs on purpose: a DockPanel lets its last child
    /// fill the remaining space, so Tabs takes everything above the bottom-docked row. If the order
    /// were swapped, Tabs would dock left and the button row would fill the window. OK and Cancel
    /// are marked IsDefault and IsCancel, so Enter and Escape trigger them. The name scope is
    /// attached and completed last, after every Named call.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Kontoeinstellungen";
        Width = 620;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("hint"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("DcTextMuted")),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
            }
        });
        Styles.Add(new Style(x => x.OfType<StackPanel>().Class("page"))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(4, 8, 4, 0)),
                new Setter(StackPanel.SpacingProperty, 4d),
            }
        });

        TestButton = Named(new Button { Content = "Verbindung testen", MinWidth = 140 }, "TestButton");
        DockPanel.SetDock(TestButton, Dock.Left);
        OkButton = Named(new Button { Content = "OK", MinWidth = 88, IsDefault = true }, "OkButton");
        OkButton.Classes.Add("accent");
        CancelButton = Named(new Button { Content = "Abbrechen", MinWidth = 88, IsCancel = true }, "CancelButton");

        var buttonRow = new DockPanel { Margin = new Thickness(0, 10, 0, 0) };
        DockPanel.SetDock(buttonRow, Dock.Bottom);
        buttonRow.Children.Add(TestButton);
        buttonRow.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8,
            Children = { OkButton, CancelButton }
        });

        Tabs = Named(new TabControl { MinHeight = 540 }, "Tabs");
        Tabs.Items.Add(BuildGeneralTab());
        Tabs.Items.Add(BuildServerTab());
        Tabs.Items.Add(BuildDavTab());
        Tabs.Items.Add(BuildM365Tab());
        Tabs.Items.Add(BuildGoogleTab());
        Tabs.Items.Add(BuildAdvancedTab());

        var root = new DockPanel { Margin = new Thickness(12) };
        root.Children.Add(buttonRow);
        root.Children.Add(Tabs);
        Content = root;

        NameScope.SetNameScope(this, _nameScope);
        _nameScope.Complete();
    }

    /// <summary>
    /// The identity fields, signatures and compose font, the default calendar and contacts pickers,
    /// and the account enable switch.
    /// </summary>
    private TabItem BuildGeneralTab()
    {
        var page = Page();

        AccountNameBox = Named(new TextBox { Margin = FieldMargin }, "AccountNameBox");
        SenderNameBox = Named(new TextBox { Margin = FieldMargin }, "SenderNameBox");
        EmailBox = Named(new TextBox { Margin = FieldMargin }, "EmailBox");
        ReplyToBox = Named(new TextBox { Margin = FieldMargin }, "ReplyToBox");
        AliasesBox = Named(new TextBox { Margin = FieldMargin, PlaceholderText = "Aliase, durch Beistrich getrennt" }, "AliasesBox");

        // Column 0 is a fixed 190 for captions and column 1 takes the rest; At called with only a
        // row puts the caption in column 0.
        var identityGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("190,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto")
        };
        identityGrid.Children.Add(At(Caption("Kontoname:"), 0));
        identityGrid.Children.Add(At(AccountNameBox, 0, 1));
        identityGrid.Children.Add(At(Caption("Ihr Name:"), 1));
        identityGrid.Children.Add(At(SenderNameBox, 1, 1));
        identityGrid.Children.Add(At(Caption("E-Mail-Adresse:"), 2));
        identityGrid.Children.Add(At(EmailBox, 2, 1));
        identityGrid.Children.Add(At(Caption("Antwortadresse (optional):"), 3));
        identityGrid.Children.Add(At(ReplyToBox, 3, 1));
        identityGrid.Children.Add(At(Caption("Weitere Adressen:"), 4));
        identityGrid.Children.Add(At(AliasesBox, 4, 1));
        page.Children.Add(identityGrid);

        ShowAliasBox = Named(new CheckBox { Content = "Alias in der Nachrichtenliste zeigen", Margin = new Thickness(0, 6, 0, 0) }, "ShowAliasBox");
        page.Children.Add(ShowAliasBox);

        // The "group" class is not styled by the window's own Styles, which target only "hint" and
        // "page".
        SignaturesGroup = Named(WithClass(new TextBlock { Text = "Signaturen und Schrift" }, "group"), "SignaturesGroup");
        page.Children.Add(SignaturesGroup);

        SigNewBox = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = FieldMargin }, "SigNewBox");
        SigReplyBox = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = FieldMargin }, "SigReplyBox");
        // Shows a sample of the compose font; CharacterEllipsis cuts a long font description with
        // an ellipsis instead of widening the row.
        ComposeFontSample = Named(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        }, "ComposeFontSample");
        var fontBorder = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = FieldMargin,
            MinHeight = 28,
            Child = ComposeFontSample
        };
        // Brushes are bound to resource observables rather than read once, so the border follows
        // theme resource changes while the window is open.
        fontBorder.Bind(Border.BorderBrushProperty, fontBorder.GetResourceObservable("DcBorder"));
        fontBorder.Bind(Border.BackgroundProperty, fontBorder.GetResourceObservable("DcBackground"));
        ComposeFontButton = Named(new Button { Content = "Ändern…", Margin = new Thickness(6, 3, 0, 3) }, "ComposeFontButton");
        ComposeFontResetButton = Named(new Button { Content = "Standard", Margin = new Thickness(6, 3, 0, 3) }, "ComposeFontResetButton");
        LineHeightBox = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = FieldMargin }, "LineHeightBox");

        // Four columns so the font row can hold the sample plus two buttons in the two Auto
        // columns; rows that hold only a combo box span columns 1 to 3 to match that full width.
        var signatureGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("190,*,Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
        };
        signatureGrid.Children.Add(At(Caption("Neue Nachrichten:"), 0));
        signatureGrid.Children.Add(At(SigNewBox, 0, 1, 3));
        signatureGrid.Children.Add(At(Caption("Antworten/Weiterleitungen:"), 1));
        signatureGrid.Children.Add(At(SigReplyBox, 1, 1, 3));
        signatureGrid.Children.Add(At(Caption("Schrift:"), 2));
        // The sample border takes only column 1, leaving columns 2 and 3 to the change and reset
        // buttons.
        signatureGrid.Children.Add(At(fontBorder, 2, 1));
        signatureGrid.Children.Add(At(ComposeFontButton, 2, 2));
        signatureGrid.Children.Add(At(ComposeFontResetButton, 2, 3));
        signatureGrid.Children.Add(At(Caption("Zeilenabstand:"), 3));
        // The line-height box spans only column 1, so it ends where the font sample ends.
        signatureGrid.Children.Add(At(LineHeightBox, 3, 1));
        page.Children.Add(signatureGrid);

        // The calendar and contacts captions and combo boxes all start hidden; an empty hidden row
        // in an Auto grid takes no height.
        DefaultCalendarCaption = Named(Caption("Kalender für neue Termine:"), "DefaultCalendarCaption");
        DefaultCalendarCaption.IsVisible = false;
        DefaultCalendarBox = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = FieldMargin, IsVisible = false }, "DefaultCalendarBox");
        DefaultContactsCaption = Named(Caption("Ordner für neue Kontakte:"), "DefaultContactsCaption");
        DefaultContactsCaption.IsVisible = false;
        DefaultContactsBox = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = FieldMargin, IsVisible = false }, "DefaultContactsBox");

        var defaultsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("190,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Thickness(0, 8, 0, 0)
        };
        defaultsGrid.Children.Add(At(DefaultCalendarCaption, 0));
        defaultsGrid.Children.Add(At(DefaultCalendarBox, 0, 1));
        defaultsGrid.Children.Add(At(DefaultContactsCaption, 1));
        defaultsGrid.Children.Add(At(DefaultContactsBox, 1, 1));
        page.Children.Add(defaultsGrid);

        EnabledBox = Named(new CheckBox { Content = "Konto aktiv (empfangen und senden)", Margin = new Thickness(0, 6, 0, 0) }, "EnabledBox");
        page.Children.Add(EnabledBox);

        // Margin is set after Hint returns, because Hint creates the TextBlock without exposing an
        // initializer.
        GeneralHint = Named(Hint("Der Kontoname erscheint in der Ordnerliste. „Ihr Name“ sehen die Empfänger als Absender. Ist eine Antwortadresse angegeben, gehen Antworten an diese Adresse. Weitere Adressen (Aliase) stehen beim Verfassen als Absender zur Wahl; Microsoft 365 liefert sie selbst."), "GeneralHint");
        GeneralHint.Margin = new Thickness(0, 6, 0, 0);
        page.Children.Add(GeneralHint);

        GeneralTab = Tab("GeneralTab", "Allgemein", page);
        return GeneralTab;
    }

    /// <summary>
    /// The incoming server block, with host, port, encryption, user and password or a browser login
    /// panel, followed by the SMTP block, which is wrapped in OutgoingPanel.
    /// </summary>
    private TabItem BuildServerTab()
    {
        var page = Page();

        IncomingGroup = Named(WithClass(new TextBlock { Text = "Posteingangsserver" }, "group"), "IncomingGroup");
        page.Children.Add(IncomingGroup);

        InHostCaption = Named(Caption("Server:"), "InHostCaption");
        InHostBox = Named(new TextBox { Margin = FieldMargin }, "InHostBox");
        InPortCaption = Named(Caption("Port:"), "InPortCaption");
        // A left margin of 12 separates the port caption from the host box in the same row.
        InPortCaption.Margin = new Thickness(12, 0, 6, 0);
        // The incoming port starts at 993 until other code sets a value.
        InPortBox = Named(PortBox(993), "InPortBox");
        InSecurityCaption = Named(Caption("Verschlüsselung:"), "InSecurityCaption");

        AutoDetectButton = Named(new Button { Content = "Automatisch ermitteln", Margin = new Thickness(12, 3, 0, 3) }, "AutoDetectButton");
        // The button is docked right and added to the panel before the combo box, so the combo, as
        // the last child, gets the remaining space on the left.
        DockPanel.SetDock(AutoDetectButton, Dock.Right);
        InSecurityBox = Named(SecurityBox(), "InSecurityBox");
        InSecurityPanel = Named(new DockPanel(), "InSecurityPanel");
        InSecurityPanel.Children.Add(AutoDetectButton);
        InSecurityPanel.Children.Add(InSecurityBox);

        UserBox = Named(new TextBox { Margin = FieldMargin }, "UserBox");
        PasswordCaption = Named(Caption("Kennwort:"), "PasswordCaption");
        // PasswordChar masks the typed text on screen; Text still holds the plain value.
        PasswordBox = Named(new TextBox { Margin = FieldMargin, PasswordChar = '●' }, "PasswordBox");
        PasswordHint = Named(Hint("Leer lassen, um das gespeicherte Kennwort beizubehalten."), "PasswordHint");

        HarborStatus = Named(new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "Anmeldung über MySecureHarbor im Browser." }, "HarborStatus");
        HarborLoginButton = Named(new Button { Content = "Im Browser anmelden…" }, "HarborLoginButton");
        HarborLogoutButton = Named(new Button { Content = "Abmelden" }, "HarborLogoutButton");
        // Hidden at start; it is meant to take the place of the password input when the browser
        // login applies.
        HarborPanel = Named(new StackPanel { Spacing = 4, Margin = FieldMargin, IsVisible = false }, "HarborPanel");
        HarborPanel.Children.Add(HarborStatus);
        HarborPanel.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { HarborLoginButton, HarborLogoutButton }
        });

        // Columns: caption 130, host fills, port caption Auto, port box 90. Rows 1 to 4 span
        // columns 1 to 3, so encryption, user and password line up with the full width of host
        // plus port.
        var incomingGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*,Auto,90"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto")
        };
        incomingGrid.Children.Add(At(InHostCaption, 0));
        incomingGrid.Children.Add(At(InHostBox, 0, 1));
        incomingGrid.Children.Add(At(InPortCaption, 0, 2));
        incomingGrid.Children.Add(At(InPortBox, 0, 3));
        incomingGrid.Children.Add(At(InSecurityCaption, 1));
        incomingGrid.Children.Add(At(InSecurityPanel, 1, 1, 3));
        incomingGrid.Children.Add(At(Caption("Benutzername:"), 2));
        incomingGrid.Children.Add(At(UserBox, 2, 1, 3));
        incomingGrid.Children.Add(At(PasswordCaption, 3));
        incomingGrid.Children.Add(At(PasswordBox, 3, 1, 3));
        incomingGrid.Children.Add(At(PasswordHint, 4, 1, 3));
        // The row span must be set before At, because At sets only row, column and column span.
        // Together with row 3 this places the panel over rows 3 and 4, the same cells as
        // PasswordBox and PasswordHint, so those two would overlap it if all three were visible.
        Grid.SetRowSpan(HarborPanel, 2);
        incomingGrid.Children.Add(At(HarborPanel, 3, 1, 3));
        page.Children.Add(incomingGrid);

        // Grouping the whole SMTP section in one panel lets it be hidden as a unit, heading
        // included.
        OutgoingPanel = Named(new StackPanel { Spacing = 4 }, "OutgoingPanel");

        OutgoingGroup = Named(WithClass(new TextBlock { Text = "Postausgangsserver (SMTP)" }, "group"), "OutgoingGroup");
        OutgoingGroup.Margin = new Thickness(0, 12, 0, 2);
        OutgoingPanel.Children.Add(OutgoingGroup);

        OutHostBox = Named(new TextBox { Margin = FieldMargin }, "OutHostBox");
        // The outgoing port starts at 587.
        OutPortBox = Named(PortBox(587), "OutPortBox");
        OutSecurityBox = Named(SecurityBox(), "OutSecurityBox");
        var outPortCaption = Caption("Port:");
        outPortCaption.Margin = new Thickness(12, 0, 6, 0);

        // The same column layout as the incoming grid keeps the host boxes, port captions and port
        // boxes vertically aligned across both sections.
        var outgoingGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*,Auto,90"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        outgoingGrid.Children.Add(At(Caption("Server:"), 0));
        outgoingGrid.Children.Add(At(OutHostBox, 0, 1));
        outgoingGrid.Children.Add(At(outPortCaption, 0, 2));
        outgoingGrid.Children.Add(At(OutPortBox, 0, 3));
        outgoingGrid.Children.Add(At(Caption("Verschlüsselung:"), 1));
        // No span is needed here, because SecurityBox fixes the width at 190, well below the
        // column width.
        outgoingGrid.Children.Add(At(OutSecurityBox, 1, 1));
        OutgoingPanel.Children.Add(outgoingGrid);

        SmtpAuthBox = Named(new CheckBox { Content = "Authentifizierung erforderlich" }, "SmtpAuthBox");
        OutgoingPanel.Children.Add(SmtpAuthBox);
        // The indent of 20 visually nests this option under SmtpAuthBox; smtpLoginGrid uses the
        // same indent.
        SmtpSameBox = Named(new CheckBox { Content = "Gleiche Anmeldedaten wie Posteingangsserver", Margin = new Thickness(20, 0, 0, 0) }, "SmtpSameBox");
        OutgoingPanel.Children.Add(SmtpSameBox);

        SmtpUserCaption = Named(Caption("Benutzername:"), "SmtpUserCaption");
        SmtpUserBox = Named(new TextBox { Margin = FieldMargin }, "SmtpUserBox");
        SmtpPasswordCaption = Named(Caption("Kennwort:"), "SmtpPasswordCaption");
        SmtpPasswordBox = Named(new TextBox { Margin = FieldMargin, PasswordChar = '●' }, "SmtpPasswordBox");
        SmtpPasswordHint = Named(Hint("Leer lassen, um das gespeicherte Kennwort beizubehalten."), "SmtpPasswordHint");

        // Uses the 130 caption width of the server grids, but the extra 20 margin shifts its input
        // column right of theirs.
        var smtpLoginGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            Margin = new Thickness(20, 0, 0, 0)
        };
        smtpLoginGrid.Children.Add(At(SmtpUserCaption, 0));
        smtpLoginGrid.Children.Add(At(SmtpUserBox, 0, 1));
        smtpLoginGrid.Children.Add(At(SmtpPasswordCaption, 1));
        smtpLoginGrid.Children.Add(At(SmtpPasswordBox, 1, 1));
        smtpLoginGrid.Children.Add(At(SmtpPasswordHint, 2, 1));
        OutgoingPanel.Children.Add(smtpLoginGrid);

        page.Children.Add(OutgoingPanel);

        ServerTab = Tab("ServerTab", "Server", page);
        return ServerTab;
    }

    /// <summary>
    /// An opt-in for calendar and contacts sync, the server URL, an auto-search button and a status
    /// line.
    /// </summary>
    private TabItem BuildDavTab()
    {
        var page = Page();
        // A local value takes precedence over the "page" style setter, so this page uses a spacing
        // of 6 instead of 4.
        page.Spacing = 6;

        DavBox = Named(new CheckBox { Content = "Auch Kalender, Kontakte und Aufgaben dieses Servers abgleichen (CalDAV/CardDAV)" }, "DavBox");
        page.Children.Add(DavBox);

        DavHint = Named(Hint("Benutzername und Kennwort sind die des Posteingangsservers. Es entsteht ein zweites Konto für Kalender, Kontakte und Aufgaben; die Mails bleiben im IMAP-Konto."), "DavHint");
        DavHint.TextWrapping = TextWrapping.Wrap;
        DavHint.Margin = new Thickness(20, 0, 0, 6);
        page.Children.Add(DavHint);

        DavUrlCaption = Named(Caption("Serveradresse (URL):"), "DavUrlCaption");
        DavUrlBox = Named(new TextBox { Margin = FieldMargin, PlaceholderText = "https://mail.example.com/SOGo/dav/" }, "DavUrlBox");
        // No row definitions are given, so the grid has one implicit row; DavUrlCaption is added
        // without At and lands in the default row 0, column 0.
        var urlGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*"),
            Margin = new Thickness(20, 0, 0, 0)
        };
        urlGrid.Children.Add(DavUrlCaption);
        urlGrid.Children.Add(At(DavUrlBox, 0, 1));
        page.Children.Add(urlGrid);

        DavDetectButton = Named(new Button
        {
            Content = "Automatisch suchen",
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(20, 0, 0, 0)
        }, "DavDetectButton");
        page.Children.Add(DavDetectButton);

        // Starts empty; its text is set by code that handles the search button.
        DavStatus = Named(new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20, 0, 0, 0) }, "DavStatus");
        page.Children.Add(DavStatus);

        DavTab = Tab("DavTab", "Kalender und Kontakte", page);
        return DavTab;
    }

    /// <summary>
    /// Browser login status, admin consent controls, the list of shared mailboxes with discovery,
    /// and a hidden section for a custom app registration.
    /// </summary>
    private TabItem BuildM365Tab()
    {
        var page = Page();
        page.Spacing = 6;

        M365Info = Named(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = "Microsoft-365-Konten werden über Microsoft Graph synchronisiert (E-Mail, Kalender, Kontakte, Aufgaben, automatische Antworten). Die Anmeldung erfolgt im Browser – IxneVio speichert kein Kennwort."
        }, "M365Info");
        page.Children.Add(M365Info);

        // Stretching inside the fixed 240 column, minus the right margin of 12, gives the login
        // and consent buttons the same width of 228.
        LoginButton = Named(new Button
        {
            Content = "Anmelden…",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 6)
        }, "LoginButton");
        LoginStatus = Named(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Text = "Nicht angemeldet"
        }, "LoginStatus");
        // The consent button, its hint and the explanation link all start hidden, so rows 1 and 2
        // of loginGrid take no height at first.
        AdminConsentButton = Named(new Button
        {
            Content = "Administratorzustimmung anfordern…",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 0),
            IsVisible = false
        }, "AdminConsentButton");
        ConsentHint = Named(Hint("Nur nötig, wenn Benutzer in Ihrer Organisation Apps nicht selbst zustimmen dürfen. Ein Administrator stimmt einmal für alle zu."), "ConsentHint");
        ConsentHint.IsVisible = false;
        ConsentWhyLink = Named(new HyperlinkButton
        {
            Padding = new Thickness(0, 2, 0, 2),
            Content = "Warum ist eine Freigabe nötig?",
            IsVisible = false
        }, "ConsentWhyLink");

        var loginGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("240,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            Margin = new Thickness(0, 6, 0, 0)
        };
        loginGrid.Children.Add(At(LoginButton, 0));
        loginGrid.Children.Add(At(LoginStatus, 0, 1));
        loginGrid.Children.Add(At(AdminConsentButton, 1));
        loginGrid.Children.Add(At(ConsentHint, 1, 1));
        loginGrid.Children.Add(At(ConsentWhyLink, 2));
        page.Children.Add(loginGrid);

        var sharedCaption = Caption("Freigegebene Postfächer (eine Adresse je Zeile):");
        sharedCaption.Margin = new Thickness(0, 6, 0, 0);
        page.Children.Add(sharedCaption);

        // A multi-line box of fixed height: AcceptsReturn allows one address per line, NoWrap
        // keeps each address on one line, and the attached scroll setting adds a vertical bar only
        // when the lines overflow 70.
        SharedBox = Named(new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.NoWrap, Height = 70 }, "SharedBox");
        ScrollViewer.SetVerticalScrollBarVisibility(SharedBox, ScrollBarVisibility.Auto);
        page.Children.Add(SharedBox);

        SharedHint = Named(Hint("Postfächer mit Vollzugriff (auch von Kollegen) findet das Programm selbst. Hier nur eintragen, was nicht von allein erscheint (z. B. office@beispiel.example). Mit „Senden als“ auch von dort senden."), "SharedHint");
        page.Children.Add(SharedHint);

        // The dash is a placeholder until discovery results are written into this hint.
        SharedFound = Named(Hint("Automatisch gefunden: –"), "SharedFound");
        page.Children.Add(SharedFound);

        // The width of 240 matches the button column of loginGrid above it.
        DiscoverNowButton = Named(new Button
        {
            Content = "Jetzt nach Postfächern suchen",
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = 240
        }, "DiscoverNowButton");
        page.Children.Add(DiscoverNowButton);

        // Hidden at start; it holds the tenant and client ID fields plus the help link.
        CustomAppPanel = Named(new StackPanel { IsVisible = false, Spacing = 4 }, "CustomAppPanel");

        CustomAppGroup = Named(WithClass(new TextBlock { Text = "Erweitert: eigene App-Registrierung (nur falls nötig)" }, "group"), "CustomAppGroup");
        CustomAppPanel.Children.Add(CustomAppGroup);

        TenantBox = Named(new TextBox { Margin = FieldMargin }, "TenantBox");
        ClientIdBox = Named(new TextBox { Margin = FieldMargin }, "ClientIdBox");
        ClientIdHint = Named(Hint("Leer = Standard-App von WelnoTix.at."), "ClientIdHint");

        // Uses the 190 caption column of the General tab, not the 240 of the login grid on this
        // page.
        var appGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("190,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };
        appGrid.Children.Add(At(Caption("Mandant (Tenant):"), 0));
        appGrid.Children.Add(At(TenantBox, 0, 1));
        appGrid.Children.Add(At(Caption("Client-Id (App-Registrierung):"), 1));
        appGrid.Children.Add(At(ClientIdBox, 1, 1));
        appGrid.Children.Add(At(ClientIdHint, 2, 1));
        CustomAppPanel.Children.Add(appGrid);

        EntraHelpLink = Named(new HyperlinkButton
        {
            Padding = new Thickness(0, 2, 0, 2),
            Content = "Welche Einstellungen braucht die App-Registrierung in Entra ID?"
        }, "EntraHelpLink");
        CustomAppPanel.Children.Add(EntraHelpLink);

        page.Children.Add(CustomAppPanel);

        M365Tab = Tab("M365Tab", "Microsoft 365", page);
        return M365Tab;
    }

    /// <summary>
    /// Google login for Meet and optional Gmail OAuth access: login and logout buttons with a
    /// status line, optional custom OAuth client fields, a help link, and the mail opt-in.
    /// </summary>
    private TabItem BuildGoogleTab()
    {
        var page = Page();
        page.Spacing = 6;

        GoogleInfo = Named(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = "Mit einer Google-Anmeldung legt IxneVio Google-Meet-Besprechungen für Termine dieses Kontos selbst an (Online-Besprechung → Google Meet). Jeder Benutzer meldet sich mit seinem eigenen Google-Konto an; es muss nicht zur E-Mail-Adresse passen. IxneVio erhält nur das Recht, Meet-Räume anzulegen, und speichert kein Kennwort."
        }, "GoogleInfo");
        page.Children.Add(GoogleInfo);

        GoogleLoginButton = Named(new Button
        {
            Content = "Bei Google anmelden…",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 6)
        }, "GoogleLoginButton");
        GoogleStatus = Named(new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "Nicht angemeldet" }, "GoogleStatus");
        // The status spans both grid rows, so the text can wrap beside the login and the logout
        // button without adding height to either row.
        Grid.SetRowSpan(GoogleStatus, 2);
        GoogleLogoutButton = Named(new Button
        {
            Content = "Bei Google abmelden",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 0)
        }, "GoogleLogoutButton");

        var loginGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("240,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Thickness(0, 6, 0, 0)
        };
        loginGrid.Children.Add(At(GoogleLoginButton, 0));
        loginGrid.Children.Add(At(GoogleStatus, 0, 1));
        loginGrid.Children.Add(At(GoogleLogoutButton, 1));
        page.Children.Add(loginGrid);

        GoogleAppGroup = Named(WithClass(new TextBlock { Text = "Erweitert: eigener Google-OAuth-Client (nur falls nötig)" }, "group"), "GoogleAppGroup");
        GoogleAppGroup.Margin = new Thickness(0, 10, 0, 2);
        page.Children.Add(GoogleAppGroup);

        GoogleClientIdBox = Named(new TextBox { Margin = FieldMargin }, "GoogleClientIdBox");
        // The client secret is masked like the passwords; the ID box is not.
        GoogleSecretBox = Named(new TextBox { Margin = FieldMargin, PasswordChar = '●' }, "GoogleSecretBox");
        GoogleClientHint = Named(Hint("Leer = Standard-App von WelnoTix.at."), "GoogleClientHint");

        var clientGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("190,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };
        clientGrid.Children.Add(At(Caption("Client-Id:"), 0));
        clientGrid.Children.Add(At(GoogleClientIdBox, 0, 1));
        clientGrid.Children.Add(At(Caption("Clientschlüssel:"), 1));
        clientGrid.Children.Add(At(GoogleSecretBox, 1, 1));
        clientGrid.Children.Add(At(GoogleClientHint, 2, 1));
        page.Children.Add(clientGrid);

        GoogleHelpLink = Named(new HyperlinkButton
        {
            Padding = new Thickness(0, 2, 0, 2),
            Content = "Wie richte ich einen eigenen Google-OAuth-Client ein?"
        }, "GoogleHelpLink");
        page.Children.Add(GoogleHelpLink);

        GoogleMailBox = Named(new CheckBox
        {
            Content = "E-Mail (IMAP/SMTP) mit der Google-Anmeldung abrufen und senden",
            Margin = new Thickness(0, 6, 0, 0)
        }, "GoogleMailBox");
        page.Children.Add(GoogleMailBox);

        GoogleMailHint = Named(Hint("Nur für Gmail und Google Workspace: statt Kennwort bzw. App-Passwort genügt die Anmeldung bei Google im Browser. Nach dem Einschalten bitte oben „Bei Google anmelden…“ wählen und den Zugriff auf das Postfach bestätigen."), "GoogleMailHint");
        // An indent of 28 puts the hint under the checkbox label rather than under its box.
        GoogleMailHint.Margin = new Thickness(28, 0, 0, 0);
        page.Children.Add(GoogleMailHint);

        GoogleTab = Tab("GoogleTab", "Google", page);
        return GoogleTab;
    }

    /// <summary>
    /// Sync interval, offline retention, POP-style server retention, several IMAP behaviour
    /// switches, the certificate override, and the quick poll setting.
    /// </summary>
    private TabItem BuildAdvancedTab()
    {
        var page = Page();

        // Whole minutes from 1 to 1440 (24 hours); FormatString "0" shows no decimals, and the
        // initial value of 1 stays until other code sets a value.
        IntervalBox = Named(new NumericUpDown
        {
            Minimum = 1,
            Maximum = 1440,
            Value = 1,
            FormatString = "0",
            Margin = FieldMargin
        }, "IntervalBox");
        IntervalUnit = Named(Caption("Minuten"), "IntervalUnit");
        IntervalUnit.Margin = new Thickness(8, 0, 0, 0);
        OfflineCaption = Named(Caption("Nachrichten offline halten:"), "OfflineCaption");
        // Ten entries, indexes 0 to 9 from three days to all; none is selected here, so
        // SelectedIndex is -1 until set.
        OfflineBox = Named(WithItems(new ComboBox
        {
            Width = 180,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = FieldMargin
        }, "3 Tage", "1 Woche", "2 Wochen", "1 Monat", "3 Monate", "6 Monate", "12 Monate", "24 Monate", "5 Jahre", "Alle"), "OfflineBox");

        // Column 1 is 110 wide for the interval box; OfflineBox spans columns 1 and 2 because its
        // fixed width of 180 is wider than 110.
        var syncGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("210,110,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        syncGrid.Children.Add(At(Caption("Synchronisierungsintervall:"), 0));
        syncGrid.Children.Add(At(IntervalBox, 0, 1));
        syncGrid.Children.Add(At(IntervalUnit, 0, 2));
        syncGrid.Children.Add(At(OfflineCaption, 1));
        syncGrid.Children.Add(At(OfflineBox, 1, 1, 2));
        page.Children.Add(syncGrid);

        OfflineHint = Named(Hint("Ältere Nachrichten bleiben auf dem Server und lassen sich in der Nachrichtenliste über „Weitere Elemente auf dem Server“ oder über die Suche auf dem Server abrufen."), "OfflineHint");
        page.Children.Add(OfflineHint);

        LeaveOnServerBox = Named(new CheckBox { Content = "Kopie der Nachrichten auf dem Server belassen", Margin = new Thickness(0, 8, 0, 0) }, "LeaveOnServerBox");
        page.Children.Add(LeaveOnServerBox);

        RemoveFromServerBox = Named(new CheckBox { Content = "Vom Server entfernen nach" }, "RemoveFromServerBox");
        // Days from 1 to 3650 (about ten years), starting at 14.
        RemoveDaysBox = Named(new NumericUpDown
        {
            Minimum = 1,
            Maximum = 3650,
            Value = 14,
            FormatString = "0",
            Width = 120
        }, "RemoveDaysBox");
        RemoveDaysUnit = Named(Caption("Tagen (lokal bleiben sie erhalten)"), "RemoveDaysUnit");
        // Checkbox, day count and unit sit in one horizontal row, indented 28 under
        // LeaveOnServerBox, so the row can be hidden or disabled as a whole.
        RemoveFromServerPanel = Named(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(28, 0, 0, 0),
            Spacing = 8,
            Children = { RemoveFromServerBox, RemoveDaysBox, RemoveDaysUnit }
        }, "RemoveFromServerPanel");
        page.Children.Add(RemoveFromServerPanel);

        SaveSentBox = Named(new CheckBox { Content = "Gesendete Elemente auf dem Server speichern" }, "SaveSentBox");
        page.Children.Add(SaveSentBox);
        IdleBox = Named(new CheckBox { Content = "Push (IDLE) für neue Nachrichten verwenden" }, "IdleBox");
        page.Children.Add(IdleBox);
        SyncJunkBox = Named(new CheckBox { Content = "Junk-E-Mail-Ordner herunterladen" }, "SyncJunkBox");
        page.Children.Add(SyncJunkBox);
        AcceptAllBox = Named(new CheckBox { Content = "Allen Serverzertifikaten vertrauen (unsicher)", Margin = new Thickness(0, 8, 0, 0) }, "AcceptAllBox");
        page.Children.Add(AcceptAllBox);

        AcceptAllHint = Named(Hint("Nur für Server mit selbst signiertem Zertifikat im eigenen Netz verwenden – sonst kann die Verbindung unbemerkt abgehört werden."), "AcceptAllHint");
        AcceptAllHint.Margin = new Thickness(28, 0, 0, 0);
        page.Children.Add(AcceptAllHint);

        QuickPollCaption = Named(Caption("Schnellabruf Posteingang:"), "QuickPollCaption");
        // Four entries, index 0 off and 1 to 3 for 15, 30 and 60 seconds; no initial selection.
        QuickPollBox = Named(WithItems(new ComboBox { Width = 180, Margin = FieldMargin },
            "Aus", "alle 15 Sekunden", "alle 30 Sekunden", "alle 60 Sekunden"), "QuickPollBox");
        // A single implicit row; QuickPollCaption is added without At and falls into row 0, column
        // 0, with the combo in column 1.
        var quickPollGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("210,*"),
            Margin = new Thickness(0, 8, 0, 0)
        };
        quickPollGrid.Children.Add(QuickPollCaption);
        quickPollGrid.Children.Add(At(QuickPollBox, 0, 1));
        page.Children.Add(quickPollGrid);

        QuickPollHint = Named(Hint("Prüft zwischen den regulären Abgleichen nur die Posteingänge (auch der freigegebenen Postfächer) auf neue Nachrichten – fast wie Push. Es werden nur Änderungen übertragen."), "QuickPollHint");
        page.Children.Add(QuickPollHint);

        AdvancedTab = Tab("AdvancedTab", "Erweitert", page);
        return AdvancedTab;
    }

    /// <summary>
    /// Returns the same instance it was given, so it can wrap an object initializer inline. It must
    /// be called before _nameScope.Complete; registering a second, different control under a name
    /// already taken throws.
    /// </summary>
    private T Named<T>(T control, string name) where T : StyledElement
    {
        control.Name = name;
        _nameScope.Register(name, control);
        return control;
    }

    /// <summary>
    /// Tabs are registered like other controls, so the tab fields and the scope lookup refer to the
    /// same instances.
    /// </summary>
    private TabItem Tab(string name, string header, Control content) =>
        Named(new TabItem { Header = header, Content = content }, name);

    /// <summary>
    /// Sets only the attached row, column and column span; a row span set earlier, as for
    /// HarborPanel and GoogleStatus, is kept. Column span is always written, so calling it with the
    /// default resets a span set before.
    /// </summary>
    private static T At<T>(T control, int row, int column = 0, int columnSpan = 1) where T : Control
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        Grid.SetColumnSpan(control, columnSpan);
        return control;
    }

    /// <summary>
    /// Classes only take effect where a style selects them; in this window, "hint" and "page" are
    /// styled.
    /// </summary>
    private static T WithClass<T>(T control, string className) where T : StyledElement
    {
        control.Classes.Add(className);
        return control;
    }

    private static TextBlock Caption(string text) => WithClass(new TextBlock { Text = text }, "caption");

    private static TextBlock Hint(string text) => WithClass(new TextBlock { Text = text }, "hint");

    /// <summary>
    /// Each page gets its margin and spacing from the "page" style; setting Spacing on the returned
    /// panel overrides it.
    /// </summary>
    private static StackPanel Page() => WithClass(new StackPanel(), "page");

    /// <summary>
    /// Allows the full TCP port range from 1 to 65535, shows integers only and hides the spinner
    /// buttons, so the narrow column holds only the number.
    /// </summary>
    private static NumericUpDown PortBox(decimal value) => new()
    {
        Minimum = 1,
        Maximum = 65535,
        Value = value,
        FormatString = "0",
        ShowButtonSpinner = false,
        Margin = FieldMargin
    };

    /// <summary>
    /// Every call creates a new ComboBox with new items, because a control can have only one parent
    /// and two boxes cannot share the same ComboBoxItem instances.
    /// </summary>
    private static ComboBox SecurityBox() =>
        WithItems(new ComboBox { Width = 190, Margin = FieldMargin }, SecurityOptions);

    /// <summary>
    /// Wraps each string in a new ComboBoxItem in the order given, so item indexes follow the
    /// argument order; no item is selected.
    /// </summary>
    private static ComboBox WithItems(ComboBox box, params string[] items)
    {
        foreach (var text in items)
            box.Items.Add(new ComboBoxItem { Content = text });
        return box;
    }
}
