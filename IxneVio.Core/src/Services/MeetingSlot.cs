namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ein freier Zeitraum für eine Besprechung.</summary>
public readonly record struct MeetingSlot(DateTime Start, DateTime End);
