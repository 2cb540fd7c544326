using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Terminvorschau für den Kalender-Dialog: legt die angebotenen Termine über die Kalenderansicht — die eigenen Termine
/// in Blau, die Vorschläge in Orange (schraffiert), der gewählte ist markiert.
/// </summary>
public partial class MeetingPreviewWindow : Window
{
    /// <summary>Kennung der eingebetteten Vorschläge.</summary>
    private const string SuggestionPrefix = "suggestion:";

    private static readonly Color SuggestionColor = Color.FromRgb(0xE8, 0x78, 0x00);

    private readonly ProfileSession _session;
    private readonly List<string> _calendarIds = new();
    private readonly List<MeetingSlot> _slots = new();
    private readonly MeetingSlot? _selected;
    private readonly CalendarModel _model = new();
    private AppOptions _options = new();
    private bool _scrolled;

    public MeetingPreviewWindow()
    {
        InitializeComponent();
    }

    public MeetingPreviewWindow(ProfileSession session, IEnumerable<string> calendarIds, IEnumerable<MeetingSlot> slots,
        MeetingSlot? selected) : this()
    {
        _session = session;
        _calendarIds = calendarIds.ToList();
        _slots = slots.ToList();
        _selected = selected;
        UiText.Apply(this);

        // Every event is cast to StoreItem. The prefix match is ordinal.
        _model.ColorOf = o => ((StoreItem)o.Event).Id.StartsWith(SuggestionPrefix, StringComparison.Ordinal)
            ? SuggestionColor : Palette.Accent;
        // Ansichts-Skelett mit dem Kalendermodul teilen: Kopf, ganztägige Leiste, Zeitraster.
        DayHeader.Model = _model;
        AllDayBand.Model = _model;
        TimeGrid.Model = _model;

        PreviousButton.Click += async (_, _) => await NavigateAsync(-1);
        NextButton.Click += async (_, _) => await NavigateAsync(1);
        CloseButton.Click += (_, _) => Close();
        // Einmaliges Laden nach dem Anzeigen.
        Opened += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _options = await _session.Options.GetAppOptionsAsync();
        await ShowAsync(_selected?.Start.LocalDateTime ?? DateTime.Today);
    }

    private async Task NavigateAsync(int direction)
    {
        try { await ShowAsync(CalendarLayout.Navigate(_model.Span, _model.Date, direction)); }
        catch (System.Exception ex) { await Dialogs.ErrorAsync(this, L.T("Vorschau im Kalender"), ex); }
    }

    /// <summary>Lädt die Termine des gewählten Zeitraums und zeigt sie mit den Vorschlägen in der Kalenderansicht.</summary>
    private async Task ShowAsync(DateTime date)
    {
        _model.Span = CalendarLayout.SpanOfMenu(_options.CalendarView);
        _model.Date = date;
        // Nur Vorschläge, die den angezeigten Zeitraum berühren; deren Tage in die Ansicht einbeziehen, damit sie sichtbar sind.
        var (from, to) = CalendarLayout.VisibleRange(_model.Span, _model.Date);
        // The bounds are strict, so a proposal ending exactly at the start of the range is left
        // out.
        var visible = _slots.Where(s => s.Start < to && s.End > from).ToList();
        if (visible.Count > 0)
        {
            // Each proposal's id carries the prefix, so ColorOf paints it in the proposal colour.
            _model.Event = CalendarEvent.Of($"{SuggestionPrefix}{_selected?.Start:O}",
                L.T("Terminvorschau"), visible.Select(s =>
                    new RecurrenceInfo($"{SuggestionPrefix}{s.Start:O}", L.T("Terminvorschlag"), s.Start, s.End - s.Start, s.IsAllDay)).ToArray());
        }
        // With no calendars there is no query, and the view shows only the proposals.
        _model.Events = _calendarIds.Count > 0
            ? await _session.Calendar.GetOccurrencesAsync(_calendarIds, from, to)
            : new List<CalendarOccurrence>();
        if (visible.Count > 0)
        {
            // When the visible proposals fall on more than one local date, the view widens to at
            // least a week and starts at the earliest one, so all of them show.
            var last = visible.Max(s => s.End.LocalDateTime.Date);
            var first = visible.Min(s => s.Start.LocalDateTime.Date);
            if (last != first)
            {
                // Ansichtsbreite anpassen (bis Woche) und den frühesten Vorschlag anzeigen.
                if (_model.Span < DisplaySpan.Week) _model.Span = DisplaySpan.Week;
                _model.Date = first;
            }
        }
        CalendarSelectionPainter.RefreshCalendarSelection(TimeGrid);
        // The scroll happens only on the first show, so paging keeps the user's scroll position.
        if (!_scrolled)
        {
            _scrolled = true;
            // Einmalig auf den ersten Vorschlag (oder den Arbeitsbeginn) blättern und nach dem Layout erneut setzen.
            double hour = _slots.Count > 0 ? _slots[0].Start.LocalDateTime.TimeOfDay.TotalHours
                                            : _model.WorkDayStartHour;
            // The offset is set now and again after layout, since the grid may not be measured
            // yet. The 8 px leaves a margin above the hour, clamped at 0; with HourHeight 60, a
            // 9:30 start gives 9.5 × 60 − 8 = 562.
            TimeScroll.Offset = new Vector(0, Math.Max(0, hour * _model.HourHeight - 8));
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                TimeScroll.Offset = new Vector(0, Math.Max(0, hour * _model.HourHeight - 8)), Avalonia.Threading.DispatcherPriority.Layout);
        }
    }
}
