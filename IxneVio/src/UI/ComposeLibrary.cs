/*
 * Groups imported mail templates, signatures and mail accounts into one record value.
 */
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.UI;

public sealed record ComposeLibrary(
    List<MailTemplateItem> Imported,
    List<SignatureItem> Signatures,
    List<MailAccount> Accounts);
