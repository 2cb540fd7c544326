namespace WelnoTix.MailClient.IxneVio.UI;

partial class BookingRequestsDialog
{
    private System.ComponentModel.IContainer components = null!;
    private CheckBox chkShowAll = null!;
    private Button btnRefresh = null!;
    private Button btnOpenPage = null!;
    private DataGridView gridRequests = null!;
    private DataGridViewTextBoxColumn colWhen = null!;
    private DataGridViewTextBoxColumn colType = null!;
    private DataGridViewTextBoxColumn colCustomer = null!;
    private DataGridViewTextBoxColumn colEmail = null!;
    private DataGridViewTextBoxColumn colStatus = null!;
    private TextBox txtDetails = null!;
    private Label lblNote = null!;
    private TextBox txtNote = null!;
    private Button btnConfirm = null!;
    private Button btnReject = null!;
    private Label lblInfo = null!;
    private Button btnClose = null!;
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
        chkShowAll = new CheckBox();
        btnRefresh = new Button();
        btnOpenPage = new Button();
        gridRequests = new DataGridView();
        colWhen = new DataGridViewTextBoxColumn();
        colType = new DataGridViewTextBoxColumn();
        colCustomer = new DataGridViewTextBoxColumn();
        colEmail = new DataGridViewTextBoxColumn();
        colStatus = new DataGridViewTextBoxColumn();
        txtDetails = new TextBox();
        lblNote = new Label();
        txtNote = new TextBox();
        btnConfirm = new Button();
        btnReject = new Button();
        lblInfo = new Label();
        btnClose = new Button();
        ((System.ComponentModel.ISupportInitialize)gridRequests).BeginInit();
        SuspendLayout();
        // 
        // chkShowAll
        // 
        chkShowAll.Location = new Point(12, 12);
        chkShowAll.Name = "chkShowAll";
        chkShowAll.Size = new Size(300, 24);
        chkShowAll.TabIndex = 0;
        chkShowAll.Text = "&Auch entschiedene Anfragen anzeigen";
        chkShowAll.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(chkShowAll, "Auch bereits bestätigte oder abgelehnte Anfragen anzeigen");
        chkShowAll.CheckedChanged += chkShowAll_CheckedChanged;
        // 
        // btnRefresh
        // 
        btnRefresh.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnRefresh.Location = new Point(540, 10);
        btnRefresh.Name = "btnRefresh";
        btnRefresh.Size = new Size(100, 27);
        btnRefresh.TabIndex = 1;
        btnRefresh.Text = "A&ktualisieren";
        btnRefresh.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnRefresh, "Anfragen neu vom Terminserver laden");
        btnRefresh.Click += btnRefresh_Click;
        // 
        // btnOpenPage
        // 
        btnOpenPage.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnOpenPage.Location = new Point(646, 10);
        btnOpenPage.Name = "btnOpenPage";
        btnOpenPage.Size = new Size(102, 27);
        btnOpenPage.TabIndex = 2;
        btnOpenPage.Text = "&Seite öffnen";
        btnOpenPage.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnOpenPage, "Ihre Buchungsseite im Browser öffnen");
        btnOpenPage.Click += btnOpenPage_Click;
        // 
        // gridRequests
        // 
        gridRequests.AllowUserToAddRows = false;
        gridRequests.AllowUserToDeleteRows = false;
        gridRequests.AllowUserToResizeRows = false;
        gridRequests.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        gridRequests.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridRequests.BackgroundColor = SystemColors.Window;
        gridRequests.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridRequests.Columns.AddRange(new DataGridViewColumn[] { colWhen, colType, colCustomer, colEmail, colStatus });
        gridRequests.Location = new Point(12, 44);
        gridRequests.MultiSelect = false;
        gridRequests.Name = "gridRequests";
        gridRequests.ReadOnly = true;
        gridRequests.RowHeadersVisible = false;
        gridRequests.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        gridRequests.Size = new Size(736, 236);
        gridRequests.TabIndex = 3;
        gridRequests.SelectionChanged += gridRequests_SelectionChanged;
        // 
        // colWhen
        // 
        colWhen.FillWeight = 28F;
        colWhen.HeaderText = "Termin";
        colWhen.Name = "colWhen";
        colWhen.ReadOnly = true;
        colWhen.ToolTipText = "Angefragter Termin";
        // 
        // colType
        // 
        colType.FillWeight = 18F;
        colType.HeaderText = "Art";
        colType.Name = "colType";
        colType.ReadOnly = true;
        colType.ToolTipText = "Gewählte Terminart";
        // 
        // colCustomer
        // 
        colCustomer.FillWeight = 20F;
        colCustomer.HeaderText = "Kunde";
        colCustomer.Name = "colCustomer";
        colCustomer.ReadOnly = true;
        colCustomer.ToolTipText = "Name des Kunden";
        // 
        // colEmail
        // 
        colEmail.FillWeight = 22F;
        colEmail.HeaderText = "E-Mail";
        colEmail.Name = "colEmail";
        colEmail.ReadOnly = true;
        colEmail.ToolTipText = "E-Mail-Adresse des Kunden";
        // 
        // colStatus
        // 
        colStatus.FillWeight = 12F;
        colStatus.HeaderText = "Status";
        colStatus.Name = "colStatus";
        colStatus.ReadOnly = true;
        colStatus.ToolTipText = "Offen, bestätigt oder abgelehnt";
        // 
        // txtDetails
        // 
        txtDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtDetails.BackColor = SystemColors.Window;
        txtDetails.Location = new Point(12, 288);
        txtDetails.Multiline = true;
        txtDetails.Name = "txtDetails";
        txtDetails.ReadOnly = true;
        txtDetails.ScrollBars = ScrollBars.Vertical;
        txtDetails.Size = new Size(736, 72);
        txtDetails.TabIndex = 4;
        toolTip.SetToolTip(txtDetails, "Einzelheiten zur markierten Anfrage");
        // 
        // lblNote
        // 
        lblNote.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        lblNote.Location = new Point(12, 368);
        lblNote.Name = "lblNote";
        lblNote.Size = new Size(400, 20);
        lblNote.TabIndex = 5;
        lblNote.Text = "&Nachricht an den Kunden (optional):";
        // 
        // txtNote
        // 
        txtNote.AcceptsReturn = true;
        txtNote.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txtNote.Location = new Point(12, 390);
        txtNote.MaxLength = 2000;
        txtNote.Multiline = true;
        txtNote.Name = "txtNote";
        txtNote.ScrollBars = ScrollBars.Vertical;
        txtNote.Size = new Size(736, 48);
        txtNote.TabIndex = 6;
        toolTip.SetToolTip(txtNote, "Text, der in der Bestätigung oder Absage an den Kunden mitgeht");
        // 
        // btnConfirm
        // 
        btnConfirm.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnConfirm.Location = new Point(12, 446);
        btnConfirm.Name = "btnConfirm";
        btnConfirm.Size = new Size(100, 27);
        btnConfirm.TabIndex = 7;
        btnConfirm.Text = "&Bestätigen";
        btnConfirm.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnConfirm, "Termin bestätigen und den Kunden benachrichtigen");
        btnConfirm.Click += btnConfirm_Click;
        // 
        // btnReject
        // 
        btnReject.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnReject.Location = new Point(118, 446);
        btnReject.Name = "btnReject";
        btnReject.Size = new Size(100, 27);
        btnReject.TabIndex = 8;
        btnReject.Text = "Ab&lehnen";
        btnReject.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnReject, "Anfrage ablehnen und den Kunden benachrichtigen");
        btnReject.Click += btnReject_Click;
        // 
        // lblInfo
        // 
        lblInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.ForeColor = SystemColors.GrayText;
        lblInfo.Location = new Point(228, 446);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(426, 27);
        lblInfo.TabIndex = 9;
        lblInfo.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // btnClose
        // 
        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(660, 446);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 10;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");
        // 
        // BookingRequestsDialog
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(760, 485);
        Controls.Add(chkShowAll);
        Controls.Add(btnRefresh);
        Controls.Add(btnOpenPage);
        Controls.Add(gridRequests);
        Controls.Add(txtDetails);
        Controls.Add(lblNote);
        Controls.Add(txtNote);
        Controls.Add(btnConfirm);
        Controls.Add(btnReject);
        Controls.Add(lblInfo);
        Controls.Add(btnClose);
        MinimizeBox = false;
        MinimumSize = new Size(640, 420);
        Name = "BookingRequestsDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Terminanfragen";
        Load += BookingRequestsDialog_Load;
        ((System.ComponentModel.ISupportInitialize)gridRequests).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
