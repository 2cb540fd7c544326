/*
 * Copies each attachment of a late-bound mail item into a MimeKit BodyBuilder by saving it to a
 * temporary file, reading the bytes back and deleting the file. An attachment that fails with a
 * COM, binder or IO error is logged and skipped, so the remaining ones still import. The
 * collection and each attachment are released in finally blocks.
 */
#nullable disable
using System.Runtime.InteropServices;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using MailKit.Security;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Import;

public static partial class PstMailImporter
{
    private static void AddAttachments(dynamic item, BodyBuilder builder, string temp)
    {
        var attachments = item.Attachments;
        try
        {
            // The collection is indexed from 1, so index runs from 1 to Count inclusive.
            for (var index = 1; index <= (int)attachments.Count; ++index)
            {
                var attachment = attachments.Item(index);
                try
                {
                    var name = (string)S(attachment.FileName);
                    // The name falls back from FileName to DisplayName to a localized default, and
                    // each later source is used only when the earlier one is blank after trimming.
                    if (name.Length == 0)
                        name = (string)S(attachment.DisplayName);
                    if (name.Length == 0)
                        name = L.T("Anlage");
                    var safe = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
                    // The GUID prefix keeps two attachments with the same name from colliding in
                    // the temp folder.
                    var path = Path.Combine(temp, $"{Guid.NewGuid():N}-{safe}");
                    attachment.SaveAsFile(path);
                    var content = File.ReadAllBytes(path);
                    File.Delete(path);
                    var accessor = attachment.PropertyAccessor;
                    string contentId;
                    try
                    {
                        // A content ID that cannot be read arrives as an empty string rather than
                        // an exception.
                        contentId = (string)Property(accessor, PropContentId);
                    }
                    finally
                    {
                        Release(accessor);
                    }
                    PstImportCommon.AddAttachment(builder, name, content, contentId);
                }
                catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException or IOException)
                { Log.Error("PST-Import: Anlage", ex); }
                finally { Release(attachment); }
            }
        }
        finally { Release(attachments); }
    }

    private static string Property(dynamic accessor, string schema)
    {
        // S turns a null property value into an empty string and trims anything else.
        try { return (string)S(accessor.GetProperty(schema)); }
        catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException) { return string.Empty; }
    }

    private static string S(object value) => value?.ToString()?.Trim() ?? string.Empty;

    private static void Release(object com)
    {
        // Values that are not COM objects are ignored rather than passed to ReleaseComObject.
        if (com is not null && Marshal.IsComObject(com))
            Marshal.ReleaseComObject(com);
    }
}
