/*
 * Runs the dialog that edits a mail rule which replaces phone numbers in mail with the names of
 * matching contacts, using the user's own dialing codes and an ordered list of sources. The
 * constructor wires the controls, and opening the window runs LoadAsync. LoadAsync fills the
 * controls from a JSON copy of the rule's phone settings, so source edits work on that copy
 * through _sources and FillSources. TestAsync runs a lookup on a background task for whatever is
 * typed into the test box. Only OkAsync writes back to the rule, after validating, and closes with
 * true; Cancel closes with false and leaves the rule as it was.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Regel zum Ersetzen von Telefonnummern durch den Namen eines passenden Kontaktes.
/// Der Nutzer legt die eigene Vorwahl und beliebig viele Quellen fest, die nacheinander durchsucht werden.
/// </summary>
public partial class PhoneLookupRuleWindow : Window
{
	/// <summary>
	/// Both stay null when the parameterless constructor is used; every method that needs them then
	/// returns without doing anything.
	/// </summary>
	private readonly MailRule? _rule;
	private readonly ProfileSession? _session;

	// Laufende Suche im Test-Bereich; wird vor jedem neuen Test und beim Schließen verworfen.
	private CancellationTokenSource? _test;

	/// <summary>Zuordnung von Postleitzahl oder Ort zur Ortsvorwahl; wird beim Laden aus der Regel übernommen.</summary>
	private string _areaCodes =
		"# Postleitzahl oder Ort = Ortsvorwahl (ohne 0). Gilt für Nummern ohne Vorwahl in Quellen mit „Spalten für PLZ/Ort“.\n" +
		"1010-1239 = 1\n" +
		"Wien = 1\n" +
		"8010, 8020, 8036, 8041, 8042, 8043, 8045, 8051, 8052, 8053, 8054, 8055 = 316\n" +
		"Graz = 316\n" +
		"4020, 4030, 4040 = 732\n" +
		"Linz = 732\n" +
		"5020, 5023, 5026 = 662\n" +
		"Salzburg = 662\n" +
		"6020, 6080 = 512\n" +
		"Innsbruck = 512\n" +
		"9020 = 463\n" +
		"Klagenfurt, Klagenfurt am Wörthersee = 463\n" +
		"9500 = 4242\n" +
		"Villach = 4242\n" +
		"3100 = 2742\n" +
		"St. Pölten, Sankt Pölten = 2742\n" +
		"4600 = 7242\n" +
		"Wels = 7242\n" +
		"4400 = 7252\n" +
		"Steyr = 7252\n" +
		"2700 = 2622\n" +
		"Wiener Neustadt = 2622\n" +
		"7000 = 2682\n" +
		"Eisenstadt = 2682\n" +
		"6900 = 5574\n" +
		"Bregenz = 5574\n" +
		"6850 = 5572\n" +
		"Dornbirn = 5572\n" +
		"6800 = 5522\n" +
		"Feldkirch = 5522\n" +
		"8700 = 3842\n" +
		"Leoben = 3842\n" +
		"3500 = 2732\n" +
		"Krems, Krems an der Donau = 2732\n" +
		"2500 = 2252\n" +
		"Baden = 2252\n" +
		"2340 = 2236\n" +
		"Mödling = 2236\n" +
		"3300 = 7472\n" +
		"Amstetten = 7472\n" +
		"6330 = 5372\n" +
		"Kufstein = 5372";

	// Solange geladen wird, schalten Textänderungen die zugehörigen Bedingungen nicht um.
	private bool _loading = true;

	/// <summary>Standardname einer neuen Regel; wird wie bei den automatischen Regeln verwendet.</summary>
	public static string DefaultName => WelnoTix.Localization.L.T("Namen zu Telefonnummern");

	/// <summary>
	/// Only builds the controls; no events are wired and no rule is bound.
	/// </summary>
	public PhoneLookupRuleWindow()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Stores the rule and session, then wires all handlers; the rule is not read until the window
	/// opens.
	/// </summary>
	public PhoneLookupRuleWindow(MailRule rule, ProfileSession session) : this()
	{
		_rule = rule;
		_session = session;
		UiText.Apply(this);

		// Typing into a condition text switches its checkbox on, and clearing it switches it off,
		// unless a load is running.
		foreach (var (check, box) in ConditionPairs)
		{
			box.TextChanged += (_, _) =>
			{
				if (!_loading)
					check.IsChecked = Trimmed(box).Length > 0;
			};
		}

		SourceList.SelectionChanged += (_, _) => UpdateButtons();
		// Double-tap and the Delete key reuse the buttons' enabled state, so they act only when a
		// source is selected.
		SourceList.DoubleTapped += async (_, _) =>
		{
			if (SourceEditButton.IsEnabled)
				await EditSourceAsync();
		};
		SourceList.KeyDown += async (_, e) =>
		{
			if (e.Key == Key.Delete && SourceDeleteButton.IsEnabled)
			{
				e.Handled = true;
				await DeleteSourceAsync();
			}
		};
		// The area-code table is a plain text edited in its own dialog; it is replaced only when
		// that dialog closes with true.
		AreaCodesButton.Click += async (_, _) =>
		{
			var dialog = new AreaCodesWindow(_areaCodes);
			if (await dialog.ShowDialog<bool>(this))
				_areaCodes = dialog.AreaCodes;
		};
		SourceAddButton.Click += async (_, _) => await AddSourceAsync();
		SourceEditButton.Click += async (_, _) => await EditSourceAsync();
		SourceDeleteButton.Click += async (_, _) => await DeleteSourceAsync();
		SourceUpButton.Click += (_, _) => MoveSelected(-1);
		SourceDownButton.Click += (_, _) => MoveSelected(1);
		TestBox.KeyDown += async (_, e) =>
		{
			if (e.Key != Key.Enter)
				return;
			e.Handled = true;
			await TestAsync();
		};
		TestButton.Click += async (_, _) => await TestAsync();
		OkButton.Click += async (_, _) => await OkAsync();
		CancelButton.Click += (_, _) => Close(false);
		// Closing the window cancels a running test so its background lookup stops.
		Closed += (_, _) => _test?.Cancel();
		// LoadAsync awaits the account list and may show an error dialog owned by this window, so
		// it runs once the window is open.
		Opened += async (_, _) => await LoadAsync();
	}

	// Die Bedingungen, deren Auswahl wie die zugehörigen Texte zu behandeln ist.
	private (CheckBox Check, TextBox Box)[] ConditionPairs => [
		(FromCheck, FromBox), (ToCheck, ToBox), (SubjectCheck, SubjectBox), (BodyCheck, BodyBox) ];

	/// <summary>
	/// A null text counts as empty, so callers can always test Length.
	/// </summary>
	private static string Trimmed(TextBox box) => (box.Text ?? string.Empty).Trim();

	/// <summary>
	/// Deep copy by JSON round trip; a null result from deserializing throws instead of returning
	/// null.
	/// </summary>
	private static T Clone<T>(T value)
		=> System.Text.Json.JsonSerializer.Deserialize<T>(System.Text.Json.JsonSerializer.Serialize(value))
		?? throw new InvalidOperationException(L.T("Kopie fehlgeschlagen."));

	/// <summary>Die im Fenster angezeigten Quellen; wird beim Laden neu gesetzt.</summary>
	private List<PhoneSource> _sources = new();

	/// <summary>Ausgewählte Quelle, falls eine ausgewählt ist.</summary>
	private PhoneSource? SelectedSource => (SourceList.SelectedItem as PhoneSourceRow)?.Source;

	/// <summary>
	/// Returns at once without a rule and session. Otherwise _loading stays true until the finally
	/// block, so filling the boxes doesn't toggle the condition checkboxes.
	/// </summary>
	private async System.Threading.Tasks.Task LoadAsync()
	{
		if (_rule is null || _session is null)
			return;

		var rule = _rule;
		// Working on a copy means added, edited or reordered sources reach the rule only through
		// OkAsync; a rule without phone settings starts from defaults.
		var settings = rule.PhoneLookup is not null ? Clone(rule.PhoneLookup) : new PhoneLookupSettings();
		_loading = true;
		Title = rule.Name.Length == 0 ? L.T("Neue Regel – Namen zu Telefonnummern finden") : L.T("Regel – ") + rule.Name;
		NameBox.Text = rule.Name;

		CountryCodeBox.Text = settings.CountryCode;
		AreaCodeBox.Text = settings.AreaCode;
		InternationalPrefixBox.Text = settings.InternationalPrefix;
		TrunkPrefixBox.Text = settings.TrunkPrefix;
		ExtensionsCheck.IsChecked = settings.MatchExtensions;
		_areaCodes = settings.AreaCodes;
		// _sources is the copy's own list, so CurrentSettings later hands back that same list.
		_sources = settings.Sources;
		FillSources(null);
		NameBox.Focus();
		try
		{
			FromBox.Text = rule.FromContains;
			FromCheck.IsChecked = rule.FromContains.Length > 0;
			ToBox.Text = rule.ToContains;
			ToCheck.IsChecked = rule.ToContains.Length > 0;
			SubjectBox.Text = rule.SubjectContains;
			SubjectCheck.IsChecked = rule.SubjectContains.Length > 0;
			BodyBox.Text = rule.BodyContains;
			BodyCheck.IsChecked = rule.BodyContains.Length > 0;
			AttachmentsCheck.IsChecked = rule.OnlyWithAttachments;
			HighImportanceCheck.IsChecked = rule.OnlyHighImportance;

			// Accounts are listed by SortOrder after an entry with an empty Id that stands for all
			// accounts.
			var accounts = (await _session.Accounts.GetAllAsync())
				.OrderBy(a => a.SortOrder).ToList();
			var choices = new List<Choice> { new(string.Empty, L.T("Alle Konten")) };
			choices.AddRange(accounts.Select(a => new Choice(a.Id, a.DisplayName)));
			// An account Id that no longer exists is kept as its own entry, so saving doesn't
			// quietly switch the rule to all accounts.
			if (rule.AccountId.Length > 0 && accounts.All(a => a.Id != rule.AccountId))
				choices.Add(new Choice(rule.AccountId, L.T("(entferntes Konto)")));
			AccountBox.ItemsSource = choices;
			// Falls back to the all-accounts entry when no choice has the rule's Id, e.g. an empty
			// AccountId.
			AccountBox.SelectedItem = choices.FirstOrDefault(c => c.Id == rule.AccountId) ?? choices[0];
		}
		catch (Exception ex)
		{
			await Dialogs.ErrorAsync(this, L.T("Regel laden"), ex);
		}
		finally
		{
			// Reset even after a failed load, so later typing toggles the checkboxes again.
			_loading = false;
		}
	}

	/// <summary>
	/// ToString gives the text the account box shows; Id is what gets stored in the rule.
	/// </summary>
	private sealed record Choice(string Id, string Text)
	{
		public override string ToString() => Text;
	}

	/// <summary>Trägt die Quellen in die Liste ein; die angegebene (sonst die erste) wird ausgewählt.</summary>
	private void FillSources(PhoneSource? select)
	{
		// Rows are rebuilt on every change, and the wanted source is found by reference. With
		// three sources and select null, index 0 is chosen; with none, -1 is chosen.
		var rows = _sources.Select(s => new PhoneSourceRow(s)).ToList();
		SourceList.ItemsSource = rows;
		var index = select is null ? -1 : rows.FindIndex(r => ReferenceEquals(r.Source, select));
		SourceList.SelectedIndex = index >= 0 ? index : rows.Count > 0 ? 0 : -1;
		UpdateButtons();
	}

	/// <summary>Schaltet die Knöpfe des Quellenfelds nach der gewählten Quelle ein oder aus.</summary>
	private void UpdateButtons()
	{
		var source = SelectedSource;
		// With three sources and the last selected, index is 2: Up is enabled and Down is disabled
		// (2 < 2 fails).
		var index = source is null ? -1 : _sources.IndexOf(source);
		SourceEditButton.IsEnabled = SourceDeleteButton.IsEnabled = source is not null;
		SourceUpButton.IsEnabled = index > 0;
		SourceDownButton.IsEnabled = index >= 0 && index < _sources.Count - 1;
	}

	/// <summary>Die Einstellungen wie sie im Fenster stehen (leere Vorwahlen bleiben leer).</summary>
	private PhoneLookupSettings CurrentSettings() => new()
	{
		CountryCode = Trimmed(CountryCodeBox),
		AreaCode = Trimmed(AreaCodeBox),
		InternationalPrefix = Trimmed(InternationalPrefixBox),
		TrunkPrefix = Trimmed(TrunkPrefixBox),
		MatchExtensions = ExtensionsCheck.IsChecked == true,
		AreaCodes = _areaCodes,
		Sources = _sources,
	};

	/// <summary>
	/// The source dialog receives the dialing settings as currently entered, not as saved; the new
	/// source is added only if the dialog returns true.
	/// </summary>
	private async System.Threading.Tasks.Task AddSourceAsync()
	{
		if (_session is null)
			return;
		var source = new PhoneSource();
		var dialog = new PhoneSourceWindow(source, _session, CurrentSettings());
		if (!await dialog.ShowDialog<bool>(this))
			return;
		_sources.Add(source);
		FillSources(source);
	}

	private async System.Threading.Tasks.Task EditSourceAsync()
	{
		var selected = SelectedSource;
		if (_session is null || selected is null)
			return;
		// Eine Kopie nehmen, damit ein Abbruch nichts an der ausgewählten Quelle ändert.
		var source = Clone(selected);
		var dialog = new PhoneSourceWindow(source, _session, CurrentSettings());
		if (!await dialog.ShowDialog<bool>(this))
			return;
		// Replaces the original at its position by reference, so the order is kept.
		_sources[_sources.IndexOf(selected)] = source;
		FillSources(source);
	}

	/// <summary>
	/// The confirmation uses the window title as its caption.
	/// </summary>
	private async System.Threading.Tasks.Task DeleteSourceAsync()
	{
		var source = SelectedSource;
		if (source is null || !await Dialogs.ConfirmAsync(this, Title ?? string.Empty, L.T("Quelle „{0}“ entfernen?", PhoneLookup.SourceName(source))))
			return;
		var index = _sources.IndexOf(source);
		_sources.Remove(source);
		// Selects whatever now sits at the removed position, or the new last item. Deleting index
		// 2 of 3 gives Min(2, 1) = 1. Deleting the only source gives Min(0, -1) = -1, so nothing
		// is selected.
		FillSources(_sources.ElementAtOrDefault(Math.Min(index, _sources.Count - 1)));
	}

	/// <summary>Verschiebt die ausgewählte Quelle um eine Stelle nach oben (direction &lt; 0) oder unten.</summary>
	private void MoveSelected(int direction)
	{
		// The same object is reselected after the swap. Moving index 0 with direction -1 gives to
		// = -1 and does nothing.
		var source = SelectedSource;
		if (source is null)
			return;
		var from = _sources.IndexOf(source);
		var to = from + direction;
		if (from < 0 || to < 0 || to >= _sources.Count)
			return;
		(_sources[from], _sources[to]) = (_sources[to], _sources[from]);
		FillSources(source);
	}

	/// <summary>
	/// Each test cancels the previous one and owns a fresh token source. It tests the settings as
	/// entered, through a temporary rule, and never changes _rule.
	/// </summary>
	private async System.Threading.Tasks.Task TestAsync()
	{
		if (_session is null)
			return;
		_test?.Cancel();
		var cts = _test = new CancellationTokenSource();
		var settings = CurrentSettings();
		var input = TestBox.Text ?? string.Empty;
		TestButton.IsEnabled = false;
		var cursor = Cursor;
		Cursor = new Cursor(StandardCursorType.Wait);
		TestResultBox.Text = L.T("Quellen werden gelesen…");
		try
		{
			var rule = new MailRule { Name = NameBox.Text ?? string.Empty, Kind = RuleKind.PhoneLookup, PhoneLookup = settings };
			// Schwere Quellen dürfen im Test nicht die Oberfläche blockieren.
			var session = _session;
			// PhoneLookup.BuildAsync runs on the thread pool; the await returns to the UI context
			// before the result box is written.
			var directory = await System.Threading.Tasks.Task.Run(() => PhoneLookup.BuildAsync(session, rule, cts.Token), cts.Token);
			// A newer test or closing the window may have cancelled this run; its result must not
			// overwrite the box.
			if (cts.IsCancellationRequested)
				return;

			var text = new System.Text.StringBuilder();
			foreach (var line in directory.Report)
				text.AppendLine(line);
			// An empty report is read as no source being switched on.
			if (directory.Report.Count == 0)
				text.AppendLine(L.T("Es ist keine Quelle eingeschaltet."));

			text.AppendLine();
			var numbers = PhoneNumbers.Find(input);
			if (numbers.Count == 0)
				text.AppendLine(input.Trim().Length == 0 ? L.T("Oben einen Text oder eine Nummer eingeben, um die Suche zu testen.") : L.T("Im Text wurde keine Telefonnummer erkannt."));
			foreach (var number in numbers)
			{
				var hit = directory.Find(number);
				// Normalizing uses the dialing settings held by the built directory. A null result
				// means the number is invalid, and nothing follows the colon.
				var normal = PhoneNumbers.Normalize(number, directory.Dialing);
				text.Append(number).Append(" → ")
					.Append(normal is null ? L.T("keine gültige Nummer") : PhoneNumbers.Display(normal)).Append(": ");
				if (hit is null)
					text.AppendLine(normal is null ? string.Empty : L.T("nicht gefunden"));
				else
					text.AppendLine(hit.Name + (hit.Extension.Length > 0 ? " (Durchwahl " + hit.Extension + ")" : string.Empty) + " · " + hit.Source);
			}
			TestResultBox.Text = text.ToString().TrimEnd();
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			// Other failures are shown in the result box instead of a dialog, so the window stays
			// usable.
			TestResultBox.Text = ex.Message;
		}
		finally
		{
			// Only the latest test restores the button and cursor; a cancelled older run finishing
			// late must not re-enable them while a newer one is still running.
			if (ReferenceEquals(_test, cts))
			{
				TestButton.IsEnabled = true;
				Cursor = cursor;
			}
		}
	}

	/// <summary>Zeigt einen Hinweis und setzt den Fokus an die bemängelte Stelle.</summary>
	private async System.Threading.Tasks.Task WarnAsync(string message, Control focus)
	{
		// Without a title, the default rule name is used as the caption.
		await Dialogs.InfoAsync(this, Title ?? DefaultName, message);
		focus.Focus();
	}

	/// <summary>
	/// Checks run in a fixed order and stop at the first failure, focusing the control concerned;
	/// the rule is untouched unless all of them pass.
	/// </summary>
	private async System.Threading.Tasks.Task OkAsync()
	{
		if (_rule is null)
			return;

		var settings = CurrentSettings();
		// The country code is the only dialing field that must contain digits; the others may stay
		// empty.
		if (PhoneNumbers.Digits(settings.CountryCode).Length == 0)
		{
			await WarnAsync(L.T("Bitte die eigene Landesvorwahl angeben (z. B. 43 für Österreich, 49 für Deutschland)."), CountryCodeBox);
			return;
		}
		foreach (var (box, text) in new[] { (CountryCodeBox, settings.CountryCode), (AreaCodeBox, settings.AreaCode),
			(InternationalPrefixBox, settings.InternationalPrefix), (TrunkPrefixBox, settings.TrunkPrefix) })
		{
			// Only ASCII digits and '+' are allowed, so "0043" and "+43" pass but "43 1" does not;
			// empty fields pass.
			if (text.Any(c => !char.IsAsciiDigit(c) && c != '+'))
			{
				await WarnAsync(L.T("Vorwahlen dürfen nur Ziffern enthalten."), box);
				return;
			}
		}
		if (_sources.Count == 0)
		{
			await WarnAsync(L.T("Bitte mindestens eine Quelle hinzufügen."), SourceAddButton);
			return;
		}
		foreach (var (check, box) in ConditionPairs)
		{
			if (check.IsChecked == true && Trimmed(box).Length == 0)
			{
				// The checkbox label is reused in the message without its trailing colon.
				await WarnAsync(L.T("Bitte einen Text für „{0}“ eingeben.", (check.Content as string ?? string.Empty).TrimEnd(':')), box);
				return;
			}
		}

		var rule = _rule;
		rule.Kind = RuleKind.PhoneLookup;
		rule.PhoneLookup = settings;
		rule.AccountId = (AccountBox.SelectedItem as Choice)?.Id ?? string.Empty;
		// An unchecked condition is stored as empty, whatever text is left in its box.
		rule.FromContains = FromCheck.IsChecked == true ? Trimmed(FromBox) : string.Empty;
		rule.ToContains = ToCheck.IsChecked == true ? Trimmed(ToBox) : string.Empty;
		rule.SubjectContains = SubjectCheck.IsChecked == true ? Trimmed(SubjectBox) : string.Empty;
		rule.BodyContains = BodyCheck.IsChecked == true ? Trimmed(BodyBox) : string.Empty;
		rule.OnlyWithAttachments = AttachmentsCheck.IsChecked == true;
		rule.OnlyHighImportance = HighImportanceCheck.IsChecked == true;
		var name = Trimmed(NameBox);
		// An empty name falls back to the default name, so a saved rule always has one.
		rule.Name = name.Length > 0 ? name : DefaultName;
		rule.ModifiedUtc = DateTime.UtcNow;
		// True tells the caller the rule was changed.
		Close(true);
	}
}
