namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// What the spell checker proposes for a <see cref="SpellingIssue"/> (the corrective actions of the
/// Windows spell checker). The default, <see cref="Add"/>, is a misspelled word: suggestions are
/// offered and it can be added to the dictionary.
/// </summary>
public enum SpellingAction
{
    /// <summary>Unknown word: offer suggestions and "add to dictionary".</summary>
    Add = 0,

    /// <summary>Replace the word with <see cref="SpellingIssue.Replacement"/>.</summary>
    Replace,

    /// <summary>Delete the word (a repeated word).</summary>
    Delete,
}
