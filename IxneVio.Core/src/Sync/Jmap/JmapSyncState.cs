using System;

namespace WelnoTix.MailClient.IxneVio.Sync.Jmap;

/// <summary>
/// Per-account JMAP sync state persisted between runs.
/// </summary>
public sealed class JmapSyncState
{
    /// <summary>
    /// Last <c>Email/changes</c> state ("string" per JMAP spec).
    /// </summary>
    public string EmailState { get; set; } = string.Empty;

    /// <summary>
    /// Optional lower bound on what we've cached (UTC).
    /// </summary>
    public DateTime? CachedSinceUtc { get; set; }

    /// <summary>
    /// Storage key for this account's record; the "jmap:" prefix is prepended to the id unchanged,
    /// e.g. "abc" becomes "jmap:abc".
    /// </summary>
    public static string Key(string accountId) => "jmap:" + accountId;
}
