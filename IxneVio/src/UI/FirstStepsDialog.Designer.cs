using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

partial class FirstStepsDialog
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label lblHeading;
    private System.Windows.Forms.Label lblText;
    private System.Windows.Forms.Button btnOpen;
    private System.Windows.Forms.CheckBox chkDontShow;
    private System.Windows.Forms.Button btnClose;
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
        lblText = new System.Windows.Forms.Label();
        btnOpen = new System.Windows.Forms.Button();
        chkDontShow = new System.Windows.Forms.CheckBox();
        btnClose = new System.Windows.Forms.Button();
        SuspendLayout();

        lblHeading.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
        lblHeading.Text = "Willkommen bei IxneVio";
        lblHeading.Location = new System.Drawing.Point(16, 14);
        lblHeading.Name = "lblHeading";
        lblHeading.Size = new System.Drawing.Size(448, 26);
        lblHeading.TabIndex = 0;

        lblText.Location = new System.Drawing.Point(16, 48);
        lblText.Name = "lblText";
        lblText.Size = new System.Drawing.Size(448, 112);
        lblText.TabIndex = 1;
        lblText.Text = "„Erste Schritte“ (First Steps) zeigt Schritt für Schritt, was Sie zu Beginn einrichten sollten: Konto und weitere Absenderadressen, Signaturen je Absender, die automatische Anrede, Vornamen und Titel sowie die Optionen dazu.\r\n\r\nSie finden das Dokument jederzeit unter Hilfe → Erste Schritte.";

        btnOpen.Location = new System.Drawing.Point(16, 168);
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new System.Drawing.Size(200, 30);
        btnOpen.TabIndex = 2;
        btnOpen.Text = "&Erste Schritte öffnen";
        btnOpen.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOpen, "Anleitung „Erste Schritte“ öffnen");
        btnOpen.Click += btnOpen_Click;

        chkDontShow.AutoSize = true;
        chkDontShow.Location = new System.Drawing.Point(16, 220);
        chkDontShow.Name = "chkDontShow";
        chkDontShow.Size = new System.Drawing.Size(141, 19);
        chkDontShow.TabIndex = 3;
        chkDontShow.Text = "&Nicht mehr anzeigen";
        chkDontShow.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkDontShow, "Dieses Fenster beim Start nicht mehr anzeigen");

        btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
        btnClose.Location = new System.Drawing.Point(376, 214);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(88, 27);
        btnClose.TabIndex = 4;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");

        AcceptButton = btnOpen;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new System.Drawing.Size(480, 256);
        Controls.Add(lblHeading);
        Controls.Add(lblText);
        Controls.Add(btnOpen);
        Controls.Add(chkDontShow);
        Controls.Add(btnClose);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FirstStepsDialog";
        ShowInTaskbar = true;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Erste Schritte";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
