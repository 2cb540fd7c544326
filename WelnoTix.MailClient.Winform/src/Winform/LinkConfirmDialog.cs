/*
 * Modal form that shows an external link in full before it is opened and lets the user choose how
 * long to trust its scheme. After the dialog closes, the caller reads DialogResult (OK from Open,
 * Cancel from Abbrechen or Esc) and then Choice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.Winform
{
    /// <summary>
    /// Sicherheitsdialog fuer externe URLs/URI-Schemes: Link wird vor dem Oeffnen vollstaendig angezeigt.
    /// </summary>
    public class LinkConfirmDialog : Form
    {
        private IContainer components;
        private Label lblQuestion;
        private TextBox txtUri;
        private Label lblWarning;
        private RadioButton rdoAsk;
        private RadioButton rdoSession;
        private RadioButton rdoAlways;
        private Button btnOpen;
        private Button btnCancel;
        private ToolTip toolTip;

        public LinkConfirmDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
        }

        /// <summary>
        /// Because the parameterless constructor runs first, these formatted texts are set after
        /// Localizer.Apply and are the ones shown.
        /// </summary>
        public LinkConfirmDialog(string uri, string scheme, string program)
            : this()
        {
            lblQuestion.Text = L.T("Dieser Link wird mit einem externen Programm geöffnet ({0}):", program);
            txtUri.Text = uri;
            rdoSession.Text = L.T("Bei „{0}:“-Links bis zum &Programmende nicht mehr fragen", scheme);
            rdoAlways.Text = L.T("Bei „{0}:“-Links &nie wieder fragen", scheme);
        }

        /// <summary>
        /// rdoAsk starts checked, so a dialog the user leaves untouched yields LinkTrust.Ask.
        /// </summary>
        public LinkTrust Choice => rdoAlways.Checked ? LinkTrust.Always : rdoSession.Checked ? LinkTrust.Session : LinkTrust.Ask;

        private void LinkConfirmDialog_Shown(object? sender, EventArgs e)
        {
            // Initial focus goes to the Open button instead of the first control in tab order.
            btnOpen.Focus();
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
            components = new Container();
            toolTip = new ToolTip(components);
            lblQuestion = new Label();
            txtUri = new TextBox();
            lblWarning = new Label();
            rdoAsk = new RadioButton();
            rdoSession = new RadioButton();
            rdoAlways = new RadioButton();
            btnOpen = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblQuestion
            // 
            lblQuestion.Location = new Point(12, 12);
            lblQuestion.Name = "lblQuestion";
            lblQuestion.Size = new Size(476, 19);
            lblQuestion.TabIndex = 0;
            lblQuestion.Text = "Dieser Link wird mit einem externen Programm geöffnet:";
            // 
            // txtUri
            // 
            txtUri.Location = new Point(12, 36);
            txtUri.Multiline = true;
            txtUri.Name = "txtUri";
            toolTip.SetToolTip(txtUri, "Adresse, die geöffnet werden soll");
            txtUri.ReadOnly = true;
            txtUri.ScrollBars = ScrollBars.Vertical;
            txtUri.Size = new Size(476, 54);
            txtUri.TabIndex = 1;
            txtUri.TabStop = false;
            // 
            // lblWarning
            // 
            lblWarning.ForeColor = SystemColors.GrayText;
            lblWarning.Location = new Point(12, 96);
            lblWarning.Name = "lblWarning";
            lblWarning.Size = new Size(476, 19);
            lblWarning.TabIndex = 2;
            lblWarning.Text = "Nur öffnen, wenn die Nachricht aus einer vertrauenswürdigen Quelle stammt.";
            // 
            // rdoAsk
            // 
            rdoAsk.AutoSize = true;
            rdoAsk.Checked = true;
            rdoAsk.Location = new Point(12, 124);
            rdoAsk.Name = "rdoAsk";
            toolTip.SetToolTip(rdoAsk, "Bei jedem solchen Link wieder nachfragen");
            rdoAsk.Size = new Size(119, 19);
            rdoAsk.TabIndex = 3;
            rdoAsk.TabStop = true;
            rdoAsk.Text = "&Jedes Mal fragen";
            rdoAsk.UseVisualStyleBackColor = true;
            // 
            // rdoSession
            // 
            rdoSession.AutoSize = true;
            rdoSession.Location = new Point(12, 149);
            rdoSession.Name = "rdoSession";
            toolTip.SetToolTip(rdoSession, "Bis zum Beenden des Programms ohne Rückfrage öffnen");
            rdoSession.Size = new Size(250, 19);
            rdoSession.TabIndex = 4;
            rdoSession.Text = "Bis zum &Programmende nicht mehr fragen";
            rdoSession.UseVisualStyleBackColor = true;
            // 
            // rdoAlways
            // 
            rdoAlways.AutoSize = true;
            rdoAlways.Location = new Point(12, 174);
            rdoAlways.Name = "rdoAlways";
            toolTip.SetToolTip(rdoAlways, "Solche Links künftig immer ohne Rückfrage öffnen");
            rdoAlways.Size = new Size(123, 19);
            rdoAlways.TabIndex = 5;
            rdoAlways.Text = "&Nie wieder fragen";
            rdoAlways.UseVisualStyleBackColor = true;
            // 
            // btnOpen
            // 
            btnOpen.DialogResult = DialogResult.OK;
            btnOpen.Location = new Point(306, 208);
            btnOpen.Name = "btnOpen";
            toolTip.SetToolTip(btnOpen, "Link mit dem zuständigen Programm öffnen");
            btnOpen.Size = new Size(88, 27);
            btnOpen.TabIndex = 6;
            btnOpen.Text = "Ö&ffnen";
            btnOpen.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(400, 208);
            btnCancel.Name = "btnCancel";
            toolTip.SetToolTip(btnCancel, "Link nicht öffnen");
            btnCancel.Size = new Size(88, 27);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // LinkConfirmDialog
            // 
            AcceptButton = btnOpen;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(500, 247);
            Controls.Add(lblQuestion);
            Controls.Add(txtUri);
            Controls.Add(lblWarning);
            Controls.Add(rdoAsk);
            Controls.Add(rdoSession);
            Controls.Add(rdoAlways);
            Controls.Add(btnOpen);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LinkConfirmDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Link öffnen";
            Shown += LinkConfirmDialog_Shown;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
