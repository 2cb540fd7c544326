namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The flag follow-up dates the context menu offers.</summary>
public enum FollowUp
{
    /// <summary>
    /// NoDate sets a flag without a due date; the other values give due dates relative to today.
    /// </summary>
    Today,
    Tomorrow,
    ThisWeek,
    NextWeek,
    NoDate
}
