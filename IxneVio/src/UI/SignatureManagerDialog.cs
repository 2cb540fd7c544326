/*
 * Loads the profile's signatures and sending accounts, lets the user edit both in memory and
 * writes them back only when OK is pressed. On load the signatures fill _signatures and
 * _persisted, and each account becomes one or more senders with entries in _defaults; only then
 * are the list and sender combo filled, the editor started and the first signature shown. Edits
 * stay in the working objects: CaptureCurrentAsync copies the active view's HTML into _current
 * before any switch or save and marks it in _dirty. The _loading flag mutes SelectedIndexChanged
 * handlers while lists and combos are refilled in code. btnOk_Click then deletes, saves and
 * updates accounts in that order.
 */
using System.Net;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.Compose;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.Winform.Controls;
using WelnoTix.MailClient.Winform;
using WelnoTix.Windows.Forms.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailBaseFont = WelnoTix.MailClient.MailBaseFont;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Verwaltet die Signaturen und ordnet sie den Konten zu (<see cref="MailAccount"/>:
/// Signatur neue Nachrichten / Antworten). Die Signaturen sind eigene Objekte mit Namen,
/// und pro Absender ist eine Signatur als Standard für neue Nachrichten und eine für
/// Antworten hinterlegt. Links die Liste der Signaturen mit Neu/Umbenennen/Löschen,
/// rechts die Symbolleiste und der Editor, darunter die Standardsignaturen.
/// </summary>
public partial class SignatureManagerDialog : Form
{
    /// <summary>
    /// Files above 307,200 bytes ask for confirmation before being embedded; a 400,000-byte file is
    /// reported as 390 KB by integer division.
    /// </summary>
    const long LargeImageBytes = 300 * 1024;

    /// <summary>
    /// Null only when built through the parameterless constructor; Load and OK then return at once
    /// and nothing is read or written.
    /// </summary>
    readonly ProfileSession? _session;

    /// <summary>Wert für „Standardsignatur gilt auch für diesen Absender".</summary>
    const string Inherit = "*";

    /// <summary>
    /// Working copy of every signature in the list; a deleted one is removed here and moved to
    /// _deleted only if it was loaded from the store.
    /// </summary>
    readonly List<SignatureItem> _signatures = [];
    /// <summary>
    /// Only signatures that already existed in the store; one created and deleted in the same
    /// session never reaches the store.
    /// </summary>
    readonly List<SignatureItem> _deleted = [];
    /// <summary>
    /// Ids of signatures created, renamed or with changed HTML; only these are saved on OK.
    /// </summary>
    readonly HashSet<string> _dirty = [];
    /// <summary>
    /// Ids read from the store at load time, used to decide whether a deletion has to go to the
    /// store.
    /// </summary>
    readonly HashSet<string> _persisted = [];
    /// <summary>
    /// Per-sender defaults keyed by account id and sender address; values are signature ids, an
    /// empty string for none, or Inherit for non-primary senders.
    /// </summary>
    readonly Dictionary<(string accountId, string address), (string newId, string replyId)> _defaults = [];
    /// <summary>
    /// One entry per selectable sender, in the order they appear in cboAccount.
    /// </summary>
    readonly List<Sender> _senders = [];
    /// <summary>
    /// Sending accounts ordered by SortOrder; also the source of the author name for new
    /// signatures.
    /// </summary>
    List<MailAccount> _accounts = [];

    /// <summary>
    /// Signature whose HTML the editor currently shows; CaptureCurrentAsync writes back into this
    /// object.
    /// </summary>
    SignatureItem? _current;
    /// <summary>
    /// True while lists and combos are filled in code, so their change handlers neither capture
    /// editor HTML nor overwrite _defaults.
    /// </summary>
    bool _loading;
    /// <summary>Eingebauter Freitext-Editor statt WebView2 (kein Edge-WebView2-Runtime vorhanden).</summary>
    bool _textMode;
    /// <summary>HTML-Quelltext-Ansicht.</summary>
    bool _sourceMode;
    /// <summary>
    /// Set while tbFont is moved to match the editor selection, so tbFont_SelectedIndexChanged does
    /// not send that font back to the editor.
    /// </summary>
    bool _updatingFont;

    public SignatureManagerDialog()
    {
        // Must run first because every control field is created here; SetToolIcons and
        // FillSymbolMenu fill items of the toolbar it builds.
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        SetToolIcons();
        FillSymbolMenu();
        edtSignature.TidyPastedSpacing = true;
    }

    public SignatureManagerDialog(ProfileSession session) : this() => _session = session;

    async void SignatureManagerDialog_Load(object sender, EventArgs e)
    {
        if (_session is null)
            return;
        // From here on the editor stays disabled until ShowSignature receives a signature.
        Theme.Apply(toolFormat);
        lstSignatures.DisplayMember = nameof(SignatureItem.Name);
        SetEditorEnabled(false);
        // _loading is raised for the whole load so no handler reacts before the data is complete.
        _loading = true;
        try
        {
            var signatures = await _session.Items.GetSignaturesAsync();
            _signatures.AddRange(signatures);
            // Every loaded id counts as persisted, so deleting it later schedules a store
            // deletion.
            foreach (var s in signatures)
                _persisted.Add(s.Id);

            var accounts = await _session.Accounts.GetSendingAccountsAsync();
            _accounts = accounts.OrderBy(a => a.SortOrder).ToList();
            foreach (var account in _accounts)
                AddSenders(account);
        }
        catch (Exception ex)
        {
            // A failure is reported and the dialog continues with whatever had been loaded up to
            // that point.
            Program.ShowError(L.T("Signaturen laden"), ex);
        }
        finally
        {
            _loading = false;
        }

        // The form can be closed while the awaits run; then no control is touched.
        if (IsDisposed)
            return;
        // Pre-selects the first signature in load order; FillList falls back to the first sorted
        // entry if there is none.
        FillList(_signatures.FirstOrDefault()?.Id);
        FillAccounts();

        // The editor is initialised only after the lists, and the selected signature is shown once
        // it is known whether the rich editor or the text fallback is active.
        await InitEditorAsync();
        ShowSignature(lstSignatures.SelectedItem as SignatureItem);
    }

    void FillList(string? selectId)
    {
        // Rebuilds the list sorted by name, ignoring case in the current culture, and selects
        // selectId or else the first entry; callers show the signature themselves because _loading
        // mutes the selection handler.
        _loading = true;
        try
        {
            lstSignatures.BeginUpdate();
            lstSignatures.Items.Clear();
            foreach (var signature in _signatures.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase))
                lstSignatures.Items.Add(signature);
            var selected = _signatures.FirstOrDefault(s => s.Id == selectId);
            lstSignatures.SelectedItem = selected;
            if (lstSignatures.SelectedIndex < 0 && lstSignatures.Items.Count > 0)
                lstSignatures.SelectedIndex = 0;
            lstSignatures.EndUpdate();
        }
        finally
        {
            _loading = false;
        }
        btnRename.Enabled = btnDelete.Enabled = lstSignatures.SelectedIndex >= 0;
    }

    /// <summary>
    /// Switches the editor to the newly selected signature after saving the edits of the previous
    /// one into its object.
    /// </summary>
    async void lstSignatures_SelectedIndexChanged(object sender, EventArgs e)
    {
        btnRename.Enabled = btnDelete.Enabled = lstSignatures.SelectedIndex >= 0;
        // Selection set in code: the caller already handles capture and display.
        if (_loading)
            return;
        var selected = lstSignatures.SelectedItem as SignatureItem;
        // Re-selecting the shown signature would otherwise capture and reload it needlessly.
        if (selected == _current)
            return;
        // Awaited before ShowSignature so the old HTML is read before the editor content is
        // replaced.
        await CaptureCurrentAsync();
        ShowSignature(selected);
    }

    /// <summary>Gibt es schon eine andere Signatur mit diesem Namen?</summary>
    bool NameExists(string name, SignatureItem? except)
        => _signatures.Any(s => s != except && string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// Blank names cancel, and a name that already exists, ignoring case, is rejected with a
    /// warning.
    /// </summary>
    async void btnNew_Click(object sender, EventArgs e)
    {
        var name = TextInputDialog.Ask(this, L.T("Neue Signatur"),
            L.T("Name der neuen Signatur:"));
        if (string.IsNullOrWhiteSpace(name))
            return;
        if (NameExists(name, null))
        {
            DialogHelper.Warn(this, L.T("Die Signatur „{0}“ gibt es bereits.", name));
            return;
        }
        // Saves the current edits before the editor switches to the new signature.
        await CaptureCurrentAsync();
        // Takes the first non-blank sender name in account order; with none, the second line gets
        // an empty <br> instead of the encoded name.
        var authorName = _accounts.Select(a => a.SenderName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? string.Empty;
        var signature = new SignatureItem
        {
            Name = name,
            Html = "<div>Mit freundlichen Grüßen</div><div>" + (authorName.Length > 0 ? WebUtility.HtmlEncode(authorName) : "<br>") + "</div>",
        };
        _signatures.Add(signature);
        // Marked dirty so OK saves it; since it is not in _persisted, deleting it before OK never
        // touches the store.
        _dirty.Add(signature.Id);
        FillList(signature.Id);
        // Rebuilds the default combos so the new signature can be chosen as a default at once.
        RefreshSignatureCombos();
        // Called directly because FillList muted the selection event.
        ShowSignature(signature);
    }

    void btnRename_Click(object sender, EventArgs e)
    {
        if (lstSignatures.SelectedItem is not SignatureItem signature)
            return;
        var name = TextInputDialog.Ask(this, L.T("Signatur umbenennen"),
            L.T("Neuer Name für „{0}“:", signature.Name), signature.Name);
        // Blank input and an unchanged name end here; a change of case only, such as "Privat" to
        // "privat", passes because NameExists skips the signature itself.
        if (string.IsNullOrWhiteSpace(name) || name == signature.Name)
            return;
        if (NameExists(name, signature))
        {
            DialogHelper.Warn(this, L.T("Die Signatur „{0}“ gibt es bereits.", name));
            return;
        }
        signature.Name = name;
        _dirty.Add(signature.Id);
        FillList(signature.Id);
        RefreshSignatureCombos();
    }

    /// <summary>
    /// Asks for confirmation, then removes the signature from the working list and from every
    /// sender default that pointed to it.
    /// </summary>
    void btnDelete_Click(object sender, EventArgs e)
    {
        if (lstSignatures.SelectedItem is not SignatureItem signature)
            return;
        if (!DialogHelper.Confirm(this, L.T("Signatur „{0}“ löschen?", signature.Name), L.T("Signatur löschen")))
            return;
        _signatures.Remove(signature);
        // Dropped from _dirty so OK does not save a signature that is gone.
        _dirty.Remove(signature.Id);
        if (_persisted.Contains(signature.Id))
            _deleted.Add(signature);
        // Iterates over a copy of the keys because entries are reassigned inside the loop; a
        // default equal to the deleted id becomes empty, meaning no signature.
        foreach (var key in _defaults.Keys.ToList())
        {
            var (newId, replyId) = _defaults[key];
            _defaults[key] = (newId == signature.Id ? string.Empty : newId, replyId == signature.Id ? string.Empty : replyId);
        }
        // The deleted signature is dropped without capturing its editor contents into it.
        _current = null;
        FillList(null);
        RefreshSignatureCombos();
        // Shows whatever FillList selected, the first remaining signature or nothing.
        ShowSignature(lstSignatures.SelectedItem as SignatureItem);
    }

    // --- Editor ------------------------------------------------------------------------

    async Task InitEditorAsync()
    {
        try
        {
            // True means the rich editor is usable; otherwise the logged reason is followed by the
            // text fallback, and an exception leads to the same fallback.
            if (await edtSignature.InitializeAsync())
                return;
            Services.Log.Info("Signatur-Editor: " + edtSignature.RichUnavailableReason);
        }
        catch (Exception ex)
        {
            Services.Log.Error("Signatur-Editor (WebView2)", ex);
        }
        UseTextEditor();
    }

    /// <summary>Fällt auf den einfachen Freitext-Editor zurück (ohne Format-Symbolleiste).</summary>
    void UseTextEditor()
    {
        // Set before the IsDisposed check so later calls still pick the text view even if the
        // controls are no longer touched.
        _textMode = true;
        if (IsDisposed)
            return;
        edtSignature.Visible = false;
        txtHtml.Visible = true;
        toolFormat.Enabled = false;
        lblEditor.Text = L.T("Signatur bearbeiten (HTML):");
    }

    void SetEditorEnabled(bool enabled)
    {
        // The format toolbar works only with a shown signature and the rich editor; in source mode
        // all items except tbSource are disabled so the user can only switch back.
        toolFormat.Enabled = enabled && !_textMode;
        foreach (ToolStripItem item in toolFormat.Items)
            item.Enabled = !_sourceMode || item == tbSource;
        edtSignature.Enabled = enabled;
        // With no signature the HTML box stays visible but read-only.
        txtHtml.ReadOnly = !enabled;
    }

    /// <summary>Die aktive Bearbeitungsansicht ist der HTML-Text (statt WYSIWYG).</summary>
    bool HtmlInTextBox => _textMode || _sourceMode;

    void ShowSignature(SignatureItem? signature)
    {
        // Loads the signature into whichever view is active; null clears it and disables editing.
        _current = signature;
        SetEditorEnabled(signature is not null);
        if (HtmlInTextBox)
        {
            txtHtml.Text = signature?.Html ?? string.Empty;
            return;
        }
        edtSignature.PlaceholderText = signature is null ? L.T("Legen Sie links eine Signatur an oder wählen Sie eine aus.") : L.T("Signatur eingeben …");
        // Not awaited: the method returns before the rich editor has loaded the HTML.
        _ = edtSignature.SetHtmlAsync(signature?.Html ?? string.Empty);
    }

    async Task<string> GetEditorHtmlAsync()
        => HtmlInTextBox ? txtHtml.Text : await edtSignature.GetHtmlAsync();

    async Task CaptureCurrentAsync()
    {
        if (_current is not { } signature)
            return;
        // Reads from the active view; the signature is marked dirty only if the text differs, so
        // switching away without edits saves nothing.
        var html = await GetEditorHtmlAsync();
        if (html != signature.Html)
        {
            signature.Html = html;
            _dirty.Add(signature.Id);
        }
    }

    // --- Symbolleiste --------------------------------------------------------------------

    void edtSignature_SelectionStateChanged(object? sender, EditorSelectionState e)
    {
        // Mirrors the editor's formatting state onto the toolbar toggles and the font combo.
        tbBold.Checked = e.Bold;
        tbItalic.Checked = e.Italic;
        tbUnderline.Checked = e.Underline;
        tbAlignLeft.Checked = e.AlignLeft;
        tbAlignCenter.Checked = e.AlignCenter;
        tbAlignRight.Checked = e.AlignRight;
        tbBullets.Checked = e.BulletList;
        tbNumbers.Checked = e.NumberList;
        // Takes the first family of a CSS font list without quotes; "\"Segoe UI\", sans-serif"
        // becomes Segoe UI.
        var family = (e.FontName ?? string.Empty).Split(',')[0].Trim().Trim('"', '\'');
        _updatingFont = true;
        try
        {
            // A family not in the list yields IndexOf(string.Empty), i.e. -1, which clears the
            // combo selection.
            tbFont.SelectedIndex = tbFont.Items.IndexOf(tbFont.Items.Cast<string>().FirstOrDefault(f => string.Equals(f, family, StringComparison.OrdinalIgnoreCase)) ?? string.Empty);
        }
        finally
        {
            _updatingFont = false;
        }
    }

    async void tbFont_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only a choice by the user reaches the editor; updates from the selection state are
        // filtered by _updatingFont.
        if (!_updatingFont && tbFont.SelectedItem is string familyName)
            await edtSignature.SetFontFamilyAsync(familyName);
    }

    async void tbFontSize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // tbFontSize is never set from the selection state, so it needs no guard; the entries are
        // whole point values such as 12.
        if (tbFontSize.SelectedItem is string size && double.TryParse(size, out var points))
            await edtSignature.SetFontSizeAsync(points);
    }

    async void tbBold_Click(object sender, EventArgs e) => await edtSignature.ExecAsync("bold");
    async void tbItalic_Click(object sender, EventArgs e) => await edtSignature.ExecAsync("italic");
    async void tbUnderline_Click(object sender, EventArgs e) => await edtSignature.ExecAsync("underline");

    /// <summary>
    /// One handler for the three alignment buttons; any sender other than center or right gives
    /// left alignment.
    /// </summary>
    async void tbAlign_Click(object sender, EventArgs e) => await edtSignature.ExecAsync(
        sender == tbAlignCenter ? "justifyCenter" : sender == tbAlignRight ? "justifyRight" : "justifyLeft");

    async void tbBullets_Click(object sender, EventArgs e) => await edtSignature.ExecAsync("insertUnorderedList");
    async void tbNumbers_Click(object sender, EventArgs e) => await edtSignature.ExecAsync("insertOrderedList");
    async void tbClearFormat_Click(object sender, EventArgs e) => await edtSignature.ExecAsync("removeFormat");

    void tbLineSpacing_DropDownOpening(object? sender, EventArgs e)
    {
        // The menu, including the designer's placeholder item, is rebuilt on every opening from
        // the line heights offered by MailBaseFont.
        tbLineSpacing.DropDownItems.Clear();
        foreach (var lineHeight in MailBaseFont.LineHeights)
            tbLineSpacing.DropDownItems.Add(new ToolStripMenuItem(MailBaseFont.LineHeightText(lineHeight),
                null, async (_, _) => await ApplySpacingAsync(() => edtSignature.SetLineHeightAsync(lineHeight, wholeTextWithoutSelection: true))));
        // A line height of 0 stands for the entry labelled as matching the rest of the text.
        tbLineSpacing.DropDownItems.Add(new ToolStripMenuItem(L.T("Wie der übrige Text"),
            null, async (_, _) => await ApplySpacingAsync(() => edtSignature.SetLineHeightAsync(0, wholeTextWithoutSelection: true))));
        tbLineSpacing.DropDownItems.Add(new ToolStripSeparator());
        var spacingMenu = new ToolStripMenuItem(L.T("Abstand zwischen den Absätzen"));
        // Paragraph spacing in points; 6 is labelled "6 pt" and 0 "Keiner".
        foreach (var points in new double[] { 0, 3, 6, 12 })
            spacingMenu.DropDownItems.Add(new ToolStripMenuItem(
                points == 0 ? L.T("Keiner") : L.T("{0} pt", points),
                null, async (_, _) => await ApplySpacingAsync(() => edtSignature.SetBlockSpacingAsync(points, wholeTextWithoutSelection: true))));
        tbLineSpacing.DropDownItems.Add(spacingMenu);
        tbLineSpacing.DropDownItems.Add(new ToolStripSeparator());
        tbLineSpacing.DropDownItems.Add(new ToolStripMenuItem(L.T("Abstände aus Outlook/Word vereinheitlichen"),
            null, async (_, _) => await ApplySpacingAsync(() => edtSignature.TidySpacingAsync())));
    }

    /// <summary>Zeilenabstand-Änderungen schreiben ins HTML der Signatur, wie alle anderen Änderungen auch.</summary>
    async Task ApplySpacingAsync(Func<Task> change)
    {
        // Does nothing without a shown signature or while the HTML text view is active; afterwards
        // the focus returns to the editor.
        if (_current is null || HtmlInTextBox)
            return;
        await change();
        edtSignature.FocusEditor();
    }

    async void tbColor_Click(object sender, EventArgs e)
    {
        using var dialog = new ColorDialog { FullOpen = true, AnyColor = true };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        var color = dialog.Color;
        // Builds a hex colour from the RGB parts, alpha dropped; R=255, G=128, B=0 gives #FF8000.
        await edtSignature.ExecAsync("foreColor", $"#{color.R:X2}{color.G:X2}{color.B:X2}");
    }

    async void tbLink_Click(object sender, EventArgs e) => await InsertLinkAsync();
    async void edtSignature_LinkRequested(object? sender, EventArgs e) => await InsertLinkAsync();

    async Task InsertLinkAsync()
    {
        // Works only in the rich editor with a signature shown.
        if (_current is null || HtmlInTextBox)
            return;
        // If an image is selected its properties are edited instead and no link is inserted.
        if (await edtSignature.EditSelectedImageAsync())
            return;
        var selection = await edtSignature.GetSelectionTextAsync();
        var url = ImagePropertiesDialog.NormalizeLink(TextInputDialog.Ask(this, L.T("Link einfügen"),
            "Adresse (z. B. https://www.example.com oder name@example.com):", "https://"));
        // An empty normalized address ends here without changes.
        if (url.Length == 0)
            return;
        // Selected text becomes the link text; otherwise a new anchor is inserted.
        if (selection.Trim().Length > 0)
        {
            await edtSignature.ExecAsync("createLink", url);
            return;
        }
        var text = url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? url[7..] : url;
        await edtSignature.InsertHtmlAsync($"<a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(text)}</a>");
    }

    /// <summary>
    /// Embeds the chosen file directly into the HTML as a base64 data URI, so the signature carries
    /// no external reference.
    /// </summary>
    async void tbImage_Click(object sender, EventArgs e)
    {
        if (_current is null || HtmlInTextBox)
            return;
        using var dialog = new OpenFileDialog
        {
            Title = L.T("Bild einfügen"),
            Filter = L.T("Bilder (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|Alle Dateien (*.*)|*.*"),
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        try
        {
            var info = new System.IO.FileInfo(dialog.FileName);
            // The size check runs before reading the file; base64 then grows the data by about a
            // third, so a 300 KB image adds about 400 KB of text.
            if (info.Length > LargeImageBytes && !DialogHelper.Confirm(this, L.T("Das Bild ist {0} KB groß. Große Bilder in der Signatur vergrößern jede Nachricht.{1}Trotzdem einfügen?", info.Length / 1024, Environment.NewLine), L.T("Bild einfügen")))
                return;
            // Chosen by extension only; .jpg, .jpeg and every other extension are labelled
            // image/jpeg.
            var mime = info.Extension.ToLowerInvariant() switch { ".png" => "image/png", ".gif" => "image/gif", ".bmp" => "image/bmp", _ => "image/jpeg" };
            var bytes = await System.IO.File.ReadAllBytesAsync(dialog.FileName);
            var src = "data:" + mime + ";base64," + Convert.ToBase64String(bytes);
            await edtSignature.InsertHtmlAsync("<img src=\"" + src + "\" alt=\"\">");
        }
        catch (Exception ex)
        {
            // Read or insert errors are shown and the editor stays unchanged.
            Program.ShowError(L.T("Bild einfügen"), ex);
        }
    }

    async void tbTable_Click(object sender, EventArgs e)
    {
        if (_current is null || HtmlInTextBox)
            return;
        var text = TextInputDialog.Ask(this, L.T("Tabelle einfügen"), L.T("Spalten × Zeilen (z. B. 2x3):"), "2x2");
        if (string.IsNullOrWhiteSpace(text))
            return;
        // Lowercased so "2X3" works; "3 × 2" splits into ["3","2"], meaning 3 columns and 2 rows.
        var parts = text.ToLowerInvariant().Split(new[] { 'x', '×', '*', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Exactly two positive whole numbers are required; anything else shows the format hint.
        if (parts.Length != 2 || !int.TryParse(parts[0], out var columns) || !int.TryParse(parts[1], out var rows) || columns < 1 || rows < 1)
        {
            DialogHelper.Warn(this, L.T("Bitte Spalten und Zeilen wie „2x3“ angeben."));
            return;
        }
        // Rows come first here, the reverse of the input order.
        await edtSignature.InsertTableAsync(rows, columns);
    }

    /// <summary>Sonderzeichen/Symbol-Menü (<see cref="SignatureSymbols"/>).</summary>
    void FillSymbolMenu()
    {
        // Each symbol's base64 image is scaled to a 16×16 copy, which stays valid after the stream
        // and source bitmap are disposed; the Tag carries the symbol for the click handler.
        foreach (var symbol in SignatureSymbols.All)
        {
            using var stream = new System.IO.MemoryStream(Convert.FromBase64String(symbol.Base64));
            using var picture = new Bitmap(stream);
            var item = new ToolStripMenuItem(L.T(symbol.Name), new Bitmap(picture, 16, 16)) { Tag = symbol };
            item.Click += symbolItem_Click;
            tbSymbol.DropDownItems.Add(item);
        }
        tbSymbol.Image = ToolIcon(MailIcon.LinkFile);
    }

    async void symbolItem_Click(object? sender, EventArgs e)
    {
        if (_current is null || HtmlInTextBox)
            return;
        // Only items built in FillSymbolMenu carry a symbol in their Tag.
        if (sender is not ToolStripMenuItem { Tag: SignatureSymbols.Symbol symbol })
            return;
        await edtSignature.InsertHtmlAsync(SignatureSymbols.Html(symbol));
        edtSignature.FocusEditor();
    }

    async void tbSource_Click(object sender, EventArgs e)
    {
        // CheckOnClick has already flipped Checked, so true means entering source view.
        if (tbSource.Checked)
        {
            // The textbox takes over the editor's current HTML; from now on HtmlInTextBox is true
            // and capture reads the textbox.
            txtHtml.Text = await edtSignature.GetHtmlAsync();
            _sourceMode = true;
            edtSignature.Visible = false;
            txtHtml.Visible = true;
            txtHtml.Focus();
        }
        else
        {
            _sourceMode = false;
            // Leaving source view pushes the edited text back into the rich editor before it
            // becomes visible again.
            await edtSignature.SetHtmlAsync(txtHtml.Text);
            txtHtml.Visible = false;
            edtSignature.Visible = true;
            edtSignature.FocusEditor();
        }
        // Re-applies the enabled states so the other toolbar items lock or unlock with the mode.
        SetEditorEnabled(_current is not null);
    }

    static Bitmap ToolIcon(MailIcon icon)
    {
        // Draws the icon in the theme text colour into a new bitmap that the caller's toolbar item
        // then holds.
        var bitmap = new Bitmap(16, 16);
        using var g = Graphics.FromImage(bitmap);
        MailIcons.Draw(g, icon, new Rectangle(0, 0, 16, 16), Theme.Text);
        return bitmap;
    }

    void SetToolIcons()
    {
        // Pairs each button with its icon; tbSymbol gets its icon in FillSymbolMenu.
        foreach (var (item, icon) in new (ToolStripItem Item, MailIcon Icon)[]
        {
            (tbBold, MailIcon.Bold), (tbItalic, MailIcon.Italic), (tbUnderline, MailIcon.Underline),
            (tbColor, MailIcon.FontColor), (tbAlignLeft, MailIcon.AlignLeft), (tbAlignCenter, MailIcon.AlignCenter),
            (tbAlignRight, MailIcon.AlignRight), (tbLineSpacing, MailIcon.LineSpacing), (tbBullets, MailIcon.BulletList),
            (tbNumbers, MailIcon.NumberList), (tbLink, MailIcon.Link), (tbImage, MailIcon.LinkFile),
            (tbTable, MailIcon.Table), (tbClearFormat, MailIcon.RemoveFormat), (tbSource, MailIcon.Code),
        })
            item.Image = ToolIcon(icon);
    }

    // --- Standardsignaturen je Absender -------------------------------------------------

    /// <summary>Das Konto selbst, jedes Alias und – bei Microsoft 365 – jedes
    /// freigegebene Postfach sind einzeln wählbare Absender.</summary>
    void AddSenders(MailAccount account)
    {
        // Trimmed, lowercased key for the account's own address; btnOk_Click normalises the same
        // way to find this entry again.
        var primary = account.EmailAddress.Trim().ToLowerInvariant();
        // Shows only the display name when the address is blank or equal to it, otherwise "Name
        // (address)".
        var primaryText = string.IsNullOrWhiteSpace(account.EmailAddress) || account.EmailAddress == account.DisplayName
            ? account.DisplayName
            : account.DisplayName + " (" + account.EmailAddress + ")";
        _senders.Add(new Sender(account, primary, true, primaryText));
        _defaults[(account.Id, primary)] = (account.SignatureIdNew, account.SignatureIdReply);

        IEnumerable<(string address, string role)> others =
            account.AllAliases.Select(a => (a, L.T("Alias")));
        // Shared mailboxes that are already aliases are skipped so each address appears once.
        if (account.Kind == AccountKind.Microsoft365)
            others = others.Concat(account.AllSharedMailboxes.Where(m => !account.AllAliases.Contains(m)).Select(m => (m, "freigegeben")));
        foreach (var (address, role) in others)
        {
            // Indented text places aliases and shared mailboxes visually under their account.
            _senders.Add(new Sender(account, address, false, $"    {address} ({role}, {account.DisplayName})"));
            var sibling = account.SenderSignatures.FirstOrDefault(e => string.Equals(e.Address, address, StringComparison.OrdinalIgnoreCase));
            // A stored entry is matched by address ignoring case; without one both defaults
            // inherit from the account.
            _defaults[(account.Id, address)] = (sibling?.SignatureIdNew ?? Inherit, sibling?.SignatureIdReply ?? Inherit);
        }
    }

    void FillAccounts()
    {
        // _loading keeps cboAccount's handler quiet so RefreshSignatureCombos runs once,
        // explicitly, after the first sender is selected.
        _loading = true;
        try
        {
            cboAccount.Items.Clear();
            foreach (var sender in _senders)
                cboAccount.Items.Add(new ComboEntry<Sender>(sender.Text, sender));
            var any = _senders.Count > 0;
            // With no sender the hint label appears and all three combos are disabled.
            lblNoAccounts.Visible = !any;
            cboAccount.Enabled = cboSigNew.Enabled = cboSigReply.Enabled = any;
            if (any)
                cboAccount.SelectedIndex = 0;
        }
        finally
        {
            _loading = false;
        }
        RefreshSignatureCombos();
    }

    Sender? CurrentSender => DialogHelper.SelectedValue<Sender>(cboAccount);

    /// <summary>Befüllt die beiden Standardsignatur-Auswahlen passend zum gewählten Absender.</summary>
    void RefreshSignatureCombos()
    {
        // Both combos get the same entries: "(wie beim Konto)" for Inherit only for non-primary
        // senders, "(keine)" for an empty id, then signatures by name; _loading stops the rebuild
        // from writing partial selections into _defaults.
        _loading = true;
        try
        {
            var sender = CurrentSender;
            var items = new List<ComboEntry<string>>();
            if (sender is not null && !sender.Primary)
                items.Add(new ComboEntry<string>(L.T("(wie beim Konto)"), Inherit));
            items.Add(new ComboEntry<string>("(keine)", string.Empty));
            items.AddRange(_signatures.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(s => new ComboEntry<string>(s.Name, s.Id)));
            foreach (var combo in new[] { cboSigNew, cboSigReply })
            {
                combo.Items.Clear();
                combo.Items.AddRange(items.Cast<object>().ToArray());
            }
            if (sender is not null && _defaults.TryGetValue((sender.Account.Id, sender.Address), out var defaults))
            {
                DialogHelper.SelectValue(cboSigNew, defaults.newId);
                DialogHelper.SelectValue(cboSigReply, defaults.replyId);
            }
        }
        finally
        {
            _loading = false;
        }
    }

    void cboAccount_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Switching the sender shows that sender's stored defaults.
        if (!_loading)
            RefreshSignatureCombos();
    }

    void cboSigDefault_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (_loading)
            return;
        var sender2 = CurrentSender;
        if (sender2 is null)
            return;
        // Stores both combos at once for the current sender; a missing selection is stored as
        // empty, meaning no signature.
        _defaults[(sender2.Account.Id, sender2.Address)] = (DialogHelper.SelectedValue<string>(cboSigNew) ?? string.Empty, DialogHelper.SelectedValue<string>(cboSigReply) ?? string.Empty);
    }

    // --- OK ----------------------------------------------------------------------------

    async void btnOk_Click(object sender, EventArgs e)
    {
        if (_session is null)
            return;
        // Disabled while saving so the button cannot start a second save.
        btnOk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // Captures the editor first so unsaved edits of the shown signature are included.
            await CaptureCurrentAsync();

            foreach (var signature in _deleted)
                await _session.Items.DeleteSignatureAsync(signature);
            foreach (var signature in _signatures.Where(s => _dirty.Contains(s.Id)))
            {
                // Each dirty signature gets its timestamp just before its own save.
                signature.ModifiedUtc = DateTime.UtcNow;
                await _session.Items.SaveSignatureAsync(signature);
            }

            foreach (var account in _accounts)
            {
                // Every account in _accounts received this entry in AddSenders, keyed with the
                // same trim and lowercase.
                var (newId, replyId) = _defaults[(account.Id, account.EmailAddress.Trim().ToLowerInvariant())];
                // Non-primary senders with at least one non-inherited value become entries,
                // Inherit turning into null; (Inherit, "") gives SignatureIdNew null and
                // SignatureIdReply empty.
                var others = _senders.Where(x => x.Account == account && !x.Primary)
                    .Select(x => (x.Address, def: _defaults[(account.Id, x.Address)]))
                    .Where(x => x.def.newId != Inherit || x.def.replyId != Inherit)
                    .Select(x => new SenderSignature { Address = x.Address, SignatureIdNew = x.def.newId == Inherit ? null : x.def.newId, SignatureIdReply = x.def.replyId == Inherit ? null : x.def.replyId })
                    .ToList();
                // Absender ohne Postfach-Zeile im Dialog (nicht einzeln einrichtbare Aliase
                // freigegebener Postfächer) bleiben erhalten
                var shown = _senders.Where(x => x.Account == account).Select(x => x.Address.ToLowerInvariant()).ToHashSet();
                others.AddRange(account.SenderSignatures.Where(k => !shown.Contains(k.Address.ToLowerInvariant())));
                // Accounts whose values are unchanged are not written; the list comparison ignores
                // order.
                if (newId == account.SignatureIdNew && replyId == account.SignatureIdReply && SameSenderSignatures(others, account.SenderSignatures))
                    continue;
                // Reloads the stored account when possible, falling back to the in-memory one, and
                // changes only the three signature fields.
                var stored = await _session.Store.GetAsync<MailAccount>(Storage.Collections.Accounts, account.Id) ?? account;
                stored.SignatureIdNew = newId;
                stored.SignatureIdReply = replyId;
                stored.SenderSignatures = others;
                await _session.Accounts.UpdateAsync(stored);
            }

            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            // Steps finished before the failure stay stored; the button and cursor are restored so
            // the user can retry.
            Program.ShowError(L.T("Signaturen speichern"), ex);
            if (!IsDisposed)
            {
                btnOk.Enabled = true;
                UseWaitCursor = false;
            }
        }
    }

    /// <summary>
    /// Equal when the counts match and every entry of a has an entry in b with the same address,
    /// ignoring case, and the same two ids.
    /// </summary>
    static bool SameSenderSignatures(List<SenderSignature> a, List<SenderSignature> b)
        => a.Count == b.Count && a.All(x => b.Any(y => string.Equals(x.Address, y.Address, StringComparison.OrdinalIgnoreCase)
            && x.SignatureIdNew == y.SignatureIdNew && x.SignatureIdReply == y.SignatureIdReply));

    /// <summary>
    /// Primary marks the account's own address; Text is the label shown in cboAccount.
    /// </summary>
    private sealed record Sender(MailAccount Account, string Address, bool Primary, string Text);
}
