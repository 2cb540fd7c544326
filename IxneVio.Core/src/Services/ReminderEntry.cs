using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Einträge im Erinnerungsspeicher: ein Termin (mit der Ausprägung, die er anzeigt)
/// oder eine Aufgabe.
/// </summary>
public sealed class ReminderEntry
{
    public CalendarOccurrence? Occurrence { get; init; }
    public TaskItem? Task { get; init; }
    public DateTime DueUtc { get; init; }

    /// <summary>
    /// Occurrence takes precedence over Task. If neither is set, the subject is empty.
    /// </summary>
    public string Subject => Occurrence?.Event.Subject ?? Task?.Subject ?? string.Empty;

    /// <summary>Schlüssel, unter dem die Quittung und ein Aufschub gespeichert werden.</summary>
    public string Key => Occurrence is not null
        ? $"e:{Occurrence.Event.Id}:{Occurrence.StartUtc.Ticks}"
        : "t:" + Task!.Id;
}
