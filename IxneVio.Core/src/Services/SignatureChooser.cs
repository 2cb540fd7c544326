using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Die Signatur-Vorwahl im Sendefenster je Konto —
/// Vorwahl der Antwortsignatur bei Antworten,
/// die Neue-Signatur-Option und die Erstmail-Regel.
/// </summary>
public sealed class SignatureChooser
{
    private readonly ProfileSession _session;

    /// <summary>
    /// Je Adresse, ob schon Post an sie gesendet wurde.
    /// </summary>
    private readonly Dictionary<string, bool> _sentTo = new(StringComparer.OrdinalIgnoreCase);

    public SignatureChooser(ProfileSession session, List<SignatureItem> signatures)
    {
        _session = session;
        Signatures = signatures;
    }

    /// <summary>
    /// All signatures of the account.
    /// </summary>
    public List<SignatureItem> Signatures { get; }

    /// <summary>
    /// Die vorgewählte Signatur für eine Absenderadresse.
    /// Bei Antworten gilt die Antwortsignatur — ist die Option gesetzt
    /// und geht die Mail an jemanden, dem noch nie geschrieben wurde,
    /// stattdessen die Signatur für neue Mails.
    /// </summary>
    /// <returns>
    /// HTML of the chosen signature,
    /// or <c>null</c> when none matches.
    /// </returns>
    public async Task<string?> DefaultSignatureAsync(
        MailAccount account,
        string address,
        bool reply,
        IReadOnlyList<AddressInfo> to)
    {
        (string idNew, string idReply) = account.SignatureIdsFor(address);
        // The first-mail check runs only for replies whose two signatures differ, so the options
        // are not loaded and sent mail is not searched otherwise.
        if (reply && idReply != idNew
            && (await AppOptions.LoadAsync(_session.Store).ConfigureAwait(false)).AutoSignature
            && await IsFirstMailAsync(to).ConfigureAwait(false))
            reply = false;
        string id = reply ? idReply : idNew;
        return Signatures.FirstOrDefault(s => s.Id == id)?.Html;
    }

    private async Task<bool> IsFirstMailAsync(IReadOnlyList<AddressInfo> to)
    {
        foreach (string address in to.Select(c => c.Address.Trim())
            .Where(a => a.Contains('@')))
        {
            // Results are cached per address for the lifetime of this chooser, so each address is
            // searched at most once.
            if (!_sentTo.TryGetValue(address, out bool sent))
            {
                try
                {
                    sent = await Task.Run(() => _session.Mail.HasSentToAsync(address))
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(
                        "Gesendete Nachrichten an " + address + " suchen",
                        ex);
                    // A failed search counts as already written to, so an error never switches to
                    // the new-mail signature.
                    sent = true;
                }

                _sentTo[address] = sent;
            }

            // One recipient never written to is enough to treat the mail as a first mail.
            if (!sent)
                return true;
        }

        // An empty list, or one without any "@" address, is never a first mail.
        return false;
    }
}
