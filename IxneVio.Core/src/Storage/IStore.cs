namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>Typed field definition for a collection index.</summary>
public sealed class IndexField<T>(string name, FieldType type, Func<T, object?> getter)
{
    public string Name { get; } = name;
    public FieldType Type { get; } = type;
    public Func<T, object?> Getter { get; } = getter;
}

/// <summary>Searchable text part with a key.</summary>
public sealed class SearchPart<T>(string key, Func<T, string> text)
{
    public string Key { get; } = key;
    public Func<T, string> Text { get; } = text;
}

public sealed class CollectionDef<T>(
    string name,
    IndexField<T>[]? fields = null,
    Func<T, string>? searchText = null,
    Func<T, string?>? scopeOf = null,
    SearchPart<T>[]? caps = null) : ICollectionDef where T : Model.StoreItem
{
    public string Name { get; } = name;
    /// <summary>
    /// The array is exposed as given, not copied.
    /// </summary>
    public IReadOnlyList<IndexField<T>> Fields { get; } = fields ?? [];
    public Func<T, string>? SearchText { get; } = searchText;
    public Func<T, string?>? FolderOf { get; } = scopeOf;
    /// <summary>
    /// A null caps becomes an empty list, so PartTexts yields nothing rather than throwing.
    /// </summary>
    public IReadOnlyList<SearchPart<T>> SearchParts { get; } = caps ?? Array.Empty<SearchPart<T>>();

    /// <summary>Search-text parts for the given keys.</summary>
    public IEnumerable<string> PartTexts(T item, IReadOnlyList<string> keys)
    {
        // Results follow the order of SearchParts, not the order of keys; a key matching no part
        // yields nothing, and parts sharing a key each yield their text.
        foreach (var p in SearchParts)
            if (keys.Contains(p.Key)) yield return p.Text(item);
    }

    public IEnumerable<(string, FieldType)> IndexFields => Fields.Select(f => (f.Name, f.Type));
    public bool HasSearch => SearchText is not null;

    /// <summary>
    /// Names are compared case-sensitively; with duplicate names the first field wins, and an
    /// unknown name returns null.
    /// </summary>
    public IndexField<T>? Field(string name) => Fields.FirstOrDefault(f => f.Name == name);
}
