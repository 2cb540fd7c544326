/*
 * Start dialog that lets the user choose the demo mode, narration, pace, start chapter and
 * looping, pre-filled from earlier settings. It turns the choices into a DemoSettings object, and
 * that object maps the pace to the time factor DemoSpeech uses. Narration is switched off when no
 * German voice exists, and looping applies only in automatic mode.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    public partial class DemoStartDialog : Form
    {
        public DemoStartDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
            Icon = IxneVioAppContext.WindowIcon;
            // Defaults to "Normal" when the dialog is built without earlier settings.
            cboSpeed.SelectedIndex = 1;
        }

        internal DemoStartDialog(IEnumerable<string> chapters, DemoSettings current)
            : this()
        {
            cboChapter.Items.AddRange(chapters.Cast<object>().ToArray());
            cboChapter.SelectedIndex = cboChapter.Items.Count > 0 ? 0 : -1;
            rbAuto.Checked = current.Automatic;
            rbStep.Checked = !current.Automatic;
            // Clamps stored values to the three pace entries; for example, 5 becomes 2.
            cboSpeed.SelectedIndex = Math.Clamp(current.Speed, 0, 2);
            chkLoop.Checked = current.Loop;
            if (DemoSpeech.IsAvailable)
                chkSpeak.Checked = current.Speak;
            else
            {
                chkSpeak.Enabled = false;
                chkSpeak.Text += L.T(" – keine deutsche Stimme installiert");
            }
            UpdateEnabled();
        }

        /// <summary>
        /// Speak counts only while the checkbox is enabled, and Loop only in automatic mode; with
        /// no chapters, a SelectedIndex of -1 becomes chapter 0.
        /// </summary>
        internal DemoSettings Settings => new()
        {
            Automatic = rbAuto.Checked,
            Speak = chkSpeak.Enabled && chkSpeak.Checked,
            Speed = cboSpeed.SelectedIndex,
            Loop = chkLoop.Checked && rbAuto.Checked,
            StartChapter = Math.Max(0, cboChapter.SelectedIndex),
        };

        private void UpdateEnabled()
        {
            chkLoop.Enabled = rbAuto.Checked;
        }

        private void rbMode_CheckedChanged(object? sender, EventArgs e)
        {
            UpdateEnabled();
        }
    }

    internal sealed class DemoSettings
    {
        public bool Automatic { get; set; } = true;
        public bool Speak { get; set; }
        public int Speed { get; set; } = 1; // 0 langsam, 1 normal, 2 schnell
        public bool Loop { get; set; }
        public int StartChapter { get; set; }
        /// <summary>
        /// Multiplies the demo timing: slow stretches it to 1.4, fast shortens it to 0.65, and any
        /// other value keeps 1.0.
        /// </summary>
        public double TimeFactor => Speed switch { 0 => 1.4, 2 => 0.65, _ => 1.0 };
    }
}
