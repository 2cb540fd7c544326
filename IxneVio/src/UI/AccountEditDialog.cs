/*
 * Edits the settings of one MailAccount in a tabbed Windows Forms dialog. The account constructor
 * chains to the parameterless one, so controls exist and are localized before the account and
 * new-account flag are stored. Each async loader reads folders or signatures from the session's
 * item service, awaits them, then checks IsDisposed before filling combo boxes, because the dialog
 * may have closed meanwhile. The compose-font picker keeps its choice in _composeFont and rebuilds
 * a preview font. The security combo handlers suggest standard ports unless _loading is set.
 */
using System.ComponentModel;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Bearbeitet die Einstellungen eines Kontos. IMAP-/SMTP-Konten erhalten einen eigenen
/// Tab für die Server-Einstellungen, Microsoft-365-Konten einen Anmelde-Tab.
/// </summary>
public partial class AccountEditDialog : Form
{
    /// <summary>
    /// Assigned only by the account constructor, so it stays null after the parameterless one; the
    /// Is… properties and the loaders check for null for this reason.
    /// </summary>
    private readonly MailAccount _account;
    private readonly bool _isNew;
    /// <summary>
    /// While true, both security-change handlers return early, so filling the controls does not
    /// overwrite a stored port with a default.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set from the loaded calendar count and mirrors whether the default-calendar field is shown.
    /// </summary>
    private bool _calendarChoice;
    /// <summary>
    /// Set from the loaded contact-folder count and mirrors whether the default-contacts field is
    /// shown.
    /// </summary>
    private bool _contactChoice;
    private CancellationTokenSource? _cts;
    private CancellationTokenSource? _googleCts;
    private CancellationTokenSource? _harborCts;
    private CancellationTokenSource? _discoverCts;
    private string _googleLoginClientId = string.Empty;
    /// <summary>
    /// Null means the account uses the default compose font; the reset button sets it back to null.
    /// </summary>
    private MailBaseFont? _composeFont;
    /// <summary>
    /// Owned by the dialog: ShowComposeFont replaces it and disposes the previous instance.
    /// </summary>
    private Font? _sampleFont;

    private IContainer? components;
    private TabControl tabs;
    private TabPage tabGeneral;
    private TabPage tabServer;
    private TabPage tabDav;
    private CheckBox chkDav;
    private Label lblDavHint;
    private Label lblDavUrl;
    private TextBox txtDavUrl;
    private Button btnDavDetect;
    private Label lblDavStatus;
    private TabPage tabM365;
    private TabPage tabGoogle;
    private TabPage tabAdvanced;
    private Label lblAccountName;
    private TextBox txtAccountName;
    private Label lblSenderName;
    private TextBox txtSenderName;
    private Label lblEmail;
    private TextBox txtEmail;
    private Label lblReplyTo;
    private TextBox txtReplyTo;
    private Label lblAliases;
    private TextBox txtAliases;
    private GroupBox grpSignatures;
    private Label lblSigNew;
    private ComboBox cboSigNew;
    private Label lblSigReply;
    private ComboBox cboSigReply;
    private Label lblComposeFont;
    private Label lblComposeFontSample;
    private Button btnComposeFont;
    private Button btnComposeFontReset;
    private Label lblComposeLineHeight;
    private ComboBox cboComposeLineHeight;
    private Label lblDefaultCalendar;
    private ComboBox cboDefaultCalendar;
    private Label lblDefaultContacts;
    private ComboBox cboDefaultContacts;
    private CheckBox chkEnabled;
    private CheckBox chkShowAlias;
    private Label lblGeneralHint;
    private GroupBox grpIncoming;
    private Label lblInHost;
    private TextBox txtInHost;
    private Label lblInPort;
    private NumericUpDown numInPort;
    private Label lblInSecurity;
    private ComboBox cboInSecurity;
    private Button btnAutoDetect;
    private Label lblUser;
    private TextBox txtUser;
    private Label lblPassword;
    private TextBox txtPassword;
    private Label lblPasswordHint;
    private Label lblHarborStatus;
    private Button btnHarborLogin;
    private Button btnHarborLogout;
    private GroupBox grpOutgoing;
    private Label lblOutHost;
    private TextBox txtOutHost;
    private Label lblOutPort;
    private NumericUpDown numOutPort;
    private Label lblOutSecurity;
    private ComboBox cboOutSecurity;
    private CheckBox chkSmtpAuth;
    private CheckBox chkSmtpSame;
    private Label lblSmtpUser;
    private TextBox txtSmtpUser;
    private Label lblSmtpPassword;
    private TextBox txtSmtpPassword;
    private Label lblSmtpPasswordHint;
    private Label lblM365Info;
    private Label lblTenant;
    private TextBox txtTenant;
    private Label lblClientId;
    private TextBox txtClientId;
    private Label lblClientIdHint;
    private Button btnLogin;
    private Label lblLoginStatus;
    private LinkLabel lnkEntraHelp;
    private LinkLabel lnkConsentWhy;
    private Label lblGoogleInfo;
    private Button btnGoogleLogin;
    private Label lblGoogleStatus;
    private Button btnGoogleLogout;
    private GroupBox grpGoogleApp;
    private Label lblGoogleClientId;
    private TextBox txtGoogleClientId;
    private Label lblGoogleSecret;
    private TextBox txtGoogleSecret;
    private Label lblGoogleClientHint;
    private LinkLabel lnkGoogleHelp;
    private CheckBox chkGoogleMail;
    private Label lblGoogleMailHint;
    private Button btnAdminConsent;
    private Label lblConsentHint;
    private GroupBox grpCustomApp;
    private Label lblShared;
    private TextBox txtShared;
    private Label lblSharedHint;
    private Label lblSharedFound;
    private Button btnDiscoverNow;
    private Label lblInterval;
    private NumericUpDown numInterval;
    private CheckBox chkRemoveFromServer;
    private NumericUpDown numRemoveDays;
    private Label lblRemoveDays;
    private Label lblIntervalUnit;
    private Label lblOffline;
    private ComboBox cboOffline;
    private Label lblOfflineHint;
    private CheckBox chkLeaveOnServer;
    private CheckBox chkSaveSent;
    private CheckBox chkIdle;
    private CheckBox chkSyncJunk;
    private Label lblQuickPoll;
    private ComboBox cboQuickPoll;
    private Label lblQuickPollHint;
    private CheckBox chkAcceptAll;
    private Label lblAcceptAllHint;
    private Button btnTest;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string SuggestedDavUrl { get; set; } = string.Empty;

    /// <summary>
    /// InitializeComponent must run first, because Localizer.Apply can only translate controls that
    /// already exist.
    /// </summary>
    public AccountEditDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    /// <summary>
    /// Chaining to this() builds the controls before the account fields are set.
    /// </summary>
    public AccountEditDialog(MailAccount account, bool isNew) : this()
    {
        _account = account;
        _isNew = isNew;
    }

    /// <summary>Die geänderten Konto-Einstellungen.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public MailAccount Account => _account;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public MailAccount? DavAccount { get; private set; }

    /// <summary>
    /// The null-conditional access makes each of these kind checks return false when no account is
    /// set.
    /// </summary>
    private bool IsM365 => _account?.Kind == AccountKind.Microsoft365;
    private bool IsDav => _account?.Kind == AccountKind.CalDav;
    private bool IsEas => _account?.Kind == AccountKind.ExchangeActiveSync;
    private bool IsEws => _account?.Kind == AccountKind.ExchangeEws;
    private bool IsMapi => _account?.Kind == AccountKind.ExchangeMapiHttp;
    private bool IsJmap => _account?.Kind == AccountKind.Jmap;

    /// <summary>
    /// Prüft per Hintergrundaufruf, ob die Zugriffe auf Gruppen und geteilte Kontakte bereits erteilt
    /// sind. Scheitert das, zeigt der Dialog die Option, sie auf diesem Postfach zu erteilen.
    /// </summary>
    private async Task UpdateConsentAsync()
    {
        var app = IxneVioAppContext.Current;
        // Without an account or app context, the method returns and leaves the consent controls as
        // they are.
        if (_account == null || app == null) return;
        bool granted = false;
        // Tokens are only requested for an account that has a login that has not expired;
        // otherwise granted stays false and the consent option is shown.
        if (!string.IsNullOrEmpty(_account.MsalAccountId) && !_account.NeedsLogin)
        {
            try
            {
                // One 30-second timeout covers both token requests together, not each request on
                // its own.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                // The && stops early, so the shared-contact token is only requested once a group
                // token came back non-null. Any exception, including a timeout cancellation, is
                // swallowed and leaves granted false.
                granted = await GraphAuth.TryGetGroupTokenAsync(_account, app.Settings, cts.Token) != null
                          && await GraphAuth.TryGetSharedContactTokenAsync(_account, app.Settings, cts.Token) != null;
            }
            catch (Exception) { }
        }
        // The await may finish after the form was closed, and setting properties on disposed
        // controls would fail.
        if (IsDisposed) return;
        lblConsentHint.Visible = lnkConsentWhy.Visible = btnAdminConsent.Visible = !granted;
    }

    /// <summary>Lädt die Kalender des Kontos (im Hintergrund) und setzt das Auswahlfeld.</summary>
    private async Task LoadCalendarsAsync()
    {
        var session = IxneVioAppContext.Current?.Session;
        List<FolderItem> calendars = [];
        try
        {
            // New accounts skip the query, so the list stays empty and only the main-calendar
            // entry is added.
            if (session != null && _account != null && !_isNew)
            {
                var all = await session.Items.GetFoldersAsync(FolderKind.Calendar);
                // Read-only calendars are dropped. Calendars with an empty Mailbox sort first (key
                // 0), then those with a Mailbox, each group ordered by name. Example: own "Work"
                // and a shared mailbox's "Team" give Work, then Team.
                calendars = all.Where(f => f.AccountId == _account.Id && !f.ReadOnly)
                    .OrderBy(f => f.Mailbox.Length > 0 ? 1 : 0).ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
            }
        }
        catch (Exception ex)
        {
            // After an error the method still goes on with the empty list, so the combo box gets
            // its main entry.
            Program.ShowError(L.T("Kalender laden"), ex);
        }
        if (IsDisposed || _account == null) return;
        var main = ItemService.MainCalendar(calendars);
        cboDefaultCalendar.Items.Clear();
        // The empty-string value stands for the main calendar rather than a folder id.
        cboDefaultCalendar.Items.Add(new ComboEntry<string>(main != null ? $"Hauptkalender ({main.Name})" : L.T("Hauptkalender"), string.Empty));
        // Reference comparison keeps the main calendar from appearing a second time under its own
        // name.
        foreach (var f in calendars.Where(f => !ReferenceEquals(f, main)))
            cboDefaultCalendar.Items.Add(new ComboEntry<string>(f.Name, f.Id));
        DialogHelper.SelectValue(cboDefaultCalendar, _account.DefaultCalendarId);
        // With zero or one calendar there is nothing to choose, so label and combo box stay
        // hidden.
        _calendarChoice = calendars.Count > 1;
        lblDefaultCalendar.Visible = cboDefaultCalendar.Visible = _calendarChoice;
    }

    /// <summary>
    /// Lädt die Kontaktordner des Kontos (im Hintergrund) und setzt die Auswahl.
    /// </summary>
    private async Task LoadContactFoldersAsync()
    {
        var session = IxneVioAppContext.Current?.Session;
        List<FolderItem> folders = [];
        try
        {
            if (session != null && _account != null && !_isNew)
            {
                var all = await session.Items.GetFoldersAsync(FolderKind.Contacts);
                // Own folders come first, then shared ones grouped by Mailbox (ordinal,
                // case-insensitive). Within each group a folder whose RemoteId is "default" leads,
                // and the rest follow by name.
                folders = all.Where(f => f.AccountId == _account.Id && !f.ReadOnly)
                    .OrderBy(f => f.Mailbox.Length > 0 ? 1 : 0).ThenBy(f => f.Mailbox, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(f => f.RemoteId == "default" ? 0 : 1)
                    .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
            }
        }
        catch (Exception ex)
        {
            // As with calendars, a failure is reported and the combo box is still filled with the
            // main entry.
            Program.ShowError(L.T("Kontaktordner laden"), ex);
        }
        if (IsDisposed || _account == null) return;
        var main = ItemService.MainContactFolder(folders);
        cboDefaultContacts.Items.Clear();
        // The empty-string value again means the main folder, not a specific folder id.
        cboDefaultContacts.Items.Add(new ComboEntry<string>(
            main != null ? L.T("Eigene Kontakte ({0})", main.Name) : L.T("Eigene Kontakte"), string.Empty));
        foreach (var f in folders.Where(f => !ReferenceEquals(f, main)))
            cboDefaultContacts.Items.Add(new ComboEntry<string>(f.Name, f.Id));
        DialogHelper.SelectValue(cboDefaultContacts, _account.DefaultContactFolderId);
        // Unlike the calendar field, this one is shown as soon as one folder exists. Example: one
        // folder shows it disabled, none hides it, two or more make it selectable.
        _contactChoice = folders.Count > 0;
        lblDefaultContacts.Visible = cboDefaultContacts.Visible = _contactChoice;
        cboDefaultContacts.Enabled = folders.Count > 1; // mit nur einem Eintrag gibt es nichts zu wählen
    }

    /// <summary>Lädt die Signaturen (im Hintergrund) und setzt die Auswahlfelder.</summary>
    private async Task LoadSignaturesAsync()
    {
        var session = IxneVioAppContext.Current?.Session;
        // The "(keine)" entry with an empty id always comes first, even when no session exists or
        // loading fails.
        var entries = new List<ComboEntry<string>> { new("(keine)", string.Empty) };
        try
        {
            if (session != null)
            {
                var sigs = await session.Items.GetSignaturesAsync();
                entries.AddRange(sigs.Select(s => new ComboEntry<string>(s.Name, s.Id)));
            }
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Signaturen laden"), ex);
        }
        if (IsDisposed || _account == null) return;
        // Both combo boxes get the same entry objects, so new-message and reply signatures offer
        // identical choices.
        foreach (var box in new[] { cboSigNew, cboSigReply })
        {
            box.Items.Clear();
            // Cast<object> is needed because Items.AddRange takes an object array.
            box.Items.AddRange(entries.Cast<object>().ToArray());
        }
        DialogHelper.SelectValue(cboSigNew, _account.SignatureIdNew);
        DialogHelper.SelectValue(cboSigReply, _account.SignatureIdReply);
    }

    private void ShowComposeFont()
    {
        // Without a custom font, the default is described and previewed, and "(Standard)" is added
        // to the text.
        var font = _composeFont ?? MailBaseFont.Default;
        var text = $"{font.Family}, {font.SizeText} pt";
        if (font.Bold) text += ", fett";
        if (font.Italic) text += ", kursiv";
        if (font.Underline) text += ", unterstrichen";
        lblComposeFontSample.Text = _composeFont == null ? text + " (Standard)" : text;
        // The old font is kept and disposed only after the label holds the new one, so the label
        // never points at a disposed font.
        var old = _sampleFont;
        using (var source = font.ToFont())
            _sampleFont = new Font(source.FontFamily, Math.Min(source.SizeInPoints, 11), source.Style, GraphicsUnit.Point);
        lblComposeFontSample.Font = _sampleFont;
        old?.Dispose();
        lblComposeFontSample.ForeColor = font.ToColor();
        // Reset only makes sense while a custom font is set.
        btnComposeFontReset.Enabled = _composeFont != null;
    }

    private void btnComposeFont_Click(object? sender, EventArgs e)
    {
        var font = _composeFont ?? MailBaseFont.Default;
        using var dialog = new FontDialog();
        // The font built from the current setting is used to seed the dialog and is disposed when
        // the method ends.
        using var current = font.ToFont();
        dialog.ShowColor = true;
        dialog.ShowEffects = true;
        dialog.FontMustExist = true;
        dialog.AllowVerticalFonts = false;
        // Sizes are limited to 6–72 pt in the picker.
        dialog.MinSize = 6;
        dialog.MaxSize = 72;
        dialog.Font = current;
        dialog.Color = font.ToColor();
        // Cancelling keeps the previous choice and does not refresh the preview.
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // Font and color are stored together, because ShowColor lets the user pick a text color as
        // well.
        _composeFont = MailBaseFont.FromFont(dialog.Font, dialog.Color);
        ShowComposeFont();
    }

    private void btnComposeFontReset_Click(object? sender, EventArgs e)
    {
        _composeFont = null;
        ShowComposeFont();
    }

    private void UpdateSmtpEnabled()
    {
        // "Same credentials" only matters when SMTP authentication is on.
        chkSmtpSame.Enabled = chkSmtpAuth.Checked;
        // The separate SMTP credential fields are enabled only when authentication is on and
        // "same" is off. Example: auth on and same off enables them; auth off, or same on,
        // disables them.
        var fields = chkSmtpAuth.Checked && !chkSmtpSame.Checked;
        lblSmtpUser.Enabled = txtSmtpUser.Enabled = lblSmtpPassword.Enabled =
            txtSmtpPassword.Enabled = lblSmtpPasswordHint.Enabled = fields;
    }

    private void UpdateLoginStatus(string? error)
    {
        if (_account == null) return;
        // An explicit error takes precedence over the account state and is shown unchanged.
        if (error != null)
        {
            lblLoginStatus.ForeColor = Theme.Danger;
            lblLoginStatus.Text = error;
            return;
        }
        // Checks run in order: no MSAL account id, then an expired login, then success.
        if (string.IsNullOrEmpty(_account.MsalAccountId))
        {
            lblLoginStatus.ForeColor = Theme.Danger;
            lblLoginStatus.Text = L.T("Nicht angemeldet – bitte „Anmelden…“ wählen.");
            return;
        }
        if (_account.NeedsLogin)
        {
            lblLoginStatus.ForeColor = Theme.Danger;
            lblLoginStatus.Text = L.T("Die Anmeldung ist abgelaufen – bitte erneut anmelden.");
            return;
        }
        lblLoginStatus.ForeColor = Theme.Accent;
        // Without an email address, a plain "Angemeldet." is shown instead of the formatted text.
        lblLoginStatus.Text = string.IsNullOrWhiteSpace(_account.EmailAddress)
            ? "Angemeldet."
            : L.T("Angemeldet als {0}.", _account.EmailAddress);
    }

    private void cboInSecurity_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // Skipping while loading keeps the stored port.
        if (_loading || _account == null) return;
        // Math.Max maps "no selection" (index -1) to 0 before the cast to ConnectionSecurity.
        var security = (ConnectionSecurity)Math.Max(0, cboInSecurity.SelectedIndex);
        // POP3 gets 995 for SSL/TLS and 110 for STARTTLS or none; every other kind gets 993 or
        // 143. Any other security value yields null. Example: POP3 with STARTTLS sets 110.
        int? port = _account.Kind == AccountKind.Pop3
            ? security == ConnectionSecurity.SslTls ? 995
              : security is ConnectionSecurity.StartTls or ConnectionSecurity.None ? 110 : (int?)null
            : security == ConnectionSecurity.SslTls ? 993
              : security is ConnectionSecurity.StartTls or ConnectionSecurity.None ? 143 : null;
        // With a null suggestion, the port field keeps its current value.
        if (port is int p) numInPort.Value = p;
    }

    private void cboOutSecurity_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // No account check is needed here, because the outgoing port does not depend on the
        // account kind.
        if (_loading) return;
        var security = (ConnectionSecurity)Math.Max(0, cboOutSecurity.SelectedIndex);
        // SSL/TLS suggests 465, STARTTLS and no encryption suggest 587, and any other value leaves
        // the port unchanged.
        int? port = security switch
        {
            ConnectionSecurity.SslTls => 465,
            ConnectionSecurity.StartTls or ConnectionSecurity.None => 587,
            _ => null
        };
        if (port is int p) numOutPort.Value = p;
    }

    /// <summary>
    /// Recomputes the SMTP field states from the current state of both checkboxes, not from the
    /// sender alone.
    /// </summary>
    private void chkSmtp_CheckedChanged(object? sender, EventArgs e) => UpdateSmtpEnabled();
}
