namespace WelnoTix.MailClient;

/// <summary>The sending client of the compose window, as the host names it (<see cref="NewMailForm.ClientType"/>).</summary>
public enum MailClientType
{
    Smtp,
    Graph,
    Outlook,
}

/// <summary>Field the cursor lands in once the compose window has its content (<see cref="NewMailForm.StartFocus"/>).</summary>
public enum ComposeStartFocus
{
    /// <summary>The default: the window picks the first field still empty (To, then subject, then body).</summary>
    To,
    Subject,
    Body,
}

/// <summary>An item the host's <see cref="NewMailForm.OutlookItemProvider"/> picked: HTML to insert and/or an attachment.</summary>
public sealed class OutlookItemResult
{
    public string? Html { get; set; }

    public EmailAttachment? Attachment { get; set; }
}
