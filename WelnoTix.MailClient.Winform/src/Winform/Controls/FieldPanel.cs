/*
 * Stretches each undocked child across the row's width between the horizontal padding and centers
 * it vertically. Optionally draws a one-pixel border along the bottom edge.
 */
using System.ComponentModel;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// A dense label-left / input-fill header row, the classic Outlook compose row.
/// </summary>
[ToolboxItem(true)]
public class FieldPanel : Panel
{
    #region Properties

    [DefaultValue(true)]
    public bool BottomBorder { get; set; } = true;

    #endregion

    #region Constructor

    public FieldPanel()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw, true);
        BackColor = MailTheme.Surface;
        Height = 28;
        Padding = new Padding(4, 0, 4, 0);
    }

    #endregion

    #region Methods

    protected override void OnLayout(LayoutEventArgs levent)
    {
        // Every undocked child fills the row's width and is vertically centered within it.
        foreach (Control ctl in Controls)
        {
            if (ctl.Dock != DockStyle.None)
                continue;
            // The width never drops below 10, so a very narrow row still gives children a usable
            // width. For example, a 6-pixel client width with 8 pixels of padding gives 10, not
            // -2.
            int width = Math.Max(10, ClientSize.Width - Padding.Horizontal);
            // A child taller than the row is pinned to the top instead of getting a negative
            // offset. For example, a 20-pixel child in a 28-pixel row gets top 4.
            int top = Math.Max(0, (ClientSize.Height - ctl.Height) / 2);
            ctl.SetBounds(Padding.Left, top, width, ctl.Height);
        }

        // Docked children are skipped above and left to the base layout.
        base.OnLayout(levent);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        if (!BottomBorder)
            return;

        using var pen = new System.Drawing.Pen(MailTheme.Border);
        // Height - 1 is the last pixel row inside the control.
        e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
    }

    #endregion
}
