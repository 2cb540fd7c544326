/*
 * Declares, as static read-only fields, the storage collection for each kind of item: a collection
 * name, the fields pulled out of each item for indexing, and, for mail, events, contacts, tasks
 * and notes, a text builder for search, named search parts such as "from" or "subject", and a
 * scope key. Folders are scoped by their own Id, while messages, events, contacts, tasks and notes
 * are scoped by their FolderId. The message index stores FromAddress lower-cased, and both message
 * search texts fall back to Preview when BodyText is empty. All must stay declared after every
 * field it lists, because static initializers run in textual order and an earlier All would
 * capture nulls.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>Collection-Definitionen.</summary>
public static class Collections
{
    /// <summary>
    /// Builds one index field from a field name, a storage type and a getter, so each entry states
    /// its item type only once. The getter returns object?, so int, bool and DateTime values are
    /// boxed. The name is a plain string literal: renaming a model property does not change the
    /// indexed field name.
    /// </summary>
    private static IndexField<T> F<T>(string name, FieldType type, Func<T, object?> getter) => new(name, type, getter);

    /// <summary>Konten.</summary>
    public static readonly CollectionDef<MailAccount> Accounts = new("accounts", [F<MailAccount>("SortOrder", FieldType.Integer, x => x.SortOrder)]);

    /// <summary>Ordner aller Quellen.</summary>
    public static readonly CollectionDef<FolderItem> Folders = new("folders", [
        F<FolderItem>("AccountId", FieldType.Text, x => x.AccountId),
        F<FolderItem>("ParentId", FieldType.Text, x => x.ParentId),
        F<FolderItem>("Kind", FieldType.Integer, x => x.Kind),
        F<FolderItem>("Special", FieldType.Integer, x => x.Special),
        F<FolderItem>("RemoteId", FieldType.Text, x => x.RemoteId)],
        scopeOf: x => x.Id);

    /// <summary>Nachrichten.</summary>
    public static readonly CollectionDef<MailItem> Messages = new("messages", [
        F<MailItem>("AccountId", FieldType.Text, x => x.AccountId),
        F<MailItem>("FolderId", FieldType.Text, x => x.FolderId),
        F<MailItem>("RemoteId", FieldType.Text, x => x.RemoteId),
        F<MailItem>("ReceivedUtc", FieldType.DateTime, x => x.ReceivedUtc),
        F<MailItem>("IsRead", FieldType.Boolean, x => x.IsRead),
        F<MailItem>("Flag", FieldType.Integer, x => x.Flag),
        F<MailItem>("MessageId", FieldType.Text, x => x.MessageId),
        F<MailItem>("ConversationKey", FieldType.Text, x => x.ConversationKey),
        F<MailItem>("BodyAvailable", FieldType.Boolean, x => x.BodyAvailable),
        F<MailItem>("HasAttachments", FieldType.Boolean, x => x.HasAttachments),
        F<MailItem>("AttachmentIndexed", FieldType.Boolean, x => x.AttachmentIndexed),
        F<MailItem>("RulesPending", FieldType.Boolean, x => x.RulesPending),
        F<MailItem>("FromAddress", FieldType.Text, x => x.FromAddress.ToLowerInvariant())],
        searchText: x => string.Join(' ',
            x.Subject, x.FromName, x.FromAddress,
            string.Join(' ', x.To.Select(a => a.Name + " " + a.Address)),
            string.Join(' ', x.Cc.Select(a => a.Name + " " + a.Address)),
            string.Join(' ', x.Attachments.Select(a => a.FileName)),
            string.Join(' ', x.Categories),
            x.BodyText.Length > 0 ? x.BodyText : x.Preview),
        scopeOf: x => x.FolderId,
        caps: [
            new SearchPart<MailItem>("from", x => x.FromName + " " + x.FromAddress),
            new SearchPart<MailItem>("to", x => string.Join(' ', x.To.Concat(x.Cc).Select(a => a.Name + " " + a.Address))),
            new SearchPart<MailItem>("subject", x => x.Subject),
            new SearchPart<MailItem>("body", x => x.BodyText.Length > 0 ? x.BodyText : x.Preview),
            new SearchPart<MailItem>("files", x => string.Join(' ', x.Attachments.Select(a => a.FileName)))]);

    /// <summary>Termine.</summary>
    public static readonly CollectionDef<CalendarEvent> Events = new("events", [
        F<CalendarEvent>("AccountId", FieldType.Text, x => x.AccountId),
        F<CalendarEvent>("FolderId", FieldType.Text, x => x.FolderId),
        F<CalendarEvent>("RemoteId", FieldType.Text, x => x.RemoteId),
        F<CalendarEvent>("StartUtc", FieldType.DateTime, x => x.StartUtc),
        F<CalendarEvent>("SeriesEndUtc", FieldType.DateTime, x => x.SeriesEndUtc),
        F<CalendarEvent>("ICalUid", FieldType.Text, x => x.ICalUid)],
        searchText: x => string.Join(' ',
            x.Subject, x.Location, x.OrganizerName,
            string.Join(' ', x.Attendees.Select(a => a.Name + " " + a.Address)),
            string.Join(' ', x.Categories),
            HtmlUtil.ToText(x.BodyHtml)),
        scopeOf: x => x.FolderId,
        caps: [
            new SearchPart<CalendarEvent>("subject", x => x.Subject),
            new SearchPart<CalendarEvent>("location", x => x.Location),
            new SearchPart<CalendarEvent>("attendees", x => x.OrganizerName + " " + string.Join(' ', x.Attendees.Select(a => a.Name + " " + a.Address))),
            new SearchPart<CalendarEvent>("notes", x => HtmlUtil.ToText(x.BodyHtml)),
            new SearchPart<CalendarEvent>("categories", x => string.Join(' ', x.Categories))]);

    /// <summary>Kontakte.</summary>
    public static readonly CollectionDef<ContactItem> Contacts = new("contacts", [
        F<ContactItem>("AccountId", FieldType.Text, x => x.AccountId),
        F<ContactItem>("FolderId", FieldType.Text, x => x.FolderId),
        F<ContactItem>("RemoteId", FieldType.Text, x => x.RemoteId)],
        searchText: x => string.Join(' ',
            x.FileAs, x.GivenName, x.Surname, x.Nickname, x.Company, x.Department, x.JobTitle,
            string.Join(' ', x.Emails), x.BusinessPhone, x.MobilePhone, x.HomePhone,
            x.BusinessAddress.City, x.HomeAddress.City,
            string.Join(' ', x.Categories),
            string.Join(' ', x.Members.Select(m => m.Name + " " + m.Address)),
            x.Notes),
        scopeOf: x => x.FolderId,
        caps: [
            new SearchPart<ContactItem>("name", x => string.Join(' ', x.FileAs, x.DisplayName, x.Title, x.GivenName, x.MiddleName, x.Surname, x.Suffix, x.Nickname)),
            new SearchPart<ContactItem>("company", x => string.Join(' ', x.Company, x.Department, x.JobTitle)),
            new SearchPart<ContactItem>("email", x => string.Join(' ', x.Emails) + " " + string.Join(' ', x.Members.Select(m => m.Name + " " + m.Address))),
            new SearchPart<ContactItem>("phone", x => string.Join(' ', x.BusinessPhone, x.MobilePhone, x.HomePhone, x.BusinessFax)),
            new SearchPart<ContactItem>("notes", x => x.Notes),
            new SearchPart<ContactItem>("categories", x => string.Join(' ', x.Categories))]);

    /// <summary>Aufgaben.</summary>
    public static readonly CollectionDef<TaskItem> Tasks = new("tasks", [
        F<TaskItem>("AccountId", FieldType.Text, x => x.AccountId),
        F<TaskItem>("FolderId", FieldType.Text, x => x.FolderId),
        F<TaskItem>("RemoteId", FieldType.Text, x => x.RemoteId),
        F<TaskItem>("Status", FieldType.Integer, x => x.Status),
        F<TaskItem>("DueDate", FieldType.DateTime, x => x.DueDate)],
        searchText: x => string.Join(' ', x.Subject, x.Body, string.Join(' ', x.Categories)),
        scopeOf: x => x.FolderId,
        caps: [
            new SearchPart<TaskItem>("subject", x => x.Subject),
            new SearchPart<TaskItem>("notes", x => x.Body),
            new SearchPart<TaskItem>("categories", x => string.Join(' ', x.Categories))]);

    /// <summary>Notizen.</summary>
    public static readonly CollectionDef<NoteItem> Notes = new("notes", [
        F<NoteItem>("AccountId", FieldType.Text, x => x.AccountId),
        F<NoteItem>("FolderId", FieldType.Text, x => x.FolderId)],
        searchText: x => x.Text + " " + string.Join(' ', x.Categories),
        scopeOf: x => x.FolderId,
        caps: [
            new SearchPart<NoteItem>("title", x => x.Title),
            new SearchPart<NoteItem>("categories", x => string.Join(' ', x.Categories))]);

    /// <summary>Kategorien (Tenant, global).</summary>
    public static readonly CollectionDef<CategoryItem> Categories = new("categories", [
        F<CategoryItem>("SortOrder", FieldType.Integer, x => x.SortOrder)]);

    /// <summary>Signaturen (Tenant, global).</summary>
    public static readonly CollectionDef<SignatureItem> Signatures = new("signatures");

    /// <summary>Anreden (Tenant, global).</summary>
    public static readonly CollectionDef<SalutationItem> Salutations = new("salutations");

    /// <summary>Anhang-Ordner (Tenant, global).</summary>
    public static readonly CollectionDef<AttachmentFolderItem> AttachmentFolders = new("attachmentfolders");

    /// <summary>Absender-Auswahlen.</summary>
    public static readonly CollectionDef<SenderChoiceItem> SenderChoices = new("senderchoices");

    /// <summary>Mail-Vorlagen (Tenant, global).</summary>
    public static readonly CollectionDef<MailTemplateItem> Templates = new("templates", [
        F<MailTemplateItem>("Kind", FieldType.Integer, x => x.Kind)]);

    /// <summary>Zitat-Antworten.</summary>
    public static readonly CollectionDef<CitationAnswer> CitationAnswers = new("citationanswers");

    /// <summary>Regeln (Tenant, global).</summary>
    public static readonly CollectionDef<MailRule> Rules = new("rules", [
        F<MailRule>("SortOrder", FieldType.Integer, x => x.SortOrder)]);

    /// <summary>Ausstehende Operationen (Queue).</summary>
    public static readonly CollectionDef<PendingOperation> Pending = new("pending", [
        F<PendingOperation>("AccountId", FieldType.Text, x => x.AccountId),
        F<PendingOperation>("ItemId", FieldType.Text, x => x.ItemId),
        F<PendingOperation>("Kind", FieldType.Integer, x => x.Kind),
        F<PendingOperation>("Priority", FieldType.Integer, x => x.Priority),
        F<PendingOperation>("CreatedUtc", FieldType.DateTime, x => x.CreatedUtc)]);

    /// <summary>Einstellungen (Tenant, global).</summary>
    public static readonly CollectionDef<SettingItem> Settings = new("settings");

    /// <summary>Alle Definitionen in Engine-Reihenfolge.</summary>
    public static IReadOnlyList<ICollectionDef> All { get; } = [
        Accounts, Folders, Messages, Events, Contacts, Tasks, Notes, Categories,
        Signatures, Salutations, AttachmentFolders, SenderChoices, Templates, CitationAnswers,
        Rules, Pending, Settings];
}
