namespace WelnoTix.MailClient.IxneVio.UI;

partial class SettingsTransferDialog
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblIntro;
    private System.Windows.Forms.Label lblFile;
    private System.Windows.Forms.TextBox txtFile;
    private System.Windows.Forms.Button btnBrowse;
    private System.Windows.Forms.GroupBox grpWhat;
    private System.Windows.Forms.CheckBox chkAccounts;
    private System.Windows.Forms.CheckBox chkSignatures;
    private System.Windows.Forms.CheckBox chkTemplates;
    private System.Windows.Forms.CheckBox chkRules;
    private System.Windows.Forms.CheckBox chkCategories;
    private System.Windows.Forms.CheckBox chkSalutations;
    private System.Windows.Forms.CheckBox chkOptions;
    private System.Windows.Forms.Label lblPassword;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Label lblPassword2;
    private System.Windows.Forms.TextBox txtPassword2;
    private System.Windows.Forms.CheckBox chkReplace;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.Button btnRun;
    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.ToolTip toolTip;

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
        components = new System.ComponentModel.Container();
        toolTip = new System.Windows.Forms.ToolTip(components);
        lblIntro = new System.Windows.Forms.Label();
        lblFile = new System.Windows.Forms.Label();
        txtFile = new System.Windows.Forms.TextBox();
        btnBrowse = new System.Windows.Forms.Button();
        grpWhat = new System.Windows.Forms.GroupBox();
        chkAccounts = new System.Windows.Forms.CheckBox();
        chkSignatures = new System.Windows.Forms.CheckBox();
        chkTemplates = new System.Windows.Forms.CheckBox();
        chkRules = new System.Windows.Forms.CheckBox();
        chkCategories = new System.Windows.Forms.CheckBox();
        chkSalutations = new System.Windows.Forms.CheckBox();
        chkOptions = new System.Windows.Forms.CheckBox();
        lblPassword = new System.Windows.Forms.Label();
        txtPassword = new System.Windows.Forms.TextBox();
        lblPassword2 = new System.Windows.Forms.Label();
        txtPassword2 = new System.Windows.Forms.TextBox();
        chkReplace = new System.Windows.Forms.CheckBox();
        lblStatus = new System.Windows.Forms.Label();
        btnRun = new System.Windows.Forms.Button();
        btnClose = new System.Windows.Forms.Button();
        grpWhat.SuspendLayout();
        SuspendLayout();
        //
        // lblIntro
        //
        lblIntro.Location = new System.Drawing.Point(12, 12);
        lblIntro.Name = "lblIntro";
        lblIntro.Size = new System.Drawing.Size(496, 48);
        lblIntro.TabIndex = 0;
        lblIntro.Text = "Schreibt die Einstellungen in eine verschlüsselte Datei, die Sie auf einem anderen Gerät importieren können.";
        //
        // lblFile
        //
        lblFile.AutoSize = true;
        lblFile.Location = new System.Drawing.Point(12, 70);
        lblFile.Name = "lblFile";
        lblFile.Size = new System.Drawing.Size(37, 15);
        lblFile.TabIndex = 1;
        lblFile.Text = "&Datei:";
        //
        // txtFile
        //
        txtFile.Location = new System.Drawing.Point(160, 66);
        txtFile.Name = "txtFile";
        txtFile.Size = new System.Drawing.Size(258, 23);
        txtFile.TabIndex = 2;
        toolTip.SetToolTip(txtFile, "Datei mit den Einstellungen");
        //
        // btnBrowse
        //
        btnBrowse.Location = new System.Drawing.Point(424, 64);
        btnBrowse.Name = "btnBrowse";
        btnBrowse.Size = new System.Drawing.Size(84, 27);
        btnBrowse.TabIndex = 3;
        btnBrowse.Text = "Durchsuchen…";
        btnBrowse.UseVisualStyleBackColor = true;
        btnBrowse.Click += btnBrowse_Click;
        toolTip.SetToolTip(btnBrowse, "Datei auswählen");
        //
        // grpWhat
        //
        grpWhat.Controls.Add(chkAccounts);
        grpWhat.Controls.Add(chkSignatures);
        grpWhat.Controls.Add(chkTemplates);
        grpWhat.Controls.Add(chkRules);
        grpWhat.Controls.Add(chkCategories);
        grpWhat.Controls.Add(chkSalutations);
        grpWhat.Controls.Add(chkOptions);
        grpWhat.Location = new System.Drawing.Point(12, 100);
        grpWhat.Name = "grpWhat";
        grpWhat.Size = new System.Drawing.Size(496, 130);
        grpWhat.TabIndex = 4;
        grpWhat.TabStop = false;
        grpWhat.Text = "Was soll übertragen werden?";
        //
        // chkAccounts
        //
        chkAccounts.AutoSize = true;
        chkAccounts.Checked = true;
        chkAccounts.CheckState = System.Windows.Forms.CheckState.Checked;
        chkAccounts.Location = new System.Drawing.Point(14, 24);
        chkAccounts.Name = "chkAccounts";
        chkAccounts.Size = new System.Drawing.Size(180, 19);
        chkAccounts.TabIndex = 0;
        chkAccounts.Text = "&Konten (mit Kennwörtern)";
        chkAccounts.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkAccounts, "E-Mail-Konten samt Kennwörtern übertragen");
        //
        // chkSignatures
        //
        chkSignatures.AutoSize = true;
        chkSignatures.Checked = true;
        chkSignatures.CheckState = System.Windows.Forms.CheckState.Checked;
        chkSignatures.Location = new System.Drawing.Point(14, 50);
        chkSignatures.Name = "chkSignatures";
        chkSignatures.Size = new System.Drawing.Size(84, 19);
        chkSignatures.TabIndex = 1;
        chkSignatures.Text = "&Signaturen";
        chkSignatures.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSignatures, "Signaturen übertragen");
        //
        // chkTemplates
        //
        chkTemplates.AutoSize = true;
        chkTemplates.Checked = true;
        chkTemplates.CheckState = System.Windows.Forms.CheckState.Checked;
        chkTemplates.Location = new System.Drawing.Point(14, 76);
        chkTemplates.Name = "chkTemplates";
        chkTemplates.Size = new System.Drawing.Size(172, 19);
        chkTemplates.TabIndex = 2;
        chkTemplates.Text = "&Vorlagen und Schnelltexte";
        chkTemplates.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkTemplates, "Vorlagen und Schnelltexte übertragen");
        //
        // chkRules
        //
        chkRules.AutoSize = true;
        chkRules.Checked = true;
        chkRules.CheckState = System.Windows.Forms.CheckState.Checked;
        chkRules.Location = new System.Drawing.Point(14, 102);
        chkRules.Name = "chkRules";
        chkRules.Size = new System.Drawing.Size(63, 19);
        chkRules.TabIndex = 3;
        chkRules.Text = "&Regeln";
        chkRules.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkRules, "Regeln übertragen");
        //
        // chkCategories
        //
        chkCategories.AutoSize = true;
        chkCategories.Checked = true;
        chkCategories.CheckState = System.Windows.Forms.CheckState.Checked;
        chkCategories.Location = new System.Drawing.Point(256, 24);
        chkCategories.Name = "chkCategories";
        chkCategories.Size = new System.Drawing.Size(86, 19);
        chkCategories.TabIndex = 4;
        chkCategories.Text = "Ka&tegorien";
        chkCategories.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkCategories, "Kategorien samt Farben übertragen");
        //
        // chkSalutations
        //
        chkSalutations.AutoSize = true;
        chkSalutations.Checked = true;
        chkSalutations.CheckState = System.Windows.Forms.CheckState.Checked;
        chkSalutations.Location = new System.Drawing.Point(256, 50);
        chkSalutations.Name = "chkSalutations";
        chkSalutations.Size = new System.Drawing.Size(144, 19);
        chkSalutations.TabIndex = 5;
        chkSalutations.Text = "&Anreden der Empfänger";
        chkSalutations.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSalutations, "Gespeicherte Anreden der Empfänger übertragen");
        //
        // chkOptions
        //
        chkOptions.AutoSize = true;
        chkOptions.Checked = true;
        chkOptions.CheckState = System.Windows.Forms.CheckState.Checked;
        chkOptions.Location = new System.Drawing.Point(256, 76);
        chkOptions.Name = "chkOptions";
        chkOptions.Size = new System.Drawing.Size(220, 19);
        chkOptions.TabIndex = 6;
        chkOptions.Text = "&Optionen und Abwesenheitsnotiz";
        chkOptions.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkOptions, "Optionen und Abwesenheitsnotiz übertragen");
        //
        // lblPassword
        //
        lblPassword.AutoSize = true;
        lblPassword.Location = new System.Drawing.Point(12, 248);
        lblPassword.Name = "lblPassword";
        lblPassword.Size = new System.Drawing.Size(60, 15);
        lblPassword.TabIndex = 5;
        lblPassword.Text = "K&ennwort:";
        //
        // txtPassword
        //
        txtPassword.Location = new System.Drawing.Point(160, 244);
        txtPassword.Name = "txtPassword";
        txtPassword.Size = new System.Drawing.Size(220, 23);
        txtPassword.TabIndex = 6;
        txtPassword.UseSystemPasswordChar = true;
        toolTip.SetToolTip(txtPassword, "Kennwort, mit dem die Datei verschlüsselt ist");
        //
        // lblPassword2
        //
        lblPassword2.AutoSize = true;
        lblPassword2.Location = new System.Drawing.Point(12, 278);
        lblPassword2.Name = "lblPassword2";
        lblPassword2.Size = new System.Drawing.Size(121, 15);
        lblPassword2.TabIndex = 7;
        lblPassword2.Text = "Kennwort &wiederholen:";
        //
        // txtPassword2
        //
        txtPassword2.Location = new System.Drawing.Point(160, 274);
        txtPassword2.Name = "txtPassword2";
        txtPassword2.Size = new System.Drawing.Size(220, 23);
        txtPassword2.TabIndex = 8;
        txtPassword2.UseSystemPasswordChar = true;
        toolTip.SetToolTip(txtPassword2, "Kennwort zur Kontrolle noch einmal eingeben");
        //
        // chkReplace
        //
        chkReplace.AutoSize = true;
        chkReplace.Location = new System.Drawing.Point(14, 278);
        chkReplace.Name = "chkReplace";
        chkReplace.Size = new System.Drawing.Size(237, 19);
        chkReplace.TabIndex = 9;
        chkReplace.Text = "Vorhandene Elemente erset&zen";
        chkReplace.UseVisualStyleBackColor = true;
        chkReplace.Visible = false;
        toolTip.SetToolTip(chkReplace, "Vorhandene Elemente mit gleichem Namen überschreiben");
        //
        // lblStatus
        //
        lblStatus.Location = new System.Drawing.Point(12, 312);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new System.Drawing.Size(496, 62);
        lblStatus.TabIndex = 10;
        //
        // btnRun
        //
        btnRun.Location = new System.Drawing.Point(316, 388);
        btnRun.Name = "btnRun";
        btnRun.Size = new System.Drawing.Size(100, 27);
        btnRun.TabIndex = 11;
        btnRun.Text = "&Exportieren";
        btnRun.UseVisualStyleBackColor = true;
        btnRun.Click += btnRun_Click;
        toolTip.SetToolTip(btnRun, "Gewählte Einstellungen in die Datei exportieren");
        //
        // btnClose
        //
        btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(422, 388);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(86, 27);
        btnClose.TabIndex = 12;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");
        //
        // SettingsTransferDialog
        //
        AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new System.Drawing.Size(520, 430);
        Controls.Add(lblIntro);
        Controls.Add(lblFile);
        Controls.Add(txtFile);
        Controls.Add(btnBrowse);
        Controls.Add(grpWhat);
        Controls.Add(lblPassword);
        Controls.Add(txtPassword);
        Controls.Add(lblPassword2);
        Controls.Add(txtPassword2);
        Controls.Add(chkReplace);
        Controls.Add(lblStatus);
        Controls.Add(btnRun);
        Controls.Add(btnClose);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SettingsTransferDialog";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Einstellungen exportieren";
        Load += SettingsTransferDialog_Load;
        grpWhat.ResumeLayout(false);
        grpWhat.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
