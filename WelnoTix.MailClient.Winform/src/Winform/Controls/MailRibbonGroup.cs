using System.ComponentModel;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// A labelled group of toolbar controls shown inside a ribbon. Large buttons span the full
/// group height and small buttons stack three per column. In the compact layout large
/// buttons shrink to small ones, and in the collapsed layout the group shows a single
/// button whose menu lists the group's buttons. Icons are drawn and tinted via
/// <see cref="MailToolButton.IconColor"/>.
/// </summary>
[ToolboxItem(true)]
public class MailRibbonGroup : Panel
{
    #region Constants

    // Logical layout metrics, scaled by LogicalToDeviceUnits() at layout/paint time so
    // the group adapts to the current DPI instead of being fixed at 1x design pixels.
    private const int CaptionHeightLogical = 18;
    /// <summary>
    /// A column holds at most three small buttons; the third one closes the column.
    /// </summary>
    private const int SmallHeightLogical = 22;
    private const int RowsPerColumn = 3;
    private const int RowSpacingLogical = 2;
    private const int ColumnSpacingLogical = 2;

    /// <summary>
    /// Recomputed on each access so a DPI change takes effect at the next layout. At 150% the
    /// caption takes 27 device pixels.
    /// </summary>
    private int CaptionHeight => LogicalToDeviceUnits(CaptionHeightLogical);
    private int SmallHeight => LogicalToDeviceUnits(SmallHeightLogical);
    private int RowSpacing => LogicalToDeviceUnits(RowSpacingLogical);
    private int ColumnSpacing => LogicalToDeviceUnits(ColumnSpacingLogical);

    #endregion

    #region Fields

    private MailIcon _icon;
    private MailRibbonGroupMode _mode;
    private MailToolButton? _collapsedButton;
    private ContextMenuStrip? _collapsedMenu;

    /// <summary>
    /// Tab value meaning "show this group on every ribbon page".
    /// </summary>
    public const string AllTabs = "*";

    #endregion

    #region Properties

    private string _caption = string.Empty;

    /// <summary>
    /// The group caption, drawn centered below the children.
    /// </summary>
    [DefaultValue("")]
    public string Caption
    {
        get { return _caption; }
        set
        {
            // Null becomes empty so measuring and drawing the caption never see null.
            _caption = value ?? string.Empty;
            if (_collapsedButton is not null)
                _collapsedButton.Text = _caption;
            Invalidate();
            // The group's width depends on the caption, so the parent must place its groups again.
            Parent?.PerformLayout();
        }
    }

    private string _tab = string.Empty;

    /// <summary>
    /// The ribbon tab this group belongs to; <see cref="AllTabs"/> shows it on every tab.
    /// </summary>
    [DefaultValue("")]
    public string Tab
    {
        get { return _tab; }
        set
        {
            _tab = value ?? string.Empty;
            // The parent decides visibility per tab, so a changed tab needs a new parent layout.
            Parent?.PerformLayout();
        }
    }

    /// <summary>
    /// Icon of the collapsed group button. When <see cref="MailIcon.None"/>, the first
    /// child button's icon is used instead.
    /// </summary>
    [DefaultValue(MailIcon.None)]
    public MailIcon Icon
    {
        get { return _icon; }
        set
        {
            _icon = value;
            if (_collapsedButton is not null)
                _collapsedButton.Icon = CollapsedIcon;
        }
    }

    /// <summary>
    /// The layout mode the group arranges its children in.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    internal MailRibbonGroupMode Mode
    {
        get { return _mode; }
        // Setting the mode does not lay out again; the caller must trigger layout.
        set { _mode = value; }
    }

    /// <summary>
    /// The children that define the group's layout - the collapsed fallback button is
    /// excluded.
    /// </summary>
    private IEnumerable<Control> Items
        => Controls.Cast<Control>().Where(c => !ReferenceEquals(c, _collapsedButton));

    /// <summary>
    /// The recognized icon of a collapsed group: the caller's <see cref="Icon"/> when
    /// set, otherwise the first child button's icon.
    /// </summary>
    private MailIcon CollapsedIcon
    {
        get
        {
            if (_icon != MailIcon.None)
                return _icon;

            // With no child buttons this yields MailIcon.None, the enum default.
            return Items.OfType<MailToolButton>()
                .Select(b => b.Icon)
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// Custom image of a collapsed group, used only when no recognized icon applies.
    /// </summary>
    private System.Drawing.Image? CollapsedImage
    {
        get
        {
            // A set Icon always wins, so the image is dropped rather than drawn over it.
            if (_icon != MailIcon.None)
                return null;

            return Items.OfType<MailToolButton>()
                .Select(b => b.Image)
                .FirstOrDefault();
        }
    }

    #endregion

    #region Constructor

    public MailRibbonGroup()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        BackColor = MailTheme.BarBackground;
        Padding = new Padding(4, 3, 5, 0);
    }

    #endregion

    #region Layout

    /// <summary>
    /// Width this group needs in <paramref name="mode"/>, measured without moving its
    /// children.
    /// </summary>
    internal int MeasureWidth(MailRibbonGroupMode mode)
    {
        // Layout is suspended so the trial arrangements run as a pure measurement.
        SuspendLayout();
        try
        {
            int width = Arrange(mode, false);
            // Arranging in the current mode restores the Compact flag and auto-size of each button
            // that the trial in another mode changed.
            Arrange(_mode, false);
            return width;
        }
        finally
        {
            // Passing false keeps resuming from starting a real layout pass mid-measurement.
            ResumeLayout(false);
        }
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        int width = Arrange(_mode, true);
        base.OnLayout(levent);

        // The needed width differs from the current one - let the parent lay out again.
        if (width != Width)
            Parent?.PerformLayout();
    }

    private int Arrange(MailRibbonGroupMode mode, bool apply)
    {
        int top = Padding.Top;
        // Never less than one small row, even when the group is shorter than the caption strip.
        int contentHeight = Math.Max(SmallHeight, Height - top - CaptionHeight);

        if (mode == MailRibbonGroupMode.Collapsed)
            return ArrangeCollapsed(top, contentHeight, apply);

        // Only hidden when applying; a measurement must leave visible state alone.
        if (apply && _collapsedButton is not null)
            _collapsedButton.Visible = false;

        bool compact = mode == MailRibbonGroupMode.Compact;
        int x = Padding.Left;
        int columnWidth = 0;
        int row = 0;

        void FinishColumn()
        {
            // An empty column adds no spacing, so consecutive large buttons are not separated
            // twice.
            if (row == 0)
                return;

            x += columnWidth + ColumnSpacing;
            columnWidth = 0;
            row = 0;
        }

        foreach (Control ctl in Items)
        {
            if (!ctl.Visible)
                continue;

            var button = ctl as MailToolButton;

            // Compact layout shrinks large buttons to small ones.
            if (button is not null)
            {
                button.Compact = compact && button.Large;
                // Size is recomputed after the Compact flag changes, because the width read below
                // depends on it.
                button.AutoSizeToContent();
            }

            bool spanning = button is not null && button.Large && !compact;

            // A large button starts a new column of its own - after small buttons it
            // starts fresh rather than squeezing in beside a lone small button.
            if (spanning)
            {
                FinishColumn();
                if (apply)
                    ctl.SetBounds(x, top, ctl.Width, contentHeight);
                x += ctl.Width + ColumnSpacing;
                continue;
            }

            // Non-button children keep their own height; buttons are forced to the small row
            // height.
            int h = button is not null ? SmallHeight : ctl.Height;
            if (apply)
                ctl.SetBounds(x, top + row * (SmallHeight + RowSpacing), ctl.Width, h);

            columnWidth = Math.Max(columnWidth, ctl.Width);

            if (++row == RowsPerColumn)
                FinishColumn();
        }

        FinishColumn();

        // Never report narrower than the caption.
        int right = Math.Max(x - ColumnSpacing, Padding.Left) + Padding.Right;
        return Math.Max(right, CaptionWidth + Padding.Horizontal);
    }

    /// <summary>
    /// Eight pixels of slack beyond the measured text width.
    /// </summary>
    private int CaptionWidth => TextRenderer.MeasureText(_caption, MailTheme.SmallFont).Width + 8;

    /// <summary>
    /// Collapsed layout: the child controls are parked off-group and a single button
    /// drives a menu rebuilt from them - or, with exactly one visible child that is a
    /// non-split button with a dropdown, opens that child's own menu.
    /// </summary>
    private int ArrangeCollapsed(int top, int contentHeight, bool apply)
    {
        MailToolButton button = EnsureCollapsedButton();
        // A lone dropdown button lends its own menu, so the collapsed button opens it directly
        // instead of a one-item copy.
        ContextMenuStrip? menu = SingleMenu() ?? _collapsedMenu;

        // Assigned only on change, keeping repeated layouts from resetting the button's menu.
        if (!ReferenceEquals(button.DropDownMenu, menu))
            button.DropDownMenu = menu;

        button.AutoSizeToContent();

        if (apply)
        {
            foreach (Control child in Items)
                child.SetBounds(-10000, top, child.Width, child.Height);

            button.Visible = true;
            button.SetBounds(Padding.Left, top, button.Width, contentHeight);
        }

        // Measured even when not applying, so MeasureWidth can predict the collapsed width.
        return Padding.Left + button.Width + Padding.Right;
    }

    /// <summary>
    /// The lone child's own dropdown, when there is exactly one visible child and it is
    /// a non-split button carrying a dropdown menu.
    /// </summary>
    private ContextMenuStrip? SingleMenu()
    {
        var visible = Items.Where(c => c.Visible).ToList();

        return visible.Count == 1 && visible[0] is MailToolButton { SplitButton: false } b
            && b.DropDownMenu is { } menu
            ? menu
            : null;
    }

    private MailToolButton EnsureCollapsedButton()
    {
        if (_collapsedButton is not null)
            return _collapsedButton;

        _collapsedMenu = new ContextMenuStrip();
        _collapsedMenu.Opening += CollapsedMenu_Opening;

        _collapsedButton = new MailToolButton
        {
            Large = true,
            Icon = CollapsedIcon,
            Image = CollapsedImage,
            IconColor = MailTheme.Accent,
            Text = _caption,
            TabStop = false,
            DropDownMenu = _collapsedMenu,
            Visible = false,
        };

        Controls.Add(_collapsedButton);
        return _collapsedButton;
    }

    private void CollapsedMenu_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_collapsedMenu is null)
            return;

        // Release the previous pass's items: detach the buttons' own menus from them and
        // free the copied icons.
        foreach (ToolStripItem item in _collapsedMenu.Items)
        {
            if (item is ToolStripMenuItem sub)
                sub.DropDown = null;

            // Each pass creates new bitmaps through IconImage, so the previous ones are freed
            // here.
            item.Image?.Dispose();
        }

        _collapsedMenu.Items.Clear();

        foreach (MailToolButton button in Items.OfType<MailToolButton>().Where(b => b.Visible))
        {
            var item = new ToolStripMenuItem(button.Text, IconImage(button))
            {
                Checked = button.Checked,
                Enabled = button.Enabled,
            };

            if (button.DropDownMenu is not null)
                item.DropDown = button.DropDownMenu;

            if (button.DropDownMenu is null || button.SplitButton)
                item.Click += (_, _) => button.PerformClick();

            _collapsedMenu.Items.Add(item);
        }

        // An empty menu is not shown at all.
        e.Cancel = _collapsedMenu.Items.Count == 0;
    }

    /// <summary>
    /// 16x16 menu image of a button - a scaled copy of its own image, or otherwise its
    /// icon drawn in its icon color (the theme text color when none is set).
    /// </summary>
    internal static System.Drawing.Image IconImage(MailToolButton button)
    {
        // The caller owns the returned bitmap and must dispose it.
        var image = new System.Drawing.Bitmap(16, 16);

            using var g = System.Drawing.Graphics.FromImage(image);
            if (button.Image is not null)
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(button.Image, new System.Drawing.Rectangle(0, 0, 16, 16));
            }
            else
            {
                System.Drawing.Color color = button.IconColor.IsEmpty
                    ? MailTheme.Text
                    : button.IconColor;

                MailIcons.Draw(g, button.Icon, new System.Drawing.Rectangle(0, 0, 16, 16), color);
            }
            return image;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _collapsedMenu?.Dispose();
        base.Dispose(disposing);
    }

    #endregion

    #region Painting

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        System.Drawing.Graphics g = e.Graphics;

        if (_mode != MailRibbonGroupMode.Collapsed)
        {
            var captionBounds = new System.Drawing.Rectangle(
                0, Height - CaptionHeight, Width - 1, CaptionHeight - 2);

            TextRenderer.DrawText(g, _caption, MailTheme.SmallFont, captionBounds,
                MailTheme.TextMuted, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.EndEllipsis);
        }

        using var border = new System.Drawing.Pen(MailTheme.Border);
        g.DrawLine(border, Width - 1, 6, Width - 1, Height - 6);
    }

    #endregion
}
