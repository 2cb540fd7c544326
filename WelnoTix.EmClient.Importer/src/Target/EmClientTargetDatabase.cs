namespace WelnoTix.EmClient.Importer.Target;

/// <summary>
/// Eintrag, wie er bereits in der Ziel-Instanz liegt - der Ausschnitt,
/// den der Abgleich braucht.
/// </summary>
/// <param name="Id">Lokale Kennung.</param>
/// <param name="UniqueId">Weltweite Kennung.</param>
/// <param name="Type">Eintragsart.</param>
/// <param name="Name">Anzeigename.</param>
/// <param name="DataSource">Herkunft (3 = Server, 4 = lokal).</param>
/// <param name="Body">Gespeicherter Inhalt.</param>
/// <param name="Styles">Stylesheet der Vorlage.</param>
public sealed record ExistingEntry(
    long Id, string UniqueId, int Type, string Name,
    int DataSource, string Body, string Styles)
{
    /// <summary>
    /// Wert von <c>DataSource</c> fuer serververwaltete Eintraege.
    /// </summary>
    public const int ServerManagedDataSource = 3;

    /// <summary>
    /// Wert von <c>DataSource</c> fuer lokale Eintraege.
    /// </summary>
    public const int LocalDataSource = 4;

    /// <summary>
    /// Gesetzt, wenn der Eintrag vom Server verwaltet wird.
    /// </summary>
    public bool IsServerManaged => DataSource == ServerManagedDataSource;
}

/// <summary>
/// Ergebnis eines Imports.
/// </summary>
/// <param name="Inserted">Angelegte Zeilen.</param>
/// <param name="Updated">Vorhandene Zeilen, deren Inhalt ersetzt wurde.</param>
/// <param name="Failed">Zeilen, deren Transaktion scheiterte.</param>
/// <param name="BackupFolder">Ordner der Sicherung, falls eine angelegt wurde.</param>
/// <param name="Errors">Fehlgeschlagene Zeilen mit ihrem Namen.</param>
public sealed record ImportReport(
    int Inserted, int Updated, int Failed,
    string? BackupFolder, List<string> Errors);
