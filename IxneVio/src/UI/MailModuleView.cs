/*
 * Hosts the mail module as a user control made of a folder tree, a message list and a reading
 * pane, with their toolbars and context menus. Initialize connects it to the host form and
 * session, sets icons and theme, restores the saved splitter positions, applies the options and
 * starts the first folder load. An application-wide message filter sends mouse-wheel messages to
 * whichever of the folder tree or message list is under the pointer. Splitter positions are
 * reapplied on resize until the user drags a splitter, and user drags are saved back to the shared
 * PaneLayout. Three flags keep moves made in code apart from user drags.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using MimeKit;
using MongoDB.Bson;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class MailModuleView : UserControl, IModuleView, IMessageFilter
{
    /// <summary>
    /// Standard Windows message number for a vertical mouse-wheel turn, compared in
    /// PreFilterMessage.
    /// </summary>
    private const int WM_MOUSEWHEEL = 0x020A;
    /// <summary>
    /// True while this control is registered as an application message filter, so each handle
    /// lifetime adds and removes the filter at most once.
    /// </summary>
    private bool _wheelFilter;
    private const string AllInboxesId = "virtual:inboxes";

    /// <summary>
    /// Forwards a message to another window and waits for it to be handled, so the redirected wheel
    /// turn is processed before the original is swallowed.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    /// <summary>
    /// The filter is added only once a handle exists, because the window handle is needed to
    /// compare forms and rectangles.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        if (!_wheelFilter)
        {
            Application.AddMessageFilter(this);
            _wheelFilter = true;
        }
    }

    /// <summary>
    /// The filter is removed before the handle goes, because Application keeps registered filters
    /// and would otherwise keep calling this control after it is destroyed.
    /// </summary>
    protected override void OnHandleDestroyed(EventArgs e)
    {
        if (_wheelFilter)
        {
            Application.RemoveMessageFilter(this);
            _wheelFilter = false;
        }

        base.OnHandleDestroyed(e);
    }

    /// <summary>
    /// Windows delivers wheel messages to the focused window, not the one under the pointer. This
    /// method returns true only when it has forwarded the message to another control; every other
    /// path returns false so normal dispatch continues.
    /// </summary>
    bool IMessageFilter.PreFilterMessage(ref Message m)
    {
        if (m.Msg != WM_MOUSEWHEEL)
            return false;
        // Ctrl+Wheel: im Sichtfenster auf die Schrift umgemünzt, nicht gescrollt
        if ((Control.ModifierKeys & Keys.Control) != 0)
            return false;
        // Finds the WinForms control that owns the target window; messages for other forms or for
        // foreign windows pass through untouched.
        var hovered = Control.FromChildHandle(m.HWnd);
        if (hovered is null || hovered.FindForm() != FindForm())
            return false;

        // LParam packs the pointer's screen position as signed 16-bit x in the low word and y in
        // the high word. The short casts keep negative coordinates on monitors left of or above
        // the primary, e.g. 0xFFF60064 gives x 100, y -10.
        var lp = m.LParam.ToInt64();
        var pos = new Point((short)(lp & 0xFFFF), (short)(lp >> 16));
        // Only these two controls take redirected wheel turns, and the first one whose screen area
        // contains the pointer wins.
        foreach (Control c in new Control[] { folderTree, messageList })
        {
            // Skipping controls without a handle matters because reading c.Handle below would
            // otherwise create one.
            if (!c.IsHandleCreated || !c.Visible)
                continue;
            // Converted to screen coordinates because pos comes from LParam in screen space.
            var rect = c.RectangleToScreen(new Rectangle(Point.Empty, c.Size));
            if (!rect.Contains(pos))
                continue;
            // Liegt die Nachricht schon beim Element unter dem Zeiger, läuft sie
            // normal weiter; sonst wird sie dorthin umgeleitet
            if (m.HWnd == c.Handle)
                return false;
            // Returning true after forwarding drops the original message, so the focused control
            // does not scroll as well.
            SendMessage(c.Handle, m.Msg, m.WParam, m.LParam);
            return true;
        }

        return false;
    }
    /// <summary>
    /// Null until Initialize creates the command object.
    /// </summary>
    private MailCommands? Commands => _commands;
    /// <summary>
    /// Assigned in Initialize; ApplyOptions checks it for null so calls made earlier do nothing.
    /// </summary>
    private MainForm _host = null!;
    private ProfileSession? _session;
    private List<MailAccount> _accounts = new();
    private List<FolderItem> _folders = new();
    private Dictionary<string, long> _unread = new();
    private Dictionary<string, long> _total = new();
    /// <summary>
    /// Loaded once at construction. A saved width or height of zero or less means none is stored,
    /// and the code then falls back to defaults.
    /// </summary>
    private readonly PaneLayout _paneLayout = PaneLayout.Load();
    /// <summary>
    /// The reading-pane position last laid out, null before the first ApplyOptions so that the
    /// first call always arranges the split.
    /// </summary>
    private ReadingPanePosition? _appliedReadingPane;
    /// <summary>
    /// Set only inside SetSplitter so that the SplitterMoved events raised by code-driven changes
    /// are not saved as user choices.
    /// </summary>
    private bool _restoringLayout;
    /// <summary>
    /// Set after the first user drag and never reset here; from then on ReapplySavedLayout stops
    /// overriding the splitters.
    /// </summary>
    private bool _userMovedLayout;
    /// <summary>
    /// Set by the SplitterMoving handler and cleared once a move has been saved; SplitterMoved
    /// events that come without it are ignored.
    /// </summary>
    private bool _draggingSplitter;
    /// <summary>
    /// Both dirty flags start true, so the first OnActivated triggers a reload.
    /// </summary>
    private bool _foldersDirty = true;
    private bool _messagesDirty = true;
    private bool _loadingFolders;
    private TreeNode? _dropTarget;
    private MailItem? _markReadCandidate;
    private MailCommands? _commands;
    private List<CategoryItem> _categories = new();
    private readonly MailListController _list = new();
    private bool _buildingTree;
    private int _expansionSaveVersion;
    private AllInboxesOptions _allInboxes = new();
    private List<ExternalCommand> _externalCommands = new();
    private readonly List<ToolStripItem> _externalCommandButtons = new();
    private const string ColumnSeparatorTag = "column";
    private const string MailboxDragFormat = "IxneVio.Mailbox";
    /// <summary>
    /// Computed once per control instance when it is constructed.
    /// </summary>
    public string[] SearchScopeNames { get; } = MailListController.ScopeNames();
    public string[] SearchFieldNames { get; } = MailSearchFields.Names();

    public MailModuleView()
    {
        // Designer controls must exist before the localizer walks them to apply text.
        InitializeComponent();
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
    }

    public AppModule Module => AppModule.Mail;
    private ProfileSession Session => _session!;
    /// <summary>
    /// Linear search each time; null when no folder is selected or the id no longer matches a
    /// loaded folder.
    /// </summary>
    private FolderItem? CurrentFolder => _folders.FirstOrDefault(f => f.Id == _list.CurrentFolderId);

    /// <summary>
    /// A new tree object is built on every access over the current account, folder and all-inboxes
    /// lists.
    /// </summary>
    private MailFolderTree Tree => new(_accounts, _folders, _allInboxes);

    /// <summary>
    /// The session must be stored before readingPane.Initialize(Session), because the Session
    /// property dereferences _session. ApplyOptions runs before the first folder load so the list
    /// and pane are configured when messages arrive.
    /// </summary>
    public void Initialize(MainForm host)
    {
        _host = host;
        _session = host.Session;
        _list.Session = host.Session;
        _commands = new MailCommands(host.Session);

        // Symbolleisten und Menüs folgen dem Farbschema der Oberfläche
        Theme.Apply(toolStrip);
        Theme.Apply(toolFilter);
        // Set after Theme.Apply so that the white background of the filter bar replaces the themed
        // color.
        toolFilter.BackColor = System.Drawing.Color.White;
        Theme.Apply(ctxMessage);
        Theme.Apply(ctxFolder);
        Theme.Apply(ctxListHeader);

        btnNewMail.Image = AppIcons.Large(AppIcon.NewMail);
        btnDelete.Image = AppIcons.Large(AppIcon.Delete);
        btnArchive.Image = AppIcons.Large(AppIcon.Archive);
        btnReply.Image = AppIcons.Large(AppIcon.Reply);
        btnReplyAll.Image = AppIcons.Large(AppIcon.ReplyAll);
        btnForward.Image = AppIcons.Large(AppIcon.Forward);
        btnMove.Image = AppIcons.Large(AppIcon.Move);
        btnCategorize.Image = AppIcons.Large(AppIcon.Category);
        btnFlag.Image = AppIcons.Large(AppIcon.Flag);
        btnCreateTask.Image = AppIcons.Large(AppIcon.Tasks);
        btnReadUnread.Image = AppIcons.Large(AppIcon.Unread);
        btnSync.Image = AppIcons.Large(AppIcon.Sync);
        mnuOpen.Image = AppIcons.Small(AppIcon.Mail);
        mnuReply.Image = AppIcons.Small(AppIcon.Reply);
        mnuReplyAll.Image = AppIcons.Small(AppIcon.ReplyAll);
        mnuForward.Image = AppIcons.Small(AppIcon.Forward);
        mnuShowTopic.Image = AppIcons.Small(AppIcon.List);
        mnuShowContact.Image = AppIcons.Small(AppIcon.People);
        mnuShowAll.Image = AppIcons.Small(AppIcon.List);
        mnuMarkRead.Image = AppIcons.Small(AppIcon.Read);
        mnuMarkUnread.Image = AppIcons.Small(AppIcon.Unread);
        // The flag icon is drawn in the theme's flag color instead of the standard small icon.
        mnuCtxFlag.Image = AppIcons.Get(AppIcon.Flag, 16, Theme.FlagColor);
        mnuCtxCategorize.Image = AppIcons.Small(AppIcon.Category);
        mnuMoveTo.Image = mnuMoveDefault.Image = AppIcons.Small(AppIcon.Move);
        mnuCopyTo.Image = AppIcons.Small(AppIcon.Copy);
        mnuCtxArchive.Image = AppIcons.Small(AppIcon.Archive);
        mnuCtxJunk.Image = AppIcons.Small(AppIcon.Junk);
        mnuCreateTask.Image = AppIcons.Small(AppIcon.Tasks);
        mnuCreateAppointment.Image = AppIcons.Small(AppIcon.Calendar);
        mnuCreateContact.Image = AppIcons.Small(AppIcon.Person);
        mnuSalutation.Image = AppIcons.Small(AppIcon.Edit);
        mnuPrint.Image = AppIcons.Small(AppIcon.Print);
        mnuSaveAs.Image = AppIcons.Small(AppIcon.Save);
        mnuExternalCommands.Image = AppIcons.Small(AppIcon.NewWindow);
        ExternalCommandUi.Changed += ExternalCommandUi_Changed;
        // The handler is removed on Disposed because ExternalCommandUi.Changed is static and would
        // otherwise keep a reference to this control.
        Disposed += (_, _) => ExternalCommandUi.Changed -= ExternalCommandUi_Changed;
        LoadExternalCommandsAsync();
        mnuCtxDelete.Image = AppIcons.Small(AppIcon.Delete);
        mnuFolderNew.Image = AppIcons.Small(AppIcon.FolderAdd);
        mnuFolderDelete.Image = AppIcons.Small(AppIcon.Delete);
        mnuFolderMarkAllRead.Image = AppIcons.Small(AppIcon.Read);
        mnuFolderFavorite.Image = AppIcons.Small(AppIcon.Star);
        mnuFolderSync.Image = AppIcons.Small(AppIcon.Sync);
        mnuFolderImport.Image = AppIcons.Small(AppIcon.Import);
        mnuFolderAccount.Image = AppIcons.Small(AppIcon.Account);

        // Folder images are keyed by the enum name and tinted with the theme accent, so tree nodes
        // can pick their image by string key.
        foreach (var icon in new[]
        {
            AppIcon.Folder, AppIcon.Inbox, AppIcon.Drafts, AppIcon.Sent, AppIcon.Outbox,
            AppIcon.Trash, AppIcon.Junk, AppIcon.Archive, AppIcon.Account, AppIcon.Star, AppIcon.Database,
            AppIcon.People
        })
        {
            imageListFolders.Images.Add(icon.ToString(), AppIcons.Get(icon, 16, Theme.AccentDark));
        }

        // A positive saved width is applied now; the split may not have its final size yet, and
        // the SizeChanged hooks below apply it again later.
        if (_paneLayout.FolderWidth > 0)
        {
            SetSplitter(splitMain, _paneLayout.FolderWidth);
        }

        // Panes measured late after showing still receive the saved sizes, until the user drags a
        // splitter.
        splitMain.SizeChanged += (_, _) => ReapplySavedLayout();
        splitList.SizeChanged += (_, _) => ReapplySavedLayout();

        readingPane.Initialize(Session);
        // The returned task is discarded; the event handler does not wait for it.
        readingPane.AlwaysLoadImagesClicked += (_, sender) => _ = host.AlwaysLoadImagesAsync(sender);

        messageList.KeyDown += messageList_KeyDown;
        messageList.FolderNameResolver = FolderPath;

        ApplyOptions();
        // Options are applied now and again after every later change in the host.
        host.OptionsChanged += (_, _) => ApplyOptions();

        // The first load asks for the default folder to be selected.
        ReloadFoldersAsync(selectDefault: true);
    }

    private void ApplyOptions()
    {
        if (_host is null)
        {
            return;
        }

        var options = _host.Options;
        readingPane.Options = options;
        readingPane.RefreshAttachmentTips();
        messageList.ShowConversations = options.ShowConversations;
        messageList.ColorRowsByCategory = options.CategoryDisplay == CategoryDisplay.RowColor;
        // An empty color string yields null; any other value is parsed as an HTML color, e.g.
        // "#FF0000" gives red.
        messageList.SetUnreadMarker(options.ShowsUnreadBar, options.ShowsUnreadBold,
            options.UnreadBarColor.Length > 0 ? System.Drawing.ColorTranslator.FromHtml(options.UnreadBarColor) : null);
        ApplyListView(options);
        ApplyShortcutLabels();
        ApplySearchScope(options.MailSearchScope, options.SearchIncludeDeleted);
        ApplySearchAttachments(options.SearchAttachments);
        ApplySearchFields(options.MailSearchFields);

        // Gezogene Trennlinien bleiben auch nach einer Änderung in den Optionen erhalten;
        // eine Neuanordnung stellt nur noch bei einem wirklichen Wechsel den Standard ein
        if (_appliedReadingPane == options.ReadingPane)
        {
            return;
        }

        // Stored before the switch so that later ApplyOptions calls with the same position leave
        // the splitters alone.
        _appliedReadingPane = options.ReadingPane;
        switch (options.ReadingPane)
        {
            case ReadingPanePosition.Right:
            // Any unexpected value is laid out like Right.
            default:
                splitList.Panel2Collapsed = false;
                splitList.Orientation = Orientation.Vertical;
                // With no saved width, the default is two fifths of the width capped at 460, e.g.
                // width 1000 gives 400 and width 1500 gives 460.
                SetSplitter(splitList, _paneLayout.ListWidth > 0
                    ? _paneLayout.ListWidth : Math.Min(460, splitList.Width * 2 / 5));
                break;
            case ReadingPanePosition.Bottom:
                splitList.Panel2Collapsed = false;
                splitList.Orientation = Orientation.Horizontal;
                // With no saved height, the default is two fifths of the height, e.g. 500 gives
                // 200.
                SetSplitter(splitList, _paneLayout.ListHeight > 0
                    ? _paneLayout.ListHeight : splitList.Height * 2 / 5);
                break;
            case ReadingPanePosition.Off:
                // Only collapses the pane; the saved width and height stay untouched for a later
                // switch back.
                splitList.Panel2Collapsed = true;
                break;
        }
    }

    /// <summary>
    /// Clamps distance between Panel1MinSize and the room left after Panel2MinSize and the splitter
    /// bar, e.g. width 800, Panel2MinSize 25 and SplitterWidth 4 give 771, so 900 becomes 771. When
    /// that room is below Panel1MinSize, as for a control not yet laid out, nothing is set, because
    /// SplitterDistance throws on out-of-range values.
    /// </summary>
    private void SetSplitter(SplitContainer split, int distance)
    {
        var available = (split.Orientation == Orientation.Vertical ? split.Width : split.Height)
                        - split.Panel2MinSize - split.SplitterWidth;
        // The finally block clears the flag even if the assignment throws, so later user drags are
        // still saved.
        _restoringLayout = true;
        try
        {
            if (available >= split.Panel1MinSize)
            {
                split.SplitterDistance = Math.Min(available, Math.Max(split.Panel1MinSize, distance));
            }
        }
        finally
        {
            _restoringLayout = false;
        }
    }

    // Beim Einblenden sind die Bereiche noch nicht gemessen; sobald sie Größe bekommen,
    // wird die gemerkte Breite angelegt, bis der Benutzer selbst zieht
    private void ReapplySavedLayout()
    {
        // Also returns during SetSplitter, because a size change raised inside it would otherwise
        // reapply the layout again in a loop.
        if (_userMovedLayout || _restoringLayout)
        {
            return;
        }

        // Compared first so that an already correct splitter is not set again.
        if (_paneLayout.FolderWidth > 0 && splitMain.SplitterDistance != _paneLayout.FolderWidth)
        {
            SetSplitter(splitMain, _paneLayout.FolderWidth);
        }

        // A collapsed reading pane has no list size to restore.
        if (splitList.Panel2Collapsed)
        {
            return;
        }

        // Vertical orientation means the pane is on the right, so the width applies; otherwise the
        // height applies.
        var saved = splitList.Orientation == Orientation.Vertical
            ? _paneLayout.ListWidth : _paneLayout.ListHeight;
        if (saved > 0 && splitList.SplitterDistance != saved)
        {
            SetSplitter(splitList, saved);
        }
    }

    /// <summary>
    /// Shared by both split containers; marks that the next SplitterMoved comes from a user drag.
    /// </summary>
    private void split_SplitterMoving(object? sender, SplitterCancelEventArgs e)
    {
        _draggingSplitter = true;
    }

    /// <summary>
    /// Each completed user drag of the folder splitter saves the new width and ends reapplying for
    /// the rest of this control's life.
    /// </summary>
    private void splitMain_SplitterMoved(object? sender, SplitterEventArgs e)
    {
        if (_restoringLayout || !_draggingSplitter)
        {
            return;
        }

        _userMovedLayout = true;
        _draggingSplitter = false;
        _paneLayout.FolderWidth = splitMain.SplitterDistance;
        _paneLayout.Save();
    }

    private void splitList_SplitterMoved(object? sender, SplitterEventArgs e)
    {
        // Ignored while the pane is collapsed, because that distance is not a real list size.
        if (_restoringLayout || !_draggingSplitter || splitList.Panel2Collapsed)
        {
            return;
        }

        _userMovedLayout = true;
        _draggingSplitter = false;
        // The dimension saved follows the current orientation, so right and bottom layouts keep
        // separate remembered sizes.
        if (splitList.Orientation == Orientation.Vertical)
        {
            _paneLayout.ListWidth = splitList.SplitterDistance;
        }
        else
        {
            _paneLayout.ListHeight = splitList.SplitterDistance;
        }

        _paneLayout.Save();
    }

    /// <summary>
    /// A folder reload takes priority and selects the default folder only when none is current;
    /// messages are reloaded alone only when the folders are up to date. Status and focus are
    /// updated in every case.
    /// </summary>
    public void OnActivated()
    {
        if (_foldersDirty)
        {
            ReloadFoldersAsync(selectDefault: _list.CurrentFolderId is null);
        }
        else if (_messagesDirty)
        {
            ReloadMessagesAsync(keepSelection: true);
        }

        UpdateStatus();
        messageList.Focus();
    }

    /// <summary>
    /// Designer fields, assigned by InitializeComponent in the constructor, so they are set before
    /// Initialize runs.
    /// </summary>
    private System.ComponentModel.IContainer? components;
    private ToolStrip toolStrip;
    private ToolStripButton btnNewMail;
    private ToolStripSeparator sepTool1;
    private ToolStripButton btnDelete;
    private ToolStripButton btnArchive;
    private ToolStripSeparator sepTool2;
    private ToolStripButton btnReply;
    private ToolStripButton btnReplyAll;
    private ToolStripButton btnForward;
    private ToolStripSeparator sepTool3;
    private ToolStripDropDownButton btnMove;
    private ToolStripDropDownButton btnCategorize;
    private ToolStripSplitButton btnFlag;
    private ToolStripMenuItem mnuFlagSet;
    private ToolStripMenuItem mnuFlagComplete;
    private ToolStripMenuItem mnuFlagClear;
    private ToolStripSeparator sepFlag;
    private ToolStripMenuItem mnuFlagToday;
    private ToolStripMenuItem mnuFlagTomorrow;
    private ToolStripMenuItem mnuFlagThisWeek;
    private ToolStripMenuItem mnuFlagNextWeek;
    private ToolStripMenuItem mnuFlagPickDate;
    private ToolStripButton btnCreateTask;
    private ToolStripButton btnReadUnread;
    private ToolStripSeparator sepTool4;
    private ToolStripButton btnSync;
    private SplitContainer splitMain;
    private TreeView folderTree;
    private SplitContainer splitList;
    private MessageListView messageList;
    private Panel panelListHeader;
    private Label lblFolder;
    private ToolStrip toolFilter;
    private ToolStripDropDownButton btnScope;
    private ToolStripMenuItem mnuScopeFolder;
    private ToolStripMenuItem mnuScopeSubfolders;
    private ToolStripMenuItem mnuScopeMailbox;
    private ToolStripMenuItem mnuScopeAll;
    private ToolStripSeparator sepScope;
    private ToolStripMenuItem mnuScopeIncludeDeleted;
    private ToolStripMenuItem mnuScopeAttachments;
    private ToolStripDropDownButton btnFilter;
    private ToolStripMenuItem mnuFilterAll;
    private ToolStripMenuItem mnuFilterUnread;
    private ToolStripMenuItem mnuFilterFlagged;
    private ToolStripMenuItem mnuFilterAttachments;
    private ToolStripDropDownButton btnSort;
    private ToolStripMenuItem mnuSortDate;
    private ToolStripMenuItem mnuSortFrom;
    private ToolStripMenuItem mnuSortSubject;
    private ToolStripMenuItem mnuSortSize;
    private ToolStripMenuItem mnuSortFlag;
    private ToolStripSeparator sepSort;
    private ToolStripMenuItem mnuSortDescending;
    private ReadingPane readingPane;
    private ContextMenuStrip ctxMessage;
    private ToolStripMenuItem mnuOpen;
    private ToolStripMenuItem mnuReply;
    private ToolStripMenuItem mnuReplyAll;
    private ToolStripMenuItem mnuForward;
    private ToolStripMenuItem mnuForwardAttachment;
    private ToolStripSeparator sepCtx1;
    private ToolStripMenuItem mnuMarkRead;
    private ToolStripMenuItem mnuMarkUnread;
    private ToolStripMenuItem mnuCtxFlag;
    private ToolStripMenuItem mnuCtxFlagComplete;
    private ToolStripMenuItem mnuCtxFlagClear;
    private ToolStripSeparator sepCtxFlag;
    private ToolStripMenuItem mnuCtxFlagToday;
    private ToolStripMenuItem mnuCtxFlagTomorrow;
    private ToolStripMenuItem mnuCtxFlagThisWeek;
    private ToolStripMenuItem mnuCtxFlagNextWeek;
    private ToolStripMenuItem mnuCtxFlagPickDate;
    private ToolStripMenuItem mnuCtxCategorize;
    private ToolStripSeparator sepCtx2;
    private ToolStripMenuItem mnuMoveTo;
    private ToolStripMenuItem mnuMoveDefault;
    private ToolStripMenuItem mnuChangeDefault;
    private ToolStripMenuItem mnuCopyTo;
    private ToolStripMenuItem mnuCtxArchive;
    private ToolStripMenuItem mnuCtxJunk;
    private ToolStripSeparator sepCtx3;
    private ToolStripMenuItem mnuCreateTask;
    private ToolStripMenuItem mnuCreateAppointment;
    private ToolStripMenuItem mnuCreateContact;
    private ToolStripMenuItem mnuSalutation;
    private ToolStripMenuItem mnuCreateRule;
    private ToolStripMenuItem mnuResend;
    private ToolStripMenuItem mnuExternalCommands;
    private ToolStripSeparator sepCtx4;
    private ToolStripMenuItem mnuCopyItems;
    private ToolStripMenuItem mnuSaveAs;
    private ToolStripMenuItem mnuPrint;
    private ToolStripSeparator sepCtx5;
    private ToolStripMenuItem mnuCtxDelete;
    private ToolStripMenuItem mnuDeletePermanent;
    private ContextMenuStrip ctxFolder;
    private ToolStripMenuItem mnuFolderMarkReadMode;
    private ToolStripMenuItem mnuMarkReadDefault;
    private ToolStripMenuItem mnuMarkReadDelay;
    private ToolStripMenuItem mnuMarkReadImmediately;
    private ToolStripMenuItem mnuMarkReadOnOpen;
    private ToolStripMenuItem mnuMarkReadNever;
    private ContextMenuStrip ctxListHeader;
    private ToolStripMenuItem mnuHeaderGroups;
    private ToolStripSeparator sepHeader1;
    private ToolStripMenuItem mnuHeaderCustomize;
    private ToolStripMenuItem mnuShowTopic;
    private ToolStripMenuItem mnuShowContact;
    private ToolStripMenuItem mnuShowAll;
    private ToolStripSeparator sepCtx6;
    private ToolStripMenuItem mnuFolderNew;
    private ToolStripMenuItem mnuFolderRename;
    private ToolStripMenuItem mnuFolderDelete;
    private ToolStripSeparator sepFolder1;
    private ToolStripMenuItem mnuFolderMarkAllRead;
    private ToolStripMenuItem mnuFolderEmpty;
    private ToolStripSeparator sepFolder2;
    private ToolStripMenuItem mnuFolderFavorite;
    private ToolStripMenuItem mnuFolderAllInboxes;
    private ToolStripMenuItem mnuFolderAllInboxesColor;
    private ToolStripMenuItem mnuAllInboxesColorChoose;
    private ToolStripMenuItem mnuAllInboxesColorNone;
    private ColorDialog colorDialog;
    private ToolStripMenuItem mnuAllInboxesHide;
    private ToolStripSeparator sepFolder3;
    private ToolStripMenuItem mnuFolderSync;
    private ToolStripMenuItem mnuFolderImport;
    private ToolStripMenuItem mnuFolderAccount;
    private ToolStripMenuItem mnuFolderShowEmpty;
    private ToolStripSeparator sepFolder4;
    private ToolStripMenuItem mnuFolderMoveUp;
    private ToolStripMenuItem mnuFolderMoveDown;
    /// <summary>
    /// Filled in Initialize with one tinted image per folder icon, keyed by the AppIcon name.
    /// </summary>
    private ImageList imageListFolders;
    private Timer timerMarkRead;
    private Timer timerReload;
    private Timer timerPeriodicRefresh;
    private ToolTip toolTip;
}
