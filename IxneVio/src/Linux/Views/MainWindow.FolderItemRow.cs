/*
 * Builds one row of the folder tree as a three-column grid holding an icon, the folder name and a
 * count. Each cell's content comes from a binding by property name (Icon, Name, Weight,
 * CountText), so the row shows whatever data context it is later given.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    public partial class MainWindow : Window
    {
        static Control BuildItemRow()
        {
            // With Auto, star and Auto columns, the icon and the count take only the width they
            // need, and the name gets the rest.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            var icon = new SymbolIcon
            {
                FontSize = 16,
                Margin = new Thickness(0, 0, 6, 0),
            };
            Grid.SetColumn(icon, 0);
            icon[!SymbolIcon.SymbolProperty] = new Binding("Icon");
            grid.Children.Add(icon);

            var name = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Grid.SetColumn(name, 1);
            name[!TextBlock.TextProperty] = new Binding("Name");
            name[!TextBlock.FontWeightProperty] = new Binding("Weight");
            grid.Children.Add(name);

            var count = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(6, 0, 0, 0),
            };
            Grid.SetColumn(count, 2);
            count[!TextBlock.TextProperty] = new Binding("CountText");
            // Foreground expects a brush, so the converter wraps a Color resource in a
            // SolidColorBrush and passes any other value through unchanged.
            count.Bind(TextBlock.ForegroundProperty,
                count.GetResourceObservable("SystemAccentColor", v => v is Color c ? new SolidColorBrush(c) : v));
            grid.Children.Add(count);

            return grid;
        }
    }
}
