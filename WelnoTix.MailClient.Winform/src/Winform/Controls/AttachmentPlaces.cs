using System.IO;
using System.Text.Json;
using System.Xml.Linq;

namespace WelnoTix.MailClient.Winform.Controls;

/// <summary>
/// Quellen für die Anhangsauswahl: zuletzt verwendete Dateien des Betriebssystems und eigene
/// Favoritenordner.
/// </summary>
public static class AttachmentPlaces
{
	// Beim Programmstart einmal im Hintergrund anstoßen, damit die erste Auswahl ohne Verzug
	// erscheint.
	public static void WarmUp()
		=> _ = Task.Run(() => RecentFiles(1));

	/// <summary>
	/// Zuletzt verwendete Dateien, die noch existieren, neueste zuerst. Unter Windows sind das
	/// die Verknüpfungen im Verzeichnis der zuletzt verwendeten Objekte (je eine je Datei, von
	/// Explorer und Programmen gepflegt); unter Linux die Einträge der xbel-Datei des Desktops.
	/// </summary>
	public static IReadOnlyList<string> RecentFiles(int max = 15)
	{
		// Any failure while reading the system list, such as a broken shell link or malformed
		// xbel, yields an empty list rather than an exception. Other platforms fall through to the
		// same empty result.
		try
		{
			if (OperatingSystem.IsWindows())
				return WindowsRecentFiles(max);
			if (OperatingSystem.IsLinux())
				return XbelRecentFiles(max);
		}
		catch
		{
			// nicht lesbar → leer
		}

		return Array.Empty<string>();
	}

	/// <summary>Die Verknüpfungen tragen den Zeitstempel der letzten Verwendung; das Ziel
	/// liefert die Shell.</summary>
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	private static IReadOnlyList<string> WindowsRecentFiles(int max)
	{
		var dir = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
		if (!Directory.Exists(dir))
			return Array.Empty<string>();

		// Reserve für tote Verknüpfungen.
		var links = new DirectoryInfo(dir).GetFiles("*.lnk")
			.OrderByDescending(f => f.LastWriteTimeUtc).Take(max * 4);

		// The shell automation object resolves the target of a .lnk file. If it is not registered,
		// no targets can be read and the list stays empty.
		var shellType = Type.GetTypeFromProgID("WScript.Shell");
		if (shellType is null)
			return Array.Empty<string>();

		dynamic shell = Activator.CreateInstance(shellType)!;
		var result = new List<string>();
		foreach (var link in links)
		{
			string? target;
			// One unreadable shortcut is skipped so the rest of the list still loads.
			try { target = (string?)shell.CreateShortcut(link.FullName).TargetPath; }
			catch { continue; }

			// Several shortcuts can point to the same file, so targets are compared
			// case-insensitively to match Windows paths.
			if (IsAttachable(target) && !result.Contains(target!, StringComparer.OrdinalIgnoreCase))
				result.Add(target!);
			// Links are scanned newest first, so stopping at max keeps the most recent files.
			if (result.Count >= max)
				break;
		}

		return result;
	}

	/// <summary>Gnome/KDE pflegen die xbel selbst fort (geöffnete Dateien mit Zeitstempel);
	/// gefiltert wird allein nach Dateien.</summary>
	private static IReadOnlyList<string> XbelRecentFiles(int max)
	{
		var xbel = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "recently-used.xbel");
		if (!File.Exists(xbel))
			return Array.Empty<string>();

		var doc = XDocument.Load(xbel);
		return doc.Descendants("bookmark")
			.Select(b => (href: (string?)b.Attribute("href"), at: Latest(b)))
			.Where(b => b.href is not null && b.href.StartsWith("file://", StringComparison.Ordinal))
			.OrderByDescending(b => b.at)
			.Select(b => new Uri(b.href!).LocalPath)
			.Where(IsAttachable)
			.Distinct()
			.Take(max)
			.ToList();
	}

	/// <summary>
	/// A bookmark's recency is the latest of its three timestamps. A missing or unparsable
	/// attribute counts as DateTime.MinValue, so a bookmark without dates sorts last.
	/// </summary>
	private static DateTime Latest(XElement bookmark)
		=> new[] { "visited", "modified", "added" }
			.Select(name => DateTime.TryParse((string?)bookmark.Attribute(name), null,
				System.Globalization.DateTimeStyles.RoundtripKind, out var dt) ? dt : DateTime.MinValue)
			.Max();

	/// <summary>Ordner und tote Einträge fallen hier schon weg — nichts in der Liste zeigt auf
	/// Ordner und nichts muss später noch einmal geprüft werden.</summary>
	private static bool IsAttachable(string? path)
		=> !string.IsNullOrWhiteSpace(path) && File.Exists(path);

	private static readonly string FavoritesFile = Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelnoTix", "IxneVio", "favorite-folders.json");

	/// <summary>Nur Ordner, die tatsächlich noch existieren.</summary>
	public static IReadOnlyList<string> FavoriteFolders()
		=> LoadFavorites().Where(Directory.Exists).ToList();

	public static void AddFavoriteFolder(string folder)
	{
		var list = LoadFavorites();
		// Stored paths are absolute and have no trailing separator, so "C:\Docs\" and "C:\Docs"
		// count as one favourite.
		folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
		// Adding a folder twice leaves the file untouched.
		if (list.Contains(folder, PathComparer))
			return;
		list.Add(folder);
		SaveFavorites(list);
	}

	public static void RemoveFavoriteFolder(string folder)
	{
		var list = LoadFavorites();
		// The argument is compared as given, not normalised, so it must match the stored form. The
		// file is only rewritten when something was actually removed.
		if (list.RemoveAll(f => PathComparer.Equals(f, folder)) > 0)
			SaveFavorites(list);
	}

	public static string FolderCaption(string folder)
	{
		// For a drive root such as "C:\" there is no last segment, so the full path serves as the
		// caption.
		var name = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder));
		return string.IsNullOrEmpty(name) ? folder : name;
	}

	/// <summary>
	/// Windows paths are case-insensitive and Linux paths are not.
	/// </summary>
	private static StringComparer PathComparer
		=> OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

	private static List<string> LoadFavorites()
	{
		try
		{
			// A JSON "null" deserialises to null and is treated like an empty list.
			if (File.Exists(FavoritesFile))
				return JsonSerializer.Deserialize<List<string>>(File.ReadAllText(FavoritesFile)) ?? new List<string>();
		}
		catch
		{
			// Datei kaputt → wie keine Favoriten, beim nächsten Speichern wird sie neu geschrieben.
		}

		return new List<string>();
	}

	private static void SaveFavorites(List<string> list)
	{
		// The folder may not exist before the first save.
		Directory.CreateDirectory(Path.GetDirectoryName(FavoritesFile)!);
		File.WriteAllText(FavoritesFile, JsonSerializer.Serialize(list, new JsonSerializerOptions { WriteIndented = true }));
	}
}
