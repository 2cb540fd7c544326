using System.Globalization;
using System.Text.RegularExpressions;

using WelnoTix.MailClient.IxneVio.Model;

using MongoDB.Bson;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;

namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>
/// Mongo-backed <see cref="IMailStore"/> — one instance per tenant account. Documents
/// mirror the DTOs one-to-one; <b>no tenant filtering</b> (the own database <i>is</i> the tenant).
/// </summary>
public sealed class MongoMailStore : IMailStore, IDisposable
{
    /// <summary>Derived search text per tenant (one internal schema, any provider).</summary>
    private const string SearchField = "_search";

    /// <summary>Derived body text, stored folded. Not projected — it stays server-side.</summary>
    private const string BodySearchField = "_searchBody";

    /// <summary>The body itself, kept out of the summary queries by projection.</summary>
    private const string BodyField = "BodyText";

    /// <summary>Server-side sequence for change rows. COMPATIBILITY: only ever appended —
    /// a change feed is consumed incrementally (v2-SPEC §11.2), never redefined.</summary>
    private const string ChangesColl = "_changes";
    private const string CountersColl = "_counters";
    private const string LeasesColl = "_leases";

    /// <summary>Attachment text side table (v2-SPEC §11.3): the ONLY attachment content a
    /// mailbox keeps server-side — one document per message, never the attachment bytes.</summary>
    private const string AttachmentTextColl = "_attachmenttext";

    /// <summary>Internal metadata: <c>_searchText</c> version marker (v2-SPEC §11.4).</summary>
    private const string MetaColl = "_meta";

    /// <summary>Tenant search-text (de-)normalization state; see <see cref="InitializeAsync"/>.</summary>
    private const string SearchTextKey = "searchtext";

    /// <summary><c>_searchText</c> format version. Version 2 is the search-folded
    /// (<see cref="StoreQuery.Fold"/>) text stored at create/import time; anything else
    /// is re-derived once at mailbox open (v2-SPEC §11.4).</summary>
    private const string SearchTextVersion = "2";

    /// <summary>Post-filter scan cap for scoped ("Auch in") queries — see
    /// <see cref="QueryAsync{T}"/>.</summary>
    private const int PartScanLimit = 20000;

    private static int _conventionsRegistered;

    private readonly IMongoDatabase _db;
    private readonly GridFSBucket _bucket;
    private readonly IMongoCollection<BsonDocument> _changes;
    private readonly IMongoCollection<BsonDocument> _counters;
    private readonly IMongoCollection<BsonDocument> _leases;
    private readonly IMongoCollection<BsonDocument> _attachmentText;
    private readonly IMongoCollection<BsonDocument> _meta;

    /// <summary>
    /// Opens the tenant store. <paramref name="databaseName"/> overrides the
    /// connection string's database (§8.2); falls back to it, then to the seed name.
    /// </summary>
    public MongoMailStore(string connectionString, string? databaseName)
    {
        RegisterConventions();

        MongoUrl url = new(connectionString);
        MongoClient client = new(url);
        // A blank override falls back to the URL's database, then to "IxneVio".
        DatabaseName = !string.IsNullOrWhiteSpace(databaseName) ? databaseName! : url.DatabaseName ?? "IxneVio";
        _db = client.GetDatabase(DatabaseName);
        _bucket = new GridFSBucket(_db, new GridFSBucketOptions { BucketName = "blobs" });
        _changes = _db.GetCollection<BsonDocument>(ChangesColl);
        _counters = _db.GetCollection<BsonDocument>(CountersColl);
        _leases = _db.GetCollection<BsonDocument>(LeasesColl);
        _attachmentText = _db.GetCollection<BsonDocument>(AttachmentTextColl);
        _meta = _db.GetCollection<BsonDocument>(MetaColl);
        // The key is lowercased hosts plus database name, so two stores on the same server and
        // database get equal keys.
        StoreKey = "mongo:" + string.Join(",", url.Servers.Select(s => s.ToString())).ToLowerInvariant()
                   + "/" + DatabaseName.ToLowerInvariant();
    }

    /// <summary>The database name this store operates on (after override resolution).</summary>
    public string DatabaseName { get; }

    /// <inheritdoc />
    public string StoreKey { get; }

    /// <inheritdoc />
    public string Description => StoreKey;


    /// <inheritdoc />
    public TimeSpan ChangePollInterval => TimeSpan.FromSeconds(2);

    /// <summary>
    /// Conventions: ignore unknown elements, so documents written by a newer client
    /// (v2.1 fields, settings) remain readable — the COMPATIBILITY rule (v2-SPEC §12)
    /// for the store schema.
    /// </summary>
    private static void RegisterConventions()
    {
        // Conventions are registered only once per process, even with several stores or concurrent
        // constructors.
        if (Interlocked.Exchange(ref _conventionsRegistered, 1) == 1)
        {
            return;
        }

        ConventionRegistry.Register("IxneVio", new ConventionPack
        {
            new IgnoreExtraElementsConvention(true),
        }, t => t.Namespace?.StartsWith("WelnoTix.MailClient.IxneVio", StringComparison.Ordinal) == true);
    }

    private IMongoCollection<BsonDocument> Coll(ICollectionDef def) => _db.GetCollection<BsonDocument>(def.Name);

    /// <summary>
    /// The stored field name for an <see cref="CollectionDef"/> field. <c>Id</c> is mapped
    /// onto Mongo's <c>_id</c> so both providers speak the same query vocabulary.
    /// </summary>
    private static string FieldName(string field) => field == "Id" ? "_id" : field;

    /// <summary>Maps a query literal to its BSON representation (enums as ints,
    /// DateTimes as dates — both comparable natively).</summary>
    private static BsonValue ToBson(object? value) => value switch
    {
        null => BsonNull.Value,
        bool b => b,
        DateTime d => new BsonDateTime(d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d),
        Enum e => Convert.ToInt32(e),
        int i => i,
        long l => l,
        string s => s,
        _ => BsonValue.Create(value),
    };

    // ---------------------------------------------------------------- lifecycle

    /// <inheritdoc />
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await _db.RunCommandAsync<BsonDocument>(new BsonDocument("ping", 1), cancellationToken: cancellationToken).ConfigureAwait(false);
        foreach (ICollectionDef def in Collections.All)
        {
            IMongoCollection<BsonDocument> coll = Coll(def);
            List<CreateIndexModel<BsonDocument>> indexes = def.IndexFields
                .Select(f => new CreateIndexModel<BsonDocument>(Builders<BsonDocument>.IndexKeys.Ascending(f.Name)))
                .ToList();
            if (indexes.Count > 0)
            {
                await coll.Indexes.CreateManyAsync(indexes, cancellationToken).ConfigureAwait(false);
            }
        }

        // Change-feed retention (prune runs against this index).
        await _changes.Indexes.CreateOneAsync(
            new CreateIndexModel<BsonDocument>(Builders<BsonDocument>.IndexKeys.Ascending("time")), cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // The derived _search text for Contacts + Events is versioned, so format
        // changes rebuild it once. The backfill is idempotent.
        BsonDocument? searchText = await _meta
            .Find(Builders<BsonDocument>.Filter.Eq("_id", SearchTextKey))
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        // Any stored value other than "2", including a missing meta row, triggers a rebuild.
        bool searchTextOk = searchText?.GetValue("value", BsonNull.Value).ToString() == SearchTextVersion;
        if (!searchTextOk)
        {
            await RebuildSearchAsync(Collections.Contacts, cancellationToken).ConfigureAwait(false);
            await RebuildSearchAsync(Collections.Events, cancellationToken).ConfigureAwait(false);
            // The version marker is written only after both rebuilds have finished, so a run that
            // fails partway rebuilds again on the next open.
            await _meta.ReplaceOneAsync(
                Builders<BsonDocument>.Filter.Eq("_id", SearchTextKey),
                new BsonDocument { { "_id", SearchTextKey }, { "value", SearchTextVersion } },
                new ReplaceOptions { IsUpsert = true }, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Derived search text for existing documents (first start after an upgrade,
    /// or a version bump): one read, then bulk sets of the search field only.</summary>
    private async Task RebuildSearchAsync<T>(CollectionDef<T> def, CancellationToken ct) where T : StoreItem
    {
        if (def.SearchText is null) return;
        IMongoCollection<BsonDocument> coll = Coll(def);
        // All documents are loaded into memory at once. The memory cost grows with the size of the
        // collection.
        List<BsonDocument> docs = await coll.Find(Builders<BsonDocument>.Filter.Empty).ToListAsync(ct).ConfigureAwait(false);
        List<WriteModel<BsonDocument>> writes = new();
        foreach (BsonDocument doc in docs)
        {
            string folded = StoreQuery.Fold(def.SearchText(FromBson<T>(doc)) ?? string.Empty);
            writes.Add(new UpdateOneModel<BsonDocument>(
                Builders<BsonDocument>.Filter.Eq("_id", doc["_id"]),
                new BsonDocument("$set", new BsonDocument(SearchField, folded))));
        }
        if (writes.Count > 0)
        {
            await coll.BulkWriteAsync(writes, cancellationToken: ct).ConfigureAwait(false);
        }
    }

    // ---------------------------------------------------------------- queries

    /// <summary>Builds the Mongo filter for the portable <see cref="StoreQuery"/>.</summary>
    private async Task<FilterDefinition<BsonDocument>> FilterAsync<T>(CollectionDef<T> def, StoreQuery query)
        where T : StoreItem => (await FilterWithHitsAsync(def, query).ConfigureAwait(false)).Filter;

    /// <summary>
    /// The filter plus, for Messages under attachment full-text search, which
    /// <i>individual</i> words are matched by the mailbox's attachment text — the
    /// scoped post-filter must not demand those once more against the summary text (an
    /// attachment term co-occurring with other non-body parts would drop the hit).
    /// </summary>
    private async Task<(FilterDefinition<BsonDocument> Filter, Dictionary<string, List<string>>? AttachmentHits)> FilterWithHitsAsync<T>(CollectionDef<T> def, StoreQuery query)
        where T : StoreItem
    {
        Dictionary<string, List<string>>? attachmentHits = null;
        if (query.Text is not null && query.IncludeAttachmentText && def.Name == Collections.Messages.Name)
        {
            // Candidate ids per word from the attachment text table (which holds the
            // folded words). Id-based rather than an $lookup join.
            attachmentHits = new Dictionary<string, List<string>>();
            foreach (string word in StoreQuery.SplitWords(query.Text))
            {
                // Each word is escaped after folding, so regex metacharacters in user input match
                // literally. The "i" option adds case-insensitivity on top of folding.
                BsonRegularExpression contained = new(Regex.Escape(StoreQuery.Fold(word)), "i");
                List<BsonDocument> ids = await _attachmentText.Find(Builders<BsonDocument>.Filter.Regex("text", contained))
                    .Project(Builders<BsonDocument>.Projection.Include("_id")).ToListAsync().ConfigureAwait(false);
                // Words with no attachment hit keep an empty list; BuildFilter then leaves out the
                // _id clause for them.
                attachmentHits[word] = ids.Select(d => d["_id"].AsString).ToList();
            }
        }

        return (BuildFilter(def, query, attachmentHits), attachmentHits);
    }

    private static FilterDefinition<BsonDocument> BuildFilter<T>(
        CollectionDef<T> def, StoreQuery query,
        IReadOnlyDictionary<string, List<string>>? attachmentHits = null)
        where T : StoreItem
    {
        FilterDefinitionBuilder<BsonDocument> b = Builders<BsonDocument>.Filter;
        List<FilterDefinition<BsonDocument>> parts = new();

        foreach (QueryCondition c in query.Conditions)
        {
            // Only indexed fields, plus Id, may be filtered on. Anything else throws, which keeps
            // queries from falling back to collection scans.
            if (c.Field != "Id" && def.Field(c.Field) is null)
            {
                throw new InvalidOperationException($"Feld {c.Field} ist in {def.Name} nicht indiziert.");
            }
            string name = FieldName(c.Field);

            // FromAddress: the address condition becomes a case-insensitive exact match
            // on its raw value (v2-SPEC §11.3).
            if (c.Field == "FromAddress" && c.Value is string from && c.Op == QueryOp.Eq)
            {
                parts.Add(b.Regex(name, new BsonRegularExpression("^" + Regex.Escape(from) + "$", "i")));
                continue;
            }
            switch (c.Op)
            {
                case QueryOp.Eq: parts.Add(b.Eq(name, ToBson(c.Value))); break;
                case QueryOp.Ne: parts.Add(b.Ne(name, ToBson(c.Value))); break;
                case QueryOp.Lt: parts.Add(b.Lt(name, ToBson(c.Value))); break;
                case QueryOp.Le: parts.Add(b.Lte(name, ToBson(c.Value))); break;
                case QueryOp.Gt: parts.Add(b.Gt(name, ToBson(c.Value))); break;
                case QueryOp.Ge: parts.Add(b.Gte(name, ToBson(c.Value))); break;
                case QueryOp.In:
                    // A non-enumerable or null In value becomes an empty set, which matches no
                    // document.
                    IEnumerable<BsonValue> set = (c.Value is System.Collections.IEnumerable seq and not string ? seq.Cast<object?>() : Array.Empty<object?>())
                        .Select(ToBson);
                    parts.Add(b.In(name, set));
                    break;
            }
        }

        if (query.Text is not null && def.HasSearch)
        {
            // The derived search text was stored folded; fold the query side identically
            // and escape the folded term. One regex per word, ANDed: "Test Datei"
            // matches a document containing both, not the exact phrase.
            foreach (string word in StoreQuery.SplitWords(query.Text))
            {
                BsonRegularExpression contained = new(Regex.Escape(StoreQuery.Fold(word)), "i");

                // Mailboxes: summary text, full body — full-text includes the body and,
                // when opted in, the mailbox's attachment text (word-level OR, each term
                // matches independently — v2-SPEC §11.3). Contacts/events: derived text.
                if (def.Name != Collections.Messages.Name)
                {
                    parts.Add(b.Regex(SearchField, contained));
                }
                else if (attachmentHits != null && attachmentHits.TryGetValue(word, out List<string>? withWordInAttachments) && withWordInAttachments.Count > 0)
                {
                    parts.Add(b.Or(b.Regex(SearchField, contained), b.Regex(BodySearchField, contained), b.In("_id", withWordInAttachments)));
                }
                else
                {
                    parts.Add(b.Or(b.Regex(SearchField, contained), b.Regex(BodySearchField, contained)));
                }
            }
        }

        // With no conditions and no text, the filter matches every document.
        return parts.Count == 0 ? b.Empty : b.And(parts);
    }

    /// <summary>Deserializes a stored document into its DTO.</summary>
    private static T FromBson<T>(BsonDocument doc) => MongoDB.Bson.Serialization.BsonSerializer.Deserialize<T>(doc);

    /// <summary>DTO → document, with <see cref="SearchField"/> derived where applicable.</summary>
    private static BsonDocument ToDocument<T>(CollectionDef<T> def, T item)
        where T : StoreItem
    {
        BsonDocument doc = item.ToBsonDocument();
        if (item is MailItem mail)
        {
            // Mailboxes: the summary search text is derived without the body; the body
            // gets its own folded search field. An empty body is left out of the document.
            string body = mail.BodyText;
            // The summary search text is derived with the body blanked so body words land only in
            // the body field; the original body is put back on the item afterwards because the
            // caller keeps using it.
            mail.BodyText = string.Empty;
            doc[SearchField] = StoreQuery.Fold(def.SearchText?.Invoke(item) ?? string.Empty);
            mail.BodyText = body;
            if (body.Length > 0)
            {
                doc[BodySearchField] = StoreQuery.Fold(body);
            }
            else
            {
                // An empty body is dropped from the document so that, together with the $set path
                // in WriteModel, an upsert without body text leaves any stored body untouched.
                doc.Remove(BodyField);
            }
        }
        else if (def.SearchText is not null)
        {
            // Stored folded: the pipeline's one comparison profile.
            doc[SearchField] = StoreQuery.Fold(def.SearchText(item) ?? string.Empty);
        }
        return doc;
    }

    /// <summary>BSON _id must not be re-declared; ReplaceOne upserts with the id as key.</summary>
    private static WriteModel<BsonDocument> WriteModel<T>(CollectionDef<T> def, T item)
        where T : StoreItem
    {
        BsonDocument document = ToDocument(def, item);
        FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.Eq("_id", item.Id);

        // A message without body text must not wipe the stored body: only the given
        // fields are set instead of replacing the whole document.
        if (item is MailItem mail && mail.BodyText.Length == 0)
        {
            // A $set document may not carry _id (it is immutable on an existing document), so it
            // is removed; on insert the upsert takes _id from the equality filter instead.
            document.Remove("_id");
            // Only the fields present are set, so a stored body and its body search field survive
            // a summary-only upsert. Fields absent from this item also survive, which a full
            // replace would have removed.
            return new UpdateOneModel<BsonDocument>(filter, new BsonDocument("$set", document)) { IsUpsert = true };
        }

        return new ReplaceOneModel<BsonDocument>(filter, document) { IsUpsert = true };
    }

    /// <inheritdoc />
    public async Task<T?> GetAsync<T>(CollectionDef<T> collection, string id) where T : StoreItem
    {
        BsonDocument? doc = await Coll(collection)
            .Find(Builders<BsonDocument>.Filter.Eq("_id", id)).FirstOrDefaultAsync().ConfigureAwait(false);
        return doc is null ? default : FromBson<T>(doc);
    }

    /// <inheritdoc />
    public async Task<List<T>> QueryAsync<T>(CollectionDef<T> collection, StoreQuery query)
        where T : StoreItem
    {
        // Scoped search (the query names parts and the collection has such parts): the
        // server filter narrows the candidates, the words are then matched within
        // those parts only.
        IReadOnlyList<string>? scope = query.Text is not null && query.SearchParts.Count > 0
                                           && collection.SearchParts.Count > 0 ? query.SearchParts : null;
        string[] words = scope is null ? Array.Empty<string>() : StoreQuery.SplitWords(query.Text!).ToArray();
        bool withBody = scope is not null && collection.Name == Collections.Messages.Name && scope.Contains("body");

        (FilterDefinition<BsonDocument> filter, Dictionary<string, List<string>>? attachmentHits) = await FilterWithHitsAsync(collection, query).ConfigureAwait(false);
        Dictionary<string, List<string>>? fileHits = scope is not null && scope.Contains("files") ? attachmentHits : null;
        IFindFluent<BsonDocument, BsonDocument> find = Coll(collection).Find(filter);
        if (query.OrderBy is not null)
        {
            find = find.Sort(query.Descending
                ? Builders<BsonDocument>.Sort.Descending(FieldName(query.OrderBy))
                : Builders<BsonDocument>.Sort.Ascending(FieldName(query.OrderBy)));
        }
        // Pagination cannot be server-side when a part post-filter will drop rows;
        // over-fetch up to a cap instead.
        if (scope is null && query.Skip > 0)
        {
            find = find.Skip(query.Skip);
        }
        if (scope is not null)
        {
            // The post-filter can drop any number of rows, so up to PartScanLimit candidates are
            // fetched; matches beyond that cap are never seen, even when Skip plus Take would need
            // them.
            find = find.Limit(PartScanLimit);
        }
        else if (query.Take > 0)
        {
            find = find.Limit(query.Take);
        }
        ProjectionDefinition<BsonDocument> projection = Builders<BsonDocument>.Projection.Exclude(SearchField);
        if (collection.Name == Collections.Messages.Name)
        {
            projection = projection.Exclude(BodySearchField).Exclude(BodyField); // body stays server-side
        }
        if (withBody)
        {
            // This rebuilds the projection instead of extending it, so the folded body field comes
            // back for the part match while the raw body stays excluded.
            projection = Builders<BsonDocument>.Projection.Exclude(SearchField).Exclude(BodyField); // folded body text is needed for the part match
        }
        List<BsonDocument> docs = await find.Project(projection).ToListAsync().ConfigureAwait(false);
        if (scope is null)
        {
            return docs.Select(FromBson<T>).ToList();
        }
        List<T> result = new();
        int skipped = 0;
        foreach (BsonDocument doc in docs)
        {
            // The folded body is read before deserializing and removed from the document, because
            // it is not a DTO field.
            BsonValue folded = withBody ? doc.GetValue(BodySearchField, BsonNull.Value) : BsonNull.Value;
            doc.Remove(BodySearchField);
            T item = FromBson<T>(doc);
            List<string> texts = collection.PartTexts(item, scope).ToList();
            if (folded.IsString)
            {
                texts.Add(folded.AsString);
            }
            // Words already matched by this message's attachment text are not demanded again
            // against the part texts. Example: "Rechnung Mai" with "Rechnung" only in an
            // attachment leaves just "Mai" to match here.
            string[] wordList = fileHits is null ? words : words.Where(w => !fileHits.TryGetValue(w, out List<string>? ids) || !ids.Contains(item.Id)).ToArray();
            if (!StoreQuery.MatchesWords(wordList, texts))
            {
                continue;
            }
            // Skip is applied after the part match because the server could not know which rows
            // the post-filter drops; skipping earlier would shift pages.
            if (skipped < query.Skip)
            {
                skipped++;
                continue;
            }
            result.Add(item);
            if (query.Take > 0 && result.Count >= query.Take)
            {
                break;
            }
        }
        return result;
    }

    /// <inheritdoc />
    public async Task<long> CountAsync<T>(CollectionDef<T> collection, StoreQuery query)
        where T : StoreItem
    {
        IMongoCollection<BsonDocument> coll = Coll(collection);
        FilterDefinition<BsonDocument> filter = await FilterAsync(collection, query).ConfigureAwait(false);
        return await coll.CountDocumentsAsync(filter).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<List<KeyValuePair<string, string>>> QueryKeysAsync<T>(CollectionDef<T> collection, StoreQuery query, string field)
        where T : StoreItem
    {
        string name = FieldName(field);
        IMongoCollection<BsonDocument> coll = Coll(collection);
        FilterDefinition<BsonDocument> filter = await FilterAsync(collection, query).ConfigureAwait(false);
        List<BsonDocument> docs = await coll.Find(filter)
            .Project(Builders<BsonDocument>.Projection.Include("_id").Include(name))
            .ToListAsync().ConfigureAwait(false);
        return docs.Select(d =>
        {
            BsonValue v = d.GetValue(name, BsonNull.Value);
            // Values become strings: booleans "1"/"0" and dates as UTC ticks, so dates compare as
            // plain text.
            string text = v.IsBsonNull ? string.Empty
                : v.IsBoolean ? (v.AsBoolean ? "1" : "0")
                : v.IsString ? v.AsString
                : v.IsBsonDateTime ? v.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)
                : v.ToString() ?? string.Empty;
            return new KeyValuePair<string, string>(d["_id"].AsString, text);
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<Dictionary<string, long>> CountByAsync<T>(CollectionDef<T> collection, string field, StoreQuery query)
        where T : StoreItem
    {
        IAggregateFluent<BsonDocument> aggregate = Coll(collection).Aggregate();
        FilterDefinition<BsonDocument> filter = await FilterAsync(collection, query).ConfigureAwait(false);
        aggregate = aggregate.Match(filter);
        List<BsonDocument> rows = await aggregate
            .Group(new BsonDocument { { "_id", "$" + FieldName(field) }, { "n", new BsonDocument("$sum", 1) } })
            .ToListAsync().ConfigureAwait(false);
        Dictionary<string, long> result = new();
        foreach (BsonDocument row in rows)
        {
            BsonValue key = row["_id"];
            // Documents with the field missing or null are left out of the counts.
            if (!key.IsBsonNull)
            {
                result[key.IsString ? key.AsString : key.ToString()!] = row["n"].ToInt64();
            }
        }
        return result;
    }

    // ---------------------------------------------------------------- writes

    /// <inheritdoc />
    public async Task UpsertAsync<T>(CollectionDef<T> collection, T item)
        where T : StoreItem
    {
        await Coll(collection).BulkWriteAsync(new[] { WriteModel(collection, item) }).ConfigureAwait(false);
        await AppendChangeAsync(
            collection.Name,
            item.Id,
            collection.FolderOf?.Invoke(item) ?? string.Empty,
            ChangeKind.Upsert).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task UpsertManyAsync<T>(CollectionDef<T> collection, IReadOnlyCollection<T> items)
        where T : StoreItem
    {
        if (items.Count == 0)
        {
            return;
        }
        List<WriteModel<BsonDocument>> writes = items.Select(i => WriteModel(collection, i)).ToList();
        await Coll(collection).BulkWriteAsync(writes, new BulkWriteOptions { IsOrdered = false }).ConfigureAwait(false);
        if (items.Count == 1)
        {
            T single = items.First();
            await AppendChangeAsync(
                collection.Name,
                single.Id,
                collection.FolderOf?.Invoke(single) ?? string.Empty,
                ChangeKind.Upsert).ConfigureAwait(false);
        }
        else
        {
            // Batch import: one "reload" marker per affected folder — consumers rescan
            // the folder instead of receiving N individual events.
            foreach (string folder in items.Select(x => collection.FolderOf?.Invoke(x) ?? string.Empty).Distinct())
            {
                // Batch writes send one Reset with an empty item id per distinct folder instead of
                // one Upsert per item.
                await AppendChangeAsync(collection.Name, string.Empty, folder, ChangeKind.Reset).ConfigureAwait(false);
            }
        }
    }

    /// <inheritdoc />
    public async Task DeleteAsync<T>(CollectionDef<T> collection, string id, string? folderId = null)
        where T : StoreItem
    {
        await Coll(collection).DeleteOneAsync(Builders<BsonDocument>.Filter.Eq("_id", id)).ConfigureAwait(false);
        if (collection.Name == Collections.Messages.Name)
        {
            // INTEGRITY (v2-SPEC §11.3): deleting the message removes its
            // attachment-text row with it — no accidental full-text match to a deleted
            // email, no orphaned side-table rows.
            await _attachmentText.DeleteOneAsync(Builders<BsonDocument>.Filter.Eq("_id", id)).ConfigureAwait(false);
        }
        await AppendChangeAsync(collection.Name, id, folderId ?? string.Empty, ChangeKind.Delete).ConfigureAwait(false);
    }

    // ---------------------------------------------------------------- bulk maintenance

    /// <summary>Deletes every document matching the same filter semantics as queries.</summary>
    public async Task<long> DeleteManyAsync<T>(CollectionDef<T> collection, StoreQuery query, string? folderId = null)
        where T : StoreItem
    {
        FilterDefinition<BsonDocument> filter = await FilterAsync(collection, query).ConfigureAwait(false);
        if (collection.Name == Collections.Messages.Name)
        {
            // Message ids are collected with the same filter before the delete, because afterwards
            // there is nothing left to tie the attachment-text rows to.
            List<BsonDocument> ids = await Coll(collection).Find(filter)
                .Project(Builders<BsonDocument>.Projection.Include("_id")).ToListAsync().ConfigureAwait(false);
            if (ids.Count > 0)
            {
                // The attachment text is removed before the messages. If the message delete then
                // fails, only search text is lost, not a visible row.
                await _attachmentText.DeleteManyAsync(
                    Builders<BsonDocument>.Filter.In("_id", ids.Select(d => d["_id"].AsString))).ConfigureAwait(false);
            }
        }
        DeleteResult result = await Coll(collection).DeleteManyAsync(filter).ConfigureAwait(false);
        // A bulk delete does not record which ids went, so it appends one Reset for the given
        // folder, or for an empty folder id when none is passed.
        await AppendChangeAsync(collection.Name, string.Empty, folderId ?? string.Empty, ChangeKind.Reset).ConfigureAwait(false);
        return result.DeletedCount;
    }

    // ---------------------------------------------------------------- attachment text (v2-SPEC §11.3/§11.5)

    /// <summary>Replaces one message's attachment text (see <see cref="IMailStore.SetAttachmentTextAsync"/>).</summary>
    public async Task SetAttachmentTextAsync(string messageId, string text)
    {
        FilterDefinition<BsonDocument> idFilter = Builders<BsonDocument>.Filter.Eq("_id", messageId);
        if (text.Length > 0)
        {
            // Attachment text is stored folded, matching the folded query words built in
            // FilterWithHitsAsync.
            await _attachmentText.ReplaceOneAsync(
                idFilter,
                new BsonDocument { { "_id", messageId }, { "text", StoreQuery.Fold(text) } },
                new ReplaceOptions { IsUpsert = true }).ConfigureAwait(false);
        }
        else
        {
            await _attachmentText.DeleteOneAsync(idFilter).ConfigureAwait(false);
        }
        // The message is flagged as indexed even when the text was empty, so an attachment with no
        // text is not extracted again. No change-feed row is appended here.
        await Coll(Collections.Messages).UpdateOneAsync(idFilter,
            Builders<BsonDocument>.Update.Set("AttachmentIndexed", true)).ConfigureAwait(false);
    }

    // ---------------------------------------------------------------- GridFS

    /// <inheritdoc />
    public async Task PutBlobAsync(string id, byte[] data)
    {
        // Any earlier file with this name is deleted first, because GridFS keeps revisions under
        // one filename and downloading by name would return just one of them.
        await DeleteBlobAsync(id).ConfigureAwait(false);
        await _bucket.UploadFromBytesAsync(id, data).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<byte[]?> GetBlobAsync(string id)
    {
        try
        {
            return await _bucket.DownloadAsBytesByNameAsync(id).ConfigureAwait(false);
        }
        catch (GridFSFileNotFoundException)
        {
            // A missing blob is reported as null rather than as an exception.
            return null;
        }
    }

    /// <inheritdoc />
    public async Task DeleteBlobAsync(string id)
    {
        List<GridFSFileInfo> files = await _bucket.Find(Builders<GridFSFileInfo>.Filter.Eq(f => f.Filename, id)).ToListAsync().ConfigureAwait(false);
        foreach (GridFSFileInfo file in files)
        {
            await _bucket.DeleteAsync(file.Id).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public async Task DeleteBlobsAsync(IReadOnlyCollection<string> ids)
    {
        foreach (string id in ids)
        {
            await DeleteBlobAsync(id).ConfigureAwait(false);
        }
    }

    // ---------------------------------------------------------------- change feed (v2-SPEC §11.2)

    /// <inheritdoc />
    public async Task<long> GetLastChangeSeqAsync()
    {
        BsonDocument? doc = await _counters.Find(Builders<BsonDocument>.Filter.Eq("_id", "changes")).FirstOrDefaultAsync().ConfigureAwait(false);
        return doc is null ? 0 : doc["seq"].ToInt64();
    }

    /// <inheritdoc />
    public async Task<List<ChangeEntry>> GetChangesSinceAsync(long afterSeq, int max = 2000)
    {
        // Rows are read strictly after afterSeq and in ascending order, so a client resumes from
        // the last Seq it has seen; at most max rows come back per call.
        List<BsonDocument> docs = await _changes
            .Find(Builders<BsonDocument>.Filter.Gt("_id", afterSeq))
            .Sort(Builders<BsonDocument>.Sort.Ascending("_id"))
            .Limit(max)
            .ToListAsync().ConfigureAwait(false);
        return docs.Select(d => new ChangeEntry
        {
            Seq = d["_id"].ToInt64(),
            Collection = d.GetValue("coll", "").AsString,
            ItemId = d.GetValue("item", "").AsString,
            FolderId = d.GetValue("folder", "").AsString,
            Kind = (ChangeKind)d.GetValue("kind", 0).ToInt32(),
            TimeUtc = d.GetValue("time", BsonNull.Value).IsBsonDateTime ? d["time"].ToUniversalTime() : DateTime.UtcNow,
        }).ToList();
    }

    /// <inheritdoc />
    public async Task AppendChangeAsync(string collection, string itemId, string folderId, ChangeKind kind)
    {
        // Atomic per-database sequence: one document, FindOneAndUpdate $inc with upsert.
        BsonDocument after = await _counters.FindOneAndUpdateAsync<BsonDocument>(
            Builders<BsonDocument>.Filter.Eq("_id", "changes"),
            Builders<BsonDocument>.Update.Inc("seq", 1L),
            new FindOneAndUpdateOptions<BsonDocument> { IsUpsert = true, ReturnDocument = ReturnDocument.After })
            .ConfigureAwait(false);
        // The counter is bumped before the row is inserted. If the insert fails, that sequence
        // number is skipped, so readers must not expect gap-free sequences.
        await _changes.InsertOneAsync(new BsonDocument
        {
            { "_id", after["seq"].ToInt64() },
            { "coll", collection },
            { "item", itemId },
            { "folder", folderId },
            { "kind", (int)kind },
            { "time", DateTime.UtcNow },
        }).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task PruneChangesAsync(DateTime olderThanUtc)
        => _changes.DeleteManyAsync(Builders<BsonDocument>.Filter.Lt("time", olderThanUtc));

    // ---------------------------------------------------------------- leases (v2-SPEC §7.6)

    /// <inheritdoc />
    /// <remarks>
    /// One atomic document write:
    /// <code><![CDATA[
    /// updateOne({_id: name, $or: [
    ///   { owner: me },                 // renew my own lease
    ///   { expires: {$lt: now} }        // previous owner expired
    /// ]}, $set: { owner: me, expires: now + ttl }, { upsert: true })
    /// ]]></code>
    /// A concurrent create on a held lease loses on the unique <c>_id</c> index (E11000),
    /// which is equally "not acquired".
    /// </remarks>
    public async Task<bool> TryAcquireLeaseAsync(string name, string owner, TimeSpan ttl)
    {
        DateTime now = DateTime.UtcNow;
        FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.And(
            Builders<BsonDocument>.Filter.Eq("_id", name),
            Builders<BsonDocument>.Filter.Or(
                Builders<BsonDocument>.Filter.Eq("owner", owner),
                Builders<BsonDocument>.Filter.Lt("expires", now)));
        try
        {
            UpdateResult result = await _leases.UpdateOneAsync(
                filter,
                Builders<BsonDocument>.Update
                    .Set("owner", owner)
                    .Set("expires", now + ttl),
                new UpdateOptions { IsUpsert = true }).ConfigureAwait(false);
            // MatchedCount covers renewing our own lease or taking over an expired one; UpsertedId
            // covers a first-time create. A held lease of another owner matches nothing, so the
            // upsert tries to insert the same _id and fails with 11000.
            return result.MatchedCount > 0 || result.UpsertedId is not null;
        }
        catch (MongoWriteException ex) when (ex.WriteError?.Code == 11000)
        {
            // A held lease shows up as a duplicate-key error, not as zero matches, so it is caught
            // here and reported as not acquired.
            return false; // duplicate key: another owner's non-expired lease exists
        }
    }

    /// <inheritdoc />
    public Task ReleaseLeaseAsync(string name, string owner)
        => _leases.DeleteOneAsync(
            Builders<BsonDocument>.Filter.And(
                Builders<BsonDocument>.Filter.Eq("_id", name),
                Builders<BsonDocument>.Filter.Eq("owner", owner)));

    /// <inheritdoc />
    public void Dispose()
    {
    }
}
