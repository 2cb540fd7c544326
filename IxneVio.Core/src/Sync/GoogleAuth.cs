using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using MailKit.Security;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Anmeldung bei Google. Sie läuft über OAuth 2.0 mit Proof Key for Code Exchange: IxneVio bekommt nie ein
/// Google-Passwort zu sehen.
///
/// Der Ablauf entspricht dem "native app"-Verfahren (RFC 8252):
/// <list type="number">
/// <item>Es wird ein zufälliger Einmal-Code (<c>code_verifier</c>) erzeugt und daraus per SHA256-Hash die
/// <c>code_challenge</c> abgeleitet.</item>
/// <item>Der Standardbrowser öffnet Googles Anmeldeseite. Dort bestätigt der Nutzer den Zugriff auf sein Postfach.</item>
/// <item>Google schickt den Browser mit dem (befristeten) Berechtigungscode auf eine <b>Loopback-Adresse</b> zurück,
/// dort wartet IxneVio gerade. Der Code wird entgegengenommen und eine Ergebnisseite angezeigt.</item>
/// <item>Mit dem Code und dem <c>code_verifier</c> werden ein Zugriffs- sowie ein dauerhaftes Aktualisierungstoken
/// geholt.</item>
/// </list>
///
/// Erfordert im Entwicklerprojekt (console.cloud.google.com):
/// <list type="bullet">
/// <item>Eine <b>OAuth-Client-ID</b> des Typs <c>Desktop-App</c>.</item>
/// <item>Die Bereiche <c>openid</c>, <c>email</c> und - sofern Google-Konferenzen erzeugt werden sollen -
/// <c>https://www.googleapis.com/auth/meetings.space.created</c>.</item>
/// </list>
/// Client-ID und Schlüssel können in den Konto-Einstellungen (je Konto) oder - nachrangig - in appsettings.json
/// (<c>Google:ClientId</c> / <c>Google:ClientSecret</c>) hinterlegt werden.
/// </summary>
public static class GoogleAuth
{
    public static IMailOAuthProvider Provider { get; } = new MailProvider();

    private sealed class MailProvider : IMailOAuthProvider
    {
        public string Name => "Google";

        /// <summary>
        /// Applies only when settings are present and the account is a Google mailbox set up for
        /// mail OAuth.
        /// </summary>
        public bool AppliesTo(MailAccount account, AppSettings? settings) => settings is not null && UsesMailOAuth(account);

        public string UserOf(MailAccount account) => AddressOf(account);

        public Task<string> GetAccessTokenAsync(MailAccount account, OAuthContext context, CancellationToken ct)
        {
            // Having a refresh token is not enough. The mail scope must also have been granted
            // during the last sign-in.
            if (!account.GoogleMailGranted)
            {
                throw new LoginRequiredException(L.T("Bitte bei Google anmelden ({0}), damit IxneVio auf das Postfach zugreifen darf.",
                    AddressOf(account)));
            }
            // Missing settings are replaced by defaults, so ClientOf falls through to the built-in
            // client.
            return GetTokenAsync(account, context.Settings ?? new AppSettings(), ct);
        }

        /// <summary>
        /// Dropping the cached token forces the next request to refresh it through the token
        /// endpoint.
        /// </summary>
        public void Invalidate(MailAccount account) => AccessTokens.TryRemove(account.Id, out _);

        public IReadOnlyList<string> Mechanisms { get; } = ["XOAUTH2", "OAUTHBEARER"];
    }

    /// <summary>Bereiche (Scopes) für das Konto: Anmeldung, E-Mail und die Google-Konferenzen.
    /// Für Google-Postfächer mit Mail-Anmeldung kommt <see cref="MailScope"/> hinzu.</summary>
    public static string[] ScopesFor(MailAccount account) =>
        UsesMailOAuth(account) ? [.. Scopes, MailScope] : Scopes;

    /// <summary>Ob das Konto ein Google-Postfach ist und die Anmeldung beim Google-eigenen Mail-Bereich nutzen soll.</summary>
    public static bool UsesMailOAuth(MailAccount account) => account.GoogleMailOAuth && IsGoogleAccount(account);

    /// <summary>Zugriff auf das Postfach über IMAP/SMTP (XOAUTH2/OAUTHBEARER).</summary>
    public const string MailScope = "https://mail.google.com/";

    public static readonly string[] Scopes =
    [
        "openid", "email", "https://www.googleapis.com/auth/meetings.space.created"
    ];

    private const string AuthorizeUrl = "https://accounts.google.com/o/oauth2/v2/auth";
    private const string TokenUrl = "https://oauth2.googleapis.com/token";
    private const string RevokeUrl = "https://oauth2.googleapis.com/revoke";

    /// <summary>OAuth-Client dieser Anwendung. Ist er <b>leer</b>, muss das Konto oder appsettings.json einen
    /// eigenen angeben.</summary>
    public const string BuiltInClientId = "";

    /// <summary>Begrenzt die Wartezeit auf die Antworten der Google-Dienste.</summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(2) };
    /// <remarks>Wird nicht im Quelltext hinterlegt, so erscheint der Client-Schlüssel in keiner ausgelieferten Datei.
    /// Er kommt aus dem Konto oder aus appsettings.json.</remarks>
    public const string BuiltInClientSecret = "";

    private static readonly ConcurrentDictionary<string, (string Token, DateTime ExpiresUtc)> AccessTokens = new();

    /// <summary>XOAUTH2-Mechanismus für das Konto (Adresse + Zugriffstoken).</summary>
    public static async Task<SaslMechanism> MailMechanismAsync(MailAccount account, AppSettings settings, CancellationToken ct)
    {
        if (!account.GoogleMailGranted)
        {
            throw new LoginRequiredException(L.T("Bitte bei Google anmelden ({0}), damit IxneVio auf das Postfach zugreifen darf.",
                AddressOf(account)));
        }
        string token = await GetTokenAsync(account, settings, ct).ConfigureAwait(false);
        return new SaslMechanismOAuth2(AddressOf(account), token);
    }

    /// <summary>Verwendet Client-Id und Schlüssel des Kontos, sonst die aus appsettings.json, zuletzt die eingebauten.</summary>
    public static (string Id, string Secret) ClientOf(MailAccount account, AppSettings settings)
    {
        // A client ID set on the account takes precedence over appsettings.json, and its secret
        // then comes only from the account too. Ids and secrets from the two sources are never
        // mixed.
        if (!string.IsNullOrWhiteSpace(account.GoogleClientId))
            return (account.GoogleClientId.Trim(),
                SecretProtector.Unprotect(account.GoogleProtectedClientSecret).Trim());
        // With no client in either place, the built-in values are returned. IsConfigured treats an
        // empty id or secret as not configured.
        if (string.IsNullOrWhiteSpace(settings.Google.ClientId))
            return ( BuiltInClientId, BuiltInClientSecret);
        return (settings.Google.ClientId.Trim(), settings.Google.ClientSecret.Trim());
    }

    /// <summary>Benennt, woher der verwendete Client stammt - für die Anzeige in den Einstellungen.</summary>
    public static string ClientSource(MailAccount account, AppSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(account.GoogleClientId))
            return L.T("Konto");
        if (string.IsNullOrWhiteSpace(settings.Google.ClientId))
            return BuiltInClientId.Length > 0 ? "Standard-App" : string.Empty;
        return "appsettings.json";
    }

    /// <summary>Ob die Anmeldung für das Konto gestartet werden kann.</summary>
    public static bool IsConfigured(MailAccount account, AppSettings settings)
    {
        var (id, secret) = ClientOf(account, settings);
        // Both the id and the secret must be non-empty before an interactive or web login may
        // start.
        return id.Length > 0 && secret.Length > 0;
    }

    public static string AddressOf(MailAccount account) =>
        account.GoogleEmail.Length > 0 ? account.GoogleEmail : account.EmailAddress;

    /// <summary>Ob das Konto (IMAP oder POP3) ein Google-Postfach ist: Adresse bei gmail.com oder googlemail.com,
    /// oder Posteingangs- bzw. SMTP-Server in einer dieser Domänen.</summary>
    public static bool IsGoogleAccount(MailAccount account)
    {
        if (account.Kind is not (AccountKind.Imap or AccountKind.Pop3))
            return false;

        int at = account.EmailAddress.LastIndexOf('@');
        // The domain is taken after the last '@'. An address without '@' gives an empty domain,
        // and only the server host names decide.
        string domain = at >= 0 ? account.EmailAddress[(at + 1)..].Trim() : string.Empty;
        return GoogleMailDomains.Any(d => d.Equals(domain, StringComparison.OrdinalIgnoreCase))
               || IsGoogleHost(account.IncomingHost)
               || IsGoogleHost(account.SmtpHost);
    }

    private static readonly string[] GoogleMailDomains = ["gmail.com", "googlemail.com"];

    /// <summary>
    /// Only subdomains count: "imap.gmail.com" matches, while "gmail.com" itself or "evilgmail.com"
    /// does not, because of the leading dot.
    /// </summary>
    private static bool IsGoogleHost(string host) =>
        GoogleMailDomains.Any(d => host.Trim().EndsWith("." + d, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Signed in means a non-empty refresh token is stored, whether or not mail access was granted.
    /// </summary>
    public static bool IsSignedIn(MailAccount account) =>
        SecretProtector.Unprotect(account.GoogleProtectedRefreshToken).Length > 0;

    /// <summary>Liefert ein gültiges Zugriffstoken; erneuert es notfalls über das Aktualisierungstoken.</summary>
    public static async Task<string> GetTokenAsync(MailAccount account, AppSettings settings, CancellationToken ct)
    {
        // A cached token is reused only while it has more than one minute left, so a token handed
        // to IMAP or SMTP does not expire mid-login. With the default 3600 seconds it is reused
        // for about 59 minutes after it was fetched.
        if (AccessTokens.TryGetValue(account.Id, out var cached) && cached.ExpiresUtc > DateTime.UtcNow.AddMinutes(1))
            return cached.Token;

        string refreshToken = SecretProtector.Unprotect(account.GoogleProtectedRefreshToken);
        if (refreshToken.Length == 0)
            throw new LoginRequiredException(L.T("Bitte bei Google anmelden ({0}).", AddressOf(account)));

        var (client, secret) = ClientOf(account, settings);
        using var response = await Http.PostAsync(TokenUrl, new FormUrlEncodedContent(
            new Dictionary<string, string>
            {
                ["client_id"] = client,
                ["client_secret"] = secret,
                ["refresh_token"] = refreshToken,
                ["grant_type"] = "refresh_token"
            }), ct).ConfigureAwait(false);

        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        if (!response.IsSuccessStatusCode)
        {
            string error = Str(document.RootElement, "error");
            // Both of these errors mean the refresh token can no longer be used, so the user is
            // asked to sign in again. Any other error is reported as a plain failure.
            if (error is "invalid_grant" or "unauthorized_client")
                throw new LoginRequiredException(L.T("Die Anmeldung bei Google ist abgelaufen ({0}).", AddressOf(account)));
            throw new InvalidOperationException($"Google-Anmeldung: {error} {Str(document.RootElement, "error_description")}".Trim());
        }
        return Remember(account, document.RootElement);
    }

    /// <summary>Führt die Anmeldung aus; das Anmeldefenster wird über <paramref name="openBrowser"/> angezeigt.</summary>
    public static async Task LoginInteractiveAsync(MailAccount account, AppSettings settings, Action<string> openBrowser,
        CancellationToken ct)
    {
        if (!IsConfigured(account, settings))
            throw new InvalidOperationException(L.T(
                "Für Google ist kein OAuth-Client hinterlegt. Bitte in den Kontoeinstellungen (Registerkarte „Google“) oder in appsettings.json (Google:ClientId, Google:ClientSecret) eintragen."));

        var (clientId, clientSecret) = ClientOf(account, settings);

        ct.ThrowIfCancellationRequested();
        // The login hint pre-selects the address: the previously signed-in Google address first,
        // otherwise the account address, but only for Google mailboxes.
        string hint = account.GoogleEmail.Length > 0 ? account.GoogleEmail
            : (IsGoogleAccount(account) ? account.EmailAddress : string.Empty);

        // Eigener (zufälliger) Berechtigungscode für den PKCE-Nachweis
        string verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        // The challenge is the S256 form: the base64url SHA-256 of the ASCII verifier text itself,
        // not of the random bytes behind it. BuildAuthorizeUrl declares code_challenge_method=S256
        // to match.
        string challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // Random state that the redirect must echo back. Answers carrying another state are
        // rejected further down, so a redirect not started by this login cannot finish it.
        string state = Base64Url(RandomNumberGenerator.GetBytes(16));

        // Lauscht nur, solange diese Methode läuft, und nur auf der Loopback-Adresse
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            string redirectUri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            string url = BuildAuthorizeUrl(account, clientId, redirectUri, challenge, state, hint);
            openBrowser(url);

            // Wartet nur einige Minuten auf die Antwort des Browsers; danach gilt die Anmeldung als abgelaufen.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The timeout is linked to the caller's token, so whichever fires first stops the
            // wait.
            timeout.CancelAfter(TimeSpan.FromMinutes(5));
            Dictionary<string, string> result;
            try
            {
                result = await ReceiveRedirectAsync(listener, timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                throw new OperationCanceledException(L.T(
                    "Die Anmeldung bei Google wurde nicht innerhalb von 5 Minuten abgeschlossen."));
            }
            if (result.TryGetValue("error", out string? error))
                throw new OperationCanceledException(error == "access_denied"
                    ? L.T("Die Anmeldung bei Google wurde abgebrochen.") : $"Google-Anmeldung: {error}");
            // The state is compared before the code is used, and a missing code is treated the
            // same as a wrong state.
            if (!result.TryGetValue("state", out string? returnedState) || returnedState != state
                || !result.TryGetValue("code", out string? code))
                throw new InvalidOperationException(L.T("Die Antwort der Google-Anmeldung ist ungültig."));

            await ExchangeCodeAsync(account, clientId, clientSecret, code, verifier, redirectUri, ct).ConfigureAwait(false);
        }
        finally
        {
            // The listener is stopped on every path: success, error, timeout and cancellation.
            // This frees the port.
            listener.Stop();
        }
    }

    private static string BuildAuthorizeUrl(MailAccount account, string clientId, string redirectUri, string challenge,
        string state, string hint) =>
        AuthorizeUrl + "?client_id=" + Uri.EscapeDataString(clientId)
        + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
        + "&response_type=code&scope=" + Uri.EscapeDataString(string.Join(' ', ScopesFor(account)))
        + "&code_challenge=" + challenge + "&code_challenge_method=S256"
        + "&state=" + state
        // offline = Aktualisierungstoken; consent erzwingt die Bestätigung, sonst gäbe es bei erneutem Anmelden keins
        + "&access_type=offline&prompt=" + Uri.EscapeDataString("consent select_account")
        + (hint.Length > 0 ? "&login_hint=" + Uri.EscapeDataString(hint) : string.Empty);

    private static async Task ExchangeCodeAsync(MailAccount account, string clientId, string clientSecret, string code,
        string verifier, string redirectUri, CancellationToken ct)
    {
        using var response = await Http.PostAsync(TokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_id"] = clientId,
            ["client_secret"] = clientSecret,
            ["code"] = code,
            ["code_verifier"] = verifier,
            ["grant_type"] = "authorization_code",
            ["redirect_uri"] = redirectUri
        }), ct).ConfigureAwait(false);

        using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(
                $"Google-Anmeldung: {Str(document.RootElement, "error")} {Str(document.RootElement, "error_description")}".Trim());

        string refreshToken = Str(document.RootElement, "refresh_token");
        // Without a refresh token the account could not renew access later, so a login that yields
        // none fails before anything is stored on the account.
        if (refreshToken.Length == 0)
            throw new InvalidOperationException(L.T(
                "Google hat kein Aktualisierungstoken geliefert. Bitte die Anmeldung wiederholen."));

        // Stored only after both the HTTP status and the refresh token have been checked. A failed
        // exchange leaves the previous sign-in untouched.
        account.GoogleProtectedRefreshToken = SecretProtector.Protect(refreshToken);
        // Becomes empty when the id_token is missing or unreadable. AddressOf then falls back to
        // the account's own address.
        account.GoogleEmail = EmailFromIdToken(Str(document.RootElement, "id_token"));
        // Der Postfachzugriff gilt nur als freigegeben, wenn der Mail-Bereich tatsächlich erteilt wurde.
        account.GoogleMailGranted = Str(document.RootElement, "scope").Split(' ').Contains(MailScope);
        Remember(account, document.RootElement);
    }

    /// <summary>Erzeugt die Anmeldeadresse für ein Rückruf-Verfahren außerhalb dieses Programms (z. B. aus einer
    /// Weboberfläche). Liefert über <paramref name="verifier"/> den Codeprüfschlüssel, der für
    /// <see cref="CompleteWebLoginAsync"/> aufzubewahren ist.</summary>
    public static string WebAuthorizeUrl(MailAccount account, AppSettings settings, string redirectUri, string state, out string verifier)
    {
        if (!IsConfigured(account, settings))
            throw new InvalidOperationException(L.T(
                "Für Google ist kein OAuth-Client hinterlegt. Bitte in den Kontoeinstellungen (Registerkarte „Google“) oder in appsettings.json (Google:ClientId, Google:ClientSecret) eintragen."));
        string clientId = ClientOf(account, settings).Id;
        // The verifier is returned to the caller, which must keep it until CompleteWebLoginAsync,
        // where it is sent with the code. The state check is left to the caller.
        verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        string challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        string hint = account.GoogleEmail.Length > 0 ? account.GoogleEmail
            : (IsGoogleAccount(account) ? account.EmailAddress : string.Empty);
        return BuildAuthorizeUrl(account, clientId, redirectUri, challenge, state, hint);
    }

    /// <summary>Schließt den mit <see cref="WebAuthorizeUrl"/> begonnenen Vorgang ab.</summary>
    public static Task CompleteWebLoginAsync(MailAccount account, AppSettings settings, string code, string verifier,
        string redirectUri, CancellationToken ct)
    {
        var (clientId, clientSecret) = ClientOf(account, settings);
        return ExchangeCodeAsync(account, clientId, clientSecret, code, verifier, redirectUri, ct);
    }

    /// <summary>Meldet das Konto ab und widerruft die Berechtigung bei Google.</summary>
    public static async Task LogoutAsync(MailAccount account)
    {
        // The local sign-in data is cleared before the network call, so the account counts as
        // signed out even if revoking at Google fails or nothing needs revoking.
        string refreshToken = SecretProtector.Unprotect(account.GoogleProtectedRefreshToken);
        account.GoogleProtectedRefreshToken = string.Empty;
        account.GoogleEmail = string.Empty;
        account.GoogleMailGranted = false;
        AccessTokens.TryRemove(account.Id, out _);

        if (refreshToken.Length == 0)
            return;
        try
        {
            using var _ = await Http.PostAsync(RevokeUrl, new FormUrlEncodedContent(
                new Dictionary<string, string> { ["token"] = refreshToken })).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            Services.Log.Error("Google abmelden", ex);
        }
    }

    /// <summary>Legt über die Google-Meet-Schnittstelle einen Besprechungsraum an und liefert seine Teilnahme-Adresse.
    /// Der Raum entsteht im Google-Konto des Nutzers.</summary>
    public static async Task<string> CreateMeetingAsync(MailAccount account, AppSettings settings, CancellationToken ct)
    {
        string token = await GetTokenAsync(account, settings, ct).ConfigureAwait(false);

        // Zugriffsart "OPEN", "TRUSTED" oder "RESTRICTED"; andere Werte werden nicht übergeben.
        var config = new JsonObject();
        // Compared after trimming and upper-casing, so "open" in the settings also works. Any
        // other value leaves the body as "{}", and the room is created with Google's default
        // access.
        string access = settings.Google.MeetAccessType.Trim().ToUpperInvariant();
        if (access is "OPEN" or "TRUSTED" or "RESTRICTED")
            config["config"] = new JsonObject { ["accessType"] = access };

        using var request = new HttpRequestMessage(HttpMethod.Post, "https://meet.googleapis.com/v2/spaces")
        {
            Content = new StringContent(config.ToJsonString(), Encoding.UTF8, "application/json")
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using HttpResponseMessage response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // On 401 the cached access token is dropped, so the next call fetches a fresh one through
        // the refresh token instead of reusing a rejected one.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            AccessTokens.TryRemove(account.Id, out _);
            throw new LoginRequiredException(L.T("Die Anmeldung bei Google ist abgelaufen ({0}).", AddressOf(account)));
        }

        // An empty body is parsed as an empty object, so the error branch can still report the
        // HTTP reason phrase.
        using var document = JsonDocument.Parse(body.Length > 0 ? body : "{}");
        if (!response.IsSuccessStatusCode)
        {
            string reason = document.RootElement.TryGetProperty("error", out var error) ? Str(error, "message") : string.Empty;
            throw new InvalidOperationException("Google Meet: " + (reason.Length > 0 ? reason : response.ReasonPhrase));
        }

        string uri = Str(document.RootElement, "meetingUri");
        if (uri.Length == 0)
            throw new InvalidOperationException(L.T("Google Meet hat keinen Besprechungslink geliefert."));
        return uri;
    }

    private static string Remember(MailAccount account, JsonElement tokenResponse)
    {
        string token = Str(tokenResponse, "access_token");
        // Falls back to 3600 seconds when expires_in is missing or not an integer. The expiry is
        // measured from the time the answer is processed, not from when it was requested.
        int expiresIn = tokenResponse.TryGetProperty("expires_in", out var e) && e.TryGetInt32(out int seconds) ? seconds : 3600;
        AccessTokens[account.Id] = (token, DateTime.UtcNow.AddSeconds(expiresIn));
        return token;
    }

    /// <summary>Wartet auf die Weiterleitung des Browsers und antwortet mit einer Ergebnisseite.</summary>
    internal static async Task<Dictionary<string, string>> ReceiveRedirectAsync(TcpListener listener, CancellationToken ct)
    {
        // Anfragen ohne Parameter werden mit 404 beantwortet; gewartet wird weiter auf die Weiterleitung.
        for (; ; )
        {
            using var client = await listener.AcceptTcpClientAsync(ct).ConfigureAwait(false);
            await using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII, false, 4096, leaveOpen: true);

            string? requestLine = await reader.ReadLineAsync(ct).ConfigureAwait(false);
            // Only the request line is read. For "GET /?code=x&state=y HTTP/1.1" the target is
            // "/?code=x&state=y". Headers and body are ignored.
            string[] parts = (requestLine ?? string.Empty).Split(' ');
            string target = parts.Length >= 2 ? parts[1] : string.Empty;
            int q = target.IndexOf('?');
            // Browsers may also request paths such as /favicon.ico. These get a 404, and the loop
            // keeps accepting until a request with a query arrives.
            if (q < 0)
            {
                await RespondAsync(stream, "404 Not Found", string.Empty, ct).ConfigureAwait(false);
                continue;
            }

            // Splits the query into key/value pairs. For a repeated key only its first occurrence
            // counts. A pair without '=' yields an empty value. '+' is turned into a space before
            // percent-decoding, as in form encoding.
            var query = target[(q + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).GroupBy(p => Uri.UnescapeDataString(p[0]))
                .ToDictionary(g => g.Key,
                    g => g.First().Length > 1 ? Uri.UnescapeDataString(g.First()[1].Replace('+', ' ')) : string.Empty);

            // Die Ergebnisseite wird immer angezeigt; so weiß der Nutzer, dass er zurück in IxneVio wechseln kann.
            bool success = query.ContainsKey("code");
            await RespondAsync(stream, "200 OK",
                "<html><head><meta charset='utf-8'></head><body style='font-family:Segoe UI,sans-serif'>"
                + (success
                    ? "<h2>Anmeldung erfolgreich</h2><p>Sie können dieses Fenster schließen und zu IxneVio zurückkehren.</p>"
                    : "<h2>Anmeldung abgebrochen</h2><p>Sie können dieses Fenster schließen.</p>")
                + "</body></html>", ct).ConfigureAwait(false);
            // The first request that has a query ends the wait, even one carrying only an error.
            // The caller decides what the parameters mean.
            return query;
        }
    }

    private static async Task RespondAsync(Stream stream, string status, string html, CancellationToken ct)
    {
        byte[] body = Encoding.UTF8.GetBytes(html);
        // Content-Length is the UTF-8 byte count of the body, not the character count.
        // "Connection: close" tells the browser to expect nothing further on this socket.
        byte[] head = Encoding.ASCII.GetBytes(L.T("HTTP/1.1 {0}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", status, body.Length));
        await stream.WriteAsync(head, ct).ConfigureAwait(false);
        await stream.WriteAsync(body, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    /// <summary>E-Mail aus dem (nicht geprüften) ID-Token; reicht hier, weil das Token unmittelbar von Google stammt.</summary>
    private static string EmailFromIdToken(string idToken)
    {
        string[] parts = idToken.Split('.');
        if (parts.Length < 2)
            return string.Empty;
        try
        {
            // Turns the base64url alphabet back into standard base64 so that
            // Convert.FromBase64String accepts it.
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            // Base64 padding that JWT segments leave out is restored before decoding. A
            // 10-character segment gets 2 '=' signs (10 % 4 = 2, (4 - 2) % 4 = 2), and a
            // 12-character one gets none ((4 - 0) % 4 = 0).
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var document = JsonDocument.Parse(Convert.FromBase64String(payload));
            return Str(document.RootElement, "email");
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Base64url without padding, as PKCE and state values need. 32 random bytes become 44 base64
    /// characters with one '=', so 43 characters remain; 16 bytes become 22.
    /// </summary>
    private static string Base64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// Returns an empty string for anything that is not a string property of an object, including
    /// numbers, null and missing names.
    /// </summary>
    private static string Str(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? string.Empty : string.Empty;
}
