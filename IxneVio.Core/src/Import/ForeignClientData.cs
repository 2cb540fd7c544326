using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// The data a client hands over, in the one shape every step of the import
/// understands, whatever the source was.
/// </summary>
public sealed class ForeignClientData {
    public string Location { get; set; } = string.Empty;

    public List<MailAccount> Accounts { get; } = [];
    public List<ForeignSignature> Signatures { get; } = [];
    public List<ForeignTextItem> Snippets { get; } = [];
    public List<ForeignTextItem> Templates { get; } = [];
    public List<CategoryItem> Categories { get; } = [];
    public List<OutlookRule> Rules { get; } = [];
    /// <summary>
    /// Each contact keeps the location it was read from beside it, so a report can say where an
    /// entry came from.
    /// </summary>
    public List<(ContactItem Item, string Location)> Contacts { get; } = [];
    /// <summary>
    /// Each event carries its own unique id and source location next to the parsed event.
    /// </summary>
    public List<(CalendarEvent Event, string UniqueId, string Location)> Events { get; } = [];
}
