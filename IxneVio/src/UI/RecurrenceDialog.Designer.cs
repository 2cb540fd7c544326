namespace WelnoTix.MailClient.IxneVio.UI;

partial class RecurrenceDialog
{
    private System.ComponentModel.IContainer components = null!;
    private GroupBox grpPattern = null!;
    private RadioButton rbDaily = null!;
    private RadioButton rbWeekly = null!;
    private RadioButton rbMonthly = null!;
    private RadioButton rbYearly = null!;
    private Label lblEvery = null!;
    private NumericUpDown nudInterval = null!;
    private Label lblUnit = null!;
    private Panel pnlWeekly = null!;
    private CheckBox chkMonday = null!;
    private CheckBox chkTuesday = null!;
    private CheckBox chkWednesday = null!;
    private CheckBox chkThursday = null!;
    private CheckBox chkFriday = null!;
    private CheckBox chkSaturday = null!;
    private CheckBox chkSunday = null!;
    private Panel pnlMonthly = null!;
    private Label lblMonthlyOn = null!;
    private NumericUpDown nudMonthDay = null!;
    private Label lblMonthlyDay2 = null!;
    private Panel pnlYearly = null!;
    private Label lblYearlyOn = null!;
    private NumericUpDown nudYearDay = null!;
    private ComboBox cboMonth = null!;
    private GroupBox grpRange = null!;
    private Label lblStart = null!;
    private Label lblStartValue = null!;
    private RadioButton rbNoEnd = null!;
    private RadioButton rbEndAfter = null!;
    private NumericUpDown nudCount = null!;
    private Label lblOccurrences = null!;
    private RadioButton rbEndBy = null!;
    private DateTimePicker dtpEndBy = null!;
    private Button btnRemove = null!;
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
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        grpPattern = new GroupBox();
        pnlYearly = new Panel();
        cboMonth = new ComboBox();
        nudYearDay = new NumericUpDown();
        lblYearlyOn = new Label();
        pnlMonthly = new Panel();
        lblMonthlyDay2 = new Label();
        nudMonthDay = new NumericUpDown();
        lblMonthlyOn = new Label();
        pnlWeekly = new Panel();
        chkSunday = new CheckBox();
        chkSaturday = new CheckBox();
        chkFriday = new CheckBox();
        chkThursday = new CheckBox();
        chkWednesday = new CheckBox();
        chkTuesday = new CheckBox();
        chkMonday = new CheckBox();
        lblUnit = new Label();
        nudInterval = new NumericUpDown();
        lblEvery = new Label();
        rbYearly = new RadioButton();
        rbMonthly = new RadioButton();
        rbWeekly = new RadioButton();
        rbDaily = new RadioButton();
        grpRange = new GroupBox();
        dtpEndBy = new DateTimePicker();
        rbEndBy = new RadioButton();
        lblOccurrences = new Label();
        nudCount = new NumericUpDown();
        rbEndAfter = new RadioButton();
        rbNoEnd = new RadioButton();
        lblStartValue = new Label();
        lblStart = new Label();
        btnRemove = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        grpPattern.SuspendLayout();
        pnlYearly.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudYearDay).BeginInit();
        pnlMonthly.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudMonthDay).BeginInit();
        pnlWeekly.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudInterval).BeginInit();
        grpRange.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)nudCount).BeginInit();
        SuspendLayout();
        // 
        // grpPattern
        // 
        grpPattern.Controls.Add(pnlYearly);
        grpPattern.Controls.Add(pnlMonthly);
        grpPattern.Controls.Add(pnlWeekly);
        grpPattern.Controls.Add(lblUnit);
        grpPattern.Controls.Add(nudInterval);
        grpPattern.Controls.Add(lblEvery);
        grpPattern.Controls.Add(rbYearly);
        grpPattern.Controls.Add(rbMonthly);
        grpPattern.Controls.Add(rbWeekly);
        grpPattern.Controls.Add(rbDaily);
        grpPattern.Location = new Point(12, 12);
        grpPattern.Name = "grpPattern";
        grpPattern.Size = new Size(456, 160);
        grpPattern.TabIndex = 0;
        grpPattern.TabStop = false;
        grpPattern.Text = "Wiederholungsmuster";
        // 
        // pnlYearly
        // 
        pnlYearly.Controls.Add(cboMonth);
        pnlYearly.Controls.Add(nudYearDay);
        pnlYearly.Controls.Add(lblYearlyOn);
        pnlYearly.Location = new Point(136, 60);
        pnlYearly.Name = "pnlYearly";
        pnlYearly.Size = new Size(308, 84);
        pnlYearly.TabIndex = 9;
        pnlYearly.Visible = false;
        // 
        // cboMonth
        // 
        cboMonth.DropDownStyle = ComboBoxStyle.DropDownList;
        cboMonth.FormattingEnabled = true;
        cboMonth.Location = new Point(96, 3);
        cboMonth.Name = "cboMonth";
        cboMonth.Size = new Size(140, 23);
        cboMonth.TabIndex = 2;
        toolTip.SetToolTip(cboMonth, "Monat, in dem sich der Termin wiederholt");
        // 
        // nudYearDay
        // 
        nudYearDay.Location = new Point(34, 3);
        nudYearDay.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
        nudYearDay.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        nudYearDay.Name = "nudYearDay";
        nudYearDay.Size = new Size(54, 23);
        nudYearDay.TabIndex = 1;
        nudYearDay.Value = new decimal(new int[] { 1, 0, 0, 0 });
        toolTip.SetToolTip(nudYearDay, "Tag im gewählten Monat");
        // 
        // lblYearlyOn
        // 
        lblYearlyOn.AutoSize = true;
        lblYearlyOn.Location = new Point(0, 6);
        lblYearlyOn.Name = "lblYearlyOn";
        lblYearlyOn.Size = new Size(23, 15);
        lblYearlyOn.TabIndex = 0;
        lblYearlyOn.Text = "am";
        // 
        // pnlMonthly
        // 
        pnlMonthly.Controls.Add(lblMonthlyDay2);
        pnlMonthly.Controls.Add(nudMonthDay);
        pnlMonthly.Controls.Add(lblMonthlyOn);
        pnlMonthly.Location = new Point(136, 60);
        pnlMonthly.Name = "pnlMonthly";
        pnlMonthly.Size = new Size(308, 84);
        pnlMonthly.TabIndex = 8;
        pnlMonthly.Visible = false;
        // 
        // lblMonthlyDay2
        // 
        lblMonthlyDay2.AutoSize = true;
        lblMonthlyDay2.Location = new Point(94, 6);
        lblMonthlyDay2.Name = "lblMonthlyDay2";
        lblMonthlyDay2.Size = new Size(88, 15);
        lblMonthlyDay2.TabIndex = 2;
        lblMonthlyDay2.Text = "Tag des Monats";
        // 
        // nudMonthDay
        // 
        nudMonthDay.Location = new Point(34, 3);
        nudMonthDay.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
        nudMonthDay.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        nudMonthDay.Name = "nudMonthDay";
        nudMonthDay.Size = new Size(54, 23);
        nudMonthDay.TabIndex = 1;
        nudMonthDay.Value = new decimal(new int[] { 1, 0, 0, 0 });
        toolTip.SetToolTip(nudMonthDay, "Tag des Monats, an dem sich der Termin wiederholt");
        // 
        // lblMonthlyOn
        // 
        lblMonthlyOn.AutoSize = true;
        lblMonthlyOn.Location = new Point(0, 6);
        lblMonthlyOn.Name = "lblMonthlyOn";
        lblMonthlyOn.Size = new Size(23, 15);
        lblMonthlyOn.TabIndex = 0;
        lblMonthlyOn.Text = "am";
        // 
        // pnlWeekly
        // 
        pnlWeekly.Controls.Add(chkSunday);
        pnlWeekly.Controls.Add(chkSaturday);
        pnlWeekly.Controls.Add(chkFriday);
        pnlWeekly.Controls.Add(chkThursday);
        pnlWeekly.Controls.Add(chkWednesday);
        pnlWeekly.Controls.Add(chkTuesday);
        pnlWeekly.Controls.Add(chkMonday);
        pnlWeekly.Location = new Point(136, 60);
        pnlWeekly.Name = "pnlWeekly";
        pnlWeekly.Size = new Size(308, 84);
        pnlWeekly.TabIndex = 7;
        // 
        // chkSunday
        // 
        chkSunday.AutoSize = true;
        chkSunday.Location = new Point(0, 56);
        chkSunday.Name = "chkSunday";
        chkSunday.Size = new Size(70, 19);
        chkSunday.TabIndex = 6;
        chkSunday.Text = "Sonntag";
        chkSunday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSunday, "Sonntags wiederholen");
        // 
        // chkSaturday
        // 
        chkSaturday.AutoSize = true;
        chkSaturday.Location = new Point(204, 28);
        chkSaturday.Name = "chkSaturday";
        chkSaturday.Size = new Size(71, 19);
        chkSaturday.TabIndex = 5;
        chkSaturday.Text = "Samstag";
        chkSaturday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkSaturday, "Samstags wiederholen");
        // 
        // chkFriday
        // 
        chkFriday.AutoSize = true;
        chkFriday.Location = new Point(102, 28);
        chkFriday.Name = "chkFriday";
        chkFriday.Size = new Size(62, 19);
        chkFriday.TabIndex = 4;
        chkFriday.Text = "Freitag";
        chkFriday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkFriday, "Freitags wiederholen");
        // 
        // chkThursday
        // 
        chkThursday.AutoSize = true;
        chkThursday.Location = new Point(0, 28);
        chkThursday.Name = "chkThursday";
        chkThursday.Size = new Size(84, 19);
        chkThursday.TabIndex = 3;
        chkThursday.Text = "Donnerstag";
        chkThursday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkThursday, "Donnerstags wiederholen");
        // 
        // chkWednesday
        // 
        chkWednesday.AutoSize = true;
        chkWednesday.Location = new Point(204, 0);
        chkWednesday.Name = "chkWednesday";
        chkWednesday.Size = new Size(74, 19);
        chkWednesday.TabIndex = 2;
        chkWednesday.Text = "Mittwoch";
        chkWednesday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkWednesday, "Mittwochs wiederholen");
        // 
        // chkTuesday
        // 
        chkTuesday.AutoSize = true;
        chkTuesday.Location = new Point(102, 0);
        chkTuesday.Name = "chkTuesday";
        chkTuesday.Size = new Size(70, 19);
        chkTuesday.TabIndex = 1;
        chkTuesday.Text = "Dienstag";
        chkTuesday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkTuesday, "Dienstags wiederholen");
        // 
        // chkMonday
        // 
        chkMonday.AutoSize = true;
        chkMonday.Location = new Point(0, 0);
        chkMonday.Name = "chkMonday";
        chkMonday.Size = new Size(68, 19);
        chkMonday.TabIndex = 0;
        chkMonday.Text = "Montag";
        chkMonday.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkMonday, "Montags wiederholen");
        // 
        // lblUnit
        // 
        lblUnit.AutoSize = true;
        lblUnit.Location = new Point(234, 29);
        lblUnit.Name = "lblUnit";
        lblUnit.Size = new Size(66, 15);
        lblUnit.TabIndex = 6;
        lblUnit.Text = "Woche(n) am:";
        // 
        // nudInterval
        // 
        nudInterval.Location = new Point(172, 26);
        nudInterval.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
        nudInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        nudInterval.Name = "nudInterval";
        nudInterval.Size = new Size(54, 23);
        nudInterval.TabIndex = 5;
        nudInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
        toolTip.SetToolTip(nudInterval, "Abstand zwischen den Wiederholungen");
        // 
        // lblEvery
        // 
        lblEvery.AutoSize = true;
        lblEvery.Location = new Point(136, 29);
        lblEvery.Name = "lblEvery";
        lblEvery.Size = new Size(28, 15);
        lblEvery.TabIndex = 4;
        lblEvery.Text = "Alle";
        // 
        // rbYearly
        // 
        rbYearly.AutoSize = true;
        rbYearly.Location = new Point(16, 106);
        rbYearly.Name = "rbYearly";
        rbYearly.Size = new Size(65, 19);
        rbYearly.TabIndex = 3;
        rbYearly.Text = "Jährlich";
        rbYearly.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbYearly, "Termin wiederholt sich einmal im Jahr");
        rbYearly.CheckedChanged += rbPattern_CheckedChanged;
        // 
        // rbMonthly
        // 
        rbMonthly.AutoSize = true;
        rbMonthly.Location = new Point(16, 80);
        rbMonthly.Name = "rbMonthly";
        rbMonthly.Size = new Size(76, 19);
        rbMonthly.TabIndex = 2;
        rbMonthly.Text = "Monatlich";
        rbMonthly.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbMonthly, "Termin wiederholt sich an einem Tag im Monat");
        rbMonthly.CheckedChanged += rbPattern_CheckedChanged;
        // 
        // rbWeekly
        // 
        rbWeekly.AutoSize = true;
        rbWeekly.Checked = true;
        rbWeekly.Location = new Point(16, 54);
        rbWeekly.Name = "rbWeekly";
        rbWeekly.Size = new Size(90, 19);
        rbWeekly.TabIndex = 1;
        rbWeekly.TabStop = true;
        rbWeekly.Text = "Wöchentlich";
        rbWeekly.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbWeekly, "Termin wiederholt sich an bestimmten Wochentagen");
        rbWeekly.CheckedChanged += rbPattern_CheckedChanged;
        // 
        // rbDaily
        // 
        rbDaily.AutoSize = true;
        rbDaily.Location = new Point(16, 28);
        rbDaily.Name = "rbDaily";
        rbDaily.Size = new Size(60, 19);
        rbDaily.TabIndex = 0;
        rbDaily.Text = "Täglich";
        rbDaily.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbDaily, "Termin wiederholt sich alle paar Tage");
        rbDaily.CheckedChanged += rbPattern_CheckedChanged;
        // 
        // grpRange
        // 
        grpRange.Controls.Add(dtpEndBy);
        grpRange.Controls.Add(rbEndBy);
        grpRange.Controls.Add(lblOccurrences);
        grpRange.Controls.Add(nudCount);
        grpRange.Controls.Add(rbEndAfter);
        grpRange.Controls.Add(rbNoEnd);
        grpRange.Controls.Add(lblStartValue);
        grpRange.Controls.Add(lblStart);
        grpRange.Location = new Point(12, 180);
        grpRange.Name = "grpRange";
        grpRange.Size = new Size(456, 116);
        grpRange.TabIndex = 1;
        grpRange.TabStop = false;
        grpRange.Text = "Seriendauer";
        // 
        // dtpEndBy
        // 
        dtpEndBy.Format = DateTimePickerFormat.Short;
        dtpEndBy.Location = new Point(330, 80);
        dtpEndBy.Name = "dtpEndBy";
        dtpEndBy.Size = new Size(110, 23);
        dtpEndBy.TabIndex = 7;
        toolTip.SetToolTip(dtpEndBy, "Datum des letzten Termins der Serie");
        dtpEndBy.ValueChanged += dtpEndBy_ValueChanged;
        // 
        // rbEndBy
        // 
        rbEndBy.AutoSize = true;
        rbEndBy.Location = new Point(222, 82);
        rbEndBy.Name = "rbEndBy";
        rbEndBy.Size = new Size(74, 19);
        rbEndBy.TabIndex = 6;
        rbEndBy.Text = "Endet am:";
        rbEndBy.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbEndBy, "Serie an einem bestimmten Datum beenden");
        // 
        // lblOccurrences
        // 
        lblOccurrences.AutoSize = true;
        lblOccurrences.Location = new Point(392, 55);
        lblOccurrences.Name = "lblOccurrences";
        lblOccurrences.Size = new Size(52, 15);
        lblOccurrences.TabIndex = 5;
        lblOccurrences.Text = "Terminen";
        // 
        // nudCount
        // 
        nudCount.Location = new Point(330, 52);
        nudCount.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
        nudCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        nudCount.Name = "nudCount";
        nudCount.Size = new Size(56, 23);
        nudCount.TabIndex = 4;
        nudCount.Value = new decimal(new int[] { 10, 0, 0, 0 });
        toolTip.SetToolTip(nudCount, "Anzahl der Termine der Serie");
        nudCount.ValueChanged += nudCount_ValueChanged;
        // 
        // rbEndAfter
        // 
        rbEndAfter.AutoSize = true;
        rbEndAfter.Location = new Point(222, 54);
        rbEndAfter.Name = "rbEndAfter";
        rbEndAfter.Size = new Size(87, 19);
        rbEndAfter.TabIndex = 3;
        rbEndAfter.Text = "Endet nach:";
        rbEndAfter.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbEndAfter, "Serie nach einer festen Anzahl von Terminen beenden");
        // 
        // rbNoEnd
        // 
        rbNoEnd.AutoSize = true;
        rbNoEnd.Checked = true;
        rbNoEnd.Location = new Point(222, 26);
        rbNoEnd.Name = "rbNoEnd";
        rbNoEnd.Size = new Size(98, 19);
        rbNoEnd.TabIndex = 2;
        rbNoEnd.TabStop = true;
        rbNoEnd.Text = "Kein Enddatum";
        rbNoEnd.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rbNoEnd, "Serie ohne Ende wiederholen");
        // 
        // lblStartValue
        // 
        lblStartValue.AutoSize = true;
        lblStartValue.Location = new Point(16, 50);
        lblStartValue.Name = "lblStartValue";
        lblStartValue.Size = new Size(62, 15);
        lblStartValue.TabIndex = 1;
        lblStartValue.Text = "01.01.2026";
        // 
        // lblStart
        // 
        lblStart.AutoSize = true;
        lblStart.ForeColor = Color.FromArgb(104, 112, 114);
        lblStart.Location = new Point(16, 28);
        lblStart.Name = "lblStart";
        lblStart.Size = new Size(44, 15);
        lblStart.TabIndex = 0;
        lblStart.Text = "Beginn:";
        // 
        // btnRemove
        // 
        btnRemove.Location = new Point(12, 308);
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new Size(170, 27);
        btnRemove.TabIndex = 2;
        btnRemove.Text = "Wiederholung entfernen";
        btnRemove.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnRemove, "Wiederholung entfernen – der Termin findet nur einmal statt");
        btnRemove.Click += btnRemove_Click;
        // 
        // btnOk
        // 
        btnOk.Location = new Point(302, 308);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(80, 27);
        btnOk.TabIndex = 3;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOk, "Eingaben übernehmen und Fenster schließen");
        btnOk.Click += btnOk_Click;
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(388, 308);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(80, 27);
        btnCancel.TabIndex = 4;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");
        // 
        // RecurrenceDialog
        // 
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        CancelButton = btnCancel;
        ClientSize = new Size(480, 347);
        Controls.Add(btnCancel);
        Controls.Add(btnOk);
        Controls.Add(btnRemove);
        Controls.Add(grpRange);
        Controls.Add(grpPattern);
        Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RecurrenceDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Wiederholung";
        Load += RecurrenceDialog_Load;
        grpPattern.ResumeLayout(false);
        grpPattern.PerformLayout();
        pnlYearly.ResumeLayout(false);
        pnlYearly.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)nudYearDay).EndInit();
        pnlMonthly.ResumeLayout(false);
        pnlMonthly.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)nudMonthDay).EndInit();
        pnlWeekly.ResumeLayout(false);
        pnlWeekly.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)nudInterval).EndInit();
        grpRange.ResumeLayout(false);
        grpRange.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)nudCount).EndInit();
        ResumeLayout(false);
    }
}
