using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Contract each account type implements; SyncEngine workers drive it, and the members with bodies
/// give inert defaults so a connector only overrides what it supports.
/// </summary>
public interface IAccountConnector : IAsyncDisposable {
  Task SyncAsync(SyncContext ctx, CancellationToken ct);
  Task ExecuteAsync(PendingOperation op, SyncContext ctx, CancellationToken ct);
  Task<byte[]> FetchMimeAsync(MailItem item, SyncContext ctx, CancellationToken ct);
  Task<string> AppendAsync(FolderItem folder, byte[] mime, bool seen, SyncContext ctx, CancellationToken ct);
  /// <summary>
  /// Waits for a server-side change notification on this account; cancellation through ct ends the
  /// wait.
  /// </summary>
  Task WaitForPushAsync(SyncContext ctx, CancellationToken ct);
  /// <summary>Schnelles Update ohne vollständige Synchronisierung. Standard: nichts.</summary>
  Task QuickSyncAsync(SyncContext ctx, CancellationToken ct) => Task.CompletedTask;
  /// <summary>Ob dieses Konto Termine und Aufgaben synchronisiert.</summary>
  bool SyncsPim => false;
  /// <summary>Gleicht Termine und Aufgaben des Kontos ab.</summary>
  Task SyncPimAsync(SyncContext ctx, CancellationToken ct) => Task.CompletedTask;
  /// <summary>Lädt ältere als die bereits geladenen Nachrichten.</summary>
  Task<(List<MailItem> New, bool HasMore)> FetchOlderAsync(FolderItem folder, int max, SyncContext ctx, CancellationToken ct)
    => Task.FromResult((new List<MailItem>(), false));
  /// <summary>
  /// The default finds nothing, so an account without server search yields an empty list rather
  /// than an error.
  /// </summary>
  Task<List<MailItem>> SearchAsync(string text, IReadOnlyList<FolderItem> folders, int max, SyncContext ctx, CancellationToken ct)
    => Task.FromResult(new List<MailItem>());
  /// <summary>
  /// Unlike the other defaults this one throws, so callers must expect NotSupportedException from
  /// accounts without server rules.
  /// </summary>
  Task<string> ServerRulesAsync(ServerRulesRequest request, SyncContext ctx, CancellationToken ct)
    => throw new NotSupportedException(L.T("Dieses Konto unterstützt keine Serverregeln."));
  /// <summary>Termine der angegebenen Kalender in einem Zeitfenster.</summary>
  Task<List<string>> FetchEventsAsync(IReadOnlyList<FolderItem> calendars, DateTime fromUtc, DateTime toUtc, SyncContext ctx, CancellationToken ct)
    => Task.FromResult(new List<string>());
  /// <summary>Durchsucht Kalender. Liefert JSON-Einträge und ob es weitere gibt.</summary>
  Task<(List<string> JsonEintraege, bool More)> SearchEventsAsync(string text, IReadOnlyList<FolderItem> calendars, int max, SyncContext ctx, CancellationToken ct)
    => Task.FromResult((new List<string>(), false));
}
