namespace WelnoTix.MailClient.IxneVio.UI;

partial class ContactPickerDialog
{
    private System.ComponentModel.IContainer? components = null;
    private System.Windows.Forms.Label lblSearch = null!;
    private System.Windows.Forms.TextBox txtSearch = null!;
    private System.Windows.Forms.ListView listContacts = null!;
    private System.Windows.Forms.ColumnHeader colPickName = null!;
    private System.Windows.Forms.ColumnHeader colPickEmail = null!;
    private System.Windows.Forms.ColumnHeader colPickFolder = null!;
    private System.Windows.Forms.Label lblSelected = null!;
    private System.Windows.Forms.Button btnOK = null!;
    private System.Windows.Forms.Button btnCancel = null!;
    private System.Windows.Forms.ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) { components.Dispose(); }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new System.Windows.Forms.ToolTip(components);
        lblSearch = new System.Windows.Forms.Label();
        txtSearch = new System.Windows.Forms.TextBox();
        listContacts = new System.Windows.Forms.ListView();
        colPickName = new System.Windows.Forms.ColumnHeader();
        colPickEmail = new System.Windows.Forms.ColumnHeader();
        colPickFolder = new System.Windows.Forms.ColumnHeader();
        lblSelected = new System.Windows.Forms.Label();
        btnOK = new System.Windows.Forms.Button();
        btnCancel = new System.Windows.Forms.Button();
        SuspendLayout();

        lblSearch.AutoSize = true;
        lblSearch.Location = new System.Drawing.Point(12, 15);
        lblSearch.Name = "lblSearch";
        lblSearch.Size = new System.Drawing.Size(46, 15);
        lblSearch.TabIndex = 0;
        lblSearch.Text = "Suchen:";

        txtSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        txtSearch.Location = new System.Drawing.Point(70, 12);
        txtSearch.Name = "txtSearch";
        txtSearch.Size = new System.Drawing.Size(478, 23);
        txtSearch.TabIndex = 1;
        txtSearch.PlaceholderText = "Name, E-Mail-Adresse oder Firma";
        toolTip.SetToolTip(txtSearch, "Kontakte nach Name, E-Mail-Adresse oder Firma filtern");
        txtSearch.TextChanged += new System.EventHandler(txtSearch_TextChanged);

        listContacts.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        listContacts.Columns.AddRange([colPickName, colPickEmail, colPickFolder]);
        listContacts.FullRowSelect = true;
        listContacts.HideSelection = false;
        listContacts.Location = new System.Drawing.Point(12, 44);
        listContacts.Name = "listContacts";
        listContacts.Size = new System.Drawing.Size(536, 336);
        listContacts.TabIndex = 2;
        listContacts.UseCompatibleStateImageBehavior = false;
        listContacts.View = System.Windows.Forms.View.Details;
        toolTip.SetToolTip(listContacts, "Kontakte – mehrere mit Strg oder Umschalt markieren, Doppelklick fügt hinzu");
        listContacts.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(listContacts_ColumnClick);
        listContacts.ItemActivate += new System.EventHandler(listContacts_ItemActivate);
        listContacts.SelectedIndexChanged += new System.EventHandler(listContacts_SelectedIndexChanged);

        colPickName.Text = "Name";
        colPickName.Width = 190;
        colPickEmail.Text = "E-Mail";
        colPickEmail.Width = 220;
        colPickFolder.Text = "Ordner";
        colPickFolder.Width = 100;

        lblSelected.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        lblSelected.AutoSize = true;
        lblSelected.ForeColor = System.Drawing.Color.FromArgb(104, 112, 114);
        lblSelected.Location = new System.Drawing.Point(12, 396);
        lblSelected.Name = "lblSelected";
        lblSelected.Size = new System.Drawing.Size(80, 15);
        lblSelected.TabIndex = 3;
        lblSelected.Text = "Keine Auswahl";

        btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnOK.Location = new System.Drawing.Point(367, 390);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(88, 27);
        btnOK.TabIndex = 4;
        btnOK.Text = "Hinzufügen";
        btnOK.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOK, "Markierte Kontakte übernehmen");
        btnOK.Click += new System.EventHandler(btnOK_Click);

        btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(461, 390);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(88, 27);
        btnCancel.TabIndex = 5;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Fenster schließen, ohne Änderungen zu übernehmen");

        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(560, 429);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(lblSelected);
        Controls.Add(listContacts);
        Controls.Add(txtSearch);
        Controls.Add(lblSearch);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(460, 320);
        Name = "ContactPickerDialog";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Kontakte auswählen";
        Load += new System.EventHandler(ContactPickerDialog_Load);
        ResumeLayout(false);
        PerformLayout();
    }
}
