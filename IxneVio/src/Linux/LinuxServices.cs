/*
 * Connects the app's Linux front end to licensing, feedback and update checks. LinuxServices
 * builds its LicenseClient lazily from the active settings, and discards it whenever Configure or
 * a different license server URL replaces those settings. Feedback windows get a new
 * FeedbackClient on every call, with an identity taken from the license or the settings. A
 * submission that cannot be delivered becomes a VendorMail, queued through the logged-in user's
 * own sending account. UpdateCoordinator runs a UI-thread timer that asks the session's server for
 * releases and publishes a newer one through Available and Changed.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using WelnoTix.Feedback.Client;
using WelnoTix.Licensing;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Linux.Views;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using MimeKit;
using System.Reflection;
using MailboxAddress = MimeKit.MailboxAddress;

namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>Lizenz, Rückmeldungen und die Mails, die IxneVio an den Hersteller schickt.</summary>
public static class LinuxServices
{
    public const string AppName = "IxneVio";
    public const string Vendor = "WelnoTix.at";
    public const string VendorAddress = "support@vendor.example";
    public const bool OfferUpdates = false;

    /// <summary>
    /// Stays null until Configure runs, so Settings falls back to Program.Settings.
    /// </summary>
    static AppSettings? _settings;

    /// <summary>Setzt die Einstellungen, aus denen Lizenz und Rückmeldungen gebildet werden.</summary>
    public static void Configure(AppSettings settings)
    {
        _settings = settings;
        // Dropping the cached client makes the next License read build a new one from these
        // settings; without this, the old server URL, key and email would stay in use.
        _license = null;
    }

    /// <summary>Die gesetzten Einstellungen, sonst die des Programms.</summary>
    static AppSettings Settings => _settings ?? Program.Settings;

    /// <summary>Stellt auf einen anderen Lizenzdienst um, falls er sich vom eingestellten unterscheidet.</summary>
    public static void UseLicenseServer(string url)
    {
        if (string.IsNullOrWhiteSpace(url)
            || string.Equals(Settings.LicenseApiUrl.TrimEnd('/'), url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            return;

        // Configure stores the settings with the new URL and discards the cached LicenseClient.
        Configure(Settings.WithLicenseApiUrl(url));
    }

    /// <summary>Der Lizenzdienst aus den Einstellungen.</summary>
    public static string ServerUrl => Settings.LicenseApiUrl;

    public static string DataFolder => ProfileManager.AppDataFolder;
    /// <summary>Die Produktversion ohne Build-Metadaten.</summary>
    public static string AppVersion
    {
        get
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(LinuxServices).Assembly;
            var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            if (!string.IsNullOrWhiteSpace(informational))
            {
                // Cuts the build metadata after '+', so "2.4.1+3f9c" becomes "2.4.1"; a '+' at
                // index 0 leaves the string whole, because the cut would be empty.
                var plus = informational.IndexOf('+');
                return plus > 0 ? informational[..plus] : informational;
            }

            // Without an informational version the assembly version is used, and "1.0" if that is
            // missing too.
            return assembly.GetName().Version?.ToString() ?? "1.0";
        }
    }

    /// <summary>Die Lizenz zu diesen Angaben.</summary>
    public static LicenseClient License => _license ??= new LicenseClient(new LicenseClientOptions
    {
        Product = "ixnevio",
        AppName = AppName,
        ServerUrl = Settings.LicenseApiUrl,
        DataFolder = DataFolder,
        KeyPrefix = "DCM",
        MachineKey = Settings.LicenseKey,
        MachineEmail = Settings.LicenseEmail,
        LegacyKeyReader = DcLicense.ReadLegacyKey,
        RequestAddress = VendorAddress,
        Log = WriteLog
    });
    /// <summary>
    /// Null until License is first read, and null again after each Configure.
    /// </summary>
    static LicenseClient? _license;

    /// <summary>Ob der Lizenzschlüssel gilt.</summary>
    public static bool IsLicensed => License.IsLicensed;

    /// <summary>
    /// Set by the first StartAsync of the process, so the start is counted only once.
    /// </summary>
    static bool _started;

    /// <summary>Registriert den Programmstart; einmal je Lauf die Lizenz prüfen.</summary>
    public static async Task StartAsync(Window owner)
    {
        // Runs before the _started check, so every call applies the session's license server; with
        // no session the empty string leaves the settings unchanged.
        UseLicenseServer(TryGetSession()?.LicenseApiUrl ?? "");

        if (_started)
            return;

        // Set before the license calls, so a start that fails is not retried by a later call.
        _started = true;

        bool remind;
        try
        {
            // Läuft im Hintergrund: eine nicht erreichbare Lizenzbank verzögert den Start nicht.
            remind = License.CountStart();
            // The refresh task is discarded, so StartAsync does not wait for it and its failures
            // do not reach the catch below.
            _ = Task.Run(() => License.RefreshAsync());
        }
        catch (Exception ex)
        {
            WriteLog(L.T("Lizenz beim Programmstart"), ex);
            // After a failure no reminder window is shown.
            return;
        }

        // The result of CountStart decides whether the license window opens after startup.
        if (remind)
            await ShowLicenseAsync(owner);
    }

    /// <summary>Zeigt das Lizenzfenster.</summary>
    public static async Task<bool> ShowLicenseAsync(Window owner)
    {
        // Returns the bool that the license window closes with.
        return await new LicenseWindow(License).ShowDialog<bool>(owner);
    }

    /// <summary>Zeigt das Fenster für eine neue Meldung.</summary>
    public static Task<bool> ShowSubmitAsync(Window owner, FeedbackBoard board = FeedbackBoard.Feedback)
        => CreateFeedbackUi(board).ShowSubmitAsync(owner);

    public static Task ShowMineAsync(Window owner, FeedbackBoard board = FeedbackBoard.Feedback)
        => CreateFeedbackUi(board).ShowMineAsync(owner);

    // Votes are taken on the suggestions, which Hilfe → Vorschlag writes to the board Suggestion.
    public static Task ShowVotesAsync(Window owner) => CreateFeedbackUi(FeedbackBoard.Suggestion).ShowVotesAsync(owner);
    public static Task<bool> IsVotingOfferedAsync() => CreateFeedbackUi(FeedbackBoard.Suggestion).IsVotingOfferedAsync();
    public static Task PromptOpenVotesAsync(Window owner) => CreateFeedbackUi(FeedbackBoard.Suggestion).PromptOpenVotesAsync(owner);
    public static Task ShowUpdatesAsync(Window owner) => CreateFeedbackUi(FeedbackBoard.Feedback).ShowUpdatesAsync(owner);

    /// <summary>Die passende Oberfläche für die Meldung.</summary>
    public static FeedbackUi CreateFeedbackUi(FeedbackBoard board = FeedbackBoard.Feedback)
    {
        // A new client and UI are built on every call, so changed settings or a new license take
        // effect the next time a window opens.
        var data = License.Load();
        var identity = CreateFeedbackIdentity();
        var client = new FeedbackClient(new FeedbackClientOptions
        {
            ServerUrl = Settings.Feedback.ServerUrl,
            Product = "ixnevio",
            Identity = identity,
            Board = board,
            AppVersion = AppVersion
        });

        var texts = FeedbackTexts.For(board);
        // The contact defaults come from the stored license data: its name, or the company when
        // the name is empty. The unavailable message is set only when there is no identity, as
        // when RequiresLicense is on and no valid license exists.
        var options = new FeedbackUiOptions
        {
            AppName = AppName,
            Vendor = Vendor,
            DefaultName = data.Name.Length > 0 ? data.Name : data.Company,
            DefaultEmail = data.Email,
            UnavailableMessage = identity is null
                ? L.T("{0} sind in dieser Installation nur mit Lizenz möglich.", texts.Caption) +
                  L.T(" Den Lizenzschlüssel tragen Sie unter „Hilfe → Lizenz“ ein.")
                : null,
            // Kommt keine Meldung durch, geht sie als Mail an den Hersteller.
            SubmitFallback = (_, fallback) => SendFeedbackByMailAsync(fallback, texts),
            Log = WriteLog,
            OfferUpdates = OfferUpdates
        };

        return new FeedbackUi(client, options);
    }

    /// <summary>Die persistente Identität: mit gültiger Lizenz die mitgelieferte E-Mail, sonst nach Einstellung.</summary>
    public static FeedbackIdentity? CreateFeedbackIdentity()
    {
        // A valid license takes precedence over the settings: its email and the first tuple item
        // form the identity, whatever RequiresLicense or UsesEmail say.
        var license = License.ValidLicense(License.Load());
        if (license is { } verified)
            return FeedbackIdentity.License(verified.Item2.Email, verified.Item1);

        // Without a valid license, a license-only setting gives no identity, which
        // CreateFeedbackUi turns into the unavailable message.
        if (Settings.Feedback.RequiresLicense)
            return null;

        // Otherwise the identity is bound to the data folder, either through a verified email or
        // through the device.
        return Settings.Feedback.UsesEmail
            ? FeedbackIdentity.VerifiedEmail(DataFolder, "ixnevio")
            : FeedbackIdentity.Device(DataFolder);
    }

    /// <summary>Schickt die Meldung als Mail an den Hersteller.</summary>
    static async Task<bool> SendFeedbackByMailAsync(FeedbackFallback fallback, FeedbackTexts texts)
    {
        var kind = texts.IsSupport ? L.T("Supportanfrage") : L.T("Rückmeldung");
        var name = fallback.Name.Length > 0 ? fallback.Name : fallback.Email.Length > 0 ? fallback.Email : "anonym";
        var subject = $"{kind} {AppName} – {name}";
        var text = string.Join(Environment.NewLine, [
            $"Name: {fallback.Name}",
            $"E-Mail: {fallback.Email}",
            L.T("Version: ") + AppVersion,
            $"Programmfenster: {fallback.Context}",
            string.Empty,
            fallback.Text]);

        // SendMailAsync returns a description of the account used, or null when no session or
        // sending account exists; only a non-null result counts as sent.
        var sent = await SendMailAsync(new VendorMail(VendorAddress, subject, text, fallback.Name, fallback.Email, fallback.Images));
        if (sent is not null)
            WriteLog(L.T("{0} per E-Mail über {1} gesendet", kind, sent), null);

        return sent is not null;
    }

    /// <summary>Die laufende Benutzersitzung – <see langword="null"/>, solange niemand angemeldet ist.</summary>
    static ProfileSession? TryGetSession()
    {
        // An InvalidOperationException from LinuxHost.Session is treated as no session, so callers
        // skip mail and the session's server setting.
        try { return LinuxHost.Session; }
        catch (InvalidOperationException) { return null; }
    }

    /// <summary>Name und Absenderkonto des Anwenders – vom ersten Versandkonto vorgeschlagen.</summary>
    public static async Task<(string Name, string Email)?> SuggestContactAsync()
    {
        var session = TryGetSession();
        if (session is null)
            return null;

        // Only the first sending account is suggested; no session or no account gives null.
        var account = (await Task.Run(() => session.Accounts.GetSendingAccountsAsync())).FirstOrDefault();
        return account is { } value ? (value.SenderName, value.EmailAddress) : null;
    }

    /// <summary>
    /// Queues the mail through the user's session and returns a localized description of the
    /// account used, or null when there is no session or no sending account. The message is only
    /// queued, so a non-null result does not mean it has left the machine.
    /// </summary>
    public static async Task<string?> SendMailAsync(VendorMail mail)
    {
        var session = TryGetSession();
        if (session is null)
            return null;

        var accounts = await Task.Run(() => session.Accounts.GetSendingAccountsAsync());
        // The account whose address matches ReplyToEmail, ignoring case, is preferred; an empty
        // ReplyToEmail skips the match and takes the first account.
        var account = accounts.FirstOrDefault(a =>
            mail.ReplyToEmail.Length > 0 && string.Equals(a.EmailAddress, mail.ReplyToEmail, StringComparison.OrdinalIgnoreCase))
            ?? accounts.FirstOrDefault();
        if (account is null)
            return null;

        var message = new MimeMessage();
        // The recipient shows the vendor name, with mail.To as the address.
        message.To.Add(new MailboxAddress(Vendor, mail.To));
        if (mail.ReplyToEmail.Length > 0)
            message.ReplyTo.Add(new MailboxAddress(mail.ReplyToName, mail.ReplyToEmail));
        message.Subject = mail.Subject;

        var body = new BodyBuilder { TextBody = mail.Text };
        foreach (var file in mail.Attachments)
            body.Attachments.Add(file.FileName, file.Data);
        message.Body = body.ToMessageBody();

        // Queues off the UI thread; an exception from queueing reaches the caller through the
        // await.
        await Task.Run(() => session.Mail.QueueSendAsync(account, message));
        return L.T("das Konto „{0}“", account.Name);
    }

    internal static void WriteLog(string text, Exception? ex = null)
    {
        // Messages without an exception go to Info, the others to Error together with the
        // exception.
        if (ex is null)
            Log.Info(text);
        else
            Log.Error(text, ex);
    }
}

/// <summary>Eine Mail, die IxneVio nicht für den Nutzer verschickt, sondern an den Hersteller.
/// Geht über das Versandkonto mit der Adresse aus <see cref="ReplyToEmail"/> raus, sonst über das erste;
/// ist <see cref="ReplyToEmail"/> gesetzt, wird sie als Antwortadresse eingetragen.</summary>
public sealed record VendorMail(
    string To,
    string Subject,
    string Text,
    string ReplyToName,
    string ReplyToEmail,
    IReadOnlyList<FeedbackAttachment> Attachments);

/// <summary>
/// Holds the newest known release for the whole app: Set stores it and raises Changed, and the
/// timer started by Start feeds it from periodic checks.
/// </summary>
public static class UpdateCoordinator
{
    /// <summary>Der zuletzt gemeldete neuere Stand.</summary>
    public static ReleaseInfo? Available { get; private set; }

    public static event Action? Changed;

    /// <summary>
    /// Also raises Changed when release is null, so listeners can clear an update they show.
    /// </summary>
    public static void Set(ReleaseInfo? release)
    {
        Available = release;
        Changed?.Invoke();
    }

    /// <summary>Ob am Server nachgesehen wird.</summary>
    public static UpdatePolicy Policy => UpdateService.Policy(Program.Settings);

    /// <summary>
    /// Needs an installer platform key and an update policy other than Off.
    /// </summary>
    public static bool Supported => UpdateInstaller.PlatformKey is not null && Policy != UpdatePolicy.Off;
    /// <summary>
    /// Takes the server from the current session, not from the LinuxServices settings.
    /// </summary>
    public static string ServerUrl => LinuxHost.Session.LicenseApiUrl;

    public static void Start()
    {
        // Runs at most once per process and only under the Auto policy; later calls return while
        // the timer exists.
        if (_timer is not null || !Supported || Policy != UpdatePolicy.Auto)
            return;

        // The first tick comes 20 seconds after start; the handler then sets the interval to one
        // hour, so later checks happen hourly.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        _timer.Tick += async (_, _) =>
        {
            _timer.Interval = TimeSpan.FromHours(1);
            await CheckAsync();
        };
        _timer.Start();
    }

    static async Task CheckAsync()
    {
        // UpdateService.Interval throttles checks as well as the timer does. _checking skips a
        // tick while an earlier check is still awaiting the server, because DispatcherTimer ticks
        // on the UI thread can fall inside an await.
        if (!UpdateService.AutoCheckActive(Program.Settings) || _checking || DateTime.UtcNow - _lastCheckUtc < UpdateService.Interval)
            return;

        _checking = true;

        try
        {
            var url = ServerUrl;
            var release = await Task.Run(() => UpdateInstaller.GetReleaseAsync(url));
            // Stored only after a successful fetch, so a failed check is retried on the next tick.
            _lastCheckUtc = DateTime.UtcNow;

            // Only a newer release that is not skipped is published; otherwise Available keeps its
            // earlier value.
            if (release is not null && UpdateService.IsNewer(release) && !UpdateService.IsSkipped(release))
            {
                Log.Info($"Update-Prüfung: Version {release.Version} verfügbar (installiert {UpdateService.CurrentVersion})");
                Set(release);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Update-Prüfung", ex);
        }
        finally
        {
            // Cleared in finally, so an exception cannot block later checks.
            _checking = false;
        }
    }

    static DispatcherTimer? _timer;
    static bool _checking;
    /// <summary>
    /// MinValue lets the first check pass the interval test.
    /// </summary>
    static DateTime _lastCheckUtc = DateTime.MinValue;
}
