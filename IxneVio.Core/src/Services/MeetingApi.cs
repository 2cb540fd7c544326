/*
 * Creates Zoom or Webex meetings for a profile and returns their join link, signing the user in
 * with OAuth when needed. CreateAsync first tries the stored login; a LoginRequiredException from
 * the token lookup or from a 401 response starts the browser login, and the create call is then
 * retried once. The login flow receives the authorization code on a loopback listener, or through
 * a caller-supplied redirect, and exchanges it with a PKCE verifier. Refresh tokens are stored
 * encrypted in the profile's AppOptions under the provider name, while access tokens live only in
 * a static in-memory cache keyed by session and provider.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Betreff und Zeitraum des Termins.</summary>
public sealed record MeetingRequest(string Subject, DateTime StartUtc, DateTime EndUtc);

/// <summary>
/// Online-Besprechungen über die REST-APIs von Zoom und Webex. Anmeldung per OAuth mit Browser und lokalem
/// Loopback, Anlage über den eingeloggten Benutzer.
/// </summary>
public static class MeetingApi
{
    // Gecached bis zum Ablauf.
    private static readonly ConcurrentDictionary<string, (string Token, DateTime ValidTo)> AccessTokens = new();

    /// <summary>
    /// One client is shared by every create and token request, so the two-minute timeout applies to
    /// each of them but not to the wait for the browser redirect.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(2) };

    // ---------------- Anbieter-spezifisch ----------------

    /// <summary>Zoom und Webex.</summary>
    public static bool IsSupported(OnlineMeetingProvider provider) =>
        provider is OnlineMeetingProvider.Zoom or OnlineMeetingProvider.Webex;

    /// <summary>
    /// Any provider other than Zoom maps to the Webex settings, so public callers check IsSupported
    /// or IsConfigured before relying on this.
    /// </summary>
    private static OAuthAppSettings AppOf(OnlineMeetingProvider provider, AppSettings settings) =>
        provider == OnlineMeetingProvider.Zoom ? settings.Zoom : settings.Webex;

    /// <summary>Ist ein Client hinterlegt?</summary>
    public static bool IsConfigured(OnlineMeetingProvider provider, AppSettings settings)
    {
        // Unsupported providers are rejected first, because AppOf would otherwise return the Webex
        // settings for them.
        if (!IsSupported(provider)) return false;
        var app = AppOf(provider, settings);
        return app is not null && !string.IsNullOrEmpty(app.ClientId) && !string.IsNullOrEmpty(app.ClientSecret);
    }

    /// <summary>
    /// The trailing slash is part of the URI, and the same string goes into both the authorize URL
    /// and the token exchange, which must match.
    /// </summary>
    public static string LoopbackRedirectUri(OnlineMeetingProvider provider, AppSettings settings) =>
        $"http://127.0.0.1:{AppOf(provider, settings).RedirectPort}/";

    // ---------------- Anmelden / Abmelden ----------------

    private static string Key(OnlineMeetingProvider provider) => provider.ToString();

    /// <summary>Ist der Benutzer bei einem Anbieter angemeldet?</summary>
    public static async Task<bool> IsSignedInAsync(ProfileSession session, OnlineMeetingProvider provider)
    {
        // A stored entry only counts as a login if it decrypts to a non-empty refresh token.
        var o = await AppOptions.LoadAsync(session.Store).ConfigureAwait(false);
        return o.MeetingLogins.TryGetValue(Key(provider), out var secret)
            && SecretProtector.Unprotect(secret).Length > 0;
    }

    public static async Task SignOutAsync(ProfileSession session, OnlineMeetingProvider provider)
    {
        var o = await AppOptions.LoadAsync(session.Store).ConfigureAwait(false);
        // The profile is written only when an entry was actually removed. The cached access token
        // is dropped in any case.
        AccessTokens.TryRemove(CacheKey(session, provider), out _);
        if (o.MeetingLogins.Remove(Key(provider))) await o.SaveAsync(session.Store).ConfigureAwait(false);
    }

    /// <summary>
    /// Legt eine Besprechung beim Anbieter an und gibt ihren Einwahllink zurück. Ohne gültige Anmeldung öffnet sich
    /// zuerst der Browser zum Einloggen beim Anbieter.
    /// </summary>
    public static async Task<string> CreateAsync(ProfileSession session, AppSettings settings,
        OnlineMeetingProvider provider, MeetingRequest request, Action<string> openBrowser, Action? loginStarted,
        CancellationToken ct)
    {
        // LoginRequiredException comes either from GetTokenAsync, when there is no stored refresh
        // token or the token endpoint rejects it, or from a 401 on the create request.
        try { return await CreateWithStoredLoginAsync(session, settings, provider, request, ct).ConfigureAwait(false); }
        catch (LoginRequiredException)
        {
            loginStarted?.Invoke(); // Aufrufer informieren, dass die Anmeldung im Browser beginnt
            await LoginInteractiveAsync(session, settings, provider, openBrowser, ct).ConfigureAwait(false);
            // This second attempt is not guarded, so a further LoginRequiredException or any other
            // error reaches the caller.
            return await CreateWithStoredLoginAsync(session, settings, provider, request, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Never opens a browser: without a usable login it throws LoginRequiredException.
    /// </summary>
    public static async Task<string> CreateWithStoredLoginAsync(ProfileSession session, AppSettings settings,
        OnlineMeetingProvider provider, MeetingRequest request, CancellationToken ct)
    {
        var token = await GetTokenAsync(session, settings, provider, ct).ConfigureAwait(false);

        // Start in der Vergangenheit lehnen beide Anbieter ab; liegt er weniger als eine Minute voraus, beginnt die Besprechung in fünf Minuten.
        var start = request.StartUtc;
        // Example: a start 30 seconds from now becomes now plus five minutes, and the requested
        // end is then judged against that shifted start.
        if (start < DateTime.UtcNow.AddMinutes(1)) start = DateTime.UtcNow.AddMinutes(5);
        // An end that is not more than five minutes after the start is replaced by a 30-minute
        // meeting; for example, a start of 10:00 with an end of 10:03 becomes 10:00 to 10:30.
        var end = request.EndUtc > start.AddMinutes(5) ? request.EndUtc : start.AddMinutes(30);
        // The duration is kept between 5 and 1440 minutes, so a two-day range is sent as 1440
        // minutes.
        var duration = (int)Math.Clamp((end - start).TotalMinutes, 5, 24 * 60);
        // Subjects that are empty or only whitespace get a localized placeholder.
        var topic = string.IsNullOrWhiteSpace(request.Subject) ? L.T("(ohne Betreff)") : request.Subject.Trim();

        HttpRequestMessage message;
        // The 'Z' in the time format is literal text, so the start is written as-is and must
        // already be in UTC.
        if (provider == OnlineMeetingProvider.Zoom)
        {
            message = new HttpRequestMessage(HttpMethod.Post, "https://api.zoom.us/v2/users/me/meetings");
            message.Content = Json(new JsonObject
            {
                ["topic"] = topic,
                ["type"] = 2,
                ["start_time"] = start.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"),
                ["duration"] = duration,
                ["timezone"] = "UTC",
                ["settings"] = new JsonObject { ["join_before_host"] = true, ["waiting_room"] = false },
            });
        }
        else
        {
            // The Webex end is computed from start plus the clamped duration rather than from
            // request.EndUtc, so both providers get the same length.
            message = new HttpRequestMessage(HttpMethod.Post, "https://webexapis.com/v1/meetings");
            message.Content = Json(new JsonObject
            {
                ["title"] = topic,
                ["start"] = start.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"),
                ["end"] = start.AddMinutes(duration).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"),
                ["timezone"] = "UTC",
            });
        }
        // Disposes the request from either branch when the method exits.
        using var requestMessage = message;
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var response = await Http.SendAsync(message, ct).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // The cached token is dropped before throwing, so the retry in CreateAsync calls the token
        // endpoint again instead of reusing the rejected token.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            AccessTokens.TryRemove(CacheKey(session, provider), out _);
            throw new LoginRequiredException(L.T("Die Anmeldung bei {0} ist abgelaufen.", OnlineMeetings.Name(provider)));
        }

        // An empty body is parsed as an empty object, so the lookups below return empty strings
        // rather than failing.
        using var json = JsonDocument.Parse(body.Length > 0 ? body : "{}");
        if (!response.IsSuccessStatusCode)
        {
            var reason = Str(json.RootElement, "message");
            // An "errors" value that is an array or object is returned by Str as its JSON text.
            if (reason.Length == 0) reason = Str(json.RootElement, "errors");
            if (reason.Length == 0) reason = response.ReasonPhrase ?? string.Empty;
            // When no reason is found, Trim removes the trailing space and the message is just the
            // provider name and colon.
            throw new InvalidOperationException($"{OnlineMeetings.Name(provider)}: {reason}".Trim());
        }

        // Zoom returns the link as join_url and Webex as webLink.
        var link = Str(json.RootElement, provider == OnlineMeetingProvider.Zoom ? "join_url" : "webLink");
        if (link.Length == 0) throw new InvalidOperationException(L.T("{0} hat keinen Besprechungslink geliefert.", OnlineMeetings.Name(provider)));
        return link;
    }

    /// <summary>
    /// Serializes the object as UTF-8 JSON with the application/json content type.
    /// </summary>
    private static StringContent Json(JsonObject o) => new(o.ToJsonString(), Encoding.UTF8, "application/json");

    // ---------------- OAuth, Google-ähnlich mit Loopback ----------------

    private static string AuthorizeUrl(OnlineMeetingProvider provider) =>
        provider == OnlineMeetingProvider.Zoom ? "https://zoom.us/oauth/authorize" : "https://webexapis.com/v1/authorize";

    private static string TokenUrl(OnlineMeetingProvider provider) =>
        provider == OnlineMeetingProvider.Zoom ? "https://zoom.us/oauth/token" : "https://webexapis.com/v1/access_token";

    /// <summary>
    /// State and challenge are appended unescaped, so they must already be URL-safe, as the
    /// Base64Url values produced in this class are.
    /// </summary>
    private static string BuildAuthorizeUrl(OnlineMeetingProvider provider, AppSettings settings,
        string redirectUri, string state, string challenge)
    {
        var url = AuthorizeUrl(provider) + "?response_type=code&client_id=" + Uri.EscapeDataString(AppOf(provider, settings).ClientId)
            + "&redirect_uri=" + Uri.EscapeDataString(redirectUri) + "&state=" + state
            + "&code_challenge=" + challenge + "&code_challenge_method=S256";
        // Only Webex gets a scope parameter; the Zoom URL carries none.
        if (provider == OnlineMeetingProvider.Webex) url += "&scope=" + Uri.EscapeDataString("meeting:schedules_write");
        return url;
    }

    /// <summary>
    /// Öffnet den Anmelde-Browser und schließt die Anmeldung über den lokalen Empfängerpunkt ab. Wie bei der
    /// Google-Anmeldung.
    /// </summary>
    public static async Task LoginInteractiveAsync(ProfileSession session, AppSettings settings, OnlineMeetingProvider provider,
        Action<string> openBrowser, CancellationToken ct)
    {
        // The configuration check comes before any listener or browser is started, so a missing
        // client fails without side effects.
        if (!IsConfigured(provider, settings)) throw new InvalidOperationException(NotConfigured(provider));
        ct.ThrowIfCancellationRequested();

        // 32 random bytes give a 43-character verifier; the S256 challenge is the Base64Url
        // SHA-256 hash of its ASCII text.
        var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // 16 random bytes give a 22-character state that must come back unchanged in the redirect.
        var state = Base64Url(RandomNumberGenerator.GetBytes(16));
        var redirectUri = LoopbackRedirectUri(provider, settings);

        // The listener binds the loopback address on the same port that appears in the redirect
        // URI.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, AppOf(provider, settings).RedirectPort);
        try { listener.Start(); }
        catch (System.Net.Sockets.SocketException ex)
        { throw new InvalidOperationException(L.T("Der Port {0} für die Anmeldung bei {1} ist belegt.", AppOf(provider, settings).RedirectPort, OnlineMeetings.Name(provider)), ex); }

        try
        {
            // The browser is opened only after the listener has started, so the redirect cannot
            // arrive before anything is listening.
            openBrowser(BuildAuthorizeUrl(provider, settings, redirectUri, state, challenge));

            // The linked source ends the wait either when the caller cancels or after five
            // minutes, whichever comes first.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(TimeSpan.FromMinutes(5));

            Dictionary<string, string> query;
            // The filter tells the two cases apart: a timeout becomes a message about the
            // five-minute limit, while a cancellation by the caller keeps its original exception.
            try { query = await GoogleAuth.ReceiveRedirectAsync(listener, timeout.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            { throw new OperationCanceledException(L.T("Die Anmeldung wurde nicht innerhalb von 5 Minuten abgeschlossen.")); }

            // An error parameter from the provider ends the login as cancelled; access_denied gets
            // its own message and other codes are shown as they are.
            if (query.TryGetValue("error", out var error))
                throw new OperationCanceledException(error == "access_denied" ? L.T("Die Anmeldung wurde abgebrochen.") : L.T("Anmeldung: ") + error);
            // The redirect is accepted only if its state matches exactly and a code is present.
            if (!query.TryGetValue("state", out var receivedState) || receivedState != state || !query.TryGetValue("code", out var code))
                throw new InvalidOperationException(L.T("Die Antwort der Anmeldung ist ungültig."));

            // The exchange uses the caller's token, not the five-minute one, so it is not cut off
            // by the login timer.
            await ExchangeCodeAsync(session, settings, provider, code, verifier, redirectUri, ct).ConfigureAwait(false);
        }
        finally { listener.Stop(); }
    }

    /// <summary>
    /// Liefert die Anmeldeadresse für eine eigene Umleitungsadresse. Die Antwort wird mit
    /// <see cref="CompleteWebLoginAsync"/> abgeschlossen.
    /// </summary>
    public static string WebAuthorizeUrl(OnlineMeetingProvider provider, AppSettings settings, string redirectUri,
        string state, out string verifier)
    {
        // The caller must keep the returned verifier and the same redirectUri for
        // CompleteWebLoginAsync; state is not passed on there, so comparing it is up to the
        // caller.
        if (!IsConfigured(provider, settings)) throw new InvalidOperationException(NotConfigured(provider));
        verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        return BuildAuthorizeUrl(provider, settings, redirectUri, state, challenge);
    }

    /// <summary>
    /// Exchanges the code for tokens in the same way as the loopback flow.
    /// </summary>
    public static Task CompleteWebLoginAsync(ProfileSession session, AppSettings settings, OnlineMeetingProvider provider,
        string code, string verifier, string redirectUri, CancellationToken ct)
        => ExchangeCodeAsync(session, settings, provider, code, verifier, redirectUri, ct);

    /// <summary>
    /// The message names the appsettings.json keys that IsConfigured checks.
    /// </summary>
    private static string NotConfigured(OnlineMeetingProvider provider) => L.T(
        "Für {0} ist kein OAuth-Client hinterlegt. Bitte in appsettings.json ({1}:ClientId, {1}:ClientSecret) eintragen.",
        OnlineMeetings.Name(provider), provider == OnlineMeetingProvider.Zoom ? "Zoom" : "Webex");

    private static async Task ExchangeCodeAsync(ProfileSession session, AppSettings settings, OnlineMeetingProvider provider,
        string code, string verifier, string redirectUri, CancellationToken ct)
    {
        // The form is handed to TokenRequestAsync, which adds the client credentials for Webex.
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["redirect_uri"] = redirectUri,
            ["code_verifier"] = verifier,
        };
        using var json = await TokenRequestAsync(provider, settings, form, ct).ConfigureAwait(false);
        var refresh = Str(json.RootElement, "refresh_token");
        // A login is rejected without a refresh token, since GetTokenAsync can renew access only
        // from a stored one.
        if (refresh.Length == 0) throw new InvalidOperationException(L.T("{0} hat kein Aktualisierungstoken geliefert. Bitte die Anmeldung wiederholen.", OnlineMeetings.Name(provider)));

        // The refresh token is saved before the access token is cached, so a failed save leaves
        // nothing cached from this login.
        await SaveRefreshTokenAsync(session, provider, refresh).ConfigureAwait(false);
        Remember(session, provider, json.RootElement);
    }

    /// <summary>Fragt den Token-Endpunkt an und gibt die Antwort zurück; eine abgelaufene Anmeldung wird zur <see cref="LoginRequiredException"/>.</summary>
    private static async Task<JsonDocument> TokenRequestAsync(OnlineMeetingProvider provider, AppSettings settings,
        Dictionary<string, string> form, CancellationToken ct)
    {
        // Zoom gets the client credentials as a Basic header; Webex gets them added to the form,
        // which changes the dictionary the caller passed in.
        var app = AppOf(provider, settings);
        using var request = new HttpRequestMessage(HttpMethod.Post, TokenUrl(provider));
        if (provider == OnlineMeetingProvider.Zoom)
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(app.ClientId + ":" + app.ClientSecret)));
        else
        {
            form["client_id"] = app.ClientId;
            form["client_secret"] = app.ClientSecret;
        }
        request.Content = new FormUrlEncodedContent(form);

        using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        if (!response.IsSuccessStatusCode)
        {
            var error = Str(json.RootElement, "error");
            var description = Str(json.RootElement, "error_description");
            // These three error codes mean the grant itself is no longer usable, so they become
            // LoginRequiredException and start a new browser login in CreateAsync.
            if (error is "invalid_grant" or "invalid_token" or "unauthorized_client")
            {
                // The document is disposed here because the caller never receives it; on success
                // the caller owns it and disposes it.
                json.Dispose();
                throw new LoginRequiredException(L.T("Die Anmeldung bei {0} ist abgelaufen.", OnlineMeetings.Name(provider)));
            }
            json.Dispose();
            throw new InvalidOperationException($"{OnlineMeetings.Name(provider)}: {error} {description}".Trim());
        }
        return json;
    }

    private static async Task<string> GetTokenAsync(ProfileSession session, AppSettings settings, OnlineMeetingProvider provider,
        CancellationToken ct)
    {
        if (!IsConfigured(provider, settings)) throw new InvalidOperationException(NotConfigured(provider));
        // A cached token is reused only while it has more than a minute left; with expires_in 3600
        // obtained at 12:00, it is served until 12:59 and refreshed after that.
        if (AccessTokens.TryGetValue(CacheKey(session, provider), out var cached) && cached.ValidTo > DateTime.UtcNow.AddMinutes(1))
            return cached.Token;

        var o = await AppOptions.LoadAsync(session.Store).ConfigureAwait(false);
        var refresh = o.MeetingLogins.TryGetValue(Key(provider), out var secret) ? SecretProtector.Unprotect(secret) : string.Empty;
        // A missing entry, or one that decrypts to an empty string, counts as not signed in.
        if (refresh.Length == 0) throw new LoginRequiredException(L.T("Bitte bei {0} anmelden.", OnlineMeetings.Name(provider)));

        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = refresh,
        };
        using var json = await TokenRequestAsync(provider, settings, form, ct).ConfigureAwait(false);

        // Ein neu ausgegebenes Aktualisierungstoken ersetzt das gespeicherte.
        var newRefresh = Str(json.RootElement, "refresh_token");
        // The stored refresh token is rewritten only when the provider returns a different one.
        if (newRefresh.Length > 0 && newRefresh != refresh)
            await SaveRefreshTokenAsync(session, provider, newRefresh).ConfigureAwait(false);

        return Remember(session, provider, json.RootElement);
    }

    private static async Task SaveRefreshTokenAsync(ProfileSession session, OnlineMeetingProvider provider, string refreshToken)
    {
        // Options are loaded again just before writing, and any earlier entry for this provider is
        // overwritten.
        var o = await AppOptions.LoadAsync(session.Store).ConfigureAwait(false);
        o.MeetingLogins[Key(provider)] = SecretProtector.Protect(refreshToken);
        await o.SaveAsync(session.Store).ConfigureAwait(false);
    }

    /// <summary>
    /// Combines the session's hash code with the provider name, for example "12345:Zoom".
    /// </summary>
    private static string CacheKey(ProfileSession session, OnlineMeetingProvider provider) => session.GetHashCode() + ":" + provider;

    private static string Remember(ProfileSession session, OnlineMeetingProvider provider, JsonElement tokenResponse)
    {
        var token = Str(tokenResponse, "access_token");
        // A missing or non-integer expires_in falls back to 3600 seconds.
        var expires = tokenResponse.TryGetProperty("expires_in", out var e) && e.TryGetInt32(out var sec) ? sec : 3600;
        AccessTokens[CacheKey(session, provider)] = (token, DateTime.UtcNow.AddSeconds(expires));
        return token;
    }

    /// <summary>
    /// Standard Base64 with the padding removed and '+' and '/' replaced, so 32 bytes become 43
    /// characters and 16 bytes become 22.
    /// </summary>
    private static string Base64Url(byte[] data) => Convert.ToBase64String(data)
        .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// Strings are returned as they are, and arrays or objects as their JSON text; numbers,
    /// booleans, null, missing properties and a root that is not an object all give an empty
    /// string.
    /// </summary>
    private static string Str(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind is JsonValueKind.String or JsonValueKind.Array or JsonValueKind.Object
            ? v.ToString() : string.Empty;
}
