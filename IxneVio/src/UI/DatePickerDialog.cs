/*
 * Lets the user pick one day from a month calendar in a modal window. Pick sets the title and
 * start date, shows the dialog and returns the chosen date only when the result is OK.
 */
using System;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>Monatskalender zur Datumswahl in einem eigenen Fenster.</summary>
    public partial class DatePickerDialog : Form
    {
        public DatePickerDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
            Icon = IxneVioAppContext.WindowIcon;
        }

        /// <summary>Kalender zum Datum <paramref name="initial"/> (Vorgabe: heute); null bei Abbruch.</summary>
        public static DateTime? Pick(IWin32Window? owner, string title, DateTime? initial = null)
        {
            using var dlg = new DatePickerDialog();
            dlg.Text = title;
            dlg.calendar.SetDate(initial ?? DateTime.Today);
            // With no owner, CenterParent has nothing to center on, so the screen is used.
            if (owner == null) dlg.StartPosition = FormStartPosition.CenterScreen;
            // MaxSelectionCount is 1, so SelectionStart is the single chosen day; .Date drops any
            // time part.
            return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.calendar.SelectionStart.Date : null;
        }

        /// <summary>
        /// Clicking a date confirms at once, because setting DialogResult closes the modal form.
        /// </summary>
        private void calendar_DateSelected(object? sender, DateRangeEventArgs e) => DialogResult = DialogResult.OK;
        private void btnOk_Click(object? sender, EventArgs e) => DialogResult = DialogResult.OK;
    }
}
