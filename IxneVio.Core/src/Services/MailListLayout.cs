namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>How each mail list row (message lists, the view list) is laid out.</summary>
public enum MailListLayout
{
    /// <summary>Two or three text lines: from / subject / preview.</summary>
    Compact,

    /// <summary>One line: subject first, the preview faded after it.</summary>
    SingleLine,

    /// <summary>Chosen per folder.</summary>
    Automatic
}
