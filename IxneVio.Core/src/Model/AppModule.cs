namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The modules of the workspace bar.
/// </summary>
public enum AppModule
{
    /// <summary>
    /// One value per workspace bar module, with the same item areas FolderKind uses for folders.
    /// </summary>
    Mail,
    Calendar,
    Contacts,
    Tasks,
    Notes
}
