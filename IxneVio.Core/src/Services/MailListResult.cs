using WelnoTix.MailClient.IxneVio.Model;
using System.Collections.Generic;



namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Aggregated result of the mail list query: items with presentation options.
/// </summary>
public sealed record MailListResult
{
    /// <summary>Mail items to display.</summary>
    public required List<MailItem> Items { get; init; }

    /// <summary>Window title to display while the window is open.</summary>
    public required string Title { get; init; }

    /// <summary>If true display the folder name instead of date/time in each item.</summary>
    public bool ShowFolderNames { get; init; }

    /// <summary>Optional footer text displayed below the list.</summary>
    public string? Footer { get; init; }

    /// <summary>If true the footer is clickable.</summary>
    public bool FooterClickable { get; init; }

    /// <summary>If true, the item subtitle displays the recipient address instead of the sender.</summary>
    public bool ShowRecipients { get; init; }

    /// <summary>Text displayed when no items are available.</summary>
    public required string EmptyText { get; init; }
}
