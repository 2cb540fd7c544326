namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The detected form of address — German informal (Du) or formal (Sie);
/// <see cref="Unknown" /> when none was detected.
/// </summary>
public enum AddressForm
{
    /// <summary>
    /// Unknown is the zero value, so an unset form means that none was detected.
    /// </summary>
    Unknown,
    Du,
    Sie
}
