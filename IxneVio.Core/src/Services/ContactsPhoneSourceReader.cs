/*
 * Turns the open profile's contacts into a phone list. It loads every contact from the store,
 * drops groups, and maps each remaining contact to a ten-value row whose positions follow Columns.
 * Blank number-field and display-format settings are replaced with defaults, and the table is
 * passed to PhoneSourceFields.FromTable. No file or server is read, so the source's path and
 * connection settings play no part.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Nimmt die Kontakte des Profils als Telefonliste: keine Datei, kein Server —
/// die Liste liegt schon neben dem Programm.
/// </summary>
public sealed class ContactsPhoneSourceReader : IPhoneSourceReader
{
    /// <summary>
    /// Fallback settings, used when the source's setting is empty or whitespace; each name must
    /// match an entry in Columns.
    /// </summary>
    public const string DefaultNumberFields = "Telefon, Mobil, Privat, Fax";
    public const string DefaultDisplayFormat = "{Name} ({Firma})";
    public const string DefaultAreaFields = "PLZ, Ort";

    /// <summary>Die Spalten, die die Quelle aus jedem Kontakt liest.</summary>
    public static readonly string[] Columns = ["Name", "Firma", "Abteilung", "Position", "Telefon", "Mobil", "Privat", "Fax", "PLZ", "Ort"];

    public async Task<PhoneSourceData> ReadAsync(ProfileSession session, PhoneSource source, CancellationToken ct)
    {
        if (session is null)
        {
            throw new InvalidOperationException(L.T("Die Kontakte sind nur mit geöffnetem Profil verfügbar."));
        }
        var records = (await session.Store.QueryAsync<ContactItem>(Collections.Contacts, StoreQuery.All()).ConfigureAwait(false))
            .Where(c => !c.IsGroup)
            .Select(c =>
            {
                // Name wie in der Kontaktliste: vorgegebener Anzeigename, sonst Vor-/Nachname.
                var name = c.DisplayName.Trim().Length > 0 ? c.DisplayName : (c.GivenName + " " + c.Surname).Trim();
                // Takes the business address unless it is empty, otherwise the home address, so
                // the postal code and city always come from the same address.
                var address = c.BusinessAddress.IsEmpty ? c.HomeAddress : c.BusinessAddress;
                // Positions must line up one-to-one with Columns: index 4 feeds "Telefon", index 8
                // feeds "PLZ" and so on.
                return new[] { name, c.Company, c.Department, c.JobTitle, c.BusinessPhone, c.MobilePhone, c.HomePhone, c.BusinessFax, address.PostalCode, address.City };
            });
        // Only three settings are copied; AreaFields is passed through without a default, so an
        // empty value stays empty.
        var configuration = new PhoneSource
        {
            NumberFields = source.NumberFields.Trim().Length > 0 ? source.NumberFields : DefaultNumberFields,
            DisplayFormat = source.DisplayFormat.Trim().Length > 0 ? source.DisplayFormat : DefaultDisplayFormat,
            AreaFields = source.AreaFields
        };
        return PhoneSourceFields.FromTable(configuration, Columns, records);
    }
}
