namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>The flag status of a message. Synced per protocol where supported.</summary>
public enum FlagStatus
{
    /// <summary>
    /// Completed is its own state, so a finished flag stays distinct from a message that was never
    /// flagged.
    /// </summary>
    None,
    Flagged,
    Completed
}
