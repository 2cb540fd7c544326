/*
 * Turns the login service's JSON token reply into a TokenResponse, and holds the data for a login
 * through the login page in HarborLoginRequest. Parse never throws for malformed JSON. Bad input
 * becomes an "invalid_response" error, so callers can rely on Ok and NeedsLogin alone.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>Antwort des Token-Endpoints.</summary>
public sealed class TokenResponse
{
    /// <summary>Zugriffstoken.</summary>
    public string AccessToken { get; init; } = string.Empty;

    /// <summary>Erneuerungstoken.</summary>
    public string RefreshToken { get; init; } = string.Empty;

    /// <summary>ID-Token.</summary>
    public string IdToken { get; init; } = string.Empty;

    /// <summary>Fehlerkennung; leer bei Erfolg.</summary>
    public string Error { get; init; } = string.Empty;

    /// <summary>Menschenlesbare Fehlerbeschreibung.</summary>
    public string ErrorDescription { get; init; } = string.Empty;

    /// <summary>Gültigkeitsdauer des Zugriffstokens in Sekunden.</summary>
    public int ExpiresIn { get; init; }

    /// <summary>Gibt an, ob die Antwort ein Zugriffstoken enthält.</summary>
    public bool Ok => Error.Length == 0 && AccessToken.Length > 0;

    /// <summary>Gibt an, ob der Anmeldedienst ungültige Sitzungsdaten gemeldet hat.</summary>
    public bool NeedsLogin => Error is "invalid_grant" or "unauthorized_client" or "invalid_client";

    /// <summary>Liest die JSON-Antwort des Anmeldedienstes.</summary>
    public static TokenResponse Parse(string json)
    {
        // Only JsonException is caught. Any other exception from the helpers below reaches the
        // caller.
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json.Length > 0 ? json : "{}");
            JsonElement root = doc.RootElement;

            string error = HarborServerInfo.Str(root, "error");
            // expires_in may come as a JSON number or as a numeric string, so 3600 and "3600" both
            // give 3600. A non-object root, a missing field, any other value kind, or a number
            // outside the int range gives 0.
            int expiresIn = root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("expires_in", out JsonElement e)
                ? (e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int n)
                    ? n
                    : (e.ValueKind == JsonValueKind.String && int.TryParse(e.GetString(), out int m) ? m : 0))
                : 0;

            TokenResponse response = new()
            {
                AccessToken = HarborServerInfo.Str(root, "access_token"),
                RefreshToken = HarborServerInfo.Str(root, "refresh_token"),
                IdToken = HarborServerInfo.Str(root, "id_token"),
                ExpiresIn = expiresIn,
                Error = error,
                ErrorDescription = HarborServerInfo.Str(root, "error_description"),
            };

            // A reply with no error and no access token is replaced by "invalid_response", so Ok
            // is never true without a token. A reply that carries an error is returned unchanged,
            // tokens included. "invalid_response" is not one of the NeedsLogin codes.
            return response.Error.Length == 0 && response.AccessToken.Length == 0
                ? new TokenResponse
                {
                    Error = "invalid_response",
                    ErrorDescription = WelnoTix.Localization.L.T("Die Antwort des Anmeldedienstes enthält kein Zugriffstoken."),
                }
                : response;
        }
        catch (JsonException)
        {
            // Malformed JSON gives the same error code as a missing token but a different
            // description, and all token fields stay empty.
            return new TokenResponse
            {
                Error = "invalid_response",
                ErrorDescription = WelnoTix.Localization.L.T("Die Antwort des Anmeldedienstes ist ungültig."),
            };
        }
    }
}

/// <summary>Angaben für eine Anmeldung über die Anmeldeseite.</summary>
public sealed class HarborLoginRequest
{
    /// <summary>URL der Anmeldeseite.</summary>
    public string Url { get; init; } = string.Empty;

    /// <summary>Zufallswert gegen Fälschungen.</summary>
    public string State { get; init; } = string.Empty;

    /// <summary>Gegenstück zum Prüfcode.</summary>
    public string Verifier { get; init; } = string.Empty;

    /// <summary>Rückgabe-Adresse des Mailprogramms.</summary>
    public string RedirectUri { get; init; } = string.Empty;

    /// <summary>Zufallswert gegen erneutes Abspielen.</summary>
    public string Nonce { get; init; } = string.Empty;
}
