/*
 * Paints a transparent, non-focusable 9×30 control showing one vertical line in the theme's border
 * color, centered horizontally.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// A thin vertical divider between <see cref="MailToolButton"/> groups.
/// </summary>
[ToolboxItem(true)]
public class MailToolSeparator : Control
{
    public MailToolSeparator()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                 | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
        Width = 9;
        Height = 30;
        BackColor = Color.Transparent;
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        using var pen = new Pen(MailTheme.Border);
        int x = Width / 2;
        // The line is inset 5 pixels at the top and 6 at the bottom, so the default height of 30
        // draws it from y=5 to y=24.
        e.Graphics.DrawLine(pen, x, 5, x, Height - 6);
    }
}
