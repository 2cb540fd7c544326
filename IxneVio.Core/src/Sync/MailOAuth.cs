using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using MailKit;
using MailKit.Security;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Transport-facing OAuth registry: finds the right provider for an account and runs the
/// common SASL dance (mechanism selection per the server's advertised list, fresh token,
/// invalidation of a rejected token).
/// </summary>
public static class MailOAuth
{
    /// <summary>
    /// Order matters: For returns the first provider whose AppliesTo matches, so Harbor is checked
    /// before Google.
    /// </summary>
    public static IReadOnlyList<IMailOAuthProvider> Providers { get; } =
        [HarborAuth.Provider, GoogleAuth.Provider];

    public const string OAuthBearer = "OAUTHBEARER";   // RFC 7628
    public const string XOAuth2 = "XOAUTH2";           // Google's legacy mechanism

    public static IMailOAuthProvider? For(MailAccount account, AppSettings? settings) =>
        Providers.FirstOrDefault(p => p.AppliesTo(account, settings));

    /// <summary>Does the account authenticate with OAuth?</summary>
    public static bool Uses(MailAccount account, AppSettings? settings) => For(account, settings) is not null;

    /// <summary>Picks the provider's first SASL mechanism that the server advertises; null = none.</summary>
    public static string? ChooseMechanism(IEnumerable<string> offered, IReadOnlyList<string> preferred)
    {
        // A null list counts as empty, and names match regardless of case, so an offered "xoauth2"
        // still matches XOAUTH2.
        var set = new HashSet<string>(offered ?? [], StringComparer.OrdinalIgnoreCase);
        // With no announced mechanisms the provider's first preference is tried instead of failing
        // outright; an empty preference list still gives null.
        if (set.Count == 0)
            return preferred.Count > 0 ? preferred[0] : null; // server does not announce any
        // The provider's order wins, not the server's: preferred [OAUTHBEARER, XOAUTH2] with only
        // XOAUTH2 offered gives XOAUTH2.
        return preferred.FirstOrDefault(set.Contains);
    }

    /// <summary>
    /// Any name other than OAUTHBEARER gets the XOAUTH2 mechanism.
    /// </summary>
    public static SaslMechanism CreateMechanism(string name, string user, string token) =>
        name.Equals(OAuthBearer, StringComparison.OrdinalIgnoreCase)
            ? new SaslMechanismOAuthBearer(user, token)
            : new SaslMechanismOAuth2(user, token);

    /// <summary>
    /// OAuth-aware replacement for <c>AuthenticateAsync(user, password)</c>. Accounts without
    /// OAuth silently use the password. A rejected token is invalidated before the error is
    /// passed on, so the next attempt fetches a fresh one.
    /// </summary>
    public static async Task AuthenticateAsync(IMailService client, MailAccount account,
        string user, string? password, OAuthContext? context, CancellationToken ct)
    {
        var provider = For(account, context?.Settings);
        if (provider is null)
        {
            await client.AuthenticateAsync(user, password, ct).ConfigureAwait(false);
            return;
        }

        // Checked before a token is requested, so no token is fetched for a server that cannot use
        // it.
        var mechanism = ChooseMechanism(client.AuthenticationMechanisms, provider.Mechanisms)
            ?? throw new AuthenticationException(
                L.T("Der Server bietet keine Anmeldung mit {0} an (OAUTHBEARER/XOAUTH2).", provider.Name));
        // Without a context the provider gets an empty one, with no settings and no load or save
        // functions.
        var token = await provider.GetAccessTokenAsync(account, context ?? new OAuthContext(), ct).ConfigureAwait(false);
        try
        {
            await client.AuthenticateAsync(CreateMechanism(mechanism, provider.UserOf(account), token), ct)
                .ConfigureAwait(false);
        }
        catch (AuthenticationException)
        {
            // Only a rejection invalidates the token; network errors and cancellation leave it
            // cached.
            provider.Invalidate(account);
            throw;
        }
    }
}
