using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient
{
    /// <summary>
    /// A reusable HTML layout that wraps around a template's text.
    /// </summary>
    [ManualID]
    public class MailLayout : MongoEntity<string>
    {
        /// <summary>
        /// The ID is set by hand and serves as the layout's name, as templates refer to it through
        /// LayoutId.
        /// </summary>
        public string? Description { get; set; }

        [ExcludeFromBoundPanel]
        [ExcludeFromListView]
        public string? Html { get; set; }
    }
}
