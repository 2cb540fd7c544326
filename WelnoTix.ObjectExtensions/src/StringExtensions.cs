using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WelnoTix.ObjectExtensions;

/// <summary>
/// Extension helpers for parsing, searching, cleaning HTML and JSON text, linking and phone
/// normalisation.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// An empty string yields 0 instead of throwing; null, whitespace or non-numeric text still
    /// reaches int.Parse and throws.
    /// </summary>
    public static int IntParse(this string input)
    {
        if (input == "") return 0;
        return int.Parse(input);
    }

    /// <summary>
    /// Returns the trimmed text after the first "~", or an empty string when there is no "~"; for
    /// "A ~ B" the result is "B".
    /// </summary>
    public static string NachWelle(this string text)
    {
        if (text.IndexOf("~") == -1) return "";
        return text.Substring(text.IndexOf("~") + 1).Trim();
    }

    /// <summary>
    /// Repeats until no double blank is left, because one Replace pass turns four spaces into two
    /// rather than one.
    /// </summary>
    public static string RemoveDoubleBlanks(this string text)
    {
        while (text.Contains("  ")) text = text.Replace("  ", " ");
        return text;
    }

    /// <summary>
    /// Counterpart of NachWelle: returns the trimmed text before the first "~", or the whole
    /// untrimmed text when there is no "~".
    /// </summary>
    public static string VorWelle(this string text)
    {
        if (text.IndexOf("~") == -1) return text;
        return text.Substring(0, text.IndexOf("~")).Trim();
    }

    /// <summary>
    /// Per-type cache of the IReneClientValue lookup, so interface reflection runs once per runtime
    /// type; a concurrent dictionary because this is static and shared across threads.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, (string? typeName, PropertyInfo? valueProp)>
        reneClientValueTypes = new();

    /// <summary>
    /// Finds a generic interface whose name starts with IReneClientValue and returns its first type
    /// argument's name with the type's "Value" property; (null, null) when the type has no such
    /// interface.
    /// </summary>
    private static (string? typeName, PropertyInfo? valueProp) GetReneClientValueType(Type type)
    {
        var iface = type.GetInterfaces().FirstOrDefault(i =>
            i.Name.StartsWith("IReneClientValue") && i.IsGenericType);

        if (iface == null) return (null, null);

        var genericArg = iface.GenericTypeArguments.First();
        var typeName = genericArg.Name;
        var valueProp = type.GetProperty("Value");

        return (typeName, valueProp);
    }

    /// <summary>
    /// Formats a value for display: null gives "", decimals and doubles are rounded to 2 places,
    /// true gives "X" and false "", and dates in year 1753 give "".
    /// </summary>
    public static string ValueToString(this object? value, bool date2local = true)
    {
        if (value == null) return "";
        if (value is string s) return s;

        var valueType = value.GetType();
        string typeName = valueType.Name;

        // 🔧 Hilfsfunktion für ReneClientValue (virtueller Zugriff auf den Value)

        var (innerTypeName, valueProp) = reneClientValueTypes.GetOrAdd(valueType, GetReneClientValueType);
        // A wrapped value is unwrapped so the switch below checks the inner type name, and an
        // inner null also gives "".
        if (innerTypeName != null)
        {
            typeName =  innerTypeName;
            // valueProp is taken as non-null here; a wrapper type without a public "Value"
            // property throws at this point.
            value = valueProp!.GetValue(value);
            if (value == null) return "";
        }

        // Jetzt wieder die normale Typprüfung auf 'value'
        switch (typeName)
        {
            // Matching is on the short type name, so any type named "Decimal" or "Double" falls
            // into the casts below.
            case "Decimal":
                return Math.Round((decimal)value!, 2).ToString();

            case "Double":
                return Math.Round((double)value!, 2).ToString();

            case "Boolean":
                return (bool)value! ? "X" : "";

            case "DateTime":
                // Year 1753 is treated as an empty date, whatever month or day.
                if (((DateTime)value!).Year == 1753)
                    return "";

                // A midnight time counts as date-only and prints in short date form; the hour
                // check is made before any conversion to local time.
                if (((DateTime)value!).Hour == 0 && ((DateTime)value!).Minute == 0 && ((DateTime)value!).Second == 0)
                    return date2local ? ((DateTime)value!).ToLocalTime().ToString("d") : ((DateTime)value!).ToString("d");
                return date2local
                    ? ((DateTime)value!).ToLocalTime().ToString()
                    : ((DateTime)value!).ToString();

            // Only reached through a wrapper whose type argument is named "Date"; the value is
            // still cast to DateTime and always converted to local time, ignoring date2local.
            case "Date":
                if (((DateTime)value!).Year == 1753)
                    return "";
                if (((DateTime)value!).Hour == 0 && ((DateTime)value!).Minute == 0 && ((DateTime)value!).Second == 0)
                    return ((DateTime)value!).ToLocalTime().ToString("d");
                return ((DateTime)value!).ToLocalTime().ToString();

            default:
                return value.ToString();
        }
    }
    
    /// <summary>
    /// Splits a search string on spaces into upper-cased words, keeping quoted phrases together;
    /// for 'a "b c" d' the result is A, B C, D.
    /// </summary>
    public static List<string> GetSearchWords(this string searchString)
    {
        var retval = new List<string>();
        if (searchString != "")
        {
            var quoteIsOpen = false;
            var tempString = "";
            for (var i = 0; i < searchString.Length; i++)
            {
                if (searchString.Substring(i, 1) == " " && !quoteIsOpen)
                {
                    if (tempString != "") retval.Add(tempString.ToUpper());
                    tempString = "";
                }
                else if (searchString.Substring(i, 1) == "\"")
                {
                    // A quote opens a phrase only at the start, or after a space when another
                    // quote follows later; any quote closes an open phrase. Other quotes stay in
                    // the word as literal characters.
                    if (i == 0 | quoteIsOpen ||
                        (searchString.Substring(i - 1, 1) == " " & searchString.Substring(i + 1).Contains("\"")))
                        if (quoteIsOpen)
                        {
                            quoteIsOpen = false;
                            if (tempString != "") retval.Add(tempString.ToUpper());
                            tempString = "";
                        }
                        else
                        {
                            quoteIsOpen = true;
                        }
                    else
                        tempString += searchString.Substring(i, 1);
                }
                else
                {
                    tempString += searchString.Substring(i, 1);
                }
            }

            // Adds the last word, which has no trailing space, and also an unclosed quoted phrase.
            if (tempString != "") retval.Add(tempString.ToUpper());
        }

        return retval;
    }

    /// <summary>
    /// True when the upper-cased text contains every plain term and none of the terms prefixed with
    /// "!"; a null or empty list matches everything.
    /// </summary>
    public static bool Matches(this string text, List<string> searchStrings)
    {
        if (searchStrings == null || searchStrings.Count == 0) return true;
        var retval = true;
        foreach (var t in searchStrings.Where(x => !x.StartsWith("!")))
        {
            // Terms are compared as they are given, so they must already be upper case, as
            // GetSearchWords returns them.
            if (!text.ToUpper().Contains(t))
            {
                retval = false;
                break;
            }
        }

        foreach (var searchString in searchStrings.Where(x => x.StartsWith("!")))
        {
            if (text.ToUpper().Contains(searchString.Substring(1)))
            {
                retval = false;
                break;
            }
        }

        return retval;
    }

    /// <summary>
    /// Left-pads text to length with the first character of trailing; for "7", "0", 3 the result is
    /// "007". Throws if text is longer than length or trailing is empty.
    /// </summary>
    public static string AddTrailing(this string text, string trailing, int length)
    {
        return new string(trailing[0], length - text.Length) + text;
    }

    /// <summary>
    /// Pretty-prints JSON with Newtonsoft indentation; any parse failure returns the input
    /// unchanged.
    /// </summary>
    public static string ToReadableJson(this string json)
    {
        try
        {
            var parsedJson = JToken.Parse(json);

            return parsedJson.ToString(Newtonsoft.Json.Formatting.Indented);
        }
        catch (Exception)
        {
            return json;
        }
    }

    /// <summary>
    /// Reports whether the text holds a paired tag like &lt;b&gt;..&lt;/b&gt; or a single opening
    /// or self-closing tag.
    /// </summary>
    public static bool IsHtml(this string text)
    {
        if (string.IsNullOrEmpty(text)) return false;

        // Beispiel: Sehr einfache Prüfung auf HTML-Tags
        string pattern = @"<([A-Za-z][A-Za-z0-9]*)\b[^>]*>(.*?)</\1>|<[A-Za-z][A-Za-z0-9]*\b[^>]*/?>";
        return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    /// <summary>
    /// Turns HTML into plain text: paragraph ends become a blank line, &lt;br&gt; and list tags
    /// become line breaks, &lt;li&gt; becomes a bullet, and the remaining tags are dropped.
    /// </summary>
    public static string RemoveHtml(this string text)
    {
        if (string.IsNullOrEmpty(text)) return text;

        // Entferne zunächst alle schließenden Tags, die einen Zeilenumbruch darstellen sollen.
        // Das schließende </p>-Tag wird durch eine Leerzeile ersetzt.
        text = Regex.Replace(text, @"</p>", "\n\n", RegexOptions.IgnoreCase);

        // <br>-Tags in einen Zeilenumbruch umwandeln
        text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);

        // <ul> und </ul> entfernen
        text = Regex.Replace(text, @"<ul[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"</ul>", "\n", RegexOptions.IgnoreCase);

        // <li>-Tags jeweils in einen Bullet-Point "•" und Zeilenumbruch umwandeln
        text = Regex.Replace(text, @"<li[^>]*>", "• ", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"</li>", "\n", RegexOptions.IgnoreCase);

        // <ol> und </ol> entfernen
        text = Regex.Replace(text, @"<ol[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"</ol>", "\n", RegexOptions.IgnoreCase);

        // Entferne sämtliche übrigen Tags
        text = Regex.Replace(text, @"<[^>]+>", "", RegexOptions.IgnoreCase);

        // HTML Decode. HTML-Entitäten wie &nbsp; und &auml;, &euml;, &ouml;, &Auml; etc. werden in das jeweilige Unicode-Zeichen umgewandelt.
        text = WebUtility.HtmlDecode(text);

        // Entfernen von 2 oder mehr aufeinanderfolgenden Leerzeichen
        text = Regex.Replace(text, @" {2,}", " ");

        // Entfernen von 3 oder mehr aufeinanderfolgenden Zeilenumbrüchen
        text = Regex.Replace(text, @"\n{3,}", "\n\n");

        // Trimmen: Entfernen von Leerzeichen, Tabs und Zeilenumbrüchen an jeweils Anfang und Ende.
        text = text.Trim();

        return text;
    }

    /// <summary>
    /// Only text wrapped in {} or [] that System.Text.Json can parse counts as JSON; a bare number
    /// or string is rejected.
    /// </summary>
    public static bool IsJson(this string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        text = text.Trim();
        if ((text.StartsWith("{") && text.EndsWith("}")) || (text.StartsWith("[") && text.EndsWith("]")))
        {
            try
            {
                JsonDocument.Parse(text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        else
            return false;
    }

    /// <summary>
    /// Strips control characters except tab, LF and CR, removes surrogate characters, including
    /// valid pairs such as emoji, and removes LF line breaks.
    /// </summary>
    public static string CleanUpJson(this string text)
    {

        if (string.IsNullOrEmpty(text)) return text;
        var retval = Regex.Replace(text, @"[\x00-\x08\x0B\x0C\x0E-\x1F]", ""); // Entfernt Steuerzeichen
        // JSON-Escaping des kompletten Blobs:
        // Zuerst Backslashes und doppelte Anführungszeichen escapen:
        retval = retval.Replace("\\", "\\\\")
                       .Replace("\"", "\\\"");
        // Each UTF-16 surrogate half, paired or lone, is removed, so characters outside the Basic
        // Multilingual Plane are lost.
        retval = Regex.Replace(retval, @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[\uD800-\uDBFF]|[\uDC00-\uDFFF]", "");

        retval = retval.Replace("\\\"", "\"").Replace("\\\\", "\\");
        retval = retval.Replace("\n", "");
        var lastClosingBrace = text.LastIndexOf('}');     // im Original
        if (lastClosingBrace != -1)
        {
            // Ändere das Original: Entferne alles ab der letzten "}"
            text = text.Substring(0, lastClosingBrace);
        }

        return retval;
    }

    /// <summary>
    /// Sucht in einem Reintext nach Internetseitenadressen, die "www." und http:// und https:// enthalten können
    /// und nach Emailadressen. Beides wird durch einen passenden HTML-Link ersetzt
    /// </summary>
    /// <param name="text">Reintext</param>
    public static string ConvertUrlsAndEmailsToHyperlinks(this string text)
    {
        // Regex für die Erkennung von URLs (http, https, www)
        string urlPattern = @"\b(?:https?://|www\.)\S+\b";

        // Regex für die Erkennung von E-Mail-Adressen
        string emailPattern = @"\b[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Z|a-z]{2,}\b";

        // Links ersetzen
        text = Regex.Replace(text, urlPattern, match =>
        {
            var url = match.Value;
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "https://" + url; // Füge https hinzu, falls es fehlt
            }

            return $"<a href='{WebUtility.HtmlEncode(url)}' target='_NEW'>{WebUtility.HtmlEncode(match.Value)}</a>";
        }
            
        );

        // E-Mail-Adressen ersetzen
        text = Regex.Replace(text, emailPattern, match =>
        {
            var email = match.Value;
            return $"<a href='mailto:{email}'>{email}</a>";
        }
            
            );

        return text;
    }
    
    /// <summary>
    /// Entfernt alle Fußnoten, die in eckigen Klammern stehen. Eckige Klammern mit mehr als 3 Stellen Länge werden nicht entfernt.
    /// </summary>
    public static string RemoveFootnotes(this string input)
    {
        if (string.IsNullOrEmpty(input)) return input;
        // Only 1 to 3 digits inside brackets count, so [1234] and [a] are kept.
        string pattern = @"\[\d{1,3}\]";
        return Regex.Replace(input, pattern, string.Empty);
    }

    /// <summary>
    /// Extrahiert alle E-Mail-Adressen aus dem gegebenen Text und gibt sie als Liste zurück.
    /// Es werden keine doppelten Einträge akzeptiert.
    /// </summary>
    /// <param name="text">Der Text, aus dem E-Mail-Adressen extrahiert werden sollen.</param>
    /// <returns>Eine Liste von E-Mail-Adressen, die im Text gefunden wurden.</returns>
    public static List<string> ExtractEmails(this string text)
    {
        // Returns addresses in order of first appearance; duplicates are detected
        // case-sensitively.
        List<string> emailsList = new List<string>();
        // Regulärer Ausdruck zum Finden von E-Mail-Adressen
        string emailPattern = @"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}";
        Regex regex = new Regex(emailPattern);

        // Alle Übereinstimmungen im Text finden
        MatchCollection matches = regex.Matches(text);

        // Füge jede gefundene E-Mail-Adresse dem Ergebnis hinzu
        foreach (Match match in matches)
        {
            if (!emailsList.Contains(match.Value) )
            {
                emailsList.Add(match.Value);
            }
        }

        return emailsList;
    }

    /// <summary>
    /// Prüft ob es sich um einen validen Emailstring handelt.
    /// </summary>
    /// <param name="email">Email-Adresse als Text</param>
    public static bool IsValidEmail(this string email)
    {
        if (string.IsNullOrWhiteSpace(email)) return false;
        // Inside the class, "+-/" is a character range, so every character from '+' to '/' is
        // allowed in the local part.
        const string pattern = @"^[a-zA-Z0-9.!#$%&'*+-/=?^_`{|}~]+@[a-zA-Z0-9-]+(?:\.[a-zA-Z0-9-]+)*$";
        return Regex.IsMatch(email, pattern);
    }
    
    /// <summary>
    /// Entferne nicht-alphanumerische Zeichen aus einem String
    /// (Template für z.B. Uploadformulare zum Säubern von Dateinamen)
    /// </summary>
    /// <param name="s">zu bearbeitender String</param>
    /// <param name="replacement">Leerstring oder Ersatzstring für einzelne Zeichen</param>
    public static string OnlyAlphaNumeric(this string s, string replacement = "")
    {
        // Only ASCII letters and digits are kept; umlauts and other letters are replaced too, one
        // replacement per character.
        Regex rgx = new Regex("[^a-zA-Z0-9]");
        s = rgx.Replace(s, replacement);
        return s;
    }

    /// <summary>
    /// Entferne bei einem Windows-Pfad den Laufwerksbuchstaben und ersetze die Verzeichnistrenner "\" durch "/"
    /// </summary>
    public static string PathToLinux(this string mypath)
    {
        if (string.IsNullOrWhiteSpace(mypath)) return mypath;
        // Only drive paths like "C:\" are changed; relative paths and UNC paths are returned
        // unchanged, still with backslashes.
        if (Regex.IsMatch(mypath, @"^[a-zA-Z]:\\"))
        {
            return mypath.Substring(2).Replace('\\', '/');
        }
        else
            return mypath;
    }
    /// <summary>
    /// Normalisiert eine Telefonnummer für den Anruf. Es wird die internationale Version mit vorgesetztem "+"
    /// zurück geliefert.
    /// </summary>
    /// <param name="prefix">(Optionale) Telefonvorwahl ohne führendes Zero</param>
    /// <returns>Internationale Version der Telefonnummer</returns>
    public static string NormalizePhoneNumber(this string number, string prefix)
    {
        // Examples with prefix "49": "+49 30 1" gives +49301, "0049301" gives +49301, "030 1"
        // gives +49301, and "301" gives +49301.
        if (string.IsNullOrWhiteSpace(number)) return string.Empty;
    
        // Leerzeichen am Anfang und Ende entfernen
        string normalized = number.Trim();
    
        // Prüfen, ob die Nummer bereits mit einem Plus beginnt
        bool isInternational = normalized.StartsWith("+");
    
        // Alle nicht-numerischen Zeichen entfernen
        normalized = new string(normalized.Where(c => char.IsDigit(c)).ToArray());
    
        // Prüfen, ob nach der Entfernung der nicht-numerischen Zeichen noch etwas übrig ist
        if (string.IsNullOrEmpty(normalized)) return string.Empty;

        // der Prefix kann auch Müll enthalten. Säubern von nicht-numerischen Zeichen.
        string digitsPrefix = new string(prefix.Where(c => char.IsDigit(c)).ToArray());
        
        // Formatierung für die Rückgabe je nach Original-Format
        if (isInternational)
        {
            // Beginnt bereits mit "+", also internationales Format beibehalten
            return "+" + normalized;
        }
        else if (normalized.StartsWith("00"))
        {
            // "00" am Anfang in "+" umwandeln
            return "+" + normalized.Substring(2);
        }
        else if (normalized.StartsWith("0"))
        {
            // "0" am Anfang entfernen und Standard-Vorwahl hinzufügen
            return "+" + digitsPrefix + normalized.Substring(1); 
        }
        else
        {
            // Keine Vorwahl, Standard-Vorwahl hinzufügen
            return "+" + digitsPrefix + normalized; 
        }
    }

}
