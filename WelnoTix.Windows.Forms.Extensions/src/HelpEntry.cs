namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// Ein Hilfethema aus der Hilfe-Datenbank. Die Kennung ist der Name des Bereichs (Formular oder
/// UserControl), bei einem Feldthema gefolgt von "#" und dem Namen des Felds.
/// </summary>
public class HelpEntry
{
    private const char Separator = '#';

    public string Id { get; set; } = "";
    public string ReadableName { get; set; } = "";
    /// <summary>Hilfetext (RTF); leer, solange es noch keine Hilfe gibt.</summary>
    public string HelpText { get; set; } = "";
    /// <summary>Eigene Notizen (RTF).</summary>
    public string Notes { get; set; } = "";
    /// <summary>Fassung des Autorentexts; 0, solange nur Notizen eines Benutzers bestehen.</summary>
    public int Revision { get; set; }

    /// <summary>Name des Bereichs vor dem "#".</summary>
    public string FormName => Id.Contains(Separator) ? Id[..Id.IndexOf(Separator)] : Id;

    /// <summary>Name des Felds nach dem "#", leer für den ganzen Bereich.</summary>
    public string ControlName => Id.Contains(Separator) ? Id[(Id.IndexOf(Separator) + 1)..] : "";

    public bool IsControlEntry => Id.Contains(Separator);

    /// <summary>Noch ohne Autorentext: Benutzer dürfen die Bezeichnung selbst vergeben.</summary>
    public bool IsUserEntry => Revision == 0;

    /// <summary>Kennung eines Bereichs oder, mit Feldname, eines Felds darin.</summary>
    public static string GetId(string area, string? controlName)
        => string.IsNullOrEmpty(controlName) ? area : area + Separator + controlName;
}
