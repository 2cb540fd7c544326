namespace WelnoTix.MongoDbFramework;

/// <summary>
/// Aktion für die Änderungsverfolgung.
/// </summary>
public enum ChangeLogAction
{
    /// <summary>
    /// Einfügen.
    /// </summary>
    Insert = 0,

    /// <summary>
    /// Aktualisieren.
    /// </summary>
    Update = 1
}
