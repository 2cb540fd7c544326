using Microsoft.Identity.Client.Extensions.Msal;

namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>
/// Der systemweite Schlüsselbund – und das Schloss darum, das alle Zugriffe dieses
/// Prozesses hintereinander ausführt.
/// </summary>
public static class PlatformKeyring
{
	/// <summary>
	/// A single permit means keychain access runs one caller at a time within this process, both
	/// sync and async. It does not coordinate with other processes.
	/// </summary>
	private static readonly SemaphoreSlim Gate = new(1, 1);

	/// <summary>Die Anwendungskennung der Geheimnisse im Schlüsselbund.</summary>
	private const string Application = "IxneVio";

	/// <summary>
	/// Die Lage eines Geheimnisses im Schlüsselbund: im Linux der Schlüsselbund unter der
	/// Anwendungskennung, im Mac der Dienst „WelnoTix.IxneVio“.
	/// </summary>
	public static StorageCreationPropertiesBuilder WithKeyring(
		this StorageCreationPropertiesBuilder builder, string entry) => builder
		.WithLinuxKeyring("at.welnotix.ixnevio", "default", "IxneVio – " + entry,
			new("Application", Application), new("Entry", entry))
		.WithMacKeyChain("WelnoTix.IxneVio", entry);

	/// <summary>Führt einen Schlüsselbund-Zugriff innerhalb des Schlosses aus.</summary>
	public static T Locked<T>(Func<T> access)
	{
		// This blocks the calling thread. Async callers should use LockedAsync so they do not hold
		// a thread while waiting.
		Gate.Wait();
		try { return access(); }
		finally { Gate.Release(); }
	}

	/// <summary>Dasselbe für asynchrone Zugriffe.</summary>
	public static async Task<T> LockedAsync<T>(Func<Task<T>> access)
	{
		// The gate is not reentrant, so an access that calls Locked or LockedAsync again will
		// deadlock.
		await Gate.WaitAsync().ConfigureAwait(false);
		try { return await access().ConfigureAwait(false); }
		finally { Gate.Release(); }
	}
}
