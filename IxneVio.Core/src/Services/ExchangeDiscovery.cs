/*
 * Finds Exchange endpoints for an email address in two separate ways. ProbeAsync resolves the MX
 * records and stops early for mail hosted at Microsoft 365 or Google. Otherwise it probes EWS and
 * ActiveSync paths on a short host list in parallel, without credentials, through the shared Probe
 * client. AutodiscoverAsync sends Outlook and mobile-sync AutoDiscover requests with the account
 * credentials to several candidate URLs in turn. It takes the EWS and EAS URLs from the first XML
 * answer that yields one. DNS and HTTP errors in both paths count as "nothing found".
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using WelnoTix.MailClient.IxneVio.Sync;
using DnsClient;
using DnsClient.Protocol;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Offene Exchange-Server hinter einem Konto — ungeprüft, was der Domainname hergibt.</summary>
public sealed class ExchangeProbe
{
    /// <summary>MX liegt unter *.mail.protection.outlook.com — das Postfach liegt bei Microsoft.</summary>
    public bool Microsoft365 { get; init; }
    /// <summary>MX liegt unter *.google.com/*.googlemail.com — das Postfach liegt bei Google.</summary>
    public bool Google { get; init; }
    /// <summary>Gefundene https://host/EWS/Exchange.asmx; leer wenn nichts antwortet.</summary>
    public string EwsUrl { get; init; } = string.Empty;
    /// <summary>Gefundene https://host/Microsoft-Server-ActiveSync; leer wenn nichts antwortet.</summary>
    public string EasUrl { get; init; } = string.Empty;
}

/// <summary>
/// Findet die Exchange-Endpunkte eines Kontos ohne Angabe in den Einstellungen: der MX wird aufgelöst
/// (Microsoft 365 und Google werden erkannt), danach werden SRV-Host, autodiscover., mail. und die Domain
/// selbst auf EWS (/EWS/Exchange.asmx) und ActiveSync (/Microsoft-Server-ActiveSync) geprüft.
/// Alternativ fragt AutoDiscover mit den Anmeldedaten des Kontos.
/// </summary>
public static class ExchangeDiscovery
{
    // Eigener Client für die Sonden: kurzer Timeout, keine Weiterleitungen, keine Cookies.
    private static readonly HttpClient Probe = CreateProbe();

    private static HttpClient CreateProbe()
    {
        var client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false, // ein 302 zählt nicht als „da“
            UseCookies = false,
        })
        {
            // Bounds each probe request; a host that stays silent ends in a TaskCanceledException,
            // which the probe methods turn into null.
            Timeout = TimeSpan.FromSeconds(8),
        };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
        return client;
    }

    /// <summary><c>DOMAIN\benutzer</c> in Benutzername und Domäne aufteilen.</summary>
    public static NetworkCredential Credential(string user, string password)
    {
        var slash = user.IndexOf('\\');
        return slash > 0 ? new NetworkCredential(user[(slash + 1)..], password, user[..slash]) : new NetworkCredential(user, password);
    }

    public static async Task<ExchangeProbe> ProbeAsync(string email, CancellationToken ct)
    {
        var domain = MailProviderDetector.DomainOf(email);
        // A domain without a dot, such as "localhost", returns an empty probe without any DNS or
        // HTTP traffic.
        if (domain.Length == 0 || !domain.Contains('.')) return new ExchangeProbe();
        var mx = await MxAsync(domain, ct).ConfigureAwait(false);
        // MX names arrive lower-cased and without the trailing dot from MxAsync; a failed lookup
        // gives an empty list, so both flags are false and probing continues.
        var m365 = mx.Any(h => h.EndsWith(".mail.protection.outlook.com", StringComparison.OrdinalIgnoreCase));
        var google = mx.Any(h => h.EndsWith(".google.com", StringComparison.OrdinalIgnoreCase)
            || h.EndsWith(".googlemail.com", StringComparison.OrdinalIgnoreCase));
        // Das Postfach liegt sichtbar bei Microsoft oder Google — die EWS- und EAS-Sonden entfallen.
        if (m365 || google) return new ExchangeProbe { Microsoft365 = m365, Google = google };
        var hosts = new List<string>();
        // Per SRV angegebener Host zuerst.
        var srv = await SrvHostAsync(domain, ct).ConfigureAwait(false);
        if (srv is not null) hosts.Add(srv);
        hosts.Add("autodiscover." + domain);
        hosts.Add("mail." + domain);
        hosts.Add(domain);
        // Removes duplicates, for example an SRV target equal to "autodiscover." plus the domain,
        // so no host is probed twice.
        hosts = hosts.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // All EWS and EAS probes start at once; each task list keeps the host order, so the first
        // non-null result prefers the SRV host, then autodiscover., mail. and the bare domain.
        var ews = hosts.Select(h => ProbeEwsAsync(h, ct)).ToList();
        var eas = hosts.Select(h => ProbeEasAsync(h, ct)).ToList();
        // The probes catch their own errors and return null, so WhenAll does not fault on
        // unreachable hosts; a cancelled token also just yields nulls, hence the explicit check
        // afterwards.
        await Task.WhenAll(ews.Concat(eas)).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        return new ExchangeProbe
        {
            EwsUrl = ews.Select(t => t.Result).FirstOrDefault(u => u is not null) ?? string.Empty,
            EasUrl = eas.Select(t => t.Result).FirstOrDefault(u => u is not null) ?? string.Empty,
        };
    }

    internal static async Task<List<string>> MxAsync(string domain, CancellationToken ct)
    {
        try
        {
            var r = await DnsLookup.Create().QueryAsync(domain, QueryType.MX, QueryClass.IN, ct).ConfigureAwait(false);
            // Drops the root dot and lower-cases, so "MX1.Example.COM." becomes "mx1.example.com".
            return r.Answers.MxRecords().Select(x => x.Exchange.Value.TrimEnd('.').ToLowerInvariant()).ToList();
        }
        catch (Exception ex) when (ex is DnsResponseException or OperationCanceledException or InvalidOperationException or System.Net.Sockets.SocketException or ArgumentOutOfRangeException)
        {
            // A resolver failure or timeout becomes an empty list; cancellation is rethrown only
            // if the caller's own token requested it.
            ct.ThrowIfCancellationRequested();
            return [];
        }
    }

    private static async Task<string?> SrvHostAsync(string domain, CancellationToken ct)
    {
        try
        {
            var r = await DnsLookup.Create().QueryAsync("_autodiscover._tcp." + domain, QueryType.SRV, QueryClass.IN, ct).ConfigureAwait(false);
            // Only targets on port 443 qualify; the lowest priority wins, and ties go to the
            // highest weight, so (priority 0, weight 5) beats (0, 1) and (10, 100).
            var host = r.Answers.SrvRecords()
                .Where(x => x.Port == 443)
                .OrderBy(x => x.Priority)
                .ThenByDescending(x => x.Weight)
                .FirstOrDefault()?.Target.Value.TrimEnd('.');
            // A target of just "." trims to empty and counts as no host.
            return string.IsNullOrEmpty(host) ? null : host;
        }
        catch (Exception ex) when (ex is DnsResponseException or OperationCanceledException or InvalidOperationException or System.Net.Sockets.SocketException or ArgumentOutOfRangeException)
        {
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    private static async Task<string?> ProbeEwsAsync(string host, CancellationToken ct)
    {
        var url = "https://" + host + "/EWS/Exchange.asmx";
        try
        {
            // The probe client sends no credentials, so the request only tests whether the path
            // demands authentication.
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(string.Empty, Encoding.UTF8, "text/xml") };
            using var response = await Probe.SendAsync(request, ct).ConfigureAwait(false);
            // 401 (Anmeldung gefordert): EWS liegt hier.
            // Nur 401 zählt — Web-Hosts antworten auf beliebige POSTs oft mit 200.
            return response.StatusCode == HttpStatusCode.Unauthorized ? url : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException) { return null; }
    }

    private static async Task<string?> ProbeEasAsync(string host, CancellationToken ct)
    {
        var url = "https://" + host + "/Microsoft-Server-ActiveSync";
        try
        {
            // OPTIONS ist die übliche erste Anfrage des Protokolls.
            using var request = new HttpRequestMessage(HttpMethod.Options, url);
            // Redirects are not followed, so a 3xx to some login page counts as not found unless
            // it carries the protocol header.
            using var response = await Probe.SendAsync(request, ct).ConfigureAwait(false);
            // 401 oder der Header MS-ASProtocolVersions = Endpunkt vorhanden.
            return response.StatusCode == HttpStatusCode.Unauthorized || response.Headers.Contains("MS-ASProtocolVersions") ? url : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException) { return null; }
    }

    /// <summary>
    /// Request namespaces qualify the element names, while the response schema strings go in as the
    /// text of AcceptableResponseSchema, hence XNamespace versus plain string.
    /// </summary>
    private static readonly XNamespace OutlookRequest = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
    private const string OutlookResponse = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";
    private static readonly XNamespace MobileRequest = "http://schemas.microsoft.com/exchange/autodiscover/mobilesync/requestschema/2006";
    private const string MobileResponse = "http://schemas.microsoft.com/exchange/autodiscover/mobilesync/responseschema/2006";

    /// <summary>AutoDiscover fragen: sowohl EWS als auch die ActiveSync-URL in einem Schwung.</summary>
    public static async Task<ExchangeEndpoints?> AutodiscoverAsync(string email, string user, string password,
        bool acceptAllCertificates, CancellationToken ct)
    {
        var domain = MailProviderDetector.DomainOf(email);
        if (domain.Length == 0) return null;
        var credentials = Credential(user.Length > 0 ? user : email, password);
        // A per-call client carries this account's credentials, certificate rule and cookies;
        // disposing the client at the end of the method also disposes this handler.
        var handler = new HttpClientHandler
        {
            Credentials = credentials, AllowAutoRedirect = false, UseCookies = true,
        };
        // Self-signed-Zertifikate sind in On-Prem-Rechenzentren elend häufig.
        if (acceptAllCertificates) handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
        var candidates = new List<string>
        {
            "https://" + domain + "/autodiscover/autodiscover.xml",
            "https://autodiscover." + domain + "/autodiscover/autodiscover.xml",
        };
        // Weitere Kandidaten: HTTP-Weiterleitung und SRV-Eintrag.
        var redirected = await RedirectedAsync(http, "http://autodiscover." + domain + "/autodiscover/autodiscover.xml", ct).ConfigureAwait(false);
        // The redirect target is used only if it is an absolute https URL; an http or relative
        // Location is dropped.
        if (redirected is not null && Uri.TryCreate(redirected, UriKind.Absolute, out var target)
            && target.Scheme == Uri.UriSchemeHttps)
            candidates.Add(redirected);
        var srv = await SrvHostAsync(domain, ct).ConfigureAwait(false);
        if (srv is not null) candidates.Add("https://" + srv + "/autodiscover/autodiscover.xml");
        var loginFailed = false;
        // Tries, in order, the domain root, the autodiscover. host, the redirect target and the
        // SRV host; duplicates are skipped case-insensitively.
        foreach (var url in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var outlook = await PostAsync(http, url, OutlookBody(email), ct).ConfigureAwait(false);
            // A 401 only records the failed login, and the loop still tries the remaining
            // candidates.
            if (outlook.LoginFailed) { loginFailed = true; continue; }
            if (outlook.Document is not { } document) continue;
            var ews = EwsUrlOf(document);
            // The mobile-sync request goes only to a URL whose Outlook answer was valid
            // AutoDiscover XML; if it fails, eas stays empty and ews is still returned.
            var mobile = await PostAsync(http, url, MobileBody(email), ct).ConfigureAwait(false);
            var eas = mobile.Document is null ? string.Empty : EasUrlOf(mobile.Document);
            // If the server names neither URL, the loop moves on to the next candidate.
            if (ews.Length > 0 || eas.Length > 0) return new ExchangeEndpoints(EwsUrl: ews, EasUrl: eas);
        }
        // Thrown only when no candidate produced endpoints and at least one answered 401;
        // otherwise null means nothing was found.
        if (loginFailed) throw new LoginRequiredException(Localization.L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."), null);
        return null;
    }

    private static string OutlookBody(string email) => new XDocument(
        new XElement(OutlookRequest + "Autodiscover",
            new XElement(OutlookRequest + "Request",
                new XElement(OutlookRequest + "EMailAddress", email),
                new XElement(OutlookRequest + "AcceptableResponseSchema", OutlookResponse)))).ToString();

    private static string MobileBody(string email) => new XDocument(
        new XElement(MobileRequest + "Autodiscover",
            new XElement(MobileRequest + "Request",
                new XElement(MobileRequest + "EMailAddress", email),
                new XElement(MobileRequest + "AcceptableResponseSchema", MobileResponse)))).ToString();

    private static async Task<string?> RedirectedAsync(HttpClient http, string url, CancellationToken ct)
    {
        try
        {
            using var response = await http.GetAsync(url, ct).ConfigureAwait(false);
            // Only 3xx statuses count: a 302 with a Location gives its target, while 200 or 404
            // gives null. This works only because the handler does not follow redirects itself.
            if ((int)response.StatusCode is < 300 or >= 400) return null;
            var location = response.Headers.Location?.ToString();
            return string.IsNullOrEmpty(location) ? null : location;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException) { return null; }
    }

    /// <summary>HTTP-Antworten mit 200 OK können HTML-Startseiten sein; nur XML-Antworten mit richtigem Wurzel-Element sind gültig.</summary>
    private static async Task<(XDocument? Document, bool LoginFailed)> PostAsync(HttpClient http, string url, string body, CancellationToken ct)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "text/xml") };
            using var response = await http.SendAsync(request, ct).ConfigureAwait(false);
            // A 401 is reported separately so the caller can tell wrong credentials apart from an
            // unusable answer.
            if (response.StatusCode == HttpStatusCode.Unauthorized) return (null, LoginFailed: true);
            // Every other status is parsed; an HTML page that is not well-formed XML throws
            // XmlException and ends as (null, false).
            var document = XDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            // Only the local name of the root is checked, so any namespace on Autodiscover is
            // accepted.
            return (document.Root?.Name.LocalName == "Autodiscover" ? document : null, false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or System.Xml.XmlException) { return (null, false); }
    }

    /// <summary>
    /// Prefers the EwsUrl of a Protocol whose Type is EXCH, then EXPR, then WEB. If none has one,
    /// the first non-empty EwsUrl element anywhere in the document is used, and otherwise an empty
    /// string.
    /// </summary>
    public static string EwsUrlOf(XDocument doc)
    {
        var protocols = doc.Descendants().Where(e => e.Name.LocalName == "Protocol").ToList();
        foreach (var type in new[] { "EXCH", "EXPR", "WEB" })
        {
            var url = protocols.Where(p => string.Equals(Child(p, "Type"), type, StringComparison.OrdinalIgnoreCase))
                .Select(p => Child(p, "EwsUrl"))
                .FirstOrDefault(u => u.Length > 0);
            // FirstOrDefault over strings gives null when no protocol of this type has a URL,
            // which moves on to the next type.
            if (url is not null) return url;
        }
        return doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "EwsUrl" && e.Value.Trim().Length > 0)?.Value.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Takes the Url of the first Server of type MobileSync that has a non-empty Url; matching uses
    /// local names only, so namespaces do not matter.
    /// </summary>
    public static string EasUrlOf(XDocument doc) => doc.Descendants()
        .Where(e => e.Name.LocalName == "Server")
        .Where(s => string.Equals(Child(s, "Type"), "MobileSync", StringComparison.OrdinalIgnoreCase))
        .Select(s => Child(s, "Url")).FirstOrDefault(u => u.Length > 0) ?? string.Empty;

    /// <summary>
    /// Searches only direct children and trims the value; a missing child gives an empty string,
    /// never null.
    /// </summary>
    private static string Child(XElement e, string name) => e.Elements().FirstOrDefault(x => x.Name.LocalName == name)?.Value.Trim() ?? string.Empty;
}

/// <summary>Per AutoDiscover gefundene Endpunkte.</summary>
public sealed record ExchangeEndpoints(string EwsUrl, string EasUrl);
