/*
 * Opens and fills a mail compose window for new messages, mailto links, replies, quoting,
 * forwarding one or several messages, drafts and resends. Each public static entry point loads the
 * source message through the session's mail service where needed and builds a ComposeContext. It
 * then constructs the window through the private constructor and awaits PrepareAsync. Only after
 * that does it fill recipients, subject, attachments and editor HTML and call Present. Reply
 * windows are tracked per message id in a static map, so a later quote lands in the reply that is
 * already open. Quoted HTML with external images either loads them at once or holds them behind a
 * bar, and draft bodies have cid: image references rewritten into data: URIs before they reach the
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow : Window
{
    /// <summary>
    /// Maps a message id to the reply window opened for it and is shared by every window.
    /// OpenReplyAsync adds entries and removes them on close, and QuoteAsync reads them.
    /// </summary>
    private static readonly Dictionary<string, ComposeWindow> OpenReplies = new();

    /// <summary>
    /// Only the parameterless constructor keeps this empty context; the private constructor
    /// replaces it with the one it is given.
    /// </summary>
    private readonly ComposeContext _context = new();
    private readonly List<ComposeAttachment> _attachments = new();
    /// <summary>
    /// Fresh for each window and formatted with "N", which gives 32 hex digits without hyphens.
    /// </summary>
    private readonly string _signatureId = Guid.NewGuid().ToString("N");
    private readonly string _greetingId = Guid.NewGuid().ToString("N");

    private List<MailAccount> _accounts = new();
    private List<WelnoTix.MailClient.IxneVio.Model.AddressInfo> _fromAddresses = new();
    private List<SignatureItem> _signatures = new();
    private AppOptions _options = new();
    private ComposeBaseFont _baseFont = ComposeBaseFont.Default;
    private bool _useDefaultSignature = true;
    private string _currentSignature = string.Empty;
    private string _defaultSignatureHtml = string.Empty;
    /// <summary>
    /// The ordinal comparer makes variable names case-sensitive.
    /// </summary>
    private readonly Dictionary<string, string> _variables = new(StringComparer.Ordinal);
    private readonly List<TemplateBlock> _variableBlocks = new();
    private readonly List<ComposeAttachment> _templateAttachments = new();
    private string _signatureSender = string.Empty;
    private string _signatureRecipients = string.Empty;
    private string _fontSender = string.Empty;
    private Importance _importance = Importance.Normal;
    /// <summary>
    /// Keyed case-insensitively. Each entry holds a pending salutation lookup, its value once
    /// known, and flags for whether it was resolved or declined.
    /// </summary>
    private readonly Dictionary<string, (Task<SalutationSuggestion> Task, SalutationSuggestion? Value, bool Resolved, bool Declined)> _greetings = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting code from running inline on whichever thread
    /// completes this source.
    /// </summary>
    private readonly TaskCompletionSource<bool> _bodyReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private int _shownTab = 1;

    /// <summary>
    /// Only loads the XAML layout. The entry points use the private constructor, which chains here
    /// first so all controls exist before any handler is wired.
    /// </summary>
    public ComposeWindow()
    {
        InitializeComponent();
    }

    private ComposeWindow(ProfileSession session, ComposeContext context) : this()
    {
        _session = session;
        _context = context;
        UiText.Apply(this);
        Editor.PlaceholderText = L.T("Nachricht schreiben...");

        WireRibbon();
        WireHeader();
        WireFormatBar();
        WireEditor();

        ShowImagesButton.Click += async (_, _) => await ShowQuoteImagesAsync(false);
        DictionaryInstallLink.Click += async (_, _) => await InstallDictionaryAsync();
        TrustSenderButton.Click += async (_, _) => await ShowQuoteImagesAsync(true);

        // Registered for both direct and bubbling routes so that drops on child controls still
        // reach OnDrop.
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // Drag-over offers a copy effect only when the payload carries files and refuses anything
        // else.
        AddHandler(DragDrop.DragOverEvent, (_, e) => e.DragEffects = e.DataTransfer.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        DragDrop.SetAllowDrop(this, true);

        KeyDown += OnKeyDown;
        ApplyShortcuts();

        Closing += OnClosing;
        // Work that needs the window to be shown waits for the Opened event.
        Opened += async (_, _) => await OnOpenedAsync();
    }

    private ProfileSession Session => _session;

    #region Public entry points

    // Erzeugt eine neue Nachricht.
    public static async Task NewAsync(Window owner, ProfileSession session,
        IEnumerable<WelnoTix.MailClient.IxneVio.Model.AddressInfo>? to = null, string? subject = null, string? bodyHtml = null,
        IEnumerable<WelnoTix.MailClient.IxneVio.Model.AddressInfo>? cc = null, IEnumerable<WelnoTix.MailClient.IxneVio.Model.AddressInfo>? bcc = null,
        IEnumerable<ComposeAttachment>? attachments = null)
    {
        var window = new ComposeWindow(session, new ComposeContext());
        // A new message has no preset account, is not a reply, and gets no sender address or
        // recipient list.
        await window.PrepareAsync(null, false, null, null);
        if (to is not null)
            window.ToBox.SetRecipients(to);
        if (cc?.Any() == true)
            window.SetCc(cc);
        if (bcc?.Any() == true)
            window.SetBcc(bcc);
        window.SubjectBox.Text = subject ?? string.Empty;
        // A null attachments argument simply adds nothing.
        foreach (var attachment in attachments ?? [])
            window._attachments.Add(attachment);
        // Automatic salutation is enabled only when the caller supplied no body and the option is
        // on, so a mailto body switches it off.
        window._greetingsEnabled = bodyHtml is null && window._options.AutoSalutation;
        // The signature is appended to the body before the editor receives the HTML.
        await window.Editor.SetHtmlAsync(window.AppendSignature(bodyHtml ?? string.Empty));
        window.Present(owner);
    }

    // Erzeugt eine neue Nachricht aus einem mailto-Link.
    public static Task NewFromMailtoAsync(Window owner, ProfileSession session, string mailto)
    {
        // No attachments argument is passed here, so a mailto link never adds attachments.
        var request = ComposeLogic.ParseMailto(mailto);
        return NewAsync(owner, session, request.To, request.Subject, request.BodyHtml, request.Cc, request.Bcc);
    }

    // Antwort auf eine Nachricht.
    public static Task ReplyAsync(Window owner, ProfileSession session, MailItem item, bool replyAll, bool showImages = false)
        => OpenReplyAsync(owner, session, item, replyAll, showImages);

    // Zitiert eine Textstelle in der geöffneten Antwort, oder öffnet eine neue Antwort.
    public static async Task QuoteAsync(Window owner, ProfileSession session, MailItem item, string text, bool showImages = false)
    {
        // Blank or whitespace-only text is ignored and opens nothing.
        if (string.IsNullOrWhiteSpace(text))
            return;
        // If a reply to this message is already open, it is restored from minimized, activated and
        // given the quote, instead of opening a second reply.
        if (OpenReplies.TryGetValue(item.Id, out var open))
        {
            if (open.WindowState == WindowState.Minimized)
                open.WindowState = WindowState.Normal;
            open.Activate();
            await open.InsertQuoteAsync(text);
            return;
        }
        // Otherwise a plain reply, not reply-all, is opened; if the message fails to load the
        // result is null and no quote is inserted.
        var window = await OpenReplyAsync(owner, session, item, false, showImages);
        if (window is not null)
            await window.InsertQuoteAsync(text);
    }

    private static async Task<ComposeWindow?> OpenReplyAsync(Window owner, ProfileSession session, MailItem item, bool replyAll, bool showImages)
    {
        var original = await session.Mail.LoadMessageAsync(item);
        // Returns null without creating a window when the message cannot be loaded.
        if (original is null)
            return null;
        var accounts = await session.Accounts.GetSendingAccountsAsync();
        var account = ComposeLogic.ReplyAccount(accounts, item, original);
        // The addresses of all sending accounts are passed together with the reply-all flag to
        // derive To and Cc.
        var (to, cc) = ComposeLogic.ReplyRecipients(original, replyAll, ComposeLogic.OwnAddresses(accounts));

        var window = new ComposeWindow(session, new ComposeContext { Original = item, OriginalMessage = original });
        // The sender address is resolved from the item, the loaded message, the chosen account and
        // the To list, then handed to PrepareAsync with that same To list.
        await window.PrepareAsync(account, true, await ComposeLogic.ReplySenderAddressAsync(session, item, original, account, to), to);
        window.ToBox.SetRecipients(to);
        if (cc.Count > 0)
            window.SetCc(cc);
        window.SubjectBox.Text = MessageRenderer.ReplySubject(original.Subject ?? string.Empty);
        window._greetingsEnabled = window._options.AutoSalutation;
        window._focusBody = true;

        // The quote HTML goes through SignatureAboveQuote before SetQuoteAsync decides how images
        // are handled.
        await window.SetQuoteAsync(original, window.SignatureAboveQuote(MessageRenderer.QuoteHtml(original)), showImages);

        // The indexer overwrites any earlier entry for the same id, so the newest reply wins.
        OpenReplies[item.Id] = window;
        window.Closed += (_, _) =>
        {
            // The identity check stops an older window that is closing from removing the entry of
            // a newer reply to the same message.
            if (OpenReplies.TryGetValue(item.Id, out var open) && open == window)
                OpenReplies.Remove(item.Id);
        };
        window.Present(owner);
        return window;
    }

    // Weiterleiten einer Nachricht.
    public static async Task ForwardAsync(Window owner, ProfileSession session, MailItem item, bool asAttachment = false, bool showImages = false)
    {
        var original = await session.Mail.LoadMessageAsync(item);
        if (original is null)
            return;
        var accounts = await session.Accounts.GetSendingAccountsAsync();
        // Uses the sending account whose Id matches the item's AccountId, or null if none matches.
        var account = accounts.FirstOrDefault(a => a.Id == item.AccountId);

        var window = new ComposeWindow(session, new ComposeContext { Original = item, OriginalMessage = original, Forward = true });
        await window.PrepareAsync(account, true, await ComposeLogic.ReplySenderAddressAsync(session, item, original, account, null), null);
        window.SubjectBox.Text = MessageRenderer.ForwardSubject(original.Subject ?? string.Empty);
        window._greetingsEnabled = window._options.AutoSalutation;

        // As an attachment, the whole message becomes one .eml attachment under an empty body plus
        // signature. Otherwise its attachments are copied and its content is quoted.
        if (asAttachment)
        {
            window._attachments.Add(ComposeLogic.AsEmlAttachment(original));
            await window.Editor.SetHtmlAsync(window.AppendSignature(string.Empty));
        }
        else
        {
            window._attachments.AddRange(original.Attachments.Select(ComposeLogic.AttachmentOf));
            await window.SetQuoteAsync(original, window.SignatureAboveQuote(MessageRenderer.QuoteHtml(original)), showImages);
        }
        window.Present(owner);
    }

    // Mehrere Nachrichten als Anhänge weiterleiten.
    public static async Task ForwardManyAsync(Window owner, ProfileSession session, IReadOnlyList<MailItem> items)
    {
        // A single item takes the ForwardAsync attachment path and gets that path's subject and
        // sender handling.
        if (items.Count == 1)
        {
            await ForwardAsync(owner, session, items[0], asAttachment: true);
            return;
        }
        var messages = new List<(MailItem Item, MimeKit.MimeMessage Message)>();
        // Messages load in ascending receive time, so the .eml attachments follow that order. One
        // failed load ends the whole forward without opening a window.
        foreach (var item in items.OrderBy(i => i.ReceivedUtc))
        {
            var message = await session.Mail.LoadMessageAsync(item);
            if (message is null)
                return;
            messages.Add((item, message));
        }
        var accounts = await session.Accounts.GetSendingAccountsAsync();
        // The account comes from the first item as passed in, not from the earliest message in the
        // sorted list.
        var account = accounts.FirstOrDefault(a => a.Id == items[0].AccountId);

        var context = new ComposeContext { Forward = true };
        context.ForwardedItems.AddRange(messages.Select(m => m.Item));

        var window = new ComposeWindow(session, context);
        await window.PrepareAsync(account, true, null, null);
        // The subject is built from localized text containing the message count, for example 3
        // messages.
        window.SubjectBox.Text = MessageRenderer.ForwardSubject(L.T("{0} Nachrichten", messages.Count));
        window._greetingsEnabled = window._options.AutoSalutation;
        window._attachments.AddRange(messages.Select(m => ComposeLogic.AsEmlAttachment(m.Message)));
        await window.Editor.SetHtmlAsync(window.AppendSignature(string.Empty));
        window.Present(owner);
    }

    // Nachricht aus dem Entwurfsordner laden.
    public static async Task OpenDraftAsync(Window owner, ProfileSession session, MailItem draftItem)
    {
        var message = await session.Mail.LoadMessageAsync(draftItem);
        if (message is null)
            return;
        var window = new ComposeWindow(session, new ComposeContext { Draft = draftItem });
        // The sender is the first From mailbox address of the draft, or null if there is none.
        await window.PrepareAsync(null, false, message.From.Mailboxes.FirstOrDefault()?.Address, null);
        // Turns off the default signature for this window before the loaded body is filled in.
        window._useDefaultSignature = false;
        await window.FillAsync(ComposeLogic.DraftFrom(message, true));
        window.Present(owner);
    }

    // Nachricht erneut senden.
    public static async Task ResendAsync(Window owner, ProfileSession session, MailItem item)
    {
        var message = await session.Mail.LoadMessageAsync(item);
        if (message is null)
            return;
        // Unlike OpenDraftAsync, this path leaves Draft unset, so the source message is not linked
        // to the window.
        var window = new ComposeWindow(session, new ComposeContext());
        await window.PrepareAsync(null, false, message.From.Mailboxes.FirstOrDefault()?.Address, null);
        window._useDefaultSignature = false;
        await window.FillAsync(ComposeLogic.DraftFrom(message, false));
        window.Present(owner);
    }

    #endregion

    // Setzt Zitat, Bilderleiste und Absenderbilder.
    private async Task SetQuoteAsync(MimeKit.MimeMessage original, string html, bool showImages)
    {
        // Null when the original has no From mailbox.
        _quoteSender = original.From.Mailboxes.FirstOrDefault()?.Address;
        _quoteHasImages = MessageRenderer.HasExternalImages(html);
        // Images are allowed at once only if the quote has external images and either the caller
        // asked for them or the options allow this sender.
        if (_quoteHasImages && (showImages || _options.LoadExternalImages(_quoteSender!)))
            await Editor.SetAllowExternalImagesAsync(true);
        // The bar appears only while the quote has external images that the editor still blocks.
        ImagesBar.IsVisible = _quoteHasImages && !Editor.AllowExternalImages;
        TrustSenderButton.IsVisible = !string.IsNullOrWhiteSpace(_quoteSender);
        await Editor.SetHtmlAsync(html);
    }

    // Blendet die Bilder ein, Trust-Absender zusätzlich in den Optionen.
    private async Task ShowQuoteImagesAsync(bool trustSender)
    {
        // The bar is hidden first, whatever happens afterwards.
        ImagesBar.IsVisible = false;
        if (trustSender && !string.IsNullOrWhiteSpace(_quoteSender))
        {
            try
            {
                // Options are reloaded from the store before the sender is trusted, and _options
                // is replaced only after a successful save. On any failure an error dialog
                // appears, but the images still load for this message.
                var options = await AppOptions.LoadAsync(Session.Store);
                options.TrustImages(_quoteSender!);
                await options.SaveAsync(Session.Store);
                _options = options;
            }
            catch (Exception e)
            {
                await Dialogs.ErrorAsync(this, L.T("Bilder laden"), e);
            }
        }
        await Editor.SetAllowExternalImagesAsync(true);
        await ApplyBaseFontAsync(_baseFont);
    }

    // Startet die Installation des Worterbuchs in einem Terminal und aktiviert danach die Rechtschreibprüfung.
    private async Task InstallDictionaryAsync()
    {
        var command = SpellChecking.InstallCommand(L.Current.Culture);
        // Stops silently when no install command exists for the current culture or the terminal
        // could not be opened.
        if (command is null || !TerminalInstaller.Open(command, L.T("Wörterbuch für die Rechtschreibprüfung")))
            return;
        DictionaryInstallLink.IsVisible = false;
        StatusText.Text = L.T("Das Wörterbuch wird im Terminal installiert …");

        // Pruefen, ob es angekommen ist; sonst wird der Link wieder angezeigt.
        for (var tries = 0; tries < 200 && IsVisible; tries++)
        {
            await Task.Delay(TimeSpan.FromSeconds(3));
            if (SpellChecking.InstalledFor(L.Current.Culture).Count == 0)
                continue;
            if (await Editor.RefreshSpellCheckAsync())
                StatusText.Text = L.T("Die Rechtschreibprüfung ist jetzt aktiv.");
            return;
        }
        // Reached after all attempts fail or once the window is no longer visible.
        DictionaryInstallLink.IsVisible = true;
    }

    // Füllt das Fenster mit Entwurfsdaten.
    private async Task FillAsync(ComposeDraft draft)
    {
        ToBox.SetRecipients(draft.To);
        if (draft.Cc.Count > 0)
            SetCc(draft.Cc);
        if (draft.Bcc.Count > 0)
            SetBcc(draft.Bcc);
        SubjectBox.Text = draft.Subject;
        _importance = draft.Importance;
        _replyTo = draft.ReplyTo;
        _readReceipt = draft.RequestReadReceipt;
        _deliveryReceipt = draft.RequestDeliveryReceipt;

        // HTML bodies keep their markup with inline images rewritten, while plain text is
        // converted to HTML.
        var html = IxneVio.Services.MailPlainText.IsHtml(draft.Body) ? InlineAsData(draft.Body, draft.Attachments) : HtmlUtil.FromText(draft.Body);
        // Only non-inline attachments enter the list, because inline ones now live in the body as
        // data URIs.
        _attachments.AddRange(draft.Attachments.Where(a => !a.IsInline));
        await Editor.SetHtmlAsync(html);
    }

    // Ersetzt cid:-Verweise durch data:-URIs.
    private static string InlineAsData(string html, IEnumerable<ComposeAttachment> attachments)
    {
        // Skips inline attachments that lack a content id, since they cannot be matched.
        foreach (var attachment in attachments.Where(a => a.IsInline && !string.IsNullOrEmpty(a.ContentId)))
        {
            // A missing content type falls back to image/png.
            var dataUri = $"data:{attachment.ContentType ?? "image/png"};base64,{Convert.ToBase64String(attachment.Content)}";
            // Angle brackets are trimmed from the content id, so "<logo1>" turns every
            // "cid:logo1", in any letter case, into the data URI.
            html = html.Replace($"cid:{attachment.ContentId!.Trim('<', '>')}", dataUri, StringComparison.OrdinalIgnoreCase);
        }
        return html;
    }
}
