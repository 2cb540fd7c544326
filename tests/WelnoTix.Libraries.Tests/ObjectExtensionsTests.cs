/*
 * Exercises the WelnoTix helper library: template variables and barcodes rendered into HTML, text,
 * phone, JSON and XML helpers, a rule-driven object comparer, thumbnails and folder conversion
 * through ImageMagick, and CSV, XML and Excel output or input with small row classes. Images are
 * checked by decoding the output with SkiaSharp and reading single pixels, and files go to fresh
 * temp subdirectories.
 */
using System.Xml.Linq;
using ImageMagick;
using OfficeOpenXml;
using SkiaSharp;
using WelnoTix.Attributes;
using WelnoTix.ObjectExtensions;

namespace WelnoTix.Libraries.Tests;

public class ObjectExtensionsTests
{
    [Fact]
    public void TemplateVariablesAreReadAndFilled()
    {
        // Name and Logo sit outside the BEGIN/END block and become plain variables, Logo carrying
        // its [40;20] size, while Art and Menge inside Pos form one repeated group.
        const string template = "Hallo {{Name}}!{{BEGIN:Pos}}[{{Art}}:{{Menge}}]{{END:Pos}}{{Logo[40;20]}}";
        var container = template.GetVariableContainer();
        Assert.Equal(["Name", "Logo"], container.Variables.Select(v => v.Name));
        Assert.Equal((40, 20), (container.Variables[1].Width, container.Variables[1].Height));
        var rows = Assert.Single(container.RepeatedVariables);
        Assert.Equal(["Art", "Menge"], rows.Variables.Select(v => v.Name));

        container.Variables[0].Value = "Eva";
        // The replacement is created without a size, yet the expected img tag has 40px and 20px,
        // so the size comes from the placeholder in the template.
        container.Variables[1] = Variable.Create("Logo", "https://img.invalid/l.png", VariableType.WebImage);
        rows.Variables[1].Value = "1";
        // Lines are written in ascending Priority, so A (1) comes before B (2); line A names no
        // Menge and still comes out as [A:1], taking the value set on the group just above.
        rows.Lines.Add(new RepeatedVariableLine { Priority = 2, Variables = [Variable.Create("Art", "B"), Variable.Create("Menge", 5)] });
        rows.Lines.Add(new RepeatedVariableLine { Priority = 1, Variables = [Variable.Create("Art", "A")] });
        Assert.Equal("Hallo Eva![A:1][B:5]<img src=\"https://img.invalid/l.png\" width=\"40px\" height=\"20px\" />",
            template.ReplaceVariables(container));
    }

    [Fact]
    public void Code39VariableBecomesABarcodeImage()
    {
        var html = "{{Code}}".ReplaceVariables([Variable.Create("Code", "AB12", VariableType.Barcode_Code39, 200, 50)]);
        // The image arrives as a data URI inside the HTML; the text after "base64," up to the next
        // quote is the encoded image.
        var base64 = html.Split("base64,")[1].Split('"')[0];
        using var bitmap = SKBitmap.Decode(Convert.FromBase64String(base64));
        Assert.Equal((200, 50), (bitmap.Width, bitmap.Height));
        // 6 characters with start/stop × 13 modules − 1 = 77 modules of 2 px, centred from x = 23.
        // The start character '*' begins bar, wide space, bar: modules 1 0 0 1.
        bool Dark(int x) => bitmap.GetPixel(x, 25).Red < 128;
        // Pixel 22 is margin, 23–24 the first bar, 25–28 the wide space and 29 the next bar.
        Assert.Equal([false, true, true, false, false, false, false, true],
            new[] { 22, 23, 24, 25, 26, 27, 28, 29 }.Select(Dark));
        // The pattern ends at 23 + 77 × 2 − 1 = 176, so 177 is already margin.
        Assert.True(Dark(176));
        Assert.False(Dark(177));
    }

    [Fact]
    public void StringHelpersCleanHtmlPhoneNumbersAndJson()
    {
        // Tags are dropped and entities decoded; a paragraph end gives a blank line and each list
        // item its own "• " line.
        Assert.Equal("Grüße an Eva & Co\n\n• Eins\n• Zwei",
            "<p>Grüße an <b>Eva</b> &amp; Co</p><ul><li>Eins</li><li>Zwei</li></ul>".RemoveHtml());
        // With country code 43, a leading 0 becomes +43, a leading 00 becomes +, a number without
        // a leading 0 gets +43, and spaces and slashes are removed.
        Assert.Equal(["+43664123", "+49301", "+43301"],
            new[] { "0664 / 123", "0049 30 1", "301" }.Select(n => n.NormalizePhoneNumber("43")));
        Assert.True("{\"a\":[1]}".IsJson());
        Assert.False("42".IsJson());
    }

    [Fact]
    public void XmlHelpersExtractListsAndUnitValues()
    {
        const string xml = "<r><kopf/><posten><p><menge>12,50 kg</menge></p><p><menge>x</menge></p></posten></r>";
        var items = XmlFunctions.GetXmlList(xml, "posten", "p");
        // The unit after the number is ignored and the comma read as the decimal separator; text
        // without a number yields 0.
        Assert.Equal([12.50m, 0m], items.Select(p => p.Element("menge")!.DecimalElementValueNull()));
        Assert.Empty(XmlFunctions.GetXmlList(xml, "fehlt", "p"));
        Assert.Equal("", ((XElement?)null)!.ElementValueNull());
    }

    [Fact]
    public void ObjectComparerAppliesItsRules()
    {
        var comparer = new ObjectComparer("""
            {"rules":[
              {"name":"Name","type":"Equality","left":"Name","right":"Kunde.Name","ignoreCase":true,"trim":true},
              {"name":"Land","type":"ValueMap","left":"Land","right":"Kunde.Land","mappings":[{"leftValue":"AT","rightValue":40}]},
              {"name":"Menge","type":"Conditional","logic":"Or","conditions":[{"source":"right","property":"Kunde.Menge","operator":"GreaterThan","value":10}]}
            ]}
            """);
        // One result per rule, in rule order: "Eva " and "eva" match after trimming and ignoring
        // case, AT maps to 40, and Menge 3 is not greater than 10.
        var results = comparer.Compare(new { Name = "Eva ", Land = "AT" }, new { Kunde = new { Name = "eva", Land = 40, Menge = 3 } });
        Assert.Equal([true, true, false], results.Select(r => r.Equal));
    }

    [Fact]
    public async Task ThumbnailIsScaledAndCentred()
    {
        using var source = new MagickImage(MagickColors.Red, 300, 600);
        // The asserted pixels fit a 90 × 180 red area centred in a white 200 × 200 square: x runs
        // from 55 = (200 − 90) / 2 to 144, and the bottom red row is 189 = 10 + 180 − 1.
        var bytes = await ImageFormatExtensions.CreateThumbnailAsync(source.ToByteArray(MagickFormat.Png), TargetImageFormats.Png);
        using var thumbnail = SKBitmap.Decode(bytes);
        Assert.Equal((200, 200), (thumbnail.Width, thumbnail.Height));
        Assert.Equal(SKColors.White, thumbnail.GetPixel(54, 100));
        Assert.Equal(SKColors.Red, thumbnail.GetPixel(55, 100));
        Assert.Equal(SKColors.Red, thumbnail.GetPixel(144, 189));
        Assert.Equal(SKColors.White, thumbnail.GetPixel(145, 100));
    }

    [Fact]
    public async Task ThumbnailShowsTheBackgroundWhereTheImageIsTransparent()
    {
        using var source = new MagickImage(MagickColors.Transparent, 300, 600);
        var bytes = await ImageFormatExtensions.CreateThumbnailAsync(source.ToByteArray(MagickFormat.Png), TargetImageFormats.Png,
            backgroundColor: System.Drawing.Color.Yellow);
        using var thumbnail = SKBitmap.Decode(bytes);
        Assert.Equal(SKColors.Yellow, thumbnail.GetPixel(100, 100));
    }

    [Fact]
    public async Task DirectoryConversionCountsTheFilesOfSubdirectories()
    {
        var folder = Directory.CreateTempSubdirectory("bilder").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "unter"));
        using var image = new MagickImage(MagickColors.Red, 10, 10);
        await image.WriteAsync(Path.Combine(folder, "oben.png"));
        await image.WriteAsync(Path.Combine(folder, "unter", "unten.png"));
        // With includeSubDirectories the file in "unter" is converted as well, giving 2 rather
        // than 1.
        var result = await ImageFormatExtensions.ConvertDirectoryToTargetFormat(folder, TargetImageFormats.Jpg, includeSubDirectories: true);
        Assert.Equal(2, result.ConvertedCount);
    }

    [Fact]
    public void CsvFillsNullableAndEnumColumns()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("csv").FullName, "liste.csv");
        File.WriteAllLines(file, ["Menge;Art", "3;Gif", ";Png"]);
        // Header names are matched through CsvColumName; an empty cell leaves the nullable int
        // null, and enum names parse into TargetImageFormats.
        var rows = ObjectExtenders.CsvToObjectList(file, typeof(CsvRow)).Cast<CsvRow>().ToList();
        Assert.Equal(new (int?, TargetImageFormats)[] { (3, TargetImageFormats.Gif), (null, TargetImageFormats.Png) }, rows.Select(r => (r.Menge, r.Art)));
    }

    public class CsvRow
    {
        [CsvColumName("Menge")] public int? Menge { get; set; }
        [CsvColumName("Art")] public TargetImageFormats Art { get; set; }
    }

    [Fact]
    public void ListOfNumbersIsFilledFromRepeatedElements()
    {
        var order = (Order)XmlFunctions.CreateInstanceFromXml("<order><menge>2</menge><menge>5</menge></order>", typeof(Order).AssemblyQualifiedName!);
        Assert.Equal([2, 5], order.Menge);
    }

    public class Order
    {
        public List<int> Menge { get; set; } = [];
    }

    [Fact]
    public void ListGoesToExcelWithCaptionsAndShading()
    {
        // de-AT makes the comma the decimal separator, so 1.234 is written as the text "1,23".
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-AT");
        var file = Path.Combine(Directory.CreateTempSubdirectory("excel").FullName, "liste.xlsx");
        new List<Row> { new() { Name = "A", Betrag = 1.234m }, new() { Name = "B", Betrag = 2m } }.To_Excel(fileName: file, lineFinder: true);
        using var package = new ExcelPackage(new FileInfo(file));
        var sheet = package.Workbook.Worksheets.First();
        // The header comes from ListViewHeader, Betrag keeps its property name, and Intern is left
        // out by ExcludeFromListView, so column 3 is empty.
        Assert.Equal(["Bezeichnung", "Betrag", null], new[] { 1, 2, 3 }.Select(c => sheet.Cells[1, c].Value as string));
        Assert.Equal(["A", "1,23"], new[] { 1, 2 }.Select(c => sheet.Cells[2, c].Value as string));
        // With lineFinder the first data row is shaded solid and the second has no fill.
        Assert.Equal(OfficeOpenXml.Style.ExcelFillStyle.Solid, sheet.Cells[2, 1].Style.Fill.PatternType);
        Assert.Equal(OfficeOpenXml.Style.ExcelFillStyle.None, sheet.Cells[3, 1].Style.Fill.PatternType);
    }

    public class Row
    {
        [ListViewHeader("Bezeichnung")] public string Name { get; set; } = "";
        public decimal Betrag { get; set; }
        [ExcludeFromListView] public string Intern { get; set; } = "geheim";
    }
}
