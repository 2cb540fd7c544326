using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>Suchbedingung: Feld, Operator und Vergleichswert - in jedem Backend abbildbar</summary>
public sealed record QueryCondition(string Field, QueryOp Op, object? Value);

/// <summary>Abfrage gegen den Speicher: Feldbedingungen, Volltextsuche, Sortierung, Umfang.
/// Bewusst minimal gehalten, damit jeder Backend-Anbieter sie abbilden kann.</summary>
public sealed class StoreQuery
{
    public List<QueryCondition> Conditions { get; } = new();

    /// <summary>Volltextbegriff (getrimmt) - null = keine Volltextsuche</summary>
    public string? Text { get; private set; }
    /// <summary>Anhangtext in die Volltextsuche einbeziehen</summary>
    public bool IncludeAttachmentText { get; private set; }
    /// <summary>Sortierfeld (z.B. "Date", "Subject", "FromName") - null = beliebige Reihenfolge</summary>
    public string? OrderBy { get; private set; }
    public bool Descending { get; private set; }
    /// <summary>Anzahl zu überspringender Einträge</summary>
    public int Skip { get; private set; }
    /// <summary>Höchstzahl der gelieferten Einträge</summary>
    public int Take { get; private set; }
    /// <summary>Alle Elemente</summary>
    public static StoreQuery All() => new();
    /// <summary>Abfrage mit einer Gleichheitsbedingung</summary>
    public static StoreQuery By(string field, object? value) => new StoreQuery().Where(field, value);

    /// <summary>Gleichheit eines Feldes</summary>
    public StoreQuery Where(string field, object? value) => Where(field, QueryOp.Eq, value);
    /// <summary>
    /// Conditions accumulate; every builder method mutates and returns this same instance.
    /// </summary>
    public StoreQuery Where(string field, QueryOp op, object? value)
    {
        Conditions.Add(new QueryCondition(field, op, value));
        return this;
    }

    /// <summary>Feld unter mehreren Werten</summary>
    public StoreQuery WhereIn<TValue>(string field, IEnumerable<TValue> values)
    {
        // The values are copied once, so later changes to the caller's sequence do not alter the
        // query.
        Conditions.Add(new QueryCondition(field, QueryOp.In, values.Cast<object>().ToArray()));
        return this;
    }

    /// <summary>Volltextbegriff setzen; leer oder nur Leerzeichen = keine Volltextsuche</summary>
    public StoreQuery Search(string? text)
    {
        // Whitespace-only input turns off full-text search rather than searching for an empty
        // term.
        Text = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        return this;
    }

    /// <summary>Volltextbegriff plus Anhang-Option setzen</summary>
    public StoreQuery Search(string? text, bool includeAttachmentText)
    {
        // The attachment flag is set even when the text is blank and search ends up off.
        IncludeAttachmentText = includeAttachmentText;
        return Search(text);
    }

    /// <summary>Die Felder, über die der Volltext läuft (vom Aufrufer gesetzt; leere Namen und Doppelte entfallen)</summary>
    public IReadOnlyList<string> SearchParts { get; private set; } = Array.Empty<string>();

    public StoreQuery SearchIn(IEnumerable<string>? parts)
    {
        // Calling this again replaces the field list instead of extending it; null clears it.
        SearchParts = parts == null ? Array.Empty<string>() : parts.Where(p => p.Length > 0).Distinct().ToArray();
        return this;
    }

    public StoreQuery OrderByAsc(string field)
    {
        OrderBy = field;
        Descending = false;
        return this;
    }
    public StoreQuery OrderByDesc(string field)
    {
        OrderBy = field;
        Descending = true;
        return this;
    }

    /// <summary>Begrenzen (Skip/Take)</summary>
    public StoreQuery Limit(int take, int skip = 0)
    {
        // No range check: Take of 0 or negative values are passed through to the backend
        // unchanged.
        Take = take;
        Skip = skip;
        return this;
    }

    // ==== Volltextvergleich, einheitlich fuer jedes Backend ====================================================================
    // Ablauf: Kleinschreibung -> Zerlegung (NFD) -> Akzente entfernen -> ß zu ss -> NFC
    // Somit finden "francois" und "françois" denselben Eintrag, ebenso "strasse" und "straße".

    /// <summary>Text in die Vergleichsform bringen</summary>
    public static string Fold(string text)
    {
        // Lowercasing comes before decomposition, so the stripped accents are those of the
        // lowercase form; FormD splits "ç" into "c" plus a combining mark, which the loop then
        // drops.
        var s = text.ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                continue; // Akzente entfallen
            // 'ß' has no uppercase-free decomposition, so it is replaced by hand; "straße" folds
            // to "strasse" and matches a search for "strasse".
            sb.Append(c == 'ß' ? "ss" : c.ToString());
        }
        // Recomposing to FormC keeps the result comparable with other folded strings that still
        // carry characters which had no mark to drop.
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>Ob jedes Suchwort in den Texten vorkommt; jedes Suchwort muss an einem Wortanfang stehen</summary>
    public static bool MatchesWords(IReadOnlyList<string> words, IEnumerable<string?> texts)
    {
        // No search words means every item matches, even one whose texts are all null or empty.
        if (words.Count == 0) return true;
        // Tokens from all texts are pooled, so different words may be satisfied by different
        // fields of the same item.
        var tokens = new HashSet<string>(StringComparer.Ordinal);
        foreach (var text in texts)
        {
            if (string.IsNullOrEmpty(text)) continue;
            foreach (var token in Tokens(Fold(text)))
                tokens.Add(token);
        }
        foreach (var wordText in words)
        {
            var w = Fold(wordText);
            // A word that folds to nothing (for example, only combining marks) places no
            // constraint instead of failing the match.
            if (w.Length == 0)
                continue;
            // Prefix match against whole tokens: "fran" finds "François", but "cois" does not,
            // because it is not at a word start.
            foreach (var part in Tokens(w))
                if (!tokens.Any(t => t.StartsWith(part, StringComparison.Ordinal))) return false;
        }
        return true;
    }

    // Text in Tokens zerlegen: Folgen von Buchstaben/Ziffern, alles andere trennt
    private static IEnumerable<string> Tokens(string folded)
    {
        int start = -1;
        for (int i = 0; i < folded.Length; i++)
        {
            bool letter = char.IsLetterOrDigit(folded[i]);
            // Any character that is not a letter or digit ends the current token; "a.b" yields the
            // two tokens "a" and "b".
            if (letter && start < 0) start = i;
            else if (!letter && start >= 0) { yield return folded[start..i]; start = -1; }
        }
        // Emits the last token when the text ends inside a word.
        if (start >= 0) yield return folded[start..];
    }

    /// <summary>Die Suchbegriffe aus der Suchzeile (an Leer- und Satzzeichen zerlegt, kleingeschrieben, ohne Doppelte)</summary>
    public static IReadOnlyList<string> SplitWords(string text)
        => text.Split(new[] { ' ', '\t', '\r', '\n', ',', ';', '"', '\'', '(', ')', '*', ':', '<', '>' },
                StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant()).Distinct().ToList();
}
