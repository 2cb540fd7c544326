/*
 * Holds the appointment booking configuration in the store under the key "booking": the connection
 * to a booking page (Slug, Token, ServerUrl), the target account and calendars, and the page
 * contents. CreateDefault builds a first version from AppOptions and an optional mail account.
 */
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die Einstellungen der Terminvereinbarung: welche Seite, mit welchem Zugriffswort, und wo
/// deren Termine hinkommen.
/// </summary>
public sealed class BookingSettings
{
    public string Slug { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;

    public string PageUrl { get; set; } = string.Empty;

    public string AccountId { get; set; } = string.Empty;

    public List<string> CalendarIds { get; set; } = [];

    public BookingPageSettings Page { get; set; } = new();

    public bool Enabled { get; set; }

    public DateTime? AccessRequestedUtc { get; set; }

    public bool? OwnHours { get; set; }

    /// <summary>
    /// An explicit OwnHours wins. When it is null, the page counts as having its own hours if they
    /// differ from the app's work hours.
    /// </summary>
    public bool HasOwnHours(AppOptions options) => OwnHours ?? !WorkHours.Same(Page.Hours, WorkHours.Of(options));

    /// <summary>
    /// Both values must be non-empty. Either one missing means not connected.
    /// </summary>
    public bool IsConnected => Slug.Length > 0 && Token.Length > 0;

    public bool IsConnectedTo(string serverUrl) =>
        IsConnected && (ServerUrl.Length == 0 ||
                        string.Equals(ServerUrl.TrimEnd('/'), serverUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));

    public static Task<BookingSettings?> LoadAsync(IMailStore store) =>
        store.GetSettingAsync<BookingSettings>("booking");

    public Task SaveAsync(IMailStore store) => store.SetSettingAsync("booking", this);

    public static BookingSettings CreateDefault(AppOptions options, MailAccount? account) => new()
    {
        AccountId = account?.Id ?? string.Empty,
        Page =
        {
            OwnerName = account?.SenderName ?? string.Empty,
            Title = (account?.SenderName ?? string.Empty).Length > 0
                ? L.T("Termin mit {0}", account!.SenderName)
                : L.T("Terminvereinbarung"),
            NotifyEmail = account?.EmailAddress ?? string.Empty,
            TimeZone = LocalTimeZoneId(),
            Types = { new AppointmentType { Name = L.T("Gespräch"), Minutes = Math.Max(15, options.DefaultAppointmentMinutes) } },
            Hours = WorkHours.Of(options),
        },
        OwnHours = false,
    };

    /// <summary>Serveradresse, an der Slug und Token gültig sind.</summary>
    public string ServerUrl { get; set; } = string.Empty;

    /// <summary>
    /// Prefers an IANA zone id. A Windows id is converted when a mapping exists, otherwise returned
    /// unchanged.
    /// </summary>
    public static string LocalTimeZoneId()
    {
        var zone = TimeZoneInfo.Local;
        if (zone.HasIanaId)
        {
            return zone.Id;
        }
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out var iana) ? iana : zone.Id;
    }
}
