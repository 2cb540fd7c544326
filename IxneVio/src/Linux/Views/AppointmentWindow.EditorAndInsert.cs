/*
 * Wires the appointment window's format bar and rich-text editor events, and implements its insert
 * commands: links, pictures, tables, snippets, drop caps and text from files. Button clicks and
 * editor requests go to Editor methods, mostly ExecAsync with an editing command name or
 * InsertHtmlAsync with a generated HTML fragment. Selection changes flow back from the editor to
 * set the "active" class on three groups of buttons and to sync the font box, and the
 * _updatingFont flag keeps that sync from echoing back into the editor. Most insert paths first
 * call RequireHtml, so they only act in rich mode and otherwise show a hint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AppointmentWindow : Window
{
    /// <summary>
    /// Builds the shortcut overview as tab-separated label and description rows, one per line, with
    /// blank lines between groups; most labels pass through L.T for localization.
    /// </summary>
    static string ShortcutsText() {
        string nl = Environment.NewLine;
        return L.T("Neue Nachricht") + "\t\t" + L.T("Speichern") + nl +
            L.T("Nachricht senden") + "\t\t" + L.T("Drucken") + nl +
            "Esc\t\t" + L.T("Schließen") + nl + nl +
            L.T("Fett / Kursiv / Unterstrichen") + "\t" + L.T("Fett / Kursiv / Unterstrichen") + nl +
            L.T("Strg+Umschalt+C / V") + "\t" + L.T("Format kopieren / übertragen") + nl +
            L.T("In Verwendung") + "\t\t" + L.T("Link einfügen") + nl +
            L.T("Aufgabe") + "\t" + L.T("Rückgängig / Wiederholen") + nl +
            L.T("Senden") + "\t\t" + L.T("Alles markieren") + nl + nl +
            "F3\t\t" + L.T("Schnellbaustein einfügen (Namen vorher tippen)") + nl +
            "Alt+Q\t\t" + L.T("Was möchten Sie tun? (Befehl suchen)");
    }
    /// <summary>
    /// Help text for quick parts, covering both the Insert menu route and the F3 route, where a
    /// typed name or unambiguous prefix is expanded.
    /// </summary>
    static string QuickPartsHelpText() {
        string nl = Environment.NewLine;
        return L.T("Schnellbausteine sind vorbereitete Textblöcke (z. B. Grußformeln, Standardantworten).") + nl + nl +
            L.T("Einfügen:") + nl +
            L.T("•  Einfügen → Schnellbausteine und den Baustein wählen, oder") + nl +
            L.T("•  im Text den Namen des Bausteins (oder seinen eindeutigen Anfang) tippen und F3 drücken.") + nl + nl +
            L.T("Ist der getippte Text nicht eindeutig, erscheint die Auswahl.");
    }

    // ---------- Gestaltungsleiste ----------

    void WireFormatBar() {
        // _updatingFont is set while WireEditor mirrors the caret's font into FontBox; without
        // this guard that programmatic selection would re-apply the same font to the current
        // selection.
        FontBox.SelectionChanged += async (_, _) => {
            if (_updatingFont || FontBox.SelectedItem is not string family) return;
            await Editor.SetFontFamilyAsync(family);
        };
        SizeBox.SelectionChanged += async (_, _) => {
            if (_updatingFont || SizeBox.SelectedItem is not string text) return;
            // Size entries are parsed with the current culture, so "10,5" parses as 10.5 under a
            // German culture; text that does not parse is ignored without a message.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double size))
                await Editor.SetFontSizeAsync(size);
        };

        BoldButton.Click += async (_, _) => await Editor.ExecAsync("bold");
        ItalicButton.Click += async (_, _) => await Editor.ExecAsync("italic");
        UnderlineButton.Click += async (_, _) => await Editor.ExecAsync("underline");
        StrikeButton.Click += async (_, _) => await Editor.ExecAsync("strikeThrough");
        // The boolean picks the highlight variant of ColorMenu; the callback receives the chosen
        // color and passes it as the value of the editing command.
        ColorButton.Click += (_, _) => ColorMenu.Show(ColorButton, false, color => Editor.ExecAsync("foreColor", color));
        HighlightButton.Click += (_, _) => ColorMenu.Show(HighlightButton, true, color => Editor.ExecAsync("hiliteColor", color));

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
        // formatBlock with "blockquote" turns the current block into a quotation block.
        BarQuoteButton.Click += async (_, _) => await Editor.ExecAsync("formatBlock", "blockquote");
        BarPainterButton.Click += async (_, _) => await TogglePainterAsync();
        ClearButton.Click += async (_, _) => await Editor.ExecAsync("removeFormat");
        BarUndoButton.Click += async (_, _) => await Editor.ExecAsync("undo");
        BarRedoButton.Click += async (_, _) => await Editor.ExecAsync("redo");
    }

    void WireEditor() {
        // Edits count only once the body has loaded, so changes raised while the initial body is
        // being set are not counted as user edits.
        Editor.ContentChanged += (_, _) => { if (_bodyLoaded) _bodyEdits++; };
        Editor.SaveRequested += async (_, _) => await SaveAsync(false);
        Editor.PrintRequested += (_, _) => Print();
        Editor.LinkRequested += async (_, _) => await InsertLinkAsync();
        Editor.ImagePropertiesRequested += async (_, _) => await EditImageAsync();
        Editor.FocusPreviousRequested += (_, _) => SubjectBox.Focus();
        Editor.QuickPartRequested += async (_, text) => await QuickPartAsync(text);
        // Both painter buttons mirror the editor's painter state, whichever side started or ended
        // it.
        Editor.FormatPainterChanged += (_, _) => {
            PainterButton.Classes.Set("active", Editor.FormatPainterActive);
            BarPainterButton.Classes.Set("active", Editor.FormatPainterActive);
        };
        // Registered as a tunnelling handler that also receives handled events, so a pointer
        // release anywhere in the window reaches the painter even if a child control consumed it;
        // the returned task is not awaited.
        AddHandler(InputElement.PointerReleasedEvent, (_, _) => {
            if (Editor.FormatPainterActive) _ = Editor.FormatPainterPointerUpAsync();
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
        // One selection state drives three button groups: the format bar, and the Msg and Para
        // groups, which each cover a subset of the same flags.
        Editor.SelectionStateChanged += (_, state) => {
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

            MsgBoldButton.Classes.Set("active", state.Bold);
            MsgItalicButton.Classes.Set("active", state.Italic);
            MsgUnderlineButton.Classes.Set("active", state.Underline);
            MsgStrikeButton.Classes.Set("active", state.Strikethrough);
            MsgBulletsButton.Classes.Set("active", state.BulletList);
            MsgNumbersButton.Classes.Set("active", state.NumberList);

            ParaBulletsButton.Classes.Set("active", state.BulletList);
            ParaNumbersButton.Classes.Set("active", state.NumberList);
            ParaLeftButton.Classes.Set("active", state.AlignLeft);
            ParaCenterButton.Classes.Set("active", state.AlignCenter);
            ParaRightButton.Classes.Set("active", state.AlignRight);
            ParaJustifyButton.Classes.Set("active", state.AlignJustify);

            // Syncs only when the editor reports a font name and the box is bound to a
            // List<string>; the lookup ignores case, and an unknown font leaves the current
            // selection unchanged.
            if (state.FontName.Length > 0 && FontBox.ItemsSource is List<string> families) {
                _updatingFont = true;
                string? match = families.FirstOrDefault(family =>
                    family.Equals(state.FontName, StringComparison.OrdinalIgnoreCase));
                if (match != null) FontBox.SelectedItem = match;
                _updatingFont = false;
            }
        };
    }

    /// <summary>
    /// Two clicks within 450 ms count as a double click. A single click toggles the painter; a
    /// double click starts it with locked set. Example: clicks at 0 ms and 300 ms give locked =
    /// true on the second, so StartFormatPainterAsync(true) runs even though the painter is already
    /// active.
    /// </summary>
    async Task TogglePainterAsync() {
        DateTime now = DateTime.UtcNow;
        bool locked = now - _painterClick < TimeSpan.FromMilliseconds(450);
        _painterClick = now;

        if (Editor.FormatPainterActive && !locked)
            await Editor.StopFormatPainterAsync();
        else
            await Editor.StartFormatPainterAsync(locked);
    }

    /// <summary>
    /// Offers one item per predefined line height, labelled through LineHeightText; the last item
    /// passes 0, labelled as matching the rest of the text.
    /// </summary>
    void ShowLineSpacingMenu(Control anchor) {
        var flyout = new MenuFlyout();
        foreach (double value in ComposeBaseFont.LineHeights) {
            var item = new MenuItem { Header = ComposeBaseFont.LineHeightText(value) };
            item.Click += async (_, _) => await Editor.SetLineHeightAsync(value);
            flyout.Items.Add(item);
        }
        var normal = new MenuItem { Header = L.T("Wie der übrige Text") };
        normal.Click += async (_, _) => await Editor.SetLineHeightAsync(0);
        flyout.Items.Add(normal);
        flyout.ShowAt(anchor);
    }

    /// <summary>
    /// Editor.Print returns false when it does not print, which the message ties to the editor not
    /// being in HTML format; the info dialog is not awaited.
    /// </summary>
    void Print() {
        if (!Editor.Print())
            _ = Dialogs.InfoAsync(this, L.T("Drucken"), L.T("Drucken ist nur im HTML-Format möglich."));
    }

    /// <summary>
    /// hasSelection decides the heading, so the user sees whether the numbers describe the
    /// selection or the whole text; counts are shown with N0 digit grouping.
    /// </summary>
    async Task WordCountAsync() {
        var (hasSelection, words, characters, charactersWithSpaces, paragraphs) = await Editor.TextStatisticsAsync();
        await Dialogs.InfoAsync(this, L.T("Wörter zählen"),
            (hasSelection ? L.T("Markierung") : L.T("Beschreibung")) + Environment.NewLine + Environment.NewLine +
            L.T("Wörter: {0:N0}", words) + Environment.NewLine +
            L.T("Zeichen (ohne Leerzeichen): {0:N0}", charactersWithSpaces) + Environment.NewLine +
            L.T("Zeichen (mit Leerzeichen): {0:N0}", characters) + Environment.NewLine +
            L.T("Absätze: {0:N0}", paragraphs));
    }

    /// <summary>
    /// Shared gate for insert commands: true in rich mode, otherwise a hint is shown and false
    /// tells the caller to stop.
    /// </summary>
    bool RequireHtml() {
        if (Editor.IsRich)
            return true;

        ShowHint(L.T("Das gibt es nur im HTML-Format."));
        return false;
    }

    async Task InsertSnippetAsync(string html) {
        if (!RequireHtml())
            return;
        await Editor.InsertHtmlAsync(html);
    }

    /// <summary>
    /// show opens a dialog that yields HTML; null or an empty string means nothing is inserted. The
    /// HTML check runs first, so the dialog never opens in plain-text mode.
    /// </summary>
    async Task InsertObjectAsync(Func<Task<string?>> show) {
        if (!RequireHtml())
            return;
        if (await show() is { Length: > 0 } html) await InsertSnippetAsync(html);
    }

    /// <summary>
    /// Builds a two-level menu with one submenu per group and one entry per item; each entry's
    /// handler captures that item's HTML and inserts it through InsertSnippetAsync.
    /// </summary>
    void ShowGroupMenu(Control anchor, IReadOnlyList<InsertionGroup> groups) {
        var flyout = new MenuFlyout();
        foreach (InsertionGroup group in groups) {
            var item = new MenuItem { Header = group.Name };
            foreach (InsertionItem entry in group.Items) {
                string html = entry.Html;
                var menuItem = new MenuItem { Header = entry.Text };
                menuItem.Click += async (_, _) => await InsertSnippetAsync(html);
                item.Items.Add(menuItem);
            }
            flyout.Items.Add(item);
        }
        flyout.ShowAt(anchor);
    }

    /// <summary>
    /// Each text is HTML-encoded and inserted literally; unlike InsertSnippetAsync this path does
    /// not call RequireHtml.
    /// </summary>
    void ShowTextMenu(Control anchor, IEnumerable<string> texts) {
        var flyout = new MenuFlyout();
        foreach (string text in texts) {
            var item = new MenuItem { Header = text };
            item.Click += async (_, _) => await Editor.InsertHtmlAsync(WebUtility.HtmlEncode(text));
            flyout.Items.Add(item);
        }
        flyout.ShowAt(anchor);
    }

    MenuFlyout TableMenu() {
        var flyout = new MenuFlyout();
        // Each preset passes a size string in the rows x columns form that InsertTableAsync
        // parses, so "5x2" gives 5 rows and 2 columns, matching its label.
        foreach (var (size, label) in new[] { ("2x2", "2 × 2"), ("3x3", "3 × 3"), ("4x4", "4 × 4"), ("5x2", L.T("2 Spalten × 5 Zeilen")) }) {
            var item = new MenuItem { Header = label };
            item.Click += async (_, _) => await InsertTableAsync(size);
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new Separator());
        var custom = new MenuItem { Header = L.T("Tabelle einfügen...") };
        custom.Click += async (_, _) => {
            // The typed text is passed on unchanged; a cancelled or blank entry inserts nothing,
            // and malformed sizes are reported by InsertTableAsync.
            if (await Dialogs.InputAsync(this, L.T("Tabelle einfügen"), L.T("Zeilen x Spalten (z. B. 3x4):"), "3x3") is var size && !string.IsNullOrWhiteSpace(size))
                await InsertTableAsync(size);
        };
        flyout.Items.Add(custom);
        return flyout;
    }

    async Task InsertTableAsync(string size) {
        // Accepts x or ×, any case, and spaces around the numbers: " 3 × 4 " becomes "3 x 4",
        // splits into "3" and "4", and gives 3 rows and 4 columns. Input without a separator, or
        // with a third part, fails the two-part check.
        string[] parts = size.ToLowerInvariant().Replace('×', 'x').Split('x', StringSplitOptions.TrimEntries);
        if (parts.Length != 2 || !int.TryParse(parts[0], out int rows) || !int.TryParse(parts[1], out int columns) ||
            rows < 1 || columns < 1) {
            ShowHint(L.T("Bitte die Größe als Zeilen x Spalten angeben, z. B. 3x4."));
            return;
        }
        // The size is validated before the HTML check, so a malformed size shows its hint even in
        // plain-text mode.
        if (!RequireHtml())
            return;

        await Editor.InsertTableAsync(rows, columns);
    }

    MenuFlyout PictureMenu() => new() {
        Items = {
            Item(L.T("Aus Datei..."), InsertPictureAsync),
            Item(L.T("Von Webadresse..."), InsertPictureFromUrlAsync)
        }
    };

    async Task InsertPictureAsync() {
        if (!RequireHtml())
            return;

        // Several files may be chosen; cancelling yields an empty list and the loop below inserts
        // nothing.
        IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions {
            Title = L.T("Bild einfügen"),
            AllowMultiple = true,
            FileTypeFilter = [new FilePickerFileType(L.T("Bilder")) {
                Patterns = ["*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.webp"]
            }]
        });

        // Each image is embedded inline as a base64 data URI, with the MIME type taken from the
        // file name and max-width:100% so it never exceeds the body width; files are inserted one
        // after another in list order.
        foreach (IStorageFile file in files) {
            byte[] bytes = await ReadAsync(file);
            string mime = MimeKit.MimeTypes.GetMimeType(file.Name);
            await Editor.InsertHtmlAsync($"<img src=\"data:{mime};base64,{Convert.ToBase64String(bytes)}\" style=\"max-width:100%\">");
        }
    }

    async Task InsertPictureFromUrlAsync() {
        if (!RequireHtml())
            return;

        string? url = await Dialogs.InputAsync(this, L.T("Bild einfügen"), L.T("Adresse (URL) des Bildes:"), "https://");
        if (string.IsNullOrWhiteSpace(url))
            return;

        // ImageFromUrl returns null for an address it rejects, and the hint then asks for an http
        // or https address.
        string? html = ComposeInsertions.ImageFromUrl(url);
        if (html == null) {
            ShowHint(L.T("Bitte eine gültige Webadresse (http oder https) angeben."));
            return;
        }
        await InsertSnippetAsync(html);
    }

    // ---------- Link / Bild ----------

    async Task InsertLinkAsync() {
        // With an image selected, the link command edits that image instead, so its link is
        // changed in the image properties dialog.
        if (await Editor.SelectedImageAsync() != null) {
            await EditImageAsync();
            return;
        }

        string selected = await Editor.GetSelectionTextAsync();
        // The dialog yields null on cancel; the pattern also stops on an address that is empty or
        // only whitespace.
        if (await new LinkWindow(selected).ShowDialog<(string Address, string Display)?>(this) is not ({ } rawAddress, var display) ||
            rawAddress.Trim().Length == 0)
            return;

        string address = rawAddress.Trim();
        if (!address.Contains(':'))
            address = address.Contains('@') ? "mailto:" + address : "https://" + address;

        // With selected text, createLink wraps the selection; otherwise a new anchor is inserted,
        // showing the display text or, if that is empty, the address as typed, both HTML-encoded.
        if (selected.Length > 0)
            await Editor.ExecAsync("createLink", address);
        else
            await Editor.InsertHtmlAsync($"<a href=\"{WebUtility.HtmlEncode(address)}\">{WebUtility.HtmlEncode(display.Length > 0 ? display : rawAddress)}</a>");
    }

    async Task EditImageAsync() {
        EditorImage? image = await Editor.SelectedImageAsync();
        if (image == null)
            return;

        // A null result means the dialog was cancelled and the image stays as it is.
        EditorImage? result = await new ImagePropertiesWindow(image).ShowDialog<EditorImage?>(this);
        if (result == null)
            return;

        // Die Breite nur bei Änderung anfassen.
        await Editor.SetImageAsync(result.Href, result.Alt, result.Width == image.Width ? 0 : result.Width);
    }

    async Task InsertDropCapAsync() {
        if (!RequireHtml())
            return;

        // DropCap is given the selected text; a null result makes the hint ask the user to select
        // the text whose first letter becomes the initial.
        string? html = ComposeInsertions.DropCap(await Editor.GetSelectionTextAsync());
        if (html == null) {
            ShowHint(L.T("Zuerst den Text markieren, dessen erster Buchstabe die Initiale werden soll."));
            return;
        }
        await InsertSnippetAsync(html);
    }

    async Task InsertTextFromFileAsync() {
        if (!RequireHtml())
            return;

        // Only one file may be chosen; cancelling returns an empty list, which the count check
        // below handles.
        IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions {
            Title = L.T("Text aus Datei einfügen"),
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(L.T("Textdateien")) {
                Patterns = ["*.txt", "*.htm", "*.html", "*.csv", "*.md"]
            }]
        });
        if (files.Count == 0)
            return;

        try {
            // The file is decoded as UTF-8 whatever its type, and TextFromFile also receives the
            // file name; read and decode errors end in an info dialog showing the exception
            // message instead of propagating.
            string text = Encoding.UTF8.GetString(await ReadAsync(files[0]));
            await InsertSnippetAsync(ComposeInsertions.TextFromFile(files[0].Name, text));
        } catch (Exception exc) {
            await Dialogs.InfoAsync(this, L.T("Text aus Datei einfügen"),
                L.T("Die Datei konnte nicht gelesen werden:{0}{1}", Environment.NewLine, exc.Message));
        }
    }
}
