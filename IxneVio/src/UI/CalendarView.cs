/*
 * Draws a calendar as a self-painted WinForms control with day, work-week, week and month layouts,
 * and turns mouse and keyboard input into selection, drag, resize and open/create events. SetView,
 * ApplyOptions and SetOccurrences rebuild the visible day list and the scroll bar, then
 * invalidate. OnPaint recomputes the layout, paints either the time view or the month grid, and
 * refills the hit list and the overflow-link list. The mouse handlers read those lists afterwards,
 * so they always act on the geometry of the last paint. Selection is either one or more
 * occurrences (a primary plus Ctrl+click extras) or an empty range, and setting one usually drops
 * the other.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Globalization;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// The interactive time grid behind <see cref="CalendarControl"/>: day, work-week, week
/// and month view. Lays occurrences out on an hourly grid with an all-day band above the
/// time columns, draws the current-time line, and offers click/drag selection, drag/resize
/// of occurrences, and double-clicks to open or create appointments.
/// </summary>
[ToolboxItem(true)]
[DefaultEvent(nameof(OccurrenceActivated))]
public class CalendarView : Control
{
	/// <summary>Rows in the all-day band above the time grid.</summary>
	private const int MaxBandRows = 6;

	/// <summary>
	/// Colour of the current-time line and its dot; a semi-transparent copy draws the faint line
	/// across all columns.
	/// </summary>
	private static readonly Color NowColor = Color.FromArgb(226, 132, 0);

	/// <summary>
	/// Fallback colours; the first one is used when no <see cref="ColorResolver"/> is set or
	/// the resolver fails.
	/// </summary>
	private static readonly Color[] FallbackColors =
	[
		Color.FromArgb(0, 120, 110), Color.FromArgb(47, 128, 237), Color.FromArgb(142, 92, 200),
		Color.FromArgb(231, 72, 86), Color.FromArgb(247, 137, 74), Color.FromArgb(76, 175, 80),
	];

	/// <summary>The tint of today's column, theme-aware.</summary>
	private static Color TodayTint
		=> Theme.IsDark ? Theme.Mix(Theme.Surface, Theme.Today, 0.5) : Color.FromArgb(255, 251, 238);

	/// <summary>The grid's hour and slot lines, theme-aware.</summary>
	private static Color SlotLine
		=> Theme.IsDark ? Theme.Mix(Theme.Surface, Theme.Border, 0.6)
			: Color.FromArgb(236, 240, 240);

	private CalendarViewMode _mode = CalendarViewMode.Week;
	private DateTime _date = DateTime.Today;
	private DayOfWeek _firstDayOfWeek = DayOfWeek.Monday;
	/// <summary>
	/// Decides which columns a work week shows and which columns get the work-hours fill;
	/// ApplyOptions replaces it with a de-duplicated copy, and an empty list is allowed.
	/// </summary>
	private List<DayOfWeek> _workDays =
	[
		DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
		DayOfWeek.Friday,
	];
	/// <summary>
	/// Work hours are whole hours; ApplyOptions keeps the start within 0..23 and the end at least
	/// one hour after the start, at most 24.
	/// </summary>
	private int _workStartHour = 8;
	private int _workEndHour = 17;
	/// <summary>
	/// Must divide 60 evenly, because the hour height is computed from 60 / _slotMinutes slots;
	/// ApplyOptions accepts only such values and falls back to 30 otherwise.
	/// </summary>
	private int _slotMinutes = 30;

	/// <summary>
	/// Occurrences of the loaded range, replaced as a whole by SetOccurrences and read on every
	/// layout and paint.
	/// </summary>
	private List<CalendarOccurrence> _occurrences = [];
	/// <summary>
	/// Primary selected occurrence; the extras in _moreSelected come from Ctrl+click and are
	/// dropped whenever the primary is cleared or replaced by SelectOccurrence.
	/// </summary>
	private CalendarOccurrence? _selected;
	private List<CalendarOccurrence> _moreSelected = [];
	/// <summary>
	/// Empty-range selection, start inclusive and end exclusive, both null when no range is
	/// selected; _selAllDay tells a day-based range (band or month) from a slot-based range in the
	/// time grid.
	/// </summary>
	private DateTime? _selStart;
	private DateTime? _selEnd;
	private bool _selAllDay;

	private readonly VScrollBar _vScroll;
	private readonly ToolTip _toolTip;
	private System.Windows.Forms.Timer? _nowTimer;
	/// <summary>
	/// Rebuilt on every paint in drawing order; HitTest walks it backwards so the item painted
	/// last, which lies on top, wins.
	/// </summary>
	private readonly List<HitItem> _hits = [];
	/// <summary>
	/// Bounds of the "+n" overflow labels in the month view with the day each one opens; also
	/// rebuilt on every paint.
	/// </summary>
	private readonly List<(Rectangle Bounds, DateTime Day)> _moreLinks = [];
	/// <summary>
	/// One entry per column, or 42 month cells; ComputeDays never returns an empty list, which
	/// RangeStart, RangeEnd and RangeTitle rely on when they index it.
	/// </summary>
	private List<DateTime> _days = [];
	private List<BandItem> _bandItems = [];
	/// <summary>
	/// Number of band rows given room, capped at MaxBandRows; items laid out in higher rows are
	/// neither drawn nor clickable.
	/// </summary>
	private int _bandRows;
	private Rectangle _headerRect;
	private Rectangle _bandRect;
	private Rectangle _gridRect;
	private int _gutter;
	/// <summary>
	/// False until the time grid has been scrolled to the work start once; UpdateScrollBar performs
	/// that scroll, and the flag is reset when leaving the month view or when ScrollToTime runs
	/// while the scroll bar is hidden.
	/// </summary>
	private bool _initialScrollDone;
	/// <summary>
	/// Cache of the last tooltip text, so the tooltip is only reassigned when the hovered
	/// occurrence's text changes.
	/// </summary>
	private string _toolTipText = string.Empty;

	// Interaction state.
	private DragKind _drag = DragKind.None;
	/// <summary>
	/// Where the button went down; once the pointer moves SystemInformation.DragSize away from it,
	/// a pending move or resize becomes a real one.
	/// </summary>
	private Point _pressPoint;
	private HitItem? _pressHit;
	/// <summary>
	/// Column (time view) or month cell index under the press; band and month drags shift the
	/// occurrence by the number of days between this index and the one under the pointer.
	/// </summary>
	private int _pressIndex;
	/// <summary>
	/// Slot-floored time under the press, only set for grid hits; a grid move shifts the occurrence
	/// by the distance from this time to the floored time under the pointer.
	/// </summary>
	private DateTime _pressTime;
	/// <summary>
	/// The slot or day first pressed in a range drag; extending in either direction always keeps it
	/// inside the selection.
	/// </summary>
	private DateTime _anchorStart;
	private DateTime _anchorEnd;
	/// <summary>
	/// Range shown by the dashed drag preview; mouse-up compares it with the occurrence's own range
	/// to decide whether anything moved.
	/// </summary>
	private bool _previewActive;
	private DateTime _previewStart;
	private DateTime _previewEnd;

	/// <summary>
	/// The pending states wait for the drag threshold; a press that never leaves it remains a plain
	/// click, and mouse-up then raises nothing.
	/// </summary>
	private enum DragKind { None, SelectRange, PendingMove, PendingResize, Move, Resize }
	/// <summary>
	/// Where a hit item was drawn: a timed block in the grid, a bar in the all-day band, or a bar
	/// in a month cell; each area has its own drag rule.
	/// </summary>
	private enum HitArea { Grid, Band, Month }
	/// <summary>
	/// CanResize is set only for grid blocks whose segment reaches the occurrence's effective end,
	/// so a block crossing midnight can only be resized in its last column.
	/// </summary>
	private sealed record HitItem(Rectangle Bounds, CalendarOccurrence Occurrence,
		HitArea Area, bool CanResize);

	/// <summary>
	/// First and Last are inclusive indexes into the day list given to ComputeBand; Row is the lane
	/// chosen by its greedy packing.
	/// </summary>
	private sealed class BandItem
	{
		public CalendarOccurrence Occurrence = null!;
		public int First;
		public int Last;
		public int Row;
	}

	/// <summary>
	/// The part of a timed occurrence that falls on one day; Column and Columns place it side by
	/// side with the overlapping segments of its cluster.
	/// </summary>
	private sealed class Segment
	{
		public CalendarOccurrence Occurrence = null!;
		public DateTime Start;
		public DateTime End;
		public int Column;
		public int Columns = 1;
	}

	// Fonts.
	private readonly Font _fontSmall = new("Segoe UI", 8F);
	/// <summary>
	/// All fonts belong to the control and are disposed in Dispose.
	/// </summary>
	private readonly Font _fontItem = new("Segoe UI", 8.25F);
	private readonly Font _fontItemBold = new("Segoe UI Semibold", 8.25F);
	private readonly Font _fontDayName = new("Segoe UI", 8.25F);
	private readonly Font _fontDayNumber = new("Segoe UI Semilight", 15F);
	private readonly Font _fontDayNumberBold = new("Segoe UI Semibold", 15F);
	private readonly Font _fontMonthDay = new("Segoe UI", 8.5F);
	private readonly Font _fontMonthDayBold = new("Segoe UI Semibold", 8.5F);

	/// <summary>Initializes a new instance of the <see cref="CalendarView"/> class.</summary>
	public CalendarView()
	{
		// User painting with double buffering repaints the whole grid without flicker;
		// ResizeRedraw is needed because every column edge depends on the client width, and
		// Selectable lets the control take focus for keys.
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint |
				 ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable |
				 ControlStyles.ResizeRedraw, true);
		DoubleBuffered = true;
		TabStop = true;
		BackColor = Theme.Surface;
		ForeColor = Theme.Text;

		// A child scroll bar that UpdateScrollBar places next to the time grid only; each value
		// change repaints, because YOf and TimeAt read the scroll offset from it.
		_vScroll = new VScrollBar { Visible = false, TabStop = false };
		_vScroll.ValueChanged += (_, _) => Invalidate();
		Controls.Add(_vScroll);

		_toolTip = new ToolTip { InitialDelay = 600, ReshowDelay = 200, AutoPopDelay = 8000 };

		// Filled right away so RangeStart, RangeEnd and RangeTitle can index the day list before
		// the first layout.
		_days = ComputeDays();
	}

	/// <summary>Occurs when an occurrence was open-requested (double-click, Enter).</summary>
	public event EventHandler<CalendarOccurrenceEventArgs>? OccurrenceActivated;

	/// <summary>Occurs when the user asked to create an appointment on a selected range.</summary>
	public event EventHandler<CalendarRangeEventArgs>? NewAppointmentRequested;

	/// <summary>Occurs when a drag or resize finished with a modified time range.</summary>
	public event EventHandler<OccurrenceMovedEventArgs>? OccurrenceMoved;

	/// <summary>Occurs when the selection — occurrence or empty range — changed.</summary>
	public event EventHandler? SelectionChanged;

	/// <summary>Occurs when the displayed date or mode changed.</summary>
	public event EventHandler? DateChanged;

	/// <summary>Gets or sets the view granularity.</summary>
	[Category("Kalender")]
	[DefaultValue(CalendarViewMode.Week)]
	public CalendarViewMode ViewMode
	{
		get => _mode;
		// Goes through SetView, so assigning the current value does nothing and raises no
		// DateChanged.
		set => SetView(value, _date);
	}

	/// <summary>Gets or sets the date for which the range is shown.</summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public DateTime Date
	{
		get => _date;
		// Goes through SetView, which drops the time of day before comparing.
		set => SetView(_mode, value);
	}

	/// <summary>
	/// Gets or sets the function resolving an occurrence's display colour (a calendar colour or
	/// the organiser's colour). <c>null</c> or a failing resolver falls back to the first
	/// fallback colour.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Func<CalendarOccurrence, Color>? ColorResolver { get; set; }

	/// <summary>
	/// Gets or sets the function resolving the name of the calendar an occurrence is filed in,
	/// for the tooltip.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Func<CalendarOccurrence, string?>? CalendarNameResolver { get; set; }

	/// <summary>
	/// Gets or sets the function supplying the subject of the original when an occurrence is one
	/// of a copied-in series, for the tooltip; <c>null</c> or an empty result omits the line.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Func<CalendarOccurrence, string?>? CopiedFromResolver { get; set; }

	/// <summary>Gets or sets the selected occurrence; <c>null</c> clears the selection.</summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public CalendarOccurrence? SelectedOccurrence
	{
		get => _selected;
		// Passing true also clears an empty-range selection when an occurrence is given.
		set => SelectOccurrence(value, true);
	}

	/// <summary>Gets the selected empty time range start, or <c>null</c>.</summary>
	[Browsable(false)]
	public DateTime? SelectionStart => _selStart;

	/// <summary>Gets the selected empty time range end (exclusive), or <c>null</c>.</summary>
	[Browsable(false)]
	public DateTime? SelectionEnd => _selEnd;

	/// <summary>Gets a value indicating whether the selected empty range is all-day.</summary>
	[Browsable(false)]
	public bool SelectionAllDay => _selAllDay;

	/// <summary>Gets the days currently shown, one per column.</summary>
	[Browsable(false)]
	public IReadOnlyList<DateTime> VisibleDays => _days;

	/// <summary>Gets the start of the interval currently loaded for the view.</summary>
	[Browsable(false)]
	public DateTime RangeStart => _days[0];

	/// <summary>Gets the exclusive end of the interval currently loaded for the view.</summary>
	[Browsable(false)]
	public DateTime RangeEnd => _days[^1].AddDays(1);

	/// <summary>Gets the occurrences currently assigned to this view.</summary>
	[Browsable(false)]
	public IReadOnlyList<CalendarOccurrence> Occurrences => _occurrences;

	/// <summary>Gets the heading for the current range, e.g. "September 2026" or "7.–13. September 2026".</summary>
	[Browsable(false)]
	public string RangeTitle
	{
		get
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// The month view titles by the displayed date, not by the 42-cell range, which begins
			// and ends in neighbouring months.
			if (_mode == CalendarViewMode.Month)
				return _date.ToString(L.T("MMMM yyyy"), culture);
			DateTime first = _days[0], last = _days[^1];
			// Picks the format by how far the range spans: one day gives a full weekday date, a
			// span across years repeats the year on both sides, a span across months repeats the
			// month, and within one month only the first day's number precedes the full last date.
			if (first == last)
				return first.ToString("dddd, d. MMMM yyyy", culture);
			if (first.Year != last.Year)
				return first.ToString("d. MMMM yyyy", culture) + " – " + last.ToString("d. MMMM yyyy", culture);
			if (first.Month != last.Month)
				return first.ToString("d. MMMM", culture) + " – " + last.ToString("d. MMMM yyyy", culture);
			// Example: 7 to 13 September 2026 gives "7.–13. September 2026".
			return $"{first.Day}.–{last.ToString("d. MMMM yyyy", culture)}";
		}
	}

	/// <summary>Height of one time slot in device pixels.</summary>
	private int SlotHeight => Sc(22);

	/// <summary>Height of one hour in device pixels.</summary>
	private int HourHeight => SlotHeight * (60 / _slotMinutes);

	/// <summary>Total height of the 24-hour grid in device pixels.</summary>
	private int TotalGridHeight => HourHeight * 24;

	/// <summary>Gets the current vertical scroll offset.</summary>
	private int ScrollOffset => _vScroll.Visible ? _vScroll.Value : 0;

	/// <summary>Scales a value defined in 96-DPI units to the current device DPI.</summary>
	private int Sc(int value) => (int)Math.Round(value * DeviceDpi / 96f);

	/// <summary>
	/// Applies the calendar options: first day of the week, work days/hours and slot size.
	/// </summary>
	public void ApplyOptions(DayOfWeek firstDayOfWeek, IEnumerable<DayOfWeek> workDays,
		int workStartHour, int workEndHour, int slotMinutes)
	{
		_firstDayOfWeek = firstDayOfWeek;
		// Distinct keeps each day once; with no work days the work week falls back to all seven
		// days in ComputeDays.
		_workDays = [.. workDays.Distinct()];
		_workStartHour = Math.Clamp(workStartHour, 0, 23);
		// Clamped after the start, so the work range is never empty; e.g. a start of 23 with an
		// end of 10 becomes 23 to 24.
		_workEndHour = Math.Clamp(workEndHour, _workStartHour + 1, 24);
		// Only divisors of 60 are accepted, so every hour holds a whole number of slots; any other
		// value becomes 30.
		_slotMinutes = slotMinutes is 5 or 6 or 10 or 15 or 20 or 30 or 60 ? slotMinutes : 30;

		// The old first day and count are kept so a week shift caused by a new first weekday, or a
		// changed work-day set, can be reported through DateChanged.
		DateTime oldStart = _days.Count > 0 ? _days[0] : DateTime.MinValue;
		int oldCount = _days.Count;
		_days = ComputeDays();
		// Layout, band height and scroll range depend on the slot size and the columns, so they
		// are recomputed before the repaint.
		UpdateScrollBar();
		Invalidate();

		// The first-day setting may shift the visible week.
		if (_days[0] != oldStart || _days.Count != oldCount)
			DateChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>Shows the range around <paramref name="date"/> in the given mode.</summary>
	public void SetView(CalendarViewMode mode, DateTime date)
	{
		// The time of day is dropped so comparisons with the day list, which holds midnight
		// values, are exact.
		date = date.Date;
		// Same mode and day: nothing is rebuilt and no DateChanged is raised.
		if (mode == _mode && date == _date)
			return;

		// Remembered before _mode changes, to detect a return from the month view below.
		bool wasMonth = _mode == CalendarViewMode.Month;
		_mode = mode;
		_date = date;
		_days = ComputeDays();

		// An empty range outside the new days is dropped; a timed range is dropped in the
		// month view too, since the month view cannot show it.
		if (_selStart is { } s && (s < _days[0] || s >= RangeEnd ||
			(mode == CalendarViewMode.Month && !_selAllDay)))
			ClearRange(notify: false);

		// Coming from the month view, a time view scrolls to the working day again.
		if (wasMonth && mode != CalendarViewMode.Month)
			_initialScrollDone = false;

		// Scroll bar visibility differs between the month and time views, so it is updated before
		// the repaint.
		UpdateScrollBar();
		Invalidate();
		// Raised after the day list is rebuilt, so handlers already see the new RangeStart and
		// RangeEnd.
		DateChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>Moves the range forward (positive) or backward by one unit of the mode.</summary>
	public void Navigate(int direction)
	{
		// Week and work week both step seven days; the month view steps a calendar month, so 31
		// January plus one month lands on the last day of February, whose grid ComputeDays then
		// builds.
		DateTime target = _mode switch
		{
			CalendarViewMode.Day => _date.AddDays(direction),
			CalendarViewMode.Month => _date.AddMonths(direction),
			_ => _date.AddDays(7 * direction),
		};
		// Clearing first means SetView finds no range to check; this clear raises no
		// SelectionChanged.
		ClearRange(notify: false);
		SetView(_mode, target);
	}

	/// <summary>Jumps to the day containing today's date.</summary>
	public void GoToToday()
	{
		SetView(_mode, DateTime.Today);
		// After the work start the grid scrolls so the hour before now is at the top, otherwise to
		// the work start; e.g. with a work start of 8, at 14:20 the top shows 13:20.
		if (_mode != CalendarViewMode.Month)
			ScrollToTime(DateTime.Now.TimeOfDay.TotalHours > _workStartHour
				? DateTime.Now.AddHours(-1)
				: DateTime.Today.AddHours(_workStartHour));
	}

	/// <summary>
	/// Replaces the occurrences shown in the current range. The occurrences must cover
	/// <see cref="RangeStart"/>..<see cref="RangeEnd"/>.
	/// </summary>
	public void SetOccurrences(IEnumerable<CalendarOccurrence> occurrences)
	{
		// A copy is taken, so later changes to the caller's sequence do not reach the view.
		_occurrences = [.. occurrences];

		// Keep the selection pointing at a still-present occurrence.
		if (_selected is not null)
		{
			// First an exact match by event id and UTC start; failing that, the same event on the
			// same local day, which keeps the selection when its occurrence was moved within that
			// day.
			CalendarOccurrence? match = _occurrences.FirstOrDefault(o => Same(o, _selected))
				?? _occurrences.FirstOrDefault(o =>
					o.Event.Id == _selected.Event.Id
					&& o.LocalStart.Date == _selected.LocalStart.Date);
			bool cleared = match is null;
			_selected = match;

			// Extra selected occurrences are only kept on an exact match.
			List<CalendarOccurrence> stillSelected = [];
			foreach (CalendarOccurrence rest in _moreSelected)
			{
				CalendarOccurrence? kept = _occurrences.FirstOrDefault(o => Same(o, rest));
				if (kept is not null)
					stillSelected.Add(kept);
			}
			_moreSelected = stillSelected;
			if (cleared)
				_moreSelected.Clear();
			// Only a vanished primary selection is reported; a selection mapped onto a new
			// instance stays silent.
			if (cleared)
				SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		// The band height depends on the occurrences, so layout and scroll range are recomputed.
		UpdateScrollBar();
		Invalidate();
	}

	/// <summary>Selects an empty time range (a click on the grid, or a range from the edit page).</summary>
	public void SelectRange(DateTime start, DateTime end, bool allDay)
	{
		_selStart = start;
		// An end at or before the start becomes one day (all-day) or one slot; e.g. 10:00 to 10:00
		// with 30-minute slots gives 10:00–10:30.
		_selEnd = end > start ? end : start.AddMinutes(allDay ? 1440 : _slotMinutes);
		_selAllDay = allDay;
		// An empty range and an occurrence selection are exclusive, so all selected occurrences
		// are dropped.
		_selected = null;
		_moreSelected.Clear();
		Invalidate();
		SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Scrolls the grid so a timed occurrence's start becomes visible; all-day items and the
	/// month view are left as they are.
	/// </summary>
	public void EnsureVisible(CalendarOccurrence occurrence)
	{
		if (_mode == CalendarViewMode.Month || IsBandItem(occurrence))
			return;

		// Scrolls so the slot before the start is at the top, leaving one slot of context above
		// the block.
		ScrollToTime(occurrence.LocalStart.AddMinutes(-_slotMinutes));
	}

	/// <summary>
	/// Scrolls the time grid so the given time appears at the top of the visible area, so a
	/// newly created appointment is not lost above the part that is currently displayed.
	/// </summary>
	public void ScrollToTime(DateTime time)
	{
		// With no visible scroll bar nothing can scroll yet; resetting the flag makes the next
		// UpdateScrollBar scroll to the work start, not to this time.
		if (!_vScroll.Visible)
		{
			_initialScrollDone = false;
			return;
		}
		// Time of day to pixels; e.g. 09:30 with 88-pixel hours gives 570 × 88 / 60 = 836, which
		// SetScroll then clamps.
		int offset = (int)(time.TimeOfDay.TotalMinutes * HourHeight / 60.0);
		SetScroll(offset);
		_initialScrollDone = true;
	}

	/// <summary>Opens the selected occurrence, or asks to create one for a selected range.</summary>
	public void ActivateSelection()
	{
		// Precedence: the selected occurrence is opened, else a new appointment is requested for
		// the empty range, else for a default range: the current day in the month view, or one
		// slot at the work start in time views.
		if (_selected is not null)
			OccurrenceActivated?.Invoke(this, new CalendarOccurrenceEventArgs(_selected));
		else if (_selStart is { } start && _selEnd is { } end)
			NewAppointmentRequested?.Invoke(this, new CalendarRangeEventArgs(start, end, _selAllDay));
		else if (_mode == CalendarViewMode.Month)
			NewAppointmentRequested?.Invoke(this, new CalendarRangeEventArgs(
				_date, _date.AddDays(1), true));
		else
			NewAppointmentRequested?.Invoke(this, new CalendarRangeEventArgs(
				_date.AddHours(_workStartHour), _date.AddHours(_workStartHour).AddMinutes(_slotMinutes), false));
	}

	/// <summary>
	/// Keyboard navigation for the time grid: arrow keys move the current slot (or selection)
	/// by one slot/day/week. Returns <c>true</c> when the key was handled.
	/// </summary>
	public bool HandleNavigationKey(Keys key)
	{
		// Left and Right step a day in every mode; Up and Down step a slot in time views and a
		// week in the month view; any other key returns false so the caller can handle it.
		int dayStep = 0, slotStep = 0;
		switch (key)
		{
			case Keys.Left:
				dayStep = -1;
				break;
			case Keys.Right:
				dayStep = 1;
				break;
			case Keys.Up:
				if (_mode == CalendarViewMode.Month)
					dayStep = -7;
				else
					slotStep = -1;
				break;
			case Keys.Down:
				if (_mode == CalendarViewMode.Month)
					dayStep = 7;
				else
					slotStep = 1;
				break;
			default:
				return false;
		}

		if (_mode == CalendarViewMode.Month)
		{
			// The focused day is the selected occurrence's day or the selection's day.
			DateTime current = _selected?.LocalStart.Date ?? _selStart?.Date ?? _date;
			// SetView moves to another month when the new day leaves the current one; the day is
			// then selected as an all-day range, which also drops any occurrence selection.
			DateTime next = current.AddDays(dayStep);
			SetView(_mode, next);
			SelectRange(next, next.AddDays(1), true);
			return true;
		}

		// The focused slot is the selected time range's start, else the current date + earliest hour.
		DateTime focus = _selected is not null && !IsBandItem(_selected)
			? Floor(_selected.LocalStart)
			: _selStart is { } selStart && !_selAllDay
				? selStart
				: _date.AddHours(_workStartHour);
		// The focus is a floored timed occurrence start (10:17 with 15-minute slots becomes
		// 10:15), else a timed range start, else the work start on the current date; all-day items
		// cannot give a slot.
		DateTime newDay = focus.Date.AddDays(dayStep);
		// In the work week a day step skips non-work days in the step's direction; the guard caps
		// the search at seven further days.
		if (_mode == CalendarViewMode.WorkWeek && dayStep != 0 && _workDays.Count > 0)
		{
			int guard = 0;
			while (!_workDays.Contains(newDay.DayOfWeek) && guard++ < 7)
				newDay = newDay.AddDays(Math.Sign(dayStep));
		}
		int newMinutes = (int)(focus - focus.Date).TotalMinutes + slotStep * _slotMinutes;
		// Clamped so the slot stays inside its day: with 30-minute slots, Up from 00:00 stays at
		// 00:00 and Down from 23:30 stays at 23:30.
		newMinutes = Math.Clamp(newMinutes, 0, 24 * 60 - _slotMinutes);
		DateTime newStart = newDay.AddMinutes(newMinutes);
		// SetView runs before SelectRange because it drops a range outside the rebuilt days; the
		// new range set afterwards then survives.
		SetView(_mode, newDay);
		SelectRange(newStart, newStart.AddMinutes(_slotMinutes), false);
		// Scrolls only as far as needed to show the slot, unlike ScrollToTime, which puts a time
		// at the top.
		EnsureTimeVisible(newStart, newStart.AddMinutes(_slotMinutes));
		return true;
	}

	private DateTime StartOfWeek(DateTime d)
	{
		// Days back to the configured first weekday; adding 7 keeps the value non-negative. With
		// Monday first, a Sunday gives (0 − 1 + 7) % 7 = 6.
		int diff = ((int)d.DayOfWeek - (int)_firstDayOfWeek + 7) % 7;
		return d.Date.AddDays(-diff);
	}

	private List<DateTime> ComputeDays()
	{
		switch (_mode)
		{
			case CalendarViewMode.Day:
				return [_date];

			case CalendarViewMode.Month:
				// Starts at the week holding the 1st and always has 42 cells, six weeks, which
				// covers any month length and start day.
				DateTime first = StartOfWeek(new DateTime(_date.Year, _date.Month, 1));
				return Enumerable.Range(0, 42).Select(i => first.AddDays(i)).ToList();

			case CalendarViewMode.WorkWeek:
				DateTime start = StartOfWeek(_date);
				List<DateTime> work = Enumerable.Range(0, 7)
					.Select(i => start.AddDays(i)).Where(d => _workDays.Contains(d.DayOfWeek)).ToList();
				// A week without work days is shown in full, so the day list is never empty.
				if (work.Count == 0)
					return Enumerable.Range(0, 7).Select(i => start.AddDays(i)).ToList();
				return work;

			default:
				DateTime weekStart = StartOfWeek(_date);
				return Enumerable.Range(0, 7).Select(i => weekStart.AddDays(i)).ToList();
		}
	}

	private static bool Same(CalendarOccurrence a, CalendarOccurrence b)
	{
		// An occurrence is identified by event id plus UTC start, so two occurrences of one series
		// are separate items.
		return a.Event.Id == b.Event.Id && a.StartUtc == b.StartUtc;
	}

	private bool IsSelected(CalendarOccurrence o)
	{
		// True for the primary and for every extra selected occurrence, so all of them are drawn
		// highlighted.
		return (_selected is not null && Same(_selected, o)) || _moreSelected.Any(s => Same(s, o));
	}

	/// <summary>Gets every occurrence that is currently part of the selection.</summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public IReadOnlyList<CalendarOccurrence> SelectedOccurrences =>
		_selected is not null ? [_selected, .. _moreSelected] : [];

	/// <summary>
	/// Adds the given occurrence to the selection, or removes it when it is already part of
	/// it — the first selected occurrence remains <see cref="SelectedOccurrence"/>.
	/// </summary>
	private void ToggleOccurrence(CalendarOccurrence o)
	{
		// Removing the primary promotes the first extra one, so a remaining selection always keeps
		// a primary.
		if (_selected is not null && Same(_selected, o))
		{
			_selected = _moreSelected.Count > 0 ? _moreSelected[0] : null;
			if (_moreSelected.Count > 0)
				_moreSelected.RemoveAt(0);
		}
		else if (_moreSelected.RemoveAll(s => Same(s, o)) == 0)
		{
			// Not selected yet: the new occurrence becomes the primary and the old primary moves
			// to the front of the extras.
			if (_selected is not null)
				_moreSelected.Insert(0, _selected);
			_selected = o;
		}
		// Occurrence and range selection are exclusive, so the range is dropped.
		_selStart = _selEnd = null;
		Invalidate();
		SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	private static bool IsBandItem(CalendarOccurrence o)
	{
		// All-day events and timed events of 24 hours or more go to the band; 09:00 to 09:00 the
		// next day is exactly 24 hours and becomes a bar.
		return o.Event.AllDay || (o.LocalEnd - o.LocalStart).TotalHours >= 24;
	}

	private static DateTime EffectiveEnd(CalendarOccurrence o)
	{
		DateTime start = o.LocalStart, end = o.LocalEnd;
		// A zero or negative length gets a minimal end so overlap tests still see the item: one
		// minute for timed items, the end of the start day for all-day ones.
		if (end > start)
			return end;
		return o.Event.AllDay ? start.Date.AddDays(1) : start.AddMinutes(1);
	}

	private DateTime Floor(DateTime t)
	{
		// Integer division snaps down to the slot grid; 10:47 with 20-minute slots is 647 minutes,
		// 647 / 20 × 20 = 640, giving 10:40.
		int minutes = (int)(t - t.Date).TotalMinutes;
		return t.Date.AddMinutes(minutes / _slotMinutes * _slotMinutes);
	}

	/// <summary>
	/// Lays out the all-day/multi-day band: each item spans the days it touches and gets a row
	/// (interval colouring, longest items first).
	/// </summary>
	private static List<BandItem> ComputeBand(IReadOnlyList<DateTime> days, IEnumerable<CalendarOccurrence> occurrences, bool bandOnly)
	{
		List<BandItem> items = [];
		foreach (CalendarOccurrence o in occurrences)
		{
			// With bandOnly set, timed items under 24 hours are skipped and left to the grid or
			// the month cells.
			if (bandOnly && !IsBandItem(o))
				continue;
			DateTime start = o.LocalStart, end = EffectiveEnd(o);

			int first = -1, last = -1;
			// A day counts when the item starts before the day ends and ends after it begins, so
			// an all-day item ending exactly at midnight does not reach into the next day.
			for (int i = 0; i < days.Count; i++)
			{
				DateTime day = days[i], next = day.AddDays(1);
				if (start < next && end > day)
				{
					if (first < 0)
						first = i;
					last = i;
				}
			}
			// Items touching none of the given days are dropped.
			if (first >= 0)
				items.Add(new BandItem { Occurrence = o, First = first, Last = last });
		}
		// First day, then longest span first, so long bars take low rows before short ones fill
		// gaps.
		items = [.. items.OrderBy(b => b.First).ThenByDescending(b => b.Last - b.First)
			.ThenBy(b => b.Occurrence.LocalStart)];

		// rowEnds[r] holds the last column used in row r; an item takes the first row ending
		// before its first column, else opens a row. Example: A spans 0–2, B spans 1–1, C spans
		// 3–4: A takes row 0, B opens row 1, C reuses row 0.
		List<int> rowEnds = [];
		foreach (BandItem b in items)
		{
			int row = rowEnds.FindIndex(lastUsed => lastUsed < b.First);
			if (row < 0)
			{
				rowEnds.Add(b.Last);
				row = rowEnds.Count - 1;
			}
			else
			{
				rowEnds[row] = b.Last;
			}
			b.Row = row;
		}
		return items;
	}

	// ----- Layout -----

	private void ComputeLayout()
	{
		// Called before painting, hit testing and scroll updates, because the rectangles depend on
		// the client size, the DPI and, in time views, the number of band rows.
		int w = ClientSize.Width, h = ClientSize.Height;
		// Guards against an empty day list, which the paint and hit-test code would otherwise
		// index.
		if (_days.Count == 0)
			_days = ComputeDays();

		if (_mode == CalendarViewMode.Month)
		{
			// The month view has no band and no scroll bar; the grid fills everything below the
			// weekday header, with a narrow gutter for week numbers.
			_gutter = Sc(28);
			_headerRect = new Rectangle(0, 0, w, Sc(26));
			_bandRect = Rectangle.Empty;
			_gridRect = new Rectangle(_gutter, _headerRect.Bottom, Math.Max(1, w - _gutter),
				Math.Max(1, h - _headerRect.Bottom));
			return;
		}

		_gutter = Sc(64);
		int vw = SystemInformation.VerticalScrollBarWidth;
		_headerRect = new Rectangle(0, 0, w, Sc(50));

		// The band is laid out here so its height reserves a row for the deepest item, with at
		// least one row even when it is empty.
		_bandItems = ComputeBand(_days, _occurrences, true);
		_bandRows = _bandItems.Count == 0 ? 0 : Math.Min(MaxBandRows, _bandItems.Max(b => b.Row) + 1);
		// Example at 96 DPI with three rows: 3 × 22 + 6 = 72 pixels.
		int bandHeight = Math.Max(1, _bandRows) * Sc(22) + Sc(6);
		_bandRect = new Rectangle(0, _headerRect.Bottom, w, bandHeight);

		// The grid starts two pixels below the band, where the separator line is drawn, and its
		// width leaves the scroll bar's width free on the right.
		_gridRect = new Rectangle(_gutter, _bandRect.Bottom + 2, Math.Max(1, w - _gutter - vw),
			Math.Max(0, h - _bandRect.Bottom - 2));
	}

	/// <summary>Left edge of column <paramref name="index"/> in the day/month header.</summary>
	private int ColX(int index)
	{
		// Multiplies before dividing so integer rounding spreads over the columns; a 700-pixel
		// grid with three days has edges at 0, 233, 466 and 700, and the last edge meets the right
		// side exactly.
		if (_mode == CalendarViewMode.Month)
			return _gridRect.X + (int)((long)index * _gridRect.Width / 7);
		return _gridRect.X + (int)((long)index * _gridRect.Width / Math.Max(1, _days.Count));
	}

	/// <summary>Top edge of week row <paramref name="row"/> in the month view.</summary>
	private int RowY(int row) => _gridRect.Y + (int)((long)row * _gridRect.Height / 6);

	/// <summary>Cell rectangle of month cell <paramref name="index"/> (0..41).</summary>
	private Rectangle MonthCell(int index)
	{
		// Both edges use the same proportional formula as ColX and RowY, so neighbouring cells
		// share edges without gaps or overlaps.
		int row = index / 7, col = index % 7;
		int x = _gridRect.X + (int)((long)col * _gridRect.Width / 7);
		int right = _gridRect.X + (int)((long)(col + 1) * _gridRect.Width / 7);
		return new Rectangle(x, RowY(row), right - x, RowY(row + 1) - RowY(row));
	}

	/// <summary>Column index under an x coordinate.</summary>
	private int DayIndexAtX(int x)
	{
		int n = _mode == CalendarViewMode.Month ? 7 : _days.Count;
		if (_gridRect.Width <= 0)
			return 0;
		// Clamped, so points in the gutter map to column 0 and points past the grid to the last
		// column.
		return Math.Clamp((int)((long)(x - _gridRect.X) * n / _gridRect.Width), 0, n - 1);
	}

	/// <summary>Month cell index under a point.</summary>
	private int MonthIndexAt(Point p)
	{
		int col = DayIndexAtX(p.X);
		// Six week rows in proportion to the grid height, clamped like the columns, giving a cell
		// index 0..41.
		int row = _gridRect.Height <= 0
			? 0
			: Math.Clamp((int)((p.Y - _gridRect.Y) * 6L / _gridRect.Height), 0, 5);
		return row * 7 + col;
	}

	/// <summary>The time of day under a grid point, snapped later by the callers.</summary>
	private DateTime TimeAt(Point p)
	{
		int col = DayIndexAtX(p.X);
		// Adds the scroll offset so the time is measured on the full 24-hour grid; 100 pixels
		// below the grid top at scroll 704 with 88-pixel hours gives 804 × 60 / 88 ≈ 548 minutes,
		// 09:08.
		double minutes = (p.Y - _gridRect.Y + ScrollOffset) * 60.0 / HourHeight;
		// Clamped to the last minute so the result never rolls into the next day.
		minutes = Math.Clamp(minutes, 0, 24 * 60 - 1);
		return _days[col].AddMinutes(minutes);
	}

	/// <summary>The y coordinate of a day's time.</summary>
	private int YOf(DateTime day, DateTime t)
	{
		// Inverse of TimeAt; t is measured from the given day, so the next midnight maps to the
		// day's bottom edge.
		return _gridRect.Y - ScrollOffset + (int)Math.Round((t - day).TotalMinutes * HourHeight / 60.0);
	}

	// ----- Scrolling -----

	private void UpdateScrollBar()
	{
		// Layout first, because the grid rectangle decides the bar's position and page size.
		ComputeLayout();

		if (_mode == CalendarViewMode.Month || _gridRect.Height <= 0)
		{
			if (_vScroll.Visible)
				_vScroll.Visible = false;
			return;
		}

		int vw = SystemInformation.VerticalScrollBarWidth;
		Rectangle vRect = new(ClientSize.Width - vw, _gridRect.Y, vw, _gridRect.Height);
		if (_vScroll.Bounds != vRect)
			_vScroll.Bounds = vRect;

		_vScroll.Minimum = 0;
		// Maximum is the last pixel and LargeChange the page, so the bar reaches TotalGridHeight −
		// grid height at most, the same limit SetScroll applies.
		_vScroll.Maximum = Math.Max(0, TotalGridHeight - 1);
		_vScroll.LargeChange = Math.Max(1, _gridRect.Height);
		_vScroll.SmallChange = SlotHeight;

		if (!_vScroll.Visible)
			_vScroll.Visible = true;

		// Clamp the scroll position to the new range.
		SetScroll(_vScroll.Value);

		// On a fresh time view the first layout with a grid height scrolls the work start hour to
		// the top.
		if (!_initialScrollDone && _gridRect.Height > 0)
		{
			SetScroll(_workStartHour * HourHeight);
			_initialScrollDone = true;
		}
	}

	private void SetScroll(int value)
	{
		// Keeps the 24:00 line at or below the grid bottom; a grid taller than 24 hours gets a
		// limit of 0.
		int maxScroll = Math.Max(0, TotalGridHeight - _gridRect.Height);
		value = Math.Clamp(value, 0, maxScroll);
		if (_vScroll.Value != value)
			_vScroll.Value = value;
	}

	/// <summary>Scrolls just enough that the time range is visible.</summary>
	private void EnsureTimeVisible(DateTime start, DateTime end)
	{
		if (!_vScroll.Visible)
			return;
		// Example: 18:00–18:30 with 88-pixel hours, a 600-pixel grid and scroll 704: bottom is
		// 1628, past 704 + 600, so the scroll becomes 1028 and the slot ends at the grid's bottom
		// edge.
		int top = (int)((start - start.Date).TotalMinutes * HourHeight / 60.0);
		int bottom = (int)((end - start.Date).TotalMinutes * HourHeight / 60.0);
		if (top < ScrollOffset)
		{
			SetScroll(top);
		}
		else if (bottom > ScrollOffset + _gridRect.Height)
		{
			SetScroll(bottom - _gridRect.Height);
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		// Grid height and scroll range follow the client size.
		UpdateScrollBar();
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		UpdateScrollBar();
		// A one-minute timer repaints so the current-time line moves on; it is created once and
		// disposed in Dispose.
		if (_nowTimer is null)
		{
			_nowTimer = new System.Windows.Forms.Timer { Interval = 60_000 };
			_nowTimer.Tick += (_, _) => Invalidate();
			_nowTimer.Start();
		}
	}

	protected override void OnDpiChangedAfterParent(EventArgs e)
	{
		base.OnDpiChangedAfterParent(e);
		// Every Sc value changes with DeviceDpi, so slot heights and the scroll range are
		// recomputed.
		UpdateScrollBar();
		Invalidate();
	}

	protected override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		if (_mode == CalendarViewMode.Month)
		{
			// In the month view the wheel pages months, a positive delta going back; in time views
			// each event scrolls three slots whatever the delta's size.
			Navigate(e.Delta > 0 ? -1 : 1);
			return;
		}
		if (_vScroll.Visible)
			SetScroll(ScrollOffset - Math.Sign(e.Delta) * SlotHeight * 3);
	}

	// ----- Painting -----

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics g = e.Graphics;
		// The hit lists are cleared before painting because the paint methods refill them; mouse
		// handlers see exactly what the last paint drew.
		ComputeLayout();
		_hits.Clear();
		_moreLinks.Clear();

		g.Clear(BackColor);
		if (_days.Count == 0)
			return;

		if (_mode == CalendarViewMode.Month)
			PaintMonth(g);
		else
			PaintTimeView(g);
	}

	/// <summary>Gets the display colour of an occurrence, from the control's resolver.</summary>
	private Color ColorOf(CalendarOccurrence o)
	{
		if (ColorResolver is not null)
		{
			try
			{
				// Exceptions from the resolver are swallowed, so a failing resolver cannot break
				// painting.
				return ColorResolver(o);
			}
			catch
			{
				// Falls through to the fallback palette.
			}
		}
		return FallbackColors[0];
	}

	private static Color Blend(Color color, Color with, double amountOfWith)
	{
		// Linear blend per channel, alpha dropped; (0,120,110) blended with white at 0.8 gives
		// (204,228,226).
		return Color.FromArgb(
			(int)(color.R + (with.R - color.R) * amountOfWith),
			(int)(color.G + (with.G - color.G) * amountOfWith),
			(int)(color.B + (with.B - color.B) * amountOfWith));
	}

	private static Color Darker(Color c, double amount = 0.30)
	{
		return Blend(c, Color.Black, amount);
	}

	/// <summary>
	/// Fills an occurrence's area for <see cref="ShowAs.Tentative"/>: a light panel with a
	/// diagonal hatch of thin strokes in a softened shade of the occurrence's colour.
	/// </summary>
	private void FillTentative(Graphics g, GraphicsPath path, Color color, bool selected, bool small = false)
	{
		// The panel is filled first, then the hatch is clipped to the path; restoring the saved
		// state puts the caller's clip back.
		using (SolidBrush panel = new(selected ? Blend(color, Theme.Surface, 0.85) : Theme.Surface))
			g.FillPath(panel, path);

		RectangleF bounds = path.GetBounds();
		GraphicsState state = g.Save();
		g.SetClip(path, CombineMode.Intersect);
		bool dark = color.GetBrightness() > 0.6f;
		// Colours with brightness above 0.6 keep more of their own shade in the hatch (20 %
		// towards Theme.Surface instead of 40 %), and a selected item keeps the most (10 %).
		double amount = selected ? 0.10 : dark ? 0.20 : 0.40;
		using Pen hatch = new(Blend(color, Theme.Surface, amount),
			small ? Math.Max(1f, Sc(2) / 2f) : Math.Max(2f, Sc(3)));
		float step = small ? Math.Max(3, Sc(3)) : Math.Max(6, Sc(8));
		float slant = bounds.Height;
		// Lines start one slant width left of the bounds so the diagonal strokes also cover the
		// lower-left corner; each stroke rises the full height over about the same width.
		for (float x = bounds.Left - slant; x < bounds.Right + step; x += step)
			g.DrawLine(hatch, x, bounds.Bottom + 1, x + slant + 2, bounds.Top - 1);
		g.Restore(state);
	}

	private static Color Contrast(Color c, double amount = 0.30)
	{
		// Moves towards white in dark themes and towards black otherwise.
		return Blend(c, Theme.IsDark ? Color.White : Color.Black, amount);
	}

	private void PaintTimeView(Graphics g)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		DateTime today = DateTime.Today;
		int n = _days.Count;

		using Pen border = new(Theme.Border);

		// Column headers.
		using (SolidBrush headerBack = new(Theme.Surface))
			g.FillRectangle(headerBack, _headerRect);

		// The week number follows ISO 8601 for the first visible day, whatever first weekday is
		// configured.
		int weekNumber = ISOWeek.GetWeekOfYear(_days[0]);
		TextRenderer.DrawText(g, $"KW {weekNumber}", _fontSmall, new Rectangle(0, _headerRect.Bottom - Sc(22), _gutter - Sc(6), Sc(18)),
			Theme.TextMuted, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);

		for (int i = 0; i < n; i++)
		{
			DateTime day = _days[i];
			// Width from neighbouring ColX values, so the last column ends exactly at the grid's
			// right edge.
			Rectangle col = new(ColX(i), _headerRect.Y, ColX(i + 1) - ColX(i), _headerRect.Height);
			bool isToday = day == today;

			if (isToday)
			{
				using SolidBrush back = new(Theme.Today);
				g.FillRectangle(back, col);
				using SolidBrush marker = new(Theme.Highlight);
				g.FillRectangle(marker, col.X, col.Bottom - Sc(3), col.Width, Sc(3));
			}

			// Full day names only when the column is at least 96 scaled units wide.
			string dayName = col.Width < Sc(96)
				? culture.DateTimeFormat.GetAbbreviatedDayName(day.DayOfWeek)
				: culture.DateTimeFormat.GetDayName(day.DayOfWeek);
			TextRenderer.DrawText(g, dayName, _fontDayName,
				new Rectangle(col.X + Sc(8), col.Y + Sc(4), col.Width - Sc(10), Sc(16)),
				isToday ? Theme.AccentDark : Theme.TextMuted,
				TextFormatFlags.Top | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);

			// A single-day view shows day and month; multi-day views only the day number.
			string number = n == 1
				? day.ToString("d. MMMM", culture)
				: day.Day.ToString(culture);
			TextRenderer.DrawText(g, number, isToday ? _fontDayNumberBold : _fontDayNumber,
				new Rectangle(col.X + Sc(6), col.Y + Sc(19), col.Width - Sc(8), Sc(28)),
				isToday ? Theme.Accent : Theme.Text,
				TextFormatFlags.Top | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);

			g.DrawLine(border, col.X, col.Y + Sc(6), col.X, col.Bottom);
		}

		// All-day band.
		using (SolidBrush bandBack = new(Theme.Pane))
			g.FillRectangle(bandBack, _bandRect);
		TextRenderer.DrawText(g, L.T("Ganztägig"), _fontSmall,
			new Rectangle(0, _bandRect.Y + Sc(3), _gutter - Sc(6), Sc(18)),
			Theme.TextMuted, TextFormatFlags.Right);

		for (int i = 0; i < n; i++)
		{
			Rectangle col = new(ColX(i), _bandRect.Y, ColX(i + 1) - ColX(i), _bandRect.Height);
			if (_days[i] == today)
			{
				using SolidBrush tint = new(TodayTint);
				g.FillRectangle(tint, col);
			}
			// The range test uses the start's date and the exclusive end, so an all-day range from
			// Monday to Wednesday 00:00 tints Monday and Tuesday.
			if (_selAllDay && _selStart is { } ss && _selEnd is { } se
				&& _days[i] >= ss.Date && _days[i] < se)
			{
				using SolidBrush sel = new(Theme.Selection);
				g.FillRectangle(sel, col);
			}
			g.DrawLine(border, col.X, col.Y, col.X, col.Bottom);
		}

		int bandRowHeight = Sc(22);
		foreach (BandItem b in _bandItems)
		{
			// Items laid out past MaxBandRows have no room and are skipped, which also leaves them
			// out of the hit list.
			if (b.Row >= MaxBandRows)
				continue;
			int x = ColX(b.First) + Sc(2);
			// The left edge of the column after the last day, so the bar spans all its days.
			int x2 = ColX(b.Last + 1) - Sc(3);
			Rectangle bar = new(x, _bandRect.Y + Sc(3) + b.Row * bandRowHeight, Math.Max(Sc(8), x2 - x), bandRowHeight - Sc(3));
			DrawBar(g, bar, b.Occurrence, filled: true);

			// Band bars are never resizable; they can only be moved by whole days.
			_hits.Add(new HitItem(bar, b.Occurrence, HitArea.Band, false));
		}

		// While a band item is dragged, the dashed preview covers the day columns of the new
		// range.
		if (_previewActive && _pressHit?.Area == HitArea.Band)
			DrawBandPreview(g, _days, _bandRect.Y + Sc(3), bandRowHeight - Sc(3), ColX);

		using (Pen headerLine = new(Theme.Border, Sc(2)))
			g.DrawLine(headerLine, 0, _bandRect.Bottom + 1, ClientSize.Width, _bandRect.Bottom + 1);

		// Time grid.
		Rectangle gridClip = new(0, _gridRect.Y, _gridRect.Right, _gridRect.Height);
		// Everything below is clipped to the grid rows, gutter included, so blocks scrolled out of
		// view do not paint over the header or the band.
		GraphicsState state = g.Save();
		g.SetClip(gridClip);

		// Slots per hour times slot height; at 96 DPI with 15-minute slots that is 4 × 22 = 88
		// pixels per hour, 2112 for the day.
		int hourHeight = HourHeight;
		// Where 00:00 is drawn; above the grid top when scrolled.
		int gridTop = _gridRect.Y - ScrollOffset;

		using Pen slotPen = new(SlotLine);
		using SolidBrush outOfWorkBack = new(Theme.Pane);
		using SolidBrush outOfWorkToday = new(TodayTint);

		// Out-of-work shading and work-time fill.
		for (int i = 0; i < n; i++)
		{
			DateTime day = _days[i];
			int x = ColX(i), x2 = ColX(i + 1);
			bool workDay = _workDays.Contains(day.DayOfWeek);
			int dayTop = gridTop + _workStartHour * hourHeight;
			int dayBottom = gridTop + _workEndHour * hourHeight;

			// Work days are shaded outside the work hours and today's work hours get the tint;
			// non-work days are shaded for the whole day.
			if (workDay)
			{
				g.FillRectangle(outOfWorkBack, x, gridTop, x2 - x, dayTop - gridTop);
				g.FillRectangle(outOfWorkBack, x, dayBottom, x2 - x, gridTop + 24 * hourHeight - dayBottom);
				if (day == today)
					g.FillRectangle(outOfWorkToday, x, dayTop, x2 - x, dayBottom - dayTop);
			}
			else
			{
				g.FillRectangle(outOfWorkBack, x, gridTop, x2 - x, 24 * hourHeight);
			}
		}

		// Selected time range.
		if (!_selAllDay && _selStart is { } sFrom && _selEnd is { } sTo)
		{
			using SolidBrush sel = new(Theme.Selection);
			for (int i = 0; i < n; i++)
			{
				DateTime day = _days[i];
				// A timed range may cross midnight, so each day draws only its part: the later of
				// range start and day start to the earlier of range end and next midnight.
				DateTime from = sFrom > day ? sFrom : day, to = sTo < day.AddDays(1) ? sTo : day.AddDays(1);
				if (to <= from)
					continue;
				g.FillRectangle(sel, ColX(i) + 1, YOf(day, from), ColX(i + 1) - ColX(i) - 1,
					YOf(day, to) - YOf(day, from));
			}
		}

		// Slot lines.
		int slotsPerHour = 60 / _slotMinutes;
		// Hour lines use the border pen, lines within the hour the lighter slot pen; 15-minute
		// slots draw three of them per hour.
		for (int hour = 0; hour < 24; hour++)
		{
			int y = gridTop + hour * hourHeight;
			g.DrawLine(border, _gutter, y, _gridRect.Right, y);
			for (int s = 1; s < slotsPerHour; s++)
			{
				int sy = y + s * SlotHeight;
				g.DrawLine(slotPen, _gutter, sy, _gridRect.Right, sy);
			}
		}

		// Day separators.
		for (int i = 0; i <= n; i++)
			g.DrawLine(border, ColX(i), gridTop, ColX(i), gridTop + 24 * hourHeight);

		// Hour gutter.
		using (SolidBrush gutterBack = new(Theme.Surface))
			g.FillRectangle(gutterBack, 0, _gridRect.Y, _gutter, _gridRect.Height);
		for (int hour = 0; hour < 24; hour++)
		{
			int y = gridTop + hour * hourHeight;
			// Hours inside the work range are labelled in the normal text colour, the rest muted.
			bool inWork = hour >= _workStartHour && hour < _workEndHour;
			TextRenderer.DrawText(g, $"{hour:00}", _fontItemBold,
				new Rectangle(0, y + Sc(1), _gutter - Sc(26), Sc(18)),
				inWork ? Theme.Text : Theme.TextMuted,
				TextFormatFlags.Right | TextFormatFlags.Top | TextFormatFlags.NoPadding | TextFormatFlags.PreserveGraphicsClipping);
			TextRenderer.DrawText(g, "00", _fontSmall,
				new Rectangle(_gutter - Sc(25), y + Sc(1), Sc(20), Sc(14)), Theme.TextMuted,
				TextFormatFlags.Top | TextFormatFlags.NoPadding | TextFormatFlags.PreserveGraphicsClipping);
			g.DrawLine(border, _gutter - Sc(6), y, _gutter, y);
		}

		// Occurrence blocks, laid out per day with side-by-side clusters.
		for (int dayIndex = 0; dayIndex < n; dayIndex++)
		{
			DateTime dayStart = _days[dayIndex];
			List<Segment> segments = LayoutDay(dayStart);

			int colLeft = ColX(dayIndex);
			// Ten scaled units at the right of each column stay uncovered by blocks.
			int colWidth = ColX(dayIndex + 1) - colLeft - Sc(10);

			foreach (Segment seg in segments)
			{
				// Blocks of one cluster share the column width equally; 200 pixels over three
				// columns gives 66 each, so column 1 starts 68 pixels from the column's left edge.
				int width = colWidth / seg.Columns;
				int x = colLeft + Sc(2) + seg.Column * width;
				int top = YOf(dayStart, seg.Start);
				int bottom = YOf(dayStart, seg.End);
				// A minimum height of 18 scaled units keeps short items readable and clickable.
				if (bottom - top < Sc(18))
					bottom = top + Sc(18);
				Rectangle rect = new(x, top + 1, Math.Max(Sc(6), width - Sc(2)), bottom - top - 2);

				// Tells DrawBlock whether this block starts at the occurrence's real start, so the
				// time line only appears on the first day of an item crossing midnight.
				DrawBlock(g, rect, seg.Occurrence, seg.Start == seg.Occurrence.LocalStart);

				// Only blocks with a visible part are hit-testable; HitTest also ignores grid hits
				// outside the grid, so a block scrolled under the band cannot be clicked there.
				Rectangle visible = Rectangle.Intersect(rect, _gridRect);
				if (!visible.IsEmpty)
					_hits.Add(new HitItem(rect, seg.Occurrence, HitArea.Grid,
						CanResize: seg.End >= EffectiveEnd(seg.Occurrence)));
			}
		}

		// Current-time line.
		DateTime now = DateTime.Now;
		// The line is only drawn when today is among the visible days.
		int todayIndex = _days.IndexOf(now.Date);
		if (todayIndex >= 0)
		{
			// Measured from today's midnight; the one-minute timer keeps it current.
			int y = YOf(now.Date, now);
			using Pen nowPen = new(NowColor, Math.Max(2, Sc(2)));
			g.DrawLine(nowPen, ColX(todayIndex), y, ColX(todayIndex + 1), y);
			using Pen nowLine = new(Color.FromArgb(120, NowColor), 1);
			g.DrawLine(nowLine, _gutter, y, _gridRect.Right, y);
			using SolidBrush nowBrush = new(NowColor);
			int d = Sc(4);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillEllipse(nowBrush, ColX(todayIndex) - d, y - d, d * 2, d * 2);
			g.SmoothingMode = SmoothingMode.None;
		}

		// Grid preview: the dragged range is drawn per day, cut at midnights like the selection,
		// at least 18 units high, each piece labelled with the new start and end times.
		if (_previewActive && _pressHit?.Area == HitArea.Grid)
		{
			using SolidBrush fill = new(Color.FromArgb(90, ColorOf(_pressHit.Occurrence)));
			using Pen pen = new(Darker(ColorOf(_pressHit.Occurrence)), Math.Max(1, Sc(2))) { DashStyle = DashStyle.Dash };
			for (int i = 0; i < n; i++)
			{
				DateTime day = _days[i];
				DateTime from = _previewStart > day ? _previewStart : day,
					to = _previewEnd < day.AddDays(1) ? _previewEnd : day.AddDays(1);
				if (to <= from)
					continue;
				int top = YOf(day, from), bottom = Math.Max(YOf(day, to), top + Sc(18));
				Rectangle preview = new(ColX(i) + Sc(2), top + 1, ColX(i + 1) - ColX(i) - Sc(12), bottom - top - 2);
				g.FillRectangle(fill, preview);
				g.DrawRectangle(pen, preview);
				string time = _previewStart.ToString("HH:mm", culture) + " – " + _previewEnd.ToString("HH:mm", culture);
				TextRenderer.DrawText(g, time, _fontItemBold,
					new Rectangle(preview.X + Sc(4), preview.Y + Sc(2), preview.Width - Sc(6), Sc(16)), Theme.Text,
					TextFormatFlags.Top | TextFormatFlags.EndEllipsis | TextFormatFlags.PreserveGraphicsClipping);
			}
		}

		g.Restore(state);
	}

	/// <summary>Lays the timed occurrences of one day out, side by side for overlaps.</summary>
	private List<Segment> LayoutDay(DateTime dayStart)
	{
		DateTime dayEnd = dayStart.AddDays(1);
		List<Segment> segments = [];
		foreach (CalendarOccurrence o in _occurrences)
		{
			// Band items belong to the all-day band and are left out of the grid.
			if (IsBandItem(o))
				continue;
			DateTime start = o.LocalStart, end = EffectiveEnd(o);
			if (start >= dayEnd || end <= dayStart)
				continue;

			// Clipped to the day; 22:00 to 02:00 the next day gives 22:00–24:00 here and
			// 00:00–02:00 in the next column.
			DateTime visibleStart = start > dayStart ? start : dayStart;
			DateTime visibleEnd = end < dayEnd ? end : dayEnd;
			// Segments shorter than the larger of 15 minutes and half a slot are lengthened so
			// tiny items still take visible, overlap-aware space; with 60-minute slots that is 30
			// minutes.
			DateTime minEnd = visibleStart.AddMinutes(Math.Max(15, _slotMinutes / 2));
			segments.Add(new Segment
			{
				Occurrence = o, Start = visibleStart,
				End = visibleEnd < minEnd ? minEnd : visibleEnd
			});
		}
		// Start first, then longer first, so the greedy fill puts long items in the leftmost
		// columns.
		segments = [.. segments.OrderBy(s => s.Start).ThenByDescending(s => s.End)];

		// Cluster overlaps, then position columns greedily inside each cluster.
		List<Segment> cluster = [];
		List<DateTime> columnsEnd = [];
		// Every segment of a finished cluster gets the same column count, the number of columns
		// that cluster needed, so widths line up inside it.
		void Finish()
		{
			foreach (Segment s in cluster)
				s.Columns = Math.Max(1, columnsEnd.Count);
			cluster.Clear();
			columnsEnd.Clear();
		}

		// Latest end within the current cluster; a segment starting at or after it overlaps
		// nothing there and opens a new cluster.
		DateTime clusterEnd = DateTime.MinValue;
		foreach (Segment s in segments)
		{
			if (cluster.Count > 0 && s.Start >= clusterEnd)
				Finish();

			// Reuses the first column free by this start. Example: A 9–11, B 9–10, C 10–12: A
			// takes column 0, B column 1, C reuses column 1, and the cluster has two columns.
			int col = columnsEnd.FindIndex(end => end <= s.Start);
			if (col < 0)
			{
				columnsEnd.Add(s.End);
				col = columnsEnd.Count - 1;
			}
			else
			{
				columnsEnd[col] = s.End;
			}
			s.Column = col;
			cluster.Add(s);
			// A single-member cluster sets clusterEnd unconditionally, because the value left from
			// the previous cluster may be later than this segment's end.
			if (cluster.Count == 1 || s.End > clusterEnd)
				clusterEnd = s.End;
		}
		// Closes the last cluster, which the loop does not finish itself.
		Finish();
		return segments;
	}

	/// <summary>
	/// Draws the icons that apply to an occurrence — recurring, private, reminder, meeting —
	/// at the top-right of a block, and narrows the text area so the icons do not sit on top
	/// of the subject.
	/// </summary>
	private void DrawIcons(Graphics g, ref Rectangle textRect, CalendarOccurrence o, Color color)
	{
		List<AppIcon> icons = [];
		if (o.IsRecurring)
			icons.Add(AppIcon.Recurrence);
		if (o.Event.IsPrivate)
			icons.Add(AppIcon.Private);
		if (o.Event.ReminderMinutes is not null)
			icons.Add(AppIcon.Bell);
		if (o.Event.IsMeeting)
			icons.Add(AppIcon.People);
		int size = Sc(12);
		// Icons are skipped altogether when fewer than 90 units of text width would remain beside
		// them.
		if (icons.Count == 0 || textRect.Width < (size + Sc(2)) * icons.Count + Sc(90))
			return;

		// Placed right to left in list order, so the recurrence icon sits rightmost.
		int right = textRect.Right - size;
		foreach (AppIcon icon in icons)
		{
			AppIcons.Draw(g, icon, new RectangleF(right, textRect.Y + Sc(2), size, size), color);
			right -= size + Sc(2);
		}
		// The text area ends just left of the leftmost icon.
		textRect.Width = Math.Max(0, right + size - textRect.X - Sc(2));
	}

	/// <summary>Draws one timed occurrence block (main colour left strip, label inside).</summary>
	private void DrawBlock(Graphics g, Rectangle rect, CalendarOccurrence o, bool isFirstSegment)
	{
		CalendarEvent ev = o.Event;
		Color color = ColorOf(o);
		bool selected = IsSelected(o);
		bool declined = ev.MyResponse == AttendeeResponse.Declined;

		// Body colour: stronger while selected, paler for declined invitations.
		Color body = selected ? Blend(color, Theme.Surface, 0.55)
			: Blend(color, Theme.Surface, declined ? 0.9 : 0.8);

		// Free time gets no tint — just free.
		if (ev.ShowAs == ShowAs.Free && !selected)
			body = Theme.Surface;

		g.SmoothingMode = SmoothingMode.AntiAlias;
		using var path = Theme.RoundedRect(rect, Sc(3));
		// Tentative items get the hatched fill and no accent strip; every other status gets a
		// solid body.
		if (ev.ShowAs == ShowAs.Tentative)
			FillTentative(g, path, color, selected);
		else
			using (SolidBrush bg = new(body))
				g.FillPath(bg, path);

		GraphicsState state = g.Save();
		// The strip is clipped to the rounded path so its corners follow the rounding.
		g.SetClip(path, CombineMode.Intersect);
		if (ev.ShowAs != ShowAs.Tentative)
		{
			// Out-of-office items get a fixed strip colour instead of the occurrence colour.
			Color accent = ev.ShowAs == ShowAs.OutOfOffice ? Color.FromArgb(142, 92, 200) : color;
			using SolidBrush strip = new(accent);
			g.FillRectangle(strip, rect.X, rect.Y, Sc(4), rect.Height);
		}
		g.Restore(state);

		// Outline: a contrasting shade while selected, the colour (tentative) or a lighter hairline.
		using Pen outline = new(selected ? Contrast(color) :
			ev.ShowAs == ShowAs.Tentative ? color : Blend(color, Theme.Surface, 0.4),
			selected ? Math.Max(2, Sc(2)) : 1);
		g.DrawPath(outline, path);
		g.SmoothingMode = SmoothingMode.None;

		// Text.
		Rectangle textRect = new(rect.X + Sc(7), rect.Y + Sc(1), rect.Width - Sc(9), rect.Height - Sc(2));
		// The text area starts past the strip; DrawIcons narrows it when icons fit.
		DrawIcons(g, ref textRect, o, Contrast(color, 0.35));
		Color textColor = declined ? Theme.TextMuted : Theme.Text;
		// A blank subject is replaced by a placeholder, and a cancelled event gets a prefix.
		string subject = string.IsNullOrWhiteSpace(ev.Subject) ? L.T("(ohne Betreff)") : ev.Subject;
		if (ev.IsCancelled)
			subject = L.T("Abgesagt: ") + subject;

		int line = Sc(15);
		// Blocks shorter than two lines plus a margin show subject and location on one line.
		if (rect.Height < line * 2 + Sc(4))
		{
			// Short block: subject and location on one line.
			string oneLine = subject + (ev.Location.Length > 0 ? " · " + ev.Location : string.Empty);
			TextRenderer.DrawText(g, oneLine, _fontItemBold, textRect, textColor,
				TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);
			return;
		}

		// The subject gets as many whole lines as fit while one line stays free below, at least
		// one; an 80-pixel text area with 15-pixel lines allows (80 − 15) / 15 = 4 lines.
		Rectangle subjectRect = new(textRect.X, textRect.Y, textRect.Width,
			Math.Min(textRect.Height, line * Math.Max(1, (textRect.Height - line) / line)));
		Size subjectSize = TextRenderer.MeasureText(g, subject, _fontItemBold,
			new Size(Math.Max(1, subjectRect.Width), int.MaxValue),
			TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);
		// It then shrinks to the measured wrapped height, so location and time follow right below
		// the subject.
		subjectRect.Height = Math.Min(subjectRect.Height, Math.Max(line, subjectSize.Height));
		TextRenderer.DrawText(g, subject, _fontItemBold, subjectRect, textColor,
			TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);

		int lineY = subjectRect.Bottom;
		int remaining = textRect.Bottom - lineY;
		// Location and time are each drawn only when a whole line remains, the time only on the
		// first segment.
		if (ev.Location.Length > 0 && remaining >= line)
		{
			TextRenderer.DrawText(g, ev.Location, _fontItem, new Rectangle(textRect.X, lineY, textRect.Width, line),
				Theme.TextMuted, TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);
			lineY += line;
			remaining -= line;
		}
		if (remaining >= line && isFirstSegment)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			string time = o.LocalStart.ToString("HH:mm", culture) + " – " + o.LocalEnd.ToString("HH:mm", culture);
			TextRenderer.DrawText(g, time, _fontSmall, new Rectangle(textRect.X, lineY, textRect.Width, line),
				Theme.TextMuted, TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.PreserveGraphicsClipping);
		}
	}

	/// <summary>Draws a band/month bar: a filled all-day bar or a timed mini bar.</summary>
	private void DrawBar(Graphics g, Rectangle rect, CalendarOccurrence o, bool filled)
	{
		CalendarEvent ev = o.Event;
		Color color = ColorOf(o);
		bool selected = IsSelected(o);
		CultureInfo culture = CultureInfo.CurrentCulture;

		g.SmoothingMode = SmoothingMode.AntiAlias;
		using var path = Theme.RoundedRect(rect, Sc(3));
		// Filled bars (band items) get a soft fill and outline; unfilled ones, timed items in
		// month cells, get a background only while selected.
		if (filled)
		{
			// Soft fill like the block strips, with the thin outline for status and selection.
			if (ev.ShowAs == ShowAs.Tentative)
				FillTentative(g, path, color, selected);
			else
				using (SolidBrush bg = new(selected ? Blend(color, Theme.Surface, 0.5) : Blend(color, Theme.Surface, 0.75)))
					g.FillPath(bg, path);
			using Pen pen = new(selected ? Contrast(color) :
				ev.ShowAs == ShowAs.Tentative ? color : Blend(color, Theme.Surface, 0.35),
				selected ? Math.Max(2, Sc(2)) : 1);
			g.DrawPath(pen, path);
		}
		else if (selected)
		{
			using SolidBrush bg = new(Theme.Selection);
			g.FillPath(bg, path);
			using Pen outline = new(Theme.Accent);
			g.DrawPath(outline, path);
		}

		Rectangle textRect = new(rect.X + Sc(6), rect.Y, rect.Width - Sc(8), rect.Height);
		if (!filled)
		{
			// A timed occurrence in the month view: small round colour marker.
			Rectangle markerRect = new(rect.X + Sc(3), rect.Y + (rect.Height - Sc(8)) / 2, Sc(8), Sc(8));
			// A tentative timed item gets a small hatched dot with an outline, others a solid dot.
			if (ev.ShowAs == ShowAs.Tentative)
			{
				using (GraphicsPath marker = new())
				{
					marker.AddEllipse(markerRect);
					FillTentative(g, marker, color, selected, small: true);
				}
				using Pen tentative = new(color);
				g.DrawEllipse(tentative, markerRect);
			}
			else
			{
				using SolidBrush marker = new(color);
				g.FillEllipse(marker, markerRect);
			}
			// Text moves past the dot.
			textRect.X += Sc(8);
			textRect.Width -= Sc(8);
		}
		g.SmoothingMode = SmoothingMode.None;

		DrawIcons(g, ref textRect, o, Contrast(color, 0.35));
		string subject = string.IsNullOrWhiteSpace(ev.Subject) ? L.T("(ohne Betreff)") : ev.Subject;
		string text = filled ? subject : o.LocalStart.ToString("HH:mm", culture) + " " + subject;
		// Filled bars of timed events, such as a 24-hour item in the band, also show the start
		// time before the subject.
		if (filled && !ev.AllDay)
			text = o.LocalStart.ToString("HH:mm", culture) + " " + subject;
		// The location is appended only on bars wider than 160 scaled units.
		if (ev.Location.Length > 0 && rect.Width > Sc(160))
			text += " · " + ev.Location;

		TextRenderer.DrawText(g, text, filled ? _fontItemBold : _fontItem, textRect,
			ev.MyResponse == AttendeeResponse.Declined ? Theme.TextMuted : Theme.Text,
			TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis |
			TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping);
	}

	/// <summary>Draws the highlighted band range while the band item is being resized.</summary>
	private void DrawBandPreview(Graphics g, IReadOnlyList<DateTime> days, int y, int height, Func<int, int> colX)
	{
		// Finds the first and last visible column the preview overlaps; a range fully outside the
		// view draws nothing.
		int first = -1, last = -1;
		for (int i = 0; i < days.Count; i++)
		{
			if (_previewStart < days[i].AddDays(1) && _previewEnd > days[i])
			{
				if (first < 0)
					first = i;
				last = i;
			}
		}
		if (first < 0 || _pressHit is null)
			return;
		Rectangle preview = new(colX(first) + Sc(2), y, colX(last + 1) - colX(first) - Sc(5), height);
		using SolidBrush fill = new(Color.FromArgb(90, ColorOf(_pressHit.Occurrence)));
		using Pen pen = new(Darker(ColorOf(_pressHit.Occurrence)), Math.Max(1, Sc(2))) { DashStyle = DashStyle.Dash };
		g.FillRectangle(fill, preview);
		g.DrawRectangle(pen, preview);
	}

	private void PaintMonth(Graphics g)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		DateTime today = DateTime.Today;

		using Pen border = new(Theme.Border);

		using (SolidBrush headerBack = new(Theme.Surface))
			g.FillRectangle(headerBack, _headerRect);
		// Weekday names come from the first row, which starts on the configured first weekday.
		for (int i = 0; i < 7; i++)
		{
			int x = ColX(i), x2 = ColX(i + 1);
			DayOfWeek dow = _days[i].DayOfWeek;
			string name = x2 - x < Sc(100)
				? culture.DateTimeFormat.GetAbbreviatedDayName(dow)
				: culture.DateTimeFormat.GetDayName(dow);
			TextRenderer.DrawText(g, name, _fontDayName, new Rectangle(x + Sc(6), 0, x2 - x - Sc(8), _headerRect.Height),
				Theme.TextMuted, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}
		g.DrawLine(border, 0, _headerRect.Bottom - 1, ClientSize.Width, _headerRect.Bottom - 1);

		// rowHeight is one bar lane, rowTop the room kept for the day number at the top of a cell.
		int rowHeight = Sc(19);
		int rowTop = Sc(21);

		using SolidBrush belongsOut = new(Theme.Pane);
		using SolidBrush todayBrush = new(Theme.Today);
		using SolidBrush selectedBrush = new(Theme.Selection);

		for (int row = 0; row < 6; row++)
		{
			// The seven days of this week row.
			List<DateTime> rowDays = _days.Skip(row * 7).Take(7).ToList();
			int y = RowY(row), yEnd = RowY(row + 1);
			// ISO week number of the row's first day, drawn in the gutter.
			int week = ISOWeek.GetWeekOfYear(rowDays[0]);
			TextRenderer.DrawText(g, week.ToString(culture),
				_fontSmall, new Rectangle(0, y + Sc(3), _gutter - Sc(4), Sc(16)),
				Theme.TextMuted, TextFormatFlags.Right);

			// Cell backgrounds.
			for (int c = 0; c < 7; c++)
			{
				int index = row * 7 + c;
				DateTime day = _days[index];
				Rectangle cell = MonthCell(index);
				// Background precedence: selected all-day range, then today, then days outside the
				// displayed month.
				if (_selAllDay && _selStart is { } ms && _selEnd is { } me
					&& day >= ms.Date && day < me)
				{
					g.FillRectangle(selectedBrush, cell);
				}
				else if (day == today)
				{
					g.FillRectangle(todayBrush, cell);
				}
				else if (day.Month != _date.Month)
				{
					g.FillRectangle(belongsOut, cell);
				}
				g.DrawRectangle(border, cell.X, cell.Y, cell.Width, cell.Height);
				// The 1st of each month shows day and abbreviated month, marking the month change
				// inside the grid.
				string num = day.Day == 1 ? day.ToString("d. MMM", culture) : day.Day.ToString(culture);
				bool isToday = day == today;
				if (isToday)
				{
					using SolidBrush marker = new(Theme.Highlight);
					g.FillRectangle(marker, cell.X + 1, cell.Y + 1, cell.Width - 1, Sc(3));
				}
				TextRenderer.DrawText(g, num, isToday || day.Day == 1 ? _fontMonthDayBold : _fontMonthDay,
					new Rectangle(cell.X + Sc(5), cell.Y + Sc(3), cell.Width - Sc(8), Sc(17)),
					isToday ? Theme.Accent : day.Month != _date.Month ? Theme.TextMuted : Theme.Text,
					TextFormatFlags.Top | TextFormatFlags.EndEllipsis);
			}

			// Which occurrences touch this row, and how to arrange them.
			int rowTopY = y, rowBottom = yEnd;
			int barAreaHeight = rowBottom - rowTopY - rowTop - Sc(2);
			// Lanes below the day number; a 110-pixel row at 96 DPI gives (110 − 21 − 2) / 19 = 4
			// lanes.
			int maxLines = Math.Max(0, barAreaHeight / rowHeight);
			// Packed per week row, so a span crossing weeks is laid out separately in each row it
			// touches.
			List<BandItem> bandItems = ComputeBand(rowDays, _occurrences, true);
			List<CalendarOccurrence>[] timedPerCell = new List<CalendarOccurrence>[7];
			int[] bandLanesPerCell = new int[7];
			for (int c = 0; c < 7; c++)
			{
				DateTime dayStart = rowDays[c], dayEnd = dayStart.AddDays(1);
				// Timed items touching the day, including ones running in from the previous
				// evening, in start order.
				timedPerCell[c] = [.. _occurrences
					.Where(o => !IsBandItem(o) && o.LocalStart < dayEnd && EffectiveEnd(o) > dayStart)
					.OrderBy(o => o.LocalStart)];
				// All-day bands always claim their own lane rows.
				bandLanesPerCell[c] = bandItems.Where(b => b.First <= c && b.Last >= c)
					.Select(b => b.Row + 1).DefaultIfEmpty(0).Max();
			}

			// If any cell of the row overflows, every cell of that row gives up one lane for the
			// "+n" label, which keeps band bars aligned across the row.
			bool anyOverflow = Enumerable.Range(0, 7)
				.Any(c => bandLanesPerCell[c] + timedPerCell[c].Count > maxLines);
			int bandLines = anyOverflow ? Math.Max(0, maxLines - 1) : maxLines;
			int[] hidden = new int[7];

			// All-day bands spanning the row.
			foreach (BandItem b in bandItems)
			{
				// A band item in a lane past the limit counts as hidden in every day it spans.
				if (b.Row >= bandLines)
				{
					for (int c = b.First; c <= b.Last; c++)
						hidden[c]++;
					continue;
				}
				int x = ColX(b.First) + Sc(3);
				int x2 = ColX(b.Last + 1) - Sc(3);
				Rectangle bar = new(x, rowTopY + rowTop + b.Row * rowHeight, Math.Max(Sc(8), x2 - x), rowHeight - Sc(2));
				DrawBar(g, bar, b.Occurrence, true);
				_hits.Add(new HitItem(bar, b.Occurrence, HitArea.Month, false));
			}

			// Timed occurrences, per day below the bands.
			for (int col = 0; col < 7; col++)
			{
				Rectangle cell = MonthCell(row * 7 + col);
				// Timed items start in the lane below the deepest band bar covering that day.
				int lane = bandLanesPerCell[col];
				foreach (CalendarOccurrence o in timedPerCell[col])
				{
					if (lane >= bandLines)
					{
						hidden[col]++;
						continue;
					}
					Rectangle bar = new(cell.X + Sc(3), rowTopY + rowTop + lane * rowHeight, cell.Width - Sc(6), rowHeight - Sc(2));
					DrawBar(g, bar, o, false);
					_hits.Add(new HitItem(bar, o, HitArea.Month, false));
					lane++;
				}
				if (hidden[col] > 0)
				{
					// The label takes the lane freed by the overflow rule.
					Rectangle bar = new(cell.X + Sc(6), rowTopY + rowTop + bandLines * rowHeight, cell.Width - Sc(10), rowHeight - Sc(2));
					if (bar.Bottom > yEnd) // no room below the bars: show it at the cell's top right
						bar = new Rectangle(cell.Right - Sc(80), cell.Y + Sc(3), Sc(76), Sc(16));
					TextRenderer.DrawText(g, $"+{hidden[col]} weitere", _fontMonthDayBold, bar, Theme.Accent,
						TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
					// Kept for OnMouseDown, which opens this day in the day view.
					_moreLinks.Add((bar, rowDays[col]));
				}
			}
		}

		// Each cell the moved range touches is outlined; a zero-length item still marks its start
		// day.
		if (_previewActive && _pressHit?.Area == HitArea.Month)
		{
			using SolidBrush fill = new(Color.FromArgb(70, ColorOf(_pressHit.Occurrence)));
			using Pen pen = new(Darker(ColorOf(_pressHit.Occurrence)), Math.Max(1, Sc(2))) { DashStyle = DashStyle.Dash };
			for (int i = 0; i < _days.Count; i++)
			{
				if (_previewStart >= _days[i].AddDays(1) || (_previewEnd <= _days[i] && _previewStart.Date != _days[i]))
					continue;
				Rectangle cell = MonthCell(i);
				cell.Inflate(-Sc(2), -Sc(2));
				g.FillRectangle(fill, cell);
				g.DrawRectangle(pen, cell);
			}
		}
	}


	// ----- Hit testing -----

	private HitItem? HitTest(Point p)
	{
		// Backwards, so the item drawn last, on top, is found first.
		for (int j = _hits.Count - 1; j >= 0; j--)
		{
			HitItem hit = _hits[j];
			// Grid blocks can extend under the band or header when scrolled, so a grid hit only
			// counts inside the grid.
			if (hit.Area == HitArea.Grid && !_gridRect.Contains(p))
				continue;
			if (hit.Bounds.Contains(p))
				return hit;
		}
		return null;
	}

	private bool InResizeZone(HitItem hit, Point p)
	{
		// The bottom six scaled units of a resizable grid block act as its resize handle.
		return hit.CanResize && hit.Area == HitArea.Grid
			&& p.Y >= hit.Bounds.Bottom - Sc(6);
	}

	private void SelectOccurrence(CalendarOccurrence? o, bool clearRange)
	{
		// True when exactly one side is null or the two differ by identity.
		bool changed = (o is not null || _selected is not null)
			&& (o is null || _selected is null || !Same(o, _selected));
		if (_moreSelected.Count > 0)
		{
			_moreSelected.Clear();
			changed = true;
		}
		_selected = o;
		// Only a real occurrence drops the range; passing null keeps it.
		if (clearRange && o is not null)
		{
			_selStart = _selEnd = null;
			changed = true;
		}
		Invalidate();
		if (changed)
			SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	private void ClearRange(bool notify)
	{
		// No range: nothing to clear, no repaint and no event.
		if (_selStart is null)
			return;
		_selStart = _selEnd = null;
		Invalidate();
		if (notify)
			SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>The time range a click at a point would select, or <c>null</c>.</summary>
	private (DateTime a, DateTime b, bool allDay)? SlotAt(Point p)
	{
		// A month click always selects a whole day; a time view tries the band, gutter excluded,
		// before the grid, where a click selects one floored slot.
		if (_mode == CalendarViewMode.Month)
		{
			if (!_gridRect.Contains(p))
				return null;
			DateTime day = _days[MonthIndexAt(p)];
			return (day, day.AddDays(1), true);
		}
		if (_bandRect.Contains(p) && p.X >= _gutter)
		{
			DateTime day = _days[DayIndexAtX(p.X)];
			return (day, day.AddDays(1), true);
		}
		if (_gridRect.Contains(p))
		{
			DateTime start = Floor(TimeAt(p));
			return (start, start.AddMinutes(_slotMinutes), false);
		}
		return null;
	}

	private bool InSelection(Point p)
	{
		if (_selStart is null || _selEnd is null)
			return false;
		var slot = SlotAt(p);
		// The point's slot must be of the same kind (all-day or timed) and start inside the
		// selected range.
		return slot is { } s && s.allDay == _selAllDay && s.a >= _selStart && s.a < _selEnd;
	}

	// ----- Mouse interaction -----

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		// Focus is taken so the key handlers receive Escape and the arrow keys.
		if (!Focused)
			Focus();

		// Recomputed so header and band rectangles match the current size before the next paint.
		ComputeLayout();

		// A "+n more" link or a day header (outside the hour gutter) switches to the day view.
		if (e.Button == MouseButtons.Left)
		{
			// The "+n" labels lie inside month cells, so they are checked before anything else.
			foreach ((Rectangle bounds, DateTime day) in _moreLinks)
				if (bounds.Contains(e.Location))
				{
					SetView(CalendarViewMode.Day, day);
					return;
				}

			// A header click in a multi-day time view opens that single day.
			if (_mode != CalendarViewMode.Month && _headerRect.Contains(e.Location) && e.X >= _gutter && _days.Count > 1)
			{
				SetView(CalendarViewMode.Day, _days[DayIndexAtX(e.X)]);
				return;
			}
		}

		HitItem? hit = HitTest(e.Location);
		if (hit is not null)
		{
			// Ctrl+click toggles the occurrence in or out of the selection, so several
			// occurrences can be selected together.
			if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) == Keys.Control)
			{
				ToggleOccurrence(hit.Occurrence);
				return;
			}
			if (e.Button == MouseButtons.Right && IsSelected(hit.Occurrence) && _moreSelected.Count > 0)
				return; // the context menu acts on the whole multi-selection
			SelectOccurrence(hit.Occurrence, true);
			if (e.Button == MouseButtons.Left)
			{
				_pressHit = hit;
				_pressPoint = e.Location;
				// Decided at press: inside the bottom strip a resize, elsewhere a move; both stay
				// pending until the drag threshold is crossed.
				_drag = InResizeZone(hit, e.Location) ? DragKind.PendingResize : DragKind.PendingMove;
				_pressIndex = hit.Area == HitArea.Month ? MonthIndexAt(e.Location) : DayIndexAtX(e.X);
				// Grid presses store the floored time so a move keeps the distance between pointer
				// and block start.
				_pressTime = hit.Area == HitArea.Grid ? Floor(TimeAt(e.Location)) : DateTime.MinValue;
				// Capture keeps moves and the release coming here when the pointer leaves the
				// control during a drag.
				Capture = true;
			}
			return;
		}

		// A right-click into an existing empty selection keeps it (the context menu then
		// applies to the selection, otherwise it would only flicker away).
		if (e.Button == MouseButtons.Right && InSelection(e.Location))
		{
			// Keeps the range for the context menu but drops any occurrence selection.
			SelectOccurrence(null, false);
			return;
		}

		var slot = SlotAt(e.Location);
		if (slot is null)
			return;

		// A press on an empty slot replaces any selection with a one-slot or one-day range and
		// notifies at once.
		SelectOccurrence(null, false);
		_selStart = slot.Value.a;
		_selEnd = slot.Value.b;
		_selAllDay = slot.Value.allDay;
		Invalidate();
		SelectionChanged?.Invoke(this, EventArgs.Empty);

		if (e.Button == MouseButtons.Left)
		{
			_drag = DragKind.SelectRange;
			// The first slot becomes the anchor that ExtendSelection grows from in either
			// direction.
			_anchorStart = slot.Value.a;
			_anchorEnd = slot.Value.b;
			_pressPoint = e.Location;
			Capture = true;
		}
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);

		switch (_drag)
		{
			case DragKind.None:
				UpdateHover(e.Location);
				break;
			case DragKind.SelectRange:
				ExtendSelection(e.Location);
				break;
			case DragKind.PendingMove:
			case DragKind.PendingResize:
				{
					Size dragSize = SystemInformation.DragSize;
					// Either axis reaching the system drag size counts as a drag.
					bool moved = Math.Abs(e.X - _pressPoint.X) >= dragSize.Width ||
								 Math.Abs(e.Y - _pressPoint.Y) >= dragSize.Height;
					if (!moved)
						return;
					_drag = _drag == DragKind.PendingResize ? DragKind.Resize : DragKind.Move;
					// The tooltip is hidden once a real drag starts.
					_toolTip.Hide(this);
					break;
				}
		}

		// Also runs on the move that crossed the threshold, so the preview appears at once.
		if (_drag == DragKind.Move || _drag == DragKind.Resize)
			UpdatePreview(e.Location);
	}

	private void UpdateHover(Point p)
	{
		HitItem? hit = HitTest(p);
		Cursor = hit is not null && InResizeZone(hit, p) ? Cursors.SizeNS : Cursors.Default;

		string text = hit is null ? string.Empty : ToolTipText(hit.Occurrence);
		// Reassigned only when the text changes, so the tooltip does not restart its delay on
		// every move.
		if (text != _toolTipText)
		{
			_toolTipText = text;
			_toolTip.SetToolTip(this, text);
		}
	}

	private string ToolTipText(CalendarOccurrence o)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CalendarEvent ev = o.Event;
		string when;
		if (ev.AllDay)
		{
			// The exclusive end becomes the last day; 1 March to 4 March shows 1–3 March.
			DateTime last = o.LocalEnd > o.LocalStart ? o.LocalEnd.AddDays(-1) : o.LocalStart;
			when = last.Date == o.LocalStart.Date
				? o.LocalStart.ToString("ddd, d. MMMM", culture) + L.T(" (ganztägig)")
				: o.LocalStart.ToString("ddd, d. MMM", culture) + " – " +
				  last.ToString("ddd, d. MMM", culture) + L.T(" (ganztägig)");
		}
		else if (o.LocalStart.Date == o.LocalEnd.Date)
		{
			// Timed items within one day show the date once, then both times.
			when = o.LocalStart.ToString("ddd, d. MMMM, HH:mm", culture) + " – " +
				o.LocalEnd.ToString("HH:mm", culture);
		}
		else
		{
			// Timed items crossing midnight show the full date on both ends.
			when = o.LocalStart.ToString("ddd, d. MMM HH:mm", culture) + " – " +
				o.LocalEnd.ToString("ddd, d. MMM HH:mm", culture);
		}

		List<string> lines = [string.IsNullOrWhiteSpace(ev.Subject) ? L.T("(ohne Betreff)") : ev.Subject, when];
		if (ev.Location.Length > 0)
			lines.Add(ev.Location);
		// The organiser line needs a meeting and a name or address, the name taking precedence.
		if (ev.IsMeeting && ev.OrganizerName.Length + ev.OrganizerAddress.Length > 0)
			lines.Add(L.T("Organisator: ") + (ev.OrganizerName.Length > 0 ? ev.OrganizerName : ev.OrganizerAddress));
		if (o.IsRecurring)
			lines.Add(L.T("Serientermin"));
		// Both resolvers are optional; a null resolver or a null or empty result adds no line.
		string? calendarName = CalendarNameResolver?.Invoke(o);
		if (calendarName is { Length: > 0 })
			lines.Add(L.T("Kalender: ") + calendarName);
		var copiedFrom = CopiedFromResolver?.Invoke(o);
		if (copiedFrom is { Length: > 0 })
			lines.Add(L.T("Kopiert aus: ") + copiedFrom);
		return string.Join(Environment.NewLine, lines);
	}

	private void ExtendSelection(Point p)
	{
		DateTime start, end;
		if (_mode == CalendarViewMode.Month)
		{
			// In the month view the range grows in whole days from the anchor either way; anchor
			// Wednesday with the pointer on Monday gives Monday to Thursday 00:00.
			DateTime day = _days[MonthIndexAt(p)];
			start = day < _anchorStart ? day : _anchorStart;
			end = day.AddDays(1) > _anchorEnd ? day.AddDays(1) : _anchorEnd;
			SetRangeSilently(start, end, true);
			return;
		}

		if (_selAllDay)
		{
			// An all-day range in the band grows by columns the same way.
			DateTime day = _days[DayIndexAtX(p.X)];
			start = day < _anchorStart ? day : _anchorStart;
			end = day.AddDays(1) > _anchorEnd ? day.AddDays(1) : _anchorEnd;
			SetRangeSilently(start, end, true);
			return;
		}

		// Scrolling first means the time under the pointer reflects the new scroll position.
		AutoScroll(p);
		Point clamped = new(Math.Clamp(p.X, _gridRect.X, _gridRect.Right - 1),
			Math.Clamp(p.Y, _gridRect.Y, _gridRect.Bottom - 1));
		DateTime slotTime = Floor(TimeAt(clamped));
		// The time moves onto the anchor's day, so a timed range never spans columns; dragging
		// sideways only changes the time.
		slotTime = _anchorStart.Date.Add(slotTime.TimeOfDay);
		start = slotTime < _anchorStart ? slotTime : _anchorStart;
		// Covers both the anchor slot and the pointer slot; anchor 10:00–10:30 with the pointer at
		// 09:10 and 30-minute slots gives 09:00–10:30.
		end = slotTime.AddMinutes(_slotMinutes) > _anchorEnd ? slotTime.AddMinutes(_slotMinutes) : _anchorEnd;
		SetRangeSilently(start, end, false);
	}

	private void SetRangeSilently(DateTime start, DateTime end, bool allDay)
	{
		// Skips repaint and notification when nothing changed, so moves within the same slot raise
		// nothing.
		if (_selStart == start && _selEnd == end && _selAllDay == allDay)
			return;
		_selStart = start;
		_selEnd = end;
		_selAllDay = allDay;
		Invalidate();
		SelectionChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>Auto-scrolls the grid while a drag hovers near its top/bottom edge.</summary>
	private void AutoScroll(Point p)
	{
		if (!_vScroll.Visible)
			return;
		// Within 12 scaled units of the grid's top or bottom edge each call scrolls one slot.
		int edge = Sc(12);
		if (p.Y < _gridRect.Y + edge)
		{
			SetScroll(ScrollOffset - SlotHeight);
		}
		else if (p.Y > _gridRect.Bottom - edge)
		{
			SetScroll(ScrollOffset + SlotHeight);
		}
	}

	private void UpdatePreview(Point p)
	{
		if (_pressHit is null)
			return;
		CalendarOccurrence o = _pressHit.Occurrence;
		// Starts from the original range; the cases below change start, end or both.
		DateTime origStart = o.LocalStart, origEnd = EffectiveEnd(o);
		DateTime newStart = origStart, newEnd = origEnd;

		switch (_pressHit.Area)
		{
			case HitArea.Grid:
				{
					AutoScroll(p);
					Point clamped = new(Math.Clamp(p.X, _gridRect.X, _gridRect.Right - 1),
						Math.Clamp(p.Y, _gridRect.Y, _gridRect.Bottom - 1));
					DateTime now = TimeAt(clamped);
					if (_drag == DragKind.Resize)
					{
						// The end snaps to the nearest slot boundary on the day under the pointer
						// and keeps at least one slot; 11:08 with 15-minute slots rounds to 11:15.
						DateTime sectionTime = now.Date;
						DateTime snapped = sectionTime.AddMinutes(
							Math.Round((now - now.Date).TotalMinutes / _slotMinutes) * _slotMinutes);
						newEnd = snapped < origStart.AddMinutes(_slotMinutes)
							? origStart.AddMinutes(_slotMinutes) : snapped;
					}
					else
					{
						// Keeps the press offset: pressed at 10:00 on a 10:15 block, pointer
						// floored to 14:30 the next day, the offset is 1 day 4:30 and the new
						// start is 14:45 that day.
						TimeSpan offset = Floor(now) - _pressTime;
						newStart = origStart + offset;
						newEnd = origEnd + offset;
					}
					break;
				}
			case HitArea.Band:
				{
					// Whole days between the pressed column and the column under the pointer; x is
					// clamped into the grid first.
					int index = DayIndexAtX(Math.Clamp(p.X, _gridRect.X, _gridRect.Right - 1));
					int days = (_days[index] - _days[_pressIndex]).Days;
					newStart = origStart.AddDays(days);
					newEnd = origEnd.AddDays(days);
					break;
				}
			case HitArea.Month:
				{
					int index = MonthIndexAt(new Point(Math.Clamp(p.X, _gridRect.X, _gridRect.Right - 1),
						Math.Clamp(p.Y, _gridRect.Y, _gridRect.Bottom - 1)));
					// Same day shift as the band, by month cell.
					int days = (_days[index] - _days[_pressIndex]).Days;
					newStart = origStart.AddDays(days);
					newEnd = origEnd.AddDays(days);
					break;
				}
		}

		// Repaints only when the preview changed.
		if (_previewActive && newStart == _previewStart && newEnd == _previewEnd)
			return;
		_previewActive = true;
		_previewStart = newStart;
		_previewEnd = newEnd;
		Cursor = _drag == DragKind.Resize ? Cursors.SizeNS : Cursors.SizeAll;
		Invalidate();
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);

		// Drag state is cleared before the event is raised, so handlers that change the view or
		// occurrences find no drag running.
		DragKind finished = _drag;
		HitItem? pressed = _pressHit;
		bool preview = _previewActive;
		_drag = DragKind.None;
		_pressHit = null;
		_previewActive = false;
		Cursor = Cursors.Default;

		if ((finished == DragKind.Move || finished == DragKind.Resize) && preview && pressed is not null)
		{
			Invalidate();
			CalendarOccurrence o = pressed.Occurrence;
			// Nothing is raised when the result equals the original range, such as a drop at the
			// starting place.
			if (_previewStart != o.LocalStart || _previewEnd != EffectiveEnd(o))
			{
				// A moved occurrence without duration keeps its original length.
				DateTime previewEnd = _previewEnd;
				if (o.LocalEnd <= o.LocalStart && finished == DragKind.Move)
					previewEnd = _previewStart + (o.LocalEnd - o.LocalStart);
				// The last argument tells handlers whether this was a resize, which changes only
				// the end, or a move.
				OccurrenceMoved?.Invoke(this, new OccurrenceMovedEventArgs(o,
					_previewStart, previewEnd, finished == DragKind.Resize));
			}
		}
	}

	protected override void OnMouseCaptureChanged(EventArgs e)
	{
		base.OnMouseCaptureChanged(e);
		// Clears the drag when capture is lost while the left button is already up, so no stale
		// preview stays on screen.
		if (!Capture && _drag != DragKind.None && (Control.MouseButtons & MouseButtons.Left) == 0)
		{
			_drag = DragKind.None;
			_pressHit = null;
			if (_previewActive)
			{
				_previewActive = false;
				Invalidate();
			}
		}
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		// During a drag the move or resize cursor stays while the pointer is outside.
		if (_drag == DragKind.None)
			Cursor = Cursors.Default;
	}

	// ----- Double-click / keyboard -----

	protected override void OnMouseDoubleClick(MouseEventArgs e)
	{
		base.OnMouseDoubleClick(e);
		if (e.Button != MouseButtons.Left)
			return;

		// The first click of a double-click may have started a pending drag; that state is
		// dropped.
		_drag = DragKind.None;
		_previewActive = false;

		HitItem? hit = HitTest(e.Location);
		if (hit is not null)
		{
			OccurrenceActivated?.Invoke(this, new CalendarOccurrenceEventArgs(hit.Occurrence));
			return;
		}

		foreach ((Rectangle bounds, DateTime day) in _moreLinks)
			if (bounds.Contains(e.Location))
				return; // single click already switched the day view

		// A double-click inside an existing range requests an appointment for the whole range, not
		// just the clicked slot.
		if (InSelection(e.Location))
		{
			NewAppointmentRequested?.Invoke(this, new CalendarRangeEventArgs(
				_selStart!.Value, _selEnd!.Value, _selAllDay));
			return;
		}

		// Otherwise a new appointment is requested for the clicked slot or day.
		var slot = SlotAt(e.Location);
		if (slot is not null)
			NewAppointmentRequested?.Invoke(this, new CalendarRangeEventArgs(slot.Value.a, slot.Value.b, slot.Value.allDay));
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		// Escape cancels a running drag; with the state cleared here, the following mouse-up
		// raises no OccurrenceMoved.
		if (e.KeyCode == Keys.Escape && _drag != DragKind.None)
		{
			_drag = DragKind.None;
			_pressHit = null;
			_previewActive = false;
			Capture = false;
			Invalidate();
			e.Handled = true;
		}
	}

	protected override bool IsInputKey(Keys keyData)
	{
		Keys key = keyData & Keys.KeyCode;
		// Arrow keys count as input keys so they reach the control instead of moving focus;
		// OnKeyDown itself only handles Escape.
		if (key is Keys.Up or Keys.Down or Keys.Left or Keys.Right)
			return true;
		return base.IsInputKey(keyData);
	}

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		// Repainted on focus changes so the view redraws.
		Invalidate();
	}

	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus(e);
		Invalidate();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The timer is created in OnHandleCreated and may not exist yet; the tooltip and every
			// font belong to the control.
			_nowTimer?.Dispose();
			_nowTimer = null;
			_toolTip.Dispose();
			_fontSmall.Dispose();
			_fontItem.Dispose();
			_fontItemBold.Dispose();
			_fontDayName.Dispose();
			_fontDayNumber.Dispose();
			_fontDayNumberBold.Dispose();
			_fontMonthDay.Dispose();
			_fontMonthDayBold.Dispose();
		}
		base.Dispose(disposing);
	}
}
