/*
 * Part of the mail module view that drops a group of messages from the displayed list by their
 * ids.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MailKit;
using MailKit.Search;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class MailModuleView : UserControl, IModuleView
{
	// Entfernt die Nachrichten der Gruppe aus der Nachrichtenliste.
	private void RemoveGroupFromList(IReadOnlyList<MailItem> group)
	{
		// Only the ids are handed over, so the list matches its entries by id, not by item
		// reference.
		messageList.RemoveItems(group.Select(i => i.Id));
	}
}
