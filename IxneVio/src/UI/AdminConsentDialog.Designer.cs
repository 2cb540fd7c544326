namespace WelnoTix.MailClient.IxneVio.UI;

partial class AdminConsentDialog
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.TextBox txtInfo;
    private System.Windows.Forms.Button btnConsent;
    private System.Windows.Forms.Button btnCopyLink;
    private System.Windows.Forms.Button btnCopyText;
    private System.Windows.Forms.Button btnClose;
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

        this.lblTitle = new System.Windows.Forms.Label();
        this.txtInfo = new System.Windows.Forms.TextBox();
        this.btnConsent = new System.Windows.Forms.Button();
        this.btnCopyLink = new System.Windows.Forms.Button();
        this.btnCopyText = new System.Windows.Forms.Button();
        this.btnClose = new System.Windows.Forms.Button();
        this.SuspendLayout();

        // lblTitle
        this.lblTitle.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
        this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
        this.lblTitle.Location = new System.Drawing.Point(12, 12);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(616, 24);
        this.lblTitle.TabIndex = 0;
        this.lblTitle.Text = "Warum ist eine Freigabe durch Ihre IT nötig?";
        this.lblTitle.UseMnemonic = false;

        // txtInfo
        this.txtInfo.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
        this.txtInfo.BackColor = System.Drawing.SystemColors.Window;
        this.txtInfo.Location = new System.Drawing.Point(12, 44);
        this.txtInfo.Multiline = true;
        this.txtInfo.Name = "txtInfo";
        this.txtInfo.ReadOnly = true;
        this.txtInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.txtInfo.Size = new System.Drawing.Size(616, 400);
        this.txtInfo.TabIndex = 1;

        // btnConsent
        this.btnConsent.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
        this.btnConsent.Location = new System.Drawing.Point(12, 456);
        this.btnConsent.Name = "btnConsent";
        this.btnConsent.Size = new System.Drawing.Size(210, 27);
        this.btnConsent.TabIndex = 2;
        this.btnConsent.Text = "Als Administrator &freigeben…";
        this.btnConsent.UseVisualStyleBackColor = true;
        this.btnConsent.Click += new System.EventHandler(this.btnConsent_Click);
        this.toolTip.SetToolTip(this.btnConsent, "Als Administrator im Browser anmelden und die App freigeben");

        // btnCopyLink
        this.btnCopyLink.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
        this.btnCopyLink.Location = new System.Drawing.Point(228, 456);
        this.btnCopyLink.Name = "btnCopyLink";
        this.btnCopyLink.Size = new System.Drawing.Size(120, 27);
        this.btnCopyLink.TabIndex = 3;
        this.btnCopyLink.Text = "&Link kopieren";
        this.btnCopyLink.UseVisualStyleBackColor = true;
        this.btnCopyLink.Click += new System.EventHandler(this.btnCopyLink_Click);
        this.toolTip.SetToolTip(this.btnCopyLink, "Link für die Freigabe in die Zwischenablage kopieren");

        // btnCopyText
        this.btnCopyText.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
        this.btnCopyText.Location = new System.Drawing.Point(354, 456);
        this.btnCopyText.Name = "btnCopyText";
        this.btnCopyText.Size = new System.Drawing.Size(170, 27);
        this.btnCopyText.TabIndex = 4;
        this.btnCopyText.Text = "&Text für die IT kopieren";
        this.btnCopyText.UseVisualStyleBackColor = true;
        this.btnCopyText.Click += new System.EventHandler(this.btnCopyText_Click);
        this.toolTip.SetToolTip(this.btnCopyText, "Erklärung samt Link für Ihre IT in die Zwischenablage kopieren");

        // btnClose
        this.btnClose.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(540, 456);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(88, 27);
        this.btnClose.TabIndex = 5;
        this.btnClose.Text = "Schließen";
        this.btnClose.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnClose, "Fenster schließen");

        // AdminConsentDialog
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnClose;
        this.ClientSize = new System.Drawing.Size(640, 495);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.txtInfo);
        this.Controls.Add(this.btnConsent);
        this.Controls.Add(this.btnCopyLink);
        this.Controls.Add(this.btnCopyText);
        this.Controls.Add(this.btnClose);
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(560, 360);
        this.Name = "AdminConsentDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Microsoft 365 – Freigabe durch den Administrator";
        this.Load += new System.EventHandler(this.AdminConsentDialog_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
