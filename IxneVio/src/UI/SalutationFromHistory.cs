using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

using MimeKit;

using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Standardanrede fuer den Gespraechspartner einer Mail festlegen: der Absender, bei
/// eigenen Mails der erste Empfaenger; fuer diese Adresse oeffnet sich der
/// Standardanrede-Dialog.
/// </summary>
static class SalutationFromHistory
{
    /// <param name="message">Mail, aus der die Adresse stammt: beim Antworten der gerade geoeffnete Text</param>
    /// <param name="item">sonst der gemerkte Eintrag der Eintragsliste</param>
    public static async Task GenerateAsync(MainForm host, IWin32Window owner, MimeMessage? message, MailItem? item)
    {
        try
        {
            // Only the first From mailbox is used. Without an open message, the stored list entry
            // gives the sender instead.
            var mailbox = message?.From.Mailboxes.FirstOrDefault();
            string name = mailbox?.Name ?? item?.FromName ?? string.Empty;

            // Eigene Mail: dann gilt die Anrede dem ersten Empfaenger
            string address = (mailbox?.Address ?? item?.FromAddress ?? string.Empty).Trim();
            // If the sender is one of the user's own accounts, the first To recipient becomes the
            // conversation partner.
            if (await IsOwnAsync(host, address, item))
            {
                var to = message?.To.Mailboxes.FirstOrDefault();
                name = to?.Name ?? item?.To.FirstOrDefault()?.Name ?? string.Empty;
                address = (to?.Address ?? item?.To.FirstOrDefault()?.Address ?? string.Empty).Trim();
            }
            // No usable address means no dialog opens; this also covers mails without a recipient.
            if (address.Length == 0) return;

            await SalutationDialog.EditAsync(owner, host.Session, address, name);
        }
        #pragma warning disable CA1031
        catch (Exception ex) { Program.ShowError(T("Standardanrede generieren"), ex); }
        #pragma warning restore CA1031
    }

    /// <summary>
    /// Absender bin ich selbst, wenn die Adresse zu einem meiner Sendekonten oder dessen
    /// freigegebenen Postfaechern gehoert oder der Eintrag in Gesendet liegt.
    /// </summary>
    static async Task<bool> IsOwnAsync(MainForm host, string address, MailItem? item)
    {
        // The address is compared without case against each sending account and all of its shared
        // mailboxes.
        bool own = (await host.Session.Accounts.GetSendingAccountsAsync())
            .Any(a => string.Equals(a.EmailAddress, address, StringComparison.OrdinalIgnoreCase)
                   || a.AllSharedMailboxes.Any(s => string.Equals(s, address, StringComparison.OrdinalIgnoreCase)));
        if (own) return true;

        if (item is null) return false;
        var folder = await host.Session.Store.GetAsync<FolderItem>(Collections.Folders, item.FolderId);
        // A missing folder counts as not own, because null never equals Sent.
        return folder?.Special == SpecialFolder.Sent; // Fallback: Eintrag liegt in Gesendet
    }
}
