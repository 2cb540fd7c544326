using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class ContactQrDialog
    {
        private IContainer? components;
        private Label lblName;
        private PictureBox picQr;
        private Label lblHint;
        private Button btnSave;
        private Button btnClose;
        private ToolTip toolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            lblName = new Label { AutoEllipsis = true, Font = new Font("Segoe UI", 11F, FontStyle.Bold), Location = new Point(12, 12), Name = "lblName", Size = new Size(336, 24), TabIndex = 0, Text = "Kontakt", TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false };
            picQr = new PictureBox { BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Location = new Point(30, 44), Name = "picQr", Size = new Size(300, 300), SizeMode = PictureBoxSizeMode.Zoom, TabIndex = 1, TabStop = false };
            ((ISupportInitialize)picQr).BeginInit();
            SuspendLayout();
            lblHint = new Label { Location = new Point(12, 354), Name = "lblHint", Size = new Size(336, 62), TabIndex = 2, Text = "Mit der Kamera des Handys scannen: Der Kontakt (Name, Firma, E-Mail, Telefon, Anschrift) lässt sich direkt übernehmen. Notizen sind nicht enthalten.", TextAlign = ContentAlignment.TopCenter, UseMnemonic = false };
            btnSave = new Button { Location = new Point(160, 426), Name = "btnSave", Size = new Size(100, 27), TabIndex = 3, Text = "Als Bild …", UseVisualStyleBackColor = true };
            btnSave.Click += btnSave_Click;
            toolTip.SetToolTip(picQr, "Diesen QR-Code mit der Kamera des Handys scannen");
            toolTip.SetToolTip(btnSave, "QR-Code als Bilddatei speichern");
            btnClose = new Button { DialogResult = DialogResult.Cancel, Location = new Point(266, 426), Name = "btnClose", Size = new Size(82, 27), TabIndex = 4, Text = "Schließen", UseVisualStyleBackColor = true };
            toolTip.SetToolTip(btnClose, "Fenster schließen");
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(360, 465);
            Controls.Add(lblName);
            Controls.Add(picQr);
            Controls.Add(lblHint);
            Controls.Add(btnSave);
            Controls.Add(btnClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ContactQrDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Kontakt als QR-Code";
            ((ISupportInitialize)picQr).EndInit();
            ResumeLayout(false);
        }
    }
}
