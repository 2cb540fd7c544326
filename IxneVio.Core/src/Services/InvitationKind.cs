namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The three iMIP invitation messages — request (organizer), reply
/// (attendee) and cancel (organizer).
/// </summary>
public enum InvitationKind
{
    /// <summary>New or changed invitation — METHOD:REQUEST, sent by the organizer.</summary>
    Request,

    /// <summary>An attendee's answer — METHOD:REPLY.</summary>
    Reply,

    /// <summary>A deleted event — METHOD:CANCEL, the event marked canceled.</summary>
    Cancel
}
