using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Adresskandidaten für die An-/Cc-/Bcc-Felder des Schreibfensters —
/// aus den Kontakten des Profils und den zuletzt aus eingegangener und
/// gesendeter Post gefangenen Adressen.
/// </summary>
public sealed class AddressBook
{
    /// <summary>Die letzten <c>RecentLimit</c> E-Mails liefern die Quelleadressen.</summary>
    private const int RecentLimit = 1500;

    private readonly ProfileSession _session;
    private List<AddressInfo> _entries = [];
    private List<AddressGroup> _groups = [];
    private DateTime _loaded = DateTime.MinValue;

    /// <summary>
    /// Wie oft welche Adresse in ausgehender Post stand —
    /// beim Vorschlagen die Rangfolge der Treffer.
    /// </summary>
    private Dictionary<string, int> _usage = new(StringComparer.OrdinalIgnoreCase);

    public AddressBook(ProfileSession session)
    {
        _session = session;
    }

    /// <summary>
    /// Alte Liste verwerfen —
    /// erst beim nächsten Vorschlag wird neu geladen.
    /// </summary>
    public void Invalidate()
    {
        _loaded = DateTime.MinValue;
    }

    /// <summary>
    /// Adressliste aufbauen, falls nötig — einmal alle zehn Minuten.
    /// </summary>
    public async Task LoadAsync()
    {
        // The cache lasts ten minutes from the last completed load; Invalidate resets the stamp to
        // MinValue so the next call always reloads.
        if (DateTime.UtcNow - _loaded < TimeSpan.FromMinutes(10))
            return;

        IMailStore store = _session.Store;

        List<AddressInfo> list = [];
        List<AddressGroup> groups = [];
        foreach (ContactItem c in await store.QueryAsync<ContactItem>(
            Collections.Contacts, StoreQuery.All()).ConfigureAwait(false))
        {
            if (c.IsGroup)
            {
                // Group members are also added as single entries, so each member can be suggested
                // on its own.
                List<AddressInfo> members = c.Members
                    .Select(m => new AddressInfo(m.Name, m.Address)).ToList();
                list.AddRange(members);
                var group = new AddressGroup(c.FileAs, members);
                // A group without a name or without members is never suggested, since it could
                // neither be matched nor expanded.
                if (group.Name.Length > 0 && group.Members.Count > 0)
                    groups.Add(group);
            }
            else
            {
                list.AddRange(c.Emails
                    .Where(e => e.Contains('@'))
                    .Select(e => new AddressInfo(c.FileAs, e)));
            }
        }

        // die neuesten Mails — Absender und An-Empfänger
        List<MailItem> recent = await store.QueryAsync<MailItem>(Collections.Messages,
            StoreQuery.All().OrderByDesc("ReceivedUtc").Limit(RecentLimit))
            .ConfigureAwait(false);
        foreach (MailItem m in recent)
        {
            if (m.FromAddress.Contains('@'))
                list.Add(new AddressInfo(m.FromName, m.FromAddress));
            list.AddRange(m.To.Where(a => a.Address.Contains('@'))
                .Select(a => new AddressInfo(a.Name, a.Address)));
        }

        // Adressen, an die geschrieben wurde, sind die wahrscheinlichsten Treffer —
        // deshalb zählen, wie oft an welche Adresse gesendet wurde
        var usage = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // A failure while counting sent mail only loses the ranking and the sent addresses;
        // contacts and recent mail still load.
        try
        {
            IEnumerable<FolderItem> sentFolders = (await _session.Items
                .GetFoldersAsync(FolderKind.Mail).ConfigureAwait(false))
                .Where(f => f.Special == SpecialFolder.Sent);
            foreach (FolderItem folder in sentFolders)
            {
                foreach (AddressInfo a in (await store.QueryAsync<MailItem>(Collections.Messages,
                    StoreQuery.By("FolderId", folder.Id).OrderByDesc("ReceivedUtc")
                        .Limit(2000))
                    .ConfigureAwait(false))
                    .SelectMany(m => m.To.Concat(m.Cc).Concat(m.Bcc))
                    .Where(a => a.Address.Contains('@')))
                {
                    // Counting is case-insensitive, so "A@x" and "a@x" add to one total; five
                    // messages to either spelling give 5.
                    usage[a.Address] = usage.GetValueOrDefault(a.Address) + 1;
                    list.Add(new AddressInfo(a.Name, a.Address));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Adressvorschläge: Häufigkeiten nicht ermittelt", ex);
        }

        // All fields are replaced together at the end, so a reader never sees a half-built list;
        // the stamp is set last so a failed load is retried.
        _usage = usage;
        _entries = Distinct(list);
        _groups = groups;
        _loaded = DateTime.UtcNow;
    }

    /// <summary>
    /// Je E-Mail-Adresse ein Eintrag, einer mit Anzeigenamen bevorzugt.
    /// </summary>
    public static List<AddressInfo> Distinct(IEnumerable<AddressInfo> list)
    {
        // Grouping lowercases the address, so case variants collapse to one entry; within a group
        // a named entry wins, otherwise the first one seen stays.
        return list.GroupBy(c => c.Address.ToLowerInvariant())
            .Select(g => g.OrderByDescending(
                    c => string.IsNullOrEmpty(c.Name) ? 0 : 1)
                .First())
            .ToList();
    }

    /// <summary>
    /// Nach dem Versenden die Empfänger zählen und unbekannte Adressen aufnehmen.
    /// </summary>
    public void CountUsage(IEnumerable<AddressInfo> recipients)
    {
        // The counts are copied into a new dictionary and swapped in at the end, so any reader
        // holding the old one is never changed underneath.
        var usage = new Dictionary<string, int>(_usage, StringComparer.OrdinalIgnoreCase);
        foreach (AddressInfo c in recipients.Where(c => c.Address.Contains('@')))
        {
            usage[c.Address] = usage.GetValueOrDefault(c.Address) + 1;
            // Only unknown addresses are appended; a known address keeps its existing entry and
            // display name.
            if (!_entries.Any(a => string.Equals(a.Address, c.Address, StringComparison.OrdinalIgnoreCase)))
                _entries = _entries.Append(new AddressInfo(c.Name, c.Address)).ToList();
        }

        _usage = usage;
    }

    /// <summary>
    /// Vorschläge zu einer Eingabe — passende Gruppen zuerst (höchstens fünf),
    /// dann die Adressen; insgesamt höchstens 15.
    /// </summary>
    public List<AddressInfo> Suggest(string text)
    {
        // Groups only match on their name and come first, capped at five; the whole result is
        // capped at 15, so at most ten addresses show when five groups match.
        return (
            (
                string.IsNullOrWhiteSpace(text)
                    ? []
                    : _groups
                        .Where(g => g.Name.Contains(
                            text.Trim(),
                            StringComparison.OrdinalIgnoreCase))
                        .OrderBy(
                            g => g.Name,
                            StringComparer.CurrentCultureIgnoreCase)
                        .Cast<AddressInfo>()
                        .Take(5)
                        .ToList()
            )
                .Concat(Suggest(_entries, _usage, text))
        ).Take(15).ToList();
    }

    /// <summary>
    /// Die Adressen zu einer Eingabe — eine gültige steht für sich,
    /// sonst der eindeutige Treffer der Vorschläge, bei einer Gruppe deren Mitglieder;
    /// <c>null</c> bei mehrdeutiger oder fehlender Adresse.
    /// </summary>
    public static List<AddressInfo>? ResolveInput(
        string text,
        Func<string, List<AddressInfo>>? suggest,
        Func<string, bool> isValid)
    {
        text = text.Trim();
        // Text that is already a valid address is taken as is, with no display name.
        if (isValid(text))
            return [new AddressInfo(string.Empty, text)];
        // A single character gives too many matches to resolve, so it yields null.
        if (suggest == null || text.Length < 2)
            return null;

        List<AddressInfo> hits = suggest(text);
        List<AddressInfo> exact = hits
            .Where(h => string.Equals(h.Name, text, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        // One exact name match beats all partial matches; several exact matches fall back to the
        // full hit list.
        List<AddressInfo> candidates = exact.Count == 1 ? exact : hits;
        List<AddressGroup> groups = candidates.OfType<AddressGroup>().ToList();
        // Duplicates by address are dropped so one person listed twice still counts as a single
        // match.
        List<AddressInfo> addresses = candidates
            .Where(h => h is not AddressGroup && isValid(h.Address))
            .GroupBy(h => h.Address, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
        // Anything other than exactly one group or one address is ambiguous or empty and yields
        // null.
        if (groups.Count + addresses.Count != 1)
            return null;
        if (groups.Count != 1)
            return addresses;
        return groups[0].Members.ToList();
    }

    /// <summary>
    /// Die Trefferliste zu einem Suchwort —
    /// die häufigsten Empfänger vorn, dann nach Name oder Adresse.
    /// </summary>
    public static List<AddressInfo> Suggest(
        IEnumerable<AddressInfo> entries,
        IReadOnlyDictionary<string, int> usage,
        string text)
    {
        // Hits are ordered by send count first, then by name, or by address when there is no name;
        // a never-used address counts as 0.
        return string.IsNullOrWhiteSpace(text)
            ? []
            : entries
                .Where(c => c.Address.Contains(text, StringComparison.OrdinalIgnoreCase)
                    || c.Name.Contains(text, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => usage.GetValueOrDefault(c.Address))
                .ThenBy(
                    c => string.IsNullOrEmpty(c.Name) ? c.Address : c.Name,
                    StringComparer.CurrentCultureIgnoreCase)
                .Take(15)
                .ToList();
    }
}
