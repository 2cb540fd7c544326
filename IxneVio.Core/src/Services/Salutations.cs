using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Zuletzt geprüft-Zeitpunkt und geladene Version der Anreden-Daten (profilunabhängig).</summary>
public sealed class SalutationState
{
    public DateTime LastCheckUtc { get; set; }
    public string DownloadedVersion { get; set; } = string.Empty;
}

/// <summary>Ein Anredevorschlag mit Erklärung — für Anzeige, Selbsttest und API.</summary>
public sealed class SalutationSuggestion
{
    public string Address { get; init; } = string.Empty;
    /// <summary>Die fertige Anrede (nicht übersetzt — sie ist Text in der Sprache der Korrespondenz).</summary>
    public string Text { get; set; } = string.Empty;
    public AddressForm Form { get; set; }
    /// <summary>Die daraus ermittelte Person.</summary>
    public SalutationPerson Person { get; init; } = new();
    /// <summary>Herleitung, bereits übersetzt für die Anzeigesprache.</summary>
    public string Reason { get; set; } = string.Empty;
    /// <summary>Sprache der Anrede und Grußformel — die Korrespondenzsprache, nicht die der Oberfläche.</summary>
    public string Language { get; init; } = SalutationData.CurrentLanguage;
    /// <summary>Gespeicherte Festlegung, falls vorhanden.</summary>
    public SalutationItem? Saved { get; init; }
}

/// <summary>
/// Vorschläge für Anreden (Design.md §3.20). Ausgewertet werden gespeicherte Festlegungen,
/// Kontakte und der Mailverlauf mit der Adresse; die Anrede selbst baut <see cref="Salutations"/>.
/// </summary>
public sealed class SalutationService
{
    /// <summary>Höchstzahl der Mails je Richtung, die für den Verlauf herangezogen werden.</summary>
    private const int HistoryMails = 25;

    private readonly ProfileSession _session;
    private SalutationData? _data;
    private SalutationData? _base;

    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromMinutes(1)
    };

    public SalutationService(ProfileSession session)
    {
        _session = session;
    }

    private IMailStore Store => _session.Store;

    /// <summary>Die gespeicherte Anrede für die Adresse oder null.</summary>
    public Task<SalutationItem?> GetAsync(string address)
        => string.IsNullOrWhiteSpace(address)
            ? Task.FromResult<SalutationItem?>(null)
            : Store.GetAsync<SalutationItem>(Collections.Salutations, SalutationItem.IdFor(address));

    /// <summary>
    /// Speichert die Anrede einer Adresse (Design.md §3.20.7). Die Adresse ist der Schlüssel.
    /// </summary>
    public Task SaveAsync(string address, string text, AddressForm form, SalutationPerson? person = null)
        => Store.UpsertAsync(Collections.Salutations, new SalutationItem
        {
            Id = SalutationItem.IdFor(address),
            Address = address.Trim(),
            Text = text.Trim(),
            Form = form,
            Person = person,
            ModifiedUtc = DateTime.UtcNow
        });

    /// <summary>
    /// Merkt das Geschlecht eines Vornamens in den eigenen Anrededaten (Kürzel <c>U/M/F/D</c>).
    /// </summary>
    public async Task SetNameGenderAsync(string givenName, NameGender gender)
    {
        string name = givenName.Trim();
        // A blank given name is ignored rather than stored as an empty key.
        if (name.Length == 0)
            return;
        var own = await GetOwnDataAsync().ConfigureAwait(false);
        // Genders outside Male, Female and Diverse, including Unknown, are stored as "U".
        own.Names[name] = gender switch
        {
            NameGender.Male => "M",
            NameGender.Female => "F",
            NameGender.Diverse => "D",
            _ => "U"
        };
        await SaveOwnDataAsync(own).ConfigureAwait(false);
    }

    /// <summary>
    /// Merkt sich einen Titel in den eigenen Anrededaten (Anreden.md §4). Ein vorhandener Eintrag
    /// mit demselben Schlüssel wird ersetzt; ein vorher in dieser Sprache gestrichener Titel wird
    /// wieder aufgenommen.
    /// </summary>
    public async Task SetTitleAsync(TitleEntry entry)
    {
        if (string.IsNullOrWhiteSpace(entry.Title))
            return;
        var own = await GetOwnDataAsync().ConfigureAwait(false);
        // The title key decides what counts as a duplicate, so the old entry with the same key is
        // removed before the copy is added.
        own.Titles.RemoveAll(t => SalutationData.TitleKey(t) == SalutationData.TitleKey(entry));
        own.Titles.Add(SalutationData.Copy(entry));
        // Re-adding a title removes its deletion marker for that language; otherwise the merge
        // would keep suppressing it.
        own.RemovedTitles.RemoveAll(t => t == SalutationData.RemovedEntry(entry.Lang, entry.Title));
        await SaveOwnDataAsync(own).ConfigureAwait(false);
    }

    /// <summary>Löscht die gespeicherte Anrede einer Adresse.</summary>
    public Task DeleteAsync(string address)
        => Store.DeleteAsync<SalutationItem>(Collections.Salutations, SalutationItem.IdFor(address));

    /// <summary>Alle gespeicherten Anreden.</summary>
    public Task<List<SalutationItem>> GetAllAsync()
        => Store.QueryAsync<SalutationItem>(Collections.Salutations, StoreQuery.All());

    /// <summary>Alle gespeicherten Anreden löschen; die lokalen Anrededaten bleiben erhalten.</summary>
    public Task<long> DeleteAllAsync()
        => Store.DeleteManyAsync<SalutationItem>(Collections.Salutations, StoreQuery.All());

    /// <summary>
    /// Anredevorschlag für eine Adresse. Gespeicherte Festlegung (Design.md §3.20.7) gewinnt, solange
    /// keine Anredeform vorgegeben ist; sonst wird der Verlauf mit der Adresse (Gesendetes aus allen
    /// Gesendeten-Ordnern und Mails von der Adresse) ausgewertet.
    /// </summary>
    public async Task<SalutationSuggestion> SuggestAsync(string address, string displayName, AddressForm? form = null, bool ignoreSaved = false)
    {
        address = address.Trim();
        // Outside the store key the address is used trimmed but keeps its case; comparisons below
        // ignore case, and FromAddress queries use lowercase.
        SalutationItem? saved = ignoreSaved ? null : await GetAsync(address).ConfigureAwait(false);
        // A saved salutation wins only when no form is requested. A requested form always rebuilds
        // from history, but Saved is still returned for display.
        if (saved is not null && form is null)
        {
            return new SalutationSuggestion
            {
                Address = address,
                Text = saved.Text,
                Form = saved.Form,
                Reason = L.T("Gespeicherte Anrede."),
                Saved = saved
            };
        }
        var data = await GetDataAsync().ConfigureAwait(false);
        var mails = await LoadHistoryAsync(address).ConfigureAwait(false);
        var history = Salutations.Analyze(mails, data);
        var person = await PersonAsync(address, displayName, history, data).ConfigureAwait(false);
        var result = form ?? history.Form;
        string reason = history.Reason;
        // A form that was given explicitly is never overridden; the guess applies only when the
        // history left it Unknown. For example, with surname "Huber" known the guess is Sie, with
        // only "Anna" known it is Du, and with neither it is Sie.
        if (form is null && result == AddressForm.Unknown)
        {
            // Nachname bekannt: Sie; nur Vorname bekannt: Du; sonst Sie
            result = person.Surname.Length > 0 ? AddressForm.Sie : person.GivenName.Length > 0 ? AddressForm.Du : AddressForm.Sie;
            reason += " " + (result == AddressForm.Du
                ? L.T("Angenommen: per Du (nur Vorname bekannt).")
                : L.T("Angenommen: per Sie."));
        }
        // If no language is detected, the suggestion falls back to SalutationData.CurrentLanguage,
        // and Build receives null for the language.
        var language = L.Find(Salutations.DetectLanguage(mails));
        if (language is not null)
            reason += " " + L.T("Sprache des Verlaufs: {0}.", language.NativeName);
        return new SalutationSuggestion
        {
            Address = address,
            Form = result,
            Person = person,
            Reason = reason.Trim(),
            Language = language?.Code ?? SalutationData.CurrentLanguage,
            Text = Salutations.Build(result, person, data, language?.Code),
            Saved = saved
        };
    }

    /// <summary>
    /// Ermittelt die Person: zuerst aus dem Anzeigenamen, dann aus einem Kontakt mit der Adresse
    /// oder, ohne Kontakt und Namen, aus dem Absendernamen der jüngsten Mails. Die zuletzt eigene
    /// Anrede im Verlauf (Design.md §3.20.3) überschreibt Name, Geschlecht und Titel.
    /// </summary>
    private async Task<SalutationPerson> PersonAsync(string address, string displayName, HistoryResult history, SalutationData data)
    {
        var person = Salutations.FromDisplayName(displayName, data);
        // Kontakt an der Adresse — seine Aufteilung in Vor- und Nachname gewinnt
        var contact = (await _session.Items.SearchContactsAsync(address, 20).ConfigureAwait(false))
            .FirstOrDefault(c => !c.IsGroup && c.Emails.Any(e => e.Trim().Equals(address, StringComparison.OrdinalIgnoreCase)));
        if (contact is not null)
        {
            // Contact names replace those from the display name only if the contact has at least
            // one of them, so an empty contact does not erase a parsed name.
            if (contact.GivenName.Length > 0 || contact.Surname.Length > 0)
            {
                person.GivenName = contact.GivenName;
                person.Surname = contact.Surname;
            }
            if (contact.Title.Length > 0)
                person.Title = contact.Title;
        }
        else if (person.GivenName.Length == 0 && person.Surname.Length == 0)
        {
            // Absender ohne Adressbuch-Eintrag: Name aus den jüngsten Mails der Adresse
            string? eingang = (await Store.QueryAsync<MailItem>(Collections.Messages,
                StoreQuery.By("FromAddress", address.ToLowerInvariant()).OrderByDesc("ReceivedUtc").Limit(5)).ConfigureAwait(false))
                .Select(m => m.FromName)
                .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n) && !n.Contains('@'));
            if (eingang is not null)
                person = Salutations.FromDisplayName(eingang, data);
        }
        // The last greeting the user wrote takes priority over every other source. With Du it sets
        // the given name and changes the gender only when the gender is known; otherwise it sets
        // the surname and always overwrites the gender, even with Unknown.
        if (history.LastOwnGreeting is { } g && g.Name is { Length: > 0 })
        {
            if (g.Form == AddressForm.Du)
            {
                person.GivenName = g.Name;
                if (g.Gender != NameGender.Unknown)
                    person.Gender = g.Gender;
            }
            else
            {
                person.Surname = g.Name;
                person.Gender = g.Gender;
                if (g.Title.Length > 0)
                    person.Title = g.Title;
            }
        }
        return person;
    }

    /// <summary>
    /// Alle Mails, die für die Anredeanalyse gebraucht werden: Gesendetes allein an die Adresse aus
    /// allen Gesendeten-Ordnern (aus den letzten 75 Treffern höchstens 25) und Mails von der Adresse
    /// (höchstens 25).
    /// </summary>
    private async Task<List<HistoryMail>> LoadHistoryAsync(string address)
    {
        var result = new List<HistoryMail>();
        var folders = await Store.QueryAsync<FolderItem>(Collections.Folders,
            StoreQuery.By("Special", SpecialFolder.Sent)).ConfigureAwait(false);
        var sentFolders = folders.Select(f => f.Id).ToList();
        if (sentFolders.Count > 0)
        {
            var sent = await Store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.All()
                .WhereIn("FolderId", sentFolders)
                .Search(address)
                .OrderByDesc("ReceivedUtc").Limit(75)).ConfigureAwait(false);
            // Only mails sent to this address alone are kept, because a greeting in a mail to
            // several people may be meant for someone else. The 75 search hits are filtered down
            // to at most 25.
            result.AddRange(sent.Where(m => m.To.Count == 1 && m.To[0].Address.Trim().Equals(address, StringComparison.OrdinalIgnoreCase))
                .Take(HistoryMails).Select(m => new HistoryMail(true, m.SentUtc, m.BodyText.Length > 0 ? m.BodyText : m.Preview)));
        }
        // Bei Mails von der Adresse an mehrere Empfänger zählen nur die ersten Zeilen — Zitate
        // würden der Sprach- und der Anredezählung falsche Wörter zuordnen (Design.md §3.20.5)
        var mails = await Store.QueryAsync<MailItem>(Collections.Messages, StoreQuery.By("FromAddress", address.ToLowerInvariant())
            .OrderByDesc("ReceivedUtc").Limit(HistoryMails)).ConfigureAwait(false);
        // Mails that lie in a Sent folder are skipped here because they already count as own mails
        // above.
        result.AddRange(mails.Where(m => !sentFolders.Contains(m.FolderId))
            .Select(m => new HistoryMail(false, m.ReceivedUtc,
                // nur an mich allein: die eine Anrede steht dem Gespräch voran, der Rest ist Zitat
                m.To.Count + m.Cc.Count <= 1 ? (m.BodyText.Length > 0 ? m.BodyText : m.Preview) : FirstLines(m.BodyText.Length > 0 ? m.BodyText : m.Preview))));
        return result;
    }

    /// <summary>Das, was das Gegenüber an den Anfang seiner Mail setzt: die ersten Zeilen.</summary>
    private static string FirstLines(string text)
        => string.Join('\n', text.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0).Take(3));

    /// <summary>Zuletzt geprüft-Zeitpunkt und geladene Version (<c>salutation.state</c>) — profilunabhängig.</summary>
    public Task<SalutationState> GetStateAsync()
        => Store.GetSettingAsync<SalutationState>("salutation.state");

    public Task SaveStateAsync(SalutationState state)
        => Store.SetSettingAsync("salutation.state", state);

    /// <summary>
    /// Die eigenen Anredeeinträge (<c>salutation.own</c>). Nach dem Einspielen auf dem Lizenzserver
    /// werden sie geleert, weil sie dann schon Teil der eingespielten Datei sind.
    /// </summary>
    public Task<SalutationData> GetOwnDataAsync()
        => Store.GetSettingAsync<SalutationData>("salutation.own");

    public async Task SaveOwnDataAsync(SalutationData own)
    {
        await Store.SetSettingAsync("salutation.own", own).ConfigureAwait(false);
        // Only the merged cache is dropped. The base data do not change when own entries change,
        // so _base is kept.
        _data = null;
    }

    /// <summary>
    /// Officielle Anrededaten: die geladenen, wenn sie neuer sind als die eingebetteten, sonst die
    /// eingebetteten. Die persönlichen Einträge liegen getrennt und kommen erst per Merge dazu.
    /// </summary>
    public async Task<SalutationData> GetBaseDataAsync()
    {
        if (_base is not null)
            return _base;
        var result = SalutationData.Builtin;
        var state = await GetStateAsync().ConfigureAwait(false);
        // The stored blob is read only if the recorded version is newer than the embedded one. If
        // reading it fails, the embedded data stay in use and the error is only logged, so a
        // damaged blob never stops suggestions.
        if (SalutationData.IsNewer(state.DownloadedVersion, result.Version))
        {
            var bytes = await Store.GetBlobAsync("salutation.data").ConfigureAwait(false);
            if (bytes is not null)
            {
                try
                {
                    result = SalutationData.Read(bytes);
                }
                catch (Exception e)
                {
                    Log.Error("Geladene Anredendaten lesen", e);
                }
            }
        }
        // The result is cached until Invalidate, including the embedded fallback chosen after a
        // read error.
        return _base = result;
    }

    /// <summary>
    /// Arbeitsdaten: die officiellen mit den eigenen eingemischt.
    /// </summary>
    public async Task<SalutationData> GetDataAsync()
    {
        if (_data is not null)
            return _data;
        // Own entries are merged over the base data on each rebuild; SaveOwnDataAsync and
        // Invalidate clear _data so the next call merges again.
        return _data = SalutationData.Merge(await GetBaseDataAsync().ConfigureAwait(false),
            await GetOwnDataAsync().ConfigureAwait(false));
    }

    /// <summary>Nach einer neuen Datei muss die Anrede frisch aufgebaut werden.</summary>
    public void Invalidate()
    {
        _data = null;
        _base = null;
    }

    /// <summary>URL der officiellen Daten am Lizenzserver.</summary>
    public string? DownloadUrl
        => string.IsNullOrWhiteSpace(_session.LicenseApiUrl)
            ? null
            : _session.LicenseApiUrl.TrimEnd('/') + "/data/ixnevio/anreden";

    public static readonly TimeSpan CheckInterval = TimeSpan.FromDays(1);

    /// <summary>
    /// Anrededaten vom Lizenzserver holen (Design.md §3.20.6). Ohne <paramref name="force"/>
    /// höchstens einmal am Tag. Gibt die neu geladene Version zurück oder null, wenn es nichts
    /// Neues gab oder kein Server eingestellt ist.
    /// </summary>
    public async Task<string?> UpdateFromServerAsync(bool force, CancellationToken ct = default)
    {
        var url = DownloadUrl;
        if (url is null)
            return null;
        var state = await GetStateAsync().ConfigureAwait(false);
        // Without force, a check made less than a day ago (CheckInterval) returns null without
        // contacting the server. A LastCheckUtc still at its default value always passes this
        // test.
        if (!force && DateTime.UtcNow - state.LastCheckUtc < CheckInterval)
            return null;
        var current = await GetBaseDataAsync().ConfigureAwait(false);
        string? updated = null;
        // The current base version is sent along so the server can answer without a new file. The
        // version is escaped because it becomes part of the query string.
        using (var response = await Http.GetAsync(url + "?version=" + Uri.EscapeDataString(current.Version), ct).ConfigureAwait(false))
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var bytes = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                var data = SalutationData.Read(bytes);
                // Only a strictly newer version replaces the stored blob; an OK response with the
                // same or an older version still counts as a check and moves LastCheckUtc forward.
                if (SalutationData.IsNewer(data.Version, current.Version))
                {
                    // The raw bytes are stored, not a reserialised copy, so GetBaseDataAsync later
                    // reads exactly what the server sent. Invalidate drops both caches so the next
                    // GetDataAsync merges the new base with the own entries.
                    await Store.PutBlobAsync("salutation.data", bytes).ConfigureAwait(false);
                    state.DownloadedVersion = data.Version;
                    updated = data.Version;
                    Invalidate();
                }
            }
            else if (response.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.NotFound)
            {
                // noch nichts eingespielt — die eingebettete Fassung genügt
            }
            else
            {
                // For any status other than 200, 204 or 404 this throws, so LastCheckUtc stays
                // unchanged and the next call without force tries again at once.
                response.EnsureSuccessStatusCode();
            }
        }
        // State is read again here because the blob write above, or any other writer during the
        // download, may have changed it; only the check time and the new version are laid over the
        // fresh copy.
        state = await GetStateAsync().ConfigureAwait(false);
        state.LastCheckUtc = DateTime.UtcNow;
        if (updated is not null)
            state.DownloadedVersion = updated;
        await SaveStateAsync(state).ConfigureAwait(false);
        return updated;
    }

    /// <summary>URL zum Einspielen auf dem Lizenzserver.</summary>
    private string? UploadUrl
        => string.IsNullOrWhiteSpace(_session.LicenseApiUrl)
            ? null
            : _session.LicenseApiUrl.TrimEnd('/') + "/api/ixnevio/data/anreden";

    /// <summary>Darf dieses Profil einspielen? Prüft der Lizenzserver; ohne Server kein Hochladen.</summary>
    public async Task<bool> CanUploadAsync(Action<HttpRequestMessage> authorize, CancellationToken ct = default)
    {
        var url = UploadUrl;
        if (url is null)
            return false;
        using var request = new HttpRequestMessage(HttpMethod.Get, url + "/permission");
        authorize(request);
        using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        // A server fault (5xx) is raised as an error so it is not mistaken for a refusal. Every
        // other non-success status simply means no permission.
        if ((int)response.StatusCode >= 500)
            throw new HttpRequestException(L.T("Lizenzserver nicht erreichbar ({0})", (int)response.StatusCode), null, response.StatusCode);
        if (!response.IsSuccessStatusCode)
            return false;
        using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        // Only a JSON true counts. A missing property, or a string such as "true", gives false.
        return doc.RootElement.TryGetProperty("canUpload", out var can) && can.ValueKind == JsonValueKind.True;
    }

    /// <summary>
    /// Eigene Anreden einspielen (Design.md §3.20.6): der aktuelle Stand mit den persönlichen
    /// Einträgen wird hochgeladen, nummeriert als neue Version. Die eingespielten Einträge stehen
    /// danach in der Datei, deshalb werden die persönlichen Einträge geleert. Die Berechtigung
    /// prüft der Server.
    /// </summary>
    public async Task<string> UploadAsync(Action<HttpRequestMessage> authorize, CancellationToken ct = default)
    {
        var url = UploadUrl ?? throw new InvalidOperationException(L.T("Es ist kein Lizenzserver eingestellt."));
        // The merge is built fresh rather than taken from _data, and given a new version number
        // before serialisation, so the bytes sent and the bytes stored below carry the same
        // version.
        var merged = SalutationData.Merge(await GetBaseDataAsync().ConfigureAwait(false),
            await GetOwnDataAsync().ConfigureAwait(false));
        merged.Version = SalutationData.NewVersion();
        var bytes = merged.ToBytes();
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new ByteArrayContent(bytes)
        };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/gzip");
        authorize(request);
        using (var response = await Http.SendAsync(request, ct).ConfigureAwait(false))
        {
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    if (doc.RootElement.TryGetProperty("error", out var err))
                        body = err.GetString() ?? body;
                }
                catch (JsonException) { }
                // 401 and 403 get a hint about the admin role. The server's "error" text, or the
                // raw body if it is not JSON, is appended in both cases.
                throw new InvalidOperationException(response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
                    ? L.T("Hochladen dürfen nur Benutzer, die am Lizenzserver als Admin eingetragen sind. ") + body
                    : L.T("Der Server hat das Hochladen abgelehnt ({0}): {1}", (int)response.StatusCode, body));
            }
        }
        // die eingespielte Datei ist selbst der Stand — damit ist die geladene Version die eingespielte
        await Store.PutBlobAsync("salutation.data", bytes).ConfigureAwait(false);
        var state = await GetStateAsync().ConfigureAwait(false);
        state.DownloadedVersion = merged.Version;
        await SaveStateAsync(state).ConfigureAwait(false);
        // Own entries are cleared only after a successful upload, because they are now part of the
        // stored file. If the upload fails, the exception above leaves them untouched.
        await SaveOwnDataAsync(new SalutationData()).ConfigureAwait(false);
        Invalidate();
        return merged.Version;
    }
}

/// <summary>Ein Absender, wie ihn das Verfassen wählt (Design.md §3.19.3 — Auflösung der Absenderadressen).</summary>
public sealed record SenderChoice(string FromAddress, string Key, SenderChoiceSource Source)
{
    /// <summary>Festgelegt ist alles außer dem bloßen Merken — nach einer Empfängeränderung gewinnt die
    /// Berechnung, das Merken bleibt im Hintergrund.</summary>
    public bool IsFixed => Source != SenderChoiceSource.Learned;
}
