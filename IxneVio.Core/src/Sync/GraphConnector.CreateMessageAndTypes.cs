/*
 * Creates a message in a Microsoft Graph mail folder from raw MIME bytes and carries over local
 * state: read, flag, importance, categories and answered or forwarded status. The MIME is parsed
 * with MimeKit and mapped to a JSON payload with extended properties. Attachments go into the
 * create request while a byte budget lasts. The rest are added to the created message afterwards,
 * by a single POST or through a chunked upload session. If a later attachment fails, the new
 * message is permanently deleted and the error is rethrown.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Sync;

// Microsoft-Graph-Konnektor.
public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    // Anlage einer Nachricht. Schlaegt das Nachreichen eines Anhangs fehl, ist die Nachricht dennoch schon
    // im Postfach. Sie wird dann verworfen.
    private static async Task<string> CreateMessageAsync(
        GraphHttp http, FolderItem folder, MailItem item, byte[] mime, CancellationToken ct)
    {
        var message = MessageMapper.Parse(mime);
        var html = message.HtmlBody;
        // The body prefers HTML, then plain text, then an empty string, so the payload always has
        // content.
        var content = html ?? message.TextBody ?? string.Empty;

        var json = new JsonObject
        {
            ["subject"] = message.Subject ?? string.Empty,
            ["body"] = new JsonObject
            {
                // Graph nimmt text und html an. Liegen beide vor, wird die Textfassung verworfen.
                ["contentType"] = html != null ? "html" : "text",
                ["content"] = content,
            },
            ["toRecipients"] = Recipients(MessageMapper.Addresses(message.To)),
            ["ccRecipients"] = Recipients(MessageMapper.Addresses(message.Cc)),
            ["bccRecipients"] = Recipients(MessageMapper.Addresses(message.Bcc)),
            ["replyTo"] = Recipients(MessageMapper.Addresses(message.ReplyTo)),
            ["importance"] = item.Importance switch
            {
                Importance.High => "high",
                Importance.Low => "low",
                _ => "normal",
            },
            ["categories"] = StringArray(item.Categories),
            ["flag"] = new JsonObject
            {
                ["flagStatus"] = item.Flag switch
                {
                    WelnoTix.MailClient.IxneVio.Model.FlagStatus.Flagged => "flagged",
                    WelnoTix.MailClient.IxneVio.Model.FlagStatus.Completed => "complete",
                    _ => "notFlagged",
                },
            },
        };

        // The "from" value is the first From mailbox, or the Sender header when From is empty.
        var sender = message.From.Mailboxes.FirstOrDefault() ?? message.Sender;
        if (sender != null)
            json["from"] = Recipient(new AddressInfo(sender.Name ?? string.Empty, sender.Address));
        // The "sender" value reverses that preference: the Sender header first, then the address
        // chosen for "from".
        var replyAddress = message.Sender ?? sender;
        if (replyAddress != null)
            json["sender"] = Recipient(new AddressInfo(replyAddress.Name ?? string.Empty, replyAddress.Address));
        // The id is normalized and wrapped in angle brackets.
        if (!string.IsNullOrEmpty(message.MessageId))
            json["internetMessageId"] = "<" + MessageMapper.NormalizeMessageId(message.MessageId) + ">";

        var properties = new JsonArray
        {
            new JsonObject { ["id"] = MessageFlagsProperty, ["value"] = item.IsRead ? "1" : "0" },
            new JsonObject { ["id"] = DeliveryTimeProperty, ["value"] = GraphTime(item.ReceivedUtc) },
            new JsonObject { ["id"] = SubmitTimeProperty, ["value"] = GraphTime(item.SentUtc) },
        };
        if (!string.IsNullOrEmpty(message.InReplyTo))
            properties.Add(new JsonObject { ["id"] = InReplyToProperty, ["value"] = "<" + MessageMapper.NormalizeMessageId(message.InReplyTo) + ">" });
        if (message.References.Count > 0)
            properties.Add(new JsonObject
            {
                ["id"] = ReferencesProperty,
                ["value"] = string.Join(" ", message.References.Select(r => "<" + r + ">")),
            });
        // Ist die Nachricht beantwortet und weitergeleitet, bestimmt die juengere Aktion den Wert.
        if (item.IsAnswered || item.IsForwarded)
        {
            // A missing timestamp counts as DateTime.MinValue, and a tie goes to answered because
            // the comparison is strict. For example, answered at 10:00 and forwarded at 10:05
            // gives forwarded = true, and the 10:05 time is used.
            var forwarded = item.IsForwarded
                && (!item.IsAnswered || (item.ForwardedUtc ?? DateTime.MinValue) > (item.AnsweredUtc ?? DateTime.MinValue));
            var acted = forwarded ? item.ForwardedUtc : item.AnsweredUtc;
            properties.Add(new JsonObject { ["id"] = LastVerbProperty, ["value"] = forwarded ? "104" : "102" });
            // If the chosen action has no timestamp, the received time is used so the property
            // always has a value.
            properties.Add(new JsonObject { ["id"] = LastVerbTimeProperty, ["value"] = GraphTime(acted ?? item.ReceivedUtc) });
            properties.Add(new JsonObject { ["id"] = IconIndexProperty, ["value"] = forwarded ? "262" : "261" });
        }
        json["singleValueExtendedProperties"] = properties;

        var attachments = FileAttachments(message);

        // Anhaenge in der Anfrage selbst mitgeben, solange das Budget reicht.
        var later = new List<FileAttachment>();
        var attachmentArray = new JsonArray();
        // The budget is reduced by the UTF-8 size of the body. The raw attachment sizes are then
        // subtracted, not their Base64 size. If the body alone exceeds the budget, room is
        // negative and every attachment is deferred.
        var room = CreateRequestBudget - Encoding.UTF8.GetByteCount(content);
        // This is a greedy pass in MIME order, so a later smaller file can still fit after a large
        // one was deferred. For example, with room 4000 and files of 3000, 2000 and 500 bytes, the
        // first and last go inline and the 2000-byte file is deferred.
        foreach (var file in attachments)
        {
            if (file.Data.Length <= room)
            {
                attachmentArray.Add(AttachmentJson(file));
                room -= file.Data.Length;
            }
            else
            {
                later.Add(file);
            }
        }
        // The key is only set when at least one attachment fits.
        if (attachmentArray.Count > 0)
            json["attachments"] = attachmentArray;

        string id;
        using (var created = await http.SendAsync(HttpMethod.Post,
            Root(folder.Mailbox) + "/mailFolders/" + Escape(folder.RemoteId) + "/messages", json, ct).ConfigureAwait(false))
        {
            // A null response or a response without an id is treated as a failure, because later
            // steps need the id to address the message.
            id = created == null ? string.Empty : Str(created.RootElement, "id");
            if (created == null || id.Length == 0)
                throw new GraphException(HttpStatusCode.InternalServerError, L.T("Die Nachricht wurde ohne Id angelegt."));
            // Weicht das Gelesen-Flag der angelegten Nachricht ab, wird es per PATCH gesetzt.
            if (Bool(created.RootElement, "isRead") != item.IsRead)
                await PatchIgnoreMissingAsync(http, Root(folder.Mailbox) + "/messages/" + Escape(id),
                    new JsonObject { ["isRead"] = item.IsRead }, ct).ConfigureAwait(false);
        }

        // The later attachments and the cleanup both address the message by this path.
        var messagePath = Root(folder.Mailbox) + "/messages/" + Escape(id);
        try
        {
            foreach (var file in later)
                await AddAttachmentAsync(http, messagePath, file, ct).ConfigureAwait(false);
        }
        catch
        {
            // Teilweise übertragene Nachrichten dürfen nicht liegen bleiben.
            try { await http.SendAsync(HttpMethod.Post, messagePath + "/permanentDelete", null, CancellationToken.None).ConfigureAwait(false); }
            catch { /* der anstossende Fehler hat Vorrang */ }
            // The bare throw keeps the original exception. The cleanup uses CancellationToken.None
            // so a cancelled ct does not stop the delete.
            throw;
        }
        return id;
    }

    /// <summary>
    /// The value is formatted as given with a literal Z and is not converted, so callers must pass
    /// UTC values.
    /// </summary>
    private static string GraphTime(DateTime utc)
        => utc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

    // Alle Anhaenge als Name, Typ, Inline-Kennzeichen und dekodierten Inhalt.
    private static List<FileAttachment> FileAttachments(MimeMessage message)
    {
        var result = new List<FileAttachment>();
        foreach (var part in message.BodyParts)
        {
            // Each part gets its own stream, which is disposed at the end of the iteration.
            using var content = new MemoryStream();
            switch (part)
            {
                case MessagePart nested when nested.Message != null:
                {
                    // Eine eingebettete Nachricht wird als message/rfc822-Anhang geschrieben.
                    nested.Message.WriteTo(content);
                    // The whole embedded message is serialized as it is, not decoded.
                    result.Add(new FileAttachment(MessageMapper.AttachmentName(nested), "message/rfc822", null, false, content.ToArray()));
                    break;
                }
                case MimePart mime when mime.Content != null:
                {
                    // Ein reiner Textkoerper ist kein Anhang, alles andere ist Datei, auch ein Inline-Bild.
                    if (part is TextPart && !mime.IsAttachment && string.IsNullOrEmpty(mime.FileName))
                        break;
                    mime.Content.DecodeTo(content);
                    // A part counts as inline only when it has a content id and no attachment
                    // disposition.
                    var inline = !mime.IsAttachment && !string.IsNullOrEmpty(mime.ContentId);
                    result.Add(new FileAttachment(
                        MessageMapper.AttachmentName(mime), mime.ContentType.MimeType,
                        string.IsNullOrEmpty(mime.ContentId) ? null : mime.ContentId, inline, content.ToArray()));
                    break;
                }
            }
        }
        return result;
    }

    // Ein dateibasierter Anhang fuer die Anlage und die Anfuegung einer bestehenden Nachricht.
    private static JsonObject AttachmentJson(FileAttachment a)
    {
        var json = new JsonObject
        {
            ["@odata.type"] = "#microsoft.graph.fileAttachment",
            ["name"] = a.Name,
            ["contentType"] = a.ContentType,
            ["isInline"] = a.IsInline,
            ["contentBytes"] = Convert.ToBase64String(a.Data),
        };
        // contentId is omitted rather than sent as null when the part had none.
        if (a.ContentId != null)
            json["contentId"] = a.ContentId;
        return json;
    }

    // Groessere Anhaenge werden ueber eine Uploadsitzung in Chunks uebertragen, das letzte Stueck darf
    // kleiner sein.
    private static async Task AddAttachmentAsync(
        GraphHttp http, string messagePath, FileAttachment a, CancellationToken ct)
    {
        // Files up to SmallAttachmentSize are sent in one POST as Base64 JSON, and the response is
        // only disposed.
        if (a.Data.Length <= SmallAttachmentSize)
        {
            using var added = await http.SendAsync(HttpMethod.Post, messagePath + "/attachments", AttachmentJson(a), ct).ConfigureAwait(false);
            return;
        }

        // The upload session is described by metadata only; the bytes follow in chunks.
        var item = new JsonObject
        {
            ["attachmentType"] = "file",
            ["name"] = a.Name,
            ["size"] = a.Data.Length,
            ["contentType"] = a.ContentType,
            ["isInline"] = a.IsInline,
        };
        if (a.ContentId != null)
            item["contentId"] = a.ContentId;
        string url;
        using (var session = await http.SendAsync(HttpMethod.Post, messagePath + "/attachments/createUploadSession",
            new JsonObject { ["AttachmentItem"] = item }, ct).ConfigureAwait(false))
            url = session == null ? string.Empty : Str(session.RootElement, "uploadUrl");
        // Without an upload URL there is nowhere to send chunks, so this is raised as an error.
        if (url.Length == 0)
            throw new GraphException(HttpStatusCode.InternalServerError, L.T("Für den Anhang \"{0}\" gab es keine Upload-Adresse.", a.Name));
        // Each chunk is at most UploadChunkSize and the last one takes the remainder. For example,
        // 10 bytes with a chunk size of 4 give offsets 0, 4 and 8 with lengths 4, 4 and 2.
        for (var offset = 0; offset < a.Data.Length; offset += UploadChunkSize)
            await GraphHttp.UploadChunkAsync(url, a.Data, offset,
                Math.Min(UploadChunkSize, a.Data.Length - offset), ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The first full message sync is due one FullMessageSyncInterval after the connector is
    /// created.
    /// </summary>
    private DateTime _nextFullMessageSyncUtc = DateTime.UtcNow + FullMessageSyncInterval;

    /// <summary>
    /// The task never completes on its own and ends only when ct is cancelled, as a cancelled task.
    /// </summary>
    public Task WaitForPushAsync(SyncContext ctx, CancellationToken ct)
        => Task.Delay(Timeout.Infinite, ct);

    /// <summary>
    /// Keys are compared without regard to case.
    /// </summary>
    private readonly Dictionary<string, DateTime> _sentMailboxes =
        new(StringComparer.OrdinalIgnoreCase);

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    private static readonly string[] WellKnown =
        { "inbox", "sentitems", "drafts", "deleteditems", "junkemail", "archive", "outbox" };
    private static readonly TimeSpan FullMessageSyncInterval = TimeSpan.FromMinutes(30);
    private static readonly TimeSpan SentFollowUp = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan DiscoverInterval = TimeSpan.FromHours(1);
    private static readonly TimeSpan LoadedEventsKeep = TimeSpan.FromDays(7);

    /// <summary>
    /// Returns null for an empty address or for one MimeKit cannot parse, so callers must handle
    /// null.
    /// </summary>
    internal static MailboxAddress CreateMailbox(string name, string address)
    {
        try
        {
            return address.Length > 0 ? new MailboxAddress(name, address) : null;
        }
        catch (ParseException)
        {
            return null;
        }
    }

    /// <summary>
    /// With a non-empty mailbox the result is "name (mailbox)", otherwise the name alone.
    /// </summary>
    private static string FormatWithMailbox(string name, string mailbox)
        => mailbox.Length != 0 ? name + " (" + mailbox + ")" : name;

    private sealed class WellKnownIds
    {
        public Dictionary<string, string> Ids { get; set; } = new();
    }

    private sealed class DiscoverState
    {
        public DateTime CheckedUtc { get; set; } = DateTime.MinValue;
    }

    private sealed class GroupSyncState
    {
        public int RepairFormat { get; set; }
        public Dictionary<string, GroupThreadState> Threads { get; set; } = new();
    }

    private sealed class GroupThreadState
    {
        public DateTime Delivered { get; set; }
        public List<string> Posts { get; set; } = new();
    }

    /// <summary>
    /// The defaults describe an automatic reply with status "disabled", empty messages and the
    /// external audience set to "all".
    /// </summary>
    public sealed class AutoReplySettings
    {
        public DateTime? StartUtc { get; set; }
        public DateTime? EndUtc { get; set; }
        public DateTime? ReadUtc { get; set; }
        public string Status { get; set; } = "disabled";
        public string InternalMessage { get; set; } = string.Empty;
        public string ExternalMessage { get; set; } = string.Empty;
        public string ExternalAudience { get; set; } = "all";
    }

    /// <summary>
    /// ContentId is null when the part had none, which AttachmentJson and AddAttachmentAsync use to
    /// omit the field.
    /// </summary>
    private sealed record FileAttachment(string Name, string ContentType, string ContentId, bool IsInline, byte[] Data);
}
