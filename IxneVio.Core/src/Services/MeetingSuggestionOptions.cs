using System.Text.Json.Serialization;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Optionen für Besprechungsvorschläge: Kalender, Ort, Zeitraum, Anzahl, Dauer, Besprechungsarten
/// und Arbeitszeit.
/// </summary>
public sealed class MeetingSuggestionOptions
{
	public List<string> CalendarIds { get; set; } = new List<string>();
	public string TargetCalendarId { get; set; } = string.Empty;
	public List<string> Locations { get; set; } = new List<string>();
	public string Location { get; set; } = string.Empty;

	/// <summary>Ist der Vorschlag online? Abgeleitet aus dem Ort, wird aber auch gespeichert.</summary>
	private OnlineMeetingProvider _online;

	public OnlineMeetingProvider Online { get => OnlineMeetings.OrFromLocation(_online, Location); set => _online = value; }
	public bool DoNotEnter { get; set; }
	public int StartDays { get; set; } = 1;
	public int RangeDays { get; set; } = 14;
	public int Count { get; set; } = 5;
	public int DurationMinutes { get; set; } = 60;

	/// <summary>Die Kennung der gewählten Besprechungsart.</summary>
	public string TypeId { get; set; } = string.Empty;

	/// <summary>Der Einleitungstext vor den Vorschlägen; fehlt er, setzt Resolve den Standardtext.</summary>
	public string? IntroText { get; set; }

	/// <summary>Der Schlusstext nach den Vorschlägen; fehlt er, setzt Resolve den Standardtext.</summary>
	public string? OutroText { get; set; }

	public List<MeetingType>? Types { get; set; }

	/// <summary>
	/// Die Arbeitszeit der Vorschläge; wird nicht mitgespeichert, sondern über Resolve gesetzt.
	/// </summary>
	[JsonIgnore]
	public List<WeeklyHours>? Hours { get; set; }

	/// <summary>Die freigegebenen Tage.</summary>
	[JsonIgnore]
	public List<DayOfWeek>? Days { get; set; }

	/// <summary>Der frühestmögliche Beginn in Minuten seit Mitternacht.</summary>
	[JsonIgnore]
	public int? FromMinutes { get; set; }

	/// <summary>Das späteste Ende in Minuten seit Mitternacht.</summary>
	[JsonIgnore]
	public int? ToMinutes { get; set; }

	public int BeforeMinutes { get; set; }

	public int AfterMinutes { get; set; }

	/// <summary>
	/// Eine Kopie; Listen, Arbeitszeit, Tage und Besprechungsarten werden neu angelegt.
	/// </summary>
	public MeetingSuggestionOptions Clone() => new MeetingSuggestionOptions
	{
		CalendarIds = CalendarIds.ToList(),
		TargetCalendarId = TargetCalendarId,
		DoNotEnter = DoNotEnter,
		StartDays = StartDays,
		RangeDays = RangeDays,
		Count = Count,
		DurationMinutes = DurationMinutes,
		Hours = Hours?.ToList(),
		Days = Days?.ToList(),
		FromMinutes = FromMinutes,
		ToMinutes = ToMinutes,
		Locations = Locations.ToList(),
		Location = Location,
		Online = Online,
		IntroText = IntroText,
		OutroText = OutroText,
		Types = Types?.Select(t => t.Clone()).ToList(),
		TypeId = TypeId,
		BeforeMinutes = BeforeMinutes,
		AfterMinutes = AfterMinutes
	};

	public MeetingSuggestionOptions Resolve(List<WeeklyHours> hours)
	{
		// Works on a clone so the stored options keep null texts and types and the resolved values
		// are never saved back.
		MeetingSuggestionOptions result = Clone();
		List<(int, int)> all = WorkHours.Days.SelectMany(d => WorkHours.Ranges(hours, d)).ToList();

		result.Hours = hours.ToList();
		// Keeps the order of WorkHours.Days and lists each day once, however many hour entries it
		// has.
		result.Days = WorkHours.Days.Where(d => hours.Any(h => h.Day == d)).ToList();
		// With no working ranges at all, suggestions fall back to 8:00 to 17:00, that is 480 to
		// 1020 minutes.
		result.FromMinutes = all.Count > 0 ? all.Min(r => r.Item1) : 8 * 60;
		// Uses the latest end across all days, so Monday 9:00–12:00 and Friday 13:00–18:00 give
		// 540 to 1080 minutes, even though no single day covers that span.
		result.ToMinutes = all.Count > 0 ? all.Max(r => r.Item2) : 17 * 60;

		// Only null is replaced; an empty text set on purpose stays empty.
		result.IntroText ??= MeetingSuggestions.DefaultIntro;
		result.OutroText ??= MeetingSuggestions.DefaultOutro;
		// Defaults are created only when no types are stored, so edited or emptied type lists
		// survive.
		result.Types ??= MeetingType.Defaults();
		return result;
	}
}
