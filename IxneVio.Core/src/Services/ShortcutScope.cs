namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The view a shortcut is active in.
/// </summary>
public enum ShortcutScope
{
    /// <summary>
    /// Global applies in every view; each other scope applies only in its own module or window.
    /// </summary>
    Global,
    Mail,
    Calendar,
    Contacts,
    Tasks,
    Notes,
    Message,
    Compose
}
