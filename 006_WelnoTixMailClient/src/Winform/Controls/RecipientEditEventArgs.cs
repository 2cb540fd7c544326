namespace WelnoTix.MailClient.Winform.Controls;

public class RecipientEditEventArgs : System.EventArgs
{
    public RecipientEditEventArgs(Controls.EmailContact contact)
    {
        Contact = contact;
    }

    public EmailContact Contact { get; set; }

    public bool Cancel { get; set; }
}
