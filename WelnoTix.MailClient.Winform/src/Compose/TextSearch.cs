using System.Text;
using System.Text.RegularExpressions;

namespace WelnoTix.MailClient.Compose;

/// <summary>
/// What to look for: the text itself and how the comparison treats it.
/// </summary>
public sealed record TextSearchQuery(string Text, bool MatchCase, bool WholeWord)
{
    /// <summary>
    /// The expression that performs the search: regular expression metacharacters
    /// are escaped, and a space matches any breaking or non breaking space, since
    /// the text of a document may separate words with non breaking spaces.
    /// </summary>
    public string Pattern
    {
        get
        {
            var pattern = new StringBuilder();
            foreach (var c in Text) {
                if (c == ' ' || c == '\u00A0') {
                    pattern.Append("[ \u00A0]");
                }
                else if ("\\^$.|?*+()[]{}/".IndexOf(c) >= 0) {
                    pattern.Append('\\').Append(c);
                }
                else {
                    pattern.Append(c);
                }
            }
            var result = pattern.ToString();
            return WholeWord ? @"(?<![\p{L}\p{N}_])" + result + @"(?![\p{L}\p{N}_])" : result;
        }
    }

    /// <summary>The expression object, case insensitive unless the case is to be observed.</summary>
    public Regex ToRegex()
    {
        return new Regex(Pattern, (MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.CultureInvariant);
    }

    /// <summary>True when there is nothing to look for.</summary>
    public bool IsEmpty
    {
        get { return string.IsNullOrEmpty(Text); }
    }
}

/// <summary>
/// Where a search found the text. The index is -1 when nothing was found.
/// </summary>
public readonly record struct TextSearchResult(int Index, int Count, bool Wrapped)
{
    public static TextSearchResult None
    {
        get { return new TextSearchResult(-1, 0, false); }
    }

    /// <summary>True when the text was found.</summary>
    public bool Found
    {
        get { return Index >= 0; }
    }
}
