namespace WelnoTix.MailClient;

/// <summary>
/// Eine E-Mail-Nachricht, wie sie ein <see cref="IMailClient"/> versendet und das Verfassen-Fenster lädt und aufbaut.
/// </summary>
public class EmailMessage
{
    /// <summary>Absender</summary>
    public EmailContact From { get; set; } = new();

    /// <summary>Empfänger</summary>
    public List<EmailContact> To { get; set; } = [];

    /// <summary>Kopie-Empfänger</summary>
    public List<EmailContact> Cc { get; set; } = [];

    /// <summary>Blindkopie-Empfänger</summary>
    public List<EmailContact> Bcc { get; set; } = [];

    /// <summary>Antwortadresse, falls sie vom Absender abweicht</summary>
    public EmailContact? ReplyTo { get; set; }

    public string Subject { get; set; } = string.Empty;

    /// <summary>Nachrichtentext als HTML oder reiner Text</summary>
    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// Ob <see cref="Body"/> HTML ist; null überlässt die Entscheidung dem Inhalt.
    /// </summary>
    public bool? IsHtml { get; set; }

    public EmailPriority Priority { get; set; } = EmailPriority.Normal;

    /// <summary>Lesebestätigung anfordern</summary>
    public bool RequestReadReceipt { get; set; }

    /// <summary>Zustellbestätigung anfordern</summary>
    public bool RequestDeliveryReceipt { get; set; }

    /// <summary>Sofort senden oder zur Prüfung anzeigen</summary>
    public SendMode SendMode { get; set; }

    /// <summary>Id der Vorlage, aus der die Nachricht entstand</summary>
    public string? TemplateId { get; set; }

    public List<EmailAttachment> Attachments { get; set; } = [];
}

/// <summary>
/// Ein Anhang einer <see cref="EmailMessage"/>; eingebettete Bilder tragen eine ContentId, auf die das HTML mit "cid:" verweist.
/// </summary>
public class EmailAttachment
{
    public string FileName { get; set; } = string.Empty;

    public byte[] Content { get; set; } = [];

    /// <summary>MIME-Typ; null gilt als application/octet-stream</summary>
    public string? ContentType { get; set; }

    public string? ContentId { get; set; }

    /// <summary>Im Text eingebettet statt als Datei angehängt</summary>
    public bool IsInline { get; set; }
}
