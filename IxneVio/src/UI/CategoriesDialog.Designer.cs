namespace WelnoTix.MailClient.IxneVio.UI;

partial class CategoriesDialog
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    
    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    
    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.lblInfo = new System.Windows.Forms.Label();
            this.lstCategories = new System.Windows.Forms.ListBox();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnRename = new System.Windows.Forms.Button();
            this.btnColor = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.colorDialog = new System.Windows.Forms.ColorDialog();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(12, 10);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(388, 15);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "Kategorien für E-Mails, Termine, Kontakte, Aufgaben und Notizen:";
            // 
            // lstCategories
            // 
            this.lstCategories.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lstCategories.FormattingEnabled = true;
            this.lstCategories.IntegralHeight = false;
            this.lstCategories.ItemHeight = 24;
            this.lstCategories.Location = new System.Drawing.Point(12, 32);
            this.lstCategories.Name = "lstCategories";
            this.lstCategories.Size = new System.Drawing.Size(344, 292);
            this.lstCategories.TabIndex = 1;
            this.toolTip.SetToolTip(this.lstCategories, "Ihre Kategorien – Doppelklick benennt um, Entf löscht");
            this.lstCategories.DoubleClick += new System.EventHandler(this.lstCategories_DoubleClick);
            this.lstCategories.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lstCategories_DrawItem);
            this.lstCategories.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstCategories_KeyDown);
            this.lstCategories.SelectedIndexChanged += new System.EventHandler(this.lstCategories_SelectedIndexChanged);
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(368, 32);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(100, 27);
            this.btnNew.TabIndex = 2;
            this.btnNew.Text = "&Neu…";
            this.btnNew.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnNew, "Neue Kategorie anlegen");
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnRename
            // 
            this.btnRename.Location = new System.Drawing.Point(368, 65);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(100, 27);
            this.btnRename.TabIndex = 3;
            this.btnRename.Text = "&Umbenennen…";
            this.btnRename.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnRename, "Markierte Kategorie umbenennen");
            this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
            // 
            // btnColor
            // 
            this.btnColor.Location = new System.Drawing.Point(368, 98);
            this.btnColor.Name = "btnColor";
            this.btnColor.Size = new System.Drawing.Size(100, 27);
            this.btnColor.TabIndex = 4;
            this.btnColor.Text = "&Farbe…";
            this.btnColor.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnColor, "Farbe der markierten Kategorie ändern");
            this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(368, 131);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(100, 27);
            this.btnDelete.TabIndex = 5;
            this.btnDelete.Text = "&Löschen";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnDelete, "Markierte Kategorie löschen");
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(368, 172);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(100, 27);
            this.btnUp.TabIndex = 6;
            this.btnUp.Text = "Nach &oben";
            this.btnUp.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnUp, "Markierte Kategorie in der Liste nach oben schieben");
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(368, 205);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(100, 27);
            this.btnDown.TabIndex = 7;
            this.btnDown.Text = "Nach &unten";
            this.btnDown.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnDown, "Markierte Kategorie in der Liste nach unten schieben");
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(380, 335);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(88, 27);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Schließen";
            this.btnClose.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnClose, "Fenster schließen");
            // 
            // colorDialog
            // 
            this.colorDialog.AnyColor = true;
            this.colorDialog.FullOpen = true;
            // 
            // CategoriesDialog
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(480, 372);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lstCategories);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.btnColor);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CategoriesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Farbkategorien";
            this.Load += new System.EventHandler(this.CategoriesDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion

    private Label lblInfo;
    private ListBox lstCategories;
    private Button btnNew;
    private Button btnRename;
    private Button btnColor;
    private Button btnDelete;
    private Button btnUp;
    private Button btnDown;
    private Button btnClose;
    private ColorDialog colorDialog;
    private ToolTip toolTip;
}
