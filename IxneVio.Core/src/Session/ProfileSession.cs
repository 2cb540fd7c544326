using System.Security.Cryptography;
using System.Text;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Profiles;

namespace WelnoTix.MailClient.IxneVio.Session;

/// <summary>Eine geöffnete Instanz eines Profils - jedes Fenster hat eine eigene Instanz auf denselben Datenspeicher.
/// Eine davon führt als Sync-Besitzer die Synchronisation; die übrigen reichen Aufträge über den Speicher ein
/// und erhalten Änderungen über das Änderungsprotokoll.</summary>
public sealed class ProfileSession : IAsyncDisposable
{
    private readonly EventWaitHandle _workSignal;
    private readonly EventWaitHandle _leaseSignal;

    /// <summary>Kennung in <see cref="PendingOperation.Data" /> für eine Synchronisierung nach Wiederaufnahme</summary>
    internal const string SyncResumeData = "resume";

    /// <summary>Öffnet den Speicher des Profils und startet die Session</summary>
    public static async Task<ProfileSession> OpenAsync(MailProfile profile, AppSettings settings, CancellationToken cancellationToken = default)
    {
        var store = profile.CreateStore();
        try
        {
            await store.InitializeAsync(cancellationToken).ConfigureAwait(false);
            // The session constructor starts no loop; the coordinator only runs after its own
            // Start is called.
            var session = new ProfileSession(profile, store, settings);
            await session.Accounts.PrepareAsync().ConfigureAwait(false);
            session.ApplyServerOptions(await AppOptions.LoadAsync(store).ConfigureAwait(false));
            await session.Changes.StartAsync().ConfigureAwait(false);
            return session;
        }
        catch { store.Dispose(); throw; }
    }

    private ProfileSession(MailProfile profile, IMailStore store, AppSettings settings)
    {
        Profile = profile;
        Store = store;
        Settings = settings;
        LicenseApiUrl = settings.LicenseApiUrl.Trim().TrimEnd('/');
        BookingServerUrl = settings.BookingServerUrl.Trim().TrimEnd('/');
        InstanceId = $"{Environment.MachineName}/{Environment.ProcessId}/{Guid.NewGuid():N}";
        // Signalnamen nur aus dem Hash des Speicherschlüssels bilden
        var scope = Hash(store.StoreKey);
        // Named, system-wide events exist only on Windows; elsewhere these events are unnamed and
        // just wake threads in this process.
        _workSignal = Signal("Local\\IxneVio.Work." + scope);
        _leaseSignal = Signal("Local\\IxneVio.Lease." + scope);
        Changes = new ChangeMonitor(store);
        Coordinator = new InstanceCoordinator(this);
        Mail = new MailService(this);
        Items = new ItemService(this);
        Accounts = new AccountService(this);
        Salutations = new SalutationService(this);
        AttachmentFolders = new AttachmentFolderService(this);
        SenderChoices = new SenderChoiceService(store);
        ServerRules = new ServerRuleService(this);
    }

    public MailProfile Profile { get; }
    public IMailStore Store { get; }
    public AppSettings Settings { get; }

    /// <summary>Server-Adressen (Lizenz, Buchung), ohne abschließenden Schrägstrich</summary>
    public string LicenseApiUrl { get; private set; } = string.Empty;
    public string BookingServerUrl { get; private set; } = string.Empty;

    /// <summary>Im Profil gespeicherte Server-Optionen übernehmen; leere Werte fallen auf die Einstellungen zurück</summary>
    public void ApplyServerOptions(AppOptions options)
    {
        // A profile value that is blank or only whitespace falls back to the app settings; either
        // way the result is trimmed and has its trailing slashes removed.
        LicenseApiUrl = (options.LicenseServerUrl.Trim().Length > 0 ? options.LicenseServerUrl : Settings.LicenseApiUrl).Trim().TrimEnd('/');
        BookingServerUrl = (options.BookingServerUrl.Trim().Length > 0 ? options.BookingServerUrl : Settings.BookingServerUrl).Trim().TrimEnd('/');
    }
    /// <summary>Identifikation der Session innerhalb des Datenspeichers (Leasehalter)</summary>
    public string InstanceId { get; }
    public ChangeMonitor Changes { get; }
    public InstanceCoordinator Coordinator { get; }

    public MailService Mail { get; }
    public ItemService Items { get; }
    public AccountService Accounts { get; }
    public SalutationService Salutations { get; }
    public AttachmentFolderService AttachmentFolders { get; }
    public SenderChoiceService SenderChoices { get; }
    public ServerRuleService ServerRules { get; }

    /// <summary>Signal für neue Aufträge im Profil (unter Windows benannt und damit prozessübergreifend)</summary>
    internal WaitHandle WorkSignal => _workSignal;
    internal EventWaitHandle LeaseSignal => _leaseSignal;

    /// <summary>Signalisiert, dass im Profil ein neuer Auftrag angelegt wurde</summary>
    public void SignalWork()
    {
        try { _workSignal.Set(); } catch (ObjectDisposedException) { }
    }

    /// <summary>Auftrag zuerst speichern, danach signalisieren</summary>
    public async Task EnqueueAsync(PendingOperation operation)
    {
        // Stored before signalling, so the woken owner is sure to find the operation.
        await Store.UpsertAsync(Collections.Pending, operation).ConfigureAwait(false);
        SignalWork();
    }

    /// <summary>Einen Serverauftrag an den Sync-Besitzer senden und bis zu drei Minuten auf das Ergebnis warten.
    /// Bei Abbruch oder Zeitüberschreitung wird der Auftrag zurückgenommen.</summary>
    public async Task<ServerRequestResult> RunServerRequestAsync(PendingOperation op, CancellationToken ct)
    {
        var key = ServerRequestResult.Key(op.Id);
        await EnqueueAsync(op).ConfigureAwait(false);
        var until = DateTime.UtcNow.AddMinutes(3);
        try
        {
            while (DateTime.UtcNow < until)
            {
                await Task.Delay(300, ct).ConfigureAwait(false);
                // The result appears under a settings key per operation; it is polled every 300
                // ms, read, and deleted so it cannot be read twice.
                if (await Store.GetAsync<SettingItem>(Collections.Settings, key).ConfigureAwait(false) != null)
                {
                    var result = await Store.GetSettingAsync<ServerRequestResult>(key).ConfigureAwait(false);
                    await Store.DeleteAsync<SettingItem>(Collections.Settings, key).ConfigureAwait(false);
                    return result;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Withdraw the pending operation when cancelled so the owner does not run it later for
            // nobody.
            await Store.DeleteAsync<PendingOperation>(Collections.Pending, op.Id).ConfigureAwait(false);
            throw;
        }
        // Also withdrawn on timeout; an owner that is already working on it may still write a
        // result that is never read.
        await Store.DeleteAsync<PendingOperation>(Collections.Pending, op.Id).ConfigureAwait(false);
        throw new TimeoutException(L.T("Der Server hat nicht rechtzeitig geantwortet. Besteht eine Verbindung?"));
    }

    /// <summary>Sofortige Synchronisierung anfordern. **null** = alle Konten</summary>
    public Task RequestSyncAsync(string? accountId = null) =>
        EnqueueAsync(new PendingOperation
        { Kind = PendingOperationKind.SyncNow, AccountId = accountId ?? string.Empty, Priority = 5 });

    /// <summary>Synchronisierung aller Konten nach Wiederaufnahme anfordern (gekennzeichnet mit <see cref="SyncResumeData" />)</summary>
    public Task RequestResumeSyncAsync() =>
        EnqueueAsync(new PendingOperation
        { Kind = PendingOperationKind.SyncNow, AccountId = string.Empty, Priority = 5, Data = SyncResumeData });

    private static EventWaitHandle Signal(string name) =>
        OperatingSystem.IsWindows()
            ? new EventWaitHandle(false, EventResetMode.AutoReset, name)
            : new EventWaitHandle(false, EventResetMode.AutoReset);

    private static string Hash(string value)
        => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(value)), 0, 10);

    public async ValueTask DisposeAsync()
    {
        // Coordinator goes first so the owning engine stops and the lease is released before the
        // store is disposed.
        await Coordinator.DisposeAsync().ConfigureAwait(false);
        await Changes.DisposeAsync().ConfigureAwait(false);
        Store.Dispose();
        _workSignal.Dispose();
        _leaseSignal.Dispose();
    }
}
