namespace WelnoTix.MailClient;

/// <summary>
/// Interface für das Konfigurieren der E-Mail-Templates
/// </summary>
public interface IMailTemplateStore
{
    string Description { get; }
    Task<List<MailTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default);
    Task SaveTemplateAsync(MailTemplate template, CancellationToken cancellationToken = default);
    Task DeleteTemplateAsync(string id, CancellationToken cancellationToken = default);
    Task<List<MailLayout>> GetLayoutsAsync(CancellationToken cancellationToken = default);
    Task SaveLayoutAsync(MailLayout layout, CancellationToken cancellationToken = default);
    Task DeleteLayoutAsync(string id, CancellationToken cancellationToken = default);
}

/// <summary>
/// Interface für das Verarbeiten des Sendeergebnisses (z.B. Protokollieren)
/// </summary>
public interface IMailSentHandler
{
    /// <summary>
    /// Receives both the sent message and the template it came from, so handlers can log against
    /// the template.
    /// </summary>
    Task MailSentAsync(EmailMessage message, MailTemplate template, CancellationToken cancellationToken = default);
}

/// <summary>
/// Interface für E-Mail-Clients
/// </summary>
public interface IMailClient
{
    /// <summary>
    /// Sendet eine E-Mail an alle aufgelisteten Empfänger
    /// </summary>
    Task<bool> SendEmailAsync(EmailMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Überprüft die Verbindung und Authentifizierung
    /// </summary>
    Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gibt den Provider-Namen zurück
    /// </summary>
    string ProviderName { get; }
}

/// <summary>
/// Wie soll die Mail versendet werden?
/// </summary>
public enum SendMode
{
    /// <summary>
    /// SendImmediately delivers without user interaction; DisplayForReview leaves the message for
    /// the user to check before sending.
    /// </summary>
    SendImmediately,
    DisplayForReview
}
