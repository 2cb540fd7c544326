using System.Windows.Forms;
namespace WelnoTix.MailClient.IxneVio.UI;

partial class AutoReplyDialog {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblAccount;
    private System.Windows.Forms.ComboBox cboAccount;
    private System.Windows.Forms.Label lblNoAccounts;
    private System.Windows.Forms.Panel pnlSettings;
    private System.Windows.Forms.RadioButton rbOff;
    private System.Windows.Forms.RadioButton rbOn;
    private System.Windows.Forms.CheckBox chkScheduled;
    private System.Windows.Forms.Label lblStart;
    private System.Windows.Forms.DateTimePicker dtStart;
    private System.Windows.Forms.Label lblEnd;
    private System.Windows.Forms.DateTimePicker dtEnd;
    private System.Windows.Forms.TabControl tabMessages;
    private System.Windows.Forms.TabPage tabInternal;
    private System.Windows.Forms.TabPage tabExternal;
    private System.Windows.Forms.TextBox txtInternal;
    private System.Windows.Forms.Label lblAudience;
    private System.Windows.Forms.ComboBox cboAudience;
    private System.Windows.Forms.TextBox txtExternal;
    private System.Windows.Forms.Label lblReadUtc;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ToolTip toolTip;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblAccount = new Label();
        cboAccount = new ComboBox();
        lblNoAccounts = new Label();
        pnlSettings = new Panel();
        rbOff = new RadioButton();
        rbOn = new RadioButton();
        chkScheduled = new CheckBox();
        lblStart = new Label();
        dtStart = new DateTimePicker();
        lblEnd = new Label();
        dtEnd = new DateTimePicker();
        tabMessages = new TabControl();
        tabInternal = new TabPage();
        tabExternal = new TabPage();
        txtInternal = new TextBox();
        lblAudience = new Label();
        cboAudience = new ComboBox();
        txtExternal = new TextBox();
        lblReadUtc = new Label();
        btnOk = new Button();
        btnCancel = new Button();
        pnlSettings.SuspendLayout();
        tabMessages.SuspendLayout();
        tabInternal.SuspendLayout();
        tabExternal.SuspendLayout();
        SuspendLayout();
        // 
        // lblAccount
        // 
        lblAccount.AutoSize = true;
        lblAccount.Location = new Point(12, 15);
        lblAccount.Name = "lblAccount";
        lblAccount.Size = new Size(46, 15);
        lblAccount.TabIndex = 0;
        lblAccount.Text = "&Konto:";
        // 
        // cboAccount
        // 
        cboAccount.DropDownStyle = ComboBoxStyle.DropDownList;
        cboAccount.FormattingEnabled = true;
        cboAccount.Location = new Point(120, 12);
        cboAccount.Name = "cboAccount";
        cboAccount.Size = new Size(448, 23);
        cboAccount.TabIndex = 1;
        toolTip.SetToolTip(cboAccount, "Konto, dessen automatische Antworten Sie bearbeiten");
        cboAccount.SelectedIndexChanged += cboAccount_SelectedIndexChanged;
        // 
        // lblNoAccounts
        // 
        lblNoAccounts.Location = new Point(12, 50);
        lblNoAccounts.Name = "lblNoAccounts";
        lblNoAccounts.Size = new Size(556, 60);
        lblNoAccounts.TabIndex = 2;
        lblNoAccounts.Text = "Automatische Antworten (Abwesenheitsnotizen) stehen nur für Microsoft-365-Konten zur Verfügung. In diesem Profil ist kein solches Konto eingerichtet.";
        lblNoAccounts.UseMnemonic = false;
        lblNoAccounts.Visible = false;
        // 
        // pnlSettings
        // 
        pnlSettings.Controls.Add(rbOff);
        pnlSettings.Controls.Add(rbOn);
        pnlSettings.Controls.Add(chkScheduled);
        pnlSettings.Controls.Add(lblStart);
        pnlSettings.Controls.Add(dtStart);
        pnlSettings.Controls.Add(lblEnd);
        pnlSettings.Controls.Add(dtEnd);
        pnlSettings.Controls.Add(tabMessages);
        pnlSettings.Controls.Add(lblReadUtc);
        pnlSettings.Location = new Point(12, 46);
        pnlSettings.Name = "pnlSettings";
        pnlSettings.Size = new Size(556, 440);
        pnlSettings.TabIndex = 3;
        // 
        // rbOff
        // 
        rbOff.AutoSize = true;
        rbOff.Location = new Point(0, 6);
        rbOff.Name = "rbOff";
        rbOff.Size = new Size(272, 19);
        rbOff.TabIndex = 0;
        rbOff.Text = "Keine automatischen Antworten senden";
        rbOff.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbOff, "Keine Abwesenheitsnotiz senden");
        rbOff.CheckedChanged += setting_Changed;
        // 
        // rbOn
        // 
        rbOn.AutoSize = true;
        rbOn.Location = new Point(0, 32);
        rbOn.Name = "rbOn";
        rbOn.Size = new Size(230, 19);
        rbOn.TabIndex = 1;
        rbOn.Text = "&Automatische Antworten senden";
        rbOn.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbOn, "Auf eingehende Nachrichten automatisch mit dem Text unten antworten");
        rbOn.CheckedChanged += setting_Changed;
        // 
        // chkScheduled
        // 
        chkScheduled.AutoSize = true;
        chkScheduled.Location = new Point(20, 60);
        chkScheduled.Name = "chkScheduled";
        chkScheduled.Size = new Size(237, 19);
        chkScheduled.TabIndex = 2;
        chkScheduled.Text = "Nur in &diesem Zeitraum senden:";
        chkScheduled.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkScheduled, "Automatische Antworten nur zwischen Beginn und Ende senden");
        chkScheduled.CheckedChanged += setting_Changed;
        // 
        // lblStart
        // 
        lblStart.AutoSize = true;
        lblStart.Location = new Point(40, 90);
        lblStart.Name = "lblStart";
        lblStart.Size = new Size(52, 15);
        lblStart.TabIndex = 3;
        lblStart.Text = "&Beginn:";
        // 
        // dtStart
        // 
        dtStart.CustomFormat = "dd.MM.yyyy HH:mm";
        dtStart.Format = DateTimePickerFormat.Custom;
        dtStart.Location = new Point(110, 86);
        dtStart.Name = "dtStart";
        dtStart.Size = new Size(200, 23);
        dtStart.TabIndex = 4;
        toolTip.SetToolTip(dtStart, "Ab wann automatisch geantwortet wird");
        dtStart.ValueChanged += setting_Changed;
        // 
        // lblEnd
        // 
        lblEnd.AutoSize = true;
        lblEnd.Location = new Point(40, 119);
        lblEnd.Name = "lblEnd";
        lblEnd.Size = new Size(40, 15);
        lblEnd.TabIndex = 5;
        lblEnd.Text = "&Ende:";
        // 
        // dtEnd
        // 
        dtEnd.CustomFormat = "dd.MM.yyyy HH:mm";
        dtEnd.Format = DateTimePickerFormat.Custom;
        dtEnd.Location = new Point(110, 115);
        dtEnd.Name = "dtEnd";
        dtEnd.Size = new Size(200, 23);
        dtEnd.TabIndex = 6;
        toolTip.SetToolTip(dtEnd, "Bis wann automatisch geantwortet wird");
        dtEnd.ValueChanged += setting_Changed;
        // 
        // tabMessages
        // 
        tabMessages.Controls.Add(tabInternal);
        tabMessages.Controls.Add(tabExternal);
        tabMessages.Location = new Point(0, 152);
        tabMessages.Name = "tabMessages";
        tabMessages.SelectedIndex = 0;
        tabMessages.Size = new Size(556, 258);
        tabMessages.TabIndex = 7;
        // 
        // tabInternal
        // 
        tabInternal.Controls.Add(txtInternal);
        tabInternal.Location = new Point(4, 24);
        tabInternal.Name = "tabInternal";
        tabInternal.Padding = new Padding(3);
        tabInternal.Size = new Size(548, 230);
        tabInternal.TabIndex = 0;
        tabInternal.Text = "Innerhalb meiner Organisation";
        tabInternal.UseVisualStyleBackColor = true;
        // 
        // tabExternal
        // 
        tabExternal.Controls.Add(lblAudience);
        tabExternal.Controls.Add(cboAudience);
        tabExternal.Controls.Add(txtExternal);
        tabExternal.Location = new Point(4, 24);
        tabExternal.Name = "tabExternal";
        tabExternal.Padding = new Padding(3);
        tabExternal.Size = new Size(548, 230);
        tabExternal.TabIndex = 1;
        tabExternal.Text = "Außerhalb meiner Organisation";
        tabExternal.UseVisualStyleBackColor = true;
        // 
        // txtInternal
        // 
        txtInternal.AcceptsReturn = true;
        txtInternal.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtInternal.Location = new Point(6, 6);
        txtInternal.Multiline = true;
        txtInternal.Name = "txtInternal";
        txtInternal.ScrollBars = ScrollBars.Vertical;
        txtInternal.Size = new Size(536, 218);
        txtInternal.TabIndex = 0;
        toolTip.SetToolTip(txtInternal, "Antwort an Absender aus Ihrer Organisation");
        txtInternal.TextChanged += setting_Changed;
        // 
        // lblAudience
        // 
        lblAudience.AutoSize = true;
        lblAudience.Location = new Point(6, 10);
        lblAudience.Name = "lblAudience";
        lblAudience.Size = new Size(64, 15);
        lblAudience.TabIndex = 0;
        lblAudience.Text = "Senden an:";
        // 
        // cboAudience
        // 
        cboAudience.DropDownStyle = ComboBoxStyle.DropDownList;
        cboAudience.FormattingEnabled = true;
        cboAudience.Location = new Point(90, 6);
        cboAudience.Name = "cboAudience";
        cboAudience.Size = new Size(260, 23);
        cboAudience.TabIndex = 1;
        toolTip.SetToolTip(cboAudience, "Ob und an wen außerhalb Ihrer Organisation geantwortet wird");
        cboAudience.Items.AddRange(["Nicht senden", "Nur an meine Kontakte", "An alle externen Absender"]);
        cboAudience.SelectedIndexChanged += setting_Changed;
        // 
        // txtExternal
        // 
        txtExternal.AcceptsReturn = true;
        txtExternal.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtExternal.Location = new Point(6, 36);
        txtExternal.Multiline = true;
        txtExternal.Name = "txtExternal";
        txtExternal.ScrollBars = ScrollBars.Vertical;
        txtExternal.Size = new Size(536, 188);
        txtExternal.TabIndex = 2;
        toolTip.SetToolTip(txtExternal, "Antwort an Absender außerhalb Ihrer Organisation");
        txtExternal.TextChanged += setting_Changed;
        // 
        // lblReadUtc
        // 
        lblReadUtc.ForeColor = Color.FromArgb(104, 112, 114);
        lblReadUtc.Location = new Point(0, 418);
        lblReadUtc.Name = "lblReadUtc";
        lblReadUtc.Size = new Size(556, 18);
        lblReadUtc.TabIndex = 8;
        lblReadUtc.Text = "";
        // 
        // btnOk
        // 
        btnOk.Location = new Point(386, 501);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(88, 27);
        btnOk.TabIndex = 4;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
        btnOk.Click += btnOk_Click;
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(480, 501);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 5;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        // 
        // AutoReplyDialog
        // 
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(580, 540);
        Controls.Add(lblAccount);
        Controls.Add(cboAccount);
        Controls.Add(lblNoAccounts);
        Controls.Add(pnlSettings);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AutoReplyDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Automatische Antworten";
        Load += AutoReplyDialog_Load;
        pnlSettings.ResumeLayout(false);
        pnlSettings.PerformLayout();
        tabMessages.ResumeLayout(false);
        tabInternal.ResumeLayout(false);
        tabInternal.PerformLayout();
        tabExternal.ResumeLayout(false);
        tabExternal.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
