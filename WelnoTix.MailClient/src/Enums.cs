namespace WelnoTix.MailClient;

/// <summary>
/// E-Mail-Prioritätsstufen für Priority-Enumeration
/// </summary>
public enum EmailPriority
{
    /// <summary>Niedrige Priorität</summary>
    Low = 0,

    /// <summary>Normale Priorität</summary>
    Normal = 1,

    /// <summary>Hohe Priorität</summary>
    High = 2
}

/// <summary>
/// Verfügbare E-Mail-Provider für Versand
/// </summary>
public enum EmailProvider
{
    /// <summary>SMTP-Provider (Standard-E-Mail-Protokoll)</summary>
    SMTP,

    /// <summary>Microsoft Graph API (Azure Active Directory)</summary>
    Graph,

    /// <summary>Outlook Desktop Integration</summary>
    Outlook
}

/// <summary>
/// Authentifizierungstypen für SMTP-Provider
/// </summary>
public enum AuthenticationType
{
    /// <summary>Basis-Authentifizierung mit Benutzername und Passwort</summary>
    Basic,

    /// <summary>OAuth2-Authentifizierung</summary>
    OAuth2
}

/// <summary>
/// Authentifizierungsmodus für Microsoft Graph API
/// </summary>
public enum GraphAuthMode
{
    /// <summary>Auto-Erkennung: Web App = Delegated, Desktop = Delegated (Desktop)</summary>
    Auto,

    /// <summary>App-only Modus: Client Credentials Flow (ohne Benutzer, nur über Service)</summary>
    Application,

    /// <summary>Delegierte Berechtigung: Im Namen des angemeldeten Benutzers - kommunikationsfähig für WebApps</summary>
    Delegated
}
