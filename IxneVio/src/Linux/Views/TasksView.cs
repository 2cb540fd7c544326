/*
 * Implements the tasks module as a user control with a pane of task lists and fixed views, a
 * sortable task list and a quick-add box. The constructor wires each button, menu, key and header
 * event to handlers, and most of them save changed options to Session.Store before reloading or
 * refilling the list. _session and _owner stay null until AttachAsync, so the Session and Owner
 * properties throw before then, and several handlers check _session first. Handlers for selection
 * and the done check box return early while _filling is set. ReloadAsync loads the folders first
 * and then the list contents.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using MimeKit;
using System.Collections.ObjectModel;
using Color = Avalonia.Media.Color;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Aufgabenmodul: Aufgabenlisten mit Schnelleingabe im Kopf.
/// </summary>
public partial class TasksView : UserControl, IModuleView
{
    /// <summary>
    /// Keys with the "v:" prefix name the fixed views. _selectedKey holds either one of these or a
    /// list's Id, and SelectedList resolves only the latter.
    /// </summary>
    private const string AllKey = "v:all";
    private const string TodayKey = "v:today";
    private const string OverdueKey = "v:overdue";
    private const string DoneKey = "v:done";
    private const string FlaggedKey = "v:flagged";

    private ProfileSession? _session;
    private Window? _owner;
    private string? _selectedAccountId;
    private string? _pendingSelectId;
    private readonly ObservableCollection<PimFolderEntry> _folders = [];
    private AppOptions _options = new();
    private List<MailAccount> _accounts = [];
    private List<FolderItem> _lists = [];
    private List<CategoryItem> _categories = [];
    private Dictionary<string, string> _mailFolderNames = [];

    private List<TaskEntry> _rows = [];
    private string _selectedKey = AllKey;
    private string _search = string.Empty;
    private bool _sortDescending;
    /// <summary>
    /// Default sort column index, matched against the integer header tags passed to SortBy. Sorting
    /// starts ascending because _sortDescending starts false.
    /// </summary>
    private int _sortColumn = 2;
    private int _loadVersion;
    private bool _filling;
    private PointerPressedEventArgs? _dragStart;
    private Point _dragOrigin;

    private List<TaskItem> _dragged = [];

    public TasksView()
    {
        InitializeComponent();
        UiText.Apply(this);
        FolderList.ItemsSource = _folders;
        FolderList.SelectionChanged += async (_, _) => await FolderSelectedAsync();
        TaskList.SelectionChanged += (_, _) => { if (!_filling) UpdateSelectionUi(); };
        TaskList.DoubleTapped += (_, e) =>
        {
            // The walk up from the event source stops double-clicks on a row's check box from also
            // opening the item.
            if (e.Source is Visual source && FindParent<CheckBox>(source) is not null) return;
            OpenSelected();
        };
        // Tunnel routing lets OnListKeyDown see keys before the list control handles them itself.
        TaskList.AddHandler(KeyDownEvent, OnListKeyDown, RoutingStrategies.Tunnel);

        QuickAddBox.KeyDown += async (_, e) =>
        {
            // Both keys are marked handled so the text box does not process them further. Escape
            // discards the typed text and returns focus to the list, and Enter adds the task.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                QuickAddBox.Text = string.Empty;
                TaskList.Focus();
            }
            else if (e.Key == Key.Enter)
            {
                e.Handled = true;
                await QuickAddAsync();
            }
        };
        NewTaskButton.Click += (_, _) => NewItem();
        OpenButton.Click += (_, _) => OpenSelected();
        MenuOpen.Click += (_, _) => OpenSelected();
        DetailOpenLink.Click += (_, _) => OpenSelected();
        DeleteButton.Click += async (_, _) => await DeleteSelectedAsync();
        MenuCopyItems.Click += async (_, _) => await CopySelectedAsync();
        MenuDelete.Click += async (_, _) => await DeleteSelectedAsync();
        CompleteButton.Click += async (_, _) => await SetCompletedAsync(SelectedRows, true);
        MenuComplete.Click += async (_, _) => await SetCompletedAsync(SelectedRows, true);
        ReopenButton.Click += async (_, _) => await SetCompletedAsync(SelectedRows, false);
        MenuReopen.Click += async (_, _) => await SetCompletedAsync(SelectedRows, false);
        DueButton.Click += (_, _) => ShowDueMenu();
        CategorizeButton.Click += async (_, _) => await ShowCategoryMenuAsync();
        NewListButton.Click += async (_, _) => await NewListAsync();
        MenuNewList.Click += async (_, _) => await NewListAsync();
        RenameListButton.Click += async (_, _) => await RenameListAsync();
        MenuRenameList.Click += async (_, _) => await RenameListAsync();
        DeleteListButton.Click += async (_, _) => await DeleteListAsync();
        MenuDeleteList.Click += async (_, _) => await DeleteListAsync();
        FolderMenu.Opening += (_, _) =>
        {
            // Rename, delete and visibility only apply to a real list, so they are disabled while
            // a fixed view is selected.
            MenuRenameList.IsEnabled = MenuDeleteList.IsEnabled = MenuListSelected.IsEnabled = SelectedList is not null;
            MenuListSelected.IsChecked = SelectedList?.IsVisible ?? false;
        };
        MenuListSelected.Click += async (_, _) =>
        {
            var list = SelectedList;
            if (list is null) return;
            try
            {
                // The visibility change is saved and then everything reloads. Any failure,
                // including from the reload, shows an error dialog over the owner window.
                list.IsVisible = !list.IsVisible;
                await Session.Items.SaveFolderAsync(list);
                await ReloadAsync();
            }
            catch (Exception exc)
            {
                await Dialogs.ErrorAsync(Owner, WelnoTix.Localization.L.T("Aufgabenliste ein-/ausblenden"), exc);
            }
        };
        ShowDoneBox.IsCheckedChanged += async (_, _) =>
        {
            // The _filling guard keeps a programmatic check-state change during filling from being
            // saved as a user choice.
            if (_session is null || _filling) return;
            _options.TasksShowCompleted = ShowDoneBox.IsChecked == true;
            await _options.SaveAsync(Session.Store);
            FillList();
        };

        SetUpDrag(TaskList);
        SetUpDrop();
        FolderScope.SelectionChanged += async (_, _) =>
        {
            // Index 1 means all folders. If the stored option already matches, the handler returns
            // without saving or reloading.
            var all = FolderScope.SelectedIndex == 1;
            if (_session is null || _options.TasksShowAllFolders == all) return;
            _options.TasksShowAllFolders = all;
            await _options.SaveAsync(Session.Store);
            await ReloadAsync();
        };

        TaskMenu.Opening += (_, e) =>
        {
            var many = SelectedRows;
            if (many.Count == 0)
            {
                // With no selected rows the context menu is not shown at all.
                e.Cancel = true;
                return;
            }
            MenuOpen.IsEnabled = many.Count == 1;
            MenuComplete.IsEnabled = many.Any(r => !r.Completed);
            // Reopen is offered only for completed rows that carry a Task.
            MenuReopen.IsEnabled = many.Any(r => r.Completed && r.Task is not null);
            // In der gekennzeichneten Ansicht heißt „Löschen“ „Kennzeichnung entfernen“.
            MenuDelete.Header = _selectedKey == FlaggedKey
                ? WelnoTix.Localization.L.T("Kennzeichnung entfernen")
                : WelnoTix.Localization.L.T("Löschen");
        };

        foreach (var header in new[] { HeaderDone, HeaderSubject, HeaderDue, HeaderStart, HeaderStatus, HeaderPercent, HeaderPriority, HeaderCategories, HeaderFolder })
        {
            header.PointerPressed += (s, e) =>
            {
                // Only a left-button press sorts. The header's Tag string is parsed as the column
                // index.
                if (s is TextBlock t && t.Tag is string tag && e.GetCurrentPoint(null).Properties.IsLeftButtonPressed)
                    SortBy(int.Parse(tag));
            };
        }
        // Sets the initial enabled state of the commands before any session is attached.
        UpdateCommands();
    }

    /// <summary>Die Felder der Suchen-Leiste.</summary>
    public string[] SearchFieldNames { get; } = ItemSearchFields.Names(ItemSearchArea.Tasks);

    /// <summary>Meldung in der Statusleiste.</summary>
    public string Status => _status;
    private string _status = string.Empty;

    #region Laden

    /// <summary>
    /// Throws InvalidOperationException when used before AttachAsync has supplied a session.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException();
    private Window Owner => _owner ?? throw new InvalidOperationException();

    /// <summary>
    /// Returns an empty list rather than null when the list has no selection collection.
    /// </summary>
    private List<TaskEntry> SelectedRows => TaskList.SelectedItems?.OfType<TaskEntry>().ToList() ?? [];

    private FolderItem? SelectedList => _lists.FirstOrDefault(f => f.Id == _selectedKey);

    /// <summary>Options, refresher and first load are set up by InitializeAsync.</summary>
    public Task AttachAsync(ProfileSession session, Window owner) => InitializeAsync(session, owner);

    /// <summary>Suche aus der Suchen-Leiste heraus.</summary>
    public async void Search(string text)
    {
        // A null text becomes an empty search. The term is stored even without a session, so a
        // later load can pick it up.
        _search = text?.Trim() ?? string.Empty;
        if (_session is null) return;
        try
        {
            // Options are reloaded from the store before the search runs. Because this method is
            // async void, errors are logged here instead of being passed back to the caller.
            _options = await AppOptions.LoadAsync(Session.Store);
            await LoadListAsync();
        }
        catch (Exception exc) { Log.Error("Aufgaben suchen", exc); }
    }

    /// <summary>Neue Aufgabe.</summary>
    public void NewItem() => NewTaskAsync();

    /// <summary>Lädt Fächer und Inhalt neu.</summary>
    private async Task ReloadAsync()
    {
        if (_session is null) return;
        await LoadFoldersAsync();
        await LoadListAsync();
    }

    /// <summary>
    /// An account name that is not blank is shown as it is. Otherwise a local account shows
    /// "Persönliche Ordner" and any other account shows its e-mail address.
    /// </summary>
    private static string AccountName(MailAccount account) =>
        !string.IsNullOrWhiteSpace(account.Name) ? account.Name
        : account.Kind == AccountKind.Local ? "Persönliche Ordner" : account.EmailAddress;
    #endregion
}
