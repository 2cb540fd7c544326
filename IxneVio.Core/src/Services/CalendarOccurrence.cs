/*
 * Pairs one event with a concrete UTC start and end, deriving display-local times and a repeat
 * flag.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using MailKit;
using MailKit.Search;
using MimeKit;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed record CalendarOccurrence(CalendarEvent Event, DateTime StartUtc, DateTime EndUtc)
{
    /// <summary>
    /// All-day times skip zone conversion and only lose their UTC kind, so a midnight start keeps
    /// its date.
    /// </summary>
    public DateTime LocalStart => Event.AllDay ? DateTime.SpecifyKind(StartUtc, DateTimeKind.Unspecified) : StartUtc.ToLocalTime();

    public DateTime LocalEnd => Event.AllDay ? DateTime.SpecifyKind(EndUtc, DateTimeKind.Unspecified) : EndUtc.ToLocalTime();

    public bool IsRecurring => (Event.Recurrence is { Frequency: not 0 }) || Event.IsOccurrence;
}
