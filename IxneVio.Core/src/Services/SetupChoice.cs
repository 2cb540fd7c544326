using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Nach der automatischen Suchen getroffene Wahl fuer die Einrichtung.</summary>
public sealed class SetupChoice
{
    /// <summary>
    /// Set once at construction; AccountKind, UsesPassword, IsHarbor, Title and Description are all
    /// computed from it on each read, so changing the kind changes every one of them together.
    /// </summary>
    public SetupChoiceKind Kind { get; init; }
    /// <summary>
    /// Defaults to an empty string rather than null, like Url, so callers can read it without a
    /// null check when the search left nothing to report.
    /// </summary>
    public string Detail { get; init; } = string.Empty;

    /// <summary><c>true</c>, wenn alles aus der Adresse ermittelt wurde; sonst steht in
    /// <see cref="Url"/> die Webadresse, die geprueft werden konnte.</summary>
    public bool Found { get; init; }

    /// <summary>Die gefundenen Postfacheinstellungen, falls <see cref="Kind"/> ein IMAP- oder
    /// POP-Postfach bezeichnet; sonst <c>null</c>.</summary>
    public MailServerSettings? Mail { get; init; }

    /// <summary>Die gefundene VelleDex-Verbindung, falls <see cref="Kind"/>
    /// <see cref="SetupChoiceKind.Harbor"/> oder <see cref="SetupChoiceKind.HarborImap"/> ist; sonst
    /// <c>null</c>.</summary>
    public HarborServerInfo? Harbor { get; init; }

    /// <summary>Die Webadresse, die bei einem nicht gefundenen Dienst manuell uebernommen werden kann.</summary>
    public string Url { get; init; } = string.Empty;

    /// <summary>Ob das Ergebnis zu VelleDex gehoert.</summary>
    public bool IsHarbor => Kind is SetupChoiceKind.Harbor or SetupChoiceKind.HarborImap;

    /// <summary>Ob zur Einrichtung an Stelle der Anmeldung im Browser ein Kennwort verwendet wird.</summary>
    public bool UsesPassword => !(Kind is SetupChoiceKind.Microsoft365 or SetupChoiceKind.Harbor
        or SetupChoiceKind.HarborImap or SetupChoiceKind.Google);

    /// <summary>Das Sync-Datenbankprofil, das diese Einrichtung anmeldet.</summary>
    public AccountKind AccountKind => Kind switch
    {
        SetupChoiceKind.Microsoft365 => AccountKind.Microsoft365,
        SetupChoiceKind.Harbor => AccountKind.Jmap,
        SetupChoiceKind.Ews => AccountKind.ExchangeEws,
        SetupChoiceKind.ActiveSync => AccountKind.ExchangeActiveSync,
        SetupChoiceKind.Jmap => AccountKind.Jmap,
        SetupChoiceKind.Pop3 => AccountKind.Pop3,
        SetupChoiceKind.CalDav => AccountKind.CalDav,
        _ => AccountKind.Imap,
    };

    /// <summary>Die Bezeichnung in der Auswahl.</summary>
    public string Title => Kind switch
    {
        SetupChoiceKind.Microsoft365 => L.T("Microsoft 365 / Exchange Online"),
        SetupChoiceKind.Harbor => L.T("VelleDex (Anmeldung im Browser)"),
        SetupChoiceKind.HarborImap => L.T("VelleDex über IMAP/SMTP (Anmeldung im Browser)"),
        SetupChoiceKind.Google => L.T("Google (Gmail, Google Workspace) – Anmeldung im Browser"),
        SetupChoiceKind.Ews => L.T("Exchange (EWS) – Exchange-Server, grommunio"),
        SetupChoiceKind.ActiveSync => L.T("Exchange ActiveSync"),
        SetupChoiceKind.Jmap => L.T("JMAP – Stalwart, Cyrus, Fastmail"),
        SetupChoiceKind.Pop3 => "POP3/SMTP",
        SetupChoiceKind.CalDav => L.T("CalDAV/CardDAV – nur Kalender und Kontakte"),
        _ => "IMAP/SMTP",
    };

    /// <summary>Die erklaerende Zeile in der Auswahl.</summary>
    public string Description => Kind switch
    {
        SetupChoiceKind.Microsoft365 => L.T("E-Mail, Kalender, Kontakte und Aufgaben; Anmeldung bei Microsoft im Browser."),
        SetupChoiceKind.Harbor =>
            L.T("E-Mail über JMAP mit sofortiger Benachrichtigung; Anmeldung bei VelleDex im Browser, ohne Kennwort im Programm."),
        SetupChoiceKind.HarborImap =>
            L.T("E-Mail über IMAP und SMTP; Anmeldung bei VelleDex im Browser, ohne Kennwort im Programm."),
        SetupChoiceKind.Google => L.T("E-Mail über IMAP mit Google-Anmeldung, ohne App-Passwort."),
        SetupChoiceKind.Ews => L.T("E-Mail, Kalender, Kontakte und Aufgaben über die Exchange-Webdienste."),
        SetupChoiceKind.ActiveSync => L.T("E-Mail, Kalender, Kontakte und Aufgaben über ActiveSync."),
        SetupChoiceKind.Jmap => L.T("E-Mail über JMAP mit sofortiger Benachrichtigung; Kalender und Kontakte, wenn der Server CalDAV/CardDAV anbietet."),
        SetupChoiceKind.Pop3 => L.T("Nachrichten werden abgeholt und liegen dann nur auf diesem Gerät."),
        SetupChoiceKind.CalDav => L.T("Kalender, Kontakte und Aufgaben eines Servers wie Nextcloud oder mailcow, ohne E-Mail."),
        _ => L.T("E-Mail mit Ordnern auf dem Server; Kalender und Kontakte, wenn der Server CalDAV/CardDAV anbietet."),
    };
}
