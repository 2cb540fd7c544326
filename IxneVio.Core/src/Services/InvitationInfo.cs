using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Everything a banner needs to apply an invitation: the parsed event (first component),
/// the matching local copy if any, and the folder that copy lives in.</summary>
public sealed class InvitationInfo
{
    public InvitationKind Kind { get; init; }
    public string Ics { get; init; } = "";
    public CalendarEvent Event { get; init; } = new();
    public CalendarEvent? Existing { get; init; }
    public FolderItem? ExistingFolder { get; init; }
    /// <summary>A REPLY's answering attendee (only its response matters).</summary>
    public Attendee? Responder { get; init; }
    /// <summary>A local copy already exists and is unchanged -- "accept again" would only add noise.</summary>
    public bool Unchanged { get; init; }
}
