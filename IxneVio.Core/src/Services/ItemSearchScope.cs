namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Which folders a finder query walks — the current only, or every open account's.</summary>
public enum ItemSearchScope
{
    /// <summary>
    /// All spans the folders of every open account, not just the current one.
    /// </summary>
    CurrentFolder,
    All
}
