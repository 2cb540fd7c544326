namespace WelnoTix.MailClient.IxneVio.Profiles;

/// <summary>Where a profile keeps its data.</summary>
public enum StorageKind
{
    /// <summary>A local database file — the single-user default.</summary>
    File,

    /// <summary>A shared MongoDB — the data other users or devices connect to.</summary>
    MongoDb
}

/// <summary>
/// Which storage a profile keeps its <em>templates</em> in — independent of where
/// the rest of the profile's data goes. The default (<see cref="None" />) follows
/// the profile's <see cref="StorageKind" />.<br/>
/// <see cref="File" /> and <see cref="MongoDb" /> force one storage regardless of
/// the profile's own.
/// </summary>
public enum TemplateStorageKind
{
    /// <summary>Templates follow the profile's storage.</summary>
    None,

    /// <summary>In the profile directory, as files.</summary>
    File,

    /// <summary>In a shared MongoDB.</summary>
    MongoDb
}
