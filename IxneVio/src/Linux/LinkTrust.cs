namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>How far a link is trusted.</summary>
public enum LinkTrust
{
	/// <summary>
	/// Zero is the default, so an unset trust falls back to asking.
	/// </summary>
	Ask = 0,
	Session = 1,
	Always = 2,
}
