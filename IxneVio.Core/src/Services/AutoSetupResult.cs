using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Ergebnis der automatischen Einrichtung eines Kontos aus der Mail-Adresse</summary>
public sealed class AutoSetupResult
{
    /// <summary>Beschreibung eines Problems - leer, wenn keines aufgetreten ist</summary>
    public string Problem { get; init; } = string.Empty;
    /// <summary>Ob die ermittelten Daten für die Verbindung ausreichen</summary>
    public bool Complete { get; init; }
    /// <summary>
    /// Never null; a result that reports a problem still carries an empty account.
    /// </summary>
    public MailAccount Account { get; init; } = new();
    /// <summary>Ermittelte CardDAV-/CalDAV-Adresse</summary>
    public string DavUrl { get; init; } = string.Empty;

    /// <summary>Ermitteltes CalDAV-/CardDAV-Konto, falls vorhanden</summary>
    public MailAccount? DavAccount { get; init; }
}
