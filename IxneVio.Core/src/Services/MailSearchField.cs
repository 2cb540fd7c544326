namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Which message parts the quick search looks into.</summary>
[Flags]
public enum MailSearchField
{
    /// <summary>
    /// These are bit flags that combine with |. All is 63, every part, and None searches nothing. A
    /// new part needs the next power of two and must be added to All.
    /// </summary>
    None = 0,
    From = 1,
    /// <summary>To and Cc.</summary>
    To = 2,
    Subject = 4,
    Body = 8,

    /// <summary>File names.</summary>
    Attachments = 16,

    /// <summary>Window-marker objects.</summary>
    Alias = 32,
    All = From | To | Subject | Body | Attachments | Alias
}
