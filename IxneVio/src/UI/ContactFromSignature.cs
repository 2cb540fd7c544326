/*
 * Builds a contact from a message's signature, taking the selected text first, then the parsed
 * message, then the stored item's body. If the sender's address matches a stored contact, the user
 * chooses between extending that contact, creating a new one anyway, or cancelling. Otherwise the
 * parsed contact is placed in the default contacts folder and opened as new. Any exception is
 * reported through Program.ShowError.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Windows.Forms.Extensions;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Legt einen Kontakt aus der Unterschrift einer Nachricht an, sei es aus einer
/// markierten Textpassage oder aus dem ganzen Text.
/// Ist der Absender in den Adressbüchern bereits bekannt, wird der vorhandene
/// Kontakt vorgeschlagen statt doppelt angelegt.
/// </summary>
internal static class ContactFromSignature
{
    public static async Task CreateAsync(MainForm host, IWin32Window owner,
        MimeMessage? message, MailItem? item, string? selection)
    {
        try
        {
            // The parsed message's sender wins over the item's stored fields; with neither, name
            // and address become empty strings, never null.
            string name = message?.From.Mailboxes.FirstOrDefault()?.Name ?? item?.FromName ?? string.Empty;
            string mail = (message?.From.Mailboxes.FirstOrDefault()?.Address ?? item?.FromAddress ?? string.Empty).Trim();

            ContactItem? found;
            if (!string.IsNullOrWhiteSpace(selection))
            {
                // A selection must contain an email address to count, while a whole item body need
                // not.
                found = SignatureParser.Parse(selection!, name, mail, mustContainEmail: true);
            }
            else if (message is not null)
            {
                found = SignatureParser.FromMessage(message);
            }
            else if (item is not null)
            {
                found = SignatureParser.Parse(item.BodyText, name, mail, mustContainEmail: false);
            }
            else
            {
                // Without a selection, message or item there is nothing to parse, so it returns
                // silently.
                return;
            }

            // An empty or whitespace-only address skips the lookup, so no existing-contact dialog
            // appears.
            ContactItem? existing = mail.Length > 0
                ? await ContactForm.FindByEmailAsync(host, mail)
                : null;
            // UpdateExisting returns true for both Yes and Cancel, so only No falls through to
            // creating a new contact.
            if (existing is not null && UpdateExisting(host, owner, existing, found))
            {
                return;
            }

            // A null item passes a null account id to the folder lookup.
            FolderItem? folder = await host.Session.Items.GetDefaultFolderAsync(FolderKind.Contacts, accountId: item?.AccountId);
            if (folder is null)
            {
                return;
            }

            // The account comes from the chosen folder, not from the item.
            found.FolderId = folder.Id;
            found.AccountId = folder.AccountId;

            ContactForm.ShowNew(host, found);
        }
        catch (Exception ex)
        {
            Program.ShowError(WelnoTix.Localization.L.T("Kontakt aus Signatur erstellen"), ex);
        }
    }

    /// <summary>
    /// Ergänzt den vorhandenen Kontakt um die Angaben aus der Signatur und zeigt
    /// ihn an — ohne ihn zu speichern; übernommen wird erst beim ausdrücklichen Speichern.
    /// <returns>
    /// <c>false</c>, wenn stattdessen ein neuer Kontakt angelegt werden soll.
    /// </returns>
    /// </summary>
    private static bool UpdateExisting(MainForm host, IWin32Window owner, ContactItem existing, ContactItem found)
    {
        // Merging into a clone leaves the stored contact untouched when the user declines or
        // cancels; per the dialog text, conflicting values are listed but not taken over.
        ContactItem merged = ContactVisuals.Clone(existing);
        List<string> conflicts = [];
        List<string> filled = SignatureParser.FillEmpty(merged, found, conflicts);

        string nl = Environment.NewLine;
        string text = L.T("„{0}“ ist bereits als Kontakt gespeichert.{1}{2}", existing.FileAs, nl, nl);
        text += filled.Count > 0
            ? L.T("Aus der Signatur ergänzt würden:{0}  • {1}{2}{3}", nl, string.Join(nl + "  • ", filled), nl, nl)
            : L.T("Die Signatur enthält keine Angaben, die im Kontakt noch fehlen.{0}{1}", nl, nl);
        if (conflicts.Count > 0)
        {
            text += L.T("Abweichend (wird nicht übernommen, bitte im Formular prüfen):{0}  • {1}{2}{3}", nl, string.Join(nl + "  • ", conflicts), nl, nl);
        }
        text += L.T("Ja: vorhandenen Kontakt ergänzen und öffnen") + nl
            + L.T("Nein: trotzdem einen neuen Kontakt anlegen");

        DialogResult answer = MessageBox.Show(owner, text,
            L.T("Kontakt aus Signatur"),
            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (answer == DialogResult.No)
        {
            return false;
        }
        if (answer == DialogResult.Yes)
        {
            // With nothing to add, or with a form for this contact already open, the stored
            // contact is shown instead of the merged copy.
            if (filled.Count == 0
                || Application.OpenForms.OfType<ContactForm>().Any(f => f.ContactId == existing.Id))
            {
                ContactForm.ShowExisting(host, existing);
            }
            else
            {
                // The merged copy opens unsaved and is kept only if the user saves it.
                new ContactForm(host, merged, isNew: false).Show();
            }
        }
        // Cancel also returns true, so nothing further is opened.
        return true;
    }
}
