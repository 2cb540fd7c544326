using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ein Eintrag der Kontaktkarte: Bezeichnung, Wert und wie er geöffnet wird.</summary>
public sealed record ContactCardRow(string Label, string Value, ContactCardRowKind Kind);

/// <summary>Was die Kontaktkarte (Personenkarte) einer Adresse zeigt.</summary>
public sealed class ContactCardInfo
{
    /// <summary>Der angezeigte Name: der des Kontakts, sonst der aus der Nachricht, sonst die Adresse.</summary>
    public string Name { get; init; } = string.Empty;
    /// <summary>Der Name, wie er in der Nachricht steht.</summary>
    public string MessageName { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    /// <summary>Position und Firma des Kontakts, sonst leer.</summary>
    public string Subtitle { get; init; } = string.Empty;
    public string Initials { get; init; } = string.Empty;
    public byte[]? Photo { get; init; }
    /// <summary>Der Kontakt aus dem Adressbuch, sonst <c>null</c>.</summary>
    public ContactItem? Contact { get; init; }
    /// <summary>E-Mail-Adressen und Telefonnummern.</summary>
    public IReadOnlyList<ContactCardRow> Overview { get; init; } = [];
    /// <summary>Firma, Anschriften, Webseite, Geburtstag.</summary>
    public IReadOnlyList<ContactCardRow> Details { get; init; } = [];
}

/// <summary>Baut die Kontaktkarte einer Adresse, mit den Angaben aus dem Adressbuch, wenn es einen Kontakt zu ihr gibt.</summary>
public static class ContactCards
{
    /// <summary>Sucht den Kontakt, unter dessen E-Mail-Adressen die Adresse steht, in allen Kontaktordnern.</summary>
    public static async Task<ContactItem?> FindByEmailAsync(ProfileSession session, string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            return null;
        var found = await session.Items.SearchContactsAsync(address.Trim()).ConfigureAwait(false);
        return found.FirstOrDefault(c => !c.IsGroup
            && c.Emails.Any(e => string.Equals(e.Trim(), address.Trim(), StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>Die Karte zu Name und Adresse, mit dem Kontakt aus dem Adressbuch, sofern es einen gibt.</summary>
    public static async Task<ContactCardInfo> LoadAsync(ProfileSession session, string name, string address)
        => Build(name, address, await FindByEmailAsync(session, address).ConfigureAwait(false));

    /// <summary>Die Karte zu Name und Adresse und, falls angegeben, dem Kontakt.</summary>
    public static ContactCardInfo Build(string name, string address, ContactItem? contact)
    {
        var overview = new List<ContactCardRow>();
        var details = new List<ContactCardRow>();
        string shown = contact?.DisplayName is { Length: > 0 } own ? own
            : !string.IsNullOrWhiteSpace(name) ? name.Trim() : address;
        if (contact is null)
        {
            overview.Add(new ContactCardRow("E-Mail", address, ContactCardRowKind.Email));
        }
        else
        {
            foreach (var email in contact.Emails.Where(e => !string.IsNullOrWhiteSpace(e)))
                overview.Add(new ContactCardRow("E-Mail", email.Trim(), ContactCardRowKind.Email));
            AddPhone(overview, L.T("Mobil"), contact.MobilePhone);
            AddPhone(overview, L.T("Geschäftlich"), contact.BusinessPhone);
            AddPhone(overview, L.T("Privat"), contact.HomePhone);
            AddPhone(overview, L.T("Fax"), contact.BusinessFax);
            AddText(details, L.T("Firma"), contact.Company);
            AddText(details, L.T("Abteilung"), contact.Department);
            AddText(details, L.T("Position"), contact.JobTitle);
            AddText(details, L.T("Adresse geschäftlich"), Postal(contact.BusinessAddress));
            AddText(details, L.T("Adresse privat"), Postal(contact.HomeAddress));
            if (!string.IsNullOrWhiteSpace(contact.WebPage))
                details.Add(new ContactCardRow(L.T("Webseite"), contact.WebPage.Trim(), ContactCardRowKind.Web));
            if (contact.Birthday is { } birthday)
                details.Add(new ContactCardRow(L.T("Geburtstag"), birthday.ToString("d"), ContactCardRowKind.Text));
        }
        return new ContactCardInfo
        {
            Name = shown,
            MessageName = name?.Trim() ?? string.Empty,
            Address = address,
            Subtitle = contact is null ? string.Empty
                : string.Join(", ", new[] { contact.JobTitle, contact.Company }.Where(s => !string.IsNullOrWhiteSpace(s))),
            Initials = Initials(shown),
            Photo = contact?.Photo,
            Contact = contact,
            Overview = overview,
            Details = details
        };
    }

    /// <summary>Ein neuer, noch nicht gespeicherter Kontakt zu Name und Adresse im Ordner <paramref name="folder"/>.</summary>
    public static ContactItem NewContact(FolderItem folder, string name, string address)
    {
        var contact = SignatureParser.Parse(string.Empty, name, address.Trim(), mustContainEmail: false);
        contact.FolderId = folder.Id;
        contact.AccountId = folder.AccountId;
        return contact;
    }

    /// <summary>Die Person, auf deren Eintrag in einer Adresszeile („A; B; C“) die Zeichenposition fällt.</summary>
    public static AddressInfo? PersonAt(string line, int offset, IReadOnlyList<AddressInfo> people)
    {
        if (people.Count == 0)
            return null;
        // The line lists the people in order, separated by "; " or ", ": the separators before
        // the offset count the entry.
        int index = 0;
        for (int i = 0; i < Math.Min(offset, line.Length); i++)
            if (line[i] == ';')
                index++;
        if (index == 0 && !line.Contains(';'))
        {
            // Lines joined with commas: names may hold commas too, so each person's text is found in turn.
            int at = 0;
            for (int i = 0; i < people.Count; i++)
            {
                string text = people[i].ToString() ?? string.Empty;
                int start = text.Length > 0 ? line.IndexOf(text, at, StringComparison.Ordinal) : -1;
                if (start < 0) break;
                if (offset < start + text.Length) return people[i];
                at = start + text.Length;
            }
        }
        return people[Math.Min(index, people.Count - 1)];
    }

    /// <summary>Ein <c>tel:</c>-Verweis zur Nummer (nur Ziffern und führendes Plus).</summary>
    public static string TelUri(string number)
    {
        var digits = new string(number.Where((c, i) => char.IsDigit(c) || (c == '+' && number.TakeWhile(char.IsWhiteSpace).Count() == i)).ToArray());
        return "tel:" + digits;
    }

    /// <summary>Eine Webadresse mit Schema (ohne Angabe https).</summary>
    public static string WebUri(string address)
    {
        address = address.Trim();
        return address.Contains("://", StringComparison.Ordinal) ? address : "https://" + address;
    }

    static string Initials(string name)
    {
        var parts = name.Split([' ', '.', '-', '_', '@'], StringSplitOptions.RemoveEmptyEntries)
            .Where(p => char.IsLetterOrDigit(p[0])).ToList();
        if (parts.Count == 0) return "?";
        return parts.Count == 1
            ? parts[0][..1].ToUpperInvariant()
            : (parts[0][..1] + parts[^1][..1]).ToUpperInvariant();
    }

    static void AddPhone(List<ContactCardRow> rows, string label, string number)
    {
        if (!string.IsNullOrWhiteSpace(number))
            rows.Add(new ContactCardRow(label, number.Trim(), ContactCardRowKind.Phone));
    }

    static void AddText(List<ContactCardRow> rows, string label, string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
            rows.Add(new ContactCardRow(label, text.Trim(), ContactCardRowKind.Text));
    }

    static string Postal(PostalAddress address)
        => string.Join(", ", new[] { address.Street, (address.PostalCode + " " + address.City).Trim(), address.State, address.Country }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
}
