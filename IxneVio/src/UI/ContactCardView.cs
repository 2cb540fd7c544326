/*
 * Shows contacts as a grid of rounded cards in a vertically scrolling area and keeps a
 * multi-selection made up of item indices. Layout is computed from the width on every use:
 * Columns, CardW and CardRect give content coordinates, and painting and HitTest convert these
 * using AutoScrollPosition. Mouse and keyboard input go through Select, which updates the selected
 * set, the focused card and the Shift-range anchor, scrolls the card into view and raises
 * SelectionChanged. A left press records a drag box; leaving it with the button held raises
 * ItemDrag. A plain click on a card that is already part of a larger selection is held in
 * _pendingSingle until mouse-up, so the group can still be dragged. SetItems resets all index
 * state because old indices do not apply to the new list.
 */
using System.ComponentModel;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
///   Kontakte in Kartenform. Auswahl per Klick (Strg schaltet um, Umschalt wählt
///   einen Bereich), Rechtsklick wählt die Karte aus, Doppelklick oder Enter
///   öffnet den Kontakt, Ziehen löst <see cref="ItemDrag"/> aus.
/// </summary>
public class ContactCardView : ScrollableControl
{
    private const int CardWidth = 264;
    private const int CardHeight = 118;
    private const int Gap = 12;

    /// <summary>
    /// Indices in _selected, _focused, _anchor, _hover and _pendingSingle all refer to positions in
    /// this list; -1 means none.
    /// </summary>
    private IReadOnlyList<ContactItem> _items = [];
    private readonly HashSet<int> _selected = [];
    private int _focused = -1;
    /// <summary>
    /// Fixed end of a Shift range. Select moves it on plain and Ctrl clicks but not on Shift
    /// clicks, so repeated Shift clicks all extend from the same card.
    /// </summary>
    private int _anchor = -1;
    private int _hover = -1;
    /// <summary>
    /// Drag-threshold rectangle around the last left press; empty when no drag can start.
    /// </summary>
    private Rectangle _dragBox = Rectangle.Empty;
    /// <summary>
    /// Card whose single selection is postponed until mouse-up, or -1.
    /// </summary>
    private int _pendingSingle = -1;

    [DefaultValue("Keine Kontakte")]
    public string EmptyText { get; set; } = L.T("Keine Kontakte");

    public ContactCardView()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable
            | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        AutoScroll = true;
        TabStop = true;
    }

    public event EventHandler? SelectionChanged;

    public event EventHandler? ItemActivate;

    public event EventHandler? ItemDrag;

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<ContactItem> Items => _items;

    /// <summary>Farbe je Rubrik — die Kartenkante färbt bis zu drei davon aus.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyDictionary<string, Color>? CategoryColors { get; set; }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<int> SelectedIndices => _selected.OrderBy(i => i).ToList();

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<ContactItem> SelectedItems => [.. SelectedIndices.Select(i => _items[i])];

    public void SetItems(IReadOnlyList<ContactItem> items)
    {
        // The list is stored as given, not copied, and all selection, focus and hover state is
        // cleared.
        _items = items;
        _selected.Clear();
        _focused = _anchor = _hover = -1;
        UpdateScrollSize();
        Invalidate();
    }

    /// <summary>Setzt die Auswahl; die fokussierte Karte wird ins Bild gerollt.</summary>
    public void SetSelection(IEnumerable<int> indices, int focus, bool raise = false)
    {
        _selected.Clear();
        foreach (int i in indices)
            if (i >= 0 && i < _items.Count)
                _selected.Add(i);
        // Focus falls back to the smallest selected index when the requested focus is out of
        // range, and to -1 when nothing is selected. The anchor is moved to the same card.
        _focused = _anchor = focus >= 0 && focus < _items.Count ? focus : _selected.Count > 0 ? _selected.Min() : -1;
        if (_focused >= 0)
            EnsureVisible(_focused);
        Invalidate();
        // No event is raised by default, so callers can sync the selection from outside without
        // causing a feedback loop.
        if (raise)
            SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Counts columns using the nominal 264-pixel width; a 600-pixel client gives (600 - 12) / 276
    /// = 2 columns.
    /// </summary>
    private int Columns => Math.Max(1, (ClientSize.Width - Gap) / (CardWidth + Gap));

    private int CardW
    {
        get
        {
            int columns = Columns;
            // The leftover width is shared among the columns, then clamped to 224–343: at 600
            // pixels, (600 - 36) / 2 = 282.
            int fit = (ClientSize.Width - Gap * (columns + 1)) / columns;
            return Math.Max(224, Math.Min(fit, 343));
        }
    }

    private Rectangle CardRect(int index)
    {
        int columns = Columns;
        int row = index / columns;
        int column = index % columns;
        // Content coordinates without scroll offset: at 600 pixels, index 3 is row 1, column 1, at
        // (306, 142).
        return new Rectangle(Gap + column * (CardW + Gap), Gap + row * (CardHeight + Gap), CardW, CardHeight);
    }

    private void UpdateScrollSize()
    {
        int columns = Columns;
        // Rounds the row count up: 5 items in 2 columns is 3 rows, so the minimum height is 12 + 3
        // × 130 = 402. The width of 0 leaves horizontal scrolling off.
        int rows = (_items.Count + columns - 1) / columns;
        AutoScrollMinSize = new Size(0, rows == 0 ? 0 : Gap + rows * (CardHeight + Gap));
    }

    private int HitTest(Point client)
    {
        // AutoScrollPosition is zero or negative, so subtracting it turns a client point into a
        // content point.
        Point point = new(client.X - AutoScrollPosition.X, client.Y - AutoScrollPosition.Y);
        int columns = Columns;
        int column = (point.X - Gap) / (CardW + Gap);
        int row = (point.Y - Gap) / (CardHeight + Gap);
        // The explicit Gap checks come first because integer division truncates toward zero and
        // would otherwise map the left and top margins to column or row 0.
        if (point.X < Gap || point.Y < Gap || column >= columns)
            return -1;
        int index = row * columns + column;
        // The final CardRect test rejects points in the gaps: at 600 pixels, x = 300 falls in
        // column 0, but card 0 ends at 294, so the result is -1.
        return index < 0 || index >= _items.Count || !CardRect(index).Contains(point) ? -1 : index;
    }

    public void EnsureVisible(int index)
    {
        if (index < 0 || index >= _items.Count)
            return;
        Rectangle rect = CardRect(index);
        // The current scroll offset as a positive number, for comparison with content coordinates.
        int top = -AutoScrollPosition.Y;
        if (rect.Top - Gap < top)
            AutoScrollPosition = new Point(0, Math.Max(0, rect.Top - Gap));
        else if (rect.Bottom + Gap > top + ClientSize.Height)
            AutoScrollPosition = new Point(0, rect.Bottom + Gap - ClientSize.Height);
        Invalidate();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Both column count and card width depend on the width, so the scroll height must be
        // recomputed on every resize.
        UpdateScrollSize();
        Invalidate();
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        // Cards are painted at positions shifted by the scroll offset, so any scroll needs a full
        // repaint.
        Invalidate();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(BackColor);
        if (_items.Count == 0)
        {
            TextRenderer.DrawText(g, EmptyText, Font, new Rectangle(0, 24, ClientSize.Width, 40), Theme.TextMuted,
                TextFormatFlags.HorizontalCenter);
            return;
        }

        int offsetY = AutoScrollPosition.Y;
        int columns = Columns;
        // Only rows that can be visible are drawn: scrolled to 300 with 400 pixels of height, rows
        // 2 through 700 / 130 + 1 = 6.
        int firstRow = Math.Max(0, (-offsetY - Gap) / (CardHeight + Gap));
        int lastRow = (-offsetY + ClientSize.Height) / (CardHeight + Gap) + 1;
        for (int row = firstRow; row <= lastRow; row++)
        for (int column = 0; column < columns; column++)
        {
            int index = row * columns + column;
            if (index >= _items.Count)
                return;
            Rectangle rect = CardRect(index);
            rect.Offset(0, offsetY);
            DrawCard(g, _items[index], rect, _selected.Contains(index), index == _hover,
                index == _focused && Focused);
        }
    }

    private void DrawCard(Graphics g, ContactItem c, Rectangle r, bool selected, bool hover, bool focused)
    {
        // Antialiasing is used only for the rounded outline and is turned off again before the
        // avatar and the text.
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using (var path = Theme.RoundedRect(r, 6))
        {
            using (Brush fill = new SolidBrush(selected ? Theme.Selection : hover ? Theme.Hover : Theme.Surface))
                g.FillPath(fill, path);
            using Pen border = new(selected ? Theme.Accent : Theme.Border, selected ? 1.5f : 1f);
            g.DrawPath(border, path);
        }

        // Rubrikenfarben als Kante aus bis zu drei Farben (die ersten drei Rubriken).
        if (c.Categories.Count > 0)
        {
            Rectangle swatch = new(r.X + 1, r.Y + 8, 4, r.Height - 16);
            // The left edge strip is split evenly among at most three categories: a 118-pixel card
            // gives a 102-pixel strip, so 51 pixels each for two categories or 34 for three.
            int share = swatch.Height / Math.Min(3, c.Categories.Count);
            for (int i = 0; i < Math.Min(3, c.Categories.Count); i++)
            {
                using Brush part = new SolidBrush(ContactVisuals.CategoryColor(CategoryColors, c.Categories[i]));
                g.FillRectangle(part, swatch.X, swatch.Y + i * share, swatch.Width, share);
            }
        }

        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        Rectangle avatar = new(r.X + 14, r.Y + 14, 52, 52);
        ContactVisuals.DrawAvatar(g, avatar, c);

        int x = avatar.Right + Gap;
        int width = r.Right - x - 10;
        int y = r.Y + Gap;
        TextFormatFlags flags = TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis
            | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
        TextRenderer.DrawText(g, c.FileAs, Theme.SubjectFont, new Rectangle(x, y, width, 22),
            Theme.Text, flags);
        y += 24;

        // Group cards show a member count and up to six member names wrapped into about two lines
        // instead of detail lines, and they return early after drawing their own focus rectangle.
        if (c.IsGroup)
        {
            TextRenderer.DrawText(g,
                c.Members.Count == 1 ? L.T("Kontaktgruppe · 1 Mitglied") : L.T("Kontaktgruppe · {0} Mitglieder", c.Members.Count),
                Font, new Rectangle(x, y, width, 18), Theme.TextMuted, flags);
            y += 19;
            string members = string.Join(", ", c.Members.Take(6).Select(m => m.Display));
            TextRenderer.DrawText(g, members, Font, new Rectangle(x, y, width, 36), Theme.TextMuted,
                flags & ~TextFormatFlags.SingleLine | TextFormatFlags.WordBreak);
            if (focused)
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(r, -3, -3));
            return;
        }

        string job = ContactVisuals.JobLine(c);
        List<(string Text, Color Color, AppIcon Icon)> details = [];
        // The line joins the non-blank JobTitle and Company with a middle dot and has no icon.
        if (job.Length > 0 || c.Company.Length > 0)
            details.Add((string.Join(" · ", new[] { c.JobTitle, c.Company }.Where(s => !string.IsNullOrWhiteSpace(s))),
                Theme.TextMuted, AppIcon.None));
        if (c.PrimaryEmail.Length > 0)
            details.Add((c.PrimaryEmail, Theme.AccentDark, AppIcon.Mail));
        string phone = ContactVisuals.MainPhone(c);
        if (phone.Length > 0)
            details.Add((phone, Theme.Text, AppIcon.Phone));
        foreach ((string text, Color color, AppIcon icon) in details.Take(3))
        {
            int textX = x;
            // Icon lines indent their text by 19 pixels so icons and text line up.
            if (icon != AppIcon.None)
            {
                AppIcons.Draw(g, icon, new RectangleF(x, y + 1, 14, 14), Theme.TextMuted);
                textX += 19;
            }

            TextRenderer.DrawText(g, text, Font, new Rectangle(textX, y, r.Right - textX - 10, 18), color, flags);
            y += 20;
        }

        if (focused)
            ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(r, -3, -3));
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Clicking takes keyboard focus so that arrow keys, Enter and Ctrl+A act on this view
        // afterwards.
        Focus();
        int hit = HitTest(e.Location);
        if (e.Button == MouseButtons.Right)
        {
            // Rechtsklick wählt die Karte aus; steht sie schon in einer größeren
            // Auswahl, bleibt diese bestehen.
            if (hit >= 0 && !_selected.Contains(hit))
                Select(hit, ModifierKeys);
            return;
        }
        if (e.Button != MouseButtons.Left)
            return;

        _dragBox = Rectangle.Empty;
        _pendingSingle = -1;
        if (hit >= 0)
        {
            Size drag = SystemInformation.DragSize;
            // DragSize is the system threshold centred on the press point; moving outside it
            // counts as a drag.
            _dragBox = new Rectangle(e.X - drag.Width / 2, e.Y - drag.Height / 2, drag.Width, drag.Height);
            // A plain press on a member of a multi-selection only moves focus and the anchor. The
            // set stays whole for a possible drag and collapses on mouse-up only if no drag
            // started.
            if (ModifierKeys == Keys.None && _selected.Contains(hit) && _selected.Count > 1)
            {
                _pendingSingle = hit;
                _focused = _anchor = hit;
                Invalidate();
                return;
            }
        }

        if (hit < 0)
        {
            // A click on empty space clears the selection unless Ctrl is held, and the event fires
            // only if something was actually deselected.
            if ((ModifierKeys & Keys.Control) == 0 && _selected.Count > 0)
            {
                _selected.Clear();
                Invalidate();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }

            return;
        }

        Select(hit, ModifierKeys);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        // The activate event carries no index; handlers read SelectedItems, which the first click
        // of the double click has already set.
        if (e.Button == MouseButtons.Left && HitTest(e.Location) >= 0)
            ItemActivate?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (e.Button != MouseButtons.Left)
            return;
        _dragBox = Rectangle.Empty;
        // The range check protects against SetItems replacing the list between the press and the
        // release.
        if (_pendingSingle >= 0 && _pendingSingle < _items.Count)
            Select(_pendingSingle, Keys.None);
        _pendingSingle = -1;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // The left button must be down and outside the recorded box. Clearing the box afterwards
        // makes ItemDrag fire at most once per press.
        if ((e.Button & MouseButtons.Left) != 0 && !_dragBox.IsEmpty && !_dragBox.Contains(e.Location))
        {
            _dragBox = Rectangle.Empty;
            // Starting a drag cancels the postponed collapse, so all selected cards stay selected.
            _pendingSingle = -1;
            if (_selected.Count > 0)
                ItemDrag?.Invoke(this, EventArgs.Empty);
            return;
        }

        int hit = HitTest(e.Location);
        if (hit != _hover)
        {
            _hover = hit;
            Invalidate();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_hover >= 0)
        {
            _hover = -1;
            Invalidate();
        }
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

    private void Select(int index, Keys modifiers)
    {
        if ((modifiers & Keys.Shift) != 0 && _anchor >= 0)
        {
            if ((modifiers & Keys.Control) == 0)
                _selected.Clear();
            // With Shift, the span from anchor to index is selected; it replaces the selection
            // unless Ctrl is also held, in which case it is added. Anchor 2 and index 5 give {2,
            // 3, 4, 5}.
            for (int i = Math.Min(_anchor, index); i <= Math.Max(_anchor, index); i++)
                _selected.Add(i);
        }
        else if ((modifiers & Keys.Control) != 0)
        {
            // Ctrl toggles: Remove returns false when the card was not selected, so it is added
            // instead.
            if (!_selected.Remove(index))
                _selected.Add(index);
            _anchor = index;
        }
        else
        {
            _selected.Clear();
            _selected.Add(index);
            _anchor = index;
        }

        _focused = index;
        EnsureVisible(index);
        Invalidate();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override bool IsInputKey(Keys keyData)
    {
        // Marking navigation keys as input keys keeps them from being used for dialog focus
        // navigation, so OnKeyDown receives them.
        switch (keyData & Keys.KeyCode)
        {
            case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
            case Keys.Home: case Keys.End: case Keys.PageUp: case Keys.PageDown:
                return true;
        }

        return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled || _items.Count == 0)
            return;

        int columns = Columns;
        // The page size is the number of whole rows that fit: 400 pixels gives 3 rows, so PageDown
        // in 2 columns moves 6 cards.
        int page = Math.Max(1, ClientSize.Height / (CardHeight + Gap));
        int current = _focused < 0 ? 0 : _focused;
        int target = e.KeyCode switch
        {
            Keys.Left => current - 1,
            Keys.Right => current + 1,
            Keys.Up => current - columns,
            Keys.Down => current + columns,
            Keys.Home => 0,
            Keys.End => _items.Count - 1,
            Keys.PageUp => current - columns * page,
            Keys.PageDown => current + columns * page,
            _ => int.MinValue
        };
        if (e.KeyCode == Keys.A && e.Control)
        {
            // Passing _focused keeps the current focus; when it is -1, SetSelection falls back to
            // the smallest index, 0.
            SetSelection(Enumerable.Range(0, _items.Count), _focused, raise: true);
            e.Handled = true;
            return;
        }

        if (e.KeyCode == Keys.Enter)
        {
            if (_selected.Count > 0)
                ItemActivate?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
            return;
        }

        if (target == int.MinValue)
            return;
        // Clamping makes moves past either end land on the first or last card, for example Down
        // from the last row.
        target = Math.Max(0, Math.Min(_items.Count - 1, target));
        // Only Shift and Ctrl are passed on, so Shift+arrow extends the range from the anchor and
        // Ctrl+arrow toggles the target card.
        Select(target, e.Modifiers & (Keys.Shift | Keys.Control));
        e.Handled = true;
    }
}
