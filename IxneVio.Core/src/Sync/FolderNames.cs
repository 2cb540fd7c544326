/*
 * Maps folder names reported by a server, in several languages, to special folders, and supplies
 * localized display names and a sort rank for folders. Guess trims and lowercases the name, checks
 * the inbox names, and then searches the Known table in order. A name that matches nothing becomes
 * SpecialFolder.None.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Anzeigenamen für Standardordner und Zuordnung servereigener Ordnernamen zu Sonderordnern.
/// </summary>
public static class FolderNames
{
    /// <summary>
    /// Entries must be lowercase, because Guess lowercases its input before comparing. Only whole
    /// names match, so "Sent Items" maps to Sent but "Sent Items Old" matches nothing. The first
    /// entry whose list contains the name wins.
    /// </summary>
    private static readonly (SpecialFolder Folder, string[] Names)[] Known =
    {
        (SpecialFolder.Sent, ["sent", "sent items", "sent messages", "sent mail", "gesendet", "gesendete elemente", "gesendete objekte",
            "gesendete nachrichten", "éléments envoyés", "envoyés", "отправленные", "已发送邮件", "已发送",
            "elementy wysłane", "wysłane", "elküldött elemek", "elküldött üzenetek", "elküldött"]),
        (SpecialFolder.Drafts, ["drafts", "draft", "entwürfe", "entwurf", "brouillons", "черновики", "草稿", "草稿箱", "wersje robocze",
            "kopie robocze", "piszkozatok"]),
        (SpecialFolder.Trash, ["trash", "deleted", "deleted items", "deleted messages", "papierkorb", "gelöscht", "gelöschte elemente",
            "gelöschte objekte", "bin", "éléments supprimés", "corbeille", "удаленные", "удалённые", "корзина", "已删除邮件", "已删除",
            "elementy usunięte", "kosz", "törölt elemek", "törölt üzenetek", "kuka"]),
        (SpecialFolder.Junk, ["junk", "spam", "junk e-mail", "junk-e-mail", "junk email", "bulk mail", "unerwünscht",
            "courrier indésirable", "нежелательная почта", "спам", "垃圾邮件", "wiadomości-śmieci", "wiadomości-smieci", "levélszemét"]),
        (SpecialFolder.Archive, ["archive", "archiv", "all mail", "alle nachrichten", "archives", "архив", "存档", "归档", "archiwum",
            "archívum"]),
    };

    /// <summary>
    /// Unlike the Display results, this name is a fixed string and is not passed through L.T here.
    /// </summary>
    public const string FlaggedEmailsTaskList = "Gekennzeichnete E-Mails";

    /// <summary>
    /// None, and any value not listed, gives an empty string rather than a fallback name.
    /// </summary>
    public static string Display(SpecialFolder special) => special switch
    {
        SpecialFolder.Inbox => L.T("Posteingang"),
        SpecialFolder.Drafts => L.T("Entwürfe"),
        SpecialFolder.Sent => L.T("Gesendete Elemente"),
        SpecialFolder.Outbox => L.T("Postausgang"),
        SpecialFolder.Trash => L.T("Gelöschte Elemente"),
        SpecialFolder.Junk => L.T("Junk-E-Mail"),
        SpecialFolder.Archive => L.T("Archiv"),
        _ => string.Empty,
    };

    /// <summary>
    /// Any kind not listed falls back to the localized generic folder name.
    /// </summary>
    public static string Display(FolderKind kind) => kind switch
    {
        FolderKind.Calendar => L.T("Kalender"),
        FolderKind.Contacts => L.T("Kontakte"),
        FolderKind.Tasks => L.T("Aufgaben"),
        FolderKind.Notes => L.T("Notizen"),
        _ => L.T("Ordner"),
    };

    /// Weist einem serverseitigen Ordnernamen einen lokalen Sonderordner zu. Unbekannte Namen
    /// ergeben <see cref="SpecialFolder.None"/>.
    public static SpecialFolder Guess(string name)
    {
        // Invariant lowercasing also folds accented and Cyrillic letters, so "  Boîte de réception
        // " matches the inbox check.
        var n = name.Trim().ToLowerInvariant();
        // The inbox is tested before the table, so its names win over any table entry.
        if (n is "inbox" or "posteingang" or "boîte de réception" or "skrzynka odbiorcza" or "beérkezett levelek" or "входящие" or "odebrane" or "收件箱" or "beérkezett üzenetek") return SpecialFolder.Inbox;
        foreach (var (folder, names) in Known)
            if (names.Contains(n)) return folder;
        // SpecialFolder.None is returned for names found in no list, including empty or
        // whitespace-only names.
        return SpecialFolder.None;
    }

    /// Ordnungsrang: Posteingang oben, Systemordner gefolgt von Benutzerordnern.
    public static int Order(SpecialFolder special) => special switch
    {
        SpecialFolder.Inbox => 0,
        SpecialFolder.Drafts => 1,
        SpecialFolder.Sent => 2,
        SpecialFolder.Outbox => 3,
        SpecialFolder.Trash => 4,
        SpecialFolder.Junk => 5,
        SpecialFolder.Archive => 6,
        _ => 100,
    };
}
