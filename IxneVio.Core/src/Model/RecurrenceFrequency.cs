namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>How often an event repeats.</summary>
public enum RecurrenceFrequency
{
    /// <summary>No recurrence — a single event.</summary>
    None,

    /// <summary>
    /// Only the repeat unit is named here; None marks a single event.
    /// </summary>
    Daily,
    Weekly,
    Monthly,
    Yearly
}
