namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The item type a folder carries — mail, calendar, contacts, tasks or notes.
/// </summary>
public enum FolderKind
{
    /// <summary>
    /// Mail is the zero value, so an unset kind reads as a mail folder.
    /// </summary>
    Mail,
    Calendar,
    Contacts,
    Tasks,
    /// <summary>Sticky notes.</summary>
    Notes
}
