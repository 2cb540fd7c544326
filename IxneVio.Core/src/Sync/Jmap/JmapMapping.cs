/*
 * Maps JMAP Email and Mailbox data onto the mail model and builds keyword patches in the other
 * direction; every member is static and no state is shared. ApplyEmail fills a MailItem field by
 * field from one Email object, using Addresses, First, Date and ImportanceOf for the parsing, and
 * ends by calling ApplyKeywords. ApplyKeywords can also be called on its own for keyword-only
 * updates, and its return value tells whether any visible flag state changed. FlagKeyword turns a
 * "name:value" flag string into the keyword and boolean for a JMAP patch, and Utc formats dates
 * for filters.
 */
using System.Text.Json.Nodes;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Sync.Jmap;

/// <summary>
/// Übersetzt JMAP-Datenstrukturen (RFC 8621) auf unser Mailmodell und umgekehrt.
/// </summary>
public static class JmapMapping
{
    /// <summary>Properties, die wir pro Nachricht anfordern.</summary>
    public static readonly string[] EmailProperties =
    [
        "id", "threadId", "mailboxIds", "keywords", "size", "receivedAt",
        "messageId", "inReplyTo", "references", "sender", "from", "to", "cc",
        "bcc", "subject", "sentAt", "hasAttachment", "preview", "attachments",
        "header:X-Priority:asText", "header:Importance:asText",
    ];

    /// <summary>
    /// ApplyKeywords matches these keyword names case-insensitively.
    /// </summary>
    public const string Seen = "$seen";
    public const string Flagged = "$flagged";
    public const string Answered = "$answered";
    public const string Forwarded = "$forwarded";
    public const string Draft = "$draft";

    /// <summary>Abbildung der JMAP-Rolle auf unseren Ordnertyp; eigene Ordner bleiben None.</summary>
    public static SpecialFolder SpecialOf(string? role) => role?.ToLowerInvariant() switch
    {
        "inbox" => SpecialFolder.Inbox,
        "drafts" => SpecialFolder.Drafts,
        "sent" => SpecialFolder.Sent,
        "trash" => SpecialFolder.Trash,
        "junk" => SpecialFolder.Junk,
        "archive" => SpecialFolder.Archive,
        _ => SpecialFolder.None,
    };

    /// <summary>Befüllt eine bestehende Nachricht aus einem JMAP-Email-Objekt.</summary>
    public static void ApplyEmail(MailItem item, JsonObject e)
    {
        item.Subject = (string?)e["subject"] ?? string.Empty;
        // The first usable "from" address wins, and "sender" is used only when "from" yields none.
        var sender = Addresses(e["from"]).FirstOrDefault() ?? Addresses(e["sender"]).FirstOrDefault();
        item.FromName = sender?.Name ?? string.Empty;
        item.FromAddress = sender?.Address ?? string.Empty;
        item.To = Addresses(e["to"]);
        item.Cc = Addresses(e["cc"]);
        item.Bcc = Addresses(e["bcc"]);
        // A missing or unparsable receivedAt keeps the item's current value, and sentAt then falls
        // back to that possibly just-updated receivedAt.
        item.ReceivedUtc = Date(e["receivedAt"]) ?? item.ReceivedUtc;
        item.SentUtc = Date(e["sentAt"]) ?? item.ReceivedUtc;
        item.Size = (long?)e["size"] ?? 0;
        item.MessageId = MessageMapper.NormalizeMessageId(First(e["messageId"]));
        item.InReplyTo = MessageMapper.NormalizeMessageId(First(e["inReplyTo"]));
        if (!string.IsNullOrEmpty((string?)e["threadId"]))
        {
            // The server's threadId is preferred as the conversation key.
            item.ConversationKey = (string?)e["threadId"]!;
        }
        else
        {
            // Without a threadId, the key is the first non-empty References entry, else InReplyTo
            // if it is non-empty, else the message's own MessageId.
            item.ConversationKey = MessageMapper.NormalizeMessageId(
                First(e["references"]) ?? (item.InReplyTo.Length > 0 ? item.InReplyTo : item.MessageId));
        }
        // An empty or absent preview leaves the existing Preview untouched.
        if (!string.IsNullOrEmpty((string?)e["preview"]))
        {
            item.Preview = HtmlUtil.Preview((string?)e["preview"]!, 200);
        }
        // The Importance header outranks X-Priority.
        item.Importance = ImportanceOf((string?)e["header:Importance:asText"], (string?)e["header:X-Priority:asText"]);
        if (e["attachments"] is JsonArray att)
        {
            // Inline parts without a name are dropped, and non-inline parts without a name get a
            // localized placeholder file name.
            item.Attachments = [.. att.OfType<JsonObject>()
                .Where(a => (string?)a["disposition"] != "inline" || (string?)a["name"] is { Length: > 0 })
                .Select(a => new AttachmentInfo
                {
                    FileName = (string?)a["name"] is { Length: > 0 } name ? name : L.T("Anhang"),
                    ContentType = (string?)a["type"] ?? "application/octet-stream",
                    Size = (long?)a["size"] ?? 0,
                })];
            // Because the flag comes from the filtered list, a message whose only parts are
            // unnamed inline parts counts as having no attachments.
            item.HasAttachments = item.Attachments.Count > 0;
        }
        else
        {
            // The server's hasAttachment is used only when no attachments array was sent.
            item.HasAttachments = (bool?)e["hasAttachment"] ?? false;
        }
        ApplyKeywords(item, e["keywords"] as JsonObject);
    }

    /// <summary>Übernimmt die Flags aus dem JMAP-Schlüsselwörterobjekt. Gibt true zurück,
    /// wenn sich Lese-, Antwort-, Weiterleitungs-, Entwurfs- oder Markierungszustand geändert hat.</summary>
    public static bool ApplyKeywords(MailItem item, JsonObject? keywords)
    {
        // A keyword counts as set when its key is present with any value other than an explicit
        // false, so a null value also counts as set.
        static bool Has(JsonObject? keywords, string keyword) =>
            keywords is not null && keywords.Any(k => k.Key.Equals(keyword, StringComparison.OrdinalIgnoreCase) && (bool?)k.Value != false);
        var previous = (item.IsRead, item.IsAnswered, item.IsForwarded, item.IsDraft, item.Flag);
        item.IsRead = Has(keywords, Seen);
        item.IsAnswered = Has(keywords, Answered);
        item.IsForwarded = Has(keywords, Forwarded);
        item.IsDraft = Has(keywords, Draft);
        // Only the Flagged state is toggled here: with Flag = Complete and no $flagged keyword,
        // the flag stays Complete, while a present $flagged overrides any state.
        if (Has(keywords, Flagged))
        {
            item.Flag = FlagStatus.Flagged;
        }
        else if (item.Flag == FlagStatus.Flagged)
        {
            item.Flag = FlagStatus.None;
        }
        return previous != (item.IsRead, item.IsAnswered, item.IsForwarded, item.IsDraft, item.Flag);
    }

    /// <summary>IMAP-Flaginfo auf einen JMAP-Schlüsselwort-Patch abbilden.
    /// "complete" nimmt den Stern zurück.</summary>
    public static (string Keyword, bool Value) FlagKeyword(string data)
    {
        // The input is "name:value", for example "answered:1" giving ($answered, true) and
        // "complete:1" giving ($flagged, false); a missing value part means false, and any unknown
        // name targets $flagged.
        var parts = data.Split(':');
        var on = parts.ElementAtOrDefault(1) == "1";
        return parts[0] switch
        {
            "answered" => (Answered, on),
            "forwarded" => (Forwarded, on),
            "complete" => (Flagged, false),
            _ => (Flagged, on),
        };
    }

    /// <summary>
    /// Returns an empty list for anything but an array, and entries lacking both name and email are
    /// skipped.
    /// </summary>
    public static List<AddressInfo> Addresses(JsonNode? node) =>
        node is not JsonArray arr ? [] :
        [.. arr.OfType<JsonObject>()
            .Select(a => new AddressInfo((string?)a["name"] ?? string.Empty, (string?)a["email"] ?? string.Empty))
            .Where(a => a.Address.Length > 0 || a.Name.Length > 0)];

    private static string? First(JsonNode? node) => node is JsonArray arr
        ? arr.Select(n => (string?)n).FirstOrDefault(s => !string.IsNullOrEmpty(s))
        : null;

    /// <summary>
    /// AssumeUniversal treats timestamps without an offset as UTC, and empty or unparsable text
    /// returns null so callers can fall back.
    /// </summary>
    public static DateTime? Date(JsonNode? node)
    {
        var text = (string?)node;
        return text is { Length: > 0 } && DateTimeOffset.TryParse(
            text, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var value)
            ? value.UtcDateTime : null;
    }

    /// <summary>Format, das JMAP für Datumswerte im Filter erwartet.</summary>
    public static string Utc(DateTime value) => value.ToUniversalTime()
        .ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);

    private static Importance ImportanceOf(string? importance, string? priority)
    {
        importance = importance?.Trim().ToLowerInvariant();
        if (importance == "high")
        {
            return Importance.High;
        }
        if (importance == "low")
        {
            return Importance.Low;
        }
        // X-Priority is read by its leading digit: "1" or "2" give High, "4" or "5" give Low, and
        // "3" or anything else gives Normal.
        priority = priority?.Trim();
        if (!string.IsNullOrEmpty(priority))
        {
            if (priority.StartsWith('1') || priority.StartsWith('2'))
            {
                return Importance.High;
            }
            if (priority.StartsWith('4') || priority.StartsWith('5'))
            {
                return Importance.Low;
            }
        }
        return Importance.Normal;
    }
}
