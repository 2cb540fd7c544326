using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MongoDB.Driver;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI
{
    public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
    {
        /// <summary>
        /// Builds all controls with layout suspended until the end; toolbar, context menu and
        /// reading-pane events share handlers, so one handler serves several entry points.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new System.Windows.Forms.ToolTip(components);
            toolStrip = new System.Windows.Forms.ToolStrip();
            btnNewMail = new System.Windows.Forms.ToolStripButton();
            sepTool1 = new System.Windows.Forms.ToolStripSeparator();
            btnDelete = new System.Windows.Forms.ToolStripButton();
            btnArchive = new System.Windows.Forms.ToolStripButton();
            sepTool2 = new System.Windows.Forms.ToolStripSeparator();
            btnReply = new System.Windows.Forms.ToolStripButton();
            btnReplyAll = new System.Windows.Forms.ToolStripButton();
            btnForward = new System.Windows.Forms.ToolStripButton();
            sepTool3 = new System.Windows.Forms.ToolStripSeparator();
            btnMove = new System.Windows.Forms.ToolStripDropDownButton();
            btnCategorize = new System.Windows.Forms.ToolStripDropDownButton();
            btnFlag = new System.Windows.Forms.ToolStripSplitButton();
            mnuFlagSet = new System.Windows.Forms.ToolStripMenuItem();
            mnuFlagComplete = new System.Windows.Forms.ToolStripMenuItem();
            mnuFlagClear = new System.Windows.Forms.ToolStripMenuItem();
            sepFlag = new System.Windows.Forms.ToolStripSeparator();
            mnuFlagToday = new System.Windows.Forms.ToolStripMenuItem();
            mnuFlagTomorrow = new System.Windows.Forms.ToolStripMenuItem();
            mnuFlagThisWeek = new System.Windows.Forms.ToolStripMenuItem();
            mnuFlagNextWeek = new System.Windows.Forms.ToolStripMenuItem();
            mnuFlagPickDate = new System.Windows.Forms.ToolStripMenuItem();
            btnCreateTask = new System.Windows.Forms.ToolStripButton();
            btnReadUnread = new System.Windows.Forms.ToolStripButton();
            sepTool4 = new System.Windows.Forms.ToolStripSeparator();
            btnSync = new System.Windows.Forms.ToolStripButton();
            splitMain = new System.Windows.Forms.SplitContainer();
            folderTree = new System.Windows.Forms.TreeView();
            splitList = new System.Windows.Forms.SplitContainer();
            messageList = new MessageListView();
            panelListHeader = new System.Windows.Forms.Panel();
            lblFolder = new System.Windows.Forms.Label();
            toolFilter = new System.Windows.Forms.ToolStrip();
            btnScope = new System.Windows.Forms.ToolStripDropDownButton();
            mnuScopeFolder = new System.Windows.Forms.ToolStripMenuItem();
            mnuScopeSubfolders = new System.Windows.Forms.ToolStripMenuItem();
            mnuScopeMailbox = new System.Windows.Forms.ToolStripMenuItem();
            mnuScopeAll = new System.Windows.Forms.ToolStripMenuItem();
            sepScope = new System.Windows.Forms.ToolStripSeparator();
            mnuScopeIncludeDeleted = new System.Windows.Forms.ToolStripMenuItem();
            mnuScopeAttachments = new System.Windows.Forms.ToolStripMenuItem();
            btnFilter = new System.Windows.Forms.ToolStripDropDownButton();
            mnuFilterAll = new System.Windows.Forms.ToolStripMenuItem();
            mnuFilterUnread = new System.Windows.Forms.ToolStripMenuItem();
            mnuFilterFlagged = new System.Windows.Forms.ToolStripMenuItem();
            mnuFilterAttachments = new System.Windows.Forms.ToolStripMenuItem();
            btnSort = new System.Windows.Forms.ToolStripDropDownButton();
            mnuSortDate = new System.Windows.Forms.ToolStripMenuItem();
            mnuSortFrom = new System.Windows.Forms.ToolStripMenuItem();
            mnuSortSubject = new System.Windows.Forms.ToolStripMenuItem();
            mnuSortSize = new System.Windows.Forms.ToolStripMenuItem();
            mnuSortFlag = new System.Windows.Forms.ToolStripMenuItem();
            sepSort = new System.Windows.Forms.ToolStripSeparator();
            mnuSortDescending = new System.Windows.Forms.ToolStripMenuItem();
            readingPane = new ReadingPane();
            ctxMessage = new System.Windows.Forms.ContextMenuStrip(components);
            mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
            mnuReply = new System.Windows.Forms.ToolStripMenuItem();
            mnuReplyAll = new System.Windows.Forms.ToolStripMenuItem();
            mnuForward = new System.Windows.Forms.ToolStripMenuItem();
            mnuForwardAttachment = new System.Windows.Forms.ToolStripMenuItem();
            sepCtx1 = new System.Windows.Forms.ToolStripSeparator();
            mnuShowTopic = new System.Windows.Forms.ToolStripMenuItem();
            mnuShowContact = new System.Windows.Forms.ToolStripMenuItem();
            mnuShowAll = new System.Windows.Forms.ToolStripMenuItem();
            sepCtx6 = new System.Windows.Forms.ToolStripSeparator();
            mnuMarkRead = new System.Windows.Forms.ToolStripMenuItem();
            mnuMarkUnread = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlag = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlagComplete = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlagClear = new System.Windows.Forms.ToolStripMenuItem();
            sepCtxFlag = new System.Windows.Forms.ToolStripSeparator();
            mnuCtxFlagToday = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlagTomorrow = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlagThisWeek = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlagNextWeek = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxFlagPickDate = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxCategorize = new System.Windows.Forms.ToolStripMenuItem();
            sepCtx2 = new System.Windows.Forms.ToolStripSeparator();
            mnuMoveTo = new System.Windows.Forms.ToolStripMenuItem();
            mnuMoveDefault = new System.Windows.Forms.ToolStripMenuItem();
            mnuChangeDefault = new System.Windows.Forms.ToolStripMenuItem();
            mnuCopyTo = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxArchive = new System.Windows.Forms.ToolStripMenuItem();
            mnuCtxJunk = new System.Windows.Forms.ToolStripMenuItem();
            mnuAllInboxesHide = new System.Windows.Forms.ToolStripMenuItem();
            sepCtx3 = new System.Windows.Forms.ToolStripSeparator();
            mnuCreateTask = new System.Windows.Forms.ToolStripMenuItem();
            mnuCreateAppointment = new System.Windows.Forms.ToolStripMenuItem();
            mnuCreateContact = new System.Windows.Forms.ToolStripMenuItem();
            mnuSalutation = new System.Windows.Forms.ToolStripMenuItem();
            mnuCreateRule = new System.Windows.Forms.ToolStripMenuItem();
            mnuResend = new System.Windows.Forms.ToolStripMenuItem();
            mnuExternalCommands = new System.Windows.Forms.ToolStripMenuItem();
            sepCtx4 = new System.Windows.Forms.ToolStripSeparator();
            mnuCopyItems = new System.Windows.Forms.ToolStripMenuItem();
            mnuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            mnuPrint = new System.Windows.Forms.ToolStripMenuItem();
            sepCtx5 = new System.Windows.Forms.ToolStripSeparator();
            mnuCtxDelete = new System.Windows.Forms.ToolStripMenuItem();
            mnuDeletePermanent = new System.Windows.Forms.ToolStripMenuItem();
            ctxFolder = new System.Windows.Forms.ContextMenuStrip(components);
            ctxListHeader = new System.Windows.Forms.ContextMenuStrip(components);
            mnuHeaderGroups = new System.Windows.Forms.ToolStripMenuItem();
            sepHeader1 = new System.Windows.Forms.ToolStripSeparator();
            mnuHeaderCustomize = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderNew = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderRename = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderDelete = new System.Windows.Forms.ToolStripMenuItem();
            sepFolder1 = new System.Windows.Forms.ToolStripSeparator();
            mnuFolderMarkAllRead = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderMarkReadMode = new System.Windows.Forms.ToolStripMenuItem();
            mnuMarkReadDefault = new System.Windows.Forms.ToolStripMenuItem();
            mnuMarkReadDelay = new System.Windows.Forms.ToolStripMenuItem();
            mnuMarkReadImmediately = new System.Windows.Forms.ToolStripMenuItem();
            mnuMarkReadOnOpen = new System.Windows.Forms.ToolStripMenuItem();
            mnuMarkReadNever = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderEmpty = new System.Windows.Forms.ToolStripMenuItem();
            sepFolder2 = new System.Windows.Forms.ToolStripSeparator();
            mnuFolderFavorite = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderAllInboxes = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderAllInboxesColor = new System.Windows.Forms.ToolStripMenuItem();
            mnuAllInboxesColorChoose = new System.Windows.Forms.ToolStripMenuItem();
            mnuAllInboxesColorNone = new System.Windows.Forms.ToolStripMenuItem();
            colorDialog = new System.Windows.Forms.ColorDialog();
            sepFolder3 = new System.Windows.Forms.ToolStripSeparator();
            mnuFolderSync = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderImport = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderAccount = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderShowEmpty = new System.Windows.Forms.ToolStripMenuItem();
            sepFolder4 = new System.Windows.Forms.ToolStripSeparator();
            mnuFolderMoveUp = new System.Windows.Forms.ToolStripMenuItem();
            mnuFolderMoveDown = new System.Windows.Forms.ToolStripMenuItem();
            imageListFolders = new System.Windows.Forms.ImageList(components);
            timerMarkRead = new System.Windows.Forms.Timer(components);
            timerReload = new System.Windows.Forms.Timer(components);
            timerPeriodicRefresh = new System.Windows.Forms.Timer(components);
            toolStrip.SuspendLayout();
            ((ISupportInitialize)splitMain).BeginInit();
            splitMain.Panel1.SuspendLayout();
            splitMain.Panel2.SuspendLayout();
            splitMain.SuspendLayout();
            ((ISupportInitialize)splitList).BeginInit();
            splitList.Panel1.SuspendLayout();
            splitList.Panel2.SuspendLayout();
            splitList.SuspendLayout();
            panelListHeader.SuspendLayout();
            toolFilter.SuspendLayout();
            ctxMessage.SuspendLayout();
            ctxFolder.SuspendLayout();
            ctxListHeader.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip
            // 
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.ImageScalingSize = new Size(32, 32);
            toolStrip.Items.AddRange(new ToolStripItem[] { btnNewMail, sepTool1, btnDelete, btnArchive, sepTool2, btnReply, btnReplyAll, btnForward, sepTool3, btnMove, btnCategorize, btnFlag, btnCreateTask, btnReadUnread, sepTool4, btnSync });
            toolStrip.Location = new Point(0, 0);
            toolStrip.Name = "toolStrip";
            toolStrip.Padding = new Padding(6, 2, 6, 2);
            toolStrip.Size = new Size(1200, 58);
            toolStrip.TabIndex = 0;
            // 
            // btnNewMail
            // 
            btnNewMail.ImageScaling = ToolStripItemImageScaling.None;
            btnNewMail.Name = "btnNewMail";
            btnNewMail.Size = new Size(76, 51);
            btnNewMail.Text = "Neue E-Mail";
            btnNewMail.TextImageRelation = TextImageRelation.ImageAboveText;
            btnNewMail.ToolTipText = "Neue E-Mail (Strg+N)";
            btnNewMail.Click += btnNewMail_Click;
            // 
            // sepTool1
            // 
            sepTool1.Name = "sepTool1";
            sepTool1.Size = new Size(6, 54);
            // 
            // btnDelete
            // 
            btnDelete.ImageScaling = ToolStripItemImageScaling.None;
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new Size(52, 51);
            btnDelete.Text = "Löschen";
            btnDelete.TextImageRelation = TextImageRelation.ImageAboveText;
            btnDelete.ToolTipText = "Löschen (Entf)";
            btnDelete.Click += btnDelete_Click;
            // 
            // btnArchive
            // 
            btnArchive.ImageScaling = ToolStripItemImageScaling.None;
            btnArchive.Name = "btnArchive";
            btnArchive.Size = new Size(52, 51);
            btnArchive.Text = "Archivieren";
            btnArchive.TextImageRelation = TextImageRelation.ImageAboveText;
            btnArchive.ToolTipText = "In den Archivordner verschieben (Rücktaste)";
            btnArchive.Click += btnArchive_Click;
            // 
            // sepTool2
            // 
            sepTool2.Name = "sepTool2";
            sepTool2.Size = new Size(6, 54);
            // 
            // btnReply
            // 
            btnReply.ImageScaling = ToolStripItemImageScaling.None;
            btnReply.Name = "btnReply";
            btnReply.Size = new Size(66, 51);
            btnReply.Text = "Antworten";
            btnReply.TextImageRelation = TextImageRelation.ImageAboveText;
            btnReply.ToolTipText = "Antworten (Strg+R)";
            btnReply.Click += btnReply_Click;
            // 
            // btnReplyAll
            // 
            btnReplyAll.ImageScaling = ToolStripItemImageScaling.None;
            btnReplyAll.Name = "btnReplyAll";
            btnReplyAll.Size = new Size(94, 51);
            btnReplyAll.Text = "Allen antworten";
            btnReplyAll.TextImageRelation = TextImageRelation.ImageAboveText;
            btnReplyAll.ToolTipText = "Allen antworten (Strg+Umschalt+R)";
            btnReplyAll.Click += btnReplyAll_Click;
            // 
            // btnForward
            // 
            btnForward.ImageScaling = ToolStripItemImageScaling.None;
            btnForward.Name = "btnForward";
            btnForward.Size = new Size(74, 51);
            btnForward.Text = "Weiterleiten";
            btnForward.TextImageRelation = TextImageRelation.ImageAboveText;
            btnForward.ToolTipText = "Weiterleiten (Strg+F)";
            btnForward.Click += btnForward_Click;
            // 
            // sepTool3
            // 
            sepTool3.Name = "sepTool3";
            sepTool3.Size = new Size(6, 54);
            // 
            // btnMove
            // 
            btnMove.ImageScaling = ToolStripItemImageScaling.None;
            btnMove.Name = "btnMove";
            btnMove.Size = new Size(76, 51);
            btnMove.Text = "Verschieben";
            btnMove.ToolTipText = "In einen Ordner verschieben (Strg+Umschalt+V)";
            btnMove.TextImageRelation = TextImageRelation.ImageAboveText;
            btnMove.DropDownOpening += btnMove_DropDownOpening;
            // 
            // btnCategorize
            // 
            btnCategorize.ImageScaling = ToolStripItemImageScaling.None;
            btnCategorize.Name = "btnCategorize";
            btnCategorize.Size = new Size(84, 51);
            btnCategorize.Text = "Kategorisieren";
            btnCategorize.ToolTipText = "Ausgewählten Nachrichten eine Kategorie zuweisen";
            btnCategorize.TextImageRelation = TextImageRelation.ImageAboveText;
            btnCategorize.DropDownOpening += btnCategorize_DropDownOpening;
            // 
            // btnFlag
            // 
            btnFlag.DropDownItems.AddRange(new ToolStripItem[] { mnuFlagSet, sepFlag, mnuFlagToday, mnuFlagTomorrow, mnuFlagThisWeek, mnuFlagNextWeek, mnuFlagPickDate, mnuFlagComplete, mnuFlagClear });
            btnFlag.ImageScaling = ToolStripItemImageScaling.None;
            btnFlag.Name = "btnFlag";
            btnFlag.Size = new Size(80, 51);
            btnFlag.Text = "Kennzeichnen";
            btnFlag.ToolTipText = "Zur Nachverfolgung kennzeichnen (Einfg)";
            btnFlag.TextImageRelation = TextImageRelation.ImageAboveText;
            btnFlag.ButtonClick += btnFlag_ButtonClick;
            // 
            // mnuFlagSet
            // 
            mnuFlagSet.Name = "mnuFlagSet";
            mnuFlagSet.Size = new Size(220, 22);
            mnuFlagSet.Text = "&Kennzeichnen";
            mnuFlagSet.ToolTipText = "Nachricht zur Nachverfolgung kennzeichnen (Einfg)";
            mnuFlagSet.Click += mnuFlagSet_Click;
            // 
            // mnuFlagComplete
            // 
            mnuFlagComplete.Name = "mnuFlagComplete";
            mnuFlagComplete.Size = new Size(220, 22);
            mnuFlagComplete.Text = "Als &erledigt markieren";
            mnuFlagComplete.ToolTipText = "Nachverfolgung als erledigt markieren";
            mnuFlagComplete.Click += mnuFlagComplete_Click;
            // 
            // mnuFlagClear
            // 
            mnuFlagClear.Name = "mnuFlagClear";
            mnuFlagClear.Size = new Size(220, 22);
            mnuFlagClear.Text = "Kennzeichnung &löschen";
            mnuFlagClear.ToolTipText = "Kennzeichnung der Nachricht entfernen";
            mnuFlagClear.Click += mnuFlagClear_Click;
            // 
            // sepFlag
            //
            sepFlag.Name = "sepFlag";
            sepFlag.Size = new Size(217, 6);
            // 
            // mnuFlagToday
            //
            mnuFlagToday.Name = "mnuFlagToday";
            mnuFlagToday.Size = new Size(220, 22);
            mnuFlagToday.Text = "Wiedervorlage &heute";
            mnuFlagToday.ToolTipText = "Nachricht heute wieder vorlegen";
            mnuFlagToday.Click += mnuFlagToday_Click;
            // 
            // mnuFlagTomorrow
            //
            mnuFlagTomorrow.Name = "mnuFlagTomorrow";
            mnuFlagTomorrow.Size = new Size(220, 22);
            mnuFlagTomorrow.Text = "Wiedervorlage &morgen";
            mnuFlagTomorrow.ToolTipText = "Nachricht morgen wieder vorlegen";
            mnuFlagTomorrow.Click += mnuFlagTomorrow_Click;
            // 
            // mnuFlagThisWeek
            //
            mnuFlagThisWeek.Name = "mnuFlagThisWeek";
            mnuFlagThisWeek.Size = new Size(220, 22);
            mnuFlagThisWeek.Text = "Wiedervorlage &diese Woche";
            mnuFlagThisWeek.ToolTipText = "Nachricht in dieser Woche wieder vorlegen";
            mnuFlagThisWeek.Click += mnuFlagThisWeek_Click;
            // 
            // mnuFlagNextWeek
            //
            mnuFlagNextWeek.Name = "mnuFlagNextWeek";
            mnuFlagNextWeek.Size = new Size(220, 22);
            mnuFlagNextWeek.Text = "Wiedervorlage &nächste Woche";
            mnuFlagNextWeek.ToolTipText = "Nachricht nächste Woche wieder vorlegen";
            mnuFlagNextWeek.Click += mnuFlagNextWeek_Click;
            // 
            // mnuFlagPickDate
            //
            mnuFlagPickDate.Name = "mnuFlagPickDate";
            mnuFlagPickDate.Size = new Size(220, 22);
            mnuFlagPickDate.Text = "Wiedervorlage &an einem Tag…";
            mnuFlagPickDate.ToolTipText = "Datum für die Wiedervorlage wählen";
            mnuFlagPickDate.Click += mnuFlagPickDate_Click;
            // 
            // btnCreateTask
            // 
            btnCreateTask.ImageScaling = ToolStripItemImageScaling.None;
            btnCreateTask.Name = "btnCreateTask";
            btnCreateTask.Size = new Size(68, 51);
            btnCreateTask.Text = "Aufgabe";
            btnCreateTask.TextImageRelation = TextImageRelation.ImageAboveText;
            btnCreateTask.ToolTipText = "Aus der E-Mail eine Aufgabe erstellen";
            btnCreateTask.Click += mnuCreateTask_Click;
            // 
            // btnReadUnread
            // 
            btnReadUnread.ImageScaling = ToolStripItemImageScaling.None;
            btnReadUnread.Name = "btnReadUnread";
            btnReadUnread.Size = new Size(100, 51);
            btnReadUnread.Text = "Gelesen/Ungelesen";
            btnReadUnread.TextImageRelation = TextImageRelation.ImageAboveText;
            btnReadUnread.ToolTipText = "Als gelesen (Strg+Q) bzw. ungelesen (Strg+U) markieren";
            btnReadUnread.Click += btnReadUnread_Click;
            // 
            // sepTool4
            // 
            sepTool4.Name = "sepTool4";
            sepTool4.Size = new Size(6, 54);
            // 
            // btnSync
            // 
            btnSync.ImageScaling = ToolStripItemImageScaling.None;
            btnSync.Name = "btnSync";
            btnSync.Size = new Size(110, 51);
            btnSync.Text = "Senden/Empfangen";
            btnSync.TextImageRelation = TextImageRelation.ImageAboveText;
            btnSync.ToolTipText = "Alle Ordner senden und empfangen (F9)";
            btnSync.Click += btnSync_Click;
            // 
            // splitMain
            // 
            splitMain.Dock = DockStyle.Fill;
            splitMain.FixedPanel = FixedPanel.Panel1;
            splitMain.Location = new Point(0, 58);
            splitMain.Name = "splitMain";
            // 
            // splitMain.Panel1
            // 
            splitMain.Panel1.Controls.Add(folderTree);
            splitMain.Panel1MinSize = 150;
            // 
            // splitMain.Panel2
            // 
            splitMain.Panel2.Controls.Add(splitList);
            splitMain.Size = new Size(1200, 642);
            splitMain.SplitterDistance = 250;
            splitMain.SplitterWidth = 3;
            splitMain.TabIndex = 1;
            splitMain.SplitterMoving += split_SplitterMoving;
            splitMain.SplitterMoved += splitMain_SplitterMoved;
            // 
            // folderTree
            // 
            folderTree.AllowDrop = true;
            folderTree.BackColor = Color.FromArgb(247, 248, 248);
            folderTree.BorderStyle = BorderStyle.None;
            folderTree.Dock = DockStyle.Fill;
            folderTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            folderTree.FullRowSelect = true;
            folderTree.HideSelection = false;
            folderTree.ImageIndex = 0;
            folderTree.ImageList = imageListFolders;
            folderTree.Indent = 14;
            folderTree.ItemHeight = 26;
            folderTree.Location = new Point(0, 0);
            folderTree.Name = "folderTree";
            folderTree.SelectedImageIndex = 0;
            folderTree.ShowLines = false;
            folderTree.Size = new Size(250, 642);
            folderTree.TabIndex = 0;
            folderTree.AfterSelect += folderTree_AfterSelect;
            folderTree.AfterExpand += folderTree_AfterExpand;
            folderTree.AfterCollapse += folderTree_AfterCollapse;
            folderTree.DrawNode += folderTree_DrawNode;
            folderTree.NodeMouseClick += folderTree_NodeMouseClick;
            folderTree.DragDrop += folderTree_DragDrop;
            folderTree.DragOver += folderTree_DragOver;
            folderTree.DragLeave += folderTree_DragLeave;
            folderTree.ItemDrag += folderTree_ItemDrag;
            toolTip.SetToolTip(folderTree, "Ordner – Rechtsklick zeigt weitere Befehle");
            // 
            // splitList
            // 
            splitList.Dock = DockStyle.Fill;
            splitList.FixedPanel = FixedPanel.Panel1;
            splitList.Location = new Point(0, 0);
            splitList.Name = "splitList";
            // 
            // splitList.Panel1
            // 
            splitList.Panel1.Controls.Add(messageList);
            splitList.Panel1.Controls.Add(panelListHeader);
            splitList.Panel1MinSize = 200;
            // 
            // splitList.Panel2
            // 
            splitList.Panel2.Controls.Add(readingPane);
            splitList.Panel2MinSize = 200;
            splitList.Size = new Size(947, 642);
            splitList.SplitterDistance = 400;
            splitList.SplitterWidth = 3;
            splitList.TabIndex = 0;
            splitList.SplitterMoving += split_SplitterMoving;
            splitList.SplitterMoved += splitList_SplitterMoved;
            // 
            // messageList
            // 
            messageList.BackColor = Color.White;
            messageList.Dock = DockStyle.Fill;
            messageList.Location = new Point(0, 36);
            messageList.Name = "messageList";
            messageList.Size = new Size(400, 606);
            messageList.TabIndex = 1;
            messageList.SelectionChanged += messageList_SelectionChanged;
            messageList.ItemActivated += messageList_ItemActivated;
            messageList.FlagClicked += messageList_FlagClicked;
            messageList.ReadToggleClicked += messageList_ReadToggleClicked;
            messageList.ContextMenuRequested += messageList_ContextMenuRequested;
            messageList.FooterClicked += messageList_FooterClicked;
            messageList.HeaderContextMenuRequested += messageList_HeaderContextMenuRequested;
            messageList.ViewChanged += messageList_ViewChanged;
            // 
            // panelListHeader
            // 
            panelListHeader.BackColor = Color.White;
            panelListHeader.Controls.Add(lblFolder);
            panelListHeader.Controls.Add(toolFilter);
            panelListHeader.Dock = DockStyle.Top;
            panelListHeader.Location = new Point(0, 0);
            panelListHeader.Name = "panelListHeader";
            panelListHeader.Size = new Size(400, 36);
            panelListHeader.TabIndex = 0;
            // 
            // lblFolder
            // 
            lblFolder.AutoEllipsis = true;
            lblFolder.Dock = DockStyle.Fill;
            lblFolder.Font = new Font("Segoe UI Semibold", 11.25F, FontStyle.Regular, GraphicsUnit.Point);
            lblFolder.Location = new Point(0, 0);
            lblFolder.Name = "lblFolder";
            lblFolder.Padding = new Padding(10, 0, 0, 0);
            lblFolder.Size = new Size(180, 36);
            lblFolder.TabIndex = 0;
            lblFolder.Text = "Posteingang";
            lblFolder.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // toolFilter
            // 
            toolFilter.BackColor = Color.White;
            toolFilter.Dock = DockStyle.Right;
            toolFilter.GripStyle = ToolStripGripStyle.Hidden;
            toolFilter.Items.AddRange(new ToolStripItem[] { btnScope, btnFilter, btnSort });
            toolFilter.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolFilter.Location = new Point(180, 0);
            toolFilter.Name = "toolFilter";
            toolFilter.Size = new Size(220, 36);
            toolFilter.TabIndex = 1;
            // 
            // btnScope
            // 
            btnScope.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnScope.DropDownItems.AddRange(new ToolStripItem[] { mnuScopeFolder, mnuScopeSubfolders, mnuScopeMailbox, mnuScopeAll, sepScope, mnuScopeIncludeDeleted, mnuScopeAttachments });
            btnScope.Name = "btnScope";
            btnScope.Size = new Size(60, 33);
            btnScope.Text = "Ordner";
            btnScope.ToolTipText = "Bereich, in dem gesucht wird";
            // 
            // mnuScopeFolder
            // 
            mnuScopeFolder.Checked = true;
            mnuScopeFolder.CheckState = CheckState.Checked;
            mnuScopeFolder.Name = "mnuScopeFolder";
            mnuScopeFolder.Size = new Size(250, 22);
            mnuScopeFolder.Text = "Aktueller Ordner";
            mnuScopeFolder.ToolTipText = "Nur im aktuellen Ordner suchen";
            mnuScopeFolder.Click += mnuScope_Click;
            // 
            // mnuScopeSubfolders
            // 
            mnuScopeSubfolders.Name = "mnuScopeSubfolders";
            mnuScopeSubfolders.Size = new Size(250, 22);
            mnuScopeSubfolders.Text = "Dieser Ordner und Unterordner";
            mnuScopeSubfolders.ToolTipText = "Im aktuellen Ordner und seinen Unterordnern suchen";
            mnuScopeSubfolders.Click += mnuScope_Click;
            // 
            // mnuScopeMailbox
            // 
            mnuScopeMailbox.Name = "mnuScopeMailbox";
            mnuScopeMailbox.Size = new Size(250, 22);
            mnuScopeMailbox.Text = "Aktuelles Postfach";
            mnuScopeMailbox.ToolTipText = "Im ganzen aktuellen Postfach suchen";
            mnuScopeMailbox.Click += mnuScope_Click;
            // 
            // mnuScopeAll
            // 
            mnuScopeAll.Name = "mnuScopeAll";
            mnuScopeAll.Size = new Size(250, 22);
            mnuScopeAll.Text = "Alle Postfächer";
            mnuScopeAll.ToolTipText = "In allen Postfächern suchen";
            mnuScopeAll.Click += mnuScope_Click;
            // 
            // sepScope
            // 
            sepScope.Name = "sepScope";
            sepScope.Size = new Size(247, 6);
            // 
            // mnuScopeIncludeDeleted
            // 
            mnuScopeIncludeDeleted.Name = "mnuScopeIncludeDeleted";
            mnuScopeIncludeDeleted.Size = new Size(250, 22);
            mnuScopeIncludeDeleted.Text = "Gelöschte Elemente einbeziehen";
            mnuScopeIncludeDeleted.ToolTipText = "Bei der Suche in Postfächern auch den Ordner „Gelöschte Elemente“ durchsuchen";
            mnuScopeIncludeDeleted.Click += mnuScopeIncludeDeleted_Click;
            // 
            // mnuScopeAttachments
            // 
            mnuScopeAttachments.Name = "mnuScopeAttachments";
            mnuScopeAttachments.Size = new Size(250, 22);
            mnuScopeAttachments.Text = "In Anhängen suchen";
            mnuScopeAttachments.ToolTipText = "Bei der Suche auch den Text von Anhängen durchsuchen (PDF, Word, Excel, PowerPoint, Text)";
            mnuScopeAttachments.Click += mnuScopeAttachments_Click;
            // 
            // btnFilter
            // 
            btnFilter.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnFilter.DropDownItems.AddRange(new ToolStripItem[] { mnuFilterAll, mnuFilterUnread, mnuFilterFlagged, mnuFilterAttachments });
            btnFilter.Name = "btnFilter";
            btnFilter.Size = new Size(40, 33);
            btnFilter.Text = "Alle";
            btnFilter.ToolTipText = "Nachrichtenliste filtern";
            // 
            // mnuFilterAll
            // 
            mnuFilterAll.Checked = true;
            mnuFilterAll.CheckState = CheckState.Checked;
            mnuFilterAll.Name = "mnuFilterAll";
            mnuFilterAll.Size = new Size(180, 22);
            mnuFilterAll.Text = "Alle";
            mnuFilterAll.ToolTipText = "Alle Nachrichten anzeigen";
            mnuFilterAll.Click += mnuFilter_Click;
            // 
            // mnuFilterUnread
            // 
            mnuFilterUnread.Name = "mnuFilterUnread";
            mnuFilterUnread.Size = new Size(180, 22);
            mnuFilterUnread.Text = "Ungelesen";
            mnuFilterUnread.ToolTipText = "Nur ungelesene Nachrichten anzeigen";
            mnuFilterUnread.Click += mnuFilter_Click;
            // 
            // mnuFilterFlagged
            // 
            mnuFilterFlagged.Name = "mnuFilterFlagged";
            mnuFilterFlagged.Size = new Size(180, 22);
            mnuFilterFlagged.Text = "Gekennzeichnet";
            mnuFilterFlagged.ToolTipText = "Nur gekennzeichnete Nachrichten anzeigen";
            mnuFilterFlagged.Click += mnuFilter_Click;
            // 
            // mnuFilterAttachments
            // 
            mnuFilterAttachments.Name = "mnuFilterAttachments";
            mnuFilterAttachments.Size = new Size(180, 22);
            mnuFilterAttachments.Text = "Mit Anlagen";
            mnuFilterAttachments.ToolTipText = "Nur Nachrichten mit Anlagen anzeigen";
            mnuFilterAttachments.Click += mnuFilter_Click;
            // 
            // btnSort
            // 
            btnSort.DisplayStyle = ToolStripItemDisplayStyle.Text;
            btnSort.DropDownItems.AddRange(new ToolStripItem[] { mnuSortDate, mnuSortFrom, mnuSortSubject, mnuSortSize, mnuSortFlag, sepSort, mnuSortDescending });
            btnSort.Name = "btnSort";
            btnSort.Size = new Size(54, 33);
            btnSort.Text = "Datum";
            btnSort.ToolTipText = "Nachrichtenliste sortieren";
            // 
            // mnuSortDate
            // 
            mnuSortDate.Checked = true;
            mnuSortDate.CheckState = CheckState.Checked;
            mnuSortDate.Name = "mnuSortDate";
            mnuSortDate.Size = new Size(180, 22);
            mnuSortDate.Text = "Datum";
            mnuSortDate.ToolTipText = "Nach Datum sortieren";
            mnuSortDate.Click += mnuSort_Click;
            // 
            // mnuSortFrom
            // 
            mnuSortFrom.Name = "mnuSortFrom";
            mnuSortFrom.Size = new Size(180, 22);
            mnuSortFrom.Text = "Von";
            mnuSortFrom.ToolTipText = "Nach Absender sortieren";
            mnuSortFrom.Click += mnuSort_Click;
            // 
            // mnuSortSubject
            // 
            mnuSortSubject.Name = "mnuSortSubject";
            mnuSortSubject.Size = new Size(180, 22);
            mnuSortSubject.Text = "Betreff";
            mnuSortSubject.ToolTipText = "Nach Betreff sortieren";
            mnuSortSubject.Click += mnuSort_Click;
            // 
            // mnuSortSize
            // 
            mnuSortSize.Name = "mnuSortSize";
            mnuSortSize.Size = new Size(180, 22);
            mnuSortSize.Text = "Größe";
            mnuSortSize.ToolTipText = "Nach Größe sortieren";
            mnuSortSize.Click += mnuSort_Click;
            // 
            // mnuSortFlag
            // 
            mnuSortFlag.Name = "mnuSortFlag";
            mnuSortFlag.Size = new Size(180, 22);
            mnuSortFlag.Text = "Kennzeichnung";
            mnuSortFlag.ToolTipText = "Nach Kennzeichnung sortieren";
            mnuSortFlag.Click += mnuSort_Click;
            // 
            // sepSort
            // 
            sepSort.Name = "sepSort";
            sepSort.Size = new Size(177, 6);
            // 
            // mnuSortDescending
            // 
            mnuSortDescending.Checked = true;
            mnuSortDescending.CheckState = CheckState.Checked;
            mnuSortDescending.Name = "mnuSortDescending";
            mnuSortDescending.Size = new Size(180, 22);
            mnuSortDescending.Text = "Absteigend";
            mnuSortDescending.ToolTipText = "Neueste bzw. größte zuerst";
            mnuSortDescending.Click += mnuSortDescending_Click;
            // 
            // readingPane
            // 
            readingPane.BackColor = Color.White;
            readingPane.Dock = DockStyle.Fill;
            readingPane.Location = new Point(0, 0);
            readingPane.Name = "readingPane";
            readingPane.Size = new Size(544, 642);
            readingPane.TabIndex = 0;
            readingPane.ReplyClicked += btnReply_Click;
            readingPane.ReplyAllClicked += btnReplyAll_Click;
            readingPane.ForwardClicked += btnForward_Click;
            readingPane.ReactClicked += readingPane_ReactClicked;
            readingPane.FollowUpClicked += readingPane_FollowUpClicked;
            readingPane.FollowUpDateClicked += readingPane_FollowUpDateClicked;
            readingPane.TaskFromMailClicked += mnuCreateTask_Click;
            readingPane.CalendarInvitationClicked += readingPane_CalendarInvitationClicked;
            readingPane.CreateContactClicked += readingPane_CreateContactClicked;
            readingPane.QuoteClicked += readingPane_QuoteClicked;
            readingPane.SalutationClicked += readingPane_SalutationClicked;
            readingPane.ContactRequested += readingPane_ContactRequested;
            // 
            // ctxMessage
            // 
            ctxMessage.Items.AddRange(new ToolStripItem[] { mnuOpen, mnuReply, mnuReplyAll, mnuForward, mnuForwardAttachment, sepCtx1, mnuShowTopic, mnuShowContact, mnuShowAll, sepCtx6, mnuMarkRead, mnuMarkUnread, mnuCtxFlag, mnuCtxCategorize, sepCtx2, mnuMoveTo, mnuMoveDefault, mnuChangeDefault, mnuCopyTo, mnuCtxArchive, mnuCtxJunk, mnuAllInboxesHide, sepCtx3, mnuCreateTask, mnuCreateAppointment, mnuCreateContact, mnuSalutation, mnuCreateRule, mnuResend, mnuExternalCommands, sepCtx4, mnuCopyItems, mnuSaveAs, mnuPrint, sepCtx5, mnuCtxDelete, mnuDeletePermanent });
            ctxMessage.Name = "ctxMessage";
            ctxMessage.Size = new Size(260, 530);
            ctxMessage.Opening += ctxMessage_Opening;
            // 
            // mnuOpen
            // 
            mnuOpen.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            mnuOpen.Name = "mnuOpen";
            mnuOpen.ShortcutKeyDisplayString = "Eingabe";
            mnuOpen.Size = new Size(259, 22);
            mnuOpen.Text = "Ö&ffnen";
            mnuOpen.ToolTipText = "Nachricht im eigenen Fenster öffnen (Strg+O)";
            mnuOpen.Click += mnuOpen_Click;
            // 
            // mnuReply
            // 
            mnuReply.Name = "mnuReply";
            mnuReply.ShortcutKeyDisplayString = "Strg+R";
            mnuReply.Size = new Size(259, 22);
            mnuReply.Text = "&Antworten";
            mnuReply.ToolTipText = "Antworten (Strg+R)";
            mnuReply.Click += btnReply_Click;
            // 
            // mnuReplyAll
            // 
            mnuReplyAll.Name = "mnuReplyAll";
            mnuReplyAll.ShortcutKeyDisplayString = "Strg+Umschalt+R";
            mnuReplyAll.Size = new Size(259, 22);
            mnuReplyAll.Text = "A&llen antworten";
            mnuReplyAll.ToolTipText = "Allen antworten (Strg+Umschalt+R)";
            mnuReplyAll.Click += btnReplyAll_Click;
            // 
            // mnuForward
            // 
            mnuForward.Name = "mnuForward";
            mnuForward.ShortcutKeyDisplayString = "Strg+F";
            mnuForward.Size = new Size(259, 22);
            mnuForward.Text = "&Weiterleiten";
            mnuForward.ToolTipText = "Weiterleiten (Strg+F)";
            mnuForward.Click += btnForward_Click;
            // 
            // mnuForwardAttachment
            // 
            mnuForwardAttachment.Name = "mnuForwardAttachment";
            mnuForwardAttachment.Size = new Size(259, 22);
            mnuForwardAttachment.Text = "Als &Anlage weiterleiten";
            mnuForwardAttachment.ToolTipText = "Nachricht als Anlage weiterleiten (Strg+Alt+F)";
            mnuForwardAttachment.Click += mnuForwardAttachment_Click;
            // 
            // sepCtx1
            // 
            sepCtx1.Name = "sepCtx1";
            sepCtx1.Size = new Size(256, 6);
            // 
            // mnuShowTopic
            // 
            mnuShowTopic.Name = "mnuShowTopic";
            mnuShowTopic.Size = new Size(259, 22);
            mnuShowTopic.Text = "Korres&pondenz zu diesem Thema";
            mnuShowTopic.ToolTipText = "Alle Nachrichten mit diesem Gegenüber zum selben Thema aus allen Ordnern zeigen";
            mnuShowTopic.Click += mnuShowTopic_Click;
            // 
            // mnuShowContact
            // 
            mnuShowContact.Name = "mnuShowContact";
            mnuShowContact.Size = new Size(259, 22);
            mnuShowContact.Text = "Alle &Mails mit diesem Kontakt";
            mnuShowContact.ToolTipText = "Alle Nachrichten mit diesem Gegenüber aus allen Ordnern zeigen";
            mnuShowContact.Click += mnuShowContact_Click;
            // 
            // mnuShowAll
            // 
            mnuShowAll.Name = "mnuShowAll";
            mnuShowAll.Size = new Size(259, 22);
            mnuShowAll.Text = "Alle Mails an&zeigen";
            mnuShowAll.ToolTipText = "Zurück zur normalen Ordneransicht";
            mnuShowAll.Visible = false;
            mnuShowAll.Click += mnuShowAll_Click;
            // 
            // sepCtx6
            // 
            sepCtx6.Name = "sepCtx6";
            sepCtx6.Size = new Size(256, 6);
            // 
            // mnuMarkRead
            // 
            mnuMarkRead.Name = "mnuMarkRead";
            mnuMarkRead.ShortcutKeyDisplayString = "Strg+Q";
            mnuMarkRead.Size = new Size(259, 22);
            mnuMarkRead.Text = "Als &gelesen markieren";
            mnuMarkRead.ToolTipText = "Als gelesen markieren (Strg+Q)";
            mnuMarkRead.Click += mnuMarkRead_Click;
            // 
            // mnuMarkUnread
            // 
            mnuMarkUnread.Name = "mnuMarkUnread";
            mnuMarkUnread.ShortcutKeyDisplayString = "Strg+U";
            mnuMarkUnread.Size = new Size(259, 22);
            mnuMarkUnread.Text = "Als &ungelesen markieren";
            mnuMarkUnread.ToolTipText = "Als ungelesen markieren (Strg+U)";
            mnuMarkUnread.Click += mnuMarkUnread_Click;
            // 
            // mnuCtxFlag
            // 
            mnuCtxFlag.DropDownItems.AddRange(new ToolStripItem[] { mnuCtxFlagComplete, mnuCtxFlagClear, sepCtxFlag, mnuCtxFlagToday, mnuCtxFlagTomorrow, mnuCtxFlagThisWeek, mnuCtxFlagNextWeek, mnuCtxFlagPickDate });
            mnuCtxFlag.Name = "mnuCtxFlag";
            mnuCtxFlag.ShortcutKeyDisplayString = "Einfg";
            mnuCtxFlag.Size = new Size(259, 22);
            mnuCtxFlag.Text = "&Kennzeichnen";
            mnuCtxFlag.ToolTipText = "Nachricht zur Nachverfolgung kennzeichnen (Einfg)";
            mnuCtxFlag.Click += mnuFlagSet_Click;
            // 
            // mnuCtxFlagComplete
            // 
            mnuCtxFlagComplete.Name = "mnuCtxFlagComplete";
            mnuCtxFlagComplete.Size = new Size(220, 22);
            mnuCtxFlagComplete.Text = "Als &erledigt markieren";
            mnuCtxFlagComplete.ToolTipText = "Nachverfolgung als erledigt markieren";
            mnuCtxFlagComplete.Click += mnuFlagComplete_Click;
            // 
            // mnuCtxFlagClear
            // 
            mnuCtxFlagClear.Name = "mnuCtxFlagClear";
            mnuCtxFlagClear.Size = new Size(220, 22);
            mnuCtxFlagClear.Text = "Kennzeichnung &löschen";
            mnuCtxFlagClear.ToolTipText = "Kennzeichnung der Nachricht entfernen";
            mnuCtxFlagClear.Click += mnuFlagClear_Click;
            // 
            // sepCtxFlag
            //
            sepCtxFlag.Name = "sepCtxFlag";
            sepCtxFlag.Size = new Size(217, 6);
            // 
            // mnuCtxFlagToday
            //
            mnuCtxFlagToday.Name = "mnuCtxFlagToday";
            mnuCtxFlagToday.Size = new Size(220, 22);
            mnuCtxFlagToday.Text = "Wiedervorlage &heute";
            mnuCtxFlagToday.ToolTipText = "Nachricht heute wieder vorlegen";
            mnuCtxFlagToday.Click += mnuFlagToday_Click;
            // 
            // mnuCtxFlagTomorrow
            //
            mnuCtxFlagTomorrow.Name = "mnuCtxFlagTomorrow";
            mnuCtxFlagTomorrow.Size = new Size(220, 22);
            mnuCtxFlagTomorrow.Text = "Wiedervorlage &morgen";
            mnuCtxFlagTomorrow.ToolTipText = "Nachricht morgen wieder vorlegen";
            mnuCtxFlagTomorrow.Click += mnuFlagTomorrow_Click;
            // 
            // mnuCtxFlagThisWeek
            //
            mnuCtxFlagThisWeek.Name = "mnuCtxFlagThisWeek";
            mnuCtxFlagThisWeek.Size = new Size(220, 22);
            mnuCtxFlagThisWeek.Text = "Wiedervorlage &diese Woche";
            mnuCtxFlagThisWeek.ToolTipText = "Nachricht in dieser Woche wieder vorlegen";
            mnuCtxFlagThisWeek.Click += mnuFlagThisWeek_Click;
            // 
            // mnuCtxFlagNextWeek
            //
            mnuCtxFlagNextWeek.Name = "mnuCtxFlagNextWeek";
            mnuCtxFlagNextWeek.Size = new Size(220, 22);
            mnuCtxFlagNextWeek.Text = "Wiedervorlage &nächste Woche";
            mnuCtxFlagNextWeek.ToolTipText = "Nachricht nächste Woche wieder vorlegen";
            mnuCtxFlagNextWeek.Click += mnuFlagNextWeek_Click;
            // 
            // mnuCtxFlagPickDate
            //
            mnuCtxFlagPickDate.Name = "mnuCtxFlagPickDate";
            mnuCtxFlagPickDate.Size = new Size(220, 22);
            mnuCtxFlagPickDate.Text = "Wiedervorlage &an einem Tag…";
            mnuCtxFlagPickDate.ToolTipText = "Datum für die Wiedervorlage wählen";
            mnuCtxFlagPickDate.Click += mnuFlagPickDate_Click;
            // 
            // mnuCtxCategorize
            // 
            mnuCtxCategorize.Name = "mnuCtxCategorize";
            mnuCtxCategorize.Size = new Size(259, 22);
            mnuCtxCategorize.Text = "Kate&gorisieren";
            mnuCtxCategorize.ToolTipText = "Ausgewählten Nachrichten eine Kategorie zuweisen";
            // 
            // sepCtx2
            // 
            sepCtx2.Name = "sepCtx2";
            sepCtx2.Size = new Size(256, 6);
            // 
            // mnuMoveTo
            // 
            mnuMoveTo.Name = "mnuMoveTo";
            mnuMoveTo.ShortcutKeyDisplayString = "Strg+Umschalt+V";
            mnuMoveTo.Size = new Size(259, 22);
            mnuMoveTo.Text = "In Ordner &verschieben…";
            mnuMoveTo.ToolTipText = "In einen Ordner verschieben (Strg+Umschalt+V)";
            mnuMoveTo.Click += mnuMoveTo_Click;
            // 
            // mnuMoveDefault
            // 
            mnuMoveDefault.Name = "mnuMoveDefault";
            mnuMoveDefault.Size = new Size(259, 22);
            mnuMoveDefault.Text = "In &Standardordner verschieben";
            mnuMoveDefault.ToolTipText = "In den Standardordner des Absenders oder Empfängers verschieben";
            mnuMoveDefault.Click += mnuMoveDefault_Click;
            // 
            // mnuChangeDefault
            // 
            mnuChangeDefault.Name = "mnuChangeDefault";
            mnuChangeDefault.Size = new Size(259, 22);
            mnuChangeDefault.Text = "Standardordner ä&ndern…";
            mnuChangeDefault.ToolTipText = "Standardordner für diese Adresse festlegen";
            mnuChangeDefault.Click += mnuChangeDefault_Click;
            // 
            // mnuCopyTo
            // 
            mnuCopyTo.Name = "mnuCopyTo";
            mnuCopyTo.Size = new Size(259, 22);
            mnuCopyTo.Text = "In Ordner &kopieren…";
            mnuCopyTo.ToolTipText = "Kopie in einen anderen Ordner legen";
            mnuCopyTo.Click += mnuCopyTo_Click;
            // 
            // mnuCtxArchive
            // 
            mnuCtxArchive.Name = "mnuCtxArchive";
            mnuCtxArchive.Size = new Size(259, 22);
            mnuCtxArchive.Text = "A&rchivieren";
            mnuCtxArchive.ToolTipText = "In den Archivordner verschieben (Rücktaste)";
            mnuCtxArchive.Click += btnArchive_Click;
            // 
            // mnuCtxJunk
            // 
            mnuCtxJunk.Name = "mnuCtxJunk";
            mnuCtxJunk.Size = new Size(259, 22);
            mnuCtxJunk.Text = "Als Junk markieren";
            mnuCtxJunk.ToolTipText = "In den Junk-E-Mail-Ordner verschieben (Strg+Umschalt+J)";
            mnuCtxJunk.Click += mnuCtxJunk_Click;
            // 
            // mnuAllInboxesHide
            // 
            mnuAllInboxesHide.Name = "mnuAllInboxesHide";
            mnuAllInboxesHide.Size = new Size(259, 22);
            mnuAllInboxesHide.Text = "Nicht in „Alle Posteingänge“ anzeigen";
            mnuAllInboxesHide.ToolTipText = "Nachrichten dieses Ordners nicht in „Alle Posteingänge“ zeigen";
            mnuAllInboxesHide.Click += mnuAllInboxesHide_Click;
            // 
            // sepCtx3
            // 
            sepCtx3.Name = "sepCtx3";
            sepCtx3.Size = new Size(256, 6);
            // 
            // mnuCreateTask
            // 
            mnuCreateTask.Name = "mnuCreateTask";
            mnuCreateTask.Size = new Size(259, 22);
            mnuCreateTask.Text = "Aufgabe &erstellen";
            mnuCreateTask.ToolTipText = "Aus der E-Mail eine Aufgabe erstellen";
            mnuCreateTask.Click += mnuCreateTask_Click;
            // 
            // mnuCreateAppointment
            // 
            mnuCreateAppointment.Name = "mnuCreateAppointment";
            mnuCreateAppointment.Size = new Size(259, 22);
            mnuCreateAppointment.Text = "&Termin erstellen";
            mnuCreateAppointment.ToolTipText = "Aus der E-Mail einen Termin erstellen";
            mnuCreateAppointment.Click += mnuCreateAppointment_Click;
            // 
            // mnuCreateContact
            // 
            mnuCreateContact.Name = "mnuCreateContact";
            mnuCreateContact.Size = new Size(259, 22);
            mnuCreateContact.Text = "&Kontakt aus Signatur erstellen…";
            mnuCreateContact.ToolTipText = "Markierter Text wird bevorzugt, sonst wird die Signatur gesucht";
            mnuCreateContact.Click += mnuCreateContact_Click;
            // 
            // mnuSalutation
            // 
            mnuSalutation.Name = "mnuSalutation";
            mnuSalutation.Size = new Size(259, 22);
            mnuSalutation.Text = "Standard&anrede generieren…";
            mnuSalutation.ToolTipText = "Du oder Sie aus dem Mailverlauf erkennen, Anrede anzeigen und speichern";
            mnuSalutation.Click += mnuSalutation_Click;
            // 
            // mnuCreateRule
            // 
            mnuCreateRule.Name = "mnuCreateRule";
            mnuCreateRule.Size = new Size(259, 22);
            mnuCreateRule.Text = "Regel aus d&ieser Nachricht erstellen…";
            mnuCreateRule.ToolTipText = "Neue Regel anlegen, vorausgefüllt mit Absender, Empfänger und Betreff dieser Nachricht";
            mnuCreateRule.Click += mnuCreateRule_Click;
            // 
            // mnuResend
            // 
            mnuResend.Name = "mnuResend";
            mnuResend.Size = new Size(259, 22);
            mnuResend.Text = "E&rneut senden…";
            mnuResend.ToolTipText = "Nachricht als neuen Entwurf öffnen, um sie erneut zu senden";
            mnuResend.Click += mnuResend_Click;
            // 
            // mnuExternalCommands
            // 
            mnuExternalCommands.Name = "mnuExternalCommands";
            mnuExternalCommands.Size = new Size(259, 22);
            mnuExternalCommands.Text = "E&xterne Befehle";
            mnuExternalCommands.ToolTipText = "Externe Befehle für diese Nachricht ausführen";
            // 
            // sepCtx4
            // 
            sepCtx4.Name = "sepCtx4";
            sepCtx4.Size = new Size(256, 6);
            // 
            // mnuCopyItems
            // 
            mnuCopyItems.Name = "mnuCopyItems";
            mnuCopyItems.ShortcutKeyDisplayString = "Strg+C";
            mnuCopyItems.Size = new Size(259, 22);
            mnuCopyItems.Text = "&Kopieren";
            mnuCopyItems.ToolTipText = "Nachrichten in die Zwischenablage kopieren";
            mnuCopyItems.Click += mnuCopyItems_Click;
            // 
            // mnuSaveAs
            // 
            mnuSaveAs.Name = "mnuSaveAs";
            mnuSaveAs.Size = new Size(259, 22);
            mnuSaveAs.Text = "&Speichern unter…";
            mnuSaveAs.ToolTipText = "Nachricht als Datei speichern";
            mnuSaveAs.Click += mnuSaveAs_Click;
            // 
            // mnuPrint
            // 
            mnuPrint.Name = "mnuPrint";
            mnuPrint.ShortcutKeyDisplayString = "Strg+P";
            mnuPrint.Size = new Size(259, 22);
            mnuPrint.Text = "&Drucken…";
            mnuPrint.ToolTipText = "Nachricht drucken (Strg+P)";
            mnuPrint.Click += mnuPrint_Click;
            // 
            // sepCtx5
            // 
            sepCtx5.Name = "sepCtx5";
            sepCtx5.Size = new Size(256, 6);
            // 
            // mnuCtxDelete
            // 
            mnuCtxDelete.Name = "mnuCtxDelete";
            mnuCtxDelete.ShortcutKeyDisplayString = "Entf";
            mnuCtxDelete.Size = new Size(259, 22);
            mnuCtxDelete.Text = "&Löschen";
            mnuCtxDelete.ToolTipText = "Löschen (Entf)";
            mnuCtxDelete.Click += btnDelete_Click;
            // 
            // mnuDeletePermanent
            // 
            mnuDeletePermanent.Name = "mnuDeletePermanent";
            mnuDeletePermanent.ShortcutKeyDisplayString = "Umschalt+Entf";
            mnuDeletePermanent.Size = new Size(259, 22);
            mnuDeletePermanent.Text = "E&ndgültig löschen";
            mnuDeletePermanent.ToolTipText = "Ohne Umweg über „Gelöschte Elemente“ löschen (Umschalt+Entf)";
            mnuDeletePermanent.Click += mnuDeletePermanent_Click;
            // 
            // ctxListHeader
            // 
            ctxListHeader.Items.AddRange(new ToolStripItem[] { mnuHeaderGroups, sepHeader1, mnuHeaderCustomize });
            ctxListHeader.Name = "ctxListHeader";
            ctxListHeader.Size = new Size(200, 54);
            ctxListHeader.Opening += ctxListHeader_Opening;
            // 
            // mnuHeaderGroups
            // 
            mnuHeaderGroups.Name = "mnuHeaderGroups";
            mnuHeaderGroups.Size = new Size(199, 22);
            mnuHeaderGroups.Text = "In &Gruppen anzeigen";
            mnuHeaderGroups.ToolTipText = "Nachrichten nach der sortierten Spalte gruppieren";
            mnuHeaderGroups.Click += mnuHeaderGroups_Click;
            // 
            // sepHeader1
            // 
            sepHeader1.Name = "sepHeader1";
            sepHeader1.Size = new Size(196, 6);
            // 
            // mnuHeaderCustomize
            // 
            mnuHeaderCustomize.Name = "mnuHeaderCustomize";
            mnuHeaderCustomize.Size = new Size(199, 22);
            mnuHeaderCustomize.Text = "Ansicht &anpassen …";
            mnuHeaderCustomize.ToolTipText = "Spalten, Sortierung und Gruppierung der Liste festlegen";
            mnuHeaderCustomize.Click += mnuHeaderCustomize_Click;
            // 
            // ctxFolder
            // 
            ctxFolder.Items.AddRange(new ToolStripItem[] { mnuFolderNew, mnuFolderRename, mnuFolderDelete, sepFolder1, mnuFolderMarkAllRead, mnuFolderMarkReadMode, mnuFolderEmpty, sepFolder2, mnuFolderFavorite, mnuFolderAllInboxes, mnuFolderAllInboxesColor, sepFolder3, mnuFolderSync, mnuFolderImport, mnuFolderAccount, mnuFolderShowEmpty, sepFolder4, mnuFolderMoveUp, mnuFolderMoveDown });
            ctxFolder.Name = "ctxFolder";
            ctxFolder.Size = new Size(260, 318);
            ctxFolder.Opening += ctxFolder_Opening;
            // 
            // mnuFolderNew
            // 
            mnuFolderNew.Name = "mnuFolderNew";
            mnuFolderNew.Size = new Size(259, 22);
            mnuFolderNew.Text = "&Neuer Ordner…";
            mnuFolderNew.ToolTipText = "Unterordner anlegen (Strg+Umschalt+E)";
            mnuFolderNew.Click += mnuFolderNew_Click;
            // 
            // mnuFolderRename
            // 
            mnuFolderRename.Name = "mnuFolderRename";
            mnuFolderRename.Size = new Size(259, 22);
            mnuFolderRename.Text = "&Umbenennen…";
            mnuFolderRename.ToolTipText = "Ordner umbenennen";
            mnuFolderRename.Click += mnuFolderRename_Click;
            // 
            // mnuFolderDelete
            // 
            mnuFolderDelete.Name = "mnuFolderDelete";
            mnuFolderDelete.Size = new Size(259, 22);
            mnuFolderDelete.Text = "Ordner &löschen";
            mnuFolderDelete.ToolTipText = "Ordner mit allen Unterordnern und Nachrichten löschen";
            mnuFolderDelete.Click += mnuFolderDelete_Click;
            // 
            // sepFolder1
            // 
            sepFolder1.Name = "sepFolder1";
            sepFolder1.Size = new Size(256, 6);
            // 
            // mnuFolderMarkAllRead
            // 
            mnuFolderMarkAllRead.Name = "mnuFolderMarkAllRead";
            mnuFolderMarkAllRead.Size = new Size(259, 22);
            mnuFolderMarkAllRead.Text = "&Alle als gelesen markieren";
            mnuFolderMarkAllRead.ToolTipText = "Alle Nachrichten im Ordner als gelesen markieren";
            mnuFolderMarkAllRead.Click += mnuFolderMarkAllRead_Click;
            // 
            // mnuFolderMarkReadMode
            // 
            mnuFolderMarkReadMode.DropDownItems.AddRange(new ToolStripItem[] { mnuMarkReadDefault, mnuMarkReadDelay, mnuMarkReadImmediately, mnuMarkReadOnOpen, mnuMarkReadNever });
            mnuFolderMarkReadMode.Name = "mnuFolderMarkReadMode";
            mnuFolderMarkReadMode.Size = new Size(259, 22);
            mnuFolderMarkReadMode.Text = "Als &gelesen markieren";
            mnuFolderMarkReadMode.ToolTipText = "Wann Nachrichten in diesem Ordner als gelesen gelten";
            // 
            // mnuMarkReadDefault
            // 
            mnuMarkReadDefault.Name = "mnuMarkReadDefault";
            mnuMarkReadDefault.Size = new Size(220, 22);
            mnuMarkReadDefault.Text = "Wie allgemein eingestellt";
            mnuMarkReadDefault.ToolTipText = "Einstellung aus den Optionen verwenden";
            mnuMarkReadDefault.Click += mnuMarkReadMode_Click;
            // 
            // mnuMarkReadDelay
            // 
            mnuMarkReadDelay.Name = "mnuMarkReadDelay";
            mnuMarkReadDelay.Size = new Size(220, 22);
            mnuMarkReadDelay.Text = "Nach Wartezeit";
            mnuMarkReadDelay.ToolTipText = "Als gelesen markieren, wenn die Nachricht eine Weile angezeigt wird";
            mnuMarkReadDelay.Click += mnuMarkReadMode_Click;
            // 
            // mnuMarkReadImmediately
            // 
            mnuMarkReadImmediately.Name = "mnuMarkReadImmediately";
            mnuMarkReadImmediately.Size = new Size(220, 22);
            mnuMarkReadImmediately.Text = "Sofort beim Anzeigen";
            mnuMarkReadImmediately.ToolTipText = "Als gelesen markieren, sobald die Nachricht angezeigt wird";
            mnuMarkReadImmediately.Click += mnuMarkReadMode_Click;
            // 
            // mnuMarkReadOnOpen
            // 
            mnuMarkReadOnOpen.Name = "mnuMarkReadOnOpen";
            mnuMarkReadOnOpen.Size = new Size(220, 22);
            mnuMarkReadOnOpen.Text = "Nach Öffnen";
            mnuMarkReadOnOpen.ToolTipText = "Erst als gelesen markieren, wenn die Nachricht geöffnet wird";
            mnuMarkReadOnOpen.Click += mnuMarkReadMode_Click;
            // 
            // mnuMarkReadNever
            // 
            mnuMarkReadNever.Name = "mnuMarkReadNever";
            mnuMarkReadNever.Size = new Size(220, 22);
            mnuMarkReadNever.Text = "Nie";
            mnuMarkReadNever.ToolTipText = "Nachrichten in diesem Ordner nie automatisch als gelesen markieren";
            mnuMarkReadNever.Click += mnuMarkReadMode_Click;
            // 
            // mnuFolderEmpty
            // 
            mnuFolderEmpty.Name = "mnuFolderEmpty";
            mnuFolderEmpty.Size = new Size(259, 22);
            mnuFolderEmpty.Text = "Ordner l&eeren…";
            mnuFolderEmpty.ToolTipText = "Alle Elemente im Ordner endgültig löschen";
            mnuFolderEmpty.Click += mnuFolderEmpty_Click;
            // 
            // sepFolder2
            // 
            sepFolder2.Name = "sepFolder2";
            sepFolder2.Size = new Size(256, 6);
            // 
            // mnuFolderFavorite
            // 
            mnuFolderFavorite.Name = "mnuFolderFavorite";
            mnuFolderFavorite.Size = new Size(259, 22);
            mnuFolderFavorite.Text = "In &Favoriten anzeigen";
            mnuFolderFavorite.ToolTipText = "Ordner oben unter „Favoriten“ anzeigen";
            mnuFolderFavorite.Click += mnuFolderFavorite_Click;
            // 
            // mnuFolderAllInboxes
            // 
            mnuFolderAllInboxes.Name = "mnuFolderAllInboxes";
            mnuFolderAllInboxes.Size = new Size(259, 22);
            mnuFolderAllInboxes.Text = "In „&Alle Posteingänge“ anzeigen";
            mnuFolderAllInboxes.ToolTipText = "Nachrichten dieses Ordners auch in „Alle Posteingänge“ zeigen";
            mnuFolderAllInboxes.Click += mnuFolderAllInboxes_Click;
            // 
            // mnuFolderAllInboxesColor
            // 
            mnuFolderAllInboxesColor.DropDownItems.AddRange(new ToolStripItem[] { mnuAllInboxesColorChoose, mnuAllInboxesColorNone });
            mnuFolderAllInboxesColor.Name = "mnuFolderAllInboxesColor";
            mnuFolderAllInboxesColor.Size = new Size(259, 22);
            mnuFolderAllInboxesColor.Text = "&Kennzeichnung in „Alle Posteingänge“";
            mnuFolderAllInboxesColor.ToolTipText = "Farbe, mit der Nachrichten dieses Ordners in „Alle Posteingänge“ markiert sind";
            // 
            // mnuAllInboxesColorChoose
            // 
            mnuAllInboxesColorChoose.Name = "mnuAllInboxesColorChoose";
            mnuAllInboxesColorChoose.Size = new Size(200, 22);
            mnuAllInboxesColorChoose.Text = "&Farbe wählen…";
            mnuAllInboxesColorChoose.ToolTipText = "Farbe für diesen Ordner wählen";
            mnuAllInboxesColorChoose.Click += mnuAllInboxesColorChoose_Click;
            // 
            // mnuAllInboxesColorNone
            // 
            mnuAllInboxesColorNone.Name = "mnuAllInboxesColorNone";
            mnuAllInboxesColorNone.Size = new Size(200, 22);
            mnuAllInboxesColorNone.Text = "&Keine Kennzeichnung";
            mnuAllInboxesColorNone.ToolTipText = "Nachrichten dieses Ordners nicht farbig markieren";
            mnuAllInboxesColorNone.Click += mnuAllInboxesColorNone_Click;
            // 
            // colorDialog
            // 
            colorDialog.AnyColor = true;
            colorDialog.FullOpen = true;
            // 
            // sepFolder3
            // 
            sepFolder3.Name = "sepFolder3";
            sepFolder3.Size = new Size(256, 6);
            // 
            // mnuFolderSync
            // 
            mnuFolderSync.Name = "mnuFolderSync";
            mnuFolderSync.Size = new Size(259, 22);
            mnuFolderSync.Text = "Konto &senden/empfangen";
            mnuFolderSync.ToolTipText = "Nur dieses Konto jetzt senden und empfangen";
            mnuFolderSync.Click += mnuFolderSync_Click;
            // 
            // mnuFolderImport
            // 
            mnuFolderImport.Name = "mnuFolderImport";
            mnuFolderImport.Size = new Size(259, 22);
            mnuFolderImport.Text = "Nachrichten &importieren (.eml)…";
            mnuFolderImport.ToolTipText = "E-Mail-Dateien (.eml) in diesen Ordner importieren";
            mnuFolderImport.Click += mnuFolderImport_Click;
            // 
            // mnuFolderAccount
            // 
            mnuFolderAccount.Name = "mnuFolderAccount";
            mnuFolderAccount.Size = new Size(259, 22);
            mnuFolderAccount.Text = "&Kontoeinstellungen…";
            mnuFolderAccount.ToolTipText = "Einstellungen dieses Kontos öffnen";
            mnuFolderAccount.Click += mnuFolderAccount_Click;
            // 
            // sepFolder4
            // 
            sepFolder4.Name = "sepFolder4";
            sepFolder4.Size = new Size(256, 6);
            // 
            // mnuFolderMoveUp
            // 
            mnuFolderMoveUp.Name = "mnuFolderMoveUp";
            mnuFolderMoveUp.Size = new Size(259, 22);
            mnuFolderMoveUp.Text = "Postfach nach &oben";
            mnuFolderMoveUp.ToolTipText = "Postfach in der Ordnerliste weiter nach oben schieben";
            mnuFolderMoveUp.Click += mnuFolderMoveUp_Click;
            // 
            // mnuFolderMoveDown
            // 
            mnuFolderMoveDown.Name = "mnuFolderMoveDown";
            mnuFolderMoveDown.Size = new Size(259, 22);
            mnuFolderMoveDown.Text = "Postfach nach &unten";
            mnuFolderMoveDown.ToolTipText = "Postfach in der Ordnerliste weiter nach unten schieben";
            mnuFolderMoveDown.Click += mnuFolderMoveDown_Click;
            // 
            // mnuFolderShowEmpty
            // 
            mnuFolderShowEmpty.Name = "mnuFolderShowEmpty";
            mnuFolderShowEmpty.Size = new Size(259, 22);
            mnuFolderShowEmpty.Text = "Leere lokale &Mailordner anzeigen";
            mnuFolderShowEmpty.ToolTipText = "Leere lokale Mailordner in der Ordnerliste ein- oder ausblenden";
            mnuFolderShowEmpty.Click += mnuFolderShowEmpty_Click;
            // 
            // imageListFolders
            // 
            imageListFolders.ColorDepth = ColorDepth.Depth32Bit;
            imageListFolders.ImageSize = new Size(16, 16);
            imageListFolders.TransparentColor = Color.Transparent;
            // 
            // timerMarkRead
            // 
            timerMarkRead.Interval = 3000;
            timerMarkRead.Tick += timerMarkRead_Tick;
            // 
            // timerReload
            // 
            timerReload.Interval = 300;
            timerReload.Tick += timerReload_Tick;
            // 
            // timerPeriodicRefresh
            // 
            timerPeriodicRefresh.Interval = 60000;
            timerPeriodicRefresh.Tick += timerPeriodicRefresh_Tick;
            // 
            // MailModuleView
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(splitMain);
            Controls.Add(toolStrip);
            Name = "MailModuleView";
            Size = new Size(1200, 700);
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            splitMain.Panel1.ResumeLayout(false);
            splitMain.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitMain).EndInit();
            splitMain.ResumeLayout(false);
            splitList.Panel1.ResumeLayout(false);
            splitList.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitList).EndInit();
            splitList.ResumeLayout(false);
            panelListHeader.ResumeLayout(false);
            panelListHeader.PerformLayout();
            toolFilter.ResumeLayout(false);
            toolFilter.PerformLayout();
            ctxMessage.ResumeLayout(false);
            ctxFolder.ResumeLayout(false);
            ctxListHeader.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
