/*
 * Reads a Thunderbird profile from disk and turns its accounts, signatures, tags, filters,
 * contacts and calendar events into a ForeignClientData result. Profile discovery runs from the
 * OS-specific root folders through each profiles.ini to a list of profiles, with one active
 * profile per root. Read parses prefs.js once into a Prefs object and passes it to every reader.
 * The account list and tag table built from it are always derived, because filters and signatures
 * depend on them. Address books and calendar events are read from the profile's SQLite files, and
 * every reader appends to the same result object.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Liest einen Thunderbird-Profilordner von der Festplatte – ohne Thunderbird
/// zu starten: die Konten stehen in <c>prefs.js</c>, Filter in
/// <c>msgFilterRules.dat</c>, Signaturtexte in den abgelegten HTML-Dateien,
/// Kontakte in den <c>abook*.sqlite</c>-Datenbanken und Termine in
/// <c>calendar-data/local.sqlite</c>.
/// </summary>
public static class ThunderbirdReader
{
    /// <summary>
    /// Used both as the folder name under the Windows and macOS base folders and as the source
    /// label on imported signatures.
    /// </summary>
    private const string SourceLabel = "Thunderbird";

    /// <summary>
    /// Group 1 is the pref name, which may contain backslash escapes, and group 2 is everything up
    /// to the last closing parenthesis before the semicolon. For example, user_pref("mail.x",
    /// "a,b"); yields mail.x and "a,b".
    /// </summary>
    private static readonly Regex PrefLine = new(
        "^\\s*user_pref\\(\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*,\\s*(.*)\\)\\s*;\\s*$",
        RegexOptions.Compiled);

    /// <summary>
    /// Der erste Thunderbird-Stammordner dieses Rechners, der existiert:
    /// Windows und macOS haben genau einen, unter Linux kommen in dieser
    /// Reihenfolge <c>~/.thunderbird</c>, die Snap-Verpackung, die
    /// Flatpak-Verpackung und der XDG-Pfad in Frage.
    /// Existiert keiner davon, kommt der erste Ordner.
    /// </summary>
    public static string RootFolder
        => RootFolders.FirstOrDefault(Directory.Exists) ?? RootFolders[0];

    /// <summary>Die Thunderbird-Stammordner dieses Rechners – siehe <see cref="RootFolder"/>.</summary>
    public static IReadOnlyList<string> RootFolders
    {
        // The list is rebuilt on every access. Windows and macOS yield one candidate, Linux four
        // in a fixed priority order, and RootFolder takes the first one that exists.
        get
        {
            if (OperatingSystem.IsWindows())
                return [Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SourceLabel)];
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (OperatingSystem.IsMacOS())
                return [Path.Combine(home, "Library", SourceLabel)];
            // Der alte Pfad zuerst: wo er existiert, gilt er auch für ältere
            // Thunderbird-Versionen.
            return
            [
                Path.Combine(home, ".thunderbird"),
                Path.Combine(home, "snap", "thunderbird", "common", ".thunderbird"),
                Path.Combine(home, ".var", "app", "org.mozilla.Thunderbird", ".thunderbird"),
                Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } xdg
                    ? xdg : Path.Combine(home, ".config"), "thunderbird")
            ];
        }
    }

    /// <summary>Das aktive Profil – über alle <see cref="RootFolders">Thunderbird-Stammordner</see> hinweg.</summary>
    public static string? FindProfile()
        => FindProfiles().FirstOrDefault(p => p.IsDefault)?.Folder;

    /// <summary>
    /// Alle Profile aller Thunderbird-Stammordner auf diesem Rechner – oft mehr
    /// als eines (Schreibtisch-Installation plus Snap oder Flatpak), und ein
    /// Wechsel belässt das alte Profil am Platz. Je Stammordner ist eines als
    /// aktiv (<see cref="ThunderbirdProfile.IsDefault"/>) markiert; die aktiven stehen vorn.
    /// </summary>
    public static List<ThunderbirdProfile> FindProfiles()
    {
        // Profiles are deduplicated across all roots by full path, case-insensitively only on
        // Windows, so a folder reachable from two roots is listed once, under the first root that
        // names it.
        var result = new List<ThunderbirdProfile>();
        var seen = new HashSet<string>(OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        // Ordinal of the root folder that has a profiles.ini. It is stored in each profile and
        // used later for sorting.
        var index = 0;
        foreach (var folder in RootFolders)
        {
            var ini = Path.Combine(folder, "profiles.ini");
            if (!File.Exists(ini))
                continue;
            // Sections come back in file order, which the loops below rely on.
            var sections = ReadIni(ini);
            // Marks where this root's profiles begin in result, so the active-profile search below
            // stays within this root.
            var before = result.Count;

            // Der aktive ist der Default eines [Install..]-Abschnitts.
            string? installDefault = null;
            // Only the first Install section whose Default points to a folder containing prefs.js
            // counts. An absolute Default also passes, because ProfileDir leaves rooted paths
            // unchanged.
            foreach (var (section, keys) in sections)
            {
                if (section.StartsWith("Install", StringComparison.OrdinalIgnoreCase)
                    && keys.TryGetValue("Default", out var path)
                    && ProfileDir(folder, path, relative: true) is { } activeDir)
                {
                    installDefault = activeDir;
                    break;
                }
            }

            // Steht kein [Install..]-Abschnitt dort, ist der in der
            // [Profile..]-Section als Default markierte der beste Anhalt.
            foreach (var profile in sections
                .Where(s => s.Item1.StartsWith("Profile", StringComparison.OrdinalIgnoreCase))
                .Select(s => s.Item2)
                .OrderByDescending(v => v.GetValueOrDefault("Default") == "1"))
            {
                if (!profile.TryGetValue("Path", out var raw))
                    continue;
                // A missing IsRelative counts as relative.
                var dir = ProfileDir(folder, raw, profile.GetValueOrDefault("IsRelative", "1") == "1");
                // Entries whose folder has no prefs.js, or which were already added from an
                // earlier root, are skipped.
                if (dir is null || !seen.Add(Path.GetFullPath(dir)))
                    continue;
                var name = profile.GetValueOrDefault("Name", string.Empty);
                // A profile without a Name is named after its folder.
                result.Add(new ThunderbirdProfile(name.Length > 0 ? name : Path.GetFileName(dir), dir, false, index));
            }

            // Ein Install-Default, der in keiner Profile-Section steht, aber auf
            // einen vorhandenen Ordner zeigt.
            if (installDefault is not null && seen.Add(Path.GetFullPath(installDefault)))
                result.Add(new ThunderbirdProfile(Path.GetFileName(installDefault), installDefault, false, index));

            // Aktiv ist der Install-Default, sonst das erste Profil dieses
            // Stammordners, wenn überhaupt eines da ist.
            var active = installDefault is null ? -1 : result.FindIndex(before, p => SamePath(p.Folder, installDefault));
            if (active < 0 && result.Count > before)
                active = before;
            if (active >= 0)
                result[active] = result[active] with { IsDefault = true };
            // Only roots that had a profiles.ini reach this point, so the root numbers stay
            // consecutive. After the loop the list is sorted with active profiles first, then by
            // root, and the stable sort keeps ini order within a root.
            index++;
        }
        // Die aktiven Profile zuerst, sonst nach Stammordner und innerhalb davon
        // in der Reihenfolge der profiles.ini.
        return result.OrderBy(p => !p.IsDefault).ThenBy(p => p.Root).ToList();
    }

    /// <summary>
    /// Compares two paths after normalising them to full paths, case-insensitively only on Windows.
    /// </summary>
    private static bool SamePath(string a, string b)
        => string.Equals(Path.GetFullPath(a), Path.GetFullPath(b),
            OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    /// <summary>
    /// Resolves a profiles.ini path against the root and converts forward slashes to the platform
    /// separator. The result counts as a profile only if prefs.js exists inside it, otherwise the
    /// method returns null.
    /// </summary>
    private static string? ProfileDir(string rootFolder, string path, bool relative)
    {
        var dir = relative && !Path.IsPathRooted(path) ? Path.Combine(rootFolder, path.Replace('/', Path.DirectorySeparatorChar)) : path;
        return File.Exists(Path.Combine(dir, "prefs.js")) ? dir : null;
    }

    /// <summary>Die Abschnitte einer INI-Datei mit ihren Schlüsseln, in der Reihenfolge der Datei.</summary>
    private static List<(string, Dictionary<string, string>)> ReadIni(string file)
    {
        // Minimal INI parser. Lines before the first [section] are ignored, and a repeated key
        // overwrites the earlier value. Key lookup is case-insensitive.
        var result = new List<(string, Dictionary<string, string>)>();
        Dictionary<string, string>? current = null;
        foreach (var raw in File.ReadAllLines(file))
        {
            var line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                result.Add((line[1..^1], current));
            }
            else if (current is not null)
            {
                var eq = line.IndexOf('=');
                // eq > 0 skips lines without '=' as well as lines that begin with '=', which would
                // have an empty key.
                if (eq > 0)
                    current[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }
        return result;
    }

    // ---- Import -------------------------------------------------------------

    /// <param name="profileFolder">
    /// Der zu lesende Profil-Ordner – ohne Angabe der aktive im
    /// <see cref="RootFolder"/>.
    /// </param>
    public static ForeignClientData Read(OutlookImportOptions options, IProgress<string> progress, CancellationToken ct, string? profileFolder = null)
    {
        // An explicit folder is used as given. Otherwise the active profile across all roots is
        // used, and if none exists the method throws with a localised message.
        var profile = profileFolder ?? FindProfile()
            ?? throw new InvalidOperationException(L.T("Es wurde kein Thunderbird-Profil gefunden."));
        var data = new ForeignClientData { Location = profile };
        // prefs.js is parsed once here, and every reader below queries this same instance.
        var prefs = new Prefs(profile);

        // Accounts are read even when options.Accounts is off, because signatures and filters both
        // iterate over them.
        var accounts = ReadAccounts(prefs);
        if (options.Accounts)
        {
            progress.Report(L.T("Thunderbird: Konten"));
            foreach (var account in accounts)
            {
                var settings = ToMailAccount(prefs, account);
                if (settings is not null)
                    data.Accounts.Add(settings);
            }
        }
        if (options.Signatures)
        {
            progress.Report(L.T("Thunderbird: Signaturen"));
            ReadSignatures(prefs, accounts, data);
        }
        // Tags are always read, since filter AddTag actions map tag keys to names through this
        // table even when categories themselves aren't imported.
        var tags = ReadTags(prefs);
        if (options.Categories)
            data.Categories.AddRange(tags.Values);
        if (options.Rules)
        {
            progress.Report(L.T("Thunderbird: Filter"));
            foreach (var account in accounts)
            {
                // Cancellation is checked between accounts, not within a single filter file.
                ct.ThrowIfCancellationRequested();
                ReadFilters(prefs, account, accounts, tags, data);
            }
        }
        if (options.Contacts)
        {
            progress.Report(L.T("Thunderbird: Adressbücher"));
            ReadAddressBooks(profile, prefs, data, ct);
        }
        if (options.Appointments)
        {
            progress.Report(L.T("Thunderbird: Kalender"));
            ReadCalendars(profile, prefs, data, ct);
        }
        return data;
    }

    /// <summary>
    /// prefs.js-Werte tragen ihren Typ in der Datei mit: Strings in
    /// JSON-Syntax, bool als true/false, ganze Zahlen nackt. Werte, die in
    /// keine Gruppe passen, fehlen – gefragt wird mit Vorgaben.
    /// </summary>
    private sealed class Prefs
    {
        private readonly string _profile;
        /// <summary>
        /// Holds the typed values: string, bool or long. Keys compare ordinally and therefore
        /// case-sensitively. A later line for the same key overwrites an earlier one.
        /// </summary>
        private readonly Dictionary<string, object> _values = new(StringComparer.Ordinal);

        public Prefs(string profile)
        {
            _profile = profile;
            foreach (var line in File.ReadLines(Path.Combine(profile, "prefs.js"), Encoding.UTF8))
            {
                var match = PrefLine.Match(line);
                if (!match.Success)
                    continue;
                // Strings keep their JSON escapes until they are decoded. Anything that is not a
                // quoted string, true/false or a plain integer is dropped entirely.
                var raw = match.Groups[2].Value.Trim();
                object value;
                if (raw.StartsWith('"'))
                    value = JsonString(raw);
                else if (raw is "true" or "false")
                    value = raw == "true";
                else if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                    value = number;
                else
                    continue;
                // The name is wrapped in quotes again so its backslash escapes decode the same way
                // as a string value. For example, a\"b becomes a"b.
                _values[JsonString("\"" + match.Groups[1].Value + "\"")] = value;
            }
        }

        /// <summary>
        /// Decodes a JSON string literal. Invalid JSON falls back to the raw text with surrounding
        /// quotes trimmed, and a null result becomes empty.
        /// </summary>
        private static string JsonString(string raw)
        {
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<string>(raw) ?? string.Empty;
            }
            catch (System.Text.Json.JsonException)
            {
                return raw.Trim('"');
            }
        }

        /// <summary>Der Text eines Schlüssels, leer wenn er fehlt.</summary>
        public string GetString(string key) => _values.TryGetValue(key, out var v) && v is string s ? s : string.Empty;

        /// <summary>Die ganze Zahl eines Schlüssels.</summary>
        public long GetLong(string key, long fallback = 0) => _values.TryGetValue(key, out var v) && v is long l ? l : fallback;

        /// <summary>
        /// True when the key was stored with any of the three value types.
        /// </summary>
        public bool Has(string key) => _values.ContainsKey(key);

        /// <summary>
        /// Only a stored bool is returned. A string "true" or a number yields the fallback.
        /// </summary>
        public bool GetBool(string key, bool fallback = false) => _values.TryGetValue(key, out var v) && v is bool b ? b : fallback;

        /// <summary>Eine komma-getrennte Liste.</summary>
        public IEnumerable<string> List(string key)
            => GetString(key).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>
        /// Exposes the live key collection. Callers enumerating it snapshot it with ToList before
        /// acting on it.
        /// </summary>
        public IEnumerable<string> Keys => _values.Keys;

        /// <summary>
        /// Ein Dateipfad: steht neben dem Schlüssel die Fassung mit <c>-rel</c>
        /// und <c>[ProfD]</c>, wird sie auf den Profilordner umgerechnet – sonst
        /// der Pfad so, wie er im Profil steht.
        /// </summary>
        public string PathOf(string key)
        {
            // For example, a key-rel value of [ProfD]Mail/Local Folders maps to
            // <profile>/Mail/Local Folders. If the -rel value is missing or doesn't start with
            // [ProfD], the absolute value of the key itself is returned, possibly empty.
            var rel = GetString(key + "-rel");
            return rel.StartsWith("[ProfD]", StringComparison.Ordinal)
                ? Path.Combine(_profile, rel["[ProfD]".Length..].Replace('/', Path.DirectorySeparatorChar))
                : GetString(key);
        }
    }

    /// <summary>Eine Absender-Identität in Thunderbirds Einstellungen.</summary>
    private sealed record Identity(string Key, string Email, string FullName, string Label, string SmtpKey);

    /// <summary>Ein Konto: der Schlüssel unter <c>mail.accountmanager.accounts</c> und der Servereintrag.</summary>
    private sealed record Account(string Key, string ServerKey, string Type, string Host, string UserName, string Name, List<Identity> Identities)
    {
        /// <summary>
        /// The first identity's address, or empty when the account has no identity with an '@'.
        /// </summary>
        public string Address => Identities.FirstOrDefault()?.Email ?? string.Empty;
    }

    /// <summary>
    /// Walks the comma-separated account list in order. Accounts without a server key are skipped.
    /// Identities whose address lacks '@' are dropped, but the account is kept even if none remain.
    /// </summary>
    private static List<Account> ReadAccounts(Prefs prefs)
    {
        var result = new List<Account>();
        foreach (var key in prefs.List("mail.accountmanager.accounts"))
        {
            var server = prefs.GetString("mail.account." + key + ".server");
            if (server.Length == 0)
                continue;
            var identities = prefs.List("mail.account." + key + ".identities")
                .Select(id => new Identity(id, prefs.GetString("mail.identity." + id + ".useremail").Trim(),
                    prefs.GetString("mail.identity." + id + ".fullName").Trim(),
                    prefs.GetString("mail.identity." + id + ".label").Trim(),
                    prefs.GetString("mail.identity." + id + ".smtpServer")))
                .Where(i => i.Email.Contains('@'))
                .ToList();
            // Type, hostname, user name and display name all come from the server entry. Missing
            // values become empty strings.
            result.Add(new Account(key, server, prefs.GetString("mail.server." + server + ".type"),
                prefs.GetString("mail.server." + server + ".hostname"),
                prefs.GetString("mail.server." + server + ".userName"),
                prefs.GetString("mail.server." + server + ".name"), identities));
        }
        return result;
    }

    // ---- Konten -------------------------------------------------------------

    private static MailAccount? ToMailAccount(Prefs prefs, Account account)
    {
        // Only IMAP and POP3 accounts with at least one usable identity become mail accounts.
        // Other server types, such as local folders, return null.
        if (account.Type is not ("imap" or "pop3") || account.Identities.Count == 0)
            return null;
        // The first identity supplies the address, sender name and SMTP choice. Further identities
        // are not turned into accounts.
        var identity = account.Identities[0];
        var server = "mail.server." + account.ServerKey + ".";
        var pop = account.Type == "pop3";
        // -1 means socketType is absent, which Security maps to Auto.
        var security = prefs.GetLong(server + "socketType", -1);
        var mail = new MailAccount
        {
            Name = account.Name.Length > 0 ? account.Name : identity.Email,
            EmailAddress = identity.Email,
            SenderName = identity.FullName,
            UserName = account.UserName.Length > 0 ? account.UserName : identity.Email,
        };
        // For Microsoft 365 hosts the method returns before setting any host, port or SMTP value.
        if (IsMicrosoft365Host(account.Host))
        {
            mail.Kind = AccountKind.Microsoft365;
            return mail;
        }
        mail.Kind = pop ? AccountKind.Pop3 : AccountKind.Imap;
        mail.IncomingHost = account.Host;
        mail.IncomingSecurity = Security(security);
        // An explicit port wins. Otherwise only socketType 3 selects the implicit-TLS port: 995
        // for POP3 or 993 for IMAP, and 110 or 143 in every other case.
        mail.IncomingPort = (int)prefs.GetLong(server + "port", pop ? (security == 3 ? 995 : 110) : (security == 3 ? 993 : 143));
        // Der SMTP-Server steht unter mail.smtpserver.<id> oder
        // mail.outgoingserver.<id>; die Identität sagt, welcher es ist,
        // sonst gilt der Standardserver.
        foreach (var kind in new[] { "mail.smtpserver.", "mail.outgoingserver." })
        {
            // The identity's own SMTP key is tried under both prefixes. Without one, each prefix's
            // own default-server pref is used.
            var smtpKey = identity.SmtpKey.Length > 0 ? identity.SmtpKey
                : prefs.GetString(kind == "mail.smtpserver." ? "mail.smtp.defaultserver" : "mail.outgoingserver.defaultserver");
            var host = prefs.GetString(kind + smtpKey + ".hostname");
            // The first prefix that has a key and a hostname wins, and the break below stops the
            // search.
            if (smtpKey.Length == 0 || host.Length == 0)
                continue;
            var smtpSecurity = prefs.GetLong(kind + smtpKey + ".try_ssl", -1);
            mail.SmtpHost = host;
            mail.SmtpSecurity = Security(smtpSecurity);
            var smtpPort = prefs.GetLong(kind + smtpKey + ".port");
            // A missing or zero port becomes 465 when try_ssl is 3, and 587 otherwise.
            mail.SmtpPort = smtpPort > 0 ? (int)smtpPort : (smtpSecurity == 3 ? 465 : 587);
            var smtpUser = prefs.GetString(kind + smtpKey + ".username");
            // Separate SMTP credentials are set only when the SMTP user name is present and
            // differs case-insensitively from the incoming user name.
            mail.SmtpUseIncomingCredentials = smtpUser.Length == 0
                || string.Equals(smtpUser, mail.UserName, StringComparison.OrdinalIgnoreCase);
            if (!mail.SmtpUseIncomingCredentials)
                mail.SmtpUserName = smtpUser;
            break;
        }
        // When neither SMTP prefix produced a host, the host, port and security that
        // MailProviderDetector derives from the address are taken instead.
        if (mail.SmtpHost.Length == 0)
        {
            var guess = MailProviderDetector.Detect(identity.Email);
            mail.SmtpHost = guess.SmtpHost;
            mail.SmtpPort = guess.SmtpPort;
            mail.SmtpSecurity = guess.SmtpSecurity;
        }
        return mail;
    }

    /// <summary>Ein Microsoft-365-Postfach.</summary>
    private static bool IsMicrosoft365Host(string host)
        => host.EndsWith("office365.com", StringComparison.OrdinalIgnoreCase)
           || host.EndsWith("outlook.office.com", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Maps a socketType or try_ssl value to a security mode. Unknown values and the -1 used for
    /// "absent" become Auto.
    /// </summary>
    private static ConnectionSecurity Security(long socketType) => socketType switch
    {
        0 => ConnectionSecurity.None,
        2 => ConnectionSecurity.StartTls,
        3 => ConnectionSecurity.SslTls,
        _ => ConnectionSecurity.Auto,
    };

    // ---- Signaturen ---------------------------------------------------------

    private static void ReadSignatures(Prefs prefs, List<Account> accounts, ForeignClientData data)
    {
        // Signature names must be unique under the current culture, ignoring case, and UniqueName
        // records each name it hands out here.
        var taken = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        // One identity key can be listed by several accounts, so each key is processed only once.
        foreach (var identity in accounts.SelectMany(a => a.Identities).DistinctBy(i => i.Key))
        {
            // Die Signatur steht entweder in einer Datei oder als Text in den
            // Einstellungen.
            var prefix = "mail.identity." + identity.Key + ".";
            string html;
            // With attach_signature set, only the file is considered. A missing file skips the
            // identity rather than falling back to htmlSigText.
            if (prefs.GetBool(prefix + "attach_signature"))
            {
                // _rel – der Festpfad liegt in jedem anderen Profil woanders.
                var file = prefs.PathOf(prefix + "sig_file");
                if (file.Length == 0 || !File.Exists(file))
                    continue;
                var raw = File.ReadAllText(file);
                var ext = Path.GetExtension(file).ToLowerInvariant();
                // Files ending in .htm or .html are taken as HTML. Any other extension is treated
                // as plain text and converted.
                html = ext is ".htm" or ".html" ? raw : ForeignClientHelper.PlainToHtml(raw);
            }
            else
            {
                var raw = prefs.GetString(prefix + "htmlSigText");
                // Inline text counts as HTML only when htmlSigFormat is true.
                html = prefs.GetBool(prefix + "htmlSigFormat") ? raw : ForeignClientHelper.PlainToHtml(raw);
            }
            // Empty signatures are skipped before a name is reserved, so they don't consume a
            // name.
            if (string.IsNullOrWhiteSpace(html))
                continue;
            // The identity's label is preferred as the name, and its address is used otherwise.
            var name = ForeignClientHelper.UniqueName(identity.Label.Length > 0 ? identity.Label : identity.Email, taken);
            var item = new ForeignTextItem { Name = name, SourceLabel = SourceLabel, Body = html, ImageCount = ForeignClientHelper.CountImages(html) };
            data.Signatures.Add(new ForeignSignature(item, identity.Email));
        }
    }

    // ---- Schlagwörter -------------------------------------------------------

    /// <summary>
    /// Thunderbirds Schlagwörter, als Schlüssel der interne Name, wie ihn die
    /// Filter tragen.
    /// </summary>
    private static Dictionary<string, CategoryItem> ReadTags(Prefs prefs)
    {
        // Die fünf vorgegebenen Schlagwörter mit ihren Vorgabefarben; stehen
        // sie in prefs.js, gelten deren Namen und Farben.
        var tags = new Dictionary<string, CategoryItem>(StringComparer.OrdinalIgnoreCase)
        {
            ["$label1"] = new() { Name = L.TC("Schlagwort", "Wichtig"), Color = ForeignClientHelper.Argb(0xFF0000) },
            ["$label2"] = new() { Name = L.T("Arbeit"), Color = ForeignClientHelper.Argb(0xFF9900) },
            ["$label3"] = new() { Name = L.T("Persönlich"), Color = ForeignClientHelper.Argb(0x009900) },
            ["$label4"] = new() { Name = L.T("To Do"), Color = ForeignClientHelper.Argb(0x3333FF) },
            ["$label5"] = new() { Name = L.T("Später"), Color = ForeignClientHelper.Argb(0x993399) },
        };
        // Matches keys of the form mailnews.tags.<id>.tag, where the id is the internal key that
        // filters store.
        foreach (var key in prefs.Keys.Where(k => k.StartsWith("mailnews.tags.", StringComparison.Ordinal)
                && k.EndsWith(".tag", StringComparison.Ordinal)).ToList())
        {
            // Cuts the 14-character prefix and the 4-character .tag suffix. For example,
            // mailnews.tags.$label2.tag yields $label2.
            var id = key[14..^4];
            var name = prefs.GetString(key).Trim();
            if (name.Length == 0)
                continue;
            // A built-in tag keeps its default colour as the fallback, and a custom tag gets a
            // fixed fallback colour. Either one is used when the .color pref is missing or
            // unparsable.
            var color = tags.TryGetValue(id, out var vorgabe) ? vorgabe.Color : ForeignClientHelper.Argb(0x808080);
            tags[id] = new CategoryItem
            {
                Name = name,
                Color = ForeignClientHelper.ParseHexColor(prefs.GetString("mailnews.tags." + id + ".color"), color),
            };
        }
        return tags;
    }

    // ---- Filter -------------------------------------------------------------

    /// <summary>Eine Klammer-Bedingung: <c>AND (from,contains,test)</c>.</summary>
    private static readonly Regex ConditionPart = new(
        "(AND|OR)\\s*\\(([^,]+),([^,]+),(\"(?:[^\"\\\\]|\\\\.)*\"|[^)]*)\\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Reads one account's msgFilterRules.dat into per-filter key/value lists, then converts each
    /// filter to a rule bound to that account.
    /// </summary>
    private static void ReadFilters(Prefs prefs, Account account, List<Account> accounts,
        Dictionary<string, CategoryItem> tags, ForeignClientData data)
    {
        // Die Filter stehen im Serverordner; _rel, der Festpfad liegt in
        // jedem anderen Profil woanders.
        var folder = prefs.PathOf("mail.server." + account.ServerKey + ".directory");
        // An account without a directory pref, or without a filter file, contributes no rules.
        var file = folder.Length == 0 ? string.Empty : Path.Combine(folder, "msgFilterRules.dat");
        if (file.Length == 0 || !File.Exists(file))
            return;
        // The rule's mailbox is the account name, or the host when the name is empty. Only IMAP
        // and POP3 accounts pass their address.
        var mailbox = account.Name.Length > 0 ? account.Name : account.Host;
        var address = account.Type is "imap" or "pop3" ? account.Address : string.Empty;
        var filters = new List<Dictionary<string, List<string>>>();
        Dictionary<string, List<string>>? current = null;
        foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
        {
            // Every relevant line has the form key="value". Lines without '=' or starting with '='
            // are ignored.
            var eq = line.IndexOf('=');
            if (eq <= 0)
                continue;
            var key = line[..eq].Trim();
            var value = Unquote(line[(eq + 1)..].Trim());
            // Each name line starts a new filter. Lines before the first name, such as file header
            // keys, are discarded by the null check below.
            if (key == "name")
            {
                current = new Dictionary<string, List<string>>(StringComparer.Ordinal);
                filters.Add(current);
            }
            if (current is null)
                continue;
            // An actionValue is tied to the most recent action by index. For example, after two
            // action lines the next actionValue is stored as actionValue#1, and one that comes
            // before any action becomes actionValue#-1, which ToRule never reads.
            if (key == "actionValue")
                key = "actionValue#" + (current.GetValueOrDefault("action")?.Count - 1 ?? -1);
            // Keys can repeat within a filter, such as action, so each key collects all of its
            // values in file order.
            if (!current.TryGetValue(key, out var values))
                current[key] = values = [];
            values.Add(value);
        }
        foreach (var filter in filters)
            data.Rules.Add(ToRule(filter, mailbox, address, accounts, tags));
    }

    /// <summary>
    /// Strips one pair of surrounding quotes, then unescapes \" and then \\.
    /// </summary>
    private static string Unquote(string value)
    {
        if (value.Length >= 2 && value[0] == '"' && value[^1] == '"')
            value = value[1..^1];
        return value.Replace("\\\"", "\"").Replace("\\\\", "\\");
    }

    /// <summary>
    /// Maps one filter onto a single MailRule. Anything that can't be expressed is recorded in
    /// Omitted, and Broader marks the rule as matching more mail than the original.
    /// </summary>
    private static OutlookRule ToRule(Dictionary<string, List<string>> filter, string mailbox, string address,
        List<Account> accounts, Dictionary<string, CategoryItem> tags)
    {
        string FirstValue(string key) => filter.TryGetValue(key, out var v) && v.Count > 0 ? v[0] : string.Empty;
        // A filter is enabled unless it explicitly says enabled="no".
        var enabled = FirstValue("enabled") != "no";
        int.TryParse(FirstValue("type"), out var type);
        // A missing or unparsable type parses as 0, which counts as matching. Otherwise the type
        // must share a bit with 33, or the rule is imported disabled.
        var matchesType = type == 0 || (type & 33) != 0;
        var rule = new MailRule
        {
            Name = FirstValue("name"),
            StopProcessing = false,
        };
        var source = new OutlookRule
        {
            Rule = rule,
            Enabled = enabled && matchesType,
            Mailbox = mailbox,
            AccountAddress = address,
        };

        // Dropping a condition makes the rule match more mail, hence broader defaults to true.
        // Dropped actions pass false.
        void AddOmitted(string what, bool broader = true)
        {
            source.Omitted.Add(what);
            if (broader)
                source.Broader = true;
        }

        // MailRule holds a single value per field, so a second condition on a field that is
        // already set is omitted instead of overwriting the first.
        void ApplyOrOmit(Func<string> get, Action<string> set, string value, string what)
        {
            if (get().Length > 0)
                AddOmitted(what);
            else
                set(value);
        }

        // ALL matches every message. Any other text is parsed as a chain of (field,operator,value)
        // parts.
        var condition = FirstValue("condition").Trim();
        if (condition == "ALL")
            rule.AllMessages = true;
        else
        {
            // Group 1 is AND or OR, groups 2 and 3 are the field and the operator, and group 4 is
            // a quoted value or the text up to the closing parenthesis. For example, AND
            // (subject,contains,Invoice) gives subject, contains and Invoice.
            var parts = ConditionPart.Matches(condition);
            // Conditions are always combined with AND, so an OR chain is imported as AND and
            // flagged. A single OR part is left as it is.
            if (parts.Count > 1 && parts.Any(p => p.Groups[1].Value == "OR"))
                AddOmitted(L.T("Oder-Verknüpfung"));
            foreach (Match match in parts)
            {
                var test = match.Groups[2].Value.Trim().ToLowerInvariant();
                var verb = match.Groups[3].Value.Trim().ToLowerInvariant();
                var value = Unquote(match.Groups[4].Value.Trim());
                // Negated operators have no counterpart in MailRule, so those conditions are
                // omitted.
                var negated = verb is "doesn't contain" or "isn't" or "is not" or "isn't in ab";
                if (negated)
                {
                    AddOmitted($"{test} {verb} {value}");
                    continue;
                }
                // Every operator that isn't negated is treated as contains. For example,
                // subject,is,Invoice becomes SubjectContains = Invoice.
                switch (test)
                {
                    case "from":
                        ApplyOrOmit(() => rule.FromContains, v => rule.FromContains = v, value, $"{test} {verb} {value}");
                        break;
                    case "to" or "cc" or "to or cc":
                        ApplyOrOmit(() => rule.ToContains, v => rule.ToContains = v, value, $"{test} {verb} {value}");
                        break;
                    case "subject":
                        ApplyOrOmit(() => rule.SubjectContains, v => rule.SubjectContains = v, value, $"{test} {verb} {value}");
                        break;
                    case "body":
                        ApplyOrOmit(() => rule.BodyContains, v => rule.BodyContains = v, value, $"{test} {verb} {value}");
                        break;
                    // An attachment test with any value other than true, and a priority other than
                    // High or Highest, fails its guard and is omitted by the default branch.
                    case "has attachment status" when value.Equals("true", StringComparison.OrdinalIgnoreCase):
                        rule.OnlyWithAttachments = true;
                        break;
                    case "priority" when value is "High" or "Highest":
                        rule.OnlyHighImportance = true;
                        break;
                    default:
                        AddOmitted($"{test} {verb} {value}");
                        break;
                }
            }
            // Condition text from which no part could be parsed is kept whole as a single omitted
            // entry.
            if (parts.Count == 0 && condition.Length > 0)
                AddOmitted(condition);
        }

        // Actions are processed in file order. Each one takes its paired actionValue#i, or empty
        // when none exists.
        var actions = filter.GetValueOrDefault("action") ?? [];
        var mappedActions = 0;
        for (var i = 0; i < actions.Count; i++)
        {
            var value = filter.TryGetValue("actionValue#" + i, out var v) && v.Count > 0 ? v[0] : string.Empty;
            switch (actions[i])
            {
                case "Move to folder":
                    source.FolderPath = FolderPath(value, accounts);
                    mappedActions++;
                    break;
                case "Mark read":
                    rule.MarkAsRead = true;
                    mappedActions++;
                    break;
                case "Mark flagged":
                    rule.Flag = true;
                    mappedActions++;
                    break;
                case "Delete":
                    rule.Delete = true;
                    mappedActions++;
                    break;
                case "Forward":
                    rule.ForwardTo = value;
                    mappedActions++;
                    break;
                case "AddTag":
                    // Der Name des Schlagworts statt seines internen Schlüssels.
                    rule.AssignCategory = tags.TryGetValue(value, out var tag) ? tag.Name : value;
                    mappedActions++;
                    break;
                // Stop execution is mapped but doesn't count as an action, so a filter that only
                // stops still gets the error below.
                case "Stop execution":
                    rule.StopProcessing = true;
                    break;
                default:
                    // Alle übrigen Aktionen führt diese Anwendung nicht aus.
                    AddOmitted(actions[i], false);
                    break;
            }
        }
        // A rule without any executable action is still returned, with Error set.
        if (mappedActions == 0)
            source.Error = L.T("Keine Aktion, die IxneVio ausführen kann");
        return source;
    }

    /// <summary>
    /// Eine Thunderbird-Ordner-URI als Pfad <c>\\Adresse\Ordner\Unterordner</c>,
    /// mit der Absenderadresse des passenden Kontos.
    /// </summary>
    private static string FolderPath(string uri, List<Account> accounts)
    {
        // Non-absolute URIs yield an empty path, and so does a URI with no folder segments.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            return string.Empty;
        // Folder segments are percent-decoded. For example, a path of /INBOX/My%20Folder yields
        // INBOX and My Folder.
        var parts = parsed.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.UnescapeDataString).ToList();
        if (parts.Count == 0)
            return string.Empty;
        // Das Konto zur URI: zuerst mit passendem Benutzernamen, sonst nur
        // nach dem Host.
        var user = Uri.UnescapeDataString(parsed.UserInfo);
        // Accounts without an address are never matched. A host match with the same user name is
        // preferred, then any account on the same host.
        var owner = accounts.FirstOrDefault(a => a.Address.Length > 0 && string.Equals(a.Host, parsed.Host, StringComparison.OrdinalIgnoreCase)
            && (user.Length == 0 || string.Equals(a.UserName, user, StringComparison.OrdinalIgnoreCase)))
            ?? accounts.FirstOrDefault(a => a.Address.Length > 0 && string.Equals(a.Host, parsed.Host, StringComparison.OrdinalIgnoreCase));
        // Without a matching account, the URI's host stands in for the address.
        var address = owner?.Address ?? Uri.UnescapeDataString(parsed.Host);
        // For example, an owner address a@b with segments INBOX and Sub gives \\a@b\INBOX\Sub.
        return "\\\\" + address + "\\" + string.Join("\\", parts);
    }

    // ---- Adressbücher -------------------------------------------------------

    /// <summary>
    /// Die Adressbuch-Datenbanken des Profils, benannt nach ihrer Beschreibung
    /// in den Einstellungen; <c>abook.sqlite</c> ist das persönliche Adressbuch.
    /// </summary>
    private static void ReadAddressBooks(string profile, Prefs prefs, ForeignClientData data, CancellationToken ct)
    {
        // Maps an address book's file name to its display description, as configured in prefs.
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var key in prefs.Keys.Where(k => k.StartsWith("ldap_2.servers.", StringComparison.Ordinal)
            && k.EndsWith(".filename", StringComparison.Ordinal)).ToList())
        {
            // The id keeps the full prefix. For example, ldap_2.servers.pab.filename yields
            // ldap_2.servers.pab, whose .description is looked up next.
            var id = key[..^".filename".Length];
            names[prefs.GetString(key)] = prefs.GetString(id + ".description");
        }
        // Every abook*.sqlite in the profile is read, whether or not prefs mention it.
        foreach (var file in Directory.GetFiles(profile, "abook*.sqlite"))
        {
            ct.ThrowIfCancellationRequested();
            var book = Path.GetFileName(file);
            var bookName = names.GetValueOrDefault(book, string.Empty);
            // Without a description, abook.sqlite gets the localised personal-book name and any
            // other file its bare file name.
            if (bookName.Length == 0)
                bookName = book.Equals("abook.sqlite", StringComparison.OrdinalIgnoreCase) ? L.T("Persönliches Adressbuch") : Path.GetFileNameWithoutExtension(file);
            ReadAddressBook(file, bookName, data);
        }
    }

    /// <summary>
    /// Reads one address book: contacts from the properties table, then mailing lists from lists
    /// and list_cards. A file without a properties table yields nothing.
    /// </summary>
    private static void ReadAddressBook(string file, string book, ForeignClientData data)
    {
        using var connection = ForeignClientHelper.OpenReadOnly(file);
        if (!ForeignClientHelper.HasTable(connection, "properties"))
            return;
        // properties holds one row per card, property name and value. Rows are grouped into one
        // case-insensitive dictionary per card, and a repeated name keeps the last value read.
        var rows = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT card, name, value FROM properties";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var card = ForeignClientHelper.Text(reader, 0);
                if (!rows.TryGetValue(card, out var v))
                    rows[card] = v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                v[ForeignClientHelper.Text(reader, 1)] = ForeignClientHelper.Text(reader, 2);
            }
        }
        var byCard = new Dictionary<string, ContactItem>(StringComparer.Ordinal);
        foreach (var (card, props) in rows)
        {
            // A stored vCard takes precedence. If it is empty, or parses to no contact, the
            // contact is built from the individual properties.
            var contact = props.TryGetValue("_vCard", out var vcard) && vcard.Length > 0
                ? VCardConverter.ImportVCard(vcard).FirstOrDefault()
                : null;
            contact ??= FromProperties(props);
            // A contact that still has no display name takes the DisplayName property.
            if (contact.DisplayName.Length == 0)
                contact.DisplayName = props.GetValueOrDefault("DisplayName", string.Empty);
            byCard[card] = contact;
            data.Contacts.Add((contact, book));
        }
        if (!ForeignClientHelper.HasTable(connection, "lists"))
            return;
        // List ids and names are collected first, and each list's members are queried afterwards
        // with a separate command.
        var lists = new List<(string Uid, string Name)>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT uid, name FROM lists";
            using var reader = command.ExecuteReader();
            while (reader.Read())
                lists.Add((ForeignClientHelper.Text(reader, 0), ForeignClientHelper.Text(reader, 1)));
        }
        foreach (var (uid, name) in lists)
        {
            var group = new ContactItem { IsGroup = true, DisplayName = name, FileAs = name };
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT card FROM list_cards WHERE list = $l";
            command.Parameters.AddWithValue("$l", uid);
            using var reader = command.ExecuteReader();
            while (reader.Read())
                if (byCard.TryGetValue(ForeignClientHelper.Text(reader, 0), out var member) && member.PrimaryEmail.Length > 0)
                    group.Members.Add(new AddressInfo(member.FileAs, member.PrimaryEmail));
            data.Contacts.Add((group, book));
        }
    }

    /// <summary>
    /// Builds a contact from Thunderbird's flat card properties. Every value is trimmed, and a
    /// missing one becomes empty.
    /// </summary>
    private static ContactItem FromProperties(Dictionary<string, string> p)
    {
        string V(string key) => p.GetValueOrDefault(key, string.Empty).Trim();
        var result = new ContactItem
        {
            GivenName = V("FirstName"),
            Surname = V("LastName"),
            DisplayName = V("DisplayName"),
            Nickname = V("NickName"),
            Company = V("Company"),
            Department = V("Department"),
            JobTitle = V("JobTitle"),
            BusinessPhone = V("WorkPhone"),
            HomePhone = V("HomePhone"),
            MobilePhone = V("CellularNumber"),
            BusinessFax = V("FaxNumber"),
            WebPage = V("WebPage1"),
            Notes = V("Notes"),
            BusinessAddress = new PostalAddress
            {
                Street = string.Join(" ", new[] { V("WorkAddress"), V("WorkAddress2") }.Where(s => s.Length > 0)),
                PostalCode = V("WorkZipCode"),
                City = V("WorkCity"),
                State = V("WorkState"),
                Country = V("WorkCountry"),
            },
            HomeAddress = new PostalAddress
            {
                Street = string.Join(" ", new[] { V("HomeAddress"), V("HomeAddress2") }.Where(s => s.Length > 0)),
                PostalCode = V("HomeZipCode"),
                City = V("HomeCity"),
                State = V("HomeState"),
                Country = V("HomeCountry"),
            },
        };
        // Only non-empty primary and secondary addresses are added, in that order.
        result.Emails.AddRange(new[] { V("PrimaryEmail"), V("SecondEmail") }.Where(e => e.Length > 0));
        // A birthday is set only when year, month and day all parse and form a real date. For
        // example, year 0, a missing year or February 30 leaves it unset, which also avoids the
        // exception DateTime would throw.
        if (int.TryParse(V("BirthYear"), out var year) && int.TryParse(V("BirthMonth"), out var month) && int.TryParse(V("BirthDay"), out var day)
            && year > 0 && month is >= 1 and <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month))
            result.Birthday = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
        // Named as VCardConverter names an imported card.
        VCardConverter.Name(result);
        return result;
    }

    // ---- Kalender -----------------------------------------------------------

    private static void ReadCalendars(string profile, Prefs prefs, ForeignClientData data, CancellationToken ct)
    {
        // Only the profile's local calendar database is read. Without it, no events are imported.
        var file = Path.Combine(profile, "calendar-data", "local.sqlite");
        if (!File.Exists(file))
            return;
        var names = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var key in prefs.Keys.Where(k => k.StartsWith("calendar.registry.", StringComparison.Ordinal)
            && k.EndsWith(".type", StringComparison.Ordinal)).ToList())
        {
            // Only registry entries of type storage are collected, since those are the calendars
            // kept in local.sqlite.
            if (prefs.GetString(key) != "storage")
                continue;
            // For example, calendar.registry.abc.type yields the id abc.
            var id = key["calendar.registry.".Length..^".type".Length];
            names[id] = prefs.GetString("calendar.registry." + id + ".name");
        }
        using var connection = ForeignClientHelper.OpenReadOnly(file);
        if (!ForeignClientHelper.HasTable(connection, "cal_events"))
            return;

        // Die Eigenschaften je Termin und Vorkommnis; recurrence_id 0 steht
        // für den Termin selbst.
        var props = new Dictionary<(string Uid, long Recur), List<(string Name, string Value)>>();
        // Properties are keyed by event id and recurrence id. The SQL maps a NULL recurrence_id to
        // 0, which stands for the master event.
        if (ForeignClientHelper.HasTable(connection, "cal_properties"))
        {
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT item_id, key, value, COALESCE(recurrence_id, 0) FROM cal_properties";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var key = (ForeignClientHelper.Text(reader, 0), ForeignClientHelper.Long(reader, 3));
                if (!props.TryGetValue(key, out var list))
                    props[key] = list = [];
                list.Add((ForeignClientHelper.Text(reader, 1), ForeignClientHelper.Text(reader, 2)));
            }
        }
        // Die Serienregeln je Termin als iCalendar-Zeilen.
        var recurrences = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        // Recurrence rules are read only when the table and its icalString column both exist.
        // Otherwise every event is imported without a rule.
        if (ForeignClientHelper.HasTable(connection, "cal_recurrence")
            && ForeignClientHelper.Columns(connection, "cal_recurrence").Contains("icalString"))
        {
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT item_id, icalString FROM cal_recurrence";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var item = ForeignClientHelper.Text(reader, 0);
                if (!recurrences.TryGetValue(item, out var list))
                    recurrences[item] = list = [];
                list.Add(ForeignClientHelper.Text(reader, 1).Trim());
            }
        }

        var events = new List<(string Book, string Ics)>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT cal_id, id, title, flags, event_start, event_start_tz, "
                + "event_end, event_end_tz, COALESCE(recurrence_id, 0), COALESCE(recurrence_id_tz, ''), "
                + "COALESCE(ical_status, '') FROM cal_events";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                ct.ThrowIfCancellationRequested();
                var calendarId = ForeignClientHelper.Text(reader, 0);
                // Once any storage calendar is registered, events of other calendar ids are
                // skipped. If none is registered, every event is kept and placed under the default
                // calendar name.
                if (names.Count > 0 && !names.ContainsKey(calendarId))
                    continue;
                var uid = ForeignClientHelper.Text(reader, 1);
                var flags = ForeignClientHelper.Long(reader, 3);
                // Flag bit 8 marks an all-day event. For the RECURRENCE-ID below, bit 512 takes
                // that role.
                var allDay = (flags & 8) != 0;
                // A non-zero value marks this row as a single moved or changed occurrence of a
                // series.
                var recur = ForeignClientHelper.Long(reader, 8);

                // Ein VEVENT aus den Spalten zusammensetzen.
                var ics = new StringBuilder();
                // The VEVENT lines are joined with CRLF, as iCalendar requires.
                ics.Append("BEGIN:VEVENT\r\n");
                ics.Append("UID:").Append(ForeignClientHelper.IcsEscape(uid)).Append("\r\n");
                ics.Append("SUMMARY:").Append(ForeignClientHelper.IcsEscape(ForeignClientHelper.Text(reader, 2))).Append("\r\n");
                // Times are microseconds since 1970, and PrTime turns them into ticks by
                // multiplying by 10. For example, 1000000 gives 10000000 ticks, one second after
                // the epoch. A time-zone column equal to floating is passed on as floating.
                ics.Append(ForeignClientHelper.IcsTime("DTSTART", PrTime(ForeignClientHelper.Long(reader, 4)),
                    allDay, ForeignClientHelper.Text(reader, 5) == "floating")).Append("\r\n");
                ics.Append(ForeignClientHelper.IcsTime("DTEND", PrTime(ForeignClientHelper.Long(reader, 6)),
                    allDay, ForeignClientHelper.Text(reader, 7) == "floating")).Append("\r\n");
                // Ein verschobenes Vorkommnis trägt seinen ursprünglichen Beginn.
                if (recur != 0)
                    ics.Append(ForeignClientHelper.IcsTime("RECURRENCE-ID", PrTime(recur),
                        (flags & 512) != 0, ForeignClientHelper.Text(reader, 9) == "floating")).Append("\r\n");
                // The status is written unescaped. Cancelled events are filtered out after
                // parsing.
                if (ForeignClientHelper.Text(reader, 10).Length > 0)
                    ics.Append("STATUS:").Append(ForeignClientHelper.Text(reader, 10)).Append("\r\n");
                // Ausgewählte Eigenschaften; die Serienregeln nur am Termin
                // selbst, nicht an einem Vorkommnis.
                foreach (var (Name, Value) in props.GetValueOrDefault((uid, recur)) ?? [])
                    if (Name is "LOCATION" or "DESCRIPTION" or "CATEGORIES" or "TRANSP" or "URL")
                        ics.Append(Name).Append(':').Append(Name == "CATEGORIES" ? Value : ForeignClientHelper.IcsEscape(Value)).Append("\r\n");
                // Rule lines are written only for the master event. Their line endings are
                // normalised so that mixed endings become CRLF without doubling. For example,
                // a\r\nb\nc becomes a\r\nb\r\nc.
                if (recur == 0)
                    foreach (var text in recurrences.GetValueOrDefault(uid) ?? [])
                        if (text.Length > 0)
                            ics.Append(text.Replace("\r\n", "\n").Replace("\n", "\r\n")).Append("\r\n");
                ics.Append("END:VEVENT\r\n");
                // An event of an unregistered calendar id, possible only when no storage calendar
                // is registered, falls back to the localised default calendar name.
                events.Add((names.GetValueOrDefault(calendarId, L.T("Kalender")), ics.ToString()));
            }
        }
        // Einmalige Termine, die mehr als ein Jahr vorbei sind, bleiben weg.
        var now = DateTime.UtcNow.Date;
        // The cutoff is one year before today's UTC date.
        var windowStart = now.AddYears(-1);
        // Events are parsed per calendar, so each calendar's VEVENTs go to the parser together.
        foreach (var bookEvents in events.GroupBy(e => e.Book))
        {
            var objects = new List<string>();
            foreach (var parsed in ForeignClientHelper.ParseEvents(bookEvents.Select(e => e.Ics), objects))
            {
                var result = parsed.Event;
                // Events the parser marks as cancelled are dropped.
                if (parsed.Cancelled)
                    continue;
                // Only non-recurring events that ended before the cutoff are dropped. Series are
                // kept whatever their dates.
                if (result.Recurrence is null && result.EndUtc < windowStart)
                    continue;
                // Prefixing the UID keeps it apart from UIDs that come from other sources.
                result.ICalUid = "thunderbird:" + result.ICalUid;
                data.Events.Add((result, bookEvents.Key, null));
            }
        }
    }

    /// <summary>Ein Termin-Zeitstempel zählt Mikrosekunden seit 1970.</summary>
    private static DateTime PrTime(long microseconds) => DateTime.UnixEpoch.AddTicks(microseconds * 10);
}
