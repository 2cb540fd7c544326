/*
 * Reads an eM Client data folder and turns what it finds into a ForeignClientData object for
 * import. Read is the single entry point. It always scans the GUID-named account folders first,
 * then fills accounts, text items, categories, rules, contacts and calendar events, each only when
 * its option flag is set, and reports progress per section. Imported accounts and rule target
 * folders are both resolved from that account folder list, and folder display names come from
 * per-directory caches of folders.dat. Contacts and events are read from SQLite index files under
 * Local Folders, limited to folders whose type attribute matches; each event is first written as a
 * one-event VEVENT text and then parsed back.
 */
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

using WelnoTix.EmClient.Importer.Model;
using WelnoTix.EmClient.Importer.Target;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

using Microsoft.Data.Sqlite;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Liest den Datenordner von eM Client: Konten aus den Kontoordnern, Signaturen/Textbausteine/Vorlagen,
/// Regeln, Kategorien, Kontakte und Termine aus den eM-eigenen SQLite-Dateien.
/// </summary>
public static class EmClientReader
{
    /// <summary>
    /// Used as the Mailbox value of every rule read from rules.dat.
    /// </summary>
    private const string SourceLabel = "eM Client";

    /// <summary>
    /// Every path below is built relative to this folder: the account folders, the .dat databases
    /// and Local Folders.
    /// </summary>
    public static string RootFolder => EmClientDatabase.DefaultFolder;

    /// <summary>
    /// Both the folder and accounts.dat must exist. Read throws when this is false, so callers can
    /// check it first instead of catching the exception.
    /// </summary>
    public static bool IsAvailable =>
        Directory.Exists(RootFolder) && File.Exists(Path.Combine(RootFolder, "accounts.dat"));

    /// <summary>
    /// Sections run in a fixed order, and each runs only when its option is set. Throws
    /// InvalidOperationException when no data folder is found. Cancellation is checked per text
    /// item, per contact row and per event row, but not while accounts, categories or rules are
    /// read.
    /// </summary>
    public static ForeignClientData Read(OutlookImportOptions options, IProgress<string> progress, CancellationToken ct)
    {
        if (!IsAvailable)
        {
            throw new InvalidOperationException(L.T("Es wurden keine eM-Client-Daten gefunden."));
        }

        ForeignClientData data = new() { Location = RootFolder };
        // Read even when options.Accounts is false, because ReadRules resolves account ids and
        // folder paths through the same list.
        List<AccountFolder> folders = ReadAccountFolders();

        if (options.Accounts)
        {
            progress.Report(L.T("eM Client: Konten"));
            ReadAccounts(folders, data);
        }
        if (options.Signatures || options.QuickParts || options.Templates)
        {
            progress.Report(L.T("eM Client: Signaturen, Textbausteine und Vorlagen"));
            // One pass over the database serves all three kinds. Each item is sorted by its Kind
            // and kept only if its own option is set.
            foreach (ImportItem item in new EmClientDatabase(RootFolder).ReadAll())
            {
                ct.ThrowIfCancellationRequested();
                switch (item.Kind)
                {
                    // Signatures with an empty or whitespace-only body are dropped, while snippets
                    // and templates are kept whatever their body. The second ForeignSignature
                    // argument is always an empty string here.
                    case ItemKind.Signature when options.Signatures && !string.IsNullOrWhiteSpace(item.Body):
                        data.Signatures.Add(new ForeignSignature(ForeignTextItemConversion.ToForeign(item), string.Empty));
                        break;
                    case ItemKind.Snippet when options.QuickParts:
                        data.Snippets.Add(ForeignTextItemConversion.ToForeign(item));
                        break;
                    case ItemKind.Template when options.Templates:
                        data.Templates.Add(ForeignTextItemConversion.ToForeign(item));
                        break;
                }
            }
        }
        if (options.Categories)
        {
            progress.Report(L.T("eM Client: Kategorien"));
            ReadCategories(data);
        }
        if (options.Rules)
        {
            progress.Report(L.T("eM Client: Regeln"));
            ReadRules(folders, data);
        }
        // Contacts and calendar are read only from Local Folders. If that directory is missing,
        // both sections are skipped without notice even when requested.
        string localFolders = Path.Combine(RootFolder, "Local Folders");
        if (options.Contacts && Directory.Exists(localFolders))
        {
            progress.Report(L.T("eM Client: Kontakte"));
            ReadContacts(localFolders, data, ct);
        }
        if (options.Appointments && Directory.Exists(localFolders))
        {
            progress.Report(L.T("eM Client: Kalender"));
            ReadEvents(localFolders, data, ct);
        }
        return data;
    }

    /// <summary>
    /// Id is the name of the inner GUID folder and Directory is its full path. Address comes from
    /// the enclosing anchor folder, and Protocol is the .acn file name with the trailing address
    /// removed.
    /// </summary>
    private sealed record AccountFolder(string Id, string Directory, string Address, string Protocol);

    /// <summary>
    /// Walks two levels of GUID-named folders: the outer anchor supplies the address, and each
    /// inner GUID folder adds one entry per .acn file. Non-GUID folders at either level are
    /// ignored. An anchor without an .acn name containing '@' contributes nothing. One address can
    /// therefore appear in several entries, one per protocol file.
    /// </summary>
    private static List<AccountFolder> ReadAccountFolders()
    {
        List<AccountFolder> folders = [];
        foreach (string anchorDirectory in Directory.GetDirectories(RootFolder))
        {
            // Der Konto-Anker ist ein GUID-benannter Ordner, dessen *.acn-Datei die Adresse traegt.
            if (!Guid.TryParse(Path.GetFileName(anchorDirectory), out _))
            {
                continue;
            }
            // The first .acn file name that contains '@' is taken as the address, in the order
            // Directory.GetFiles returns the files.
            string? address = Directory.GetFiles(anchorDirectory, "*.acn").Select(Path.GetFileNameWithoutExtension)
                .FirstOrDefault(n => n != null && n.Contains('@'));
            if (address == null)
            {
                continue;
            }
            foreach (string child in Directory.GetDirectories(anchorDirectory))
            {
                if (!Guid.TryParse(Path.GetFileName(child), out _))
                {
                    continue;
                }
                foreach (string acn in Directory.GetFiles(child, "*.acn"))
                {
                    string name = Path.GetFileNameWithoutExtension(acn);
                    // Strips a space plus the address from the end of the name, ignoring case. A
                    // file named "IMAP " followed by the address yields protocol "IMAP". A name
                    // without that suffix is kept whole as the protocol.
                    string protocol = name.EndsWith(" " + address, StringComparison.OrdinalIgnoreCase)
                        ? name[..^(address.Length + 1)]
                        : name;
                    folders.Add(new AccountFolder(Path.GetFileName(child), child, address, protocol));
                }
            }
        }
        return folders;
    }

    /// <summary>
    /// The checks run in this order, so a protocol that mentions both Exchange and IMAP becomes
    /// Microsoft365. "365" is matched case-sensitively; the other words ignore case. Anything
    /// unmatched returns null, and ReadAccounts drops it.
    /// </summary>
    private static AccountKind? KindOf(string protocol)
    {
        if (protocol.Contains("Exchange", StringComparison.OrdinalIgnoreCase)
            || protocol.Contains("365", StringComparison.Ordinal)
            || protocol.Contains("Outlook", StringComparison.OrdinalIgnoreCase))
        {
            return AccountKind.Microsoft365;
        }
        if (protocol.Contains("IMAP", StringComparison.OrdinalIgnoreCase))
        {
            return AccountKind.Imap;
        }
        if (protocol.Contains("POP", StringComparison.OrdinalIgnoreCase))
        {
            return AccountKind.Pop3;
        }
        return null;
    }

    /// <summary>
    /// Eine Zeile je Adresse; hat eine Adresse mehrere Konten, gilt Microsoft 365 vor IMAP vor POP3.
    /// </summary>
    private static void ReadAccounts(List<AccountFolder> folders, ForeignClientData data)
    {
        // Grouping ignores case, so entries that differ only in address case become one account,
        // named after the group key, which is the first spelling seen.
        foreach (IGrouping<string, AccountFolder> group in folders.GroupBy(f => f.Address, StringComparer.OrdinalIgnoreCase))
        {
            // Unknown protocols are filtered out and the rest are ranked 0, 1, 2; the best is
            // taken. The cast to nullable makes FirstOrDefault return null for an empty sequence
            // instead of the enum default. Example: a group with a POP folder and an IMAP folder
            // yields Imap.
            AccountKind? kind = group.Select(f => KindOf(f.Protocol)).Where(k => k.HasValue).Select(k => k!.Value)
                .OrderBy(k => k == AccountKind.Microsoft365 ? 0 : k == AccountKind.Imap ? 1 : 2)
                .Cast<AccountKind?>().FirstOrDefault();
            // An address where no folder has a recognised protocol produces no account.
            if (kind is null)
            {
                continue;
            }
            MailAccount account = new()
            {
                Name = group.Key,
                EmailAddress = group.Key,
                UserName = group.Key,
                Kind = kind.Value
            };
            // Microsoft 365 accounts get no server fields. For IMAP and POP3, hosts, ports and
            // security come from MailProviderDetector, which is given only the address.
            if (kind != AccountKind.Microsoft365)
            {
                MailServerSettings settings = MailProviderDetector.Detect(group.Key);
                bool pop = kind == AccountKind.Pop3;
                // POP3 falls back to the IMAP host when the detector has no POP3 host, but port
                // and security still come from the POP3 fields.
                account.IncomingHost = pop ? settings.Pop3Host ?? settings.ImapHost : settings.ImapHost;
                account.IncomingPort = pop ? settings.Pop3Port : settings.ImapPort;
                account.IncomingSecurity = pop ? settings.Pop3Security : settings.ImapSecurity;
                account.SmtpHost = settings.SmtpHost;
                account.SmtpPort = settings.SmtpPort;
                account.SmtpSecurity = settings.SmtpSecurity;
            }
            data.Accounts.Add(account);
        }
    }

    private static void ReadCategories(ForeignClientData data)
    {
        string file = Path.Combine(RootFolder, "categories.dat");
        // A missing file or a missing Categories table leaves the category list unchanged instead
        // of failing.
        if (!File.Exists(file))
        {
            return;
        }
        using SqliteConnection connection = ForeignClientHelper.OpenReadOnly(file);
        if (!ForeignClientHelper.HasTable(connection, "Categories"))
        {
            return;
        }
        using SqliteCommand command = connection.CreateCommand();
        // Ordering by priority and then id decides which entry wins when a name repeats, because
        // only the first occurrence is kept below.
        command.CommandText = "SELECT name, color FROM Categories ORDER BY priority, id";
        using SqliteDataReader reader = command.ExecuteReader();
        // Names are compared ignoring case under the current culture, so "Arbeit" and "ARBEIT"
        // produce one category.
        HashSet<string> names = new(StringComparer.CurrentCultureIgnoreCase);
        while (reader.Read())
        {
            string name = ForeignClientHelper.Text(reader, 0).Trim();
            if (name.Length > 0 && names.Add(name))
            {
                // The color column is read as a long and narrowed to int before the ARGB
                // conversion.
                data.Categories.Add(new CategoryItem { Name = name, Color = ForeignClientHelper.Argb((int)ForeignClientHelper.Long(reader, 1)) });
            }
        }
    }

    /// <summary>
    /// Getrimmte Textspalten der aktuellen Zeile eines Readers.
    /// </summary>
    private readonly struct SqliteRow(SqliteDataReader reader)
    {
        /// <summary>
        /// Reads from whatever row the reader is on at the moment, so a SqliteRow only means
        /// something inside the read loop that created it. Each access reads and trims again.
        /// </summary>
        public string this[int i] => ForeignClientHelper.Text(reader, i).Trim();
    }

    /// <summary>
    /// Every row of the Rules table becomes an OutlookRule, including unreadable ones, which carry
    /// an Error instead. Rows are read in their stored order, so rule precedence is kept.
    /// </summary>
    private static void ReadRules(List<AccountFolder> folders, ForeignClientData data)
    {
        string file = Path.Combine(RootFolder, "rules.dat");
        if (!File.Exists(file))
        {
            return;
        }
        using SqliteConnection connection = ForeignClientHelper.OpenReadOnly(file);
        if (!ForeignClientHelper.HasTable(connection, "Rules"))
        {
            return;
        }
        // Shared by all rules, so each account's folders.dat is opened at most once. Keys are
        // account directories, compared ignoring case.
        Dictionary<string, Dictionary<string, string>> folderNames = new(StringComparer.OrdinalIgnoreCase);
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "SELECT name, active, composeRuleXml FROM Rules ORDER BY \"order\", id";
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            string name = ForeignClientHelper.Text(reader, 0);
            string xml = ForeignClientHelper.Text(reader, 2);
            // StopProcessing starts false and is set only when the XML has terminateProcessing.
            MailRule rule = new() { Name = name, StopProcessing = false };
            // Any non-zero active value counts as enabled. ApplyUiRule may still switch the rule
            // off.
            OutlookRule source = new() { Rule = rule, Enabled = ForeignClientHelper.Long(reader, 1) != 0, Mailbox = SourceLabel };
            if (xml.Length == 0)
            {
                // Ohne UI-XML liegt die Regel nur als Sieve-Skript vor; sie wird nicht zurückübersetzt.
                source.Error = L.T("Nur als Sieve-Skript gespeichert – bitte in IxneVio neu anlegen");
            }
            else
            {
                try
                {
                    // Only XmlException and InvalidOperationException are caught and recorded on
                    // the rule; any other exception propagates out of Read.
                    ApplyUiRule(XElement.Parse(xml), source, folders, folderNames);
                }
                catch (Exception ex) when (ex is System.Xml.XmlException or InvalidOperationException)
                {
                    source.Error = L.T("Regel nicht lesbar: {0}", ex.Message);
                }
            }
            // Added in every case, so the caller also sees failed rules with their Error text.
            data.Rules.Add(source);
        }
    }

    /// <summary>
    /// eM Clients interne Regel-XML gleicht dem UI-Modell von eM Client (sie trägt die UI-Elementnamen wie
    /// <c>wordsInSubject</c>, <c>moveToFolder</c> usw.) – der Ordner liegt als konto-qualifizierter Pfad
    /// vor und lässt sich übersetzen.
    /// </summary>
    private static void ApplyUiRule(XElement x, OutlookRule source, List<AccountFolder> folders, Dictionary<string, Dictionary<string, string>> folderNames)
    {
        // Maps the flag elements of the rule XML onto the single-valued MailRule. Whatever cannot
        // be carried over is recorded on source: Omitted lists the parts, and Broader marks that
        // the imported rule would match more mail. Conditions are handled first, then actions. A
        // "true" flag element that is not handled here is reported, not silently dropped.
        MailRule rule = source.Rule;
        // Rules triggered by anything other than OnReceive are imported disabled. A missing
        // invocation element also counts as not OnReceive.
        if (!string.Equals((string?)x.Element("invocation"), "OnReceive", StringComparison.OrdinalIgnoreCase))
        {
            source.Enabled = false;
        }
        // A flag counts only when its element text is "true", ignoring case; a missing element
        // counts as false.
        bool IsFlagSet(string name) => string.Equals((string?)x.Element(name), "true", StringComparison.OrdinalIgnoreCase);
        // Values live in a sibling element named after the flag plus "Data". All leaf descendants
        // are collected, trimmed, and the empty ones dropped, so nested list structures flatten
        // into one list.
        List<string> ReadDataValues(string name)
        {
            XElement? element = x.Element(name + "Data");
            return element == null ? [] : element.DescendantsAndSelf().Where(e => !e.HasElements).Select(e => e.Value.Trim()).Where(v => v.Length > 0).ToList();
        }
        // Leading and trailing asterisks are stripped, so "*rechnung*" becomes "rechnung". Returns
        // an empty string when there are no values.
        string ReadFirstValue(string name) => ReadDataValues(name).Select(v => v.Trim('*')).FirstOrDefault() ?? string.Empty;
        // Mehr als ein Wert passt nicht in das einfache Regelmodell: die Regel greift dann breiter,
        // das müssen die Hinweise sagen.
        void RecordOmitted(string what, bool broader)
        {
            source.Omitted.Add(what);
            if (broader)
            {
                source.Broader = true;
            }
        }
        // Passes the first value to set and reports the rest. Example: wordsInSubject with values
        // "a" and "b" sets SubjectContains to "a" and records "Betreff: weitere Werte (b)" as
        // broader. A set flag with no values changes nothing.
        void ApplyMultiValueFlag(string flag, Action<string> set, string label)
        {
            if (!IsFlagSet(flag))
            {
                return;
            }
            List<string> values = ReadDataValues(flag);
            if (values.Count == 0)
            {
                return;
            }
            set(values[0].Trim('*'));
            if (values.Count > 1)
            {
                RecordOmitted(L.T("{0}: weitere Werte ({1})", label, string.Join(", ", values.Skip(1))), true);
            }
        }
        // Counts condition flags whose text is exactly "true". It skips bookkeeping elements, the
        // *Data value holders and actions. The comparison here is case-sensitive, unlike
        // IsFlagSet.
        int conditionCount = x.Elements().Count(e => e.Name.LocalName is not ("active" or "dataEntered" or "xmlVersion" or "invocation" or "matchAnyConditions")
            && !e.Name.LocalName.EndsWith("Data", StringComparison.Ordinal) && !IsAction(e.Name.LocalName) && e.Value == "true");
        // With a single condition, OR and AND match the same mail. Only two or more conditions
        // make the OR link a widening that has to be reported.
        if (IsFlagSet("matchAnyConditions") && conditionCount > 1)
        {
            RecordOmitted(L.T("Oder-Verknüpfung"), true);
        }
        ApplyMultiValueFlag("wordsInSubject", v => rule.SubjectContains = v, L.T("Betreff"));
        ApplyMultiValueFlag("fromPeople", v => rule.FromContains = v, L.T("Von"));
        ApplyMultiValueFlag("toPeople", v => rule.ToContains = v, L.T("An"));
        // recipients is read only when toPeople gave no value, because both fill the same field.
        if (rule.ToContains.Length == 0)
        {
            ApplyMultiValueFlag("recipients", v => rule.ToContains = v, L.T("An"));
        }
        ApplyMultiValueFlag("wordsInBody", v => rule.BodyContains = v, L.T("Text"));
        // In the same way, wordsInSubjectOrBody fills BodyContains only when wordsInBody did not.
        if (rule.BodyContains.Length == 0)
        {
            ApplyMultiValueFlag("wordsInSubjectOrBody", v => rule.BodyContains = v, L.T("Text"));
        }
        if (IsFlagSet("hasAttachment"))
        {
            rule.OnlyWithAttachments = true;
        }
        if (IsFlagSet("isImportant"))
        {
            rule.OnlyHighImportance = true;
        }
        // The account is found by checking whether its first value contains an account folder Id.
        // With no match, the rule would run for every account, so it is recorded as broader.
        if (IsFlagSet("usingAccount"))
        {
            string id = ReadFirstValue("usingAccount");
            AccountFolder? account = folders.FirstOrDefault(f => id.Contains(f.Id, StringComparison.OrdinalIgnoreCase));
            if (account != null)
            {
                source.AccountAddress = account.Address;
            }
            else
            {
                RecordOmitted(L.T("Konto"), true);
            }
        }
        // Alles, was hier noch an Bedingung steht und oben nicht gelesen wird. Sonst bliebe so eine
        // Bedingung stumm unberücksichtigt und die Regel griffe breiter, ohne dass man es merkt.
        foreach (XElement element in x.Elements().Where(e => e.Value == "true" && !IsAction(e.Name.LocalName)))
        {
            string name = element.Name.LocalName;
            if (name is not ("active" or "dataEntered" or "wordsInBody" or "isImportant" or "matchAnyConditions" or "wordsInSubject"
                or "fromPeople" or "recipients" or "toPeople" or "wordsInSubjectOrBody" or "hasAttachment" or "usingAccount"))
            {
                RecordOmitted(name, true);
            }
        }
        // Aktionen: moveToFolder enthält den Ziel-Ordnerpfad.
        if (IsFlagSet("moveToFolder"))
        {
            // Translated into the \\address\folder form. A target with fewer than two path
            // segments yields an empty path, which the final check treats as no move action.
            source.FolderPath = FolderPath(ReadFirstValue("moveToFolder"), folders, folderNames);
        }
        // Both delete variants map to the same Delete flag.
        if (IsFlagSet("deleteMail") || IsFlagSet("permanentlyDeleteMail"))
        {
            rule.Delete = true;
        }
        if (IsFlagSet("markAsRead"))
        {
            rule.MarkAsRead = true;
        }
        if (IsFlagSet("markAsFlagged"))
        {
            rule.Flag = true;
        }
        if (IsFlagSet("forwardToPeople") || IsFlagSet("forwardToPeopleAsAttachment"))
        {
            // When both forward flags are set, the plain forwardToPeople list is used.
            rule.ForwardTo = ReadFirstValue(IsFlagSet("forwardToPeople") ? "forwardToPeople" : "forwardToPeopleAsAttachment");
        }
        if (IsFlagSet("addCategories"))
        {
            rule.AssignCategory = ReadFirstValue("addCategories");
        }
        if (IsFlagSet("terminateProcessing"))
        {
            rule.StopProcessing = true;
        }
        // Dasselbe für Aktionen, die nicht abgebildet werden; sie machen die Regel nicht breiter.
        foreach (XElement element in x.Elements().Where(e => e.Value == "true" && IsAction(e.Name.LocalName)))
        {
            switch (element.Name.LocalName)
            {
                case "moveToFolder": case "deleteMail": case "markAsRead": case "permanentlyDeleteMail":
                case "markAsFlagged": case "addCategories": case "forwardToPeople": case "forwardToPeopleAsAttachment":
                case "terminateProcessing":
                    break;
                default:
                    RecordOmitted(element.Name.LocalName, false);
                    break;
            }
        }
        // StopProcessing alone is not counted as an action. A rule with nothing else gets this
        // Error, but ReadRules still adds it.
        if (source.FolderPath.Length == 0 && !rule.Delete && !rule.MarkAsRead && !rule.Flag && rule.ForwardTo.Length == 0 && rule.AssignCategory.Length == 0)
        {
            source.Error = L.T("Keine Aktion, die IxneVio ausführen kann");
        }
    }

    /// <summary>
    /// Elementnamen der Regel-XML, die Aktionen statt Bedingungen bezeichnen.
    /// </summary>
    private static bool IsAction(string name) => name is ("moveToFolder" or "expandFolder" or "moveCopyToFolder" or "removeCategories" or "skipNotification"
        or "deleteMail" or "moveToJunk" or "markAsRead" or "permanentlyDeleteMail" or "forwardToPeople" or "forwardToPeopleAsAttachment"
        or "markAsFlagged" or "addCategories" or "prefixSubject" or "pin" or "archive" or "addNote" or "terminateProcessing"
        or "hideCategories" or "postfixSubject" or "playSound");

    /// <summary>
    /// Pfad des Ziel-Ordners als <c>\\Adresse\Ordnerpfad</c> – das Format, in dem IxneVios Regelfelder
    /// ihre Ordner halten.
    /// </summary>
    private static string FolderPath(string target, List<AccountFolder> folders, Dictionary<string, Dictionary<string, string>> cache)
    {
        // The target is a '/'-separated path whose first segment is an account folder Id. Fewer
        // than two segments means there is no folder, and the result is empty.
        string[] parts = target.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2)
        {
            return string.Empty;
        }
        // An unknown Id falls back to a directory under the root named after the segment. The
        // segment then stands in the result where the address would be.
        AccountFolder? account = folders.FirstOrDefault(f => string.Equals(f.Id, parts[0], StringComparison.OrdinalIgnoreCase));
        string directory = account?.Directory ?? Path.Combine(RootFolder, parts[0]);
        // The cache is filled on first use for each directory. This includes an empty dictionary
        // when folders.dat is missing, so that file is not looked up again.
        if (!cache.TryGetValue(directory, out Dictionary<string, string>? names))
        {
            cache[directory] = names = ReadFolderNames(Path.Combine(directory, "folders.dat"));
        }
        // Example: target "id/INBOX/Importiert" gives the key "/INBOX/Importiert". If folders.dat
        // maps it to "Posteingang\Importiert" and id is a known account, the result is \\ plus the
        // address, followed by \Posteingang\Importiert. Without a mapping, the raw segments are
        // joined with backslashes.
        string key = "/" + string.Join("/", parts.Skip(1));
        string folder = names.GetValueOrDefault(key) ?? string.Join("\\", parts.Skip(1));
        return @"\\" + (account?.Address ?? parts[0]) + @"\" + folder;
    }

    /// <summary>
    /// Ordnet jedem Ordnerpfad (<c>/INBOX/Importiert</c>) die Kette der sichtbaren Namen
    /// (<c>displayName</c>, sonst <c>name</c>) zu.
    /// </summary>
    private static Dictionary<string, string> ReadFolderNames(string file)
    {
        // Keys are compared ignoring case, the same way FolderPath looks them up.
        Dictionary<string, string> result = new(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(file))
        {
            return result;
        }
        using SqliteConnection connection = ForeignClientHelper.OpenReadOnly(file);
        Dictionary<long, (string Name, string Path, long Parent)> all = [];
        using (SqliteCommand command = connection.CreateCommand())
        {
            // Display names win over internal names. All folder rows are loaded first so parent
            // chains can be walked in memory.
            command.CommandText = "SELECT id, COALESCE(displayName, name), path, parentFolderId FROM Folders";
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                all[ForeignClientHelper.Long(reader, 0)] = (ForeignClientHelper.Text(reader, 1), ForeignClientHelper.Text(reader, 2), ForeignClientHelper.Long(reader, 3));
            }
        }
        foreach ((long folder, (string name, string path, long parent)) in all)
        {
            // Rows with an empty path get no entry of their own, and they also end the walk of any
            // chain that reaches them.
            if (path.Length == 0)
            {
                continue;  // Konto-Root / physischer Stamm
            }
            List<string> pieces = [];
            long current = folder;
            // Walks up through the parents, prepending each name, until it reaches a folder with
            // an empty path, an unknown id, or 50 steps; the step limit keeps a cyclic parent
            // chain from looping forever. Example: "Importiert" under "Posteingang" under a root
            // with an empty path yields "Posteingang\Importiert".
            for (int step = 0; step < 50 && all.TryGetValue(current, out var node) && node.Path.Length > 0; step++)
            {
                pieces.Insert(0, node.Name);
                current = node.Parent;
            }
            // If two rows share a path, the one enumerated later overwrites the earlier entry.
            result[path] = string.Join(@"\", pieces);
        }
        return result;
    }

    /// <summary>
    /// Ordner, deren <c>type</c>-Attribut dem angefragten Elementtyp entspricht; Ordner mit dem
    /// Flag 0x200 bleiben aus.
    /// </summary>
    private static Dictionary<long, string> FoldersOfType(string directory, string type)
    {
        // Maps folder id to display name. A missing folders.dat gives an empty map, which makes
        // the callers skip their section.
        Dictionary<long, string> result = new();
        string file = Path.Combine(directory, "folders.dat");
        if (!File.Exists(file))
        {
            return result;
        }
        using SqliteConnection connection = ForeignClientHelper.OpenReadOnly(file);
        using SqliteCommand command = connection.CreateCommand();
        // The join keeps only folders that have a type attribute, and $t binds the requested value
        // as a query parameter.
        command.CommandText = "SELECT f.id, COALESCE(f.displayName, f.name), f.folderFlags "
            + "FROM Folders f JOIN FolderAttributes a ON a.parentId = f.id AND a.name = 'type' WHERE a.value = $t";
        command.Parameters.AddWithValue("$t", type);
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            if ((ForeignClientHelper.Long(reader, 2) & 0x200) == 0)
            {
                result[ForeignClientHelper.Long(reader, 0)] = ForeignClientHelper.Text(reader, 1);
            }
        }
        return result;
    }

    /// <summary>
    /// Kontakte aus <c>contact_index.dat</c> samt E-Mail-Adressen, Telefonnummern, Anschriften und Webseite.
    /// </summary>
    private static void ReadContacts(string directory, ForeignClientData data, CancellationToken ct)
    {
        // Only contacts in these folders are imported. If there are none, the index file is not
        // opened.
        Dictionary<long, string> folders = FoldersOfType(directory, "4");
        string file = Path.Combine(directory, "contact_index.dat");
        if (folders.Count == 0 || !File.Exists(file))
        {
            return;
        }
        using SqliteConnection connection = ForeignClientHelper.OpenReadOnly(file);
        // Keyed by contact id so the child tables below can attach their rows. The folder name
        // travels with each contact into data.Contacts.
        Dictionary<long, (ContactItem Contact, string Folder)> contacts = new();
        using (SqliteCommand command = connection.CreateCommand())
        {
            command.CommandText = "SELECT id, folder, type, firstName, middleName, lastName, suffix, displayName, nickName, prefix,"
                + " organization, department, title, comment, birthday FROM ContactItems";
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                ct.ThrowIfCancellationRequested();
                // Rows in other folders, or with a non-zero type, are skipped.
                if (!folders.TryGetValue(ForeignClientHelper.Long(reader, 1), out string? folder)
                    || ForeignClientHelper.Long(reader, 2) != 0)
                {
                    continue;
                }
                ContactItem contact = new()
                {
                    GivenName = ForeignClientHelper.Text(reader, 3), MiddleName = ForeignClientHelper.Text(reader, 4),
                    Surname = ForeignClientHelper.Text(reader, 5), Suffix = ForeignClientHelper.Text(reader, 6),
                    DisplayName = ForeignClientHelper.Text(reader, 7), Nickname = ForeignClientHelper.Text(reader, 8),
                    Title = ForeignClientHelper.Text(reader, 9), Company = ForeignClientHelper.Text(reader, 10),
                    Department = ForeignClientHelper.Text(reader, 11), JobTitle = ForeignClientHelper.Text(reader, 12),
                    Notes = ForeignClientHelper.Text(reader, 13)
                };
                long birthday = ForeignClientHelper.Long(reader, 14);
                // Birthday is a tick count: zero or negative means none, and the upper bound keeps
                // the DateTime constructor in range. The time of day is dropped.
                if (birthday > 0 && birthday < DateTime.MaxValue.Ticks)
                {
                    // Als Datum (UTC-Mitternacht) gehalten, damit ihn jede Projektion gleich darstellt.
                    contact.Birthday = DateTime.SpecifyKind(new DateTime(birthday).Date, DateTimeKind.Utc);
                }
                contacts[ForeignClientHelper.Long(reader, 0)] = (contact, folder);
            }
        }
        // Runs one child query and hands each row to apply only when its parentId is a kept
        // contact; a missing table is skipped. The SqliteRow reads the reader's current row, so
        // apply has to use it at once.
        void ApplyChildRows(string table, string sql, Action<long, SqliteRow> apply)
        {
            if (!ForeignClientHelper.HasTable(connection, table))
            {
                return;
            }
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                if (contacts.ContainsKey(ForeignClientHelper.Long(reader, 0)))
                {
                    apply(ForeignClientHelper.Long(reader, 0), new SqliteRow(reader));
                }
            }
        }
        // Primary addresses sort first, so Emails begins with the primary one. Empty values are
        // skipped.
        ApplyChildRows("ContactEmails", "SELECT parentId, email FROM ContactEmails ORDER BY parentId, isPrimary DESC, id", (id, r) =>
        {
            if (r[1].Length > 0)
            {
                contacts[id].Contact.Emails.Add(r[1]);
            }
        });
        // Each number fills the first matching empty slot. A number whose slot is already taken
        // falls through to the business phone if that is still empty; otherwise it is dropped.
        // Example: a second mobile number becomes the business phone when none exists yet.
        ApplyChildRows("ContactTelephones", "SELECT parentId, telephone, purpose FROM ContactTelephones ORDER BY parentId, isPrimary DESC, id", (id, r) =>
        {
            ContactItem c = contacts[id].Contact;
            string purpose = r[2].ToUpperInvariant();
            if (r[1].Length == 0)
            {
                return;
            }
            else if ((purpose.Contains("CELL") || purpose.Contains("MOBILE")) && c.MobilePhone.Length == 0)
            {
                c.MobilePhone = r[1];
            }
            else if (purpose.Contains("FAX") && c.BusinessFax.Length == 0)
            {
                c.BusinessFax = r[1];
            }
            else if (purpose.Contains("HOME") && c.HomePhone.Length == 0)
            {
                c.HomePhone = r[1];
            }
            else if (c.BusinessPhone.Length == 0)
            {
                c.BusinessPhone = r[1];
            }
        });
        // HOME addresses go to the home slot while it is empty. Every other address, including a
        // second home address, fills the business slot only if that is empty, and any further
        // addresses are discarded.
        ApplyChildRows("ContactAddresses", "SELECT parentId, street, zip, city, county, country, purpose FROM ContactAddresses ORDER BY parentId, isPrimary DESC, id", (id, r) =>
        {
            ContactItem c = contacts[id].Contact;
            PostalAddress address = new() { Street = r[1], PostalCode = r[2], City = r[3], State = r[4], Country = r[5] };
            if (r[6].Contains("HOME", StringComparison.OrdinalIgnoreCase) && c.HomeAddress.IsEmpty)
            {
                c.HomeAddress = address;
            }
            else if (c.BusinessAddress.IsEmpty)
            {
                c.BusinessAddress = address;
            }
        });
        // Only the first homepage by id is kept.
        ApplyChildRows("ContactHomepages", "SELECT parentId, url FROM ContactHomepages ORDER BY parentId, id", (id, r) =>
        {
            if (contacts[id].Contact.WebPage.Length == 0)
            {
                contacts[id].Contact.WebPage = r[1];
            }
        });
        // Contacts with no display name, email, surname or company are dropped.
        foreach ((ContactItem contact, string folder) in contacts.Values)
        {
            if (contact.DisplayName.Length > 0 || contact.Emails.Count > 0 || contact.Surname.Length > 0 || contact.Company.Length > 0)
            {
                // Named as VCardConverter names an imported card.
                VCardConverter.Name(contact);
                data.Contacts.Add((contact, folder));
            }
        }
    }

    /// <summary>
    /// Termine aus <c>event_index.dat</c>; Einträge mit <c>parent</c> oder <c>recurrenceId</c> bleiben aus,
    /// Serientermine werden nur mit Hinweis übernommen. Termine, die vor mehr als einem Jahr endeten, entfallen.
    /// </summary>
    private static void ReadEvents(string directory, ForeignClientData data, CancellationToken ct)
    {
        // Uses the same folder filtering as ReadContacts, with a different type value.
        Dictionary<long, string> folders = FoldersOfType(directory, "8");
        string file = Path.Combine(directory, "event_index.dat");
        if (folders.Count == 0 || !File.Exists(file))
        {
            return;
        }
        using SqliteConnection connection = ForeignClientHelper.OpenReadOnly(file);
        // Rows are collected first and converted after the reader is closed. Each row holds a
        // one-event ICS text and, for recurring events, a hint that replaces parsing.
        List<(string Folder, string Component, string Subject, DateTime StartUtc, string? UnparsedRecurrence)> rows = [];
        using (SqliteCommand command = connection.CreateCommand())
        {
            command.CommandText = "SELECT folder, COALESCE(componentUid, ''), summary, description, location, start, startUtc, \"end\", endUtc,"
                + " COALESCE(frequency, 0), COALESCE(parent, 0), COALESCE(recurrenceId, 0) FROM EventItems";
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                ct.ThrowIfCancellationRequested();
                // Entries with a non-zero parent or recurrenceId are skipped.
                if (!folders.TryGetValue(ForeignClientHelper.Long(reader, 0), out string? folder)
                    || ForeignClientHelper.Long(reader, 10) != 0 || ForeignClientHelper.Long(reader, 11) != 0)
                {
                    continue;
                }
                // The start and end columns hold tick counts. The local pair has unspecified kind;
                // the UTC pair is marked UTC.
                DateTime localStart = new(ForeignClientHelper.Long(reader, 5));
                DateTime localEnd = new(ForeignClientHelper.Long(reader, 7));
                DateTime startUtc = new(ForeignClientHelper.Long(reader, 6), DateTimeKind.Utc);
                DateTime endUtc = new(ForeignClientHelper.Long(reader, 8), DateTimeKind.Utc);
                // Reines Datum (Mitternacht auf Mitternacht) ist ganztägig; dann gelten die lokalen Spalten.
                bool allDay = localStart.TimeOfDay == TimeSpan.Zero && localEnd.TimeOfDay == TimeSpan.Zero && localEnd > localStart;
                // Example: a local start at midnight and a local end at the next midnight is
                // all-day. A zero-length event at midnight is not, because the end must be after
                // the start.
                string uid = ForeignClientHelper.Text(reader, 1);
                // Events without a componentUid get a random UID, so importing the same event
                // again yields a new UID each time.
                if (uid.Length == 0)
                {
                    uid = Guid.NewGuid().ToString("N");
                }
                StringBuilder ics = new();
                ics.Append("BEGIN:VEVENT\r\n");
                ics.Append("UID:").Append(ForeignClientHelper.IcsEscape(uid)).Append("\r\n");
                ics.Append("SUMMARY:").Append(ForeignClientHelper.IcsEscape(ForeignClientHelper.Text(reader, 2))).Append("\r\n");
                // DESCRIPTION and LOCATION are written only when non-empty; SUMMARY is always
                // written, even when empty.
                if (ForeignClientHelper.Text(reader, 3).Length > 0)
                {
                    ics.Append("DESCRIPTION:").Append(ForeignClientHelper.IcsEscape(ForeignClientHelper.Text(reader, 3))).Append("\r\n");
                }
                if (ForeignClientHelper.Text(reader, 4).Length > 0)
                {
                    ics.Append("LOCATION:").Append(ForeignClientHelper.IcsEscape(ForeignClientHelper.Text(reader, 4))).Append("\r\n");
                }
                // All-day events are written from the local date, timed ones from the UTC columns;
                // both go out with floating set to false.
                ics.Append(ForeignClientHelper.IcsTime("DTSTART", allDay ? localStart : startUtc, allDay, floating: false)).Append("\r\n");
                ics.Append(ForeignClientHelper.IcsTime("DTEND", allDay ? localEnd : endUtc, allDay, floating: false)).Append("\r\n");
                ics.Append("END:VEVENT\r\n");
                // A non-zero frequency marks a recurring event, which gets the hint text and is
                // not parsed below.
                rows.Add((folder, ics.ToString(), ForeignClientHelper.Text(reader, 2), startUtc,
                    ForeignClientHelper.Long(reader, 9) != 0 ? L.T("Serientermin – bitte in eM Client als .ics exportieren und unter Kalender → Importieren übernehmen") : null));
            }
        }
        // Serientermine werden nicht als VEVENT übertragen, sondern mit dem Hinweis auf den
        // ICS-Export aus eM Client übernommen.
        DateTime cutoff = DateTime.UtcNow.Date.AddYears(-1);
        foreach ((string folder, string component, string subject, DateTime startUtc, string? unparsedRecurrence) in rows)
        {
            if (unparsedRecurrence != null)
            {
                // Recurring events keep only subject and start, with the end set equal to the
                // start and a fresh random UID. They skip the cutoff check, so the user always
                // sees them together with the hint.
                data.Events.Add((new CalendarEvent { Subject = subject, StartUtc = startUtc, EndUtc = startUtc, ICalUid = "emclient:" + Guid.NewGuid().ToString("N") }, folder, unparsedRecurrence));
                continue;
            }
            // Each VEVENT text is parsed on its own, with an empty second argument. Parsed events
            // that ended before the cutoff are dropped.
            foreach (IcsConverter.ParsedEvent ev in ForeignClientHelper.ParseEvents([component], []))
            {
                CalendarEvent evt = ev.Event;
                if (evt.EndUtc >= cutoff)
                {
                    // The prefix is added after parsing, so it sits on the UID from the VEVENT
                    // text, whether stored or generated above.
                    evt.ICalUid = "emclient:" + evt.ICalUid;
                    data.Events.Add((evt, folder, null));
                }
            }
        }
    }
}
