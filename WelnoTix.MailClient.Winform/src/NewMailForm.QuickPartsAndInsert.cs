/*
 * Handles the compose window's ribbon commands and content insertion, and keeps ribbon toggles in
 * step with the message's priority, receipt and recipient settings and with the editor's mode.
 * Quick parts (snippets) come from the SnippetProvider delegate when one is set, and otherwise
 * from the database loader. The F3 handler stores the text before the caret in _quickPartFilter
 * for the quick-parts menu to read when it opens. That menu records in _quickPartLength how many
 * typed characters a chosen snippet replaces, and its Closed handler clears the filter again.
 * FilterQuickParts and MatchQuickPart are static text matchers that work without any UI. Tables,
 * dates, symbols, shapes and application-supplied objects all reach the editor through
 * InsertHtmlAsync and then call MarkDirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.Winform;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient
{
    public partial class NewMailForm : Form
    {
        /// <summary>
        /// Bringt Ribbon-Schalter (Prioritäten, Zusatzzeilen, Editor-Modus …) mit dem Zustand des
        /// Editors und der Nachricht in Einklang.
        /// </summary>
        private void UpdateRibbonState()
        {
            // Returns while rbnHighImportance is still null, so none of the ribbon controls below
            // are touched in that state.
            if (rbnHighImportance == null) return;

            rbnHighImportance.Checked = _priority == EmailPriority.High;
            rbnLowImportance.Checked = _priority == EmailPriority.Low;
            // The option-tab buttons copy the main importance buttons instead of reading _priority
            // again, so the two pairs always match.
            rbnOptHighImportance.Checked = rbnHighImportance.Checked;
            rbnOptLowImportance.Checked = rbnLowImportance.Checked;
            rbnReadReceipt.Checked = _requestReadReceipt;
            rbnDeliveryReceipt.Checked = _requestDeliveryReceipt;
            rbnReplyTo.Checked = _replyTo != null;
            rbnShowCc.Checked = boxCc.Visible;
            rbnShowBcc.Checked = boxBcc.Visible;

            // HTML and plain-text buttons are mutually exclusive; HTML source view additionally
            // needs the rich editor to be available and not in plain mode.
            rbnHtml.Checked = !editor.PlainTextMode;
            rbnHtml.Enabled = editor.IsRichAvailable;
            rbnPlainText.Checked = editor.PlainTextMode;
            rbnHtmlSource.Enabled = editor.IsRichAvailable && !editor.PlainTextMode;
            rbnDefaultFont.Enabled = editor.IsRichAvailable;

            // The same condition as RequireHtml: every HTML-only insertion command below is
            // enabled only when it holds.
            var html = editor.IsRichAvailable && !editor.PlainTextMode;
            rbnSpelling.Checked = editor.SpellCheck;
            rbnTable.Enabled = html;
            rbnImage.Enabled = html;
            rbnLink.Enabled = html;
            rbnMsgLink.Enabled = html;
            rbnStyleNormal.Enabled = rbnStyleHeading1.Enabled = rbnStyleHeading2.Enabled = rbnStyleHeading3.Enabled = html;
            rbnFormatPainter.Enabled = html;
            rbnParLineSpacing.Enabled = html;

            // Der Menüpunkt zum Speichern als Entwurf erscheint nur, wenn die Anwendung
            // einen Ablageort für Entwürfe bereitstellt.
            miFileSaveDraft.Visible = DraftSaver != null;
        }

        /// <summary>Schaltet die dauerhafte Anzeige der Registerkarten aus.</summary>
        private void rbnCollapse_Click(object? sender, EventArgs e)
        {
            // DefaultRibbonVisible keeps the lasting preference, RibbonVisible the current
            // display; both are switched together.
            DefaultRibbonVisible = false;
            RibbonVisible = false;
        }

        /// <summary>Blendet die automatisch verborgenen Registerkarten wieder dauerhaft ein.</summary>
        private void btnShowRibbon_Click(object? sender, EventArgs e)
        {
            DefaultRibbonVisible = true;
            RibbonVisible = true;
        }

        private void rbnPaste_Click(object? sender, EventArgs e)
        {
            // File paste runs first; only when PasteFilesAsAttachments returns false is Ctrl+V
            // sent, so copied files become attachments instead of pasted content.
            if (!PasteFilesAsAttachments()) SendKeys.Send("^v");
        }

        /// <summary>
        /// Cut and copy are forwarded as keystrokes to whichever control currently has the focus.
        /// </summary>
        private void rbnCut_Click(object? sender, EventArgs e) => SendKeys.Send("^x");
        private void rbnCopy_Click(object? sender, EventArgs e) => SendKeys.Send("^c");

        /// <summary>Prüft die Empfängerfelder auf gültige, auflösbare Adressen.</summary>
        private void rbnCheckNames_Click(object? sender, EventArgs e)
        {
            // Turns text still being typed in the boxes into recipients first, so the count and
            // checks below include it.
            CommitRecipients();
            // Zero recipients across To, Cc and Bcc only sets a status hint and moves the focus to
            // the To box.
            if (boxTo.Recipients.Count + boxCc.Recipients.Count + boxBcc.Recipients.Count == 0)
            {
                lblStatus.Text = L.T("Es sind noch keine Empfänger eingetragen.");
                boxTo.Focus();
                return;
            }

            // A non-null result is the box whose PendingText could not be resolved; that text is
            // quoted in the warning and the box gets the focus.
            var unresolved = UnresolvedRecipientBox();
            if (unresolved != null)
            {
                MessageBox.Show(this,
                    L.T("„{0}“ ist weder ein Kontakt noch eine gültige E-Mail-Adresse.", unresolved.PendingText.Trim()),
                    L.T("Namen überprüfen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                unresolved.Focus();
                return;
            }

            // The checks run in order (empty, unresolved, formally invalid) and only the first
            // failure is reported; success is shown in the status bar only.
            if (boxTo.HasInvalidRecipients || boxCc.HasInvalidRecipients || boxBcc.HasInvalidRecipients)
            {
                MessageBox.Show(this, L.T("Mindestens eine Adresse ist formal ungültig (rot markiert)."),
                    L.T("Namen überprüfen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            lblStatus.Text = L.T("Alle Empfängeradressen sind gültig.");
        }

        private void rbnHighImportance_Click(object? sender, EventArgs e)
        {
            // Toggle: High becomes Normal, while Normal or Low becomes High; the Priority setter
            // is used, not the field.
            Priority = _priority == EmailPriority.High ? EmailPriority.Normal : EmailPriority.High;
            MarkDirty();
        }

        private void rbnLowImportance_Click(object? sender, EventArgs e)
        {
            Priority = _priority == EmailPriority.Low ? EmailPriority.Normal : EmailPriority.Low;
            MarkDirty();
        }

        /// <summary>Merkt sich das vom Anwender gewählte Band (für Ein-/Ausblenden).</summary>
        private void ribbon_SelectedTabChanged(object? sender, EventArgs e)
        {
            // The chosen tab is stored before the refresh so that hiding and showing the ribbon
            // can return to it.
            DefaultRibbonTab = ribbon.SelectedTab;
            UpdateRibbonState();
        }

        /// <summary>Die Eingabetaste im „Was möchten Sie tun?“-Feld führt die Auswahl aus.</summary>
        private void txtTellMe_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Handled and SuppressKeyPress both stop the Enter key from being processed further by
            // the text box.
            e.Handled = e.SuppressKeyPress = true;
            // Blank or whitespace-only input starts no command search.
            if (txtTellMe.Text.Trim().Length > 0)
                ribbon.ShowCommandSearch(txtTellMe, txtTellMe.Text, toolTips);
        }

        private void miFileSaveDraft_Click(object? sender, EventArgs e)
        {
            // Without a DraftSaver the draft is written as an EML file instead.
            if (DraftSaver != null) SaveDraftAsync(false);
            else SaveAsEmlAsync();
        }

        private void miFilePrint_Click(object? sender, EventArgs e) => editor.Print();

        /// <summary>Windows-Diktat in den Editor starten.</summary>
        private async void rbnDictate_Click(object? sender, EventArgs e)
        {
            editor.FocusEditor();
            // The short pause gives the editor time to take the focus before dictation starts; the
            // boolean from Start picks the status message.
            await System.Threading.Tasks.Task.Delay(200); // Editor holt den Fokus, dann diktieren
            lblStatus.Text = WindowsDictation.Start()
                ? L.T("Spracheingabe gestartet – erneut auf „Diktieren“ klicken oder Win+H drücken beendet sie.")
                : L.T("Die Windows-Spracheingabe konnte nicht gestartet werden (Win+H).");
        }

        /// <summary>Die für den aktuellen Absender sichtbaren Schnellbausteine.</summary>
        private async System.Threading.Tasks.Task<List<MailSnippet>> LoadSnippetsAsync()
        {
            try
            {
                // A provider delegate takes precedence; its result is copied into a list and the
                // database is not consulted.
                if (SnippetProvider != null)
                    return SnippetProvider().ToList();

                // Database entries are mapped to MailSnippet using only their name and HTML.
                var all = await StartLoadingDatabaseSnippets();
                return all.Select(x => new MailSnippet(x.Name, x.Html)).ToList();
            }
            catch (Exception ex)
            {
                // Any failure from either source is logged and reported as an empty list, so
                // callers show "no snippets" rather than an error.
                _logger?.LogWarning(ex, L.T("Schnellbausteine konnten nicht gelesen werden"));
                return new List<MailSnippet>();
            }
        }

        private void ctxQuickParts_Opening(object? sender, CancelEventArgs e)
        {
            // The menu is rebuilt on every opening; the manage entry, when shown, always comes
            // first.
            ctxQuickParts.Items.Clear();
            AddManageQuickPartsItem();

            var loading = LoadSnippetsAsync();
            // A load that does not finish synchronously leaves only a disabled placeholder; this
            // handler does not refresh the menu when the load later completes.
            if (!loading.IsCompleted)
            {
                // Eine gecachte Quelle liefert sofort; solange noch geladen wird, zeigt das Menü
                // nur einen Hinweis.
                ctxQuickParts.Items.Add(new ToolStripMenuItem(L.T("Schnellbausteine werden geladen...")) { Enabled = false });
                return;
            }

            // Result is read only after IsCompleted, so it does not block, and LoadSnippetsAsync
            // catches its own exceptions.
            var snippets = loading.Result;
            if (snippets.Count == 0)
            {
                ctxQuickParts.Items.Add(new ToolStripMenuItem(L.T("Keine Schnellbausteine hinterlegt")) { Enabled = false });
                return;
            }

            // Without a filter matchedLength stays 0, so a chosen snippet is inserted at the
            // caret. With filter "Hello gr" and a snippet "Greeting" it becomes 2, and "gr" is
            // replaced.
            int matchedLength = 0;
            if (_quickPartFilter != null)
            {
                (var matched, matchedLength) = FilterQuickParts(_quickPartFilter, snippets);
                if (matched.Count == 0)
                {
                    // Only the last word of the filter text is quoted in the no-match hint.
                    ctxQuickParts.Items.Add(new ToolStripMenuItem(L.T("Kein Schnellbaustein beginnt mit „{0}“", LastWord(_quickPartFilter))) { Enabled = false });
                    return;
                }
                snippets = matched;
            }

            // Stored for InsertQuickPartAsync, which decides from it whether to replace typed text
            // or simply insert.
            _quickPartLength = matchedLength;
            _quickPartsList.AddTo(snippets);
            ctxQuickParts.Items.Add(new ToolStripSeparator());
            ctxQuickParts.Items.Add(new ToolStripMenuItem(L.T("Tipp: Namen (oder Anfang) tippen und F3 drücken")) { Enabled = false });
        }

        private void AddManageQuickPartsItem()
        {
            // The manage entry appears when a SnippetManager exists, or when no provider is set
            // and MailDb exists, matching the two branches of miManageQuickParts_Click.
            if (SnippetManager == null && (SnippetProvider != null || MailDb == null)) return;
            ctxQuickParts.Items.Add(miManageQuickParts);
            ctxQuickParts.Items.Add(miManageQuickPartsSeparator);
        }

        private async System.Threading.Tasks.Task InsertQuickPartAsync(MailSnippet snippet)
        {
            // Ersetzt wird der im Text vor der Einfügemarke eingetragene Anfang des Namens – aber nur,
            // wenn das Menü aus diesem Anfang entstanden ist.
            int replaceLength = _quickPartLength;
            // A positive length replaces that many characters before the caret with the snippet
            // HTML; zero inserts at the caret.
            if (replaceLength > 0) await editor.ReplaceQuickPartAsync(replaceLength, snippet.Html);
            else await InsertHtmlAsync(snippet.Html);
            MarkDirty();
            lblStatus.Text = L.T("Schnellbaustein „{0}“ eingefügt.", snippet.Name);
        }

        /// <summary>
        /// Filter für das Schnellbaustein-Menü (F3): liegt direkt vor der Einfügemarke ein
        /// begonnener Wortanfang, dann die Bausteine, deren Name damit beginnt. Ohne Anfang wird
        /// das volle Menü verwendet. Rein text- und namensbasiert, damit ohne Oberfläche prüfbar.
        /// </summary>
        public static (List<MailSnippet> Snippets, int MatchedLength) FilterQuickParts(string textBeforeCaret, IReadOnlyList<MailSnippet> snippets)
        {
            // Empty text, or text ending in whitespace, yields the whole list with length 0; for
            // example, "Hello " gives the full menu.
            if (LastWord(textBeforeCaret).Length == 0)
                return (snippets.ToList(), 0);

            // Word starts are tried from left to right, so the longest tail is tested first. For
            // "Kind regards" the whole phrase is tried before "regards", which lets multi-word
            // names match.
            for (int i = 0; i < textBeforeCaret.Length; i++)
            {
                if (char.IsWhiteSpace(textBeforeCaret[i])) continue;
                if (i > 0 && !char.IsWhiteSpace(textBeforeCaret[i - 1])) continue; // nicht am Wortanfang
                var typed = textBeforeCaret.Substring(i);
                // Names are trimmed and compared as a case-insensitive prefix under the current
                // culture; the first word start with any match wins.
                var matched = snippets.Where(x => x.Name.Trim().StartsWith(typed, StringComparison.CurrentCultureIgnoreCase)).ToList();
                if (matched.Count > 0) return (matched, typed.Length);
            }
            // No word start matched, so the caller shows only a hint.
            return (new List<MailSnippet>(), 0);
        }

        /// <summary>Das unmittelbar vor der Einfügemarke begonnene Wort.</summary>
        private static string LastWord(string text)
        {
            // Walks back from the end to the first whitespace: "ab cd" gives "cd", and "ab " gives
            // an empty string.
            int start = text.Length;
            while (start > 0 && !char.IsWhiteSpace(text[start - 1])) start--;
            return text.Substring(start);
        }

        private async void miManageQuickParts_Click(object? sender, EventArgs e)
        {
            if (SnippetManager != null)
            {
                // Management is left to the delegate; its failures are logged and shown, and the
                // editor regains the focus either way.
                try { await SnippetManager(this); }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, L.T("Schnellbausteine konnten nicht verwaltet werden"));
                    MessageBox.Show(this, ex.Message, L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                editor.FocusEditor();
                return;
            }

            // Ohne eigene Verwaltung zurückfallen: Schnellbausteine der Datenbank bearbeiten.
            var db = MailDb;
            if (db == null) return;

            // The database fallback edits the current user's snippets; anything other than OK
            // leaves cache and list untouched.
            using (var dialog = new SnippetsDialog(db, SignatureUserName))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
            }
            // The cache for this user is dropped and a reload started without waiting, so a later
            // menu opening sees the edits.
            TemplateCache?.InvalidateSnippets(SignatureUserName);
            StartLoadingDatabaseSnippets();
        }

        private void ctxQuickParts_Opened(object? sender, EventArgs e)
        {
            // Records whether the menu came from the editor; only then is the focus moved into the
            // menu and later handed back.
            _quickPartsFromEditor = editor.ContainsFocus || ActiveControl == editor;
            if (!_quickPartsFromEditor) return;

            // Im Menü wird sofort getippt: Fokus an das Menü, erster Eintrag markiert,
            // Eingabe sucht. Escape gibt den Fokus an den Editor zurück (im Closed-Handler)
            ctxQuickParts.Focus();
            // FocusList is tried first; if it returns false, the first enabled item is selected,
            // skipping the disabled hint entries.
            if (!_quickPartsList.FocusList())
                ctxQuickParts.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Enabled)?.Select();
        }

        private void ctxQuickParts_Closed(object? sender, ToolStripDropDownClosedEventArgs e)
        {
            // The focus returns to the editor only after an item click or a keyboard close; other
            // close reasons leave it where it is.
            if (_quickPartsFromEditor && e.CloseReason is ToolStripDropDownCloseReason.ItemClicked
                                                      or ToolStripDropDownCloseReason.Keyboard)
                editor.FocusEditor();
            _quickPartsFromEditor = false;
            // Clearing the filter on every close means the next opening from the ribbon shows the
            // unfiltered menu.
            _quickPartFilter = null;
        }

        // ---- Schnellbaustein aus der Auswahl anlegen ------

        private bool CanSaveQuickPart => SnippetSaver != null || (SnippetProvider == null && MailDb != null);

        private async void editor_SaveQuickPartRequested(object? sender, EventArgs e)
        {
            // Without a saver delegate or a database fallback the request is ignored silently.
            if (!CanSaveQuickPart) return;

            var html = await editor.GetSelectionHtmlAsync();
            // A selection counts as content if its plain text is not blank or it contains an <img
            // tag, so an image-only selection can be saved.
            var hasContent = !string.IsNullOrWhiteSpace(HtmlText.ToPlainText(html))
                          || html.Contains("<img", StringComparison.OrdinalIgnoreCase);
            if (!hasContent)
            {
                lblStatus.Text = L.T("Bitte zuerst den Text markieren, der als Schnellbaustein gespeichert werden soll.");
                return;
            }

            using var dialog = new TextPromptDialog(L.T("Auswahl als Schnellbaustein speichern"), L.T("Name des Schnellbausteins (Kürzel für F3):"), string.Empty);
            // Cancelling or entering a blank name saves nothing and only restores the editor
            // focus.
            if (dialog.ShowDialog(this) != DialogResult.OK) { editor.FocusEditor(); return; }
            var name = dialog.Value.Trim();
            if (name.Length == 0) { editor.FocusEditor(); return; }

            // Kürzel eindeutig halten: ein vorhandenes gleichlautendes Kürzel wird nur nach Rückfrage ersetzt.
            var existing = await LoadSnippetsAsync();
            // Names are compared case-insensitively against the current list; the default button
            // is No, so Enter keeps the existing snippet.
            if (existing.Any(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase)) &&
                MessageBox.Show(this, L.T("Es gibt bereits einen Schnellbaustein \"{0}\". Ersetzen?", name),
                    L.T("Schnellbausteine"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                editor.FocusEditor();
                return;
            }

            try
            {
                // A SnippetSaver delegate takes precedence over the database; failures are logged
                // and shown, and the focus returns to the editor in every case.
                if (SnippetSaver != null) await SnippetSaver(name, html);
                else await SaveDatabaseSnippetAsync(name, html);
                lblStatus.Text = L.T("Schnellbaustein „{0}“ gespeichert.", name);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, L.T("Schnellbaustein konnte nicht gespeichert werden"));
                MessageBox.Show(this, L.T("Der Schnellbaustein konnte nicht gespeichert werden:{0}{1}", Environment.NewLine, ex.Message),
                    L.T("Schnellbausteine"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            editor.FocusEditor();
        }

        /// <summary>Legt den Schnellbaustein ohne eigene Ablegefunktion in der Datenbank ab.</summary>
        private async System.Threading.Tasks.Task SaveDatabaseSnippetAsync(string name, string html)
        {
            var db = MailDb;
            if (db == null) return;

            var userName = SignatureUserName;
            // The database work runs on a thread-pool thread; the user name is read into a local
            // first.
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Reuses the user's entry whose name matches ignoring case, otherwise creates one
                // with a new GUID in "N" format (32 hex digits, no hyphens).
                var snippet = db.UserMailSnippets.Find(s => s.UserName == userName, true).ToList()
                                                 .FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase))
                              ?? new UserMailSnippet { Id = Guid.NewGuid().ToString("N"), UserName = userName, Name = name };
                snippet.Html = html;
                // Upsert writes the entry whether it is new or existing, so a confirmed duplicate
                // name overwrites the old HTML.
                db.UserMailSnippets.Upsert(snippet);
            });

            // As after editing in the dialog, the user's cache is invalidated and a background
            // reload started.
            TemplateCache?.InvalidateSnippets(userName);
            StartLoadingDatabaseSnippets();
        }

        /// <summary>
        /// F3: Steht vor der Einfügemarke ein (begonnener) Name, wird bei genau einem Treffer direkt
        /// ersetzt; sonst erscheint das auf den Anfang gefilterte Menü zum Auswählen.
        /// </summary>
        private async void editor_QuickPartRequested(object? sender, Winform.Controls.QuickPartRequestEventArgs e)
        {
            var snippets = await LoadSnippetsAsync();
            (MailSnippet? snippet, int matchedLength) = MatchQuickPart(e.TextBeforeCaret, snippets);
            if (snippet == null)
            {
                if (snippets.Count == 0)
                    lblStatus.Text = L.T("Es sind keine Schnellbausteine hinterlegt.");
                else
                {
                    lblStatus.Text = L.T("Kein eindeutiger Schnellbaustein zum Text vor der Einfügemarke – bitte auswählen.");
                    // The stored text makes ctxQuickParts_Opening filter by it; the menu opens at
                    // a fixed offset inside the editor.
                    _quickPartFilter = e.TextBeforeCaret;   // Menü auf den Anfang filtern (0 Treffer = nur Hinweis)
                    ctxQuickParts.Show(editor, new Point(24, 24));
                }
                return;
            }
            // Exactly the matched tail length is replaced; for "see sig" matching snippet "Sig"
            // that is 3 characters.
            await editor.ReplaceQuickPartAsync(matchedLength, snippet.Html);
            MarkDirty();
            lblStatus.Text = L.T("Schnellbaustein „{0}“ eingefügt.", snippet.Name);
        }

        /// <summary>
        /// Sucht einen Schnellbaustein, dessen Name unmittelbar vor der Einfügemarke steht:
        /// gesamt (Wortanfang davor, Wortende an der Marke) oder – falls er beim Tippen noch anwächst –
        /// als eindeutiger Anfang (mind. 2 Zeichen). Ersetzt wird genau das getippte
        /// Endstück. Rein text- und namensbasiert, damit ohne Oberfläche prüfbar.
        /// </summary>
        public static (MailSnippet? Snippet, int MatchedLength) MatchQuickPart(string textBeforeCaret, IReadOnlyList<MailSnippet> snippets)
        {
            // Empty text or an empty list never matches.
            if (string.IsNullOrEmpty(textBeforeCaret) || snippets.Count == 0) return (null, 0);

            for (int i = 0; i < textBeforeCaret.Length; i++)
            {
                if (char.IsWhiteSpace(textBeforeCaret[i])) continue;
                if (i > 0 && !char.IsWhiteSpace(textBeforeCaret[i - 1])) continue; // nicht am Wortanfang
                var typed = textBeforeCaret.Substring(i);

                // At each word start an exact (trimmed, case-insensitive) name match wins before
                // any prefix check.
                var full = snippets.FirstOrDefault(x => string.Equals(x.Name.Trim(), typed, StringComparison.CurrentCultureIgnoreCase));
                if (full != null) return (full, typed.Length);

                // A prefix needs at least 2 characters and exactly one candidate; Take(2) is
                // enough to tell one from several. With "Greeting" and "Group", "gr" is ambiguous
                // and the scan moves on to shorter tails.
                if (typed.Length >= 2)
                {
                    var partial = snippets.Where(x => x.Name.Trim().StartsWith(typed, StringComparison.CurrentCultureIgnoreCase)).Take(2).ToList();
                    if (partial.Count == 1) return (partial[0], typed.Length);
                }
            }
            return (null, 0);
        }

        private void miTable_Click(object? sender, EventArgs e)
        {
            // The size text comes from the clicked item's Tag; items without a string Tag do
            // nothing.
            if (sender is ToolStripItem { Tag: string size }) InsertTableAsync(size);
        }

        private void miTableCustom_Click(object? sender, EventArgs e)
        {
            var size = PromptForText(L.T("Tabelle einfügen"), L.T("Zeilen x Spalten (z. B. 3x4):"), "3x3");
            // An empty or whitespace answer inserts nothing.
            if (!string.IsNullOrWhiteSpace(size)) InsertTableAsync(size);
        }

        private async System.Threading.Tasks.Task InsertTableAsync(string size)
        {
            // Lowercasing accepts "X", '×' is mapped to 'x', and parts are trimmed: "3 × 4" gives
            // 3 rows and 4 columns. "3x", "0x2" and "3x4x5" are rejected.
            var parts = size.ToLowerInvariant().Replace('×', 'x').Split('x', StringSplitOptions.TrimEntries);
            if (parts.Length != 2 || !int.TryParse(parts[0], out int rows) || !int.TryParse(parts[1], out int columns) || rows < 1 || columns < 1)
            {
                lblStatus.Text = L.T("Bitte die Größe als Zeilen x Spalten angeben, z. B. 3x4.");
                return;
            }
            // The size is validated before the mode check, so a malformed size is reported even in
            // plain-text mode.
            if (editor.PlainTextMode || !editor.IsRichAvailable)
            {
                lblStatus.Text = L.T("Tabellen gibt es nur im HTML-Format.");
                return;
            }
            await editor.InsertTableAsync(rows, columns);
            MarkDirty();
        }

        private void ctxDateTime_Opening(object? sender, CancelEventArgs e)
        {
            ctxDateTime.Items.Clear();
            var now = DateTime.Now;
            // Six current-culture formats are offered; Distinct drops texts that come out
            // identical, and each text is HTML-encoded before insertion.
            foreach (var text in new[] { now.ToString("d"), now.ToString("D"), now.ToString("dddd, d. MMMM yyyy"), now.ToString("g"), now.ToString("t"), now.ToString("yyyy-MM-dd") }.Distinct())
            {
                // A fresh local per loop pass gives each click handler its own text.
                var value = text;
                ctxDateTime.Items.Add(new ToolStripMenuItem(value, null, async (_, _) => { await InsertHtmlAsync(System.Net.WebUtility.HtmlEncode(value)); MarkDirty(); }));
            }
        }

        // Fügt die von der Anwendung gelieferten Terminvorschläge in den Text ein.
        private async void rbnMeetingSuggestions_Click(object? sender, EventArgs e)
        {
            if (MeetingSuggestionProvider == null) return;
            CommitRecipients();
            // Disabling the button and showing a wait cursor during the call keeps it from being
            // started again meanwhile.
            rbnMeetingSuggestions.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                var text = await MeetingSuggestionProvider(this);
                // An empty result, or a form closed while waiting, inserts nothing; the text is
                // inserted as HTML exactly as returned.
                if (string.IsNullOrEmpty(text) || IsDisposed) return;
                await InsertHtmlAsync(text);
                MarkDirty();
                editor.FocusEditor();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, L.T("Terminvorschläge"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // The button and cursor are restored only if the form still exists.
                if (!IsDisposed)
                {
                    rbnMeetingSuggestions.Enabled = true;
                    Cursor = Cursors.Default;
                }
            }
        }

        private async void miSymbol_Click(object? sender, EventArgs e)
        {
            // The clicked item's own Text is the symbol; items with empty text are ignored, and
            // the symbol is HTML-encoded.
            if (sender is not ToolStripItem { Text: { Length: > 0 } symbol }) return;
            await InsertHtmlAsync(System.Net.WebUtility.HtmlEncode(symbol));
            MarkDirty();
        }

        /// <summary>Liefert false und zeigt einen Hinweis, wenn gerade kein HTML-Editor aktiv ist.</summary>
        private bool RequireHtml()
        {
            // The same test as the html flag in UpdateRibbonState; on failure only a status hint
            // is shown.
            if (!editor.PlainTextMode && editor.IsRichAvailable) return true;
            lblStatus.Text = L.T("Das gibt es nur im HTML-Format.");
            return false;
        }

        /// <summary>Fügt ein HTML-Stück in den HTML-Editor ein und markiert die Nachricht als geändert.</summary>
        private async System.Threading.Tasks.Task InsertSnippetAsync(string html)
        {
            if (!RequireHtml()) return;
            await InsertHtmlAsync(html);
            MarkDirty();
        }

        /// <summary>Füllt ein Ribbon-Menü mit den Bausteinen gruppenweise; ein Klick fügt den Baustein ein.</summary>
        private void FillInsertionMenu(ContextMenuStrip menu, IReadOnlyList<Compose.InsertionGroup> groups)
        {
            // Rebuilt on each opening: one submenu per group, and each item captures its own HTML
            // for insertion.
            menu.Items.Clear();
            foreach (var group in groups)
            {
                var sub = new ToolStripMenuItem(group.Name);
                foreach (var item in group.Items)
                {
                    var html = item.Html;
                    sub.DropDownItems.Add(new ToolStripMenuItem(item.Text, null, async (_, _) => await InsertSnippetAsync(html)));
                }
                menu.Items.Add(sub);
            }
        }

        private void ctxShapes_Opening(object? sender, CancelEventArgs e) =>
            FillInsertionMenu(ctxShapes, Compose.ComposeInsertions.Shapes());

        private void ctxPictograms_Opening(object? sender, CancelEventArgs e) =>
            FillInsertionMenu(ctxPictograms, Compose.ComposeInsertions.Pictograms());

        private void ctxFormula_Opening(object? sender, CancelEventArgs e) =>
            FillInsertionMenu(ctxFormula, Compose.ComposeInsertions.Formulas());

        /// <summary>
        /// Gemeinsamer Klickhandler der Schaltflächen zum Einfügen eines Objekts: die Art steht im
        /// Tag, den Einfügetext liefert die Anwendung; „PollResults“ geht auch ohne HTML-Editor.
        /// </summary>
        private async void insertObject_Click(object? sender, EventArgs e)
        {
            // The object kind is read from the Tag of either a control or a ToolStrip item; any
            // other sender yields null and nothing happens.
            string? kind = sender is Control { Tag: string knownKind } ? knownKind
                         : sender is ToolStripItem { Tag: string tagKind } ? tagKind
                         : null;
            // "PollResults" skips the HTML check; every other kind needs the HTML editor,
            // otherwise RequireHtml shows its hint.
            if (InsertObjectProvider == null || kind == null || (kind != "PollResults" && !RequireHtml())) return;
            try
            {
                CommitRecipients();
                var html = await InsertObjectProvider(this, kind);
                if (string.IsNullOrEmpty(html) || IsDisposed) return;
                // Other kinds go through InsertSnippetAsync, which checks the mode again and marks
                // the message changed; poll results are inserted directly and marked here.
                if (kind != "PollResults") await InsertSnippetAsync(html);
                else { await InsertHtmlAsync(html); MarkDirty(); }
            }
            catch (Exception ex)
            {
                // Failures from the provider or the insertion are shown in a warning box.
                MessageBox.Show(this, ex.Message, L.T("Einfügen"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
