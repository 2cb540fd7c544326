namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// How an attendee answered a meeting request — the icon shown in the
/// attendee lists of the calendar.
/// </summary>
public enum AttendeeResponse
{
    /// <summary>No answer yet.</summary>
    None,
    /// <summary>
    /// The three answers an attendee can send back; each one has its own icon in the attendee list.
    /// </summary>
    Accepted,
    Tentative,
    Declined,
    /// <summary>The row of the organizer.</summary>
    Organizer
}
