/*
 * A contact that holds other contacts; Members starts as an empty list.
 */
namespace WelnoTix.MailClient.Winform.Controls;

public sealed class EmailContactGroup : EmailContact
{
    public List<EmailContact> Members { get; set; } = [];
}
