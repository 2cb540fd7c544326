namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The classic sticky-note colors.
/// </summary>
public enum NoteColor
{
    /// <summary>
    /// Yellow is the zero value, so a note without a set color is yellow.
    /// </summary>
    Yellow,
    Blue,
    Green,
    Pink,
    Purple,
    White
}
