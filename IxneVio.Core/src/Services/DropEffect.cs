namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The effect a drop is offered with — the Win32 <c>DROPEFFECT</c> bits.</summary>
public enum DropEffect
{
    /// <summary>
    /// No explicit values are set, so Copy is 1 and Move is 2, the same as the DROPEFFECT bits.
    /// </summary>
    None,
    Copy,
    Move
}
