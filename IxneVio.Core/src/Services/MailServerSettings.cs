/*
 * Suggests server settings for the account assistant from the domain of an email address. Detect
 * takes the lowercased domain from DomainOf and walks the Providers table in declaration order. It
 * returns the first entry whose domain list contains that domain exactly, so a subdomain such as
 * "mail.gmx.de" doesn't match "gmx.de". An unknown domain gets a guess marked Known false, built
 * by prefixing the domain with host names and using the usual secure ports. Known entries are
 * static record instances returned unchanged on every call, and their positional properties are
 * init-only.
 */
using System;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Server-Informationen für den Kontoassistenten: erkannter Anbieter je Domain mit
/// IMAP-, POP3- und SMTP-Adresse sowie den empfohlenen Verschlüsselungsarten.
/// Nur bekannte Anbieter sind hinterlegt – alles andere bleibt beim Standardvorschlag
/// (SSL/TLS für Empfang, STARTTLS für Versand).
/// </summary>
/// <param name="Known">False beim Standardvorschlag für unbekannte Anbieter.</param>
public sealed record MailServerSettings(
    string Provider,
    bool Known,
    string ImapHost, int ImapPort, ConnectionSecurity ImapSecurity,
    string? Pop3Host, int Pop3Port, ConnectionSecurity Pop3Security,
    string SmtpHost, int SmtpPort, ConnectionSecurity SmtpSecurity,
    string Note = "", string UserName = "");

/// <summary>
/// Erkennt den Anbieter an der Domain der E-Mail-Adresse und liefert die Serverdaten.
/// </summary>
public static class MailProviderDetector
{
    /// <summary>
    /// Short aliases that keep the provider table readable.
    /// </summary>
    private const ConnectionSecurity Ssl = ConnectionSecurity.SslTls;
    private const ConnectionSecurity StartTls = ConnectionSecurity.StartTls;

    /// <summary>Teil der Adresse hinter dem letzten @; leer ohne gültige Adresse.</summary>
    public static string DomainOf(string email)
    {
        int at = email.LastIndexOf('@');
        return at < 0 ? string.Empty : email[(at + 1)..].Trim().ToLowerInvariant();
    }

    /// <summary>Liefert die empfohlenen Serverdaten; unbekannte Domains bekommen Standardvorschläge.</summary>
    public static MailServerSettings Detect(string email)
    {
        // Because the domain is already lowercase, the exact, case-sensitive match against the
        // lowercase table entries works whatever casing the user typed.
        string domain = DomainOf(email);

        // Linear scan in table order; if a domain were listed twice, the earlier entry would win.
        foreach (var (domains, server) in Providers)
        {
            // Exact whole-string comparison, with no suffix or wildcard matching.
            if (domains.Contains(domain))
                return server;
        }

        return new MailServerSettings(
            domain, Known: false,
            ImapHost: "imap." + domain, ImapPort: 993, ImapSecurity: Ssl,
            Pop3Host: "pop." + domain, Pop3Port: 995, Pop3Security: Ssl,
            SmtpHost: "smtp." + domain, SmtpPort: 587, SmtpSecurity: StartTls);
    }

    // Domains und Serverdaten der bekannten Anbieter.
    private static readonly (string[] Domains, MailServerSettings Server)[] Providers =
    {
        (["gmail.com", "googlemail.com"], new MailServerSettings(
            L.T("Gmail"), true,
            "imap.gmail.com", 993, Ssl,
            "pop.gmail.com", 995, Ssl,
            "smtp.gmail.com", 465, Ssl,
            L.T("Gmail nimmt das normale Google-Kennwort nicht an. So erhalten Sie ein App-Passwort: im Google-Konto die Bestätigung in zwei Schritten einschalten, dann unter https://myaccount.google.com/apppasswords ein App-Passwort mit dem Namen „IxneVio“ erzeugen und die 16 Zeichen (ohne Leerzeichen) hier als Kennwort eintragen."))),

        (["outlook.com", "outlook.de", "outlook.at", "hotmail.com", "hotmail.de", "live.com", "live.de", "live.at", "msn.com"],
         new MailServerSettings(
            "Outlook.com", true,
            "outlook.office365.com", 993, Ssl,
            "outlook.office365.com", 995, Ssl,
            "smtp-mail.outlook.com", 587, StartTls,
            L.T("Hinweis: Viele Outlook.com-Konten erlauben die Anmeldung mit Kennwort nicht mehr – verwenden Sie dann den Kontotyp „Microsoft 365 / Exchange Online“."))),

        (["gmx.at", "gmx.net", "gmx.de", "gmx.ch"], new MailServerSettings(
            "GMX", true,
            "imap.gmx.net", 993, Ssl,
            "pop.gmx.net", 995, Ssl,
            "mail.gmx.net", 587, StartTls,
            L.T("Bei GMX muss der Zugriff per IMAP/POP3 in den Einstellungen des Postfachs erlaubt sein."))),

        (["web.de"], new MailServerSettings(
            "WEB.DE", true,
            "imap.web.de", 993, Ssl,
            "pop3.web.de", 995, Ssl,
            "smtp.web.de", 587, StartTls,
            L.T("Bei WEB.DE muss der Zugriff per IMAP/POP3 in den Einstellungen des Postfachs erlaubt sein."))),

        (["t-online.de"], new MailServerSettings(
            L.T("Telekom (t-online.de)"), true,
            "secureimap.t-online.de", 993, Ssl,
            "securepop.t-online.de", 995, Ssl,
            "securesmtp.t-online.de", 465, Ssl,
            L.T("Die Telekom verlangt ein eigenes E-Mail-Passwort (nicht das Kennwort des Kundencenters)."))),

        (["icloud.com", "me.com", "mac.com"], new MailServerSettings(
            "iCloud", true,
            "imap.mail.me.com", 993, Ssl,
            null, 995, Ssl,
            "smtp.mail.me.com", 587, StartTls,
            L.T("iCloud verlangt ein app-spezifisches Passwort und bietet kein POP3."))),

        (["yahoo.com", "yahoo.de", "yahoo.at", "ymail.com"], new MailServerSettings(
            L.T("Yahoo"), true,
            "imap.mail.yahoo.com", 993, Ssl,
            "pop.mail.yahoo.com", 995, Ssl,
            "smtp.mail.yahoo.com", 465, Ssl,
            L.T("Yahoo verlangt ein App-Passwort."))),

        (["a1.net", "aon.at"], new MailServerSettings(
            "A1", true,
            "securemail.a1.net", 993, Ssl,
            "securemail.a1.net", 995, Ssl,
            "securemail.a1.net", 587, StartTls)),

        (["ionos.de", "ionos.at", "1und1.de", "online.de", "onlinehome.de"], new MailServerSettings(
            "IONOS", true,
            "imap.ionos.de", 993, Ssl,
            "pop.ionos.de", 995, Ssl,
            "smtp.ionos.de", 587, StartTls)),

        (["posteo.de", "posteo.at", "posteo.net", "posteo.eu"], new MailServerSettings(
            L.T("Posteo"), true,
            "posteo.de", 993, Ssl,
            "posteo.de", 995, Ssl,
            "posteo.de", 587, StartTls)),

        (["mailbox.org"], new MailServerSettings(
            "mailbox.org", true,
            "imap.mailbox.org", 993, Ssl,
            "pop3.mailbox.org", 995, Ssl,
            "smtp.mailbox.org", 465, Ssl))
    };
}
