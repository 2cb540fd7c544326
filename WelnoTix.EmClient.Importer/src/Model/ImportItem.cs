namespace WelnoTix.EmClient.Importer.Model;

/// <summary>
/// Ein einzelner importierbarer Inhalt (Signatur oder Schnellbaustein) in EM-Client-Gestalt.
/// </summary>
public sealed class ImportItem
{
    /// <summary>Name des Inhalts.</summary>
    public required string Name { get; init; }

    /// <summary>Signatur oder Textbaustein.</summary>
    public required ItemKind Kind { get; init; }

    /// <summary>Woher der Inhalt stammt, z. B. Dateiname der Outlook-Signatur oder Vorlagenname.</summary>
    public required string SourceLabel { get; init; }

    /// <summary>Optionaler Betreff.</summary>
    public string Subject { get; set; } = "";

    /// <summary>Optionale Anhänge.</summary>
    public List<ItemAttachment> Attachments { get; } = [];

    /// <summary>Anzahl eingebetteter Bilder.</summary>
    public int ImageCount { get; set; }

    /// <summary>Status gegenüber dem zentralen EM-Client-Stand.</summary>
    public ItemStatus Status { get; set; }

    /// <summary>Id in EM-Client, falls dieser Eintrag schon existiert.</summary>
    public long? ExistingId { get; set; }

    /// <summary>Eindeutige Kennung in EM-Client, falls dieser Eintrag schon existiert.</summary>
    public string? ExistingUniqueId { get; set; }

    /// <summary>Bereits vorhandener HTML-Inhalt.</summary>
    public string? ExistingBody { get; set; }

    /// <summary>Bereits vorhandene Styleinformation.</summary>
    public string? ExistingStyles { get; set; }

    /// <summary>True, wenn der Eintrag fehlerfrei gelesen wurde und nicht vom Server verwaltet wird.</summary>
    public bool IsImportable => Error is null
                                && Status != ItemStatus.Locked;

    /// <summary>Ob der Inhalt zur Übernahme ausgewählt ist.</summary>
    public bool Selected { get; set; }

    /// <summary>Eingebetteter E-Mail-tauglicher HTML-Code.</summary>
    public string Body { get; set; } = "";

    /// <summary>Ggf. extrahiertes CSS der Signatur.</summary>
    public string Styles { get; set; } = "";

    /// <summary>Fehlermeldung, falls der Inhalt nicht lesbar ist.</summary>
    public string? Error { get; set; }

    /// <summary>Anzeige-Text der Art.</summary>
    public string KindText => Kind switch
    {
        ItemKind.Signature => "Signatur",
        ItemKind.Snippet => "Textbaustein",
        ItemKind.Template => "Vorlage",
        _ => "?"
    };

    /// <summary>Anzeige-Text des Status.</summary>
    public string StatusText => Error is not null ? "Fehler" : Status switch
    {
        ItemStatus.New => "Neu",
        ItemStatus.Exists => "Bereits vorhanden",
        ItemStatus.Locked => "Vom Server verwaltet",
        _ => "?"
    };
}

/// <summary>Ein Anhang eines importierbaren Inhalts.</summary>
public sealed class ItemAttachment
{
    /// <summary>Anzeigename des Anhangs.</summary>
    public required string FileName { get; init; }

    /// <summary>Rohdaten des Anhangs.</summary>
    public required byte[] Content { get; init; }

    /// <summary>Optional MIME-CID der eingebetteten Datei.</summary>
    public string? ContentId { get; init; }

    /// <summary>Optional MIME-Typ.</summary>
    public string? ContentType { get; init; }
}
