using System.Security.Cryptography;
using WelnoTix.Localization;
using Microsoft.Identity.Client.Extensions.Msal;

namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>
/// Schützt Geheimnisse mit AES-GCM. Der Schlüssel liegt im Schlüsselbund der Plattform,
/// ohne Schlüsselbund in einer nur für den Benutzer lesbaren Datei.
/// </summary>
public sealed class KeyringProtection : ISecretProtection
{
	/// <summary>Der Schlüssel im Datenordner und im Schlüsselbund-Eintrag „Schlüssel“.</summary>
	public KeyringProtection() : this(() => ProfileManager.DataFolder,
		builder => builder.WithKeyring("Schlüssel"))
	{ }

	/// <param name="folder">Der Ordner, in dem der Schlüssel (Datei oder Merker) liegt.</param>
	/// <param name="configure">Richtet den Schlüsselbund-Eintrag ein.</param>
	public KeyringProtection(Func<string> folder,
		Func<StorageCreationPropertiesBuilder, StorageCreationPropertiesBuilder> configure)
	{
		_folder = folder;
		_configure = configure;
	}

	private const string KeyFileName = "secret.key";
	private const string MarkerFileName = "secret.keyring";
	private const string KeyringFileName = "secret.keyring.msal";
	private const int Attempts = 3;

	/// <summary>
	/// This is static, so the error is logged only once per process across all instances.
	/// </summary>
	private static bool _reported;
	private readonly Func<string> _folder;
	private readonly Func<StorageCreationPropertiesBuilder, StorageCreationPropertiesBuilder> _configure;
	private readonly object _sync = new();
	/// <summary>
	/// Volatile lets the unlocked fast path in Aes see a fully constructed instance published under
	/// _sync.
	/// </summary>
	private volatile AesGcmProtection? _aes;

	public byte[] Protect(byte[] plain) => Aes.Protect(plain);
	public byte[] Unprotect(byte[] protectedData) => Aes.Unprotect(protectedData);

	/// <summary>Ermittelt den Schlüssel – voraussichtlich fragt die Plattform nach Freigabe.</summary>
	public void Prepare()
	{
		// A failure here is only logged. Protect and Unprotect try again later, because _aes stays
		// null.
		try { _ = Aes; }
		catch (CryptographicException ex) { Services.Log.Error("Schlüssel für Kennwörter und Tokens", ex); }
	}

	/// <summary>Ob ein Schlüssel an diesem Gerät bereitsteht – er wird bei Bedarf angelegt.</summary>
	public bool IsAvailable
	{
		get
		{
			try { _ = Aes; return true; }
			catch (CryptographicException) { return false; }
		}
	}

	/// <summary>Der Schlüssel wird einmal ermittelt und gemerkt.</summary>
	private AesGcmProtection Aes
	{
		get
		{
			if (_aes != null) return _aes;
			// A failed load leaves _aes null, so the next access prompts or retries the keychain
			// again.
			lock (_sync) return _aes ??= new AesGcmProtection(LoadOrCreateKey());
		}
	}

	/// <summary>
	/// Reading and creating the key run under the process-wide keychain gate, so two instances
	/// cannot create competing keys.
	/// </summary>
	private byte[] LoadOrCreateKey() => PlatformKeyring.Locked(ReadOrCreateKey);

	private byte[] ReadOrCreateKey()
	{
		var folder = _folder();
		Services.FileNames.CreatePrivateFolder(folder);
		var keyPath = Path.Combine(folder, KeyFileName);
		var markerPath = Path.Combine(folder, MarkerFileName);

		// Altbestand: Liegt der Schlüssel schon als Datei vor, bleibt er dort. Es gibt keinen
		// Grund, mit ihm in den Schlüsselbund umzuziehen.
		if (File.Exists(keyPath))
			return ReadKeyFile(keyPath);

		// Der Schlüssel liegt im Schlüsselbund unter [Anwendung, Eintrag].
		var storage = Microsoft.Identity.Client.Extensions.Msal.Storage.Create(
			_configure(new StorageCreationPropertiesBuilder(KeyringFileName, folder)).Build());
		// The marker shows that a key was once written to the keychain. Only then are several read
		// attempts worth their delay.
		var hadMarker = File.Exists(markerPath);
		var key = TryRead(storage, hadMarker ? Attempts : 1);
		// Any length other than 32 bytes is treated as no key.
		if (key is { Length: 32 })
			return key;

		// Making a new key here would leave every existing ciphertext unreadable, so the caller
		// gets an exception instead.
		if (hadMarker)
		{
			// Der Schlüsselbund hat den Schlüssel schon einmal gespeichert, liefert ihn jetzt
			// aber nicht: kein neuer Schlüssel, sonst wären die gespeicherten Geheimnisse verloren.
			if (!_reported)
			{
				_reported = true;
				Services.Log.Error("Der Schlüssel für Kennwörter und Tokens liegt im Schlüsselbund, ist dort aber nicht lesbar. Es wird kein neuer erzeugt; die gespeicherten Kennwörter bleiben erhalten.");
			}
			throw new KeyringUnavailableException(L.T("Der Schlüsselbund ist nicht erreichbar. Bitte entsperren und erneut versuchen."));
		}

		// Kein Merker, kein Schlüssel im Schlüsselbund: ein neuer wird angelegt und zur Probe
		// zurückgelesen.
		key = AesGcmProtection.NewKey();
		// The marker is written only after the read-back matches. A keychain that accepts writes
		// but returns different data falls through to the key file.
		if (TryWrite(storage, key) && TryRead(storage, Attempts) is { } read
			&& read.AsSpan().SequenceEqual(key))
		{
			File.WriteAllText(markerPath, "Der Schlüssel für Kennwörter und Tokens liegt im Schlüsselbund.");
			return key;
		}

		// Kein Schlüsselbund verfügbar: Ersatzdatei, nur für den Benutzer lesbar.
		Services.Log.Info("Kein Schlüsselbund verfügbar – der Schlüssel für Kennwörter liegt in "
			+ keyPath + " (nur für diesen Benutzer lesbar).");
		// CreateNew on Unix throws if a file appeared in the meantime, rather than replacing it.
		WriteKeyFile(keyPath, key);
		return key;
	}

	private static byte[]? TryRead(Microsoft.Identity.Client.Extensions.Msal.Storage storage, int attempts)
	{
		// Kurzes Warten je Versuch.
		for (var attempt = 1; ; attempt++)
		{
			try
			{
				var key = storage.ReadData();
				// On the last attempt, whatever was read, including null or a wrong length, is
				// returned; the caller checks the length.
				if (key is { Length: 32 } || attempt >= attempts)
					return key;
				Services.Log.Info($"Schlüsselbund: Eintrag nicht gefunden (Versuch {attempt} von {attempts})");
			}
			catch (Exception ex)
			{
				Services.Log.Info($"Schlüsselbund nicht lesbar (Versuch {attempt} von {attempts}): "
					+ ex.GetBaseException().Message);
				if (attempt >= attempts) return null;
			}
			// There are at most attempts−1 waits of 250 ms, so three attempts block for about half
			// a second.
			Thread.Sleep(250);
		}
	}

	private static bool TryWrite(Microsoft.Identity.Client.Extensions.Msal.Storage storage, byte[] key)
	{
		try
		{
			storage.WriteData(key);
			return true;
		}
		catch (Exception ex)
		{
			Services.Log.Info("Schlüsselbund nicht beschreibbar: " + ex.GetBaseException().Message);
			return false;
		}
	}

	private static byte[] ReadKeyFile(string path)
	{
		var key = File.ReadAllBytes(path);
		// A truncated or padded file throws instead of being replaced, which protects the existing
		// secrets.
		if (key.Length != 32)
			throw new CryptographicException(L.T("Die Schlüsseldatei {0} ist beschädigt.", path));
		return key;
	}

	private static void WriteKeyFile(string path, byte[] key)
	{
		if (OperatingSystem.IsWindows())
			File.WriteAllBytes(path, key);
		else
		{
			// The file is created with mode 0600 directly, so there is no moment when it is
			// readable by others.
			using var stream = new FileStream(path, new FileStreamOptions
			{
				Mode = FileMode.CreateNew, // keine fremde Datei dort ersetzen
				Access = FileAccess.Write,
				UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
			});
			stream.Write(key);
		}
	}
}
