/*
 * This part of the compose window handles everything that changes the header fields or inserts
 * content, and nearly every path ends with MarkDirty so the draft counts as changed. Inline HTML
 * insertions first check RequireHtml and then go through InsertSnippetAsync, using snippets built
 * by ComposeInsertions or OutlookItems. Files arrive from pickers, from item insertion or from the
 * clipboard and are added to the shared _attachments list, after which ShowAttachments refreshes
 * the list. WireHeader must run once to connect the sender, recipient and subject fields to dirty
 * tracking, greetings and signatures. Greeting suggestions are cached per address in _greetings,
 * and _greetingVersion makes sure only the newest refresh applies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using FluentIcons.Common;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.Compose;
using MimeKit;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow : Window
{
    private async Task InsertObjectAsync(Func<Task<string?>> show)
    {
        // The HTML check runs before the dialog opens, so in plain-text mode the dialog never
        // appears; a null or empty result from the dialog inserts nothing.
        if (!RequireHtml()) return;
        string? html = await show();
        if (!string.IsNullOrEmpty(html)) await InsertSnippetAsync(html);
    }

    /// <summary>
    /// Builds a menu with one entry per item kind, and each entry calls InsertOutlookItemAsync with
    /// that kind.
    /// </summary>
    private MenuFlyout OutlookItemMenu() => new()
    {
        Items =
        {
            Item(L.T("E-Mail-Nachricht..."), async () => await InsertOutlookItemAsync(OutlookItemKind.Mail)),
            Item(L.T("Kontakt..."), async () => await InsertOutlookItemAsync(OutlookItemKind.Contact)),
            Item(L.T("Termin..."), async () => await InsertOutlookItemAsync(OutlookItemKind.Event)),
            Item(L.T("Aufgabe..."), async () => await InsertOutlookItemAsync(OutlookItemKind.Task)),
            Item(L.T("Notiz..."), async () => await InsertOutlookItemAsync(OutlookItemKind.Note))
        }
    };

    /// <summary>
    /// Wie in Outlook: „Element einfügen“ – als Anhang oder als Text.
    /// </summary>
    private async Task InsertOutlookItemAsync(OutlookItemKind kind)
    {
        // The dialog returns null when it is cancelled.
        var picked = await new OutlookItemWindow(Session, kind).ShowDialog<OutlookItemChoice?>(this);
        if (picked == null) return;
        // An attachment can be added to a plain-text message, so only an inline insertion requires
        // the HTML editor; the check comes after the choice is known.
        if (!picked.AsAttachment && !RequireHtml()) return;

        // A null result means the item could not be loaded, and the message asks whether there is
        // a connection to the server.
        var insertion = await OutlookItems.BuildAsync(Session, picked.Row, picked.AsAttachment);
        if (insertion == null)
        {
            await Dialogs.InfoAsync(this, L.T("Outlook-Element"),
                L.T("Die Nachricht konnte nicht geladen werden. Besteht eine Verbindung zum Server?"));
            return;
        }

        // The result can carry an attachment, HTML or both, and each part is handled on its own.
        if (insertion.Attachment != null)
        {
            _attachments.Add(insertion.Attachment);
            ShowAttachments();
        }
        if (!string.IsNullOrEmpty(insertion.Html))
            await InsertSnippetAsync(insertion.Html);
        MarkDirty();
    }

    private MenuFlyout PictureMenu() => new()
    {
        Items =
        {
            Item(L.T("Aus Datei..."), InsertPictureAsync),
            Item(L.T("Von Webadresse..."), InsertPictureFromUrlAsync)
        }
    };

    private async Task InsertPictureFromUrlAsync()
    {
        if (!RequireHtml()) return;
        string? address = await Dialogs.InputAsync(this, L.T("Bild einfügen"),
            L.T("Adresse (URL) des Bildes:"), "https://");
        if (string.IsNullOrWhiteSpace(address)) return;
        string? snippet = ComposeInsertions.ImageFromUrl(address);
        if (snippet == null)
        {
            StatusText.Text = L.T("Bitte eine gültige Webadresse (http oder https) angeben.");
            return;
        }
        await InsertSnippetAsync(snippet);
    }

    /// <summary>Macht den ersten Buchstaben des markierten Texts zur Initiale.</summary>
    private async Task InsertDropCapAsync()
    {
        if (!RequireHtml()) return;
        // DropCap receives the selected text and returns null when it cannot build an initial from
        // it, so the user is asked to select text first.
        string? snippet = ComposeInsertions.DropCap(await Editor.GetSelectionTextAsync());
        if (snippet == null)
        {
            StatusText.Text = L.T("Zuerst den Text markieren, dessen erster Buchstabe die Initiale werden soll.");
            return;
        }
        await InsertSnippetAsync(snippet);
    }

    private async Task InsertTextFromFileAsync()
    {
        if (!RequireHtml()) return;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Text aus Datei einfügen"),
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(L.T("Textdateien")) { Patterns = ["*.txt", "*.htm", "*.html", "*.csv", "*.md"] }]
        });
        // A cancelled picker returns an empty list.
        if (files.Count == 0) return;
        try
        {
            // The whole file is read and decoded as UTF-8, whatever its extension; failures while
            // reading or inserting are shown in a dialog with the exception message.
            string text = System.Text.Encoding.UTF8.GetString(await ReadAsync(files[0]));
            await InsertSnippetAsync(ComposeInsertions.TextFromFile(files[0].Name, text));
        }
        catch (Exception ex)
        {
            await Dialogs.InfoAsync(this, L.T("Text aus Datei einfügen"),
                L.T("Die Datei konnte nicht gelesen werden:{0}{1}", Environment.NewLine, ex.Message));
        }
    }

    /// <summary>
    /// Shows one menu item per text at the given control, and clicking an item inserts that text at
    /// the caret.
    /// </summary>
    private void ShowTextMenu(Control anchor, IEnumerable<string> texts)
    {
        var flyout = new MenuFlyout();
        foreach (string text in texts)
        {
            // Outlook: Symbole werden ganz normal als Text eingefügt.
            var mi = new MenuItem { Header = text };
            mi.Click += async (_, _) =>
            {
                // The text is HTML-encoded so it appears literally and not as markup, e.g. "<" is
                // inserted as "&lt;".
                await Editor.InsertHtmlAsync(System.Net.WebUtility.HtmlEncode(text));
                MarkDirty();
            };
            flyout.Items.Add(mi);
        }
        flyout.ShowAt(anchor);
    }

    // ----- Optionen -----

    private void ToggleImportance(Importance importance)
    {
        // Choosing the current importance again resets it: High then High gives Normal, while High
        // then Low gives Low.
        _importance = _importance == importance ? Importance.Normal : importance;
        MarkDirty();
        UpdateStatus();
    }

    private void ToggleReadReceipt()
    {
        // UpdateStatus afterwards shows the new receipt state.
        _readReceipt = !_readReceipt;
        MarkDirty();
        UpdateStatus();
    }

    private void ToggleDeliveryReceipt()
    {
        _deliveryReceipt = !_deliveryReceipt;
        MarkDirty();
        UpdateStatus();
    }

    // ----- Standardabsender -----

    /// <summary>Macht den Absender der geöffneten Nachricht zum Standardabsender
    /// für künftige Nachrichten.</summary>
    private async Task SaveDefaultFromAsync()
    {
        AddressInfo? from = From;
        // The sender must have a valid address before it can be mapped to an account.
        if (from == null || !RecipientBox.IsValid(from.Address))
        {
            await Dialogs.InfoAsync(this, L.T("Standardabsender"),
                L.T("Bitte zuerst einen gültigen Absender eintragen, z. B. \"Max Muster <max@firma.at>\"."));
            // Focus returns to the sender field so the entry can be corrected right away.
            FromBox.Focus();
            return;
        }

        // AccountOf looks up the account for the address in _accounts; without one, only a status
        // message is shown.
        var account = ComposeLogic.AccountOf(_accounts, from.Address);
        if (account == null)
        {
            StatusText.Text = L.T("Zu diesem Absender gibt es kein Konto.");
            return;
        }

        try
        {
            await Session.Accounts.SetDefaultAccountAsync(account);
            StatusText.Text = L.T("Standardabsender gespeichert: {0}",
                from.Name.Length > 0 ? from.Name + " <" + from.Address + ">" : from.Address);
        }
        catch (Exception ex)
        {
            // Errors from storing the default account are reported in an error dialog and not
            // thrown.
            await Dialogs.ErrorAsync(this, L.T("Standardabsender"), ex);
        }
    }

    // ----- Einfügen / Zwischenablage -----

    private async Task PasteAsync()
    {
        // Files on the clipboard take precedence, and the editor's normal paste runs only when no
        // files were added.
        if (!await PasteFilesAsync())
            Editor.Paste();
    }

    /// <summary>
    /// Fügt aus der Zwischenablage kopierte Dateien (im Datei-Explorer mit
    /// STRG+C kopiert) als Anhänge ein. Meldet <c>true</c>, wenn die
    /// Zwischenablage welche enthielt.
    /// </summary>
    private async Task<bool> PasteFilesAsync()
    {
        // Any exception is logged and treated as "no files", so PasteAsync falls back to the
        // editor's paste.
        try
        {
            IClipboard? clipboard = Clipboard;
            if (clipboard == null) return false;
            var items = await clipboard.TryGetFilesAsync();
            if (items == null || items.Length == 0) return false;

            bool added = false;
            // Only storage files are taken and folders are skipped; if the clipboard held only
            // folders, added stays false and the call returns false.
            foreach (var file in items.OfType<Avalonia.Platform.Storage.IStorageFile>())
            {
                // The file content is read fully into memory, and the MIME type is derived from
                // the file name through MimeKit.
                _attachments.Add(new ComposeAttachment
                {
                    FileName = file.Name,
                    Content = await ReadAsync(file),
                    ContentType = MimeTypes.GetMimeType(file.Name)
                });
                added = true;
            }
            if (!added) return false;

            ShowAttachments();
            MarkDirty();
            return true;
        }
        catch (Exception ex)
        {
            Log.Info("Zwischenablage: " + ex.Message);
            return false;
        }
    }

    // ----- Tastenkürzel -----

    private static string ShortcutsText()
    {
        // Configurable shortcuts are displayed through ShortcutMap.Current, so the text follows
        // the user's key settings, while fixed keys are written out; one or two tabs line up the
        // description column.
        string n = Environment.NewLine;
        var sc = ShortcutMap.Current;

        return sc.Display("Compose.Send") + "\t" + L.T("Senden") + n
             + sc.Display("Compose.Save") + "\t\t" + L.T("Speichern (Entwurf)") + n
             + sc.Display("Compose.Print") + "\t\t" + L.T("Drucken") + n
             + sc.Display("Compose.Close") + "\t\t" + L.T("Schließen") + n +
               n
             + L.T("") + "\t" + L.T("Fett / Kursiv / Unterstrichen") + n
             + L.T("Strg+Umschalt+C / V") + "\t" + L.T("Format kopieren / übertragen") + n
             + "Strg+K\t\t" + L.T("Link einfügen") + n
             + L.T("") + "\t" + L.T("Rückgängig / Wiederholen") + n
             + sc.Display("Compose.Find") + "\t\t" + L.T("Suchen") + n
             + sc.Display("Compose.Replace") + "\t\t" + L.T("Ersetzen") + n
             + "Strg+A\t\t" + L.T("Alles markieren") + n +
               n
             + "F3\t\t" + L.T("Schnellbaustein einfügen (Namen vorher tippen)") + n
             + sc.Display("Compose.TellMe") + "\t\t" + L.T("Was möchten Sie tun? (Befehl suchen)") + n +
               n
             + L.T("Senden, Speichern, Drucken, Schließen und „Was möchten Sie tun?“ lassen sich unter Datei → Optionen → Tastenkürzel ändern.");
    }

    // ----- Schnellbausteine -----

    private static string QuickPartsHelpText()
    {
        // Static help text for quick parts, explaining insertion from the menu or by typing a name
        // and pressing F3.
        string n = Environment.NewLine;
        return L.T("Schnellbausteine sind vorbereitete Textblöcke (z. B. Grußformeln, Standardantworten).") + n
             + n
             + L.T("Einfügen:") + n
             + L.T("•  Einfügen → Schnellbausteine und den Baustein wählen, oder") + n
             + L.T("•  im Text den Namen des Bausteins (oder seinen eindeutigen Anfang) tippen und F3 drücken.") + n +
               n
             + L.T("Ist der getippte Text nicht eindeutig, erscheint die Auswahl.");
    }

    // ----- Empfängerfelder -----

    private void WireHeader()
    {
        FromBox.SelectionChanged += async (_, _) =>
        {
            // Only changes made by the user after the window is ready count as a user choice;
            // changes made in code while _settingFrom is set do not. The sender font and default
            // signature are then applied in that order.
            if (_ready && !_settingFrom) _fromChosenByUser = true;
            MarkDirty();
            UpdateStatus();
            await ApplySenderFontAsync();
            await ApplyDefaultSignatureAsync(false);
        };

        // Greetings are refreshed only once the window is ready and greetings are enabled; the
        // sender suggestion and the signature then follow the new recipients.
        ToBox.Changed += async (_, _) =>
        {
            MarkDirty();
            if (_ready && _greetingsEnabled)
                await UpdateGreetingsAsync(caretBelow: false);
            await ApplySenderSuggestionAsync();
            await ApplyDefaultSignatureAsync(true);
        };
        CcBox.Changed += (_, _) => MarkDirty();
        BccBox.Changed += (_, _) => MarkDirty();

        SubjectBox.TextChanged += (_, _) =>
        {
            MarkDirty();
            UpdateTitle();
        };
        // Tab without modifiers is taken over so focus goes into the body below the greeting line;
        // Handled stops the default focus move, while Shift+Tab keeps its normal behaviour.
        SubjectBox.KeyDown += (_, e) =>
        {
            // Tab: nach dem Betreff springt der Cursor in den Textkörper –
            // unter die Grußzeile.
            if (e.Key == Key.Tab && e.KeyModifiers == KeyModifiers.None)
            {
                e.Handled = true;
                Editor.FocusBelowGreeting();
            }
        };

        PickToButton.Click += async (_, _) => await PickContactsAsync(ToBox);
        SenderMemoryButton.Click += async (_, _) => await ShowSenderMemoryMenuAsync(SenderMemoryButton);
        PickCcButton.Click += async (_, _) => await PickContactsAsync(CcBox);
        PickBccButton.Click += async (_, _) => await PickContactsAsync(BccBox);
        // The three greeting links call DecideGreetingAsync with the flag pairs (true, false),
        // (true, true) and (false, false).
        GreetingSaveLink.Click += async (_, _) => await DecideGreetingAsync(true, false);
        GreetingEditLink.Click += async (_, _) => await DecideGreetingAsync(true, true);
        GreetingRejectLink.Click += async (_, _) => await DecideGreetingAsync(false, false);
    }

    private void SetCc(IEnumerable<AddressInfo> cc)
    {
        CcBox.SetRecipients(cc);
        // Shows the Cc row without moving the caret, so programmatically filled recipients stay
        // visible.
        ShowCcBcc(true, null, focus: false);
    }

    private void SetBcc(IEnumerable<AddressInfo> bcc)
    {
        BccBox.SetRecipients(bcc);
        ShowCcBcc(null, true, focus: false);
    }

    /// <summary>
    /// For each row, null leaves it unchanged, false hides it and clears its recipients so hidden
    /// fields keep no addresses, and true shows it and focuses its input only when focus is set;
    /// afterwards the toggle buttons take the "active" class according to the actual visibility.
    /// </summary>
    private void ShowCcBcc(bool? cc, bool? bcc, bool focus = true)
    {
        // Zeile ein-/ausblenden, den Umschalter hervorheben. Der Cursor
        // springt nur ins Feld, wenn es gewünscht ist.
        if (cc.HasValue)
        {
            bool show = cc.Value;
            CcCaption.IsVisible = CcBox.IsVisible = PickCcButton.IsVisible = show;
            if (!show) CcBox.SetRecipients([]);
            else if (focus) CcBox.FocusInput();
        }
        if (bcc.HasValue)
        {
            bool show = bcc.Value;
            BccCaption.IsVisible = BccBox.IsVisible = PickBccButton.IsVisible = show;
            if (!show) BccBox.SetRecipients([]);
            else if (focus) BccBox.FocusInput();
        }
        CcButton.Classes.Set("active", CcBox.IsVisible);
        BccButton.Classes.Set("active", BccBox.IsVisible);
    }

    private async Task PickContactsAsync(RecipientBox box)
    {
        // A cancelled dialog or an empty selection changes nothing.
        var picked = await new AddressBookWindow(Session).ShowDialog<List<AddressInfo>?>(this);
        if (picked != null && picked.Count > 0)
        {
            box.Add(picked);
            MarkDirty();
        }
    }

    /// <summary>Outlook „Namen überprüfen“: ungültige Einträge melden.</summary>
    private async Task CheckNamesAsync()
    {
        // ResolveNames runs on all three boxes and returns the invalid entries; then an empty
        // recipient list is reported first, invalid addresses are listed one per line in a dialog,
        // and otherwise a confirmation is shown.
        var invalid = new[] { ToBox, CcBox, BccBox }.SelectMany(b => b.ResolveNames()).ToList();
        if (ToBox.Items.Count + CcBox.Items.Count + BccBox.Items.Count == 0)
        {
            StatusText.Text = L.T("Es sind noch keine Empfänger eingetragen.");
        }
        else if (invalid.Count > 0)
        {
            await Dialogs.InfoAsync(this, L.T("Namen überprüfen"),
                L.T("Diese Adressen sind ungültig:") + Environment.NewLine
                + string.Join(Environment.NewLine, invalid.Select(a => a.Address)));
        }
        else StatusText.Text = L.T("Alle Empfängeradressen sind gültig.");
    }

    private async Task EditReplyToAsync()
    {
        // The dialog starts with the current reply-to address, and null means cancel.
        var picked = await new EmailContactWindow(_replyTo, true).ShowDialog<AddressInfo?>(this);
        if (picked == null) return;
        // A blank address clears the reply-to, so replies go back to the sender again.
        _replyTo = string.IsNullOrWhiteSpace(picked.Address) ? null : picked;
        StatusText.Text = _replyTo == null
            ? L.T("Antworten gehen an den Absender.")
            : L.T("Antworten gehen an {0}.", _replyTo.Address);
        MarkDirty();
        UpdateRibbonState();
    }

    // ----- Empfängerliste aus freiem Text zusammensetzen -----

    internal static List<AddressInfo> Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return [];
        if (MimeKit.InternetAddressList.TryParse(text.Replace(';', ','), out var list))
            return list.Mailboxes.Select(m => new AddressInfo(m.Name ?? string.Empty, m.Address)).ToList();
        // When MimeKit rejects the text, it is split on ';' and ',' and trimmed, and each piece
        // becomes an address with no name and no validation.
        return text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(a => new AddressInfo(string.Empty, a)).ToList();
    }

    // ----- Anreden -----

    /// <summary>Holt für jeden gültigen An-Empfänger einen Anredevorschlag und
    /// setzt die Anreden, sofern inzwischen keine neuere Aktualisierung
    /// begonnen hat.</summary>
    private async Task UpdateGreetingsAsync(bool caretBelow)
    {
        // Greetings are not touched once they are detached or when the editor is not in rich mode.
        if (_greetingsDetached || !Editor.IsRich) return;
        // Each call takes a new version number: if call A gets 5 and call B starts during A's
        // awaits and gets 6, A sees 6 ≠ 5 at the end and applies nothing.
        int version = ++_greetingVersion;

        foreach (var address in ToBox.Items.Where(a => RecipientBox.IsValid(a.Address)))
        {
            // Each address gets one suggestion task; existing entries, including resolved or
            // declined ones, are kept.
            if (_greetings.ContainsKey(address.Address)) continue;
            // The name is copied to a local variable before the background task captures it.
            string name = address.Name;
            // The lookup runs on the thread pool, and failures are logged and yield a null
            // suggestion so one address cannot break the others; the entry starts with no result
            // and both flags false.
            _greetings[address.Address] = (Task.Run(async () =>
            {
                try { return await Session.Salutations.SuggestAsync(address.Address, name); }
                catch (Exception ex)
                {
                    Log.Info("Anrede für " + address.Address + ": " + ex.Message);
                    return null;
                }
            }), null, false, false);
        }

        // The keys are copied because entries are replaced during the loop; every unresolved task
        // is awaited, including those from earlier calls, and the declined flag is kept.
        foreach (string key in _greetings.Keys.ToList())
        {
            var entry = _greetings[key];
            if (!entry.Resolved)
                _greetings[key] = (entry.Task, await entry.Task, true, entry.Declined);
        }
        // A newer refresh has started in the meantime, so only that refresh applies the greetings.
        if (version != _greetingVersion) return;

        await ApplyGreetingsAsync(caretBelow);
    }
}
