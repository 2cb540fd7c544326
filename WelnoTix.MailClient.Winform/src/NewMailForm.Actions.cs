/*
 * Handles the events of the mail compose form. Ribbon and toolbar clicks become editor commands,
 * or build HTML through ComposeInsertions and pass it to InsertSnippetAsync. Header events keep
 * the sender, signature, base font and greetings in step with the recipients. Sender suggestion
 * and default signature each take a new request number before awaiting their provider, and drop
 * the answer if a newer call, a user choice or closing the form came first. Each also remembers
 * the last recipient key or sender, so repeated events do nothing. The Load handler sets the
 * readiness flags in order, so these updates stay inert until their data exists, and it completes
 * _bodyReady at the end even if loading fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient
{
    public partial class NewMailForm
    {
        // --- Outlook-Elemente ---

        async void miOutlookItem_Click(object sender, EventArgs e)
        {
            // Does nothing without a provider or when the sender is not a ToolStripItem whose Tag
            // is a string. The pattern both checks the type and extracts the item id.
            if (OutlookItemProvider == null || sender is not ToolStripItem { Tag: string id })
            {
                return;
            }

            try
            {
                // The form can be closed while the provider is awaited, so the result is dropped
                // once IsDisposed is true. A null result means there is nothing to add.
                var result = await OutlookItemProvider.Invoke(this, id);
                if (result == null || IsDisposed)
                {
                    return;
                }

                // A result may carry an attachment, HTML, both or neither. Every non-null result
                // still marks the draft dirty.
                if (result.Attachment != null)
                {
                    attachments.Add(result.Attachment);
                }

                if (!string.IsNullOrEmpty(result.Html))
                {
                    await InsertSnippetAsync(result.Html);
                }
                MarkDirty();
            }
            catch (Exception ex)
            {
                // Failures from the provider or the insertion are shown as a warning instead of
                // leaving the async void handler, where no caller could catch them.
                MessageBox.Show(this, ex.Message, L.T("Outlook-Element"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // --- Einfügen-Register: Mediathek ---

        async void miImageUrl_Click(object sender, EventArgs e)
        {
            if (!RequireHtml())
            {
                return;
            }
            var address = PromptForText(L.T("Bild einfügen"), L.T("Adresse (URL) des Bildes:"), "https://");
            if (string.IsNullOrWhiteSpace(address))
            {
                return;
            }
            var html = ComposeInsertions.ImageFromUrl(address);
            // ImageFromUrl returns null for an address it rejects. This is reported in the status
            // bar, asking for an http or https address, rather than in a dialog.
            if (html == null)
            {
                lblStatus.Text = L.T("Bitte eine gültige Webadresse (http oder https) angeben.");
                return;
            }
            await InsertSnippetAsync(html);
        }

        async void rbnScreenshot_Click(object sender, EventArgs e)
        {
            if (!RequireHtml())
            {
                return;
            }

            // Bounds are read before minimizing, from the screen the form is on, so the capture
            // covers that whole monitor. For example, a 1280×1024 monitor placed at (1920, 0)
            // gives a 1280×1024 bitmap filled from screen point (1920, 0).
            var bounds = Screen.FromControl(this).Bounds;
            // Das Fenster kurz verschwinden lassen, damit es sich nicht selbst fotografiert.
            WindowState = FormWindowState.Minimized;
            try
            {
                // The pause gives the minimize time to take effect before the screen is copied.
                await Task.Delay(500);
                using var shot = new System.Drawing.Bitmap(bounds.Width, bounds.Height);
                using (var graphics = System.Drawing.Graphics.FromImage(shot))
                {
                    graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
                }
                using var stream = new System.IO.MemoryStream();
                shot.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // The window is restored before the image is inserted. The catch restores it as
                // well, so a failure inside the try does not leave the window minimized.
                WindowState = FormWindowState.Normal;
                // The bitmap is encoded as PNG, and the bytes are passed on together with the
                // matching MIME type.
                await InsertImageBytesAsync(stream.ToArray(), "image/png");
                MarkDirty();
            }
            catch (Exception ex)
            {
                WindowState = FormWindowState.Normal;
                MessageBox.Show(this, L.T("Das Bildschirmfoto konnte nicht erstellt werden:{0}{1}", Environment.NewLine, ex.Message),
                    L.T("Screenshot"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        async void rbnBookmark_Click(object sender, EventArgs e)
        {
            if (!RequireHtml())
            {
                return;
            }
            var name = PromptForText(L.T("Textmarke"), L.T("Name der Textmarke:"), string.Empty);
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // Bookmark also returns the name it actually uses through cleaned. A null result ends
            // the handler without any message.
            var html = ComposeInsertions.Bookmark(name, out var cleaned);
            if (html == null)
            {
                return;
            }
            await InsertSnippetAsync(html);
            // The status shows the cleaned name, because that, not the typed text, is what a
            // "#name" link must point to.
            lblStatus.Text = L.T("Textmarke eingefügt. Ein Link auf \"#{0}\" springt hierher.", cleaned);
        }

        async void rbnTextBox_Click(object sender, EventArgs e)
        {
            await InsertSnippetAsync(ComposeInsertions.TextBox());
        }

        // --- Einfügen-Register: Text ---

        async void rbnDropCap_Click(object sender, EventArgs e)
        {
            if (!RequireHtml())
            {
                return;
            }
            var selection = await editor.GetSelectionTextAsync();
            // DropCap gets the selected text and returns null when it cannot build a drop cap from
            // it. The status hint then asks the user to select the text first.
            var html = ComposeInsertions.DropCap(selection);
            if (html == null)
            {
                lblStatus.Text = L.T("Zuerst den Text markieren, dessen erster Buchstabe die Initiale werden soll.");
                return;
            }
            await InsertSnippetAsync(html);
        }

        async void rbnTextFromFile_Click(object sender, EventArgs e)
        {
            if (!RequireHtml())
            {
                return;
            }
            // The file dialog is disposed by the using declaration when the handler ends.
            using var dialog = new OpenFileDialog
            {
                Filter = L.T("Textdateien (*.txt;*.htm;*.html;*.csv;*.md)|*.txt;*.htm;*.html;*.csv;*.md|Alle Dateien (*.*)|*.*"),
                Title = L.T("Text aus Datei einfügen")
            };
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // The whole file is read at once on the UI thread. TextFromFile gets the file name
                // as well as the content. Read errors and failures while inserting end in the
                // warning dialog.
                var content = System.IO.File.ReadAllText(dialog.FileName);
                await InsertSnippetAsync(ComposeInsertions.TextFromFile(dialog.FileName, content));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Datei konnte nicht gelesen werden:{0}{1}", Environment.NewLine, ex.Message),
                    L.T("Text aus Datei einfügen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        void rbnStyle_Click(object sender, EventArgs e)
        {
            // The control's Tag holds the block tag passed to formatBlock. Controls without a
            // string Tag are ignored.
            if (sender is Control { Tag: string tag })
            {
                editor.ExecAsync("formatBlock", tag);
            }
        }

        void rbnSelectAll_Click(object sender, EventArgs e)
        {
            editor.SelectAll();
        }

        // --- Überprüfen-Register ---

        void rbnUndo_Click(object sender, EventArgs e)
        {
            // Focus goes back to the editor so the user can keep typing after undo; redo does the
            // same.
            editor.Undo();
            editor.FocusEditor();
        }

        void rbnRedo_Click(object sender, EventArgs e)
        {
            editor.Redo();
            editor.FocusEditor();
        }

        void rbnFind_Click(object sender, EventArgs e)
        {
            OpenFind(replace: false);
        }

        void rbnReplace_Click(object sender, EventArgs e)
        {
            OpenFind(replace: true);
        }

        /// <summary>
        /// Find and replace share one dialog, and the flag picks the mode it opens in.
        /// </summary>
        void OpenFind(bool replace)
        {
            FindReplaceDialog.Open(this, editor, replace);
        }

        void rbnSpelling_Click(object sender, EventArgs e)
        {
            // The editor's SpellCheck value is the one that counts. After toggling it, the subject
            // field's spelling component and the ribbon check state are copied from it.
            editor.SpellCheck = !editor.SpellCheck;
            _subjectSpelling.Enabled = editor.SpellCheck;
            rbnSpelling.Checked = editor.SpellCheck;
            lblStatus.Text = editor.SpellCheck
                ? L.T("Rechtschreibprüfung eingeschaltet – Fehler werden rot unterstrichen, Vorschläge per Rechtsklick.")
                : L.T("Rechtschreibprüfung ausgeschaltet.");
        }

        async void rbnWordCount_Click(object sender, EventArgs e)
        {
            // SelectionOnly says whether the counts cover only the selection, and the dialog
            // header names the scope that was counted. The N0 format adds group separators for the
            // current culture, e.g. 12345 words as "12,345" or "12.345".
            var counts = await editor.GetTextStatisticsAsync();
            var label = counts.SelectionOnly ? L.T("Markierung") : L.T("Nachrichtentext");
            MessageBox.Show(this,
                label + Environment.NewLine + Environment.NewLine
                + L.T("Wörter: {0:N0}", counts.Words) + Environment.NewLine
                + L.T("Zeichen (ohne Leerzeichen): {0:N0}", counts.CharactersNoSpaces) + Environment.NewLine
                + L.T("Zeichen (mit Leerzeichen): {0:N0}", counts.Characters) + Environment.NewLine
                + L.T("Absätze: {0:N0}", counts.Paragraphs),
                L.T("Wörter zählen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        void rbnShortcuts_Click(object sender, EventArgs e)
        {
            var nl = Environment.NewLine;
            // Rebindable keys are formatted from their current values through KeyFormatter. Fixed
            // shortcuts are written as literal text. Tabs line up the two columns.
            MessageBox.Show(this,
                $"{KeyFormatter(SendKey)}\t{L.T("Senden")}{nl}"
                + $"{KeyFormatter(SaveKey)}\t\t{L.T("Speichern (Entwurf)")}{nl}"
                + $"{KeyFormatter(PrintKey)}\t\t{L.T("Drucken")}{nl}"
                + $"{KeyFormatter(CloseKey)}\t\t{L.T("Schließen")}{nl}{nl}"
                + $"{L.T("")}\t{L.T("Fett / Kursiv / Unterstrichen")}{nl}"
                + $"{L.T("Strg+Umschalt+C / V")}\t{L.T("Format kopieren / übertragen")}{nl}"
                + $"Strg+K\t\t{L.T("Link einfügen")}{nl}"
                + $"{L.T("")}\t{L.T("Rückgängig / Wiederholen")}{nl}"
                + $"{KeyFormatter(FindKey)}\t\t{L.T("Suchen")}{nl}"
                + $"{KeyFormatter(ReplaceKey)}\t\t{L.T("Ersetzen")}{nl}"
                + $"Strg+A\t\t{L.T("Alles markieren")}{nl}{nl}"
                + $"F3\t\t{L.T("Schnellbaustein einfügen (Namen vorher tippen)")}{nl}"
                + $"Win+H\t\t{L.T("Diktieren (Windows-Spracheingabe)")}{nl}"
                + $"{KeyFormatter(TellMeKey)}\t\t{L.T("Was möchten Sie tun? (Befehl suchen)")}{nl}{nl}"
                + L.T("Senden, Speichern, Drucken, Schließen und „Was möchten Sie tun?“ lassen sich unter Datei → Optionen → Tastenkürzel ändern."),
                L.T("Tastenkombinationen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        void rbnHelpQuickParts_Click(object sender, EventArgs e)
        {
            var nl = Environment.NewLine;
            // A static help text for quick parts, shown as an information dialog.
            MessageBox.Show(this,
                L.T("Schnellbausteine sind vorbereitete Textblöcke (z. B. Grußformeln, Standardantworten).") + nl + nl
                + L.T("Einfügen:") + nl
                + L.T("•  Einfügen → Schnellbausteine und den Baustein wählen, oder") + nl
                + L.T("•  im Text den Namen des Bausteins (oder seinen eindeutigen Anfang) tippen und F3 drücken.") + nl + nl
                + L.T("Ist der getippte Text nicht eindeutig, erscheint die Auswahl."),
                L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // --- Format übertragen ---

        void formatPainter_Click(object sender, EventArgs e)
        {
            // A single click toggles: it stops an active painter, or starts one with false. A
            // double click starts one with true.
            if (editor.FormatPainterActive)
            {
                editor.StopFormatPainterAsync();
            }
            else
            {
                editor.StartFormatPainterAsync(false);
            }
            editor.FocusEditor();
        }

        void formatPainter_DoubleClick(object sender, EventArgs e)
        {
            editor.StartFormatPainterAsync(true);
            editor.FocusEditor();
        }

        void editor_FormatPainterChanged(object sender, EventArgs e)
        {
            // The ribbon button and the toolbar button both mirror the editor's state through this
            // event, so they agree no matter where the painter was started or stopped.
            rbnFormatPainter.Checked = editor.FormatPainterActive;
            btnFormatPainter.Checked = editor.FormatPainterActive;
        }

        // --- Editor-Registerkarte Start ---

        void formatCommand_Click(object sender, EventArgs e)
        {
            // The control's Tag holds the editor command name. Controls without a string Tag do
            // nothing.
            if (sender is Control { Tag: string command })
            {
                editor.ExecAsync(command);
            }
        }

        // --- Format-Symbolleiste: Schrift ---

        void cmbFontFamily_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While _suppressFontEvents is set, selection changes are not passed to the editor.
            // Code that sets the combo box itself therefore does not send a font command.
            if (_suppressFontEvents)
            {
                return;
            }
            if (cmbFontFamily.SelectedItem is string family)
            {
                editor.SetFontFamilyAsync(family);
            }
        }

        void cmbFontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressFontEvents)
            {
                return;
            }
            // Only entries that parse as a number are applied, using the current culture. For
            // example, "10,5" becomes 10.5 under German settings but 105 under English ones.
            if (double.TryParse(cmbFontSize.SelectedItem as string, out var size))
            {
                editor.SetFontSizeAsync(size);
            }
        }

        /// <summary>
        /// The colour picker gets the editor command that applies the picked colour: foreColor for
        /// text, hiliteColor for highlight.
        /// </summary>
        void btnTextColor_Click(object sender, EventArgs e) => PickColor("foreColor");

        void btnHighlight_Click(object sender, EventArgs e) => PickColor("hiliteColor");

        // --- Einfügen-Symbolleiste ---

        void btnLink_Click(object sender, EventArgs e) => InsertLinkAsync();

        void btnImage_Click(object sender, EventArgs e) => InsertInlineImageAsync();

        void btnQuote_Click(object sender, EventArgs e) => editor.ExecAsync("formatBlock", "blockquote");

        // --- Kopfbereich ---

        static string ProviderName(EmailProvider provider) => provider switch
        {
            EmailProvider.Graph => "Microsoft Graph",
            EmailProvider.Outlook => L.T("Outlook (lokal)"),
            _ => "SMTP"
        };

        void txtSubject_TextChanged(object sender, EventArgs e)
        {
            // Subject edits mark the draft dirty and refresh the window title, which depends on
            // the subject.
            MarkDirty();
            UpdateTitle();
        }

        // Absender nach Wahl/Tipp nicht mehr automatisch ersetzen.
        void cmbFrom_SelectionChangeCommitted(object sender, EventArgs e) => _fromChosenByUser = true;

        /// <summary>
        /// Any change typed into the sender box counts as a user choice. From then on
        /// ApplySenderSuggestionAsync leaves the sender alone.
        /// </summary>
        void cmbFrom_TextUpdate(object sender, EventArgs e) => _fromChosenByUser = true;

        // Aktuellen Absender als Vorgabe für diese Empfänger speichern.
        async void btnSenderMemory_Click(object sender, EventArgs e)
        {
            // Without a handler the button does nothing. Otherwise the handler gets the form, the
            // button, the current sender and a copied list of the To recipients.
            if (SenderMemoryHandler == null)
            {
                return;
            }
            try
            {
                await SenderMemoryHandler(this, btnSenderMemory, From, boxTo.Recipients.ToList());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Der Absender konnte nicht gespeichert werden:") + Environment.NewLine + ex.Message,
                    L.T("Absender"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Stellt anhand der Empfänger den passenden Absender ein – nur solange der Nutzer ihn
        /// nicht bewusst gewählt hat, jede Empfänger-Adresse nur einmal und nie zurück zum Standard.
        /// </summary>
        async Task ApplySenderSuggestionAsync()
        {
            // Three gates: Load must have reached the sender step, the user must not have chosen a
            // sender, and a provider must exist.
            if (!_senderReady || _fromChosenByUser || SenderSuggestionProvider == null)
            {
                return;
            }

            var key = SignatureRecipientsKey();
            if (key == _senderRecipients)
            {
                return; // Diese Empfänger wurden schon (erfolglos) abgefragt.
            }
            _senderRecipients = key;

            // An empty To list updates the key but asks nothing, so adding recipients later starts
            // a fresh query.
            if (boxTo.Recipients.Count == 0)
            {
                return;
            }

            // Each call takes a new request number. If a later recipient change starts another
            // call while this one waits, the older answer fails the check below and is dropped.
            var request = ++_senderRequest;
            EmailContact? suggestion;
            try
            {
                suggestion = await SenderSuggestionProvider(boxTo.Recipients.ToList());
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, L.T("Standardabsender konnte nicht gelesen werden"));
                return;
            }

            if (request != _senderRequest || _fromChosenByUser || IsDisposed
                || suggestion == null || string.IsNullOrWhiteSpace(suggestion.Email))
            {
                return; // Inzwischen neuere Abfrage, Nutzer-Wahl, Schließen oder kein Treffer.
            }
            if (string.Equals(From.Email, suggestion.Email, StringComparison.OrdinalIgnoreCase))
            {
                return; // Bestätigt nur, was bereits eingestellt ist.
            }

            // Die Anzeige des passenden Eintrags der Liste übernehmen, sonst den ermittelten Namen.
            var display = FormatContact(suggestion);
            // Looks for a list entry whose first parsed address matches the suggested e-mail,
            // ignoring case, and shows that entry's text. If none matches, the formatted
            // suggestion is shown. Setting Text raises cmbFrom_TextChanged, which then adapts
            // signature and font.
            cmbFrom.Text = cmbFrom.Items.Cast<object>()
                .Select(i => i.ToString() ?? string.Empty)
                .FirstOrDefault(i => string.Equals(
                        RecipientBox.ParseAddresses(i).FirstOrDefault()?.Email,
                        suggestion.Email, StringComparison.OrdinalIgnoreCase))
                    ?? display;
        }

        void cmbFrom_TextChanged(object sender, EventArgs e)
        {
            MarkDirty();
            // Signatur und Schrift passen sich an, solange der Nutzer sie nicht eigenhändig wählt.
            _ = ApplyDefaultSignatureAsync();
            _ = ApplySenderFontAsync();
        }

        async Task ApplySenderFontAsync()
        {
            // Nothing happens until Load has set _senderFontReady, or when no provider is given.
            if (!_senderFontReady || SenderFontProvider == null)
            {
                return;
            }

            var sender = From;
            // The last sender is remembered by address, ignoring case, so repeated text changes
            // for the same address do not reapply the font.
            if (string.Equals(sender.Email, _fontSender, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The address is stored before the provider is called, so a failing provider is not
            // asked again for the same sender.
            _fontSender = sender.Email;

            MailBaseFont? font;
            try
            {
                // The provider is called synchronously. A null result falls back to
                // MailBaseFont.Default, so switching to a sender without its own font resets the
                // base font.
                font = SenderFontProvider(sender);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, L.T("Schrift des Absenders konnte nicht gelesen werden"));
                return;
            }
            await ApplyBaseFontAsync(font ?? MailBaseFont.Default);
        }

        // --- Signatur des Absenders, Vorschlag aus den Empfängern ---

        string SignatureRecipientsKey()
            => string.Join(";", boxTo.Recipients
                .Select(c => (c.Email ?? string.Empty).Trim().ToLowerInvariant())
                .OrderBy(e => e, StringComparer.Ordinal));

        /// <summary>
        /// Ersetzt die Signatur am Mailende auf Basis von Absender und Empfängern – solange der
        /// Nutzer den Absender nicht bewusst gewählt hat. Eigene Signaturen bleiben unangetastet.
        /// </summary>
        async Task ApplyDefaultSignatureAsync(bool recipientsChanged = false)
        {
            // _defaultSignatureApplied is set in Load only after the initial signature is in the
            // body. Until then, nothing is replaced.
            if (!_defaultSignatureApplied || DefaultSignatureProvider == null)
            {
                return;
            }

            var sender = From;
            var key = SignatureRecipientsKey();
            // There are two triggers. A recipient change acts only when the key changed and the
            // user has not picked a signature. A sender change acts whenever the address differs,
            // and it clears the user's pick first.
            if (recipientsChanged)
            {
                if (_signatureChosen || key == _signatureRecipients)
                {
                    return; // Adressen unverändert oder Signatur bewusst gewählt – nicht anfassen.
                }
            }
            else
            {
                if (string.Equals(sender.Email, _signatureSender, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _signatureChosen = false; // Neuer Absender setzt die eigene Wahl zurück.
            }
            // Sender and key are both recorded before the await, so the next event compares
            // against this request even if the provider fails.
            _signatureSender = sender.Email;
            _signatureRecipients = key;

            // The same request-number scheme as the sender suggestion: a newer call makes this
            // answer stale.
            var request = ++_signatureRequest;
            string? signature;
            try
            {
                signature = await DefaultSignatureProvider(sender, boxTo.Recipients.ToList());
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, L.T("Signatur des Absenders konnte nicht gelesen werden"));
                return;
            }
            if (request != _signatureRequest || _signatureChosen || IsDisposed)
            {
                return; // Inzwischen jüngere Abfrage, neue Wahl des Nutzers oder geschlossen.
            }
            // An empty answer keeps the current signature. An identical one would only cause a
            // needless replace.
            if (string.IsNullOrWhiteSpace(signature) || signature == _currentSignature)
            {
                return;
            }

            if (_signatureAppended)
            {
                _defaultSignature = signature; // neue Grundlage fürs spätere Übernehmen
            }
            await ReplaceSignatureAsync(signature);
        }

        void recipientBox_RecipientsChanged(object sender, EventArgs e)
        {
            MarkDirty();
            // Only the To box drives greetings, sender suggestion and signature. Cc and Bcc
            // changes only mark the draft dirty.
            if (ReferenceEquals(sender, boxTo))
            {
                // Greetings wait for Load to set _greetingsReady. The sender and signature updates
                // check their own flags inside.
                if (_greetingsReady)
                {
                    _ = UpdateGreetingsAsync();
                }
                _ = ApplySenderSuggestionAsync();
                _ = ApplyDefaultSignatureAsync(recipientsChanged: true);
            }
        }

        // --- Anrede ---

        async void lnkGreetingSave_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var entry = PendingGreeting();
            // With no pending entry or no saver, the link does nothing.
            if (entry == null || GreetingSaver == null)
            {
                return;
            }
            try
            {
                // On success the greeting is kept but no longer flagged as a suggestion. On
                // failure it stays a suggestion, and the display is refreshed in both cases.
                await GreetingSaver(entry.Contact, entry.Greeting!.Text);
                entry.Greeting = entry.Greeting with { IsSuggestion = false };
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Anrede konnte nicht gespeichert werden:")
                    + Environment.NewLine + ex.Message, L.T("Anrede"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            await ApplyGreetingsAsync();
        }

        async void lnkGreetingEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var entry = PendingGreeting();
            if (entry == null)
            {
                return;
            }
            // With pending true, the current suggestion is offered as starting text. A cancelled
            // dialog then clears the greeting instead of keeping it.
            await EditGreetingAsync(entry, pending: true);
        }

        void rbnSalutation_Click(object sender, EventArgs e)
        {
            if (GreetingEditor == null)
            {
                return;
            }
            var entries = CurrentGreetingEntries(create: true);
            if (entries.Count == 0)
            {
                MessageBox.Show(this, L.T("Zuerst Empfänger in „An“ eingeben"), L.T("Anrede"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // One recipient opens the editor directly. Several recipients first get a menu to
            // choose whose greeting to edit.
            if (entries.Count == 1)
            {
                _ = EditGreetingAsync(entries[0], pending: false);
                return;
            }

            // Mehrere Empfänger: wen soll der Dialog vorbelegen?
            var menu = new ContextMenuStrip();
            MailTheme.Apply(menu);
            foreach (var entry in entries)
            {
                var row = entry; // je Eintrag eine eigene Zuordnung für den Handler
                var label = string.IsNullOrWhiteSpace(entry.Contact.Name)
                    ? entry.Contact.Email
                    : entry.Contact.Name;
                // Ampersands are doubled so a name like "A & B" shows literally instead of as a
                // mnemonic.
                menu.Items.Add(label.Replace("&", "&&"), null, (_, _) => _ = EditGreetingAsync(row, pending: false));
            }
            // Disposal is deferred through BeginInvoke, so it runs after the Closed event has
            // finished rather than inside it.
            menu.Closed += (_, _) => BeginInvoke(menu.Dispose);
            // The menu opens directly below the ribbon button.
            menu.Show(rbnSalutation, new System.Drawing.Point(0, rbnSalutation.Height));
        }

        async Task EditGreetingAsync(GreetingEntry entry, bool pending)
        {
            if (GreetingEditor == null)
            {
                return;
            }
            // Only a loaded greeting is offered as starting text, and a mere suggestion only when
            // pending. Otherwise the editor opens with null.
            var existing = entry.Loaded && entry.Greeting != null && (pending || !entry.Greeting.IsSuggestion)
                ? entry.Greeting.Text
                : null;
            string? edited;
            try
            {
                edited = await GreetingEditor(this, entry.Contact, existing);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Anrede konnte nicht geändert werden:")
                    + Environment.NewLine + ex.Message, L.T("Anrede"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (edited == null && !pending)
            {
                return; // Dialog abgebrochen – nichts ändern.
            }
            // Whitespace-only input removes the greeting. Other text is trimmed and stored as
            // confirmed, e.g. "  Dear Anna, " becomes "Dear Anna,". Loaded is set so later edits
            // offer this text.
            entry.Greeting = string.IsNullOrWhiteSpace(edited) ? null
                : new MailGreeting(edited.Trim(), IsSuggestion: false);
            entry.Loaded = true;
            await ApplyGreetingsAsync();
        }

        async void lnkGreetingReject_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var entry = PendingGreeting();
            if (entry == null)
            {
                return;
            }
            // Rejecting only drops the greeting on this entry; nothing is saved.
            entry.Greeting = null;
            await ApplyGreetingsAsync();
        }

        /// <summary>
        /// Each picker fills its own recipient box, labelled with the field name.
        /// </summary>
        void btnPickTo_Click(object sender, EventArgs e) => PickContact(boxTo, L.T("An"));

        void btnPickCc_Click(object sender, EventArgs e) => PickContact(boxCc, L.T("Cc"));

        void btnPickBcc_Click(object sender, EventArgs e) => PickContact(boxBcc, L.T("Bcc"));

        // --- Editor-Ereignisse ---

        void attachments_AttachmentsChanged(object sender, EventArgs e)
        {
            // Attachment changes mark the draft dirty and refresh the status line.
            MarkDirty();
            UpdateStatus();
        }

        void editor_ContentChanged(object sender, EventArgs e) => MarkDirty();

        /// <summary>
        /// The editor's send request, such as Ctrl+Enter, starts sending without waiting for it to
        /// finish.
        /// </summary>
        void editor_SendRequested(object sender, EventArgs e) => SendAsync();

        void editor_LinkRequested(object sender, EventArgs e) => InsertLinkAsync();

        async void NewMailForm_Load(object sender, EventArgs e)
        {
            // The wait cursor stays until the finally block, whichever way loading ends.
            Cursor = Cursors.WaitCursor;
            try
            {
                await editor.InitializeAsync();
                // Without rich editing, the format bar is hidden and the editor's reason appears
                // in the status bar.
                if (!editor.IsRichAvailable)
                {
                    SetFormatBarVisible(false);
                    lblStatus.Text = editor.RichUnavailableReason ?? string.Empty;
                }

                await ApplyUserSettingsAsync();
                await FillSenderListAsync();
                // _senderFontReady is set only after the sender list is filled, and the font for
                // the current sender is applied right away.
                _senderFontReady = true;
                await ApplySenderFontAsync();

                // Features whose provider or database is missing are hidden instead of failing
                // when clicked.
                rbnSaveDefaultFrom.Visible = MailDb != null;
                rbnDefaultFont.Visible = MailDb != null || SenderFontSaver != null;
                grpMeeting.Visible = MeetingSuggestionProvider != null;
                rbnOutlookItem.Visible = OutlookItemProvider != null;
                rbnChart.Visible = rbnSmartArt.Visible = rbnWordArt.Visible = rbnPoll.Visible = InsertObjectProvider != null;

                // Einstellungen des Editors aus der Sprache und den mitgegebenen Optionen übernehmen.
                editor.DefaultFontMenuText = SenderFontSaver != null ? L.T("Als Standardschrift für dieses Konto festlegen")
                    : MailDb != null ? L.T("Als Standardschrift für dieses empfangende Konto festlegen") : null;
                // A null menu text is passed when the matching feature is unavailable.
                editor.SaveQuickPartMenuText = CanSaveQuickPart ? L.T("Auswahl als Schnellbaustein speichern…") : null;
                editor.QuoteSelectionMenuText = QuoteFormatter != null ? L.T("Markierung als Zitat einfügen") : null;
                editor.CitationSuggestionsMenuText = CitationSuggestionProvider != null ? L.T("Antworten zum Zitat vorschlagen…") : null;
                UpdateRibbonState();

                // The initial signature comes from DefaultSignatureHtml or, when that is null,
                // from the database. Sender and recipient key are recorded now, so
                // ApplyDefaultSignatureAsync does not react to the state the form opened with.
                _defaultSignature = DefaultSignatureHtml ?? await DatabaseDefaultSignatureAsync();
                _defaultSignatureApplied = true;
                _signatureSender = From.Email;
                _signatureRecipients = SignatureRecipientsKey();
                // The signature is appended when one exists, or when a provider might supply one
                // later.
                if (!string.IsNullOrWhiteSpace(_defaultSignature) || DefaultSignatureProvider != null)
                {
                    var body = await editor.GetHtmlAsync();
                    await editor.SetHtmlAsync(AppendDefaultSignature(body));
                }
                btnSenderMemory.Visible = SenderMemoryHandler != null;
                rbnSalutation.Visible = GreetingEditor != null;
                // With SuggestSenderOnOpen the key is null, so the call below asks the provider
                // about the opening recipients. Otherwise those recipients count as handled, and
                // only later changes bring a suggestion.
                _senderRecipients = SuggestSenderOnOpen ? null : SignatureRecipientsKey();
                _senderReady = true;
                await ApplySenderSuggestionAsync();
                // The steps after this line run only once _shown has completed.
                await _shown.Task;
                // Database loading starts only when no provider was passed in.
                if (TemplateProvider == null)
                {
                    StartLoadingDatabaseTemplates();
                }
                if (RememberRecipients)
                {
                    _recipientHistory = TemplateCache?.GetRecipientsAsync(SignatureUserName);
                }
                if (SignatureProvider == null)
                {
                    StartLoadingDatabaseSignatures();
                }
                if (SnippetProvider == null)
                {
                    StartLoadingDatabaseSnippets();
                }
                // Variables are resolved, the caret goes to the start, and greetings are built
                // with caret placement below them.
                await ResolveVariablesAsync();
                await editor.CaretToStartAsync();
                _greetingsReady = true;
                await UpdateGreetingsAsync(caretBelow: true);
                // The dirty flag is cleared last. The steps above change the body and may raise
                // ContentChanged, which would otherwise mark a fresh mail as modified.
                _dirty = false;

                if (editor.IsRichAvailable)
                {
                    lblStatus.Text = L.T("Strg+Enter sendet   ·   Dateien können in das Fenster gezogen werden");
                }
                UpdateStatus();
                UpdateTitle();
                // Focus moves to the start target only if loading did not leave it elsewhere: no
                // target set, the target or sender box already focused, or no active control.
                if (_startFocusTarget == null || _startFocusTarget.ContainsFocus
                    || cmbFrom.ContainsFocus || ActiveControl == null)
                {
                    FocusStartTarget();
                }
            }
            finally
            {
                Cursor = Cursors.Default;
                // TrySetResult in finally releases everyone waiting on _bodyReady even when
                // loading throws, and a second completion does nothing.
                _bodyReady.TrySetResult(true);
            }
        }
    }
}
