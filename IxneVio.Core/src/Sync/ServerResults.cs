/*
 * Plain data carriers for server-side requests: an event fetch by UTC window and folder ids, a
 * text search with a default limit of 200, and a result with completion, error, item ids, a
 * more-results flag and raw JSON.
 */
namespace WelnoTix.MailClient.IxneVio.Sync;

public sealed class FetchEventsRequest {
  public DateTime FromUtc { get; set; }
  public DateTime ToUtc { get; set; }
  public List<string> FolderIds { get; set; } = new();
}
public sealed class ServerSearchRequest {
  public string Text { get; set; } = string.Empty;
  public List<string> FolderIds { get; set; } = new();
  public int Max { get; set; } = 200;
}
public sealed class ServerRequestResult {
  public bool Done { get; set; }
  public string Error { get; set; } = string.Empty;
  public List<string> ItemIds { get; set; } = new();
  public bool More { get; set; }
  /// <summary>Rohe Serverantwort zur Anfrage.</summary>
  public string Json { get; set; } = string.Empty;
  /// <summary>
  /// Builds a key by prefixing the operation id, so "abc" gives "request:abc".
  /// </summary>
  public static string Key(string operationId) => "request:" + operationId;
}
