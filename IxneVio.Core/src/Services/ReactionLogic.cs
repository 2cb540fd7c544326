/*
 * Reactions are built, sent, found again and summarised here. BuildMime creates a message that
 * threads under the answered one and is marked with a custom header. SendAsync feeds it the loaded
 * original, the chosen account, the reply recipients and the resolved sender, then queues it.
 * ReactionsOfAsync reads stored messages sharing the item's conversation key and keeps those whose
 * subject carries a known emoji and that point back at the item, newest per sender. SummaryText
 * turns that list into one display line.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using MimeKit;
using System.Net;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Services;

// A reaction is an ordinary single-emoji message that answers another message
// through the same Message-ID chain as an in-thread reply. Outlook and
// Thunderbird group it with that thread; recipients without such a client
// still receive a readable sentence. The display therefore recognises both
// the header and the emoji-led reply subject.
public static class ReactionLogic
{
    /// <summary>
    /// The header's presence marks a reaction, and its value is the emoji itself: BuildMime writes
    /// it and EmojiOf reads it back.
    /// </summary>
    public const string HeaderName = "X-IxneVio-Reaction";

    /// <summary>
    /// EmojiInSubject searches these in order. The heart includes the U+FE0F variation selector, so
    /// a bare heart without it does not match.
    /// </summary>
    public static readonly IReadOnlyList<string> Emojis = ["👍", "❤\uFE0F", "🎉", "😆", "😮", "😢"];

    /// <summary>
    /// Own is true when the lower-cased sender address is in the profile's own address set. Name
    /// falls back to the address when the display name is empty.
    /// </summary>
    public sealed record Reaction(string Name, string Address, string Emoji, bool Own);

    public static bool IsReaction(MimeMessage message) => message.Headers.Contains(HeaderName);

    public static string? EmojiOf(MimeMessage message)
    {
        if (!message.Headers.Contains(HeaderName))
            return null;
        // The value is trimmed, and a null from the indexer passes through unchanged.
        return message.Headers[HeaderName]?.Trim();
    }

    public static MimeMessage BuildMime(string emoji, MimeMessage original, AddressInfo from, IEnumerable<AddressInfo> to)
    {
        var subject = original.Subject ?? string.Empty;
        var mime = new MimeMessage();
        mime.From.Add(new MailboxAddress(from.Name, from.Address));
        foreach (var recipient in to)
            mime.To.Add(new MailboxAddress(recipient.Name, recipient.Address));
        mime.Subject = L.T("Reaktion {0}: {1}", emoji, subject);
        if (!string.IsNullOrEmpty(original.MessageId))
        {
            // In-Reply-To points at the original, and References repeats its chain with its
            // Message-ID appended last, so threading clients file the reaction under it.
            mime.InReplyTo = original.MessageId;
            foreach (var reference in original.References)
                mime.References.Add(reference);
            mime.References.Add(original.MessageId);
        }
        mime.Headers.Add(HeaderName, emoji);
        // The sender is named by display name, or by address when the name is empty.
        var sentence = L.T("{0} hat mit {1} auf Ihre Nachricht „{2}“ reagiert.", from.Name is { Length: > 0 } ? from.Name : from.Address, emoji, subject);
        mime.Body = new BodyBuilder
        {
            TextBody = $"{emoji}\r\n\r\n{sentence}",
            HtmlBody = $"<div style=\"font-size:48px;line-height:56px\">{WebUtility.HtmlEncode(emoji)}</div><p>{WebUtility.HtmlEncode(sentence)}</p>",
        }.ToMessageBody();
        return mime;
    }

    // A reaction as it was sent. Local state can lose the one in Sent Items (the
    // copy misses the server-side thread key of the message it answers), so the
    // subject is the practical identifier.
    public static string? EmojiInSubject(string? subject)
    {
        // Subjects that MessageRenderer counts as replies are excluded, so an answer to a reaction
        // is not read as a reaction itself.
        if (string.IsNullOrEmpty(subject) || MessageRenderer.IsReplySubject(subject))
            return null;
        // Only the first 30 characters are searched, so an emoji deep inside an ordinary subject
        // is ignored.
        var head = subject.Length > 30 ? subject[..30] : subject;
        // The first entry of Emojis found wins, not the one at the earliest position in the
        // subject.
        return Emojis.FirstOrDefault(head.Contains);
    }

    // Prefer the Message-ID link; a reaction without one still carries the
    // original subject after ': '.
    private static bool RefersTo(MailItem reaction, MailItem item)
    {
        // When In-Reply-To is set, the subject is not consulted at all.
        if (reaction.InReplyTo.Length > 0)
            return reaction.InReplyTo == item.MessageId;
        var separator = reaction.Subject.IndexOf(": ", StringComparison.Ordinal);
        // The fallback splits at the first ': ', compares case-insensitively, and requires the
        // reaction to be sent no earlier than the item.
        return separator >= 0
            && string.Equals(reaction.Subject[(separator + 2)..], item.Subject, StringComparison.OrdinalIgnoreCase)
            && reaction.SentUtc >= item.SentUtc;
    }

    public static async Task<List<Reaction>> ReactionsOfAsync(ProfileSession session, MailItem item)
    {
        var result = new List<Reaction>();
        // Without a Message-ID or conversation key there is nothing to match against, so the list
        // stays empty.
        if (item.MessageId.Length == 0 || item.ConversationKey.Length == 0)
            return result;
        var candidates = await session.Store.QueryAsync<MailItem>(
            Collections.Messages, StoreQuery.By("ConversationKey", item.ConversationKey)).ConfigureAwait(false);
        var own = ComposeLogic.OwnAddresses(await session.Accounts.GetSendingAccountsAsync().ConfigureAwait(false));

        // One reaction per person: the newest wins.
        var latest = new Dictionary<string, (DateTime Sent, Reaction Reaction)>();
        // The item itself is skipped among its conversation's messages.
        foreach (var candidate in candidates.Where(c => c.Id != item.Id))
        {
            var emoji = EmojiInSubject(candidate.Subject);
            if (emoji is null || !RefersTo(candidate, item))
                continue;
            // Lower-casing merges case variants of one sender into a single entry, and the same
            // form is looked up among the own addresses.
            var address = candidate.FromAddress.ToLowerInvariant();
            // A strictly later SentUtc replaces the stored reaction. On a tie, the first one seen
            // stays.
            if (!latest.TryGetValue(address, out var stored) || stored.Sent < candidate.SentUtc)
                latest[address] = (candidate.SentUtc, new Reaction(
                    candidate.FromName.Length > 0 ? candidate.FromName : candidate.FromAddress,
                    candidate.FromAddress, emoji, own.Contains(address)));
        }
        // Oldest reaction first.
        result.AddRange(latest.Values.OrderBy(v => v.Sent).Select(v => v.Reaction));
        return result;
    }

    // "Reaktionen: 👍 Anna, Sie  ·  ❤️ Sie" — one entry per reaction type.
    public static string? SummaryText(IReadOnlyList<Reaction> reactions)
    {
        if (reactions.Count == 0)
            return null;
        // GroupBy keeps emojis in order of first appearance and names in send order within each
        // group.
        var parts = reactions.GroupBy(r => r.Emoji)
            .Select(g => $"{g.Key} {string.Join(", ", g.Select(r => r.Own ? L.T("Sie") : r.Name))}");
        return L.T("Reaktionen:") + " " + string.Join("  ·  ", parts);
    }

    public static async Task SendAsync(ProfileSession session, MailItem item, string emoji)
    {
        var original = await session.Mail.LoadMessageAsync(item).ConfigureAwait(false)
            ?? throw new InvalidOperationException(L.T("Die Nachricht konnte nicht geladen werden."));
        var accounts = await session.Accounts.GetSendingAccountsAsync().ConfigureAwait(false);
        // Without a suitable account the send fails before any message is built.
        var account = ComposeLogic.ReplyAccount(accounts, item, original)
            ?? throw new InvalidOperationException(L.T("Für diese Nachricht gibt es kein Konto zum Senden."));
        var (to, _) = ComposeLogic.ReplyRecipients(original, false, ComposeLogic.OwnAddresses(accounts));
        if (to.Count == 0)
            throw new InvalidOperationException(L.T("Die Nachricht hat keinen Absender."));
        // The second tuple element is the sender. When it is null, the account's own name and
        // address are used.
        var from = ComposeLogic.ResolveSender(
            accounts, account, await ComposeLogic.ReplySenderAddressAsync(session, item, original, account).ConfigureAwait(false)).Item2
            ?? new AddressInfo(account.SenderName, account.EmailAddress);
        await session.Mail.QueueSendAsync(account, BuildMime(emoji, original, from, to)).ConfigureAwait(false);
    }
}
