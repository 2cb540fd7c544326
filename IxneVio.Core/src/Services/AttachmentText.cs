/*
 * Extracts plain searchable text from the attachments of a MimeMessage without any external
 * service. Collect walks the attachments, and TextOf picks a reader for each one by file extension
 * and MIME type: plain text, HTML, RTF, PDF (PdfPig), ZIP-based Office/OpenDocument XML, or an
 * attached message. An attached message is read recursively through Collect, up to two levels
 * deep. Size limits apply per attachment (input bytes and output characters), per message
 * (characters), and per PDF (pages). A part that throws is skipped so the other attachments still
 * count. Clean collapses whitespace and cuts each attachment's text.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using MimeKit;
using UglyToad.PdfPig;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Liest aus den Anhängen einer Nachricht den durchsuchbaren Text — nur am eigenen Gerät,
/// nichts geht an einen Dienst. So findet man einen PDF-, Word- oder CSV-Inhalt auch
/// dann, wenn der Absender den Text im Betreff und im Mail-Text überhaupt nicht
/// erwähnt hat.
/// </summary>
public static partial class AttachmentText
{
    /// <summary>
    /// 40 MiB of decoded content, i.e. 41,943,040 bytes.
    /// </summary>
    public const long MaxAttachmentBytes = 40L * 1024 * 1024;

    public const int MaxCharsPerAttachment = 250_000;

    /// <summary>
    /// Checked only before each attachment, so the total can exceed this by up to one attachment.
    /// For example, at 499,999 characters the next part can still add 250,001 (text plus
    /// separator).
    /// </summary>
    public const int MaxCharsPerMessage = 500_000;

    private const int MaxPdfPages = 300;

    /// <summary>
    /// Top-level attachments are read at depth 0. A message nested inside another attachment
    /// message is read at depth 1. Anything at depth 2 yields no text.
    /// </summary>
    private const int MaxNestedMessages = 2;

    private enum AttachmentKind { None, Plain, Html, Rtf, Pdf, Office, Message }

    /// <summary>
    /// Den durchsuchbaren Text aller Anhänge einer Nachricht.
    /// </summary>
    public static string Extract(MimeMessage message)
    {
        var sb = new StringBuilder();
        Collect(message, sb, 0);
        // Trim drops the separator space left after the last attachment.
        return sb.ToString().Trim();
    }

    private static void Collect(MimeMessage message, StringBuilder sb, int depth)
    {
        foreach (var entity in MessageMapper.AttachmentsOf(message))
        {
            // The count includes subject and body text already added for a nested message.
            if (sb.Length >= MaxCharsPerMessage)
            {
                break;
            }
            try
            {
                // Catches everything except OutOfMemoryException, including ZIP, XML, PDF and MIME
                // parse errors from the readers below.
                var part = TextOf(entity, depth);
                if (part.Length > 0)
                {
                    sb.Append(part).Append(' ');
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Eine beschädigte Anlage macht die Anhänge der E-Mail nicht unsichtbar
            }
        }
    }

    private static string TextOf(MimeEntity entity, int depth)
    {
        // An attached message that MimeKit already parsed is read here. An .eml stored as an
        // ordinary part goes through Mail instead.
        if (entity is MessagePart { Message: { } nested })
        {
            // Die Betreffzeile der Anlage taucht in der Suche selbst auf; ihre eigenen
            // Anhänge wandern in den Text der E-Mail, zu der sie gehören
            if (depth >= MaxNestedMessages)
            {
                return string.Empty;
            }
            var sb = new StringBuilder(nested.Subject).Append(' ');
            // Falls back to the HTML body converted to text only when there is no plain text body.
            sb.Append(nested.TextBody ?? HtmlUtil.ToText(nested.HtmlBody)).Append(' ');
            Collect(nested, sb, depth + 1);
            return Clean(sb.ToString());
        }
        if (entity is not MimePart part || part.Content == null)
        {
            return string.Empty;
        }
        // Fast pre-check on the still-encoded content. The 4/3 factor allows for base64 growth:
        // the limit is 55,924,053 encoded bytes for the 40 MiB decoded limit. A stream that cannot
        // seek gives 0, which passes this check and leaves the decision to the decoded-length
        // check below.
        if ((part.Content.Stream?.CanSeek == true ? part.Content.Stream.Length : 0) > MaxAttachmentBytes * 4 / 3)
        {
            return string.Empty;
        }
        // Path.GetExtension returns an empty string when the name has no dot, which matches no
        // extension set.
        var name = part.FileName ?? part.ContentType.Name ?? string.Empty;
        var ext = Path.GetExtension(name);
        var mime = part.ContentType.MimeType;
        // Kind is decided before decoding, so unsupported parts cost no decode.
        var kind = Kind(ext, mime);
        if (kind == AttachmentKind.None)
        {
            return string.Empty;
        }
        using var decoded = new MemoryStream();
        // Decodes the whole part into memory before the size is known exactly.
        part.Content.DecodeTo(decoded);
        if (decoded.Length > MaxAttachmentBytes)
        {
            return string.Empty;
        }
        var bytes = decoded.ToArray();
        var raw = kind switch
        {
            AttachmentKind.Plain => DecodeText(bytes),
            AttachmentKind.Html => HtmlUtil.ToText(DecodeText(bytes)),
            AttachmentKind.Rtf => Rtf(DecodeText(bytes)),
            AttachmentKind.Pdf => Pdf(bytes),
            AttachmentKind.Office => Office(bytes, ext),
            AttachmentKind.Message => Mail(bytes, depth),
            _ => string.Empty,
        };
        return Clean(raw);
    }

    /// <summary>
    /// Order matters. A file named .txt but sent as text/html becomes Html, and text/rtf becomes
    /// Rtf before the general text/ rule would make it Plain. Office formats are recognised by
    /// extension only.
    /// </summary>
    private static AttachmentKind Kind(string ext, string mimeType)
    {
        if (ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase) || mimeType == "application/pdf")
            return AttachmentKind.Pdf;
        if (OfficeExtensions.Contains(ext))
            return AttachmentKind.Office;
        if (HtmlExtensions.Contains(ext) || mimeType == "text/html")
            return AttachmentKind.Html;
        if (ext.Equals(".rtf", StringComparison.OrdinalIgnoreCase)
            || mimeType is "application/rtf" or "text/rtf")
            return AttachmentKind.Rtf;
        if (ext.Equals(".eml", StringComparison.OrdinalIgnoreCase) || mimeType == "message/rfc822")
            return AttachmentKind.Message;
        if (PlainExtensions.Contains(ext) || mimeType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            return AttachmentKind.Plain;
        return AttachmentKind.None;
    }

    private static readonly HashSet<string> PlainExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".txt", ".csv", ".tsv", ".log", ".md", ".json", ".xml", ".ini", ".yaml", ".yml",
        ".ics", ".vcf", ".sql", ".tex", ".srt", ".cfg", ".conf",
    };

    private static readonly HashSet<string> HtmlExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".html", ".htm", ".xhtml",
    };

    private static readonly HashSet<string> OfficeExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".docx", ".docm", ".dotx",
        ".xlsx", ".xlsm", ".xltx",
        ".pptx", ".pptm", ".potx", ".ppsx",
        ".odt", ".ods", ".odp",
    };

    /// <summary>
    /// Turns any whitespace run, including newlines and tabs, into one space before cutting, so the
    /// limit counts visible characters.
    /// </summary>
    private static string Clean(string text)
    {
        text = WhitespaceRegex().Replace(text, " ").Trim();
        return text.Length <= MaxCharsPerAttachment ? text : text[..MaxCharsPerAttachment];
    }

    private static string DecodeText(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        // Strict UTF-8 without a BOM of its own. The final argument lets a byte order mark in the
        // data choose the encoding.
        using var reader = new StreamReader(stream, new UTF8Encoding(false, throwOnInvalidBytes: true), true);
        try
        {
            return reader.ReadToEnd();
        }
        catch (DecoderFallbackException)
        {
            // Latin-1 maps each byte to one character, so this fallback cannot fail. The whole
            // input is decoded again from the start.
            return Encoding.Latin1.GetString(bytes);
        }
    }

    private static string Pdf(byte[] bytes)
    {
        var sb = new StringBuilder();
        // Lenient parsing and skipping missing fonts let damaged or incomplete PDFs still yield
        // words instead of throwing.
        var options = new ParsingOptions { UseLenientParsing = true, SkipMissingFonts = true };
        using var document = PdfDocument.Open(bytes, options);
        var pageNumber = 0;
        foreach (var page in document.GetPages())
        {
            // The page count rises before the check, so exactly 300 pages are read at most.
            if (++pageNumber > MaxPdfPages)
            {
                break;
            }
            // Checked before each page, so the last page read can overshoot. Clean later cuts to
            // the limit.
            if (sb.Length >= MaxCharsPerAttachment)
            {
                break;
            }
            foreach (var word in page.GetWords())
            {
                sb.Append(word.Text).Append(' ');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Neue Formate (docx, xlsx, pptx und die OpenDocument-Reihe) sind ZIP-Archive mit XML;
    /// daraus nur den Text, keine Bilder, keine Formatvorlagen.
    /// </summary>
    private static string Office(byte[] bytes, string ext)
    {
        using var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
        var sb = new StringBuilder();
        // Entries are sorted by ordinal path, so ppt/slides/slide10.xml comes before slide2.xml.
        foreach (var entry in archive.Entries
            .Where(e => IsTextEntry(e.FullName, ext))
            .OrderBy(e => e.FullName, StringComparer.Ordinal))
        {
            if (sb.Length >= MaxCharsPerAttachment)
            {
                break;
            }
            using var stream = entry.Open();
            AppendXmlText(stream, sb);
        }
        return sb.ToString();
    }

    private static bool IsTextEntry(string path, string ext)
    {
        // Normalises backslash separators so the prefix tests below also match archives written
        // with them.
        path = path.Replace('\\', '/');
        var file = path[(path.LastIndexOf('/') + 1)..];
        return ext.ToLowerInvariant() switch
        {
            ".docx" or ".docm" or ".dotx" =>
                path.StartsWith("word/", StringComparison.Ordinal)
                && path.EndsWith(".xml", StringComparison.Ordinal)
                && (file == "document.xml" || file == "footnotes.xml" || file == "endnotes.xml"
                    || file == "comments.xml" || file.StartsWith("header", StringComparison.Ordinal)
                    || file.StartsWith("footer", StringComparison.Ordinal)),
            ".xlsx" or ".xlsm" or ".xltx" => path == "xl/sharedStrings.xml",
            ".pptx" or ".pptm" or ".potx" or ".ppsx" =>
                (path.StartsWith("ppt/slides/", StringComparison.Ordinal)
                    || path.StartsWith("ppt/notesSlides/", StringComparison.Ordinal))
                && path.EndsWith(".xml", StringComparison.Ordinal),
            _ => path == "content.xml",
        };
    }

    private static void AppendXmlText(Stream stream, StringBuilder sb)
    {
        // DTDs are ignored and no resolver is set, so no external entity is fetched. An XML file
        // longer than 200,000,000 characters throws, and the whole attachment is dropped in
        // Collect.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            XmlResolver = null,
            MaxCharactersInDocument = 200_000_000,
        };
        using var reader = XmlReader.Create(stream, settings);
        while (reader.Read() && sb.Length < MaxCharsPerAttachment)
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    // Empty line-break and tab elements carry no text node, so they are turned
                    // into a space to keep words apart.
                    if (reader.LocalName is "br" or "tab" && reader.IsEmptyElement)
                    {
                        sb.Append(' ');
                    }
                    break;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                    sb.Append(reader.Value);
                    break;
                case XmlNodeType.EndElement:
                    var local = reader.LocalName;
                    // Closing paragraph, heading, shared-string, cell and row elements add a
                    // space, so text from neighbouring blocks does not run together.
                    if (local is "p" or "h" or "si" or "tc" or "tr" or "row" or "cell"
                        or "line-break")
                    {
                        sb.Append(' ');
                    }
                    break;
            }
        }
        // Separates this entry's text from the next archive entry's.
        sb.Append(' ');
    }

    private static string Mail(byte[] bytes, int depth)
    {
        // Same depth rule as the MessagePart branch in TextOf.
        if (depth >= MaxNestedMessages)
        {
            return string.Empty;
        }
        using var stream = new MemoryStream(bytes);
        var nested = MimeMessage.Load(stream);
        var sb = new StringBuilder(nested.Subject).Append(' ');
        sb.Append(nested.TextBody ?? HtmlUtil.ToText(nested.HtmlBody)).Append(' ');
        Collect(nested, sb, depth + 1);
        return sb.ToString();
    }

    /// <summary>
    /// RTF-Text ohne Bibliothek: überliest Steuerwörter und Gruppen, die keinen Text enthalten
    /// (Schriften, Farben, Stylesheet, eingebettete Bilder).
    /// </summary>
    public static string Rtf(string rtf)
    {
        var sb = new StringBuilder();
        // Holds the depth of the group being skipped. int.MaxValue means none. While depth < skip
        // the text is kept, and groups nested deeper inside a skipped group stay skipped.
        int skip = int.MaxValue;
        var depth = 0;
        for (var i = 0; i < rtf.Length && sb.Length < MaxCharsPerAttachment; i++)
        {
            char c = rtf[i];
            if (c == '{')
            {
                depth++;
                // Inspects the control word right after "{" only while not already skipping. The
                // "{" is consumed here, and the control word is then handled by the next
                // iterations as usual.
                if (depth < skip && i + 1 < rtf.Length && rtf[i + 1] == '\\')
                {
                    // "*\destination" ist immer überlesbar
                    int j = i + 2;
                    if (j < rtf.Length && rtf[j] == '*')
                    {
                        // A "{\*" group is an ignorable destination, so the whole group is
                        // dropped.
                        skip = depth;
                        continue;
                    }
                    int start = j;
                    while (j < rtf.Length && char.IsLetter(rtf[j]))
                        j++;
                    switch (rtf[start..j])
                    {
                        case "fonttbl":
                        case "colortbl":
                        case "stylesheet":
                        case "info":
                        case "pict":
                        case "object":
                        case "header":
                        case "footer":
                            skip = depth;
                            break;
                    }
                }
                continue;
            }
            if (c == '}')
            {
                // Closing the group that started skipping resumes output. Closing an inner group
                // inside it does not.
                if (depth == skip)
                    skip = int.MaxValue;
                // Unbalanced closing braces cannot push the depth below zero.
                depth = Math.Max(0, depth - 1);
                continue;
            }
            if (c == '\\' && i + 1 < rtf.Length)
            {
                char n = rtf[i + 1];
                if (n is '\\' or '{' or '}')
                {
                    if (depth < skip)
                        sb.Append(n); // \{ und \} gehören zum Text
                    i++;
                    continue;
                }
                // For example "\'e4" decodes through Windows-1252 to "ä". The index jumps past the
                // quote and both hex digits whether or not they parse.
                if (n == '\'' && i + 3 < rtf.Length)
                {
                    // Einzelbyte in ANSI-Kodierung (Word schreibt deutsche Umlaute so)
                    if (depth < skip && byte.TryParse(rtf.AsSpan(i + 2, 2),
                            System.Globalization.NumberStyles.HexNumber, null, out var b))
                    {
                        sb.Append(CodePagesEncodingProvider.Instance.GetEncoding(1252)!.GetString([b]));
                    }
                    i += 3;
                    continue;
                }
                if (char.IsLetter(n))
                {
                    // A control word is letters, then an optional minus sign and digits as its
                    // parameter, then one optional delimiting space that belongs to the word.
                    int wordEnd = i + 1;
                    while (wordEnd < rtf.Length && char.IsLetter(rtf[wordEnd]))
                        wordEnd++;
                    var word = rtf[(i + 1)..wordEnd];
                    // ein negatives \u nimmt die Ziffer mit: ein führendes '-' ist kein Zeichen
                    var numberStart = wordEnd;
                    if (wordEnd < rtf.Length && rtf[wordEnd] == '-')
                    {
                        wordEnd++;
                    }
                    while (wordEnd < rtf.Length && char.IsDigit(rtf[wordEnd]))
                    {
                        wordEnd++;
                    }
                    if (depth < skip)
                    {
                        if (word is "par" or "line" or "tab" or "row" or "cell")
                            sb.Append(' ');
                        else if (word == "u" && int.TryParse(rtf.AsSpan(numberStart, wordEnd - numberStart), out var code))
                        {
                            sb.Append((char)(code < 0 ? code + 65536 : code));
                            if (wordEnd < rtf.Length && rtf[wordEnd] == ' ')
                                wordEnd++;
                            if (wordEnd + 3 < rtf.Length && rtf[wordEnd] == '\\' && rtf[wordEnd + 1] == '\'')
                                wordEnd += 4; // das Ersatzzeichen als \'hh
                            else if (wordEnd < rtf.Length && rtf[wordEnd] is not ('\\' or '{' or '}'))
                                wordEnd++; // das Ersatzzeichen danach
                            i = wordEnd - 1;
                            continue;
                        }
                    }
                    if (wordEnd < rtf.Length && rtf[wordEnd] == ' ')
                        wordEnd++;
                    i = wordEnd - 1;
                    continue;
                }
                // Any other control symbol, such as "\~" or "\-", is dropped together with its
                // backslash.
                i++;
                continue;
            }
            // Raw CR and LF in RTF source are not text, so only line breaks from \par or \line
            // produce spaces.
            if (depth < skip && c is not ('\n' or '\r'))
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();
}
