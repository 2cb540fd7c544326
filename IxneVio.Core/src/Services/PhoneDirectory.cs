using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>A number from the directory's point of view: who it belongs to, plus the
/// trailing digits if an extension matched instead.</summary>
public sealed record PhoneHit(string Text, string Number, string Name, string Source, string Extension);

/// <summary>
/// The combined phone directory: people records from all configured sources, indexed by
/// their normalized numbers. Lookup falls back to shortened forms so that
/// extensions match the main number.
/// </summary>
public sealed class PhoneDirectory(PhoneLookupSettings settings)
{
    /// <summary>The shortest number still accepted as a main number.</summary>
    private const int MinBaseDigits = 8;
    /// <summary>
    /// Together with MinBaseDigits, a 12-digit number tries prefixes of 11 down to 8 digits.
    /// </summary>
    private const int MaxExtensionDigits = 5;

    private readonly Dictionary<string, List<(string Name, string Source)>> _entries = new(StringComparer.Ordinal);

    /// <summary>Non-fatal source problems (no Name column, no phone numbers …).</summary>
    public List<string> Report { get; } = [];

    /// <summary>File names of the read files with their timestamps.</summary>
    public Dictionary<string, DateTime> Files { get; } = new(StringComparer.OrdinalIgnoreCase);

    public PhoneLookupSettings Settings { get; } = settings;

    /// <summary>The dialing settings used to normalize looked-up numbers.</summary>
    public PhoneDialing Dialing { get; } = PhoneDialing.From(settings, null);

    public int Count => _entries.Count;

    /// <summary>Set by the parsers when a source fails (missing file, unreadable XLSX …).</summary>
    public bool HasErrors { get; set; }

    /// <summary>Adds all of a record's numbers; returns how many numbers were accepted.</summary>
    public int Add(PhoneRecord record, string source, PhoneDialing dialing)
    {
        if (string.IsNullOrWhiteSpace(record.Name))
        {
            return 0;
        }

        int added = 0;
        foreach (string number in record.Numbers)
        {
            // A field holding several numbers is split; if none is recognized, the raw text is
            // tried as one number.
            foreach (string variant in PhoneNumbers.Find(number) is { Count: > 0 } found ? found : [number])
            {
                string? normalized = PhoneNumbers.Normalize(variant, dialing);
                if (normalized is null)
                {
                    continue;
                }

                if (!_entries.TryGetValue(normalized, out List<(string Name, string Source)>? names))
                {
                    // Numbers that normalize alike share one entry, listing every person who has
                    // them.
                    _entries[normalized] = names = [];
                }

                // Don't list the same name twice if two of a record's numbers share an entry.
                if (!names.Any(n => string.Equals(n.Name, record.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    names.Add((record.Name.Trim(), source));
                }

                // Counts each accepted number, including ones whose name was already listed.
                added++;
            }
        }

        return added;
    }

    /// <summary>Resolves text to a record, or null.</summary>
    public PhoneHit? Find(string text)
    {
        string? normalized = PhoneNumbers.Normalize(text, Dialing);
        if (normalized is null)
        {
            return null;
        }

        if (_entries.TryGetValue(normalized, out List<(string Name, string Source)>? names))
        {
            return Hit(text, normalized, names, string.Empty);
        }

        // Try progressively shorter prefixes: the last digits may be an attached extension.
        if (!Settings.MatchExtensions)
        {
            return null;
        }

        // Shortest prefix is 8 digits, cutting at most 5 digits; the longest base wins, so
        // "4312345678" with stored "43123456" gives extension "78".
        for (int take = normalized.Length - 1; take >= Math.Max(MinBaseDigits, normalized.Length - MaxExtensionDigits); take--)
        {
            if (_entries.TryGetValue(normalized[..take], out names))
            {
                // Number stays the full normalized text so different extensions count as distinct
                // hits.
                return Hit(text, normalized, names, normalized[take..]);
            }
        }

        return null;
    }

    private static PhoneHit Hit(string text, string number, List<(string Name, string Source)> names, string extension) =>
        new(text, number, string.Join(" / ", names.Take(3).Select(n => n.Name)) + (names.Count > 3 ? $" (+{names.Count - 3})" : string.Empty),
            string.Join(", ", names.Select(n => n.Source).Distinct()), extension);

    /// <summary>All distinct numbers found in the text, each resolved to a record.</summary>
    public List<PhoneHit> Search(string text)
    {
        List<PhoneHit> hits = [];
        foreach (string number in PhoneNumbers.Find(text))
        {
            // Different spellings of one number resolve to the same normalized Number and are
            // listed once.
            if (Find(number) is { } hit && hits.All(h => h.Number != hit.Number))
            {
                hits.Add(hit);
            }
        }

        return hits;
    }
}
