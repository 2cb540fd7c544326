using System;
using System.Collections.Generic;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Knoten der vereinigten Sidebar: Überschrift, Favorit, virtueller Ordner
/// oder ein Ordner eines Kontos.
/// </summary>
public sealed class MailFolderNode
{
    /// <summary>
    /// The key identifies the node in the tree, independent of its title.
    /// </summary>
    public required string Key { get; init; }
    public required string Title { get; init; }
    public FolderIcon Icon { get; init; }
    public bool IsHeader { get; init; }
    public FolderItem? Folder { get; init; }
    public MailAccount? Account { get; init; }
    public bool IsAllInboxes { get; init; }
    /// <summary>
    /// Headers and accounts hold their child nodes here. The list is filled after construction.
    /// </summary>
    public List<MailFolderNode> Children { get; } = [];
}

/// <summary>
/// Optionen für den Aufbau der Sidebar: gespeicherte Reihenfolgen der
/// Favoriten und Postfächer sowie ein Filter für ausgeblendete Ordner.
/// </summary>
public sealed record MailFolderTreeOptions
{
    /// <summary>
    /// A null value means no order has been stored.
    /// </summary>
    public List<string>? FavoriteOrder { get; init; }
    public List<string>? MailboxOrder { get; init; }
    /// <summary>
    /// When this is null, no folder is filtered out.
    /// </summary>
    public Func<FolderItem, bool>? Hide { get; init; }
}
