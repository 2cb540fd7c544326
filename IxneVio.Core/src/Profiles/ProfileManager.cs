using System.Text;
using System.Text.Json;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>
/// Lädt und speichert die Profile unter <see cref="AppDataFolder"/> und kennt die
/// Pfade für die Datenordner – ohne Dialoge.
/// </summary>
public static class ProfileManager
{
	private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

	/// <summary>Der Ordner mit den Profilen.</summary>
	public static string AppDataFolder { get; private set; } =
		Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			"WelnoTix", "IxneVio");

	/// <summary>Der Standardordner für neue Datendokumente.</summary>
	public static string DataFolder { get; private set; } =
		Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"WelnoTix", "IxneVio");

	/// <summary>Stellt die Ablageorte ein.</summary>
	public static void Configure(string appDataFolder, string dataFolder)
	{
		AppDataFolder = appDataFolder;
		DataFolder = dataFolder;
	}

	private static string ProfilesPath => Path.Combine(AppDataFolder, "profiles.json");

	public static ProfileList Load()
	{
		try
		{
			if (File.Exists(ProfilesPath))
			{
				using var stream = OpenShared(ProfilesPath, FileMode.Open, FileAccess.Read);
				// A JSON null gives a fresh empty list.
				return JsonSerializer.Deserialize<ProfileList>(stream, JsonOptions) ?? new ProfileList();
			}
		}
		catch (Exception ex) when (ex is IOException or JsonException)
		{
			// The broken file is copied aside before the caller's next Save overwrites it with an
			// empty list.
			try { File.Copy(ProfilesPath, ProfilesPath + ".bak", overwrite: true); }
			catch (IOException) { }
		}
		return new ProfileList();
	}

	/// <remarks>
	/// Atomar geschrieben über eine temporäre Datei.
	/// </remarks>
	public static void Save(ProfileList list)
	{
		Services.FileNames.CreatePrivateFolder(AppDataFolder);
		var path = ProfilesPath + ".tmp";
		// A fixed .tmp name means two processes saving at once can interfere with each other.
		File.WriteAllText(path, JsonSerializer.Serialize(list, JsonOptions), Encoding.UTF8);
		// Replacing the file with a rename means readers see either the old file or the new one,
		// never a partial write.
		File.Move(path, ProfilesPath, overwrite: true);
	}

	/// <summary>
	/// Öffnet die Datei geteilt. Kommt ein Sperrfehler, wird es einige Male erneut versucht.
	/// </summary>
	private static FileStream OpenShared(string path, FileMode mode, FileAccess access)
	{
		// There are 11 tries in total with 50 ms pauses; the eleventh IOException is passed on to
		// the caller.
		for (var attempt = 0; ; attempt++)
			try
			{
				return new FileStream(path, mode, access,
					FileShare.Read | FileShare.Write | FileShare.Delete);
			}
			catch (IOException) when (attempt < 10)
			{
				Thread.Sleep(50);
			}
	}

	public static string SuggestFilePath(string profileName)
	{
		// An empty name becomes "Profil". A null name throws.
		var safe = Services.FileNames.Sanitize(profileName.Length == 0 ? "Profil" : profileName);
		return Path.Combine(DataFolder, safe + ".dcmd");
	}

	public static string SuggestTemplateFilePath(string profileName)
	{
		var safe = Services.FileNames.Sanitize(profileName.Length == 0 ? "Profil" : profileName);
		return Path.Combine(DataFolder, safe + ".dctemplates.json");
	}

	/// <summary>Legt beim Erststart ein Standardprofil an.</summary>
	public static MailProfile EnsureDefaultProfile(ProfileList list)
	{
		// A stale DefaultProfileId falls back to the first profile without being corrected or
		// saved.
		var existing = list.Profiles.FirstOrDefault(p => p.Id == list.DefaultProfileId)
			?? list.Profiles.FirstOrDefault();
		if (existing != null) return existing;

		var profile = new MailProfile
		{
			Name = L.T("Standard"),
			Storage = StorageKind.File,
			FilePath = SuggestFilePath(Environment.UserName),
		};
		list.Profiles.Add(profile);
		list.DefaultProfileId = profile.Id;
		Save(list);
		return profile;
	}
}
