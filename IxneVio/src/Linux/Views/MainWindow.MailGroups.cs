using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// Die Gruppierung der Nachrichtenliste (siehe MessageRows): zu einer Konversation oder
/// Gruppe zusammengefasste Zeilen stehen unter einer Kopfzeile, die sich auf- und zuklappen
/// lässt. Die Nachrichten einer eingeklappten Gruppe merkt sich die Kopfzeile; sie werden
/// dabei aus der angezeigten Liste genommen.
public partial class MainWindow
{
    private void SetUpGroups()
    {
        // Kopfzeilen lassen sich nicht anklicken. Daher nimmt die Liste sie selbst an:
        // Klick klappt auf und zu, Rechtsklick öffnet ein Menü.
        MessageList.AddHandler(PointerPressedEvent, GroupRow_PointerPressed,
            RoutingStrategies.Bubble, handledEventsToo: false);
        MessageList.AddHandler(PointerReleasedEvent, GroupRow_PointerReleased,
            RoutingStrategies.Bubble, handledEventsToo: false);
    }

    /// Die Kopfzeile unter dem Mauszeiger aus den geklickten/angefassten Steuerelementen.
    private static MessageEntry? GroupAt(RoutedEventArgs e)
    {
        // Clicks usually hit a child control of the row. It inherits the row's data context, so
        // the header is found through the source.
        return (e.Source as Control)?.DataContext is MessageEntry entry && entry.IsGroup
            ? entry
            : null;
    }

    /// Linksklick klappt die Kopfzeile auf und zu.
    private void GroupRow_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (GroupAt(e) is not { } entry)
        {
            return;
        }
        // The event is marked handled for every button, so later handlers on the route ignore
        // presses on a header.
        e.Handled = true;
        if (e.GetCurrentPoint(MessageList).Properties.IsLeftButtonPressed)
        {
            ToggleGroup(entry);
        }
    }

    /// Rechtsklick öffnet in der Kopfzeile das Aufklapp-Menü. Geöffnet wird beim Loslassen
    /// der rechten Taste.
    private void GroupRow_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (GroupAt(e) is not { } entry)
        {
            return;
        }
        // Releases on a header are consumed too. Only a press that started with the right button
        // opens the menu.
        e.Handled = true;
        if (e.InitialPressMouseButton == MouseButton.Right
            && (e.Source as Control) is { } target)
        {
            ShowGroupMenu(entry, target);
        }
    }

    /// Die Gruppen wieder öffnen, sobald sich die Sortierung oder die
    /// Konversationsgruppierung geändert haben: die Gruppennamen wechseln dann, der alte
    /// Stand liefe ins Leere.
    private void ResetCollapsedIfSortChanged()
    {
        // The tuple compares by value. On the first call there is no previous state, so the set is
        // cleared and the state recorded.
        var current = (CurrentSort, _options.ShowConversations);
        if (_collapsedFor is { } last && last == current)
        {
            return;
        }
        _collapsed.Clear();
        _collapsedFor = current;
    }

    /// Füllt die Anzeige aus den Zeilen unter Beachtung des Aufklappstands. Nachrichten
    /// eingeklappter Gruppen kommen in deren Kopfzeile statt in die Anzeige.
    private void FillMessages(IEnumerable<MessageEntry> entries)
    {
        _messages.Clear();
        // Rows before the first header stay visible and belong to no group.
        MessageEntry? group = null;
        foreach (var entry in entries)
        {
            if (entry.IsGroup)
            {
                // The collapsed state is restored by group name, so it survives reloads as long as
                // sort and grouping stay the same.
                entry.IsCollapsed = _collapsed.Contains(entry.Group);
                group = entry;
                _messages.Add(entry);
            }
            else if (group is null)
            {
                _messages.Add(entry);
            }
            else
            {
                // The count includes hidden rows as well as shown ones.
                group.Count++;
                if (group.IsCollapsed)
                {
                    group.Hidden.Add(entry);
                }
                else
                {
                    _messages.Add(entry);
                }
            }
        }
    }

    /// Alle Nachrichten – die offenen wie die in einer Gruppe verborgenen.
    private IEnumerable<MessageEntry> AllMessageEntries() =>
        _messages.Concat(_messages.Where(m => m.IsGroup).SelectMany(g => g.Hidden));

    /// Klappt die Gruppe auf und zu.
    private void ToggleGroup(MessageEntry group) => SetCollapsed(group, !group.IsCollapsed);

    private void SetCollapsed(MessageEntry group, bool collapse)
    {
        var index = _messages.IndexOf(group);
        // This is a no-op when the header is not in the list or is already in the requested state.
        // That avoids hiding or reinserting rows twice.
        if (index < 0 || group.IsCollapsed == collapse)
        {
            return;
        }
        group.IsCollapsed = collapse;
        if (collapse)
        {
            _collapsed.Add(group.Group);
            // All message rows following the header are taken, up to the next header or the end of
            // the list.
            while (index + 1 < _messages.Count && _messages[index + 1].IsMessage)
            {
                group.Hidden.Add(_messages[index + 1]);
                _messages.RemoveAt(index + 1);
            }
        }
        else
        {
            _collapsed.Remove(group.Group);
            for (var i = 0; i < group.Hidden.Count; i++)
            {
                // Hidden rows go back right after the header in their original order.
                _messages.Insert(index + 1 + i, group.Hidden[i]);
            }
            group.Hidden.Clear();
        }
    }

    private void SetAllCollapsed(bool collapse)
    {
        // A copy is needed, because SetCollapsed removes and inserts rows in the list being
        // enumerated.
        foreach (var group in _messages.Where(m => m.IsGroup).ToList())
        {
            SetCollapsed(group, collapse);
        }
    }

    /// Klappt die Konversation der angegebenen Nachricht auf, falls diese verborgen liegt.
    private void ExpandGroupOf(string itemId)
    {
        // Only hidden rows are searched, because a visible message needs no expanding.
        if (_messages.FirstOrDefault(g => g.IsGroup
                && g.Hidden.Any(m => ((WelnoTix.MailClient.IxneVio.Model.StoreItem?)m.Item)?.Id == itemId)) is { } group)
        {
            SetCollapsed(group, false);
        }
    }

    private void ShowGroupMenu(MessageEntry group, Control target)
    {
        // The menu is built at each opening, so its labels and enabled states match the current
        // collapse state.
        var toggle = new MenuItem { Header = group.IsCollapsed ? L.T("Gruppe ausklappen") : L.T("Gruppe einklappen") };
        toggle.Click += (_, _) => ToggleGroup(group);
        var collapseAll = new MenuItem { Header = L.T("Alle Gruppen einklappen"), IsEnabled = _messages.Any(m => m.IsGroup && !m.IsCollapsed) };
        collapseAll.Click += (_, _) => SetAllCollapsed(true);
        var expandAll = new MenuItem { Header = L.T("Alle Gruppen ausklappen"), IsEnabled = _messages.Any(m => m.IsGroup && m.IsCollapsed) };
        expandAll.Click += (_, _) => SetAllCollapsed(false);
        new ContextMenu { ItemsSource = new Control[] { toggle, new Separator(), collapseAll, expandAll } }.Open(target);
    }
}
