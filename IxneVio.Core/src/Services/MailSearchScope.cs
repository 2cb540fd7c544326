namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>The search scopes.</summary>
public enum MailSearchScope
{
    /// <summary>
    /// Searches only the selected folder, without its subfolders; the later scopes each cover more.
    /// </summary>
    CurrentFolder,

    /// <summary>The current folder and its subfolders.</summary>
    Subfolders,

    /// <summary>The current folder's mailbox.</summary>
    CurrentMailbox,

    /// <summary>Every open account's tree.</summary>
    AllMailboxes
}
