namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The classification of a request a message's content makes.
/// </summary>
public enum WebResourceKind
{
    /// <summary>
    /// The kinds of request a message's content can make; Other covers any kind not listed here.
    /// </summary>
    Document,
    Image,
    Stylesheet,
    Font,
    Media,
    Script,
    Fetch,
    XmlHttpRequest,
    WebSocket,
    Other,
    Object,
    Frame,
    Worker
}
