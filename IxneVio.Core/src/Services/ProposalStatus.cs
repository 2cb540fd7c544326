namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Where a proposal stands.</summary>
public enum ProposalStatus
{
    /// <summary>
    /// Open is the zero value; Confirmed and Discarded both count as handled.
    /// </summary>
    Open,
    Confirmed,
    Discarded
}
