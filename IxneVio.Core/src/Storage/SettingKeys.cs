namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>
/// Well-known settings item ids.
/// </summary>
public static class SettingKeys
{
    /// <summary>
    /// An account's own sync state.
    /// </summary>
    public const string SyncStatus = "syncstatus";

    /// <summary>
    /// The view settings.
    /// </summary>
    public const string ViewSettings = "view";

    /// <summary>
    /// The application options.
    /// </summary>
    public const string Options = "options";

    /// <summary>
    /// The automatic-reply cache.
    /// </summary>
    public const string AutoReplies = "autoreplies";

    /// <summary>
    /// The default account of a mailbox.
    /// </summary>
    public const string DefaultAccount = "defaultaccount";

    /// <summary>Per-user settings for the booking service.</summary>
    public const string Booking = "booking";

    /// <summary>The booking view state.</summary>
    public const string BookingState = "booking.state";

    /// <summary>
    /// The folders included in address auto-completion.
    /// </summary>
    public const string AddressFolders = "addressfolders";

    /// <summary>
    /// The pending meeting-time proposals.
    /// </summary>
    public const string MeetingProposals = "meeting.proposals";

    /// <summary>
    /// The user's own salutation data.
    /// </summary>
    public const string SalutationOwnData = "salutation.own";

    /// <summary>The configured external commands.</summary>
    public const string ExternalCommands = "externalcommands";

    /// <summary>
    /// The salutation state.
    /// </summary>
    public const string SalutationState = "salutation.state";
}
