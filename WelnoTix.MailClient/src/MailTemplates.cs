using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Repository der E-Mail-Vorlagen.
    /// </summary>
    [MongoCollectionName("Templates")]
    public class MailTemplates : MongoRepository<MailTemplate, string>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="MailTemplates"/>-Klasse mit dem angegebenen <see cref="MongoDbContext"/>.
        /// </summary>
        public MailTemplates(MongoDbContext context) : base(context)
        {
        }
    }
}
