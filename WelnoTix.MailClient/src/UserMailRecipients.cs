using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient;

/// <summary>
/// Persistierte Letzte-Empfänger-Liste pro User. Wird beim Senden einer E-Mail
/// aus Et.ToMailAdress/ToMailName gebaut und beim Öffnen des Composers an den
/// letzten Empfängern als Dropdown angeboten.
/// </summary>
[ManualID]
public class UserMailRecipient : MongoEntity<string>
{
    /// <summary>Eindeutige ID: userName + "|" + Email (kleingeschrieben).</summary>
    public static string MakeId(string userName, string email)
        => userName + "|" + email.Trim().ToLowerInvariant();

    /// <summary>User-Login (Et.SetUserName) - damit jeder User seine eigene Liste hat.</summary>
    public string UserName { get; set; } = string.Empty;

    /// <summary>Empfänger-Adresse (Display-Case wie im Letzten verwendet).</summary>
    public string Email { get; set; } = string.Empty;

    /// <summary>Empfänger-Anzeigename.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Wie oft ausgewählt - für Sortierung nach Popularität (optional).</summary>
    public int UseCount { get; set; }

    /// <summary>Letzte Verwendung - für Sortierung (optional).</summary>
    public DateTime LastUsed { get; set; }
}

[MongoCollectionName("UserRecipients")]
public class UserMailRecipients(MongoDbContext context) : MongoRepository<UserMailRecipient, string>(context)
{
    /// <summary>
    /// Trägt einen Empfänger in die User-Liste ein (Upsert) bzw. erhöht den UseCount.
    /// </summary>
    public void RegisterUse(string userName, string email, string name)
    {
        // The id lowercases and trims only the address, so differing case in the same address maps
        // to one entry, while the user name stays case-sensitive.
        string id = UserMailRecipient.MakeId(userName, email);
        UserMailRecipient? existing = Find(x => x.Id == id, true).FirstOrDefault();

        // New entries start at UseCount 0 and are incremented below, so the first use stores 1.
        if(existing == null)
        {
            existing = new UserMailRecipient
            {
                Id = id,
                UserName = userName,
                Email = email.Trim()
            };
        }

        existing.UseCount++;
        existing.LastUsed = DateTime.UtcNow;

        // Name bevorzugt aktuell angegebenen Display-Name
        if(!string.IsNullOrWhiteSpace(name))
        {
            existing.Name = name.Trim();
        }

        // Read and write are separate calls, so two concurrent uses can both read the same count
        // and lose one increment.
        Upsert(existing);
    }
}
