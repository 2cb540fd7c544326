using System.Threading.Tasks;
using Avalonia.Controls;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;
public partial class ComposeWindow : Window
{
    /// <summary>Asks for a bookmark name and inserts a bookmark at the caret of the HTML body.</summary>
    private async Task InsertBookmarkAsync()
    {
        if (!RequireHtml())
            return;
        var name = await Dialogs.InputAsync(this, L.T("Textmarke"), L.T("Name der Textmarke:"), "");
        // A cancelled or blank name inserts nothing.
        if (string.IsNullOrWhiteSpace(name))
            return;
        var snippet = ComposeInsertions.Bookmark(name, out var anchor);
        if (snippet == null)
            return;
        await InsertSnippetAsync(snippet);
        // Shows the anchor returned by Bookmark, not the typed name, because links must use that
        // anchor.
        StatusText.Text = L.T("Textmarke eingefügt. Ein Link auf \"#{0}\" springt hierher.", anchor);
    }
}
