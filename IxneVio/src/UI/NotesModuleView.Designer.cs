namespace WelnoTix.MailClient.IxneVio.UI;

partial class NotesModuleView
{
    private System.ComponentModel.IContainer components = null!;

    private System.Windows.Forms.ToolStrip toolStrip = null!;
    private System.Windows.Forms.ToolStripButton btnNewNote = null!;
    private System.Windows.Forms.ToolStripSeparator sep1 = null!;
    private System.Windows.Forms.ToolStripButton btnOpen = null!;
    private System.Windows.Forms.ToolStripButton btnDelete = null!;
    private System.Windows.Forms.ToolStripSeparator sep2 = null!;
    private System.Windows.Forms.ToolStripDropDownButton ddColor = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuColorYellow = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuColorBlue = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuColorGreen = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuColorPink = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuColorPurple = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuColorWhite = null!;
    private System.Windows.Forms.ToolStripDropDownButton ddCategorize = null!;
    private System.Windows.Forms.ToolStripMenuItem mnuCategoryPlaceholder = null!;
    private System.Windows.Forms.ToolStripSeparator sep3 = null!;
    private System.Windows.Forms.ToolStripButton btnViewTiles = null!;
    private System.Windows.Forms.ToolStripButton btnViewList = null!;
    private System.Windows.Forms.ToolStripSeparator sep4 = null!;
    private System.Windows.Forms.ToolStripButton btnNewFolder = null!;
    private System.Windows.Forms.SplitContainer splitMain = null!;
    private System.Windows.Forms.TreeView tvFolders = null!;
    private System.Windows.Forms.ContextMenuStrip ctxFolder = null!;
    private System.Windows.Forms.ToolStripMenuItem ctxNewFolder = null!;
    private System.Windows.Forms.ToolStripMenuItem ctxRenameFolder = null!;
    private System.Windows.Forms.ToolStripMenuItem ctxDeleteFolder = null!;
    private System.Windows.Forms.ImageList imgTree = null!;
    private NoteTileView noteTiles = null!;
    private System.Windows.Forms.ContextMenuStrip ctxNote = null!;
    private System.Windows.Forms.ToolStripMenuItem ctxOpen = null!;
    private System.Windows.Forms.ToolStripSeparator ctxSep1 = null!;
    private System.Windows.Forms.ToolStripMenuItem ctxDelete = null!;
    private System.Windows.Forms.ToolStripMenuItem ctxCopy = null!;
    private System.Windows.Forms.ListView lvNotes = null!;
    private System.Windows.Forms.ColumnHeader colTitle = null!;
    private System.Windows.Forms.ColumnHeader colModified = null!;
    private System.Windows.Forms.ColumnHeader colCategories = null!;
    private System.Windows.Forms.ImageList imgNoteColors = null!;
    private System.Windows.Forms.Label lblFolderTitle = null!;
    private System.Windows.Forms.Timer reloadTimer = null!;
    private System.Windows.Forms.Timer timerPeriodicRefresh = null!;
    private System.Windows.Forms.ToolTip toolTip = null!;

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
        toolTip = new System.Windows.Forms.ToolTip(components);
        toolStrip = new System.Windows.Forms.ToolStrip();
        btnNewNote = new System.Windows.Forms.ToolStripButton();
        sep1 = new System.Windows.Forms.ToolStripSeparator();
        btnOpen = new System.Windows.Forms.ToolStripButton();
        btnDelete = new System.Windows.Forms.ToolStripButton();
        sep2 = new System.Windows.Forms.ToolStripSeparator();
        ddColor = new System.Windows.Forms.ToolStripDropDownButton();
        mnuColorYellow = new System.Windows.Forms.ToolStripMenuItem();
        mnuColorBlue = new System.Windows.Forms.ToolStripMenuItem();
        mnuColorGreen = new System.Windows.Forms.ToolStripMenuItem();
        mnuColorPink = new System.Windows.Forms.ToolStripMenuItem();
        mnuColorPurple = new System.Windows.Forms.ToolStripMenuItem();
        mnuColorWhite = new System.Windows.Forms.ToolStripMenuItem();
        ddCategorize = new System.Windows.Forms.ToolStripDropDownButton();
        mnuCategoryPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        sep3 = new System.Windows.Forms.ToolStripSeparator();
        btnViewTiles = new System.Windows.Forms.ToolStripButton();
        btnViewList = new System.Windows.Forms.ToolStripButton();
        sep4 = new System.Windows.Forms.ToolStripSeparator();
        btnNewFolder = new System.Windows.Forms.ToolStripButton();
        splitMain = new System.Windows.Forms.SplitContainer();
        tvFolders = new System.Windows.Forms.TreeView();
        ctxFolder = new System.Windows.Forms.ContextMenuStrip(components);
        ctxNewFolder = new System.Windows.Forms.ToolStripMenuItem();
        ctxRenameFolder = new System.Windows.Forms.ToolStripMenuItem();
        ctxDeleteFolder = new System.Windows.Forms.ToolStripMenuItem();
        imgTree = new System.Windows.Forms.ImageList(components);
        noteTiles = new NoteTileView();
        ctxNote = new System.Windows.Forms.ContextMenuStrip(components);
        ctxOpen = new System.Windows.Forms.ToolStripMenuItem();
        ctxCopy = new System.Windows.Forms.ToolStripMenuItem();
        ctxSep1 = new System.Windows.Forms.ToolStripSeparator();
        ctxDelete = new System.Windows.Forms.ToolStripMenuItem();
        lvNotes = new System.Windows.Forms.ListView();
        colTitle = new System.Windows.Forms.ColumnHeader();
        colModified = new System.Windows.Forms.ColumnHeader();
        colCategories = new System.Windows.Forms.ColumnHeader();
        imgNoteColors = new System.Windows.Forms.ImageList(components);
        lblFolderTitle = new System.Windows.Forms.Label();
        reloadTimer = new System.Windows.Forms.Timer(components);
        timerPeriodicRefresh = new System.Windows.Forms.Timer(components);
        toolStrip.SuspendLayout();
        splitMain.Panel1.SuspendLayout();
        splitMain.Panel2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)splitMain).BeginInit();
        splitMain.SuspendLayout();
        ctxFolder.SuspendLayout();
        ctxNote.SuspendLayout();
        SuspendLayout();
        // 
        // toolStrip
        // 
        toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnNewNote, sep1, btnOpen, btnDelete, sep2, ddColor, ddCategorize, sep3, btnViewTiles, btnViewList, sep4, btnNewFolder });
        toolStrip.Location = new System.Drawing.Point(0, 0);
        toolStrip.Name = "toolStrip";
        toolStrip.Padding = new System.Windows.Forms.Padding(6, 2, 6, 2);
        toolStrip.Size = new System.Drawing.Size(900, 58);
        toolStrip.TabIndex = 0;
        // 
        // btnNewNote
        // 
        btnNewNote.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        btnNewNote.Name = "btnNewNote";
        btnNewNote.Size = new System.Drawing.Size(72, 51);
        btnNewNote.Text = "Neue Notiz";
        btnNewNote.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        btnNewNote.ToolTipText = "Neue Notiz (Strg+N)";
        btnNewNote.Click += btnNewNote_Click;
        // 
        // sep1
        // 
        sep1.Name = "sep1";
        sep1.Size = new System.Drawing.Size(6, 54);
        // 
        // btnOpen
        // 
        btnOpen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new System.Drawing.Size(50, 51);
        btnOpen.Text = "Öffnen";
        btnOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        btnOpen.ToolTipText = "Ausgewählte Notizen öffnen (Eingabe)";
        btnOpen.Click += btnOpen_Click;
        // 
        // btnDelete
        // 
        btnDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new System.Drawing.Size(52, 51);
        btnDelete.Text = "Löschen";
        btnDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        btnDelete.ToolTipText = "Ausgewählte Notizen löschen (Entf)";
        btnDelete.Click += btnDelete_Click;
        // 
        // sep2
        // 
        sep2.Name = "sep2";
        sep2.Size = new System.Drawing.Size(6, 54);
        // 
        // ddColor
        // 
        ddColor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuColorYellow, mnuColorBlue, mnuColorGreen, mnuColorPink, mnuColorPurple, mnuColorWhite });
        ddColor.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        ddColor.Name = "ddColor";
        ddColor.Size = new System.Drawing.Size(51, 51);
        ddColor.Text = "Farbe";
        ddColor.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        ddColor.ToolTipText = "Farbe der ausgewählten Notizen";
        // 
        // mnuColorYellow
        // 
        mnuColorYellow.Name = "mnuColorYellow";
        mnuColorYellow.Size = new System.Drawing.Size(180, 22);
        mnuColorYellow.Text = "Gelb";
        mnuColorYellow.ToolTipText = "Notiz gelb färben";
        mnuColorYellow.Click += mnuColor_Click;
        // 
        // mnuColorBlue
        // 
        mnuColorBlue.Name = "mnuColorBlue";
        mnuColorBlue.Size = new System.Drawing.Size(180, 22);
        mnuColorBlue.Text = "Blau";
        mnuColorBlue.ToolTipText = "Notiz blau färben";
        mnuColorBlue.Click += mnuColor_Click;
        // 
        // mnuColorGreen
        // 
        mnuColorGreen.Name = "mnuColorGreen";
        mnuColorGreen.Size = new System.Drawing.Size(180, 22);
        mnuColorGreen.Text = "Grün";
        mnuColorGreen.ToolTipText = "Notiz grün färben";
        mnuColorGreen.Click += mnuColor_Click;
        // 
        // mnuColorPink
        // 
        mnuColorPink.Name = "mnuColorPink";
        mnuColorPink.Size = new System.Drawing.Size(180, 22);
        mnuColorPink.Text = "Rosa";
        mnuColorPink.ToolTipText = "Notiz rosa färben";
        mnuColorPink.Click += mnuColor_Click;
        // 
        // mnuColorPurple
        // 
        mnuColorPurple.Name = "mnuColorPurple";
        mnuColorPurple.Size = new System.Drawing.Size(180, 22);
        mnuColorPurple.Text = "Lila";
        mnuColorPurple.ToolTipText = "Notiz lila färben";
        mnuColorPurple.Click += mnuColor_Click;
        // 
        // mnuColorWhite
        // 
        mnuColorWhite.Name = "mnuColorWhite";
        mnuColorWhite.Size = new System.Drawing.Size(180, 22);
        mnuColorWhite.Text = "Weiß";
        mnuColorWhite.ToolTipText = "Notiz weiß färben";
        mnuColorWhite.Click += mnuColor_Click;
        // 
        // ddCategorize
        // 
        ddCategorize.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuCategoryPlaceholder });
        ddCategorize.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        ddCategorize.Name = "ddCategorize";
        ddCategorize.Size = new System.Drawing.Size(88, 51);
        ddCategorize.Text = "Kategorisieren";
        ddCategorize.ToolTipText = "Ausgewählten Notizen eine Kategorie zuweisen";
        ddCategorize.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        ddCategorize.DropDownOpening += ddCategorize_DropDownOpening;
        // 
        // mnuCategoryPlaceholder
        // 
        mnuCategoryPlaceholder.Enabled = false;
        mnuCategoryPlaceholder.Name = "mnuCategoryPlaceholder";
        mnuCategoryPlaceholder.Size = new System.Drawing.Size(180, 22);
        mnuCategoryPlaceholder.Text = "(keine Kategorien)";
        // 
        // sep3
        // 
        sep3.Name = "sep3";
        sep3.Size = new System.Drawing.Size(6, 54);
        // 
        // btnViewTiles
        // 
        btnViewTiles.Checked = true;
        btnViewTiles.CheckState = System.Windows.Forms.CheckState.Checked;
        btnViewTiles.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        btnViewTiles.Name = "btnViewTiles";
        btnViewTiles.Size = new System.Drawing.Size(50, 51);
        btnViewTiles.Text = "Kacheln";
        btnViewTiles.ToolTipText = "Notizen als Kacheln anzeigen";
        btnViewTiles.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        btnViewTiles.Click += btnViewTiles_Click;
        // 
        // btnViewList
        // 
        btnViewList.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        btnViewList.Name = "btnViewList";
        btnViewList.Size = new System.Drawing.Size(50, 51);
        btnViewList.Text = "Liste";
        btnViewList.ToolTipText = "Notizen als Liste anzeigen";
        btnViewList.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        btnViewList.Click += btnViewList_Click;
        // 
        // sep4
        // 
        sep4.Name = "sep4";
        sep4.Size = new System.Drawing.Size(6, 54);
        // 
        // btnNewFolder
        // 
        btnNewFolder.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
        btnNewFolder.Name = "btnNewFolder";
        btnNewFolder.Size = new System.Drawing.Size(76, 51);
        btnNewFolder.Text = "Neuer Ordner";
        btnNewFolder.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
        btnNewFolder.ToolTipText = "Neuen Notizordner anlegen";
        btnNewFolder.Click += btnNewFolder_Click;
        // 
        // splitMain
        // 
        splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
        splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        splitMain.Location = new System.Drawing.Point(0, 58);
        splitMain.Name = "splitMain";
        // 
        // splitMain.Panel1
        // 
        splitMain.Panel1.Controls.Add(tvFolders);
        // 
        // splitMain.Panel2
        // 
        splitMain.Panel2.Controls.Add(noteTiles);
        splitMain.Panel2.Controls.Add(lvNotes);
        splitMain.Panel2.Controls.Add(lblFolderTitle);
        splitMain.Size = new System.Drawing.Size(900, 542);
        splitMain.SplitterDistance = 220;
        splitMain.SplitterWidth = 3;
        splitMain.TabIndex = 1;
        // 
        // tvFolders
        // 
        tvFolders.BackColor = System.Drawing.Color.FromArgb(247, 248, 248);
        tvFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
        tvFolders.ContextMenuStrip = ctxFolder;
        tvFolders.Dock = System.Windows.Forms.DockStyle.Fill;
        tvFolders.FullRowSelect = true;
        tvFolders.HideSelection = false;
        tvFolders.ImageIndex = 0;
        tvFolders.ImageList = imgTree;
        tvFolders.ItemHeight = 24;
        tvFolders.Location = new System.Drawing.Point(0, 0);
        tvFolders.Name = "tvFolders";
        tvFolders.SelectedImageIndex = 0;
        tvFolders.ShowLines = false;
        tvFolders.Size = new System.Drawing.Size(220, 542);
        tvFolders.TabIndex = 0;
        tvFolders.AfterSelect += tvFolders_AfterSelect;
        tvFolders.NodeMouseClick += tvFolders_NodeMouseClick;
        toolTip.SetToolTip(tvFolders, "Notizordner – Rechtsklick zeigt weitere Befehle");
        // 
        // ctxFolder
        // 
        ctxFolder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { ctxNewFolder, ctxRenameFolder, ctxDeleteFolder });
        ctxFolder.Name = "ctxFolder";
        ctxFolder.Size = new System.Drawing.Size(180, 70);
        ctxFolder.Opening += ctxFolder_Opening;
        // 
        // ctxNewFolder
        // 
        ctxNewFolder.Name = "ctxNewFolder";
        ctxNewFolder.Size = new System.Drawing.Size(179, 22);
        ctxNewFolder.Text = "Neuer Ordner …";
        ctxNewFolder.ToolTipText = "Neuen Notizordner anlegen";
        ctxNewFolder.Click += btnNewFolder_Click;
        // 
        // ctxRenameFolder
        // 
        ctxRenameFolder.Name = "ctxRenameFolder";
        ctxRenameFolder.Size = new System.Drawing.Size(179, 22);
        ctxRenameFolder.Text = "Umbenennen …";
        ctxRenameFolder.ToolTipText = "Notizordner umbenennen";
        ctxRenameFolder.Click += ctxRenameFolder_Click;
        // 
        // ctxDeleteFolder
        // 
        ctxDeleteFolder.Name = "ctxDeleteFolder";
        ctxDeleteFolder.Size = new System.Drawing.Size(179, 22);
        ctxDeleteFolder.Text = "Ordner löschen";
        ctxDeleteFolder.ToolTipText = "Notizordner samt Notizen löschen";
        ctxDeleteFolder.Click += ctxDeleteFolder_Click;
        // 
        // imgTree
        // 
        imgTree.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        imgTree.ImageSize = new System.Drawing.Size(16, 16);
        imgTree.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // noteTiles
        // 
        noteTiles.AutoScroll = true;
        noteTiles.BackColor = System.Drawing.Color.White;
        noteTiles.ContextMenuStrip = ctxNote;
        noteTiles.Dock = System.Windows.Forms.DockStyle.Fill;
        noteTiles.Location = new System.Drawing.Point(0, 34);
        noteTiles.Name = "noteTiles";
        noteTiles.Size = new System.Drawing.Size(677, 508);
        noteTiles.TabIndex = 1;
        noteTiles.NoteActivated += noteTiles_NoteActivated;
        noteTiles.SelectionChanged += noteTiles_SelectionChanged;
        // 
        // ctxNote
        // 
        ctxNote.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { ctxOpen, ctxCopy, ctxSep1, ctxDelete });
        ctxNote.Name = "ctxNote";
        ctxNote.Size = new System.Drawing.Size(120, 54);
        ctxNote.Opening += ctxNote_Opening;
        // 
        // ctxOpen
        // 
        ctxOpen.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        ctxOpen.Name = "ctxOpen";
        ctxOpen.Size = new System.Drawing.Size(119, 22);
        ctxOpen.Text = "Öffnen";
        ctxOpen.ToolTipText = "Ausgewählte Notizen öffnen (Eingabe)";
        ctxOpen.Click += btnOpen_Click;
        // 
        // ctxCopy
        // 
        ctxCopy.Name = "ctxCopy";
        ctxCopy.ShortcutKeyDisplayString = "Strg+C";
        ctxCopy.Size = new System.Drawing.Size(119, 22);
        ctxCopy.Text = "&Kopieren";
        ctxCopy.ToolTipText = "Ausgewählte Notizen in die Zwischenablage kopieren";
        ctxCopy.Click += ctxCopy_Click;
        // 
        // ctxSep1
        // 
        ctxSep1.Name = "ctxSep1";
        ctxSep1.Size = new System.Drawing.Size(116, 6);
        // 
        // ctxDelete
        // 
        ctxDelete.Name = "ctxDelete";
        ctxDelete.Size = new System.Drawing.Size(119, 22);
        ctxDelete.Text = "Löschen";
        ctxDelete.ToolTipText = "Ausgewählte Notizen löschen (Entf)";
        ctxDelete.Click += btnDelete_Click;
        // 
        // lvNotes
        // 
        lvNotes.BorderStyle = System.Windows.Forms.BorderStyle.None;
        lvNotes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colTitle, colModified, colCategories });
        lvNotes.ContextMenuStrip = ctxNote;
        lvNotes.Dock = System.Windows.Forms.DockStyle.Fill;
        lvNotes.FullRowSelect = true;
        lvNotes.HideSelection = false;
        lvNotes.Location = new System.Drawing.Point(0, 34);
        lvNotes.Name = "lvNotes";
        lvNotes.Size = new System.Drawing.Size(677, 508);
        lvNotes.SmallImageList = imgNoteColors;
        lvNotes.TabIndex = 2;
        lvNotes.UseCompatibleStateImageBehavior = false;
        lvNotes.View = System.Windows.Forms.View.Details;
        lvNotes.Visible = false;
        lvNotes.ColumnClick += lvNotes_ColumnClick;
        lvNotes.SelectedIndexChanged += lvNotes_SelectedIndexChanged;
        lvNotes.DoubleClick += lvNotes_DoubleClick;
        toolTip.SetToolTip(lvNotes, "Notizen – Doppelklick öffnet, Klick auf einen Spaltenkopf sortiert");
        // 
        // colTitle
        // 
        colTitle.Text = "Titel";
        colTitle.Width = 360;
        // 
        // colModified
        // 
        colModified.Text = "Geändert";
        colModified.Width = 130;
        // 
        // colCategories
        // 
        colCategories.Text = "Kategorien";
        colCategories.Width = 160;
        // 
        // imgNoteColors
        // 
        imgNoteColors.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        imgNoteColors.ImageSize = new System.Drawing.Size(16, 16);
        imgNoteColors.TransparentColor = System.Drawing.Color.Transparent;
        // 
        // lblFolderTitle
        // 
        lblFolderTitle.BackColor = System.Drawing.Color.White;
        lblFolderTitle.Dock = System.Windows.Forms.DockStyle.Top;
        lblFolderTitle.Font = new System.Drawing.Font("Segoe UI Semilight", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        lblFolderTitle.ForeColor = System.Drawing.Color.FromArgb(0, 84, 78);
        lblFolderTitle.Location = new System.Drawing.Point(0, 0);
        lblFolderTitle.Name = "lblFolderTitle";
        lblFolderTitle.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
        lblFolderTitle.Size = new System.Drawing.Size(677, 34);
        lblFolderTitle.TabIndex = 0;
        lblFolderTitle.Text = "Notizen";
        lblFolderTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // reloadTimer
        // 
        reloadTimer.Interval = 300;
        reloadTimer.Tick += reloadTimer_Tick;
        timerPeriodicRefresh.Interval = 60000;
        timerPeriodicRefresh.Tick += timerPeriodicRefresh_Tick;
        // 
        // NotesModuleView
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        BackColor = System.Drawing.Color.White;
        Controls.Add(splitMain);
        Controls.Add(toolStrip);
        Name = "NotesModuleView";
        Size = new System.Drawing.Size(900, 600);
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        splitMain.Panel1.ResumeLayout(false);
        splitMain.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitMain).EndInit();
        splitMain.ResumeLayout(false);
        ctxFolder.ResumeLayout(false);
        ctxNote.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

}
