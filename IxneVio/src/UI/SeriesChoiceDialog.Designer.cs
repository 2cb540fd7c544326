using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    public partial class SeriesChoiceDialog
    {
        private System.ComponentModel.IContainer components;
        private Label lblQuestion;
        private RadioButton rbOccurrence;
        private RadioButton rbSeries;
        private Button btnOk;
        private Button btnCancel;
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
            lblQuestion = new Label();
            rbOccurrence = new RadioButton();
            rbSeries = new RadioButton();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblQuestion
            // 
            lblQuestion.Location = new Point(14, 12);
            lblQuestion.Name = "lblQuestion";
            lblQuestion.Size = new Size(348, 44);
            lblQuestion.TabIndex = 0;
            lblQuestion.Text = "Dies ist ein Serientermin. Was möchten Sie bearbeiten?";
            // 
            // rbOccurrence
            // 
            rbOccurrence.AutoSize = true;
            rbOccurrence.Checked = true;
            rbOccurrence.Location = new Point(28, 62);
            rbOccurrence.Name = "rbOccurrence";
            rbOccurrence.Size = new Size(152, 19);
            rbOccurrence.TabIndex = 1;
            rbOccurrence.TabStop = true;
            rbOccurrence.Text = "Nur dieses Vorkommen";
            rbOccurrence.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(rbOccurrence, "Nur diesen einen Termin der Serie bearbeiten");
            // 
            // rbSeries
            // 
            rbSeries.AutoSize = true;
            rbSeries.Location = new Point(28, 88);
            rbSeries.Name = "rbSeries";
            rbSeries.Size = new Size(107, 19);
            rbSeries.TabIndex = 2;
            rbSeries.Text = "Die ganze Serie";
            rbSeries.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(rbSeries, "Alle Termine der Serie bearbeiten");
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(196, 124);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(80, 27);
            btnOk.TabIndex = 3;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnOk, "Mit der gewählten Auswahl fortfahren");
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(282, 124);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(80, 27);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnCancel, "Abbrechen, nichts bearbeiten");
            // 
            // SeriesChoiceDialog
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = btnCancel;
            ClientSize = new Size(376, 164);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(rbSeries);
            Controls.Add(rbOccurrence);
            Controls.Add(lblQuestion);
            Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SeriesChoiceDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Serientermin";
            Load += new System.EventHandler(SeriesChoiceDialog_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
