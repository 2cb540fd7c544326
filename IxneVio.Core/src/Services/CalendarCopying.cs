using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Kopieren und Verschieben von Terminen zwischen den Kalendern eines Profils.
/// Verschieben legt den Termin im Zielkalender neu an und entfernt ihn erst danach
/// im Quellkalender – nur wenn alle anderen Fehlerquellen schon ausgeräumt sind.
/// </summary>
public static class CalendarCopying
{
	public static string Title(bool move)
		=> move ? L.T("In Kalender verschieben") : L.T("In Kalender kopieren");

	/// <summary>Zielkalender für eine Kopie: beschreibbar, nicht der, in dem der Termin liegt.</summary>
	public static List<FolderItem> Targets(IEnumerable<FolderItem> calendars, CalendarEvent ev, bool all = true)
		=> calendars.Where(f => !f.ReadOnly && f.Id != ev.FolderId && (all || f.IsVisible)).ToList();

	public static bool HasHiddenTargets(IEnumerable<FolderItem> calendars, CalendarEvent ev)
		=> calendars.Any(f => !f.ReadOnly && f.Id != ev.FolderId && !f.IsVisible);

	/// <summary>Hält fest, aus welchem Kalender der Termin stammt.</summary>
	public static async Task MarkCopiedFromAsync(ProfileSession session, CalendarEvent copy, FolderItem source)
	{
	 if (source == null) return;
	 copy.CopiedFromFolderId = source.Id;
	 // The account name is appended only if it is non-empty, e.g. "Work" plus account "Office"
	 // gives "Work (Office)".
	 copy.CopiedFromName = source.Name + (await session.Mail.GetAccountAsync(source.AccountId) is { } acc && acc.DisplayName.Length > 0 ? " (" + acc.DisplayName + ")" : "");
}

public static async Task MarkCopiedFromAsync(ProfileSession session, CalendarEvent copy, string sourceFolderId)
=> await MarkCopiedFromAsync(session, copy, await session.Store.GetAsync<FolderItem>(Collections.Folders, sourceFolderId));

/// <summary>
/// Der Hinweis „kopiert von …" – nur wenn es überhaupt einen gibt und er nicht der
/// Kalender ist, in dem der Termin liegt. <paramref name="resolve"/> liefert den
/// heutigen Namen des Kalenders aus seiner ID; ist er unbekannt, bleibt der
/// festgehaltene Name als Rückfall.
/// </summary>
public static string CopiedFromText(CalendarEvent ev, Func<string, string> resolve)
{
	// There is no hint when no origin was recorded or when the event is back in the calendar it
	// came from.
	if (ev.CopiedFromFolderId.Length == 0 || ev.CopiedFromFolderId == ev.FolderId) return null;
	var name = resolve(ev.CopiedFromFolderId);
	// If the name cannot be resolved, for example because the calendar was deleted, the name
	// stored at copy time is used.
	if (string.IsNullOrEmpty(name)) name = ev.CopiedFromName;
	return name.Length > 0 ? name : null;
}

 /// <summary>
 /// Alle Ausnahmen einer Serie aus demselben Kalender, erkannt an der gemeinsamen
 /// iCal-UID vor der Vorkommen-Kennung.
 /// </summary>
 static async Task<List<CalendarEvent>> GetSeriesExceptionsAsync(ProfileSession session, CalendarEvent master)
 {
 // The master's UID may itself carry an occurrence suffix, so only the part before "#RID" is
 // compared.
 var baseUid = master.ICalUid.Split("#RID")[0];
 // An empty base would match every UID starting with "#RID" in the folder. Returning nothing
 // avoids that.
 if (baseUid.Length == 0) return new List<CalendarEvent>();
  var inFolder = await session.Store.QueryAsync<CalendarEvent>(Collections.Events, StoreQuery.By(nameof(CalendarEvent.FolderId), master.FolderId));
  return inFolder.Where(e => e.Id != master.Id && e.ICalUid.StartsWith(baseUid + "#RID", StringComparison.Ordinal)).ToList();
 }

 /// <summary>
 /// Kopiert oder verschiebt einen Termin in den Zielkalender. Vorher wird geprüft und
 /// nachgefragt: schreibgeschützte Kalender, empfangene Einladungen, Serien, Grenzen von
 /// Microsoft 365 und die Benachrichtigung der Teilnehmer.
 /// </summary>
 public static async Task<bool> CopyToCalendarAsync(ProfileSession session, CalendarOccurrence occurrence, FolderItem target, bool move, CalendarCopyQuestions questions)
 {
 	var ev = await session.Store.GetAsync<CalendarEvent>(Collections.Events, occurrence.Event.Id);
 	if (ev == null)
 	{
 		await questions.InfoAsync(L.T("Der Termin ist nicht mehr vorhanden."));
 		return false;
 	}
 	// Copying into the event's own calendar is a silent no-op.
 	if (ev.FolderId == target.Id)
 		return false;

 	var subject = CalendarEditing.SubjectOf(ev);
  if (target.ReadOnly)
  {
  	await questions.InfoAsync(L.T("In den Kalender „{0}“ können keine Termine eingetragen werden.", target.Name));
  	return false;
  }
 var source = await session.Store.GetAsync<FolderItem>(Collections.Folders, ev.FolderId);
  // An unknown source folder (null) does not block a move.
  if (move && source?.ReadOnly == true)
  {
  	await questions.InfoAsync(L.T("Termine aus dem Kalender „{0}“ lassen sich nur kopieren, nicht verschieben.", source.Name));
  	return false;
  }
 if (move && CalendarEditing.IsReceivedInvitation(ev))
  {
  	await questions.InfoAsync(L.T("Besprechungen, zu denen Sie eingeladen wurden, lassen sich nicht verschieben – die Einladung gehört zum Kalender, an den sie geschickt wurde. Sie können sie aber als eigenen Termin in einen anderen Kalender kopieren."));
  	return false;
  }

  var whole = false;
  if (CalendarEditing.IsLocalSeries(ev))
  {
  	var answer = await questions.AskWholeSeriesAsync(move
  		? L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie verschieben?", subject)
  		: L.T("„{0}“ ist ein Serientermin. Möchten Sie nur dieses Vorkommen oder die ganze Serie kopieren?", subject));
  	// A null answer means the question was cancelled, so nothing is done.
  	if (answer == null) return false;
  	whole = answer.Value;
  }
  else if (ev.IsOccurrence
  	&& !await questions.ConfirmAsync(move
  		? L.T("„{0}“ gehört zu einer Serie aus Microsoft 365. Es wird nur dieses Vorkommen als einzelner Termin verschoben.", subject)
  		: L.T("„{0}“ gehört zu einer Serie aus Microsoft 365. Es wird nur dieses Vorkommen als einzelner Termin kopiert.", subject), false))
  	return false;

 	var sourceRemote = await CalendarEditing.IsServerManagedAsync(session, ev);
 	var targetAccount = await session.Mail.GetAccountAsync(target.AccountId);
 	var targetRemote = targetAccount?.Kind == AccountKind.Microsoft365;

  var items = session.Items;
  var exceptions = whole ? await GetSeriesExceptionsAsync(session, ev) : new List<CalendarEvent>();
  // This warning appears only when the series really has deleted or changed occurrences that
  // Microsoft 365 would restore from the pattern.
  if (whole && targetRemote && (ev.ExceptionDatesUtc.Count > 0 || exceptions.Count > 0)
  	&& !await questions.ConfirmAsync(L.T("Microsoft 365 übernimmt nur das Muster der Serie „{0}“. Gelöschte oder einzeln geänderte Vorkommen ", subject)
  		+ L.T("erscheinen im Zielkalender wieder so, wie das Muster sie vorgibt."), true))
  	return false;

  var isOrganizer = ev.IsMeeting && ev.MyResponse == AttendeeResponse.Organizer;
  // The UID is kept only when both calendars are local. If either side is Microsoft 365, the moved
  // event gets a new identity, so an organiser's attendees must be told about it.
  var keepUid = move && !sourceRemote && !targetRemote;
  var notify = move && isOrganizer && !keepUid;
  if (notify
   && !await questions.ConfirmAsync(L.T("Die Besprechung „{0}“ wird im Kalender „{1}“ neu angelegt. ", subject, target.Name)
   + L.T("Die Teilnehmer erhalten eine Absage und eine neue Einladung."), false))
   return false;

  // When moving or copying a single occurrence of a local series, a standalone exception for that
  // slot is built first, so only that occurrence is carried over.
  var sourceEvent = CalendarEditing.IsLocalSeries(ev) && !whole ? CalendarEditing.CreateException(ev, occurrence.StartUtc, occurrence.EndUtc) : ev;
  var copy = CalendarEditing.CopyForCalendar(sourceEvent, target, move, keepUid);
  var copies = new List<CalendarEvent> { copy };
  if (!targetRemote)
  {
  	// Exceptions are re-keyed under the copy's base UID and keep their own occurrence suffix, so
  	// they still belong to the new series. This is skipped for Microsoft 365 targets, which take
  	// only the pattern.
  	var baseUid = copy.ICalUid.Split("#RID")[0];
  	foreach (var e in exceptions)
  	{
  		var ex = CalendarEditing.CopyForCalendar(e, target, move, true);
  		// The index [1] is always present, because GetSeriesExceptionsAsync returns only UIDs that
  		// contain "#RID".
  		ex.ICalUid = baseUid + "#RID" + e.ICalUid.Split("#RID")[1];
  		copies.Add(ex);
  	}
  }
  foreach (var c in copies)
   {
    if (!move)
    {
    	// Erinnerung bleibt am Quelltermin: sonst meldet sich der neue Termin zusätzlich.
    	c.ReminderMinutes = null;
    	c.ReminderDismissedUntilUtc = null;
    	c.SnoozedUntilUtc = null;
    	await MarkCopiedFromAsync(session, c, source);
    }
    await items.SaveEventAsync(c);
   }
   // Deletion from the source starts only after every copy has been saved, so a failed save never
   // loses the original.
   if (!move) return true;

  // The cancellation has to describe what attendees lose: the whole event, or only the split-off
  // occurrence of a local series.
  var cancel = whole || !CalendarEditing.IsLocalSeries(ev) ? ev : sourceEvent;
  if (whole)
 {
 await items.DeleteEventAsync(ev);
 foreach (var e in exceptions)
 await items.DeleteEventAsync(e);
 }
 else if (CalendarEditing.IsLocalSeries(ev))
 await items.DeleteEventAsync(ev, occurrence.StartUtc);
 else
 await items.DeleteEventAsync(ev);

  if (notify)
  {
  // The cancellation goes out before the new invitation, so attendees see the old meeting
  // withdrawn before the replacement arrives.
  await CalendarEditing.SendAsync(session, cancel, "CANCEL");
  await CalendarEditing.SendAsync(session, copy, "REQUEST");
  }
  return true;
  }
 }
