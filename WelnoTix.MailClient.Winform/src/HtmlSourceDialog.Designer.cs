using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient;

partial class HtmlSourceDialog
{
    private IContainer? components;
    private TextBox txtHtml = null!;
    private Panel pnlButtons = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        txtHtml = new TextBox();
        pnlButtons = new Panel();
        btnOk = new Button();
        btnCancel = new Button();
        pnlButtons.SuspendLayout();
        SuspendLayout();
        //
        // txtHtml
        //
        txtHtml.Dock = DockStyle.Fill;
        txtHtml.Font = new Font("Consolas", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtHtml.Location = new Point(0, 0);
        txtHtml.Multiline = true;
        txtHtml.Name = "txtHtml";
        toolTip.SetToolTip(txtHtml, "HTML-Quelltext der Nachricht zum Bearbeiten");
        txtHtml.ScrollBars = ScrollBars.Both;
        txtHtml.Size = new Size(860, 516);
        txtHtml.TabIndex = 0;
        txtHtml.WordWrap = false;
        //
        // pnlButtons
        //
        pnlButtons.Controls.Add(btnOk);
        pnlButtons.Controls.Add(btnCancel);
        pnlButtons.Dock = DockStyle.Bottom;
        pnlButtons.Location = new Point(0, 516);
        pnlButtons.Name = "pnlButtons";
        pnlButtons.Size = new Size(860, 44);
        pnlButtons.TabIndex = 1;
        //
        // btnOk
        //
        btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(600, 8);
        btnOk.Name = "btnOk";
        toolTip.SetToolTip(btnOk, "Geänderten Quelltext in die Nachricht übernehmen");
        btnOk.Size = new Size(120, 28);
        btnOk.TabIndex = 0;
        btnOk.Text = "Übernehmen";
        btnOk.UseVisualStyleBackColor = true;
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(728, 8);
        btnCancel.Name = "btnCancel";
        toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas zu ändern");
        btnCancel.Size = new Size(120, 28);
        btnCancel.TabIndex = 1;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        //
        // HtmlSourceDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(860, 560);
        Controls.Add(txtHtml);
        Controls.Add(pnlButtons);
        MinimizeBox = false;
        Name = "HtmlSourceDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "HTML-Quelltext";
        pnlButtons.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
