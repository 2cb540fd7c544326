namespace WelnoTix.WinForm.Controls
{
    partial class CombinedListView
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CombinedListView));
            this.lbItems = new System.Windows.Forms.ListBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            this.cmbSelect = new BoundComboBox();
            this.btnClear = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbItems
            // 
            this.lbItems.FormattingEnabled = true;
            this.lbItems.ItemHeight = 15;
            this.lbItems.Location = new System.Drawing.Point(15, 65);
            this.lbItems.Name = "lbItems";
            this.lbItems.Size = new System.Drawing.Size(326, 289);
            this.lbItems.TabIndex = 1;
            this.lbItems.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp);
            // 
            // btnAdd
            // 
            this.btnAdd.BackgroundImage = Properties.Resources.ic_fluent_add_16_filled;
            this.btnAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnAdd.Location = new System.Drawing.Point(255, 35);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(20, 20);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.BackgroundImage = Properties.Resources.ic_fluent_subtract_16_filled;
            this.btnRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnRemove.Location = new System.Drawing.Point(277, 35);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(20, 20);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnNew
            // 
            this.btnNew.BackgroundImage = Properties.Resources.ic_fluent_note_add_20_regular;
            this.btnNew.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnNew.Location = new System.Drawing.Point(299, 35);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(20, 20);
            this.btnNew.TabIndex = 4;
            this.btnNew.UseVisualStyleBackColor = true;
            // 
            // btnDelete
            // 
            this.btnDelete.BackgroundImage = Properties.Resources.ic_fluent_delete_24_regular;
            this.btnDelete.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnDelete.Location = new System.Drawing.Point(321, 35);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(20, 20);
            this.btnDelete.TabIndex = 5;
            this.btnDelete.UseVisualStyleBackColor = true;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(14, 12);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(0, 15);
            this.lblTitle.TabIndex = 6;
            // 
            // cmbSelect
            // 
            this.cmbSelect.AddEmptyItem = false;
            this.cmbSelect.AllListItems = (System.Collections.Generic.List<string>)resources.GetObject("cmbSelect.AllListItems");
            this.cmbSelect.ComparisonGroup = "";
            this.cmbSelect.CurrentValue = "";
            this.cmbSelect.DictionarySource = "";
            this.cmbSelect.DifferingColor = System.Drawing.Color.Salmon;
            this.cmbSelect.EnumNumericValue = -1;
            this.cmbSelect.EnumSource = null;
            this.cmbSelect.EnumType = null;
            this.cmbSelect.EnumValue = null;
            this.cmbSelect.EqualColor = System.Drawing.Color.White;
            this.cmbSelect.FormattingEnabled = true;
            this.cmbSelect.HideId = false;
            this.cmbSelect.Ids = (System.Collections.Generic.List<string>)resources.GetObject("cmbSelect.Ids");
            this.cmbSelect.IsFromDictionary = false;
            this.cmbSelect.ListItems = (System.Collections.Generic.List<string>)resources.GetObject("cmbSelect.ListItems");
            this.cmbSelect.ListSource = "";
            this.cmbSelect.Location = new System.Drawing.Point(17, 35);
            this.cmbSelect.Name = "cmbSelect";
            this.cmbSelect.ObjectName = "";
            this.cmbSelect.OnSelect = null;
            this.cmbSelect.PropertyName = "";
            this.cmbSelect.Size = new System.Drawing.Size(210, 23);
            this.cmbSelect.TabIndex = 7;
            this.cmbSelect.UpdateOnChange = true;
            this.cmbSelect.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp);
            // 
            // btnClear
            // 
            this.btnClear.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnClear.Location = new System.Drawing.Point(233, 35);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(20, 20);
            this.btnClear.TabIndex = 8;
            this.btnClear.Text = "X";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.button1_Click);
            // 
            // CombinedListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.cmbSelect);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lbItems);
            this.Name = "CombinedListView";
            this.Size = new System.Drawing.Size(376, 390);
            this.Load += new System.EventHandler(this.CombinedListView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox lbItems;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Label lblTitle;
        private BoundComboBox cmbSelect;
        private System.Windows.Forms.Button btnClear;
    }
}
