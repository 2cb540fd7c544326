/*
 * Shows proposed meeting slots over the user's own calendar in a week view. The constructor turns
 * each slot into a CalendarOccurrence whose event Id starts with SuggestionPrefix, and that prefix
 * is how the color resolver tells suggestions from real events. On Shown the options are applied,
 * the view jumps to the selected or first slot, and LoadAsync fetches the visible range and merges
 * in the overlapping suggestions. Every later date change reloads the same way, and _loadVersion
 * drops results that are out of date.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Terminvorschau für die Terminvorschläge: legt die angebotenen Termine über die Kalenderansicht – die
/// eigenen Termine in ihrer Farbe, die Vorschläge in Orange; der gewählte Vorschlag ist markiert.
/// </summary>
public class MeetingPreviewForm : Form
{
    /// <summary>Kennung der eingeblendeten Vorschläge.</summary>
    private const string SuggestionPrefix = "suggestion:";

    private static readonly Color SuggestionColor = Color.FromArgb(0xE8, 0x78, 0x00);

    private readonly ProfileSession? _session;
    private readonly List<string> _calendarIds = [];
    private readonly List<CalendarOccurrence> _suggestions = [];
    private readonly CalendarOccurrence? _selected;
    private int _loadVersion;
    private Label lblInfo = null!;
    private CalendarView calendarView = null!;
    private Button btnPrevious = null!;
    private Button btnNext = null!;
    private Label lblRange = null!;
    private Button btnClose = null!;

    public MeetingPreviewForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
        calendarView.ColorResolver = o => o.Event.Id.StartsWith(SuggestionPrefix, StringComparison.Ordinal) ? SuggestionColor : Theme.Accent;
    }

    public MeetingPreviewForm(ProfileSession session, IEnumerable<string> calendarIds, IEnumerable<MeetingSlot> slots,
        MeetingSlot? selected) : this()
    {
        _session = session;
        _calendarIds = calendarIds.ToList();
        // The slots are local times; each becomes an occurrence of its own in the view.
        foreach (var slot in slots)
        {
            // The event stores UTC times, and its Id puts the slot's start in round-trip "O"
            // format after the prefix.
            var startUtc = slot.Start.ToUniversalTime();
            var endUtc = slot.End.ToUniversalTime();
            var suggestion = new CalendarEvent
            {
                Id = $"{SuggestionPrefix}{slot.Start:O}",
                Subject = L.T("Terminvorschlag"),
                StartUtc = startUtc,
                EndUtc = endUtc,
            };
            var occurrence = new CalendarOccurrence(suggestion, startUtc, endUtc);
            _suggestions.Add(occurrence);
            // Equality with selected decides which occurrence is highlighted; with no match
            // _selected stays null.
            if (slot == selected)
                _selected = occurrence;
        }
    }

    private async void MeetingPreviewForm_Shown(object? sender, EventArgs e)
    {
        if (_session == null)
            return;
        try
        {
            // If loading the options fails, only an error is shown and the view still opens.
            var o = await AppOptions.LoadAsync(_session.Store);
            calendarView.ApplyOptions(o.FirstDayOfWeek, o.WorkDays, o.WorkDayStartHour, o.WorkDayEndHour, o.CalendarSlotMinutes);
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Vorschau im Kalender"), ex);
        }
        // Opens on the week of the chosen proposal (or the first one) and scrolls to it.
        var first = _selected ?? _suggestions.FirstOrDefault();
        calendarView.SetView(CalendarViewMode.Week, first?.LocalStart ?? DateTime.Today);
        await LoadAsync();
        if (first != null)
            calendarView.ScrollToTime(first.LocalStart);
        calendarView.SelectedOccurrence = _selected;
        // The handler is attached after the first load, so SetView above cannot start a load
        // through it.
        calendarView.DateChanged += async (_, _) => await LoadAsync();
    }

    /// <summary>Lädt die eigenen Termine des angezeigten Zeitraums und zeigt sie mit den Vorschlägen.</summary>
    private async Task LoadAsync()
    {
        if (_session == null)
            return;
        // Only the newest load shows its result when the user pages quickly.
        var version = ++_loadVersion;
        lblRange.Text = calendarView.RangeTitle;
        // The view's range is read as local time and converted to UTC for the query.
        var fromUtc = DateTime.SpecifyKind(calendarView.RangeStart, DateTimeKind.Local).ToUniversalTime();
        var toUtc = DateTime.SpecifyKind(calendarView.RangeEnd, DateTimeKind.Local).ToUniversalTime();
        List<CalendarOccurrence> events;
        try
        {
            // Without calendar ids no events are fetched and only the suggestions appear.
            events = _calendarIds.Count > 0
                ? await _session.Items.GetOccurrencesAsync(_calendarIds, fromUtc, toUtc)
                : [];
        }
        catch (Exception ex)
        {
            Program.ShowError(L.T("Vorschau im Kalender"), ex);
            return;
        }
        // For example, with loads 1 and 2 running, load 1 finishing last sees _loadVersion 2 and
        // drops its result.
        if (version != _loadVersion || IsDisposed)
            return;
        // A suggestion is kept only if it overlaps the range: it starts before toUtc and ends
        // after fromUtc.
        calendarView.SetOccurrences(events.Concat(_suggestions.Where(s => s.StartUtc < toUtc && s.EndUtc > fromUtc)));
    }

    private void InitializeComponent()
    {
        lblInfo = new Label();
        calendarView = new CalendarView();
        btnPrevious = new Button();
        btnNext = new Button();
        lblRange = new Label();
        btnClose = new Button();
        SuspendLayout();
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.Location = new Point(12, 9);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(876, 22);
        lblInfo.Text = "Ihre Termine und die Terminvorschläge (orange); der gewählte Vorschlag ist markiert.";
        calendarView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        calendarView.Location = new Point(0, 36);
        calendarView.Name = "calendarView";
        calendarView.Size = new Size(900, 512);
        calendarView.TabIndex = 0;
        btnPrevious.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnPrevious.Location = new Point(12, 558);
        btnPrevious.Name = "btnPrevious";
        btnPrevious.Size = new Size(100, 27);
        btnPrevious.TabIndex = 1;
        btnPrevious.Text = "◀ &Zurück";
        btnPrevious.Click += (_, _) => calendarView.Navigate(-1);
        btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnNext.Location = new Point(118, 558);
        btnNext.Name = "btnNext";
        btnNext.Size = new Size(100, 27);
        btnNext.TabIndex = 2;
        btnNext.Text = "&Weiter ▶";
        btnNext.Click += (_, _) => calendarView.Navigate(1);
        lblRange.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblRange.AutoEllipsis = true;
        lblRange.Location = new Point(232, 562);
        lblRange.Name = "lblRange";
        lblRange.Size = new Size(544, 20);
        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(788, 558);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(100, 27);
        btnClose.TabIndex = 3;
        btnClose.Text = "Schließen";
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(900, 597);
        Controls.AddRange([lblInfo, calendarView, btnPrevious, btnNext, lblRange, btnClose]);
        MinimizeBox = false;
        MinimumSize = new Size(600, 400);
        Name = "MeetingPreviewForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Vorschau im Kalender";
        Shown += MeetingPreviewForm_Shown;
        ResumeLayout(false);
    }
}
