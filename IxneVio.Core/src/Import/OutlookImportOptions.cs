namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// What the user picked before importing: which Outlook folders to look in, and
/// which kinds of item to actually bring across.
/// </summary>
public sealed class OutlookImportOptions {
    public bool Signatures { get; set; } = true;
    public bool QuickParts { get; set; } = true;
    public bool Templates  { get; set; } = true;
    public bool Categories { get; set; } = true;
    public bool Rules      { get; set; } = true;
    public bool Favorites  { get; set; } = true;
    public bool Accounts   { get; set; } = true;
    /// <summary>
    /// Contacts and appointments are off by default, unlike every other kind, so the user has to
    /// ask for them.
    /// </summary>
    public bool Contacts   { get; set; }
    public bool Appointments { get; set; }

    /// <summary>An .oft the user pointed at directly, for when no Outlook profile is at hand.</summary>
    public List<string> ExtraTemplateFiles { get; set; } = [];

    /// <summary>The Outlook profiles to read from.</summary>
    public List<string> OutlookProfiles { get; set; } = [];

    /// <summary>An explicit Thunderbird profile folder, when auto-detection guesses wrong.</summary>
    public string? ThunderbirdProfile { get; set; }
}
