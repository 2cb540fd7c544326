using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// One of Outlook's rules, as the import hands it over: what it is called
/// and where it came from, with the rule itself in the shape IxneVio
/// stores it.
/// </summary>
public sealed class OutlookRule {
    /// <summary>
    /// The stored rule's name may differ from Outlook's own; OriginalName keeps the latter for
    /// display.
    /// </summary>
    public required IxneVio.Model.MailRule Rule { get; init; }

    /// <summary>Its own name in Outlook, when <see cref="Rule"/> carries
    /// another one.</summary>
    public string OriginalName { get; set; } = string.Empty;

    /// <summary>The mailbox whose Outlook rules this came from.</summary>
    public string Mailbox { get; init; } = string.Empty;

    /// <summary>The e-mail address taken from the rule.</summary>
    public string AccountAddress { get; set; } = string.Empty;

    public bool Enabled { get; set; }
    /// <summary>
    /// Read by code outside these files; only the flag is set here.
    /// </summary>
    public bool Broader { get; set; }

    /// <summary>What part of the rule could not be carried across.</summary>
    public List<string> Omitted { get; } = [];

    /// <summary>The folder the rule puts its mail away in; empty for a
    /// rule that does not move mail.</summary>
    public string FolderPath { get; set; } = string.Empty;

    /// <summary>Why it is not importable, when it is not.</summary>
    public string? Error { get; set; }
}
