namespace WelnoTix.MailClient.IxneVio.UI;

partial class PasswordDialog
{
    private System.ComponentModel.IContainer? components = null;
    private PictureBox picIcon = null!;
    private Label lblReason = null!;
    private Label lblAccountCaption = null!;
    private Label lblAccount = null!;
    private Label lblUserCaption = null!;
    private Label lblUser = null!;
    private Label lblPassword = null!;
    private TextBox txtPassword = null!;
    private CheckBox chkShowPassword = null!;
    private Label lblGoogleHint = null!;
    private LinkLabel lnkAppPassword = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;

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
        toolTip = new ToolTip(components);
        picIcon = new PictureBox();
        lblReason = new Label();
        lblAccountCaption = new Label();
        lblAccount = new Label();
        lblUserCaption = new Label();
        lblUser = new Label();
        lblPassword = new Label();
        txtPassword = new TextBox();
        chkShowPassword = new CheckBox();
        lblGoogleHint = new Label();
        lnkAppPassword = new LinkLabel();
        btnOk = new Button();
        btnCancel = new Button();
        ((System.ComponentModel.ISupportInitialize)picIcon).BeginInit();
        SuspendLayout();
        // 
        // picIcon
        // 
        picIcon.Location = new Point(12, 12);
        picIcon.Name = "picIcon";
        picIcon.Size = new Size(32, 32);
        picIcon.SizeMode = PictureBoxSizeMode.Zoom;
        // 
        // lblReason
        // 
        lblReason.Location = new Point(56, 12);
        lblReason.Name = "lblReason";
        lblReason.Size = new Size(372, 45);
        lblReason.TabIndex = 0;
        lblReason.Text = "Für dieses Konto ist eine Anmeldung erforderlich.";
        lblReason.UseMnemonic = false;
        // 
        // lblAccountCaption
        // 
        lblAccountCaption.AutoSize = true;
        lblAccountCaption.Location = new Point(56, 66);
        lblAccountCaption.Name = "lblAccountCaption";
        lblAccountCaption.Size = new Size(40, 15);
        lblAccountCaption.TabIndex = 1;
        lblAccountCaption.Text = "Konto:";
        // 
        // lblAccount
        // 
        lblAccount.AutoEllipsis = true;
        lblAccount.Location = new Point(150, 66);
        lblAccount.Name = "lblAccount";
        lblAccount.Size = new Size(278, 18);
        lblAccount.TabIndex = 2;
        lblAccount.Text = "Konto";
        lblAccount.UseMnemonic = false;
        // 
        // lblUserCaption
        // 
        lblUserCaption.AutoSize = true;
        lblUserCaption.Location = new Point(56, 89);
        lblUserCaption.Name = "lblUserCaption";
        lblUserCaption.Size = new Size(82, 15);
        lblUserCaption.TabIndex = 3;
        lblUserCaption.Text = "Benutzername:";
        // 
        // lblUser
        // 
        lblUser.AutoEllipsis = true;
        lblUser.Location = new Point(150, 89);
        lblUser.Name = "lblUser";
        lblUser.Size = new Size(278, 18);
        lblUser.TabIndex = 4;
        lblUser.Text = "Benutzer";
        lblUser.UseMnemonic = false;
        // 
        // lblPassword
        // 
        lblPassword.AutoSize = true;
        lblPassword.Location = new Point(56, 120);
        lblPassword.Name = "lblPassword";
        lblPassword.Size = new Size(64, 15);
        lblPassword.TabIndex = 5;
        lblPassword.Text = "&Kennwort:";
        // 
        // txtPassword
        // 
        txtPassword.Location = new Point(150, 117);
        txtPassword.Name = "txtPassword";
        txtPassword.Size = new Size(278, 23);
        txtPassword.TabIndex = 6;
        txtPassword.UseSystemPasswordChar = true;
        txtPassword.TextChanged += txtPassword_TextChanged;
        toolTip.SetToolTip(txtPassword, "Kennwort für dieses Konto");
        // 
        // chkShowPassword
        // 
        chkShowPassword.AutoSize = true;
        chkShowPassword.Location = new Point(150, 146);
        chkShowPassword.Name = "chkShowPassword";
        chkShowPassword.Size = new Size(139, 19);
        chkShowPassword.TabIndex = 7;
        chkShowPassword.Text = "Kennwort anzeigen";
        chkShowPassword.UseVisualStyleBackColor = true;
        chkShowPassword.CheckedChanged += chkShowPassword_CheckedChanged;
        toolTip.SetToolTip(chkShowPassword, "Kennwort im Klartext anzeigen");
        // 
        // lblGoogleHint
        // 
        lblGoogleHint.Location = new Point(56, 176);
        lblGoogleHint.Name = "lblGoogleHint";
        lblGoogleHint.Size = new Size(372, 48);
        lblGoogleHint.TabIndex = 8;
        lblGoogleHint.Text = "Gmail nimmt das normale Google-Kennwort nicht an. Tragen Sie ein App-Passwort ein (16 Zeichen, ohne Leerzeichen). Dafür muss im Google-Konto die Bestätigung in zwei Schritten eingeschaltet sein.";
        lblGoogleHint.UseMnemonic = false;
        // 
        // lnkAppPassword
        // 
        lnkAppPassword.AutoSize = true;
        lnkAppPassword.Location = new Point(56, 226);
        lnkAppPassword.Name = "lnkAppPassword";
        lnkAppPassword.Size = new Size(178, 15);
        lnkAppPassword.TabIndex = 9;
        lnkAppPassword.TabStop = true;
        lnkAppPassword.Text = "App-Passwort bei Google erzeugen…";
        lnkAppPassword.LinkClicked += lnkAppPassword_LinkClicked;
        toolTip.SetToolTip(lnkAppPassword, "Google-Seite öffnen, auf der Sie ein App-Passwort erzeugen");
        // 
        // btnOk
        // 
        btnOk.Location = new Point(246, 252);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 10;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += btnOk_Click;
        toolTip.SetToolTip(btnOk, "Mit diesem Kennwort anmelden");
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(340, 252);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 11;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne sich anzumelden");
        // 
        // PasswordDialog
        // 
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(440, 291);
        Controls.Add(picIcon);
        Controls.Add(lblReason);
        Controls.Add(lblAccountCaption);
        Controls.Add(lblAccount);
        Controls.Add(lblUserCaption);
        Controls.Add(lblUser);
        Controls.Add(lblPassword);
        Controls.Add(txtPassword);
        Controls.Add(chkShowPassword);
        Controls.Add(lblGoogleHint);
        Controls.Add(lnkAppPassword);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "PasswordDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Anmeldung erforderlich";
        ((System.ComponentModel.ISupportInitialize)picIcon).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
