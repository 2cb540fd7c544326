/*
 * Shows an About dialog for the Linux host: the app version, the active profile's storage, whether
 * this instance syncs, and buttons to open the log folder or the third-party notices, or to close.
 * The constructor wires the controls after InitializeComponent, then ShowSession reads the session
 * from LinuxHost.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AboutWindow : Window {
	public AboutWindow() {
		InitializeComponent();
		UiText.Apply(this);
		LogoImage.Source = AppIcon.Logo;
		VersionText.Text = L.T("Version ") + AppVersion;
		// The folder is created first so it can be opened even before any log has been written.
		LogFolderButton.Click += (_, _) => { Directory.CreateDirectory(Log.Folder); Shell.Open(Log.Folder); };
		LicensesButton.Click += async (_, _) => await ShowLicensesAsync();
		OkButton.Click += (_, _) => Close();
		ShowSession();
	}

	public static string AppVersion {
		get {
			var assembly = Assembly.GetEntryAssembly() ?? typeof(AboutWindow).Assembly;
			var info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
			if (!string.IsNullOrWhiteSpace(info)) {
				var separator = info.IndexOf('+');
				// Build metadata after '+' is dropped, so "1.4.2+abc123" gives "1.4.2"; a '+' at
				// index 0 leaves the string whole.
				return separator > 0 ? info[..separator] : info;
			}

			// Used when there is no informational version; returns an empty string if the assembly
			// has no version either.
			return assembly.GetName().Version?.ToString() ?? string.Empty;
		}
	}

	private void ShowSession() {
		WelnoTix.MailClient.IxneVio.Session.ProfileSession session;
		// If the session getter throws InvalidOperationException, the session fields keep their
		// default text.
		try { session = LinuxHost.Session; } catch (InvalidOperationException) { return; }
		ProfileText.Text = session.Profile.Name;
		StorageText.Text = session.Profile.Storage == WelnoTix.MailClient.IxneVio.Profiles.StorageKind.File
			? L.T("Datendatei: ") + session.Profile.FilePath
			: "MongoDB: " + session.Store.Description;
		var instances = App.Windows.Count;
		var windows = instances == 1 ? "1 Fenster" : instances + " Fenster";
		InstanceText.Text = session.Coordinator.IsSyncOwner
			? L.T("Diese Instanz synchronisiert ({0}, Instanz {1}).", windows, session.InstanceId)
			: L.T("Eine andere Instanz synchronisiert; diese zeigt die Daten an ({0}, Instanz {1}).", windows, session.InstanceId);
	}

	private async Task ShowLicensesAsync() {
		var path = Path.Combine(AppContext.BaseDirectory, "THIRD-PARTY-NOTICES.txt");
		// If the file is missing, an error dialog names the expected path instead of throwing.
		if (File.Exists(path)) Shell.Open(path);
		else await Dialogs.ErrorAsync(this, L.T("Lizenzen Dritter anzeigen"), new FileNotFoundException(L.T("Die Datei mit den Lizenzhinweisen fehlt in der Installation."), path));
	}
}
