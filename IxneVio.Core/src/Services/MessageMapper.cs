using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using MailKit;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Converts between MailKit's and MimeKit's types and <see cref="MailItem"/> /
/// <see cref="AttachmentInfo"/>. Shared by every backend, because the wire types
/// are identical in both.
/// </summary>
public static partial class MessageMapper
{
    /// <summary>
    /// An overlong body text is cut off rather than stored as-is.
    /// </summary>
    public const int MaxBodyText = 4000;

    /// <summary>
    /// The IMAP keyword that marks a forwarded message. One definition for the
    /// reader, the writer, and the search.
    /// </summary>
    public const string ForwardedKeyword = "$Forwarded";

    public static List<AddressInfo> Addresses(InternetAddressList? list) =>
        list is null ? [] :
            list.Mailboxes.Select(m => new AddressInfo(m.Name ?? string.Empty, m.Address ?? string.Empty)).ToList();

    /// <summary>
    /// Message-ID is compared as a string everywhere, so the angle brackets it is
    /// carried with on the wire are stripped once at this boundary.
    /// </summary>
    public static string NormalizeMessageId(string? id) =>
        (id ?? string.Empty).Trim().Trim('<', '>');

    /// <summary>Importance from the Importance header; the numeric X-Priority form is accepted as well.</summary>
    public static Importance ImportanceFrom(HeaderList? headers)
    {
        if (headers is null) return Importance.Normal;
        string? x = headers[HeaderId.Importance]?.Trim().ToLowerInvariant();
        if (x == "high") return Importance.High;
        if (x == "low") return Importance.Low;
        string? p = headers[HeaderId.XPriority]?.Trim();
        if (!string.IsNullOrEmpty(p))
        {
            // Only the first character counts: "1 (Highest)" and "2" are high, "4" and "5" are
            // low, and "3" or anything else falls through to normal.
            if (p.StartsWith('1') || p.StartsWith('2')) return Importance.High;
            if (p.StartsWith('4') || p.StartsWith('5')) return Importance.Low;
        }
        return Importance.Normal;
    }

    /// <summary>
    /// Fills the metadata half of <paramref name="item"/> from an envelope plus flags.
    /// </summary>
    public static void Apply(MailItem item, IMessageSummary s)
    {
        var env = s.Envelope;
        if (env is not null)
        {
            item.Subject = env.Subject ?? string.Empty;
            // The first From mailbox wins; Sender is used only when From has no mailbox.
            var from = env.From.Mailboxes.FirstOrDefault() ?? env.Sender.Mailboxes.FirstOrDefault();
            item.FromName = from?.Name ?? string.Empty;
            item.FromAddress = from?.Address ?? string.Empty;
            item.To = Addresses(env.To);
            item.Cc = Addresses(env.Cc);
            item.Bcc = Addresses(env.Bcc);
            item.MessageId = NormalizeMessageId(env.MessageId);
            item.InReplyTo = NormalizeMessageId(env.InReplyTo);
            if (env.Date.HasValue) item.SentUtc = env.Date.Value.UtcDateTime;
        }
        // Without a server date the received time falls back to the sent time, which keeps its
        // previous value when the envelope has no date.
        item.ReceivedUtc = s.InternalDate?.UtcDateTime ?? item.SentUtc;
        item.Size = s.Size ?? 0;

        // Flags are applied only when the summary carries them, so a fetch without flags leaves
        // the stored read and answered state untouched.
        if (s.Flags is { } flags) ApplyFlags(item, flags, s.Keywords);

        if (!string.IsNullOrEmpty(s.PreviewText)) item.Preview = HtmlUtil.Preview(s.PreviewText, 200);

        if (s.Body is not null)
        {
            // Attachments are read only when the body structure was fetched; otherwise the
            // existing attachment fields stay as they are.
            var attachments = s.Attachments.ToList();
            item.HasAttachments = attachments.Count > 0;
            item.Attachments = attachments.Select(a => new AttachmentInfo
            {
                FileName = a.FileName ?? L.T("Anhang"),
                ContentType = a.ContentType?.MimeType ?? "application/octet-stream",
                Size = a.Octets,
            }).ToList();
        }

        item.Importance = ImportanceFrom(s.Headers);

        // Thread assembly. References contains the message's complete ancestry in
        // order; the root of the thread is its first entry. Without References the
        // direct predecessor is the closest approximation; without that either, the
        // message roots a thread of its own.
        string? root = s.References?.FirstOrDefault();
        // Example: References "<a@x> <b@x>" gives key "a@x"; with no References but In-Reply-To
        // "<b@x>" the key is "b@x"; with neither it is the message's own id.
        item.ConversationKey = NormalizeMessageId(
            root ?? (item.InReplyTo.Length > 0 ? item.InReplyTo : item.MessageId));
    }

    /// <summary>True when the keyword set carries the forwarded mark.</summary>
    public static bool IsForwarded(IEnumerable<string>? keywords) =>
        keywords is not null &&
        keywords.Contains(ForwardedKeyword, StringComparer.OrdinalIgnoreCase);

    /// <summary>Applies IMAP message flags, plus the keywords that ride along with them, to a <see cref="MailItem"/>.</summary>
    public static void ApplyFlags(MailItem item, MessageFlags flags, IEnumerable<string>? keywords = null)
    {
        item.IsRead = flags.HasFlag(MessageFlags.Seen);
        item.IsAnswered = flags.HasFlag(MessageFlags.Answered);
        // IMAP has no reliable forwarded flag; the mark is kept in the $Forwarded
        // keyword, which rides here with the other keywords.
        if (keywords is not null) item.IsForwarded = IsForwarded(keywords);
        item.IsDraft = flags.HasFlag(MessageFlags.Draft);
        // Only the Flagged state is cleared when the server flag is gone; any other flag status
        // set locally is kept.
        if (flags.HasFlag(MessageFlags.Flagged))
            item.Flag = FlagStatus.Flagged;
        else if (item.Flag == FlagStatus.Flagged)
            item.Flag = FlagStatus.None;
    }

    /// <summary>
    /// Fills body fields from a parsed MIME message.
    /// </summary>
    public static void Apply(MailItem item, MimeMessage message, bool headers)
    {
        if (headers)
        {
            item.Subject = message.Subject ?? string.Empty;
            var from = message.From.Mailboxes.FirstOrDefault() ?? message.Sender;
            item.FromName = from?.Name ?? string.Empty;
            item.FromAddress = from?.Address ?? string.Empty;
            item.To = Addresses(message.To);
            item.Cc = Addresses(message.Cc);
            item.Bcc = Addresses(message.Bcc);
            item.MessageId = NormalizeMessageId(message.MessageId);
            item.InReplyTo = NormalizeMessageId(message.InReplyTo);
            // The date is copied even when the message has none, which yields its minimum value;
            // CreateItem guards against that separately.
            item.SentUtc = message.Date.UtcDateTime;
            item.Importance = ImportanceFrom(message.Headers);
            // The ancestry is carried in full. Reducing it to the immediately
            // preceding message would be wrong: a referenced-but-absent ancestor
            // would leave its descendants in another bucket than an eventual copy
            // of that ancestor.
            string? root = message.References.FirstOrDefault();
            item.ConversationKey = NormalizeMessageId(
                root ?? (item.InReplyTo.Length > 0 ? item.InReplyTo : item.MessageId));
        }

        // Computed even when headers is false, against the address lists already on the item.
        item.DeliveredTo = ExtraRecipients(item, message);

        string? text = message.TextBody;
        // HTML is converted to text only when the plain part is missing or blank.
        if (string.IsNullOrWhiteSpace(text)) text = HtmlUtil.ToText(message.HtmlBody);
        item.BodyText = HtmlUtil.Truncate(text, MaxBodyText);
        // A preview already set from the server summary is kept.
        if (string.IsNullOrEmpty(item.Preview)) item.Preview = HtmlUtil.Preview(text, 200);

        var attachments = AttachmentsOf(message);
        item.HasAttachments = attachments.Count > 0;
        item.Attachments = attachments.Select(a => new AttachmentInfo
        {
            FileName = AttachmentName(a),
            ContentType = a.ContentType?.MimeType ?? "application/octet-stream",
            Size = EstimateSize(a),
        }).ToList();
    }

    // Set on delivery, never in the To or Cc a recipient typed: the sender did not
    // write them.
    private static readonly string[] DeliveryHeaders =
        ["Delivered-To", "X-Original-To", "X-Envelope-To", "Envelope-To"];

    /// <summary>
    /// Recipient addresses that never appeared in the item's own address lists: dispatch
    /// lists and similar, drawn from the message's recipients and the delivery headers.
    /// Capped, and limited to plausible addresses.
    /// </summary>
    public static List<string> ExtraRecipients(MailItem item, MimeMessage message)
    {
        // Known addresses are trimmed and lowercased so the comparison below matches the same
        // normalisation of the candidates.
        var known = new HashSet<string>(
            item.To.Concat(item.Cc).Concat(item.Bcc).Select(a => a.Address.Trim().ToLowerInvariant()),
            StringComparer.Ordinal);
        var seen = new List<string>(message.To.Mailboxes.Concat(message.Cc.Mailboxes)
            .Concat(message.Bcc.Mailboxes).Select(m => m.Address));
        // Delivery headers are matched by name case-insensitively and may each appear several
        // times; a value that does not parse as one mailbox is skipped.
        foreach (var header in message.Headers.Where(h => DeliveryHeaders.Contains(h.Field, StringComparer.OrdinalIgnoreCase)))
            if (MailboxAddress.TryParse(header.Value, out var m)) seen.Add(m.Address);

        // Anything without an @ is dropped, duplicates collapse, and at most five addresses are
        // kept in header order.
        return seen
            .Select(a => a.Trim().ToLowerInvariant())
            .Where(a => a.Contains('@') && !known.Contains(a))
            .Distinct(StringComparer.Ordinal)
            .Take(5)
            .ToList();
    }

    /// <summary>
    /// Walks the parts that count as attachments: those marked as such, plus named
    /// inline parts other than images referenced by Content-ID.
    /// </summary>
    public static List<MimeEntity> AttachmentsOf(MimeMessage message)
        => message.BodyParts.Where(IsAttachmentPart).ToList();

    private static bool IsAttachmentPart(MimeEntity entity)
    {
        // A part with attachment disposition always counts, whatever its type or Content-ID.
        if (entity.IsAttachment) return true;

        // Inline images shown in the message body are not download chips.
        if (entity is not MimePart part || string.IsNullOrEmpty(part.FileName)) return false;

        // Named, not deliberately attached, and carrying Content-ID: an image clients place
        // inline without marking Content-Disposition.
        return !part.ContentType.MediaType.Equals("image", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrEmpty(part.ContentId);
    }

    public static string AttachmentName(MimeEntity entity) => entity switch
    {
        MimePart part => part.FileName ?? part.ContentType?.Name ?? L.T("Anhang"),
        MessagePart mp => (mp.Message?.Subject ?? L.T("Nachricht")) + ".eml",
        _ => entity.ContentType?.Name ?? L.T("Anhang"),
    };

    /// <summary>
    /// Returns zero when the content is missing or its stream cannot report a length.
    /// </summary>
    private static long EstimateSize(MimeEntity entity)
    {
        if (entity is MimePart part && part.Content is { } content)
        {
            var stream = content.Stream;
            if (stream is not null && stream.CanSeek)
            {
                // Example: 4000 encoded bytes give 3000; line breaks in the encoding make this a
                // slight overestimate.
                long raw = stream.Length;
                // Base64 is roughly 4/3 of its payload.
                return part.ContentTransferEncoding == ContentEncoding.Base64 ? raw * 3 / 4 : raw;
            }
        }
        return 0;
    }

    public static MimeMessage Parse(byte[] mime)
    {
        using var ms = new MemoryStream(mime);
        return MimeMessage.Load(ms);
    }

    /// <summary>
    /// True when the HTML refers to inline images (<c>cid:</c>) that the message does not carry.
    /// </summary>
    public static bool MissesInlineImages(MimeMessage message)
    {
        var html = message.HtmlBody;
        if (string.IsNullOrEmpty(html)) return false;

        // Content-IDs are compared without angle brackets and ignoring case, matching the cid:
        // references in the HTML.
        var ids = message.BodyParts
            .Where(p => !string.IsNullOrEmpty(p.ContentId))
            .Select(p => p.ContentId!.Trim('<', '>'))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // One unmatched reference is enough to report missing images.
        return CidRegex().Matches(html).Any(m => !ids.Contains(m.Groups[1].Value));
    }

    [GeneratedRegex(@"src\s*=\s*[""']?cid:([^""'\s>]+)", RegexOptions.IgnoreCase)]
    private static partial Regex CidRegex();

    public static byte[] ToBytes(MimeMessage message)
    {
        // Servers take messages with CRLF line endings only (RFC 5322), whatever the platform writes.
        var options = FormatOptions.Default.Clone();
        options.NewLineFormat = NewLineFormat.Dos;
        using var ms = new MemoryStream();
        message.WriteTo(options, ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Writes the body blob and upgrades the metadata from the parsed MIME. Backends that
    /// downloaded a whole message (POP3) go through here so the list and the body agree.
    /// </summary>
    public static async Task SaveBodyAsync(Storage.IMailStore store, MailItem item, byte[] mime)
    {
        var message = Parse(mime);
        // Header fields are overwritten from the MIME only when the item has neither id nor
        // subject, so metadata already fetched from the server is kept.
        Apply(item, message, headers: string.IsNullOrEmpty(item.MessageId) && string.IsNullOrEmpty(item.Subject));
        // A size already set by the server wins; otherwise the raw download length is used.
        if (item.Size == 0) item.Size = mime.Length;

        // The blob is written before the metadata, so an item never claims BodyAvailable without a
        // stored body.
        await store.PutBlobAsync(item.Id, mime).ConfigureAwait(false);
        // Field-wise update: a change made while this download was in flight is not
        // erased by writing the copy held here. Where the stored document is newer,
        // its own values are carried over.
        var current = await store.GetAsync<MailItem>(Collections.Messages, item.Id).ConfigureAwait(false);
        // Only user-visible state is taken from the newer stored copy; body-derived fields from
        // this parse still replace it.
        if (current is not null && current.ModifiedUtc > item.ModifiedUtc)
        {
            item.FolderId = current.FolderId;
            item.RemoteId = current.RemoteId;
            item.IsRead = current.IsRead;
            item.Flag = current.Flag;
            item.FlagDueUtc = current.FlagDueUtc;
            item.Categories = current.Categories;
            item.IsAnswered = current.IsAnswered;
            item.IsForwarded = current.IsForwarded;
            item.AnsweredUtc = current.AnsweredUtc;
            item.ForwardedUtc = current.ForwardedUtc;
            item.RulesPending = current.RulesPending;
        }
        item.BodyAvailable = true;
        // The fresh timestamp makes this write the newest, so a later download compares against
        // it.
        item.ModifiedUtc = DateTime.UtcNow;
        await store.UpsertAsync(Collections.Messages, item).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds a stored <see cref="MailItem"/> from a MIME message about to be appended
    /// (drafts, sent copies).
    /// </summary>
    public static MailItem CreateItem(MimeMessage message, string accountId, string folderId, long size)
    {
        var item = new MailItem
        {
            AccountId = accountId,
            FolderId = folderId,
            Size = size,
            ReceivedUtc = DateTime.UtcNow,
        };
        Apply(item, message, headers: true);
        // The append time is kept only when the message carries no date.
        if (message.Date != DateTimeOffset.MinValue) item.ReceivedUtc = message.Date.UtcDateTime;
        return item;
    }
}
