using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// An OAuth 2.0 identity provider, e.g. Microsoft 365/Outlook.com or Gmail.
/// </summary>
public interface IMailOAuthProvider
{
    /// <summary>
    /// The provider's name for display; AppliesTo, not Name, decides which provider serves an
    /// account.
    /// </summary>
    string Name { get; }

    /// <summary>Whether this provider serves the account.</summary>
    bool AppliesTo(MailAccount account, AppSettings settings);

    /// <summary>The SASL mechanisms the provider's tokens are used with.</summary>
    IReadOnlyList<string> Mechanisms { get; }

    /// <summary>The username to show for the account.</summary>
    string UserOf(MailAccount account);

    /// <summary>A valid access token, refreshing, re-using or interactively acquiring as needed.</summary>
    Task<string> GetAccessTokenAsync(MailAccount account, OAuthContext context, CancellationToken ct);

    /// <summary>Drops an account's cached access token.</summary>
    void Invalidate(MailAccount account);
}
