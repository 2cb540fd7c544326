using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// One candidate shown in the import dialog: something Outlook (or an .oft file) has,
/// ready to be ticked and imported.
/// </summary>
public sealed class OutlookImportEntry {
    public required OutlookImportKind Kind { get; init; }
    public required string Name { get; set; }
    public string Source { get; init; } = string.Empty;

    /// <summary>What the item really is, when the name on it is a header
    /// rather than a name. Shown under the name; empty
    /// when there is nothing more to say.</summary>
    public string Detail { get; set; } = string.Empty;

    /// <summary>What a signature is the default for, shown as its own
    /// column; empty for anything else.</summary>
    public string SignatureFor { get; init; } = string.Empty;

    /// <summary>The Outlook profile this came from.</summary>
    public string Profile { get; set; } = string.Empty;

    /// <summary>
    /// Every other profile that carries the same item, when there is more than one.
    /// </summary>
    public List<string> AlsoInProfiles { get; } = [];

    public string ProfileText {
        get {
            if (AlsoInProfiles.Count == 0) return Profile;
            // For example Profile "Work" also found in "Home" and "Old" shows as the localized
            // form of "Work (auch in Home, Old)".
            return L.T("{0} (auch in {1})", Profile, string.Join(", ", AlsoInProfiles));
        }
    }

    public bool Exists { get; set; }
    public string? Error { get; set; }
    public object? Payload { get; init; }
    public bool Selected { get; set; }

    /// <summary>
    /// Only an error blocks import; an entry that already exists can still be imported.
    /// </summary>
    public bool IsImportable => Error == null;

    public string KindText => Kind switch {
        OutlookImportKind.Signature => "Signatur",
        OutlookImportKind.Snippet   => "Schnelltext",
        OutlookImportKind.Template  => "Vorlage",
        OutlookImportKind.Category  => "Kategorie",
        OutlookImportKind.Rule      => "Regel",
        OutlookImportKind.Favorite  => "Favorit",
        OutlookImportKind.Account   => "Konto",
        OutlookImportKind.Contact   => "Kontakt",
        _                           => "Termin"
    };

    /// <summary>
    /// An error takes precedence over the existing/new status.
    /// </summary>
    public string StatusText => Error ?? (Exists ? L.T("Bereits vorhanden") : L.T("Neu"));
}

/// <summary>What ran: what came across, what did not, and why.</summary>
public sealed class OutlookImportResult {
    /// <summary>How many things came across, by what they were.</summary>
    public Dictionary<OutlookImportKind, int> Imported { get; } = [];

    /// <summary>Tally one item brought across.</summary>
    public void Count(OutlookImportKind kind) => Imported[kind] = Imported.GetValueOrDefault(kind) + 1;

    /// <summary>
    /// Skipped is a plain number set by the caller, kept apart from Errors, which holds messages.
    /// </summary>
    public int Skipped { get; set; }
    public List<string> Errors { get; } = [];
    public List<string> Notes { get; } = [];
}
