/*
 * Holds the state and helpers for running one scripted highlight scene over the main window.
 * Controls and tool strip items are looked up by name, in the active module first and then in the
 * main form, and the highlighter is framed around them. Clicks, pauses and typing are slowed by
 * Factor. Forms and menus that are opened are recorded in per-step and per-scene lists, so
 * ResetStep can clear everything from one step and LeaveScene can clear the whole scene. The store
 * queries at the end let a run check that a step really created mail, events, contacts, tasks or
 * notes.
 */
using System.Reflection;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Was eine Highlight-Szene zum Zeigen, Öffnen und Füllen braucht.</summary>
internal sealed class DemoContext(MainForm main)
{
    /// <summary>
    /// Forms that belong to the current step; the next ResetStep disposes them.
    /// </summary>
    private readonly List<Form> _stepForms = [];
    /// <summary>
    /// Forms that live for the whole scene, including preloaded ones; only LeaveScene disposes
    /// them.
    /// </summary>
    private readonly List<Form> _sceneForms = [];
    /// <summary>
    /// Menus whose AutoClose was switched off by KeepOpen; ResetStep closes them and switches
    /// AutoClose back on.
    /// </summary>
    private readonly List<ToolStripDropDown> _dropDowns = [];

    // Faktor für Tempo-Bremse und Tipp-Tempo; 0 beim Aufnehmen — die ruhige Fassung läuft am Stück durch.
    public double Factor { get; set; } = 1;

    public MainForm Main { get; } = main;
    public IxneVioAppContext App => Main.App;
    public ProfileSession Session => Main.Session;
    public DemoHighlight? Highlighter { get; set; }
    public NewMailForm? Compose { get; set; }

    /// <summary>Das gerade gezeigte Modul.</summary>
    public Control? Module => Main.ActiveModule as Control;

    /// <summary>
    /// Searches every descendant of root by Name and returns the first one of type T; null when
    /// root is null or nothing matches.
    /// </summary>
    public static T? Find<T>(Control? root, string name) where T : Control
    {
        return root?.Controls.Find(name, true).OfType<T>().FirstOrDefault();
    }

    /// <summary>In Modul zuerst — die Eingabefelder stehen auch im Assistenten.</summary>
    public Control? Find(string name) => Find<Control>(Module, name) ?? Find<Control>(Main, name);

    /// <summary>
    /// Depth-first search: a ToolStrip is searched through its items, including dropdown children,
    /// before its child controls; the first hit wins.
    /// </summary>
    public static ToolStripItem? FindItem(Control? root, string name)
    {
        if (root is null)
        {
            return null;
        }

        if (root is ToolStrip strip && strip.Items.Find(name, true).FirstOrDefault() is { } found)
        {
            return found;
        }

        foreach (Control child in root.Controls)
        {
            if (FindItem(child, name) is { } item)
            {
                return item;
            }
        }

        return null;
    }

    public ToolStripItem? Item(string name) => FindItem(Module, name) ?? FindItem(Main, name);

    /// <summary>
    /// Returns the last form of type T in Application.OpenForms, or null if none is open.
    /// </summary>
    public static T? NewestForm<T>() where T : Form
    {
        return Application.OpenForms.OfType<T>().LastOrDefault();
    }

    public void Highlight(Control? control)
    {
        // Hidden or disposed controls are skipped, so no frame is drawn around nothing.
        if (control is null || !control.Visible || control.IsDisposed)
        {
            return;
        }

        Highlight(control.RectangleToScreen(control.ClientRectangle));
    }

    public void Highlight(ToolStripItem? item)
    {
        // Item bounds are relative to the owning strip, so they are converted through Owner; an
        // item without an owner cannot be placed.
        if (item?.Owner is null || !item.Visible)
        {
            return;
        }

        Highlight(item.Owner.RectangleToScreen(item.Bounds));
    }

    public void Highlight(Rectangle screenBounds)
    {
        // Does nothing without a live highlighter or with an empty rectangle.
        if (Highlighter is null || Highlighter.IsDisposed || screenBounds.Width <= 0 || screenBounds.Height <= 0)
        {
            return;
        }

        Highlighter.ShowAround(screenBounds);
        Highlighter.BringToFront();
        // Runs after BringToFront so an overlay can put itself back above the highlight frame.
        OverlayToFront?.Invoke();
    }

    public Action? OverlayToFront { get; set; }

    public void HighlightNavigation(AppModule module)
    {
        if (Find<Control>(Main, "navBar") is not { } nav)
        {
            return;
        }

        // Nav rows are 52 px high at 96 DPI, starting 8 px down, indexed by the enum value. For
        // value 2 at 144 DPI, scale is 1.5, top is (8 + 104) * 1.5 = 168 and the height is 78.
        var scale = nav.DeviceDpi / 96d;
        var top = (int)((8 + (int)module * 52) * scale);
        Highlight(nav.RectangleToScreen(new Rectangle(0, top, nav.Width, (int)(52 * scale))));
    }

    public Task PauseAsync(int milliseconds, CancellationToken ct)
    {
        // Factor 0.5 turns 700 ms into 350 ms; Factor 0 gives Task.Delay(0), so the run goes
        // straight on.
        return Task.Delay((int)(milliseconds * Factor), ct);
    }

    // Rückgabe 'done' meldet Erfolg; nach 30 s gibt die Warteschleife ohne Erfolg auf.
    public static async Task WaitUntilAsync(Func<bool> done, CancellationToken ct)
    {
        // Polls every 200 ms. A timeout returns normally, so callers must check the condition
        // again; cancellation throws from Task.Delay.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (!done() && DateTime.UtcNow < until)
        {
            await Task.Delay(200, ct);
        }
    }

    public async Task ClickAsync(ToolStripItem? item, CancellationToken ct)
    {
        if (item is null)
        {
            return;
        }

        // Highlights first, waits 700 ms scaled by Factor, then clicks, so the frame is visible
        // before the action.
        Highlight(item);
        await PauseAsync(700, ct);
        item.PerformClick();
    }

    public Task ClickAsync(string name, CancellationToken ct) => ClickAsync(Item(name), ct);

    // Wird der Lauf abgebrochen, ist der ganze Text schon gesetzt.
    public async Task TypeAsync(Action<string> set, string text, CancellationToken ct)
    {
        try
        {
            // Sets growing prefixes, e.g. "Hi" becomes "H" and then "Hi", with 55 ms scaled per
            // character; empty text never calls set.
            for (var length = 1; length <= text.Length; length++)
            {
                set(text[..length]);
                await Task.Delay((int)(55 * Factor), ct);
            }
        }
        catch (OperationCanceledException)
        {
            set(text);
            // Rethrown after the full text is set, so the caller still sees the cancellation.
            throw;
        }
    }

    public void ShowMenu(string name)
    {
        // Only items that own a dropdown are opened; any other name is ignored. KeepOpen runs
        // before ShowDropDown so the menu stays open.
        if (FindItem(Main, name) is ToolStripDropDownItem { DropDown: { } menu } item)
        {
            KeepOpen(menu);
            item.ShowDropDown();
            Highlight(menu.Bounds);
        }
    }

    // AutoClose lässt das Menü zwischen zwei Schritten wieder zugehen.
    private void KeepOpen(ToolStripDropDown dropDown)
    {
        dropDown.AutoClose = false;
        _dropDowns.Add(dropDown);
    }

    public void ShowDropDown(ContextMenuStrip? menu, Control anchor)
    {
        if (menu is null)
        {
            return;
        }

        KeepOpen(menu);
        // Opens at the anchor's bottom-left corner; unlike the overload with a location, no
        // highlight is drawn.
        menu.Show(anchor, new Point(0, anchor.Height));
    }

    public void ShowDropDown(ContextMenuStrip? menu, Control anchor, Point location)
    {
        if (menu is null)
        {
            return;
        }

        KeepOpen(menu);
        menu.Show(anchor, location);
        Highlight(menu.Bounds);
    }

    public static T? Field<T>(object target, string name) where T : class
    {
        // Looks up an instance field of the runtime type, public or not; null when the field is
        // missing or is not a T.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            ?.GetValue(target) as T;
    }

    public static void Invoke(object target, string method, params object?[] args)
    {
        // Calls an instance method by name with args; a missing method is skipped and the return
        // value is dropped.
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            ?.Invoke(target, args);
    }

    // Die private ScriptAsync-Methode des Editors rufen — fehlt sie, bleibt das Ergebnis leer.
    public static Task<string> EditorScriptAsync(Control? editor, string script)
    {
        var method = editor?.GetType().GetMethod("ScriptAsync", BindingFlags.Instance | BindingFlags.NonPublic);
        // Also gives an empty result when the method returns something other than Task<string>.
        return (method?.Invoke(editor, [script]) as Task<string>) ?? Task.FromResult(string.Empty);
    }

    public T OpenForStep<T>(T form) where T : Form
    {
        // Recorded as a step form, so the next ResetStep disposes it.
        CenterOnMain(form);
        form.Show(Main);
        _stepForms.Add(form);
        return form;
    }

    /// <summary>Fenster vorm Start aufbauen — es erscheint dann ohne spürbare Verzögerung, der Laden liegt vor dem Bild.</summary>
    public void Preload(Form form)
    {
        form.StartPosition = FormStartPosition.Manual;
        // Placed 100 px past the right edge of the virtual screen, so the window loads off every
        // monitor.
        form.Location = new Point(SystemInformation.VirtualScreen.Right + 100, SystemInformation.VirtualScreen.Top);
        form.Show(Main); // Besitzer Main: das Fenster geht mit ihm zu und braucht keine eigene Einrichtung
        _sceneForms.Add(form);
        _preloaded.Add(form);
    }

    /// <summary>
    /// Preloaded forms not yet taken over; each one is also in _sceneForms until TakePreloaded
    /// moves it.
    /// </summary>
    private readonly List<Form> _preloaded = [];

    /// <summary>Ein vorgeöffnetes Fenster übernehmen und sichtbar machen.</summary>
    public T? TakePreloaded<T>() where T : Form
    {
        // Takes the first undisposed preloaded T. Moving it from the scene list to the step list
        // means it is now disposed at the end of the current step.
        if (_preloaded.OfType<T>().FirstOrDefault(f => !f.IsDisposed) is not { } form)
        {
            return null;
        }

        _preloaded.Remove(form);
        _sceneForms.Remove(form);
        CenterOnMain(form);
        _stepForms.Add(form);
        form.Activate();
        return form;
    }

    public T OpenForScene<T>(T form) where T : Form
    {
        CenterOnMain(form);
        form.Show(Main);
        _sceneForms.Add(form);
        return form;
    }

    /// <summary>Form in Größe und Lage wie MainForm — für die, die das MainForm-Fenster am Platz "wechseln".</summary>
    public void PlaceOverMain(Form? form, double scale = 0.85)
    {
        if (form is null || form.IsDisposed)
        {
            return;
        }

        var bounds = Main.Bounds;
        form.WindowState = FormWindowState.Normal;
        // Main 1000x800 at scale 0.85 gives 850x680, offset 75 px from the left and 40 px (120 /
        // 3) from the top: centered horizontally, a third down vertically.
        var size = new Size((int)(bounds.Width * scale), (int)(bounds.Height * scale));
        form.Bounds = new Rectangle(
            bounds.Left + (bounds.Width - size.Width) / 2,
            bounds.Top + (bounds.Height - size.Height) / 3,
            size.Width,
            size.Height);
        form.Activate();
    }

    // Fenster, die der Schritt selbst aufgeht, auf dem Schirm bergen —
    // die vom Modul geöffneten gehören MainForm und sind damit gedeckt.
    public void TrackStep(Form? form)
    {
        if (form is null)
        {
            return;
        }

        // Moved back over Main only if needed, then disposed at the next ResetStep.
        KeepOnMain(form);
        _stepForms.Add(form);
    }

    /// <summary>Für Szenen-Fenster außerhalb von Actions (Preload in StartAsync).</summary>
    public void TrackScene(Form? form)
    {
        if (form is null)
        {
            return;
        }

        KeepOnMain(form);
        _sceneForms.Add(form);
    }

    private void KeepOnMain(Form form)
    {
        // Minimized or maximized forms and forms already fully inside Main keep their place.
        if (form.IsDisposed ||
            form.WindowState != FormWindowState.Normal ||
            Main.Bounds.Contains(form.Bounds))
        {
            return;
        }

        CenterOnMain(form);
    }

    private void CenterOnMain(Form form)
    {
        form.StartPosition = FormStartPosition.Manual;
        var bounds = Main.Bounds;
        // Math.Max keeps a form larger than Main from starting left of or above it. Main 1200x900
        // and a 600x300 form give offsets of 300 and 200.
        form.Location = new Point(
            bounds.Left + Math.Max(0, (bounds.Width - form.Width) / 2),
            bounds.Top + Math.Max(0, (bounds.Height - form.Height) / 3));
    }

    public void ResetStep()
    {
        Highlighter?.Hide();
        // Iterates over a copy and skips disposed menus before closing.
        foreach (var dropDown in _dropDowns
                     .Where(d => !d.IsDisposed)
                     .ToArray())
        {
            dropDown.Close(); // schließen und AutoClose wieder einschalten
            dropDown.AutoClose = true;
        }

        _dropDowns.Clear();
        // Menus are closed before the step's forms are disposed.
        DisposeAll(_stepForms);
    }

    public void LeaveScene()
    {
        ResetStep();
        DisposeAll(_sceneForms);
        // Compose is cleared because its form may have been disposed with the scene.
        Compose = null;
        if (!Main.IsDisposed)
        {
            // Main is activated only if it is not disposed, and gets focus back.
            Main.Activate();
        }
    }

    private static void DisposeAll(List<Form> forms)
    {
        // Each dispose is wrapped so one failing form does not stop the rest; the list is cleared
        // either way.
        foreach (var form in forms.Where(f => !f.IsDisposed).ToArray())
        {
            try
            {
                form.Dispose();
            }
            catch (Exception exception)
            {
                Log.Error("Demo: Fenster schließen", exception);
            }
        }

        forms.Clear();
    }

    // Daten — der Lauf prüft, dass der Schritt wirklich etwas erzeugt hat.
    public async Task<MailItem?> MailAsync(string subject)
    {
        // Loads the whole collection and takes the first mail whose subject matches exactly; null
        // if none does.
        var mails = await Session.Store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.All());
        return mails.FirstOrDefault(m => m.Subject == subject);
    }

    public async Task<CalendarEvent?> EventAsync(string subject)
    {
        var events = await Session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.All());
        return events.FirstOrDefault(e => e.Subject == subject);
    }

    public async Task<ContactItem?> ContactAsync(Func<ContactItem, bool> match)
    {
        var contacts = await Session.Store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.All());
        // The caller's predicate decides the match; the first hit is returned.
        return contacts.FirstOrDefault(match);
    }

    public async Task<TaskItem?> TaskAsync(string subject)
    {
        var tasks = await Session.Store.QueryAsync<TaskItem>(Collections.Tasks, StoreQuery.All());
        return tasks.FirstOrDefault(t => t.Subject == subject);
    }

    public async Task<NoteItem?> NoteAsync(string title)
    {
        var notes = await Session.Store.QueryAsync<NoteItem>(Collections.Notes, StoreQuery.All());
        // Notes have no subject here, so a note matches when its Text starts with the title,
        // compared case-sensitively.
        return notes.FirstOrDefault(n => n.Text.StartsWith(title, StringComparison.Ordinal));
    }
}
