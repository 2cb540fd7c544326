using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// One folder in the tree, with its child entries.  The node it paints from
/// is reachable as <see cref="Node"/>.
/// </summary>
public sealed class FolderEntry : Observable
{
  private bool _isExpanded;
  private string _count = string.Empty;

  /// <summary>Child entries — the source for the tree.</summary>
  public ObservableCollection<FolderEntry> Children { get; } = new();

  /// <summary>
  /// Builds the whole subtree up front, one entry per node, keeping the node's child order.
  /// </summary>
  public FolderEntry(MailFolderNode node)
  {
    Node = node;
    foreach (var child in node.Children)
      Children.Add(new FolderEntry(child));
  }

  /// <summary>The node this entry paints from — key, title, icon, counter.</summary>
  public MailFolderNode Node { get; }
  /// <summary>
  /// These read through Node on every get and raise nothing. Only Count and IsExpanded notify the
  /// view when they change.
  /// </summary>
  public string Key => Node.Key;
  public string Title => Node.Title;
  public Symbol Icon => SymbolOf(Node.Icon);
  public FontWeight Weight => Node.IsHeader ? FontWeight.SemiBold : FontWeight.Normal;

  /// <summary>The folder's counter against the current lens; empty hides it.</summary>
  public string Count
  {
    get => _count;
    set => Set(ref _count, value);
  }

  /// <summary>The folder's open/closed state.</summary>
  public bool IsExpanded
  {
    get => _isExpanded;
    set => Set(ref _isExpanded, value);
  }

  /// <summary>
  /// The id of the folder whose messages this entry shows; a fixed id
  /// stands in for the aggregate of all inboxes.
  /// </summary>
  public string? FolderId =>
    Node.IsAllInboxes ? "virtual:inboxes" : Node.Folder?.Id;

  /// <summary>
  /// Pre-order: this entry comes first, then each child's subtree in turn. A with children B
  /// (holding C) and D yields A, B, C, D.
  /// </summary>
  public IEnumerable<FolderEntry> SelfAndDescendants() =>
    Children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);

  /// <summary>
  /// Any icon not listed here falls back to the plain folder symbol.
  /// </summary>
  private static Symbol SymbolOf(FolderIcon icon) => icon switch
  {
    FolderIcon.Outbox => Symbol.MailArrowForward,
    FolderIcon.Drafts => Symbol.Document,
    FolderIcon.Sent => Symbol.MailArrowForward,
    FolderIcon.Star => Symbol.Star,
    FolderIcon.Junk => Symbol.Prohibited,
    FolderIcon.Trash => Symbol.Delete,
    FolderIcon.Archive => Symbol.Archive,
    _ => Symbol.Folder,
  };
}
