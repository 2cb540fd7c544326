namespace WelnoTix.MailClient.IxneVio.UI;

partial class ProfileCopyDialog
{
    private System.ComponentModel.IContainer? components;
    private Label lblSourceCaption;
    private Label lblSource;
    private Label lblTargetCaption;
    private ComboBox cboTarget;
    private Button btnNewTarget;
    private Label lblInfo;
    private ProgressBar progress;
    private Label lblProgress;
    private Button btnStart;
    private Button btnClose;
    private ToolTip toolTip;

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
        lblSourceCaption = new Label();
        lblSource = new Label();
        lblTargetCaption = new Label();
        cboTarget = new ComboBox();
        btnNewTarget = new Button();
        lblInfo = new Label();
        progress = new ProgressBar();
        lblProgress = new Label();
        btnStart = new Button();
        btnClose = new Button();
        SuspendLayout();
        // 
        // lblSourceCaption
        // 
        lblSourceCaption.AutoSize = true;
        lblSourceCaption.Location = new Point(12, 18);
        lblSourceCaption.Name = "lblSourceCaption";
        lblSourceCaption.Size = new Size(30, 15);
        lblSourceCaption.TabIndex = 0;
        lblSourceCaption.Text = "Von:";
        // 
        // lblSource
        // 
        lblSource.AutoEllipsis = true;
        lblSource.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Regular, GraphicsUnit.Point);
        lblSource.Location = new Point(100, 18);
        lblSource.Name = "lblSource";
        lblSource.Size = new Size(420, 18);
        lblSource.TabIndex = 1;
        lblSource.Text = "Quellprofil";
        lblSource.UseMnemonic = false;
        // 
        // lblTargetCaption
        // 
        lblTargetCaption.AutoSize = true;
        lblTargetCaption.Location = new Point(12, 52);
        lblTargetCaption.Name = "lblTargetCaption";
        lblTargetCaption.Size = new Size(35, 15);
        lblTargetCaption.TabIndex = 2;
        lblTargetCaption.Text = "&Nach:";
        // 
        // cboTarget
        // 
        cboTarget.DropDownStyle = ComboBoxStyle.DropDownList;
        cboTarget.FormattingEnabled = true;
        cboTarget.Location = new Point(100, 48);
        cboTarget.Name = "cboTarget";
        cboTarget.Size = new Size(300, 23);
        cboTarget.TabIndex = 3;
        cboTarget.SelectedIndexChanged += cboTarget_SelectedIndexChanged;
        toolTip.SetToolTip(cboTarget, "Profil, in das die Daten übernommen werden");
        // 
        // btnNewTarget
        // 
        btnNewTarget.Location = new Point(408, 47);
        btnNewTarget.Name = "btnNewTarget";
        btnNewTarget.Size = new Size(112, 25);
        btnNewTarget.TabIndex = 4;
        btnNewTarget.Text = "Neues &Profil…";
        btnNewTarget.UseVisualStyleBackColor = true;
        btnNewTarget.Click += btnNewTarget_Click;
        toolTip.SetToolTip(btnNewTarget, "Neues Profil als Ziel anlegen");
        // 
        // lblInfo
        // 
        lblInfo.ForeColor = Color.FromArgb(104, 112, 114);
        lblInfo.Location = new Point(12, 86);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(508, 78);
        lblInfo.TabIndex = 5;
        lblInfo.Text = "Hinweis";
        // 
        // progress
        // 
        progress.Location = new Point(12, 172);
        progress.Name = "progress";
        progress.Size = new Size(508, 18);
        progress.TabIndex = 6;
        // 
        // lblProgress
        // 
        lblProgress.AutoEllipsis = true;
        lblProgress.Location = new Point(12, 196);
        lblProgress.Name = "lblProgress";
        lblProgress.Size = new Size(508, 18);
        lblProgress.TabIndex = 7;
        lblProgress.Text = "Bereit.";
        // 
        // btnStart
        // 
        btnStart.Location = new Point(338, 228);
        btnStart.Name = "btnStart";
        btnStart.Size = new Size(88, 27);
        btnStart.TabIndex = 8;
        btnStart.Text = "Ü&bernehmen";
        btnStart.UseVisualStyleBackColor = true;
        btnStart.Click += btnStart_Click;
        toolTip.SetToolTip(btnStart, "Daten in das gewählte Profil übernehmen");
        // 
        // btnClose
        // 
        btnClose.Location = new Point(432, 228);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 9;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        btnClose.Click += btnClose_Click;
        toolTip.SetToolTip(btnClose, "Fenster schließen");
        // 
        // ProfileCopyDialog
        // 
        AcceptButton = btnStart;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(532, 267);
        Controls.Add(lblSourceCaption);
        Controls.Add(lblSource);
        Controls.Add(lblTargetCaption);
        Controls.Add(cboTarget);
        Controls.Add(btnNewTarget);
        Controls.Add(lblInfo);
        Controls.Add(progress);
        Controls.Add(lblProgress);
        Controls.Add(btnStart);
        Controls.Add(btnClose);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ProfileCopyDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Daten in ein anderes Profil übernehmen";
        FormClosing += ProfileCopyDialog_FormClosing;
        Load += ProfileCopyDialog_Load;
        ResumeLayout(false);
        PerformLayout();
    }
}
