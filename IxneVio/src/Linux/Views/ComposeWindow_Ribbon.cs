/*
 * Connects the compose window's ribbon tabs, its compact command bar and their many buttons to
 * editing, insertion, addressing and message-option actions. WireRibbon subscribes every handler
 * in one pass. Most handlers either forward an HTML editing command name such as "bold" or
 * "formatBlock" to Editor.ExecAsync, or open a menu anchored to the clicked button. Tab selection
 * keeps _shownTab and LastTab in step with the one visible strip. SetRibbonVisible swaps
 * RibbonPanel and CommandBar so exactly one of them shows, and several ribbon and bar buttons
 * share the same handlers so both surfaces act alike.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

// Ribbon and command-bar wiring.
public partial class ComposeWindow
{
    /// <summary>
    /// Each call adds another handler to every event listed here, so calling it a second time would
    /// make every click run its action twice.
    /// </summary>
    private void WireRibbon()
    {
        RibbonTabs.SelectionChanged += (_, _) =>
        {
            int index = RibbonTabs.SelectedIndex;
            // Index 0 is the File tab, which has no strip. Resetting SelectedIndex to _shownTab
            // re-enters this handler with that index, so the previously shown strip stays selected
            // and visible, and then the File menu opens.
            if (index == 0)
            {
                // The first tab is the File tab: it opens a menu instead of
                // a ribbon strip.
                RibbonTabs.SelectedIndex = _shownTab;
                FileMenu().ShowAt(FileTab);
                return;
            }
            // A negative index means nothing is selected, so the current strip is left unchanged.
            if (index < 0)
                return;
            _shownTab = index;
            // Starts at 1 because Tabs[0] belongs to the File tab. For example, selecting index 2
            // shows Tabs[2] and hides Tabs[1], Tabs[3] and the rest.
            for (int i = 1; i < Tabs.Length; i++)
                Tabs[i].IsVisible = i == index;
            LastTab = index;
            UpdateRibbonState();
        };
        CollapseButton.Click += (_, _) => SetRibbonVisible(false, true);
        ShowRibbonButton.Click += (_, _) => SetRibbonVisible(true, true);
        // Enter runs the command search on the typed text, using an empty string when the text is
        // null. Escape clears the box and hands focus back to the editor. Both keys set Handled,
        // so the text box does not process them further.
        TellMeBox.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                RunCommandSearch(TellMeBox.Text ?? string.Empty);
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                TellMeBox.Text = string.Empty;
                Editor.FocusEditor();
            }
        };
        // The ribbon and the command bar each have their own Send, Save and Discard buttons, and
        // each pair shares one action. Discard simply closes the window.
        SendButton.Click += async (_, _) => await SendAsync();
        BarSendButton.Click += async (_, _) => await SendAsync();
        SaveButton.Click += async (_, _) => await SaveDraftAsync(false);
        BarSaveButton.Click += async (_, _) => await SaveDraftAsync(false);
        DiscardButton.Click += (_, _) => Close();
        BarDiscardButton.Click += (_, _) => Close();
        PasteButton.Click += async (_, _) => await PasteAsync();
        CutButton.Click += (_, _) => Editor.Cut();
        CopyButton.Click += (_, _) => Editor.Copy();
        PainterButton.Click += async (_, _) => await TogglePainterAsync();
        // These command names are the standard HTML editing execCommand names, and the editor
        // receives them unchanged.
        MsgBoldButton.Click += async (_, _) => await Editor.ExecAsync("bold");
        MsgItalicButton.Click += async (_, _) => await Editor.ExecAsync("italic");
        MsgUnderlineButton.Click += async (_, _) => await Editor.ExecAsync("underline");
        MsgBulletsButton.Click += async (_, _) => await Editor.ExecAsync("insertUnorderedList");
        MsgNumbersButton.Click += async (_, _) => await Editor.ExecAsync("insertOrderedList");
        MsgClearButton.Click += async (_, _) => await Editor.ExecAsync("removeFormat");
        // Colour and highlight use the same ColorMenu and differ only in the flag (false here,
        // true for highlight) and the command that receives the chosen colour: foreColor for text
        // colour, hiliteColor for highlight.
        MsgColorButton.Click += (_, _) =>
            ColorMenu.Show(MsgColorButton, false, c => Editor.ExecAsync("foreColor", c));
        MsgHighlightButton.Click += (_, _) =>
            ColorMenu.Show(MsgHighlightButton, true, c => Editor.ExecAsync("hiliteColor", c));
        MsgStrikeButton.Click += async (_, _) => await Editor.ExecAsync("strikeThrough");
        AddressBookButton.Click += async (_, _) => await PickContactsAsync(ToBox);
        CheckNamesButton.Click += async (_, _) => await CheckNamesAsync();
        SalutationButton.Click += async (_, _) => await ShowSalutationAsync(SalutationButton);
        // Each of the three attach menu buttons gets its own result from AttachMenu(). Its plain
        // partner button opens that same flyout, anchored at itself.
        AttachMenuButton.Flyout = AttachMenu();
        AttachButton.Click += (_, _) => AttachMenuButton.Flyout.ShowAt(AttachButton);
        InsertAttachMenuButton.Flyout = AttachMenu();
        InsertAttachButton.Click += (_, _) => InsertAttachMenuButton.Flyout.ShowAt(InsertAttachButton);
        BarAttachMenuButton.Flyout = AttachMenu();
        BarAttachButton.Click += (_, _) => BarAttachMenuButton.Flyout.ShowAt(BarAttachButton);
        AttachmentPlaces.WarmUp();
        LinkButton.Click += async (_, _) => await InsertLinkAsync();
        foreach (var button in new[] { SignatureButton, BarSignatureButton })
        {
            // The loop variable is copied so each click handler passes its own button to
            // ShowSignatureMenu as the anchor.
            var anchor = button;
            anchor.Flyout = new MenuFlyout();
            anchor.Click += (_, _) => ShowSignatureMenu(anchor);
        }
        MsgHighButton.Click += (_, _) => ToggleImportance(Model.Importance.High);
        MsgLowButton.Click += (_, _) => ToggleImportance(Model.Importance.Low);
        TemplatesButton.Flyout = new MenuFlyout();
        TemplatesButton.Click += async (_, _) => await ShowTemplateMenuAsync(TemplatesButton);
        BarTemplateButton.Flyout = new MenuFlyout();
        BarTemplateButton.Click += async (_, _) => await ShowTemplateMenuAsync(BarTemplateButton);
        BarPriorityButton.Flyout = new MenuFlyout();
        // PriorityMenu(), OptionsMenu() and FormatMenu() are called on every click, whereas
        // TableMenu() and PictureMenu() are called once during wiring and their flyouts are
        // reused.
        BarPriorityButton.Click += (_, _) => PriorityMenu().ShowAt(BarPriorityButton);
        BarOptionsButton.Flyout = new MenuFlyout();
        BarOptionsButton.Click += (_, _) => OptionsMenu().ShowAt(BarOptionsButton);
        BarFormatButton.Flyout = new MenuFlyout();
        BarFormatButton.Click += (_, _) => FormatMenu().ShowAt(BarFormatButton);
        InsertSignatureButton.Flyout = new MenuFlyout();
        InsertSignatureButton.Click += (_, _) => ShowSignatureMenu(InsertSignatureButton);
        InsertTemplateButton.Flyout = new MenuFlyout();
        InsertTemplateButton.Click += async (_, _) => await ShowTemplateMenuAsync(InsertTemplateButton);
        QuickPartsButton.Flyout = new MenuFlyout();
        QuickPartsButton.Click += async (_, _) =>
            await ShowQuickPartsMenuAsync(QuickPartsButton, null);
        TableButton.Flyout = TableMenu();
        OutlookItemButton.Click += (_, _) => OutlookItemMenu().ShowAt(OutlookItemButton);
        // InsertObjectAsync receives a factory, so each dialog window is only created when the
        // insert runs. The dialog is modal to this window and returns a nullable string.
        ChartButton.Click += async (_, _) =>
            await InsertObjectAsync(() => new ChartWindow().ShowDialog<string?>(this));
        SmartArtButton.Click += async (_, _) =>
            await InsertObjectAsync(() => new SmartArtWindow().ShowDialog<string?>(this));
        WordArtButton.Click += async (_, _) =>
            await InsertObjectAsync(() => new WordArtWindow().ShowDialog<string?>(this));
        PollButton.Click += (_, _) => PollMenu().ShowAt(PollButton);
        PictureButton.Click += async (_, _) => await InsertPictureAsync();
        PictureMenuButton.Flyout = PictureMenu();
        // The shape, pictogram and formula lists are fetched from ComposeInsertions on each click,
        // not captured when the handler is wired.
        ShapesButton.Click += (_, _) =>
            ShowGroupMenu(ShapesButton, ComposeInsertions.Shapes());
        PictogramsButton.Click += (_, _) =>
            ShowGroupMenu(PictogramsButton, ComposeInsertions.Pictograms());
        FormulaButton.Click += (_, _) =>
            ShowGroupMenu(FormulaButton, ComposeInsertions.Formulas());
        BookmarkButton.Click += async (_, _) => await InsertBookmarkAsync();
        TextBoxButton.Click += async (_, _) =>
            await InsertSnippetAsync(ComposeInsertions.TextBox());
        DropCapButton.Click += async (_, _) => await InsertDropCapAsync();
        TextFromFileButton.Click += async (_, _) => await InsertTextFromFileAsync();
        InsertLinkButton.Click += async (_, _) => await InsertLinkAsync();
        MeetingButton.Click += async (_, _) => await SuggestMeetingsAsync();
        RuleButton.Click += async (_, _) => await Editor.ExecAsync("insertHorizontalRule");
        DateTimeButton.Flyout = new MenuFlyout();
        // DateTime.Now is read at click time, so the offered date and time texts match the moment
        // the menu opens.
        DateTimeButton.Click += (_, _) =>
            ShowTextMenu(DateTimeButton,
                ComposeFormatting.DateTimeTexts(DateTime.Now));
        SymbolButton.Flyout = new MenuFlyout();
        SymbolButton.Click += (_, _) =>
            ShowTextMenu(SymbolButton, ComposeFormatting.Symbols);
        // Each button passes the inverted visibility of its own field and null for the other
        // field.
        CcButton.Click += (_, _) =>
            ShowCcBcc(!CcBox.IsVisible, null);
        BccButton.Click += (_, _) =>
            ShowCcBcc(null, !BccBox.IsVisible);
        ReplyToButton.Click += async (_, _) => await EditReplyToAsync();
        ReadReceiptButton.Click += (_, _) => ToggleReadReceipt();
        DeliveryReceiptButton.Click += (_, _) => ToggleDeliveryReceipt();
        SaveDefaultFromButton.Click += async (_, _) => await SaveDefaultFromAsync();
        // These duplicate MsgHighButton and MsgLowButton, so importance can be toggled from either
        // tab.
        HighButton.Click += (_, _) => ToggleImportance(Model.Importance.High);
        LowButton.Click += (_, _) => ToggleImportance(Model.Importance.Low);
        HtmlButton.Click += async (_, _) => await SetPlainTextModeAsync(false);
        PlainButton.Click += async (_, _) => await SetPlainTextModeAsync(true);
        SourceButton.Click += async (_, _) => await EditSourceAsync();
        DefaultFontButton.Click += async (_, _) => await EditDefaultFontAsync();
        ParaBulletsButton.Click += async (_, _) => await Editor.ExecAsync("insertUnorderedList");
        ParaNumbersButton.Click += async (_, _) => await Editor.ExecAsync("insertOrderedList");
        // formatBlock wraps the current block in the given tag. The style buttons further down use
        // the same command with div and h1 to h3.
        ParaQuoteButton.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "blockquote");
        ParaOutdentButton.Click += async (_, _) => await Editor.ExecAsync("outdent");
        ParaIndentButton.Click += async (_, _) => await Editor.ExecAsync("indent");
        ParaRuleButton.Click += async (_, _) => await Editor.ExecAsync("insertHorizontalRule");
        ParaLeftButton.Click += async (_, _) => await Editor.ExecAsync("justifyLeft");
        ParaCenterButton.Click += async (_, _) => await Editor.ExecAsync("justifyCenter");
        ParaRightButton.Click += async (_, _) => await Editor.ExecAsync("justifyRight");
        ParaJustifyButton.Click += async (_, _) => await Editor.ExecAsync("justifyFull");
        LineSpacingButton.Flyout = new MenuFlyout();
        LineSpacingButton.Click += (_, _) => ShowLineSpacingMenu(LineSpacingButton);
        StyleNormalButton.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "div");
        StyleH1Button.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "h1");
        StyleH2Button.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "h2");
        StyleH3Button.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "h3");
        UndoButton.Click += async (_, _) => await Editor.ExecAsync("undo");
        RedoButton.Click += async (_, _) => await Editor.ExecAsync("redo");
        SelectAllButton.Click += async (_, _) => await Editor.ExecAsync("selectAll");
        FindButton.Click += (_, _) => OpenFind(false);
        ReplaceButton.Click += (_, _) => OpenFind(true);
        // Unlike UndoButton and RedoButton above, these message-tab variants return keyboard focus
        // to the editor after the command finishes.
        MsgUndoButton.Click += async (_, _) =>
        { await Editor.ExecAsync("undo"); Editor.FocusEditor(); };
        MsgRedoButton.Click += async (_, _) =>
        { await Editor.ExecAsync("redo"); Editor.FocusEditor(); };
        MsgFindButton.Click += (_, _) => OpenFind(false);
        MsgReplaceButton.Click += (_, _) => OpenFind(true);
        SpellingButton.Click += (_, _) =>
        {
            // Toggles the editor's spell check, mirrors the new state in the button's "active"
            // class, and reports it in the status bar through the localizer L.T.
            Editor.SpellCheck = !Editor.SpellCheck;
            SpellingButton.Classes.Set("active", Editor.SpellCheck);
            StatusText.Text = Editor.SpellCheck
                ? L.T("Rechtschreibprüfung eingeschaltet – Fehler werden rot unterstrichen, Vorschläge per Rechtsklick.")
                : L.T("Rechtschreibprüfung ausgeschaltet.");
        };
        // On by default.
        SpellingButton.Classes.Set("active", true);
        WordCountButton.Click += async (_, _) => await WordCountAsync();
        // Both help dialogs use localized titles and text built by ShortcutsText and
        // QuickPartsHelpText, and are shown modal to this window.
        ShortcutsButton.Click += async (_, _) =>
            await Dialogs.InfoAsync(this, L.T("Tastenkombinationen"), ShortcutsText());
        QuickPartsHelpButton.Click += async (_, _) =>
            await Dialogs.InfoAsync(this, L.T("Schnellbausteine"), QuickPartsHelpText());
    }

    /// <summary>
    /// The ribbon and command bar are mutually exclusive. For example, SetRibbonVisible(false,
    /// true) hides RibbonPanel, shows CommandBar and stores false in DefaultRibbonVisible.
    /// </summary>
    private void SetRibbonVisible(bool visible, bool remember = false)
    {
        RibbonPanel.IsVisible = visible;
        CommandBar.IsVisible = !visible;
        // Only the collapse and show buttons in this method's wiring pass true, so calls that rely
        // on the default change visibility without altering the stored preference.
        if (remember)
            DefaultRibbonVisible = visible;
        // Ribbon state is refreshed only when the ribbon becomes visible, and it is skipped while
        // the command bar is showing.
        if (visible)
            UpdateRibbonState();
    }
}
