namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>How unread rows are marked in the message lists.</summary>
public enum UnreadMarker
{
    /// <summary>Accent bar and bold type.</summary>
    BarAndBold,

    /// <summary>Accent bar only.</summary>
    Bar,

    /// <summary>Bold type only.</summary>
    Bold
}
