namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class DemoStartDialog
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblIntro;
        private System.Windows.Forms.GroupBox grpMode;
        private System.Windows.Forms.RadioButton rbAuto;
        private System.Windows.Forms.RadioButton rbStep;
        private System.Windows.Forms.GroupBox grpOptions;
        private System.Windows.Forms.CheckBox chkSpeak;
        private System.Windows.Forms.Label lblSpeed;
        private System.Windows.Forms.ComboBox cboSpeed;
        private System.Windows.Forms.Label lblChapter;
        private System.Windows.Forms.ComboBox cboChapter;
        private System.Windows.Forms.CheckBox chkLoop;
        private System.Windows.Forms.Button btnStart;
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
            components = new System.ComponentModel.Container();
            toolTip = new System.Windows.Forms.ToolTip(components);
            lblTitle = new System.Windows.Forms.Label();
            lblIntro = new System.Windows.Forms.Label();
            grpMode = new System.Windows.Forms.GroupBox();
            rbAuto = new System.Windows.Forms.RadioButton();
            rbStep = new System.Windows.Forms.RadioButton();
            grpOptions = new System.Windows.Forms.GroupBox();
            chkSpeak = new System.Windows.Forms.CheckBox();
            lblSpeed = new System.Windows.Forms.Label();
            cboSpeed = new System.Windows.Forms.ComboBox();
            lblChapter = new System.Windows.Forms.Label();
            cboChapter = new System.Windows.Forms.ComboBox();
            chkLoop = new System.Windows.Forms.CheckBox();
            btnStart = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            grpMode.SuspendLayout();
            grpOptions.SuspendLayout();
            SuspendLayout();
            //
            // lblTitle
            //
            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Segoe UI Semilight", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            lblTitle.Location = new System.Drawing.Point(12, 12);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(234, 30);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "IxneVio – Demo";
            //
            // lblIntro
            //
            lblIntro.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
            lblIntro.Location = new System.Drawing.Point(14, 50);
            lblIntro.Name = "lblIntro";
            lblIntro.Size = new System.Drawing.Size(456, 50);
            lblIntro.TabIndex = 1;
            lblIntro.Text = "Die Demo zeigt der Reihe nach die Funktionen von IxneVio mit Beispieldaten – mit Untertiteln. Es wird nichts gesendet und keine Verbindung zu einem Server aufgebaut.";
            //
            // grpMode
            //
            grpMode.Controls.Add(rbAuto);
            grpMode.Controls.Add(rbStep);
            grpMode.Location = new System.Drawing.Point(12, 106);
            grpMode.Name = "grpMode";
            grpMode.Size = new System.Drawing.Size(460, 82);
            grpMode.TabIndex = 2;
            grpMode.TabStop = false;
            grpMode.Text = "Ablauf";
            //
            // rbAuto
            //
            rbAuto.AutoSize = true;
            rbAuto.Checked = true;
            rbAuto.Location = new System.Drawing.Point(14, 24);
            rbAuto.Name = "rbAuto";
            rbAuto.Size = new System.Drawing.Size(329, 19);
            rbAuto.TabIndex = 0;
            rbAuto.TabStop = true;
            rbAuto.Text = "&Automatisch – läuft von selbst (Pause, Zurück und Weiter)";
            rbAuto.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(rbAuto, "Die Demo läuft von selbst, Sie können jederzeit anhalten");
            rbAuto.CheckedChanged += rbMode_CheckedChanged;
            //
            // rbStep
            //
            rbStep.AutoSize = true;
            rbStep.Location = new System.Drawing.Point(14, 50);
            rbStep.Name = "rbStep";
            rbStep.Size = new System.Drawing.Size(326, 19);
            rbStep.TabIndex = 1;
            rbStep.Text = "&Schritt für Schritt – jeder Schritt wartet auf „Weiter“";
            rbStep.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(rbStep, "Jeder Schritt wartet, bis Sie auf „Weiter“ klicken");
            rbStep.CheckedChanged += rbMode_CheckedChanged;
            //
            // grpOptions
            //
            grpOptions.Controls.Add(chkSpeak);
            grpOptions.Controls.Add(lblSpeed);
            grpOptions.Controls.Add(cboSpeed);
            grpOptions.Controls.Add(lblChapter);
            grpOptions.Controls.Add(cboChapter);
            grpOptions.Controls.Add(chkLoop);
            grpOptions.Location = new System.Drawing.Point(12, 196);
            grpOptions.Name = "grpOptions";
            grpOptions.Size = new System.Drawing.Size(460, 146);
            grpOptions.TabIndex = 3;
            grpOptions.TabStop = false;
            grpOptions.Text = "Optionen";
            //
            // chkSpeak
            //
            chkSpeak.AutoSize = true;
            chkSpeak.Location = new System.Drawing.Point(14, 24);
            chkSpeak.Name = "chkSpeak";
            chkSpeak.Size = new System.Drawing.Size(291, 19);
            chkSpeak.TabIndex = 0;
            chkSpeak.Text = "Untertitel &vorlesen (Windows-Sprachausgabe)";
            chkSpeak.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(chkSpeak, "Untertitel zusätzlich mit der Windows-Sprachausgabe vorlesen");
            //
            // lblSpeed
            //
            lblSpeed.AutoSize = true;
            lblSpeed.Location = new System.Drawing.Point(14, 55);
            lblSpeed.Name = "lblSpeed";
            lblSpeed.Size = new System.Drawing.Size(44, 15);
            lblSpeed.TabIndex = 1;
            lblSpeed.Text = "&Tempo:";
            //
            // cboSpeed
            //
            cboSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cboSpeed.FormattingEnabled = true;
            cboSpeed.Items.AddRange(new object[] { "Langsam", "Normal", "Schnell" });
            cboSpeed.Location = new System.Drawing.Point(120, 52);
            cboSpeed.Name = "cboSpeed";
            cboSpeed.Size = new System.Drawing.Size(140, 23);
            cboSpeed.TabIndex = 2;
            toolTip.SetToolTip(cboSpeed, "Wie schnell die Demo von Schritt zu Schritt geht");
            //
            // lblChapter
            //
            lblChapter.AutoSize = true;
            lblChapter.Location = new System.Drawing.Point(14, 85);
            lblChapter.Name = "lblChapter";
            lblChapter.Size = new System.Drawing.Size(84, 15);
            lblChapter.TabIndex = 3;
            lblChapter.Text = "&Beginnen bei:";
            //
            // cboChapter
            //
            cboChapter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cboChapter.FormattingEnabled = true;
            cboChapter.Location = new System.Drawing.Point(120, 82);
            cboChapter.Name = "cboChapter";
            cboChapter.Size = new System.Drawing.Size(320, 23);
            cboChapter.TabIndex = 4;
            toolTip.SetToolTip(cboChapter, "Kapitel, mit dem die Demo beginnt");
            //
            // chkLoop
            //
            chkLoop.AutoSize = true;
            chkLoop.Location = new System.Drawing.Point(14, 116);
            chkLoop.Name = "chkLoop";
            chkLoop.Size = new System.Drawing.Size(265, 19);
            chkLoop.TabIndex = 5;
            chkLoop.Text = "Am Ende von &vorne beginnen (Endlosschleife)";
            chkLoop.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(chkLoop, "Nach dem letzten Kapitel wieder von vorne beginnen");
            //
            // btnStart
            //
            btnStart.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnStart.Location = new System.Drawing.Point(222, 356);
            btnStart.Name = "btnStart";
            btnStart.Size = new System.Drawing.Size(110, 27);
            btnStart.TabIndex = 4;
            btnStart.Text = "Demo s&tarten";
            btnStart.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnStart, "Demo mit den gewählten Einstellungen starten");
            //
            // btnCancel
            //
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(338, 356);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(134, 27);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Selbst &ausprobieren";
            btnCancel.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnCancel, "Ohne Demo weiter und das Programm selbst ausprobieren");
            //
            // DemoStartDialog
            //
            AcceptButton = btnStart;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(484, 396);
            Controls.Add(lblTitle);
            Controls.Add(lblIntro);
            Controls.Add(grpMode);
            Controls.Add(grpOptions);
            Controls.Add(btnStart);
            Controls.Add(btnCancel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DemoStartDialog";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Demo";
            grpMode.ResumeLayout(false);
            grpMode.PerformLayout();
            grpOptions.ResumeLayout(false);
            grpOptions.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
