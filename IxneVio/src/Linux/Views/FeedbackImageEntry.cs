/*
 * Holds one feedback attachment, image or plain file, for display. The constructor keeps the raw
 * bytes and builds a thumbnail for images only, while files get a paperclip caption. Server-side
 * data and the suggestion id are set afterwards through init properties.
 */
using System;
using System.IO;
using WelnoTix.Feedback.Client;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed class FeedbackImageEntry
{
    public FeedbackImageEntry(string fileName, byte[] data, string label, string tip, bool isImage = true)
    {
        FileName = fileName;
        Data = data;
        Label = label;
        Tip = tip;
        IsImage = isImage;
        // Plain files leave Thumbnail null; images are thumbnailed with 144 as the size argument.
        Thumbnail = isImage ? FeedbackImages.Thumbnail(data, 144) : null;
        var ext = Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant();
        // For example, "report.pdf" gives the paperclip, a newline, then "PDF"; a name without an
        // extension gives only the paperclip.
        FileText = "📎" + (ext.Length > 0 ? Environment.NewLine + ext : string.Empty);
    }

    public string FileName { get; }
    public byte[] Data { get; }
    public string Label { get; }
    public string Tip { get; }
    public Avalonia.Media.Imaging.Bitmap? Thumbnail { get; }

    /// <summary>true = 图片，false = 普通文件。</summary>
    public bool IsImage { get; }
    /// <summary>
    /// Always the opposite of IsImage.
    /// </summary>
    public bool IsFile => !IsImage;
    public string FileText { get; }

    /// <summary>服务器侧的图片附件。</summary>
    public FeedbackImageInfo? Info { get; init; }

    /// <summary>服务器侧的反馈附件。</summary>
    public FeedbackAttachment? Attachment { get; init; }

    /// <summary>关联建议的服务器 id。</summary>
    public string SuggestionId { get; init; } = string.Empty;
}
