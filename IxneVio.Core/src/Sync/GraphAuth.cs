using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Versioning;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Plattform-Anteil der Anmeldung: Anwendungsaufbau, Rückleitung, Token-Cache und interaktive Anmeldung.
/// </summary>
public sealed class GraphAuthPlatform
{
    /// <summary>Passt den MSAL-Anwendungsaufbau an die Plattform an.</summary>
    public Func<PublicClientApplicationBuilder, PublicClientApplicationBuilder>? ConfigureApp { get; init; }

    /// <summary>Redirect: der System-Browser der Arbeitsstation kehrt über die localhost-Schleife zurück.</summary>
    public string RedirectUri { get; init; } = "http://localhost";

    /// <summary>Hängt den persönlichen Token-Cache in das Profilverzeichnis ein.</summary>
    public Func<IPublicClientApplication, Task>? RegisterCacheAsync { get; init; } = RegisterDesktopCacheAsync;

    /// <summary>Desktop: Cache plattformgerecht – Windows per DPAPI, macOS/Linux im Schlüsselbund des Betriebssystems.</summary>
    private static async Task RegisterDesktopCacheAsync(IPublicClientApplication app)
    {
        Log.Info("Microsoft-Anmeldung: Token-Cache öffnen");
        // The profile folder must exist before the cache file can be created in it.
        FileNames.CreatePrivateFolder(ProfileManager.DataFolder, true);
        // Der Schlüsselbund ist eine gemeinsame Ressource – der Zugriff läuft über ein Lock.
        MsalCacheHelper cache = await PlatformKeyring.LockedAsync(OpenDesktopCacheAsync).ConfigureAwait(false);
        // After this, MSAL reads and writes the application's user token cache through the helper.
        cache.RegisterCache(app.UserTokenCache);
        Log.Info("Microsoft-Anmeldung: Token-Cache bereit");
    }

    private static async Task<MsalCacheHelper> OpenDesktopCacheAsync()
    {
        StorageCreationProperties props = PlatformKeyring.WithKeyring(
            new StorageCreationPropertiesBuilder("msal.cache", ProfileManager.DataFolder),
            "Microsoft-Anmeldung")
            .Build();
        MsalCacheHelper cache = await MsalCacheHelper.CreateAsync(props).ConfigureAwait(false);
        // On Windows the helper's protected storage is used without a persistence check.
        if (OperatingSystem.IsWindows())
        {
            return cache;
        }
        // macOS/Linux: ohne funktionierenden Schlüsselbund (CI-Runner, Headless) Datei mit 0600.
        try
        {
            // VerifyPersistence throws when the keyring cannot store data. In that case the cache
            // falls back to a separate plain file, so the keyring and file caches never share a
            // name.
            cache.VerifyPersistence();
        }
        catch (MsalCachePersistenceException ex)
        {
            Log.Info("Token-Cache: kein Schlüsselbund, verwende Datei (" + ex.GetBaseException().Message + ")");
            StorageCreationProperties filProps = new StorageCreationPropertiesBuilder("msal.cache.json", ProfileManager.DataFolder)
                .WithUnprotectedFile()
                .Build();
            cache = await MsalCacheHelper.CreateAsync(filProps).ConfigureAwait(false);
            // The fallback file is restricted to its owner before any token is written to it.
            RestrictToUser(filProps.CacheFilePath);
        }
        return cache;
    }

    [UnsupportedOSPlatform("windows")]
    private static void RestrictToUser(string path)
    {
        // An existing file only has its mode reduced to owner read/write. A missing file is
        // created with that mode from the start.
        if (File.Exists(path))
        {
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        else
        {
            // Anlegen direkt mit 0600, damit nie eine world-readable Datei zwischensteht.
            new FileStream(path, new FileStreamOptions
            {
                Mode = FileMode.CreateNew,
                Access = FileAccess.Write,
                UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite
            }).Dispose();
        }
    }

    /// <summary>
    /// Anmeldung im System-Browser mit eigener Erfolgs- und Fehlerseite.
    /// </summary>
    public Func<AcquireTokenInteractiveParameterBuilder, object?, AcquireTokenInteractiveParameterBuilder> ConfigureInteractive { get; init; } = ConfigureDesktopInteractive;

    private static AcquireTokenInteractiveParameterBuilder ConfigureDesktopInteractive(AcquireTokenInteractiveParameterBuilder builder, object? parent)
        => builder
            .WithParentActivityOrWindow(parent is nint ip ? ip : nint.Zero)
            .WithUseEmbeddedWebView(false)
            .WithSystemWebViewOptions(new SystemWebViewOptions
            {
                HtmlMessageSuccess = BrowserPage(true, "Anmeldung erfolgreich",
                    "Ihr Microsoft-Konto ist mit IxneVio verbunden. Sie können dieses Fenster schließen und zu IxneVio zurückkehren."),
                HtmlMessageError = BrowserPage(false, "Anmeldung fehlgeschlagen", "\u0001")
                    .Replace("{", "{{").Replace("}", "}}")
                    // MSAL füllt die Platzhalter mit Fehlercode und Fehlermeldung.
                    .Replace("\u0001", "{0}: {1}")
            });

    /// <summary>Schlichte Statusseite im Browser.</summary>
    private static string BrowserPage(bool success, string title, string text)
    {
        string accent = success ? "#1a8f4c" : "#c0392b";
        string accentDark = success ? "#3ccf7a" : "#ff6b5e";
        return "<!DOCTYPE html><html lang='de'><head><meta charset='utf-8'>"
            + "<meta name='viewport' content='width=device-width,initial-scale=1'><title>IxneVio – " + title + "</title>"
            + "<style>"
            + ":root{--bg:#f3f5f8;--card:#fff;--text:#1f2937;--muted:#5b6472;--accent:" + accent + "}"
            + "@media (prefers-color-scheme:dark){:root{--bg:#16181d;--card:#22252c;--text:#e6e8eb;--muted:#a0a7b2;--accent:" + accentDark + "}}"
            + "body{margin:0;min-height:100vh;display:flex;align-items:center;justify-content:center;background:var(--bg);color:var(--text);"
            + "font-family:'Segoe UI',system-ui,-apple-system,sans-serif}"
            + ".card{background:var(--card);border-radius:12px;box-shadow:0 4px 24px rgba(0,0,0,.12);padding:40px 48px;max-width:460px;margin:16px;text-align:center}"
            + ".icon{width:64px;height:64px;border-radius:50%;background:var(--accent);color:#fff;font-size:36px;line-height:64px;margin:0 auto 20px}"
            + "h1{font-size:22px;margin:0 0 12px}p{color:var(--muted);line-height:1.5;margin:0}"
            + ".app{margin-top:28px;font-size:13px;color:var(--muted)}"
            + "</style></head><body><div class='card'>"
            + "<div class='icon'>" + (success ? "&#10003;" : "&#10005;") + "</div>"
            + "<h1>" + title + "</h1><p>" + text + "</p>"
            + "<div class='app'>IxneVio</div></div></body></html>";
    }

    /// <summary>
    /// Shared default instance used by GraphAuth.Platform until another platform is assigned at
    /// startup.
    /// </summary>
    public static GraphAuthPlatform Desktop { get; } = new();
}

/// <summary>
/// Anmeldung über Microsoft Entra (OAuth 2.0, Bibliothek MSAL): die eigene App-Registrierung des Kontos bzw. von
/// <c>Graph:ClientId</c> oder die mitgelieferte mehrmandantenfähige App (<see cref="BuiltInClientId"/>,
/// Anmeldung <see cref="BuiltInTenant"/>); je eine MSAL-Anwendung pro App und Mandant, plattformspezifisches via <see cref="GraphAuthPlatform"/>.
/// </summary>
public static class GraphAuth
{
    /// <summary>Fester Mandant der persönlichen Microsoft-Konten.</summary>
    private const string ConsumerTenantId = "9188040d-6c67-4c5b-b112-36a304b66dad";

    /// <summary>Mitgelieferte, mehrmandantenfähige App-Registrierung; greift, wenn weder das Konto noch Graph:ClientId eine eigene hinterlegt.</summary>
    public const string BuiltInClientId = "00000000-0000-0000-0000-000000000000";

    /// <summary>Anmeldemandant der mitgelieferten App.</summary>
    public const string BuiltInTenant = "common";

    /// <summary>Rückleitung der Adminzustimmung für die mitgelieferte App.</summary>
    public const string BuiltInConsentRedirectUri = "https://login.vendor.example/consent";

    public static readonly string[] Scopes = ["User.Read", "Mail.ReadWrite", "Mail.Send", "Calendars.ReadWrite", "Contacts.ReadWrite", "Tasks.ReadWrite", "MailboxSettings.ReadWrite", "Mail.ReadWrite.Shared", "Mail.Send.Shared", "Calendars.ReadWrite.Shared"];

    /// <summary>Zusätzliche Berechtigung für die Personensuche im Verzeichnis.</summary>
    public static readonly string[] DirectoryScopes = ["User.ReadBasic.All"];

    /// <summary>Zusätzliche Berechtigung für Microsoft 365-Gruppen.</summary>
    public static readonly string[] GroupScopes = ["Group.ReadWrite.All"];

    /// <summary>Zusätzliche Berechtigung für Kontakte geteilter Postfächer in Outlook.</summary>
    public static readonly string[] SharedContactScopes = ["Contacts.ReadWrite.Shared"];

    /// <summary>Persönliche Konten: gemeinsame Postfächer gibt es bei privaten Microsoft-Konten nicht.</summary>
    public static readonly string[] PersonalScopes = Scopes.Where(s => !s.EndsWith(".Shared", StringComparison.Ordinal)).ToArray();

    /// <summary>Persönliches Konto (<see cref="ConsumerTenantId"/>): <see cref="PersonalScopes"/> statt <see cref="Scopes"/>.</summary>
    public static bool IsPersonalAccount(MailAccount account)
        => account.MsalAccountId?.EndsWith("." + ConsumerTenantId, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>Persönliches Microsoft-Konto – nach Kontokennung oder, vor der ersten Anmeldung, nach der Domäne der Adresse?</summary>
    public static bool IsPersonalMicrosoft(MailAccount account)
    {
        // Only Microsoft 365 accounts can be personal Microsoft accounts.
        if (account.Kind != AccountKind.Microsoft365)
        {
            return false;
        }
        if (IsPersonalAccount(account))
        {
            return true;
        }
        int at = account.EmailAddress.LastIndexOf('@');
        // The domain guess is used only before the first login. Once MsalAccountId is set, only
        // the tenant suffix checked above counts. An address without '@' is not treated as
        // personal.
        if (at < 0 || !string.IsNullOrEmpty(account.MsalAccountId))
        {
            return false;
        }
        string domain = account.EmailAddress[(at + 1)..].ToLowerInvariant();
        return domain.StartsWith("outlook.", StringComparison.Ordinal) || domain.StartsWith("hotmail.", StringComparison.Ordinal) || domain.StartsWith("live.", StringComparison.Ordinal) || domain == "msn.com";
    }

    private static string[] ScopesOf(MailAccount account)
        => IsPersonalAccount(account) ? PersonalScopes : Scopes;

    /// <summary>Anwendungen je App und Mandant nur einmal anlegen.</summary>
    private static readonly ConcurrentDictionary<string, Lazy<Task<IPublicClientApplication>>> Apps = new();

    /// <summary>Anwendungs-Kennung: eigene Registrierung des Kontos, sonst Graph:ClientId, sonst die mitgelieferte App.</summary>
    public static string ClientIdOf(MailAccount account, AppSettings settings)
        => !string.IsNullOrWhiteSpace(account.ClientId) ? account.ClientId.Trim()
            : !string.IsNullOrWhiteSpace(settings.Graph.ClientId) ? settings.Graph.ClientId.Trim()
                : BuiltInClientId;

    /// <summary>Herkunft der Anwendungs-Kennung: Konto, appsettings.json oder die mitgelieferte App.</summary>
    public static string ClientIdSource(MailAccount account, AppSettings settings)
        => string.IsNullOrWhiteSpace(account.ClientId)
                ? !string.IsNullOrWhiteSpace(settings.Graph.ClientId) ? "appsettings.json"
                    : BuiltInClientId.Length > 0 ? "Standard-App" : string.Empty
                : L.T("Konto");

    /// <summary>Mandant: leer = <c>organizations</c> bei eigener App, sonst fest; die mitgelieferte App nutzt <see cref="BuiltInTenant"/>.</summary>
    public static string TenantOf(MailAccount account, AppSettings settings)
        => !string.IsNullOrWhiteSpace(account.ClientId)
            ? (!string.IsNullOrWhiteSpace(account.TenantId) ? account.TenantId.Trim() : "organizations")
            : !string.IsNullOrWhiteSpace(settings.Graph.ClientId)
                ? (!string.IsNullOrWhiteSpace(settings.Graph.TenantId) ? settings.Graph.TenantId.Trim() : "organizations")
                : BuiltInTenant;

    /// <summary>Nutzt dieses Konto eine eigene App-Registrierung (am Konto oder über Graph:ClientId)?</summary>
    public static bool UsesCustomApp(MailAccount account, AppSettings settings)
        => !string.IsNullOrWhiteSpace(account.ClientId) || !string.IsNullOrWhiteSpace(settings.Graph.ClientId);

    /// <summary>Adresse der Adminzustimmung dieser App im Mandanten: die mehrmandantenfähige Anmeldung braucht dafür
    /// <c>organizations</c>, ein fester Mandant bleibt.</summary>
    public static string AdminConsentUrl(MailAccount account, AppSettings settings)
    {
        string tenant = TenantOf(account, settings);
        // Admin consent cannot be granted on the multi-tenant "common" or the "consumers"
        // endpoint, so those are switched to "organizations". A fixed tenant id is kept as it is.
        if (tenant is BuiltInTenant or "consumers")
        {
            tenant = "organizations";
        }
        return "https://login.microsoftonline.com/" + Uri.EscapeDataString(tenant)
            + "/v2.0/adminconsent?client_id=" + Uri.EscapeDataString(ClientIdOf(account, settings))
            + "&scope=" + Uri.EscapeDataString(string.Join(" ", Scopes.Concat(DirectoryScopes).Concat(GroupScopes).Concat(SharedContactScopes).Select(s => "https://graph.microsoft.com/" + s)))
            + "&redirect_uri=" + Uri.EscapeDataString(AdminConsentRedirectUri(account, settings));
    }

    /// <summary>Verlangt Microsoft Entra eine (Admin-)Zustimmung zu den Berechtigungen?</summary>
    public static bool IsConsentRequired(Exception ex)
    {
        // The loop walks the InnerException chain, because the MSAL error may be wrapped. The
        // first MsalException with code consent_required or one of the listed AADSTS codes in its
        // message decides the result.
        for (Exception? cur = ex; cur != null; cur = cur.InnerException)
        {
            if (cur is MsalException msal && (msal.ErrorCode == "consent_required"
                || ConsentErrors.Any(c => msal.Message.Contains(c, StringComparison.Ordinal))))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Weiterleitung der Adminzustimmung: die mitgelieferte App an <see cref="BuiltInConsentRedirectUri"/>, eine eigene Registrierung an localhost.</summary>
    public static string AdminConsentRedirectUri(MailAccount account, AppSettings settings)
        => UsesCustomApp(account, settings) ? "http://localhost" : BuiltInConsentRedirectUri;

    private static Task<IPublicClientApplication> AppAsync(string clientId, string tenant)
        => Apps.GetOrAdd(clientId + "|" + tenant, _ => new Lazy<Task<IPublicClientApplication>>(async () =>
            {
                GraphAuthPlatform p = Platform;
                PublicClientApplicationBuilder builder = PublicClientApplicationBuilder.Create(clientId)
                    .WithAuthority(AzureCloudInstance.AzurePublic, tenant)
                    .WithRedirectUri(p.RedirectUri)
                    .WithLogging((level, message, _) =>
                    {
                        // In MSAL a lower LogLevel is more severe, so this keeps warnings and
                        // errors. From the Info messages it keeps only those about the localhost
                        // listener and the browser response.
                        if (level <= LogLevel.Warning || message.Contains("HttpListener", StringComparison.Ordinal) || message.Contains("response message to the browser", StringComparison.Ordinal))
                        {
                            Log.Info("MSAL: " + message);
                        }
                    }, LogLevel.Info, false, false);
                if (p.ConfigureApp != null)
                {
                    builder = p.ConfigureApp(builder);
                }
                IPublicClientApplication application = builder.Build();
                // The cache is registered before the application is handed out, so the first
                // silent call can already see accounts stored by earlier sessions.
                if (p.RegisterCacheAsync != null)
                {
                    await p.RegisterCacheAsync(application).ConfigureAwait(false);
                }
                return application;
            }))
            .Value;

    /// <summary>Stilles Token; wirft <see cref="LoginRequiredException"/>, wenn eine Anmeldung nötig ist.</summary>
    public static Task<string> GetTokenAsync(MailAccount account, AppSettings settings, CancellationToken ct)
        => GetTokenAsync(account, settings, ScopesOf(account), ct);

    /// <summary>Token für die Personensuche im Verzeichnis; <c>null</c>, wenn das Konto diese Berechtigung nicht hat.</summary>
    public static async Task<string?> TryGetDirectoryTokenAsync(MailAccount account, AppSettings settings, CancellationToken ct)
    {
        // Personal accounts never get the directory scope, so no request is made for them.
        if (IsPersonalAccount(account))
        {
            return null;
        }
        try
        {
            // A missing consent surfaces here as LoginRequiredException, which means the
            // permission is not available and null is returned.
            return await GetTokenAsync(account, settings, Scopes.Concat(DirectoryScopes).ToArray(), ct).ConfigureAwait(false);
        }
        catch (LoginRequiredException)
        {
            return null;
        }
    }

    /// <summary>Token für Microsoft 365-Gruppen (Group.ReadWrite.All); <c>null</c>, wenn das Konto die Berechtigung nicht hat.</summary>
    public static async Task<string?> TryGetGroupTokenAsync(MailAccount account, AppSettings settings, CancellationToken ct)
    {
        if (IsPersonalAccount(account))
        {
            return null;
        }
        try
        {
            // Besides a required login, a service refusal by the organization also counts as
            // permission not granted.
            return await GetTokenAsync(account, settings, Scopes.Concat(GroupScopes).ToArray(), ct).ConfigureAwait(false);
        }
        catch (LoginRequiredException)
        {
            return null;
        }
        catch (MsalServiceException)
        {
            // Von der Organisation verweigert.
            return null;
        }
    }

    /// <summary>Token für Kontakte geteilter Postfächer in Outlook (nicht persönliche Konten); <c>null</c>, wenn das Konto die Berechtigung nicht hat.</summary>
    public static async Task<string?> TryGetSharedContactTokenAsync(MailAccount account, AppSettings settings, CancellationToken ct)
    {
        if (IsPersonalAccount(account))
        {
            return null;
        }
        try
        {
            return await GetTokenAsync(account, settings, Scopes.Concat(SharedContactScopes).ToArray(), ct).ConfigureAwait(false);
        }
        catch (LoginRequiredException)
        {
            return null;
        }
        catch (MsalServiceException)
        {
            // Von der Organisation verweigert.
            return null;
        }
    }

    private static async Task<string> GetTokenAsync(MailAccount account, AppSettings settings, string[] scopes, CancellationToken ct)
    {
        string clientId = ClientIdOf(account, settings);
        // Only reachable if ClientIdOf yields an empty id. The caller then sees a login request
        // rather than an MSAL error.
        if (string.IsNullOrWhiteSpace(clientId))
        {
            throw new LoginRequiredException(L.T("Für Microsoft 365 ist keine App-Registrierung (Client-Id) hinterlegt."), null);
        }
        IPublicClientApplication app = await AppAsync(clientId, TenantOf(account, settings)).ConfigureAwait(false);
        IAccount? msal = null;
        if (!string.IsNullOrEmpty(account.MsalAccountId))
        {
            msal = await app.GetAccountAsync(account.MsalAccountId).ConfigureAwait(false);
        }
        // If the stored account id finds nothing, or no id is stored yet, this falls back to the
        // first cached account whose username matches the login name or the email address,
        // ignoring case.
        msal ??= (await app.GetAccountsAsync().ConfigureAwait(false))
                .FirstOrDefault(a => string.Equals(a.Username, account.LoginName, StringComparison.OrdinalIgnoreCase)
                                     || string.Equals(a.Username, account.EmailAddress, StringComparison.OrdinalIgnoreCase));
        if (msal == null)
        {
            throw new LoginRequiredException(L.T("Bitte bei Microsoft 365 anmelden ({0}).", account.EmailAddress), null);
        }
        try
        {
            // The silent call uses the cached refresh token. A UI-required failure is logged with
            // its classification and turned into LoginRequiredException.
            AuthenticationResult result = await app.AcquireTokenSilent(scopes, msal).ExecuteAsync(ct).ConfigureAwait(false);
            return result.AccessToken;
        }
        catch (MsalUiRequiredException ex)
        {
            Log.Info($"Microsoft 365 {account.EmailAddress}: stille Anmeldung abgelehnt ({ex.ErrorCode}, {ex.Classification}): {ex.Message}");
            throw new LoginRequiredException(L.T("Die Anmeldung bei Microsoft 365 ist abgelaufen ({0}).", account.EmailAddress), ex);
        }
    }

    /// <summary>Interaktive Anmeldung mit einem Fensterhandle als Elternfenster.</summary>
    public static Task LoginInteractiveAsync(MailAccount account, AppSettings settings, nint parentWindow, CancellationToken ct)
        => LoginInteractiveAsync(account, settings, (object)parentWindow, ct);

    /// <summary>Interaktive Anmeldung; trägt Kontokennung und Anmeldename am Konto ein.</summary>
    public static async Task LoginInteractiveAsync(MailAccount account, AppSettings settings, object? parent, CancellationToken ct)
    {
        string clientId = ClientIdOf(account, settings);
        if (string.IsNullOrWhiteSpace(clientId))
        {
            throw new InvalidOperationException(L.T("Für Microsoft 365 ist keine App-Registrierung (Client-Id) hinterlegt. Bitte in den Kontoeinstellungen oder in appsettings.json (Graph:ClientId) eintragen."));
        }
        IPublicClientApplication app = await AppAsync(clientId, TenantOf(account, settings)).ConfigureAwait(false);
        AuthenticationResult result;
        // "invalid_scope" (z. B. privates Microsoft-Konto ohne gemeinsame Postfächer): erneut mit den persönlichen Berechtigungen.
        try
        {
            result = await LoginAsync(app, account, parent, Scopes, DirectoryScopes, ct).ConfigureAwait(false);
        }
        catch (MsalServiceException ex) when (ex.ErrorCode == "invalid_scope")
        {
            Log.Info($"Microsoft 365 {account.EmailAddress}: {ex.Message} – Anmeldung als persönliches Konto");
            result = await LoginAsync(app, account, parent, PersonalScopes, [], ct).ConfigureAwait(false);
        }
        // The home account id is stored so that later silent calls can find this account directly,
        // without matching by username.
        account.MsalAccountId = result.Account.HomeAccountId.Identifier;
        account.LoginName = result.Account.Username ?? string.Empty;
        // The email address is filled from the login only if it was empty, so an address the user
        // entered is kept.
        if (string.IsNullOrWhiteSpace(account.EmailAddress))
        {
            account.EmailAddress = result.Account.Username ?? string.Empty;
        }
        account.NeedsLogin = false;
    }

    private static Task<AuthenticationResult> LoginAsync(IPublicClientApplication app, MailAccount account, object? parent, string[] scopes, string[] extraScopes, CancellationToken ct)
    {
        AcquireTokenInteractiveParameterBuilder builder = app.AcquireTokenInteractive(scopes)
            .WithExtraScopesToConsent(extraScopes)
            // Kontoauswahl bei jeder Anmeldung.
            .WithPrompt(Prompt.SelectAccount);
        builder = Platform.ConfigureInteractive(builder, parent);
        // The login name is preferred over the email address as the hint, because the two can
        // differ.
        string? loginHint = !string.IsNullOrWhiteSpace(account.LoginName) ? account.LoginName : account.EmailAddress;
        if (!string.IsNullOrWhiteSpace(loginHint))
        {
            builder = builder.WithLoginHint(loginHint);
        }
        return builder.ExecuteAsync(ct);
    }

    /// <summary>
    /// Anmeldename des Microsoft-Kontos. Fehlt er, wird er im Token-Cache gesucht: über die MSAL-Kontokennung oder –
    /// bei genau einem Treffer – über die Domäne der E-Mail-Adresse.
    /// </summary>
    public static async Task<string> GetLoginNameAsync(MailAccount account, AppSettings settings)
    {
        // A stored login name is returned unchanged, and non-Microsoft accounts return it even
        // when it is empty.
        if (account.LoginName.Length > 0 || account.Kind != AccountKind.Microsoft365)
        {
            return account.LoginName;
        }

        try
        {
            string clientId = ClientIdOf(account, settings);
            if (string.IsNullOrWhiteSpace(clientId))
            {
                return string.Empty;
            }
            IPublicClientApplication app = await AppAsync(clientId, TenantOf(account, settings)).ConfigureAwait(false);
            IAccount? msal = string.IsNullOrEmpty(account.MsalAccountId)
                ? null
                : await app.GetAccountAsync(account.MsalAccountId).ConfigureAwait(false);
            if (msal != null)
            {
                return msal.Username ?? string.Empty;
            }
            int at = account.EmailAddress.LastIndexOf('@');
            if (at < 0)
            {
                return string.Empty;
            }
            string domain = account.EmailAddress[(at + 1)..];
            // A domain match is accepted only when exactly one cached account has it. With two or
            // more, the result stays empty so that no other user's account is picked.
            List<IAccount> matching = (await app.GetAccountsAsync().ConfigureAwait(false))
                .Where(a => a.Username != null && a.Username.EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase))
                .ToList();
            return matching.Count == 1 ? matching[0].Username! : string.Empty;
        }
        catch (Exception ex)
        {
            // Every failure, including cache access, is reduced to an empty name, so the caller
            // never sees an exception.
            Log.Info($"Microsoft 365 {account.EmailAddress}: Anmeldename nicht ermittelt: {ex.Message}");
            return string.Empty;
        }
    }

    public static async Task LogoutAsync(MailAccount account, AppSettings settings)
    {
        string clientId = ClientIdOf(account, settings);
        // Without a client id or a stored account id there is nothing in the cache to remove.
        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrEmpty(account.MsalAccountId))
        {
            return;
        }
        IPublicClientApplication app = await AppAsync(clientId, TenantOf(account, settings)).ConfigureAwait(false);
        IAccount? msal = await app.GetAccountAsync(account.MsalAccountId).ConfigureAwait(false);
        if (msal != null)
        {
            // This removes the account from the shared token cache used by this client id and
            // tenant.
            await app.RemoveAsync(msal).ConfigureAwait(false);
        }
    }

    /// <summary>Plattformanteil der Anmeldung; wird beim Programmstart je Plattform gesetzt.</summary>
    public static GraphAuthPlatform Platform { get; set; } = GraphAuthPlatform.Desktop;

    /// <summary>Fehlercodes, bei denen die Zustimmung zu den Berechtigungen fehlt.</summary>
    private static readonly string[] ConsentErrors = ["AADSTS65001", "AADSTS65004", "AADSTS90094", "AADSTS90095"];
}
