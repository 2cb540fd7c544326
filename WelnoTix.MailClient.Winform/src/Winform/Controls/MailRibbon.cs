/*
 * Draws a strip of tab headers across the top of a panel and shows only the child groups that
 * belong to the current tab, laying them out left to right below the strip. Groups with Tab "*"
 * always show, and every group shows when no tabs are set. Tab names come from a
 * semicolon-separated string that is split again on every access. TabHeaders re-measures the
 * headers on each call and is shared by hit-testing, painting and search-box placement, so all
 * three see the same geometry. OnLayout moves off-tab groups out of view, places the search box
 * and the other children, then makes groups compact or collapses them from the right until they
 * fit. FindCommands and ShowCommandSearch search the buttons of all groups and list the matches in
 * a dropdown.
 */
namespace WelnoTix.MailClient.Winform.Controls;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

/// <summary>
/// Ordnet die <see cref="MailRibbonGroup"/>-Kinder nach Reitern an. Die <see cref="TabNames"/>
/// bestimmen die Reiter (semikolon-getrennt) und deren Reihenfolge. Gruppen mit Wert "*" werden bei
/// jeder Registerkarte angezeigt. Reicht der Platz nicht, werden Gruppen kompakt oder eingeklappt
/// dargestellt — siehe <see cref="MailRibbonGroup.Mode"/>.
/// </summary>
[ToolboxItem(true)]
public class MailRibbon : Panel, ILocalizable
{
    /// <summary>
    /// Logical height of the tab strip, scaled by StripHeight; at 150% display scaling 28 becomes
    /// 42 pixels.
    /// </summary>
    private const Int32 TabStripHeight = 28;

    /// <summary>
    /// Added to each side of a header's measured text width, also in logical units.
    /// </summary>
    private const Int32 TabPadding = 12;

    /// <summary>
    /// Null is stored as empty, and empty means no strip is drawn and every group is shown.
    /// </summary>
    private System.String _tabNames = System.String.Empty;

    /// <summary>
    /// May name a tab that is not in the list; CurrentTab then falls back to the first tab.
    /// </summary>
    private System.String _selectedTab = System.String.Empty;

    /// <summary>
    /// A File header is drawn only when this menu is set and its text is non-empty; clicking that
    /// header opens the menu.
    /// </summary>
    private ContextMenuStrip _fileMenu;
    private System.String _fileMenuText = "Datei";

    private Control _searchBox;

    /// <summary>
    /// Header under the mouse: -1 is the File header, 0 and up are tab indexes, -2 means none.
    /// </summary>
    private Int32 _hotTab = -2;

    /// <summary>
    /// Created on first use by ShowCommandSearch, then reused for later searches.
    /// </summary>
    private ContextMenuStrip _searchMenu;

    public MailRibbon()
    {
        // UserPaint with double buffering because OnPaint draws the strip itself; ResizeRedraw
        // repaints the whole control after a resize.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = MailTheme.BarBackground;
        Padding = new Padding(4, 0, 4, 0);
        Height = 96;
    }

    [DefaultValue("")]
    public System.String TabNames
    {
        get
        {
            return _tabNames;
        }
        set
        {
            // Layout is requested because the tab list decides which groups are shown.
            _tabNames = value ?? System.String.Empty;
            PerformLayout();
            Invalidate();
        }
    }

    [DefaultValue("")]
    public System.String SelectedTab
    {
        get
        {
            return _selectedTab;
        }
        set
        {
            value = value ?? System.String.Empty;
            // This check is ordinal and case-sensitive, while group matching ignores case; setting
            // the same value skips layout and the event.
            if (_selectedTab == value)
            {
                return;
            }

            _selectedTab = value;
            PerformLayout();
            Invalidate();
            // Raised after layout and repaint are requested, so handlers already read the new
            // value.
            SelectedTabChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Die Menüschaltfläche des ersten Reiters (klassisches Dateimenü).
    /// </summary>
    [DefaultValue((System.String)null)]
    public ContextMenuStrip FileMenu
    {
        get
        {
            return _fileMenu;
        }
        set
        {
            _fileMenu = value;
            Invalidate();
        }
    }

    [DefaultValue("Datei")]
    public System.String FileMenuText
    {
        get
        {
            return _fileMenuText;
        }
        set
        {
            _fileMenuText = value ?? System.String.Empty;
            Invalidate();
        }
    }

    /// <summary>
    /// Suchfeld rechts der Reiter.
    /// </summary>
    [DefaultValue((System.String)null)]
    public Control SearchBox
    {
        get
        {
            return _searchBox;
        }
        set
        {
            _searchBox = value;
            // Layout positions the box and decides whether it is visible.
            PerformLayout();
        }
    }

    public event System.EventHandler SelectedTabChanged;

    public void Localize(System.Func<System.String, System.String> translate)
    {
        System.String Remap(System.String tab)
        {
            // Tab name "Einfügen" goes to L.TC with "Registerkarte" instead of translate; the same
            // Remap is applied to the tab list, the selected tab and the group tabs, so they still
            // match each other after translation.
            return tab == "Einfügen" ? L.TC("Registerkarte", "Einfügen") : translate(tab);
        }

        // Fields are written directly instead of through the setters, so SelectedTabChanged does
        // not fire; rebuilding from Tabs also drops empty entries and trims spaces.
        _tabNames = System.String.Join(";", this.Tabs.Select(Remap));
        _selectedTab = Remap(_selectedTab);
        _fileMenuText = translate(_fileMenuText);

        foreach (MailRibbonGroup group in this.Controls.OfType<MailRibbonGroup>())
        {
            group.Caption = translate(group.Caption);
            // An empty Tab (first tab) and "*" (all tabs) are left as they are so they keep their
            // special meaning.
            if (group.Tab.Length > 0 && group.Tab != "*")
            {
                group.Tab = Remap(group.Tab);
            }
        }

        PerformLayout();
        Invalidate();
    }

    private Int32 StripHeight
    {
        get
        {
            return this.LogicalToDeviceUnits(TabStripHeight);
        }
    }

    private Int32 StripPadding
    {
        get
        {
            return this.LogicalToDeviceUnits(TabPadding);
        }
    }

    private Boolean HasTabs
    {
        get
        {
            return _tabNames.Length > 0;
        }
    }

    private System.String[] Tabs
    {
        get
        {
            // Example: "Mail; ;Kalender" gives ["Mail", "Kalender"].
            return _tabNames.Split(';', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        }
    }

    private System.String CurrentTab
    {
        get
        {
            System.String[] tabs = this.Tabs;
            // Contains compares exactly; if _selectedTab is "mail" and the list holds "Mail", the
            // first tab is used. With an empty list the result is empty.
            return tabs.Contains(_selectedTab) ? _selectedTab : (tabs.FirstOrDefault() ?? System.String.Empty);
        }
    }

    private Boolean OnCurrentTab(MailRibbonGroup group)
    {
        if (!this.HasTabs || group.Tab == "*")
        {
            return true;
        }

        // A group with a null or empty Tab belongs to the first tab.
        System.String tab = !System.String.IsNullOrEmpty(group.Tab) ? group.Tab : (this.Tabs.FirstOrDefault() ?? System.String.Empty);
        return System.String.Equals(tab, this.CurrentTab, System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lays headers out left to right, starting 2 px inside the left padding, with the File header
    /// first at index -1. Each width is the text width plus twice StripPadding; a 40 px text at
    /// 100% gives 40 + 24 = 64, and the next header starts 64 px further right. Returns an empty
    /// list when there are no tabs, even if FileMenu is set.
    /// </summary>
    private System.Collections.Generic.List<(Int32 Index, System.String Text, Rectangle Bounds)> TabHeaders()
    {
        System.Collections.Generic.List<(Int32, System.String, Rectangle)> headers = new();
        if (!this.HasTabs)
        {
            return headers;
        }

        Int32 tabX = this.Padding.Left + 2;
        if (_fileMenu != null && _fileMenuText.Length > 0)
        {
            Int32 width = System.Windows.Forms.TextRenderer.MeasureText(_fileMenuText, MailTheme.UiFont).Width + 2 * this.StripPadding;
            headers.Add((-1, _fileMenuText, new Rectangle(tabX, 0, width, this.StripHeight)));
            tabX += width;
        }

        System.String[] tabs = this.Tabs;
        for (Int32 i = 0; i < tabs.Length; i++)
        {
            Int32 width = System.Windows.Forms.TextRenderer.MeasureText(tabs[i], MailTheme.UiFont).Width + 2 * this.StripPadding;
            headers.Add((i, tabs[i], new Rectangle(tabX, 0, width, this.StripHeight)));
            tabX += width;
        }

        return headers;
    }

    protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // Index of the first header containing the mouse, or -2 when none does.
        Int32 hot = this.TabHeaders().Where(t => t.Bounds.Contains(e.Location)).Select(t => t.Index).DefaultIfEmpty(-2).First();
        if (hot != _hotTab)
        {
            _hotTab = hot;
            this.Cursor = hot == -2 ? Cursors.Default : Cursors.Hand;
            // Only the strip is invalidated, because hovering changes nothing else.
            this.Invalidate(new Rectangle(0, 0, this.Width, this.StripHeight));
        }
    }

    protected override void OnMouseLeave(System.EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_hotTab != -2)
        {
            _hotTab = -2;
            this.Invalidate(new Rectangle(0, 0, this.Width, this.StripHeight));
        }
    }

    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != System.Windows.Forms.MouseButtons.Left)
        {
            return;
        }

        foreach ((Int32 index, System.String text, Rectangle bounds) in this.TabHeaders())
        {
            if (!bounds.Contains(e.Location))
            {
                continue;
            }

            // Index -1 opens the File menu at the header's bottom-left corner; any other index
            // selects that tab by its text.
            if (index == -1)
            {
                _fileMenu?.Show(this, new Point(bounds.Left, bounds.Bottom));
            }
            else
            {
                this.SelectedTab = text;
            }

            // Headers do not overlap, so the first hit ends the search.
            return;
        }
    }

    protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        // The wheel switches tabs only while the mouse is over the strip.
        if (!this.HasTabs || e.Y > this.StripHeight)
        {
            return;
        }

        System.String[] tabs = this.Tabs;
        Int32 current = System.Array.IndexOf(tabs, this.CurrentTab);
        // A negative delta (wheel down) moves to the next tab and a positive one to the previous
        // tab, without wrapping: with [A, B, C] and B current, wheel down gives C, and wheel down
        // on C does nothing.
        Int32 next = current + (e.Delta < 0 ? 1 : -1);
        if (next >= 0 && next < tabs.Length)
        {
            this.SelectedTab = tabs[next];
        }
    }

    /// <summary>
    /// Schaltflächen im ganzen Band, deren Text, Tooltip oder Gruppenname den Suchtext enthält
    /// (ohne Groß-/Kleinschreibung); gleiche Beschriftungen zählen nur einmal.
    /// </summary>
    public System.Collections.Generic.List<MailToolButton> FindCommands(System.String query, ToolTip toolTips = null)
    {
        // Searches every group, not just the current tab; hidden buttons and buttons with neither
        // text nor tooltip are skipped.
        System.Collections.Generic.List<MailToolButton> found = new();
        query = (query ?? System.String.Empty).Trim();
        if (query.Length == 0)
        {
            return found;
        }

        System.Collections.Generic.HashSet<System.String> seen = new(System.StringComparer.CurrentCultureIgnoreCase);
        foreach (MailRibbonGroup group in this.Controls.OfType<MailRibbonGroup>())
        {
            foreach (MailToolButton button in group.Controls.OfType<MailToolButton>())
            {
                if (!button.Visible)
                {
                    continue;
                }

                System.String caption = button.Text ?? System.String.Empty;
                System.String tip = toolTips?.GetToolTip(button) ?? System.String.Empty;
                if (caption.Length == 0 && tip.Length == 0)
                {
                    continue;
                }

                // A match on the group caption returns every visible button of that group.
                Boolean match = caption.Contains(query, System.StringComparison.CurrentCultureIgnoreCase)
                    || tip.Contains(query, System.StringComparison.CurrentCultureIgnoreCase)
                    || group.Caption.Contains(query, System.StringComparison.CurrentCultureIgnoreCase);
                // The dedup key is the caption, or the tooltip when there is no caption, compared
                // case-insensitively; a second button with the same caption is dropped even in
                // another group, so the first in control order wins.
                if (match && seen.Add(caption.Length > 0 ? caption : tip))
                {
                    found.Add(button);
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Treffer als Dropdown unter dem Suchfeld.
    /// </summary>
    /// <returns>Ob Befehle gefunden wurden.</returns>
    public Boolean ShowCommandSearch(Control anchor, System.String query, ToolTip toolTips = null)
    {
        System.Collections.Generic.List<MailToolButton> results = this.FindCommands(query, toolTips);
        _searchMenu ??= new ContextMenuStrip { ShowImageMargin = true };
        // Items from the previous search are released before Clear: each item's dropdown is
        // detached and its image disposed.
        foreach (System.Windows.Forms.ToolStripItem old in _searchMenu.Items)
        {
            if (old is System.Windows.Forms.ToolStripMenuItem menu)
            {
                menu.DropDown = null; // das Dropdown gehört der Schaltfläche
            }

            old.Image?.Dispose();
        }

        _searchMenu.Items.Clear();
        if (results.Count == 0)
        {
            // A disabled placeholder item is added, and the menu is still shown.
            _searchMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(WelnoTix.Localization.L.T("Kein Befehl zu „{0}“ gefunden", query.Trim())) { Enabled = false });
        }

        // At most 15 items are listed; the return value still reflects the full result count.
        foreach (MailToolButton button in results.Take(15))
        {
            // Text, sonst Tooltip
            System.String caption = button.Text is { Length: > 0 } text ? text : toolTips?.GetToolTip(button) ?? System.String.Empty;
            MailRibbonGroup group = button.Parent as MailRibbonGroup;
            System.Windows.Forms.ToolStripMenuItem item = new(caption, MailRibbonGroup.IconImage(button))
            {
                Enabled = button.Enabled,
                Checked = button.Checked,
                ShortcutKeyDisplayString = group?.Tab is { Length: > 0 } tab && tab != "*" ? tab : group?.Caption,
            };
            if (button.DropDownMenu != null)
            {
                item.DropDown = button.DropDownMenu;
            }

            // A button with a dropdown only opens it, unless it is a split button, which also runs
            // its main click.
            if (button.DropDownMenu == null || button.SplitButton)
            {
                item.Click += (_, _) => button.PerformClick();
            }

            _searchMenu.Items.Add(item);
        }

        // Opens just below the anchor's bottom-left corner.
        _searchMenu.Show(anchor, new Point(0, anchor.Height));
        return results.Count > 0;
    }

    protected override void Dispose(Boolean disposing)
    {
        if (disposing)
        {
            // Only the menu this class creates itself is disposed here; FileMenu and SearchBox are
            // supplied from outside.
            _searchMenu?.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Layout neu berechnen, sobald das Band sichtbar wird.
    /// </summary>
    protected override void OnVisibleChanged(System.EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (this.Visible)
        {
            this.PerformLayout();
        }
    }

    protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
    {
        // Only visible groups take part; groups is the subset for the current tab, kept in control
        // order.
        List<MailRibbonGroup> all = this.Controls.OfType<MailRibbonGroup>().Where(g => g.Visible).ToList();
        List<MailRibbonGroup> groups = all.Where(this.OnCurrentTab).ToList(); // nur Reiter + Immer

        // The bottom pixel row is kept free for the border that OnPaint draws.
        Int32 clientHeight = System.Math.Max(0, this.Height - 1);
        Int32 stripHeight = this.HasTabs ? this.StripHeight : 0;
        foreach (MailRibbonGroup group in all.Where(g => !groups.Contains(g)))
        {
            group.SetBounds(-20000, stripHeight, group.Width, group.Height); // aus dem sichtbaren Bereich schieben
        }

        if (_searchBox != null)
        {
            // Suchfeld rechts neben den Reitern
            List<(Int32 Index, System.String Text, Rectangle Bounds)> headers = this.TabHeaders();
            // The box starts 24 px right of the last header, or at the left padding when there are
            // no headers.
            Int32 gap = headers.Count > 0 ? headers[headers.Count - 1].Bounds.Right + 24 : this.Padding.Left;
            const Int32 boxMin = 120;
            const Int32 boxMax = 260;
            // Width is clamped to 120–260; with Width 800, gap 300 and right padding 4, the space
            // is 800 − 300 − 4 − 8 = 488, so 260 is used.
            Int32 boxWidth = System.Math.Max(boxMin, System.Math.Min(boxMax, this.Width - gap - this.Padding.Right - 8));
            _searchBox.Visible = this.HasTabs && gap + boxMin < this.Width;
            // Centred vertically in the strip; the box is hidden when there are no tabs or when
            // even 120 px does not fit.
            _searchBox.SetBounds(gap, (stripHeight - _searchBox.Height) / 2, boxWidth, _searchBox.Height);
        }

        // Übrige Steuerelemente rechtsbündig an den unteren Rand
        Int32 right = this.Width - this.Padding.Right;
        // Other children are stacked right to left from the right padding with 2 px gaps, 3 px
        // above the bottom; the space they take is removed from the groups.
        foreach (Control child in this.Controls.OfType<Control>().Where(c => c is not MailRibbonGroup && c != _searchBox && c.Visible))
        {
            if (child is MailToolButton button)
            {
                // Buttons are sized to their content before their width is read.
                button.AutoSizeToContent();
            }

            right -= child.Width;
            child.SetBounds(right, (clientHeight - child.Height) - 3, child.Width, child.Height);
            right -= 2;
        }

        // Verfügbare Breite für die Gruppen
        Int32 groupWidth = right - this.Padding.Left;
        // Every group starts in Normal mode at its normal width.
        MailRibbonGroupMode[] modes = groups.Select(_ => MailRibbonGroupMode.Normal).ToArray();
        Int32[] widths = groups.Select(g => g.MeasureWidth(MailRibbonGroupMode.Normal)).ToArray();
        Int32 total = widths.Sum();
        Boolean interactive = !this.DesignMode;

        // Only ever narrows a group, and lowers total by the difference: narrowing a 200 px group
        // to 120 px lowers total by 80.
        void narrow(Int32 index, MailRibbonGroupMode mode, Int32 width)
        {
            if (width >= widths[index])
            {
                return;
            }

            total -= widths[index] - width;
            widths[index] = width;
            modes[index] = mode;
        }

        // (a) von rechts her Gruppen kompakt darstellen, sonst (nur zur Laufzeit) einklappen
        for (Int32 i = groups.Count - 1; i >= 0 && total > groupWidth; i--)
        {
            if (groups[i].Tab == "*")
            {
                continue; // auf allen Reitern sichtbar
            }

            Int32 compact = groups[i].MeasureWidth(MailRibbonGroupMode.Compact);
            // If compact is not narrower, the group is collapsed instead, but only outside the
            // designer, so design-time layouts may overflow.
            if (compact < widths[i])
            {
                narrow(i, MailRibbonGroupMode.Compact, compact);
            }
            else if (interactive)
            {
                narrow(i, MailRibbonGroupMode.Collapsed, groups[i].MeasureWidth(MailRibbonGroupMode.Collapsed));
            }
        }

        // (b) noch immer zu breit: von rechts her die übrigen Gruppen einklappen (nur zur Laufzeit)
        for (Int32 i = groups.Count - 1; i >= 0 && total > groupWidth && interactive; i--)
        {
            if (modes[i] != MailRibbonGroupMode.Collapsed && groups[i].Tab != "*")
            {
                narrow(i, MailRibbonGroupMode.Collapsed, groups[i].MeasureWidth(MailRibbonGroupMode.Collapsed));
            }
        }

        Int32 left = this.Padding.Left;
        for (Int32 i = 0; i < groups.Count; i++)
        {
            // Modes are assigned on every layout, so groups go back to Normal when space returns.
            groups[i].Mode = modes[i];
            // Height is the client height minus the vertical padding and the strip.
            groups[i].SetBounds(left, this.Padding.Top + stripHeight, widths[i], clientHeight - this.Padding.Vertical - stripHeight);
            groups[i].PerformLayout();
            // Groups are placed without gaps; if they are still too wide, the last ones run past
            // the available width.
            left += widths[i];
        }

        base.OnLayout(levent);
    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
        base.OnPaint(e);
        using Pen border = new(MailTheme.Border);
        // Bottom border on the row that OnLayout keeps free.
        e.Graphics.DrawLine(border, 0, this.Height - 1, this.Width, this.Height - 1);

        // Without tabs only the border is drawn.
        if (!this.HasTabs)
        {
            return;
        }

        // Reiterleiste
        using (SolidBrush strip = new(MailTheme.Surface))
        {
            e.Graphics.FillRectangle(strip, 0, 0, this.Width, this.StripHeight);
        }

        e.Graphics.DrawLine(border, 0, this.StripHeight - 1, this.Width, this.StripHeight - 1);
        System.String current = this.CurrentTab;
        foreach ((Int32 index, System.String text, Rectangle bounds) in this.TabHeaders())
        {
            // The File header is never shown as selected; tab matching ignores case, like
            // OnCurrentTab.
            Boolean selected = index >= 0 && System.String.Equals(text, current, System.StringComparison.OrdinalIgnoreCase);
            Boolean hot = index == _hotTab;
            Rectangle area = bounds;
            if (hot && !selected)
            {
                // Hover-Hintergrund
                using SolidBrush hover = new(MailTheme.BarBackground);
                e.Graphics.FillRectangle(hover, area.X, area.Y + 2, area.Width, area.Height - 3);
            }

            System.Drawing.Font font = selected ? MailTheme.LabelFont : MailTheme.UiFont;
            // The File header always uses the accent colour, the selected tab normal text, and the
            // others muted text.
            System.Drawing.Color color = index == -1 ? MailTheme.Accent : selected ? MailTheme.Text : MailTheme.TextMuted;
            System.Windows.Forms.TextRenderer.DrawText(e.Graphics, text, font, area, color, System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.NoPrefix);
            if (selected)
            {
                using SolidBrush accent = new(MailTheme.Accent);
                // The underline spans the text area but is at least 16 px wide, centred, 3 px high
                // and 4 px above the bottom; a 64 px header at 100% scaling gets 64 − 24 = 40 px
                // starting 12 px in.
                Int32 underline = System.Math.Max(16, area.Width - 2 * this.StripPadding);
                e.Graphics.FillRectangle(accent, area.X + (area.Width - underline) / 2, area.Bottom - 4, underline, 3);
            }
        }
    }
}
