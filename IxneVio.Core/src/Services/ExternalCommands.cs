/*
 * Commands are stored as one list under a single profile setting, and Validate checks a command's
 * name, target, placeholder names and, for addresses, an http or https scheme. ApproveAsync writes
 * the current Fingerprint into the stored list, while Export and Import clear approvals so each
 * device approves again. ForItemsAsync offers the enabled commands whose scope fits every selected
 * mail. PrepareAsync then fills the placeholders for one mail, writing temporary files only when
 * they are referenced, and Launch starts the result through the shell.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using MimeKit;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Externe Befehle: Programme oder Adressen, die auf eine Mail angewendet werden. Gespeichert als
/// Einstellung des Profils; Platzhalter wie <c>{{Betreff}}</c> werden je Mail eingesetzt. Ein Befehl
/// läuft erst, wenn der Benutzer genau diese Fassung (<see cref="ExternalCommand.Fingerprint"/>)
/// freigegeben hat.
/// </summary>
public static class ExternalCommands
{
    private const string SettingKey = "externalcommands";
    /// <summary>
    /// Matches a name of word characters between double braces, with optional spaces inside, so "{{
    /// Betreff }}" gives group 1 = "Betreff".
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(@"\{\{\s*(\w+)\s*\}\}");
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    /// <summary>Die Platzhalter mit ihrer Beschreibung.</summary>
    public static List<(string Placeholder, string Description)> Placeholders() =>
    [
        ("{{Datei}}", L.T("Die Mail als .eml-Datei")),
        ("{{Anlage}}", L.T("Die erste Anlage als Datei")),
        ("{{Betreff}}", L.T("Betreff")),
        ("{{Von}}", L.T("Absenderadresse")),
        ("{{An}}", L.T("Empfängeradressen")),
        ("{{Datum}}", L.T("Datum (JJJJ-MM-TT)")),
        ("{{MessageId}}", L.T("Message-ID")),
    ];

    /// <summary>
    /// These names must match the keys that PrepareAsync fills; Validate rejects any other name,
    /// compared case-insensitively.
    /// </summary>
    private static readonly string[] Names = ["Datei", "Anlage", "Betreff", "Von", "An", "Datum", "MessageId"];

    /// <summary>Die Texte der Anwendungsbereiche, in der Reihenfolge von <see cref="ExternalCommandScope"/>.</summary>
    public static string[] ScopeTexts() =>
        [L.T("Empfangene und gesendete Mails"), L.T("Nur empfangene Mails"), L.T("Nur gesendete Mails")];

    /// <summary>
    /// Any scope other than Received or Sent falls to "Alle".
    /// </summary>
    public static string ScopeShortText(ExternalCommandScope scope) => scope switch
    {
        ExternalCommandScope.Received => L.T("Empfangen"),
        ExternalCommandScope.Sent => L.T("Gesendet"),
        _ => L.T("Alle"),
    };

    /// <summary>Ziel samt Argumenten, wie es ausgeführt wird.</summary>
    public static string Describe(ExternalCommand command)
        => command.Kind == ExternalCommandKind.Url || command.Arguments.Length == 0
            ? command.Target
            : command.Target + " " + command.Arguments;

    /// <summary>
    /// The default arm covers the all-mails scope, which applies to sent and received mails alike.
    /// </summary>
    public static bool AppliesTo(ExternalCommand command, bool isSent) => command.Scope switch
    {
        ExternalCommandScope.Received => !isSent,
        ExternalCommandScope.Sent => isSent,
        _ => true,
    };

    /// <summary>Gesendet ist eine Mail im Gesendet-Ordner oder von einer eigenen Adresse.</summary>
    public static bool IsSent(MailItem item, FolderItem? folder, IReadOnlySet<string> ownAddresses)
        => folder?.Special == SpecialFolder.Sent || ownAddresses.Contains(item.FromAddress.Trim().ToLowerInvariant());

    public static string ManyQuestion(ExternalCommand command, int count)
        => L.T("Den Befehl „{0}“ auf {1} Mails einzeln anwenden?", command.Name, count);

    /// <summary>
    /// Argument {1} is a line break, used twice so the executed command line stands as its own
    /// paragraph.
    /// </summary>
    public static string ApprovalQuestion(ExternalCommand command)
        => L.T("Der externe Befehl „{0}“ führt aus:{1}{1}{2}{1}{1}Nur zulassen, wenn Sie dem Befehl vertrauen. Zulassen?",
            command.Name, Environment.NewLine, Describe(command));

    /// <summary>Fehlertext zur Eingabe oder null, wenn der Befehl gültig ist.</summary>
    public static string? Validate(ExternalCommand command)
    {
        // Trimming makes a whitespace-only name count as empty.
        if (command.Name.Trim().Length == 0)
            return L.T("Bitte einen Namen eingeben.");
        if (command.Target.Trim().Length == 0)
            return command.Kind == ExternalCommandKind.Url ? L.T("Bitte eine Adresse eingeben.") : L.T("Bitte ein Programm eingeben.");
        // Target and arguments are scanned together and only the first unknown name is reported,
        // so "{{betreff}}" passes but "{{Foo}}" yields "Foo".
        var unknown = PlaceholderPattern.Matches(command.Target + " " + command.Arguments)
            .Select(m => m.Groups[1].Value).FirstOrDefault(n => !Names.Contains(n, StringComparer.OrdinalIgnoreCase));
        if (unknown is not null)
            return L.T("Unbekannter Platzhalter {{{{{0}}}}}.", unknown);
        if (command.Kind == ExternalCommandKind.Url)
        {
            // Each placeholder becomes "x" so a template with placeholders can still be parsed as
            // an absolute URI.
            var probe = PlaceholderPattern.Replace(command.Target.Trim(), "x");
            // Schemes other than http and https, such as file or mailto, are rejected here.
            if (!Uri.TryCreate(probe, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return L.T("Die Adresse muss mit http:// oder https:// beginnen.");
        }
        return null;
    }

    /// <summary>Eine Befehlszeile in Programm und Argumente: Anführungszeichen umschließen ein Programm mit Leerzeichen.</summary>
    public static (string Target, string Arguments) SplitCommandLine(string commandLine)
    {
        var text = commandLine.Trim();
        // A quoted program path may contain spaces: "\"C:\\My Tools\\x.exe\" -a" splits into
        // "C:\\My Tools\\x.exe" and "-a".
        if (text.StartsWith('"'))
        {
            var end = text.IndexOf('"', 1);
            // Without a closing quote, IndexOf returns -1 and the text falls through to the space
            // split, so the leading quote stays in the target.
            if (end > 0)
                return (text[1..end], text[(end + 1)..].Trim());
        }
        var space = text.IndexOf(' ');
        // Text without a space is all target with empty arguments; otherwise "tool.exe -v file"
        // gives "tool.exe" and "-v file".
        return space < 0 ? (text, string.Empty) : (text[..space], text[(space + 1)..].Trim());
    }

    // ---- Speichern ---------------------------------------------------------------

    public static Task<List<ExternalCommand>> LoadAsync(IMailStore store)
        => store.GetSettingAsync<List<ExternalCommand>>(SettingKey);

    public static Task SaveAsync(IMailStore store, IReadOnlyList<ExternalCommand> commands)
        => store.SetSettingAsync(SettingKey, commands.ToList());

    /// <summary>Die Freigabe der aktuellen Fassung speichern.</summary>
    public static async Task ApproveAsync(IMailStore store, ExternalCommand command)
    {
        // Setting it on the passed object too makes the caller's instance report IsApproved
        // immediately.
        command.ApprovedFingerprint = command.Fingerprint;
        var commands = await LoadAsync(store).ConfigureAwait(false);
        // A stored entry with the same Id receives only the fingerprint and keeps its other stored
        // fields; a command not yet stored is appended as a clone.
        var index = commands.FindIndex(c => c.Id == command.Id);
        if (index >= 0)
            commands[index].ApprovedFingerprint = command.ApprovedFingerprint;
        else
            commands.Add(command.Clone());
        await SaveAsync(store, commands).ConfigureAwait(false);
    }

    /// <summary>Als JSON zur Weitergabe, ohne Freigaben: auf dem anderen Gerät wird neu freigegeben.</summary>
    public static string Export(IEnumerable<ExternalCommand> commands)
        => JsonSerializer.Serialize(commands.Select(c =>
        {
            // Clone round-trips through JSON, so clearing the approval leaves the caller's objects
            // unchanged.
            var copy = c.Clone();
            copy.ApprovedFingerprint = string.Empty;
            return copy;
        }).ToList(), Json);

    /// <summary>Liest exportierte Befehle; ungültiger Inhalt wirft <see cref="InvalidDataException"/>.</summary>
    public static List<ExternalCommand> Import(string json)
    {
        try
        {
            // A JSON null literal yields an empty list; malformed JSON raises JsonException, which
            // is rethrown below as InvalidDataException.
            var commands = JsonSerializer.Deserialize<List<ExternalCommand>>(json) ?? [];
            foreach (var command in commands)
                command.ApprovedFingerprint = string.Empty;
            // Entries with an empty name or target are dropped; whitespace-only values are kept
            // because nothing is trimmed here.
            return commands.Where(c => c.Name.Length > 0 && c.Target.Length > 0).ToList();
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException(L.T("Die Datei enthält keine externen Befehle."), ex);
        }
    }

    /// <summary>Übernimmt die Befehle in die Liste; gleiche Kennung ersetzt. Liefert die Zahl der übernommenen.</summary>
    public static int Merge(List<ExternalCommand> existing, IEnumerable<ExternalCommand> added)
    {
        var count = 0;
        foreach (var command in added)
        {
            // A matching Id replaces the whole entry at its position; replacements and additions
            // both count, so three imports with one known Id return 3 while the list grows by 2.
            var index = existing.FindIndex(c => c.Id == command.Id);
            if (index >= 0)
                existing[index] = command;
            else
                existing.Add(command);
            count++;
        }
        return count;
    }

    /// <summary>Die aktiven Befehle, die auf alle Mails anwendbar sind.</summary>
    public static async Task<IReadOnlyList<ExternalCommand>> ForItemsAsync(ProfileSession session, IReadOnlyList<MailItem> items)
    {
        // Disabled commands are filtered before anything else, and an empty selection offers
        // nothing.
        var commands = (await LoadAsync(session.Store).ConfigureAwait(false)).Where(c => c.Enabled).ToList();
        if (commands.Count == 0 || items.Count == 0)
            return [];
        // Own addresses are trimmed and lowercased to match the comparison in IsSent.
        var own = ComposeLogic.OwnAddresses(await session.Accounts.GetAllAsync().ConfigureAwait(false))
            .Select(a => a.Trim().ToLowerInvariant()).ToHashSet();
        var sent = new List<bool>();
        // Folders are loaded one item at a time; a missing folder leaves only the own-address
        // test.
        foreach (var item in items)
            sent.Add(IsSent(item, await session.Store.GetAsync<FolderItem>(Collections.Folders, item.FolderId).ConfigureAwait(false), own));
        // A command survives only if it fits every item, so a mix of sent and received mails keeps
        // only the all-mails commands.
        return commands.Where(c => sent.All(s => AppliesTo(c, s))).ToList();
    }

    // ---- Ausführen ---------------------------------------------------------------

    /// <summary>
    /// Setzt die Platzhalter für eine Mail ein. Die Mail oder ihre erste Anlage wird nur dann in eine
    /// temporäre Datei geschrieben, wenn der Befehl sie verlangt.
    /// </summary>
    public static async Task<PreparedCommand> PrepareAsync(ProfileSession session, ExternalCommand command, MailItem item,
        Func<Task<MimeMessage?>>? loadMessage = null)
    {
        var isUrl = command.Kind == ExternalCommandKind.Url;
        // Target and arguments are joined only to test which file placeholders occur.
        var text = command.Target + "\n" + command.Arguments;
        MimeMessage? message = null;
        // The message is loaded at most once and cached in message, so using both Datei and Anlage
        // needs a single load; a null result throws.
        async Task<MimeMessage> MessageAsync()
            => message ??= (loadMessage != null ? await loadMessage().ConfigureAwait(false) : await session.Mail.LoadMessageAsync(item).ConfigureAwait(false))
                           ?? throw new InvalidOperationException(L.T("Die Nachricht ist nicht verfügbar."));
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Betreff"] = item.Subject,
            ["Von"] = item.FromAddress,
            ["An"] = string.Join(";", item.To.Select(a => a.Address)),
            ["Datum"] = item.ReceivedUtc.ToLocalTime().ToString("yyyy-MM-dd"),
            ["MessageId"] = item.MessageId,
        };
        // Each call gets its own folder under the temp path, created only when a file is actually
        // written.
        var folder = Path.Combine(Path.GetTempPath(), "IxneVio", "Befehle", StoreItem.NewId());
        // This test is a case-insensitive literal search for the placeholder text.
        if (text.Contains("{{Datei}}", StringComparison.OrdinalIgnoreCase))
        {
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, FileNames.Sanitize(item.Subject.Length > 0 ? item.Subject : "Mail") + ".eml");
            await (await MessageAsync().ConfigureAwait(false)).WriteToAsync(file).ConfigureAwait(false);
            values["Datei"] = file;
        }
        if (text.Contains("{{Anlage}}", StringComparison.OrdinalIgnoreCase))
        {
            // The first MimePart among the attachments is used; a mail without one throws.
            var attachment = (await MessageAsync().ConfigureAwait(false)).Attachments.OfType<MimePart>().FirstOrDefault()
                             ?? throw new InvalidOperationException(L.T("Die Nachricht hat keine Anlage."));
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, FileNames.Sanitize(attachment.FileName ?? "Anlage"));
            await using (var stream = File.Create(file))
                await attachment.Content.DecodeToAsync(stream).ConfigureAwait(false);
            values["Anlage"] = file;
        }
        // Values are percent-escaped for addresses, and program values containing a space are
        // quoted, so subject "Hallo Welt" becomes "Hallo%20Welt" or "\"Hallo Welt\""; unknown
        // names stay as written.
        string Fill(string template) => PlaceholderPattern.Replace(template, m =>
            values.TryGetValue(m.Groups[1].Value, out var value)
                ? isUrl ? Uri.EscapeDataString(value) : value.Contains(' ') ? "\"" + value + "\"" : value
                : m.Value);
        // Arguments are dropped for addresses because only Target is opened.
        return new PreparedCommand
        {
            Command = command,
            Subject = item.Subject,
            Target = Fill(command.Target),
            Arguments = isUrl ? string.Empty : Fill(command.Arguments),
        };
    }

    /// <summary>Startet den vorbereiteten Befehl: das Programm oder die Adresse im Browser.</summary>
    public static void Launch(PreparedCommand prepared)
    {
        // Environment variables such as %TEMP% in the target are expanded, and shell execution
        // opens an address in the default browser or a file with its associated program.
        var info = new ProcessStartInfo(Environment.ExpandEnvironmentVariables(prepared.Target)) { UseShellExecute = true };
        if (!prepared.IsUrl && prepared.Arguments.Length > 0)
            info.Arguments = prepared.Arguments;
        // The process handle is released at once; the command is not awaited.
        Process.Start(info)?.Dispose();
    }
}
