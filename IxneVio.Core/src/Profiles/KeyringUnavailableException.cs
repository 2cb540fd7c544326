using System.Security.Cryptography;

namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>
/// Der Schlüsselbund liefert einen dort bereits gespeicherten Schlüssel nicht – etwa weil
/// er gesperrt ist.
/// </summary>
public sealed class KeyringUnavailableException : CryptographicException
{
	/// <summary>
	/// Deriving from CryptographicException means KeyringProtection.IsAvailable and Prepare treat a
	/// locked keychain like any other key failure.
	/// </summary>
	public KeyringUnavailableException(string message) : base(message)
	{
	}
}
