/*
 * Snippet templates are loaded from the profile session into an in-memory working list, edited
 * there, and written back only when OK is pressed; Cancel discards everything. Changes are tracked
 * by Id: `_dirty` holds every snippet to save, and `_deleted` holds the removed snippets that
 * already existed in the store. The editor's HTML is copied into the selected snippet by
 * `CaptureCurrentAsync`, which runs before the selection changes, before a new snippet is created,
 * and before saving. The HTML sits either in the WYSIWYG editor or in the plain text box: the text
 * box is used permanently when the editor cannot start, or while the HTML source toggle is on.
 */
using System.Net;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
///   Dialog zum Anlegen, Umbenennen, Bearbeiten und Löschen der Schnellbausteine. Ein Baustein ist ein
///   HTML-Muster, das in den Antworttext eingesetzt wird; zu jedem Baustein lassen sich typische Fragen
///   hinterlegen. Bearbeitet wird im WYSIWYG-Editor oder, falls dieser nicht verfügbar ist, im HTML-Quelltext.
/// </summary>
public partial class SnippetManagerDialog : Form
{
    /// <summary>
    /// Working copy of all snippets; the list box shows these objects, and OK saves the dirty ones
    /// among them.
    /// </summary>
    private readonly List<MailTemplateItem> _snippets = [];
    /// <summary>
    /// Only snippets that came from the store land here, so one created and deleted in the same
    /// session is simply forgotten.
    /// </summary>
    private readonly List<MailTemplateItem> _deleted = [];
    /// <summary>
    /// Ids of snippets whose name, questions or HTML changed; only these are saved on OK, and
    /// marking an Id twice is harmless.
    /// </summary>
    private readonly HashSet<string> _dirty = [];
    /// <summary>
    /// Ids loaded from the store; used on delete to tell stored snippets from ones created in this
    /// dialog.
    /// </summary>
    private readonly HashSet<string> _persisted = [];
    /// <summary>
    /// Null when the parameterless constructor is used; Load and OK then return at once.
    /// </summary>
    private readonly ProfileSession? _session;

    // Der Baustein, dessen Text gerade im Editor liegt
    private MailTemplateItem? _current;
    /// <summary>
    /// Set while the list or the questions box is filled from code, so their change handlers
    /// neither capture nor mark anything.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set for good once the WYSIWYG editor cannot start; the HTML then lives only in `txtHtml`,
    /// and the format bar stays disabled.
    /// </summary>
    private bool _textMode;
    /// <summary>
    /// Toggled by the HTML button; while set, `txtHtml` holds the text and the editor is hidden.
    /// </summary>
    private bool _sourceMode;
    /// <summary>
    /// Set while the font box is synced from the editor's selection, so that sync is not sent back
    /// to the editor as a font change.
    /// </summary>
    private bool _updatingFont;

    /// <summary>
    /// The icons and the symbol menu are built after `InitializeComponent` because they fill tool
    /// strip items it creates.
    /// </summary>
    public SnippetManagerDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        SetToolIcons();
        FillSymbolMenu();
    }

    /// <summary>
    /// Chains to the parameterless constructor, so all control setup happens before the session is
    /// stored.
    /// </summary>
    public SnippetManagerDialog(ProfileSession session) : this() => _session = session;

    /// <summary>
    /// The list is filled before the editor starts, but the first snippet is shown only after
    /// `InitEditorAsync`, so its HTML goes to whichever editor ended up active.
    /// </summary>
    private async void SnippetManagerDialog_Load(object? sender, EventArgs e)
    {
        if (_session == null) return;
        Theme.Apply(toolFormat);
        lstSnippets.DisplayMember = nameof(MailTemplateItem.Name);
        SetEditorEnabled(false);

        try
        {
            // If loading fails, the error is shown and the dialog goes on with whatever the list
            // holds, possibly nothing.
            var snippets = await _session.Items.GetTemplatesAsync(TemplateKind.Snippet);
            _snippets.AddRange(snippets);
            foreach (var snippet in snippets) _persisted.Add(snippet.Id);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Schnellbausteine laden"), ex);
        }

        // The dialog may have been closed during the await; touching its controls after that would
        // fail.
        if (IsDisposed) return;
        // Preselects the alphabetically first snippet; with an empty list the Id is null and
        // nothing is selected.
        FillList(_snippets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).FirstOrDefault()?.Id);
        await InitEditorAsync();
        ShowSnippet(lstSnippets.SelectedItem as MailTemplateItem);
    }

    /// <summary>Listet die Bausteine alphabetisch auf und wählt den angegebenen bzw. den ersten aus.</summary>
    private void FillList(string? selectId)
    {
        // `_loading` suppresses the selection handler's capture and show steps for Clear, Add and
        // the selection below, so callers must call `ShowSnippet` themselves when needed.
        _loading = true;
        try
        {
            lstSnippets.BeginUpdate();
            lstSnippets.Items.Clear();
            foreach (var snippet in _snippets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase)) lstSnippets.Items.Add(snippet);
            // The same object references are used as list items, so an Id found here selects the
            // matching entry; a null or unknown Id yields no selection.
            lstSnippets.SelectedItem = _snippets.FirstOrDefault(s => s.Id == selectId);
            // Falls back to the first entry in sorted order; for example, after a delete the
            // alphabetically first remaining snippet is selected.
            if (lstSnippets.SelectedIndex < 0 && lstSnippets.Items.Count > 0) lstSnippets.SelectedIndex = 0;
            lstSnippets.EndUpdate();
        }
        finally
        {
            _loading = false;
        }
        // Rename and Delete are only usable with a selection.
        btnRename.Enabled = btnDelete.Enabled = lstSnippets.SelectedIndex >= 0;
    }

    private async void lstSnippets_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // The buttons are updated even during `_loading`, before the early return.
        btnRename.Enabled = btnDelete.Enabled = lstSnippets.SelectedIndex >= 0;
        if (_loading) return;

        var next = lstSnippets.SelectedItem as MailTemplateItem;
        // Reselecting the snippet already in the editor must not reload it, because that would
        // overwrite unsaved edits with the stored HTML.
        if (ReferenceEquals(next, _current)) return;

        // Capture runs while `_current` still points to the old snippet, so the editor text is
        // stored into that snippet before the new one replaces it.
        await CaptureCurrentAsync();
        ShowSnippet(next);
    }

    /// <summary>Prüft, ob ein Baustein (außer <paramref name="except" />) den Namen bereits trägt.</summary>
    private bool NameExists(string name, MailTemplateItem? except) =>
        _snippets.Any(s => s != except && string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>Fragt einen Namen für den Schnellbaustein ab; meldet doppelte Namen direkt.</summary>
    private string? AskName(string title, string initial, MailTemplateItem? except)
    {
        // A cancelled prompt gives null, and `?.Trim` passes that null on; a name of only spaces
        // becomes empty and also counts as a cancel.
        var name = TextInputDialog.Ask(this, title, L.T("Name des Schnellbausteins (Kürzel für F3):"), initial)?.Trim();
        if (string.IsNullOrEmpty(name)) return null;

        // The check skips `except`, so renaming "Gruss" to "GRUSS" passes even though the
        // comparison ignores case.
        if (NameExists(name, except))
        {
            // After the warning, null makes the caller abort, and the user has to start the action
            // again.
            DialogHelper.Warn(this, L.T("Es gibt bereits einen Schnellbaustein „{0}“.", name));
            return null;
        }
        return name;
    }

    private async void btnNew_Click(object? sender, EventArgs e)
    {
        var name = AskName(L.T("Neuer Schnellbaustein"), string.Empty, null);
        if (name == null) return;

        // Stores the current editor text before the new snippet takes over `_current`.
        await CaptureCurrentAsync();
        var snippet = new MailTemplateItem { Kind = TemplateKind.Snippet, Name = name };
        _snippets.Add(snippet);
        // Marked dirty right away, so the new snippet is saved even if it stays empty.
        _dirty.Add(snippet.Id);
        FillList(snippet.Id);
        // `FillList` suppresses the selection handler, so the new snippet has to be shown here
        // explicitly.
        ShowSnippet(snippet);
        edtSnippet.FocusEditor();
    }

    private void btnRename_Click(object? sender, EventArgs e)
    {
        if (lstSnippets.SelectedItem is not MailTemplateItem snippet) return;
        var name = AskName(L.T("Schnellbaustein umbenennen"), snippet.Name, snippet);
        // This comparison is ordinal, so a change of case only (for example "gruss" to "Gruss")
        // still counts as a rename.
        if (name == null || name == snippet.Name) return;

        snippet.Name = name;
        _dirty.Add(snippet.Id);
        // The list is re-sorted for the new name and the same object is reselected; `_current` is
        // unchanged, so the text in the editor stays as it is.
        FillList(snippet.Id);
    }

    private void btnDelete_Click(object? sender, EventArgs e)
    {
        if (lstSnippets.SelectedItem is not MailTemplateItem snippet) return;
        if (!DialogHelper.Confirm(this, L.T("Schnellbaustein „{0}“ löschen?", snippet.Name), L.T("Schnellbaustein löschen"))) return;

        _snippets.Remove(snippet);
        // Dropping the Id keeps the removed snippet out of the save loop.
        _dirty.Remove(snippet.Id);
        if (_persisted.Contains(snippet.Id)) _deleted.Add(snippet);
        _current = null;                              // kein Speichern des bereits gelöschten Bausteins
        // With nothing left, no item is selected, and `ShowSnippet(null)` clears and disables the
        // editor.
        FillList(null);
        ShowSnippet(lstSnippets.SelectedItem as MailTemplateItem);
    }

    private void txtQuestions_TextChanged(object? sender, EventArgs e)
    {
        // Ignored while text is set from code or when no snippet is selected.
        if (_loading || _current == null) return;

        // Stored with `\n` line ends and trimmed; for example, "A\r\nB\r\n" becomes "A\nB", so a
        // trailing newline alone does not mark the snippet dirty.
        var questions = txtQuestions.Text.Replace("\r\n", "\n").Trim();
        if (questions == _current.Questions) return;
        _current.Questions = questions;
        _dirty.Add(_current.Id);
    }

    // ---------------------------------------------------------------- WYSIWYG-Editor

    /// <summary>Initialisiert den WYSIWYG-Editor; steht er nicht zur Verfügung (z. B. WebView2 fehlt), wird auf
    /// den HTML-Quelltext umgeschaltet.</summary>
    private async Task InitEditorAsync()
    {
        try
        {
            // A true result means the WYSIWYG editor is usable; both a false result and an
            // exception fall through to the text editor.
            if (await edtSnippet.InitializeAsync()) return;
            Log.Info("Schnellbaustein-Editor: " + edtSnippet.RichUnavailableReason);
        }
        catch (Exception ex)
        {
            Log.Error("Schnellbaustein-Editor (WebView2)", ex);
        }
        UseTextEditor();
    }

    /// <summary>Schaltet auf den reinen HTML-Quelltext-Editor um – ohne WYSIWYG und Format-Symbolleiste.</summary>
    private void UseTextEditor()
    {
        // The flag is set even if the dialog is already disposed, so `HtmlInTextBox` reports the
        // right state from now on.
        _textMode = true;
        if (IsDisposed) return;
        edtSnippet.Visible = false;
        txtHtml.Visible = true;
        toolFormat.Enabled = false;
        lblEditor.Text = L.T("Schnellbaustein bearbeiten (HTML):");
    }

    /// <summary>Schaltet die Editor-Bereiche (WYSIWYG bzw. Quelltext) ein oder aus.</summary>
    private void SetEditorEnabled(bool enabled)
    {
        // The format bar works only with a selected snippet and never in text mode.
        toolFormat.Enabled = enabled && !_textMode;
        // Im Quelltext-Modus bleibt nur „HTML“ selbst, damit man zurückschalten kann
        foreach (ToolStripItem item in toolFormat.Items) item.Enabled = !_sourceMode || item == tbSource;
        edtSnippet.Enabled = enabled;
        // Without a snippet, the source box becomes read-only instead of disabled.
        txtHtml.ReadOnly = !enabled;
        txtQuestions.Enabled = enabled;
    }

    /// <summary>Ob der HTML-Text gerade im Textfeld steht (Quelltext- oder Reintext-Modus) und nicht im WYSIWYG-Editor.</summary>
    private bool HtmlInTextBox => _textMode || _sourceMode;

    /// <summary>Zeigt den Text des Bausteins im Editor an; ohne Auswahl bleiben die Felder leer.</summary>
    private void ShowSnippet(MailTemplateItem? snippet)
    {
        // `_current` is replaced first, so any unsaved text of the previous snippet must already
        // have been captured, or it is lost.
        _current = snippet;
        SetEditorEnabled(snippet != null);

        // `_loading` keeps the questions handler from writing this text back into the snippet or
        // marking it dirty.
        _loading = true;
        try
        {
            // The text box needs CRLF; converting CRLF to LF first avoids doubling the `\r`, so
            // "A\r\nB" becomes "A\nB" and then "A\r\nB".
            txtQuestions.Text = (snippet?.Questions ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }
        finally
        {
            _loading = false;
        }

        if (HtmlInTextBox)
        {
            txtHtml.Text = snippet?.Html ?? string.Empty;
            return;
        }

        edtSnippet.PlaceholderText = snippet == null
            ? L.T("Legen Sie links einen Schnellbaustein an oder wählen Sie einen aus.")
            : L.T("Text des Schnellbausteins eingeben …");
        // Not awaited, so this method returns before the editor holds the new HTML.
        _ = edtSnippet.SetHtmlAsync(snippet?.Html ?? string.Empty);
    }

    /// <summary>Der aktuell bearbeitete HTML-Text – egal ob im WYSIWYG-Editor oder im Quelltext-Editor.</summary>
    private async Task<string> GetEditorHtmlAsync() => HtmlInTextBox ? txtHtml.Text : await edtSnippet.GetHtmlAsync();

    /// <summary>Übernimmt den Text aus dem Editor in den gerade ausgewählten Baustein und markiert ihn bei
    /// Änderungen zum Speichern.</summary>
    private async Task CaptureCurrentAsync()
    {
        // `_current` is read before the await, so the HTML goes into the snippet that was shown
        // when the capture started.
        var snippet = _current;
        if (snippet == null) return;

        var html = await GetEditorHtmlAsync();
        // Unchanged HTML leaves the snippet unmarked.
        if (html == snippet.Html) return;
        snippet.Html = html;
        _dirty.Add(snippet.Id);
    }

    private void edtSnippet_SelectionStateChanged(object? sender, EditorSelectionState e)
    {
        tbBold.Checked = e.Bold;
        tbItalic.Checked = e.Italic;
        tbUnderline.Checked = e.Underline;
        tbAlignLeft.Checked = e.AlignLeft;
        tbAlignCenter.Checked = e.AlignCenter;
        tbAlignRight.Checked = e.AlignRight;
        tbBullets.Checked = e.BulletList;
        tbNumbers.Checked = e.NumberList;

        // Nur den ersten Namen der CSS-Schriftfamilienliste vergleichen
        var family = (e.FontName ?? string.Empty).Split(',')[0].Trim().Trim('"', '\'');
        // `SelectedIndex` raises `SelectedIndexChanged`; the flag stops that handler from
        // re-applying the font.
        _updatingFont = true;
        try
        {
            // "'Segoe UI', sans-serif" reduces to "Segoe UI" and selects that entry; an unlisted
            // family finds no match, `IndexOf` of the empty string gives -1, and the selection is
            // cleared.
            tbFont.SelectedIndex = tbFont.Items.IndexOf(tbFont.Items.Cast<string>().FirstOrDefault(f =>
                string.Equals(f, family, StringComparison.OrdinalIgnoreCase)) ?? string.Empty);
        }
        finally
        {
            _updatingFont = false;
        }
    }

    private async void tbFont_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (_updatingFont) return;
        if (tbFont.SelectedItem is string family) await edtSnippet.SetFontFamilyAsync(family);
    }

    private async void tbFontSize_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // The listed sizes are whole numbers, so they parse in any culture and are passed on
        // unchanged.
        if (tbFontSize.SelectedItem is string text && double.TryParse(text, out var size)) await edtSnippet.SetFontSizeAsync(size);
    }

    private async void tbBold_Click(object? sender, EventArgs e) => await edtSnippet.ExecAsync("bold");

    private async void tbItalic_Click(object? sender, EventArgs e) => await edtSnippet.ExecAsync("italic");

    private async void tbUnderline_Click(object? sender, EventArgs e) => await edtSnippet.ExecAsync("underline");

    private async void tbAlign_Click(object? sender, EventArgs e)
    {
        // Chosen by sender; any sender other than Center or Right falls back to left alignment.
        var command = sender == tbAlignCenter ? "justifyCenter" : sender == tbAlignRight ? "justifyRight" : "justifyLeft";
        await edtSnippet.ExecAsync(command);
    }

    private async void tbBullets_Click(object? sender, EventArgs e) => await edtSnippet.ExecAsync("insertUnorderedList");

    private async void tbNumbers_Click(object? sender, EventArgs e) => await edtSnippet.ExecAsync("insertOrderedList");

    private async void tbClearFormat_Click(object? sender, EventArgs e) => await edtSnippet.ExecAsync("removeFormat");

    /// <summary>Bereitet das Zeilenabstand-Untermenü vor.</summary>
    private void tbLineSpacing_DropDownOpening(object? sender, EventArgs e)
    {
        // The menu is rebuilt every time it opens, so the designer's placeholder entry is
        // discarded on the first opening.
        tbLineSpacing.DropDownItems.Clear();
        // C# `foreach` gives each iteration its own `lineHeight`, so every menu item applies its
        // own value.
        foreach (var lineHeight in MailBaseFont.LineHeights)
            tbLineSpacing.DropDownItems.Add(new ToolStripMenuItem(MailBaseFont.LineHeightText(lineHeight), null,
                async (_, _) => await ApplySpacingAsync(() => edtSnippet.SetLineHeightAsync(lineHeight, true))));

        // A line height of 0 backs the "Wie der übrige Text" (same as the rest of the text) entry.
        tbLineSpacing.DropDownItems.Add(new ToolStripMenuItem(L.T("Wie der übrige Text"), null, async (_, _) =>
            await ApplySpacingAsync(() => edtSnippet.SetLineHeightAsync(0, true))));
        tbLineSpacing.DropDownItems.Add(new ToolStripSeparator());

        var spacing = new ToolStripMenuItem(L.T("Abstand zwischen den Absätzen"));
        // The first literal 0.0 makes the array `double`; 0 is labelled "Keiner" (none), and the
        // others as points, such as "6 pt".
        foreach (var points in new[] { 0.0, 3, 6, 12 })
            spacing.DropDownItems.Add(new ToolStripMenuItem(
                points == 0 ? L.T("Keiner") : L.T("{0} pt", points), null, async (_, _) =>
                    await ApplySpacingAsync(() => edtSnippet.SetBlockSpacingAsync(points, true))));
        tbLineSpacing.DropDownItems.Add(spacing);

        tbLineSpacing.DropDownItems.Add(new ToolStripSeparator());
        tbLineSpacing.DropDownItems.Add(new ToolStripMenuItem(L.T("Abstände aus Outlook/Word vereinheitlichen"), null,
            async (_, _) => await ApplySpacingAsync(() => edtSnippet.TidySpacingAsync())));
    }

    /// <summary>Wendet einen Abstände-Befehl an; ohne gewählten Baustein oder im Quelltext-Modus passiert
    /// nichts.</summary>
    private async Task ApplySpacingAsync(Func<Task> change)
    {
        // Spacing commands act only on the WYSIWYG editor with a snippet selected.
        if (_current == null || HtmlInTextBox) return;
        await change();
        // Focus goes back to the editor after the menu closes.
        edtSnippet.FocusEditor();
    }

    /// <summary>Öffnet den Windows-Farbdialog und setzt die gewählte Schriftfarbe.</summary>
    private async void tbColor_Click(object? sender, EventArgs e)
    {
        using var dialog = new ColorDialog { FullOpen = true, AnyColor = true };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        var color = dialog.Color;
        // The color is sent as `#RRGGBB` and its alpha is dropped; for example, R=255, G=0, B=0
        // becomes "#FF0000".
        await edtSnippet.ExecAsync("foreColor", $"#{color.R:X2}{color.G:X2}{color.B:X2}");
    }

    private async void tbLink_Click(object? sender, EventArgs e) => await InsertLinkAsync();

    /// <summary>Der Editor fordert einen Link an: den Link einfügen bzw. bearbeiten.</summary>
    private async void edtSnippet_LinkRequested(object? sender, EventArgs e) => await InsertLinkAsync();

    /// <summary>Fügt einen Link ein; steht ein Bild in der Auswahl, werden dessen Eigenschaften bearbeitet.</summary>
    private async Task InsertLinkAsync()
    {
        if (_current == null || HtmlInTextBox) return;
        // If an image is selected, the editor edits its properties instead, and no link is asked
        // for.
        if (await edtSnippet.EditSelectedImageAsync()) return;

        // The selection is read before the prompt opens.
        var selection = await edtSnippet.GetSelectionTextAsync();
        var url = ImagePropertiesDialog.NormalizeLink(TextInputDialog.Ask(this, L.T("Link einfügen"),
            L.T("Adresse (z. B. https://www.example.com oder name@example.com):"), "https://"));
        // An empty result means the user cancelled or entered no address.
        if (url.Length == 0) return;

        // Selected text becomes the link; without a selection, a new anchor is inserted that shows
        // the address.
        if (selection.Trim().Length > 0)
        {
            await edtSnippet.ExecAsync("createLink", url);
        }
        else
        {
            var text = url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url[7..] : url;
            // Both the address and the visible text are HTML-encoded before being inserted into
            // the markup.
            await edtSnippet.InsertHtmlAsync($"<a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(text)}</a>");
        }
    }

    /// <summary>Eine Bilddatei ab dieser Größe wird beim Einfügen in einen Schnellbaustein angemahnt – sie würde
    /// in jede Antwort kopiert.</summary>
    private const long LargeImageBytes = 300 * 1024;

    /// <summary>Bettet ein Bild vom Datenträger als Daten-Adresse (<c>data:</c>) im Schnellbaustein ein.</summary>
    private async void tbImage_Click(object? sender, EventArgs e)
    {
        // Images can only be inserted into the WYSIWYG editor with a snippet selected.
        if (_current == null || HtmlInTextBox) return;

        using var dialog = new OpenFileDialog
        {
            Title = L.T("Bild einfügen"),
            Filter = L.T("Bilder (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|Alle Dateien (*.*)|*.*")
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        try
        {
            var file = new FileInfo(dialog.FileName);
            // The limit is 300 × 1024 = 307200 bytes; a file of exactly that size passes without
            // asking.
            if (file.Length > LargeImageBytes)
            {
                // The size is shown in whole KB by integer division; 512000 bytes show as 500.
                if (!DialogHelper.Confirm(this,
                        L.T("Das Bild ist {0} KB groß. Große Bilder im Schnellbaustein vergrößern jede Nachricht, in die er eingefügt wird.{1}Trotzdem einfügen?", file.Length / 1024, Environment.NewLine),
                        L.T("Bild einfügen"))) return;
            }

            // Every other extension, including .jpg, .jpeg and files picked through "Alle Dateien"
            // (all files), is labelled `image/jpeg`.
            var mime = file.Extension.ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                _ => "image/jpeg",
            };
            var bytes = await File.ReadAllBytesAsync(dialog.FileName);
            // The whole file is embedded as Base64, which takes about 4/3 of its byte size in the
            // HTML.
            var src = $"data:{mime};base64,{Convert.ToBase64String(bytes)}";
            await edtSnippet.InsertHtmlAsync($"<img src=\"{src}\" alt=\"\">");
        }
        catch (Exception ex)
        {
            // Read errors and editor errors are shown instead of escaping the `async void`
            // handler.
            Program.ShowError(L.T("Bild einfügen"), ex);
        }
    }

    private async void tbTable_Click(object? sender, EventArgs e)
    {
        if (_current == null || HtmlInTextBox) return;

        var spec = TextInputDialog.Ask(this, L.T("Tabelle einfügen"), L.T("Spalten × Zeilen (z. B. 2x3):"), "2x2");
        if (string.IsNullOrWhiteSpace(spec)) return;

        // Lowercasing lets "2X3" work; "2 x 3" also splits into "2" and "3" because empty parts
        // are dropped.
        var parts = spec.ToLowerInvariant().Split(new[] { 'x', '×', '*', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Exactly two whole numbers, each at least 1, are required.
        if (parts.Length != 2 || !int.TryParse(parts[0], out var columns) || !int.TryParse(parts[1], out var rows)
            || columns < 1 || rows < 1)
        {
            DialogHelper.Warn(this, L.T("Bitte Spalten und Zeilen wie „2x3“ angeben."));
            return;
        }
        // The input is columns × rows, but the call takes rows first, so "2x3" gives 3 rows of 2
        // columns.
        await edtSnippet.InsertTableAsync(rows, columns);
    }

    // --------------------------------------------------------------- Symbole

    /// <summary>Füllt das Symbol-Menü aus <see cref="SignatureSymbols" />. Die Symbole stecken als Bild im
    /// Menüeintrag <em>und</em> werden als HTML in den Text eingefügt.</summary>
    private void FillSymbolMenu()
    {
        foreach (var symbol in SignatureSymbols.All)
        {
            // Each symbol's picture is decoded from its Base64 data.
            using var stream = new MemoryStream(Convert.FromBase64String(symbol.Base64));
            using var image = new Bitmap(stream);
            // A 16×16 copy is made because `image` is disposed at the end of the iteration; `Tag`
            // carries the symbol to the click handler.
            var item = new ToolStripMenuItem(L.T(symbol.Name), new Bitmap(image, 16, 16)) { Tag = symbol };
            item.Click += symbolItem_Click;
            tbSymbol.DropDownItems.Add(item);
        }
        // The drop-down button itself gets the image pictogram.
        tbSymbol.Image = ToolIcon(MailIcon.Image);
    }

    /// <summary>Symbol in den Schnellbaustein einfügen.</summary>
    private async void symbolItem_Click(object? sender, EventArgs e)
    {
        // Does nothing without a snippet, in a text-box mode, or if the sender does not carry a
        // symbol in its `Tag`.
        if (_current == null || HtmlInTextBox
            || (sender as ToolStripMenuItem)?.Tag is not SignatureSymbols.Symbol symbol) return;

        await edtSnippet.InsertHtmlAsync(SignatureSymbols.Html(symbol));
        edtSnippet.FocusEditor();
    }

    // --------------------------------------------------------------- HTML-Quelltext

    /// <summary>Wechselt zwischen WYSIWYG-Editor und HTML-Quelltext des gewählten Bausteins; die Änderung wird
    /// beim Umschalten in den jeweils anderen Editor übernommen.</summary>
    private async void tbSource_Click(object? sender, EventArgs e)
    {
        // With `CheckOnClick`, `Checked` already shows the new state when `Click` runs.
        if (tbSource.Checked)
        {
            // The current editor HTML is copied into the box; from here on, `GetEditorHtmlAsync`
            // reads the box.
            txtHtml.Text = await edtSnippet.GetHtmlAsync();
            _sourceMode = true;
            edtSnippet.Visible = false;
            txtHtml.Visible = true;
            txtHtml.Focus();
        }
        else
        {
            // The flag is cleared before the awaited write, so code that reads the editor
            // afterwards reads the editor again.
            _sourceMode = false;
            await edtSnippet.SetHtmlAsync(txtHtml.Text);
            txtHtml.Visible = false;
            edtSnippet.Visible = true;
            edtSnippet.FocusEditor();
        }
        // Re-applies enabling, which leaves only the HTML toggle active while source mode is on.
        SetEditorEnabled(_current != null);
    }

    // --------------------------------------------------------------- Symbolleisten-Piktogramme

    /// <summary>Zeichnet ein Vektor-Piktogramm als kleines Symbol für die Formatleiste.</summary>
    private static Bitmap ToolIcon(MailIcon icon)
    {
        // The caller owns the returned bitmap; it is drawn in the theme text color current at the
        // time of the call.
        var bitmap = new Bitmap(16, 16);
        using var graphics = Graphics.FromImage(bitmap);
        MailIcons.Draw(graphics, icon, new Rectangle(0, 0, 16, 16), Theme.Text);
        return bitmap;
    }

    /// <summary>Setzt den Symbolleisten-Knöpfen ihre Formatierungs-Symbole.</summary>
    private void SetToolIcons()
    {
        // The font boxes and the symbol button are left out; the symbol button gets its image in
        // `FillSymbolMenu`.
        foreach (var (item, icon) in new (ToolStripItem, MailIcon)[]
        {
            (tbBold, MailIcon.Bold), (tbItalic, MailIcon.Italic), (tbUnderline, MailIcon.Underline),
            (tbColor, MailIcon.TextColor), (tbAlignLeft, MailIcon.AlignLeft), (tbAlignCenter, MailIcon.AlignCenter),
            (tbAlignRight, MailIcon.AlignRight), (tbLineSpacing, MailIcon.LineSpacing),
            (tbBullets, MailIcon.BulletList), (tbNumbers, MailIcon.NumberList), (tbLink, MailIcon.Link),
            (tbImage, MailIcon.Image), (tbTable, MailIcon.Table), (tbClearFormat, MailIcon.ClearFormat),
            (tbSource, MailIcon.HtmlSource)
        })
        {
            item.Image = ToolIcon(icon);
        }
    }

    private async void btnOk_Click(object? sender, EventArgs e)
    {
        // Without a session the click does nothing, and the dialog stays open.
        if (_session == null) return;

        // Disabled during the awaits so OK cannot start a second save.
        btnOk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // The snippet still in the editor is captured first, or its latest edits would not be
            // saved.
            await CaptureCurrentAsync();

            // Deletes run before saves; deleted snippets were already removed from `_snippets` and
            // `_dirty`.
            foreach (var snippet in _deleted) await _session.Items.DeleteTemplateAsync(snippet);
            foreach (var snippet in _snippets.Where(s => _dirty.Contains(s.Id))) await _session.Items.SaveTemplateAsync(snippet);
            // Setting `DialogResult` closes the modal dialog.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open and the lists are unchanged, so pressing OK again
            // repeats every delete and save.
            Program.ShowError(L.T("Schnellbausteine speichern"), ex);
            // The dialog may already have been disposed while the error was being reported.
            if (!IsDisposed)
            {
                btnOk.Enabled = true;
                UseWaitCursor = false;
            }
        }
    }
}
