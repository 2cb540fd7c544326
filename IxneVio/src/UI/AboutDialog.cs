/*
 * Shows the modal about dialog. The constructor builds the controls, localizes them and sets the
 * window icon; OnLoad then fills in the logo, version and session details from the current app
 * context. With no context, the three session labels show a dash and loading stops there. The two
 * buttons open the log folder in Explorer and the third-party notices file through the shell, and
 * any exception goes to Program.ShowError with a localized title.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// „Info über IxneVio“ — Info-Dialog: Markenanzeige, Version,
    /// Profil/Speicherort/Synchronisierung, Diagnose (Log-Ordner, Drittlizenzhinweise), Rechtsnotiz.
    /// Modal mit OK.
    /// </summary>
    public partial class AboutDialog : Form
    {
        public AboutDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
            Icon = IxneVioAppContext.WindowIcon;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The logo size is scaled from 48 logical pixels to device pixels, so at 144 DPI it
            // requests 72.
            picLogo.Image = DialogHelper.Logo(LogicalToDeviceUnits(48));
            lblVersion.Text = L.T("Version ") + DialogHelper.AppVersion;

            // Sitzungsinformation: Profil, Speicherort, Instanz-/Koordinationsstatus
            IxneVioAppContext app = IxneVioAppContext.Current;
            if (app == null)                                                    // Entwurfsansicht/Sonderfall — ohne Sitzung anzeigen, was angezeigt werden kann
            {
                lblProfile.Text = lblStorage.Text = lblInstance.Text = "–";
                return;
            }
            var session = app.Session;
            lblProfile.Text = session.Profile.Name;
            // File profiles show the data file path; any other storage kind is shown as MongoDB
            // with the store's description.
            lblStorage.Text = session.Profile.Storage == StorageKind.File
                ? L.T("Datendatei: ") + session.Profile.FilePath
                : "MongoDB: " + session.Store.Description;
            string windows = app.Windows.Count == 1 ? "1 Fenster" : $"{app.Windows.Count} Fenster";
            // The wording depends on whether this instance's coordinator owns synchronization, and
            // both variants include the window count and instance id.
            lblInstance.Text = session.Coordinator.IsSyncOwner
                ? L.T("Diese Instanz synchronisiert ({0}, Instanz {1}).", windows, session.InstanceId)
                : L.T("Eine andere Instanz synchronisiert; diese zeigt die Daten an ({0}, Instanz {1}).", windows, session.InstanceId);
        }

        private void btnLogFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // Creating the folder first lets Explorer open it even before any log has been
                // written.
                Directory.CreateDirectory(Log.Folder);
                // Quoting keeps a folder path containing spaces as a single Explorer argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + Log.Folder + "\"") { UseShellExecute = true });
            }
            catch (Exception ex) { Program.ShowError(L.T("Protokollordner öffnen"), ex); }
        }

        private void btnLicenses_Click(object sender, EventArgs e)
        {
            try
            {
                string path = Path.Combine(AppContext.BaseDirectory, "THIRD-PARTY-NOTICES.txt");
                // A missing file becomes an exception, so the catch reports it like any other
                // failure.
                if (!File.Exists(path)) throw new FileNotFoundException(L.T("Die Datei mit den Lizenzhinweisen fehlt in der Installation."), path);
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });  // öffnet für den Nutzer mit der registrierten Textanwendung
            }
            catch (Exception ex) { Program.ShowError(L.T("Lizenzen Dritter anzeigen"), ex); }
        }
    }
}
