/*
 * Guesses a text's language from a caller-supplied set of ISO 639-1 codes. Detect first looks at
 * script: if Cyrillic or Han characters make up more than half of all letters and ru or zh is a
 * candidate, it answers at once. Otherwise it lowercases the text, splits it into letter runs and
 * scores each candidate by how many of those words are in its StopWords list. It returns the top
 * scorer, or null when nothing matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>
/// Erkennt die Sprache eines Textes an seinen häufigsten kurzen Wörtern (Artikel, Pronomen, Bindewörter) und,
/// für Kyrillisch und Chinesisch, an der Schrift.
/// </summary>
public static partial class LanguageDetector
{
    /// <summary>
    /// Short words are shared between lists ("de" is in six of them), so only the total count
    /// across the text separates those languages. zh has an empty list, so it can only be found by
    /// the script check.
    /// </summary>
    private static readonly Dictionary<string, string[]> StopWords = new()
    {
        ["de"] = ["der", "die", "das", "und", "ist", "nicht", "ich", "sie", "wir", "mit", "für", "auf", "ein", "eine", "zu", "den", "von", "bitte", "danke"],
        ["en"] = ["the", "and", "is", "are", "not", "you", "we", "with", "for", "on", "a", "to", "of", "this", "that", "please", "thanks", "have"],
        ["fr"] = ["le", "la", "les", "et", "est", "pas", "je", "vous", "nous", "avec", "pour", "sur", "un", "une", "de", "des", "merci", "que"],
        ["es"] = ["el", "la", "los", "las", "y", "es", "no", "yo", "usted", "con", "para", "por", "un", "una", "de", "que", "gracias"],
        ["it"] = ["il", "lo", "la", "gli", "e", "è", "non", "io", "voi", "con", "per", "un", "una", "di", "che", "grazie"],
        ["nl"] = ["de", "het", "een", "en", "is", "niet", "ik", "jij", "wij", "met", "voor", "op", "van", "dat", "bedankt"],
        ["pt"] = ["o", "a", "os", "as", "e", "é", "não", "eu", "você", "com", "para", "um", "uma", "de", "que", "obrigado"],
        ["pl"] = ["i", "jest", "nie", "się", "na", "w", "z", "że", "to", "do", "dla", "jak", "dziękuję", "proszę"],
        ["hu"] = ["a", "az", "és", "hogy", "nem", "van", "egy", "is", "meg", "de", "köszönöm", "kérem"],
        ["cs"] = ["a", "je", "není", "se", "na", "v", "s", "že", "to", "do", "pro", "děkuji", "prosím"],
        ["sv"] = ["och", "är", "inte", "jag", "vi", "med", "för", "på", "en", "ett", "att", "tack"],
        ["da"] = ["og", "er", "ikke", "jeg", "vi", "med", "for", "på", "en", "et", "at", "tak"],
        ["tr"] = ["ve", "bir", "bu", "değil", "ben", "biz", "ile", "için", "da", "de", "teşekkürler"],
        ["ru"] = ["и", "в", "не", "на", "я", "что", "это", "с", "по", "спасибо", "пожалуйста"],
        ["zh"] = [],
    };

    /// <summary>Die Sprachen, die erkannt werden (ISO-639-1).</summary>
    public static IEnumerable<string> Languages => StopWords.Keys;

    /// <summary>
    /// Matches runs of Unicode letters only, so digits, apostrophes and hyphens split words:
    /// "don't" yields "don" and "t".
    /// </summary>
    [GeneratedRegex(@"\p{L}+")] private static partial Regex Word();

    /// <summary>Die wahrscheinlichste Sprache unter <paramref name="candidates"/>, <c>null</c> ohne Anhaltspunkt.</summary>
    public static string? Detect(string text, IReadOnlyCollection<string> candidates)
    {
        if (string.IsNullOrWhiteSpace(text) || candidates.Count == 0)
            return null;
        // Counts UTF-16 chars that are letters, and the script checks compare against this total.
        // Text without letters, such as "12 + 3", gets null.
        int letters = text.Count(char.IsLetter);
        if (letters == 0)
            return null;
        // Scripts decide first: mostly Cyrillic is Russian, mostly Han is Chinese.
        if (candidates.Contains("ru") && text.Count(c => c is >= '\u0400' and <= '\u04FF') * 2 > letters)
            return "ru";
        // Uses the same more-than-half rule as the Cyrillic check, here for the CJK Unified
        // Ideographs block: 3 Han characters among 5 letters gives 6 > 5, so the answer is zh.
        if (candidates.Contains("zh") && text.Count(c => c is >= '\u4E00' and <= '\u9FFF') * 2 > letters)
            return "zh";
        var words = Word().Matches(text.ToLowerInvariant()).Select(m => m.Value).ToList();
        string? best = null;
        int bestScore = 0;
        foreach (var language in candidates)
        {
            // Skips codes with no entry or with an empty list, such as zh, so they never win on
            // words.
            if (!StopWords.TryGetValue(language, out var list) || list.Length == 0) continue;
            // Every occurrence counts: "the cat and the dog" scores 3 for en (the, and, the) and 0
            // for de.
            int score = words.Count(w => Array.IndexOf(list, w) >= 0);
            // Because the comparison is strict, a tie keeps the candidate met first in candidates
            // order, and best stays null when no word matched.
            if (score > bestScore)
            {
                best = language;
                bestScore = score;
            }
        }
        return best;
    }
}
