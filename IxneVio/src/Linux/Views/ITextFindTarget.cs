using System.Threading.Tasks;
using WelnoTix.MailClient.Compose;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// What the wizard's toolbar/Edit-menu Undo–Copy, Find/Replace and Go To need from whichever
/// editor is focused — the compose body, a Notes body, or a Mail message's HTML pane. The
/// editors are separate controls: a document editor's undo has no say in a message view, which
/// has nothing to undo at all.
/// </summary>
public interface ITextFindTarget
{
	/// <summary>Whether Replace, and on the compose body Undo/Redo, are offered here.</summary>
	bool CanReplace { get; }
	/// <summary>Whether Find is offered. A message view can't find and highlight a character
	/// range in its WebView (no stable offsets into the rendered document); it finds only via
	/// the built-in searcher's highlight-all.</summary>
	bool CanFind { get; }

	/// <summary>The selection as text, for Find's "Selection" locus — empty when there is none or
	/// the target has none; the dialog disables the locus radio on an empty result.</summary>
	Task<string> GetSelectedTextAsync();

	/// <summary>Select the next (previous, when <paramref name="backwards"/>) match of
	/// <paramref name="query"/>; wrap-if-forward as per the query.</summary>
	Task<TextSearchResult> FindAsync(TextSearchQuery query, bool backwards);

	/// <summary>Replace the selection if it is a match; move to the next one.</summary>
	Task<TextSearchResult> ReplaceAsync(TextSearchQuery query, string replacement);

	/// <summary>Replace every match, without wrapping; the count replaced. Restores the selection
	/// where the target selects — recorded by the UI and restored after the operation.</summary>
	Task<int> ReplaceAllAsync(TextSearchQuery query, string replacement);

	/// <summary>Clear any transient in-text match markup and reset the find locus to the start.</summary>
	Task ClearFindAsync();
}
