/*
 * Synchronizes one account's calendars, task lists and address books with a CalDAV/CardDAV server,
 * in both directions. A pull probes the given address for a principal, reads its home sets and
 * lists their collections with a depth-1 PROPFIND. It then maps each collection onto local folder
 * rows and, per folder, compares listed ETags with stored change keys, fetches stale resources in
 * multiget batches, and upserts or deletes rows. A push sends a single PUT or DELETE for each
 * pending operation. All requests share one cached HttpClient and the `_base` URI, which must be
 * set by discovery or `EnsureBase` before any href is resolved.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Speaks CalDAV and CardDAV against one account's server and maps their collections onto the
/// <see cref="FolderItem"/>/<see cref="CalendarEvent"/>/<see cref="ContactItem"/> tables.
/// </summary>
/// <remarks>
/// <para>
/// <b>Discovery.</b> Some servers publish their CalDAV root at <c>/.well-known/caldav</c>, others do not,
/// so probing starts at the address the user actually gave.
/// </para>
/// </remarks>
public sealed class DavConnector : IAccountConnector, IAsyncDisposable
{
    /// <summary>
    /// XML namespaces for WebDAV, CalDAV and CardDAV, plus the two extension namespaces that carry
    /// the collection ctag and calendar colour. Property lookups in parsed responses combine these
    /// with local names.
    /// </summary>
    private static readonly XNamespace D = "DAV:";
    private static readonly XNamespace C = "urn:ietf:params:xml:ns:caldav";
    private static readonly XNamespace CR = "urn:ietf:params:xml:ns:carddav";
    private static readonly XNamespace CS = "http://calendarserver.org/ns/";
    private static readonly XNamespace A = "http://apple.com/ns/ical/";

    /// <summary>
    /// Number of hrefs sent in one multiget REPORT. For example, 95 stale resources take three
    /// requests carrying 40, 40 and 15 hrefs.
    /// </summary>
    private const int MultigetBatch = 40;

    // A tasks collection shares the URL of its calendar sibling; the marker keeps the two folders apart.
    private const string TaskMarker = "|tasks";

    /// <summary>
    /// Carries the account and its plain password into the request helpers. Discovery and HTTP
    /// setup need nothing more, so `TestAsync` can run them without a full sync context.
    /// </summary>
    private sealed class DavSession
    {
        public DavSession(MailAccount account, string password) { Account = account; Password = password; }
        public MailAccount Account { get; }
        public string Password { get; }
        /// <summary>
        /// Lets methods that hold a `SyncContext` pass it straight to `DavSession` parameters. Each
        /// conversion builds a fresh session from the context's account and password.
        /// </summary>
        public static implicit operator DavSession(SyncContext ctx) => new(ctx.Account, ctx.Password);
    }

    /// <summary>
    /// Lazily built client shared by every request of this connector. It is rebuilt whenever
    /// `_httpKey` no longer matches the account settings.
    /// </summary>
    private HttpClient? _http;
    /// <summary>
    /// Settings string the current `_http` was built from: host, user name, stored protected
    /// password and the certificate flag, joined with '|'.
    /// </summary>
    private string _httpKey = string.Empty;
    /// <summary>
    /// Base URI against which server hrefs are resolved by `Resolve`. Discovery and `EnsureBase`
    /// set it; `Http` clears it on every rebuild.
    /// </summary>
    private Uri? _base;
    /// <summary>
    /// User name recorded by the last successful home-set lookup. `SyncPimAsync` compares it to the
    /// current account.
    /// </summary>
    private string _principalKey = string.Empty;

    /// <summary>
    /// Returns the cached client while the four settings in the key are unchanged. Otherwise it
    /// disposes the old client and builds a new one. Building a new client also clears `_base`, so
    /// hrefs are resolved again only after discovery or `EnsureBase` has run against the new
    /// settings.
    /// </summary>
    private HttpClient Http(DavSession ctx)
    {
        var account = ctx.Account;
        var key = account.IncomingHost + "|" + account.UserName + "|" + account.ProtectedPassword + "|" + account.AcceptAllCertificates;
        if (_http != null && key == _httpKey) return _http;
        _http?.Dispose();
        // Automatic redirects are off so that `SendAsync` can follow them itself and refuse other
        // hosts. Cookies are off, so each request stands alone on the Basic header.
        var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
        if (account.AcceptAllCertificates) handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(100) };
        // The Basic credentials are set once as a default header, so every request and every
        // redirect hop sends them. That is why `IsSameServer` limits which redirects are followed.
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
            "Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(account.UserName + ":" + ctx.Password)));
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
        _httpKey = key;
        _base = null;
        return _http;
    }

    // Built per request rather than handed to HttpClient as a shared instance: HttpRequestMessage must not
    // be sent twice (the redirect loop below sends again), the method word is not a well-known verb,
    // and a body rides on the request rather than on the client.
    private async Task<DavResult> SendAsync(DavSession ctx, string method, Uri uri, string? body, int? depth, CancellationToken ct, Action<HttpRequestMessage>? configure = null)
    {
        var http = Http(ctx);
        // Sends at most five times. A redirect builds a fresh request for the new URI and loops; a
        // sixth hop is never sent and ends in the exception below. For example, 301 then 302 then
        // 207 uses three hops.
        for (var hop = 0; hop < 5; hop++)
        {
            using var request = new HttpRequestMessage(new HttpMethod(method), uri);
            // Depth is sent only when given: 0 for single-resource PROPFINDs, 1 for listings and
            // REPORTs. PUT and DELETE pass null and send no Depth header.
            if (depth is int d) request.Headers.Add("Depth", d.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8);
                // A PUT body gets text/plain as a placeholder here. `PutAsync`'s configure
                // callback then replaces it with text/calendar or text/vcard.
                request.Content.Headers.ContentType = new MediaTypeHeaderValue(method is "PUT" ? "text/plain" : "application/xml") { CharSet = "utf-8" };
            }
            // Runs after the default headers are set, so the callback can override the content
            // type and add conditional headers such as If-None-Match.
            configure?.Invoke(request);
            // The whole body is buffered before the status is inspected, so the multistatus text
            // can be read after the redirect checks.
            using var response = await http.SendAsync(request, HttpCompletionOption.ResponseContentRead, ct).ConfigureAwait(false);
            // Some PHP deployments bounce DAV requests between two spellings of the same directory.
            if (response.StatusCode is HttpStatusCode.Moved or HttpStatusCode.Redirect or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect
                && response.Headers.Location is { } next)
            {
                // Location may be relative; it is resolved against the URI of the request that was
                // just sent, which may itself be a redirect target.
                var target = new Uri(uri, next);
                // The account's credentials ride on every request, so only the same server may be followed.
                if (!IsSameServer(uri, target))
                    throw new HttpRequestException(string.Format(L.T("Der Server leitete auf eine andere Adresse um ({0})."), target.GetLeftPart(UriPartial.Authority)));
                uri = target;
                continue;
            }
            // A 401 becomes `LoginRequiredException` rather than a generic request error,
            // whichever hop produced it.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new LoginRequiredException(L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."));
            // Any status that reaches this point and is not an error (2xx, a 3xx without Location,
            // 404 or 412) is returned to the caller with its status, ETag and Location.
            var result = new DavResult { Status = response.StatusCode, ETag = response.Headers.ETag?.Tag, Location = response.Headers.Location };
            // Only a 207 is parsed. Any other success leaves `Responses` empty, which discovery
            // treats as "no DAV here". Status 404 and 412 are returned rather than thrown:
            // discovery skips a 404, `PutAsync` inspects a 412, and a DELETE of a resource already
            // gone passes.
            if (response.StatusCode == HttpStatusCode.MultiStatus)
                ParseMultistatus(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false), result.Responses);
            else if ((int)response.StatusCode >= 400 && response.StatusCode != HttpStatusCode.NotFound && response.StatusCode != HttpStatusCode.PreconditionFailed)
                throw new HttpRequestException(string.Format(L.T("Der Server antwortete mit {0} auf {1} {2}."), (int)response.StatusCode, method, uri.AbsolutePath));
            return result;
        }
        // Reached only after five consecutive redirects.
        throw new HttpRequestException(L.T("Zu viele Weiterleitungen."));
    }

    // Same host, and either the same scheme and port or a move from http up to https.
    private static bool IsSameServer(Uri from, Uri to) =>
        string.Equals(from.Host, to.Host, StringComparison.OrdinalIgnoreCase)
        && (string.Equals(from.Scheme, to.Scheme, StringComparison.OrdinalIgnoreCase)
            ? from.Port == to.Port
            : from.Scheme == Uri.UriSchemeHttp && to.Scheme == Uri.UriSchemeHttps);

    /// <summary>
    /// One `&lt;response&gt;` of a multistatus: its raw href, the successful properties merged
    /// under one `&lt;prop&gt;`, and a status that is OK unless no propstat succeeded.
    /// </summary>
    private sealed record DavResponse(string Href, XElement Prop, HttpStatusCode Status);

    /// <summary>
    /// Outcome of one `SendAsync`. `Responses` is filled only for a 207; the header values come
    /// straight from the final response.
    /// </summary>
    private sealed class DavResult
    {
        public List<DavResponse> Responses { get; } = [];
        public HttpStatusCode Status { get; init; }
        public string? ETag { get; init; }
        public Uri? Location { get; init; }
    }

    // A response without any successful propstat carries its status on the response element itself.
    private static void ParseMultistatus(string text, List<DavResponse> into)
    {
        XDocument doc;
        // A body that is not valid XML raises a request error, so the caller never mistakes it for
        // an empty multistatus.
        try { doc = XDocument.Parse(text); } catch (System.Xml.XmlException ex) { throw new HttpRequestException(L.T("Der Server lieferte eine unlesbare Antwort."), ex); }
        // Descendants finds `<response>` elements at any depth, not only directly under
        // `<multistatus>`.
        foreach (var response in doc.Descendants(D + "response"))
        {
            var href = response.Element(D + "href")?.Value ?? string.Empty;
            var prop = new XElement(D + "prop");
            var status = HttpStatusCode.OK;
            var matched = false;
            foreach (var block in response.Elements(D + "propstat"))
            {
                // A missing status counts as "200". A status line of fewer than two tokens is also
                // treated as success. "HTTP/1.1 404 Not Found" splits into parts[1] = "404", so
                // that propstat's properties are left out.
                var parts = (block.Element(D + "status")?.Value ?? "200").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || parts[1].StartsWith('2'))
                {
                    matched = true;
                    // Properties from every successful propstat are merged, so a response with one
                    // 200 block and one 404 block keeps the 200 properties and status OK.
                    foreach (var p in block.Elements(D + "prop").Elements()) prop.Add(p);
                }
            }
            if (!matched)
            {
                var parts = (response.Element(D + "status")?.Value ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // With no successful propstat, the status comes from the response-level status
                // line. If that is absent or unparsable it defaults to NotFound, which the ETag
                // listing then skips.
                status = parts.Length >= 2 && int.TryParse(parts[1], out var code) ? (HttpStatusCode)code : HttpStatusCode.NotFound;
            }
            into.Add(new DavResponse(href, prop, status));
        }
    }

    // Collection names are compared path-to-path, ignoring the trailing slash every DAV server adds once.
    private static string Key(string path) => Uri.UnescapeDataString(path).TrimEnd('/');

    /// <summary>
    /// Requires `_base` to be set. A server-relative href such as "/dav/cal/" takes its scheme,
    /// host and port from the base.
    /// </summary>
    private Uri Resolve(string href) => new(_base!, href);

    /// <summary>
    /// Works out where the account's principal, calendar home and contacts home live. The address the user
    /// typed is probed directly; only when it names no path are the usual DAV roots tried after it.
    /// </summary>
    private async Task<(Uri Root, Uri Calendar, Uri? Contacts)> DiscoverAsync(DavSession ctx, CancellationToken ct)
    {
        // The account's incoming host field holds the DAV address; it may be a bare host name or a
        // full URL with a path.
        var host = ctx.Account.IncomingHost.Trim();
        if (host.Length == 0) throw new InvalidOperationException(L.T("Keine Serveradresse angegeben."));
        if (!host.Contains("://")) host = "https://" + host;
        var given = new Uri(host);
        var probes = new List<Uri> { given };
        if (given.AbsolutePath.Trim('/').Length == 0)
        {
            probes.Add(new Uri(given, "/.well-known/caldav"));
            probes.Add(new Uri(given, "/SOGo/dav/"));
            probes.Add(new Uri(given, "/remote.php/dav/"));
            probes.Add(new Uri(given, "/dav/"));
        }
        HttpRequestException? last = null;
        foreach (var candidate in probes)
        {
            try
            {
                // Depth-0 PROPFIND asking only for the principal. A 404 comes back as a status
                // rather than an exception and leads to the next candidate.
                var r = await SendAsync(ctx, "PROPFIND", candidate, "<d:propfind xmlns:d=\"DAV:\"><d:prop><d:current-user-principal/><d:principal-URL/></d:prop></d:propfind>", 0, ct).ConfigureAwait(false);
                if (r.Status != HttpStatusCode.MultiStatus || r.Responses.Count == 0) continue;
                // Set before `Resolve` is called, so the principal href is resolved against the
                // candidate that answered.
                _base = candidate;
                var prop = r.Responses[0].Prop;
                var principalRef = prop.Element(D + "current-user-principal")?.Element(D + "href")?.Value
                                   ?? prop.Element(D + "principal-URL")?.Element(D + "href")?.Value;
                // A server that names no principal is treated as its own principal, and the home
                // sets are then asked of the candidate itself.
                var principal = principalRef != null ? Resolve(principalRef) : candidate;
                // Inside the try, so a request error from the home-set lookup also moves on to the
                // next candidate instead of ending discovery.
                return await HomesAsync(ctx, principal, ct).ConfigureAwait(false);
            }
            catch (HttpRequestException ex) { last = ex; }
        }
        // The last request error wins over the generic message. A run where every candidate just
        // returned non-207 ends with the generic message.
        throw last ?? new HttpRequestException(L.T("Auf dem Server wurde kein CalDAV/CardDAV-Dienst gefunden. Bitte die vollständige Adresse angeben (z. B. https://server/SOGo/dav/)."));
    }

    private async Task<(Uri, Uri, Uri?)> HomesAsync(DavSession ctx, Uri principal, CancellationToken ct)
    {
        // A server may offer only one of calendar-home-set and addressbook-home-set; only their absence
        // together is an error.
        const string props = "<d:propfind xmlns:d=\"DAV:\" xmlns:c=\"urn:ietf:params:xml:ns:caldav\" xmlns:cr=\"urn:ietf:params:xml:ns:carddav\"><d:prop><c:calendar-home-set/><cr:addressbook-home-set/></d:prop></d:propfind>";
        // Depth-0 PROPFIND on the principal for both home sets in one request.
        var r = await SendAsync(ctx, "PROPFIND", principal, props, 0, ct).ConfigureAwait(false);
        if (r.Status != HttpStatusCode.MultiStatus || r.Responses.Count == 0)
            throw new HttpRequestException(L.T("Der Server liefert keine Kalender- oder Adressbuchverzeichnisse."));
        var prop = r.Responses[0].Prop;
        var calendar = prop.Element(C + "calendar-home-set")?.Element(D + "href")?.Value;
        var contacts = prop.Element(CR + "addressbook-home-set")?.Element(D + "href")?.Value;
        if (calendar == null && contacts == null) throw new HttpRequestException(L.T("Der Server liefert keine Kalender- oder Adressbuchverzeichnisse."));
        // Recorded only after both homes are known, so a failed discovery leaves the previous user
        // name in place.
        _principalKey = ctx.Account.UserName;
        // With only one home set, it fills the first slot and the second stays null. With both,
        // each gets its own slot. Callers iterate both slots and tell calendars from address books
        // by resource type, so which slot a home lands in does not matter.
        var homeCalendar = Resolve(calendar ?? contacts!);
        var homeContacts = (calendar != null && contacts != null) ? Resolve(contacts) : null;
        return (principal, homeCalendar, homeContacts);
    }

    // ---------------------------------------------------------------------
    // Collections
    // ---------------------------------------------------------------------

    private sealed class Collection
    {
        /// <summary>
        /// Absolute server path of the collection; it becomes the folder's remote id, with
        /// `TaskMarker` appended for task folders.
        /// </summary>
        public string Path { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        /// <summary>
        /// ARGB value from `ParseColor`; 0 means none was given.
        /// </summary>
        public int Color { get; init; }
        public bool IsAddressBook { get; init; }
        public bool Events { get; init; }
        public bool Tasks { get; init; }
        public bool ReadOnly { get; init; }
        /// <summary>
        /// The getctag value, or the sync-token when there is none, or empty. It is compared with
        /// the folder's stored `SyncState` to skip unchanged collections.
        /// </summary>
        public string Ctag { get; init; } = string.Empty;
    }

    /// <summary>Lists every calendar and address book under each home set.</summary>
    private async Task<List<Collection>> ListCollectionsAsync(DavSession ctx, CancellationToken ct)
    {
        // Discovery runs on every listing, so each pull and each test probes the server afresh.
        var (_, calendar, contacts) = await DiscoverAsync(ctx, ct).ConfigureAwait(false);
        var result = new List<Collection>();
        // Collections are deduplicated by `Key`, so a collection listed under both home sets, or
        // twice in one listing, appears once.
        var seen = new HashSet<string>();
        foreach (var home in new[] { calendar, contacts })
        {
            if (home == null) continue;
            const string props = "<d:propfind xmlns:d=\"DAV:\" xmlns:c=\"urn:ietf:params:xml:ns:caldav\" xmlns:cs=\"http://calendarserver.org/ns/\" xmlns:a=\"http://apple.com/ns/ical/\"><d:prop><d:displayname/><d:resourcetype/><c:supported-calendar-component-set/><cs:getctag/><d:sync-token/><a:calendar-color/><d:current-user-privilege-set/></d:prop></d:propfind>";
            // Depth 1 returns the home itself plus its children; the home has neither calendar nor
            // addressbook resource type and is skipped below.
            var r = await SendAsync(ctx, "PROPFIND", home, props, 1, ct).ConfigureAwait(false);
            foreach (var response in r.Responses)
            {
                var type = response.Prop.Element(D + "resourcetype");
                if (type == null) continue;
                var cal = type.Element(C + "calendar") != null;
                var book = type.Element(CR + "addressbook") != null;
                if (!cal && !book) continue;
                var path = Resolve(response.Href).AbsolutePath;
                if (!seen.Add(Key(path))) continue;
                var comps = response.Prop.Element(C + "supported-calendar-component-set");
                var kinds = comps == null ? null : comps.Elements(C + "comp")
                    .Select(c => ((string?)c.Attribute("name") ?? string.Empty).ToUpperInvariant()).ToList();
                var privsElement = response.Prop.Element(D + "current-user-privilege-set");
                // Read-only only when the privilege set is present and holds none of write, all or
                // write-content at any depth. A server that omits the set leaves the collection
                // writable.
                var readOnly = privsElement != null
                    && privsElement.Descendants().All(p => p.Name != D + "write" && p.Name != D + "all" && p.Name != D + "write-content");
                var name = response.Prop.Element(D + "displayname")?.Value;
                // Without a display name, the last path segment is used. For example,
                // "/dav/cal/work%20team/" gives "work team".
                if (string.IsNullOrWhiteSpace(name)) name = Uri.UnescapeDataString(path.TrimEnd('/').Split('/').Last());
                var ctag = response.Prop.Element(CS + "getctag")?.Value ?? response.Prop.Element(D + "sync-token")?.Value ?? string.Empty;
                var color = response.Prop.Element(A + "calendar-color")?.Value ?? string.Empty;
                result.Add(new Collection
                {
                    Path = path,
                    Name = name.Trim(),
                    Color = ParseColor(color),
                    IsAddressBook = book,
                    Events = cal && (kinds == null || kinds.Count == 0 || kinds.Contains("VEVENT")),
                    Tasks = cal && kinds != null && kinds.Contains("VTODO"),
                    ReadOnly = readOnly,
                    Ctag = ctag,
                });
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the colour as ARGB with full opacity, or 0 when the text does not start with '#'
    /// followed by six hex digits.
    /// </summary>
    private static int ParseColor(string text)
    {
        text = text.Trim();
        // #rrggbbaa; clients keep the alpha byte behind the RGB triple, ARGB is what the stores expect.
        if (text.Length >= 7 && text[0] == '#' && int.TryParse(text.AsSpan(1, 6), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var rgb))
            return unchecked((int)0xFF000000) | rgb;
        return 0;
    }

    // ---------------------------------------------------------------------
    // Pull
    // ---------------------------------------------------------------------

    /// <summary>Events, contacts and tasks only — a DAV account carries no mail.</summary>
    public Task SyncAsync(SyncContext ctx, CancellationToken ct) =>
        ctx.SkipPim ? Task.CompletedTask : SyncPimAsync(ctx, ct);

    /// <inheritdoc />
    public bool SyncsPim => true;

    /// <inheritdoc />
    public async Task SyncPimAsync(SyncContext ctx, CancellationToken ct)
    {
        // Folders are reconciled first, then each wanted folder's items are synced, with a
        // checkpoint and cancellation check between folders.
        var store = ctx.Store;
        ctx.Report(ctx.Account.DisplayName + ": Verzeichnisse");
        // A different address may well be a different server; collections are then looked up fresh.
        if (_principalKey != ctx.Account.UserName) _base = null;
        var collections = await ListCollectionsAsync(ctx, ct).ConfigureAwait(false);
        // The local list is mutated in place: `EnsureFolder` appends new folders to it, and the
        // default pass below reads it.
        var local = await store.GetFoldersAsync(ctx.Account.Id).ConfigureAwait(false);
        var changedFolders = new List<FolderItem>();
        // A calendar and its task list share one URL, so they are told apart by the marker on the remote id.
        var wanted = new List<(Collection Source, FolderItem Folder, FolderKind Kind)>();
        foreach (var collection in collections)
        {
            // One collection can give up to three folders: contacts, calendar and tasks. Each
            // folder is matched to a local row by kind plus remote id.
            if (collection.IsAddressBook) wanted.Add((collection, EnsureFolder(local, ctx.Account, FolderKind.Contacts, collection.Path, collection.Name, collection.Color, collection.ReadOnly, false, changedFolders), FolderKind.Contacts));
            if (collection.Events) wanted.Add((collection, EnsureFolder(local, ctx.Account, FolderKind.Calendar, collection.Path, collection.Name, collection.Color, collection.ReadOnly, false, changedFolders), FolderKind.Calendar));
            if (collection.Tasks)
            {
                // The task folder gets a prefixed name only when the same collection also yields
                // an event folder. Otherwise the two names would be identical in the folder list.
                var name = collection.Events ? L.T("Aufgaben") + " – " + collection.Name : collection.Name;
                wanted.Add((collection, EnsureFolder(local, ctx.Account, FolderKind.Tasks, collection.Path + TaskMarker, name, collection.Color, collection.ReadOnly, false, changedFolders), FolderKind.Tasks));
            }
        }
        // The first folder of each kind becomes the default one.
        foreach (var kind in new[] { FolderKind.Calendar, FolderKind.Contacts, FolderKind.Tasks })
        {
            // The default tuple has a null Folder, so a kind with no wanted folder keeps its
            // current defaults untouched.
            var preferred = wanted.FirstOrDefault(w => w.Kind == kind).Folder;
            if (preferred == null) continue;
            // Every local folder of the kind is visited, including ones about to be deleted.
            // Exactly one wanted folder of each present kind ends up as default.
            foreach (var f in local.Where(f => f.Kind == kind))
            {
                var isDefault = ReferenceEquals(f, preferred);
                if (f.IsDefault == isDefault) continue;
                f.IsDefault = isDefault;
                if (!changedFolders.Contains(f)) changedFolders.Add(f);
            }
        }
        // Folder rows are written before the item loop, which stamps `folder.Id` on every item it
        // stores.
        await store.UpsertManyAsync(Collections.Folders, changedFolders).ConfigureAwait(false);
        // Non-mail folders that came from the server (they have a remote id) but matched no
        // collection this time are removed, their items first.
        foreach (var gone in local.Where(f => f.Kind != FolderKind.Mail && f.RemoteId != null && !wanted.Any(w => ReferenceEquals(w.Folder, f))).ToList())
        {
            await DeleteFolderItemsAsync(store, gone).ConfigureAwait(false);
            await store.DeleteAsync(Collections.Folders, gone.Id, gone.Id).ConfigureAwait(false);
        }
        foreach (var (source, folder, kind) in wanted)
        {
            ct.ThrowIfCancellationRequested();
            // Gives the surrounding sync a point to pause or hand over between collections.
            await ctx.CheckpointAsync(ct).ConfigureAwait(false);
            // A collection whose ctag is unchanged since the last pull costs one PROPFIND and nothing else.
            if (folder.SyncState.Length > 0 && folder.SyncState == source.Ctag && source.Ctag.Length > 0
                && !ctx.ItemsWithPendingChanges.Any()) continue;
            ctx.Report(ctx.Account.DisplayName + ": " + folder.Name);
            switch (kind)
            {
                case FolderKind.Calendar: await SyncEventsAsync(ctx, source, folder, ct).ConfigureAwait(false); break;
                case FolderKind.Contacts: await SyncContactsAsync(ctx, source, folder, ct).ConfigureAwait(false); break;
                case FolderKind.Tasks: await SyncTasksAsync(ctx, source, folder, ct).ConfigureAwait(false); break;
            }
            // The new ctag is stored only after the folder's items synced without an exception. An
            // interrupted pull leaves the old ctag, so the next pull compares again.
            folder.SyncState = source.Ctag;
            folder.LastSyncUtc = DateTime.UtcNow;
            await store.UpsertAsync(Collections.Folders, folder).ConfigureAwait(false);
        }
    }

    // Removing a calendar out from under its items would strand them; the store carries no cascade.
    private static async Task DeleteFolderItemsAsync(IMailStore store, FolderItem folder)
    {
        // Mail folders match no case and have no items deleted here.
        switch (folder.Kind)
        {
            case FolderKind.Calendar: await store.DeleteManyAsync(Collections.Events, StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false); break;
            case FolderKind.Contacts: await store.DeleteManyAsync(Collections.Contacts, StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false); break;
            case FolderKind.Tasks: await store.DeleteManyAsync(Collections.Tasks, StoreQuery.By("FolderId", folder.Id), folder.Id).ConfigureAwait(false); break;
        }
    }

    /// <summary>
    /// Finds the local folder by kind and remote id, or creates one. Changed or new rows are added
    /// to `changed` for the caller to store.
    /// </summary>
    private static FolderItem EnsureFolder(List<FolderItem> local, MailAccount account, FolderKind kind, string remoteId, string name, int color, bool readOnly, bool isDefault, List<FolderItem> changed)
    {
        var folder = local.FirstOrDefault(f => f.Kind == kind && f.RemoteId == remoteId);
        if (folder == null)
        {
            // New folders start with the given default flag. `SyncPimAsync` passes false and
            // settles defaults in a separate pass.
            folder = new FolderItem { AccountId = account.Id, Kind = kind, RemoteId = remoteId, Name = name, Color = color, ReadOnly = readOnly, IsDefault = isDefault };
            // Added to the local list so later lookups in the same pull and the default pass see
            // the new folder.
            local.Add(folder);
            changed.Add(folder);
        }
        else if (folder.Name != name || (color != 0 && folder.Color != color) || folder.ReadOnly != readOnly)
        {
            folder.Name = name; folder.ReadOnly = readOnly;
            if (color != 0) folder.Color = color;
            changed.Add(folder);
        }
        return folder;
    }

    // ---------- events ----------

    private async Task<Dictionary<string, (string Href, string ETag)>> ListEtagsAsync(SyncContext ctx, string collectionPath, bool book, string component, CancellationToken ct)
    {
        // Address books are queried without a filter. Calendars are filtered to the given
        // component (VEVENT or VTODO), so events and tasks in one collection are listed
        // separately.
        var filter = book
            ? "<cr:addressbook-query xmlns:d=\"DAV:\" xmlns:cr=\"urn:ietf:params:xml:ns:carddav\"><d:prop><d:getetag/></d:prop></cr:addressbook-query>"
            : "<c:calendar-query xmlns:d=\"DAV:\" xmlns:c=\"urn:ietf:params:xml:ns:caldav\"><d:prop><d:getetag/></d:prop><c:filter><c:comp-filter name=\"VCALENDAR\"><c:comp-filter name=\"" + component + "\"/></c:comp-filter></c:filter></c:calendar-query>";
        var r = await SendAsync(ctx, "REPORT", Resolve(collectionPath), filter, 1, ct).ConfigureAwait(false);
        var map = new Dictionary<string, (string, string)>();
        foreach (var response in r.Responses)
        {
            // Skips entries that reported no successful properties and the collection's own entry,
            // which some servers include in the listing.
            if (response.Status == HttpStatusCode.NotFound || Key(response.Href) == Key(collectionPath)) continue;
            var etag = response.Prop.Element(D + "getetag")?.Value ?? string.Empty;
            var abs = Resolve(response.Href).AbsolutePath;
            // Keyed by normalized path for comparison with stored remote ids, while the value
            // keeps the absolute path to send back in multiget hrefs. A duplicate key keeps the
            // last entry.
            map[Key(abs)] = (abs, etag);
        }
        return map;
    }

    /// <summary>
    /// Returns ETag and body per normalized path. An empty path list sends no request and returns
    /// an empty map.
    /// </summary>
    private async Task<Dictionary<string, (string ETag, string Data)>> MultigetAsync(SyncContext ctx, string collectionPath, bool book, IReadOnlyList<string> paths, CancellationToken ct)
    {
        var result = new Dictionary<string, (string, string)>();
        for (var i = 0; i < paths.Count; i += MultigetBatch)
        {
            // Hrefs are XML-escaped before being placed in the hand-built request body.
            var hrefs = string.Concat(paths.Skip(i).Take(MultigetBatch).Select(p => "<d:href>" + System.Security.SecurityElement.Escape(p) + "</d:href>"));
            var body = book
                ? "<cr:addressbook-multiget xmlns:d=\"DAV:\" xmlns:cr=\"urn:ietf:params:xml:ns:carddav\"><d:prop><d:getetag/><cr:address-data/></d:prop>" + hrefs + "</cr:addressbook-multiget>"
                : "<c:calendar-multiget xmlns:d=\"DAV:\" xmlns:c=\"urn:ietf:params:xml:ns:caldav\"><d:prop><d:getetag/><c:calendar-data/></d:prop>" + hrefs + "</c:calendar-multiget>";
            var r = await SendAsync(ctx, "REPORT", Resolve(collectionPath), body, 1, ct).ConfigureAwait(false);
            foreach (var response in r.Responses)
            {
                var data = response.Prop.Element(book ? CR + "address-data" : C + "calendar-data")?.Value;
                // A resource returned without data, such as a 404 entry, is left out; its stored
                // rows are then neither updated nor removed by the fetch loop.
                if (string.IsNullOrEmpty(data)) continue;
                result[Key(Resolve(response.Href).AbsolutePath)] = (response.Prop.Element(D + "getetag")?.Value ?? string.Empty, data);
            }
        }
        return result;
    }

    // An exception instance of a series is stored under its resource path, '#' and its recurrence id.
    private static string RemotePath(string remoteId)
    {
        // Example: "/dav/cal/a.ics#X" gives "/dav/cal/a.ics"; an id without '#' is returned
        // unchanged.
        var hash = remoteId.IndexOf('#');
        return hash >= 0 ? remoteId[..hash] : remoteId;
    }

    private async Task SyncEventsAsync(SyncContext ctx, Collection source, FolderItem folder, CancellationToken ct)
    {
        var store = ctx.Store;
        var etags = await ListEtagsAsync(ctx, source.Path, false, "VEVENT", ct).ConfigureAwait(false);
        var existing = (await store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false))
            .Where(e => e.RemoteId != null).ToList();
        // A series master and its exception rows share one resource, so rows are grouped by the
        // normalized resource path.
        var byResource = existing.GroupBy(e => Key(RemotePath(e.RemoteId!))).ToDictionary(g => g.Key, g => g.ToList());
        var stale = new List<string>();
        foreach (var (href, (path, etag)) in etags)
        {
            // A resource whose stored rows all have pending local changes is not fetched, so the
            // server copy cannot overwrite them.
            if (byResource.TryGetValue(href, out var rows) && rows.All(i => ctx.ItemsWithPendingChanges.Contains(i.Id))) continue;
            // A resource is also left alone when the listed ETag is non-empty and equals the
            // change key on one of its stored rows.
            if (byResource.TryGetValue(href, out var rows2) && etag.Length > 0 && rows2.Any(i => i.RemoteChangeKey == etag && !i.IsOccurrence || i.RemoteChangeKey == etag)) continue;
            stale.Add(path);
        }
        var fetched = await MultigetAsync(ctx, source.Path, false, stale, ct).ConfigureAwait(false);
        var incoming = new List<CalendarEvent>();
        var myAddress = ctx.Account.EmailAddress;
        foreach (var (href, (resourceTag, data)) in fetched)
        {
            var parsed = IcsConverter.Parse(data);
            // The remote id uses the path as listed, not the normalized key.
            var resource = etags.TryGetValue(href, out var tag) ? tag.Href : href;
            byResource.TryGetValue(href, out var before);
            var used = new HashSet<string>();
            // Cancelled instances produce no row, and since their ids are not added to `used`
            // their stored rows are deleted below.
            foreach (var p in parsed.Where(p => !p.Cancelled))
            {
                var e = p.Event;
                var remoteId = p.RecurrenceId == null
                    ? resource
                    : resource + "#" + p.RecurrenceId.Value.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture);
                var cached = before?.FirstOrDefault(x => x.RemoteId == remoteId);
                // When a row already exists, its id and local-only state (reminder dismissal,
                // snooze, copy origin) are carried onto the parsed event.
                if (cached != null)
                {
                    e.Id = cached.Id;
                    e.ReminderDismissedUntilUtc = cached.ReminderDismissedUntilUtc;
                    e.SnoozedUntilUtc = cached.SnoozedUntilUtc;
                    e.CopiedFromFolderId = cached.CopiedFromFolderId;
                    e.CopiedFromName = cached.CopiedFromName;
                    // A row with a pending local change keeps its id in `used`, so it is not
                    // deleted, but it is not overwritten either.
                    if (ctx.ItemsWithPendingChanges.Contains(cached.Id)) { used.Add(remoteId); continue; }
                }
                used.Add(remoteId);
                e.AccountId = ctx.Account.Id;
                e.FolderId = folder.Id;
                e.RemoteId = remoteId;
                // Every instance from one resource gets the resource's ETag as change key, which
                // the skip test above compares against.
                e.RemoteChangeKey = resourceTag;
                e.IsOccurrence = false;
                e.SeriesEndUtc = RecurrenceExpander.SeriesEnd(e);
                e.ModifiedUtc = DateTime.UtcNow;
                // The user counts as organizer when there are no attendees, no organizer, or the
                // organizer address equals the account's. Otherwise the user's own attendee
                // response is used, or None if the user is not listed.
                e.MyResponse = e.Attendees.Count == 0 || e.OrganizerAddress.Length == 0 || e.OrganizerAddress.Equals(myAddress, StringComparison.OrdinalIgnoreCase)
                    ? AttendeeResponse.Organizer
                    : e.Attendees.FirstOrDefault(a => a.Address.Equals(myAddress, StringComparison.OrdinalIgnoreCase))?.Response ?? AttendeeResponse.None;
                incoming.Add(e);
            }
            // Rows of this resource that the server no longer carries are dropped.
            foreach (var gone in (before ?? []).Where(x => !used.Contains(x.RemoteId!) && !ctx.ItemsWithPendingChanges.Contains(x.Id)).ToList())
                await store.DeleteAsync(Collections.Events, gone.Id, folder.Id).ConfigureAwait(false);
        }
        await store.UpsertManyAsync(Collections.Events, incoming).ConfigureAwait(false);
        // Each group's first row names its resource. Groups whose resource is missing from the
        // listing are removed row by row, except rows with pending changes.
        foreach (var (_, rows) in byResource)
        {
            if (etags.ContainsKey(Key(RemotePath(rows[0].RemoteId!)))) continue;
            // Resources the server no longer lists go, unless a local change is still pending.
            foreach (var gone in rows.Where(x => !ctx.ItemsWithPendingChanges.Contains(x.Id)).ToList())
                await store.DeleteAsync(Collections.Events, gone.Id, folder.Id).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same listing, fetch and delete cycle as events, with one row per resource. Rows are keyed by
    /// normalized remote id; on duplicates the first row wins.
    /// </summary>
    private async Task SyncContactsAsync(SyncContext ctx, Collection source, FolderItem folder, CancellationToken ct)
    {
        var store = ctx.Store;
        var etags = await ListEtagsAsync(ctx, source.Path, true, string.Empty, ct).ConfigureAwait(false);
        var existing = (await store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false))
            .Where(c => c.RemoteId != null).GroupBy(c => Key(c.RemoteId!)).ToDictionary(g => g.Key, g => g.First());
        var stale = new List<string>();
        foreach (var (href, (path, etag)) in etags)
        {
            // A contact is refetched unless it has a pending local change or its stored change key
            // equals a non-empty listed ETag.
            if (existing.TryGetValue(href, out var c) && (ctx.ItemsWithPendingChanges.Contains(c.Id)
                || (etag.Length > 0 && c.RemoteChangeKey == etag))) continue;
            stale.Add(path);
        }
        var fetched = await MultigetAsync(ctx, source.Path, true, stale, ct).ConfigureAwait(false);
        var incoming = new List<ContactItem>();
        foreach (var (href, (etag, data)) in fetched)
        {
            // Only the first card in a resource is imported; a resource that yields none is
            // skipped and its stored row kept.
            var parsed = VCardConverter.ImportVCard(data).FirstOrDefault();
            if (parsed == null) continue;
            if (existing.TryGetValue(href, out var before)) parsed.Id = before.Id;
            parsed.AccountId = ctx.Account.Id;
            parsed.FolderId = folder.Id;
            parsed.RemoteId = etags.TryGetValue(href, out var t) ? t.Href : href;
            // The change key is the ETag returned with the data, which can be newer than the one
            // from the listing.
            parsed.RemoteChangeKey = etag;
            incoming.Add(parsed);
        }
        await store.UpsertManyAsync(Collections.Contacts, incoming).ConfigureAwait(false);
        // Rows whose resource the server no longer lists are deleted unless a local change is
        // still pending.
        foreach (var (href, c) in existing)
            if (!etags.ContainsKey(href) && !ctx.ItemsWithPendingChanges.Contains(c.Id))
                await store.DeleteAsync(Collections.Contacts, c.Id, folder.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Same cycle as contacts, over VTODO resources of the collection.
    /// </summary>
    private async Task SyncTasksAsync(SyncContext ctx, Collection source, FolderItem folder, CancellationToken ct)
    {
        var store = ctx.Store;
        var etags = await ListEtagsAsync(ctx, source.Path, false, "VTODO", ct).ConfigureAwait(false);
        var existing = (await store.QueryAsync<TaskItem>(Collections.Tasks, StoreQuery.By("FolderId", folder.Id)).ConfigureAwait(false))
            .Where(t => t.RemoteId != null).GroupBy(t => Key(t.RemoteId!)).ToDictionary(g => g.Key, g => g.First());
        var stale = new List<string>();
        foreach (var (href, (path, etag)) in etags)
        {
            if (existing.TryGetValue(href, out var t) && (ctx.ItemsWithPendingChanges.Contains(t.Id)
                || (etag.Length > 0 && t.RemoteChangeKey == etag))) continue;
            stale.Add(path);
        }
        var fetched = await MultigetAsync(ctx, source.Path, false, stale, ct).ConfigureAwait(false);
        var incoming = new List<TaskItem>();
        foreach (var (href, (etag, data)) in fetched)
        {
            var t = DavTasks.Parse(data);
            if (t == null) continue;
            // Reminder dismissal and the linked mail are local-only and carried over from the
            // stored row.
            if (existing.TryGetValue(href, out var before)) { t.Id = before.Id; t.ReminderDismissed = before.ReminderDismissed; t.LinkedMailId = before.LinkedMailId; }
            t.AccountId = ctx.Account.Id;
            t.FolderId = folder.Id;
            t.RemoteId = etags.TryGetValue(href, out var t2) ? t2.Href : href;
            t.RemoteChangeKey = etag;
            incoming.Add(t);
        }
        await store.UpsertManyAsync(Collections.Tasks, incoming).ConfigureAwait(false);
        foreach (var (href, t) in existing)
            if (!etags.ContainsKey(href) && !ctx.ItemsWithPendingChanges.Contains(t.Id))
                await store.DeleteAsync(Collections.Tasks, t.Id, folder.Id).ConfigureAwait(false);
    }

    // ---------------------------------------------------------------------
    // Push
    // ---------------------------------------------------------------------

    private static string CollectionPath(FolderItem folder)
    {
        // Task folders store the collection path plus `TaskMarker`. For example, "/dav/cal/|tasks"
        // gives "/dav/cal/", so tasks are written into the shared calendar collection.
        var p = folder.RemoteId ?? string.Empty;
        return p.EndsWith(TaskMarker, StringComparison.Ordinal) ? p[..^TaskMarker.Length] : p;
    }

    // A stable resource name per logical item: a calendar object's UID is its file name on the server and
    // contact hrefs must not change when the same person is edited twice.
    private static string NewResourcePath(FolderItem folder, string name, string extension)
    {
        // Keeps letters, digits and "-._@". For example, the name "ab c/1@h" becomes "abc1@h". A
        // name with nothing left falls back to a random GUID.
        var safe = new string(name.Where(c => char.IsLetterOrDigit(c) || c is '-' or '.' or '@' or '_').ToArray());
        if (safe.Length == 0) safe = Guid.NewGuid().ToString("N");
        return CollectionPath(folder).TrimEnd('/') + "/" + safe + extension;
    }

    /// <summary>
    /// Returns the absolute path written and its ETag, or an empty ETag when none can be found.
    /// </summary>
    private async Task<(string Href, string ETag)> PutAsync(SyncContext ctx, string path, string contentType, string body, bool isNew, CancellationToken ct)
    {
        // A push may run in a connector that never ran discovery; `EnsureBase` then resolves
        // against the account address.
        EnsureBase(ctx);
        var uri = Resolve(path);
        var r = await SendAsync(ctx, "PUT", uri, body, null, ct, request =>
        {
            request.Content!.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType + "; charset=utf-8");
            // For a new resource, If-None-Match: * makes the server refuse with 412 when the name
            // already exists, instead of overwriting it.
            if (isNew) request.Headers.TryAddWithoutValidation("If-None-Match", "*");
        }).ConfigureAwait(false);
        if (r.Status == HttpStatusCode.PreconditionFailed && isNew)
            throw new InvalidOperationException(L.T("Auf dem Server existiert bereits ein Eintrag mit dieser Kennung."));
        var etag = r.ETag ?? string.Empty;
        // When the PUT response carries no ETag, a depth-0 PROPFIND on the resource reads getetag.
        // A request error there leaves the ETag empty.
        if (etag.Length == 0)
        {
            try
            {
                var head = await SendAsync(ctx, "PROPFIND", uri, "<d:propfind xmlns:d=\"DAV:\"><d:prop><d:getetag/></d:prop></d:propfind>", 0, ct).ConfigureAwait(false);
                etag = head.Responses.FirstOrDefault()?.Prop.Element(D + "getetag")?.Value ?? string.Empty;
            }
            catch (HttpRequestException) { /* some servers answer PUT without an ETag and that is fine */ }
        }
        // The absolute path becomes the item's remote id, in the same form a pull stores.
        return (uri.AbsolutePath, etag);
    }

    /// <summary>
    /// Uses the account address itself as base. Stored remote ids are absolute paths, so only its
    /// scheme, host and port matter.
    /// </summary>
    private void EnsureBase(DavSession ctx)
    {
        if (_base != null) return;
        var host = ctx.Account.IncomingHost.Trim();
        if (!host.Contains("://")) host = "https://" + host;
        _base = new Uri(host);
    }

    /// <summary>
    /// Strips any '#' suffix. A 404 comes back as a status rather than an error, so deleting a
    /// resource already gone succeeds.
    /// </summary>
    private async Task DeleteAsync(DavSession ctx, string remoteId, CancellationToken ct)
    {
        EnsureBase(ctx);
        await SendAsync(ctx, "DELETE", Resolve(RemotePath(remoteId)), null, null, ct).ConfigureAwait(false);
    }

    /// <summary>Never mail: DAV accounts have none, and a stray operation degrades to a no-op.</summary>
    public async Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct)
    {
        var store = ctx.Store;
        // Builds or refreshes the client first: a rebuild clears `_base`, and doing it here makes
        // that happen before `EnsureBase` sets the base for this operation.
        Http(ctx);
        switch (op.Kind)
        {
            case PendingOperationKind.UpsertEvent:
            {
                var e = await store.GetAsync<CalendarEvent>(Collections.Events, op.ItemId).ConfigureAwait(false);
                // Occurrence rows are derived, never saved.
                if (e == null || e.IsOccurrence || (e.RemoteId?.Contains('#') ?? false)) return;
                var folder = await store.GetAsync<FolderItem>(Collections.Folders, e.FolderId).ConfigureAwait(false);
                // Items in local-only or read-only folders are not pushed.
                if (folder?.RemoteId == null || folder.ReadOnly) return;
                // A missing UID is generated before export, so the same UID names the file and
                // appears in the calendar data.
                if (e.ICalUid.Length == 0) e.ICalUid = Guid.NewGuid().ToString("N") + "@ixnevio";
                // An item without a remote id is new and gets the create-only PUT; otherwise its
                // stored path is overwritten.
                var isNew = e.RemoteId == null;
                var path = e.RemoteId ?? NewResourcePath(folder, e.ICalUid, ".ics");
                var (href, etag) = await PutAsync(ctx, path, "text/calendar", IcsConverter.Export(e), isNew, ct).ConfigureAwait(false);
                e.RemoteId = href; e.RemoteChangeKey = etag;
                await store.UpsertAsync(Collections.Events, e).ConfigureAwait(false);
                break;
            }
            case PendingOperationKind.DeleteEvent:
                // Deleting an exception instance sends nothing; only whole resources are deleted
                // on the server.
                if (op.RemoteId.Length > 0 && !op.RemoteId.Contains('#')) await DeleteAsync(ctx, op.RemoteId, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.DeleteContact:
                if (op.RemoteId.Length > 0) await DeleteAsync(ctx, op.RemoteId, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.DeleteTask:
                if (op.RemoteId.Length > 0) await DeleteAsync(ctx, op.RemoteId, ct).ConfigureAwait(false);
                break;
            case PendingOperationKind.UpsertContact:
            {
                var c = await store.GetAsync<ContactItem>(Collections.Contacts, op.ItemId).ConfigureAwait(false);
                // Contact groups are not pushed.
                if (c == null || c.IsGroup) return;
                var folder = await store.GetAsync<FolderItem>(Collections.Folders, c.FolderId).ConfigureAwait(false);
                if (folder?.RemoteId == null || folder.ReadOnly) return;
                var isNew = c.RemoteId == null;
                // New contacts and tasks are named after their local id, while events use their
                // UID.
                var path = c.RemoteId ?? NewResourcePath(folder, c.Id, ".vcf");
                var (href, etag) = await PutAsync(ctx, path, "text/vcard", VCardConverter.ExportVCard([c]), isNew, ct).ConfigureAwait(false);
                c.RemoteId = href; c.RemoteChangeKey = etag;
                await store.UpsertAsync(Collections.Contacts, c).ConfigureAwait(false);
                break;
            }
            case PendingOperationKind.UpsertTask:
            {
                var t = await store.GetAsync<TaskItem>(Collections.Tasks, op.ItemId).ConfigureAwait(false);
                if (t == null) return;
                var folder = await store.GetAsync<FolderItem>(Collections.Folders, t.FolderId).ConfigureAwait(false);
                if (folder?.RemoteId == null || folder.ReadOnly) return;
                var isNew = t.RemoteId == null;
                var path = t.RemoteId ?? NewResourcePath(folder, t.Id, ".ics");
                var (href, etag) = await PutAsync(ctx, path, "text/calendar", DavTasks.Build(t), isNew, ct).ConfigureAwait(false);
                t.RemoteId = href; t.RemoteChangeKey = etag;
                await store.UpsertAsync(Collections.Tasks, t).ConfigureAwait(false);
                break;
            }
        }
    }

    /// <summary>Proves the server is there: the connection form's button.</summary>
    public static async Task<string> TestAsync(MailAccount account, string password, CancellationToken ct)
    {
        // A throwaway connector with its own client, disposed when the test ends.
        await using var connector = new DavConnector();
        var collections = await connector.ListCollectionsAsync(new DavSession(account, password), ct).ConfigureAwait(false);
        // A collection holding both events and tasks is counted in both the calendar and the
        // task-list totals.
        return string.Format(L.T("{0} Kalender, {1} Adressbücher, {2} Aufgabenlisten"),
            collections.Count(c => c.Events), collections.Count(c => c.IsAddressBook), collections.Count(c => c.Tasks));
    }

    /// <summary>
    /// Mail operations have nothing to do here and return null.
    /// </summary>
    public Task<byte[]?> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct) => Task.FromResult<byte[]?>(null);
    public Task<string?> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct) => Task.FromResult<string?>(null);
    /// <summary>
    /// DAV collections offer no push here: this only returns when the token is cancelled.
    /// </summary>
    public Task WaitForPushAsync(SyncContext ctx, CancellationToken ct) => Task.Delay(Timeout.Infinite, ct);
    /// <summary>
    /// Disposes the shared client if one was built; later calls to `Http` would build a new one.
    /// </summary>
    public ValueTask DisposeAsync() { _http?.Dispose(); return ValueTask.CompletedTask; }
}
