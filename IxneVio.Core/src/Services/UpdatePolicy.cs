using System.Net.Http.Headers;
using System.Text.Json;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Auto is the zero value, so an unset policy checks for updates on launch and applies them at
/// once.
/// </summary>
public enum UpdatePolicy
{
    /// <summary>Check on launch and apply at once.</summary>
    Auto,

    /// <summary>Check on launch, apply on request only.</summary>
    Manual,

    /// <summary>No automatic checks.</summary>
    Off
}
