using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Kontextsensitive Hilfe: F1 zeigt die Hilfe zu der Stelle, an der gerade
/// der Eingabefokus steht. Die Hilfedatenbank <c>Help.db</c> liegt im Programmverzeichnis
/// und wird in der Sitzungssprache geöffnet.
/// </summary>
public static class HelpContext
{
    private static HelpDatabase? _database;
    private static string? _language;

    public static HelpDatabase? Database
    {
        get
        {
            // The database is cached per session language and reopened when the language changes;
            // if Open returns null, every access tries again.
            if (_database == null || _language != L.Language)
            {
                _language = L.Language;
                _database = HelpDatabase.Open(Path.Combine(AppContext.BaseDirectory, "Help.db"), _language);
            }
            return _database;
        }
    }

    /// <summary>Zuordnung der Fenster zu den Hilfeankern ihrer Formulare.</summary>
    private static readonly Dictionary<string, string> FormNames = new(StringComparer.Ordinal)
    {
        ["MainWindow"] = "MainForm",
        ["ComposeWindow"] = "NewMailForm",
        ["AppointmentWindow"] = "AppointmentForm",
        ["ContactWindow"] = "ContactForm",
        ["ContactGroupWindow"] = "ContactGroupForm",
        ["TaskWindow"] = "TaskForm",
        ["NoteWindow"] = "NoteForm",
        ["ImportWindow"] = "OutlookImportDialog",
        ["SignaturesWindow"] = "SignatureManagerDialog",
        ["TemplatesWindow"] = "TemplateManagerDialog",
        ["AccountWindow"] = "AccountEditDialog",
        ["AccountWizardWindow"] = "AccountWizardDialog",
        ["FirstRunWindow"] = "FirstRunDialog",
        ["FeedbackSubmitWindow"] = "SuggestionSubmitForm",
        ["FeedbackListWindow"] = "SuggestionListForm",
        ["FeedbackDetailWindow"] = "SuggestionDetailForm",
        ["FeedbackVotesWindow"] = "SuggestionVotesForm",
        ["ImageViewerWindow"] = "ImageViewerForm",
        ["EmailSignInWindow"] = "EmailSignInForm",
        ["MeetingPreviewWindow"] = "MeetingPreviewForm",
        ["ReminderWindow"] = "ReminderForm",
        ["MessageWindow"] = "MessageWindow"
    };

    /// <summary>Hilfeanker der Module, die das Hauptfenster einbettet.</summary>
    private static readonly Dictionary<Type, string> Modules = new()
    {
        [typeof(CalendarView)] = "MainForm#calendarModule",
        [typeof(ContactsView)] = "MainForm#contactsModule",
        [typeof(TasksView)] = "MainForm#tasksModule",
        [typeof(NotesView)] = "MainForm#notesModule",
        [typeof(PersonCard)] = "MainForm#personCard"
    };

    /// <summary>Hängt sich einmalig an jedes Fenster (Registrierung auf der Klasse greift
    /// auch für später geöffnete Fenster).</summary>
    public static void Register()
    {
        // Tunnel routing lets the window see F1 before the focused control can consume it. Only
        // plain F1 not already handled opens help.
        InputElement.KeyDownEvent.AddClassHandler<Window>((window, e) =>
        {
            if (e.Key != Key.F1 || e.KeyModifiers != KeyModifiers.None || e.Handled) return;
            e.Handled = true;
            // TopicFor returns null when no help database could be opened.
            HelpWindow.ShowTopic(window, TopicFor(window));
        }, RoutingStrategies.Tunnel);
    }

    /// <summary>Der Hilfeanker zur Stelle, an der gerade der Eingabefokus steht: zuerst das
    /// benannte Steuerelement, im Hauptfenster dann das Modul, sonst das Formular und
    /// zuletzt das Hauptfenster.</summary>
    public static string? TopicFor(Window window)
    {
        var db = Database;
        if (db == null) return null;

        var formTopic = FormOf(window, db);
        var focused = TopLevel.GetTopLevel(window)?.FocusManager?.GetFocusedElement() as Visual;
        // The chain runs from the focused element up to the root, so the nearest named control
        // wins. It is empty when nothing has focus.
        var chain = focused == null ? [] : focused.GetSelfAndVisualAncestors().ToList();

        if (formTopic != null)
        {
            var topics = db.ControlsOf(formTopic).ToList();
            foreach (var control in chain.OfType<Control>().Where(c => !string.IsNullOrEmpty(c.Name)))
            {
                // Within one control, the first matching topic in database order is used.
                var topic = topics.FirstOrDefault(t => HelpDatabase.NamesMatch(t.ControlName, control.Name));
                if (topic != null) return topic.Id;
            }
        }

        if (window is MainWindow)
        {
            foreach (var visual in chain)
                if (Modules.TryGetValue(visual.GetType(), out var module) && db.Find(module) != null)
                    return module;
            var mailModule = db.Find("MainForm#mailModule");
            // The mail module is the fallback only when something in the main window has focus and
            // no other module lies on the chain.
            if (mailModule != null && chain.Count > 0) return mailModule.Id;
        }

        // A form anchor is used only if the database holds it; otherwise the main window topic is
        // the last resort.
        return formTopic != null && db.Find(formTopic) != null ? formTopic : "MainForm";
    }

    /// <summary>Der Ankerpunkt der Form: namentlich zugeordnet, sonst <c>XxxDialog</c> bzw.
    /// <c>XxxForm</c>, was die Datenbank liefert.</summary>
    private static string? FormOf(Window window, HelpDatabase db)
    {
        var type = window.GetType().Name;
        if (FormNames.TryGetValue(type, out var named)) return named;
        if (!type.EndsWith("Window", StringComparison.Ordinal)) return null;
        // For example, "FooWindow" gives stem "Foo", then "FooDialog" is tried before "FooForm".
        var stem = type[..^"Window".Length];
        return new[] { stem + "Dialog", stem + "Form" }.FirstOrDefault(n => db.Find(n) != null);
    }
}
