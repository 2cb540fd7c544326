namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>
/// Non-generic view of a collection def — lets kind-independent code name its<br/>
/// indexes and check for full-text search.
/// </summary>
public interface ICollectionDef
{
    /// <summary>
    /// Name identifies the collection in the store; HasSearch tells whether the collection has
    /// full-text search.
    /// </summary>
    string Name { get; }
    IEnumerable<(string Name, FieldType Type)> IndexFields { get; }
    bool HasSearch { get; }
}
