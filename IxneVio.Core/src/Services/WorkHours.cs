using WelnoTix.Booking;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Kapselt die <see cref="WeeklyHours"/> (Rangliste in <see cref="AppOptions.WorkHours"/>) – die Arbeitszeiten.
/// </summary>
public static class WorkHours
{
	/// <summary>Die Reihenfolge des Workweeks (Montag zuerst, wie in Deutschland/Outlook).</summary>
	public static readonly DayOfWeek[] Days =
	{
		DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday,
		DayOfWeek.Saturday, DayOfWeek.Sunday,
	};

	/// <summary>Ein Tag als lesbares Regelband, z. B. „11:00-13:00, 14:00-19:00“.</summary>
	public static string Format(IEnumerable<WeeklyHours> hours, DayOfWeek day)
		=> string.Join(", ", hours.Where(h => h.Day == day).Select(h => h.From + "-" + h.To));

	/// <summary>
	/// Liest ein Regelband („11:00-13:00, 14:00-19:00“) eines Tages. Zeiten bis 24:00 für
	/// Tagesende. Bei falscher Eingabe liegt die fehlerhafte Angabe in <paramref name="bad"/>.
	/// </summary>
	public static bool TryParse(DayOfWeek day, string? text, List<WeeklyHours> into, out string bad)
	{
		// An empty or null text yields true with nothing added, so a day can be cleared; on
		// failure, ranges parsed before the bad part stay in the list.
		bad = string.Empty;
		foreach (var part in (text ?? string.Empty).Split([',', ';'],
			StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
		{
			// Both hyphen and en dash separate the edges, and a part with more than one separator
			// counts as bad.
			var edges = part.Split(['-', '–'], StringSplitOptions.TrimEntries);
			// Zero-length or reversed windows such as "13:00-13:00" or "14:00-11:00" are rejected.
			if (edges.Length != 2
				|| !WeeklyHours.TryParseTime(edges[0], out var from)
				|| !WeeklyHours.TryParseTime(edges[1], out var to)
				|| to <= from)
			{
				bad = part;
				return false;
			}
			// Times are re-formatted, so "9:00" is stored the same way FormatTime would write it.
			into.Add(new WeeklyHours { Day = day, From = FormatTime(from), To = FormatTime(to) });
		}
		return true;
	}

	/// <summary>Eine Zeit als HH:mm – 24:00 als Tagesende.</summary>
	public static string FormatTime(TimeSpan time) => time.TotalHours >= 24
		? "24:00"
		: time.ToString(@"hh\:mm", System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>Die Zeitfenster eines Tages in Minuten – aufsteigend, ungültige ausgelassen.</summary>
	public static List<(int From, int To)> Ranges(IEnumerable<WeeklyHours> hours, DayOfWeek day)
	{
		var ranges = new List<(int From, int To)>();
		foreach (var h in hours.Where(h => h.Day == day))
		{
			// Windows that fail to parse or are empty are skipped silently here, unlike in
			// TryParse.
			if (WeeklyHours.TryParseTime(h.From, out var from)
				&& WeeklyHours.TryParseTime(h.To, out var to) && to > from)
				ranges.Add(((int)from.TotalMinutes, (int)to.TotalMinutes));
		}
		// Sorting by start lets Same compare two sets of hours regardless of the order they were
		// stored in.
		return ranges.OrderBy(r => r.From).ToList();
	}

	/// <summary>Ob zwei Regelbänder dieselben Zeiten meinen.</summary>
	public static bool Same(IEnumerable<WeeklyHours> a, IEnumerable<WeeklyHours> b)
		=> Days.All(d => Ranges(a, d).SequenceEqual(Ranges(b, d)));

	/// <summary>
	/// Die Arbeitszeiten des Profils – ohne eigenes Regelband aus der gespeicherten
	/// Tagesspanne und den Arbeitstagen (Montag zuerst).
	/// </summary>
	public static List<WeeklyHours> Of(AppOptions options)
	{
		// An existing list, even an empty one, takes precedence over the older settings; the copy
		// stops callers from changing the options in place.
		if (options.WorkHours != null)
			return options.WorkHours
				.Select(h => new WeeklyHours { Day = h.Day, From = h.From, To = h.To })
				.ToList();
		// The start is clamped to 0..23 and the end to 1..24, so 25 becomes "24:00". The end is
		// not forced past the start.
		var from = $"{Math.Clamp(options.WorkDayStartHour, 0, 23):00}:00";
		var to = $"{Math.Clamp(options.WorkDayEndHour, 1, 24):00}:00";
		return Days.Where(options.WorkDays.Contains)
			.Select(d => new WeeklyHours { Day = d, From = from, To = to })
			.ToList();
	}

	/// <summary>
	/// Speichert ein Regelband – inklusive der Rückwärtskompatibilität: Die Tagesspanne
	/// liegt über alle Zeitfenster, die Arbeitstage sind die Tage mit einer Regel.
	/// </summary>
	public static void Set(AppOptions options, List<WeeklyHours> hours)
	{
		options.WorkHours = hours;
		// Working days follow the order of Days, not the order of the input.
		options.WorkDays = Days.Where(d => hours.Any(h => h.Day == d)).ToList();
		var ranges = Days.SelectMany(d => Ranges(hours, d)).ToList();
		if (ranges.Count == 0)
			return; // Keine gültige Zeit: die übrigen Einstellungen bleiben
		// The start is rounded down and the end rounded up to whole hours: 08:30-17:15 gives 8 and
		// 18.
		options.WorkDayStartHour = Math.Clamp(ranges.Min(r => r.From) / 60, 0, 23);
		// The lower bound keeps the end at least one hour after the start, even for a window that
		// ends on the start hour.
		options.WorkDayEndHour = Math.Clamp((ranges.Max(r => r.To) + 59) / 60,
			options.WorkDayStartHour + 1, 24);
	}

	/// <summary>
	/// Gibt die Arbeitszeiten für eine Auswertung/den Kalender: Sind Buchungen aktiv und hat
	/// die Buchungsseite eigene Zeiten, deren Zeiten, sonst die des Profils.
	/// </summary>
	public static async Task<List<WeeklyHours>> ForAppointmentsAsync(Storage.IMailStore store,
		AppOptions options)
	{
		var settings = await BookingSettings.LoadAsync(store).ConfigureAwait(false);
		// The booking page's hours are used only if there is at least one entry; otherwise the
		// profile's hours apply.
		return settings.Enabled && settings.HasOwnHours(options) && settings.Page.Hours.Count > 0
			? settings.Page.Hours.ToList()
			: Of(options);
	}
}
