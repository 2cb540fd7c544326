using System.Text.Json.Serialization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>
/// Ein Postfach bzw. ein Speicher. Ein Profil ist jeweils nur dem einen Ort zugewiesen –
/// entweder einer eigenen SQLite-Datei oder einer MongoDB-Datenbank.
/// </summary>
public class MailProfile
{
	/// <summary>Stabile ID – ändert sich der Name, bleibt die Zuordnung erhalten.</summary>
	public string Id { get; set; } = Guid.NewGuid().ToString("N");

	public string Name { get; set; } = string.Empty;

	/// <summary>Der Speicherort dieses Profils.</summary>
	public StorageKind Storage { get; set; } = StorageKind.File;

	/// <summary>Pfad der SQLite-Datei, wenn <see cref="Storage"/> = <see cref="StorageKind.File"/>.</summary>
	public string FilePath { get; set; } = string.Empty;

	/// <summary>Die geschützte Verbindungszeichenfolge, wenn <see cref="Storage"/> = <see cref="StorageKind.MongoDb"/>.</summary>
	public string ProtectedMongoConnectionString { get; set; } = string.Empty;

	/// <inheritdoc cref="ProtectedMongoConnectionString"/>
	[JsonIgnore]
	public string MongoConnectionString
	{
		// An unreadable or corrupt value gives an empty string, not an exception, except when no
		// provider is set.
		get => SecretProtector.Unprotect(ProtectedMongoConnectionString);
		// An empty value is stored as empty, not encrypted. AES-GCM output differs on every set,
		// even for the same text.
		set => ProtectedMongoConnectionString = SecretProtector.Protect(value);
	}

	/// <summary>Der Datenbankname auf dem Mongo-Server.</summary>
	public string MongoDatabase { get; set; } = string.Empty;

	/// <summary>Der Speicherort der Vorlagen dieses Postfachs.</summary>
	public TemplateStorageKind TemplateStorage { get; set; } = TemplateStorageKind.File;

	/// <summary>Pfad der Datei zu den Vorlagen, wenn <see cref="TemplateStorage"/> = <see cref="TemplateStorageKind.File"/>.</summary>
	public string TemplateFilePath { get; set; } = string.Empty;

	/// <summary>Die geschützte Verbindungszeichenfolge, wenn <see cref="TemplateStorage"/> = <see cref="TemplateStorageKind.MongoDb"/>.</summary>
	public string ProtectedTemplateMongoConnectionString { get; set; } = string.Empty;

	/// <inheritdoc cref="ProtectedTemplateMongoConnectionString"/>
	[JsonIgnore]
	public string TemplateMongoConnectionString
	{
		get => SecretProtector.Unprotect(ProtectedTemplateMongoConnectionString);
		set => ProtectedTemplateMongoConnectionString = SecretProtector.Protect(value);
	}

	/// <summary>Der Datenbankname auf dem Mongo-Server für die Vorlagen.</summary>
	public string TemplateMongoDatabase { get; set; } = string.Empty;

	[JsonIgnore]
	public string TemplateStorageDescription => TemplateStorage switch
	{
		TemplateStorageKind.File => L.T("Datei: ") + TemplateFilePath,
		TemplateStorageKind.MongoDb => "MongoDB: " + TemplateMongoDatabase,
		_ => L.T("nicht eingerichtet"),
	};

	/// <summary>Übernimmt die Vorlagen-Einstellungen von einem anderen Profil.</summary>
	public void CopyTemplateSettingsFrom(MailProfile other)
	{
		TemplateStorage = other.TemplateStorage;
		TemplateFilePath = other.TemplateFilePath;
		// The protected form is copied as it stands. This works only when both profiles use the
		// same key.
		ProtectedTemplateMongoConnectionString = other.ProtectedTemplateMongoConnectionString;
		TemplateMongoDatabase = other.TemplateMongoDatabase;
	}

	public override string ToString() => Name;

	/// <summary>
	/// Any storage kind other than File, not just MongoDb, is described as MongoDB.
	/// </summary>
	[JsonIgnore]
	public string StorageDescription => Storage != StorageKind.File
		? "MongoDB: " + MongoDatabase
		: L.T("Datei: ") + FilePath;

	/// <summary>
	/// Reading MongoConnectionString decrypts it here; an unreadable secret gives an empty
	/// connection string.
	/// </summary>
	public IMailStore CreateStore() => Storage == StorageKind.MongoDb
		? new MongoMailStore(MongoConnectionString, MongoDatabase)
		: new SqliteMailStore(FilePath);

	/// <summary>
	/// The store of the templates and layouts this profile names; null when none is set up or its
	/// file or database is not given. Both front ends choose the store here.
	/// </summary>
	public IMailTemplateStore? CreateTemplateStore() => TemplateStorage switch
	{
		TemplateStorageKind.File when !string.IsNullOrWhiteSpace(TemplateFilePath) => new FileMailTemplateStore(TemplateFilePath),
		TemplateStorageKind.MongoDb when !string.IsNullOrWhiteSpace(TemplateMongoConnectionString) && !string.IsNullOrWhiteSpace(TemplateMongoDatabase) => MongoMailTemplateStore.Create(TemplateMongoConnectionString, TemplateMongoDatabase),
		_ => null,
	};
}
