namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>What happens when a link in a message is followed.</summary>
public enum LinkAction
{
    /// <summary>Stay in the same window.</summary>
    Stay,

    /// <summary>Compose a new message.</summary>
    Compose,

    /// <summary>Hand the link to the system.</summary>
    OpenExternal
}
