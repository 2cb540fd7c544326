using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>
/// The data access contract of the mail client. The local and the shared store
/// implement it identically.
///
/// No raw queries by design: the store only knows declared collections, declared
/// indexes and its own change query.
/// </summary>
public interface IMailStore : IDisposable
{
    /// <summary>
    /// Stable identity of the underlying database.
    /// </summary>
    string StoreKey { get; }

    /// <summary>One-line description for diagnostics.</summary>
    string Description { get; }

    /// <summary>How often the change feed is polled.</summary>
    TimeSpan ChangePollInterval { get; }

    /// <summary>Opens the storage and ensures all declared indexes.</summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when the collection holds no item with that id.
    /// </summary>
    Task<T?> GetAsync<T>(CollectionDef<T> collection, string id) where T : StoreItem;
    /// <summary>
    /// Conditions may only use the collection's declared index fields; no raw queries exist. Both
    /// stores must return the same items for the same query.
    /// </summary>
    Task<List<T>> QueryAsync<T>(CollectionDef<T> collection, StoreQuery query) where T : StoreItem;
    /// <summary>
    /// Applies the same conditions as QueryAsync but returns only the number of matches, without
    /// loading any items.
    /// </summary>
    Task<long> CountAsync<T>(CollectionDef<T> collection, StoreQuery query) where T : StoreItem;

    /// <summary>(id, field value) pairs of a query.</summary>
    Task<List<KeyValuePair<string, string>>> QueryKeysAsync<T>(
        CollectionDef<T> collection, StoreQuery query, string field) where T : StoreItem;

    /// <summary>Value → item count over a query.</summary>
    Task<Dictionary<string, long>> CountByAsync<T>(CollectionDef<T> collection, string field, StoreQuery query)
        where T : StoreItem;

    /// <summary>
    /// Insert or update by <see cref="StoreItem.Id" />; removal is
    /// <see cref="DeleteAsync{T}" />.
    /// </summary>
    Task UpsertAsync<T>(CollectionDef<T> collection, T item) where T : StoreItem;

    /// <summary>Like <see cref="UpsertAsync{T}" /> for many items.</summary>
    Task UpsertManyAsync<T>(CollectionDef<T> collection, IReadOnlyCollection<T> items) where T : StoreItem;

    /// <summary>
    /// Removes by <see cref="StoreItem.Id" />; <paramref name="folderId" /> is optional.
    /// </summary>
    Task DeleteAsync<T>(CollectionDef<T> collection, string id, string? folderId = null) where T : StoreItem;

    /// <summary>
    /// Removes every item matching the query; <paramref name="folderId" /> is used like with
    /// <see cref="DeleteAsync{T}" />.
    /// </summary>
    Task<long> DeleteManyAsync<T>(CollectionDef<T> collection, StoreQuery query, string? folderId = null)
        where T : StoreItem;

    /// <summary>Sets the attachment text of a message.</summary>
    Task SetAttachmentTextAsync(string messageId, string text);

    // --- Blobs ---
    Task PutBlobAsync(string id, byte[] data);
    /// <summary>
    /// Returns null when no blob has that id. Well-known ids such as those in BlobKeys name the
    /// same blob in both stores.
    /// </summary>
    Task<byte[]?> GetBlobAsync(string id);
    /// <summary>
    /// Removes a single blob; DeleteBlobsAsync removes several in one call.
    /// </summary>
    Task DeleteBlobAsync(string id);

    /// <summary>Removes several blobs at once.</summary>
    Task DeleteBlobsAsync(IReadOnlyCollection<string> ids);

    /// <summary>Sequence id of the newest change.</summary>
    Task<long> GetLastChangeSeqAsync();

    /// <summary>Changes after a sequence id (at most <paramref name="max" />).</summary>
    Task<List<ChangeEntry>> GetChangesSinceAsync(long afterSeq, int max = 2000);

    /// <summary>
    /// Writes a change-feed entry.
    /// </summary>
    Task AppendChangeAsync(string collection, string? itemId, string? folderId, ChangeKind kind);

    /// <summary>Deletes change entries older than the given UTC time.</summary>
    Task PruneChangesAsync(DateTime olderThanUtc);

    // --- Shared lease ---

    /// <summary>
    /// Tries to take the named lease for <paramref name="owner" /> — returns whether it was taken.
    /// </summary>
    Task<bool> TryAcquireLeaseAsync(string name, string owner, TimeSpan ttl);

    /// <summary>Releases the named lease for <paramref name="owner" />.</summary>
    Task ReleaseLeaseAsync(string name, string owner);
}

/// <summary>Comparison applied to an indexed field of a single query condition.</summary>
public enum QueryOp
{
    /// <summary>
    /// Each condition compares values encoded by the field's FieldType; In takes several values,
    /// and any one of them may match.
    /// </summary>
    Eq,
    Ne,
    Lt,
    Le,
    Gt,
    Ge,
    /// <summary>Membership: the field matches one of several values.</summary>
    In
}
/// <summary>
/// The named parts of a collection's full-text search.
/// </summary>
public static class SearchParts
{
    // --- Mail / Outlook messages ---
    public const string From = "from";
    public const string To = "to";
    public const string Subject = "subject";
    public const string Body = "body";
    public const string Files = "files";

    // --- Contacts / Phonebook ---
    public const string Name = "name";
    public const string Company = "company";
    public const string Email = "email";
    public const string Phone = "phone";

    // --- Events ---
    public const string Location = "location";
    public const string Attendees = "attendees";
    public const string Notes = "notes";

    // --- Tasks ---
    public const string Title = "title";

    // --- Shared ---
    public const string Categories = "categories";
}
