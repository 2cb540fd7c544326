using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Wahl-Angaben für das Normalisieren: Landesnummer, Ortsvorwahl, internationales Präfix und
/// Inlands-Präfix — jeweils nur als Ziffern.
/// </summary>
public readonly record struct PhoneDialing(string CountryCode, string AreaCode, string InternationalPrefix, string TrunkPrefix)
{
    /// <summary>Österreich, ohne Ortsvorwahl.</summary>
    public static PhoneDialing Default => new("43", string.Empty, "00", "0");

    /// <summary>
    /// Die Angaben der Regel; eine Quelle mit eigener Landesnummer bringt auch ihre Ortsvorwahl mit,
    /// eine Quelle mit nur eigener Ortsvorwahl ersetzt nur diese.
    /// </summary>
    public static PhoneDialing From(PhoneLookupSettings settings, PhoneSource? source = null)
    {
        string international = PhoneNumbers.Digits(settings.InternationalPrefix);
        string trunk = PhoneNumbers.Digits(settings.TrunkPrefix);
        string country = settings.CountryCode;
        string area = settings.AreaCode;
        // A source country code brings its area code along, even an empty one, so the rule's area
        // code is never paired with a foreign country.
        if (source != null && PhoneNumbers.Digits(source.CountryCode).Length > 0)
        {
            country = source.CountryCode;
            area = source.AreaCode;
        }
        else if (source != null && PhoneNumbers.Digits(source.AreaCode).Length > 0)
        {
            area = source.AreaCode;
        }

        // „0043" als Landesnummer eingetragen: das internationale Präfix gehört nicht dazu.
        country = PhoneNumbers.Digits(country);
        // The length check keeps a country code equal to the prefix itself, e.g. "00", from
        // becoming empty.
        if (international.Length > 0 && country.StartsWith(international, StringComparison.Ordinal) && country.Length > international.Length)
            country = country.Substring(international.Length);

        // „0699" als Ortsvorwahl eingetragen: das Inlands-Präfix gehört nicht dazu.
        area = PhoneNumbers.Digits(area);
        // Example: trunk "0" and area "0699" give "699".
        if (trunk.Length > 0 && area.StartsWith(trunk, StringComparison.Ordinal))
            area = area.Substring(trunk.Length);

        return new PhoneDialing(country, area, international, trunk);
    }
}
