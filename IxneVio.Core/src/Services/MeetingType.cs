using System.Text.Json.Serialization;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Eine Art der Zusammenkunft – etwa im Haus, über Teams oder beim Gegenüber – mit eigener Dauer, eigenem
/// Ort und eigenem Pufferzeitraum. Die Art legt fest, ob der Termin online stattfindet und wo er steht.
/// </summary>
public sealed class MeetingType
{
	/// <summary>
	/// A fresh id per instance; a deserialized type keeps its saved id, which TypeId refers to.
	/// </summary>
	public string Id { get; set; } = Guid.NewGuid().ToString("N");

	public string Name { get; set; } = string.Empty;

	/// <summary>Handelt es sich um eine Online-Besprechung? Abgeleitet aus dem Ort, wird aber auch gespeichert.</summary>
	private OnlineMeetingProvider _online;

	/// <summary>
	/// The stored provider comes first and the location is consulted only through OrFromLocation,
	/// so a Teams location can still mark a type as online.
	/// </summary>
	public OnlineMeetingProvider Online { get => OnlineMeetings.OrFromLocation(_online, Location); set => _online = value; }

	/// <summary>Der Ort; aus ihm wird abgeleitet, ob der Termin online stattfindet.</summary>
	public string Location { get; set; } = string.Empty;

	public int DurationMinutes { get; set; }

	/// <summary>Pufferzeitraum vor dem Besprechungsbeginn.</summary>
	public int BeforeMinutes { get; set; }

	/// <summary>Pufferzeitraum nach dem Besprechungsende.</summary>
	public int AfterMinutes { get; set; }

	/// <summary>
	/// Shallow copy is enough because every member is a string, an int or an enum value.
	/// </summary>
	public MeetingType Clone() => (MeetingType)MemberwiseClone();

	public override string ToString() => Name;

	/// <summary>Die drei ursprünglichen Arten als Ausgangsbestand.</summary>
	public static List<MeetingType> Defaults() =>
	[
		new MeetingType { Name = L.T("Im Haus"), DurationMinutes = 60 },
		new MeetingType { Name = L.T("Teams"), Location = "Microsoft Teams", Online = OnlineMeetingProvider.Teams, DurationMinutes = 30 },
		new MeetingType { Name = L.T("Bei Ihnen"), DurationMinutes = 60, BeforeMinutes = 30, AfterMinutes = 30 }
	];
}
