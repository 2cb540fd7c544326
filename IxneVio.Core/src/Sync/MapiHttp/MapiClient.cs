/*
 * Talks to an Exchange mailbox over MAPI over HTTP: it finds the mailbox endpoint and user DN
 * through Autodiscover, opens a session with Connect, and then sends binary ROP requests through
 * Execute. Each public ROP method builds its request bytes with MapiWriter and passes them to
 * ExecuteAsync together with a handle table. ExecuteAsync wraps them in the Execute envelope,
 * posts them through PostAsync, unpacks the reply chunks and returns the ROP reply bytes along
 * with the handle table the server returned. Callers then read the server handles from that table
 * and pass them to later calls, such as a logon handle to OpenFolderAsync or a table handle to
 * QueryRowsAsync, and free them with ReleaseAsync. Session state lives in one instance: the store
 * URL, the user DN, the connected flag, the request counter and the handler's cookies.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Net;
using System.Xml.Linq;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Sync.MapiHttp;

/// <summary>
///     Microsoft Exchanges eigenes Protokoll über HTTP, das Outlook nutzt (MAPI over HTTP).
/// </summary>
public sealed partial class MapiClient : IDisposable
{
    /// <summary>
    /// Holds the credential handler and its cookie container, so one instance has to serve every
    /// request of a session.
    /// </summary>
    private readonly HttpClient _http;
    private readonly MailAccount _account;
    /// <summary>
    /// Set once per instance and repeated in every X-RequestId and X-ClientInfo header, so all
    /// requests from this client carry the same prefix.
    /// </summary>
    private readonly string _clientGuid;
    /// <summary>
    /// Only changed through Interlocked.Increment in PostAsync, which gives each request its own
    /// sequence number starting at 1.
    /// </summary>
    private int _counter;
    /// <summary>
    /// Stays empty until DiscoverAsync or Use sets it, and ConnectAsync treats empty as the signal
    /// to run Autodiscover.
    /// </summary>
    private string _storeUrl;
    /// <summary>
    /// Set only after a Connect that succeeded, and cleared by DisconnectAsync; ExecuteAsync relies
    /// on it so that it connects lazily just once.
    /// </summary>
    private bool _connected;

    /// <summary>
    /// Request elements are built in this namespace, but the replies are matched by local name
    /// only, so the namespaces in the response do not matter.
    /// </summary>
    private static readonly XNamespace Req = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";

    /// <summary>
    /// Marks an empty slot in the handle table that the server fills with a new handle;
    /// ReleaseAsync ignores it.
    /// </summary>
    public const uint NoHandle = 0xFFFFFFFF;

    /// <summary>
    /// Credentials go through the handler as with EWS (Basic/NTLM/Negotiate as the server asks);
    /// the session cookies the server sets on Connect are kept for the following requests.
    /// </summary>
    public MapiClient(MailAccount account, string password)
    {
        _account = account;
        _clientGuid = Guid.NewGuid().ToString("D");
        _storeUrl = string.Empty;
        UserDn = string.Empty;
        // Falls back to the e-mail address when no separate user name is set.
        var user = account.UserName.Length > 0 ? account.UserName : account.EmailAddress;
        // AllowAutoRedirect is false, so an HTTP redirect comes back as a status that is not
        // success; DiscoverAsync then moves on to the next candidate, and only an XML RedirectUrl
        // is followed.
        var handler = new HttpClientHandler
        {
            Credentials = Services.ExchangeDiscovery.Credential(user, password),
            PreAuthenticate = true,
            UseCookies = true,
            AllowAutoRedirect = false
        };
        if (account.AcceptAllCertificates)
            handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
    }

    /// <summary>Die per Autodiscover ermittelte Zusammenstellung des Nutzerpostfachs (LegacyDN).</summary>
    public string UserDn { get; private set; }

    /// <summary>
    /// Read by the static helpers to report the host; it is empty before discovery.
    /// </summary>
    public string StoreUrl => _storeUrl;

    /// <summary>Überträgt einen bereits bestätigten Endpunkt, damit die Verbindung ohne Autodiscover auskommt.</summary>
    public void Use(string storeUrl, string userDn)
    {
        // Setting both values makes ConnectAsync skip DiscoverAsync, because it only runs
        // discovery while either value is empty.
        _storeUrl = storeUrl;
        UserDn = userDn;
    }

    public async Task DiscoverAsync(CancellationToken ct)
    {
        var address = _account.EmailAddress;
        // Takes everything after the first '@'; with no '@', IndexOf returns -1 and the whole
        // address becomes the domain.
        var domain = address[(address.IndexOf('@') + 1)..];
        var request = new XDocument(new XElement(Req + "Autodiscover",
            new XElement(Req + "Request",
                new XElement(Req + "EMailAddress", address),
                new XElement(Req + "AcceptableResponseSchema",
                    "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a"))));
        var body = request.ToString();
        Exception last = null;
        // Candidates are tried in insertion order, configured host first, then
        // autodiscover.<domain>, then the bare domain.
        var candidates = new List<string>();
        // Ein eingetragener Exchange-Host geht vor allem anderen.
        var configured = _account.IncomingHost.Trim();
        // A full URL that already contains "autodiscover" is used as it is; any other configured
        // value keeps only its host, and the standard path is added to it.
        if (configured.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            && configured.Contains("autodiscover", StringComparison.OrdinalIgnoreCase))
        {
            candidates.Add(configured);
        }
        else if (configured.Length > 0)
        {
            candidates.Add($"https://{new Uri(configured.Contains("://") ? configured : "https://" + configured).Host}/autodiscover/autodiscover.xml");
        }
        candidates.Add($"https://autodiscover.{domain}/autodiscover/autodiscover.xml");
        candidates.Add($"https://{domain}/autodiscover/autodiscover.xml");
        // Distinct drops repeated URLs and keeps the first one, for example when the configured
        // host is already autodiscover.<domain>.
        foreach (var candidate in candidates.Distinct())
        {
            var url = candidate;
            // Allows up to four posts per candidate, which leaves room for three XML redirects;
            // after the fourth the loop ends and the next candidate is tried.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                using var message = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(body, System.Text.Encoding.UTF8, "text/xml")
                };
                message.Headers.Add("X-MapiHttpCapability", "1");
                message.Headers.Add("X-AnchorMailbox", address);
                try
                {
                    using var response = await _http.SendAsync(message, ct).ConfigureAwait(false);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new LoginRequiredException(Localization.L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
                    // A status other than success and 401 moves to the next candidate without
                    // setting last, so if every candidate ends this way the generic "no server
                    // found" exception is thrown.
                    if (!response.IsSuccessStatusCode) break;
                    var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                    var doc = XDocument.Parse(text);
                    var redirect = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "RedirectUrl")?.Value;
                    // The redirect target replaces the URL and the loop starts again; an empty
                    // redirect element also counts, because only null is checked.
                    if (redirect != null) { url = redirect; continue; }
                    // A Protocol entry matches when its Type attribute, or else its Type child
                    // element, equals mapiHttp in any letter case.
                    var protocol = doc.Descendants().Where(e => e.Name.LocalName == "Protocol")
                        .FirstOrDefault(p => string.Equals((string)p.Attribute("Type") ?? p.Elements().FirstOrDefault(x => x.Name.LocalName == "Type")?.Value, "mapiHttp", StringComparison.OrdinalIgnoreCase));
                    var mailStore = protocol?.Elements().FirstOrDefault(x => x.Name.LocalName == "MailStore");
                    // ExternalUrl is preferred and InternalUrl is used only when ExternalUrl is
                    // missing.
                    var endpoint = mailStore?.Elements().FirstOrDefault(x => x.Name.LocalName == "ExternalUrl")?.Value
                                   ?? mailStore?.Elements().FirstOrDefault(x => x.Name.LocalName == "InternalUrl")?.Value;
                    var dn = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "LegacyDN")?.Value;
                    // A reply without an endpoint or without a LegacyDN throws, and the catch
                    // below turns that into the next candidate.
                    if (string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(dn))
                        throw new MapiException(Localization.L.T("Der Server bietet kein MAPI over HTTP an (Autodiscover liefert keinen mapiHttp-Eintrag)."), 0);
                    _storeUrl = endpoint;
                    UserDn = dn;
                    return;
                }
                catch (LoginRequiredException)
                {
                    // Wrong credentials end discovery at once, because trying other hosts cannot
                    // help.
                    throw;
                }
                catch (Exception exception) when (exception is HttpRequestException or System.Xml.XmlException or MapiException or TaskCanceledException)
                {
                    // Only the most recent failure is kept, and it is rethrown once every
                    // candidate has failed.
                    last = exception;
                    break;
                }
            }
        }
        throw last ?? new MapiException(Localization.L.T("Autodiscover hat keinen Server gefunden."), 0);
    }

    /// <summary>
    /// Every MAPI request goes through this method; the X-RequestType header picks the operation,
    /// such as Connect, Execute or Disconnect.
    /// </summary>
    private async Task<byte[]> PostAsync(string requestType, byte[] body, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, _storeUrl) { Content = new ByteArrayContent(body) };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/mapi-http");
        request.Headers.Accept.ParseAdd("application/mapi-http");
        request.Headers.TryAddWithoutValidation("X-RequestType", requestType);
        // Interlocked keeps the sequence numbers unique even when requests overlap on the same
        // instance.
        var sequence = Interlocked.Increment(ref _counter);
        request.Headers.TryAddWithoutValidation("X-RequestId", $"{_clientGuid}:{sequence}");
        request.Headers.TryAddWithoutValidation("X-ClientInfo", $"{_clientGuid}-{sequence}");
        request.Headers.TryAddWithoutValidation("X-ClientApplication", "IxneVio");
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new LoginRequiredException(Localization.L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
        if (!response.IsSuccessStatusCode)
            throw new MapiException(string.Format(Localization.L.T("Der Server antwortete mit {0} auf {1}."), (int)response.StatusCode, requestType), 0);
        // HTTP 200 is not enough on its own: a first X-ResponseCode value other than "0" also
        // fails. Example: "7" throws with code 7, and a value that does not parse gives code 0.
        if (response.Headers.TryGetValues("X-ResponseCode", out var codes)
            && codes.FirstOrDefault() is { } code && code != "0")
        {
            throw new MapiException(string.Format(Localization.L.T("Der Server lehnte {0} ab (Antwortcode {1})."), requestType, code),
                uint.TryParse(code, out var value) ? value : 0);
        }
        // The body goes through StripMetaTags so that callers always get the binary reply without
        // the text lines in front of it.
        return StripMetaTags(await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false));
    }

    // Beginnt die Antwort mit einer Meta-Kennzeichnung (PROCESSING, PENDING, DONE),
    // wird alles bis einschließlich der ersten Leerzeile abgeschnitten.
    private static byte[] StripMetaTags(byte[] data)
    {
        // Reads at most 16 bytes, so a short body does not overrun; the check is plain ASCII and
        // case sensitive.
        var head = System.Text.Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 16));
        if (!(head.StartsWith("PROCESSING") || head.StartsWith("PENDING") || head.StartsWith("DONE")))
            return data;
        // Searches for the first CRLF CRLF. Example: "DONE\r\nX: 1\r\n\r\n" followed by data
        // returns only the data; if no blank line exists the input comes back unchanged.
        for (var i = 0; i + 3 < data.Length; i++)
        {
            if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                return data[(i + 4)..];
        }
        return data;
    }

    public async Task ConnectAsync(CancellationToken ct)
    {
        // Calling this again after success does nothing, so ExecuteAsync can call it before every
        // ROP.
        if (_connected) return;
        if (_storeUrl.Length == 0 || UserDn.Length == 0) await DiscoverAsync(ct).ConfigureAwait(false);
        // The body is the user DN as a null-terminated ASCII string, followed by five 32-bit
        // values.
        var writer = new MapiWriter()
            .AsciiZ(UserDn).U32(0).U32(1252).U32(1031).U32(1031).U32(0);
        var response = await PostAsync("Connect", writer.ToArray(), ct).ConfigureAwait(false);
        var reader = new MapiReader(response);
        var status = reader.U32();
        var error = reader.U32();
        // The reply starts with a status word and an error word; the exception carries the error
        // when it is not zero, and the status otherwise.
        if (status != 0 || error != 0)
            throw new MapiException(string.Format(Localization.L.T("Die Verbindung zum Postfach wurde abgelehnt (Status {0:X}, Fehler {1:X})."), status, error),
                error != 0 ? error : status);
        // Set last, so a Connect that failed is retried on the next call.
        _connected = true;
    }

    /// <summary>Probt Anmeldung und Postfachzugriff; liefert eine Beschreibung des Ergebnisses.</summary>
    public static async Task<string> TestAsync(MailAccount account, string password, CancellationToken ct)
    {
        // A throwaway client: it connects, logs on and frees the logon handle, so the whole path
        // is tried once.
        using var client = new MapiClient(account, password);
        await client.ConnectAsync(ct).ConfigureAwait(false);
        var (logon, folders) = await client.LogonAsync(ct).ConfigureAwait(false);
        await client.ReleaseAsync(logon, ct).ConfigureAwait(false);
        return string.Format(Localization.L.T("verbunden mit {0}, Posteingang gefunden"), new Uri(client._storeUrl).Host + (folders.Length > 4 ? string.Empty : "?"));
    }

    /// <summary>Nur die Umgebung aufsuchen: der Server, den das Postfach nach Autodiscover verlangt.</summary>
    public static async Task<string> DiscoverHostAsync(MailAccount account, string password, CancellationToken ct)
    {
        // Runs only Autodiscover and then reads the host of the endpoint it found; no MAPI session
        // is opened.
        using var client = new MapiClient(account, password);
        await client.DiscoverAsync(ct).ConfigureAwait(false);
        return new Uri(client._storeUrl).Host;
    }

    public async Task DisconnectAsync(CancellationToken ct)
    {
        if (!_connected) return;
        // The flag is cleared before the request is sent, so even when Disconnect fails the next
        // ROP call opens a new session.
        _connected = false;
        try
        {
            var writer = new MapiWriter().U32(0);
            await PostAsync("Disconnect", writer.ToArray(), ct).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is MapiException or HttpRequestException or TaskCanceledException) { }
    }

    // ---------- ROP-Schicht ----------

    private async Task<(byte[] Data, uint[] Handles)> ExecuteAsync(byte[] rops, uint[] handles, CancellationToken ct)
    {
        // Connects lazily, so every ROP method works on a new client that has not connected yet.
        await ConnectAsync(ct).ConfigureAwait(false);
        // The inner buffer is a 16-bit size that counts itself plus the ROP bytes, then the ROPs,
        // then one 32-bit entry per handle. Example: 10 ROP bytes with two handles give size 12
        // and 20 bytes in all.
        var inner = new MapiWriter().U16(2 + rops.Length).Bytes(rops);
        foreach (var handle in handles) inner.U32(handle);
        var realBuffer = inner.ToArray();
        // Four 16-bit fields come before the buffer: 0, 4, and the buffer length written twice.
        var body = new MapiWriter()
            .U16(0).U16(4)
            .U16(realBuffer.Length).U16(realBuffer.Length)
            .Bytes(realBuffer)
            .ToArray();
        // The Execute body is a 32-bit value of 3, the body length, the body, a 32-bit value of
        // 262144 and a closing 32-bit zero.
        var payload = new MapiWriter()
            .U32(3).U32((uint)body.Length).Bytes(body)
            .U32(262144)
            .U32(0)
            .ToArray();
        var response = await PostAsync("Execute", payload, ct).ConfigureAwait(false);
        var reader = new MapiReader(response);
        var status = reader.U32();
        var error = reader.U32();
        if (status != 0 || error != 0)
            throw new MapiException(string.Format(Localization.L.T("Der Server lehnte den Abruf ab (Status {0:X}, Fehler {1:X})."), status, error),
                error != 0 ? error : status);
        // One 32-bit value after status and error is skipped; the next one gives the length of the
        // reply buffer.
        reader.U32();
        var responseLength = (int)reader.U32();
        var responseReader = new MapiReader(reader.Bytes(responseLength));
        var raw = new MemoryStream();
        // Each chunk has an 8-byte header; only its flags and its length are used, and the loop
        // stops when fewer than 8 bytes remain.
        while (responseReader.Remaining >= 8)
        {
            responseReader.U16();
            var flags = responseReader.U16();
            var uncompressed = responseReader.U16();
            responseReader.U16();
            var chunk = responseReader.Bytes(uncompressed);
            // Flag bit 1 aborts the call; flag bit 2 means every byte must be XORed with 0xA5;
            // flag bit 4 marks the last chunk. Example: flags 6 restores the bytes and stops after
            // this chunk.
            if ((flags & 1) != 0)
                throw new MapiException(Localization.L.T("Der Server liefert komprimierte Daten, die nicht unterstützt werden."), 0);
            if ((flags & 2) != 0)
            {
                for (var i = 0; i < chunk.Length; i++) chunk[i] ^= 0xA5;
            }
            raw.Write(chunk);
            if ((flags & 4) != 0) break;
        }
        var output = new MapiReader(raw.ToArray());
        // The size field counts its own two bytes, so two are taken off and Math.Max keeps a size
        // of 0 or 1 from going negative.
        var ropBufferSize = output.U16();
        var ropData = output.Bytes(Math.Max(0, ropBufferSize - 2));
        var returned = new List<uint>();
        while (output.Remaining >= 4) returned.Add(output.U32());
        return (ropData, returned.ToArray());
    }

    /// <summary>
    /// Every ROP reply checked here has its 32-bit return code at byte offset 2, after the ROP id
    /// and handle index bytes; offset 2 must lie inside the reply, otherwise BitConverter throws.
    /// </summary>
    private static void Check(byte[] response, int offset, string what)
    {
        var code = BitConverter.ToUInt32(response, offset);
        if (code != 0)
            throw new MapiException(string.Format(Localization.L.T("Der Server meldete bei {0} den Fehler {1:X8}."), what, code), code);
    }

    public async Task<(uint Logon, ulong[] Folders)> LogonAsync(CancellationToken ct)
    {
        // The DN is sent with a trailing null byte, and the length field counts that byte too.
        var parameters = System.Text.Encoding.ASCII.GetBytes(UserDn + "\0");
        var rops = new MapiWriter()
            .U8(0xFE).U8(0).U8(0) // RopLogon für das Postfach des Nutzers
            .U8(0x01)
            .U32(0x01000000)
            .U32(0)
            .U16(parameters.Length)
            .Bytes(parameters)
            .ToArray();
        // The single NoHandle slot is filled by the server with the logon handle, which comes back
        // as handles[0].
        var (data, handles) = await ExecuteAsync(rops, new[] { NoHandle }, ct).ConfigureAwait(false);
        // Antwort: Rop 1, Handle, Rückgabecode, Logon-Flags, 13 Ordnerstart-IDs
        Check(data, 2, "Logon");
        // The folder IDs begin at offset 7: ROP id 1 byte, handle index 1 byte, return code 4
        // bytes, logon flags 1 byte. Thirteen 64-bit IDs are read from there.
        var ids = new MapiReader(data, 7);
        var folders = new ulong[13];
        for (var i = 0; i < folders.Length; i++) folders[i] = ids.U64();
        return (handles[0], folders);
    }

    public async Task<uint> OpenFolderAsync(uint logon, ulong folderId, CancellationToken ct)
    {
        var rops = new MapiWriter()
            .U8(0x02).U8(0).U8(0).U8(0x01) // RopOpenFolder
            .U64(folderId)
            .U8(0)
            .ToArray();
        // The logon handle goes in slot 0 and the new folder handle comes back in slot 1, which
        // matches the trailing 0x01 in the ROP bytes.
        var (data, handles) = await ExecuteAsync(rops, new[] { logon, NoHandle }, ct).ConfigureAwait(false);
        Check(data, 2, "OpenFolder");
        return handles[1];
    }

    public async Task<uint> OpenTableAsync(uint folder, bool hierarchy, bool deep, CancellationToken ct)
    {
        // The first byte is 0x04 for a hierarchy table and 0x05 for a contents table, matching the
        // names passed to Check. The flag byte is 0x04 for a deep hierarchy, 0x00 for a flat one,
        // and always 0x40 for contents.
        var rops = new MapiWriter()
            .U8((byte)(hierarchy ? 0x04 : 0x05)).U8(0).U8(0).U8(0x01)
            .U8((byte)(hierarchy ? (deep ? 0x04 : 0x00) : 0x40))
            .ToArray();
        var (data, handles) = await ExecuteAsync(rops, new[] { folder, NoHandle }, ct).ConfigureAwait(false);
        Check(data, 2, hierarchy ? "GetHierarchyTable" : "GetContentsTable");
        return handles[1];
    }

    public async Task SetColumnsAsync(uint table, uint[] tags, CancellationToken ct)
    {
        // The column count is written as 16 bits, followed by each 32-bit tag; the order of tags
        // must match the columns array later passed to QueryRowsAsync.
        var writer = new MapiWriter().U8(0x12).U8(0).U8(0).U8(0x00).U16(tags.Length);
        foreach (var tag in tags) writer.U32(tag);
        var (data, _) = await ExecuteAsync(writer.ToArray(), new[] { table }, ct).ConfigureAwait(false);
        Check(data, 2, "SetColumns");
    }

    public async Task SortTableAsync(uint table, uint tag, bool descending, CancellationToken ct)
    {
        // A single sort key is written with the tag split into halves, low half first. Example:
        // 0x12340003 is written as 0x0003 and then 0x1234, followed by one direction byte.
        var rops = new MapiWriter()
            .U8(0x13).U8(0).U8(0).U8(0x00)
            .U16(1).U16(0).U16(0)
            .U16((int)tag & 0xFFFF).U16((int)tag >>> 16)
            .U8(descending ? (byte)1 : (byte)0)
            .ToArray();
        var (data, _) = await ExecuteAsync(rops, new[] { table }, ct).ConfigureAwait(false);
        Check(data, 2, "SortTable");
    }

    public async Task<List<object[]>> QueryRowsAsync(uint table, uint[] columns, int count, CancellationToken ct)
    {
        // Asks for up to count rows; the server may return fewer, and the count it actually
        // returned is read from the reply.
        var rops = new MapiWriter().U8(0x15).U8(0).U8(0).U8(0).U8(0x01).U16(count).ToArray();
        var (data, _) = await ExecuteAsync(rops, new[] { table }, ct).ConfigureAwait(false);
        Check(data, 2, "QueryRows");
        // Rows start after a skipped byte and a 16-bit row count, which follow the 6-byte header
        // of ROP id, index and return code.
        var reader = new MapiReader(data, 6);
        reader.U8();
        var returned = reader.U16();
        var rows = new List<object[]>();
        // Rows must be read in order, because each ReadRow advances the shared reader by however
        // much that row takes.
        for (var i = 0; i < returned; i++) rows.Add(ReadRow(reader, columns));
        return rows;
    }

    private static object[] ReadRow(MapiReader r, uint[] columns)
    {
        // A first byte of 1 means every column value is preceded by its own flag byte; any other
        // value means the values follow directly.
        var flagged = r.U8() == 1;
        var values = new object[columns.Length];
        for (var i = 0; i < columns.Length; i++)
        {
            // The low 16 bits of each column tag choose how ReadValue decodes that column.
            var type = (int)columns[i] & 0xFFFF;
            if (flagged)
            {
                var flag = r.U8();
                // Skipped columns stay null in the result array, so callers must expect null for
                // any column.
                if (flag == 0x01) continue; // nicht gefunden
                if (flag == 0x0A) // ein Fehler unter den Spalten-Markierungen
                {
                    r.U32();
                    continue;
                }
            }
            // Flag values other than 0x01 and 0x0A fall through here, and the value is read
            // normally.
            values[i] = ReadValue(r, type);
        }
        return values;
    }

    /// <summary>
    /// Only these types are decoded; any other type throws, and the rest of the row is lost because
    /// its length is unknown.
    /// </summary>
    private static object ReadValue(MapiReader r, int type) => type switch
    {
        0x0002 => (int)r.U16(),
        0x0003 => (int)r.U32(),
        0x000B => r.U8() != 0,
        0x0014 => (long)r.U64(),
        0x0040 => DateTime.FromFileTimeUtc((long)r.U64()),
        0x001F => r.UnicodeZ(),
        0x001E => r.AsciiZ(),
        0x0102 => r.Bytes(r.U16()),
        _ => throw new MapiException(string.Format(Localization.L.T("Unbekannter Eigenschaftstyp {0:X4}."), type), 0),
    };

    public async Task<uint> OpenMessageAsync(uint logon, ulong folderId, ulong messageId, bool write, CancellationToken ct)
    {
        // Writes 0x0FFF, the folder ID, an access byte (0x03 when writing, else 0x00) and then the
        // message ID; the new handle comes back in slot 1.
        var rops = new MapiWriter()
            .U8(0x03).U8(0).U8(0).U8(0x01)
            .U16(0x0FFF)
            .U64(folderId)
            .U8(write ? (byte)0x03 : (byte)0x00)
            .U64(messageId)
            .ToArray();
        var (data, handles) = await ExecuteAsync(rops, new[] { logon, NoHandle }, ct).ConfigureAwait(false);
        Check(data, 2, "OpenMessage");
        return handles[1];
    }

    public async Task<byte[]> ReadPropertyAsync(uint message, uint tag, CancellationToken ct)
    {
        // Opens a stream on the property; the handle index bytes work as in OpenFolderAsync, with
        // the stream handle in slot 1.
        var rops = new MapiWriter().U8(0x2B).U8(0).U8(0).U8(0x01).U32(tag).U8(0).ToArray();
        var (data, handles) = await ExecuteAsync(rops, new[] { message, NoHandle }, ct).ConfigureAwait(false);
        // 8004010F: nicht gefunden
        if (BitConverter.ToUInt32(data, 2) == 0x8004010F) return null;
        Check(data, 2, "OpenStream");
        var stream = handles[1];
        var result = new MemoryStream();
        try
        {
            while (true)
            {
                // Each read asks for at most 0x7000 bytes, and the loop ends on the first reply
                // that reports zero bytes.
                var readRop = new MapiWriter().U8(0x2C).U8(0).U8(0).U16(0x7000).ToArray();
                var (chunk, _) = await ExecuteAsync(readRop, new[] { stream }, ct).ConfigureAwait(false);
                Check(chunk, 2, "ReadStream");
                // The byte count sits at offset 6 and the data starts at offset 8, after the
                // 6-byte header.
                var available = BitConverter.ToUInt16(chunk, 6);
                if (available == 0) break;
                result.Write(chunk, 8, available);
            }
        }
        finally
        {
            // The stream handle is freed even when a read fails or is cancelled.
            await ReleaseAsync(stream, ct).ConfigureAwait(false);
        }
        return result.ToArray();
    }

    public async Task SetReadFlagAsync(uint message, bool read, CancellationToken ct)
    {
        // The last byte is 0x00 to mark the message read and 0x04 to mark it unread.
        var rops = new MapiWriter()
            .U8(0x11).U8(0).U8(0).U8(0).U8(read ? (byte)0x00 : (byte)0x04)
            .ToArray();
        var (data, _) = await ExecuteAsync(rops, new[] { message }, ct).ConfigureAwait(false);
        Check(data, 2, "SetMessageReadFlag");
    }

    public async Task DeleteMessagesAsync(uint folder, IReadOnlyList<ulong> ids, CancellationToken ct)
    {
        // Two zero bytes come before the 16-bit count and the 64-bit message IDs, which act on the
        // folder handle in slot 0.
        var writer = new MapiWriter().U8(0x1E).U8(0).U8(0).U8(0x00).U8(0x00).U16(ids.Count);
        foreach (var id in ids) writer.U64(id);
        var (data, _) = await ExecuteAsync(writer.ToArray(), new[] { folder }, ct).ConfigureAwait(false);
        Check(data, 2, "DeleteMessages");
    }

    public async Task MoveMessagesAsync(uint source, uint target, IReadOnlyList<ulong> ids, CancellationToken ct)
    {
        // The source folder goes in slot 0 and the target folder in slot 1; the trailing 0x01
        // refers to slot 1.
        var writer = new MapiWriter().U8(0x33).U8(0).U8(0).U8(0x01).U16(ids.Count);
        foreach (var id in ids) writer.U64(id);
        // Two zero bytes follow the ID list.
        writer.U8(0x00).U8(0x00);
        var (data, _) = await ExecuteAsync(writer.ToArray(), new[] { source, target }, ct).ConfigureAwait(false);
        Check(data, 2, "MoveCopyMessages");
    }

    public async Task ReleaseAsync(uint handle, CancellationToken ct)
    {
        // Placeholder handles are never sent.
        if (handle == NoHandle) return;
        try
        {
            var rops = new MapiWriter().U8(0x01).U8(0).U8(0).ToArray();
            await ExecuteAsync(rops, new[] { handle }, ct).ConfigureAwait(false);
        }
        catch (MapiException) { }
    }

    /// <summary>
    /// Disposing the HttpClient also disposes the handler it was given, which drops the session
    /// cookies.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
