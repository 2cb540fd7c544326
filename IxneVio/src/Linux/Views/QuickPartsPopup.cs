/*
 * Builds and opens a flyout at the given anchor that offers caller-supplied commands and a list of
 * quick parts. Show assembles a vertical panel in a fixed order: top commands, a separator, an
 * optional message, the sorted part list with a hint line, then the bottom commands. Choosing a
 * command or a part first hides the flyout, then awaits the command's Run or the caller's insert
 * callback. When opened by keyboard and parts exist, the first part is selected and focused after
 * the flyout opens.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Der Schnellbausteine-Einfüge-Flyout (F3): oben Befehle (Signatur, Kalender, ...), unten
/// eine Liste der Bausteine — ein Klick fügt ein. Gleich für Mail und Chat: der
/// Aufrufer gibt den Anker, die Befehle, die Bausteine und was beim Einfügen geschehen soll.
/// Auf/Ab waehlt, Eingabe fuegt ein, Esc schliesst.
/// </summary>
public static class QuickPartsPopup
{
    /// <summary>Anzahl sichtbarer Bausteine. MUSS mit
    ///          <see cref="RowHeight"/> korrespondieren (18*28 = 504), sonst zeigt die ListBox
    ///          einen angeschnittenen 19. Eintrag an.</summary>
    public const int VisibleRows = 18;

    /// <summary>H\u00f6he einer Zeile — eine einzige H\u00f6he f\u00fcr alle.</summary>
    private const double RowHeight = 28;

    /// <summary>
    /// Either command list may be empty, and then its buttons and separator are left out; message
    /// is shown only when it is not null.
    /// </summary>
    public static void Show(Control anchor, IReadOnlyList<Command> top, string? message,
        IReadOnlyList<QuickPart> parts, Func<QuickPart, Task> insert, IReadOnlyList<Command> bottom,
        bool fromKeyboard)
    {
        var flyout = new Flyout();

        var content = new StackPanel { MinWidth = 260, MaxWidth = 520 };
        foreach (var command in top)
        {
            content.Children.Add(Row(command));
        }
        if (top.Count > 0)
        {
            content.Children.Add(Line());
        }

        // Stays null when parts is empty, which later skips the keyboard focus step.
        ListBox? list = null;
        if (message != null)
        {
            content.Children.Add(new TextBlock {Text = message, Margin = new Thickness(12, 6), Classes = {"caption"}});
        }

        // Alle Bausteine, alphabetisch nach Namen.
        if (parts.Count > 0)
        {
            list = new ListBox {MaxHeight = VisibleRows * RowHeight, Background = Brushes.Transparent, BorderThickness = new Thickness(0)};
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);

            // Sorting ignores case under the current culture, so "beta" and "Alpha" appear as
            // Alpha, beta; OrderBy is stable, so equal names keep their input order.
            foreach (var part in parts.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                var item = new ListBoxItem
                {
                    Content = new TextBlock {Text = part.Name, TextTrimming = TextTrimming.CharacterEllipsis},
                    MinHeight = RowHeight,
                    Padding = new Thickness(12, 4),
                    Tag = part,
                };
                // The tooltip shows the result of HtmlUtil.ToText applied to the part's HTML.
                ToolTip.SetTip(item, HtmlUtil.ToText(part.Html));
                item.Tapped += async (_, _) =>
                {
                    await InsertAndClose(part);
                };
                list.Items.Add(item);
            }

            list.KeyDown += async (_, e) =>
            {
                // Enter acts only when the selected item carries a QuickPart in its Tag; with no
                // selection the key stays unhandled.
                if (e.Key == Key.Enter && list.SelectedItem is ListBoxItem {Tag: QuickPart part})
                {
                    e.Handled = true;
                    await InsertAndClose(part);
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    flyout.Hide();
                }
            };
            content.Children.Add(list);
            content.Children.Add(Line());
            content.Children.Add(new TextBlock {Text = L.T("Tipp: Namen (oder Anfang) tippen und F3 drücken"), Margin = new Thickness(12, 4), Classes = {"caption"}});
        }

        // Shared by tap and Enter; the flyout is hidden before insert is awaited, so the callback
        // runs with the popup already closed.
        async Task InsertAndClose(QuickPart part)
        {
            flyout.Hide();
            await insert(part);
        }

        if (bottom.Count > 0)
        {
            content.Children.Add(Line());
            foreach (var command in bottom)
            {
                content.Children.Add(Row(command));
            }
        }
        flyout.Content = content;
        if (fromKeyboard && list != null)
        {
            // The selection is posted at Input priority instead of being made directly in Opened,
            // so it runs when the dispatcher reaches it; the null-conditional call skips the focus
            // if index 0 has no container.
            flyout.Opened += (_, _) =>
                // Per Tastatur geöffnet: der erste Eintrag wird gewählt und fokussiert.
                Dispatcher.UIThread.Post(() =>
                {
                    list.SelectedIndex = 0;
                    (list.ContainerFromIndex(0) as ListBoxItem)?.Focus(NavigationMethod.Directional);
                }, DispatcherPriority.Input);
        }
        // Opened is subscribed above before ShowAt, so the handler is attached when the flyout
        // opens.
        flyout.ShowAt(anchor);

        // Local functions can be called before their declaration; Row and Line capture flyout, so
        // each button hides this same flyout before awaiting its command.
        Button Row(Command command)
        {
            var button = new Button
            {
                Content = command.Header,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(12, 6),
                CornerRadius = new CornerRadius(0),
            };
            button.Click += async (_, _) =>
            {
                flyout.Hide();
                await command.Run();
            };
            return button;
        }

        // A one-pixel separator drawn with the theme's BorderStrong brush and 3 units of vertical
        // margin.
        Control Line() => new Border {Height = 1, Margin = new Thickness(0, 3), Background = AppTheme.Brush("BorderStrong")};
    }

    /// <summary>Ein Befehl im Popup (Signatur, Kalender ...).</summary>
    public sealed record Command(string Header, Func<Task> Run);
}
