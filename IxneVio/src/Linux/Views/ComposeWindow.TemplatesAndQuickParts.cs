/*
 * Handles the compose window's insertion commands: editing and inserting images, word counts,
 * printing, loading message templates, quick parts (snippets offered on F3), meeting suggestions
 * and file attachments. Templates and quick parts both pass through ResolveVariablesAsync, which
 * fills variables and variant blocks from the window-wide _variables and _variableBlocks and asks
 * the user only for values still missing, so an answer given once is reused by later insertions.
 * Attachments from pickers, paths and drops all go into _attachments, followed by ShowAttachments
 * and MarkDirty to keep the list and the unsaved state current. Template attachments are also
 * tracked in _templateAttachments, so loading another template removes exactly those.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow : Window
{
    /// <summary>
    /// Works on the image at the caret or in the selection, if any, and shows its properties in a
    /// modal dialog.
    /// </summary>
    private async Task EditImageAsync()
    {
        // Bild unter der Einfügemarke/Auswahl bearbeiten (Link, Alternativtext, Breite)
        var image = await Editor.SelectedImageAsync();
        if (image == null)
        {
            return;
        }
        var edited = await new ImagePropertiesWindow(image).ShowDialog<EditorImage?>(this);
        if (edited == null)
        {
            return;
        }
        // Unveränderte Breite wird nicht gesetzt
        await Editor.SetImageAsync(edited.Href, edited.Alt, edited.Width == image.Width ? 0 : edited.Width);
        // Only reached after a change was applied, so cancelling the dialog or having no image
        // leaves the unsaved state untouched.
        MarkDirty();
    }

    /// <summary>
    /// Inserts each picked image into the HTML body as a self-contained data URI, so no separate
    /// attachment part is needed.
    /// </summary>
    private async Task InsertPictureAsync()
    {
        // Im Reintext-Modus können keine Bilder in den Text eingefügt werden
        if (Editor.PlainTextMode)
        {
            await Dialogs.InfoAsync(this, L.T("Bild einfügen"), L.T("Bilder können nur im HTML-Modus in den Text eingefügt werden."));
            return;
        }
        // Several files may be chosen at once. If the picker returns no files, the loop does
        // nothing but the message is still marked dirty below.
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Bild einfügen"),
            AllowMultiple = true,
            FileTypeFilter = new[] { new FilePickerFileType(L.T("Bilder")) { Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.webp" } } }
        });
        foreach (var file in files)
        {
            var content = await ReadAsync(file);
            var contentType = MimeTypes.GetMimeType(file.Name);
            // In plain text mode a picture becomes an ordinary attachment instead of inline
            // content.
            if (Editor.PlainTextMode)
            {
                _attachments.Add(new ComposeAttachment { FileName = file.Name, Content = content, ContentType = contentType });
                ShowAttachments();
            }
            else
            {
                // Example: a PNG file becomes src="data:image/png;base64,..." with its whole
                // content encoded; max-width:100% keeps wide images within the message width.
                await Editor.InsertHtmlAsync($"<img src=\"data:{contentType};base64,{Convert.ToBase64String(content)}\" style=\"max-width:100%\">");
            }
        }
        MarkDirty();
    }

    private async Task WordCountAsync()
    {
        // Statistics cover the selection if there is one, otherwise the whole body; the heading
        // line says which, and counts use N0 grouping in the current culture.
        var (hasSelection, words, charactersWithSpaces, charactersWithoutSpaces, paragraphs) = await Editor.TextStatisticsAsync();
        await Dialogs.InfoAsync(this, L.T("Wörter zählen"),
            (hasSelection ? L.T("Markierung") : L.T("Nachrichtentext")) + Environment.NewLine + Environment.NewLine +
            L.T("Wörter: {0:N0}", words) + Environment.NewLine +
            L.T("Zeichen (ohne Leerzeichen): {0:N0}", charactersWithoutSpaces) + Environment.NewLine +
            L.T("Zeichen (mit Leerzeichen): {0:N0}", charactersWithSpaces) + Environment.NewLine +
            L.T("Absätze: {0:N0}", paragraphs));
    }

    private void Print()
    {
        // Editor.Print reports false when printing is not possible; the user then gets an info
        // message instead.
        if (!Editor.Print())
        {
            Dialogs.InfoAsync(this, L.T("Drucken"), L.T("Drucken ist nur im HTML-Format möglich."));
        }
    }

    // ===== Datenbasierte E-Mail: Vorlagen und Schnellbausteine =====

    /// <summary>
    /// Aufklappbares Menü zum Laden einer Vorlage in diese Nachricht: die hinterlegten E-Mail-Vorlagen
    /// mit je einem Eintrag, dahinter ein Zugang zur Vorlagenverwaltung.
    /// </summary>
    private async Task ShowTemplateMenuAsync(Control anchor)
    {
        // Vorlagen bei jedem Öffnen frisch laden, damit spätere Änderungen erscheinen
        var templates = (await Session.Items.GetTemplatesWithStorageAsync(TemplateKind.Message)).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

        // The menu is rebuilt on every opening, with templates sorted by name using culture-aware,
        // case-insensitive comparison. With no templates a disabled placeholder appears, but the
        // separator and the management entry are always present.
        var menu = new MenuFlyout();
        if (templates.Count == 0)
        {
            menu.Items.Add(new MenuItem { Header = L.T("Keine Vorlagen hinterlegt"), IsEnabled = false });
        }
        foreach (var template in templates)
        {
            var item = new MenuItem { Header = template.Name };
            // Each entry's handler captures its own template, which is loaded only when that entry
            // is clicked.
            item.Click += async (_, _) => await LoadTemplateAsync(template);
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        var manage = new MenuItem { Header = L.T("Vorlagen verwalten...") };
        // The management dialog is modal; changes made there show up the next time this menu is
        // opened.
        manage.Click += async (_, _) => await new TemplatesWindow(Session, TemplateKind.Message).ShowDialog(this);
        menu.Items.Add(manage);
        menu.ShowAt(anchor);
    }

    /// <summary>
    /// Ersetzt den Nachrichtentext durch den Inhalt einer Vorlage. Ist bereits Text vorhanden,
    /// wird zuvor nachgefragt; die Standard-Unterschrift wird wieder angefügt.
    /// </summary>
    private async Task LoadTemplateAsync(MailTemplateItem template)
    {
        // Confirmation is requested only when the message has unsaved changes; declining leaves
        // body, subject and attachments unchanged.
        if (_dirty && !await Dialogs.ConfirmAsync(this, L.T("Vorlage"), L.T("Der bisherige Text wird durch die Vorlage ersetzt. Fortfahren?")))
        {
            return;
        }
        // Template attachments with a Content-ID are treated as inline, referenced from the HTML;
        // those without one become ordinary attachments.
        var attachments = template.Attachments.Select(a => new ComposeAttachment
        {
            FileName = a.FileName,
            ContentType = a.ContentType,
            Content = a.Content,
            ContentId = string.IsNullOrEmpty(a.ContentId) ? null! : a.ContentId,
            IsInline = !string.IsNullOrEmpty(a.ContentId)
        }).ToList();

        // A non-empty template subject replaces the current one, otherwise the current subject is
        // kept; either way it goes through variable resolution together with the body, which
        // InlineAsData first combines with the attachment list.
        var (subject, bodyHtml) = await ResolveVariablesAsync(template.Subject.Length > 0 ? template.Subject : SubjectBox.Text ?? string.Empty, InlineAsData(template.Html, attachments));

        SubjectBox.Text = subject;
        // With the default signature enabled, it is appended after a line break, marked via
        // ComposeFormatting.MarkSignature with _signatureId; otherwise the body is set alone.
        await Editor.SetHtmlAsync(_useDefaultSignature ? bodyHtml + "<br>" + ComposeFormatting.MarkSignature(_signatureId, _currentSignature) : bodyHtml);

        // Anhänge der vorherigen Vorlage ablösen, die der neuen Vorlage ergänzen
        foreach (var old in _templateAttachments)
        {
            // Only attachments from the previously loaded template are removed; files the user
            // added stay in the list.
            _attachments.Remove(old);
        }
        _templateAttachments.Clear();
        // Only the non-inline attachments are listed; inline ones are left out of both lists.
        _templateAttachments.AddRange(attachments.Where(a => !a.IsInline));
        _attachments.AddRange(_templateAttachments);
        ShowAttachments();

        // Greetings are reattached to the new text; UpdateGreetingsAsync runs only while greetings
        // are enabled.
        _greetingsDetached = false;
        if (_greetingsEnabled)
        {
            await UpdateGreetingsAsync(false);
        }
        MarkDirty();
        StatusText.Text = L.T("Vorlage „{0}“ geladen.", template.Name);
    }

    /// <summary>
    /// Fragt Vorlagenvariablen und Varianten-Blöcke dieser Nachricht in einem gemeinsamen Dialog ab,
    /// sodass sie in Betreff und Nachrichtentext gleich ausfallen. Die Antworten bleiben für spätere
    /// Vorlagen- und Bausteinwahlen erhalten.
    /// </summary>
    private async Task<(string Subject, string Body)> ResolveVariablesAsync(string subject, string bodyHtml)
    {
        // Without any variables in subject or body, nothing is asked and no stored answers change.
        if (!TemplateVariables.HasVariables(subject) && !TemplateVariables.HasVariables(bodyHtml))
        {
            return (subject, bodyHtml);
        }
        // Bereits bekannte Variablen und gewählte Blöcke sofort ersetzen
        subject = TemplateVariables.Replace(subject, _variables, _variableBlocks, false);
        // The body is replaced with the last argument true and the subject with false; both use
        // the same stored values so they match.
        bodyHtml = TemplateVariables.Replace(bodyHtml, _variables, _variableBlocks, true);

        // Variablen und Blöcke ermitteln, deren Wert noch fehlt
        var (missing, missingBlocks) = TemplateVariables.FindMissing(subject, bodyHtml);
        // If the stored answers already covered everything, no dialog is shown.
        if (missing.Count == 0 && missingBlocks.Count == 0)
        {
            return (subject, bodyHtml);
        }
        // The dialog lists only missing variables and blocks. Cancelling returns the partly
        // replaced text with the remaining placeholders and stores no answers.
        var answers = await new MissingVariablesWindow(missing, missingBlocks).ShowDialog<MissingVariablesResult?>(this);
        if (answers == null)
        {
            return (subject, bodyHtml);
        }
        foreach (var pair in answers.Values)
        {
            // The indexer overwrites an earlier answer for the same name, so a later answer wins
            // for all future insertions.
            _variables[pair.Key] = pair.Value;
        }
        foreach (var block in answers.Blocks)
        {
            // A newly chosen block replaces any stored block of the same name, so the latest
            // choice is the one applied.
            _variableBlocks.RemoveAll(b => b.Name == block.Name);
            _variableBlocks.Add(block);
        }
        // A second pass applies the new answers to subject and body.
        return (TemplateVariables.Replace(subject, _variables, _variableBlocks, false), TemplateVariables.Replace(bodyHtml, _variables, _variableBlocks, true));
    }

    // ===== Schnellbausteine (F3) =====

    /// <summary>
    /// HTML eines Schnellbausteins beim Einfügen; enthält er Variablen, werden sie zuvor abgefragt.
    /// </summary>
    private async Task<string> QuickPartHtmlAsync(QuickPart part)
    {
        // Snippets without variables are returned unchanged, without a dialog or focus change.
        if (!TemplateVariables.HasVariables(part.Html))
        {
            return part.Html;
        }
        // An empty subject is passed because only the body is needed; the subject result is
        // discarded.
        var (_, body) = await ResolveVariablesAsync(string.Empty, part.Html);
        // Der Einfüge-Dialog verschiebt den Eingabefokus; der Nutzer arbeitet im Text weiter
        Editor.FocusEditor();
        return body;
    }

    /// <summary>
    /// Die hinterlegten Schnellbausteine des Profils.
    /// </summary>
    private async Task<List<QuickPart>> LoadQuickPartsAsync()
    {
        // Reads the snippets fresh on each call and keeps only name and HTML of each.
        return (await Session.Items.GetTemplatesAsync(TemplateKind.Snippet))
            .Select(t => new QuickPart(t.Name, t.Html)).ToList();
    }

    /// <summary>
    /// Menü zum Auswählen eines Schnellbausteins und zum Zugang auf dessen Verwaltung und auf
    /// Zitatbefehle. Ein <paramref name="filter"/> (Text vor der Einfügemarke) schränkt die
    /// Bausteine ein; der gewählte Baustein ersetzt dann das gefundene Kürzel.
    /// </summary>
    private async Task ShowQuickPartsMenuAsync(Control anchor, string? filter)
    {
        // A replace length of 0 means the chosen part is inserted at the caret; without a filter
        // the full list is shown.
        var parts = await LoadQuickPartsAsync();
        var replaceLength = 0;
        var visible = parts;
        string? note = null;
        if (parts.Count == 0)
        {
            note = L.T("Keine Schnellbausteine hinterlegt");
        }
        else if (filter != null)
        {
            (visible, replaceLength) = ComposeFormatting.FilterQuickParts(filter, parts);
            // FilterQuickParts returns the matching parts and a replace length later passed to
            // Editor.ReplaceQuickPartAsync; with no match the note names the last word of the
            // filter.
            if (visible.Count == 0)
            {
                note = L.T("Kein Schnellbaustein beginnt mit „{0}“", LastWord(filter));
            }
        }

        // Schnellbaustein- und Zitatbefehle neben der sichtbaren Liste anbieten
        var actions = new List<QuickPartsPopup.Command>
        {
            new(L.T("Schnellbausteine verwalten..."), async () =>
            {
                // After the management dialog closes, focus returns to the editor so typing can
                // continue.
                await new TemplatesWindow(Session, TemplateKind.Snippet).ShowDialog(this);
                Editor.FocusEditor();
            }),
            new(L.T("Auswahl als Schnellbaustein speichern…"), SaveQuickPartAsync),
        };
        var quote = new List<QuickPartsPopup.Command>
        {
            new(L.T("Markierung als Zitat einfügen"), QuoteSelectionAsync),
            new(L.T("Antworten zum Zitat vorschlagen…"), SuggestForQuoteAtCaretAsync),
        };

        // The last argument tells the popup whether the list was filtered. When a filter produced
        // a replace length, the chosen part replaces that text; otherwise it is inserted at the
        // caret.
        QuickPartsPopup.Show(anchor, actions, note, visible, async part =>
        {
            var html = await QuickPartHtmlAsync(part);
            if (replaceLength > 0)
            {
                await Editor.ReplaceQuickPartAsync(replaceLength, html);
            }
            else
            {
                await Editor.InsertHtmlAsync(html);
            }
            MarkDirty();
            StatusText.Text = L.T("Schnellbaustein „{0}“ eingefügt.", part.Name);
        }, quote, filter != null);
    }

    /// <summary>
    /// Walks back from the end over non-whitespace characters: "best mfg" yields "mfg"; text ending
    /// in whitespace or empty text yields an empty string.
    /// </summary>
    private static string LastWord(string text)
    {
        var start = text.Length;
        while (start > 0 && !char.IsWhiteSpace(text[start - 1])) start--;
        return text[start..];
    }

    private async Task QuickPartAsync(string textBeforeCaret)
    {
        var parts = await LoadQuickPartsAsync();
        // MatchQuickPart returns a null part when no single snippet matches the text before the
        // caret.
        var (part, replaceLength) = ComposeFormatting.MatchQuickPart(textBeforeCaret, parts);
        if (part == null)
        {
            if (parts.Count == 0)
            {
                StatusText.Text = L.T("Es sind keine Schnellbausteine hinterlegt.");
                return;
            }
            // Kein eindeutiger Baustein zum Text vor der Einfügemarke - passende Bausteine im
            // aufklappbaren Menü zur Auswahl anbieten
            StatusText.Text = L.T("Kein eindeutiger Schnellbaustein zum Text vor der Einfügemarke – bitte auswählen.");
            // When the ribbon is visible it switches to tab index 2 and anchors the menu at
            // QuickPartsButton; otherwise the menu opens at the editor.
            if (RibbonPanel.IsVisible)
            {
                RibbonTabs.SelectedIndex = 2;
                await ShowQuickPartsMenuAsync(QuickPartsButton, textBeforeCaret);
            }
            else
            {
                await ShowQuickPartsMenuAsync(Editor, textBeforeCaret);
            }
            return;
        }
        var html = await QuickPartHtmlAsync(part);
        // A matched part always replaces the matched text before the caret rather than being
        // inserted beside it.
        await Editor.ReplaceQuickPartAsync(replaceLength, html);
        MarkDirty();
        StatusText.Text = L.T("Schnellbaustein „{0}“ eingefügt.", part.Name);
    }

    /// <summary>
    /// Speichert die Markierung unter einem einzugebenden Namen als Schnellbaustein; ein
    /// gleichnamiger Schnellbaustein wird nach Rückfrage ersetzt.
    /// </summary>
    private async Task SaveQuickPartAsync()
    {
        var html = await Editor.GetSelectionHtmlAsync();
        // A selection counts as empty when its plain text is blank and it contains no img tag, so
        // an image-only selection can still be saved.
        if (string.IsNullOrWhiteSpace(HtmlUtil.ToText(html)) && !html.Contains("<img", StringComparison.OrdinalIgnoreCase))
        {
            StatusText.Text = L.T("Bitte zuerst den Text markieren, der als Schnellbaustein gespeichert werden soll.");
            return;
        }
        // The name is trimmed; cancelling or entering only spaces returns focus to the editor and
        // saves nothing.
        var name = (await Dialogs.InputAsync(this, L.T("Auswahl als Schnellbaustein speichern"),
            L.T("Name des Schnellbausteins (Kürzel für F3):"), ""))?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            Editor.FocusEditor();
            return;
        }
        try
        {
            // Names are compared case-insensitively in the current culture, so "MFG" finds an
            // existing "mfg". On replacement the existing item is reused and only its HTML
            // changes.
            var existing = (await Session.Items.GetTemplatesAsync(TemplateKind.Snippet)).FirstOrDefault(t => t.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            if (existing != null && !await Dialogs.ConfirmAsync(this, L.T("Schnellbausteine"), L.T("Es gibt bereits einen Schnellbaustein \"{0}\". Ersetzen?", name)))
            {
                Editor.FocusEditor();
                return;
            }
            var item = existing ?? new MailTemplateItem { Kind = TemplateKind.Snippet, Name = name };
            item.Html = html;
            await Session.Items.SaveTemplateAsync(item);
            StatusText.Text = L.T("Schnellbaustein „{0}“ gespeichert.", name);
        }
        catch (Exception exception)
        {
            // Load or save errors are shown in an error dialog; in both outcomes focus then
            // returns to the editor.
            await Dialogs.ErrorAsync(this, L.T("Schnellbausteine"), exception);
        }
        Editor.FocusEditor();
    }

    private async Task SuggestMeetingsAsync()
    {
        // Only the To recipients are checked. Cancelling the warning puts the cursor back into the
        // To field and nothing is generated.
        if (ToBox.Items.Count == 0 && !await Dialogs.ConfirmAsync(this, L.T("Terminvorschläge"), L.T("Sie haben keine Empfänger gewählt, Termine würden ohne Teilnehmer erstellt!"),
                L.T("Vorschläge trotzdem generieren"), L.T("Abbrechen und Empfänger hinzufügen")))
        {
            // Cursor direkt wieder in die Adresszeile, damit man die Empfänger leicht nachtragen kann
            ToBox.FocusInput();
            return;
        }
        // The dialog gets the current subject and a copy of the To recipients; it returns the HTML
        // to insert and a proposal, or null when cancelled.
        var suggestion = await new MeetingSuggestionWindow(Session, SubjectBox.Text ?? string.Empty, ToBox.Items.ToList()).ShowDialog<(string Html, string Proposal)?>(this);
        if (suggestion == null)
        {
            return;
        }
        // The proposal is recorded in _context.Proposals before its HTML is inserted at the caret.
        _context.Proposals.Add(suggestion.Value.Proposal);
        await Editor.InsertHtmlAsync(suggestion.Value.Html);
        MarkDirty();
    }

    private Task AddAttachmentsAsync()
    {
        // Without a folder the picker opens at its default location.
        return AddAttachmentsAsync(null);
    }

    private async Task AddAttachmentsAsync(string? folder)
    {
        var options = new FilePickerOpenOptions { Title = L.T("Anhänge auswählen"), AllowMultiple = true };
        if (folder != null)
        {
            // The folder found for the given path becomes the picker's suggested start location.
            options.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(folder);
        }
        var files = await StorageProvider.OpenFilePickerAsync(options);
        foreach (var file in files)
        {
            _attachments.Add(new ComposeAttachment
            {
                FileName = file.Name,
                Content = await ReadAsync(file),
                ContentType = MimeTypes.GetMimeType(file.Name)
            });
        }
        // Refreshes only when files were chosen, so cancelling the picker leaves the unsaved state
        // unchanged.
        if (files.Count > 0)
        {
            ShowAttachments();
            MarkDirty();
        }
    }

    /// <summary>
    /// async void, so nothing awaits it; read errors are caught here and shown with the file name
    /// and message.
    /// </summary>
    private async void AttachPath(string path)
    {
        try
        {
            var name = Path.GetFileName(path);
            // The whole file is read into memory; the MIME type is derived from the file name
            // only.
            _attachments.Add(new ComposeAttachment { FileName = name, Content = await File.ReadAllBytesAsync(path), ContentType = MimeTypes.GetMimeType(name) });
            ShowAttachments();
            MarkDirty();
        }
        catch (Exception exception)
        {
            await Dialogs.InfoAsync(this, L.T("Anhang"), L.T("Die Datei '{0}' konnte nicht angehängt werden:{1}{2}", Path.GetFileName(path), Environment.NewLine, exception.Message));
        }
    }

    private static async Task<byte[]> ReadAsync(IStorageFile file)
    {
        // Copies the whole stream into a byte array; await using disposes the stream after
        // copying.
        await using var stream = await file.OpenReadAsync();
        using var ms = new MemoryStream();
        await stream.CopyToAsync(ms);
        return ms.ToArray();
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (e.DataTransfer.TryGetFiles() is not { } items)
        {
            return;
        }
        // Only storage files are taken, folders are skipped. A failing file is reported on its own
        // and the remaining files are still read.
        foreach (var file in items.OfType<IStorageFile>())
        {
            try
            {
                _attachments.Add(new ComposeAttachment { FileName = file.Name, Content = await ReadAsync(file), ContentType = MimeTypes.GetMimeType(file.Name) });
            }
            catch (Exception exception)
            {
                await Dialogs.InfoAsync(this, L.T("Anhang"), L.T("Die Datei '{0}' konnte nicht angehängt werden:{1}{2}", file.Name, Environment.NewLine, exception.Message));
            }
        }
        // Refreshes and marks dirty once after the loop, even if every file failed.
        ShowAttachments();
        MarkDirty();
    }
}
