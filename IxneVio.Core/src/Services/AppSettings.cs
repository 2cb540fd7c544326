using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// appsettings.json next to the app - all fields optional, missing sections fall back to
/// empty/default values.
/// </summary>
public sealed class AppSettings
{
    public bool AllowDemo { get; set; }

    /// <summary>
    /// Whether the user may administer profiles; accepts a boolean, a number or a word such as "on" (see <see cref="FlexibleBoolConverter"/>).
    /// </summary>
    [JsonConverter(typeof(FlexibleBoolConverter))]
    public bool IsAdmin { get; set; }

    /// <summary>Test mode switch, see <see cref="TestMode"/>.</summary>
    public string Testmodus { get; set; } = string.Empty;

    /// <summary>"on" (casing not important).</summary>
    public bool TestMode => string.Equals(Testmodus?.Trim(), "on", StringComparison.OrdinalIgnoreCase);

    public GraphSettings Graph { get; set; } = new();
    public GoogleSettings Google { get; set; } = new();
    public HarborSettings MySecureHarbor { get; set; } = new();
    /// <summary>
    /// Zoom and Webex get different default redirect ports so both sign-ins can listen at once.
    /// </summary>
    public OAuthAppSettings Zoom { get; set; } = new() { RedirectPort = 53681 };
    public OAuthAppSettings Webex { get; set; } = new() { RedirectPort = 53682 };

    /// <summary>Defaults for the profile account creation dialog.</summary>
    public ProfileDefaults Defaults { get; set; } = new();

    /// <summary>License key and email for the server based license check.</summary>
    public string LicenseKey { get; set; } = string.Empty;
    public string LicenseEmail { get; set; } = string.Empty;
    public string LicenseApiUrl { get; set; } = "https://license.mailvendor.example";
    /// <summary>Server of the appointment booking service.</summary>
    public string BookingServerUrl { get; set; } = "https://appointments.mailvendor.example";
    public FeedbackSettings Feedback { get; set; } = new();
    /// <summary>Language tag ("de", "EN");  empty = system language.</summary>
    public string Language { get; set; } = string.Empty;
    /// <summary>Default for whether delegated mailboxes are synchronized.</summary>
    public bool SyncDelegatedMailboxes { get; set; } = true;
    public bool SyncSharedMailboxes { get; set; } = true;

    /// <summary>"Auto", "Yes" or "No".</summary>
    public string Updates { get; set; } = "Auto";

    /// <summary>
    /// A copy of these settings with another license server address.
    /// </summary>
    public AppSettings WithLicenseApiUrl(string url)
    {
        // MemberwiseClone copies only this object; nested settings such as Graph or Feedback are
        // shared with the original.
        var copy = (AppSettings)MemberwiseClone();
        copy.LicenseApiUrl = url;
        return copy;
    }

    public static AppSettings Load()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        try
        {
            if (File.Exists(file))
            {
                // Case-insensitive names, comments and trailing commas make a hand-edited file
                // load.
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
                // A file holding only "null" also yields defaults.
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(file), options) ?? new AppSettings();
            }
        }
        catch (JsonException)
        {
            // Defective file: fall back to defaults
        }
        return new AppSettings();
    }
}

/// <summary>Reads a flag as a JSON boolean, a number or a word such as "on", "ja" or "yes".</summary>
public sealed class FlexibleBoolConverter : JsonConverter<bool>
{
    public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Only true, nonzero integers and the listed words (after trim and lower-casing) give
        // true; null, false, other words, fractions and objects give false.
        return reader.TokenType switch
        {
            JsonTokenType.True => true,
            JsonTokenType.String => reader.GetString()?.Trim().ToLowerInvariant()
                is "true" or "on" or "1" or "ja" or "yes",
            JsonTokenType.Number => reader.TryGetInt64(out var n) && n != 0,
            _ => false,
        };
    }

    public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
        => writer.WriteBooleanValue(value);
}

public sealed class GraphSettings
{
    public string ClientId { get; set; } = string.Empty;
    public string TenantId { get; set; } = "organizations";
}

public sealed class OAuthAppSettings
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public int RedirectPort { get; set; }
}

public sealed class GoogleSettings
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>Access type of quick meetings, e.g. OPEN or TRUSTED.</summary>
    public string MeetAccessType { get; set; } = "OPEN";
}

public sealed class HarborSettings
{
    public string WebClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
}

public sealed class FeedbackSettings
{
    /// <summary>
    /// Who may send feedback: "Email", "License" or another value.
    /// </summary>
    public string Access { get; set; } = "Email";
    public string ServerUrl { get; set; } = "https://support.mailvendor.example";

    /// <summary>
    /// Access matching neither "License" nor "Email" makes both checks false.
    /// </summary>
    public bool RequiresLicense => string.Equals(Access, "License", StringComparison.OrdinalIgnoreCase);

    public bool UsesEmail => string.Equals(Access, "Email", StringComparison.OrdinalIgnoreCase);
}

public sealed class ProfileDefaults
{
    public string MongoConnectionString { get; set; } = "mongodb://localhost:27017";
}
