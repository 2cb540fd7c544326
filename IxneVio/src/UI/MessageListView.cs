/*
 * Draws a list of mail items in a custom-painted control, either as stacked two- or three-line
 * entries or as one line per mail under a column header. SetItems and the view setters call
 * Rebuild. Rebuild passes the items through MessageRows.Build and produces a flat list of group,
 * mail and footer rows with precomputed pixel offsets. Painting, hit testing, scrolling and
 * keyboard navigation all work by index into that row list. Selection is held as a set of mail
 * ids, and focus and anchor are mapped back to row indices by id after each rebuild. Mouse input
 * is split between header gestures (resize, move, sort) and row gestures (select, flag, read
 * toggle, group toggle, drag), and the control raises events for the host to act on.
 */
using System.ComponentModel;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Listendarstellung fuer E-Mails — owner-drawn, da der Reader-Layouteffekt (Betreff, Datum,
/// dimmender Vorschautext, Kategorie- und Flaggensymbole) mit einer normalen ListView nicht
/// herstellbar ist.
/// </summary>
public class MessageListView : Control
{
    /// <summary>Name des DataObject-Formats beim Drag (Array der Mail-Ids).</summary>
    public const string DragFormat = "IxneVio.MailItemIds";
    /// <summary>
    /// Child scrollbar placed by LayoutScroll. Its Value is the content offset in device pixels,
    /// and painting, hit testing and RowBounds subtract it from each row's Top.
    /// </summary>
    private readonly VScrollBar _scroll = new();
    /// <summary>
    /// Display rows rebuilt by Rebuild. Top values are cumulative and contiguous in ascending
    /// order, and FindRowAt's binary search depends on that.
    /// </summary>
    private readonly List<Row> _rows = [];
    /// <summary>
    /// Selected mail ids rather than row indices, so a rebuild that reorders, regroups or hides
    /// rows can keep the selection by id.
    /// </summary>
    private readonly HashSet<string> _selected = [];
    /// <summary>
    /// Source items in the order passed to SetItems. UpdateItem replaces entries in place and
    /// RemoveItems deletes them.
    /// </summary>
    private List<MailItem> _items = [];
    private MessageSort _sort;
    private bool _descending = true;
    /// <summary>
    /// Row index where a shift range starts; -1 when there is none. Rebuild maps it by id and falls
    /// back to the focus row.
    /// </summary>
    private int _anchor = -1;
    /// <summary>
    /// Row index of the keyboard focus; -1 when no mail row has focus.
    /// </summary>
    private int _focus = -1;
    /// <summary>
    /// Row index under the mouse, used for hover colors, the pale flag and the hand cursor; -1 when
    /// the mouse is outside any row or over the header.
    /// </summary>
    private int _hover = -1;
    private Dictionary<string, Color> _categoryColors = [];
    private bool _showPreview = true;
    private bool _showGroups = true;
    private List<MailListColumnSetting> _columns = MailListOptions.DefaultColumns();
    /// <summary>
    /// Index into _columns of the column whose right edge is being dragged; -1 when no resize is in
    /// progress.
    /// </summary>
    private int _resizeColumn = -1;
    /// <summary>
    /// X position and device-pixel width at the start of a resize. The new width is computed from
    /// the total mouse movement, not step by step.
    /// </summary>
    private int _resizeStartX;
    private int _resizeStartWidth;
    /// <summary>
    /// Header column pressed with the left button; -1 when none.
    /// </summary>
    private int _pressColumn = -1;
    /// <summary>
    /// Set once the pressed column has moved farther than the system drag width.
    /// </summary>
    private bool _moveColumn;
    /// <summary>
    /// Insertion index 0..column count shown by the drop marker while a column is being moved.
    /// </summary>
    private int _dropColumn = -1;
    /// <summary>
    /// Press position shared by header column moves and row drags; distances from it are checked
    /// against SystemInformation.DragSize.
    /// </summary>
    private Point _mouseDown;
    /// <summary>
    /// Set by a left press on a mail row. Cleared when a drag starts or the button is released.
    /// </summary>
    private bool _dragPossible;
    private bool _showFolder;
    /// <summary>
    /// Set through SetFolderNames. Where FolderNameResolver is also set, FolderName and Rebuild use
    /// the resolver instead.
    /// </summary>
    private Func<string, string>? _folderName;
    private Func<MailItem, string>? _aliasName;
    private string? _footerText;
    private bool _footerClickable;
    private bool _singleLine;
    /// <summary>
    /// Names of collapsed groups, compared case-insensitively in the current culture.
    /// </summary>
    private readonly HashSet<string> _collapsed = new(StringComparer.CurrentCultureIgnoreCase);
    /// <summary>
    /// Maps each mail id to the group header it falls under, including mails hidden by a collapsed
    /// group, so ExpandGroupOf can find the group of an invisible mail.
    /// </summary>
    private readonly Dictionary<string, string> _groupOf = [];
    private bool _unreadBar = true;
    private bool _unreadBold = true;
    /// <summary>
    /// Sort and conversation mode that _collapsed was recorded for. When either changes, Rebuild
    /// discards the collapsed names.
    /// </summary>
    private (MessageSort Sort, bool Conversations)? _collapsedFor;
    private ContextMenuStrip? _groupMenu;
    private bool _colorRows;
    private Func<MailItem, Color?>? _mailboxColor;
    private Color? _unreadBarColor;
    private bool _showRecipients;
    private bool _conversations;

    /// <summary>Hinweistext, solange die Liste keine Eintraege enthaelt.</summary>
    [DefaultValue("Keine Elemente vorhanden.")]
    public string EmptyText { get; set; } = L.T("Keine Elemente vorhanden.");
    /// <summary>
    /// Raised by SelectIndex, SelectAll, ClearSelection and RemoveItems, and by RebuildCollapsed
    /// when the selection count changed. SetItems and the view setters rebuild without raising it.
    /// </summary>
    public event EventHandler? SelectionChanged;
    /// <summary>
    /// Raised with the mail on a left double click outside the flag area, or with the focused mail
    /// on Enter.
    /// </summary>
    public event EventHandler<MailItem>? ItemActivated;
    /// <summary>
    /// Raised on a left press inside FlagBounds of a mail row; the selection is not changed.
    /// </summary>
    public event EventHandler<MailItem>? FlagClicked;
    /// <summary>
    /// Raised on a left press within 10 logical units of the left edge of a mail row; the selection
    /// is not changed.
    /// </summary>
    public event EventHandler<MailItem>? ReadToggleClicked;
    /// <summary>
    /// Carries a point in client coordinates: the mouse position on right button release outside
    /// group rows, or a point inside the focused row for the Apps key.
    /// </summary>
    public event EventHandler<Point>? ContextMenuRequested;
    /// <summary>
    /// Raised on right button release inside the single-line column header.
    /// </summary>
    public event EventHandler<Point>? HeaderContextMenuRequested;
    /// <summary>Sortierung, Spalten oder Spaltenbreiten wurden geaendert.</summary>
    public event EventHandler? ViewChanged;
    /// <summary>
    /// Raised on a left press on the footer row, only when SetFooter made it clickable.
    /// </summary>
    public event EventHandler? FooterClicked;

    public MessageListView()
    {
        // UserPaint together with AllPaintingInWmPaint and OptimizedDoubleBuffer puts all drawing
        // in OnPaint with no separate background erase. ResizeRedraw repaints on every size
        // change, and Selectable lets the control take focus for keyboard navigation.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                 ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                 ControlStyles.Selectable, true);
        BackColor = Color.White;
        _scroll.SmallChange = 20;
        // Both events repaint. Code that sets Value, such as EnsureVisible, OnMouseWheel and
        // UpdateScroll, triggers ValueChanged.
        _scroll.Scroll += (_, _) => Invalidate();
        _scroll.ValueChanged += (_, _) => Invalidate();
        Controls.Add(_scroll);
        // Rows are dragged out through DoDragDrop in OnMouseMove; the control does not accept
        // drops itself.
        AllowDrop = false;
    }

    /// <summary>Alle angezeigten Elemente in Anzeigereihenfolge.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<MailItem> Items => _items;

    /// <summary>Ausgewaehlte Elemente in Anzeigereihenfolge.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<MailItem> SelectedItems => _rows
        .Where(r => r.Item is not null && _selected.Contains(r.Item.Id))
        .Select(r => r.Item!).ToList();

    /// <summary>Element mit Fokus; null wenn kein echtes Element den Fokus hat (Footer, Gruppenzeile).</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public MailItem? FocusedItem => _focus >= 0 && _focus < _rows.Count ? _rows[_focus].Item : null;

    /// <summary>
    /// Unlike SetSort, this setter and the Descending setter rebuild even when the value is
    /// unchanged.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public MessageSort Sort
    {
        get => _sort;
        set { _sort = value; Rebuild(true); }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Descending
    {
        get => _descending;
        set { _descending = value; Rebuild(true); }
    }

    /// <summary>Sortierung und Richtung in einem Schritt setzen.</summary>
    public void SetSort(MessageSort sort, bool descending)
    {
        // Skips the rebuild when nothing changes, so callers can apply saved settings repeatedly
        // at no cost.
        if (_sort == sort && _descending == descending)
            return;
        _sort = sort;
        _descending = descending;
        Rebuild(true);
    }

    /// <summary>Farben der dem Server bekannten Kategorien, als Punkte und optional als Zeilenfarbe.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Dictionary<string, Color> CategoryColors
    {
        // Colors only affect painting, not row layout, so a repaint is enough.
        get => _categoryColors;
        set { _categoryColors = value; Invalidate(); }
    }

    /// <summary>
    /// Nicht ausgewaehlte Zeilen in der Farbe der ersten Kategorie hinterlegen.
    /// </summary>
    [DefaultValue(false)]
    public bool ColorRowsByCategory
    {
        get => _colorRows;
        set { if (_colorRows == value) return; _colorRows = value; Invalidate(); }
    }

    /// <summary>Setzt bzw. loescht die Zuordnung der Ordner-IIDs zu lesbaren Ordnernamen.</summary>
    public void SetFolderNames(Func<string, string>? folderName)
    {
        // Passing null hides folder text in the views that depend on _showFolder; a Folder column
        // still asks FolderName.
        _folderName = folderName;
        _showFolder = folderName is not null;
        Invalidate();
    }

    /// <summary>Loest eine Ordner-IID in den lesbaren Namen auf; hat Vorrang vor <see cref="SetFolderNames"/>.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<string, string>? FolderNameResolver { get; set; }

    /// <summary>Setzt bzw. loescht die Zuordnung der E-Mail-Alias zum Element.</summary>
    public void SetAliasNames(Func<MailItem, string>? aliasName)
    {
        _aliasName = aliasName;
        Invalidate();
    }

    /// <summary>
    /// Steuert, ob ungelesene Zeilen hervorgehoben werden und wie.
    /// <paramref name="barColor"/> null = Akzentfarbe.
    /// </summary>
    public void SetUnreadMarker(bool bar, bool bold, Color? barColor)
    {
        // Repaints only when one of the three values differs. A null bar color paints the bar in
        // Theme.Accent.
        if (_unreadBar == bar && _unreadBold == bold && _unreadBarColor == barColor)
            return;
        _unreadBar = bar;
        _unreadBold = bold;
        _unreadBarColor = barColor;
        Invalidate();
    }

    /// <summary>Schrift fuer Namen und Betreff: fett, solange die Mail ungelesen ist.</summary>
    private Font UnreadFont(MailItem m) => m.IsRead || !_unreadBold ? Theme.UiFont : Theme.UiBold;

    /// <summary>Lieferant der Konten-Indikatorfarben; null = kein Indikator.</summary>
    public void SetMailboxColors(Func<MailItem, Color?>? mailboxColor)
    {
        _mailboxColor = mailboxColor;
        Invalidate();
    }

    /// <summary>
    /// Empty when no provider is set or the provider returns null.
    /// </summary>
    private string Alias(MailItem m) => _aliasName?.Invoke(m) ?? string.Empty;

    /// <summary>In der Absenderspalte die Empfaenger zeigen (Spaltenkopf „An“).</summary>
    [DefaultValue(false)]
    public bool ShowRecipients
    {
        get => _showRecipients;
        set { if (_showRecipients == value) return; _showRecipients = value; Invalidate(); }
    }

    /// <summary>Konversationsansicht; wird beim Aufbau der Zeilen beruecksichtigt.</summary>
    [DefaultValue(false)]
    public bool ShowConversations
    {
        get => _conversations;
        set { if (_conversations == value) return; _conversations = value; Rebuild(true); }
    }

    /// <summary>Pro Mail eine Zeile mit konfigurierbaren Spalten und Spaltenkopf.</summary>
    [DefaultValue(false)]
    public bool SingleLine
    {
        get => _singleLine;
        set
        {
            if (_singleLine == value) return;
            _singleLine = value;
            // LayoutScroll runs first because HeaderHeight changes the scrollbar's top and height.
            // Rebuild then recomputes row heights (24 versus 66 or 47), and the focused row is
            // scrolled back into view.
            LayoutScroll();
            Rebuild(true);
            if (_focus >= 0) EnsureVisible(_focus);
        }
    }

    /// <summary>Zweite Zeile mit Vorschautext — ausgeschaltet rueckt die Kategoriefarbe in die erste Zeile.</summary>
    [DefaultValue(true)]
    public bool ShowPreview
    {
        get => _showPreview;
        set
        {
            if (_showPreview == value) return;
            _showPreview = value;
            // A rebuild is needed because row height depends on the preview line: 66 logical units
            // with it, 47 without.
            Rebuild(true);
        }
    }

    /// <summary>Gruppenzeilen oberhalb der Mails.</summary>
    [DefaultValue(true)]
    public bool ShowGroups
    {
        get => _showGroups;
        set { if (_showGroups == value) return; _showGroups = value; Rebuild(true); }
    }

    /// <summary>Anzuzeigende Spalten samt Breite in Anzeigereihenfolge (DIP bei 96 dpi).</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<MailListColumnSetting> Columns => _columns;

    /// <summary>
    /// Spalten setzen; doppelt angegebene Spalten werden aufgeloest, ungueltige Breiten durch
    /// den Standard ersetzt.
    /// </summary>
    public void SetColumns(IEnumerable<MailListColumnSetting> columns)
    {
        // GroupBy keeps the first setting for each column in order of first appearance. For
        // example, [Subject 0, From 120, Subject 300] becomes [Subject with its default width,
        // From 120].
        _columns = columns
            .GroupBy(c => c.Column).Select(g => g.First())
            .Select(c => new MailListColumnSetting
            {
                Column = c.Column,
                Width = c.Width > 0 ? c.Width : MailListOptions.DefaultWidth(c.Column)
            }).ToList();
        // _columns is never left empty after this call. Only a repaint follows, because row
        // heights do not depend on columns.
        if (_columns.Count == 0)
            _columns = MailListOptions.DefaultColumns();
        Invalidate();
    }

    /// <summary>
    /// Logical heights scaled to the device DPI. At 144 dpi a single-line row is 36 pixels and a
    /// row with preview is 99.
    /// </summary>
    private int RowHeight => LogicalToDeviceUnits(_singleLine ? 24 : _showPreview ? 66 : 47);
    private int GroupHeight => LogicalToDeviceUnits(_singleLine ? 24 : 28);
    private int FooterHeight => LogicalToDeviceUnits(40);

    /// <summary>Kopfzeilenhoehe nur in der Ein-Zeilen-Ansicht; die klassische stapelt ihre Zeilen selbst.</summary>
    private int HeaderHeight => _singleLine ? LogicalToDeviceUnits(24) : 0;

    /// <summary>Von den Zeilen belegte Hoehe, ohne Kopfzeile.</summary>
    private int ViewHeight => Math.Max(0, Height - HeaderHeight);

    /// <summary>
    /// Drawable width to the left of the scrollbar while the scrollbar is visible.
    /// </summary>
    private int ContentWidth => Width - (_scroll.Visible ? _scroll.Width : 0);

    /// <summary>Elemente in Anzeigereihenfolge setzen; eine vorhandene Mehrfachauswahl bleibt ueber die IID-Menge bestehen, soweit die Ids noch auftauchen.</summary>
    public void SetItems(IEnumerable<MailItem> items, bool keepSelection = true)
    {
        // Copies the sequence into a new list, so later changes to the caller's collection do not
        // reach the control.
        _items = [.. items];
        Rebuild(keepSelection);
    }

    /// <summary>Ein bestehendes Element im Bestand ersetzen (neue Flags/Kategorien/gelesen), ohne Rebuild — die Zeilen verweisen nur auf die Item-Referenz.</summary>
    public void UpdateItem(MailItem item)
    {
        // Ids not present are ignored. Only the Item reference of matching rows is swapped, and
        // Top and Height stay, so a change that would move the mail to another group or sort
        // position appears only after the next rebuild.
        int idx = _items.FindIndex(i => i.Id == item.Id);
        if (idx < 0)
            return;
        _items[idx] = item;
        foreach (var row in _rows.Where(r => r.Item?.Id == item.Id))
            row.Item = item;
        Invalidate();
    }

    /// <summary>Steht hinter der Liste, unabhaengig von den Datensaetzen.</summary>
    public void SetFooter(string? text, bool clickable)
    {
        if (_footerText == text && _footerClickable == clickable)
            return;
        _footerText = text;
        _footerClickable = clickable;
        Rebuild(true);
    }

    /// <summary>
    /// Entfernt die per Id genannten Mails aus der Anzeige. Bleibt danach keine Auswahl,
    /// wird die naechste verbliebene Mail hinter der letzten entfernten gewaehlt, sonst die davor.
    /// </summary>
    public void RemoveItems(IEnumerable<string> ids)
    {
        var gone = new HashSet<string>(ids);
        // The neighbour is computed before _items and _rows change, because row indices shift
        // after the rebuild. With rows A, B, C, D, removing B and C picks D; removing C and D
        // finds no later mail and picks B.
        var last = _rows.FindLastIndex(r => r.Item is not null && gone.Contains(r.Item.Id));
        string? nextId = null;
        if (last >= 0)
        {
            nextId = _rows.Skip(last + 1).FirstOrDefault(r => r.Item is not null && !gone.Contains(r.Item.Id))?.Item?.Id
                ?? _rows.Take(last).LastOrDefault(r => r.Item is not null && !gone.Contains(r.Item.Id))?.Item?.Id;
        }
        // Ids are removed from both the items and the selection before rebuilding, so Rebuild does
        // not have to prune them.
        _items.RemoveAll(i => gone.Contains(i.Id));
        _selected.ExceptWith(gone);
        Rebuild(true);
        // Picks a replacement only when the removal emptied the selection. If other selected mails
        // remain, only the event is raised.
        if (_selected.Count == 0 && _rows.Count > 0)
        {
            int ix = nextId is null ? -1 : _rows.FindIndex(r => r.Item?.Id == nextId);
            if (ix < 0)
                ix = _rows.FindIndex(r => r.Item is not null);
            // ix stays negative when no mail row is left; then only the change is announced.
            if (ix >= 0)
                SelectIndex(ix, false, false);
            else
                SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
        else
            SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private string Sender(MailItem m) => MessageRows.SenderText(m, _showRecipients);

    private static string Addresses(List<AddressInfo> list) => MessageRows.Addresses(list);

    /// <summary>
    /// FolderNameResolver takes precedence over the function from SetFolderNames. Without either,
    /// the result is empty.
    /// </summary>
    private string FolderName(MailItem m) => (FolderNameResolver ?? _folderName)?.Invoke(m.FolderId) ?? string.Empty;

    /// <summary>Zeilen aus <see cref="_items"/> neu aufbauen; Fokus, Anker und (optional) Auswahl bleiben ueber die Ids erhalten.</summary>
    private void Rebuild(bool keepSelection)
    {
        // Focus and anchor are row indices, so their ids are captured before _rows is cleared and
        // looked up again afterwards.
        string? focusId = FocusedItem?.Id;
        string? anchorId = _anchor >= 0 && _anchor < _rows.Count ? _rows[_anchor].Item?.Id : null;
        if (!keepSelection)
            _selected.Clear();
        _rows.Clear();
        int top = 0;
        var options = new MessageRowOptions
        {
            Sort = _sort,
            Descending = _descending,
            ShowGroups = _showGroups,
            Conversations = _conversations,
            ShowRecipients = _showRecipients,
            FolderName = FolderNameResolver ?? _folderName,
            AliasName = _aliasName
        };
        // Group names depend on sort and conversation mode, so collapsed names recorded under
        // another mode are discarded. The tuple starts as null, so the first call always records
        // the mode.
        if (_collapsedFor != (_sort, _conversations))
        {
            _collapsed.Clear();             // andere Gruppierung -> andere Gruppennamen
            _collapsedFor = (_sort, _conversations);
        }
        _groupOf.Clear();
        // Each derived row carries either a Group name or an Item. Rows are laid out in the order
        // Build returns them.
        var derived = MessageRows.Build(_items, options, DateTime.Now);
        Row? group = null;
        for (int i = 0; i < derived.Count; i++)
        {
            var r = derived[i];
            if (r.Group is not null)
            {
                // Counts the mails up to the next group header, whether or not the group is
                // collapsed. For example, a header, three mails and then another header gives
                // Count 3.
                int count = 0;
                for (int j = i + 1; j < derived.Count && derived[j].Group is null; j++)
                    count++;
                group = new Row { Group = r.Group, Count = count, Collapsed = _collapsed.Contains(r.Group), Top = top, Height = GroupHeight };
                _rows.Add(group);
                top += GroupHeight;
                continue;
            }
            // Mails before the first header, or all mails when groups are off, get no _groupOf
            // entry.
            if (group is not null)
                _groupOf[r.Item!.Id] = group.Group!;
            if (group is not null && group.Collapsed)
                continue;                       // zugeklappt: Mail bekommt keine Zeile
            _rows.Add(new Row { Item = r.Item, Top = top, Height = RowHeight });
            top += RowHeight;
        }

        // Footer immer ans Ende; bei leerer Liste unterhalb des Hinweistexts.
        if (_footerText is not null)
        {
            // When no row precedes the footer, it is placed at 70 logical units, below the empty
            // text that OnPaint draws at header plus 30 with a height of 40.
            if (_rows.Count == 0)
                top = LogicalToDeviceUnits(70);
            _rows.Add(new Row { Footer = true, Top = top, Height = FooterHeight });
            top += FooterHeight;
        }

        // Drops selected ids whose mail is no longer among the items.
        _selected.IntersectWith(_items.Select(i => i.Id));     // Loeschen o.ae. entfernt vergebene Auswahl
        // When any group is collapsed, selected mails that got no row are also dropped, so the
        // selection never includes invisible mails.
        if (_collapsed.Count > 0)
            _selected.IntersectWith(_rows.Where(r => r.Item is not null).Select(r => r.Item!.Id));   // zugeklappt hidden Mails ebenfalls
        // Focus becomes -1 when the focused mail disappeared or is now hidden. The anchor falls
        // back to the focus in the same case.
        _focus = focusId is null ? -1 : _rows.FindIndex(r => r.Item?.Id == focusId);
        _anchor = anchorId is null ? -1 : _rows.FindIndex(r => r.Item?.Id == anchorId);
        if (_anchor < 0)
            _anchor = _focus;

        // top now equals the total content height in device pixels.
        UpdateScroll(top);
        Invalidate();
    }

    private void LayoutScroll()
    {
        // Docks the scrollbar at the right edge below the header, with the height of the row area.
        int w = SystemInformation.VerticalScrollBarWidth;
        _scroll.SetBounds(Width - w, HeaderHeight, w, ViewHeight);
    }

    private void UpdateScroll(int totalHeight)
    {
        int viewHeight = ViewHeight;
        // A WinForms scrollbar reaches at most Maximum - LargeChange + 1. For example, 1000 pixels
        // of content in a 400-pixel view allows values 0..601. Value is clamped into that range
        // after content shrinks.
        _scroll.Maximum = Math.Max(0, totalHeight);
        _scroll.LargeChange = Math.Max(1, viewHeight);
        _scroll.Visible = totalHeight > viewHeight;
        if (!_scroll.Visible)
            _scroll.Value = 0;
        else if (_scroll.Value > _scroll.Maximum - _scroll.LargeChange + 1)
            _scroll.Value = Math.Max(0, _scroll.Maximum - _scroll.LargeChange + 1);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        LayoutScroll();
        // Rows are contiguous, so the last row's bottom is the content height. Row heights do not
        // depend on width, so no rebuild is needed.
        int total = _rows.Count == 0 ? 0 : _rows[^1].Top + _rows[^1].Height;
        UpdateScroll(total);
    }

    private List<ColumnBounds> ColumnLayout()
    {
        // Columns start 10 logical units in. Each width is at least 16 logical units, scaled to
        // device pixels.
        int pad = LogicalToDeviceUnits(10);
        int[] widths = _columns.Select(c => LogicalToDeviceUnits(Math.Max(16, c.Width))).ToArray();
        int subjectIx = _columns.FindIndex(c => c.Column == MailListColumn.Subject);
        if (subjectIx >= 0)
        {
            // The Subject column absorbs any leftover width. For example, with 800 content pixels,
            // padding 10 and widths summing to 500, Subject grows by 290. Without a Subject
            // column, or when too narrow, columns may reach past the right edge.
            int extra = ContentWidth - pad - widths.Sum();
            if (extra > 0)
                widths[subjectIx] += extra;
        }

        var layout = new List<ColumnBounds>(_columns.Count);
        int x = pad;
        for (int i = 0; i < _columns.Count; i++)
        {
            layout.Add(new ColumnBounds(_columns[i], x, widths[i]));
            x += widths[i];
        }
        return layout;
    }

    /// <summary>
    /// Recomputes the layout on each call and returns -1 for x in the left padding or past the last
    /// column.
    /// </summary>
    private int HeaderColumnAt(int x) => ColumnLayout().FindIndex(c => x >= c.X && x < c.Right);

    /// <summary>Spalten-Index, dessen recht Rand bei <paramref name="x"/> greifbar liegt; sonst -1.</summary>
    private int ResizeColumnAt(int x)
    {
        // A right edge counts as grabbed within plus or minus 4 logical units. Scanning from the
        // last column returns the rightmost matching edge.
        int grip = LogicalToDeviceUnits(4);
        var layout = ColumnLayout();
        for (int i = layout.Count - 1; i >= 0; i--)
        {
            if (Math.Abs(x - layout[i].Right) <= grip)
                return i;
        }
        return -1;
    }

    /// <summary>Einfuegestelle beim Verschieben (Index 0..spalten) fuer den Drop.</summary>
    private int DropIndexAt(int x)
    {
        // Returns the first column whose midpoint lies right of x, otherwise the column count.
        // With columns at X 10 (width 100) and 110 (width 200): x 50 gives 0, x 100 gives 1, x 250
        // gives 2.
        var layout = ColumnLayout();
        for (int i = 0; i < layout.Count; i++)
        {
            if (x < layout[i].X + layout[i].Width / 2)
                return i;
        }
        return layout.Count;
    }

    /// <summary>Symbol statt Kopfzeilentext — Wichtigkeit, Status, Anlagen und Flaggen haben kein Wort.</summary>
    private static AppIcon HeaderIcon(MailListColumn column) => column switch
    {
        MailListColumn.Importance => AppIcon.ImportanceHigh,
        MailListColumn.Icon => AppIcon.Mail,
        MailListColumn.Attachment => AppIcon.Attachment,
        MailListColumn.Flag => AppIcon.Flag,
        _ => AppIcon.None,
    };

    /// <summary>
    /// With ShowRecipients on, the From column's heading reads "An", matching the recipient text
    /// drawn in that column.
    /// </summary>
    private string HeaderText(MailListColumn column)
        => column == MailListColumn.From && _showRecipients ? L.T("An") : MessageRows.ColumnName(column);

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(BackColor);
        int header = HeaderHeight;
        // The empty text appears whenever no mail row exists; group and footer rows do not count.
        if (!_rows.Any(r => r.Item is not null))
            TextRenderer.DrawText(g, EmptyText, Theme.UiFont, new Rectangle(0, header + LogicalToDeviceUnits(30), ContentWidth, LogicalToDeviceUnits(40)), Theme.TextMuted, TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak);

        // scrollTop is 0 while the scrollbar is hidden, because UpdateScroll also resets its Value
        // then.
        int scrollTop = _scroll.Visible ? _scroll.Value : 0;
        int contentW = ContentWidth;
        var layout = _singleLine ? ColumnLayout() : null;
        // Clipping to the area below the header stops partly scrolled rows from drawing over it.
        // The header is painted after ResetClip.
        g.SetClip(new Rectangle(0, header, Width, ViewHeight));
        // FindRowAt returns -1 when scrollTop lies past every row, and drawing then starts at row
        // 0.
        int first = FindRowAt(scrollTop);
        for (int i = Math.Max(0, first); i < _rows.Count; i++)
        {
            var row = _rows[i];
            int y = header + row.Top - scrollTop;
            // Rows are in ascending order, so drawing stops at the first row that starts below the
            // control.
            if (y > Height)
                break;
            var bounds = new Rectangle(0, y, contentW, row.Height);
            if (row.Footer)
                PaintFooter(g, bounds, i);
            else if (row.Group is not null)
                PaintGroup(g, bounds, row, i == _hover);
            else if (layout is not null)
                PaintLine(g, bounds, row.Item!, i, layout);
            else
                PaintItem(g, bounds, row.Item!, i);
        }
        g.ResetClip();

        if (layout is not null)
            PaintHeader(g, layout);
    }

    /// <summary>
    /// Painted last in OnPaint so it stays on top of scrolled rows. It draws cell backgrounds,
    /// separators, the sort marker, the icon or text for each column, and the drop marker while a
    /// column is moved.
    /// </summary>
    private void PaintHeader(Graphics g, List<ColumnBounds> layout)
    {
        int h = HeaderHeight;
        using (var bg = new SolidBrush(Theme.Pane))
            g.FillRectangle(bg, 0, 0, Width, h);
        using var line = new Pen(Theme.Border);
        g.DrawLine(line, 0, h - 1, Width, h - 1);

        // Picks the first column whose MessageRows.SortOf equals the current sort; -1 when no
        // shown column sorts that way.
        int sortCol = layout.FindIndex(c => MessageRows.SortOf(c.Setting.Column) == _sort);
        int pad = LogicalToDeviceUnits(4);
        int iconSize = LogicalToDeviceUnits(14);
        for (int i = 0; i < layout.Count; i++)
        {
            var c = layout[i];
            var cell = new Rectangle(c.X, 0, c.Width, h - 1);
            // The pressed highlight shows only until the press turns into a column move.
            if (i == _pressColumn && !_moveColumn)
                using (var hover = new SolidBrush(Theme.Hover))
                    g.FillRectangle(hover, cell);
            g.DrawLine(line, cell.Right - 1, LogicalToDeviceUnits(4), cell.Right - 1, h - LogicalToDeviceUnits(5));

            int textRight = cell.Right - pad;
            if (i == sortCol)
            {
                using (var accent = new SolidBrush(Theme.Accent))
                    g.FillRectangle(accent, cell.X + 1, h - LogicalToDeviceUnits(2) - 1, cell.Width - 2, LogicalToDeviceUnits(2));
                // The arrow is drawn only in cells at least 40 logical units wide, and the text
                // area then ends left of it. The descending arrow points down and the ascending
                // one points up.
                if (cell.Width >= LogicalToDeviceUnits(40))
                {
                    int size = LogicalToDeviceUnits(8);
                    int right = cell.Right - pad - size;
                    int my = h / 2;
                    var arrow = _descending
                        ? new[] { new Point(right, my - size / 4), new Point(right + size, my - size / 4), new Point(right + size / 2, my + size / 4) }
                        : new[] { new Point(right, my + size / 4), new Point(right + size, my + size / 4), new Point(right + size / 2, my - size / 4) };
                    using var brush = new SolidBrush(Theme.TextMuted);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.FillPolygon(brush, arrow);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                    textRight = right - pad;
                }
            }

            // Icon columns show a centered symbol instead of text.
            var icon = HeaderIcon(c.Setting.Column);
            if (icon != AppIcon.None)
                AppIcons.Draw(g, icon, new Rectangle(cell.X + (cell.Width - iconSize) / 2, (h - iconSize) / 2, iconSize, iconSize), Theme.TextMuted);
            else
                TextRenderer.DrawText(g, HeaderText(c.Setting.Column), Theme.UiFont, new Rectangle(cell.X + pad, 0, textRight - cell.X - pad, h - 1), Theme.Text, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
        }

        if (_moveColumn && _dropColumn >= 0)
        {
            // The marker sits at the left edge of the target column, or at the right edge of the
            // last column when dropping at the end. It is 3 units wide, centered on that x.
            int x = _dropColumn < layout.Count
                ? layout[_dropColumn].X
                : layout.Count > 0 ? layout[^1].Right : 0;
            using var accent = new SolidBrush(Theme.Accent);
            g.FillRectangle(accent, x - LogicalToDeviceUnits(1), 0, LogicalToDeviceUnits(3), h);
        }
    }

    private void PaintGroup(Graphics g, Rectangle bounds, Row row, bool hover)
    {
        using (var bg = new SolidBrush(hover ? Theme.Hover : Theme.Pane))
            g.FillRectangle(bg, bounds);
        int u = LogicalToDeviceUnits(4);
        int x = bounds.X + LogicalToDeviceUnits(14);            // Akkordeon-Pfeil vor dem Namen
        int cy = bounds.Y + bounds.Height / 2;
        // Collapsed groups get a right-pointing chevron and expanded ones a downward chevron, both
        // centered at x and the row's middle.
        var arrow = row.Collapsed
            ? new[] { new Point(x - u / 2, cy - u), new Point(x + u / 2, cy), new Point(x - u / 2, cy + u) }
            : new[] { new Point(x - u, cy - u / 2), new Point(x, cy + u / 2), new Point(x + u, cy - u / 2) };
        // The previous smoothing mode is restored rather than reset to Default, so the caller's
        // setting survives.
        var smoothing = g.SmoothingMode;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using (var arrowPen = new Pen(Theme.TextMuted, Math.Max(1.2f, LogicalToDeviceUnits(1) * 1.4f)))
            g.DrawLines(arrowPen, arrow);
        g.SmoothingMode = smoothing;

        int nameLeft = bounds.X + LogicalToDeviceUnits(26);
        const TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
        string count = $"  ({row.Count})";
        int countW = TextRenderer.MeasureText(g, count, Theme.UiFont, Size.Empty, TextFormatFlags.NoPadding).Width;
        // The name is capped at its measured bold width and at the space left after the count, so
        // the count follows the name directly and only the name is ellipsized when the row is
        // narrow.
        int nameW = Math.Min(Math.Max(0, bounds.Right - LogicalToDeviceUnits(8) - nameLeft - countW), TextRenderer.MeasureText(g, row.Group!, Theme.UiBold, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix).Width);
        TextRenderer.DrawText(g, row.Group!, Theme.UiBold, new Rectangle(nameLeft, bounds.Y, nameW, bounds.Height), Theme.AccentDark, flags | TextFormatFlags.NoPadding);
        TextRenderer.DrawText(g, count, Theme.UiFont, new Rectangle(nameLeft + nameW, bounds.Y, countW, bounds.Height), Theme.TextMuted, flags | TextFormatFlags.NoPadding);
        using var line = new Pen(Theme.Border);
        g.DrawLine(line, bounds.X, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
    }

    private void ToggleGroup(int index)
    {
        // Does nothing unless the index is a group row. Toggles the name in _collapsed.
        if (index < 0 || index >= _rows.Count || _rows[index].Group is not { } name)
            return;
        if (!_collapsed.Remove(name))
            _collapsed.Add(name);
        // Passes the name so RebuildCollapsed can scroll the header back into view when it lies
        // above the viewport.
        RebuildCollapsed(name);
    }

    /// <summary>Alle Gruppen ausklappen oder einklappen.</summary>
    public void SetAllGroupsCollapsed(bool collapse)
    {
        // Collapsing all uses the group rows currently present; groups that no longer appear are
        // not recorded.
        _collapsed.Clear();
        if (collapse)
            _collapsed.UnionWith(_rows.Where(r => r.Group is not null).Select(r => r.Group!));
        RebuildCollapsed(null);
    }

    private bool AnyGroup(bool collapsed) => _rows.Any(r => r.Group is not null && r.Collapsed == collapsed);

    private void RebuildCollapsed(string? scrollTo)
    {
        // Rebuild drops selected ids that collapsing hides, so the count before and after decides
        // whether SelectionChanged fires.
        int selected = _selected.Count;
        Rebuild(true);
        int row = scrollTo is null ? -1 : _rows.FindIndex(r => r.Group == scrollTo);
        // Scrolls only upward, when the header's top is above the viewport.
        if (row >= 0 && _scroll.Visible && _rows[row].Top < _scroll.Value)
            _scroll.Value = Math.Max(0, _rows[row].Top);
        if (_selected.Count != selected)
            SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Klappt die Gruppe der Mail auf, falls sie eingeklappt ist.</summary>
    private void ExpandGroupOf(string itemId)
    {
        // Remove returns false for a group that is not collapsed, which avoids a needless rebuild.
        if (_groupOf.TryGetValue(itemId, out var group) && _collapsed.Remove(group))
            Rebuild(true);
    }

    private void ShowGroupMenu(int index, Point location)
    {
        var row = _rows[index];
        // One menu instance is reused and its items are refilled on each call.
        _groupMenu ??= new ContextMenuStrip();
        _groupMenu.Items.Clear();
        _groupMenu.Items.Add(row.Collapsed ? L.T("Gruppe ausklappen") : L.T("Gruppe einklappen"),
                             null, (_, _) => ToggleGroup(_rows.IndexOf(row)));
        _groupMenu.Items.Add(new ToolStripSeparator());
        _groupMenu.Items.Add(L.T("Alle Gruppen einklappen"), null, (_, _) => SetAllGroupsCollapsed(true)).Enabled = AnyGroup(false);
        _groupMenu.Items.Add(L.T("Alle Gruppen ausklappen"), null, (_, _) => SetAllGroupsCollapsed(false)).Enabled = AnyGroup(true);
        _groupMenu.Show(this, location);
    }

    private void PaintFooter(Graphics g, Rectangle bounds, int index)
    {
        // The underlined font is created only for a hovered clickable footer. The using
        // declaration disposes it, and a null value is allowed.
        using var ulFont = _footerClickable && index == _hover
            ? new Font(Theme.UiFont, FontStyle.Underline) : null;
        TextRenderer.DrawText(g, _footerText, ulFont ?? Theme.UiFont,
            new Rectangle(bounds.X + LogicalToDeviceUnits(12), bounds.Y, bounds.Width - LogicalToDeviceUnits(24), bounds.Height),
            _footerClickable ? Theme.AccentDark : Theme.TextMuted,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
    }

    /// <summary>Auswahl-/Hover-/Kategoriefarbe, Trennlinie samt Konto-Indikator und ungelesenem Balken.</summary>
    private void PaintItemBackground(Graphics g, Rectangle bounds, MailItem m, int index, int lineIndent)
    {
        bool selected = _selected.Contains(m.Id);
        // Precedence is selection (the inactive selection color while the control lacks focus),
        // then hover, then the back color.
        var bg = selected ? (Focused ? Theme.Selection : Theme.SelectionInactive)
               : index == _hover ? Theme.Hover : BackColor;
        // Non-selected rows with categories are tinted with the first category's color at 30
        // percent, or 45 percent while hovered, which replaces the hover color.
        if (_colorRows && !selected && m.Categories.Count > 0)
            bg = Blend(CategoryColor(m.Categories[0]), BackColor, index == _hover ? 0.45 : 0.3);
        using (var brush = new SolidBrush(bg))
            g.FillRectangle(brush, bounds);
        using (var line = new Pen(Theme.Border))
            g.DrawLine(line, bounds.X + lineIndent, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);

        // Konto-Indikatorstreifen ganz links.
        int stripe = 0;
        // The account stripe is drawn only when the provider returns a color. Its width shifts the
        // unread bar right.
        if (_mailboxColor?.Invoke(m) is { } color)
        {
            stripe = LogicalToDeviceUnits(3);
            using var brush = new SolidBrush(color);
            g.FillRectangle(brush, bounds.X, bounds.Y, stripe, bounds.Height - 1);
        }

        if (!m.IsRead && _unreadBar)
        {
            using var bar = new SolidBrush(_unreadBarColor ?? Theme.Accent);
            // The unread bar starts after the stripe plus a 1-pixel gap and is inset 2 pixels at
            // top and bottom.
            g.FillRectangle(bar, bounds.X + stripe + (stripe > 0 ? 1 : 0), bounds.Y + 2, LogicalToDeviceUnits(4), bounds.Height - 4);
        }
    }

    private bool Shows(MailListColumn column) => _columns.Any(c => c.Column == column);

    /// <summary>
    /// True with a Folder column, or when a folder-name function was set through SetFolderNames.
    /// </summary>
    private bool ShowsFolder() => Shows(MailListColumn.Folder) || _showFolder && _folderName is not null;

    /// <summary>Namenszeile in der klassischen Ansicht: Absender, An/Cc und Alias hintereinander.</summary>
    private string CompactNames(MailItem m)
    {
        var parts = new List<string>();
        if (Shows(MailListColumn.From))
            parts.Add(Sender(m));
        // To is skipped when ShowRecipients is on and a From column exists, because From then
        // represents the recipients.
        if (Shows(MailListColumn.To) && (!_showRecipients || !Shows(MailListColumn.From)) && m.To.Count > 0)
            parts.Add(L.T("An: {0}", Addresses(m.To)));
        if (Shows(MailListColumn.Cc) && m.Cc.Count > 0)
            parts.Add(L.T("Cc: {0}", Addresses(m.Cc)));
        string alias = MessageRows.AliasLine(m, Alias(m)) ?? string.Empty;
        if (alias.Length > 0)
            parts.Add(alias);
        // Empty parts are left out, so the separator never stands at either end.
        return string.Join("  ·  ", parts);
    }

    /// <summary>
    /// Draws the multi-line layout in 19-unit lines: names with size and date, then subject with
    /// status icons, then the preview when enabled.
    /// </summary>
    private void PaintItem(Graphics g, Rectangle bounds, MailItem m, int index)
    {
        PaintItemBackground(g, bounds, m, index, LogicalToDeviceUnits(12));

        int pad = LogicalToDeviceUnits(14);
        int right = bounds.Right - LogicalToDeviceUnits(8);
        int line = LogicalToDeviceUnits(19);
        int y = bounds.Y + LogicalToDeviceUnits(4);
        var nameFont = UnreadFont(m);

        // Datum und Groesse rechtsbuendig; die Namenszeile teilt sich dafuer die Breite.
        string meta = string.Join("   ", new[]
        {
            Shows(MailListColumn.Size) ? MessageRows.FormatSize(m.Size) : string.Empty,
            Shows(MailListColumn.Received) ? MessageRows.FormatDate(m.ReceivedUtc, DateTime.Now)
            : Shows(MailListColumn.Sent) ? MessageRows.FormatDate(m.SentUtc, DateTime.Now) : string.Empty,
        }.Where(s => s.Length > 0));
        var metaSize = meta.Length == 0 ? Size.Empty : TextRenderer.MeasureText(meta, Theme.SmallFont);
        if (meta.Length > 0)
            TextRenderer.DrawText(g, meta, Theme.SmallFont, new Rectangle(right - metaSize.Width, y, metaSize.Width, line), m.IsRead ? Theme.TextMuted : Theme.Unread, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
        // The name line stops 8 pixels before the right-aligned meta text, so the two never
        // overlap.
        TextRenderer.DrawText(g, CompactNames(m), nameFont, new Rectangle(bounds.X + pad, y, right - metaSize.Width - pad - 8, line), Theme.Text, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);

        int lead = y + line;
        // Symbole von rechts nach links: Flagge ganz rechts, dann Anlage, Wichtigkeit und Status.
        // Ohne Flagge erscheint sie beim Ueberfahren blass.
        int itemSize = LogicalToDeviceUnits(16);
        int timeRight = right;
        // Icons are placed right to left by moving timeRight left by one icon width each time. The
        // flag keeps an extra 4-unit gap, and its place is reserved even when unflagged.
        if (Shows(MailListColumn.Flag))
        {
            timeRight -= itemSize;
            var flagRect = new Rectangle(timeRight, lead + (line - itemSize) / 2, itemSize, itemSize);
            if (m.Flag == FlagStatus.Flagged)
                AppIcons.Draw(g, AppIcon.Flag, flagRect, Theme.FlagColor);
            else if (m.Flag == FlagStatus.Completed)
                AppIcons.Draw(g, AppIcon.FlagComplete, flagRect, Theme.Accent);
            else if (index == _hover)
                AppIcons.Draw(g, AppIcon.Flag, flagRect, Color.FromArgb(150, Theme.TextMuted));
            timeRight -= LogicalToDeviceUnits(4);
        }
        if (m.HasAttachments && Shows(MailListColumn.Attachment))
        {
            timeRight -= itemSize;
            AppIcons.Draw(g, AppIcon.Attachment, new Rectangle(timeRight, lead + (line - itemSize) / 2, itemSize, itemSize), Theme.TextMuted);
        }
        if (m.Importance == Importance.High && Shows(MailListColumn.Importance))
        {
            timeRight -= itemSize;
            AppIcons.Draw(g, AppIcon.ImportanceHigh, new Rectangle(timeRight, lead + (line - itemSize) / 2, itemSize, itemSize), Theme.Danger);
        }
        if ((m.IsAnswered || m.IsForwarded) && Shows(MailListColumn.Icon))
        {
            timeRight -= itemSize;
            AppIcons.Draw(g, m.IsForwarded ? AppIcon.Forward : AppIcon.Reply, new Rectangle(timeRight, lead + (line - itemSize) / 2, itemSize, itemSize), Theme.TextMuted);
        }
        // Ohne Vorschauzeile steht die Kategoriefarbe neben den Symbolen, sonst in der zweiten Zeile.
        if (!_showPreview && Shows(MailListColumn.Categories))
            timeRight = PaintCategoryDots(g, m, timeRight - LogicalToDeviceUnits(2), lead, line);

        // The folder name goes to SubjectText only when there is no preview line; otherwise it
        // prefixes the preview text below.
        string subject = Shows(MailListColumn.Subject)
            ? MessageRows.SubjectText(m, !_showPreview && ShowsFolder() ? FolderName(m) : null)
            : string.Empty;
        TextRenderer.DrawText(g, subject, UnreadFont(m), new Rectangle(bounds.X + pad, lead, timeRight - bounds.X - pad - 4, line), m.IsRead ? Theme.Text : Theme.Unread, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);

        if (!_showPreview)
            return;

        int preview = lead + line;
        // The dots take the right end of the preview line, and the preview text stops before them.
        int previewRight = Shows(MailListColumn.Categories) ? PaintCategoryDots(g, m, right, preview, line) : right;
        string previewText = m.Preview;
        if (ShowsFolder())
            previewText = "[" + FolderName(m) + "] " + previewText;
        TextRenderer.DrawText(g, previewText, Theme.SmallFont, new Rectangle(bounds.X + pad, preview, previewRight - bounds.X - pad - 4, line), Theme.TextMuted, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
    }

    /// <summary>Farbpunkte der Kategorien (max. 4) rechts ausrichten; gibt die neue linke Grenze zurueck.</summary>
    private int PaintCategoryDots(Graphics g, MailItem m, int right, int y, int line)
    {
        int x = right;
        // With row tinting on, a single category is already shown by the background, so dots
        // appear only for two or more. At most four are drawn.
        var shown = !_colorRows || m.Categories.Count >= 2 ? m.Categories.Take(4) : [];
        foreach (string category in shown)
        {
            var color = CategoryColor(category);
            int d = LogicalToDeviceUnits(10);
            // Each dot takes 10 plus 3 logical units moving left. At 96 dpi, right 500 with two
            // categories places dots at 487 and 474 and returns 474.
            x -= d + LogicalToDeviceUnits(3);
            using var dot = new SolidBrush(color);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.FillEllipse(dot, x, y + (line - d) / 2, d, d);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
        }
        return x;
    }

    /// <summary>Eine Mail als Zeile der konfigurierbaren Spalten; der Betreff fuellt den Rest.</summary>
    private void PaintLine(Graphics g, Rectangle bounds, MailItem m, int index, List<ColumnBounds> layout)
    {
        // Indent 0 lets the separator span the full width in the column view.
        PaintItemBackground(g, bounds, m, index, 0);
        int pad = LogicalToDeviceUnits(4);
        int iconSize = LogicalToDeviceUnits(16);
        int itemH = bounds.Height - 1;
        var nameFont = UnreadFont(m);

        void PaintLineCell(Rectangle cell, AppIcon icon, Color color)
        {
            AppIcons.Draw(g, icon, new Rectangle(cell.X + (cell.Width - iconSize) / 2, cell.Y + (cell.Height - iconSize) / 2, iconSize, iconSize), color);
        }
        void PaintLineText(Rectangle cell, string text, Font font, Color color, bool right = false)
        {
            var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
            TextRenderer.DrawText(g, text, font, new Rectangle(cell.X + pad, cell.Y, cell.Width - 2 * pad, cell.Height), color, (right ? TextFormatFlags.Right : TextFormatFlags.Left) | flags);
        }

        // When a Folder column exists, the subject does not carry the folder name as well.
        bool folderHandled = layout.Any(c => c.Setting.Column == MailListColumn.Folder);
        foreach (var column in layout)
        {
            // Columns are in ascending X, so later ones also lie outside the row.
            if (column.X > bounds.Right)
                break;                          // weitere Spalten liegen rechts ausserhalb der Zeile
            var cell = new Rectangle(column.X, bounds.Y, column.Width, itemH);
            // Clips each cell to its own area within the row region, so long text or icons neither
            // spill into neighbouring cells nor paint over the header.
            g.SetClip(Rectangle.Intersect(cell, new Rectangle(0, HeaderHeight, ContentWidth, ViewHeight)));
            switch (column.Setting.Column)
            {
                case MailListColumn.Importance:
                    if (m.Importance == Importance.High) PaintLineCell(cell, AppIcon.ImportanceHigh, Theme.Danger);
                    else if (m.Importance == Importance.Low) PaintLineCell(cell, AppIcon.ImportanceLow, Theme.TextMuted);
                    break;
                case MailListColumn.Icon:
                    // Status precedence: draft, forwarded, answered, then open or closed envelope
                    // by read state.
                    var state = m.IsDraft ? AppIcon.Draft : m.IsForwarded ? AppIcon.Forward : m.IsAnswered ? AppIcon.Reply
                        : m.IsRead ? AppIcon.MailOpen : AppIcon.Mail;
                    PaintLineCell(cell, state, m.IsRead ? Theme.TextMuted : Theme.Unread);
                    break;
                case MailListColumn.Attachment:
                    if (m.HasAttachments) PaintLineCell(cell, AppIcon.Attachment, Theme.TextMuted);
                    break;
                case MailListColumn.From:
                    PaintLineText(cell, ShowRecipients ? Addresses(m.To) : Sender(m), nameFont, Theme.Text);
                    break;
                case MailListColumn.To:
                    PaintLineText(cell, Addresses(m.To), Theme.UiFont, Theme.Text);
                    break;
                case MailListColumn.Cc:
                    PaintLineText(cell, Addresses(m.Cc), Theme.UiFont, Theme.Text);
                    break;
                case MailListColumn.Subject:
                    // Uses the SetFolderNames function only when folder display is on and no
                    // Folder column already shows the name.
                    var subject = MessageRows.SubjectText(m, _showFolder && _folderName is not null && !folderHandled ? _folderName(m.FolderId) : null);
                    PaintLineText(cell, subject, nameFont, m.IsRead ? Theme.Text : Theme.Unread);
                    break;
                case MailListColumn.Received:
                    PaintLineText(cell, MessageRows.FormatDateLong(m.ReceivedUtc), Theme.UiFont, m.IsRead ? Theme.TextMuted : Theme.Unread);
                    break;
                case MailListColumn.Sent:
                    PaintLineText(cell, MessageRows.FormatDateLong(m.SentUtc), Theme.UiFont, Theme.TextMuted);
                    break;
                case MailListColumn.Size:
                    PaintLineText(cell, MessageRows.FormatSize(m.Size), Theme.UiFont, Theme.TextMuted, right: true);
                    break;
                case MailListColumn.Categories:
                    // The dots are drawn first and the comma-separated names fill the rest of the
                    // cell after them.
                    int dotsLeft = PaintCategoryDotsLeft(g, m, cell.X + pad, cell.Y, cell.Height);
                    var dotsCell = new Rectangle(dotsLeft, cell.Y, cell.Right - pad - dotsLeft, cell.Height);
                    string labels = string.Join(", ", m.Categories);
                    TextRenderer.DrawText(g, labels, Theme.UiFont, dotsCell, Theme.TextMuted, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
                    break;
                case MailListColumn.Folder:
                    PaintLineText(cell, FolderName(m), Theme.UiFont, Theme.TextMuted);
                    break;
                case MailListColumn.Alias:
                    PaintLineText(cell, Alias(m), Theme.UiFont, Theme.TextMuted);
                    break;
                case MailListColumn.Flag:
                    if (m.Flag == FlagStatus.Flagged) PaintLineCell(cell, AppIcon.Flag, Theme.FlagColor);
                    else if (m.Flag == FlagStatus.Completed) PaintLineCell(cell, AppIcon.FlagComplete, Theme.Accent);
                    else if (index == _hover) PaintLineCell(cell, AppIcon.Flag, Color.FromArgb(150, Theme.TextMuted));
                    break;
            }
        }
        // Restores the row-area clip that OnPaint set, since the cell clips replaced it.
        g.SetClip(new Rectangle(0, HeaderHeight, Width, ViewHeight));
    }

    /// <summary>Farbpunkte am linken Rand der Zelle; gibt den linken Rand fuer den folgenden Text zurueck.</summary>
    private int PaintCategoryDotsLeft(Graphics g, MailItem m, int left, int y, int line)
    {
        int x = left;
        int d = LogicalToDeviceUnits(10);
        foreach (string category in m.Categories.Take(4))
        {
            using var dot = new SolidBrush(CategoryColor(category));
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.FillEllipse(dot, x, y + (line - d) / 2, d, d);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            x += d + LogicalToDeviceUnits(3);
        }
        // With no categories the left edge is returned unchanged; otherwise a 2-unit gap is added
        // after the last dot.
        return x == left ? left : x + LogicalToDeviceUnits(2);
    }

    /// <summary>
    /// Categories missing from CategoryColors fall back to the accent color.
    /// </summary>
    private Color CategoryColor(string category) => _categoryColors.TryGetValue(category, out var color) ? color : Theme.Accent;

    /// <summary>Farbe mit Hintergrundfarbe mischen; amount 0 = Hintergrund, 1 = rein.</summary>
    private static Color Blend(Color color, Color background, double amount) => Color.FromArgb(
        (int)Math.Round(background.R + (color.R - background.R) * amount),
        (int)Math.Round(background.G + (color.G - background.G) * amount),
        (int)Math.Round(background.B + (color.B - background.B) * amount));

    private int FindRowAt(int y)
    {
        // Binary search over rows by Top and Height, valid because rows are sorted and gap-free.
        // Returns -1 when y lies above, below or outside all rows.
        int lo = 0, hi = _rows.Count - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) / 2;
            var row = _rows[mid];
            if (y < row.Top)
                hi = mid - 1;
            else if (y >= row.Top + row.Height)
                lo = mid + 1;
            else
                return mid;
        }
        return -1;
    }

    private int HitTest(Point p)
    {
        // Points over the scrollbar or the header hit nothing. Otherwise the point is converted to
        // a content offset.
        if (p.X >= ContentWidth || p.Y < HeaderHeight)
            return -1;
        int y = p.Y - HeaderHeight + (_scroll.Visible ? _scroll.Value : 0);
        return FindRowAt(y);
    }

    private Rectangle RowBounds(int index)
    {
        var row = _rows[index];
        // Converts a row's content offset to client coordinates under the current scroll position.
        int top = HeaderHeight + row.Top - (_scroll.Visible ? _scroll.Value : 0);
        return new Rectangle(0, top, ContentWidth, row.Height);
    }

    /// <summary>Flaggenfeld einer Zeile — gleiches Rechteck, in dem <see cref="PaintItem"/> malt.</summary>
    private Rectangle FlagBounds(int index)
    {
        var bounds = RowBounds(index);
        if (_singleLine)
        {
            // Im Einzeiler die Flaggenspalte; im Klassischen steht das Rendering fest.
            var cell0 = ColumnLayout().FirstOrDefault(c => c.Setting.Column == MailListColumn.Flag);
            // The default struct has a null Setting, which signals that no Flag column exists.
            return cell0.Setting is null ? Rectangle.Empty
                : new Rectangle(cell0.X, bounds.Y, cell0.Width, bounds.Height);
        }
        if (!Shows(MailListColumn.Flag))
            return Rectangle.Empty;
        int size = LogicalToDeviceUnits(16);
        int line = LogicalToDeviceUnits(19);
        int y = bounds.Y + LogicalToDeviceUnits(4) + line;
        // Matches PaintItem's flag icon on the second line, 8 units from the right, widened by 2
        // pixels on each side for an easier hit.
        return new Rectangle(bounds.Right - LogicalToDeviceUnits(8) - size - 2, y + (line - size) / 2 - 2, size + 4, size + 4);
    }

    /// <summary>Verarbeitet einen Zeilenklick; <paramref name="ctrl"/> schaltet die Auswahl um, <paramref name="shift"/> waehlt den Bereich vom Anker.</summary>
    private void SelectIndex(int index, bool ctrl, bool shift)
    {
        // Presses on group or footer rows and out-of-range indices are ignored.
        if (index < 0 || index >= _rows.Count || _rows[index].Item is null)
            return;
        if (shift && _anchor >= 0)
        {
            if (!ctrl)
                _selected.Clear();
            // Shift selects every mail row from anchor to index inclusive; Ctrl+Shift adds the
            // range to the existing selection. The anchor stays, so repeated shift clicks all
            // extend from the same start.
            int from = Math.Min(_anchor, index), to = Math.Max(_anchor, index);
            for (int i = from; i <= to; i++)
            {
                if (_rows[i].Item is not null)
                    _selected.Add(_rows[i].Item!.Id);
            }
        }
        else if (ctrl)
        {
            var id = _rows[index].Item!.Id;
            // Ctrl toggles the single mail and moves the anchor to it.
            if (!_selected.Remove(id))
                _selected.Add(id);
            _anchor = index;
        }
        else
        {
            _selected.Clear();
            _selected.Add(_rows[index].Item!.Id);
            _anchor = index;
        }
        _focus = index;
        // Focus moves to the clicked row and that row is scrolled into view in every branch.
        EnsureVisible(index);
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Waehlt die Zeile mit der Id <paramref name="id"/> (gleiche Semantik wie SelectIndex) und scrollt sie ins Bild; gibt false wenn die Id in der Anzeige nicht vorkommt.</summary>
    public bool SelectItem(string id)
    {
        // Expands a collapsed group first so the mail gets a row to select.
        ExpandGroupOf(id);
        int index = _rows.FindIndex(r => r.Item?.Id == id);
        if (index < 0)
            return false;
        SelectIndex(index, false, false);
        return true;
    }

    public void SelectAll()
    {
        // Only mails with visible rows are added; focus and anchor stay unchanged.
        foreach (var row in _rows.Where(r => r.Item is not null))
            _selected.Add(row.Item!.Id);
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ClearSelection()
    {
        _selected.Clear();
        // Focus is cleared but the anchor stays, so a later shift selection can still start from
        // it.
        _focus = -1;
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Scrollt das Element so weit, dass es komplett sichtbar ist.</summary>
    public void EnsureVisible(int index)
    {
        if (!_scroll.Visible || index < 0 || index >= _rows.Count)
            return;
        var row = _rows[index];
        int top = row.Top;      // die Kopfzeile der Gruppe zieht mit ins Bild
        // When the row is the first below a group header, the header is brought into view together
        // with it.
        if (index > 0 && _rows[index - 1].Group is not null)
            top = _rows[index - 1].Top;
        if (top < _scroll.Value)
            _scroll.Value = Math.Max(0, top);
        else if (row.Top + row.Height > _scroll.Value + ViewHeight)
            _scroll.Value = Math.Min(_scroll.Maximum - _scroll.LargeChange + 1, row.Top + row.Height - ViewHeight);
    }

    /// <summary>Naechster Mail-Index in <paramref name="direction"/> ab <paramref name="from"/> (exklusive) — ueberspringt Gruppenzeilen; bleibt bei keinem weiteren Mail <paramref name="from"/> stehen.</summary>
    private int NextItemIndex(int from, int direction)
    {
        int i = from + direction;
        while (i >= 0 && i < _rows.Count && _rows[i].Item is null)
            i += direction;
        // from may be -1 or the row count. With rows [group, A, B], NextItemIndex(-1, 1) gives 1,
        // and NextItemIndex(1, -1) reaches -1 and returns 1.
        return i is >= 0 && i < _rows.Count ? i : from;
    }

    /// <summary>
    /// The header exists only in the single-line layout.
    /// </summary>
    private bool InHeader(Point p) => _singleLine && p.Y >= 0 && p.Y < HeaderHeight;

    /// <summary>Maustastendruck in der Spaltenkopfzeile: Trennergriff ziehen oder Spalte sortieren/verschieben.</summary>
    private void HeaderMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left)
            return;
        // A grabbed edge takes precedence over pressing the column under it.
        int resize = ResizeColumnAt(e.X);
        if (resize >= 0)
        {
            _resizeColumn = resize;
            _resizeStartX = e.X;
            _resizeStartWidth = ColumnLayout()[resize].Width;
            Capture = true;
            return;
        }
        _pressColumn = HeaderColumnAt(e.X);
        _moveColumn = false;
        _dropColumn = -1;
        _mouseDown = e.Location;
        // Mouse capture is taken only for a column press, so the release still arrives when the
        // mouse leaves the control.
        Capture = _pressColumn >= 0;
        Invalidate();
    }

    /// <summary>Spaltenbreite waehrend eines Griffzugs, Verschiebung einer Spalte oder Zeigerform in der Kopfzeile.</summary>
    private bool HeaderMouseMove(MouseEventArgs e)
    {
        if (_resizeColumn >= 0)
        {
            // The width is the starting device width plus the mouse movement, at least 16 logical
            // units, and is stored in 96-dpi units. At 144 dpi, 150 device pixels dragged 30
            // further gives 180, stored as 120. The setting object is changed in place.
            int dev = Math.Max(LogicalToDeviceUnits(16), _resizeStartWidth + e.X - _resizeStartX);
            _columns[_resizeColumn].Width = (int)Math.Round(dev * 96.0 / DeviceDpi);
            Invalidate();
            return true;
        }
        if (_pressColumn >= 0 && e.Button == MouseButtons.Left)
        {
            // A column move starts only after horizontal movement beyond the system drag width;
            // until then release counts as a sort click.
            if (!_moveColumn && Math.Abs(e.X - _mouseDown.X) > SystemInformation.DragSize.Width)
                _moveColumn = true;
            if (_moveColumn)
            {
                _dropColumn = DropIndexAt(e.X);
                Invalidate();
            }
            return true;
        }
        // Idle movement over the header shows the split cursor near edges and clears row hover.
        // Returning true stops OnMouseMove from processing rows.
        if (InHeader(e.Location) && e.Button == MouseButtons.None)
        {
            Cursor = ResizeColumnAt(e.X) >= 0 ? Cursors.VSplit : Cursors.Default;
            if (_hover != -1)
            {
                _hover = -1;
                Invalidate();
            }
            return true;
        }
        return false;
    }

    /// <summary>Maustaste loslassen: Trennergriff beenden, Spalte verschieben oder sortieren; rechte Taste = Kopfzeilenmenue.</summary>
    private bool HeaderMouseUp(MouseEventArgs e)
    {
        if (_resizeColumn >= 0)
        {
            _resizeColumn = -1;
            Capture = false;
            // ViewChanged is raised once at the end of a resize, not on each move.
            ViewChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        if (_pressColumn >= 0)
        {
            int from = _pressColumn;
            bool move = _moveColumn;
            int drop = _dropColumn;
            _pressColumn = -1;
            _moveColumn = false;
            _dropColumn = -1;
            Capture = false;
            if (move)
            {
                // The drop index counts positions before removal. After RemoveAt(from), positions
                // right of it shift by one: moving column 1 to drop 3 inserts at 2, just before
                // the former column 3.
                if (drop > from)
                    drop--;
                if (drop >= 0 && drop != from)
                {
                    var column = _columns[from];
                    _columns.RemoveAt(from);
                    _columns.Insert(drop, column);
                    ViewChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (InHeader(e.Location) && HeaderColumnAt(e.X) == from)
            {
                var sort = MessageRows.SortOf(_columns[from].Column);
                // Clicking the current sort column flips direction; another column switches to the
                // default direction for its sort.
                if (sort == _sort)
                    _descending = !_descending;
                else
                {
                    _sort = sort;
                    _descending = MessageRows.DefaultDescending(sort);
                }
                Rebuild(true);
                if (_focus >= 0)
                    EnsureVisible(_focus);
                ViewChanged?.Invoke(this, EventArgs.Empty);
            }
            Invalidate();
            return true;
        }
        // Right presses in the header are ignored by HeaderMouseDown, so release handles them
        // here.
        if (e.Button == MouseButtons.Right && InHeader(e.Location))
        {
            HeaderContextMenuRequested?.Invoke(this, e.Location);
            return true;
        }
        return false;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Takes focus so keyboard navigation and the focused selection color apply.
        Focus();
        if (InHeader(e.Location))
        {
            HeaderMouseDown(e);
            return;
        }
        int index = HitTest(e.Location);
        // Footer presses never change the selection.
        if (index >= 0 && _rows[index].Footer)
        {
            if (e.Button == MouseButtons.Left && _footerClickable)
                FooterClicked?.Invoke(this, EventArgs.Empty);
            return;
        }
        if (index >= 0 && _rows[index].Group is not null)
        {
            // Klick auf die Gruppenzeile klappt sie auf oder zu.
            if (e.Button == MouseButtons.Left)
                ToggleGroup(index);
            return;
        }
        if (index < 0 || _rows[index].Item is null)
            return;
        var item = _rows[index].Item!;

        if (e.Button == MouseButtons.Left)
        {
            // The flag area is checked before the read-toggle edge and both before selection, so
            // these clicks leave the selection as it is.
            if (FlagBounds(index).Contains(e.Location))
            {
                FlagClicked?.Invoke(this, item);
                return;
            }
            if (e.X < LogicalToDeviceUnits(10))
            {
                // Klick am linken Rand schaltet gelesen/ungelesen um.
                ReadToggleClicked?.Invoke(this, item);
                return;
            }
            bool ctrl = (ModifierKeys & Keys.Control) != 0;
            bool shift = (ModifierKeys & Keys.Shift) != 0;
            // Pressing a mail that belongs to a multi-selection keeps the selection so a drag
            // carries all of it. OnMouseUp narrows it to this mail if no drag happened.
            if (!ctrl && !shift && _selected.Contains(item.Id) && _selected.Count > 1)
            {
                // Mehrfachauswahl bleibt beim Druck bestehen, damit ein Ziehen die gesamte Auswahl beschreibt.
                _focus = index;
            }
            else
            {
                SelectIndex(index, ctrl, shift);
            }
            _mouseDown = e.Location;
            _dragPossible = true;
        }
        else if (e.Button == MouseButtons.Right && !_selected.Contains(item.Id))
        {
            SelectIndex(index, false, false);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Header gestures end here and cancel any pending row drag.
        if (HeaderMouseUp(e))
        {
            _dragPossible = false;
            return;
        }
        // Completes the deferred click from OnMouseDown: a release on a member of a
        // multi-selection without modifiers and without a drag selects only that mail.
        if (e.Button == MouseButtons.Left && _dragPossible && (ModifierKeys & (Keys.Control | Keys.Shift)) == 0)
        {
            int index = HitTest(e.Location);
            if (index >= 0 && _rows[index].Item is not null && _selected.Count > 1 && _selected.Contains(_rows[index].Item!.Id))
                SelectIndex(index, false, false);
        }
        _dragPossible = false;
        // Context menus open on release. Group rows get the built-in group menu and other
        // positions go to the host.
        if (e.Button == MouseButtons.Right)
        {
            int index = HitTest(e.Location);
            if (index >= 0 && _rows[index].Group is not null)
                ShowGroupMenu(index, e.Location);
            else
                ContextMenuRequested?.Invoke(this, e.Location);
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (HeaderMouseMove(e))
            return;
        int hover = HitTest(e.Location);
        // Also refreshes when the split cursor is left over from the header, so the cursor resets
        // when entering rows.
        if (hover != _hover || Cursor == Cursors.VSplit)
        {
            _hover = hover;
            Cursor = hover >= 0 && ((_rows[hover].Footer && _footerClickable) || _rows[hover].Group is not null) ? Cursors.Hand : Cursors.Default;
            Invalidate();
        }
        // A drag starts once the mouse moves beyond the system drag size in either direction. The
        // data carries the selected ids in display order under DragFormat.
        if (_dragPossible && e.Button == MouseButtons.Left && _selected.Count > 0)
        {
            var size = SystemInformation.DragSize;
            if (Math.Abs(e.X - _mouseDown.X) > size.Width || Math.Abs(e.Y - _mouseDown.Y) > size.Height)
            {
                _dragPossible = false;
                var data = new DataObject();
                data.SetData(DragFormat, SelectedItems.Select(i => i.Id).ToArray());
                DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        // Clears the hover so no row, footer or pale flag stays highlighted after the mouse
        // leaves.
        _hover = -1;
        Cursor = Cursors.Default;
        Invalidate();
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        int index = HitTest(e.Location);
        if (index >= 0 && _rows[index].Item is not null && e.Button == MouseButtons.Left)
        {
            // Double clicks on the flag area do not activate, because each press there already
            // raised FlagClicked.
            if (!FlagBounds(index).Contains(e.Location))
                ItemActivated?.Invoke(this, _rows[index].Item!);
        }
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (!_scroll.Visible)
            return;
        // A wheel notch is 120 units. With 3 scroll lines at 96 dpi, one notch down (delta -120)
        // scrolls 60 pixels, clamped to the reachable range.
        int step = -e.Delta * SystemInformation.MouseWheelScrollLines * LogicalToDeviceUnits(20) / 120;
        _scroll.Value = Math.Max(0, Math.Min(_scroll.Maximum - _scroll.LargeChange + 1, _scroll.Value + step));
    }

    protected override bool IsInputKey(Keys keyData)
    {
        // Marks the navigation keys as input for the control, so they reach OnKeyDown instead of
        // dialog key processing.
        switch (keyData & Keys.KeyCode)
        {
            case Keys.Up:
            case Keys.Down:
            case Keys.Home:
            case Keys.End:
            case Keys.PageUp:
            case Keys.PageDown:
                return true;
            default:
                return base.IsInputKey(keyData);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (_rows.Count == 0)
            return;
        // A page is the number of mail rows that fit in the view, at least 1. NextItemIndex skips
        // group rows, so a page can span more pixels than the view.
        int page = Math.Max(1, ViewHeight / RowHeight);
        int current = _focus < 0 ? -1 : _focus;
        int target;
        switch (e.KeyCode)
        {
            case Keys.Down:
                target = current < 0 ? NextItemIndex(-1, 1) : NextItemIndex(current, 1);
                break;
            case Keys.Up:
                // Without a focus, Up also goes to the first mail, like Down.
                target = current < 0 ? NextItemIndex(-1, 1) : NextItemIndex(current, -1);
                break;
            case Keys.Home:
                target = NextItemIndex(-1, 1);
                break;
            case Keys.End:
                // Starting from the row count searches backwards for the last mail.
                target = NextItemIndex(_rows.Count, -1);
                break;
            case Keys.PageDown:
                target = current;
                for (int i = 0; i < page; i++)
                    target = NextItemIndex(target, 1);
                break;
            case Keys.PageUp:
                target = current;
                for (int i = 0; i < page; i++)
                    target = NextItemIndex(target, -1);
                break;
            case Keys.Return:
                if (FocusedItem is not null)
                    ItemActivated?.Invoke(this, FocusedItem);
                e.Handled = true;
                return;
            case Keys.A when e.Control:
                SelectAll();
                e.Handled = true;
                return;
            case Keys.Apps:
                if (_focus >= 0)
                {
                    var r = RowBounds(_focus);
                    // Places the menu 40 pixels in from the left at the vertical middle of the
                    // focused row.
                    ContextMenuRequested?.Invoke(this, new Point(r.X + 40, r.Y + r.Height / 2));
                }
                e.Handled = true;
                return;
            default:
                return;
        }
        // Shift extends from the anchor; Ctrl without Shift toggles the target mail. Movement with
        // no further mail reselects the current row.
        SelectIndex(target, e.Control && !e.Shift, e.Shift);
        e.Handled = true;
    }

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        // Selected rows change between the active and inactive selection color, so the focus
        // change requires a repaint.
        Invalidate();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        Invalidate();
    }

    /// <summary>Element-, Gruppen- oder Footerzeile.</summary>
    private sealed class Row
    {
        public string? Group;       // Gruppenname (null bei Element- und Footer-Zeilen)
        public int Count;           // Anzahl Mails der Gruppe
        /// <summary>
        /// Snapshot of _collapsed taken at rebuild time for painting and the group menu text.
        /// </summary>
        public bool Collapsed;
        public MailItem? Item;      // null bei Gruppen- und Footer-Zeilen
        public bool Footer;
        /// <summary>
        /// Offset and height in device pixels from the start of the content, excluding the header.
        /// </summary>
        public int Top;
        public int Height;
    }

    /// <summary>
    /// Column position and width in device pixels after padding and the Subject stretch of
    /// ColumnLayout.
    /// </summary>
    private readonly record struct ColumnBounds(MailListColumnSetting Setting, int X, int Width)
    {
        public int Right => X + Width;
    }
}
