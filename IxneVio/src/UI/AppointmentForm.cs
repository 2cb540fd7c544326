/*
 * Edits one calendar event, either an appointment or a meeting, in a window with a ribbon, field
 * panels and an HTML body editor. The full constructor takes the host window, the event, the edit
 * mode, an optional series master and an occurrence start, and chains to the parameterless
 * constructor, which builds and localizes the controls. On load the form fills its fields from the
 * event, then loads categories, calendars, Google Meet accounts, attendee names, locations and the
 * body while the editor starts up in parallel. The _loading flag keeps change handlers such as the
 * calendar checkbox from acting during that phase. After loading, UpdateMode runs and snapshots of
 * the form and meeting state, plus a copy of the attendee list, become the baseline. Computed
 * properties decide what may be edited from the mode, the occurrence flag and whether the event
 * belongs to a remote calendar.
 */
using System.Runtime.InteropServices;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.Winform;
using WelnoTix.MailClient.Winform.Controls;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Termindialog – Outlook-Gegenstück zum MailComposeForm.</summary>
public partial class AppointmentForm : Form
{
    /// <summary>
    /// Null when the designer uses the parameterless constructor; the Load handler checks this to
    /// skip all loading.
    /// </summary>
    private readonly MainForm _host;
    private readonly AppointmentEditMode _mode;
    /// <summary>
    /// The initializer only matters for the parameterless constructor, because the full constructor
    /// replaces it with the event passed in.
    /// </summary>
    private readonly CalendarEvent _event = new();
    private readonly CalendarEvent? _master;
    private readonly DateTime? _occurrenceStartUtc;
    /// <summary>
    /// Whole-form state captured by Snapshot() at the end of a successful load; it stays empty if
    /// loading fails.
    /// </summary>
    private string _snapshot = string.Empty;
    private bool _isNew;
    private bool _meeting;
    /// <summary>
    /// Meeting-specific state captured by MeetingSnapshot() after the general snapshot, taken from
    /// the same fully loaded state.
    /// </summary>
    private string _meetingSnapshot = string.Empty;
    /// <summary>
    /// Copy of the event's attendees made after loading, so later edits to the event's list do not
    /// change this baseline.
    /// </summary>
    private List<Attendee> _savedAttendees = [];
    /// <summary>
    /// Keys are compared ignoring case, so two keys that differ only in letter case share one
    /// entry.
    /// </summary>
    private readonly Dictionary<string, string> _names = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _shown = new(StringComparer.OrdinalIgnoreCase);
    private List<AddressInfo> _suggestions = [];
    /// <summary>
    /// Starts at 30 minutes.
    /// </summary>
    private TimeSpan _duration = TimeSpan.FromMinutes(30);
    private List<string> _categories = [];
    private List<CategoryItem> _allCategories = [];
    private bool _remote;
    private bool _exceptionSaved;
    /// <summary>
    /// True from the start of loading until it finishes or fails; handlers that check it return
    /// early so programmatic filling does not trigger them.
    /// </summary>
    private bool _loading;
    private bool _closeConfirmed;
    private bool _busy;
    private int _bodyEdits, _savedBodyEdits;
    private bool _bodyLoaded;
    private bool _suppressFontEvents;
    private readonly TextBoxSpellCheck _subjectSpelling;
    private RecurrencePattern? _recurrence;
    private int _suggestVersion;
    /// <summary>
    /// The collection expression copies ReminderPresets into a new list, so adding values here
    /// leaves the shared presets unchanged.
    /// </summary>
    private readonly List<int?> _reminderValues = [.. ReminderPresets];
    private List<MailAccount> _googleAccounts = [];
    private readonly List<CalendarChoice> _calendarChoices = [];
    private readonly List<CalendarChoice> _extraCalendars = [];
    private TextBox _attendeeBox;
    private bool _moreCalendarsAll;
    private CancellationTokenSource? _meetCts;
    private Task<bool>? _meetTask;
    private bool _meetLogin;
    /// <summary>
    /// A fixed line of box-drawing characters used as a visual divider.
    /// </summary>
    private const string JoinSeparator = "────────────────────────────────────────";
    private Task<ComposeLibrary> _library;
    private string _currentSignature;
    /// <summary>
    /// A fresh GUID for each form instance, formatted with "N" as 32 hex digits without hyphens.
    /// </summary>
    private readonly string _signatureId = Guid.NewGuid().ToString("N");
    private string? _quickPartFilter;
    private bool _quickPartsFromEditor;
    private QuickPartsList _quickPartsList;
    private int _quickPartLength;

    private System.ComponentModel.IContainer components;
    private Panel pnlInfo;
    private Label lblInfo;
    private Panel pnlAttendees;
    private TextBox txtAttendees;
    private Label lblAttendees;
    private TextBox txtOptional;
    private Label lblOptional;
    private Panel pnlFields;
    private Label lblCategoryList;
    private LinkLabel lnkMoreCalendars;
    private Label lblCategories;
    private ComboBox cboCalendar;
    private CheckBox chkAllCalendars;
    private Label lblCalendar;
    private ComboBox cboReminder;
    private Label lblReminder;
    private ComboBox cboShowAs;
    private Label lblShowAs;
    private LinkLabel lnkRecurrence;
    private Label lblRecurrence;
    private DateTimePicker dtpEndTime;
    private DateTimePicker dtpEndDate;
    private Label lblEnd;
    private CheckBox chkAllDay;
    private DateTimePicker dtpStartTime;
    private DateTimePicker dtpStartDate;
    private Label lblStart;
    private Button btnOnlineLink;
    private TextBox txtOnlineUrl;
    private ComboBox cboOnline;
    private Label lblOnline;
    private Button btnMaps;
    private ComboBox cboLocation;
    private Label lblLocation;
    private TextBox txtSubject;
    private Label lblSubject;
    private Panel pnlBody;
    private ListBox lstSuggest;
    private System.Windows.Forms.Timer suggestTimer;
    private ToolTip toolTip;
    private ContextMenuStrip cmsMoreCalendars;
    private MailRibbon ribbon;
    private ContextMenuStrip ctxFile;
    private ToolStripMenuItem miFileSave;
    private ToolStripMenuItem miFileSaveClose;
    private ToolStripSeparator miFileSeparator1;
    private ToolStripMenuItem miFilePrint;
    private ToolStripSeparator miFileSeparator2;
    private ToolStripMenuItem miFileClose;
    private ContextMenuStrip ctxCategories;
    private ToolStripMenuItem miCategoriesPlaceholder;
    private ContextMenuStrip ctxShowAs;
    private ToolStripMenuItem miShowAsPlaceholder;
    private ContextMenuStrip ctxReminder;
    private ToolStripMenuItem miReminderPlaceholder;
    private MailRibbonGroup grpSaveClose;
    private MailToolButton btnSaveClose;
    private MailRibbonGroup grpActions;
    private MailToolButton btnSave;
    private MailToolButton btnDelete;
    private MailRibbonGroup grpInvite;
    private MailToolButton btnInvite;
    private MailRibbonGroup grpRespond;
    private MailToolButton btnAccept;
    private MailToolButton btnTentative;
    private MailToolButton btnDecline;
    private MailRibbonGroup grpApptOptions;
    private MailToolButton btnRecurrence;
    private MailToolButton btnShowAs;
    private MailToolButton btnReminder;
    private MailRibbonGroup grpTags;
    private MailToolButton btnCategorize;
    private MailToolButton btnPrivate;
    private MailToolButton btnHigh;
    private MailToolButton btnLow;
    private MailRibbonGroup grpInclude;
    private MailRibbonGroup grpVoice;
    private MailToolButton rbnDictate;
    private MailRibbonGroup grpMsgTemplates;
    private MailToolButton rbnMsgTemplates;
    private ContextMenuStrip ctxTemplate;
    private ToolStripMenuItem miTemplatePlaceholder;
    private ToolStripSeparator miManageTemplatesSeparator;
    private ToolStripMenuItem miManageTemplates;
    private MailToolButton rbnSignature;
    private ContextMenuStrip ctxSignature;
    private ToolStripMenuItem miSignaturePlaceholder;
    private ToolStripSeparator miManageSignaturesSeparator;
    private ToolStripMenuItem miManageSignatures;
    private MailToolButton rbnTemplate;
    private MailToolButton rbnQuickParts;
    private ContextMenuStrip ctxQuickParts;
    private ToolStripMenuItem miQuickPartsPlaceholder;
    private ToolStripSeparator miManageQuickPartsSeparator;
    private ToolStripMenuItem miManageQuickParts;
    private MailRibbonGroup grpTables;
    private MailToolButton rbnTable;
    private ContextMenuStrip ctxTable;
    private ToolStripMenuItem miTable2x2;
    private ToolStripMenuItem miTable3x3;
    private ToolStripMenuItem miTable4x4;
    private ToolStripMenuItem miTable2x5;
    private ToolStripSeparator miTableSeparator;
    private ToolStripMenuItem miTableCustom;
    private MailRibbonGroup grpIllustrations;
    private MailToolButton rbnImage;
    private ContextMenuStrip ctxImage;
    private ToolStripMenuItem miImageFile;
    private ToolStripMenuItem miImageUrl;
    private MailToolButton rbnShapes;
    private ContextMenuStrip ctxShapes;
    private ToolStripMenuItem miShapesPlaceholder;
    private MailToolButton rbnPictograms;
    private ContextMenuStrip ctxPictograms;
    private ToolStripMenuItem miPictogramsPlaceholder;
    private MailToolButton rbnScreenshot;
    private MailToolButton rbnChart;
    private MailToolButton rbnSmartArt;
    private MailRibbonGroup grpLinks;
    private MailToolButton rbnLink;
    private MailToolButton rbnBookmark;
    private MailRibbonGroup grpInsertText;
    private MailToolButton rbnTextBox;
    private MailToolButton rbnWordArt;
    private MailToolButton rbnDropCap;
    private MailToolButton rbnDateTime;
    private ContextMenuStrip ctxDateTime;
    private ToolStripMenuItem miDateTimePlaceholder;
    private MailToolButton rbnTextFromFile;
    private MailRibbonGroup grpSymbols;
    private MailToolButton rbnFormula;
    private ContextMenuStrip ctxFormula;
    private ToolStripMenuItem miFormulaPlaceholder;
    private MailToolButton rbnSymbol;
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
    private MailToolButton rbnHorizontalRule;
    private MailRibbonGroup grpClipboard;
    private MailToolButton rbnPaste;
    private MailToolButton rbnCut;
    private MailToolButton rbnCopy;
    private MailToolButton rbnFormatPainter;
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
    private MailRibbonGroup grpProofing;
    private MailToolButton rbnSpelling;
    private MailToolButton rbnWordCount;
    private MailRibbonGroup grpReviewVoice;
    private MailToolButton rbnReviewDictate;
    private MailRibbonGroup grpHelp;
    private MailToolButton rbnShortcuts;
    private MailToolButton rbnHelpQuickParts;
    private TextBox txtTellMe;
    private MailToolBar barFormat;
    private ComboBox cmbFontFamily;
    private ComboBox cmbFontSize;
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
    private HtmlBodyEditor editor;

    /// <summary>
    /// Used directly by the designer and chained to by the full constructor, so only control setup
    /// belongs here and no host-dependent work.
    /// </summary>
    public AppointmentForm()
    {
        // Runs before InitializeComponent, so the theme is applied before any control exists.
        Theme.ApplyToComposeWindow();
        InitializeComponent();
        // Runs after InitializeComponent, when the controls it localizes exist.
        Localizer.Apply(this);
        _subjectSpelling = TextBoxSpellCheck.Attach(txtSubject);
        _attendeeBox = txtAttendees;
        // Keeps txtAttendees in _attendeeBox as well.
        SelectDefaultFont();
    }

    /// <summary>
    /// The readonly fields are assigned here after the chained constructor has run, replacing its
    /// defaults.
    /// </summary>
    public AppointmentForm(MainForm host, CalendarEvent ev, AppointmentEditMode mode, CalendarEvent? master,
        DateTime? occurrenceStartUtc, bool isNew, bool meeting) : this()
    {
        _host = host;
        _event = ev;
        _mode = mode;
        _master = master;
        _occurrenceStartUtc = occurrenceStartUtc;
        _isNew = isNew;
        // A form opened without the meeting flag is still treated as a meeting when the event
        // itself is one.
        _meeting = meeting || ev.IsMeeting;
    }

    public CalendarEvent Event => _event;
    /// <summary>
    /// A new event never counts as received, whatever CalendarActions reports.
    /// </summary>
    private bool IsReceived => !_isNew && CalendarActions.IsReceivedInvitation(_event);
    /// <summary>
    /// False only when a whole series is being edited from an event that is an occurrence; every
    /// other combination allows time editing.
    /// </summary>
    private bool TimesEditable => _mode != AppointmentEditMode.Series || !_event.IsOccurrence;
    /// <summary>
    /// Recurrence can be set only outside occurrence mode, on an event that is not an occurrence,
    /// and, for a remote calendar, only while the event has no RemoteId yet.
    /// </summary>
    private bool CanRecur => _mode != AppointmentEditMode.Occurrence && !_event.IsOccurrence
                             && (!_remote || _event.RemoteId == null);
    /// <summary>
    /// Math.Max maps "no selection" (index -1) to 0, and the cast requires the cboOnline item order
    /// to match the enum values.
    /// </summary>
    private OnlineMeetingProvider SelectedOnline => (OnlineMeetingProvider)Math.Max(0, cboOnline.SelectedIndex);
    /// <summary>
    /// True for a remote calendar with Teams selected, regardless of whether the event exists on
    /// the server yet.
    /// </summary>
    private bool TeamsByServer => _remote && SelectedOnline == OnlineMeetingProvider.Teams;
    /// <summary>
    /// Requires the event to already exist remotely with Teams as its stored provider and a
    /// non-empty join URL.
    /// </summary>
    private bool TeamsFixed => _remote && _event.RemoteId != null && _event.OnlineMeetingProvider == OnlineMeetingProvider.Teams
                               && _event.OnlineMeetingUrl.Length > 0;
    /// <summary>
    /// Tries the account that owns the calendar chosen for a new event, or the event's own account,
    /// then the first signed-in account, then the first in the list. It returns null only when
    /// _googleAccounts is empty, so an unrelated calendar account still falls back to any Google
    /// account.
    /// </summary>
    private MailAccount? GoogleAccount => _googleAccounts.FirstOrDefault(a => a.Id == (_isNew && cboCalendar.SelectedItem is CalendarChoice choice ? choice.Folder.AccountId : _event.AccountId))
                                          ?? _googleAccounts.FirstOrDefault(GoogleAuth.IsSignedIn)
                                          ?? _googleAccounts.FirstOrDefault();
    /// <summary>
    /// Google Meet counts only when at least one Google account exists for GoogleAccount to return.
    /// </summary>
    private bool MeetByGoogle => SelectedOnline == OnlineMeetingProvider.GoogleMeet && GoogleAccount != null;

    /// <summary>
    /// An async void event handler, so the try/catch below is the only place load failures can be
    /// reported.
    /// </summary>
    private async void AppointmentForm_Load(object? sender, EventArgs e)
    {
        // Also stops early when _host is null, meaning the form was built without the full
        // constructor.
        if (DesignMode || _host == null) return; // Designer
        Icon = IxneVioAppContext.WindowIcon;
        btnInvite.Image = AppIcons.Large(AppIcon.People);
        btnAccept.Image = AppIcons.Large(AppIcon.Accept);
        btnTentative.Image = AppIcons.Large(AppIcon.Tentative);
        btnDecline.Image = AppIcons.Large(AppIcon.Decline);
        btnRecurrence.Image = AppIcons.Large(AppIcon.Recurrence);
        btnShowAs.Image = AppIcons.Large(AppIcon.Clock);
        btnReminder.Image = AppIcons.Large(AppIcon.Bell);
        btnCategorize.Image = AppIcons.Large(AppIcon.Category);
        btnPrivate.Image = AppIcons.Large(AppIcon.Private);
        btnMaps.Image = AppIcons.Small(AppIcon.Globe);
        lblInfo.BackColor = pnlInfo.BackColor = Theme.Today;
        lnkRecurrence.LinkColor = Theme.Accent;
        lnkRecurrence.ActiveLinkColor = Theme.AccentDark;
        try
        {
            // Set before FillFromEvent, so change events raised while filling controls are
            // ignored.
            _loading = true;
            // Started without awaiting, so the editor initializes while the awaits below run; it
            // is awaited only right before the body is loaded.
            Task<bool> editorReady = editor.InitializeAsync();   // Editor parallel initialisieren; API-Daten unabhängig laden
            // Nachrichten-Katalog kommt vom Hauptfenster – keine eigene Einlesung je Termin.
            _library = _host.Compose.LoadLibraryAsync();
            editor.SaveQuickPartMenuText = L.T("Auswahl als Schnellbaustein speichern…");
            // Fills the fields synchronously from the event before any of the awaited lookups
            // below.
            FillFromEvent();
            _allCategories = await _host.Session.Items.GetCategoriesAsync();
            await LoadCalendarsAsync();
            _googleAccounts = await _host.App.GetGoogleMeetAccountsAsync();
            // Names are looked up before RenderAttendees so the first rendering can use them.
            await LookupNamesAsync(_event.Attendees.Select(a => a.Address));
            RenderAttendees(_event.Attendees);
            await RefreshLocationsAsync();
            // Must complete before LoadBodyAsync, because the body is loaded into the editor.
            await editorReady;
            await LoadBodyAsync();
            // Cleared before UpdateMode so the mode update and any events it raises are treated as
            // user-driven state.
            _loading = false;
            UpdateMode();
            // Taken only after every field and the body are filled, so the baseline matches what
            // was loaded.
            _snapshot = Snapshot();
            _meetingSnapshot = MeetingSnapshot();
            _savedAttendees = _event.Attendees.ToList();
            // New meetings start in the attendee box, and every other case starts in the subject.
            ActiveControl = _meeting && _isNew ? txtAttendees : txtSubject;
        }
        catch (Exception ex)
        {
            // Reset here too, so handlers are not left disabled; UpdateMode does not run and the
            // snapshots remain empty after a failure.
            _loading = false;
            Program.ShowError(L.T("Termin laden"), ex);
        }
    }

    /// <summary>
    /// Rebuilds the calendar list and tries to keep the given selection. If that choice is no
    /// longer listed, a new event takes the first entry. An existing event is left with no
    /// selection, because clearing the items also clears the selected item.
    /// </summary>
    private void FillCalendars(CalendarChoice? selected)
    {
        // Existing events always list every calendar; new events list only visible folders unless
        // the "all calendars" box is checked.
        var all = !_isNew || chkAllCalendars.Checked;
        cboCalendar.BeginUpdate();
        cboCalendar.Items.Clear();
        foreach (var c in _calendarChoices.Where(c => all || c.Folder.IsVisible))
            cboCalendar.Items.Add(c);
        cboCalendar.EndUpdate();
        // Contains compares with the CalendarChoice's equality, so the selection survives only if
        // an equal item was added again.
        if (selected == null || !cboCalendar.Items.Contains(selected))
            selected = _isNew && cboCalendar.Items.Count > 0 ? cboCalendar.Items[0] as CalendarChoice : null;
        if (selected != null) cboCalendar.SelectedItem = selected;
    }

    private void chkAllCalendars_CheckedChanged(object? sender, EventArgs e)
    {
        // Ignored while loading, so filling the checkbox does not refill the list halfway through
        // initialization.
        if (_loading) return;
        // Passes the current choice so switching the filter keeps it when it is still listed.
        FillCalendars(cboCalendar.SelectedItem as CalendarChoice);
        UpdateMode();
    }

    // ----- Zeitzonen -----
    private static DateTime LocalOf(DateTime stored, bool allDay)
        => allDay ? DateTime.SpecifyKind(stored, DateTimeKind.Unspecified) : stored.ToLocalTime();
}
