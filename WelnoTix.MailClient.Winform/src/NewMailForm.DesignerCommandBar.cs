/*
 * Builds the compose window's ribbon, toolbars and menus, wiring their clicks to handlers.
 */
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient;

public partial class NewMailForm : System.Windows.Forms.Form
{
    #region Designer

    /// <summary>
    /// Suspends layout first, then leaves the remaining setup to three follow-up methods.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.tlpRoot = new System.Windows.Forms.TableLayoutPanel();
        this.ribbon = new WelnoTix.MailClient.Winform.Controls.MailRibbon();
        this.grpMessage = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.grpSend = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnSend = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSave = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnDiscard = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpClipboard = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnPaste = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnCut = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnCopy = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnFormatPainter = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpNames = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnAddressBook = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnCheckNames = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSalutation = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpInsert = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnAttach = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSignature = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnTemplate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnQuickParts = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnImage = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnLink = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnHorizontalRule = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpTags = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnHighImportance = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnLowImportance = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpOptions = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.grpOptImportance = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnOptHighImportance = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnOptLowImportance = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnShowCc = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnShowBcc = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnReplyTo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnReadReceipt = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnDeliveryReceipt = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSaveDefaultFrom = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpFormat = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnHtml = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnPlainText = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnHtmlSource = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnDefaultFont = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnCollapse = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.barCommand = new WelnoTix.MailClient.Winform.Controls.MailToolBar();
        this.pnlHeader = new System.Windows.Forms.Panel();
        this.tlpHeader = new System.Windows.Forms.TableLayoutPanel();
        this.lblFrom = new System.Windows.Forms.Label();
        this.lblTo = new System.Windows.Forms.Label();
        this.lblCc = new System.Windows.Forms.Label();
        this.lblBcc = new System.Windows.Forms.Label();
        this.lblSubject = new System.Windows.Forms.Label();
        this.fpFrom = new WelnoTix.MailClient.Winform.Controls.FieldPanel();
        this.cmbFrom = new System.Windows.Forms.ComboBox();
        this.boxTo = new WelnoTix.MailClient.Winform.Controls.RecipientBox();
        this.boxCc = new WelnoTix.MailClient.Winform.Controls.RecipientBox();
        this.boxBcc = new WelnoTix.MailClient.Winform.Controls.RecipientBox();
        this.btnPickTo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnSenderMemory = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnPickCc = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnPickBcc = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.fpSubject = new WelnoTix.MailClient.Winform.Controls.FieldPanel();
        this.txtSubject = new System.Windows.Forms.TextBox();
        this.lblGreeting = new System.Windows.Forms.Label();
        this.flpGreeting = new System.Windows.Forms.FlowLayoutPanel();
        this.lblGreetingText = new System.Windows.Forms.Label();
        this.lnkGreetingSave = new System.Windows.Forms.LinkLabel();
        this.lnkGreetingEdit = new System.Windows.Forms.LinkLabel();
        this.lnkGreetingReject = new System.Windows.Forms.LinkLabel();
        this.barFormat = new WelnoTix.MailClient.Winform.Controls.MailToolBar();
        this.editor = new WelnoTix.MailClient.Winform.Controls.HtmlBodyEditor();
        this.attachments = new WelnoTix.MailClient.Winform.Controls.AttachmentStrip();
        this.pnlStatus = new System.Windows.Forms.Panel();
        this.tlpStatus = new System.Windows.Forms.TableLayoutPanel();
        this.lblStatus = new System.Windows.Forms.Label();
        this.prgSending = new System.Windows.Forms.ProgressBar();
        this.lblStatusRight = new System.Windows.Forms.Label();
        this.toolTips = new System.Windows.Forms.ToolTip(this.components);
        this.ctxAttach = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miAttachFile = new System.Windows.Forms.ToolStripMenuItem();
        this.miInsertImage = new System.Windows.Forms.ToolStripMenuItem();
        this.miAttachPlacesSeparator = new System.Windows.Forms.ToolStripSeparator();
        this.miRecentFiles = new System.Windows.Forms.ToolStripMenuItem();
        this.miRecentNone = new System.Windows.Forms.ToolStripMenuItem();
        this.miFavoriteFolders = new System.Windows.Forms.ToolStripMenuItem();
        this.miFavoritesSeparator = new System.Windows.Forms.ToolStripSeparator();
        this.miFavoriteAdd = new System.Windows.Forms.ToolStripMenuItem();
        this.miFavoriteRemove = new System.Windows.Forms.ToolStripMenuItem();
        this.miFavoriteRemoveNone = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxTemplate = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miTemplatePlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.miManageTemplatesSeparator = new System.Windows.Forms.ToolStripSeparator();
        this.miManageTemplates = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxSignature = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miSignaturePlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.miManageSignaturesSeparator = new System.Windows.Forms.ToolStripSeparator();
        this.miManageSignatures = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxPriority = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miPriorityHigh = new System.Windows.Forms.ToolStripMenuItem();
        this.miPriorityNormal = new System.Windows.Forms.ToolStripMenuItem();
        this.miPriorityLow = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miReadReceipt = new System.Windows.Forms.ToolStripMenuItem();
        this.miDeliveryReceipt = new System.Windows.Forms.ToolStripMenuItem();
        this.miOptionsSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.miReplyTo = new System.Windows.Forms.ToolStripMenuItem();
        this.miOptionsSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.miShowCc = new System.Windows.Forms.ToolStripMenuItem();
        this.miShowBcc = new System.Windows.Forms.ToolStripMenuItem();
        this.miOptionsSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        this.miSaveDefaultFrom = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxFormat = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miHtml = new System.Windows.Forms.ToolStripMenuItem();
        this.miPlainText = new System.Windows.Forms.ToolStripMenuItem();
        this.miFormatSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.miEditHtmlSource = new System.Windows.Forms.ToolStripMenuItem();
        this.miDefaultFont = new System.Windows.Forms.ToolStripMenuItem();
        this.miFormatSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.miRichUnavailable = new System.Windows.Forms.ToolStripMenuItem();
        this.btnSend = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.sepCommand1 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
        this.btnAttach = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnTemplate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnSignature = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.sepCommand2 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
        this.btnPriority = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnOptions = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnFormat = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.sepCommand3 = new WelnoTix.MailClient.Winform.Controls.MailToolSeparator();
        this.btnSave = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnDiscard = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.btnShowRibbon = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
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
        this.grpMsgInclude = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnMsgAttach = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnMsgLink = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnMsgSignature = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpVoice = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnDictate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpMsgTemplates = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnMsgTemplates = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpTables = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnTable = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpIllustrations = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.grpLinks = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.grpMeeting = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnMeetingSuggestions = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpInsertText = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnDateTime = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSymbol = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnOutlookItem = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnChart = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSmartArt = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnWordArt = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnPoll = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.ctxPoll = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miPollInsert = new System.Windows.Forms.ToolStripMenuItem();
        this.miPollResults = new System.Windows.Forms.ToolStripMenuItem();
        this.rbnShapes = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnPictograms = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnScreenshot = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnBookmark = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnTextBox = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnDropCap = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnTextFromFile = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpSymbols = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnFormula = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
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
        this.grpStyles = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnStyleNormal = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnStyleHeading1 = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnStyleHeading2 = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnStyleHeading3 = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpEditing = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnUndo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnRedo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnSelectAll = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnFind = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnReplace = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpMsgEditing = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnMsgUndo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnMsgRedo = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnMsgFind = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnMsgReplace = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpProofing = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnSpelling = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnWordCount = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpReviewVoice = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnReviewDictate = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.grpHelp = new WelnoTix.MailClient.Winform.Controls.MailRibbonGroup();
        this.rbnShortcuts = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.rbnHelpQuickParts = new WelnoTix.MailClient.Winform.Controls.MailToolButton();
        this.txtTellMe = new System.Windows.Forms.TextBox();
        this.ctxFile = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miFileSend = new System.Windows.Forms.ToolStripMenuItem();
        this.miFileSaveDraft = new System.Windows.Forms.ToolStripMenuItem();
        this.miFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
        this.miFileSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.miFilePrint = new System.Windows.Forms.ToolStripMenuItem();
        this.miFileSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.miFileClose = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxQuickParts = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.ctxCitations = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miQuickPartsPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.miManageQuickPartsSeparator = new System.Windows.Forms.ToolStripSeparator();
        this.miManageQuickParts = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxTable = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miTable2x2 = new System.Windows.Forms.ToolStripMenuItem();
        this.miTable3x3 = new System.Windows.Forms.ToolStripMenuItem();
        this.miTable4x4 = new System.Windows.Forms.ToolStripMenuItem();
        this.miTable2x5 = new System.Windows.Forms.ToolStripMenuItem();
        this.miTableSeparator = new System.Windows.Forms.ToolStripSeparator();
        this.miTableCustom = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxDateTime = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miDateTimePlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxShapes = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miShapesPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxPictograms = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miPictogramsPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxFormula = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miFormulaPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxImage = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.ctxOutlookItem = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miOutlookMail = new System.Windows.Forms.ToolStripMenuItem();
        this.miOutlookContact = new System.Windows.Forms.ToolStripMenuItem();
        this.miOutlookEvent = new System.Windows.Forms.ToolStripMenuItem();
        this.miOutlookTask = new System.Windows.Forms.ToolStripMenuItem();
        this.miOutlookNote = new System.Windows.Forms.ToolStripMenuItem();
        this.miImageFile = new System.Windows.Forms.ToolStripMenuItem();
        this.miImageUrl = new System.Windows.Forms.ToolStripMenuItem();
        this.ctxLineSpacing = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.miLineSpacingPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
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
        this.tlpRoot.SuspendLayout();
        this.ribbon.SuspendLayout();
        this.grpSend.SuspendLayout();
        this.grpMessage.SuspendLayout();
        this.grpClipboard.SuspendLayout();
        this.grpNames.SuspendLayout();
        this.grpInsert.SuspendLayout();
        this.grpTags.SuspendLayout();
        this.grpOptions.SuspendLayout();
        this.grpOptImportance.SuspendLayout();
        this.grpFormat.SuspendLayout();
        this.grpBasicText.SuspendLayout();
        this.grpMsgInclude.SuspendLayout();
        this.grpVoice.SuspendLayout();
        this.grpMsgTemplates.SuspendLayout();
        this.grpTables.SuspendLayout();
        this.grpIllustrations.SuspendLayout();
        this.grpLinks.SuspendLayout();
        this.grpMeeting.SuspendLayout();
        this.grpInsertText.SuspendLayout();
        this.grpSymbols.SuspendLayout();
        this.grpParagraph.SuspendLayout();
        this.grpStyles.SuspendLayout();
        this.grpEditing.SuspendLayout();
        this.grpMsgEditing.SuspendLayout();
        this.grpProofing.SuspendLayout();
        this.grpReviewVoice.SuspendLayout();
        this.grpHelp.SuspendLayout();
        this.ctxFile.SuspendLayout();
        this.ctxQuickParts.SuspendLayout();
        this.ctxCitations.SuspendLayout();
        this.ctxTable.SuspendLayout();
        this.ctxDateTime.SuspendLayout();
        this.ctxShapes.SuspendLayout();
        this.ctxPictograms.SuspendLayout();
        this.ctxFormula.SuspendLayout();
        this.ctxImage.SuspendLayout();
        this.ctxOutlookItem.SuspendLayout();
        this.ctxPoll.SuspendLayout();
        this.ctxLineSpacing.SuspendLayout();
        this.ctxSymbol.SuspendLayout();
        this.barCommand.SuspendLayout();
        this.barFormat.SuspendLayout();
        this.ctxAttach.SuspendLayout();
        this.ctxTemplate.SuspendLayout();
        this.ctxSignature.SuspendLayout();
        this.ctxPriority.SuspendLayout();
        this.ctxOptions.SuspendLayout();
        this.ctxFormat.SuspendLayout();
        this.pnlHeader.SuspendLayout();
        this.tlpHeader.SuspendLayout();
        this.fpFrom.SuspendLayout();
        this.fpSubject.SuspendLayout();
        this.flpGreeting.SuspendLayout();
        this.pnlStatus.SuspendLayout();
        this.tlpStatus.SuspendLayout();
        this.SuspendLayout();
        //
        // tlpRoot
        //
        this.tlpRoot.ColumnCount = 1;
        this.tlpRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tlpRoot.Controls.Add(this.ribbon, 0, 0);
        this.tlpRoot.Controls.Add(this.barCommand, 0, 1);
        this.tlpRoot.Controls.Add(this.pnlHeader, 0, 2);
        this.tlpRoot.Controls.Add(this.barFormat, 0, 3);
        this.tlpRoot.Controls.Add(this.editor, 0, 4);
        this.tlpRoot.Controls.Add(this.attachments, 0, 5);
        this.tlpRoot.Controls.Add(this.pnlStatus, 0, 6);
        this.tlpRoot.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tlpRoot.Location = new System.Drawing.Point(0, 0);
        this.tlpRoot.Margin = new System.Windows.Forms.Padding(0);
        this.tlpRoot.Name = "tlpRoot";
        this.tlpRoot.RowCount = 7;
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 124F));
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tlpRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
        this.tlpRoot.Size = new System.Drawing.Size(1120, 856);
        this.tlpRoot.TabIndex = 0;
        //
        // barCommand
        //
        this.barCommand.Controls.Add(this.btnSend);
        this.barCommand.Controls.Add(this.sepCommand1);
        this.barCommand.Controls.Add(this.btnAttach);
        this.barCommand.Controls.Add(this.btnTemplate);
        this.barCommand.Controls.Add(this.btnSignature);
        this.barCommand.Controls.Add(this.sepCommand2);
        this.barCommand.Controls.Add(this.btnPriority);
        this.barCommand.Controls.Add(this.btnOptions);
        this.barCommand.Controls.Add(this.btnFormat);
        this.barCommand.Controls.Add(this.sepCommand3);
        this.barCommand.Controls.Add(this.btnSave);
        this.barCommand.Controls.Add(this.btnShowRibbon);
        this.barCommand.Controls.Add(this.btnDiscard);
        this.barCommand.Dock = System.Windows.Forms.DockStyle.Fill;
        this.barCommand.Location = new System.Drawing.Point(0, 124);
        this.barCommand.Margin = new System.Windows.Forms.Padding(0);
        this.barCommand.Name = "barCommand";
        this.barCommand.Size = new System.Drawing.Size(1120, 44);
        this.barCommand.TabIndex = 2;
        //
        // btnSend
        //
        this.btnSend.Accent = true;
        this.btnSend.HorizontalPadding = 12;
        this.btnSend.Icon = WelnoTix.MailClient.Winform.MailIcon.Send;
        this.btnSend.Location = new System.Drawing.Point(8, 7);
        this.btnSend.Name = "btnSend";
        this.btnSend.Size = new System.Drawing.Size(89, 30);
        this.btnSend.TabIndex = 0;
        this.btnSend.Text = "Senden";
        this.toolTips.SetToolTip(this.btnSend, "Nachricht senden (Strg+Enter)");
        this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
        //
        // sepCommand1
        //
        this.sepCommand1.Location = new System.Drawing.Point(99, 7);
        this.sepCommand1.Name = "sepCommand1";
        this.sepCommand1.Size = new System.Drawing.Size(9, 30);
        this.sepCommand1.TabIndex = 1;
        this.sepCommand1.TabStop = false;
        //
        // btnAttach
        //
        this.btnAttach.DropDownMenu = this.ctxAttach;
        this.btnAttach.Icon = WelnoTix.MailClient.Winform.MailIcon.Attach;
        this.btnAttach.Location = new System.Drawing.Point(110, 7);
        this.btnAttach.Name = "btnAttach";
        this.toolTips.SetToolTip(this.btnAttach, "Datei an die Nachricht anhängen – Pfeil: zuletzt verwendete Dateien und Favoriten");
        this.btnAttach.Size = new System.Drawing.Size(111, 30);
        this.btnAttach.TabIndex = 2;
        this.btnAttach.Text = "Anhängen";
        this.btnAttach.Click += new System.EventHandler(this.btnAttach_Click);
        //
        // btnTemplate
        //
        this.btnTemplate.DropDownMenu = this.ctxTemplate;
        this.btnTemplate.Icon = WelnoTix.MailClient.Winform.MailIcon.Template;
        this.btnTemplate.Location = new System.Drawing.Point(223, 7);
        this.btnTemplate.Name = "btnTemplate";
        this.toolTips.SetToolTip(this.btnTemplate, "Vorlage laden oder Vorlagen verwalten");
        this.btnTemplate.Size = new System.Drawing.Size(104, 30);
        this.btnTemplate.TabIndex = 3;
        this.btnTemplate.Text = "Vorlage";
        //
        // btnSignature
        //
        this.btnSignature.DropDownMenu = this.ctxSignature;
        this.btnSignature.Icon = WelnoTix.MailClient.Winform.MailIcon.Signature;
        this.btnSignature.Location = new System.Drawing.Point(329, 7);
        this.btnSignature.Name = "btnSignature";
        this.toolTips.SetToolTip(this.btnSignature, "Signatur einfügen oder Signaturen verwalten");
        this.btnSignature.Size = new System.Drawing.Size(111, 30);
        this.btnSignature.TabIndex = 4;
        this.btnSignature.Text = "Signatur";
        //
        // sepCommand2
        //
        this.sepCommand2.Location = new System.Drawing.Point(442, 7);
        this.sepCommand2.Name = "sepCommand2";
        this.sepCommand2.Size = new System.Drawing.Size(9, 30);
        this.sepCommand2.TabIndex = 5;
        this.sepCommand2.TabStop = false;
        //
        // btnPriority
        //
        this.btnPriority.DropDownMenu = this.ctxPriority;
        this.btnPriority.Icon = WelnoTix.MailClient.Winform.MailIcon.Flag;
        this.btnPriority.Location = new System.Drawing.Point(453, 7);
        this.btnPriority.Name = "btnPriority";
        this.toolTips.SetToolTip(this.btnPriority, "Wichtigkeit der Nachricht festlegen");
        this.btnPriority.Size = new System.Drawing.Size(118, 30);
        this.btnPriority.TabIndex = 6;
        this.btnPriority.Text = "Priorität";
        //
        // btnOptions
        //
        this.btnOptions.DropDownMenu = this.ctxOptions;
        this.btnOptions.Icon = WelnoTix.MailClient.Winform.MailIcon.Settings;
        this.btnOptions.Location = new System.Drawing.Point(573, 7);
        this.btnOptions.Name = "btnOptions";
        this.toolTips.SetToolTip(this.btnOptions, "Lesebestätigung, Antwortadresse, Cc/Bcc und Standardabsender");
        this.btnOptions.Size = new System.Drawing.Size(111, 30);
        this.btnOptions.TabIndex = 7;
        this.btnOptions.Text = "Optionen";
        //
        // btnFormat
        //
        this.btnFormat.DropDownMenu = this.ctxFormat;
        this.btnFormat.Icon = WelnoTix.MailClient.Winform.MailIcon.Code;
        this.btnFormat.Location = new System.Drawing.Point(686, 7);
        this.btnFormat.Name = "btnFormat";
        this.toolTips.SetToolTip(this.btnFormat, "Zwischen HTML und reinem Text wechseln, Quelltext bearbeiten");
        this.btnFormat.Size = new System.Drawing.Size(97, 30);
        this.btnFormat.TabIndex = 8;
        this.btnFormat.Text = "Format";
        //
        // sepCommand3
        //
        this.sepCommand3.Location = new System.Drawing.Point(785, 7);
        this.sepCommand3.Name = "sepCommand3";
        this.sepCommand3.Size = new System.Drawing.Size(9, 30);
        this.sepCommand3.TabIndex = 9;
        this.sepCommand3.TabStop = false;
        //
        // btnSave
        //
        this.btnSave.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
        this.btnSave.Location = new System.Drawing.Point(796, 7);
        this.btnSave.Name = "btnSave";
        this.btnSave.Size = new System.Drawing.Size(104, 30);
        this.btnSave.TabIndex = 10;
        this.btnSave.Text = "Speichern";
        this.toolTips.SetToolTip(this.btnSave, "Nachricht als .eml-Datei speichern");
        this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
        //
        // btnDiscard
        //
        this.btnDiscard.AlignRight = true;
        this.btnDiscard.Icon = WelnoTix.MailClient.Winform.MailIcon.Discard;
        this.btnDiscard.Location = new System.Drawing.Point(902, 7);
        this.btnDiscard.Name = "btnDiscard";
        this.toolTips.SetToolTip(this.btnDiscard, "Nachricht verwerfen und das Fenster schließen");
        this.btnDiscard.Size = new System.Drawing.Size(104, 30);
        this.btnDiscard.TabIndex = 11;
        this.btnDiscard.Text = "Verwerfen";
        this.btnDiscard.Click += new System.EventHandler(this.btnDiscard_Click);
        //
        // btnShowRibbon
        //
        this.btnShowRibbon.AlignRight = true;
        this.btnShowRibbon.Icon = WelnoTix.MailClient.Winform.MailIcon.ChevronDown;
        this.btnShowRibbon.Location = new System.Drawing.Point(1072, 7);
        this.btnShowRibbon.Name = "btnShowRibbon";
        this.btnShowRibbon.Size = new System.Drawing.Size(36, 30);
        this.btnShowRibbon.TabIndex = 12;
        this.toolTips.SetToolTip(this.btnShowRibbon, "Menüband anzeigen");
        this.btnShowRibbon.Click += new System.EventHandler(this.btnShowRibbon_Click);
        //
        // ribbon
        //
        this.ribbon.Controls.Add(this.grpSend);
        this.ribbon.Controls.Add(this.grpMessage);
        this.ribbon.Controls.Add(this.grpClipboard);
        this.ribbon.Controls.Add(this.grpMsgEditing);
        this.ribbon.Controls.Add(this.grpBasicText);
        this.ribbon.Controls.Add(this.grpNames);
        this.ribbon.Controls.Add(this.grpMsgInclude);
        this.ribbon.Controls.Add(this.grpTags);
        this.ribbon.Controls.Add(this.grpVoice);
        this.ribbon.Controls.Add(this.grpMsgTemplates);
        this.ribbon.Controls.Add(this.grpInsert);
        this.ribbon.Controls.Add(this.grpTables);
        this.ribbon.Controls.Add(this.grpIllustrations);
        this.ribbon.Controls.Add(this.grpLinks);
        this.ribbon.Controls.Add(this.grpMeeting);
        this.ribbon.Controls.Add(this.grpInsertText);
        this.ribbon.Controls.Add(this.grpSymbols);
        this.ribbon.Controls.Add(this.grpOptions);
        this.ribbon.Controls.Add(this.grpOptImportance);
        this.ribbon.Controls.Add(this.grpFormat);
        this.ribbon.Controls.Add(this.grpParagraph);
        this.ribbon.Controls.Add(this.grpStyles);
        this.ribbon.Controls.Add(this.grpEditing);
        this.ribbon.Controls.Add(this.grpProofing);
        this.ribbon.Controls.Add(this.grpReviewVoice);
        this.ribbon.Controls.Add(this.grpHelp);
        this.ribbon.Controls.Add(this.rbnCollapse);
        this.ribbon.Controls.Add(this.txtTellMe);
        this.ribbon.Dock = System.Windows.Forms.DockStyle.Fill;
        this.ribbon.FileMenu = this.ctxFile;
        this.ribbon.Location = new System.Drawing.Point(0, 0);
        this.ribbon.Margin = new System.Windows.Forms.Padding(0);
        this.ribbon.Name = "ribbon";
        this.ribbon.SearchBox = this.txtTellMe;
        this.ribbon.Size = new System.Drawing.Size(1120, 124);
        this.ribbon.TabIndex = 1;
        this.ribbon.TabNames = "Nachricht;Einfügen;Optionen;Text formatieren;Überprüfen;Hilfe";
        this.ribbon.SelectedTabChanged += new System.EventHandler(this.ribbon_SelectedTabChanged);
        //
        // txtTellMe
        //
        this.txtTellMe.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtTellMe.Location = new System.Drawing.Point(560, 3);
        this.txtTellMe.Name = "txtTellMe";
        this.txtTellMe.PlaceholderText = "Was möchten Sie tun?";
        this.txtTellMe.Size = new System.Drawing.Size(240, 23);
        this.txtTellMe.TabIndex = 8;
        this.txtTellMe.TabStop = false;
        this.toolTips.SetToolTip(this.txtTellMe, "Befehl suchen (Alt+Q), mit Eingabe bestätigen");
        this.txtTellMe.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtTellMe_KeyDown);
        //
        // grpSend
        //
        this.grpSend.Controls.Add(this.rbnSend);
        this.grpSend.Icon = WelnoTix.MailClient.Winform.MailIcon.Send;
        this.grpSend.Location = new System.Drawing.Point(4, 0);
        this.grpSend.Name = "grpSend";
        this.grpSend.Size = new System.Drawing.Size(64, 95);
        this.grpSend.Tab = "*";
        this.grpSend.TabIndex = 0;
        //
        // grpMessage
        //
        this.grpMessage.Controls.Add(this.rbnSave);
        this.grpMessage.Controls.Add(this.rbnDiscard);
        this.grpMessage.Caption = "Nachricht";
        this.grpMessage.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
        this.grpMessage.Location = new System.Drawing.Point(68, 0);
        this.grpMessage.Name = "grpMessage";
        this.grpMessage.Size = new System.Drawing.Size(105, 95);
        this.grpMessage.Tab = "Nachricht";
        this.grpMessage.TabIndex = 0;
        //
        // rbnSend
        //
        this.rbnSend.Accent = true;
        this.rbnSend.Icon = WelnoTix.MailClient.Winform.MailIcon.Send;
        this.rbnSend.Large = true;
        this.rbnSend.Location = new System.Drawing.Point(4, 3);
        this.rbnSend.Name = "rbnSend";
        this.rbnSend.Size = new System.Drawing.Size(54, 74);
        this.rbnSend.TabIndex = 0;
        this.rbnSend.TabStop = false;
        this.rbnSend.Text = "Senden";
        this.toolTips.SetToolTip(this.rbnSend, "Nachricht senden (Strg+Enter)");
        this.rbnSend.Click += new System.EventHandler(this.btnSend_Click);
        //
        // rbnSave
        //
        this.rbnSave.Icon = WelnoTix.MailClient.Winform.MailIcon.Save;
        this.rbnSave.Location = new System.Drawing.Point(60, 3);
        this.rbnSave.Name = "rbnSave";
        this.rbnSave.Size = new System.Drawing.Size(104, 22);
        this.rbnSave.TabIndex = 1;
        this.rbnSave.TabStop = false;
        this.rbnSave.Text = "Speichern";
        this.toolTips.SetToolTip(this.rbnSave, "Nachricht als .eml-Datei speichern");
        this.rbnSave.Click += new System.EventHandler(this.btnSave_Click);
        //
        // rbnDiscard
        //
        this.rbnDiscard.Icon = WelnoTix.MailClient.Winform.MailIcon.Discard;
        this.rbnDiscard.Location = new System.Drawing.Point(60, 27);
        this.rbnDiscard.Name = "rbnDiscard";
        this.toolTips.SetToolTip(this.rbnDiscard, "Nachricht verwerfen und das Fenster schließen");
        this.rbnDiscard.Size = new System.Drawing.Size(104, 22);
        this.rbnDiscard.TabIndex = 2;
        this.rbnDiscard.TabStop = false;
        this.rbnDiscard.Text = "Verwerfen";
        this.rbnDiscard.Click += new System.EventHandler(this.btnDiscard_Click);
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
        this.grpClipboard.Tab = "Nachricht";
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
        this.toolTips.SetToolTip(this.rbnPaste, "Einfügen (Strg+V)");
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
        this.toolTips.SetToolTip(this.rbnCut, "Ausschneiden (Strg+X)");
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
        this.toolTips.SetToolTip(this.rbnCopy, "Kopieren (Strg+C)");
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
        this.toolTips.SetToolTip(this.rbnFormatPainter, "Format übertragen (Strg+Umschalt+C / Strg+Umschalt+V)\r\nDoppelklick: auf mehrere Stellen übertragen, Esc beendet");
        this.rbnFormatPainter.Click += new System.EventHandler(this.formatPainter_Click);
        this.rbnFormatPainter.DoubleClick += new System.EventHandler(this.formatPainter_DoubleClick);
        //
        // grpMsgEditing
        //
        this.grpMsgEditing.Controls.Add(this.rbnMsgUndo);
        this.grpMsgEditing.Controls.Add(this.rbnMsgRedo);
        this.grpMsgEditing.Controls.Add(this.rbnMsgFind);
        this.grpMsgEditing.Controls.Add(this.rbnMsgReplace);
        this.grpMsgEditing.Caption = "Bearbeiten";
        this.grpMsgEditing.Icon = WelnoTix.MailClient.Winform.MailIcon.Undo;
        this.grpMsgEditing.Location = new System.Drawing.Point(381, 0);
        this.grpMsgEditing.Name = "grpMsgEditing";
        this.grpMsgEditing.Size = new System.Drawing.Size(120, 95);
        this.grpMsgEditing.Tab = "Nachricht";
        this.grpMsgEditing.TabIndex = 24;
        //
        // rbnMsgUndo
        //
        this.rbnMsgUndo.Icon = WelnoTix.MailClient.Winform.MailIcon.Undo;
        this.rbnMsgUndo.Location = new System.Drawing.Point(4, 3);
        this.rbnMsgUndo.Name = "rbnMsgUndo";
        this.rbnMsgUndo.Size = new System.Drawing.Size(120, 22);
        this.rbnMsgUndo.TabIndex = 0;
        this.rbnMsgUndo.TabStop = false;
        this.rbnMsgUndo.Text = "Rückgängig";
        this.toolTips.SetToolTip(this.rbnMsgUndo, "Rückgängig (Strg+Z)");
        this.rbnMsgUndo.Click += new System.EventHandler(this.rbnUndo_Click);
        //
        // rbnMsgRedo
        //
        this.rbnMsgRedo.Icon = WelnoTix.MailClient.Winform.MailIcon.Redo;
        this.rbnMsgRedo.Location = new System.Drawing.Point(4, 27);
        this.rbnMsgRedo.Name = "rbnMsgRedo";
        this.rbnMsgRedo.Size = new System.Drawing.Size(120, 22);
        this.rbnMsgRedo.TabIndex = 1;
        this.rbnMsgRedo.TabStop = false;
        this.rbnMsgRedo.Text = "Wiederholen";
        this.toolTips.SetToolTip(this.rbnMsgRedo, "Wiederholen (Strg+Y)");
        this.rbnMsgRedo.Click += new System.EventHandler(this.rbnRedo_Click);
        //
        // rbnMsgFind
        //
        this.rbnMsgFind.Icon = WelnoTix.MailClient.Winform.MailIcon.Search;
        this.rbnMsgFind.Location = new System.Drawing.Point(4, 51);
        this.rbnMsgFind.Name = "rbnMsgFind";
        this.rbnMsgFind.Size = new System.Drawing.Size(120, 22);
        this.rbnMsgFind.TabIndex = 2;
        this.rbnMsgFind.TabStop = false;
        this.rbnMsgFind.Text = "Suchen";
        this.toolTips.SetToolTip(this.rbnMsgFind, "Im Nachrichtentext suchen (Strg+F)");
        this.rbnMsgFind.Click += new System.EventHandler(this.rbnFind_Click);
        //
        // rbnMsgReplace
        //
        this.rbnMsgReplace.Icon = WelnoTix.MailClient.Winform.MailIcon.Replace;
        this.rbnMsgReplace.Location = new System.Drawing.Point(4, 75);
        this.rbnMsgReplace.Name = "rbnMsgReplace";
        this.rbnMsgReplace.Size = new System.Drawing.Size(120, 22);
        this.rbnMsgReplace.TabIndex = 3;
        this.rbnMsgReplace.TabStop = false;
        this.rbnMsgReplace.Text = "Ersetzen";
        this.toolTips.SetToolTip(this.rbnMsgReplace, "Text im Nachrichtentext suchen und ersetzen (Strg+H)");
        this.rbnMsgReplace.Click += new System.EventHandler(this.rbnReplace_Click);
        //
        // grpNames
        //
        this.grpNames.Controls.Add(this.rbnAddressBook);
        this.grpNames.Controls.Add(this.rbnCheckNames);
        this.grpNames.Controls.Add(this.rbnSalutation);
        this.grpNames.Caption = "Namen";
        this.grpNames.Icon = WelnoTix.MailClient.Winform.MailIcon.AddressBook;
        this.grpNames.Location = new System.Drawing.Point(377, 0);
        this.grpNames.Name = "grpNames";
        this.grpNames.Size = new System.Drawing.Size(229, 95);
        this.grpNames.Tab = "Nachricht";
        this.grpNames.TabIndex = 2;
        //
        // rbnAddressBook
        //
        this.rbnAddressBook.Icon = WelnoTix.MailClient.Winform.MailIcon.AddressBook;
        this.rbnAddressBook.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnAddressBook.Large = true;
        this.rbnAddressBook.Location = new System.Drawing.Point(4, 3);
        this.rbnAddressBook.Name = "rbnAddressBook";
        this.rbnAddressBook.Size = new System.Drawing.Size(82, 74);
        this.rbnAddressBook.TabIndex = 0;
        this.rbnAddressBook.TabStop = false;
        this.rbnAddressBook.Text = "Adressbuch";
        this.toolTips.SetToolTip(this.rbnAddressBook, "Empfänger im Feld \"An\" hinzufügen");
        this.rbnAddressBook.Click += new System.EventHandler(this.btnPickTo_Click);
        //
        // rbnCheckNames
        //
        this.rbnCheckNames.Icon = WelnoTix.MailClient.Winform.MailIcon.CheckNames;
        this.rbnCheckNames.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnCheckNames.Large = true;
        this.rbnCheckNames.Location = new System.Drawing.Point(88, 3);
        this.rbnCheckNames.Name = "rbnCheckNames";
        this.rbnCheckNames.Size = new System.Drawing.Size(68, 74);
        this.rbnCheckNames.TabIndex = 1;
        this.rbnCheckNames.TabStop = false;
        this.rbnCheckNames.Text = "Namen überprüfen";
        this.toolTips.SetToolTip(this.rbnCheckNames, "Alle Empfängeradressen prüfen");
        this.rbnCheckNames.Click += new System.EventHandler(this.rbnCheckNames_Click);
        //
        // rbnSalutation
        //
        this.rbnSalutation.Icon = WelnoTix.MailClient.Winform.MailIcon.Person;
        this.rbnSalutation.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnSalutation.Large = true;
        this.rbnSalutation.Location = new System.Drawing.Point(158, 3);
        this.rbnSalutation.Name = "rbnSalutation";
        this.rbnSalutation.Size = new System.Drawing.Size(68, 74);
        this.rbnSalutation.TabIndex = 2;
        this.rbnSalutation.TabStop = false;
        this.rbnSalutation.Text = "Anrede";
        this.rbnSalutation.Visible = false;
        this.toolTips.SetToolTip(this.rbnSalutation, "Standardanrede eines Empfängers in „An“ ansehen, korrigieren und speichern");
        this.rbnSalutation.Click += new System.EventHandler(this.rbnSalutation_Click);
        //
        // grpInsert
        //
        this.grpInsert.Controls.Add(this.rbnAttach);
        this.grpInsert.Controls.Add(this.rbnSignature);
        this.grpInsert.Controls.Add(this.rbnTemplate);
        this.grpInsert.Controls.Add(this.rbnQuickParts);
        this.grpInsert.Controls.Add(this.rbnOutlookItem);
        this.grpInsert.Controls.Add(this.rbnPoll);
        this.grpInsert.Caption = "Einschließen";
        this.grpInsert.Icon = WelnoTix.MailClient.Winform.MailIcon.Attach;
        this.grpInsert.Location = new System.Drawing.Point(538, 0);
        this.grpInsert.Name = "grpInsert";
        this.grpInsert.Size = new System.Drawing.Size(312, 95);
        this.grpInsert.Tab = "Einfügen";
        this.grpInsert.TabIndex = 3;
        //
        // rbnAttach
        //
        this.rbnAttach.DropDownMenu = this.ctxAttach;
        this.rbnAttach.Icon = WelnoTix.MailClient.Winform.MailIcon.Attach;
        this.rbnAttach.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnAttach.Large = true;
        this.rbnAttach.Location = new System.Drawing.Point(4, 3);
        this.rbnAttach.Name = "rbnAttach";
        this.rbnAttach.Size = new System.Drawing.Size(57, 74);
        this.rbnAttach.TabIndex = 0;
        this.rbnAttach.TabStop = false;
        this.rbnAttach.Text = "Datei anfügen";
        this.toolTips.SetToolTip(this.rbnAttach, "Datei an die Nachricht anhängen");
        this.rbnAttach.Click += new System.EventHandler(this.btnAttach_Click);
        //
        // rbnSignature
        //
        this.rbnSignature.DropDownMenu = this.ctxSignature;
        this.rbnSignature.Icon = WelnoTix.MailClient.Winform.MailIcon.Signature;
        this.rbnSignature.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnSignature.Large = true;
        this.rbnSignature.Location = new System.Drawing.Point(63, 3);
        this.rbnSignature.Name = "rbnSignature";
        this.toolTips.SetToolTip(this.rbnSignature, "Signatur einfügen oder Signaturen verwalten");
        this.rbnSignature.Size = new System.Drawing.Size(68, 74);
        this.rbnSignature.TabIndex = 1;
        this.rbnSignature.TabStop = false;
        this.rbnSignature.Text = "Signatur";
        //
        // rbnTemplate
        //
        this.rbnTemplate.DropDownMenu = this.ctxTemplate;
        this.rbnTemplate.Icon = WelnoTix.MailClient.Winform.MailIcon.Template;
        this.rbnTemplate.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnTemplate.Large = true;
        this.rbnTemplate.Location = new System.Drawing.Point(133, 3);
        this.rbnTemplate.Name = "rbnTemplate";
        this.toolTips.SetToolTip(this.rbnTemplate, "Vorlage laden oder Vorlagen verwalten");
        this.rbnTemplate.Size = new System.Drawing.Size(61, 74);
        this.rbnTemplate.TabIndex = 2;
        this.rbnTemplate.TabStop = false;
        this.rbnTemplate.Text = "Vorlage";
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
        this.toolTips.SetToolTip(this.rbnImage, "Bild im Text einfügen");
        this.rbnImage.Click += new System.EventHandler(this.btnImage_Click);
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
        this.toolTips.SetToolTip(this.rbnLink, "Link einfügen (Strg+K)");
        this.rbnLink.Click += new System.EventHandler(this.btnLink_Click);
        //
        // rbnHorizontalRule
        //
        this.rbnHorizontalRule.Icon = WelnoTix.MailClient.Winform.MailIcon.HorizontalRule;
        this.rbnHorizontalRule.IconColor = System.Drawing.Color.FromArgb(15, 108, 189);
        this.rbnHorizontalRule.Large = true;
        this.rbnHorizontalRule.Location = new System.Drawing.Point(196, 51);
        this.rbnHorizontalRule.Name = "rbnHorizontalRule";
        this.rbnHorizontalRule.Size = new System.Drawing.Size(70, 74);
        this.rbnHorizontalRule.TabIndex = 5;
        this.rbnHorizontalRule.TabStop = false;
        this.rbnHorizontalRule.Tag = "insertHorizontalRule";
        this.rbnHorizontalRule.Text = "Trennlinie";
        this.toolTips.SetToolTip(this.rbnHorizontalRule, "Trennlinie einfügen");
        this.rbnHorizontalRule.Click += new System.EventHandler(this.formatCommand_Click);
        //
        // grpTags
        //
        this.grpTags.Controls.Add(this.rbnHighImportance);
        this.grpTags.Controls.Add(this.rbnLowImportance);
        this.grpTags.Caption = "Markierungen";
        this.grpTags.Icon = WelnoTix.MailClient.Winform.MailIcon.Flag;
        this.grpTags.Location = new System.Drawing.Point(850, 0);
        this.InitializeComponentPart2();
        this.InitializeComponentPart3();
        this.InitializeComponentPart4();
    }

    #endregion
}
