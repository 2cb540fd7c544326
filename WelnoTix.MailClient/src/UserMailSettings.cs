using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient;

/// <summary>
/// E-Mail-Einstellungen pro User (FromName, FromEmail etc.). Single-Document pro Login.
/// </summary>
[ManualID]
public class UserMailSetting : MongoEntity<string>
{
    // CompanyName  global -> EmailSetting.SmtpFromName
    // CompanyEmail global -> EmailSetting.SmtpFromEmail
    public string FromName { get; set; } = string.Empty;
    public string FromEmail { get; set; } = string.Empty;

    // DefaultSignatureId referenziert UserMailSignature.Id (null = keine Standard-Signatur)
    public string? DefaultSignatureId { get; set; }

    // === Kopiervorlage / Textbaustein: neue Mail wird mit diesen Werten geöffnet ===
    public string FontFamily { get; set; } = string.Empty;      // leer = App-Standard
    /// <summary>
    /// Zero and empty values mean "use the application default", so 0 is never a real font size or
    /// line height.
    /// </summary>
    public double FontSize { get; set; }                        // 0 = App-Standard
    public bool FontBold { get; set; }
    public bool FontItalic { get; set; }
    public bool FontUnderline { get; set; }
    public string FontColor { get; set; } = string.Empty;       // leer = App-Standard
    public double FontLineHeight { get; set; }                  // 0 = App-Standard

    /// <summary>Findet die Standard-Signatur eines Users (Id-Referenz oder IsDefault-Fallback).</summary>
    public static UserMailSignature? FindDefaultSignature(
        UserMailSetting? setting, IEnumerable<UserMailSignature> signatures)
        => setting?.DefaultSignatureId is { } id
            ? signatures.FirstOrDefault(s => s.Id == id)
            : signatures.FirstOrDefault(s => s.IsDefault);
}

[MongoCollectionName("UserSettings")]
public class UserMailSettings(MongoDbContext context) : MongoRepository<UserMailSetting, string>(context)
{
    /// <summary>Lädt das Setting des Users oder legt eines an.</summary>
    public UserMailSetting GetOrCreate(string userName)
    {
        UserMailSetting? setting = Find(x => x.Id == userName, true).FirstOrDefault();
        if(setting == null)
        {
            // A new setting is returned unsaved; it exists in the database only after the caller
            // stores it.
            setting = new UserMailSetting { Id = userName };
        }
        return setting;
    }
}
