/*
 * Defines the JSON shape of an account transfer package and the result type of applying one. A
 * TransferPackage holds package-level flags, a list of TransferAccount snapshots and a list of
 * HTML signatures. Each account nests its all-inboxes options and per-sender signature overrides.
 * Every property has a short JSON key, so the key strings, not the C# names, fix the serialized
 * format, and changing one stops older packages from filling that property.
 */
using System.Text.Json.Serialization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Portable snapshot of one account. Property names are deliberately short to keep the package compact.
/// </summary>
public sealed class TransferAccount
{
    /// <summary>
    /// Keys only need to be unique within one class, which is why short keys such as "n" and "k"
    /// recur in other types here. Initializers act as defaults, because System.Text.Json constructs
    /// the object first and then sets only the keys present in the JSON.
    /// </summary>
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("k")] public AccountKind Kind { get; set; }
    [JsonPropertyName("s")] public string SenderName { get; set; } = string.Empty;
    [JsonPropertyName("e")] public string EmailAddress { get; set; } = string.Empty;
    [JsonPropertyName("r")] public string ReplyTo { get; set; } = string.Empty;
    [JsonPropertyName("on")] public bool Enabled { get; set; } = true;
    [JsonPropertyName("ih")] public string IncomingHost { get; set; } = string.Empty;
    [JsonPropertyName("ip")] public int IncomingPort { get; set; }
    [JsonPropertyName("is")] public ConnectionSecurity IncomingSecurity { get; set; }
    [JsonPropertyName("u")] public string UserName { get; set; } = string.Empty;
    /// <summary>
    /// The incoming password is carried as a plain string property in the package.
    /// </summary>
    [JsonPropertyName("pw")] public string Password { get; set; } = string.Empty;
    [JsonPropertyName("oh")] public string SmtpHost { get; set; } = string.Empty;
    [JsonPropertyName("op")] public int SmtpPort { get; set; }
    [JsonPropertyName("os")] public ConnectionSecurity SmtpSecurity { get; set; }
    [JsonPropertyName("oa")] public bool SmtpRequiresAuthentication { get; set; } = true;
    /// <summary>
    /// Defaults to true, so a package without "oi" makes SMTP reuse the incoming credentials rather
    /// than the separate SmtpUserName and SmtpPassword.
    /// </summary>
    [JsonPropertyName("oi")] public bool SmtpUseIncomingCredentials { get; set; } = true;
    [JsonPropertyName("ou")] public string SmtpUserName { get; set; } = string.Empty;
    [JsonPropertyName("opw")] public string SmtpPassword { get; set; } = string.Empty;
    [JsonPropertyName("t")] public string TenantId { get; set; } = string.Empty;
    [JsonPropertyName("c")] public string ClientId { get; set; } = string.Empty;
    [JsonPropertyName("ln")] public string LoginName { get; set; } = string.Empty;
    [JsonPropertyName("sal")] public bool ShowAliasInList { get; set; }
    [JsonPropertyName("rd")] public int RemoveFromServerDays { get; set; }
    [JsonPropertyName("sj")] public bool SyncJunk { get; set; }
    [JsonPropertyName("ac")] public bool AcceptAllCertificates { get; set; }
    [JsonPropertyName("sh")] public List<string> SharedMailboxes { get; set; } = [];
    [JsonPropertyName("dm")] public List<string> DiscoveredMailboxes { get; set; } = [];
    [JsonPropertyName("st")] public List<string> SharedTypeMailboxes { get; set; } = [];
    [JsonPropertyName("al")] public List<string> Aliases { get; set; } = [];
    [JsonPropertyName("si")] public int SyncIntervalMinutes { get; set; } = 1;
    [JsonPropertyName("qp")] public int QuickPollSeconds { get; set; } = 30;
    /// <summary>
    /// A missing "od" yields -1, not 0.
    /// </summary>
    [JsonPropertyName("od")] public int OfflineDays { get; set; } = -1;
    [JsonPropertyName("om")] public int OfflineMonths { get; set; } = 12;
    [JsonPropertyName("lo")] public bool LeaveOnServer { get; set; } = true;
    [JsonPropertyName("ss")] public bool SaveSentOnServer { get; set; } = true;
    [JsonPropertyName("id")] public bool UseIdle { get; set; } = true;
    /// <summary>
    /// Unlike the list properties, this has no initializer, so it stays null when "ai" is absent
    /// from the JSON.
    /// </summary>
    [JsonPropertyName("ai")] public TransferAllInboxes AllInboxes { get; set; }
    /// <summary>
    /// Both signature indexes default to -1 when their keys are missing.
    /// </summary>
    [JsonPropertyName("sn")] public int SignatureNew { get; set; } = -1;
    [JsonPropertyName("sr")] public int SignatureReply { get; set; } = -1;
    [JsonPropertyName("sa")] public List<TransferSenderSignature> SenderSignatures { get; set; } = [];
}

public sealed class TransferAllInboxes
{
    [JsonPropertyName("x")] public bool OwnExcluded { get; set; }
    [JsonPropertyName("k")] public int OwnColor { get; set; }
    /// <summary>
    /// Each entry pairs one mailbox string with an inclusion flag and a colour.
    /// </summary>
    [JsonPropertyName("m")] public List<TransferMailboxOption> Mailboxes { get; set; } = [];
}

public sealed class TransferMailboxOption
{
    [JsonPropertyName("a")] public string Mailbox { get; set; } = string.Empty;
    [JsonPropertyName("i")] public bool Included { get; set; }
    [JsonPropertyName("k")] public int Color { get; set; }
}

/// <summary>Signature override for a single sender address.</summary>
public sealed class TransferSenderSignature
{
    [JsonPropertyName("a")] public string Address { get; set; } = string.Empty;
    /// <summary>
    /// Nullable so that an absent key stays null and can be told apart from an explicit value such
    /// as 0.
    /// </summary>
    [JsonPropertyName("n")] public int? SignatureNew { get; set; }
    [JsonPropertyName("r")] public int? SignatureReply { get; set; }
}

/// <summary>HTML-signature entry carried across devices.</summary>
public sealed class TransferSignature
{
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("h")] public string Html { get; set; } = string.Empty;
}

/// <summary>The package payload.</summary>
public sealed class TransferPackage
{
    [JsonPropertyName("v")] public int Version { get; set; } = 1;
    /// <summary>
    /// Set at construction, so a package read without "ts" carries the time it was deserialized
    /// rather than the time it was created.
    /// </summary>
    [JsonPropertyName("ts")] public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Nullable so that a package without "as" leaves the setting as null instead of false.
    /// </summary>
    [JsonPropertyName("as")] public bool? AutoSignature { get; set; }
    [JsonPropertyName("ws")] public bool WithSignatures { get; set; }
    [JsonPropertyName("l")] public string? Language { get; set; }
    [JsonPropertyName("a")] public List<TransferAccount> Accounts { get; set; } = [];
    [JsonPropertyName("g")] public List<TransferSignature> Signatures { get; set; } = [];
}

/// <summary>
/// Added and Updated hold MailAccount objects, while Skipped holds plain strings.
/// AutoSignatureChanged is optional and defaults to false when callers omit it.
/// </summary>
public sealed record TransferResult(
    List<MailAccount> Added,
    List<string> Skipped,
    List<MailAccount> Updated,
    int SignaturesAdded,
    int SignaturesUpdated,
    bool AutoSignatureChanged = false);
