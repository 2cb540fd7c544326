/*
 * Paints the module rows and a settings row itself and turns left clicks into ModuleSelected or
 * SettingsClicked. RowBounds and SettingsBounds give each row's place in logical units scaled to
 * the device. HitTest maps a point to a row index, with Rows.Length standing for settings, and
 * hover tracking and painting use that same index. Setting SelectedModule or UnreadCount repaints
 * only when the value changes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Die senkrechte Bereichsleiste links im Hauptfenster: je Bereich eine Zeile (ab 8 px, 52 px hoch,
/// in der Reihenfolge von <see cref="AppModule"/>), unten die Einstellungen. Die E-Mail-Zeile trägt
/// die Zahl der ungelesenen Nachrichten.
/// </summary>
public class NavigationBar : Control
{
    private const int Top0 = 8;
    private const int RowHeight = 52;

    /// <summary>
    /// The array order is the row order, so row index i is hit-tested and painted from Rows[i].
    /// </summary>
    private static readonly (AppModule Module, AppIcon Icon, string Text)[] Rows =
    [
        (AppModule.Mail, AppIcon.Mail, "E-Mail"),
        (AppModule.Calendar, AppIcon.Calendar, "Kalender"),
        (AppModule.Contacts, AppIcon.Contacts, "Kontakte"),
        (AppModule.Tasks, AppIcon.Tasks, "Aufgaben"),
        (AppModule.Notes, AppIcon.Notes, "Notizen")
    ];

    private readonly ToolTip _tip = new();
    private AppModule _selected = AppModule.Mail;
    private int _unread;
    /// <summary>
    /// -1 means no row is hovered, and Rows.Length means the settings row.
    /// </summary>
    private int _hover = -1;

    public NavigationBar()
    {
        // The control paints itself with double buffering. ResizeRedraw repaints on resize, which
        // moves the settings row along with the bottom edge.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.ResizeRedraw, true);
        Cursor = Cursors.Hand;
    }

    /// <summary>Ein Bereich wurde gewählt.</summary>
    public event EventHandler<AppModule>? ModuleSelected;

    /// <summary>Die Einstellungen unten wurden gewählt.</summary>
    public event EventHandler? SettingsClicked;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public AppModule SelectedModule
    {
        get => _selected;
        set
        {
            if (_selected == value) return;
            _selected = value;
            Invalidate();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int UnreadCount
    {
        get => _unread;
        set
        {
            if (_unread == value) return;
            _unread = value;
            Invalidate();
        }
    }

    private int Scaled(int value) => LogicalToDeviceUnits(value);

    /// <summary>
    /// At 150% scaling, for example, row 2 starts at Scaled(8 + 104) = 168 device pixels and is
    /// Scaled(52) = 78 high.
    /// </summary>
    private Rectangle RowBounds(int index) => new(0, Scaled(Top0 + index * RowHeight), Width, Scaled(RowHeight));

    /// <summary>
    /// The settings row ends the 8-unit margin above the bottom edge.
    /// </summary>
    private Rectangle SettingsBounds => new(0, Height - Scaled(Top0 + RowHeight), Width, Scaled(RowHeight));

    /// <summary>Zeile unter dem Punkt: 0..4 die Bereiche, 5 die Einstellungen, -1 nichts.</summary>
    private int HitTest(Point p)
    {
        for (var i = 0; i < Rows.Length; i++)
            if (RowBounds(i).Contains(p)) return i;
        // Module rows are checked before the settings row, so where they overlap a module row
        // wins.
        return SettingsBounds.Contains(p) ? Rows.Length : -1;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var hit = HitTest(e.Location);
        // Repaint and tooltip change only when the hovered row changes.
        if (hit == _hover) return;
        _hover = hit;
        Invalidate();
        // A null tooltip text is passed when the pointer is over no row.
        _tip.SetToolTip(this, hit < 0 ? null : hit < Rows.Length ? L.T(Rows[hit].Text) : L.T("Einstellungen"));
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _hover = -1;
        Invalidate();
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // Only left clicks select; other buttons do nothing.
        if (e.Button != MouseButtons.Left) return;
        var hit = HitTest(e.Location);
        if (hit < 0) return;
        if (hit == Rows.Length)
        {
            SettingsClicked?.Invoke(this, EventArgs.Empty);
            return;
        }

        // SelectedModule is set before the event is raised, so handlers already see the new value,
        // and the event fires even when that module was already selected.
        SelectedModule = Rows[hit].Module;
        ModuleSelected?.Invoke(this, Rows[hit].Module);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Theme.NavBackground);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // A smaller font is created for each paint and disposed when the paint ends.
        using var font = new Font(Theme.UiFont.FontFamily, 7.5f);
        // The loop runs one pass past the last module for the settings row, which is never drawn
        // as selected.
        for (var i = 0; i <= Rows.Length; i++)
        {
            var settings = i == Rows.Length;
            var r = settings ? SettingsBounds : RowBounds(i);
            var selected = !settings && Rows[i].Module == _selected;
            if (selected || i == _hover)
            {
                using var back = new SolidBrush(Theme.NavHover);
                g.FillRectangle(back, r);
            }

            if (selected)
            {
                using var bar = new SolidBrush(Theme.Highlight);
                // The selection bar is 3 units wide and leaves 8 units free above and below.
                g.FillRectangle(bar, r.X, r.Y + Scaled(8), Scaled(3), r.Height - Scaled(16));
            }

            var size = Scaled(22);
            // The icon is 22 units square, centered across the row and 7 units below its top; the
            // caption sits 31 units down.
            var icon = new RectangleF(r.X + (r.Width - size) / 2f, r.Y + Scaled(7), size, size);
            AppIcons.Draw(g, settings ? AppIcon.Settings : Rows[i].Icon, icon, selected ? Color.White : Theme.NavText);
            var text = settings ? L.T("Optionen") : L.T(Rows[i].Text);
            TextRenderer.DrawText(g, text, font, new Rectangle(r.X, r.Y + Scaled(31), r.Width, Scaled(16)),
                selected ? Color.White : Theme.NavText, TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);

            if (!settings && Rows[i].Module == AppModule.Mail && _unread > 0)
            {
                // Counts above 999 are capped, so 1500 shows as "999+" and 42 stays "42".
                var badge = _unread > 999 ? "999+" : _unread.ToString();
                var textSize = TextRenderer.MeasureText(badge, font);
                // The badge is at least 16 units wide and otherwise fits the text plus 4 units. It
                // starts 6 units left of the icon's right edge, so it overlaps the icon.
                var w = Math.Max(Scaled(16), textSize.Width + Scaled(4));
                var badgeRect = new Rectangle((int)icon.Right - Scaled(6), r.Y + Scaled(3), w, Scaled(15));
                using var path = Theme.RoundedRect(badgeRect, Scaled(7));
                using var brush = new SolidBrush(Theme.Highlight);
                g.FillPath(brush, path);
                TextRenderer.DrawText(g, badge, font, badgeRect, Color.Black,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The tooltip is disposed together with the control.
        if (disposing) _tip.Dispose();
        base.Dispose(disposing);
    }
}
