using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ein Outlook-Element als Zeile einer Auswahlliste.</summary>
public sealed class OutlookItemRow
{
    public OutlookItemKind Kind { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Detail { get; init; } = string.Empty;
    public string Folder { get; init; } = string.Empty;
    /// <summary>
    /// The null! default means Item must be set at creation. Its type depends on Kind and is kept
    /// as object so that any picked element fits.
    /// </summary>
    public object Item { get; init; } = null!;
}

/// <summary>Ein eingefügtes Outlook-Element als Anhang und optional als HTML für den Mailtext.</summary>
public sealed class OutlookItemInsertion
{
    /// <summary>
    /// The null! default means every insertion must carry an attachment. Html is optional and stays
    /// null when nothing goes into the text.
    /// </summary>
    public ComposeAttachment Attachment { get; init; } = null!;
    public string? Html { get; init; }
}
