namespace WelnoTix.MongoDbFramework;

/// <summary>
/// Konfiguration für MongoDB-Verbindungen.
/// </summary>
public class MongoDbConfiguration
{
    /// <summary>
    /// Gibt die Liste der konfigurierten MongoDB-Verbindungen zurück.
    /// </summary>
    public List<DbConnection> Connections { get; set; }
}

/// <summary>
/// Repräsentiert die Konfiguration einer einzelnen MongoDB-Verbindung.
/// </summary>
public class DbConnection
{
    /// <summary>
    /// Gibt den Namen der Datenbankverbindung zurück.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gibt den Server-Connection-String zurück.
    /// </summary>
    public string Server { get; set; }

    /// <summary>
    /// Gibt den Namen der zu verwendenden Datenbank zurück.
    /// </summary>
    public string Database { get; set; }

    /// <summary>
    /// Gibt den Benutzernamen für die Verbindung zurück.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gibt das Passwort für die Verbindung zurück.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Gibt zurück, ob Löschungen endgültig erfolgen sollen.
    /// </summary>
    public bool DeleteFinally { get; set; } = true;

    /// <summary>
    /// Gibt die Protokoll-Konfigurationen zurück.
    /// </summary>
    public List<ChangeLogSetting> LogChanges { get; set; } = new List<ChangeLogSetting>();

    /// <summary>
    /// Gibt die Protokolleinstellung für eine bestimmte Collection zurück.
    /// </summary>
    /// <param name="collectionName">Der Name der Collection</param>
    /// <returns>Die Änderungsprotokolleinstellung oder null</returns>
    public ChangeLogSetting GetChangeLogSetting(string collectionName)
    {
        // Returns null when nothing is configured or the name is blank, so callers must handle
        // null. Null entries in the list are skipped through x?.
        if (LogChanges == null || LogChanges.Count == 0 || string.IsNullOrWhiteSpace(collectionName))
            return null;

        var setting = LogChanges.FirstOrDefault(x => string.Equals(x?.Collection, collectionName, StringComparison.OrdinalIgnoreCase));
        if (setting == null)
        {
            // An exact match wins over the "*" wildcard no matter its position in the list. The
            // wildcard is compared case-sensitively, but that does not matter for "*".
            setting = LogChanges.FirstOrDefault(x => x?.Collection == "*");
        }

        return setting;
    }
}

/// <summary>
/// Konfiguration für die Protokollierung von Änderungen an einer Collection.
/// </summary>
public class ChangeLogSetting
{
    /// <summary>
    /// Gibt den Namen der Collection zurück.
    /// </summary>
    public string Collection { get; set; }

    /// <summary>
    /// Gibt die maximale Anzahl der Protokolleinträge zurück.
    /// </summary>
    public int MaxEntries { get; set; } = 500;
}
