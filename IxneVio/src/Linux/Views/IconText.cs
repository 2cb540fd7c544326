/*
 * Builds a horizontal row of a size-16 Fluent symbol, a text label and, if requested, a smaller
 * size-12 trailing symbol. All items are vertically centred, with spacing 6 between them.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Titel mit Fluent-Symbol.
/// </summary>
public static class IconText
{
    public static Control With(Symbol symbol, string text, Symbol? after = null)
    {
        var stack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        stack.Children.Add(new SymbolIcon { Symbol = symbol, FontSize = 16, VerticalAlignment = VerticalAlignment.Center });
        stack.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        // When no trailing symbol is passed, the row holds only the leading symbol and the label.
        if (after is not null)
            stack.Children.Add(new SymbolIcon
            {
                Symbol = after.Value,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            });
        return stack;
    }
}
