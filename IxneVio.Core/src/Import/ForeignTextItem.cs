namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// A snippet, a form-letter template, a signature - the bodies a client
/// stores as HTML, in one shape so they can share one way of writing
/// them down.
/// </summary>
public sealed class ForeignTextItem {
    public required string Name { get; init; }

    /// <summary>Where it came from, for reporting.</summary>
    public string SourceLabel { get; init; } = string.Empty;

    /// <summary>
    /// Holds HTML; plain text has to go through PlainToHtml before it is stored here.
    /// </summary>
    public string Body { get; init; } = string.Empty;

    /// <summary>CSS that belongs to the body; empty when there is none.</summary>
    public string Styles { get; init; } = string.Empty;

    /// <summary>A template's subject line; empty for anything else.</summary>
    public string Subject { get; init; } = string.Empty;

    /// <summary>Files that travel with the item, such as images the body
    /// points at.</summary>
    public List<ForeignAttachment> Attachments { get; init; } = [];

    /// <summary>How many <c>&lt;img</c> the body carries.</summary>
    public int ImageCount { get; init; }

    /// <summary>What went wrong when this item did not come through
    /// properly; null when it did.</summary>
    public string? Error { get; init; }
}

/// <summary>
/// A file carried with a text item: its name, its bytes, the content id
/// the body refers to it by, and its media type.
/// </summary>
public sealed record ForeignAttachment(
    string FileName, byte[] Content, string ContentId, string ContentType);
