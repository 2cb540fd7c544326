using System.Net.Http.Headers;
using System.Xml.Linq;

namespace WelnoTix.MailClient.IxneVio.Sync.Ews;

/// <summary>Fehler beim Exchange Web Services-Dienst; <see cref="Code"/> ist der
/// ms:ResponseCode der Antwort, wenn der Dienst einen geliefert hat.</summary>
public sealed class EwsException(string message, string code = "") : Exception(message)
{
    /// <summary>
    /// Empty when the service returned no response code.
    /// </summary>
    public string Code { get; } = code;
}

public sealed record EwsFolder(string Id, string ParentId, string Name, string FolderClass);

/// <summary>Änderungssammlung eines SyncFolderItems-Aufrufs.</summary>
public sealed class EwsChanges
{
    public List<(string Id, XElement Item)> Upserts { get; } = [];
    public List<string> Deletes { get; } = [];

    /// <summary>Nur Statuswechsel (IsRead), die Exchange zurückmeldet.</summary>
    public List<(string Id, bool IsRead)> ReadChanges { get; } = [];

    /// <summary>
    /// Token for the next SyncFolderItems call; empty until a response sets it.
    /// </summary>
    public string SyncState { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true; it should be false only while the server reports more changes to fetch.
    /// </summary>
    public bool Done { get; set; } = true;
}
