namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Which part of an appointment an edit applies to.</summary>
public enum AppointmentEditMode
{
    /// <summary>
    /// Single is a lone appointment; Series and Occurrence apply to recurring ones.
    /// </summary>
    Single,
    Series,
    Occurrence
}
