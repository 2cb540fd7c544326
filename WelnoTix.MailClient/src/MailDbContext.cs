using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// Datenbankkontext für das Mail-System
    /// </summary>
    [MongoConnectionName("Mail")]
    public class MailDbContext : MongoDbContext
    {
        /// <summary>
        /// Each repository is created on first access and then reused for the life of this context.
        /// </summary>
        private MailTemplates? mailTemplates;
        private MailLayouts? mailLayouts;
        private UserMailSignatures? userMailSignatures;
        private UserMailSnippets? userMailSnippets;
        private UserMailSettings? userMailSettings;
        private UserMailRecipients? userMailRecipients;
        private TitleTranslations? titleTranslations;

        /// <summary>
        /// Initialisiert eine neue Instanz des <see cref="MailDbContext"/>.
        /// </summary>
        public MailDbContext(MongoDbConfiguration config) : base(config) { }

        /// <summary>
        /// Gets the repository of mail templates.
        /// </summary>
        public MailTemplates MailTemplates => mailTemplates ??= new MailTemplates(this);

        /// <summary>
        /// Gets the repository of HTML layouts a template can wrap around its text.
        /// </summary>
        public MailLayouts MailLayouts => mailLayouts ??= new MailLayouts(this);

        /// <summary>
        /// Gets per user the personal signatures.
        /// </summary>
        public UserMailSignatures UserMailSignatures => userMailSignatures ??= new UserMailSignatures(this);

        /// <summary>
        /// Gets per user the personal snippets.
        /// </summary>
        public UserMailSnippets UserMailSnippets => userMailSnippets ??= new UserMailSnippets(this);

        /// <summary>
        /// Gets per user the personal mail settings.
        /// </summary>
        public UserMailSettings UserMailSettings => userMailSettings ??= new UserMailSettings(this);

        /// <summary>
        /// Gets per user the personal recipients.
        /// </summary>
        public UserMailRecipients UserMailRecipients => userMailRecipients ??= new UserMailRecipients(this);

        /// <summary>
        /// Gets the repository of title translations.
        /// </summary>
        public TitleTranslations TitleTranslations => titleTranslations ??= new TitleTranslations(this);
    }
}
