/*
 * Window code for creating or editing a mail account. The two-argument constructor creates a new
 * IMAP account when none is given, treats it as new, and sets _saveOnOk. The three-argument
 * constructor stores the session, account and flag, applies UI text, wires handlers, loads the
 * field values, and runs OpenedAsync once the window opens. Closing the window cancels every
 * pending token source. The Is… properties classify the account by its Kind.
 */
using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Services;


namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Konten anlegen oder bearbeiten.
/// </summary>
public partial class AccountWindow : Window
{
    private readonly ProfileSession _session;
    private readonly MailAccount _account;
    private readonly bool _isNew;
    private readonly bool _saveOnOk;
    private CancellationTokenSource? _cts;
    private CancellationTokenSource? _googleCts;  // laufende Google-Anmeldung
    private CancellationTokenSource? _harborCts;  // laufender Login, deckt Fenster-Schließen
    private ComposeBaseFont? _composeFont;  // gewählte Schrift
    private CancellationTokenSource? _discoverCts;  // während die Suche läuft
    private bool _loading;  // während Laden: Checkbox-Handler tun nichts
    private bool _calendarChoice;
    private bool _contactChoice;

    private static Avalonia.Media.IBrush Danger => AppTheme.Brush("Danger");
    private static Avalonia.Media.IBrush Accent => AppTheme.Brush("Accent");
    private static Avalonia.Media.IBrush Muted => AppTheme.Brush("TextMuted");
    private string _googleLoginClientId = string.Empty;

    /// <summary>vom Aufrufer vorgeschlagene DAV-Adresse</summary>
    public string SuggestedDavUrl { get; set; } = string.Empty;
    /// <summary>
    /// Leaves _account null, so each Is… property must tolerate a missing account.
    /// </summary>
    public AccountWindow() => InitializeComponent();
    /// <summary>
    /// Wire runs before LoadValues, so the handlers are already attached when the fields are
    /// filled.
    /// </summary>
    public AccountWindow(ProfileSession session, MailAccount account, bool isNew) : this()
    {
        _session = session;
        _account = account;
        _isNew = isNew;
        UiText.Apply(this);
        Wire();
        LoadValues();
        Opened += async (_, _) => await OpenedAsync();
        // Cancelling here stops logins and discovery that would otherwise outlive the window. The
        // discovery and general sources are also disposed and set to null, so later null checks
        // find nothing running. The Google and login sources are only cancelled.
        Closed += (_, _) =>
        {
            _googleCts?.Cancel();  // laufender Browser-Login, lebt sonst weiter
            _harborCts?.Cancel();  // laufender Login, lebt sonst weiter
            _discoverCts?.Cancel();
            _discoverCts?.Dispose();
            _discoverCts = null;
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        };
    }

    /// <summary>direkt anlegen/bearbeiten (aus dem Neu-Katalog oder Toolbar)</summary>
    public AccountWindow(ProfileSession session, MailAccount? account) : this(session, account ?? NewImapAccount(), account is null)
        => _saveOnOk = true;

    // Neue E-Mail-Konten sind IMAP.
    private static MailAccount NewImapAccount() => new()
    {
        Kind = AccountKind.Imap, IncomingPort = 993, IncomingSecurity = ConnectionSecurity.SslTls,
        SmtpPort = 587, SmtpSecurity = ConnectionSecurity.StartTls
    };

    /// <summary>
    /// This is the same instance that was passed in or created, so edits to it are visible to the
    /// caller.
    /// </summary>
    public MailAccount Account => _account;

    public MailAccount? DavAccount { get; private set; }

    /// <summary>
    /// Returns false when _account is null instead of throwing.
    /// </summary>
    private bool IsM365
    {
        get
        {
            MailAccount? a = this._account;
            return a is null ? false : a.Kind == AccountKind.Microsoft365;
        }
    }

    private bool IsDav
    {
        get
        {
            MailAccount? a = this._account;
            return a is null ? false : a.Kind == AccountKind.CalDav;
        }
    }

    private bool IsEas
    {
        get
        {
            MailAccount? a = this._account;
            return a is null ? false : a.Kind == AccountKind.ExchangeActiveSync;
        }
    }

    private bool IsEws
    {
        get
        {
            MailAccount? a = this._account;
            return a is null ? false : a.Kind == AccountKind.ExchangeEws;
        }
    }

    private bool IsMapi
    {
        get
        {
            MailAccount? a = this._account;
            return a is null ? false : a.Kind == AccountKind.ExchangeMapiHttp;
        }
    }

    private bool IsJmap
    {
        get
        {
            MailAccount? a = this._account;
            return a is null ? false : a.Kind == AccountKind.Jmap;
        }
    }

    private static string Text(TextBox box) => (box.Text ?? string.Empty).Trim();

    // tiefe Kopie über JSON
    private static MailAccount Clone(MailAccount item) => System.Text.Json.JsonSerializer.Deserialize<MailAccount>(
        System.Text.Json.JsonSerializer.Serialize(item)) ?? throw new System.InvalidOperationException(L.T("Kopie fehlgeschlagen."));
}
