using System.Globalization;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The configurable area-code table: "postal code(s) or place names = code" lines.
/// Used to fill in the area code for numbers of people whose source gives a postal
/// code or place but no area code.
/// </summary>
public sealed partial class PhoneAreaCodes
{
    /// <summary>Editor placeholder and the defaults stored in Settings.</summary>
    public const string Default = """
        # Postleitzahl oder Ort = Ortsvorwahl (ohne 0). Gilt für Nummern ohne Vorwahl in Quellen mit „Spalten für PLZ/Ort“.
        1010-1239 = 1
        Wien = 1
        8010, 8020, 8036, 8041, 8042, 8043, 8045, 8051, 8052, 8053, 8054, 8055 = 316
        Graz = 316
        4020, 4030, 4040 = 732
        Linz = 732
        5020, 5023, 5026 = 662
        Salzburg = 662
        6020, 6080 = 512
        Innsbruck = 512
        9020 = 463
        Klagenfurt, Klagenfurt am Wörthersee = 463
        9500 = 4242
        Villach = 4242
        3100 = 2742
        St. Pölten, Sankt Pölten = 2742
        4600 = 7242
        Wels = 7242
        4400 = 7252
        Steyr = 7252
        2700 = 2622
        Wiener Neustadt = 2622
        7000 = 2682
        Eisenstadt = 2682
        6900 = 5574
        Bregenz = 5574
        6850 = 5572
        Dornbirn = 5572
        6800 = 5522
        Feldkirch = 5522
        8700 = 3842
        Leoben = 3842
        3500 = 2732
        Krems, Krems an der Donau = 2732
        2500 = 2252
        Baden = 2252
        2340 = 2236
        Mödling = 2236
        3300 = 7472
        Amstetten = 7472
        6330 = 5372
        Kufstein = 5372
        """;

    [GeneratedRegex(@"(?<!\d)\d{4,5}(?!\d)")]
    private static partial Regex PostalCodeRegex();

    [GeneratedRegex(@"^(\d{4,5})\s*-\s*(\d{4,5})$")]
    private static partial Regex RangeRegex();

    private readonly List<(int Length, int From, int To, string Code)> _ranges = [];
    private readonly List<(string Name, string Code)> _names = [];

    /// <summary>Lines that could not be parsed, for the settings dialog.</summary>
    public List<string> Errors { get; } = [];

    public bool IsEmpty => _ranges.Count == 0 && _names.Count == 0;

    public static PhoneAreaCodes Parse(string? text)
    {
        PhoneAreaCodes table = new();
        foreach (string raw in (text ?? string.Empty).Split('\n'))
        {
            string line = raw.Trim();
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
                line = line[..comment].Trim();
            }

            if (line.Length == 0)
            {
                continue;
            }

            int eq = line.LastIndexOf('=');
            // Splits on the last '=' so keys may contain '='; the code keeps only digits without
            // leading zeros, so "= 0316" and "316" store the same code.
            string code = eq < 0 ? string.Empty : PhoneNumbers.Digits(line[(eq + 1)..]).TrimStart('0');
            // A line starting with '=' has no keys, and a code of only zeros becomes empty; both
            // are reported as errors.
            if (eq <= 0 || code.Length == 0)
            {
                table.Errors.Add(raw.Trim());
                continue;
            }

            // One line can list several keys; each key is added with the same code, and a bad key
            // reports the whole line once per bad key.
            foreach (string key in line[..eq].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                Match range = RangeRegex().Match(key);
                // Both ends must have the same digit count, so "1010-1239" is a range but
                // "999-1010" becomes an error.
                if (range.Success && range.Groups[1].Length == range.Groups[2].Length)
                {
                    table._ranges.Add((range.Groups[1].Length, int.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture),
                        int.Parse(range.Groups[2].Value, CultureInfo.InvariantCulture), code));
                }
                else if (key.Length is 4 or 5 && key.All(char.IsAsciiDigit))
                {
                    table._ranges.Add((key.Length, int.Parse(key, CultureInfo.InvariantCulture), int.Parse(key, CultureInfo.InvariantCulture), code));
                }
                else if (key.Any(char.IsLetter))
                {
                    table._names.Add((key, code));
                }
                else
                {
                    table.Errors.Add(raw.Trim());
                }
            }
        }

        // Longest names first, so "Klagenfurt am Wörthersee" is tried before its prefix
        // "Klagenfurt".
        table._names.Sort((a, b) => b.Name.Length.CompareTo(a.Name.Length));
        return table;
    }

    /// <summary>The dialing settings resolving this record's numbers, with the matching
    /// area code filled in — unchanged when the record has no area or none matches.</summary>
    public PhoneDialing Apply(PhoneDialing dialing, PhoneRecord record, string countryCode)
    {
        // Only fills in codes for records dialed in the given country, since the table is per
        // country.
        if (record.Area is not { Count: > 0 } || dialing.CountryCode != countryCode)
        {
            return dialing;
        }

        string? code = Find(record.Area);
        return code is null ? dialing : dialing with { AreaCode = code };
    }

    /// <summary>The area code for postal codes and place names, or null when none fits.</summary>
    public string? Find(IEnumerable<string> values)
    {
        List<string> texts = [.. values.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim())];

        // Postal codes first — unambiguous.
        foreach (string text in texts)
        {
            // Digit runs of exactly 4 or 5 match; longer runs such as phone numbers are skipped.
            foreach (Match match in PostalCodeRegex().Matches(text))
            {
                int value = int.Parse(match.Value, CultureInfo.InvariantCulture);
                // The first matching entry in file order wins when ranges overlap.
                foreach ((int length, int from, int to, string code) in _ranges)
                {
                    // Length must agree so "01010" does not fall into the four-digit range
                    // 1010-1239.
                    if (match.Length == length && value >= from && value <= to)
                    {
                        return code;
                    }
                }
            }
        }

        // Then place names, with any postal code removed: a label "München 80333 DE"
        // would otherwise not match the "München" key.
        foreach (string text in texts)
        {
            // "8010 Graz" becomes "Graz"; stray separators left by the removal are trimmed.
            string name = PostalCodeRegex().Replace(text, string.Empty).Trim(' ', ',', '-');
            foreach ((string placeName, string code) in _names)
            {
                // A prefix counts only at a word break: "Baden (NÖ)" matches "Baden", but
                // "Badenweiler" does not.
                if (name.Length == placeName.Length && name.Equals(placeName, StringComparison.CurrentCultureIgnoreCase)
                    || name.Length > placeName.Length && name.StartsWith(placeName, StringComparison.CurrentCultureIgnoreCase)
                        && name[placeName.Length] is ' ' or '(' or ',' or '/')
                {
                    return code;
                }
            }
        }

        return null;
    }
}
