/*
 * Reads the building blocks from a Word template's glossary part and turns each one into an
 * ImportItem whose body is e-mail-ready HTML. Scan copies the template to a temp file, and ReadAll
 * opens that copy read-only and walks its DocPart entries. It skips entries without a name or from
 * the default gallery, settles duplicate names, and hands each body to a fresh HtmlWriter.
 * HtmlWriter walks paragraphs, tables, runs and hyperlinks recursively, appends HTML to one
 * StringBuilder, and embeds images from the glossary part as base64 data URIs. A read error in one
 * block is stored on that item instead of ending the scan.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using WelnoTix.EmClient.Importer.Conversion;
using WelnoTix.EmClient.Importer.Model;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace WelnoTix.EmClient.Importer.Sources;

/// <summary>
/// Liest die Schnellbausteine (QuickParts) aus der Word-Vorlage <c>NormalEmail.dotm</c>.
///
/// Jeder Baustein liegt als eigener Glossar-Teil im Paket: Name in <c>DocPartName</c>, Ordner in
/// der Kategorie. Bausteine der Gallery <c>default</c> werden übersprungen.
/// </summary>
public static class QuickPartOpenXmlSource
{
    /// <summary>Gallery, deren Bausteine übersprungen werden.</summary>
    private const string DefaultGallery = "default";

    /// <summary>
    /// Liest alle Schnellbausteine aus der NormalEmail-Vorlage und wandelt sie in EM-Client-Inhalt um.
    /// </summary>
    /// <param name="templatePath">
    /// Quelle. <c>null</c> = Outlooks <c>NormalEmail.dotm</c>; sonst der Pfad einer Vorlagendatei.
    /// </param>
    public static IEnumerable<ImportItem> Scan(string? templatePath = null, IProgress<string>? progress = null)
    {
        // A null path selects Outlook's template. A missing file yields an empty sequence rather
        // than throwing.
        templatePath ??= OutlookPfade.NormalEmailTemplate;
        if (!File.Exists(templatePath))
        {
            yield break;
        }

        // Die Vorlage liegt gesperrt, solange Outlook läuft - deshalb unangetastet kopieren.
        var tempPath = Path.Combine(Path.GetTempPath(), $"NormalEmail_{Guid.NewGuid():N}.dotm");
        // Because the iterator body runs lazily, a failure while copying only surfaces when the
        // caller first iterates. The GUID name keeps concurrent scans from sharing one temp file.
        File.Copy(templatePath, tempPath, overwrite: true);

        List<ImportItem> items;
        try
        {
            // Everything is read eagerly, so the finally block deletes the copy before the caller
            // receives the first item.
            items = ReadAll(tempPath, progress);
        }
        finally
        {
            // Only an IOException on delete is swallowed, so a lingering temp file does not hide
            // the read result. Other exceptions propagate.
            try
            {
                File.Delete(tempPath);
            }
            catch (IOException)
            {
            }
        }

        foreach (var item in items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Returns the items in glossary order. The list is empty when the package has no glossary part
    /// or no DocParts.
    /// </summary>
    private static List<ImportItem> ReadAll(string path, IProgress<string>? progress)
    {
        var items = new List<ImportItem>();

        // The second argument opens the package read-only.
        using var package = WordprocessingDocument.Open(path, false);
        var glossaryPart = package.MainDocumentPart?.GlossaryDocumentPart;
        var docParts = glossaryPart?.GlossaryDocument?.DocParts;
        if (docParts is null)
        {
            return items;
        }

        // Doppelte Namen erhalten die Kategorie als Zusatz; bleibt der Name doppelt,
        // wird der Baustein übersprungen.
        var seenNames = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        foreach (var docPart in docParts.Elements<DocPart>())
        {
            var properties = docPart.DocPartProperties;
            var name = properties?.DocPartName?.Val?.Value;
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            // A missing category becomes "Allgemein", which then appears both in SourceLabel and
            // in the duplicate suffix. A missing gallery becomes "?", which never matches
            // "default", so such blocks are kept.
            var category = properties?.Category?.Name?.Val?.Value ?? "Allgemein";
            var gallery = properties?.Category?.Gallery?.Val?.ToString() ?? "?";
            if (gallery.Equals(DefaultGallery, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            progress?.Report($"Schnellbaustein: {name}");

            var displayName = name;
            // For example, two blocks named "Gruß" in categories A and B become "Gruß" and "Gruß
            // (B)". A third "Gruß" in B is dropped after its progress report. The comparison uses
            // current-culture rules and ignores case, so "gruß" also counts as a duplicate.
            if (!seenNames.Add(displayName))
            {
                displayName = $"{name} ({category})";
                if (!seenNames.Add(displayName))
                {
                    continue;
                }
            }

            var item = new ImportItem
            {
                Name = displayName,
                Kind = ItemKind.Snippet,
                SourceLabel = $"NormalEmail.dotm / {gallery} / {category}"
            };

            // A new writer per block keeps Html and ImageCount specific to that block. Only
            // package, invalid-operation and IO exceptions become item errors; any other exception
            // ends the whole scan.
            try
            {
                // glossaryPart is non-null here, because docParts was reached through it.
                var writer = new HtmlWriter(glossaryPart!);
                writer.WriteBlocks(docPart.DocPartBody);
                item.Body = writer.Html;
                item.ImageCount = writer.ImageCount;

                // Each paragraph emits at least a p element. The body can therefore only be empty
                // when the block holds no paragraphs or tables.
                if (item.Body.Length == 0)
                {
                    item.Error = "Baustein ist leer";
                }
            }
            catch (Exception ex) when (ex is OpenXmlPackageException or InvalidOperationException or IOException)
            {
                item.Error = ex.Message;
            }

            // Items with an error are still added, and their Error makes IsImportable false.
            items.Add(item);
        }

        return items;
    }

    /// <summary>Setzt den Inhalt eines Word-Dokumentteils in HTML um (Absätze, Runs, Tabellen, Bilder).</summary>
    private sealed class HtmlWriter
    {
        /// <summary>
        /// Image and hyperlink relationship IDs are looked up on this part.
        /// </summary>
        private readonly GlossaryDocumentPart _glossary;
        private readonly StringBuilder _builder = new();

        public HtmlWriter(GlossaryDocumentPart glossary) => _glossary = glossary;

        /// <summary>
        /// Trim removes the trailing line break written by AppendLine.
        /// </summary>
        public string Html => _builder.ToString().Trim();

        public int ImageCount { get; private set; }

        /// <summary>
        /// Only Paragraph and Table children are rendered. Any other child element is skipped
        /// together with its content. Because WriteTable calls back into this method, nested tables
        /// recurse.
        /// </summary>
        public void WriteBlocks(OpenXmlElement? container)
        {
            if (container is null) return;

            foreach (var element in container.ChildElements)
            {
                switch (element)
                {
                    case Paragraph paragraph:
                        WriteParagraph(paragraph);
                        break;
                    case Table table:
                        WriteTable(table);
                        break;
                }
            }
        }

        private void WriteParagraph(Paragraph paragraph)
        {
            var style = ParagraphStyle(paragraph.ParagraphProperties);
            _builder.Append(style.Length > 0 ? $"<p style=\"{style}\">" : "<p>");

            var before = _builder.Length;
            WriteInline(paragraph);
            // If the paragraph produced no inline output, a non-breaking space is written. This
            // keeps an empty line from collapsing to zero height.
            if (_builder.Length == before) _builder.Append("&nbsp;");

            _builder.AppendLine("</p>");
        }

        /// <summary>
        /// Hyperlinks and simple fields are entered recursively so that their runs appear. Other
        /// inline elements are ignored.
        /// </summary>
        private void WriteInline(OpenXmlElement container)
        {
            foreach (var child in container.ChildElements)
            {
                switch (child)
                {
                    case Run run:
                        WriteRun(run);
                        break;
                    case Hyperlink link:
                        // A link that cannot be resolved still renders its text, just without an
                        // anchor element.
                        var href = ResolveHyperlink(link);
                        if (href is not null)
                        {
                            _builder.Append($"<a href=\"{Escape(href)}\">");
                        }
                        WriteInline(link);
                        if (href is not null)
                        {
                            _builder.Append("</a>");
                        }
                        break;
                    case SimpleField simpleField:
                        WriteInline(simpleField);
                        break;
                }
            }
        }

        private void WriteRun(Run run)
        {
            var properties = run.RunProperties;
            var tags = new List<string>();

            // IsOn counts a missing val as on, so a bare bold, italic or strike element switches
            // formatting on.
            if (properties?.Bold is { } bold && IsOn(bold.Val)) tags.Add("b");
            if (properties?.Italic is { } italic && IsOn(italic.Val)) tags.Add("i");
            // Every underline value except None becomes a u element.
            if (properties?.Underline?.Val is { } underline && underline.Value != UnderlineValues.None) tags.Add("u");
            if (properties?.Strike is { } strike && IsOn(strike.Val)) tags.Add("s");

            // The span wraps the tags, so character styles sit outside b, i, u and s.
            var style = RunStyle(properties);
            if (style.Length > 0)
            {
                _builder.Append($"<span style=\"{style}\">");
            }
            foreach (var tag in tags)
            {
                _builder.Append($"<{tag}>");
            }

            foreach (var child in run.ChildElements)
            {
                switch (child)
                {
                    case Text text:
                        // Run text is HTML-encoded before it is appended.
                        _builder.Append(Escape(text.Text));
                        break;
                    case Break:
                        _builder.Append("<br />");
                        break;
                    case TabChar:
                        // A tab is approximated by an em space.
                        _builder.Append("&emsp;");
                        break;
                    case NoBreakHyphen:
                        _builder.Append("&#8209;");
                        break;
                    case Drawing drawing:
                        WriteImage(drawing);
                        break;
                    case Picture picture:
                        WriteVmlImage(picture);
                        break;
                }
            }

            // Tags close in reverse order to keep nesting well-formed. For example, b and i open
            // as "<b><i>" and close as "</i></b>".
            for (var i = tags.Count - 1; i >= 0; i--)
            {
                _builder.Append($"</{tags[i]}>");
            }
            if (style.Length > 0)
            {
                _builder.Append("</span>");
            }
        }

        private void WriteTable(Table table)
        {
            // Zero padding, zero spacing and collapsed borders are set. Cell contents go through
            // WriteBlocks, so nested tables and paragraphs render inside the cell.
            _builder.AppendLine("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-collapse:collapse\">");
            foreach (var row in table.Elements<TableRow>())
            {
                _builder.AppendLine("<tr>");
                foreach (var cell in row.Elements<TableCell>())
                {
                    _builder.Append("<td style=\"vertical-align:top\">");
                    WriteBlocks(cell);
                    _builder.AppendLine("</td>");
                }
                _builder.AppendLine("</tr>");
            }
            _builder.AppendLine("</table>");
        }

        private void WriteImage(Drawing drawing)
        {
            // Only the first Blip's embed ID is used. A drawing without a Blip produces no output.
            var embedId = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().FirstOrDefault()?.Embed?.Value;
            if (embedId is null)
            {
                return;
            }

            // Größe steht in EMU (1 px = 9525 EMU) und wird als Attribut übernommen
            var extent = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
            var size = "";
            if (extent is not null)
            {
                // For example, a Cx of 1905000 EMU gives 200 px. Integer division truncates, so a
                // dimension below 9525 EMU gives 0, and then no size attributes are written at
                // all.
                var width = (int)(extent.Cx!.Value / 9525L);
                var height = (int)(extent.Cy!.Value / 9525L);
                if (width > 0 && height > 0) size = $" width=\"{width}\" height=\"{height}\"";
            }

            // The size string starts with a space so that it fits directly after "<img".
            AppendImage(embedId, size);
        }

        private void WriteVmlImage(Picture picture)
        {
            // Legacy VML pictures carry no size here, so the image keeps its natural dimensions.
            var relationshipId = picture.Descendants<DocumentFormat.OpenXml.Vml.ImageData>().FirstOrDefault()?.RelationshipId?.Value;
            if (relationshipId is not null)
            {
                AppendImage(relationshipId, "");
            }
        }

        /// <summary>Bettet ein Bild (RelationshipId) als data:-URI ein.</summary>
        private void AppendImage(string relationshipId, string attributes)
        {
            try
            {
                // A relationship that does not point to an image part is skipped. The listed
                // exceptions are swallowed, so a broken image drops out without failing the whole
                // block.
                if (_glossary.GetPartById(relationshipId) is not ImagePart part)
                {
                    return;
                }

                using var source = part.GetStream();
                using var buffer = new MemoryStream();
                source.CopyTo(buffer);

                // When the part reports no content type, a type is guessed from the part's URI.
                var contentType = string.IsNullOrWhiteSpace(part.ContentType)
                    ? WordHtmlConverter.GuessContentType(part.Uri.OriginalString)
                    : part.ContentType;

                _builder.Append($"<img{attributes} src=\"data:{contentType};base64,{Convert.ToBase64String(buffer.ToArray())}\" />");
                // The count rises only after the img element has been appended, so skipped images
                // are not counted.
                ImageCount++;
            }
            catch (Exception ex) when (ex is ArgumentOutOfRangeException or KeyNotFoundException or IOException)
            {
            }
        }

        private string? ResolveHyperlink(Hyperlink link)
        {
            // A bookmark anchor takes precedence over a relationship ID. For example, the anchor
            // "Kontakt" becomes "#Kontakt".
            if (link.Anchor?.Value is { Length: > 0 } anchor) return "#" + anchor;

            if (link.Id?.Value is not { } id) return null;
            try
            {
                // An ID with no matching hyperlink relationship yields null, and the text is then
                // rendered without a link.
                return _glossary.HyperlinkRelationships.FirstOrDefault(r => r.Id == id)?.Uri.OriginalString;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>Liest die für E-Mails relevante Absatzausrichtung und den Einzug aus.</summary>
        private static string ParagraphStyle(ParagraphProperties? properties)
        {
            // margin:0 always comes first, so the returned style is never empty. Left or missing
            // alignment adds nothing.
            var parts = new List<string> { "margin:0" };

            switch (properties?.Justification?.Val?.Value)
            {
                case var justification when justification == JustificationValues.Center:
                    parts.Add("text-align:center");
                    break;
                case var justification when justification == JustificationValues.Right:
                    parts.Add("text-align:right");
                    break;
                case var justification when justification == JustificationValues.Both:
                    parts.Add("text-align:justify");
                    break;
            }

            if (properties?.Indentation?.Left?.Value is { } leftTwips
                && int.TryParse(leftTwips, out var left) && left > 0)
            {
                // Word indents are in twips, and 20 twips make one point. For example, a left
                // indent of 730 becomes margin-left:36pt, because integer division drops the
                // remainder. Zero, negative or non-numeric values are ignored.
                parts.Add($"margin-left:{left / 20}pt");
            }

            return string.Join(";", parts);
        }

        /// <summary>Liest die für E-Mails relevanten Zeichenformate eines Runs.</summary>
        private static string RunStyle(RunProperties? properties)
        {
            if (properties is null)
            {
                return "";
            }

            var parts = new List<string>();

            // The ASCII font is preferred, and the High-ANSI font is the fallback.
            var font = properties.RunFonts?.Ascii?.Value ?? properties.RunFonts?.HighAnsi?.Value;
            if (!string.IsNullOrWhiteSpace(font))
            {
                parts.Add($"font-family:'{font}'");
            }

            // Schriftgröße in halben Punkten
            if (properties.FontSize?.Val?.Value is { } size
                && double.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out var halfPoints))
            {
                // Sizes are stored in half points. For example, 21 becomes 10.5pt and 22 becomes
                // 11pt under the "0.#" format. The invariant culture keeps a decimal point instead
                // of a comma.
                parts.Add(string.Create(CultureInfo.InvariantCulture, $"font-size:{halfPoints / 2:0.#}pt"));
            }

            if (properties.Color?.Val?.Value is { } color && !string.IsNullOrWhiteSpace(color)
                && !color.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                // The hex value is prefixed with "#". "auto" is left out so the mail client's
                // default text colour applies.
                parts.Add($"color:#{color}");
            }

            if (properties.Highlight?.Val is { } highlight && highlight.Value != HighlightColorValues.None)
            {
                // None is skipped. Any other highlight value is written as text into
                // background-color.
                parts.Add($"background-color:{highlight.Value}");
            }

            return string.Join(";", parts);
        }

        private static bool IsOn(OnOffValue? value) => value is null || value.Value;
        /// <summary>
        /// Both text and href values go through HtmlEncode, so quotes and angle brackets cannot
        /// break the markup.
        /// </summary>
        private static string Escape(string value) => WebUtility.HtmlEncode(value);
    }
}
