// Gemeinsamer Editor für XML- und JSON-Felder (frmXmlEdit, frmJsonTextEdit) auf Basis der
// CodeTextBox: Einrückung, Formatieren (Strg+Umschalt+F), Prüfen mit Sprung zur Fehlerstelle,
// Suchen/Ersetzen (Strg+F, Strg+H, F3), OK mit F10, Abbrechen mit ESC. Die Zeilenenden kommen so
// zurück, wie sie hereinkamen.

namespace WelnoTix.WinForm.Controls
{
    public class frmCodeEdit : Form
    {
        private readonly StructuredTextKind kind;
        /// <summary>
        /// LF-only text from the last EditedText set; HasChanges compares the box against it.
        /// </summary>
        private string originalText = "";
        /// <summary>
        /// Decides whether EditedText hands the text back with CR+LF; it is set whenever the text
        /// is loaded.
        /// </summary>
        private bool useCrLf = true;
        /// <summary>
        /// Created on the first search request and reused after that.
        /// </summary>
        private frmFindReplace findForm;

        private System.ComponentModel.IContainer components = null;
        private CodeTextBox txtCode;
        private Button btnOK;
        private Button btnCancel;
        private Button btnFormat;
        private Button btnCheck;
        private Label lblInfo;

        public string FieldTitle { get; set; } = "";

        /// <summary>
        /// Subclasses fix the kind, as frmXmlEdit and frmJsonTextEdit do.
        /// </summary>
        protected frmCodeEdit(StructuredTextKind kind)
        {
            this.kind = kind;
            InitializeComponent();
            txtCode.Kind = kind;
            // The find dialog is not in components, so it is disposed here together with the
            // editor.
            Disposed += (s, e) => findForm?.Dispose();
        }

        private string KindName => kind == StructuredTextKind.Json ? "JSON" : "XML";

        public string EditedText
        {
            get
            {
                // Brings the text to LF first, then back to CR+LF if the input used it: "a\r\nb"
                // gives "a\nb" in the box and "a\r\nb" out.
                var normalized = TextTools.NormalizeLineBreaks(txtCode.Text);
                return useCrLf ? normalized.Replace("\n", "\r\n") : normalized;
            }
            set
            {
                var source = value ?? "";
                // CR+LF is kept when the input has no LF at all or has any CR+LF; only LF-only
                // input such as "a\nb" stays LF, and mixed input comes back as all CR+LF.
                useCrLf = !source.Contains('\n') || source.Contains("\r\n");
                originalText = TextTools.NormalizeLineBreaks(source);
                txtCode.Text = originalText;
                // Puts the caret at the start; clearing undo after loading keeps Undo from
                // stepping back past the loaded text.
                txtCode.Select(0, 0);
                txtCode.ClearUndo();
                UpdateInfo();
            }
        }

        public bool TextReadOnly
        {
            get => txtCode.ReadOnly;
            set
            {
                txtCode.ReadOnly = value;
                // Read-only text can't be accepted or formatted, but checking stays available.
                btnOK.Enabled = !value;
                btnFormat.Enabled = !value;
            }
        }

        /// <summary>
        /// The comparison is exact, so an edit that was undone counts as no change.
        /// </summary>
        private bool HasChanges => txtCode.Text != originalText;

        private void frmCodeEdit_Load(object sender, EventArgs e)
        {
            // The title reads "JSON", or for example "XML - Name" when FieldTitle is set.
            Text = string.IsNullOrWhiteSpace(FieldTitle) ? KindName : KindName + " - " + FieldTitle;
            UpdateInfo();
        }

        private void frmCodeEdit_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing without OK, whether by Cancel, ESC or the window's close box, asks before
            // dropping edits; after AcceptEdit the result is OK and no question comes.
            if (DialogResult != DialogResult.OK && HasChanges)
            {
                if (MessageBox.Show(this, "Die Aenderungen werden verworfen. Trotzdem schliessen?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    // Clears the result CancelEdit set, so the form stays open with no result.
                    DialogResult = DialogResult.None;
                    return;
                }
            }

            // The find dialog is only hidden and its highlight removed, so ShowFindDialog can show
            // it again.
            if (findForm != null && !findForm.IsDisposed)
            {
                findForm.ClearHighlight();
                findForm.Hide();
            }
        }

        /// <summary>Checks the text; on an error the caret goes to the reported place.</summary>
        private bool CheckText(bool showSuccess)
        {
            // Empty text counts as valid, so an empty field is accepted without a prompt.
            if (txtCode.TextLength == 0 || StructuredText.Check(txtCode.Text, kind, out var message, out var line, out var column))
            {
                if (showSuccess)
                {
                    MessageBox.Show(this, "Der Text ist gueltiges " + KindName + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return true;
            }

            if (line > 0)
            {
                txtCode.GoTo(line, Math.Max(1, column));
            }
            txtCode.Focus();
            // The message lasts until the next text or selection change, because both run
            // UpdateInfo.
            lblInfo.Text = "Fehler in Zeile " + line + ", Spalte " + column + ": " + message;
            lblInfo.ForeColor = Color.Firebrick;
            return false;
        }

        private void FormatText()
        {
            // Read-only text is left alone; invalid text stops here with the error already shown
            // by CheckText.
            if (txtCode.ReadOnly || !CheckText(false))
            {
                return;
            }

            var formatted = StructuredText.Format(txtCode.Text, kind);
            // If formatting changes nothing, the text and its undo history stay untouched.
            if (formatted != txtCode.Text)
            {
                // Replaced through SelectedText so that formatting can be undone.
                txtCode.SelectAll();
                txtCode.SelectedText = formatted;
                txtCode.Select(0, 0);
            }
        }

        private void UpdateInfo()
        {
            // Column is the distance from the first character of the caret's line; both values are
            // 0-based and shown 1-based, so a caret at index 12 on a line starting at 10 shows
            // Spalte 3.
            var position = txtCode.SelectionStart;
            var line = txtCode.GetLineFromCharIndex(position);
            var column = position - txtCode.GetFirstCharIndexFromLine(line);
            lblInfo.Text = "Zeile " + (line + 1) + ", Spalte " + (column + 1) + "   |   Zeichen " + txtCode.TextLength;
            lblInfo.ForeColor = SystemColors.ControlText;
        }

        private void ShowFindDialog(bool replaceMode)
        {
            if (findForm == null || findForm.IsDisposed)
            {
                findForm = new frmFindReplace();
            }

            // Replace mode is refused for read-only text, while find still works.
            findForm.ShowFor(this, txtCode, replaceMode && !txtCode.ReadOnly);
        }

        private void frmCodeEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Shift+F must be tested before Ctrl+F, which would also match it.
            if (e.Control && e.Shift && e.KeyCode == Keys.F)
            {
                FormatText();
            }
            else if (e.Control && e.KeyCode == Keys.F)
            {
                ShowFindDialog(false);
            }
            else if (e.Control && e.KeyCode == Keys.H)
            {
                ShowFindDialog(true);
            }
            else if (e.KeyCode == Keys.F3)
            {
                // Without an earlier search text F3 opens the dialog; otherwise it searches on and
                // passes whether Shift is held.
                if (findForm == null || findForm.IsDisposed || !findForm.HasSearchText)
                {
                    ShowFindDialog(false);
                }
                else
                {
                    // Points the shared dialog at this editor's box before searching.
                    findForm.Target = txtCode;
                    findForm.FindNext(e.Shift);
                }
            }
            else
            {
                return;
            }

            // SuppressKeyPress keeps the handled key from reaching the code box as input.
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private void frmCodeEdit_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview lets ESC and F10 reach the form even while the code box has focus; they
            // act on release.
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

        /// <summary>
        /// Invalid text is only taken over after confirmation; a read-only editor closes with
        /// Cancel.
        /// </summary>
        private void AcceptEdit()
        {
            // Read-only content can't change, so OK behaves like Cancel.
            if (txtCode.ReadOnly)
            {
                CancelEdit();
                return;
            }

            // CheckText runs first and marks the error, so the question only comes for invalid
            // text.
            if (!CheckText(false) &&
                MessageBox.Show(this, "Der Text ist kein gueltiges " + KindName + ". Trotzdem uebernehmen?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            // The result is set before Close, so FormClosing skips the discard question.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelEdit()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            txtCode = new CodeTextBox();
            btnOK = new Button();
            btnCancel = new Button();
            btnFormat = new Button();
            btnCheck = new Button();
            lblInfo = new Label();
            SuspendLayout();
            //
            // txtCode
            //
            txtCode.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtCode.Location = new Point(12, 12);
            txtCode.Name = "txtCode";
            txtCode.Size = new Size(752, 405);
            txtCode.TabIndex = 0;
            txtCode.TextChanged += (s, e) => UpdateInfo();
            txtCode.SelectionChanged += (s, e) => UpdateInfo();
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
            btnOK.Click += (s, e) => AcceptEdit();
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
            btnCancel.Click += (s, e) => CancelEdit();
            //
            // btnFormat
            //
            btnFormat.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnFormat.Location = new Point(776, 82);
            btnFormat.Name = "btnFormat";
            btnFormat.Size = new Size(89, 23);
            btnFormat.TabIndex = 3;
            btnFormat.Text = "Formatieren";
            btnFormat.UseVisualStyleBackColor = true;
            btnFormat.Click += (s, e) => FormatText();
            //
            // btnCheck
            //
            btnCheck.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCheck.Location = new Point(776, 111);
            btnCheck.Name = "btnCheck";
            btnCheck.Size = new Size(89, 23);
            btnCheck.TabIndex = 4;
            btnCheck.Text = "Pruefen";
            btnCheck.UseVisualStyleBackColor = true;
            btnCheck.Click += (s, e) => CheckText(true);
            //
            // lblInfo
            //
            lblInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblInfo.AutoEllipsis = true;
            lblInfo.Location = new Point(12, 426);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(752, 15);
            lblInfo.TabIndex = 5;
            //
            // frmCodeEdit
            //
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(877, 450);
            Controls.Add(lblInfo);
            Controls.Add(btnCheck);
            Controls.Add(btnFormat);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(txtCode);
            KeyPreview = true;
            MinimumSize = new Size(540, 340);
            Name = "frmCodeEdit";
            StartPosition = FormStartPosition.CenterParent;
            Load += frmCodeEdit_Load;
            FormClosing += frmCodeEdit_FormClosing;
            KeyDown += frmCodeEdit_KeyDown;
            KeyUp += frmCodeEdit_KeyUp;
            ResumeLayout(false);
        }
    }

    /// <summary>Editor for XML field values.</summary>
    public class frmXmlEdit : frmCodeEdit
    {
        public frmXmlEdit() : base(StructuredTextKind.Xml)
        {
        }
    }

    /// <summary>Editor for JSON field values.</summary>
    public class frmJsonTextEdit : frmCodeEdit
    {
        public frmJsonTextEdit() : base(StructuredTextKind.Json)
        {
        }
    }
}
