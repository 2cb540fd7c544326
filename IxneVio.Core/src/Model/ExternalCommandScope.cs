namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Which mails an external command is offered for.</summary>
public enum ExternalCommandScope
{
    /// <summary>Received and sent mails.</summary>
    Both,

    /// <summary>Only received mails (e.g. an invoice inbox).</summary>
    Received,

    /// <summary>Only sent mails (e.g. an issued-invoice archive).</summary>
    Sent
}
