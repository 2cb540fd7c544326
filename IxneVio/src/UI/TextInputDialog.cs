/*
 * A modal one-line text prompt. Ask fills in the title, prompt and initial text, shows the dialog
 * and returns the trimmed input on OK, or null otherwise. OK is enabled only while the trimmed
 * text is non-empty.
 */
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Kleiner modaler Texteingabedialog. Der Dialog ist selbst lokalisierbar
    /// (Localizer.Apply), damit er zum Rest der Oberflaeche passt.
    /// </summary>
    public class TextInputDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip;

        public TextInputDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that all the controls it localizes already exist.
            WelnoTix.Localization.WinForms.Localizer.Apply(this);
            Icon = IxneVioAppContext.WindowIcon;
        }

        /// <summary>
        /// Zeigt den Dialog modal an. Gibt den (getrimmten) Text zurueck oder
        /// null bei Abbruch.
        /// </summary>
        public static string Ask(System.Windows.Forms.IWin32Window owner,
            string title, string prompt, string initial = "")
        {
            using (var dlg = new TextInputDialog())
            {
                dlg.Text = title;
                dlg.lblPrompt.Text = prompt;
                dlg.txtValue.Text = initial;
                // Selecting the text means typing replaces the initial value instead of appending
                // to it.
                dlg.txtValue.SelectAll();
                // This call is needed for an empty initial value: the text stays "", TextChanged
                // never fires, and OK would stay enabled.
                dlg.UpdateOk();
                // CenterParent has nothing to center on without an owner.
                if (owner == null)
                    dlg.StartPosition =
                        System.Windows.Forms.FormStartPosition.CenterScreen;
                // Cancel, Escape and closing the window all yield null. For example, "  abc "
                // returns "abc".
                return dlg.ShowDialog(owner)
                    == System.Windows.Forms.DialogResult.OK
                    ? dlg.txtValue.Text.Trim() : null;
            }
        }

        private void UpdateOk()
        {
            // Whitespace-only input such as "   " counts as empty.
            btnOk.Enabled = txtValue.Text.Trim().Length > 0;
        }

        private void txtValue_TextChanged(object sender, System.EventArgs e)
        {
            UpdateOk();
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            if (txtValue.Text.Trim().Length == 0)
                return;
            // Setting DialogResult closes the modal dialog.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new System.Windows.Forms.ToolTip(components);
            lblPrompt = new System.Windows.Forms.Label();
            txtValue = new System.Windows.Forms.TextBox();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            SuspendLayout();
            //
            // lblPrompt
            //
            lblPrompt.Location = new System.Drawing.Point(12, 12);
            lblPrompt.Name = "lblPrompt";
            lblPrompt.Size = new System.Drawing.Size(396, 34);
            lblPrompt.TabIndex = 0;
            lblPrompt.Text = "Bitte geben Sie einen Wert ein:";
            lblPrompt.UseMnemonic = false;
            //
            // txtValue
            //
            txtValue.Anchor = System.Windows.Forms.AnchorStyles.Top
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right;
            txtValue.Location = new System.Drawing.Point(12, 50);
            txtValue.Name = "txtValue";
            txtValue.Size = new System.Drawing.Size(396, 23);
            txtValue.TabIndex = 1;
            txtValue.TextChanged += new System.EventHandler(txtValue_TextChanged);
            //
            // btnOk
            //
            btnOk.Location = new System.Drawing.Point(226, 89);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(88, 27);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new System.EventHandler(btnOk_Click);
            toolTip.SetToolTip(btnOk, "Eingabe übernehmen");
            //
            // btnCancel
            //
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(320, 89);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(88, 27);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnCancel, "Schließen, ohne zu übernehmen");
            //
            // TextInputDialog
            //
            AcceptButton = btnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(420, 128);
            Controls.Add(lblPrompt);
            Controls.Add(txtValue);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TextInputDialog";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Eingabe";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
