/*
 * Walks the logical tree below a control, root included, and replaces user-visible strings with
 * the result of L.T: the window title, the text of ribbon and nav buttons, string headers and
 * contents, placeholders, tooltips and context-menu items with their submenus. Each control
 * matches at most one switch case, while tooltips and context menus are handled for every control.
 * Only string-valued properties are touched, so content that is itself a control is reached as a
 * descendant instead.
 */
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Die deutschen Texte der Oberfläche zur Laufzeit übersetzen.
/// <para>Ändert sich der Text eines Schalters mit seinem Zustand, danach
/// dieselbe Methode erneut aufrufen.</para></summary>
public static class UiText
{
    /// <summary>Alle Texte des Teilbaums von <paramref name="root"/> übersetzen.</summary>
    public static void Apply(Control root)
    {
        // The switch below has no case for Title; Translate returns a null or empty title
        // unchanged.
        if (root is Window window)
            window.Title = Translate(window.Title);

        // GetLogicalDescendants excludes the root itself, so Prepend puts it at the front of the
        // walk.
        foreach (var control in root.GetLogicalDescendants()
            .OfType<Control>().Prepend(root))
        {
            // The first matching case wins; HeaderedContentControl derives from ContentControl, so
            // its case must come first or its string header would be skipped.
            switch (control)
            {
                case RibbonButton b:
                    b.Text = L.T(b.Text);
                    break;
                // Unlike RibbonButton and NavButton, a null or empty Text here is left untouched.
                case RibbonSmallButton r0 when !string.IsNullOrEmpty(r0.Text):
                    r0.Text = L.T(r0.Text);
                    break;
                case NavButton n:
                    n.Text = L.T(n.Text);
                    break;
                case MenuItem { Header: string h } menuItem:
                    menuItem.Header = L.T(h);
                    break;
                case HeaderedContentControl { Header: string h1 } headered:
                    headered.Header = L.T(h1);
                    break;
                case ContentControl { Content: string c } content:
                    content.Content = L.T(c);
                    break;
                // Nur benannte Textblöcke und solche mit der Klasse caption;
                // andere Textblöcke bleiben unverändert.
                case TextBlock { Text: { Length: > 0 } text } textBlock
                    when (!string.IsNullOrEmpty(control.Name)
                        || control.Classes.Contains("caption")):
                    textBlock.Text = L.T(text);
                    break;
                case TextBox { PlaceholderText: string p } textBox:
                    textBox.PlaceholderText = L.T(p);
                    break;
                case AutoCompleteBox { PlaceholderText: string p1 } autoComplete:
                    autoComplete.PlaceholderText = L.T(p1);
                    break;
            }

            // Runs for every control whatever case matched above; only string tips are changed.
            if (ToolTip.GetTip(control) is string tip)
                ToolTip.SetTip(control, L.T(tip));

            // Die Einträge des Kontextmenüs hinter einem Schalter, samt ihrer Untermenüs.
            if (control.ContextMenu is { } menu)
                ApplyMenu(menu.Items);
        }
    }

    /// <summary>
    /// Recurses depth-first through submenus; entries that are not MenuItem, such as separators,
    /// are skipped, and an item with a non-string header still has its submenu visited.
    /// </summary>
    private static void ApplyMenu(ItemCollection items)
    {
        foreach (var item in items.OfType<MenuItem>())
        {
            if (item.Header is string h)
                item.Header = L.T(h);
            ApplyMenu(item.Items);
        }
    }

    private static string Translate(string? text)
        => string.IsNullOrEmpty(text) ? text! : L.T(text);
}
