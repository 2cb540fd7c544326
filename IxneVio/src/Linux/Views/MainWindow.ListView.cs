using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using MailItem = WelnoTix.MailClient.IxneVio.Model.MailItem;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow
{
    private void SetUpListView()
    {
        // The template from the markup is kept so it can be restored when the list leaves the
        // single-line layout.
        _compactTemplate = MessageList.ItemTemplate
            ?? new Avalonia.Controls.Templates.FuncDataTemplate<object>((_, _) => BuildMessageListItem());

        // Der Knopf zeigt die aktuelle Sortierung und öffnet das Menü dazu.
        SortButton.Click += (_, _) => ShowSortMenu();

        // Der Menüpunkt öffnet die Einstellung der Ansicht.
        MenuListView.Click += async (_, _) => await CustomizeListViewAsync();
    }

    // --- Anzeige ---

    private MailListOptions ListOptions => _options.MailList;

    /// Die Sortierung zur eingestellten Wahl.
    private MessageSort CurrentSort => Enum.TryParse(ListOptions.Sort, out MessageSort sort)
        ? sort
        : MessageSort.Date;

    /// Baut die Kopfzeile aus der eingestellten Wahl und legt sie an die Zeilen an – oder
    /// wählt die kompakte Ansicht.
    private void ApplyListView()
    {
        var list = ListOptions;
        // && binds tighter than ||. The layout is single-line when it is Compact, or when it is
        // Auto and the reading pane is shown.
        _singleLine = list.Layout == MailListLayout.Compact
                      || list.Layout == MailListLayout.Automatic && _options.ReadingPane != ReadingPanePosition.Off;
        MessageList.Classes.Set("singleline", _singleLine);
        MessageList.ItemTemplate = _singleLine ? SingleLineTemplate(list.Columns) : _compactTemplate;
        ColumnHeaderHost.Child = _singleLine ? ColumnHeader(list.Columns) : null;
        ColumnHeaderHost.IsVisible = _singleLine;
        UpdateSortButton();
        UpdateFilterUi();
    }

    /// Beschriftet den Sortierknopf mit der aktuellen Sortierung und Richtung.
    private void UpdateSortButton()
    {
        var sort = CurrentSort;
        // The default tuple has a null label when the sort is not among the choices. The label
        // then comes from the column whose sort matches.
        var label = SortChoices.FirstOrDefault(c => c.Sort == sort).Label
                    is not null and var found
            ? L.T(found)
            : MessageRows.ColumnName(Enum.GetValues<MailListColumn>()
                .FirstOrDefault(c => MessageRows.SortOf(c) == sort));
        SortButton.Content = IconText.With(
            ListOptions.Descending ? Symbol.ArrowSortDown : Symbol.ArrowSortUp, label);
    }

    /// Zeigt das Menü zur Wahl der Sortierung und der Richtung.
    private void ShowSortMenu()
    {
        var menu = new MenuFlyout();
        foreach (var (sort, label) in SortChoices)
        {
            var item = new MenuItem
            {
                Header = L.T(label),
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = CurrentSort == sort
            };
            // Choosing a different sort applies that sort's default direction. Choosing the
            // current one keeps the direction.
            item.Click += async (_, _) => await SetSortAsync(sort,
                CurrentSort == sort ? ListOptions.Descending : MessageRows.DefaultDescending(sort));
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        var desc = new MenuItem
        {
            Header = L.T("Absteigend"),
            ToggleType = MenuItemToggleType.CheckBox,
            IsChecked = ListOptions.Descending
        };
        desc.Click += async (_, _) => await SetSortAsync(CurrentSort, !ListOptions.Descending);
        menu.Items.Add(desc);
        menu.ShowAt(SortButton);
    }

    /// Übernimmt eine neue Sortierung, lädt die Liste neu und hält die Wahl fest.
    private async Task SetSortAsync(MessageSort sort, bool descending)
    {
        if (_session is null)
        {
            return;
        }
        // The in-memory options are set before the reload so the list uses the new sort at once.
        ListOptions.Sort = sort.ToString();
        ListOptions.Descending = descending;
        ApplyListView();
        await ReloadMessagesAsync(true);
        try
        {
            // A failed save is only logged. The new sort still applies in this window.
            var options = await AppOptions.LoadAsync(Session.Store);
            options.MailList.Sort = ListOptions.Sort;
            options.MailList.Descending = descending;
            await options.SaveAsync(Session.Store);
        }
        catch (Exception ex)
        {
            Log.Error("Sortierung speichern", ex);
        }
    }

    /// Öffnet das Fenster der Ansicht, legt die gewählte fest und lädt die Liste neu.
    private async Task CustomizeListViewAsync()
    {
        if (_session is null)
        {
            return;
        }
        ShowModule("Mail");
        var result = await new MailListViewWindow(ListOptions).ShowDialog<MailListOptions?>(this);
        // A null result means the dialog was closed without a choice.
        if (result is null)
        {
            return;
        }
        try
        {
            var options = await AppOptions.LoadAsync(Session.Store);
            // The whole list configuration is replaced. Every open window, this one included, then
            // reloads its options.
            options.MailList = result;
            await options.SaveAsync(Session.Store);
            // Alle Fenster richten sich nach.
            foreach (var window in App.Windows)
            {
                await window.ReloadOptionsAsync();
            }
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Ansicht anpassen"), ex);
        }
    }

    /// Einstellungen zum Ordnen und Darstellen (eingestellte Sortierung).
    private MessageRowOptions RowOptions(bool showRecipients,
        Func<string, string?>? folderName) => new()
    {
        Sort = CurrentSort,
        Descending = ListOptions.Descending,
        ShowGroups = ListOptions.ShowGroups,
        Conversations = _options.ShowConversations,
        ShowRecipients = showRecipients,
        FolderName = folderName ?? _tree.FolderPath,
        AliasName = AliasName()
    };

    /// Der Aliasname einer Nachricht aus den Konten, neu ermittelt, sobald sich die Konten ändern.
    private Func<MailItem, string?> AliasName()
    {
        // The lookup is rebuilt only when the account collection is a different instance, not when
        // the same collection changes in place.
        if (!ReferenceEquals(_aliasAccounts, _tree.Accounts))
        {
            _aliasAccounts = _tree.Accounts;
            _aliasName = MessageRows.AliasLookup(_tree.Accounts);
        }
        return _aliasName;
    }

    /// Ein Eintrag für die Zeile: je nach Ansicht der Absender oder die Empfänger, dazu der
    /// Ordner, der die Elemente zeigt.
    private MessageEntry Entry(MessageRow row, bool showRecipients, Func<string, string?>? folderName) => new(row, showRecipients, folderName, AliasName())
    {
        ShowPreviewLine = ListOptions.ShowPreview,
        Fields = ListOptions.Columns.Select(c => c.Column).ToHashSet(),
        FolderPath = _tree.FolderPath,
        UnreadBold = _options.ShowsUnreadBold,
        UnreadBarBrush = UnreadBarBrush(),
        MailboxBrush = row.Item is not null && _mailboxBrushes is not null
                       && _mailboxBrushes.TryGetValue(row.Item.FolderId, out var brush)
            ? brush : null
    };

    /// Die Farbe der Leiste in den Zeilen mit ungelesenen Nachrichten.
    private IBrush? UnreadBarBrush()
    {
        if (!_options.ShowsUnreadBar)
        {
            return null;
        }
        // An empty or unparsable colour falls back to the accent brush.
        return _options.UnreadBarColor.Length > 0
                   && Color.TryParse(_options.UnreadBarColor, out var color)
            ? new SolidColorBrush(color)
            : AppTheme.Brush("Accent");
    }

    /// Die Kennzeichnungsfarben der Postfächer in „Alle Posteingänge“ nach Ordner-ID;
    /// außerhalb dieses Ordners oder ohne Kennzeichnung null.
    private Dictionary<string, IBrush>? MailboxBrushes()
    {
        if (_list.CurrentFolderId != "virtual:inboxes")
        {
            return null;
        }
        var colors = _tree.AllInboxesColors();
        // An empty result becomes null, so rows carry no mailbox brush. Colours are keyed by
        // folder ID, which matches a row's FolderId.
        return colors.Count == 0
            ? null
            : colors.ToDictionary(c => c.Key, c => (IBrush)new SolidColorBrush(Color.FromUInt32(unchecked((uint)c.Value))));
    }

}
