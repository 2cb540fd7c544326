/*
 * Edits one stored task in a window. Populate copies the task into the controls, and the Load
 * handler then fills the task-list dropdown, the profile's categories and the linked e-mail
 * asynchronously. While the user edits, change handlers set a dirty flag and keep the start, due
 * and reminder dates and the status and percent fields in step. Saving checks the dates, the
 * recurrence and the list choice, copies the controls back into the task with Collect and stores
 * it through the session. A static map keyed by task id lets ShowTask bring forward an open window
 * for a task instead of opening a second one.
 */
using System.ComponentModel;
using System.Drawing;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// A to‑do form — displays and edits a task: subject, start and due dates, status,
/// priority, progress, a reminder, a recurring pattern, notes, the list it lives in and
/// its categories.
/// </summary>
public class TaskForm : Form
{
    /// <summary>
    /// ShowTask and SaveAsync add entries, and FormClosed removes an entry only when it is that
    /// window. The map is static, so every instance shares it.
    /// </summary>
    private static readonly Dictionary<string, TaskForm> OpenForms = new();

    /// <summary>
    /// Null only for a form built with the designer constructor; Load and SaveAsync return at once
    /// in that case.
    /// </summary>
    private readonly ProfileSession? _session;
    private readonly TaskItem _task;
    /// <summary>
    /// True until the first successful save. It decides whether Delete is enabled, whether the list
    /// can be chosen and whether Collect writes the folder and account.
    /// </summary>
    private bool _isNew;
    /// <summary>
    /// Starts true, so change events raised while the constructor builds and translates the
    /// controls neither mark the form dirty nor move dates.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set while a status or percent handler writes to the other control, so the echoed change
    /// event returns at once instead of bouncing back.
    /// </summary>
    private bool _syncing;
    /// <summary>
    /// Cleared by Populate and by a successful save; FormClosing asks about saving only while it is
    /// set.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// Set just before a programmatic Close after saving or deleting, or from CloseFor, so
    /// FormClosing skips the save prompt.
    /// </summary>
    private bool _closeConfirmed;
    /// <summary>
    /// Blocks a second save from starting while one is still awaited, for example Ctrl+S pressed
    /// during a save.
    /// </summary>
    private bool _busy;

    /// <summary>The recurring pattern being edited; <c>null</c> when not recurring.</summary>
    private RecurrencePattern? _recurrence;

    /// <summary>The categories this task carries.</summary>
    private List<string> _categories = new();

    /// <summary>All categories of the profile, offered in the categorize menu.</summary>
    private List<CategoryItem> _allCategories = new();

    /// <summary>The e‑mail this task was made from, shown in a small frame above the
    /// notes; <c>null</c> when it was created another way.</summary>
    private MailItem? _linkedMail;

    /// <summary>Designer constructor — the app always opens a task with a store item.</summary>
    public TaskForm()
    {
        // Must run first, because the localizer and the spell check work on controls it creates.
        InitializeComponent();
        // Translate every caption to the active UI language.
        Localizer.Apply(this);
        // Spell checking for the text areas.
        TextBoxSpellCheck.Attach(txtSubject);
        TextBoxSpellCheck.Attach(txtBody);
        _task = new TaskItem();
    }

    /// <summary>
    /// Chains to the designer constructor so the controls exist before the session and the real
    /// task are stored.
    /// </summary>
    public TaskForm(ProfileSession session, TaskItem task, bool isNew) : this()
    {
        _session = session;
        _task = task;
        _isNew = isNew;
    }

    /// <summary>The store id of this task, for the search index.</summary>
    public string TaskId => _task.Id;

    /// <summary>
    /// Opens the task window for a task — and re‑opens (and brings forward) an already
    /// open window for it instead of creating a second one.
    /// </summary>
    public static TaskForm ShowTask(ProfileSession session, TaskItem task, bool isNew)
    {
        // A disposed entry counts as absent and is replaced by the new window below.
        if (OpenForms.TryGetValue(task.Id, out var existing) && !existing.IsDisposed)
        {
            if (existing.WindowState == FormWindowState.Minimized)
                existing.WindowState = FormWindowState.Normal;
            existing.Activate();
            // When a window already exists, the isNew argument of this call has no effect.
            return existing;
        }
        var form = new TaskForm(session, task, isNew);
        // Registered under the id the task has now; SaveAsync registers the window again under the
        // task's id after each save.
        OpenForms[task.Id] = form;
        form.Show();
        return form;
    }

    /// <summary>Closes the open window for this task — after it was deleted elsewhere.</summary>
    public static void CloseFor(string taskId)
    {
        if (OpenForms.TryGetValue(taskId, out var form) && !form.IsDisposed)
        {
            // Unsaved edits in that window are dropped without a prompt.
            form._closeConfirmed = true;
            form.Close();
        }
    }

    // ---------------------------------------------------------------------
    // Loading
    // ---------------------------------------------------------------------
    private async void TaskForm_Load(object? sender, EventArgs e)
    {
        Icon = IxneVioAppContext.WindowIcon;
        // A form without a session is neither themed nor filled.
        if (_session is null) return;
        Theme.Apply(toolStrip);
        btnSaveClose.Image = AppIcons.Large(AppIcon.Save);
        btnComplete.Image = AppIcons.Large(AppIcon.Check);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnRecurrence.Image = AppIcons.Large(AppIcon.Recurrence);
        ddCategorize.Image = AppIcons.Large(AppIcon.Category);
        // Runs before the awaits, so the fields show the task at once and the lists arrive later.
        Populate();
        try
        {
            // Both loads share one try block: if the folders fail, the categories are not fetched
            // and the categorize menu works on an empty list.
            await LoadFoldersAsync();
            _allCategories = await _session.Items.GetCategoriesAsync();
        }
        catch (Exception ex)
        {
            Log.Error("Aufgabe: Listen laden", ex);
        }
        // Runs even when the lists failed, because it catches its own errors.
        await ShowLinkedMailAsync();
        if (_isNew) txtSubject.Focus();
    }

    /// <summary>Loads the task's e‑mail, if it has one, and shows the frame above the notes.</summary>
    private async Task ShowLinkedMailAsync()
    {
        // Load has already returned when the session is null, so a session is present here.
        try { _linkedMail = await TaskMailLink.FindMailAsync(_session!, _task); }
        catch (Exception ex) { Log.Error("Aufgabe: verknüpfte E-Mail laden", ex); }
        // The window may have been closed during the await; in that case no control is touched.
        if (_linkedMail is null || IsDisposed) return;
        lblMailFrom.Text = L.T("E-Mail von {0} · {1:dd.MM.yyyy HH:mm}", _linkedMail.FromDisplay, _linkedMail.ReceivedUtc.ToLocalTime());
        // Line breaks brought to one form, then to the platform's.
        txtMailBody.Text = TaskMailLink.BodyText(_linkedMail)
            .Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        // The mail pane starts collapsed and opens only when a mail was found.
        splitBody.Panel1Collapsed = false;
        // Integer arithmetic. A height of 200 puts the splitter at 120, so the mail takes the
        // upper three fifths. At 120 or less, the splitter keeps its designer distance.
        if (splitBody.Height > 120) splitBody.SplitterDistance = splitBody.Height * 3 / 5;
    }

    /// <summary>Opens the e‑mail this task was made from in the mail module.</summary>
    private void lnkMailOpen_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // Does nothing when no mail was loaded.
        if (_linkedMail is not null) IxneVioAppContext.Current.ShowItem(AppModule.Mail, _linkedMail.Id);
    }

    /// <summary>
    /// Copies the task into the controls under the loading flag, so the change handlers neither
    /// mark the form dirty nor adjust other dates. It also runs again after a recurring task is
    /// saved.
    /// </summary>
    private void Populate()
    {
        _loading = true;
        try
        {
            txtSubject.Text = _task.Subject;
            SetDate(dtpStart, _task.StartDate);
            SetDate(dtpDue, _task.DueDate);
            // Keeps the enum value inside the list. With five items, a value of 7 selects index 4
            // and a negative value selects index 0.
            cboStatus.SelectedIndex = Math.Clamp((int)_task.Status, 0, cboStatus.Items.Count - 1);
            numPercent.Value = Math.Clamp(_task.PercentComplete, 0, 100);
            cboPriority.SelectedIndex = Math.Clamp((int)_task.Importance, 0, cboPriority.Items.Count - 1);
            if (_task.ReminderUtc is { } reminder)
            {
                var local = reminder.ToLocalTime();
                // The date picker keeps the day, and the time picker gets today's date plus the
                // time of day, because Collect reads only its hour and minute.
                dtpReminderDate.Value = local.Date;
                dtpReminderTime.Value = DateTime.Today.Add(local.TimeOfDay);
                chkReminder.Checked = true;
            }
            else
            {
                // With no reminder, the form proposes the due day, or today, at 08:00, ready for
                // when the box is ticked.
                dtpReminderDate.Value = _task.DueDate is { } due ? TaskNoteUi.LocalDate(due) : DateTime.Today;
                dtpReminderTime.Value = DateTime.Today.AddHours(8);
                chkReminder.Checked = false;
            }
            // Called here as well, because the checkbox event does not fire when Checked keeps its
            // value.
            EnableReminder();
            _recurrence = _task.Recurrence;
            lnkRecurrence.Text = RecurrenceExpander.Describe(_recurrence);
            // A copy, so menu edits reach the task only through Collect.
            _categories = _task.Categories.ToList();
            UpdateCategoriesLabel();
            // CRLF is first reduced to LF so it is not doubled. For example "a\r\nb" becomes
            // "a\nb" and then "a" plus a platform line break plus "b".
            txtBody.Text = (_task.Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            // A task that is not yet stored cannot be deleted, and only a new task may choose its
            // list.
            btnDelete.Enabled = !_isNew;
            cboFolder.Enabled = _isNew;
            UpdateTitle();
            UpdateInfo();
        }
        finally { _loading = false; }
        _dirty = false;
    }

    /// <summary>
    /// Collect reads the picker's Checked flag to decide whether the date is stored or null.
    /// </summary>
    private static void SetDate(DateTimePicker picker, DateTime? value)
    {
        if (value is { } date)
        {
            picker.Value = TaskNoteUi.LocalDate(date);
            picker.Checked = true;
        }
        else
        {
            picker.Value = DateTime.Today;     // leaves a value for the picker to show
            picker.Checked = false;
        }
    }

    /// <summary>Fills the task‑list dropdown with the task folders of every mail account.</summary>
    private async Task LoadFoldersAsync()
    {
        // Folders of every account are fetched in one call and grouped per account below.
        var accounts = TaskNoteUi.SortAccounts(await _session!.Accounts.GetAllAsync());
        var folders = await _session.Items.GetFoldersAsync(FolderKind.Tasks);
        // Set again, because this runs after Populate has finished and Clear or a selection would
        // otherwise mark the form dirty.
        _loading = true;
        try
        {
            cboFolder.BeginUpdate();
            cboFolder.Items.Clear();
            foreach (var account in accounts)
            {
                // Root folders first, then their sub‑folders.
                var accountFolders = folders.Where(f => f.AccountId == account.Id)
                    .OrderBy(f => f.ParentId is null ? 0 : 1).ThenBy(f => f.Name).ToList();
                foreach (var folder in accountFolders)
                {
                    // Adding the account name tells apart lists with the same name in different
                    // accounts.
                    var choice = new FolderChoice(folder, $"{folder.Name} ({TaskNoteUi.AccountName(account)})");
                    cboFolder.Items.Add(choice);
                    if (folder.Id == _task.FolderId) cboFolder.SelectedItem = choice;
                }
            }
            // With no matching list, the first row is chosen. An empty dropdown leaves nothing
            // selected, and SaveAsync then refuses a task without a FolderId.
            if (cboFolder.SelectedIndex < 0 && cboFolder.Items.Count > 0) cboFolder.SelectedIndex = 0;
            cboFolder.EndUpdate();
        }
        finally { _loading = false; }
    }

    /// <summary>A task list in the dropdown — the row text says where it belongs (its account).</summary>
    private sealed class FolderChoice
    {
        /// <summary>
        /// ToString returns Text, which the combo box shows as the row caption.
        /// </summary>
        public FolderChoice(FolderItem folder, string text)
        {
            Folder = folder;
            Text = text;
        }

        public FolderItem Folder { get; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    // ---------------------------------------------------------------------
    // Display
    // ---------------------------------------------------------------------
    private void UpdateTitle()
    {
        // Runs on every keystroke in the subject; a blank subject gives a placeholder title.
        var subject = txtSubject.Text.Trim();
        Text = (subject.Length == 0 ? L.T("Unbenannte Aufgabe") : subject) + L.T(" – Aufgabe");
    }

    /// <summary>The hint bar above the fields.</summary>
    private void UpdateInfo()
    {
        var back = Theme.AccentLight;
        var fore = Theme.AccentDark;
        string text;
        // Index 2 is the third status entry, which the status and percent handlers tie to 100
        // percent.
        if (cboStatus.SelectedIndex == 2)
        {
            // The completion date appears only when the task already has CompletedUtc; otherwise
            // just the plain word is shown.
            text = _task.CompletedUtc is { } done
                ? L.T("Erledigt am {0:dddd, dd.MM.yyyy}", done.ToLocalTime())
                : L.T("Erledigt");
        }
        else if (dtpDue.Checked)
        {
            // Whole days between midnights. A due date three days ago gives -3 and the first case;
            // yesterday gives -1 and tomorrow gives 1.
            var diff = (dtpDue.Value.Date - DateTime.Today).Days;
            text = diff switch
            {
                < -1 => L.T("Überfällig seit {0} Tagen", -diff),
                -1 => L.T("Seit gestern überfällig"),
                0 => L.T("Heute fällig"),
                1 => L.T("Morgen fällig"),
                _ => L.T("Fällig in {0} Tagen", diff),
            };
            // Any negative difference switches the bar to warning colours.
            if (diff < 0) { back = Color.FromArgb(253, 231, 228); fore = Theme.Danger; }
        }
        else
        {
            text = L.T("Kein Fälligkeitsdatum");
        }
        // A pattern with frequency None, or a completed status, adds no recurrence text.
        if (_recurrence is not null && _recurrence.Frequency != RecurrenceFrequency.None && cboStatus.SelectedIndex != 2)
            text += $" · {RecurrenceExpander.Describe(_recurrence)}";
        // Goes by the task's stored LinkedMailId, whether or not the mail could be loaded.
        if (!string.IsNullOrEmpty(_task.LinkedMailId)) text += L.T(" · Aus einer gekennzeichneten E-Mail");
        lblInfo.Text = text;
        lblInfo.BackColor = back;
        lblInfo.ForeColor = fore;
    }

    private void UpdateCategoriesLabel()
    {
        // With no categories, a click hint is shown in the muted colour.
        lblCategories.Text = _categories.Count == 0
            ? L.T("(keine – zum Zuordnen klicken)")
            : string.Join(", ", _categories);
        lblCategories.ForeColor = _categories.Count == 0 ? Theme.TextMuted : Theme.Text;
    }

    private void EnableReminder()
    {
        dtpReminderDate.Enabled = chkReminder.Checked;
        dtpReminderTime.Enabled = chkReminder.Checked;
    }

    /// <summary>
    /// Does nothing while the loading flag is set.
    /// </summary>
    private void MarkDirty() { if (!_loading) _dirty = true; }

    private void Field_Changed(object? sender, EventArgs e) => MarkDirty();

    private void txtSubject_TextChanged(object? sender, EventArgs e)
    {
        MarkDirty();
        UpdateTitle();
    }

    private void dtpStart_ValueChanged(object? sender, EventArgs e)
    {
        // Ignored during loading, so Populate's values are never moved.
        if (_loading) return;
        MarkDirty();
        if (!dtpStart.Checked) return;
        var start = dtpStart.Value.Date;
        // Keep start ≤ due; move the other date rather than rejecting outright here.
        if (dtpDue.Checked && dtpDue.Value.Date < start) dtpDue.Value = start;
        // The reminder day is raised to the start day whether or not the reminder is ticked.
        if (dtpReminderDate.Value.Date < start) dtpReminderDate.Value = start;
        UpdateInfo();
    }

    private void dtpDue_ValueChanged(object? sender, EventArgs e)
    {
        if (_loading) return;
        MarkDirty();
        // While the reminder is off, its day follows the due date, so ticking it proposes the due
        // day.
        if (!chkReminder.Checked && dtpDue.Checked) dtpReminderDate.Value = dtpDue.Value.Date;
        UpdateInfo();
    }

    /// <summary>Status and percent stay consistent.</summary>
    private void cboStatus_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (_loading || _syncing) return;
        MarkDirty();
        _syncing = true;
        try
        {
            // Choosing the completed status sets 100. Leaving it while the value is 100 resets to
            // 0. Other percentages are kept.
            if (cboStatus.SelectedIndex == 2) numPercent.Value = 100;
            else if (numPercent.Value == 100) numPercent.Value = 0;
        }
        finally { _syncing = false; }
        UpdateInfo();
    }

    private void numPercent_ValueChanged(object? sender, EventArgs e)
    {
        if (_loading || _syncing) return;
        MarkDirty();
        _syncing = true;
        try
        {
            // No selection (-1) is read as the first state; the index is cast to TaskState.
            var current = (TaskState)Math.Max(0, cboStatus.SelectedIndex);
            // 100 selects completed. Lowering from completed to 50 gives index 1, and to 0 gives
            // index 0. Raising to 25 from not started gives index 1.
            if (numPercent.Value == 100) cboStatus.SelectedIndex = 2;
            else if (current == TaskState.Completed) cboStatus.SelectedIndex = numPercent.Value > 0 ? 1 : 0;
            else if (numPercent.Value > 0 && current == TaskState.NotStarted) cboStatus.SelectedIndex = 1;
        }
        finally { _syncing = false; }
        UpdateInfo();
    }

    private void chkReminder_CheckedChanged(object? sender, EventArgs e)
    {
        EnableReminder();
        MarkDirty();
    }

    // ---------------------------------------------------------------------
    // Recurrence
    // ---------------------------------------------------------------------
    private void lnkRecurrence_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) => EditRecurrence();

    private void btnRecurrence_Click(object? sender, EventArgs e) => EditRecurrence();

    private void EditRecurrence()
    {
        // The dialog and the first occurrence are anchored on the due date, else the start date,
        // else today.
        var anchor = dtpDue.Checked ? dtpDue.Value.Date : dtpStart.Checked ? dtpStart.Value.Date : DateTime.Today;
        // Returns without changes when the dialog reports no result.
        if (!RecurrenceDialog.Edit(this, _recurrence, anchor, out var result)) return;
        _recurrence = result;
        lnkRecurrence.Text = RecurrenceExpander.Describe(_recurrence);
        // A recurring task needs a due date: it takes the pattern's first occurrence.
        if (_recurrence is not null && TaskRules.FirstDue(_recurrence, anchor) is { } due)
        {
            // Clears the start when it would lie after the new due date, because SaveAsync refuses
            // a start after the due date.
            if (dtpStart.Checked && dtpStart.Value.Date > due.Date) dtpStart.Checked = false;
            // Setting Value raises the due handler, which marks the form dirty and may move the
            // reminder day.
            dtpDue.Value = due.Date;
            dtpDue.Checked = true;
        }
        MarkDirty();
        UpdateInfo();
    }

    // ---------------------------------------------------------------------
    // Categorize
    // ---------------------------------------------------------------------
    private void ddCategorize_DropDownOpening(object? sender, EventArgs e) =>
        TaskNoteUi.FillCategoryMenu(ddCategorize.DropDownItems, _allCategories, new IReadOnlyCollection<string>[] { _categories },
            name =>
            {
                // The flag is true when the name is absent, ignoring case, so one click adds a
                // missing category or else passes false.
                _categories = TaskNoteUi.Toggle(_categories, name,
                    !_categories.Contains(name, StringComparer.OrdinalIgnoreCase));
                UpdateCategoriesLabel();
                MarkDirty();
            },
            () =>
            {
                // The menu's clear action replaces the list with an empty one. The menu is rebuilt
                // at each opening from the current list.
                _categories = new List<string>();
                UpdateCategoriesLabel();
                MarkDirty();
            });

    private void lblCategories_Click(object? sender, EventArgs e) => ddCategorize.ShowDropDown();

    // ---------------------------------------------------------------------
    // Saving
    // ---------------------------------------------------------------------
    private void Collect()
    {
        // Only SaveAsync calls this, after its checks pass, so a refused save leaves the task
        // unchanged.
        _task.Subject = txtSubject.Text.Trim();
        _task.StartDate = dtpStart.Checked ? TaskNoteUi.FloatingDate(dtpStart.Value) : null;
        _task.DueDate = dtpDue.Checked ? TaskNoteUi.FloatingDate(dtpDue.Value) : null;
        // No selection maps to the first state, and a missing priority maps to Normal.
        _task.Status = (TaskState)Math.Max(0, cboStatus.SelectedIndex);
        _task.PercentComplete = (int)numPercent.Value;
        _task.Importance = cboPriority.SelectedIndex < 0 ? Importance.Normal : (Importance)cboPriority.SelectedIndex;
        // Takes the day from the date picker and the hour and minute from the time picker, with
        // seconds set to zero, as local time converted to UTC. For example, the chosen day at
        // 08:30 local becomes that moment in UTC.
        DateTime? reminder = chkReminder.Checked
            ? new DateTime(dtpReminderDate.Value.Date.Year, dtpReminderDate.Value.Date.Month, dtpReminderDate.Value.Date.Day,
                dtpReminderTime.Value.Hour, dtpReminderTime.Value.Minute, 0, DateTimeKind.Local).ToUniversalTime()
            : null;
        // An unchanged reminder keeps its dismissal state, and removing a reminder leaves the
        // dismissal flag as it is.
        if (reminder != _task.ReminderUtc)
        {
            // A fresh alert, a fresh dismissal — changing the time alerts again.
            if (reminder is not null) _task.ReminderDismissed = false;
            _task.ReminderUtc = reminder;
        }
        _task.Recurrence = _recurrence;
        _task.Categories = _categories.ToList();
        _task.Body = txtBody.Text;
        // Only a new task takes the chosen list; a stored task keeps its folder because the combo
        // box is disabled.
        if (_isNew && cboFolder.SelectedItem is FolderChoice choice)
        {
            _task.FolderId = choice.Folder.Id;
            // The account follows the list the task was created in.
            _task.AccountId = choice.Folder.AccountId;
        }
    }

    private async Task<bool> SaveAsync()
    {
        if (_session is null || _busy) return false;
        // The checks run in this order: start after due, recurrence without a due date, then no
        // list. Each shows a message and returns false without saving.
        if (dtpStart.Checked && dtpDue.Checked && dtpStart.Value.Date > dtpDue.Value.Date)
        {
            MessageBox.Show(this, L.T("Der Beginn liegt nach dem Fälligkeitsdatum."), L.T("Aufgabe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            dtpStart.Focus();
            return false;
        }
        if (_recurrence is not null && !dtpDue.Checked)
        {
            MessageBox.Show(this, L.T("Eine wiederkehrende Aufgabe braucht ein Fälligkeitsdatum."),
                L.T("Aufgabe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            dtpDue.Focus();
            return false;
        }
        // A task that already has a FolderId passes even when the dropdown is empty.
        if (string.IsNullOrEmpty(_task.FolderId) && cboFolder.SelectedItem is not FolderChoice)
        {
            MessageBox.Show(this, L.T("Bitte wählen Sie eine Aufgabenliste."), L.T("Aufgabe"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        _busy = true;
        UseWaitCursor = true;
        try
        {
            // Collect runs only now, after every check has passed.
            Collect();
            await _session.Items.SaveTaskAsync(_task);
            _isNew = false;
            _dirty = false;
            btnDelete.Enabled = true;
            cboFolder.Enabled = false;
            // Re-registered under the task's id as it stands after the store saved it.
            OpenForms[_task.Id] = this;
            // Populate also resets the recurrence, the categories and the dirty flag from the
            // saved task.
            if (_task.IsRecurring)
            {
                // The occurrence just done rolled the series on — show its new numbers
                // rather than what was left in the opened occurrence.
                Populate();
            }
            UpdateInfo();
            return true;
        }
        catch (Exception ex)
        {
            // Returning false keeps the window open for the caller.
            Program.ShowError(L.T("Aufgabe speichern"), ex);
            return false;
        }
        finally
        {
            // Reset on every path, including a failed save.
            _busy = false;
            UseWaitCursor = false;
        }
    }

    private async void btnSaveClose_Click(object? sender, EventArgs e)
    {
        if (!await SaveAsync()) return;
        _closeConfirmed = true;
        Close();
    }

    private async void btnComplete_Click(object? sender, EventArgs e)
    {
        // The handlers return at once under the syncing flag. The save then runs whether or not
        // anything else changed. If the save is refused, the fields keep their completed values.
        _syncing = true;
        try
        {
            cboStatus.SelectedIndex = 2;
            numPercent.Value = 100;
        }
        finally { _syncing = false; }
        if (!await SaveAsync()) return;
        _closeConfirmed = true;
        Close();
    }

    private async void btnDelete_Click(object? sender, EventArgs e)
    {
        // A task that is not yet stored has nothing to delete; the button is also disabled then.
        if (_session is null || _isNew) return;
        if (MessageBox.Show(this, L.T("Diese Aufgabe löschen?"), L.T("Aufgabe löschen"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try
        {
            await _session.Items.DeleteTaskAsync(_task);
            _closeConfirmed = true;
            Close();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Aufgabe löschen"), ex);
        }
    }

    private async void TaskForm_KeyDown(object? sender, KeyEventArgs e)
    {
        // KeyPreview lets the form see these keys first. Ctrl+S saves and keeps the window open,
        // and Escape goes through Close, so the save prompt still applies.
        if (e.KeyData == (Keys.Control | Keys.S))
        {
            e.Handled = e.SuppressKeyPress = true;
            await SaveAsync();
        }
        else if (e.KeyData == Keys.Escape)
        {
            e.Handled = e.SuppressKeyPress = true;
            Close();
        }
    }

    private async void TaskForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // Closes without asking when the close was confirmed, nothing changed, there is no session
        // or Windows is shutting down.
        if (_closeConfirmed || !_dirty || _session is null || e.CloseReason == CloseReason.WindowsShutDown) return;
        var result = MessageBox.Show(this, L.T("Möchten Sie die Änderungen an dieser Aufgabe speichern?"),
            L.T("Aufgabe"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (result == DialogResult.Cancel) { e.Cancel = true; return; }
        if (result == DialogResult.No) return;
        // The handler awaits the save, so this close is cancelled first. After a successful save,
        // a second Close runs with the confirmation flag set.
        e.Cancel = true;
        if (!await SaveAsync()) return;
        _closeConfirmed = true;
        Close();
    }

    private void TaskForm_FormClosed(object? sender, FormClosedEventArgs e)
    {
        // Removes the entry only when it belongs to this window, so another window registered
        // under the same id stays listed.
        if (OpenForms.TryGetValue(_task.Id, out var form) && ReferenceEquals(form, this)) OpenForms.Remove(_task.Id);
    }

    // ---------------------------------------------------------------------
    // Designer
    // ---------------------------------------------------------------------
    private IContainer? components;
    private ToolStrip toolStrip = null!;
    private ToolStripButton btnSaveClose = null!;
    private ToolStripSeparator sep1 = null!;
    private ToolStripButton btnComplete = null!;
    private ToolStripButton btnDelete = null!;
    private ToolStripButton btnRecurrence = null!;
    private ToolStripSeparator sep2 = null!;
    private ToolStripDropDownButton ddCategorize = null!;
    private ToolStripMenuItem mnuCategoryPlaceholder = null!;
    private Label lblInfo = null!;
    private Label lblSubject = null!;
    private TextBox txtSubject = null!;
    private Label lblStart = null!;
    private DateTimePicker dtpStart = null!;
    private Label lblDue = null!;
    private DateTimePicker dtpDue = null!;
    private Label lblStatus = null!;
    private ComboBox cboStatus = null!;
    private Label lblPriority = null!;
    private ComboBox cboPriority = null!;
    private Label lblPercent = null!;
    private NumericUpDown numPercent = null!;
    private CheckBox chkReminder = null!;
    private DateTimePicker dtpReminderDate = null!;
    private DateTimePicker dtpReminderTime = null!;
    private Label lblRecurrence = null!;
    private LinkLabel lnkRecurrence = null!;
    private Label lblCategoriesCaption = null!;
    private Label lblCategories = null!;
    private Label lblFolder = null!;
    private ComboBox cboFolder = null!;
    private SplitContainer splitBody = null!;
    private TextBox txtMailBody = null!;
    private Panel pnlMailHeader = null!;
    private Label lblMailFrom = null!;
    private LinkLabel lnkMailOpen = null!;
    private TextBox txtBody = null!;
    private ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        // The components container owns the tooltip.
        if (disposing && components is not null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and places every control and wires all event handlers, including Load, FormClosing,
    /// FormClosed and KeyDown. The captions set here are translated afterwards by the localizer in
    /// the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        toolStrip = new ToolStrip();
        btnSaveClose = new ToolStripButton();
        sep1 = new ToolStripSeparator();
        btnComplete = new ToolStripButton();
        btnDelete = new ToolStripButton();
        btnRecurrence = new ToolStripButton();
        sep2 = new ToolStripSeparator();
        ddCategorize = new ToolStripDropDownButton();
        mnuCategoryPlaceholder = new ToolStripMenuItem();
        lblInfo = new Label();
        lblSubject = new Label();
        txtSubject = new TextBox();
        lblStart = new Label();
        dtpStart = new DateTimePicker();
        lblDue = new Label();
        dtpDue = new DateTimePicker();
        lblStatus = new Label();
        cboStatus = new ComboBox();
        lblPriority = new Label();
        cboPriority = new ComboBox();
        lblPercent = new Label();
        numPercent = new NumericUpDown();
        chkReminder = new CheckBox();
        dtpReminderDate = new DateTimePicker();
        dtpReminderTime = new DateTimePicker();
        lblRecurrence = new Label();
        lnkRecurrence = new LinkLabel();
        lblCategoriesCaption = new Label();
        lblCategories = new Label();
        lblFolder = new Label();
        cboFolder = new ComboBox();
        splitBody = new SplitContainer();
        txtMailBody = new TextBox();
        pnlMailHeader = new Panel();
        lblMailFrom = new Label();
        lnkMailOpen = new LinkLabel();
        txtBody = new TextBox();
        toolStrip.SuspendLayout();
        ((ISupportInitialize)numPercent).BeginInit();
        ((ISupportInitialize)splitBody).BeginInit();
        splitBody.Panel1.SuspendLayout();
        splitBody.Panel2.SuspendLayout();
        splitBody.SuspendLayout();
        pnlMailHeader.SuspendLayout();
        SuspendLayout();
        //
        // toolStrip
        //
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.Items.AddRange(new ToolStripItem[] { btnSaveClose, sep1, btnComplete, btnDelete, btnRecurrence, sep2, ddCategorize });
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new Padding(6, 2, 6, 2);
        toolStrip.Size = new Size(640, 58);
        toolStrip.TabIndex = 0;
        //
        // btnSaveClose
        //
        btnSaveClose.ImageScaling = ToolStripItemImageScaling.None;
        btnSaveClose.Name = "btnSaveClose";
        btnSaveClose.Size = new Size(126, 51);
        btnSaveClose.Text = "Speichern && schließen";
        btnSaveClose.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSaveClose.ToolTipText = "Speichern und schließen (Strg+S)";
        btnSaveClose.Click += btnSaveClose_Click;
        //
        // sep1
        //
        sep1.Name = "sep1";
        sep1.Size = new Size(6, 54);
        //
        // btnComplete
        //
        btnComplete.ImageScaling = ToolStripItemImageScaling.None;
        btnComplete.Name = "btnComplete";
        btnComplete.Size = new Size(128, 51);
        btnComplete.Text = "Als erledigt markieren";
        btnComplete.ToolTipText = "Aufgabe als erledigt markieren";
        btnComplete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnComplete.Click += btnComplete_Click;
        //
        // btnDelete
        //
        btnDelete.ImageScaling = ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(52, 51);
        btnDelete.Text = "Löschen";
        btnDelete.ToolTipText = "Aufgabe löschen";
        btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDelete.Click += btnDelete_Click;
        //
        // btnRecurrence
        //
        btnRecurrence.ImageScaling = ToolStripItemImageScaling.None;
        btnRecurrence.Name = "btnRecurrence";
        btnRecurrence.Size = new Size(84, 51);
        btnRecurrence.Text = "Wiederholung";
        btnRecurrence.TextImageRelation = TextImageRelation.ImageAboveText;
        btnRecurrence.ToolTipText = "Aufgabe regelmäßig wiederholen";
        btnRecurrence.Click += btnRecurrence_Click;
        //
        // sep2
        //
        sep2.Name = "sep2";
        sep2.Size = new Size(6, 54);
        //
        // ddCategorize
        //
        ddCategorize.DropDownItems.AddRange(new ToolStripItem[] { mnuCategoryPlaceholder });
        ddCategorize.ImageScaling = ToolStripItemImageScaling.None;
        ddCategorize.Name = "ddCategorize";
        ddCategorize.Size = new Size(88, 51);
        ddCategorize.Text = "Kategorisieren";
        ddCategorize.ToolTipText = "Der Aufgabe eine Kategorie zuweisen";
        ddCategorize.TextImageRelation = TextImageRelation.ImageAboveText;
        ddCategorize.DropDownOpening += ddCategorize_DropDownOpening;
        //
        // mnuCategoryPlaceholder
        //
        mnuCategoryPlaceholder.Enabled = false;
        mnuCategoryPlaceholder.Name = "mnuCategoryPlaceholder";
        mnuCategoryPlaceholder.Size = new Size(180, 22);
        mnuCategoryPlaceholder.Text = "(keine Kategorien)";
        //
        // lblInfo
        //
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.BackColor = Color.FromArgb(224, 242, 240);
        lblInfo.ForeColor = Color.FromArgb(0, 84, 78);
        lblInfo.Location = new Point(12, 66);
        lblInfo.Name = "lblInfo";
        lblInfo.Padding = new Padding(6, 0, 0, 0);
        lblInfo.Size = new Size(616, 24);
        lblInfo.TabIndex = 1;
        lblInfo.TextAlign = ContentAlignment.MiddleLeft;
        //
        // lblSubject
        //
        lblSubject.AutoSize = true;
        lblSubject.Location = new Point(12, 101);
        lblSubject.Name = "lblSubject";
        lblSubject.Size = new Size(47, 15);
        lblSubject.TabIndex = 2;
        lblSubject.Text = "&Betreff:";
        //
        // txtSubject
        //
        txtSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSubject.Location = new Point(112, 98);
        txtSubject.Name = "txtSubject";
        txtSubject.Size = new Size(516, 23);
        txtSubject.TabIndex = 3;
        txtSubject.TextChanged += txtSubject_TextChanged;
        toolTip.SetToolTip(txtSubject, "Betreff der Aufgabe");
        //
        // lblStart
        //
        lblStart.AutoSize = true;
        lblStart.Location = new Point(12, 133);
        lblStart.Name = "lblStart";
        lblStart.Size = new Size(45, 15);
        lblStart.TabIndex = 4;
        lblStart.Text = "Be&ginn:";
        //
        // dtpStart
        //
        dtpStart.CustomFormat = "ddd, dd.MM.yyyy";
        dtpStart.Format = DateTimePickerFormat.Custom;
        dtpStart.Location = new Point(112, 130);
        dtpStart.Name = "dtpStart";
        dtpStart.ShowCheckBox = true;
        dtpStart.Size = new Size(170, 23);
        dtpStart.TabIndex = 5;
        dtpStart.ValueChanged += dtpStart_ValueChanged;
        toolTip.SetToolTip(dtpStart, "Tag, an dem die Aufgabe beginnt");
        //
        // lblDue
        //
        lblDue.AutoSize = true;
        lblDue.Location = new Point(310, 133);
        lblDue.Name = "lblDue";
        lblDue.Size = new Size(37, 15);
        lblDue.TabIndex = 6;
        lblDue.Text = "&Fällig:";
        //
        // dtpDue
        //
        dtpDue.CustomFormat = "ddd, dd.MM.yyyy";
        dtpDue.Format = DateTimePickerFormat.Custom;
        dtpDue.Location = new Point(400, 130);
        dtpDue.Name = "dtpDue";
        dtpDue.ShowCheckBox = true;
        dtpDue.Size = new Size(170, 23);
        dtpDue.TabIndex = 7;
        dtpDue.ValueChanged += dtpDue_ValueChanged;
        toolTip.SetToolTip(dtpDue, "Tag, bis zu dem die Aufgabe erledigt sein soll");
        //
        // lblStatus
        //
        lblStatus.AutoSize = true;
        lblStatus.Location = new Point(12, 165);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(42, 15);
        lblStatus.TabIndex = 8;
        lblStatus.Text = "&Status:";
        //
        // cboStatus
        //
        cboStatus.DropDownStyle = ComboBoxStyle.DropDownList;
        cboStatus.FormattingEnabled = true;
        cboStatus.Items.AddRange(new object[] { "Nicht begonnen", "In Bearbeitung", "Erledigt", "Wartet auf jemand anderen", "Zurückgestellt" });
        cboStatus.Location = new Point(112, 162);
        cboStatus.Name = "cboStatus";
        cboStatus.Size = new Size(170, 23);
        cboStatus.TabIndex = 9;
        cboStatus.SelectedIndexChanged += cboStatus_SelectedIndexChanged;
        toolTip.SetToolTip(cboStatus, "Bearbeitungsstand der Aufgabe");
        //
        // lblPriority
        //
        lblPriority.AutoSize = true;
        lblPriority.Location = new Point(310, 165);
        lblPriority.Name = "lblPriority";
        lblPriority.Size = new Size(50, 15);
        lblPriority.TabIndex = 10;
        lblPriority.Text = "&Priorität:";
        //
        // cboPriority
        //
        cboPriority.DropDownStyle = ComboBoxStyle.DropDownList;
        cboPriority.FormattingEnabled = true;
        cboPriority.Items.AddRange(new object[] { "Niedrig", "Normal", "Hoch" });
        cboPriority.Location = new Point(400, 162);
        cboPriority.Name = "cboPriority";
        cboPriority.Size = new Size(170, 23);
        cboPriority.TabIndex = 11;
        cboPriority.SelectedIndexChanged += Field_Changed;
        toolTip.SetToolTip(cboPriority, "Wichtigkeit der Aufgabe");
        //
        // lblPercent
        //
        lblPercent.AutoSize = true;
        lblPercent.Location = new Point(12, 197);
        lblPercent.Name = "lblPercent";
        lblPercent.Size = new Size(62, 15);
        lblPercent.TabIndex = 12;
        lblPercent.Text = "% &erledigt:";
        //
        // numPercent
        //
        numPercent.Increment = 25;
        numPercent.Location = new Point(112, 194);
        numPercent.Name = "numPercent";
        numPercent.Size = new Size(70, 23);
        numPercent.TabIndex = 13;
        numPercent.ValueChanged += numPercent_ValueChanged;
        toolTip.SetToolTip(numPercent, "Wie viel der Aufgabe erledigt ist, in Prozent");
        //
        // chkReminder
        //
        chkReminder.AutoSize = true;
        chkReminder.Location = new Point(12, 228);
        chkReminder.Name = "chkReminder";
        chkReminder.Size = new Size(84, 19);
        chkReminder.TabIndex = 14;
        chkReminder.Text = "E&rinnerung:";
        chkReminder.UseVisualStyleBackColor = true;
        chkReminder.CheckedChanged += chkReminder_CheckedChanged;
        toolTip.SetToolTip(chkReminder, "Zum gewählten Zeitpunkt an die Aufgabe erinnern");
        //
        // dtpReminderDate
        //
        dtpReminderDate.CustomFormat = "ddd, dd.MM.yyyy";
        dtpReminderDate.Enabled = false;
        dtpReminderDate.Format = DateTimePickerFormat.Custom;
        dtpReminderDate.Location = new Point(112, 226);
        dtpReminderDate.Name = "dtpReminderDate";
        dtpReminderDate.Size = new Size(170, 23);
        dtpReminderDate.TabIndex = 15;
        dtpReminderDate.ValueChanged += Field_Changed;
        toolTip.SetToolTip(dtpReminderDate, "Tag der Erinnerung");
        //
        // dtpReminderTime
        //
        dtpReminderTime.CustomFormat = "HH:mm";
        dtpReminderTime.Enabled = false;
        dtpReminderTime.Format = DateTimePickerFormat.Custom;
        dtpReminderTime.Location = new Point(290, 226);
        dtpReminderTime.Name = "dtpReminderTime";
        dtpReminderTime.ShowUpDown = true;
        dtpReminderTime.Size = new Size(80, 23);
        dtpReminderTime.TabIndex = 16;
        dtpReminderTime.ValueChanged += Field_Changed;
        toolTip.SetToolTip(dtpReminderTime, "Uhrzeit der Erinnerung");
        //
        // lblRecurrence
        //
        lblRecurrence.AutoSize = true;
        lblRecurrence.Location = new Point(12, 261);
        lblRecurrence.Name = "lblRecurrence";
        lblRecurrence.Size = new Size(83, 15);
        lblRecurrence.TabIndex = 17;
        lblRecurrence.Text = "Wiederholung:";
        //
        // lnkRecurrence
        //
        lnkRecurrence.ActiveLinkColor = Color.FromArgb(0, 84, 78);
        lnkRecurrence.AutoSize = true;
        lnkRecurrence.LinkBehavior = LinkBehavior.HoverUnderline;
        lnkRecurrence.LinkColor = Color.FromArgb(0, 120, 110);
        lnkRecurrence.Location = new Point(112, 261);
        lnkRecurrence.Name = "lnkRecurrence";
        lnkRecurrence.Size = new Size(113, 15);
        lnkRecurrence.TabIndex = 18;
        lnkRecurrence.TabStop = true;
        lnkRecurrence.Text = "Keine Wiederholung";
        lnkRecurrence.LinkClicked += lnkRecurrence_LinkClicked;
        toolTip.SetToolTip(lnkRecurrence, "Wiederholung der Aufgabe festlegen");
        //
        // lblCategoriesCaption
        //
        lblCategoriesCaption.AutoSize = true;
        lblCategoriesCaption.Location = new Point(12, 293);
        lblCategoriesCaption.Name = "lblCategoriesCaption";
        lblCategoriesCaption.Size = new Size(67, 15);
        lblCategoriesCaption.TabIndex = 19;
        lblCategoriesCaption.Text = "Kategorien:";
        //
        // lblCategories
        //
        lblCategories.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblCategories.AutoEllipsis = true;
        lblCategories.Cursor = Cursors.Hand;
        lblCategories.ForeColor = Color.FromArgb(104, 112, 114);
        lblCategories.Location = new Point(112, 293);
        lblCategories.Name = "lblCategories";
        lblCategories.Size = new Size(516, 18);
        lblCategories.TabIndex = 20;
        lblCategories.Text = "(keine)";
        lblCategories.Click += lblCategories_Click;
        //
        // lblFolder
        //
        lblFolder.AutoSize = true;
        lblFolder.Location = new Point(12, 325);
        lblFolder.Name = "lblFolder";
        lblFolder.Size = new Size(81, 15);
        lblFolder.TabIndex = 21;
        lblFolder.Text = "Aufgaben&liste:";
        //
        // cboFolder
        //
        cboFolder.DropDownStyle = ComboBoxStyle.DropDownList;
        cboFolder.FormattingEnabled = true;
        cboFolder.Location = new Point(112, 322);
        cboFolder.Name = "cboFolder";
        cboFolder.Size = new Size(320, 23);
        cboFolder.TabIndex = 22;
        cboFolder.SelectedIndexChanged += Field_Changed;
        toolTip.SetToolTip(cboFolder, "Aufgabenliste, in der die Aufgabe steht");
        //
        // splitBody
        //
        splitBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        splitBody.Location = new Point(12, 358);
        splitBody.Name = "splitBody";
        splitBody.Orientation = Orientation.Horizontal;
        splitBody.Panel1.Controls.Add(txtMailBody);
        splitBody.Panel1.Controls.Add(pnlMailHeader);
        splitBody.Panel1Collapsed = true;
        splitBody.Panel2.Controls.Add(txtBody);
        splitBody.Size = new Size(616, 182);
        splitBody.SplitterDistance = 100;
        splitBody.TabIndex = 23;
        //
        // txtMailBody
        //
        txtMailBody.BackColor = Color.White;
        txtMailBody.Dock = DockStyle.Fill;
        txtMailBody.Location = new Point(0, 24);
        txtMailBody.Multiline = true;
        txtMailBody.Name = "txtMailBody";
        txtMailBody.ReadOnly = true;
        txtMailBody.ScrollBars = ScrollBars.Vertical;
        txtMailBody.Size = new Size(616, 76);
        txtMailBody.TabIndex = 1;
        toolTip.SetToolTip(txtMailBody, "Text der E-Mail, aus der die Aufgabe entstand");
        //
        // pnlMailHeader
        //
        pnlMailHeader.Controls.Add(lblMailFrom);
        pnlMailHeader.Controls.Add(lnkMailOpen);
        pnlMailHeader.Dock = DockStyle.Top;
        pnlMailHeader.Location = new Point(0, 0);
        pnlMailHeader.Name = "pnlMailHeader";
        pnlMailHeader.Size = new Size(616, 24);
        pnlMailHeader.TabIndex = 0;
        //
        // lblMailFrom
        //
        lblMailFrom.AutoEllipsis = true;
        lblMailFrom.Dock = DockStyle.Fill;
        lblMailFrom.ForeColor = Color.FromArgb(104, 112, 114);
        lblMailFrom.Location = new Point(0, 0);
        lblMailFrom.Name = "lblMailFrom";
        lblMailFrom.Size = new Size(496, 24);
        lblMailFrom.TabIndex = 0;
        lblMailFrom.Text = "E-Mail";
        lblMailFrom.TextAlign = ContentAlignment.MiddleLeft;
        lblMailFrom.UseMnemonic = false;
        //
        // lnkMailOpen
        //
        lnkMailOpen.Dock = DockStyle.Right;
        lnkMailOpen.Location = new Point(496, 0);
        lnkMailOpen.Name = "lnkMailOpen";
        lnkMailOpen.Size = new Size(120, 24);
        lnkMailOpen.TabIndex = 1;
        lnkMailOpen.TabStop = true;
        lnkMailOpen.Text = "E-Mail anzeigen";
        lnkMailOpen.TextAlign = ContentAlignment.MiddleRight;
        lnkMailOpen.LinkClicked += lnkMailOpen_LinkClicked;
        toolTip.SetToolTip(lnkMailOpen, "E-Mail, aus der die Aufgabe entstand, öffnen");
        //
        // txtBody
        //
        txtBody.AcceptsReturn = true;
        txtBody.Dock = DockStyle.Fill;
        txtBody.Location = new Point(0, 0);
        txtBody.Multiline = true;
        txtBody.Name = "txtBody";
        txtBody.PlaceholderText = "Notiz";
        txtBody.ScrollBars = ScrollBars.Vertical;
        txtBody.Size = new Size(616, 182);
        txtBody.TabIndex = 0;
        txtBody.TextChanged += Field_Changed;
        toolTip.SetToolTip(txtBody, "Notizen zur Aufgabe");
        //
        // TaskForm
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        ClientSize = new Size(640, 552);
        Controls.Add(splitBody);
        Controls.Add(cboFolder);
        Controls.Add(lblFolder);
        Controls.Add(lblCategories);
        Controls.Add(lblCategoriesCaption);
        Controls.Add(lnkRecurrence);
        Controls.Add(lblRecurrence);
        Controls.Add(dtpReminderTime);
        Controls.Add(dtpReminderDate);
        Controls.Add(chkReminder);
        Controls.Add(numPercent);
        Controls.Add(lblPercent);
        Controls.Add(cboPriority);
        Controls.Add(lblPriority);
        Controls.Add(cboStatus);
        Controls.Add(lblStatus);
        Controls.Add(dtpDue);
        Controls.Add(lblDue);
        Controls.Add(dtpStart);
        Controls.Add(lblStart);
        Controls.Add(txtSubject);
        Controls.Add(lblSubject);
        Controls.Add(lblInfo);
        Controls.Add(toolStrip);
        KeyPreview = true;
        MinimumSize = new Size(600, 492);
        Name = "TaskForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Aufgabe";
        FormClosing += TaskForm_FormClosing;
        FormClosed += TaskForm_FormClosed;
        Load += TaskForm_Load;
        KeyDown += TaskForm_KeyDown;
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        ((ISupportInitialize)numPercent).EndInit();
        splitBody.Panel1.ResumeLayout(false);
        splitBody.Panel1.PerformLayout();
        splitBody.Panel2.ResumeLayout(false);
        splitBody.Panel2.PerformLayout();
        ((ISupportInitialize)splitBody).EndInit();
        splitBody.ResumeLayout(false);
        pnlMailHeader.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
