/*
 * Runs find and replace either in the preview page or on a TextBox. For the page, it sends
 * TextSearch's script calls through a caller-supplied runScript delegate and parses the string
 * that comes back. For the text box, it uses TextSearch's plain-text methods directly. Both paths
 * build the same query from a FindRequest and return FindOutcome.
 */
namespace WelnoTix.MailClient.Winform;

using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.Compose;

/// <summary>
/// Weitersuchen und -ersetzen in der HTML-Vorschau und in einem Textfeld.
/// <para>
/// Beide richten sich nach denselben Optionen, denselben Wörtern (<see cref="TextSearchQuery"/>) und
/// denselben Zählregeln, damit im Entwurf und in der Vorschau dieselben Treffer zählen.
/// </para>
/// </summary>
public static class TextFind
{
    /// <summary>
    /// An empty search text returns None without running any script. runScript must evaluate the
    /// code in the page and return its result; a null result parses to None.
    /// </summary>
    public static async Task<FindOutcome> FindAsync(Func<string, Task<string?>> runScript, FindRequest request, bool backwards)
    {
        if (string.IsNullOrEmpty(request.Text))
        {
            return FindOutcome.None;
        }

        var code = TextSearch.FindCall(Query(request), backwards);
        return Outcome(TextSearch.ParseResult(await runScript(code)));
    }

    public static async Task<FindOutcome> ReplaceAsync(Func<string, Task<string?>> runScript, FindRequest request, string replacement)
    {
        if (string.IsNullOrEmpty(request.Text))
        {
            return FindOutcome.None;
        }

        var code = TextSearch.ReplaceCall(Query(request), replacement);
        return Outcome(TextSearch.ParseResult(await runScript(code)));
    }

    /// <summary>
    /// Returns the count the page reports, or zero if its answer cannot be parsed.
    /// </summary>
    public static async Task<int> ReplaceAllAsync(Func<string, Task<string?>> runScript, FindRequest request, string replacement)
    {
        if (string.IsNullOrEmpty(request.Text))
        {
            return 0;
        }

        var code = TextSearch.ReplaceAllCall(Query(request), replacement);
        return TextSearch.ParseCount(await runScript(code));
    }

    /// <summary>Entfernt die Hervorhebungen der Treffer in der Vorschau.</summary>
    public static Task ClearAsync(Func<string, Task<string?>> runScript) => runScript(TextSearch.ClearCall);

    #region Für das Eingabefeld

    public static FindOutcome Find(TextBoxBase box, FindRequest request, bool backwards)
    {
        // The current selection is the reference point, so repeated calls step from one match to
        // the next.
        var result = TextSearch.Find(box.Text, Query(request), box.SelectionStart, box.SelectionLength, backwards, out var index, out var length);
        if (result.Found)
        {
            box.Select(index, length);
            box.ScrollToCaret();
        }

        return Outcome(result);
    }

    public static FindOutcome Replace(TextBox box, FindRequest request, string replacement)
    {
        // Only a selection that is exactly one match gets replaced. Paste overwrites the selection
        // and leaves the caret after the inserted text, so the following Find moves on from there.
        if (!box.ReadOnly && TextSearch.IsMatch(box.SelectedText, Query(request)))
        {
            box.Paste(replacement);
        }

        return Find(box, request, false);
    }

    public static int ReplaceAll(TextBox box, FindRequest request, string replacement)
    {
        if (box.ReadOnly)
        {
            return 0;
        }

        var result = TextSearch.ReplaceAll(box.Text, Query(request), replacement, out var count);
        // The box is left untouched when nothing was replaced, so it keeps its selection and
        // caret.
        if (count > 0)
        {
            box.SelectAll();
            box.Paste(result);
            box.Select(0, 0);
        }

        return count;
    }

    #endregion Für das Eingabefeld

    /// <summary>
    /// Both paths build their query here, so the text box and the preview apply the same case and
    /// whole-word options.
    /// </summary>
    private static TextSearchQuery Query(FindRequest request) => new(request.Text, request.MatchCase, request.WholeWord);

    /// <summary>
    /// Copies the shared search result field by field into the public outcome type.
    /// </summary>
    private static FindOutcome Outcome(TextSearchResult result) => new(result.Index, result.Count, result.Wrapped);
}
