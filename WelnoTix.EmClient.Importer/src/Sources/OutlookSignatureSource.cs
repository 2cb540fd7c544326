using WelnoTix.EmClient.Importer.Conversion;
using WelnoTix.EmClient.Importer.Model;

namespace WelnoTix.EmClient.Importer.Sources;

/// <summary>
/// Liest Outlooks Signaturen aus <c>%APPDATA%\Microsoft\Signatures</c>.
///
/// Jede HTML-Datei im Ordner ist eine Signatur; sie wird in E-Mail-tauglichen HTML-Code umgewandelt.
/// </summary>
public static class OutlookSignatureSource
{
    /// <summary>Standard-Ordner der Outlook-Signaturen.</summary>
    public static string DefaultFolder => OutlookPfade.Signaturordner;

    /// <summary>Ob der Standardordner der Outlook-Signaturen vorhanden ist.</summary>
    public static bool IsAvailable => Directory.Exists(DefaultFolder);

    /// <summary>
    /// Liest alle Signaturen aus einem Ordner und wandelt sie in EM-Client-Inhalt um.
    /// </summary>
    /// <param name="folder">
    /// Quelle. <c>null</c> = Outlooks Signatur-Ordner; sonst ein Ordner mit Signaturdateien.
    /// </param>
    public static IEnumerable<ImportItem> Scan(string? folder = null, IProgress<string>? progress = null)
    {
        // A null folder falls back to Outlook's signature folder; a missing folder yields no items
        // rather than throwing.
        folder ??= DefaultFolder;
        if (!Directory.Exists(folder))
        {
            yield break;
        }

        // Only top-level .htm files count, sorted case-insensitively in the current culture so the
        // order is stable between runs.
        foreach (var documentPath in Directory.EnumerateFiles(folder, "*.htm", SearchOption.TopDirectoryOnly)
                                              .OrderBy(f => f, StringComparer.CurrentCultureIgnoreCase))
        {
            var signatureName = Path.GetFileNameWithoutExtension(documentPath);

            // ~-Dateien sind Office-Arbeitsdateien, keine echten Signaturen
            if (signatureName.StartsWith('~'))
            {
                continue;
            }

            progress?.Report($"Signatur: {signatureName}");

            var item = new ImportItem
            {
                Name = signatureName,
                Kind = ItemKind.Signature,
                SourceLabel = Path.GetFileName(documentPath)
            };

            // A failed conversion does not stop the scan; the item is still yielded, carrying the
            // message in Error, which makes it not importable.
            try
            {
                var result = WordHtmlConverter.ConvertFile(documentPath);
                item.Body = result.Body;
                item.Styles = result.Styles;
                item.ImageCount = result.ImageCount;

                // An empty body is reported as an error so that blank signatures are not imported
                // silently.
                if (item.Body.Length == 0)
                {
                    item.Error = "Signatur ist leer";
                }
            }
            catch (Exception ex)
            {
                item.Error = ex.Message;
            }

            yield return item;
        }
    }
}
