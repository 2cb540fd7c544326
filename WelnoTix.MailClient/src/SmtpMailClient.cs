/*
 * Sends mail over SMTP with MailKit. SendEmailAsync builds a MIME message, opens a new connection
 * for each call, authenticates in the configured mode, sends and then disconnects.
 * TestConnectionAsync runs the same connect step, plus a login for Basic auth when credentials are
 * present, and reports any failure as false instead of throwing. The SMTP settings are read from
 * the options once, in the constructor, and shared by all private steps. OAuth2 login first
 * fetches an app-only token through MSAL and then runs the SASL exchange.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using MimeKit;

namespace WelnoTix.MailClient;

/// <summary>
/// E-Mail Client Implementierung für SMTP-basierte E-Mail-Zustellung
/// </summary>
public class SmtpMailClient : IMailClient
{
    /// <summary>
    /// Null when MailConfig has no Smtp section; ConnectToServerAsync throws on that, so the later
    /// null-forgiving uses are only reached with settings present.
    /// </summary>
    private readonly SmtpConfig? _config;
    private readonly ILogger<SmtpMailClient>? _logger;

    /// <inheritdoc />
    public string ProviderName => "SMTP";

    /// <summary>
    /// Initialisiert einen neuen SMTP-E-Mail-Client mit der angegebenen Konfiguration
    /// </summary>
    /// <param name="mailConfig">E-Mail-Konfiguration mit SMTP-Einstellungen</param>
    /// <param name="logger">Logger</param>
    public SmtpMailClient(
        IOptions<MailConfig> mailConfig,
        ILogger<SmtpMailClient>? logger = null)
    {
        // Options are read once here; this instance keeps the Smtp settings it saw at
        // construction.
        SmtpConfig? smtpConfig = mailConfig.Value.Smtp;
        _config = smtpConfig;
        _logger = logger;
    }

    /// <summary>
    /// Sendet eine E-Mail über SMTP
    /// </summary>
    /// <param name="message">Die zu sendende E-Mail-Nachricht</param>
    /// <param name="cancellationToken">Abbruch-Token</param>
    /// <returns>True wenn die E-Mail erfolgreich gesendet wurde</returns>
    public async Task<bool> SendEmailAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        // Failures are printed and rethrown, so a caller sees an exception, never false; the
        // method's only return value is true.
        try
        {
            // MimeMessage erstellen
            MimeMessage mimeMessage = MimeMessageBuilder.Create(message);

            // SMTP-Client einrichten und Nachricht senden
            using var client = new SmtpClient();

            // Steps must run in this order, connect then authenticate then send. The From address
            // goes to authentication because OAuth2 uses it as the SASL user.
            await ConnectToServerAsync(client, cancellationToken);
            await AuthenticateAsync(client, message.From.Email, cancellationToken);
            await client.SendAsync(mimeMessage, cancellationToken);
            // Passing true sends QUIT before the socket is closed.
            await client.DisconnectAsync(true, cancellationToken);

            _logger?.LogInformation("E-Mail erfolgreich über SMTP gesendet an {Recipients}",
                string.Join(", ", message.To));

            return true;
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.ToString());
            throw;
        }
    }

    /// <summary>
    /// Testet die SMTP-Verbindung und Authentifizierung
    /// </summary>
    /// <param name="cancellationToken">Abbruch-Token</param>
    /// <returns>True wenn die Verbindung erfolgreich ist, sonst false</returns>
    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = new SmtpClient();

            // A missing config throws here and ends up in the catch below as false, so the
            // `_config!` that follows always has a value.
            await ConnectToServerAsync(client, cancellationToken);

            // Optional: Authentifizierung testen
            if (_config!.Authentication == AuthenticationType.Basic &&
                !string.IsNullOrEmpty(_config.Username) &&
                !string.IsNullOrEmpty(_config.Password))
            {
                // A login is only tried for Basic auth with both values set; OAuth2 setups are
                // checked by connecting alone.
                await client.AuthenticateAsync(_config.Username, _config.Password, cancellationToken);
            }

            await client.DisconnectAsync(true, cancellationToken);

            _logger?.LogInformation("SMTP-Verbindungstest erfolgreich");
            return true;
        }
        catch(Exception ex)
        {
            // Every exception, including a missing config or cancellation, is logged and turned
            // into false.
            _logger?.LogError(ex, "SMTP-Verbindungstest fehlgeschlagen");
            return false;
        }
    }

    #region Private Methods

    /// <summary>
    /// Stellt eine Verbindung zum SMTP-Server her
    /// </summary>
    private async Task ConnectToServerAsync(SmtpClient client, CancellationToken cancellationToken)
    {
        if (_config == null)
        {
            throw new InvalidOperationException("SMTP-Konfiguration ist erforderlich");
        }

        SecureSocketOptions socketOptions;
        // Example: EnableSsl with port 465 gives SslOnConnect; with 587 or any other port it gives
        // StartTls; with EnableSsl off it gives None, even on port 465.
        if (_config.EnableSsl)
        {
            // Port 465 uses implicit SSL (SSL/TLS directly)
            // Port 587 uses STARTTLS (explicit SSL upgrade after connection)
            socketOptions = _config.Port == 465
                ? SecureSocketOptions.SslOnConnect
                : SecureSocketOptions.StartTls;
        }
        else
        {
            socketOptions = SecureSocketOptions.None;
        }

        await client.ConnectAsync(
            _config.Host,
            _config.Port,
            socketOptions,
            cancellationToken);
    }

    /// <summary>
    /// Authentifiziert den Client am SMTP-Server
    /// </summary>
    private async Task AuthenticateAsync(
        SmtpClient client,
        string fromAddress,
        CancellationToken cancellationToken)
    {
        // _config is known to be non-null here because ConnectToServerAsync ran first and would
        // have thrown.
        switch (_config!.Authentication)
        {
            case AuthenticationType.Basic:
                // Basic auth fails before any network login when either value is null or empty.
                if (string.IsNullOrEmpty(_config.Username) || string.IsNullOrEmpty(_config.Password))
                {
                    throw new InvalidOperationException(
                        "Benutzername und Passwort sind für Basic-Authentifizierung erforderlich");
                }

                await client.AuthenticateAsync(
                    _config.Username,
                    _config.Password,
                    cancellationToken);
                break;

            case AuthenticationType.OAuth2:
                if (_config.OAuth2 == null)
                {
                    throw new InvalidOperationException(
                        "OAuth2-Konfiguration ist erforderlich für OAuth2-Authentifizierung");
                }

                string accessToken = await GetOAuth2AccessTokenAsync(_config.OAuth2, cancellationToken);

                // The SASL OAuth2 mechanism pairs the sender address with the bearer token.
                var oauth2 = new MailKit.Security.SaslMechanismOAuth2(fromAddress, accessToken);
                await client.AuthenticateAsync(oauth2, cancellationToken);
                break;

            default:
                throw new NotSupportedException(
                    $"Authentifizierungstyp {_config.Authentication} wird nicht unterstützt");
        }
    }

    /// <summary>
    /// Holt ein OAuth2-Zugriffstoken
    /// </summary>
    private async Task<string> GetOAuth2AccessTokenAsync(
        OAuth2Config oauthConfig,
        CancellationToken cancellationToken)
    {
        // A new MSAL application is built on each call, so its in-memory token cache is not shared
        // and every send acquires a fresh token. The true argument turns on authority validation.
        IConfidentialClientApplication app = ConfidentialClientApplicationBuilder
            .Create(oauthConfig.ClientId)
            .WithClientSecret(oauthConfig.ClientSecret)
            .WithAuthority(new Uri(oauthConfig.Authority), true)
            .Build();

        // Client-credentials flow with the configured scopes; no user is involved.
        AuthenticationResult result = await app
            .AcquireTokenForClient(oauthConfig.Scopes)
            .ExecuteAsync(cancellationToken);

        return result.AccessToken;
    }

    #endregion
}
