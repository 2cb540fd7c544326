namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// A mail-tree folder icon.
/// </summary>
public enum FolderIcon
{
    /// <summary>The generic folder.</summary>
    Folder,
    /// <summary>
    /// Icons for the SpecialFolder roles. People, Star, Account and Database cover non-mail folders
    /// and mailbox roots.
    /// </summary>
    Inbox,
    Drafts,
    Sent,
    Outbox,
    Trash,
    Junk,
    /// <summary>The archive's icon.</summary>
    Archive,

    /// <summary>Contacts.</summary>
    People,
    /// <summary>Tasks.</summary>
    Star,
    /// <summary>A mailbox root.</summary>
    Account,
    /// <summary>Local / database folder.</summary>
    Database
}
