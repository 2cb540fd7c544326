using System.Collections.Concurrent;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Regeln „Namen zu Telefonnummern“: die Einträge der Quellen als <see cref="PhoneDirectory"/>
/// und die Suche im Nachrichtentext. Die Namensvarianten (Umlaute, Titel, Namensteile) baut das
/// <see cref="PhoneDirectory"/> selbst; hier geht es um Regel, Quellen und Cache.
/// </summary>
public static class PhoneLookup
{
    /// <summary>Wie lange eine Quelle in Ruhe lesend aktuell bleibt.</summary>
    public static TimeSpan CacheDuration { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>Eine fehlerhafte Ladung wird nicht lange festgehalten (z.B. gesperrte Datei).</summary>
    private static readonly TimeSpan ErrorCacheDuration = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Die Verzeichnisse pro Regel — über alle Profile geteilt. Der Ladevorgang läuft als Task im
    /// Eintrag.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CacheEntry> Cache = new();

    /// <summary>Stand der Regel, Ladezeitpunkt, laufende oder fertige Ladung und das vorherige Verzeichnis.</summary>
    private sealed record CacheEntry(DateTime ModifiedUtc, DateTime CreatedUtc, Task<PhoneDirectory> Directory, PhoneDirectory? Previous);

    /// <summary>Aktive Rufnummern-Regeln des Profils — mit gesetzter Datenquelle.</summary>
    public static async Task<List<MailRule>> RulesAsync(ProfileSession session, string accountId)
        => (await session.Store.QueryAsync<MailRule>(Collections.Rules,
                StoreQuery.All().OrderByAsc("SortOrder")).ConfigureAwait(false))
            .Where(r => r.Kind == RuleKind.PhoneLookup && r.Enabled && r.PhoneLookup != null
                && (r.AccountId.Length == 0 || r.AccountId == accountId)).ToList();

    /// <summary>
    /// Zur Nachricht passende Einträge aus den Regeln des Profils — von jeder Quelle, deren Regel
    /// die Nachricht trifft, dedupliziert nach Nummer. Ohne Rufnummer kein Nachschlagen: das spart
    /// jeden Quell-Zugriff für den weitaus größten Teil der Nachrichten.
    /// </summary>
    /// <param name="bodyText">Der Nachrichtentext, der ohnehin schon verfügbar ist.</param>
    /// <param name="ct">Bricht das Warten auf ein noch ladendes Verzeichnis ab.</param>
    public static async Task<List<PhoneHit>> FindAsync(ProfileSession session, MailItem item, string bodyText, CancellationToken ct = default)
    {
        var hits = new List<PhoneHit>();
        var haystack = item.Subject + "\n" + bodyText;
        // A message with no candidate number never loads a rule or touches a source, so the regex
        // pre-check must stay ahead of the rules query.
        if (PhoneNumbers.Find(haystack).Count == 0) return hits;
        foreach (var rule in await RulesAsync(session, item.AccountId).ConfigureAwait(false))
        {
            if (!RuleEngine.ConditionsMatch(rule, item, bodyText)) continue;
            // WaitAsync only abandons the wait; the shared load keeps running for other callers
            // because it was started without a token.
            var directory = await GetAsync(session, rule).WaitAsync(ct).ConfigureAwait(false);

            // Stoßen mehrere Quellen auf dieselbe Nummer, gewinnt die erste.
            foreach (var hit in directory.Search(haystack))
                if (hits.All(h => h.Number != hit.Number)) hits.Add(hit);
        }
        return hits;
    }

    /// <summary>
    /// Vorschau einer Regel mit frisch geladenen Quellen: die Nachrichten, die die Regel trifft,
    /// mit Treffer.
    /// </summary>
    /// <param name="ct">Bricht das Laden der Quellen und die Suche in den Nachrichten ab.</param>
    public static async Task<(PhoneDirectory Directory, List<(MailItem Item, List<PhoneHit> Hits)> Matches)>
        RunNowAsync(ProfileSession session, MailRule rule, IReadOnlyList<MailItem> items, CancellationToken ct = default)
    {
        var matches = new List<(MailItem, List<PhoneHit>)>();
        var directory = await BuildAsync(session, rule, ct).ConfigureAwait(false);
        foreach (var item in items)
        {
            // Zwischen zwei Nachrichten prüfen, ob der Lauf abgebrochen wurde.
            ct.ThrowIfCancellationRequested();
            if (rule.AccountId.Length > 0 && item.AccountId != rule.AccountId) continue;
            // Ohne Nachrichtentext gilt die Vorschau der Nachricht.
            var body = item.BodyText.Length > 0 ? item.BodyText : item.Preview;
            if (!RuleEngine.ConditionsMatch(rule, item, body)) continue;

            var hits = directory.Search(item.Subject + "\n" + body);
            if (hits.Count > 0) matches.Add((item, hits));
        }
        return (directory, matches);
    }

    /// <summary>
    /// Das Verzeichnis der Regel aus dem Cache. Ist es veraltet, wird es neu geladen; bis dahin
    /// gilt der vorherige Stand.
    /// </summary>
    public static Task<PhoneDirectory> GetAsync(ProfileSession session, MailRule rule)
    {
        var now = DateTime.UtcNow;
        PhoneDirectory? previous = null;
        // An edited rule (different ModifiedUtc) never reuses the entry, not even as the previous
        // directory.
        if (Cache.TryGetValue(rule.Id, out var entry) && entry.ModifiedUtc == rule.ModifiedUtc)
        {
            // An entry still loading counts as fresh, so concurrent callers share one load instead
            // of starting another.
            if (IsFresh(entry, now))
                // Auf eine noch laufende Ladung wird nicht gewartet, wenn es einen älteren Stand gibt:
                // der reicht für die laufende Runde.
                return !entry.Directory.IsCompleted && entry.Previous != null
                    ? Task.FromResult(entry.Previous) : entry.Directory;
            // A stale entry hands on its last good directory, or the one it inherited, so a failed
            // reload never leaves callers without data.
            previous = entry.Directory.IsCompletedSuccessfully ? entry.Directory.Result : entry.Previous;
        }
        // The load gets CancellationToken.None because the task is cached and shared across
        // profiles; one caller cancelling must not poison it.
        var created = new CacheEntry(rule.ModifiedUtc, now, BuildAsync(session, rule, CancellationToken.None), previous);
        Cache[rule.Id] = created;

        // Nur ohne vorherigen Stand wird auf die neue Ladung gewartet.
        return previous != null ? Task.FromResult(previous) : created.Directory;
    }

    private static bool IsFresh(CacheEntry entry, DateTime now)
    {
        // Checked first because Result below must only be read on a finished task.
        if (!entry.Directory.IsCompleted) return true;
        if (!entry.Directory.IsCompletedSuccessfully) return false;    // Absturz: beim nächsten Mal neu

        var directory = entry.Directory.Result;
        // With the defaults, a directory with errors is reloaded after one minute, a clean one
        // after fifteen.
        if (now - entry.CreatedUtc > (directory.HasErrors ? ErrorCacheDuration : CacheDuration)) return false;

        // Eine seit dem Laden geänderte Quelldatei macht den Stand ungültig.
        foreach (var (path, modified) in directory.Files)
            if (FileTime(path) != modified) return false;
        return true;
    }

    /// <summary>Zeitpunkt der letzten Datei-Änderung, MinValue bei nicht prüfbarer Quelle.</summary>
    private static DateTime FileTime(string path)
    {
        try
        {
            // A missing file yields MinValue; if it later appears, its timestamp differs and the
            // cached directory goes stale.
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }
        catch (Exception)
        {
            // Netzlaufwerk nicht da, Name ungültig — dieselbe Lage wie eine fehlende Datei.
            return DateTime.MinValue;
        }
    }

    /// <summary>Verwirft sämtliche zwischengespeicherten Verzeichnisse.</summary>
    public static void Invalidate() => Cache.Clear();

    /// <summary>
    /// Lädt alle aktiven Quellen der Regel in ein neues Verzeichnis. Fehler einer Quelle werden im
    /// Bericht des Verzeichnisses vermerkt, die übrigen Quellen werden trotzdem gelesen.
    /// </summary>
    public static async Task<PhoneDirectory> BuildAsync(ProfileSession session, MailRule rule, CancellationToken ct)
    {
        var settings = rule.PhoneLookup ?? new PhoneLookupSettings();
        var directory = new PhoneDirectory(settings);
        var areaCodes = PhoneAreaCodes.Parse(settings.AreaCodes);
        foreach (var source in settings.Sources.Where(s => s.Enabled))
        {
            ct.ThrowIfCancellationRequested();
            string name = SourceName(source);

            // Dateiquellen: der Zeitstempel beim Laden entscheidet später, ob der Stand noch gilt.
            if (source.Kind == PhoneSourceKind.Csv || source.Kind == PhoneSourceKind.Excel)
            {
                // The timestamp is taken before reading, so a write during the read still differs
                // later and triggers a reload.
                if (source.Path.Length > 0)
                    directory.Files[source.Path] = FileTime(source.Path);
            }
            try
            {
                // Task.Run keeps reading and parsing off the caller's thread; ct covers both the
                // start and the reader.
                var data = await Task.Run(() => PhoneSourceReaders.ReadAsync(session, source, ct), ct).ConfigureAwait(false);
                var dialing = PhoneDialing.From(settings, source);
                int numbers = 0;
                int fromArea = 0;
                foreach (var record in data.Records)
                {
                    // Area codes derived from postcode or place apply per record; the count below
                    // only tracks records whose dialing changed.
                    var recordDialing = areaCodes.Apply(dialing, record, directory.Dialing.CountryCode);
                    if (recordDialing != dialing) fromArea++;
                    numbers += directory.Add(record, name, recordDialing);
                }
                directory.Report.Add(L.T("{0}: {1} Einträge, {2} Nummern", name, data.Records.Count, numbers)
                    + (source.AreaFields.Trim().Length > 0
                        ? L.T(", Ortsvorwahl aus PLZ/Ort bei {0} Einträgen", fromArea)
                        : string.Empty));
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                // HasErrors shortens the cache lifetime so a locked or broken source is retried
                // soon.
                directory.HasErrors = true;
                directory.Report.Add(name + ": " + ex.Message);
                Log.Error($"Telefonnummern-Quelle „{name}“ der Regel „{rule.Name}“ lesen", ex);
            }
        }
        return directory;
    }

    /// <summary>Der Name der Quelle, ohne eigenen Namen die Bezeichnung ihrer Art.</summary>
    public static string SourceName(PhoneSource source)
        => source.Name.Length > 0 ? source.Name : PhoneSourceReaders.KindName(source.Kind);

    /// <summary>
    /// Sucht für jede Nachricht die Treffer und hinterlegt sie. Konten ohne Rufnummern-Regel werden
    /// übersprungen; der Nachrichtentext kommt bevorzugt aus dem vollständigen MIME.
    /// </summary>
    public static async Task FindAndStoreAsync(ProfileSession session, IReadOnlyList<MailItem> items, CancellationToken ct = default)
    {
        var hasRules = new Dictionary<string, bool>();
        foreach (var item in items)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                // Rules are looked up once per account within one run, not once per message.
                if (!hasRules.TryGetValue(item.AccountId, out bool any))
                    hasRules[item.AccountId] = any = (await RulesAsync(session, item.AccountId).ConfigureAwait(false)).Count > 0;
                if (!any) continue;

                var mime = await session.Mail.GetMimeAsync(item, ct).ConfigureAwait(false);
                string body;
                if (mime != null)
                {
                    var message = MessageMapper.Parse(mime);
                    // Falls back to the HTML body converted to text when the message has no
                    // plain-text part.
                    body = message.TextBody ?? HtmlUtil.ToText(message.HtmlBody);
                }
                else body = item.BodyText.Length > 0 ? item.BodyText : item.Preview;
                var hits = await FindAsync(session, item, body, ct).ConfigureAwait(false);
                await StoreAsync(session, item.Id, hits).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { return; }
            catch (Exception ex)
            {
                Log.Error($"Namen zu Telefonnummern für „{item.Subject}“ suchen", ex);
            }
        }
    }

    /// <summary>
    /// Hinterlegt die Treffer an der Nachricht — nur wenn sie sich von dem unterscheiden, was
    /// bereits dort steht; sonst schriebe jeder Lauf sämtliche Nachrichten neu.
    /// </summary>
    public static async Task StoreAsync(ProfileSession session, string itemId, List<PhoneHit> hits)
    {
        var current = await session.Store.GetAsync<MailItem>(Collections.Messages, itemId).ConfigureAwait(false);
        // A message deleted in the meantime is skipped; identical hits avoid a write.
        if (current == null || SameHits(current.PhoneHits, hits)) return;
        current.PhoneHits = hits;
        await session.Store.UpsertAsync(Collections.Messages, current).ConfigureAwait(false);
    }

    /// <summary>Haben zwei aufeinanderfolgende Läufe dieselben Treffer gefunden? (Nummer, Name, Quelle.)</summary>
    public static bool SameHits(IReadOnlyList<PhoneHit>? a, IReadOnlyList<PhoneHit> b)
        => a != null && b != null && a.SequenceEqual(b);
}
