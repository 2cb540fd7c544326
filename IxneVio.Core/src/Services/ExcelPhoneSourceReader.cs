using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Liest Telefonlisten aus Excel — selbst entpackt und gelesen, ohne fremdes Excel-Paket:
/// eine .xlsx ist nur ein ZIP aus XML-Dateien. Als Kopfzeile gilt die erste Zeile; ohne
/// Kopfzeile heißen die Spalten nach ihrem Buchstaben (A, B, …) wie im Feldfeld.
/// </summary>
public sealed class ExcelPhoneSourceReader : IPhoneSourceReader
{
    private static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace OfficeRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace PackageRel = "http://schemas.openxmlformats.org/package/2006/relationships";

    public async Task<PhoneSourceData> ReadAsync(ProfileSession session, PhoneSource source, CancellationToken ct)
    {
        if (source.Path.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            throw new NotSupportedException(L.T("Das alte Excel-Format (.xls) wird nicht unterstützt. Bitte die Datei als .xlsx speichern."));
        // Only the old binary format is refused up front; any other file is opened as a ZIP, so a
        // non-workbook fails later with the "not an Excel workbook" message.
        var bytes = await CsvPhoneSourceReader.ReadFileAsync(source.Path, ct).ConfigureAwait(false);
        var table = ReadSheet(bytes, source.Sheet);
        var columns = new List<string>();
        if (source.HasHeader && table.Count > 0)
        {
            // Empty header cells become empty column names rather than null, so the list always
            // has one name per cell of the first row.
            columns = [.. table[0].Select(c => c ?? string.Empty)];
            table.RemoveAt(0);
        }
        else
        {
            // Without a header, the widest row sets the column count, since rows can differ in
            // length once trailing empty cells are dropped.
            var width = table.Count == 0 ? 0 : table.Max(r => r.Length);
            columns = [.. Enumerable.Range(0, width).Select(ColumnName)];
        }
        return PhoneSourceFields.FromTable(source, columns, table);
    }

    // Spaltennummer 0 → A, 25 → Z, 26 → AA …
    private static string ColumnName(int index)
    {
        var name = string.Empty;
        // Bijective base 26 with no zero digit: index 27 becomes 28, giving 'B' for (28-1)%26=1,
        // then (28-1)/26=1 gives 'A', so the result is "AB".
        for (index++; index > 0; index = (index - 1) / 26)
        {
            name = (char)('A' + (index - 1) % 26) + name;
        }
        return name;
    }

    /// <summary>Liest ein Tabellenblatt einer .xlsx-Arbeitsmappe als Zeilen (gleiche
    /// Spaltenzahl). <paramref name="sheetName"/> leer = erstes Blatt.</summary>
    public static List<string[]> ReadSheet(byte[] workbook, string sheetName)
    {
        using var zip = new ZipArchive(new MemoryStream(workbook), ZipArchiveMode.Read);
        var workbookXml = Load(zip, "xl/workbook.xml")
            ?? throw new InvalidDataException(L.T("Die Datei ist keine Excel-Arbeitsmappe (.xlsx)."));
        var sheets = workbookXml.Descendants(Main + "sheet").ToList();
        if (sheets.Count == 0)
            throw new InvalidDataException(L.T("Die Arbeitsmappe enthält kein Tabellenblatt."));
        // A blank or whitespace-only name picks the first sheet in workbook order; any other name
        // must match after trimming, ignoring case under the current culture.
        var sheet = sheetName.Trim().Length == 0
            ? sheets[0]
            : sheets.FirstOrDefault(s => string.Equals((string?)s.Attribute("name"), sheetName.Trim(), StringComparison.CurrentCultureIgnoreCase))
              ?? throw new InvalidOperationException(L.T("Das Tabellenblatt „{0}“ gibt es nicht. Vorhanden: {1}", sheetName, string.Join(", ", sheets.Select(s => (string?)s.Attribute("name")))));
        // The sheet entry only holds a relationship id; the actual part path comes from the
        // workbook relationships file.
        var relId = (string?)sheet.Attribute(OfficeRel + "id");
        var target = Load(zip, "xl/_rels/workbook.xml.rels")?.Descendants(PackageRel + "Relationship")
            .FirstOrDefault(r => (string?)r.Attribute("Id") == relId)?.Attribute("Target")?.Value
            ?? throw new InvalidDataException(L.T("Das Tabellenblatt wurde in der Arbeitsmappe nicht gefunden."));
        // An absolute target is rooted at the package root, and a relative one is relative to the
        // "xl" folder that holds workbook.xml.
        var path = target.StartsWith('/') ? target.TrimStart('/') : "xl/" + target;
        var sheetXml = Load(zip, path) ?? throw new InvalidDataException(L.T("„{0}“ fehlt in der Arbeitsmappe.", path));
        // Die gemeinsamen Zeichenfolgen: Excel legt Texte einmal ab, die Zellen
        // verweisen nur per Nummer darauf.
        var shared = Load(zip, "xl/sharedStrings.xml")?.Root?.Elements(Main + "si").Select(Text).ToList() ?? [];
        var rows = new List<string[]>();
        foreach (var rowElement in sheetXml.Descendants(Main + "row"))
        {
            var cells = new SortedDictionary<int, string>();
            var position = 0;
            foreach (var cell in rowElement.Elements(Main + "c"))
            {
                // Excel lässt leere Zellen weg; die Spalte steht im Bezug („B7" → B).
                var reference = (string?)cell.Attribute("r");
                // A cell without a reference follows the previous cell, so mixed rows still keep
                // their positions; the position is taken from the last column seen.
                var column = reference is null ? position : PhoneSourceFields.ColumnIndex(new string([.. reference.TakeWhile(char.IsLetter)]));
                position = column + 1;
                var value = CellValue(cell, shared);
                // Empty values are not stored, so a row with only empty cells is dropped entirely
                // and blank rows in the sheet don't show up as records.
                if (!string.IsNullOrEmpty(value))
                {
                    cells[column] = value;
                }
            }
            if (cells.Count > 0)
            {
                // The row is sized to its highest filled column, so gaps stay null and rows end at
                // different lengths.
                var row = new string[cells.Keys.Max() + 1];
                foreach (var (index, value) in cells)
                {
                    row[index] = value;
                }
                rows.Add(row);
            }
        }
        return rows;
    }

    private static XDocument? Load(ZipArchive zip, string path)
    {
        // Pfade in der .xlsx unterscheiden Groß-/Kleinbuchstaben nicht.
        var entry = zip.GetEntry(path) ?? zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, path, StringComparison.OrdinalIgnoreCase));
        if (entry is null)
        {
            return null;
        }
        using var stream = entry.Open();
        return XDocument.Load(stream);
    }

    // Texte stehen in <si> als einzelnes <t> oder als Text-Stücke in <r> (Formate) —
    // beides ist der Wert. Phonetik bleibt außen vor.
    private static string Text(XElement element)
        => string.Concat(element.Descendants(Main + "t")
            .Where(t => !t.Ancestors(Main + "rPh").Any())
            .Select(t => t.Value));

    private static string? CellValue(XElement cell, List<string> shared)
    {
        var type = (string?)cell.Attribute("t");
        var raw = cell.Element(Main + "v")?.Value;
        switch (type)
        {
            case "s":
            {
                // An index that is unreadable, negative or past the end of the shared table yields
                // no value instead of an exception.
                if (!int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var shareIndex) || shareIndex < 0 || shareIndex >= shared.Count)
                {
                    return null;
                }
                return shared[shareIndex];
            }
            case "inlineStr":
                return cell.Element(Main + "is") is { } inline ? Text(inline) : null;
            case "str":
            // Formula strings, booleans and error codes are passed on in their stored text form,
            // for example "1" for true.
            case "b":
            case "e":
                return raw;
        }
        // Zahlen und Datumswerte sind Zahlen mit anderem Format; Telefonnummern
        // kommen so ungekürzt („49123456789.0" wäre oft Excels Darstellung), ohne
        // unnötigen Dezimalzusatz.
        return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            ? PhoneSourceFields.NumberText(number)
            : raw;
    }
}
