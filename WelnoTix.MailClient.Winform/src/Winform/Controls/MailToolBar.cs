/*
 * Lays out a horizontal command bar in two lanes, each control vertically centered. Controls added
 * through AddLeft pack rightward from the left padding, and those added through AddRight pack
 * leftward from the right padding. A tool button records right alignment on itself through
 * AlignRight, while other controls are tracked in a private set that is pruned when they are
 * removed. Every add triggers an immediate relayout, which sizes tool buttons to their content
 * before placing them.
 */
using System.ComponentModel;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// A flat command bar: left-aligned controls are placed from the left edge, right-aligned
/// controls from the right edge, all vertically centered, with an optional bottom border.
/// </summary>
[ToolboxItem(true)]
public class MailToolBar : Panel
{
    #region Fields

    /// <summary>
    /// Holds only right-aligned controls that are not MailToolButton, since buttons carry the flag
    /// themselves.
    /// </summary>
    private readonly HashSet<Control> _forcedRight = [];

    #endregion

    #region Properties

    [DefaultValue(2)]
    public int ItemSpacing { get; set; } = 2;

    [DefaultValue(true)]
    public bool BottomBorder { get; set; } = true;

    #endregion

    #region Constructor

    public MailToolBar()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        BackColor = MailTheme.BarBackground;
        Padding = new Padding(8, 0, 8, 0);
        Height = 44;
    }

    #endregion

    #region Methods

    public T AddLeft<T>(T control) where T : Control
    {
        Controls.Add(control);
        PerformLayout();
        return control;
    }

    public T AddRight<T>(T control) where T : Control
    {
        if (control is MailToolButton button)
            button.AlignRight = true;
        else
            _forcedRight.Add(control);

        Controls.Add(control);
        PerformLayout();
        return control;
    }

    public MailToolSeparator AddSeparator() => AddLeft(new MailToolSeparator());

    private bool IsRightAligned(Control control) =>
        _forcedRight.Contains(control) || control is MailToolButton { AlignRight: true };

    protected override void OnControlRemoved(ControlEventArgs e)
    {
        // Removing a control that is not in the set is a no-op.
        _forcedRight.Remove(e.Control!);
        base.OnControlRemoved(e);
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        // Two lanes: left-aligned controls are placed left to right from the left padding
        // and right-aligned controls right to left from the right padding.
        var left = Controls.Cast<Control>().Where(c => !IsRightAligned(c)).ToList();
        // Within each lane, controls keep their order in Controls, so the first right-added
        // control sits at the far right.
        var right = Controls.Cast<Control>().Where(IsRightAligned).ToList();

        int x = Padding.Left;
        foreach (Control ctl in left)
        {
            if (ctl.Visible)
            {
                if (ctl is MailToolButton toolLeft)
                    toolLeft.AutoSizeToContent();
                // Integer centering: a 24-pixel control in a 44-pixel bar gets y 10. Hidden
                // controls take no space in either lane.
                ctl.SetBounds(x, (Height - ctl.Height) / 2, ctl.Width, ctl.Height);
                x += ctl.Width + ItemSpacing;
            }
        }

        int rightX = Width - Padding.Right;
        foreach (Control ctl in right)
        {
            if (ctl.Visible)
            {
                if (ctl is MailToolButton toolRight)
                    toolRight.AutoSizeToContent();
                // The cursor moves left before each placement. For example, width 400 with padding
                // 8 puts a 30-pixel control at x 362.
                rightX -= ctl.Width;
                ctl.SetBounds(rightX, (Height - ctl.Height) / 2, ctl.Width, ctl.Height);
                rightX -= ItemSpacing;
            }
        }

        base.OnLayout(levent);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        if (!BottomBorder)
            return;

        using var pen = new System.Drawing.Pen(MailTheme.Border);
        e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
    }

    #endregion
}
