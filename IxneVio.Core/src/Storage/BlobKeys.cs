namespace WelnoTix.MailClient.IxneVio.Storage;

/// <summary>
/// Well-known blob ids.
/// </summary>
public static class BlobKeys
{
    /// <summary>
    /// The salutation store's binary file (<c>salutation.data</c>).
    /// </summary>
    public const string SalutationData = "salutation.data";
}
