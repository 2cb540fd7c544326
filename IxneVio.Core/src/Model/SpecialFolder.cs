namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The role a <see cref="MailFolder" /> plays — drives the icons in the
/// mail tree.
/// </summary>
public enum SpecialFolder
{
    /// <summary>No special role — a plain (user) folder.</summary>
    None,

    /// <summary>
    /// The standard mailbox roles, each with its own icon in the mail tree. This is not a flags
    /// enum, so a folder has only one role.
    /// </summary>
    Inbox,
    Drafts,
    Sent,
    Outbox,
    Trash,

    /// <summary>
    /// Bulk mail — IMAP's <c>\Junk</c> special use.
    /// </summary>
    Junk,

    /// <summary>
    /// Archived mail — IMAP's <c>\Archive</c> special use.
    /// </summary>
    Archive
}
