/*
 * Builds the whole options dialog in code: window settings, two local styles, an OK/Cancel row
 * docked at the bottom and a tab control filled with five pages. Each Build…Tab method creates its
 * controls, stores the ones other code needs in the internal fields, and returns a TabItem that
 * InitializeComponent puts into Tabs. Small static helpers create headings, captions, hints, check
 * boxes and combo boxes. The helpers that take a row and column call Place, so each control's grid
 * cell is set as an attached property before Table adds it to a Grid. The order of children in a
 * Table call therefore does not decide where they appear. The fields stay null until
 * InitializeComponent has run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class OptionsWindow : Window
{
    /// <summary>
    /// Created disabled and marked IsDefault, so pressing Enter cannot confirm the dialog until
    /// other code enables this button.
    /// </summary>
    internal Button OkButton;
    /// <summary>
    /// Marked IsCancel, so pressing Escape triggers this button.
    /// </summary>
    internal Button CancelButton;
    internal TabControl Tabs;

    /// <summary>
    /// Each field below is assigned once, by the Build…Tab method of the tab it is listed under.
    /// </summary>
    internal TabItem MailTab;
    internal TextBlock ReadingGroup;
    internal ComboBox ReadingPaneBox;
    internal ComboBox MarkReadBox;
    /// <summary>
    /// Created in BuildMailTab with a range of 1 to 300, a start value of 3 and format "0", so only
    /// whole seconds are shown.
    /// </summary>
    internal NumericUpDown MarkReadSecondsBox;
    internal TextBlock SecondsText;
    internal Button MarkReadMailboxesButton;
    internal CheckBox BlockImagesBox;
    internal Button ImageSendersButton;
    internal TextBlock MessagesGroup;
    internal CheckBox ConversationsBox;
    internal CheckBox NotificationBox;
    internal CheckBox SoundBox;
    internal CheckBox IndexAttachmentsBox;
    internal ComboBox CategoryDisplayBox;
    internal ComboBox AttachmentOpenBox;
    internal ComboBox UnreadMarkerBox;
    internal Button UnreadBarColorButton;
    internal TextBlock DeleteGroup;
    internal CheckBox EmptyTrashBox;
    internal CheckBox ConfirmDeleteBox;
    internal TextBlock ProgramsGroup;
    internal Button LinkProtocolsButton;
    internal Button ShortcutsButton;

    internal TabItem ComposeTab;
    internal TextBlock AutomationGroup;
    internal CheckBox AutoSalutationBox;
    internal TextBlock AutoSalutationHint;
    internal CheckBox AutoSignatureBox;
    internal TextBlock AutoSignatureHint;
    internal TextBlock TypingGroup;
    internal CheckBox AutoEmojiBox;
    internal TextBlock AutoEmojiHint;
    internal TextBlock SpellingGroup;
    internal CheckBox SpellAutoBox;
    internal TextBlock SpellLanguagesLabel;
    /// <summary>
    /// Created empty; nothing in this layout adds children to it.
    /// </summary>
    internal StackPanel SpellLanguagesPanel;

    internal TabItem CalendarTab;
    internal TextBlock WorkTimeGroup;
    /// <summary>
    /// Created empty, between the Tag/Zeiten header grid and the first-weekday grid; no rows are
    /// added here.
    /// </summary>
    internal StackPanel WorkHoursPanel;
    internal ComboBox FirstDayBox;
    internal TextBlock AppointmentsGroup;
    internal ComboBox ReminderBox;
    internal ComboBox DurationBox;
    internal ComboBox SlotBox;
    internal TextBlock RemindersGroup;
    internal CheckBox AppointmentRemindersBox;
    internal CheckBox TaskRemindersBox;
    internal Button SnoozeTimesButton;
    internal TextBlock MeetingSuggestionsGroup;
    internal TextBlock MeetingSuggestionsText;
    internal Button MeetingSuggestionsButton;

    internal TabItem ServerTab;
    internal TextBlock ServersGroup;
    internal TextBlock ServersInfo;
    internal TextBox LicenseServerBox;
    internal TextBlock LicenseServerHint;
    internal TextBox BookingServerBox;
    internal TextBlock BookingServerHint;
    internal TextBlock UpdatesGroup;
    internal CheckBox AutoUpdateBox;
    internal TextBlock UpdatePolicyText;

    internal TabItem ColorsTab;
    internal TextBlock ColorSchemeGroup;
    /// <summary>
    /// Built by Choices with no item strings, so it starts with no entries.
    /// </summary>
    internal ComboBox SchemeBox;
    internal ComboBox ThemeModeBox;
    internal TextBlock EditVariantLabel;
    /// <summary>
    /// Starts hidden together with EditVariantLabel; both share row 2 of the scheme grid.
    /// </summary>
    internal StackPanel EditVariantPanel;
    internal RadioButton EditLightBox;
    internal RadioButton EditDarkBox;
    internal CheckBox DarkMessagesBox;
    internal TextBlock ColorListGroup;
    /// <summary>
    /// Sits inside a ScrollViewer limited to a height of 300, so long lists scroll instead of
    /// growing the dialog.
    /// </summary>
    internal StackPanel ColorRowsPanel;
    internal TextBlock ColorsHint;
    internal Button ResetColorsButton;

    /// <summary>
    /// The window is 620 wide, not resizable, and takes its height from its content. The
    /// TabControl's MinHeight of 500 keeps tabs with little content from shrinking the window. The
    /// buttons are docked before Tabs is added, so the tab control fills the space left above them.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Optionen";
        Width = 620;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        Styles.Add(new Style(selector => selector.OfType<TextBlock>().Class("hint"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("DcTextMuted")),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
                new Setter(MarginProperty, new Thickness(28, 0, 0, 6)),
            },
        });
        Styles.Add(new Style(selector => selector.OfType<StackPanel>().Class("page"))
        {
            Setters =
            {
                new Setter(MarginProperty, new Thickness(4, 8, 4, 0)),
                new Setter(StackPanel.SpacingProperty, 4d),
            },
        });

        OkButton = new Button { Name = "OkButton", Content = "OK", MinWidth = 100, Classes = { "accent" }, IsDefault = true, IsEnabled = false };
        CancelButton = new Button { Name = "CancelButton", Content = "Abbrechen", MinWidth = 100, IsCancel = true };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8,
            Margin = new Thickness(0, 10, 0, 0),
            Children = { OkButton, CancelButton },
        };
        DockPanel.SetDock(buttons, Dock.Bottom);

        Tabs = new TabControl
        {
            Name = "Tabs",
            MinHeight = 500,
            Items = { BuildMailTab(), BuildComposeTab(), BuildCalendarTab(), BuildServerTab(), BuildColorsTab() },
        };

        Content = new DockPanel { Margin = new Thickness(12), Children = { buttons, Tabs } };
    }

    /// <summary>
    /// The reading grid has four columns, 190, 190, Auto and Auto. Row 1 holds the caption, the
    /// combo box, the seconds box in column 2 and "Sekunden" in column 3. Row 2 puts the
    /// per-mailbox button under the combo box in column 1. Row 3 holds the image check box across
    /// columns 0–1 and the senders button across columns 2–3.
    /// </summary>
    private TabItem BuildMailTab()
    {
        ReadingGroup = Group("ReadingGroup", "Lesebereich");
        // Arguments are name, row 0, column 1, then the item texts. No SelectedIndex is set, so no
        // entry is selected at first.
        ReadingPaneBox = Choices("ReadingPaneBox", 0, 1, "Rechts", "Unten", "Aus");
        MarkReadBox = Choices("MarkReadBox", 1, 1, "Nach Wartezeit", "Sofort beim Anzeigen", "Nach Öffnen", "Nie");
        MarkReadSecondsBox = new NumericUpDown
        {
            Name = "MarkReadSecondsBox",
            Minimum = 1,
            Maximum = 300,
            Value = 3,
            FormatString = "0",
            Width = 110,
            Margin = new Thickness(8, 3, 6, 3),
        };
        // The seconds box is built directly rather than through a helper, so its grid cell is set
        // here: row 1, column 2.
        Place(MarkReadSecondsBox, 1, 2);
        SecondsText = Caption("Sekunden", 1, 3, "SecondsText");
        MarkReadMailboxesButton = new Button
        {
            Name = "MarkReadMailboxesButton",
            Content = "Je Postfach…",
            Margin = new Thickness(0, 3, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        Place(MarkReadMailboxesButton, 2, 1);
        BlockImagesBox = Check("BlockImagesBox", "Bilder aus dem Internet erst nach Klick laden");
        // The span of 2 lets the long check box text use both 190-wide columns, 0 and 1.
        Place(BlockImagesBox, 3, 0, 2);
        ImageSendersButton = new Button
        {
            Name = "ImageSendersButton",
            Content = "Absender…",
            Margin = new Thickness(8, 3, 0, 3),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        Place(ImageSendersButton, 3, 2, 2);
        // Only controls passed here end up in the grid. The four unnamed captions are placed by
        // Caption itself, for example "Position:" at row 0, column 0.
        var readingGrid = Table("190,190,Auto,Auto", "Auto,Auto,Auto,Auto",
            Caption("Position:", 0), ReadingPaneBox,
            Caption("Als gelesen markieren:", 1), MarkReadBox, MarkReadSecondsBox, SecondsText,
            MarkReadMailboxesButton,
            BlockImagesBox, ImageSendersButton);

        MessagesGroup = Group("MessagesGroup", "Nachrichten");
        ConversationsBox = Check("ConversationsBox", "Nach Unterhaltungen gruppieren");
        NotificationBox = Check("NotificationBox", "Bei neuen Nachrichten Desktopbenachrichtigung anzeigen");
        SoundBox = Check("SoundBox", "Bei neuen Nachrichten einen Ton wiedergeben");
        IndexAttachmentsBox = Check("IndexAttachmentsBox", "Text von Anhängen für die Suche erfassen (PDF, Word, Excel, PowerPoint, Text)");

        // These three boxes go into a second, three-column grid (190, 190, Auto) below the message
        // check boxes. The bar color button takes column 2 of row 2, next to UnreadMarkerBox.
        CategoryDisplayBox = Choices("CategoryDisplayBox", 0, 1, "Als farbige Punkte", "Ganze Zeile einfärben");
        AttachmentOpenBox = Choices("AttachmentOpenBox", 1, 1, "Mit Doppelklick", "Mit einem Klick");
        UnreadMarkerBox = Choices("UnreadMarkerBox", 2, 1, "Balken und fett", "Nur Balken", "Nur fett");
        UnreadBarColorButton = new Button
        {
            Name = "UnreadBarColorButton",
            Content = "Balkenfarbe…",
            Margin = new Thickness(8, 3, 0, 3),
        };
        Place(UnreadBarColorButton, 2, 2);
        var listGrid = Table("190,190,Auto", "Auto,Auto,Auto",
            Caption("Kategorien in der Liste:", 0), CategoryDisplayBox,
            Caption("Anlagen öffnen:", 1), AttachmentOpenBox,
            Caption("Ungelesene Nachrichten:", 2), UnreadMarkerBox, UnreadBarColorButton);

        DeleteGroup = Group("DeleteGroup", "Löschen");
        EmptyTrashBox = Check("EmptyTrashBox", "„Gelöschte Elemente“ beim Beenden leeren");
        ConfirmDeleteBox = Check("ConfirmDeleteBox", "Vor dem endgültigen Löschen nachfragen");

        ProgramsGroup = Group("ProgramsGroup", "Andere Programme");
        LinkProtocolsButton = new Button
        {
            Name = "LinkProtocolsButton",
            Content = "Links ohne Rückfrage öffnen…",
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        ShortcutsButton = new Button
        {
            Name = "ShortcutsButton",
            Content = "Tastenkürzel…",
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 6, 0, 0),
        };

        // Page stacks its children vertically in argument order, so this list decides the
        // top-to-bottom order of the E-Mail tab.
        MailTab = new TabItem
        {
            Name = "MailTab",
            Header = "E-Mail",
            Content = Page(ReadingGroup, readingGrid,
                MessagesGroup, ConversationsBox, NotificationBox, SoundBox, IndexAttachmentsBox, listGrid,
                DeleteGroup, EmptyTrashBox, ConfirmDeleteBox,
                ProgramsGroup, LinkProtocolsButton, ShortcutsButton),
        };
        return MailTab;
    }

    private TabItem BuildComposeTab()
    {
        AutomationGroup = Group("AutomationGroup", "Anrede und Signatur");
        AutoSalutationBox = Check("AutoSalutationBox", "Anredeautomatik verwenden");
        // Hint applies the "hint" class, which gives the muted color, wrapping and the 28-unit
        // indent under the check box above.
        AutoSalutationHint = Hint("AutoSalutationHint", "Beim Antworten und sobald Sie einen Empfänger (An) eintragen, steht dessen gespeicherte Standardanrede am Anfang der Nachricht; für Empfänger ohne gespeicherte Anrede schlägt das Verfassen-Fenster eine vor.");
        AutoSignatureBox = Check("AutoSignatureBox", "Signaturautomatik verwenden");
        AutoSignatureHint = Hint("AutoSignatureHint", "Antworten und Weiterleitungen an jemanden, dem Sie noch nie geschrieben haben, bekommen die Signatur für neue Nachrichten statt der für Antworten. Ausgeschaltet gilt bei Antworten und Weiterleitungen immer die Signatur für Antworten.");
        TypingGroup = Group("TypingGroup", "Beim Schreiben");
        AutoEmojiBox = Check("AutoEmojiBox", "Smileys automatisch einfügen (z. B. ;-) → 😉)");
        AutoEmojiHint = Hint("AutoEmojiHint", "Im Nachrichtentext und in Signaturen werden :-) ;-) :-( :-D :-P :-O <3 und ähnliche Zeichenfolgen durch das passende Smiley ersetzt, sobald sie fertig getippt sind. Strg+Z direkt danach stellt die Zeichenfolge wieder her.");
        SpellingGroup = Group("SpellingGroup", "Rechtschreibung");
        SpellAutoBox = Check("SpellAutoBox", "Sprache des Textes erkennen und das passende Wörterbuch verwenden");
        // Made with Hint, so it is styled and indented like the check box hints even though it
        // labels SpellLanguagesPanel below it.
        SpellLanguagesLabel = Hint("SpellLanguagesLabel", "Weitere Sprachen nur für die Rechtschreibung (die Programmsprache bleibt unverändert). Dafür muss das Hunspell-Wörterbuch der Sprache installiert sein.");
        SpellLanguagesPanel = new StackPanel { Name = "SpellLanguagesPanel", Margin = new Thickness(0, 3, 0, 3) };

        ComposeTab = new TabItem
        {
            Name = "ComposeTab",
            Header = "Verfassen",
            Content = Page(AutomationGroup, AutoSalutationBox, AutoSalutationHint, AutoSignatureBox, AutoSignatureHint,
                TypingGroup, AutoEmojiBox, AutoEmojiHint,
                SpellingGroup, SpellAutoBox, SpellLanguagesLabel, SpellLanguagesPanel),
        };
        return ComposeTab;
    }

    private TabItem BuildCalendarTab()
    {
        WorkTimeGroup = Group("WorkTimeGroup", "Arbeitszeit");
        // Kept in a local variable, not a field, because nothing outside this method refers to it.
        var workTimeText = new TextBlock
        {
            Name = "WorkTimeText",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 3, 0, 3),
            Text = "Zeiten je Wochentag, z. B. „08:00-12:00, 13:00-17:00“. Leer = kein Arbeitstag. Gilt auch für Terminvorschläge und die Buchungsseite.",
        };
        // Rows are null, so the grid has one implicit row and both captions sit in it, as column
        // headers 150 and * wide above WorkHoursPanel.
        var workHoursHeader = Table("150,*", null, Caption("Tag", 0, 0), Caption("Zeiten", 0, 1));
        WorkHoursPanel = new StackPanel { Name = "WorkHoursPanel", Spacing = 3, Margin = new Thickness(0, 0, 0, 6) };
        // Items follow the order Sunday through Saturday, so index 0 is Sunday and index 1 is
        // Monday.
        FirstDayBox = Choices("FirstDayBox", 0, 1, "Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag");
        // Also uses a single implicit row: the caption goes to column 0 and FirstDayBox, placed at
        // row 0 by Choices, goes to column 1.
        var firstDayGrid = Table("190,190", null, Caption("Erster Wochentag:", 0), FirstDayBox);

        AppointmentsGroup = Group("AppointmentsGroup", "Termine");
        // Each of the three boxes gets its own row (0, 1, 2) in column 1 of appointmentsGrid. The
        // captions passed to Table use the matching rows in column 0.
        ReminderBox = Choices("ReminderBox", 0, 1, "0 Minuten", "5 Minuten", "10 Minuten", "15 Minuten", "30 Minuten", "1 Stunde", "2 Stunden", "1 Tag");
        DurationBox = Choices("DurationBox", 1, 1, "15 Minuten", "30 Minuten", "45 Minuten", "1 Stunde", "90 Minuten", "2 Stunden");
        SlotBox = Choices("SlotBox", 2, 1, "15 Minuten", "30 Minuten", "60 Minuten");
        var appointmentsGrid = Table("190,190", "Auto,Auto,Auto",
            Caption("Standarderinnerung:", 0), ReminderBox,
            Caption("Standarddauer neuer Termine:", 1), DurationBox,
            Caption("Zeitraster:", 2), SlotBox);

        RemindersGroup = Group("RemindersGroup", "Erinnerungen");
        AppointmentRemindersBox = Check("AppointmentRemindersBox", "Erinnerungen für Termine anzeigen");
        TaskRemindersBox = Check("TaskRemindersBox", "Erinnerungen für Aufgaben anzeigen");
        // MinWidth 220 matches MeetingSuggestionsButton, so the two stacked buttons in this tab
        // line up in width.
        SnoozeTimesButton = new Button
        {
            Name = "SnoozeTimesButton",
            Content = "Zeiten für „Erneut erinnern“…",
            MinWidth = 220,
            Margin = new Thickness(0, 4, 0, 0),
        };

        MeetingSuggestionsGroup = Group("MeetingSuggestionsGroup", "Terminvorschläge");
        // Muted takes an explicit margin, here only 4 units below the text so the button follows
        // closely.
        MeetingSuggestionsText = Muted("MeetingSuggestionsText",
            "Verfassen → Einfügen → Terminvorschläge: Kalender, Eintrag „mit Vorbehalt“, Zeitraum, Termintypen, Anzahl, Dauer, Vor- und Nachbereitung, Wochentage, Uhrzeiten, Standardorte und Texte.",
            new Thickness(0, 0, 0, 4));
        MeetingSuggestionsButton = new Button
        {
            Name = "MeetingSuggestionsButton",
            Content = "Vorgaben für Terminvorschläge…",
            MinWidth = 220,
        };

        CalendarTab = new TabItem
        {
            Name = "CalendarTab",
            Header = "Kalender",
            Content = Page(WorkTimeGroup, workTimeText, workHoursHeader, WorkHoursPanel, firstDayGrid,
                AppointmentsGroup, appointmentsGrid,
                RemindersGroup, AppointmentRemindersBox, TaskRemindersBox, SnoozeTimesButton,
                MeetingSuggestionsGroup, MeetingSuggestionsText, MeetingSuggestionsButton),
        };
        return CalendarTab;
    }

    private TabItem BuildServerTab()
    {
        ServersGroup = Group("ServersGroup", "Server von WelnoTix.at");
        ServersInfo = new TextBlock
        {
            Name = "ServersInfo",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 6),
            Text = "Leer = Vorgabe des Administrators (appsettings.json, grau angezeigt). Die Adressen gelten für dieses Profil; Lizenz- und Terminserver sind getrennte Server.",
        };
        // Both address boxes accept at most 300 characters.
        LicenseServerBox = new TextBox { Name = "LicenseServerBox", MaxLength = 300, Margin = new Thickness(0, 3, 0, 3) };
        // The server grid alternates rows: box at row 0 and its hint at row 1 for the license
        // server, then rows 2 and 3 for the booking server, all in the * column. Captions sit only
        // on rows 0 and 2.
        Place(LicenseServerBox, 0, 1);
        LicenseServerHint = Muted("LicenseServerHint", "Lizenz, Verbesserungsvorschläge, Supportanfragen, Anreden", new Thickness(0, 0, 0, 8));
        Place(LicenseServerHint, 1, 1);
        BookingServerBox = new TextBox { Name = "BookingServerBox", MaxLength = 300, Margin = new Thickness(0, 3, 0, 3) };
        Place(BookingServerBox, 2, 1);
        // Passing default gives a zero margin, since Thickness is a struct whose default is all
        // zeros.
        BookingServerHint = Muted("BookingServerHint", "Buchungsseiten der Terminvereinbarung (Datei → Terminvereinbarung)", default);
        Place(BookingServerHint, 3, 1);
        var serversGrid = Table("140,*", "Auto,Auto,Auto,Auto",
            Caption("Lizenzserver:", 0), LicenseServerBox, LicenseServerHint,
            Caption("Terminserver:", 2), BookingServerBox, BookingServerHint);

        UpdatesGroup = Group("UpdatesGroup", "Updates");
        // This top margin is set after Group, so only this heading gets the extra 14 units of
        // space above it.
        UpdatesGroup.Margin = new Thickness(0, 14, 0, 0);
        AutoUpdateBox = Check("AutoUpdateBox", "Automatisch nach Updates suchen (einmal am Tag)");
        // Starts with null text and a zero margin; nothing in this layout fills it.
        UpdatePolicyText = Muted("UpdatePolicyText", null, default);

        ServerTab = new TabItem
        {
            Name = "ServerTab",
            Header = "Server",
            Content = Page(ServersGroup, ServersInfo, serversGrid, UpdatesGroup, AutoUpdateBox, UpdatePolicyText),
        };
        return ServerTab;
    }

    private TabItem BuildColorsTab()
    {
        ColorSchemeGroup = Group("ColorSchemeGroup", "Farbschema");
        // Called with no item texts, so SchemeBox starts empty at row 0, column 1.
        SchemeBox = Choices("SchemeBox", 0, 1);
        ThemeModeBox = Choices("ThemeModeBox", 1, 1, "Hell", "Dunkel", "Wie System");
        EditVariantLabel = Caption("Farben bearbeiten für:", 2, 0, "EditVariantLabel");
        // Label and panel both start hidden and take row 2 of the scheme grid. With rows set to
        // Auto, the row takes no space while they stay hidden.
        EditVariantLabel.IsVisible = false;
        // The shared GroupName makes the two buttons exclusive; "Hell" starts checked.
        EditLightBox = new RadioButton { Name = "EditLightBox", GroupName = "ColorVariant", Content = "Hell", IsChecked = true };
        EditDarkBox = new RadioButton { Name = "EditDarkBox", GroupName = "ColorVariant", Content = "Dunkel" };
        EditVariantPanel = new StackPanel
        {
            Name = "EditVariantPanel",
            Orientation = Orientation.Horizontal,
            Spacing = 16,
            Margin = new Thickness(0, 3, 0, 3),
            IsVisible = false,
            Children = { EditLightBox, EditDarkBox },
        };
        Place(EditVariantPanel, 2, 1);
        var schemeGrid = Table("190,190", "Auto,Auto,Auto",
            Caption("Farbschema:", 0), SchemeBox,
            Caption("Darstellung:", 1), ThemeModeBox,
            EditVariantLabel, EditVariantPanel);

        DarkMessagesBox = Check("DarkMessagesBox", "Nachrichten in der dunklen Darstellung dunkel anzeigen");
        DarkMessagesBox.Margin = new Thickness(0, 6, 0, 0);

        ColorListGroup = Group("ColorListGroup", "Einzelne Farben");
        ColorRowsPanel = new StackPanel { Name = "ColorRowsPanel", Spacing = 2, Margin = new Thickness(6, 4, 14, 4) };
        // The border has no name and no field, and holds the scrollable color rows.
        var colorList = new Border
        {
            BorderThickness = new Thickness(1),
            Child = new ScrollViewer { MaxHeight = 300, Content = ColorRowsPanel },
        };
        // Binding to the resource observable rather than assigning a brush once lets the border
        // color update when the DcBorder resource is resolved or replaced.
        colorList.Bind(Border.BorderBrushProperty, colorList.GetResourceObservable("DcBorder"));

        ColorsHint = Muted("ColorsHint",
            "Geänderte Farben sind fett beschriftet. Die Farben gelten für dieses Profil und werden mit OK sofort übernommen.",
            new Thickness(0, 4, 0, 0));
        ResetColorsButton = new Button
        {
            Name = "ResetColorsButton",
            Content = "Alle zurücksetzen",
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 6, 0, 0),
        };

        ColorsTab = new TabItem
        {
            Name = "ColorsTab",
            Header = "Farben",
            Content = Page(ColorSchemeGroup, schemeGrid, DarkMessagesBox, ColorListGroup, colorList, ColorsHint, ResetColorsButton),
        };
        return ColorsTab;
    }

    /// <summary>
    /// The "page" class picks up the margin and spacing style added in InitializeComponent.
    /// </summary>
    private static StackPanel Page(params Control[] children)
    {
        var page = new StackPanel { Classes = { "page" } };
        page.Children.AddRange(children);
        return page;
    }

    /// <summary>
    /// Column and row strings use the Grid definition syntax, such as "190,190,Auto" or "140,*".
    /// When rows is null, no row definitions are set and the grid keeps one implicit row. Callers
    /// use that only when all children sit in row 0.
    /// </summary>
    private static Grid Table(string columns, string? rows, params Control[] children)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
        if (rows != null)
            grid.RowDefinitions = new RowDefinitions(rows);
        grid.Children.AddRange(children);
        return grid;
    }

    /// <summary>
    /// The column span is set only when it is above 1, so calls without a span keep the Grid
    /// default of one column.
    /// </summary>
    private static void Place(Control control, int row, int column, int columnSpan = 1)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        if (columnSpan > 1)
            Grid.SetColumnSpan(control, columnSpan);
    }

    /// <summary>
    /// Only sets the "group" class; no style for that class is added in this window.
    /// </summary>
    private static TextBlock Group(string name, string text) =>
        new() { Name = name, Classes = { "group" }, Text = text };

    private static TextBlock Hint(string name, string text) =>
        new() { Name = name, Classes = { "hint" }, Text = text };

    /// <summary>
    /// Name is optional, so most captions stay unnamed. Column defaults to 0, the label column in
    /// every table here.
    /// </summary>
    private static TextBlock Caption(string text, int row, int column = 0, string? name = null)
    {
        var caption = new TextBlock { Name = name, Classes = { "caption" }, Text = text };
        Place(caption, row, column);
        return caption;
    }

    /// <summary>
    /// Unlike Hint, this binds the muted foreground directly and takes an explicit margin, so it
    /// does not get the 28-unit indent. The text may be null.
    /// </summary>
    private static TextBlock Muted(string name, string? text, Thickness margin)
    {
        var block = new TextBlock { Name = name, Text = text, TextWrapping = TextWrapping.Wrap, Margin = margin };
        block.Bind(TextBlock.ForegroundProperty, block.GetResourceObservable("DcTextMuted"));
        return block;
    }

    private static CheckBox Check(string name, string text) =>
        new() { Name = name, Content = text };

    /// <summary>
    /// Each string is wrapped in its own ComboBoxItem in the given order, so an item's index
    /// matches its position in the argument list. With no strings the box stays empty.
    /// </summary>
    private static ComboBox Choices(string name, int row, int column, params string[] items)
    {
        var box = new ComboBox
        {
            Name = name,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 3, 0, 3),
        };
        Place(box, row, column);
        foreach (var item in items)
            box.Items.Add(new ComboBoxItem { Content = item });
        return box;
    }
}
