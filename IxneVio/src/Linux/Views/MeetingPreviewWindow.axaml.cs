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
        Opened += async (_, _) =>
        {
            try { await LoadAsync(); }
            catch (System.Exception ex) { await Dialogs.ErrorAsync(this, L.T("Vorschau im Kalender"), ex); }
        };
    }

    private async Task LoadAsync()
    {
        _options = await AppOptions.LoadAsync(_session.Store);
        _model.SlotMinutes = CalendarLayout.SlotMinutes(_options);
        _model.WorkStart = _options.WorkDayStartHour;
        _model.WorkEnd = _options.WorkDayEndHour;
        _model.WorkDays = _options.WorkDays;
        _model.Span = CalendarSpan.WorkWeek;
        await ShowAsync(_selected?.Start ?? DateTime.Today);
    }

    private async Task NavigateAsync(int direction)
    {
        try { await ShowAsync(CalendarLayout.Navigate(_model.Span, _model.Date, direction)); }
        catch (System.Exception ex) { await Dialogs.ErrorAsync(this, L.T("Vorschau im Kalender"), ex); }
    }

    /// <summary>Lädt die Termine des gewählten Zeitraums und zeigt sie mit den Vorschlägen in der Kalenderansicht.</summary>
    private async Task ShowAsync(DateTime date)
    {
        _model.Date = date.Date;
        _model.Days = CalendarLayout.Days(_model.Span, _model.Date, _options.FirstDayOfWeek, _options.WorkDays);
        // Nur Vorschläge, die den angezeigten Zeitraum berühren; deren Tage in die Ansicht einbeziehen, damit sie sichtbar sind.
        // The bounds are strict, so a proposal ending exactly at the start of the range is left
        // out.
        var visible = _slots.Where(s => s.Start < _model.Days[^1].AddDays(1) && s.End > _model.Days[0]).ToList();
        if (visible.Count > 0)
        {
            // When the visible proposals fall on more than one local date, the view widens to at
            // least a week and starts at the earliest one, so all of them show.
            var last = visible.Max(s => s.End.Date);
            var first = visible.Min(s => s.Start.Date);
            if (last != first)
            {
                // Ansichtsbreite anpassen (bis Woche) und den frühesten Vorschlag anzeigen.
                if (_model.Span < CalendarSpan.Week) _model.Span = CalendarSpan.Week;
                _model.Date = first;
                _model.Days = CalendarLayout.Days(_model.Span, _model.Date, _options.FirstDayOfWeek, _options.WorkDays);
            }
        }
        var from = _model.Days[0];
        var to = _model.Days[^1].AddDays(1);
        RangeText.Text = CalendarLayout.Title(_model.Span, _model.Date, _model.Days);
        // With no calendars there is no query, and the view shows only the proposals.
        var occurrences = _calendarIds.Count > 0
            ? await _session.Items.GetOccurrencesAsync(_calendarIds, from.ToUniversalTime(), to.ToUniversalTime())
            : new List<CalendarOccurrence>();
        // Each proposal's id carries the prefix, so ColorOf paints it in the proposal colour; as tentative it is hatched.
        occurrences.AddRange(_slots.Where(s => s.Start < to && s.End > from).Select(s => new CalendarOccurrence(new CalendarEvent
        {
            Id = $"{SuggestionPrefix}{s.Start:O}",
            Subject = L.T("Terminvorschlag"),
            StartUtc = s.Start.ToUniversalTime(),
            EndUtc = s.End.ToUniversalTime(),
            ShowAs = ShowAs.Tentative
        }, s.Start.ToUniversalTime(), s.End.ToUniversalTime())));
        _model.SetOccurrences(occurrences);
        _model.Select(occurrences.FirstOrDefault(o => _selected is { } chosen && o.Event.Id == $"{SuggestionPrefix}{chosen.Start:O}"));
        // The scroll happens only on the first show, so paging keeps the user's scroll position.
        if (!_scrolled)
        {
            _scrolled = true;
            // Einmalig auf den ersten Vorschlag (oder den Arbeitsbeginn) blättern und nach dem Layout erneut setzen.
            double hour = _slots.Count > 0 ? _slots[0].Start.TimeOfDay.TotalHours
                                            : _model.WorkStart;
            // The offset is set now and again after layout, since the grid may not be measured
            // yet. The 8 px leaves a margin above the hour, clamped at 0; with HourHeight 60, a
            // 9:30 start gives 9.5 × 60 − 8 = 562.
            TimeScroll.Offset = new Vector(0, Math.Max(0, hour * _model.HourHeight - 8));
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                TimeScroll.Offset = new Vector(0, Math.Max(0, hour * _model.HourHeight - 8)), Avalonia.Threading.DispatcherPriority.Loaded);
        }
    }
}
