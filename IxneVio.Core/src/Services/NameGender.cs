namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The gender used for gender-dependent <c>Sehr geehrt…r Frau/Herr</c> salutations.
/// </summary>
public enum NameGender
{
    /// <summary>
    /// Unknown is the zero value; with it, no gender-dependent salutation form can be chosen.
    /// </summary>
    Unknown,
    Male,
    Female,

    /// <summary>A first name marked diverse.</summary>
    Diverse
}
