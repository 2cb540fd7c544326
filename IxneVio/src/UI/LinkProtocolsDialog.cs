namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Die Protokolle, deren Links ohne Rückfrage geöffnet werden; hier lässt sich die Rückfrage wieder
/// einschalten, indem ein Protokoll entfernt wird.
/// </summary>
public class LinkProtocolsDialog : TextListDialog
{
    public LinkProtocolsDialog(IEnumerable<string> protocols)
        : base(protocols, "Links ohne Rückfrage öffnen",
            "Links mit diesen Protokollen werden ohne Rückfrage mit dem zuständigen Programm geöffnet. Hinzufügen können Sie Protokolle mit „Nie wieder fragen“ beim Öffnen eines Links.")
    {
    }

    /// <summary>Die verbliebenen Protokolle.</summary>
    public List<string> Protocols => Entries;
}
