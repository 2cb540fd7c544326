/*
 * Holds a fixed catalog of rebindable commands, each with a stable id, a scope, a German label and
 * a default chord text, and a per-instance map from every catalog id to its current KeyChord. A
 * ShortcutMap starts from the catalog defaults and swaps in any saved override text for the same
 * id. Key handling then queries it through Find, the options dialog edits it through FindConflict,
 * Set, ResetAll and Clone, and Display formats it for tooltips. ToOverrides writes back only the
 * bindings whose text form differs from the default, and Clone builds its copy from that same
 * dictionary. ShortcutCatalog.All fixes both the set of ids a map holds and the order in which
 * lookups match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Stammdaten aller rebindbaren Tastenkürzel (zentraler Katalog, Spec §3.10).
/// </summary>
public static class ShortcutCatalog
{
    // Stabile IDs werden in der Options-Datei gespeichert — nie umbenennen.
    public const string ModuleMail = "Global.ModuleMail";
    public const string ModuleCalendar = "Global.ModuleCalendar";
    public const string ModuleContacts = "Global.ModuleContacts";
    public const string ModuleTasks = "Global.ModuleTasks";
    public const string ModuleNotes = "Global.ModuleNotes";
    public const string SyncAll = "Global.SyncAll";
    public const string Help = "Global.Help";
    public const string Search = "Global.Search";
    public const string SearchAlt = "Global.SearchAlt";
    public const string NewItem = "Global.NewItem";
    public const string NewMail = "Global.NewMail";
    public const string NewAppointment = "Global.NewAppointment";
    public const string NewContact = "Global.NewContact";
    public const string NewTask = "Global.NewTask";
    public const string NewNote = "Global.NewNote";
    public const string NewWindow = "Global.NewWindow";
    public const string Options = "Global.Options";

    /// <summary>
    /// Mail ids and Message ids are distinct even for the same action, so the main-window list and
    /// a separate message window each keep their own binding for reply, delete, print and so on.
    /// </summary>
    public const string MailDelete = "Mail.Delete";
    public const string MailDeletePermanently = "Mail.DeletePermanently";
    public const string MailArchive = "Mail.Archive";
    public const string MailReply = "Mail.Reply";
    public const string MailReplyAll = "Mail.ReplyAll";
    public const string MailForward = "Mail.Forward";
    public const string MailMarkRead = "Mail.MarkRead";
    public const string MailMarkUnread = "Mail.MarkUnread";
    public const string MailFlag = "Mail.Flag";
    public const string MailMove = "Mail.Move";
    public const string MailPrint = "Mail.Print";
    public const string MailOpen = "Mail.Open";
    public const string MailUndo = "Mail.Undo";
    public const string MailGoToFolder = "Mail.GoToFolder";
    public const string MailJunk = "Mail.Junk";
    public const string MailForwardAttachment = "Mail.ForwardAttachment";
    public const string MailNewFolder = "Mail.NewFolder";
    public const string MailQuote = "Mail.Quote";

    public const string CalendarToday = "Calendar.Today";
    public const string CalendarGoTo = "Calendar.GoTo";
    public const string CalendarDay = "Calendar.Day";
    public const string CalendarWorkWeek = "Calendar.WorkWeek";
    public const string CalendarWeek = "Calendar.Week";
    public const string CalendarMonth = "Calendar.Month";

    public const string ContactsSelectAll = "Contacts.SelectAll";
    public const string ContactsRenameFolder = "Contacts.RenameFolder";
    public const string TasksSelectAll = "Tasks.SelectAll";
    public const string TasksToggleDone = "Tasks.ToggleDone";
    public const string NotesSelectAll = "Notes.SelectAll";

    public const string MessageClose = "Message.Close";
    public const string MessageReply = "Message.Reply";
    public const string MessageReplyAll = "Message.ReplyAll";
    public const string MessageForward = "Message.Forward";
    public const string MessagePrint = "Message.Print";
    public const string MessageDelete = "Message.Delete";
    public const string MessageQuote = "Message.Quote";
    public const string MessageFind = "Message.Find";

    public const string ComposeSend = "Compose.Send";
    public const string ComposeSendAlt = "Compose.SendAlt";
    public const string ComposeAddressBook = "Compose.AddressBook";
    public const string ComposeSave = "Compose.Save";
    public const string ComposePrint = "Compose.Print";
    public const string ComposeTellMe = "Compose.TellMe";
    public const string ComposeFind = "Compose.Find";
    public const string ComposeReplace = "Compose.Replace";
    public const string ComposeClose = "Compose.Close";

    /// <summary>
    /// Entry order matters: ShortcutMap.Find and FindConflict both scan this list front to back and
    /// return the first match, so an earlier entry wins when two commands in the searched scopes
    /// share a chord. Repeated defaults such as Ctrl+A in Contacts, Tasks and Notes are accepted
    /// because those scopes do not overlap each other.
    /// </summary>
    public static IReadOnlyList<ShortcutCommand> All { get; } = new List<ShortcutCommand>
    {
        new(ModuleMail, ShortcutScope.Global, "E-Mail anzeigen", "Ctrl+D1"),
        new(ModuleCalendar, ShortcutScope.Global, "Kalender anzeigen", "Ctrl+D2"),
        new(ModuleContacts, ShortcutScope.Global, "Kontakte anzeigen", "Ctrl+D3"),
        new(ModuleTasks, ShortcutScope.Global, "Aufgaben anzeigen", "Ctrl+D4"),
        new(ModuleNotes, ShortcutScope.Global, "Notizen anzeigen", "Ctrl+D5"),
        new(SyncAll, ShortcutScope.Global, "Alle Konten abrufen (Senden/Empfangen)", "F9"),
        new(Help, ShortcutScope.Global, "Handbuch öffnen", "F1"),
        new(Search, ShortcutScope.Global, "Suchen", "Ctrl+E"),
        new(SearchAlt, ShortcutScope.Global, "Suchen (zweites Kürzel)", "F3"),
        new(NewItem, ShortcutScope.Global, "Neues Element im aktuellen Bereich", "Ctrl+N"),
        new(NewMail, ShortcutScope.Global, "Neue E-Mail", "Ctrl+Shift+M"),
        new(NewAppointment, ShortcutScope.Global, "Neuer Termin", "Ctrl+Shift+A"),
        new(NewContact, ShortcutScope.Global, "Neuer Kontakt", "Ctrl+Shift+C"),
        new(NewTask, ShortcutScope.Global, "Neue Aufgabe", "Ctrl+Shift+K"),
        new(NewNote, ShortcutScope.Global, "Neue Notiz", "Ctrl+Shift+N"),
        new(NewWindow, ShortcutScope.Global, "Neues Fenster", "Ctrl+Shift+F"),
        new(Options, ShortcutScope.Global, "Optionen öffnen", "Ctrl+Comma"),

        new(MailDelete, ShortcutScope.Mail, "Löschen", "Delete"),
        new(MailDeletePermanently, ShortcutScope.Mail, "Endgültig löschen", "Shift+Delete"),
        new(MailArchive, ShortcutScope.Mail, "Archivieren", "Back"),
        new(MailReply, ShortcutScope.Mail, "Antworten", "Ctrl+R"),
        new(MailReplyAll, ShortcutScope.Mail, "Allen antworten", "Ctrl+Shift+R"),
        new(MailForward, ShortcutScope.Mail, "Weiterleiten", "Ctrl+F"),
        new(MailMarkRead, ShortcutScope.Mail, "Als gelesen markieren", "Ctrl+Q"),
        new(MailMarkUnread, ShortcutScope.Mail, "Als ungelesen markieren", "Ctrl+U"),
        new(MailFlag, ShortcutScope.Mail, "Kennzeichnen", "Insert"),
        new(MailMove, ShortcutScope.Mail, "Verschieben nach …", "Ctrl+Shift+V"),
        new(MailPrint, ShortcutScope.Mail, "Drucken", "Ctrl+P"),
        new(MailOpen, ShortcutScope.Mail, "Im eigenen Fenster öffnen", "Ctrl+O"),
        new(MailUndo, ShortcutScope.Mail, "Rückgängig", "Ctrl+Z"),
        new(MailGoToFolder, ShortcutScope.Mail, "Gehe zu Ordner …", "Ctrl+Y"),
        new(MailJunk, ShortcutScope.Mail, "Als Junk markieren / Kein Junk", "Ctrl+Shift+J"),
        new(MailForwardAttachment, ShortcutScope.Mail, "Als Anlage weiterleiten", "Ctrl+Alt+F"),
        new(MailNewFolder, ShortcutScope.Mail, "Neuer Ordner …", "Ctrl+Shift+E"),
        new(MailQuote, ShortcutScope.Mail, "Markierung in Antwort zitieren", "Ctrl+Shift+Q"),

        new(CalendarToday, ShortcutScope.Calendar, "Heute", "Alt+Home"),
        new(CalendarGoTo, ShortcutScope.Calendar, "Zu Datum / Suche beenden", "Ctrl+G"),
        new(CalendarDay, ShortcutScope.Calendar, "Tagesansicht", "Ctrl+Alt+D1"),
        new(CalendarWorkWeek, ShortcutScope.Calendar, "Arbeitswoche", "Ctrl+Alt+D2"),
        new(CalendarWeek, ShortcutScope.Calendar, "Woche", "Ctrl+Alt+D3"),
        new(CalendarMonth, ShortcutScope.Calendar, "Monat", "Ctrl+Alt+D4"),

        new(ContactsSelectAll, ShortcutScope.Contacts, "Alle Kontakte markieren", "Ctrl+A"),
        new(ContactsRenameFolder, ShortcutScope.Contacts, "Kontaktordner umbenennen", "F2"),
        new(TasksSelectAll, ShortcutScope.Tasks, "Alle Aufgaben markieren", "Ctrl+A"),
        new(TasksToggleDone, ShortcutScope.Tasks, "Aufgabe erledigt / offen", "Space"),
        new(NotesSelectAll, ShortcutScope.Notes, "Alle Notizen markieren", "Ctrl+A"),

        new(MessageClose, ShortcutScope.Message, "Fenster schließen", "Escape"),
        new(MessageReply, ShortcutScope.Message, "Antworten", "Ctrl+R"),
        new(MessageReplyAll, ShortcutScope.Message, "Allen antworten", "Ctrl+Shift+R"),
        new(MessageForward, ShortcutScope.Message, "Weiterleiten", "Ctrl+F"),
        new(MessagePrint, ShortcutScope.Message, "Drucken", "Ctrl+P"),
        new(MessageDelete, ShortcutScope.Message, "Löschen", "Delete"),
        new(MessageQuote, ShortcutScope.Message, "Markierung in Antwort zitieren", "Ctrl+Shift+Q"),
        new(MessageFind, ShortcutScope.Message, "Im Text suchen", "F4"),

        new(ComposeSend, ShortcutScope.Compose, "Senden", "Ctrl+Enter"),
        new(ComposeSendAlt, ShortcutScope.Compose, "Senden (zweites Kürzel)", "Alt+S"),
        new(ComposeAddressBook, ShortcutScope.Compose, "Adressbuch (Empfänger wählen)", "Ctrl+Shift+B"),
        new(ComposeSave, ShortcutScope.Compose, "Speichern (Entwurf)", "Ctrl+S"),
        new(ComposePrint, ShortcutScope.Compose, "Drucken", "Ctrl+P"),
        new(ComposeTellMe, ShortcutScope.Compose, "Was möchten Sie tun? (Befehl suchen)", "Alt+Q"),
        new(ComposeFind, ShortcutScope.Compose, "Suchen", "Ctrl+F"),
        new(ComposeReplace, ShortcutScope.Compose, "Ersetzen", "Ctrl+H"),
        new(ComposeClose, ShortcutScope.Compose, "Fenster schließen", "Escape"),
    };

    /// <summary>
    /// Built once from All when the type initializes; ToDictionary throws on a duplicate Id, so
    /// every catalog id must be unique or the whole class becomes unusable.
    /// </summary>
    private static readonly Dictionary<string, ShortcutCommand> ById =
        All.ToDictionary(c => c.Id);

    /// <summary>Katalogbefehl per ID (null bei unbekannter ID).</summary>
    public static ShortcutCommand? Find(string id) => ById.GetValueOrDefault(id);

    /// <summary>Bereichs-Überschrift für die Optionen-Liste.</summary>
    public static string ScopeTitle(ShortcutScope scope) => scope switch
    {
        ShortcutScope.Global => L.T("Allgemein (Hauptfenster)"),
        ShortcutScope.Mail => L.T("E-Mail"),
        ShortcutScope.Calendar => L.T("Kalender"),
        ShortcutScope.Contacts => L.T("Kontakte"),
        ShortcutScope.Tasks => L.T("Aufgaben"),
        ShortcutScope.Notes => L.T("Notizen"),
        ShortcutScope.Message => L.T("Nachricht (eigenes Fenster)"),
        _ => L.T("Verfassen"),
    };

    /// <summary>Ob zwei Bereiche beim Tastendruck kollidieren können. Global/Mail/
    /// Calendar/Contacts/Tasks/Notes teilen sich das Hauptfenster und gegenseitig
    /// mit "Allgemein" (ein Modulkürzel überlagert ein gleiches Allgemeinkürzel);
    /// Message und Compose sind eigene Fenster ohne Überlappung.</summary>
    public static bool Overlaps(ShortcutScope a, ShortcutScope b)
    {
        // The same scope always collides with itself, which also covers Message with Message and
        // Compose with Compose.
        if (a == b)
        {
            return true;
        }

        // Two different scopes collide only when both belong to the main window and one of them is
        // Global. So Mail vs Global is true, Mail vs Calendar is false, and Message vs Global is
        // false because Message is not a main-window scope.
        return IsMainWindow(a) && IsMainWindow(b)
            && (a == ShortcutScope.Global || b == ShortcutScope.Global);
    }

    /// <summary>
    /// Every scope except Message and Compose counts as main window, so any other enum value is
    /// treated as sharing the main window with Global.
    /// </summary>
    private static bool IsMainWindow(ShortcutScope scope) =>
        scope is not (ShortcutScope.Message or ShortcutScope.Compose);
}

/// <summary>Laufzeit-Zuordnung Befehl → Tastenkombination (Spec §3.10): Standard-
/// Chords aus dem Katalog, überschrieben durch vom Anwender gebundene Kürzel aus
/// den Optionen. Eine unbelegte Aktion hat <see cref="KeyChord.Empty"/> und taucht
/// nirgends auf der Tastatur auf.</summary>
public sealed class ShortcutMap
{
    /// <summary>Gemeinsame Zuordnung des Hauptprozesses.</summary>
    public static ShortcutMap Current { get; set; } = new(overrides: null);
    /// <summary>
    /// Holds one entry per catalog id from construction on. Set never adds keys, which is why Find,
    /// FindConflict and ToOverrides can index it directly without a missing-key check.
    /// </summary>
    private readonly Dictionary<string, KeyChord> _chords = new();

    /// <summary>
    /// Overrides keyed by ids outside the catalog are ignored because the loop walks the catalog,
    /// not the dictionary. A null dictionary yields the plain default plan, as used for Current.
    /// </summary>
    public ShortcutMap(IReadOnlyDictionary<string, string>? overrides)
    {
        foreach (var command in ShortcutCatalog.All)
        {
            // ToOverrides saves only entries that differ from the default, so any id missing from
            // the saved dictionary falls back here to the current catalog default text, while a
            // present entry is parsed in its place.
            _chords[command.Id] = overrides != null
                && overrides.TryGetValue(command.Id, out var raw)
                ? KeyChord.Parse(raw)
                : KeyChord.Parse(command.DefaultChord);
        }
    }

    /// <summary>Tastenkombination des Befehls (<see cref="KeyChord.Empty"/> = keine).</summary>
    public KeyChord Get(string id) => _chords.GetValueOrDefault(id);

    /// <summary>Setzt den Chord eines Befehls (unbekannte IDs werden ignoriert).</summary>
    public void Set(string id, KeyChord chord)
    {
        // Guarding on ContainsKey keeps the key set equal to the catalog, so an unknown id cannot
        // add an entry that Find, FindConflict or ToOverrides would never visit.
        if (_chords.ContainsKey(id))
        {
            _chords[id] = chord;
        }
    }

    /// <summary>Setzt die Standard-Chords wieder ein.</summary>
    public void ResetAll()
    {
        // Reparses each catalog default and overwrites whatever the user bound, including actions
        // the user had cleared.
        foreach (var command in ShortcutCatalog.All)
        {
            _chords[command.Id] = KeyChord.Parse(command.DefaultChord);
        }
    }

    /// <summary>Befehl, der einen Chord in einem der Bereiche bedient (null falls
    /// keiner — dann löst der Chord nichts aus).</summary>
    public string? Find(KeyChord chord, params ShortcutScope[] scopes)
    {
        // An empty chord never matches, so unbound actions, which all share the empty value,
        // cannot be triggered and cannot shadow each other.
        if (chord.IsEmpty)
        {
            return null;
        }

        foreach (var command in ShortcutCatalog.All)
        {
            // The command's scope must be among those passed. For example, with Ctrl+R and the
            // scopes Mail and Message, Mail.Reply is returned because it comes before
            // Message.Reply in the catalog. An empty scopes array matches nothing and ends in
            // null.
            if (Array.IndexOf(scopes, command.Scope) >= 0 && _chords[command.Id] == chord)
            {
                return command.Id;
            }
        }

        return null;
    }

    /// <summary>Der kollidierende Befehl, falls <paramref name="chord"/> für
    /// <paramref name="id"/> in einem überlappenden Bereich bereits vergeben ist.</summary>
    public ShortcutCommand? FindConflict(string id, KeyChord chord)
    {
        // No conflict is reported for an empty chord, since clearing a binding cannot collide with
        // anything. None is reported either for an id outside the catalog, which has no scope to
        // compare.
        if (chord.IsEmpty || ShortcutCatalog.Find(id) is not { } own)
        {
            return null;
        }

        // Returns the first other command in an overlapping scope that already holds the chord.
        // Example: giving Mail.Reply the chord Ctrl+E finds Global.Search, because Mail overlaps
        // Global. Giving Message.Reply Ctrl+R finds nothing, since Mail.Reply sits in a scope that
        // does not overlap Message.
        return ShortcutCatalog.All.FirstOrDefault(c =>
            c.Id != id
            && ShortcutCatalog.Overlaps(c.Scope, own.Scope)
            && _chords[c.Id] == chord);
    }

    /// <summary>Nur die vom Standard abweichenden Bindungen (KeyChord.ToString()
    /// als Wert) — so bleibt die gespeicherte Datei übersichtlich und Änderungen am
    /// Standardplan wirken auf bisher unberührte Anwender.</summary>
    public Dictionary<string, string> ToOverrides()
    {
        var overrides = new Dictionary<string, string>();
        foreach (var command in ShortcutCatalog.All)
        {
            // Comparison is done on text forms because that text is what gets stored and later
            // parsed by the constructor.
            var chord = _chords[command.Id].ToString();
            // The default goes through Parse and ToString so both sides are in the same text form.
            // Comparing against the raw catalog string would count a default that is spelled
            // differently from KeyChord.ToString() as a change.
            if (chord != KeyChord.Parse(command.DefaultChord).ToString())
            {
                // A cleared binding is stored too whenever its text differs from the default's
                // text. The constructor then parses that stored text instead of falling back to
                // the default.
                overrides[command.Id] = chord;
            }
        }

        // Contains nothing for a map on the pure default plan; Clone builds its draft from this
        // dictionary, so the copy gets its own dictionary and Set on the draft leaves this map
        // unchanged.
        return overrides;
    }

    /// <summary>Entwurfskopie für den Optionen-Dialog.</summary>
    public ShortcutMap Clone() => new(overrides: ToOverrides());

    /// <summary>Darstellung für ToolTips und Menügesten, z. B. <c>STRG+N</c>
    /// (leer bei unbelegter Aktion).</summary>
    public string Display(string id)
    {
        // Get yields the type's default value for an id outside the catalog. The IsEmpty check
        // turns an unbound action into an empty string instead of calling ToDisplay.
        KeyChord chord = Get(id);
        return chord.IsEmpty ? string.Empty : chord.ToDisplay();
    }
}
