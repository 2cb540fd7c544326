namespace WelnoTix.Localization;

/// <summary>
/// Übersetzt deutsche Texte in eine feste Sprache, unabhängig von der eingestellten Oberflächensprache
/// (z. B. für Texte, die in der Sprache des Empfängers verschickt werden).
/// </summary>
public sealed class Translator
{
    private readonly IReadOnlyDictionary<string, string> _table;

    internal Translator(LanguageInfo language, IReadOnlyDictionary<string, string> table)
    {
        Language = language;
        _table = table;
    }

    /// <summary>Die Sprache dieses Übersetzers.</summary>
    internal LanguageInfo Language { get; }

    /// <summary>
    /// Übersetzt einen deutschen Text und setzt die Argumente {0}, {1} … nach der aktuellen Kultur ein.
    /// Ohne Argumente bleibt der Text unformatiert, so bleiben Platzhalter wie {{Anrede}} stehen.
    /// </summary>
    public string T(string text, params object?[] args)
        => string.IsNullOrEmpty(text) ? text : Format(_table.TryGetValue(text, out var translated) ? translated : text, args);

    /// <summary>Übersetzt einen deutschen Text in einem Zusammenhang; ohne eigenen Eintrag gilt die allgemeine Übersetzung.</summary>
    internal string TC(string context, string text)
        => _table.TryGetValue(L.ContextKey(context, text), out var translated) ? translated : T(text);

    private static string Format(string text, object?[]? args)
        => args is null || args.Length == 0 ? text : string.Format(text, args);
}
