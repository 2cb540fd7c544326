using System.Collections.Generic;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Hauptkonfigurationsklasse für E-Mail-Clients
    /// </summary>
    public class MailConfig
    {
        /// <summary>
        /// Name der Konfigurationssektion in appsettings.json
        /// </summary>
        public const string SectionName = "MailConfig";

        /// <summary>
        /// Standard-E-Mail-Provider
        /// </summary>
        public EmailProvider DefaultProvider { get; set; }

        /// <summary>
        /// Optional: Alternate Provider falls der Standard-Provider fehlschlägt
        /// </summary>
        public EmailProvider? FallbackProvider { get; set; }

        /// <summary>
        /// SMTP-spezifische Konfiguration
        /// </summary>
        public SmtpConfig? Smtp { get; set; }

        /// <summary>
        /// Microsoft Graph-spezifische Konfiguration
        /// </summary>
        public GraphConfig? Graph { get; set; }

        /// <summary>
        /// Outlook-spezifische Konfiguration
        /// </summary>
        public OutlookConfig? Outlook { get; set; }
    }

    /// <summary>
    /// SMTP-spezifische Konfiguration
    /// </summary>
    public class SmtpConfig
    {
        /// <summary>
        /// SMTP-Server-Adresse
        /// </summary>
        public string Host { get; set; } = string.Empty;

        /// <summary>
        /// SMTP-Server-Port
        /// </summary>
        public int Port { get; set; } = 587;

        /// <summary>
        /// SSL/TLS verwenden
        /// </summary>
        public bool EnableSsl { get; set; } = true;

        /// <summary>
        /// Authentifizierungsmethode
        /// </summary>
        public AuthenticationType Authentication { get; set; }

        /// <summary>
        /// Benutzername für SMTP-Authentifizierung
        /// </summary>
        public string? Username { get; set; }

        /// <summary>
        /// Passwort für SMTP-Authentifizierung
        /// </summary>
        public string? Password { get; set; }

        /// <summary>
        /// OAuth2-Konfiguration
        /// </summary>
        public OAuth2Config? OAuth2 { get; set; }
    }

    /// <summary>
    /// Microsoft Graph-spezifische Konfiguration
    /// </summary>
    public class GraphConfig
    {
        /// <summary>
        /// Azure AD Tenant-ID
        /// </summary>
        public string? TenantId { get; set; }

        /// <summary>
        /// Azure AD Client-ID
        /// </summary>
        public string? ClientId { get; set; }

        /// <summary>
        /// Azure AD Client-Secret
        /// </summary>
        public string? ClientSecret { get; set; }

        /// <summary>
        /// Zertifikatpfad für Zertifikatauthentifizierung
        /// </summary>
        public string? CertificatePath { get; set; }

        /// <summary>
        /// Zertifikatpasswort
        /// </summary>
        public string? CertificatePassword { get; set; }

        /// <summary>
        /// E-Mail-Adresse des Absenders
        /// </summary>
        public string? SenderMailbox { get; set; }

        /// <summary>
        /// Graph API Berechtigungen
        /// </summary>
        public string[] Scopes { get; set; } = ["https://graph.microsoft.com/.default"];

        /// <summary>
        /// Authentifizierungsmodus
        /// </summary>
        public GraphAuthMode AuthMode { get; set; }

        /// <summary>
        /// URL für Admin Consent (nur für Admins gedacht)
        /// Format: https://login.microsoftonline.com/{tenantId}/adminconsent?client_id={clientId}
        /// </summary>
        public string AdminConsentUrl
        {
            // Empty unless both tenant and client ID are set, so callers can test for an empty
            // string instead of checking null.
            get
            {
                if (!string.IsNullOrWhiteSpace(TenantId) && !string.IsNullOrWhiteSpace(ClientId))
                {
                    return $"https://login.microsoftonline.com/{TenantId}/adminconsent?client_id={ClientId}";
                }
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// OAuth2-spezifische Konfiguration
    /// </summary>
    public class OAuth2Config
    {
        /// <summary>
        /// OAuth2 Tenant-ID
        /// </summary>
        public string TenantId { get; set; } = string.Empty;

        /// <summary>
        /// OAuth2 Client-ID
        /// </summary>
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// OAuth2 Client-Secret
        /// </summary>
        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// OAuth2 Scopes
        /// </summary>
        public List<string> Scopes { get; set; } = [];

        /// <summary>
        /// OAuth2 Authority URL
        /// </summary>
        public string Authority { get; set; } = string.Empty;
    }

    /// <summary>
    /// Outlook-spezifische Konfiguration
    /// </summary>
    public class OutlookConfig
    {
        /// <summary>
        /// Standard-Sendemethode
        /// </summary>
        public SendMode DefaultSendMode { get; set; }

        /// <summary>
        /// Timeout für Outlook-Operationen in Sekunden
        /// </summary>
        public int TimeoutSeconds { get; set; } = 30;
    }
}
