using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>Verschlüsselt einen Geheimniswert.</summary>
public interface ISecretProtection
{
	/// <summary>
	/// The output of Protect must be accepted by Unprotect of the same provider with the same key.
	/// </summary>
	byte[] Protect(byte[] plain);
	byte[] Unprotect(byte[] protectedData);

	/// <summary>Steht ein Schlüssel bereit, der die Geheimnisse lesbar macht?</summary>
	public bool IsAvailable => true;

	/// <summary>
	/// Holt den Schlüssel im Voraus, damit eine Abfrage der Plattform zu einem erwarteten
	/// Zeitpunkt kommt.
	/// </summary>
	public void Prepare()
	{
	}
}

/// <summary>
/// Schützt Geheimniswerte der Profile über den vom Programm beim Start gesetzten
/// <see cref="Provider"/>.
/// </summary>
public static class SecretProtector
{
	/// <summary>
	/// Until the app replaces this, any non-empty Protect or Unprotect throws
	/// PlatformNotSupportedException. Unprotect does not catch it.
	/// </summary>
	public static ISecretProtection Provider { get; set; } = new MissingProtection();

	/// <summary>Steht ein Schlüssel bereit, der die Geheimnisse lesbar macht?</summary>
	public static bool IsAvailable => Provider.IsAvailable;

	/// <summary>Der Schlüssel wird schonmal im Voraus geholt.</summary>
	public static void Prepare() => Provider.Prepare();

	/// <summary>
	/// An empty or null value maps to an empty string with no provider call, so empty fields work
	/// even without a key.
	/// </summary>
	public static string Protect(string plain) => string.IsNullOrEmpty(plain)
		? string.Empty
		: Convert.ToBase64String(Provider.Protect(Encoding.UTF8.GetBytes(plain)));

	public static string Unprotect(string protectedValue)
	{
		if (string.IsNullOrEmpty(protectedValue)) return string.Empty;
		// Only crypto and base64 errors become empty. KeyringUnavailableException is a
		// CryptographicException, so a locked keychain also reads as empty here.
		try { return Encoding.UTF8.GetString(Provider.Unprotect(Convert.FromBase64String(protectedValue))); }
		catch (Exception ex) when (ex is CryptographicException or FormatException)
		{
			// Beschädigt oder von einem anderen Benutzerkonto/Gerät geschützt: leer statt Absturz
			return string.Empty;
		}
	}
}

/// <summary>DPAPI des aktuellen Windows-Benutzers. Andere können den Inhalt nicht entschlüsseln.</summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiProtection : ISecretProtection
{
	// Entropie trennt diese Daten von denen anderer, unter DPAPI geschützter Programme
	private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("WelnoTix.IxneVio");

	public byte[] Protect(byte[] plain) =>
		ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);

	public byte[] Unprotect(byte[] protectedData) =>
		ProtectedData.Unprotect(protectedData, Entropy, DataProtectionScope.CurrentUser);
}

/// <summary>
/// AES-256-GCM mit Zufallsnonce je Wert. Ergebnis: [Version 1 Byte][Nonce 12][Tag 16][Chiffrat] – base64-kodiert in der JSON-Datei.
/// </summary>
public sealed class AesGcmProtection : ISecretProtection
{
	private const byte Version = 1;
	private const int NonceSize = 12; // von .NET für AES-GCM vorgesehene Standardgröße
	private const int TagSize = 16;

	private readonly byte[] _key;

	public AesGcmProtection(byte[] key)
	{
		if (key.Length != 32)
			throw new ArgumentException(L.T("Der Schlüssel muss 32 Byte (AES-256) lang sein."), nameof(key));
		// The key is copied, so the caller's array can change or be cleared without affecting this
		// instance.
		_key = key.ToArray();
	}

	public static byte[] NewKey() => RandomNumberGenerator.GetBytes(32);

	public byte[] Protect(byte[] plain)
	{
		// Layout: version 1, nonce 12, tag 16, then the ciphertext, which is the same length as
		// the plaintext. A 10-byte secret becomes 39 bytes.
		var result = new byte[1 + NonceSize + TagSize + plain.Length];
		result[0] = Version;
		var nonce = result.AsSpan(1, NonceSize);
		RandomNumberGenerator.Fill(nonce);

		using var aes = new AesGcm(_key, TagSize);
		aes.Encrypt(nonce, plain, result.AsSpan(1 + NonceSize + TagSize), result.AsSpan(1 + NonceSize, TagSize));
		return result;
	}

	public byte[] Unprotect(byte[] protectedData)
	{
		// The 29-byte header is the minimum size; an empty secret protects to exactly 29 bytes.
		if (protectedData.Length < 1 + NonceSize + TagSize || protectedData[0] != Version)
			throw new CryptographicException(L.T("Unbekanntes Format."));

		var cipher = new byte[protectedData.Length - 1 - NonceSize - TagSize];
		using var aes = new AesGcm(_key, TagSize);
		// Decrypt throws a CryptographicException when the tag does not match, because of the
		// wrong key or altered data.
		aes.Decrypt(protectedData.AsSpan(1, NonceSize),
			protectedData.AsSpan(1 + NonceSize + TagSize), protectedData.AsSpan(1 + NonceSize, TagSize), cipher);
		return cipher;
	}
}

/// <summary>
/// Platzhalter, wenn Geheimnisse gelesen oder verschlüsselt werden sollen, bevor ein
/// Schlüssel vorhanden ist. Beides ist ein Programmfehler – ihn sichtbar zu machen ist
/// besser, als mit einer ungeschützten Entschlüsselung weiterzuarbeiten.
/// </summary>
internal sealed class MissingProtection : ISecretProtection
{
	public byte[] Protect(byte[] plain) => throw Error();
	public byte[] Unprotect(byte[] protectedData) => throw Error();

	private static PlatformNotSupportedException Error() => new(
		L.T("Auf dieser Plattform muss die App beim Start SecretProtector.Provider setzen (z. B. AesGcmProtection)."));
}
