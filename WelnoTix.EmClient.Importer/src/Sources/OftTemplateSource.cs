/*
 * Turns Outlook .oft templates into ImportItem records by driving Outlook through late-bound COM.
 * Scan filters the given paths and starts or attaches to Outlook once. For each file, Read opens
 * the template, converts its HTML body and passes the still-open item to ReadAttachments.
 * ReadAttachments saves each attachment into a per-instance temp folder, reads its bytes back and
 * deletes the copy. The Outlook object and the temp folder stay shared across scans until Dispose
 * releases them.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using WelnoTix.EmClient.Importer.Conversion;
using WelnoTix.EmClient.Importer.Model;

namespace WelnoTix.EmClient.Importer.Sources;

/// <summary>
/// Liest Outlook-Mail-Vorlagen (.oft) ueber die Outlook-Automation.
///
/// COM-Ablauf: ein Outlook starten (bestehendes wird genutzt und am
/// Ende nur beendet, wenn wir es selbst gestartet haben),
/// Mails per CreateItemFromTemplate oeffnen, HTMLBody lesen, die
/// Inline-Bilder aus den Anlagen ziehen und jedes COM-Objekt
/// freigeben – Outlook bleibt sonst im Hintergrund haengen.
/// </summary>
public sealed class OftTemplateSource : IDisposable
{
    private const int OlDiscard = 1;

    // MAPI-Eigenschaften einer Anlage: Content-ID (Inline-Referenz)
    // und Mime-Typ
    private const string AttachContentIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
    private const string AttachMimeTagProperty = "http://schemas.microsoft.com/mapi/proptag/0x370E001F";

    private dynamic? _outlook;
    /// <summary>
    /// True only when no OUTLOOK process existed at start, so Dispose quits just an instance this
    /// object launched.
    /// </summary>
    private bool _startedOutlook;

    /// <summary>
    /// A fresh GUID per instance keeps two importers from sharing or deleting each other's
    /// attachment copies.
    /// </summary>
    private readonly string _tempRoot =
        Path.Combine(Path.GetTempPath(), "WelnoTix.EmClient.Importer",
                     Guid.NewGuid().ToString("N"));

    /// <summary>Gibt es eine installierte Outlook-Version?</summary>
    public static bool IsOutlookAvailable =>
        Type.GetTypeFromProgID("Outlook.Application") is not null;

    /// <summary>Standard-Vorlagenordner von Outlook</summary>
    public static string DefaultFolder => OutlookPfade.Vorlagenordner;

    public static IEnumerable<string> FindTemplateFiles(string? folder = null)
    {
        // A missing folder yields an empty sequence rather than an exception.
        folder ??= DefaultFolder;
        if (!Directory.Exists(folder))
        {
            return [];
        }

        // Only the top level is searched, and paths are sorted case-insensitively under the
        // current culture.
        return Directory.EnumerateFiles(folder, "*.oft",
                                        SearchOption.TopDirectoryOnly)
                        .OrderBy(f => f, StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Erzeugt fuer die vorhandenen Vorlagen-Dateien je ein Element
    /// (Name, Betreff, HTML, Anlagen). Liefert die, bei denen das
    /// Oeffnen gescheitert ist, mit Error gefuellt statt Body.
    /// </summary>
    public IEnumerable<ImportItem> Scan(
        IEnumerable<string> files,
        IProgress<string>? progress = null)
    {
        // Scan is an iterator, so nothing runs until enumeration starts; an empty list then ends
        // without creating the temp folder or starting Outlook.
        var usable = files.Where(File.Exists).ToList();
        if (usable.Count == 0)
        {
            yield break;
        }

        Directory.CreateDirectory(_tempRoot);
        // A failure here throws InvalidOperationException from the enumerator instead of marking
        // an item.
        StartOutlook();

        foreach (var file in usable)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            progress?.Report("Vorlage: " + name);

            var item = new ImportItem
            {
                Name = name,
                Kind = ItemKind.Template,
                SourceLabel = Path.GetFileName(file)
            };

            try
            {
                Read(file, item);
                // A template that opens but converts to an empty body is still yielded, flagged
                // with an error.
                if (item.Body.Length == 0)
                {
                    item.Error = "Vorlage hat keinen HTML-Inhalt";
                }
            }
            catch (Exception ex) when (ex is COMException or IOException
                                        or UnauthorizedAccessException)
            {
                // Only COM, IO and access errors become per-item errors; any other exception stops
                // the whole enumeration.
                item.Error = ex.Message;
            }

            yield return item;
        }
    }

    private void Read(string file, ImportItem item)
    {
        dynamic mail = _outlook!.CreateItemFromTemplate(file);
        try
        {
            item.Subject = (string)mail.Subject ?? "";

            var converted = WordHtmlConverter.Convert((string)mail.HTMLBody ?? "");
            item.Body = converted.Body;
            item.Styles = converted.Styles;
            // Attachments must be read while the item is still open, before the finally block
            // closes it.
            ReadAttachments(mail, item);

            // Only attachments with a content ID count, so three attachments of which one has a
            // content ID give ImageCount 1.
            item.ImageCount = item.Attachments.Count(a => a.ContentId is not null);
        }
        finally
        {
            // Close and release are guarded separately, so a failure in one still lets the other
            // run.
            try { mail.Close(OlDiscard); } catch (COMException) { }
            try { System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mail); }
            catch (ArgumentException) { }
        }
    }

    /// <summary>
    /// Zieht die Anlagen der (noch offenen) Mail auf die Platte und
    /// merkt sich Datei, Mime-Typ und Inline-Referenz. Anlagen, die
    /// nicht lesbar sind, werden uebersprungen.
    /// </summary>
    private void ReadAttachments(dynamic mail, ImportItem item)
    {
        dynamic attachments = mail.Attachments;
        // Outlook collections are 1-based, so the loop runs from 1 through Count inclusive.
        for (int i = 1; i <= (int)attachments.Count; i++)
        {
            dynamic attachment = attachments.Item(i);
            var sourceName = (string?)attachment.FileName;
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                continue;
            }

            // The GUID prefix keeps equally named attachments apart, and GetFileName drops any
            // directory part of the name.
            var tempFile = Path.Combine(_tempRoot,
                $"{Guid.NewGuid():N}_{Path.GetFileName(sourceName)}");
            try
            {
                attachment.SaveAsFile(tempFile);
                // The bytes are read before the finally deletes the copy; a missing or blank MIME
                // property falls back to a guess from the file name.
                item.Attachments.Add(new ItemAttachment
                {
                    FileName = sourceName,
                    Content = File.ReadAllBytes(tempFile),
                    ContentId = (string?)ReadProperty(attachment, AttachContentIdProperty),
                    ContentType = (string?)ReadProperty(attachment, AttachMimeTagProperty)
                                  ?? WordHtmlConverter.GuessContentType(sourceName)
                });
            }
            catch (Exception ex) when (ex is COMException or IOException)
            {
                // A failed save or read drops only this attachment; the rest of the template is
                // still imported.
                continue;
            }
            finally
            {
                try
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Liest eine MAPI-Eigenschaft einer Anlage. Bei leerem Wert oder
    /// COM-Fehler null.
    /// </summary>
    private static string? ReadProperty(dynamic attachment, string schemaName)
    {
        try
        {
            string value = (string)attachment.PropertyAccessor
                .GetProperty(schemaName);
            // Blank values map to null so the caller's ?? fallback applies.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
        catch (COMException)
        {
            return null;
        }
    }

    private void StartOutlook()
    {
        if (_outlook is not null)
        {
            return;
        }

        var type = Type.GetTypeFromProgID("Outlook.Application")
                   ?? throw new InvalidOperationException(
                       "Microsoft Outlook ist nicht installiert.");

        // The process check must precede CreateInstance, because afterwards an OUTLOOK process
        // exists either way.
        _startedOutlook = Process.GetProcessesByName("OUTLOOK").Length == 0;
        _outlook = Activator.CreateInstance(type)
                   ?? throw new InvalidOperationException(
                       "Outlook konnte nicht gestartet werden.");
    }

    public void Dispose()
    {
        if (_outlook is not null)
        {
            try
            {
                if (_startedOutlook)
                {
                    _outlook.Quit();
                }
            }
            catch (COMException)
            {
            }

            try { System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_outlook); }
            catch (ArgumentException) { }
            // Clearing the field makes a second Dispose skip the COM teardown.
            _outlook = null;
        }

        try
        {
            if (Directory.Exists(_tempRoot))
            {
                // The recursive delete also removes copies whose individual delete failed.
                Directory.Delete(_tempRoot, recursive: true);
            }
        }
        catch (IOException)
        {
        }
    }
}
