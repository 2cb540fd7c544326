namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The kind of item a received document is offered for — mail before the other modules.
/// </summary>
public enum OutlookItemKind
{
    /// <summary>
    /// Mail is declared first, matching the order in which documents are offered to the modules.
    /// </summary>
    Mail,
    Contact,
    Event,
    Task,
    Note
}
