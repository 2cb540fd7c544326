/*
 * Edits one NoteItem in a small colored window and writes its text, color and categories through
 * the session's item store. Each text edit restarts an 800 ms timer whose tick calls SaveAsync,
 * while color, category and Command+S changes save at once. A static dictionary keyed by note id
 * lets ShowNote reuse an open window for a note and lets CloseDeleted reach it from outside.
 * Closing is intercepted: an emptied note created in this window is removed from the store, and
 * unsaved text is saved first, with the window left open if that save fails. The flags _dirty,
 * _saving, _persisted, _deleted and _closeDone coordinate these paths.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// Notizzettel: schmales Desktopfenster mit Farbe, das den Text automatisch sichert.
public partial class NoteWindow : Window
{
    /// <summary>
    /// Entries are added by the constructor, which overwrites any earlier entry for the same id.
    /// The Closed handler removes an entry only while it still points at the closing window, so an
    /// older window cannot drop a newer one's entry.
    /// </summary>
    private static readonly Dictionary<string, NoteWindow> OpenWindows = new();

    private readonly WelnoTix.MailClient.IxneVio.Session.ProfileSession? _session;
    private readonly NoteItem _note = new();
    /// <summary>
    /// The TextChanged handler stops and restarts this timer on every edit, so a save runs 800 ms
    /// after the last keystroke.
    /// </summary>
    private readonly DispatcherTimer _saveTimer = new() { Interval = TimeSpan.FromMilliseconds(800) };
    /// <summary>
    /// True only for windows opened for a new note; OnClosing uses it to discard such a note when
    /// its text is left blank.
    /// </summary>
    private readonly bool _createdHere;
    /// <summary>
    /// Starts as !isNew and becomes true after the first successful save; it decides the caption
    /// and whether deleting has to touch the store.
    /// </summary>
    private bool _persisted;
    private bool _dirty;
    private bool _loading = true;
    private bool _saving;
    private bool _deleted;
    /// <summary>
    /// Lets the second Close call, issued after the async work in OnClosing, pass through without
    /// being cancelled again.
    /// </summary>
    private bool _closeDone;

    /// <summary>
    /// With this constructor _session stays null, so SaveAsync, OnClosing, NewNote and DeleteAsync
    /// return early and the Session property throws.
    /// </summary>
    public NoteWindow() { InitializeComponent(); }

    public NoteWindow(
        WelnoTix.MailClient.IxneVio.Session.ProfileSession session,
        NoteItem note,
        bool isNew) : this()
    {
        _session = session;
        _note = note;
        _persisted = !isNew;
        _createdHere = isNew;
        UiText.Apply(this);

        // The text is set before TextChanged is subscribed, so loading a note neither marks it
        // dirty nor starts the timer.
        NoteText.Text = note.Text ?? string.Empty;
        _loading = false;
        ApplyColor();
        UpdateCaption();

        _saveTimer.Tick += async (_, _) =>
        {
            // Stopping the timer first makes it fire once per burst of edits.
            _saveTimer.Stop();
            await SaveAsync();
        };
        NoteText.TextChanged += (_, _) =>
        {
            if (_loading) return;
            _dirty = true;
            _saveTimer.Stop();
            _saveTimer.Start();
        };

        MenuButton.Click += async (_, _) => await ShowMenuAsync();
        NewButton.Click += (_, _) => NewNote();
        CloseButton.Click += (_, _) => Close();

        DragArea.PointerPressed += (_, e) =>
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e);
        };
        DragArea.DoubleTapped += (_, _) => WindowState =
            WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

        // Each grip starts a native resize from its edge; Grip ignores presses unless the window
        // is in Normal state.
        Grip(GripLeft, WindowEdge.West);
        Grip(GripRight, WindowEdge.East);
        Grip(GripBottom, WindowEdge.South);
        Grip(GripTop, WindowEdge.North);
        Grip(GripBottomLeft, WindowEdge.SouthWest);
        Grip(GripBottomRight, WindowEdge.SouthEast);

        KeyDown += OnKeyDown;
        Closing += OnClosing;
        Closed += (_, _) =>
        {
            // Stops the timer so no pending tick saves after the window is gone.
            _saveTimer.Stop();
            if (OpenWindows.TryGetValue(_note.Id, out var current) &&
                ReferenceEquals(current, this))
                OpenWindows.Remove(_note.Id);
        };
        Opened += (_, _) =>
        {
            NoteText.Focus();
            // Places the caret after the last character so typing continues the note.
            NoteText.CaretIndex = NoteText.Text?.Length ?? 0;
        };

        OpenWindows[note.Id] = this;
    }

    private WelnoTix.MailClient.IxneVio.Session.ProfileSession Session =>
        _session ?? throw new InvalidOperationException();

    public List<string> Categories => _note.Categories;

    public static NoteWindow ShowNote(
        WelnoTix.MailClient.IxneVio.Session.ProfileSession session,
        NoteItem note,
        bool isNew,
        Window? owner)
    {
        // A window already open for this id is restored from minimized and activated rather than
        // opening a second one.
        var existing = Find(note.Id);
        if (existing != null)
        {
            if (existing.WindowState == WindowState.Minimized)
                existing.WindowState = WindowState.Normal;
            existing.Activate();
            return existing;
        }

        var window = new NoteWindow(session, note, isNew);
        // The window is owned only when the owner is visible; otherwise it opens unowned.
        if (owner != null && owner.IsVisible) window.Show(owner);
        else window.Show();
        return window;
    }

    public static NoteWindow? Find(string noteId) =>
        OpenWindows.GetValueOrDefault(noteId);

    public static void CloseDeleted(string noteId)
    {
        var window = Find(noteId);
        if (window != null)
        {
            // Setting _deleted before Close makes SaveAsync and OnClosing skip all store work for
            // this window.
            window._deleted = true;
            window._saveTimer.Stop();
            window.Close();
        }
    }

    public async Task SetColorAsync(NoteColor color)
    {
        _note.Color = color;
        ApplyColor();
        _dirty = true;
        await SaveAsync();
    }

    public async Task SetCategoriesAsync(List<string> categories)
    {
        // Duplicates are removed case-insensitively, keeping the first spelling: ["Work", "work",
        // "Home"] becomes ["Work", "Home"].
        _note.Categories = categories.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        _dirty = true;
        await SaveAsync();
    }

    private void Grip(Control grip, WindowEdge edge)
    {
        grip.PointerPressed += (_, e) =>
        {
            if (WindowState != WindowState.Normal) return;
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                BeginResizeDrag(edge, e);
        };
    }

    private void ApplyColor()
    {
        Root.Background = Colors2.Brush(NoteRules.Back(_note.Color));
        HeaderBar.Background = Colors2.Brush(NoteRules.Header(_note.Color));
        // The border uses the header color darkened by 0.1 at full opacity.
        Frame.BorderBrush = new SolidColorBrush(
            Colors2.Dark(Color.Parse(NoteRules.Header(_note.Color)), 0.1), 1);
    }

    private void UpdateCaption()
    {
        var hasText = !string.IsNullOrEmpty(NoteText.Text);
        // The title is taken from a temporary NoteItem built from the current text, so it follows
        // the text before any save; a new note with no text shows "Neue Notiz".
        Title = _persisted || hasText
            ? new NoteItem { Text = NoteText.Text ?? string.Empty }.Title
            : L.T("Neue Notiz");
        // Only a stored note shows its ModifiedUtc in local time; the format string passes through
        // L.T, so a translation can change it.
        DateText.Text = _persisted
            ? _note.ModifiedUtc.ToLocalTime().ToString(
                L.T("dddd, dd.MM.yyyy HH:mm"), CultureInfo.CurrentCulture)
            : L.T("Neue Notiz");
    }

    private async Task ShowMenuAsync()
    {
        var flyout = new MenuFlyout();

        var colorItem = new MenuItem { Header = L.T("Farbe") };
        foreach (var item in NotesView.ColorItems(_note.Color, SetColorAsync))
            colorItem.Items.Add(item);
        flyout.Items.Add(colorItem);

        var categorize = new MenuItem { Header = L.T("Kategorie") };
        try
        {
            // The toggle callback computes the new list with CategoryMenu.Toggle and saves it
            // through SetCategoriesAsync.
            var submenu = await CategoryMenu.BuildAsync(
                Session,
                _note.Categories,
                name => SetCategoriesAsync(CategoryMenu.Toggle(_note.Categories, name)));
            // The built items are copied, cleared from their submenu and then added here, so no
            // item sits in two menus at once.
            var items = submenu.Items.OfType<object>().ToList();
            submenu.Items.Clear();
            foreach (var item in items) categorize.Items.Add(item);
        }
        catch (Exception exception)
        {
            // A failed load is only logged; the menu still opens and gets the disabled placeholder
            // below.
            Log.Error("Notiz: Kategorien laden", exception);
        }
        if (categorize.Items.Count == 0)
            categorize.Items.Add(new MenuItem
            {
                Header = L.T("(keine Kategorien)"),
                IsEnabled = false
            });
        flyout.Items.Add(categorize);

        var always = new MenuItem
        {
            Header = L.T("Immer im Vordergrund"),
            ToggleType = MenuItemToggleType.CheckBox,
            IsChecked = Topmost
        };
        always.Click += (_, _) => Topmost = !Topmost;
        flyout.Items.Add(always);

        flyout.Items.Add(new Separator());

        var newItem = new MenuItem
        {
            Header = L.T("Neue Notiz"),
            InputGesture = new KeyGesture(Key.N, PlatformKeys.Command)
        };
        newItem.Click += (_, _) => NewNote();
        flyout.Items.Add(newItem);

        var deleteItem = new MenuItem { Header = L.T("Notiz löschen") };
        deleteItem.Click += async (_, _) => await DeleteAsync();
        flyout.Items.Add(deleteItem);

        flyout.ShowAt(MenuButton);
    }

    private async Task SaveAsync()
    {
        // Does nothing without a session or after the note was deleted.
        if (_session == null || _deleted) return;
        _saveTimer.Stop();
        var text = NoteText.Text ?? string.Empty;
        // A never-stored note with blank or whitespace-only text is not written; clearing _dirty
        // lets it close without a save.
        if (!_persisted && string.IsNullOrWhiteSpace(text))
        {
            _dirty = false; // leere Notiz ohne Inhalt: nichts zu sichern
            return;
        }
        // A save already in progress is not overlapped; restarting the timer retries 800 ms later.
        if (_saving)
        {
            _saveTimer.Start();
            return;
        }
        _saving = true;
        try
        {
            _note.Text = text;
            // _dirty is cleared before the await, so edits made during the save set it again and
            // are not lost; a failure sets it back to true.
            _dirty = false;
            await Session.Items.SaveNoteAsync(_note);
            _persisted = true;
            UpdateCaption();
        }
        catch (Exception exception)
        {
            _dirty = true;
            Log.Error("Notiz speichern", exception);
        }
        finally
        {
            _saving = false;
        }
    }

    private async void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // An async void handler must set e.Cancel before its first await to hold the window open;
        // the async work then ends with its own Close call.
        if (_closeDone || _session == null || _deleted) return;
        _saveTimer.Stop();
        // A blank note created here is closed normally if it was never stored; otherwise the close
        // is cancelled, the note is deleted and the window is closed again.
        if (string.IsNullOrWhiteSpace(NoteText.Text) && _createdHere)
        {
            if (!_persisted) return; // nie etwas geschrieben: einfach zu
            e.Cancel = true;
            try { await Session.Items.DeleteNoteAsync(_note); }
            catch (Exception exception) { Log.Error("Leere Notiz verwerfen", exception); }
            _closeDone = true;
            Close();
        }
        else if (_dirty)
        {
            e.Cancel = true;
            while (_saving) await Task.Delay(50);
            await SaveAsync();
            if (_dirty) return; // Sichern fehlgeschlagen: Fenster bleibt offen, Text bleibt erhalten
            _closeDone = true;
            Close();
        }
    }

    /// Neue Notiz im selben Notizbuch, versetzt neben dieser geöffnet.
    private void NewNote()
    {
        if (_session == null) return;
        // The new note takes this note's account, folder and color.
        var note = new NoteItem
        {
            AccountId = _note.AccountId,
            FolderId = _note.FolderId,
            Color = _note.Color
        };
        var window = new NoteWindow(Session, note, true)
        {
            WindowStartupLocation = WindowStartupLocation.Manual
        };
        // Places the new window 28 pixels right of and below this one.
        window.Position = new PixelPoint(Position.X + 28, Position.Y + 28);
        if (Owner is Window owner && owner.IsVisible) window.Show(owner);
        else window.Show();
    }

    private async Task DeleteAsync()
    {
        if (_session == null) return;
        // Declining the confirmation leaves the note and window untouched.
        if (!await Dialogs.ConfirmAsync(this, L.T("Notiz löschen"), L.T("Diese Notiz löschen?")))
            return;
        // Set before the store call so OnClosing neither saves nor deletes; a note that was never
        // stored just closes.
        _deleted = true;
        _saveTimer.Stop();
        try
        {
            if (_persisted) await Session.Items.DeleteNoteAsync(_note);
        }
        catch (Exception exception)
        {
            // A failed delete shows an error, but the window still closes.
            await Dialogs.ErrorAsync(this, L.T("Notiz löschen"), exception);
        }
        Close();
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // The modifiers must match exactly: Command+N opens a new note, Command+S forces a save by
        // marking the note dirty, and Escape with no modifiers closes.
        if (e.Key == Key.N && e.KeyModifiers == PlatformKeys.Command)
        {
            e.Handled = true;
            NewNote();
        }
        else if (e.Key == Avalonia.Input.Key.S && e.KeyModifiers == PlatformKeys.Command)
        {
            e.Handled = true;
            _dirty = true;
            SaveAsync();
        }
        else if (e.Key == Key.Escape && e.KeyModifiers == KeyModifiers.None)
        {
            e.Handled = true;
            Close();
        }
    }
}
