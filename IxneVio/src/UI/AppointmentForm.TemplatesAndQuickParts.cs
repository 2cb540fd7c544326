/*
 * Handles the appointment editor's ribbon commands, its template, signature and quick-part menus,
 * keyboard shortcuts and the save prompt on close. The menus read the library only through
 * Library, which gives a value once the _library task has completed successfully; until then
 * LibraryState supplies a disabled status entry. Quick parts arrive by two paths: F3 in the editor
 * matches the text before the caret, and when no single snippet matches it sets _quickPartFilter
 * and opens ctxQuickParts, whose Opening handler filters by it and whose Closed handler clears it.
 * _quickPartLength is set before InsertQuickPartAsync runs and tells it how many typed characters
 * to replace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.MailClient.Compose;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI
{
    public partial class AppointmentForm : Form
    {
        /// <summary>Datei-Einfügen-Dialog: Textdatei in den Text einfügen.</summary>
        private async void rbnTextFromFile_Click(object sender, EventArgs e)
        {
            // Stops when RequireHtml reports false, before any dialog opens.
            if (!RequireHtml()) return;
            using OpenFileDialog dialog = new()
            {
                Filter = L.T("Textdateien (*.txt;*.htm;*.html;*.csv;*.md)|*.txt;*.htm;*.html;*.csv;*.md|Alle Dateien (*.*)|*.*"),
                Title = L.T("Text aus Datei einfügen")
            };
            // Cancelling the dialog leaves the text untouched.
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // Reading and inserting share one try block, so a missing or locked file and a
                // failed insertion both end in the warning below rather than escaping the async
                // void handler.
                await InsertSnippetAsync(ComposeInsertions.TextFromFile(dialog.FileName, File.ReadAllText(dialog.FileName)));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Die Datei konnte nicht gelesen werden:{0}{1}", Environment.NewLine, ex.Message),
                    L.T("Text aus Datei einfügen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Rechtschreibprüfung ein/aus – für den Betrefftext mitschalten.</summary>
        private void rbnSpelling_Click(object sender, EventArgs e)
        {
            editor.SpellCheck = !editor.SpellCheck;
            // The subject line's spell checker follows the editor's new state, so both are always
            // switched together.
            _subjectSpelling.Enabled = editor.SpellCheck;
            rbnSpelling.Checked = editor.SpellCheck;
            ShowHint(editor.SpellCheck
                ? L.T("Rechtschreibprüfung eingeschaltet – Fehler werden rot unterstrichen, Vorschläge per Rechtsklick.")
                : L.T("Rechtschreibprüfung ausgeschaltet."));
        }

        /// <summary>Wörter zählen – zeigt die Zählung in einem Meldungsfenster an, verändert nichts.</summary>
        private async void rbnWordCount_Click(object sender, EventArgs e)
        {
            // The statistics cover the selection when there is one; SelectionOnly picks the
            // heading "Markierung" or "Beschreibung" for the message.
            var stats = await editor.GetTextStatisticsAsync();
            string breite = Environment.NewLine;
            // {0:N0} prints counts with the current culture's group separator and no decimals, so
            // 12345 words appear as a grouped whole number.
            MessageBox.Show(this,
                (stats.SelectionOnly ? L.T("Markierung") : L.T("Beschreibung")) + breite + breite +
                L.T("Wörter: {0:N0}", stats.Words) + breite +
                L.T("Zeichen (ohne Leerzeichen): {0:N0}", stats.CharactersNoSpaces) + breite +
                L.T("Zeichen (mit Leerzeichen): {0:N0}", stats.Characters) + breite +
                L.T("Absätze: {0:N0}", stats.Paragraphs),
                L.T("Wörter zählen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Diktieren: fokussiert den Editor und startet die Windows-Spracheingabe (Win+H).</summary>
        private async void rbnDictate_Click(object sender, EventArgs e)
        {
            editor.FocusEditor();
            await Task.Delay(200); // Fokus im Editor erst setzen lassen
            // Start's boolean result picks between the started hint and the failure hint.
            ShowHint(WindowsDictation.Start()
                ? L.T("Spracheingabe gestartet – erneut auf „Diktieren“ klicken oder Win+H drücken beendet sie.")
                : L.T("Die Windows-Spracheingabe konnte nicht gestartet werden (Win+H)."));
        }

        /// <summary>Liste der Tastenkombinationen.</summary>
        private void rbnShortcuts_Click(object sender, EventArgs e)
        {
            string z = Environment.NewLine;
            // Only lists the keys; Ctrl+S, Ctrl+P, Alt+Q and Esc are handled in
            // AppointmentForm_KeyDown. The tab counts differ so that short and long key names line
            // up in one column.
            MessageBox.Show(this,
                "Strg+S\t\t" + L.T("Speichern") + z +
                "Strg+P\t\t" + L.T("Drucken") + z +
                "Esc\t\t" + L.T("Schließen") + z + z +
                L.T("Strg+F/Strg+U/Strg+I") + "\t" + L.T("Fett / Kursiv / Unterstrichen") + z +
                L.T("Strg+Umschalt+C / V") + "\t" + L.T("Format kopieren / übertragen") + z +
                "Strg+K\t\t" + L.T("Link einfügen") + z +
                L.T("Strg+Z/Y") + "\t" + L.T("Rückgängig / Wiederholen") + z +
                "Strg+A\t\t" + L.T("Alles markieren") + z + z +
                "F3\t\t" + L.T("Schnellbaustein einfügen (Namen vorher tippen)") + z +
                "Win+H\t\t" + L.T("Diktieren (Windows-Spracheingabe)") + z +
                "Alt+Q\t\t" + L.T("Was möchten Sie tun? (Befehl suchen)"),
                L.T("Tastenkombinationen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // ---- Listen ----
        private ComposeLibrary Library =>
            _library is { IsCompletedSuccessfully: true } task ? task.Result : null;

        /// <summary>Statuszeile fuer noch nicht geladene oder fehlgeschlagene Bibliotheken; null wenn sie da ist.</summary>
        private ToolStripMenuItem LibraryState(string loadingText)
        {
            // A faulted load gives a disabled entry with the innermost exception message, or an
            // empty text when no exception is attached.
            if (_library is { IsFaulted: true } task)
                return new ToolStripMenuItem(L.T("Nicht verfügbar: {0}", task.Exception?.GetBaseException().Message ?? string.Empty)) { Enabled = false };
            // Any other state without a loaded library, including a missing, running or cancelled
            // task, shows the loading text; null tells the caller the library is ready.
            return Library == null ? new ToolStripMenuItem(loadingText) { Enabled = false } : null;
        }

        private void ctxTemplate_Opening(object sender, CancelEventArgs e)
        {
            // The menu is rebuilt on every opening, so it reflects the library as it is at that
            // moment.
            ctxTemplate.Items.Clear();
            var status = LibraryState(L.T("Vorlagen werden geladen..."));
            if (status != null) { ctxTemplate.Items.Add(status); }
            else
            {
                try
                {
                    // TemplateMenu runs inside try so a failure becomes a disabled menu entry (see
                    // the catch) instead of breaking the menu.
                    var templates = _host.Compose.TemplateMenu(Library);
                    if (templates.Count == 0)
                        ctxTemplate.Items.Add(new ToolStripMenuItem(L.T("Keine Vorlagen hinterlegt")) { Enabled = false });
                    foreach (var template in templates)
                    {
                        // Copied into a local so each click handler captures its own template's
                        // Id.
                        string vorlageId = template.Id;
                        // A blank description falls back to the Id as the entry text.
                        ctxTemplate.Items.Add(new ToolStripMenuItem(
                            string.IsNullOrWhiteSpace(template.Description) ? vorlageId : template.Description, null,
                            async (_, _) => await ApplyTemplateAsync(vorlageId)));
                    }
                }
                catch (Exception ex)
                {
                    ctxTemplate.Items.Add(new ToolStripMenuItem(ex.Message) { Enabled = false });
                }
            }
            // The manage entries are re-added after Clear, so they end the menu in every case,
            // including loading, failure and empty.
            ctxTemplate.Items.Add(miManageTemplatesSeparator);
            ctxTemplate.Items.Add(miManageTemplates);
        }

        private async Task ApplyTemplateAsync(string id)
        {
            // Returns silently when there is no host, the library is not loaded yet or RequireHtml
            // refuses.
            if (_host == null || Library == null || !RequireHtml()) return;
            try
            {
                // dropped receives how many template attachments could not be carried over, since
                // appointments take none.
                var inhalt = _host.Compose.LoadTemplateContent(id, Library, out int dropped);
                if (inhalt == null) return;
                var (subject, body) = inhalt.Value;
                // The template subject fills the subject box only when the box is blank and the
                // template has one, so a subject already typed is kept.
                if (string.IsNullOrWhiteSpace(txtSubject.Text) && subject.Length > 0)
                    txtSubject.Text = subject;
                // The body is inserted through InsertHtmlAsync, not by replacing the whole text.
                await editor.InsertHtmlAsync(body);
                if (dropped > 0)
                    ShowHint(L.T("Termine haben keine Anhänge – {0} Anhang/Anhänge der Vorlage wurden nicht übernommen.", dropped));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, L.T("Vorlage"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void miManageTemplates_Click(object sender, EventArgs e)
        {
            // Without a host nothing happens.
            _host?.Compose.ManageTemplates(this);
        }

        private void ctxSignature_Opening(object sender, CancelEventArgs e)
        {
            ctxSignature.Items.Clear();
            var status = LibraryState(L.T("Signaturen werden geladen..."));
            // A null status means the library is loaded, which is why Library is accessed with the
            // null-forgiving operator below.
            if (status != null) ctxSignature.Items.Add(status);
            else if (Library!.Signatures.Count == 0)
                ctxSignature.Items.Add(new ToolStripMenuItem(L.T("Keine Signatur hinterlegt")) { Enabled = false });
            else
                foreach (var signature in Library.Signatures)
                {
                    // Copied into a local so each entry replaces the signature with its own HTML.
                    string signatureHtml = signature.Html;
                    ctxSignature.Items.Add(new ToolStripMenuItem(signature.Name, null,
                        async (_, _) => await ReplaceSignatureAsync(signatureHtml)));
                }
            ctxSignature.Items.Add(miManageSignaturesSeparator);
            ctxSignature.Items.Add(miManageSignatures);
        }

        /// <summary>Ersetzt per Klick die bisherige Signatur im Entwurf durch die gewählte.</summary>
        private async Task ReplaceSignatureAsync(string html)
        {
            if (!RequireHtml()) return;
            // The previous signature is captured before the field is overwritten, because the
            // editor needs both the old and the new HTML to swap them under _signatureId.
            string current = _currentSignature;
            _currentSignature = html;
            // Ersetzt die bisherige Signatur unter dem festen Signatur-Container dieses Formulars.
            await editor.ReplaceSignatureAsync(_signatureId, current, html);
        }

        private async void miManageSignatures_Click(object sender, EventArgs e)
        {
            if (_host == null || Library == null) return;
            try
            {
                // Errors from the management dialog are reported through Program.ShowError rather
                // than escaping the async void handler.
                await _host.Compose.ManageSignaturesAsync(this, Library);
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Signaturen"), ex);
            }
        }

        /// <summary>Schnellbausteine der geladenen Bibliothek; leer, solange sie nicht da ist.</summary>
        private List<MailSnippet> Snippets() =>
            Library != null ? ComposeService.Snippets(Library) : new List<MailSnippet>();

        private void ctxQuickParts_Opening(object sender, CancelEventArgs e)
        {
            // Unlike the template and signature menus, the manage entry and its separator stand at
            // the top here, ahead of any status or list.
            ctxQuickParts.Items.Clear();
            ctxQuickParts.Items.Add(miManageQuickParts);
            ctxQuickParts.Items.Add(miManageQuickPartsSeparator);
            var snippets = Snippets();
            var status = LibraryState(L.T("Schnellbausteine werden geladen..."));
            // While the library is loading or failed, only the manage entry and the status line
            // are shown.
            if (status != null) { ctxQuickParts.Items.Add(status); return; }
            if (snippets.Count == 0)
            {
                ctxQuickParts.Items.Add(new ToolStripMenuItem(L.T("Keine Schnellbausteine hinterlegt")) { Enabled = false });
                return;
            }

            // Without a filter every snippet is offered and laenge stays 0, so a chosen snippet is
            // inserted at the caret without replacing anything.
            var matched = snippets;
            int laenge = 0; // Zeichen vor der Einfuegemarke, die der Baustein ersetzt
            if (_quickPartFilter != null)
            {
                // Nur die Bausteine anbieten, die zum angefangenen Text vor der Einfuegemarke passen.
                (matched, laenge) = NewMailForm.FilterQuickParts(_quickPartFilter, snippets);
                // Nothing matches: the hint quotes only the last whitespace-separated word of the
                // filter, e.g. "Mit freundlichen Gr" shows "Gr".
                if (matched.Count == 0)
                {
                    string angefangen = _quickPartFilter.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? string.Empty;
                    ctxQuickParts.Items.Add(new ToolStripMenuItem(L.T("Kein Schnellbaustein beginnt mit „{0}“", angefangen)) { Enabled = false });
                }
            }

            if (matched.Count > 0)
            {
                // Stored for InsertQuickPartAsync, which runs later when an entry is clicked.
                _quickPartLength = laenge;
                // The list control is created on first use and reused for every later opening.
                _quickPartsList ??= new QuickPartsList(ctxQuickParts, InsertQuickPartAsync);
                _quickPartsList.AddTo(matched);
                ctxQuickParts.Items.Add(new ToolStripSeparator());
                ctxQuickParts.Items.Add(new ToolStripMenuItem(
                    L.T("Tipp: Namen (oder Anfang) tippen und F3 drücken")) { Enabled = false });
            }
        }

        private async Task InsertQuickPartAsync(MailSnippet snippet)
        {
            if (!RequireHtml()) return;
            // With a positive length that many characters before the caret give way to the
            // snippet, e.g. 3 replaces the three letters typed as its name; with 0 the snippet is
            // simply inserted.
            if (_quickPartLength > 0)
                await editor.ReplaceQuickPartAsync(_quickPartLength, snippet.Html);
            else
                await editor.InsertHtmlAsync(snippet.Html);
            // Both callers set _quickPartLength just before this runs: the F3 path directly, the
            // menu in its Opening handler whenever it lists any snippet.
            ShowHint(L.T("Schnellbaustein „{0}“ eingefügt.", snippet.Name));
        }

        private void ctxQuickParts_Opened(object sender, EventArgs e)
        {
            // Nur wenn das Menue aus dem Text heraus geoeffnet wurde, holt es den Tastaturfokus.
            _quickPartsFromEditor = editor.ContainsFocus || ActiveControl == editor;
            // Opened from the ribbon, focus stays where it is.
            if (!_quickPartsFromEditor) return;
            ctxQuickParts.Focus();
            // When the snippet list takes focus nothing more is needed; otherwise the first
            // enabled menu entry is selected so arrow keys and Enter work at once.
            if (_quickPartsList?.FocusList() == true) return;
            ctxQuickParts.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Enabled)?.Select();
        }

        private void ctxQuickParts_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Focus returns to the editor only when the menu was opened from it and closed by a
            // click or a key, not when the user clicked elsewhere.
            if (_quickPartsFromEditor && e.CloseReason is ToolStripDropDownCloseReason.ItemClicked or ToolStripDropDownCloseReason.Keyboard)
                editor.FocusEditor(); // zurueck zum Schreiben, nicht den Fokus im Nichts verlieren
            // Both are reset so the next opening from the ribbon is unfiltered and not treated as
            // coming from the editor.
            _quickPartsFromEditor = false;
            _quickPartFilter = null;
        }

        private async void miManageQuickParts_Click(object sender, EventArgs e)
        {
            // The dialog needs a loaded library; before that the click does nothing.
            if (_host == null || Library == null) return;
            try
            {
                await _host.Compose.ManageSnippetsAsync(this, Library);
            }
            catch (Exception ex)
            {
                Program.ShowError(L.T("Schnellbausteine"), ex);
            }
            // Nach dem Verwaltungsfenster zurueck in den Text.
            editor.FocusEditor();
        }

        // ---- Schnellbausteine am Cursor: F3 fügt den Baustein ein, dessen Name vor der
        //      Einfügemarke steht – so spart man sich das Menü. ----

        private async void editor_QuickPartRequested(object sender, QuickPartRequestEventArgs e)
        {
            // Waits for a library still loading so F3 pressed early can still match; a failed load
            // is swallowed here, leaving Library null and Snippets empty.
            if (_library != null) try { await _library; } catch { }
            var snippets = Snippets();

            // MatchQuickPart gives the single matching snippet, or null, together with how many
            // characters before the caret it replaces.
            var (treffer, laenge) = NewMailForm.MatchQuickPart(e.TextBeforeCaret, snippets);
            if (treffer != null)
            {
                _quickPartLength = laenge;
                await InsertQuickPartAsync(treffer);
                return;
            }

            // Library != null separates a truly empty library from a failed load; a failed load
            // falls through to the menu, whose Opening handler then shows the failure entry.
            if (snippets.Count == 0 && Library != null)
            {
                ShowHint(L.T("Es sind keine Schnellbausteine hinterlegt."));
                return;
            }
            ShowHint(L.T("Kein eindeutiger Schnellbaustein zum Text vor der Einfügemarke – bitte auswählen."));
            // The filter must be set before Show, because the Opening handler reads it to narrow
            // the list.
            _quickPartFilter = e.TextBeforeCaret;
            // The menu opens at a fixed offset of 24,24 inside the editor, not at the caret.
            ctxQuickParts.Show(editor, new Point(24, 24));
        }

        /// <summary>Speichert die markierte Auswahl unter einem abgefragten Namen als Schnellbaustein.</summary>
        private async void editor_SaveQuickPartRequested(object sender, EventArgs e)
        {
            if (_host == null || Library == null) return;
            // The selection is fetched as HTML so formatting and images are kept in the saved
            // snippet.
            string markiert = await editor.GetSelectionHtmlAsync();
            // A selection counts as empty when its plain text is only whitespace and it holds no
            // img tag, so an image-only selection may still be saved.
            if (string.IsNullOrWhiteSpace(WelnoTix.MailClient.Winform.HtmlText.ToPlainText(markiert))
                && !markiert.Contains("<img", StringComparison.OrdinalIgnoreCase))
            {
                ShowHint(L.T("Bitte zuerst den Text markieren, der als Schnellbaustein gespeichert werden soll."));
                return;
            }
            // A cancelled prompt gives null, which ?.Trim keeps null; the IsNullOrEmpty test below
            // then catches cancel and blank input alike.
            string name = PromptForText(L.T("Auswahl als Schnellbaustein speichern"),
                L.T("Name des Schnellbausteins (Kürzel für F3):"), string.Empty)?.Trim();
            if (string.IsNullOrEmpty(name)) { editor.FocusEditor(); return; }
            // Names are compared ignoring case in the current culture; on a clash the question
            // defaults to No and any answer but Yes aborts.
            if (Snippets().Any(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase))
                && MessageBox.Show(this, L.T("Es gibt bereits einen Schnellbaustein \"{0}\". Ersetzen?", name),
                    L.T("Schnellbausteine"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            { editor.FocusEditor(); return; }
            try
            {
                await _host.Compose.SaveSnippetAsync(Library, name, markiert);
                ShowHint(L.T("Schnellbaustein „{0}“ gespeichert.", name));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, L.T("Der Schnellbaustein konnte nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message),
                    L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Focus goes back to the text whether saving worked or not.
            editor.FocusEditor();
        }

        /// <summary>[?] am Einfuegen-Rand: Hilfe zu Schnellbausteinen.</summary>
        private void rbnHelpQuickParts_Click(object sender, EventArgs e)
        {
            string z = Environment.NewLine;
            MessageBox.Show(this,
                L.T("Schnellbausteine sind vorbereitete Textblöcke (z. B. Grußformeln, Standardantworten).")
                + z + z + L.T("Einfügen:")
                + z + L.T("•  Einfügen → Schnellbausteine und den Baustein wählen, oder")
                + z + L.T("•  im Text den Namen des Bausteins (oder seinen eindeutigen Anfang) tippen und F3 drücken.")
                + z + z + L.T("Ist der getippte Text nicht eindeutig, erscheint die Auswahl."),
                L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // ---- Tastatur ----

        private async void AppointmentForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData must match exactly, so e.g. Ctrl+Shift+S is not taken as save; Handled and
            // SuppressKeyPress keep the key from reaching the focused control.
            if (e.KeyData == (Keys.Control | Keys.S))
            { e.Handled = e.SuppressKeyPress = true; await SaveAsync(sendInvitation: false); }
            else if (e.KeyData == (Keys.Control | Keys.P))
            { e.Handled = e.SuppressKeyPress = true; editor.Print(); }
            else if (e.KeyData == (Keys.Alt | Keys.Q))
            { e.Handled = e.SuppressKeyPress = true; txtTellMe.Focus(); txtTellMe.SelectAll(); }
            else if (e.KeyData == Keys.Escape && txtTellMe.Focused)
            { e.Handled = e.SuppressKeyPress = true; txtTellMe.Clear(); editor.FocusEditor(); }
            else if (e.KeyData == Keys.Escape && editor.FormatPainterActive)
            { e.Handled = e.SuppressKeyPress = true; editor.StopFormatPainterAsync(); }
            else if (e.KeyData == Keys.Escape && !lstSuggest.Visible)
            { e.Handled = e.SuppressKeyPress = true; Close(); }
        }

        private async void AppointmentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // No question when closing was already confirmed, there is no host, nothing changed,
            // or work is in progress.
            if (_closeConfirmed || _host == null || !IsDirty || _busy) return;
            if (e.CloseReason is CloseReason.WindowsShutDown or CloseReason.TaskManagerClosing) return; // nicht blockieren

            var antwort = MessageBox.Show(this, L.T("Möchten Sie die Änderungen speichern?"),
                Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // No closes the form and discards the changes.
            if (antwort == DialogResult.No) return; // verwerfen und schließen

            e.Cancel = true;  // erst speichern, danach selbst schließen; bei Abbrechen offen bleiben
            // Cancel leaves mitSpeichern false and the form open; Yes saves, and a failed save
            // also keeps the form open. e.Cancel was set before the await because the closing
            // event is decided when this async void handler first yields.
            bool mitSpeichern = antwort == DialogResult.Yes;
            if (mitSpeichern) mitSpeichern = await SaveAsync(sendInvitation: false);
            // BeginInvoke runs CloseConfirmed after this handler has returned, so the form is not
            // closed from inside its own FormClosing event.
            if (mitSpeichern) BeginInvoke(new Action(CloseConfirmed));
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the components container only on an explicit dispose, not when called from
            // a finalizer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

    }
}
