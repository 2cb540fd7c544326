namespace WelnoTix.MailClient.Winform;

/// <summary>MIME types of attachments and images, and their sizes as shown to the user.</summary>
public static class MimeTypes
{
    /// <summary>The MIME type for a file name by its extension; application/octet-stream when unknown.</summary>
    public static string FromFileName(string fileName) => MimeKit.MimeTypes.GetMimeType(fileName);

    /// <summary>File extension with dot for an image MIME type (".png" when unknown).</summary>
    public static string ImageExtension(string mime)
    {
        switch (mime.ToLowerInvariant())
        {
            case "image/jpeg":
            case "image/jpg":
            case "image/pjpeg":
                return ".jpg";
            case "image/svg+xml":
                return ".svg";
            case "image/x-icon":
            case "image/vnd.microsoft.icon":
                return ".ico";
        }

        return MimeKit.MimeTypes.TryGetExtension(mime, out var extension) ? extension : ".png";
    }

    /// <summary>Human readable size (B, KB, MB).</summary>
    public static string FormatSize(long bytes)
        => bytes < 1024 ? $"{bytes} B"
            : bytes < 1024 * 1024 ? $"{bytes / 1024.0:0} KB"
            : $"{bytes / (1024.0 * 1024):0.0} MB";
}
