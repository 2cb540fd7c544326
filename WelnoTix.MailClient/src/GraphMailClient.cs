using System.Security.Cryptography.X509Certificates;
using Azure.Core;
using Azure.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.SendMail;

namespace WelnoTix.MailClient;

/// <summary>
/// Implementierung des IMailClient-Interfaces für Microsoft Graph API mit Anwendungsberechtigung (Client Credentials):
/// gesendet wird aus dem Postfach <see cref="GraphConfig.SenderMailbox"/>, ohne dieses aus dem Absender der Nachricht.
/// </summary>
public class GraphMailClient : IMailClient
{
    private readonly GraphConfig? _config;
    private readonly ILogger<GraphMailClient>? _logger;
    private GraphServiceClient? _graphClient;

    public string ProviderName => "Microsoft Graph";

    public GraphMailClient(IOptions<MailConfig> mailConfig, ILogger<GraphMailClient>? logger = null)
    {
        _config = mailConfig.Value.Graph;
        _logger = logger;
    }

    public async Task<bool> SendEmailAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            string mailbox = !string.IsNullOrWhiteSpace(_config?.SenderMailbox) ? _config.SenderMailbox : message.From.Email;
            if (string.IsNullOrWhiteSpace(mailbox))
            {
                throw new InvalidOperationException("Es ist kein Absender-Postfach angegeben");
            }

            var requestBody = new SendMailPostRequestBody
            {
                Message = GraphMailClientDelegated.CreateGraphMessage(message),
                SaveToSentItems = true
            };
            await GetClient().Users[mailbox].SendMail.PostAsync(requestBody, cancellationToken: cancellationToken);

            _logger?.LogInformation("E-Mail erfolgreich über Microsoft Graph gesendet an {Recipients}",
                string.Join(", ", message.To.Select(t => t.Email)));
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Fehler beim Senden der E-Mail über Microsoft Graph");
            return false;
        }
    }

    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        // Reading the sender mailbox checks the credential and the application rights in one call.
        try
        {
            if (string.IsNullOrWhiteSpace(_config?.SenderMailbox))
            {
                throw new InvalidOperationException("GraphConfig:SenderMailbox ist erforderlich");
            }

            await GetClient().Users[_config.SenderMailbox].GetAsync(cancellationToken: cancellationToken);
            _logger?.LogInformation("Microsoft Graph-Verbindungstest erfolgreich für {Mailbox}", _config.SenderMailbox);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Microsoft Graph-Verbindungstest fehlgeschlagen");
            return false;
        }
    }

    /// <summary>
    /// Built on first use from the client secret, or else from the certificate.
    /// </summary>
    private GraphServiceClient GetClient()
    {
        if (_graphClient != null)
        {
            return _graphClient;
        }

        if (_config == null)
        {
            throw new InvalidOperationException("GraphConfig ist nicht konfiguriert!");
        }

        TokenCredential credential;
        if (!string.IsNullOrEmpty(_config.ClientSecret))
        {
            credential = new ClientSecretCredential(_config.TenantId, _config.ClientId, _config.ClientSecret);
        }
        else if (!string.IsNullOrEmpty(_config.CertificatePath))
        {
            string certPath = Path.IsPathRooted(_config.CertificatePath)
                ? _config.CertificatePath
                : Path.Combine(AppContext.BaseDirectory, _config.CertificatePath);
            var certificate = X509CertificateLoader.LoadPkcs12FromFile(certPath, _config.CertificatePassword ?? string.Empty, X509KeyStorageFlags.EphemeralKeySet);
            credential = new ClientCertificateCredential(_config.TenantId, _config.ClientId, certificate);
        }
        else
        {
            throw new InvalidOperationException("Weder ClientSecret noch CertificatePath in GraphConfig konfiguriert!");
        }

        return _graphClient = new GraphServiceClient(credential, _config.Scopes);
    }
}
