namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>Which kind of change a <see cref="ChangeEntry" /> describes.</summary>
public enum ChangeKind
{
    /// <summary>Item added or modified — fetch it again if needed.</summary>
    Upsert,

    /// <summary>Item removed.</summary>
    Delete,

    /// <summary>Complete state changed (import) — fetch the folder anew.</summary>
    Reset,

    /// <summary>
    /// Only a shared status changed (e.g. a lease), no item content.
    /// </summary>
    Status
}
