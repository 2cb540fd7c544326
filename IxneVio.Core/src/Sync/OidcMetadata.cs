/*
 * Reads the OpenID provider's discovery document and keeps the issuer with the authorization,
 * token and revocation endpoints. Parse rejects a document whose issuer differs from the expected
 * one, whose authorization or token endpoint fails HarborAuth.IsSecureUrl, or that is not valid
 * JSON.
 */
using System.Text.Json;
using WelnoTix.Localization;


namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>Standard-Metadaten des OpenID-Providers (/.well-known/openid-configuration) – hier nur der Ausschnitt, den der Einmalanmelde-Ablauf braucht.</summary>
public sealed class OidcMetadata
{
    public string Issuer { get; init; } = string.Empty;
    public string AuthorizationEndpoint { get; init; } = string.Empty;
    public string TokenEndpoint { get; init; } = string.Empty;
    public string RevocationEndpoint { get; init; } = string.Empty;

    public static OidcMetadata Parse(string json, string expectedIssuer)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var issuer = HarborServerInfo.Str(root, "issuer").TrimEnd('/');
            // Trailing slashes are ignored on both sides, but the comparison is case-sensitive.
            if (!issuer.Equals(expectedIssuer.TrimEnd('/'), StringComparison.Ordinal))
                throw new FormatException(L.T("Der Anmeldedienst meldet einen anderen Aussteller ({0}) als erwartet ({1}).", issuer, expectedIssuer));

            var meta = new OidcMetadata
            {
                Issuer = issuer,
                AuthorizationEndpoint = HarborServerInfo.Str(root, "authorization_endpoint"),
                TokenEndpoint = HarborServerInfo.Str(root, "token_endpoint"),
                RevocationEndpoint = HarborServerInfo.Str(root, "revocation_endpoint"),
            };
            if (!HarborAuth.IsSecureUrl(meta.AuthorizationEndpoint) || !HarborAuth.IsSecureUrl(meta.TokenEndpoint))
                throw new FormatException(L.T("Der Anmeldedienst nennt keine gültigen Endpunkte (HTTPS)."));
            // A revocation endpoint that fails the check is dropped; the object is rebuilt without
            // it because its properties are init-only.
            if (meta.RevocationEndpoint.Length > 0 && !HarborAuth.IsSecureUrl(meta.RevocationEndpoint))
                meta = new OidcMetadata { Issuer = meta.Issuer, AuthorizationEndpoint = meta.AuthorizationEndpoint, TokenEndpoint = meta.TokenEndpoint };
            return meta;
        }
        catch (JsonException ex)
        {
            // JSON errors surface as FormatException, like the issuer and endpoint checks.
            throw new FormatException(L.T("Die Metadaten des Anmeldedienstes sind ungültig."), ex);
        }
    }
}
