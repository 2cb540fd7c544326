namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// Which mail protocol an account uses. Chosen per account, so a profile
/// can mix an Outlook 365 tenant, a Gmail account and a plain IMAP mailbox.
/// </summary>
public enum AccountKind
{
    /// <summary>IMAP with <em>app password</em> / basic authentication.</summary>
    Imap,

    /// <summary>
    /// POP3 — for old or very plain mail servers. Single inbox, no
    /// folders.
    /// </summary>
    Pop3,

    /// <summary>
    /// Microsoft 365 / Outlook.com — IMAP with <em>OAuth 2.0</em> (XOAUTH2).
    /// Microsoft no longer accepts account passwords for IMAP or SMTP.
    /// </summary>
    Microsoft365,

    /// <summary>
    /// Local-only account: no server, only the local database — for tests,
    /// trials and purely offline work.
    /// </summary>
    Local,

    /// <summary>
    /// Calendars via CalDAV: determines principal and calendar home and
    /// syncs events.
    /// </summary>
    CalDav,

    /// <summary>
    /// Exchange via <em>ActiveSync</em> — the WBXML protocol of mobile
    /// phones, not Outlook itself.
    /// </summary>
    ExchangeActiveSync,

    /// <summary>
    /// Exchange via <em>MAPI over HTTP</em> — the session protocol of
    /// current Outlook.
    /// </summary>
    ExchangeMapiHttp,

    /// <summary>
    /// Exchange via <em>EWS</em> (SOAP): mail, send, attachments and
    /// calendar.
    /// </summary>
    ExchangeEws,

    /// <summary>
    /// JMAP (RFC 8620/8621) — the modern successor of IMAP as a thin
    /// JSON/HTTP protocol.
    /// </summary>
    Jmap
}
