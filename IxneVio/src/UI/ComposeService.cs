using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using Microsoft.Extensions.Options;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using AddressForm = WelnoTix.MailClient.IxneVio.Services.AddressForm;
using ComposeDraft = WelnoTix.MailClient.IxneVio.Services.ComposeDraft;
using OutlookItemKind = WelnoTix.MailClient.IxneVio.Services.OutlookItemKind;
using SalutationPerson = WelnoTix.MailClient.IxneVio.Services.SalutationPerson;
using SalutationSuggestion = WelnoTix.MailClient.IxneVio.Services.SalutationSuggestion;
using SenderChoice = WelnoTix.MailClient.IxneVio.Services.SenderChoice;
using SenderChoiceSource = WelnoTix.MailClient.IxneVio.Services.SenderChoiceSource;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Compose, replies, forwards and sending. Sending never writes the mail straight to the server:
/// it is put into the Outbox and a worker transfers it (when its start time has come).
/// </summary>
public sealed class ComposeService
{
    private const string ImportedTemplatePrefix = "import:";

    private readonly ProfileSession _session;
    private readonly TemplateService _templates;
    private readonly AddressBook _addressBook;

    /// <summary>Replies that are currently open, so a second one reuses their window.</summary>
    private readonly Dictionary<string, NewMailForm> _openReplies = new(StringComparer.Ordinal);

    public ComposeService(ProfileSession session, TemplateService templates)
    {
        _session = session;
        _templates = templates;
        _addressBook = new AddressBook(session);
    }

    public void InvalidateAddressBook() => _addressBook.Invalidate();

    private static EmailContact Contact(AddressInfo a)
        => a is AddressGroup group
            ? new EmailContactGroup
            {
                Name = group.Name,
                Members = group.Members.Select(Contact).ToList(),
            }
            : new EmailContact { Email = a.Address, Name = string.IsNullOrWhiteSpace(a.Name) ? null : a.Name };

    private static AddressInfo Address(EmailContact c) => new(c.Name ?? string.Empty, c.Email);

    private static ComposeDraft ToDraft(EmailMessage m)
        => new()
        {
            From = Address(m.From),
            To = m.To.Select(Address).ToList(),
            Cc = m.Cc.Select(Address).ToList(),
            Bcc = m.Bcc.Select(Address).ToList(),
            Subject = m.Subject ?? string.Empty,
            Body = m.Body ?? string.Empty,
            ReplyTo = m.ReplyTo == null ? null : Address(m.ReplyTo),
            Importance = m.Priority == EmailPriority.High ? Importance.High
                : m.Priority == EmailPriority.Low ? Importance.Low : Importance.Normal,
            RequestReadReceipt = m.RequestReadReceipt,
            RequestDeliveryReceipt = m.RequestDeliveryReceipt,
            Attachments = m.Attachments.Select(a => new ComposeAttachment
            {
                FileName = a.FileName,
                Content = a.Content,
                ContentType = a.ContentType,
                ContentId = a.ContentId,
                IsInline = a.IsInline,
            }).ToList(),
        };

    private static EmailAttachment ToEmailAttachment(ComposeAttachment a)
        => new()
        {
            FileName = a.FileName,
            Content = a.Content,
            ContentType = a.ContentType,
            ContentId = a.ContentId,
            IsInline = a.IsInline,
        };

    /// <summary>
    /// Builds the compose window with the sending accounts, the address book, the templates and
    /// its managers, and pre-selects the sending account.
    /// </summary>
    private async Task<(NewMailForm Form, List<MailAccount> Accounts)> CreateFormAsync(
        ComposeContext context, MailAccount? from, bool reply, IReadOnlyList<AddressInfo>? to = null, string? fromAddress = null)
    {
        // The address book first, on its own: the compose window's ListBox is the same control,
        // so loading it on a background task while the form exists interleaves Items.Add calls
        // (a known cause of a rare native crash).
        await _addressBook.LoadAsync();

        var accounts = await _session.Accounts.GetSendingAccountsAsync();
        var signatures = await _session.Items.GetSignaturesAsync();
        var imported = await _session.Items.GetTemplatesAsync();

        // Only give the templates a moment: the window opens at once, and the snippet menu shows
        // what has loaded by then (this read does not cancel on its own).
        await Task.WhenAny(_templates.LoadAsync(), Task.Delay(TimeSpan.FromSeconds(3)));

        // An explicit from wins; only a null falls back to the default sending account, which may
        // itself be null when no account is set up.
        from ??= await _session.Accounts.GetDefaultSendingAccountAsync(accounts);

        Theme.ApplyToComposeWindow();
        var form = new NewMailForm(null, null, null, null)
        {
            CloseAfterSend = true,
            StartFocus = context.Original != null && !context.Forward ? ComposeStartFocus.Body : ComposeStartFocus.To,
            ShowSuccessMessage = false,
            AskForMissingVariables = false,
            RememberRecipients = false,
            Icon = IxneVioAppContext.WindowIcon,
            FromAccounts = ComposeLogic.FromAddresses(accounts).Select(Contact).ToList(),
            ContactSuggestions = text => _addressBook.Suggest(text).Select(Contact),
            SignatureProvider = () => signatures.Select(s => new MailSignature(s.Name, s.Html)).ToList(),
            TemplateProvider = () => TemplateMenu(imported),
            SnippetProvider = () => imported
                .Where(t => t.Kind == TemplateKind.Snippet)
                .Select(t => new MailSnippet(t.Name, t.Html)).ToList(),
            SnippetSaver = (name, html) => SaveSnippetAsync(imported, name, html),
            SnippetManager = owner => ManageSnippetsAsync(owner, imported),
            QuoteFormatter = Citations.QuoteHtml,
            CitationSuggestionProvider = CitationSuggestionsAsync,
            TemplateManager = owner => ManageTemplates(owner),
            SignatureManager = owner => ManageSignaturesAsync(owner, signatures, accounts),

            // The key chords are stored as text, so a renumbered Keys value cannot change them.
            SendKey = KeyChords.KeysOf("Compose.Send"),
            SendKeyAlt = KeyChords.KeysOf("Compose.SendAlt"),
            AddressBookKey = KeyChords.KeysOf("Compose.AddressBook"),
            SaveKey = KeyChords.KeysOf("Compose.Save"),
            PrintKey = KeyChords.KeysOf("Compose.Print"),
            TellMeKey = KeyChords.KeysOf("Compose.TellMe"),
            FindKey = KeyChords.KeysOf("Compose.Find"),
            ReplaceKey = KeyChords.KeysOf("Compose.Replace"),
            CloseKey = KeyChords.KeysOf("Compose.Close"),
            KeyFormatter = keys => KeyChords.From(keys).ToDisplay(),
        };

        // Set after the initializer because these lambdas capture form, which does not exist yet
        // inside its own object initializer.
        form.TemplateLoader = id => LoadTemplate(form, id, imported);
        // context.Proposals is the same list instance the send and draft paths receive, so ids
        // added by SuggestMeetings travel with this window's context.
        form.MeetingSuggestionProvider = owner => SuggestMeetings(owner, form, context.Proposals);
        form.OutlookItemProvider = PickOutlookItemAsync;
        form.RecipientPicker = (owner, title) =>
        {
            var picked = ContactPickerDialog.Pick(owner, _session, title);
            return picked?.Select(Contact).ToList();
        };
        form.InsertObjectProvider = (owner, kind) => InsertObjectAsync(owner, form, kind);

        // The chooser looks a recipient up in the address book and the rules again, so a
        // signature you chose in this window can never be filed somewhere new or larger.
        var chooser = new SignatureChooser(_session, signatures);
        form.DefaultSignatureProvider = (contact, recipients) =>
        {
            var account = AccountOf(accounts, contact);
            // Without an account for the chosen sender the provider returns a finished null task
            // rather than throwing, so the window simply keeps its current signature.
            return account == null
                ? Task.FromResult<string?>(null)
                : chooser.DefaultSignatureAsync(account, contact.Email, reply, recipients.Select(Address).ToList());
        };

        // Autovervollständigungsliste of the sender box: the address that belongs to the
        // recipients you pick, before the bound accounts and the standard sender.
        form.SenderSuggestionProvider = recipients => SenderSuggestionAsync(accounts, recipients);

        // Suggest the bound sender only when there is nothing written yet: a reply or a forward
        // already has a (different) sender.
        form.SuggestSenderOnOpen = context.Original == null && context.Draft == null;

        // Senderspeicher: weist den Absender an die gewählten Empfänger fest oder löst eine
        // vorhandene Zuordnung.
        form.SenderMemoryHandler = (owner, anchor, sender, recipients) =>
            ShowSenderMemoryMenuAsync(anchor, sender, recipients);

        // Die Schrift ist am Konto, nicht am Absender: die Fenster desselben Kontos haben sie.
        form.SenderFontProvider = contact => ToBaseFont(AccountOf(accounts, contact)?.ComposeFont);
        form.SenderFontSaver = (contact, font) => SaveComposeFontAsync(accounts, contact, font);

        // The LISTED address of the account is what is offered and compared with (see ComposeLogic.FromAddresses).
        var (selected, selectedAddress) = ComposeLogic.ResolveSender(accounts, from, fromAddress);
        from = selected;
        if (from != null && selectedAddress != null)
        {
            form.From = Contact(selectedAddress);
            // The initial signature uses the "to" handed in by the caller; a new mail passes none,
            // so the chooser sees an empty recipient list.
            form.DefaultSignatureHtml = await chooser.DefaultSignatureAsync(from, selectedAddress.Address, reply, to ?? Array.Empty<AddressInfo>()) ?? string.Empty;
        }
        else
            form.DefaultSignatureHtml = string.Empty;

        // Both handlers capture this context and account list, so a send or draft save of this
        // window always uses what existed when it opened; ManageSignaturesAsync updates those same
        // account objects in place.
        form.Sending += (_, e) => OnSending(form, e, context, accounts);
        form.DraftSaver = message => SaveDraftAsync(message, context, accounts);

        return (form, accounts);
    }

    /// <summary>
    /// Asks the meeting suggestion dialog for proposals to the recipients of the window, after
    /// asking for confirmation when there are none. Null when no proposals were created.
    /// </summary>
    private Task<string?> SuggestMeetings(IWin32Window owner, NewMailForm form, List<string> proposals)
    {
        // Without recipients the user is asked first; declining moves the focus to "To" and
        // returns null, so nothing is inserted and no proposal is recorded.
        if (form.ToRecipients.Count == 0 && !ConfirmWithoutRecipients(owner))
        {
            form.FocusTo();
            return Task.FromResult<string?>(null);
        }

        using var dialog = new MeetingSuggestionDialog(_session, form.Subject, form.ToRecipients);
        if (dialog.ShowDialog(owner) != DialogResult.OK)
            return Task.FromResult<string?>(null);

        // Created by the dialog already: a message that is not sent afterwards must not remove them again.
        proposals.Add(dialog.ProposalId);
        return Task.FromResult<string?>(dialog.Html);
    }

    /// <summary>Offers the objects of the pop-up menu over der Schaltfläche Einfügen.</summary>
    private Task<string?> InsertObjectAsync(IWin32Window owner, NewMailForm form, string kind)
    {
        string? html = null;
        // An unknown kind falls through and yields null, as does a cancelled dialog; PollResults
        // only shows results and never inserts anything.
        switch (kind)
        {
            case "Chart":
                using (var dialog = new ChartDialog())
                    html = dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Html : null;
                break;
            case "SmartArt":
                using (var dialog = new SmartArtDialog())
                    html = dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Html : null;
                break;
            case "WordArt":
                using (var dialog = new WordArtDialog())
                    html = dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Html : null;
                break;
            case "Poll":
                // The poll is built for the current sender address, or an empty string when the
                // window has no sender yet.
                using (var dialog = new PollDialog(form.From?.Email ?? string.Empty))
                    html = dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Html : null;
                break;
            case "PollResults":
                using (var dialog = new PollResultsDialog(_session))
                    dialog.ShowDialog(owner);
                break;
        }
        return Task.FromResult<string?>(html);
    }

    /// <summary>Offers one of the drive's items and renders it to a sendable HTML fragment.</summary>
    private async Task<OutlookItemResult?> PickOutlookItemAsync(IWin32Window owner, string kind)
    {
        // Enum.Parse throws on a kind that is not an OutlookItemKind name; the caller must pass
        // exact member names.
        using var dialog = new OutlookItemDialog(_session, Enum.Parse<OutlookItemKind>(kind));
        if (dialog.ShowDialog(owner) != DialogResult.OK || dialog.SelectedRow == null)
            return null;

        var insertion = await OutlookItems.BuildAsync(_session, dialog.SelectedRow, dialog.AsAttachment);
        // A null build result is reported as a loading failure and inserts nothing; a cancelled
        // dialog or no selected row returns null silently.
        if (insertion == null)
        {
            MessageBox.Show(owner, L.T("Die Nachricht konnte nicht geladen werden. Besteht eine Verbindung zum Server?"), L.T("Outlook-Element"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }

        return new OutlookItemResult
        {
            Html = insertion.Html,
            Attachment = insertion.Attachment == null ? null : ToEmailAttachment(insertion.Attachment),
        };
    }

    /// <summary>Whether meeting proposals should be generated although the window has no recipients.</summary>
    private static bool ConfirmWithoutRecipients(IWin32Window owner)
    {
        var generate = new TaskDialogButton(L.T("Vorschläge trotzdem generieren"), allowCloseDialog: true);
        var keep = new TaskDialogButton(L.T("Abbrechen und Empfänger hinzufügen"), allowCloseDialog: true);

        // The safe choice, adding recipients, is the default button, and closing or Escape
        // (AllowCancel) also counts as not generating.
        var page = new TaskDialogPage
        {
            Caption = L.T("Terminvorschläge"),
            Heading = L.T("Sie haben keine Empfänger gewählt, Termine würden ohne Teilnehmer erstellt!"),
            Icon = TaskDialogIcon.Warning,
            Buttons = { generate, keep },
            DefaultButton = keep,
            AllowCancel = true,
        };

        return TaskDialog.ShowDialog(owner, page, TaskDialogStartupLocation.CenterOwner) == generate;
    }

    /// <summary>Turns on the automatic greeting, with the salutations saved for the recipients.</summary>
    private async Task EnableGreetingsAsync(NewMailForm form)
    {
        var options = await AppOptions.LoadAsync(_session.Store);
        // With the option off no greeting provider is set at all, so the window shows no automatic
        // greeting.
        if (!options.AutoSalutation)
            return;

        // Keyed case-insensitively by address so the saver finds the suggestion made for the same
        // mailbox however its case was typed.
        var suggestions = new Dictionary<string, SalutationSuggestion>(StringComparer.OrdinalIgnoreCase);
        form.GreetingProvider = async contact =>
        {
            var suggestion = await Task.Run(() => _session.Salutations.SuggestAsync(contact.Email, contact.Name));
            // The last suggestion per address is kept so that saving can pass on its form and
            // person; a greeting saved for an address never suggested is stored with its text
            // only.
            suggestions[contact.Email] = suggestion;
            return new MailGreeting(suggestion.Text, suggestion.Saved == null, suggestion.Reason);
        };
        form.GreetingSaver = (contact, text) => suggestions.TryGetValue(contact.Email, out var suggestion)
            ? _session.Salutations.SaveAsync(contact.Email, text, suggestion.Form, suggestion.Person)
            : _session.Salutations.SaveAsync(contact.Email, text, AddressForm.Unknown);

        // Opens the editor locked to this person (the name feeds the suggestion), returns null
        // when it is cancelled: the greeting in the mail stays as it is.
        form.GreetingEditor = (owner, contact, text) =>
            SalutationDialog.EditAsync(owner, _session, contact.Email, contact.Name, text);
    }

    /// <summary>The sender remembered for the recipients, as one of the listed addresses; null when there is none.</summary>
    private async Task<EmailContact?> SenderSuggestionAsync(List<MailAccount> accounts, IReadOnlyList<EmailContact> recipients)
    {
        // The store lookups run on the thread pool; false is passed through unchanged to
        // ForRecipientsAsync.
        var choice = await Task.Run(() => _session.SenderChoices.ForRecipientsAsync(recipients.Select(c => c.Email), accounts, false));
        if (choice == null)
            return null;

        // The remembered address is mapped onto a listed address; a choice that matches no current
        // account yields null instead of an unlisted sender.
        var address = ComposeLogic.ResolveSender(accounts, null, choice.FromAddress).Item2;
        return address == null ? null : Contact(address);
    }

    /// <summary>
    /// The sender memory menu under <paramref name="anchor"/>: binds the sender to each recipient
    /// or to their domain, and removes the bindings that exist.
    /// </summary>
    private async Task ShowSenderMemoryMenuAsync(Control anchor, EmailContact sender, IReadOnlyList<EmailContact> recipients)
    {
        var from = sender.Email?.Trim() ?? string.Empty;
        // Recipients are trimmed, limited to entries containing '@', de-duplicated without regard
        // to case and capped at eight, which keeps the menu and the lookups below bounded.
        var addresses = recipients
            .Select(c => c.Email?.Trim() ?? string.Empty)
            .Where(a => a.Contains('@'))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(8)
            .ToList();

        var menu = new ContextMenuStrip();
        // The menu disposes itself once closed; BeginInvoke defers that until the Closed event has
        // finished, so the strip is not disposed while it is still raising events.
        menu.Closed += (_, _) => anchor.BeginInvoke(new Action(menu.Dispose));

        // Without a sender or a usable recipient only a disabled hint is shown, so no binding can
        // be made with an empty address.
        if (addresses.Count == 0 || from.Length == 0)
        {
            menu.Items.Add(new ToolStripMenuItem(L.T("Zuerst Empfänger in „An“ eingeben")) { Enabled = false });
        }
        else
        {
            var service = _session.SenderChoices;
            var current = new Dictionary<string, SenderChoice?>(StringComparer.OrdinalIgnoreCase);
            foreach (var address in addresses)
                current[address] = await Task.Run(() => service.GetAsync(address));

            foreach (var address in addresses)
            {
                var choice = current[address];
                var item = new ToolStripMenuItem(L.T("{0} immer für {1} verwenden", from, address))
                {
                    Checked = choice != null && choice.Source == SenderChoiceSource.Address
                        && string.Equals(choice.FromAddress, from, StringComparison.OrdinalIgnoreCase),
                };
                item.Click += async (_, _) => await service.SetFixedAsync(address, false, from);
                menu.Items.Add(item);
            }

            // Domains repeat across recipients, so each appears once; addresses whose DomainOf is
            // empty get no domain entry.
            foreach (var domain in addresses.Select(SenderChoiceService.DomainOf).Where(d => d.Length > 0).Distinct())
            {
                var choice = current.Values.FirstOrDefault(c => c != null && c.Source == SenderChoiceSource.Domain
                    && string.Equals(c.Key, domain, StringComparison.OrdinalIgnoreCase));
                var item = new ToolStripMenuItem(L.T("{0} immer für alle Adressen @{1} verwenden", from, domain))
                {
                    Checked = choice != null && string.Equals(choice.FromAddress, from, StringComparison.OrdinalIgnoreCase),
                };
                // The domain binding is set through one recipient address of that domain; the true
                // flag makes it apply to the whole domain.
                var sample = addresses.First(a => SenderChoiceService.DomainOf(a) == domain);
                item.Click += async (_, _) => await service.SetFixedAsync(sample, true, from);
                menu.Items.Add(item);
            }

            // Only fixed bindings can be removed. Several recipients can share one domain binding,
            // so grouping by source and lower-cased key lists it once; for example a.x and b.x
            // bound by domain x give one removal entry.
            var all = current
                .Where(p => p.Value != null && p.Value.IsFixed)
                .Select(p => (Address: p.Key, Choice: p.Value!))
                .GroupBy(p => (p.Choice.Source, p.Choice.Key.ToLowerInvariant()))
                .Select(g => g.First())
                .ToList();
            // The separator appears only when removal entries follow.
            if (all.Count > 0)
                menu.Items.Add(new ToolStripSeparator());

            foreach (var (address, choice) in all)
            {
                var domain = choice.Source == SenderChoiceSource.Domain;
                var item = new ToolStripMenuItem(domain
                    ? L.T("Feste Zuordnung für @{0} entfernen ({1})", choice.Key, choice.FromAddress)
                    : L.T("Feste Zuordnung für {0} entfernen ({1})", choice.Key, choice.FromAddress));
                // Removal goes through the recipient address the binding was found for, with the
                // flag saying whether the domain binding is meant.
                item.Click += async (_, _) => await service.RemoveFixedAsync(address, domain);
                menu.Items.Add(item);
            }

            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem(L.T("Ohne feste Zuordnung gilt der zuletzt an den Empfänger benutzte Absender.")) { Enabled = false });
        }

        // Shown just below the anchor's lower edge.
        menu.Show(anchor, new Point(0, anchor.Height));
    }

    /// <summary>The account whose compose font belongs to <paramref name="contact"/>.</summary>
    private static MailAccount? AccountOf(List<MailAccount> accounts, EmailContact contact)
        => ComposeLogic.AccountOf(accounts, contact.Email);

    /// <summary>Account font to window font; string.Empty family means font at default.</summary>
    public static MailBaseFont? ToBaseFont(ComposeFont? font)
    {
        if (font == null)
            return null;

        // A spacing without a typeface belongs on the Grundschrift, which an empty family says.
        var d = MailBaseFont.Default;
        if (string.IsNullOrWhiteSpace(font.Family))
            return font.LineHeight > 0 ? d with { LineHeight = font.LineHeight } : null;

        return new MailBaseFont(
            font.Family,
            font.Size > 0 ? font.Size : d.Size,
            string.IsNullOrWhiteSpace(font.Color) ? d.Color : font.Color,
            font.Bold,
            font.Italic,
            font.Underline)
        {
            LineHeight = font.LineHeight > 0 ? font.LineHeight : 0,
        };
    }

    public static ComposeFont FromBaseFont(MailBaseFont font) => new()
    {
        Family = font.Family,
        Size = font.Size,
        Color = font.Color,
        Bold = font.Bold,
        Italic = font.Italic,
        Underline = font.Underline,
        LineHeight = font.LineHeight,
    };

    /// <summary>Stores the font on the return path's account (no point if it has none).</summary>
    private async Task SaveComposeFontAsync(List<MailAccount> accounts, EmailContact contact, MailBaseFont font)
    {
        // Fonts are stored on accounts only; a sender that matches no account throws with a
        // message for the user.
        var account = AccountOf(accounts, contact)
            ?? throw new InvalidOperationException(L.T("Zu {0} gibt es kein Konto; die Schrift wird am Konto gespeichert.", contact.Email));

        // The Optionen saved since this window was opened win; the object at hand keeps the
        // protocol words the fields here do not show.
        var fresh = await _session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id) ?? account;
        // A default font is stored as no font, or as a spacing-only entry when a line height is
        // set, but only while the account has no family stored: a font equal to the default except
        // for line height still clears a plain account. An account that already has a family
        // stores the full font even when it equals the default.
        fresh.ComposeFont = string.IsNullOrWhiteSpace(fresh.ComposeFont?.Family) && (font with { LineHeight = 0 }) == MailBaseFont.Default
            ? font.LineHeight > 0 ? new ComposeFont { LineHeight = font.LineHeight } : null
            : FromBaseFont(font);
        await _session.Store.UpsertAsync(Collections.Accounts, fresh);
        // The in-memory account gets the stored value too, so other windows of this account see
        // the new font without reloading.
        account.ComposeFont = fresh.ComposeFont;
    }

    /// <summary>
    /// The window's template menu: the server templates first, then the imported ones. Raises a
    /// <see cref="InvalidOperationException"/> while the server's templates are still loading or
    /// could not be read, so the editor reports why nothing appeared.
    /// </summary>
    private List<MailTemplateInfo> TemplateMenu(List<MailTemplateItem> imported)
    {
        var menu = new List<MailTemplateInfo>();

        // One read of Current is used throughout, so a load finishing meanwhile cannot change the
        // snapshot between the checks.
        var snapshot = _templates.Current;
        if (snapshot == null)
        {
            // Each of these calls only starts a reload and is not awaited; the next opening of the
            // menu sees its result. Without configured server templates a missing snapshot raises
            // nothing and the menu lists only the imported ones.
            _templates.LoadAsync();
            if (_templates.IsConfigured)
                throw new InvalidOperationException(L.T("Die Vorlagen werden noch geladen."));
        }
        else if (snapshot.Error != null)
        {
            _templates.LoadAsync();
            throw new InvalidOperationException(L.T("Die Vorlagen konnten nicht geladen werden: ") + snapshot.Error);
        }
        else
        {
            menu.AddRange(snapshot.ForCompose().Select(t => new MailTemplateInfo(t.Id,
                string.IsNullOrWhiteSpace(t.Description) ? t.Id : t.Description)));
        }

        menu.AddRange(imported.Where(t => t.Kind == TemplateKind.Message)
            .Select(t => new MailTemplateInfo(ImportedTemplatePrefix + t.Id, t.Name)));
        return menu;
    }

    /// <summary>Loads one template by its id: a server template, or an imported one via its prefix.</summary>
    private EmailMessage? LoadTemplate(NewMailForm form, string id, List<MailTemplateItem> imported)
    {
        // Ordinal comparison, matching how TemplateMenu built the prefixed ids.
        if (id.StartsWith(ImportedTemplatePrefix, StringComparison.Ordinal))
        {
            var importedId = id[ImportedTemplatePrefix.Length..];
            var item = imported.FirstOrDefault(t => t.Id == importedId);
            return item == null ? null : ToEmailMessage(item);
        }

        // The template and its layout come from the snapshot the menu was built from.
        var snapshot = _templates.Current;
        var template = snapshot?.FindTemplate(id);
        if (snapshot == null || template == null)
            return null;

        var message = new EmailMessage();
        message.FromTemplate(template, snapshot.FindLayout(template.LayoutId), out var missing);

        // A server template asks for its missing variables.
        form.AskForMissingVariables = true;
        if (missing.Count > 0)
            DialogHelper.Warn(form, L.T("Diese Anhänge der Vorlage wurden nicht gefunden und fehlen in der Nachricht:") + Environment.NewLine + string.Join(Environment.NewLine, missing), null);

        return message;
    }

    /// <summary>
    /// Everything the compose dialogs list as suggestions, loaded once: the imported library, the
    /// signatures and the sending accounts. The server templates start loading in the background.
    /// </summary>
    public async Task<ComposeLibrary> LoadLibraryAsync()
    {
        // Fires a background load and does not wait; the returned library carries only the
        // imported items, signatures and accounts.
        _templates.LoadAsync();
        var imported = await _session.Items.GetTemplatesAsync();
        var signatures = await _session.Items.GetSignaturesAsync();
        var accounts = await _session.Accounts.GetSendingAccountsAsync();
        return new ComposeLibrary(imported, signatures, accounts);
    }

    /// <summary>The viewer's template menu, built from an already loaded <paramref name="library"/>.</summary>
    public List<MailTemplateInfo> TemplateMenu(ComposeLibrary library) => TemplateMenu(library.Imported);

    /// <summary>
    /// Loads one template by its id into a <see cref="EmailMessage"/> and returns its content: the subject,
    /// and the body with inline images embedded (the viewer cannot reach cid references on its
    /// own). Null when the template no longer exists.
    /// </summary>
    public (string Subject, string BodyHtml)? LoadTemplateContent(
        string id, ComposeLibrary library, out int droppedAttachments)
    {
        // Also 0 when the method returns null.
        droppedAttachments = 0;

        EmailMessage? message;
        if (id.StartsWith(ImportedTemplatePrefix, StringComparison.Ordinal))
        {
            var importedId = id[ImportedTemplatePrefix.Length..];
            var item = library.Imported.FirstOrDefault(t => t.Id == importedId);
            message = item == null ? null : ToEmailMessage(item);
        }
        else
        {
            var snapshot = _templates.Current;
            var template = snapshot?.FindTemplate(id);
            message = snapshot != null && template != null ? new EmailMessage() : null;
            message?.FromTemplate(template!, snapshot!.FindLayout(template!.LayoutId), out _);
        }

        if (message == null)
            return null;

        // The viewer shows the body as it is: parts the body refers to are embedded as data URIs,
        // the others are counted as dropped.
        var body = message.Body ?? string.Empty;
        foreach (var attachment in message.Attachments)
        {
            // Parts without content are neither embedded nor counted as dropped.
            if (attachment.Content == null)
                continue;

            // A part whose id appears in the body as "cid:id" is replaced case-insensitively by a
            // base64 data URI of its type and content; a part with no id or not referenced counts
            // as dropped.
            if (!string.IsNullOrEmpty(attachment.ContentId)
                && body.Contains("cid:" + attachment.ContentId, StringComparison.OrdinalIgnoreCase))
            {
                var data = "data:" + attachment.ContentType + ";base64," + Convert.ToBase64String(attachment.Content);
                body = body.Replace("cid:" + attachment.ContentId, data, StringComparison.OrdinalIgnoreCase);
            }
            else
                droppedAttachments++;
        }

        return (message.Subject ?? string.Empty, body);
    }


    /// <summary>Citation suggestions for the question, with a plain-text preview.</summary>
    private async Task<IReadOnlyList<MailCitationSuggestion>> CitationSuggestionsAsync(string question)
    {
        var suggestions = await Citations.SuggestAsync(_session, question);
        return suggestions.Select(s => new MailCitationSuggestion(
            s.MenuText, s.Html, HtmlUtil.Truncate(HtmlUtil.ToText(s.Html), 600))).ToList();
    }

    /// <summary>
    /// Cites <paramref name="text"/> into the open reply to <paramref name="item"/>, or into a
    /// freshly opened one. Nothing is sent.
    /// </summary>
    public async Task QuoteAsync(IWin32Window owner, MailItem item, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;

        // A reply of this mail that is open already: take it forward, and put the text there.
        if (_openReplies.TryGetValue(item.Id, out var open) && !open.IsDisposed)
        {
            if (open.WindowState == FormWindowState.Minimized)
                open.WindowState = FormWindowState.Normal;
            open.Activate();
            await open.InsertQuoteAsync(text);
            return;
        }

        // Null when the message could not be loaded; then nothing is inserted.
        var form = await OpenReplyAsync(owner, item, replyAll: false);
        if (form != null)
            await form.InsertQuoteAsync(text);
    }

    /// <summary>The snippets: imported templates in the snippet kind.</summary>
    public static List<MailSnippet> Snippets(ComposeLibrary library)
        => library.Imported.Where(t => t.Kind == TemplateKind.Snippet)
            .Select(t => new MailSnippet(t.Name, t.Html)).ToList();

    /// <summary>Stores a snippet by its name, keeping the rest of the entry.</summary>
    public Task SaveSnippetAsync(ComposeLibrary library, string name, string html)
        => SaveSnippetAsync(library.Imported, name, html);

    /// <summary>The snippet manager over an already loaded <paramref name="library"/>.</summary>
    public Task ManageSnippetsAsync(IWin32Window owner, ComposeLibrary library)
        => ManageSnippetsAsync(owner, library.Imported);

    /// <summary>The signature manager over an already loaded <paramref name="library"/>.</summary>
    public Task ManageSignaturesAsync(IWin32Window owner, ComposeLibrary library)
        => ManageSignaturesAsync(owner, library.Signatures, library.Accounts);

    /// <summary>Opens the template manager.</summary>
    public void ManageTemplates(IWin32Window owner)
    {
        using var dialog = new TemplateManagerDialog(_session, _templates);
        dialog.ShowDialog(owner);
    }

    /// <summary>
    /// Saves a snippet by name: an existing snippet with the same name (in any case) keeps its
    /// Id and gets the new body, so the snippet list never grows double. The in-memory list
    /// handed in is the library's, which updates too.
    /// </summary>
    private async Task SaveSnippetAsync(List<MailTemplateItem> imported, string name, string html)
    {
        // The name is compared with the current culture, ignoring case, so "Gruß" and "GRUß" are
        // one snippet.
        var snippet = imported.FirstOrDefault(t =>
            t.Kind == TemplateKind.Snippet && string.Equals(t.Name, name, StringComparison.CurrentCultureIgnoreCase))
            ?? new MailTemplateItem { Name = name, Kind = TemplateKind.Snippet };
        snippet.Html = html;

        await _session.Items.SaveTemplateAsync(snippet);
        // A new snippet enters the shared list only after the store accepted it; a failed save
        // throws and leaves the list as it was.
        if (!imported.Contains(snippet))
            imported.Add(snippet);
    }

    /// <summary>Opens the snippet manager and refreshes the in-memory library when it saved.</summary>
    private async Task ManageSnippetsAsync(IWin32Window owner, List<MailTemplateItem> imported)
    {
        using (var dialog = new SnippetManagerDialog(_session))
        {
            if (dialog.ShowDialog(owner) != DialogResult.OK)
                return;
        }

        var all = await _session.Items.GetTemplatesAsync();
        // The list is refilled in place, not replaced, because the window's providers captured
        // this very instance.
        imported.Clear();
        imported.AddRange(all);
    }

    /// <summary>
    /// Opens the signature manager and, when it saved, refreshes the in-memory signatures and
    /// the accounts' signature bindings.
    /// </summary>
    private async Task ManageSignaturesAsync(IWin32Window owner, List<SignatureItem> signatures, List<MailAccount> accounts)
    {
        using (var dialog = new SignatureManagerDialog(_session))
        {
            if (dialog.ShowDialog(owner) != DialogResult.OK)
                return;
        }

        var all = await _session.Items.GetSignaturesAsync();
        signatures.Clear();
        signatures.AddRange(all);

        // Only the signature bindings are copied from the stored accounts; the account objects
        // stay those the open windows captured. An account that no longer exists in the store
        // keeps its old bindings.
        foreach (var account in accounts)
        {
            var fresh = await _session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id);
            if (fresh != null)
            {
                account.SignatureIdNew = fresh.SignatureIdNew;
                account.SignatureIdReply = fresh.SignatureIdReply;
                account.SenderSignatures = fresh.SenderSignatures;
            }
        }
    }

    private static EmailMessage ToEmailMessage(MailTemplateItem template)
    {
        var message = new EmailMessage { Subject = template.Subject, Body = template.Html };
        foreach (var attachment in template.Attachments)
            message.Attachments.Add(new EmailAttachment
            {
                FileName = attachment.FileName,
                ContentType = attachment.ContentType,
                Content = attachment.Content,
                ContentId = string.IsNullOrEmpty(attachment.ContentId) ? null : attachment.ContentId,
                IsInline = !string.IsNullOrEmpty(attachment.ContentId),
            });

        return message;
    }

    /// <summary>Picks the sending account for the sender and puts the mail into the Outbox.</summary>
    private void OnSending(NewMailForm form, MailSendingEventArgs e, ComposeContext context, List<MailAccount> accounts)
    {
        // The window does not send on its own: the mail goes through the Outbox.
        e.Handled = true;

        var account = ComposeLogic.SendingAccount(accounts, e.Message.From?.Email);
        if (account == null)
        {
            MessageBox.Show(form, L.T("Es ist kein E-Mail-Konto zum Senden eingerichtet. Bitte unter Datei → Kontoeinstellungen ein Konto hinzufügen."), L.T("Senden"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Cancel keeps the window open with its content, so the user can add an account and
            // send again.
            e.Cancel = true;
            return;
        }

        try
        {
            var draft = ToDraft(e.Message);
            // Sending runs synchronously inside the Sending event: the outbox write runs on the
            // thread pool and this handler blocks until it finishes, so e.Success is known before
            // the window decides whether to close. Running the async call directly here and
            // blocking on it from the UI thread could deadlock on the UI synchronization context;
            // Task.Run gives it no context to return to.
            Task.Run(() => ComposeLogic.SendAsync(_session, account, draft, context)).GetAwaiter().GetResult();
            // Usage is counted only after the mail is in the outbox; a failed send throws first
            // and leaves the counts unchanged.
            _addressBook.CountUsage(draft.To.Concat(draft.Cc).Concat(draft.Bcc));
            e.Success = true;
        }
        catch (Exception ex)
        {
            // A failed outbox write leaves Success false, so with CloseAfterSend the window stays
            // open and nothing typed is lost.
            e.Success = false;
            MessageBox.Show(form, L.T("Die Nachricht konnte nicht in den Postausgang gelegt werden:") + Environment.NewLine + ex.Message, L.T("Senden"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>Saves the window into the drafts folder, without the draft being sent afterwards.</summary>
    private Task SaveDraftAsync(EmailMessage message, ComposeContext context, List<MailAccount> accounts)
        => Task.Run(() => ComposeLogic.SaveDraftAsync(_session, accounts, ToDraft(message), context));

    /// <summary>Opens a blank compose window.</summary>
    public async Task NewMessageAsync(IWin32Window owner, IEnumerable<AddressInfo>? to = null, string? subject = null, string? bodyHtml = null, IEnumerable<string>? attachments = null, MailAccount? from = null, IEnumerable<AddressInfo>? cc = null, IEnumerable<AddressInfo>? bcc = null)
    {
        var (form, _) = await CreateFormAsync(new ComposeContext(), from, reply: false);

        // Only a window without a given body gets the automatic greeting.
        if (bodyHtml == null)
            await EnableGreetingsAsync(form);

        if (to != null)
            form.SetTo(to.Select(Contact));

        if (cc?.Any() == true)
            form.SetCc(cc.Select(Contact));

        if (bcc?.Any() == true)
            form.SetBcc(bcc.Select(Contact));

        if (subject != null)
            form.Subject = subject;

        if (bodyHtml != null)
            form.SetBody(bodyHtml);

        foreach (var path in attachments ?? [])
            form.AddAttachment(path);

        Show(form, owner);
    }

    /// <summary>Opens a compose window from a mailto: link (window-external hyperlink of another program).</summary>
    public Task NewFromMailtoAsync(IWin32Window owner, string mailto)
    {
        // mailto attachments are never taken over: the request only fills recipients, subject and
        // body.
        var request = ComposeLogic.ParseMailto(mailto);
        return NewMessageAsync(owner, request.To, request.Subject, request.BodyHtml, cc: request.Cc, bcc: request.Bcc);
    }

    /// <summary>
    /// Opens a compose window from a MAPI request another program wrote for this mail client
    /// (SendMail / SendMailEx): the recipients, the subject and the body are the program's own text, and attachments are the
    /// files it referenced. It is edited in the compose window as any other mail; the SMTP
    /// settings the mail travels with stay this mail client's account settings — the
    /// request carries only recipients, texts and attachments.
    /// </summary>
    public async Task NewFromMapiAsync(IWin32Window owner, string requestFile)
    {
        MapiRequest request;
        try
        {
            // A request file that cannot be read is logged and reported, and no window is opened.
            request = await Task.Run(() => MapiRequest.Load(requestFile));
        }
        catch (Exception ex)
        {
            Log.Error("MAPI-Anfrage lesen", ex);
            MessageBox.Show(L.T("Die Nachricht des aufrufenden Programms konnte nicht übernommen werden:") + Environment.NewLine + ex.Message,
                "IxneVio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        var (form, _) = await CreateFormAsync(new ComposeContext(), null, reply: false);
        form.SetTo(request.To);
        if (request.Cc.Count > 0) form.SetCc(request.Cc);
        if (request.Bcc.Count > 0) form.SetBcc(request.Bcc);

        form.Subject = request.Subject;
        // The requesting program sends plain text, so it is converted to HTML before it goes into
        // the body.
        form.SetBody(HtmlUtil.FromText(request.Body));

        foreach (var attachment in request.Attachments)
            form.AddAttachment(attachment);

        Show(form, owner);
    }

    /// <summary>Opens a reply (or reply-all, with the replyAll keyboard shortcut) to the message.</summary>
    public Task ReplyAsync(IWin32Window owner, MailItem item, bool replyAll) => OpenReplyAsync(owner, item, replyAll);

    /// <summary>Opens the reply window and remembers it as the open reply to the item.</summary>
    private async Task<NewMailForm?> OpenReplyAsync(IWin32Window owner, MailItem item, bool replyAll)
    {
        var original = await _session.Mail.LoadMessageAsync(item);
        if (original == null)
            return null;

        var accounts = await _session.Accounts.GetSendingAccountsAsync();
        var from = ComposeLogic.ReplyAccount(accounts, item, original);
        // Own addresses are passed so reply-all leaves this client's own accounts out of the
        // recipients.
        var (to, cc) = ComposeLogic.ReplyRecipients(original, replyAll, ComposeLogic.OwnAddresses(accounts));
        var context = new ComposeContext { Original = item, OriginalMessage = original };

        // The sender of the window is the LISTED address of the reply account.
        var fromAddress = await ComposeLogic.ReplySenderAddressAsync(
            _session, item, original, from, to);
        var (form, _) = await CreateFormAsync(context, from, reply: true, to, fromAddress);
        await EnableGreetingsAsync(form);
        form.SetTo(to.Select(Contact));
        if (cc.Count > 0)
            form.SetCc(cc.Select(Contact));

        form.Subject = MessageRenderer.ReplySubject(original.Subject ?? string.Empty);
        // Must follow CreateFormAsync, which fills DefaultSignatureHtml; SignatureAboveQuote then
        // takes it and clears it.
        form.SetBody(SignatureAboveQuote(form, MessageRenderer.QuoteHtml(original)));

        // A later reply to the same item overwrites the entry; the FormClosed handler below only
        // removes it while it still points at this window, so an older window closing cannot drop
        // a newer one.
        _openReplies[item.Id] = form;
        form.FormClosed += (_, _) =>
        {
            if (_openReplies.TryGetValue(item.Id, out var open) && open == form)
                _openReplies.Remove(item.Id);
        };

        // The caller (QuoteAsync) inserts into the window after this returns, so the signature must
        // already be in the body: show it only once it is there.
        Show(form, owner);
        return form;
    }

    /// <summary>
    /// Opens a forward window. With <paramref name="asAttachment"/> the original goes along as .eml
    /// attachment and the body stays empty.
    /// </summary>
    public async Task ForwardAsync(IWin32Window owner, MailItem item, bool asAttachment = false)
    {
        var original = await _session.Mail.LoadMessageAsync(item);
        if (original == null)
            return;

        var accounts = await _session.Accounts.GetSendingAccountsAsync();
        var context = new ComposeContext { Original = item, OriginalMessage = original, Forward = true };
        // The forward goes out from the account the item belongs to; when that account cannot
        // send, the null lets CreateFormAsync use the default.
        var account = accounts.FirstOrDefault(a => a.Id == item.AccountId);
        var fromAddress = await ComposeLogic.ReplySenderAddressAsync(
            _session, item, original, account, to: null);
        var (form, _) = await CreateFormAsync(context, account, reply: true, fromAddress: fromAddress);

        await EnableGreetingsAsync(form);

        form.Subject = MessageRenderer.ForwardSubject(original.Subject ?? string.Empty);
        if (asAttachment)
        {
            form.SetBody(string.Empty);
            form.AddAttachment(ToEmailAttachment(ComposeLogic.AsEmlAttachment(original)));
        }
        else
        {
            form.SetBody(SignatureAboveQuote(form, MessageRenderer.QuoteHtml(original)));
            // Every part of the original is attached, not only the files.
            foreach (var part in original.Attachments)
                form.AddAttachment(ToEmailAttachment(ComposeLogic.AttachmentOf(part)));
        }

        Show(form, owner);
    }

    /// <summary>Forwards several messages as .eml attachments of a new mail; a single one is forwarded as attachment.</summary>
    public async Task ForwardManyAsync(IWin32Window owner, IReadOnlyList<MailItem> items)
    {
        if (items.Count == 1)
        {
            await ForwardAsync(owner, items[0], asAttachment: true);
            return;
        }

        var messages = new List<(MailItem Item, MimeMessage Message)>();
        // Oldest first, so the attachments appear in the order received. If one message cannot be
        // loaded, the whole forward is dropped without a message.
        foreach (var item in items.OrderBy(i => i.ReceivedUtc))
        {
            var loaded = await _session.Mail.LoadMessageAsync(item);
            if (loaded == null)
                return;

            messages.Add((item, loaded));
        }

        var accounts = await _session.Accounts.GetSendingAccountsAsync();
        var context = new ComposeContext { Forward = true };
        context.ForwardedItems.AddRange(messages.Select(m => m.Item));
        // The sender is taken from the account of the first item as given, before the sorting
        // above.
        var (form, _) = await CreateFormAsync(context, accounts.FirstOrDefault(a => a.Id == items[0].AccountId), reply: true);

        await EnableGreetingsAsync(form);

        form.Subject = MessageRenderer.ForwardSubject(L.T("{0} Nachrichten", messages.Count));
        form.SetBody(string.Empty);
        foreach (var (item, message) in messages)
        {
            form.AddAttachment(ToEmailAttachment(ComposeLogic.AsEmlAttachment(message)));
        }
        Show(form, owner);
    }

    /// <summary>Opens a draft as a compose window, with it to send.</summary>
    public async Task OpenDraftAsync(IWin32Window owner, MailItem draft)
    {
        var message = await _session.Mail.LoadMessageAsync(draft);
        if (message == null)
            return;

        // The result is discarded; the call only runs the lookup, and CreateFormAsync loads the
        // accounts again.
        await _session.Accounts.GetSendingAccountsAsync();
        var from = message.From.Mailboxes.FirstOrDefault()?.Address;
        var context = new ComposeContext { Draft = draft };
        var (form, _) = await CreateFormAsync(context, null, reply: false, fromAddress: from);

        // The draft keeps its own body: the window gets no pre-selected signature.
        form.DefaultSignatureHtml = string.Empty;
        form.DefaultSignatureProvider = null;

        Fill(form, ComposeLogic.DraftFrom(message));
        Show(form, owner);
    }

    /// <summary>Opens a new compose window with the content of the message, to send it again.</summary>
    public async Task ResendAsync(IWin32Window owner, MailItem item)
    {
        var message = await _session.Mail.LoadMessageAsync(item);
        if (message == null)
            return;

        var (form, _) = await CreateFormAsync(new ComposeContext(), null, reply: false);
        form.DefaultSignatureHtml = string.Empty;
        form.DefaultSignatureProvider = null;

        // The draft carries no Message-ID, so the resent mail gets a new identity instead of the original's.
        Fill(form, ComposeLogic.DraftFrom(message));
        Show(form, owner);
    }

    /// <summary>
    /// Puts the default signature above the quote and clears it on the window, so the window
    /// does not insert it again. Returns the body HTML.
    /// </summary>
    private static string SignatureAboveQuote(NewMailForm form, string quoteHtml)
    {
        var signature = form.DefaultSignatureHtml ?? string.Empty;
        form.DefaultSignatureHtml = string.Empty;
        // The leading break leaves a line to type in above the signature.
        return "<br>" + form.MarkSignature(signature) + quoteHtml;
    }



    /// <summary>Copies a draft into the window's controls.</summary>
    private static void Fill(NewMailForm form, ComposeDraft draft)
    {
        form.SetTo(draft.To.Select(Contact));
        // Cc is always set, also empty, whereas Bcc is only set when present.
        form.SetCc(draft.Cc.Select(Contact));
        if (draft.Bcc.Count > 0)
            form.SetBcc(draft.Bcc.Select(Contact));

        form.Subject = draft.Subject;
        form.SetBody(draft.Body);

        foreach (var attachment in draft.Attachments)
            form.AddAttachment(ToEmailAttachment(attachment));
    }

    /// <summary>Shows the window, in front and focused.</summary>
    private static void Show(Form form, IWin32Window owner)
    {
        // The owner is not used: the window opens centered on screen, unowned, so it can stay open
        // independently of the caller.
        form.StartPosition = FormStartPosition.CenterScreen;
        form.Show();
        form.Activate();
    }

}
