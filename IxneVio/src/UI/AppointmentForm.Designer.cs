namespace WelnoTix.MailClient.IxneVio.UI
{
    public partial class AppointmentForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.lblInfo = new System.Windows.Forms.Label();
            this.pnlAttendees = new System.Windows.Forms.Panel();
            this.txtAttendees = new System.Windows.Forms.TextBox();
            this.lblAttendees = new System.Windows.Forms.Label();
            this.txtOptional = new System.Windows.Forms.TextBox();
            this.lblOptional = new System.Windows.Forms.Label();
            this.pnlFields = new System.Windows.Forms.Panel();
            this.lblCategoryList = new System.Windows.Forms.Label();
            this.lnkMoreCalendars = new System.Windows.Forms.LinkLabel();
            this.lblCategories = new System.Windows.Forms.Label();
            this.cboCalendar = new System.Windows.Forms.ComboBox();
            this.chkAllCalendars = new System.Windows.Forms.CheckBox();
            this.lblCalendar = new System.Windows.Forms.Label();
            this.cboReminder = new System.Windows.Forms.ComboBox();
            this.lblReminder = new System.Windows.Forms.Label();
            this.cboShowAs = new System.Windows.Forms.ComboBox();
            this.lblShowAs = new System.Windows.Forms.Label();
            this.lnkRecurrence = new System.Windows.Forms.LinkLabel();
            this.lblRecurrence = new System.Windows.Forms.Label();
            this.dtpEndTime = new System.Windows.Forms.DateTimePicker();
            this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
            this.lblEnd = new System.Windows.Forms.Label();
            this.chkAllDay = new System.Windows.Forms.CheckBox();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.lblStart = new System.Windows.Forms.Label();
            this.btnOnlineLink = new System.Windows.Forms.Button();
            this.txtOnlineUrl = new System.Windows.Forms.TextBox();
            this.cboOnline = new System.Windows.Forms.ComboBox();
            this.lblOnline = new System.Windows.Forms.Label();
            this.btnMaps = new System.Windows.Forms.Button();
            this.cboLocation = new System.Windows.Forms.ComboBox();
            this.lblLocation = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.pnlBody = new System.Windows.Forms.Panel();
            this.lstSuggest = new System.Windows.Forms.ListBox();
            this.suggestTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.cmsMoreCalendars = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ribbon = new WelnoTix.MailClient.Winform.Controls.MailRibbon();
            this.ctxFile = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSaveClose = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miFilePrint = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miFileClose = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxCategories = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miCategoriesPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxShowAs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miShowAsPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxReminder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miReminderPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.grpSaveClose = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.btnSaveClose = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpActions = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.btnSave = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnDelete = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpInvite = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.btnInvite = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpRespond = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.btnAccept = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnTentative = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnDecline = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpApptOptions = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.btnRecurrence = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnShowAs = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnReminder = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpTags = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.btnCategorize = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnPrivate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnHigh = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnLow = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpInclude = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.grpVoice = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnDictate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpMsgTemplates = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnMsgTemplates = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxTemplate = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTemplatePlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.miManageTemplatesSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miManageTemplates = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnSignature = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxSignature = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSignaturePlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.miManageSignaturesSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miManageSignatures = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnTemplate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnQuickParts = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxQuickParts = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miQuickPartsPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.miManageQuickPartsSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miManageQuickParts = new System.Windows.Forms.ToolStripMenuItem();
            this.grpTables = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnTable = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTable2x2 = new System.Windows.Forms.ToolStripMenuItem();
            this.miTable3x3 = new System.Windows.Forms.ToolStripMenuItem();
            this.miTable4x4 = new System.Windows.Forms.ToolStripMenuItem();
            this.miTable2x5 = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miTableCustom = new System.Windows.Forms.ToolStripMenuItem();
            this.grpIllustrations = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnImage = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxImage = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miImageFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miImageUrl = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnShapes = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxShapes = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miShapesPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnPictograms = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxPictograms = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miPictogramsPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnScreenshot = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnChart = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnSmartArt = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpLinks = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnLink = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnBookmark = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpInsertText = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnTextBox = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnWordArt = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnDropCap = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnDateTime = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxDateTime = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDateTimePlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnTextFromFile = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpSymbols = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnFormula = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxFormula = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFormulaPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnSymbol = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxSymbol = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSymbolEuro = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolCopyright = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolRegistered = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolTrademark = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolSection = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolDegree = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolPlusMinus = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolTimes = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolDash = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolEllipsis = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolArrow = new System.Windows.Forms.ToolStripMenuItem();
            this.miSymbolCheck = new System.Windows.Forms.ToolStripMenuItem();
            this.rbnHorizontalRule = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpClipboard = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnPaste = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnCut = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnCopy = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnFormatPainter = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpBasicText = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnBold = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnItalic = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnUnderline = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnBullets = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnNumbers = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnClearFormat = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnTextColor = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnHighlight = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnStrike = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpParagraph = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnParBullets = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParNumbers = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParQuote = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParOutdent = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParIndent = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParRule = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParAlignLeft = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParAlignCenter = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParAlignRight = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParAlignJustify = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnParLineSpacing = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.ctxLineSpacing = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miLineSpacingPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.grpStyles = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnStyleNormal = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnStyleHeading1 = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnStyleHeading2 = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnStyleHeading3 = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpEditing = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnUndo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnRedo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnSelectAll = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpProofing = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnSpelling = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnWordCount = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpReviewVoice = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnReviewDictate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.grpHelp = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
            this.rbnShortcuts = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.rbnHelpQuickParts = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.txtTellMe = new System.Windows.Forms.TextBox();
            this.barFormat = new WelnoTix.MailClient.Winform.Controls.MailToolBar();
            this.cmbFontFamily = new System.Windows.Forms.ComboBox();
            this.cmbFontSize = new System.Windows.Forms.ComboBox();
            this.sepFormat1 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
            this.btnBold = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnItalic = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnUnderline = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnStrike = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnTextColor = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnHighlight = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.sepFormat2 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
            this.btnBullets = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnNumbers = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnOutdent = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnIndent = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.sepFormat3 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
            this.btnAlignLeft = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnAlignCenter = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnAlignRight = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnAlignJustify = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.sepFormat4 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
            this.btnLink = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnUnlink = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnImage = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnHorizontalRule = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnQuote = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.sepFormat5 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
            this.btnFormatPainter = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnClearFormat = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnUndo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.btnRedo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
            this.editor = new WelnoTix.MailClient.Winform.Controls.HtmlBodyEditor();
            this.pnlInfo.SuspendLayout();
            this.pnlAttendees.SuspendLayout();
            this.pnlFields.SuspendLayout();
            this.pnlBody.SuspendLayout();
            this.ribbon.SuspendLayout();
            this.ctxFile.SuspendLayout();
            this.ctxCategories.SuspendLayout();
            this.ctxShowAs.SuspendLayout();
            this.ctxReminder.SuspendLayout();
            this.grpSaveClose.SuspendLayout();
            this.grpActions.SuspendLayout();
            this.grpInvite.SuspendLayout();
            this.grpRespond.SuspendLayout();
            this.grpApptOptions.SuspendLayout();
            this.grpTags.SuspendLayout();
            this.grpInclude.SuspendLayout();
            this.grpVoice.SuspendLayout();
            this.grpMsgTemplates.SuspendLayout();
            this.ctxTemplate.SuspendLayout();
            this.ctxSignature.SuspendLayout();
            this.ctxQuickParts.SuspendLayout();
            this.grpTables.SuspendLayout();
            this.ctxTable.SuspendLayout();
            this.grpIllustrations.SuspendLayout();
            this.ctxImage.SuspendLayout();
            this.ctxShapes.SuspendLayout();
            this.ctxPictograms.SuspendLayout();
            this.grpLinks.SuspendLayout();
            this.grpInsertText.SuspendLayout();
            this.ctxDateTime.SuspendLayout();
            this.grpSymbols.SuspendLayout();
            this.ctxFormula.SuspendLayout();
            this.ctxSymbol.SuspendLayout();
            this.grpClipboard.SuspendLayout();
            this.grpBasicText.SuspendLayout();
            this.grpParagraph.SuspendLayout();
            this.ctxLineSpacing.SuspendLayout();
            this.grpStyles.SuspendLayout();
            this.grpEditing.SuspendLayout();
            this.grpProofing.SuspendLayout();
            this.grpReviewVoice.SuspendLayout();
            this.grpHelp.SuspendLayout();
            this.barFormat.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbon
            // 
            this.ribbon.Controls.Add(this.grpSaveClose);
            this.ribbon.Controls.Add(this.grpActions);
            this.ribbon.Controls.Add(this.grpInvite);
            this.ribbon.Controls.Add(this.grpRespond);
            this.ribbon.Controls.Add(this.grpApptOptions);
            this.ribbon.Controls.Add(this.grpTags);
            this.ribbon.Controls.Add(this.grpMsgTemplates);
            this.ribbon.Controls.Add(this.grpVoice);
            this.ribbon.Controls.Add(this.grpInclude);
            this.ribbon.Controls.Add(this.grpTables);
            this.ribbon.Controls.Add(this.grpIllustrations);
            this.ribbon.Controls.Add(this.grpLinks);
            this.ribbon.Controls.Add(this.grpInsertText);
            this.ribbon.Controls.Add(this.grpSymbols);
            this.ribbon.Controls.Add(this.grpClipboard);
            this.ribbon.Controls.Add(this.grpBasicText);
            this.ribbon.Controls.Add(this.grpParagraph);
            this.ribbon.Controls.Add(this.grpStyles);
            this.ribbon.Controls.Add(this.grpEditing);
            this.ribbon.Controls.Add(this.grpProofing);
            this.ribbon.Controls.Add(this.grpReviewVoice);
            this.ribbon.Controls.Add(this.grpHelp);
            this.ribbon.Controls.Add(this.txtTellMe);
            this.ribbon.Dock = System.Windows.Forms.DockStyle.Top;
            this.ribbon.FileMenu = this.ctxFile;
            this.ribbon.Location = new System.Drawing.Point(0, 0);
            this.ribbon.Name = "ribbon";
            this.ribbon.SearchBox = this.txtTellMe;
            this.ribbon.Size = new System.Drawing.Size(1100, 124);
            this.ribbon.TabIndex = 0;
            this.ribbon.TabNames = "Termin;Einfügen;Text formatieren;Überprüfen;Hilfe";
            this.ribbon.SelectedTabChanged += new System.EventHandler(this.ribbon_SelectedTabChanged);
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackColor = System.Drawing.Color.FromArgb(255, 244, 214);
            this.pnlInfo.Controls.Add(this.lblInfo);
            this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfo.Location = new System.Drawing.Point(0, 58);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Padding = new System.Windows.Forms.Padding(12, 0, 12, 0);
            this.pnlInfo.Size = new System.Drawing.Size(1100, 30);
            this.pnlInfo.TabIndex = 1;
            this.pnlInfo.Visible = false;
            // 
            // lblInfo
            // 
            this.lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(30, 36, 38);
            this.lblInfo.Location = new System.Drawing.Point(12, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(836, 30);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "Hinweis";
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlAttendees
            // 
            this.pnlAttendees.Controls.Add(this.txtAttendees);
            this.pnlAttendees.Controls.Add(this.lblAttendees);
            this.pnlAttendees.Controls.Add(this.txtOptional);
            this.pnlAttendees.Controls.Add(this.lblOptional);
            this.pnlAttendees.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlAttendees.Location = new System.Drawing.Point(0, 88);
            this.pnlAttendees.Name = "pnlAttendees";
            this.pnlAttendees.Size = new System.Drawing.Size(1100, 68);
            this.pnlAttendees.TabIndex = 2;
            // 
            // txtAttendees
            // 
            this.txtAttendees.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAttendees.Location = new System.Drawing.Point(110, 10);
            this.txtAttendees.Name = "txtAttendees";
            this.txtAttendees.PlaceholderText = "Namen oder Adressen, durch ; getrennt (leer = Termin ohne Teilnehmer)";
            this.txtAttendees.Size = new System.Drawing.Size(976, 23);
            this.txtAttendees.TabIndex = 1;
            this.toolTip.SetToolTip(this.txtAttendees, "Teilnehmer, die eingeladen werden – Namen oder E-Mail-Adressen, mit Strichpunkt getrennt");
            this.txtAttendees.TextChanged += new System.EventHandler(this.txtAttendees_TextChanged);
            this.txtAttendees.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtAttendees_KeyDown);
            this.txtAttendees.Leave += new System.EventHandler(this.txtAttendees_Leave);
            this.txtAttendees.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.txtAttendees_PreviewKeyDown);
            // 
            // lblAttendees
            // 
            this.lblAttendees.AutoSize = true;
            this.lblAttendees.Location = new System.Drawing.Point(14, 13);
            this.lblAttendees.Name = "lblAttendees";
            this.lblAttendees.Size = new System.Drawing.Size(69, 15);
            this.lblAttendees.TabIndex = 0;
            this.lblAttendees.Text = "Erforderlich:";
            // 
            // txtOptional
            // 
            this.txtOptional.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOptional.Location = new System.Drawing.Point(110, 39);
            this.txtOptional.Name = "txtOptional";
            this.txtOptional.PlaceholderText = "Optionale Teilnehmer, durch ; getrennt";
            this.txtOptional.Size = new System.Drawing.Size(976, 23);
            this.txtOptional.TabIndex = 3;
            this.toolTip.SetToolTip(this.txtOptional, "Teilnehmer, deren Anwesenheit optional ist");
            this.txtOptional.TextChanged += new System.EventHandler(this.txtAttendees_TextChanged);
            this.txtOptional.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtAttendees_KeyDown);
            this.txtOptional.Leave += new System.EventHandler(this.txtAttendees_Leave);
            this.txtOptional.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.txtAttendees_PreviewKeyDown);
            // 
            // lblOptional
            // 
            this.lblOptional.AutoSize = true;
            this.lblOptional.Location = new System.Drawing.Point(14, 42);
            this.lblOptional.Name = "lblOptional";
            this.lblOptional.Size = new System.Drawing.Size(56, 15);
            this.lblOptional.TabIndex = 2;
            this.lblOptional.Text = "Optional:";
            // 
            // pnlFields
            // 
            this.pnlFields.Controls.Add(this.lnkMoreCalendars);
            this.pnlFields.Controls.Add(this.lblCategoryList);
            this.pnlFields.Controls.Add(this.lblCategories);
            this.pnlFields.Controls.Add(this.chkAllCalendars);
            this.pnlFields.Controls.Add(this.cboCalendar);
            this.pnlFields.Controls.Add(this.lblCalendar);
            this.pnlFields.Controls.Add(this.cboReminder);
            this.pnlFields.Controls.Add(this.lblReminder);
            this.pnlFields.Controls.Add(this.cboShowAs);
            this.pnlFields.Controls.Add(this.lblShowAs);
            this.pnlFields.Controls.Add(this.lnkRecurrence);
            this.pnlFields.Controls.Add(this.lblRecurrence);
            this.pnlFields.Controls.Add(this.dtpEndTime);
            this.pnlFields.Controls.Add(this.dtpEndDate);
            this.pnlFields.Controls.Add(this.lblEnd);
            this.pnlFields.Controls.Add(this.chkAllDay);
            this.pnlFields.Controls.Add(this.dtpStartTime);
            this.pnlFields.Controls.Add(this.dtpStartDate);
            this.pnlFields.Controls.Add(this.lblStart);
            this.pnlFields.Controls.Add(this.btnOnlineLink);
            this.pnlFields.Controls.Add(this.txtOnlineUrl);
            this.pnlFields.Controls.Add(this.cboOnline);
            this.pnlFields.Controls.Add(this.lblOnline);
            this.pnlFields.Controls.Add(this.btnMaps);
            this.pnlFields.Controls.Add(this.cboLocation);
            this.pnlFields.Controls.Add(this.lblLocation);
            this.pnlFields.Controls.Add(this.txtSubject);
            this.pnlFields.Controls.Add(this.lblSubject);
            this.pnlFields.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFields.Location = new System.Drawing.Point(0, 126);
            this.pnlFields.Name = "pnlFields";
            this.pnlFields.Size = new System.Drawing.Size(1100, 264);
            this.pnlFields.TabIndex = 3;
            // 
            // lblCategoryList
            // 
            this.lblCategoryList.AutoEllipsis = true;
            this.lblCategoryList.Location = new System.Drawing.Point(110, 237);
            this.lblCategoryList.Name = "lblCategoryList";
            this.lblCategoryList.Size = new System.Drawing.Size(388, 18);
            this.lblCategoryList.TabIndex = 24;
            this.lblCategoryList.Text = "Keine";
            // 
            // lnkMoreCalendars
            // 
            this.lnkMoreCalendars.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkMoreCalendars.AutoEllipsis = true;
            this.lnkMoreCalendars.Location = new System.Drawing.Point(582, 237);
            this.lnkMoreCalendars.Name = "lnkMoreCalendars";
            this.lnkMoreCalendars.Size = new System.Drawing.Size(504, 18);
            this.lnkMoreCalendars.TabIndex = 25;
            this.lnkMoreCalendars.TabStop = true;
            this.lnkMoreCalendars.Text = "Auch in weiteren Kalendern eintragen…";
            this.toolTip.SetToolTip(this.lnkMoreCalendars, "Den neuen Termin zusätzlich in weitere Kalender eintragen");
            this.lnkMoreCalendars.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkMoreCalendars_LinkClicked);
            // 
            // lblCategories
            // 
            this.lblCategories.AutoSize = true;
            this.lblCategories.Location = new System.Drawing.Point(14, 237);
            this.lblCategories.Name = "lblCategories";
            this.lblCategories.Size = new System.Drawing.Size(67, 15);
            this.lblCategories.TabIndex = 23;
            this.lblCategories.Text = "Kategorien:";
            // 
            // cboCalendar
            // 
            this.cboCalendar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cboCalendar.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCalendar.DropDownWidth = 360;
            this.cboCalendar.FormattingEnabled = true;
            this.cboCalendar.Location = new System.Drawing.Point(582, 202);
            this.cboCalendar.Name = "cboCalendar";
            this.cboCalendar.Size = new System.Drawing.Size(370, 23);
            this.cboCalendar.TabIndex = 22;
            this.toolTip.SetToolTip(this.cboCalendar, "Kalender, in dem der Termin gespeichert wird");
            this.cboCalendar.SelectedIndexChanged += new System.EventHandler(this.cboCalendar_SelectedIndexChanged);
            // 
            // chkAllCalendars
            // 
            this.chkAllCalendars.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAllCalendars.AutoSize = true;
            this.chkAllCalendars.Location = new System.Drawing.Point(960, 204);
            this.chkAllCalendars.Name = "chkAllCalendars";
            this.chkAllCalendars.Size = new System.Drawing.Size(96, 19);
            this.chkAllCalendars.TabIndex = 26;
            this.chkAllCalendars.Text = "Alle Kalender";
            this.toolTip.SetToolTip(this.chkAllCalendars, "Auch die Kalender anbieten, die in der Kalenderansicht ausgeblendet sind");
            this.chkAllCalendars.UseVisualStyleBackColor = true;
            this.chkAllCalendars.CheckedChanged += new System.EventHandler(this.chkAllCalendars_CheckedChanged);
            // 
            // lblCalendar
            // 
            this.lblCalendar.AutoSize = true;
            this.lblCalendar.Location = new System.Drawing.Point(516, 205);
            this.lblCalendar.Name = "lblCalendar";
            this.lblCalendar.Size = new System.Drawing.Size(57, 15);
            this.lblCalendar.TabIndex = 21;
            this.lblCalendar.Text = "Kalender:";
            // 
            // cboReminder
            // 
            this.cboReminder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboReminder.FormattingEnabled = true;
            this.cboReminder.Items.AddRange(new object[] {
            "Keine",
            "0 Minuten",
            "5 Minuten",
            "10 Minuten",
            "15 Minuten",
            "30 Minuten",
            "1 Stunde",
            "2 Stunden",
            "4 Stunden",
            "12 Stunden",
            "1 Tag",
            "2 Tage",
            "1 Woche"});
            this.cboReminder.Location = new System.Drawing.Point(368, 202);
            this.cboReminder.Name = "cboReminder";
            this.cboReminder.Size = new System.Drawing.Size(130, 23);
            this.cboReminder.TabIndex = 20;
            this.toolTip.SetToolTip(this.cboReminder, "Wann vor Beginn an den Termin erinnert wird");
            // 
            // lblReminder
            // 
            this.lblReminder.AutoSize = true;
            this.lblReminder.Location = new System.Drawing.Point(290, 205);
            this.lblReminder.Name = "lblReminder";
            this.lblReminder.Size = new System.Drawing.Size(68, 15);
            this.lblReminder.TabIndex = 19;
            this.lblReminder.Text = "Erinnerung:";
            // 
            // cboShowAs
            // 
            this.cboShowAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboShowAs.FormattingEnabled = true;
            this.cboShowAs.Items.AddRange(new object[] {
            "Frei",
            "Mit Vorbehalt",
            "Beschäftigt",
            "Abwesend",
            "An anderem Ort tätig"});
            this.cboShowAs.Location = new System.Drawing.Point(110, 202);
            this.cboShowAs.Name = "cboShowAs";
            this.cboShowAs.Size = new System.Drawing.Size(160, 23);
            this.cboShowAs.TabIndex = 18;
            this.toolTip.SetToolTip(this.cboShowAs, "Wie die Zeit im Kalender für andere erscheint");
            // 
            // lblShowAs
            // 
            this.lblShowAs.AutoSize = true;
            this.lblShowAs.Location = new System.Drawing.Point(14, 205);
            this.lblShowAs.Name = "lblShowAs";
            this.lblShowAs.Size = new System.Drawing.Size(80, 15);
            this.lblShowAs.TabIndex = 17;
            this.lblShowAs.Text = "Anzeigen als:";
            // 
            // lnkRecurrence
            // 
            this.lnkRecurrence.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 84, 78);
            this.lnkRecurrence.AutoSize = true;
            this.lnkRecurrence.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lnkRecurrence.LinkColor = System.Drawing.Color.FromArgb(0, 120, 110);
            this.lnkRecurrence.Location = new System.Drawing.Point(110, 173);
            this.lnkRecurrence.Name = "lnkRecurrence";
            this.lnkRecurrence.Size = new System.Drawing.Size(113, 15);
            this.lnkRecurrence.TabIndex = 16;
            this.lnkRecurrence.TabStop = true;
            this.lnkRecurrence.Text = "Keine Wiederholung";
            this.toolTip.SetToolTip(this.lnkRecurrence, "Wiederholung des Termins festlegen oder ändern");
            this.lnkRecurrence.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRecurrence_LinkClicked);
            // 
            // lblRecurrence
            // 
            this.lblRecurrence.AutoSize = true;
            this.lblRecurrence.Location = new System.Drawing.Point(14, 173);
            this.lblRecurrence.Name = "lblRecurrence";
            this.lblRecurrence.Size = new System.Drawing.Size(83, 15);
            this.lblRecurrence.TabIndex = 15;
            this.lblRecurrence.Text = "Wiederholung:";
            // 
            // dtpEndTime
            // 
            this.dtpEndTime.CustomFormat = "HH:mm";
            this.dtpEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEndTime.Location = new System.Drawing.Point(290, 138);
            this.dtpEndTime.Name = "dtpEndTime";
            this.dtpEndTime.ShowUpDown = true;
            this.dtpEndTime.Size = new System.Drawing.Size(80, 23);
            this.dtpEndTime.TabIndex = 14;
            this.toolTip.SetToolTip(this.dtpEndTime, "Uhrzeit, zu der der Termin endet");
            this.dtpEndTime.ValueChanged += new System.EventHandler(this.dtpEnd_ValueChanged);
            // 
            // dtpEndDate
            // 
            this.dtpEndDate.CustomFormat = "ddd, dd.MM.yyyy";
            this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEndDate.Location = new System.Drawing.Point(110, 138);
            this.dtpEndDate.Name = "dtpEndDate";
            this.dtpEndDate.Size = new System.Drawing.Size(170, 23);
            this.dtpEndDate.TabIndex = 13;
            this.toolTip.SetToolTip(this.dtpEndDate, "Datum, an dem der Termin endet");
            this.dtpEndDate.ValueChanged += new System.EventHandler(this.dtpEnd_ValueChanged);
            // 
            // lblEnd
            // 
            this.lblEnd.AutoSize = true;
            this.lblEnd.Location = new System.Drawing.Point(14, 141);
            this.lblEnd.Name = "lblEnd";
            this.lblEnd.Size = new System.Drawing.Size(33, 15);
            this.lblEnd.TabIndex = 12;
            this.lblEnd.Text = "Ende:";
            // 
            // chkAllDay
            // 
            this.chkAllDay.AutoSize = true;
            this.chkAllDay.Location = new System.Drawing.Point(390, 108);
            this.chkAllDay.Name = "chkAllDay";
            this.chkAllDay.Size = new System.Drawing.Size(78, 19);
            this.chkAllDay.TabIndex = 11;
            this.chkAllDay.Text = "Ganztägig";
            this.chkAllDay.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.chkAllDay, "Termin über den ganzen Tag, ohne Uhrzeit");
            this.chkAllDay.CheckedChanged += new System.EventHandler(this.chkAllDay_CheckedChanged);
            // 
            // dtpStartTime
            // 
            this.dtpStartTime.CustomFormat = "HH:mm";
            this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartTime.Location = new System.Drawing.Point(290, 106);
            this.dtpStartTime.Name = "dtpStartTime";
            this.dtpStartTime.ShowUpDown = true;
            this.dtpStartTime.Size = new System.Drawing.Size(80, 23);
            this.dtpStartTime.TabIndex = 10;
            this.toolTip.SetToolTip(this.dtpStartTime, "Uhrzeit, zu der der Termin beginnt");
            this.dtpStartTime.ValueChanged += new System.EventHandler(this.dtpStart_ValueChanged);
            // 
            // dtpStartDate
            // 
            this.dtpStartDate.CustomFormat = "ddd, dd.MM.yyyy";
            this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartDate.Location = new System.Drawing.Point(110, 106);
            this.dtpStartDate.Name = "dtpStartDate";
            this.dtpStartDate.Size = new System.Drawing.Size(170, 23);
            this.dtpStartDate.TabIndex = 9;
            this.toolTip.SetToolTip(this.dtpStartDate, "Datum, an dem der Termin beginnt");
            this.dtpStartDate.ValueChanged += new System.EventHandler(this.dtpStart_ValueChanged);
            // 
            // lblStart
            // 
            this.lblStart.AutoSize = true;
            this.lblStart.Location = new System.Drawing.Point(14, 109);
            this.lblStart.Name = "lblStart";
            this.lblStart.Size = new System.Drawing.Size(44, 15);
            this.lblStart.TabIndex = 8;
            this.lblStart.Text = "Beginn:";
            // 
            // btnOnlineLink
            // 
            this.btnOnlineLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOnlineLink.Location = new System.Drawing.Point(970, 73);
            this.btnOnlineLink.Name = "btnOnlineLink";
            this.btnOnlineLink.Size = new System.Drawing.Size(116, 25);
            this.btnOnlineLink.TabIndex = 7;
            this.btnOnlineLink.Text = "Link erstellen…";
            this.btnOnlineLink.UseVisualStyleBackColor = true;
            this.toolTip.SetToolTip(this.btnOnlineLink, "Besprechungslink beim gewählten Dienst erstellen");
            this.btnOnlineLink.Click += new System.EventHandler(this.btnOnlineLink_Click);
            // 
            // txtOnlineUrl
            // 
            this.txtOnlineUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOnlineUrl.Location = new System.Drawing.Point(290, 74);
            this.txtOnlineUrl.Name = "txtOnlineUrl";
            this.txtOnlineUrl.PlaceholderText = "Besprechungslink";
            this.txtOnlineUrl.Size = new System.Drawing.Size(670, 23);
            this.txtOnlineUrl.TabIndex = 6;
            this.toolTip.SetToolTip(this.txtOnlineUrl, "Link, über den die Teilnehmer der Online-Besprechung beitreten");
            this.txtOnlineUrl.TextChanged += new System.EventHandler(this.txtOnlineUrl_TextChanged);
            // 
            // cboOnline
            // 
            this.cboOnline.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOnline.FormattingEnabled = true;
            this.cboOnline.Items.AddRange(new object[] {
            "Keine Online-Besprechung",
            "Microsoft Teams",
            "Google Meet",
            "Zoom",
            "Cisco Webex",
            "GoTo Meeting",
            "GoTo Webinar",
            "Fernwartung – TeamViewer",
            "Fernwartung – AnyDesk",
            "Fernwartung – RustDesk",
            "Fernwartung – Microsoft Quick Assist"});
            this.cboOnline.DropDownWidth = 260;
            this.cboOnline.Location = new System.Drawing.Point(110, 74);
            this.cboOnline.Name = "cboOnline";
            this.cboOnline.Size = new System.Drawing.Size(170, 23);
            this.cboOnline.TabIndex = 5;
            this.toolTip.SetToolTip(this.cboOnline, "Dienst für die Online-Besprechung oder Fernwartung");
            this.cboOnline.SelectedIndexChanged += new System.EventHandler(this.cboOnline_SelectedIndexChanged);
            // 
            // lblOnline
            // 
            this.lblOnline.AutoSize = true;
            this.lblOnline.Location = new System.Drawing.Point(14, 77);
            this.lblOnline.Name = "lblOnline";
            this.lblOnline.Size = new System.Drawing.Size(45, 15);
            this.lblOnline.TabIndex = 4;
            this.lblOnline.Text = "Online:";
            // 
            // btnMaps
            // 
            this.btnMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMaps.Location = new System.Drawing.Point(1058, 41);
            this.btnMaps.Name = "btnMaps";
            this.btnMaps.Size = new System.Drawing.Size(28, 25);
            this.btnMaps.TabIndex = 4;
            this.toolTip.SetToolTip(this.btnMaps, "In Google Maps öffnen");
            this.btnMaps.UseVisualStyleBackColor = true;
            this.btnMaps.Click += new System.EventHandler(this.btnMaps_Click);
            // 
            // cboLocation
            // 
            this.cboLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cboLocation.FormattingEnabled = true;
            this.cboLocation.Location = new System.Drawing.Point(110, 42);
            this.cboLocation.Name = "cboLocation";
            this.cboLocation.Size = new System.Drawing.Size(942, 23);
            this.cboLocation.TabIndex = 3;
            this.toolTip.SetToolTip(this.cboLocation, "Ort des Termins – Standardort wählen oder frei eingeben");
            this.cboLocation.TextChanged += new System.EventHandler(this.cboLocation_TextChanged);
            // 
            // lblLocation
            // 
            this.lblLocation.AutoSize = true;
            this.lblLocation.Location = new System.Drawing.Point(14, 45);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(27, 15);
            this.lblLocation.TabIndex = 2;
            this.lblLocation.Text = "Ort:";
            // 
            // txtSubject
            // 
            this.txtSubject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSubject.Location = new System.Drawing.Point(110, 10);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(976, 23);
            this.txtSubject.TabIndex = 1;
            this.toolTip.SetToolTip(this.txtSubject, "Betreff des Termins, erscheint im Kalender");
            this.txtSubject.TextChanged += new System.EventHandler(this.txtSubject_TextChanged);
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(14, 13);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(48, 15);
            this.lblSubject.TabIndex = 0;
            this.lblSubject.Text = "Betreff:";
            // 
            // pnlBody
            // 
            this.pnlBody.Controls.Add(this.editor);
            this.pnlBody.Controls.Add(this.barFormat);
            this.pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBody.Location = new System.Drawing.Point(0, 418);
            this.pnlBody.Name = "pnlBody";
            this.pnlBody.Padding = new System.Windows.Forms.Padding(12, 4, 12, 12);
            this.pnlBody.Size = new System.Drawing.Size(1100, 402);
            this.pnlBody.TabIndex = 4;
            // 
            // lstSuggest
            // 
            this.lstSuggest.FormattingEnabled = true;
            this.lstSuggest.IntegralHeight = false;
            this.lstSuggest.ItemHeight = 15;
            this.lstSuggest.Location = new System.Drawing.Point(110, 122);
            this.lstSuggest.Name = "lstSuggest";
            this.lstSuggest.Size = new System.Drawing.Size(420, 124);
            this.lstSuggest.TabIndex = 5;
            this.lstSuggest.TabStop = false;
            this.lstSuggest.Visible = false;
            this.lstSuggest.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lstSuggest_MouseClick);
            // 
            // suggestTimer
            // 
            this.suggestTimer.Interval = 250;
            this.suggestTimer.Tick += new System.EventHandler(this.suggestTimer_Tick);
            // 
            // cmsMoreCalendars
            // 
            this.cmsMoreCalendars.Name = "cmsMoreCalendars";
            this.cmsMoreCalendars.Size = new System.Drawing.Size(61, 4);
            this.cmsMoreCalendars.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.cmsMoreCalendars_Closing);
            this.cmsMoreCalendars.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.cmsMoreCalendars_Closed);
            // 
            // ctxFile
            // 
            this.ctxFile.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFileSave,
            this.miFileSaveClose,
            this.miFileSeparator1,
            this.miFilePrint,
            this.miFileSeparator2,
            this.miFileClose});
            this.ctxFile.Name = "ctxFile";
            this.ctxFile.Size = new System.Drawing.Size(221, 26);
            this.ctxFile.ShowItemToolTips = true;
            // 
            // miFileSave
            // 
            this.miFileSave.Name = "miFileSave";
            this.miFileSave.Size = new System.Drawing.Size(220, 22);
            this.miFileSave.Text = "Speichern";
            this.miFileSave.ToolTipText = "Speichern (Strg+S)";
            this.miFileSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // miFileSaveClose
            // 
            this.miFileSaveClose.Name = "miFileSaveClose";
            this.miFileSaveClose.Size = new System.Drawing.Size(220, 22);
            this.miFileSaveClose.Text = "Speichern && schließen";
            this.miFileSaveClose.ToolTipText = "Speichern und schließen";
            this.miFileSaveClose.Click += new System.EventHandler(this.btnSaveClose_Click);
            // 
            // miFileSeparator1
            // 
            this.miFileSeparator1.Name = "miFileSeparator1";
            this.miFileSeparator1.Size = new System.Drawing.Size(217, 6);
            // 
            // miFilePrint
            // 
            this.miFilePrint.Name = "miFilePrint";
            this.miFilePrint.Size = new System.Drawing.Size(220, 22);
            this.miFilePrint.Text = "Drucken...";
            this.miFilePrint.ToolTipText = "Termin drucken";
            this.miFilePrint.Click += new System.EventHandler(this.miFilePrint_Click);
            // 
            // miFileSeparator2
            // 
            this.miFileSeparator2.Name = "miFileSeparator2";
            this.miFileSeparator2.Size = new System.Drawing.Size(217, 6);
            // 
            // miFileClose
            // 
            this.miFileClose.Name = "miFileClose";
            this.miFileClose.Size = new System.Drawing.Size(220, 22);
            this.miFileClose.Text = "Schließen";
            this.miFileClose.ToolTipText = "Fenster schließen";
            this.miFileClose.Click += new System.EventHandler(this.miFileClose_Click);
            // 
            // ctxCategories
            // 
            this.ctxCategories.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCategoriesPlaceholder});
            this.ctxCategories.Name = "ctxCategories";
            this.ctxCategories.Size = new System.Drawing.Size(221, 26);
            this.ctxCategories.Opening += new System.ComponentModel.CancelEventHandler(this.ctxCategories_Opening);
            // 
            // miCategoriesPlaceholder
            // 
            this.miCategoriesPlaceholder.Enabled = false;
            this.miCategoriesPlaceholder.Name = "miCategoriesPlaceholder";
            this.miCategoriesPlaceholder.Size = new System.Drawing.Size(220, 22);
            this.miCategoriesPlaceholder.Text = "...";
            // 
            // ctxShowAs
            // 
            this.ctxShowAs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miShowAsPlaceholder});
            this.ctxShowAs.Name = "ctxShowAs";
            this.ctxShowAs.Size = new System.Drawing.Size(221, 26);
            this.ctxShowAs.Opening += new System.ComponentModel.CancelEventHandler(this.ctxShowAs_Opening);
            // 
            // miShowAsPlaceholder
            // 
            this.miShowAsPlaceholder.Enabled = false;
            this.miShowAsPlaceholder.Name = "miShowAsPlaceholder";
            this.miShowAsPlaceholder.Size = new System.Drawing.Size(220, 22);
            this.miShowAsPlaceholder.Text = "...";
            // 
            // ctxReminder
            // 
            this.ctxReminder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miReminderPlaceholder});
            this.ctxReminder.Name = "ctxReminder";
            this.ctxReminder.Size = new System.Drawing.Size(221, 26);
            this.ctxReminder.Opening += new System.ComponentModel.CancelEventHandler(this.ctxReminder_Opening);
            // 
            // miReminderPlaceholder
            // 
            this.miReminderPlaceholder.Enabled = false;
            this.miReminderPlaceholder.Name = "miReminderPlaceholder";
            this.miReminderPlaceholder.Size = new System.Drawing.Size(220, 22);
            this.miReminderPlaceholder.Text = "...";
            // 
            // grpSaveClose
            // 
            this.grpSaveClose.Controls.Add(this.btnSaveClose);
            this.grpSaveClose.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
            this.grpSaveClose.Location = new System.Drawing.Point(4, 28);
            this.grpSaveClose.Name = "grpSaveClose";
            this.grpSaveClose.Size = new System.Drawing.Size(100, 95);
            this.grpSaveClose.Tab = "*";
            this.grpSaveClose.TabIndex = 0;
            // 
            // btnSaveClose
            // 
            this.btnSaveClose.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
            this.btnSaveClose.Large = true;
            this.btnSaveClose.Location = new System.Drawing.Point(4, 3);
            this.btnSaveClose.Name = "btnSaveClose";
            this.btnSaveClose.Size = new System.Drawing.Size(70, 74);
            this.btnSaveClose.TabIndex = 0;
            this.btnSaveClose.TabStop = false;
            this.btnSaveClose.Text = "Speichern && schließen";
            this.toolTip.SetToolTip(this.btnSaveClose, "Speichern und schließen (Strg+S speichert ohne zu schließen)");
            this.btnSaveClose.Click += new System.EventHandler(this.btnSaveClose_Click);
            // 
            // grpActions
            // 
            this.grpActions.Controls.Add(this.btnSave);
            this.grpActions.Controls.Add(this.btnDelete);
            this.grpActions.Caption = "Aktionen";
            this.grpActions.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
            this.grpActions.Location = new System.Drawing.Point(4, 28);
            this.grpActions.Name = "grpActions";
            this.grpActions.Size = new System.Drawing.Size(100, 95);
            this.grpActions.Tab = "Termin";
            this.grpActions.TabIndex = 1;
            // 
            // btnSave
            // 
            this.btnSave.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
            this.btnSave.Location = new System.Drawing.Point(4, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 22);
            this.btnSave.TabIndex = 0;
            this.btnSave.TabStop = false;
            this.btnSave.Text = "Speichern";
            this.toolTip.SetToolTip(this.btnSave, "Speichern (Strg+S)");
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Icon = WelnoTix.MailClient.Winform.MailIcon.Delete;
            this.btnDelete.Location = new System.Drawing.Point(4, 3);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(100, 22);
            this.btnDelete.TabIndex = 1;
            this.btnDelete.TabStop = false;
            this.btnDelete.Text = "Löschen";
            this.toolTip.SetToolTip(this.btnDelete, "Termin löschen");
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // grpInvite
            // 
            this.grpInvite.Controls.Add(this.btnInvite);
            this.grpInvite.Caption = "Teilnehmer";
            this.grpInvite.Location = new System.Drawing.Point(4, 28);
            this.grpInvite.Name = "grpInvite";
            this.grpInvite.Size = new System.Drawing.Size(100, 95);
            this.grpInvite.Tab = "Termin";
            this.grpInvite.TabIndex = 2;
            // 
            // btnInvite
            // 
            this.btnInvite.Large = true;
            this.btnInvite.Location = new System.Drawing.Point(4, 3);
            this.btnInvite.Name = "btnInvite";
            this.btnInvite.Size = new System.Drawing.Size(70, 74);
            this.btnInvite.TabIndex = 1;
            this.btnInvite.TabStop = false;
            this.btnInvite.Text = "Teilnehmer einladen";
            this.toolTip.SetToolTip(this.btnInvite, "Teilnehmer in das Feld „An“ eintragen und den Termin zur Besprechung machen");
            this.btnInvite.Click += new System.EventHandler(this.btnInvite_Click);
            // 
            // grpRespond
            // 
            this.grpRespond.Controls.Add(this.btnAccept);
            this.grpRespond.Controls.Add(this.btnTentative);
            this.grpRespond.Controls.Add(this.btnDecline);
            this.grpRespond.Caption = "Antworten";
            this.grpRespond.Location = new System.Drawing.Point(4, 28);
            this.grpRespond.Name = "grpRespond";
            this.grpRespond.Size = new System.Drawing.Size(100, 95);
            this.grpRespond.Tab = "Termin";
            this.grpRespond.TabIndex = 3;
            // 
            // btnAccept
            // 
            this.btnAccept.Location = new System.Drawing.Point(4, 3);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(100, 22);
            this.btnAccept.TabIndex = 0;
            this.btnAccept.TabStop = false;
            this.btnAccept.Text = "Annehmen";
            this.toolTip.SetToolTip(this.btnAccept, "Einladung annehmen und dem Organisator antworten");
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // btnTentative
            // 
            this.btnTentative.Location = new System.Drawing.Point(4, 3);
            this.btnTentative.Name = "btnTentative";
            this.btnTentative.Size = new System.Drawing.Size(100, 22);
            this.btnTentative.TabIndex = 1;
            this.btnTentative.TabStop = false;
            this.btnTentative.Text = "Mit Vorbehalt";
            this.toolTip.SetToolTip(this.btnTentative, "Einladung mit Vorbehalt annehmen");
            this.btnTentative.Click += new System.EventHandler(this.btnTentative_Click);
            // 
            // btnDecline
            // 
            this.btnDecline.Location = new System.Drawing.Point(4, 3);
            this.btnDecline.Name = "btnDecline";
            this.btnDecline.Size = new System.Drawing.Size(100, 22);
            this.btnDecline.TabIndex = 2;
            this.btnDecline.TabStop = false;
            this.btnDecline.Text = "Ablehnen";
            this.toolTip.SetToolTip(this.btnDecline, "Einladung ablehnen und dem Organisator antworten");
            this.btnDecline.Click += new System.EventHandler(this.btnDecline_Click);
            // 
            // grpApptOptions
            // 
            this.grpApptOptions.Controls.Add(this.btnRecurrence);
            this.grpApptOptions.Controls.Add(this.btnShowAs);
            this.grpApptOptions.Controls.Add(this.btnReminder);
            this.grpApptOptions.Caption = "Optionen";
            this.grpApptOptions.Location = new System.Drawing.Point(4, 28);
            this.grpApptOptions.Name = "grpApptOptions";
            this.grpApptOptions.Size = new System.Drawing.Size(100, 95);
            this.grpApptOptions.Tab = "Termin";
            this.grpApptOptions.TabIndex = 4;
            // 
            // btnRecurrence
            // 
            this.btnRecurrence.Large = true;
            this.btnRecurrence.Location = new System.Drawing.Point(4, 3);
            this.btnRecurrence.Name = "btnRecurrence";
            this.btnRecurrence.Size = new System.Drawing.Size(70, 74);
            this.btnRecurrence.TabIndex = 0;
            this.btnRecurrence.TabStop = false;
            this.btnRecurrence.Text = "Wiederholung";
            this.toolTip.SetToolTip(this.btnRecurrence, "Serie festlegen");
            this.btnRecurrence.Click += new System.EventHandler(this.btnRecurrence_Click);
            // 
            // btnShowAs
            // 
            this.btnShowAs.DropDownMenu = this.ctxShowAs;
            this.btnShowAs.Location = new System.Drawing.Point(4, 3);
            this.btnShowAs.Name = "btnShowAs";
            this.btnShowAs.Size = new System.Drawing.Size(100, 22);
            this.btnShowAs.TabIndex = 1;
            this.btnShowAs.TabStop = false;
            this.btnShowAs.Text = "Anzeigen als";
            this.toolTip.SetToolTip(this.btnShowAs, "Festlegen, wie die Zeit im Kalender angezeigt wird");
            // 
            // btnReminder
            // 
            this.btnReminder.DropDownMenu = this.ctxReminder;
            this.btnReminder.Location = new System.Drawing.Point(4, 3);
            this.btnReminder.Name = "btnReminder";
            this.btnReminder.Size = new System.Drawing.Size(100, 22);
            this.btnReminder.TabIndex = 2;
            this.btnReminder.TabStop = false;
            this.btnReminder.Text = "Erinnerung";
            this.toolTip.SetToolTip(this.btnReminder, "Festlegen, wann an den Termin erinnert wird");
            // 
            // grpTags
            // 
            this.grpTags.Controls.Add(this.btnCategorize);
            this.grpTags.Controls.Add(this.btnPrivate);
            this.grpTags.Controls.Add(this.btnHigh);
            this.grpTags.Controls.Add(this.btnLow);
            this.grpTags.Caption = "Markierungen";
            this.grpTags.Location = new System.Drawing.Point(4, 28);
            this.grpTags.Name = "grpTags";
            this.grpTags.Size = new System.Drawing.Size(100, 95);
            this.grpTags.Tab = "Termin";
            this.grpTags.TabIndex = 5;
            // 
            // btnCategorize
            // 
            this.btnCategorize.DropDownMenu = this.ctxCategories;
            this.btnCategorize.Large = true;
            this.btnCategorize.Location = new System.Drawing.Point(4, 3);
            this.btnCategorize.Name = "btnCategorize";
            this.btnCategorize.Size = new System.Drawing.Size(70, 74);
            this.btnCategorize.TabIndex = 0;
            this.btnCategorize.TabStop = false;
            this.btnCategorize.Text = "Kategorisieren";
            this.toolTip.SetToolTip(this.btnCategorize, "Kategorien zuordnen oder entfernen");
            // 
            // btnPrivate
            // 
            this.btnPrivate.Location = new System.Drawing.Point(4, 3);
            this.btnPrivate.Name = "btnPrivate";
            this.btnPrivate.Size = new System.Drawing.Size(100, 22);
            this.btnPrivate.TabIndex = 1;
            this.btnPrivate.TabStop = false;
            this.btnPrivate.Text = "Privat";
            this.toolTip.SetToolTip(this.btnPrivate, "Privat: andere sehen nur „Beschäftigt“");
            this.btnPrivate.Click += new System.EventHandler(this.btnPrivate_Click);
            // 
            // btnHigh
            // 
            this.btnHigh.Icon = WelnoTix.MailClient.Winform.MailIcon.ArrowUp;
            this.btnHigh.Location = new System.Drawing.Point(4, 3);
            this.btnHigh.Name = "btnHigh";
            this.btnHigh.Size = new System.Drawing.Size(100, 22);
            this.btnHigh.TabIndex = 2;
            this.btnHigh.TabStop = false;
            this.btnHigh.Text = "Wichtigkeit: hoch";
            this.toolTip.SetToolTip(this.btnHigh, "Als wichtig kennzeichnen");
            this.btnHigh.Click += new System.EventHandler(this.btnHigh_Click);
            // 
            // btnLow
            // 
            this.btnLow.Icon = WelnoTix.MailClient.Winform.MailIcon.ArrowDown;
            this.btnLow.Location = new System.Drawing.Point(4, 3);
            this.btnLow.Name = "btnLow";
            this.btnLow.Size = new System.Drawing.Size(100, 22);
            this.btnLow.TabIndex = 3;
            this.btnLow.TabStop = false;
            this.btnLow.Text = "Wichtigkeit: niedrig";
            this.toolTip.SetToolTip(this.btnLow, "Mit niedriger Wichtigkeit kennzeichnen");
            this.btnLow.Click += new System.EventHandler(this.btnLow_Click);
            // 
            // grpInclude
            // 
            this.grpInclude.Controls.Add(this.rbnSignature);
            this.grpInclude.Controls.Add(this.rbnTemplate);
            this.grpInclude.Controls.Add(this.rbnQuickParts);
            this.grpInclude.Caption = "Einschließen";
            this.grpInclude.Icon = WelnoTix.MailClient.Winform.MailIcon.ViewIcons;
            this.grpInclude.Location = new System.Drawing.Point(4, 28);
            this.grpInclude.Name = "grpInclude";
            this.grpInclude.Size = new System.Drawing.Size(100, 95);
            this.grpInclude.Tab = "Einfügen";
            this.grpInclude.TabIndex = 6;
            // 
            // grpVoice
            // 
            this.grpVoice.Controls.Add(this.rbnDictate);
            this.grpVoice.Caption = "Sprache";
            this.grpVoice.Icon = WelnoTix.MailClient.Winform.MailIcon.Voice;
            this.grpVoice.Location = new System.Drawing.Point(4, 28);
            this.grpVoice.Name = "grpVoice";
            this.grpVoice.Size = new System.Drawing.Size(120, 95);
            this.grpVoice.Tab = "Termin";
            this.grpVoice.TabIndex = 10;
            // 
            // rbnDictate
            // 
            this.rbnDictate.Icon = WelnoTix.MailClient.Winform.MailIcon.Voice;
            this.rbnDictate.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnDictate.Large = true;
            this.rbnDictate.Location = new System.Drawing.Point(4, 3);
            this.rbnDictate.Name = "rbnDictate";
            this.rbnDictate.Size = new System.Drawing.Size(70, 74);
            this.rbnDictate.TabIndex = 0;
            this.rbnDictate.TabStop = false;
            this.rbnDictate.Text = "Diktieren";
            this.toolTip.SetToolTip(this.rbnDictate, "Windows-Spracheingabe starten (Win+H) und in den Nachrichtentext diktieren");
            this.rbnDictate.Click += new System.EventHandler(this.rbnDictate_Click);
            // 
            // grpMsgTemplates
            // 
            this.grpMsgTemplates.Controls.Add(this.rbnMsgTemplates);
            this.grpMsgTemplates.Caption = "Vorlagen";
            this.grpMsgTemplates.Icon = WelnoTix.MailClient.Winform.MailIcon.Folder;
            this.grpMsgTemplates.Location = new System.Drawing.Point(4, 28);
            this.grpMsgTemplates.Name = "grpMsgTemplates";
            this.grpMsgTemplates.Size = new System.Drawing.Size(120, 95);
            this.grpMsgTemplates.Tab = "Termin";
            this.grpMsgTemplates.TabIndex = 11;
            // 
            // rbnMsgTemplates
            // 
            this.rbnMsgTemplates.DropDownMenu = this.ctxTemplate;
            this.rbnMsgTemplates.Icon = WelnoTix.MailClient.Winform.MailIcon.Folder;
            this.rbnMsgTemplates.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnMsgTemplates.Large = true;
            this.rbnMsgTemplates.Location = new System.Drawing.Point(4, 3);
            this.rbnMsgTemplates.Name = "rbnMsgTemplates";
            this.rbnMsgTemplates.Size = new System.Drawing.Size(70, 74);
            this.rbnMsgTemplates.TabIndex = 0;
            this.rbnMsgTemplates.TabStop = false;
            this.rbnMsgTemplates.Text = "Vorlagen anzeigen";
            this.toolTip.SetToolTip(this.rbnMsgTemplates, "Vorlage laden (Betreff, Text, Anhänge)");
            // 
            // ctxTemplate
            // 
            this.ctxTemplate.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTemplatePlaceholder,
            this.miManageTemplatesSeparator,
            this.miManageTemplates});
            this.ctxTemplate.Name = "ctxTemplate";
            this.ctxTemplate.Size = new System.Drawing.Size(261, 54);
            this.ctxTemplate.ShowItemToolTips = true;
            this.ctxTemplate.Opening += new System.ComponentModel.CancelEventHandler(this.ctxTemplate_Opening);
            // 
            // miTemplatePlaceholder
            // 
            this.miTemplatePlaceholder.Enabled = false;
            this.miTemplatePlaceholder.Name = "miTemplatePlaceholder";
            this.miTemplatePlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miTemplatePlaceholder.Text = "...";
            // 
            // miManageTemplatesSeparator
            // 
            this.miManageTemplatesSeparator.Name = "miManageTemplatesSeparator";
            this.miManageTemplatesSeparator.Size = new System.Drawing.Size(257, 6);
            // 
            // miManageTemplates
            // 
            this.miManageTemplates.Name = "miManageTemplates";
            this.miManageTemplates.Size = new System.Drawing.Size(260, 22);
            this.miManageTemplates.Text = "Vorlagen verwalten...";
            this.miManageTemplates.ToolTipText = "Vorlagen anlegen, bearbeiten oder löschen";
            this.miManageTemplates.Click += new System.EventHandler(this.miManageTemplates_Click);
            // 
            // rbnSignature
            // 
            this.rbnSignature.DropDownMenu = this.ctxSignature;
            this.rbnSignature.Icon = WelnoTix.MailClient.Winform.MailIcon.Edit;
            this.rbnSignature.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnSignature.Large = true;
            this.rbnSignature.Location = new System.Drawing.Point(63, 3);
            this.rbnSignature.Name = "rbnSignature";
            this.rbnSignature.Size = new System.Drawing.Size(68, 74);
            this.rbnSignature.TabIndex = 1;
            this.rbnSignature.TabStop = false;
            this.rbnSignature.Text = "Signatur";
            this.toolTip.SetToolTip(this.rbnSignature, "Signatur in den Text einfügen");
            // 
            // ctxSignature
            // 
            this.ctxSignature.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSignaturePlaceholder,
            this.miManageSignaturesSeparator,
            this.miManageSignatures});
            this.ctxSignature.Name = "ctxSignature";
            this.ctxSignature.Size = new System.Drawing.Size(261, 54);
            this.ctxSignature.ShowItemToolTips = true;
            this.ctxSignature.Opening += new System.ComponentModel.CancelEventHandler(this.ctxSignature_Opening);
            // 
            // miSignaturePlaceholder
            // 
            this.miSignaturePlaceholder.Enabled = false;
            this.miSignaturePlaceholder.Name = "miSignaturePlaceholder";
            this.miSignaturePlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miSignaturePlaceholder.Text = "...";
            // 
            // miManageSignaturesSeparator
            // 
            this.miManageSignaturesSeparator.Name = "miManageSignaturesSeparator";
            this.miManageSignaturesSeparator.Size = new System.Drawing.Size(257, 6);
            // 
            // miManageSignatures
            // 
            this.miManageSignatures.Name = "miManageSignatures";
            this.miManageSignatures.Size = new System.Drawing.Size(260, 22);
            this.miManageSignatures.Text = "Signaturen verwalten...";
            this.miManageSignatures.ToolTipText = "Signaturen anlegen, bearbeiten oder löschen";
            this.miManageSignatures.Click += new System.EventHandler(this.miManageSignatures_Click);
            // 
            // rbnTemplate
            // 
            this.rbnTemplate.DropDownMenu = this.ctxTemplate;
            this.rbnTemplate.Icon = WelnoTix.MailClient.Winform.MailIcon.Folder;
            this.rbnTemplate.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnTemplate.Large = true;
            this.rbnTemplate.Location = new System.Drawing.Point(133, 3);
            this.rbnTemplate.Name = "rbnTemplate";
            this.rbnTemplate.Size = new System.Drawing.Size(61, 74);
            this.rbnTemplate.TabIndex = 2;
            this.rbnTemplate.TabStop = false;
            this.rbnTemplate.Text = "Vorlage";
            this.toolTip.SetToolTip(this.rbnTemplate, "Vorlage laden (Betreff, Text, Anhänge)");
            // 
            // rbnQuickParts
            // 
            this.rbnQuickParts.DropDownMenu = this.ctxQuickParts;
            this.rbnQuickParts.Icon = WelnoTix.MailClient.Winform.MailIcon.ViewIcons;
            this.rbnQuickParts.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnQuickParts.Large = true;
            this.rbnQuickParts.Location = new System.Drawing.Point(4, 3);
            this.rbnQuickParts.Name = "rbnQuickParts";
            this.rbnQuickParts.Size = new System.Drawing.Size(70, 74);
            this.rbnQuickParts.TabIndex = 0;
            this.rbnQuickParts.TabStop = false;
            this.rbnQuickParts.Text = "Schnellbausteine";
            this.toolTip.SetToolTip(this.rbnQuickParts, "Schnellbaustein einfügen – oder Namen tippen und F3 drücken");
            // 
            // ctxQuickParts
            // 
            this.ctxQuickParts.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miQuickPartsPlaceholder,
            this.miManageQuickPartsSeparator,
            this.miManageQuickParts});
            this.ctxQuickParts.Name = "ctxQuickParts";
            this.ctxQuickParts.Size = new System.Drawing.Size(261, 26);
            this.ctxQuickParts.ShowItemToolTips = true;
            this.ctxQuickParts.Opening += new System.ComponentModel.CancelEventHandler(this.ctxQuickParts_Opening);
            this.ctxQuickParts.Opened += new System.EventHandler(this.ctxQuickParts_Opened);
            this.ctxQuickParts.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.ctxQuickParts_Closed);
            // 
            // miQuickPartsPlaceholder
            // 
            this.miQuickPartsPlaceholder.Enabled = false;
            this.miQuickPartsPlaceholder.Name = "miQuickPartsPlaceholder";
            this.miQuickPartsPlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miQuickPartsPlaceholder.Text = "...";
            // 
            // miManageQuickPartsSeparator
            // 
            this.miManageQuickPartsSeparator.Name = "miManageQuickPartsSeparator";
            this.miManageQuickPartsSeparator.Size = new System.Drawing.Size(257, 6);
            // 
            // miManageQuickParts
            // 
            this.miManageQuickParts.Name = "miManageQuickParts";
            this.miManageQuickParts.Size = new System.Drawing.Size(260, 22);
            this.miManageQuickParts.Text = "Schnellbausteine verwalten...";
            this.miManageQuickParts.ToolTipText = "Schnellbausteine anlegen, bearbeiten oder löschen";
            this.miManageQuickParts.Click += new System.EventHandler(this.miManageQuickParts_Click);
            // 
            // grpTables
            // 
            this.grpTables.Controls.Add(this.rbnTable);
            this.grpTables.Caption = "Tabellen";
            this.grpTables.Icon = WelnoTix.MailClient.Winform.MailIcon.Table;
            this.grpTables.Location = new System.Drawing.Point(4, 28);
            this.grpTables.Name = "grpTables";
            this.grpTables.Size = new System.Drawing.Size(120, 95);
            this.grpTables.Tab = "Einfügen";
            this.grpTables.TabIndex = 12;
            // 
            // rbnTable
            // 
            this.rbnTable.DropDownMenu = this.ctxTable;
            this.rbnTable.Icon = WelnoTix.MailClient.Winform.MailIcon.Table;
            this.rbnTable.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnTable.Large = true;
            this.rbnTable.Location = new System.Drawing.Point(4, 3);
            this.rbnTable.Name = "rbnTable";
            this.rbnTable.Size = new System.Drawing.Size(70, 74);
            this.rbnTable.TabIndex = 0;
            this.rbnTable.TabStop = false;
            this.rbnTable.Text = "Tabelle";
            this.toolTip.SetToolTip(this.rbnTable, "Tabelle einfügen");
            // 
            // ctxTable
            // 
            this.ctxTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTable2x2,
            this.miTable3x3,
            this.miTable4x4,
            this.miTable2x5,
            this.miTableSeparator,
            this.miTableCustom});
            this.ctxTable.Name = "ctxTable";
            this.ctxTable.Size = new System.Drawing.Size(261, 136);
            this.ctxTable.ShowItemToolTips = true;
            // 
            // miTable2x2
            // 
            this.miTable2x2.Name = "miTable2x2";
            this.miTable2x2.Size = new System.Drawing.Size(260, 22);
            this.miTable2x2.Tag = "2x2";
            this.miTable2x2.Text = "2 × 2";
            this.miTable2x2.ToolTipText = "Tabelle mit 2 Spalten und 2 Zeilen einfügen";
            this.miTable2x2.Click += new System.EventHandler(this.miTable_Click);
            // 
            // miTable3x3
            // 
            this.miTable3x3.Name = "miTable3x3";
            this.miTable3x3.Size = new System.Drawing.Size(260, 22);
            this.miTable3x3.Tag = "3x3";
            this.miTable3x3.Text = "3 × 3";
            this.miTable3x3.ToolTipText = "Tabelle mit 3 Spalten und 3 Zeilen einfügen";
            this.miTable3x3.Click += new System.EventHandler(this.miTable_Click);
            // 
            // miTable4x4
            // 
            this.miTable4x4.Name = "miTable4x4";
            this.miTable4x4.Size = new System.Drawing.Size(260, 22);
            this.miTable4x4.Tag = "4x4";
            this.miTable4x4.Text = "4 × 4";
            this.miTable4x4.ToolTipText = "Tabelle mit 4 Spalten und 4 Zeilen einfügen";
            this.miTable4x4.Click += new System.EventHandler(this.miTable_Click);
            // 
            // miTable2x5
            // 
            this.miTable2x5.Name = "miTable2x5";
            this.miTable2x5.Size = new System.Drawing.Size(260, 22);
            this.miTable2x5.Tag = "5x2";
            this.miTable2x5.Text = "2 Spalten × 5 Zeilen";
            this.miTable2x5.ToolTipText = "Tabelle mit 2 Spalten und 5 Zeilen einfügen";
            this.miTable2x5.Click += new System.EventHandler(this.miTable_Click);
            // 
            // miTableSeparator
            // 
            this.miTableSeparator.Name = "miTableSeparator";
            this.miTableSeparator.Size = new System.Drawing.Size(257, 6);
            // 
            // miTableCustom
            // 
            this.miTableCustom.Name = "miTableCustom";
            this.miTableCustom.Size = new System.Drawing.Size(260, 22);
            this.miTableCustom.Text = "Tabelle einfügen...";
            this.miTableCustom.ToolTipText = "Tabelle mit frei gewählter Spalten- und Zeilenzahl einfügen";
            this.miTableCustom.Click += new System.EventHandler(this.miTableCustom_Click);
            // 
            // grpIllustrations
            // 
            this.grpIllustrations.Controls.Add(this.rbnImage);
            this.grpIllustrations.Controls.Add(this.rbnShapes);
            this.grpIllustrations.Controls.Add(this.rbnPictograms);
            this.grpIllustrations.Controls.Add(this.rbnScreenshot);
            this.grpIllustrations.Controls.Add(this.rbnChart);
            this.grpIllustrations.Controls.Add(this.rbnSmartArt);
            this.grpIllustrations.Caption = "Illustrationen";
            this.grpIllustrations.Icon = WelnoTix.MailClient.Winform.MailIcon.Image;
            this.grpIllustrations.Location = new System.Drawing.Point(4, 28);
            this.grpIllustrations.Name = "grpIllustrations";
            this.grpIllustrations.Size = new System.Drawing.Size(120, 95);
            this.grpIllustrations.Tab = "Einfügen";
            this.grpIllustrations.TabIndex = 13;
            // 
            // rbnImage
            // 
            this.rbnImage.DropDownMenu = this.ctxImage;
            this.rbnImage.Icon = WelnoTix.MailClient.Winform.MailIcon.Image;
            this.rbnImage.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnImage.Large = true;
            this.rbnImage.Location = new System.Drawing.Point(196, 3);
            this.rbnImage.Name = "rbnImage";
            this.rbnImage.Size = new System.Drawing.Size(54, 74);
            this.rbnImage.SplitButton = true;
            this.rbnImage.TabIndex = 3;
            this.rbnImage.TabStop = false;
            this.rbnImage.Text = "Bilder";
            this.toolTip.SetToolTip(this.rbnImage, "Bild im Text einfügen");
            this.rbnImage.Click += new System.EventHandler(this.btnImage_Click);
            // 
            // ctxImage
            // 
            this.ctxImage.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miImageFile,
            this.miImageUrl});
            this.ctxImage.Name = "ctxImage";
            this.ctxImage.Size = new System.Drawing.Size(261, 48);
            this.ctxImage.ShowItemToolTips = true;
            // 
            // miImageFile
            // 
            this.miImageFile.Name = "miImageFile";
            this.miImageFile.Size = new System.Drawing.Size(260, 22);
            this.miImageFile.Text = "Aus Datei...";
            this.miImageFile.ToolTipText = "Bild aus einer Datei einfügen";
            this.miImageFile.Click += new System.EventHandler(this.miInsertImage_Click);
            // 
            // miImageUrl
            // 
            this.miImageUrl.Name = "miImageUrl";
            this.miImageUrl.Size = new System.Drawing.Size(260, 22);
            this.miImageUrl.Text = "Von Webadresse...";
            this.miImageUrl.ToolTipText = "Bild von einer Webadresse einfügen";
            this.miImageUrl.Click += new System.EventHandler(this.miImageUrl_Click);
            // 
            // rbnShapes
            // 
            this.rbnShapes.DropDownMenu = this.ctxShapes;
            this.rbnShapes.Icon = WelnoTix.MailClient.Winform.MailIcon.Shapes;
            this.rbnShapes.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnShapes.Large = true;
            this.rbnShapes.Location = new System.Drawing.Point(4, 3);
            this.rbnShapes.Name = "rbnShapes";
            this.rbnShapes.Size = new System.Drawing.Size(70, 74);
            this.rbnShapes.TabIndex = 0;
            this.rbnShapes.TabStop = false;
            this.rbnShapes.Text = "Formen";
            this.toolTip.SetToolTip(this.rbnShapes, "Form einfügen");
            // 
            // ctxShapes
            // 
            this.ctxShapes.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miShapesPlaceholder});
            this.ctxShapes.Name = "ctxShapes";
            this.ctxShapes.Size = new System.Drawing.Size(261, 26);
            this.ctxShapes.Opening += new System.ComponentModel.CancelEventHandler(this.ctxShapes_Opening);
            // 
            // miShapesPlaceholder
            // 
            this.miShapesPlaceholder.Enabled = false;
            this.miShapesPlaceholder.Name = "miShapesPlaceholder";
            this.miShapesPlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miShapesPlaceholder.Text = "...";
            // 
            // rbnPictograms
            // 
            this.rbnPictograms.DropDownMenu = this.ctxPictograms;
            this.rbnPictograms.Icon = WelnoTix.MailClient.Winform.MailIcon.Smiley;
            this.rbnPictograms.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnPictograms.Large = true;
            this.rbnPictograms.Location = new System.Drawing.Point(4, 3);
            this.rbnPictograms.Name = "rbnPictograms";
            this.rbnPictograms.Size = new System.Drawing.Size(80, 74);
            this.rbnPictograms.TabIndex = 0;
            this.rbnPictograms.TabStop = false;
            this.rbnPictograms.Text = "Piktogramme";
            this.toolTip.SetToolTip(this.rbnPictograms, "Piktogramm (Emoji) einfügen");
            // 
            // ctxPictograms
            // 
            this.ctxPictograms.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPictogramsPlaceholder});
            this.ctxPictograms.Name = "ctxPictograms";
            this.ctxPictograms.Size = new System.Drawing.Size(261, 26);
            this.ctxPictograms.Opening += new System.ComponentModel.CancelEventHandler(this.ctxPictograms_Opening);
            // 
            // miPictogramsPlaceholder
            // 
            this.miPictogramsPlaceholder.Enabled = false;
            this.miPictogramsPlaceholder.Name = "miPictogramsPlaceholder";
            this.miPictogramsPlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miPictogramsPlaceholder.Text = "...";
            // 
            // rbnScreenshot
            // 
            this.rbnScreenshot.Icon = WelnoTix.MailClient.Winform.MailIcon.DesktopPC;
            this.rbnScreenshot.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnScreenshot.Large = true;
            this.rbnScreenshot.Location = new System.Drawing.Point(4, 3);
            this.rbnScreenshot.Name = "rbnScreenshot";
            this.rbnScreenshot.Size = new System.Drawing.Size(70, 74);
            this.rbnScreenshot.TabIndex = 0;
            this.rbnScreenshot.TabStop = false;
            this.rbnScreenshot.Text = "Screenshot";
            this.toolTip.SetToolTip(this.rbnScreenshot, "Bildschirmfoto im Text einfügen");
            this.rbnScreenshot.Click += new System.EventHandler(this.rbnScreenshot_Click);
            // 
            // rbnChart
            // 
            this.rbnChart.Icon = WelnoTix.MailClient.Winform.MailIcon.Chart;
            this.rbnChart.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnChart.Large = true;
            this.rbnChart.Location = new System.Drawing.Point(4, 3);
            this.rbnChart.Name = "rbnChart";
            this.rbnChart.Size = new System.Drawing.Size(70, 74);
            this.rbnChart.TabIndex = 0;
            this.rbnChart.TabStop = false;
            this.rbnChart.Tag = "Chart";
            this.rbnChart.Text = "Diagramm";
            this.toolTip.SetToolTip(this.rbnChart, "Diagramm als Bild einfügen");
            this.rbnChart.Click += new System.EventHandler(this.insertObject_Click);
            // 
            // rbnSmartArt
            // 
            this.rbnSmartArt.Icon = WelnoTix.MailClient.Winform.MailIcon.SmartArt;
            this.rbnSmartArt.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnSmartArt.Large = true;
            this.rbnSmartArt.Location = new System.Drawing.Point(4, 3);
            this.rbnSmartArt.Name = "rbnSmartArt";
            this.rbnSmartArt.Size = new System.Drawing.Size(70, 74);
            this.rbnSmartArt.TabIndex = 0;
            this.rbnSmartArt.TabStop = false;
            this.rbnSmartArt.Tag = "SmartArt";
            this.rbnSmartArt.Text = "SmartArt";
            this.toolTip.SetToolTip(this.rbnSmartArt, "Liste, Prozess, Zyklus, Hierarchie, Matrix oder Pyramide einfügen");
            this.rbnSmartArt.Click += new System.EventHandler(this.insertObject_Click);
            // 
            // grpLinks
            // 
            this.grpLinks.Controls.Add(this.rbnLink);
            this.grpLinks.Controls.Add(this.rbnBookmark);
            this.grpLinks.Caption = "Links";
            this.grpLinks.Icon = WelnoTix.MailClient.Winform.MailIcon.Link;
            this.grpLinks.Location = new System.Drawing.Point(4, 28);
            this.grpLinks.Name = "grpLinks";
            this.grpLinks.Size = new System.Drawing.Size(120, 95);
            this.grpLinks.Tab = "Einfügen";
            this.grpLinks.TabIndex = 14;
            // 
            // rbnLink
            // 
            this.rbnLink.Icon = WelnoTix.MailClient.Winform.MailIcon.Link;
            this.rbnLink.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnLink.Large = true;
            this.rbnLink.Location = new System.Drawing.Point(196, 27);
            this.rbnLink.Name = "rbnLink";
            this.rbnLink.Size = new System.Drawing.Size(54, 74);
            this.rbnLink.TabIndex = 4;
            this.rbnLink.TabStop = false;
            this.rbnLink.Text = "Link";
            this.toolTip.SetToolTip(this.rbnLink, "Link einfügen (Strg+K)");
            this.rbnLink.Click += new System.EventHandler(this.btnLink_Click);
            // 
            // rbnBookmark
            // 
            this.rbnBookmark.Icon = WelnoTix.MailClient.Winform.MailIcon.Bookmark;
            this.rbnBookmark.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnBookmark.Large = true;
            this.rbnBookmark.Location = new System.Drawing.Point(4, 3);
            this.rbnBookmark.Name = "rbnBookmark";
            this.rbnBookmark.Size = new System.Drawing.Size(70, 74);
            this.rbnBookmark.TabIndex = 0;
            this.rbnBookmark.TabStop = false;
            this.rbnBookmark.Text = "Textmarke";
            this.toolTip.SetToolTip(this.rbnBookmark, "Textmarke (Sprungziel für Links) einfügen");
            this.rbnBookmark.Click += new System.EventHandler(this.rbnBookmark_Click);
            // 
            // grpInsertText
            // 
            this.grpInsertText.Controls.Add(this.rbnTextBox);
            this.grpInsertText.Controls.Add(this.rbnWordArt);
            this.grpInsertText.Controls.Add(this.rbnDropCap);
            this.grpInsertText.Controls.Add(this.rbnDateTime);
            this.grpInsertText.Controls.Add(this.rbnTextFromFile);
            this.grpInsertText.Caption = "Text";
            this.grpInsertText.Icon = WelnoTix.MailClient.Winform.MailIcon.AutoAddSignature;
            this.grpInsertText.Location = new System.Drawing.Point(4, 28);
            this.grpInsertText.Name = "grpInsertText";
            this.grpInsertText.Size = new System.Drawing.Size(120, 95);
            this.grpInsertText.Tab = "Einfügen";
            this.grpInsertText.TabIndex = 15;
            // 
            // rbnTextBox
            // 
            this.rbnTextBox.Icon = WelnoTix.MailClient.Winform.MailIcon.AutoAddSignature;
            this.rbnTextBox.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnTextBox.Large = true;
            this.rbnTextBox.Location = new System.Drawing.Point(4, 3);
            this.rbnTextBox.Name = "rbnTextBox";
            this.rbnTextBox.Size = new System.Drawing.Size(70, 74);
            this.rbnTextBox.TabIndex = 0;
            this.rbnTextBox.TabStop = false;
            this.rbnTextBox.Text = "Textfeld";
            this.toolTip.SetToolTip(this.rbnTextBox, "Umrandetes Textfeld einfügen");
            this.rbnTextBox.Click += new System.EventHandler(this.rbnTextBox_Click);
            // 
            // rbnWordArt
            // 
            this.rbnWordArt.Icon = WelnoTix.MailClient.Winform.MailIcon.WordArt;
            this.rbnWordArt.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnWordArt.Large = true;
            this.rbnWordArt.Location = new System.Drawing.Point(4, 3);
            this.rbnWordArt.Name = "rbnWordArt";
            this.rbnWordArt.Size = new System.Drawing.Size(70, 74);
            this.rbnWordArt.TabIndex = 0;
            this.rbnWordArt.TabStop = false;
            this.rbnWordArt.Tag = "WordArt";
            this.rbnWordArt.Text = "WordArt";
            this.toolTip.SetToolTip(this.rbnWordArt, "Text mit Effekten als Bild einfügen");
            this.rbnWordArt.Click += new System.EventHandler(this.insertObject_Click);
            // 
            // rbnDropCap
            // 
            this.rbnDropCap.Icon = WelnoTix.MailClient.Winform.MailIcon.DropCap;
            this.rbnDropCap.Location = new System.Drawing.Point(4, 3);
            this.rbnDropCap.Name = "rbnDropCap";
            this.rbnDropCap.Size = new System.Drawing.Size(120, 22);
            this.rbnDropCap.TabIndex = 0;
            this.rbnDropCap.TabStop = false;
            this.rbnDropCap.Text = "Initiale";
            this.toolTip.SetToolTip(this.rbnDropCap, "Ersten Buchstaben des markierten Textes als Initiale hervorheben");
            this.rbnDropCap.Click += new System.EventHandler(this.rbnDropCap_Click);
            // 
            // rbnDateTime
            // 
            this.rbnDateTime.DropDownMenu = this.ctxDateTime;
            this.rbnDateTime.Icon = WelnoTix.MailClient.Winform.MailIcon.Calendar;
            this.rbnDateTime.Location = new System.Drawing.Point(4, 3);
            this.rbnDateTime.Name = "rbnDateTime";
            this.rbnDateTime.Size = new System.Drawing.Size(120, 22);
            this.rbnDateTime.TabIndex = 0;
            this.rbnDateTime.TabStop = false;
            this.rbnDateTime.Text = "Datum und Uhrzeit";
            this.toolTip.SetToolTip(this.rbnDateTime, "Aktuelles Datum und Uhrzeit einfügen");
            // 
            // ctxDateTime
            // 
            this.ctxDateTime.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDateTimePlaceholder});
            this.ctxDateTime.Name = "ctxDateTime";
            this.ctxDateTime.Size = new System.Drawing.Size(261, 26);
            this.ctxDateTime.Opening += new System.ComponentModel.CancelEventHandler(this.ctxDateTime_Opening);
            // 
            // miDateTimePlaceholder
            // 
            this.miDateTimePlaceholder.Enabled = false;
            this.miDateTimePlaceholder.Name = "miDateTimePlaceholder";
            this.miDateTimePlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miDateTimePlaceholder.Text = "...";
            // 
            // rbnTextFromFile
            // 
            this.rbnTextFromFile.Icon = WelnoTix.MailClient.Winform.MailIcon.Folder;
            this.rbnTextFromFile.Location = new System.Drawing.Point(4, 3);
            this.rbnTextFromFile.Name = "rbnTextFromFile";
            this.rbnTextFromFile.Size = new System.Drawing.Size(120, 22);
            this.rbnTextFromFile.TabIndex = 0;
            this.rbnTextFromFile.TabStop = false;
            this.rbnTextFromFile.Text = "Objekt";
            this.toolTip.SetToolTip(this.rbnTextFromFile, "Text aus Datei einfügen");
            this.rbnTextFromFile.Click += new System.EventHandler(this.rbnTextFromFile_Click);
            // 
            // grpSymbols
            // 
            this.grpSymbols.Controls.Add(this.rbnFormula);
            this.grpSymbols.Controls.Add(this.rbnSymbol);
            this.grpSymbols.Controls.Add(this.rbnHorizontalRule);
            this.grpSymbols.Caption = "Symbole";
            this.grpSymbols.Icon = WelnoTix.MailClient.Winform.MailIcon.Symbol;
            this.grpSymbols.Location = new System.Drawing.Point(4, 28);
            this.grpSymbols.Name = "grpSymbols";
            this.grpSymbols.Size = new System.Drawing.Size(120, 95);
            this.grpSymbols.Tab = "Einfügen";
            this.grpSymbols.TabIndex = 23;
            // 
            // rbnFormula
            // 
            this.rbnFormula.DropDownMenu = this.ctxFormula;
            this.rbnFormula.Icon = WelnoTix.MailClient.Winform.MailIcon.Formula;
            this.rbnFormula.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnFormula.Large = true;
            this.rbnFormula.Location = new System.Drawing.Point(4, 3);
            this.rbnFormula.Name = "rbnFormula";
            this.rbnFormula.Size = new System.Drawing.Size(70, 74);
            this.rbnFormula.TabIndex = 0;
            this.rbnFormula.TabStop = false;
            this.rbnFormula.Text = "Formel";
            this.toolTip.SetToolTip(this.rbnFormula, "Formel oder mathematisches Zeichen einfügen");
            // 
            // ctxFormula
            // 
            this.ctxFormula.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFormulaPlaceholder});
            this.ctxFormula.Name = "ctxFormula";
            this.ctxFormula.Size = new System.Drawing.Size(261, 26);
            this.ctxFormula.Opening += new System.ComponentModel.CancelEventHandler(this.ctxFormula_Opening);
            // 
            // miFormulaPlaceholder
            // 
            this.miFormulaPlaceholder.Enabled = false;
            this.miFormulaPlaceholder.Name = "miFormulaPlaceholder";
            this.miFormulaPlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miFormulaPlaceholder.Text = "...";
            // 
            // rbnSymbol
            // 
            this.rbnSymbol.DropDownMenu = this.ctxSymbol;
            this.rbnSymbol.Icon = WelnoTix.MailClient.Winform.MailIcon.Symbol;
            this.rbnSymbol.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnSymbol.Large = true;
            this.rbnSymbol.Location = new System.Drawing.Point(4, 3);
            this.rbnSymbol.Name = "rbnSymbol";
            this.rbnSymbol.Size = new System.Drawing.Size(70, 74);
            this.rbnSymbol.TabIndex = 0;
            this.rbnSymbol.TabStop = false;
            this.rbnSymbol.Text = "Symbol";
            this.toolTip.SetToolTip(this.rbnSymbol, "Sonderzeichen einfügen");
            // 
            // ctxSymbol
            // 
            this.ctxSymbol.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSymbolEuro,
            this.miSymbolCopyright,
            this.miSymbolRegistered,
            this.miSymbolTrademark,
            this.miSymbolSection,
            this.miSymbolDegree,
            this.miSymbolPlusMinus,
            this.miSymbolTimes,
            this.miSymbolDash,
            this.miSymbolEllipsis,
            this.miSymbolArrow,
            this.miSymbolCheck});
            this.ctxSymbol.Name = "ctxSymbol";
            this.ctxSymbol.Size = new System.Drawing.Size(261, 268);
            // 
            // miSymbolEuro
            // 
            this.miSymbolEuro.Name = "miSymbolEuro";
            this.miSymbolEuro.Size = new System.Drawing.Size(260, 22);
            this.miSymbolEuro.Text = "€";
            this.miSymbolEuro.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolCopyright
            // 
            this.miSymbolCopyright.Name = "miSymbolCopyright";
            this.miSymbolCopyright.Size = new System.Drawing.Size(260, 22);
            this.miSymbolCopyright.Text = "©";
            this.miSymbolCopyright.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolRegistered
            // 
            this.miSymbolRegistered.Name = "miSymbolRegistered";
            this.miSymbolRegistered.Size = new System.Drawing.Size(260, 22);
            this.miSymbolRegistered.Text = "®";
            this.miSymbolRegistered.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolTrademark
            // 
            this.miSymbolTrademark.Name = "miSymbolTrademark";
            this.miSymbolTrademark.Size = new System.Drawing.Size(260, 22);
            this.miSymbolTrademark.Text = "™";
            this.miSymbolTrademark.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolSection
            // 
            this.miSymbolSection.Name = "miSymbolSection";
            this.miSymbolSection.Size = new System.Drawing.Size(260, 22);
            this.miSymbolSection.Text = "§";
            this.miSymbolSection.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolDegree
            // 
            this.miSymbolDegree.Name = "miSymbolDegree";
            this.miSymbolDegree.Size = new System.Drawing.Size(260, 22);
            this.miSymbolDegree.Text = "°";
            this.miSymbolDegree.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolPlusMinus
            // 
            this.miSymbolPlusMinus.Name = "miSymbolPlusMinus";
            this.miSymbolPlusMinus.Size = new System.Drawing.Size(260, 22);
            this.miSymbolPlusMinus.Text = "±";
            this.miSymbolPlusMinus.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolTimes
            // 
            this.miSymbolTimes.Name = "miSymbolTimes";
            this.miSymbolTimes.Size = new System.Drawing.Size(260, 22);
            this.miSymbolTimes.Text = "×";
            this.miSymbolTimes.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolDash
            // 
            this.miSymbolDash.Name = "miSymbolDash";
            this.miSymbolDash.Size = new System.Drawing.Size(260, 22);
            this.miSymbolDash.Text = "–";
            this.miSymbolDash.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolEllipsis
            // 
            this.miSymbolEllipsis.Name = "miSymbolEllipsis";
            this.miSymbolEllipsis.Size = new System.Drawing.Size(260, 22);
            this.miSymbolEllipsis.Text = "…";
            this.miSymbolEllipsis.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolArrow
            // 
            this.miSymbolArrow.Name = "miSymbolArrow";
            this.miSymbolArrow.Size = new System.Drawing.Size(260, 22);
            this.miSymbolArrow.Text = "→";
            this.miSymbolArrow.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // miSymbolCheck
            // 
            this.miSymbolCheck.Name = "miSymbolCheck";
            this.miSymbolCheck.Size = new System.Drawing.Size(260, 22);
            this.miSymbolCheck.Text = "✓";
            this.miSymbolCheck.Click += new System.EventHandler(this.miSymbol_Click);
            // 
            // rbnHorizontalRule
            // 
            this.rbnHorizontalRule.Icon = WelnoTix.MailClient.Winform.MailIcon.RemoveIndent;
            this.rbnHorizontalRule.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnHorizontalRule.Large = true;
            this.rbnHorizontalRule.Location = new System.Drawing.Point(196, 51);
            this.rbnHorizontalRule.Name = "rbnHorizontalRule";
            this.rbnHorizontalRule.Size = new System.Drawing.Size(70, 74);
            this.rbnHorizontalRule.TabIndex = 5;
            this.rbnHorizontalRule.TabStop = false;
            this.rbnHorizontalRule.Tag = "insertHorizontalRule";
            this.rbnHorizontalRule.Text = "Trennlinie";
            this.toolTip.SetToolTip(this.rbnHorizontalRule, "Trennlinie einfügen");
            this.rbnHorizontalRule.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // grpClipboard
            // 
            this.grpClipboard.Controls.Add(this.rbnPaste);
            this.grpClipboard.Controls.Add(this.rbnCut);
            this.grpClipboard.Controls.Add(this.rbnCopy);
            this.grpClipboard.Controls.Add(this.rbnFormatPainter);
            this.grpClipboard.Caption = "Zwischenablage";
            this.grpClipboard.Icon = WelnoTix.MailClient.Winform.MailIcon.Paste;
            this.grpClipboard.Location = new System.Drawing.Point(173, 0);
            this.grpClipboard.Name = "grpClipboard";
            this.grpClipboard.Size = new System.Drawing.Size(204, 95);
            this.grpClipboard.Tab = "Text formatieren";
            this.grpClipboard.TabIndex = 1;
            // 
            // rbnPaste
            // 
            this.rbnPaste.Icon = WelnoTix.MailClient.Winform.MailIcon.Paste;
            this.rbnPaste.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnPaste.Large = true;
            this.rbnPaste.Location = new System.Drawing.Point(4, 3);
            this.rbnPaste.Name = "rbnPaste";
            this.rbnPaste.Size = new System.Drawing.Size(68, 74);
            this.rbnPaste.TabIndex = 0;
            this.rbnPaste.TabStop = false;
            this.rbnPaste.Text = "Einfügen";
            this.toolTip.SetToolTip(this.rbnPaste, "Einfügen (Strg+V)");
            this.rbnPaste.Click += new System.EventHandler(this.rbnPaste_Click);
            // 
            // rbnCut
            // 
            this.rbnCut.Icon = WelnoTix.MailClient.Winform.MailIcon.Cut;
            this.rbnCut.Location = new System.Drawing.Point(74, 3);
            this.rbnCut.Name = "rbnCut";
            this.rbnCut.Size = new System.Drawing.Size(125, 22);
            this.rbnCut.TabIndex = 1;
            this.rbnCut.TabStop = false;
            this.rbnCut.Text = "Ausschneiden";
            this.toolTip.SetToolTip(this.rbnCut, "Ausschneiden (Strg+X)");
            this.rbnCut.Click += new System.EventHandler(this.rbnCut_Click);
            // 
            // rbnCopy
            // 
            this.rbnCopy.Icon = WelnoTix.MailClient.Winform.MailIcon.Copy;
            this.rbnCopy.Location = new System.Drawing.Point(74, 27);
            this.rbnCopy.Name = "rbnCopy";
            this.rbnCopy.Size = new System.Drawing.Size(97, 22);
            this.rbnCopy.TabIndex = 2;
            this.rbnCopy.TabStop = false;
            this.rbnCopy.Text = "Kopieren";
            this.toolTip.SetToolTip(this.rbnCopy, "Kopieren (Strg+C)");
            this.rbnCopy.Click += new System.EventHandler(this.rbnCopy_Click);
            // 
            // rbnFormatPainter
            // 
            this.rbnFormatPainter.Icon = WelnoTix.MailClient.Winform.MailIcon.FormatPainter;
            this.rbnFormatPainter.Location = new System.Drawing.Point(74, 51);
            this.rbnFormatPainter.Name = "rbnFormatPainter";
            this.rbnFormatPainter.Size = new System.Drawing.Size(125, 22);
            this.rbnFormatPainter.TabIndex = 3;
            this.rbnFormatPainter.TabStop = false;
            this.rbnFormatPainter.Text = "Format übertragen";
            this.toolTip.SetToolTip(this.rbnFormatPainter, "Format übertragen (Strg+Umschalt+C / Strg+Umschalt+V)\r\nDoppelklick: auf mehrere S" +
        "tellen übertragen, Esc beendet");
            this.rbnFormatPainter.Click += new System.EventHandler(this.formatPainter_Click);
            this.rbnFormatPainter.DoubleClick += new System.EventHandler(this.formatPainter_DoubleClick);
            // 
            // grpBasicText
            // 
            this.grpBasicText.Controls.Add(this.rbnBold);
            this.grpBasicText.Controls.Add(this.rbnItalic);
            this.grpBasicText.Controls.Add(this.rbnUnderline);
            this.grpBasicText.Controls.Add(this.rbnBullets);
            this.grpBasicText.Controls.Add(this.rbnNumbers);
            this.grpBasicText.Controls.Add(this.rbnClearFormat);
            this.grpBasicText.Controls.Add(this.rbnTextColor);
            this.grpBasicText.Controls.Add(this.rbnHighlight);
            this.grpBasicText.Controls.Add(this.rbnStrike);
            this.grpBasicText.Caption = "Text";
            this.grpBasicText.Icon = WelnoTix.MailClient.Winform.MailIcon.Bold;
            this.grpBasicText.Location = new System.Drawing.Point(4, 28);
            this.grpBasicText.Name = "grpBasicText";
            this.grpBasicText.Size = new System.Drawing.Size(120, 95);
            this.grpBasicText.Tab = "Text formatieren";
            this.grpBasicText.TabIndex = 8;
            // 
            // rbnBold
            // 
            this.rbnBold.Icon = WelnoTix.MailClient.Winform.MailIcon.Bold;
            this.rbnBold.Location = new System.Drawing.Point(4, 3);
            this.rbnBold.Name = "rbnBold";
            this.rbnBold.Size = new System.Drawing.Size(28, 22);
            this.rbnBold.TabIndex = 0;
            this.rbnBold.TabStop = false;
            this.rbnBold.Tag = "bold";
            this.toolTip.SetToolTip(this.rbnBold, "Fett (Strg+B)");
            this.rbnBold.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnItalic
            // 
            this.rbnItalic.Icon = WelnoTix.MailClient.Winform.MailIcon.Italic;
            this.rbnItalic.Location = new System.Drawing.Point(4, 3);
            this.rbnItalic.Name = "rbnItalic";
            this.rbnItalic.Size = new System.Drawing.Size(28, 22);
            this.rbnItalic.TabIndex = 0;
            this.rbnItalic.TabStop = false;
            this.rbnItalic.Tag = "italic";
            this.toolTip.SetToolTip(this.rbnItalic, "Kursiv (Strg+I)");
            this.rbnItalic.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnUnderline
            // 
            this.rbnUnderline.Icon = WelnoTix.MailClient.Winform.MailIcon.Underline;
            this.rbnUnderline.Location = new System.Drawing.Point(4, 3);
            this.rbnUnderline.Name = "rbnUnderline";
            this.rbnUnderline.Size = new System.Drawing.Size(28, 22);
            this.rbnUnderline.TabIndex = 0;
            this.rbnUnderline.TabStop = false;
            this.rbnUnderline.Tag = "underline";
            this.toolTip.SetToolTip(this.rbnUnderline, "Unterstrichen (Strg+U)");
            this.rbnUnderline.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnBullets
            // 
            this.rbnBullets.Icon = WelnoTix.MailClient.Winform.MailIcon.Bullets;
            this.rbnBullets.Location = new System.Drawing.Point(4, 3);
            this.rbnBullets.Name = "rbnBullets";
            this.rbnBullets.Size = new System.Drawing.Size(28, 22);
            this.rbnBullets.TabIndex = 0;
            this.rbnBullets.TabStop = false;
            this.rbnBullets.Tag = "insertUnorderedList";
            this.toolTip.SetToolTip(this.rbnBullets, "Aufzählung");
            this.rbnBullets.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnNumbers
            // 
            this.rbnNumbers.Icon = WelnoTix.MailClient.Winform.MailIcon.Numbering;
            this.rbnNumbers.Location = new System.Drawing.Point(4, 3);
            this.rbnNumbers.Name = "rbnNumbers";
            this.rbnNumbers.Size = new System.Drawing.Size(28, 22);
            this.rbnNumbers.TabIndex = 0;
            this.rbnNumbers.TabStop = false;
            this.rbnNumbers.Tag = "insertOrderedList";
            this.toolTip.SetToolTip(this.rbnNumbers, "Nummerierung");
            this.rbnNumbers.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnClearFormat
            // 
            this.rbnClearFormat.Icon = WelnoTix.MailClient.Winform.MailIcon.ClearFormat;
            this.rbnClearFormat.Location = new System.Drawing.Point(4, 3);
            this.rbnClearFormat.Name = "rbnClearFormat";
            this.rbnClearFormat.Size = new System.Drawing.Size(28, 22);
            this.rbnClearFormat.TabIndex = 0;
            this.rbnClearFormat.TabStop = false;
            this.rbnClearFormat.Tag = "removeFormat";
            this.toolTip.SetToolTip(this.rbnClearFormat, "Formatierung löschen");
            this.rbnClearFormat.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnTextColor
            // 
            this.rbnTextColor.Icon = WelnoTix.MailClient.Winform.MailIcon.TextColor;
            this.rbnTextColor.IconColor = System.Drawing.Color.FromArgb(196, 43, 28);
            this.rbnTextColor.Location = new System.Drawing.Point(4, 3);
            this.rbnTextColor.Name = "rbnTextColor";
            this.rbnTextColor.Size = new System.Drawing.Size(28, 22);
            this.rbnTextColor.TabIndex = 0;
            this.rbnTextColor.TabStop = false;
            this.toolTip.SetToolTip(this.rbnTextColor, "Schriftfarbe");
            this.rbnTextColor.Click += new System.EventHandler(this.btnTextColor_Click);
            // 
            // rbnHighlight
            // 
            this.rbnHighlight.Icon = WelnoTix.MailClient.Winform.MailIcon.ColorFill;
            this.rbnHighlight.IconColor = System.Drawing.Color.FromArgb(214, 160, 0);
            this.rbnHighlight.Location = new System.Drawing.Point(4, 3);
            this.rbnHighlight.Name = "rbnHighlight";
            this.rbnHighlight.Size = new System.Drawing.Size(28, 22);
            this.rbnHighlight.TabIndex = 0;
            this.rbnHighlight.TabStop = false;
            this.toolTip.SetToolTip(this.rbnHighlight, "Texthervorhebungsfarbe");
            this.rbnHighlight.Click += new System.EventHandler(this.btnHighlight_Click);
            // 
            // rbnStrike
            // 
            this.rbnStrike.Icon = WelnoTix.MailClient.Winform.MailIcon.Stroke;
            this.rbnStrike.Location = new System.Drawing.Point(4, 3);
            this.rbnStrike.Name = "rbnStrike";
            this.rbnStrike.Size = new System.Drawing.Size(28, 22);
            this.rbnStrike.TabIndex = 0;
            this.rbnStrike.TabStop = false;
            this.rbnStrike.Tag = "strikeThrough";
            this.toolTip.SetToolTip(this.rbnStrike, "Durchgestrichen");
            this.rbnStrike.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // grpParagraph
            // 
            this.grpParagraph.Controls.Add(this.rbnParBullets);
            this.grpParagraph.Controls.Add(this.rbnParNumbers);
            this.grpParagraph.Controls.Add(this.rbnParQuote);
            this.grpParagraph.Controls.Add(this.rbnParOutdent);
            this.grpParagraph.Controls.Add(this.rbnParIndent);
            this.grpParagraph.Controls.Add(this.rbnParRule);
            this.grpParagraph.Controls.Add(this.rbnParAlignLeft);
            this.grpParagraph.Controls.Add(this.rbnParAlignCenter);
            this.grpParagraph.Controls.Add(this.rbnParAlignRight);
            this.grpParagraph.Controls.Add(this.rbnParAlignJustify);
            this.grpParagraph.Controls.Add(this.rbnParLineSpacing);
            this.grpParagraph.Caption = "Absatz";
            this.grpParagraph.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignLeft;
            this.grpParagraph.Location = new System.Drawing.Point(4, 28);
            this.grpParagraph.Name = "grpParagraph";
            this.grpParagraph.Size = new System.Drawing.Size(120, 95);
            this.grpParagraph.Tab = "Text formatieren";
            this.grpParagraph.TabIndex = 16;
            // 
            // rbnParBullets
            // 
            this.rbnParBullets.Icon = WelnoTix.MailClient.Winform.MailIcon.Bullets;
            this.rbnParBullets.Location = new System.Drawing.Point(4, 3);
            this.rbnParBullets.Name = "rbnParBullets";
            this.rbnParBullets.Size = new System.Drawing.Size(28, 22);
            this.rbnParBullets.TabIndex = 0;
            this.rbnParBullets.TabStop = false;
            this.rbnParBullets.Tag = "insertUnorderedList";
            this.toolTip.SetToolTip(this.rbnParBullets, "Aufzählung");
            this.rbnParBullets.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParNumbers
            // 
            this.rbnParNumbers.Icon = WelnoTix.MailClient.Winform.MailIcon.Numbering;
            this.rbnParNumbers.Location = new System.Drawing.Point(4, 3);
            this.rbnParNumbers.Name = "rbnParNumbers";
            this.rbnParNumbers.Size = new System.Drawing.Size(28, 22);
            this.rbnParNumbers.TabIndex = 0;
            this.rbnParNumbers.TabStop = false;
            this.rbnParNumbers.Tag = "insertOrderedList";
            this.toolTip.SetToolTip(this.rbnParNumbers, "Nummerierung");
            this.rbnParNumbers.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParQuote
            // 
            this.rbnParQuote.Icon = WelnoTix.MailClient.Winform.MailIcon.Quote;
            this.rbnParQuote.Location = new System.Drawing.Point(4, 3);
            this.rbnParQuote.Name = "rbnParQuote";
            this.rbnParQuote.Size = new System.Drawing.Size(28, 22);
            this.rbnParQuote.TabIndex = 0;
            this.rbnParQuote.TabStop = false;
            this.toolTip.SetToolTip(this.rbnParQuote, "Zitat");
            this.rbnParQuote.Click += new System.EventHandler(this.btnQuote_Click);
            // 
            // rbnParOutdent
            // 
            this.rbnParOutdent.Icon = WelnoTix.MailClient.Winform.MailIcon.Outdent;
            this.rbnParOutdent.Location = new System.Drawing.Point(4, 3);
            this.rbnParOutdent.Name = "rbnParOutdent";
            this.rbnParOutdent.Size = new System.Drawing.Size(28, 22);
            this.rbnParOutdent.TabIndex = 0;
            this.rbnParOutdent.TabStop = false;
            this.rbnParOutdent.Tag = "outdent";
            this.toolTip.SetToolTip(this.rbnParOutdent, "Einzug verkleinern");
            this.rbnParOutdent.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParIndent
            // 
            this.rbnParIndent.Icon = WelnoTix.MailClient.Winform.MailIcon.Indent;
            this.rbnParIndent.Location = new System.Drawing.Point(4, 3);
            this.rbnParIndent.Name = "rbnParIndent";
            this.rbnParIndent.Size = new System.Drawing.Size(28, 22);
            this.rbnParIndent.TabIndex = 0;
            this.rbnParIndent.TabStop = false;
            this.rbnParIndent.Tag = "indent";
            this.toolTip.SetToolTip(this.rbnParIndent, "Einzug vergrößern");
            this.rbnParIndent.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParRule
            // 
            this.rbnParRule.Icon = WelnoTix.MailClient.Winform.MailIcon.RemoveIndent;
            this.rbnParRule.Location = new System.Drawing.Point(4, 3);
            this.rbnParRule.Name = "rbnParRule";
            this.rbnParRule.Size = new System.Drawing.Size(28, 22);
            this.rbnParRule.TabIndex = 0;
            this.rbnParRule.TabStop = false;
            this.rbnParRule.Tag = "insertHorizontalRule";
            this.toolTip.SetToolTip(this.rbnParRule, "Trennlinie");
            this.rbnParRule.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignLeft
            // 
            this.rbnParAlignLeft.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignLeft;
            this.rbnParAlignLeft.Location = new System.Drawing.Point(4, 3);
            this.rbnParAlignLeft.Name = "rbnParAlignLeft";
            this.rbnParAlignLeft.Size = new System.Drawing.Size(28, 22);
            this.rbnParAlignLeft.TabIndex = 0;
            this.rbnParAlignLeft.TabStop = false;
            this.rbnParAlignLeft.Tag = "justifyLeft";
            this.toolTip.SetToolTip(this.rbnParAlignLeft, "Linksbündig");
            this.rbnParAlignLeft.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignCenter
            // 
            this.rbnParAlignCenter.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignCenter;
            this.rbnParAlignCenter.Location = new System.Drawing.Point(4, 3);
            this.rbnParAlignCenter.Name = "rbnParAlignCenter";
            this.rbnParAlignCenter.Size = new System.Drawing.Size(28, 22);
            this.rbnParAlignCenter.TabIndex = 0;
            this.rbnParAlignCenter.TabStop = false;
            this.rbnParAlignCenter.Tag = "justifyCenter";
            this.toolTip.SetToolTip(this.rbnParAlignCenter, "Zentriert");
            this.rbnParAlignCenter.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignRight
            // 
            this.rbnParAlignRight.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignRight;
            this.rbnParAlignRight.Location = new System.Drawing.Point(4, 3);
            this.rbnParAlignRight.Name = "rbnParAlignRight";
            this.rbnParAlignRight.Size = new System.Drawing.Size(28, 22);
            this.rbnParAlignRight.TabIndex = 0;
            this.rbnParAlignRight.TabStop = false;
            this.rbnParAlignRight.Tag = "justifyRight";
            this.toolTip.SetToolTip(this.rbnParAlignRight, "Rechtsbündig");
            this.rbnParAlignRight.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParAlignJustify
            // 
            this.rbnParAlignJustify.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignJustify;
            this.rbnParAlignJustify.Location = new System.Drawing.Point(4, 3);
            this.rbnParAlignJustify.Name = "rbnParAlignJustify";
            this.rbnParAlignJustify.Size = new System.Drawing.Size(28, 22);
            this.rbnParAlignJustify.TabIndex = 0;
            this.rbnParAlignJustify.TabStop = false;
            this.rbnParAlignJustify.Tag = "justifyFull";
            this.toolTip.SetToolTip(this.rbnParAlignJustify, "Blocksatz");
            this.rbnParAlignJustify.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnParLineSpacing
            // 
            this.rbnParLineSpacing.DropDownMenu = this.ctxLineSpacing;
            this.rbnParLineSpacing.Icon = WelnoTix.MailClient.Winform.MailIcon.SpaceBetweenLines;
            this.rbnParLineSpacing.Location = new System.Drawing.Point(4, 3);
            this.rbnParLineSpacing.Name = "rbnParLineSpacing";
            this.rbnParLineSpacing.Size = new System.Drawing.Size(40, 22);
            this.rbnParLineSpacing.TabIndex = 0;
            this.rbnParLineSpacing.TabStop = false;
            this.toolTip.SetToolTip(this.rbnParLineSpacing, "Zeilenabstand");
            // 
            // ctxLineSpacing
            // 
            this.ctxLineSpacing.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miLineSpacingPlaceholder});
            this.ctxLineSpacing.Name = "ctxLineSpacing";
            this.ctxLineSpacing.Size = new System.Drawing.Size(261, 26);
            this.ctxLineSpacing.Opening += new System.ComponentModel.CancelEventHandler(this.ctxLineSpacing_Opening);
            // 
            // miLineSpacingPlaceholder
            // 
            this.miLineSpacingPlaceholder.Enabled = false;
            this.miLineSpacingPlaceholder.Name = "miLineSpacingPlaceholder";
            this.miLineSpacingPlaceholder.Size = new System.Drawing.Size(260, 22);
            this.miLineSpacingPlaceholder.Text = "...";
            // 
            // grpStyles
            // 
            this.grpStyles.Controls.Add(this.rbnStyleNormal);
            this.grpStyles.Controls.Add(this.rbnStyleHeading1);
            this.grpStyles.Controls.Add(this.rbnStyleHeading2);
            this.grpStyles.Controls.Add(this.rbnStyleHeading3);
            this.grpStyles.Caption = "Formatvorlagen";
            this.grpStyles.Icon = WelnoTix.MailClient.Winform.MailIcon.Header;
            this.grpStyles.Location = new System.Drawing.Point(4, 28);
            this.grpStyles.Name = "grpStyles";
            this.grpStyles.Size = new System.Drawing.Size(120, 95);
            this.grpStyles.Tab = "Text formatieren";
            this.grpStyles.TabIndex = 17;
            // 
            // rbnStyleNormal
            // 
            this.rbnStyleNormal.Icon = WelnoTix.MailClient.Winform.MailIcon.Paragraph;
            this.rbnStyleNormal.Location = new System.Drawing.Point(4, 3);
            this.rbnStyleNormal.Name = "rbnStyleNormal";
            this.rbnStyleNormal.Size = new System.Drawing.Size(120, 22);
            this.rbnStyleNormal.TabIndex = 0;
            this.rbnStyleNormal.TabStop = false;
            this.rbnStyleNormal.Tag = "div";
            this.rbnStyleNormal.Text = "Standard";
            this.toolTip.SetToolTip(this.rbnStyleNormal, "Standardabsatz");
            this.rbnStyleNormal.Click += new System.EventHandler(this.rbnStyle_Click);
            // 
            // rbnStyleHeading1
            // 
            this.rbnStyleHeading1.Icon = WelnoTix.MailClient.Winform.MailIcon.Header;
            this.rbnStyleHeading1.Location = new System.Drawing.Point(4, 3);
            this.rbnStyleHeading1.Name = "rbnStyleHeading1";
            this.rbnStyleHeading1.Size = new System.Drawing.Size(120, 22);
            this.rbnStyleHeading1.TabIndex = 0;
            this.rbnStyleHeading1.TabStop = false;
            this.rbnStyleHeading1.Tag = "h1";
            this.rbnStyleHeading1.Text = "Überschrift 1";
            this.toolTip.SetToolTip(this.rbnStyleHeading1, "Absatz als Überschrift 1 formatieren");
            this.rbnStyleHeading1.Click += new System.EventHandler(this.rbnStyle_Click);
            // 
            // rbnStyleHeading2
            // 
            this.rbnStyleHeading2.Icon = WelnoTix.MailClient.Winform.MailIcon.Header;
            this.rbnStyleHeading2.Location = new System.Drawing.Point(4, 3);
            this.rbnStyleHeading2.Name = "rbnStyleHeading2";
            this.rbnStyleHeading2.Size = new System.Drawing.Size(120, 22);
            this.rbnStyleHeading2.TabIndex = 0;
            this.rbnStyleHeading2.TabStop = false;
            this.rbnStyleHeading2.Tag = "h2";
            this.rbnStyleHeading2.Text = "Überschrift 2";
            this.toolTip.SetToolTip(this.rbnStyleHeading2, "Absatz als Überschrift 2 formatieren");
            this.rbnStyleHeading2.Click += new System.EventHandler(this.rbnStyle_Click);
            // 
            // rbnStyleHeading3
            // 
            this.rbnStyleHeading3.Icon = WelnoTix.MailClient.Winform.MailIcon.Header;
            this.rbnStyleHeading3.Location = new System.Drawing.Point(4, 3);
            this.rbnStyleHeading3.Name = "rbnStyleHeading3";
            this.rbnStyleHeading3.Size = new System.Drawing.Size(120, 22);
            this.rbnStyleHeading3.TabIndex = 0;
            this.rbnStyleHeading3.TabStop = false;
            this.rbnStyleHeading3.Tag = "h3";
            this.rbnStyleHeading3.Text = "Überschrift 3";
            this.toolTip.SetToolTip(this.rbnStyleHeading3, "Absatz als Überschrift 3 formatieren");
            this.rbnStyleHeading3.Click += new System.EventHandler(this.rbnStyle_Click);
            // 
            // grpEditing
            // 
            this.grpEditing.Controls.Add(this.rbnUndo);
            this.grpEditing.Controls.Add(this.rbnRedo);
            this.grpEditing.Controls.Add(this.rbnSelectAll);
            this.grpEditing.Caption = "Bearbeiten";
            this.grpEditing.Icon = WelnoTix.MailClient.Winform.MailIcon.Undo;
            this.grpEditing.Location = new System.Drawing.Point(4, 28);
            this.grpEditing.Name = "grpEditing";
            this.grpEditing.Size = new System.Drawing.Size(120, 95);
            this.grpEditing.Tab = "Text formatieren";
            this.grpEditing.TabIndex = 18;
            // 
            // rbnUndo
            // 
            this.rbnUndo.Icon = WelnoTix.MailClient.Winform.MailIcon.Undo;
            this.rbnUndo.Location = new System.Drawing.Point(4, 3);
            this.rbnUndo.Name = "rbnUndo";
            this.rbnUndo.Size = new System.Drawing.Size(120, 22);
            this.rbnUndo.TabIndex = 0;
            this.rbnUndo.TabStop = false;
            this.rbnUndo.Tag = "undo";
            this.rbnUndo.Text = "Rückgängig";
            this.toolTip.SetToolTip(this.rbnUndo, "Rückgängig (Strg+Z)");
            this.rbnUndo.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnRedo
            // 
            this.rbnRedo.Icon = WelnoTix.MailClient.Winform.MailIcon.Redo;
            this.rbnRedo.Location = new System.Drawing.Point(4, 3);
            this.rbnRedo.Name = "rbnRedo";
            this.rbnRedo.Size = new System.Drawing.Size(120, 22);
            this.rbnRedo.TabIndex = 0;
            this.rbnRedo.TabStop = false;
            this.rbnRedo.Tag = "redo";
            this.rbnRedo.Text = "Wiederholen";
            this.toolTip.SetToolTip(this.rbnRedo, "Wiederholen (Strg+Y)");
            this.rbnRedo.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // rbnSelectAll
            // 
            this.rbnSelectAll.Icon = WelnoTix.MailClient.Winform.MailIcon.SelectText;
            this.rbnSelectAll.Location = new System.Drawing.Point(4, 3);
            this.rbnSelectAll.Name = "rbnSelectAll";
            this.rbnSelectAll.Size = new System.Drawing.Size(120, 22);
            this.rbnSelectAll.TabIndex = 0;
            this.rbnSelectAll.TabStop = false;
            this.rbnSelectAll.Text = "Alles markieren";
            this.toolTip.SetToolTip(this.rbnSelectAll, "Gesamten Nachrichtentext markieren (Strg+A)");
            this.rbnSelectAll.Click += new System.EventHandler(this.rbnSelectAll_Click);
            // 
            // grpProofing
            // 
            this.grpProofing.Controls.Add(this.rbnSpelling);
            this.grpProofing.Controls.Add(this.rbnWordCount);
            this.grpProofing.Caption = "Rechtschreibung";
            this.grpProofing.Icon = WelnoTix.MailClient.Winform.MailIcon.Spell;
            this.grpProofing.Location = new System.Drawing.Point(4, 28);
            this.grpProofing.Name = "grpProofing";
            this.grpProofing.Size = new System.Drawing.Size(120, 95);
            this.grpProofing.Tab = "Überprüfen";
            this.grpProofing.TabIndex = 19;
            // 
            // rbnSpelling
            // 
            this.rbnSpelling.Icon = WelnoTix.MailClient.Winform.MailIcon.Spell;
            this.rbnSpelling.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnSpelling.Large = true;
            this.rbnSpelling.Location = new System.Drawing.Point(4, 3);
            this.rbnSpelling.Name = "rbnSpelling";
            this.rbnSpelling.Size = new System.Drawing.Size(70, 74);
            this.rbnSpelling.TabIndex = 0;
            this.rbnSpelling.TabStop = false;
            this.rbnSpelling.Text = "Rechtschreibung";
            this.toolTip.SetToolTip(this.rbnSpelling, "Rechtschreibprüfung beim Schreiben ein- oder ausschalten");
            this.rbnSpelling.Click += new System.EventHandler(this.rbnSpelling_Click);
            // 
            // rbnWordCount
            // 
            this.rbnWordCount.Icon = WelnoTix.MailClient.Winform.MailIcon.WordCount;
            this.rbnWordCount.Location = new System.Drawing.Point(4, 3);
            this.rbnWordCount.Name = "rbnWordCount";
            this.rbnWordCount.Size = new System.Drawing.Size(120, 22);
            this.rbnWordCount.TabIndex = 0;
            this.rbnWordCount.TabStop = false;
            this.rbnWordCount.Text = "Wörter zählen";
            this.toolTip.SetToolTip(this.rbnWordCount, "Wörter und Zeichen zählen");
            this.rbnWordCount.Click += new System.EventHandler(this.rbnWordCount_Click);
            // 
            // grpReviewVoice
            // 
            this.grpReviewVoice.Controls.Add(this.rbnReviewDictate);
            this.grpReviewVoice.Caption = "Sprache";
            this.grpReviewVoice.Icon = WelnoTix.MailClient.Winform.MailIcon.Voice;
            this.grpReviewVoice.Location = new System.Drawing.Point(4, 28);
            this.grpReviewVoice.Name = "grpReviewVoice";
            this.grpReviewVoice.Size = new System.Drawing.Size(120, 95);
            this.grpReviewVoice.Tab = "Überprüfen";
            this.grpReviewVoice.TabIndex = 20;
            // 
            // rbnReviewDictate
            // 
            this.rbnReviewDictate.Icon = WelnoTix.MailClient.Winform.MailIcon.Voice;
            this.rbnReviewDictate.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnReviewDictate.Large = true;
            this.rbnReviewDictate.Location = new System.Drawing.Point(4, 3);
            this.rbnReviewDictate.Name = "rbnReviewDictate";
            this.rbnReviewDictate.Size = new System.Drawing.Size(70, 74);
            this.rbnReviewDictate.TabIndex = 0;
            this.rbnReviewDictate.TabStop = false;
            this.rbnReviewDictate.Text = "Diktieren";
            this.toolTip.SetToolTip(this.rbnReviewDictate, "Windows-Spracheingabe starten (Win+H) und in den Nachrichtentext diktieren");
            this.rbnReviewDictate.Click += new System.EventHandler(this.rbnDictate_Click);
            // 
            // grpHelp
            // 
            this.grpHelp.Controls.Add(this.rbnShortcuts);
            this.grpHelp.Controls.Add(this.rbnHelpQuickParts);
            this.grpHelp.Caption = "Hilfe";
            this.grpHelp.Icon = WelnoTix.MailClient.Winform.MailIcon.Help;
            this.grpHelp.Location = new System.Drawing.Point(4, 28);
            this.grpHelp.Name = "grpHelp";
            this.grpHelp.Size = new System.Drawing.Size(120, 95);
            this.grpHelp.Tab = "Hilfe";
            this.grpHelp.TabIndex = 21;
            // 
            // rbnShortcuts
            // 
            this.rbnShortcuts.Icon = WelnoTix.MailClient.Winform.MailIcon.HelpTopics;
            this.rbnShortcuts.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnShortcuts.Large = true;
            this.rbnShortcuts.Location = new System.Drawing.Point(4, 3);
            this.rbnShortcuts.Name = "rbnShortcuts";
            this.rbnShortcuts.Size = new System.Drawing.Size(70, 74);
            this.rbnShortcuts.TabIndex = 0;
            this.rbnShortcuts.TabStop = false;
            this.rbnShortcuts.Text = "Tastenkombinationen";
            this.toolTip.SetToolTip(this.rbnShortcuts, "Tastenkombinationen im Verfassen-Fenster");
            this.rbnShortcuts.Click += new System.EventHandler(this.rbnShortcuts_Click);
            // 
            // rbnHelpQuickParts
            // 
            this.rbnHelpQuickParts.Icon = WelnoTix.MailClient.Winform.MailIcon.ViewIcons;
            this.rbnHelpQuickParts.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
            this.rbnHelpQuickParts.Large = true;
            this.rbnHelpQuickParts.Location = new System.Drawing.Point(4, 3);
            this.rbnHelpQuickParts.Name = "rbnHelpQuickParts";
            this.rbnHelpQuickParts.Size = new System.Drawing.Size(70, 74);
            this.rbnHelpQuickParts.TabIndex = 0;
            this.rbnHelpQuickParts.TabStop = false;
            this.rbnHelpQuickParts.Text = "Schnellbausteine";
            this.toolTip.SetToolTip(this.rbnHelpQuickParts, "So funktionieren Schnellbausteine (F3)");
            this.rbnHelpQuickParts.Click += new System.EventHandler(this.rbnHelpQuickParts_Click);
            // 
            // txtTellMe
            // 
            this.txtTellMe.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtTellMe.Location = new System.Drawing.Point(560, 3);
            this.txtTellMe.Name = "txtTellMe";
            this.txtTellMe.PlaceholderText = "Was möchten Sie tun?";
            this.txtTellMe.Size = new System.Drawing.Size(240, 23);
            this.txtTellMe.TabIndex = 20;
            this.txtTellMe.TabStop = false;
            this.toolTip.SetToolTip(this.txtTellMe, "Befehl suchen (Alt+Q), mit Eingabe bestätigen");
            this.txtTellMe.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtTellMe_KeyDown);
            // 
            // barFormat
            // 
            this.barFormat.Controls.Add(this.cmbFontFamily);
            this.barFormat.Controls.Add(this.cmbFontSize);
            this.barFormat.Controls.Add(this.sepFormat1);
            this.barFormat.Controls.Add(this.btnBold);
            this.barFormat.Controls.Add(this.btnItalic);
            this.barFormat.Controls.Add(this.btnUnderline);
            this.barFormat.Controls.Add(this.btnStrike);
            this.barFormat.Controls.Add(this.btnTextColor);
            this.barFormat.Controls.Add(this.btnHighlight);
            this.barFormat.Controls.Add(this.sepFormat2);
            this.barFormat.Controls.Add(this.btnBullets);
            this.barFormat.Controls.Add(this.btnNumbers);
            this.barFormat.Controls.Add(this.btnOutdent);
            this.barFormat.Controls.Add(this.btnIndent);
            this.barFormat.Controls.Add(this.sepFormat3);
            this.barFormat.Controls.Add(this.btnAlignLeft);
            this.barFormat.Controls.Add(this.btnAlignCenter);
            this.barFormat.Controls.Add(this.btnAlignRight);
            this.barFormat.Controls.Add(this.btnAlignJustify);
            this.barFormat.Controls.Add(this.sepFormat4);
            this.barFormat.Controls.Add(this.btnLink);
            this.barFormat.Controls.Add(this.btnUnlink);
            this.barFormat.Controls.Add(this.btnImage);
            this.barFormat.Controls.Add(this.btnHorizontalRule);
            this.barFormat.Controls.Add(this.btnQuote);
            this.barFormat.Controls.Add(this.sepFormat5);
            this.barFormat.Controls.Add(this.btnFormatPainter);
            this.barFormat.Controls.Add(this.btnClearFormat);
            this.barFormat.Controls.Add(this.btnUndo);
            this.barFormat.Controls.Add(this.btnRedo);
            this.barFormat.Dock = System.Windows.Forms.DockStyle.Top;
            this.barFormat.Location = new System.Drawing.Point(12, 4);
            this.barFormat.Name = "barFormat";
            this.barFormat.Size = new System.Drawing.Size(1076, 40);
            this.barFormat.TabIndex = 1;
            // 
            // cmbFontFamily
            // 
            this.cmbFontFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFontFamily.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbFontFamily.FormattingEnabled = true;
            this.cmbFontFamily.Items.AddRange(new object[] {
            "Segoe UI",
            "Arial",
            "Calibri",
            "Verdana",
            "Tahoma",
            "Times New Roman",
            "Georgia",
            "Courier New",
            "Consolas"});
            this.cmbFontFamily.Location = new System.Drawing.Point(8, 8);
            this.cmbFontFamily.Name = "cmbFontFamily";
            this.cmbFontFamily.Size = new System.Drawing.Size(150, 23);
            this.cmbFontFamily.TabIndex = 0;
            this.toolTip.SetToolTip(this.cmbFontFamily, "Schriftart des markierten Textes");
            this.cmbFontFamily.SelectedIndexChanged += new System.EventHandler(this.cmbFontFamily_SelectedIndexChanged);
            // 
            // cmbFontSize
            // 
            this.cmbFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFontSize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbFontSize.FormattingEnabled = true;
            this.cmbFontSize.Items.AddRange(new object[] {
            "8",
            "9",
            "10",
            "11",
            "12",
            "14",
            "16",
            "18",
            "24",
            "36"});
            this.cmbFontSize.Location = new System.Drawing.Point(160, 8);
            this.cmbFontSize.Name = "cmbFontSize";
            this.cmbFontSize.Size = new System.Drawing.Size(58, 23);
            this.cmbFontSize.TabIndex = 1;
            this.toolTip.SetToolTip(this.cmbFontSize, "Schriftgrad des markierten Textes");
            this.cmbFontSize.SelectedIndexChanged += new System.EventHandler(this.cmbFontSize_SelectedIndexChanged);
            // 
            // sepFormat1
            // 
            this.sepFormat1.Location = new System.Drawing.Point(220, 5);
            this.sepFormat1.Name = "sepFormat1";
            this.sepFormat1.Size = new System.Drawing.Size(9, 30);
            this.sepFormat1.TabIndex = 2;
            this.sepFormat1.TabStop = false;
            // 
            // btnBold
            // 
            this.btnBold.Icon = WelnoTix.MailClient.Winform.MailIcon.Bold;
            this.btnBold.Location = new System.Drawing.Point(231, 6);
            this.btnBold.Name = "btnBold";
            this.btnBold.Size = new System.Drawing.Size(36, 28);
            this.btnBold.TabIndex = 3;
            this.btnBold.Tag = "bold";
            this.toolTip.SetToolTip(this.btnBold, "Fett (Strg+B)");
            this.btnBold.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnItalic
            // 
            this.btnItalic.Icon = WelnoTix.MailClient.Winform.MailIcon.Italic;
            this.btnItalic.Location = new System.Drawing.Point(269, 6);
            this.btnItalic.Name = "btnItalic";
            this.btnItalic.Size = new System.Drawing.Size(36, 28);
            this.btnItalic.TabIndex = 4;
            this.btnItalic.Tag = "italic";
            this.toolTip.SetToolTip(this.btnItalic, "Kursiv (Strg+I)");
            this.btnItalic.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnUnderline
            // 
            this.btnUnderline.Icon = WelnoTix.MailClient.Winform.MailIcon.Underline;
            this.btnUnderline.Location = new System.Drawing.Point(307, 6);
            this.btnUnderline.Name = "btnUnderline";
            this.btnUnderline.Size = new System.Drawing.Size(36, 28);
            this.btnUnderline.TabIndex = 5;
            this.btnUnderline.Tag = "underline";
            this.toolTip.SetToolTip(this.btnUnderline, "Unterstrichen (Strg+U)");
            this.btnUnderline.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnStrike
            // 
            this.btnStrike.Icon = WelnoTix.MailClient.Winform.MailIcon.Stroke;
            this.btnStrike.Location = new System.Drawing.Point(345, 6);
            this.btnStrike.Name = "btnStrike";
            this.btnStrike.Size = new System.Drawing.Size(36, 28);
            this.btnStrike.TabIndex = 6;
            this.btnStrike.Tag = "strikeThrough";
            this.toolTip.SetToolTip(this.btnStrike, "Durchgestrichen");
            this.btnStrike.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnTextColor
            // 
            this.btnTextColor.Icon = WelnoTix.MailClient.Winform.MailIcon.TextColor;
            this.btnTextColor.Location = new System.Drawing.Point(383, 6);
            this.btnTextColor.Name = "btnTextColor";
            this.btnTextColor.Size = new System.Drawing.Size(36, 28);
            this.btnTextColor.TabIndex = 7;
            this.toolTip.SetToolTip(this.btnTextColor, "Textfarbe");
            this.btnTextColor.Click += new System.EventHandler(this.btnTextColor_Click);
            // 
            // btnHighlight
            // 
            this.btnHighlight.Icon = WelnoTix.MailClient.Winform.MailIcon.ColorFill;
            this.btnHighlight.Location = new System.Drawing.Point(421, 6);
            this.btnHighlight.Name = "btnHighlight";
            this.btnHighlight.Size = new System.Drawing.Size(36, 28);
            this.btnHighlight.TabIndex = 8;
            this.toolTip.SetToolTip(this.btnHighlight, "Texthervorhebung");
            this.btnHighlight.Click += new System.EventHandler(this.btnHighlight_Click);
            // 
            // sepFormat2
            // 
            this.sepFormat2.Location = new System.Drawing.Point(459, 5);
            this.sepFormat2.Name = "sepFormat2";
            this.sepFormat2.Size = new System.Drawing.Size(9, 30);
            this.sepFormat2.TabIndex = 9;
            this.sepFormat2.TabStop = false;
            // 
            // btnBullets
            // 
            this.btnBullets.Icon = WelnoTix.MailClient.Winform.MailIcon.Bullets;
            this.btnBullets.Location = new System.Drawing.Point(470, 6);
            this.btnBullets.Name = "btnBullets";
            this.btnBullets.Size = new System.Drawing.Size(36, 28);
            this.btnBullets.TabIndex = 10;
            this.btnBullets.Tag = "insertUnorderedList";
            this.toolTip.SetToolTip(this.btnBullets, "Aufzählung");
            this.btnBullets.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnNumbers
            // 
            this.btnNumbers.Icon = WelnoTix.MailClient.Winform.MailIcon.Numbering;
            this.btnNumbers.Location = new System.Drawing.Point(508, 6);
            this.btnNumbers.Name = "btnNumbers";
            this.btnNumbers.Size = new System.Drawing.Size(36, 28);
            this.btnNumbers.TabIndex = 11;
            this.btnNumbers.Tag = "insertOrderedList";
            this.toolTip.SetToolTip(this.btnNumbers, "Numerierte Liste");
            this.btnNumbers.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnOutdent
            // 
            this.btnOutdent.Icon = WelnoTix.MailClient.Winform.MailIcon.Outdent;
            this.btnOutdent.Location = new System.Drawing.Point(546, 6);
            this.btnOutdent.Name = "btnOutdent";
            this.btnOutdent.Size = new System.Drawing.Size(36, 28);
            this.btnOutdent.TabIndex = 12;
            this.btnOutdent.Tag = "outdent";
            this.toolTip.SetToolTip(this.btnOutdent, "Einzug verkleinern");
            this.btnOutdent.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnIndent
            // 
            this.btnIndent.Icon = WelnoTix.MailClient.Winform.MailIcon.Indent;
            this.btnIndent.Location = new System.Drawing.Point(584, 6);
            this.btnIndent.Name = "btnIndent";
            this.btnIndent.Size = new System.Drawing.Size(36, 28);
            this.btnIndent.TabIndex = 13;
            this.btnIndent.Tag = "indent";
            this.toolTip.SetToolTip(this.btnIndent, "Einzug vergrößern");
            this.btnIndent.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // sepFormat3
            // 
            this.sepFormat3.Location = new System.Drawing.Point(622, 5);
            this.sepFormat3.Name = "sepFormat3";
            this.sepFormat3.Size = new System.Drawing.Size(9, 30);
            this.sepFormat3.TabIndex = 14;
            this.sepFormat3.TabStop = false;
            // 
            // btnAlignLeft
            // 
            this.btnAlignLeft.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignLeft;
            this.btnAlignLeft.Location = new System.Drawing.Point(633, 6);
            this.btnAlignLeft.Name = "btnAlignLeft";
            this.btnAlignLeft.Size = new System.Drawing.Size(36, 28);
            this.btnAlignLeft.TabIndex = 15;
            this.btnAlignLeft.Tag = "justifyLeft";
            this.toolTip.SetToolTip(this.btnAlignLeft, "Linksbündig");
            this.btnAlignLeft.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnAlignCenter
            // 
            this.btnAlignCenter.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignCenter;
            this.btnAlignCenter.Location = new System.Drawing.Point(671, 6);
            this.btnAlignCenter.Name = "btnAlignCenter";
            this.btnAlignCenter.Size = new System.Drawing.Size(36, 28);
            this.btnAlignCenter.TabIndex = 16;
            this.btnAlignCenter.Tag = "justifyCenter";
            this.toolTip.SetToolTip(this.btnAlignCenter, "Zentriert");
            this.btnAlignCenter.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnAlignRight
            // 
            this.btnAlignRight.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignRight;
            this.btnAlignRight.Location = new System.Drawing.Point(709, 6);
            this.btnAlignRight.Name = "btnAlignRight";
            this.btnAlignRight.Size = new System.Drawing.Size(36, 28);
            this.btnAlignRight.TabIndex = 17;
            this.btnAlignRight.Tag = "justifyRight";
            this.toolTip.SetToolTip(this.btnAlignRight, "Rechtsbündig");
            this.btnAlignRight.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnAlignJustify
            // 
            this.btnAlignJustify.Icon = WelnoTix.MailClient.Winform.MailIcon.AlignJustify;
            this.btnAlignJustify.Location = new System.Drawing.Point(747, 6);
            this.btnAlignJustify.Name = "btnAlignJustify";
            this.btnAlignJustify.Size = new System.Drawing.Size(36, 28);
            this.btnAlignJustify.TabIndex = 18;
            this.btnAlignJustify.Tag = "justifyFull";
            this.toolTip.SetToolTip(this.btnAlignJustify, "Blocksatz");
            this.btnAlignJustify.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // sepFormat4
            // 
            this.sepFormat4.Location = new System.Drawing.Point(785, 5);
            this.sepFormat4.Name = "sepFormat4";
            this.sepFormat4.Size = new System.Drawing.Size(9, 30);
            this.sepFormat4.TabIndex = 19;
            this.sepFormat4.TabStop = false;
            // 
            // btnLink
            // 
            this.btnLink.Icon = WelnoTix.MailClient.Winform.MailIcon.Link;
            this.btnLink.Location = new System.Drawing.Point(796, 6);
            this.btnLink.Name = "btnLink";
            this.btnLink.Size = new System.Drawing.Size(36, 28);
            this.btnLink.TabIndex = 20;
            this.toolTip.SetToolTip(this.btnLink, "Link einfügen (Strg+K)");
            this.btnLink.Click += new System.EventHandler(this.btnLink_Click);
            // 
            // btnUnlink
            // 
            this.btnUnlink.Icon = WelnoTix.MailClient.Winform.MailIcon.Unlink;
            this.btnUnlink.Location = new System.Drawing.Point(834, 6);
            this.btnUnlink.Name = "btnUnlink";
            this.btnUnlink.Size = new System.Drawing.Size(36, 28);
            this.btnUnlink.TabIndex = 21;
            this.btnUnlink.Tag = "unlink";
            this.toolTip.SetToolTip(this.btnUnlink, "Link entfernen");
            this.btnUnlink.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnImage
            // 
            this.btnImage.Icon = WelnoTix.MailClient.Winform.MailIcon.Image;
            this.btnImage.Location = new System.Drawing.Point(872, 6);
            this.btnImage.Name = "btnImage";
            this.btnImage.Size = new System.Drawing.Size(36, 28);
            this.btnImage.TabIndex = 22;
            this.toolTip.SetToolTip(this.btnImage, "Bild im Text einfügen");
            this.btnImage.Click += new System.EventHandler(this.btnImage_Click);
            // 
            // btnHorizontalRule
            // 
            this.btnHorizontalRule.Icon = WelnoTix.MailClient.Winform.MailIcon.RemoveIndent;
            this.btnHorizontalRule.Location = new System.Drawing.Point(910, 6);
            this.btnHorizontalRule.Name = "btnHorizontalRule";
            this.btnHorizontalRule.Size = new System.Drawing.Size(36, 28);
            this.btnHorizontalRule.TabIndex = 23;
            this.btnHorizontalRule.Tag = "insertHorizontalRule";
            this.toolTip.SetToolTip(this.btnHorizontalRule, "Trennlinie einfügen");
            this.btnHorizontalRule.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnQuote
            // 
            this.btnQuote.Icon = WelnoTix.MailClient.Winform.MailIcon.Quote;
            this.btnQuote.Location = new System.Drawing.Point(948, 6);
            this.btnQuote.Name = "btnQuote";
            this.btnQuote.Size = new System.Drawing.Size(36, 28);
            this.btnQuote.TabIndex = 24;
            this.toolTip.SetToolTip(this.btnQuote, "Als Zitat formatieren");
            this.btnQuote.Click += new System.EventHandler(this.btnQuote_Click);
            // 
            // sepFormat5
            // 
            this.sepFormat5.Location = new System.Drawing.Point(986, 5);
            this.sepFormat5.Name = "sepFormat5";
            this.sepFormat5.Size = new System.Drawing.Size(9, 30);
            this.sepFormat5.TabIndex = 25;
            this.sepFormat5.TabStop = false;
            // 
            // btnFormatPainter
            // 
            this.btnFormatPainter.Icon = WelnoTix.MailClient.Winform.MailIcon.FormatPainter;
            this.btnFormatPainter.Location = new System.Drawing.Point(1111, 6);
            this.btnFormatPainter.Name = "btnFormatPainter";
            this.btnFormatPainter.Size = new System.Drawing.Size(36, 28);
            this.btnFormatPainter.TabIndex = 29;
            this.toolTip.SetToolTip(this.btnFormatPainter, "Format übertragen (Strg+Umschalt+C / Strg+Umschalt+V)\r\nDoppelklick: auf mehrere S" +
        "tellen übertragen, Esc beendet");
            this.btnFormatPainter.Click += new System.EventHandler(this.formatPainter_Click);
            this.btnFormatPainter.DoubleClick += new System.EventHandler(this.formatPainter_DoubleClick);
            // 
            // btnClearFormat
            // 
            this.btnClearFormat.Icon = WelnoTix.MailClient.Winform.MailIcon.ClearFormat;
            this.btnClearFormat.Location = new System.Drawing.Point(997, 6);
            this.btnClearFormat.Name = "btnClearFormat";
            this.btnClearFormat.Size = new System.Drawing.Size(36, 28);
            this.btnClearFormat.TabIndex = 26;
            this.btnClearFormat.Tag = "removeFormat";
            this.toolTip.SetToolTip(this.btnClearFormat, "Formatierung entfernen");
            this.btnClearFormat.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnUndo
            // 
            this.btnUndo.Icon = WelnoTix.MailClient.Winform.MailIcon.Undo;
            this.btnUndo.Location = new System.Drawing.Point(1035, 6);
            this.btnUndo.Name = "btnUndo";
            this.btnUndo.Size = new System.Drawing.Size(36, 28);
            this.btnUndo.TabIndex = 27;
            this.btnUndo.Tag = "undo";
            this.toolTip.SetToolTip(this.btnUndo, "Rückgängig (Strg+Z)");
            this.btnUndo.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // btnRedo
            // 
            this.btnRedo.Icon = WelnoTix.MailClient.Winform.MailIcon.Redo;
            this.btnRedo.Location = new System.Drawing.Point(1073, 6);
            this.btnRedo.Name = "btnRedo";
            this.btnRedo.Size = new System.Drawing.Size(36, 28);
            this.btnRedo.TabIndex = 28;
            this.btnRedo.Tag = "redo";
            this.toolTip.SetToolTip(this.btnRedo, "Wiederholen (Strg+Y)");
            this.btnRedo.Click += new System.EventHandler(this.formatCommand_Click);
            // 
            // editor
            // 
            this.editor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editor.Location = new System.Drawing.Point(12, 44);
            this.editor.Name = "editor";
            this.editor.Size = new System.Drawing.Size(1076, 346);
            this.editor.TabIndex = 0;
            this.editor.ContentChanged += new System.EventHandler(this.editor_ContentChanged);
            this.editor.SelectionStateChanged += new System.EventHandler<WelnoTix.MailClient.Winform.Controls.EditorSelectionState>(this.editor_SelectionStateChanged);
            this.editor.LinkRequested += new System.EventHandler(this.editor_LinkRequested);
            this.editor.QuickPartRequested += new System.EventHandler<WelnoTix.MailClient.Winform.Controls.QuickPartRequestEventArgs>(this.editor_QuickPartRequested);
            this.editor.FormatPainterChanged += new System.EventHandler(this.editor_FormatPainterChanged);
            this.editor.SaveQuickPartRequested += new System.EventHandler(this.editor_SaveQuickPartRequested);
            // 
            // AppointmentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1100, 820);
            this.Controls.Add(this.lstSuggest);
            this.Controls.Add(this.pnlBody);
            this.Controls.Add(this.pnlFields);
            this.Controls.Add(this.pnlAttendees);
            this.Controls.Add(this.pnlInfo);
            this.Controls.Add(this.ribbon);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(760, 600);
            this.Name = "AppointmentForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Termin";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AppointmentForm_FormClosing);
            this.Load += new System.EventHandler(this.AppointmentForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AppointmentForm_KeyDown);
            this.barFormat.ResumeLayout(false);
            this.grpHelp.ResumeLayout(false);
            this.grpReviewVoice.ResumeLayout(false);
            this.grpProofing.ResumeLayout(false);
            this.grpEditing.ResumeLayout(false);
            this.grpStyles.ResumeLayout(false);
            this.ctxLineSpacing.ResumeLayout(false);
            this.grpParagraph.ResumeLayout(false);
            this.grpBasicText.ResumeLayout(false);
            this.grpClipboard.ResumeLayout(false);
            this.ctxSymbol.ResumeLayout(false);
            this.ctxFormula.ResumeLayout(false);
            this.grpSymbols.ResumeLayout(false);
            this.ctxDateTime.ResumeLayout(false);
            this.grpInsertText.ResumeLayout(false);
            this.grpLinks.ResumeLayout(false);
            this.ctxPictograms.ResumeLayout(false);
            this.ctxShapes.ResumeLayout(false);
            this.ctxImage.ResumeLayout(false);
            this.grpIllustrations.ResumeLayout(false);
            this.ctxTable.ResumeLayout(false);
            this.grpTables.ResumeLayout(false);
            this.ctxQuickParts.ResumeLayout(false);
            this.ctxSignature.ResumeLayout(false);
            this.ctxTemplate.ResumeLayout(false);
            this.grpMsgTemplates.ResumeLayout(false);
            this.grpVoice.ResumeLayout(false);
            this.grpInclude.ResumeLayout(false);
            this.grpTags.ResumeLayout(false);
            this.grpApptOptions.ResumeLayout(false);
            this.grpRespond.ResumeLayout(false);
            this.grpInvite.ResumeLayout(false);
            this.grpActions.ResumeLayout(false);
            this.grpSaveClose.ResumeLayout(false);
            this.ctxReminder.ResumeLayout(false);
            this.ctxShowAs.ResumeLayout(false);
            this.ctxCategories.ResumeLayout(false);
            this.ctxFile.ResumeLayout(false);
            this.ribbon.ResumeLayout(false);
            this.pnlBody.ResumeLayout(false);
            this.pnlFields.ResumeLayout(false);
            this.pnlAttendees.ResumeLayout(false);
            this.pnlInfo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
