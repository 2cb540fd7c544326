using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Common;
using System;
using System.Collections.Generic;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// One row of the mail list: either a message or a group header, carrying
/// the message and the conditional text the row binds to.
/// </summary>
public sealed class MessageEntry : Observable
{
  private MailItem? _item;
  private int _count;
  private bool _collapsed;

  public MessageEntry(MessageRow row, bool showRecipients,
                      Func<string, string?>? folderName,
                      Func<MailItem, string?>? aliasName)
  {
    Group = row.Group;
    ShowRecipients = showRecipients;
    FolderName = folderName;
    AliasName = aliasName;
    // Assigned to the field directly. Nothing is bound yet, so no change needs raising.
    _item = row.Item;
  }

  #region row kind

  /// <summary>The grouping value this row reports, or null for a message.</summary>
  public string? Group { get; }
  /// <summary>
  /// Group has no setter, so a row's kind is fixed when the row is made.
  /// </summary>
  public bool IsGroup => Group != null;
  public bool IsMessage => Group == null;

  /// <summary>The size of the group the row reports; zero for a message.</summary>
  public int Count
  {
    get => _count;
    set
    {
      // CountText reads _count, so it is raised after Set has stored the value. It is raised even
      // when Set found no change.
      Set(ref _count, value);
      Raise(nameof(CountText));
    }
  }

  /// <summary>
  /// The count behind the group header ("(120)") — empty for a message,
  /// which has none.
  /// </summary>
  public string CountText => IsGroup ? $"({_count})" : string.Empty;

  /// <summary>Whether the group hides its messages until opened.</summary>
  public bool IsCollapsed
  {
    get => _collapsed;
    set
    {
      // Chevron reads _collapsed, so it is raised after the store, like CountText.
      Set(ref _collapsed, value);
      Raise(nameof(Chevron));
    }
  }

  /// <summary>The group's way of asking to be opened or closed.</summary>
  public Symbol Chevron => _collapsed ? Symbol.ChevronRight : Symbol.ChevronDown;

  /// <summary>The messages a collapsed group holds back, in their list order.</summary>
  public List<MessageEntry> Hidden { get; } = new();

  private bool ShowRecipients { get; }
  private Func<string, string?>? FolderName { get; }
  private Func<MailItem, string?>? AliasName { get; }

  #endregion

  #region binding target

  /// <summary>The message the row shows — null on a group header.</summary>
  public MailItem? Item
  {
    get => _item;
    set
    {
      // Replacing the item raises every property that reads _item, even when Set found the item
      // unchanged. A new property derived from _item must have its name added here, or bound rows
      // keep the old value.
      Set(ref _item, value);
      foreach (var name in new[] { nameof(Sender), nameof(Subject), nameof(Date),
                                   nameof(Preview), nameof(Weight),
                                   nameof(UnreadBarVisible), nameof(HasAttachment),
                                   nameof(IsImportant), nameof(IsReplied),
                                   nameof(IsForwarded), nameof(IsFlagged),
                                   nameof(IsCompleted),
                                   nameof(ShowAttachment), nameof(ShowImportant),
                                   nameof(ShowReplied), nameof(ShowForwarded),
                                   nameof(ShowFlagged), nameof(ShowCompleted),
                                   nameof(ToText), nameof(CcText), nameof(ReceivedText),
                                   nameof(SentText), nameof(SizeText),
                                   nameof(CategoriesText), nameof(FolderText),
                                   nameof(AliasText), nameof(AliasLine),
                                   nameof(AliasVisible), nameof(ReadSymbol),
                                   nameof(ImportanceSymbol), nameof(ImportanceVisible),
                                   nameof(FlagSymbol), nameof(FlagVisible) })
        Raise(name);
    }
  }

  /// <summary>
  /// Like the other item-based text, this is empty on a group header.
  /// </summary>
  public string Sender =>
    _item is null ? string.Empty : MessageRows.SenderText(_item, ShowRecipients);

  /// <summary>The subject, with the path prefix of a foreign folder.</summary>
  public string Subject =>
    _item is null ? string.Empty : MessageRows.SubjectText(_item, FolderName?.Invoke(_item.FolderId));

  /// <summary>
  /// Formatted against the clock at read time. The text moves on only when the view reads it again,
  /// for example after Item is raised.
  /// </summary>
  public string Date =>
    _item is null ? string.Empty : MessageRows.FormatDate(_item.ReceivedUtc, DateTime.Now);

  /// <summary>The body excerpt.</summary>
  public string Preview => _item?.Preview ?? string.Empty;

  /// <summary>Unread rows are bold when that is enabled.</summary>
  public FontWeight Weight =>
    _item is { IsRead: false } && UnreadBold ? FontWeight.Bold : FontWeight.Normal;

  #endregion

  #region conditional pieces

  /// <summary>The brush of the unread marker.</summary>
  public IBrush? UnreadBarBrush { get; init; }

  /// <summary>Visible only on an unread row.</summary>
  public bool UnreadBarVisible => UnreadBarBrush != null && _item is { IsRead: false };

  /// <summary>The item's own attachment flag.</summary>
  public bool HasAttachment => _item?.HasAttachments == true;

  /// <summary>
  /// Only High counts as important. Low still shows an importance symbol, through
  /// ImportanceVisible.
  /// </summary>
  public bool IsImportant => _item?.Importance == Importance.High;
  /// <summary>
  /// A message that is both answered and forwarded is not counted as replied. Only the forwarded
  /// mark shows for it.
  /// </summary>
  public bool IsReplied => _item is { IsAnswered: true, IsForwarded: false };
  public bool IsForwarded => _item?.IsForwarded == true;
  public bool IsFlagged => _item?.Flag == FlagStatus.Flagged;
  public bool IsCompleted => _item?.Flag == FlagStatus.Completed;

  /// <summary>
  /// Group headers have an empty Preview, so this is false for them whatever the option says.
  /// </summary>
  public bool PreviewVisible => ShowPreviewLine && Preview.Length > 0;

  /// <summary>
  /// Init-only options stay fixed for the row's lifetime, which is why Item's raise list leaves
  /// them out.
  /// </summary>
  public bool UnreadBold { get; init; } = true;
  public bool ShowPreviewLine { get; init; } = true;

  /// <summary>The enabled columns; their marks show on every row.</summary>
  public IReadOnlySet<MailListColumn> Fields { get; init; } =
    new HashSet<MailListColumn>(Enum.GetValues<MailListColumn>());

  public bool ShowAttachment => HasAttachment && Fields.Contains(MailListColumn.Attachment);
  public bool ShowImportant => IsImportant && Fields.Contains(MailListColumn.Importance);
  public bool ShowReplied => IsReplied && Fields.Contains(MailListColumn.Icon);
  /// <summary>
  /// The forwarded mark is governed by the Replied column; there is no separate forwarded column.
  /// </summary>
  public bool ShowForwarded => IsForwarded && Fields.Contains(MailListColumn.Icon);
  public bool ShowFlagged => IsFlagged && Fields.Contains(MailListColumn.Flag);
  /// <summary>
  /// The completed mark shares the Flag column with the flagged mark.
  /// </summary>
  public bool ShowCompleted => IsCompleted && Fields.Contains(MailListColumn.Flag);

  /// <summary>Resolves a folder id to the folder's path.</summary>
  public Func<string, string?>? FolderPath { get; init; }

  // ------------------------- detail panel

  /// <summary>The full "To" list.</summary>
  public string ToText => _item is null ? string.Empty : MessageRows.Addresses(_item.To);
  public string CcText => _item is null ? string.Empty : MessageRows.Addresses(_item.Cc);

  /// <summary>The panel's dated fields in the long form.</summary>
  public string ReceivedText => _item is null ? string.Empty : MessageRows.FormatDateLong(_item.ReceivedUtc);
  public string SentText => _item is null ? string.Empty : MessageRows.FormatDateLong(_item.SentUtc);
  public string SizeText => _item is null ? string.Empty : MessageRows.FormatSize(_item.Size);
  /// <summary>
  /// Categories ["Work", "Home"] give "Work, Home"; an empty list gives an empty string.
  /// </summary>
  public string CategoriesText => _item is null ? string.Empty : string.Join(", ", _item.Categories);

  /// <summary>The folder path, shown in the "Folder" line.</summary>
  public string? FolderText => _item is not null && FolderPath != null
    ? FolderPath(_item.FolderId) : string.Empty;

  /// <summary>The mailbox's display name on the "Account" line.</summary>
  public string AliasText => _item is not null ? AliasName?.Invoke(_item) ?? string.Empty
    : string.Empty;

  /// <summary>The "Account" line's text, empty when the line is hidden.</summary>
  public string AliasLine => _item is not null
    ? MessageRows.AliasLine(_item, AliasText) : string.Empty;

  /// <summary>
  /// False on a group header and whenever the account line comes back empty.
  /// </summary>
  public bool AliasVisible => AliasLine.Length > 0;

  /// <summary>The mailbox's color.</summary>
  public IBrush? MailboxBrush { get; init; }

  /// <summary>Whether the mailbox color column draws a border for this row.</summary>
  public bool HasMailboxColor => MailboxBrush != null;

  /// <summary>The reading state as a symbol: read, replied, forwarded.</summary>
  public Symbol ReadSymbol => _item switch
  {
    null => Symbol.Mail,
    { IsForwarded: true } => Symbol.ArrowForward,
    { IsAnswered: true } => Symbol.ArrowReply,
    { IsRead: false } => Symbol.Mail,
    _ => Symbol.MailRead,
  };

  /// <summary>Importance as a symbol; on a Normal row there is none.</summary>
  public Symbol ImportanceSymbol => _item?.Importance == Importance.Low
    ? Symbol.ArrowDown : Symbol.ArrowUp;

  /// <summary>
  /// True only for High or Low, where ImportanceSymbol shows ArrowUp or ArrowDown respectively. A
  /// group header gives false.
  /// </summary>
  public bool ImportanceVisible => _item is { Importance: not Importance.Normal };

  /// <summary>The flag state as a symbol: pending, or done.</summary>
  public Symbol FlagSymbol => IsCompleted ? Symbol.Checkmark : Symbol.Flag;

  /// <summary>
  /// Any flag state other than Flagged or Complete hides the flag.
  /// </summary>
  public bool FlagVisible => IsFlagged || IsCompleted;

  #endregion
}
