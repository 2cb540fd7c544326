namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// A mail-list column.
/// </summary>
public enum MailListColumn
{
    /// <summary>
    /// The declared order does not have to match the display order. Most columns have a MessageSort
    /// value of the same name.
    /// </summary>
    Importance,
    Icon,
    Attachment,
    From,
    To,
    Cc,
    Subject,
    Received,
    Sent,
    Size,
    Categories,

    /// <summary>The full folder path — natural in search results spanning folders.</summary>
    Folder,
    Flag,
    /// <summary>The configured window marker name.</summary>
    Alias
}
