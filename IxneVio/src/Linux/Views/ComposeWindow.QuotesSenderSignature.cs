/*
 * Sets up the compose window, inserts quotes with suggested replies, and keeps the sender and
 * signature in step with the recipients. PrepareAsync loads the data and picks the first sender,
 * signature and base font before the window is shown. OnOpenedAsync then starts the editor, sets
 * _ready and completes _bodyReady, and quote requests from outside wait on that task. Sender
 * suggestions and default signatures both compare SignatureRecipientsKey with the last key they
 * handled, so they skip unchanged recipients. They also use request counters so the result of an
 * older async lookup is dropped. The sender-memory menu stores or removes fixed sender assignments
 * for single addresses or whole domains.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using FluentIcons.Common;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow : Window
{
    // ------------------------------------------------------------- Setup

    /// <summary>
    /// Lädt Optionen, Konten, Unterschriften und Adressbuch und wählt Absender, Unterschrift
    /// und Grundschrift für die Mail.
    /// </summary>
    private async Task PrepareAsync(MailAccount? from, bool reply, string? fromAddress,
        IReadOnlyList<AddressInfo>? to)
    {
        _reply = reply;
        _options = await AppOptions.LoadAsync(Session.Store);
        _accounts = await Session.Accounts.GetSendingAccountsAsync();
        _signatures = await Session.Items.GetSignaturesAsync();
        // The chooser works on the signature list loaded just above, so it has to be created after
        // that list.
        _chooser = new SignatureChooser(Session, _signatures);
        _addressBook = new AddressBook(Session);
        // Das Adressbuch laden, bevor die Empfängerfelder Vorschläge anbieten.
        await _addressBook.LoadAsync();
        // All three recipient boxes ask the same address book, and the lambda reads _addressBook
        // only when a suggestion is requested.
        foreach (RecipientBox box in new[] { ToBox, CcBox, BccBox })
            box.SuggestProvider = text => _addressBook.Suggest(text);

        // Ohne vorgegebenes Konto gilt das Standardkonto zum Senden.
        from ??= await Session.Accounts.GetDefaultSendingAccountAsync(_accounts);
        (MailAccount? account, AddressInfo? sender) =
            ComposeLogic.ResolveSender(_accounts, from, fromAddress);

        // FromBox entries match this list index for index, and the From property relies on that
        // when it reads _fromAddresses[SelectedIndex].
        _fromAddresses = ComposeLogic.FromAddresses(_accounts);
        FromBox.ItemsSource = _fromAddresses
            .Select(a => a.Name.Length > 0 ? $"{a.Name} <{a.Address}>" : a.Address).ToList();
        // Eine Antwort startet mit der Adresse, an die die Mail ging — sonst mit dem
        // ersten Konto.
        FromBox.SelectedIndex = sender == null
            ? (_fromAddresses.Count > 0 ? 0 : -1)
            : Math.Max(0, _fromAddresses.FindIndex(a =>
                string.Equals(a.Address, sender.Address, StringComparison.OrdinalIgnoreCase)));

        // A default signature is looked up only when both the account and the sender were
        // resolved; otherwise _currentSignature keeps the value it already had.
        if (account != null && sender != null && _chooser != null)
        {
            var signature = await _chooser.DefaultSignatureAsync(
                account, sender.Address, reply, to ?? Array.Empty<AddressInfo>());
            // A null result becomes an empty string, so AppendSignature and the comparisons in
            // ApplyDefaultSignatureAsync always work on a string.
            _currentSignature = signature ?? string.Empty;
        }
        _defaultSignatureHtml = _currentSignature;
        // ApplyDefaultSignatureAsync returns early while the selected sender still equals this
        // address, so the starting sender does not trigger a second signature lookup.
        _signatureSender = From?.Address ?? string.Empty;

        // Die Grundschrift kommt aus dem Konto, sonst gilt die Voreinstellung.
        _baseFont = ComposeBaseFont.From(account?.ComposeFont) ?? ComposeBaseFont.Default;
        // Records which sender the current base font belongs to, in the same way as
        // _signatureSender.
        _fontSender = From?.Address ?? string.Empty;

        Editor.AutoEmoji = _options.AutoEmoji;
        // Restricts the remembered tab to 1–6: a stored 0 opens tab 1 and a stored 9 opens tab 6.
        RibbonTabs.SelectedIndex = Math.Clamp(LastTab, 1, 6);
        SetRibbonVisible(DefaultRibbonVisible, remember: false);
    }

    /// <summary>
    /// Attachments, status and title are refreshed before the window becomes visible over its
    /// owner.
    /// </summary>
    private void Present(Window owner)
    {
        ShowAttachments();
        UpdateStatus();
        UpdateTitle();
        Show(owner);
    }

    private async Task OnOpenedAsync()
    {
        // A false result means there is no rich editor, and RichUnavailable picks which of the two
        // plain-text hints is shown.
        if (!await Editor.InitializeAsync())
        {
            // Ohne WebKit fehlt der WYSIWYG-Editor. Die Mail wird als reiner Text geschrieben,
            // die Formatleiste bleibt ausgeblendet, der Hinweis erklärt, was zu tun ist.
            FormatBar.IsVisible = false;
            EditorHint.IsVisible = true;
            EditorHintText.Text = Editor.RichUnavailable
                ? T("Für das Schreiben mit Formatierung fehlt WebKitGTK (siehe Hinweis im Lesebereich). Die Nachricht wird als reiner Text geschrieben.")
                : T("Der HTML-Editor konnte nicht gestartet werden. Die Nachricht wird als reiner Text geschrieben.");
        }
        else if (!Editor.SpellCheckAvailable)
        {
            // Fehlt das Wörterbuch, wird der Befehl zum Installieren angezeigt.
            var install = SpellChecking.InstallCommand(L.Current.Culture);
            // With no known install command for the current culture, no hint appears at all.
            if (install != null)
            {
                StatusText.Text = T("Für die Rechtschreibprüfung fehlt das Wörterbuch. Installieren mit: {0}", install);
                // The install link is shown only when a terminal installer can run the command;
                // otherwise only the text is shown.
                DictionaryInstallLink.IsVisible = TerminalInstaller.IsAvailable;
            }
        }
        // The base font goes into the editor, so it can only be applied after the editor has been
        // initialised.
        await ApplyBaseFontAsync(_baseFont);
        // From here on, ApplyDefaultSignatureAsync and ApplySenderSuggestionAsync stop returning
        // early at their _ready check.
        _ready = true;
        // For a new mail the key is null, so the call below sees changed recipients. For a reply
        // or draft it starts equal to the current key, so the call returns without touching the
        // sender.
        _senderRecipients = _context.Original == null && _context.Draft == null
            // Antworten und Entwürfe behalten ihren Absender, bis sich die Empfänger ändern.
            ? null : SignatureRecipientsKey();
        await ApplySenderSuggestionAsync();

        SalutationButton.IsVisible = _greetingsEnabled;
        if (_greetingsEnabled) await UpdateGreetingsAsync(caretBelow: true);

        // Cleared after the opening steps, so changes made while opening are not counted as
        // unsaved edits.
        _dirty = false;
        UpdateStatus();
        FocusStart();
        // Releases callers of the public InsertQuoteAsync. TrySetResult does not throw if the task
        // has already been completed.
        _bodyReady.TrySetResult(true);
    }

    /// <summary>
    /// Zitiert einen Mailinhalt (Klartext) am Anfang des Entwurfs, sobald der Editor bereit ist.
    /// </summary>
    public async Task InsertQuoteAsync(string text)
    {
        // Waits for OnOpenedAsync to finish, so the quote is inserted into an editor that has been
        // initialised.
        await _bodyReady.Task;
        await InsertQuoteAsync(text, atEnd: false);
    }

    /// <summary>
    /// Zitiert einen Mailinhalt als Absatz und bietet danach passende Antworten an.
    /// </summary>
    /// <param name="atEnd">Am Ende statt am Anfang.</param>
    private async Task InsertQuoteAsync(string text, bool atEnd)
    {
        string html = Citations.QuoteHtml(text);
        // An empty result means there is nothing to quote, and the draft is not marked dirty.
        if (html.Length == 0) return;

        // The returned position is used to place the suggestion menu under the new quote.
        var location = await Editor.InsertQuoteAsync(html, atEnd);
        MarkDirty();
        StatusText.Text = T("Zitat eingefügt – Ihre Antwort darunter schreiben.");

        await ShowCitationSuggestionsAsync(text, location);
    }

    /// <summary>Zitiert den markierten Text am Ende des Entwurfs.</summary>
    private async Task QuoteSelectionAsync()
    {
        string selected = await Editor.GetSelectionTextAsync();
        // A selection made only of whitespace counts as no selection.
        if (selected.Trim().Length == 0)
        {
            StatusText.Text = T("Markieren Sie zuerst den Text, den Sie zitieren möchten.");
            return;
        }
        await InsertQuoteAsync(selected, atEnd: true);
    }

    /// <summary>Bietet Antworten zum Zitat an der Einfügemarke an.</summary>
    private async Task SuggestForQuoteAtCaretAsync()
    {
        // An empty question means the caret is not under any quote; location is passed on to
        // position the menu.
        var (question, location) = await Editor.QuoteAtCaretAsync();
        if (question.Trim().Length == 0)
        {
            StatusText.Text = T("Die Einfügemarke steht unter keinem Zitat.");
            return;
        }
        // False means there were no suggestions or the window is no longer visible.
        if (!await ShowCitationSuggestionsAsync(question, location))
            StatusText.Text = T("Zu diesem Zitat gibt es noch keine passende Antwort.");
    }

    /// <summary>
    /// Zeigt unter dem Zitat passende Antworten. Liefert true, wenn es etwas anzubieten gab.
    /// </summary>
    /// <param name="location">Platzierung unter dem Zitat — sonst oben links im Editor.</param>
    private async Task<bool> ShowCitationSuggestionsAsync(string question, Avalonia.Point? location)
    {
        var suggestions = await Citations.SuggestAsync(Session, question);
        // No menu is built if there is nothing to offer or the window has been hidden in the
        // meantime.
        if (suggestions.Count == 0 || !IsVisible) return false;

        var flyout = new MenuFlyout();
        flyout.Items.Add(new MenuItem
        {
            Header = T("Passende Antworten:"),
            IsEnabled = false,
        });
        foreach (var suggestion in suggestions)
        {
            MenuItem item = new() { Header = suggestion.MenuText };
            // The tooltip shows the suggestion as plain text, cut to 600 characters.
            ToolTip.SetTip(item, HtmlUtil.Truncate(HtmlUtil.ToText(suggestion.Html), 600));
            // Each click handler inserts the HTML of its own suggestion.
            string html = suggestion.Html;
            item.Click += async (_, _) =>
            {
                await Editor.InsertHtmlAsync(html);
                MarkDirty();
                StatusText.Text = T("Antwort eingefügt.");
                Editor.FocusEditor();
            };
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new Separator());
        var done = new MenuItem { Header = T("Selbst antworten (Esc)") };
        done.Click += (_, _) => Editor.FocusEditor();
        flyout.Items.Add(done);

        // Das Menü erscheint unter dem Zitat, ohne Angabe oben links im Editor.
        var at = location ?? new Avalonia.Point(24, 24);
        // The menu hangs from the editor's top-left corner and opens down and to the right,
        // shifted by the offsets. Example: at (100, 500) in an editor 300 high, X becomes 100 and
        // Y becomes Clamp(504, 0, 260) = 260. Without a location the offsets are 24 and 28.
        flyout.Placement = PlacementMode.AnchorAndGravity;
        flyout.PlacementAnchor = PopupAnchor.TopLeft;
        flyout.PlacementGravity = PopupGravity.BottomRight;
        flyout.HorizontalOffset = Math.Max(0, at.X);
        flyout.VerticalOffset = Math.Clamp(at.Y + 4, 0, Math.Max(0, Editor.Bounds.Height - 40));
        flyout.ShowAt(Editor);
        return true;
    }

    /// <summary>
    /// Setzt den Fokus: in den Text, wenn Empfänger und Betreff schon feststehen, sonst ins
    /// Empfängerfeld oder in den Betreff.
    /// </summary>
    private void FocusStart()
    {
        // The body gets focus when _focusBody is set or when both a recipient and a subject exist.
        // The caret move is started without awaiting it.
        if (_focusBody || (ToBox.Items.Count > 0 && (SubjectBox.Text ?? string.Empty).Length > 0))
        {
            _ = Editor.CaretToStartAsync();
            Editor.FocusEditor();
            return;
        }
        // With no recipient the To field gets focus; with a recipient but no subject the subject
        // field gets focus.
        if (ToBox.Items.Count == 0)
        {
            ToBox.FocusInput();
            return;
        }
        SubjectBox.Focus();
    }

    // ------------------------------------------------------------- Absender & Unterschrift

    /// <summary>Adresse des ausgewählten Absenders.</summary>
    private AddressInfo? From =>
        FromBox.SelectedIndex < 0 || FromBox.SelectedIndex >= _fromAddresses.Count
            ? null : _fromAddresses[FromBox.SelectedIndex];

    /// <summary>
    /// Null when no sender is selected or when AccountOf finds no account for the address.
    /// </summary>
    private MailAccount? FromAccount
    {
        get
        {
            var from = From;
            return from == null ? null : ComposeLogic.AccountOf(_accounts, from.Address);
        }
    }

    /// <summary>Hängt die Unterschrift markiert an den Text an.</summary>
    private string AppendSignature(string html) =>
        _useDefaultSignature ? html + "<br>" + ComposeFormatting.MarkSignature(_signatureId, _currentSignature) : html;

    /// <summary>Das Zitat steht bei Antworten und Weiterleitungen unter der Unterschrift.</summary>
    private string SignatureAboveQuote(string quoteHtml) =>
        "<br>" + ComposeFormatting.MarkSignature(_signatureId, _currentSignature) + quoteHtml;

    /// <summary>
    /// The old HTML is passed along with _signatureId, so the editor can find the signature block
    /// it replaces.
    /// </summary>
    private async Task ReplaceSignatureAsync(string html)
    {
        string previous = _currentSignature;
        _currentSignature = html;
        await Editor.ReplaceSignatureAsync(_signatureId, previous, html);
        MarkDirty();
    }

    private string SignatureRecipientsKey() =>
        string.Join(";", ToBox.Items.Select(a => a.Address.Trim().ToLowerInvariant()).OrderBy(e => e, StringComparer.Ordinal));

    /// <param name="recipientsChanged">Aufruf nach einer Änderung der Empfänger statt des Absenders.</param>
    private async Task ApplyDefaultSignatureAsync(bool recipientsChanged)
    {
        // Does nothing before the window is ready, when the default signature is switched off,
        // without a chooser, or without a selected sender.
        if (!_ready || !_useDefaultSignature || _chooser == null) return;
        if (From is not { } from) return;

        string recipients = SignatureRecipientsKey();
        // After a recipient change, a signature the user picked by hand and an unchanged key both
        // stop the lookup. After a sender change, the same sender (ignoring case) stops it; a new
        // sender clears _signatureChosen so its default may replace a manual pick.
        if (recipientsChanged)
        {
            if (_signatureChosen || recipients == _signatureRecipients) return;
        }
        else
        {
            if (string.Equals(from.Address, _signatureSender, StringComparison.OrdinalIgnoreCase)) return;
            _signatureChosen = false;
        }
        // The state is updated before the account check, so an address without an account is not
        // tried again for the same sender.
        _signatureSender = from.Address;
        _signatureRecipients = recipients;

        // Only the newest call may apply its result; a call overtaken by a later one returns at
        // the check after the await.
        int request = ++_signatureRequest;
        var account = ComposeLogic.AccountOf(_accounts, from.Address);
        if (account == null) return;

        string? html = await _chooser.DefaultSignatureAsync(account, from.Address, _reply, ToBox.Items.ToList());
        if (request != _signatureRequest || _signatureChosen) return;
        // A blank result, or one equal to the current signature, leaves the editor untouched.
        if (string.IsNullOrWhiteSpace(html) || html == _currentSignature) return;

        await ReplaceSignatureAsync(html);
    }

    // ----------------------------------------------- Absender nach Empfänger

    /// <summary>
    /// Wählt den Absender passend zu den Empfängern, solange er nicht von Hand gewählt wurde.
    /// </summary>
    private async Task ApplySenderSuggestionAsync()
    {
        // Once the user has picked a sender by hand, no sender is suggested.
        if (!_ready || _fromChosenByUser) return;

        // Nur bei geänderten Empfängern neu suchen.
        string recipients = SignatureRecipientsKey();
        // The key is stored even when To is empty, so a repeated call with the same recipients
        // does nothing.
        if (recipients == _senderRecipients) return;
        _senderRecipients = recipients;

        if (ToBox.Items.Count == 0) return;

        int request = ++_senderRequest;
        List<string> addresses = ToBox.Items.Select(a => a.Address).ToList();
        // The lookup runs on the thread pool. Its result is dropped if a newer request started or
        // the user picked a sender meanwhile.
        var choice = await Task.Run(() => Session.SenderChoices.ForRecipientsAsync(addresses, _accounts));
        if (request != _senderRequest || _fromChosenByUser || choice == null) return;

        int index = _fromAddresses.FindIndex(a =>
            string.Equals(a.Address, choice.FromAddress, StringComparison.OrdinalIgnoreCase));
        // A suggested address missing from the list, or one that is already selected, changes
        // nothing.
        if (index < 0 || index == FromBox.SelectedIndex) return;

        // The flag is set only while this code changes the selection, and finally clears it even
        // if the assignment throws.
        _settingFrom = true;
        try { FromBox.SelectedIndex = index; }
        finally { _settingFrom = false; }
    }

    /// <summary>Zeigt das Menü, mit dem der Absender fest an Empfänger oder Domänen gebunden wird.</summary>
    private async Task ShowSenderMemoryMenuAsync(Control anchor)
    {
        string from = From?.Address.Trim() ?? string.Empty;
        // Uses only entries containing '@', with duplicates removed ignoring case, and at most 8
        // of them.
        List<string> addresses = ToBox.Items.Select(a => a.Address.Trim())
            .Where(a => a.Contains('@')).Distinct(StringComparer.OrdinalIgnoreCase).Take(8).ToList();

        var flyout = new MenuFlyout();
        // Without recipients or a sender, the menu only shows a disabled hint.
        if (addresses.Count == 0 || from.Length == 0)
        {
            flyout.Items.Add(new MenuItem
            {
                Header = T("Zuerst Empfänger in „An“ eingeben"),
                IsEnabled = false,
            });
        }
        else
        {
            var service = Session.SenderChoices;
            // Holds the stored choice for each address; they are loaded one after another on the
            // thread pool.
            var current = new Dictionary<string, SenderChoice?>(StringComparer.OrdinalIgnoreCase);
            foreach (string address in addresses)
                current[address] = await Task.Run(() => service.GetAsync(address));

            foreach (string address in addresses)
            {
                SenderChoice? active = current[address];
                // The radio item is checked only when the address has an address-level choice that
                // uses the current sender.
                MenuItem item = new()
                {
                    Header = T("{0} immer für {1} verwenden", from, address),
                    ToggleType = MenuItemToggleType.Radio,
                    IsChecked = active is { Source: SenderChoiceSource.Address }
                        && string.Equals(active.FromAddress, from, StringComparison.OrdinalIgnoreCase),
                };
                // Passes false here, where the domain loop below passes true, and clears
                // _fromChosenByUser so suggestions apply again.
                item.Click += async (_, _) =>
                {
                    await Task.Run(() => service.SetFixedAsync(address, false, from));
                    _fromChosenByUser = false;
                    Toast.Info(T("Bei {0} wird immer {1} als Absender gewählt.", address, from));
                };
                flyout.Items.Add(item);
            }

            // One entry per distinct non-empty domain among the addresses.
            foreach (string domain in addresses.Select(SenderChoiceService.DomainOf).Where(d => d.Length > 0).Distinct(StringComparer.Ordinal))
            {
                // The domain item is checked when any loaded choice is a domain choice for this
                // domain that uses the current sender.
                SenderChoice? active = current.Values.FirstOrDefault(v => v is { Source: SenderChoiceSource.Domain }
                    && string.Equals(v.Key, domain, StringComparison.OrdinalIgnoreCase));
                MenuItem item = new()
                {
                    Header = T("{0} immer für alle Adressen @{1} verwenden", from, domain),
                    ToggleType = MenuItemToggleType.Radio,
                    IsChecked = active != null
                        && string.Equals(active.FromAddress, from, StringComparison.OrdinalIgnoreCase),
                };
                // Uses the first recipient in this domain as the address for the domain
                // assignment.
                string sample = addresses.First(a => SenderChoiceService.DomainOf(a)
                    .Equals(domain, StringComparison.OrdinalIgnoreCase));
                item.Click += async (_, _) =>
                {
                    await Task.Run(() => service.SetFixedAsync(sample, true, from));
                    _fromChosenByUser = false;
                    Toast.Info(T("Für alle Adressen @{0} wird immer {1} verwendet.", domain, from));
                };
                flyout.Items.Add(item);
            }

            // Hier sichtbar, hier entfernbar — sonst klebt die einmal gelernte Zuordnung ewig.
            var alt = current.Where(p => p.Value is { IsFixed: true })
                .Select(p => (address: p.Key, choice: p.Value!))
                .GroupBy(p => (p.choice.Source, p.choice.Key.ToLowerInvariant()))
                .Select(g => g.First()).ToList();
            // The separator appears only when there is at least one fixed assignment to remove.
            if (alt.Count > 0)
                flyout.Items.Add(new Separator());
            // Fixed choices are grouped by source and lowercase key, so several addresses that
            // share one domain assignment produce a single removal item.
            foreach (var (address, choice) in alt)
            {
                // Decides both the header text and the second argument passed to RemoveFixedAsync.
                bool domain = choice.Source == SenderChoiceSource.Domain;
                MenuItem item = new()
                {
                    Header = domain
                        ? T("Feste Zuordnung für @{0} entfernen ({1})", choice.Key, choice.FromAddress)
                        : T("Feste Zuordnung für {0} entfernen ({1})", choice.Key, choice.FromAddress),
                };
                item.Click += async (_, _) =>
                {
                    await Task.Run(() => service.RemoveFixedAsync(address, domain));
                    _fromChosenByUser = false;
                    Toast.Info(T("Die Zuordnung gilt nicht mehr. Ohne Zuordnung wird der zuletzt benutzte Absender gewählt."));
                };
                flyout.Items.Add(item);
            }
            // A disabled closing line says which sender applies when there is no fixed assignment.
            flyout.Items.Add(new Separator());
            flyout.Items.Add(new MenuItem
            {
                Header = T("Ohne feste Zuordnung gilt der zuletzt an den Empfänger benutzte Absender."),
                IsEnabled = false,
            });
        }
        // The menu opens at the control that was passed in.
        flyout.ShowAt(anchor);
    }
}
