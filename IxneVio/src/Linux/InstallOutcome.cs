namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>How an install ended.</summary>
public enum InstallOutcome
{
	/// <summary>
	/// Zero is the default, so an unset outcome reads as Cancelled.
	/// </summary>
	Cancelled = 0,
	Restart = 1,
	Quit = 2,
}
