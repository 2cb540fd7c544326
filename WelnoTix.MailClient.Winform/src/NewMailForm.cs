/*
 * Holds the state of a mail-composing Windows Forms form, declared as fields of one part of a
 * partial class. The fields fall into fixed limits, injected services and configuration, flags and
 * cached values, and references to the ribbon, toolbars, header fields, body editor, attachment
 * strip and status area. The readonly service fields can be set only by a constructor or field
 * initializer, so they keep the same references for the form's lifetime. The other fields start at
 * their C# defaults: false, 0 or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.MailClient.Winform.Controls;
using Microsoft.Extensions.Logging;

namespace WelnoTix.MailClient {
    public partial class NewMailForm : Form {
        /// <summary>
        /// The L suffix makes the first factor long, so the multiplication runs in 64-bit
        /// arithmetic: 20 × 1024 × 1024 = 20,971,520 bytes, or 20 MiB.
        /// </summary>
        private const long AttachmentWarnSize = 20L * 1024 * 1024;

        /// <summary>
        /// These three float heights start at 0 and are not readonly, so they hold nothing useful
        /// until some code assigns them.
        /// </summary>
        private float _ribbonRowHeight;
        private float _commandBarRowHeight;
        private float _formatBarRowHeight;

        /// <summary>
        /// These readonly references can be assigned only during construction, so none of them can
        /// be swapped after the form exists.
        /// </summary>
        private readonly IServiceProvider _services;
        private readonly MailClientFactory _clientFactory;
        private readonly MailConfig _mailConfig;
        private readonly ILogger<NewMailForm> _logger;
        /// <summary>
        /// Readonly fixes only the reference; the spell-check object itself may still change state.
        /// </summary>
        private readonly TextBoxSpellCheck _subjectSpelling;
        /// <summary>
        /// The following fields are mutable, and each starts at false, 0 or null until assigned.
        /// </summary>
        private EmailProvider _provider;
        private EmailContact _replyTo;
        private bool _requestReadReceipt;
        private bool _requestDeliveryReceipt;
        private bool _dirty;
        private bool _sending;
        private bool _suppressFontEvents;
        private bool _closingAfterSend;
        private MailDbContext _mailDb;
        /// <summary>
        /// This flag and _mailDb are separate fields, so _mailDb being null is not enough to tell
        /// whether it was ever set; the flag records that on its own.
        /// </summary>
        private bool _mailDbResolved;
        private string _templateId;
        private MailTemplateCache _templateCache;
        /// <summary>
        /// This flag sits beside _templateCache in the same way that _mailDbResolved sits beside
        /// _mailDb.
        /// </summary>
        private bool _templateCacheResolved;
        private string _defaultSignature;
        private bool _defaultSignatureApplied;
        private string _currentSignature;
        private string _signatureSender;
        private string _signatureRecipients;
        private bool _signatureChosen;
        /// <summary>
        /// This int starts at 0, as do _senderRequest and _greetingVersion below.
        /// </summary>
        private int _signatureRequest;
        private bool _signatureAppended;
        private bool _fromSetByHost;
        private bool _senderReady;
        private bool _fromChosenByUser;
        private string _senderRecipients;
        private int _senderRequest;

        /// <summary>
        /// Takes a string and returns contacts; it is null until a delegate is assigned, and the
        /// IEnumerable it returns may be evaluated lazily, so enumerating it twice can repeat the
        /// work.
        /// </summary>
        private Func<string, IEnumerable<EmailContact>> _contactSuggestions;

        /// <summary>
        /// A Task held as a field may still be running when it is read; reading Result blocks until
        /// it finishes, and awaiting it rethrows any exception the task ended with.
        /// </summary>
        private Task<List<UserMailRecipient>> _recipientHistory;

        /// <summary>
        /// Once a CancellationTokenSource is cancelled, its token stays cancelled, so a later
        /// operation that needs a live token must use a new source; the source also implements
        /// IDisposable.
        /// </summary>
        private CancellationTokenSource _sendCancellation;
        /// <summary>
        /// Readonly, so the same QuickPartsList instance stays with the form; only its contents can
        /// change.
        /// </summary>
        private readonly QuickPartsList _quickPartsList;
        private int _quickPartLength;
        private string _quickPartFilter;
        private bool _quickPartsFromEditor;
        private bool _senderFontReady;
        private string _fontSender;
        /// <summary>
        /// Holds a reference to another control, not a copy, so it points at whatever instance was
        /// assigned.
        /// </summary>
        private Control _startFocusTarget;

        /// <summary>
        /// As a const int, 640 is fixed at compile time and copied into each place that uses it.
        /// </summary>
        private const int MaxImageWidth = 640;

        private bool _greetingsReady;
        private bool _greetingsDetached;
        private int _greetingVersion;

        /// <summary>
        /// In the Windows Forms designer pattern, this container collects non-visual components
        /// such as tooltips and context menus so they are disposed along with the form.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// This is the top layout table; the ribbon, toolbars, header, editor, attachments and
        /// status panel declared below are its likely children, but nesting is set by assignment,
        /// not by these declarations.
        /// </summary>
        private TableLayoutPanel tlpRoot;
        /// <summary>
        /// The ribbon fields that follow are split into groups, each followed by its buttons, and a
        /// few groups have their own ContextMenuStrip with menu items.
        /// </summary>
        private MailRibbon ribbon;
        private MailRibbonGroup grpSend;
        private MailRibbonGroup grpMessage;
        private MailToolButton rbnSend;
        private MailToolButton rbnSave;
        private MailToolButton rbnDiscard;
        private MailRibbonGroup grpClipboard;
        private MailToolButton rbnPaste;
        private MailToolButton rbnCut;
        private MailToolButton rbnCopy;
        private MailToolButton rbnFormatPainter;
        private MailRibbonGroup grpNames;
        private MailToolButton rbnAddressBook;
        private MailToolButton rbnCheckNames;
        private MailToolButton rbnSalutation;
        private MailRibbonGroup grpInsert;
        private MailToolButton rbnAttach;
        private MailToolButton rbnSignature;
        private MailToolButton rbnTemplate;
        private MailToolButton rbnImage;
        private MailToolButton rbnLink;
        private MailToolButton rbnHorizontalRule;
        private MailRibbonGroup grpTags;
        private MailToolButton rbnHighImportance;
        private MailToolButton rbnLowImportance;
        private MailRibbonGroup grpOptions;
        /// <summary>
        /// The importance buttons here sit beside the importance buttons in grpTags and the
        /// priority menu items further down, so one importance setting can show up on several
        /// controls.
        /// </summary>
        private MailRibbonGroup grpOptImportance;
        private MailToolButton rbnOptHighImportance;
        private MailToolButton rbnOptLowImportance;
        private MailToolButton rbnShowCc;
        private MailToolButton rbnShowBcc;
        private MailToolButton rbnReplyTo;
        private MailToolButton rbnReadReceipt;
        private MailToolButton rbnDeliveryReceipt;
        private MailToolButton rbnSaveDefaultFrom;
        private MailRibbonGroup grpFormat;
        private MailToolButton rbnHtml;
        private MailToolButton rbnPlainText;
        private MailToolButton rbnHtmlSource;
        private MailToolButton rbnDefaultFont;
        private MailToolButton rbnCollapse;
        private MailRibbonGroup grpBasicText;
        private MailToolButton rbnBold;
        private MailToolButton rbnItalic;
        private MailToolButton rbnUnderline;
        private MailToolButton rbnBullets;
        private MailToolButton rbnNumbers;
        private MailToolButton rbnClearFormat;
        private MailToolButton rbnTextColor;
        private MailToolButton rbnHighlight;
        private MailToolButton rbnStrike;
        private MailRibbonGroup grpMsgInclude;
        private MailToolButton rbnMsgAttach;
        private MailToolButton rbnMsgLink;
        private MailToolButton rbnMsgSignature;
        private MailRibbonGroup grpVoice;
        private MailToolButton rbnDictate;
        private MailRibbonGroup grpMsgTemplates;
        private MailToolButton rbnMsgTemplates;
        private MailRibbonGroup grpTables;
        private MailToolButton rbnTable;
        private MailRibbonGroup grpIllustrations;
        private MailRibbonGroup grpLinks;
        private MailRibbonGroup grpMeeting;
        private MailToolButton rbnMeetingSuggestions;
        private MailRibbonGroup grpInsertText;
        private MailToolButton rbnDateTime;
        private MailToolButton rbnSymbol;
        private MailToolButton rbnOutlookItem;
        private MailToolButton rbnChart;
        private MailToolButton rbnSmartArt;
        private MailToolButton rbnWordArt;
        private MailToolButton rbnPoll;
        /// <summary>
        /// This menu and its two items are declared right after rbnPoll and before the next button.
        /// </summary>
        private ContextMenuStrip ctxPoll;
        private ToolStripMenuItem miPollInsert;
        private ToolStripMenuItem miPollResults;
        private MailToolButton rbnShapes;
        private MailToolButton rbnPictograms;
        private MailToolButton rbnScreenshot;
        private MailToolButton rbnBookmark;
        private MailToolButton rbnTextBox;
        private MailToolButton rbnDropCap;
        private MailToolButton rbnTextFromFile;
        private MailRibbonGroup grpSymbols;
        private MailToolButton rbnFormula;
        private MailRibbonGroup grpParagraph;
        private MailToolButton rbnParBullets;
        private MailToolButton rbnParNumbers;
        private MailToolButton rbnParQuote;
        private MailToolButton rbnParOutdent;
        private MailToolButton rbnParIndent;
        private MailToolButton rbnParRule;
        private MailToolButton rbnParAlignLeft;
        private MailToolButton rbnParAlignCenter;
        private MailToolButton rbnParAlignRight;
        private MailToolButton rbnParAlignJustify;
        private MailToolButton rbnParLineSpacing;
        /// <summary>
        /// Like several other menus here, this one declares a single placeholder item as its only
        /// named entry.
        /// </summary>
        private ContextMenuStrip ctxLineSpacing;
        private ToolStripMenuItem miLineSpacingPlaceholder;
        private MailRibbonGroup grpStyles;
        private MailToolButton rbnStyleNormal;
        private MailToolButton rbnStyleHeading1;
        private MailToolButton rbnStyleHeading2;
        private MailToolButton rbnStyleHeading3;
        private MailRibbonGroup grpEditing;
        private MailToolButton rbnUndo;
        private MailToolButton rbnRedo;
        private MailToolButton rbnSelectAll;
        private MailToolButton rbnFind;
        private MailToolButton rbnReplace;
        private MailRibbonGroup grpMsgEditing;
        private MailToolButton rbnMsgUndo;
        private MailToolButton rbnMsgRedo;
        private MailToolButton rbnMsgFind;
        private MailToolButton rbnMsgReplace;
        private MailRibbonGroup grpProofing;
        private MailToolButton rbnSpelling;
        private MailToolButton rbnWordCount;
        private MailRibbonGroup grpReviewVoice;
        private MailToolButton rbnReviewDictate;
        private MailRibbonGroup grpHelp;
        private MailToolButton rbnShortcuts;
        private MailToolButton rbnHelpQuickParts;
        private MailToolButton rbnQuickParts;
        private TextBox txtTellMe;
        /// <summary>
        /// Send, save draft, save as, print and close items, with two separators between the
        /// groups.
        /// </summary>
        private ContextMenuStrip ctxFile;
        private ToolStripMenuItem miFileSend;
        private ToolStripMenuItem miFileSaveDraft;
        private ToolStripMenuItem miFileSaveAs;
        private ToolStripSeparator miFileSeparator1;
        private ToolStripMenuItem miFilePrint;
        private ToolStripSeparator miFileSeparator2;
        private ToolStripMenuItem miFileClose;
        /// <summary>
        /// The quick-parts menu has a placeholder item followed by a separator and a manage entry,
        /// the same layout used by the template and signature menus further down.
        /// </summary>
        private ContextMenuStrip ctxQuickParts;
        private ContextMenuStrip ctxCitations;
        private ToolStripMenuItem miQuickPartsPlaceholder;
        private ToolStripSeparator miManageQuickPartsSeparator;
        private ToolStripMenuItem miManageQuickParts;
        /// <summary>
        /// Four fixed table sizes and a custom entry; in names such as 2x5 the two numbers are the
        /// table's dimensions.
        /// </summary>
        private ContextMenuStrip ctxTable;
        private ToolStripMenuItem miTable2x2;
        private ToolStripMenuItem miTable3x3;
        private ToolStripMenuItem miTable4x4;
        private ToolStripMenuItem miTable2x5;
        private ToolStripSeparator miTableSeparator;
        private ToolStripMenuItem miTableCustom;
        private ContextMenuStrip ctxDateTime;
        private ToolStripMenuItem miDateTimePlaceholder;
        private ContextMenuStrip ctxShapes;
        private ToolStripMenuItem miShapesPlaceholder;
        private ContextMenuStrip ctxPictograms;
        private ToolStripMenuItem miPictogramsPlaceholder;
        private ContextMenuStrip ctxFormula;
        private ToolStripMenuItem miFormulaPlaceholder;
        private ContextMenuStrip ctxImage;
        private ContextMenuStrip ctxOutlookItem;
        private ToolStripMenuItem miOutlookMail;
        private ToolStripMenuItem miOutlookContact;
        private ToolStripMenuItem miOutlookEvent;
        private ToolStripMenuItem miOutlookTask;
        private ToolStripMenuItem miOutlookNote;
        private ToolStripMenuItem miImageFile;
        private ToolStripMenuItem miImageUrl;
        /// <summary>
        /// Twelve menu items, one for each symbol.
        /// </summary>
        private ContextMenuStrip ctxSymbol;
        private ToolStripMenuItem miSymbolEuro;
        private ToolStripMenuItem miSymbolCopyright;
        private ToolStripMenuItem miSymbolRegistered;
        private ToolStripMenuItem miSymbolTrademark;
        private ToolStripMenuItem miSymbolSection;
        private ToolStripMenuItem miSymbolDegree;
        private ToolStripMenuItem miSymbolPlusMinus;
        private ToolStripMenuItem miSymbolTimes;
        private ToolStripMenuItem miSymbolDash;
        private ToolStripMenuItem miSymbolEllipsis;
        private ToolStripMenuItem miSymbolArrow;
        private ToolStripMenuItem miSymbolCheck;
        /// <summary>
        /// This toolbar and barFormat further down repeat many ribbon commands as btn fields, for
        /// example bold, undo, link and image, so a command can have both an rbn button and a btn
        /// button.
        /// </summary>
        private MailToolBar barCommand;
        private Panel pnlHeader;
        private TableLayoutPanel tlpHeader;
        private Label lblFrom;
        private Label lblTo;
        private Label lblCc;
        private Label lblBcc;
        private Label lblSubject;
        /// <summary>
        /// From and Subject each sit inside a FieldPanel, while To, Cc and Bcc use RecipientBox
        /// controls that have their own pick buttons.
        /// </summary>
        private FieldPanel fpFrom;
        private ComboBox cmbFrom;
        private RecipientBox boxTo;
        private RecipientBox boxCc;
        private RecipientBox boxBcc;
        private MailToolButton btnPickTo;
        private MailToolButton btnSenderMemory;
        /// <summary>
        /// The greeting area is a label plus a flow panel that holds a text label and three link
        /// labels.
        /// </summary>
        private Label lblGreeting;
        private FlowLayoutPanel flpGreeting;
        private Label lblGreetingText;
        private LinkLabel lnkGreetingSave;
        private LinkLabel lnkGreetingEdit;
        private LinkLabel lnkGreetingReject;
        private MailToolButton btnPickCc;
        private MailToolButton btnPickBcc;
        private FieldPanel fpSubject;
        private TextBox txtSubject;
        private MailToolBar barFormat;
        /// <summary>
        /// The body editor, with the attachment strip below it.
        /// </summary>
        private HtmlBodyEditor editor;
        private AttachmentStrip attachments;
        /// <summary>
        /// A status panel with its own layout table that holds a left label, a progress bar and a
        /// right label.
        /// </summary>
        private Panel pnlStatus;
        private TableLayoutPanel tlpStatus;
        private Label lblStatus;
        private ProgressBar prgSending;
        private Label lblStatusRight;
        private ToolTip toolTips;
        /// <summary>
        /// The attach menu holds attach and insert-image items, a separator, a recent-files submenu
        /// with a none item, and a favorite-folders submenu with add and remove entries.
        /// </summary>
        private ContextMenuStrip ctxAttach;
        private ToolStripMenuItem miAttachFile;
        private ToolStripMenuItem miInsertImage;
        private ToolStripSeparator miAttachPlacesSeparator;
        private ToolStripMenuItem miRecentFiles;
        private ToolStripMenuItem miRecentNone;
        private ToolStripMenuItem miFavoriteFolders;
        private ToolStripSeparator miFavoritesSeparator;
        private ToolStripMenuItem miFavoriteAdd;
        private ToolStripMenuItem miFavoriteRemove;
        private ToolStripMenuItem miFavoriteRemoveNone;
        private ContextMenuStrip ctxTemplate;
        private ToolStripMenuItem miTemplatePlaceholder;
        private ToolStripSeparator miManageTemplatesSeparator;
        private ToolStripMenuItem miManageTemplates;
        private ContextMenuStrip ctxSignature;
        private ToolStripMenuItem miSignaturePlaceholder;
        private ToolStripSeparator miManageSignaturesSeparator;
        private ToolStripMenuItem miManageSignatures;
        /// <summary>
        /// The priority menu has three items: high, normal and low.
        /// </summary>
        private ContextMenuStrip ctxPriority;
        private ToolStripMenuItem miPriorityHigh;
        private ToolStripMenuItem miPriorityNormal;
        private ToolStripMenuItem miPriorityLow;
        /// <summary>
        /// The options menu mirrors the ribbon's option buttons: read and delivery receipts,
        /// reply-to, show Cc and Bcc, and saving the default sender.
        /// </summary>
        private ContextMenuStrip ctxOptions;
        private ToolStripMenuItem miReadReceipt;
        private ToolStripMenuItem miDeliveryReceipt;
        private ToolStripSeparator miOptionsSeparator1;
        private ToolStripMenuItem miReplyTo;
        private ToolStripSeparator miOptionsSeparator2;
        private ToolStripMenuItem miShowCc;
        private ToolStripMenuItem miShowBcc;
        private ToolStripSeparator miOptionsSeparator3;
        private ToolStripMenuItem miSaveDefaultFrom;
        /// <summary>
        /// The format menu has HTML and plain-text choices, source editing, default font, and an
        /// item whose name marks rich text as unavailable.
        /// </summary>
        private ContextMenuStrip ctxFormat;
        private ToolStripMenuItem miHtml;
        private ToolStripMenuItem miPlainText;
        private ToolStripSeparator miFormatSeparator1;
        private ToolStripMenuItem miEditHtmlSource;
        private ToolStripMenuItem miDefaultFont;
        private ToolStripSeparator miFormatSeparator2;
        private ToolStripMenuItem miRichUnavailable;
        /// <summary>
        /// The command toolbar's buttons, arranged in three runs split by sepCommand1 to
        /// sepCommand3, ending with a button that shows the ribbon.
        /// </summary>
        private MailToolButton btnSend;
        private MailToolSeparator sepCommand1;
        private MailToolButton btnAttach;
        private MailToolButton btnTemplate;
        private MailToolButton btnSignature;
        private MailToolSeparator sepCommand2;
        private MailToolButton btnPriority;
        private MailToolButton btnOptions;
        private MailToolButton btnFormat;
        private MailToolSeparator sepCommand3;
        private MailToolButton btnSave;
        private MailToolButton btnDiscard;
        private MailToolButton btnShowRibbon;
        /// <summary>
        /// Font family and size combo boxes open the format toolbar, ahead of the first separator.
        /// </summary>
        private ComboBox cmbFontFamily;
        private ComboBox cmbFontSize;
        /// <summary>
        /// The format toolbar's buttons, arranged in runs split by sepFormat1 to sepFormat5, ending
        /// with format painter, clear formatting, undo and redo.
        /// </summary>
        private MailToolSeparator sepFormat1;
        private MailToolButton btnBold;
        private MailToolButton btnItalic;
        private MailToolButton btnUnderline;
        private MailToolButton btnStrike;
        private MailToolButton btnTextColor;
        private MailToolButton btnHighlight;
        private MailToolSeparator sepFormat2;
        private MailToolButton btnBullets;
        private MailToolButton btnNumbers;
        private MailToolButton btnOutdent;
        private MailToolButton btnIndent;
        private MailToolSeparator sepFormat3;
        private MailToolButton btnAlignLeft;
        private MailToolButton btnAlignCenter;
        private MailToolButton btnAlignRight;
        private MailToolButton btnAlignJustify;
        private MailToolSeparator sepFormat4;
        private MailToolButton btnLink;
        private MailToolButton btnUnlink;
        private MailToolButton btnImage;
        private MailToolButton btnHorizontalRule;
        private MailToolButton btnQuote;
        private MailToolSeparator sepFormat5;
        private MailToolButton btnFormatPainter;
        private MailToolButton btnClearFormat;
        private MailToolButton btnUndo;
        private MailToolButton btnRedo;
    }
}
