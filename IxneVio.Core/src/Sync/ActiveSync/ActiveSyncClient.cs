using System.Net;
using System.Net.Http.Headers;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using System.Text;
using System.Xml.Linq;

namespace WelnoTix.MailClient.IxneVio.Sync.ActiveSync;

/// <summary>An error of the ActiveSync service, with the HTTP status of the response.</summary>
public sealed class ActiveSyncException(string message, int status = 0) : Exception(message)
{
    /// <summary>
    /// 0 when no HTTP status applies. SendMail puts the status from the response body here instead.
    /// </summary>
    public int Status { get; } = status;
}

/// <summary>
/// ActiveSync (MS-ASHTTP) over HTTPS, in the WBXML encoding of the wire. Every command
/// is a WBXML document posted to the endpoint, authenticated with Basic authentication.
/// The protocol version is negotiated from the OPTIONS response, the device policy
/// demanded by the server is provisioned and its key handed to the caller to keep.
/// 449 (policy mismatch) triggers a Provision round trip, everything else fails loudly.
/// </summary>
public sealed class ActiveSyncClient : IDisposable
{
    public static readonly XNamespace AirSyncNamespace = Wbxml.Ns("AirSync");
    public static readonly XNamespace Base = Wbxml.Ns("AirSyncBase");
    public static readonly XNamespace Mail = Wbxml.Ns("Email");
    public static readonly XNamespace Mail2 = Wbxml.Ns("Email2");
    public static readonly XNamespace CalendarNamespace = Wbxml.Ns("Calendar");
    public static readonly XNamespace ContactsNamespace = Wbxml.Ns("Contacts");
    public static readonly XNamespace TasksNamespace = Wbxml.Ns("Tasks");
    public static readonly XNamespace FolderHierarchyNamespace = Wbxml.Ns("FolderHierarchy");
    public static readonly XNamespace Prov = Wbxml.Ns("Provision");
    public static readonly XNamespace ItemOperationsNamespace = Wbxml.Ns("ItemOperations");
    public static readonly XNamespace Compose = Wbxml.Ns("ComposeMail");
    public static readonly XNamespace MoveNamespace = Wbxml.Ns("Move");
    public static readonly XNamespace PingNs = Wbxml.Ns("Ping");

    private readonly HttpClient _http;
    private readonly Uri _endpoint;
    private readonly string _user;
    private readonly string _deviceId;
    private readonly Func<string> _loadPolicyKey;
    private readonly Action<string> _savePolicyKey;
    private string _version = string.Empty;
    private string _policyKey = "0";

    public ActiveSyncClient(MailAccount account, string password, string deviceId,
        Func<string> loadPolicyKey, Action<string> savePolicyKey)
    {
        var host = account.IncomingHost.Trim();
        // No scheme given means HTTPS.
        if (!host.Contains("://"))
            host = "https://" + host;
        var builder = new Uri(host);
        // The well-known endpoint of ActiveSync, when only the server was given.
        if (builder.AbsolutePath.Trim('/').Length == 0)
            builder = new Uri(builder, "/Microsoft-Server-ActiveSync");
        _endpoint = builder;
        // An empty user name falls back to the email address, both for authentication and for the
        // User parameter.
        _user = account.UserName.Length > 0 ? account.UserName : account.EmailAddress;
        _deviceId = deviceId;
        _loadPolicyKey = loadPolicyKey;
        _savePolicyKey = savePolicyKey;
        // The stored key replaces the default "0" from the start.
        _policyKey = loadPolicyKey();

        // Redirects are not followed, so a 3xx status surfaces as an ActiveSyncException carrying
        // that status.
        var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
        if (account.AcceptAllCertificates)
            handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        // A cancellation token still ends any call sooner than this timeout.
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(10) };
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + password)));
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
    }

    /// <summary>The negotiated protocol version.</summary>
    public string Version => _version;

    /// <summary>
    /// GetLeftPart drops any query or fragment of the configured endpoint before the command
    /// parameters are added.
    /// </summary>
    private Uri CommandUri(string command) =>
        new($"{_endpoint.GetLeftPart(UriPartial.Path)}?Cmd={command}" +
            $"&User={Uri.EscapeDataString(_user)}&DeviceId={_deviceId}&DeviceType=IxneVio");

    /// <summary>
    /// Negotiates the protocol version with the OPTIONS request: 14.1 when the server
    /// lists it, otherwise 14.0; anything older is refused.
    /// </summary>
    public async Task ConnectAsync(CancellationToken ct)
    {
        // Negotiated once per client, and every later call returns at once.
        if (_version.Length > 0)
            return;
        using var request = new HttpRequestMessage(HttpMethod.Options, _endpoint);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new LoginRequiredException(L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
        if (!response.IsSuccessStatusCode)
            throw new ActiveSyncException(string.Format(L.T("Der Server antwortete mit {0} auf die Anfrage nach ActiveSync."), (int)response.StatusCode));
        // The header may come as several values, each comma-separated. For example, "2.5,12.0" and
        // " 14.0,14.1" give 2.5, 12.0, 14.0 and 14.1, and 14.1 is chosen.
        var versions = response.Headers.TryGetValues("MS-ASProtocolVersions", out var values)
            ? string.Join(",", values).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            : [];
        // 14.1 is preferred whatever order the server lists. The refused list goes into the
        // message.
        var selected = new[] { "14.1", "14.0" }.FirstOrDefault(v => versions.Contains(v))
            ?? throw new ActiveSyncException(L.T("Der Server unterstützt ActiveSync nicht in Version 14 oder höher.") +
                " (" + string.Join(", ", versions) + ")");
        _version = selected;
    }

    /// <summary>One command: the WBXML body is posted, the WBXML response is decoded.
    /// A policy mismatch answer (or a policy status in the body) triggers provision into
    /// the stored key and one retry; anything else surfaces as an error.</summary>
    public async Task<XElement?> SendAsync(string command, XElement body, CancellationToken ct)
    {
        await ConnectAsync(ct).ConfigureAwait(false);
        // At most two attempts. The first may provision and retry with the new key. A second
        // answer that still asks for a policy is thrown (449) or, for a body status, returned as
        // it is.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            // A request message can be sent only once, so each attempt builds and encodes a new
            // one.
            using var request = new HttpRequestMessage(HttpMethod.Post, CommandUri(command));
            var wbxml = Wbxml.Encode(body);
            request.Content = new ByteArrayContent(wbxml);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-sync.wbxml");
            request.Headers.Add("MS-ASProtocolVersion", _version);
            request.Headers.Add("X-MS-PolicyKey", _policyKey);
            using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
            // Checked before 449, so bad credentials never lead to provisioning.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new LoginRequiredException(L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
            // MS-ASHTTP: the server requires a device provisioning before this command.
            if ((int)response.StatusCode == 449)
            {
                // Only the first attempt provisions. A 449 after provisioning means the key just
                // obtained was refused as well.
                if (attempt == 0)
                    await ProvisionAsync(ct).ConfigureAwait(false);
                else
                    throw new ActiveSyncException(L.T("Der Server verlangt eine Geräterichtlinie, die nicht angenommen werden konnte."), 449);
                continue;
            }
            if (!response.IsSuccessStatusCode)
                throw new ActiveSyncException(string.Format(L.T("Der Server antwortete mit {0} auf {1}."), (int)response.StatusCode, command), (int)response.StatusCode);
            var bytes = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            // An empty body gives null without any policy check, so callers must accept null.
            if (bytes.Length == 0)
                return null;
            var result = Wbxml.Decode(bytes);
            // A policy status in the body asks for provisioning as well.
            if (result is not null && attempt == 0 && IsPolicyStatus(result))
            {
                await ProvisionAsync(ct).ConfigureAwait(false);
                continue;
            }
            return result;
        }
        return null;
    }

    private static bool IsPolicyStatus(XElement result)
    {
        // A Provision response carries its own Status, which is never read as a request to
        // provision again.
        if (result.Name.LocalName == "Provision")
            return false;
        var status = result.Element(AirSyncNamespace + "Status")?.Value
            ?? result.Element(FolderHierarchyNamespace + "Status")?.Value
            ?? result.Element(ItemOperationsNamespace + "Status")?.Value;
        // Only these three codes in the top-level Status of AirSync, FolderHierarchy or
        // ItemOperations trigger provisioning. Other namespaces are not checked.
        return status is "142" or "143" or "144";
    }

    /// <summary>
    /// MS-ASPROV: the device asks for the policy with the key 0, the server hands over a
    /// temporary policy key and the device answers with it, accepted.
    /// </summary>
    private async Task ProvisionAsync(CancellationToken ct)
    {
        // If either step throws, the client keeps "0" in memory, but the stored key is left
        // untouched.
        _policyKey = "0";
        var response = await PostProvisionAsync(new XElement(Prov + "Provision",
            new XElement(Prov + "Policies", new XElement(Prov + "Policy",
                new XElement(Prov + "PolicyType", "MS-EAS-Provisioning-WBXML")))), ct).ConfigureAwait(false);
        var key = response?.Element(Prov + "Policies")?.Element(Prov + "Policy")?.Element(Prov + "PolicyKey")?.Value
            ?? throw new ActiveSyncException(L.T("Der Server verlangt eine Geräterichtlinie, die nicht angenommen werden konnte."), 449);
        // The temporary key is acknowledged; the server answers with the final one.
        response = await PostProvisionAsync(new XElement(Prov + "Provision",
            new XElement(Prov + "Policies", new XElement(Prov + "Policy",
                new XElement(Prov + "PolicyType", "MS-EAS-Provisioning-WBXML"),
                new XElement(Prov + "PolicyKey", key),
                new XElement(Prov + "Status", "1")))), ct, key).ConfigureAwait(false);
        var confirmed = response?.Element(Prov + "Policies")?.Element(Prov + "Policy")?.Element(Prov + "PolicyKey")?.Value
            ?? throw new ActiveSyncException(L.T("Der Server verlangt eine Geräterichtlinie, die nicht angenommen werden konnte."), 449);
        // Memory and store change only after both steps succeed.
        _policyKey = confirmed;
        _savePolicyKey(confirmed);
    }

    private async Task<XElement?> PostProvisionAsync(XElement body, CancellationToken ct, string? key = null)
    {
        // Provision is posted directly rather than through SendAsync, so a 449 here fails instead
        // of provisioning recursively.
        using var request = new HttpRequestMessage(HttpMethod.Post, CommandUri("Provision"));
        request.Content = new ByteArrayContent(Wbxml.Encode(body));
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-sync.wbxml");
        request.Headers.Add("MS-ASProtocolVersion", _version);
        // A null key sends "0", the key of the initial request.
        request.Headers.Add("X-MS-PolicyKey", key is null ? "0" : key);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new LoginRequiredException(L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
        if (!response.IsSuccessStatusCode)
            throw new ActiveSyncException(string.Format(L.T("Der Server antwortete mit {0} auf {1}."), (int)response.StatusCode, "Provision"), (int)response.StatusCode);
        var bytes = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        return bytes.Length == 0 ? null : Wbxml.Decode(bytes);
    }

    /// <summary>The policy key no longer applies: forget it, so the next command
    /// provisions again.</summary>
    public void ForgetPolicy()
    {
        // Memory and store are reset together, so the next command is sent with "0" and
        // provisions.
        _policyKey = "0";
        _savePolicyKey("0");
    }

    /// <summary>
    /// Sends a MIME message (MS-ASCMD SendMail): the server files it in Sent when asked
    /// (SaveInSentItems); a status other than 1 means the server refused it.
    /// </summary>
    public async Task SendMailAsync(byte[] mime, string clientId, bool saveInSent, CancellationToken ct)
    {
        await ConnectAsync(ct).ConfigureAwait(false);
        var body = new XElement(Compose + "SendMail",
            new XElement(Compose + "ClientId", clientId));
        if (saveInSent)
            body.Add(new XElement(Compose + "SaveInSentItems"));
        body.Add(new XElement(Compose + "Mime", new XAttribute("opaque", "1"), Convert.ToBase64String(mime)));
        var response = await SendAsync("SendMail", body, ct).ConfigureAwait(false);
        var status = response?.Element(Compose + "Status")?.Value;
        // A missing Status, or an empty response, counts as sent. Only an explicit status other
        // than 1 throws, and a non-numeric one gets code 0.
        if (status is not null and not "1")
            throw new ActiveSyncException(string.Format(L.T("Der Server hat das Senden abgelehnt (Status {0})."), status),
                int.TryParse(status, out var code) ? code : 0);
    }

    public void Dispose() => _http.Dispose();
}
