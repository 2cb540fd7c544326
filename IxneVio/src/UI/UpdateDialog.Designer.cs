using WelnoTix.Localization;

using WelnoTix.MailClient.IxneVio.Services;



namespace WelnoTix.MailClient.IxneVio.UI;

partial class UpdateDialog
{

    /// <summary>
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer? components;

    private PictureBox picLogo = null!;
    private Label lblHeading = null!;
    private Label lblInstalledCaption = null!;
    private Label lblInstalled = null!;
    private Label lblNewCaption = null!;
    private Label lblNew = null!;
    private LinkLabel lnkChanges = null!;
    private ProgressBar progress = null!;
    private Label lblProgress = null!;
    private Button btnSkip = null!;
    private Button btnUpdate = null!;
    private Button btnLater = null!;
    private ToolTip toolTip = null!;

    /// <summary>
    /// Ressourcen nach erfolgtem Schließen bereinigen.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Vom Windows Form-Designer generierter Code

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        picLogo = new PictureBox();
        lblHeading = new Label();
        lblInstalledCaption = new Label();
        lblInstalled = new Label();
        lblNewCaption = new Label();
        lblNew = new Label();
        lnkChanges = new LinkLabel();
        progress = new ProgressBar();
        lblProgress = new Label();
        btnSkip = new Button();
        btnUpdate = new Button();
        btnLater = new Button();
        ((System.ComponentModel.ISupportInitialize) picLogo).BeginInit();
        SuspendLayout();
        // 
        // picLogo
        // 
        picLogo.Location = new Point(20, 20);
        picLogo.Name = "picLogo";
        picLogo.Size = new Size(48, 48);
        picLogo.SizeMode = PictureBoxSizeMode.Zoom;
        picLogo.TabIndex = 0;
        picLogo.TabStop = false;
        // 
        // lblHeading
        // 
        lblHeading.Font = new Font("Segoe UI Semibold", 11.0F, FontStyle.Regular, GraphicsUnit.Point);
        lblHeading.ForeColor = Color.FromArgb(0, 84, 78);
        lblHeading.Location = new Point(84, 18);
        lblHeading.Name = "lblHeading";
        lblHeading.Size = new Size(376, 44);
        lblHeading.TabIndex = 1;
        lblHeading.Text = "Eine neue Version von IxneVio ist verfügbar.";
        // 
        // lblInstalledCaption
        // 
        lblInstalledCaption.AutoSize = true;
        lblInstalledCaption.Location = new Point(84, 70);
        lblInstalledCaption.Name = "lblInstalledCaption";
        lblInstalledCaption.Size = new Size(113, 15);
        lblInstalledCaption.TabIndex = 2;
        lblInstalledCaption.Text = "Installierte Version:";
        // 
        // lblInstalled
        // 
        lblInstalled.AutoEllipsis = true;
        lblInstalled.Location = new Point(220, 70);
        lblInstalled.Name = "lblInstalled";
        lblInstalled.Size = new Size(240, 18);
        lblInstalled.TabIndex = 3;
        lblInstalled.Text = "-";
        lblInstalled.UseMnemonic = false;
        // 
        // lblNewCaption
        // 
        lblNewCaption.AutoSize = true;
        lblNewCaption.Location = new Point(84, 92);
        lblNewCaption.Name = "lblNewCaption";
        lblNewCaption.Size = new Size(80, 15);
        lblNewCaption.TabIndex = 4;
        lblNewCaption.Text = "Neue Version:";
        // 
        // lblNew
        // 
        lblNew.AutoEllipsis = true;
        lblNew.Location = new Point(220, 92);
        lblNew.Name = "lblNew";
        lblNew.Size = new Size(240, 18);
        lblNew.TabIndex = 5;
        lblNew.Text = "-";
        lblNew.UseMnemonic = false;
        // 
        // lnkChanges
        // 
        lnkChanges.AutoSize = true;
        lnkChanges.Location = new Point(84, 118);
        lnkChanges.Name = "lnkChanges";
        lnkChanges.Size = new Size(117, 15);
        lnkChanges.TabIndex = 6;
        lnkChanges.TabStop = true;
        lnkChanges.Text = "Neuerungen anzeigen";
        lnkChanges.LinkClicked += lnkChanges_LinkClicked;
        toolTip.SetToolTip(lnkChanges, "Liste der Neuerungen dieser Version öffnen");
        // 
        // progress
        // 
        progress.Location = new Point(20, 150);
        progress.Maximum = 1000;
        progress.Name = "progress";
        progress.Size = new Size(440, 18);
        progress.TabIndex = 7;
        progress.Visible = false;
        // 
        // lblProgress
        // 
        lblProgress.AutoEllipsis = true;
        lblProgress.Location = new Point(20, 172);
        lblProgress.Name = "lblProgress";
        lblProgress.Size = new Size(440, 18);
        lblProgress.TabIndex = 8;
        lblProgress.UseMnemonic = false;
        // 
        // btnSkip
        // 
        btnSkip.Location = new Point(20, 206);
        btnSkip.Name = "btnSkip";
        btnSkip.Size = new Size(180, 27);
        btnSkip.TabIndex = 11;
        btnSkip.Text = "Diese Version ü&berspringen";
        btnSkip.UseVisualStyleBackColor = true;
        btnSkip.Click += btnSkip_Click;
        toolTip.SetToolTip(btnSkip, "Diese Version nicht installieren und nicht mehr darauf hinweisen");
        // 
        // btnUpdate
        // 
        btnUpdate.Location = new Point(226, 206);
        btnUpdate.Name = "btnUpdate";
        btnUpdate.Size = new Size(140, 27);
        btnUpdate.TabIndex = 9;
        btnUpdate.Text = "&Jetzt aktualisieren";
        btnUpdate.UseVisualStyleBackColor = true;
        btnUpdate.Click += btnUpdate_Click;
        toolTip.SetToolTip(btnUpdate, "Neue Version herunterladen und installieren");
        // 
        // btnLater
        // 
        btnLater.Location = new Point(372, 206);
        btnLater.Name = "btnLater";
        btnLater.Size = new Size(88, 27);
        btnLater.TabIndex = 10;
        btnLater.Text = "&Später";
        btnLater.UseVisualStyleBackColor = true;
        btnLater.Click += btnLater_Click;
        toolTip.SetToolTip(btnLater, "Später erneut auf das Update hinweisen");
        // 
        // UpdateDialog
        // 
        AcceptButton = btnUpdate;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnLater;
        ClientSize = new Size(480, 250);
        Controls.Add(picLogo);
        Controls.Add(lblHeading);
        Controls.Add(lblInstalledCaption);
        Controls.Add(lblInstalled);
        Controls.Add(lblNewCaption);
        Controls.Add(lblNew);
        Controls.Add(lnkChanges);
        Controls.Add(progress);
        Controls.Add(lblProgress);
        Controls.Add(btnUpdate);
        Controls.Add(btnLater);
        Controls.Add(btnSkip);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "UpdateDialog";
        ShowInTaskbar = true;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Update für IxneVio";
        FormClosing += UpdateDialog_FormClosing;
        Load += UpdateDialog_Load;
        ((System.ComponentModel.ISupportInitialize) picLogo).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
