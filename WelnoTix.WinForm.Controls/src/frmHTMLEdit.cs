using HTMLEditor;

// HTML-Editor für Maskenfelder und BoundWebView. OK (F10) übernimmt, Abbrechen (ESC)
// verwirft nach Rückfrage. Die Zeilenenden kommen so zurück, wie sie hereinkamen.

namespace WelnoTix.WinForm.Controls
{
    public class frmHTMLEdit : Form
    {
        private string originalHtml = "";
        private bool useCrLf = true;

        private System.ComponentModel.IContainer components = null;
        private HtmlEditorControl htmlEditor;
        private Button btnOK;
        private Button btnCancel;

        public frmHTMLEdit()
        {
            InitializeComponent();
        }

        /// <summary>The HTML being edited, with the line endings it was given (CR+LF or LF).</summary>
        public string EditedText
        {
            get
            {
                var normalized = TextTools.NormalizeLineBreaks(htmlEditor.Html);
                return useCrLf ? normalized.Replace("\n", "\r\n") : normalized;
            }
            set
            {
                var source = value ?? "";
                useCrLf = !source.Contains('\n') || source.Contains("\r\n");
                htmlEditor.Html = source;
                originalHtml = TextTools.NormalizeLineBreaks(htmlEditor.Html);
            }
        }

        /// <summary>The edited HTML (same as <see cref="EditedText"/>).</summary>
        public string Html => EditedText;

        private bool HasChanges => TextTools.NormalizeLineBreaks(htmlEditor.Html) != originalHtml;

        private void frmHTMLEdit_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK && HasChanges)
            {
                if (MessageBox.Show(this, "Die Aenderungen werden verworfen. Trotzdem schliessen?",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    DialogResult = DialogResult.None;
                }
            }
        }

        private void frmHTMLEdit_KeyUp(object sender, KeyEventArgs e)
        {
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
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelEdit()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e) => AcceptEdit();

        private void btnCancel_Click(object sender, EventArgs e) => CancelEdit();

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
            htmlEditor = new HtmlEditorControl();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            //
            // htmlEditor
            //
            htmlEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            htmlEditor.Location = new Point(12, 12);
            htmlEditor.Name = "htmlEditor";
            htmlEditor.Size = new Size(752, 426);
            htmlEditor.TabIndex = 0;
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
            // frmHTMLEdit
            //
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(877, 450);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(htmlEditor);
            KeyPreview = true;
            MinimumSize = new Size(540, 340);
            Name = "frmHTMLEdit";
            StartPosition = FormStartPosition.CenterParent;
            Text = "HTML";
            FormClosing += frmHTMLEdit_FormClosing;
            KeyUp += frmHTMLEdit_KeyUp;
            ResumeLayout(false);
        }
    }
}
