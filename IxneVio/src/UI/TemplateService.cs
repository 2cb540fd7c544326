using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Zuständig für den Abruf der E-Mail-Vorlagen aus dem konfigurierten Speicherort
/// (MongoDB oder Datei). Ist bewusst außerhalb der WinForms-Klassen angesiedelt,
/// damit der Dialog nur die Anzeigelogik behält.
/// </summary>
public sealed class TemplateService
{
    private readonly ProfileSession _session;
    private Task<IMailTemplateStore>? _store;
    private Task<TemplateSnapshot>? _loading;
    private DateTime _loadedUtc;

    // Innerhalb dieser Dauer bleiben die zuletzt geladenen Vorlagen stehen;
    // ein gezielter Neuabruf geschieht über Invalidate bzw. Reconfigure.
    private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(10);

    public TemplateService(ProfileSession session)
    {
        _session        = session;
    }

    public bool IsConfigured => _session.Profile.TemplateStorage != TemplateStorageKind.None;

    public string Description => _session.Profile.TemplateStorageDescription;

    public static IMailTemplateStore? CreateStore(MailProfile profile) => profile.CreateTemplateStore();

    public Task<IMailTemplateStore?> GetStoreAsync()
    {
        MailProfile profile = _session.Profile;
        // The profile is read when the store task is first created. Later profile changes only
        // take effect after Reconfigure clears _store.
        return _store ??= Task.Run<IMailTemplateStore?>(() => CreateStore(profile));
    }

    /// <summary>
    /// Bestätigte Vorlagen und Layouts. Ein Fehler wird nicht geworfen, sondern im Ergebnis geführt.
    /// Das Ergebnis wird zwischengespeichert; ein gescheiterter Abruf aber nicht, damit der nächste
    /// Aufruf es erneut versucht.
    /// </summary>
    public Task<TemplateSnapshot> LoadAsync()
    {
        // Scheitert der Abruf, wird der Store verworfen, damit der nächste Aufruf neu verbindet –
        // die Zwischenspeicherung darf keine abgerissene Verbindung festschreiben.
        if (_loading is null || (_loading.IsCompleted && DateTime.UtcNow - _loadedUtc > CacheDuration))
        {
            // A new load starts only when none exists or the finished one is older than
            // CacheDuration. A load still running is shared by all callers. Because failures set
            // _loadedUtc to MinValue, the next call after a failure always reloads.
            _loading = LoadCoreAsync();
        }
        return _loading;
    }

    public TemplateSnapshot? Current
    {
        get
        {
            var task = _loading;
            // This is null while a load is pending. LoadCoreAsync turns exceptions into a result,
            // so a finished load normally yields a snapshot.
            return task is not null && task.IsCompletedSuccessfully ? task.Result : null;
        }
    }

    public void Invalidate()
    {
        // Dropping the task forces LoadAsync to start a new load, even while an older one is still
        // running.
        _loading = null;
        _ = LoadAsync();
    }

    /// <summary>Verwirft den Speicher und den zwischengespeicherten Stand, z. B. nach Änderung des Pfads. Der Abruf beginnt sofort im Hintergrund.</summary>
    public void Reconfigure()
    {
        _store = null;
        Invalidate();
    }

    private async Task<TemplateSnapshot> LoadCoreAsync()
    {
        try
        {
            var store = await GetStoreAsync();
            if (store is null)
            {
                // With no usable store, the shared Empty snapshot carries no error. _loadedUtc is
                // left unchanged, so a later call can retry once CacheDuration has passed.
                return TemplateSnapshot.Empty;
            }
            // Die Speicherzugriffe können blockieren – sie gehören auf einen Pool-Thread,
            // nicht in den WinForms-Kontext.
            var snapshot = await Task.Run(async () =>
            {
                var templates = await store.GetTemplatesAsync().ConfigureAwait(false);
                var layouts   = await store.GetLayoutsAsync().ConfigureAwait(false);
                return new TemplateSnapshot(templates, layouts, null);
            });
            // The timestamp is set only after both lists have loaded, so the ten minutes count
            // from the finished fetch.
            _loadedUtc = DateTime.UtcNow;
            return snapshot;
        }
        catch (Exception ex)
        {
            Log.Error("Vorlagen laden", ex);
            // MinValue makes the elapsed time exceed CacheDuration, so the next LoadAsync starts a
            // fresh attempt instead of returning this error result.
            _loadedUtc = DateTime.MinValue;
            // Clearing the cached store task makes GetStoreAsync create a new store, and with it a
            // new connection, on the next load.
            _store = null; // der nächste Aufruf verbindet neu
            // GetBaseException reports the innermost cause rather than a wrapper's message.
            return new TemplateSnapshot(new List<MailTemplate>(), new List<MailLayout>(), ex.GetBaseException().Message);
        }
    }
}

/// <summary>
/// Ergebnis eines Vorlagen-Abrufs. <see cref="Error"/> ist belegt, wenn der Abruf scheiterte.
/// </summary>
public sealed record TemplateSnapshot(
    List<MailTemplate> Templates,
    List<MailLayout> Layouts,
    string? Error)
{
    /// <summary>Vorlagen, die manuell versendet werden dürfen.</summary>
    public IEnumerable<MailTemplate> ForCompose() => Templates
        .Where(t => t.ManualSending && t.IsVisibleFor(Environment.UserName, Environment.UserDomainName))
        .OrderBy(t => string.IsNullOrWhiteSpace(t.Description) ? t.Id : t.Description, StringComparer.CurrentCultureIgnoreCase);

    public MailTemplate? FindTemplate(string? id) => Templates.FirstOrDefault(t => t.Id == id);

    /// <summary>
    /// A blank id returns null without searching the layouts.
    /// </summary>
    public MailLayout? FindLayout(string? id) => string.IsNullOrWhiteSpace(id) ? null : Layouts.FirstOrDefault(l => l.Id == id);

    public static TemplateSnapshot Empty { get; } = new(new List<MailTemplate>(), new List<MailLayout>(), null);
}
