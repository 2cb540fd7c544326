/*
 * Event data carrying the contact being edited and a settable Cancel flag, which starts false.
 */
namespace WelnoTix.MailClient.Winform.Controls;

public class RecipientEditEventArgs : System.EventArgs
{
    public RecipientEditEventArgs(EmailContact contact)
    {
        Contact = contact;
    }

    public EmailContact Contact { get; set; }

    public bool Cancel { get; set; }
}
