using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using static WelnoTix.MailClient.IxneVio.Storage.Collections;

namespace WelnoTix.MailClient.IxneVio.Services;

// Welche Felder eine Suchabfrage durchsucht — die Texte kommen aus den bestehenden
// Store-Abfragen (Messages.PartTexts) und den bestehenden Store-Filtern. Die Nachricht
// bleibt dabei, was sie ist: ein MailItem.
public static class MailSearchFields
{
    // Reihenfolge der Felder überall gleich — Optionen, Anzeige und Matching
    public static readonly MailSearchField[] Order =
    [
        MailSearchField.From,
        MailSearchField.To,
        MailSearchField.Alias,
        MailSearchField.Subject,
        MailSearchField.Body,
        MailSearchField.Attachments
    ];

    /// <summary>
    /// Any value that is not exactly one field, including combinations, shows as "Alles".
    /// </summary>
    public static string Name(MailSearchField field) => field switch
    {
        MailSearchField.From => L.T("Von"),
        MailSearchField.To => L.T("An"),
        MailSearchField.Alias => L.T("Alias"),
        MailSearchField.Subject => L.T("Betreff"),
        MailSearchField.Body => L.T("Nachrichtentext"),
        MailSearchField.Attachments => L.T("Anhänge"),
        _ => L.T("Alles")
    };

    // Name für den Kopf einer Option-Liste ohne gewählten Wert
    public static string AllName => L.T("Alles");

    public static string[] Names() => Order.Select(Name).ToArray();

    // Keine brauchbaren Bits gesetzt gilt als "Alles" — die Abfrage soll nie ohne Feld landen
    public static bool IsAll(this MailSearchField fields) => (fields & MailSearchField.All) is 0 or MailSearchField.All;

    // Kurzbeschreibung der gewählten Felder über das Hauptfenster
    public static string ShortName(MailSearchField fields) => IsAll(fields)
        ? AllName
        : string.Join(", ", Order.Where(f => fields.HasFlag(f)).Select(Name));

    // Die Teile, die Messages.PartTexts kennt; null heißt alle Teile. Alias hat keinen Store-Teil
    public static string[]? Parts(MailSearchField fields)
    {
        if (IsAll(fields))
        {
            return null;
        }

        var parts = new List<string>();
        if (fields.HasFlag(MailSearchField.From))
        {
            parts.Add("from");
        }

        // Alias adds "to" even without To, so the store query already narrows to recipients before
        // FilterAlias runs.
        if (fields.HasFlag(MailSearchField.To) || fields.HasFlag(MailSearchField.Alias))
        {
            parts.Add("to"); // Aliasse stehen im An/Cc/Bcc der Nachricht
        }

        if (fields.HasFlag(MailSearchField.Subject))
        {
            parts.Add("subject");
        }

        if (fields.HasFlag(MailSearchField.Body))
        {
            parts.Add("body");
        }

        if (fields.HasFlag(MailSearchField.Attachments))
        {
            parts.Add("files");
        }

        return parts.ToArray();
    }

    // Aliasfeld fehlt in Messages.PartTexts; die Aliasadresse holt MessageRows aus der
    // Nachricht und dem Konto. Andere Felder filtern wie bisher das Modell.
    public static List<MailItem> FilterAlias(
        List<MailItem> items, string search, MailSearchField fields, IEnumerable<MailAccount> accounts)
    {
        // Without Alias, or for a blank search, the list is returned unchanged as the same
        // instance, not a copy.
        if (IsAll(fields) || !fields.HasFlag(MailSearchField.Alias) || search.Trim().Length == 0)
        {
            return items;
        }

        // Per-Aufruf-Lookup der Konten nach Id
        var byAccount = accounts.GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());
        var words = StoreQuery.SplitWords(search);
        var others = fields & ~MailSearchField.Alias;

        // A message matches if every word hits the alias address, or every word hits the remaining
        // fields. Words are not mixed across the two, so "anna rechnung" fails when "anna" is only
        // in the alias and "rechnung" only in the subject.
        return items.Where(item => AliasMatches(item, words, byAccount) || (others != 0 && Matches(item, search, others))).ToList();
    }

    // Wörter gegen die Alias-Adresse der Nachricht
    private static bool AliasMatches(MailItem item, IReadOnlyList<string> words, Dictionary<string, MailAccount> byAccount)
    {
        var address = MessageRows.AliasAddress(item, byAccount.GetValueOrDefault(item.AccountId));

        // An empty alias address never matches, even when the word list is empty.
        return address.Length > 0 && StoreQuery.MatchesWords(words, [address]);
    }

    // Matching der Felder gegen das MailItem, damit die Nachrichtenliste genauso filtert wie
    // sie angezeigt wird — die Nachrichtentexte liegen nur im Modell, nicht in den Spalten
    public static bool Matches(MailItem item, string search, MailSearchField fields)
    {
        if (IsAll(fields) || search.Trim().Length == 0)
        {
            return true;
        }

        // Parts is never null here, because IsAll already returned true above; the "?? []" only
        // satisfies the nullable type. With only Alias set, Parts yields ["to"], so Alias alone
        // still searches the recipient text.
        var texts = Messages.PartTexts(item, Parts(fields) ?? []);

        return StoreQuery.MatchesWords(StoreQuery.SplitWords(search), texts);
    }
}
