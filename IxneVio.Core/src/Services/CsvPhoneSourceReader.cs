using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Reader for CSV files: the separator comes from the settings or is detected from the first
/// line, the first line is the header if so configured, empty lines are skipped and quotation
/// marks work as per RFC 4180, so a separator in quotation marks is data.
/// </summary>
public sealed class CsvPhoneSourceReader : IPhoneSourceReader
{
    public async Task<PhoneSourceData> ReadAsync(ProfileSession session, PhoneSource source, CancellationToken ct)
    {
        // The whole file is decoded at once, since strict UTF-8 falls back to Latin-1 on any
        // invalid byte anywhere in it.
        var text = ReadText(await ReadFileAsync(source.Path, ct).ConfigureAwait(false));
        var delimiter = Delimiter(source.Delimiter, text);
        var rows = Parse(text, delimiter).ToList();

        IReadOnlyList<string> columns;
        if (source.HasHeader && rows.Count > 0)
        {
            columns = [.. rows[0].Select(c => c ?? string.Empty)];
            rows.RemoveAt(0);
        }
        else
        {
            // Without a header the columns are named "1" up to the widest row's length. A number
            // given as column then resolves by name to the same position.
            var width = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            columns = [.. Enumerable.Range(1, width).Select(i => i.ToString(CultureInfo.InvariantCulture))];
        }

        return PhoneSourceFields.FromTable(source, columns, rows);
    }

    internal static async Task<byte[]> ReadFileAsync(string path, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException(L.T("Es ist keine Datei angegeben."));
        }

        if (!File.Exists(path))
        {
            throw new FileNotFoundException(L.T("Die Datei „{0}“ wurde nicht gefunden.", path), path);
        }

        // open with sharing, so a file that Excel or another program holds open can still be read.
        var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        await using (stream)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, ct).ConfigureAwait(false);
            return buffer.ToArray();
        }
    }

    /// <summary>
    /// Text content of a file: a UTF-16 byte order mark decides the encoding, any other file is
    /// first read as UTF-8 (dropping a UTF-8 byte order mark) and, if that fails, as Latin-1
    /// (byte for byte) instead of failing.
    /// </summary>
    public static string ReadText(byte[] bytes)
    {
        // Only the two-byte marks are checked here; StreamReader then picks the exact encoding
        // from the mark.
        if (bytes.Length >= 2
            && ((bytes[0] == 0xFF && bytes[1] == 0xFE)
                || (bytes[0] == 0xFE && bytes[1] == 0xFF)))
        {
            return new StreamReader(new MemoryStream(bytes), detectEncodingFromByteOrderMarks: true).ReadToEnd();
        }

        try
        {
            var text = new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(bytes);
            // A leftover U+FEFF would stick to the first header name and stop it matching.
            return text.Length > 0 && text[0] == '\uFEFF' ? text[1..] : text;
        }
        catch (DecoderFallbackException)
        {
            // Latin-1 maps every byte to one character and cannot fail.
            return Encoding.Latin1.GetString(bytes);
        }
    }

    /// <summary>
    /// Separator: the configured one (<c>\t</c> or <c>tab</c> for a tab), otherwise the most
    /// frequent of semicolon, comma, tab and bar in the first line; a tie goes to the one named
    /// first.
    /// </summary>
    public static char Delimiter(string configured, string text)
    {
        if (configured == "\\t" || configured.Equals("tab", StringComparison.OrdinalIgnoreCase))
        {
            return '\t';
        }

        if (configured.Length > 0)
        {
            // Only the first character of a configured separator counts.
            return configured[0];
        }

        var firstLine = text.IndexOf('\n');
        var header = firstLine < 0 ? text : text[..firstLine];
        // OrderByDescending is stable, so ties keep this order, and a line with none of them
        // yields ';'. The '\r' of a CRLF line stays in the header but is no candidate.
        return new[] { ';', ',', '\t', '|' }
               .OrderByDescending(c => header.Count(h => h == c))
               .First();
    }

    /// <summary>Rows of CSV text: quotation marks as per RFC 4180, escaped by doubling; empty lines are skipped.</summary>
    public static IEnumerable<string[]> Parse(string text, char delimiter)
    {
        var row = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    field.Append(c);
                }

                continue;
            }

            // A quote opens a quoted field only at the field's start; elsewhere it is a plain
            // character.
            if (c == '"' && field.Length == 0)
            {
                quoted = true;
            }
            else if (c == delimiter)
            {
                row.Add(field.ToString());
                field.Clear();
            }
            else if (c is '\n' or '\r')
            {
                // CRLF is one line break; a lone CR also ends a row.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                row.Add(field.ToString());
                field.Clear();
                // Lines of only blanks or separators yield no row.
                if (row.Any(f => !string.IsNullOrWhiteSpace(f)))
                {
                    yield return [.. row];
                }

                row.Clear();
            }
            else
            {
                field.Append(c);
            }
        }

        // Last row without closing line break; an unclosed quote takes the rest of the text into
        // its field.
        row.Add(field.ToString());
        if (row.Any(f => !string.IsNullOrWhiteSpace(f)))
        {
            yield return [.. row];
        }
    }
}
