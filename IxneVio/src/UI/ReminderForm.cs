/*
 * A non-modal, always-on-top window that lists due reminders for calendar events and tasks. The
 * caller pushes the current set through SetReminders, which rebuilds the list while keeping the
 * selection and focus. The dismiss, complete and snooze buttons go through HandleAsync.
 * HandleAsync removes the chosen entries from the list at once, records their keys in the static
 * Pending set, and runs the service call on a worker thread. While a key is in Pending,
 * SetReminders filters that entry out, so a refresh cannot bring it back before the action
 * finishes. When no entries remain, the window closes itself.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Erinnert zu Terminen und Aufgaben. Erscheint, sobald eine Erinnerung fällig wird.
/// Mehrere gleichzeitig fällige Erinnerungen werden zu einem Fenster zusammengefasst.
/// Das Fenster ist nicht modal und bleibt immer im Vordergrund.
/// </summary>
public class ReminderForm : Form
{
	private IContainer? components;
	private PictureBox picIcon;
	private Label lblSubject;
	private Label lblDetails;
	private ListView lvReminders;
	private ColumnHeader colSubject;
	private ColumnHeader colDue;
	private ColumnHeader colLocation;
	private Button btnDismissAll;
	private Button btnOpen;
	private Button btnDismiss;
	private Button btnComplete;
	private Label lblSnooze;
	private ComboBox cboSnooze;
	private Button btnSnooze;
	private NumericUpDown numCustom;
	private ComboBox cboCustomUnit;
	private ToolTip toolTip;

	/// <summary>
	/// The snooze combo holds one item per entry of _snoozeMinutes, then "before start", then
	/// "custom". With N minute values, the two special items sit at indexes N and N+1.
	/// </summary>
	private int BeforeStartIndex => _snoozeMinutes.Count;
	private int CustomIndex => _snoozeMinutes.Count + 1;

	/// <summary>
	/// Used both to test which entries qualify for the "before start" snooze and as the offset
	/// passed to the service.
	/// </summary>
	private static readonly TimeSpan BeforeStart = TimeSpan.FromMinutes(5);

	/// <summary>
	/// Shared by every ReminderForm instance and used as a set of keys. It is concurrent because
	/// keys are removed on a thread-pool thread inside HandleAsync.
	/// </summary>
	private static readonly ConcurrentDictionary<string, byte> Pending = new();

	/// <summary>
	/// Mirrors the list view's items in the same order; each ListViewItem.Tag points at one of
	/// these entries.
	/// </summary>
	private readonly List<ReminderEntry> _entries = new();
	/// <summary>
	/// Starts equal to the defaults, so FillSnooze leaves the designer's combo items alone unless
	/// the stored options differ.
	/// </summary>
	private List<int> _snoozeMinutes = SnoozeTimes.DefaultMinutes.ToList();

	public ReminderForm()
	{
		InitializeComponent();
		// Runs after InitializeComponent so that every control already exists when its texts are
		// localized.
		Localizer.Apply(this);

		Icon = IxneVioAppContext.WindowIcon;
		cboCustomUnit.SelectedIndex = 0;
		// Setting the index raises cboSnooze_SelectedIndexChanged, which also gives the combo its
		// initial width.
		cboSnooze.SelectedIndex = 0;
	}

	private async void ReminderForm_Load(object? sender, EventArgs e)
	{
		DialogHelper.FitColumns(lvReminders);
		UpdateDetails();

		// Die Liste nutzt die in den Optionen eingestellten Zeiten.
		if (IxneVioAppContext.Current == null) return;
		try
		{
			var options = await AppOptions.LoadAsync(IxneVioAppContext.Current.Session.Store);
			// The form may have been closed while the options were loading.
			if (!IsDisposed)
				FillSnooze(SnoozeTimes.Of(options));
		}
		catch
		{
			// Die Standardwerte des Designers bleiben erhalten.
		}
	}

	/// <summary>
	/// Baut die Einträge für "Erneut erinnern in:" aus der vorgegebenen Liste auf.
	/// </summary>
	private void FillSnooze(List<int> minutes)
	{
		// Rebuilding only on a real change keeps the user's current choice when the stored times
		// match what is shown.
		if (minutes.SequenceEqual(_snoozeMinutes)) return;
		_snoozeMinutes = minutes;

		cboSnooze.BeginUpdate();
		cboSnooze.Items.Clear();
		foreach (var value in minutes)
			cboSnooze.Items.Add(SnoozeTimes.Format(value));
		// These two items must follow the minute values directly, because BeforeStartIndex and
		// CustomIndex are derived from _snoozeMinutes.Count.
		cboSnooze.Items.Add(L.T("5 Minuten vor dem Start"));
		cboSnooze.Items.Add(L.T("Individuell"));
		cboSnooze.EndUpdate();

		cboSnooze.SelectedIndex = 0;
	}

	private List<ReminderEntry> SelectedEntries =>
		lvReminders.SelectedItems.Cast<ListViewItem>().Select(i => (ReminderEntry)i.Tag!).ToList();

	/// <summary>
	/// Aktualisiert die angezeigten Erinnerungen. Eine leere Liste schließt das Fenster.
	/// Läuft im UI-Thread.
	/// </summary>
	public void SetReminders(IReadOnlyList<ReminderEntry> reminders)
	{
		if (IsDisposed) return;
		if (reminders.Count == 0)
		{
			Close();
			return;
		}

		// Während einer erneut erinnern, schließen oder als erledigt markieren laufenden
		// Aktion nicht erneut aufnehmen.
		if (reminders.Any(r => Pending.ContainsKey(r.Key)))
			reminders = reminders.Where(r => !Pending.ContainsKey(r.Key)).ToList();

		if (reminders.Count == 0)
		{
			Close();
			return;
		}

		// Selection and focus are remembered by key, because the items are recreated from scratch
		// below.
		var selected = SelectedEntries.Select(r => r.Key).ToHashSet();
		string? focused = (lvReminders.FocusedItem?.Tag as ReminderEntry)?.Key;

		_entries.Clear();
		_entries.AddRange(reminders);

		lvReminders.BeginUpdate();
		try
		{
			lvReminders.Items.Clear();
			foreach (var entry in _entries)
			{
				var subject = entry.Subject.Length > 0 ? entry.Subject : L.T("(ohne Betreff)");
				var item = new ListViewItem(subject) { Tag = entry, Name = entry.Key };
				item.SubItems.Add(DueText(entry));
				item.SubItems.Add(entry.Occurrence?.Event.Location ?? string.Empty);
				lvReminders.Items.Add(item);
				if (selected.Contains(entry.Key))
					item.Selected = true;
				if (entry.Key == focused)
					item.Focused = true;
			}
			// If none of the previously selected keys survived, the first row is selected so the
			// action buttons stay usable.
			if (lvReminders.SelectedItems.Count == 0)
				lvReminders.Items[0].Selected = true;
		}
		finally
		{
			lvReminders.EndUpdate();
		}

		UpdateTitle();
		UpdateDetails();
	}

	// ------------------------------------------------------------------------
	// Anzeige
	// ------------------------------------------------------------------------
	private void UpdateTitle()
	{
		// The singular text goes through L.T; the plural is built without it.
		Text = _entries.Count == 1 ? L.T("1 Erinnerung") : $"{_entries.Count} Erinnerungen";
	}

	/// <summary>
	/// Beginn eines Eintrags als lokale Zeit. Ganztägige Termine und Aufgaben mit Fällig-am-
	/// Datum sind fixe lokale Daten und dürfen nicht in UTC umgerechnet und dann
	/// zurückgerechnet werden. Für andere Aufgaben wird der genaue Erinnerungszeitpunkt
	/// verwendet.
	/// </summary>
	private static DateTime LocalStart(ReminderEntry entry)
	{
		if (entry.Occurrence != null)
			return entry.Occurrence.Event.AllDay ? entry.Occurrence.LocalStart : entry.Occurrence.StartUtc.ToLocalTime();

		// The due date is marked Unspecified so it is handled as a plain calendar date rather than
		// a UTC instant.
		if (entry.Task?.DueDate.HasValue == true)
			return DateTime.SpecifyKind(entry.Task.DueDate.Value, DateTimeKind.Unspecified);

		return entry.DueUtc.ToLocalTime();
	}

	/// <summary>Wann die Erinnerung fällig wird bzw. passiert ist.</summary>
	private static string DueText(ReminderEntry entry)
	{
		// Eine Aufgabe wird nicht zu einer genauen Zeit fällig, sondern muss an einem
		// bestimmten Tag erledigt sein. Deshalb wird die Fälligkeit tagesgenau angegeben.
		if (entry.Task != null)
		{
			if (entry.Task.DueDate is DateTime due)
			{
				// Only the date parts are compared, so the result is a whole number. For example,
				// a task due in three days gives "in 3 days", one due tomorrow gives "morgen", and
				// one due yesterday gives -1, shown as one day overdue.
				var days = (due.Date - DateTime.Today).TotalDays;
				return days switch
				{
					> 1 => L.T("in {0}", DialogHelper.FormatSpan(TimeSpan.FromDays(days), true)),
					1 => L.T("morgen"),
					0 => L.T("heute"),
					_ => L.T("{0} überfällig", DialogHelper.FormatSpan(TimeSpan.FromDays(-days), false)),
				};
			}

			// Ohne Fälligkeitsdatum muss sie schlicht aktiv erledigt oder geschlossen werden.
			return L.T("jetzt");
		}

		// The first minute after the start still counts as "jetzt". A start 30 seconds ago gives
		// -0.5 minutes and shows "jetzt"; a start 90 seconds ago gives -1.5 minutes and shows as
		// overdue.
		var span = LocalStart(entry) - DateTime.Now;
		if (span.TotalMinutes >= 1)
			return L.T("in {0}", DialogHelper.FormatSpan(span, true));
		if (span.TotalMinutes > -1)
			return L.T("jetzt");
		return DialogHelper.FormatSpan(span, false) + L.T(" überfällig");
	}

	/// <summary>Zeigt Symbol und Beschreibung der gewählten Erinnerung.</summary>
	private void UpdateDetails()
	{
		var selected = SelectedEntries;
		// Scales the 32-pixel icon to the window's current DPI.
		var size = LogicalToDeviceUnits(32);

		if (selected.Count == 0)
		{
			picIcon.Image = AppIcons.Get(AppIcon.Bell, size, Theme.Accent);
			// An empty list shows no hint text. A list that has entries but no selection shows the
			// "nothing selected" message.
			lblSubject.Text = _entries.Count == 0 ? string.Empty : L.T("Keine Erinnerung ausgewählt");
			lblDetails.Text = string.Empty;
		}
		else if (selected.Count > 1)
		{
			picIcon.Image = AppIcons.Get(AppIcon.Bell, size, Theme.Accent);
			lblSubject.Text = L.T("{0} Erinnerungen ausgewählt", selected.Count);
			lblDetails.Text = string.Empty;
		}
		else
		{
			var entry = selected[0];
			lblSubject.Text = entry.Subject.Length > 0 ? entry.Subject : L.T("(ohne Betreff)");

			if (entry.Occurrence != null)
			{
				var e = entry.Occurrence.Event;
				picIcon.Image = AppIcons.Get(AppIcon.Calendar, size, Theme.Accent);
				var localStart = LocalStart(entry);
				// Ganztägig zählt nur das Datum des Starts, ohne Uhrzeit.
				lblDetails.Text = e.AllDay
					? L.T("Ganztägig: {0:dddd, dd.MM.yyyy}", localStart)
					: L.T("Beginn: {0:dddd, dd.MM.yyyy HH:mm}", localStart);
				if (e.Location.Length > 0)
					lblDetails.Text += Environment.NewLine + L.T("Ort: ") + e.Location;
			}
			else
			{
				picIcon.Image = AppIcons.Get(AppIcon.Tasks, size, Theme.Accent);
				lblDetails.Text = entry.Task?.DueDate is DateTime due
					? L.T("Aufgabe, fällig am {0:dddd, dd.MM.yyyy}", due)
					: L.T("Aufgabe");
			}
		}

		bool any = selected.Count > 0;
		// Open handles a single item only. Complete is enabled if at least one selected entry is a
		// task; any selected entries that are not tasks are dismissed instead.
		btnOpen.Enabled = selected.Count == 1;
		btnDismiss.Enabled = btnSnooze.Enabled = any;
		btnComplete.Enabled = selected.Any(r => r.Task != null);
		btnDismissAll.Enabled = _entries.Count > 0;
	}

	private void lvReminders_SelectedIndexChanged(object? sender, EventArgs e)
	{
		UpdateDetails();
	}

	private void lvReminders_DoubleClick(object? sender, EventArgs e)
	{
		// Calls the handler directly, bypassing btnOpen.Enabled. With several rows selected, the
		// first one is opened.
		btnOpen_Click(sender, e);
	}

	/// <summary>
	/// Öffnet das ausgewählte Element in seinem Modul.
	/// </summary>
	private void btnOpen_Click(object? sender, EventArgs e)
	{
		var entry = SelectedEntries.FirstOrDefault();
		if (entry == null || IxneVioAppContext.Current == null) return;

		if (entry.Task != null)
			IxneVioAppContext.Current.ShowItem(AppModule.Tasks, entry.Task.Id);
		else if (entry.Occurrence != null)
			IxneVioAppContext.Current.ShowItem(AppModule.Calendar, entry.Occurrence.Event.Id);
	}

	// ------------------------------------------------------------------------
	// Aktionen
	// ------------------------------------------------------------------------
	/// <summary>
	/// Entfernt die gewählten Erinnerungen sofort aus der Liste und führt die Aktion danach
	/// im Hintergrund aus. Solange sie läuft, werden die Einträge nicht erneut als fällig
	/// aufgenommen.
	/// </summary>
	private async Task HandleAsync(List<ReminderEntry> entries, Func<ReminderEntry, Task> action, string title)
	{
		if (entries.Count == 0 || IxneVioAppContext.Current == null) return;

		// Die Einträge als laufend vormerken und aus der Liste nehmen, damit sie weder
		// doppelt ausgeführt noch in der Zwischenzeit erneut aufgenommen werden.
		foreach (var entry in entries)
		{
			// Keys go into Pending before the rows disappear, so a SetReminders call arriving
			// during the action filters them out.
			Pending.TryAdd(entry.Key, 0);
			Remove(entry);
		}
		// Ist die Auswahl schon erledigt, die nächste Erinnerung zeigen.
		if (_entries.Count > 0 && lvReminders.SelectedItems.Count == 0 && lvReminders.Items.Count > 0)
			lvReminders.Items[0].Selected = true;
		UpdateTitle();
		UpdateDetails();

		try
		{
			// The actions run on the thread pool, one after another. The code after the await
			// continues on the UI thread through the WinForms synchronization context.
			await Task.Run(async () =>
			{
				foreach (var entry in entries)
				{
					try
					{
						await action(entry);
					}
					finally
					{
						byte ignored;
						// Frees each key as soon as its own action ends, even if it fails.
						Pending.TryRemove(entry.Key, out ignored);
					}
				}
			});
		}
		catch (Exception ex)
		{
			// The first failing action stops the loop, and the remaining entries are not
			// processed. Only one error dialog is shown.
			if (!IsDisposed) Program.ShowError(title, ex);
		}
		finally
		{
			foreach (var entry in entries)
			{
				byte ignored;
				// Also frees the keys of entries the loop never reached after an exception.
				// Removing a key that is already gone does nothing.
				Pending.TryRemove(entry.Key, out ignored);
			}
		}

		// The form may have been closed during the await, and its controls must not be touched
		// after that.
		if (IsDisposed) return;

		if (_entries.Count == 0)
		{
			Close();
			return;
		}

		// Nach erneut erinnern, als erledigt markieren oder schließen noch offene
		// Erinnerungen zeigen, sonst stünden die verbliebenen Schaltflächen auf
		// deaktiviert, bis ein Eintrag angeklickt wird.
		if (lvReminders.SelectedItems.Count == 0 && lvReminders.Items.Count > 0)
			lvReminders.Items[0].Selected = true;

		UpdateTitle();
		UpdateDetails();
	}

	private void Remove(ReminderEntry entry)
	{
		_entries.Remove(entry);
		// The row is found through its Tag reference, not its text, so entries with the same
		// subject are kept apart.
		var item = lvReminders.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == entry);
		item?.Remove();
	}

	private async void btnDismiss_Click(object? sender, EventArgs e)
	{
		await HandleAsync(SelectedEntries,
			r => IxneVioAppContext.Current!.Session.Items.DismissReminderAsync(r),
			L.T("Erinnerung schließen"));
	}

	private async void btnDismissAll_Click(object? sender, EventArgs e)
	{
		// A copy of the list, because HandleAsync removes entries from _entries while it iterates
		// its argument.
		await HandleAsync(_entries.ToList(),
			r => IxneVioAppContext.Current!.Session.Items.DismissReminderAsync(r),
			L.T("Erinnerungen schließen"));
	}

	private async void btnComplete_Click(object? sender, EventArgs e)
	{
		await HandleAsync(SelectedEntries,
			r => r.Task != null
				? IxneVioAppContext.Current!.Session.Items.CompleteReminderTaskAsync(r)
				: IxneVioAppContext.Current!.Session.Items.DismissReminderAsync(r),
			L.T("Als erledigt markieren"));
	}

	private void cboSnooze_SelectedIndexChanged(object? sender, EventArgs e)
	{
		var custom = cboSnooze.SelectedIndex == CustomIndex;
		numCustom.Visible = cboCustomUnit.Visible = custom;

		// Bei "Individuell" macht das Auswahlfeld Platz für Anzahl und Einheit,
		// sonst reicht es bis zur Schaltfläche.
		int limit = custom ? numCustom.Left - LogicalToDeviceUnits(6) : btnSnooze.Left - LogicalToDeviceUnits(12);
		// At the designer positions, the custom layout gives a width of 362 - 6 - 130 = 226, and
		// the normal layout gives 522 - 12 - 130 = 380.
		cboSnooze.Width = limit - cboSnooze.Left;
	}

	private TimeSpan CustomDuration()
	{
		var value = (double)numCustom.Value;
		// The unit indexes follow the designer's order. An unselected unit (-1) falls back to
		// minutes.
		return cboCustomUnit.SelectedIndex switch
		{
		1 => TimeSpan.FromHours(value),
		2 => TimeSpan.FromDays(value),
		_ => TimeSpan.FromMinutes(value),
		};
	}

	private async void btnSnooze_Click(object? sender, EventArgs e)
	{
		// Individuelle Zeit: der eingegebene Zeitraum ab jetzt.
		if (cboSnooze.SelectedIndex == CustomIndex)
		{
			var custom = CustomDuration();
			await HandleAsync(SelectedEntries,
				r => IxneVioAppContext.Current!.Session.Items.SnoozeReminderAsync(r, custom),
				L.T("Erneut erinnern"));
			return;
		}

		if (cboSnooze.SelectedIndex == BeforeStartIndex)
		{
			// Nur die Erinnerungen, die vor dem Start noch erneut erscheinen können.
			var eligible = SelectedEntries.Where(r => ItemService.CanSnoozeBeforeStart(r, BeforeStart)).ToList();
			if (eligible.Count == 0)
			{
				MessageBox.Show(this,
					L.T("Diese Erinnerung kann nicht vor dem Start erneut erscheinen: Der Termin beginnt in weniger als 5 Minuten oder ist eine Aufgabe."),
					L.T("Erneut erinnern"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			await HandleAsync(eligible,
				r => IxneVioAppContext.Current!.Session.Items.SnoozeBeforeStartAsync(r, BeforeStart),
				L.T("Erneut erinnern"));
			return;
		}

		// The clamp maps an index of -1, meaning nothing selected, to the first duration.
		TimeSpan duration = TimeSpan.FromMinutes(_snoozeMinutes[Math.Clamp(cboSnooze.SelectedIndex, 0, _snoozeMinutes.Count - 1)]);
		await HandleAsync(SelectedEntries,
			r => IxneVioAppContext.Current!.Session.Items.SnoozeReminderAsync(r, duration),
			L.T("Erneut erinnern"));
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
			components.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		toolTip = new ToolTip(components);
		picIcon = new PictureBox();
		lblSubject = new Label();
		lblDetails = new Label();
		lvReminders = new ListView();
		colSubject = new ColumnHeader();
		colDue = new ColumnHeader();
		colLocation = new ColumnHeader();
		btnDismissAll = new Button();
		btnOpen = new Button();
		btnDismiss = new Button();
		btnComplete = new Button();
		lblSnooze = new Label();
		cboSnooze = new ComboBox();
		btnSnooze = new Button();
		numCustom = new NumericUpDown();
		cboCustomUnit = new ComboBox();
		((ISupportInitialize)picIcon).BeginInit();
		((ISupportInitialize)numCustom).BeginInit();
		SuspendLayout();
		//
		// picIcon
		//
		picIcon.Location = new Point(12, 12);
		picIcon.Name = "picIcon";
		picIcon.Size = new Size(32, 32);
		picIcon.SizeMode = PictureBoxSizeMode.Zoom;
		//
		// lblSubject
		//
		lblSubject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		lblSubject.AutoEllipsis = true;
		lblSubject.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Regular, GraphicsUnit.Point);
		lblSubject.Location = new Point(52, 10);
		lblSubject.Name = "lblSubject";
		lblSubject.Size = new Size(576, 22);
		lblSubject.TabIndex = 0;
		lblSubject.Text = "";
		lblSubject.UseMnemonic = false;
		//
		// lblDetails
		//
		lblDetails.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		lblDetails.Location = new Point(52, 34);
		lblDetails.Name = "lblDetails";
		lblDetails.Size = new Size(576, 40);
		lblDetails.TabIndex = 1;
		lblDetails.Text = "";
		lblDetails.UseMnemonic = false;
		//
		// lvReminders
		//
		lvReminders.Columns.AddRange(new ColumnHeader[] { colSubject, colDue, colLocation });
		lvReminders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		lvReminders.FullRowSelect = true;
		lvReminders.HideSelection = false;
		lvReminders.Location = new Point(12, 80);
		lvReminders.Name = "lvReminders";
		lvReminders.Size = new Size(616, 206);
		lvReminders.TabIndex = 2;
		lvReminders.UseCompatibleStateImageBehavior = false;
		lvReminders.View = View.Details;
		lvReminders.SelectedIndexChanged += lvReminders_SelectedIndexChanged;
		lvReminders.DoubleClick += lvReminders_DoubleClick;
		toolTip.SetToolTip(lvReminders, "Fällige Erinnerungen – Doppelklick öffnet das Element");
		//
		// colSubject
		//
		colSubject.Name = "colSubject";
		colSubject.Text = "Betreff";
		colSubject.Width = 250;
		//
		// colDue
		//
		colDue.Name = "colDue";
		colDue.Text = "Fällig in";
		colDue.Width = 120;
		//
		// colLocation
		//
		colLocation.Name = "colLocation";
		colLocation.Text = "Ort";
		colLocation.Width = 120;
		//
		// btnDismissAll
		//
		btnDismissAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnDismissAll.Location = new Point(12, 294);
		btnDismissAll.Name = "btnDismissAll";
		btnDismissAll.Size = new Size(110, 27);
		btnDismissAll.TabIndex = 3;
		btnDismissAll.Text = "&Alle schließen";
		btnDismissAll.UseVisualStyleBackColor = true;
		btnDismissAll.Click += btnDismissAll_Click;
		toolTip.SetToolTip(btnDismissAll, "Alle Erinnerungen schließen");
		//
		// btnOpen
		//
		btnOpen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnOpen.Location = new Point(410, 294);
		btnOpen.Name = "btnOpen";
		btnOpen.Size = new Size(106, 27);
		btnOpen.TabIndex = 4;
		btnOpen.Text = "Element ö&ffnen";
		btnOpen.UseVisualStyleBackColor = true;
		btnOpen.Click += btnOpen_Click;
		toolTip.SetToolTip(btnOpen, "Gewähltes Element öffnen");
		//
		// btnDismiss
		//
		btnDismiss.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnDismiss.Location = new Point(522, 294);
		btnDismiss.Name = "btnDismiss";
		btnDismiss.Size = new Size(106, 27);
		btnDismiss.TabIndex = 5;
		btnDismiss.Text = "&Schließen";
		btnDismiss.UseVisualStyleBackColor = true;
		btnDismiss.Click += btnDismiss_Click;
		toolTip.SetToolTip(btnDismiss, "Gewählte Erinnerung schließen");
		//
		// btnComplete
		//
		btnComplete.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnComplete.Location = new Point(174, 294);
		btnComplete.Name = "btnComplete";
		btnComplete.Size = new Size(230, 27);
		btnComplete.TabIndex = 11;
		btnComplete.Text = "Schließen und als erle&digt markieren";
		btnComplete.UseVisualStyleBackColor = true;
		btnComplete.Click += btnComplete_Click;
		toolTip.SetToolTip(btnComplete, "Erinnerung schließen und die Aufgabe als erledigt markieren");
		//
		// lblSnooze
		//
		lblSnooze.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		lblSnooze.AutoSize = true;
		lblSnooze.Location = new Point(12, 355);
		lblSnooze.Name = "lblSnooze";
		lblSnooze.Size = new Size(124, 15);
		lblSnooze.TabIndex = 6;
		lblSnooze.Text = "&Erneut erinnern in:";
		//
		// cboSnooze
		//
		cboSnooze.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		cboSnooze.DropDownStyle = ComboBoxStyle.DropDownList;
		cboSnooze.FormattingEnabled = true;
		cboSnooze.Location = new Point(130, 351);
		cboSnooze.Name = "cboSnooze";
		cboSnooze.Size = new Size(380, 23);
		cboSnooze.TabIndex = 7;
		cboSnooze.SelectedIndexChanged += cboSnooze_SelectedIndexChanged;
		cboSnooze.Items.AddRange(new object[] { "5 Minuten", "10 Minuten", "15 Minuten", "30 Minuten", "1 Stunde", "2 Stunden", "4 Stunden", "1 Tag", "1 Woche", "5 Minuten vor dem Start", "Individuell" });
		toolTip.SetToolTip(cboSnooze, "Zeitspanne, nach der erneut erinnert wird");
		//
		// btnSnooze
		//
		btnSnooze.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnSnooze.Location = new Point(522, 350);
		btnSnooze.Name = "btnSnooze";
		btnSnooze.Size = new Size(106, 27);
		btnSnooze.TabIndex = 10;
		btnSnooze.Text = "Erneut &erinnern";
		btnSnooze.UseVisualStyleBackColor = true;
		btnSnooze.Click += btnSnooze_Click;
		toolTip.SetToolTip(btnSnooze, "Nach der gewählten Zeit erneut erinnern");
		//
		// numCustom
		//
		numCustom.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		numCustom.Location = new Point(362, 351);
		numCustom.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
		numCustom.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
		numCustom.Name = "numCustom";
		numCustom.Size = new Size(58, 23);
		numCustom.TabIndex = 8;
		numCustom.Value = new decimal(new int[] { 1, 0, 0, 0 });
		numCustom.Visible = false;
		toolTip.SetToolTip(numCustom, "Anzahl für die eigene Zeitspanne");
		//
		// cboCustomUnit
		//
		cboCustomUnit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		cboCustomUnit.DropDownStyle = ComboBoxStyle.DropDownList;
		cboCustomUnit.FormattingEnabled = true;
		cboCustomUnit.Items.AddRange(new object[] { "Minuten", "Stunden", "Tage" });
		cboCustomUnit.Location = new Point(426, 351);
		cboCustomUnit.Name = "cboCustomUnit";
		cboCustomUnit.Size = new Size(90, 23);
		cboCustomUnit.TabIndex = 9;
		cboCustomUnit.Visible = false;
		toolTip.SetToolTip(cboCustomUnit, "Einheit für die eigene Zeitspanne");
		//
		// ReminderForm
		//
		AcceptButton = btnOpen;
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(640, 390);
		Controls.Add(picIcon);
		Controls.Add(lblSubject);
		Controls.Add(lblDetails);
		Controls.Add(lvReminders);
		Controls.Add(btnDismissAll);
		Controls.Add(btnOpen);
		Controls.Add(btnComplete);
		Controls.Add(btnDismiss);
		Controls.Add(lblSnooze);
		Controls.Add(cboSnooze);
		Controls.Add(btnSnooze);
		Controls.Add(numCustom);
		Controls.Add(cboCustomUnit);
		MinimumSize = new Size(620, 360);
		Name = "ReminderForm";
		StartPosition = FormStartPosition.CenterScreen;
		Text = "Erinnerungen";
		TopMost = true;
		Load += ReminderForm_Load;
		((ISupportInitialize)picIcon).EndInit();
		((ISupportInitialize)numCustom).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
