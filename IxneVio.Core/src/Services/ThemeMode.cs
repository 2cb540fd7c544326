namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Light is the zero value and so the theme used when nothing is set.
/// </summary>
public enum ThemeMode
{
    Light,
    Dark,

    /// <summary>Follows the system setting.</summary>
    System
}
