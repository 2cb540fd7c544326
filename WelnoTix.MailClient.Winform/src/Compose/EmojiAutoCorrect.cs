namespace WelnoTix.MailClient.Compose;

/// <summary>
/// Smileys typed as text become emoji while writing (like the AutoCorrect of Outlook and Word). The
/// editors' script follows the same rules: a shortcut that ends in a sign (";-)") is replaced as soon
/// as its last character is typed, one that ends in a letter or digit (":-D", "&lt;3") only with the
/// next space, line break or punctuation. Before the shortcut there must be the start of the line or
/// white space.
/// </summary>
public static class EmojiAutoCorrect
{
    /// <summary>Shortcut and emoji, tried in this order.</summary>
    public static IReadOnlyList<KeyValuePair<string, string>> Shortcuts { get; } =
    [
        new(":-)", "🙂"),
        new(":)", "🙂"),
        new(";-)", "😉"),
        new(";)", "😉"),
        new(":-(", "🙁"),
        new(":(", "🙁"),
        new(":-|", "😐"),
        new(":|", "😐"),
        new(":'(", "😢"),
        new(":-D", "😀"),
        new(":D", "😀"),
        new(":-P", "😛"),
        new(":P", "😛"),
        new(":-O", "😮"),
        new(":O", "😮"),
        new("B-)", "😎"),
        new("<3", "❤️"),
    ];

    /// <summary>A shortcut found before the caret: where it starts in the text given, the emoji, and whether the typed character only ends it.</summary>
    public sealed record EmojiMatch(int Start, string Emoji, string Shortcut, bool ByDelimiter);

    /// <summary>
    /// The shortcut that <paramref name="typed"/> completes at the end of <paramref name="before"/>
    /// (the text of the line before the caret), or null.
    /// </summary>
    public static EmojiMatch? Match(string before, char typed)
    {
        bool byDelimiter = IsDelimiter(typed);
        string text = byDelimiter ? before : before + typed;
        foreach (var (shortcut, emoji) in Shortcuts)
        {
            // Shortcuts ending in a letter or digit wait for a delimiter; the others do not.
            if (char.IsLetterOrDigit(shortcut[^1]) != byDelimiter)
                continue;
            if (!text.EndsWith(shortcut, StringComparison.Ordinal))
                continue;
            int start = text.Length - shortcut.Length;
            if (start > 0 && !char.IsWhiteSpace(text[start - 1]))
                continue;
            return new EmojiMatch(start, emoji, shortcut, byDelimiter);
        }
        return null;
    }

    private static bool IsDelimiter(char c) => char.IsWhiteSpace(c) || c is '.' or ',' or '!' or '?';
}
