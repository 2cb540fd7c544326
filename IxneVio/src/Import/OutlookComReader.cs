/*
 * Reads accounts, categories, rules, favourite folders, contacts and appointments from classic
 * Outlook through late-bound COM and turns them into the program's own model objects. The
 * constructor attaches to a running Outlook or starts one and logs on, keeping the application and
 * MAPI namespace objects for the Read methods; Dispose releases both and quits Outlook only when
 * the reader started it. Each Read method walks COM collections through Items, converts each
 * element in a try block that logs or skips COM and binder errors, and releases every COM object
 * it touched. Static members look up availability, the registry profiles and the profile of a
 * running instance without creating a reader.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>Ein Outlook-Profil aus der Registry.</summary>
public sealed record OutlookProfile(string Name, bool IsDefault);

/// <summary>
/// Liest Konten, Kategorien, Regeln, Favoriten, Kontakte und Termine aus Outlook (klassisch) über
/// COM. Spät gebunden (<c>dynamic</c>), wie <see cref="PstMailImporter"/>; läuft an einem
/// STA-Thread (<see cref="StaThread"/>). Ein vom Reader gestartetes Outlook wird beim Dispose
/// wieder beendet, ein bereits laufendes bleibt offen.
/// </summary>
public sealed class OutlookComReader : IDisposable
{
    // OlDefaultFolders
    private const int FolderDeleted = 3;
    private const int FolderOutbox = 4;
    private const int FolderSent = 5;
    private const int FolderInbox = 6;
    private const int FolderCalendar = 9;
    private const int FolderContacts = 10;
    private const int FolderDrafts = 16;
    private const int FolderJunk = 23;

    // OlObjectClass
    private const int ClassContact = 40;
    /// <summary>
    /// Compared with each item's Class, so only contacts, distribution lists and appointments are
    /// converted; every other item class is skipped.
    /// </summary>
    private const int ClassDistList = 69;
    private const int ClassAppointment = 26;

    /// <summary>OlCategoryColor 1 … 25 als RGB (0 = keine Farbe).</summary>
    private static readonly int[] CategoryColors =
    [
        0x808080, 0xE7A1A2, 0xF9BA89, 0xF7DD8F, 0xFCFA90, 0x78D168, 0x9FDCC9, 0xC6D2B0, 0x9DB7E8, 0xB5A1E2,
        0xDAAEC2, 0xDAD9DC, 0x6B7994, 0xBFBFBF, 0x6F6F6F, 0x4F4F4F, 0xC11A25, 0xE2620D, 0xC79930, 0xB9B300,
        0x368F2B, 0x329B7A, 0x778B45, 0x2858A5, 0x5C3FA3, 0x93446B,
    ];

    /// <summary>
    /// Set by the constructor and cleared by Dispose; after that the Mapi property throws
    /// ObjectDisposedException.
    /// </summary>
    private dynamic? _application;
    private dynamic? _mapi;

    /// <summary>Die COM-Klasse von Outlook (klassisch); <c>null</c>, wenn es nicht installiert ist.</summary>
    public static Type? ComType => OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("Outlook.Application") : null;

    /// <summary>Ist Outlook (klassisch) installiert?</summary>
    public static bool IsAvailable => ComType is not null;

    /// <summary>Läuft Outlook gerade?</summary>
    public static bool IsRunning => Process.GetProcessesByName("OUTLOOK").Length > 0;

    /// <summary>Ist das neue Outlook (olk.exe) installiert?</summary>
    public static bool NewOutlookInstalled => OperatingSystem.IsWindows() && File.Exists(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "WindowsApps", "olk.exe"));

    /// <summary>Hinweis, wenn Outlook (klassisch) fehlt.</summary>
    public static string NotAvailableText() => NewOutlookInstalled
        ? L.T("Nur das neue Outlook ist installiert – dafür wird Outlook (klassisch) benötigt.")
        : L.T("Outlook (klassisch) ist auf diesem Rechner nicht installiert.");

    /// <summary>Wartet, bis sich Outlook beendet hat; <c>false</c> nach Ablauf der Zeit.</summary>
    public static bool WaitForOutlookExit(TimeSpan timeout)
    {
        // The deadline is kept in UTC and the process list is polled every 250 ms; when Outlook is
        // not running the method returns true at once.
        var until = DateTime.UtcNow + timeout;
        while (IsRunning)
        {
            if (DateTime.UtcNow >= until) return false;
            Thread.Sleep(250);
        }
        return true;
    }

    /// <summary>Die Outlook-Profile (Office 16.0, sonst 15.0) mit dem Standardprofil.</summary>
    public static List<OutlookProfile> ReadProfiles()
    {
        var result = new List<OutlookProfile>();
        if (!OperatingSystem.IsWindows()) return result;
        // Version 16.0 is checked first; the loop stops at the first version that has a Profiles
        // key, so profiles of both versions are never mixed.
        foreach (var version in new[] { "16.0", "15.0" })
        {
            using var outlook = Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Office\{version}\Outlook");
            using var profiles = outlook?.OpenSubKey("Profiles");
            if (profiles is null) continue;
            // The default mark compares names ignoring case; without a DefaultProfile value no
            // profile is marked.
            var standard = outlook!.GetValue("DefaultProfile") as string ?? string.Empty;
            foreach (var name in profiles.GetSubKeyNames())
                result.Add(new OutlookProfile(name, string.Equals(name, standard, StringComparison.OrdinalIgnoreCase)));
            break;
        }
        return result;
    }

    /// <summary>
    /// Das Profil, mit dem das laufende Outlook geöffnet ist; <c>null</c>, wenn Outlook nicht läuft, leer,
    /// wenn es sich nicht ermitteln lässt. Am STA-Thread aufrufen.
    /// </summary>
    public static string? RunningProfileName()
    {
        // Returns null without touching COM when no Outlook process exists.
        if (!IsRunning) return null;
        var type = ComType ?? throw new InvalidOperationException(NotAvailableText());
        // Outlook is single-instance: creating the object attaches to the running one.
        dynamic application = Activator.CreateInstance(type)
                              ?? throw new InvalidOperationException(L.T("Outlook konnte nicht gestartet werden."));
        dynamic? mapi = null;
        try
        {
            mapi = application.GetNamespace("MAPI");
            return S(mapi.CurrentProfileName);
        }
        catch (RuntimeBinderException)
        {
            // A binder error means the profile name cannot be read, reported as an empty string,
            // unlike null for Outlook not running.
            return string.Empty;
        }
        finally
        {
            // Only the references are released; the running instance is not quit because this
            // method did not start it.
            Release(mapi);
            Release(application);
        }
    }

    /// <summary>
    /// Öffnet Outlook mit dem Profil <paramref name="profile"/> (ohne: Standardprofil). Läuft Outlook
    /// schon, wird die laufende Instanz mit ihrem Profil benutzt.
    /// </summary>
    public OutlookComReader(string? profile)
    {
        var type = ComType ?? throw new InvalidOperationException(NotAvailableText());
        // Read before CreateInstance, because creating the object starts Outlook and IsRunning
        // would then always be true.
        StartedByReader = !IsRunning;
        _application = Activator.CreateInstance(type)
                       ?? throw new InvalidOperationException(L.T("Outlook konnte nicht gestartet werden."));
        try
        {
            _mapi = _application.GetNamespace("MAPI");
            // Logon runs only for an Outlook started here, with the given profile or Missing for
            // the default, no dialog and a new session; a running instance keeps its profile.
            if (StartedByReader)
                _mapi.Logon(profile ?? (object)Missing.Value, Missing.Value, false, true);
            // If the name cannot be read, the requested profile is reported instead, or empty when
            // none was given.
            try { ProfileName = S(_mapi.CurrentProfileName); }
            catch (Exception ex) when (ex is COMException or RuntimeBinderException) { ProfileName = profile ?? string.Empty; }
        }
        catch
        {
            // Releases what was obtained and quits an Outlook started here before the error is
            // rethrown.
            Dispose();
            throw;
        }
    }

    /// <summary>Outlook lief vorher nicht und wurde vom Reader gestartet.</summary>
    public bool StartedByReader { get; }

    /// <summary>Das Profil des geöffneten Outlook; leer, wenn unbekannt.</summary>
    public string ProfileName { get; } = string.Empty;

    private dynamic Mapi => _mapi ?? throw new ObjectDisposedException(nameof(OutlookComReader));

    public void Dispose()
    {
        // The namespace is released before the application so that Quit, when needed, runs last.
        Release(_mapi);
        _mapi = null;
        if (_application is not null)
        {
            if (StartedByReader)
            {
                try { _application.Quit(); }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException) { }
            }
            Release(_application);
            _application = null;
        }
    }

    // ---- Konten -------------------------------------------------------------

    public List<MailAccount> ReadAccounts()
    {
        var result = new List<MailAccount>();
        // Items releases the collection once the loop ends; each account object is released in the
        // finally block below.
        foreach (var account in Items(Mapi.Accounts))
        {
            try
            {
                string address = S(account.SmtpAddress);
                // Accounts without an SMTP address are skipped.
                if (!address.Contains('@')) continue;
                // OlAccountType: 0 Exchange, 1 IMAP, 2 POP3, 4 Exchange ActiveSync
                int type = (int)account.AccountType;
                AccountKind kind;
                // Any account type other than these four values is skipped.
                if (type is 0 or 4) kind = AccountKind.Microsoft365;
                else if (type == 1) kind = AccountKind.Imap;
                else if (type == 2) kind = AccountKind.Pop3;
                else continue;
                string name = S(account.DisplayName);
                string user = S(account.UserName);
                var mail = new MailAccount
                {
                    Kind = kind,
                    Name = name.Length > 0 ? name : address,
                    EmailAddress = address,
                    SenderName = CurrentUserName(),
                    UserName = address,
                };
                // Hosts are only filled for IMAP and POP3 accounts, guessed from the address with
                // MailProviderDetector; Microsoft 365 accounts keep no host settings.
                if (kind != AccountKind.Microsoft365)
                {
                    // COM does not expose the servers: they come from the provider list.
                    var guess = MailProviderDetector.Detect(address);
                    var pop = kind == AccountKind.Pop3;
                    // A missing POP3 host becomes empty rather than null.
                    mail.IncomingHost = pop ? guess.Pop3Host ?? string.Empty : guess.ImapHost;
                    mail.IncomingPort = pop ? guess.Pop3Port : guess.ImapPort;
                    mail.IncomingSecurity = pop ? guess.Pop3Security : guess.ImapSecurity;
                    mail.SmtpHost = guess.SmtpHost;
                    mail.SmtpPort = guess.SmtpPort;
                    mail.SmtpSecurity = guess.SmtpSecurity;
                }
                result.Add(mail);
            }
            catch (Exception ex) when (ex is COMException or RuntimeBinderException) { Log.Error("Outlook: Konto lesen", ex); }
            finally { Release(account); }
        }
        return result;
    }

    private string CurrentUserName()
    {
        // A missing or unreadable current user leaves the sender name empty.
        try { return S(Mapi.CurrentUser.Name); }
        catch (Exception ex) when (ex is COMException or RuntimeBinderException) { return string.Empty; }
    }

    // ---- Kategorien ---------------------------------------------------------

    public List<CategoryItem> ReadCategories()
    {
        var result = new List<CategoryItem>();
        foreach (var category in Items(Mapi.Categories))
        {
            try
            {
                string name = S(category.Name);
                if (name.Length == 0) continue;
                // Outlook's colour number indexes the table; 5 picks the sixth entry, while 0 or a
                // value of 26 or more falls back to entry 0.
                int color = (int)category.Color;
                result.Add(new CategoryItem
                {
                    Name = name,
                    Color = ForeignClientHelper.Argb(CategoryColors[color is > 0 and < 26 ? color : 0]),
                });
            }
            catch (Exception ex) when (ex is COMException or RuntimeBinderException) { Log.Error("Outlook: Kategorie lesen", ex); }
            finally { Release(category); }
        }
        return result;
    }

    // ---- Regeln -------------------------------------------------------------

    public List<OutlookRule> ReadRules()
    {
        var result = new List<OutlookRule>();
        // Built in a separate pass beforehand, so each rule can be tied to the address of the
        // account that delivers into its store.
        var addresses = StoreAddresses();
        foreach (var store in Items(Mapi.Stores))
        {
            try
            {
                dynamic rules;
                // A store whose rules cannot be read is skipped entirely; its object is still
                // released by the outer finally.
                try { rules = store.GetRules(); }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException) { continue; }   // z. B. PST ohne Regeln
                string mailbox = S(store.DisplayName);
                string storeId = S(store.StoreID);
                // Empty when no account delivers into this store.
                string address = addresses.GetValueOrDefault(storeId, string.Empty);
                foreach (var rule in Items(rules))
                {
                    try
                    {
                        // Only rules for incoming mail (olRuleReceive = 0).
                        if ((int)rule.RuleType != 0) continue;
                        result.Add(ToRule(rule, mailbox, address));
                    }
                    catch (Exception ex) when (ex is COMException or RuntimeBinderException)
                    {
                        // A rule that fails to convert is still returned, with its name and the
                        // exception message in Error.
                        result.Add(new OutlookRule
                        {
                            Rule = new MailRule { Name = S(rule.Name) },
                            Mailbox = mailbox,
                            AccountAddress = address,
                            Error = ex.Message,
                        });
                    }
                    finally { Release(rule); }
                }
            }
            finally { Release(store); }
        }
        return result;
    }

    /// <summary>Je Speicher (StoreID) die Adresse des Kontos, das dorthin zustellt.</summary>
    private Dictionary<string, string> StoreAddresses()
    {
        // StoreIDs are compared ordinally; TryAdd keeps the first account found for a store.
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var account in Items(Mapi.Accounts))
        {
            try
            {
                // Accounts without a delivery store throw here and are simply left out.
                dynamic store = account.DeliveryStore;
                result.TryAdd(S(store.StoreID), S(account.SmtpAddress));
                Release(store);
            }
            catch (Exception ex) when (ex is COMException or RuntimeBinderException) { }
            finally { Release(account); }
        }
        return result;
    }

    private static OutlookRule ToRule(dynamic outlookRule, string mailbox, string address)
    {
        // StopProcessing stays false unless an active stop action is found below.
        var rule = new MailRule { Name = S(outlookRule.Name), StopProcessing = false };
        var source = new OutlookRule
        {
            Rule = rule,
            Enabled = (bool)outlookRule.Enabled,
            Mailbox = mailbox,
            AccountAddress = address,
        };
        // Records a feature that could not be carried over; an omitted condition also sets
        // Broader, whereas extra alternatives and unknown actions pass false.
        void AddOmitted(string what, bool broader = true)
        {
            source.Omitted.Add(what);
            if (broader) source.Broader = true;
        }

        // OlRuleConditionType: 1 From, 2 Subject, 3 Account, 6 Importance, 12 SentTo, 13 Body,
        // 17 SenderAddress, 20 HasAttachment ... The account condition is carried by AccountAddress.
        dynamic conditions = outlookRule.Conditions;
        // Starts with 3 so that the account condition is never reported as omitted.
        var handled = new HashSet<int> { 3 };
        try
        {
            // A rule field holds one value: further alternatives of Outlook are listed as omitted.
            string First(List<string> values)
            {
                // For values "a", "b" and "c" the field gets "a" and "Oder: b, c" is listed as
                // omitted without setting Broader.
                if (values.Count > 1) AddOmitted(L.T("Oder: {0}", string.Join(", ", values.Skip(1))), false);
                return values.FirstOrDefault() ?? string.Empty;
            }
            // Blank entries are dropped before the first value is chosen.
            string Texts(object values) => First([.. ((IEnumerable<object>)values).Select(S).Where(v => v.Length > 0)]);
            // Uses a recipient's address when it contains '@', otherwise its display name.
            string People(dynamic condition)
            {
                var list = new List<string>();
                foreach (var recipient in Items(condition.Recipients))
                {
                    string a = S(recipient.Address);
                    list.Add(a.Contains('@') ? a : S(recipient.Name));
                    Release(recipient);
                }
                return First(list);
            }
            bool On(dynamic condition, int type)
            {
                // The type is marked as handled even when the condition is off; the loop below
                // only looks at active conditions anyway.
                handled.Add(type);
                return (bool)condition.Enabled;
            }
            if (On(conditions.From, 1)) rule.FromContains = People(conditions.From);
            if (On(conditions.SenderAddress, 17))
            {
                string sender = Texts((object)conditions.SenderAddress.Address);
                // The sender address only fills FromContains when no From condition has already
                // done so.
                if (rule.FromContains.Length == 0) rule.FromContains = sender;
            }
            if (On(conditions.SentTo, 12)) rule.ToContains = People(conditions.SentTo);
            if (On(conditions.Subject, 2)) rule.SubjectContains = Texts((object)conditions.Subject.Text);
            if (On(conditions.Body, 13)) rule.BodyContains = Texts((object)conditions.Body.Text);
            if (On(conditions.HasAttachment, 20)) rule.OnlyWithAttachments = true;
            if (On(conditions.Importance, 6))
            {
                // Only importance 2 maps to OnlyHighImportance; any other level is listed as
                // omitted and makes the rule broader.
                if ((int)conditions.Importance.Importance == 2) rule.OnlyHighImportance = true;
                else AddOmitted(L.T("Wichtigkeit"));
            }
            // Every other active condition cannot be carried over.
            var any = false;
            // Conditions is 1-based; every active condition is visited, so handled types are
            // skipped and the rest listed by their number.
            for (var i = 1; i <= (int)conditions.Count; i++)
            {
                dynamic condition = conditions.Item(i);
                if ((bool)condition.Enabled)
                {
                    int type = (int)condition.ConditionType;
                    if (type != 3) any = true;
                    if (!handled.Contains(type)) AddOmitted(L.T("Bedingung {0}", type));
                }
                Release(condition);
            }
            // A rule whose only active condition is the account, or that has none, applies to all
            // messages.
            if (!any) rule.AllMessages = true;
        }
        finally { Release(conditions); }

        // OlRuleActionType: 1 MoveToFolder, 2 AssignToCategory, 3 Delete, 4 DeletePermanently,
        // 6 Forward, 19 MarkRead, 21 Stop ...
        dynamic actions = outlookRule.Actions;
        // Counts actions the rule can carry out; the stop action alone does not count.
        var mapped = 0;
        try
        {
            for (var i = 1; i <= (int)actions.Count; i++)
            {
                dynamic action = actions.Item(i);
                try
                {
                    // A continue here still runs the finally block, so skipped actions are
                    // released too.
                    if (!(bool)action.Enabled) continue;
                    switch ((int)action.ActionType)
                    {
                        case 1:
                            dynamic folder = action.Folder;
                            // The target folder path is kept on the OutlookRule, not on the
                            // MailRule.
                            source.FolderPath = S(folder.FolderPath);
                            Release(folder);
                            mapped++;
                            break;
                        case 2:
                            // Only the first category of the action is taken.
                            rule.AssignCategory = ((IEnumerable<object>)action.Categories).Select(S).FirstOrDefault() ?? string.Empty;
                            mapped++;
                            break;
                        case 3 or 4:
                            rule.Delete = true;
                            mapped++;
                            break;
                        case 6:
                            // The first recipient's address is kept; all recipients are walked so
                            // each one is released.
                            foreach (var recipient in Items(action.Recipients))
                            {
                                if (rule.ForwardTo.Length == 0) rule.ForwardTo = S(recipient.Address);
                                Release(recipient);
                            }
                            mapped++;
                            break;
                        case 19:
                            rule.MarkAsRead = true;
                            mapped++;
                            break;
                        case 21:
                            rule.StopProcessing = true;
                            break;
                        default:
                            AddOmitted(L.T("Aktion {0}", (int)action.ActionType), false);
                            break;
                    }
                }
                finally { Release(action); }
            }
        }
        finally { Release(actions); }
        // Errors are attached, but the rule is still returned.
        if (mapped == 0)
            source.Error = L.T("Keine Aktion, die IxneVio ausführen kann");
        return source;
    }

    // ---- Favoriten ----------------------------------------------------------

    /// <summary>Die Ordner der Favoritengruppe im Mailmodul, mit ihrer Sonderordner-Rolle.</summary>
    public List<(string Path, SpecialFolder Special)> ReadFavoriteFolders()
    {
        var result = new List<(string, SpecialFolder)>();
        dynamic? inbox = null, explorer = null;
        try
        {
            // The explorer is obtained through the inbox because a hidden Outlook may have no
            // active explorer.
            inbox = Mapi.GetDefaultFolder(FolderInbox);
            // A hidden Outlook has no active explorer; one for the inbox is not shown.
            explorer = inbox.GetExplorer();
            // olModuleMail = 0, olFavoriteFoldersGroup = 4
            dynamic group = explorer.NavigationPane.Modules.GetNavigationModule(0)
                .NavigationGroups.GetDefaultNavigationFolderGroup(4);
            // Each entry of the favourites group yields its folder path and special role; an entry
            // that fails is skipped silently.
            foreach (var entry in Items(group.NavigationFolders))
            {
                try
                {
                    dynamic folder = entry.Folder;
                    result.Add((S(folder.FolderPath), SpecialOf(folder)));
                    Release(folder);
                }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException) { }
                finally { Release(entry); }
            }
            Release(group);
        }
        catch (Exception ex) when (ex is COMException or RuntimeBinderException) { Log.Error("Outlook: Favoriten lesen", ex); }
        finally
        {
            Release(explorer);
            Release(inbox);
        }
        return result;
    }

    /// <summary>
    /// Compares the folder's EntryID with each default folder of its own store; the first match
    /// gives the role, otherwise None.
    /// </summary>
    private static SpecialFolder SpecialOf(dynamic folder)
    {
        dynamic store = folder.Store;
        try
        {
            string id = S(folder.EntryID);
            foreach (var (kind, special) in new[]
            {
                (FolderInbox, SpecialFolder.Inbox), (FolderSent, SpecialFolder.Sent), (FolderDrafts, SpecialFolder.Drafts),
                (FolderDeleted, SpecialFolder.Trash), (FolderJunk, SpecialFolder.Junk), (FolderOutbox, SpecialFolder.Outbox),
            })
            {
                try
                {
                    // A store that lacks one of these default folders throws here; that kind is
                    // skipped and the search continues.
                    dynamic standard = store.GetDefaultFolder(kind);
                    var same = S(standard.EntryID) == id;
                    Release(standard);
                    if (same) return special;
                }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException) { }
            }
            return SpecialFolder.None;
        }
        finally { Release(store); }
    }

    // ---- Kontakte -----------------------------------------------------------

    public List<ContactItem> ReadContacts(IProgress<string> progress, CancellationToken ct)
    {
        var result = new List<ContactItem>();
        // Only the default contacts folder is read, not its subfolders.
        dynamic folder = Mapi.GetDefaultFolder(FolderContacts);
        try
        {
            var index = 0;
            foreach (var item in Items(folder.Items))
            {
                ct.ThrowIfCancellationRequested();
                // Progress is reported every 50 items, at 50, 100 and so on, counting all items,
                // not just contacts.
                if (++index % 50 == 0) progress.Report(L.T("Outlook: Kontakte ({0})", index));
                try
                {
                    int type = (int)item.Class;
                    if (type == ClassContact) result.Add(ToContact(item));
                    else if (type == ClassDistList) result.Add(ToGroup(item));
                }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException) { Log.Error("Outlook: Kontakt lesen", ex); }
                finally { Release(item); }
            }
        }
        finally { Release(folder); }
        return result;
    }

    private static ContactItem ToContact(dynamic c)
    {
        var contact = new ContactItem
        {
            FileAs = S(c.FileAs),
            DisplayName = S(c.FullName),
            Title = S(c.Title),
            GivenName = S(c.FirstName),
            MiddleName = S(c.MiddleName),
            Surname = S(c.LastName),
            Suffix = S(c.Suffix),
            Nickname = S(c.NickName),
            Company = S(c.CompanyName),
            Department = S(c.Department),
            JobTitle = S(c.JobTitle),
            BusinessPhone = S(c.BusinessTelephoneNumber),
            MobilePhone = S(c.MobileTelephoneNumber),
            HomePhone = S(c.HomeTelephoneNumber),
            BusinessFax = S(c.BusinessFaxNumber),
            WebPage = S(c.WebPage),
            Notes = S(c.Body),
            BusinessAddress = new PostalAddress
            {
                Street = S(c.BusinessAddressStreet),
                PostalCode = S(c.BusinessAddressPostalCode),
                City = S(c.BusinessAddressCity),
                State = S(c.BusinessAddressState),
                Country = S(c.BusinessAddressCountry),
            },
            HomeAddress = new PostalAddress
            {
                Street = S(c.HomeAddressStreet),
                PostalCode = S(c.HomeAddressPostalCode),
                City = S(c.HomeAddressCity),
                State = S(c.HomeAddressState),
                Country = S(c.HomeAddressCountry),
            },
            Categories = Categories(S(c.Categories)),
        };
        // Exchange entries (type EX) carry no SMTP address in EmailNAddress.
        contact.Emails.AddRange(new string[] { S(c.Email1Address), S(c.Email2Address), S(c.Email3Address) }.Where(e => e.Contains('@')));
        // FileAs falls back to the display name and then to the primary e-mail address.
        if (contact.FileAs.Length == 0)
            contact.FileAs = contact.DisplayName.Length > 0 ? contact.DisplayName : contact.PrimaryEmail;
        // Outlook marks "no date" as 1 January 4501.
        DateTime birthday = c.Birthday;
        // Only years 1602 to 4499 count as a real birthday, so the "no date" marker is dropped;
        // the calendar date is kept as UTC midnight without a time-zone shift.
        if (birthday.Year is > 1601 and < 4500)
            contact.Birthday = new DateTime(birthday.Year, birthday.Month, birthday.Day, 0, 0, 0, DateTimeKind.Utc);
        return contact;
    }

    private static ContactItem ToGroup(dynamic list)
    {
        var group = new ContactItem { IsGroup = true, DisplayName = S(list.DLName) };
        // A distribution list has no separate file-as name, so its display name is used.
        group.FileAs = group.DisplayName;
        // DistListItem.GetMember is 1-based.
        for (var i = 1; i <= (int)list.MemberCount; i++)
        {
            dynamic member = list.GetMember(i);
            try
            {
                string address = S(member.Address);
                // Members without an SMTP address are dropped.
                if (address.Contains('@')) group.Members.Add(new AddressInfo(S(member.Name), address));
            }
            finally { Release(member); }
        }
        return group;
    }

    /// <summary>
    /// Both separators are accepted and blanks dropped: "Work; Home,, Family" gives "Work", "Home"
    /// and "Family".
    /// </summary>
    private static List<string> Categories(string text) =>
        [.. text.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];

    // ---- Termine ------------------------------------------------------------

    /// <summary>Termine des Standardkalenders, die ab <paramref name="from"/> enden; Serien als Serie.</summary>
    public List<CalendarEvent> ReadAppointments(DateTime from, IProgress<string> progress, CancellationToken ct)
    {
        var result = new List<CalendarEvent>();
        // Only the default calendar folder is read.
        dynamic folder = Mapi.GetDefaultFolder(FolderCalendar);
        try
        {
            var index = 0;
            foreach (var item in Items(folder.Items))
            {
                ct.ThrowIfCancellationRequested();
                if (++index % 50 == 0) progress.Report(L.T("Outlook: Kalender ({0})", index));
                try
                {
                    if ((int)item.Class != ClassAppointment) continue;
                    bool recurring = item.IsRecurring;
                    DateTime end = item.End;
                    // Single appointments that ended before the start date are skipped cheaply;
                    // series are always converted because their end is only known from the
                    // pattern.
                    if (!recurring && end < from) continue;
                    var appointment = ToAppointment(item, recurring);
                    // A series that ended before the start date is left out too.
                    if (appointment.Recurrence?.EndDate is { } last && last < from) continue;
                    // Appointments that fail to convert are logged and skipped by the catch below.
                    result.Add(appointment);
                }
                catch (Exception ex) when (ex is COMException or RuntimeBinderException) { Log.Error("Outlook: Termin lesen", ex); }
                finally { Release(item); }
            }
        }
        finally { Release(folder); }
        return result;
    }

    private static CalendarEvent ToAppointment(dynamic a, bool recurring)
    {
        DateTime start = a.Start;
        DateTime end = a.End;
        bool allDay = a.AllDayEvent;
        string uid = S(a.GlobalAppointmentID);
        // Items without a global ID get a fresh random UID, so the same appointment gets a
        // different UID on every read.
        var appointment = new CalendarEvent
        {
            ICalUid = uid.Length > 0 ? uid : "outlook:" + Guid.NewGuid().ToString("N"),
            Subject = S(a.Subject),
            Location = S(a.Location),
            BodyHtml = HtmlUtil.FromText(S(a.Body)),
            // All-day events keep their date at midnight UTC.
            StartUtc = allDay ? DateTime.SpecifyKind(start.Date, DateTimeKind.Utc) : start.ToUniversalTime(),
            EndUtc = allDay ? DateTime.SpecifyKind(end.Date, DateTimeKind.Utc) : end.ToUniversalTime(),
            AllDay = allDay,
            IsPrivate = (int)a.Sensitivity == 2,
            // OlBusyStatus: 0 free, 1 tentative, 2 busy, 3 out of office, 4 working elsewhere
            ShowAs = (int)a.BusyStatus switch { 0 => ShowAs.Free, 1 => ShowAs.Tentative, 3 => ShowAs.OutOfOffice, _ => ShowAs.Busy },
            Importance = (int)a.Importance switch { 0 => Importance.Low, 2 => Importance.High, _ => Importance.Normal },
            Categories = Categories(S(a.Categories)),
            ReminderMinutes = (bool)a.ReminderSet ? (int)a.ReminderMinutesBeforeStart : null,
            OrganizerName = S(a.Organizer),
        };
        if (recurring)
        {
            dynamic pattern = a.GetRecurrencePattern();
            try
            {
                // OlRecurrenceType: 0 daily, 1 weekly, 2 monthly, 3 month-nth, 5 yearly, 6 year-nth
                int type = (int)pattern.RecurrenceType;
                // Month-nth and year-nth map to Monthly and Yearly; the nth-weekday detail is not
                // kept.
                var recurrence = new RecurrencePattern
                {
                    Frequency = type switch
                    {
                        0 => RecurrenceFrequency.Daily,
                        1 => RecurrenceFrequency.Weekly,
                        2 or 3 => RecurrenceFrequency.Monthly,
                        _ => RecurrenceFrequency.Yearly,
                    },
                    Interval = Math.Max(1, (int)pattern.Interval),
                };
                // Yearly intervals come in months here: 12 becomes 1, 24 becomes 2, and anything
                // below 12 rounds to 0 and is raised to 1.
                if (type == 5 || type == 6) recurrence.Interval = Math.Max(1, recurrence.Interval / 12);
                if (type == 1)
                {
                    // OlDaysOfWeek: Sunday = 1, Monday = 2 … Saturday = 64
                    int mask = pattern.DayOfWeekMask;
                    for (var day = 0; day < 7; day++)
                        if ((mask & (1 << day)) != 0) recurrence.DaysOfWeek.Add((DayOfWeek)day);
                }
                if (type is 2 or 5) recurrence.DayOfMonth = (int)pattern.DayOfMonth;
                // The nth-weekday kinds keep the start date's day of the month instead.
                if (type is 3 or 6) recurrence.DayOfMonth = start.Day;
                if (type is 5 or 6) recurrence.Month = (int)pattern.MonthOfYear;
                if (!(bool)pattern.NoEndDate)
                {
                    DateTime last = pattern.PatternEndDate;
                    // The series end is stored as UTC midnight of its last date.
                    recurrence.EndDate = DateTime.SpecifyKind(last.Date, DateTimeKind.Utc);
                }
                appointment.Recurrence = recurrence;
            }
            finally { Release(pattern); }
        }
        return appointment;
    }

    // ---- COM-Hilfen ---------------------------------------------------------

    /// <summary>Die Elemente einer (1-basierten) COM-Auflistung; die Auflistung selbst wird danach freigegeben.</summary>
    private static IEnumerable<dynamic> Items(dynamic collection)
    {
        // The iterator is lazy: Count is read once at the start, and the collection is released
        // only when the enumeration completes or is disposed, which foreach guarantees.
        try
        {
            int count = collection.Count;
            for (var i = 1; i <= count; i++)
                yield return collection.Item(i);
        }
        finally { Release(collection); }
    }

    /// <summary>
    /// Turns any COM value, including null, into a trimmed string; it also serves as the selector
    /// for COM arrays.
    /// </summary>
    private static string S(object? value) => value?.ToString()?.Trim() ?? string.Empty;

    private static void Release(object? com)
    {
        // Plain values returned through dynamic, such as strings and numbers, are not COM objects
        // and are ignored.
        if (com is not null && Marshal.IsComObject(com))
            Marshal.ReleaseComObject(com);
    }
}
