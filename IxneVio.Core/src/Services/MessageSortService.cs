using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>A mail in the list: its conversation header or one message.</summary>
public sealed record MessageRow(string? Group = null, MailItem? Item = null);

/// <summary>Everything the sort needs besides the folder's mails.</summary>
public sealed record MessageRowOptions
{
    public MessageSort Sort { get; init; }
    public bool Descending { get; init; }
    /// <summary>Emit a group header row before a group's first mail (Stack / Account).</summary>
    public bool ShowGroups { get; init; } = true;
    /// <summary>§9.4: conversation view (FWD:-tolerant) or pure flat (FW: separate).</summary>
    public bool Conversations { get; init; }
    /// <summary>Replace the sender column by the recipients in Sent/Drafts/Archive.</summary>
    public bool ShowRecipients { get; init; }
    /// <summary>Folder display name: for Timeline singleton rows (period names).</summary>
    public Func<string, string>? FolderName { get; init; }
    /// <summary>E-Mail Domain name for received rows in the across-account list.</summary>
    public Func<MailItem, string>? AliasName { get; init; }
}
