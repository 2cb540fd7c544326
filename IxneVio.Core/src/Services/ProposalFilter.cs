namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Which side of the proposal list a query walks.</summary>
public enum ProposalFilter
{
    /// <summary>
    /// Open walks proposals still open, Handled the Confirmed or Discarded ones, and All both.
    /// </summary>
    Open,
    Handled,
    All
}
