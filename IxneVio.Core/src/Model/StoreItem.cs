using System;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Basisklasse aller persistierten Objekte (Konten, Ordner, Mails, Termine, Notizen).</summary>
public abstract class StoreItem
{
    /// <summary>
    /// A fresh 32-character hex id without dashes is assigned on construction; deserialised objects
    /// overwrite it with their stored value.
    /// </summary>
    public string Id { get; set; } = NewId();

    /// <summary>
    /// Set at construction time in UTC; stored objects replace it on load.
    /// </summary>
    public DateTime ModifiedUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Format "N" gives 32 hex digits with no dashes or braces.
    /// </summary>
    public static string NewId() => Guid.NewGuid().ToString("N");
}

/// <summary>E‑Mail-Adresse mit optionalem Anzeigenamen.</summary>
public class AddressInfo
{
    public string Name { get; set; } = string.Empty;

    public string Address { get; set; } = string.Empty;

    public AddressInfo()
    {
    }

    public AddressInfo(string name, string address)
    {
        // Null arguments become empty strings so Display and ToString never meet a null.
        Name = name ?? string.Empty;
        Address = address ?? string.Empty;
    }

    /// <summary>
    /// Computed from Name and Address and excluded from both JSON and BSON storage.
    /// </summary>
    [JsonIgnore, BsonIgnore]
    public string Display => string.IsNullOrWhiteSpace(Name) ? Address : Name;

    public override string ToString()
    {
        // A name equal to the address would print as "a@b <a@b>", so the bare address is used
        // instead; a blank name also gives the bare address.
        return string.IsNullOrWhiteSpace(Name) || Name == Address ? Address : $"{Name} <{Address}>";
    }
}

/// <summary>
/// Verteilerliste aus dem Adressbuch. Verhält sich in allen Adressfeldern wie eine
/// einzelne Adresse: beim Senden wird sie durch ihre Mitgliedsadressen ersetzt.
/// </summary>
public sealed class AddressGroup : AddressInfo
{
    /// <summary>
    /// The group passes an empty address to the base class, so Address stays empty and only Name
    /// and Members identify it.
    /// </summary>
    public AddressGroup(string name, IEnumerable<AddressInfo> members) : base(name, string.Empty)
    {
        // Mitglieder ohne E‑Mail‑Adresse (Telefonnummer …) sind in einer Mailliste unbrauchbar.
        Members = members.Where(m => m.Address.Contains('@')).ToList();
    }

    /// <summary>
    /// Holds only members whose address contains '@'; the filter runs once in the constructor, so
    /// later changes to the source list are not seen.
    /// </summary>
    public List<AddressInfo> Members { get; }

    /// <summary>
    /// Shows just the group name, since the group has no address of its own to print.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>Postanschrift einer Kontaktperson.</summary>
public class PostalAddress
{
    public string Street { get; set; } = string.Empty;

    public string PostalCode { get; set; } = string.Empty;

    public string City { get; set; } = string.Empty;

    public string State { get; set; } = string.Empty;

    public string Country { get; set; } = string.Empty;

    /// <summary>True, wenn weder Straße noch Postleitzahl, Ort oder Land angegeben sind.</summary>
    [JsonIgnore, BsonIgnore]
    public bool IsEmpty => string.IsNullOrWhiteSpace(Street) && string.IsNullOrWhiteSpace(PostalCode)
        && string.IsNullOrWhiteSpace(City) && string.IsNullOrWhiteSpace(Country);

    /// <summary>
    /// Postal code and city share one line and empty parts are skipped, so a code of "8010" with no
    /// city gives the line "8010", and an all-blank address gives an empty string.
    /// </summary>
    public override string ToString() => string.Join(Environment.NewLine,
        new[] { Street, (PostalCode + " " + City).Trim(), State, Country }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
}

/// <summary>
/// Frequenz und Parameter einer Terminserie. Einmalige und abgeleitete Termine
/// tragen kein Muster; die Tag‑ und Monatsangaben sind erst für die jeweilige
/// Frequenz gültig.
/// </summary>
public class RecurrencePattern
{
    public RecurrenceFrequency Frequency { get; set; }

    /// <summary>Wiederholungsabstand in Einheiten der Frequenz; 1 bedeutet jeden Tag/Monat/Jahr.</summary>
    public int Interval { get; set; } = 1;

    /// <summary>Wochentage bei wöchentlicher Wiederholung; leer bedeutet nur den Tag des Starttermins.</summary>
    public List<DayOfWeek> DaysOfWeek { get; set; } = new();

    /// <summary>Monatstag bei monatlicher oder jährlicher Wiederholung; 0 bedeutet den Tag des Starttermins.</summary>
    public int DayOfMonth { get; set; }

    /// <summary>Monat bei jährlicher Wiederholung (1 …12).</summary>
    public int Month { get; set; }

    /// <summary>Lokales Datum des letzten möglichen Vorkommens; null bedeutet ohne Enddatum.</summary>
    public DateTime? EndDate { get; set; }

    /// <summary>Anzahl der zu erzeugenden Vorkommen; 0 bedeutet ohne Begrenzung durch die Anzahl.</summary>
    public int Count { get; set; }
}

public class MailAccount : StoreItem
{
    public AccountKind Kind { get; set; }

    public string Name { get; set; } = string.Empty;

    public string SenderName { get; set; } = string.Empty;

    public string EmailAddress { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public int SortOrder { get; set; }

    public string IncomingHost { get; set; } = string.Empty;

    /// <summary>
    /// Defaults assume an IMAP port; a plain or POP3 server needs this changed alongside
    /// IncomingSecurity.
    /// </summary>
    public int IncomingPort { get; set; } = 993;

    public ConnectionSecurity IncomingSecurity { get; set; }

    public string UserName { get; set; } = string.Empty;

    /// <summary>In Windows DPAPI verschlüsseltes Passwort (base64).</summary>
    public string ProtectedPassword { get; set; } = string.Empty;

    public string SmtpHost { get; set; } = string.Empty;

    /// <summary>
    /// The SMTP default is the submission port; SmtpSecurity must match whatever port is chosen.
    /// </summary>
    public int SmtpPort { get; set; } = 587;

    public ConnectionSecurity SmtpSecurity { get; set; }

    public bool SmtpRequiresAuthentication { get; set; } = true;

    public bool SmtpUseIncomingCredentials { get; set; } = true;

    public string SmtpUserName { get; set; } = string.Empty;

    /// <summary>In Windows DPAPI verschlüsseltes SMTP-Passwort (base64).</summary>
    public string SmtpProtectedPassword { get; set; } = string.Empty;

    /// <summary>Microsoft 365 (Graph): freigegebene Postfächer des Kontos.</summary>
    public List<string> SharedMailboxes { get; set; } = new();

    /// <summary>Microsoft 365 (Graph): ermittelte Postfächer des Benutzers.</summary>
    public List<string> DiscoveredMailboxes { get; set; } = new();

    [JsonIgnore, BsonIgnore]
    public List<string> AllSharedMailboxes => SharedMailboxes.Concat(DiscoveredMailboxes)
        .Select(s => s.Trim().ToLowerInvariant())
        .Where(s => s.Contains('@') && !string.Equals(s, EmailAddress, StringComparison.OrdinalIgnoreCase))
        .Distinct().ToList();

    public string TenantId { get; set; } = string.Empty;

    public string ClientId { get; set; } = string.Empty;

    public List<string> SharedTypeMailboxes { get; set; } = new();

    public string MsalAccountId { get; set; } = string.Empty;

    public string LoginName { get; set; } = string.Empty;

    public string DefaultCalendarId { get; set; } = string.Empty;

    public string DefaultContactFolderId { get; set; } = string.Empty;

    /// <summary>IMAP‑Konto mit XOAUTH2.</summary>
    public bool GoogleMailOAuth { get; set; }

    public bool GoogleMailGranted { get; set; }

    /// <summary>Refresh‑Token, mit Windows (DPAPI) verschlüsselt.</summary>
    public string GoogleProtectedRefreshToken { get; set; } = string.Empty;

    public string GoogleEmail { get; set; } = string.Empty;

    /// <summary>OAuth‑Client des Nutzers; leer = eingebauter öffentlicher Client.</summary>
    public string GoogleClientId { get; set; } = string.Empty;

    public string GoogleProtectedClientSecret { get; set; } = string.Empty;

    public string HarborIssuer { get; set; } = string.Empty;

    public string HarborClientId { get; set; } = string.Empty;

    public DateTime HarborTokenUtc { get; set; }

    public string HarborProtectedRefreshToken { get; set; } = string.Empty;

    public string HarborUser { get; set; } = string.Empty;

    /// <summary>Adresse der Webseite, auf der App-Passwörter anzulegen sind.</summary>
    public string HarborAppPasswordsUrl { get; set; } = string.Empty;

    /// <summary>
    /// SyncIntervalMinutes and QuickPollSeconds are independent timers; a value of zero is not
    /// guarded here.
    /// </summary>
    public int SyncIntervalMinutes { get; set; } = 1;

    public int QuickPollSeconds { get; set; } = 30;

    /// <summary>Offline-Zeitraum für Mails: -1 = alle, 0 = keine, sonst Tage.</summary>
    public int OfflineDays { get; set; } = -1;

    /// <summary>Offline-Zeitraum für Termine/Notizen: 0 = kein Limit, sonst Monate.</summary>
    public int OfflineMonths { get; set; } = 12;

    /// <summary>Abgeholte Nachrichten altersbasiert vom Server entfernen (Tage; 0 = aus).</summary>
    public int RemoveFromServerDays { get; set; }

    public bool LeaveOnServer { get; set; } = true;

    public bool SaveSentOnServer { get; set; } = true;

    public bool SyncJunk { get; set; }

    public bool UseIdle { get; set; } = true;

    public string ReplyTo { get; set; } = string.Empty;

    public List<string> Aliases { get; set; } = new();

    /// <summary>Im Ordnerbaum die zugehörige Adresse unter dem Kontonamen zeigen.</summary>
    public bool ShowAliasInList { get; set; }

    public List<string> DiscoveredAliases { get; set; } = new();

    /// <summary>
    /// Same normalisation as the shared mailboxes: trimmed, lowercased, must contain '@', never the
    /// account's own address, duplicates removed.
    /// </summary>
    [JsonIgnore, BsonIgnore]
    public List<string> AllAliases => Aliases.Concat(DiscoveredAliases)
        .Select(s => s.Trim().ToLowerInvariant())
        .Where(s => s.Contains('@') && !string.Equals(s, EmailAddress, StringComparison.OrdinalIgnoreCase))
        .Distinct().ToList();

    /// <summary>Kann unter dieser Absenderadresse gesendet werden?</summary>
    public bool HasSenderAddress(string address) =>
        !string.IsNullOrWhiteSpace(address)
        && (string.Equals(address.Trim(), EmailAddress, StringComparison.OrdinalIgnoreCase)
            || AllAliases.Contains(address.Trim().ToLowerInvariant())
            || (Kind == AccountKind.Microsoft365
                && AllSharedMailboxes.Contains(address.Trim().ToLowerInvariant())));

    public List<SenderSignature> SenderSignatures { get; set; } = new();

    /// <summary>Signaturen für neue Nachrichten und für Antwort/Weiterleiten, zusammengelegt
    /// aus der allgemeinen Voreinstellung und der zur Absenderadresse passenden.</summary>
    public (string New, string Reply) SignatureIdsFor(string address)
    {
        // The account's own address and an empty address fall back to the account-wide defaults;
        // only other addresses look up a per-sender entry, compared case-insensitively after
        // trimming.
        var sig = string.IsNullOrWhiteSpace(address) || string.Equals(address.Trim(), EmailAddress, StringComparison.OrdinalIgnoreCase)
            ? null : SenderSignatures.FirstOrDefault(s => string.Equals(s.Address, address.Trim(), StringComparison.OrdinalIgnoreCase));
        // Each slot falls back on its own, so a sender entry with only a reply signature still
        // takes the account's new-message signature.
        return (sig?.SignatureIdNew ?? SignatureIdNew, sig?.SignatureIdReply ?? SignatureIdReply);
    }

    public string SignatureIdNew { get; set; } = string.Empty;

    public string SignatureIdReply { get; set; } = string.Empty;

    public ComposeFont ComposeFont { get; set; }

    public bool AcceptAllCertificates { get; set; }

    public bool NeedsLogin { get; set; }

    public string LastError { get; set; } = string.Empty;

    /// <summary>
    /// Falls back to the address when no name is set, which ToString also relies on.
    /// </summary>
    [JsonIgnore, BsonIgnore]
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? EmailAddress : Name;

    public override string ToString() => DisplayName;
}

public class FolderItem : StoreItem
{
    public string AccountId { get; set; } = string.Empty;

    public string? ParentId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Mailbox { get; set; } = string.Empty;

    /// <summary>Serverseitige ID des Ordners.</summary>
    public string? RemoteId { get; set; }

    public FolderKind Kind { get; set; }

    public SpecialFolder Special { get; set; }

    public int UnreadCount { get; set; }

    public int TotalCount { get; set; }

    public bool IsFavorite { get; set; }

    public bool IsVisible { get; set; } = true;

    public bool InAllInboxes { get; set; }

    public int SortOrder { get; set; }

    /// <summary>Ordnerfarbe im Baum und in der Leiste (ARGB; 0 = keine).</summary>
    public int Color { get; set; }

    /// <summary>Bei jedem Konto der Standard-Sammelordner für Termine bzw. Kontakte.</summary>
    public bool IsDefault { get; set; }

    /// <summary>Freigegebener Ordner: im Baum geführt, aber nicht schreibbar
    /// (Termin‑ und Kontaktordner).</summary>
    public bool ReadOnly { get; set; }

    /// <summary>IMAP‑Ordner: nicht an Synchronisation und Benachrichtigung teilnehmen.</summary>
    public bool NoSync { get; set; }

    /// <summary>IMAP‑UIDVALIDITY – UIDs sind nur innerhalb einer Ordnergeneration gültig.</summary>
    public long UidValidity { get; set; }

    /// <summary>Höchste lokal verarbeitete UID.</summary>
    public long LastUid { get; set; }

    public long HighestModSeq { get; set; }

    /// <summary>Kalenderformat: 1 = vor der Datenmigration gespeichert (Zeiten waren lokale
    /// Ortszeiten mit Z-Marker), 2 = überall UTC.</summary>
    public int SyncFormat { get; set; }

    public DateTime? LastSyncUtc { get; set; }

    /// <summary>Mails: künftig nur lokal übernehmen, was nach diesem Zeitpunkt eingegangen ist
    /// (null = unbegrenzt).</summary>
    public DateTime? CachedSinceUtc { get; set; }

    /// <summary>Von der Serversuche nachgeladene, beim nächsten Vollabgleich wieder abzuräumende
    /// ältere Mails dieses Ordners: ab wann.</summary>
    public DateTime? LoadedSinceUtc { get; set; }

    public string SyncState { get; set; } = string.Empty;

    public override string ToString() => Name;
}

public class MailItem : StoreItem, IFolderItem
{
    public string AccountId { get; set; } = string.Empty;
    public string FolderId { get; set; } = string.Empty;

    /// <summary>Message-ID (Kopfzeile).</summary>
    public string MessageId { get; set; } = string.Empty;

    /// <summary>Nachrichten-ID der beantworteten Nachricht (Kopfzeile In‑Reply‑To).</summary>
    public string InReplyTo { get; set; } = string.Empty;

    /// <summary>Schlüssel der Gesprächsgruppe.</summary>
    public string ConversationKey { get; set; } = string.Empty;

    /// <summary>IMAP‑UID im Ordner bzw. Graph‑ID.</summary>
    public string? RemoteId { get; set; }

    /// <summary>Kontointerne Empfangsadressen, normalisiert.</summary>
    public List<string>? DeliveredTo { get; set; }

    public string Subject { get; set; } = string.Empty;

    public string FromName { get; set; } = string.Empty;

    public string FromAddress { get; set; } = string.Empty;

    public List<AddressInfo> To { get; set; } = new();

    public List<AddressInfo> Cc { get; set; } = new();

    public List<AddressInfo> Bcc { get; set; } = new();

    public DateTime ReceivedUtc { get; set; } = DateTime.UtcNow;

    public DateTime SentUtc { get; set; } = DateTime.UtcNow;

    public long Size { get; set; }

    public bool IsRead { get; set; }

    public FlagStatus Flag { get; set; }

    public DateTime? FlagDueUtc { get; set; }

    public bool HasAttachments { get; set; }

    /// <summary>Entwurf.</summary>
    public bool IsDraft { get; set; }

    /// <summary>Diese Mail wurde beantwortet.</summary>
    public bool IsAnswered { get; set; }

    /// <summary>Diese Mail wurde weitergeleitet.</summary>
    public bool IsForwarded { get; set; }

    /// <summary>Zeitstempel der Aktion zu <see cref="IsAnswered"/>.</summary>
    public DateTime? AnsweredUtc { get; set; }

    /// <summary>Zeitstempel der Aktion zu <see cref="IsForwarded"/>.</summary>
    public DateTime? ForwardedUtc { get; set; }

    public Importance Importance { get; set; } = Importance.Normal;

    public List<AttachmentInfo> Attachments { get; set; } = new();

    /// <summary>Kategorienamen.</summary>
    public List<string> Categories { get; set; } = new();

    public string Preview { get; set; } = string.Empty;

    public string BodyText { get; set; } = string.Empty;

    /// <summary>True, sobald der Inhalt lokal liegt; sonst holt Open ihn nach.</summary>
    public bool BodyAvailable { get; set; }

    /// <summary>True, sobald der Anhang-Textindex aus dem lokalen Nachrichteninhalt erzeugt wurde.</summary>
    public bool AttachmentIndexed { get; set; }

    public bool OnlineOnly { get; set; }

    public bool RulesPending { get; set; }

    /// <summary>Erkannte Telefonnummern.</summary>
    public List<PhoneHit>? PhoneHits { get; set; }

    /// <summary>
    /// Not stored; derived from FromName and FromAddress each time it is read.
    /// </summary>
    [JsonIgnore, BsonIgnore]
    public string FromDisplay => string.IsNullOrWhiteSpace(FromName) ? FromAddress : FromName;
}

public class CalendarEvent : StoreItem, IFolderItem
{
    public string AccountId { get; set; } = string.Empty;
    public string FolderId { get; set; } = string.Empty;

    public string ICalUid { get; set; } = string.Empty;

    public string? RemoteId { get; set; }

    /// <summary>Graph-Änderungskennung fuer optimistische Gleichzeitigkeit.</summary>
    public string RemoteChangeKey { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    public string Location { get; set; } = string.Empty;

    public string BodyHtml { get; set; } = string.Empty;

    public DateTime StartUtc { get; set; }

    public DateTime EndUtc { get; set; }

    /// <summary>
    /// With AllDay set, StartUtc and EndUtc still carry the time span; nothing here forces midnight
    /// boundaries.
    /// </summary>
    public bool AllDay { get; set; }

    public bool IsPrivate { get; set; }

    public ShowAs ShowAs { get; set; } = ShowAs.Busy;

    public Importance Importance { get; set; } = Importance.Normal;

    public List<string> Categories { get; set; } = new();

    /// <summary>Erinnerungsvorlauf in Minuten.</summary>
    public int? ReminderMinutes { get; set; } = 15;

    public DateTime? ReminderDismissedUntilUtc { get; set; }

    public DateTime? SnoozedUntilUtc { get; set; }

    public string OrganizerName { get; set; } = string.Empty;

    public string OrganizerAddress { get; set; } = string.Empty;


    // Wiederholung; Starttermin ist immer der erste Termin der Serie.
    public RecurrencePattern? Recurrence { get; set; }

    /// <summary>Von einer Serie abgeleiteter Termin.</summary>
    public bool IsOccurrence { get; set; }

    /// <summary>Dieser abgeleitete Termin entfällt in der Serie.</summary>
    public bool IsCancelled { get; set; }

    public OnlineMeetingProvider OnlineMeetingProvider { get; set; }

    /// <summary>Ende des letzten möglichen Vorkommens der Serie.</summary>
    public DateTime SeriesEndUtc { get; set; }
    public List<Attendee> Attendees { get; set; } = new();

    /// <summary>
    /// New events default to the organizer role; received invitations need another value here.
    /// </summary>
    public AttendeeResponse MyResponse { get; set; } = AttendeeResponse.Organizer;

    /// <summary>Aus einer Sicht (Gruppenordner) kopierter Termin: Original + Herkunftsordner.</summary>
    public string CopiedFromFolderId { get; set; } = string.Empty;
    public string CopiedFromName { get; set; } = string.Empty;

    /// <summary>Im Kurzzeitgedächtnis materialisierte Serie: ab wann der intern
    /// gehaltene Bestand steht; der Zeitraumwechsel lädt bei Bedarf nach.</summary>
    public DateTime? LoadedUtc { get; set; }

    /// <summary>Enthält neben dem Organizer mindestens einen anderen Teilnehmer.</summary>
    [JsonIgnore, BsonIgnore]
    public bool IsMeeting => Attendees.Count > 0;

    /// <summary>Ausnahmedaten der Serie (UTC).</summary>
    public List<DateTime> ExceptionDatesUtc { get; set; } = new();

    /// <summary>Remote-ID des Serienmasters.</summary>
    public string SeriesMasterRemoteId { get; set; } = string.Empty;

    /// <summary>Adresse der Online-Besprechung.</summary>
    public string OnlineMeetingUrl { get; set; } = string.Empty;
}

public class NoteItem : StoreItem, IFolderItem
{
    public string AccountId { get; set; } = string.Empty;
    public string FolderId { get; set; } = string.Empty;

    public string? RemoteId { get; set; }

    public string Text { get; set; } = string.Empty;

    public NoteColor Color { get; set; }

    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    public List<string> Categories { get; set; } = new();

    [JsonIgnore, BsonIgnore]
    public string Title
    {
        get
        {
            // A null Text is treated as empty; only the first line before '\n' is used, trimmed,
            // so a trailing '\r' from "\r\n" text is removed.
            var firstLine = (Text ?? string.Empty).Split('\n').FirstOrDefault()?.Trim() ?? string.Empty;
            // A blank first line yields the localised placeholder, so Title is never empty.
            return firstLine.Length == 0 ? L.T("(leere Notiz)") : firstLine;
        }
    }
}

/// <summary>Signatur zu einer wählbaren Absenderadresse.</summary>
public class SenderSignature
{
    public string Address { get; set; } = string.Empty;

    public string? SignatureIdNew { get; set; }

    public string? SignatureIdReply { get; set; }
}
