/*
 * Handles the appointment window's buttons and ribbon: saving, deleting, answering invitations,
 * and the text editing commands for the body editor. Save, delete and respond end in
 * CloseConfirmed, so a finished action closes the window without a second question. Formatting and
 * insert commands call the editor's async methods, and most insert paths first pass RequireHtml,
 * which shows a hint in the info panel instead of acting when the editor is in plain text or has
 * no rich editing. The _suppressFontEvents flag is shared by SelectDefaultFont,
 * editor_SelectionStateChanged and the font combo handlers, so setting the combos from code sends
 * nothing back to the editor. The line spacing, date/time, shapes, pictograms and formula menus
 * are rebuilt each time they open.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.Winform.Controls;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Net;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class AppointmentForm : Form
{
    private async void btnSaveClose_Click(object sender, EventArgs e)
    {
        // The window closes only when SaveAsync returns true; on false it stays open with the
        // user's edits.
        if (await SaveAsync(false)) CloseConfirmed();
    }

    private async void btnSave_Click(object sender, EventArgs e)
    {
        await SaveAsync(false);
    }

    /// <summary>Schließt das Fenster ohne die Ungespeichert-Nachfrage im Closing-Handler.</summary>
    private void CloseConfirmed()
    {
        // The flag has to be set before Close(), because Close raises the closing events
        // synchronously and they would otherwise run the normal check.
        _closeConfirmed = true;
        Close();
    }

    private async void btnDelete_Click(object sender, EventArgs e)
    {
        // _busy blocks a second delete while awaits are pending; the finally block resets it on
        // every exit, including early returns after a declined question.
        if (_host == null || _busy) return;
        // A new appointment was never stored, so deleting it just closes the window without
        // asking.
        if (_isNew) { CloseConfirmed(); return; }
        try
        {
            _busy = true;
            var items = _host.Session.Items;
            var subj = string.IsNullOrWhiteSpace(_event.Subject) ? L.T("(ohne Betreff)") : _event.Subject;
            // Three cases follow: one occurrence of a series, which needs the master, the whole
            // series, and a single appointment or meeting.
            if (_mode == AppointmentEditMode.Occurrence && _master != null)
            {
                if (MessageBox.Show(this, L.T("Dieses Vorkommen von „{0}“ löschen?", subj), Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                // Diese Ausnahme wurde schon gespeichert – sie wird direkt gelöscht.
                if (_exceptionSaved)
                    await items.DeleteEventAsync(_event, null, false);
                else
                {
                    // An unsaved occurrence is removed from a freshly reloaded master by its start
                    // time; if the reload gives null or no start time is known, nothing is deleted
                    // but the window still closes.
                    var master = await CalendarActions.ReloadAsync(_host, _master.Id);
                    if (master != null && _occurrenceStartUtc != null)
                        await items.DeleteEventAsync(master, _occurrenceStartUtc.Value, false);
                }
            }
            else if (_mode == AppointmentEditMode.Series)
            {
                if (MessageBox.Show(this, L.T("Die ganze Serie „{0}“ löschen?", subj), Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                // For a series both questions must be confirmed; cancelling either returns before
                // anything is deleted.
                if (!await CalendarActions.ConfirmMeetingDeleteAsync(this, _host, _event)) return;
                await CalendarActions.DeleteSeriesAsync(_host, _event);
            }
            else
            {
                // Einzeltermine: Rückfrage vor dem Löschen; bei Besprechungen fragt
                // ConfirmMeetingDeleteAsync.
                if (!_event.IsMeeting && MessageBox.Show(this, L.T("Termin „{0}“ löschen?", subj), Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                if (!await CalendarActions.ConfirmMeetingDeleteAsync(this, _host, _event)) return;
                // Only this path passes true as the third argument; both occurrence paths pass
                // false.
                await items.DeleteEventAsync(_event, null, true);
            }
            // Reached only when deletion did not throw; an exception skips it, shows the error and
            // leaves the window open.
            CloseConfirmed();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Termin löschen"), ex);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task RespondAsync(AttendeeResponse response)
    {
        if (_host == null) return;
        try
        {
            // Shared by the three response buttons; on success the window closes, on failure the
            // error is shown and the window stays open.
            await CalendarActions.RespondAsync(this, _host, _event, response);
            CloseConfirmed();
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Einladung beantworten"), ex);
        }
    }

    private async void btnAccept_Click(object sender, EventArgs e) => await RespondAsync(AttendeeResponse.Accepted);

    private async void btnTentative_Click(object sender, EventArgs e) => await RespondAsync(AttendeeResponse.Tentative);

    private async void btnDecline_Click(object sender, EventArgs e) => await RespondAsync(AttendeeResponse.Declined);
    private void ShowHint(string text)
    {
        lblInfo.Text = text;
        pnlInfo.Visible = true;
    }

    private void SelectDefaultFont()
    {
        // Setting SelectedIndex and SelectedItem raises the SelectedIndexChanged handlers, and
        // this flag keeps them from pushing the default font into the editor; finally clears it
        // even if a setter throws.
        _suppressFontEvents = true;
        try
        {
            cmbFontFamily.SelectedIndex = 0;
            // The size is selected by its string value, matching cmbFontSize_SelectedIndexChanged,
            // which reads SelectedItem as a string.
            cmbFontSize.SelectedItem = "11";
        }
        finally
        {
            _suppressFontEvents = false;
        }
    }

    private void UpdateRibbonState()
    {
        // Insert, Formatierung, Absatz und Schnellformatvorlagen brauchen den HTML-Editor
        // fuer Text-Bearbeitung.
        var rich = editor.IsRichAvailable && !editor.PlainTextMode;
        foreach (var group in new[] { grpTables, grpIllustrations, grpLinks, grpInsertText,
                 grpSymbols, grpParagraph, grpStyles })
            foreach (var button in group.Controls.OfType<MailToolButton>()) button.Enabled = rich;
        foreach (var button in grpBasicText.Controls.OfType<MailToolButton>()) button.Enabled = rich;
        rbnFormatPainter.Enabled = rich;
        // The spelling button mirrors the editor's setting on every update, including each tab
        // change.
        rbnSpelling.Checked = editor.SpellCheck;
    }

    private void ribbon_SelectedTabChanged(object sender, EventArgs e) => UpdateRibbonState();
    private void txtTellMe_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter) return;
        // Handled and SuppressKeyPress keep the Enter key from also reaching the text box as a key
        // press.
        e.Handled = e.SuppressKeyPress = true;
        // Empty or whitespace-only text starts no search.
        if (txtTellMe.Text.Trim().Length > 0) ribbon.ShowCommandSearch(txtTellMe, txtTellMe.Text, toolTip);
    }

    private void miFilePrint_Click(object sender, EventArgs e) => editor.Print();
    private void miFileClose_Click(object sender, EventArgs e) => Close();

    /// <summary>
    /// Clipboard commands send the standard shortcuts to whichever control has keyboard focus.
    /// </summary>
    private void rbnPaste_Click(object sender, EventArgs e) => SendKeys.Send("^v");
    private void rbnCut_Click(object sender, EventArgs e) => SendKeys.Send("^x");
    private void rbnCopy_Click(object sender, EventArgs e) => SendKeys.Send("^c");

    private void formatPainter_Click(object sender, EventArgs e)
    {
        // A single click toggles the painter for one use (false); the checked state of the buttons
        // is updated later by editor_FormatPainterChanged, not here.
        if (editor.FormatPainterActive) _ = editor.StopFormatPainterAsync();
        else _ = editor.StartFormatPainterAsync(false);
        editor.FocusEditor();
    }

    private void formatPainter_DoubleClick(object sender, EventArgs e)
    {
        // A double click starts the painter with true instead of false; focus goes back to the
        // editor so the next selection applies the format.
        _ = editor.StartFormatPainterAsync(true);
        editor.FocusEditor();
    }

    private void editor_FormatPainterChanged(object sender, EventArgs e)
    {
        rbnFormatPainter.Checked = editor.FormatPainterActive;
        btnFormatPainter.Checked = editor.FormatPainterActive;
    }

    private void formatCommand_Click(object sender, EventArgs e)
    {
        // The control's Tag holds the editor command name; a sender without a string Tag does
        // nothing.
        if (sender is Control { Tag: string command }) _ = editor.ExecAsync(command, null);
    }

    private void cmbFontFamily_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!_suppressFontEvents && cmbFontFamily.SelectedItem is string font)
            _ = editor.SetFontFamilyAsync(font);
    }

    private void cmbFontSize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Sizes are parsed with the current culture; an item that is not a number is ignored.
        if (!_suppressFontEvents && double.TryParse(cmbFontSize.SelectedItem as string, out var size))
            _ = editor.SetFontSizeAsync(size);
    }

    private void editor_SelectionStateChanged(object sender, EditorSelectionState state)
    {
        // Chained assignments keep the small toolbar buttons and the ribbon buttons in step;
        // bullets and numbers have a third paragraph-group button.
        btnBold.Checked = rbnBold.Checked = state.Bold;
        btnItalic.Checked = rbnItalic.Checked = state.Italic;
        btnUnderline.Checked = rbnUnderline.Checked = state.Underline;
        btnStrike.Checked = rbnStrike.Checked = state.Strikethrough;
        btnBullets.Checked = rbnBullets.Checked = rbnParBullets.Checked = state.BulletList;
        btnNumbers.Checked = rbnNumbers.Checked = rbnParNumbers.Checked = state.NumberList;
        btnAlignLeft.Checked = rbnParAlignLeft.Checked = state.AlignLeft;
        btnAlignCenter.Checked = rbnParAlignCenter.Checked = state.AlignCenter;
        btnAlignRight.Checked = rbnParAlignRight.Checked = state.AlignRight;
        btnAlignJustify.Checked = rbnParAlignJustify.Checked = state.AlignJustify;
        // Without a font name the combo keeps its current selection.
        if (string.IsNullOrEmpty(state.FontName)) return;
        // Schriftart der Auswahl; der Name kann in Anfuehrungszeichen stehen
        // ("'Segoe UI', ...").
        var family = state.FontName.Split(',')[0].Trim().Trim('\'', '"');
        // Example: "'Segoe UI', Arial" splits to "'Segoe UI'", and the trims give "Segoe UI";
        // IndexOf needs an exact entry, so a font missing from the list leaves the combo
        // unchanged.
        var index = cmbFontFamily.Items.IndexOf(family);
        if (index < 0 || index == cmbFontFamily.SelectedIndex) return;
        // Suppressed so the combo change is not sent back to the editor as a new font command.
        _suppressFontEvents = true;
        try { cmbFontFamily.SelectedIndex = index; } finally { _suppressFontEvents = false; }
    }

    private void btnTextColor_Click(object sender, EventArgs e) => PickColor("foreColor");
    private void btnHighlight_Click(object sender, EventArgs e) => PickColor("hiliteColor");

    private void PickColor(string command)
    {
        using var dialog = new ColorDialog { FullOpen = true, AnyColor = true };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        var c = dialog.Color;
        // The colour goes to the editor as hex, e.g. R 255, G 128, B 0 gives "#FF8000"; the alpha
        // channel is dropped.
        _ = editor.ExecAsync(command, $"#{c.R:X2}{c.G:X2}{c.B:X2}");
    }

    private void btnQuote_Click(object sender, EventArgs e) => _ = editor.ExecAsync("formatBlock", "blockquote");

    private void rbnStyle_Click(object sender, EventArgs e)
    {
        if (sender is Control { Tag: string format }) _ = editor.ExecAsync("formatBlock", format);
    }

    private void rbnSelectAll_Click(object sender, EventArgs e) => editor.SelectAll();

    private void ctxLineSpacing_Opening(object sender, CancelEventArgs e)
    {
        ctxLineSpacing.Items.Clear();
        // A trailing 0 is added for the entry that follows the rest of the text; each lambda
        // captures its own height, since the foreach variable is new per pass.
        foreach (var height in MailBaseFont.LineHeights.Append(0d))
        {
            var caption = height > 0 ? MailBaseFont.LineHeightText(height) : L.T("Wie der übrige Text");
            ctxLineSpacing.Items.Add(new ToolStripMenuItem(caption, null, async (_, _) =>
                await editor.SetLineHeightAsync(height, false)));
        }
    }

    private bool RequireHtml()
    {
        // Same condition as rich in UpdateRibbonState; on failure the caller gets false and the
        // user a hint.
        if (!editor.PlainTextMode && editor.IsRichAvailable) return true;
        ShowHint(L.T("Das gibt es nur im HTML-Format."));
        return false;
    }

    private async Task InsertSnippetAsync(string html)
    {
        if (!RequireHtml()) return;
        await editor.InsertHtmlAsync(html);
    }

    private string? PromptForText(string title, string label, string initialValue)
    {
        using var prompt = new TextPromptDialog(title, label, initialValue);
        // Cancel gives null, while OK can still give an empty string, so callers test with
        // IsNullOrWhiteSpace.
        return prompt.ShowDialog(this) == DialogResult.OK ? prompt.Value : null;
    }

    private void editor_LinkRequested(object? sender, EventArgs e) => _ = InsertLinkAsync();

    private void btnLink_Click(object sender, EventArgs e) => _ = InsertLinkAsync();

    private async Task InsertLinkAsync()
    {
        if (!RequireHtml()) return;
        // When an image is selected and EditSelectedImageAsync returns true, the link prompt is
        // skipped.
        if (await editor.EditSelectedImageAsync()) return;
        // The selection is read before the prompt opens and takes focus from the editor.
        var selected = await editor.GetSelectionTextAsync();
        var url = PromptForText(L.T("Link einfügen"), L.T("Adresse (URL):"), "https://");
        if (string.IsNullOrWhiteSpace(url)) return;
        url = url.Trim();
        if (!url.Contains("://") && !url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) url = "https://" + url;

        // With no selection a new anchor is built from URL and display text, both HTML-encoded;
        // with a selection createLink wraps the selected text.
        if (string.IsNullOrEmpty(selected))
        {
            var text = PromptForText(L.T("Link einfügen"), L.T("Anzeigetext:"), url);
            if (string.IsNullOrWhiteSpace(text)) text = url;
            await editor.InsertHtmlAsync($"<a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(text)}</a>");
        }
        else
        {
            await editor.ExecAsync("createLink", url);
        }
    }

    private void btnImage_Click(object sender, EventArgs e) => _ = InsertImageFileAsync();
    private void miInsertImage_Click(object sender, EventArgs e) => _ = InsertImageFileAsync();

    private Task InsertImageBytesAsync(byte[] content, string contentType)
    {
        var data = Convert.ToBase64String(content);
        // The image is embedded as a base64 data URI in the body; max-width keeps it within the
        // body width.
        return editor.InsertHtmlAsync(
            $"<img src=\"data:{contentType};base64,{data}\" style=\"max-width:100%\">");
    }

    private async Task InsertImageFileAsync()
    {
        if (!RequireHtml()) return;
        using var dialog = new OpenFileDialog();
        dialog.Filter = L.T("Bilder (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|Alle Dateien (*.*)|*.*");
        dialog.Title = L.T("Bild einfügen");
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // The whole file is read into memory; read errors and insertion errors both end in the
            // warning box.
            var content = File.ReadAllBytes(dialog.FileName);
            await InsertImageBytesAsync(content, WelnoTix.MailClient.Winform.MimeTypes.FromFileName(dialog.FileName));
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, L.T("Das Bild konnte nicht eingefügt werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Bild einfügen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private async void miImageUrl_Click(object sender, EventArgs e)
    {
        if (!RequireHtml()) return;
        var url = PromptForText(L.T("Bild einfügen"), L.T("Adresse (URL) des Bildes:"), "https://");
        if (string.IsNullOrWhiteSpace(url)) return;
        // ImageFromUrl gives null for an address it does not accept, and the hint then asks for an
        // http or https address.
        var snippet = ComposeInsertions.ImageFromUrl(url);
        if (snippet is null)
        {
            ShowHint(L.T("Bitte eine gültige Webadresse (http oder https) angeben."));
            return;
        }
        await InsertSnippetAsync(snippet);
    }

    private void miTable_Click(object sender, EventArgs e)
    {
        if (sender is ToolStripItem { Tag: string size }) _ = InsertTableAsync(size);
    }

    private void miTableCustom_Click(object sender, EventArgs e)
    {
        var size = PromptForText(L.T("Tabelle einfügen"), L.T("Zeilen x Spalten (z. B. 3x4):"), "3x3");
        if (!string.IsNullOrWhiteSpace(size)) _ = InsertTableAsync(size);
    }

    private async Task InsertTableAsync(string size)
    {
        // Example: "3 × 4" becomes "3 x 4", splits into "3" and "4" after trimming; "3x", "0x2" or
        // "3x4x5" fail the checks below and show the hint.
        var parts = size.ToLowerInvariant().Replace('×', 'x').Split('x', StringSplitOptions.TrimEntries);
        if (parts.Length != 2 || !int.TryParse(parts[0], out var rows) || !int.TryParse(parts[1], out var columns) || rows < 1 || columns < 1)
        {
            ShowHint(L.T("Bitte die Größe als Zeilen x Spalten angeben, z. B. 3x4."));
            return;
        }
        // The size is checked before RequireHtml, so bad input always gets the format hint first.
        if (!RequireHtml()) return;
        await editor.InsertTableAsync(rows, columns);
    }

    private void ctxDateTime_Opening(object sender, CancelEventArgs e)
    {
        ctxDateTime.Items.Clear();
        // The texts are built when the menu opens, so clicking later inserts the time of opening;
        // Distinct drops entries where two formats give the same text.
        var now = DateTime.Now;
        // Kurzes Datum, langes Datum, ausgeschriebenes Datum, Datum mit Zeit,
        // Zeit und ISO-Datum; doppelte Texte nur einmal.
        string[] formats =
        {
            now.ToString("d"),
            now.ToString("D"),
            now.ToString("dddd, d. MMMM yyyy"),
            now.ToString("g"),
            now.ToString("t"),
            now.ToString("yyyy-MM-dd"),
        };
        foreach (var text in formats.Distinct())
        {
            ctxDateTime.Items.Add(new ToolStripMenuItem(text, null, async (_, _) =>
                await editor.InsertHtmlAsync(WebUtility.HtmlEncode(text))));
        }
    }

    private async void miSymbol_Click(object sender, EventArgs e)
    {
        // The menu item's own text is the symbol; items with empty text insert nothing.
        if (sender is ToolStripItem { Text: { Length: > 0 } symbol })
            await editor.InsertHtmlAsync(WebUtility.HtmlEncode(symbol));
    }

    private void FillInsertionMenu(ContextMenuStrip menu, IEnumerable<(string Caption, IEnumerable<(string Text, string Html)> Items)> groups)
    {
        menu.Items.Clear();
        // Eine Gruppe je Untermenü.
        foreach (var group in groups)
        {
            var top = new ToolStripMenuItem(group.Caption);
            foreach (var item in group.Items)
            {
                // Copying into a local keeps the value each menu item's lambda will insert.
                var html = item.Html;
                top.DropDownItems.Add(new ToolStripMenuItem(item.Text, null, async (_, _) => await InsertSnippetAsync(html)));
            }
            menu.Items.Add(top);
        }
    }

    /// <summary>
    /// Select is lazy, so the group's items are read when FillInsertionMenu walks them at menu
    /// opening.
    /// </summary>
    private static (string Caption, IEnumerable<(string Text, string Html)> Items) ToEntry(InsertionGroup group)
        => (group.Name, group.Items.Select(i => (i.Text, i.Html)));

    private void ctxShapes_Opening(object sender, CancelEventArgs e)
        => FillInsertionMenu(ctxShapes, ComposeInsertions.Shapes().Select(ToEntry));

    private void ctxPictograms_Opening(object sender, CancelEventArgs e)
        => FillInsertionMenu(ctxPictograms, ComposeInsertions.Pictograms().Select(ToEntry));

    private void ctxFormula_Opening(object sender, CancelEventArgs e)
        => FillInsertionMenu(ctxFormula, ComposeInsertions.Formulas().Select(ToEntry));

    private async void insertObject_Click(object sender, EventArgs e)
    {
        if (sender is not Control { Tag: string kind }) return;
        if (!RequireHtml()) return;
        // The Tag picks the dialog; an unknown kind returns without showing anything.
        Form? dialog = kind switch
        {
            "Chart" => new ChartDialog(),
            "SmartArt" => new SmartArtDialog(),
            "WordArt" => new WordArtDialog(),
            _ => null,
        };
        if (dialog is null) return;
        using (dialog)
        {
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            // The HTML is read only after OK; an empty result inserts nothing.
            var html = dialog switch
            {
                ChartDialog c => c.Html,
                SmartArtDialog s => s.Html,
                WordArtDialog w => w.Html,
                _ => null,
            };
            if (!string.IsNullOrEmpty(html)) await InsertSnippetAsync(html);
        }
    }

    private async void rbnScreenshot_Click(object sender, EventArgs e)
    {
        if (!RequireHtml()) return;
        // Das Fenster zur Seite, damit es nicht im Bild steht.
        var screen = Screen.FromControl(this).Bounds;
        WindowState = FormWindowState.Minimized;
        try
        {
            await Task.Delay(500);
            using var bitmap = new Bitmap(screen.Width, screen.Height);
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
            using var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            // The window is restored before inserting, and again in catch, so it does not stay
            // minimised after a failure.
            WindowState = FormWindowState.Normal;
            await InsertImageBytesAsync(stream.ToArray(), "image/png");
        }
        catch (Exception ex)
        {
            WindowState = FormWindowState.Normal;
            MessageBox.Show(this, L.T("Das Bildschirmfoto konnte nicht erstellt werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Screenshot"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void rbnBookmark_Click(object sender, EventArgs e) => InsertBookmark();

    private async void rbnTextBox_Click(object sender, EventArgs e)
    {
        // InsertSnippetAsync applies RequireHtml, so this handler needs no check of its own.
        await InsertSnippetAsync(ComposeInsertions.TextBox());
    }

    private async void rbnDropCap_Click(object sender, EventArgs e)
    {
        if (!RequireHtml()) return;
        // DropCap returns null when it gets no usable selection, which leads to the hint instead
        // of an insert.
        var snippet = ComposeInsertions.DropCap(await editor.GetSelectionTextAsync());
        if (snippet is null)
        {
            ShowHint(L.T("Zuerst den Text markieren, dessen erster Buchstabe die Initiale werden soll."));
            return;
        }
        await InsertSnippetAsync(snippet);
    }
}
