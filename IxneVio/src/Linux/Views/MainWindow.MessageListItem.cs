/*
 * Builds the control tree for one entry of the message list entirely in code, with every visible
 * value taken from bindings on the entry's DataContext rather than set directly. A single root
 * panel holds two overlapping parts: a group header row and a message panel, each shown or hidden
 * by its own boolean binding, so one template serves both kinds of entry. The message part stacks
 * a header line (sender, folder, status icons, date) above the subject and preview lines. Colored
 * bars at the left edge show the account and label colors.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using WelnoTix.Feedback.Client.Configuration;
using WelnoTix.Licensing.Client;
using WelnoTix.Licensing.Client.Configuration;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.IxneVio.Linux.ViewModels;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Shared by the important and flagged icons so both alert markers use the same color; one
    /// immutable brush can be reused by every item built here.
    /// </summary>
    private static readonly IBrush AlertBrush = new ImmutableSolidColorBrush(0xFFC42B1Cu);

    /// <summary>
    /// Static and stateless, so each call returns a fresh, independent tree; no event handlers are
    /// attached here, only bindings and styling classes.
    /// </summary>
    private static Control BuildMessageListItem()
    {
        // A Panel overlays its children in the same space instead of stacking them.
        var root = new Panel();

        // Group header row
        var groupRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // The grouprow and group class names are hooks for styles defined elsewhere.
        groupRow.Classes.Add("grouprow");
        // Bindings with no source resolve against the item's DataContext, so the header row
        // appears only when that item reports IsGroupHeader.
        groupRow.Bind(Visual.IsVisibleProperty, new Binding("IsGroupHeader"));
        root.Children.Add(groupRow);

        var groupIcon = new SymbolIcon
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 4, 0, 0)
        };
        groupIcon.Bind(SymbolIcon.SymbolProperty, new Binding("GroupSymbol"));
        groupRow.Children.Add(groupIcon);

        var groupTitle = new TextBlock();
        groupTitle.Classes.Add("group");
        groupTitle.Bind(TextBlock.TextProperty, new Binding("GroupTitle"));
        groupRow.Children.Add(groupTitle);

        var groupCount = new TextBlock();
        groupCount.Classes.Add("group");
        groupCount.Classes.Add("groupcount");
        groupCount.Bind(TextBlock.TextProperty, new Binding("GroupCountText"));
        groupRow.Children.Add(groupCount);

        // Message row
        var messagePanel = new Panel();
        // Visibility comes from IsMessage, independent of the IsGroupHeader binding above.
        messagePanel.Bind(Visual.IsVisibleProperty, new Binding("IsMessage"));
        root.Children.Add(messagePanel);

        // The negative margins push the bar past the panel's left, top and bottom edges; the
        // account bar reaches further left (−12) than the label bar (−8), so both can show side by
        // side.
        var accountBar = new Border
        {
            Width = 3,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(-12, -9, 0, -12)
        };
        accountBar.Bind(Border.BackgroundProperty, new Binding("AccountBrush"));
        accountBar.Bind(Visual.IsVisibleProperty, new Binding("ShowAccountColor"));
        messagePanel.Children.Add(accountBar);

        var labelBar = new Border
        {
            Width = 4,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(-8, -3, 0, -6)
        };
        labelBar.Bind(Border.BackgroundProperty, new Binding("LabelBrush"));
        labelBar.Bind(Visual.IsVisibleProperty, new Binding("HasLabel"));
        messagePanel.Children.Add(labelBar);

        // Holds the header line, subject and preview vertically in that order.
        var content = new StackPanel
        {
            Spacing = 1,
            Margin = new Thickness(0, 2, 0, 2)
        };
        messagePanel.Children.Add(content);

        var headerLine = new DockPanel();
        content.Children.Add(headerLine);

        var dateText = new TextBlock();
        // In a DockPanel, children are placed in the order they are added, so the date is claimed
        // first and ends up rightmost; the status icons, then the folder name, take space to its
        // left.
        DockPanel.SetDock(dateText, Dock.Right);
        dateText.Bind(TextBlock.TextProperty, new Binding("DateText"));
        dateText.FontSize = 12;
        dateText.Margin = new Thickness(8, 0, 0, 0);
        headerLine.Children.Add(dateText);

        // The icons below are added in a fixed order, and each is hidden unless its own flag is
        // true, so only the set ones take space.
        var statusIcons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            Margin = new Thickness(8, 0, 0, 0)
        };
        DockPanel.SetDock(statusIcons, Dock.Right);
        headerLine.Children.Add(statusIcons);

        var importantIcon = new SymbolIcon
        {
            Symbol = Symbol.Important,
            FontSize = 13,
            Foreground = AlertBrush
        };
        importantIcon.Bind(Visual.IsVisibleProperty, new Binding("IsImportant"));
        statusIcons.Children.Add(importantIcon);

        var attachmentIcon = new SymbolIcon
        {
            Symbol = Symbol.Attach,
            FontSize = 13
        };
        attachmentIcon.Bind(Visual.IsVisibleProperty, new Binding("HasAttachments"));
        statusIcons.Children.Add(attachmentIcon);

        var repliedIcon = new SymbolIcon
        {
            Symbol = Symbol.ArrowReply,
            FontSize = 13
        };
        repliedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsReplied"));
        statusIcons.Children.Add(repliedIcon);

        var forwardedIcon = new SymbolIcon
        {
            Symbol = Symbol.ArrowForward,
            FontSize = 13
        };
        forwardedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsForwarded"));
        statusIcons.Children.Add(forwardedIcon);

        var flagIcon = new SymbolIcon
        {
            Symbol = Symbol.Flag,
            IconVariant = IconVariant.Filled,
            FontSize = 13,
            Foreground = AlertBrush
        };
        flagIcon.Bind(Visual.IsVisibleProperty, new Binding("IsFlagged"));
        statusIcons.Children.Add(flagIcon);

        var pinIcon = new SymbolIcon
        {
            Symbol = Symbol.Pin,
            FontSize = 13
        };
        pinIcon.Bind(Visual.IsVisibleProperty, new Binding("IsPinned"));
        statusIcons.Children.Add(pinIcon);

        // Docked right after the status icons, so the folder name sits to their left and is
        // trimmed with an ellipsis when space runs short.
        var folderText = new TextBlock();
        DockPanel.SetDock(folderText, Dock.Right);
        folderText.Bind(TextBlock.TextProperty, new Binding("FolderName"));
        folderText.Bind(Visual.IsVisibleProperty, new Binding("ShowFolderName"));
        folderText.Opacity = 0.65;
        folderText.FontSize = 12;
        folderText.Margin = new Thickness(8, 0, 0, 0);
        folderText.TextTrimming = TextTrimming.CharacterEllipsis;
        headerLine.Children.Add(folderText);

        // Added last and left undocked, so it fills whatever width remains on the header line.
        var senderText = new TextBlock();
        senderText.Bind(TextBlock.TextProperty, new Binding("Sender"));
        // Sender and subject bind the same FontWeight value, so both switch weight together.
        senderText.Bind(TextBlock.FontWeightProperty, new Binding("FontWeight"));
        senderText.TextTrimming = TextTrimming.CharacterEllipsis;
        headerLine.Children.Add(senderText);

        var subjectText = new TextBlock();
        subjectText.Bind(TextBlock.TextProperty, new Binding("Subject"));
        subjectText.Bind(TextBlock.FontWeightProperty, new Binding("FontWeight"));
        subjectText.TextTrimming = TextTrimming.CharacterEllipsis;
        content.Children.Add(subjectText);

        var previewText = new TextBlock();
        previewText.Bind(TextBlock.TextProperty, new Binding("Preview"));
        previewText.Opacity = 0.65;
        previewText.FontSize = 12;
        previewText.TextTrimming = TextTrimming.CharacterEllipsis;
        // The preview line is hidden unless ShowPreview is true; the subject line above has no
        // such toggle.
        previewText.Bind(Visual.IsVisibleProperty, new Binding("ShowPreview"));
        content.Children.Add(previewText);

        // Only the root is returned; the caller supplies the DataContext that all the bindings
        // read from.
        return root;
    }
}
