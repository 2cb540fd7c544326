using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelnoTix.Attributes;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Core.Configuration;

namespace WelnoTix.MongoDbFramework
{
    /// <summary>
    /// Es ist möglich ein UnitOfWork in der Klasse zu nutzen, aber man nutzt konsistent die bekannte Repository Pattern
    /// daher werden entities mit Insert/Update gepseichert usw.
    /// </summary>
    public abstract class MongoRepository<T, TId> where T : MongoEntity<TId>
    {
        private readonly IMongoCollection<T> _collection;
        private readonly MongoDbConfiguration config;
        private readonly DbConnection connection;
        private readonly IMongoDatabase database;

        // Name der Collection im Container (für ChangeLog)
        private readonly string _collectionName;

        // ChangeLog (gleiche Datenbank wie die Collection)
        private readonly IMongoCollection<ChangeLogEntry> _changeLog;
        private bool _changeLogIndizesGeprueft;

        // == ReadOnly-Schalter (Framework-Feature) ===================
        // Greift, wenn am Repository oder am DbContext auf true steht.
        // Blockiert alle Schreib-/Löschoperationen an DIESEM Repository (nicht Config-weit!).
        private readonly string? _readOnlyReason;

        /// <summary>
        /// Set only in the constructor from the ReadOnly attributes and fixed for the lifetime of
        /// the instance.
        /// </summary>
        public bool IsReadOnly { get; }

        public IMongoCollection<T> Collection
        {
            get
            {
                return _collection;
            }
        }



        public MongoRepository(MongoDbContext mongoDbContext)
        {
            {
                // ReadOnly checken: erst das Repository selbst, dann den Container/DbContext
                var roRepo = GetType().GetCustomAttributes(typeof(ReadOnlyAttribute), true)
                    .OfType<ReadOnlyAttribute>().FirstOrDefault();
                var roConfig = mongoDbContext.GetType().GetCustomAttributes(typeof(ReadOnlyAttribute), true)
                    .OfType<ReadOnlyAttribute>().FirstOrDefault();
                // The repository attribute is checked before the DbContext attribute, so when both
                // are set the reason text names the repository.
                if (roRepo?.IsReadOnly == true)
                {
                    IsReadOnly = true;
                    _readOnlyReason = $"[ReadOnly(true)] am Repository '{GetType().Name}'";
                }
                else if (roConfig?.IsReadOnly == true)
                {
                    IsReadOnly = true;
                    _readOnlyReason = $"[ReadOnly(true)] am DbContext '{mongoDbContext.GetType().Name}'";
                }

                // Verbindungsnamen auflösen:
                // 1) am DbContext
                // 2) am Repository
                // 3) Fallback: erste Connection
                var conNameRepo = GetType().GetCustomAttributes(typeof(MongoConnectionNameAttribute), true)
                    .FirstOrDefault() as MongoConnectionNameAttribute;
                var conNameCtx = mongoDbContext.GetType().GetCustomAttributes(typeof(MongoConnectionNameAttribute), true)
                    .FirstOrDefault() as MongoConnectionNameAttribute;
                // The DbContext attribute takes precedence over the repository attribute, so a
                // context-wide connection name overrides any name set on the repository class.
                var conName = conNameCtx ?? conNameRepo;

                // Without any connection-name attribute the first configured connection is used,
                // and First throws if the context has no connections at all. With a name,
                // FirstOrDefault yields null when no connection matches.
                connection = conName == null
                    ? mongoDbContext.Connections.First()
                    : mongoDbContext.Connections.FirstOrDefault(c => c.Name == conName.ConnectionName);
                var collectionName = GetType().GetCustomAttributes(typeof(MongoCollectionNameAttribute), true)
                    .FirstOrDefault() as MongoCollectionNameAttribute;

                // Connection can only be null here when a name was given, so conName is non-null
                // inside this branch.
                if (connection == null)
                {
                    throw new Exception("Connection " + conName.ConnectionName + " not defined in configuration.");
                }

                if (collectionName == null)
                {
                    throw new Exception("Collection name not specified for the entity.");
                }

                var client = MongoClientPool.GetClient(connection.Server);
                database = client.GetDatabase(connection.Database);

                _collection = database.GetCollection<T>(collectionName.CollectionName);
                _collectionName = collectionName.CollectionName;
            }
            // Index creation runs on every construction of a repository, so each new instance
            // sends index-creation requests to the server.
            CreateIndices();
            CreateFullTextIndex();

            // Changelog-Collection immer anlegen; ob tatsächlich geschrieben wird,
            // prüft der Record über die ChangeLogSetting der Connection.
            _changeLog = database.GetCollection<ChangeLogEntry>("ChangeLog");
        }

        /// <summary>Wirft, wenn das Repository per ReadOnly-Schalter schreibgeschützt ist.</summary>
        private void EnsureWritable()
        {
            // Every write path calls this first, so a read-only repository throws before any hook,
            // ID assignment or server call happens.
            if (IsReadOnly)
                throw new RepositoryReadOnlyException(GetType().Name, _readOnlyReason);
        }



        /// <summary>
        /// Findet ein Entität anhand der angegebenen ID und zusätzlicher Filterkriterien.
        /// </summary>
        /// <param name="id">Die ID der zu findenden Entität.</param>
        /// <param name="getDeleted">Gibt an, ob auch gelöschte Entitäten abgerufen werden sollen.</param>
        /// <returns>Die gefundene Entität oder null, falls nicht gefunden.</returns>
        public T Find(TId id, bool getDeleted = true)
        {
            // With hard deletion the Deleted flag is never set, so the extra Deleted filter is
            // skipped and every stored document is returned.
            if (connection.DeleteFinally) getDeleted = true;

            var filter = Builders<T>.Filter.Eq(entity => entity.Id, id);
            if (!getDeleted)
            {
                filter &= Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            }

            return _collection.Find(filter).FirstOrDefault();
        }
        public async Task<T> FindAsync(TId id, bool getDeleted = true)
        {
            if (connection.DeleteFinally) getDeleted = true;

            var filter = Builders<T>.Filter.Eq(entity => entity.Id, id);
            if (!getDeleted) filter &= Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            return await _collection.Find(filter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Unlike Find and FindByIdAsync, this overload excludes soft-deleted entities by default.
        /// </summary>
        public T FindById(TId id, bool getDeleted = false)
        {
            if (connection.DeleteFinally) getDeleted = true;

            // Den FilterDefinitionBuilder für die Entitäten erstellen
            FilterDefinition<T> filter = Builders<T>.Filter.Eq(entity => entity.Id, id);

            // Wenn nicht auch gelöschte Entitäten abgerufen werden sollen
            if (!getDeleted)
            {
                // Filter anpassen, um nur nicht gelöschte Entitäten abzurufen
                filter &= Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            }

            // Die Entität mit der gegebenen ID finden und zurückgeben
            return _collection.Find(filter).FirstOrDefault();
        }



        public async Task<T> FindByIdAsync(TId id, bool getDeleted = true)
        {
            try
            {
                if (connection.DeleteFinally) getDeleted = true;

                FilterDefinition<T> filter = Builders<T>.Filter.Eq(entity => entity.Id, id);
                if (!getDeleted) filter &= Builders<T>.Filter.Eq(entity => entity.Deleted, false);
                return await _collection.Find(filter).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException; only the message is prefixed
                // with the ID.
                throw new Exception($"Fehler beim Finden der Entity mit ID {id}: {ex.Message}", ex);
            }
        }
        /// <summary>
        /// Findet Entitäten, die den angegebenen Filterkriterien entsprechen.
        /// </summary>
        /// <param name="filter">Der Filterausdruck für die Entitäten.</param>
        /// <param name="getDeleted">Gibt an, ob auch gelöschte Entitäten abgerufen werden sollen.</param>
        /// <returns>Eine Aufzählung von Entitäten, die den Filterkriterien entsprechen.</returns>

        public IEnumerable<T> Find(Expression<Func<T, bool>> filter, bool getDeleted = true)
        {
            if(connection.DeleteFinally) getDeleted = true;

            var fluentFilter = Builders<T>.Filter.Where(filter);
            if (!getDeleted)
            {
                fluentFilter = fluentFilter & Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            }
            // ToEnumerable streams from the server cursor while the caller iterates, whereas the
            // async variants load everything into a list first.
            return _collection.Find(fluentFilter).ToEnumerable();
        }

        public async Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> filter, bool getDeleted = true)
        {
            if (connection.DeleteFinally) getDeleted = true;

            var fluentFilter = Builders<T>.Filter.Where(filter);
            if (!getDeleted)
            {
                fluentFilter = fluentFilter & Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            }
            return await _collection.Find(fluentFilter).ToListAsync();
        }

        public IEnumerable<T> Find(FilterDefinition<T> filter, bool getDeleted = true)
        {
            if (connection.DeleteFinally) getDeleted = true;

            if (!getDeleted)
            {
                filter = filter & Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            }
            return _collection.Find(filter).ToEnumerable();
        }

        public async Task<IEnumerable<T>> FindAsync(FilterDefinition<T> filter, bool getDeleted = true)
        {
            if (connection.DeleteFinally) getDeleted = true;

            if (!getDeleted)
            {
                filter = filter & Builders<T>.Filter.Eq(entity => entity.Deleted, false);
            }
            return await _collection.Find(filter).ToListAsync();
        }

        public IEnumerable<T> GetAll(bool getDeleted = true)
        {
            if (connection.DeleteFinally) getDeleted = true;

            // getDeleted=false selects only documents whose Deleted flag is false; getDeleted=true
            // selects every document.
            return !getDeleted ? _collection.Find(x => !x.Deleted).ToEnumerable() : _collection.Find(x=>true).ToEnumerable();
        }

        public async Task<IEnumerable<T>> GetAllAsync(bool getDeleted = true)
        {
            if (connection.DeleteFinally) getDeleted = true;

            return !getDeleted ? await _collection.Find(x => !x.Deleted).ToListAsync() : await _collection.Find(x => true).ToListAsync();
        }
        /// <summary>
        /// Fügt eine neue Entität zur Datenbank hinzu.
        /// </summary>
        /// <param name="entity">Die einzufügende Entität.</param>
        /// <returns>Die eingefügte Entität.</returns>
        public T Insert(T entity)
        {
            EnsureWritable();

            // An ID counts as missing when it is null, the default of TId, or an empty string. The
            // empty-string check can only match when TId is string.
            if (entity.Id == null || entity.Id.Equals(default(TId)) || entity.Id.Equals(string.Empty))
            {
                // Repositories marked ManualID refuse to assign IDs themselves and require the
                // caller to set one.
                if (this.HasAttribute(typeof(ManualID))) throw new Exception("ID muss angegeben werden");
                if (typeof(TId) == typeof(int))
                {
                    // A new int ID is the highest stored ID plus one, or 1 for an empty
                    // collection. For example, with stored IDs 3 and 7 the new ID is 8.
                    int newId = _collection.Find(e => true).Any()
                        ? Convert.ToInt32(_collection.AsQueryable().OrderByDescending(e => e.Id).First().Id) + 1
                        : 1;
                    entity.Id = (TId)(object)newId;
                }
                else if (typeof(TId) == typeof(long))
                {
                    // For long IDs an empty collection starts at 0 rather than 1; otherwise it is
                    // the highest stored ID plus one.
                    long newId = _collection.Find(e => true).Any()
                        ? Convert.ToInt64(_collection.AsQueryable().OrderByDescending(e => e.Id).First().Id) + 1
                        : 0;
                    entity.Id = (TId)(object)newId;
                }
                else if (typeof(TId) == typeof(string))
                {
                    // string IDs get the text form of a freshly generated ObjectId, so no server
                    // read is needed.
                    entity.Id = (TId)(object)ObjectId.GenerateNewId().ToString();
                }
                else if (typeof(TId) == typeof(BsonObjectId))
                {
                    entity.Id = (TId)(object)new BsonObjectId(ObjectId.GenerateNewId());
                }
                else
                {
                    throw new InvalidOperationException("Unsupported ID type.");
                }
            }

            // OnUpsert beim Insert aufrufen
            entity.OnUpsert();
            entity.OnInsert();
            entity.Inserted = DateTime.Now;
            entity.Updated = DateTime.Now;
            entity.EntityChanged = DateTime.Now;

            // Changelog: Insert festhalten (wenn Changelog aktiv ist)
            ChangeLogSchreiben(entity, ChangeLogAction.Insert, null);

            _collection.InsertOne(entity);
            return entity;
        }
        /// <summary>
        /// Fügt eine neue Entität asynchron zur Datenbank hinzu.
        /// </summary>
        /// <param name="entity">Die einzufügende Entität.</param>
        /// <returns>Die eingefügte Entität.</returns>
        public async Task<T> InsertAsync(T entity)
        {
            EnsureWritable();

            if (entity.Id == null || entity.Id.Equals(default(TId)) || entity.Id.Equals(string.Empty))
            {
                if (this.HasAttribute(typeof(ManualID))) throw new Exception("ID muss angegeben werden");

                if (typeof(TId) == typeof(int))
                {
                    int newId = await _collection.Find(e => true).AnyAsync()
                        ? Convert.ToInt32(_collection.AsQueryable().OrderByDescending(e => e.Id).First().Id) + 1
                        : 1;
                    entity.Id = (TId)(object)newId;
                }
                else if (typeof(TId) == typeof(long))
                {
                    long newId = await _collection.Find(e => true).AnyAsync()
                        ? Convert.ToInt64(_collection.AsQueryable().OrderByDescending(e => e.Id).First().Id) + 1
                        : 0;
                    entity.Id = (TId)(object)newId;
                }
                else if (typeof(TId) == typeof(string))
                {
                    entity.Id = (TId)(object)ObjectId.GenerateNewId().ToString();
                }
                else if (typeof(TId) == typeof(BsonObjectId))
                {
                    entity.Id = (TId)(object)new BsonObjectId(ObjectId.GenerateNewId());
                }
                else
                {
                    throw new InvalidOperationException("Unsupported ID type.");
                }
            }

            entity.OnUpsert();
            entity.OnInsert();
            entity.Inserted = DateTime.Now;
            entity.Updated = DateTime.Now;
            entity.EntityChanged = DateTime.Now;

            // Changelog: Insert festhalten (wenn Changelog aktiv ist)
            await ChangeLogSchreibenAsync(entity, ChangeLogAction.Insert, null);

            await _collection.InsertOneAsync(entity);
            return entity;
        }


        #region Upsert
        public T Upsert(T entity)
        {
            EnsureWritable();

            // getDeleted is passed as true so a soft-deleted document with the same ID is updated
            // rather than inserted a second time.
            if (Find(entity.Id, true) != null)
                return Update(entity);
            else
                return Insert(entity);
        }

        public async Task<T> UpsertAsync(T entity)
        {
            EnsureWritable();

            // Same rule as Upsert: existing soft-deleted documents count as present and take the
            // update path.
            if (await FindAsync(entity.Id, true) != null)
                return await UpdateAsync(entity);
            else
                return await InsertAsync(entity);
        }

        /// <summary>
        /// Vergleicht die Entity mit dem aktuellen Stand in der DB. Ignoriert werden alle
        /// Felder, die nichts am Inhalt bedeuten (siehe _nichtInhaltsFelder).
        /// </summary>
        private bool HatSichInhaltGeaendert(T entity, T? gespeichert)
        {
            // No stored version means everything is new, so this always counts as a change.
            if (gespeichert == null) return true;
            return ErmittleAenderungen(entity, gespeichert).Count > 0;
        }

        /// <summary>
        /// Felder, die beim Änderungsvergleich übergangen werden - technische Zeitstempel
        /// und abgeleitete Suchfelder ändern nichts am Inhalt.
        /// </summary>
        private static readonly HashSet<string> _nichtInhaltsFelder = new HashSet<string>
        {
            nameof(MongoEntity<TId>.Updated),
            nameof(MongoEntity<TId>.EntityChanged),
            nameof(MongoEntity<TId>.FullTextSearchData)
        };

        /// <summary>
        /// Ermittelt die geänderten Felder zwischen Entity und dem gespeicherten Stand.
        /// Vergleich über die BSON-Darstellung - erfasst damit auch verschachtelte
        /// Objekte/Listen (als JSON-artiger Text). Technische Felder sind ausgespart.
        /// </summary>
        private List<ChangeLogField> ErmittleAenderungen(T entity, T? gespeichert)
        {
            var felder = new List<ChangeLogField>();
            if (gespeichert == null) return felder;

            // Both sides are compared as BSON documents, so nested objects and lists are compared
            // by value rather than by reference.
            var neu = entity.ToBsonDocument();
            var alt = gespeichert.ToBsonDocument();

            // The ignored fields are removed from both documents so that changed timestamps or
            // search text alone never produce a difference.
            foreach (var ignoriert in _nichtInhaltsFelder)
            {
                neu.Remove(ignoriert);
                alt.Remove(ignoriert);
            }

            // The union of field names from both sides is used, so fields that were added or
            // removed are also detected.
            var namen = neu.Names.Concat(alt.Names).Distinct();
            foreach (var name in namen)
            {
                // A field missing on one side is treated as BSON null, so an absent field and an
                // explicit null compare as equal and are not reported.
                var neuWert = neu.Contains(name) ? (BsonValue)neu[name] : BsonNull.Value;
                var altWert = alt.Contains(name) ? (BsonValue)alt[name] : BsonNull.Value;

                // BsonValue equality compares values, not instances; equal fields are skipped.
                if (neuWert == altWert) continue;

                felder.Add(new ChangeLogField
                {
                    Feld = name,
                    Alt = ChangeLogEntry.WertKuerzen(BsonWertAlsText(altWert)),
                    Neu = ChangeLogEntry.WertKuerzen(BsonWertAlsText(neuWert))
                });
            }

            return felder;
        }

        private static string BsonWertAlsText(BsonValue wert)
        {
            // Null and BSON null both become an empty string, so a removed field shows up with an
            // empty old or new text.
            if (wert == null || wert.IsBsonNull) return string.Empty;
            // Strings are taken as-is without quotes, while other values use their BSON text form,
            // for example 42 or a JSON-like text for documents.
            return wert.IsString ? wert.AsString : wert.ToString();
        }
        #endregion
        #region Änderungsverlauf (Changelog)

        /// <summary>
        /// Einstellung des Changelogs - an der Connection gesetzt. Ist keine da, wird
        /// nichts protokolliert (kein Opt-out am Repository).
        /// </summary>
        private ChangeLogSetting ChangeLogEinstellung
            => connection?.GetChangeLogSetting(_collectionName);

        /// <summary>
        /// Richtet die Indizes der Changelog-Collection einmalig ein.
        /// </summary>
        private void ChangeLogIndizesAnlegen()
        {
            // The flag is set before the attempt, so a failed index creation is not retried for
            // the lifetime of this instance.
            if (_changeLogIndizesGeprueft) return;
            _changeLogIndizesGeprueft = true;

            try
            {
                var ib = Builders<ChangeLogEntry>.IndexKeys;
                // The first index serves the per-entity history query with its Collection/EntityId
                // filter and newest-first sort; the second serves a history over all collections
                // sorted by time.
                _changeLog.Indexes.CreateMany(new[]
                {
                    // Verlauf zu einer Entity: Filter auf Collection+EntityId, Sortierung nach Zeit
                    new CreateIndexModel<ChangeLogEntry>(
                        ib.Ascending(x => x.Collection).Ascending(x => x.EntityId).Descending(x => x.Zeitpunkt)),
                    // Gesamt-Verlauf DIESER Connection (alle Repositories, geteilter Log)
                    new CreateIndexModel<ChangeLogEntry>(ib.Descending(x => x.Zeitpunkt))
                });
            }
            catch
            {
                // Indizes sind Best-Effort - das Protokollieren selbst soll nicht scheitern
            }
        }

        /// <summary>
        /// Schreibt einen Changelog-Eintrag (synchron). Fehler werden abgefangen -
        /// ein Mitlog-Fehler darf den eigentlichen Schreibvorgang nicht abbrechen.
        /// </summary>
        private void ChangeLogSchreiben(T entity, ChangeLogAction aktion, List<ChangeLogField> felder)
        {
            // A null entry means there is nothing to log, and the method then returns without
            // touching the log collection.
            var eintrag = ChangeLogEintragBauen(entity, aktion, felder);
            if (eintrag == null) return;

            try
            {
                // Index setup, the insert and the trimming are all inside the catch, so a logging
                // failure never reaches the caller's write.
                ChangeLogIndizesAnlegen();
                _changeLog.InsertOne(eintrag);
                // Trimming runs after the insert so the new entry is counted against the limit.
                ChangeLogDeckeln(eintrag.EntityId);
            }
            catch { }
        }

        /// <summary>
        /// Schreibt einen Changelog-Eintrag (asynchron). Try/catch analog zur
        /// synchronen Version.
        /// </summary>
        private async Task ChangeLogSchreibenAsync(T entity, ChangeLogAction aktion, List<ChangeLogField> felder)
        {
            var eintrag = ChangeLogEintragBauen(entity, aktion, felder);
            if (eintrag == null) return;

            try
            {
                ChangeLogIndizesAnlegen();
                await _changeLog.InsertOneAsync(eintrag);
                await ChangeLogDeckelnAsync(eintrag.EntityId);
            }
            catch { }
        }

        /// <summary>
        /// Baut den Eintrag - null, wenn der Changelog für diese Connection/Collection
        /// nicht aktiv ist oder nichts zu protokollieren ist
        /// (Update ohne erkannte Änderung).
        /// </summary>
        private ChangeLogEntry ChangeLogEintragBauen(T entity, ChangeLogAction aktion, List<ChangeLogField> felder)
        {
            // Without a changelog setting for this collection, no entries are built for any
            // action.
            if (ChangeLogEinstellung == null) return null;
            // Updates without detected field changes produce no entry, so saving an unchanged
            // entity leaves the history untouched.
            if (aktion == ChangeLogAction.Update && (felder == null || felder.Count == 0)) return null;

            try
            {
                // The ID is converted to a BsonValue so the entry can store IDs of any supported
                // TId type in one field.
                return ChangeLogEntry.Erzeuge(_collectionName, BsonValue.Create(entity.Id), aktion, felder);
            }
            catch
            {
                return null; // EntityId konnte nicht serialisiert werden
            }
        }

        private FilterDefinition<ChangeLogEntry> ChangeLogFilter(BsonValue entityId)
            => Builders<ChangeLogEntry>.Filter.Eq(x => x.Collection, _collectionName)
               & Builders<ChangeLogEntry>.Filter.Eq(x => x.EntityId, entityId);

        /// <summary>
        /// Hält die Anzahl Einträge pro Entity im Limit der Connection - die ältesten
        /// (nach Zeitpunkt) werden gelöscht.
        /// </summary>
        private void ChangeLogDeckeln(BsonValue entityId)
        {
            // A limit of zero or less, or no setting at all, keeps an unlimited history.
            var max = ChangeLogEinstellung?.MaxEntries ?? 0;
            if (max <= 0) return;

            // The newest entries up to the limit are skipped and the rest are deleted. For
            // example, with MaxEntries 3 and 5 entries, the 3 newest stay and the 2 oldest are
            // removed.
            var zuAlt = _changeLog.Find(ChangeLogFilter(entityId))
                .SortByDescending(x => x.Zeitpunkt)
                .Skip(max).Project(x => x.Id).ToList();

            if (zuAlt.Count > 0)
                _changeLog.DeleteMany(Builders<ChangeLogEntry>.Filter.In(x => x.Id, zuAlt));
        }

        private async Task ChangeLogDeckelnAsync(BsonValue entityId)
        {
            var max = ChangeLogEinstellung?.MaxEntries ?? 0;
            if (max <= 0) return;

            var zuAlt = await _changeLog.Find(ChangeLogFilter(entityId))
                .SortByDescending(x => x.Zeitpunkt)
                .Skip(max).Project(x => x.Id).ToListAsync();

            if (zuAlt.Count > 0)
                await _changeLog.DeleteManyAsync(Builders<ChangeLogEntry>.Filter.In(x => x.Id, zuAlt));
        }

        /// <summary>
        /// Änderungsverlauf einer Entity, neueste zuerst.
        /// </summary>
        public List<ChangeLogEntry> GetChangeLog(TId id)
        {
            // The ID is converted the same way as when the entry was written, otherwise the
            // EntityId filter would not match.
            return _changeLog.Find(ChangeLogFilter(BsonValue.Create(id)))
                .SortByDescending(x => x.Zeitpunkt).ToList();
        }

        public async Task<List<ChangeLogEntry>> GetChangeLogAsync(TId id)
        {
            return await _changeLog.Find(ChangeLogFilter(BsonValue.Create(id)))
                .SortByDescending(x => x.Zeitpunkt).ToListAsync();
        }

        /// <summary>
        /// true, wenn für diese Collection ein Changelog geführt wird.
        /// </summary>
        public bool LogsChanges => ChangeLogEinstellung != null;

        #endregion

        public T Update(T entity)
        {
            EnsureWritable();

            // The stored version is read before the hooks run, so the comparison sees the state
            // before this update.
            var vorher = _collection.Find(e => e.Id.Equals(entity.Id)).FirstOrDefault();

            // OnUpsert & OnUpdate beim Update aufrufen
            entity.OnUpsert();
            entity.OnUpdate();
            // Updated is always refreshed, even when no content changed.
            entity.Updated = DateTime.Now;

            // EntityChanged (Inhaltsversion für lokales Caching) nur setzen, wenn sich wirklich Inhalt geändert hat.
            // Rein technische Feldänderungen (Updated, EntityChanged, FullTextSearchData) zählen NICHT als Inhaltsänderung.
            var felder = ErmittleAenderungen(entity, vorher);
            // EntityChanged is set only when there is no stored version or when content fields
            // differ; otherwise it keeps the value the passed entity already carries.
            if (vorher == null || felder.Count > 0)
                entity.EntityChanged = DateTime.Now;

            // Only the content differences found above are logged, and an empty list produces no
            // entry.
            ChangeLogSchreiben(entity, ChangeLogAction.Update, felder);

            // ReplaceOne is called without the upsert option, so an ID that is not stored results
            // in no document being written.
            _collection.ReplaceOne(e => e.Id.Equals(entity.Id), entity);
            return entity;
        }

        /// <summary>
        /// Aktualisiert eine Entität asynchron in der Datenbank.
        /// </summary>
        /// <param name="entity">Die zu aktualisierende Entität.</param>
        /// <returns>Die aktualisierte Entität.</returns>
        public async Task<T> UpdateAsync(T entity)
        {
            EnsureWritable();

            var vorher = await _collection.Find(e => e.Id.Equals(entity.Id)).FirstOrDefaultAsync();

            entity.OnUpsert();
            entity.OnUpdate();
            entity.Updated = DateTime.Now;

            // EntityChanged (Inhaltsversion für lokales Caching) nur setzen, wenn sich wirklich Inhalt geändert hat.
            // Rein technische Feldänderungen (Updated, EntityChanged, FullTextSearchData) zählen NICHT als Inhaltsänderung.
            var felder = ErmittleAenderungen(entity, vorher);
            if (vorher == null || felder.Count > 0)
                entity.EntityChanged = DateTime.Now;

            await ChangeLogSchreibenAsync(entity, ChangeLogAction.Update, felder);

            await _collection.ReplaceOneAsync(e => e.Id.Equals(entity.Id), entity);
            return entity;
        }
        /// <summary>
        /// Löscht eine Entität anhand der angegebenen ID mit Soft Delete
        /// Einstellung in der Mongo.Connect.
        /// </summary>
        /// <param name="entity">Die Id der zu löschenden Entität.</param>
        public void DeleteById(TId Id)
        {
            EnsureWritable();

            // Find defaults to getDeleted=true, so an already soft-deleted entity is found and
            // updated again.
            var entity = Find(Id);
            // OnDelete runs before the deletion kind is chosen, so it fires for both soft and hard
            // deletion.
            entity.OnDelete(); // OnDelete beim Löschen aufrufen

            if (!connection.DeleteFinally)
            {
                // --- SOFT DELETE ---
                // 1. Property finden: Das mit [DeletedFlag] markierte ODER notfalls das mit dem Namen "Deleted"
                var deleteProperty = typeof(T).GetProperties()
                    .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool))
                    ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");

                if (deleteProperty != null)
                {
                    // 2. Wert auf true setzen
                    deleteProperty.SetValue(entity, true);

                    // 3. In der DB aktualisieren (und den Inhaltslog schreiben lassen)
                    Update(entity);
                }
                else
                {
                    throw new InvalidOperationException("Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
                }
            }
            else
            {
                // --- HARD DELETE ---
                _collection.DeleteOne(x => x.Id.Equals(entity.Id));
            }
        }
        /// <summary>
        /// Löscht eine Entität anhand der angegebenen ID mit Soft Delete
        /// Einstellung in der Mongo.Connect asynchron aus der Datenbank.
        /// </summary>
        /// <param name="entity">Die Id der zu löschenden Entität.</param>
        public async Task DeleteByIdAsync(TId Id)
        {
            EnsureWritable();

            // FindAsync defaults to getDeleted=true, matching the synchronous DeleteById.
            var entity = await FindAsync(Id);
            entity.OnDelete(); // OnDelete beim Löschen aufrufen

            if (!connection.DeleteFinally)
            {
                // --- SOFT DELETE ---
                var deleteProperty = typeof(T).GetProperties()
                    .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool))
                    ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");

                if (deleteProperty != null)
                {
                    deleteProperty.SetValue(entity, true);
                    await UpdateAsync(entity);
                }
                else
                {
                    throw new InvalidOperationException("Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
                }
            }
            else
            {
                // --- HARD DELETE ---
                await _collection.DeleteOneAsync(x => x.Id.Equals(entity.Id));
            }
        }
        /// <summary>
        /// Löscht eine Entität direkt aus dem übergebenen Objekt mit Soft Delete
        /// Einstellung in der Mongo.Connect.
        /// </summary>
        /// <param name="entity">Das Entity-Objekt, dessen Id genutzt wird.</param>
        public void Delete(T entity)
        {
            EnsureWritable();
            // The passed object is modified in place: its flag is set and Update writes the full
            // object back to the store.
            entity.OnDelete(); // OnDelete beim Löschen aufrufen

            if (!connection.DeleteFinally)
            {
                // --- SOFT DELETE ---
                var deleteProperty = typeof(T).GetProperties()
                    .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool))
                    ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");

                if (deleteProperty != null)
                {
                    try
                    {
                        deleteProperty.SetValue(entity, true);
                        Update(entity);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                }
                else
                {
                    throw new InvalidOperationException("Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
                }
            }
            else
            {
                // --- HARD DELETE ---
                _collection.DeleteOne(x => x.Id.Equals(entity.Id));
            }
        }
        /// <summary>
        /// Löscht eine Entität asynchron direkt aus dem übergebenen Objekt mit Soft Delete
        /// Einstellung in der Mongo.Connect.
        /// </summary>
        /// <param name="entity">Das Entity-Objekt, dessen Id genutzt wird.</param>
        public async Task DeleteAsync(T entity)
        {
            EnsureWritable();
            entity.OnDelete(); // OnDelete beim Löschen aufrufen

            if (!connection.DeleteFinally)
            {
                // --- SOFT DELETE ---
                var deleteProperty = typeof(T).GetProperties()
                    .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool))
                    ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");

                if (deleteProperty != null)
                {
                    try
                    {
                        deleteProperty.SetValue(entity, true);
                        await UpdateAsync(entity);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                {
                    throw new InvalidOperationException("Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
                }
            }
            else
            {
                // --- HARD DELETE ---
                await _collection.DeleteOneAsync(x => x.Id.Equals(entity.Id));
            }
        }



        /// <summary>
        /// Löscht alle Entitäten, die dem angegebenen Filter entsprechen.
        /// </summary>
        /// <param name="filter">Der Filterausdruck für die Entitäten.</param>
        public bool DeleteMany(Expression<Func<T, bool>> filter)
        {
            EnsureWritable();

            // Find includes soft-deleted documents by default, so already-deleted matches are
            // updated again and count towards the result.
            var entities = Find(filter).ToList(); // Entitäten abfragen
            // False means that nothing matched the filter; no hook has run at that point.
            if (!entities.Any())
            {
                return false; // Keine Entitäten gefunden
            }

            if (!connection.DeleteFinally)
            {
                // --- SOFT DELETE (Multiple) ---
                var deleteProperty = typeof(T).GetProperties()
                    .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool))
                    ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");

                if (deleteProperty != null)
                {
                    foreach (var entity in entities)
                    {
                        entity.OnDelete(); // OnDelete beim Löschen aufrufen
                        deleteProperty.SetValue(entity, true);
                        // One read and one replace per entity, so cost grows with the number of
                        // matches, and every entity receives its own changelog entry.
                        Update(entity); // Jede Entität einzeln in der DB updaten
                    }
                    return true;
                }
                else
                {
                    throw new InvalidOperationException("Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
                }
            }
            else
            {
                // --- HARD DELETE (Multiple) ---
                foreach (var entity in entities)
                {
                    // The hooks run on the objects read earlier; the delete itself below goes by
                    // the filter, not by this list.
                    entity.OnDelete(); // OnDelete beim Löschen aufrufen
                }

                // Den FilterDefinitionBuilder für die Entitäten erstellen
                var filterDefinition = Builders<T>.Filter.Where(filter);

                // Die Löschoperation ausführen und das Ergebnis zurückgeben
                var result = _collection.DeleteMany(filterDefinition);
                // True only when at least one document was actually removed.
                return result.DeletedCount > 0;
            }
        }

        /// <summary>
        /// Asynchron löscht alle Entitäten, die dem angegebenen Filter entsprechen.
        /// </summary>
        /// <param name="filter">Der Filterausdruck für die Entitäten.</param>
        /// <returns>True, wenn Entitäten gelöscht wurden, andernfalls false.</returns>
        public async Task<bool> DeleteManyAsync(Expression<Func<T, bool>> filter)
        {
            EnsureWritable();

            // Same read-then-process pattern as the synchronous DeleteMany, including soft-deleted
            // matches.
            var entities = (await FindAsync(filter)).ToList();
            if (!entities.Any())
            {
                return false;
            }

            if (!connection.DeleteFinally)
            {
                // --- SOFT DELETE (Multiple) ---
                var deleteProperty = typeof(T).GetProperties()
                    .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool))
                    ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");

                if (deleteProperty != null)
                {
                    foreach (var entity in entities)
                    {
                        entity.OnDelete();
                        deleteProperty.SetValue(entity, true);
                        await UpdateAsync(entity); // Update jedes einzeln via Helper
                    }
                    return true;
                }
                else
                {
                    throw new InvalidOperationException("Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
                }
            }
            else
            {
                // --- HARD DELETE (Multiple) ---
                foreach (var entity in entities)
                {
                    entity.OnDelete();
                }

                var filterDefinition = Builders<T>.Filter.Where(filter);
                var result = await _collection.DeleteManyAsync(filterDefinition);
                return result.DeletedCount > 0;
            }
        }



        /// <summary>
        /// Erstellt eine neue Entität.
        /// </summary>
        /// <returns>Die neu erstellte Entität.</returns>
        public T CreateNew()
        {
            // T must have a public parameterless constructor, otherwise Activator throws at
            // runtime.
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Erstellt asynchron eine neue Entität.
        /// </summary>
        /// <returns>Die neu erstellte Entität.</returns>
        public Task<T> CreateNewAsync()
        {
            return Task.FromResult(Activator.CreateInstance<T>());
        }

        public void CreateIndices()
        {
            // Sammeln Sie alle Feldinformationen aus der zugeordneten Collection T
            var indexDefinitions = new Dictionary<string, List<(PropertyInfo property, MongoIndexAttribute attribute)>>();

            foreach (var property in typeof(T).GetProperties())
            {
                var attribute = property.GetCustomAttribute<MongoIndexAttribute>();
                if (attribute != null)
                {
                    if (!indexDefinitions.ContainsKey(attribute.Name))
                    {
                        indexDefinitions[attribute.Name] = new List<(PropertyInfo, MongoIndexAttribute)>();
                    }

                    indexDefinitions[attribute.Name].Add((property, attribute));
                }
            }

            var createIndexModels = new List<CreateIndexModel<T>>();

            // Erstellen Sie Indizes basierend auf den gesammelten Informationen
            foreach (var indexGroup in indexDefinitions)
            {
                // Key order within a compound index follows Priority ascending. For example,
                // priorities 2 and 1 produce keys in the order of the priority-1 property first.
                var orderedProperties = indexGroup.Value.OrderBy(x => x.attribute.Priority);
                var indexKeys = new IndexKeysDefinition<T>[orderedProperties.Count()];
                // A single property marked Unique makes the whole compound index unique.
                bool isUnique = orderedProperties.Any(x => x.attribute.Unique);

                int index = 0;
                foreach (var (property, _) in orderedProperties)
                {
                    // All keys are ascending; the attribute offers no direction.
                    indexKeys[index++] = Builders<T>.IndexKeys.Ascending(property.Name);
                }

                var combinedIndexDefinition = Builders<T>.IndexKeys.Combine(indexKeys);

                // The group name becomes the index name, so a changed key layout under an existing
                // name is rejected by the server instead of replacing the old index.
                var createIndexModel = new CreateIndexModel<T>(combinedIndexDefinition,
                                                               new CreateIndexOptions { Name = indexGroup.Key, Unique = isUnique });
                createIndexModels.Add(createIndexModel);
            }

            // Erstelle die Indizes synchron
            if (createIndexModels.Any())
            {
                this._collection.Indexes.CreateMany(createIndexModels);
            }
        }

        // Die asynchrone Index-Erstellung als separate Methode
        public async Task CreateIndicesAsync()
        {
            var indexDefinitions = new Dictionary<string, List<(PropertyInfo property, MongoIndexAttribute attribute)>>();

            foreach (var property in typeof(T).GetProperties())
            {
                var attribute = property.GetCustomAttribute<MongoIndexAttribute>();
                if (attribute != null)
                {
                    if (!indexDefinitions.ContainsKey(attribute.Name))
                    {
                        indexDefinitions[attribute.Name] = new List<(PropertyInfo, MongoIndexAttribute)>();
                    }

                    indexDefinitions[attribute.Name].Add((property, attribute));
                }
            }

            var createIndexModels = new List<CreateIndexModel<T>>();

            foreach (var indexGroup in indexDefinitions)
            {
                var orderedProperties = indexGroup.Value.OrderBy(x => x.attribute.Priority);
                var indexKeys = new IndexKeysDefinition<T>[orderedProperties.Count()];
                bool isUnique = orderedProperties.Any(x => x.attribute.Unique);

                int index = 0;
                foreach (var (property, _) in orderedProperties)
                {
                    indexKeys[index++] = Builders<T>.IndexKeys.Ascending(property.Name);
                }

                var combinedIndexDefinition = Builders<T>.IndexKeys.Combine(indexKeys);

                var createIndexModel = new CreateIndexModel<T>(combinedIndexDefinition,
                                                               new CreateIndexOptions { Name = indexGroup.Key, Unique = isUnique });
                createIndexModels.Add(createIndexModel);
            }

            // Erstelle die Indizes asynchron
            if (createIndexModels.Any())
            {
                await this._collection.Indexes.CreateManyAsync(createIndexModels);
            }
        }



        public List<T> FullTextSearch(List<string> suchbegriffe, bool useFullTextIndex = true, FilterDefinition<T> additionalFilter = null, bool getDeleted = true)
        {
            List<T> result = new List<T>();

            // 1. Fall: empty search -> all items (due to filtering)
            if (suchbegriffe.Count == 0)
            {
                // With no search terms, the result is every document, filtered only by the Deleted
                // flag; additionalFilter is not applied in this branch.
                var filter = Builders<T>.Filter.Where(x => getDeleted || !x.Deleted);
                result = this.Collection.Find(filter).ToList();
                return result;
            }

            // 2. Fall: fulltext search with data stored in property Fulltextsearchdata
            if (useFullTextIndex)
            {
                // These are the same properties that make up the text index, so the in-memory
                // check looks at the same content the server searched.
                var textProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                  .Where(p => Attribute.IsDefined(p, typeof(FullTextIndexAttribute)))
                                                  .ToArray();

                // A leading "!" marks a term to exclude. It is cut off and the term is handled
                // only in memory, because the text query below receives only the positive terms.
                var positive = suchbegriffe.Where(x => !x.StartsWith("!")).ToList();
                var negative = suchbegriffe.Where(x => x.StartsWith("!")).Select(x => x.Substring(1)).ToList();

                // 2. Build exact word search for phrases in quotation marks (MongoDB Text Index)
                string textQuery = string.Join(" ", positive.Select(z => z.Contains(" ") ? $"\"{z}\"" : z));

                FilterDefinition<T> filterDefinition = Builders<T>.Filter.Text(textQuery);

                if (!getDeleted)
                {
                    filterDefinition = filterDefinition & Builders<T>.Filter.Eq(x => x.Deleted, false);
                }
                if (additionalFilter != null)
                {
                    filterDefinition = Builders<T>.Filter.And(filterDefinition, additionalFilter);
                }

                // The server result is an OR-style text match; the AND and NOT rules are applied
                // afterwards in memory.
                result = this.Collection.Find(filterDefinition).ToList();

                // 3. Post-Process in Memory for Negation (e.g., !Gemeinschaft)
                result = result.Where(item =>
                {
                    // List-of-string properties are joined word by word, and other values use
                    // ToString, so the check sees a plain text of all indexed fields.
                    var content = string.Join(" ", textProperties.Select(prop =>
                    {
                        var val = prop.GetValue(item);
                        return (val is IEnumerable<string> list && !(val is string)) ? string.Join(" ", list) : (val?.ToString() ?? "");
                    })).ToUpperInvariant();

                    // Check if all positive terms are still present (AND)
                    bool positiveMatch = positive.All(p => content.Contains(p.ToUpperInvariant()));

                    // Check if no negative terms are present (NOT)
                    bool negativeMatch = negative.All(n => !content.Contains(n.ToUpperInvariant()));

                    return positiveMatch && negativeMatch;
                }).ToList();
            }
            else
            // 3. Fall: No Full Text Index: Word by word search in FullTextSearchData
            {
                // In the branch without a text index, "!" terms are not treated as exclusions;
                // they are searched literally including the exclamation mark.
                FilterDefinition<T> filter = Builders<T>.Filter.Empty;

                if (!getDeleted)
                {
                    filter = filter & Builders<T>.Filter.Eq(x => x.Deleted, false);
                }

                // Suche nach jedem einzelnen Suchbegriff
                foreach (var suchbegriff in suchbegriffe)
                {
                    // Escaping makes regex characters in user input match literally, for example
                    // "a.b" matches only "a.b".
                    var escapedSuchbegriff = Regex.Escape(suchbegriff); // Escape the search term
                    // Each term adds its own case-insensitive condition combined with AND, so all
                    // terms must occur in FullTextSearchData in any order.
                    filter = filter & Builders<T>.Filter.Regex(x => x.FullTextSearchData, new BsonRegularExpression(escapedSuchbegriff, "i")); // Add AND search for each term
                }

                result = this.Collection.Find(filter).ToList();
            }
            return result;
        }


        /// <summary>
        /// Builds the same filter as FullTextSearch without running it. Terms with "!" are dropped
        /// in text-index mode, because exclusion needs the in-memory pass that this method does not
        /// perform.
        /// </summary>
        public FilterDefinition<T> FullTextFilter(List<string> suchbegriffe, bool useFullTextIndex = true, bool getDeleted = true)
        {
            List<T> result = new List<T>();
            FilterDefinition<T> filter;

            // 1. Fall: Keine Suchbegriffe
            if (suchbegriffe.Count == 0)
            {
                // No terms means an empty filter, and the Deleted flag is not applied in this case
                // even when getDeleted is false.
                filter = Builders<T>.Filter.Empty; // No filter
            }
            // 2. Fall: Full-Text-Suche mit gespeicherten Daten im Property Fulltextsearchdata
            else if (useFullTextIndex)
            {
                var searchTerms = suchbegriffe.Where(x => !x.StartsWith("!")).ToList();

                // 2. Construct exact word search for MongoDB Text Index
                string textQuery = string.Join(" ", searchTerms.Select(z => z.Contains(" ") ? $"\"{z}\"" : z));
                FilterDefinition<T> filterDefinition = Builders<T>.Filter.Text(textQuery);

                if (!getDeleted)
                {
                    filterDefinition = filterDefinition & Builders<T>.Filter.Eq(x => x.Deleted, false);
                }

                filter = filterDefinition; // Return the filter

            }
            // 3. Fall: Nein Full-Text-Index: Wortweise-Suche in FullTextSearchData
            else
            {
                filter = Builders<T>.Filter.Empty; // No filter

                if (!getDeleted)
                {
                    filter = filter & Builders<T>.Filter.Eq(x => x.Deleted, false);
                }

                // Suche nach jedem einzelnen Suchbegriff
                foreach (var suchbegriff in suchbegriffe)
                {
                    var escapedSuchbegriff = Regex.Escape(suchbegriff); // Escape the search term
                    filter = filter & Builders<T>.Filter.Regex(x => x.FullTextSearchData, new BsonRegularExpression(escapedSuchbegriff, "i")); // Add AND search for each term
                }
            }

            return filter; // Return the filter
        }



        public async Task<List<T>> FullTextSearchAsync(List<string> suchbegriffe, bool useFullTextIndex = true, FilterDefinition<T> additionalFilter = null, bool getDeleted = true)
        {
            List<T> result = new List<T>();

            // 1. Case: Keine Suchbegriffe
            if (suchbegriffe.Count == 0)
            {
                // Same rules as the synchronous FullTextSearch: without terms, additionalFilter is
                // ignored.
                var filter = Builders<T>.Filter.Where(x => getDeleted || !x.Deleted);
                result = await this.Collection.Find(filter).ToListAsync(); // Use async operation
                return result;
            }

            // 2. Case: Full-Text-Suche with data stored in property Fulltextsearchdata
            if (useFullTextIndex)
            {
                var textProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                  .Where(p => Attribute.IsDefined(p, typeof(FullTextIndexAttribute)))
                                                  .ToArray();

                var positive = suchbegriffe.Where(x => !x.StartsWith("!")).ToList();
                var negative = suchbegriffe.Where(x => x.StartsWith("!")).Select(x => x.Substring(1)).ToList();

                // 2. Construct exact word search for MongoDB Text Index
                string textQuery = string.Join(" ", positive.Select(z => z.Contains(" ") ? $"\"{z}\"" : z));

                FilterDefinition<T> filterDefinition = Builders<T>.Filter.Text(textQuery);

                if (!getDeleted)
                {
                    filterDefinition = filterDefinition & Builders<T>.Filter.Eq(x => x.Deleted, false);
                }
                if (additionalFilter != null)
                {
                    filterDefinition = Builders<T>.Filter.And(filterDefinition, additionalFilter); // Combine with additional filter
                }

                result = await this.Collection.Find(filterDefinition).ToListAsync(); // Use async operation
                                                                                     // Post-Process in Memory for Negation
                result = result.Where(item =>
                {
                    var content = string.Join(" ", textProperties.Select(prop =>
                    {
                        var val = prop.GetValue(item);
                        return (val is IEnumerable<string> list && !(val is string)) ? string.Join(" ", list) : (val?.ToString() ?? "");
                    })).ToUpperInvariant();

                    // Check if all positive terms are still present (AND)
                    bool positiveMatch = positive.All(p => content.Contains(p.ToUpperInvariant()));

                    // Check if no negative terms are present (NOT)
                    bool negativeMatch = negative.All(n => !content.Contains(n.ToUpperInvariant()));

                    return positiveMatch && negativeMatch;
                }).ToList();

            }
            else
            // 3. Case: No Full Text Index: Word by word search in FullTextSearchData
            {
                FilterDefinition<T> filter = Builders<T>.Filter.Empty;

                if (!getDeleted)
                {
                    filter = filter & Builders<T>.Filter.Eq(x => x.Deleted, false);
                }

                // Suche nach jedem einzelnen Suchbegriff
                foreach (var suchbegriff in suchbegriffe)
                {
                    var escapedSuchbegriff = Regex.Escape(suchbegriff); // Escape the search term
                    filter = filter & Builders<T>.Filter.Regex(x => x.FullTextSearchData, new BsonRegularExpression(escapedSuchbegriff, "i")); // Add AND search for each term
                }

                result = await this.Collection.Find(filter).ToListAsync(); // Use async operation
            }
            return result;
        }
        /// <summary>
        /// Erstellt den Full-Text-Index für die Collection T (synchrone Version).
        /// Durchsucht alle Properties mit [FullTextIndex] und kombiniert sie in einem einzigen Text-Index.
        /// </summary>
        public void CreateFullTextIndex(bool drop = false)
        {
            var textProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                      .Where(p => Attribute.IsDefined(p, typeof(FullTextIndexAttribute)))
                                      .Select(p => p.Name)
                                      .ToArray();

            if (!textProperties.Any())
                return;

            var indexKeys = new Dictionary<string, object>();
            foreach (var prop in textProperties)
            {
                // All marked properties go into one combined text index, because a collection can
                // hold only one text index.
                indexKeys[prop] = "text";
            }

            // Rebuilding drops both indexes and rewrites every stored entity through Update, so
            // hooks, timestamps and changelog entries all apply to every document.
            if (drop)
            {
                this.Collection.Indexes.DropOne("FullTextIndex"); // Text-Index aus der Mongodb Datenbank löschen

                this.Collection.Indexes.DropOne("FullTextSearchData");

                // Only IDs are loaded up front; each entity is then read again and updated one by
                // one.
                var entityIds = this.Collection.Find(Builders<T>.Filter.Empty).Project(x => x.Id).ToList();

                foreach(var id in entityIds)
                {
                    // Find is called with getDeleted=true here, so soft-deleted entities also get
                    // their search data recomputed.
                    var entity = Find(id);
                    entity.UpdateFullTextSearchData();
                    Update(entity);
                }

                
            }

            // The fixed name lets a later rebuild drop exactly this index by name.
            var options = new CreateIndexOptions { Name = "FullTextIndex" };
            var indexModel = new CreateIndexModel<T>(new BsonDocument(indexKeys), options);
            this.Collection.Indexes.CreateOne(indexModel);

            var options2 = new CreateIndexOptions { Name = "FullTextSearchData" };
            
            // The ascending index on FullTextSearchData backs the regex search used when
            // useFullTextIndex is false.
            var indexModel2 = new CreateIndexModel<T>(Builders<T>.IndexKeys.Ascending("FullTextSearchData"), options2);

            this.Collection.Indexes.CreateOne(indexModel2);

        }

        /// <summary>
        /// Erstellt den Full-Text-Index für die Collection T (asynchrone Version).
        /// </summary>
        public async Task CreateFullTextIndexAsync(bool drop = false)
        {
            var textProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                      .Where(p => Attribute.IsDefined(p, typeof(FullTextIndexAttribute)))
                                      .Select(p => p.Name)
                                      .ToArray();

            if (!textProperties.Any())
                return;

            var indexKeys = new Dictionary<string, object>();
            foreach (var prop in textProperties)
            {
                indexKeys[prop] = "text";
            }

            if (drop)
            {
                 await this.Collection.Indexes.DropOneAsync("FullTextIndex"); // Verwenden Sie asynchrone Methode

                await this.Collection.Indexes.DropOneAsync("FullTextSearchData");


                var entityIds = await this.Collection.Find(Builders<T>.Filter.Empty).Project(x => x.Id).ToListAsync();

                foreach (var id in entityIds)
                {
                    // Each entity is read and updated individually, so the rebuild cost grows with
                    // the size of the collection.
                    var entity = await FindAsync(id);
                    entity.UpdateFullTextSearchData();
                    await UpdateAsync(entity);
                }
            }

            var options = new CreateIndexOptions { Name = "FullTextIndex" };
            var indexModel = new CreateIndexModel<T>(new BsonDocument(indexKeys), options);
            

            await this.Collection.Indexes.CreateOneAsync(indexModel); // Verwenden Sie asynchrone Methode

            var options2 = new CreateIndexOptions { Name = "FullTextSearchData" };
            var indexModel2 = new CreateIndexModel<T>(Builders<T>.IndexKeys.Ascending("FullTextSearchData"), options2);

            await this.Collection.Indexes.CreateOneAsync(indexModel2);
        }
        #region Batch-Operationen

        /// <summary>
        /// Fügt mehrere Entitäten in einem einzigen Datenbank-Roundtrip ein.
        /// Fehlende IDs werden genauso vergeben wie bei <see cref="Insert"/>.
        /// </summary>
        /// <param name="entities">Die einzufügenden Entitäten.</param>
        /// <param name="ordered">
        /// true (Standard): beim ersten Fehler bricht MongoDB ab (eine eventuelle Transaktion rollt zurück).
        /// false: jede Entität wird einzeln versucht, Fehler werden pro Eintrag erfasst.
        /// </param>
        /// <returns>Die eingefügten Entitäten (mit zugewiesenen IDs).</returns>
        /// <exception cref="MongoBulkWriteException{T}">Bei ordered=true, wenn einzelne Einträge fehlschlagen.</exception>
        public List<T> InsertMany(IEnumerable<T> entities, bool ordered = true)
        {
            EnsureWritable();
            // Unlike Insert, the batch path does not set EntityChanged and writes no changelog
            // entries.
            var list = PrepareForInsert(entities);
            // An empty input returns the empty list without contacting the server.
            if (!list.Any()) return list;

            // With ordered=true the server stops at the first failing document; with false it
            // tries all of them. In both cases failures surface as an exception after the call.
            _collection.InsertMany(list, new InsertManyOptions { IsOrdered = ordered });
            return list;
        }

        /// <summary>
        /// Asynchrone Variante von <see cref="InsertMany"/>.
        /// </summary>
        public async Task<List<T>> InsertManyAsync(IEnumerable<T> entities, bool ordered = true)
        {
            EnsureWritable();
            var list = PrepareForInsert(entities);
            if (!list.Any()) return list;

            await _collection.InsertManyAsync(list, new InsertManyOptions { IsOrdered = ordered });
            return list;
        }

        /// <summary>
        /// Ersetzt mehrere Entitäten über ihre Id in einem Roundtrip (zielgenaues Ersetzen ohne Upsert).
        /// Setzt am Entity-Objekt Updated; EntityChanged wird nicht verändert.
        /// Nicht vorhandene Ids werden NICHT neu angelegt.
        /// </summary>
        /// <returns>Das BulkWriteResult mit Anzahl der geänderten Dokumente.</returns>
        public BulkWriteResult<T> UpdateMany(IEnumerable<T> entities)
        {
            EnsureWritable();
            var models = PrepareReplaceModels(entities, isUpsert: false);
            // An empty input returns null rather than an empty result, so callers must handle
            // null.
            if (!models.Any()) return null;

            // Bulk replacement skips the change comparison, so EntityChanged stays as it is on
            // each object and no changelog entries are written.
            return _collection.BulkWrite(models);
        }

        /// <summary>
        /// Asynchrone Variante von <see cref="UpdateMany(IEnumerable{T})"/>.
        /// </summary>
        public async Task<BulkWriteResult<T>> UpdateManyAsync(IEnumerable<T> entities)
        {
            EnsureWritable();
            var models = PrepareReplaceModels(entities, isUpsert: false);
            if (!models.Any()) return null;

            return await _collection.BulkWriteAsync(models);
        }

        /// <summary>
        /// Aktualisiert alle Dokumente, die dem Filter entsprechen, mit der gegebenen Update-Definition.
        /// Es wird IMMER auch Updated auf die aktuelle Zeit gesetzt (MongoEntity kennt seine Collection
        /// nicht, daher wird der Zeitstempel in der Update-Definition ergänzt) - dies bewusst auf allen vier
        /// UpdateMany-Varianten (Predicate/Filter × sync/async), KEIN optionaler Parameter.
        /// Bei additivem Merge einer Teilmenge ist beim Aufrufer EntityChanged mitzuverwalten
        /// (setzen, wenn sich inhaltlich etwas ändert).
        /// </summary>
        /// <returns>Das UpdateResult mit Anzahl geänderter Dokumente.</returns>
        public UpdateResult UpdateMany(Expression<Func<T, bool>> filter, UpdateDefinition<T> update)
            => UpdateMany(Builders<T>.Filter.Where(filter), update);

        /// <summary>
        /// Asynchrone Variante von <see cref="UpdateMany(Expression{Func{T, bool}}, UpdateDefinition{T})"/>.
        /// </summary>
        public async Task<UpdateResult> UpdateManyAsync(Expression<Func<T, bool>> filter, UpdateDefinition<T> update)
            => await UpdateManyAsync(Builders<T>.Filter.Where(filter), update);

        /// <summary>
        /// Aktualisiert alle Dokumente, die dem <see cref="FilterDefinition{T}"/> entsprechen
        /// (z. B. mit <see cref="GetFullTextFilter"/>). Es wird IMMER auch Updated gesetzt -
        /// ohne optionalen Parameter, bewusst auf allen vier UpdateMany-Varianten konsistent
        /// (Predicate/Filter × sync/async). Bei additivem Merge einer Teilmenge muss der
        /// Aufrufer EntityChanged selbst setzen, sobald sich inhaltlich etwas ändert
        /// (rein technische Felder wie der Zeitstempel selbst zählen NICHT als Inhaltsänderung).
        /// </summary>
        public UpdateResult UpdateMany(FilterDefinition<T> filter, UpdateDefinition<T> update)
        {
            EnsureWritable();
            // Änderungsstempel immer mitführen - genau wie bei Update(entity). Die Entity-Klasse ist
            // generisch und kennt keine spezifische Collection, daher über die Update-Definition statt per Methodenparameter.
            update = update.Set(e => e.Updated, DateTime.Now);
            // Hooks, EntityChanged and the changelog are not involved here because no entity
            // objects are loaded.
            return _collection.UpdateMany(filter, update);
        }

        /// <summary>
        /// Asynchrone Variante von <see cref="UpdateMany(FilterDefinition{T}, UpdateDefinition{T})"/>.
        /// </summary>
        public async Task<UpdateResult> UpdateManyAsync(FilterDefinition<T> filter, UpdateDefinition<T> update)
        {
            EnsureWritable();
            update = update.Set(e => e.Updated, DateTime.Now);
            return await _collection.UpdateManyAsync(filter, update);
        }

        /// <summary>
        /// Fügt alle Entitäten ein, deren Id nicht existiert, und ersetzt die übrigen.
        /// Die Entscheidung trifft MongoDB pro Dokument auf Basis des _id-Indexes.
        /// </summary>
        /// <returns>Das BulkWriteResult (ModifiedCount vs. Upserts).</returns>
        public BulkWriteResult<T> UpsertMany(IEnumerable<T> entities)
        {
            EnsureWritable();
            var models = PrepareReplaceModels(entities, isUpsert: true);
            if (!models.Any()) return null;

            return _collection.BulkWrite(models);
        }

        /// <summary>
        /// Asynchrone Variante von <see cref="UpsertMany"/>.
        /// </summary>
        public async Task<BulkWriteResult<T>> UpsertManyAsync(IEnumerable<T> entities)
        {
            EnsureWritable();
            var models = PrepareReplaceModels(entities, isUpsert: true);
            if (!models.Any()) return null;

            return await _collection.BulkWriteAsync(models);
        }

        /// <summary>
        /// Löscht mehrere Entitäten in einem Roundtrip - Soft Delete oder Hard Delete entsprechend
        /// der Connection-Einstellung, wie <see cref="Delete(T)"/>.
        /// </summary>
        public bool DeleteMany(IEnumerable<T> entities)
        {
            EnsureWritable();
            // A null sequence throws, while an empty one returns false without a server call.
            var list = entities?.ToList() ?? throw new ArgumentNullException(nameof(entities));
            if (!list.Any()) return false;

            if (!connection.DeleteFinally)
            {
                // PrepareSoftDeleteModels throws before any write when the entity type has no
                // usable Deleted property, so nothing is written in that case.
                var models = PrepareSoftDeleteModels(list);
                var result = _collection.BulkWrite(models);
                // True when at least one document changed. Documents that are no longer stored are
                // not recreated and do not count.
                return result.ModifiedCount > 0;
            }
            else
            {
                // Hooks run for every passed entity, even for those that turn out not to exist on
                // the server.
                foreach (var entity in list) entity.OnDelete();

                var ids = list.Select(e => e.Id);
                // Deletion is by the IDs of the passed objects, not by their current content.
                var result = _collection.DeleteMany(Builders<T>.Filter.In(e => e.Id, ids));
                return result.DeletedCount > 0;
            }
        }

        /// <summary>
        /// Asynchrone Variante von <see cref="DeleteMany(IEnumerable{T})"/>.
        /// </summary>
        public async Task<bool> DeleteManyAsync(IEnumerable<T> entities)
        {
            EnsureWritable();
            var list = entities?.ToList() ?? throw new ArgumentNullException(nameof(entities));
            if (!list.Any()) return false;

            if (!connection.DeleteFinally)
            {
                var models = PrepareSoftDeleteModels(list);
                var result = await _collection.BulkWriteAsync(models);
                return result.ModifiedCount > 0;
            }
            else
            {
                foreach (var entity in list) entity.OnDelete();

                var ids = list.Select(e => e.Id);
                var result = await _collection.DeleteManyAsync(Builders<T>.Filter.In(e => e.Id, ids));
                return result.DeletedCount > 0;
            }
        }

        /// <summary>
        /// Direkter Entry-Point auf IMongoCollection.BulkWrite - für gemischte Operationen
        /// (Insert/Replace/Update/Delete in einem Roundtrip). Die WriteModels kommen
        /// von der aufrufenden Seite.
        /// </summary>
        public BulkWriteResult<T> BulkWrite(IEnumerable<WriteModel<T>> requests, BulkWriteOptions options = null)
        {
            EnsureWritable();
            if (requests == null) throw new ArgumentNullException(nameof(requests));
            // The requests go straight to the driver: no hooks, timestamps, ID assignment or
            // changelog apply, only the read-only check.
            return _collection.BulkWrite(requests, options);
        }

        /// <summary>
        /// Asynchrone Variante von <see cref="BulkWrite"/>.
        /// </summary>
        public async Task<BulkWriteResult<T>> BulkWriteAsync(IEnumerable<WriteModel<T>> requests, BulkWriteOptions options = null)
        {
            EnsureWritable();
            if (requests == null) throw new ArgumentNullException(nameof(requests));
            return await _collection.BulkWriteAsync(requests, options);
        }

        // --- Vorbereitung: alles einmal am Objekt setzen, dann ausgeben ---

        private List<T> PrepareForInsert(IEnumerable<T> entities)
        {
            // Materializing once prevents a lazy sequence from being enumerated twice, which would
            // create new objects and lose the assigned IDs.
            var list = entities?.ToList() ?? throw new ArgumentNullException(nameof(entities));
            if (!list.Any()) return list;

            // IDs are assigned before the hooks so OnUpsert and OnInsert already see the final ID.
            AssignMissingIds(list);

            // One timestamp is used for the whole batch, so all entities in it share identical
            // Inserted and Updated values.
            var now = DateTime.Now;
            foreach (var entity in list)
            {
                entity.OnUpsert();
                entity.OnInsert();
                entity.Inserted = now;
                entity.Updated = now;
            }

            return list;
        }

        /// <summary>
        /// Baut ReplaceOneModels - Replace oder Upsert je nach isUpsert.
        /// Updated wird gesetzt, EntityChanged erbt die Entity selbst.
        /// </summary>
        private List<WriteModel<T>> PrepareReplaceModels(IEnumerable<T> entities, bool isUpsert)
        {
            var list = entities?.ToList() ?? throw new ArgumentNullException(nameof(entities));
            var models = new List<WriteModel<T>>();
            if (!list.Any()) return models;

            // Upsert kann neue Entities enthalten - dafür Ids vergeben.
            if (isUpsert)
            {
                // Only upserts get new IDs. A plain replace with a missing ID matches the default
                // ID value and does not create a document.
                AssignMissingIds(list);
            }

            var now = DateTime.Now;
            foreach (var entity in list)
            {
                entity.OnUpsert();
                // OnUpdate runs only for the targeted replace, because an upsert may turn out to
                // be an insert.
                if (!isUpsert)
                {
                    // OnUpdate nur beim gezielten Update, nicht beim Upsert.
                    entity.OnUpdate();
                }
                entity.Updated = now;

                // The filter is by ID alone; a document with a different ID is never touched.
                models.Add(new ReplaceOneModel<T>(
                    Builders<T>.Filter.Eq(e => e.Id, entity.Id), entity)
                {
                    IsUpsert = isUpsert
                });
            }

            return models;
        }

        /// <summary>
        /// Baut pro Entity ein ReplaceOneModel, das das Soft-Delete-Flag setzt
        /// und den vollen Zustand schreibt. Kein Read pro Entity nötig.
        /// </summary>
        private List<WriteModel<T>> PrepareSoftDeleteModels(List<T> entities)
        {
            var deleteProperty = GetDeletedFlagProperty();
            if (deleteProperty == null)
            {
                throw new InvalidOperationException(
                    "Soft Delete (DeleteFinally=false) erfordert ein 'Deleted' Property vom Typ bool in der Entity-Klasse.");
            }

            var models = new List<WriteModel<T>>();
            var now = DateTime.Now;

            foreach (var entity in entities)
            {
                entity.OnDelete();
                // The flag is set on the caller's objects, so after the call they show as deleted
                // even if the server had no matching document.
                deleteProperty.SetValue(entity, true);

                // Replace (kein Upsert) - ein beim Server nicht mehr vorhandenes Dokument darf
                // NICHT als Geist neuangelegt werden.
                entity.OnUpsert();
                entity.OnUpdate();
                entity.Updated = now;

                // The full object is written back, so any other unsaved changes on it are stored
                // along with the deletion flag.
                models.Add(new ReplaceOneModel<T>(
                    Builders<T>.Filter.Eq(e => e.Id, entity.Id), entity));
            }

            return models;
        }

        /// <summary>
        /// Findet das Soft-Delete-Property: erst das mit [DeletedFlag], sonst ein Property namens "Deleted".
        /// </summary>
        private PropertyInfo GetDeletedFlagProperty()
        {
            var prop = typeof(T).GetProperties()
                .FirstOrDefault(p => p.GetCustomAttribute<DeletedFlagAttribute>() != null && p.PropertyType == typeof(bool));

            return prop ?? typeof(T).GetProperties().FirstOrDefault(p => p.Name == "Deleted");
        }

        /// <summary>
        /// Vergibt IDs für alle Entities ohne Id - spiegelt das ID-Verhalten von <see cref="Insert"/>.
        /// </summary>
        private void AssignMissingIds(List<T> entities)
        {
            var withoutId = entities
                .Where(e => e.Id == null || e.Id.Equals(default(TId)) || e.Id.Equals(string.Empty))
                .ToList();
            if (!withoutId.Any()) return;

            // ManualID aborts the whole batch as soon as one entity lacks an ID, before any ID is
            // assigned.
            if (this.HasAttribute(typeof(ManualID))) throw new Exception("ID muss angegeben werden");

            if (typeof(TId) == typeof(int))
            {
                // One server read for the whole batch, then consecutive numbers. For example, a
                // stored maximum of 7 and three new entities gives 8, 9 and 10.
                int newId = _collection.Find(e => true).Any()
                    ? Convert.ToInt32(_collection.AsQueryable().OrderByDescending(e => e.Id).First().Id) + 1
                    : 1;
                // Entities that already have an ID keep it and are not considered when numbering
                // the others.
                foreach (var entity in withoutId) entity.Id = (TId)(object)newId++;
            }
            else if (typeof(TId) == typeof(long))
            {
                // Same numbering as Insert: an empty collection starts at 0 for long IDs.
                long newId = _collection.Find(e => true).Any()
                    ? Convert.ToInt64(_collection.AsQueryable().OrderByDescending(e => e.Id).First().Id) + 1
                    : 0;
                foreach (var entity in withoutId) entity.Id = (TId)(object)newId++;
            }
            else if (typeof(TId) == typeof(string))
            {
                foreach (var entity in withoutId) entity.Id = (TId)(object)ObjectId.GenerateNewId().ToString();
            }
            else if (typeof(TId) == typeof(BsonObjectId))
            {
                foreach (var entity in withoutId) entity.Id = (TId)(object)new BsonObjectId(ObjectId.GenerateNewId());
            }
            else
            {
                throw new InvalidOperationException("Unsupported ID type.");
            }
        }

        #endregion
        /// <summary>
        /// Each word must match at least one FullTextIndex property (OR over properties, AND over
        /// words). Words are used as regular expressions without escaping, so regex characters in a
        /// word keep their special meaning.
        /// </summary>
        public static FilterDefinition<T> GetFullTextFilter(List<string> searchWords)
        {
            var textProperties = typeof(T).GetProperties()
                                      .Where(p => Attribute.IsDefined(p, typeof(FullTextIndexAttribute)))
                                      .Select(p => p.Name)
                                      .ToList();

            // A type without FullTextIndex properties matches everything.
            if (!textProperties.Any())
            {
                return Builders<T>.Filter.Empty;
            }

            var orFilters = new List<FilterDefinition<T>>();

            foreach (var word in searchWords)
            {
                var filterSet = textProperties.Select(propertyName =>
                    Builders<T>.Filter.Regex(propertyName, new BsonRegularExpression(word, "i"))
                ).ToList();

                var combinedOrFilter = Builders<T>.Filter.Or(filterSet);
                orFilters.Add(combinedOrFilter);
            }

            return Builders<T>.Filter.And(orFilters);
        }

        /// <summary>
        /// Looks for a public property of the context whose type is exactly MongoRepository&lt;T0,
        /// string&gt;; the entity argument is used only to infer T0.
        /// </summary>
        public static MongoRepository<T0, string> GetRepositoryForType<T0>(T0 entity, MongoDbContext dbContext) where T0 : MongoEntity<string>
        {
            var properties = dbContext.GetType()
                                  .GetProperties()
                                  .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(MongoRepository<,>));
            foreach (var prop in properties)
            {
                if (prop.PropertyType.GetGenericArguments()[0] == typeof(T0))
                {
                    return (MongoRepository<T0, string>)prop.GetValue(dbContext);
                }
            }

            // Thrown when no such property exists on the context.
            throw new InvalidOperationException($"Kein Repository für den Typ {typeof(T0).Name} gefunden.");
        }
    }
}
