using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Repository der HTML-Layouts, die ein Template um seinen Text legt.
    /// </summary>
    [MongoCollectionName("Layouts")]
    public class MailLayouts : MongoRepository<MailLayout, string>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="MailLayouts"/>-Klasse mit dem angegebenen <see cref="MongoDbContext"/>.
        /// </summary>
        public MailLayouts(MongoDbContext context) : base(context)
        {
        }
    }
}
