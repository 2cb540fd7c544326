/*
 * Shows one mail item in the reading pane: the header first from list data, then the body,
 * attachments, invitation banner and phone numbers once the MimeMessage is loaded. The body goes
 * through ShowHtml into one of two renderers: the native WebKit view, if SetUpBrowser could create
 * one, or otherwise the HtmlRenderer control ReadingBody. Work that runs after an await checks the
 * shown item's Id, the message reference or a version counter before it touches the UI. Those jobs
 * are the load, reactions, replied time, phone numbers, own addresses, the contact card and remote
 * images. This keeps late results from landing on another message. Attach must come before
 * anything that uses Session, which throws until a profile is set.
 */
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using FluentIcons.Common;
using WelnoTix.Localization;
using MimeKit;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using TheArtOfDev.HtmlRenderer.Avalonia;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using HtmlImage = TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using System.IO;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Der Lesebereich. Er zeigt Kopf, Text und Anlagen einer Nachricht. Bilder aus dem Internet werden erst auf
/// "Anzeigen" geladen, es sei denn der Absender wurde freigegeben.
/// </summary>
public partial class MessageReader : UserControl, ITextFindTarget
{
    /// <summary>Farben für die Avatare.</summary>
    private static readonly Avalonia.Media.Color[] AvatarColors =
    {
        Avalonia.Media.Color.FromRgb(0, 120, 110),
        Avalonia.Media.Color.FromRgb(142, 92, 200),
        Avalonia.Media.Color.FromRgb(214, 96, 48),
        Avalonia.Media.Color.FromRgb(47, 128, 237),
        Avalonia.Media.Color.FromRgb(76, 150, 80),
        Avalonia.Media.Color.FromRgb(190, 60, 110),
    };

    /// <summary>
    /// Set only by Attach. Methods that must not fail check it for null and return early, while the
    /// Session property throws.
    /// </summary>
    private IxneVio.Session.ProfileSession? _session;
    /// <summary>
    /// The last HTML given to ShowHtml, before theme and content policy are added.
    /// LoadExternalImages renders it again, and ShowLoaded checks it for external images.
    /// </summary>
    private string _html = string.Empty;
    /// <summary>
    /// Token source of the current ShowMessageAsync load. ShowMessageAsync, ClearReading and
    /// ShowStandalone cancel it so a slow load cannot overwrite newer content.
    /// </summary>
    private CancellationTokenSource? _loading;
    /// <summary>
    /// Null while a message is loading or after ClearReading. ShowPhoneNumbersAsync compares it by
    /// reference to tell whether its result still belongs to the shown message.
    /// </summary>
    private MimeMessage? _message;
    /// <summary>
    /// The shown list item. Its Id is compared after every await to drop results for an item that
    /// is no longer shown.
    /// </summary>
    private MailItem? _shown;
    /// <summary>
    /// Cached own sending addresses that are passed to MessageView.Header. Null means not loaded
    /// yet, and Attach resets it so a new profile loads its own addresses.
    /// </summary>
    private HashSet<string>? _ownAddresses;
    /// <summary>
    /// Last header built by ShowHeader. The double-tap handlers read the sender and the To, Cc and
    /// Bcc person lists from it.
    /// </summary>
    private MessageHeader? _header;
    /// <summary>
    /// Raised by each card request and by HidePersonCard. A card load only shows its result if the
    /// counter has not moved since it started.
    /// </summary>
    private int _cardVersion;

    /// <summary>
    /// Replaced by Attach. It decides external images per sender and whether attachments open on a
    /// single click.
    /// </summary>
    public AppOptions Options { get; set; } = new();
    /// <summary>
    /// Whether remote images may load for the current message. ShowLoaded sets it from Options for
    /// the sender, and LoadExternalImages sets it to true. Both renderers read it when ShowHtml
    /// runs.
    /// </summary>
    private bool _allowExternal;
    /// <summary>
    /// Calendar text of the loaded message, or null if it has none. The invitation buttons do
    /// nothing while it is null.
    /// </summary>
    private string? _invitationIcs;
    /// <summary>
    /// Raised by each ShowHtml call, so remote image loads started for an older document can tell
    /// they are stale.
    /// </summary>
    private int _renderVersion;
    /// <summary>
    /// The phone hit whose link was clicked last. The single shared phone menu acts on it.
    /// </summary>
    private PhoneHit? _contextPhone;
    /// <summary>
    /// Built once in SetUpPhoneMenu and shown at whichever phone link was clicked.
    /// </summary>
    private MenuFlyout? _phoneMenu;

    /// <summary>
    /// Wires all handlers once. InitializeComponent must run first because the named controls only
    /// exist after it. SetUpBrowser may then add a native view and hide ReadingBody. The
    /// ReadingBody handlers stay registered but only matter for the simplified renderer.
    /// </summary>
    public MessageReader()
    {
        InitializeComponent();
        // Image, stylesheet and link events of the simplified renderer are routed to handlers that
        // keep loading under this control's rules.
        ReadingBody.ImageLoad += ReadingBody_ImageLoad;
        ReadingBody.StylesheetLoad += ReadingBody_StylesheetLoad;
        ReadingBody.LinkClicked += ReadingBody_LinkClicked;
        ReadingBody.RenderError += (_, e) => Log.Info("HTML-Anzeige: " + e.Event.Message);
        ShowImagesButton.Click += (_, _) => LoadExternalImages();
        InvitationLink.Click += async (_, _) => await InvitationClickedAsync();
        ShowInvitationButton.Click += async (_, _) => await InvitationClickedAsync();
        AcceptInvitationButton.Click += async (_, _) =>
            await InvitationClickedAsync(AttendeeResponse.Accepted);
        TentativeInvitationButton.Click += async (_, _) =>
            await InvitationClickedAsync(AttendeeResponse.Tentative);
        DeclineInvitationButton.Click += async (_, _) =>
            await InvitationClickedAsync(AttendeeResponse.Declined);
        // TrustSenderButton is only visible when ShowLoaded found a sender address. TrustAllButton
        // passes null instead.
        TrustSenderButton.Click += async (_, _) => await TrustImagesAsync(SenderAddress());
        TrustAllButton.Click += async (_, _) => await TrustImagesAsync(null);
        SetUpBrowser();
        // ShowPersonCard ignores a null sender or one without an address, so a double-tap before
        // the header exists does nothing.
        AvatarBorder.DoubleTapped += (_, _) => ShowPersonCard(_header?.Sender);
        // All four address lines share one handler, which tells them apart by comparing
        // references.
        foreach (SelectableTextBlock line in new[] { ReadingFrom, ReadingTo, ReadingCc, ReadingBcc })
        {
            line.DoubleTapped += AddressLine_DoubleTapped;
            ToolTip.SetTip(line, L.T("Doppelklick: Kontaktkarte anzeigen"));
        }
        ToolTip.SetTip(AvatarBorder, L.T("Doppelklick: Kontaktkarte anzeigen"));
        // These card actions go through Session and Host, so they throw if no profile is attached
        // or the control is not in a window.
        CardOverlay.SendMailClicked += async (_, person) =>
            await ComposeWindow.NewAsync(Host, Session, new[] { person });
        CardOverlay.ContactClicked += (_, person) => ContactRequested?.Invoke(this, person);
        CardOverlay.SalutationClicked += async (_, person) =>
            await SalutationWindow.EditAsync(Host, Session, person.Address, person.Name);
        CardOverlay.CardClosed += (_, _) => HidePersonCard();
        SetUpPhoneMenu();
        ReplyAction.Click += (_, _) => ReplyRequested?.Invoke(this, false);
        ReplyAllAction.Click += (_, _) => ReplyRequested?.Invoke(this, true);
        ForwardAction.Click += (_, _) => ForwardRequested?.Invoke(this, EventArgs.Empty);
        QuoteAction.Click += async (_, _) => await QuoteSelectionAsync();
        // Print also returns false when nothing is shown, but the dialog always names the missing
        // WebKitGTK view.
        PrintItem.Click += async (_, _) =>
        {
            if (!Print())
                await Dialogs.InfoAsync(Host, L.T("Drucken"),
                    L.T("Drucken ist nur mit WebKitGTK möglich (vollständige HTML-Anzeige)."));
        };
        SaveEmlItem.Click += async (_, _) =>
        {
            if (_message is not null)
                await SaveEmlAsync(Host, _message);
        };
        ShowSourceItem.Click += (_, _) =>
        {
            if (_message is not null)
                Shell.Open(AttachmentFiles.WriteSource(_message));
        };
        // The selected text is empty without the native view. The contact is then built from
        // message and item alone.
        CreateContactItem.Click += async (_, _) =>
            await MailActions.CreateContactFromSignatureAsync(Host, Session, _message, _shown, await SelectedTextAsync());
        SalutationItem.Click += async (_, _) =>
            await MailActions.GenerateSalutationAsync(Host, Session, _message, _shown);
    }

    /// <summary>Zitieren von Text, den der Nutzer zuvor markiert hat; die Antwort übernimmt ihn.</summary>
    public event EventHandler<string>? QuoteRequested;

    /// <summary>
    /// Does nothing without a shown item. An empty selection shows a hint instead, worded by
    /// whether the native view exists. Otherwise the trimmed selection goes to QuoteRequested.
    /// </summary>
    public async Task QuoteSelectionAsync()
    {
        if (_shown is null) return;
        string selection = await SelectedTextAsync();
        if (selection.Length == 0)
        {
            await Dialogs.InfoAsync(Host, L.T("In Antwort zitieren"),
                _browser is null ? L.T("Zitieren braucht die vollständige HTML-Anzeige (WebKitGTK).") : L.T("Markieren Sie im Nachrichtentext die Frage, die Sie zitieren möchten."));
            return;
        }
        QuoteRequested?.Invoke(this, selection);
    }

    /// <summary>Ob die Aktionszeile sichtbar ist.</summary>
    public bool ShowActions { get => ActionsPanel.IsVisible; set => ActionsPanel.IsVisible = value; }

    /// <summary>Antworten auf das angezeigte Element; <c>true</c> antwortet allen.</summary>
    public event EventHandler<bool>? ReplyRequested;

    /// <summary>Weiterleiten des angezeigten Elements.</summary>
    public event EventHandler? ForwardRequested;

    /// <summary>Profil und Optionen übernehmen.</summary>
    public void Attach(ProfileSession session, AppOptions options)
    {
        _session = session;
        // Clearing the cache makes the next ShowHeader load the own addresses of the new profile.
        _ownAddresses = null;
        Options = options;
    }

    /// <summary>
    /// Throws InvalidOperationException until Attach has run, so callers that must not fail check
    /// _session instead.
    /// </summary>
    private ProfileSession Session => _session ?? throw new InvalidOperationException("Kein Profil geöffnet.");

    /// <summary>
    /// Throws when the control's top level is not a Window, for example while it is detached, so
    /// every dialog and picker here needs an attached window.
    /// </summary>
    private Window Host => TopLevel.GetTopLevel(this) as Window ?? throw new InvalidOperationException("Lesebereich ohne Fenster.");

    /// <summary>Das gerade angezeigte Element.</summary>
    public MailItem? Shown => _shown;

    private async Task InvitationClickedAsync(AttendeeResponse? response = null)
    {
        // The show buttons pass no response. Accept, tentative and decline pass theirs, and the
        // account comes from the shown item if there is one.
        if (_invitationIcs is not null)
            await CalendarInvitations.HandleAsync(Host, Session, _invitationIcs, _shown?.AccountId, response);
    }

    /// <summary>Die gerade angezeigte Nachricht.</summary>
    public MimeMessage? Message => _message;

    /// <summary>Auf der Kontaktkarte wurde der Kontakt angefordert.</summary>
    public event EventHandler<AddressInfo>? ContactRequested;

    // ----- Kontaktkarte ------------------------------------------------------------------------------------------

    private void AddressLine_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // Only the four address lines reach here. Before a header exists there is no person to
        // show.
        if (sender is not SelectableTextBlock line || _header is null) return;
        AddressInfo? person;
        if (line == ReadingFrom) person = _header.Sender;
        else
        {
            // For To, Cc and Bcc, the text layout hit test turns the pointer position into a
            // character offset. ContactCards.PersonAt maps that offset to a person in the list
            // that matches the line.
            int offset = line.TextLayout.HitTestPoint(e.GetPosition(line)).TextPosition;
            bool cc = line == ReadingCc;
            bool bcc = line == ReadingBcc;
            person = ContactCards.PersonAt(line.Text ?? string.Empty, offset,
                cc ? _header.CcPeople : bcc ? _header.BccPeople : _header.ToPeople);
        }
        // Double-tapping also selects a word in the text block. The selection is cleared so only
        // the card remains.
        line.ClearSelection();
        ShowPersonCard(person);
    }

    private void ShowPersonCard(AddressInfo? person)
    {
        if (person is null || string.IsNullOrEmpty(person.Address)) return;
        // Started without awaiting. Ordering between overlapping requests is handled by the
        // version check inside.
        _ = ShowPersonCardAsync(person);
    }

    /// <summary>
    /// Zeigt die Kontaktkarte: mit Profil aus dem Adressbuch geladen, sonst nur aus Name und Adresse gebaut.
    /// </summary>
    private async Task ShowPersonCardAsync(AddressInfo person)
    {
        // Example: the user double-taps A, which gets version 1, then B, which gets version 2,
        // before A's lookup returns. A then sees 1 ≠ 2 and is dropped. Closing the card also
        // raises the counter, so a pending load cannot reopen it.
        int version = ++_cardVersion;
        ContactCardInfo info;
        try
        {
            // Without a profile, or when the address book lookup throws, the card is built only
            // from name and address.
            info = _session is null
                ? ContactCards.Build(person.Name, person.Address, null)
                : await ContactCards.LoadAsync(_session, person.Name, person.Address);
        }
        catch (Exception ex)
        {
            Log.Error("Kontakt zur Adresse suchen", ex);
            info = ContactCards.Build(person.Name, person.Address, null);
        }
        if (version != _cardVersion) return;            // Ein neuerer Doppelklick hat Vorrang.
        // The color comes from MessageView.AvatarIndex over the name and the six-entry palette,
        // the same call ShowHeader uses for the header avatar.
        CardOverlay.ShowInfo(info, AvatarColors[MessageView.AvatarIndex(info.Name, AvatarColors.Length)]);
        CardOverlay.IsVisible = true;
        // The native view is hidden while the card is visible, and HidePersonCard shows it again.
        // While it is hidden, CanFind is false.
        if (_browser is not null) _browser.IsVisible = false;
        CardOverlay.Focus();
    }

    private void HidePersonCard()
    {
        // Raising the version cancels any card load still in flight.
        _cardVersion++;
        CardOverlay.IsVisible = false;
        if (_browser is not null) _browser.IsVisible = true;
    }

    /// <summary>Absender der angezeigten Nachricht.</summary>
    public AddressInfo? Sender => _message?.From.Mailboxes.FirstOrDefault() is { } sender
        ? new AddressInfo(sender.Name ?? string.Empty, sender.Address)
        : _shown is null ? null : new AddressInfo(_shown.FromName, _shown.FromAddress);

    /// <summary>Markierter Text im Nachrichtentext; leer ohne vollständige HTML-Anzeige.</summary>
    public async Task<string> SelectedTextAsync()
    {
        // Without the native view or a shown item there is no selection to read.
        if (_browser is null || _shown is null)
            return string.Empty;
        try
        {
            // The selection is wrapped in an object with String(), so the script returns JSON even
            // when nothing is selected.
            string? result = await _browser.InvokeScript("JSON.stringify({v:String(window.getSelection())})");
            if (string.IsNullOrEmpty(result) || result == "null") return string.Empty;
            // Some results come back JSON-encoded a second time. Example:
            // "\"{\\\"v\\\":\\\"abc\\\"}\"" is unwrapped once to {"v":"abc"} and then parsed to
            // abc.
            if (result.StartsWith('"'))
                result = JsonSerializer.Deserialize<string>(result) ?? string.Empty;
            using JsonDocument document = JsonDocument.Parse(result);
            // A missing v property or a null string both give an empty result. Other text is
            // trimmed.
            return document.RootElement.TryGetProperty("v", out JsonElement value)
                ? value.GetString()?.Trim() ?? string.Empty : string.Empty;
        }
        catch (Exception ex)
        {
            // Script or parse failures are only logged, and callers get an empty string, the same
            // as for no selection.
            Log.Info("Markierung im Lesebereich: " + ex.Message);
            return string.Empty;
        }
    }

    // ----- Suchen & Ersetzen im Lesebereich ------------------------------------------------------

    public bool CanReplace => false;
    /// <summary>Nur bei vollständiger HTML-Anzeige (WebKit); die vereinfachte Anzeige hat keine Textsuche.</summary>
    public bool CanFind => _browser is not null && _browser.IsVisible;

    /// <summary>
    /// Returns an empty string when search is unavailable or the script throws. The parse step then
    /// gets empty text.
    /// </summary>
    private async Task<string> RunFindScriptAsync(string script)
    {
        if (!CanFind) return string.Empty;
        try
        {
            string? result = await _browser!.InvokeScript(script);
            return result ?? string.Empty;
        }
        catch (Exception ex)
        {
            Log.Info("Suchen im Lesebereich: " + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// The find bar's prefill uses the same selection reading as quoting.
    /// </summary>
    Task<string> ITextFindTarget.GetSelectedTextAsync() => SelectedTextAsync();

    public async Task<TextSearchResult> FindAsync(TextSearchQuery query, bool backwards)
    {
        // An empty query runs no script and reports no result.
        if (query.IsEmpty) return TextSearchResult.None;
        string result = await RunFindScriptAsync(TextSearch.FindCall(query, backwards));
        return TextSearch.ParseResult(result);
    }

    // Im Lesebereich wird nicht ersetzt, nur gesucht.
    Task<TextSearchResult> ITextFindTarget.ReplaceAsync(TextSearchQuery query, string replacement) => FindAsync(query, false);
    /// <summary>
    /// Replace all never changes anything and reports zero. CanReplace is false to match.
    /// </summary>
    Task<int> ITextFindTarget.ReplaceAllAsync(TextSearchQuery query, string replacement) => Task.FromResult(0);

    /// <summary>Hervorhebung der Trefferstellen aufheben (z. B. beim Schließen der Suchleiste).</summary>
    public Task ClearFindAsync() => RunFindScriptAsync("if (window.dcFind) window.dcFind.clear(); ''");

    /// <summary>
    /// Druckt die angezeigte Mail mit dem Druckdialog des Browsers. Liefert <c>false</c> ohne vollständige
    /// HTML-Anzeige oder ohne angezeigte Nachricht.
    /// </summary>
    public bool Print()
    {
        // Without the native view or a shown item there is nothing to print, and the caller shows
        // a hint.
        if (_browser is null || _shown is null)
            return false;
        // Printing uses the browser's own print dialog.
        _browser.ShowPrintUI();
        return true;
    }

    /// <summary>
    /// Speichert die Nachricht als .eml-Datei; sind <paramref name="raw"/> Bytes angegeben, werden sie unverändert geschrieben.
    /// </summary>
    public static async Task SaveEmlAsync(Window owner, MimeMessage message, byte[]? raw = null)
    {
        // The suggested name is the sanitized subject with '_' as the replacement character. A
        // blank subject falls back to the translated word for message. ".eml" is appended either
        // way.
        string name = FileNames.Sanitize(string.IsNullOrWhiteSpace(message.Subject) ? L.T("Nachricht") : message.Subject, '_') + ".eml";
        IStorageFile? file = await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = L.T("Nachricht speichern"),
            SuggestedFileName = name,
            DefaultExtension = "eml",
            FileTypeChoices = new[] { new FilePickerFileType(L.T("E-Mail-Nachricht")) { Patterns = new[] { "*.eml" } } },
        });
        // A cancelled picker writes nothing.
        if (file is null)
            return;
        try
        {
            // Given raw bytes are written exactly. Otherwise MimeKit writes the parsed message out
            // again.
            await using Stream stream = await file.OpenWriteAsync();
            if (raw is not null)
                await stream.WriteAsync(raw);                 // Originalbytes unverändert
            else
                await message.WriteToAsync(stream);
        }
        catch (Exception ex)
        {
            // Write errors are shown in a dialog and not thrown further.
            await Dialogs.ErrorAsync(owner, L.T("Nachricht speichern"), ex);
        }
    }

    /// <summary>Ob die Bilder aus dem Internet für dieses Element angezeigt werden.</summary>
    public bool ImagesShownFor(MailItem item) => _allowExternal && _shown?.Id == item.Id;

    /// <summary>Anzeige leeren.</summary>
    public void ClearReading()
    {
        // Cancelling the load makes a pending ShowMessageAsync stop at its cancellation check.
        _loading?.Cancel();
        _shown = null;
        _message = null;
        // HidePersonCard also raises the card version, so a pending card load is dropped.
        HidePersonCard();
        PhonesPanel.IsVisible = false;
        ReadingPanel.IsVisible = false;
        ReadingEmpty.IsVisible = true;
        ReadingEmpty.Text = L.T("Wählen Sie ein Element aus, um es zu lesen.");
    }

    public void ShowReadingText(string text)
    {
        // ClearReading resets the placeholder text first, and the given text then replaces it.
        ClearReading();
        ReadingEmpty.Text = text;
    }

    /// <summary>Ein Element anzeigen: Kopfzeile aus der Liste, der Nachrichteninhalt wird vom Server geholt, wenn er fehlt.</summary>
    public async Task ShowMessageAsync(MailItem item)
    {
        // The previous load is cancelled before a new token source takes its place, so only the
        // newest call can finish.
        _loading?.Cancel();
        CancellationTokenSource cts = new();
        _loading = cts;

        // Re-showing the same item keeps an open contact card. Any other item closes it.
        if (_shown?.Id != item.Id) HidePersonCard();
        _shown = item;
        // Cleared so SaveEml, Message and the phone-number check do not see the previous message
        // while this one loads.
        _message = null;
        // The header is shown from list data at once and built again in ShowLoaded from the
        // message.
        ShowHeader(item, null);
        // A body that is stored locally shows blank until it is ready. Otherwise a loading text is
        // shown.
        ShowBodyText(item.BodyAvailable ? string.Empty : L.T("Die Nachricht wird vom Server geladen…"));
        AttachmentPanel.IsVisible = false;
        ReadingInfo.IsVisible = false;
        ReadingEmpty.IsVisible = false;
        ReadingPanel.IsVisible = true;
        // Antwortzeitpunkt und Reaktionen unabhängig vom Abruf des Inhalts
        ShowRepliedAsync(item);
        // Replied time and reactions run without being awaited. Each compares the shown Id after
        // its own await before writing the UI.
        ShowReactionsAsync(item);
        // Hits already stored on the item show at once. ShowPhoneNumbersAsync may replace them
        // after the message loads.
        ShowPhoneHits(item.PhoneHits);

        MimeMessage? message;
        // A cancelled load ends quietly. A newer call or ClearReading has already taken over the
        // UI.
        try { message = await Session.Mail.LoadMessageAsync(item, cts.Token); }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            // The error text is shown only if this load was not cancelled meanwhile.
            if (!cts.IsCancellationRequested)
                ShowBodyText(ex.Message);
            return;
        }
        if (cts.IsCancellationRequested || _shown?.Id != item.Id)
            return;                       // Ein anderes Element wurde ausgewählt, während der Inhalt noch geladen wurde
        // With no message available, the list preview text stands in for the body, and the header
        // stays the one built from list data.
        if (message is null)
        {
            ShowBodyText(item.Preview);
            return;
        }
        ShowLoaded(item, message);
    }

    /// <summary>Eine Nachricht ohne Konto anzeigen, etwa aus einer .eml-Datei.</summary>
    public void ShowStandalone(MimeKit.MimeMessage message)
    {
        // A fresh item is filled from the message, so no account or stored state is linked to it.
        MailItem item = new();
        MessageMapper.Apply(item, message, true);
        // Cancels a pending account load so it cannot replace the standalone message when it
        // finishes.
        _loading?.Cancel();
        HidePersonCard();
        _shown = item;
        // Replied time, reactions and phone numbers come from stored item data, which a standalone
        // message lacks, so those panels stay hidden.
        RepliedPanel.IsVisible = false;
        ReactionsPanel.IsVisible = false;
        PhonesPanel.IsVisible = false;
        ReadingEmpty.IsVisible = false;
        ReadingPanel.IsVisible = true;
        ShowLoaded(item, message);
    }

    /// <summary>Das angezeigte Element aktualisieren, ohne den Inhalt neu zu laden.</summary>
    public void UpdateItem(MailItem item)
    {
        // Only the shown item is refreshed. The body and header are not reloaded.
        if (_shown?.Id != item.Id)
            return;
        _shown = item;
        ShowRepliedAsync(item);
        ShowReactionsAsync(item);
    }

    private void ShowLoaded(MailItem item, MimeMessage message)
    {
        // Order matters. _message is set first so SenderAddress reads the From header.
        // _allowExternal is decided before ShowHtml, which applies it. ShowHtml sets _html before
        // it is checked for external images below.
        _message = message;
        ShowHeader(item, message);
        _allowExternal = Options.LoadExternalImages(SenderAddress());
        ShowHtml(MessageRenderer.Document(message));
        // All banners are reset here and then opened again by the branches below as needed.
        ImagesPanel.IsVisible = false;
        InvitationLink.IsVisible = false;
        InvitationPanel.IsVisible = false;
        ReadingInfoText.IsVisible = true;

        _invitationIcs = MessageView.InvitationIcs(message);
        if (_invitationIcs is not null)
        {
            // Einladungen bekommen Antwortknöpfe, andere Kalendernachrichten einen Link
            ReadingInfoText.IsVisible = false;
            // Requests get accept, tentative and decline buttons. Every other kind of calendar
            // message gets a link with its banner text.
            if (InvitationMessages.KindOf(_invitationIcs) == InvitationKind.Request)
                InvitationPanel.IsVisible = true;
            else
            {
                InvitationLinkText.Text = InvitationMessages.BannerText(_invitationIcs);
                InvitationLink.IsVisible = true;
            }
            ReadingInfo.IsVisible = true;
        }
        else if (!_allowExternal && MessageRenderer.HasExternalImages(_html))
        {
            // The image banner appears only when no invitation banner claimed the info bar, images
            // are blocked and the HTML contains external images.
            ReadingInfoText.Text = L.T("Zum Schutz Ihrer Privatsphäre wurden Bilder aus dem Internet nicht geladen.");
            // Trusting the sender needs an address, so that button and its separator hide when
            // none is known.
            TrustSenderButton.IsVisible = TrustSenderSeparator.IsVisible = SenderAddress() is not null;
            ImagesPanel.IsVisible = true;
            ReadingInfo.IsVisible = true;
        }
        ShowAttachments(message);
        // Phone lookup runs in the background and checks _message afterwards.
        _ = ShowPhoneNumbersAsync(item, message);
    }

    /// <summary>
    /// Builds one menu shared by all phone links. Each item acts on _contextPhone and does nothing
    /// while it is null.
    /// </summary>
    private void SetUpPhoneMenu()
    {
        MenuItem call = new() { Header = L.T("Anrufen") };
        call.Click += (_, _) =>
        {
            if (_contextPhone is not null)
                Shell.Open("tel:" + PhoneNumbers.Display(_contextPhone.Number));
        };
        MenuItem copy = new() { Header = L.T("Nummer kopieren") };
        copy.Click += async (_, _) =>
        {
            if (_contextPhone is not null)
                await CopyTextAsync(PhoneNumbers.Display(_contextPhone.Number));
        };
        MenuItem copyName = new() { Header = L.T("Namen kopieren") };
        copyName.Click += async (_, _) =>
        {
            if (_contextPhone is not null)
                await CopyTextAsync(_contextPhone.Name);
        };
        _phoneMenu = new MenuFlyout();
        _phoneMenu.Items.Add(call);
        _phoneMenu.Items.Add(copy);
        _phoneMenu.Items.Add(copyName);
    }

    private async Task CopyTextAsync(string text)
    {
        // Without a top level or clipboard the copy quietly does nothing.
        IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null)
            await clipboard.SetTextAsync(text);
    }

    /// <summary>
    /// Telefonnummern zu Namen im Text suchen; geänderte Treffer werden angezeigt und zum Element gespeichert.
    /// </summary>
    private async Task ShowPhoneNumbersAsync(MailItem item, MimeKit.MimeMessage message)
    {
        // Without a profile there is nothing to search. The session is kept in a local so a later
        // Attach does not change it mid-run.
        if (_session is null)
            return;
        ProfileSession session = _session;
        List<PhoneHit> hits;
        try
        {
            // Text extraction and lookup run on the thread pool. TextBody is used when present,
            // and otherwise the HTML body is converted to text.
            hits = await Task.Run(async () =>
            {
                string text = message.TextBody ?? HtmlUtil.ToText(message.HtmlBody);
                return await PhoneLookup.FindAsync(session, item, text);
            });
        }
        catch (Exception ex)
        {
            Log.Error("Namen zu Telefonnummern suchen", ex);
            return;
        }
        if (!ReferenceEquals(_message, message) || PhoneLookup.SameHits(item.PhoneHits, hits))
            return;                       // Eine andere Nachricht wird angezeigt, oder es gibt nichts Neues zu speichern
        // The item and the list are updated before storing, so a store failure is only logged and
        // the shown hits remain.
        item.PhoneHits = hits;
        ShowPhoneHits(hits);
        try { await PhoneLookup.StoreAsync(session, item.Id, hits); }
        catch (Exception ex) { Log.Error("Namen zu Telefonnummern merken", ex); }
    }

    private void ShowPhoneHits(List<PhoneHit>? hits)
    {
        // The list is rebuilt from scratch each time. Null or empty hits hide the panel.
        PhonesList.Children.Clear();
        if (hits is null || hits.Count == 0)
        {
            PhonesPanel.IsVisible = false;
            return;
        }
        foreach (PhoneHit hit in hits)
        {
            HyperlinkButton link = new()
            {
                Content = hit.Text,
                Padding = new Thickness(0),
                Foreground = AppTheme.Brush("Accent"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Each link remembers its own hit and opens the shared menu at itself.
            link.Click += (_, _) =>
            {
                _contextPhone = hit;
                _phoneMenu?.ShowAt(link);
            };
            // Name, Durchwahl und Fundstelle hinter der Nummer
            string suffix = "  –  " + hit.Name
                + (hit.Extension.Length > 0 ? " (Durchwahl " + hit.Extension + ")" : string.Empty)
                + "   · " + hit.Source;
            // Example: hit text 0123 456, name Support, extension 12, source Text gives a link
            // followed by "  –  Support (Durchwahl 12)   · Text".
            StackPanel line = new() { Orientation = Orientation.Horizontal };
            line.Children.Add(link);
            // Long suffixes are cut with an ellipsis.
            line.Children.Add(new TextBlock { Text = suffix, VerticalAlignment = VerticalAlignment.Center, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
            PhonesList.Children.Add(line);
        }
        PhonesPanel.IsVisible = true;
    }

    /// <summary>Adresse des Absenders, aus dem Mailkopf oder aus der Liste; <c>null</c>, wenn keine bekannt ist.</summary>
    private string? SenderAddress()
    {
        // The first From mailbox of the loaded message wins. Otherwise the list item's address is
        // used. An empty address counts as unknown and gives null.
        string? address = _message?.From.Mailboxes.FirstOrDefault()?.Address;
        if (!string.IsNullOrEmpty(address))
            return address;
        address = _shown?.FromAddress;
        return string.IsNullOrEmpty(address) ? null : address;
    }

    /// <summary>
    /// Plain text is HTML-encoded and wrapped in a small page, so status and error texts go the
    /// same way as message bodies.
    /// </summary>
    private void ShowBodyText(string text) =>
        ShowHtml("<html><body style=\"font-family:sans-serif;color:#687072;margin:14px 18px\">" + HtmlUtil.Encode(text) + "</body></html>");

    private void ShowHtml(string html)
    {
        _html = html;
        // Each render raises the version, which makes remote image loads for the previous document
        // stale.
        _renderVersion++;
        if (_browser is not null)
        {
            // The focus is noted before navigating so Browser_GotFocus can hand it back if the
            // view takes focus while loading.
            RememberFocusBeforeBrowser();
            // This lets exactly the next data: navigation pass Browser_NavigationStarted as this
            // control's own document.
            _documentPending = true;
            // The document gets the app theme and a content policy that depends on _allowExternal.
            _browser.NavigateToString(MessageView.WithContentPolicy(AppTheme.MessageDocument(html), _allowExternal));
            return;
        }
        // The simplified renderer gets the prepared HTML. External images are also removed from it
        // unless allowed, and ReadingBody_ImageLoad checks again.
        string prepared = SimpleHtml.Prepare(html, 800);
        ReadingBody.Text = _allowExternal ? prepared : SimpleHtml.WithoutExternalImages(prepared);
    }

    private void RememberFocusBeforeBrowser()
    {
        // Focus inside this control is not remembered, because there is nothing to give back.
        // Focus elsewhere, such as the message list, is.
        IInputElement? focused = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement();
        _focusBeforeBrowser = focused is Avalonia.Visual visual && (ReferenceEquals(visual, this) || this.IsVisualAncestorOf(visual)) ? null : focused;
        _focusRememberedAt = DateTime.UtcNow;
    }

    private void Browser_GotFocus(object? sender, FocusChangedEventArgs e)
    {
        // The remembered element is used at most once.
        IInputElement? previous = _focusBeforeBrowser;
        _focusBeforeBrowser = null;
        // Focus is restored only if the element is still in a top level and the browser took focus
        // within two seconds of ShowHtml. Example: focus at 0.5 s is restored, while focus at 3 s
        // is taken as a user click.
        if (previous is not Avalonia.Visual visual || TopLevel.GetTopLevel(visual) is null || DateTime.UtcNow - _focusRememberedAt > TimeSpan.FromSeconds(2))
            return;
        // Posted to the dispatcher so the window is activated and focus moves after the browser's
        // own focus handling has finished.
        Dispatcher.UIThread.Post(() =>
        {
            (TopLevel.GetTopLevel(this) as Window)?.Activate();
            previous.Focus(NavigationMethod.Unspecified);
        });
    }

    /// <summary>
    /// Null when WebKit is unavailable or could not be created. Every browser path checks it, and
    /// ReadingBody renders instead.
    /// </summary>
    private NativeWebView? _browser;
    /// <summary>
    /// True from ShowHtml until the first data: or about: navigation arrives.
    /// </summary>
    private bool _documentPending;
    private IInputElement? _focusBeforeBrowser;
    /// <summary>
    /// Time of the last remembered focus, for the two-second window in Browser_GotFocus.
    /// </summary>
    private DateTime _focusRememberedAt;

    private void SetUpBrowser()
    {
        // The hint buttons are wired in both cases, but the hint is only shown when WebKit is
        // missing.
        WebKitInstallButton.Click += async (_, _) => await InstallWebKitAsync();
        WebKitCopyButton.Click += async (_, _) =>
        {
            IClipboard? clipboard = Host.Clipboard;
            if (clipboard is not null) await clipboard.SetTextAsync(WebKitSupport.InstallCommand);
        };
        WebKitDismissButton.Click += (_, _) => { WebKitSupport.HintDismissed = true; WebKitHint.IsVisible = false; };

        if (!WebKitSupport.IsAvailable)
        {
            // Vereinfachte Anzeige; im Hinweis steht der genaue Befehl zum Nachrüsten
            WebKitCommand.Text = WebKitSupport.InstallCommand;
            // The install button appears if a terminal can run the command or WebKitSupport can
            // install directly. The terminal path is preferred, and its label changes to match.
            WebKitInstallButton.IsVisible = TerminalInstaller.IsAvailable || WebKitSupport.CanInstall;
            if (TerminalInstaller.IsAvailable)
                WebKitInstallButton.Content = L.T("Im Terminal installieren");
            // The hint is shown only on Linux and only until the user dismisses it.
            WebKitHint.IsVisible = OperatingSystem.IsLinux() && !WebKitSupport.HintDismissed;
            return;
        }
        try
        {
            // If creation throws, the error is logged, _browser stays null and ReadingBody stays
            // visible.
            NativeWebView web = new()
            {
                Background = Brushes.White,
            };
            web.EnvironmentRequested += (_, e) =>
            {
                // Developer tools are off on every platform. The GTK settings below apply only
                // when the environment is GTK.
                e.EnableDevTools = false;
                if (e is Avalonia.Platform.GtkWebViewEnvironmentRequestedEventArgs gtk)
                {
                    gtk.EphemeralDataManager = true;              // Kein Browserprofil auf der Platte
                    gtk.ApplicationNameForUserAgent = "IxneVio";
                }
            };
            web.NavigationStarted += Browser_NavigationStarted;
            web.GotFocus += Browser_GotFocus;
            // No new window ever opens. The requested address goes through OpenLinkAsync like any
            // other link.
            web.NewWindowRequested += (_, e) =>
            {
                e.Handled = true;
                if (e.Request is { } link) _ = OpenLinkAsync(link.OriginalString);
            };
            ReadingHost.Children.Add(web);
            ReadingBody.IsVisible = false;
            // Assigned last, so a failure earlier in the block leaves the simplified renderer in
            // use.
            _browser = web;
        }
        catch (Exception ex)
        {
            Log.Error("Browser für den Lesebereich", ex);
        }
    }

    /// <summary>
    /// Der Browser zeigt nur den eigenen Inhalt und Anker darin; alle anderen Adressen werden abgebrochen und
    /// außerhalb geöffnet.
    /// </summary>
    private void Browser_NavigationStarted(object? sender, WebViewNavigationStartingEventArgs e)
    {
        // A navigation without an address is left alone.
        if (e.Request is not { } address) return;
        // about: and data: are how the own document is loaded, so they pass; data: only while the own
        // document is pending.
        if (address.Scheme == "about" || (address.Scheme == "data" && _documentPending))
        {
            // Resetting the flag means only one data: load passes per ShowHtml. Later data: links
            // are cancelled and opened outside.
            _documentPending = false;
            return;
        }
        // An empty address is left alone.
        if (address.OriginalString.Length == 0) return;
        // Anchor jumps whose part before the fragment is about:blank or empty stay in the view.
        if (address.Fragment.Length > 0 && address.GetLeftPart(UriPartial.Query) is "about:blank" or "")
            return;
        // Every other address is stopped here and handed to OpenLinkAsync.
        e.Cancel = true;
        _ = OpenLinkAsync(address.OriginalString);
    }

    /// <summary>WebKitGTK installieren; danach braucht IxneVio einen Neustart.</summary>
    private async Task InstallWebKitAsync()
    {
        // With a terminal available, the command runs there and the dialog reports whether the
        // terminal could be opened. The direct install below is skipped.
        if (TerminalInstaller.IsAvailable)
        {
            if (TerminalInstaller.Open(WebKitSupport.InstallCommand, "WebKitGTK"))
                await Dialogs.InfoAsync(Host, L.T("WebKitGTK installieren"),
                    L.T("Die Installation läuft im Terminal. Danach IxneVio neu starten, dann werden HTML-Mails vollständig angezeigt."));
            else
                await Dialogs.InfoAsync(Host, L.T("WebKitGTK installieren"),
                    L.T("Die Installation hat nicht geklappt. Bitte den angezeigten Befehl in einem Terminal ausführen."));
            return;
        }
        try
        {
            // The button is disabled during the install and enabled again in finally, even after a
            // failure.
            WebKitInstallButton.IsEnabled = false;
            if (await WebKitSupport.InstallAsync())
            {
                WebKitHint.IsVisible = false;
                await Dialogs.InfoAsync(Host, L.T("WebKitGTK installiert"),
                    L.T("WebKitGTK ist installiert. Nach einem Neustart von IxneVio werden HTML-Mails vollständig angezeigt."));
            }
            else
                await Dialogs.InfoAsync(Host, L.T("WebKitGTK installieren"),
                    L.T("Die Installation hat nicht geklappt. Bitte den angezeigten Befehl in einem Terminal ausführen."));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("WebKitGTK installieren"), ex);
        }
        finally
        {
            WebKitInstallButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Allows images for the current message only. The next ShowLoaded decides again from Options.
    /// </summary>
    private void LoadExternalImages()
    {
        _allowExternal = true;
        ImagesPanel.IsVisible = false;
        ReadingInfo.IsVisible = false;
        ShowHtml(_html);
    }

    private async Task TrustImagesAsync(string? sender)
    {
        LoadExternalImages();                                   // Diese Nachricht gleich mit Bildern anzeigen
        try
        {
            // Images are already visible for this message. A failed save only shows an error, and
            // the trust is not kept for later messages.
            Options.TrustImages(sender);
            await Options.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Optionen speichern"), ex);
        }
    }

    /// <summary>
    /// Bilder der vereinfachten Anzeige: data:-URIs werden direkt dekodiert, alles andere nur geladen, wenn
    /// <see cref="MessageView.Decide"/> es erlaubt.
    /// </summary>
    private void ReadingBody_ImageLoad(object? sender, HtmlRendererRoutedEventArgs<HtmlImage> e)
    {
        HtmlImageLoadEventArgs args = e.Event;
        // Every image is marked handled so the renderer never fetches sources on its own.
        args.Handled = true;
        string src = args.Src ?? string.Empty;
        // data: images are decoded in memory and need no permission.
        if (src.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
        {
            SetImage(args, MessageImages.DecodeDataUri(src));
            return;
        }
        // Other sources load only when MessageView.Decide allows them under _allowExternal.
        // Otherwise the callback runs with no image so layout can finish.
        if (MessageView.Decide(src, WebResourceKind.Image, _allowExternal) != WebResourceDecision.Allow)
        {
            args.Callback();                                    // Ohne Bild
            return;
        }
        // Example: the load starts under version 5, the user picks another item and ShowHtml
        // raises the version to 6, so the late image is dropped.
        int version = _renderVersion;
        _ = LoadRemoteImageAsync(args, src, version);           // Die Darstellung wartet, bis Callback aufgerufen wird
    }

    private async Task LoadRemoteImageAsync(HtmlImage args, string src, int version)
    {
        byte[]? bytes = await MessageImages.LoadAsync(src);
        if (version == _renderVersion)                          // Keine zu spät eintreffenden Bilder in ein anderes Element
            SetImage(args, bytes);
    }

    /// <summary>
    /// Missing or undecodable bytes give an empty callback. A decode error is swallowed so one
    /// broken image cannot stop the render.
    /// </summary>
    private static void SetImage(HtmlImage args, byte[]? bytes)
    {
        if (bytes is null)
        {
            args.Callback();
            return;
        }
        try
        {
            using MemoryStream stream = new(bytes);
            args.Callback(new Avalonia.Media.Imaging.Bitmap(stream));
        }
        catch (Exception)
        {
            args.Callback();
        }
    }

    /// <summary>Externe Stylesheets werden nicht geladen.</summary>
    private void ReadingBody_StylesheetLoad(object? sender, HtmlRendererRoutedEventArgs<HtmlStylesheetLoadEventArgs> e)
    {
        // Linked stylesheets always come back empty, so the simplified view never fetches them.
        e.Event.SetStyleSheet = string.Empty;
    }

    private async void ReadingBody_LinkClicked(object? sender, HtmlRendererRoutedEventArgs<HtmlLinkClickedEventArgs> e)
    {
        string link = e.Event.Link ?? string.Empty;
        // Handled stays false here, which leaves in-page anchors to the renderer.
        if (link.StartsWith('#'))
            return;                                             // Anker innerhalb derselben Seite bearbeitet die Darstellung selbst
        e.Event.Handled = true;
        await OpenLinkAsync(link);
    }

    private async Task OpenLinkAsync(string link)
    {
        // MessageView.LinkActionOf picks the action. Compose opens a new mail from the link,
        // OpenExternal goes through ExternalLinks, and any other action does nothing.
        switch (MessageView.LinkActionOf(link))
        {
            case LinkAction.Compose:
                await ComposeWindow.NewFromMailtoAsync(Host, Session, link);
                break;
            case LinkAction.OpenExternal:
                await ExternalLinks.OpenAsync(Host, link);
                break;
        }
    }

    private void ShowHeader(MailItem item, MimeMessage? message)
    {
        // Built from the list item, the message if one is loaded, and the own addresses, which are
        // null until loaded.
        MessageHeader header = MessageView.Header(item, message, _ownAddresses);
        _header = header;
        ReadingSubject.Text = header.Subject;
        ReadingFrom.Text = header.From;
        ReadingTo.Text = header.Recipients;
        ReadingCc.Text = header.Cc;
        // Cc and Bcc lines hide when empty.
        ReadingCc.IsVisible = header.Cc.Length > 0;
        ReadingBcc.Text = header.Bcc;
        ReadingBcc.IsVisible = header.Bcc.Length > 0;
        ReadingDate.Text = header.Date;
        // Loads own addresses once per profile. If loading fails the cache stays null and the next
        // ShowHeader tries again.
        if (_ownAddresses is null) _ = LoadOwnAddressesAsync(item, message);
        AvatarText.Text = MessageView.Initials(header.AvatarName);
        // Initials and color both come from AvatarName, the same way the contact card picks its
        // color.
        AvatarBorder.Background = new Avalonia.Media.SolidColorBrush(AvatarColors[MessageView.AvatarIndex(header.AvatarName, AvatarColors.Length)]);
    }

    /// <summary>Eigene Absenderadressen laden und den Kopf danach neu zeigen.</summary>
    private async Task LoadOwnAddressesAsync(MailItem item, MimeMessage? message)
    {
        // Without a profile there are no sending accounts to ask.
        if (_session is null)
            return;
        try
        {
            List<MailAccount> accounts = await _session.Accounts.GetSendingAccountsAsync();
            _ownAddresses = ComposeLogic.OwnAddresses(accounts);
        }
        catch (Exception ex)
        {
            // On failure the header stays as shown, without own addresses.
            Log.Error("Eigene Adressen laden", ex);
            return;
        }
        // Rebuilt only while the same item is shown.
        if (_shown?.Id == item.Id)
            ShowHeader(item, message);                          // Neu rendern; die Kopfzeilen sind billig
    }

    // ----- Reaktionen ----------------------------------------------------------------------------

    /// <summary>Zusammenfassung der Reaktionen auf das Element.</summary>
    private async Task ShowReactionsAsync(MailItem item)
    {
        // Hidden first so a previous item's reactions never show under the new one.
        ReactionsPanel.IsVisible = false;
        string? text = null;
        try
        {
            // A missing profile makes Session throw, which is caught and logged like any lookup
            // error.
            List<ReactionLogic.Reaction> reactions = await ReactionLogic.ReactionsOfAsync(Session, item);
            text = ReactionLogic.SummaryText(reactions);
        }
        catch (Exception ex)
        {
            Log.Error("Reaktionen ermitteln", ex);
        }
        if (_shown?.Id != item.Id || text is null) return;      // Das Element wurde unterdessen gewechselt
        ReadingReactions.Text = text;
        ReactionsPanel.IsVisible = true;
    }

    /// <summary>Zeigt, wann die Nachricht beantwortet oder weitergeleitet wurde.</summary>
    private async Task ShowRepliedAsync(MailItem item)
    {
        RepliedPanel.IsVisible = false;
        // The time is only looked up when the item is marked answered or forwarded.
        if (!item.IsAnswered && !item.IsForwarded)
            return;
        DateTime? answered = null;
        DateTime? forwarded = null;
        try
        {
            (answered, forwarded) = await Session.Mail.RepliedAtAsync(item);
        }
        catch (Exception ex)
        {
            // After an error both times stay null, but RepliedText is still asked for a text.
            Log.Error("Antwortzeitpunkt ermitteln", ex);
        }
        if (_shown?.Id != item.Id)
            return;
        // RepliedText gives a text and a flag, or null for no line. The flag picks the send icon,
        // and otherwise the reply arrow is used.
        if (MessageView.RepliedText(item, answered, forwarded) is not { } reply)
            return;
        ReadingReplied.Text = reply.Item1;
        RepliedIcon.Symbol = reply.Item2 ? Symbol.Send : Symbol.ArrowReply;
        RepliedPanel.IsVisible = true;
    }

    private void ShowAttachments(MimeMessage message)
    {
        // Rebuilt for each message. Each button gets its own context menu with six commands bound
        // to its attachment.
        AttachmentPanel.Children.Clear();
        foreach (MimeEntity attachment in MessageMapper.AttachmentsOf(message))
        {
            // The safe name is used for the label, the danger check and the suggested file name.
            string name = AttachmentFiles.SafeName(attachment);
            Button button = new()
            {
                Content = IconText.With(Symbol.Attach, name + " (" + AttachmentFiles.FormatSize(AttachmentFiles.SizeOf(attachment)) + ")"),
                Margin = new Thickness(0, 2, 6, 2),
            };
            // Befehle am Symbol selbst; Rechtsklick öffnet sie.
            MenuItem open = new() { Header = L.T("Öffnen") };
            open.Click += async (_, _) => await OpenAttachmentAsync(attachment, name);
            MenuItem copy = new() { Header = L.T("Kopieren") };
            copy.Click += async (_, _) => await CopyAttachmentAsync(attachment);
            MenuItem save = new() { Header = L.T("Speichern unter…") };
            save.Click += async (_, _) => await SaveAttachmentAsync(attachment, name);
            MenuItem saveAll = new() { Header = L.T("Alle Anlagen speichern…") };
            saveAll.Click += async (_, _) => await SaveAllAttachmentsAsync();
            MenuItem folderChoose = new() { Header = L.T("Anlagenordner für diese Adresse…") };
            folderChoose.Click += async (_, _) => await ChooseAttachmentFolderAsync();
            MenuItem folderClear = new() { Header = L.T("Anlagenordner entfernen") };
            folderClear.Click += async (_, _) => await ClearAttachmentFolderAsync();
            button.ContextMenu = new ContextMenu { ItemsSource = new[] { open, copy, save, saveAll, folderChoose, folderClear } };
            // Options.AttachmentOpen decides whether a single click or only a double-tap opens,
            // and the tooltip says which.
            if (Options.AttachmentOpen == AttachmentOpenMode.SingleClick)
            {
                ToolTip.SetTip(button, L.T("Klick öffnet; Rechtsklick für weitere Befehle"));
                button.Click += async (_, _) => await OpenAttachmentAsync(attachment, name);
            }
            else
            {
                ToolTip.SetTip(button, L.T("Doppelklick öffnet; Rechtsklick für weitere Befehle"));
                button.DoubleTapped += async (_, _) => await OpenAttachmentAsync(attachment, name);
            }
            // Drag handlers are added per button, each with its own press state.
            EnableAttachmentDrag(button, attachment);            // Symbol ziehen überträgt die Anlage
            AttachmentPanel.Children.Add(button);
        }
        // With no attachments the panel stays hidden.
        AttachmentPanel.IsVisible = AttachmentPanel.Children.Count > 0;
    }

    private async Task OpenAttachmentAsync(MimeEntity attachment, string name)
    {
        // Names flagged as dangerous need confirmation. Declining stops the open.
        if (AttachmentFiles.IsDangerous(name) && !await Dialogs.ConfirmAsync(Host, L.T("Anlage öffnen"),
            L.T("Die Anlage \"{0}\" kann Programme ausführen und Ihrem Computer schaden. Trotzdem öffnen?", name)))
            return;
        try
        {
            // Written to a temporary file and handed to the shell.
            Shell.Open(AttachmentFiles.WriteTemp(attachment));
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Anlage öffnen"), ex);
        }
    }

    /// <summary>Die Anlage als Datei in die Zwischenablage legen.</summary>
    private async Task CopyAttachmentAsync(MimeEntity attachment)
    {
        // Without a clipboard or a storage item for the temp file, nothing is copied and no error
        // is shown.
        try
        {
            IClipboard? clipboard = Host.Clipboard;
            if (clipboard is null)
                return;
            DataTransferItem? item = await AttachmentFileItemAsync(attachment);
            if (item is null)
                return;
            DataTransfer transfer = new();
            transfer.Add(item);
            await clipboard.SetDataAsync(transfer);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Anlage kopieren"), ex);
        }
    }

    /// <summary>
    /// Anlage als Datei herausziehen; das Ziehen beginnt erst, wenn die Maus mit gedrückter linker Taste einige
    /// Pixel bewegt wurde.
    /// </summary>
    private void EnableAttachmentDrag(Button button, MimeEntity attachment)
    {
        // Both locals live in the handler closures for this one button.
        Point origin = default;                                 // Koordinaten der Maus an der Anlage, beim Drücken
        PointerPressedEventArgs? start = null;                  // Druck auf der Anlage (Basis für das Ziehen), danach zurückgesetzt
        button.AddHandler(InputElement.PointerPressedEvent, (_, e) =>
        {
            // Only a left-button press arms a drag. Any other press disarms it.
            start = e.GetCurrentPoint(button).Properties.IsLeftButtonPressed ? e : null;
            origin = e.GetPosition(button);
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel | Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: true);
        // Releasing the button disarms the drag.
        button.AddHandler(InputElement.PointerReleasedEvent, (_, _) => start = null,
            Avalonia.Interactivity.RoutingStrategies.Tunnel | Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: true);
        button.AddHandler(InputElement.PointerMovedEvent, async (_, e) =>
        {
            // Moves without an armed press, or with the left button up, are ignored.
            if (start is not { } pressed || !e.GetCurrentPoint(button).Properties.IsLeftButtonPressed)
                return;
            Vector distance = e.GetPosition(button) - origin;
            // Example: a move of (5, 3) does nothing, while a move of (9, 2) starts the drag
            // because X reaches 8.
            if (Math.Abs(distance.X) < 8 && Math.Abs(distance.Y) < 8)
                return;
            // Disarmed before awaiting so further moves during the drag cannot start a second one.
            start = null;
            try
            {
                DataTransferItem? item = await AttachmentFileItemAsync(attachment);
                if (item is null)
                    return;
                DataTransfer transfer = new();
                transfer.Add(item);
                // The original press event starts the drag, and only copying is offered.
                await DragDrop.DoDragDropAsync(pressed, transfer, DragDropEffects.Copy);
            }
            catch (Exception ex)
            {
                Log.Error("Anlage ziehen", ex);
            }
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel | Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: true);
    }

    /// <summary>Die Anlage als temporäre Datei, für Zwischenablage und Ziehen.</summary>
    private async Task<DataTransferItem?> AttachmentFileItemAsync(MimeEntity attachment)
    {
        // Each call writes a new temp file and asks the storage provider for it. If the provider
        // cannot resolve the path, the result is null.
        IStorageFile? file = await Host.StorageProvider.TryGetFileFromPathAsync(
            new Uri(AttachmentFiles.WriteTemp(attachment)));
        return file is null ? null : DataTransferItem.CreateFile(file);
    }

    // ----- Anlagen ablegen -----------------------------------------------------------------------

    /// <summary>Anlage unter einem frei wählbaren Namen speichern.</summary>
    private async Task SaveAttachmentAsync(MimeEntity attachment, string name)
    {
        // The dialog starts in the partner's attachment folder if one is set.
        IStorageFolder? start = await StartFolderAsync();
        IStorageFile? file = await Host.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = name,
            Title = L.T("Anlage speichern"),
            SuggestedStartLocation = start,
        });
        if (file is null)
            return;
        try
        {
            // AttachmentSave.OpenAsync may give no stream, and then nothing is written. Otherwise
            // Decode writes the attachment content into it.
            await using Stream? stream = await AttachmentSave.OpenAsync(Host, file, name, L.T("Anlage speichern"));
            if (stream is not null)
                AttachmentFiles.Decode(attachment, stream);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Anlage speichern"), ex);
        }
    }

    /// <summary>Anfangsordner der Dialoge: der Anlagenordner der angezeigten Nachricht, sonst keiner.</summary>
    private async Task<IStorageFolder?> StartFolderAsync()
    {
        try
        {
            // Lookup errors are logged and give null, so the dialog simply opens without a start
            // folder.
            if (_shown is null) return null;
            string? folder = await Session.AttachmentFolders.FolderForAsync(_shown);
            if (folder is null) return null;
            return await Host.StorageProvider.TryGetFolderFromPathAsync(new Uri(folder));
        }
        catch (Exception ex)
        {
            Log.Error("Anlagenordner", ex);
            return null;
        }
    }

    /// <summary>Anlagenordner für den Partner der angezeigten Nachricht wählen.</summary>
    private async Task ChooseAttachmentFolderAsync()
    {
        // A local copy keeps the same item through the awaits, even if the selection changes.
        MailItem? shown = _shown;
        if (shown is null) return;
        try
        {
            string address = await Session.AttachmentFolders.PartnerAsync(shown);
            if (address.Length == 0) return;                    // Ohne Partneradresse keine Zuordnung
            string? current = await Session.AttachmentFolders.GetAsync(address);
            // The current folder is suggested only if it still exists on disk.
            FolderPickerOpenOptions options = new()
            {
                Title = L.T("Ordner für die Anlagen von und an {0} wählen", address),
                AllowMultiple = false,
                SuggestedStartLocation = current is not null && Directory.Exists(current)
                    ? await Host.StorageProvider.TryGetFolderFromPathAsync(new Uri(current)) : null,
            };
            IReadOnlyList<IStorageFolder> folders = await Host.StorageProvider.OpenFolderPickerAsync(options);
            // Only a picked folder with a local path is stored.
            if (folders.Count > 0 && folders[0].TryGetLocalPath() is { Length: > 0 } path)
                await Session.AttachmentFolders.SetAsync(address, path);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Anlagenordner"), ex);
        }
    }

    /// <summary>Anlagenordner für den Partner der angezeigten Nachricht entfernen.</summary>
    private async Task ClearAttachmentFolderAsync()
    {
        MailItem? shown = _shown;
        if (shown is null) return;
        try
        {
            // Storing null for the partner's address removes the folder setting.
            await Session.AttachmentFolders.SetAsync(await Session.AttachmentFolders.PartnerAsync(shown), null);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Anlagenordner"), ex);
        }
    }

    /// <summary>Alle Anlagen in einen gewählten Ordner speichern.</summary>
    private async Task SaveAllAttachmentsAsync()
    {
        // A local copy keeps the message in use even if another one is shown meanwhile.
        MimeMessage? message = _message;
        if (message is null)
            return;
        IReadOnlyList<IStorageFolder> folders = await Host.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = L.T("Ordner für die Anlagen wählen"),
            AllowMultiple = false,
            SuggestedStartLocation = await StartFolderAsync(),
        });
        // No choice, or a folder without a local path, ends the command.
        string? folder = folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
        if (string.IsNullOrEmpty(folder))
            return;
        try
        {
            // Errors while writing any attachment are shown in one dialog.
            AttachmentFiles.SaveAll(message, folder);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(Host, L.T("Anlagen speichern"), ex);
        }
    }
}
