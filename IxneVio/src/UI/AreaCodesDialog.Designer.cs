namespace WelnoTix.MailClient.IxneVio.UI;

partial class AreaCodesDialog
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblHint;
    private System.Windows.Forms.TextBox txtAreaCodes;
    private System.Windows.Forms.Button btnDefault;
    private System.Windows.Forms.Button btnOk;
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

        this.lblHint = new System.Windows.Forms.Label();
        this.txtAreaCodes = new System.Windows.Forms.TextBox();
        this.btnDefault = new System.Windows.Forms.Button();
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();

        // lblHint
        this.lblHint.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
        this.lblHint.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
        this.lblHint.Location = new System.Drawing.Point(12, 10);
        this.lblHint.Name = "lblHint";
        this.lblHint.Size = new System.Drawing.Size(476, 78);
        this.lblHint.TabIndex = 0;
        this.lblHint.Text = "Eine Zuordnung je Zeile: links Postleitzahlen (einzeln, als Bereich „1010-1239“, mehrere mit Komma) oder Ortsnamen, rechts die Ortsvorwahl. Gilt für Nummern ohne Vorwahl in Quellen, bei denen „Spalten für PLZ/Ort“ angegeben sind. Postleitzahlen gehen vor Ortsnamen; # leitet einen Kommentar ein.";

        // txtAreaCodes – mehrzeilig, mit Bildlauf in beide Richtungen
        this.txtAreaCodes.AcceptsReturn = true;
        this.txtAreaCodes.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
        this.txtAreaCodes.Font = new System.Drawing.Font("Consolas", 9.75F);
        this.txtAreaCodes.Location = new System.Drawing.Point(12, 92);
        this.txtAreaCodes.Multiline = true;
        this.txtAreaCodes.Name = "txtAreaCodes";
        this.txtAreaCodes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.txtAreaCodes.Size = new System.Drawing.Size(476, 360);
        this.txtAreaCodes.TabIndex = 1;
        this.txtAreaCodes.WordWrap = false;
        this.toolTip.SetToolTip(this.txtAreaCodes, "Postleitzahlen oder Orte und die zugehörige Vorwahl – eine Zuordnung je Zeile");

        // btnDefault
        this.btnDefault.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
        this.btnDefault.Location = new System.Drawing.Point(12, 462);
        this.btnDefault.Name = "btnDefault";
        this.btnDefault.Size = new System.Drawing.Size(150, 27);
        this.btnDefault.TabIndex = 2;
        this.btnDefault.Text = "&Standardliste einsetzen";
        this.btnDefault.UseVisualStyleBackColor = true;
        this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
        this.toolTip.SetToolTip(this.btnDefault, "Liste durch die mitgelieferte Standardliste ersetzen");

        // btnOk
        this.btnOk.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.btnOk.Location = new System.Drawing.Point(304, 462);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(88, 27);
        this.btnOk.TabIndex = 3;
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        this.toolTip.SetToolTip(this.btnOk, "Eingaben übernehmen und Fenster schließen");

        // btnCancel
        this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(400, 462);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(88, 27);
        this.btnCancel.TabIndex = 4;
        this.btnCancel.Text = "Abbrechen";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");

        // AreaCodesDialog
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(500, 500);
        this.Controls.Add(this.lblHint);
        this.Controls.Add(this.txtAreaCodes);
        this.Controls.Add(this.btnDefault);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(420, 360);
        this.Name = "AreaCodesDialog";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Ortsvorwahlen nach PLZ/Ort";
        this.Load += new System.EventHandler(this.AreaCodesDialog_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
