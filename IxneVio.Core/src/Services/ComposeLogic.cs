using MimeKit;
using WelnoTix.Localization;
using MailKit;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Verfasst- und Antwort-Logik als UI-neutrale Dienste.
/// </summary>
public static class ComposeLogic
{
    /// <summary>
    /// Konto zu einer Absenderadresse, per Hauptadresse oder Zweit-/Alias-Adresse
    /// („Senden als“).
    /// </summary>
    public static MailAccount? AccountOf(IReadOnlyList<MailAccount> accounts, string address) =>
        accounts.FirstOrDefault(a => string.Equals(a.EmailAddress, address, StringComparison.OrdinalIgnoreCase))
        ?? accounts.FirstOrDefault(a => a.HasSenderAddress(address));

    /// <summary>
    /// Das Konto zur Absenderadresse, sonst das erste Konto.
    /// </summary>
    public static MailAccount? SendingAccount(IReadOnlyList<MailAccount> accounts, string? fromAddress) =>
        AccountOf(accounts, fromAddress) ?? accounts.FirstOrDefault();

    /// <summary>
    /// Einträge des „Von“-Auswahlmenüs: die Hauptadressen, die „Senden als“-Adressen und
    /// bei Microsoft-365-Konten die gemeinsamen Postfächer ohne Anzeigenamen.
    /// </summary>
    public static List<AddressInfo> FromAddresses(
        IReadOnlyList<MailAccount> accounts) => accounts
        .Select(a => new AddressInfo(a.SenderName, a.EmailAddress))
        .Concat(accounts.SelectMany(a => a.AllAliases.Select(s => new AddressInfo(a.SenderName, s))))
        .Concat(accounts.Where(a => a.Kind == AccountKind.Microsoft365)
            .SelectMany(a => a.AllSharedMailboxes.Select(s => new AddressInfo(string.Empty, s))))
        .ToList();

    /// <summary>
    /// Absenderkonto und „Von“-Adresse: die gewünschte Adresse, sofern ein Konto sie führt,
    /// sonst die Hauptadresse des vorgegebenen Kontos. Gemeinsame Postfächer erscheinen
    /// ohne Anzeigenamen.
    /// </summary>
    public static (MailAccount Account, AddressInfo From) ResolveSender(
        IReadOnlyList<MailAccount> accounts, MailAccount? from, string? fromAddress)
    {
        // A requested address is kept only if some account owns it. The given account is checked
        // first, so an address owned by several accounts stays with the current one.
        if (fromAddress is not null)
        {
            MailAccount? resolved = from?.HasSenderAddress(fromAddress) is true
                ? from : AccountOf(accounts, fromAddress);
            if (resolved is not null)
            {
                from = resolved;
            }
            else
            {
                // No account owns the address, so it is dropped and the given account's main
                // address is used below.
                fromAddress = null;
            }
        }
        if (from is null)
        {
            // With no matching account and none given, both tuple parts are null despite the
            // non-nullable types. Callers have to test Account before using it.
            return (null!, null!);
        }
        string address = fromAddress ?? from.EmailAddress;
        // An alias takes precedence over a shared mailbox with the same address. Only a pure
        // shared mailbox loses the display name. Both sets are matched against the lowercased
        // address.
        bool group = !from.AllAliases.Contains(address.ToLowerInvariant())
            && from.AllSharedMailboxes.Contains(address.ToLowerInvariant());
        return (from, new AddressInfo(group ? string.Empty : from.SenderName, address));
    }

    /// <summary>
    /// Alle eigenen Adressen: Hauptadressen, „Senden als“-Adressen und gemeinsame Postfächer.
    /// </summary>
    public static HashSet<string> OwnAddresses(IReadOnlyList<MailAccount> accounts) =>
    [
        .. accounts.Select(a => a.EmailAddress.ToLowerInvariant()),
        .. accounts.SelectMany(a => a.AllAliases),
        .. accounts.SelectMany(a => a.AllSharedMailboxes),
    ];

    /// <summary>
    /// Das Konto für eine Antwort: das Konto, bei dem die Vorlage liegt, sonst eines, dessen
    /// Adresse unter „An“ oder „Cc“ der Vorlage steht.
    /// </summary>
    public static MailAccount? ReplyAccount(IReadOnlyList<MailAccount> accounts, MailItem item,
        MimeMessage original) =>
        accounts.FirstOrDefault(a => a.Id == item.AccountId)
        ?? accounts.FirstOrDefault(a => original.To.Mailboxes.Concat(original.Cc.Mailboxes)
            .Any(m => string.Equals(m.Address, a.EmailAddress, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Empfänger einer Antwort als „An“- und „Cc“-Liste, doppelte „An“-Adressen ohne Groß-/
    /// Kleinbeachtung weggefiltert. Das Ziel ist die Antwortanschrift der Vorlage, sonst
    /// der Absender; „Allen antworten“ nimmt die eigenen Adressen heraus (<paramref
    /// name="ownAddresses"/>).
    /// </summary>
    public static (List<AddressInfo> To, List<AddressInfo> Cc) ReplyRecipients(MimeMessage original,
        bool replyAll, ISet<string> ownAddresses)
    {
        // Reply-To takes precedence over From. With several Reply-To mailboxes, all of them become
        // recipients.
        List<AddressInfo> to = original.ReplyTo.Mailboxes.Any()
            ? original.ReplyTo.Mailboxes.Select(Address).ToList()
            : original.From.Mailboxes.Select(Address).ToList();
        List<AddressInfo> cc = [];
        if (replyAll)
        {
            // Own addresses are removed only for "reply all". A plain reply to a message sent from
            // an own address keeps that address.
            to.AddRange(original.To.Mailboxes.Where(m => !ownAddresses.Contains(m.Address.ToLowerInvariant())).Select(Address));
            cc.AddRange(original.Cc.Mailboxes.Where(m => !ownAddresses.Contains(m.Address.ToLowerInvariant())).Select(Address));
        }
        // Only "To" is deduplicated. The first occurrence wins and order is kept, so a Reply-To
        // entry beats the same address from the original "To". "Cc" may still repeat a "To"
        // address.
        to = to.GroupBy(c => c.Address.ToLowerInvariant()).Select(g => g.First()).ToList();
        return (to, cc);
    }

    /// <summary>
    /// Wählt die Absenderadresse für eine Antwort. Ohne Empfängerliste gilt der Eingangsort
    /// der Vorlage; mit Empfängerliste zuerst die Absenderwahl zu den Empfängern, dann der
    /// Eingangsort, zuletzt die Absenderwahl im zweiten Durchgang.
    /// </summary>
    public static async Task<string?> ReplySenderAddressAsync(
        ProfileSession session, MailItem item, MimeMessage original, MailAccount? account,
        IEnumerable<AddressInfo>? to = null)
    {
        // Without a recipient list only the folder or alias of the original decides.
        if (to is null)
        {
            return await ReceivedAtAddressAsync(session, item, original, account).ConfigureAwait(false);
        }
        List<string> recipients = [.. to.Select(a => a.Address)];
        List<MailAccount> accounts = await session.Accounts.GetSendingAccountsAsync().ConfigureAwait(false);
        // The first pass (true) runs before the received-at check. The second pass (false) runs
        // only when neither of the first two gives an address.
        var shared = await session.SenderChoices.ForRecipientsAsync(recipients, accounts, true).ConfigureAwait(false);
        if (shared is not null)
        {
            return shared.FromAddress;
        }
        string? receivedAt = await ReceivedAtAddressAsync(session, item, original, account).ConfigureAwait(false);
        return receivedAt ?? (await session.SenderChoices.ForRecipientsAsync(recipients, accounts, false).ConfigureAwait(false))?.FromAddress;
    }

    /// <summary>
    /// Eingangsort der Vorlage: das Postfach ihres Ordners, bei Gruppenpostfächern null.
    /// Ohne Postfach antwortet das Konto mit dem ersten eigenen Alias unter den Empfängern,
    /// soweit es nicht selbst mit seiner Hauptadresse Empfänger ist.
    /// </summary>
    private static async Task<string?> ReceivedAtAddressAsync(
        ProfileSession session, MailItem item, MimeMessage original, MailAccount? account)
    {
        string? mailbox = (await session.Store.GetAsync<FolderItem>(
            Collections.Folders, item.FolderId).ConfigureAwait(false))?.Mailbox;
        // The folder's mailbox takes precedence over any address found in the headers.
        if (!string.IsNullOrEmpty(mailbox))
        {
            // Group mailboxes give null, so the caller falls back to another sender choice.
            return Sync.GraphConnector.IsGroupMailbox(mailbox) ? null : mailbox;
        }
        if (account is null)
        {
            return null;
        }
        List<string> recipients = [.. original.To.Mailboxes.Concat(original.Cc.Mailboxes)
            .Concat(original.Bcc.Mailboxes).Select(m => m.Address.ToLowerInvariant())];
        // The main address is among the recipients, so null leaves the account's main address as
        // sender and no alias is picked.
        if (recipients.Contains(account.EmailAddress.ToLowerInvariant()))
        {
            return null;
        }
        // Picks the first alias in the account's order that was a recipient, including Bcc.
        return account.AllAliases.FirstOrDefault(recipients.Contains);
    }

    /// <summary>Entwurf aus einer vorhandenen Nachricht.</summary>
    public static ComposeDraft DraftFrom(MimeMessage message, bool withBcc = true)
    {
        ComposeDraft draft = new()
        {
            To = message.To.Mailboxes.Select(Address).ToList(),
            Cc = message.Cc.Mailboxes.Select(Address).ToList(),
            Bcc = withBcc ? message.Bcc.Mailboxes.Select(Address).ToList() : [],
            Subject = message.Subject ?? string.Empty,
            Body = MessageRenderer.InnerBody(message),
            Attachments = [.. MessageMapper.AttachmentsOf(message).Select(AttachmentOf)],
            ReplyTo = message.ReplyTo.Mailboxes.Select(Address).FirstOrDefault(),
            RequestReadReceipt = message.Headers.Contains("Disposition-Notification-To"),
            RequestDeliveryReceipt = message.Headers.Contains("Return-Receipt-To"),
            Importance = message.Priority switch
            {
                MessagePriority.NonUrgent => Importance.Low,
                MessagePriority.Urgent => Importance.High,
                _ => Importance.Normal,
            },
        };
        return draft;
    }

    /// <summary>
    /// Entwurfsanhang aus einem MIME-Teil.
    /// </summary>
    public static ComposeAttachment AttachmentOf(MimeEntity entity)
    {
        using MemoryStream memory = new();
        if (entity is MimePart part)
        {
            // A part without content gives an empty byte array instead of failing.
            part.Content?.DecodeTo(memory);
        }
        else if (entity is MessagePart message)
        {
            // An embedded message is written out whole, headers included, so it can be attached
            // again as message/rfc822.
            message.Message?.WriteTo(memory);
        }
        return new ComposeAttachment
        {
            FileName = MessageMapper.AttachmentName(entity),
            ContentType = entity.ContentType?.MimeType,
            Content = memory.ToArray(),
        };
    }

    /// <summary>
    /// Die Vorlage als .eml-Anhang.
    /// </summary>
    public static ComposeAttachment AsEmlAttachment(MimeMessage original) =>
        new()
        {
            FileName = SafeFileName(original.Subject) + ".eml",
            ContentType = "message/rfc822",
            Content = MessageMapper.ToBytes(original),
        };

    /// <summary>
    /// Bereinigter Dateiname, höchstens 80 Zeichen.
    /// </summary>
    public static string SafeFileName(string? name)
    {
        string safe = FileNames.Sanitize(
            string.IsNullOrWhiteSpace(name) ? L.T("Nachricht") : name, '_');
        // Cuts after sanitising. A 100-character subject keeps its first 80 characters, so with
        // ".eml" the name has 84.
        return safe.Length <= 80 ? safe : safe[..80];
    }

    /// <summary>
    /// Zerlegt einen mailto:-Link in Empfänger, Betreff und Text.
    /// </summary>
    public static MailtoRequest ParseMailto(string mailto)
    {
        static List<AddressInfo> Addresses(string value) => [.. value
            .Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(l => new AddressInfo(string.Empty, l))];

        // The 7 is the length of "mailto:". Without the prefix the whole string is treated as the
        // address part.
        string rest = mailto.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)
            ? mailto[7..] : mailto;
        // Split at the first '?' only, so a later '?' stays inside the query values.
        string[] parts = rest.Split('?', 2);
        // The address part is unescaped before splitting, so an encoded comma or semicolon also
        // separates addresses.
        List<AddressInfo> to = Addresses(Uri.UnescapeDataString(parts[0]));
        List<AddressInfo> cc = [];
        List<AddressInfo> bcc = [];
        string? subject = null;
        string? bodyHtml = null;
        if (parts.Length > 1)
        {
            foreach (string pair in parts[1].Split('&'))
            {
                string[] field = pair.Split('=', 2);
                // '+' becomes a space before unescaping, so an encoded "%2B" still ends up as a
                // literal plus. A key without '=' gets an empty value.
                string value = field.Length > 1
                    ? Uri.UnescapeDataString(field[1].Replace('+', ' ')) : string.Empty;
                // Unknown keys are ignored. A repeated subject or body overwrites the earlier one,
                // while repeated address keys add to the lists.
                switch (field[0].ToLowerInvariant())
                {
                    case "subject":
                        subject = value;
                        break;
                    case "body":
                        // The plain-text body is converted to HTML, so the request carries HTML
                        // only.
                        bodyHtml = HtmlUtil.FromText(value);
                        break;
                    case "to":
                        to.AddRange(Addresses(value));
                        break;
                    case "cc":
                        cc.AddRange(Addresses(value));
                        break;
                    case "bcc":
                        bcc.AddRange(Addresses(value));
                        break;
                }
            }
        }
        return new MailtoRequest(to, cc, bcc, subject, bodyHtml);
    }

    /// <summary>
    /// Baut die MIME-Nachricht; Antworten erhalten In-Reply-To und References der Vorlage.
    /// </summary>
    public static MimeMessage BuildMime(
        ComposeDraft draft, MailAccount account, ComposeContext context)
    {
        // Fills the display name on the draft itself, so the change stays on the draft after
        // building.
        if (string.IsNullOrWhiteSpace(draft.From.Name))
        {
            draft.From = new AddressInfo(account.SenderName, draft.From.Address);
        }
        MimeMessage message = draft.Build();
        // Forwards and originals without a Message-ID get no threading headers.
        if (context.OriginalMessage is { } original && !context.Forward
            && !string.IsNullOrEmpty(original.MessageId))
        {
            message.InReplyTo = original.MessageId;
            foreach (string reference in original.References)
            {
                message.References.Add(reference);
            }
            // The original's own ID is appended after its References, so the chain ends with the
            // message being answered.
            message.References.Add(original.MessageId);
        }
        return message;
    }

    /// <summary>
    /// Versenden: Einreihung, Entwurfslöschung, Antwortmarkierung, Vermerk der
    /// Terminvorschläge sowie Lernen aus dem Text und der Absenderwahl.
    /// </summary>
    public static async Task SendAsync(ProfileSession session, MailAccount account,
        ComposeDraft draft, ComposeContext context)
    {
        MimeMessage message = BuildMime(draft, account, context);
        // Queued before the draft is deleted. If queueing throws, the draft and all later steps
        // are left untouched.
        await session.Mail.QueueSendAsync(account, message).ConfigureAwait(false);
        if (await SavedDraftAsync(session, context).ConfigureAwait(false) is { } saved)
        {
            // The second argument is passed as true. The saved draft is removed only after the
            // message is queued.
            await session.Mail.DeleteAsync([saved], true).ConfigureAwait(false);
        }
        if (context.Original is not null)
        {
            await session.Mail.MarkRepliedAsync(context.Original, context.Forward).ConfigureAwait(false);
        }
        // Every forwarded item is marked as forwarded, independent of context.Forward.
        foreach (MailItem forwarded in context.ForwardedItems)
        {
            await session.Mail.MarkRepliedAsync(forwarded, true).ConfigureAwait(false);
        }
        if (context.Proposals.Count > 0)
        {
            await MarkProposalsSentAsync(session, draft, context.Proposals).ConfigureAwait(false);
        }
        await Citations.LearnAsync(session, draft.Body).ConfigureAwait(false);
        IReadOnlyList<MailAccount> accounts = await session.Accounts.GetSendingAccountsAsync().ConfigureAwait(false);
        HashSet<string> own = OwnAddresses(accounts);
        // Learns only external "To" recipients. Own addresses are compared trimmed and lowercased.
        await session.SenderChoices.LearnAsync(draft.From.Address,
            draft.To.Select(a => a.Address).Where(a => !own.Contains(a.Trim().ToLowerInvariant()))).ConfigureAwait(false);
    }

    /// <summary>
    /// Dem Entwurfsordner übergeben (ersetzt den vorigen Zwischenstand).
    /// </summary>
    public static async Task SaveDraftAsync(ProfileSession session,
        IReadOnlyList<MailAccount> accounts, ComposeDraft draft, ComposeContext context)
    {
        // Without any sending account the draft goes to the local account, so saving does not fail
        // for lack of an account.
        MailAccount account = SendingAccount(accounts, draft.From.Address)
            ?? await session.Accounts.GetLocalAccountAsync().ConfigureAwait(false);
        MimeMessage message = BuildMime(draft, account, context);
        // Storing the returned draft lets the next save, or the send, replace this copy instead of
        // adding a new one.
        context.Draft = await session.Mail.SaveDraftAsync(account, message,
            await SavedDraftAsync(session, context).ConfigureAwait(false)).ConfigureAwait(false);
    }

    /// <summary>
    /// The saved draft as the store holds it now: the sync sets the server's id there once the
    /// append is through, not on the object kept in the context, and a delete without that id
    /// never reaches the server.
    /// </summary>
    private static async Task<MailItem?> SavedDraftAsync(ProfileSession session, ComposeContext context)
        => context.Draft is null ? null
            : await session.Store.GetAsync<MailItem>(Collections.Messages, context.Draft.Id).ConfigureAwait(false)
              ?? context.Draft;

    /// <summary>
    /// Vermerkt die bearbeiteten Terminvorschläge beim Versenden als versendet.
    /// </summary>
    private static Task MarkProposalsSentAsync(
        ProfileSession session, ComposeDraft draft, IReadOnlyCollection<string> proposals) =>
        MarkProposalsSentAsync(session, draft.Subject,
            draft.To.Select(c => (c.Address, c.Name)), draft.Cc.Select(c => (c.Address, c.Name)), proposals);

    /// <summary>
    /// Vermerkt Versandzeit, Betreff und Teilnehmer an den Terminvorschlägen, trägt sie
    /// mit Vorbehalt ein und überträgt die Entscheidungen an den Terminserver.
    /// </summary>
    public static async Task MarkProposalsSentAsync(
        ProfileSession session, string? subject, IEnumerable<(string Address, string Name)> to,
        IEnumerable<(string Address, string Name)> cc, IReadOnlyCollection<string> proposals)
    {
        List<Attendee> attendees = MeetingProposal.AttendeesFrom(to, cc);
        await MeetingProposalList.UpdateAsync(session.Store, list =>
        {
            // Proposals whose IDs are not in the stored list are skipped here. They are still
            // passed on below.
            foreach (MeetingProposal proposal in list.Items.Where(p => proposals.Contains(p.Id)))
            {
                proposal.SentUtc = DateTime.UtcNow;
                proposal.Subject = subject;
                proposal.Attendees = attendees;
            }
        }).ConfigureAwait(false);
        // Vorschläge mit Vorbehalt eintragen
        foreach (string proposalId in proposals)
        {
            // A failure for one proposal does not stop the others. Only the two caught exception
            // types are logged; any other exception ends the loop.
            try
            {
                await MeetingSuggestions.EnterTentativeAsync(session, proposalId).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is InvalidOperationException or IOException)
            {
                Log.Info("Terminvorschlag: Eintrag „mit Vorbehalt“ nicht angelegt: " + ex.Message);
            }
        }
        // Entscheidungen an den Terminserver übertragen
        try
        {
            // A failure to reach the booking server is logged and does not fail the send, which is
            // already queued.
            await new BookingSync(session).PushProposalDecisionsAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is Booking.BookingApiException
            or HttpRequestException or TaskCanceledException)
        {
            Log.Info("Terminvorschlag: Terminserver nicht verständigt: " + ex.Message);
        }
    }

    /// <summary>
    /// Wandelt eine MIME-Adresse in eine <see cref="AddressInfo"/>.
    /// </summary>
    private static AddressInfo Address(MailboxAddress a) =>
        new(string.IsNullOrWhiteSpace(a.Name) ? string.Empty : a.Name, a.Address);
}
