namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class AboutDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblProduct;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblCopyright;
        private System.Windows.Forms.Label lblNotice;
        private System.Windows.Forms.Label lblProfileCaption;
        private System.Windows.Forms.Label lblProfile;
        private System.Windows.Forms.Label lblStorageCaption;
        private System.Windows.Forms.Label lblStorage;
        private System.Windows.Forms.Label lblInstanceCaption;
        private System.Windows.Forms.Label lblInstance;
        private System.Windows.Forms.Button btnLogFolder;
        private System.Windows.Forms.Button btnLicenses;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ToolTip toolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new System.Windows.Forms.ToolTip(components);
            picLogo = new System.Windows.Forms.PictureBox();
            lblProduct = new System.Windows.Forms.Label();
            lblVersion = new System.Windows.Forms.Label();
            lblCopyright = new System.Windows.Forms.Label();
            lblNotice = new System.Windows.Forms.Label();
            lblProfileCaption = new System.Windows.Forms.Label();
            lblProfile = new System.Windows.Forms.Label();
            lblStorageCaption = new System.Windows.Forms.Label();
            lblStorage = new System.Windows.Forms.Label();
            lblInstanceCaption = new System.Windows.Forms.Label();
            lblInstance = new System.Windows.Forms.Label();
            btnLogFolder = new System.Windows.Forms.Button();
            btnLicenses = new System.Windows.Forms.Button();
            btnOk = new System.Windows.Forms.Button();

            ((System.ComponentModel.ISupportInitialize)this.picLogo).BeginInit();
            this.SuspendLayout();

            // picLogo
            this.picLogo.Location = new System.Drawing.Point(20, 20);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(48, 48);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;

            // lblProduct — Überschrift im Markenstil
            this.lblProduct.AutoSize = true;
            this.lblProduct.Font = new System.Drawing.Font("Segoe UI Semilight", 18F);
            this.lblProduct.ForeColor = System.Drawing.Color.FromArgb(0, 0x54, 0x4E);
            this.lblProduct.Location = new System.Drawing.Point(84, 16);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new System.Drawing.Size(82, 15);
            this.lblProduct.TabIndex = 0;
            this.lblProduct.Text = "IxneVio";

            // lblVersion — von OnLoad gesetzt
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(88, 54);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(46, 15);
            this.lblVersion.TabIndex = 1;
            this.lblVersion.Text = "Version";

            // lblCopyright
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.Location = new System.Drawing.Point(88, 74);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(82, 15);
            this.lblCopyright.TabIndex = 2;
            this.lblCopyright.Text = "© WelnoTix.at";

            // lblNotice — Marken-Abgrenzung
            this.lblNotice.Location = new System.Drawing.Point(20, 108);
            this.lblNotice.Name = "lblNotice";
            this.lblNotice.Size = new System.Drawing.Size(440, 52);
            this.lblNotice.TabIndex = 3;
            this.lblNotice.Text = "IxneVio ist ein unabhängiges Produkt der WelnoTix.at und steht in keiner Verbindung zu Microsoft oder Google. Genannte Marken gehören ihren jeweiligen Inhabern.";

            // lblProfileCaption / lblProfile — von OnLoad gesetzt
            this.lblProfileCaption.AutoSize = true;
            this.lblProfileCaption.Location = new System.Drawing.Point(20, 174);
            this.lblProfileCaption.Name = "lblProfileCaption";
            this.lblProfileCaption.Size = new System.Drawing.Size(46, 15);
            this.lblProfileCaption.TabIndex = 4;
            this.lblProfileCaption.Text = "Profil:";
            this.lblProfile.AutoEllipsis = true;
            this.lblProfile.Location = new System.Drawing.Point(130, 174);
            this.lblProfile.Name = "lblProfile";
            this.lblProfile.Size = new System.Drawing.Size(330, 18);
            this.lblProfile.TabIndex = 5;
            this.lblProfile.Text = "-";
            this.lblProfile.UseMnemonic = false; // & im Profilnamen zeigt sich als &, nicht als „Alt“-Taste

            this.lblStorageCaption.AutoSize = true;
            this.lblStorageCaption.Location = new System.Drawing.Point(20, 196);
            this.lblStorageCaption.Name = "lblStorageCaption";
            this.lblStorageCaption.Size = new System.Drawing.Size(76, 15);
            this.lblStorageCaption.TabIndex = 6;
            this.lblStorageCaption.Text = "Speicherort:";
            this.lblStorage.AutoEllipsis = true;
            this.lblStorage.Location = new System.Drawing.Point(130, 196);
            this.lblStorage.Name = "lblStorage";
            this.lblStorage.Size = new System.Drawing.Size(330, 32);
            this.lblStorage.TabIndex = 7;
            this.lblStorage.Text = "-";
            this.lblStorage.UseMnemonic = false;

            this.lblInstanceCaption.AutoSize = true;
            this.lblInstanceCaption.Location = new System.Drawing.Point(20, 234);
            this.lblInstanceCaption.Name = "lblInstanceCaption";
            this.lblInstanceCaption.Size = new System.Drawing.Size(106, 15);
            this.lblInstanceCaption.TabIndex = 8;
            this.lblInstanceCaption.Text = "Synchronisierung:";
            this.lblInstance.Location = new System.Drawing.Point(130, 234);
            this.lblInstance.Name = "lblInstance";
            this.lblInstance.Size = new System.Drawing.Size(330, 32);
            this.lblInstance.TabIndex = 9;
            this.lblInstance.Text = "-";
            this.lblInstance.UseMnemonic = false;

            // Knöpfe: Diagnose-Komfort vorne (Log-Ordner, Lizenzen), OK hinten — AcceptButton/CancelButton = OK
            this.btnLogFolder.Location = new System.Drawing.Point(20, 288);
            this.btnLogFolder.Name = "btnLogFolder";
            this.btnLogFolder.Size = new System.Drawing.Size(130, 27);
            this.btnLogFolder.TabIndex = 10;
            this.btnLogFolder.Text = "&Protokollordner";
            this.btnLogFolder.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnLogFolder, "Ordner mit den Protokolldateien im Explorer öffnen");
            this.btnLogFolder.Click += new System.EventHandler(this.btnLogFolder_Click);

            this.btnLicenses.Location = new System.Drawing.Point(158, 288);
            this.btnLicenses.Name = "btnLicenses";
            this.btnLicenses.Size = new System.Drawing.Size(130, 27);
            this.btnLicenses.TabIndex = 11;
            this.btnLicenses.Text = "&Lizenzen Dritter";
            this.btnLicenses.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnLicenses, "Lizenzen der mitgelieferten Fremdkomponenten anzeigen");
            this.btnLicenses.Click += new System.EventHandler(this.btnLicenses_Click);

            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(372, 288);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(88, 27);
            this.btnOk.TabIndex = 12;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnOk, "Fenster schließen");

            // Dialog
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(480, 332);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.lblProduct);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblCopyright);
            this.Controls.Add(this.lblNotice);
            this.Controls.Add(this.lblProfileCaption);
            this.Controls.Add(this.lblProfile);
            this.Controls.Add(this.lblStorageCaption);
            this.Controls.Add(this.lblStorage);
            this.Controls.Add(this.lblInstanceCaption);
            this.Controls.Add(this.lblInstance);
            this.Controls.Add(this.btnLogFolder);
            this.Controls.Add(this.btnLicenses);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Info über IxneVio";

            ((System.ComponentModel.ISupportInitialize)this.picLogo).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
