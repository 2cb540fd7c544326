namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>How an event shows in someone's schedule.</summary>
public enum ShowAs
{
    /// <summary>
    /// Free is the zero value, so an event without a set value does not block time.
    /// </summary>
    Free,
    Tentative,
    Busy,
    OutOfOffice,
    WorkingElsewhere
}
