namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>What a message list is sorted by.</summary>
public enum MessageSort
{
    /// <summary>
    /// Date is the zero value and so the sort key used when nothing is set.
    /// </summary>
    Date,
    From,
    Subject,
    Size,
    Flag,
    To,
    Cc,
    Sent,
    Importance,
    Attachments,
    Categories,
    Folder,
    Read,
    Alias
}
