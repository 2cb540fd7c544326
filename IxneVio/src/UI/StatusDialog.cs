using System.Runtime.ExceptionServices;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Zeigt eine Arbeit, die im Hintergrund läuft, mit ihrem Fortschritt an und sperrt solange das
/// Fenster darunter. Schließt sich von selbst, sobald die Arbeit fertig ist.
/// </summary>
public class StatusDialog : Form
{
    private readonly Func<IProgress<(string Step, int Done, int Total)>, Task>? _work;
    private ExceptionDispatchInfo? _error;
    private bool _done;
    private Label lblText = null!;
    private Label lblStep = null!;
    private ProgressBar barProgress = null!;

    public StatusDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    private StatusDialog(string title, string text, Func<IProgress<(string Step, int Done, int Total)>, Task> work) : this()
    {
        Text = title;
        lblText.Text = text;
        _work = work;
    }

    /// <summary>
    /// Führt <paramref name="work"/> im Hintergrund aus und zeigt solange den Dialog. Kehrt zurück,
    /// wenn die Arbeit fertig ist; ein Fehler der Arbeit wird hier weitergeworfen.
    /// </summary>
    public static void Run(IWin32Window owner, string title, string text,
        Func<IProgress<(string Step, int Done, int Total)>, Task> work)
    {
        using var dialog = new StatusDialog(title, text, work);
        dialog.ShowDialog(owner);
        dialog._error?.Throw();
    }

    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (_work == null)
            return;
        // Created on the UI thread, so the reports of the background work arrive here.
        var progress = new Progress<(string Step, int Done, int Total)>(p =>
        {
            lblStep.Text = p.Total > 0 ? $"{p.Step} ({p.Done}/{p.Total})" : p.Step;
            if (p.Total > 0)
            {
                barProgress.Style = ProgressBarStyle.Continuous;
                barProgress.Maximum = p.Total;
                barProgress.Value = Math.Clamp(p.Done, 0, p.Total);
            }
        });
        try
        {
            await Task.Run(() => _work(progress));
        }
        catch (Exception ex)
        {
            _error = ExceptionDispatchInfo.Capture(ex);
        }
        _done = true;
        Close();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The dialog cannot be closed while the work is still running.
        if (!_done && _work != null)
            e.Cancel = true;
        base.OnFormClosing(e);
    }

    private void InitializeComponent()
    {
        lblText = new Label();
        lblStep = new Label();
        barProgress = new ProgressBar();
        SuspendLayout();
        lblText.Location = new Point(12, 12);
        lblText.Name = "lblText";
        lblText.Size = new Size(396, 36);
        lblText.UseMnemonic = false;
        barProgress.Location = new Point(12, 54);
        barProgress.MarqueeAnimationSpeed = 30;
        barProgress.Name = "barProgress";
        barProgress.Size = new Size(396, 18);
        barProgress.Style = ProgressBarStyle.Marquee;
        lblStep.ForeColor = Color.FromArgb(104, 112, 114);
        lblStep.Location = new Point(12, 78);
        lblStep.Name = "lblStep";
        lblStep.Size = new Size(396, 20);
        lblStep.UseMnemonic = false;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(420, 108);
        ControlBox = false;
        Controls.AddRange([lblText, barProgress, lblStep]);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "StatusDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ResumeLayout(false);
    }
}
