/*
 * Builds a contact from the end of a message text. Parse seeds the contact with the sender's name
 * and address, cuts the text down to the signature with SignatureLines, then sorts each line into
 * one field in a fixed order: the name line, e-mail, web page, phone, postal code and city,
 * street, company, and finally job title. The first branch that matches takes the line, and
 * `continue` skips the rest. FromMessage supplies Parse with a message's text. FillEmpty merges a
 * parsed contact into an existing one without overwriting any value already there.
 */
using System.Text.RegularExpressions;
using MimeKit;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Liest aus der Signatur einer E-Mail die Angaben eines Kontakts: Name, Firma, Position, Telefon, Mobil, Fax,
/// E-Mail, Webseite und Anschrift. Erkannt wird zeilenweise an Beschriftungen („Tel.“, „Mobil“ …) und Mustern
/// (Postleitzahl und Ort, Straße mit Hausnummer, Rechtsform der Firma).
/// </summary>
public static partial class SignatureParser
{
    /// <summary>So viele Zeilen vom Ende gelten als Signatur, wenn kein Trenner „-- “ sie markiert.</summary>
    private const int TailLines = 15;

    [GeneratedRegex(@"[\w.+'-]+@[\w-]+(\.[\w-]+)+")] private static partial Regex EmailPattern();
    [GeneratedRegex(@"(?i)\b((https?://|www\.)[^\s<>""]+)")] private static partial Regex WebPattern();
    /// <summary>
    /// A phone number needs at least seven characters: a digit, five or more digits or separators,
    /// and a closing digit. So "12345" alone never matches, while "+49 (0)711 123456" does.
    /// </summary>
    [GeneratedRegex(@"\+?\(?\d[\d\s/().-]{5,}\d")] private static partial Regex PhonePattern();
    /// <summary>
    /// An optional one- or two-letter prefix with a dash or space, then 4 or 5 digits, then a place
    /// name. For "D-12345 Musterstadt", group 1 is "12345" and group 2 is "Musterstadt".
    /// </summary>
    [GeneratedRegex(@"^(?:[A-Z]{1,2}[- ])?(\d{4,5})\s+(\p{L}[\p{L} .'-]+)$")] private static partial Regex CityPattern();
    /// <summary>
    /// Either a street word followed by a number anywhere in the line, or a whole line of letters
    /// ending in a house number with optional /- parts, as in "Hauptstraße 5/3".
    /// </summary>
    [GeneratedRegex(@"(?i)(stra(ß|ss)e|str\.|gasse|weg|platz|allee|ring|damm|street|road|avenue)\s*\d|^\p{L}[\p{L} .'-]+\s\d+[a-z]?(\s*[/-]\s*\d+)*$")] private static partial Regex StreetPattern();
    [GeneratedRegex(@"(?i)\b(gmbh|ag|kg|og|e\.\s?u\.|e\.\s?v\.|ug|se|ltd|inc|llc|corp|sarl|s\.a\.|b\.v\.)\b")] private static partial Regex CompanyPattern();
    [GeneratedRegex(@"(?i)^(mobil|handy|mobile|cell)\b")] private static partial Regex MobileLabel();
    [GeneratedRegex(@"(?i)^(fax|telefax)\b")] private static partial Regex FaxLabel();
    [GeneratedRegex(@"(?i)^(privat|home)\b")] private static partial Regex HomeLabel();

    /// <summary>Die Angaben aus <paramref name="text"/>; mit <paramref name="mustContainEmail"/> nur, wenn der Text eine
    /// Adresse enthält (sonst nur Name und Adresse des Absenders).</summary>
    public static ContactItem Parse(string text, string name, string address, bool mustContainEmail)
    {
        var contact = new ContactItem();
        SetName(contact, name);
        // The sender address goes in first, so the case-insensitive duplicate check below skips it
        // when the signature repeats it.
        if (address.Length > 0) contact.Emails.Add(address);
        var lines = SignatureLines(text ?? string.Empty);
        // Without any e-mail in the signature lines, the result keeps only the name, the sender
        // address and FileAs.
        if (mustContainEmail && !lines.Any(l => EmailPattern().IsMatch(l)))
        {
            contact.FileAs = FileAs(contact, address);
            return contact;
        }

        bool nameSeen = false;
        foreach (var raw in lines)
        {
            // Strips the bars and bullets that one-line signatures use as separators.
            string line = raw.Trim().Trim('|', '·', '•').Trim();
            if (line.Length == 0) continue;
            // Only the first line containing the sender's name (ignoring case) is skipped. It sets
            // nameSeen, which the job-title check later requires.
            if (!nameSeen && name.Length > 0 && line.Contains(name, StringComparison.CurrentCultureIgnoreCase))
            {
                nameSeen = true;
                continue;
            }
            foreach (Match m in EmailPattern().Matches(line))
                if (!contact.Emails.Contains(m.Value, StringComparer.OrdinalIgnoreCase)) contact.Emails.Add(m.Value);
            if (EmailPattern().IsMatch(line) && !PhonePattern().IsMatch(EmailPattern().Replace(line, string.Empty))) continue;
            // Only the first web page is kept, with trailing punctuation trimmed. A match
            // containing '@' is not taken as a web page.
            if (WebPattern().Match(line) is { Success: true } web && !web.Value.Contains('@'))
            {
                if (contact.WebPage.Length == 0) contact.WebPage = web.Value.TrimEnd('.', ',', ';');
                continue;
            }
            // Lines that match the city or street pattern are left to those branches. The label at
            // the line start picks mobile, fax or home; any other number counts as a business
            // phone. Keep holds on to the first number per field.
            if (PhonePattern().Match(line) is { Success: true } phone && !CityPattern().IsMatch(line) && !StreetPattern().IsMatch(line))
            {
                string number = phone.Value.Trim();
                if (MobileLabel().IsMatch(line)) contact.MobilePhone = Keep(contact.MobilePhone, number);
                else if (FaxLabel().IsMatch(line)) contact.BusinessFax = Keep(contact.BusinessFax, number);
                else if (HomeLabel().IsMatch(line)) contact.HomePhone = Keep(contact.HomePhone, number);
                else contact.BusinessPhone = Keep(contact.BusinessPhone, number);
                continue;
            }
            // Each matching city line sets postal code and city again, so the last such line is
            // the one that stays.
            if (CityPattern().Match(line) is { Success: true } city)
            {
                contact.BusinessAddress.PostalCode = city.Groups[1].Value;
                contact.BusinessAddress.City = city.Groups[2].Value.Trim();
                continue;
            }
            // Only the first street line is taken; a later one falls through to the company and
            // job-title checks.
            if (StreetPattern().IsMatch(line) && contact.BusinessAddress.Street.Length == 0)
            {
                contact.BusinessAddress.Street = line;
                continue;
            }
            if (CompanyPattern().IsMatch(line) && contact.Company.Length == 0)
            {
                contact.Company = line;
                continue;
            }
            // The first other short line after the name is the job title.
            if (nameSeen && contact.JobTitle.Length == 0 && contact.Company.Length == 0 && line.Length <= 60 && !line.Any(char.IsDigit))
                contact.JobTitle = line;
        }
        // Computed after the loop, so a company found in the signature can stand in when no name
        // is known.
        contact.FileAs = FileAs(contact, address);
        return contact;
    }

    /// <summary>Die Angaben aus dem Text einer Nachricht, zum Absender.</summary>
    public static ContactItem FromMessage(MimeMessage message)
    {
        var from = message.From.Mailboxes.FirstOrDefault();
        // The plain-text body wins; the HTML body is converted only when no plain text exists.
        string text = message.TextBody ?? HtmlUtil.ToText(message.HtmlBody ?? string.Empty);
        return Parse(text, from?.Name ?? string.Empty, from?.Address ?? string.Empty, mustContainEmail: false);
    }

    /// <summary>
    /// Trägt in <paramref name="target"/> die Angaben von <paramref name="found"/> ein, die dort noch fehlen; die
    /// Bezeichnungen der ergänzten Felder kommen zurück, abweichende schon vorhandene Werte in <paramref name="conflicts"/>.
    /// </summary>
    public static List<string> FillEmpty(ContactItem target, ContactItem found, List<string> conflicts)
    {
        var filled = new List<string>();
        // Empty found values are ignored. An empty target field is filled and reported. A
        // different existing value (compared by culture, ignoring case) is only listed in
        // conflicts. For example, "Muster GmbH" against "MUSTER GMBH" yields neither.
        void Field(string label, Func<ContactItem, string> get, Action<string> set)
        {
            string have = get(target).Trim(), value = get(found).Trim();
            if (value.Length == 0) return;
            if (have.Length == 0)
            {
                set(value);
                filled.Add(label + ": " + value);
            }
            else if (!string.Equals(have, value, StringComparison.CurrentCultureIgnoreCase))
                conflicts.Add(label + ": " + value);
        }
        Field(L.T("Firma"), c => c.Company, v => target.Company = v);
        Field(L.T("Position"), c => c.JobTitle, v => target.JobTitle = v);
        Field(L.T("Telefon geschäftlich"), c => c.BusinessPhone, v => target.BusinessPhone = v);
        Field(L.T("Mobiltelefon"), c => c.MobilePhone, v => target.MobilePhone = v);
        Field(L.T("Telefon privat"), c => c.HomePhone, v => target.HomePhone = v);
        Field(L.T("Fax"), c => c.BusinessFax, v => target.BusinessFax = v);
        Field(L.T("Webseite"), c => c.WebPage, v => target.WebPage = v);
        Field(L.T("Straße"), c => c.BusinessAddress.Street, v => target.BusinessAddress.Street = v);
        Field(L.T("Postleitzahl"), c => c.BusinessAddress.PostalCode, v => target.BusinessAddress.PostalCode = v);
        Field(L.T("Ort"), c => c.BusinessAddress.City, v => target.BusinessAddress.City = v);
        // Addresses are compared ignoring case and appended; existing ones are never removed.
        foreach (var email in found.Emails.Where(e => !target.Emails.Contains(e, StringComparer.OrdinalIgnoreCase)))
        {
            target.Emails.Add(email);
            filled.Add("E-Mail: " + email);
        }
        return filled;
    }

    private static List<string> SignatureLines(string text)
    {
        var all = text.Replace("\r\n", "\n").Split('\n').ToList();
        // Quoted replies below the own text are not part of the signature.
        int quote = all.FindIndex(l => l.TrimStart().StartsWith('>'));
        // Cuts off from the first quoted line. When the very first line is quoted (index 0),
        // nothing is cut.
        if (quote > 0) all = all.Take(quote).ToList();
        // The last "--" separator wins, and every line after it is returned, blank ones included.
        int separator = all.FindLastIndex(l => l == "-- " || l.Trim() == "--");
        if (separator >= 0) return all.Skip(separator + 1).ToList();
        // Without a separator, blank lines are dropped and the last 15 remain. With 20 non-empty
        // lines, the first 5 are skipped.
        var filled = all.Where(l => l.Trim().Length > 0).ToList();
        return filled.Skip(Math.Max(0, filled.Count - TailLines)).ToList();
    }

    private static void SetName(ContactItem contact, string name)
    {
        // "Huber, Anna" gives surname Huber and given name Anna. "Anna Maria Huber" splits at the
        // last space into "Anna Maria" and "Huber". A single word becomes the surname. Names
        // containing '@' are ignored.
        name = name.Trim().Trim('"', '\'');
        if (name.Length == 0 || name.Contains('@')) return;
        contact.DisplayName = name;
        int comma = name.IndexOf(',');
        if (comma > 0)
        {
            contact.Surname = name[..comma].Trim();
            contact.GivenName = name[(comma + 1)..].Trim();
            return;
        }
        int space = name.LastIndexOf(' ');
        if (space > 0)
        {
            contact.GivenName = name[..space].Trim();
            contact.Surname = name[(space + 1)..].Trim();
        }
        else contact.Surname = name;
    }

    private static string FileAs(ContactItem c, string address)
    {
        // "Surname, GivenName" when either part exists, otherwise the company, otherwise the
        // address.
        string person = string.Join(", ", new[] { c.Surname, c.GivenName }.Where(s => s.Length > 0));
        return person.Length > 0 ? person : c.Company.Length > 0 ? c.Company : address;
    }

    /// <summary>
    /// The first value found for a field stays; later ones are dropped.
    /// </summary>
    private static string Keep(string have, string value) => have.Length > 0 ? have : value;
}
