namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>How categories are shown in the message lists.</summary>
public enum CategoryDisplay
{
    /// <summary>
    /// Dots is the zero value and so the default when nothing is set.
    /// </summary>
    Dots,
    RowColor
}
