using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Die gemeinsamen Mail-Aktionen (Kontakt aus Signatur, Standardanrede, Wiedervorlage, Reaktion,
/// Aufgabe, Termin, Regel) für das Menüband des Mail-Ordners und des Mail-Fensters.
///
/// Keine Zustandsverwaltung hier: was die anzeigende Fläche an Daten braucht (die gelesene
/// Nachricht, das aktuelle Element), reicht sie als Parameter mit.
/// </summary>
public static class MailActions
{
	/// <summary>
	/// Legt aus der Signatur (oder dem Kopf) des gelesenen E-Mails einen Kontakt an – oder, wenn der
	/// <paramref name="selection">markierte Text</paramref> angegeben wird, aus dem.
	///
	/// Ist zur Adresse des Absenders schon ein Kontakt gespeichert, wird angeboten, ihn zu ergänzen
	/// (siehe <see cref="UpdateExistingAsync"/>).
	/// </summary>
	public static async Task CreateContactFromSignatureAsync(
		Avalonia.Controls.Window owner, ProfileSession session, MimeMessage? message, MailItem? item,
		string? selection)
	{
		try
		{
			// The sender comes from the parsed message first, then from the stored item. Only the
			// address is trimmed, so an address of blanks counts as empty further down.
			string fromName = message?.From.Mailboxes.FirstOrDefault()?.Name ?? item?.FromName ?? string.Empty;
			string fromAddress = (message?.From.Mailboxes.FirstOrDefault()?.Address ?? item?.FromAddress
				?? string.Empty).Trim();

			ContactItem proposed;
			// Marked text takes precedence over the whole mail, and it must contain an address.
			// The stored body text is parsed without that requirement.
			if (!string.IsNullOrWhiteSpace(selection))
				proposed = SignatureParser.Parse(selection, fromName, fromAddress, mustContainEmail: true);
			else if (message != null)
				proposed = SignatureParser.FromMessage(message);
			else if (item != null)
				proposed = SignatureParser.Parse(item.BodyText, fromName, fromAddress, mustContainEmail: false);
			else return;

			// Without a sender address there is nothing to match, so the lookup is skipped and a
			// new contact is always proposed.
			ContactItem? existing = fromAddress.Length == 0 ? null : await FindContactAsync(session, fromAddress);
			// True means the dialog settled it, whether the contact was extended or the user
			// cancelled. Only the choice "new contact" falls through to the steps below.
			if (existing != null && await UpdateExistingAsync(owner, session, existing, proposed))
				return;

			// With only a message and no item, the account is null and the default contacts folder
			// is used without an account.
			var target = await session.Items.GetDefaultFolderAsync(FolderKind.Contacts, createLocal: true,
				accountId: item?.AccountId);
			if (target == null) return;

			// Folder and account come from the target folder, so the new contact is stored where
			// it will later be found.
			proposed.FolderId = target.Id;
			proposed.AccountId = target.AccountId;
			new ContactWindow(session, proposed, isNew: true).Show(owner);
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(owner, L.T("Kontakt aus Signatur erstellen"), ex); }
	}

	/// <summary>
	/// Bietet an, den Kontakt, der zum Absender schon gespeichert ist, zu <b>ergänzen</b> – statt gleich
	/// einen neuen aus den Feldern der Signatur anzulegen. Die Felder, die der Kontakt schon hat, bleiben
	/// unberührt (siehe <see cref="SignatureParser.FillEmpty"/>).
	///
	/// → <b>true</b>, wenn es hier entschieden ist – bewusst oder weil der Nutzer abgebrochen hat; dann
	/// legt der Aufrufer keinen neuen Kontakt an.
	/// </summary>
	static async Task<bool> UpdateExistingAsync(Avalonia.Controls.Window owner, ProfileSession session,
		ContactItem existing, ContactItem found)
	{
		// The fields are filled into a clone, so the stored contact stays unchanged if the user
		// cancels or creates a new contact instead.
		var copy = ContactWindow.Clone(existing);
		var conflicts = new List<string>();
		List<string> filled = SignatureParser.FillEmpty(copy, found, conflicts);

		// The line breaks are passed as arguments instead of being written into the text to be
		// translated.
		string text = L.T("„{0}“ ist bereits als Kontakt gespeichert.{1}{2}", existing.FileAs, "\n", "\n");
		text += filled.Count > 0
			? L.T("Aus der Signatur ergänzt würden:{0}  • {1}{2}{3}", "\n", string.Join("\n  • ", filled), "\n", "\n")
			: L.T("Die Signatur enthält keine Angaben, die im Kontakt noch fehlen.{0}{1}", "\n", "\n");
		if (conflicts.Count > 0)
			text += L.T("Abweichend (wird nicht übernommen, bitte im Formular prüfen):{0}  • {1}{2}{3}", "\n",
				string.Join("\n  • ", conflicts), "\n", "\n");

		// TrimEnd drops the blank lines that the last section leaves at the end.
		var choice = new DialogWindow(L.T("Kontakt aus Signatur"), text.TrimEnd(),
			[L.T("Vorhandenen Kontakt ergänzen"), L.T("Neuen Kontakt anlegen"), L.T("Abbrechen")]);
		// The result is the index of the button: 0 extends, 1 creates a new contact, 2 cancels.
		int pick = await choice.ShowDialog<int>(owner);
		if (pick == 1) return false;                            // neuen anlegen
		if (pick == 0)
			new ContactWindow(session, filled.Count == 0 ? ContactWindow.Clone(existing) : copy, isNew: false).Show(owner);
		return true;                                            // ergänzt – oder abgebrochen
	}

	/// <summary>
	/// Der Kontakt zu einer Adresse – sowohl im Hauptordner als auch in den
	/// <b>zusätzlichen Kontaktordnern</b>.
	/// </summary>
	public static Task<ContactItem?> FindContactAsync(ProfileSession session, string address)
		=> ContactCards.FindByEmailAsync(session, address);

	/// <summary>
	/// Öffnet den Kontakt zu einer Adresse – oder legt einen neuen an, wenn keiner vorhanden ist.
	/// </summary>
	public static async Task OpenContactForAddressAsync(Avalonia.Controls.Window owner, ProfileSession session,
		string name, string address, string? accountId)
	{
		try
		{
			var existing = await FindContactAsync(session, address);
			if (existing != null)
			{
				new ContactWindow(session, ContactWindow.Clone(existing), isNew: false).Show(owner);
				return;
			}
			var target = await session.Items.GetDefaultFolderAsync(FolderKind.Contacts, createLocal: true,
				accountId: accountId);
			if (target == null) return;
			var candidate = ContactCards.NewContact(target, name, address);
			new ContactWindow(session, candidate, isNew: true).Show(owner);
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(owner, L.T("Kontakt öffnen"), ex); }
	}

	/// <summary>
	/// Die Standardanrede zum Absender des gelesenen E-Mails – bei einer eigenen E-Mail zum ersten
	/// Empfänger (siehe <see cref="SalutationWindow"/>).
	/// </summary>
	public static async Task GenerateSalutationAsync(Avalonia.Controls.Window owner, ProfileSession session,
		MimeMessage? message, MailItem? item)
	{
		try
		{
			string fromName = message?.From.Mailboxes.FirstOrDefault()?.Name ?? item?.FromName ?? string.Empty;
			string fromAddress = (message?.From.Mailboxes.FirstOrDefault()?.Address ?? item?.FromAddress
				?? string.Empty).Trim();

			// Ist eine der eigenen Adressen im Kopf: dann gilt der Empfänger – der Absender ist man selbst.
			if (await IsOwnAsync(session, fromAddress, item))
			{
				string name = message?.To.Mailboxes.FirstOrDefault()?.Name
					?? item?.To.FirstOrDefault()?.Name ?? string.Empty;
				string address = (message?.To.Mailboxes.FirstOrDefault()?.Address
					?? item?.To.FirstOrDefault()?.Address ?? string.Empty).Trim();
				fromName = name;
				fromAddress = address;
			}
			// An own mail without a recipient, or a mail without a sender, has nothing to address,
			// so the method returns.
			if (fromAddress.Length == 0) return;
			await SalutationWindow.EditAsync(owner, session, fromAddress, fromName);
		}
		catch (Exception ex)
		{ await Dialogs.ErrorAsync(owner, L.T("Standardanrede generieren"), ex); }
	}

	/// <summary>
	/// Ist die Adresse eine eigene – das Postfach selbst oder eine freigegebene Mailbox – oder liegt die
	/// E-Mail in den gesendeten Elementen? Dann gehört zur Anrede der Empfänger.
	/// </summary>
	static async Task<bool> IsOwnAsync(ProfileSession session, string address, MailItem? item)
	{
		var accounts = await session.Accounts.GetSendingAccountsAsync();
		// The address is compared case-insensitively against each sending account and all of its
		// shared mailboxes.
		if (accounts.Any(a => string.Equals(a.EmailAddress, address, StringComparison.OrdinalIgnoreCase)
			|| a.AllSharedMailboxes.Any(s => string.Equals(s, address, StringComparison.OrdinalIgnoreCase))))
			return true;
		// The sent folder check needs a stored item, so a bare message is never treated as your
		// own this way.
		if (item == null) return false;
		var folder = await session.Store.GetAsync<FolderItem>(Collections.Folders, item.FolderId);
		return folder?.Special == SpecialFolder.Sent;
	}

	/// <summary>
	/// Das Wiedervorlage-Menü: heute, morgen, diese Woche, nächste Woche oder an einem gewählten Tag
	/// (siehe <see cref="FollowUp"/>).
	/// </summary>
	public static void ShowFollowUpMenu(Control anchor, Avalonia.Controls.Window owner,
		Func<FollowUp, Task> apply, Func<DateTime, Task> applyDate)
	{
		var flyout = new MenuFlyout();
		void Add(string text, Symbol symbol, Func<Task> clicked)
		{
			var item = new MenuItem { Header = text, Icon = new SymbolIcon { Symbol = symbol, FontSize = 16 } };
			item.Click += async (_, _) => await clicked();
			flyout.Items.Add(item);
		}
		Add(L.T("Heute"), Symbol.CalendarToday, () => apply(FollowUp.Today));
		Add(L.T("Morgen"), Symbol.CalendarAgenda, () => apply(FollowUp.Tomorrow));
		Add(L.T("Diese Woche"), Symbol.CalendarWorkWeek, () => apply(FollowUp.ThisWeek));
		Add(L.T("Nächste Woche"), Symbol.Calendar, () => apply(FollowUp.NextWeek));
		Add(L.T("An einem Tag…"), Symbol.CalendarArrowRight, async () =>
		{
			DateTime? day = await DatePickerWindow.PickAsync(owner, L.T("Wiedervorlage"));
			// A cancelled date picker returns null, and then nothing is applied.
			if (day != null) await applyDate(day.Value);
		});
		flyout.ShowAt(anchor);
	}

	/// <summary>
	/// Das Menü für die Emoji-Reaktion – eine kleine, fest konfigurierte Auswahl
	/// (siehe <see cref="ReactionLogic.Emojis"/>).
	/// </summary>
	public static void ShowReactionMenu(Control anchor, Func<string, Task> apply)
	{
		var flyout = new MenuFlyout();
		// Each menu entry passes its own emoji, because the foreach variable is a new one in every
		// iteration.
		foreach (string emoji in ReactionLogic.Emojis)
		{
			var item = new MenuItem { Header = emoji, FontSize = 20 };
			item.Click += async (_, _) => await apply(emoji);
			flyout.Items.Add(item);
		}
		flyout.ShowAt(anchor);
	}

	/// <summary>
	/// Legt aus ausgewählten E-Mails je eine Aufgabe an (<see cref="MailCommands.PrepareTasksAsync"/>) und
	/// öffnet sie – der Menüband-Eintrag „Aufgabe erstellen“.
	/// → <b>false</b>, wenn nichts angelegt wurde (Fehler oder nichts ausgewählt).
	/// </summary>
	public static async Task<bool> CreateTasksAsync(Avalonia.Controls.Window owner, ProfileSession session,
		IReadOnlyList<MailItem> items)
	{
		try
		{
			var tasks = await new MailCommands(session).PrepareTasksAsync(items);
			// Null means nothing was prepared; otherwise one window is opened for each task.
			if (tasks == null) return false;
			foreach (var task in tasks)
				TaskWindow.ShowTask(session, task, isNew: true, owner: owner);
			return true;
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(owner, L.T("Aufgabe erstellen"), ex); return false; }
	}

	/// <summary>
	/// Termin aus dieser E-Mail – Betreff und Text vorausgefüllt, Beginn morgen eine Stunde nach
	/// Arbeitsbeginn.
	/// </summary>
	public static async Task CreateAppointmentAsync(Avalonia.Controls.Window owner, ProfileSession session,
		AppOptions options, MailItem item)
	{
		try
		{
			FolderItem? target = await session.Items.GetDefaultFolderAsync(FolderKind.Calendar, createLocal: true);
			if (target == null) return;
			// For example, a workday start of 8 gives a start of tomorrow at 09:00. A start hour
			// of 23 would give 24, which the clamp limits to 23 on the same day.
			DateTime start = DateTime.Today.AddDays(1).AddHours(Math.Clamp(options.WorkDayStartHour + 1, 0, 23));
			// The appointment lasts at least 5 minutes, even if the default length is 0 or
			// negative.
			DateTime end = start.AddMinutes(Math.Max(5, options.DefaultAppointmentMinutes));
			var candidate = CalendarEditing.NewEvent(target, start, end, allDay: false, options);
			candidate.Subject = item.Subject;
			// If the mail has no body text, its preview is used instead.
			candidate.BodyHtml = HtmlUtil.FromText(item.BodyText.Length > 0 ? item.BodyText : item.Preview);
			new AppointmentWindow(session, options, candidate, AppointmentEditMode.Series,
				null, null, true, false).Show(owner);
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(owner, L.T("Termin erstellen"), ex); }
	}

	/// <summary>
	/// Regel aus dieser E-Mail – Absender vorausgefüllt – und, wenn ein Ordner angegeben ist, gleich
	/// darauf angewendet. → der Meldungstext, wenn eine Regel erstellt wurde.
	/// </summary>
	public static async Task<string?> CreateRuleAsync(Avalonia.Controls.Window owner, ProfileSession session,
		MailItem item, FolderItem? folder)
	{
		try
		{
			var existing = await session.Items.GetRulesAsync();
			var candidate = new MailRule
			{
				AccountId = item.AccountId,
				SortOrder = existing.Select(r => r.SortOrder + 1).DefaultIfEmpty(0).Max()
			};
			var dialog = new Views.RuleEditWindow(candidate, session);
			dialog.SuggestConditions(item.FromAddress, item.Subject);
			// If the dialog is cancelled, nothing is saved and no message is returned.
			if (!await dialog.ShowDialog<bool>(owner)) return null;
			await session.Items.SaveRuleAsync(candidate);
			// The rule only runs on the folder after it has been saved, and only if a folder was
			// given.
			if (folder != null) await RulesWindow.RunNowAsync(owner, session, candidate, folder);
			return L.T("Regel „{0}“ erstellt.", candidate.Name);
		}
		catch (Exception ex)
		{ await Dialogs.ErrorAsync(owner, L.T("Regel erstellen"), ex); return null; }
	}
}
