using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using DnsClient;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Sync.Jmap;

/// <summary>
/// HTTP-Zugriff auf einen JMAP-Server (RFC 8620/8621) — bewusst nur so viel
/// JMAP, wie E-Mail braucht: Sitzung entdecken, <c>Email/query</c>,
/// <c>Email/get</c> und die Blob-Endpunkte.
/// </summary>
/// <remarks>
/// Die Anmeldung kommt als fertiger <see cref="AuthenticationHeaderValue"/>
/// von außen — je Konto ein einfaches <see cref="BasicOf"/> oder ein
/// Bearer-Token. Server-Zertifikate werden nur dann ungeprüft angenommen,
/// wenn das Konto es erlaubt (<see cref="MailAccount.AcceptAllCertificates"/>).
/// </remarks>
public sealed class JmapClient : IDisposable
{
    public const string Core = "urn:ietf:params:jmap:core";
    public const string Mail = "urn:ietf:params:jmap:mail";
    public const string Submission = "urn:ietf:params:jmap:submission";

    // Die Fähigkeiten, die jede Anfrage unter "using" angibt.
    private static readonly string[] Using = [Core, Mail, Submission];

    private readonly HttpClient _http;
    private readonly Func<CancellationToken, Task<AuthenticationHeaderValue>> _authorization;
    private readonly Action? _invalidate;
    private JmapSession? _session;

    /// <summary>Konto mit Kennwort (Basic-Anmeldung).</summary>
    public JmapClient(MailAccount account, string password)
        : this(account, BasicOf(account, password), null, null) { }

    /// <summary>
    /// Konto mit frischem Token je Aufruf.
    /// </summary>
    public JmapClient(MailAccount account, Func<CancellationToken, Task<string>> token,
        Action? invalidate, HttpMessageHandler? handler = null)
        : this(account, async ct =>
        {
            // Die Wiederholung nach 401 zieht einen frischen Token hierher.
            var t = await token(ct).ConfigureAwait(false);
            return new AuthenticationHeaderValue("Bearer", t);
        }, invalidate, handler)
    {
    }

    private JmapClient(MailAccount account,
        Func<CancellationToken, Task<AuthenticationHeaderValue>> authorization,
        Action? invalidate, HttpMessageHandler? handler)
    {
        SessionUrl = SessionUrlOf(account.IncomingHost);
        _authorization = authorization;
        _invalidate = invalidate;
        if (handler == null)
        {
            var prüfen = new HttpClientHandler // Cookie-los, Umleitungen von Hand
            {
                AllowAutoRedirect = false,
                UseCookies = false,
            };
            if (account.AcceptAllCertificates)
            {
                prüfen.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
            }
            handler = prüfen;
        }
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
    }

    /// <summary>
    /// Baut den Client passend zur Anmeldeart des Kontos: Kennwort oder
    /// Harbor-Token.
    /// </summary>
    public static JmapClient For(MailAccount account, string password,
        OAuthContext? context)
    {
        if (!HarborAuth.UsesHarbor(account))
            return new JmapClient(account, password);
        var ctx = context ?? new OAuthContext();
        return new JmapClient(account, ct => HarborAuth.GetAccessTokenAsync(account, ctx, ct),
            () => HarborAuth.Invalidate(account), null);
    }

    private static Func<CancellationToken, Task<AuthenticationHeaderValue>> BasicOf(
        MailAccount account, string password)
    {
        // Anmeldename ist der Benutzername, ohne ihn die Mailadresse.
        var name = account.UserName.Length > 0 ? account.UserName : account.EmailAddress;
        var header = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{name}:{password}")));
        return _ => Task.FromResult(header);
    }

    /// <summary>
    /// Token-getragenes Konto — die Wiederholung nach einem 401 zieht einen
    /// frischen Token, nicht den abgelaufenen aus dem Zwischenspeicher.
    /// </summary>
    public bool UsesToken => _invalidate != null;
    public Uri SessionUrl { get; }

    /// <summary>
    /// Sitzungsadresse aus dem Eingangsserver — der DNS-Name reicht oft: einer
    /// ohne Schema ist https, ein Pfad wird übernommen, sonst der
    /// <c>.well-known</c>-Vorschlag.
    /// </summary>
    public static Uri SessionUrlOf(string text)
    {
        text = text.Trim();
        if (!text.Contains("://"))
            text = "https://" + text;
        var uri = new Uri(text);
        return string.IsNullOrEmpty(uri.AbsolutePath) || uri.AbsolutePath == "/"
            ? new Uri(uri, "/.well-known/jmap")
            : uri;
    }

    /// <summary>
    /// Die Sitzung — Adressen und Fähigkeiten des Servers. Erst GET auf die
    /// Sitzungsadresse: <c>downloadUrl</c>, <c>uploadUrl</c> und
    /// <c>eventSourceUrl</c> sind URI-Vorlagen mit Platzhaltern, die an den
    /// Anfragen ersetzt werden.
    /// </summary>
    public async Task<JmapSession> SessionAsync(CancellationToken ct)
    {
        if (_session != null)
            return _session;
        using var response = await GetAsync(SessionUrl, ct).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new JmapException(L.T("Der Server antwortet an {0} mit {1} {2}.",
                response.RequestMessage?.RequestUri?.ToString() ?? SessionUrl.ToString(),
                (int)response.StatusCode, response.ReasonPhrase ?? string.Empty));
        _session = ParseSession(text, response.RequestMessage?.RequestUri ?? SessionUrl);
        return _session;
    }

    public static JmapSession ParseSession(string json, Uri baseUri)
    {
        JsonNode? root;
        try
        {
            root = JsonNode.Parse(json);
        }
        catch (JsonException)
        {
            throw new JmapException(
                L.T("Der Server liefert unter dieser Adresse keine JMAP-Sitzung."));
        }
        var api = (string?)root?["apiUrl"];
        var account = (string?)root?["primaryAccounts"]?[Mail];
        if (string.IsNullOrEmpty(api))
            throw new JmapException(
                L.T("Der Server liefert unter dieser Adresse keine JMAP-Sitzung."));
        if (string.IsNullOrEmpty(account))
            throw new JmapException(L.T("Der Server bietet kein JMAP für E-Mail an."));
        // Serverangaben ohne Schema gelten relativ zur Adresse, unter der die
        // Sitzung geliefert wurde.
        string Absolut(string? url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;
            return url.Contains("://") ? url : new Uri(baseUri, url).ToString();
        }
        var core = root!["capabilities"]?[Core];
        return new JmapSession
        {
            ApiUrl = Absolut(api),
            DownloadUrl = Absolut((string?)root["downloadUrl"]),
            UploadUrl = Absolut((string?)root["uploadUrl"]),
            EventSourceUrl = Absolut((string?)root["eventSourceUrl"]),
            AccountId = account,
            CanSubmit = root["capabilities"]?[Submission] != null,
            MaxObjectsInGet = Math.Clamp((int?)core?["maxObjectsInGet"] ?? 500, 1, 1000),
            MaxObjectsInSet = Math.Clamp((int?)core?["maxObjectsInSet"] ?? 500, 1, 1000),
            MaxCallsInRequest = Math.Max(1, (int?)core?["maxCallsInRequest"] ?? 16),
        };
    }

    /// <summary>
    /// Ein JMAP-Aufruf; eine Antwort mit <c>"type":"error"</c> statt des
    /// erwarteten Namens wird zur Ausnahme.
    /// </summary>
    public async Task<JsonObject> CallAsync(string method, JsonObject args,
        CancellationToken ct)
        => (await CallAsync([(method, args)], ct).ConfigureAwait(false))[0];

    /// <summary>Mehrere Aufrufe in einer Anfrage, Antworten in der Reihenfolge der Aufrufe.</summary>
    public async Task<List<JsonObject>> CallAsync(
        IReadOnlyList<(string Method, JsonObject Args)> calls, CancellationToken ct)
    {
        var session = await SessionAsync(ct).ConfigureAwait(false);
        var methodCalls = new JsonArray();
        for (var i = 0; i < calls.Count; i++)
        {
            var (method, args) = calls[i];
            if (!args.ContainsKey("accountId"))
                args["accountId"] = session.AccountId; // je Aufruf überschreibbar
            methodCalls.Add(new JsonArray(method, args, "c" + i));
        }
        var body = new JsonObject
        {
            ["using"] = new JsonArray(Using.Select(u => (JsonNode?)u).ToArray()),
            ["methodCalls"] = methodCalls,
        };
        using var request = new HttpRequestMessage(HttpMethod.Post, session.ApiUrl)
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
        using var response = await SendAsync(request, ct).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new JmapException(ProblemOf(text)
                ?? L.T("Der Server antwortet mit {0} {1}.",
                    (int)response.StatusCode, response.ReasonPhrase ?? string.Empty));
        var responses = JsonNode.Parse(text)?["methodResponses"]?.AsArray()
            ?? throw new JmapException(L.T("Ungültige Antwort des Servers."));
        var results = new JsonObject?[calls.Count];
        foreach (var entry in responses.OfType<JsonArray>())
        {
            var name = (string?)entry[0];
            var tag = (string?)entry[2] ?? string.Empty;
            if (!tag.StartsWith('c') || !int.TryParse(tag[1..], out var index)
                || index < 0 || index >= calls.Count || entry[1] is not JsonObject result)
                continue;
            if (name == "error") // method-level Fehler (RFC 8620 §3.6.2)
            {
                var type = (string?)result["type"] ?? string.Empty;
                var description = (string?)result["description"];
                throw new JmapException(L.T("{0}: {1}", calls[index].Method,
                    description?.Length > 0 ? type + " (" + description + ")" : type),
                    type);
            }
            results[index] ??= result;
        }
        return results.Select((r, i) => r
            ?? throw new JmapException(L.T("Keine Antwort auf {0}.", calls[i].Method))).ToList();
    }

    /// <summary>
    /// Rückbezug auf einen früheren Aufruf in derselben Anfrage (RFC 8620 §3.7).
    /// <paramref name="path"/> ist der JSON-Zeiger der Fundstelle.
    /// </summary>
    public static JsonObject Ref(int call, string method, string path) => new()
    {
        ["resultOf"] = "c" + call,
        ["name"] = method,
        ["path"] = path,
    };

    private static string? ProblemOf(string text)
    {
        try
        {
            var node = JsonNode.Parse(text);
            var detail = (string?)node?["detail"] ?? (string?)node?["title"];
            return detail?.Length > 0 ? detail : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Lädt Rohdaten hoch — damit der Server sie als <c>blobId</c> annimmt.</summary>
    public async Task<string> UploadAsync(byte[] data, CancellationToken ct)
    {
        var session = await SessionAsync(ct).ConfigureAwait(false);
        var url = session.UploadUrl.Replace("{accountId}", Uri.EscapeDataString(session.AccountId));
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new ByteArrayContent(data),
        };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("message/rfc822");
        using var response = await SendAsync(request, ct).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new JmapException(ProblemOf(text)
                ?? L.T("Hochladen fehlgeschlagen: {0} {1}.",
                    (int)response.StatusCode, response.ReasonPhrase ?? string.Empty));
        return (string?)JsonNode.Parse(text)?["blobId"]
            ?? throw new JmapException(L.T("Ungültige Antwort des Servers."));
    }

    /// <summary>Holt die Rohdaten eines Blobs über dessen von der Sitzung gelieferte Vorlage ab.</summary>
    public async Task<byte[]> DownloadAsync(string blobId, string name, string type,
        CancellationToken ct)
    {
        var session = await SessionAsync(ct).ConfigureAwait(false);
        var url = session.DownloadUrl
            .Replace("{accountId}", Uri.EscapeDataString(session.AccountId))
            .Replace("{blobId}", Uri.EscapeDataString(blobId))
            .Replace("{name}", Uri.EscapeDataString(name))
            .Replace("{type}", Uri.EscapeDataString(type));
        using var response = await GetAsync(new Uri(url), ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new JmapException(L.T("Herunterladen fehlgeschlagen: {0} {1}.",
                (int)response.StatusCode, response.ReasonPhrase ?? string.Empty));
        return await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Wartet über den Push-Kanal des Servers auf eine Zustandsänderung
    /// (<c>Email</c>, <c>Mailbox</c>), die <paramref name="relevant"/> als
    /// wichtig erkennt. Der Auslöser gilt als Hinweis, nicht als gesicherte Änderung.
    /// </summary>
    public async Task<bool> WaitForChangeAsync(
        Func<IReadOnlyDictionary<string, string>, bool> relevant, CancellationToken ct)
    {
        var session = await SessionAsync(ct).ConfigureAwait(false);
        if (session.EventSourceUrl.Length == 0)
            return false; // ohne Push-Kanal: nur der Takt wacht
        var url = session.EventSourceUrl
            .Replace("{types}", "Email,Mailbox")
            .Replace("{closeafter}", "no")
            .Replace("{ping}", "60");
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
        request.Headers.Authorization = await _authorization(ct).ConfigureAwait(false);
        using var response = await _http.SendAsync(request,
            HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            if (UsesToken)
                _invalidate!();
            else
                throw new LoginRequiredException(
                    L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
            return false;
        }
        if (!response.IsSuccessStatusCode)
            return false;
        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        string? type = string.Empty;
        while (true)
        {
            using var pulse = CancellationTokenSource.CreateLinkedTokenSource(ct);
            pulse.CancelAfter(TimeSpan.FromMinutes(3));
            string? line;
            try
            {
                line = await reader.ReadLineAsync(pulse.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                return false; // Schweigen: der Aufrufer holt ab und öffnet neu
            }
            if (line == null)
                return false; // Server hat geschlossen
            if (line.StartsWith("event:", StringComparison.Ordinal))
                type = line[6..].Trim();
            else if (line.StartsWith("data:", StringComparison.Ordinal))
            {
                if (type == "state" && relevant(StatesOf(line[5..], session.AccountId)))
                    return true;
            }
            else if (line.Length == 0)
                type = string.Empty; // Ereignisende
        }
    }

    /// <summary>Die Zustände je Art aus dem <c>changed</c>-Feld eines Ereignisses für das Konto.</summary>
    public static IReadOnlyDictionary<string, string> StatesOf(string json, string accountId)
    {
        try
        {
            return JsonNode.Parse(json)?["changed"]?[accountId] is JsonObject states
                ? states.Where(s => (string?)s.Value != null)
                    .ToDictionary(s => s.Key, s => (string)s.Value!)
                : new Dictionary<string, string>();
        }
        catch (JsonException)
        {
            return new Dictionary<string, string>();
        }
    }

    private Task<HttpResponseMessage> GetAsync(Uri url, CancellationToken ct)
        => SendAsync(new HttpRequestMessage(HttpMethod.Get, url), ct);

    /// <summary>
    /// Sendet mit Anmeldung und folgt Umleitungen von Hand (höchstens fünf,
    /// nie von https auf http). Die Anmeldung wird bei jedem Schritt neu gesetzt.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken ct)
    {
        var retried = false;
        for (var hop = 0; ; hop++)
        {
            request.Headers.Authorization = await _authorization(ct).ConfigureAwait(false);
            var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                // Zugriffstoken laufen in der Praxis nach wenigen Stunden ab —
                // die einzige Wiederholung holt einmal frisch und wirft dann.
                if (UsesToken && !retried)
                {
                    retried = true;
                    _invalidate!();
                    request = await CopyAsync(request, request.Method, request.RequestUri!, true, ct)
                        .ConfigureAwait(false);
                    continue;
                }
                throw new LoginRequiredException(UsesToken
                    ? L.T("Der Server hat die Anmeldung abgelehnt. Bitte erneut anmelden.")
                    : L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
            }
            if (!IsRedirect(response.StatusCode) || response.Headers.Location == null
                || hop >= 5)
                return response;
            var target = response.Headers.Location.IsAbsoluteUri
                ? response.Headers.Location
                : new Uri(request.RequestUri!, response.Headers.Location);
            if (target.Scheme != Uri.UriSchemeHttps
                && request.RequestUri!.Scheme == Uri.UriSchemeHttps)
                return response; // auf http hinunter: nicht folgen
            // 307/308 erhalten Verfahren und Leib; die übrigen werden zu GET
            var keepBody = response.StatusCode is HttpStatusCode.TemporaryRedirect
                or HttpStatusCode.PermanentRedirect;
            response.Dispose();
            request = await CopyAsync(request, keepBody ? request.Method : HttpMethod.Get,
                target, keepBody, ct).ConfigureAwait(false);
        }
    }

    private static bool IsRedirect(HttpStatusCode code) =>
        code is HttpStatusCode.MovedPermanently or HttpStatusCode.Redirect
            or HttpStatusCode.SeeOther
            or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect;

    private static async Task<HttpRequestMessage> CopyAsync(HttpRequestMessage request,
        HttpMethod method, Uri target, bool keepBody, CancellationToken ct)
    {
        var next = new HttpRequestMessage(method, target);
        foreach (var accept in request.Headers.Accept)
            next.Headers.Accept.Add(accept);
        if (keepBody && request.Content != null)
        {
            var body = await request.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            next.Content = new ByteArrayContent(body);
            next.Content.Headers.ContentType = request.Content.Headers.ContentType;
        }
        return next;
    }

    /// <summary>
    /// Sucht einen JMAP-Server zur Mailadresse von allein: zuerst den
    /// RFC-8620-DNS-Eintrag <c>_jmap._tcp.&lt;Domäne&gt;</c>, dann die
    /// Vorschläge <c>Domäne</c>, <c>mail.Domäne</c>, <c>jmap.Domäne</c> — jeder
    /// mit dem <c>.well-known</c>-Pfad. Der erste, der sich als Server ausweist,
    /// gewinnt; das Anmelden bleibt beim Konto, daran ändert die Sondierung
    /// nichts (kein Weiterleiten-Folgen).
    /// </summary>
    public static async Task<string?> DiscoverAsync(string email, CancellationToken ct)
    {
        var domain = MailProviderDetector.DomainOf(email);
        if (domain.Length == 0 || !domain.Contains('.'))
            return null;
        var candidates = new List<string>();
        var srv = await SrvAsync(domain, ct).ConfigureAwait(false);
        if (srv != null)
            candidates.Add(srv);
        candidates.Add("https://" + domain + "/.well-known/jmap");
        candidates.Add("https://mail." + domain + "/.well-known/jmap");
        candidates.Add("https://jmap." + domain + "/.well-known/jmap");
        using var handler = new HttpClientHandler { AllowAutoRedirect = false };
        using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(6) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
        // Parallel — die Antworten werden in der Reihenfolge der Vorschläge ausgewertet.
        var probes = candidates.Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(url => ProbeAsync(http, url, ct)).ToList();
        foreach (var probe in probes)
        {
            var hit = await probe.ConfigureAwait(false);
            if (hit != null)
                return hit;
        }
        return null;
    }

    private static async Task<string?> ProbeAsync(HttpClient http, string url,
        CancellationToken ct)
    {
        try
        {
            using var response = await http.GetAsync(url,
                HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            if (response.StatusCode is >= HttpStatusCode.MultipleChoices
                and < HttpStatusCode.BadRequest) // eine Weiterleitung heißt: das ist der Server
                return url;
            if (response.StatusCode != HttpStatusCode.OK)
                return null;
            var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return text.Contains("\"apiUrl\"") ? url : null;
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            ct.ThrowIfCancellationRequested(); // ein Zeitablauf des Sondierens zählt nicht
            return null; // offline, Name nicht auflösbar oder nicht erreichbar
        }
    }

    /// <summary>
    /// Der SRV-Eintrag <c>_jmap._tcp</c> mit der niedrigsten Priorität und bei
    /// Gleichstand dem höchsten Gewicht; Port 0 oder 443 entfällt in der Adresse.
    /// </summary>
    internal static async Task<string?> SrvAsync(string domain, CancellationToken ct)
    {
        try
        {
            var answer = await DnsLookup.Create()
                .QueryAsync("_jmap._tcp." + domain, QueryType.SRV, QueryClass.IN, ct)
                .ConfigureAwait(false);
            var best = answer.Answers.SrvRecords()
                .OrderBy(r => r.Priority).ThenByDescending(r => r.Weight)
                .FirstOrDefault();
            var target = best?.Target.Value.TrimEnd('.');
            return string.IsNullOrEmpty(target)
                ? null
                : "https://" + target + (best!.Port is 0 or 443 ? string.Empty : ":" + best.Port)
                    + "/.well-known/jmap";
        }
        catch (Exception ex) when (ex is DnsResponseException
            or OperationCanceledException or InvalidOperationException
            or System.Net.Sockets.SocketException or ArgumentOutOfRangeException)
        {
            ct.ThrowIfCancellationRequested(); // ein Zeitablauf des Sondierens zählt nicht
            return null; // kein Eintrag, Name unerreichbar, Dienst nicht nutzbar
        }
    }

    public void Dispose() => _http.Dispose();
}
