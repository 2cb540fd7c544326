using System;
using System.Text.Json;

namespace WelnoTix.MailClient.IxneVio.Sync.Jmap;

/// <summary>
/// Thrown when a JMAP method call responds with an <c>error</c> object, or when the HTTP
/// transport fails. <paramref name="Type"/> is the RFC 8621 §3.6 error type (e.g.
/// <c>accountNotFound</c>, <c>cannotCalculateChanges</c>, <c>stateMismatch</c>).
/// </summary>
public sealed class JmapException : Exception
{
    /// <summary>
    /// The type defaults to an empty string, so callers raising transport failures can omit it; an
    /// empty Type then marks a failure with no JMAP error type rather than a null.
    /// </summary>
    public JmapException(string message, string type = "") : base(message)
    {
        Type = type;
    }

    /// <summary>
    /// Holds the server's error type string as given, so callers can branch on values such as
    /// stateMismatch.
    /// </summary>
    public string Type { get; }
}

/// <summary>
/// RFC 8620 §2 session object. Every reachable endpoint URL is absolute, never a
/// relative path.
/// </summary>
public sealed class JmapSession
{
    /// <summary>Absolute URL for all JMAP method calls (RFC 8620 §2), <c>POST</c>.</summary>
    public string ApiUrl { get; init; } = string.Empty;
    /// <summary>Absolute URI template for blob downloads (RFC 8620 §2).</summary>
    public string DownloadUrl { get; init; } = string.Empty;
    /// <summary>Absolute URI template for blob uploads (RFC 8620 §2).</summary>
    public string UploadUrl { get; init; } = string.Empty;
    /// <summary>Absolute URI template for the EventSource push stream (RFC 8620 §7.3).</summary>
    public string EventSourceUrl { get; init; } = string.Empty;
    /// <summary>The account id (RFC 8620 §1.2), e.g. <c>"ub"</c> in Stalwart's examples.</summary>
    public string AccountId { get; init; } = string.Empty;
    /// <summary>RFC 8620 §2 <c>maxObjectsInGet</c> — e.g. Stalwart advertises 500.</summary>
    public int MaxObjectsInGet { get; init; } = 500;
    /// <summary>RFC 8620 §2 <c>maxObjectsInSet</c> — e.g. Stalwart advertises 500.</summary>
    public int MaxObjectsInSet { get; init; } = 500;
    /// <summary>RFC 8620 §2 <c>maxCallsInRequest</c> — e.g. Stalwart advertises 16.</summary>
    public int MaxCallsInRequest { get; init; } = 16;
    /// <summary>RFC 8621 §1.2 <c>urn:ietf:params:jmap:mail.hasSubmission</c> — whether this account supports <c>EmailSubmission/set</c>.</summary>
    public bool CanSubmit { get; init; }
}
