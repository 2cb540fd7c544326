/*
 * Looks up mail server settings and the CalDAV/CardDAV address for a mail address by querying the
 * network. DiscoverMailAsync fetches autoconfig XML from a fixed list of URLs through GetAsync and
 * hands each body to ParseAutoconfig, which reads servers with Server and fills user-name
 * placeholders with Placeholders. DiscoverDavAsync builds candidate URLs from an SRV lookup
 * (SrvAsync), the domain and the mail host, then probes each with ProbeDavAsync. Both searches
 * share one HttpClient, try their candidates strictly in order, stop at the first hit, and turn
 * network failures into null unless the caller's token is cancelled.
 */
using System.Net;
using System.Xml.Linq;
using DnsClient;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Automatische Suche der Servereinstellungen für Domänen, die nicht in der Anbietertabelle
/// stehen: Postfach-Einstellungen über Autoconfig (config-v1.1.xml des Anbieters, sonst die
/// Thunderbird-Datenbank), CalDAV/CardDAV über SRV und /.well-known/caldav (RFC 6764).
/// </summary>
public static class ServerDiscovery
{
    /// <summary>
    /// One shared client for every request; automatic redirects are off, so GetAsync treats a 3xx
    /// answer as no result while ProbeDavAsync follows redirects itself and checks their scheme.
    /// </summary>
    private static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false })
    {
        // Applies per request; when it elapses HttpClient throws TaskCanceledException, which
        // GetAsync and ProbeDavAsync turn into null as long as the caller's token is not
        // cancelled.
        Timeout = TimeSpan.FromSeconds(8)
    };

    /// <summary>Die Postfach-Einstellungen der Domäne; null, wenn keine Quelle sie kennt.</summary>
    public static async Task<MailServerSettings?> DiscoverMailAsync(string email, CancellationToken ct)
    {
        email = email.Trim();
        var domain = MailProviderDetector.DomainOf(email);
        // When DomainOf yields nothing or a name without a dot, the method returns null before
        // sending any request.
        if (domain.Length == 0 || !domain.Contains('.')) return null;
        var address = Uri.EscapeDataString(email);
        // The order matters: the domain's own autoconfig host over https, then the well-known path
        // on the domain, then the autoconfig host over plain http, and last the central database,
        // which is keyed by the domain alone.
        string[] candidates =
        [
            $"https://autoconfig.{domain}/mail/config-v1.1.xml?emailaddress={address}",
            $"https://{domain}/.well-known/autoconfig/mail/config-v1.1.xml?emailaddress={address}",
            $"http://autoconfig.{domain}/mail/config-v1.1.xml?emailaddress={address}",
            $"https://autoconfig.thunderbird.net/v1.1/{domain}",
        ];
        foreach (var url in candidates)
        {
            // Checked between candidates, because a cancelled GetAsync rethrows but an ordinary
            // failure only yields null.
            ct.ThrowIfCancellationRequested();
            var text = await GetAsync(url, ct).ConfigureAwait(false);
            // Unreachable URLs, non-200 answers, invalid XML and files without a complete server
            // set all continue the loop; the first complete result is returned.
            if (text is not null && ParseAutoconfig(text, email) is { } found) return found;
        }
        return null;
    }

    /// <summary>
    /// Liest eine Autoconfig-Datei (clientConfig 1.1): den ersten IMAP-, POP3- und SMTP-Server;
    /// null ohne IMAP/POP3- oder ohne SMTP-Eintrag.
    /// </summary>
    public static MailServerSettings? ParseAutoconfig(string xml, string email)
    {
        XDocument doc;
        // Malformed XML yields null instead of an exception, so DiscoverMailAsync simply moves on
        // to its next candidate.
        try { doc = XDocument.Parse(xml); }
        catch (System.Xml.XmlException) { return null; }
        var provider = doc.Root?.Element("emailProvider");
        if (provider is null) return null;
        var imap = Server(provider, "incomingServer", "imap");
        var pop3 = Server(provider, "incomingServer", "pop3");
        var smtp = Server(provider, "outgoingServer", "smtp");
        // IMAP is preferred for the incoming server; for example, a file with only POP3 and SMTP
        // entries uses the POP3 entry, and one without SMTP returns null.
        if ((imap ?? pop3) is not { } incoming || smtp is null) return null;
        // The user name comes from the preferred incoming server, with its placeholders filled in
        // from the address.
        var user = Placeholders(incoming.User, email);
        // Missing values fall back: the name to displayName and then the domain, IMAP to the
        // incoming host on 993 with SSL/TLS, and POP3 to 995 with SSL/TLS. A user name equal to
        // the address, ignoring case, is stored as empty.
        return new MailServerSettings(
            (string?)provider.Element("displayShortName") ?? (string?)provider.Element("displayName") ?? MailProviderDetector.DomainOf(email),
            true,
            imap?.Host ?? incoming.Host, imap?.Port ?? 993, imap?.Security ?? ConnectionSecurity.SslTls,
            pop3?.Host, pop3?.Port ?? 995, pop3?.Security ?? ConnectionSecurity.SslTls,
            smtp.Host, smtp.Port, smtp.Security,
            UserName: user.Equals(email, StringComparison.OrdinalIgnoreCase) ? string.Empty : user);
    }

    private sealed record ServerEntry(string Host, int Port, ConnectionSecurity Security, string User);

    private static ServerEntry? Server(XElement provider, string element, string type)
    {
        // Only the first element of the requested type counts; further alternatives of the same
        // type in the file are ignored.
        var server = provider.Elements(element).FirstOrDefault(e => (string?)e.Attribute("type") == type);
        var host = ((string?)server?.Element("hostname"))?.Trim() ?? string.Empty;
        // Returns null when the element is missing, its hostname is blank or its port is not an
        // integer, so ParseAutoconfig treats that server as absent.
        if (server is null || host.Length == 0 || !int.TryParse((string?)server.Element("port"), out var port)) return null;
        // Matching is case-insensitive after trimming; a missing or unknown socketType maps to
        // Auto.
        var security = ((string?)server.Element("socketType"))?.Trim().ToUpperInvariant() switch
        {
            "SSL" => ConnectionSecurity.SslTls,
            "STARTTLS" => ConnectionSecurity.StartTls,
            "PLAIN" => ConnectionSecurity.None,
            _ => ConnectionSecurity.Auto,
        };
        return new ServerEntry(host, port, security, ((string?)server.Element("username"))?.Trim() ?? string.Empty);
    }

    private static string Placeholders(string user, string email)
    {
        var at = email.LastIndexOf('@');
        return user.Replace("%EMAILADDRESS%", email, StringComparison.OrdinalIgnoreCase)
            .Replace("%EMAILLOCALPART%", at < 0 ? email : email[..at], StringComparison.OrdinalIgnoreCase)
            .Replace("%EMAILDOMAIN%", at < 0 ? string.Empty : email[(at + 1)..], StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sucht den CalDAV/CardDAV-Dienst der Domäne, danach den des Mailservers: SRV _caldavs._tcp,
    /// dann /.well-known/caldav. Ein Dienst gilt als gefunden, wenn er auf PROPFIND mit 207 oder
    /// 401 antwortet; Weiterleitungen werden verfolgt.
    /// </summary>
    public static async Task<DavEndpoint?> DiscoverDavAsync(string email, string mailHost = "", CancellationToken ct = default)
    {
        var domain = MailProviderDetector.DomainOf(email);
        var candidates = new List<(string Url, string Source)>();
        if (domain.Contains('.'))
        {
            // An SRV answer is tried first and labelled with the record name it came from.
            if (await SrvAsync("_caldavs._tcp." + domain, ct).ConfigureAwait(false) is { } srv)
                candidates.Add((srv, L.T("DNS-Eintrag {0}", "_caldavs._tcp." + domain)));
            candidates.Add(($"https://{domain}/.well-known/caldav", domain));
        }
        mailHost = mailHost.Trim();
        // The mail host is added only when it is set and differs from the domain, so the same
        // well-known URL is not probed twice.
        if (mailHost.Length > 0 && !mailHost.Equals(domain, StringComparison.OrdinalIgnoreCase))
            candidates.Add(($"https://{mailHost}/.well-known/caldav", mailHost));
        foreach (var (url, source) in candidates)
        {
            ct.ThrowIfCancellationRequested();
            // Returns the URL reached after any redirects, together with the label of the
            // candidate that led to it.
            if (await ProbeDavAsync(url, ct).ConfigureAwait(false) is { } found) return new DavEndpoint(found, source);
        }
        return null;
    }

    private static async Task<string?> SrvAsync(string name, CancellationToken ct)
    {
        try
        {
            var answer = await DnsLookup.Create().QueryAsync(name, QueryType.SRV, QueryClass.IN, ct).ConfigureAwait(false);
            // Lowest priority wins and, among equal priorities, the highest weight; records with
            // priority 10 weight 5 and priority 10 weight 20 yield the latter.
            var best = answer.Answers.SrvRecords().OrderBy(r => r.Priority).ThenByDescending(r => r.Weight).FirstOrDefault();
            // The trailing root dot of the DNS name is removed before it is used as a URL host.
            var target = best?.Target.Value.TrimEnd('.');
            return string.IsNullOrEmpty(target) ? null
                : "https://" + target + (best!.Port is 0 or 443 ? string.Empty : ":" + best.Port) + "/.well-known/caldav";
        }
        catch (Exception ex) when (ex is DnsResponseException or OperationCanceledException or InvalidOperationException or System.Net.Sockets.SocketException or ArgumentOutOfRangeException)
        {
            // Lookup failures count as no record, but a cancellation requested by the caller is
            // rethrown.
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    private static async Task<string?> ProbeDavAsync(string url, CancellationToken ct)
    {
        try
        {
            // At most five requests per candidate (the first plus four redirects); if every answer
            // redirects again, the loop ends and the method returns null.
            for (var hop = 0; hop < 5; hop++)
            {
                // A minimal PROPFIND asking only for current-user-principal, which is enough to
                // tell whether a DAV server answers.
                using var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), url)
                {
                    Content = new StringContent("<?xml version=\"1.0\"?><d:propfind xmlns:d=\"DAV:\"><d:prop><d:current-user-principal/></d:prop></d:propfind>",
                        System.Text.Encoding.UTF8, "application/xml")
                };
                // Depth 0 restricts the request to the resource itself, without its members.
                request.Headers.Add("Depth", "0");
                using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
                var status = (int)response.StatusCode;
                // 207 Multi-Status means DAV answered; 401 means a server asks for credentials and
                // also counts as found. The current, possibly redirected, URL is returned.
                if (status is 207 or 401) return url;
                if (status is >= 300 and < 400 && response.Headers.Location is { } location)
                {
                    var next = new Uri(new Uri(url), location);
                    // Never from https down to http.
                    if (new Uri(url).Scheme == Uri.UriSchemeHttps && next.Scheme != Uri.UriSchemeHttps) return null;
                    url = next.ToString();
                    continue;
                }
                // Any other status, or a redirect without Location, ends this candidate.
                return null;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Rethrows only when the caller cancelled; a timeout or network error falls through to
            // return null.
            ct.ThrowIfCancellationRequested();
        }
        return null;
    }

    private static async Task<string?> GetAsync(string url, CancellationToken ct)
    {
        try
        {
            using var response = await Http.GetAsync(url, ct).ConfigureAwait(false);
            // Only 200 yields a body; redirects, missing files and server errors all yield null.
            return response.StatusCode == HttpStatusCode.OK ? await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false) : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }
}
