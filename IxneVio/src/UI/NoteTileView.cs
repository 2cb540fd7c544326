/*
 * Draws the notes as a scrollable grid of fixed-size tiles and keeps a multi-selection over them,
 * tracked by note Id rather than by list position. SetNotes, SelectNote and SelectAll set the list
 * and the selection from outside. The mouse and keyboard handlers change _selected, _anchor and
 * _focus and then raise SelectionChanged. HitTest and EnsureVisible use the same TileBounds layout
 * as painting. The column count follows the client width, so a resize reflows the tiles and
 * recomputes the scroll height. Double-clicking a tile raises NoteActivated.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
///     Kachelansicht der Pinwand: beschriftete Karten wie Haftnotizen, farbig nach <see cref="NoteItem.Color" />.
///     Selektion und Tastatur analog zur Mailliste.
/// </summary>
public class NoteTileView : ScrollableControl
{
    private const int TileWidth = 196;
    private const int TileHeight = 168;
    private const int Gap = 14;
    private const int HeaderHeight = 28;

    private Font? _titleFont, _smallFont;

    /// <summary>
    /// The list is replaced as a whole by SetNotes, and every index (_anchor, _focus, hit results)
    /// refers into it.
    /// </summary>
    private List<NoteItem> _notes = [];
    /// <summary>
    /// Holds Ids, not indexes, so a selection can outlive a list replacement; SetNotes drops Ids
    /// that are no longer present.
    /// </summary>
    private readonly HashSet<string> _selected = new();
    private Dictionary<string, Color> _categoryColors = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// _anchor is the fixed end of a Shift range and _focus is the tile with keyboard focus; -1
    /// means none.
    /// </summary>
    private int _anchor = -1;
    private int _focus = -1;

    public NoteTileView()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        AutoScroll = true;
        TabStop = true;
        BackColor = Color.White;
    }

    /// <summary>
    /// Both fonts are built lazily from the control's Font and cached until OnFontChanged disposes
    /// them; the small font never goes below 6 points.
    /// </summary>
    private Font TitleFont => _titleFont ??= new Font(Font.FontFamily, Font.Size + 0.5f, FontStyle.Bold);
    private Font SmallFont => _smallFont ??= new Font(Font.FontFamily, Math.Max(6, Font.Size - 1));

    [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<NoteItem> Notes => _notes;

    [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<NoteItem> SelectedNotes => _notes.Where(n => _selected.Contains(n.Id)).ToList();

    public event EventHandler<NoteItem>? NoteActivated;
    public event EventHandler? SelectionChanged;

    /// <summary>Listen setzen; nach <paramref name="select" /> wird nach Möglichkeit wieder selektiert.</summary>
    public void SetNotes(IEnumerable<NoteItem> notes, IEnumerable<string>? select = null)
    {
        _notes = notes.ToList();
        var ids = _notes.Select(n => n.Id).ToHashSet();
        // An explicit select replaces the current selection; otherwise the current one is kept.
        // Either way, Ids absent from the new list are dropped, e.g. selected {a, b} with a new
        // list b, c keeps {b}. ToList materialises the ids before Clear empties the set they may
        // come from.
        var keep = (select ?? _selected.ToList()).Where(ids.Contains).ToList();
        _selected.Clear();
        foreach (var sid in keep)
            _selected.Add(sid);
        // Focus and anchor move to the first selected note in list order, or to -1 when nothing
        // survived. SelectionChanged is raised even if the selection did not change.
        _focus = _notes.FindIndex(n => _selected.Contains(n.Id));
        _anchor = _focus;
        UpdateScrollSize();
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SetCategoryColors(IDictionary<string, Color> colors)
    {
        // The dictionary is copied with a case-insensitive comparer, so DrawTile's category lookup
        // ignores case whatever comparer the caller used.
        _categoryColors = new Dictionary<string, Color>(colors, StringComparer.OrdinalIgnoreCase);
        Invalidate();
    }

    public void SelectNote(string id)
    {
        // An unknown Id leaves the selection untouched and raises no event.
        var i = _notes.FindIndex(n => n.Id == id);
        if (i < 0) return;
        _selected.Clear();
        _selected.Add(id);
        _focus = _anchor = i;
        EnsureVisible(i);
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SelectAll()
    {
        // Focus and anchor stay where they were, so a later Shift+click still ranges from the old
        // anchor.
        _selected.Clear();
        foreach (var n in _notes)
            _selected.Add(n.Id);
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Counts how many tile-plus-gap slots fit after the leading gap. For example, a width of 434
    /// gives (434-14)/210 = 2. Widths below 224 still yield one column.
    /// </summary>
    private int Columns => Math.Max(1, (ClientSize.Width - Gap) / (TileWidth + Gap));

    /// <summary>Kachelrechteck verschoben um die Scrollposition.</summary>
    private Rectangle TileBounds(int index)
    {
        // Positions are in client coordinates. AutoScrollPosition is zero or negative, so it
        // shifts tiles up as the view scrolls. Index 5 with 2 columns is column 1, row 2,
        // unscrolled at x=224, y=378.
        var col = index % Columns;
        var row = index / Columns;
        return new Rectangle(
            Gap + col * (TileWidth + Gap) + AutoScrollPosition.X,
            Gap + row * (TileHeight + Gap) + AutoScrollPosition.Y,
            TileWidth, TileHeight);
    }

    /// <summary>
    /// A linear scan that returns -1 for points in the gaps between tiles or below the last one.
    /// </summary>
    private int HitTest(Point p)
    {
        for (var i = 0; i < _notes.Count; i++)
            if (TileBounds(i).Contains(p))
                return i;
        return -1;
    }

    private void UpdateScrollSize()
    {
        // Ceiling division: 5 notes in 2 columns give 3 rows, which is 3*182+14 = 560 pixels high.
        // The width is 0, so no horizontal scrollbar appears.
        var rows = (_notes.Count + Columns - 1) / Columns;
        AutoScrollMinSize = new Size(0, rows * (TileHeight + Gap) + Gap);
    }

    private void EnsureVisible(int index)
    {
        if (index < 0) return;
        var bounds = TileBounds(index);
        // The getter reports a negative offset while the setter takes a positive one, so scroll is
        // the current distance scrolled. A tile cut off at the top is brought down to sit Gap
        // below the edge, e.g. scroll 100 and Top -40 gives 46. A tile cut off at the bottom ends
        // Gap above the lower edge.
        var scroll = -AutoScrollPosition.Y;
        if (bounds.Top < 0)
            AutoScrollPosition = new Point(0, scroll + bounds.Top - Gap);
        else if (bounds.Bottom > ClientSize.Height)
            AutoScrollPosition = new Point(0, scroll + bounds.Bottom - ClientSize.Height + Gap);
        Invalidate();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // A width change can change Columns, which changes both the row count and every tile
        // position.
        UpdateScrollSize();
        Invalidate();
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        // Tile positions depend on AutoScrollPosition, so the whole view is repainted after
        // scrolling.
        Invalidate();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Invalidate();
    }

    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        // Dropping the cached fonts makes the next TitleFont or SmallFont access rebuild them from
        // the new Font.
        _titleFont?.Dispose();
        _smallFont?.Dispose();
        _titleFont = _smallFont = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _titleFont?.Dispose();
            _smallFont?.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // An empty list shows only a centred hint, and no tiles are drawn.
        if (_notes.Count == 0)
        {
            TextRenderer.DrawText(g, L.T("Keine Notizen in diesem Ordner."), Font,
                new Rectangle(0, 24, ClientSize.Width, 30), Theme.TextMuted, TextFormatFlags.HorizontalCenter);
            return;
        }

        for (var i = 0; i < _notes.Count; i++)
        {
            var bounds = TileBounds(i);
            // Tiles lying wholly above or below the clip rectangle are skipped.
            if (bounds.Bottom < e.ClipRectangle.Top || bounds.Top > e.ClipRectangle.Bottom) continue;
            // The focus ring appears only while the control has focus, which is why OnGotFocus and
            // OnLostFocus repaint.
            DrawTile(g, _notes[i], bounds, _selected.Contains(_notes[i].Id), i == _focus && Focused);
        }
    }

    /// <summary>
    /// Painting order matters: shadow, fill, header, texts, category dots, then border and focus
    /// ring last so they stay on top.
    /// </summary>
    private void DrawTile(Graphics g, NoteItem note, Rectangle r, bool selected, bool focused)
    {
        // Schatten
        using (var shadow = Theme.RoundedRect(new Rectangle(r.X + 2, r.Y + 3, r.Width, r.Height), 6))
        using (var brush = new SolidBrush(Color.FromArgb(28, 0, 0, 0)))
            g.FillPath(brush, shadow);

        using var outline = Theme.RoundedRect(r, 6);
        using (var brush = new SolidBrush(NoteColors.Back(note.Color)))
            g.FillPath(brush, outline);

        // Kopfleiste
        var state = g.Save();
        // Clipping to the rounded outline stops the rectangular header from covering the rounded
        // top corners; Restore removes the clip again.
        g.SetClip(outline);
        using (var brush = new SolidBrush(NoteColors.Header(note.Color)))
            g.FillRectangle(brush, r.X, r.Y, r.Width, HeaderHeight);
        g.Restore(state);

        // Text
        var title = new Rectangle(r.X + 10, r.Y + 5, r.Width - 20, 20);
        TextRenderer.DrawText(g, note.Title, TitleFont, title, Theme.Text,
            TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter |
            TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);

        var body = BodyPreview(note.Text);
        var bodyRect = new Rectangle(r.X + 10, r.Y + HeaderHeight + 6, r.Width - 20,
            r.Height - HeaderHeight - 32);
        TextRenderer.DrawText(g, body, Font, bodyRect, Color.FromArgb(60, 64, 66),
            TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis |
            TextFormatFlags.TextBoxControl | TextFormatFlags.NoPrefix);

        // Fußzeile
        var footer = new Rectangle(r.X + 10, r.Bottom - 22, r.Width - 20, 16);
        TextRenderer.DrawText(g, note.ModifiedUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm"), SmallFont, footer,
            Theme.TextMuted, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);

        // Up to five dots are drawn from 16 pixels inside the right edge, leftwards, 13 pixels
        // apart. A category without a configured colour gets Theme.Accent.
        var cx = r.Right - 16;
        foreach (var c in note.Categories.Take(5))
        {
            using var dot = new SolidBrush(_categoryColors.TryGetValue(c, out var color) ? color : Theme.Accent);
            g.FillEllipse(dot, cx, r.Bottom - 18, 9, 9);
            cx -= 13;
        }

        // Rahmen / Selektion
        if (selected)
        {
            // A selected tile gets the thicker accent outline instead of its colour's normal
            // border.
            using var selectPen = new Pen(Theme.Accent, 2.5f);
            g.DrawPath(selectPen, outline);
        }
        else
        {
            using var borderPen = new Pen(NoteColors.Border(note.Color));
            g.DrawPath(borderPen, outline);
        }

        if (focused)
        {
            // The focus ring is inflated 3 pixels outside the tile, which falls within the
            // 14-pixel Gap.
            using var focusPath = Theme.RoundedRect(Rectangle.Inflate(r, 3, 3), 8);
            using var focusPen = new Pen(Theme.AccentDark) { DashStyle = DashStyle.Dot };
            g.DrawPath(focusPen, focusPath);
        }
    }

    /// <summary>Text ohne die erste Zeile (die steckt schon im Titel), auf die Kachel gekappt.</summary>
    private static string BodyPreview(string text)
    {
        // Null becomes empty and CRLF becomes LF before the first line is dropped. "Title\r\nBody"
        // yields "Body", and a one-line text yields an empty preview.
        var lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
        var rest = string.Join("\n", lines.Skip(1)).Trim();
        return rest.Length <= 600 ? rest : rest.Substring(0, 600);
    }

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        Invalidate();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Taking focus on click lets the arrow keys work afterwards.
        Focus();
        var i = HitTest(e.Location);
        var shift = (ModifierKeys & Keys.Shift) != 0;
        var ctrl = (ModifierKeys & Keys.Control) != 0;

        if (i < 0)
        {
            // Klick ins Leere hebt die Auswahl auf.
            if (!ctrl && e.Button == MouseButtons.Left && _selected.Count > 0)
            {
                _selected.Clear();
                Invalidate();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }

            return;
        }

        var id = _notes[i].Id;
        // Right-clicking a tile that is already selected keeps the whole selection and focus
        // unchanged and raises no event.
        if (e.Button == MouseButtons.Right && _selected.Contains(id)) return; // Kontextmenü für die Mehrfachauswahl
        if (ctrl && e.Button == MouseButtons.Left)
        {
            // Ctrl toggles a single tile and moves the anchor there, so a following Shift+click
            // ranges from it.
            if (!_selected.Remove(id)) _selected.Add(id);
            _anchor = i;
        }
        else if (shift && _anchor >= 0 && e.Button == MouseButtons.Left)
        {
            // Shift replaces the selection with the range from the anchor, which itself stays put.
            SelectRange(_anchor, i);
        }
        else
        {
            // A plain click, or a right-click on an unselected tile, reduces the selection to this
            // tile.
            _selected.Clear();
            _selected.Add(id);
            _anchor = i;
        }

        _focus = i;

        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SelectRange(int from, int to)
    {
        _selected.Clear();
        // The range is inclusive and works in either direction; anchor 4 and target 1 select
        // indexes 1 through 4.
        for (var i = Math.Min(from, to); i <= Math.Max(from, to); i++)
            _selected.Add(_notes[i].Id);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        var i = HitTest(e.Location);
        if (i >= 0 && e.Button == MouseButtons.Left)
            NoteActivated?.Invoke(this, _notes[i]);
    }

    protected override bool IsInputKey(Keys keyData)
    {
        // Claiming these keys stops WinForms from using them for focus navigation, so they reach
        // OnKeyDown.
        switch (keyData & Keys.KeyCode)
        {
            case Keys.Left:
            case Keys.Right:
            case Keys.Up:
            case Keys.Down:
            case Keys.Home:
            case Keys.End:
                return true;
        }

        return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (_notes.Count == 0) return;

        // With no focus yet, movement starts from the first tile.
        var target = _focus < 0 ? 0 : _focus;
        switch (e.KeyCode)
        {
            // Left and Right step through the linear index, so they wrap across row ends. Up and
            // Down jump a whole row of Columns.
            case Keys.Left: target--; break;
            case Keys.Right: target++; break;
            case Keys.Up: target -= Columns; break;
            case Keys.Down: target += Columns; break;
            case Keys.Home: target = 0; break;
            case Keys.End: target = _notes.Count - 1; break;
            // Ctrl+A selects everything and returns before the clamp and focus update.
            case Keys.A when e.Control:
                SelectAll();
                e.Handled = true;
                return;
            default:
                return;
        }

        // A move past either end stops at the first or last tile. For example, 7 notes in 3
        // columns with focus 5 and Down gives 8, clamped to 6.
        target = Math.Clamp(target, 0, _notes.Count - 1);
        // Shift extends from the anchor. Otherwise the target becomes the only selection and the
        // new anchor.
        if (e.Shift && _anchor >= 0)
        {
            SelectRange(_anchor, target);
        }
        else
        {
            _selected.Clear();
            _selected.Add(_notes[target].Id);
            _anchor = target;
        }

        _focus = target;
        // EnsureVisible also repaints, so no separate Invalidate is needed here.
        EnsureVisible(target);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        e.Handled = true;
    }
}
