/*
 * Fetches the latest release description from the license server, checks whether it is newer than
 * the running build, downloads the package into a per-version temp folder with a SHA-256 check,
 * and checks a separately fetched signature. All requests share one HttpClient that has no timeout
 * of its own. Release and signature requests get a 30-second limit linked to the caller's token,
 * while downloads run only under the caller's token. The skipped version and the automatic-check
 * switch persist in update.json and are reread on every access.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Profiles;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Eine durch den Lizenzserver gemeldete Version.</summary>
public sealed class ReleaseInfo
{
    public string Version { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public string DownloadUrl { get; set; } = string.Empty;
    public string SignatureUrl { get; set; } = string.Empty;
    public long Size { get; set; }
    public DateTime PublishedUtc { get; set; }

    /// <summary>
    /// The global:: prefix is needed because the Version property hides the System.Version type
    /// here. A string System.Version cannot parse, such as 2.1.0-beta, yields null; GetReleaseAsync
    /// rejects such a release and IsNewer treats it as not newer.
    /// </summary>
    public Version? ParsedVersion => global::System.Version.TryParse(Version, out var parsed) ? parsed : null;
}

/// <summary>Prüft über den Lizenzserver auf neue Versionen.</summary>
public static class UpdateService
{
    /// <summary>Abstand zwischen zwei automatischen Prüfungen.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromHours(24);

    private static readonly HttpClient Http = CreateHttp();
    /// <summary>
    /// Case-insensitive matching lets camelCase JSON fill these properties. Indentation only
    /// affects the update.json written by SaveState.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true, WriteIndented = true };

    /// <summary>Die aktuelle Version — eingebettet in die Assembly (InformationalVersion).</summary>
    public static string AppVersion
    {
        get
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(UpdateService).Assembly;
            var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            // Build metadata after a plus sign is dropped, so 2.3.1+abc becomes 2.3.1. Without the
            // attribute, the assembly version or 1.0 is used.
            if (!string.IsNullOrWhiteSpace(informational))
                return informational.Split('+')[0];
            return assembly.GetName().Version?.ToString() ?? "1.0";
        }
    }

    /// <summary>Version der laufenden Installation.</summary>
    public static Version CurrentVersion => Version.TryParse(AppVersion, out var version)
        ? version
        : (Assembly.GetEntryAssembly() ?? typeof(UpdateService).Assembly).GetName().Version ?? new Version(1, 0);

    /// <summary>
    /// Compares System.Version values, where a missing component ranks lower, so a release 2.3.0
    /// counts as newer than a current 2.3.
    /// </summary>
    public static bool IsNewer(ReleaseInfo release) => release.ParsedVersion is { } version && version > CurrentVersion;

    /// <summary>Plattform-Identifikator (osx-arm64/osx-x64). Der Update-Server bietet pro Version einen DMG je Architektur an.</summary>
    public static string MacPlatform =>
        RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "osx-arm64" : "osx-x64";

    private static HttpClient CreateHttp()
    {
        // With an infinite timeout, long downloads are not cut off; per-request limits come from
        // cancellation tokens instead.
        var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("IxneVio/" + AppVersion);
        return client;
    }

    /// <summary>
    /// Holt die aktuelle Version des Clients vom Lizenzserver.
    /// Liefert <c>null</c>, wenn keine Version vorhanden ist.</summary>
    /// <param name="serverUrl">Basis-URL des Lizenzservers</param>
    /// <param name="platform">Plattform-Identifikator (osx-arm64/osx-x64) — ohne Angabe wird keine Plattform übergeben</param>
    /// <returns>Versionsinformation oder null</returns>
    public static async Task<ReleaseInfo?> GetReleaseAsync(string? serverUrl, string? platform = null, CancellationToken ct = default)
    {
        // Without a server address no request is made, and null reports that there is no release.
        if (string.IsNullOrWhiteSpace(serverUrl))
            return null;

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Hitting the limit cancels the request with an OperationCanceledException, the same as
        // cancellation through the caller's token.
        timeout.CancelAfter(TimeSpan.FromSeconds(30));

        var plat = string.IsNullOrEmpty(platform) ? "" : "?platform=" + Uri.EscapeDataString(platform);
        // Trailing slashes are trimmed, so the base address works with or without one. The
        // platform query is added only when a platform is given.
        var url = serverUrl.Trim().TrimEnd('/') + "/api/ixnevio/release" + plat;
        using var response = await Http.GetAsync(url, timeout.Token).ConfigureAwait(false);
        // A 404 yields null. A 5xx status becomes a localized HttpRequestException that keeps the
        // status code. Any other failing status is thrown by EnsureSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null; // noch keine Client-Version hinterlegt
        if ((int)response.StatusCode >= 500)
            throw new HttpRequestException(L.T("Lizenzserver nicht erreichbar ({0})", (int)response.StatusCode), null, response.StatusCode);
        response.EnsureSuccessStatusCode();

        var body = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
        var release = JsonSerializer.Deserialize<ReleaseInfo>(body, JsonOptions);
        // A JSON null body, an unparseable version or an empty download address is rejected.
        // Malformed JSON throws a JsonException from the deserializer instead.
        if (release == null || release.ParsedVersion == null || release.DownloadUrl.Length == 0)
            throw new InvalidDataException(L.T("Die Antwort des Lizenzservers ist ungültig."));

        return release;
    }

    /// <summary>Öffentliche Versionshistorie auf dem Lizenzserver.</summary>
    public static string ChangelogUrl(string serverUrl) =>
        serverUrl.Trim().TrimEnd('/') + "/changelog/ixnevio";

    /// <summary>Stand der Update-Prüfung — welche Version zuletzt übersprungen wurde.</summary>
    private sealed class State
    {
        public string SkippedVersion { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, so a missing file or a missing property leaves automatic checks on.
        /// </summary>
        public bool AutoCheck { get; set; } = true;
    }

    private static string StatePath => Path.Combine(ProfileManager.AppDataFolder, "update.json");

    private static State LoadState()
    {
        try
        {
            if (File.Exists(StatePath))
                return JsonSerializer.Deserialize<State>(File.ReadAllText(StatePath), JsonOptions) ?? new State();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Only read, parse and access errors are caught. They are logged and defaults are
            // returned, so a corrupt file behaves like a missing one.
            Log.Error("Update-Prüfung: Stand lesen", ex);
        }
        return new State();
    }

    private static void SaveState(State state)
    {
        try
        {
            FileNames.CreatePrivateFolder(ProfileManager.AppDataFolder, true);
            File.WriteAllText(StatePath, JsonSerializer.Serialize(state, JsonOptions));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Write failures are only logged, so a skip or a change to the switch may silently not
            // persist.
            Log.Error("Update-Prüfung: Stand speichern", ex);
        }
    }

    /// <summary>
    /// Compares version strings ignoring case rather than parsed versions, so skipping 2.4 does not
    /// cover a release reported as 2.4.0.
    /// </summary>
    public static bool IsSkipped(ReleaseInfo release) =>
        string.Equals(LoadState().SkippedVersion, release.Version, StringComparison.OrdinalIgnoreCase);

    public static void Skip(ReleaseInfo release)
    {
        // This read-modify-write keeps the stored AutoCheck value and replaces any earlier skipped
        // version, so only one is stored.
        var state = LoadState();
        state.SkippedVersion = release.Version;
        SaveState(state);
    }

    /// <summary>Dauerhaft abgeschaltete automatische Prüfung — manuelle Prüfung ("Nach Updates suchen" im Menü) ist davon unberührt.</summary>
    public static bool AutoCheckEnabled
    {
        get => LoadState().AutoCheck;
        set
        {
            var state = LoadState();
            if (state.AutoCheck == value)
                return;
            state.AutoCheck = value;
            SaveState(state);
        }
    }

    /// <summary>Update-Politik dieser Installation: Maschinenvorgabe vor Umgebungsvariable vor Einstellung.</summary>
    public static UpdatePolicy Policy(AppSettings settings, string? machinePolicy = null)
    {
        // Sources that are null or only whitespace fall through to the next one. Example: with no
        // machine policy and the environment variable set to " Manuell ", trimming and
        // lower-casing give manuell, which maps to Manual. Unknown or absent values give Auto.
        var source = machinePolicy;
        if (string.IsNullOrWhiteSpace(source))
            source = Environment.GetEnvironmentVariable("IXNEVIO_UPDATES");
        if (string.IsNullOrWhiteSpace(source))
            source = settings.Updates;

        return source?.Trim().ToLowerInvariant() switch
        {
            "off" or "aus" or "false" or "0" or "none" => UpdatePolicy.Off,
            "manual" or "manuell" => UpdatePolicy.Manual,
            _ => UpdatePolicy.Auto
        };
    }

    /// <summary>
    /// Manual and Off disable automatic checks regardless of the stored switch; Auto still needs
    /// the switch to be on.
    /// </summary>
    public static bool AutoCheckActive(AppSettings settings, string? machinePolicy = null) =>
        Policy(settings, machinePolicy) == UpdatePolicy.Auto && AutoCheckEnabled;

    /// <summary>Lädt ein Release herunter und prüft die Prüfsumme. <paramref name="verify"/> wird vor der Rückgabe aufgerufen.</summary>
    /// <returns>Der lokale Pfad — vorhandene Datei wird wiederverwendet, wenn die Prüfsumme stimmt.</returns>
    public static async Task<string> DownloadAsync(
        ReleaseInfo release,
        IProgress<long> progress,
        CancellationToken ct,
        string defaultName,
        string[] extensions,
        Action<string>? verify = null)
    {
        // GetFileName strips directory parts from the server's file name, so the file stays inside
        // the download folder. A name without one of the given extensions is replaced by
        // defaultName.
        var name = Path.GetFileName(release.FileName);
        if (!extensions.Any(e => name.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
            name = defaultName;

        // The null-forgiving operator relies on Version being parseable.
        var directory = Path.Combine(Path.GetTempPath(), "IxneVio-Update", release.ParsedVersion!.ToString());
        Directory.CreateDirectory(directory);
        var target = Path.Combine(directory, name);

        // Vorhandene Datei wird nur wiederverwendet, wenn die Prüfsumme stimmt — sonst neu laden.
        if (File.Exists(target) && await HashOfAsync(target, ct).ConfigureAwait(false)
            == release.Sha256.ToLowerInvariant())
        {
            // HashOfAsync returns lowercase hex, which is why the expected hash is lowered.
            // Progress jumps straight to the full Size because nothing is transferred.
            progress.Report(release.Size);
            verify?.Invoke(target);
            return target;
        }

        // Data is written to a .part file and reaches the final name only after the hash matches,
        // so target never holds a partial or mismatching download.
        var part = target + ".part";
        string actual;
        try
        {
            using var response = await Http.GetAsync(release.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            await using var input = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            await using var output = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);

            var buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                // Hashing while writing avoids reading the file a second time. Progress reports
                // the cumulative byte count, not the chunk size.
                hash.AppendData(buffer, 0, read);
                total += read;
                progress.Report(total);
            }
            // Assigned inside the try so the using streams are disposed before the hash check,
            // delete and move below; otherwise those would meet a file still open with
            // FileShare.None.
            actual = Convert.ToHexStringLower(hash.GetHashAndReset());
        }
        catch (Exception)
        {
            // Any failure, including cancellation, removes the partial file before rethrowing.
            TryDelete(part);
            throw;
        }

        if (!string.Equals(actual, release.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            TryDelete(part);
            throw new InvalidDataException(L.T("Die heruntergeladene Datei ist beschädigt (Prüfsumme stimmt nicht). Bitte erneut versuchen."));
        }

        // Overwrite replaces a leftover target whose hash did not match. verify runs only on a
        // file with the expected hash.
        File.Move(part, target, overwrite: true);
        verify?.Invoke(target);
        return target;
    }

    /// <summary>Prüft vor der Installation die Signatur des Update-Pakets.
    /// Fehlt sie oder passt sie nicht zum Release, wird das Update nicht installiert.</summary>
    public static async Task VerifySignatureAsync(ReleaseInfo release, string platform, CancellationToken ct)
    {
        // A release without a signature address is refused outright.
        if (string.IsNullOrWhiteSpace(release.SignatureUrl))
            throw new InvalidDataException(L.T("Für dieses Update ist keine Signatur hinterlegt. Aus Sicherheitsgründen wird es nicht installiert."));

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(TimeSpan.FromSeconds(30));

        using var response = await Http.GetAsync(release.SignatureUrl, HttpCompletionOption.ResponseHeadersRead, timeout.Token)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        // 256 KB Obergrenze genügt weit für ein paar Zeilen JSON — ein größeres Paket ist unplausibel.
        if (response.Content.Headers.ContentLength > 262144)
            throw new InvalidDataException(L.T("Die Signatur des Updates hat ein unbekanntes Format."));

        // The header check fails only for a declared length above the limit, because a missing
        // length compares as false. That is why the byte count is checked again after reading.
        var bytes = await response.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
        if (bytes.Length > 262144)
            throw new InvalidDataException(L.T("Die Signatur des Updates hat ein unbekanntes Format."));

        // The success log line is written only if both calls return without throwing.
        var signature = UpdateSignature.Verify(bytes, null, null, null);
        UpdateSignature.EnsureMatches(signature, release, platform);
        Log.Info($"Update: Signatur von {release.Version} ({platform}) geprüft");
    }

    /// <summary>SHA-256 einer ganzen Datei als Hex-Zeichenkette.</summary>
    private static async Task<string> HashOfAsync(string path, CancellationToken ct)
    {
        await using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false));
    }

    /// <summary>Datei löschen, Fehler ignorieren.</summary>
    public static void TryDelete(string path)
    {
        // Only IO and access errors are ignored, and File.Delete raises no error for a missing
        // file.
        try { File.Delete(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}

/// <summary>Manifest eines Release zur Prüfung gegen die signierten Versionsinformationen.</summary>
public sealed class ReleaseManifest
{
    /// <summary>
    /// Product and Platform add to the Version, FileName and Sha256 fields that ReleaseInfo also
    /// carries.
    /// </summary>
    public string Product { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
}
