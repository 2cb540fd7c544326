namespace WelnoTix.MailClient.IxneVio.Model;

/// <summary>
/// The part every folder-content item shares across mail, contacts,
/// events and tasks — the three fields the reconciliation queries match
/// on.
/// </summary>
public interface IFolderItem
{
    /// <summary>
    /// Together with FolderId, scopes the RemoteId match to one account's folder during
    /// reconciliation.
    /// </summary>
    string AccountId { get; set; }
    string FolderId { get; set; }

    /// <summary>The item's id on its server — the reconciliation key.</summary>
    string RemoteId { get; set; }
}
