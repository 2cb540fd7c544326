#nullable enable
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.ObjectExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.WinForms;

namespace WelnoTix.MailClient;

/// <summary>A mail window that can be embedded anywhere: own ribbon, compact command bar, Outlook styling.</summary>
public partial class NewMailForm : Form {
    private EmailPriority _priority = EmailPriority.Normal;
    private readonly TaskCompletionSource _shown = new();
    /// <summary>
    /// A per-window unique Id.
    /// </summary>
    private readonly string _signatureId = Guid.NewGuid().ToString("N");
    private List<string> _missingTemplateAttachments = [];
    private readonly List<EmailAttachment> _templateAttachments = [];
    private readonly List<string> _templateCc = [], _templateBcc = [];
    private MailBaseFont _baseFont = MailBaseFont.Default;
    private bool _ribbonVisible = DefaultRibbonVisible;

    /// <summary>Closes the window after a successful send; false keeps it open so several messages can be written one after another.</summary>
    public bool CloseAfterSend { get; set; } = true;
    /// <summary>Adds newly typed recipients to the address cache so they appear in the suggestions next time.</summary>
    [DefaultValue(true)] public bool RememberRecipients { get; set; } = true;
    /// <summary>
    /// Continuations run asynchronously, so code awaiting the body (such as InsertQuoteAsync) never
    /// runs inline inside whatever call completes this source.
    /// </summary>
    private readonly TaskCompletionSource<bool> _bodyReady = new(TaskCreationOptions.RunContinuationsAsynchronously);

    #region Shortcut keys — freely configurable by the manager
    /// <summary>These keys may be changed freely: assign <see cref="Keys.None"/> to
    /// deactivate a shortcut, and leave <see cref="KeyFormatter"/> untouched to keep the shown keys in sync.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys SaveKey { get; set; } = Keys.Control | Keys.S;
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys PrintKey { get; set; } = Keys.Control | Keys.P;
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys TellMeKey { get; set; } = Keys.Alt | Keys.Q;
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys FindKey { get; set; } = Keys.Control | Keys.F;
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys ReplaceKey { get; set; } = Keys.Control | Keys.H;
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys CloseKey { get; set; } = Keys.Escape;
    /// <summary>How <see cref="SaveKey"/> and <see cref="PrintKey"/> are displayed in menus and tooltips — freely configurable.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<Keys, string> KeyFormatter { get; set; } = keys => keys != Keys.None ? new KeysConverter().ConvertToString(keys) ?? string.Empty : string.Empty;
    #endregion

    #region Variables

    /// <summary>Non-repeating variables (<see cref="Variable"/>) that replace <c>{name}</c> keywords in the subject, the body and
    /// the attachment names when the user sends or saves the message.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<Variable> Variables { get; set; } = [];

    /// <summary>Repeating variables (<see cref="RepeatedVariable"/>) that expand into a table with one row per
    /// <see cref="RepeatedVariable.VariableList"/> entry (keyword <c>{repeat(name)}</c>) whenever the message is prepared for
    /// sending or saving.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<RepeatedVariable> RepeatedVariables { get; set; } = [];

    /// <summary>Asks for the entry of variables that still contain empty keywords before sending or saving the message
    /// (default <c>true</c>).</summary>
    [DefaultValue(true)] public bool AskForMissingVariables { get; set; } = true;
    #endregion

    /// <summary>User name used for signatures — may be overwritten by a host.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string SignatureUserName { get; set; } = Environment.UserName;

    #region Greetings

    /// <summary>
    /// Greetings are keyed case-insensitively, so addresses differing only in case share one entry.
    /// </summary>
    private readonly Dictionary<string, GreetingEntry> _greetings = new(StringComparer.OrdinalIgnoreCase);
    private readonly string _greetingId = Guid.NewGuid().ToString("N");

    #endregion

    public NewMailForm(
        IServiceProvider? services = null,
        MailClientFactory? clientFactory = null,
        Microsoft.Extensions.Options.IOptions<MailConfig>? mailConfig = null,
        ILogger<NewMailForm>? logger = null) {
        _services = services;
        _clientFactory = clientFactory;
        _mailConfig = mailConfig?.Value ?? new();
        _logger = logger;
        _provider = _mailConfig.DefaultProvider;
        InitializeComponent();
        // The designer's row heights are read right after InitializeComponent, before
        // ApplyRibbonVisibility changes them, so the rows can be restored when the ribbon or bars
        // are shown again.
        _ribbonRowHeight = tlpRoot.RowStyles[tlpRoot.GetRow(ribbon)].Height;
        _commandBarRowHeight = tlpRoot.RowStyles[tlpRoot.GetRow(barCommand)].Height;
        _formatBarRowHeight = tlpRoot.RowStyles[tlpRoot.GetRow(barFormat)].Height;
        Localizer.Apply(this);
        DoubleBuffered = true;
        _quickPartsList = new QuickPartsList(ctxQuickParts, InsertQuickPartAsync);
        _subjectSpelling = TextBoxSpellCheck.Attach(txtSubject);
        AttachmentPlaces.WarmUp();
        // All three address fields share one suggestion source.
        boxTo.SuggestionProvider = SuggestRecipients;
        boxCc.SuggestionProvider = SuggestRecipients;
        boxBcc.SuggestionProvider = SuggestRecipients;
        ApplyTheme();
        SelectDefaultFont();
        ribbon.SelectedTab = DefaultRibbonTab;
        ApplyRibbonVisibility();
        UpdateStatus();
    }

    #region Public API

    /// <summary>Sender account: exactly one address or an account name with address in parentheses — a model without an E-Mail configuration.</summary>
    public EmailContact From {
        get {
            string text = cmbFrom.Text.Trim();
            // When the text cannot be parsed as an address, the raw text becomes the Email. An
            // empty combo therefore yields a contact with an empty Email, never null.
            return RecipientBox.ParseAddresses(text).FirstOrDefault() ?? new EmailContact { Email = text };
        }
        set {
            // Null is ignored, so the current sender stays.
            if (value == null) return;
            _fromSetByHost = true; // beats the user's saved preference on sender suggestion
            cmbFrom.Text = FormatContact(value);
        }
    }

    public IEnumerable<EmailContact> FromAccounts {
        set {
            // Items are always cleared first; assigning null leaves an empty list.
            cmbFrom.Items.Clear();
            if (value == null) return;
            foreach (EmailContact account in value.Where(a => a != null && !string.IsNullOrWhiteSpace(a.Email)))
                cmbFrom.Items.Add(FormatContact(account));
            // The first account is preselected only when no sender text is present, so a sender
            // set earlier is kept.
            if (cmbFrom.Items.Count > 0 && string.IsNullOrWhiteSpace(cmbFrom.Text))
                cmbFrom.SelectedIndex = 0;
        }
    }

    public string Subject {
        // The getter trims but the setter stores the text unchanged, so a value read back can
        // differ from the one set.
        get => txtSubject.Text.Trim();
        set => txtSubject.Text = value ?? string.Empty;
    }

    /// <summary>Shows or hides the Outlook ribbon (e.g. when it runs embedded).</summary>
    [DefaultValue(true)] public bool RibbonVisible {
        get => _ribbonVisible;
        set { _ribbonVisible = value; ApplyRibbonVisibility(); }
    }

    public EmailPriority Priority {
        get => _priority;
        set { _priority = value; UpdatePriorityMenu(); UpdateStatus(); }
    }

    /// <summary>Path used for sending: SMTP (Brevo), Microsoft Graph or local Outlook.</summary>
    public EmailProvider Provider {
        get => _provider;
        set { _provider = value; UpdateStatus(); }
    }

    /// <summary>Same as <see cref="Provider"/> expressed by <see cref="MailClientType"/>.</summary>
    public MailClientType ClientType {
        // Every provider other than Graph and Outlook maps to Smtp, in both directions.
        get => _provider switch {
            EmailProvider.Graph => MailClientType.Graph,
            EmailProvider.Outlook => MailClientType.Outlook,
            _ => MailClientType.Smtp
        };
        set => Provider = value switch {
            MailClientType.Graph => EmailProvider.Graph,
            MailClientType.Outlook => EmailProvider.Outlook,
            _ => EmailProvider.SMTP
        };
    }

    public SendMode SendMode { get; set; }

    /// <summary>Field the cursor lands in once the body has been put in.</summary>
    public ComposeStartFocus StartFocus { get; set; }

    /// <summary>Client used for sending and drafts — normally injected through DI by the host.</summary>
    public IMailClient? MailClient { get; set; }

    /// <summary>True once the message has actually been sent.</summary>
    public bool EmailSent { get; private set; }

    /// <summary>Shows a success message after sending; the host can manage its own success handling.</summary>
    public bool ShowSuccessMessage { get; set; }

    /// <summary>Suggestions for contact search: called with the typed text, results are shown together with those from the personal address book.</summary>
    public Func<string, IEnumerable<EmailContact>>? ContactSuggestions {
        set => _contactSuggestions = value;
    }

    /// <summary>Provides the available email templates for the ribbon gallery.</summary>
    public Func<IEnumerable<MailTemplateInfo>>? TemplateProvider { get; set; }

    /// <summary>Loads a template of the embedding host by its Id (ribbon gallery); returns null when the template is unknown.</summary>
    public Func<string, EmailMessage?>? TemplateLoader { get; set; }

    /// <summary>Provides the signature catalogue for the ribbon gallery.</summary>
    public Func<IEnumerable<MailSignature>>? SignatureProvider { get; set; }

    /// <summary>Provides the quick parts for the ribbon Quick Parts gallery.</summary>
    public Func<IEnumerable<MailSnippet>>? SnippetProvider { get; set; }

    /// <summary>Saves the current selection as a new quick part.</summary>
    public Func<string, string, Task>? SnippetSaver { get; set; }

    /// <summary>Opens the host's quick part editor.</summary>
    public Func<IWin32Window, Task>? SnippetManager { get; set; }

    /// <summary>Opens the host's template editor (Word document with personal code fields, manage or create a template).</summary>
    public Action<IWin32Window>? TemplateManager { get; set; }

    /// <summary>Opens the host's signature editor.</summary>
    public Func<IWin32Window, Task>? SignatureManager { get; set; }

    /// <summary>Inserts the HTML into the message at the cursor position (meeting suggestion, calendar entry).</summary>
    public Task InsertHtmlAsync(string html) => editor.InsertHtmlAsync(html);
    /// <summary>Transforms a citation like "Max Mustermann (2000-01-01):" into the text that is inserted as quote.</summary>
    public Func<string, string>? QuoteFormatter { get; set; }

    /// <summary>Provides stored answers for an inserted question (style/citation suggestions when inserting questions).</summary>
    public Func<string, Task<IReadOnlyList<MailCitationSuggestion>>>? CitationSuggestionProvider { get; set; }
    #endregion

    /// <summary>Inserts a quote from the message bar into the new mail — optional citation suggestions pop up afterwards.</summary>
    public async Task InsertQuoteAsync(string? text) {
        if (QuoteFormatter == null || string.IsNullOrWhiteSpace(text)) return;
        // Quotes wait until the body has been put in; otherwise the later body load could
        // overwrite the inserted quote.
        await _bodyReady.Task;
        // The window may have been closed while waiting for the body.
        if (IsDisposed) return;
        string quote = QuoteFormatter(text);
        // A formatter result of "" means nothing is inserted and no suggestions are offered.
        if (quote.Length == 0) return;
        Point? location = await editor.InsertQuoteAsync(quote, false);
        MarkDirty();
        lblStatus.Text = L.T("Zitat eingefügt – Ihre Antwort darunter schreiben.");
        await ShowCitationSuggestionsAsync(text, location);
    }

    private async void editor_QuoteSelectionRequested(object? sender, EventArgs e) {
        if (QuoteFormatter == null) return;
        string selection = await editor.GetSelectionTextAsync();
        string quote = QuoteFormatter(selection);
        if (quote.Length == 0) return;
        Point? location = await editor.InsertQuoteAsync(quote, true);
        MarkDirty();
        lblStatus.Text = L.T("Zitat eingefügt – Ihre Antwort darunter schreiben.");
        await ShowCitationSuggestionsAsync(selection, location);
    }

    private async void editor_CitationSuggestionsRequested(object? sender, EventArgs e) {
        (string question, Point? location) = await editor.GetQuoteAtCaretAsync();
        // A caret that is not under a quote yields blank text, which is reported in the status bar
        // instead of showing a menu.
        if (question.Trim().Length == 0) {
            lblStatus.Text = L.T("Die Einfügemarke steht unter keinem Zitat.");
            return;
        }
        if (!await ShowCitationSuggestionsAsync(question, location))
            lblStatus.Text = L.T("Zu diesem Zitat gibt es noch keine passende Antwort.");
    }

    /// <summary>Shows stored answers below the given quote — writing an answer directly continues below the quote.</summary>
    private async Task<bool> ShowCitationSuggestionsAsync(string question, Point? location) {
        if (CitationSuggestionProvider == null) return false;
        IReadOnlyList<MailCitationSuggestion> suggestions;
        // Any provider exception counts as "no suggestions". The caller then shows its own status
        // text instead of an error.
        try { suggestions = await CitationSuggestionProvider(question); } catch (Exception) { return false; }
        // The window may have closed while the provider ran, so a disposed form shows no menu.
        if (suggestions.Count == 0 || IsDisposed) return false;
        ctxCitations.Items.Clear();
        ctxCitations.Items.Add(new ToolStripMenuItem(WelnoTix.Localization.L.T("Passende Antworten:")) { Enabled = false });
        foreach (MailCitationSuggestion suggestion in suggestions) {
            // The HTML is copied into a local so each menu item's handler inserts its own
            // suggestion.
            string html = suggestion.Html;
            // ToolStrip treats "&" as a mnemonic prefix, so it is doubled to show a literal
            // ampersand.
            ToolStripMenuItem item = new(suggestion.MenuText.Replace("&", "&&"), null, async (_, _) => {
                await editor.InsertHtmlAsync(html);
                MarkDirty();
                lblStatus.Text = WelnoTix.Localization.L.T("Antwort eingefügt.");
            });
            if (!string.IsNullOrEmpty(suggestion.ToolTip)) item.ToolTipText = suggestion.ToolTip;
            ctxCitations.Items.Add(item);
        }
        ctxCitations.Items.Add(new ToolStripSeparator());
        // This no-op entry only gives a visible way to dismiss the menu; its click still closes it
        // with ItemClicked and refocuses the editor.
        ctxCitations.Items.Add(new ToolStripMenuItem(WelnoTix.Localization.L.T("Selbst antworten (Esc)"), null, (_, _) => { }));
        Point at = location ?? new Point(24, 24);
        // The menu is clamped into the editor: X is at least 0, and Y is the quote's Y plus 4,
        // kept between 0 and Height minus 40. For example, with Height 300 and a quote at Y 290,
        // 294 becomes 260. With no location the menu opens at (24, 28).
        ctxCitations.Show(editor, new Point(Math.Max(0, at.X), Math.Min(Math.Max(0, at.Y + 4), Math.Max(0, editor.Height - 40))));
        (ctxCitations.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Enabled))?.Select();
        return true;
    }

    private void ctxCitations_Closed(object? sender, ToolStripDropDownClosedEventArgs e) {
        // Focus goes back to the editor only after an item click or a keyboard close (Esc). A
        // click elsewhere keeps focus where the user put it.
        if (e.CloseReason is ToolStripDropDownCloseReason.ItemClicked or ToolStripDropDownCloseReason.Keyboard)
            editor.FocusEditor();
    }

    /// <summary>Default signature for new messages — e.g. contact data. Placeholders like <c>{firstname}</c> are filled from the sender's address;
    /// HTML (for instance a business card with a logo) is used as is. Alternatively set <see cref="DefaultSignatureProvider"/> for async data.</summary>
    public string DefaultSignatureHtml { get; set; }

    /// <summary>Async default signature — receives the sender and the recipients and returns the signature HTML (e.g.
    /// filled from an enterprise directory or a contact server). Takes precedence over <see cref="DefaultSignatureHtml"/>;
    /// the signature is only inserted when the body is still empty.</summary>
    public Func<EmailContact, IReadOnlyList<EmailContact>, Task<string>> DefaultSignatureProvider { get; set; }

    /// <summary>Remembered font for a sender address — without one every new mail starts with Calibri.</summary>
    public Func<EmailContact, MailBaseFont> SenderFontProvider { get; set; }

    /// <summary>Persists the sender's font preference — invoked when the user changes the font with a known sender address.</summary>
    public Func<EmailContact, MailBaseFont, Task> SenderFontSaver { get; set; }

    /// <summary>Provides the remembered salutation for a recipient — when set, every new mail inserts it as plain text before the cursor (last line).</summary>
    public Func<EmailContact, Task<MailGreeting>> GreetingProvider { get; set; }

    #region Sender suggestion

    /// <summary>Picks the sender address from the addresses — called when opening a new mail and whenever the recipients change; returning null changes nothing.</summary>
    public Func<IReadOnlyList<EmailContact>, Task<EmailContact>> SenderSuggestionProvider { get; set; }

    /// <summary>Enables sender suggestion already when opening a new mail (legacy behavior): without recipients the addresses have to be suggested.</summary>
    [DefaultValue(false)] public bool SuggestSenderOnOpen { get; set; }

    /// <summary>Remembers the sender chosen for a set of addresses (parameters: owner, send-as field, sender, all addresses). The list selection requires confirmation.</summary>
    public Func<IWin32Window, Control, EmailContact, IReadOnlyList<EmailContact>, Task> SenderMemoryHandler { get; set; }
    #endregion

    /// <summary>Saves the greeting remembered for a recipient.</summary>
    public Func<EmailContact, string, Task> GreetingSaver { get; set; }

    /// <summary>Opens the host's editor for a greeting — HTML with placeholders like <c>{firstname}</c>, an empty result removes the remembered greeting.</summary>
    public Func<IWin32Window, EmailContact, string, Task<string>> GreetingEditor { get; set; }

    #region Contact picking

    /// <summary>Opens the host's contact picker (name, region, department, role) and returns the chosen recipients.</summary>
    public Func<IWin32Window, string, IReadOnlyList<EmailContact>> RecipientPicker { get; set; }

    /// <summary>Opens the meeting suggestion dialog.</summary>
    public Func<IWin32Window, Task<string>> MeetingSuggestionProvider { get; set; }

    /// <summary>Opens the Outlook data item picker (contact or appointment) — returns the item as HTML entry, or null when canceled.</summary>
    public Func<IWin32Window, string, Task<OutlookItemResult>> OutlookItemProvider { get; set; }

    /// <summary>Opens the host's OLE object picker (real folder, Outlook database) — returns the HTML representation, or null when no object is chosen.</summary>
    public Func<IWin32Window, string, Task<string>> InsertObjectProvider { get; set; }
    #endregion

    public event EventHandler<MailSendingEventArgs> Sending;
    public event EventHandler<EmailMessage> Sent;

    /// <summary>Saves the current message as a draft — the host can hand it to <c>IMailClient.SaveDraftAsync</c>.</summary>
    public Func<EmailMessage, Task> DraftSaver { get; set; }

    #region Accelerators — the editor handles these keys itself

    /// <summary>Shortcut for sending — the window holds focus in the HTML editor when hosted, so it mirrors the send button and the "Enter" mode.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys SendKey {
        get => editor.SendKey;
        set => editor.SendKey = value;
    }

    /// <summary>Alternative shortcut for sending.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys SendKeyAlt {
        get => editor.SendKeyAlt;
        set => editor.SendKeyAlt = value;
    }

    /// <summary>Shortcut for the address book in message headers.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Keys AddressBookKey { get; set; }
    #endregion

    #region Ribbon & Recipients API

    /// <summary>Replaces the "To" recipients — the right host for "Write new message to…".</summary>
    public void SetTo(IEnumerable<EmailContact> contacts) => boxTo.SetRecipients(contacts);
    public IReadOnlyList<EmailContact> ToRecipients => boxTo.Recipients;
    public void FocusTo() => boxTo.Focus();

    public void SetCc(IEnumerable<EmailContact> contacts) {
        boxCc.SetRecipients(contacts);
        // The Cc field is only revealed when recipients exist; an empty list never hides it.
        if (boxCc.Recipients.Count > 0) ShowCcBcc(true, null, true);
    }

    public void SetBcc(IEnumerable<EmailContact> contacts) {
        boxBcc.SetRecipients(contacts);
        if (boxBcc.Recipients.Count > 0) ShowCcBcc(null, true, true);
    }

    public void AddAttachment(string path) => attachments.AddFile(path);
    public void AddAttachment(EmailAttachment attachment) => attachments.Add(attachment);

    /// <summary>Adds plain text or HTML as the message body.</summary>
    public void SetBody(string body) {
        string html = HtmlText.LooksLikeHtml(body) ? body : HtmlText.FromPlainText(body);
        // The body load is not awaited; callers that need the body in place wait on the ready
        // signal (see InsertQuoteAsync).
        _ = SetBodyCoreAsync(html);
    }

    /// <summary>HTML content of the body.</summary>
    public Task<string> GetBodyHtmlAsync() => editor.GetHtmlAsync();

    /// <summary>Loads stored message content — writing a reply, forwarding, editing drafts or templates.</summary>
    public void LoadMessage(EmailMessage message) {
        if (message == null) throw new ArgumentNullException(nameof(message));
        // A message without a sender address keeps the current sender. Otherwise the From setter
        // marks the sender as set by the host.
        if (!string.IsNullOrWhiteSpace(message.From?.Email)) From = message.From;
        boxTo.SetRecipients(message.To);
        boxCc.SetRecipients(message.Cc);
        boxBcc.SetRecipients(message.Bcc);
        // An empty Cc or Bcc passes null, not false, so loading only reveals fields and does not
        // hide ones already shown.
        ShowCcBcc(message.Cc?.Count > 0 ? true : null, message.Bcc?.Count > 0 ? true : null, true);
        txtSubject.Text = message.Subject ?? string.Empty;
        Priority = message.Priority;
        _replyTo = message.ReplyTo;
        _requestReadReceipt = message.RequestReadReceipt;
        _requestDeliveryReceipt = message.RequestDeliveryReceipt;
        SendMode = message.SendMode;
        _templateId = message.TemplateId;
        UpdateRibbonState();
        // Existing attachments are dropped before the message's own are added, so loading replaces
        // rather than merges.
        attachments.ClearAttachments();
        foreach (EmailAttachment attachment in message.Attachments ?? [])
            attachments.Add(attachment);
        string html = HtmlText.LooksLikeHtml(message.Body)
            ? HtmlText.EmbedInlineImages(message.Body, message.Attachments)
            : HtmlText.FromPlainText(message.Body);
        _ = SetBodyCoreAsync(html);
        // The form is marked clean after loading, so loaded content is not treated as the user's
        // own edit.
        _dirty = false;
    }

    /// <summary>Collects recipients, subject, body and attachments into an email message.</summary>
    public async Task<EmailMessage> BuildMessageAsync() {
        // Recipients are committed first so addresses still being typed are included in To, Cc and
        // Bcc below.
        CommitRecipients();
        List<EmailAttachment> inlineImages = [];
        string body;
        if (editor.PlainTextMode)
            body = await editor.GetPlainTextAsync();
        else {
            string html = await editor.GetMailHtmlAsync(MaxImageWidth);
            // Embedded images are pulled out of the HTML into attachments, and the body is wrapped
            // with the chosen base font.
            body = HtmlText.HarvestInlineImages(WrapDocument(html, _baseFont), out inlineImages);
        }
        return new EmailMessage {
            From = From,
            To = [.. boxTo.Recipients],
            Cc = [.. boxCc.Recipients],
            Bcc = [.. boxBcc.Recipients],
            Subject = Subject,
            Body = body,
            Priority = _priority,
            ReplyTo = _replyTo,
            RequestReadReceipt = _requestReadReceipt,
            RequestDeliveryReceipt = _requestDeliveryReceipt,
            SendMode = SendMode,
            TemplateId = _templateId,
            Attachments = [.. attachments.Attachments.Where(a => !a.IsInline), .. inlineImages],
        };
    }

    /// <summary>Removes attachments and recipients that came only from a template — user's own recipients and attachments stay.</summary>
    private void RemoveTemplateExtras() {
        // Only what the previous template added is removed, so switching templates never
        // accumulates its Cc, Bcc or attachments while the user's own entries stay.
        foreach (EmailAttachment a in _templateAttachments) attachments.Remove(a);
        _templateAttachments.Clear();
        foreach (string email in _templateCc) boxCc.RemoveRecipient(email);
        _templateCc.Clear();
        foreach (string email in _templateBcc) boxBcc.RemoveRecipient(email);
        _templateBcc.Clear();
        _missingTemplateAttachments = [];
    }

    /// <summary>Adds recipients from a list unless the address input already contains them.</summary>
    private static void AddTemplateRecipients(RecipientBox box, IEnumerable<EmailContact> contacts, List<string> added) {
        foreach (EmailContact contact in contacts ?? []) {
            string email = contact.Email?.Trim();
            // Addresses are compared trimmed and case-insensitively. An address already present is
            // not recorded, so removing template extras later leaves the user's own entry in
            // place.
            if (string.IsNullOrEmpty(email) || box.Recipients.Any(r => string.Equals(r.Email, email, StringComparison.OrdinalIgnoreCase)))
                continue;
            box.AddRecipient(contact);
            added.Add(email);
        }
    }

    /// <summary>Called by the ribbon gallery — the loader of the host provides the template.</summary>
    public void LoadTemplate(string templateId) {
        try {
            EmailMessage template;
            List<string> missingAttachments = [];
            // A host loader takes precedence; without one the template is read from the mail
            // database when available, otherwise by Id alone.
            if (TemplateLoader != null)
                template = TemplateLoader(templateId);
            else {
                template = new EmailMessage();
                MailDbContext db = MailDb;
                if (db != null)
                    template.FromTemplate(db, templateId, ref missingAttachments);
                else
                    template.FromTemplate(templateId, ref missingAttachments);
            }
            // A loader that returns null means an unknown template; the user is told and the
            // window is left unchanged.
            if (template == null) {
                MessageBox.Show(this, L.T("Die Vorlage '{0}' wurde nicht gefunden.", templateId), L.T("Vorlage"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!string.IsNullOrEmpty(template.Subject))
                txtSubject.Text = template.Subject;  // template subject keeps the typed one when the template has none
            if (!string.IsNullOrWhiteSpace(template.From?.Email))
                SelectTemplateSender(template.From);
            // When the template carries no Id of its own, the requested Id is kept so the sent
            // message can still refer to it.
            _templateId = string.IsNullOrWhiteSpace(template.TemplateId) ? templateId : template.TemplateId;
            SetTemplateBodyAsync(HtmlText.EmbedInlineImages(template.Body, template.Attachments));
            // This must run before the new template's attachments and recipients are added below,
            // or they would be removed again at once.
            RemoveTemplateExtras();
            foreach (EmailAttachment attachment in template.Attachments ?? []) {
                // Inline images are already embedded in the body above and are not listed as
                // attachments.
                if (attachment.IsInline) continue;
                attachments.Add(attachment);
                _templateAttachments.Add(attachment);
            }
            AddTemplateRecipients(boxCc, template.Cc, _templateCc);
            AddTemplateRecipients(boxBcc, template.Bcc, _templateBcc);
            ShowCcBcc(boxCc.Recipients.Count > 0 ? true : null, boxBcc.Recipients.Count > 0 ? true : null, false);
            // The missing files are kept for later checks; the status line shows only their file
            // names.
            _missingTemplateAttachments = missingAttachments;
            if (missingAttachments.Count > 0)
                lblStatus.Text = L.T("Anhang der Vorlage fehlt: {0}", string.Join(", ", missingAttachments.Select(Path.GetFileName)));
        } catch (Exception editorEx) {
            _logger?.LogWarning(editorEx, "Vorlage {TemplateId} konnte nicht geladen werden", templateId);
            MessageBox.Show(this, L.T("Die Vorlage konnte nicht geladen werden:{0}{1}", Environment.NewLine, editorEx.Message), L.T("Vorlage"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    #endregion
}
