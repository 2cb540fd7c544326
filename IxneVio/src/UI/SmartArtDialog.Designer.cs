namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class SmartArtDialog
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblLayout;
        private ComboBox cmbLayout;
        private Label lblColor;
        private ComboBox cmbColor;
        private Label lblItems;
        private TextBox txtItems;
        private Label lblHint;
        private Button btnOK;
        private Button btnCancel;
        private ToolTip toolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Designer-generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new ToolTip(components);
            lblLayout = new Label();
            cmbLayout = new ComboBox();
            lblColor = new Label();
            cmbColor = new ComboBox();
            lblItems = new Label();
            txtItems = new TextBox();
            lblHint = new Label();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();

            lblLayout.AutoSize = true;
            lblLayout.Location = new Point(12, 15);
            lblLayout.Name = "lblLayout";
            lblLayout.Size = new Size(45, 15);
            lblLayout.TabIndex = 0;
            lblLayout.Text = "Layout:";

            cmbLayout.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLayout.Location = new Point(80, 12);
            cmbLayout.Name = "cmbLayout";
            cmbLayout.Size = new Size(180, 23);
            cmbLayout.TabIndex = 1;
            cmbLayout.SelectedIndexChanged += cmbLayout_SelectedIndexChanged;
            toolTip.SetToolTip(cmbLayout, "Anordnung der Einträge in der Grafik");

            lblColor.AutoSize = true;
            lblColor.Location = new Point(280, 15);
            lblColor.Name = "lblColor";
            lblColor.Size = new Size(40, 15);
            lblColor.TabIndex = 2;
            lblColor.Text = "Farbe:";

            cmbColor.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbColor.Location = new Point(330, 12);
            cmbColor.Name = "cmbColor";
            cmbColor.Size = new Size(120, 23);
            cmbColor.TabIndex = 3;
            toolTip.SetToolTip(cmbColor, "Farbe der Grafik");

            lblItems.AutoSize = true;
            lblItems.Location = new Point(12, 48);
            lblItems.Name = "lblItems";
            lblItems.Size = new Size(51, 15);
            lblItems.TabIndex = 4;
            lblItems.Text = "Einträge:";

            txtItems.AcceptsReturn = true;
            txtItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtItems.Location = new Point(12, 68);
            txtItems.Multiline = true;
            txtItems.Name = "txtItems";
            txtItems.ScrollBars = ScrollBars.Vertical;
            txtItems.Size = new Size(438, 160);
            txtItems.TabIndex = 5;
            toolTip.SetToolTip(txtItems, "Einträge der Grafik, einer je Zeile");

            lblHint.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            lblHint.ForeColor = SystemColors.GrayText;
            lblHint.Location = new Point(12, 236);
            lblHint.Name = "lblHint";
            lblHint.Size = new Size(438, 20);
            lblHint.TabIndex = 6;
            lblHint.Text = "Eine Zeile je Eintrag.";

            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(268, 266);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(88, 27);
            btnOK.TabIndex = 7;
            btnOK.Text = "Einfügen";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            toolTip.SetToolTip(btnOK, "Grafik in die Nachricht einfügen");

            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(362, 266);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(88, 27);
            btnCancel.TabIndex = 8;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas einzufügen");

            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(462, 305);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(lblHint);
            Controls.Add(txtItems);
            Controls.Add(lblItems);
            Controls.Add(cmbColor);
            Controls.Add(lblColor);
            Controls.Add(cmbLayout);
            Controls.Add(lblLayout);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(420, 300);
            Name = "SmartArtDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "SmartArt einfügen";
            Load += SmartArtDialog_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
