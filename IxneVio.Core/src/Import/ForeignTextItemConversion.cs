/*
 * Maps an importer text item onto ForeignTextItem property by property, rebuilding its attachments
 * as ForeignAttachment records in a new list.
 */
using WelnoTix.EmClient.Importer.Model;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Turns the importer's text items into the foreign clients' shape.
/// </summary>
public static class ForeignTextItemConversion {
    /// <summary>
    /// ImageCount and Error are taken over as the item holds them, not recomputed from the body.
    /// </summary>
    public static ForeignTextItem ToForeign(this ImportItem item) {
        return new ForeignTextItem {
            Name        = item.Name,
            SourceLabel = item.SourceLabel,
            Body        = item.Body,
            Styles      = item.Styles,
            Subject     = item.Subject,
            Attachments = item.Attachments
                .Select(a => new ForeignAttachment(a.FileName, a.Content, a.ContentId, a.ContentType))
                .ToList(),
            ImageCount  = item.ImageCount,
            Error       = item.Error
        };
    }
}
