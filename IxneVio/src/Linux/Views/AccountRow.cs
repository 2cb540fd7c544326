/*
 * Immutable display data for one row of the account list: the MailAccount it shows plus ready-made
 * texts, icon and brushes, all set once through init accessors. Account stays null! until an
 * initializer sets it.
 */
using Avalonia.Media;
using FluentIcons.Common;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Eintrag in der Kontenliste.</summary>
public sealed class AccountRow
{
    public MailAccount Account { get; init; } = null!;
    public string Name { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Tip { get; init; } = string.Empty;
    public Symbol Icon { get; init; }
    public IBrush? IconBrush { get; init; }
    public FontWeight NameWeight { get; init; }
    public IBrush? TextBrush { get; init; }
    public IBrush? StatusBrush { get; init; }
}
