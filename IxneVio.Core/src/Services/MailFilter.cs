namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The view filter states — narrows the message list.</summary>
public enum MailFilter
{
    /// <summary>All messages.</summary>
    All,
    /// <summary>
    /// Unread and Attachments narrow the list to unread messages and to messages with attachments.
    /// </summary>
    Unread,

    /// <summary>Flagged messages.</summary>
    Flagged,
    Attachments
}
