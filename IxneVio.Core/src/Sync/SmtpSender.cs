/*
 * Opens SMTP connections for sending and for the connection test. It picks socket security from
 * the account setting or the port, installs a certificate check, and logs in only when the account
 * requires it and the server advertises authentication. Login is routed per account, either
 * through the OAuth-aware MailOAuth path or with a plain password. Login rejections while sending
 * become LoginRequiredException, while the test lets them propagate.
 */
using System.Net.Security;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// SMTP submission shared by all account types that can send (IMAP outbox moves, POP3 sending).
/// </summary>
public static class SmtpSender
{
    /// <summary>
    /// Explicit settings map directly, and any other value falls back to the port: 465, 993 or 995
    /// get TLS on connect, while port 587, for example, gets StartTlsWhenAvailable.
    /// </summary>
    public static SecureSocketOptions Map(ConnectionSecurity security, int port) => security switch
    {
        ConnectionSecurity.SslTls => SecureSocketOptions.SslOnConnect,
        ConnectionSecurity.StartTls => SecureSocketOptions.StartTls,
        ConnectionSecurity.None => SecureSocketOptions.None,
        _ => port is 465 or 993 or 995 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable
    };

    /// <summary>
    /// Accounts with <see cref="MailAccount.AcceptAllCertificates"/> accept any server certificate;
    /// all others are checked by <see cref="ValidateCertificate"/>.
    /// </summary>
    public static void ConfigureCertificates(IMailService client, MailAccount account)
    {
        client.ServerCertificateValidationCallback = account.AcceptAllCertificates
            ? static (_, _, _, _) => true
            : ValidateCertificate;
    }

    /// <summary>
    /// Accepts a certificate with no policy errors, or a chain error whose flags are only unknown
    /// or offline revocation status. Everything else is logged and rejected.
    /// </summary>
    public static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate? certificate,
        System.Security.Cryptography.X509Certificates.X509Chain? chain, SslPolicyErrors errors)
    {
        if (errors == SslPolicyErrors.None)
            return true;

        // ORs every chain element's status flags into one value. Without a chain it is zero and
        // only appears in the log.
        var status = chain?.ChainStatus.Aggregate(System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError,
            (all, s) => all | s.Status) ?? 0;

        // chain errors that are still acceptable: the revocation status could not be checked
        if (errors == SslPolicyErrors.RemoteCertificateChainErrors && chain is not null
            && (status & ~(System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown
                | System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.OfflineRevocation)) == 0)
        {
            return true;
        }

        Log.Info($"Zertifikat abgelehnt ({sender as string ?? certificate?.Subject}): {errors}, Kette: {status}");
        return false;
    }

    public static async Task SendAsync(SyncContext ctx, MimeMessage message, CancellationToken ct)
    {
        var account = ctx.Account;
        using var client = new SmtpClient();
        ConfigureCertificates(client, account);
        await client.ConnectAsync(account.SmtpHost, account.SmtpPort,
            Map(account.SmtpSecurity, account.SmtpPort), ct).ConfigureAwait(false);
        // If the server does not advertise AUTH, the login is skipped even when the account
        // requires it, and sending is attempted without authentication.
        if (account.SmtpRequiresAuthentication && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
        {
            try
            {
                await AuthenticateAsync(client, account, ctx.SmtpUser, ctx.SmtpPassword,
                    OAuthContext.Of(ctx), ct).ConfigureAwait(false);
            }
            catch (AuthenticationException ex)
            {
                // Only login rejections are wrapped, so callers can ask for new credentials;
                // connection and send errors pass through unchanged.
                throw new LoginRequiredException(
                    L.T("Anmeldung am Postausgangsserver {0} fehlgeschlagen.", account.SmtpHost), ex);
            }
        }
        await client.SendAsync(message, ct).ConfigureAwait(false);
        await client.DisconnectAsync(true, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Connection and authentication only (for the account dialog "Connection test").
    /// </summary>
    public static async Task TestAsync(MailAccount account, string user, string password, CancellationToken ct,
        Services.AppSettings? settings = null)
    {
        using var client = new SmtpClient();
        ConfigureCertificates(client, account);
        await client.ConnectAsync(account.SmtpHost, account.SmtpPort,
            Map(account.SmtpSecurity, account.SmtpPort), ct).ConfigureAwait(false);
        if (account.SmtpRequiresAuthentication && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
        {
            // The context built from settings alone has no account load or token save functions,
            // unlike the one used during sync.
            await AuthenticateAsync(client, account, user, password, OAuthContext.Of(settings), ct).ConfigureAwait(false);
        }
        await client.DisconnectAsync(true, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Non-Harbor accounts and Harbor accounts that use the incoming mail server's login data
    /// go through the OAuth-aware authentication. Harbor accounts with their own SMTP
    /// credentials authenticate with the password.
    /// </summary>
    private static Task AuthenticateAsync(SmtpClient client, MailAccount account, string user, string password,
        OAuthContext? oauth, CancellationToken ct)
    {
        // For example, a Harbor account with separate SMTP credentials takes the plain password
        // branch. A Harbor account reusing incoming credentials, or any other account, goes
        // through MailOAuth, which uses the password when no provider applies.
        if (!HarborAuth.UsesHarbor(account) || account.SmtpUseIncomingCredentials)
            return MailOAuth.AuthenticateAsync(client, account, user, password, oauth, ct);
        return client.AuthenticateAsync(user, password, ct);
    }
}
