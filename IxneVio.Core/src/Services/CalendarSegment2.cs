using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ganztagsvorkommen im Ganztagsband — Spanne und Zeile.</summary>
public sealed class CalendarBandItem
{
    public required CalendarOccurrence Occurrence { get; init; }
    /// <summary>
    /// First and Last give the span of the item within the band; Row is assigned later so
    /// overlapping spans stack.
    /// </summary>
    public int First { get; init; }
    public int Last { get; init; }
    public int Row { get; set; }
}

/// <summary>Zeitband-Vorkommen in der Tagesansicht — Spalte innerhalb einer Gruppe sich überschneidender
/// Termine und Gesamtzahl der Spalten in dieser Gruppe.</summary>
public sealed class CalendarSegment
{
    public required CalendarOccurrence Occurrence { get; init; }
    public DateTime Start { get; init; }
    public DateTime End { get; init; }
    /// <summary>
    /// Column is zero-based within its overlap group, and Columns is 1 for an appointment that
    /// overlaps nothing.
    /// </summary>
    public int Column { get; set; }
    public int Columns { get; set; } = 1;
}
