namespace WelnoTix.MailClient.IxneVio.UI;

partial class OutlookItemDialog
{
    private System.ComponentModel.IContainer? components = null;
    private Label lblSearch = null!;
    private TextBox txtSearch = null!;
    private ListView listItems = null!;
    private ColumnHeader colItemName = null!;
    private ColumnHeader colItemDetail = null!;
    private ColumnHeader colItemFolder = null!;
    private Label lblInsertAs = null!;
    private RadioButton rdoAttachment = null!;
    private RadioButton rdoText = null!;
    private Button btnOK = null!;
    private Button btnCancel = null!;
    private System.Windows.Forms.Timer tmrSearch = null!;
    private ToolTip toolTip = null!;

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
        lblSearch = new Label();
        txtSearch = new TextBox();
        listItems = new ListView();
        colItemName = new ColumnHeader();
        colItemDetail = new ColumnHeader();
        colItemFolder = new ColumnHeader();
        lblInsertAs = new Label();
        rdoAttachment = new RadioButton();
        rdoText = new RadioButton();
        btnOK = new Button();
        btnCancel = new Button();
        tmrSearch = new System.Windows.Forms.Timer(components);
        SuspendLayout();
        // 
        // lblSearch
        // 
        lblSearch.AutoSize = true;
        lblSearch.Location = new Point(12, 15);
        lblSearch.Name = "lblSearch";
        lblSearch.Size = new Size(46, 15);
        lblSearch.TabIndex = 0;
        lblSearch.Text = "Suchen:";
        // 
        // txtSearch
        // 
        txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        txtSearch.Location = new Point(70, 12);
        txtSearch.Name = "txtSearch";
        txtSearch.Size = new Size(578, 23);
        txtSearch.TabIndex = 1;
        txtSearch.TextChanged += txtSearch_TextChanged;
        toolTip.SetToolTip(txtSearch, "Liste nach Betreff oder Namen filtern");
        // 
        // listItems
        // 
        listItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        listItems.Columns.AddRange(new ColumnHeader[] { colItemName, colItemDetail, colItemFolder });
        listItems.FullRowSelect = true;
        listItems.HideSelection = false;
        listItems.Location = new Point(12, 44);
        listItems.MultiSelect = false;
        listItems.Name = "listItems";
        listItems.Size = new Size(636, 312);
        listItems.TabIndex = 2;
        listItems.UseCompatibleStateImageBehavior = false;
        listItems.View = View.Details;
        listItems.ItemActivate += listItems_ItemActivate;
        listItems.SelectedIndexChanged += listItems_SelectedIndexChanged;
        toolTip.SetToolTip(listItems, "Element wählen – Doppelklick fügt es ein");
        // 
        // colItemName
        // 
        colItemName.Text = "Name";
        colItemName.Width = 260;
        // 
        // colItemDetail
        // 
        colItemDetail.Text = "Details";
        colItemDetail.Width = 250;
        // 
        // colItemFolder
        // 
        colItemFolder.Text = "Ordner";
        colItemFolder.Width = 110;
        // 
        // lblInsertAs
        // 
        lblInsertAs.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        lblInsertAs.AutoSize = true;
        lblInsertAs.Location = new Point(12, 376);
        lblInsertAs.Name = "lblInsertAs";
        lblInsertAs.Size = new Size(70, 15);
        lblInsertAs.TabIndex = 3;
        lblInsertAs.Text = "Einfügen als:";
        // 
        // rdoAttachment
        // 
        rdoAttachment.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        rdoAttachment.AutoSize = true;
        rdoAttachment.Checked = true;
        rdoAttachment.Location = new Point(96, 374);
        rdoAttachment.Name = "rdoAttachment";
        rdoAttachment.Size = new Size(66, 19);
        rdoAttachment.TabIndex = 4;
        rdoAttachment.TabStop = true;
        rdoAttachment.Text = "Anlage";
        rdoAttachment.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rdoAttachment, "Element als Anlage einfügen");
        // 
        // rdoText
        // 
        rdoText.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        rdoText.AutoSize = true;
        rdoText.Location = new Point(176, 374);
        rdoText.Name = "rdoText";
        rdoText.Size = new Size(48, 19);
        rdoText.TabIndex = 5;
        rdoText.Text = "Text";
        rdoText.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(rdoText, "Inhalt des Elements als Text einfügen");
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.Location = new Point(467, 370);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(88, 27);
        btnOK.TabIndex = 6;
        btnOK.Text = "Einfügen";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += btnOK_Click;
        toolTip.SetToolTip(btnOK, "Gewähltes Element in die Nachricht einfügen");
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(561, 370);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 7;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas zu ändern");
        // 
        // tmrSearch
        // 
        tmrSearch.Interval = 300;
        tmrSearch.Tick += tmrSearch_Tick;
        // 
        // OutlookItemDialog
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(660, 409);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(rdoText);
        Controls.Add(rdoAttachment);
        Controls.Add(lblInsertAs);
        Controls.Add(listItems);
        Controls.Add(txtSearch);
        Controls.Add(lblSearch);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(520, 320);
        Name = "OutlookItemDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Element einfügen";
        Load += OutlookItemDialog_Load;
        ResumeLayout(false);
        PerformLayout();
    }
}
