using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class DatePickerDialog
    {
        private IContainer? components;
        private MonthCalendar calendar = null!;
        private Button btnOk = null!;
        private Button btnCancel = null!;
        private ToolTip toolTip = null!;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            calendar = new MonthCalendar { Location = new Point(12, 12), MaxSelectionCount = 1, Name = "calendar", TabIndex = 0 };
            SuspendLayout();
            calendar.DateSelected += calendar_DateSelected;
            btnOk = new Button { Location = new Point(74, 196), Name = "btnOk", Size = new Size(88, 27), TabIndex = 1, Text = "OK", UseVisualStyleBackColor = true };
            btnOk.Click += btnOk_Click;
            btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(168, 196), Name = "btnCancel", Size = new Size(88, 27), TabIndex = 2, Text = "Abbrechen", UseVisualStyleBackColor = true };
            toolTip.SetToolTip(calendar, "Datum anklicken, um es zu übernehmen");
            toolTip.SetToolTip(btnOk, "Gewähltes Datum übernehmen");
            toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(268, 235);
            Controls.Add(calendar);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DatePickerDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Datum wählen";
            ResumeLayout(false);
        }
    }
}
