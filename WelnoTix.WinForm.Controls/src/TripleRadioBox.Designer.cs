namespace WelnoTix.WinForm.Controls
{
    partial class TripleRadioBox
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;
        private System.Windows.Forms.GroupBox Frame;
		public System.Windows.Forms.RadioButton rbNo;
		public System.Windows.Forms.RadioButton rbYes;
		public System.Windows.Forms.RadioButton rbAll;

        /// <summary>
        /// User code...
        /// </summary>
        private void InitializeComponent()
        {
			this.Frame = new System.Windows.Forms.GroupBox();
			this.rbNo = new System.Windows.Forms.RadioButton();
			this.rbYes = new System.Windows.Forms.RadioButton();
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.Frame.SuspendLayout();
			this.SuspendLayout();
			// 
			// Frame
			// 
			this.Frame.Controls.Add(this.rbNo);
			this.Frame.Controls.Add(this.rbYes);
			this.Frame.Controls.Add(this.rbAll);
			this.Frame.Location = new System.Drawing.Point(0, 0);
			this.Frame.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Frame.Name = "Frame";
			this.Frame.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Frame.Size = new System.Drawing.Size(152, 44);
			this.Frame.TabIndex = 0;
			this.Frame.TabStop = false;
			this.Frame.Text = "tripleRadioBox";
			this.Frame.Enter += new System.EventHandler(this.Frame_Enter);
			// 
			// rbNo
			// 
			this.rbNo.AutoSize = true;
			this.rbNo.Location = new System.Drawing.Point(89, 21);
			this.rbNo.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.rbNo.Name = "rbNo";
			this.rbNo.Size = new System.Drawing.Size(48, 19);
			this.rbNo.TabIndex = 3;
			this.rbNo.Text = "nein";
			this.rbNo.UseVisualStyleBackColor = true;
			this.rbNo.CheckedChanged += new System.EventHandler(this.HandleStateChanged);
			this.rbNo.CheckedChanged += new System.EventHandler(this.HandleDecisionChanged);
			// 
			// rbYes
			// 
			this.rbYes.AutoSize = true;
			this.rbYes.Location = new System.Drawing.Point(50, 20);
			this.rbYes.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.rbYes.Name = "rbYes";
			this.rbYes.Size = new System.Drawing.Size(34, 19);
			this.rbYes.TabIndex = 2;
			this.rbYes.Text = "ja";
			this.rbYes.UseVisualStyleBackColor = true;
			this.rbYes.CheckedChanged += new System.EventHandler(this.HandleStateChanged);
			this.rbYes.CheckedChanged += new System.EventHandler(this.HandleDecisionChanged);
			// 
			// rbAll
			// 
			this.rbAll.AutoSize = true;
			this.rbAll.Checked = true;
			this.rbAll.Location = new System.Drawing.Point(4, 20);
			this.rbAll.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.rbAll.Name = "rbAll";
			this.rbAll.Size = new System.Drawing.Size(43, 19);
			this.rbAll.TabIndex = 1;
			this.rbAll.TabStop = true;
			this.rbAll.Text = "alle";
			this.rbAll.UseVisualStyleBackColor = true;
			this.rbAll.CheckedChanged += new System.EventHandler(this.HandleStateChanged);
			this.rbAll.CheckedChanged += new System.EventHandler(this.HandleDecisionChanged);
			// 
			// TripleRadioBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Frame);
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "TripleRadioBox";
			this.Size = new System.Drawing.Size(134, 52);
			this.Load += new System.EventHandler(this.TripleRadioBox_Load);
			this.Frame.ResumeLayout(false);
			this.Frame.PerformLayout();
			this.ResumeLayout(false);

        }
    }
}
