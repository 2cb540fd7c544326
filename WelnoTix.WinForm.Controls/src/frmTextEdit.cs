/*
 * Edits one text value in a RichTextBox and returns it through EditedText with the line-ending
 * style it arrived with. The caller sets EditedText, and optionally MaxTextLength, TextReadOnly
 * and FieldTitle; the setter keeps a normalized copy in originalText, which HasChanges, the
 * restore menu entry and the close prompt compare against. A text change recomputes the stored
 * length and then refreshes the status line, while a selection change only refreshes the status
 * line. Accepting editable text sets DialogResult to OK before Close, and any other close asks
 * first when there are changes; FormClosing also saves the window bounds through
 * UserSettingsStore. Search is handed to a frmFindReplace that is created on first use, hidden on
 * close and disposed with this form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

// Allgemeiner Multi-Zeilen-Editor für die Maskenfelder. Bietet neben dem einfachen
// Editieren:
//
//   - Statuszeile mit Zeile, Spalte, Zeichenzahl, Auswahl und Zoom, Feldname im Titel
//   - Zeilenumbruch-Schalter und Festbreitenschrift zum Bearbeiten von Listen
//   - Suchen / Ersetzen / Weitersuchen (F3) / Rückwärts suchen (Umschalt+F3)
//   - Undo/Redo (auch über die mnuUndo/mnuRedo-Kontextmenüpunkte)
//   - Textwerkzeuge: Leerzeichen, Zeilenumbrüche, Groß/Klein, HTML-Strip
//   - Vereinfachung von Sonderzeichen
//   - Schnellübernahme mit F10
//
// Die Zeichenbegrenzung wird angezeigt, wenn Zeilenenden beim Speichern als
// Carriage Return + Line Feed zurückgegeben werden.

namespace WelnoTix.WinForm.Controls
{
    public class frmTextEdit : Form
    {
        /// <summary>
        /// Form, control and key names under which the window bounds are read and written in
        /// UserSettingsStore.
        /// </summary>
        private const string SettingsForm = "frmTextEdit";
        private const string SettingsControl = "Window";
        private const string SettingsKeyBounds = "Bounds";

        /// <summary>
        /// Normalized form of the last value given to EditedText, so it can be compared directly
        /// with rtbText.Text. HasChanges, mnuRestore_Click and the close prompt depend on it.
        /// </summary>
        private string originalText = "";
        /// <summary>
        /// Zero means no limit. The setter keeps it non-negative.
        /// </summary>
        private int maxTextLength;
        /// <summary>
        /// Length the text will have once it is returned, which can be larger than
        /// rtbText.TextLength. UpdateOutputLength writes it and UpdateInfo reads it.
        /// </summary>
        private int outputLength;
        /// <summary>
        /// Chosen by the EditedText setter; true means every LF is turned back into CR+LF on output
        /// and counted twice.
        /// </summary>
        private bool useCrLf = true;
        /// <summary>
        /// Font after InitializeComponent, restored when the fixed-width option is switched off.
        /// </summary>
        private Font defaultFont;
        /// <summary>
        /// Lazily created and reused across openings; Disposed is wired in the constructor so it is
        /// released together with this form.
        /// </summary>
        private frmFindReplace findForm;

        private IContainer components;
        private RichTextBox rtbText;
        private Button btnOK;
        private Button btnCancel;
        private Label lblInfo;
        private ContextMenuStrip mnuText;
        private ToolStripMenuItem mnuUndo;
        private ToolStripMenuItem mnuRedo;
        private ToolStripSeparator mnuSeparator1;
        private ToolStripMenuItem mnuCut;
        private ToolStripMenuItem mnuCopy;
        private ToolStripMenuItem mnuPaste;
        private ToolStripMenuItem mnuDelete;
        private ToolStripSeparator mnuSeparator2;
        private ToolStripMenuItem mnuSelectAll;
        private ToolStripSeparator mnuSeparator3;
        private ToolStripMenuItem mnuFind;
        private ToolStripMenuItem mnuReplace;
        private ToolStripSeparator mnuSeparator4;
        private ToolStripMenuItem mnuTools;
        private ToolStripMenuItem mnuToolTrim;
        private ToolStripMenuItem mnuToolCollapse;
        private ToolStripMenuItem mnuToolLineBreaks;
        private ToolStripMenuItem mnuToolEmptyLines;
        private ToolStripSeparator mnuToolSeparator1;
        private ToolStripMenuItem mnuToolUpper;
        private ToolStripMenuItem mnuToolLower;
        private ToolStripMenuItem mnuToolTitle;
        private ToolStripSeparator mnuToolSeparator2;
        private ToolStripMenuItem mnuToolStripHtml;
        private ToolStripMenuItem mnuToolNormalize;
        private ToolStripMenuItem mnuView;
        private ToolStripMenuItem mnuWordWrap;
        private ToolStripMenuItem mnuMonospace;
        private ToolStripMenuItem mnuZoomReset;
        private ToolStripSeparator mnuSeparator5;
        private ToolStripMenuItem mnuRestore;

        /// <summary>
        /// Only read in frmTextEdit_Load, so it must be set before the form is shown to affect the
        /// caption.
        /// </summary>
        public string FieldTitle { get; set; } = "";

        public frmTextEdit()
        {
            InitializeComponent();
            // Captured after InitializeComponent so it holds the designer font and not a default.
            defaultFont = rtbText.Font;
            Disposed += frmTextEdit_Disposed;
        }

        // Inhalt im vom Anwender gewählten Editor-Zustand. Die Rückgabe verwendet
        // die ursprünglichen Zeilenenden (CRLF oder LF).
        public string EditedText
        {
            // The control holds LF line ends, so the text passes through ToOriginalLineBreaks
            // before leaving the form.
            get => ToOriginalLineBreaks(rtbText.Text);
            set
            {
                var source = value ?? "";
                // CRLF output is chosen when the input has no LF at all or contains at least one
                // CRLF. Examples: "a\nb" gives false, "a\r\nb" gives true, "" gives true, and the
                // mixed "a\r\nb\nc" gives true.
                useCrLf = !source.Contains('\n') || source.Contains("\r\n");
                originalText = TextTools.NormalizeLineBreaks(source);

                // MaxLength is lifted while the text is assigned so an incoming value longer than
                // the limit is not cut, and then set back.
                var oldMaxLength = rtbText.MaxLength;
                rtbText.MaxLength = int.MaxValue;
                rtbText.Text = originalText;
                rtbText.MaxLength = oldMaxLength;
                rtbText.Select(0, 0);
                // Loading a value is not an undoable step, so Undo cannot return to an empty box
                // or a previous field.
                rtbText.ClearUndo();
                UpdateOutputLength();
                UpdateInfo();
            }
        }

        // Maximale gespeicherte Zeichenzahl. 0 bedeutet unbegrenzt. Eine
        // Überschreitung durch CRLF-Zeilenenden wird in der Statuszeile rot angezeigt.
        public int MaxTextLength
        {
            get => maxTextLength;
            set
            {
                // Negative values become 0, meaning unlimited. The control limit then counts
                // characters without the extra CRs, so the CRLF overflow only shows as red in
                // UpdateInfo.
                maxTextLength = value < 0 ? 0 : value;
                rtbText.MaxLength = maxTextLength > 0 ? maxTextLength : int.MaxValue;
                UpdateInfo();
            }
        }

        public bool TextReadOnly
        {
            get => rtbText.ReadOnly;
            set
            {
                rtbText.ReadOnly = value;
                // A read-only editor cannot be confirmed; AcceptEdit also turns F10 and Ctrl+Enter
                // into a cancel in that case.
                btnOK.Enabled = !value;
            }
        }

        /// <summary>
        /// Compares against the normalized original, so line-ending style alone does not count as a
        /// change.
        /// </summary>
        private bool HasChanges => rtbText.Text != originalText;

        private string ToOriginalLineBreaks(string text)
        {
            var normalized = TextTools.NormalizeLineBreaks(text);
            // Normalizes first so any line ends present become LF, then expands each LF to CR+LF
            // only when the input used CRLF.
            return useCrLf ? normalized.Replace("\n", "\r\n") : normalized;
        }

        private void frmTextEdit_Load(object sender, EventArgs e)
        {
            Text = string.IsNullOrWhiteSpace(FieldTitle) ? "Text" : "Text - " + FieldTitle;
            // Restore runs before the first UpdateInfo so the status line already reflects the
            // final setup.
            RestoreWindowBounds();
            UpdateInfo();
        }

        private void frmTextEdit_FormClosing(object sender, FormClosingEventArgs e)
        {
            // F10 und OK dürfen nicht an einer nachträglichen Rückfrage hängen
            // bleiben. Der Fensterzustand wird beim Schließen gesichert.
            if (DialogResult != DialogResult.OK && HasChanges)
            {
                if (MessageBox.Show(this, "Die Aenderungen werden verworfen. Trotzdem schliessen?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    // Resetting to None keeps the form open without a leftover Cancel or OK result
                    // after the user answers No.
                    DialogResult = DialogResult.None;
                    return;
                }
            }

            if (findForm != null && !findForm.IsDisposed)
            {
                // The find dialog is only hidden here so it can be reused; disposal happens in
                // frmTextEdit_Disposed.
                findForm.ClearHighlight();
                findForm.Hide();
            }

            // Runs only when the close is not cancelled, because the earlier branch returns.
            SaveWindowBounds();
        }

        private void frmTextEdit_Disposed(object sender, EventArgs e)
        {
            if (findForm != null && !findForm.IsDisposed)
            {
                findForm.Dispose();
            }

            findForm = null;
        }

        private void RestoreWindowBounds()
        {
            if (!UserSettingsStore.IsConfigured)
            {
                return;
            }

            try
            {
                // Expected format is "X;Y;Width;Height;State", for example "100;80;877;450;Max",
                // as written by SaveWindowBounds.
                var stored = UserSettingsStore.Get(SettingsForm, SettingsControl, SettingsKeyBounds);
                if (string.IsNullOrWhiteSpace(stored))
                {
                    return;
                }

                // Fewer than four fields leaves the designer start position in effect. A fifth
                // field is optional.
                var parts = stored.Split(';');
                if (parts.Length < 4)
                {
                    return;
                }

                var bounds = new Rectangle(
                    int.Parse(parts[0]),
                    int.Parse(parts[1]),
                    int.Parse(parts[2]),
                    int.Parse(parts[3]));

                // Bounds smaller than MinimumSize (540 by 340) are ignored rather than being
                // stretched.
                if (bounds.Width < MinimumSize.Width || bounds.Height < MinimumSize.Height)
                {
                    return;
                }

                var visible = false;
                // The stored rectangle only has to overlap one screen's working area, so a window
                // saved on a screen that is no longer present is not placed out of view.
                foreach (var screen in Screen.AllScreens)
                {
                    if (screen.WorkingArea.IntersectsWith(bounds))
                    {
                        visible = true;
                    }
                }

                if (!visible)
                {
                    return;
                }

                // Manual is needed because the designer sets CenterParent, which would otherwise
                // replace the stored position.
                StartPosition = FormStartPosition.Manual;
                Bounds = bounds;
                if (parts.Length > 4 && parts[4] == "Max")
                {
                    WindowState = FormWindowState.Maximized;
                }
            }
            catch
            {
                // Fensterposition ist Komfort und darf den Editor nicht blockieren.
            }
        }

        private void SaveWindowBounds()
        {
            if (!UserSettingsStore.IsConfigured)
            {
                return;
            }

            try
            {
                // When maximized or minimized, RestoreBounds provides the normal-state rectangle,
                // so a maximized window still reopens at its previous normal size before being
                // maximized again.
                var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                // A minimized window is stored as Normal, so it never reopens minimized.
                var state = WindowState == FormWindowState.Maximized ? "Max" : "Normal";
                UserSettingsStore.Set(SettingsForm, SettingsControl, SettingsKeyBounds,
                    bounds.X + ";" + bounds.Y + ";" + bounds.Width + ";" + bounds.Height + ";" + state);
            }
            catch
            {
                // siehe RestoreWindowBounds
            }
        }

        private void UpdateOutputLength()
        {
            // Der Controlbestand wird weiterhin mit einem LF je Zeilenende
            // gepflegt. Vor der Rückgabe an das DS muss jeder LF als CR+LF
            // gezählt werden.
            var text = rtbText.Text;
            // Starts from the control length and adds one per LF when CRLF output is active.
            // Example: "ab\ncd" has 5 characters and gives 6.
            outputLength = text.Length;
            if (!useCrLf)
            {
                return;
            }

            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    outputLength++;
                }
            }
        }

        private void UpdateInfo()
        {
            // Guards the calls that can run before or during control creation.
            if (rtbText == null || lblInfo == null)
            {
                return;
            }

            var position = rtbText.SelectionStart;
            var text = rtbText.Text;
            var line = 0;
            var lineStart = 0;
            for (var i = 0; i < position && i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    line++;
                    lineStart = i + 1;
                }
            }

            var info = new System.Text.StringBuilder();
            info.Append("Zeile ").Append(line + 1).Append(", Spalte ").Append(position - lineStart + 1);
            info.Append("   |   Zeichen ").Append(outputLength);
            if (maxTextLength > 0)
            {
                info.Append(" / ").Append(maxTextLength);
            }

            if (rtbText.SelectionLength > 0)
            {
                info.Append("   |   Auswahl ").Append(rtbText.SelectionLength);
            }

            // The small tolerance hides the zoom part at 100 % despite float rounding; 1.25 shows
            // as "Zoom 125 %".
            if (rtbText.ZoomFactor < 0.99f || rtbText.ZoomFactor > 1.01f)
            {
                info.Append("   |   Zoom ").Append((int)Math.Round(rtbText.ZoomFactor * 100f)).Append(" %");
            }

            lblInfo.Text = info.ToString();
            // Red only when a limit is set and the CRLF-adjusted length exceeds it. Example: limit
            // 5 and "ab\ncd" give 6 against 5.
            lblInfo.ForeColor = maxTextLength > 0 && outputLength > maxTextLength
                ? Color.Firebrick
                : SystemColors.ControlText;
        }

        private void ShowFindDialog(bool replaceMode)
        {
            // Suchdialog einfach bzw. mit Ersetzen-Funktion anzeigen
            if (findForm == null || findForm.IsDisposed)
            {
                findForm = new frmFindReplace();
            }

            // The same instance is handed the editor and mode on each call, so its search text
            // survives between openings.
            findForm.ShowFor(this, rtbText, replaceMode);
        }

        private void FindAgain(bool reverse)
        {
            // F3 setzt die letzte Suche fort, Umschalt+F3 sucht rückwärts.
            // Ohne bisherigen Suchbegriff verhält sich F3 wie das Öffnen der Suche.
            if (findForm == null || findForm.IsDisposed || !findForm.HasSearchText)
            {
                ShowFindDialog(false);
                return;
            }

            // Target is reassigned before each continued search.
            findForm.Target = rtbText;
            findForm.FindNext(reverse);
        }

        private void frmTextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so these shortcuts reach the form before the RichTextBox.
            // SuppressKeyPress stops the control from handling them as well, for example its own
            // rich-text paste on Ctrl+V.
            if (e.Control && e.KeyCode == Keys.F)
            {
                ShowFindDialog(false);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.Control && e.KeyCode == Keys.H)
            {
                ShowFindDialog(true);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.F3)
            {
                FindAgain(e.Shift);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.Control && e.KeyCode == Keys.V)
            {
                PastePlain();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.Control && (e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0))
            {
                rtbText.ZoomFactor = 1.0f;
                UpdateInfo();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.Control && e.KeyCode == Keys.Enter)
            {
                // The key is suppressed before AcceptEdit so Ctrl+Enter does not also insert a
                // line break.
                e.Handled = true;
                e.SuppressKeyPress = true;
                AcceptEdit();
            }
        }

        private void frmTextEdit_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape and F10 act on key release, unlike the other shortcuts, which act in KeyDown.
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    CancelEdit();
                    break;

                case Keys.F10:
                    AcceptEdit();
                    break;
            }
        }

        private void AcceptEdit()
        {
            // Read-only text is closed as a cancel, so callers only see OK for editable content.
            if (rtbText.ReadOnly)
            {
                CancelEdit();
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void CancelEdit()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e) => AcceptEdit();

        private void btnCancel_Click(object sender, EventArgs e) => CancelEdit();

        private void rtbText_TextChanged(object sender, EventArgs e)
        {
            // The output length must be updated before UpdateInfo, which reads it for the count
            // and the colour.
            UpdateOutputLength();
            UpdateInfo();
        }

        private void rtbText_SelectionChanged(object sender, EventArgs e) => UpdateInfo();

        // Alle Werkzeuge arbeiten auf markiertem Text; ohne Markierung auf dem
        // gesamten Inhalt. Die Cursorposition bleibt anschließend an der Auswahl.
        private void ApplyTool(Func<string, string> tool)
        {
            if (rtbText.ReadOnly)
            {
                return;
            }

            // With no selection the whole text is selected first, so the tool works on everything.
            if (rtbText.SelectionLength == 0)
            {
                rtbText.SelectAll();
            }

            var start = rtbText.SelectionStart;
            var original = rtbText.SelectedText;
            var updated = tool(original);
            // An unchanged result is not written back, which leaves the text and the change state
            // as they were and only selects the affected range.
            if (updated == original)
            {
                rtbText.Select(start, original.Length);
                return;
            }

            rtbText.SelectedText = updated;
            // The replacement text stays selected. Example: 10 selected characters at index 4
            // becoming 7 leave the selection at 4 with length 7.
            rtbText.Select(start, updated.Length);
            rtbText.ScrollToCaret();
        }

        // Einfügen bewusst als reiner Text. Ein RTF-Paste aus einer anderen
        // Maske würde Schriftart, Farbe und Verweise in die Datenbank mitnehmen.
        private void PastePlain()
        {
            if (rtbText.ReadOnly || !Clipboard.ContainsText())
            {
                return;
            }

            // Only the Unicode text format is read and its line ends normalized, matching the LF
            // form the control holds.
            var text = TextTools.NormalizeLineBreaks(Clipboard.GetText(TextDataFormat.UnicodeText));
            var selectionStart = rtbText.SelectionStart;
            rtbText.SelectedText = text;
            // The caret goes after the inserted text. Example: pasting "xyz" at index 5 leaves the
            // caret at 8 with nothing selected.
            rtbText.Select(selectionStart + text.Length, 0);
        }

        private void mnuToolTrim_Click(object sender, EventArgs e) => ApplyTool(TextTools.TrimLines);

        private void mnuToolCollapse_Click(object sender, EventArgs e) => ApplyTool(TextTools.CollapseSpaces);

        private void mnuToolLineBreaks_Click(object sender, EventArgs e) => ApplyTool(TextTools.RemoveLineBreaks);

        private void mnuToolEmptyLines_Click(object sender, EventArgs e) => ApplyTool(TextTools.RemoveEmptyLines);

        private void mnuToolUpper_Click(object sender, EventArgs e) => ApplyTool(TextTools.ToUpper);

        private void mnuToolLower_Click(object sender, EventArgs e) => ApplyTool(TextTools.ToLower);

        private void mnuToolTitle_Click(object sender, EventArgs e) => ApplyTool(TextTools.ToTitleCase);

        private void mnuToolStripHtml_Click(object sender, EventArgs e) => ApplyTool(TextTools.StripHtml);

        private void mnuToolNormalize_Click(object sender, EventArgs e) => ApplyTool(TextTools.NormalizeSpecialChars);

        private void mnuText_Opening(object sender, CancelEventArgs e)
        {
            // Readonly-Texte behalten Copy/Find/SelectAll, verlieren aber die
            // schreibenden Einträge.
            var editable = !rtbText.ReadOnly;
            // Recomputed each time the menu opens, because undo state, selection, clipboard and
            // changes all vary between openings.
            mnuUndo.Enabled = editable && rtbText.CanUndo;
            mnuRedo.Enabled = editable && rtbText.CanRedo;
            mnuCut.Enabled = editable && rtbText.SelectionLength > 0;
            mnuCopy.Enabled = rtbText.SelectionLength > 0;
            mnuPaste.Enabled = editable && Clipboard.ContainsText();
            mnuDelete.Enabled = editable && rtbText.SelectionLength > 0;
            mnuSelectAll.Enabled = rtbText.TextLength > 0;
            mnuReplace.Enabled = editable;
            mnuTools.Enabled = editable && rtbText.TextLength > 0;
            mnuRestore.Enabled = editable && HasChanges;

            // The caption tells the user which range ApplyTool will use, following its rule for an
            // empty selection.
            var toolTarget = rtbText.SelectionLength > 0 ? " (Markierung)" : " (ganzer Text)";
            mnuTools.Text = "Text aufräumen" + toolTarget;
        }

        private void mnuUndo_Click(object sender, EventArgs e) => rtbText.Undo();

        private void mnuRedo_Click(object sender, EventArgs e) => rtbText.Redo();

        private void mnuCut_Click(object sender, EventArgs e) => rtbText.Cut();

        private void mnuCopy_Click(object sender, EventArgs e) => rtbText.Copy();

        private void mnuPaste_Click(object sender, EventArgs e) => PastePlain();

        private void mnuDelete_Click(object sender, EventArgs e) => rtbText.SelectedText = "";

        private void mnuSelectAll_Click(object sender, EventArgs e)
        {
            rtbText.SelectAll();
            rtbText.Focus();
        }

        private void mnuFind_Click(object sender, EventArgs e) => ShowFindDialog(false);

        private void mnuReplace_Click(object sender, EventArgs e) => ShowFindDialog(true);

        /// <summary>
        /// CheckOnClick has already flipped Checked when Click runs, so the new state is read here.
        /// </summary>
        private void mnuWordWrap_Click(object sender, EventArgs e) => rtbText.WordWrap = mnuWordWrap.Checked;

        private void mnuMonospace_Click(object sender, EventArgs e)
        {
            // Consolas is one point larger than the designer font; unchecking returns to the font
            // saved in the constructor.
            rtbText.Font = mnuMonospace.Checked
                ? new Font("Consolas", defaultFont.Size + 1f)
                : defaultFont;
        }

        private void mnuZoomReset_Click(object sender, EventArgs e)
        {
            rtbText.ZoomFactor = 1.0f;
            UpdateInfo();
        }

        private void mnuRestore_Click(object sender, EventArgs e)
        {
            if (rtbText.ReadOnly || !HasChanges)
            {
                return;
            }

            if (MessageBox.Show(this,
                    "Alle Aenderungen verwerfen und den Originaltext wiederherstellen?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // The original text is written by replacing the whole selection instead of assigning
            // Text. MaxLength is lifted first so a longer original is not cut.
            var oldMaxLength = rtbText.MaxLength;
            rtbText.MaxLength = int.MaxValue;
            rtbText.SelectAll();
            rtbText.SelectedText = originalText;
            rtbText.MaxLength = oldMaxLength;
            rtbText.Select(0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the context menu, which was created with it as container.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup. KeyPreview lets the form shortcuts run before the editor,
        /// HideSelection false keeps the selection visible while another window has focus, and
        /// DetectUrls false stops link formatting in the text.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            rtbText = new RichTextBox();
            btnOK = new Button();
            btnCancel = new Button();
            lblInfo = new Label();
            mnuText = new ContextMenuStrip(components);
            mnuUndo = new ToolStripMenuItem();
            mnuRedo = new ToolStripMenuItem();
            mnuSeparator1 = new ToolStripSeparator();
            mnuCut = new ToolStripMenuItem();
            mnuCopy = new ToolStripMenuItem();
            mnuPaste = new ToolStripMenuItem();
            mnuDelete = new ToolStripMenuItem();
            mnuSeparator2 = new ToolStripSeparator();
            mnuSelectAll = new ToolStripMenuItem();
            mnuSeparator3 = new ToolStripSeparator();
            mnuFind = new ToolStripMenuItem();
            mnuReplace = new ToolStripMenuItem();
            mnuSeparator4 = new ToolStripSeparator();
            mnuTools = new ToolStripMenuItem();
            mnuToolTrim = new ToolStripMenuItem();
            mnuToolCollapse = new ToolStripMenuItem();
            mnuToolLineBreaks = new ToolStripMenuItem();
            mnuToolEmptyLines = new ToolStripMenuItem();
            mnuToolSeparator1 = new ToolStripSeparator();
            mnuToolUpper = new ToolStripMenuItem();
            mnuToolLower = new ToolStripMenuItem();
            mnuToolTitle = new ToolStripMenuItem();
            mnuToolSeparator2 = new ToolStripSeparator();
            mnuToolStripHtml = new ToolStripMenuItem();
            mnuToolNormalize = new ToolStripMenuItem();
            mnuView = new ToolStripMenuItem();
            mnuWordWrap = new ToolStripMenuItem();
            mnuMonospace = new ToolStripMenuItem();
            mnuZoomReset = new ToolStripMenuItem();
            mnuSeparator5 = new ToolStripSeparator();
            mnuRestore = new ToolStripMenuItem();
            mnuText.SuspendLayout();
            SuspendLayout();
            //
            // rtbText
            //
            rtbText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            rtbText.ContextMenuStrip = mnuText;
            rtbText.DetectUrls = false;
            rtbText.Font = new Font("Segoe UI", 9f);
            rtbText.HideSelection = false;
            rtbText.Location = new Point(12, 12);
            rtbText.Name = "rtbText";
            rtbText.ScrollBars = RichTextBoxScrollBars.Both;
            rtbText.Size = new Size(752, 405);
            rtbText.TabIndex = 0;
            rtbText.Text = "";
            rtbText.TextChanged += rtbText_TextChanged;
            rtbText.SelectionChanged += rtbText_SelectionChanged;
            //
            // btnOK
            //
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.Location = new Point(776, 12);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(89, 23);
            btnOK.TabIndex = 1;
            btnOK.Text = "OK (F10)";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.Location = new Point(776, 41);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(89, 23);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel (ESC)";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            //
            // lblInfo
            //
            lblInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblInfo.AutoSize = true;
            lblInfo.Location = new Point(12, 426);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(0, 15);
            lblInfo.TabIndex = 3;
            //
            // mnuText
            //
            mnuText.Items.AddRange(new ToolStripItem[]
            {
                mnuUndo, mnuRedo, mnuSeparator1, mnuCut, mnuCopy, mnuPaste, mnuDelete, mnuSeparator2,
                mnuSelectAll, mnuSeparator3, mnuFind, mnuReplace, mnuSeparator4, mnuTools, mnuView,
                mnuSeparator5, mnuRestore
            });
            mnuText.Name = "mnuText";
            mnuText.Size = new Size(260, 320);
            mnuText.Opening += mnuText_Opening;
            //
            // mnuUndo
            //
            mnuUndo.Name = "mnuUndo";
            mnuUndo.Size = new Size(259, 22);
            mnuUndo.Text = "Rückgängig (Strg+Z)";
            mnuUndo.Click += mnuUndo_Click;
            //
            // mnuRedo
            //
            mnuRedo.Name = "mnuRedo";
            mnuRedo.Size = new Size(259, 22);
            mnuRedo.Text = "Wiederherstellen (Strg+Y)";
            mnuRedo.Click += mnuRedo_Click;
            //
            // mnuSeparator1
            //
            mnuSeparator1.Name = "mnuSeparator1";
            mnuSeparator1.Size = new Size(256, 6);
            //
            // mnuCut
            //
            mnuCut.Name = "mnuCut";
            mnuCut.Size = new Size(259, 22);
            mnuCut.Text = "Ausschneiden (Strg+X)";
            mnuCut.Click += mnuCut_Click;
            //
            // mnuCopy
            //
            mnuCopy.Name = "mnuCopy";
            mnuCopy.Size = new Size(259, 22);
            mnuCopy.Text = "Kopieren (Strg+C)";
            mnuCopy.Click += mnuCopy_Click;
            //
            // mnuPaste
            //
            mnuPaste.Name = "mnuPaste";
            mnuPaste.Size = new Size(259, 22);
            mnuPaste.Text = "Einfügen als reiner Text (Strg+V)";
            mnuPaste.Click += mnuPaste_Click;
            //
            // mnuDelete
            //
            mnuDelete.Name = "mnuDelete";
            mnuDelete.Size = new Size(259, 22);
            mnuDelete.Text = "Löschen";
            mnuDelete.Click += mnuDelete_Click;
            //
            // mnuSeparator2
            //
            mnuSeparator2.Name = "mnuSeparator2";
            mnuSeparator2.Size = new Size(256, 6);
            //
            // mnuSelectAll
            //
            mnuSelectAll.Name = "mnuSelectAll";
            mnuSelectAll.Size = new Size(259, 22);
            mnuSelectAll.Text = "Alles markieren (Strg+A)";
            mnuSelectAll.Click += mnuSelectAll_Click;
            //
            // mnuSeparator3
            //
            mnuSeparator3.Name = "mnuSeparator3";
            mnuSeparator3.Size = new Size(256, 6);
            //
            // mnuFind
            //
            mnuFind.Name = "mnuFind";
            mnuFind.Size = new Size(259, 22);
            mnuFind.Text = "Suchen... (Strg+F)";
            mnuFind.Click += mnuFind_Click;
            //
            // mnuReplace
            //
            mnuReplace.Name = "mnuReplace";
            mnuReplace.Size = new Size(259, 22);
            mnuReplace.Text = "Ersetzen... (Strg+H)";
            mnuReplace.Click += mnuReplace_Click;
            //
            // mnuSeparator4
            //
            mnuSeparator4.Name = "mnuSeparator4";
            mnuSeparator4.Size = new Size(256, 6);
            //
            // mnuTools
            //
            mnuTools.DropDownItems.AddRange(new ToolStripItem[]
            {
                mnuToolTrim, mnuToolCollapse, mnuToolLineBreaks, mnuToolEmptyLines, mnuToolSeparator1,
                mnuToolUpper, mnuToolLower, mnuToolTitle, mnuToolSeparator2, mnuToolStripHtml, mnuToolNormalize
            });
            mnuTools.Name = "mnuTools";
            mnuTools.Size = new Size(259, 22);
            mnuTools.Text = "Text aufräumen";
            //
            // mnuToolTrim
            //
            mnuToolTrim.Name = "mnuToolTrim";
            mnuToolTrim.Size = new Size(300, 22);
            mnuToolTrim.Text = "Leerzeichen am Zeilenanfang und -ende entfernen";
            mnuToolTrim.Click += mnuToolTrim_Click;
            //
            // mnuToolCollapse
            //
            mnuToolCollapse.Name = "mnuToolCollapse";
            mnuToolCollapse.Size = new Size(300, 22);
            mnuToolCollapse.Text = "Mehrfache Leerzeichen zusammenfassen";
            mnuToolCollapse.Click += mnuToolCollapse_Click;
            //
            // mnuToolLineBreaks
            //
            mnuToolLineBreaks.Name = "mnuToolLineBreaks";
            mnuToolLineBreaks.Size = new Size(300, 22);
            mnuToolLineBreaks.Text = "Zeilenumbrüche zu Leerzeichen";
            mnuToolLineBreaks.Click += mnuToolLineBreaks_Click;
            //
            // mnuToolEmptyLines
            //
            mnuToolEmptyLines.Name = "mnuToolEmptyLines";
            mnuToolEmptyLines.Size = new Size(300, 22);
            mnuToolEmptyLines.Text = "Leerzeilen entfernen";
            mnuToolEmptyLines.Click += mnuToolEmptyLines_Click;
            //
            // mnuToolSeparator1
            //
            mnuToolSeparator1.Name = "mnuToolSeparator1";
            mnuToolSeparator1.Size = new Size(297, 6);
            //
            // mnuToolUpper
            //
            mnuToolUpper.Name = "mnuToolUpper";
            mnuToolUpper.Size = new Size(300, 22);
            mnuToolUpper.Text = "GROSSBUCHSTABEN";
            mnuToolUpper.Click += mnuToolUpper_Click;
            //
            // mnuToolLower
            //
            mnuToolLower.Name = "mnuToolLower";
            mnuToolLower.Size = new Size(300, 22);
            mnuToolLower.Text = "kleinbuchstaben";
            mnuToolLower.Click += mnuToolLower_Click;
            //
            // mnuToolTitle
            //
            mnuToolTitle.Name = "mnuToolTitle";
            mnuToolTitle.Size = new Size(300, 22);
            mnuToolTitle.Text = "Jedes Wort Gross Geschrieben";
            mnuToolTitle.Click += mnuToolTitle_Click;
            //
            // mnuToolSeparator2
            //
            mnuToolSeparator2.Name = "mnuToolSeparator2";
            mnuToolSeparator2.Size = new Size(297, 6);
            //
            // mnuToolStripHtml
            //
            mnuToolStripHtml.Name = "mnuToolStripHtml";
            mnuToolStripHtml.Size = new Size(300, 22);
            mnuToolStripHtml.Text = "HTML-Tags entfernen";
            mnuToolStripHtml.Click += mnuToolStripHtml_Click;
            //
            // mnuToolNormalize
            //
            mnuToolNormalize.Name = "mnuToolNormalize";
            mnuToolNormalize.Size = new Size(300, 22);
            mnuToolNormalize.Text = "Sonderzeichen vereinfachen";
            mnuToolNormalize.Click += mnuToolNormalize_Click;
            //
            // mnuView
            //
            mnuView.DropDownItems.AddRange(new ToolStripItem[] { mnuWordWrap, mnuMonospace, mnuZoomReset });
            mnuView.Name = "mnuView";
            mnuView.Size = new Size(259, 22);
            mnuView.Text = "Darstellung";
            //
            // mnuWordWrap
            //
            mnuWordWrap.Checked = true;
            mnuWordWrap.CheckOnClick = true;
            mnuWordWrap.CheckState = CheckState.Checked;
            mnuWordWrap.Name = "mnuWordWrap";
            mnuWordWrap.Size = new Size(260, 22);
            mnuWordWrap.Text = "Zeilenumbruch";
            mnuWordWrap.Click += mnuWordWrap_Click;
            //
            // mnuMonospace
            //
            mnuMonospace.CheckOnClick = true;
            mnuMonospace.Name = "mnuMonospace";
            mnuMonospace.Size = new Size(260, 22);
            mnuMonospace.Text = "Festbreitenschrift";
            mnuMonospace.Click += mnuMonospace_Click;
            //
            // mnuZoomReset
            //
            mnuZoomReset.Name = "mnuZoomReset";
            mnuZoomReset.Size = new Size(260, 22);
            mnuZoomReset.Text = "Zoom zurücksetzen (Strg+0)";
            mnuZoomReset.Click += mnuZoomReset_Click;
            //
            // mnuSeparator5
            //
            mnuSeparator5.Name = "mnuSeparator5";
            mnuSeparator5.Size = new Size(256, 6);
            //
            // mnuRestore
            //
            mnuRestore.Name = "mnuRestore";
            mnuRestore.Size = new Size(259, 22);
            mnuRestore.Text = "Originaltext wiederherstellen";
            mnuRestore.Click += mnuRestore_Click;
            //
            // frmTextEdit
            //
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(877, 450);
            Controls.Add(lblInfo);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(rtbText);
            KeyPreview = true;
            MinimumSize = new Size(540, 340);
            Name = "frmTextEdit";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Text";
            Load += frmTextEdit_Load;
            FormClosing += frmTextEdit_FormClosing;
            KeyDown += frmTextEdit_KeyDown;
            KeyUp += frmTextEdit_KeyUp;
            mnuText.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
