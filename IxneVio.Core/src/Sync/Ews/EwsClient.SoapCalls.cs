using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Sync.Ews;

/// <summary>
/// Client for Exchange Web Services (SOAP/XML over HTTPS POST): folders, items, changed items
/// (SyncFolderItems), MIME (GetItem), writing. Authentication with the mailbox user's credentials.
/// </summary>
public sealed class EwsClient : IDisposable
{
    public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    public static readonly XNamespace TypesNamespace = "http://schemas.microsoft.com/exchange/services/2006/types";
    public static readonly XNamespace MessagesNamespace = "http://schemas.microsoft.com/exchange/services/2006/messages";

    /// <summary>Item ids per GetItem request.</summary>
    private const int Batch = 50;

    private readonly HttpClient _http;

    public EwsClient(MailAccount account, string password)
    {
        Endpoint = EndpointOf(account.IncomingHost);
        string user = account.UserName.Length > 0 ? account.UserName : account.EmailAddress;
        HttpClientHandler handler = new()
        {
            Credentials = ExchangeDiscovery.Credential(user, password),
            PreAuthenticate = true,
            UseCookies = true,
            AllowAutoRedirect = false // a redirect means the wrong URL, not "please log in again"
        };
        if (account.AcceptAllCertificates)
            handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio");
        if (account.EmailAddress.Length > 0)
            // Routing hint so the server sends the request to the mailbox's backend.
            _http.DefaultRequestHeaders.TryAddWithoutValidation("X-AnchorMailbox", account.EmailAddress);
    }

    public Uri Endpoint { get; }

    /// <summary>
    /// The mailbox's EWS address: the host, or a full https URL taken verbatim.
    /// Without a path, /EWS/Exchange.asmx is used. Pure.
    /// </summary>
    public static Uri EndpointOf(string text)
    {
        text = text.Trim();
        if (!text.Contains("://")) text = "https://" + text;
        Uri uri = new(text);
        if (uri.AbsolutePath.Trim('/').Length == 0)
            uri = new Uri(uri, "/EWS/Exchange.asmx");
        return uri;
    }

    /// <summary>The server version, learned from the first response (for example "15.1").</summary>
    public string ServerVersion { get; private set; } = "";

    /// <summary>
    /// The local time zone as a Windows time zone ID for the SOAP header. An IANA zone
    /// goes through the system's Windows mapping. Null when the zone has no Windows name.
    /// </summary>
    private static string? WindowsTimeZoneId()
    {
        TimeZoneInfo zone = TimeZoneInfo.Local;
        if (!zone.HasIanaId) return zone.Id; // already a Windows zone name
        return TimeZoneInfo.TryConvertIanaIdToWindowsId(zone.Id, out string? windows) ? windows : null;
    }

    /// <summary>
    /// Posts an operation inside a SOAP envelope and returns the first element of the body.
    /// <paramref name="withTimeZone"/> adds the local time zone to the header.
    /// </summary>
    public async Task<XElement> CallAsync(XElement operation, CancellationToken ct, bool withTimeZone = false)
    {
        XElement header = new(Soap + "Header",
            new XElement(TypesNamespace + "RequestServerVersion", new XAttribute("Version", "Exchange2010_SP2")));
        if (withTimeZone && WindowsTimeZoneId() is string tzId)
            header.Add(new XElement(TypesNamespace + "TimeZoneContext",
                new XElement(TypesNamespace + "TimeZoneDefinition", new XAttribute("Id", tzId))));

        XElement envelope = new(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "soap", Soap),
            new XAttribute(XNamespace.Xmlns + "t", TypesNamespace),
            new XAttribute(XNamespace.Xmlns + "m", MessagesNamespace),
            header,
            new XElement(Soap + "Body", operation));

        using HttpRequestMessage request = new(HttpMethod.Post, Endpoint);
        request.Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting),
            System.Text.Encoding.UTF8, "text/xml");

        using HttpResponseMessage response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new LoginRequiredException(L.T("Anmeldung am Server fehlgeschlagen (Benutzername oder Kennwort falsch)."), null);
        if (response.StatusCode is >= HttpStatusCode.Moved and <= HttpStatusCode.SeeOther
            or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect)
            throw new EwsException(L.T("Der Server leitet die EWS-Adresse weiter ({0}). Bitte die Serveradresse prüfen.",
                response.Headers.Location?.ToString() ?? "-"), "");

        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        XDocument xml;
        try { xml = XDocument.Parse(body); }
        catch (XmlException)
        {
            throw new EwsException(L.T("Der Server antwortete mit {0} und ohne gültige EWS-Antwort. Bitte die Serveradresse prüfen.",
                (int)response.StatusCode), "");
        }

        // A SOAP fault has the same shape whatever the status code: a 500 is the normal
        // transport of the fault hidden inside, not a second error.
        XElement? fault = xml.Descendants(Soap + "Fault").FirstOrDefault();
        if (fault != null)
        {
            string message = fault.Element("faultstring")?.Value ?? fault.Value;
            string code = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseCode")?.Value ?? "";
            throw new EwsException(L.T("Der Server lehnte die Anfrage ab: {0}", message.Trim()), code);
        }
        if (!response.IsSuccessStatusCode)
            throw new EwsException(L.T("Der Server antwortete mit {0} auf {1}.", (int)response.StatusCode,
                operation.Name.LocalName), "");

        XElement? versionInfo = xml.Descendants(TypesNamespace + "ServerVersionInfo").FirstOrDefault();
        if (versionInfo != null)
            ServerVersion = (((string?)versionInfo.Attribute("MajorVersion") ?? "") + "."
                          + ((string?)versionInfo.Attribute("MinorVersion") ?? "")).Trim('.');

        XElement? result = xml.Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();
        if (result == null)
            throw new EwsException(L.T("Der Server lieferte eine leere Antwort."), "");
        return result;
    }

    /// <summary>Every response message of a result element, uniform over the various -Response shapes.</summary>
    public static IEnumerable<XElement> Messages(XElement response)
        => response.Element(MessagesNamespace + "ResponseMessages")?.Elements() ?? Enumerable.Empty<XElement>();

    /// <summary>The response code of a result message ("NoError" when none is tagged).</summary>
    public static string Code(XElement message)
        => message.Element(MessagesNamespace + "ResponseCode")?.Value ?? "NoError";

    /// <summary>True when the result message signals an error (an Error ResponseClass).</summary>
    public static bool IsError(XElement message) => (string?)message.Attribute("ResponseClass") == "Error";

    /// <summary>Throws unless the result message is a success, except codes accepted as non-errors.</summary>
    public static void Check(XElement message, params string[] accepted)
    {
        if (!IsError(message)) return;
        string code = Code(message);
        if (Array.Exists(accepted, allowed => allowed == code)) return;
        string? text = message.Element(MessagesNamespace + "MessageText")?.Value;
        throw new EwsException(string.IsNullOrWhiteSpace(text) ? code : text.Trim() + " (" + code + ")", code);
    }

    /// <summary>Shorthand: one result from <see cref="CallAsync"/>, checked.</summary>
    public async Task<XElement> CallOneAsync(XElement operation, CancellationToken ct, bool withTimeZone = false, params string[] accepted)
    {
        XElement message = Messages(await CallAsync(operation, ct, withTimeZone).ConfigureAwait(false)).FirstOrDefault()
            ?? throw new EwsException(L.T("Der Server lieferte eine leere Antwort."), "");
        Check(message, accepted);
        return message;
    }

    /// <summary>A folder reference by id.</summary>
    public static XElement FolderId(string id) => new(TypesNamespace + "FolderId", new XAttribute("Id", id));

    /// <summary>A well-known folder by distinguished name (inbox, sentitems, deleteditems, drafts).</summary>
    public static XElement Distinguished(string name) => new(TypesNamespace + "DistinguishedFolderId", new XAttribute("Id", name));

    /// <summary>A reference to an existing item.</summary>
    public static XElement ItemId(string id) => new(TypesNamespace + "ItemId", new XAttribute("Id", id));

    /// <summary>A field URI element: "message:Subject", "calendar:Start" ...</summary>
    public static XElement Field(string uri) => new(TypesNamespace + "FieldURI", new XAttribute("FieldURI", uri));

    /// <summary>An indexed field URI.</summary>
    public static XElement Indexed(string uri, string index)
        => new(TypesNamespace + "IndexedFieldURI", new XAttribute("FieldURI", uri), new XAttribute("FieldIndex", index));

    /// <summary>An extended property by tag.</summary>
    public static XElement Extended(int tag, string type)
        => new(TypesNamespace + "ExtendedFieldURI", new XAttribute("PropertyTag", "0x" + tag.ToString("x4", CultureInfo.InvariantCulture)),
            new XAttribute("PropertyType", type));

    /// <summary>
    /// The full folder list through SyncFolderHierarchy, starting from an empty SyncState;
    /// further calls use the sync state until IncludesLastFolderInRange is true.
    /// </summary>
    public async Task<List<EwsFolder>> FoldersAsync(CancellationToken ct)
    {
        Dictionary<string, EwsFolder> result = new();
        string syncState = "";
        for (int round = 0; round < 50; round++)
        {
            XElement hierarchy = new(MessagesNamespace + "SyncFolderHierarchy",
                new XElement(MessagesNamespace + "FolderShape", new XElement(TypesNamespace + "BaseShape", "AllProperties")));
            if (syncState.Length > 0) hierarchy.Add(new XElement(MessagesNamespace + "SyncState", syncState));

            XElement response = await CallOneAsync(hierarchy, ct).ConfigureAwait(false);
            foreach (XElement change in response.Element(MessagesNamespace + "Changes")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                XElement? folder = change.Elements().FirstOrDefault(e => e.Element(TypesNamespace + "FolderId") != null);
                string? folderId = (string?)folder?.Element(TypesNamespace + "FolderId")?.Attribute("Id");
                if (change.Name.LocalName == "Delete")
                {
                    string? deleted = (string?)change.Element(TypesNamespace + "FolderId")?.Attribute("Id");
                    if (deleted != null) result.Remove(deleted);
                    continue;
                }
                if (folder == null || folderId == null) continue;
                string folderClass = folder.Element(TypesNamespace + "FolderClass")?.Value ?? folder.Name.LocalName switch
                {
                    // The server can leave FolderClass off for non-mail folders;
                    // derive it so those keep their identity instead of collapsing to mail.
                    "CalendarFolder" => "IPF.Appointment",
                    "ContactsFolder" => "IPF.Contact",
                    "TasksFolder" => "IPF.Task",
                    "SearchFolder" => "IPF.Search",
                    _ => "IPF.Note"
                };
                if (folder.Name.LocalName == "SearchFolder") continue; // search folders are not listed
                result[folderId] = new EwsFolder(folderId,
                    (string?)folder.Element(TypesNamespace + "ParentFolderId")?.Attribute("Id") ?? "",
                    folder.Element(TypesNamespace + "DisplayName")?.Value ?? "", folderClass);
            }
            syncState = response.Element(MessagesNamespace + "SyncState")?.Value ?? "";
            bool includesLast = response.Element(MessagesNamespace + "IncludesLastFolderInRange")?.Value != "false";
            if (includesLast || syncState.Length == 0) break;
        }
        return result.Values.ToList();
    }

    /// <summary>Distinguished names mapped to their ids (inbox, sentitems, deleteditems).</summary>
    public async Task<Dictionary<string, string>> DistinguishedAsync(IReadOnlyList<string> names, CancellationToken ct)
    {
        XElement response = await CallAsync(new XElement(MessagesNamespace + "GetFolder",
            new XElement(MessagesNamespace + "FolderShape", new XElement(TypesNamespace + "BaseShape", "IdOnly")),
            new XElement(MessagesNamespace + "FolderIds", names.Select(Distinguished))), ct).ConfigureAwait(false);
        Dictionary<string, string> ids = new();
        int i = 0;
        foreach (XElement message in Messages(response))
        {
            string name = i < names.Count ? names[i] : "";
            i++;
            if (IsError(message)) continue;
            string? id = (string?)message.Element(MessagesNamespace + "Folders")?.Elements().FirstOrDefault()
                ?.Element(TypesNamespace + "FolderId")?.Attribute("Id");
            if (id != null && name.Length > 0) ids[name] = id;
        }
        return ids;
    }

    /// <summary>
    /// Changed, new and deleted items since the sync state token, with the requested
    /// additional fields, at most 100 changes per call.
    /// </summary>
    public async Task<EwsChanges> SyncItemsAsync(string folderId, string syncState,
        IEnumerable<string> fields, CancellationToken ct)
    {
        XElement shape = new(MessagesNamespace + "ItemShape", new XElement(TypesNamespace + "BaseShape", "IdOnly"));
        List<XElement> additional = fields.Select(Field).ToList();
        if (additional.Count > 0) shape.Add(new XElement(TypesNamespace + "AdditionalProperties", additional));

        XElement sync = new(MessagesNamespace + "SyncFolderItems", shape,
            new XElement(MessagesNamespace + "SyncFolderId", FolderId(folderId)));
        if (syncState.Length > 0) sync.Add(new XElement(MessagesNamespace + "SyncState", syncState));
        sync.Add(new XElement(MessagesNamespace + "MaxChangesReturned", "100"));

        XElement response = await CallOneAsync(sync, ct).ConfigureAwait(false);
        EwsChanges changes = new()
        {
            SyncState = response.Element(MessagesNamespace + "SyncState")?.Value ?? syncState,
            Done = response.Element(MessagesNamespace + "IncludesLastItemInRange")?.Value != "false"
        };
        foreach (XElement change in response.Element(MessagesNamespace + "Changes")?.Elements() ?? Enumerable.Empty<XElement>())
        {
            switch (change.Name.LocalName)
            {
                case "Create":
                case "Update":
                    XElement? content = change.Elements().FirstOrDefault(); // Message/CalendarItem/Contact/Task
                    string? id = (string?)content?.Element(TypesNamespace + "ItemId")?.Attribute("Id");
                    if (id != null) changes.Upserts.Add((id, content!));
                    break;
                case "Delete":
                    string? deleted = (string?)change.Element(TypesNamespace + "ItemId")?.Attribute("Id");
                    if (deleted != null) changes.Deletes.Add(deleted);
                    break;
                case "ReadFlagChange":
                    string? changed = (string?)change.Element(TypesNamespace + "ItemId")?.Attribute("Id");
                    if (changed != null) changes.ReadChanges.Add((changed, change.Element(TypesNamespace + "IsRead")?.Value == "true"));
                    break;
            }
        }
        return changes;
    }

    /// <summary>Items in batches of 50, each returned as the inner element (Message/CalendarItem/Contact).</summary>
    public async Task<List<XElement>> GetItemsAsync(IReadOnlyList<string> ids, XElement shape, CancellationToken ct)
    {
        List<XElement> items = new();
        for (int offset = 0; offset < ids.Count; offset += Batch)
        {
            XElement get = new(MessagesNamespace + "GetItem", new XElement(shape),
                new XElement(MessagesNamespace + "ItemIds", ids.Skip(offset).Take(Batch).Select(ItemId)));
            XElement response = await CallAsync(get, ct).ConfigureAwait(false);
            foreach (XElement message in Messages(response))
            {
                // Deletions happen between sync and fetch: a missing item is normal, not fatal.
                Check(message, "ErrorItemNotFound", "ErrorInvalidIdMalformed", "ErrorCorruptData", "ErrorItemCorrupt");
                if (IsError(message)) continue;
                XElement? item = message.Element(MessagesNamespace + "Items")?.Elements().FirstOrDefault();
                if (item != null) items.Add(item);
            }
        }
        return items;
    }

    /// <summary>The complete MIME of an item by GetItem, decoded from base64.</summary>
    public async Task<byte[]?> MimeAsync(string id, CancellationToken ct)
    {
        XElement shape = new(MessagesNamespace + "ItemShape", new XElement(TypesNamespace + "BaseShape", "IdOnly"),
            new XElement(TypesNamespace + "IncludeMimeContent", "true"));
        XElement? item = (await GetItemsAsync(new[] { id }, shape, ct).ConfigureAwait(false)).FirstOrDefault();
        string? base64 = item?.Element(TypesNamespace + "MimeContent")?.Value;
        return string.IsNullOrEmpty(base64) ? null : Convert.FromBase64String(base64);
    }

    /// <summary>
    /// Updates an item field by field with "AlwaysOverwrite" (the local change wins).
    /// Calendar items are updated without sending invitations or cancellations, other
    /// items are saved only. The updates are built with <see cref="Set"/> and <see cref="Delete"/>.
    /// </summary>
    public Task UpdateAsync(string id, string itemElement, IEnumerable<XElement> updates,
        CancellationToken ct, bool withTimeZone = false)
    {
        var itemChange = new XElement(TypesNamespace + "ItemChange", ItemId(id),
            new XElement(TypesNamespace + "Updates", updates.Select(u => u.Name.LocalName == "Delete"
                ? new XElement(TypesNamespace + "DeleteItemField", u.Elements().First())
                : new XElement(TypesNamespace + "SetItemField", u.Elements().First(),
                    new XElement(TypesNamespace + itemElement, u.Elements().Skip(1))))));
        var update = new XElement(MessagesNamespace + "UpdateItem", new XAttribute("ConflictResolution", "AlwaysOverwrite"));
        if (itemElement == "CalendarItem")
            update.Add(new XAttribute("SendMeetingInvitationsOrCancellations", "SendToNone"));
        else
            update.Add(new XAttribute("MessageDisposition", "SaveOnly"));
        update.Add(new XElement(MessagesNamespace + "ItemChanges", itemChange));
        return CallOneAsync(update, ct, withTimeZone);
    }

    /// <summary>An update for <see cref="UpdateAsync"/> that sets a field to the given values.</summary>
    public static XElement Set(XElement uri, params XElement[] values) => new("Set", uri, values);

    /// <summary>An update for <see cref="UpdateAsync"/> that deletes a field.</summary>
    public static XElement Delete(XElement uri) => new("Delete", uri);

    /// <summary>
    /// Creates an item in a folder; the new id from the response. Calendar items are
    /// created without sending invitations, other items are saved only.
    /// </summary>
    public async Task<string?> CreateAsync(XElement item, XElement folder, CancellationToken ct, bool withTimeZone = false)
    {
        XElement create = new(MessagesNamespace + "CreateItem");
        if (item.Name.LocalName == "CalendarItem")
            create.Add(new XAttribute("SendMeetingInvitations", "SendToNone"));
        else
            create.Add(new XAttribute("MessageDisposition", "SaveOnly"));
        create.Add(new XElement(MessagesNamespace + "SavedItemFolderId", folder), new XElement(MessagesNamespace + "Items", item));

        XElement response = await CallOneAsync(create, ct, withTimeZone).ConfigureAwait(false);
        return (string?)response.Element(MessagesNamespace + "Items")?.Elements().FirstOrDefault()?
            .Element(TypesNamespace + "ItemId")?.Attribute("Id");
    }

    /// <summary>
    /// Sends MIME; with saveCopy the server puts a copy of the message in Sent Items.
    /// </summary>
    public Task SendMimeAsync(byte[] mime, bool saveCopy, CancellationToken ct)
    {
        XElement create = new(MessagesNamespace + "CreateItem",
            new XAttribute("MessageDisposition", saveCopy ? "SendAndSaveCopy" : "SendOnly"));
        if (saveCopy) create.Add(new XElement(MessagesNamespace + "SavedItemFolderId", Distinguished("sentitems")));
        create.Add(new XElement(MessagesNamespace + "Items",
            new XElement(TypesNamespace + "Message", new XElement(TypesNamespace + "MimeContent",
                new XAttribute("CharacterSet", "UTF-8"), Convert.ToBase64String(mime)))));
        return CallOneAsync(create, ct);
    }

    /// <summary>Hard delete; already-missing items count as done.</summary>
    public Task DeleteItemAsync(XElement id, CancellationToken ct)
        => CallOneAsync(new XElement(MessagesNamespace + "DeleteItem",
            new XAttribute("DeleteType", "HardDelete"),
            new XAttribute("SendMeetingCancellations", "SendToNone"),
            new XAttribute("AffectedTaskOccurrences", "AllOccurrences"),
            new XElement(MessagesNamespace + "ItemIds", id)), ct, accepted: "ErrorItemNotFound");

    /// <summary>Moves an item; the new id from the response.</summary>
    public async Task<string?> MoveItemAsync(string id, string targetFolderId, CancellationToken ct)
    {
        XElement response = await CallOneAsync(new XElement(MessagesNamespace + "MoveItem",
            new XElement(MessagesNamespace + "ToFolderId", FolderId(targetFolderId)),
            new XElement(MessagesNamespace + "ItemIds", ItemId(id))), ct, accepted: "ErrorItemNotFound").ConfigureAwait(false);
        return (string?)response.Element(MessagesNamespace + "Items")?.Elements().FirstOrDefault()?
            .Element(TypesNamespace + "ItemId")?.Attribute("Id");
    }

    /// <summary>Creates a mail folder; parentId null is the mailbox root.</summary>
    public async Task<string?> CreateFolderAsync(string? parentId, string name, CancellationToken ct)
    {
        XElement response = await CallOneAsync(new XElement(MessagesNamespace + "CreateFolder",
            new XElement(MessagesNamespace + "ParentFolderId", parentId != null ? FolderId(parentId) : Distinguished("msgfolderroot")),
            new XElement(MessagesNamespace + "Folders", new XElement(TypesNamespace + "Folder",
                new XElement(TypesNamespace + "FolderClass", "IPF.Note"), new XElement(TypesNamespace + "DisplayName", name)))), ct).ConfigureAwait(false);
        return (string?)response.Element(MessagesNamespace + "Folders")?.Elements().FirstOrDefault()?
            .Element(TypesNamespace + "FolderId")?.Attribute("Id");
    }

    public Task RenameFolderAsync(string id, string name, CancellationToken ct)
        => CallOneAsync(new XElement(MessagesNamespace + "UpdateFolder",
            new XElement(MessagesNamespace + "FolderChanges", new XElement(TypesNamespace + "FolderChange", FolderId(id),
                new XElement(TypesNamespace + "Updates", new XElement(TypesNamespace + "SetFolderField",
                    Field("folder:DisplayName"), new XElement(TypesNamespace + "Folder",
                        new XElement(TypesNamespace + "DisplayName", name))))))), ct);

    /// <summary>Moves a folder; parentId null is the mailbox root. The folder id from the response.</summary>
    public async Task<string?> MoveFolderAsync(string id, string? parentId, CancellationToken ct)
    {
        XElement response = await CallOneAsync(new XElement(MessagesNamespace + "MoveFolder",
            new XElement(MessagesNamespace + "ToFolderId", parentId != null ? FolderId(parentId) : Distinguished("msgfolderroot")),
            new XElement(MessagesNamespace + "FolderIds", FolderId(id))), ct).ConfigureAwait(false);
        return (string?)response.Element(MessagesNamespace + "Folders")?.Elements().FirstOrDefault()?
            .Element(TypesNamespace + "FolderId")?.Attribute("Id");
    }

    public Task DeleteFolderAsync(string id, CancellationToken ct)
        => CallOneAsync(new XElement(MessagesNamespace + "DeleteFolder",
            new XAttribute("DeleteType", "HardDelete"),
            new XElement(MessagesNamespace + "FolderIds", FolderId(id))), ct, accepted: ["ErrorItemNotFound", "ErrorFolderNotFound"]);

    /// <summary>Hard-deletes everything in the folder, subfolders included.</summary>
    public Task EmptyFolderAsync(string id, CancellationToken ct)
        => CallOneAsync(new XElement(MessagesNamespace + "EmptyFolder",
            new XAttribute("DeleteType", "HardDelete"),
            new XAttribute("DeleteSubFolders", "true"),
            new XElement(MessagesNamespace + "FolderIds", FolderId(id))), ct);

    /// <summary>
    /// The occurrences of a calendar folder within a window, already expanded by the
    /// server (each occurrence its own element), with start, UID and item type.
    /// </summary>
    public async Task<List<XElement>> CalendarViewAsync(string folderId, DateTime fromUtc, DateTime toUtc,
        CancellationToken ct)
    {
        XElement response = await CallOneAsync(new XElement(MessagesNamespace + "FindItem",
            new XAttribute("Traversal", "Shallow"),
            new XElement(MessagesNamespace + "ItemShape", new XElement(TypesNamespace + "BaseShape", "IdOnly"),
                new XElement(TypesNamespace + "AdditionalProperties", Field("calendar:Start"), Field("calendar:UID"),
                    Field("calendar:CalendarItemType"))),
            new XElement(MessagesNamespace + "CalendarView",
                new XAttribute("StartDate", fromUtc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'",
                    CultureInfo.InvariantCulture)),
                new XAttribute("EndDate", toUtc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'",
                    CultureInfo.InvariantCulture))),
            new XElement(MessagesNamespace + "ParentFolderIds", FolderId(folderId))), ct).ConfigureAwait(false);
        return response.Element(MessagesNamespace + "RootFolder")?.Element(TypesNamespace + "Items")?.Elements().ToList() ?? new();
    }

    public void Dispose() => _http.Dispose();
}
