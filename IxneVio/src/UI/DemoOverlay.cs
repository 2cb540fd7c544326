/*
 * Shows the current demo step in a floating, non-activating bar that stays centered near the
 * bottom of an anchor window. AttachTo subscribes to the anchor's move and resize events so
 * PlaceOverAnchor repositions the bar, and OnFormClosed removes those handlers again. The buttons
 * only raise the four events and leave navigation to the caller, which reports back through
 * ShowStep, SetPauseState and SetLastStep.
 */
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Schwebendes Steuerfenster über der DcMail-Oberfläche während der Vorführung: aktueller
/// Schritt, Untertitel, Bedienung.</summary>
public partial class DemoOverlay : Form
{
    private const int WS_EX_TOOLWINDOW = 0x80;
    private const int WS_EX_NOACTIVATE = 0x8000000;

    private Form? _anchor;

    public DemoOverlay()
    {
        InitializeComponent();
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
    }

    internal event EventHandler? BackClicked;
    internal event EventHandler? PauseClicked;
    internal event EventHandler? NextClicked;
    internal event EventHandler? StopClicked;

    protected override bool ShowWithoutActivation => true;

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams createParams = base.CreateParams;
            // As a tool window that is never activated, the bar can be clicked without taking
            // focus from the anchor window.
            createParams.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
            return createParams;
        }
    }

    /// <summary>Positioniert das Fenster unten mittig über dem Ankerfenster und folgt dessen Bewegungen.</summary>
    internal void AttachTo(Form anchor)
    {
        // Handlers on a previous anchor are removed first, so only one window drives placement.
        if (_anchor != null)
        {
            _anchor.LocationChanged -= Anchor_Moved;
            _anchor.SizeChanged -= Anchor_Moved;
        }

        _anchor = anchor;
        anchor.LocationChanged += Anchor_Moved;
        anchor.SizeChanged += Anchor_Moved;
        PlaceOverAnchor();
    }

    private void Anchor_Moved(object? sender, EventArgs e) => PlaceOverAnchor();

    private void PlaceOverAnchor()
    {
        // Placement stays unchanged while the anchor is absent, disposed or minimized.
        if (_anchor == null || _anchor.IsDisposed || _anchor.WindowState == FormWindowState.Minimized)
        {
            return;
        }

        Rectangle bounds = _anchor.Bounds;
        Rectangle workingArea = Screen.FromControl(_anchor).WorkingArea;
        bounds.Intersect(workingArea);
        // The width is at most 1028 units and at most the visible anchor width minus 40, but never
        // less than 560. Example at 100%: a 1200-wide anchor gives 1028 and Left = anchor left +
        // 86. A 500-wide anchor gives 560 and Left = anchor left − 30, so the bar overhangs both
        // sides. Top sits 46 units above the visible bottom.
        int width = Math.Min(LogicalToDeviceUnits(1028), bounds.Width - LogicalToDeviceUnits(40));
        Width = Math.Max(width, LogicalToDeviceUnits(560));
        Left = bounds.Left + (bounds.Width - Width) / 2;
        Top = bounds.Bottom - Height - LogicalToDeviceUnits(46);
    }

    /// <summary>Zeigt einen Vorführschritt an.</summary>
    internal void ShowStep(string chapter, string text, int number, int count)
    {
        lblChapter.Text = chapter.ToUpperInvariant();
        lblSubtitle.Text = text;
        lblProgress.Text = $"{number} / {count}";
        btnBack.Enabled = number > 1;
    }

    /// <summary>Stellt die Bedienung auf automatischen bzw. angehaltenen Ablauf um.</summary>
    internal void SetPauseState(bool automatic, bool paused)
    {
        btnPause.Visible = automatic;
        btnPause.Text = paused ? L.T("▶ Weiter") : "❚❚ Pause";
        btnNext.Text = automatic && !paused ? L.T("Weiter ▶▶") : L.T("Weiter ▶");
    }

    internal void SetLastStep(bool last)
    {
        // When last is false the current text is kept, so "Fertig" stays until SetPauseState
        // rewrites the button. Calling SetPauseState after SetLastStep(true) overwrites it.
        btnNext.Text = last ? L.T("Fertig ✓") : btnNext.Text;
    }

    private void btnBack_Click(object sender, EventArgs e) => BackClicked?.Invoke(this, EventArgs.Empty);

    private void btnPause_Click(object sender, EventArgs e) => PauseClicked?.Invoke(this, EventArgs.Empty);

    private void btnNext_Click(object sender, EventArgs e) => NextClicked?.Invoke(this, EventArgs.Empty);

    private void btnStop_Click(object sender, EventArgs e) => StopClicked?.Invoke(this, EventArgs.Empty);

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        if (_anchor != null)
        {
            _anchor.LocationChanged -= Anchor_Moved;
            _anchor.SizeChanged -= Anchor_Moved;
        }

        base.OnFormClosed(e);
    }
}
