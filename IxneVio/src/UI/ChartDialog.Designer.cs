using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    partial class ChartDialog
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblKind;
        private System.Windows.Forms.ComboBox cmbKind;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.CheckBox chkValues;
        private System.Windows.Forms.CheckBox chkLegend;
        private System.Windows.Forms.Label lblData;
        private System.Windows.Forms.TextBox txtData;
        private System.Windows.Forms.Label lblHint;
        private System.Windows.Forms.PictureBox picPreview;
        private System.Windows.Forms.Button btnOK;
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
            toolTip = new ToolTip(components);
            lblKind = new Label();
            cmbKind = new ComboBox();
            lblTitle = new Label();
            txtTitle = new TextBox();
            chkValues = new CheckBox();
            chkLegend = new CheckBox();
            lblData = new Label();
            txtData = new TextBox();
            lblHint = new Label();
            picPreview = new PictureBox();
            btnOK = new Button();
            btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)picPreview).BeginInit();
            SuspendLayout();

            // lblKind
            lblKind.AutoSize = true;
            lblKind.Location = new Point(12, 15);
            lblKind.Name = "lblKind";
            lblKind.Size = new Size(30, 15);
            lblKind.TabIndex = 0;
            lblKind.Text = "Typ:";

            // cmbKind
            cmbKind.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbKind.Location = new Point(80, 12);
            cmbKind.Name = "cmbKind";
            cmbKind.Size = new Size(240, 23);
            cmbKind.TabIndex = 1;
            toolTip.SetToolTip(cmbKind, "Art des Diagramms");
            cmbKind.SelectedIndexChanged += input_Changed;

            // lblTitle
            lblTitle.AutoSize = true;
            lblTitle.Location = new Point(12, 46);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(34, 15);
            lblTitle.TabIndex = 2;
            lblTitle.Text = "Titel:";

            // txtTitle
            txtTitle.Location = new Point(80, 43);
            txtTitle.Name = "txtTitle";
            txtTitle.Size = new Size(240, 23);
            txtTitle.TabIndex = 3;
            toolTip.SetToolTip(txtTitle, "Überschrift über dem Diagramm");
            txtTitle.TextChanged += input_Changed;

            // chkValues
            chkValues.AutoSize = true;
            chkValues.Location = new Point(80, 74);
            chkValues.Name = "chkValues";
            chkValues.Size = new Size(115, 19);
            chkValues.TabIndex = 4;
            chkValues.Text = "Werte anzeigen";
            chkValues.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(chkValues, "Zahlenwerte im Diagramm anzeigen");
            chkValues.CheckedChanged += input_Changed;

            // chkLegend
            chkLegend.AutoSize = true;
            chkLegend.Checked = true;
            chkLegend.CheckState = CheckState.Checked;
            chkLegend.Location = new Point(210, 74);
            chkLegend.Name = "chkLegend";
            chkLegend.Size = new Size(66, 19);
            chkLegend.TabIndex = 5;
            chkLegend.Text = "Legende";
            chkLegend.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(chkLegend, "Legende mit den Datenreihen anzeigen");
            chkLegend.CheckedChanged += input_Changed;

            // lblData
            lblData.AutoSize = true;
            lblData.Location = new Point(12, 106);
            lblData.Name = "lblData";
            lblData.Size = new Size(40, 15);
            lblData.TabIndex = 6;
            lblData.Text = "Daten:";

            // txtData
            txtData.AcceptsReturn = true;
            txtData.AcceptsTab = true;
            txtData.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom;
            txtData.Font = new Font("Consolas", 9.5F);
            txtData.Location = new Point(12, 126);
            txtData.Multiline = true;
            txtData.Name = "txtData";
            txtData.ScrollBars = ScrollBars.Both;
            txtData.Size = new Size(308, 244);
            txtData.TabIndex = 7;
            txtData.WordWrap = false;
            toolTip.SetToolTip(txtData, "Daten mit Strichpunkt getrennt – erste Zeile Spaltenköpfe, darunter je Zeile Beschriftung und Werte");
            txtData.TextChanged += input_Changed;

            // lblHint
            lblHint.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            lblHint.ForeColor = SystemColors.GrayText;
            lblHint.Location = new Point(12, 376);
            lblHint.Name = "lblHint";
            lblHint.Size = new Size(308, 48);
            lblHint.TabIndex = 8;
            lblHint.Text = "Erste Zeile: Namen der Reihen. Danach je Zeile: Kategorie, Wert (getrennt durch Semikolon oder Tabulator – aus Excel einfügen geht auch).";

            // picPreview
            picPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            picPreview.BackColor = Color.White;
            picPreview.BorderStyle = BorderStyle.FixedSingle;
            picPreview.Location = new Point(336, 12);
            picPreview.Name = "picPreview";
            picPreview.Size = new Size(452, 358);
            picPreview.SizeMode = PictureBoxSizeMode.Zoom;
            picPreview.TabIndex = 9;
            picPreview.TabStop = false;
            toolTip.SetToolTip(picPreview, "Vorschau des Diagramms");

            // btnOK
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(606, 397);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(88, 27);
            btnOK.TabIndex = 10;
            btnOK.Text = "Einfügen";
            btnOK.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnOK, "Diagramm als Bild in den Text einfügen");
            btnOK.Click += btnOK_Click;

            // btnCancel
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(700, 397);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(88, 27);
            btnCancel.TabIndex = 11;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne etwas einzufügen");

            // ChartDialog
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 436);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(picPreview);
            Controls.Add(lblHint);
            Controls.Add(txtData);
            Controls.Add(lblData);
            Controls.Add(chkLegend);
            Controls.Add(chkValues);
            Controls.Add(txtTitle);
            Controls.Add(lblTitle);
            Controls.Add(cmbKind);
            Controls.Add(lblKind);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(640, 400);
            Name = "ChartDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Diagramm einfügen";
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Load += ChartDialog_Load;
            ((System.ComponentModel.ISupportInitialize)picPreview).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
