namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// Snippets — phrase inserts, Templates — a whole new mail.
/// </summary>
public enum TemplateKind
{
    /// <summary>A phrase insert into the current mail.</summary>
    Snippet,

    /// <summary>A whole new mail.</summary>
    Message
}
