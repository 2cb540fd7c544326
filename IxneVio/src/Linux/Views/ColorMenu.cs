/*
 * Shows a color palette in a flyout anchored to a control. The palette is a wrap panel of swatch
 * buttons, drawn from the highlight list or the text list, with a reset button below it. Every
 * button hides the flyout before awaiting the caller's pick callback with a color string.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Farbpalette für Schriftfarbe und Markieren, als Flyout.
/// </summary>
public static class ColorMenu
{
    private static readonly string[] TextColors =
    {
        "#000000", "#444444", "#7F7F7F", "#C00000", "#FF0000", "#FFC000",
        "#FFFF00", "#92D050", "#00B050", "#00B0F0", "#0070C0", "#002060",
        "#7030A0", "#00786E", "#00544E", "#FFFFFF"
    };

    private static readonly string[] HighlightColors =
    {
        "#FFFF00", "#00FF00", "#00FFFF", "#FF00FF", "#0000FF", "#FF0000",
        "#000080", "#008080", "#008000", "#800080", "#800000", "#808000",
        "#808080", "#C0C0C0", "#FFF4CE", "#D1ECE8"
    };

    /// <summary>Zeigt die Palette; <paramref name="pick"/> erhält die gewählte Farbe.</summary>
    public static void Show(Control anchor, bool highlight, Func<string, Task> pick)
    {
        // Each swatch takes 26 pixels (22 plus 2 margin on each side), so 208 fits exactly 8 per
        // row: 16 colors make two rows.
        var panel = new WrapPanel { Width = 208, Margin = new Thickness(4) };
        // The wrap panel is the stack's first child, so the reset button added later appears below
        // the swatches.
        var flyout = new Flyout { Content = new StackPanel { Spacing = 6, Children = { panel } } };

        var palette = highlight ? HighlightColors : TextColors;
        foreach (var color in palette)
        {
            var swatch = new Button
            {
                Width = 22, Height = 22, Margin = new Thickness(2), Padding = new Thickness(0),
                MinWidth = 0, MinHeight = 0,
                Background = new SolidColorBrush(Color.Parse(color)),
                BorderBrush = AppTheme.Brush("BorderStrong"),
                BorderThickness = new Thickness(1)
            };
            ToolTip.SetTip(swatch, color);
            // Each foreach iteration gets its own color variable, so every handler passes its own
            // swatch's color.
            swatch.Click += async (_, _) =>
            {
                flyout.Hide();
                await pick(color);
            };
            panel.Children.Add(swatch);
        }

        var clear = new Button
        {
            Content = highlight ? L.T("Keine Farbe") : L.T("Automatisch"),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        clear.Click += async (_, _) =>
        {
            flyout.Hide();
            // Reset sends a concrete string rather than null: "transparent" for highlighting, a
            // fixed dark gray for text.
            await pick(highlight ? "transparent" : "#1b1b1b");
        };
        ((StackPanel)flyout.Content).Children.Add(clear);

        flyout.ShowAt(anchor);
    }
}
