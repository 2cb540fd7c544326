/*
 * Drives the editor window for a single task: the fields are filled from a TaskItem when the
 * window opens, kept consistent with each other while the user edits, and written back to the same
 * TaskItem on save. A static registry keyed by task id holds at most one window per task, so
 * opening a task again brings its existing window forward. The _loading and _syncing flags stop
 * the change handlers from reacting to values the code sets itself. A text snapshot taken after
 * loading and after each save lets the closing handler tell whether there are unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Aufgabe im eigenen Fenster.
/// </summary>
public partial class TaskWindow : Window
{
    /// <summary>
    /// Maps a task id to its open window; ShowTask reuses entries, CloseFor closes them, SaveAsync
    /// re-registers the window and the Closed handler removes only its own entry.
    /// </summary>
    private static readonly Dictionary<string, TaskWindow> OpenWindows = [];

    private readonly ProfileSession? _session;
    private readonly TaskItem _task = new();
    private bool _isNew;
    private RecurrencePattern? _recurrence;
    private List<string> _categories = [];
    /// <summary>
    /// Starts true so the change handlers ignore the values LoadAsync writes into the controls;
    /// SaveAsync also sets it briefly while redisplaying a recurring task.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set while one of the status or percent controls is being changed in code, so the paired
    /// handler does not react and start a feedback loop.
    /// </summary>
    private bool _syncing;
    /// <summary>
    /// Field values joined as text at the last load or save; OnClosing compares against it to
    /// detect unsaved edits.
    /// </summary>
    private string _snapshot = string.Empty;
    /// <summary>
    /// Set by CloseConfirmed so that OnClosing lets the close go ahead without asking again.
    /// </summary>
    private bool _closeConfirmed;
    private bool _busy;

    private MailItem? _linkedMail;

    public TaskWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Wires up every control handler and registers the window under the task id; the fields
    /// themselves are filled later, in LoadAsync, when the window has opened.
    /// </summary>
    public TaskWindow(ProfileSession session, TaskItem task, bool isNew) : this()
    {
        _session = session;
        _task = task;
        _isNew = isNew;
        UiText.Apply(this);
        SaveButton.Click += async (_, _) => { if (await SaveAsync()) CloseConfirmed(); };
        DeleteButton.IsEnabled = !isNew;
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        CompleteButton.Click += async (_, _) =>
        {
            // Sets status and percent together under _syncing so that neither handler overrides
            // the other, then saves and closes only if the save succeeded.
            const int Full = 100;
            _syncing = true;
            StatusBox.SelectedIndex = (int)TaskState.Completed;
            PercentBox.Value = Full;
            _syncing = false;
            if (await SaveAsync()) CloseConfirmed();
        };
        CategorizeButton.Click += async (_, _) => await ShowCategoryMenuAsync(CategorizeButton);
        RecurrenceButton.Click += async (_, _) => await EditRecurrenceAsync();
        RecurrenceLink.Click += async (_, _) => await EditRecurrenceAsync();
        MailOpenLink.Click += async (_, _) => await OpenMailAsync();
        CategoriesArea.PointerPressed += async (_, _) => await ShowCategoryMenuAsync(CategoriesArea);
        StartCheck.IsCheckedChanged += (_, _) => { StartPicker.IsEnabled = StartCheck.IsChecked == true; StartChanged(); };
        StartPicker.SelectedDateChanged += (_, _) => StartChanged();
        DueCheck.IsCheckedChanged += (_, _) => { DuePicker.IsEnabled = DueCheck.IsChecked == true; DueChanged(); };
        DuePicker.SelectedDateChanged += (_, _) => DueChanged();
        StatusBox.SelectionChanged += (_, _) => StatusChanged();
        PercentBox.ValueChanged += (_, _) => PercentChanged();
        ReminderBox.IsCheckedChanged += (_, _) =>
            ReminderDate.IsEnabled = ReminderTime.IsEnabled = ReminderBox.IsChecked == true;
        SubjectBox.TextChanged += (_, _) => UpdateTitle();
        KeyDown += OnKeyDown;
        Closing += OnClosing;
        Opened += async (_, _) => await LoadAsync();
        // Removes the registry entry only if it still points to this window, so a newer window
        // registered for the same id stays listed.
        Closed += (_, _) =>
        {
            if (OpenWindows.TryGetValue(_task.Id, out var current) && current == this)
                OpenWindows.Remove(_task.Id);
        };
        OpenWindows[task.Id] = this;
    }

    /// <summary>
    /// Throws when the window was built with the parameterless constructor, because no session
    /// exists then.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException();

    /// <summary>
    /// Makes a deep copy through a JSON round trip, so the copy shares no references with the
    /// original; it throws if deserialization returns null.
    /// </summary>
    public static TaskItem Clone(TaskItem t) =>
        System.Text.Json.JsonSerializer.Deserialize<TaskItem>(
            System.Text.Json.JsonSerializer.Serialize(t)) ?? throw new InvalidOperationException();

    /// <summary>
    /// If a window for this task id is already open, it is restored from minimized and activated,
    /// and the isNew and task arguments are ignored; otherwise a new window opens, owned by the
    /// owner when one is given and visible.
    /// </summary>
    public static TaskWindow ShowTask(ProfileSession session, TaskItem task, bool isNew, Window? owner)
    {
        if (OpenWindows.TryGetValue(task.Id, out var existing))
        {
            if (existing.WindowState == WindowState.Minimized)
                existing.WindowState = WindowState.Normal;
            existing.Activate();
            return existing;
        }
        var window = new TaskWindow(session, task, isNew);
        if (owner is not null && owner.IsVisible)
            window.Show(owner);
        else
            window.Show();
        return window;
    }

    /// <summary>
    /// Closes through CloseConfirmed, which skips the unsaved-changes prompt; an unknown id does
    /// nothing.
    /// </summary>
    public static void CloseFor(string taskId)
    {
        if (OpenWindows.TryGetValue(taskId, out var window))
            window.CloseConfirmed();
    }

    // === Laden ==============================================================

    private async Task LoadAsync()
    {
        try
        {
            var t = _task;
            SubjectBox.Text = t.Subject;
            SetDate(StartCheck, StartPicker, t.StartDate);
            SetDate(DueCheck, DuePicker, t.DueDate);
            StatusBox.ItemsSource = Enum.GetValues<TaskState>().Select(TaskRules.StatusText).ToList();
            // The status list is built from the TaskState values in order, and the code treats a
            // list index as the TaskState value, so the enum must stay contiguous from zero; the
            // clamp keeps an out-of-range status on a valid entry.
            StatusBox.SelectedIndex = Math.Clamp((int)t.Status, 0, Enum.GetValues<TaskState>().Length - 1);
            PercentBox.Value = Math.Clamp(t.PercentComplete, 0, 100);
            PriorityBox.ItemsSource =
                (new[] { Importance.Low, Importance.Normal, Importance.High })
                .Select(TaskRules.PriorityText).ToList();
            // Clamped to 0–2 so that the index always falls within the three priority entries
            // listed above.
            PriorityBox.SelectedIndex = Math.Clamp((int)t.Importance, 0, 2);

            if (t.ReminderUtc is { } reminder)
            {
                var local = reminder.ToLocalTime();
                ReminderDate.SelectedDate = local.Date;
                ReminderTime.SelectedTime = local.TimeOfDay;
                ReminderBox.IsChecked = true;
            }
            else
            {
                // With no reminder, the reminder fields are still filled with a default, which is
                // the due date or today at 08:00, so that turning the reminder on starts from a
                // sensible time.
                ReminderDate.SelectedDate = t.DueDate is { } due
                    ? TaskRules.LocalDate(due)
                    : DateTime.Today;
                ReminderTime.SelectedTime = TimeSpan.FromHours(8);
                ReminderBox.IsChecked = false;
            }
            ReminderDate.IsEnabled = ReminderTime.IsEnabled = ReminderBox.IsChecked == true;

            BodyBox.Text = t.Body;
            _recurrence = t.Recurrence;
            RecurrenceLink.Content = RecurrenceExpander.Describe(_recurrence);
            _categories = [.. t.Categories];
            await ShowCategoriesAsync();
            await LoadListsAsync();
            await ShowLinkedMailAsync();

            UpdateTitle();
            UpdateInfo();
            // _loading is cleared before the snapshot is taken, so the snapshot reflects the fully
            // loaded fields.
            _loading = false;
            _snapshot = Snapshot();
            if (_isNew) SubjectBox.Focus();
        }
        catch (Exception exception)
        {
            // Clears _loading even on failure so that the edit handlers and SaveAsync work
            // afterwards.
            _loading = false;
            await Dialogs.ErrorAsync(this, L.T("Aufgabe"), exception);
        }
    }

    /// <summary>
    /// Without a value, the checkbox is cleared and the picker is disabled but shows today, so that
    /// enabling it later starts from the current date.
    /// </summary>
    private static void SetDate(CheckBox check, CalendarDatePicker picker, DateTime? value)
    {
        check.IsChecked = value.HasValue;
        picker.SelectedDate = value.HasValue ? TaskRules.LocalDate(value.Value) : DateTime.Today;
        picker.IsEnabled = value.HasValue;
    }

    /// <summary>
    /// Lists the task folders account by account in sorted account order, with top-level folders
    /// first and then by name. Each entry reads "folder (account)", and an account without a name
    /// falls back to a local label or its email address. Folders whose account is not among the
    /// loaded accounts are left out.
    /// </summary>
    private async Task LoadListsAsync()
    {
        var accounts = PimFolders.SortAccounts(await Session.Accounts.GetAllAsync());
        var folders = await Session.Items.GetFoldersAsync(FolderKind.Tasks);
        var choices = new List<ListChoice>();
        foreach (var account in accounts)
        {
            var accountName = string.IsNullOrWhiteSpace(account.Name)
                ? (account.Kind == AccountKind.Local ? "Persönliche Ordner" : account.EmailAddress)
                : account.Name;
            choices.AddRange(folders.Where(f => f.AccountId == account.Id)
                .OrderBy(f => f.ParentId is null ? 0 : 1).ThenBy(f => f.Name)
                .Select(f => new ListChoice(f, $"{f.Name} ({accountName})")));
        }
        FolderBox.ItemsSource = choices;
        // Preselects the task's own folder, or the first entry when it is not found or the task
        // has no folder yet.
        FolderBox.SelectedItem = choices.FirstOrDefault(l => l.Folder.Id == _task.FolderId)
            ?? choices.FirstOrDefault();
        FolderBox.IsEnabled = _isNew;   // bestehende Aufgabe bleibt in ihrer Liste
    }

    private async Task ShowLinkedMailAsync()
    {
        // A lookup failure is only logged; _linkedMail stays null and the mail panel stays hidden.
        try { _linkedMail = await TaskMailLink.FindMailAsync(Session, _task); }
        catch (Exception exception) { Log.Error("Aufgabe: verknüpfte E-Mail laden", exception); }
        if (_linkedMail is null) return;
        MailFromText.Text = L.T("E-Mail von {0} · {1:dd.MM.yyyy HH:mm}",
            _linkedMail.FromDisplay, _linkedMail.ReceivedUtc.ToLocalTime());
        MailBodyBox.Text = TaskMailLink.BodyText(_linkedMail);
        MailPanel.IsVisible = true;
    }

    // === E-Mail im eigenen Fenster öffnen ===================================

    private async Task OpenMailAsync()
    {
        if (_linkedMail is null) return;
        try
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            var accounts = await Session.Accounts.GetAllAsync();
            var folders = new List<FolderItem>();
            foreach (var account in accounts)
                folders.AddRange(await Session.Store.GetFoldersAsync(account.Id));
            var tree = new MailFolderTree(accounts, folders);
            new MessageWindow(Session, options, () => tree, _linkedMail).Show(this);
        }
        catch (Exception exception)
        {
            await Dialogs.ErrorAsync(this, L.T("E-Mail anzeigen"), exception);
        }
    }

    // === Sicht ==============================================================

    private void UpdateTitle()
    {
        var subject = (SubjectBox.Text ?? string.Empty).Trim();
        Title = (subject.Length == 0 ? L.T("Unbenannte Aufgabe") : subject) + L.T(" – Aufgabe");
    }

    /// <summary>
    /// Builds the info bar text from the displayed status and due date rather than the stored task.
    /// For example, a due date 3 days back gives days = -3 ("overdue for 3 days"), and any negative
    /// day count switches to the danger colours. Completed tasks show their completion date when
    /// one is known.
    /// </summary>
    private void UpdateInfo()
    {
        IBrush background = AppTheme.Brush("AccentLight");
        IBrush foreground = AppTheme.Brush("AccentDark");
        string text;
        if (StatusBox.SelectedIndex == (int)TaskState.Completed)
            text = _task.CompletedUtc is { } done ? L.T("Erledigt am {0:dddd, dd.MM.yyyy}", done.ToLocalTime()) : L.T("Erledigt");
        else if (DueCheck.IsChecked == true && DuePicker.SelectedDate is { } selected)
        {
            int days = (selected.Date - DateTime.Today).Days;
            text = days < -1
                ? L.T("Überfällig seit {0} Tagen", -days)
                : days == -1
                    ? L.T("Seit gestern überfällig")
                    : days == 0
                        ? L.T("Heute fällig")
                        : days == 1
                            ? L.T("Morgen fällig")
                            : L.T("Fällig in {0} Tagen", days);
            if (days < 0)
            {
                background = AppTheme.Brush("DangerLight");
                foreground = AppTheme.Brush("Danger");
            }
        }
        else
        {
            text = L.T("Kein Fälligkeitsdatum");
        }
        // The recurrence description is appended only while the task is not completed.
        if (_recurrence is { Frequency: not RecurrenceFrequency.None } && StatusBox.SelectedIndex != (int)TaskState.Completed)
            text += " · " + RecurrenceExpander.Describe(_recurrence);
        if (!string.IsNullOrEmpty(_task.LinkedMailId))
            text += L.T(" · Aus einer gekennzeichneten E-Mail");
        InfoText.Text = text;
        InfoText.Foreground = foreground;
        InfoBar.Background = background;
    }

    // === Dialogfluss (lokal) ================================================

    private void StartChanged()
    {
        if (_loading || StartCheck.IsChecked != true || StartPicker.SelectedDate is not { } start)
            return;
        if (DueCheck.IsChecked == true
            && DuePicker.SelectedDate is { } currentDue && currentDue.Date < start.Date)
            DuePicker.SelectedDate = start.Date;
        if (ReminderDate.SelectedDate is { } remindOn && remindOn.Date < start.Date)
            ReminderDate.SelectedDate = start.Date;
        UpdateInfo();
    }

    /// <summary>
    /// While the reminder is off, its date follows the due date, so that a later switch-on starts
    /// on the due day.
    /// </summary>
    private void DueChanged()
    {
        if (_loading) return;
        if (ReminderBox.IsChecked != true && DueCheck.IsChecked == true
            && DuePicker.SelectedDate is { } selected)
            ReminderDate.SelectedDate = selected.Date;
        UpdateInfo();
    }

    /// <summary>
    /// Choosing Completed sets the percentage to 100. Leaving Completed while the percentage is 100
    /// resets it to 0, so the two controls never contradict each other.
    /// </summary>
    private void StatusChanged()
    {
        const int Full = 100;
        if (_loading || _syncing || StatusBox.SelectedIndex < 0) return;
        _syncing = true;
        try
        {
            if (StatusBox.SelectedIndex == (int)TaskState.Completed) PercentBox.Value = Full;
            else if (PercentBox.Value == Full) PercentBox.Value = 0;
        }
        finally { _syncing = false; }
        UpdateInfo();
    }

    /// <summary>
    /// A value of 100 marks the task completed, and going below 100 from Completed falls back to in
    /// progress, or to not started at 0. Any value above 0 moves a not-started task to in progress.
    /// For example, 40 while Completed gives in progress.
    /// </summary>
    private void PercentChanged()
    {
        if (_loading || _syncing || StatusBox.SelectedIndex < 0) return;
        _syncing = true;
        try
        {
            decimal value = PercentBox.Value ?? 0;
            var status = (TaskState)StatusBox.SelectedIndex;
            if (value == 100) StatusBox.SelectedIndex = (int)TaskState.Completed;
            else if (status == TaskState.Completed)
                StatusBox.SelectedIndex = value > 0 ? (int)TaskState.InProgress : (int)TaskState.NotStarted;
            else if (value > 0 && status == TaskState.NotStarted)
                StatusBox.SelectedIndex = (int)TaskState.InProgress;
        }
        finally { _syncing = false; }
        UpdateInfo();
    }

    // === Wiederkehrendes ====================================================

    private async Task EditRecurrenceAsync()
    {
        // The pattern is anchored on the due date, or the start date if there is none, and
        // otherwise today.
        DateTime from;
        if (DueCheck.IsChecked == true && DuePicker.SelectedDate is { } due)
            from = due.Date;
        else if (StartCheck.IsChecked == true && StartPicker.SelectedDate is { } begin)
            from = begin.Date;
        else
            from = DateTime.Today;
        var result = await new RecurrenceWindow(_recurrence, from).ShowDialog<RecurrenceResult?>(this);
        // A null result means the dialog was cancelled; a result whose Pattern is null removes the
        // recurrence.
        if (result is null) return;
        _recurrence = result.Pattern;
        RecurrenceLink.Content = RecurrenceExpander.Describe(_recurrence);
        // Sets the due date to the first occurrence and turns it on. The start date is switched
        // off if it lies after that occurrence, so the task still passes SaveAsync's
        // start-before-due check.
        if (_recurrence is not null
            && TaskRules.FirstDue(_recurrence, from) is { } first)
        {
            if (StartCheck.IsChecked == true && StartPicker.SelectedDate is { } beginning
                && beginning.Date > first.Date)
                StartCheck.IsChecked = false;
            DuePicker.SelectedDate = first.Date;
            DueCheck.IsChecked = true;
        }
        UpdateInfo();
    }

    // === Kategorien =========================================================

    private async Task ShowCategoryMenuAsync(Control anchor)
    {
        try
        {
            // The callback toggles the category in the local list and refreshes the chips without
            // awaiting them; nothing is stored until the task is saved.
            var menu = await CategoryMenu.BuildAsync(Session, _categories,
                name =>
                {
                    _categories = CategoryMenu.Toggle(_categories, name);
                    _ = ShowCategoriesAsync();
                    return Task.CompletedTask;
                });
            menu.ShowAt(anchor);
        }
        catch (Exception exception)
        {
            Log.Error("Aufgabe: Kategorien", exception);
        }
    }

    /// <summary>
    /// Rebuilds the category chips from _categories, or shows the empty placeholder when there are
    /// none.
    /// </summary>
    private async Task ShowCategoriesAsync()
    {
        var masters = await Session.Items.GetCategoriesAsync();
        CategoryPanel.Children.Clear();
        if (_categories.Count == 0)
        {
            CategoryPanel.Children.Add(CategoriesEmpty);
            return;
        }
        // The colours are padded with gray, so a category without a colour still gets a chip; Zip
        // stops at the category count.
        foreach (var (name, dot) in _categories.Zip(CategoryMenu.Dots(_categories, masters)
                     .Concat(Enumerable.Repeat<Avalonia.Media.IBrush>(Avalonia.Media.Brushes.Gray, _categories.Count))))
        {
            CategoryPanel.Children.Add(new Border
            {
                Background = dot,
                CornerRadius = new Avalonia.CornerRadius(9),
                Padding = new Avalonia.Thickness(9, 2),
                Margin = new Avalonia.Thickness(0, 0, 6, 0),
                Child = new TextBlock
                {
                    Text = name,
                    Foreground = Avalonia.Media.Brushes.White,
                    FontSize = 12,
                },
            });
        }
    }

    // === Speichern / Löschen ================================================

    private string Snapshot() =>
        string.Join("\x1f",
            SubjectBox.Text, FolderBox.SelectedIndex, StartCheck.IsChecked, StartPicker.SelectedDate?.Ticks,
            DueCheck.IsChecked, DuePicker.SelectedDate?.Ticks, StatusBox.SelectedIndex, PercentBox.Value,
            PriorityBox.SelectedIndex, ReminderBox.IsChecked, ReminderDate.SelectedDate?.Ticks,
            ReminderTime.SelectedTime?.Ticks, string.Join(",", _categories), BodyBox.Text,
            RecurrenceExpander.Describe(_recurrence));

    /// <summary>
    /// Returns true only when the task was written. It does nothing while loading or while another
    /// save is running. It refuses a start after due, a recurring task without a due date and a
    /// task with neither a folder nor a chosen list, and it moves focus to the offending field
    /// where one exists.
    /// </summary>
    private async Task<bool> SaveAsync()
    {
        if (_busy || _loading) return false;
        DateTime? start = StartCheck.IsChecked == true
            ? (StartPicker.SelectedDate ?? DateTime.Today).Date : null;
        DateTime? due = DueCheck.IsChecked == true
            ? (DuePicker.SelectedDate ?? DateTime.Today).Date : null;
        if (start is { } begin && due is { } terminus && begin > terminus)
        {
            await Dialogs.InfoAsync(this, L.T("Aufgabe"), L.T("Der Beginn liegt nach dem Fälligkeitsdatum."));
            StartPicker.Focus();
            return false;
        }
        if (_recurrence is not null && due is null)
        {
            await Dialogs.InfoAsync(this, L.T("Aufgabe"), L.T("Eine wiederkehrende Aufgabe braucht ein Fälligkeitsdatum."));
            DuePicker.Focus();
            return false;
        }
        if (string.IsNullOrEmpty(_task.FolderId) && FolderBox.SelectedItem is not ListChoice)
        {
            await Dialogs.InfoAsync(this, L.T("Aufgabe"), L.T("Bitte wählen Sie eine Aufgabenliste."));
            return false;
        }
        _busy = true;
        try
        {
            var task = _task;
            task.Subject = (SubjectBox.Text ?? string.Empty).Trim();
            // The folder is taken from the list only for new tasks; an existing task keeps its
            // folder.
            if (_isNew && FolderBox.SelectedItem is ListChoice choice)
            {
                task.FolderId = choice.Folder.Id;
                task.AccountId = choice.Folder.AccountId;
            }
            task.StartDate = start is { } fb ? TaskRules.FloatingDate(fb) : null;
            task.DueDate = due is { } fd ? TaskRules.FloatingDate(fd) : null;
            task.Status = (TaskState)Math.Max(0, StatusBox.SelectedIndex);
            task.PercentComplete = (int)(PercentBox.Value ?? 0);
            task.Importance = PriorityBox.SelectedIndex < 0 ? Importance.Normal : (Importance)PriorityBox.SelectedIndex;
            // Combines the picked local date and time, with 08:00 when no time is set, and
            // converts them to UTC. For example, a date plus 09:30 local becomes the matching UTC
            // instant.
            DateTime? reminder = ReminderBox.IsChecked == true
                ? DateTime.SpecifyKind((ReminderDate.SelectedDate ?? DateTime.Today).Date
                        + (ReminderTime.SelectedTime ?? TimeSpan.FromHours(8)), DateTimeKind.Local)
                    .ToUniversalTime()
                : null;
            // The dismissed flag is reset only when the reminder actually changes to a new time,
            // so an unchanged reminder keeps its dismissed state.
            if (reminder != task.ReminderUtc)
            {
                if (reminder is not null) task.ReminderDismissed = false;
                task.ReminderUtc = reminder;
            }
            task.Recurrence = _recurrence;
            task.Categories = [.. _categories];
            task.Body = BodyBox.Text ?? string.Empty;
            await Session.Items.SaveTaskAsync(task);

            _isNew = false;
            DeleteButton.IsEnabled = true;
            FolderBox.IsEnabled = false;
            OpenWindows[task.Id] = this;
            // For a recurring task, the dates, status, percent and reminder are redisplayed from
            // the saved task, with _loading set so the change handlers don't adjust these values
            // again.
            if (task.IsRecurring)
            {
                _loading = true;
                SetDate(StartCheck, StartPicker, task.StartDate);
                SetDate(DueCheck, DuePicker, task.DueDate);
                StatusBox.SelectedIndex = (int)task.Status;
                PercentBox.Value = task.PercentComplete;
                if (task.ReminderUtc is { } rem)
                {
                    var local = rem.ToLocalTime();
                    ReminderDate.SelectedDate = local.Date;
                    ReminderTime.SelectedTime = local.TimeOfDay;
                }
                _loading = false;
            }
            UpdateInfo();
            // A fresh snapshot marks the saved state as unchanged for the close prompt.
            _snapshot = Snapshot();
            return true;
        }
        catch (Exception exception)
        {
            await Dialogs.ErrorAsync(this, L.T("Aufgabe speichern"), exception);
            return false;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// A task that was never saved has nothing to delete; after confirmation the task is deleted
    /// and the window closes without the unsaved-changes prompt.
    /// </summary>
    private async Task DeleteAsync()
    {
        if (_isNew) return;
        if (!await Dialogs.ConfirmAsync(this, L.T("Aufgabe löschen"), L.T("Diese Aufgabe löschen?")))
            return;
        try
        {
            await Session.Items.DeleteTaskAsync(_task);
            CloseConfirmed();
        }
        catch (Exception exception)
        {
            await Dialogs.ErrorAsync(this, L.T("Aufgabe löschen"), exception);
        }
    }

    /// <summary>
    /// The save shortcut saves without closing. Escape goes through a normal Close, so the
    /// unsaved-changes prompt still applies.
    /// </summary>
    private async void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.S && e.KeyModifiers == PlatformKeys.Command)
        {
            e.Handled = true;
            await SaveAsync();
            return;
        }
        if (e.Key == Key.Escape && e.KeyModifiers == KeyModifiers.None)
        {
            e.Handled = true;
            Close();
        }
    }

    private void CloseConfirmed()
    {
        _closeConfirmed = true;
        Close();
    }

    /// <summary>
    /// Closing is allowed directly when it was already confirmed, while loading or when nothing
    /// changed. Otherwise the close is cancelled and the user is asked: Yes saves and closes only
    /// if the save worked, No closes without saving, and any other answer keeps the window open.
    /// </summary>
    private async void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_closeConfirmed || _loading || Snapshot() == _snapshot) return;
        e.Cancel = true;
        var answer = await new DialogWindow(L.T("Aufgabe"),
            L.T("Möchten Sie die Änderungen an dieser Aufgabe speichern?"),
            [L.T("Ja"), L.T("Nein"), L.T("Abbrechen")]).ShowDialog<int>(this);
        bool close = answer == 0 ? await SaveAsync() : answer == 1;
        if (close) CloseConfirmed();
    }

    /// <summary>
    /// Pairs a task folder with its display text; ToString supplies the text the list box shows.
    /// </summary>
    private sealed record ListChoice(FolderItem Folder, string Text)
    {
        public override string ToString() => Text;
    }
}
