using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Findet Telefonnummern im Nachrichtentext und normalisiert sie: laufende Ziffern-Folge
/// ohne „+", „00", Vorwahlzeichen und Trennzeichen — „+43 699 1234567", „0699/1234567" und
/// „00436991234567" ergeben dieselbe Nummer, der Suchtext und die Quelle dürfen jeweils anders
/// geschrieben sein.
/// </summary>
public static partial class PhoneNumbers
{
    /// <summary>Kleinste/größte Anzahl Ziffern, die als Telefonnummer gilt — darunter Postleitzahlen, Paragraphen…</summary>
    private const int MinDigits = 6;
    /// <summary>
    /// Upper bound for both candidates and normal forms; longer digit runs are treated as other
    /// identifiers.
    /// </summary>
    private const int MaxDigits = 20;

    /// <summary>
    /// Kandidaten: „+" kann voranstehen, zwischen den Ziffern sind bis zu drei Trennzeichen
    /// (Leerzeichen, Schrägstrich, Bindestrich, Punkt, Klammern) erlaubt.
    /// </summary>
    [GeneratedRegex(@"(?<![\w+])(?:\+[ \u00a0]?)?\(?\d(?:[ \u00a0./\-–()]{0,3}\d)+(?!\w)")]
    private static partial Regex CandidateRegex();

    /// <summary>Eine „(0)" — die Inlands-Null in der internationalen Schreibweise.</summary>
    [GeneratedRegex(@"\([ \u00a0]*0[ \u00a0]*\)")]
    private static partial Regex TrunkInBracketsRegex();

    /// <summary>Ein „-0" am Ende — die Nebenstelle der Vermittlung.</summary>
    [GeneratedRegex(@"[ \u00a0]*[-–][ \u00a0]*0$")]
    private static partial Regex CentralExtensionRegex();

    /// <summary>Nur die Ziffern eines Strings.</summary>
    public static string Digits(string? text) => new string((text ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

    /// <summary>Alle Telefonnummern-Kandidaten im Text, in der Form, wie sie geschrieben wurden.</summary>
    public static List<string> Find(string? text)
    {
        var found = new List<string>();
        if (string.IsNullOrEmpty(text)) return found;

        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (Match match in CandidateRegex().Matches(text))
        {
            // Kandidaten enden an einer Ziffer — das Abschleifen ist Sicherheit, kein Nutzen.
            string value = match.Value.Trim().TrimEnd('(', '.', '/', '-', '–').Trim();
            // Eine öffnende Klammer ohne Gegenstück gehört nicht zur Nummer — anders als bei
            // der Ortsvorwahl „(0699) 1234567".
            if (value.StartsWith('(') && !value.Contains(')')) value = value.Substring(1);
            int length = Digits(value).Length;
            // Duplicates are compared in their written form, so "0699 1234567" and "0699/1234567"
            // are both kept.
            if (length < MinDigits || length > MaxDigits || !seen.Add(value)) continue;
            found.Add(value);
        }
        return found;
    }

    /// <summary>Normalisiert einen Kandidaten mit den gegebenen Wahl-Angaben. Null = keine gültige Nummer.</summary>
    public static string? Normalize(string? number, PhoneDialing dialing)
    {
        if (string.IsNullOrWhiteSpace(number)) return null;
        string text = number.Trim();

        // Eine „-0"-Nebenstelle wie in „+43 1 1234567-0" gehört nicht zur Nummer.
        text = CentralExtensionRegex().Replace(text, string.Empty);

        bool international = text.StartsWith('+');
        if (international)
        {
            // „+43(0)…": die Inlands-Null entfällt in der internationalen Schreibweise.
            text = TrunkInBracketsRegex().Replace(text, string.Empty);
        }
        string digits = Digits(text);
        if (digits.Length < MinDigits)
            return null;   // Kurzwahl-Text

        string full;
        if (international)
        {
            full = digits;
        }
        else if (dialing.InternationalPrefix.Length > 0 && digits.StartsWith(dialing.InternationalPrefix, StringComparison.Ordinal))
        {
            // „00" voraus: die Landesnummer folgt, eine „(0)" gehört auch hier nicht zur Nummer.
            string rest = TrunkInBracketsRegex().Replace(text, string.Empty);
            // Digits are recomputed from the text without "(0)", e.g. "0043 (0)699 1234567" gives
            // "436991234567".
            full = Digits(rest).Substring(dialing.InternationalPrefix.Length);
        }
        else if (dialing.TrunkPrefix.Length > 0 && digits.StartsWith(dialing.TrunkPrefix, StringComparison.Ordinal))
        {
            // Inlands-Aufruf, „0" voraus: Landesnummer davor, die Vorwahl bringt der Aufruf selber mit.
            full = dialing.CountryCode + digits.Substring(dialing.TrunkPrefix.Length);
        }
        else if (digits.Length >= 10 && dialing.CountryCode.Length > 0 && digits.StartsWith(dialing.CountryCode, StringComparison.Ordinal))
        {
            // Landesnummer ohne „+" — schon ein vollständiger Aufruf.
            full = digits;
        }
        else if (digits.Length >= 10)
        {
            // Eine vollständige Nummer ohne Inlands-Null („699 1234567") — Landesnummer davor.
            full = dialing.CountryCode + digits;
        }
        else
        {
            // Anschlussnummer ohne Vorwahl: Landesnummer und Ortsvorwahl davor.
            full = dialing.CountryCode + dialing.AreaCode + digits;
        }

        // Eine Normalform hat mindestens acht Ziffern und beginnt nie mit „0".
        int length = full.Length;
        // Rejects, among others, local numbers when no area code is set, and results still
        // starting with a trunk zero.
        if (length < 8 || length > MaxDigits || full[0] == '0') return null;
        return full;
    }

    /// <summary>Anzeige der normalisierten Nummer — als internationaler Aufruf.</summary>
    public static string Display(string normalized) => "+" + normalized;
}
