using WelnoTix.AppServices.WinForms;
using WelnoTix.Licensing;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
///     Schnittstelle der Herstellerdienste dieses Programms (Lizenzierung, Rückmeldung, Protokoll) aus
///     WelnoTix.AppServices.WinForms. Die Dienste-Instanz wird je Lage gebildet (normales Programm ↔
///     Demo-Profil) – beide teilen denselben Lizenz-Ablageordner.
/// </summary>
public static class DcServices
{
    /// <summary>
    /// Stays unchanged until Configure runs; the two service instances are built lazily from
    /// whatever it holds at first use.
    /// </summary>
    private static AppSettings _settings = new();
    private static WelnoTixServices? _normal;
    private static WelnoTixServices? _demo;

    public static void Configure(AppSettings settings)
    {
        _settings = settings;
        // Both cached instances are dropped together, so normal and demo pick up the new addresses
        // on their next access through Current.
        _demo = _normal = null;       // Einstellungen geändert → die nächste Nutzung mit neuen Anschriften bilden
    }

    /// <summary>Wechselt auf einen anderen Lizenzserver, sofern er sich von dem eingestellten unterscheidet.</summary>
    public static void UseLicenseServer(string url)
    {
        // A trailing slash or a difference in letter case alone does not count as a different
        // server, so no rebuild happens.
        if (string.Equals(_settings.LicenseApiUrl.TrimEnd('/'), url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)) return;
        Configure(_settings.WithLicenseApiUrl(url));
    }

    /// <summary>Die Herstellerdienste des <b>laufenden</b> Programms (siehe die Klasse).</summary>
    public static WelnoTixServices Current =>
        IxneVioAppContext.Current?.IsDemo == true ? _demo ??= Create(true) : _normal ??= Create(false);

    /// <summary>
    /// Called only from Current, once per mode, until Configure clears the cache again.
    /// </summary>
    private static WelnoTixServices Create(bool demo) => new(new WelnoTixServicesOptions
    {
        Product = "ixnevio",
        AppName = "IxneVio",                                         // wie die Programmdatei
        Features = AppFeatures.All,
        ServerUrl = _settings.LicenseApiUrl,
        SupportUrl = _settings.Feedback.ServerUrl,
        DataFolder = ProfileManager.AppDataFolder,
        AppVersion = DialogHelper.AppVersion,
        FeedbackAccess = _settings.Feedback.RequiresLicense ? FeedbackAccess.LicenseKey
                       : _settings.Feedback.UsesEmail        ? FeedbackAccess.Email : FeedbackAccess.Disabled,
        License = new LicenseClientOptions
        {
            KeyPrefix = "DCM",
            MachineKey = _settings.LicenseKey,
            MachineEmail = _settings.LicenseEmail,
            LegacyKeyReader = DcLicense.ReadLegacyKey                      // Lizenzschlüssel früherer Versionen lesen
        },
        Icon = IxneVioAppContext.WindowIcon,
        Logo = DialogHelper.Logo(96),
        AccentColor = Theme.Accent,
        IsDemo = demo,
        // das Konto dieses Programms als Absender für Rückmeldungen (Account-Anbindung)
        SuggestContactAsync = async () =>
        {
            var app = IxneVioAppContext.Current;
            // The demo profile never offers a real account as the feedback sender, and neither
            // does a missing app.
            if (app is null || app.IsDemo) return null;
            // Only the first sending account is suggested; with no account the contact stays null.
            var account = (await Task.Run(() => app.Session.Accounts.GetSendingAccountsAsync())).FirstOrDefault();
            return account is null ? null : (account.SenderName, account.EmailAddress);
        },
        // …und der Versand der Rückmeldung selbst als E-Mail über dasselbe Konto
        SendMailAsync = async mail =>
        {
            var app = IxneVioAppContext.Current;
            // A null result tells the caller nothing was sent; the demo profile never sends
            // feedback mail.
            if (app is null || app.IsDemo) return null;
            var accounts = await Task.Run(() => app.Session.Accounts.GetSendingAccountsAsync());
            // Prefers the account whose address matches the reply-to address, ignoring case; an
            // empty reply-to skips the match and falls back to the first sending account.
            var account = accounts.FirstOrDefault(a => mail.ReplyToEmail.Length > 0
                                                       && string.Equals(a.EmailAddress, mail.ReplyToEmail,
                                                           StringComparison.OrdinalIgnoreCase))
                          ?? accounts.FirstOrDefault();
            if (account is null) return null;

            var message = new MimeKit.MimeMessage();
            message.To.Add(new MimeKit.MailboxAddress("WelnoTix.at", mail.To));
            // Reply-To is only set when an address was given, so an empty one never becomes an
            // empty mailbox.
            if (mail.ReplyToEmail.Length > 0) message.ReplyTo.Add(new MimeKit.MailboxAddress(mail.ReplyToName, mail.ReplyToEmail));
            message.Subject = mail.Subject;
            var builder = new MimeKit.BodyBuilder { TextBody = mail.Text };
            foreach (var attachment in mail.Attachments)
                builder.Attachments.Add(attachment.FileName, attachment.Data);
            message.Body = builder.ToMessageBody();

            // The mail is queued through the chosen account, not sent directly; the returned text
            // names that account for the user.
            await Task.Run(() => app.Session.Mail.QueueSendAsync(account, message));
            return L.T("das Konto „{0}“", account.Name);
        },
        // Meldungen der Dienste ins Protokoll dieses Programms
        Log = (text, ex) =>
        {
            // A null exception means a plain notice; otherwise the entry is logged as an error
            // with its exception.
            if (ex is null) Log.Info(text);
            else Log.Error(text, ex);
        }
    });
}
