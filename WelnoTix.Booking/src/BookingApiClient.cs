/*
 * Wraps the booking server's HTTP endpoints in typed async methods that share one HttpClient. Each
 * method builds a relative URL with escaped path and query values and sends it. Non-success
 * answers go through EnsureAsync, which turns them into a BookingApiException. Successful bodies
 * are read by ReadAsync with the shared JSON options. Page-scoped calls go through Request, which
 * attaches the page token as a Bearer header, while registration, slug suggestions and access
 * requests send no token.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelnoTix.Booking;

/// <summary>
/// Client for the booking API.
/// A request that fails with a non-2xx answer is a BookingApiException.
/// </summary>
public sealed class BookingApiClient : IDisposable
{
    /// <summary>The single well-known server.</summary>
    public const string DefaultServerUrl = "https://appointments.example";

    /// <summary>
    /// Web defaults mean camelCase names on write and case-insensitive matching on read, used for
    /// request bodies and responses alike.
    /// </summary>
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    readonly HttpClient _http;

    public BookingApiClient(string? serverUrl, TimeSpan? timeout = null)
    {
        // No address given (or empty) -> the well-known server.
        var baseUrl = string.IsNullOrWhiteSpace(serverUrl) ? DefaultServerUrl : serverUrl.Trim();
        _http = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"), Timeout = timeout ?? TimeSpan.FromSeconds(30) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("WelnoTix.Booking.Client/1.0");

        // The invariant culture has an empty name, so in that case no Accept-Language header is
        // added.
        if (CultureInfo.CurrentUICulture.Name.Length > 0)
            _http.DefaultRequestHeaders.AcceptLanguage.ParseAdd(CultureInfo.CurrentUICulture.Name);
    }

    /// <summary>Create a booking page.</summary>
    public async Task<RegisterPageResponse> RegisterAsync(RegisterPageRequest request, CancellationToken ct = default)
    {
        // Registration sends no token, and its body is serialized from the declared
        // RegisterPageRequest type.
        using var response = await _http.PostAsJsonAsync("api/pages", request, Json, ct).ConfigureAwait(false);
        return await ReadAsync<RegisterPageResponse>(response, ct).ConfigureAwait(false);
    }

    public async Task<List<SlugSuggestion>> GetSlugSuggestionsAsync(string name, string email, CancellationToken ct = default)
    {
        // Both query values are escaped, so an "&" or "+" inside a name or email stays within its
        // own parameter.
        using var response = await _http.GetAsync(
            "api/slugs?name=" + Uri.EscapeDataString(name) + "&email=" + Uri.EscapeDataString(email), ct).ConfigureAwait(false);
        // Only the Suggestions list of the wrapper object is returned to the caller.
        return (await ReadAsync<SlugSuggestions>(response, ct).ConfigureAwait(false)).Suggestions;
    }

    public async Task<AccessRequestResult> RequestAccessAsync(AccessRequest request, CancellationToken ct = default)
    {
        using var response = await _http.PostAsJsonAsync("api/access-requests", request, Json, ct).ConfigureAwait(false);
        return await ReadAsync<AccessRequestResult>(response, ct).ConfigureAwait(false);
    }

    public async Task UpdateSettingsAsync(string slug, string token, BookingPageSettings settings, CancellationToken ct = default)
    {
        // Escaping the slug keeps a "/" in it from adding path segments.
        using var request = Request(HttpMethod.Put, "api/pages/" + Uri.EscapeDataString(slug), token, settings);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        await EnsureAsync(response, ct).ConfigureAwait(false);
    }

    public async Task UploadBusyAsync(string slug, string token, BusyUpload busy, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Put, "api/pages/" + Uri.EscapeDataString(slug) + "/busy", token, busy);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        await EnsureAsync(response, ct).ConfigureAwait(false);
    }

    public async Task<List<BookingRequestInfo>> GetRequestsAsync(string slug, string token, DateTime? changedSinceUtc, CancellationToken ct = default)
    {
        var url = "api/pages/" + Uri.EscapeDataString(slug) + "/requests";
        // When no timestamp is given, the query is omitted and the server decides what to return.
        // A value whose Kind is Unspecified is treated as local by ToUniversalTime before being
        // sent.
        if (changedSinceUtc is { } since)
            url += "?since=" + Uri.EscapeDataString(since.ToUniversalTime().ToString("o"));
        using var request = Request(HttpMethod.Get, url, token);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        return await ReadAsync<List<BookingRequestInfo>>(response, ct).ConfigureAwait(false);
    }

    public async Task MarkEnteredAsync(string slug, string token, string requestId, string eventId, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Post,
            $"api/pages/{Uri.EscapeDataString(slug)}/requests/{Uri.EscapeDataString(requestId)}/entered",
            token, new BookingEntered { EventId = eventId });
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        await EnsureAsync(response, ct).ConfigureAwait(false);
    }

    public async Task<BookingRequestInfo> DecideAsync(string slug, string token, string requestId, BookingDecision decision, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Post,
            $"api/pages/{Uri.EscapeDataString(slug)}/requests/{Uri.EscapeDataString(requestId)}/decision", token, decision);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        // The server answers with the updated request, which is returned as read.
        return await ReadAsync<BookingRequestInfo>(response, ct).ConfigureAwait(false);
    }

    public async Task<ProposalLinks> UploadProposalAsync(string slug, string token, string proposalId, ProposalUpload proposal, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Put,
            "api/pages/" + Uri.EscapeDataString(slug) + "/proposals/" + Uri.EscapeDataString(proposalId), token, proposal);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        return await ReadAsync<ProposalLinks>(response, ct).ConfigureAwait(false);
    }

    public async Task ActivateProposalAsync(string slug, string token, string proposalId, ProposalActivation activation, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Post,
            $"api/pages/{Uri.EscapeDataString(slug)}/proposals/{Uri.EscapeDataString(proposalId)}/activate", token, activation);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        await EnsureAsync(response, ct).ConfigureAwait(false);
    }

    public async Task<List<ProposalInfo>> GetProposalsAsync(string slug, string token, DateTime? changedSinceUtc, CancellationToken ct = default)
    {
        // The since parameter is built exactly as in GetRequestsAsync.
        var url = "api/pages/" + Uri.EscapeDataString(slug) + "/proposals";
        if (changedSinceUtc is { } since)
            url += "?since=" + Uri.EscapeDataString(since.ToUniversalTime().ToString("o"));
        using var request = Request(HttpMethod.Get, url, token);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        return await ReadAsync<List<ProposalInfo>>(response, ct).ConfigureAwait(false);
    }

    public async Task<ProposalInfo> DecideProposalAsync(string slug, string token, string proposalId, ProposalDecision decision, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Post,
            $"api/pages/{Uri.EscapeDataString(slug)}/proposals/{Uri.EscapeDataString(proposalId)}/decision", token, decision);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        return await ReadAsync<ProposalInfo>(response, ct).ConfigureAwait(false);
    }

    public async Task<ProposalInfo> RemoveProposalSlotAsync(string slug, string token, string proposalId, int index, CancellationToken ct = default)
    {
        using var request = Request(HttpMethod.Delete,
            $"api/pages/{Uri.EscapeDataString(slug)}/proposals/{Uri.EscapeDataString(proposalId)}/slots/{index}", token);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        return await ReadAsync<ProposalInfo>(response, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The caller owns and disposes the returned message. The body is serialized by its runtime
    /// type rather than as object, so all of its properties are written. A null body sends no
    /// content.
    /// </summary>
    static HttpRequestMessage Request(HttpMethod method, string url, string token, object? body = null)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        return request;
    }

    static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        // The status is checked first, so an error body is never deserialized as T.
        await EnsureAsync(response, ct).ConfigureAwait(false);
        // A JSON body of literal null deserializes to null and is reported as a
        // BookingApiException carrying the success status.
        return await response.Content.ReadFromJsonAsync<T>(Json, ct).ConfigureAwait(false)
               ?? throw new BookingApiException("Leere Antwort des Servers.", response.StatusCode);
    }

    static async Task EnsureAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode)
            return;

        // The error body may carry "code" and either "error" or "detail", and "error" wins when
        // both are present.
        string? message = null;
        var code = string.Empty;
        try
        {
            using var error = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            if (error.RootElement.TryGetProperty("code", out var c))
                code = c.GetString() ?? string.Empty;
            if (error.RootElement.TryGetProperty("error", out var e))
                message = e.GetString();
            else if (error.RootElement.TryGetProperty("detail", out var d))
                message = d.GetString();
        }
        catch (JsonException) { }

        // The fallback text is picked by status. For example, a 500 answer yields "…mit 500
        // Internal Server Error geantwortet."
        message ??= response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => "Der Zugangsschlüssel der Buchungsseite ist ungültig. Bitte die Seite neu verbinden.",
            HttpStatusCode.NotFound => "Die Buchungsseite gibt es nicht (mehr).",
            HttpStatusCode.TooManyRequests => "Zu viele Anfragen – bitte später noch einmal versuchen.",
            _ => $"Der Terminserver hat mit {(int)response.StatusCode} {response.ReasonPhrase} geantwortet."
        };

        // Code stays empty when the error body has no "code" property.
        throw new BookingApiException(message, response.StatusCode, code);
    }

    /// <summary>
    /// Disposing the client releases the shared HttpClient, so no call may follow.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
