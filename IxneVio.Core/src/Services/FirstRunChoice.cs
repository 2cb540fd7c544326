namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>What the first run chose to set up.</summary>
public enum FirstRunChoice
{
	/// <summary>
	/// Zero is the enum's default, so an unset choice reads as None.
	/// </summary>
	None = 0,
	Account = 1,
	Settings = 2,
	Program = 3,
}
