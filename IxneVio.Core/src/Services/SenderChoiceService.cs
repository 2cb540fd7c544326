/*
 * Suggests a sender address for each recipient from entries kept in the store's SenderChoices
 * collection. There are entries keyed by recipient address and entries keyed by domain. GetAsync
 * checks a fixed address entry first, then the domain entry, then any learned address entry.
 * ForRecipientsAsync applies that lookup to each recipient in turn. SetFixedAsync and
 * RemoveFixedAsync manage user-set entries, and LearnAsync records the address used when sending.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed class SenderChoiceService(IMailStore store)
{
    private IMailStore Store { get; } = store;

    public static string DomainOf(string address)
    {
        var at = (address ?? string.Empty).Trim().LastIndexOf('@');
        return at >= 0 ? address.Trim()[(at + 1)..].ToLowerInvariant() : string.Empty;
    }

    public async Task<SenderChoice?> GetAsync(string recipient)
    {
        if (string.IsNullOrWhiteSpace(recipient))
        {
            return null;
        }

        var byAddress = await Store.GetAsync<SenderChoiceItem>(Collections.SenderChoices, SenderChoiceItem.IdFor(recipient, false)).ConfigureAwait(false);
        // Only a fixed address entry beats the domain entry. A learned address entry is kept back
        // and returned at the end only when no domain entry exists.
        if (byAddress is { Fixed: true })
        {
            return new SenderChoice(byAddress.FromAddress, byAddress.Key, SenderChoiceSource.Address);
        }

        var domain = DomainOf(recipient);
        if (domain.Length > 0)
        {
            var byDomain = await Store.GetAsync<SenderChoiceItem>(Collections.SenderChoices, SenderChoiceItem.IdFor(domain, true)).ConfigureAwait(false);
            if (byDomain != null)
            {
                return new SenderChoice(byDomain.FromAddress, byDomain.Key, SenderChoiceSource.Domain);
            }
        }

        return byAddress == null ? null : new SenderChoice(byAddress.FromAddress, byAddress.Key, SenderChoiceSource.Learned);
    }

    /// <summary>Picks from the first recipient that has a usable (own) choice.</summary>
    public async Task<SenderChoice?> ForRecipientsAsync(IEnumerable<string> recipients, IReadOnlyList<MailAccount> accounts, bool fixedOnly = false)
    {
        var own = ComposeLogic.OwnAddresses(accounts);
        // Blank recipients are dropped and case-insensitive duplicates are looked up once, so the
        // first occurrence decides the order.
        foreach (var recipient in recipients.Where(r => !string.IsNullOrWhiteSpace(r)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var choice = await GetAsync(recipient).ConfigureAwait(false);
            // A choice is skipped if its address, lowercased, is not among the accounts' own
            // addresses, so a stored address that no longer matches an account is never suggested.
            if (choice == null || (fixedOnly && !choice.IsFixed) || !own.Contains(choice.FromAddress.ToLowerInvariant()))
            {
                continue;
            }

            return choice;
        }

        return null;
    }

    public Task SetFixedAsync(string recipient, bool domain, string fromAddress)
    {
        // A domain entry is keyed by the recipient's domain part and an address entry by the
        // trimmed recipient. An empty key or a blank sender stores nothing.
        var key = domain ? DomainOf(recipient) : recipient.Trim();
        if (key.Length == 0 || string.IsNullOrWhiteSpace(fromAddress))
        {
            return Task.CompletedTask;
        }

        return Store.UpsertAsync(Collections.SenderChoices, new SenderChoiceItem
        {
            Id = SenderChoiceItem.IdFor(key, domain),
            Key = key,
            IsDomain = domain,
            FromAddress = fromAddress.Trim(),
            Fixed = true,
            ModifiedUtc = DateTime.UtcNow,
        });
    }

    public Task RemoveFixedAsync(string recipient, bool domain)
    {
        var key = domain ? DomainOf(recipient) : recipient.Trim();
        // Derives the same key as SetFixedAsync, so it deletes exactly the entry that call would
        // have written.
        return key.Length == 0 ? Task.CompletedTask : Store.DeleteAsync<SenderChoiceItem>(Collections.SenderChoices, SenderChoiceItem.IdFor(key, domain));
    }

    /// <summary>Send-time learning: remember the used address per recipient (never overwrites a fixed choice).</summary>
    public async Task LearnAsync(string fromAddress, IEnumerable<string> recipients)
    {
        if (string.IsNullOrWhiteSpace(fromAddress))
        {
            return;
        }

        foreach (var recipient in recipients.Where(r => !string.IsNullOrWhiteSpace(r)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var id = SenderChoiceItem.IdFor(recipient, false);
            var existing = await Store.GetAsync<SenderChoiceItem>(Collections.SenderChoices, id).ConfigureAwait(false);
            // A fixed entry is never replaced by learning.
            if (existing is { Fixed: true })
            {
                continue;
            }

            // The store is not rewritten when the learned address is unchanged, ignoring case.
            if (string.Equals(existing?.FromAddress, fromAddress.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            await Store.UpsertAsync(Collections.SenderChoices, new SenderChoiceItem
            {
                Id = id,
                Key = recipient.Trim(),
                FromAddress = fromAddress.Trim(),
                ModifiedUtc = DateTime.UtcNow,
            }).ConfigureAwait(false);
        }
    }
}
