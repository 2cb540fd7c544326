/*
 * Handles the compose window's interaction: the initial focus, keyboard shortcuts, the close
 * prompt, draft saving, recipient and Reply-To editing, attachments, inline images, links,
 * switching between HTML and plain text, the signature block and the greeting block. Saving a
 * draft first commits the typed recipients, then builds the message and passes it to DraftSaver.
 * Greetings are loaded once per valid To address, cached in _greetings and written into the editor
 * as one block. The flags _dirty, _sending and _closingAfterSend decide whether closing asks the
 * user anything. Once _greetingsDetached is set, the greeting block in the body is no longer
 * updated.
 */
using System.Net.Mail;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using System.Timers;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient;

public partial class NewMailForm : Form
{
    // ---------------------------------------------------------- focus

    /// <summary>Wohin der Cursor beim Öffnen geht – je nachdem, was bereits ausgefüllt ist.</summary>
    private Control StartFocusTarget() => StartFocus switch
    {
        ComposeStartFocus.Subject => txtSubject,
        ComposeStartFocus.Body => editor,
        _ when boxTo.Recipients.Count == 0 => boxTo,
        _ when !string.IsNullOrEmpty(txtSubject.Text) => editor,
        _ => txtSubject,
    };

    private void FocusStartTarget()
    {
        // The target is chosen in this order: an explicit StartFocus of Subject or Body wins, then
        // an empty To box, then a filled subject (goes to the editor), else the subject; a reply
        // with To and "Re: x" filled lands in the editor.
        _startFocusTarget = StartFocusTarget();
        // The editor is focused through its own FocusEditor rather than Control.Focus.
        if (_startFocusTarget == editor) editor.FocusEditor();
        else _startFocusTarget.Focus();

        // Steht der Fokus noch in der Absenderauswahl, wird er gelöst.
        if (cmbFrom.ContainsFocus) ActiveControl = null;
    }

    /// <summary>
    /// Focus is set before _shown completes, so code awaiting _shown runs after the start focus is
    /// in place; TrySetResult does not throw if the task is already completed.
    /// </summary>
    private void NewMailForm_Shown(object? sender, EventArgs e)
    {
        FocusStartTarget();
        _shown.TrySetResult();
    }

    /// <summary>
    /// ProcessCmdKey sees keys before the focused control does, so paste is intercepted here; when
    /// the clipboard holds no files, PasteFilesAsAttachments returns false and the key falls
    /// through to the normal paste.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Dateien aus der Zwischenablage werden zum Anhang, nicht in den Editor eingefügt.
        if (keyData == (Keys.Control | Keys.V) || keyData == (Keys.Shift | Keys.Insert))
            if (PasteFilesAsAttachments()) return true;

        // A shortcut property of 0 means the shortcut is unbound, so the check keeps Keys.None
        // from matching.
        if (FindKey != 0 && keyData == FindKey) { OpenFind(replace: false); return true; }
        if (ReplaceKey != 0 && keyData == ReplaceKey) { OpenFind(replace: true); return true; }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Returning true stops the default tab order, so Tab from the subject skips the controls in
    /// between and goes below the greeting in the body.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
        // Tab aus der Betreffzeile springt in den Nachrichtenkörper.
        if (keyData == Keys.Tab && txtSubject.Focused)
        {
            editor.FocusBelowGreeting();
            return true;
        }
        return base.ProcessDialogKey(keyData);
    }

    /// <summary>
    /// First, if a send is running and this close is not the one that follows it, the user must
    /// confirm the abort; No cancels the close, and Yes cancels the send token and falls through to
    /// the unsaved-changes check.
    /// </summary>
    private void NewMailForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        if (_sending && !_closingAfterSend)
        {
            if (MessageBox.Show(this, L.T("Die Nachricht wird gerade gesendet. Vorgang abbrechen?"), L.T("Senden"), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            _sendCancellation?.Cancel();
        }

        // No prompt when closing after a send or draft save, when the mail was sent, when nothing
        // changed, or when the close was not started by the user (for example on shutdown).
        if (_closingAfterSend || EmailSent || !_dirty || e.CloseReason != CloseReason.UserClosing) return;

        if (DraftSaver is not null)
        {
            var answer = MessageBox.Show(this, L.T("Möchten Sie die Änderungen an dieser Nachricht als Entwurf speichern?"),
                L.T("Neue E-Mail"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Cancel) { e.Cancel = true; return; }
            if (answer == DialogResult.Yes)
            {
                // The close is cancelled and SaveDraftAsync closes the form itself after a
                // successful save; it sets _closingAfterSend first, so this handler then returns
                // without asking again.
                e.Cancel = true;
                _ = SaveDraftAsync(closeAfterwards: true);
            }
        }
        else if (MessageBox.Show(this, L.T("Die Nachricht wurde nicht gesendet. Änderungen verwerfen?"),
            L.T("Neue E-Mail"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            e.Cancel = true;
    }

    /// <summary>
    /// Each shortcut is compared with the full KeyData including modifiers, and a value of 0
    /// disables it; the branches are checked in order, so if two properties share a key, the
    /// earlier branch wins.
    /// </summary>
    private void NewMailForm_KeyDown(object? sender, KeyEventArgs e)
    {
        if (AddressBookKey != 0 && e.KeyData == AddressBookKey)
        {
            e.Handled = e.SuppressKeyPress = true;
            PickContact(boxTo, L.T("An"));
        }
        else if ((SendKey != 0 && e.KeyData == SendKey) || (SendKeyAlt != 0 && e.KeyData == SendKeyAlt))
        {
            e.Handled = e.SuppressKeyPress = true;
            SendAsync();
        }
        else if (SaveKey != 0 && e.KeyData == SaveKey && DraftSaver is not null)
        {
            e.Handled = e.SuppressKeyPress = true;
            _ = SaveDraftAsync(closeAfterwards: false);
        }
        else if (PrintKey != 0 && e.KeyData == PrintKey)
        {
            e.Handled = e.SuppressKeyPress = true;
            editor.Print();
        }
        else if (TellMeKey != 0 && e.KeyData == TellMeKey)
        {
            e.Handled = e.SuppressKeyPress = true;
            // The ribbon is shown first so the Tell-me box can take focus.
            if (!RibbonVisible) RibbonVisible = true;
            txtTellMe.Focus();
            txtTellMe.SelectAll();
        }
        else if (e.KeyCode == Keys.Escape && txtTellMe.Focused)
        {
            e.Handled = e.SuppressKeyPress = true;
            txtTellMe.Clear();
            editor.FocusEditor();
        }
        else if (e.KeyCode == Keys.Escape && editor.FormatPainterActive)
        {
            e.Handled = e.SuppressKeyPress = true;
            _ = editor.StopFormatPainterAsync();
        }
        else if (CloseKey != 0 && e.KeyData == CloseKey && !_sending)
        {
            // CloseKey does nothing while sending; SuppressKeyPress is not set here.
            e.Handled = true;
            Close();
        }
    }

    /// <summary>Speichert die Nachricht über den Entwurfsspeicher als Entwurf.</summary>
    public async Task SaveDraftAsync(bool closeAfterwards)
    {
        // Without a DraftSaver there is nowhere to save, so the call is a no-op.
        if (DraftSaver is null) return;
        try
        {
            // Recipients are committed first so that text still typed in a box is part of the
            // saved message.
            CommitRecipients();
            var message = await BuildMessageAsync();
            await DraftSaver(message);

            // _dirty is cleared only after DraftSaver completes; on any exception it stays set,
            // the error is logged and shown, and the form stays open.
            _dirty = false;
            lblStatus.Text = L.T("Entwurf gespeichert um {0:HH:mm}.", DateTime.Now);
            if (closeAfterwards)
            {
                // Setting this flag before Close makes FormClosing skip both prompts.
                _closingAfterSend = true;
                Close();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, L.T("Entwurf konnte nicht gespeichert werden"));
            MessageBox.Show(this, L.T("Der Entwurf konnte nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Entwurf speichern"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void CommitRecipients()
    {
        // All three boxes commit their pending text before any names are resolved, so the typed
        // text is resolved as well.
        boxTo.CommitPendingText();
        boxCc.CommitPendingText();
        boxBcc.CommitPendingText();

        boxTo.ResolveNames();
        boxCc.ResolveNames();
        boxBcc.ResolveNames();
    }

    /// <summary>
    /// Returns the first box, in the order To, Cc, Bcc, whose pending text is not blank, or null
    /// when all are empty.
    /// </summary>
    private RecipientBox? UnresolvedRecipientBox() =>
        (new[] { boxTo, boxCc, boxBcc }).FirstOrDefault(b => b.PendingText.Trim().Length > 0);

    private void PickContact(RecipientBox box, string field)
    {
        if (RecipientPicker is not null)
        {
            // A null result from the picker counts as no contacts; the title shows which field the
            // contacts are added to.
            foreach (var c in RecipientPicker(this, L.T("Empfänger aus den Kontakten hinzufügen ({0})", field)) ?? [])
                box.AddRecipient(c);
            box.Focus();
            return;
        }

        // Without a picker the fallback dialog adds at most one contact per call.
        using var dlg = new EmailContactDialog();
        if (dlg.ShowDialog(this) == DialogResult.OK) box.AddRecipient(dlg.Contact);
    }

    private void recipientBox_RecipientEditRequested(object? sender, RecipientEditEventArgs e)
    {
        if (e.Contact is null) return;
        // The dialog edits a copy, so cancelling leaves the original contact unchanged; only OK
        // replaces e.Contact.
        var copy = new EmailContact { Email = e.Contact.Email, Name = e.Contact.Name };
        using var dlg = new EmailContactDialog(copy);
        if (dlg.ShowDialog(this) == DialogResult.OK)
            e.Contact = dlg.Contact;
        else
            e.Cancel = true;
    }

    // ---------------- CC / BCC / Reply-To

    private void ShowCcBcc(bool? cc, bool? bcc, bool focus = true)
    {
        // A null argument leaves that row as it is; false hides the row and clears its box so a
        // hidden field carries no recipients. Layout is suspended so both changes cause one
        // relayout.
        tlpHeader.SuspendLayout();

        if (cc is { } showCc)
        {
            lblCc.Visible = boxCc.Visible = btnPickCc.Visible = showCc;
            if (!showCc) boxCc.Clear();
        }

        if (bcc is { } showBcc)
        {
            lblBcc.Visible = boxBcc.Visible = btnPickBcc.Visible = showBcc;
            if (!showBcc) boxBcc.Clear();
        }

        tlpHeader.ResumeLayout(true);
        UpdateRibbonState();

        if (!focus) return;
        // When both rows are shown, Cc takes the focus.
        if (cc == true) boxCc.Focus();
        else if (bcc == true) boxBcc.Focus();
    }

    private void EditReplyTo()
    {
        // A blank address in the dialog removes the Reply-To entirely (null) rather than keeping
        // an empty contact.
        using var dlg = new EmailContactDialog(_replyTo ?? new EmailContact());
        if (dlg.ShowDialog(this) != DialogResult.OK) return;

        _replyTo = string.IsNullOrWhiteSpace(dlg.Contact.Email) ? null : dlg.Contact;
        MarkDirty();
        UpdateRibbonState();
    }

    // ---------------------------------------------------------- attachments

    private void PickAttachments(string? initialDirectory = null)
    {
        using var dlg = new OpenFileDialog
        {
            Filter = L.T("Alle Dateien (*.*)|*.*"),
            Multiselect = true,
            Title = L.T("Anhänge auswählen"),
        };
        if (initialDirectory is not null) dlg.InitialDirectory = initialDirectory;
        // The favorite folders from AttachmentPlaces appear as shortcuts in the dialog.
        foreach (var folder in AttachmentPlaces.FavoriteFolders())
            dlg.CustomPlaces.Add(folder);

        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Each file is attached on its own, so one failure shows a warning and the remaining files
        // are still attached.
        foreach (var file in dlg.FileNames) AttachFile(file);
    }

    private void AttachFile(string file)
    {
        try { attachments.AddFile(file); }
        catch (Exception ex)
        {
            MessageBox.Show(this, L.T("Die Datei '{0}' konnte nicht angehängt werden:{1}{2}", Path.GetFileName(file), Environment.NewLine, ex.Message),
                L.T("Anhang"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private async Task InsertInlineImageAsync()
    {
        // Images are embedded in HTML, so plain text mode refuses the action.
        if (editor.PlainTextMode)
        {
            MessageBox.Show(this, L.T("Bilder können nur im HTML-Modus in den Text eingefügt werden."), L.T("Bild einfügen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dlg = new OpenFileDialog
        {
            Filter = L.T("Bilder (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|Alle Dateien (*.*)|*.*"),
            Title = L.T("Bild einfügen"),
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;

        try
        {
            // The whole file is read into memory; its MIME type comes from the file name, not the
            // content.
            var bytes = File.ReadAllBytes(dlg.FileName);
            var type = MimeTypes.FromFileName(dlg.FileName);
            await InsertImageBytesAsync(bytes, type);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, L.T("Das Bild konnte nicht eingefügt werden:{0}{1}", Environment.NewLine, ex.Message),
                L.T("Bild einfügen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private Task InsertImageBytesAsync(byte[] content, string contentType)
    {
        // Das Bild wird als Data-URL direkt ins HTML eingebettet.
        var src = "data:" + contentType + ";base64," + Convert.ToBase64String(content);
        return editor.InsertHtmlAsync("<img src=\"" + src + "\" style=\"max-width:100%\">");
    }

    // ---------------------------------------------------------- editor callbacks

    private void editor_FileDropped(object? sender, EditorFileEventArgs e)
    {
        // Als Anhang übernehmen; fehlt ein konkreter MIME-Typ, wird er aus dem Dateinamen bestimmt.
        attachments.Add(new EmailAttachment
        {
            FileName = e.FileName,
            Content = e.Content,
            ContentType = string.IsNullOrWhiteSpace(e.ContentType) || e.ContentType == "application/octet-stream"
                ? MimeTypes.FromFileName(e.FileName)
                : e.ContentType
        });
    }

    private void editor_FilesPasted(object? sender, EventArgs e) => PasteFilesAsAttachments();

    /// <summary>
    /// Hängt die Dateien der Zwischenablage an. <c>false</c>, sobald die Zwischenablage nicht
    /// lesbar ist oder gar keine Dateien enthält – dann greift das normale Einfügen.
    /// </summary>
    private bool PasteFilesAsAttachments()
    {
        // Clipboard access throws ExternalException when the clipboard cannot be opened; that case
        // and an empty file list both return false so the normal paste runs.
        string[] files;
        try
        {
            if (!Clipboard.ContainsFileDropList()) return false;
            files = Clipboard.GetFileDropList().Cast<string>().ToArray();
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            return false;
        }

        if (files.Length == 0) return false;

        // Each path is attached separately; directories and failing files produce a warning per
        // item.
        foreach (var path in files)
        {
            try
            {
                // Die Zwischenablage kann auch Verzeichnisse liefern.
                if (Directory.Exists(path))
                    throw new IOException(L.T("Ordner lassen sich nicht anhängen."));

                attachments.AddFile(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Datei '{0}' konnte nicht angehängt werden:{1}{2}", Path.GetFileName(path), Environment.NewLine, ex.Message),
                    L.T("Anhang"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        // True is returned once files were found, even if every one failed, so the paste is not
        // passed on to the editor.
        return true;
    }

    // -------------------------------------------------------- drag & drop

    private void NewMailForm_DragEnter(object? sender, DragEventArgs e)
        => e.Effect = e.Data?.GetDataPresent(DataFormats.FileDrop) is true ? DragDropEffects.Copy : DragDropEffects.None;

    private void NewMailForm_DragDrop(object? sender, DragEventArgs e)
    {
        // Only file drops are handled, and File.Exists drops directories and missing paths without
        // a message.
        if (e.Data?.GetData(DataFormats.FileDrop) is not string[] files) return;

        foreach (var file in files.Where(File.Exists))
            AttachFile(file);
    }

    private void editor_SelectionStateChanged(object? sender, EditorSelectionState state)
    {
        // The toolbar and the ribbon buttons both mirror the editor's selection state; lists and
        // alignment each feed two ribbon buttons.
        btnBold.Checked = state.Bold;
        btnItalic.Checked = state.Italic;
        btnUnderline.Checked = state.Underline;
        btnStrike.Checked = state.Strikethrough;
        btnBullets.Checked = state.BulletList;
        btnNumbers.Checked = state.NumberList;

        // Das Menüband spiegelt denselben Zustand.
        rbnBold.Checked = state.Bold;
        rbnItalic.Checked = state.Italic;
        rbnUnderline.Checked = state.Underline;
        rbnStrike.Checked = state.Strikethrough;
        rbnBullets.Checked = rbnParBullets.Checked = state.BulletList;
        rbnNumbers.Checked = rbnParNumbers.Checked = state.NumberList;

        btnAlignLeft.Checked = state.AlignLeft;
        btnAlignCenter.Checked = state.AlignCenter;
        btnAlignRight.Checked = state.AlignRight;
        btnAlignJustify.Checked = state.AlignJustify;

        rbnParAlignLeft.Checked = state.AlignLeft;
        rbnParAlignCenter.Checked = state.AlignCenter;
        rbnParAlignRight.Checked = state.AlignRight;
        rbnParAlignJustify.Checked = state.AlignJustify;

        // Without a font name the font combo keeps its selection.
        if (string.IsNullOrEmpty(state.FontName)) return;

        // Nur der erste Name der Kette zählt, Anführungszeichen fallen weg. Steht er in der
        // Liste, wird er gewählt.
        var family = state.FontName.Split(',')[0].Trim().Trim('\'', '"');
        var index = cmbFontFamily.Items.IndexOf(family);
        if (index < 0 || index == cmbFontFamily.SelectedIndex) return;

        // The flag is set only around the assignment and reset in finally, so a handler that
        // checks it can tell this change came from the editor.
        _suppressFontEvents = true;
        try { cmbFontFamily.SelectedIndex = index; }
        finally { _suppressFontEvents = false; }
    }

    private void PickColor(string command)
    {
        using var dlg = new ColorDialog { FullOpen = true, AnyColor = true };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var c = dlg.Color;
        // The color goes to the editor as #RRGGBB hex; R=255, G=128, B=0 becomes "#FF8000".
        _ = editor.ExecAsync(command, $"#{c.R:X2}{c.G:X2}{c.B:X2}");
    }

    private async Task InsertLinkAsync()
    {
        // Links need HTML, and when an image is selected its own edit takes over and no link is
        // inserted.
        if (editor.PlainTextMode) return;

        if (await editor.EditSelectedImageAsync()) return;

        // Die Auswahl vor dem Dialog lesen.
        var selected = await editor.GetSelectionTextAsync();

        var url = PromptForText(L.T("Link einfügen"), L.T("Adresse (URL):"), "https://");
        if (string.IsNullOrWhiteSpace(url)) return;

        url = url.Trim();
        if (!url.Contains("://") && !url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            url = "https://" + url;              // ohne Schema wird https angenommen

        // Without a selection the display text is asked for, defaulting to the URL, and both are
        // HTML-encoded; with a selection, createLink turns the selected text into the link.
        if (string.IsNullOrEmpty(selected))
        {
            var text = PromptForText(L.T("Link einfügen"), L.T("Anzeigetext:"), url);
            if (string.IsNullOrWhiteSpace(text)) text = url;
            await editor.InsertHtmlAsync($"<a href=\"{System.Net.WebUtility.HtmlEncode(url)}\">{System.Net.WebUtility.HtmlEncode(text)}</a>");
        }
        else
        {
            await editor.ExecAsync("createLink", url);
        }
    }

    // ---------------------------------------------------------- HTML / plain text

    private void SetPlainTextMode(bool plainText)
    {
        // Choosing the current mode again does nothing, and no prompt is shown.
        if (plainText == editor.PlainTextMode) return;

        if (plainText)
        {
            if (MessageBox.Show(this, L.T("Beim Wechsel zu Nur-Text gehen Formatierungen und eingebettete Bilder verloren. Fortfahren?"),
                L.T("Nur Text"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;
            // The switch itself happens in ConvertToPlainTextAsync after the plain text has been
            // read.
            _ = ConvertToPlainTextAsync();
            return;
        }

        editor.PlainTextMode = false;
        // The plain text is turned back into HTML; formatting lost earlier does not come back.
        _ = editor.SetHtmlAsync(HtmlText.FromPlainText(editor.PlainText));
        SetFormatBarVisible(true);
        UpdateStatus();
    }

    private async Task ConvertToPlainTextAsync()
    {
        // The text is read while the editor is still in rich mode, before the mode flag changes.
        var text = await editor.GetPlainTextAsync();
        editor.PlainTextMode = true;
        editor.PlainText = text;
        SetFormatBarVisible(false);
        UpdateStatus();
    }

    // ---------------------------------------------------------- format bar visibility

    private void SetFormatBarVisible(bool visible)
    {
        barFormat.Visible = visible;
        // Hiding the control alone leaves its row's height; setting the row to 0 collapses it, and
        // _formatBarRowHeight restores it.
        tlpRoot.RowStyles[tlpRoot.GetRow(barFormat)].Height = visible ? _formatBarRowHeight : 0f;
    }

    // ---------------------------------------------------------- HTML source

    private async Task EditHtmlSourceAsync()
    {
        using var dlg = new HtmlSourceDialog();
        // The editor is changed only on OK; Cancel leaves the body as it was.
        dlg.Html = await editor.GetHtmlAsync();
        if (dlg.ShowDialog(this) == DialogResult.OK)
            await editor.SetHtmlAsync(dlg.Html);
    }

    // ---------------------------------------------------------- helpers

    private string? PromptForText(string title, string label, string? initialValue)
    {
        using var dlg = new TextPromptDialog(title, label, initialValue);
        // Cancel returns null, which callers treat like blank input.
        return dlg.ShowDialog(this) == DialogResult.OK ? dlg.Value : null;
    }

    // ---------------------------------------------------------- body handling

    /// <summary>Setzt den Inhalt – im Nur-Text-Modus als reinen Text.</summary>
    private async Task SetBodyCoreAsync(string html)
    {
        // PlainTextChosen decides here, and in that case the HTML is converted to text before
        // being set.
        if (editor.PlainTextChosen)
            editor.PlainText = HtmlText.ToPlainText(html);
        else
            await editor.SetHtmlAsync(html);
    }

    /// <summary>
    /// Hängt die Standard-Signatur an. Gibt es keine, aber einen Signaturlieferanten, wird ein
    /// leerer Signaturblock angehängt, sofern der Inhalt noch keinen enthält.
    /// </summary>
    private string AppendDefaultSignature(string html)
    {
        // Without a default signature the HTML is returned unchanged (null becomes empty) when
        // there is no provider or it already contains the signature id; otherwise an empty
        // signature block is appended. A default signature is appended after a <br> without that
        // check.
        if (string.IsNullOrWhiteSpace(_defaultSignature))
        {
            if (DefaultSignatureProvider is null || (html ?? string.Empty).Contains(_signatureId, StringComparison.Ordinal)) return html ?? string.Empty;
            _currentSignature = string.Empty;
            _signatureAppended = true;
            return html + "<br>" + WrapSignature(string.Empty);
        }

        _currentSignature = _defaultSignature;
        _signatureAppended = true;
        return html + "<br>" + WrapSignature(_defaultSignature);
    }

    /// <summary>
    /// The data-dc-signature attribute with _signatureId marks the block, which is what the
    /// Contains check in AppendDefaultSignature looks for.
    /// </summary>
    private string WrapSignature(string html) =>
        $"<div data-dc-signature=\"{_signatureId}\">{html}</div>";

    /// <summary>
    /// Umschließt eine Signatur mit der Signaturkennung und merkt sie als aktuelle Signatur.
    /// </summary>
    public string MarkSignature(string html)
    {
        _currentSignature = html;
        return WrapSignature(html);
    }

    /// <summary>
    /// The font CSS is set on both body and the inner div, and the meta tag declares UTF-8.
    /// </summary>
    private static string WrapDocument(string innerHtml, MailBaseFont font) =>
        "<html><head><meta charset=\"utf-8\"></head>" +
        $"<body style=\"{font.Css}\"><div style=\"{font.Css}\">" + innerHtml + "</div></body></html>";

    // ---------------------------------------------------------- greeting

    private async Task UpdateGreetingsAsync(bool caretBelow = false)
    {
        if (GreetingProvider is null || _greetingsDetached) return;

        // Versionszähler gegen Überholen: Nur der zuletzt gestartete Aufruf wendet die Anreden an.
        var version = ++_greetingVersion;

        // With create, new To addresses get an entry whose load starts at once; existing entries
        // reuse their load.
        var entries = CurrentGreetingEntries(create: true);
        foreach (var entry in entries)
        {
            var greeting = await entry.Loading;
            // The loaded result is copied into the entry only once; later calls keep the first
            // value.
            if (!entry.Loaded)
            {
                entry.Greeting = greeting;
                entry.Loaded = true;
            }
        }

        // A disposed form is also left alone.
        if (version != _greetingVersion || IsDisposed) return;
        await ApplyGreetingsAsync(caretBelow);
    }

    private async Task<MailGreeting?> LoadGreetingAsync(EmailContact contact)
    {
        try
        {
            // Any exception is logged and becomes null, so awaiting entry.Loading never throws
            // into UpdateGreetingsAsync.
            return await GreetingProvider!(contact);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, L.T("Anrede für {Email} konnte nicht ermittelt werden"), contact.Email);
            return null;
        }
    }

    /// <summary>Die aktuell eingetragenen Ziele und ihre Anreden – Stand, nicht Schnappschuss.</summary>
    private List<GreetingEntry> CurrentGreetingEntries(bool create)
    {
        // Only the To recipients count, in their order; invalid addresses and repeated addresses
        // (compared case-insensitively) are skipped.
        var entries = new List<GreetingEntry>();
        foreach (var contact in boxTo.Recipients)
        {
            if (!RecipientBox.IsValidAddress(contact.Email)) continue;
            if (entries.Any(e => string.Equals(e.Contact.Email, contact.Email, StringComparison.OrdinalIgnoreCase))) continue;
            if (!_greetings.TryGetValue(contact.Email, out var entry))
            {
                // Without create, addresses not yet in the cache are left out. Cached entries
                // remain after a recipient is removed, so adding the recipient again reuses the
                // earlier load.
                if (!create) continue;
                entry = new GreetingEntry(contact, LoadGreetingAsync(contact));
                _greetings[contact.Email] = entry;
            }
            entries.Add(entry);
        }
        return entries;
    }

    private async Task ApplyGreetingsAsync(bool caretBelow = false)
    {
        if (_greetingsDetached)
        {
            // Abgelöste Anreden werden nur noch in der Anredeleiste angezeigt.
            UpdateGreetingBar();
            return;
        }

        // Gleiche Anreden erscheinen nur einmal.
        var greetings = CurrentGreetingEntries(create: false)
            .Where(e => e.Loaded && e.Greeting is { IsSuggestion: false })
            .Select(e => e.Greeting!.Text)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        var html = string.Concat(greetings.Select(t => "<div>" + System.Net.WebUtility.HtmlEncode(t) + "</div>"));

        // Lässt sich der Anredeblock im Editor nicht mehr setzen, gilt die Anrede als abgelöst.
        if (!await editor.SetGreetingAsync(_greetingId, html, caretBelow) && editor.IsRichAvailable && !editor.PlainTextMode)
            _greetingsDetached = true;
        UpdateGreetingBar();
    }

    /// <summary>
    /// Eine Anrede, die auf ihre Entscheidung wartet, nur im ungetrennten Fall.
    /// </summary>
    private GreetingEntry? PendingGreeting() =>
        _greetingsDetached
            ? null
            : CurrentGreetingEntries(create: false).FirstOrDefault(e => e.Loaded && e.Greeting is { IsSuggestion: true });
}
