using System.Globalization;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Regeln für Kontakte ohne Oberfläche: Initialen, Buchstabenleiste, „Speichern unter“, Empfänger, Prüfung.</summary>
public static class ContactRules
{
    /// <summary>Die Initialen: Vor- und Nachname, sonst die ersten zwei Wörter von „Speichern unter“; Gruppen ein Buchstabe.</summary>
    public static string Initials(ContactItem c)
    {
        static string First(string s) => string.IsNullOrWhiteSpace(s) ? string.Empty : s.Trim()[..1].ToUpperInvariant();
        if (c.IsGroup) return First(c.FileAs);
        string initials = First(c.GivenName) + First(c.Surname);
        if (initials.Length > 0) return initials;
        // "Smith, Anna" gives "SA".
        initials = string.Concat(c.FileAs.Split([' ', ',', '.', '-'], StringSplitOptions.RemoveEmptyEntries).Take(2).Select(First));
        return initials.Length > 0 ? initials : "?";
    }

    /// <summary>Der Buchstabe der Leiste, unter dem ein Text steht: A–Z ohne Akzent, sonst '#'.</summary>
    public static char LetterOf(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return '#';
        // "Éric" files under E: after FormD the accent is a separate mark that is skipped.
        foreach (char ch in text.Trim().Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            char letter = char.ToUpperInvariant(ch);
            return letter is >= 'A' and <= 'Z' ? letter : '#';
        }
        return '#';
    }

    /// <summary>Position und Abteilung, mit „ · “ verbunden.</summary>
    public static string JobLine(ContactItem c)
        => string.Join(" · ", new[] { c.JobTitle, c.Department }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>Die erste vorhandene Nummer: geschäftlich, mobil, privat.</summary>
    public static string MainPhone(ContactItem c)
        => new[] { c.BusinessPhone, c.MobilePhone, c.HomePhone }.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? string.Empty;

    /// <summary>Der Geburtstag als Datum, leer ohne.</summary>
    public static string BirthdayText(DateTime? birthday) => birthday?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty;

    /// <summary>Kontakte und Gruppen als Empfänger, jede Adresse einmal (die erste behält ihren Namen).</summary>
    public static List<AddressInfo> Recipients(IEnumerable<ContactItem> contacts)
    {
        var list = new List<AddressInfo>();
        foreach (var c in contacts)
        {
            if (c.IsGroup)
                list.AddRange(c.Members.Where(m => !string.IsNullOrWhiteSpace(m.Address)));
            else if (c.PrimaryEmail.Length > 0)
                list.Add(new AddressInfo(ContactText.DisplayForMail(c), c.PrimaryEmail));
        }
        return list.GroupBy(a => a.Address.Trim().ToLowerInvariant()).Select(g => g.First()).ToList();
    }

    /// <summary>„Speichern unter“-Vorschläge: „Nachname, Vorname“, „Vorname Nachname“, mit und ohne Firma; ohne Namen
    /// und Firma die erste Adresse. Der erste ist der Standard.</summary>
    public static List<string> FileAsSuggestions(string givenName, string middleName, string surname, string suffix,
        string company, string email)
    {
        string given = string.Join(" ", new[] { givenName.Trim(), middleName.Trim() }.Where(s => s.Length > 0));
        string sn = string.Join(" ", new[] { surname.Trim(), suffix.Trim() }.Where(s => s.Length > 0));
        string co = company.Trim();
        var result = new List<string>();
        string pnf = string.Join(", ", new[] { sn, given }.Where(s => s.Length > 0));
        string fnf = string.Join(" ", new[] { given, sn }.Where(s => s.Length > 0));
        if (pnf.Length > 0) result.Add(pnf);
        if (fnf.Length > 0) result.Add(fnf);
        if (co.Length > 0)
        {
            if (pnf.Length > 0)
            {
                result.Add(pnf + " (" + co + ")");
                result.Add(co + " (" + pnf + ")");
            }
            result.Add(co);
        }
        if (result.Count == 0 && email.Trim().Length > 0)
            result.Add(email.Trim());
        return result.Distinct().ToList();
    }

    /// <summary>Ob der Ordner der Standard-Kontaktordner unter den Ordnern seines Kontos ist: der vom Server als
    /// Standard gemeldete, sonst der erste oberste nach Reihenfolge (lokale vor entfernten).</summary>
    public static bool IsDefaultFolder(FolderItem folder, IEnumerable<FolderItem> accountFolders)
    {
        if (folder.IsDefault || folder.RemoteId == "default") return true;
        if (folder.ParentId != null) return false;
        var folders = accountFolders.ToList();
        var first = folders.Where(x => x.ParentId == null)
            .OrderBy(x => x.SortOrder).ThenBy(x => x.RemoteId != null ? 1 : 0).FirstOrDefault();
        return first?.Id == folder.Id && folders.All(x => x.RemoteId != "default");
    }

    /// <summary>Prüft einen Kontakt vor dem Speichern; die Meldung oder <c>null</c>, wenn er gespeichert werden kann.</summary>
    public static string? Validate(ContactItem c)
    {
        // Any one of a name, a company, an address or a "file as" text is enough.
        bool hasName = new[] { c.GivenName, c.Surname, c.Company, c.FileAs }.Concat(c.Emails).Any(s => !string.IsNullOrWhiteSpace(s));
        if (!c.IsGroup && !hasName)
            return L.T("Bitte einen Namen, eine Firma oder eine E-Mail-Adresse eingeben.");
        // A rough test: a value with '@' and no spaces passes.
        foreach (var value in c.Emails.Select(e => e.Trim()).Where(e => e.Length > 0))
            if (!value.Contains('@') || value.Contains(' '))
                return L.T("„{0}“ ist keine gültige E-Mail-Adresse.", value);
        return null;
    }
}
