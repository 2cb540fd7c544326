namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>Alle Profile plus die Angabe, welches beim nächsten Start geladen wird.</summary>
public class ProfileList
{
	/// <summary>
	/// Load may return an empty list; EnsureDefaultProfile fills it on first start.
	/// </summary>
	public List<MailProfile> Profiles { get; set; } = new();

	/// <summary>
	/// An empty or unknown ID falls back to the first profile in EnsureDefaultProfile.
	/// </summary>
	public string DefaultProfileId { get; set; } = string.Empty;

	/// <summary>Vor jedem Start nach dem Profil fragen.</summary>
	public bool AlwaysAsk { get; set; }

	/// <summary>Die gewählte Sprache – leer = vom System.</summary>
	public string Language { get; set; } = string.Empty;
}
