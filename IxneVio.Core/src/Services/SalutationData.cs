/*
 * Holds a salutation list (first names mapped to gender codes, academic titles with per-gender
 * forms, and greeting templates per language) and converts it to and from gzip-compressed JSON.
 * Read decompresses and deserializes, then Normalize rebuilds every collection with
 * case-insensitive keys and drops blank entries. Write and ToBytes compress the same shape back.
 * Builtin loads the embedded package once and caches it. Merge lays a user list over such a base
 * in a fresh instance, leaving both inputs unchanged. The query methods read from a loaded or
 * merged instance. The title index is built on the first title lookup and never rebuilt, so Titles
 * must be final before then.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die Anredeliste: Vornamen mit Geschlecht, Titel und Anreden-Vorlagen in allen Sprachen.
/// Eine JSON-Datei, gzip-komprimiert.
///
/// <para>Grundliste = das eingebaute Paket (Anreden.json.gz als eingebettete Ressource).
/// Eine eigene Liste wird mit <see cref="Merge"/> über die Grundliste gelegt; Titel der Grundliste,
/// die man nicht mehr will, stehen in <see cref="RemovedTitles"/>.</para>
/// </summary>
public sealed class SalutationData
{
    /// <summary>
    /// File name of the compressed list; Builtin loads its embedded copy under a separate resource
    /// name, not this constant.
    /// </summary>
    public const string FileName = "Anreden.json.gz";

    /// <summary>
    /// German fallback templates, keyed by the same seven keys as TemplateKeys.All;
    /// DefaultTemplatesFor returns this shared instance for "de" and for every unlisted language.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> DefaultTemplates = new Dictionary<string, string>
    {
        ["Sie.M"] = "Sehr geehrter Herr {{Titel}} {{Nachname}}!",
        ["Sie.F"] = "Sehr geehrte Frau {{Titel}} {{Nachname}}!",
        ["Sie.U"] = "Guten Tag {{Vorname}} {{Nachname}}!",
        ["Du.M"] = "Lieber {{Vorname}}!",
        ["Du.F"] = "Liebe {{Vorname}}!",
        ["Du.U"] = "Hallo {{Vorname}}!",
        ["Ohne"] = "Sehr geehrte Damen und Herren!",
    };

    /// <summary>
    /// Standard-Anredevorlagen je Sprache; unbekannte Sprachen erhalten die deutschen.
    /// </summary>
    public static IReadOnlyDictionary<string, string> DefaultTemplatesFor(string language)
    {
        // Each listed language gets a new dictionary on every call, while any other code,
        // including "de" or an unexpected casing such as "EN", falls through to the shared German
        // set, because the switch compares exactly.
        return language switch
        {
            "en" => new Dictionary<string, string>
            {
                ["Sie.M"] = "Dear {{Titel|Mister}} {{Nachname}},",
                ["Sie.F"] = "Dear {{Titel|Madam}} {{Nachname}},",
                ["Sie.U"] = "Dear {{Vorname}} {{Nachname}},",
                ["Du.M"] = "Dear {{Vorname}},",
                ["Du.F"] = "Dear {{Vorname}},",
                ["Du.U"] = "Hi {{Vorname}},",
                ["Ohne"] = "Dear Sir or Madam,",
            },
            "fr" => new Dictionary<string, string>
            {
                ["Sie.M"] = "Bonjour {{Titel|Monsieur}} {{Nachname}},",
                ["Sie.F"] = "Bonjour {{Titel|Madame}} {{Nachname}},",
                ["Sie.U"] = "Bonjour {{Vorname}} {{Nachname}},",
                ["Du.M"] = "Cher {{Vorname}},",
                ["Du.F"] = "Chère {{Vorname}},",
                ["Du.U"] = "Bonjour {{Vorname}},",
                ["Ohne"] = "Madame, Monsieur,",
            },
            "ru" => new Dictionary<string, string>
            {
                ["Sie.M"] = "Уважаемый {{Titel|господин}} {{Nachname}}!",
                ["Sie.F"] = "Уважаемая {{Titel|госпожа}} {{Nachname}}!",
                ["Sie.U"] = "Здравствуйте, {{Vorname}} {{Nachname}}!",
                ["Du.M"] = "Привет, {{Vorname}}!",
                ["Du.F"] = "Привет, {{Vorname}}!",
                ["Du.U"] = "Привет, {{Vorname}}!",
                ["Ohne"] = "Уважаемые дамы и господа!",
            },
            "zh" => new Dictionary<string, string>
            {
                ["Sie.M"] = "尊敬的{{Nachname}}{{Titel|先生}}：",
                ["Sie.F"] = "尊敬的{{Nachname}}{{Titel|女士}}：",
                ["Sie.U"] = "尊敬的{{Vorname}} {{Nachname}}：",
                ["Du.M"] = "{{Vorname}}，你好！",
                ["Du.F"] = "{{Vorname}}，你好！",
                ["Du.U"] = "{{Vorname}}，你好！",
                ["Ohne"] = "尊敬的先生/女士：",
            },
            "pl" => new Dictionary<string, string>
            {
                ["Sie.M"] = "Szanowny Panie {{Titel}},",
                ["Sie.F"] = "Szanowna Pani {{Titel}},",
                ["Sie.U"] = "Dzień dobry,",
                ["Du.M"] = "Drogi {{Vorname}},",
                ["Du.F"] = "Droga {{Vorname}},",
                ["Du.U"] = "Cześć {{Vorname}},",
                ["Ohne"] = "Szanowni Państwo,",
            },
            "hu" => new Dictionary<string, string>
            {
                ["Sie.M"] = "Tisztelt {{Titel}} {{Nachname}} úr!",
                ["Sie.F"] = "Tisztelt {{Titel}} {{Nachname}} {{Vorname}}!",
                ["Sie.U"] = "Tisztelt {{Nachname}} {{Vorname}}!",
                ["Du.M"] = "Kedves {{Vorname}}!",
                ["Du.F"] = "Kedves {{Vorname}}!",
                ["Du.U"] = "Szia {{Vorname}}!",
                ["Ohne"] = "Tisztelt Hölgyem/Uram!",
            },
            _ => DefaultTemplates,
        };
    }

    /// <summary>
    /// Shortcut that resolves the key in the language from CurrentLanguage.
    /// </summary>
    public string Template(string key)
    {
        return Template(key, CurrentLanguage);
    }

    public string Template(string key, string language)
    {
        // A stored template wins only if present and not blank; otherwise the built-in default is
        // used. The key must be one of TemplateKeys.All, since the default dictionaries hold only
        // those and the indexer throws for anything else. Calling this for a language not yet
        // present adds an empty dictionary for it through TemplatesOf.
        return TemplatesOf(language).TryGetValue(key, out var entry) && !string.IsNullOrWhiteSpace(entry)
            ? entry
            : DefaultTemplatesFor(language)[key];
    }

    public Dictionary<string, string> TemplatesOf(string language)
    {
        // German templates live in Templates, not in LanguageTemplates; the check is exact, so
        // "DE" goes to LanguageTemplates instead.
        if (language == "de")
            return Templates;
        // Creates and stores an empty case-insensitive dictionary on first access, so callers can
        // write into the returned dictionary and the change stays in this instance; Merge relies
        // on that.
        if (!LanguageTemplates.TryGetValue(language, out var dict))
            LanguageTemplates[language] = dict =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        return dict;
    }

    /// <summary>
    /// Die Schlüssel der Anredevorlagen: Briefart (Sie/Du) und Geschlecht, dazu die Anrede ohne Namen.
    /// </summary>
    public static class TemplateKeys
    {
        /// <summary>
        /// The first part of each key is the form of address (Sie or Du); the suffix M, F or U
        /// matches the gender codes, with U covering everything that is neither M nor F.
        /// </summary>
        public const string SieMale = "Sie.M";
        public const string SieFemale = "Sie.F";
        public const string SieOther = "Sie.U";
        public const string DuMale = "Du.M";
        public const string DuFemale = "Du.F";
        public const string DuOther = "Du.U";
        public const string NoName = "Ohne";

        /// <summary>
        /// All seven keys in a fixed order; each dictionary in DefaultTemplatesFor defines exactly
        /// these, so Template's fallback always finds them.
        /// </summary>
        public static readonly string[] All =
            [SieMale, SieFemale, SieOther, DuMale, DuFemale, DuOther, NoName];
    }

    /// <summary>
    /// Compared as a plain string by IsNewer; the fallback list uses "0", and Merge keeps the base
    /// list's value.
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>Vorname (Key) → Geschlecht: M, F, D, U.</summary>
    public Dictionary<string, string> Names { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Bekannte Titel mit ihren Formen je Geschlecht.</summary>
    public List<TitleEntry> Titles { get; set; } = [];

    /// <summary>Titel der Grundliste, die der eigenen Liste nicht mehr gelten: Titel oder „Sprache|Titel".</summary>
    public List<string> RemovedTitles { get; set; } = [];

    /// <summary>Die deutschen Anredevorlagen.</summary>
    public Dictionary<string, string> Templates { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Anredevorlagen der übrigen Sprachen.</summary>
    public Dictionary<string, Dictionary<string, string>> LanguageTemplates { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Den Eintrag für einen von der Grundliste entfernten Titel bilden.</summary>
    public static string RemovedEntry(string language, string title)
        => language == "de" ? title : $"{language}|{title}";

    /// <summary>
    /// Turns a RemovedTitles entry into the same form TitleKey produces. If the entry has '|' at
    /// index 2 and L.Find returns non-null for its first two characters, those characters are the
    /// language. For example, "en|Dr." becomes "en|dr.", while "Dr." or an entry with an
    /// unrecognised prefix is treated as a whole German title, e.g. "de|dr.".
    /// </summary>
    private static string RemovedKey(string entry)
        => entry.IndexOf('|') == 2 && L.Find(entry[..2]) != null
            ? TitleKey(entry[..2], entry[3..])
            : TitleKey("de", entry);

    /// <summary>
    /// When writing, properties holding their type's default (null, false, 0) are left out, which
    /// keeps the compressed file small; reading fills them back with the same defaults.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
    };

    /// <summary>Die auf diesem Gerät eingestellte Sprache.</summary>
    public static string CurrentLanguage => L.Language;

    /// <summary>
    /// Neue Listenversion: aktueller UTC-Zeitpunkt als Zeitstempel (yyyyMMddHHmm).
    /// </summary>
    public static string NewVersion() =>
        DateTime.UtcNow.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);

    /// <summary>
    /// Kommt <paramref name="a"/> ordinal verglichen nach <paramref name="b"/>.
    /// </summary>
    public static bool IsNewer(string a, string b) =>
        string.CompareOrdinal(a ?? string.Empty, b ?? string.Empty) > 0;

    /// <summary>
    /// Accepts both cases of M, F and D; null, "U" and any other value map to Unknown, matching
    /// NormalizeCode's U.
    /// </summary>
    public static NameGender ToGender(string? code) => code switch
    {
        "M" or "m" => NameGender.Male,
        "F" or "f" => NameGender.Female,
        "D" or "d" => NameGender.Diverse,
        _ => NameGender.Unknown,
    };

    // ------------------------------------------------------------------
    // Lesen / Schreiben
    // ------------------------------------------------------------------
    public static SalutationData Read(Stream gzip)
    {
        // The GZipStream owns the given stream and disposes it along with itself, so callers must
        // not reuse the stream afterwards.
        using var gz = new GZipStream(gzip, CompressionMode.Decompress);
        // JSON of literal null yields no object, so an empty list is used instead of returning
        // null.
        var data = JsonSerializer.Deserialize<SalutationData>(gz, JsonOptions) ?? new();
        // Normalization runs on every read so the lookup dictionaries ignore case and blank
        // entries are gone before any query.
        data.Normalize();
        return data;
    }

    public static SalutationData Read(byte[] gzip)
    {
        // The MemoryStream wraps the array without copying and is disposed through Read's
        // GZipStream as well.
        using var ms = new MemoryStream(gzip);
        return Read(ms);
    }

    public void Write(Stream target)
    {
        // leaveOpen keeps the caller's stream usable; disposing the GZipStream at the end of this
        // method writes the gzip trailer, so the data is complete only after Write returns.
        using var gz = new GZipStream(target, CompressionLevel.SmallestSize, leaveOpen: true);
        JsonSerializer.Serialize(gz, this, JsonOptions);
    }

    public byte[] ToBytes()
    {
        // Write has already finished and flushed the compressed bytes before ToArray reads them,
        // which is why the order matters here.
        using var ms = new MemoryStream();
        Write(ms);
        return ms.ToArray();
    }

    private void Normalize()
    {
        // A fresh case-insensitive dictionary; if two spellings such as "anna" and "Anna" both
        // occur, the later one's code wins.
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, code) in Names ?? [])
        {
            // Blank names are dropped rather than kept as keys that could never match a trimmed
            // lookup.
            if (string.IsNullOrWhiteSpace(name))
                continue;
            // Names are trimmed and their escapes decoded before storing, so GenderOf can look up
            // the real spelling; codes collapse to M, F, D or U.
            names[DecodeNamDict(name.Trim())] = NormalizeCode(code);
        }
        Names = names;
        // Titles without text are removed, since they would produce a key of only the language and
        // separator.
        Titles = (Titles ?? []).Where(t => !string.IsNullOrWhiteSpace(t.Title)).ToList();
        RemovedTitles = (RemovedTitles ?? []).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
        // Vorlagenschlüssel in beliebiger Groß-/Kleinschreibung sollen treffen.
        Templates = new Dictionary<string, string>(Templates ?? [], StringComparer.OrdinalIgnoreCase);
        // A "de" entry here is discarded because German templates are kept only in Templates,
        // which TemplatesOf returns for "de".
        LanguageTemplates = (LanguageTemplates ?? [])
            .Where(l => l.Key != "de")
            .ToDictionary(l => l.Key,
                l => new Dictionary<string, string>(l.Value ?? [], StringComparer.OrdinalIgnoreCase),
                StringComparer.OrdinalIgnoreCase);
        // German titles get an empty Language, and others a lower-case one, so the language codes
        // stored on titles share one spelling.
        foreach (var t in Titles)
            t.Language = t.Lang == "de" ? string.Empty : t.Language.ToLowerInvariant();
    }

    /// <summary>
    /// Geschlechtscode vereinheitlichen: M, F, D; alles andere wird zu U.
    /// </summary>
    public static string NormalizeCode(string? code) => code switch
    {
        "M" or "m" => "M",
        "F" or "f" => "F",
        "D" or "d" => "D",
        _ => "U",
    };

    /// <summary>
    /// Escapes der Namensliste auflösen: <c>&lt;E/&gt;</c> steht für ein großes E mit Makron usw.
    /// Unbekannte Escapes bleiben unverändert.
    /// </summary>
    public static string DecodeNamDict(string name)
    {
        // Strings without '<' are returned as is, skipping the regex. Each bracketed token of one
        // to three characters is looked up in NamDictLetters; an unknown token such as "<xyz>"
        // stays unchanged.
        return !name.Contains('<') ? name : Regex.Replace(
            name, @"<[^<>]{1,3}>",
            m => NamDictLetters.TryGetValue(m.Value, out var letter) ? letter : m.Value);
    }

    /// <summary>
    /// Ordinal comparer: case distinguishes capital from small letter, so "&lt;E/&gt;" and
    /// "&lt;e/&gt;" are different entries.
    /// </summary>
    private static readonly Dictionary<string, string> NamDictLetters = new(StringComparer.Ordinal)
    {
        ["<A/>"] = "Ā", ["<a/>"] = "ā", ["<E/>"] = "Ē", ["<e/>"] = "ē", ["<I/>"] = "Ī",
        ["<i/>"] = "ī", ["<U/>"] = "Ū", ["<u/>"] = "ū", ["<L/>"] = "Ł", ["<l/>"] = "ł",
        ["<A,>"] = "Ą", ["<a,>"] = "ą", ["<E,>"] = "Ę", ["<e,>"] = "ę", ["<U,>"] = "Ų",
        ["<u,>"] = "ų", ["<G,>"] = "Ģ", ["<g,>"] = "ģ", ["<K,>"] = "Ķ", ["<k,>"] = "ķ",
        ["<L,>"] = "Ļ", ["<l,>"] = "ļ", ["<N,>"] = "Ņ", ["<n,>"] = "ņ", ["<S,>"] = "Ş",
        ["<s,>"] = "ş", ["<T,>"] = "Ţ", ["<t,>"] = "ţ", ["<C^>"] = "Č", ["<c^>"] = "č",
        ["<D^>"] = "Ď", ["<d^>"] = "ď", ["<E^>"] = "Ě", ["<e^>"] = "ě", ["<N^>"] = "Ň",
        ["<n^>"] = "ň", ["<R^>"] = "Ř", ["<r^>"] = "ř", ["<S^>"] = "Š", ["<s^>"] = "š",
        ["<Z^>"] = "Ž", ["<z^>"] = "ž", ["<G^>"] = "Ğ", ["<g^>"] = "ğ", ["<C´>"] = "Ć",
        ["<c´>"] = "ć", ["<N´>"] = "Ń", ["<n´>"] = "ń", ["<S´>"] = "Ś", ["<s´>"] = "ś",
        ["<Z´>"] = "Ź", ["<z´>"] = "ź", ["<R´>"] = "Ŕ", ["<r´>"] = "ŕ", ["<L´>"] = "Ľ",
        ["<l´>"] = "ľ", ["<T´>"] = "Ť", ["<t´>"] = "ť", ["<D´>"] = "Ď", ["<d´>"] = "ď",
        ["<G´>"] = "Ģ", ["<g´>"] = "ģ", ["<E°>"] = "Ė", ["<e°>"] = "ė", ["<I°>"] = "İ",
        ["<Z°>"] = "Ż", ["<z°>"] = "ż", ["<U°>"] = "Ů", ["<u°>"] = "ů", ["<i>"] = "ı",
        ["<IJ>"] = "IJ", ["<ij>"] = "ij", ["<OE>"] = "Œ", ["<oe>"] = "œ", ["<Â>"] = "Ă",
        ["<â>"] = "ă", ["<Ê>"] = "Ě", ["<ê>"] = "ě", ["<Ö>"] = "Ő", ["<ö>"] = "ő",
        ["<Ü>"] = "Ű", ["<ü>"] = "ű", ["<Ð>"] = "Đ", ["<ð>"] = "đ",
    };

    // ------------------------------------------------------------------
    // eingebaute Liste
    // ------------------------------------------------------------------
    private static SalutationData? _builtin;

    /// <summary>Das eingebaute Paket: erst die eingebettete Ressource, sonst eine Notlösung aus Basiswerten.</summary>
    public static SalutationData Builtin
    {
        get
        {
            // Cached after the first load, so later calls return the same instance; callers must
            // not change it, and should Merge into a new one instead.
            if (_builtin != null)
                return _builtin;
            using var stream = typeof(SalutationData).Assembly
                .GetManifestResourceStream("IxneVio.Anreden.json.gz");
            // Without the embedded resource the list has version "0", no names, default templates
            // only and the short title list below.
            _builtin = stream != null
                ? Read(stream)
                : new SalutationData { Version = "0", Titles = DefaultTitles() };
            return _builtin;
        }
    }

    /// <summary>Notlösung, falls die eingebettete Ressource fehlt:
    /// wenige Titel, damit die Titelliste nie leer ist.</summary>
    private static List<TitleEntry> DefaultTitles() =>
    [
        new() { Title = "Dr.", Male = "Doktor", Female = "Doktor" },
        new() { Title = "DDr.", Male = "Doktor", Female = "Doktor" },
        new() { Title = "Prof.", Male = "Professor", Female = "Professorin" },
        new() { Title = "Univ.-Prof.", Male = "Professor", Female = "Professorin" },
        new() { Title = "Mag.", Male = "Magister", Female = "Magistra" },
        new() { Title = "Mag.a", Male = "Magister", Female = "Magistra" },
        new() { Title = "MMag.", Male = "Magister", Female = "Magistra" },
        new() { Title = "DI", Male = "Diplomingenieur", Female = "Diplomingenieurin" },
        new() { Title = "Dipl.-Ing.", Male = "Diplomingenieur", Female = "Diplomingenieurin" },
        new() { Title = "Ing.", Male = "Ingenieur", Female = "Ingenieurin" },
        new() { Title = "KR", Male = "Kommerzialrat", Female = "Kommerzialrätin" },
        new() { Title = "Bakk.", Ignore = true },
        new() { Title = "BSc", Ignore = true },
        new() { Title = "MSc", Ignore = true },
        new() { Title = "MBA", Ignore = true },
        new() { Title = "BA", Ignore = true },
        new() { Title = "MA", Ignore = true },
    ];

    /// <summary>
    /// Eigene Liste über die Grundliste legen: eigene Namen und nicht leere Vorlagen überschreiben,
    /// in <see cref="RemovedTitles"/> genannte Titel fallen weg, eigene Titel ersetzen gleiche derselben Sprache.
    /// Die Version bleibt die der Grundliste.
    /// </summary>
    public static SalutationData Merge(SalutationData basis, SalutationData? own)
    {
        // Every collection is copied and the title entries are cloned, so changes to the result
        // never reach the base list.
        var result = new SalutationData
        {
            Version = basis.Version,
            Names = new(basis.Names, StringComparer.OrdinalIgnoreCase),
            Titles = [.. basis.Titles.Select(Copy)],
            Templates = new(basis.Templates, StringComparer.OrdinalIgnoreCase),
            LanguageTemplates = basis.LanguageTemplates.ToDictionary(
                l => l.Key,
                l => new Dictionary<string, string>(l.Value, StringComparer.OrdinalIgnoreCase),
                StringComparer.OrdinalIgnoreCase),
        };
        // Without a user list the result is a plain copy of the base.
        if (own == null)
            return result;
        // User names are decoded and their codes normalized, but not trimmed, and override the
        // base gender for the same name in any case.
        foreach (var (name, code) in own.Names)
            result.Names[DecodeNamDict(name)] = NormalizeCode(code);
        // Blank user templates are skipped, so the base template stays in force rather than being
        // emptied.
        foreach (var (key, value) in own.Templates)
            if (!string.IsNullOrWhiteSpace(value))
                result.Templates[key] = value;
        // Goes through TemplatesOf, so a "de" key in the user's LanguageTemplates ends up in
        // Templates and a new language gets its dictionary created.
        foreach (var (language, entries) in own.LanguageTemplates)
            foreach (var (key, value) in entries)
                if (!string.IsNullOrWhiteSpace(value))
                    result.TemplatesOf(language)[key] = value;
        // Removals are applied before the user titles are added, so a title that is both removed
        // and listed among the user's titles is still present afterwards.
        var removed = (own.RemovedTitles ?? []).Select(RemovedKey).ToHashSet();
        result.Titles.RemoveAll(t => removed.Contains(TitleKey(t)));
        foreach (var title in own.Titles)
        {
            // Same key means same language and same title ignoring case and spaces, e.g. "Dipl.
            // Ing." replaces "Dipl.Ing."; the user version goes to the end of the list.
            result.Titles.RemoveAll(t => TitleKey(t) == TitleKey(title));
            result.Titles.Add(Copy(title));
        }
        return result;
    }

    /// <summary>Titel-Eintrag kopieren, damit die Ergebnisliste die Objekte nicht mit der Quelle teilt.</summary>
    public static TitleEntry Copy(TitleEntry t) => new()
    {
        Title = t.Title,
        Male = t.Male,
        Female = t.Female,
        Ignore = t.Ignore,
        Keep = t.Keep,
        Language = t.Language,
    };

    // ------------------------------------------------------------------
    // Abfragen
    // ------------------------------------------------------------------

    /// <summary>Geschlecht zu einem Vornamen: erst der ganze Name, sonst sein erster Teil.</summary>
    public NameGender GenderOf(string firstName)
    {
        // Empty or blank input has no gender.
        if (string.IsNullOrWhiteSpace(firstName))
            return NameGender.Unknown;
        // Strips surrounding hyphens and dots, so "-Anna." is looked up as "Anna".
        var name = firstName.Trim().Trim('-', '.').Trim();
        if (Names.TryGetValue(name, out var code))
            return ToGender(code);
        // For "Anna-Maria" or "Anna Maria" not found as a whole, the first part "Anna" is tried;
        // the length check skips a second lookup when splitting leaves the same single word.
        var first = name.Split([' ', '-'], StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return first != null && first.Length < name.Length && Names.TryGetValue(first, out code)
            ? ToGender(code)
            : NameGender.Unknown;
    }

    /// <summary>
    /// Built from Titles on the first FindTitle call and not refreshed when Titles changes later.
    /// </summary>
    private Dictionary<string, TitleEntry>? _titleIndex;

    /// <summary>Titel-Eintrag zur Sprache (sonst der eingestellten) über den Titel-Schlüssel suchen.</summary>
    public TitleEntry? FindTitle(string title, string? language = null)
    {
        // GroupBy keeps the last entry for a duplicated key, which agrees with Merge appending
        // user titles at the end.
        _titleIndex ??= Titles.GroupBy(TitleKey).ToDictionary(g => g.Key, g => g.Last());
        // Without a language the one from CurrentLanguage is used; the title is turned into a key,
        // so spacing and case do not matter.
        return _titleIndex.TryGetValue(TitleKey(language ?? CurrentLanguage, title), out var entry) ? entry : null;
    }

    /// <summary>Ein leerer Titel gilt als bekannt; sonst muss er ganz oder Wort für Wort bekannt sein.</summary>
    public bool IsKnownTitle(string title, string? language = null)
    {
        // An empty title counts as known, so a missing title is not reported as unknown.
        if (string.IsNullOrWhiteSpace(title))
            return true;
        var t = title.Trim();
        // Ein zusammengesetzter Titel zählt als bekannt, wenn jedes Wort davon ein bekannter Titel ist.
        return FindTitle(t, language) != null ||
               t.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(part => FindTitle(part, language) != null);
    }

    /// <summary>Titel einer Sprache in der Reihenfolge der Liste.
    /// </summary>
    public IEnumerable<TitleEntry> TitlesOf(string? language = null) =>
        Titles.Where(t => t.Lang == (language ?? CurrentLanguage));

    /// <summary>
    /// Removes every whitespace character and lower-cases invariantly, so "Univ. Prof." and
    /// "univ.prof." share the key "univ.prof.".
    /// </summary>
    public static string Key(string title)
        => new string(title.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();

    /// <summary>Schlüssel aus Sprache und Titel ohne Leerzeichen, klein geschrieben.</summary>
    public static string TitleKey(TitleEntry t) => TitleKey(t.Lang, t.Title);

    /// <summary>
    /// Language and normalized title joined by '|', e.g. ("de", "Dr.") gives "de|dr."; RemovedKey
    /// produces the same form.
    /// </summary>
    public static string TitleKey(string language, string title) => language + "|" + Key(title);

    /// <summary>
    /// Löst einen gesammelten Titel gemäß Liste — einzeln, dann wortweise; Reihenfolge wie eingegeben, Dubletten entfernt.
    /// Ein unbekannter Rest bleibt unverändert.
    /// </summary>
    public string ResolveTitle(string? rawTitle, NameGender gender, string? language = null)
    {
        if (string.IsNullOrWhiteSpace(rawTitle))
            return string.Empty;
        var raw = rawTitle.Trim();
        // The whole input is tried first, so a title listed with spaces such as "Dipl. Ing."
        // resolves as one unit.
        var single = FindTitle(raw, language);
        if (single != null)
            return Resolve(single, raw, gender);
        var words = new List<string>();
        // Otherwise each space-separated word is resolved on its own; unknown words are kept as
        // typed, in input order.
        foreach (var part in raw.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var entry = FindTitle(part, language);
            var resolved = entry != null ? Resolve(entry, part, gender) : part;
            // Empty results from ignored titles are dropped, and repeated forms are kept once
            // regardless of case: if "Dr." resolves to "Doktor", "Dr. Dr." yields "Doktor".
            if (resolved.Length > 0 && !words.Contains(resolved, StringComparer.OrdinalIgnoreCase))
                words.Add(resolved);
        }
        return string.Join(" ", words);
    }

    /// <summary>Titel-Form zum Geschlecht; Ignore entfernt den Titel, Keep lässt ihn wie eingegeben.</summary>
    public static string Resolve(TitleEntry entry, string raw, NameGender gender)
    {
        // Ignore takes precedence over Keep when both are set.
        if (entry.Ignore)
            return string.Empty;
        if (entry.Keep)
            return raw;
        // Only Female selects the female form; Male, Diverse and Unknown all use the male form
        // first.
        var isFemale = gender == NameGender.Female;
        var chosen = isFemale ? entry.Female : entry.Male;
        // A missing form falls back to the other gender's, e.g. an entry with only Male "Doktor"
        // also gives "Doktor" for a woman; if both are blank the title stays as typed.
        if (string.IsNullOrWhiteSpace(chosen))
            chosen = isFemale ? entry.Male : entry.Female;
        return !string.IsNullOrWhiteSpace(chosen) ? chosen.Trim() : raw;
    }
}
