namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The provider of an online meeting.
/// </summary>
public enum OnlineMeetingProvider
{
    /// <summary>
    /// None is the zero value, so an event without a set provider has no online meeting.
    /// </summary>
    None,
    Teams,
    GoogleMeet,
    Zoom,
    Webex,
    GoToMeeting,
    GoToWebinar,
    TeamViewer,
    AnyDesk,
    RustDesk,
    QuickAssist
}
