/*
 * Builds a flyout at the anchor that offers two grids of colour tiles, a "none" button and a
 * button that asks for a hex colour in a dialog. Each choice hides the flyout and passes the
 * result to apply. A colour is passed as an ARGB int with full alpha, and "none" is passed as 0.
 * The current value outlines the tile with the same RGB and enables the "none" button only when it
 * is not 0.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Farb-Auswahl: Standard-/Grundfarben-Kacheln, „Keine Farbe" und eine
/// Hex-Farbe (#RRGGBB).
/// </summary>
public static class ColorChoice
{
    /// <param name="current">Aktuelle ARGB-Farbe oder 0, ohne markierte Auswahl.</param>
    /// <param name="noneText">Beschriftung der „Keine Farbe"-Schaltfläche.</param>
    /// <param name="apply">Erhält die gewählte ARGB-Farbe bzw. 0 für „keine"; soll die Ansicht
    /// aktualisieren.</param>
    public static void Show(Control anchor, Window owner, int current, string noneText, Func<int, Task> apply)
    {
        var flyout = new Flyout { Placement = PlacementMode.RightEdgeAlignedTop };
        WrapPanel Swatches(IEnumerable<Color> colors)
        {
            // Each tile takes 26 pixels (22 wide plus 2 margin on each side), so 208 fits eight
            // tiles per row.
            var panel = new WrapPanel { Width = 208 };
            foreach (var color in colors)
            {
                // Only RGB is compared, so the alpha byte of current does not matter; a current
                // value of 0 marks no tile.
                var same = current != 0 &&
                           Colors2.FromArgb(current) is var existing && existing.R == color.R &&
                           existing.G == color.G && existing.B == color.B;
                var button = new Button
                {
                    Width = 22, Height = 22, Margin = new Thickness(2), Padding = new Thickness(0),
                    MinWidth = 0, MinHeight = 0,
                    Background = new SolidColorBrush(color),
                    BorderBrush = same ? AppTheme.Brush("Text") : AppTheme.Brush("BorderStrong"),
                    BorderThickness = new Thickness(same ? 2 : 1),
                };
                ToolTip.SetTip(button, $"#{color.R:X2}{color.G:X2}{color.B:X2}");
                // The flyout is closed before apply is awaited, so it is already gone while apply
                // updates the view.
                button.Click += async (_, _) => { flyout.Hide(); await apply(ToArgb(color)); };
                panel.Children.Add(button);
            }
            return panel;
        }

        var panelContent = new StackPanel { Spacing = 6, Margin = new Thickness(4) };
        panelContent.Children.Add(new TextBlock { Text = L.T("Standardfarben"), Classes = { "caption" } });
        panelContent.Children.Add(Swatches(CalendarLayout.Palette.Select(Colors2.FromArgb)));
        panelContent.Children.Add(new TextBlock { Text = L.T("Grundfarben"), Classes = { "caption" } });
        panelContent.Children.Add(Swatches(CalendarView.BasicColors.Select(Color.Parse)));

        // With no colour set there is nothing to remove, so the button starts disabled.
        var none = new Button { Content = noneText, HorizontalAlignment = HorizontalAlignment.Stretch, IsEnabled = current != 0 };
        none.Click += async (_, _) => { flyout.Hide(); await apply(0); };
        panelContent.Children.Add(none);

        var own = new Button { Content = L.T("Weitere Farben…"), HorizontalAlignment = HorizontalAlignment.Stretch };
        own.Click += async (_, _) =>
        {
            flyout.Hide();
            // The dialog is prefilled with the current colour, or with the accent colour when none
            // is set, formatted as #RRGGBB.
            var seed = Colors2.FromArgb(current != 0 ? current : CalendarLayout.Accent);
            var text = await Dialogs.InputAsync(owner, L.T("Farbe"), L.T("Farbe als Hex-Wert (z. B. #00786E):"),
                $"#{seed.R:X2}{seed.G:X2}{seed.B:X2}");
            // Empty or whitespace input, including null, returns without calling apply.
            if (string.IsNullOrWhiteSpace(text)) return;
            text = text.Trim();
            // For example, "00786E" becomes "#00786E".
            if (!text.StartsWith('#')) text = "#" + text;
            // The length check rejects forms other than #RRGGBB, such as "#ABC" or "#FF00786E",
            // even when Color.TryParse could read them.
            if (text.Length != 7 || !Color.TryParse(text, out var chosen))
            {
                await Dialogs.InfoAsync(owner, L.T("Farbe"), L.T("„{0}“ ist keine gültige Farbe. Bitte im Format #RRGGBB eingeben.", text));
                return;
            }
            await apply(ToArgb(chosen));
        };
        panelContent.Children.Add(own);

        flyout.Content = panelContent;
        flyout.ShowAt(anchor);
    }

    /// <summary>Mit vollem Alpha-Byte als ARGB-Zahl.</summary>
    public static int ToArgb(Color c) => unchecked((int)0xFF000000) | (c.R << 16) | (c.G << 8) | c.B;
}
