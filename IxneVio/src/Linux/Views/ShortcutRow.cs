/*
 * Holds one immutable row of a keyboard-shortcut list: a row with no command is a bold group
 * header, and a command row shows its shortcut in bold when flagged as changed.
 */
using System.Net.Mail;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed class ShortcutRow
{
    public ShortcutRow(string title, ShortcutCommand? command, string shortcut, bool changed)
    {
        Title = title;
        Command = command;
        Shortcut = shortcut;
        TitleWeight = command is null ? FontWeight.Bold : FontWeight.Normal;
        ShortcutWeight = changed ? FontWeight.Bold : FontWeight.Normal;
        // Header rows get 6 units of top margin, while command rows get 12 units of left indent so
        // they sit under their header.
        Indent = command is null ? new(0, 6, 0, 0) : new(12, 0, 0, 0);
    }
    public string Title { get; }
    public ShortcutCommand? Command { get; }
    public string Shortcut { get; }
    public FontWeight TitleWeight { get; }
    public FontWeight ShortcutWeight { get; }
    public Thickness Indent { get; }
}
