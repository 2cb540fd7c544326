/*
 * Data records, all derived from StoreItem, that link a mail address to a salutation or to an
 * attachment save folder, or link an address or domain to a sender address. Each has a static
 * IdFor that builds a normalized key.
 */
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Model
{
    public class SalutationItem : StoreItem
    {
        public string Address { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;

        public AddressForm Form { get; set; }
        public SalutationPerson Person { get; set; }

        // The case-insensitive identity of an address.
        public static string IdFor(string address) => address.Trim().ToLowerInvariant();
    }

    public class AttachmentFolderItem : StoreItem
    {
        public string Address { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;

        // The case-insensitive identity of an address.
        public static string IdFor(string address) => address.Trim().ToLowerInvariant();
    }

    public class SenderChoiceItem : StoreItem
    {
        public string Key { get; set; } = string.Empty;
        public bool IsDomain { get; set; }
        public string FromAddress { get; set; } = string.Empty;
        public bool Fixed { get; set; }

        public static string IdFor(string key, bool domain) => (domain ? "d:" : "a:") + key.Trim().TrimStart('@').ToLowerInvariant();
    }
}
