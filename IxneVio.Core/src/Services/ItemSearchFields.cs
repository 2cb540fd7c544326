using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Welche Felder eines Objekts die Suche einbezieht. Jedes Prüffeld gehört zu
/// einem der Schlüssel; die Auswahl ist eine Bitmaske über genau diese
/// Reihenfolge. "Alles" liegt vor, wenn keine oder jede Stelle gesetzt ist.
/// </summary>
public static class ItemSearchFields
{
    /// <summary>Die Schlüssel eines Bereichs, in der Reihenfolge der Bits.</summary>
    public static IReadOnlyList<string> Keys(ItemSearchArea area) => area switch
    {
        ItemSearchArea.Calendar => new[] { "subject", "location", "attendees", "notes", "categories" },
        ItemSearchArea.Contacts => new[] { "name", "company", "email", "phone", "notes", "categories" },
        ItemSearchArea.Tasks => new[] { "subject", "notes", "categories" },
        _ => new[] { "title", "categories" },
    };

    /// <summary>Der Anzeigename eines Schlüssels.</summary>
    public static string Name(ItemSearchArea area, string key) => key switch
    {
        "subject" => L.T("Betreff"),
        "location" => L.T("Ort"),
        "attendees" => L.T("Teilnehmer"),
        "name" => L.T("Name"),
        "company" => L.T("Firma"),
        "email" => L.T("E-Mail"),
        "phone" => L.T("Telefon"),
        "title" => L.T("Titel"),
        "categories" => L.T("Kategorien"),
        "notes" => area == ItemSearchArea.Contacts ? L.T("Notizen") : L.T("Notiz"),
        _ => L.T("Alles"),
    };

    /// <summary>Der Name der Gesamtauswahl.</summary>
    public static string AllName => L.T("Alles");

    /// <summary>Die Anzeigenamen aller Schlüssel, in der Reihenfolge der Bits.</summary>
    public static string[] Names(ItemSearchArea area)
        => Keys(area).Select(k => Name(area, k)).ToArray();

    /// <summary>Die Gesamtmaske: jedes Feld gesetzt.</summary>
    public static int AllFields(ItemSearchArea area) => (1 << Keys(area).Count) - 1;

    /// <summary>Ob die Auswahl das ganze Objekt meint.</summary>
    public static bool IsAll(ItemSearchArea area, int fields)
        => (fields & AllFields(area)) == 0 || (fields & AllFields(area)) == AllFields(area);

    /// <summary>Die zu prüfenden Teilbereiche einer Auswahl; <c>null</c> heißt alles.</summary>
    public static string[]? Parts(ItemSearchArea area, int fields)
    {
        // Bits above the area's key count are ignored by IsAll. A mask made only of such bits
        // counts as "all", while a mix yields just the valid keys.
        if (IsAll(area, fields)) return null;
        var keys = Keys(area);
        // Bit i selects Keys(area)[i]. For Tasks, mask 0b101 gives subject and categories.
        return keys.Where((_, i) => (fields & 1 << i) != 0).ToArray();
    }

    /// <summary>Ob ein Objekt zur Suche passt, mit genau den gewählten Feldern.</summary>
    public static bool Matches<T>(ItemSearchArea area, CollectionDef<T> def, T item,
        string search, int fields) where T : StoreItem
    {
        // With an empty or blank search every item matches. The same holds when no field or every
        // field is selected, so the full-object check is left to the caller.
        if (IsAll(area, fields) || search.Trim().Length == 0) return true;
        // Parts returns null only for "all", which has already returned above. The empty-array
        // fallback is therefore never used here.
        var parts = Parts(area, fields) ?? Array.Empty<string>();
        return StoreQuery.MatchesWords(StoreQuery.SplitWords(search), def.PartTexts(item, parts));
    }

    /// <summary>
    /// Die Teilbereiche einer Auswahl als kurzer Anzeigetext für den Auswahl-
    /// schalter – "Alles", wenn keine oder jede Stelle gesetzt ist.
    /// </summary>
    public static string ShortName(ItemSearchArea area, int fields)
    {
        // Uses the same rule as Parts, so the label and the search always agree on what "all"
        // means.
        if (IsAll(area, fields)) return AllName;
        var keys = Keys(area);
        return string.Join(", ", keys.Where((_, i) => (fields & 1 << i) != 0).Select(k => Name(area, k)));
    }
}
