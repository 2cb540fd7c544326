/*
 * Signs the user in to Microsoft Graph and reads busy calendar times. SignInAsync gets the shared
 * MSAL public client from GetAppAsync. That client is built once, and its token cache is kept in a
 * file so accounts survive restarts. SignInAsync tries a silent token first and falls back to the
 * system browser, recording why in LastInteractiveReason. The returned access token is then passed
 * to LoadBusyAsync, which follows calendarView pages until no next link is left. It skips free
 * events and widens all-day events to whole days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Localization;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;

namespace WelnoTix.MailClient;

// Anmeldung über die Microsoft Identity Platform: eine öffentliche Anwendung (kein Client-Secret),
// Token-Cache unter %LOCALAPPDATA%\WelnoTix\IxneVio (`msal.cache`).

/// <summary>Anmeldung am Microsoft Graph und Lesen der belegten Zeiten aus dem Kalender.
/// Scopes <c>User.Read</c> und <c>Calendars.ReadWrite</c>.</summary>
public static class GraphCalendar
{
    /// <summary>Vorgabe für die Anwendungs-ID.</summary>
    public const string WelnoTixClientId = "YOUR-CLIENT-ID";

    /// <summary>Die Anwendungs-ID; vor der ersten Anmeldung überschreibbar.</summary>
    public static string ClientId { get; set; } = WelnoTixClientId;

    /// <summary>Mandant für die Anmeldung: <c>common</c> für alle Mandanten.</summary>
    public static string Tenant { get; set; } = "common";

    private static string CacheFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WelnoTix", "IxneVio");

    /// <summary>
    /// Null until the first GetAppAsync finishes, then reused, so ClientId and Tenant are read only
    /// on that first call.
    /// </summary>
    private static IPublicClientApplication? _app;
    private static readonly string[] Scopes = { "User.Read", "Calendars.ReadWrite" };
    /// <summary>
    /// One client is shared by every page request of LoadBusyAsync, and each request may take up to
    /// 60 seconds.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };
    // Die App wird nur einmal angelegt, auch wenn mehrere Aufrufe gleichzeitig kommen.
    private static readonly SemaphoreSlim AppLock = new(1, 1);

    private static async Task<IPublicClientApplication> GetAppAsync()
    {
        // The lock is held across the whole build, including the awaited cache creation, so
        // concurrent callers wait here and then get the same instance from the null check.
        await AppLock.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_app != null) return _app;
            var app = PublicClientApplicationBuilder.Create(ClientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, Tenant)
                .WithRedirectUri("http://localhost")
                .Build();
            // The folder must exist before MsalCacheHelper opens msal.cache in it.
            Directory.CreateDirectory(CacheFolder);
            var cacheHelper = await MsalCacheHelper.CreateAsync(
                new StorageCreationPropertiesBuilder("msal.cache", CacheFolder).Build()).ConfigureAwait(false);
            // Binds the app's user token cache to the file, which is what lets AcquireTokenSilent
            // find accounts from earlier runs.
            cacheHelper.RegisterCache(app.UserTokenCache);
            // Stored only after the cache is registered, so no caller ever receives an app without
            // the file-backed cache.
            return _app = app;
        }
        finally { AppLock.Release(); }
    }

    /// <summary>Warum die letzte <see cref="SignInAsync"/> eine interaktive Anmeldung
    /// verlangt hat (kein Konto im Speicher, kein passendes Konto, Anmeldung nicht mehr gültig
    /// mit MSAL-Fehlercode). Null, wenn die letzte Anmeldung stumm lief.</summary>
    public static string? LastInteractiveReason { get; private set; }

    /// <summary>Liefert ein gültiges Access-Token – stumm aus dem Cache, sonst interaktiv im
    /// Browser. <paramref name="email"/> wird als Anmeldehinweis genutzt.</summary>
    public static async Task<(string Token, string Account)> SignInAsync(IWin32Window owner, string? email)
    {
        var app = await GetAppAsync();
        var accounts = (await app.GetAccountsAsync()).ToList();
        // Prefers a case-insensitive username match on email and otherwise takes the only cached
        // account. With two cached accounts and no match, account stays null and sign-in goes
        // interactive.
        var account = accounts.FirstOrDefault(a => string.Equals(a.Username, email, StringComparison.OrdinalIgnoreCase))
                      ?? (accounts.Count == 1 ? accounts[0] : null);
        if (account != null)
        {
            try
            {
                // Only MsalUiRequiredException is caught below; any other MSAL or network error
                // propagates to the caller.
                var silent = await app.AcquireTokenSilent(Scopes, account).ExecuteAsync();
                LastInteractiveReason = null;
                return (silent.AccessToken, silent.Account.Username);
            }
            catch (MsalUiRequiredException ex)
            {
                LastInteractiveReason = L.T("Anmeldung von {0} nicht mehr gültig ({1}).",
                    account.Username, ex.ErrorCode + ", " + ex.Classification);
            }
        }
        else
        {
            LastInteractiveReason = accounts.Count == 0
                ? L.T("Im Anmeldespeicher ist kein Konto.")
                : L.T("Kein angemeldetes Konto passt zu {0} (angemeldet: {1}).",
                    email ?? "?", string.Join(", ", accounts.Select(a => a.Username)));
        }

        // Uses the system browser, not an embedded view, parented to the owner window. Without an
        // email the user picks an account; with one, the login hint added below selects it and no
        // prompt is forced.
        var builder = app.AcquireTokenInteractive(Scopes)
            .WithParentActivityOrWindow(owner.Handle)
            .WithUseEmbeddedWebView(false)
            .WithPrompt(string.IsNullOrWhiteSpace(email) ? Prompt.SelectAccount : Prompt.NoPrompt);
        builder = builder.WithSystemWebViewOptions(new SystemWebViewOptions
        {
            HtmlMessageSuccess = "<html><head><meta charset='utf-8'></head>" +
                "<body style='font-family:Segoe UI'><h2>" + L.T("Anmeldung erfolgreich") +
                "</h2><p>" + L.T("Sie können dieses Fenster schließen und zum Programm zurückkehren.") + "</p></body></html>",
            HtmlMessageError = "<html><head><meta charset='utf-8'></head>" +
                "<body style='font-family:Segoe UI'><h2>" + L.T("Anmeldung fehlgeschlagen") + "</h2><p>{0}: {1}</p></body></html>"
        });
        if (!string.IsNullOrWhiteSpace(email))
            builder = builder.WithLoginHint(email);
        // After three minutes the token cancels ExecuteAsync, which then throws instead of
        // returning.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMinutes(3));
        var result = await builder.ExecuteAsync(cancel.Token);
        return (result.AccessToken, result.Account.Username);
    }

    /// <summary>Lädt die belegten Zeiten (alle Ereignisse außer „frei") im Bereich.</summary>
    public static async Task<List<CalendarSlot>> LoadBusyAsync(string token, DateTime fromLocal, DateTime toLocal,
        CancellationToken cancellationToken = default)
    {
        // The local range is sent as UTC in round-trip ISO 8601 and escaped. Only the four fields
        // used below are requested, with up to 500 events per page.
        var url = "https://graph.microsoft.com/v1.0/me/calendarView" +
                  "?startDateTime=" + Uri.EscapeDataString(fromLocal.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)) +
                  "&endDateTime=" + Uri.EscapeDataString(toLocal.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)) +
                  "&$select=start,end,showAs,isAllDay&$top=500";
        var result = new List<CalendarSlot>();
        while (!string.IsNullOrEmpty(url))
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Graph liefert die Zeiten in der lokalen Zeitzone.
            request.Headers.TryAddWithoutValidation("Prefer", "outlook.timezone=\"" + TimeZoneInfo.Local.Id + "\"");
            using var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so a failed call can include Graph's
            // message in the exception.
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(L.T("Der Kalender konnte nicht gelesen werden ({0}).", (int)response.StatusCode) +
                                                    Environment.NewLine + GraphError(json));
            using var document = JsonDocument.Parse(json);
            foreach (var item in document.RootElement.GetProperty("value").EnumerateArray())
            {
                // Only an explicit showAs of "free" is skipped; an event without showAs counts as
                // busy.
                if (item.TryGetProperty("showAs", out var showAs) &&
                    string.Equals(showAs.GetString(), "free", StringComparison.OrdinalIgnoreCase))
                    continue;
                var start = LocalTime(item, "start");
                var end = LocalTime(item, "end");
                // Ganztägige Einträge belegen ganze Tage, mindestens einen.
                if (item.TryGetProperty("isAllDay", out var allDay) && allDay.ValueKind == JsonValueKind.True)
                    result.Add(new CalendarSlot(start.Date, end.Date > start.Date ? end.Date : start.Date.AddDays(1)));
                else
                    result.Add(new CalendarSlot(start, end));
            }
            // nextLink is a complete URL with its own query and is requested as is; an absent link
            // ends the loop.
            url = document.RootElement.TryGetProperty("@odata.nextLink", out var next) ? next.GetString() ?? string.Empty : string.Empty;
        }
        return result;
    }

    private static DateTime LocalTime(JsonElement item, string name)
    {
        var value = item.GetProperty(name).GetProperty("dateTime").GetString();
        // With DateTimeStyles.None, a dateTime without an offset parses with an unspecified Kind
        // and the wall-clock value from the Prefer zone.
        return DateTime.Parse(value!, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    private static string GraphError(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            // Returns Graph's error.message, or the raw body when that message is null.
            return document.RootElement.GetProperty("error").GetProperty("message").GetString() ?? body;
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return body;   // keine JSON-Fehlermeldung: der Rohtext ist die Diagnose
        }
    }
}
