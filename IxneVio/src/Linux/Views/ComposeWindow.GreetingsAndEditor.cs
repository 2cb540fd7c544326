/*
 * Keeps a greeting block at the top of the message in step with the "To" recipients, and wires the
 * formatting toolbar and editor events to the window. Each address in _greetings has a task, a
 * suggestion and two flags. CurrentGreetings filters these entries; PendingGreeting picks one with
 * no saved form to propose in the bar. Deciding or editing stores a salutation through
 * Session.Salutations, fetches the suggestion again, and ApplyGreetingsAsync rewrites the block
 * through Editor.SetGreetingAsync. The rest routes toolbar clicks into editor commands, mirrors
 * the selection state back onto the buttons, switches between plain and rich text, edits raw HTML
 * and inserts links.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;


namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ComposeWindow : Window
{
    /// The tuned greeting of the current recipients, pending or decided.
    private List<(string Address, string Name, SalutationSuggestion Greeting)> CurrentGreetings() =>
        ToBox.Items
            .Where(a => _greetings.TryGetValue(a.Address, out var g)
                        && g.Item3 && g.Item2 is not null && !g.Item4)
            .GroupBy(a => a.Address, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .Select(a => (a.Address, a.Name, _greetings[a.Address].Item2))
            .ToList();

    /// Brings the existing greeting part in line with the current recipients.
    private async Task ApplyGreetingsAsync(bool caretBelow)
    {
        // Only greetings with a saved form and non-empty text go into the block, each HTML-encoded
        // in its own div. Equal texts collapse, so two recipients both greeted "Hallo zusammen"
        // yield a single div.
        var inner = string.Concat(CurrentGreetings()
            .Where(g => g.Greeting.Saved is not null)
            .Select(g => g.Greeting.Text)
            .Where(t => t.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToList()
            .Select(t => "<div>" + System.Net.WebUtility.HtmlEncode(t) + "</div>"));
        // A false result sets _greetingsDetached. From then on PendingGreeting returns null and
        // the bar stays hidden; nothing in this part clears the flag.
        if (!await Editor.SetGreetingAsync(_greetingId, inner, caretBelow))
            _greetingsDetached = true;
        // The block may now hold a greeting that was pending, so the bar is recomputed.
        UpdateGreetingBar();
    }

    /// A recipient's suggestion awaiting a decision.
    private (string Address, string Name, SalutationSuggestion Greeting)? PendingGreeting() =>
        _greetingsDetached ? null
        : CurrentGreetings()
            .Where(g => g.Greeting.Saved is null && g.Greeting.Text.Length > 0)
            .Select(g => ((string Address, string Name, SalutationSuggestion Greeting)?)g)
            .FirstOrDefault();

    /// The bar proposes the first undecided greeting; with nothing to
    /// propose the bar hides.
    private void UpdateGreetingBar()
    {
        // With no pending greeting, or once detached, both the caption and the bar hide.
        var pending = PendingGreeting();
        GreetingCaption.IsVisible = GreetingBar.IsVisible =
            pending is not null;
        if (pending is { } p)
        {
            // The bar falls back to the address when the recipient has no display name.
            GreetingText.Text = L.T("Vorschlag für {0}:  {1}",
                p.Name.Length > 0 ? p.Name : p.Address, p.Greeting.Text);
            ToolTip.SetTip(GreetingText, p.Greeting.Reason);
        }
    }

    /// <summary>
    /// Entry point for editing a salutation by hand; only valid "To" addresses count, and
    /// duplicates differing in case count once.
    /// </summary>
    private async Task ShowSalutationAsync(Control anchor)
    {
        var people = ToBox.Items
            .Where(a => RecipientBox.IsValid(a.Address))
            .GroupBy(a => a.Address, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
        // With no recipients there is nothing to edit, so only a status hint is shown.
        if (people.Count == 0)
        {
            this.StatusText.Text = L.T("Zuerst Empfänger in „An“ eingeben");
            return;
        }

        // A single recipient skips the menu and opens the editor dialog directly.
        if (people.Count == 1)
        {
            await this.EditSalutationAsync(people[0]);
            return;
        }

        // With several recipients, a flyout at the anchor lists one item per person, labelled by
        // name or else by address.
        var flyout = new MenuFlyout();
        foreach (var person in people)
        {
            var item = new MenuItem();
            item.Header = person.Name.Length > 0 ? person.Name : person.Address;
            // The foreach variable is fresh in each iteration, so each item edits its own person.
            item.Click += async (_, _) => await this.EditSalutationAsync(person);
            flyout.Items.Add(item);
        }

        flyout.ShowAt(anchor);
    }

    /// <summary>
    /// Lets the user rewrite or clear one recipient's greeting; any failure ends in an error dialog
    /// titled "Anrede speichern".
    /// </summary>
    private async Task EditSalutationAsync(AddressInfo person)
    {
        try
        {
            // On a miss, entry stays default: null task and suggestion, both flags false, so no
            // current text is offered.
            this._greetings.TryGetValue(person.Address, out var entry);
            // The dialog is prefilled only when the entry is counted and already has a saved form;
            // otherwise it opens empty.
            var current = entry.Item3 && !entry.Item4 && entry.Item2 is
            {
                Saved: not null
            } ? entry.Item2.Text : null;
            var edited =
                await SalutationWindow.EditAsync(this, this.Session, person.Address, person.Name, current);
            // Null means the dialog was dismissed, and nothing changes.
            if (edited == null)
                return;

            // Keeps the existing task, or substitutes a completed task with a null result, so the
            // stored task is never null after an edit.
            var task = entry.Item1 ?? Task.FromResult<SalutationSuggestion>(null);
            // A blank entry sets the fourth flag. CurrentGreetings then drops this recipient, and
            // the rewrite removes their line from the block.
            if (string.IsNullOrWhiteSpace(edited))
            {
                this._greetings[person.Address] = (task, entry.Item2, true, true);
                await this.ApplyGreetingsAsync(false);
                return;
            }

            // The stored suggestion is fetched again rather than built from the edited string, so
            // the block shows whatever SuggestAsync now returns.
            this._greetings[person.Address] = (task,
                await this.Session.Salutations.SuggestAsync(person.Address, person.Name), true, false);
            await this.ApplyGreetingsAsync(false);
        }
        catch (Exception ex)
        {
            await Dialogs.ErrorAsync(this, L.T("Anrede speichern"), ex);
        }
    }

    /// Yes: remember the shown form for this person and context and attach
    /// the greeting.
    private async Task DecideGreetingAsync(bool save, bool edit)
    {
        // Acts only on what the bar currently proposes; with nothing pending the call does
        // nothing.
        var pending = PendingGreeting();
        if (pending is not { } p) return;
        var entry = _greetings[p.Address];
        // Declining sets the fourth flag, so the recipient leaves CurrentGreetings and the bar
        // moves on to the next pending one. The block needs no rewrite, because a pending greeting
        // has no saved form and was never in it.
        if (!save)
        {
            _greetings[p.Address] = (entry.Item1, entry.Item2, true, true);
            UpdateGreetingBar();
            return;
        }
        // The proposed text becomes the dialog's starting value on the edit path and the stored
        // text on the save path.
        var text = p.Greeting.Text;
        try
        {
            // On the edit path this method makes no SaveAsync call of its own; a blank result
            // declines exactly as save=false does.
            if (edit)
            {
                var edited = await SalutationWindow.EditAsync(
                    this, Session, p.Address, p.Name, text);
                if (edited is null) return;      // dismissed, decide again later
                if (string.IsNullOrWhiteSpace(edited))
                {
                    _greetings[p.Address] = (entry.Item1, entry.Item2, true, true);
                    UpdateGreetingBar();
                    return;
                }
            }
            else
            {
                // Stores the proposed text together with the form and person the suggestion
                // carried.
                await Session.Salutations.SaveAsync(p.Address,
                    text, p.Greeting.Form, p.Greeting.Person);
            }
            // The saved rendering wins for this context; other contexts stay.
            var saved = await Session.Salutations.SuggestAsync(p.Address, p.Name);
            // The flags keep the entry counted. If the refreshed suggestion has Saved set, it
            // moves from the bar into the greeting block.
            _greetings[p.Address] = (entry.Item1, saved, true, false);
            await ApplyGreetingsAsync(caretBelow: false);
        }
        catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Anrede speichern"), ex); }
    }

    //          the formatting toolbar and the context menu
    //---------------------------------------------------------------------

    private void WireFormatBar()
    {
        // _updatingFont is set while SelectionStateChanged selects a font in code, so that echo is
        // not sent back to the editor as a new font command.
        FontBox.SelectionChanged += async (_, _) =>
        {
            if (!_updatingFont && FontBox.SelectedItem is string font)
                await Editor.SetFontFamilyAsync(font);
        };
        SizeBox.SelectionChanged += async (_, _) =>
        {
            // Sizes are parsed in the current culture, so "10,5" becomes 10.5 under a German
            // culture. Text that does not parse is ignored.
            if (!_updatingFont && SizeBox.SelectedItem is string size
                && double.TryParse(size, NumberStyles.Float,
                    CultureInfo.CurrentCulture, out var points))
                await Editor.SetFontSizeAsync(points);
        };
        BoldButton.Click += async (_, _) => await Editor.ExecAsync("bold");
        ItalicButton.Click += async (_, _) => await Editor.ExecAsync("italic");
        UnderlineButton.Click += async (_, _) => await Editor.ExecAsync("underline");
        StrikeButton.Click += async (_, _) => await Editor.ExecAsync("strikeThrough");
        // Both colour buttons open the same menu, differing in the boolean and the command run
        // with the chosen colour.
        ColorButton.Click += (_, _) => ColorMenu.Show(ColorButton, false,
            c => Editor.ExecAsync("foreColor", c));
        HighlightButton.Click += (_, _) => ColorMenu.Show(HighlightButton, true,
            c => Editor.ExecAsync("hiliteColor", c));
        BulletsButton.Click += async (_, _) => await Editor.ExecAsync("insertUnorderedList");
        NumbersButton.Click += async (_, _) => await Editor.ExecAsync("insertOrderedList");
        OutdentButton.Click += async (_, _) => await Editor.ExecAsync("outdent");
        IndentButton.Click += async (_, _) => await Editor.ExecAsync("indent");
        LeftButton.Click += async (_, _) => await Editor.ExecAsync("justifyLeft");
        CenterButton.Click += async (_, _) => await Editor.ExecAsync("justifyCenter");
        RightButton.Click += async (_, _) => await Editor.ExecAsync("justifyRight");
        JustifyButton.Click += async (_, _) => await Editor.ExecAsync("justifyFull");
        BarLinkButton.Click += async (_, _) => await InsertLinkAsync();
        UnlinkButton.Click += async (_, _) => await Editor.ExecAsync("unlink");
        BarImageButton.Click += async (_, _) => await InsertPictureAsync();
        BarRuleButton.Click += async (_, _) => await Editor.ExecAsync("insertHorizontalRule");
        // Wraps the current block in a blockquote.
        BarQuoteButton.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "blockquote");
        BarPainterButton.Click += async (_, _) => await TogglePainterAsync();
        ClearButton.Click += async (_, _) => await Editor.ExecAsync("removeFormat");
        BarUndoButton.Click += async (_, _) => await Editor.ExecAsync("undo");
        BarRedoButton.Click += async (_, _) => await Editor.ExecAsync("redo");
    }

    /// The format painter: one press copies the formatting onto the next
    /// selection, a double-click keeps it on until it is clicked again.
    /// A press within the grace period after the previous one counts as the
    /// second half of a double-click and locks instead of toggling off; an
    /// inactive painter is armed again by the next press.
    private async Task TogglePainterAsync()
    {
        // _painterClick holds the time of the previous press. Presses 300 ms apart make
        // doubleClick true; presses 1 s apart do not.
        var now = DateTime.UtcNow;
        var doubleClick = now - _painterClick < TimeSpan.FromMilliseconds(450);
        _painterClick = now;
        // An active painter stops on a single press. Otherwise it starts, and doubleClick decides
        // whether it stays on. A quick second press while active therefore relocks it instead of
        // stopping it.
        if (Editor.FormatPainterActive && !doubleClick)
            await Editor.StopFormatPainterAsync();
        else await Editor.StartFormatPainterAsync(doubleClick);
    }

    /// <summary>
    /// Subscribes the window to the editor's events; it needs to run once, since each call adds
    /// another set of handlers.
    /// </summary>
    private void WireEditor()
    {
        Editor.ContentChanged += (_, _) => MarkDirty();
        Editor.SendRequested += async (_, _) => await SendAsync();
        Editor.SaveRequested += async (_, _) => await SaveDraftAsync(false);
        Editor.PrintRequested += (_, _) => Print();
        Editor.FindRequested += (_, replace) => OpenFind(replace);
        Editor.LinkRequested += async (_, _) => await InsertLinkAsync();
        Editor.ImagePropertiesRequested += async (_, _) => await EditImageAsync();
        Editor.FocusPreviousRequested += (_, _) => SubjectBox.Focus();
        // A file dropped into the editor becomes an attachment rather than inline content, and the
        // window is marked changed.
        Editor.FileDropped += (_, file) =>
        {
            _attachments.Add(new ComposeAttachment
            {
                FileName = file.FileName, ContentType = file.ContentType, Content = file.Content,
            });
            ShowAttachments();
            MarkDirty();
        };
        Editor.FilesPasted += async (_, _) => await PasteFilesAsync();
        Editor.QuickPartRequested += async (_, text) => await QuickPartAsync(text);
        Editor.FormatPainterChanged += (_, _) =>
        {
            // Keep the button and the bar toggle in sync (the latter also when
            // the painter turns off by itself after one application).
            PainterButton.Classes.Set("active", Editor.FormatPainterActive);
            BarPainterButton.Classes.Set("active", Editor.FormatPainterActive);
        };
        // A pointer release anywhere in the window while the painter is
        // active is passed on to the editor.
        AddHandler(PointerReleasedEvent, (_, _) =>
        {
            // The handler runs in the tunnel phase and also for handled events, so releases reach
            // it before and regardless of child controls. The returned task is not awaited.
            if (Editor.FormatPainterActive) Editor.FormatPainterPointerUpAsync();
        }, RoutingStrategies.Tunnel, true);
        // Toggle buttons mirror the formatting at the caret; the size box is not updated here.
        Editor.SelectionStateChanged += (_, state) =>
        {
            BoldButton.Classes.Set("active", state.Bold);
            ItalicButton.Classes.Set("active", state.Italic);
            UnderlineButton.Classes.Set("active", state.Underline);
            StrikeButton.Classes.Set("active", state.Strikethrough);
            BulletsButton.Classes.Set("active", state.BulletList);
            NumbersButton.Classes.Set("active", state.NumberList);
            LeftButton.Classes.Set("active", state.AlignLeft);
            CenterButton.Classes.Set("active", state.AlignCenter);
            RightButton.Classes.Set("active", state.AlignRight);
            JustifyButton.Classes.Set("active", state.AlignJustify);
            // The editor's font name is matched case-insensitively against the list; an unknown
            // font leaves the box unchanged.
            if (state.FontName is { Length: > 0 } && FontBox.ItemsSource is List<string> fonts)
            {
                // Guards FontBox.SelectionChanged for the duration of the programmatic selection.
                _updatingFont = true;
                var match = fonts.FirstOrDefault(f => f.Equals(
                    state.FontName, StringComparison.OrdinalIgnoreCase));
                if (match is not null) FontBox.SelectedItem = match;
                _updatingFont = false;
            }
        };
    }

    /// <summary>
    /// Switches between plain and rich text, asking first before going to plain.
    /// </summary>
    private async Task SetPlainTextModeAsync(bool plain)
    {
        // Requesting the current mode is a no-op, and so no confirmation appears.
        if (plain == this.Editor.PlainTextMode)
            return;

        // Without the rich editor there is no way back from plain text.
        if (this.Editor.RichUnavailable && !plain)
            return;

        if (plain)
        {
            if (!await Dialogs.ConfirmAsync(this, L.T("Nur Text"),
                    L.T("Beim Wechsel zu Nur-Text gehen Formatierungen und eingebettete Bilder verloren. Fortfahren?")))
                return;
            // Keep the user's words; embedded pictures cannot survive in
            // plain text. Stays converted after switching back.
            var text = await this.Editor.GetPlainTextAsync();
            // The text is read before the mode flips, then set back as HTML built from that text.
            this.Editor.PlainTextMode = true;
            await this.Editor.SetHtmlAsync(HtmlUtil.FromText(text));
        }
        else
        {
            // Going back reads the current plain content and sets it again in rich mode, so lost
            // formatting stays lost.
            var html = await this.Editor.GetHtmlAsync();
            this.Editor.PlainTextMode = false;
            await this.Editor.SetHtmlAsync(html);
        }

        // The formatting toolbar is shown only in rich mode.
        this.FormatBar.IsVisible = !plain;
        this.MarkDirty();
        this.UpdateStatus();
    }

    private async Task EditSourceAsync()
    {
        // Source editing applies only to rich content.
        if (this.Editor.PlainTextMode)
            return;

        var html = await this.Editor.GetHtmlAsync();
        var result = await new HtmlSourceWindow(html).ShowDialog<string>(this);
        // A null result means the dialog was cancelled, and the content is left as it was.
        if (result is not null)
        {
            await this.Editor.SetHtmlAsync(result);
            this.MarkDirty();
        }
    }

    private async Task InsertLinkAsync()
    {
        // With a picture selected, the link command opens the picture's properties instead.
        if (await this.Editor.SelectedImageAsync() is not null)
        {
            await this.EditImageAsync();
            return;
        }

        var selected = await this.Editor.GetSelectionTextAsync();
        var result = await new LinkWindow(selected).ShowDialog<(string Url, string Text)?>(this);
        // A cancelled dialog, or a URL that is blank after trimming, inserts nothing.
        if (result is not { } chosen || chosen.Url.Trim().Length == 0)
            return;

        var url = result.Value.Url.Trim();
        if (!url.Contains(':'))
            url = url.Contains('@') ? "mailto:" + url : "https://" + url;
        // With a selection, the selected text becomes the link. Otherwise a new anchor is inserted
        // with encoded URL and label, and the untrimmed URL serves as the label when no text was
        // given.
        if (selected.Length > 0)
            await this.Editor.ExecAsync("createLink", url);
        else
            await this.Editor.InsertHtmlAsync(
                $"<a href=\"{System.Net.WebUtility.HtmlEncode(url)}\">{System.Net.WebUtility.HtmlEncode(result.Value.Text.Length > 0 ? result.Value.Text : result.Value.Url)}</a>");
        // Marked changed on both paths.
        this.MarkDirty();
    }
}
