using System.Globalization;

namespace WelnoTix.Localization;

/// <summary>
/// Übersetzung der Oberfläche. Quellsprache ist Deutsch: jeder Text wird deutsch geschrieben und über
/// <see cref="T"/> in die eingestellte Sprache übersetzt. Die Übersetzungstabellen liegen als
/// tabulatorgetrennte Dateien (Translations/&lt;Code&gt;.tsv) eingebettet in der Bibliothek;
/// Texte ohne Übersetzung bleiben deutsch.
/// </summary>
public static class L
{
    private const string German = "de";

    private static readonly Dictionary<string, Translator> Translators = new(StringComparer.OrdinalIgnoreCase);
    private static readonly object Sync = new();
    private static Translator _current;

    static L()
    {
        Languages = ReadLanguages();
        _current = For(German);
    }

    /// <summary>Alle angebotenen Sprachen, Deutsch zuerst.</summary>
    public static IReadOnlyList<LanguageInfo> Languages { get; }

    /// <summary>Die eingestellte Sprache.</summary>
    public static LanguageInfo Current => _current.Language;

    /// <summary>Code der eingestellten Sprache ("de", "en" …).</summary>
    public static string Language => Current.Code;

    /// <summary>Ob die Oberfläche deutsch ist (also nichts übersetzt wird).</summary>
    public static bool IsGerman => Language == German;

    /// <summary>Die Sprache zum Code ("en", auch "en-US"), oder null, wenn es sie nicht gibt.</summary>
    public static LanguageInfo? Find(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        code = code.Trim();
        return Languages.FirstOrDefault(l => l.Code.Equals(code, StringComparison.OrdinalIgnoreCase))
            ?? Languages.FirstOrDefault(l => l.Culture.Equals(code, StringComparison.OrdinalIgnoreCase))
            ?? (code.Length > 2 && (code[2] == '-' || code[2] == '_') ? Find(code[..2]) : null);
    }

    /// <summary>
    /// Stellt die Sprache um; ein unbekannter oder fehlender Code stellt Deutsch ein. Die Oberflächenkultur
    /// (<see cref="CultureInfo.CurrentUICulture"/>) folgt der Sprache.
    /// </summary>
    public static void SetLanguage(string? code)
    {
        _current = For(Find(code)?.Code ?? German);
        var culture = CultureInfo.GetCultureInfo(_current.Language.Culture);
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }

    /// <summary>Ein Übersetzer für eine feste Sprache; ein unbekannter Code liefert den deutschen.</summary>
    public static Translator For(string? code)
    {
        var language = Find(code) ?? Find(German)!;
        lock (Sync)
        {
            if (!Translators.TryGetValue(language.Code, out var translator))
            {
                translator = new Translator(language, ReadTable(language.Code));
                Translators[language.Code] = translator;
            }
            return translator;
        }
    }

    /// <summary>Übersetzt einen deutschen Text in die eingestellte Sprache und setzt die Argumente {0}, {1} … ein.</summary>
    public static string T(string text, params object?[] args) => _current.T(text, args);

    /// <summary>Übersetzt einen deutschen Text in einem Zusammenhang ("Registerkarte", "Kopfblock" …).</summary>
    public static string TC(string context, string text) => _current.TC(context, text);

    /// <summary>
    /// Text für das Sprachmenü: in der eingestellten Sprache, mit <paramref name="withEnglish"/> zusätzlich
    /// "Language", damit man das Menü auch in einer fremden Sprache findet.
    /// </summary>
    public static string LanguageMenuText(bool withEnglish)
    {
        string text = T("Sprache");
        return withEnglish && text != "Language" ? text + " / Language" : text;
    }

    /// <summary>Ein deutscher Text und alle seine Übersetzungen (z. B. um Ordnernamen jeder Sprache zu erkennen).</summary>
    public static IReadOnlyCollection<string> AllTranslations(string german)
    {
        var all = new HashSet<string>(StringComparer.Ordinal) { german };
        foreach (var language in Languages)
            all.Add(For(language.Code).T(german));
        return all;
    }

    internal static string ContextKey(string context, string text) => context + "\u0004" + text;

    private static Stream? Resource(string name)
        => typeof(L).Assembly.GetManifestResourceStream("Translations." + name + ".tsv");

    /// <summary>Translations/languages.tsv: Code, Kultur, Name in der Sprache selbst.</summary>
    private static IReadOnlyList<LanguageInfo> ReadLanguages()
    {
        var list = new List<LanguageInfo>();
        foreach (var fields in Rows("languages"))
            if (fields.Length >= 3)
                list.Add(new LanguageInfo(fields[0], fields[1], fields[2]));
        if (list.Count == 0)
            list.Add(new LanguageInfo(German, "de-DE", "Deutsch"));
        return list;
    }

    /// <summary>
    /// Translations/&lt;Code&gt;.tsv: "Deutsch⇥Übersetzung" oder "Zusammenhang⇥Deutsch⇥Übersetzung";
    /// \t, \n und \\ stehen für Tabulator, Zeilenumbruch und Backslash.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ReadTable(string code)
    {
        var table = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var fields in Rows(code))
        {
            if (fields.Length == 2 && fields[1].Length > 0)
                table[fields[0]] = fields[1];
            else if (fields.Length == 3 && fields[2].Length > 0)
                table[ContextKey(fields[0], fields[1])] = fields[2];
        }
        return table;
    }

    private static IEnumerable<string[]> Rows(string name)
    {
        using var stream = Resource(name);
        if (stream is null) yield break;
        using var reader = new StreamReader(stream);
        while (reader.ReadLine() is { } line)
        {
            if (line.Length == 0 || line[0] == '#') continue;
            yield return line.Split('\t').Select(Unescape).ToArray();
        }
    }

    private static string Unescape(string field)
    {
        if (!field.Contains('\\')) return field;
        var sb = new System.Text.StringBuilder(field.Length);
        for (int i = 0; i < field.Length; i++)
        {
            if (field[i] == '\\' && i + 1 < field.Length)
            {
                char next = field[++i];
                sb.Append(next switch { 't' => '\t', 'n' => '\n', _ => next });
            }
            else
                sb.Append(field[i]);
        }
        return sb.ToString();
    }
}
