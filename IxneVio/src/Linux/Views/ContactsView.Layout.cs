/*
 * Builds the contacts module's whole visual tree in code, not in markup, and stores each named
 * control in a field for use elsewhere in the class. Each control is registered in a name scope
 * that is attached to the view once the tree is finished. Under a wrapping ribbon of commands sit
 * five grid columns: the folder tree, a splitter, the list area, a splitter and the contact card.
 * In the list area the card view, the column list and the empty text overlap in one cell. In the
 * card pane the placeholder text and the scrollable card also overlap, and their IsVisible flags
 * decide which one shows.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using SkiaSharp;
using Symbol = FluentIcons.Common.Symbol;

using WelnoTix.MailClient.IxneVio.Linux.ViewModels;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Contact module: a Ribbon (new contact/group, open, delete, mail, meeting, move/copy,
/// categorize, view switch, folder management, import/export, QR code), a folder tree,
/// a card view and a sortable contact list with a letter bar, and a contact card with a
/// large initials avatar, the contact photo and every stored detail.
/// </summary>
public partial class ContactsView : UserControl, IModuleView
{
    /// <summary>
    /// Every field below is assigned in InitializeComponent; null! only silences nullable warnings
    /// until that has run.
    /// </summary>
    private RibbonButton NewContactButton = null!;
    private RibbonButton NewGroupButton = null!;
    private RibbonButton OpenButton = null!;
    private RibbonButton DeleteButton = null!;
    private RibbonButton MailButton = null!;
    private RibbonButton MeetingButton = null!;
    private RibbonButton MoveButton = null!;
    private RibbonButton CopyButton = null!;
    private RibbonButton CategorizeButton = null!;
    private RibbonButton CardsButton = null!;
    private RibbonButton ListButton = null!;
    private RibbonButton FolderButton = null!;
    private RibbonButton ImportButton = null!;
    private RibbonButton ExportButton = null!;
    private RibbonButton QrCodeButton = null!;
    private ComboBox FolderScope = null!;
    private TreeView FolderList = null!;
    private ContextMenu FolderMenu = null!;
    private MenuItem MenuNewFolder = null!;
    private MenuItem MenuRenameFolder = null!;
    private MenuItem MenuDeleteFolder = null!;
    private MenuItem MenuFolderSelected = null!;
    private TextBlock ListTitle = null!;
    /// <summary>
    /// A UniformGrid with one column stacks its children in equal-height rows; no letters are added
    /// here.
    /// </summary>
    private UniformGrid AlphaBar = null!;
    private ListBox CardList = null!;
    /// <summary>
    /// Starts hidden, so the card view is what shows after construction.
    /// </summary>
    private ScrollViewer ListPanel = null!;
    private Grid ListHeader = null!;
    private Button SortName = null!;
    private Button SortCompany = null!;
    private Button SortEmail = null!;
    private Button SortBusinessPhone = null!;
    private Button SortMobile = null!;
    private Button SortCategories = null!;
    private ListBox ContactList = null!;
    private TextBlock EmptyText = null!;
    private TextBlock CardEmpty = null!;
    private ScrollViewer CardScroll = null!;
    private Ellipse CardAvatar = null!;
    private TextBlock CardInitials = null!;
    /// <summary>
    /// Added after the circle and the initials, so once it is made visible it covers both.
    /// </summary>
    private Ellipse CardPhoto = null!;
    private SelectableTextBlock CardName = null!;
    private SelectableTextBlock CardJob = null!;
    private SelectableTextBlock CardCompany = null!;
    private WrapPanel CardCategories = null!;
    private StackPanel CardDetails = null!;

    /// <summary>
    /// The scope is completed only after every Named call has registered its element.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();

        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            scope.Register(name, element);
            return element;
        }

        RibbonButton Ribbon(string name, Symbol symbol, string text, string tip)
        {
            var button = Named(new RibbonButton { Symbol = symbol, Text = text }, name);
            ToolTip.SetTip(button, tip);
            return button;
        }

        void BindPaneBrushes(Border border)
        {
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("DcBorder"));
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("DcPane"));
        }

        Button SortButton(string name, int column, string text)
        {
            var button = Named(new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Content = text
            }, name);
            Grid.SetColumn(button, column);
            button.Classes.Add("ribbonsmall");
            return button;
        }

        var root = new DockPanel();
        Content = root;

        // Ribbon
        var commandBar = new Border();
        DockPanel.SetDock(commandBar, Dock.Top);
        commandBar.Classes.Add("commandbar");
        var ribbon = new WrapPanel { Orientation = Orientation.Horizontal };
        commandBar.Child = ribbon;
        ribbon.Children.Add(NewContactButton = Ribbon("NewContactButton", (Symbol)217, "Neuer Kontakt", "Neuer Kontakt (Strg+N)"));
        ribbon.Children.Add(NewGroupButton = Ribbon("NewGroupButton", (Symbol)210, "Neue Gruppe", "Neue Kontaktgruppe"));
        ribbon.Children.Add(new RibbonSeparator());
        ribbon.Children.Add(OpenButton = Ribbon("OpenButton", (Symbol)126, "Öffnen", "Ausgewählte Kontakte öffnen (Eingabetaste)"));
        ribbon.Children.Add(DeleteButton = Ribbon("DeleteButton", (Symbol)105, "Löschen", "Ausgewählte Kontakte löschen (Entf)"));
        ribbon.Children.Add(new RibbonSeparator());
        ribbon.Children.Add(MailButton = Ribbon("MailButton", (Symbol)177, "E-Mail senden", "Neue E-Mail an die ausgewählten Kontakte"));
        ribbon.Children.Add(MeetingButton = Ribbon("MeetingButton", (Symbol)2627, "Besprechung", "Besprechungsanfrage per E-Mail an die ausgewählten Kontakte"));
        ribbon.Children.Add(new RibbonSeparator());
        ribbon.Children.Add(MoveButton = Ribbon("MoveButton", (Symbol)1071, "Verschieben", "Ausgewählte Kontakte in einen anderen Ordner verschieben"));
        ribbon.Children.Add(CopyButton = Ribbon("CopyButton", (Symbol)102, "Kopieren", "Ausgewählte Kontakte in einen anderen Ordner kopieren"));
        ribbon.Children.Add(CategorizeButton = Ribbon("CategorizeButton", (Symbol)289, "Kategorisieren", "Kategorien der ausgewählten Kontakte"));
        ribbon.Children.Add(new RibbonSeparator());
        ribbon.Children.Add(CardsButton = Ribbon("CardsButton", (Symbol)101, "Visitenkarten", "Ansicht: Visitenkarten"));
        ribbon.Children.Add(ListButton = Ribbon("ListButton", (Symbol)14, "Liste", "Ansicht: Liste"));
        ribbon.Children.Add(new RibbonSeparator());
        ribbon.Children.Add(FolderButton = Ribbon("FolderButton", (Symbol)142, "Ordner", "Kontaktordner anlegen, umbenennen oder löschen"));
        ribbon.Children.Add(ImportButton = Ribbon("ImportButton", (Symbol)474, "Importieren", "Kontakte aus einer vCard- oder CSV-Datei importieren"));
        ribbon.Children.Add(ExportButton = Ribbon("ExportButton", (Symbol)484, "Exportieren", "Ausgewählte (sonst alle angezeigten) Kontakte als vCard-Datei speichern"));
        ribbon.Children.Add(QrCodeButton = Ribbon("QrCodeButton", (Symbol)240, "QR-Code", "Den ausgewählten Kontakt als QR-Code anzeigen, um ihn mit dem Handy zu scannen (ohne Notizen)"));
        root.Children.Add(commandBar);

        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("220,4,*,4,340") };
        root.Children.Add(columns);

        // Folder tree
        var folderPane = new DockPanel();
        Grid.SetColumn(folderPane, 0);
        columns.Children.Add(folderPane);

        var folderTitle = new TextBlock { Text = "Meine Kontakte" };
        DockPanel.SetDock(folderTitle, Dock.Top);
        folderTitle.Classes.Add("title");
        folderPane.Children.Add(folderTitle);

        FolderScope = Named(new ComboBox
        {
            Margin = new Thickness(6, 2, 6, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch
        }, "FolderScope");
        DockPanel.SetDock(FolderScope, Dock.Top);
        FolderScope.Items.Add(new ComboBoxItem { Content = "Ausgewählte Ordner" });
        FolderScope.Items.Add(new ComboBoxItem { Content = "Alle Ordner" });
        FolderScope.SelectedIndex = 0;
        folderPane.Children.Add(FolderScope);

        FolderList = Named(new TreeView { SelectionMode = SelectionMode.Single }, "FolderList");
        FolderList.Classes.Add("pane");
        FolderList.Styles.Add(new Style(x => x.OfType<TreeViewItem>())
        {
            Setters =
            {
                new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay })
            }
        });
        FolderList.ItemTemplate = new FuncTreeDataTemplate<PimFolderEntry>(
            (entry, _) => BuildFolderItem(entry),
            entry => entry.Children);

        FolderMenu = Named(new ContextMenu(), "FolderMenu");
        FolderMenu.Items.Add(MenuNewFolder = Named(new MenuItem { Header = "Neuer Ordner …" }, "MenuNewFolder"));
        FolderMenu.Items.Add(MenuRenameFolder = Named(new MenuItem
        {
            Header = "Umbenennen …",
            InputGesture = KeyGesture.Parse("F2")
        }, "MenuRenameFolder"));
        FolderMenu.Items.Add(MenuDeleteFolder = Named(new MenuItem { Header = "Ordner löschen" }, "MenuDeleteFolder"));
        FolderMenu.Items.Add(MenuFolderSelected = Named(new MenuItem
        {
            Header = "In Auswahl anzeigen",
            ToggleType = MenuItemToggleType.CheckBox
        }, "MenuFolderSelected"));
        FolderList.ContextMenu = FolderMenu;
        folderPane.Children.Add(FolderList);

        var leftSplitter = new GridSplitter { ResizeDirection = GridResizeDirection.Columns };
        Grid.SetColumn(leftSplitter, 1);
        columns.Children.Add(leftSplitter);

        // Contact list
        var listPane = new DockPanel();
        Grid.SetColumn(listPane, 2);
        columns.Children.Add(listPane);

        ListTitle = Named(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis }, "ListTitle");
        DockPanel.SetDock(ListTitle, Dock.Top);
        ListTitle.Classes.Add("title");
        listPane.Children.Add(ListTitle);

        AlphaBar = Named(new UniformGrid { Columns = 1, Margin = new Thickness(0, 4, 0, 4) }, "AlphaBar");
        var alphaBorder = new Border
        {
            Width = 26,
            BorderThickness = new Thickness(1, 0, 0, 0),
            Child = AlphaBar
        };
        DockPanel.SetDock(alphaBorder, Dock.Right);
        BindPaneBrushes(alphaBorder);
        listPane.Children.Add(alphaBorder);

        var listHost = new Grid();
        listPane.Children.Add(listHost);

        CardList = Named(new ListBox
        {
            SelectionMode = SelectionMode.Multiple,
            Background = Brushes.Transparent,
            ItemsPanel = new FuncTemplate<Panel?>(BuildCardsPanel),
            ItemTemplate = new FuncDataTemplate<ContactEntry>((contact, _) => contact is null ? null : BuildContactCard(contact))
        }, "CardList");
        ScrollViewer.SetHorizontalScrollBarVisibility(CardList, ScrollBarVisibility.Disabled);
        CardList.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(6)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6))
            }
        });
        listHost.Children.Add(CardList);

        ListPanel = Named(new ScrollViewer
        {
            IsVisible = false,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
        }, "ListPanel");
        var listDock = new DockPanel();
        ListPanel.Content = listDock;

        ListHeader = Named(new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("214,150,200,130,120,140"),
            Margin = new Thickness(6, 0, 0, 0)
        }, "ListHeader");
        ListHeader.Children.Add(SortName = SortButton("SortName", 0, "Name"));
        ListHeader.Children.Add(SortCompany = SortButton("SortCompany", 1, "Firma"));
        ListHeader.Children.Add(SortEmail = SortButton("SortEmail", 2, "E-Mail"));
        ListHeader.Children.Add(SortBusinessPhone = SortButton("SortBusinessPhone", 3, "Telefon geschäftlich"));
        ListHeader.Children.Add(SortMobile = SortButton("SortMobile", 4, "Mobiltelefon"));
        ListHeader.Children.Add(SortCategories = SortButton("SortCategories", 5, "Kategorien"));

        var headerBorder = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = ListHeader
        };
        DockPanel.SetDock(headerBorder, Dock.Top);
        BindPaneBrushes(headerBorder);
        listDock.Children.Add(headerBorder);

        ContactList = Named(new ListBox
        {
            SelectionMode = SelectionMode.Multiple,
            ItemTemplate = new FuncDataTemplate<ContactEntry>((contact, _) => contact is null ? null : BuildContactRow(contact))
        }, "ContactList");
        ContactList.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(6, 3, 6, 3))
            }
        });
        listDock.Children.Add(ContactList);
        listHost.Children.Add(ListPanel);

        EmptyText = Named(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 40, 0, 40),
            Opacity = 0.6,
            IsVisible = false
        }, "EmptyText");
        listHost.Children.Add(EmptyText);

        var rightSplitter = new GridSplitter { ResizeDirection = GridResizeDirection.Columns };
        Grid.SetColumn(rightSplitter, 3);
        columns.Children.Add(rightSplitter);

        // Contact card
        var cardPane = new Grid();
        Grid.SetColumn(cardPane, 4);
        columns.Children.Add(cardPane);

        CardEmpty = Named(new TextBlock
        {
            Text = "Kein Kontakt ausgewählt",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.6
        }, "CardEmpty");
        cardPane.Children.Add(CardEmpty);

        CardScroll = Named(new ScrollViewer { IsVisible = false }, "CardScroll");
        var cardStack = new StackPanel { Margin = new Thickness(24, 18, 24, 18), Spacing = 10 };
        CardScroll.Content = cardStack;

        var cardHead = new DockPanel();
        var avatar = new Panel { Width = 80, Height = 80, Margin = new Thickness(0, 0, 18, 0) };
        DockPanel.SetDock(avatar, Dock.Left);
        avatar.Children.Add(CardAvatar = Named(new Ellipse(), "CardAvatar"));
        avatar.Children.Add(CardInitials = Named(new TextBlock
        {
            Foreground = Brushes.White,
            FontSize = 28,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        }, "CardInitials"));
        avatar.Children.Add(CardPhoto = Named(new Ellipse { IsVisible = false }, "CardPhoto"));
        cardHead.Children.Add(avatar);

        var cardTitles = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        cardTitles.Children.Add(CardName = Named(new SelectableTextBlock
        {
            FontSize = 22,
            FontWeight = FontWeight.Light,
            TextWrapping = TextWrapping.Wrap
        }, "CardName"));
        cardTitles.Children.Add(CardJob = Named(new SelectableTextBlock
        {
            Opacity = 0.75,
            TextWrapping = TextWrapping.Wrap
        }, "CardJob"));
        cardTitles.Children.Add(CardCompany = Named(new SelectableTextBlock
        {
            Opacity = 0.75,
            TextWrapping = TextWrapping.Wrap
        }, "CardCompany"));
        cardHead.Children.Add(cardTitles);
        cardStack.Children.Add(cardHead);

        cardStack.Children.Add(CardCategories = Named(new WrapPanel(), "CardCategories"));
        cardStack.Children.Add(CardDetails = Named(new StackPanel { Spacing = 2 }, "CardDetails"));
        cardPane.Children.Add(CardScroll);

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }
}
