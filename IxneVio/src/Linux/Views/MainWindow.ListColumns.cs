/*
 * Builds the visual parts of the mail list for the main window and wires up its menu items.
 * Definitions turns the ordered column settings into grid columns, and both ColumnHeader and
 * SingleLineTemplate use it, so each header button sits above the row cell with the same index.
 * Each list item is a single template that overlays a group strip and a message panel, and each is
 * shown by its own bound flag on MessageEntry. Cell sends each column to IconCell or TextCell,
 * which bind to entry properties by name. SetUpDialogMenus attaches the click handlers, starts the
 * voting-menu check and calls SetUpUpdates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Linux;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using HorizontalAlignment = Avalonia.Layout.HorizontalAlignment;
using TextAlignment = Avalonia.Media.TextAlignment;
using TextTrimming = Avalonia.Media.TextTrimming;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// The message list layout and the application menu wiring for <see cref="MainWindow"/>:
/// every menu command opens the matching feature window through
/// <see cref="ShowSessionDialogAsync"/>.
/// </summary>
public partial class MainWindow
{
    /// <summary>The grid columns for a column set, in the user's order.</summary>
    private static ColumnDefinitions Definitions(IReadOnlyList<MailListColumnSetting> columns)
    {
        ColumnDefinitions definitions = [];
        // Example: a From setting of width 10 becomes a 16-pixel column, and a Subject of width
        // 200 becomes a star column that never shrinks below 200, because Math.Max(80, 200) is
        // 200.
        foreach (MailListColumnSetting column in columns)
        {
            // Subject fills what is left; every other column keeps its width. The
            // minimum width is always enforced: a slider or a stale settings file
            // must never collapse a column onto its neighbour.
            definitions.Add(column.Column == MailListColumn.Subject
                ? new ColumnDefinition(1, GridUnitType.Star) { MinWidth = Math.Max(80, column.Width) }
                : new ColumnDefinition(Math.Max(16, column.Width), GridUnitType.Pixel));
        }

        // Without a Subject column, a leftover star column absorbs all remaining space.
        if (columns.All(c => c.Column != MailListColumn.Subject))
        {
            // This extra column gets no header button and no row cell, so indices 0..Count-1 still
            // map one-to-one onto the settings. With From(200) and Received(120), the result is
            // 200px, 120px and an empty star column.
            definitions.Add(new ColumnDefinition(1, GridUnitType.Star));
        }

        return definitions;
    }

    /// <summary>
    /// The sticky header above the list: one icon or name per column, each a button
    /// that sorts by its column.
    /// </summary>
    private Control ColumnHeader(IReadOnlyList<MailListColumnSetting> columns)
    {
        // Built from the same Definitions call as every row, so the header and the rows share
        // widths. The 8-pixel side margin is part of the header layout.
        Grid header = new()
        {
            ColumnDefinitions = Definitions(columns),
            Margin = new Avalonia.Thickness(8, 0),
        };

        for (int index = 0; index < columns.Count; index++)
        {
            MailListColumn column = columns[index].Column;
            MessageSort sort = MessageRows.SortOf(column);
            // These four columns show an icon instead of a caption. Their name stays empty because
            // only text captions use it.
            bool symbolic = column is MailListColumn.Importance or MailListColumn.Icon
                or MailListColumn.Attachment or MailListColumn.Flag;
            string name = symbolic ? string.Empty : MessageRows.ColumnName(column);

            StackPanel content = new() { Orientation = Orientation.Horizontal, Spacing = 3 };
            if (symbolic)
            {
                content.Children.Add(new SymbolIcon { Symbol = HeaderSymbol(column), FontSize = 12 });
            }
            else
            {
                content.Children.Add(new TextBlock
                {
                    Text = name,
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                });
            }

            // Only the header of the current sort gets a chevron, which points down when the list
            // is descending.
            if (CurrentSort == sort)
            {
                content.Children.Add(new SymbolIcon
                {
                    Symbol = ListOptions.Descending ? Symbol.ChevronDown : Symbol.ChevronUp,
                    FontSize = 10,
                });
            }

            Button button = new()
            {
                Content = content,
                Background = Brushes.Transparent,
                BorderThickness = new Avalonia.Thickness(0),
                Padding = new Avalonia.Thickness(symbolic ? 2 : 4, 4),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                CornerRadius = new Avalonia.CornerRadius(0),
            };
            // The tooltip always carries the column name, so a symbolic header, which shows no
            // text, still has a readable label.
            ToolTip.SetTip(button, MessageRows.ColumnName(column));
            // Clicking the active column reverses its direction, while clicking any other column
            // starts with that sort's own default direction. Example: if the list is sorted by
            // Received and descending, a click on Received sorts ascending, and a click on From
            // uses DefaultDescending for From's sort.
            button.Click += async (_, _) =>
                await SetSortAsync(sort, CurrentSort == sort
                    ? !ListOptions.Descending : MessageRows.DefaultDescending(sort));
            Grid.SetColumn(button, index);
            header.Children.Add(button);
        }

        return header;
    }

    /// <summary>The header caption standing in for a symbolic column.</summary>
    private static Symbol HeaderSymbol(MailListColumn column) => column switch
    {
        MailListColumn.Importance => Symbol.Important,
        MailListColumn.Attachment => Symbol.Attach,
        MailListColumn.Flag => Symbol.Flag,
        _ => Symbol.MailRead,
    };

    /// <summary>
    /// One row: a group header or a message laid out in the column set, with the
    /// mailbox colour strip and the unread bar drawn at its left edge. Every visual
    /// comes off <see cref="MessageEntry"/>'s properties, so a rule or a flag
    /// changing a message recolours its row without rebuilding the list.
    /// </summary>
    private static IDataTemplate SingleLineTemplate(IReadOnlyList<MailListColumnSetting> columns) =>
        new FuncDataTemplate<MessageEntry>((_, _) =>
        {
            // The trailing true passed to FuncDataTemplate turns on control recycling, so built
            // rows are reused for other entries. This works only because every visual below is
            // bound rather than set from one entry. The group strip and the message panel are
            // stacked in one Panel.
            Panel row = new();
            row.Children.Add(GroupRow());

            Panel message = new();
            message.Bind(Visual.IsVisibleProperty, new Avalonia.Data.Binding(nameof(MessageEntry.IsMessage)));

            // With left alignment and negative margins, the stripe covers x -8 to -5 and the
            // unread bar covers -4 to -1, both drawn outside the grid's left edge. The stripe
            // reaches 2 pixels above and below the row, and the bar is inset by 1.
            Border stripe = new()
            {
                Width = 3,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Avalonia.Thickness(-8, -2, 0, -2),
            };
            stripe.Bind(Border.BackgroundProperty, new Avalonia.Data.Binding(nameof(MessageEntry.MailboxBrush)));
            stripe.Bind(Visual.IsVisibleProperty, new Avalonia.Data.Binding(nameof(MessageEntry.HasMailboxColor)));
            message.Children.Add(stripe);

            Border bar = new()
            {
                Width = 3,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Avalonia.Thickness(-4, 1, 0, 1),
            };
            bar.Bind(Border.BackgroundProperty, new Avalonia.Data.Binding(nameof(MessageEntry.UnreadBarBrush)));
            bar.Bind(Visual.IsVisibleProperty, new Avalonia.Data.Binding(nameof(MessageEntry.UnreadBarVisible)));
            message.Children.Add(bar);

            // This uses the same column definitions as ColumnHeader, so the cell at each index
            // lines up with its header button.
            Grid grid = new() { ColumnDefinitions = Definitions(columns) };
            for (int index = 0; index < columns.Count; index++)
            {
                Control cell = Cell(columns[index].Column);
                Grid.SetColumn(cell, index);
                grid.Children.Add(cell);
            }

            message.Children.Add(grid);
            row.Children.Add(message);
            return row;
        }, true);

    /// <summary>The strip a group header carries in place of the message row.</summary>
    private static Control GroupRow()
    {
        // The transparent background makes the whole strip hit-testable, including the gaps
        // between children. The classes added below give style selectors their hooks.
        StackPanel panel = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Background = Brushes.Transparent,
            Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
        };
        panel.Classes.Add("grouprow");
        panel.Bind(Visual.IsVisibleProperty, new Avalonia.Data.Binding(nameof(MessageEntry.IsGroup)));

        SymbolIcon chevron = new()
        {
            FontSize = 12,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Margin = new Avalonia.Thickness(0, 4, 0, 0),
        };
        // The chevron symbol is taken from the entry, so expanding or collapsing a group updates
        // it through the binding.
        chevron.Bind(SymbolIcon.SymbolProperty, new Avalonia.Data.Binding(nameof(MessageEntry.Chevron)));

        TextBlock name = new();
        name.Classes.Add("group");
        name.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(nameof(MessageEntry.Group)));

        TextBlock count = new();
        count.Classes.Add("group");
        // The count shares the "group" class with the name, and "groupcount" lets it be styled on
        // its own.
        count.Classes.Add("groupcount");
        count.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(nameof(MessageEntry.CountText)));

        panel.Children.Add(chevron);
        panel.Children.Add(name);
        panel.Children.Add(count);
        return panel;
    }

    /// <summary>One cell of a message row: the column's icon or its text.</summary>
    private static Control Cell(MailListColumn column) => column switch
    {
        MailListColumn.Importance => IconCell(nameof(MessageEntry.ImportanceSymbol),
            nameof(MessageEntry.ImportanceVisible), "#C42B1C"),
        MailListColumn.Icon => IconCell(nameof(MessageEntry.ReadSymbol), null, null),
        MailListColumn.Attachment => IconCell(null, nameof(MessageEntry.HasAttachment), null, Symbol.Attach),
        MailListColumn.Flag => IconCell(nameof(MessageEntry.FlagSymbol),
            nameof(MessageEntry.FlagVisible), "#C42B1C"),
        _ => TextCell(column),
    };

    /// <summary>A symbol cell, alone in its column. Symbol and visibility are
    /// optional: a fixed icon without a symbol binding is the attachment paperclip.</summary>
    private static Control IconCell(string? symbolPath, string? visiblePath, string? color,
        Symbol fixedSymbol = Symbol.MailRead)
    {
        // The icon starts as fixedSymbol, and a symbol binding, when given, replaces it. The Icon
        // column passes no visibility path, so its icon is always shown.
        SymbolIcon icon = new()
        {
            FontSize = 13, HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Symbol = fixedSymbol,
        };
        // Parses the hex string into a brush. A null colour keeps the theme's default foreground.
        if (color is not null) icon.Foreground = new SolidColorBrush(Color.Parse(color));
        if (symbolPath is not null) icon.Bind(SymbolIcon.SymbolProperty,
            new Avalonia.Data.Binding(symbolPath));
        // Importance and Flag hide their icon when the bound flag is false, and Attachment uses
        // this flag to show the paperclip only on messages with attachments.
        if (visiblePath is not null) icon.Bind(Visual.IsVisibleProperty, new Avalonia.Data.Binding(visiblePath));
        return icon;
    }

    /// <summary>A text cell. The size column right-aligns, as a size belongs to its
    /// digits; every other column reads from the left.</summary>
    private static Control TextCell(MailListColumn column)
    {
        // Any column not listed here falls through to FolderText.
        string path = column switch
        {
            MailListColumn.From => nameof(MessageEntry.Sender),
            MailListColumn.To => nameof(MessageEntry.ToText),
            MailListColumn.Cc => nameof(MessageEntry.CcText),
            MailListColumn.Subject => nameof(MessageEntry.Subject),
            MailListColumn.Received => nameof(MessageEntry.ReceivedText),
            MailListColumn.Sent => nameof(MessageEntry.SentText),
            MailListColumn.Size => nameof(MessageEntry.SizeText),
            MailListColumn.Categories => nameof(MessageEntry.CategoriesText),
            MailListColumn.Alias => nameof(MessageEntry.AliasText),
            _ => nameof(MessageEntry.FolderText),
        };

        TextBlock cell = new()
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Avalonia.Thickness(4, 0),
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            TextAlignment = column == MailListColumn.Size ? TextAlignment.Right : TextAlignment.Left,
        };
        cell.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(path));
        // Every text cell binds the same Weight property, so all the text in a row switches weight
        // together.
        cell.Bind(TextBlock.FontWeightProperty, new Avalonia.Data.Binding(nameof(MessageEntry.Weight)));
        return cell;
    }

    /// <summary>Wires the menu commands to their windows.</summary>
    private void SetUpDialogMenus()
    {
        // A null result from the profile chooser does nothing; otherwise the chosen profile is
        // started through Program.StartWithProfile.
        MenuOpenProfile.Click += async (_, _) =>
        {
            MailProfile? profile = await ProfileSelectWindow.ChooseAsync(this);
            if (profile is not null)
            {
                Program.StartWithProfile(profile.Id);
            }
        };

        MenuSwitchProfile.Click += async (_, _) =>
        {
            MailProfile? profile = await ProfileSelectWindow.ChooseAsync(this);
            // A restart happens only when a session exists and the chosen profile differs from the
            // current one, so picking the active profile does nothing.
            if (profile is not null && _session is not null && profile.Id != Session.Profile.Id)
            {
                await Program.RestartAsync(profile.Id);
            }
        };

        // Import & Export

        MenuImport.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new ImportWindow(session));

        // The PST import window also gets _tree, unlike the other import windows.
        MenuImportPst.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new PstImportWindow(session, _tree));

        // Export and import of settings use the same window class, and the export flag picks the
        // direction.
        MenuExportSettings.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new SettingsTransferWindow(session, export: true));

        MenuImportSettings.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new SettingsTransferWindow(session, export: false));

        // Tools

        MenuAutoReply.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new AutoReplyWindow(session));

        MenuRules.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new RulesWindow(session));

        MenuExternalCommandsSettings.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new ExternalCommandsWindow(session));

        MenuCategories.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new CategoriesWindow(session));

        MenuSalutations.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new SalutationDataWindow(session));

        MenuBooking.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new BookingWindow(session));

        MenuBookingRequests.Click += async (_, _) => await ShowSessionDialogAsync(session =>
            new BookingRequestsWindow(session));

        // Options open through ShowOptionsAsync rather than ShowSessionDialogAsync.
        MenuOptions.Click += async (_, _) => await ShowOptionsAsync();

        // Help

        MenuHelpTopics.Click += (_, _) => HelpWindow.ShowTopic(this, null);
        // The help entries below pass this window as the owner of whatever they open.
        MenuHandbook.Click += async (_, _) => await HelpFiles.OpenHandbookAsync(this);
        MenuFirstSteps.Click += async (_, _) => await HelpFiles.OpenFirstStepsAsync(this);
        MenuLicense.Click += async (_, _) => await LinuxServices.ShowLicenseAsync(this);
        // Suggestion and support entries share the same LinuxServices calls and differ only in the
        // FeedbackBoard value they pass.
        MenuSuggestion.Click += async (_, _) => await LinuxServices.ShowSubmitAsync(
            this, Feedback.Client.FeedbackBoard.Suggestion);
        MenuMySuggestions.Click += async (_, _) => await LinuxServices.ShowMineAsync(
            this, Feedback.Client.FeedbackBoard.Suggestion);
        MenuVotes.Click += async (_, _) => await LinuxServices.ShowVotesAsync(this);
        // Called without await, so menu setup goes on while the Votes item's visibility is set
        // whenever the check completes.
        ShowVotesMenuAsync();
        MenuSupport.Click += async (_, _) => await LinuxServices.ShowSubmitAsync(
            this, Feedback.Client.FeedbackBoard.Support);
        MenuMySupport.Click += async (_, _) => await LinuxServices.ShowMineAsync(
            this, Feedback.Client.FeedbackBoard.Support);
        // Opens About as a modal dialog owned by this window.
        MenuAbout.Click += async (_,_) => await new AboutWindow().ShowDialog(this);
        SetUpUpdates();
    }

    /// <summary>Zeigt „Abstimmen“ im Hilfe-Menü nur, wenn die Tafel Abstimmungen anbietet.</summary>
    private async void ShowVotesMenuAsync()
    {
        // Because the method is async void, an exception could not reach any caller. The catch
        // logs it and leaves the Votes item's visibility unchanged.
        try
        {
            // Shows Votes when the service reports that voting is offered and hides it otherwise.
            MenuVotes.IsVisible = await LinuxServices.IsVotingOfferedAsync();
        }
        catch (Exception ex)
        {
            Log.Error("Abstimmungen", ex);
        }
    }
}
