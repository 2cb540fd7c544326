namespace WelnoTix.MailClient.Winform;

/// <summary>
/// What <see cref="FindReplaceDialog"/> needs from the text it searches: the compose body
/// (<see cref="Controls.HtmlBodyEditor"/>) or a message view.
/// </summary>
public interface ITextFindTarget
{
    /// <summary>Whether Replace is offered.</summary>
    bool CanReplace { get; }

    /// <summary>The selected text, empty or null when there is none.</summary>
    Task<string?> GetSelectedTextAsync();

    /// <summary>Selects the next (previous, when <paramref name="backwards"/>) match.</summary>
    Task<FindOutcome> FindAsync(FindRequest request, bool backwards);

    /// <summary>Replaces the selection if it is a match and moves to the next one.</summary>
    Task<FindOutcome> ReplaceAsync(FindRequest request, string replacement);

    /// <summary>Replaces every match; the count replaced.</summary>
    Task<int> ReplaceAllAsync(FindRequest request, string replacement);

    /// <summary>Removes the highlighting of the matches.</summary>
    Task ClearFindAsync();
}
