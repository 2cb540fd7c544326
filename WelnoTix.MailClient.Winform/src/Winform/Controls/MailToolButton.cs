using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// A flat, owner-drawn toolbar button with rounded hover and pressed states, an optional toggle state,
/// an accent fill, a large two-line layout, and an optional dropdown arrow that opens a menu of further actions.
/// </summary>
[ToolboxItem(true)]
public class MailToolButton : Control
{
    private bool _hover;
    private bool _pressed;
    private bool _suppressClick;
    private bool _checked;
    private bool _accent;
    private MailIcon _icon;
    private Image? _image;
    private ContextMenuStrip? _dropDownMenu;
    private bool _splitButton;
    private bool _menuOpen;
    private bool _alignRight;
    private bool _large;
    private bool _compact;

    /// <summary>
    /// Large-layout metrics are kept in 96-DPI units and scaled on each read, so a DPI change needs
    /// no recomputed fields.
    /// </summary>
    private const int LargeIconSizeLogical = 32;
    private const int LargeIconTopLogical = 4;
    private const int LargeArrowWidthLogical = 12;
    /// <summary>Convert a logically designed 96-DPI size to the control's current device DPI. The custom-drawn
    /// parts must scale like the native GDI text, ToolStrip padding and images around them.</summary>
    private int S(int logical) => LogicalToDeviceUnits(logical);
    private int LargeIconSize => S(LargeIconSizeLogical);
    private int LargeIconTop => S(LargeIconTopLogical);
    private int LargeArrowWidth => S(LargeArrowWidthLogical);
    private int Pad => S(HorizontalPadding);

    private Color _iconColor = Color.Empty;

    /// <summary>The logical space left and right of the content.</summary>
    [DefaultValue(9)]
    public int HorizontalPadding { get; set; } = 9;

    public MailToolButton()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                 | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                 | ControlStyles.SupportsTransparentBackColor, true);
        Font = MailTheme.UiFont;
        ForeColor = MailTheme.Text;
        BackColor = Color.Transparent;
        Height = 30;
        // Icon-only width. A label still widens the button to fit (AutoSizeToContent).
        Width = 30;
        Cursor = Cursors.Default;
        TabStop = true;
    }

    /// <summary>The action's vector icon. None together with no <see cref="Image"/> draws a text-only button.</summary>
    [DefaultValue(MailIcon.None)]
    public MailIcon Icon
    {
        get => _icon;
        set { _icon = value; AutoSizeToContent(); Invalidate(); }
    }

    /// <summary>An optional bitmap icon that wins over <see cref="Icon"/>. It is drawn with high
    /// interpolation, and a disabled control uses the same disabled-image rendering as a ToolStripButton.</summary>
    [DefaultValue(null)]
    public Image? Image
    {
        get => _image;
        set { _image = value; AutoSizeToContent(); Invalidate(); }
    }

    private bool HasIcon => _icon != MailIcon.None || _image != null;

    /// <summary>Accent fill with white content - the one primary action of the group.</summary>
    [DefaultValue(false)]
    public bool Accent
    {
        get => _accent;
        set { _accent = value; Invalidate(); }
    }

    /// <summary>A toggle button: when true it stays in its pressed look.</summary>
    [DefaultValue(false)]
    public bool Checked
    {
        get => _checked;
        set
        {
            if (_checked == value) return;
            _checked = value;
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The menu behind the arrow.</summary>
    [DefaultValue(null)]
    public ContextMenuStrip? DropDownMenu
    {
        get => _dropDownMenu;
        set { _dropDownMenu = value; AutoSizeToContent(); Invalidate(); }
    }

    /// <summary>Split-button mode: the action itself stays directly clickable and only the arrow
    /// part opens the menu.</summary>
    [DefaultValue(false)]
    public bool SplitButton
    {
        get => _splitButton;
        set { _splitButton = value; Invalidate(); }
    }

    /// <summary>Pin this button to the right edge of the toolbar. Setting it asks the parent to lay out again.</summary>
    [DefaultValue(false)]
    public bool AlignRight
    {
        get => _alignRight;
        set { _alignRight = value; Parent?.PerformLayout(); }
    }

    /// <summary>A prominent two-line action button: the icon paints above the label.</summary>
    [DefaultValue(false)]
    public bool Large
    {
        get => _large;
        set { _large = value; AutoSizeToContent(); Invalidate(); Parent?.PerformLayout(); }
    }

    /// <summary>The glyph color in its normal state. Empty uses the text color; accent and disabled
    /// buttons always use the text color.</summary>
    [DefaultValue(typeof(Color), "")]
    public Color IconColor
    {
        get => _iconColor;
        set { _iconColor = value; Invalidate(); }
    }

    /// <summary>Collapse a <see cref="Large"/> toolbar button to its compact single-row layout.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    internal bool Compact
    {
        get => _compact;
        set
        {
            if (_compact == value) return;
            _compact = value;
            AutoSizeToContent();
            Invalidate();
        }
    }

    private bool LargeLayout => _large && !_compact;

    /// <summary>
    /// The caption starts 3 logical pixels below the icon; the split-button hit test and divider
    /// both key off this line minus 2.
    /// </summary>
    private int LargeTextTop => LargeIconTop + LargeIconSize + S(3);

    /// <summary>Raised when <see cref="Checked"/> flips.</summary>
    public event EventHandler? CheckedChanged;

    /// <summary>
    /// Zero when there is no menu, so width and layout formulas stay valid without a branch.
    /// </summary>
    private int ArrowWidth => _dropDownMenu == null ? 0 : S(14);

    /// <summary>The large variant's caption rows. An explicit newline splits the text; otherwise a wide
    /// text with spaces is wrapped once at the space nearest its middle.</summary>
    private string[] LargeLines()
    {
        string text = Text ?? string.Empty;
        if (text.Contains('\n'))
            return text.Replace("\r", string.Empty).Split('\n');
        // One word, or a text no wider than 64 logical pixels, stays on one line; a space is then
        // known to exist for the split below.
        if (!text.Contains(' ') || TextRenderer.MeasureText(text, Font).Width <= S(64))
            return new[] { text };
        // At most one wrap point is ever drawn; keep it close to the text's middle.
        int middle = text.Length / 2;
        int space = -1;
        // Ties keep the earlier space, because only a strictly closer distance replaces it.
        // Example: "Reply to all" has middle 6 and spaces at 5 and 8, so it splits after "Reply".
        for (int i = 0; i < text.Length; i++)
            if (text[i] == ' ' && (space < 0 || Math.Abs(i - middle) < Math.Abs(space - middle)))
                space = i;
        return new[] { text[..space], text[(space + 1)..] };
    }

    /// <summary>Fit the width to icon, text and the arrow. A text-only button follows its label.</summary>
    public void AutoSizeToContent()
    {
        // Property setters can run after disposal, and measuring text then would touch a dead
        // control.
        if (IsDisposed) return;
        if (LargeLayout)
        {
            string[] lines = LargeLines();
            int textWidth = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                int row = TextRenderer.MeasureText(lines[i], Font).Width;
                // Only the last caption row carries the dropdown arrow, so only that row gets the
                // extra width.
                if (i == lines.Length - 1 && _dropDownMenu != null) row += LargeArrowWidth;
                textWidth = Math.Max(textWidth, row);
            }
            // Side padding is capped at 6 logical pixels in the large layout, so the default 9
            // gives 2 x 6, not 2 x 9.
            Width = Math.Max(LargeIconSize, textWidth) + 2 * Math.Min(Pad, S(6));
            return;
        }
        // Example at 96 DPI with icon, menu and a 40 px label: 18 + 14 + 18 + 40 + 5 = 95.
        int width = Pad * 2 + ArrowWidth;
        if (HasIcon) width += S(18);
        if (!string.IsNullOrEmpty(Text))
        {
            var textSize = TextRenderer.MeasureText(Text, Font);
            width += textSize.Width + (HasIcon ? S(5) : 0);
        }
        // Never narrower than an icon-only square of 30 logical pixels.
        Width = Math.Max(width, S(30));
    }

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        AutoSizeToContent();
        Invalidate();
    }

    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        AutoSizeToContent();
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        _hover = true;
        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _hover = false;
        _pressed = false;
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);

        // Resolve menu access on mouse-down itself. A ToolStripDropDown is Topmost over the owner, so
        // click-up can target the menu while the control underneath still receives the click-up.
        _suppressClick = e.Button == MouseButtons.Left && OpensMenuAt(e.Location);

        if (e.Button != MouseButtons.Left) return;
        _pressed = true;
        if (TabStop) Focus();
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        // Capture the press before clearing it, because the click decision below depends on a
        // press that started on this control.
        bool press = _pressed;
        _pressed = false;
        // Clear the suppression here; OnClick runs later in the same mouse-up processing, so the
        // decision made on mouse-down still applies.
        _suppressClick = false;
        Invalidate();
        // A release outside the bounds or without a matching left press falls through to the base
        // handler, which raises no click.
        if (e.Button != MouseButtons.Left || !press || !ClientRectangle.Contains(e.Location))
        {
            base.OnMouseUp(e);
            return;
        }
        // Returning without calling the base handler keeps a menu-opening release from also
        // raising Click.
        if (OpensMenuAt(e.Location))
        {
            ShowDropDown();
            return;
        }
        base.OnMouseUp(e);
    }

    private bool OpensMenuAt(Point location)
    {
        if (_dropDownMenu == null) return false;
        // In the large layout the arrow zone is the caption band below the icon; otherwise it is
        // the right strip, starting half a pad before the arrow.
        bool onArrow = LargeLayout
            ? location.Y >= LargeTextTop - S(2)
            : location.X >= Width - ArrowWidth - Pad / 2;
        // Without split mode the whole surface opens the menu; the non-short-circuit | has the
        // same result here as ||.
        return !_splitButton | onArrow;
    }

    /// <summary>Keyboard activation with Space and Enter is handled explicitly.</summary>
    protected override bool IsInputKey(Keys keyData) =>
        keyData is Keys.Space or Keys.Enter || base.IsInputKey(keyData);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode is not (Keys.Space or Keys.Enter)) return;
        e.Handled = true;
        // Keyboard activation follows the same rule as the mouse, except that in split mode the
        // keyboard always runs the action.
        if (_dropDownMenu != null && !_splitButton) ShowDropDown(); else OnClick(EventArgs.Empty);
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

    protected override void OnClick(EventArgs e)
    {
        // Set on mouse-down when that press opens the menu, so the same gesture does not also run
        // the action.
        if (_suppressClick) return;
        base.OnClick(e);
    }

    /// <summary>Raise <see cref="Control.Click"/> directly, for callers that drive the button as a menu item.</summary>
    public void PerformClick()
    {
        // A disabled button raises no Click even when driven from code.
        if (Enabled) OnClick(EventArgs.Empty);
    }

    /// <summary>Open the dropdown below the control.</summary>
    public void ShowDropDown()
    {
        if (_dropDownMenu == null) return;
        // The theme is applied on every open so a menu changed after assignment still matches the
        // toolbar.
        MailTheme.Apply(_dropDownMenu);
        _menuOpen = true;
        Invalidate();
        // Unhook first so repeated opens do not stack handlers.
        _dropDownMenu.Closed -= DropDownClosed;
        _dropDownMenu.Closed += DropDownClosed;
        // Opens with its top-left corner at the control's bottom-left edge.
        _dropDownMenu.Show(this, new Point(0, Height));
    }

    private void DropDownClosed(object? sender, ToolStripDropDownClosedEventArgs e)
    {
        _menuOpen = false;
        // The closing click may never reach this control's mouse-up, so the pressed look is reset
        // here too.
        _pressed = false;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        // One pixel less than the size keeps the rounded outline inside the client area.
        var rounded = new Rectangle(0, 0, Width - 1, Height - 1);
        Color fore = ForeColor;

        if (_accent)
        {
            var fill = _pressed || _menuOpen ? MailTheme.AccentPressed
                       : _hover ? MailTheme.AccentHover : MailTheme.Accent;
            MailTheme.FillRounded(g, rounded, 4, fill);
            fore = Color.White;
        }
        else
        {
            // Menu-open and checked share the pressed look, so an open menu keeps the button
            // visually down.
            if (_pressed || _menuOpen || _checked)
                MailTheme.FillRounded(g, rounded, 4, MailTheme.Pressed, MailTheme.Border);
            else if (_hover)
                MailTheme.FillRounded(g, rounded, 4, MailTheme.Hover);
            if (!Enabled) fore = MailTheme.TextMuted;
        }
        // Disabled must stay legible on the accent fill too.
        if (!Enabled && _accent) fore = Color.FromArgb(230, 230, 230);

        // A custom glyph color applies only to enabled, non-accent buttons.
        Color iconColor = _accent || !Enabled || _iconColor.IsEmpty ? fore : _iconColor;

        if (LargeLayout)
        {
            PaintLarge(g, fore, iconColor);
            return;
        }

        int x = Pad;
        int contentWidth = Width - Pad * 2 - ArrowWidth;
        if (HasIcon)
        {
            int iconSize = S(16);
            var iconRect = new Rectangle(x, (Height - iconSize) / 2, iconSize, iconSize);
            DrawIcon(g, iconRect, iconColor);
            // The text gap is added only when a label follows the icon.
            x += S(18) + (string.IsNullOrEmpty(Text) ? 0 : S(5));
            contentWidth -= S(18);
        }
        if (!string.IsNullOrEmpty(Text))
        {
            var textRect = new Rectangle(x, 0, Math.Max(0, contentWidth), Height);
            TextRenderer.DrawText(g, Text, Font, textRect, fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
        if (_dropDownMenu != null)
        {
            // The arrow glyph is 12 logical pixels inside a 14-pixel slot.
            int arrowSize = S(LargeArrowWidthLogical);
            var arrow = new Rectangle(Width - ArrowWidth - Pad / 2, (Height - arrowSize) / 2, arrowSize, arrowSize);
            MailIcons.Draw(g, MailIcon.ChevronDown, arrow, fore);
        }

        // The focus ring is skipped on the accent fill here; the large layout draws it regardless.
        if (Focused && !_accent)
        {
            using var ring = new Pen(MailTheme.Accent) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot };
            g.DrawRectangle(ring, 1, 1, Width - 3, Height - 3);
        }
    }

    /// <summary>Draw the configured image in the icon slot: bitmaps are drawn with high-quality interpolation.
    /// Disabled controls use the same disabled-image path a <see cref="ToolStripButton"/> uses
    /// (WinForms' ControlPaint).</summary>
    private void DrawIcon(Graphics g, Rectangle bounds, Color color)
    {
        if (_image != null)
        {
            var interpolation = g.InterpolationMode;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            if (Enabled) g.DrawImage(_image, bounds);
            else using (var disabled = new Bitmap(_image, bounds.Size)) ControlPaint.DrawImageDisabled(g, disabled, bounds.X, bounds.Y, Color.Transparent);
            // Restore the caller's interpolation mode so later drawing on this Graphics is not
            // changed.
            g.InterpolationMode = interpolation;
        }
        else MailIcons.Draw(g, _icon, bounds, color);
    }

    private void PaintLarge(Graphics g, Color fore, Color iconColor)
    {
        if (HasIcon)
        {
            var iconRect = new Rectangle((Width - LargeIconSize) / 2, LargeIconTop, LargeIconSize, LargeIconSize);
            DrawIcon(g, iconRect, iconColor);
        }

        string[] lines = LargeLines();
        int lineHeight = Font.Height;
        int top = LargeTextTop;
        for (int i = 0; i < lines.Length; i++)
        {
            int reserved = i == lines.Length - 1 && _dropDownMenu != null ? LargeArrowWidth : 0;
            int lineWidth = TextRenderer.MeasureText(lines[i], Font).Width;
            // Text and the arrow reserve are centered together as one unit.
            int lineLeft = (Width - lineWidth - reserved) / 2;
            TextRenderer.DrawText(g, lines[i], Font, new Rectangle(lineLeft, top, lineWidth, lineHeight),
                fore, TextFormatFlags.EndEllipsis);
            if (reserved > 0)
            {
                var arrowBounds = new Rectangle(lineLeft + lineWidth + 1, top + (lineHeight - S(10)) / 2, S(10), S(10));
                MailIcons.Draw(g, MailIcon.ChevronDown, arrowBounds, fore);
            }
            top += lineHeight;
        }

        // Split mode: a divider between the icon and the caption while hovered or open.
        if (_dropDownMenu != null && _splitButton)
        {
            if (_hover || _menuOpen)
            {
                using var divider = new Pen(MailTheme.Border);
                // The divider sits on the same line the hit test uses to separate action from
                // arrow.
                g.DrawLine(divider, 2, LargeTextTop - S(2), Width - 3, LargeTextTop - S(2));
            }
        }

        if (Focused)
        {
            using var ring = new Pen(MailTheme.Accent) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot };
            g.DrawRectangle(ring, 1, 1, Width - 3, Height - 3);
        }
    }
}
