using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Ziel eines Imports: Konto, übergeordneter Ordner und gegebenenfalls ein Unterordner.
/// </summary>
public sealed record PstImportTarget(MailAccount Account, FolderItem? Parent, string Subfolder);

/// <summary>Ergebnis eines .pst-Imports.</summary>
public sealed class PstImportResult
{
    /// <summary>ID des Zielordners.</summary>
    public string TargetFolderId { get; set; } = string.Empty;
    /// <summary>Kennungen der beim Import neu angelegten Ordner.</summary>
    public HashSet<string> NewFolderIds { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Number of messages imported.
    /// </summary>
    public int Messages { get; set; }
    /// <summary>
    /// Number of folders created during the import.
    /// </summary>
    public int Folders { get; set; }
    /// <summary>Bereits vorhandene Nachrichten (gleiche Message-ID).</summary>
    public int Duplicates { get; set; }
    /// <summary>Übersprungene Elemente, die keine E-Mail sind (Termine, Kontakte, …).</summary>
    public int NotMail { get; set; }
    /// <summary>
    /// Error texts in readable form; a failed folder or message is added here and the import
    /// continues.
    /// </summary>
    public List<string> Errors { get; } = [];
}
