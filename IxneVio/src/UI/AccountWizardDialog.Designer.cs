namespace WelnoTix.MailClient.IxneVio.UI;

partial class AccountWizardDialog
{
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label lblHeading;
    private System.Windows.Forms.Label lblStep;
    private System.Windows.Forms.TabControl tabs;
    private System.Windows.Forms.TabPage tabEmail;
    private System.Windows.Forms.Label lblIntro;
    private System.Windows.Forms.Label lblName;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.Label lblNameHint;
    private System.Windows.Forms.Label lblEmail;
    private System.Windows.Forms.TextBox txtEmail;
    private System.Windows.Forms.Label lblAccountName;
    private System.Windows.Forms.TextBox txtAccountName;
    private System.Windows.Forms.Label lblAccountNameHint;
    private System.Windows.Forms.TabPage tabChoice;
    private System.Windows.Forms.Label lblChoiceIntro;
    private System.Windows.Forms.ListView lvChoices;
    private System.Windows.Forms.ColumnHeader colChoiceKind;
    private System.Windows.Forms.ColumnHeader colChoiceServer;
    private System.Windows.Forms.Label lblChoiceInfo;
    private System.Windows.Forms.TabPage tabLogin;
    private System.Windows.Forms.Label lblLoginIntro;
    private System.Windows.Forms.Label lblUser;
    private System.Windows.Forms.TextBox txtUser;
    private System.Windows.Forms.Label lblPassword;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.Label lblUserHint;
    private System.Windows.Forms.TabPage tabDone;
    private System.Windows.Forms.Label lblDone;
    private System.Windows.Forms.CheckBox chkMoreSettings;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.Button btnManual;
    private System.Windows.Forms.Button btnBack;
    private System.Windows.Forms.Button btnNext;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ToolTip toolTip;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        this.lblHeading = new System.Windows.Forms.Label();
        this.lblStep = new System.Windows.Forms.Label();
        this.tabs = new System.Windows.Forms.TabControl();
        this.tabEmail = new System.Windows.Forms.TabPage();
        this.lblIntro = new System.Windows.Forms.Label();
        this.lblName = new System.Windows.Forms.Label();
        this.txtName = new System.Windows.Forms.TextBox();
        this.lblNameHint = new System.Windows.Forms.Label();
        this.lblEmail = new System.Windows.Forms.Label();
        this.txtEmail = new System.Windows.Forms.TextBox();
        this.lblAccountName = new System.Windows.Forms.Label();
        this.txtAccountName = new System.Windows.Forms.TextBox();
        this.lblAccountNameHint = new System.Windows.Forms.Label();
        this.tabChoice = new System.Windows.Forms.TabPage();
        this.lblChoiceIntro = new System.Windows.Forms.Label();
        this.lvChoices = new System.Windows.Forms.ListView();
        this.colChoiceKind = new System.Windows.Forms.ColumnHeader();
        this.colChoiceServer = new System.Windows.Forms.ColumnHeader();
        this.lblChoiceInfo = new System.Windows.Forms.Label();
        this.tabLogin = new System.Windows.Forms.TabPage();
        this.lblLoginIntro = new System.Windows.Forms.Label();
        this.lblUser = new System.Windows.Forms.Label();
        this.txtUser = new System.Windows.Forms.TextBox();
        this.lblPassword = new System.Windows.Forms.Label();
        this.txtPassword = new System.Windows.Forms.TextBox();
        this.lblUserHint = new System.Windows.Forms.Label();
        this.tabDone = new System.Windows.Forms.TabPage();
        this.lblDone = new System.Windows.Forms.Label();
        this.chkMoreSettings = new System.Windows.Forms.CheckBox();
        this.lblStatus = new System.Windows.Forms.Label();
        this.btnManual = new System.Windows.Forms.Button();
        this.btnBack = new System.Windows.Forms.Button();
        this.btnNext = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.tabs.SuspendLayout();
        this.tabEmail.SuspendLayout();
        this.tabChoice.SuspendLayout();
        this.tabLogin.SuspendLayout();
        this.tabDone.SuspendLayout();
        this.SuspendLayout();
        // lblHeading
        this.lblHeading.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        this.lblHeading.Location = new System.Drawing.Point(16, 12);
        this.lblHeading.Name = "lblHeading";
        this.lblHeading.Size = new System.Drawing.Size(568, 26);
        this.lblHeading.TabIndex = 0;
        this.lblHeading.Text = "Neues E-Mail-Konto";
        // lblStep
        this.lblStep.ForeColor = System.Drawing.SystemColors.GrayText;
        this.lblStep.Location = new System.Drawing.Point(16, 40);
        this.lblStep.Name = "lblStep";
        this.lblStep.Size = new System.Drawing.Size(568, 20);
        this.lblStep.TabIndex = 1;
        this.lblStep.Text = "Schritt 1 von 3: E-Mail-Adresse";
        // tabs (Reiter sind unsichtbar)
        this.tabs.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
        this.tabs.Controls.Add(this.tabEmail);
        this.tabs.Controls.Add(this.tabChoice);
        this.tabs.Controls.Add(this.tabLogin);
        this.tabs.Controls.Add(this.tabDone);
        this.tabs.ItemSize = new System.Drawing.Size(0, 1);
        this.tabs.Location = new System.Drawing.Point(12, 66);
        this.tabs.Name = "tabs";
        this.tabs.SelectedIndex = 0;
        this.tabs.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
        this.tabs.TabIndex = 2;
        this.tabs.TabStop = false;
        this.tabs.Size = new System.Drawing.Size(576, 272);
        // tabEmail
        this.tabEmail.Controls.Add(this.lblIntro);
        this.tabEmail.Controls.Add(this.lblName);
        this.tabEmail.Controls.Add(this.txtName);
        this.tabEmail.Controls.Add(this.lblNameHint);
        this.tabEmail.Controls.Add(this.lblEmail);
        this.tabEmail.Controls.Add(this.txtEmail);
        this.tabEmail.Controls.Add(this.lblAccountName);
        this.tabEmail.Controls.Add(this.txtAccountName);
        this.tabEmail.Controls.Add(this.lblAccountNameHint);
        this.tabEmail.Location = new System.Drawing.Point(4, 5);
        this.tabEmail.Name = "tabEmail";
        this.tabEmail.Size = new System.Drawing.Size(568, 263);
        this.tabEmail.TabIndex = 0;
        this.tabEmail.Text = "E-Mail-Adresse";
        this.tabEmail.UseVisualStyleBackColor = true;
        // lblIntro
        this.lblIntro.Location = new System.Drawing.Point(0, 6);
        this.lblIntro.Name = "lblIntro";
        this.lblIntro.Size = new System.Drawing.Size(564, 40);
        this.lblIntro.TabIndex = 0;
        this.lblIntro.Text = "Geben Sie Ihre E-Mail-Adresse ein. IxneVio sucht dann die passenden Server und schlägt die beste Kontoart vor.";
        // lblName
        this.lblName.AutoSize = true;
        this.lblName.Location = new System.Drawing.Point(0, 61);
        this.lblName.Name = "lblName";
        this.lblName.Size = new System.Drawing.Size(60, 15);
        this.lblName.TabIndex = 1;
        this.lblName.Text = "Ihr &Name:";
        // txtName
        this.txtName.Location = new System.Drawing.Point(140, 58);
        this.txtName.Name = "txtName";
        this.txtName.Size = new System.Drawing.Size(420, 23);
        this.txtName.TabIndex = 2;
        this.toolTip.SetToolTip(this.txtName, "Ihr Name, wie ihn die Empfänger als Absender sehen");
        // lblNameHint
        this.lblNameHint.ForeColor = System.Drawing.SystemColors.GrayText;
        this.lblNameHint.Location = new System.Drawing.Point(140, 84);
        this.lblNameHint.Name = "lblNameHint";
        this.lblNameHint.Size = new System.Drawing.Size(420, 18);
        this.lblNameHint.TabIndex = 3;
        this.lblNameHint.Text = "So sehen Empfänger Sie als Absender.";
        // lblEmail
        this.lblEmail.AutoSize = true;
        this.lblEmail.Location = new System.Drawing.Point(0, 113);
        this.lblEmail.Name = "lblEmail";
        this.lblEmail.Size = new System.Drawing.Size(87, 15);
        this.lblEmail.TabIndex = 4;
        this.lblEmail.Text = "&E-Mail-Adresse:";
        // txtEmail
        this.txtEmail.Location = new System.Drawing.Point(140, 110);
        this.txtEmail.Name = "txtEmail";
        this.txtEmail.Size = new System.Drawing.Size(420, 23);
        this.txtEmail.TabIndex = 5;
        this.toolTip.SetToolTip(this.txtEmail, "E-Mail-Adresse des neuen Kontos");
        // lblAccountName
        this.lblAccountName.AutoSize = true;
        this.lblAccountName.Location = new System.Drawing.Point(0, 165);
        this.lblAccountName.Name = "lblAccountName";
        this.lblAccountName.Size = new System.Drawing.Size(98, 15);
        this.lblAccountName.TabIndex = 6;
        this.lblAccountName.Text = "Name des &Kontos:";
        // txtAccountName
        this.txtAccountName.Location = new System.Drawing.Point(140, 162);
        this.txtAccountName.Name = "txtAccountName";
        this.txtAccountName.Size = new System.Drawing.Size(420, 23);
        this.txtAccountName.TabIndex = 7;
        this.toolTip.SetToolTip(this.txtAccountName, "Name, unter dem das Konto in der Ordnerliste erscheint");
        // lblAccountNameHint
        this.lblAccountNameHint.ForeColor = System.Drawing.SystemColors.GrayText;
        this.lblAccountNameHint.Location = new System.Drawing.Point(140, 188);
        this.lblAccountNameHint.Name = "lblAccountNameHint";
        this.lblAccountNameHint.Size = new System.Drawing.Size(420, 18);
        this.lblAccountNameHint.TabIndex = 8;
        this.lblAccountNameHint.Text = "Optional: so heißt das Konto in der Ordnerliste. Leer = die E-Mail-Adresse.";
        // tabChoice
        this.tabChoice.Controls.Add(this.lblChoiceIntro);
        this.tabChoice.Controls.Add(this.lvChoices);
        this.tabChoice.Controls.Add(this.lblChoiceInfo);
        this.tabChoice.Location = new System.Drawing.Point(4, 5);
        this.tabChoice.Name = "tabChoice";
        this.tabChoice.Size = new System.Drawing.Size(568, 263);
        this.tabChoice.TabIndex = 1;
        this.tabChoice.Text = "Kontoart";
        this.tabChoice.UseVisualStyleBackColor = true;
        // lblChoiceIntro
        this.lblChoiceIntro.Location = new System.Drawing.Point(0, 6);
        this.lblChoiceIntro.Name = "lblChoiceIntro";
        this.lblChoiceIntro.Size = new System.Drawing.Size(564, 20);
        this.lblChoiceIntro.TabIndex = 0;
        this.lblChoiceIntro.Text = "Bitte die &Kontoart wählen (gefundene stehen oben, die erste wird empfohlen):";
        // lvChoices
        this.lvChoices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colChoiceKind, this.colChoiceServer });
        this.lvChoices.FullRowSelect = true;
        this.lvChoices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this.lvChoices.HideSelection = false;
        this.lvChoices.Location = new System.Drawing.Point(0, 30);
        this.lvChoices.MultiSelect = false;
        this.lvChoices.Name = "lvChoices";
        this.lvChoices.Size = new System.Drawing.Size(564, 168);
        this.lvChoices.TabIndex = 1;
        this.lvChoices.UseCompatibleStateImageBehavior = false;
        this.lvChoices.View = System.Windows.Forms.View.Details;
        this.lvChoices.SelectedIndexChanged += new System.EventHandler(this.lvChoices_SelectedIndexChanged);
        this.lvChoices.DoubleClick += new System.EventHandler(this.lvChoices_DoubleClick);
        this.toolTip.SetToolTip(this.lvChoices, "Mögliche Kontoarten – Doppelklick wählt und geht weiter");
        // colChoiceKind / colChoiceServer
        this.colChoiceKind.Text = "Kontoart";
        this.colChoiceKind.Width = 320;
        this.colChoiceServer.Text = "Server";
        this.colChoiceServer.Width = 220;
        // lblChoiceInfo
        this.lblChoiceInfo.Location = new System.Drawing.Point(0, 206);
        this.lblChoiceInfo.Name = "lblChoiceInfo";
        this.lblChoiceInfo.Size = new System.Drawing.Size(564, 52);
        this.lblChoiceInfo.TabIndex = 2;
        // tabLogin
        this.tabLogin.Controls.Add(this.lblLoginIntro);
        this.tabLogin.Controls.Add(this.lblUser);
        this.tabLogin.Controls.Add(this.txtUser);
        this.tabLogin.Controls.Add(this.lblPassword);
        this.tabLogin.Controls.Add(this.txtPassword);
        this.tabLogin.Controls.Add(this.lblUserHint);
        this.tabLogin.Location = new System.Drawing.Point(4, 5);
        this.tabLogin.Name = "tabLogin";
        this.tabLogin.Size = new System.Drawing.Size(568, 263);
        this.tabLogin.TabIndex = 2;
        this.tabLogin.Text = "Anmeldung";
        this.tabLogin.UseVisualStyleBackColor = true;
        // lblLoginIntro
        this.lblLoginIntro.Location = new System.Drawing.Point(0, 6);
        this.lblLoginIntro.Name = "lblLoginIntro";
        this.lblLoginIntro.Size = new System.Drawing.Size(564, 40);
        this.lblLoginIntro.TabIndex = 0;
        // lblUser
        this.lblUser.AutoSize = true;
        this.lblUser.Location = new System.Drawing.Point(0, 61);
        this.lblUser.Name = "lblUser";
        this.lblUser.Size = new System.Drawing.Size(88, 15);
        this.lblUser.TabIndex = 1;
        this.lblUser.Text = "&Benutzername:";
        // txtUser
        this.txtUser.Location = new System.Drawing.Point(140, 58);
        this.txtUser.Name = "txtUser";
        this.txtUser.Size = new System.Drawing.Size(420, 23);
        this.txtUser.TabIndex = 2;
        this.toolTip.SetToolTip(this.txtUser, "Benutzername für die Anmeldung am Server, meist die E-Mail-Adresse");
        // lblPassword
        this.lblPassword.AutoSize = true;
        this.lblPassword.Location = new System.Drawing.Point(0, 95);
        this.lblPassword.Name = "lblPassword";
        this.lblPassword.Size = new System.Drawing.Size(58, 15);
        this.lblPassword.TabIndex = 3;
        this.lblPassword.Text = "&Kennwort:";
        // txtPassword
        this.txtPassword.Location = new System.Drawing.Point(140, 92);
        this.txtPassword.Name = "txtPassword";
        this.txtPassword.Size = new System.Drawing.Size(420, 23);
        this.txtPassword.TabIndex = 4;
        this.toolTip.SetToolTip(this.txtPassword, "Kennwort für die Anmeldung am Server");
        this.txtPassword.UseSystemPasswordChar = true;
        // lblUserHint
        this.lblUserHint.ForeColor = System.Drawing.SystemColors.GrayText;
        this.lblUserHint.Location = new System.Drawing.Point(140, 122);
        this.lblUserHint.Name = "lblUserHint";
        this.lblUserHint.Size = new System.Drawing.Size(420, 70);
        this.lblUserHint.TabIndex = 5;
        // tabDone
        this.tabDone.Controls.Add(this.lblDone);
        this.tabDone.Controls.Add(this.chkMoreSettings);
        this.tabDone.Location = new System.Drawing.Point(4, 5);
        this.tabDone.Name = "tabDone";
        this.tabDone.Size = new System.Drawing.Size(568, 263);
        this.tabDone.TabIndex = 3;
        this.tabDone.Text = "Fertig";
        this.tabDone.UseVisualStyleBackColor = true;
        // lblDone
        this.lblDone.Location = new System.Drawing.Point(0, 6);
        this.lblDone.Name = "lblDone";
        this.lblDone.Size = new System.Drawing.Size(564, 120);
        this.lblDone.TabIndex = 0;
        // chkMoreSettings
        this.chkMoreSettings.AutoSize = true;
        this.chkMoreSettings.Location = new System.Drawing.Point(0, 136);
        this.chkMoreSettings.Name = "chkMoreSettings";
        this.chkMoreSettings.Size = new System.Drawing.Size(388, 19);
        this.chkMoreSettings.TabIndex = 1;
        this.chkMoreSettings.Text = "Weitere &Einstellungen öffnen (Abgleich, Offline-Zeitraum, Signatur …)";
        this.chkMoreSettings.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.chkMoreSettings, "Nach dem Anlegen die Kontoeinstellungen öffnen");
        // lblStatus
        this.lblStatus.Location = new System.Drawing.Point(16, 342);
        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new System.Drawing.Size(568, 40);
        this.lblStatus.TabIndex = 3;
        // Buttons
        this.btnManual.Location = new System.Drawing.Point(16, 388);
        this.btnManual.Name = "btnManual";
        this.btnManual.Size = new System.Drawing.Size(150, 27);
        this.btnManual.TabIndex = 4;
        this.btnManual.Text = "&Manuell einrichten…";
        this.btnManual.UseVisualStyleBackColor = true;
        this.btnManual.Click += new System.EventHandler(this.btnManual_Click);
        this.toolTip.SetToolTip(this.btnManual, "Server und Ports selbst eintragen");

        this.btnBack.Location = new System.Drawing.Point(318, 388);
        this.btnBack.Name = "btnBack";
        this.btnBack.Size = new System.Drawing.Size(84, 27);
        this.btnBack.TabIndex = 5;
        this.btnBack.Text = "< &Zurück";
        this.btnBack.UseVisualStyleBackColor = true;
        this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
        this.toolTip.SetToolTip(this.btnBack, "Zum vorherigen Schritt");

        this.btnNext.Location = new System.Drawing.Point(408, 388);
        this.btnNext.Name = "btnNext";
        this.btnNext.Size = new System.Drawing.Size(84, 27);
        this.btnNext.TabIndex = 6;
        this.btnNext.Text = "&Weiter >";
        this.btnNext.UseVisualStyleBackColor = true;
        this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
        this.toolTip.SetToolTip(this.btnNext, "Zum nächsten Schritt");

        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(498, 388);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(86, 27);
        this.btnCancel.TabIndex = 7;
        this.btnCancel.Text = "Abbrechen";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnCancel, "Fenster schließen, ohne das Konto anzulegen");
        // AccountWizardDialog
        this.AcceptButton = this.btnNext;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(600, 430);
        this.Controls.Add(this.lblHeading);
        this.Controls.Add(this.lblStep);
        this.Controls.Add(this.tabs);
        this.Controls.Add(this.lblStatus);
        this.Controls.Add(this.btnManual);
        this.Controls.Add(this.btnBack);
        this.Controls.Add(this.btnNext);
        this.Controls.Add(this.btnCancel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "AccountWizardDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Neues Konto einrichten";
        this.Shown += new System.EventHandler(this.AccountWizardDialog_Shown);
        this.tabs.ResumeLayout(false);
        this.tabEmail.ResumeLayout(false);
        this.tabEmail.PerformLayout();
        this.tabChoice.ResumeLayout(false);
        this.tabLogin.ResumeLayout(false);
        this.tabLogin.PerformLayout();
        this.tabDone.ResumeLayout(false);
        this.tabDone.PerformLayout();
        this.ResumeLayout(false);
    }
}
