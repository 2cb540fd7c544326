using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient;

/// <summary>
/// Ignore and DoNotTranslate are both flags; the stored translations apply only when neither is
/// set.
/// </summary>
[MongoCollectionName("TitleTranslations")]
public class TitleTranslations(MongoDbContext context) : MongoRepository<TitleTranslation, string>(context)
{
}

public class TitleTranslation : MongoEntity<string>
{
    /// <summary>If true, remove the title (e.g. Ing.) entirely</summary>
    public bool Ignore { get; set; }
    /// <summary>If true, keep the title as-is (e.g. Dr.)</summary>
    public bool DoNotTranslate { get; set; }
    /// <summary>Translation for MALE (German: Herr)</summary>
    public string MaleTranslation { get; set; } = string.Empty;
    /// <summary>Translation for FEMALE (German: Fr.)</summary>
    public string FemaleTranslation { get; set; } = string.Empty;
}
