/*
 * Shows a profile's contacts as a folder list, a card list and a table list, with toolbar buttons,
 * menus and keyboard shortcuts that act on the selected folder or contacts. Nothing works until
 * AttachAsync has stored the session and owner window, loaded the options, chosen the default
 * contacts folder and run ReloadAsync. ReloadAsync loads the folders first and then the contacts
 * of the key in _selectedKey. Picking another folder changes that key and reloads only the
 * contacts. The card and table lists share one set of handlers, and _cardsMode decides which of
 * them the commands read.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Common;

using WelnoTix.MailClient.IxneVio.Linux.ViewModels;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Kontakt-Modul: Ordnerbaum, alphabetische Leiste, Karten- und Listenansicht.</summary>
public partial class ContactsView : UserControl, IModuleView
{
    /// <summary>Die Schlagwort-Zeile unter dem Ribbon.</summary>
    public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Contacts);

    /// <summary>
    /// Start value of _selectedKey, kept when AttachAsync finds no default contacts folder.
    /// </summary>
    private const string AllKey = "v:all";
    private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ#";

    /// <summary>
    /// Stays null until AttachAsync runs, so Session and Owner throw InvalidOperationException if a
    /// handler fires before then.
    /// </summary>
    private ProfileSession? _session;
    private Window? _owner;
    private PointerPressedEventArgs? _dragStart;
    private Point _dragOrigin;

    private readonly ObservableCollection<PimFolderEntry> _folders = [];
    private AppOptions _options = new();
    private List<MailAccount> _accounts = [];
    private List<FolderItem> _contactFolders = [];
    private List<CategoryItem> _categories = [];
    private List<ContactEntry> _entries = [];
    /// <summary>
    /// The folder selection handler compares against this key, so choosing the folder that is
    /// already shown does not reload it.
    /// </summary>
    private string _selectedKey = AllKey;
    private string _search = string.Empty;
    private int _sortColumn;
    private bool _sortDescending;
    /// <summary>
    /// Starts true, so ActiveList and Selected read CardList until the view mode is switched.
    /// </summary>
    private bool _cardsMode = true;
    private string _status = string.Empty;
    private List<ContactItem> _dragged = [];

    /// <summary>Aktueller Statustext des Moduls.</summary>
    public string Status => _status;

    public ContactsView()
    {
        InitializeComponent();
        UiText.Apply(this);

        FolderList.ItemsSource = _folders;
        FolderList.SelectionChanged += async (_, _) =>
        {
            // Kopf der Adressbuchsammlung wird übersprungen – dafür gibt es keinen Ordner.
            if (FolderList.SelectedItem is PimFolderEntry { IsHeader: true } header)
            {
                // Selecting the first child raises SelectionChanged again, and that second call
                // loads the child's folder. A header with no children stays selected and loads
                // nothing.
                if (header.Children.FirstOrDefault() is { } child)
                    FolderList.SelectedItem = child;
                return;
            }

            // Nothing reloads when the selection is set again to the current key, for example
            // after the folder list is rebuilt.
            if (FolderList.SelectedItem is PimFolderEntry entry && entry.Key != _selectedKey)
            {
                _selectedKey = entry.Key;
                await LoadContactsAsync();
            }
        };
        FolderList.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                await DeleteFolderAsync();
            }
            else if (ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Contacts) == "Contacts.RenameFolder")
            {
                e.Handled = true;
                await RenameFolderAsync();
            }
        };
        FolderMenu.Opening += (_, _) => UpdateFolderCommands();
        MenuFolderSelected.Click += async (_, _) =>
        {
            if (CurrentFolder is { } folder)
            {
                try
                {
                    // The flag is flipped in memory before saving, and ReloadAsync then rebuilds
                    // the folder list from the saved state.
                    folder.IsVisible = !folder.IsVisible;
                    await Session.Items.SaveFolderAsync(folder);
                    await ReloadAsync();
                }
                catch (Exception ex)
                {
                    await Dialogs.ErrorAsync(Owner, L.T("Ordner ein-/ausblenden"), ex);
                }
            }
        };
        FolderScope.SelectionChanged += async (_, _) =>
        {
            // Index 1 means all folders and index 0 saves false.
            var showAll = FolderScope.SelectedIndex == 1;
            // AttachAsync assigns _session before it sets SelectedIndex from the loaded options.
            // The change it causes therefore finds the value equal and returns without saving.
            // Before attachment, any change is ignored.
            if (_session is null || _options.ContactsShowAllFolders == showAll)
                return;
            _options.ContactsShowAllFolders = showAll;
            await _options.SaveAsync(Session.Store);
            await ReloadAsync();
        };
        MenuNewFolder.Click += async (_, _) => await NewFolderAsync();
        MenuRenameFolder.Click += async (_, _) => await RenameFolderAsync();
        MenuDeleteFolder.Click += async (_, _) => await DeleteFolderAsync();
        SetUpDrop();

        // Both lists get the same handlers. Each closure captures its own list, so SelectAll acts
        // on the list that raised the key.
        foreach (var list in new[] { CardList, ContactList })
        {
            list.SelectionChanged += (_, _) => ShowCard();
            list.DoubleTapped += (_, _) => OpenSelectedAsync();
            list.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Delete)
                {
                    e.Handled = true;
                    // The task is started without waiting, and the key is marked handled at once.
                    _ = DeleteSelectedAsync();
                }
                else if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    _ = OpenSelectedAsync();
                }
                else if (e.Key == Key.C && e.KeyModifiers == PlatformKeys.Command)
                {
                    e.Handled = true;
                    _ = CopySelectedAsync();
                }
                else if (ShortcutMap.Current.Find(KeyChords.From(e), ShortcutScope.Contacts) == "Contacts.SelectAll")
                {
                    e.Handled = true;
                    list.SelectAll();
                }
            };
            list.ContextMenu = BuildContextMenu();
            SetUpDrag(list);
        }

        NewContactButton.Click += (_, _) => NewItem();
        NewGroupButton.Click += async (_, _) => await NewGroupAsync();
        OpenButton.Click += (_, _) => OpenSelectedAsync();
        DeleteButton.Click += (_, _) => DeleteSelectedAsync();
        MailButton.Click += (_, _) => MailSelectedAsync();
        MeetingButton.Click += (_, _) => MeetingSelectedAsync();
        MoveButton.Click += (_, _) => FolderTargetMenu(false).ShowAt(MoveButton);
        CopyButton.Click += (_, _) => FolderTargetMenu(true).ShowAt(CopyButton);
        CategorizeButton.Click += async (_, _) => (await CategoryFlyoutAsync()).ShowAt(CategorizeButton);
        CardsButton.Click += (_, _) => SetViewMode(true);
        ListButton.Click += (_, _) => SetViewMode(false);
        FolderButton.Click += (_, _) => ShowFolderButtonMenu();
        ImportButton.Click += (_, _) => ShowImportMenu();
        ExportButton.Click += async (_, _) => await ExportAsync();
        QrCodeButton.Click += (_, _) => ShowQrAsync();
        // Each header button passes a fixed column index from 0 to 5 to SortBy. For example,
        // SortEmail passes 2.
        foreach (var (button, column) in new[]
                 {
                     (SortName, 0), (SortCompany, 1), (SortEmail, 2), (SortBusinessPhone, 3), (SortMobile, 4), (SortCategories, 5)
                 })
        {
            button.Click += (_, _) => SortBy(column);
        }

        BuildAlphaBar();
        ApplyViewMode();
        UpdateButtons();
    }

    private ProfileSession Session => _session ?? throw new InvalidOperationException();
    private Window Owner => _owner ?? throw new InvalidOperationException();
    private ListBox ActiveList => _cardsMode ? CardList : ContactList;

    /// <summary>
    /// Maps the selected ContactEntry rows to their contacts. It gives an empty list when
    /// SelectedItems is null.
    /// </summary>
    private List<ContactItem> Selected => ActiveList.SelectedItems?.OfType<ContactEntry>().Select(e => e.Contact).ToList() ?? [];

    /// <summary>
    /// This is null whenever _selectedKey matches no contact folder Id, such as the AllKey start
    /// value.
    /// </summary>
    private FolderItem? CurrentFolder => _contactFolders.FirstOrDefault(f => f.Id == _selectedKey);

    public async Task AttachAsync(ProfileSession session, Window owner)
    {
        _session = session;
        _owner = owner;
        _options = await AppOptions.LoadAsync(session.Store);
        FolderScope.SelectedIndex = _options.ContactsShowAllFolders == false ? 0 : 1;
        // Only changes whose Collection is "contacts" trigger a reload. The refresher is not kept
        // in a field here.
        new ModuleRefresher(this, session, change => change.Collection == "contacts", ReloadAsync);
        // Without a default folder, _selectedKey keeps its previous value.
        var defaultFolder = await session.Items.GetDefaultFolderAsync(FolderKind.Contacts);
        if (defaultFolder is not null)
            _selectedKey = defaultFolder.Id;
        await ReloadAsync();
    }

    /// <summary>Ribbon-Suche: filtert die Kontaktliste.</summary>
    public void Search(string text)
    {
        // The text is trimmed, and the contacts reload in the background without waiting. Folders
        // are not reloaded.
        _search = text.Trim();
        _ = LoadContactsAsync();
    }

    /// <summary>Ribbon-Schaltfläche Neu: legt einen neuen Kontakt an.</summary>
    public void NewItem() => _ = NewContactAsync();

    private async Task ReloadAsync()
    {
        try
        {
            // Folders are loaded first, so the contact load sees the current folder list.
            // keepSelection asks it to keep the rows that were already selected.
            await LoadFoldersAsync();
            await LoadContactsAsync(keepSelection: true);
        }
        catch (Exception ex)
        {
            // Failures are only logged here. No dialog is shown, and the previous lists stay in
            // place.
            Log.Error("Kontakte laden", ex);
        }
    }
}
