using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Writes attachments to disk for opening them with the platform's default application.</summary>
/// <remarks>
/// Temporary files go into a private folder per attachment and are made read-only.
/// </remarks>
public static class AttachmentFiles
{
	/// <summary>Decodes an attachment or forwarded message into the stream, without holding it in memory twice.</summary>
	public static void Decode(MimeEntity entity, Stream target)
	{
		switch (entity)
		{
			case MimePart part:
				// A part without content writes nothing, leaving the target empty.
				part.Content?.DecodeTo(target);
				break;
			case MessagePart message:
				// A forwarded message is written out whole with its headers, not decoded.
				message.Message?.WriteTo(target);
				break;
		}
	}

	/// <summary>Size an attachment decodes to, for the list.</summary>
	public static long SizeOf(MimeEntity entity)
	{
		// The whole attachment is decoded once just to measure it, which costs its full size in
		// memory.
		using var buffer = new MemoryStream();
		Decode(entity, buffer);
		return buffer.Length;
	}

	/// <summary>Human readable attachment size.</summary>
	public static string FormatSize(long bytes)
		=> bytes < 1024 ? $"{bytes} B"
			: bytes < 1024 * 1024 ? $"{bytes / 1024.0:0} KB"
			: $"{bytes / (1024.0 * 1024):0.0} MB";

	/// <summary>File name of an attachment, free from path parts that do not belong in a name.</summary>
	public static string SafeName(MimeEntity entity) => SafeName(MessageMapper.AttachmentName(entity));

	/// <summary>File name from a known attachment name, free from path parts that do not belong in a name.</summary>
	public static string SafeName(string? name)
	{
		// An empty name after sanitizing falls back to the localized "Anlage".
		name = FileNames.Sanitize(name, '_');
		return name.Length == 0 ? Localization.L.T("Anlage") : name;
	}

	/// <summary>Gives the saved path the extension of the original name when the user dropped it.</summary>
	/// <remarks>
	/// The path is kept when it already has the original extension, or when its own extension maps to the same known
	/// MIME type as the original name.
	/// </remarks>
	public static string KeepExtension(string path, string originalName)
	{
		// An extension of just "." or none counts as no extension to restore.
		var expected = Path.GetExtension(originalName);
		var saved = Path.GetExtension(path);
		if (expected.Length <= 1 || saved.Equals(expected, StringComparison.OrdinalIgnoreCase))
		{
			return path;
		}
		var type = MimeKit.MimeTypes.GetMimeType(originalName);
		// An unknown original type maps to application/octet-stream and never counts as a match,
		// so the original extension is appended.
		if (saved.Length > 1 && type != "application/octet-stream" && MimeKit.MimeTypes.GetMimeType(path).Equals(type, StringComparison.OrdinalIgnoreCase))
		{
			return path;
		}
		// Trailing dots are trimmed so "report." becomes "report.pdf" rather than "report..pdf".
		return path.TrimEnd('.') + expected;
	}

	/// <summary>
	/// The comparison ignores case, so ".EXE" matches as well.
	/// </summary>
	private static readonly HashSet<string> Dangerous = new(StringComparer.OrdinalIgnoreCase)
	{
		".exe", ".bat", ".cmd", ".com", ".scr", ".js", ".vbs", ".ps1", ".msi", ".lnk", ".hta", ".jar",
		".sh", ".run", ".appimage", ".deb", ".rpm", ".desktop", ".app", ".command", ".pkg", ".dmg",
	};

	/// <summary>True for file types that can run programs when double clicked.</summary>
	public static bool IsDangerous(string fileName) => Dangerous.Contains(Path.GetExtension(fileName));

	/// <summary>Path in the given folder that does not exist yet.</summary>
	public static string UniquePath(string folder, string name)
	{
		// The first try keeps the plain name; then "name (1).ext", "name (2).ext" and so on.
		var path = Path.Combine(folder, name);
		var counter = 1;
		while (File.Exists(path))
		{
			path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({counter++}){Path.GetExtension(name)}");
		}
		return path;
	}

	/// <summary>Writes the attachment to a temporary read-only file and returns its path.</summary>
	public static string WriteTemp(MimeEntity attachment)
	{
		// A fresh random subfolder per attachment keeps equal file names from colliding and from
		// overwriting earlier files.
		var folder = Path.Combine(TempFolder(), Guid.NewGuid().ToString("N")[..8]);
		FileNames.CreatePrivateFolder(folder, true);
		var path = Path.Combine(folder, SafeName(attachment));
		using (var file = File.Create(path))
		{
			Decode(attachment, file);
		}
		// Read-only is set after writing, since the file must be writable while it is filled.
		File.SetAttributes(path, FileAttributes.ReadOnly);
		return path;
	}

	/// <summary>Writes raw attachment content to a private temporary folder and returns its path.</summary>
	public static string WriteTemp(string fileName, byte[] content)
	{
		var folder = Path.Combine(TempFolder(), Guid.NewGuid().ToString("N")[..8]);
		FileNames.CreatePrivateFolder(folder, true);
		// Only the file part of the given name is kept, so directory parts cannot leave the
		// private folder.
		var name = FileNames.Sanitize(string.IsNullOrWhiteSpace(fileName) ? "Anlage" : Path.GetFileName(fileName), '_');
		var path = Path.Combine(folder, name);
		File.WriteAllBytes(path, content);
		File.SetAttributes(path, FileAttributes.ReadOnly);
		return path;
	}

	/// <summary>Writes every attachment into the given folder, keeping the file names unique.</summary>
	public static void SaveAll(MimeMessage message, string folder)
	{
		foreach (var attachment in MessageMapper.AttachmentsOf(message))
		{
			// Each unique path is checked just before writing, so attachments with equal names in
			// one message become numbered copies.
			using var file = File.Create(UniquePath(folder, SafeName(attachment)));
			Decode(attachment, file);
		}
	}

	private static string TempFolder()
	{
		// The shared base folder is created private before any per-attachment folder goes inside
		// it.
		var folder = Path.Combine(Path.GetTempPath(), "IxneVio");
		FileNames.CreatePrivateFolder(folder, true);
		return folder;
	}

	/// <summary>Writes the raw source of the message to a temporary file for opening in a text editor.</summary>
	public static string WriteSource(MimeMessage message)
	{
		// The random part keeps sources of several messages from overwriting one another; this
		// file is not made read-only.
		var path = Path.Combine(TempFolder(), "quelle-" + Guid.NewGuid().ToString("N")[..8] + ".txt");
		using var file = File.Create(path);
		message.WriteTo(file);
		return path;
	}
}
