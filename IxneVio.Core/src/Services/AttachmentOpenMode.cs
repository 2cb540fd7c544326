namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>How an attachment is opened from a message.</summary>
public enum AttachmentOpenMode
{
    /// <summary>
    /// DoubleClick is the zero value and so the default when nothing is set.
    /// </summary>
    DoubleClick,
    SingleClick
}
