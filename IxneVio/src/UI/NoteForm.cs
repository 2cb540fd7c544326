/*
 * Shows one note in a small tool window tinted in the note's colour, and saves its text through
 * the profile session's item store. A static map from note id to window keeps one window per note:
 * ShowNote reuses an entry, the private constructor registers itself, and OnFormClosed removes
 * only its own entry. Typing restarts an 800 ms timer whose tick calls SaveAsync; colour, category
 * and Ctrl+S changes save at once. Flags for persisted, dirty, saving, deleted and closing state
 * decide whether closing saves the text, deletes an emptied new note, or just closes.
 */
using System.Globalization;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Notizzettel: schmales, frei schwebendes Fenster in der Farbe der Notiz, das den Text nach jeder
/// Pause beim Tippen selbst sichert. Je Notiz gibt es höchstens ein Fenster.
/// </summary>
public class NoteForm : Form
{
    /// <summary>
    /// Keyed by note id. Entries are added in the private constructor and removed in OnFormClosed,
    /// so only windows built with a session are listed.
    /// </summary>
    private static readonly Dictionary<string, NoteForm> OpenForms = [];

    /// <summary>
    /// Null for a window from the parameterless constructor; every save, delete and menu path
    /// returns early in that case.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Replaced by the note passed to the private constructor; the default instance only keeps the
    /// field non-null for the designer constructor.
    /// </summary>
    private readonly NoteItem _note = new();
    /// <summary>
    /// Set when the window was opened for a new note. Only such a note is deleted on closing when
    /// its text is blank.
    /// </summary>
    private readonly bool _createdHere;
    /// <summary>
    /// True once the note exists in the store, either from the start or after the first successful
    /// save. A note that was never saved is not written while its text is blank.
    /// </summary>
    private bool _persisted;
    /// <summary>
    /// Set by typing, colour, categories and Ctrl+S. Cleared when a save starts or is skipped, and
    /// set again when a save throws; closing saves only while it is set.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// True until the constructor has put the note's text into the box, so that assignment neither
    /// marks the note dirty nor starts the timer.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Guards SaveAsync against a second write while one is awaited; closing waits for it to clear.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Once set, the note was deleted here or through CloseDeleted, and neither SaveAsync nor
    /// OnFormClosing writes it again.
    /// </summary>
    private bool _deleted;
    /// <summary>
    /// Lets the second Close() call, issued after the async work in OnFormClosing, pass through
    /// without running that work again.
    /// </summary>
    private bool _closeDone;
    private System.ComponentModel.IContainer components = null!;
    private Panel pnlHeader = null!;
    private Button btnMenu = null!;
    private Button btnNew = null!;
    private TextBox txtNote = null!;
    private Label lblDate = null!;
    private ContextMenuStrip ctxMenu = null!;
    /// <summary>
    /// Debounce timer with an 800 ms interval, set in InitializeComponent; it lives in components,
    /// so Dispose releases it.
    /// </summary>
    private Timer tmrSave = null!;

    /// <summary>
    /// Builds and localises the controls only; without a session the window neither saves nor
    /// registers itself in OpenForms.
    /// </summary>
    public NoteForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// _loading is cleared only after the text is assigned, so the TextChanged raised by that
    /// assignment is ignored. Registering under note.Id overwrites any earlier entry for the same
    /// id.
    /// </summary>
    private NoteForm(ProfileSession session, NoteItem note, bool create) : this()
    {
        _session = session;
        _note = note;
        // A new note counts as unsaved until its first save.
        _persisted = !create;
        _createdHere = create;
        txtNote.Text = note.Text;
        _loading = false;
        ApplyColor();
        UpdateCaption();
        OpenForms[note.Id] = this;
    }

    /// <summary>Die Kategorien der Notiz, wie das Fenster sie hält.</summary>
    public List<string> Categories => _note.Categories;

    /// <summary>Zeigt die Notiz in ihrem Fenster; ist es schon offen, kommt es nach vorn.</summary>
    public static NoteForm ShowNote(ProfileSession session, NoteItem note, bool create)
    {
        // An open window for the id wins: it is restored if minimized and activated, and the
        // passed note and create flag are not used.
        if (Find(note.Id) is { } open)
        {
            if (open.WindowState == FormWindowState.Minimized)
                open.WindowState = FormWindowState.Normal;
            open.Activate();
            return open;
        }
        var form = new NoteForm(session, note, create);
        form.Show();
        return form;
    }

    /// <summary>
    /// Returns null when no window for the id is registered.
    /// </summary>
    public static NoteForm? Find(string noteId) => OpenForms.GetValueOrDefault(noteId);

    /// <summary>Schließt das Fenster einer gelöschten Notiz, ohne sie noch einmal zu sichern.</summary>
    public static void CloseDeleted(string noteId)
    {
        // Setting _deleted before Close makes OnFormClosing skip both saving and deleting.
        // Stopping the timer keeps a pending tick from writing the deleted note back.
        if (Find(noteId) is not { } form)
            return;
        form._deleted = true;
        form.tmrSave.Stop();
        form.Close();
    }

    /// <summary>
    /// The colour changes on screen before the save. If a save is already running, SaveAsync
    /// reschedules itself through the timer rather than waiting.
    /// </summary>
    public async Task SetColorAsync(NoteColor color)
    {
        _note.Color = color;
        ApplyColor();
        _dirty = true;
        await SaveAsync();
    }

    public async Task SetCategoriesAsync(List<string> categories)
    {
        // Names that differ only in case are merged, keeping the first spelling: ["Work", "work",
        // "Home"] becomes ["Work", "Home"].
        _note.Categories = categories.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        _dirty = true;
        await SaveAsync();
    }

    private void ApplyColor()
    {
        // The text box and date label take the window's back colour so the body reads as one
        // sheet; only the header strip gets the darker header shade.
        BackColor = txtNote.BackColor = lblDate.BackColor = NoteColors.Back(_note.Color);
        pnlHeader.BackColor = NoteColors.Header(_note.Color);
    }

    private void UpdateCaption()
    {
        // The caption is the Title that a throwaway NoteItem derives from the current box text, so
        // it follows unsaved typing. An unsaved note with an empty box shows the new-note text
        // instead.
        Text = _persisted || txtNote.TextLength > 0 ? new NoteItem { Text = txtNote.Text }.Title : L.T("Neue Notiz");
        // The stored modification time, in local time, appears only after the first save; before
        // that the line repeats the new-note text.
        lblDate.Text = _persisted
            ? _note.ModifiedUtc.ToLocalTime().ToString(L.T("dddd, dd.MM.yyyy HH:mm"), CultureInfo.CurrentCulture)
            : L.T("Neue Notiz");
    }

    private void txtNote_TextChanged(object? sender, EventArgs e)
    {
        // Restarting the timer on each change means a save happens 800 ms after the last
        // keystroke, not once per key.
        if (_loading)
            return;
        _dirty = true;
        tmrSave.Stop();
        tmrSave.Start();
    }

    /// <summary>
    /// async void because it is an event handler; SaveAsync catches and logs save errors itself.
    /// </summary>
    private async void tmrSave_Tick(object? sender, EventArgs e)
    {
        tmrSave.Stop();
        await SaveAsync();
    }

    /// <summary>
    /// Writes the box text into the note and hands it to the item store. _dirty is cleared before
    /// the await, so text typed during the write sets it again and the next tick saves that text; a
    /// failure sets it back.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_session == null || _deleted)
            return;
        tmrSave.Stop();
        var text = txtNote.Text;
        // A new note stays out of the store while its text is blank or whitespace. Nothing is
        // written, and the note counts as clean.
        if (!_persisted && string.IsNullOrWhiteSpace(text))
        {
            _dirty = false;
            return;
        }
        // A save is running: retry after the interval rather than writing twice at once.
        if (_saving)
        {
            tmrSave.Start();
            return;
        }
        _saving = true;
        try
        {
            _note.Text = text;
            _dirty = false;
            await _session.Items.SaveNoteAsync(_note);
            // From now on blank text is saved instead of skipped, and the caption switches to the
            // title and modification date.
            _persisted = true;
            // The await may end after the window was disposed; the controls are not touched then.
            if (!IsDisposed)
                UpdateCaption();
        }
        catch (Exception ex)
        {
            _dirty = true;
            Log.Error("Notiz speichern", ex);
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// async void override. The close is cancelled before the first await, and Close() is called
    /// again once the async work has finished.
    /// </summary>
    protected override async void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // The second pass after the Close() below goes through; a deleted note is neither saved nor
        // deleted again.
        if (_closeDone || _session == null || _deleted || e.Cancel)
            return;
        tmrSave.Stop();
        // Only notes opened as new in this window are deleted when emptied. A blank note opened
        // from elsewhere goes to the dirty branch and is saved blank.
        if (string.IsNullOrWhiteSpace(txtNote.Text) && _createdHere)
        {
            // A note created here and emptied again is removed from the store.
            if (!_persisted)
                return;
            // Cancels this close because the delete is awaited. Errors from the delete are only
            // logged, and the window still closes.
            e.Cancel = true;
            try { await _session.Items.DeleteNoteAsync(_note); }
            catch (Exception ex) { Log.Error("Leere Notiz verwerfen", ex); }
            _closeDone = true;
            Close();
        }
        else if (_dirty)
        {
            // Waits in 50 ms steps for a running save. Otherwise SaveAsync would only restart the
            // timer, which was stopped above, and the window would stay open with _dirty still
            // set.
            e.Cancel = true;
            while (_saving) await Task.Delay(50);
            await SaveAsync();
            // A failed save keeps the form open, so the text is not lost.
            if (_dirty) return;
            _closeDone = true;
            Close();
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Stops the timer so no tick fires after the window has closed.
        tmrSave.Stop();
        // Only this window's entry is removed, so a newer window for the same note stays listed.
        if (OpenForms.TryGetValue(_note.Id, out var current) && ReferenceEquals(current, this))
            OpenForms.Remove(_note.Id);
        base.OnFormClosed(e);
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // The keys are taken before the text box sees them: Ctrl+N opens a sibling note, Ctrl+S
        // saves without waiting for the timer, and Escape goes through the normal closing path.
        switch (keyData)
        {
            case Keys.Control | Keys.N:
                NewNote();
                return true;
            case Keys.Control | Keys.S:
                _dirty = true;
                // Not awaited; SaveAsync logs its own errors.
                _ = SaveAsync();
                return true;
            case Keys.Escape:
                Close();
                return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>Neue Notiz im selben Notizbuch, versetzt neben dieser geöffnet.</summary>
    private void NewNote()
    {
        if (_session == null)
            return;
        // The new note inherits account, folder and colour from this one, but not its text or
        // categories.
        var note = new NoteItem { AccountId = _note.AccountId, FolderId = _note.FolderId, Color = _note.Color };
        // The window is placed 28 pixels right of and below this one: a window at (100, 200) opens
        // the new one at (128, 228).
        var form = new NoteForm(_session, note, true)
        {
            StartPosition = FormStartPosition.Manual,
            Location = new Point(Left + 28, Top + 28),
        };
        form.Show();
    }

    private async Task DeleteAsync()
    {
        // Declining the confirmation leaves the note and the window unchanged.
        if (_session == null || !DialogHelper.Confirm(this, L.T("Diese Notiz löschen?"), L.T("Notiz löschen")))
            return;
        // Set before the await so neither the timer nor closing saves the note again; the window
        // closes even if deleting fails.
        _deleted = true;
        tmrSave.Stop();
        try
        {
            // A note that was never saved has nothing in the store, so only the window closes.
            if (_persisted)
                await _session.Items.DeleteNoteAsync(_note);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Notiz löschen"), ex);
        }
        Close();
    }

    /// <summary>
    /// Rebuilds the whole menu on every click, so the check marks show the current colour,
    /// categories and top-most state.
    /// </summary>
    private async void btnMenu_Click(object? sender, EventArgs e)
    {
        if (_session == null)
            return;
        ctxMenu.Items.Clear();
        var colors = new ToolStripMenuItem(L.T("Farbe"));
        foreach (var color in NoteColors.All)
        {
            var item = new ToolStripMenuItem(NoteColors.Name(color), NoteColors.Swatch(color)) { Checked = color == _note.Color };
            // Each item captures the colour of its own iteration, so it sets exactly that colour.
            item.Click += async (_, _) => await SetColorAsync(color);
            colors.DropDownItems.Add(item);
        }
        ctxMenu.Items.Add(colors);

        var categorize = new ToolStripMenuItem(L.T("Kategorie"));
        List<CategoryItem> categories = [];
        try
        {
            categories = await _session.Items.GetCategoriesAsync();
        }
        catch (Exception ex)
        {
            // The menu is still shown, with the entry for no categories.
            Log.Error("Notiz: Kategorien laden", ex);
        }
        // The window may have closed while the categories loaded; the menu is not built or shown
        // then.
        if (IsDisposed)
            return;
        // The note's own list is passed as the only list to check. Toggle gets the negation of
        // AllHave for the clicked name, and the second callback clears all categories; both
        // results are saved at once.
        TaskNoteUi.FillCategoryMenu(categorize.DropDownItems, categories, [_note.Categories],
            name => _ = SetCategoriesAsync(TaskNoteUi.Toggle(_note.Categories, name,
                !TaskNoteUi.AllHave([_note.Categories], name))),
            () => _ = SetCategoriesAsync([]));
        ctxMenu.Items.Add(categorize);

        var topMost = new ToolStripMenuItem(L.T("Immer im Vordergrund")) { Checked = TopMost };
        topMost.Click += (_, _) => TopMost = !TopMost;
        ctxMenu.Items.Add(topMost);
        ctxMenu.Items.Add(new ToolStripSeparator());
        var newItem = new ToolStripMenuItem(L.T("Neue Notiz")) { ShortcutKeys = Keys.Control | Keys.N };
        newItem.Click += (_, _) => NewNote();
        ctxMenu.Items.Add(newItem);
        var deleteItem = new ToolStripMenuItem(L.T("Notiz löschen"));
        deleteItem.Click += async (_, _) => await DeleteAsync();
        ctxMenu.Items.Add(deleteItem);
        // Opens just below the menu button's bottom-left corner.
        ctxMenu.Show(btnMenu, new Point(0, btnMenu.Height));
    }

    /// <summary>
    /// components owns the context menu and the timer, so disposing it releases both.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The text box is added first and the header last. Docking lays out the last added control
    /// first, so the header and date line keep their edges and the text box fills the rest.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        pnlHeader = new Panel();
        btnMenu = new Button();
        btnNew = new Button();
        txtNote = new TextBox();
        lblDate = new Label();
        ctxMenu = new ContextMenuStrip(components);
        tmrSave = new Timer(components);
        pnlHeader.SuspendLayout();
        SuspendLayout();
        pnlHeader.Controls.Add(btnNew);
        pnlHeader.Controls.Add(btnMenu);
        pnlHeader.Dock = DockStyle.Top;
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Size = new Size(300, 28);
        btnMenu.Dock = DockStyle.Left;
        btnMenu.FlatAppearance.BorderSize = 0;
        btnMenu.FlatStyle = FlatStyle.Flat;
        btnMenu.Name = "btnMenu";
        btnMenu.Size = new Size(32, 28);
        btnMenu.TabIndex = 1;
        btnMenu.TabStop = false;
        btnMenu.Text = "☰";
        btnMenu.Click += btnMenu_Click;
        btnNew.Dock = DockStyle.Right;
        btnNew.FlatAppearance.BorderSize = 0;
        btnNew.FlatStyle = FlatStyle.Flat;
        btnNew.Name = "btnNew";
        btnNew.Size = new Size(32, 28);
        btnNew.TabIndex = 2;
        btnNew.TabStop = false;
        btnNew.Text = "+";
        btnNew.Click += (_, _) => NewNote();
        txtNote.BorderStyle = BorderStyle.None;
        txtNote.Dock = DockStyle.Fill;
        txtNote.Font = new Font("Segoe UI", 10.5F);
        txtNote.ForeColor = Color.FromArgb(30, 36, 38);
        txtNote.Multiline = true;
        txtNote.Name = "txtNote";
        txtNote.ScrollBars = ScrollBars.Vertical;
        txtNote.TabIndex = 0;
        txtNote.TextChanged += txtNote_TextChanged;
        lblDate.Dock = DockStyle.Bottom;
        lblDate.Font = new Font("Segoe UI", 8F);
        lblDate.ForeColor = Color.FromArgb(104, 112, 114);
        lblDate.Name = "lblDate";
        lblDate.Padding = new Padding(6, 0, 6, 2);
        lblDate.Size = new Size(300, 20);
        tmrSave.Interval = 800;
        tmrSave.Tick += tmrSave_Tick;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(300, 300);
        Controls.Add(txtNote);
        Controls.Add(lblDate);
        Controls.Add(pnlHeader);
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        MinimumSize = new Size(180, 140);
        Name = "NoteForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Notiz";
        pnlHeader.ResumeLayout(false);
        ResumeLayout(false);
    }
}
