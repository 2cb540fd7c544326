/*
 * Manages the meeting-suggestion list of the window and its settings. A change of meeting type
 * fills in the duration, buffers, location and online choice, and rechecks existing suggestions.
 * Generating, adding, removing, previewing and applying all work on _slots, the displayed entries
 * with their check marks. _shown collects every slot offered so far and is passed to each Generate
 * call. Actions that need options first call ReadOptionsAsync and stop when it yields nothing, and
 * SetWorking with _busyWorking keeps the actions from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MeetingSuggestionWindow : Window
{
	private void TypeChanged()
	{
		// Nothing happens before the window has loaded. A duration of zero or less keeps the
		// current duration, and the buffers are limited to between 0 and 480 minutes.
		if (!_loaded || TypeBox.SelectedItem is not MeetingType type) return;
		if (type.DurationMinutes > 0) SelectDuration(type.DurationMinutes);
		BeforeBox.Value = Math.Clamp(type.BeforeMinutes, 0, 480);
		AfterBox.Value = Math.Clamp(type.AfterMinutes, 0, 480);
		LocationBox.Text = type.Location;
		OnlineBox.SelectedItem = OnlineChoice.Find(_kinds, type.Online);
		// Die Dauer gehört zum Termintyp. Bestehende Vorschläge werden mit den
		// geänderten Vorgaben erneut geprüft.
		if (!_settingsOnly && _slots.Count > 0) _ = RecheckAsync();
	}

	// Vorschläge auf die aktuellen Vorgaben (Termintyp, Zeitraum, Puffer) erneut
	// prüfen: ungültige ersetzen, die Ergänzung neu füllen — die Hakchen bleiben.
	private async Task RecheckAsync()
	{
		// Without a session, without valid options or without a free/busy calendar, the list stays
		// as it is.
		if (_session == null || await ReadOptionsAsync() is not { } o || o.CalendarIds.Count == 0) return;
		SetWorking(true);
		try
		{
			var now = DateTime.Now;
			var from = now.Date.AddDays(o.StartDays);
			// Busy times are loaded from midnight StartDays ahead, for RangeDays plus one days.
			// For example, with StartDays 1 and RangeDays 7 they run from tomorrow 00:00 to eight
			// days after that.
			var busy = await MeetingSuggestions.LoadBusyAsync(_session, o.CalendarIds, from, from.AddDays(o.RangeDays + 1));
			var current = _slots.ToList();
			var kept = new List<(MeetingSlot Slot, bool Was)>();
			foreach (var c in current)
			{
				// A slot is kept only if Recheck still accepts its start and it does not overlap a
				// slot kept earlier. Keeping the first of two overlapping slots avoids duplicates
				// when Recheck moves a start.
				if (MeetingSuggestions.Recheck(o, busy, now, c.Slot.Start) is { } slot && !kept.Any(k => k.Slot.Start < slot.End && k.Slot.End > slot.Start))
					kept.Add((slot, c.IsChecked));
			}
			var missing = current.Count - kept.Count;
			var replacements = new List<MeetingSlot>();
			if (missing > 0)
			{
				// Only as many slots as were dropped are requested, and the kept ones are passed
				// in. With 5 suggestions and 2 dropped, Count becomes 2.
				o.Count = missing;
				replacements = MeetingSuggestions.Generate(o, busy, now, _shown, kept.Select(k => k.Slot));
				_shown.AddRange(replacements);
			}
			_slots.Clear();
			// Kept slots keep their check mark, and replacements arrive checked. The list is then
			// rebuilt in order of start time.
			foreach (var s in kept.Concat(replacements.Select(a => (Slot: a, Was: true))).OrderBy(x => x.Slot.Start))
				_slots.Add(new SlotEntry(s.Slot, s.Was));
			// The status text tells three cases apart: nothing dropped, every dropped slot
			// replaced, or fewer replacements than drops, such as 2 dropped and 1 found.
			StatusText.Text = missing == 0 ? L.T("Alle Vorschläge passen auch zum gewählten Termintyp.")
				: replacements.Count == missing ? L.T("{0} Vorschläge passten nicht zum gewählten Termintyp (Dauer, Vor- oder Nachbereitung) und wurden ersetzt.", missing)
				: L.T("{0} Vorschläge passten nicht zum gewählten Termintyp; nur {1} freie Zeiten als Ersatz gefunden.", missing, replacements.Count);
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Terminvorschläge"), ex); }
		finally { SetWorking(false); }
	}

	// Tippen oder Auswählen des Ortes schaltet die Schaltfläche neben dem Feld.
	private string LocationText => (LocationBox.Text ?? string.Empty).Trim();

	/// <summary>
	/// The comparison ignores case, so "Büro" and "büro" count as the same standard location.
	/// </summary>
	private bool IsStandardLocation(string location)
		=> _locations.Contains(location, StringComparer.CurrentCultureIgnoreCase);

	private void UpdateLocationButton()
	{
		var location = LocationText;
		LocationButton.IsEnabled = location.Length > 0;
		LocationButton.Content = location.Length > 0 && IsStandardLocation(location)
			? L.T("Aus Standardorten entfernen") : L.T("Zu Standardorten hinzufügen");
	}

	private async Task ToggleLocationAsync()
	{
		var location = LocationText;
		if (_session == null || location.Length == 0) return;
		if (IsStandardLocation(location))
			_locations.RemoveAll(l => string.Equals(l, location, StringComparison.CurrentCultureIgnoreCase));
		else
			_locations.Add(location);
		// A fresh copy is given to the combo box so that it shows the changed list.
		LocationBox.ItemsSource = _locations.ToList();
		LocationBox.Text = location;
		UpdateLocationButton();
		// In settings-only mode the change stays in memory only. Otherwise the stored options are
		// loaded anew, only their locations are replaced, and they are saved again.
		if (_settingsOnly) return;
		LocationButton.IsEnabled = false;
		try
		{
			var options = await AppOptions.LoadAsync(_session.Store);
			options.MeetingSuggestions.Locations = _locations.ToList();
			await options.SaveAsync(_session.Store);
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Standardorte speichern"), ex); }
		finally { UpdateLocationButton(); }
	}

	/// <summary>
	/// Values above 1439 show as 23:59, so 1440 (midnight) is displayed as 23:59.
	/// </summary>
	private static TimeSpan TimeValue(int minutes) => TimeSpan.FromMinutes(Math.Clamp(minutes, 0, 1439));

	// 23:59 im TimePicker steht für „bis Mitternacht“.
	private static int Minutes(TimePicker picker)
	{
		var time = picker.SelectedTime ?? TimeSpan.Zero;
		var value = time.Hours * 60 + time.Minutes;
		// This is the reverse of TimeValue: 23:59 reads back as 1440, while every other time gives
		// its minutes since midnight.
		return value == 1439 ? 1440 : value;
	}

	private async Task WarnAsync(string message, Control focus)
	{
		await Dialogs.InfoAsync(this, Title ?? L.T("Terminvorschläge"), message);
		focus.Focus();
	}

	private static string? CustomText(TextBox box, string standard)
	{
		// Windows line endings are normalised so that text left unchanged matches the standard and
		// gives null.
		var value = (box.Text ?? string.Empty).Trim().Replace("\r\n", "\n");
		return value == standard ? null : value;
	}

	// --- Vorschläge erzeugen -----------------------------------------------

	private void SetWorking(bool working)
	{
		_busyWorking = working;
		// Generate and Apply stay disabled while work runs and until loading has finished.
		GenerateButton.IsEnabled = ApplyButton.IsEnabled = !working && _loaded;
		UpdateSuggestionButtons();
	}

	private async Task GenerateAsync()
	{
		if (_session == null || !_loaded || _busyWorking || await ReadOptionsAsync() is not { } o) return;
		if (o.CalendarIds.Count == 0)
		{
			await WarnAsync(L.T("Bitte mindestens einen Kalender für frei/besetzt auswählen."), BusyPanel);
			return;
		}
		SetWorking(true);
		StatusText.Text = L.T("Freie Zeiten werden gesucht …");
		try
		{
			var now = DateTime.Now;
			var from = now.Date.AddDays(o.StartDays);
			var busy = await MeetingSuggestions.LoadBusyAsync(_session, o.CalendarIds, from, from.AddDays(o.RangeDays + 1));
			// Passing null here means no current slots are given as exclusions, since the whole
			// list is replaced.
			var slots = MeetingSuggestions.Generate(o, busy, now, _shown, null);
			// Every new slot lands in _shown and is passed to later calls.
			_shown = _shown.Concat(slots).ToList();
			_slots.Clear();
			// All fresh suggestions start checked.
			foreach (var slot in slots) _slots.Add(new SlotEntry(slot, true));
			StatusText.Text = slots.Count == 0
				? L.T("Im gewählten Zeitraum ist keine passende Zeit frei.")
				: slots.Count < o.Count
					? L.T("Nur {0} freie Zeiten gefunden. „Generieren“ sucht erneut, mit anderen Vorgaben auch andere Zeiten.", slots.Count)
					: L.T("„Generieren“ schlägt andere Zeiten vor. Übernommen werden die angehakten.");
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Terminvorschläge"), ex); }
		finally { SetWorking(false); }
	}

	/// <summary>
	/// This includes unchecked entries.
	/// </summary>
	private List<MeetingSlot> CurrentSlots => _slots.Select(s => s.Slot).ToList();

	private void UpdateSuggestionButtons()
	{
		// Preview and Remove need a selected entry.
		PreviewButton.IsEnabled = RemoveButton.IsEnabled = SlotList.SelectedItem is SlotEntry;
		AddOneButton.IsEnabled = _loaded && !_busyWorking;
	}

	// Die Mail so anzeigen, wie sie übernommen würde — mit dem Vorschlag darin.
	private async Task PreviewAsync()
	{
		if (_session == null || SlotList.SelectedItem is not SlotEntry selected) return;
		// Attendees are the Ids of the checked free/busy boxes.
		var attendees = _busy.Where(b => b.Box.IsChecked == true).Select(b => b.Id).ToList();
		await new MeetingPreviewWindow(_session, attendees, CurrentSlots, selected.Slot).ShowDialog(this);
	}

	// Streicht den markierten Vorschlag. Der nächste rutscht nach, und der Platz
	// in der Anzeige wird nicht mit einem Ersatz nachbesetzt.
	private void RemoveSelected()
	{
		int i = SlotList.SelectedIndex;
		if (i < 0) return;
		_slots.RemoveAt(i);
		// The selection stays at the same index or moves to the new last entry. Removing index 2
		// of 3 entries selects index 1.
		if (_slots.Count > 0) SlotList.SelectedIndex = Math.Min(i, _slots.Count - 1);
		UpdateSuggestionButtons();
	}

	private async Task AddOneAsync()
	{
		if (_session == null || !_loaded || _busyWorking || await ReadOptionsAsync() is not { } o) return;
		if (o.CalendarIds.Count == 0)
		{
			await WarnAsync(L.T("Bitte mindestens einen Kalender für frei/besetzt auswählen."), BusyPanel);
			return;
		}
		SetWorking(true);
		try
		{
			var now = DateTime.Now;
			var from = now.Date.AddDays(o.StartDays);
			var busy = await MeetingSuggestions.LoadBusyAsync(_session, o.CalendarIds, from, from.AddDays(o.RangeDays + 1));
			// One slot is requested, and the current slots are passed so that the new one fits
			// around them.
			o.Count = 1;
			var current = CurrentSlots;
			var slot = MeetingSuggestions.Generate(o, busy, now, _shown, current).FirstOrDefault();
			// A start of zero ticks is taken as no slot found.
			if (slot.Start.Ticks > 0)
			{
				_shown.Add(slot);
				// The insert position is the number of current slots that start earlier. With
				// starts at 9, 11 and 14 o'clock and a new one at 12, the position is 2.
				int at = current.Count(s => s.Start < slot.Start); // in die zeitliche Reihenfolge einordnen
				_slots.Insert(at, new SlotEntry(slot, true));
				SlotList.SelectedIndex = at;
				StatusText.Text = L.T("Zusätzlicher Vorschlag: {0}", MeetingSuggestions.Format(slot));
			}
			else StatusText.Text = L.T("Im gewählten Zeitraum ist keine weitere passende Zeit frei.");
		}
		catch (Exception ex) { await Dialogs.ErrorAsync(this, L.T("Terminvorschläge"), ex); }
		finally { SetWorking(false); }
	}

	// --- Übernehmen --------------------------------------------------------

	private async Task ApplyAsync()
	{
		if (_session == null || !_loaded || _busyWorking || await ReadOptionsAsync() is not { } o) return;
		if (_settingsOnly)
		{
			// In settings-only mode the window closes with the read options, with no subject or
			// slots needed.
			_options = o;
			Close(o);
			return;
		}
		if (string.IsNullOrWhiteSpace(SubjectBox.Text))
		{
			await WarnAsync(L.T("Bitte einen Betreff für den Terminvorschlag eingeben."), SubjectBox);
			return;
		}
		// Only checked slots are proposed, sorted by start.
		var slots = _slots.Where(s => s.IsChecked).Select(s => s.Slot).OrderBy(s => s.Start).ToList();
		if (slots.Count == 0)
		{
			await WarnAsync(L.T("Bitte zuerst Vorschläge generieren und die gewünschten anhaken."), GenerateButton);
			return;
		}
		SetWorking(true);
		try
		{
			var type = TypeBox.SelectedItem as MeetingType;
			var (subject, body) = await MeetingSuggestions.ProposeAsync(_session, o, slots, SubjectBox.Text.Trim(), _recipients, type);
			// On success the window closes with subject and body, so only the error path below
			// resets the working state.
			Close((subject, body));
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(this, L.T("Terminvorschläge eintragen"), ex);
			SetWorking(false);
		}
	}
}
