using System.Collections.Generic;
using WelnoTix.MailClient.IxneVio.Model;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Holds the current compose context including draft, proposals, and forwarded items.
/// </summary>
public sealed class ComposeContext
{
    /// <summary>
    /// Set only at construction; null when composing a new message.
    /// </summary>
    public MailItem? Original { get; init; }
    public MimeMessage? OriginalMessage { get; init; }
    /// <summary>
    /// Set only at construction; ForwardedItems is mutable.
    /// </summary>
    public bool Forward { get; init; }
    public List<MailItem> ForwardedItems { get; } = new();
    public MailItem? Draft { get; set; }
    /// <summary>
    /// Created empty and never replaced; callers add items to it.
    /// </summary>
    public List<string> Proposals { get; } = new();
}
