/*
 * Binds click handlers for an HTML editor toolbar whose buttons are declared in a host window.
 * Each click becomes an editor command, a dialog round-trip or an inserted HTML fragment. Wire
 * attaches every handler with +=, so calling it twice for the same buttons would run each action
 * twice. Plain formatting buttons pass a command name to ExecAsync. The link, image, source and
 * line-spacing buttons first collect input through a modal window, a file picker or a flyout menu.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using MimeKit;
using System.Net;
using Avalonia.Controls.Primitives;
using SkiaSharp;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Gemeinsame Verdrahtung der HTML-Editor-Toolbar. Die Buttons liegen im XAML des jeweiligen
/// Host-Fensters; diese Klasse bindet ihre Klick-Handler.
/// </summary>
public static class EditorTools
{
    /// <param name="lineSpacing">Zeilenabstand-Knopf. Null erlaubt, falls in einem Fenster
    /// keine Schaltflaeche vorhanden ist.</param>
    public static void Wire(Window owner, HtmlEditor editor,
        Button bold, Button italic, Button underline, Button color, Button left, Button center,
        Button link, Button image, Button table, Button clear, Button source,
        Button? lineSpacing = null)
    {
        if (lineSpacing != null)
        {
            lineSpacing.Flyout = new MenuFlyout();
            // The spacing menu is rebuilt on every click rather than once here.
            lineSpacing.Click += (_, _) => ShowSpacingMenu(lineSpacing, editor);
        }
        bold.Click += async (_, _) => await editor.ExecAsync("bold");
        italic.Click += async (_, _) => await editor.ExecAsync("italic");
        underline.Click += async (_, _) => await editor.ExecAsync("underline");
        // The callback receives the chosen colour and passes it as the argument of the foreColor
        // command.
        color.Click += (_, _) => ColorMenu.Show(color, false, c => editor.ExecAsync("foreColor", c));
        left.Click += async (_, _) => await editor.ExecAsync("justifyLeft");
        center.Click += async (_, _) => await editor.ExecAsync("justifyCenter");
        clear.Click += async (_, _) => await editor.ExecAsync("removeFormat");
        table.Click += async (_, _) => await editor.InsertTableAsync(2, 2);
        link.Click += async (_, _) => await LinkAsync(owner, editor);
        // A link request raised by the editor itself goes through the same dialog path as the
        // toolbar button.
        editor.LinkRequested += async (_, _) => await LinkAsync(owner, editor);

        image.Click += async (_, _) =>
        {
            var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = L.T("Bild einfügen"),
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(L.T("Bilder"))
                    { Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.gif" } }
                }
            });
            // A cancelled picker yields no files, so nothing is inserted; several picked files are
            // inserted one after another in picker order.
            foreach (var file in files)
            {
                // The whole file is buffered in memory so it can be embedded as a base64 data URI,
                // which makes the HTML roughly a third larger than the image.
                await using var stream = await file.OpenReadAsync();
                using var ms = new System.IO.MemoryStream();
                await stream.CopyToAsync(ms);
                // The MIME type comes only from the file name's extension, e.g. photo.jpg gives
                // image/jpeg.
                var mime = MimeTypes.GetMimeType(file.Name);
                await editor.InsertHtmlAsync(
                    $"<img src=\"data:{mime};base64,{Convert.ToBase64String(ms.ToArray())}\">");
            }
        };

        source.Click += async (_, _) =>
        {
            // The dialog is seeded with the current HTML; a null result from cancelling leaves the
            // editor unchanged.
            var result = await new HtmlSourceWindow(await editor.GetHtmlAsync())
                .ShowDialog<string?>(owner);
            if (result != null)
                await editor.SetHtmlAsync(result);
        };
    }

    /// <summary>
    /// Builds a fresh flyout on each call with line-height choices, a paragraph-spacing submenu in
    /// points, and an action that evens out spacing.
    /// </summary>
    private static void ShowSpacingMenu(Control anchor, HtmlEditor editor)
    {
        var menu = new MenuFlyout();
        foreach (var v in ComposeBaseFont.LineHeights)
        {
            var item = new MenuItem { Header = ComposeBaseFont.LineHeightText(v) };
            item.Click += async (_, _) => await editor.SetLineHeightAsync(v);
            menu.Items.Add(item);
        }
        var normal = new MenuItem { Header = L.T("Wie der übrige Text") };
        // 0 is passed for the option labelled as matching the rest of the text.
        normal.Click += async (_, _) => await editor.SetLineHeightAsync(0);
        menu.Items.Add(normal);

        menu.Items.Add(new Separator());           // Absatzabstand (Punkte)
        var spacing = new MenuItem { Header = L.T("Abstand zwischen den Absätzen") };
        foreach (var v in new[] { 0d, 3d, 6d, 12d })
        {
            var item = new MenuItem
            {
                Header = v == 0 ? L.T("Keiner") : L.T("{0} pt", v)
            };
            item.Click += async (_, _) => await editor.SetBlockSpacingAsync(v);
            spacing.Items.Add(item);
        }
        menu.Items.Add(spacing);

        menu.Items.Add(new Separator());           // Einfuege-Abstaende angleichen
        var tidy = new MenuItem { Header = L.T("Abstände aus Outlook/Word vereinheitlichen") };
        tidy.Click += async (_, _) => await editor.TidySpacingAsync();
        menu.Items.Add(tidy);

        menu.ShowAt(anchor);
    }

    private static async Task LinkAsync(Window owner, HtmlEditor editor)
    {
        var selected = await editor.GetSelectionTextAsync();
        var result = await new LinkWindow(selected).ShowDialog<(string Url, string Text)?>(owner);
        // Cancelling the dialog, or entering a URL that is empty after trimming, leaves the
        // document untouched.
        if (result is not { } link || link.Url.Trim().Length == 0)
            return;
        var url = link.Url.Trim();
        if (!url.Contains(':'))
            url = url.Contains('@') ? "mailto:" + url : "https://" + url;
        // With a selection, createLink wraps the selected text. Otherwise a new anchor is inserted
        // whose text is the dialog text, or the raw URL if that text is empty, with both values
        // HTML-encoded.
        if (selected.Length > 0)
            await editor.ExecAsync("createLink", url);
        else
            await editor.InsertHtmlAsync(
                $"<a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(link.Text.Length > 0 ? link.Text : link.Url)}</a>");
    }
}
