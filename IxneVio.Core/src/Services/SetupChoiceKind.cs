namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>What the setup wizard's start page offers instead of a raw address field.</summary>
public enum SetupChoiceKind
{
    /// <summary>
    /// These are not AccountKind values; Google, Harbor and HarborImap have no AccountKind of their
    /// own.
    /// </summary>
    Microsoft365,
    Google,
    Ews,
    ActiveSync,
    Jmap,
    Imap,
    Pop3,
    CalDav,
    Harbor,
    HarborImap
}
