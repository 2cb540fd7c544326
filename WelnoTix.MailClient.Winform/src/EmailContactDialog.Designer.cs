using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient
{
  partial class EmailContactDialog
  {
    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      toolTip = new ToolTip(components);
      lblEmail = new Label();
      txtEmail = new TextBox();
      lblName = new Label();
      txtName = new TextBox();
      btnOk = new Button();
      btnCancel = new Button();
      SuspendLayout();
      // 
      // lblEmail
      // 
      lblEmail.AutoSize = true;
      lblEmail.Location = new Point(12, 15);
      lblEmail.Name = "lblEmail";
      lblEmail.Size = new Size(44, 15);
      lblEmail.TabIndex = 0;
      lblEmail.Text = "E-Mail:";
      // 
      // txtEmail
      // 
      txtEmail.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      txtEmail.Location = new Point(80, 12);
      txtEmail.Name = "txtEmail";
      toolTip.SetToolTip(txtEmail, "E-Mail-Adresse des Kontakts");
      txtEmail.Size = new Size(392, 23);
      txtEmail.TabIndex = 1;
      // 
      // lblName
      // 
      lblName.AutoSize = true;
      lblName.Location = new Point(12, 44);
      lblName.Name = "lblName";
      lblName.Size = new Size(42, 15);
      lblName.TabIndex = 2;
      lblName.Text = "Name:";
      // 
      // txtName
      // 
      txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      txtName.Location = new Point(80, 41);
      txtName.Name = "txtName";
      toolTip.SetToolTip(txtName, "Anzeigename des Kontakts");
      txtName.Size = new Size(392, 23);
      txtName.TabIndex = 3;
      // 
      // btnOk
      // 
      btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      btnOk.Location = new Point(316, 80);
      btnOk.Name = "btnOk";
      toolTip.SetToolTip(btnOk, "Angaben übernehmen");
      btnOk.Size = new Size(75, 29);
      btnOk.TabIndex = 4;
      btnOk.Text = "OK";
      btnOk.UseVisualStyleBackColor = true;
      // 
      // btnCancel
      // 
      btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      btnCancel.DialogResult = DialogResult.Cancel;
      btnCancel.Location = new Point(397, 80);
      btnCancel.Name = "btnCancel";
      toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas zu ändern");
      btnCancel.Size = new Size(75, 29);
      btnCancel.TabIndex = 5;
      btnCancel.Text = "Abbrechen";
      btnCancel.UseVisualStyleBackColor = true;
      // 
      // EmailContactDialog
      // 
      AcceptButton = btnOk;
      AutoScaleDimensions = new SizeF(7F, 15F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = btnCancel;
      ClientSize = new Size(484, 121);
      Controls.Add(btnCancel);
      Controls.Add(btnOk);
      Controls.Add(txtName);
      Controls.Add(lblName);
      Controls.Add(txtEmail);
      Controls.Add(lblEmail);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "EmailContactDialog";
      StartPosition = FormStartPosition.CenterParent;
      Text = "E-Mail Kontakt hinzufügen";
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion

    private Label lblEmail;
    private TextBox txtEmail;
    private Label lblName;
    private TextBox txtName;
    private Button btnOk;
    private Button btnCancel;
    private ToolTip toolTip;
  }
}
