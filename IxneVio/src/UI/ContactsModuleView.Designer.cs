namespace WelnoTix.MailClient.IxneVio.UI;

partial class ContactsModuleView
{
    private System.ComponentModel.IContainer components = null;
    private ToolStrip toolStrip;
    private ToolStripButton btnNewContact;
    private ToolStripButton btnNewGroup;
    private ToolStripSeparator sep1;
    private ToolStripButton btnOpen;
    private ToolStripButton btnDelete;
    private ToolStripSeparator sep2;
    private ToolStripButton btnSendMail;
    private ToolStripButton btnMeeting;
    private ToolStripSeparator sep3;
    private ToolStripDropDownButton btnMove;
    private ToolStripMenuItem mnuMoveNone;
    private ToolStripDropDownButton btnCopy;
    private ToolStripMenuItem mnuCopyNone;
    private ToolStripDropDownButton btnCategorize;
    private ToolStripMenuItem mnuCategorizeNone;
    private ToolStripSeparator sep4;
    private ToolStripButton btnViewCards;
    private ToolStripButton btnViewList;
    private ToolStripSeparator sep5;
    private ToolStripDropDownButton btnFolder;
    private ToolStripMenuItem mnuNewFolder;
    private ToolStripMenuItem mnuRenameFolder;
    private ToolStripMenuItem mnuDeleteFolder;
    private ToolStripSeparator sep6;
    private ToolStripDropDownButton btnImport;
    private ToolStripMenuItem mnuImportVCard;
    private ToolStripMenuItem mnuImportCsv;
    private ToolStripButton btnExport;
    private ToolStripButton btnQrCode;
    private SplitContainer splitMain;
    private TreeView treeFolders;
    private ContextMenuStrip ctxFolders;
    private ToolStripMenuItem mnuCtxFolderSelected;
    private ComboBox cboContactScope;
    private ToolStripMenuItem mnuCtxNewFolder;
    private ToolStripMenuItem mnuCtxRenameFolder;
    private ToolStripMenuItem mnuCtxDeleteFolder;
    private ImageList imgFolders;
    private Label lblFoldersHeader;
    private SplitContainer splitContent;
    private ListView listContacts;
    private ColumnHeader colName;
    private ColumnHeader colCompany;
    private ColumnHeader colEmail;
    private ColumnHeader colBusinessPhone;
    private ColumnHeader colMobile;
    private ColumnHeader colCategories;
    private ContextMenuStrip ctxContacts;
    private ToolStripMenuItem mnuCtxOpen;
    private ToolStripMenuItem mnuCtxSendMail;
    private ToolStripSeparator sepCtx1;
    private ToolStripMenuItem mnuCtxCategorize;
    private ToolStripMenuItem mnuCtxCategorizeNone;
    private ToolStripMenuItem mnuCtxExport;
    private ToolStripMenuItem mnuCtxQrCode;
    private ToolStripSeparator sepCtx2;
    private ToolStripMenuItem mnuCtxDelete;
    private ToolStripMenuItem mnuCtxCopy;
    private ContactCardView cardView;
    private AlphabetBar alphaBar;
    private Label lblFolderTitle;
    private ContactDetailView detailView;
    private System.Windows.Forms.Timer reloadTimer;
    private System.Windows.Forms.Timer timerPeriodicRefresh;
    private System.Windows.Forms.Timer selectionTimer;
    private ToolTip toolTip;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        toolStrip = new ToolStrip();
        btnNewContact = new ToolStripButton();
        btnNewGroup = new ToolStripButton();
        sep1 = new ToolStripSeparator();
        btnOpen = new ToolStripButton();
        btnDelete = new ToolStripButton();
        sep2 = new ToolStripSeparator();
        btnSendMail = new ToolStripButton();
        btnMeeting = new ToolStripButton();
        sep3 = new ToolStripSeparator();
        btnMove = new ToolStripDropDownButton();
        mnuMoveNone = new ToolStripMenuItem();
        btnCopy = new ToolStripDropDownButton();
        mnuCopyNone = new ToolStripMenuItem();
        btnCategorize = new ToolStripDropDownButton();
        mnuCategorizeNone = new ToolStripMenuItem();
        sep4 = new ToolStripSeparator();
        btnViewCards = new ToolStripButton();
        btnViewList = new ToolStripButton();
        sep5 = new ToolStripSeparator();
        btnFolder = new ToolStripDropDownButton();
        mnuNewFolder = new ToolStripMenuItem();
        mnuRenameFolder = new ToolStripMenuItem();
        mnuDeleteFolder = new ToolStripMenuItem();
        sep6 = new ToolStripSeparator();
        btnImport = new ToolStripDropDownButton();
        mnuImportVCard = new ToolStripMenuItem();
        mnuImportCsv = new ToolStripMenuItem();
        btnExport = new ToolStripButton();
        btnQrCode = new ToolStripButton();
        splitMain = new SplitContainer();
        treeFolders = new TreeView();
        ctxFolders = new ContextMenuStrip(components);
        mnuCtxFolderSelected = new ToolStripMenuItem();
        cboContactScope = new ComboBox();
        mnuCtxNewFolder = new ToolStripMenuItem();
        mnuCtxRenameFolder = new ToolStripMenuItem();
        mnuCtxDeleteFolder = new ToolStripMenuItem();
        imgFolders = new ImageList(components);
        lblFoldersHeader = new Label();
        splitContent = new SplitContainer();
        listContacts = new ListView();
        colName = new ColumnHeader();
        colCompany = new ColumnHeader();
        colEmail = new ColumnHeader();
        colBusinessPhone = new ColumnHeader();
        colMobile = new ColumnHeader();
        colCategories = new ColumnHeader();
        ctxContacts = new ContextMenuStrip(components);
        mnuCtxOpen = new ToolStripMenuItem();
        mnuCtxSendMail = new ToolStripMenuItem();
        sepCtx1 = new ToolStripSeparator();
        mnuCtxCategorize = new ToolStripMenuItem();
        mnuCtxCategorizeNone = new ToolStripMenuItem();
        mnuCtxCopy = new ToolStripMenuItem();
        mnuCtxExport = new ToolStripMenuItem();
        mnuCtxQrCode = new ToolStripMenuItem();
        sepCtx2 = new ToolStripSeparator();
        mnuCtxDelete = new ToolStripMenuItem();
        cardView = new ContactCardView();
        alphaBar = new AlphabetBar();
        lblFolderTitle = new Label();
        detailView = new ContactDetailView();
        reloadTimer = new System.Windows.Forms.Timer(components);
        timerPeriodicRefresh = new System.Windows.Forms.Timer(components);
        selectionTimer = new System.Windows.Forms.Timer(components);
        toolStrip.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)splitMain).BeginInit();
        splitMain.Panel1.SuspendLayout();
        splitMain.Panel2.SuspendLayout();
        splitMain.SuspendLayout();
        ctxFolders.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)splitContent).BeginInit();
        splitContent.Panel1.SuspendLayout();
        splitContent.Panel2.SuspendLayout();
        splitContent.SuspendLayout();
        ctxContacts.SuspendLayout();
        SuspendLayout();
        // 
        // toolStrip
        // 
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.ImageScalingSize = new Size(32, 32);
        toolStrip.Items.AddRange(new ToolStripItem[] { btnNewContact, btnNewGroup, sep1, btnOpen, btnDelete, sep2, btnSendMail, btnMeeting, sep3, btnMove, btnCopy, btnCategorize, sep4, btnViewCards, btnViewList, sep5, btnFolder, sep6, btnImport, btnExport, btnQrCode });
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new Padding(6, 2, 6, 2);
        toolStrip.Size = new Size(1000, 62);
        toolStrip.TabIndex = 0;
        toolStrip.Text = "Befehle";
        // 
        // btnNewContact
        // 
        btnNewContact.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnNewContact.ImageScaling = ToolStripItemImageScaling.None;
        btnNewContact.Name = "btnNewContact";
        btnNewContact.Size = new Size(88, 55);
        btnNewContact.Text = "Neuer Kontakt";
        btnNewContact.TextImageRelation = TextImageRelation.ImageAboveText;
        btnNewContact.ToolTipText = "Neuer Kontakt (Strg+N)";
        btnNewContact.Click += btnNewContact_Click;
        // 
        // btnNewGroup
        // 
        btnNewGroup.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnNewGroup.ImageScaling = ToolStripItemImageScaling.None;
        btnNewGroup.Name = "btnNewGroup";
        btnNewGroup.Size = new Size(88, 55);
        btnNewGroup.Text = "Neue Gruppe";
        btnNewGroup.TextImageRelation = TextImageRelation.ImageAboveText;
        btnNewGroup.ToolTipText = "Neue Kontaktgruppe anlegen";
        btnNewGroup.Click += btnNewGroup_Click;
        // 
        // sep1
        // 
        sep1.Name = "sep1";
        sep1.Size = new Size(6, 58);
        // 
        // btnOpen
        // 
        btnOpen.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnOpen.ImageScaling = ToolStripItemImageScaling.None;
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new Size(50, 55);
        btnOpen.Text = "Öffnen";
        btnOpen.TextImageRelation = TextImageRelation.ImageAboveText;
        btnOpen.ToolTipText = "Ausgewählte Kontakte öffnen (Eingabetaste)";
        btnOpen.Click += btnOpen_Click;
        // 
        // btnDelete
        // 
        btnDelete.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnDelete.ImageScaling = ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(50, 55);
        btnDelete.Text = "Löschen";
        btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
        btnDelete.ToolTipText = "Ausgewählte Kontakte löschen (Entf)";
        btnDelete.Click += btnDelete_Click;
        // 
        // sep2
        // 
        sep2.Name = "sep2";
        sep2.Size = new Size(6, 58);
        // 
        // btnSendMail
        // 
        btnSendMail.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnSendMail.ImageScaling = ToolStripItemImageScaling.None;
        btnSendMail.Name = "btnSendMail";
        btnSendMail.Size = new Size(76, 55);
        btnSendMail.Text = "E-Mail senden";
        btnSendMail.TextImageRelation = TextImageRelation.ImageAboveText;
        btnSendMail.ToolTipText = "Neue E-Mail an die ausgewählten Kontakte";
        btnSendMail.Click += btnSendMail_Click;
        // 
        // btnMeeting
        // 
        btnMeeting.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnMeeting.ImageScaling = ToolStripItemImageScaling.None;
        btnMeeting.Name = "btnMeeting";
        btnMeeting.Size = new Size(76, 55);
        btnMeeting.Text = "Besprechung";
        btnMeeting.TextImageRelation = TextImageRelation.ImageAboveText;
        btnMeeting.ToolTipText = "Besprechungsanfrage per E-Mail an die ausgewählten Kontakte";
        btnMeeting.Click += btnMeeting_Click;
        // 
        // sep3
        // 
        sep3.Name = "sep3";
        sep3.Size = new Size(6, 58);
        // 
        // btnMove
        // 
        btnMove.DropDownItems.AddRange(new ToolStripItem[] { mnuMoveNone });
        btnMove.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnMove.ImageScaling = ToolStripItemImageScaling.None;
        btnMove.Name = "btnMove";
        btnMove.Size = new Size(76, 55);
        btnMove.Text = "Verschieben";
        btnMove.TextImageRelation = TextImageRelation.ImageAboveText;
        btnMove.ToolTipText = "Ausgewählte Kontakte in einen anderen Ordner verschieben";
        btnMove.DropDownOpening += btnMove_DropDownOpening;
        // 
        // mnuMoveNone
        // 
        mnuMoveNone.Enabled = false;
        mnuMoveNone.Name = "mnuMoveNone";
        mnuMoveNone.Size = new Size(180, 22);
        mnuMoveNone.Text = "(keine Ordner)";
        // 
        // btnCopy
        // 
        btnCopy.DropDownItems.AddRange(new ToolStripItem[] { mnuCopyNone });
        btnCopy.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnCopy.ImageScaling = ToolStripItemImageScaling.None;
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(76, 55);
        btnCopy.Text = "Kopieren";
        btnCopy.TextImageRelation = TextImageRelation.ImageAboveText;
        btnCopy.ToolTipText = "Ausgewählte Kontakte in einen anderen Ordner kopieren";
        btnCopy.DropDownOpening += btnCopy_DropDownOpening;
        // 
        // mnuCopyNone
        // 
        mnuCopyNone.Enabled = false;
        mnuCopyNone.Name = "mnuCopyNone";
        mnuCopyNone.Size = new Size(180, 22);
        mnuCopyNone.Text = "(keine Ordner)";
        // 
        // btnCategorize
        // 
        btnCategorize.DropDownItems.AddRange(new ToolStripItem[] { mnuCategorizeNone });
        btnCategorize.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnCategorize.ImageScaling = ToolStripItemImageScaling.None;
        btnCategorize.Name = "btnCategorize";
        btnCategorize.Size = new Size(84, 55);
        btnCategorize.Text = "Kategorisieren";
        btnCategorize.TextImageRelation = TextImageRelation.ImageAboveText;
        btnCategorize.ToolTipText = "Kategorien der ausgewählten Kontakte zuordnen oder entfernen";
        btnCategorize.DropDownOpening += btnCategorize_DropDownOpening;
        // 
        // mnuCategorizeNone
        // 
        mnuCategorizeNone.Enabled = false;
        mnuCategorizeNone.Name = "mnuCategorizeNone";
        mnuCategorizeNone.Size = new Size(180, 22);
        mnuCategorizeNone.Text = "(keine Kategorien)";
        // 
        // sep4
        // 
        sep4.Name = "sep4";
        sep4.Size = new Size(6, 58);
        // 
        // btnViewCards
        // 
        btnViewCards.Checked = true;
        btnViewCards.CheckState = CheckState.Checked;
        btnViewCards.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnViewCards.ImageScaling = ToolStripItemImageScaling.None;
        btnViewCards.Name = "btnViewCards";
        btnViewCards.Size = new Size(76, 55);
        btnViewCards.Text = "Visitenkarten";
        btnViewCards.TextImageRelation = TextImageRelation.ImageAboveText;
        btnViewCards.ToolTipText = "Kontakte als Visitenkarten anzeigen";
        btnViewCards.Click += btnViewCards_Click;
        // 
        // btnViewList
        // 
        btnViewList.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnViewList.ImageScaling = ToolStripItemImageScaling.None;
        btnViewList.Name = "btnViewList";
        btnViewList.Size = new Size(50, 55);
        btnViewList.Text = "Liste";
        btnViewList.TextImageRelation = TextImageRelation.ImageAboveText;
        btnViewList.ToolTipText = "Kontakte als Liste anzeigen";
        btnViewList.Click += btnViewList_Click;
        // 
        // sep5
        // 
        sep5.Name = "sep5";
        sep5.Size = new Size(6, 58);
        // 
        // btnFolder
        // 
        btnFolder.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnFolder.DropDownItems.AddRange(new ToolStripItem[] { mnuNewFolder, mnuRenameFolder, mnuDeleteFolder });
        btnFolder.ImageScaling = ToolStripItemImageScaling.None;
        btnFolder.Name = "btnFolder";
        btnFolder.Size = new Size(60, 55);
        btnFolder.Text = "Ordner";
        btnFolder.TextImageRelation = TextImageRelation.ImageAboveText;
        btnFolder.ToolTipText = "Kontaktordner anlegen, umbenennen oder löschen";
        btnFolder.DropDownOpening += btnFolder_DropDownOpening;
        // 
        // mnuNewFolder
        // 
        mnuNewFolder.Name = "mnuNewFolder";
        mnuNewFolder.Size = new Size(200, 22);
        mnuNewFolder.Text = "Neuer Ordner …";
        mnuNewFolder.ToolTipText = "Neuen Kontaktordner anlegen";
        mnuNewFolder.Click += mnuNewFolder_Click;
        // 
        // mnuRenameFolder
        // 
        mnuRenameFolder.Name = "mnuRenameFolder";
        mnuRenameFolder.Size = new Size(200, 22);
        mnuRenameFolder.Text = "Ordner umbenennen …";
        mnuRenameFolder.ToolTipText = "Gewählten Kontaktordner umbenennen";
        mnuRenameFolder.Click += mnuRenameFolder_Click;
        // 
        // mnuDeleteFolder
        // 
        mnuDeleteFolder.Name = "mnuDeleteFolder";
        mnuDeleteFolder.Size = new Size(200, 22);
        mnuDeleteFolder.Text = "Ordner löschen";
        mnuDeleteFolder.ToolTipText = "Gewählten Kontaktordner mit allen Kontakten löschen";
        mnuDeleteFolder.Click += mnuDeleteFolder_Click;
        // 
        // sep6
        // 
        sep6.Name = "sep6";
        sep6.Size = new Size(6, 58);
        // 
        // btnImport
        // 
        btnImport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnImport.DropDownItems.AddRange(new ToolStripItem[] { mnuImportVCard, mnuImportCsv });
        btnImport.ImageScaling = ToolStripItemImageScaling.None;
        btnImport.Name = "btnImport";
        btnImport.Size = new Size(76, 55);
        btnImport.Text = "Importieren";
        btnImport.TextImageRelation = TextImageRelation.ImageAboveText;
        btnImport.ToolTipText = "Kontakte aus einer vCard- oder CSV-Datei importieren";
        // 
        // mnuImportVCard
        // 
        mnuImportVCard.Name = "mnuImportVCard";
        mnuImportVCard.Size = new Size(220, 22);
        mnuImportVCard.Text = "vCard-Datei (.vcf) …";
        mnuImportVCard.ToolTipText = "Kontakte aus einer vCard-Datei importieren";
        mnuImportVCard.Click += mnuImportVCard_Click;
        // 
        // mnuImportCsv
        // 
        mnuImportCsv.Name = "mnuImportCsv";
        mnuImportCsv.Size = new Size(220, 22);
        mnuImportCsv.Text = "CSV-Datei (.csv) …";
        mnuImportCsv.ToolTipText = "Kontakte aus einer CSV-Datei importieren, z. B. aus Excel";
        mnuImportCsv.Click += mnuImportCsv_Click;
        // 
        // btnExport
        // 
        btnExport.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnExport.ImageScaling = ToolStripItemImageScaling.None;
        btnExport.Name = "btnExport";
        btnExport.Size = new Size(76, 55);
        btnExport.Text = "Exportieren";
        btnExport.TextImageRelation = TextImageRelation.ImageAboveText;
        btnExport.ToolTipText = "Ausgewählte (sonst alle angezeigten) Kontakte als vCard-Datei speichern";
        btnExport.Click += btnExport_Click;
        // 
        // btnQrCode
        // 
        btnQrCode.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        btnQrCode.ImageScaling = ToolStripItemImageScaling.None;
        btnQrCode.Name = "btnQrCode";
        btnQrCode.Size = new Size(76, 55);
        btnQrCode.Text = "QR-Code";
        btnQrCode.TextImageRelation = TextImageRelation.ImageAboveText;
        btnQrCode.ToolTipText = "Den ausgewählten Kontakt als QR-Code anzeigen, um ihn mit dem Handy zu scannen (ohne Notizen)";
        btnQrCode.Click += btnQrCode_Click;
        // 
        // splitMain
        // 
        splitMain.Dock = DockStyle.Fill;
        splitMain.FixedPanel = FixedPanel.Panel1;
        splitMain.Location = new Point(0, 62);
        splitMain.Name = "splitMain";
        splitMain.Panel1.BackColor = Color.FromArgb(247, 248, 248);
        splitMain.Panel1.Controls.Add(treeFolders);
        splitMain.Panel1.Controls.Add(cboContactScope);
        splitMain.Panel1.Controls.Add(lblFoldersHeader);
        splitMain.Panel2.Controls.Add(splitContent);
        splitMain.Size = new Size(1000, 578);
        splitMain.SplitterDistance = 220;
        splitMain.SplitterWidth = 3;
        splitMain.TabIndex = 1;
        // 
        // treeFolders
        // 
        treeFolders.AllowDrop = true;
        treeFolders.BackColor = Color.FromArgb(247, 248, 248);
        treeFolders.BorderStyle = BorderStyle.None;
        treeFolders.ContextMenuStrip = ctxFolders;
        treeFolders.Dock = DockStyle.Fill;
        treeFolders.FullRowSelect = true;
        treeFolders.HideSelection = false;
        treeFolders.ImageIndex = 0;
        treeFolders.ImageList = imgFolders;
        treeFolders.Indent = 16;
        treeFolders.ItemHeight = 26;
        treeFolders.Location = new Point(0, 34);
        treeFolders.Name = "treeFolders";
        treeFolders.SelectedImageIndex = 0;
        treeFolders.ShowLines = false;
        treeFolders.Size = new Size(220, 544);
        treeFolders.TabIndex = 1;
        toolTip.SetToolTip(treeFolders, "Kontaktordner – Kontakte zum Verschieben auf einen Ordner ziehen");
        treeFolders.AfterSelect += treeFolders_AfterSelect;
        treeFolders.NodeMouseClick += treeFolders_NodeMouseClick;
        treeFolders.DragDrop += treeFolders_DragDrop;
        treeFolders.DragOver += treeFolders_DragOver;
        // 
        // ctxFolders
        // 
        ctxFolders.Items.AddRange(new ToolStripItem[] { mnuCtxNewFolder, mnuCtxRenameFolder, mnuCtxDeleteFolder, mnuCtxFolderSelected });
        ctxFolders.Name = "ctxFolders";
        ctxFolders.Size = new Size(201, 92);
        ctxFolders.ShowItemToolTips = true;
        ctxFolders.Opening += ctxFolders_Opening;
        // 
        // mnuCtxNewFolder
        // 
        mnuCtxNewFolder.Name = "mnuCtxNewFolder";
        mnuCtxNewFolder.Size = new Size(200, 22);
        mnuCtxNewFolder.Text = "Neuer Ordner …";
        mnuCtxNewFolder.ToolTipText = "Neuen Kontaktordner anlegen";
        mnuCtxNewFolder.Click += mnuNewFolder_Click;
        // 
        // mnuCtxRenameFolder
        // 
        mnuCtxRenameFolder.Name = "mnuCtxRenameFolder";
        mnuCtxRenameFolder.Size = new Size(200, 22);
        mnuCtxRenameFolder.Text = "Umbenennen …";
        mnuCtxRenameFolder.ToolTipText = "Gewählten Kontaktordner umbenennen";
        mnuCtxRenameFolder.Click += mnuRenameFolder_Click;
        // 
        // mnuCtxDeleteFolder
        // 
        mnuCtxDeleteFolder.Name = "mnuCtxDeleteFolder";
        mnuCtxDeleteFolder.Size = new Size(200, 22);
        mnuCtxDeleteFolder.Text = "Ordner löschen";
        mnuCtxDeleteFolder.ToolTipText = "Gewählten Kontaktordner mit allen Kontakten löschen";
        mnuCtxDeleteFolder.Click += mnuDeleteFolder_Click;
        // 
        // mnuCtxFolderSelected
        // 
        mnuCtxFolderSelected.Name = "mnuCtxFolderSelected";
        mnuCtxFolderSelected.Size = new Size(200, 22);
        mnuCtxFolderSelected.Text = "In Auswahl anzeigen";
        mnuCtxFolderSelected.ToolTipText = "Ordner bei „Ausgewählte Ordner“ mit anzeigen oder ausblenden";
        mnuCtxFolderSelected.Click += mnuCtxFolderSelected_Click;
        // 
        // cboContactScope
        // 
        cboContactScope.Dock = DockStyle.Top;
        cboContactScope.DropDownStyle = ComboBoxStyle.DropDownList;
        cboContactScope.FormattingEnabled = true;
        cboContactScope.Location = new Point(0, 34);
        cboContactScope.Name = "cboContactScope";
        cboContactScope.Size = new Size(220, 23);
        cboContactScope.TabIndex = 2;
        toolTip.SetToolTip(cboContactScope, "Kontakte nur der ausgewählten oder aller Ordner anzeigen");
        cboContactScope.SelectedIndexChanged += cboContactScope_SelectedIndexChanged;
        // 
        // imgFolders
        // 
        imgFolders.ColorDepth = ColorDepth.Depth32Bit;
        imgFolders.ImageSize = new Size(16, 16);
        imgFolders.TransparentColor = Color.Transparent;
        // 
        // lblFoldersHeader
        // 
        lblFoldersHeader.Dock = DockStyle.Top;
        lblFoldersHeader.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Regular, GraphicsUnit.Point);
        lblFoldersHeader.ForeColor = Color.FromArgb(0, 84, 78);
        lblFoldersHeader.Location = new Point(0, 0);
        lblFoldersHeader.Name = "lblFoldersHeader";
        lblFoldersHeader.Padding = new Padding(8, 0, 0, 0);
        lblFoldersHeader.Size = new Size(220, 34);
        lblFoldersHeader.TabIndex = 0;
        lblFoldersHeader.Text = "Meine Kontakte";
        lblFoldersHeader.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // splitContent
        // 
        splitContent.Dock = DockStyle.Fill;
        splitContent.FixedPanel = FixedPanel.Panel2;
        splitContent.Location = new Point(0, 0);
        splitContent.Name = "splitContent";
        splitContent.Panel1.Controls.Add(listContacts);
        splitContent.Panel1.Controls.Add(cardView);
        splitContent.Panel1.Controls.Add(alphaBar);
        splitContent.Panel1.Controls.Add(lblFolderTitle);
        splitContent.Panel2.Controls.Add(detailView);
        splitContent.Size = new Size(777, 578);
        splitContent.SplitterDistance = 440;
        splitContent.SplitterWidth = 3;
        splitContent.TabIndex = 0;
        // 
        // listContacts
        // 
        listContacts.AllowColumnReorder = true;
        listContacts.BorderStyle = BorderStyle.None;
        listContacts.Columns.AddRange(new ColumnHeader[] { colName, colCompany, colEmail, colBusinessPhone, colMobile, colCategories });
        listContacts.ContextMenuStrip = ctxContacts;
        listContacts.Dock = DockStyle.Fill;
        listContacts.FullRowSelect = true;
        listContacts.HideSelection = false;
        listContacts.Location = new Point(0, 40);
        listContacts.Name = "listContacts";
        listContacts.Size = new Size(414, 538);
        listContacts.TabIndex = 1;
        listContacts.UseCompatibleStateImageBehavior = false;
        listContacts.View = View.Details;
        listContacts.Visible = false;
        toolTip.SetToolTip(listContacts, "Kontakte – Doppelklick öffnet, Spaltenkopf klicken sortiert");
        listContacts.ColumnClick += listContacts_ColumnClick;
        listContacts.ItemActivate += listContacts_ItemActivate;
        listContacts.ItemDrag += listContacts_ItemDrag;
        listContacts.SelectedIndexChanged += listContacts_SelectedIndexChanged;
        // 
        // colName
        // 
        colName.Text = "Name";
        colName.Width = 190;
        // 
        // colCompany
        // 
        colCompany.Text = "Firma";
        colCompany.Width = 150;
        // 
        // colEmail
        // 
        colEmail.Text = "E-Mail";
        colEmail.Width = 200;
        // 
        // colBusinessPhone
        // 
        colBusinessPhone.Text = "Telefon geschäftlich";
        colBusinessPhone.Width = 130;
        // 
        // colMobile
        // 
        colMobile.Text = "Mobiltelefon";
        colMobile.Width = 120;
        // 
        // colCategories
        // 
        colCategories.Text = "Kategorien";
        colCategories.Width = 140;
        // 
        // ctxContacts
        // 
        ctxContacts.Items.AddRange(new ToolStripItem[] { mnuCtxOpen, mnuCtxSendMail, sepCtx1, mnuCtxCategorize, mnuCtxExport, mnuCtxQrCode, mnuCtxCopy, sepCtx2, mnuCtxDelete });
        ctxContacts.Name = "ctxContacts";
        ctxContacts.Size = new Size(221, 126);
        ctxContacts.ShowItemToolTips = true;
        ctxContacts.Opening += ctxContacts_Opening;
        // 
        // mnuCtxOpen
        // 
        mnuCtxOpen.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
        mnuCtxOpen.Name = "mnuCtxOpen";
        mnuCtxOpen.Size = new Size(220, 22);
        mnuCtxOpen.Text = "Öffnen";
        mnuCtxOpen.ToolTipText = "Ausgewählte Kontakte öffnen (Eingabetaste)";
        mnuCtxOpen.Click += btnOpen_Click;
        // 
        // mnuCtxSendMail
        // 
        mnuCtxSendMail.Name = "mnuCtxSendMail";
        mnuCtxSendMail.Size = new Size(220, 22);
        mnuCtxSendMail.Text = "E-Mail senden";
        mnuCtxSendMail.ToolTipText = "Neue E-Mail an die ausgewählten Kontakte";
        mnuCtxSendMail.Click += btnSendMail_Click;
        // 
        // sepCtx1
        // 
        sepCtx1.Name = "sepCtx1";
        sepCtx1.Size = new Size(217, 6);
        // 
        // mnuCtxCategorize
        // 
        mnuCtxCategorize.DropDownItems.AddRange(new ToolStripItem[] { mnuCtxCategorizeNone });
        mnuCtxCategorize.Name = "mnuCtxCategorize";
        mnuCtxCategorize.Size = new Size(220, 22);
        mnuCtxCategorize.Text = "Kategorisieren";
        mnuCtxCategorize.ToolTipText = "Kategorien der ausgewählten Kontakte zuordnen oder entfernen";
        mnuCtxCategorize.DropDownOpening += mnuCtxCategorize_DropDownOpening;
        // 
        // mnuCtxCategorizeNone
        // 
        mnuCtxCategorizeNone.Enabled = false;
        mnuCtxCategorizeNone.Name = "mnuCtxCategorizeNone";
        mnuCtxCategorizeNone.Size = new Size(180, 22);
        mnuCtxCategorizeNone.Text = "(keine Kategorien)";
        // 
        // mnuCtxExport
        // 
        mnuCtxExport.Name = "mnuCtxExport";
        mnuCtxExport.Size = new Size(220, 22);
        mnuCtxExport.Text = "Als vCard speichern …";
        mnuCtxExport.ToolTipText = "Ausgewählte (sonst alle angezeigten) Kontakte als vCard-Datei speichern";
        mnuCtxExport.Click += btnExport_Click;
        // 
        // mnuCtxQrCode
        // 
        mnuCtxQrCode.Name = "mnuCtxQrCode";
        mnuCtxQrCode.Size = new Size(220, 22);
        mnuCtxQrCode.Text = "Als QR-Code anzeigen …";
        mnuCtxQrCode.ToolTipText = "Den ausgewählten Kontakt als QR-Code anzeigen, um ihn mit dem Handy zu scannen (ohne Notizen)";
        mnuCtxQrCode.Click += btnQrCode_Click;
        // 
        // mnuCtxCopy
        // 
        mnuCtxCopy.Name = "mnuCtxCopy";
        mnuCtxCopy.ShortcutKeyDisplayString = "Strg+C";
        mnuCtxCopy.Size = new Size(220, 22);
        mnuCtxCopy.Text = "&Kopieren";
        mnuCtxCopy.ToolTipText = "Ausgewählte Kontakte in die Zwischenablage kopieren";
        mnuCtxCopy.Click += mnuCtxCopy_Click;
        // 
        // sepCtx2
        // 
        sepCtx2.Name = "sepCtx2";
        sepCtx2.Size = new Size(217, 6);
        // 
        // mnuCtxDelete
        // 
        mnuCtxDelete.Name = "mnuCtxDelete";
        mnuCtxDelete.ShortcutKeyDisplayString = "Entf";
        mnuCtxDelete.Size = new Size(220, 22);
        mnuCtxDelete.Text = "Löschen";
        mnuCtxDelete.ToolTipText = "Ausgewählte Kontakte löschen (Entf)";
        mnuCtxDelete.Click += btnDelete_Click;
        // 
        // cardView
        // 
        cardView.AutoScroll = true;
        cardView.BackColor = Color.White;
        cardView.ContextMenuStrip = ctxContacts;
        cardView.Dock = DockStyle.Fill;
        cardView.Location = new Point(0, 40);
        cardView.Name = "cardView";
        cardView.Size = new Size(414, 538);
        cardView.TabIndex = 2;
        cardView.SelectionChanged += cardView_SelectionChanged;
        cardView.ItemActivate += cardView_ItemActivate;
        cardView.ItemDrag += cardView_ItemDrag;
        // 
        // alphaBar
        // 
        alphaBar.BackColor = Color.White;
        alphaBar.Dock = DockStyle.Right;
        alphaBar.Location = new Point(414, 40);
        alphaBar.Name = "alphaBar";
        alphaBar.Size = new Size(26, 538);
        alphaBar.TabIndex = 3;
        toolTip.SetToolTip(alphaBar, "Zu den Kontakten mit diesem Anfangsbuchstaben springen");
        alphaBar.LetterClicked += new LetterClickedEventHandler(alphaBar_LetterClicked);
        // 
        // lblFolderTitle
        // 
        lblFolderTitle.AutoEllipsis = true;
        lblFolderTitle.BackColor = Color.White;
        lblFolderTitle.Dock = DockStyle.Top;
        lblFolderTitle.Font = new Font("Segoe UI Semilight", 14F, FontStyle.Regular, GraphicsUnit.Point);
        lblFolderTitle.ForeColor = Color.FromArgb(30, 36, 38);
        lblFolderTitle.Location = new Point(0, 0);
        lblFolderTitle.Name = "lblFolderTitle";
        lblFolderTitle.Padding = new Padding(10, 0, 0, 0);
        lblFolderTitle.Size = new Size(440, 40);
        lblFolderTitle.TabIndex = 0;
        lblFolderTitle.Text = "Kontakte";
        lblFolderTitle.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // detailView
        // 
        detailView.AutoScroll = true;
        detailView.BackColor = Color.White;
        detailView.Dock = DockStyle.Fill;
        detailView.Location = new Point(0, 0);
        detailView.Name = "detailView";
        detailView.Size = new Size(334, 578);
        detailView.TabIndex = 0;
        detailView.LinkClicked += new ContactLinkEventHandler(detailView_LinkClicked);
        // 
        // reloadTimer
        // 
        reloadTimer.Interval = 300;
        reloadTimer.Tick += reloadTimer_Tick;
        // 
        // timerPeriodicRefresh
        // 
        timerPeriodicRefresh.Interval = 60000;
        timerPeriodicRefresh.Tick += timerPeriodicRefresh_Tick;
        // 
        // selectionTimer
        // 
        selectionTimer.Interval = 40;
        selectionTimer.Tick += selectionTimer_Tick;
        // 
        // ContactsModuleView
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        Controls.Add(splitMain);
        Controls.Add(toolStrip);
        Name = "ContactsModuleView";
        Size = new Size(1000, 640);
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        splitMain.Panel1.ResumeLayout(false);
        splitMain.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitMain).EndInit();
        splitMain.ResumeLayout(false);
        ctxFolders.ResumeLayout(false);
        splitContent.Panel1.ResumeLayout(false);
        splitContent.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitContent).EndInit();
        splitContent.ResumeLayout(false);
        ctxContacts.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
