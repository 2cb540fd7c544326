using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Reads one configured address source into a common table.</summary>
public interface IPhoneSourceReader
{
    /// <summary>
    /// Reads one source into a PhoneSourceData table. The session supplies the profile context, and
    /// the token cancels long reads.
    /// </summary>
    Task<PhoneSourceData> ReadAsync(ProfileSession session, PhoneSource source, CancellationToken ct);
}
