/*
 * Asks whether a change to a recurring appointment applies to one occurrence or to the whole
 * series. Ask sets the title, question, option texts and preselection on a fresh dialog, shows it
 * modally, and returns the checked option only on OK. The Load handler supplies the window icon.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Dialog to choose whether to apply the selected date change to just this occurrence or to the entire series.
    /// </summary>
    public partial class SeriesChoiceDialog : Form
    {
        public SeriesChoiceDialog()
        {
            InitializeComponent();
            // This must follow InitializeComponent, since it works on the controls that call
            // creates.
            Localizer.Apply(this);
        }

        public SeriesChoice Choice => rbSeries.Checked ? SeriesChoice.Series : SeriesChoice.Occurrence;

        public static SeriesChoice? Ask(IWin32Window owner, string title, string question, string occurrenceText = null, string seriesText = null, SeriesChoice preselect = SeriesChoice.Occurrence)
        {
            using (var dlg = new SeriesChoiceDialog())
            {
                dlg.Text = title;
                dlg.lblQuestion.Text = question;
                dlg.rbOccurrence.Text = occurrenceText ?? L.T("Nur dieses Vorkommen");
                dlg.rbSeries.Text = seriesText ?? L.T("Die ganze Serie");
                dlg.rbSeries.Checked = preselect == SeriesChoice.Series;
                dlg.rbOccurrence.Checked = preselect == SeriesChoice.Occurrence;
                // Cancel, Escape or closing the window gives null instead of a choice.
                return dlg.ShowDialog(owner) == DialogResult.OK ? (SeriesChoice?)dlg.Choice : null;
            }
        }

        private void SeriesChoiceDialog_Load(object sender, EventArgs e)
        {
            // Skips the icon assignment while the form is hosted in the designer.
            if (DesignMode) return;
            Icon = IxneVioAppContext.WindowIcon;
        }
    }
}

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>Was eine Änderung an einem Serientermin trifft.</summary>
    public enum SeriesChoice
    {
        Occurrence,
        Series
    }
}
