/*
 * Wraps Microsoft Graph v1.0 HTTP calls. Every authorised request goes through SendRawAsync, which
 * builds a fresh request per attempt, adds a bearer token and Prefer headers, retries throttling
 * and gateway errors, and turns 401 into LoginRequiredException. The public methods then call
 * EnsureSuccessAsync, which raises GraphException with Graph's error message, and read the body as
 * JSON, as bytes or not at all. GetAllAsync follows @odata.nextLink page by page. UploadChunkAsync
 * sends one byte range straight to an upload URL.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using L = WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Minimaler Graph-v1.0-Client: Bearer-Token aus dem aktivierten Konto-
/// Anbieter, 429/5xx-Retry mit Retry-After/Backoff und Paging über
/// @odata.nextLink. Immutable-IDs werden angefordert, damit Beziehungen
/// dauerhaft bleiben.
/// </summary>
public sealed class GraphHttp
{
    public const string Root = "https://graph.microsoft.com/v1.0";
    /// <summary>
    /// Called before every attempt with the request's absolute path, so each retry asks for a token
    /// again.
    /// </summary>
    private readonly Func<string, CancellationToken, Task<string?>> _token;
    /// <summary>
    /// One client is shared by all instances; the five-minute timeout applies to each single send,
    /// not to the whole retry loop.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(5) };

    public GraphHttp(Func<CancellationToken, Task<string?>> token)
    {
        // Adapts a provider that does not need the path by ignoring that argument.
        _token = (_, ct) => token(ct);
    }

    /// <summary>Der angefragte Pfad wird an den Token-Anbieter
    /// weitergereicht.</summary>
    public GraphHttp(Func<string, CancellationToken, Task<string?>> token)
    {
        _token = token;
    }

    /// <summary>Arbeitet mit relativen Pfaden ("/me/...") und absoluten
    /// Graph-URLs (nextLink) gleichermaßen.</summary>
    private static string Url(string pathOrUrl) =>
        pathOrUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? pathOrUrl
            : Root + pathOrUrl;

    /// <summary>
    /// Takes a factory because a request message that has been sent cannot be sent again, so each
    /// attempt builds a new one. The caller owns and disposes the returned response.
    /// </summary>
    private async Task<HttpResponseMessage> SendRawAsync(Func<HttpRequestMessage> create, CancellationToken ct)
    {
        for (var attempt = 0; ; attempt++)
        {
            using var request = create();
            request.Headers.Authorization = new AuthenticationHeaderValue(
                "Bearer", await _token(request.RequestUri?.AbsolutePath ?? string.Empty, ct).ConfigureAwait(false));
            // Immutable-IDs; Termine in UTC, Mail-Bodies als HTML.
            request.Headers.TryAddWithoutValidation(
                L.T("Prefer"), L.T("IdType=\"ImmutableId\""));
            request.Headers.TryAddWithoutValidation(
                L.T("Prefer"), "outlook.timezone=\"UTC\"");
            request.Headers.TryAddWithoutValidation(
                L.T("Prefer"), "outlook.body-content-type=\"html\"");
            // Seitengröße 200.
            request.Headers.TryAddWithoutValidation(
                L.T("Prefer"), "odata.maxpagesize=200");
            var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
            // Allows at most five retries and six sends; a sixth 429, 503 or 504 is returned as
            // is, and the caller's success check then throws.
            if ((response.StatusCode == HttpStatusCode.TooManyRequests ||
                 response.StatusCode == HttpStatusCode.ServiceUnavailable ||
                 response.StatusCode == HttpStatusCode.GatewayTimeout) && attempt < 5)
            {
                // Retry-After wins. Otherwise the wait doubles from two seconds, so attempts 0 to
                // 4 wait 2, 4, 8, 16 and 32 seconds.
                var wait = response.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(Math.Pow(2, attempt + 1));
                response.Dispose();
                await Task.Delay(wait, ct).ConfigureAwait(false);
                continue;
            }
            // A 401 is not retried with a new token; it ends the call at once.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                throw new LoginRequiredException(L.T("Microsoft 365 hat die Anmeldung abgelehnt."), null);
            }
            return response;
        }
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode) return;
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        var message = body;
        try
        {
            using var doc = JsonDocument.Parse(body);
            // A body like {"error":{"message":"x"}} yields "x". Any parse error or missing
            // property keeps the raw body as the message.
            message = doc.RootElement.GetProperty("error").GetProperty("message").GetString() ?? body;
        }
        catch { /* kein JSON-Fehlerkörper */ }
        throw new GraphException(response.StatusCode, message);
    }

    public async Task<JsonDocument> GetAsync(string pathOrUrl, CancellationToken ct)
    {
        using var response = await SendRawAsync(() => new HttpRequestMessage(HttpMethod.Get, Url(pathOrUrl)), ct).ConfigureAwait(false);
        await EnsureSuccessAsync(response, ct).ConfigureAwait(false);
        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        return await JsonDocument.ParseAsync(stream, cancellationToken: ct).ConfigureAwait(false);
    }

    public async Task<byte[]> GetBytesAsync(string pathOrUrl, CancellationToken ct)
    {
        using var response = await SendRawAsync(() => new HttpRequestMessage(HttpMethod.Get, Url(pathOrUrl)), ct).ConfigureAwait(false);
        await EnsureSuccessAsync(response, ct).ConfigureAwait(false);
        return await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
    }

    public async Task<List<JsonElement>> GetAllAsync(string pathOrUrl, CancellationToken ct, int maxItems = 100_000)
    {
        var result = new List<JsonElement>();
        string? next = pathOrUrl;
        // The limit is checked only before a page is fetched, so the result can exceed maxItems by
        // up to one page.
        while (next != null && result.Count < maxItems)
        {
            using var page = await GetAsync(next, ct).ConfigureAwait(false);
            if (page.RootElement.TryGetProperty("value", out var values))
                result.AddRange(values.EnumerateArray().Select(e => e.Clone()));
            next = page.RootElement.TryGetProperty("@odata.nextLink", out var l) ? l.GetString() : null;
        }
        return result;
    }

    /// <summary>JSON-Body-Anfrage; 204 liefert null.</summary>
    public async Task<JsonDocument?> SendAsync(HttpMethod method, string pathOrUrl, JsonNode? body = null, CancellationToken ct = default)
    {
        using var response = await SendRawAsync(() =>
        {
            var r = new HttpRequestMessage(method, Url(pathOrUrl));
            if (body != null)
                r.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            return r;
        }, ct).ConfigureAwait(false);
        // DELETE auf schon gelöschtes Element ist desired-state erreicht.
        if (response.StatusCode == HttpStatusCode.NotFound && method == HttpMethod.Delete)
            return null;
        await EnsureSuccessAsync(response, ct).ConfigureAwait(false);
        // ContentLength can be null when the length is unknown. The body is then read, and an
        // empty or whitespace body also returns null.
        if (response.Content.Headers.ContentLength == 0 ||
            response.StatusCode == HttpStatusCode.NoContent)
            return null;
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(text) ? null : JsonDocument.Parse(text);
    }

    /// <summary>Rohe MIME-Nachricht versenden (sendMail mit MIME-Body).</summary>
    /// <param name="root">"/me" für das eigene Konto, sonst
    /// "/users/{id}" (delegierter Versand).</param>
    public async Task SendMimeAsync(byte[] mime, CancellationToken ct, string root = "/me")
    {
        using var response = await SendRawAsync(() =>
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url(root + "/sendMail"));
            request.Content = new StringContent(
                Convert.ToBase64String(mime), Encoding.ASCII, "text/plain");
            return request;
        }, ct).ConfigureAwait(false);
        await EnsureSuccessAsync(response, ct).ConfigureAwait(false);
    }

    /// <summary>Ein Upload-Session-Fragment (ohne Auth, die URL trägt).</summary>
    public static async Task UploadChunkAsync(string uploadUrl, byte[] data, int offset, int count, CancellationToken ct)
    {
        // Sent without SendRawAsync, so there is no Authorization header, no Prefer header and no
        // retry; a throttled chunk throws GraphException at once.
        using var request = new HttpRequestMessage(HttpMethod.Put, uploadUrl);
        request.Content = new ByteArrayContent(data, offset, count);
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        // The range end is inclusive and the total is the array length, so data must hold the
        // whole upload. For example, offset 0 and count 320 on a 1000-byte array send bytes
        // 0-319/1000.
        request.Content.Headers.ContentRange = new ContentRangeHeaderValue(
            offset, offset + count - 1, data.Length);
        using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        await EnsureSuccessAsync(response, ct).ConfigureAwait(false);
    }
}

public sealed class GraphException : Exception
{
    /// <summary>
    /// A 404 gives a message starting with "Microsoft 365 (404): ", and Status keeps the enum value
    /// for callers.
    /// </summary>
    public GraphException(HttpStatusCode status, string message) : base($"Microsoft 365 ({(int)status}): {message}") { Status = status; }
    public HttpStatusCode Status { get; }
}
