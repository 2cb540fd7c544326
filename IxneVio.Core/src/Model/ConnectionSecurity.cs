namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>How a server connection is encrypted.</summary>
public enum ConnectionSecurity
{
    /// <summary>Pick automatically from the port (993/465 = SSL/TLS, else STARTTLS).</summary>
    Auto,

    /// <summary>Encrypted from the start (implicit TLS, e.g. port 993 or 465).</summary>
    SslTls,

    /// <summary>Encrypted via STARTTLS after connecting (e.g. port 143 or 587).</summary>
    StartTls,

    /// <summary>Unencrypted — almost always wrong for a mail server.</summary>
    None
}
