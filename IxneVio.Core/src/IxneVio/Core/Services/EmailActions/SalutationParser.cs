using System.Text.RegularExpressions;

namespace IxneVio.Core.Services.EmailActions;

/// <summary>
/// Erkennt eine Begrüssung mit vollständiger Anrede ("Sehr geehrter Herr …", "Hallo Frau …",
/// "Dear Mr. …") und liefert Anrede und Rest der Zeile.
/// </summary>
public static partial class SalutationParser
{
    /// <summary>
    /// Begrüssung + vollständige Anrede, zur ganzen Zeile verankert. Das Honorifikum ist auf eine
    /// gültige Anrede beschränkt; ohne Anrede nach der Grussformel gibt es keinen Treffer.
    /// </summary>
    [GeneratedRegex(
        @"^(?:sehr\s+geehrte[rs]?|geehrte[rs]?|werte[rs]?|liebe[rs]?|hallo|" +
        @"guten\s+(?:morgen|tag|abend)|grüß\s+gott|servus|dear|hello|good\s+(?:morning|afternoon))" +
        @"\s+(?<hon>herrn?|frau|hr\.|fr\.|mrs\.?|mr\.?|ms\.?|miss)\s+" +
        // Kein Komma im Rest: "," trennt den Rest, sonst würde die Anrede hinter "," weiterlaufen.
        @"(?<rest>\p{L}[^,!:;\r\n]{0,60}?)\s*[,!.:;]?\s*$",
        RegexOptions.IgnoreCase)]
    private static partial Regex SalutationRegex();

    /// <summary>Greeting + Anrede + Rest; <c>null</c> bei jeder anderen Form.</summary>
    public static Match? TryMatch(string? text)
    {
        // Null, empty or whitespace-only input never reaches the regex and yields null, like a
        // line without a form of address.
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // The pattern is anchored with ^ and $, so the greeting must start the trimmed-free line
        // and nothing may follow the name except one optional punctuation mark and whitespace; the
        // name may hold at most 61 characters and no comma, "!", ":" or ";".
        var m = SalutationRegex().Match(text);
        // A failed match is mapped to null, so callers read "hon" and "rest" only from a
        // successful match.
        return m.Success ? m : null;
    }
}
