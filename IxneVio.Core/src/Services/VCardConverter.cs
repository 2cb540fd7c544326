/*
 * Converts contacts between ContactItem objects and text: vCard 3.0 output, vCard input including
 * the quoted-printable values of 2.1, and CSV input with Outlook-style German or English headers.
 * Raw file bytes go through DecodeText first, then ImportVCard or ImportCsv builds fresh
 * ContactItem objects and finishes each with Name, so every imported contact gets a display name
 * and a FileAs. Export runs each contact through Card, whose Escape is the counterpart of the
 * Unescape and SplitUnescaped used on import. ContactCommands stores the results: ImportAsync
 * skips contacts whose e-mail or name key already exists in the target folder, and MoveOrCopyAsync
 * moves or copies stored contacts between folders.
 */
using System.Globalization;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Kontakte als vCard (3.0) und aus CSV-Dateien (Spaltennamen deutsch oder englisch).</summary>
public static class VCardConverter
{
    /// <summary>Eine Textdatei lesen, Kodierung wie <see cref="DecodeText"/>.</summary>
    public static string ReadText(string path) => DecodeText(File.ReadAllBytes(path));

    /// <summary>Text mit BOM nach diesem, gültiges UTF-8 als UTF-8, sonst Windows-1252 (Latin-1).</summary>
    public static string DecodeText(byte[] data)
    {
        // The UTF-8 decoder is built with throwOnInvalidBytes set, so an invalid byte sequence
        // raises DecoderFallbackException inside ReadToEnd instead of becoming a replacement
        // character; a byte order mark at the start overrides UTF-8, so UTF-16 or UTF-32 text with
        // a BOM is read in that encoding.
        using var reader = new StreamReader(new MemoryStream(data), new UTF8Encoding(false, true), detectEncodingFromByteOrderMarks: true);
        // One invalid sequence discards the whole UTF-8 attempt and all bytes are decoded with
        // Encoding.Latin1, which maps every byte to a character and cannot fail; for example a
        // lone byte 0xE4 is not valid UTF-8 and becomes 'ä'.
        try { return reader.ReadToEnd(); }
        catch (DecoderFallbackException) { return Encoding.Latin1.GetString(data); }
    }

    // ---- vCard -----------------------------------------------------------------

    public static string ExportVCard(IEnumerable<ContactItem> contacts)
    {
        var sb = new StringBuilder();
        // Cards are appended back to back into one string with CRLF line ends; an empty sequence
        // yields an empty string.
        foreach (var c in contacts)
        {
            // full: true adds birthday, note, categories, photo and UID on top of the master data
            // that ExportMasterData writes.
            Card(sb, c, full: true);
        }
        return sb.ToString();
    }

    /// <summary>Nur die Stammdaten (Name, Firma, Adressen, Telefon, E-Mail) als vCard, etwa für einen QR-Code.</summary>
    public static string ExportMasterData(ContactItem contact)
    {
        var sb = new StringBuilder();
        // full: false leaves out BDAY, NOTE, CATEGORIES, PHOTO and UID, so the card holds only
        // names, organisation, title, e-mails, phones, addresses and URL.
        Card(sb, contact, full: false);
        return sb.ToString();
    }

    /// <summary>
    /// Appends one complete BEGIN/END card; every property goes through the local Line helper
    /// except FN, so the layout stays in step with what ImportVCard reads back.
    /// </summary>
    private static void Card(StringBuilder sb, ContactItem c, bool full)
    {
        // Line drops a property whose value is empty, so unset fields produce no line; callers
        // escape text values beforehand, while BDAY and PHOTO come from fixed formats and UID is
        // written as stored.
        void Line(string name, string value) { if (value.Length > 0) sb.Append(name).Append(':').Append(value).Append("\r\n"); }
        sb.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
        // N joins five escaped components with ';', so its value always holds at least four
        // semicolons and is written even for a nameless contact; surname Berg and given name Anna
        // give 'N:Berg;Anna;;;'.
        Line("N", string.Join(";", new[] { c.Surname, c.GivenName, c.MiddleName, c.Title, c.Suffix }.Select(Escape)));
        // FN bypasses Line, so the property is present even when Display returns an empty string.
        sb.Append("FN:").Append(Escape(Display(c))).Append("\r\n");
        Line("NICKNAME", Escape(c.Nickname));
        // ORG is written when either company or department is set; a department Sales without
        // company gives 'ORG:;Sales', which ImportVCard splits back into an empty company and
        // Sales.
        if (c.Company.Length > 0 || c.Department.Length > 0)
            Line("ORG", Escape(c.Company) + (c.Department.Length > 0 ? ";" + Escape(c.Department) : string.Empty));
        Line("TITLE", Escape(c.JobTitle));
        // Blank entries in Emails are skipped and each remaining address is trimmed, one EMAIL
        // line per address.
        foreach (var email in c.Emails.Where(e => !string.IsNullOrWhiteSpace(e)))
            Line("EMAIL;TYPE=INTERNET", Escape(email.Trim()));
        // The TEL types match the tests in ImportVCard: FAX maps back to BusinessFax, CELL to
        // MobilePhone, HOME to HomePhone, and WORK,VOICE, coming first, fills the still empty
        // BusinessPhone.
        Line("TEL;TYPE=WORK,VOICE", Escape(c.BusinessPhone));
        Line("TEL;TYPE=CELL", Escape(c.MobilePhone));
        Line("TEL;TYPE=HOME,VOICE", Escape(c.HomePhone));
        Line("TEL;TYPE=WORK,FAX", Escape(c.BusinessFax));
        // The two leading empty ADR components are the post office box and extended address slots,
        // which puts the street at index 2 where ImportVCard reads it; an address whose IsEmpty is
        // true gets no line.
        foreach (var (type, a) in new[] { ("WORK", c.BusinessAddress), ("HOME", c.HomeAddress) })
            if (!a.IsEmpty)
                Line("ADR;TYPE=" + type, string.Join(";", new[] { "", "", a.Street, a.City, a.State, a.PostalCode, a.Country }.Select(Escape)));
        Line("URL", Escape(c.WebPage));
        if (full)
        {
            // The birthday is written as yyyy-MM-dd in the invariant culture, one of the formats
            // ImportVCard accepts back.
            if (c.Birthday is DateTime birthday) Line("BDAY", birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Line("NOTE", Escape(c.Notes));
            // Each category is escaped before joining, so a comma inside a category becomes '\,'
            // and SplitUnescaped on import does not split there.
            Line("CATEGORIES", string.Join(",", c.Categories.Select(Escape)));
            // Only a non-empty photo is written, Base64-encoded on a single line.
            if (c.Photo is { Length: > 0 } photo) Line("PHOTO;ENCODING=b;TYPE=JPEG", Convert.ToBase64String(photo));
            // UID carries the contact's Id; ImportVCard has no UID case, so re-imported cards do
            // not take their Id from it.
            Line("UID", c.Id);
        }
        sb.Append("END:VCARD\r\n");
    }

    /// <summary>
    /// Picks the first non-empty of: DisplayName, given, middle and surname joined by single spaces
    /// with empty parts left out, FileAs, Company, and finally PrimaryEmail; given name Anna with
    /// surname Berg and no display name yields 'Anna Berg'.
    /// </summary>
    internal static string Display(ContactItem c)
        => c.DisplayName.Length > 0 ? c.DisplayName
            : string.Join(" ", new[] { c.GivenName, c.MiddleName, c.Surname }.Where(s => s.Length > 0)) is { Length: > 0 } name ? name
            : c.FileAs.Length > 0 ? c.FileAs : c.Company.Length > 0 ? c.Company : c.PrimaryEmail;

    /// <summary>Benennt einen übernommenen Kontakt: ohne Anzeigenamen nach <see cref="Display"/>, „Speichern unter“ als „Nachname, Vorname“.</summary>
    internal static void Name(ContactItem c)
    {
        // An existing display name, such as one set from FN, is kept; only an empty one is filled
        // from Display.
        if (c.DisplayName.Length == 0) c.DisplayName = Display(c);
        // FileAs is always overwritten: surname Berg with given name Anna gives 'Berg, Anna',
        // surname alone gives 'Berg', and without a surname the display name is used.
        c.FileAs = c.Surname.Length > 0 ? (c.GivenName.Length > 0 ? c.Surname + ", " + c.GivenName : c.Surname) : c.DisplayName;
    }

    /// <summary>
    /// The backslash is doubled first so the backslashes added for ';' and ',' are not doubled
    /// again, and CRLF is replaced before LF so a Windows line break becomes a single '\n'; 'A;B'
    /// becomes 'A\;B'.
    /// </summary>
    private static string Escape(string value)
        => value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");

    /// <summary>
    /// A backslash drops out and the following character is kept literally, except n or N, which
    /// becomes a line feed; a backslash at the very end has no successor and stays as it is.
    /// </summary>
    private static string Unescape(string value)
    {
        var sb = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 1 < value.Length)
            {
                var next = value[++i];
                sb.Append(next is 'n' or 'N' ? '\n' : next);
            }
            else sb.Append(value[i]);
        }
        return sb.ToString();
    }

    /// <summary>Teilt an nicht maskierten Trennzeichen.</summary>
    private static List<string> SplitUnescaped(string value, char separator)
    {
        var parts = new List<string>();
        var start = 0;
        for (var i = 0; i < value.Length; i++)
        {
            // The character after a backslash is skipped, so an escaped separator does not split;
            // each part is unescaped only after splitting, so 'Berg;Anna\;X' gives 'Berg' and
            // 'Anna;X'.
            if (value[i] == '\\') { i++; continue; }
            if (value[i] == separator) { parts.Add(Unescape(value[start..i])); start = i + 1; }
        }
        // The text after the last separator is always added, so empty input gives one empty part
        // and 'a;' gives 'a' and an empty part.
        parts.Add(Unescape(value[start..]));
        return parts;
    }

    /// <summary>Liest alle Karten einer vCard-Datei (2.1, 3.0, 4.0).</summary>
    public static List<ContactItem> ImportVCard(string text)
    {
        var result = new List<ContactItem>();
        ContactItem? c = null;
        // Gefaltete Zeilen (Fortsetzung mit Leerzeichen/Tab) zusammenfügen.
        var unfolded = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n ", string.Empty).Replace("\n\t", string.Empty);
        // The unfolding above runs before splitting and removes each line break together with the
        // single space or tab that starts the continuation, after CR and CRLF were normalised to
        // LF.
        foreach (var raw in unfolded.Split('\n'))
        {
            var colon = raw.IndexOf(':');
            // Lines without a colon, or with a colon at position 0 and so no property name, are
            // ignored.
            if (colon <= 0) continue;
            var head = raw[..colon].Split(';');
            var name = head[0].ToUpperInvariant();
            // A group prefix such as ITEM1.EMAIL is dropped, leaving EMAIL.
            var group = name.LastIndexOf('.');
            if (group >= 0) name = name[(group + 1)..];
            // All parameters are joined into one uppercase string and later tested with Contains,
            // so both TYPE=HOME and a bare 2.1-style HOME parameter match.
            var parameters = string.Join(";", head.Skip(1)).ToUpperInvariant();
            var value = raw[(colon + 1)..];
            // Quoted-printable values are decoded before the property switch, so every case below
            // sees plain text.
            if (parameters.Contains("QUOTED-PRINTABLE"))
                value = DecodeQuotedPrintable(value);
            switch (name)
            {
                // BEGIN starts a fresh contact; a second BEGIN before END replaces the unfinished
                // one, which is then lost.
                case "BEGIN" when value.Trim().Equals("VCARD", StringComparison.OrdinalIgnoreCase): c = new ContactItem(); break;
                // END without an open card is ignored; otherwise the card is named with Name and
                // added, and clearing c makes the check below skip the END line.
                case "END" when c != null:
                    Name(c);
                    result.Add(c);
                    c = null;
                    break;
            }
            // Properties outside a BEGIN/END pair are ignored.
            if (c == null) continue;
            var parts = SplitUnescaped(value, ';');
            // Part returns the trimmed component i, or empty when the value has fewer components,
            // so 'N:Berg' sets Surname Berg and leaves the other name parts empty.
            string Part(int i) => i < parts.Count ? parts[i].Trim() : string.Empty;
            switch (name)
            {
                case "N": (c.Surname, c.GivenName, c.MiddleName, c.Title, c.Suffix) = (Part(0), Part(1), Part(2), Part(3), Part(4)); break;
                case "FN": c.DisplayName = Unescape(value).Trim(); break;
                case "NICKNAME": c.Nickname = Unescape(value).Trim(); break;
                case "ORG": (c.Company, c.Department) = (Part(0), Part(1)); break;
                case "TITLE": c.JobTitle = Unescape(value).Trim(); break;
                // EMAIL values are trimmed but not unescaped, and every EMAIL line adds one more
                // address.
                case "EMAIL": if (value.Trim().Length > 0) c.Emails.Add(value.Trim()); break;
                case "TEL":
                    var number = Unescape(value).Trim();
                    // FAX wins over CELL and HOME, so HOME,FAX fills BusinessFax; an untyped or
                    // WORK number fills BusinessPhone, then HomePhone, and a third such number is
                    // dropped.
                    if (parameters.Contains("FAX")) c.BusinessFax = number;
                    else if (parameters.Contains("CELL")) c.MobilePhone = number;
                    else if (parameters.Contains("HOME")) c.HomePhone = number;
                    else if (c.BusinessPhone.Length == 0) c.BusinessPhone = number;
                    else if (c.HomePhone.Length == 0) c.HomePhone = number;
                    break;
                case "ADR":
                    // Components 0 and 1, post office box and extended address, are not read;
                    // street, locality, region, postal code and country come from components 2 to
                    // 6.
                    var address = new PostalAddress { Street = Part(2), City = Part(3), State = Part(4), PostalCode = Part(5), Country = Part(6) };
                    // An ADR without HOME becomes the business address, and a later ADR of the
                    // same kind replaces the earlier one.
                    if (parameters.Contains("HOME")) c.HomeAddress = address; else c.BusinessAddress = address;
                    break;
                case "URL": c.WebPage = Unescape(value).Trim(); break;
                case "BDAY":
                    // Only yyyy-MM-dd, yyyyMMdd and a UTC timestamp ending in Z are accepted;
                    // other forms leave Birthday unchanged, and a parsed timestamp is cut to its
                    // date.
                    if (DateTime.TryParseExact(value.Trim(), new[] { "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ssZ" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                        c.Birthday = day.Date;
                    break;
                // NOTE is not trimmed, so leading spaces and the line feeds from '\n' escapes are
                // kept.
                case "NOTE": c.Notes = Unescape(value); break;
                // Categories are split only at unescaped commas, then trimmed, and empty entries
                // are dropped.
                case "CATEGORIES": c.Categories = SplitUnescaped(value, ',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList(); break;
                // The check for 'B' matches ENCODING=B and ENCODING=BASE64, and values beginning
                // with http are links rather than image data, so they are not decoded.
                case "PHOTO" when parameters.Contains("B") && !value.StartsWith("http", StringComparison.OrdinalIgnoreCase):
                    // With a comma present only the text after the first comma is decoded, which
                    // drops a data-URI prefix; invalid Base64 leaves Photo unchanged.
                    try { c.Photo = Convert.FromBase64String(value.Contains(',') ? value[(value.IndexOf(',') + 1)..] : value); } catch (FormatException) { }
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// '=' followed by two hex digits becomes that byte, and any other character is added as its
    /// low 8 bits; the byte list is then read as UTF-8, so '=C3=A4' becomes 'ä'.
    /// </summary>
    private static string DecodeQuotedPrintable(string value)
    {
        var bytes = new List<byte>();
        for (var i = 0; i < value.Length; i++)
        {
            if (value[i] == '=' && i + 2 < value.Length && byte.TryParse(value.AsSpan(i + 1, 2), NumberStyles.HexNumber, null, out var b))
            { bytes.Add(b); i += 2; }
            else bytes.Add((byte)value[i]);
        }
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    // ---- CSV -------------------------------------------------------------------

    /// <summary>Bekannte Spalten (Outlook deutsch/englisch) und wohin sie gehören.</summary>
    private static readonly Dictionary<string, Action<ContactItem, string>> CsvColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Vorname"] = (c, v) => c.GivenName = v, ["First Name"] = (c, v) => c.GivenName = v,
        ["Weitere Vornamen"] = (c, v) => c.MiddleName = v, ["Middle Name"] = (c, v) => c.MiddleName = v,
        ["Nachname"] = (c, v) => c.Surname = v, ["Last Name"] = (c, v) => c.Surname = v,
        ["Anrede"] = (c, v) => c.Title = v, ["Title"] = (c, v) => c.Title = v,
        ["Firma"] = (c, v) => c.Company = v, ["Company"] = (c, v) => c.Company = v,
        ["Abteilung"] = (c, v) => c.Department = v, ["Department"] = (c, v) => c.Department = v,
        ["Position"] = (c, v) => c.JobTitle = v, ["Job Title"] = (c, v) => c.JobTitle = v,
        ["E-Mail-Adresse"] = (c, v) => c.Emails.Add(v), ["E-mail Address"] = (c, v) => c.Emails.Add(v),
        ["E-Mail 2: Adresse"] = (c, v) => c.Emails.Add(v), ["E-mail 2 Address"] = (c, v) => c.Emails.Add(v),
        ["Telefon geschäftlich"] = (c, v) => c.BusinessPhone = v, ["Business Phone"] = (c, v) => c.BusinessPhone = v,
        ["Mobiltelefon"] = (c, v) => c.MobilePhone = v, ["Mobile Phone"] = (c, v) => c.MobilePhone = v,
        ["Telefon privat"] = (c, v) => c.HomePhone = v, ["Home Phone"] = (c, v) => c.HomePhone = v,
        ["Fax geschäftlich"] = (c, v) => c.BusinessFax = v, ["Business Fax"] = (c, v) => c.BusinessFax = v,
        ["Straße geschäftlich"] = (c, v) => c.BusinessAddress.Street = v, ["Business Street"] = (c, v) => c.BusinessAddress.Street = v,
        ["Ort geschäftlich"] = (c, v) => c.BusinessAddress.City = v, ["Business City"] = (c, v) => c.BusinessAddress.City = v,
        ["Postleitzahl geschäftlich"] = (c, v) => c.BusinessAddress.PostalCode = v, ["Business Postal Code"] = (c, v) => c.BusinessAddress.PostalCode = v,
        ["Land/Region geschäftlich"] = (c, v) => c.BusinessAddress.Country = v, ["Business Country/Region"] = (c, v) => c.BusinessAddress.Country = v,
        ["Straße privat"] = (c, v) => c.HomeAddress.Street = v, ["Home Street"] = (c, v) => c.HomeAddress.Street = v,
        ["Ort privat"] = (c, v) => c.HomeAddress.City = v, ["Home City"] = (c, v) => c.HomeAddress.City = v,
        ["Postleitzahl privat"] = (c, v) => c.HomeAddress.PostalCode = v, ["Home Postal Code"] = (c, v) => c.HomeAddress.PostalCode = v,
        ["Land/Region privat"] = (c, v) => c.HomeAddress.Country = v, ["Home Country/Region"] = (c, v) => c.HomeAddress.Country = v,
        ["Webseite"] = (c, v) => c.WebPage = v, ["Web Page"] = (c, v) => c.WebPage = v,
        ["Notizen"] = (c, v) => c.Notes = v, ["Notes"] = (c, v) => c.Notes = v,
    };

    /// <summary>
    /// Liest eine CSV-Datei (Komma oder Semikolon) mit Kopfzeile. <paramref name="columns"/> erhält die
    /// Spaltennamen; Zeilen ohne Namen, Firma und E-Mail fallen weg.
    /// </summary>
    public static List<ContactItem> ImportCsv(string text, out List<string> columns)
    {
        var rows = CsvRows(text);
        // Header names are trimmed; an empty text yields no rows and so no columns.
        columns = rows.Count > 0 ? rows[0].Select(h => h.Trim()).ToList() : [];
        // known holds, per column position, the setter from CsvColumns or null, found
        // case-insensitively through the dictionary's comparer.
        var known = columns.Select(h => CsvColumns.GetValueOrDefault(h)).ToList();
        var result = new List<ContactItem>();
        // A file without any known header returns an empty list instead of contacts with nothing
        // filled in.
        if (known.All(k => k is null))
            return result;
        foreach (var row in rows.Skip(1))
        {
            var c = new ContactItem();
            // The loop stops at the shorter of row and header, so surplus cells are ignored and
            // missing cells leave fields empty; blank cells are not passed on and values are
            // trimmed.
            for (var i = 0; i < row.Count && i < known.Count; i++)
                if (known[i] is { } set && row[i].Trim().Length > 0)
                    set(c, row[i].Trim());
            // A row with no given name, surname, company or e-mail is dropped; a row holding only
            // a phone number yields no contact.
            if (c.GivenName.Length + c.Surname.Length + c.Company.Length + c.Emails.Count == 0)
                continue;
            Name(c);
            result.Add(c);
        }
        return result;
    }

    private static List<List<string>> CsvRows(string text)
    {
        var firstLine = text.Split('\n')[0];
        // The separator comes from the first line only: more semicolons than commas chooses ';', a
        // tie or fewer chooses ','; 'Vorname;Nachname;Firma' gives ';'.
        var separator = firstLine.Count(ch => ch == ';') > firstLine.Count(ch => ch == ',') ? ';' : ',';
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        // quoted is true between an opening quote and its closing quote and carries across line
        // breaks, so a quoted field may span several lines.
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (quoted)
            {
                // Inside quotes a doubled quote stands for one literal quote; a single quote ends
                // the quoted part.
                if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else if (ch == '"') quoted = false;
                else field.Append(ch);
            }
            else if (ch == '"') quoted = true;
            else if (ch == separator) { row.Add(field.ToString()); field.Clear(); }
            else if (ch == '\n' || ch == '\r')
            {
                // CRLF counts as one row end; a lone CR or LF ends the row too.
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(field.ToString()); field.Clear();
                // Rows whose fields are all empty, such as blank lines, are not kept.
                if (row.Any(f => f.Length > 0)) rows.Add(row);
                row = [];
            }
            else field.Append(ch);
        }
        // The last row needs no line break at the end of the text; it is added here under the same
        // non-empty rule.
        row.Add(field.ToString());
        if (row.Any(f => f.Length > 0)) rows.Add(row);
        return rows;
    }
}

/// <summary>Anzeigetexte eines Kontakts.</summary>
public static class ContactText
{
    /// <summary>Der Name, wie er in einer Mailadresse steht: Anzeigename, sonst Vor- und Nachname, sonst „Speichern unter“ oder Firma.</summary>
    public static string DisplayForMail(ContactItem c)
        => c.DisplayName.Trim().Length > 0 ? c.DisplayName.Trim()
            : string.Join(" ", new[] { c.GivenName, c.MiddleName, c.Surname }.Select(s => s.Trim()).Where(s => s.Length > 0)) is { Length: > 0 } name ? name
            : c.FileAs.Trim().Length > 0 ? c.FileAs.Trim() : c.Company.Trim().Length > 0 ? c.Company.Trim() : c.PrimaryEmail;
}

/// <summary>Befehle auf Kontakten: kopieren, verschieben, importieren.</summary>
public static class ContactCommands
{
    /// <summary>Eine tiefe Kopie mit derselben Kennung.</summary>
    public static ContactItem Clone(ContactItem c)
        => System.Text.Json.JsonSerializer.Deserialize<ContactItem>(System.Text.Json.JsonSerializer.Serialize(c))!;

    /// <summary>Ein Dateiname aus dem Namen; leer wird „Kontakt“.</summary>
    public static string SafeFileName(string name)
        => FileNames.Sanitize(name.Trim()) is { Length: > 0 } safe ? safe : L.T("Kontakt");

    /// <summary>Kopiert (neue Kennung) oder verschiebt die Kontakte in den Ordner.</summary>
    public static async Task MoveOrCopyAsync(ProfileSession session, IReadOnlyList<ContactItem> contacts, FolderItem target, bool copy)
    {
        // Contacts are processed in list order, each one's store calls awaited before the next
        // contact.
        foreach (var contact in contacts)
        {
            // Moving into the folder the contact is already in is skipped; copying into the same
            // folder still creates a duplicate.
            if (!copy && contact.FolderId == target.Id) continue;
            // The clone is changed and saved, so the passed-in objects keep their old folder and
            // ids.
            var moved = Clone(contact);
            moved.FolderId = target.Id;
            moved.AccountId = target.AccountId;
            // RemoteId and RemoteChangeKey are cleared so the saved contact carries no server
            // identity from its source.
            moved.RemoteId = null;
            moved.RemoteChangeKey = string.Empty;
            // A copy gets a new Id; a move keeps the Id, and the original is deleted before the
            // clone with that Id is saved.
            if (copy)
                moved.Id = StoreItem.NewId();
            else
                await session.Items.DeleteContactAsync(contact).ConfigureAwait(false);
            await session.Items.SaveContactAsync(moved).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// count and folderName fill the two placeholders of the localized message.
    /// </summary>
    public static string MoveOrCopyStatus(bool copy, int count, string folderName)
        => copy ? L.T("{0} Kontakt(e) nach „{1}“ kopiert.", count, folderName) : L.T("{0} Kontakt(e) nach „{1}“ verschoben.", count, folderName);

    /// <summary>
    /// Speichert die Kontakte im Ordner; ein Kontakt, dessen E-Mail-Adresse (ohne Adresse: Name) dort
    /// schon steht, wird übersprungen.
    /// </summary>
    public static async Task<(int Imported, int Skipped)> ImportAsync(ProfileSession session, IReadOnlyList<ContactItem> contacts, FolderItem folder)
    {
        // Only contacts already in the target folder are compared against.
        var existing = await session.Items.GetContactsAsync(folder.Id).ConfigureAwait(false);
        var keys = existing.SelectMany(Keys).ToHashSet(StringComparer.OrdinalIgnoreCase);
        int imported = 0, skipped = 0;
        foreach (var contact in contacts)
        {
            // One shared key is enough to skip the whole contact.
            if (Keys(contact).Any(keys.Contains)) { skipped++; continue; }
            // The passed-in contact itself is changed and saved with a new Id, the target folder
            // and account, and no RemoteId.
            contact.Id = StoreItem.NewId();
            contact.FolderId = folder.Id;
            contact.AccountId = folder.AccountId;
            contact.RemoteId = null;
            await session.Items.SaveContactAsync(contact).ConfigureAwait(false);
            // Keys of each saved contact are added at once, so a second contact with the same
            // address in the same import list is also skipped.
            foreach (var key in Keys(contact)) keys.Add(key);
            imported++;
        }
        return (imported, skipped);
    }

    /// <summary>
    /// A contact with at least one non-blank e-mail is keyed by each trimmed address with an '@'
    /// prefix; otherwise by 'n:' plus DisplayForMail, so a name key never equals an address key.
    /// </summary>
    private static IEnumerable<string> Keys(ContactItem c)
        => c.Emails.Count(e => e.Trim().Length > 0) > 0
            ? c.Emails.Where(e => e.Trim().Length > 0).Select(e => "@" + e.Trim())
            : [ "n:" + ContactText.DisplayForMail(c) ];
}
