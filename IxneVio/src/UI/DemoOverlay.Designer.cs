namespace WelnoTix.MailClient.IxneVio.UI;

partial class DemoOverlay
{
    private System.ComponentModel.IContainer? components = null;
    private System.Windows.Forms.Label lblChapter;
    private System.Windows.Forms.Label lblProgress;
    private System.Windows.Forms.Label lblSubtitle;
    private System.Windows.Forms.Button btnBack;
    private System.Windows.Forms.Button btnPause;
    private System.Windows.Forms.Button btnNext;
    private System.Windows.Forms.Button btnStop;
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
        lblChapter = new System.Windows.Forms.Label();
        lblProgress = new System.Windows.Forms.Label();
        lblSubtitle = new System.Windows.Forms.Label();
        btnBack = new System.Windows.Forms.Button();
        btnPause = new System.Windows.Forms.Button();
        btnNext = new System.Windows.Forms.Button();
        btnStop = new System.Windows.Forms.Button();
        SuspendLayout();
        //
        // lblChapter
        //
        lblChapter.AutoSize = true;
        lblChapter.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold, GraphicsUnit.Point);
        lblChapter.ForeColor = Color.FromArgb(128, 222, 210);
        lblChapter.Location = new Point(16, 10);
        lblChapter.Name = "lblChapter";
        lblChapter.Size = new Size(52, 15);
        lblChapter.TabIndex = 0;
        lblChapter.Text = "Kapitel";
        lblChapter.UseMnemonic = false;
        //
        // lblProgress
        //
        lblProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        lblProgress.ForeColor = Color.FromArgb(170, 184, 186);
        lblProgress.Location = new Point(620, 10);
        lblProgress.Name = "lblProgress";
        lblProgress.Size = new Size(120, 15);
        lblProgress.TabIndex = 1;
        lblProgress.Text = "1 / 1";
        lblProgress.TextAlign = System.Drawing.ContentAlignment.TopRight;
        //
        // lblSubtitle
        //
        lblSubtitle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblSubtitle.Font = new Font("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Point);
        lblSubtitle.ForeColor = Color.White;
        lblSubtitle.Location = new Point(14, 30);
        lblSubtitle.Name = "lblSubtitle";
        lblSubtitle.Size = new Size(726, 82);
        lblSubtitle.TabIndex = 2;
        lblSubtitle.Text = "Untertitel";
        lblSubtitle.UseMnemonic = false;
        //
        // btnBack
        //
        btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnBack.FlatAppearance.BorderColor = Color.FromArgb(90, 104, 106);
        btnBack.FlatStyle = FlatStyle.Flat;
        btnBack.ForeColor = Color.White;
        btnBack.Location = new Point(752, 80);
        btnBack.Name = "btnBack";
        btnBack.Size = new Size(80, 32);
        btnBack.TabIndex = 3;
        btnBack.TabStop = false;
        btnBack.Text = "◀ Zurück";
        toolTip.SetToolTip(btnBack, "Zum vorherigen Schritt der Demo");
        btnBack.UseVisualStyleBackColor = false;
        btnBack.Click += btnBack_Click;
        //
        // btnPause
        //
        btnPause.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnPause.FlatAppearance.BorderColor = Color.FromArgb(90, 104, 106);
        btnPause.FlatStyle = FlatStyle.Flat;
        btnPause.ForeColor = Color.White;
        btnPause.Location = new Point(838, 80);
        btnPause.Name = "btnPause";
        btnPause.Size = new Size(80, 32);
        btnPause.TabIndex = 4;
        btnPause.TabStop = false;
        btnPause.Text = "❚❚ Pause";
        toolTip.SetToolTip(btnPause, "Demo anhalten oder fortsetzen");
        btnPause.UseVisualStyleBackColor = false;
        btnPause.Click += btnPause_Click;
        //
        // btnNext
        //
        btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnNext.BackColor = Color.FromArgb(0, 120, 110);
        btnNext.FlatAppearance.BorderColor = Color.FromArgb(0, 120, 110);
        btnNext.FlatStyle = FlatStyle.Flat;
        btnNext.ForeColor = Color.White;
        btnNext.Location = new Point(924, 80);
        btnNext.Name = "btnNext";
        btnNext.Size = new Size(90, 32);
        btnNext.TabIndex = 5;
        btnNext.TabStop = false;
        btnNext.Text = "Weiter ▶";
        toolTip.SetToolTip(btnNext, "Zum nächsten Schritt der Demo");
        btnNext.UseVisualStyleBackColor = false;
        btnNext.Click += btnNext_Click;
        //
        // btnStop
        //
        btnStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnStop.FlatAppearance.BorderColor = Color.FromArgb(90, 104, 106);
        btnStop.FlatStyle = FlatStyle.Flat;
        btnStop.ForeColor = Color.White;
        btnStop.Location = new Point(924, 8);
        btnStop.Name = "btnStop";
        btnStop.Size = new Size(90, 28);
        btnStop.TabIndex = 6;
        btnStop.TabStop = false;
        btnStop.Text = "Beenden ✕";
        toolTip.SetToolTip(btnStop, "Demo beenden und selbst ausprobieren");
        btnStop.UseVisualStyleBackColor = false;
        btnStop.Click += btnStop_Click;
        //
        // DemoOverlay
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.FromArgb(24, 30, 32);
        ClientSize = new Size(1028, 124);
        Controls.Add(lblChapter);
        Controls.Add(lblProgress);
        Controls.Add(lblSubtitle);
        Controls.Add(btnBack);
        Controls.Add(btnPause);
        Controls.Add(btnNext);
        Controls.Add(btnStop);
        ForeColor = Color.White;
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DemoOverlay";
        Opacity = 0.94D;
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        Text = "Demo";
        TopMost = true;
        ResumeLayout(false);
        PerformLayout();
    }
}
