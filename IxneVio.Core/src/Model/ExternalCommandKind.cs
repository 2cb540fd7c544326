namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The kind of an external command — a program or a URL<br/>
/// (e.g. a file manager, or an online document management system).
/// </summary>
public enum ExternalCommandKind
{
    /// <summary>A program (or any document) opened with <em>UseShellExecute</em> with the attachment.</summary>
    Program,

    /// <summary>A URL opened in the system browser.</summary>
    Url
}
