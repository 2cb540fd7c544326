using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The fields of a phone source (<see cref="PhoneRecord"/>): which columns hold the numbers,
/// the name and the area code, how a record is named and how table rows become records.
/// </summary>
public static partial class PhoneSourceFields
{
    /// <summary>Field name in a display template, e.g. <c>{Vorname Name}</c>.</summary>
    [GeneratedRegex(@"\{([^{}]+)\}")]
    private static partial Regex PlaceholderRegex();

    /// <summary>Brackets that stayed empty once all placeholders are resolved.</summary>
    [GeneratedRegex(@"\(\s*\)|\[\s*\]")]
    private static partial Regex EmptyBracketsRegex();

    /// <summary>
    /// Collapses the double spaces an empty placeholder leaves between its neighbours. For example,
    /// "{A} {B} {C}" with B empty gives "x  z", then "x z".
    /// </summary>
    [GeneratedRegex(@"\s{2,}")]
    private static partial Regex SpacesRegex();

    /// <summary>
    /// Upper case only, one or two letters, so letter references reach from A to ZZ.
    /// </summary>
    [GeneratedRegex("^[A-Z]{1,2}$")]
    private static partial Regex ColumnLetterRegex();

    #region Columns

    /// <summary>The columns that contain phone numbers, in configured order.</summary>
    public static List<string> NumberFields(PhoneSource source)
        => [.. source.NumberFields.Split(',', ';')
                         .Select(v => v.Trim())
                         .Where(v => v.Length > 0)];

    /// <summary>The columns that contain the area code.</summary>
    public static List<string> AreaFields(PhoneSource source)
        => [.. source.AreaFields.Split(',', ';')
                         .Select(v => v.Trim())
                         .Where(v => v.Length > 0)];

    #endregion

    #region Display template

    /// <summary>
    /// How a record is named: a text with field placeholders in braces, every placeholder being a
    /// column name. A template without braces is taken as <c>{</c> plus it plus <c>}</c>.
    /// </summary>
    public static string Template(PhoneSource source)
    {
        var template = source.DisplayFormat.Trim();
        // Any brace makes the text a template as it stands; "Name" becomes "{Name}".
        return template.Contains('{') ? template : "{" + template + "}";
    }

    /// <summary>The fields used in the template.</summary>
    public static List<string> TemplateFields(PhoneSource source)
        => [.. PlaceholderRegex().Matches(Template(source))
                                 .Select(m => m.Groups[1].Value.Trim())
                                 .Where(f => f.Length > 0)
                                 .Distinct()];

    /// <summary>
    /// Fills a template: <paramref name="value"/> delivers the value per field name. A field
    /// without a value is left empty. Brackets that stayed empty and separators dangling at the
    /// ends disappear with it, so a line without any name yields an empty text and
    /// <see cref="FromTable"/> skips it.
    /// </summary>
    public static string Format(string template, System.Func<string, string?> value)
    {
        var text = PlaceholderRegex().Replace(template, m => (value(m.Groups[1].Value.Trim()) ?? string.Empty).Trim());
        text = EmptyBracketsRegex().Replace(text, string.Empty);
        text = SpacesRegex().Replace(text, " ");
        // Whitespace is trimmed first so a trailing separator reaches the end. For example,
        // "{Name}, {Vorname}" without a first name gives "Meier, ", then "Meier".
        return text.Trim().Trim(',', ';', '-', '–', '·', '/', '|').Trim();
    }

    #endregion

    #region Build data

    /// <summary>Checks that the source names the number columns and the name columns.</summary>
    public static void Validate(PhoneSource source)
    {
        // Checked before any row is read, so a misconfigured source fails even when the table is
        // empty.
        if (NumberFields(source).Count == 0)
        {
            throw new InvalidOperationException(L.T("Es sind keine Spalten mit Telefonnummern angegeben."));
        }

        if (TemplateFields(source).Count == 0)
        {
            throw new InvalidOperationException(L.T("Es ist nicht angegeben, welche Spalten den Namen enthalten."));
        }
    }

    /// <summary>
    /// Builds phone records out of the columns and rows of a source. Columns can be given as
    /// name, number starting at 1 or letter (C, BA); an unknown column is an error. Every
    /// non-empty value of the number columns is a number, a row without numbers is skipped.
    /// Each row is then named via the display template of the source; leftover brackets and
    /// separators fall away, so a row without name yields nothing and is skipped too.
    /// </summary>
    public static PhoneSourceData FromTable(PhoneSource source, IReadOnlyList<string> columns, IEnumerable<string[]> rows)
    {
        Validate(source);

        // TryAdd keeps the first of duplicate header names; lookups ignore case.
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < columns.Count; i++)
        {
            index.TryAdd(columns[i].Trim(), i);
        }

        int ResolveColumn(string field)
        {
            // A header name wins over the positional meaning, so a column headed "2" or "A" is
            // found by name first.
            if (index.TryGetValue(field, out var i))
            {
                return i;
            }

            // NumberStyles.None refuses signs and blanks, and 0 is no column.
            if (int.TryParse(field, System.Globalization.NumberStyles.None, CultureInfo.InvariantCulture, out var number)
                && number >= 1)
            {
                // A number or letter past the last column is not refused; its cells read as null.
                return number - 1;
            }

            if (ColumnLetterRegex().IsMatch(field))
            {
                return ColumnIndex(field);
            }

            throw new InvalidOperationException(L.T("Die Spalte „{0}“ gibt es nicht. Vorhanden: {1}", field,
                string.Join(", ", columns.Where(c => c.Length > 0))));
        }

        // All fields resolve before the loop, so an unknown column throws even for a table without
        // rows.
        var numberColumns = NumberFields(source).Select(ResolveColumn).ToList();

        // column per field of the display template, resolved like the number columns.
        var nameColumns = TemplateFields(source).ToDictionary(f => f, ResolveColumn, StringComparer.OrdinalIgnoreCase);
        var areaColumns = AreaFields(source).Select(ResolveColumn).ToList();

        var template = Template(source);
        var records = new List<PhoneRecord>();
        foreach (var row in rows)
        {
            // Rows may be shorter than the header; missing cells count as null.
            string? CellAt(int i) => i < row.Length ? row[i] : null;
            string? ValueForName(string f) => nameColumns.TryGetValue(f, out var i) ? CellAt(i) : null;
            string CellOrEmpty(int i) => CellAt(i) ?? string.Empty;

            // Numbers keep their cell text untrimmed; only blank cells are dropped.
            var numbers = numberColumns.Select(CellAt)
                                       .Where(v => !string.IsNullOrWhiteSpace(v))
                                       .Select(v => v!)
                                       .ToList();
            if (numbers.Count == 0)
            {
                continue;
            }

            var name = Format(template, ValueForName);
            if (name.Length == 0)
            {
                continue;
            }

            // Area stays null without area fields. Otherwise it has one entry per area column,
            // empty for missing cells, so positions match AreaFields.
            records.Add(new PhoneRecord(numbers,
                name,
                areaColumns.Count == 0 ? null : [.. areaColumns.Select(CellOrEmpty)]));
        }

        return new PhoneSourceData(columns, records);
    }

    /// <summary>Index of a column by letter (A, B, …, Z, AA, …): 0 for A, 25 for Z, 26 for AA.</summary>
    public static int ColumnIndex(string letters)
    {
        var index = 0;
        var upper = letters.ToUpperInvariant();
        for (var i = 0; i < upper.Length; i++)
        {
            var c = upper[i];
            // Base 26 without a zero digit: "BA" gives 2, then 2*26+1 = 53, so index 52.
            index = index * 26 + (c - 'A' + 1);
        }

        return index - 1;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Number from Excel as text: a whole number below 1e17 is written without decimal point
    /// (123456.0 becomes 123456), any other value keeps its invariant round trip form. A number
    /// never gets a thousands separator.
    /// </summary>
    public static string NumberText(double value)
        => value % 1 == 0 && Math.Abs(value) < 1e17
            ? ((decimal)value).ToString("0", CultureInfo.InvariantCulture)
            : value.ToString(CultureInfo.InvariantCulture);

    #endregion
}
