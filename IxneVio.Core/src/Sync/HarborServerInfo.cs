/*
 * Describes a MySecureHarbor server as read from its well-known document. Parse checks the JSON
 * and turns it into immutable values for sign-in (issuer, client ids, scopes) and for the JMAP,
 * IMAP and SMTP endpoints. Malformed JSON, an issuer failing HarborAuth.IsSecureUrl or a missing
 * native client id raise FormatException. Optional values that fail their checks are dropped to
 * empty or null instead. Relative URLs are resolved against the address the document came from.
 */
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;


namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Inhalt von /.well-known/mysecureharbor:<br/>
/// der Aussteller, die Client-Kennungen, die Bereiche, die JMAP-Sitzung, die IMAP- und SMTP-Endpunkte,
/// die SASL-Verfahren und die Seite für App-Passwörter.
/// </summary>
public sealed class HarborServerInfo
{
    public const string WellKnownPath = "/.well-known/mysecureharbor";
    public const string DefaultScopes = "openid profile email offline_access msh.mail";

    public string Source { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public string Issuer { get; init; } = string.Empty;
    public string Scopes { get; init; } = DefaultScopes;
    public string NativeClientId { get; init; } = string.Empty;
    public string WebClientId { get; init; } = string.Empty;
    public string JmapSessionUrl { get; init; } = string.Empty;
    public HarborEndpoint? Imap { get; init; }
    public HarborEndpoint? Smtp { get; init; }
    public HarborEndpoint? SmtpStartTls { get; init; }
    public IReadOnlyList<string> Sasl { get; init; } = Array.Empty<string>();
    public string AppPasswordsUrl { get; init; } = string.Empty;
    /// <summary>
    /// Falls back to Source itself when it is not an absolute URI.
    /// </summary>
    public string Host => Uri.TryCreate(Source, UriKind.Absolute, out var uri) ? uri.Host : Source;

    public static HarborServerInfo Parse(string json, Uri source)
    {
        JsonDocument document;
        // JSON errors are rewrapped so callers handle a single FormatException, keeping the
        // original as inner exception.
        try { document = JsonDocument.Parse(json); }
        catch (JsonException ex) { throw new FormatException(L.T("Die Serverbeschreibung von MySecureHarbor ist ungültig."), ex); }
        // All values are copied out as strings or arrays, so the document can be disposed on
        // return.
        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
                throw new FormatException(L.T("Die Serverbeschreibung von MySecureHarbor ist ungültig."));

            // The trailing slash is trimmed; OidcMetadata.Parse trims the same way before
            // comparing issuers.
            var issuer = Str(root, "issuer").TrimEnd('/');
            if (!HarborAuth.IsSecureUrl(issuer))
                throw new FormatException(L.T("Die Serverbeschreibung von MySecureHarbor nennt keinen gültigen Aussteller (HTTPS)."));
            var clientId = Str(root, "nativeClientId");
            if (clientId.Length == 0)
                throw new FormatException(L.T("Die Serverbeschreibung von MySecureHarbor nennt keinen Client für IxneVio."));

            var jmap = root.TryGetProperty("jmap", out var jmapElement) ? Absolute(Str(jmapElement, "sessionUrl"), source) : string.Empty;
            // An insecure JMAP URL is dropped rather than failing the whole description.
            if (jmap.Length > 0 && !HarborAuth.IsSecureUrl(jmap)) jmap = string.Empty;
            var passwords = Absolute(Str(root, "appPasswordsUrl"), source);

            return new HarborServerInfo
            {
                Source = source.ToString(),
                Version = root.TryGetProperty("version", out var version) ? version.ToString() : string.Empty,
                Issuer = issuer,
                Scopes = Str(root, "scopes") is { Length: > 0 } scopes ? scopes : DefaultScopes,
                NativeClientId = clientId,
                WebClientId = Str(root, "webClientId"),
                JmapSessionUrl = jmap,
                Imap = Endpoint(root, "imap"),
                Smtp = Endpoint(root, "smtp"),
                SmtpStartTls = Endpoint(root, "smtpStartTls"),
                Sasl = root.TryGetProperty("sasl", out var sasl) && sasl.ValueKind == JsonValueKind.Array
                    ? sasl.EnumerateArray().Where(s => s.ValueKind == JsonValueKind.String).Select(s => s.GetString()!.ToUpperInvariant()).ToArray()
                    : Array.Empty<string>(),
                AppPasswordsUrl = HarborAuth.IsSecureUrl(passwords) ? passwords : string.Empty,
            };
        }
    }

    /// <summary>
    /// Trims and lower-cases before matching, so " SSL/TLS " gives SslTls; anything unrecognised,
    /// including empty, gives Auto.
    /// </summary>
    public static ConnectionSecurity SecurityOf(string text) => text.Trim().ToLowerInvariant() switch
    {
        "ssl" or "tls" or "ssl/tls" or "implicit" => ConnectionSecurity.SslTls,
        "starttls" => ConnectionSecurity.StartTls,
        _ => ConnectionSecurity.Auto,
    };

    /// <summary>
    /// Returns null when the entry is missing, not an object, has no host, or has a port that is
    /// not an integer in 1..65535.
    /// </summary>
    private static HarborEndpoint? Endpoint(JsonElement root, string name)
    {
        if (!root.TryGetProperty(name, out var e) || e.ValueKind != JsonValueKind.Object) return null;
        var host = Str(e, "host");
        var port = e.TryGetProperty("port", out var p) && p.ValueKind == JsonValueKind.Number && p.TryGetInt32(out var value) ? value : 0;
        return host.Length == 0 || port is <= 0 or > 65535 ? null
            : new HarborEndpoint { Host = host, Port = port, Security = SecurityOf(Str(e, "security")) };
    }

    private static string Absolute(string url, Uri source)
    {
        if (url.Length == 0) return string.Empty;
        if (Uri.TryCreate(url, UriKind.Absolute, out var absolute) && absolute.Scheme is "http" or "https") return absolute.ToString();
        return Uri.TryCreate(source, url, out var relative) ? relative.ToString() : string.Empty;
    }

    /// <summary>
    /// Values are trimmed; a non-object element or a non-string property yields "".
    /// </summary>
    internal static string Str(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString()?.Trim() ?? string.Empty : string.Empty;
}

public sealed class HarborEndpoint
{
    public string Host { get; init; } = string.Empty;
    public int Port { get; init; }
    public ConnectionSecurity Security { get; init; }
}
