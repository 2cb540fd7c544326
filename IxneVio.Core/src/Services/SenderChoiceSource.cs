namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Where a sender default came from.</summary>
public enum SenderChoiceSource
{
    /// <summary>A recipient address.</summary>
    Address,

    /// <summary>A recipient domain.</summary>
    Domain,

    /// <summary>A learned choice.</summary>
    Learned
}
