using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Die Ansichten der Kalenderfläche.</summary>
public enum CalendarViewMode
{
	Day,
	WorkWeek,
	Week,
	Month
}

/// <summary>Ein Termin der Kalenderfläche wurde geöffnet.</summary>
public sealed class CalendarOccurrenceEventArgs(CalendarOccurrence occurrence) : EventArgs
{
	public CalendarOccurrence Occurrence { get; } = occurrence;
}

/// <summary>Ein Zeitraum der Kalenderfläche soll einen neuen Termin bekommen.</summary>
public sealed class CalendarRangeEventArgs(DateTime start, DateTime end, bool allDay) : EventArgs
{
	public DateTime Start { get; } = start;
	public DateTime End { get; } = end;
	public bool AllDay { get; } = allDay;
}

/// <summary>Ein Termin wurde auf der Kalenderfläche verschoben oder in der Länge gezogen.</summary>
public sealed class OccurrenceMovedEventArgs(CalendarOccurrence occurrence, DateTime newStart, DateTime newEnd, bool resized) : EventArgs
{
	public CalendarOccurrence Occurrence { get; } = occurrence;
	public DateTime NewStart { get; } = newStart;
	public DateTime NewEnd { get; } = newEnd;
	public bool Resized { get; } = resized;
}
