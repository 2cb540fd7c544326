/*
 * Builds the list of importable items from a local Outlook installation. It scans file-based items
 * (signatures, QuickParts, .oft templates) through the shared importer library, then reads
 * accounts, categories, rules, favorites, contacts and appointments over COM once per selected
 * profile. Everything runs inside one STA thread started by StaThread.RunAsync. The user-visible
 * lookup sets are loaded beforehand and mark each entry as already existing. Entries that several
 * profiles share are merged into one row that lists the extra profiles, and same-named rules from
 * different mailboxes are renamed so they stay distinct. Other import sources are passed through
 * to the base ClientImporter.
 */
using System.IO;
using System.Runtime.InteropServices;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using Microsoft.Win32;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Reads the data of a local Outlook installation (COM): mail accounts, categories,
/// folder favorites and rules, contacts and appointments. The file formats themselves
/// (signatures, QuickParts, templates) are interpreted by
/// <c>WelnoTix.EmClient.Importer</c> and reach the app as
/// <see cref="WelnoTix.EmClient.Importer.Model.ImportItem"/>s.
/// </summary>
public sealed class OutlookImporter : ClientImporter
{
    /// <summary>
    /// The source defaults to Outlook; any other source makes ScanAsync and SignatureDefaults defer
    /// entirely to the base class.
    /// </summary>
    public OutlookImporter(Session.ProfileSession session,
        ImportSource source = ImportSource.Outlook) : base(session, source) { }

    /// <summary>Ist klassisches Outlook (COM) verfuegbar?</summary>
    public static bool OutlookInstalled => OutlookComReader.IsAvailable;

    /// <summary>Kann aus der gegebenen Quelle importiert werden?</summary>
    public static new bool IsAvailable(ImportSource source) => source switch
    {
        ImportSource.Thunderbird => ThunderbirdReader.FindProfile() is not null,
        ImportSource.EmClient => EmClientReader.IsAvailable,
        _ => OutlookInstalled || HasSignatures
    };

    /// <summary>Sind Outlook-Signaturen einlesbar?</summary>
    public static bool HasSignatures => WelnoTix.EmClient.Importer.Sources.OutlookSignatureSource.IsAvailable;

    /// <summary>
    /// For Outlook the per-account default signatures come from the registry and the entries are
    /// not consulted; other sources use the base implementation.
    /// </summary>
    protected override List<(string Address, string AsClient, string AsReply)> SignatureDefaults(
        IReadOnlyList<OutlookImportEntry> entries) =>
        Source == ImportSource.Outlook ? ReadOutlookSignatureDefaults() : base.SignatureDefaults(entries);

    /// <summary>
    /// The result is built on an STA thread because the COM and Word automation need it, and is
    /// handed to Finish before being returned.
    /// </summary>
    public override async Task<List<OutlookImportEntry>> ScanAsync(OutlookImportOptions options,
        IProgress<string> progress, CancellationToken ct)
    {
        // Non-Outlook sources skip all of the logic below, including clearing Notes.
        if (Source != ImportSource.Outlook) return await base.ScanAsync(options, progress, ct);
        // Notes collects the per-profile skip messages for this scan only, so earlier messages are
        // removed first.
        Notes.Clear();
        // This is captured before any reader is created. Any Outlook process that appears later in
        // the scan was therefore started by the scan itself, which drives the wait and the choice
        // of note text below.
        var outlookWasRunning = OutlookComReader.IsRunning;
        // The existing-data sets are loaded once on the calling context. They are then only read
        // on the STA thread to set each entry's Exists flag.
        var existing = await LoadExistingAsync(options);
        var existingSignatures = existing.Signatures;
        var existingTemplates = existing.Templates;
        var existingCategories = existing.Categories;
        var existingRules = existing.Rules;
        var existingAccounts = existing.Accounts;
        var existingContacts = existing.Contacts;
        var existingEvents = existing.Events;
        var mailAccounts = existing.MailAccounts;
        var mailFolders = existing.MailFolders;

        return Finish(await StaThread.RunAsync(() =>
        {
            var result = new List<OutlookImportEntry>();

            // Reine Dateimodule (Signaturen, QuickParts, OFT): der gemeinsame Scan der
            // Client-Importer-Bibliothek; Erkennung und Aufbereitung bleiben in ihr.
            if (options.Signatures)
                foreach (var item in WelnoTix.EmClient.Importer.Sources.OutlookSignatureSource.Scan(
                    progress: progress))
                {
                    // A cancellation between signatures aborts the whole STA work, and the
                    // exception reaches the awaiting caller through the task.
                    ct.ThrowIfCancellationRequested();
                    result.Add(FromTextItem(item.ToForeign(), OutlookImportKind.Signature,
                        existingSignatures.Contains(item.Name), ""));
                }

            // QuickParts: ueber Word-Automation; fehlt Word, ueber das Office-Open-XML-Format.
            if (options.QuickParts && File.Exists(WelnoTix.EmClient.Importer.Sources.QuickPartSource.DefaultTemplatePath))
            {
                // Word automation is preferred. The Word-based source is disposed when this block
                // ends, and the Open XML reader is the fallback when Word is missing.
                List<WelnoTix.EmClient.Importer.Model.ImportItem> quickParts;
                if (WelnoTix.EmClient.Importer.Sources.QuickPartSource.IsWordAvailable)
                {
                    using var quickPartSource = new WelnoTix.EmClient.Importer.Sources.QuickPartSource();
                    quickParts = [.. quickPartSource.Scan(null, progress)];
                }
                else
                    quickParts = [.. WelnoTix.EmClient.Importer.Sources.QuickPartOpenXmlSource.Scan(progress: progress)];
                foreach (var item in quickParts)
                    result.Add(FromTextItem(item.ToForeign(), OutlookImportKind.Snippet,
                        existingTemplates.Contains((TemplateKind.Snippet, item.Name.ToLowerInvariant())), ""));
            }

            // Vorlagen-Formatdateien (.oft): Betreff/Inhalt per Outlook-Automation
            if (options.Templates && WelnoTix.EmClient.Importer.Sources.OftTemplateSource.IsOutlookAvailable)
            {
                // Discovered and user-added template paths are merged case-insensitively, so a
                // file listed in both places is scanned once.
                var files = WelnoTix.EmClient.Importer.Sources.OftTemplateSource.FindTemplateFiles()
                    .Concat(options.ExtraTemplateFiles).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                // The Outlook-backed template source is only created when there is at least one
                // file to read.
                if (files.Count > 0)
                {
                    using var importer = new WelnoTix.EmClient.Importer.Sources.OftTemplateSource();
                    foreach (var item in importer.Scan(files, progress))
                        result.Add(FromTextItem(item.ToForeign(), OutlookImportKind.Template,
                            existingTemplates.Contains((TemplateKind.Message, item.Name.ToLowerInvariant())), ""));
                }
            }

            // COM is opened only when at least one COM-based option is chosen and Outlook is
            // available.
            if ((options.Categories || options.Rules || options.Favorites
                || options.Accounts || options.Contacts || options.Appointments)
                 && OutlookComReader.IsAvailable)
            {
                // Je gewaehltem Outlook-Profil werden die COM-Importe einmal ausgefuehrt;
                // ohne Auswahl einmal fuer das gerade aktive Profil.
                List<string?> profiles = options.OutlookProfiles.Count > 0
                    ? [.. options.OutlookProfiles.Select(p => (string?)p)] : [null];
                // Maps every merge key to the first entry that produced it and the index of the
                // profile it came from. Keys compare case-insensitively in the current culture.
                var merged = new Dictionary<string, (OutlookImportEntry Entry, int Index)>(StringComparer.CurrentCultureIgnoreCase);
                // Tracks rule names already used across profiles. It is only consulted when more
                // than one profile is scanned.
                var ruleNames = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
                // Set once an Outlook that the reader did not start has been read, so a second
                // profile cannot be read from that same instance.
                var otherOpen = false;   // ein bereits laufendes Outlook wurde schon eingelesen
                // The index identifies the profile in merged, which keeps duplicates within one
                // profile from collapsing into each other.
                for (var index = 0; index < profiles.Count; index++)
                {
                    var requested = profiles[index];
                    ct.ThrowIfCancellationRequested();
                    // Das vorige Profil beendet sein Outlook asynchron; ohne zu warten wuerde
                    // dieser Durchlauf kein zweites Outlook starten, sondern das noch
                    // geoeffnete des Vorgaengers als "falsches" Profil einlesen.
                    if (!outlookWasRunning && OutlookComReader.IsRunning)
                    {
                        // This is reached when Outlook was not running at scan start but is
                        // running now, which is typically the instance left over from the previous
                        // profile.
                        progress.Report(L.T("Outlook wird beendet…"));
                        // After 30 seconds without exit, this profile is skipped with a note and
                        // the loop moves on to the next one.
                        if (!OutlookComReader.WaitForOutlookExit(TimeSpan.FromSeconds(30)))
                        {
                            Notes.Add(L.T("Profil „{0}“ nicht eingelesen: Outlook hat sich nach dem" +
                                " vorigen Profil nicht rechtzeitig beendet. Bitte erneut einlesen.",
                                requested ?? string.Empty));
                            // Skipping leaves merged and ruleNames untouched for this profile.
                            continue;
                        }
                    }
                    if (requested is not null) progress.Report(L.T("Outlook: Profil „{0}“", requested));
                    OutlookComReader outlook;
                    try
                    {
                        // A null profile name opens the currently active profile.
                        outlook = new OutlookComReader(requested);
                    }
                    catch (Exception ex) when (profiles.Count > 1 && (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException))
                    {
                        // Ein ausgewaehltes Profil laesst sich nicht oeffnen: dieses
                        // ueberspringen, die anderen weiter einlesen.
                        Notes.Add(L.T("Profil „{0}“ konnte nicht geöffnet werden: {1}",
                            requested ?? string.Empty, ex.Message));
                        // The exception filter only catches when several profiles were selected.
                        // With a single profile the failure propagates out of the scan.
                        continue;
                    }
                    // The reader is disposed after each profile, including when the profile is
                    // skipped by the continue statements inside.
                    using (outlook)
                    {
                        // Ein bereits laufendes Outlook (nicht vom Reader gestartet) wird nur
                        // einmal und nur mit dem gewaehlten Profil eingelesen.
                        if (!outlook.StartedByReader)
                        {
                            // A profile counts as wrong only when a specific one was requested and
                            // Outlook reports a non-empty, case-insensitively different name. An
                            // empty reported name is accepted.
                            var wrongProfile = requested is not null && outlook.ProfileName.Length > 0
                                && !string.Equals(outlook.ProfileName, requested, StringComparison.OrdinalIgnoreCase);
                            if (otherOpen || wrongProfile)
                            {
                                // If Outlook was not running at scan start, the foreign instance
                                // must be the previous profile's, so the timeout message is
                                // reused. Otherwise the note names the open profile when it is
                                // known.
                                Notes.Add(!outlookWasRunning
                                    ? L.T("Profil „{0}“ nicht eingelesen: Outlook hat sich nach dem" +
                                        " vorigen Profil nicht rechtzeitig beendet. Bitte erneut einlesen.",
                                        requested ?? string.Empty)
                                    : outlook.ProfileName.Length > 0
                                    ? L.T("Profil „{0}“ nicht eingelesen: Outlook ist mit dem Profil" +
                                        " „{1}“ geöffnet. Zum Einlesen weiterer Profile Outlook bitte" +
                                        " schließen und erneut einlesen.",
                                        requested ?? string.Empty, outlook.ProfileName)
                                    : L.T("Profil „{0}“ nicht eingelesen: Outlook ist bereits" +
                                        " geöffnet. Zum Einlesen weiterer Profile Outlook bitte" +
                                        " schließen und erneut einlesen.",
                                        requested ?? string.Empty));
                                continue;
                            }
                            // Only reached for the first externally running Outlook. Any later
                            // profile that finds Outlook not started by the reader is skipped.
                            otherOpen = true;
                        }
                        // The requested name is preferred; with no selection the name reported by
                        // Outlook is used.
                        var profileName = requested ?? outlook.ProfileName;
                        foreach (var entry in ReadOutlookProfile(outlook, options, progress, ct,
                            mailAccounts, mailFolders, existingAccounts, existingCategories,
                            existingRules, existingContacts, existingEvents))
                        {
                            // With a single profile the profile label stays empty, so no
                            // AlsoInProfiles entries are recorded below.
                            entry.Profile = profiles.Count > 1 ? profileName : string.Empty;
                            // Gleiche Daten in mehreren Profilen werden mit einer Zeile uebernommen.
                            var keys = MergeKeys(entry);
                            // The first key that already belongs to an entry from a different
                            // profile wins. Matches from the same profile are ignored, so
                            // duplicates within one profile each keep their own row.
                            var previous = keys.Select(k => merged.TryGetValue(k, out var m) ? m : default)
                                .FirstOrDefault(m => m.Entry is not null && m.Index != index);
                            // A match adds no new row; it only records this profile once on the
                            // first entry.
                            if (previous.Entry is var first and not null)
                            {
                                if (entry.Profile.Length > 0
                                    && !first.AlsoInProfiles.Contains(entry.Profile, StringComparer.OrdinalIgnoreCase))
                                    first.AlsoInProfiles.Add(entry.Profile);
                            }
                            else
                            {
                                // Gleichnamige Regeln aus mehreren Profilen werden unterscheidbar gemacht.
                                if (entry.Payload is OutlookRule other && profiles.Count > 1
                                    && !ruleNames.Add(other.Rule.Name))
                                {
                                    // The base is the rule's original name when one is set, so
                                    // repeated renames do not stack suffixes. For example, a
                                    // second rule named Spam from mailbox Team becomes "Spam
                                    // (Team)", and if that is also taken, "Spam (Team,
                                    // profileName)".
                                    var baseName = other.OriginalName.Length > 0 ? other.OriginalName
                                        : other.Rule.Name;
                                    other.Rule.Name = $"{baseName} ({other.Mailbox})";
                                    if (!ruleNames.Add(other.Rule.Name))
                                        ruleNames.Add(other.Rule.Name = $"{baseName} ({other.Mailbox}, {profileName})");
                                    // The display name and Exists flag are recomputed because the
                                    // rule name has changed.
                                    entry.Name = other.Rule.Name;
                                    entry.Exists = existingRules.Contains(other.Rule.Name);
                                }
                                // All keys of the new entry are registered, and TryAdd keeps the
                                // earliest owner of each key.
                                foreach (var key in keys)
                                    merged.TryAdd(key, (entry, index));
                                result.Add(entry);
                            }
                        }
                    }
                }
            }
            return result;
        }));
    }

    /// <summary>
    /// The kind's numeric value prefixes every key, so items of different kinds can never merge.
    /// Appointments get two keys: the iCalendar UID, and subject plus start and end ticks. A match
    /// on either one merges them. Rules use the original name so that renaming does not change
    /// their key.
    /// </summary>
    private static string[] MergeKeys(OutlookImportEntry entry)
    {
        var prefix = ((int)entry.Kind).ToString(System.Globalization.CultureInfo.InvariantCulture) + "|";
        return entry.Payload switch
        {
            MailAccount account => [prefix + account.EmailAddress.ToLowerInvariant()],
            CategoryItem category => [prefix + category.Name],
            OutlookFavorite favorite => [prefix + favorite.Path],
            OutlookRule rule => [prefix + rule.Mailbox + "|" + rule.AccountAddress + "|"
                + (rule.OriginalName.Length > 0 ? rule.OriginalName : rule.Rule.Name)],
            ContactItem contact => [prefix + ContactKey(contact)],
            CalendarEvent appointment =>
                [prefix + appointment.ICalUid,
                 prefix + appointment.Subject + "|" + appointment.StartUtc.Ticks + "|" + appointment.EndUtc.Ticks],
            _ => [prefix + entry.Name + "|" + entry.Source]
        };
    }

    /// <summary>Liest die Outlook-Daten des geoeffneten Outlook-Profils.</summary>
    private static List<OutlookImportEntry> ReadOutlookProfile(OutlookComReader outlook,
        OutlookImportOptions options, IProgress<string> progress, CancellationToken ct,
        List<MailAccount> mailAccounts, List<FolderItem> mailFolders,
        HashSet<string> existingAccounts, HashSet<string> existingCategories,
        HashSet<string> existingRules, HashSet<string> existingContacts, HashSet<string> existingEvents)
    {
        // Entries are added in a fixed order: accounts, categories, rules, favorites, contacts,
        // appointments. Each group is included only if its option is set, and progress is reported
        // before each group is read.
        var result = new List<OutlookImportEntry>();
        if (options.Accounts)
        {
            progress.Report(L.T("Outlook: Konten"));
            foreach (var account in outlook.ReadAccounts())
                result.Add(new OutlookImportEntry
                {
                    Kind = OutlookImportKind.Account, Name = account.EmailAddress,
                    Source = account.Name, Detail = AccountDetail(account), Payload = account,
                    Exists = existingAccounts.Contains(account.EmailAddress)
                });
        }

        if (options.Categories)
        {
            progress.Report(L.T("Outlook: Kategorien"));
            foreach (var category in outlook.ReadCategories())
                result.Add(new OutlookImportEntry
                {
                    Kind = OutlookImportKind.Category, Name = category.Name,
                    Source = "Outlook", Payload = category,
                    Exists = existingCategories.Contains(category.Name)
                });
        }

        // A rule that failed to read keeps its Error and gets an empty Detail instead of a
        // description.
        if (options.Rules)
        {
            progress.Report(L.T("Outlook: Regeln"));
            foreach (var rule in outlook.ReadRules())
                result.Add(new OutlookImportEntry
                {
                    Kind = OutlookImportKind.Rule, Name = rule.Rule.Name, Source = rule.Mailbox,
                    Detail = rule.Error is null ? RuleDetail(rule) : string.Empty, Payload = rule,
                    Error = rule.Error, Exists = existingRules.Contains(rule.Rule.Name)
                });
        }

        // Favorites have no Exists lookup here; FavoriteEntry receives the app's mail accounts and
        // folders instead.
        if (options.Favorites)
        {
            progress.Report(L.T("Outlook: Favoriten"));
            foreach (var (account, folder) in outlook.ReadFavoriteFolders())
                result.Add(FavoriteEntry(new OutlookFavorite(account, folder), mailAccounts, mailFolders));
        }

        if (options.Contacts)
        {
            progress.Report(L.T("Outlook: Kontakte"));
            // Exists uses the same ContactKey as the merge key, so both checks agree on what
            // counts as the same contact.
            foreach (var contact in outlook.ReadContacts(progress, ct))
                result.Add(new OutlookImportEntry
                {
                    Kind = OutlookImportKind.Contact, Name = contact.FileAs, Source = "Outlook-Kontakte",
                    Detail = contact.IsGroup ? L.T("Gruppe, {0} Mitglieder", contact.Members.Count)
                        : contact.PrimaryEmail,
                    Payload = contact, Exists = existingContacts.Contains(ContactKey(contact))
                });
        }

        if (options.Appointments)
        {
            progress.Report(L.T("Outlook: Kalender"));
            // Only appointments from one year before today onward are requested, and existence is
            // checked by iCalendar UID.
            foreach (var appointment in outlook.ReadAppointments(DateTime.Today.AddYears(-1), progress, ct))
                result.Add(new OutlookImportEntry
                {
                    Kind = OutlookImportKind.Appointment, Name = appointment.Subject,
                    Source = "Outlook-Kalender", Detail = AppointmentDetail(appointment),
                    Payload = appointment, Exists = existingEvents.Contains(appointment.ICalUid)
                });
        }

        return result;
    }

    /// <summary>
    /// Returns one tuple per account, holding its address plus the names of its new-mail and
    /// reply/forward signatures.
    /// </summary>
    private static List<(string Address, string AsClient, string AsReply)> ReadOutlookSignatureDefaults()
    {
        // Standardsignaturen der Outlook-Konten aus der Registry.
        var result = new List<(string, string, string)>();
        // The break at the end of the loop body means only the first version whose Profiles key
        // exists is read. Version 15.0 is therefore used only when no 16.0 key is present.
        foreach (var version in new[] { "16.0", "15.0" })
        {
            using var profiles = Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Office\{version}\Outlook\Profiles");
            if (profiles is null) continue;
            foreach (var profileName in profiles.GetSubKeyNames())
            {
                using var accountsKey = profiles.OpenSubKey($@"{profileName}\9375CFF0413111d3B88A00104B2A6676");
                if (accountsKey is null) continue;
                foreach (var accountKeyName in accountsKey.GetSubKeyNames())
                {
                    using var accountKey = accountsKey.OpenSubKey(accountKeyName);
                    if (accountKey is null) continue;
                    // The Email value is preferred when it contains '@'. Otherwise Account Name is
                    // used, and an account is skipped if neither contains '@'.
                    var name = RegString(accountKey, "Account Name");
                    var mail = RegString(accountKey, "Email");
                    if (mail.Contains('@')) name = mail;
                    if (!name.Contains('@')) continue;
                    result.Add((name, RegString(accountKey, "New Signature"),
                        RegString(accountKey, "Reply-Forward Signature")));
                }
            }
            break;  // 16.0 hat Vorrang vor 15.0
        }
        return result;
    }

    /// <summary>
    /// Binary values are decoded as UTF-16 with trailing NULs trimmed, so the bytes of "Sig"
    /// followed by a zero terminator give "Sig". String values are returned unchanged, and missing
    /// or other-typed values become an empty string.
    /// </summary>
    private static string RegString(RegistryKey key, string name) => key.GetValue(name) switch
    {
        byte[] bytes => System.Text.Encoding.Unicode.GetString(bytes).TrimEnd('\0'),
        string text => text,
        _ => string.Empty
    };
}
