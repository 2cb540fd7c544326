namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>The importance (urgency) of a message — shown as an indicator in the list.</summary>
public enum Importance
{
    /// <summary>
    /// Normal is not the zero value: an unset Importance reads as Low, not Normal.
    /// </summary>
    Low,
    Normal,
    High
}
