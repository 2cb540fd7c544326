namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>What a web resource request inside a message gets.</summary>
public enum WebResourceDecision
{
    /// <summary>Serve the message's own content.</summary>
    ServeMessage,

    /// <summary>
    /// Allow lets the request go out to the network; Block refuses it.
    /// </summary>
    Allow,
    Block
}
