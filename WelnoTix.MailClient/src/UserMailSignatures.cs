/*
 * Stores per-user mail signatures in the "Signatures" collection, with ids set by the caller. Each
 * signature has an owner name, a display name, HTML content and a default flag.
 */
using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient;

/// <summary>
/// Persistente E-Mail-Signaturen pro Benutzer.
/// Wird aus den E-Mail-Einstellungen verwaltet.
/// </summary>
[ManualID]
public class UserMailSignature : MongoEntity<string>
{
    public string UserName
    {
        get; set;
    } = string.Empty;
    public string Name
    {
        get; set;
    } = string.Empty;          // Anzeigename, z.B. 'Standard'

    [ExcludeFromListView]
    [ExcludeFromBoundPanel]
    public string Html
    {
        get; set;
    } = string.Empty;

    /// <summary>
    /// UserMailSetting.FindDefaultSignature checks this flag only when the setting has no
    /// DefaultSignatureId.
    /// </summary>
    public bool IsDefault
    {
        get; set;
    }
}

[MongoCollectionName("Signatures")]
public class UserMailSignatures(MongoDbContext context) : MongoRepository<UserMailSignature, string>(context)
{ }
