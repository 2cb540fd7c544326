namespace WelnoTix.MailClient.IxneVio.UI;

partial class ContactGroupForm
{
    private System.ComponentModel.IContainer? components;
    private ToolStrip toolStrip;
    private ToolStripButton btnSaveClose;
    private ToolStripSeparator sep1;
    private ToolStripButton btnAddMembers;
    private ToolStripButton btnAddNew;
    private ToolStripButton btnRemove;
    private ToolStripSeparator sep2;
    private ToolStripButton btnDelete;
    private ToolStripSeparator sep3;
    private ToolStripButton btnSendMail;
    private Label lblName;
    private TextBox txtName;
    private Label lblMembers;
    private ListView listMembers;
    private ColumnHeader colMemberName;
    private ColumnHeader colMemberEmail;
    private Label lblCount;
    private ToolTip toolTip;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        toolStrip = new ToolStrip();
        btnSaveClose = new ToolStripButton();
        sep1 = new ToolStripSeparator();
        btnAddMembers = new ToolStripButton();
        btnAddNew = new ToolStripButton();
        btnRemove = new ToolStripButton();
        sep2 = new ToolStripSeparator();
        btnDelete = new ToolStripButton();
        sep3 = new ToolStripSeparator();
        btnSendMail = new ToolStripButton();
        lblName = new Label();
        txtName = new TextBox();
        lblMembers = new Label();
        listMembers = new ListView();
        colMemberName = new ColumnHeader();
        colMemberEmail = new ColumnHeader();
        lblCount = new Label();
        toolStrip.SuspendLayout();
        SuspendLayout();
        //
        // toolStrip
        //
        toolStrip.Items.AddRange(new ToolStripItem[] { btnSaveClose, sep1, btnAddMembers, btnAddNew, btnRemove, sep2, btnDelete, sep3, btnSendMail });
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.ImageScalingSize = new Size(32, 32);
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new Padding(6, 2, 6, 2);
        toolStrip.Size = new Size(600, 62);
        toolStrip.TabIndex = 0;
        toolStrip.Text = "Befehle";
        //
        // btnSaveClose
        //
        btnSaveClose.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnSaveClose.ImageScaling = ToolStripItemImageScaling.None;
        btnSaveClose.Name = "btnSaveClose";
        btnSaveClose.Size = new Size(120, 55);
        btnSaveClose.Text = "Speichern && schließen";
        btnSaveClose.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSaveClose.ToolTipText = "Speichern und schließen (Strg+S)";
        btnSaveClose.Click += btnSaveClose_Click;
        //
        // sep1
        //
        sep1.Name = "sep1";
        sep1.Size = new Size(6, 58);
        //
        // btnAddMembers
        //
        btnAddMembers.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnAddMembers.ImageScaling = ToolStripItemImageScaling.None;
        btnAddMembers.Name = "btnAddMembers";
        btnAddMembers.Size = new Size(84, 55);
        btnAddMembers.Text = "Aus Kontakten";
        btnAddMembers.TextImageRelation = TextImageRelation.ImageAboveText;
        btnAddMembers.ToolTipText = "Mitglieder aus den Kontakten hinzufügen";
        btnAddMembers.Click += btnAddMembers_Click;
        //
        // btnAddNew
        //
        btnAddNew.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnAddNew.ImageScaling = ToolStripItemImageScaling.None;
        btnAddNew.Name = "btnAddNew";
        btnAddNew.Size = new Size(80, 55);
        btnAddNew.Text = "Neue Adresse";
        btnAddNew.TextImageRelation = TextImageRelation.ImageAboveText;
        btnAddNew.ToolTipText = "Eine neue E-Mail-Adresse als Mitglied hinzufügen";
        btnAddNew.Click += btnAddNew_Click;
        //
        // btnRemove
        //
        btnRemove.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnRemove.ImageScaling = ToolStripItemImageScaling.None;
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new Size(64, 55);
        btnRemove.Text = "Entfernen";
        btnRemove.TextImageRelation = TextImageRelation.ImageAboveText;
        btnRemove.ToolTipText = "Ausgewählte Mitglieder entfernen (Entf)";
        btnRemove.Click += btnRemove_Click;
        //
        // sep2
        //
        sep2.Name = "sep2";
        sep2.Size = new Size(6, 58);
        //
        // btnDelete
        //
        btnDelete.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnDelete.ImageScaling = ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(86, 55);
        btnDelete.Text = "Gruppe löschen";
        btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDelete.ToolTipText = "Kontaktgruppe löschen";
        btnDelete.Click += btnDelete_Click;
        //
        // sep3
        //
        sep3.Name = "sep3";
        sep3.Size = new Size(6, 58);
        //
        // btnSendMail
        //
        btnSendMail.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnSendMail.ImageScaling = ToolStripItemImageScaling.None;
        btnSendMail.Name = "btnSendMail";
        btnSendMail.Size = new Size(96, 55);
        btnSendMail.Text = "E-Mail an Gruppe";
        btnSendMail.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSendMail.ToolTipText = "Neue E-Mail an alle Mitglieder";
        btnSendMail.Click += btnSendMail_Click;
        //
        // lblName
        //
        lblName.AutoSize = true;
        lblName.Location = new Point(12, 79);
        lblName.Name = "lblName";
        lblName.Size = new Size(42, 15);
        lblName.TabIndex = 1;
        lblName.Text = "Name:";
        //
        // txtName
        //
        txtName.Location = new Point(80, 76);
        txtName.Name = "txtName";
        txtName.Size = new Size(508, 23);
        txtName.TabIndex = 2;
        txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        toolTip.SetToolTip(txtName, "Name der Kontaktgruppe, wie er beim Adressieren erscheint");
        txtName.TextChanged += txtName_TextChanged;
        //
        // lblMembers
        //
        lblMembers.AutoSize = true;
        lblMembers.Location = new Point(12, 112);
        lblMembers.Name = "lblMembers";
        lblMembers.Size = new Size(64, 15);
        lblMembers.TabIndex = 3;
        lblMembers.Text = "Mitglieder:";
        //
        // listMembers
        //
        listMembers.Columns.AddRange(new ColumnHeader[] { colMemberName, colMemberEmail });
        listMembers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        listMembers.FullRowSelect = true;
        listMembers.HideSelection = false;
        listMembers.Location = new Point(12, 132);
        listMembers.Name = "listMembers";
        listMembers.Size = new Size(576, 300);
        listMembers.TabIndex = 4;
        listMembers.UseCompatibleStateImageBehavior = false;
        listMembers.View = View.Details;
        toolTip.SetToolTip(listMembers, "Mitglieder der Gruppe – Spaltenkopf klicken sortiert");
        listMembers.ColumnClick += listMembers_ColumnClick;
        listMembers.SelectedIndexChanged += listMembers_SelectedIndexChanged;
        //
        // colMemberName
        //
        colMemberName.Text = "Name";
        colMemberName.Width = 240;
        //
        // colMemberEmail
        //
        colMemberEmail.Text = "E-Mail";
        colMemberEmail.Width = 300;
        //
        // lblCount
        //
        lblCount.AutoSize = true;
        lblCount.Location = new Point(12, 442);
        lblCount.Name = "lblCount";
        lblCount.Size = new Size(72, 15);
        lblCount.TabIndex = 5;
        lblCount.Text = "0 Mitglieder";
        lblCount.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        lblCount.ForeColor = Color.FromArgb(104, 112, 114);
        //
        // ContactGroupForm
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        ClientSize = new Size(600, 468);
        Controls.Add(lblCount);
        Controls.Add(listMembers);
        Controls.Add(lblMembers);
        Controls.Add(txtName);
        Controls.Add(lblName);
        Controls.Add(toolStrip);
        MinimumSize = new Size(520, 380);
        Name = "ContactGroupForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Kontaktgruppe";
        FormClosing += ContactGroupForm_FormClosing;
        Load += ContactGroupForm_Load;
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
