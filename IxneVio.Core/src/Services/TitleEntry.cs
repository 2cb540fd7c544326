using System.Text.Json.Serialization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Ein Eintrag der Titel- und Anredeliste.
/// </summary>
public sealed class TitleEntry
{
    public string Title { get; set; } = string.Empty;

    public string Male { get; set; } = string.Empty;
    public string Female { get; set; } = string.Empty;

    /// <summary>Sprachkürzel, für den der Eintrag gilt; leer bedeutet "de".</summary>
    public string Language { get; set; } = string.Empty;

    /// <summary>
    /// Entries with this set are excluded from use.
    /// </summary>
    public bool Ignore { get; set; }

    /// <summary>Soll der Titel erhalten bleiben?</summary>
    public bool Keep { get; set; }

    /// <summary>Ohne Angabe Deutsch.</summary>
    [JsonIgnore] public string Lang => string.IsNullOrEmpty(Language) ? "de" : Language;
}
