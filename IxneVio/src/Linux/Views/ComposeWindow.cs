/*
 * Keeps the ribbon's toggles and enabled states in step with the window's compose state, builds
 * the ribbon's flyout menus, runs the "tell me" command search and inserts tables and HTML
 * snippets into the editor. The menus read fields such as _importance, _readReceipt,
 * _deliveryReceipt, _replyTo and _sending, and the editor's modes, at the moment they are built.
 * Most builders return a new flyout on every call. The attach menu instead rebuilds its contents
 * each time it opens. Menu actions change that state through MarkDirty, UpdateStatus and the
 * toggle helpers, or they insert into Editor and then call MarkDirty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.Compose;
using static WelnoTix.Localization.L;
using Avalonia.Platform.Storage;
using Avalonia.Input;
using Avalonia.Interactivity;
using FluentIcons.Avalonia;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

using Winform = WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// The "New Message" window.
/// </summary>
public partial class ComposeWindow : Window
{
    // --- ribbon state ---------------------------------------------------

    /// <summary>
    /// Keeps the ribbon's toggles in step with the importance, the
    /// receipt/reply-to options, the visible Cc/Bcc fields and the
    /// editor's format mode, and greys out the HTML-only buttons when
    /// HTML editing isn't available.
    /// </summary>
    private void UpdateRibbonState()
    {
        // rich is false when the editor cannot edit HTML at all. html also needs the editor to be
        // outside plain-text mode. An editor that can do HTML but is in plain-text mode therefore
        // keeps HtmlButton and DefaultFontButton enabled, while SourceButton and the buttons in
        // the loop below are disabled.
        var rich = !Editor.RichUnavailable;       // HTML formatting supported
        var html = rich && !Editor.PlainTextMode;  // and currently in HTML mode
        // The two importance pairs mirror each other, and Normal leaves all four buttons inactive.
        HighButton.Classes.Set("active", _importance == Importance.High);
        LowButton.Classes.Set("active", _importance == Importance.Low);
        MsgHighButton.Classes.Set("active", _importance == Importance.High);
        MsgLowButton.Classes.Set("active", _importance == Importance.Low);
        ReadReceiptButton.Classes.Set("active", _readReceipt);
        DeliveryReceiptButton.Classes.Set("active", _deliveryReceipt);
        // No separate flag is kept for reply-to: the toggle is active whenever a reply-to address
        // is set.
        ReplyToButton.Classes.Set("active", _replyTo != null);
        CcButton.Classes.Set("active", CcBox.IsVisible);
        BccButton.Classes.Set("active", BccBox.IsVisible);
        // HtmlButton and PlainButton are opposites, so exactly one of them is marked active
        // whatever rich is.
        HtmlButton.Classes.Set("active", !Editor.PlainTextMode);
        PlainButton.Classes.Set("active", Editor.PlainTextMode);
        HtmlButton.IsEnabled = rich;
        SourceButton.IsEnabled = html;
        DefaultFontButton.IsEnabled = rich;
        SpellingButton.Classes.Set("active", Editor.SpellCheck);
        // Each insert and style button is enabled only when html is true, that is, when HTML is
        // available and in use.
        foreach (var button in new Button[] { TableButton, PictureButton, InsertLinkButton, LinkButton, StyleNormalButton,
                                       StyleH1Button, StyleH2Button, StyleH3Button, PainterButton, LineSpacingButton })
            button.IsEnabled = html;
    }

    // --- the "File" menu --

    /// <summary>Builds the "File" flyout: Send, Save, Save As (.eml),
    /// Print and Close. Send and Save are disabled while sending.</summary>
    private MenuFlyout FileMenu()
    {
        var menu = new MenuFlyout();
        // The shortcut ids go to KeyChords.Label, which labels the menu entries with their key
        // chords.
        menu.Items.Add(Item(T("Senden"), SendAsync, Symbol.Send, "Compose.Send"));
        menu.Items.Add(Item(T("Speichern"), () => SaveDraftAsync(false), Symbol.Save, "Compose.Save"));
        menu.Items.Add(Item(T("Speichern unter (.eml)..."), SaveAsEmlAsync, Symbol.Document));
        menu.Items.Add(new Separator());
        // Print and Close are synchronous, so they are wrapped in lambdas that return a completed
        // task to fit Item's Func<Task>.
        menu.Items.Add(Item(T("Drucken..."), () => { Print(); return Task.CompletedTask; }, Symbol.Print, "Compose.Print"));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(T("Schließen"), () => { Close(); return Task.CompletedTask; }, Symbol.Dismiss, "Compose.Close"));
        // Take(2) picks Send and Save because they are the first two MenuItem entries, since
        // separators are not MenuItems. An entry added before them would shift which items get
        // disabled. _sending is read once, when the menu is built.
        foreach (var item in menu.Items.OfType<MenuItem>().Take(2))
            item.IsEnabled = !_sending;
        return menu;
    }

    /// <summary>
    /// isChecked null leaves a plain entry. Any value turns the entry into a checkbox showing that
    /// state. symbol and shortcutId are optional decorations.
    /// </summary>
    private static MenuItem Item(string header, Func<Task> action, Symbol? symbol = null, string? shortcutId = null, bool? isChecked = null, bool enabled = true)
    {
        var item = new MenuItem { Header = header, IsEnabled = enabled };
        if (symbol != null) item.Icon = new SymbolIcon { Symbol = symbol.Value, FontSize = 16 };
        if (shortcutId != null)
            KeyChords.Label(item, shortcutId);
        if (isChecked != null)
        {
            item.ToggleType = MenuItemToggleType.CheckBox;
            item.IsChecked = isChecked.Value;
        }
        // The handler awaits the action, so both wrapped synchronous actions and real async ones
        // fit here.
        item.Click += async (_, _) => await action();
        return item;
    }

    private MenuFlyout PriorityMenu()
    {
        var menu = new MenuFlyout();
        // The entry whose importance equals the current _importance starts checked. With Normal
        // set, only "Normal" is checked.
        foreach (var (importance, label) in new[] { (Importance.High, T("Hoch")), (Importance.Normal, T("Normal")), (Importance.Low, T("Niedrig")) })
        {
            var item = new MenuItem { Header = label, ToggleType = MenuItemToggleType.Radio, IsChecked = _importance == importance };
            // Each handler captures its own loop tuple, so clicking "Low" stores Importance.Low,
            // marks the message changed and refreshes the status.
            item.Click += (_, _) => { _importance = importance; MarkDirty(); UpdateStatus(); };
            menu.Items.Add(item);
        }
        return menu;
    }

    /// <summary>The Options menu — the receipt/reply-to checkboxes, the
    /// Show Cc/Bcc field toggles and saving the sender as the default.</summary>
    private MenuFlyout OptionsMenu()
    {
        var menu = new MenuFlyout();
        // Checkbox states are taken from the fields when the menu is built, not kept in sync
        // later.
        menu.Items.Add(Item(T("Lesebestätigung anfordern"), () => { ToggleReadReceipt(); return Task.CompletedTask; }, isChecked: _readReceipt));
        menu.Items.Add(Item(T("Übermittlungsbestätigung anfordern"), () => { ToggleDeliveryReceipt(); return Task.CompletedTask; }, isChecked: _deliveryReceipt));
        menu.Items.Add(new Separator());
        // When a reply-to address is set, the header shows it. Otherwise it offers to set one.
        // Both lead to EditReplyToAsync.
        menu.Items.Add(Item(_replyTo == null ? T("Antwortadresse festlegen...") : T("Antwortadresse: {0}", _replyTo.Address), EditReplyToAsync));
        menu.Items.Add(new Separator());
        // Each toggle passes the flipped visibility of its own field and null for the other field.
        menu.Items.Add(Item(T("Cc-Feld anzeigen"), () => { ShowCcBcc(!CcBox.IsVisible, null); return Task.CompletedTask; }, isChecked: CcBox.IsVisible));
        menu.Items.Add(Item(T("Bcc-Feld anzeigen"), () => { ShowCcBcc(null, !BccBox.IsVisible); return Task.CompletedTask; }, isChecked: BccBox.IsVisible));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(T("Absender als Standard speichern"), SaveDefaultFromAsync));
        return menu;
    }

    /// <summary>The Format tab's menu — HTML/Plain text plus the
    /// source-editing and default-font items, greyed out the same way
    /// as the matching ribbon buttons.</summary>
    private MenuFlyout FormatMenu()
    {
        // The HTML item is disabled without rich support, while "Nur Text" is always enabled.
        // Source editing also needs the editor to be outside plain-text mode, the same rule as
        // SourceButton.
        var rich = !Editor.RichUnavailable;
        var menu = new MenuFlyout();
        menu.Items.Add(Item(T("HTML"), () => SetPlainTextModeAsync(false), isChecked: !Editor.PlainTextMode, enabled: rich));
        menu.Items.Add(Item(T("Nur Text"), () => SetPlainTextModeAsync(true), isChecked: Editor.PlainTextMode));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(T("HTML-Quelltext bearbeiten..."), EditSourceAsync, enabled: rich && !Editor.PlainTextMode));
        menu.Items.Add(Item(T("Standardschriftart ändern"), EditDefaultFontAsync, enabled: rich));
        // When HTML is unavailable and the editor hint is showing, its text is repeated as a
        // disabled entry, so the menu shows why items are greyed out.
        if (!rich && EditorHint.IsVisible)
        {
            menu.Items.Add(new Separator());
            menu.Items.Add(new MenuItem { Header = EditorHintText.Text, IsEnabled = false });
        }
        return menu;
    }

    // --- command search ---

    /// <summary>Finds the first enabled ribbon button (on any tab but the
    /// first) whose label contains <paramref name="text"/> and runs it,
    /// switching to its tab; a button with a menu opens that menu.</summary>
    private void RunCommandSearch(string text)
    {
        // Surrounding spaces are dropped. Empty or whitespace-only text returns at once and leaves
        // the status line as it is.
        text = text.Trim();
        if (text.Length == 0) return;
        // The search starts at tab index 1, so buttons on the first tab are never found. Tabs are
        // searched in order and then in logical-tree order, and the first match wins.
        for (int tabIndex = 1; tabIndex < Tabs.Length; tabIndex++)
        {
            foreach (var button in Tabs[tabIndex].GetLogicalDescendants().OfType<Button>())
            {
                // The label is a RibbonButton's Text, or a RibbonSmallButton's Text, falling back
                // to its string tooltip when the Text is empty. Other buttons match the empty
                // string, which never contains non-empty text. For example, "tab" matches a button
                // labelled "Tabelle" because case is ignored in the current culture.
                if ((button is RibbonButton r ? r.Text
                     : button is RibbonSmallButton s ? (s.Text.Length > 0 ? s.Text : ToolTip.GetTip(s) as string ?? string.Empty)
                     : string.Empty).Contains(text, StringComparison.CurrentCultureIgnoreCase) && button.IsEnabled)
                {
                    RibbonTabs.SelectedIndex = tabIndex;
                    TellMeBox.Text = string.Empty;
                    // A button with a non-empty MenuFlyout opens that menu. Any other button gets
                    // a Click event raised as if it had been clicked.
                    if (button.Flyout is MenuFlyout { Items: { Count: > 0 } })
                        button.Flyout.ShowAt(button);
                    else
                        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return;
                }
            }
        }
        // On no match the search text stays in TellMeBox, because it is cleared only when a
        // command runs.
        StatusText.Text = T("Kein Befehl zu „{0}“ gefunden.", text);
    }

    /// <summary>The Attach tab's menu — recently used attachment files,
    /// "Attach file…", the favorite folders and inserting a picture.</summary>
    private MenuFlyout AttachMenu()
    {
        var flyout = new MenuFlyout();
        var favorites = new MenuItem { Header = T("Favoriten"), Icon = new SymbolIcon { Symbol = Symbol.Star, FontSize = 16 } };
        // Opening clears and refills the flyout each time, so recent files and favorite folders
        // reflect changes made since it last opened.
        flyout.Opening += (_, _) =>
        {
            flyout.Items.Clear();
            flyout.Items.Add(new MenuItem { Header = T("Zuletzt verwendete Dateien"), IsEnabled = false });
            var recentFiles = Winform.AttachmentPlaces.RecentFiles(12);
            foreach (var file in recentFiles)
            {
                var item = new MenuItem { Header = Path.GetFileName(file) };
                ToolTip.SetTip(item, file);
                // A recent file is attached straight from its path, with no picker.
                item.Click += (_, _) => AttachPath(file);
                flyout.Items.Add(item);
            }
            if (recentFiles.Count == 0)
                flyout.Items.Add(new MenuItem { Header = T("(keine)"), IsEnabled = false });
            flyout.Items.Add(new Separator());
            flyout.Items.Add(Item(T("Datei anhängen..."), AddAttachmentsAsync, Symbol.Attach));
            // The same favorites item is refilled and added again. The Clear above has already
            // taken it out of the flyout, so it appears only once.
            FillFavoriteFolders(favorites);
            flyout.Items.Add(favorites);
            flyout.Items.Add(Item(T("Bild im Text einfügen..."), InsertPictureAsync, Symbol.Image));
        };
        return flyout;
    }

    /// <summary>Rebuilds the favorites menu item: one entry per saved
    /// folder, "Add folder…", and a "Remove folder" submenu listing each
    /// saved folder.</summary>
    private void FillFavoriteFolders(MenuItem menu)
    {
        // Clearing first keeps repeated fills from adding duplicate entries.
        menu.Items.Clear();
        var folders = Winform.AttachmentPlaces.FavoriteFolders();
        // With no folders, the removal submenu is disabled and holds only a disabled "(keine)"
        // entry.
        var remove = new MenuItem { Header = T("Ordner entfernen"), IsEnabled = folders.Count > 0 };
        foreach (var folder in folders)
        {
            var item = new MenuItem { Header = Winform.AttachmentPlaces.FolderCaption(folder), Icon = new SymbolIcon { Symbol = Symbol.Folder, FontSize = 16 } };
            ToolTip.SetTip(item, folder);
            // Choosing a favorite passes its folder to AddAttachmentsAsync.
            item.Click += async (_, _) => await AddAttachmentsAsync(folder);
            menu.Items.Add(item);

            var removeItem = new MenuItem { Header = folder };
            // A removal shows up in the menu the next time the attach flyout opens and rebuilds
            // it.
            removeItem.Click += (_, _) => Winform.AttachmentPlaces.RemoveFavoriteFolder(folder);
            remove.Items.Add(removeItem);
        }
        // A separator is added only when folder entries sit above it.
        if (folders.Count > 0)
            menu.Items.Add(new Separator());
        menu.Items.Add(Item(T("Ordner hinzufügen..."), AddFavoriteFolderAsync, Symbol.Add));
        if (folders.Count == 0)
            remove.Items.Add(new MenuItem { Header = T("(keine)"), IsEnabled = false });
        menu.Items.Add(remove);
    }

    private async Task AddFavoriteFolderAsync()
    {
        var picked = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = T("Ordner zu den Favoriten hinzufügen") });
        // A cancelled picker, or a folder without a local path, returns silently.
        if (picked.Count == 0 || picked[0].TryGetLocalPath() is not { } folder) return;
        // Errors from storing the favorite are shown in a dialog rather than passed on to the
        // caller.
        try { Winform.AttachmentPlaces.AddFavoriteFolder(folder); }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, T("Favoriten"), ex); }
    }

    /// <summary>The Table split button's menu — preset sizes plus a
    /// free-form size entry.</summary>
    private MenuFlyout TableMenu()
    {
        var menu = new MenuFlyout();
        // Presets use the same "rows x columns" text that InsertTableAsync parses, so "5x2" gives
        // 5 rows and 2 columns, as its label says.
        foreach (var (size, label) in new[] { ("2x2", "2 × 2"), ("3x3", "3 × 3"), ("4x4", "4 × 4"), ("5x2", T("2 Spalten × 5 Zeilen")) })
        {
            var item = new MenuItem { Header = label };
            item.Click += async (_, _) => await InsertTableAsync(size);
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        var more = new MenuItem { Header = T("Tabelle einfügen...") };
        more.Click += async (_, _) =>
        {
            var size = await Dialogs.InputAsync(this, T("Tabelle einfügen"), T("Zeilen x Spalten (z. B. 3x4):"), "3x3");
            // Cancelled or blank input inserts nothing. Other malformed input reaches
            // InsertTableAsync and is reported there.
            if (!string.IsNullOrWhiteSpace(size))
                await InsertTableAsync(size);
        };
        menu.Items.Add(more);
        return menu;
    }

    /// <summary>Inserts a table into the editor. <paramref name="size"/>
    /// is "RxC" (rows × columns).</summary>
    private async Task InsertTableAsync(string size)
    {
        // "3X4" and "3 × 4" both work: lowercasing and the × replacement give one separator, and
        // TrimEntries removes the spaces, so the parts are "3" and "4".
        var parts = size.ToLowerInvariant().Replace('×', 'x').Split('x', StringSplitOptions.TrimEntries);
        // Anything other than exactly two positive integers is refused, for example "3x4x5", "0x3"
        // or "ax2".
        if (parts.Length != 2 || !int.TryParse(parts[0], out var rows) || !int.TryParse(parts[1], out var columns) || rows < 1 || columns < 1)
        {
            StatusText.Text = T("Bitte die Größe als Zeilen x Spalten angeben, z. B. 3x4.");
            return;
        }
        // The size is checked before the format, so a bad size gives the size message even when
        // the editor is not rich.
        if (!Editor.IsRich)
        {
            StatusText.Text = T("Tabellen gibt es nur im HTML-Format.");
            return;
        }
        await Editor.InsertTableAsync(rows, columns);
        MarkDirty();
    }

    /// <summary>Whether the editor currently supports HTML-only inserts.
    /// Sets the status line and returns false when it doesn't.</summary>
    private bool RequireHtml()
    {
        // When this returns false the status line already says why, so callers only need to
        // return.
        if (Editor.IsRich) return true;
        StatusText.Text = T("Das gibt es nur im HTML-Format.");
        return false;
    }

    /// <summary>Inserts an HTML snippet into the editor.</summary>
    private async Task InsertSnippetAsync(string html)
    {
        if (!RequireHtml()) return;
        await Editor.InsertHtmlAsync(html);
        // The message is marked changed only after the insertion has completed.
        MarkDirty();
    }

    /// <summary>A small menu with one submenu per insertion group — each
    /// entry inserts a prebuilt snippet.</summary>
    private void ShowGroupMenu(Control anchor, IReadOnlyList<InsertionGroup> groups)
    {
        var menu = new MenuFlyout();
        foreach (var group in groups)
        {
            var submenu = new MenuItem { Header = group.Name };
            foreach (var entry in group.Items)
            {
                // Each entry's handler inserts that entry's HTML. A click on an entry whose editor
                // cannot do HTML only sets the status message.
                var html = entry.Html;
                var item = new MenuItem { Header = entry.Text };
                item.Click += async (_, _) => await InsertSnippetAsync(html);
                submenu.Items.Add(item);
            }
            menu.Items.Add(submenu);
        }
        // The menu is built on each call and shown at the anchor at once, rather than being
        // attached to the control.
        menu.ShowAt(anchor);
    }

    /// <summary>Inserting a poll and evaluating poll results.</summary>
    private MenuFlyout PollMenu() => new()
    {
        Items =
        {
            Item(T("Abstimmung einfügen..."), () => InsertObjectAsync(() => new PollWindow(From?.Address ?? string.Empty).ShowDialog<string?>(this))),
            Item(T("Abstimmung auswerten..."), () => new PollResultsWindow(Session).ShowDialog(this))
        }
    };
}
