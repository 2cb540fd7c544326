/*
 * Wires the appointment window's ribbon: tab switching, the tell-me search box, and click handlers
 * that lead either to window actions (save, respond, insert, menus) or to editor commands.
 * Selecting tab 0 opens the file menu and snaps the selection back to _shownTab. Any other tab
 * shows only its own group row and refreshes button enablement through UpdateRibbonState, which
 * locks insert and formatting buttons unless the editor is rich. RunCommandSearch scans the
 * visible, enabled buttons of tabs 1 onward and clicks or opens the first one whose label matches.
 * Each call of WireRibbon attaches every handler again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using Icon = FluentIcons.Common.Symbol;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AppointmentWindow
{
    private void WireRibbon()
    {
        // The ribbon tabs: the file tab opens the file menu rather than switching, every other
        // tab shows its own group row.
        RibbonTabs.SelectionChanged += (_, _) =>
        {
            var tab = RibbonTabs.SelectedIndex;
            if (tab == 0)
            {
                // Resetting the index raises SelectionChanged again with the previous tab. That
                // nested call takes the normal branch below, so the row that was shown stays shown
                // while the file menu opens over FileTab.
                RibbonTabs.SelectedIndex = _shownTab;
                FileMenu().ShowAt(FileTab);
                return;
            }
            // An index of -1 means nothing is selected; the current row is left as it is.
            if (tab < 0)
                return;
            _shownTab = tab;
            // Only rows 1 onward are toggled, and Tabs[0] is never touched. With tab 3 and five
            // entries, rows 1, 2 and 4 are hidden and row 3 is shown.
            for (var index = 1; index < Tabs.Length; index++)
                Tabs[index].IsVisible = index == tab;
            UpdateRibbonState();
        };
        TellMeBox.KeyDown += (_, key) =>
        {
            if (key.Key != Key.Enter)
                return;
            // Marking the key handled first keeps Enter from reaching other handlers while the
            // search runs.
            key.Handled = true;
            RunCommandSearch(TellMeBox.Text ?? string.Empty);
        };

        // Speichern & schließen and Speichern.
        SaveCloseButton.Click += async (_, _) => await SaveAndCloseAsync();
        SaveButton.Click += async (_, _) => await SaveAsync(false);
        DeleteButton.Click += async (_, _) => await DeleteAsync();
        SendInvitationButton.Click += async (_, _) =>
        {
            // Passes true where the save buttons pass false, and closes only when SaveAsync
            // reports success.
            if (await SaveAsync(true))
                CloseConfirmed();
        };
        // Only moves focus to RequiredBox's input; nothing is saved or sent.
        InviteButton.Click += (_, _) => RequiredBox.FocusInput();

        // Antworten.
        AcceptButton.Click += async (_, _) => await RespondAsync(AttendeeResponse.Accepted);
        TentativeButton.Click += async (_, _) => await RespondAsync(AttendeeResponse.Tentative);
        DeclineButton.Click += async (_, _) => await RespondAsync(AttendeeResponse.Declined);

        // Anzeigen.
        RecurrenceButton.Click += async (_, _) => await EditRecurrenceAsync();
        // These empty flyouts are filled at click time. Because they hold no items,
        // RunCommandSearch raises Click on such buttons instead of showing the flyout, which
        // builds the real menu.
        ShowAsButton.Flyout = new MenuFlyout();
        ShowAsButton.Click += (_, _) => ShowChoiceMenu(ShowAsButton, ShowAsBox);
        ReminderButton.Flyout = new MenuFlyout();
        ReminderButton.Click += (_, _) => ShowChoiceMenu(ReminderButton, ReminderBox);
        CategorizeButton.Flyout = new MenuFlyout();
        CategorizeButton.Click += async (_, _) => await ShowCategoryMenuAsync();
        PrivateButton.Click += (_, _) =>
        {
            _private = !_private;
            UpdateToggles();
        };
        HighButton.Click += (_, _) =>
        {
            // High and Low share one field, so at most one is on. Clicking High toggles
            // High/Normal, and clicking it while Low is set switches straight to High.
            _importance = _importance == Importance.High ? Importance.Normal : Importance.High;
            UpdateToggles();
        };
        LowButton.Click += (_, _) =>
        {
            _importance = _importance == Importance.Low ? Importance.Normal : Importance.Low;
            UpdateToggles();
        };

        // Vorlagen.
        TemplatesButton.Flyout = new MenuFlyout();
        TemplatesButton.Click += async (_, _) => await ShowTemplateMenuAsync(TemplatesButton);

        // Einfügen.
        InsertSignatureButton.Flyout = new MenuFlyout();
        InsertSignatureButton.Click += async (_, _) => await ShowSignatureMenuAsync(InsertSignatureButton);
        InsertTemplateButton.Flyout = new MenuFlyout();
        InsertTemplateButton.Click += async (_, _) => await ShowTemplateMenuAsync(InsertTemplateButton);
        QuickPartsButton.Flyout = new MenuFlyout();
        QuickPartsButton.Click += async (_, _) => await ShowQuickPartsMenuAsync(QuickPartsButton, null);
        // The table and picture menus are built once here. If they have items, a tell-me match
        // opens them directly rather than clicking.
        TableButton.Flyout = TableMenu();
        PictureButton.Click += async (_, _) => await InsertPictureAsync();
        PictureMenuButton.Flyout = PictureMenu();
        ShapesButton.Click += (_, _) => ShowGroupMenu(ShapesButton, ComposeInsertions.Shapes());
        PictogramsButton.Click += (_, _) => ShowGroupMenu(PictogramsButton, ComposeInsertions.Pictograms());
        ChartButton.Click += async (_, _) => await InsertObjectAsync(() => new ChartWindow().ShowDialog<string?>(this));
        SmartArtButton.Click += async (_, _) => await InsertObjectAsync(() => new SmartArtWindow().ShowDialog<string?>(this));
        InsertLinkButton.Click += async (_, _) => await InsertLinkAsync();
        BookmarkButton.Click += async (_, _) => await BookmarkAsync();
        TextBoxButton.Click += async (_, _) => await InsertSnippetAsync(ComposeInsertions.TextBox());
        WordArtButton.Click += async (_, _) => await InsertObjectAsync(() => new WordArtWindow().ShowDialog<string?>(this));
        DropCapButton.Click += async (_, _) => await InsertDropCapAsync();
        DateTimeButton.Flyout = new MenuFlyout();
        // DateTime.Now is read at each click, so the offered texts reflect the moment the menu
        // opens.
        DateTimeButton.Click += (_, _) => ShowTextMenu(DateTimeButton, ComposeFormatting.DateTimeTexts(DateTime.Now));
        TextFromFileButton.Click += async (_, _) => await InsertTextFromFileAsync();
        FormulaButton.Click += (_, _) => ShowGroupMenu(FormulaButton, ComposeInsertions.Formulas());
        SymbolButton.Flyout = new MenuFlyout();
        SymbolButton.Click += (_, _) => ShowTextMenu(SymbolButton, ComposeFormatting.Symbols);
        // Sends the same command as ParaRuleButton; the message and paragraph groups likewise
        // share the list commands.
        RuleButton.Click += async (_, _) => await Editor.ExecAsync("insertHorizontalRule", null);

        // Editor: Zwischenablage, Format übertragen.
        PasteButton.Click += (_, _) => Editor.Paste();
        CutButton.Click += (_, _) => Editor.Cut();
        CopyButton.Click += (_, _) => Editor.Copy();
        PainterButton.Click += async (_, _) => await TogglePainterAsync();

        // Editor: Zeichen.
        MsgBoldButton.Click += async (_, _) => await Editor.ExecAsync("bold", null);
        MsgItalicButton.Click += async (_, _) => await Editor.ExecAsync("italic", null);
        MsgUnderlineButton.Click += async (_, _) => await Editor.ExecAsync("underline", null);
        MsgBulletsButton.Click += async (_, _) => await Editor.ExecAsync("insertUnorderedList", null);
        MsgNumbersButton.Click += async (_, _) => await Editor.ExecAsync("insertOrderedList", null);
        MsgClearButton.Click += async (_, _) => await Editor.ExecAsync("removeFormat", null);
        // The picked color is passed as the argument of the foreColor command; the highlight
        // button below uses hiliteColor.
        MsgColorButton.Click += (_, _) => ColorMenu.Show(MsgColorButton, false, color => Editor.ExecAsync("foreColor", color));
        MsgHighlightButton.Click += (_, _) => ColorMenu.Show(MsgHighlightButton, true, color => Editor.ExecAsync("hiliteColor", color));
        MsgStrikeButton.Click += async (_, _) => await Editor.ExecAsync("strikeThrough", null);

        // Editor: Absatz.
        ParaBulletsButton.Click += async (_, _) => await Editor.ExecAsync("insertUnorderedList", null);
        ParaNumbersButton.Click += async (_, _) => await Editor.ExecAsync("insertOrderedList", null);
        ParaQuoteButton.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "blockquote");
        ParaOutdentButton.Click += async (_, _) => await Editor.ExecAsync("outdent", null);
        ParaIndentButton.Click += async (_, _) => await Editor.ExecAsync("indent", null);
        ParaRuleButton.Click += async (_, _) => await Editor.ExecAsync("insertHorizontalRule", null);
        ParaLeftButton.Click += async (_, _) => await Editor.ExecAsync("justifyLeft", null);
        ParaCenterButton.Click += async (_, _) => await Editor.ExecAsync("justifyCenter", null);
        ParaRightButton.Click += async (_, _) => await Editor.ExecAsync("justifyRight", null);
        ParaJustifyButton.Click += async (_, _) => await Editor.ExecAsync("justifyFull", null);
        LineSpacingButton.Flyout = new MenuFlyout();
        LineSpacingButton.Click += (_, _) => ShowLineSpacingMenu(LineSpacingButton);

        // Editor: Stile – Überschriften.
        StyleNormalButton.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "div");
        StyleH1Button.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "h1");
        StyleH2Button.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "h2");
        StyleH3Button.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "h3");

        // Editor: Bearbeiten, Rechtschreibung.
        UndoButton.Click += async (_, _) => await Editor.ExecAsync("undo", null);
        RedoButton.Click += async (_, _) => await Editor.ExecAsync("redo", null);
        SelectAllButton.Click += async (_, _) => await Editor.ExecAsync("selectAll", null);
        SpellingButton.Click += (_, _) =>
        {
            // Flips the editor's spell check and mirrors the new state in the button's "active"
            // class before showing the hint.
            Editor.SpellCheck = !Editor.SpellCheck;
            SpellingButton.Classes.Set("active", Editor.SpellCheck);
            ShowHint(Editor.SpellCheck
                ? L.T("Rechtschreibprüfung eingeschaltet – Fehler werden rot unterstrichen, Vorschläge per Rechtsklick.")
                : L.T("Rechtschreibprüfung ausgeschaltet."));
        };
        // Starts marked active before the editor's setting is read; UpdateRibbonState resyncs the
        // class at each tab change.
        SpellingButton.Classes.Set("active", true);
        WordCountButton.Click += async (_, _) => await WordCountAsync();
        ShortcutsButton.Click += async (_, _) => await Dialogs.InfoAsync(this, L.T("Tastenkombinationen"), ShortcutsText());
        QuickPartsHelpButton.Click += async (_, _) => await Dialogs.InfoAsync(this, L.T("Schnellbausteine"), QuickPartsHelpText());
    }

    // Speichert; schließt nur bei Erfolg.
    private async Task SaveAndCloseAsync()
    {
        if (await SaveAsync(false))
            CloseConfirmed();
    }

    // Einfüge-Befehle, Formatierbefehle und Zeilenabstand gibt es nur im formatierten Editor.
    private void UpdateRibbonState()
    {
        // Everything under TabInsert is switched, found through the logical tree, plus a listed
        // set of formatting buttons from other tabs. A button added to a formatting group must be
        // added to this list, or it stays enabled in the plain editor.
        var rich = Editor.IsRich;
        foreach (var button in TabInsert.GetLogicalDescendants().OfType<Button>())
            button.IsEnabled = rich;
        foreach (var button in new[] { PainterButton, MsgBoldButton, MsgItalicButton, MsgUnderlineButton,
            MsgBulletsButton, MsgNumbersButton, MsgClearButton, MsgColorButton, MsgHighlightButton, MsgStrikeButton,
            ParaBulletsButton, ParaNumbersButton, ParaQuoteButton, ParaOutdentButton, ParaIndentButton, ParaRuleButton,
            ParaLeftButton, ParaCenterButton, ParaRightButton, ParaJustifyButton, LineSpacingButton,
            StyleNormalButton, StyleH1Button, StyleH2Button, StyleH3Button })
            button.IsEnabled = rich;
        // Keeps the spelling button's class in step with the editor even if spell check was
        // changed elsewhere.
        SpellingButton.Classes.Set("active", Editor.SpellCheck);
    }

    // Das Datei-Menü mit Tastenkombinationen; Speichern ist gesperrt, solange gearbeitet wird.
    private MenuFlyout FileMenu()
    {
        // The menu is rebuilt at every open, so the lock below reflects _busy at that moment.
        var menu = new MenuFlyout();
        menu.Items.Add(Item(L.T("Speichern"), () => SaveAsync(false), FluentIcons.Common.Symbol.Save, new KeyGesture(Key.S, PlatformKeys.Command)));
        menu.Items.Add(Item(L.T("Speichern & schließen"), SaveAndCloseAsync, FluentIcons.Common.Symbol.SaveCopy));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(L.T("Drucken..."), () => { Print(); return Task.CompletedTask; }, FluentIcons.Common.Symbol.Print, new KeyGesture(Key.P, PlatformKeys.Command)));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(L.T("Schließen"), () => { Close(); return Task.CompletedTask; }, FluentIcons.Common.Symbol.Dismiss, new KeyGesture(Key.Escape)));
        // Separators are not MenuItems, so the first two MenuItems are Speichern and Speichern &
        // schließen. Reordering the entries above would change which ones get locked.
        foreach (var item in menu.Items.OfType<Avalonia.Controls.MenuItem>().Take(2))
            item.IsEnabled = !_busy;
        return menu;
    }

    private static Avalonia.Controls.MenuItem Item(string header, Func<Task> action, Icon? symbol = null, KeyGesture? gesture = null)
    {
        var item = new Avalonia.Controls.MenuItem { Header = header, InputGesture = gesture };
        // An icon is only set when a symbol is given; items without one show just header and
        // gesture.
        if (symbol is { } icon)
            item.Icon = new FluentIcons.Avalonia.SymbolIcon { Symbol = icon, FontSize = 16 };
        // The click awaits the action, so Speichern runs the same SaveAsync path as the ribbon
        // button.
        item.Click += async (_, _) => await action();
        return item;
    }

    // Listenfelder – Dieser Termin ist frei/vorläufig/…, Erinnern in … – klappen hier das
    // Ribbon-Menü über den Feldern auf, statt die geschlossene Liste zu zeigen.
    private static void ShowChoiceMenu(Control anchor, ComboBox combo)
    {
        var menu = new MenuFlyout();
        for (var i = 0; i < combo.ItemCount; i++)
        {
            // A C# for loop shares one variable across iterations. Without this copy, every item
            // would set the index to combo.ItemCount after the loop ends.
            var index = i;
            var item = new Avalonia.Controls.MenuItem
            {
                Header = combo.Items[i]?.ToString(),
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = combo.SelectedIndex == i
            };
            // Setting SelectedIndex goes through the combo box itself, so its own selection
            // handling runs just as if the list had been used.
            item.Click += (_, _) => combo.SelectedIndex = index;
            menu.Items.Add(item);
        }
        menu.ShowAt(anchor);
    }

    // Der Tell-me-Kasten: der erste sichtbare Befehl, dessen Schrift den Suchtext enthält,
    // wird ausgeführt – findet sich keiner, erscheint ein Hinweis.
    private void RunCommandSearch(string text)
    {
        // Surrounding spaces are ignored, and a blank query does nothing, with no hint.
        text = text.Trim();
        if (text.Length == 0)
            return;
        // Tabs are searched in index order and buttons in logical tree order. The first hit wins,
        // so "Fett" would find the earliest matching button even when later tabs have one too.
        for (var tab = 1; tab < Tabs.Length; tab++)
        {
            foreach (var button in Tabs[tab].GetLogicalDescendants().OfType<Button>())
            {
                // Large buttons match by their text. Small buttons match by their text, or by a
                // string tooltip when the text is empty. Any other button gets an empty label,
                // which never contains the non-empty query.
                var label = button switch
                {
                    RibbonButton select => select.Text,
                    RibbonSmallButton small when small.Text.Length > 0 => small.Text,
                    RibbonSmallButton small => ToolTip.GetTip(small) as string ?? string.Empty,
                    _ => string.Empty
                };
                // Disabled buttons are skipped, such as the insert buttons in the plain editor. So
                // are buttons inside a hidden group of their tab.
                if (!label.Contains(text, StringComparison.CurrentCultureIgnoreCase) || !button.IsEnabled ||
                    !ShownInTab(button, Tabs[tab]))
                    continue;
                // Selecting the tab first runs SelectionChanged, so the button's row is visible
                // before its click or flyout appears.
                RibbonTabs.SelectedIndex = tab;
                TellMeBox.Text = string.Empty;
                // A prefilled flyout is shown at the button. An empty or missing one leads to a
                // raised Click, which runs the button's handler.
                if (button.Flyout is MenuFlyout { Items: { Count: > 0 } } galleryMenu)
                    galleryMenu.ShowAt(button);
                else
                    button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                return;
            }
        }
        // The query is placed into the localized message, e.g. "tabelle" gives "Kein Befehl zu
        // „tabelle“ gefunden.".
        ShowHint(L.T("Kein Befehl zu „{0}“ gefunden.", text));
    }

    private static bool ShownInTab(Control control, Control tab)
    {
        // The walk stops at the tab itself, so a tab row hidden because another tab is selected
        // does not count. A hidden control or a hidden ancestor returns false. Reaching a parent
        // that is not a Control ends the walk with true.
        for (Control? parent = control; parent != null && parent != tab; parent = parent.Parent as Control)
            if (!parent.IsVisible)
                return false;
        return true;
    }

    private void ShowHint(string text)
    {
        // The bar is only shown here; nothing in this code hides it again, so it keeps the last
        // hint.
        InfoText.Text = text;
        InfoBar.IsVisible = true;
    }
}
