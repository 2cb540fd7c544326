using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

partial class FirstRunDialog
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label lblHeading;
    private System.Windows.Forms.Label lblIntro;
    private System.Windows.Forms.Button btnAccount;
    private System.Windows.Forms.Label lblAccount;
    private System.Windows.Forms.Button btnSettings;
    private System.Windows.Forms.Label lblSettings;
    private System.Windows.Forms.Button btnProgram;
    private System.Windows.Forms.Label lblProgram;
    private System.Windows.Forms.Label lblHint;
    private System.Windows.Forms.Button btnQuit;
    private System.Windows.Forms.ToolTip toolTip;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new System.Windows.Forms.ToolTip(components);
        lblHeading = new System.Windows.Forms.Label();
        lblIntro = new System.Windows.Forms.Label();
        btnAccount = new System.Windows.Forms.Button();
        lblAccount = new System.Windows.Forms.Label();
        btnSettings = new System.Windows.Forms.Button();
        lblSettings = new System.Windows.Forms.Label();
        btnProgram = new System.Windows.Forms.Button();
        lblProgram = new System.Windows.Forms.Label();
        lblHint = new System.Windows.Forms.Label();
        btnQuit = new System.Windows.Forms.Button();
        SuspendLayout();

        lblHeading.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        lblHeading.Location = new System.Drawing.Point(16, 14);
        lblHeading.Name = "lblHeading";
        lblHeading.Size = new System.Drawing.Size(528, 26);
        lblHeading.TabIndex = 0;
        lblHeading.Text = "Willkommen bei IxneVio";

        lblIntro.Location = new System.Drawing.Point(16, 46);
        lblIntro.Name = "lblIntro";
        lblIntro.Size = new System.Drawing.Size(528, 58);
        lblIntro.TabIndex = 1;
        lblIntro.Text = "Wie möchten Sie beginnen? Richten Sie Ihr E-Mail-Konto ein – oder übernehmen Sie Ihre bisherigen Daten aus einem Export von IxneVio oder aus einem anderen E-Mail-Programm.";

        btnAccount.Location = new System.Drawing.Point(16, 112);
        btnAccount.Name = "btnAccount";
        btnAccount.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
        btnAccount.Size = new System.Drawing.Size(528, 32);
        btnAccount.TabIndex = 2;
        btnAccount.Text = "&E-Mail-Konto einrichten";
        btnAccount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnAccount.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnAccount, "Assistenten für ein neues E-Mail-Konto starten");
        btnAccount.Click += btnAccount_Click;

        lblAccount.ForeColor = System.Drawing.SystemColors.GrayText;
        lblAccount.Location = new System.Drawing.Point(34, 148);
        lblAccount.Name = "lblAccount";
        lblAccount.Size = new System.Drawing.Size(510, 34);
        lblAccount.TabIndex = 3;
        lblAccount.Text = "Der Assistent sucht die Servereinstellungen zu Ihrer E-Mail-Adresse.";

        btnSettings.Location = new System.Drawing.Point(16, 188);
        btnSettings.Name = "btnSettings";
        btnSettings.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
        btnSettings.Size = new System.Drawing.Size(528, 32);
        btnSettings.TabIndex = 4;
        btnSettings.Text = "Daten aus einem &Export übernehmen…";
        btnSettings.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnSettings.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnSettings, "Konten und Einstellungen aus einer .dcsettings-Datei übernehmen");
        btnSettings.Click += btnSettings_Click;

        lblSettings.ForeColor = System.Drawing.SystemColors.GrayText;
        lblSettings.Location = new System.Drawing.Point(34, 224);
        lblSettings.Name = "lblSettings";
        lblSettings.Size = new System.Drawing.Size(510, 50);
        lblSettings.TabIndex = 5;
        lblSettings.Text = "Einstellungsdatei (*.dcsettings) von einem anderen Gerät: Konten samt Kennwörtern, Signaturen, Vorlagen, Regeln, Kategorien, Anreden und Optionen.";

        btnProgram.Location = new System.Drawing.Point(16, 280);
        btnProgram.Name = "btnProgram";
        btnProgram.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
        btnProgram.Size = new System.Drawing.Size(528, 32);
        btnProgram.TabIndex = 6;
        btnProgram.Text = "Daten aus einem anderen &Programm übernehmen…";
        btnProgram.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnProgram.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnProgram, "Daten aus Outlook, Thunderbird oder eM Client übernehmen");
        btnProgram.Click += btnProgram_Click;

        lblProgram.ForeColor = System.Drawing.SystemColors.GrayText;
        lblProgram.Location = new System.Drawing.Point(34, 316);
        lblProgram.Name = "lblProgram";
        lblProgram.Size = new System.Drawing.Size(510, 50);
        lblProgram.TabIndex = 7;
        lblProgram.Text = "Outlook, Thunderbird oder eM Client: Konten, Signaturen, Bausteine, Vorlagen, Kategorien, Regeln, Kontakte und Termine.";

        lblHint.ForeColor = System.Drawing.SystemColors.GrayText;
        lblHint.Location = new System.Drawing.Point(16, 374);
        lblHint.Name = "lblHint";
        lblHint.Size = new System.Drawing.Size(528, 40);
        lblHint.TabIndex = 8;
        lblHint.Text = "E-Mails aus einer Outlook-Datendatei (.pst) holen Sie später über Datei → „E-Mails aus Outlook-Datendatei (.pst) importieren“.";

        btnQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnQuit.Location = new System.Drawing.Point(456, 422);
        btnQuit.Name = "btnQuit";
        btnQuit.Size = new System.Drawing.Size(88, 27);
        btnQuit.TabIndex = 9;
        btnQuit.Text = "Beenden";
        btnQuit.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnQuit, "IxneVio beenden");

        AcceptButton = btnAccount;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnQuit;
        ClientSize = new System.Drawing.Size(560, 462);
        Controls.Add(lblHeading);
        Controls.Add(lblIntro);
        Controls.Add(btnAccount);
        Controls.Add(lblAccount);
        Controls.Add(btnSettings);
        Controls.Add(lblSettings);
        Controls.Add(btnProgram);
        Controls.Add(lblProgram);
        Controls.Add(lblHint);
        Controls.Add(btnQuit);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FirstRunDialog";
        ShowInTaskbar = true;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Willkommen bei IxneVio";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
