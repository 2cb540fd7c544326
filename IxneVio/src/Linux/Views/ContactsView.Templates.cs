using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia;
using WelnoTix.MailClient.IxneVio.Linux.ViewModels;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// The item templates of the code-built contacts view: folder entries, the card panel, a card and a list row.
public partial class ContactsView
{
    /// <summary>The in-process drag format that carries the ids of dragged contacts.</summary>
    private static readonly Avalonia.Input.DataFormat<string> DragFormat = Avalonia.Input.DataFormat.CreateInProcessFormat<string>("IxneVio.ContactIds");

    /// <summary>A folder entry: icon, title (bold for headers) and the count on the right.</summary>
    private static Control BuildFolderItem(PimFolderEntry entry)
    {
        var count = new TextBlock { Text = entry.Count, Margin = new Thickness(8, 0, 0, 0), Opacity = 0.7 };
        count.Classes.Add("caption");
        entry.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(PimFolderEntry.Count)) count.Text = entry.Count;
        };
        DockPanel.SetDock(count, Dock.Right);
        return new DockPanel
        {
            Background = Brushes.Transparent,
            Children =
            {
                count,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        new SymbolIcon { Symbol = entry.Icon, FontSize = 16 },
                        new TextBlock { Text = entry.Title, FontWeight = entry.Weight, TextTrimming = TextTrimming.CharacterEllipsis }
                    }
                }
            }
        };
    }

    /// <summary>The cards flow left to right and wrap.</summary>
    private static Panel BuildCardsPanel() => new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6) };

    /// <summary>The round avatar: photo, else the initials on the name's colour.</summary>
    private static Control Avatar(ContactEntry contact, double size, double fontSize)
    {
        var panel = new Panel { Width = size, Height = size, VerticalAlignment = VerticalAlignment.Top };
        panel.Children.Add(new Ellipse { Fill = contact.AvatarBrush });
        panel.Children.Add(new TextBlock
        {
            Text = contact.Initials,
            Foreground = Brushes.White,
            FontSize = fontSize,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });
        if (contact.Photo is { } photo)
            panel.Children.Add(new Ellipse { Fill = new ImageBrush(photo) { Stretch = Stretch.UniformToFill } });
        return panel;
    }

    /// <summary>A card: avatar, name, job and company (or the group's members), mail address, phone and categories.</summary>
    private static Control BuildContactCard(ContactEntry contact)
    {
        var text = new StackPanel { Spacing = 2, Margin = new Thickness(0, 10, 10, 6) };
        text.Children.Add(new TextBlock { Text = contact.FileAs, FontSize = 15, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis });
        if (contact.IsGroup)
        {
            text.Children.Add(Muted(contact.GroupLine));
            text.Children.Add(Muted(contact.MemberNames, wrap: true));
        }
        else
        {
            if (contact.HasJobCompany) text.Children.Add(Muted(contact.JobCompany));
            if (contact.HasEmail) text.Children.Add(Line(FluentIcons.Common.Symbol.Mail, contact.Email));
            if (contact.HasPhone) text.Children.Add(Line(FluentIcons.Common.Symbol.Call, contact.Phone));
        }
        if (contact.CategoryBrushes.Count > 0)
        {
            var dots = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3, Margin = new Thickness(0, 2, 0, 0) };
            foreach (var brush in contact.CategoryBrushes)
                dots.Children.Add(new Ellipse { Width = 9, Height = 9, Fill = brush });
            text.Children.Add(dots);
        }
        var avatar = Avatar(contact, 52, 18);
        avatar.Margin = new Thickness(10, 12, 12, 0);
        Grid.SetColumn(text, 1);
        var card = new Border
        {
            Width = 264,
            Height = 118,
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            Child = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Children = { avatar, text } }
        };
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("DcBorder"));
        return card;

        static TextBlock Muted(string value, bool wrap = false)
        {
            var block = new TextBlock { Text = value, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis, Opacity = 0.75 };
            if (wrap)
            {
                block.TextWrapping = TextWrapping.Wrap;
                block.MaxHeight = 34;
            }
            return block;
        }

        static Control Line(FluentIcons.Common.Symbol symbol, string value) => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Children =
            {
                new SymbolIcon { Symbol = symbol, FontSize = 13, Opacity = 0.7 },
                new TextBlock { Text = value, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 170 }
            }
        };
    }

    /// <summary>A row of the list view, in the columns of the list header.</summary>
    private static Control BuildContactRow(ContactEntry contact)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("214,150,200,130,120,140") };
        var avatar = Avatar(contact, 22, 10);
        avatar.VerticalAlignment = VerticalAlignment.Center;
        var name = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { avatar, new TextBlock { Text = contact.FileAs, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis } }
        };
        grid.Children.Add(name);
        string[] cells = [contact.Company, contact.EmailColumn, contact.BusinessPhone, contact.MobilePhone, contact.CategoriesText];
        for (int i = 0; i < cells.Length; i++)
        {
            var cell = new TextBlock { Text = cells[i], VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(4, 0) };
            Grid.SetColumn(cell, i + 1);
            grid.Children.Add(cell);
        }
        return grid;
    }
}
