/*
 * Draws a rounded frame on a click-through, top-most window placed around a screen rectangle.
 * ShowAround sizes and positions the window with room for the stroke and shows it. OnPaint strokes
 * the frame along the path from RoundedRectangle. The magenta background set in
 * InitializeComponent matches TransparencyKey, so only the stroke is visible.
 */
using System.Drawing.Drawing2D;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Transparentes, rahmenloses Fenster über dem Bildschirm, dessen Rand einen gezeigten Bereich
/// hervorhebt; Klicks und Eingaben gehen hindurch.</summary>
public class DemoHighlight : Form
{
    private const int WS_EX_TRANSPARENT = 0x20;
    private const int WS_EX_TOOLWINDOW = 0x80;
    private const int WS_EX_NOACTIVATE = 0x8000000;
    private static readonly Color FrameColor = Color.FromArgb(255, 179, 0);

    private System.ComponentModel.IContainer components = null;

    public DemoHighlight()
    {
        InitializeComponent();
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
    }

    protected override bool ShowWithoutActivation => true;

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams createParams = base.CreateParams;
            // WS_EX_TRANSPARENT lets mouse input fall through to the windows beneath,
            // WS_EX_TOOLWINDOW keeps the window out of the task switcher, and WS_EX_NOACTIVATE
            // stops it from taking focus.
            createParams.ExStyle |= WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
            return createParams;
        }
    }

    private int Thickness => LogicalToDeviceUnits(4);

    internal void ShowAround(Rectangle screenBounds)
    {
        // Example at 100% scale: the inset is 4 + 3 = 7, so a 100x50 area at (10,10) becomes a
        // 114x64 window at (3,3), which leaves a 3-pixel gap between the area and the frame.
        int inset = Thickness + LogicalToDeviceUnits(3);
        Rectangle target = Rectangle.Inflate(screenBounds, inset, inset);
        Bounds = target;
        if (!Visible)
        {
            Show();
        }

        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        int pen = Thickness;
        // The stroke is centered on the path, so the path starts pen/2 in from the edges. A 114x64
        // client with pen 4 gives (2,2,109,59), which keeps the whole stroke inside the window.
        Rectangle rect = new Rectangle(pen / 2, pen / 2, ClientSize.Width - pen - 1, ClientSize.Height - pen - 1);
        using var pen2 = new Pen(FrameColor, pen);
        using System.Drawing.Drawing2D.GraphicsPath path = RoundedRectangle(rect, LogicalToDeviceUnits(8));
        graphics.DrawPath(pen2, path);
    }

    private static GraphicsPath RoundedRectangle(Rectangle r, int radius)
    {
        GraphicsPath path = new GraphicsPath();
        // The diameter is capped by the shorter side so the corner arcs never overlap, and a zero
        // or negative size falls back to a plain rectangle.
        int diameter = Math.Min(radius * 2, Math.Min(r.Width, r.Height));
        if (diameter <= 0)
        {
            path.AddRectangle(r);
            return path;
        }

        path.AddArc(r.Left, r.Top, diameter, diameter, 180f, 90f);
        path.AddArc(r.Right - diameter, r.Top, diameter, diameter, 270f, 90f);
        path.AddArc(r.Right - diameter, r.Bottom - diameter, diameter, diameter, 0f, 90f);
        path.AddArc(r.Left, r.Bottom - diameter, diameter, diameter, 90f, 90f);
        path.CloseFigure();
        return path;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.Magenta;
        ClientSize = new Size(300, 200);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "DemoHighlight";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        Text = "Hervorhebung";
        TopMost = true;
        TransparencyKey = Color.Magenta;
        ResumeLayout(false);
    }
}
