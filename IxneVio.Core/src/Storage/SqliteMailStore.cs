/*
 * Stores mail-client collections, binary blobs, a change log and named leases in one SQLite file.
 * Each collection is a table of JSON documents with extra columns for its indexed fields, plus an
 * optional FTS5 table whose rowids mirror the item rows. Every public operation runs on a
 * thread-pool task and opens its own pooled connection through Open, so no connection or
 * transaction is shared between calls. InitializeAsync must run first, because it creates or
 * migrates the tables, columns, indexes and search tables the other methods rely on. Writes go
 * through WriteItem and WriteChange inside one transaction, so the item row, its search text and
 * its change entry commit together, and pollers read the change log by sequence number.
 */
using System.Text;
using System.Text.Json;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using Microsoft.Data.Sqlite;

namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>SQLite-Implementierung des Speichers: eine Datei, WAL, FTS5 mit Unicode-Normalisierung.</summary>
public sealed class SqliteMailStore : IMailStore
{
	public const string FileExtension = ".dcmd";

	/// <summary>
	/// Property names are matched without regard to case when reading, so stored JSON whose keys
	/// differ only in letter case still binds to the model properties.
	/// </summary>
	private static readonly JsonSerializerOptions Json = new()
	{
		PropertyNameCaseInsensitive = true,
	};

	private readonly string _connectionString;

	public SqliteMailStore(string filePath)
	{
		// The path is made absolute once, so StoreKey and the folder comparison in InitializeAsync
		// do not depend on the current directory at a later call.
		FilePath = Path.GetFullPath(filePath);
		// Pooling keeps the short-lived connections that every operation opens through Open cheap.
		// DefaultTimeout gives commands 60 seconds, for example while they wait on a lock held by
		// another connection.
		_connectionString = new SqliteConnectionStringBuilder
		{
			DataSource = FilePath,
			Mode = SqliteOpenMode.ReadWriteCreate,
			Pooling = true,
			DefaultTimeout = 60,
		}.ToString();
	}

	public string FilePath { get; }

	/// <summary>
	/// Lower-casing makes two paths that differ only in letter case produce the same key.
	/// </summary>
	public string StoreKey => "file:" + FilePath.ToLowerInvariant();

	public string Description => FilePath;

	/// <summary>Lokale Dateien sind schnell abfragbar - kurzes Intervall.</summary>
	public TimeSpan ChangePollInterval => TimeSpan.FromMilliseconds(800);

	/// <summary>
	/// foreign_keys and synchronous are per-connection settings, so they are applied on every open
	/// rather than once at initialization. The caller owns the returned connection and must dispose
	/// it.
	/// </summary>
	private SqliteConnection Open()
	{
		SqliteConnection connection = new(_connectionString);
		connection.Open();
		using SqliteCommand pragma = connection.CreateCommand();
		pragma.CommandText = "PRAGMA foreign_keys=OFF; PRAGMA synchronous=NORMAL;";
		pragma.ExecuteNonQuery();
		return connection;
	}

	/// <summary>
	/// Only Text maps to TEXT. Every other FieldType becomes INTEGER, which matches ToDb turning
	/// bools, dates, enums and ints into long values.
	/// </summary>
	private static string SqlType(FieldType type) => type == FieldType.Text ? "TEXT" : "INTEGER";

	/// <summary>Spaltenname einer Indexspalte - das Feld "Id" hat die Spalte "id".</summary>
	private static string Col(string field) => field == "Id" ? "id" : "c_" + field;

	public Task InitializeAsync(CancellationToken cancellationToken = default)
	{
		return Task.Run(() =>
		{
			// der Ordner wird als privater Ordner angelegt - mit Kennzeichen, ob es der Datenordner des Profils ist
			string folder = Path.GetDirectoryName(FilePath);
			if (!string.IsNullOrEmpty(folder))
			{
				// The second argument is true only when the store's folder is the profile data
				// folder. Both paths are made absolute and stripped of a trailing separator before
				// the ordinal comparison, so "C:\data\" and "C:\data" count as equal.
				FileNames.CreatePrivateFolder(folder,
					string.Equals(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar),
						Path.GetFullPath(ProfileManager.DataFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal));
			}

			using SqliteConnection connection = Open();
			Exec(connection, "PRAGMA journal_mode=WAL;");
			// These shared tables do not depend on any collection. INSERT OR IGNORE writes the
			// format marker only into a new file and leaves an existing value untouched.
			Exec(connection, """
				CREATE TABLE IF NOT EXISTS blobs (id TEXT PRIMARY KEY, data BLOB NOT NULL);
				CREATE TABLE IF NOT EXISTS changes (seq INTEGER PRIMARY KEY AUTOINCREMENT, coll TEXT, item TEXT, folder TEXT, kind INTEGER, time INTEGER);
				CREATE INDEX IF NOT EXISTS ix_changes_time ON changes(time);
				CREATE TABLE IF NOT EXISTS leases (name TEXT PRIMARY KEY, owner TEXT NOT NULL, expires INTEGER NOT NULL);
				CREATE TABLE IF NOT EXISTS meta (key TEXT PRIMARY KEY, value TEXT);
				INSERT OR IGNORE INTO meta(key, value) VALUES('format', 'IxneVio.Store.1');
				""");
			foreach (ICollectionDef collection in Collections.All)
			{
				StringBuilder columns = new();
				foreach ((string name, FieldType type) in collection.IndexFields)
					columns.Append($", {Col(name)} {SqlType(type)}");

				Exec(connection, $"CREATE TABLE IF NOT EXISTS [{collection.Name}] (id TEXT PRIMARY KEY, json TEXT NOT NULL{columns});");
				// The set ignores case because SQLite column names are case-insensitive, so
				// c_Folder and C_FOLDER count as the same column.
				HashSet<string> existing = new(StringComparer.OrdinalIgnoreCase);
				using (SqliteCommand info = connection.CreateCommand())
				{
					info.CommandText = $"PRAGMA table_info([{collection.Name}]);";
					using SqliteDataReader infoReader = info.ExecuteReader();
					while (infoReader.Read())
						existing.Add(infoReader.GetString(1));
				}

				foreach ((string name, FieldType type) in collection.IndexFields)
				{
					// Index fields added to a collection after its table was created become new
					// columns here. Existing rows get NULL in them until they are written again.
					if (!existing.Contains(Col(name)))
						Exec(connection, $"ALTER TABLE [{collection.Name}] ADD COLUMN {Col(name)} {SqlType(type)};");

					Exec(connection, $"CREATE INDEX IF NOT EXISTS [ix_{collection.Name}_{name}] ON [{collection.Name}]({Col(name)});");
				}

				if (collection.HasSearch)
				{
					// The unicode61 tokenizer with remove_diacritics 2 folds accented letters to
					// their base letters, so a search for "e" also finds "é".
					Exec(connection, $"CREATE VIRTUAL TABLE IF NOT EXISTS [{collection.Name}_fts] USING fts5(text, tokenize='unicode61 remove_diacritics 2');");
				}

				if (collection.Name == Collections.Messages.Name)
				{
					// Volltextsuche in aufgezeichneten Anhaengen
					Exec(connection, $"CREATE VIRTUAL TABLE IF NOT EXISTS [{AttachmentFts}] USING fts5(text, tokenize='unicode61 remove_diacritics 2');");
				}
			}

			// eine neue Version des Suchtexts erzwingt die einmalige Neuindexierung beim Start
			if (Meta(connection, SearchTextKey) != SearchTextVersion)
			{
				// Meta returns null for a new file, so the rebuild also runs there, on empty
				// tables. The version is stored only after both collections are rebuilt, so a
				// start that fails midway repeats the whole rebuild.
				RebuildSearch(connection, Collections.Contacts);
				RebuildSearch(connection, Collections.Events);
				SetMeta(connection, SearchTextKey, SearchTextVersion);
			}
		}, cancellationToken);
	}

	const string SearchTextKey = "searchtext";

	/// <summary>Version des Suchtexts: Version 2 mit Stoerwoertern und Tokenisierung.</summary>
	const string SearchTextVersion = "2";

	static string Meta(SqliteConnection connection, string key)
	{
		using SqliteCommand command = connection.CreateCommand();
		command.CommandText = "SELECT value FROM meta WHERE key=@k";
		command.Parameters.AddWithValue("@k", key);
		// The result is null when the key is absent, because ExecuteScalar then returns no string.
		return command.ExecuteScalar() as string;
	}

	static void SetMeta(SqliteConnection connection, string key, string value)
	{
		using SqliteCommand command = connection.CreateCommand();
		// This is an upsert: a new key is inserted, and an existing key keeps its row but gets the
		// new value.
		command.CommandText = "INSERT INTO meta(key, value) VALUES(@k, @v) ON CONFLICT(key) DO UPDATE SET value=excluded.value";
		command.Parameters.AddWithValue("@k", key);
		command.Parameters.AddWithValue("@v", value);
		command.ExecuteNonQuery();
	}

	/// <summary>Baut den Suchtext der Elemente mit eigener TextSelector-Logik neu auf - FTS5 erlaubt keinen UPDATE.</summary>
	static void RebuildSearch<T>(SqliteConnection connection, CollectionDef<T> collection) where T : StoreItem
	{
		if (collection.SearchText is null)
			return;

		// All rows are read and turned into search text before any write, so the reader is closed
		// before the transaction begins. A null search text is stored as an empty string.
		List<(long Rowid, string Text)> rows = [];
		using (SqliteCommand select = connection.CreateCommand())
		{
			select.CommandText = $"SELECT rowid, json FROM [{collection.Name}]";
			using SqliteDataReader reader = select.ExecuteReader();
			while (reader.Read())
				rows.Add((reader.GetInt64(0), collection.SearchText(Deserialize<T>(reader.GetString(1))) ?? string.Empty));
		}

		using SqliteTransaction tx = connection.BeginTransaction();
		// The whole search table is emptied and refilled in one transaction, so a failure leaves
		// the old index in place. Each entry reuses the item's rowid, which is how the search
		// table stays linked to the items.
		Exec(connection, $"DELETE FROM [{collection.Name}_fts];", tx);
		using SqliteCommand insert = connection.CreateCommand();
		insert.Transaction = tx;
		insert.CommandText = $"INSERT INTO [{collection.Name}_fts](rowid, text) VALUES(@r, @t)";
		// The two parameters are created once and only their values change per row, so one
		// prepared command serves every insert.
		SqliteParameter pr = insert.Parameters.Add("@r", SqliteType.Integer);
		SqliteParameter pt = insert.Parameters.Add("@t", SqliteType.Text);
		foreach ((long rowid, string text) in rows)
		{
			pr.Value = rowid;
			pt.Value = text;
			insert.ExecuteNonQuery();
		}
		tx.Commit();
	}

	private static void Exec(SqliteConnection connection, string sql, SqliteTransaction tx = null)
	{
		using SqliteCommand command = connection.CreateCommand();
		command.Transaction = tx;
		command.CommandText = sql;
		command.ExecuteNonQuery();
	}

	private static void ExecWithId(SqliteConnection connection, string sql, string id, SqliteTransaction tx)
	{
		using SqliteCommand command = connection.CreateCommand();
		command.Transaction = tx;
		command.CommandText = sql;
		command.Parameters.AddWithValue("@id", id);
		command.ExecuteNonQuery();
	}

	/// <summary>
	/// Converts a value into the form stored in index columns and used by query parameters. For
	/// example, true becomes 1L, an enum becomes its underlying number, and a Local DateTime
	/// becomes the Ticks of its UTC time while Utc and Unspecified values keep their own ticks. Any
	/// other type falls back to its ToString text.
	/// </summary>
	internal static object ToDb(object value)
	{
		return value switch
		{
			null => DBNull.Value,
			bool b => b ? 1L : 0L,
			DateTime d => (d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d).Ticks,
			Enum e => Convert.ToInt64(e),
			int i => (long) i,
			long l => l,
			string s => s,
			_ => value.ToString() ?? string.Empty,
		};
	}

	private static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Json);

	public Task<T> GetAsync<T>(CollectionDef<T> collection, string id) where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			command.CommandText = $"SELECT json FROM [{collection.Name}] WHERE id=@id";
			command.Parameters.AddWithValue("@id", id);
			string json = command.ExecuteScalar() as string;
			return json is null ? null : Deserialize<T>(json);
		});
	}

	private static string BuildWhere<T>(CollectionDef<T> def, StoreQuery query, SqliteCommand cmd) where T : StoreItem
	{
		List<string> clauses = [];
		int param = 0;
		foreach (QueryCondition condition in query.Conditions)
		{
			// Only indexed fields and Id have columns, so a condition on any other field fails
			// here before any SQL runs.
			if (condition.Field != nameof(StoreItem.Id) && def.Field(condition.Field) is null)
				throw new InvalidOperationException($"Feld {condition.Field} ist in {def.Name} nicht indiziert.");

			string column = Col(condition.Field);
			if (condition.Op == QueryOp.In)
			{
				// A value that is not an enumerable is treated as an empty list, which matches
				// nothing.
				List<object> values = condition.Value is System.Collections.IEnumerable seq and not string ? seq.Cast<object>().ToList() : [];
				if (values.Count == 0)
					clauses.Add("0"); // IN leer ergibt ohnehin nichts
				else
				{
					List<string> names = [];
					foreach (object v in values)
					{
						// A single counter numbers the parameters of all conditions, so names
						// never clash across clauses.
						string p = "@p" + param++;
						cmd.Parameters.AddWithValue(p, ToDb(v));
						names.Add(p);
					}
					clauses.Add($"{column} IN ({string.Join(",", names)})");
				}
				continue;
			}

			if (condition.Value is null)
			{
				// SQL-Regel: "= NULL" trifft nie - die Abwesenheit trifft man mit IS NULL
				clauses.Add(condition.Op == QueryOp.Ne ? $"{column} IS NOT NULL" : $"{column} IS NULL");
				continue;
			}

			string p0 = "@p" + param++;
			cmd.Parameters.AddWithValue(p0, ToDb(condition.Value));
			// An operator not listed here falls back to equality.
			string op = condition.Op switch
			{
				QueryOp.Eq => "=",
				QueryOp.Ne => "<>",
				QueryOp.Lt => "<",
				QueryOp.Le => "<=",
				QueryOp.Gt => ">",
				QueryOp.Ge => ">=",
				_ => "=",
			};
			// NULL-Felder gelten bei "Ungleich" als ungleich
			clauses.Add(condition.Op == QueryOp.Ne
				? $"({column} IS NULL OR {column} <> {p0})"
				: $"{column} {op} {p0}");
		}

		// Search text is ignored for collections without a search table.
		if (query.Text is not null && def.HasSearch)
		{
			// jedes Wort als Praefixsuche muss im Text erscheinen (jedes Wort ist AND-verknuepft)
			IReadOnlyList<string> words = StoreQuery.SplitWords(query.Text);
			if (words.Count > 0 && query.IncludeAttachmentText && def.Name == Collections.Messages.Name)
			{
				// Inhalte aus aufgezeichneten Anhaengen - Verknuepfung ueber denselben rowid
				for (int w = 0; w < words.Count; w++)
				{
					// Each word gets its own parameter and clause, so a word may match in either
					// the message text or the attachment text, yet every word must match
					// somewhere. Double quotes are removed so that each word stays one quoted FTS5
					// phrase, and the trailing * turns it into a prefix search.
					cmd.Parameters.AddWithValue("@w" + w, "\"" + words[w].Replace("\"", string.Empty) + "\"*");
					clauses.Add($"(rowid IN (SELECT rowid FROM [{def.Name}_fts] WHERE [{def.Name}_fts] MATCH @w{w}) " +
						$"OR rowid IN (SELECT rowid FROM [{AttachmentFts}] WHERE [{AttachmentFts}] MATCH @w{w}))");
				}
			}
			else if (words.Count > 0)
			{
				// For example, the words foo and bar give the match expression "foo"* AND "bar"*.
				string match = string.Join(" AND ", words.Select(w => "\"" + w.Replace("\"", string.Empty) + "\"*"));
				cmd.Parameters.AddWithValue("@match", match);
				clauses.Add($"rowid IN (SELECT rowid FROM [{def.Name}_fts] WHERE [{def.Name}_fts] MATCH @match)");
			}
		}

		return clauses.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", clauses);
	}

	public Task<List<T>> QueryAsync<T>(CollectionDef<T> collection, StoreQuery query) where T : StoreItem
	{
		return Task.Run(() =>
		{
			// mit gewaehlten Teilfeldern dient die SQL-Praefixsuche nur der Vorauswahl - die Treffer werden
			// ueber die Texte dieser Felder wortweise nachgeprueft; der Teil "files" nimmt die aufgezeichneten
			// Anhaenge hinzu
			IReadOnlyList<string> searchParts = query.Text is not null && query.SearchParts.Count > 0 && collection.SearchParts.Count > 0
				? query.SearchParts : null;
			// The words are split only when a part check will run; otherwise the array stays
			// empty.
			string[] wordSearch = searchParts is null ? [] : StoreQuery.SplitWords(query.Text).ToArray();
			bool withAttachments = searchParts is not null && query.IncludeAttachmentText && collection.Name == Collections.Messages.Name
				&& searchParts.Contains("files");
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			StringBuilder sql = new("SELECT json");
			if (withAttachments)
				sql.Append($", (SELECT text FROM [{AttachmentFts}] WHERE [{AttachmentFts}].rowid = [{collection.Name}].rowid)");
			sql.Append($" FROM [{collection.Name}]");
			sql.Append(BuildWhere(collection, query, command));
			if (query.OrderBy is not null)
				sql.Append($" ORDER BY {Col(query.OrderBy)} {(query.Descending ? "DESC" : "ASC")}");
			// When search parts are chosen, the SQL search is only a prefilter, so at most
			// PartScanLimit candidate rows are read and the remaining matches are decided in the
			// loop below.
			if (searchParts is not null)
				sql.Append($" LIMIT {PartScanLimit}"); // Skip/Take erst nach der Nachpruefung - sonst fehlen Treffer
			else if (query.Take > 0 || query.Skip > 0)
				sql.Append($" LIMIT {(query.Take > 0 ? query.Take : -1)} OFFSET {query.Skip}");
			// Without search parts, paging happens in SQL. LIMIT -1 means no limit and is needed
			// because SQLite accepts OFFSET only after LIMIT, so Take 0 with Skip 20 gives "LIMIT
			// -1 OFFSET 20".
			command.CommandText = sql.ToString();

			List<T> result = [];
			int skipped = 0;
			using SqliteDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				T item = Deserialize<T>(reader.GetString(0));
				if (searchParts is not null)
				{
					// die Woerter muessen in den Texten der gewaehlten Teile vorkommen
					List<string> haystack = collection.PartTexts(item, searchParts).ToList();
					if (withAttachments && !reader.IsDBNull(1))
						haystack.Add(reader.GetString(1));
					if (!StoreQuery.MatchesWords(wordSearch, haystack))
						continue;

					// Skip counts only rows that passed the word check, so Skip 10 drops the first
					// ten real matches rather than the first ten candidates.
					if (skipped < query.Skip)
					{
						skipped++;
						continue;
					}
				}

				result.Add(item);
				// The loop stops as soon as Take matches are collected. Without search parts, SQL
				// has already applied the limit.
				if (searchParts is not null && query.Take > 0 && result.Count >= query.Take)
					break;
			}
			return result;
		});
	}

	/// <summary>Maximale Zeilen bei der Nachpruefung der Suche ueber Teilfelder.</summary>
	const int PartScanLimit = 20_000;

	public Task<long> CountAsync<T>(CollectionDef<T> collection, StoreQuery query) where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// The count uses the same WHERE as the queries, including the FTS prefilter, but not
			// the per-part word check done in QueryAsync.
			command.CommandText = $"SELECT COUNT(*) FROM [{collection.Name}]" + BuildWhere(collection, query, command);
			return Convert.ToInt64(command.ExecuteScalar());
		});
	}

	public Task<List<KeyValuePair<string, string>>> QueryKeysAsync<T>(CollectionDef<T> collection, StoreQuery query,
		string field) where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// Each result pairs an item id with its field value in invariant-culture text. A NULL
			// column yields an empty string.
			command.CommandText = $"SELECT id, {Col(field)} FROM [{collection.Name}]" + BuildWhere(collection, query, command);
			List<KeyValuePair<string, string>> result = [];
			using SqliteDataReader reader = command.ExecuteReader();
			while (reader.Read())
				result.Add(new KeyValuePair<string, string>(reader.GetString(0),
					reader.IsDBNull(1) ? string.Empty : Convert.ToString(reader.GetValue(1), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty));
			return result;
		});
	}

	public Task<Dictionary<string, long>> CountByAsync<T>(CollectionDef<T> collection, string field, StoreQuery query)
		where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			string column = Col(field);
			// Integer column values are turned into their text for the dictionary keys. Rows whose
			// column is NULL are counted by SQL but left out of the result.
			command.CommandText = $"SELECT {column}, COUNT(*) FROM [{collection.Name}]" + BuildWhere(collection, query, command) +
				" GROUP BY " + column;
			Dictionary<string, long> result = [];
			using SqliteDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				// NULL-Gruppen werden nicht aufgefuehrt
				if (!reader.IsDBNull(0))
					result[Convert.ToString(reader.GetValue(0)) ?? string.Empty] = reader.GetInt64(1);
			}
			return result;
		});
	}

	/// <summary>
	/// Writes one item and its index columns, then replaces its search text. The caller supplies
	/// the transaction, so the work commits together with the change entry.
	/// </summary>
	private static void WriteItem<T>(SqliteConnection connection, SqliteTransaction tx, CollectionDef<T> def, T item)
		where T : StoreItem
	{
		using SqliteCommand command = connection.CreateCommand();
		command.Transaction = tx;

		List<string> names = ["id", "json"];
		List<string> parameters = ["@id", "@json"];
		command.Parameters.AddWithValue("@id", item.Id);
		command.Parameters.AddWithValue("@json", JsonSerializer.Serialize(item, Json));

		int index = 0;
		foreach (IndexField<T> field in def.Fields)
		{
			string p = "@f" + index++;
			names.Add(Col(field.Name));
			parameters.Add(p);
			command.Parameters.AddWithValue(p, ToDb(field.Getter(item)));
		}

		// The update list leaves out "id", so names [id, json, c_Folder] give "json=excluded.json,
		// c_Folder=excluded.c_Folder". Because ON CONFLICT updates the row in place, an existing
		// item keeps its rowid and its search entry stays linked to it.
		string update = string.Join(", ", names.Skip(1).Select(c => c + "=excluded." + c));
		command.CommandText = $@"INSERT INTO [{def.Name}] ({string.Join(",", names)}) VALUES ({string.Join(",", parameters)}) ON CONFLICT(id) DO UPDATE SET {update}";
		command.ExecuteNonQuery();

		if (def.SearchText is not null)
		{
			using SqliteCommand fts = connection.CreateCommand();
			fts.Transaction = tx;
			// The old entry is deleted and a new one inserted, both keyed by the item's rowid,
			// which is looked up by id. This runs after the upsert, so the rowid already exists
			// for new items too.
			fts.CommandText = $"DELETE FROM [{def.Name}_fts] WHERE rowid=(SELECT rowid FROM [{def.Name}] WHERE id=@id); " +
				$"INSERT INTO [{def.Name}_fts](rowid, text) SELECT rowid, @text FROM [{def.Name}] WHERE id=@id;";
			fts.Parameters.AddWithValue("@id", item.Id);
			fts.Parameters.AddWithValue("@text", def.SearchText(item) ?? string.Empty);
			fts.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Appends one entry to the change log. seq is assigned by AUTOINCREMENT, and time is stored as
	/// UTC ticks.
	/// </summary>
	private static void WriteChange(SqliteConnection connection, SqliteTransaction tx, string coll, string item, string folder, ChangeKind kind)
	{
		using SqliteCommand command = connection.CreateCommand();
		command.Transaction = tx;
		command.CommandText = "INSERT INTO changes(coll, item, folder, kind, time) VALUES(@c, @i, @f, @k, @t)";
		command.Parameters.AddWithValue("@c", coll);
		command.Parameters.AddWithValue("@i", item);
		command.Parameters.AddWithValue("@f", folder);
		command.Parameters.AddWithValue("@k", (long) kind);
		command.Parameters.AddWithValue("@t", DateTime.UtcNow.Ticks);
		command.ExecuteNonQuery();
	}

	public Task UpsertAsync<T>(CollectionDef<T> collection, T item) where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			WriteItem(connection, tx, collection, item);
			// The folder comes from FolderOf when the collection defines it; otherwise the entry
			// carries an empty folder.
			WriteChange(connection, tx, collection.Name, item.Id, collection.FolderOf?.Invoke(item) ?? string.Empty, ChangeKind.Upsert);
			tx.Commit();
		});
	}

	public Task UpsertManyAsync<T>(CollectionDef<T> collection, IReadOnlyCollection<T> items) where T : StoreItem
	{
		return Task.Run(() =>
		{
			// An empty batch opens no connection and writes no change entry.
			if (items.Count == 0)
				return;

			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			foreach (T item in items)
				WriteItem(connection, tx, collection, item);

			// Massenaenderung: die Clients laden die Ansicht neu - Sequenznachholen waere bei tausend Zeilen teuer
			if (items.Count == 1)
			{
				T one = items.First();
				WriteChange(connection, tx, collection.Name, one.Id, collection.FolderOf?.Invoke(one) ?? string.Empty, ChangeKind.Upsert);
			}
			else
				foreach (string folder in items.Select(x => collection.FolderOf?.Invoke(x) ?? string.Empty).Distinct())
					WriteChange(connection, tx, collection.Name, string.Empty, folder, ChangeKind.Reset);
			tx.Commit();
		});
	}

	public Task DeleteAsync<T>(CollectionDef<T> collection, string id, string folderId = null) where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			// The search rows are removed first, because their rowid is found through the item row
			// that the following DELETE removes.
			if (collection.HasSearch)
				ExecWithId(connection, $"DELETE FROM [{collection.Name}_fts] WHERE rowid=(SELECT rowid FROM [{collection.Name}] WHERE id=@id)", id, tx);
			if (collection.Name == Collections.Messages.Name)
				ExecWithId(connection, $"DELETE FROM [{AttachmentFts}] WHERE rowid=(SELECT rowid FROM [{collection.Name}] WHERE id=@id)", id, tx);
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.Transaction = tx;
				command.CommandText = $"DELETE FROM [{collection.Name}] WHERE id=@id";
				command.Parameters.AddWithValue("@id", id);
				command.ExecuteNonQuery();
			}
			// The change entry records the folderId passed by the caller, which may be empty.
			WriteChange(connection, tx, collection.Name, id, folderId ?? string.Empty, ChangeKind.Delete);
			tx.Commit();
		});
	}

	public Task<long> DeleteManyAsync<T>(CollectionDef<T> collection, StoreQuery query, string folderId = null)
		where T : StoreItem
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			long count;
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.Transaction = tx;
				string where = BuildWhere(collection, query, command);
				// The matching rowids are read first, because the WHERE may use the search table
				// that the first statement below clears.
				List<long> rowids = [];
				command.CommandText = $"SELECT rowid FROM [{collection.Name}]{where}";
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						rowids.Add(reader.GetInt64(0));
				}
				// The collected rowids travel as one JSON array parameter that json_each unpacks,
				// so any number of rows needs just one parameter. No match gives "[]" and deletes
				// nothing, but the Reset entry below is still written.
				command.Parameters.AddWithValue("@rowids", JsonSerializer.Serialize(rowids));
				string inRows = " WHERE rowid IN (SELECT value FROM json_each(@rowids))";
				StringBuilder sql = new();
				// Same order as single delete: the search tables are cleared before the item rows
				// vanish. The rowid list is shared by all three statements in one command.
				if (collection.HasSearch)
					sql.Append($"DELETE FROM [{collection.Name}_fts]{inRows}; ");
				if (collection.Name == Collections.Messages.Name)
					sql.Append($"DELETE FROM [{AttachmentFts}]{inRows}; ");
				sql.Append($"DELETE FROM [{collection.Name}]{inRows};");
				command.CommandText = sql.ToString();
				count = command.ExecuteNonQuery();
			}
			// A bulk delete logs a single Reset for the folder instead of one entry per item.
			WriteChange(connection, tx, collection.Name, string.Empty, folderId ?? string.Empty, ChangeKind.Reset);
			tx.Commit();
			return count;
		});
	}

	/// <summary>Aufgezeichneter Anhang-Text zu einer Nachricht - ersetzt den alten Eintrag immer vollstaendig.</summary>
	public Task SetAttachmentTextAsync(string messageId, string text)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			string table = Collections.Messages.Name;
			using (SqliteCommand remove = connection.CreateCommand())
			{
				remove.Transaction = tx;
				remove.CommandText = $"DELETE FROM [{AttachmentFts}] WHERE rowid=(SELECT rowid FROM [{table}] WHERE id=@id);";
				remove.Parameters.AddWithValue("@id", messageId);
				remove.ExecuteNonQuery();
			}
			// An empty text only removes the old entry, so the message ends with no attachment
			// text at all.
			if (text.Length > 0)
			{
				using SqliteCommand insert = connection.CreateCommand();
				insert.Transaction = tx;
				insert.CommandText = $"INSERT INTO [{AttachmentFts}](rowid, text) SELECT rowid, @text FROM [{table}] WHERE id=@id;";
				insert.Parameters.AddWithValue("@id", messageId);
				insert.Parameters.AddWithValue("@text", text);
				insert.ExecuteNonQuery();
			}

			// das Kennzeichen wird auch ohne Text gesetzt - sonst wuerde die Nachricht beim naechsten Lauf
			// erneut bearbeitet
			using (SqliteCommand flag = connection.CreateCommand())
			{
				flag.Transaction = tx;
				// The index column and the JSON document are updated together so that queries on
				// AttachmentIndexed and the deserialized item agree. json('true') stores a JSON
				// boolean rather than the string "true".
				flag.CommandText = $"UPDATE [{table}] SET {Col(nameof(MailItem.AttachmentIndexed))}=1, json=json_set(json, '$.AttachmentIndexed', json('true')) WHERE id=@id;";
				flag.Parameters.AddWithValue("@id", messageId);
				flag.ExecuteNonQuery();
			}
			tx.Commit();
		});
	}

	public Task PutBlobAsync(string id, byte[] data)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// Storing an existing id replaces its data.
			command.CommandText = "INSERT INTO blobs(id, data) VALUES(@id, @d) ON CONFLICT(id) DO UPDATE SET data=excluded.data";
			command.Parameters.AddWithValue("@id", id);
			command.Parameters.AddWithValue("@d", data);
			command.ExecuteNonQuery();
		});
	}

	public Task<byte[]> GetBlobAsync(string id)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			command.CommandText = "SELECT data FROM blobs WHERE id=@id";
			command.Parameters.AddWithValue("@id", id);
			// The result is null when no blob has this id.
			return command.ExecuteScalar() as byte[];
		});
	}

	public Task DeleteBlobAsync(string id)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			command.CommandText = "DELETE FROM blobs WHERE id=@id";
			command.Parameters.AddWithValue("@id", id);
			command.ExecuteNonQuery();
		});
	}

	public Task DeleteBlobsAsync(IReadOnlyCollection<string> ids)
	{
		return Task.Run(() =>
		{
			if (ids.Count == 0)
				return;
			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			using SqliteCommand command = connection.CreateCommand();
			command.Transaction = tx;
			command.CommandText = "DELETE FROM blobs WHERE id=@id";
			// One parameter and command are reused for each id, and all deletions commit in a
			// single transaction. An empty list returns before any connection is opened.
			SqliteParameter p = command.Parameters.Add("@id", SqliteType.Text);
			foreach (string id in ids)
			{
				p.Value = id;
				command.ExecuteNonQuery();
			}
			tx.Commit();
		});
	}

	public Task<long> GetLastChangeSeqAsync()
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// An empty log gives 0, so a caller that starts from this value and then calls
			// GetChangesSinceAsync receives every later entry.
			command.CommandText = "SELECT IFNULL(MAX(seq), 0) FROM changes";
			return Convert.ToInt64(command.ExecuteScalar());
		});
	}

	public Task<List<ChangeEntry>> GetChangesSinceAsync(long afterSeq, int max = 2000)
	{
		return Task.Run<List<ChangeEntry>>(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// Entries come in ascending seq order, at most max per call. A caller continues from
			// the last returned Seq to page through the rest.
			command.CommandText = "SELECT seq, coll, item, folder, kind, time FROM changes WHERE seq > @s ORDER BY seq LIMIT @m";
			command.Parameters.AddWithValue("@s", afterSeq);
			command.Parameters.AddWithValue("@m", max);
			List<ChangeEntry> result = [];
			using SqliteDataReader reader = command.ExecuteReader();
			while (reader.Read())
				result.Add(new ChangeEntry
				{
					Seq = reader.GetInt64(0),
					Collection = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
					ItemId = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
					FolderId = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
					Kind = (ChangeKind) reader.GetInt64(4),
					TimeUtc = new DateTime(reader.GetInt64(5), DateTimeKind.Utc),
				});
			return result;
		});
	}

	/// <summary>
	/// Logs a change without writing an item, using the same entry format that the write methods
	/// produce.
	/// </summary>
	public Task AppendChangeAsync(string collection, string itemId, string folderId, ChangeKind kind)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteTransaction tx = connection.BeginTransaction();
			WriteChange(connection, tx, collection, itemId, folderId, kind);
			tx.Commit();
		});
	}

	public Task PruneChangesAsync(DateTime olderThanUtc)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// der letzte Eintrag bleibt immer - so bleibt die hoechste Sequenznummer erhalten
			command.CommandText = "DELETE FROM changes WHERE time < @t AND seq < (SELECT MAX(seq) FROM changes)";
			// The cutoff is compared as raw ticks with the UtcNow ticks stored by WriteChange, so
			// the argument is taken as UTC, as its name states.
			command.Parameters.AddWithValue("@t", olderThanUtc.Ticks);
			command.ExecuteNonQuery();
		});
	}

	public Task<bool> TryAcquireLeaseAsync(string name, string owner, TimeSpan ttl)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			long now = DateTime.UtcNow.Ticks;
			// The lease is taken when no row exists, and it is renewed when the same owner asks
			// again. It passes to a new owner only after the old expiry has passed.
			command.CommandText = "INSERT INTO leases(name, owner, expires) VALUES(@n, @o, @e) " +
				"ON CONFLICT(name) DO UPDATE SET owner=excluded.owner, expires=excluded.expires " +
				"WHERE leases.owner=excluded.owner OR leases.expires < @now";
			command.Parameters.AddWithValue("@n", name);
			command.Parameters.AddWithValue("@o", owner);
			command.Parameters.AddWithValue("@e", now + ttl.Ticks);
			command.Parameters.AddWithValue("@now", now);
			// When the DO UPDATE condition is false, no row changes and the call returns false.
			// For example, if owner A holds the lease until tick 100, owner B fails at tick 50 but
			// succeeds at tick 150.
			return command.ExecuteNonQuery() > 0;
		});
	}

	public Task ReleaseLeaseAsync(string name, string owner)
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			using SqliteCommand command = connection.CreateCommand();
			// The row is deleted only when both name and owner match, so releasing another owner's
			// lease does nothing.
			command.CommandText = "DELETE FROM leases WHERE name=@n AND owner=@o";
			command.Parameters.AddWithValue("@n", name);
			command.Parameters.AddWithValue("@o", owner);
			command.ExecuteNonQuery();
		});
	}

	public Task CompactAsync()
	{
		return Task.Run(() =>
		{
			using SqliteConnection connection = Open();
			// The WAL is written back into the main file and truncated first; VACUUM then rebuilds
			// the file to reclaim free pages.
			Exec(connection, "PRAGMA wal_checkpoint(TRUNCATE);");
			Exec(connection, "VACUUM;");
		});
	}

	public void Dispose()
	{
		// verhindert Dateisperren beim Schliessen des Programms
		SqliteConnection.ClearAllPools();
	}

	/// <summary>Name der Volltextsuche ueber aufgezeichnete Anhaenge.</summary>
	static readonly string AttachmentFts = Collections.Messages.Name + "_attfts";
}
