namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Pflege der Liste vertrauter Bild-Absender: Einträge sehen und entfernen. Hinzugefügt wird über die
/// Hinweisleiste im Lesebereich.
/// </summary>
public class ImageSendersDialog : TextListDialog
{
    public ImageSendersDialog(IEnumerable<string> senders)
        : base(senders, "Bilder immer laden",
            "Von diesen Absendern werden Bilder aus dem Internet immer geladen. Hinzufügen können Sie Absender über die Hinweisleiste im Lesebereich.")
    {
    }

    /// <summary>Die verbliebenen Absender.</summary>
    public List<string> Senders => Entries;
}
