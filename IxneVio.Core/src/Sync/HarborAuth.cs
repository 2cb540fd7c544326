/*
 * Signs mail accounts in with an OpenID Connect provider, using an authorization code with PKCE
 * over a loopback redirect, and supplies access tokens to the mail protocols through Provider.
 * DiscoverAsync fetches a server description from the mail domain, and Configure copies it into an
 * account as IMAP/SMTP or JMAP. Issuer metadata and access tokens live in process-wide
 * dictionaries keyed by issuer and by account id, while the account holds only the protected
 * refresh token and its timestamp. GetAccessTokenAsync serves a cached token until a minute before
 * it expires. Otherwise it first adopts a newer refresh token from the stored account, then
 * refreshes and saves a rotated token back.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Anmeldung bei MySecureHarbor über OpenID Connect (Autorisierungscode mit PKCE, RFC 8252):
/// die Serverbeschreibung <see cref="HarborServerInfo.WellKnownPath"/> der Mail-Domäne nennt den
/// Aussteller, dessen Metadaten (<see cref="OidcMetadata"/>) die Endpunkte. Gespeichert wird nur
/// das Aktualisierungstoken (geschützt); Zugriffstoken bleiben im Speicher.
/// </summary>
public static class HarborAuth
{
    /// <summary>
    /// One shared provider instance, which forwards to the static methods of this class.
    /// </summary>
    public static IMailOAuthProvider Provider { get; } = new MailProvider();

    private sealed class MailProvider : IMailOAuthProvider
    {
        public string Name => "MySecureHarbor";

        /// <summary>
        /// The settings are not consulted; only a non-empty issuer on the account makes the
        /// provider apply.
        /// </summary>
        public bool AppliesTo(MailAccount account, AppSettings? settings) => UsesHarbor(account);

        /// <summary>
        /// Both OAuth SASL mechanisms defined in MailOAuth are offered.
        /// </summary>
        public IReadOnlyList<string> Mechanisms { get; } = [MailOAuth.OAuthBearer, MailOAuth.XOAuth2];

        public string UserOf(MailAccount account) => UserOfAccount(account);

        public Task<string> GetAccessTokenAsync(MailAccount account, OAuthContext context, CancellationToken ct) =>
            HarborAuth.GetAccessTokenAsync(account, context, ct);

        public void Invalidate(MailAccount account) => HarborAuth.Invalidate(account);
    }

    /// <summary>
    /// A single client for every request, with a 30-second timeout; discovery adds its own shorter
    /// limit.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Keyed by account id and held in memory only. Remember fills it, and Invalidate removes an
    /// entry.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (string Token, DateTime ExpiresUtc)> AccessTokens = new();
    /// <summary>
    /// Keyed by the exact issuer string and never expired, so an issuer with and without a trailing
    /// slash gives two entries.
    /// </summary>
    private static readonly ConcurrentDictionary<string, OidcMetadata> Metadata = new();

    /// <summary>Ob das Konto über MySecureHarbor angemeldet wird.</summary>
    public static bool UsesHarbor(MailAccount account) => account.HarborIssuer.Length > 0;

    /// <summary>Ob ein Aktualisierungstoken gespeichert ist.</summary>
    public static bool IsSignedIn(MailAccount account) =>
        SecretProtector.Unprotect(account.HarborProtectedRefreshToken).Length > 0;

    /// <summary>Der Anmeldename bei MySecureHarbor, sonst die Adresse des Kontos.</summary>
    public static string UserOfAccount(MailAccount account) =>
        account.HarborUser.Length > 0 ? account.HarborUser : account.EmailAddress;

    /// <summary>
    /// HTTPS, oder HTTP an die eigene Maschine (Loopback), wie es RFC 8252 für native Programme zulässt.
    /// </summary>
    public static bool IsSecureUrl(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback));

    /// <summary>
    /// Sucht die Serverbeschreibung unter https://DOMÄNE/.well-known/mysecureharbor; null, wenn es
    /// keine gibt oder sie ungültig ist.
    /// </summary>
    public static async Task<HarborServerInfo?> DiscoverAsync(string email, CancellationToken ct)
    {
        // A domain without a dot, or an empty one, returns null without any request.
        var domain = MailProviderDetector.DomainOf(email);
        if (domain.Length == 0 || !domain.Contains('.')) return null;
        var source = new Uri("https://" + domain + HarborServerInfo.WellKnownPath);
        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Discovery is capped at 6 seconds, independent of the client's 30-second timeout.
            timeout.CancelAfter(TimeSpan.FromSeconds(6));
            using var response = await Http.GetAsync(source, timeout.Token).ConfigureAwait(false);
            // Only status 200 counts; any other status returns null.
            if (response.StatusCode != HttpStatusCode.OK) return null;
            return HarborServerInfo.Parse(await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false), source);
        }
        catch (Exception ex) when (ex is HttpRequestException or FormatException or OperationCanceledException)
        {
            // If the caller cancelled, the cancellation goes on to the caller. A timeout, network
            // error or unparsable description gives null.
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    /// <summary>Überträgt die gefundene Serverbeschreibung in ein neues Konto (JMAP oder IMAP/SMTP).</summary>
    public static void Configure(MailAccount account, HarborServerInfo info, bool imap, string clientId)
    {
        account.HarborIssuer = info.Issuer;
        // A client id passed in overrides the native client named in the description.
        account.HarborClientId = clientId.Length > 0 ? clientId : info.NativeClientId;
        account.HarborAppPasswordsUrl = info.AppPasswordsUrl;
        // IMAP is set up only when it is requested and the description offers it; otherwise the
        // account becomes JMAP, even if IMAP was requested.
        if (imap && info.Imap is { } incoming)
        {
            account.Kind = AccountKind.Imap;
            account.IncomingHost = incoming.Host;
            account.IncomingPort = incoming.Port;
            account.IncomingSecurity = incoming.Security;
            // SMTP with implicit TLS is preferred over STARTTLS. With neither, the SMTP fields
            // keep their values, but the two authentication flags below are still set.
            if ((info.Smtp ?? info.SmtpStartTls) is { } smtp)
            {
                account.SmtpHost = smtp.Host;
                account.SmtpPort = smtp.Port;
                account.SmtpSecurity = smtp.Security;
            }
            account.SmtpRequiresAuthentication = true;
            account.SmtpUseIncomingCredentials = true;
        }
        else
        {
            account.Kind = AccountKind.Jmap;
            // For JMAP, the session URL is stored in IncomingHost.
            account.IncomingHost = info.JmapSessionUrl;
        }
    }

    /// <summary>
    /// Übernimmt die Anmeldedaten des gespeicherten Kontos, wenn sie neuer sind als die der
    /// bearbeiteten Kopie (das Token kann inzwischen erneuert worden sein).
    /// </summary>
    public static void AdoptNewest(MailAccount account, MailAccount? stored)
    {
        // Only a strictly newer token timestamp wins, and ties keep the edited copy. Since
        // LogoutAsync also stamps the time, a logout saved elsewhere is adopted as an empty token.
        if (stored is null || stored.HarborTokenUtc <= account.HarborTokenUtc) return;
        account.HarborProtectedRefreshToken = stored.HarborProtectedRefreshToken;
        account.HarborTokenUtc = stored.HarborTokenUtc;
        account.HarborUser = stored.HarborUser;
    }

    /// <summary>Verwirft das zwischengespeicherte Zugriffstoken des Kontos.</summary>
    public static void Invalidate(MailAccount account) => AccessTokens.TryRemove(account.Id, out _);

    /// <summary>
    /// Ein gültiges Zugriffstoken; sonst wird es mit dem Aktualisierungstoken erneuert. Ein vom
    /// Dienst ersetztes Aktualisierungstoken wird über <see cref="OAuthContext.SaveTokens"/> gespeichert.
    /// </summary>
    public static async Task<string> GetAccessTokenAsync(MailAccount account, OAuthContext context, CancellationToken ct)
    {
        // A cached token is used only while more than one minute remains: one expiring at 12:00:30
        // is renewed at 11:59:45.
        if (AccessTokens.TryGetValue(account.Id, out var cached) && cached.ExpiresUtc > DateTime.UtcNow.AddMinutes(1))
            return cached.Token;
        // Another window or process may have renewed the token meanwhile.
        if (context.LoadAccount is not null && account.Id.Length > 0)
            AdoptNewest(account, await context.LoadAccount(account.Id).ConfigureAwait(false));

        // An empty result after unprotecting means sign-in is required, and no network request is
        // made.
        var refreshToken = SecretProtector.Unprotect(account.HarborProtectedRefreshToken);
        if (refreshToken.Length == 0)
            throw new LoginRequiredException(L.T("Bitte bei MySecureHarbor anmelden ({0}).", UserOfAccount(account)));

        var meta = await MetadataAsync(account.HarborIssuer, ct).ConfigureAwait(false);
        // The account's own client, or the web client from the settings together with its secret.
        var (clientId, secret) = ClientOf(account, context.Settings);
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = refreshToken,
            ["client_id"] = clientId,
        };
        if (secret.Length > 0) form["client_secret"] = secret;
        var response = await PostTokenAsync(meta, form, ct).ConfigureAwait(false);
        if (!response.Ok)
        {
            // A refusal that needs a new sign-in becomes LoginRequiredException; any other error
            // becomes InvalidOperationException with the service's error text.
            if (response.NeedsLogin)
                throw new LoginRequiredException(L.T("Die Anmeldung bei MySecureHarbor ist abgelaufen ({0}).", UserOfAccount(account)));
            throw new InvalidOperationException($"MySecureHarbor: {response.Error} {response.ErrorDescription}".Trim());
        }
        // A rotated refresh token is stored with a new timestamp at once, so AdoptNewest in other
        // copies picks it up. An absent or unchanged token keeps the old one.
        if (response.RefreshToken.Length > 0 && response.RefreshToken != refreshToken)
        {
            account.HarborProtectedRefreshToken = SecretProtector.Protect(response.RefreshToken);
            account.HarborTokenUtc = DateTime.UtcNow;
            if (context.SaveTokens is not null) await context.SaveTokens(account).ConfigureAwait(false);
        }
        // The new access token is cached and returned.
        return Remember(account, response);
    }

    /// <summary>
    /// Anmeldung im Browser: die Anmeldeseite wird über <paramref name="openBrowser"/> geöffnet,
    /// die Antwort auf einer Loopback-Adresse empfangen und der Code gegen die Token getauscht.
    /// </summary>
    public static async Task LoginInteractiveAsync(MailAccount account, Action<string> openBrowser, CancellationToken ct,
        AppSettings? settings)
    {
        if (!UsesHarbor(account))
            throw new InvalidOperationException(L.T("Das Konto ist nicht für MySecureHarbor eingerichtet."));
        var meta = await MetadataAsync(account.HarborIssuer, ct).ConfigureAwait(false);
        var (clientId, secret) = ClientOf(account, settings);
        if (clientId.Length == 0)
            throw new InvalidOperationException(L.T("Für MySecureHarbor ist kein Client hinterlegt."));

        // Port 0 lets the system pick a free port, listening on loopback only.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // The redirect URI uses the port actually assigned. The same string goes into the code
            // exchange, where it has to match the one in the login URL.
            var redirectUri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            var request = CreateLoginRequest(meta, clientId, HarborServerInfo.DefaultScopes, redirectUri, UserOfAccount(account));
            // The browser is opened before the wait starts, so the listener is already accepting.
            openBrowser(request.Url);

            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // If only the 5-minute limit fires, it is rethrown below with a message; cancellation
            // by the caller passes through unchanged.
            timeout.CancelAfter(TimeSpan.FromMinutes(5));
            Dictionary<string, string> result;
            try
            {
                // The redirect's query parameters are received through the ReceiveRedirectAsync
                // helper.
                result = await GoogleAuth.ReceiveRedirectAsync(listener, timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                throw new OperationCanceledException(L.T("Die Anmeldung bei MySecureHarbor wurde nicht innerhalb von 5 Minuten abgeschlossen."));
            }
            // An error parameter ends the login as cancelled, with its own message for
            // access_denied.
            if (result.TryGetValue("error", out var error))
                throw new OperationCanceledException(error == "access_denied"
                    ? L.T("Die Anmeldung bei MySecureHarbor wurde abgebrochen.") : $"MySecureHarbor: {error}");
            // The state has to match the value sent, and a non-empty code is required.
            if (!result.TryGetValue("state", out var state) || state != request.State
                || !result.TryGetValue("code", out var code) || code.Length == 0)
                throw new InvalidOperationException(L.T("Die Antwort der Anmeldung bei MySecureHarbor ist ungültig."));

            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = request.RedirectUri,
                ["client_id"] = clientId,
                ["code_verifier"] = request.Verifier,
            };
            if (secret.Length > 0) form["client_secret"] = secret;
            // The code exchange uses the caller's token, not the 5-minute limit.
            var response = await PostTokenAsync(meta, form, ct).ConfigureAwait(false);
            if (!response.Ok)
                throw new InvalidOperationException($"MySecureHarbor: {response.Error} {response.ErrorDescription}".Trim());
            // A refresh token is required, because it is the only credential that is stored.
            if (response.RefreshToken.Length == 0)
                throw new InvalidOperationException(L.T("MySecureHarbor hat kein Aktualisierungstoken geliefert. Bitte die Anmeldung wiederholen."));
            var claims = Claims(response.IdToken);
            // The nonce is checked only if the ID token carries one. An absent or unreadable ID
            // token yields no claims, and the check is skipped.
            if (claims.TryGetValue("nonce", out var nonce) && nonce != request.Nonce)
                throw new InvalidOperationException(L.T("Die Antwort der Anmeldung bei MySecureHarbor ist ungültig."));

            account.HarborProtectedRefreshToken = SecretProtector.Protect(response.RefreshToken);
            account.HarborTokenUtc = DateTime.UtcNow;
            // The user is preferred_username, then email, then empty; when it is empty,
            // UserOfAccount falls back to the account address.
            account.HarborUser = claims.TryGetValue("preferred_username", out var user) && user.Length > 0 ? user
                : claims.TryGetValue("email", out var mail) ? mail : string.Empty;
            // Caches the access token from the exchange; the return value is not needed here.
            Remember(account, response);
        }
        finally
        {
            // The listener is stopped on every path, including errors and cancellation.
            listener.Stop();
        }
    }

    /// <summary>Meldet das Konto ab: die Anmeldung wird gelöscht und das Token beim Dienst widerrufen.</summary>
    public static async Task LogoutAsync(MailAccount account, AppSettings? settings)
    {
        // The token is read before it is cleared, so it can still be revoked.
        var refreshToken = SecretProtector.Unprotect(account.HarborProtectedRefreshToken);
        account.HarborProtectedRefreshToken = string.Empty;
        // The timestamp is updated so that AdoptNewest treats this logged-out state as newer than
        // other copies.
        account.HarborTokenUtc = DateTime.UtcNow;
        Invalidate(account);
        // Without a stored token, the logout is local only.
        if (refreshToken.Length == 0) return;
        try
        {
            // No cancellation token is used; only the client's 30-second timeout limits the
            // revocation.
            var meta = await MetadataAsync(account.HarborIssuer, CancellationToken.None).ConfigureAwait(false);
            // Without a revocation endpoint in the metadata, the logout stays local.
            if (meta.RevocationEndpoint.Length == 0) return;
            var form = new Dictionary<string, string>
            {
                ["token"] = refreshToken,
                ["token_type_hint"] = "refresh_token",
                ["client_id"] = ClientOf(account, settings).Id,
            };
            // The response status is ignored; the local logout has already happened.
            using var _ = await Http.PostAsync(meta.RevocationEndpoint, new FormUrlEncodedContent(form)).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or FormatException or InvalidOperationException or OperationCanceledException)
        {
            // Failures are only logged, so a logout never throws for these exceptions.
            Log.Error("MySecureHarbor abmelden", ex);
        }
    }

    /// <summary>Baut die Adresse der Anmeldeseite samt PKCE-Prüfcode, Zufallswerten und Rückgabe-Adresse.</summary>
    public static HarborLoginRequest CreateLoginRequest(OidcMetadata meta, string clientId, string scopes, string redirectUri,
        string loginHint)
    {
        // 32 random bytes give a 43-character base64url verifier.
        var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        // The S256 challenge is the SHA-256 hash of the verifier's ASCII bytes, encoded as
        // base64url.
        var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // 16 random bytes give 22 characters each for state and nonce.
        var state = Base64Url(RandomNumberGenerator.GetBytes(16));
        var nonce = Base64Url(RandomNumberGenerator.GetBytes(16));
        // An authorization endpoint that already has a query string is extended with "&".
        var separator = meta.AuthorizationEndpoint.Contains('?') ? "&" : "?";
        // The challenge, state and nonce are base64url, which has no characters that need
        // escaping; the other values are escaped.
        var url = meta.AuthorizationEndpoint + separator
            + "response_type=code&client_id=" + Uri.EscapeDataString(clientId)
            + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
            + "&scope=" + Uri.EscapeDataString(scopes)
            + "&code_challenge=" + challenge + "&code_challenge_method=S256"
            + "&state=" + state + "&nonce=" + nonce
            + (loginHint.Length > 0 ? "&login_hint=" + Uri.EscapeDataString(loginHint) : string.Empty);
        return new HarborLoginRequest { Url = url, State = state, Verifier = verifier, RedirectUri = redirectUri, Nonce = nonce };
    }

    /// <summary>Der Client des Kontos; ohne einen solchen der Web-Client aus appsettings.json samt Schlüssel.</summary>
    private static (string Id, string Secret) ClientOf(MailAccount account, AppSettings? settings)
    {
        // An account with its own client uses no secret.
        if (account.HarborClientId.Length > 0) return (account.HarborClientId, string.Empty);
        var web = settings?.MySecureHarbor;
        // Missing settings give an empty id and secret; LoginInteractiveAsync rejects an empty id.
        return (web?.WebClientId.Trim() ?? string.Empty, web?.ClientSecret.Trim() ?? string.Empty);
    }

    private static async Task<OidcMetadata> MetadataAsync(string issuer, CancellationToken ct)
    {
        // A cached issuer skips the URL check and the request.
        if (Metadata.TryGetValue(issuer, out var known)) return known;
        // The issuer must be HTTPS, or HTTP on loopback, before its metadata is fetched.
        if (!IsSecureUrl(issuer))
            throw new InvalidOperationException(L.T("Die Serverbeschreibung von MySecureHarbor nennt keinen gültigen Aussteller (HTTPS)."));
        using var response = await Http.GetAsync(issuer.TrimEnd('/') + "/.well-known/openid-configuration", ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(L.T("Der Anmeldedienst antwortete mit {0}.", (int)response.StatusCode));
        var meta = OidcMetadata.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false), issuer);
        // Callers running at the same time may both fetch the metadata, and the last write stays.
        Metadata[issuer] = meta;
        return meta;
    }

    private static async Task<TokenResponse> PostTokenAsync(OidcMetadata meta, Dictionary<string, string> form, CancellationToken ct)
    {
        // The status is not checked, so an error body from the token endpoint is still parsed into
        // the response's error fields.
        using var response = await Http.PostAsync(meta.TokenEndpoint, new FormUrlEncodedContent(form), ct).ConfigureAwait(false);
        return TokenResponse.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
    }

    private static string Remember(MailAccount account, TokenResponse response)
    {
        // A missing or zero lifetime is taken as 3600 seconds.
        var seconds = response.ExpiresIn > 0 ? response.ExpiresIn : 3600;
        AccessTokens[account.Id] = (response.AccessToken, DateTime.UtcNow.AddSeconds(seconds));
        return response.AccessToken;
    }

    /// <summary>Die Textangaben aus dem (nicht geprüften) ID-Token; es kommt direkt vom Token-Endpunkt.</summary>
    private static Dictionary<string, string> Claims(string idToken)
    {
        var result = new Dictionary<string, string>();
        var parts = idToken.Split('.');
        // An ID token with fewer than two dot-separated parts, such as an empty one, yields no
        // claims.
        if (parts.Length < 2) return result;
        try
        {
            // Base64url becomes standard base64 and is padded to a multiple of four: a length of
            // 10 gets 2 "=" characters, and a length of 12 gets none.
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var document = JsonDocument.Parse(Convert.FromBase64String(payload));
            if (document.RootElement.ValueKind != JsonValueKind.Object) return result;
            // Only string claims are kept; numbers, arrays and objects are dropped.
            foreach (var property in document.RootElement.EnumerateObject())
                if (property.Value.ValueKind == JsonValueKind.String)
                    result[property.Name] = property.Value.GetString() ?? string.Empty;
        }
        catch (Exception ex) when (ex is FormatException or JsonException) { }
        return result;
    }

    /// <summary>
    /// Standard base64 is turned into base64url: the padding is removed and "+" and "/" are
    /// replaced.
    /// </summary>
    private static string Base64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
