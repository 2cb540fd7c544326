using System.Diagnostics;

namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// Hilfe zum Programm: alle Themen in einer Form (wie die alte Windows-Hilfe).
/// Links das Inhaltsverzeichnis (durchsuchbar), rechts der Hilfetext und
/// darunter die eigenen Notizen. Im Autorenmodus sind auch die Hilfetexte
/// bearbeitbar.
/// </summary>
public partial class frmHelp : Form
{
    private readonly HelpStore helpStore;

    // Thema, das gerade angezeigt wird
    private HelpEntry? current;
    // Thema, das die Form öffnen sollte (aufgerufene Stelle ohne Text),
    // bis ein Hilfetext oder eine Notiz dazu gespeichert ist
    private HelpEntry? pending;
    // Eingabefeld mit dem Fokus - dorthin wirken die Gestaltungsknöpfe
    private RichTextBox? activeEditor;

    // Suchtexte der Themen (Name, Hilfetext, Notizen) - einmalig aufgebaut
    private Dictionary<string, string>? searchTexts;

    // Form, von der F1 gedrückt wurde
    private Form? sourceForm;

    // Unterformular zur Markierung des gerade angezeigten Bereichs
    private frmHighlight? highlight;

    // Einstellung "Bereich in der Anwendung öffnen" - gilt für alle Aufrufe
    private static bool openInApp;

    private bool loading;
    private bool modified;

    private string pendingFormName = "";

    private static string NoHelpText => HelpTexts.T("Zu diesem Element gibt es noch keine Hilfe. Unten können Sie eigene Notizen erfassen.");

    public frmHelp(HelpStore helpStore)
    {
        InitializeComponent();
        HelpTexts.Apply(this, toolTip);

        this.helpStore = helpStore;
        // The checkbox is set before the form is shown. Its CheckedChanged handler then finds no
        // current topic and opens nothing.
        chkOpenInApp.Checked = openInApp;           // Stand der letzten Sitzung

        // Schlüssel nur im Autorenmodus anzeigen
        if (!helpStore.AuthorMode)
        {
            lblKey.Visible = false;
            pnlHeader.Height = 38;
        }

        // Im Autorenmodus Beschriftungen der beiden Felder an den Dateiursprung
        // anpassen: eigene Datei = Standard mit der Anwendung (bleibt beim
        // Update), freigegebene Datei = für alle kompiliert
        if (helpStore.AuthorMode)
        {
            toolTip.SetToolTip(rtbHelpText, HelpTexts.T("Hilfetext zum gewählten Thema (hier bearbeitbar)"));
            toolTip.SetToolTip(txtReadableName, HelpTexts.T("Name des Themas im Inhaltsverzeichnis (hier bearbeitbar)"));
        }
        if (helpStore.IsProjectFile)
        {
            lblHelpText.Text = HelpTexts.T("Hilfe (Autorenmodus: wird mit dem Programm ausgeliefert)");
        }
        else if (helpStore.AuthorMode)
        {
            lblHelpText.Text = HelpTexts.T("Hilfe (Administrator: gilt für diese Installation, ein Update mit neuerem Text überschreibt sie)");
        }
    }

    /// <summary>Zeigt das Inhaltsverzeichnis; das zuletzt angezeigte Thema bleibt gewählt.</summary>
    public void ShowIndex()
    {
        // Pending edits are saved before the placeholder is dropped. Otherwise a note typed for an
        // unsaved topic would be lost with it.
        SaveCurrent();                              // eigene Notizen nicht verlieren
        pending = null;

        BuildTree(current?.Id);
        if (tvContents.SelectedNode == null && tvContents.Nodes.Count > 0)
        {
            SelectNode(tvContents.Nodes[0]);
        }
        if (tvContents.SelectedNode == null)
        {
            // If the tree is empty, the fields are reset and the editors become read-only.
            ShowEntry(null);                        // Programm ohne erkannte Felder
        }
    }

    /// <summary>
    /// Zeigt die Hilfe zur aufgerufenen Stelle: ist schon ein Hilfetext da,
    /// erscheint er; sonst ein leeres Thema für eigene Notizen.
    /// </summary>
    public void ShowTopic(string id, string readableName, string areaReadableName, Form? sourceForm = null, IReadOnlyList<string>? fallbackIds = null)
    {
        SaveCurrent();                              // eigene Notizen nicht verlieren
        this.sourceForm = sourceForm;

        // Im normalen Programm die Hilfe zur aufgerufenen Stelle anzeigen;
        // fehlt sie (noch), die des zugehörigen Fensters. Im Autorenmodus
        // bleibt der Aufgerufene, damit die aufgerufene Stelle dort erfasst
        // werden kann.
        if (!helpStore.AuthorMode && fallbackIds != null && helpStore.Get(id) == null)
        {
            foreach (string fallbackId in fallbackIds)
            {
                if (helpStore.Get(fallbackId) != null)
                {
                    id = fallbackId;
                    break;
                }
            }
        }

        // A placeholder topic is created only when the store has nothing for the final id. It
        // stays in "pending" until SaveCurrent stores a help text or note for it.
        pending = helpStore.Get(id) == null
            ? new HelpEntry { Id = id, ReadableName = readableName }
            : null;
        pendingFormName = areaReadableName;

        ClearSearch();                              // damit das Thema im Verzeichnis steht
        // "current" is cleared after SaveCurrent, so a later SaveCurrent triggered by the tree
        // rebuild does not write the old topic's editor contents again.
        current = null;

        BuildTree(id);
    }

    // Inhaltsverzeichnis aufbauen - nach Fenstern geordnet, darunter die
    // Felder des Fensters; optional gefiltert durch die Suche. Ist "selectId"
    // gesetzt und vorhanden, wird dieses Thema gewählt.
    private void BuildTree(string? selectId)
    {
        var entries = helpStore.GetIndex();
        // A called topic with no stored text is added to the index list here so it can appear in
        // the tree and be selected. It is added only if the store does not already hold the same
        // id (compared case-insensitively).
        if (pending != null && !entries.Any(e => SameId(e.Id, pending.Id)))
        {
            entries.Add(pending);                   // Leerthema ist noch nicht gespeichert
        }

        // Anzeigename je Formular für die Gruppierung der Felder
        var formNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in entries.Where(e => !e.IsControlEntry))
        {
            formNames[entry.Id] = DisplayName(entry);
        }

        // Der Suchtext wird an Leerzeichen geteilt - alle Wörter (in
        // beliebiger Reihenfolge) müssen in einem Thema vorkommen
        var words = txtSearch.Text.Split(' ',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        var filteredEntries = words.Length == 0
            ? entries
            : entries.Where(e => Matches(e, words)).ToList();

        var formNodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);

        tvContents.BeginUpdate();
        try
        {
            // The selection is dropped before the nodes are cleared. Then the following SelectNode
            // counts as a change and raises AfterSelect, even when a node with the same key is
            // chosen again.
            tvContents.SelectedNode = null;
            tvContents.Nodes.Clear();

            // erst alle Formulare, damit die Felder darunter eingehängt werden können
            foreach (var entry in filteredEntries.Where(e => !e.IsControlEntry))
            {
                formNodes[entry.Id] = tvContents.Nodes.Add(entry.Id, DisplayName(entry));
            }

            foreach (var entry in filteredEntries.Where(e => e.IsControlEntry))
            {
                // Field topics are grouped under the node whose key equals their FormName. A
                // window topic's Id therefore has to match its fields' FormName, ignoring case, or
                // the fields get a separate group node.
                if (!formNodes.TryGetValue(entry.FormName, out var formNode))
                {
                    // Formular ohne Hilfetext/Notiz - nur zum Gruppieren
                    if (!formNames.TryGetValue(entry.FormName, out var name))
                    {
                        // A group node with no stored window entry takes the area name passed to
                        // ShowTopic, but only for the pending topic's window. Otherwise the raw
                        // FormName is shown.
                        if (pending != null && SameId(pending.FormName, entry.FormName) && pendingFormName.Length > 0)
                        {
                            name = pendingFormName;
                        }
                        else
                        {
                            name = entry.FormName;
                        }
                    }
                    formNode = tvContents.Nodes.Add(entry.FormName, name);
                    formNodes[entry.FormName] = formNode;
                }
                formNode.Nodes.Add(entry.Id, DisplayName(entry));
            }

            if (words.Length != 0)
            {
                tvContents.ExpandAll();
            }
        }
        finally
        {
            tvContents.EndUpdate();
        }

        if (selectId != null)
        {
            // Node keys are the topic ids. Find searches all levels, and the first match is used
            // if a key happens to occur twice.
            var found = tvContents.Nodes.Find(selectId, true);
            if (found.Length != 0)
            {
                SelectNode(found[0]);
            }
        }
    }

    private void SelectNode(TreeNode node)
    {
        // If the node is already selected, no AfterSelect fires and the topic shown does not
        // change.
        tvContents.SelectedNode = node;     // löst AfterSelect aus, wenn sich der Knoten ändert
        node.EnsureVisible();

        // ohne Handle (Form noch nicht angezeigt) kommt kein AfterSelect -
        // dann das Thema direkt laden
        if (!tvContents.IsHandleCreated)
        {
            // Without a window handle the tree raises no selection events. Without this call the
            // topic would never be loaded before the form is first shown.
            LoadNode(node);
        }
    }

    // Thema anzeigen, das zu einem Knoten gehört
    private void LoadNode(TreeNode node)
    {
        string id = node.Name;
        var entry = helpStore.Get(id);
        if (entry == null && pending != null && SameId(pending.Id, id))
        {
            entry = pending;                        // Leerthema vormerken
        }

        // unbekannt (z. B. Gruppenknoten eines Formulars ohne eigenen
        // Eintrag): leeres Thema zum Knoten
        entry ??= new HelpEntry { Id = id, ReadableName = node.Text };

        ShowEntry(entry);
    }

    // Ausgewähltes Thema im Vorschaubereich anzeigen
    private void ShowEntry(HelpEntry? entry)
    {
        // While "loading" is set, TextChanged of the editors does not mark the topic as modified.
        // Filling the fields here must therefore not count as an edit that SaveCurrent would write
        // back.
        loading = true;
        try
        {
            current = entry;

            var canEdit = entry != null && (helpStore.AuthorMode || entry.IsUserEntry);

            txtReadableName.Text = entry?.ReadableName ?? "";
            txtReadableName.ReadOnly = !canEdit;
            txtReadableName.BorderStyle = canEdit ? BorderStyle.FixedSingle : BorderStyle.None;
            lblKey.Text = entry?.Id ?? "";

            // noch ohne Hilfetext: außerhalb des Autorenmodus einen grauen
            // Platzhaltertext anzeigen
            rtbHelpText.ReadOnly = entry == null || !helpStore.AuthorMode;
            // The grey placeholder is only shown in read-only mode. Because "loading" is set, it
            // never counts as content, and SaveCurrent never stores it, since only authors save
            // the help text.
            if (entry != null && entry.HelpText.Length == 0 && !helpStore.AuthorMode)
            {
                rtbHelpText.Text = NoHelpText;
                rtbHelpText.SelectAll();
                rtbHelpText.SelectionColor = SystemColors.GrayText;
                rtbHelpText.Select(0, 0);
            }
            else
            {
                SetContent(rtbHelpText, entry?.HelpText);
            }

            // eigene Notizen immer erfassbar, solange ein Thema gewählt ist
            rtbNotes.ReadOnly = entry == null;
            SetContent(rtbNotes, entry?.Notes);

            Text = entry == null
                ? HelpTexts.T("Hilfe")
                : string.Format(HelpTexts.T("Hilfe - {0}"), DisplayName(entry));
            if (helpStore.AuthorMode)
            {
                Text += " [Autorenmodus]";
            }

            ShowFormLink(entry);
            // This is reset inside the loading block, after every editor has been filled, so the
            // new topic starts unmodified.
            modified = false;
        }
        finally
        {
            loading = false;
        }

        UpdateHighlight(entry);
    }

    // Bei Themen einer Formularstelle: Verknüpfung mit der Hilfe des ganzen
    // Formulars einblenden, damit man von der aufgerufenen Stelle zurückwechseln
    // kann (hin bleibt über die F1-Taste in der Stelle möglich)
    private void ShowFormLink(HelpEntry? entry)
    {
        // The link back to the window appears only for field topics whose node currently sits
        // under a group node. When a search hides the window's node, the field has no parent and
        // the link stays hidden.
        var formNode = entry?.IsControlEntry == true ? FindNode(entry.Id)?.Parent : null;
        lnkForm.Visible = formNode != null;
        if (formNode != null)
        {
            lnkForm.Text = string.Format(HelpTexts.T("Zur Hilfe von \"{0}\""), formNode.Text);
        }

        // der Schlüssel steht rechts vom Formularlink, ohne Link an dessen
        // Stelle; ohne Link und ohne Autorenmodus wird die Kopfleiste niedrig
        lblKey.Left = formNode != null ? lnkForm.Right + 12 : lnkForm.Left;
        // The header is 38 pixels high when neither the link nor the key line is visible, and 56
        // pixels otherwise. This matches the height set in the constructor.
        pnlHeader.Height = formNode == null && !helpStore.AuthorMode ? 38 : 56;
    }

    private void lnkForm_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        var formNode = current != null ? FindNode(current.Id)?.Parent : null;
        if (formNode != null)
        {
            SelectNode(formNode);
            OpenInApplication();
        }
    }

    private TreeNode? FindNode(string id)
    {
        var nodes = tvContents.Nodes.Find(id, true);
        return nodes.Length != 0 ? nodes[0] : null;
    }

    // Markiert den zum Thema gehörenden Bereich im Programm (falls offen),
    // sonst wird die Markierung ausgeblendet.
    private void UpdateHighlight(HelpEntry? entry)
    {
        var target = entry == null ? null : FindTarget(entry);
        if (target == null)
        {
            if (highlight != null && !highlight.IsDisposed)
            {
                highlight.ShowFor(null);
            }
            return;
        }

        if (highlight == null || highlight.IsDisposed)
        {
            highlight = new frmHighlight();
        }
        highlight.ShowFor(target);
    }

    // Zu markierender Bereich - der offene Bereich nach Namen und, bei einem
    // Feldthema, das zugehörige Feld darin
    private Control? FindTarget(HelpEntry entry)
    {
        var area = FindOpenArea(entry.FormName);
        if (area == null)
        {
            return null;
        }
        if (!entry.IsControlEntry)
        {
            return area;                            // Formular
        }
        // For a field topic, the first control with that name anywhere in the area is used. If
        // none is found, nothing is highlighted.
        return area.Controls.Find(entry.ControlName, true).FirstOrDefault();
    }

    // Offener Bereich nach Namen: ein offenes Formular oder ein Bereich
    // darin (zuerst in der aufrufenden Form)
    private Control? FindOpenArea(string areaName)
    {
        var form = FindOpenForm(areaName);
        if (form != null)
        {
            return form;
        }

        // A named area inside the calling form comes before the same area in other open forms.
        if (sourceForm != null && !sourceForm.IsDisposed)
        {
            var sourceArea = WinFormExtender.FindHelpArea(sourceForm, areaName);
            if (sourceArea != null)
            {
                return sourceArea;
            }
        }

        foreach (var openForm in WinFormExtender.GetHelpForms())
        {
            var openArea = WinFormExtender.FindHelpArea(openForm, areaName);
            if (openArea != null)
            {
                return openArea;
            }
        }
        return null;
    }

    // Offenes Formular mit dem Namen einer Hilfe
    private Form? FindOpenForm(string formName)
    {
        // The form where F1 was pressed is preferred when several open forms carry the same help
        // name.
        if (sourceForm != null && !sourceForm.IsDisposed && SameId(WinFormExtender.GetHelpName(sourceForm), formName))
        {
            return sourceForm;
        }

        return WinFormExtender.GetHelpForms()
            .FirstOrDefault(f => SameId(WinFormExtender.GetHelpName(f), formName));
    }

    private void SaveCurrent()
    {
        // Nothing is written unless the topic was edited. A failed save returns before "modified"
        // is reset, so the next switch or the closing of the form tries again.
        if (current == null || !modified) return;

        string readableName = txtReadableName.Text.Trim();
        // An empty name is stored as the id, so the tree never shows a blank node.
        current.ReadableName = readableName.Length > 0 ? readableName : current.Id;
        // An editor without text is stored as an empty string rather than an empty RTF document.
        // That keeps the "no help yet" check (HelpText.Length == 0) working.
        current.Notes = rtbNotes.TextLength == 0 ? "" : rtbNotes.Rtf ?? "";

        try
        {
            if (helpStore.AuthorMode)
            {
                current.HelpText = rtbHelpText.TextLength == 0 ? "" : rtbHelpText.Rtf ?? "";
                helpStore.SaveAuthored(current);
            }
            else
            {
                helpStore.SaveNotes(current);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, HelpTexts.T("Die Hilfe konnte nicht gespeichert werden:") + Environment.NewLine + ex.Message, Text,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        modified = false;
        // The search cache holds the old texts. Dropping it makes the next search rebuild it from
        // the store.
        searchTexts = null;                         // Suchtexte ändern sich

        // gespeichertes Leerthema steht jetzt im Vorrat
        if (pending != null && SameId(pending.Id, current.Id))
        {
            pending = null;
        }

        var node = FindNode(current.Id);
        if (node != null)
        {
            node.Text = DisplayName(current);
        }
    }

    private void tvContents_BeforeSelect(object? sender, TreeViewCancelEventArgs e)
    {
        SaveCurrent();
        if (current != null && modified)
        {
            e.Cancel = true;
        }
    }

    private void tvContents_AfterSelect(object? sender, TreeViewEventArgs e)
    {
        if (e.Node == null) return;
        LoadNode(e.Node);

        // nur bei einer Auswahl durch den Anwender (Klick, Tastatur) in die
        // Anwendung wechseln, nicht bei einer Auswahl aus dem Programm
        if (e.Action != TreeViewAction.Unknown)
        {
            OpenInApplication();
        }
    }

    private void chkOpenInApp_CheckedChanged(object? sender, EventArgs e)
    {
        openInApp = chkOpenInApp.Checked;
        OpenInApplication();
    }

    private void frmHelp_VisibleChanged(object? sender, EventArgs e)
    {
        if (Visible)
        {
            // modal angezeigt kann nicht in die Anwendung gewechselt werden
            chkOpenInApp.Enabled = !Modal;
        }
    }

    // Öffnet den Bereich des Themas in der Anwendung, wenn die Option
    // gewählt und die Hilfe nicht modal ist
    private void OpenInApplication()
    {
        // The area is never opened while the help window is shown modally, or while no topic is
        // selected. A false result from OpenHelpTopic means nothing was opened, so nothing is
        // highlighted.
        if (!(chkOpenInApp.Checked && !Modal) || current == null) return;

        try
        {
            if (!WinFormExtender.OpenHelpTopic(current.FormName, current.ControlName)) return;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, HelpTexts.T("Der Bereich konnte nicht geöffnet werden:") + Environment.NewLine + ex.Message, Text,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // nach dem Öffnen den Bereich markieren und die Hilfe wieder nach
        // vorne holen
        BeginInvoke((Action)(() =>
        {
            if (IsDisposed) return;
            UpdateHighlight(current);
            if (CanFocus)
            {
                Activate();
            }
        }));
    }

    private void editor_TextChanged(object? sender, EventArgs e)
    {
        if (!loading)
        {
            modified = true;
        }
    }

    // Klick auf eine Verknüpfung im eingegebenen Text
    private void editor_LinkClicked(object? sender, LinkClickedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.LinkText)) return;

        try
        {
            Process.Start(new ProcessStartInfo(e.LinkText) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    // Eingabefeld merken, auf das die Gestaltungsknöpfe wirken
    private void editor_Enter(object? sender, EventArgs e)
    {
        activeEditor = (RichTextBox)sender!;
    }

    private void btnBold_Click(object? sender, EventArgs e)
    {
        ToggleStyle(FontStyle.Bold);
    }

    private void btnUnderline_Click(object? sender, EventArgs e)
    {
        ToggleStyle(FontStyle.Underline);
    }

    // Schaltet die Schriftauszeichnung des markierten Textes um
    private void ToggleStyle(FontStyle style)
    {
        // Before any editor has had the focus, the notes receive the formatting. Read-only editors
        // are left unchanged.
        var editor = activeEditor ?? rtbNotes;
        if (editor.ReadOnly) return;

        var font = editor.SelectionFont ?? editor.Font;
        // XOR flips only the requested style and keeps the others. For example, Bold|Underline ^
        // Bold gives Underline. With a mixed selection, SelectionFont is null and the editor's
        // base font decides the direction.
        editor.SelectionFont = new Font(font, font.Style ^ style);
        modified = true;
        editor.Focus();
    }

    private void txtSearch_TextChanged(object? sender, EventArgs e)
    {
        // ClearSearch sets "loading" so that clearing the text does not rebuild the tree here.
        // ShowTopic then rebuilds the tree itself.
        if (loading) return;
        SaveCurrent();                              // eigene Notizen dürfen nicht verloren gehen
        BuildTree(current?.Id);
    }

    // Abwärtspfeil oder Enter springt aus dem Suchfeld in die Trefferliste
    private void txtSearch_KeyDown(object? sender, KeyEventArgs e)
    {
        if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Enter) && tvContents.Nodes.Count > 0)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            tvContents.Focus();
            // When the tree has no selection, Down or Enter selects the first top-level node, so
            // the keyboard lands on a topic.
            if (tvContents.SelectedNode == null)
            {
                tvContents.SelectedNode = tvContents.Nodes[0];
            }
        }
    }

    private void btnInfo_Click(object? sender, EventArgs e)
    {
        ShowInfo();
    }

    private void ShowInfo()
    {
        using var info = new frmHelpInfo(helpStore.AuthorMode, helpStore.IsProjectFile);
        info.ShowDialog(this);
    }

    private void frmHelp_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.F1)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            ShowInfo();
        }
        else if (e.KeyCode == Keys.Escape)
        {
            // Suchtext löschen, sonst schließen
            e.Handled = true;
            e.SuppressKeyPress = true;
            // Esc first empties a non-empty search field. Only a second Esc, or an Esc pressed
            // elsewhere, closes the form.
            if (txtSearch.Focused && txtSearch.TextLength > 0)
            {
                txtSearch.Clear();
            }
            else
            {
                Close();
            }
        }
    }

    // Suchfeld zurücksetzen, ohne die Aufbereitung zu starten
    private void ClearSearch()
    {
        loading = true;
        try
        {
            txtSearch.Clear();
        }
        finally
        {
            loading = false;
        }
    }

    // Prüft, ob der Suchtext im Name, Hilfetext oder in den Notizen vorkommt
    // (Groß-/Kleinschreibung spielt keine Rolle)
    private bool Matches(HelpEntry entry, string[] words)
    {
        searchTexts ??= BuildSearchTexts();

        // Topics that are not in the store, such as the unsaved placeholder, can be found only by
        // their display name.
        if (!searchTexts.TryGetValue(entry.Id, out var searchText))
        {
            searchText = DisplayName(entry);
        }

        // Every word must occur somewhere in the combined text. For example, "kunde adr" matches
        // "Adresse des Kunden", because "Kunden" contains "kunde".
        return words.All(w => searchText.Contains(w, StringComparison.CurrentCultureIgnoreCase));
    }

    // Textform der Themen (Name, Hilfetext und Notizen) - einmalig
    // umgewandelt, danach bleibt für jede Suche nur der Textvergleich
    private Dictionary<string, string> BuildSearchTexts()
    {
        var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        using var converter = new RichTextBox();
        foreach (var entry in helpStore.GetAll())
        {
            // Name, help text and notes are joined with line breaks, so a single word cannot match
            // across the boundary between two of them.
            texts[entry.Id] = string.Join("\n", DisplayName(entry),
                ToPlainText(converter, entry.HelpText),
                ToPlainText(converter, entry.Notes));
        }
        return texts;
    }

    // Textform eines gespeicherten Textes - er kann als Rtf oder als reiner
    // Text vorliegen
    private static string ToPlainText(RichTextBox converter, string content)
    {
        // Only text that starts with the RTF header is parsed. Text that the control rejects as
        // RTF is searched as it stands.
        if (!content.StartsWith(@"{\rtf", StringComparison.Ordinal))
        {
            return content;
        }
        try
        {
            converter.Rtf = content;
            return converter.Text;
        }
        catch (ArgumentException)
        {
            return content;
        }
    }

    private void frmHelp_FormClosing(object? sender, FormClosingEventArgs e)
    {
        SaveCurrent();
        if (current != null && modified && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
        }
    }

    private void frmHelp_FormClosed(object? sender, FormClosedEventArgs e)
    {
        // The highlight window is not owned by this form, so it is disposed here together with the
        // help.
        highlight?.Dispose();
        highlight = null;
    }

    // RichTextBox: vorhandener Rich-Text übernehmen, sonst einfach einfügen
    private static void SetContent(RichTextBox editor, string? content)
    {
        if (string.IsNullOrEmpty(content))
        {
            editor.Clear();
            return;
        }

        // The same prefix rule as ToPlainText is used here, so stored plain text is shown as
        // written and not parsed as RTF.
        if (content.StartsWith(@"{\rtf", StringComparison.Ordinal))
        {
            editor.Rtf = content;
        }
        else
        {
            editor.Text = content;
        }
    }

    private static string DisplayName(HelpEntry entry)
    {
        return entry.ReadableName.Length > 0 ? entry.ReadableName : entry.Id;
    }

    private static bool SameId(string? a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
