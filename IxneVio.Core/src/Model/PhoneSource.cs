namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Quelle für die Rufnummernsuche: Datei, Datenbank oder die Kontakte.</summary>
public class PhoneSource
{
    public string Id { get; set; } = StoreItem.NewId();

    public string Name { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public PhoneSourceKind Kind { get; set; }

    /// <summary>Datei (CSV, Excel).</summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>CSV-Trennzeichen; leer = automatisch.</summary>
    public string Delimiter { get; set; } = string.Empty;

    /// <summary>Die erste Zeile enthält die Spaltennamen.</summary>
    public bool HasHeader { get; set; } = true;

    /// <summary>Excel-Tabellenblatt; leer = das erste.</summary>
    public string Sheet { get; set; } = string.Empty;

    /// <summary>Geschützte Verbindungszeichenfolge (Datenbanken).</summary>
    public string ProtectedConnectionString { get; set; } = string.Empty;

    public string Database { get; set; } = string.Empty;

    /// <summary>Tabelle, Abfrage bzw. Sammlung.</summary>
    public string Table { get; set; } = string.Empty;

    /// <summary>MongoDB-Filter (JSON).</summary>
    public string Filter { get; set; } = string.Empty;

    /// <summary>Spalten mit Rufnummern, durch Komma getrennt.</summary>
    public string NumberFields { get; set; } = string.Empty;

    /// <summary>Anzeige des Treffers mit Spaltenplatzhaltern.</summary>
    public string DisplayFormat { get; set; } = string.Empty;

    /// <summary>Spalten für PLZ/Ort, aus denen die Ortsvorwahl folgt.</summary>
    public string AreaFields { get; set; } = string.Empty;

    /// <summary>Landesvorwahl dieser Quelle; leer = die der Regel.</summary>
    public string CountryCode { get; set; } = string.Empty;

    /// <summary>Ortsvorwahl dieser Quelle; leer = die der Regel.</summary>
    public string AreaCode { get; set; } = string.Empty;

    public override string ToString() => Name;
}
