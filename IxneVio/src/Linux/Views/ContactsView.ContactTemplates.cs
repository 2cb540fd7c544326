/*
 * Builds Avalonia controls in code for a contact list: a single-column uniform grid, a narrow
 * stripe coloured by its data item, and a contact row of six fixed-width columns. Each builder
 * returns a new control tree on every call, and all shown values come from bindings against the
 * data context, so the trees hold no state of their own. The row builder lays out the name column
 * itself and fills the other five through CreateCell.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactsView : UserControl, IModuleView
{
    private static partial class ContactTemplates
    {
        public static object BuildListPanel(IServiceProvider serviceProvider)
        {
            var panel = new UniformGrid();
            // Template priority ranks below a local value, so a column count set directly on the
            // panel later still wins over this one.
            panel.SetValue(UniformGrid.ColumnsProperty, 1, BindingPriority.Template);
            return panel;
        }

        public static object BuildColorStripe(IServiceProvider serviceProvider)
        {
            var border = new Border();
            // A path-less Binding binds to the data context itself, so the bound item is used
            // directly as the background.
            border.Bind(Border.BackgroundProperty, new Binding());
            border.Width = 4;
            return border;
        }

        public static object BuildContactRow(IServiceProvider serviceProvider)
        {
            // The widths add up to 954 pixels, and because they are fixed, rows keep that width
            // whatever space the list has.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(214, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(150, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(200, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(130, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(120, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(140, GridUnitType.Pixel))
                }
            };

            var namePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            Grid.SetColumn(namePanel, 0);
            grid.Children.Add(namePanel);

            var personIcon = new SymbolIcon
            {
                Symbol = Symbol.Person,
                FontSize = 15
            };
            personIcon.Bind(TemplatedControl.ForegroundProperty, personIcon.GetResourceObservable("DcTextMuted"));
            // The negated path makes this icon the exact opposite of the group icon, so one of the
            // two shows at a time.
            personIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsGroup"));
            namePanel.Children.Add(personIcon);

            var groupIcon = new SymbolIcon
            {
                Symbol = Symbol.People,
                FontSize = 15
            };
            groupIcon.Bind(TemplatedControl.ForegroundProperty, groupIcon.GetResourceObservable("DcAccent"));
            groupIcon.Bind(Visual.IsVisibleProperty, new Binding("IsGroup"));
            namePanel.Children.Add(groupIcon);

            // A cap of 186 leaves 28 of the 214-pixel column for the 15-size icon plus the 6-pixel
            // spacing.
            var nameText = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 186
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            namePanel.Children.Add(nameText);

            grid.Children.Add(CreateCell(1, "Company", true));
            grid.Children.Add(CreateCell(2, "Email", true));
            grid.Children.Add(CreateCell(3, "Phone", true));
            grid.Children.Add(CreateCell(4, "Mobile", true));
            // City is the last column, so it needs no right margin to keep it apart from a
            // neighbour.
            grid.Children.Add(CreateCell(5, "City", false));

            return grid;
        }

        /// <summary>
        /// Places a trimmed text cell bound to the given path in the given column, with an 8-pixel
        /// right gap when requested.
        /// </summary>
        private static TextBlock CreateCell(int column, string path, bool withMargin)
        {
            var text = new TextBlock();
            Grid.SetColumn(text, column);
            text.Bind(TextBlock.TextProperty, new Binding(path));
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            if (withMargin)
            {
                text.Margin = new Thickness(0, 0, 8, 0);
            }
            return text;
        }
    }
}
