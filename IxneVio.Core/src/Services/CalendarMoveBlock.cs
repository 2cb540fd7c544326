namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Why an appointment move is refused.
/// </summary>
public enum CalendarMoveBlock
{
    /// <summary>Movable.</summary>
    None,

    /// <summary>A received invitation — only the organizer changes its date.</summary>
    ReceivedInvitation,

    /// <summary>A calendar that can be read, not changed.</summary>
    ReadOnlyCalendar
}
