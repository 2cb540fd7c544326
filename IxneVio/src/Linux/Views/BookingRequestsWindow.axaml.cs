/*
 * Lists a profile's booking requests from the booking server, shows details for the selected one
 * and sends a confirm or reject decision for pending requests. ReloadAsync fetches the full list
 * into _requests, and Fill filters and sorts it into _shown, the list the RequestList rows and
 * selection index refer to. SetBusy sets _busy, which UpdateDetails reads to keep the decision
 * controls off while a request runs. After a successful decision the updated request replaces its
 * entry in _requests and the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Booking;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Anfragen von Kundenterminen: anzeigen,
/// bestätigen oder ablehnen — der Server schreibt die Antwort dem Kunden.
/// </summary>
public partial class BookingRequestsWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor is used; ReloadAsync and DecideAsync then return at
    /// once.
    /// </summary>
    private readonly ProfileSession? _session;

    /// <summary>
    /// All requests from the last successful load; after a failed load it keeps the previous list.
    /// </summary>
    private List<BookingRequestInfo> _requests = [];
    /// <summary>
    /// Filtered, sorted view of _requests whose positions match RequestList's indices.
    /// </summary>
    private List<BookingRequestInfo> _shown = [];
    private string _pageUrl = string.Empty;
    private bool _busy;

    public BookingRequestsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The handlers are wired only here, so a window built with the parameterless constructor has
    /// no loading or actions.
    /// </summary>
    public BookingRequestsWindow(ProfileSession session) : this()
    {
        _session = session;
        UiText.Apply(this);

        RefreshButton.Click += async (_, _) => await ReloadAsync();
        ShowAllBox.IsCheckedChanged += (_, _) => Fill();
        OpenPageButton.Click += (_, _) =>
        {
            if (_pageUrl.Length > 0)
            {
                Shell.Open(_pageUrl);
            }
        };
            RequestList.SelectionChanged += (_, _) => UpdateDetails();
            ConfirmButton.Click += async (_, _) => await DecideAsync(confirm: true);
        RejectButton.Click += async (_, _) =>
        {
            var item = Selected;
            // Rejecting needs a second confirmation; with nothing selected the prompt is skipped
            // and DecideAsync returns on its own null check.
            if (item is not null && !await Dialogs.ConfirmAsync(this, Title ?? string.Empty,
                    L.T("Die Anfrage von {0} ablehnen? {1} wird per Mail benachrichtigt.", item.CustomerName, item.CustomerName)))
            {
                return;
            }
            await DecideAsync(confirm: false);
        };
        CloseButton.Click += (_, _) => Close();

        Opened += async (_, _) => await ReloadAsync();
    }

    /// <summary>
    /// Maps the list index back to a request, giving null for -1 or an index past the end of
    /// _shown.
    /// </summary>
    private BookingRequestInfo? Selected => RequestList.SelectedIndex >= 0 && RequestList.SelectedIndex < _shown.Count
        ? _shown[RequestList.SelectedIndex]
        : null;

    private async System.Threading.Tasks.Task ReloadAsync()
    {
        if (_session is null)
        {
            return;
        }

        SetBusy(true, L.T("Anfragen werden geladen …"));
        try
        {
            var state = await BookingSettings.LoadAsync(_session.Store);
            _pageUrl = state.PageUrl;
            // Without a connected booking page the list is cleared and the hint stays in InfoText
            // instead of calling the server.
            if (!new BookingSync(_session).IsConnected(state))
            {
                SetBusy(false, L.T("Noch keine Buchungsseite eingerichtet (Datei → Terminvereinbarung)."));
                _requests = [];
                Fill();
                return;
            }

            _requests = await new BookingSync(_session).GetRequestsAsync();
            SetBusy(false, string.Empty);
        }
        catch (Exception ex) when (ex is BookingApiException or System.Net.Http.HttpRequestException
            or TaskCanceledException)
        {
            SetBusy(false, ex is BookingApiException
                ? ex.Message
                : L.T("Der Terminserver ist nicht erreichbar."));
        }
        catch (Exception ex)
        {
            SetBusy(false, string.Empty);
            await Dialogs.ErrorAsync(this, L.T("Terminanfragen"), ex);
        }

        Fill();
    }

        private void Fill()
        {
            // The selected Id is read before _shown is replaced so the same request can be
            // selected again after rebuilding.
            var selectedId = Selected?.Id;
            _shown = _requests
                .Where(r => ShowAllBox.IsChecked == true || r.Status == BookingStatus.Pending)
                .OrderBy(r => r.StartUtc)
                .ToList();

            RequestList.ItemsSource = _shown.Select(r => (Control)Row(r)).ToList();
            // FindIndex returns -1 when the request is no longer shown, for example after it was
            // decided while only pending ones are listed, which clears the selection.
            RequestList.SelectedIndex = selectedId is null ? -1 : _shown.FindIndex(r => r.Id == selectedId);

            OpenPageButton.IsEnabled = _pageUrl.Length > 0;
            // The empty-list hint is written only when InfoText is empty, so a status or error
            // message from SetBusy is not overwritten.
            if (_shown.Count == 0 && (InfoText.Text ?? string.Empty).Length == 0)
            {
                InfoText.Text = ShowAllBox.IsChecked == true
                    ? L.T("Keine Anfragen.")
                    : L.T("Keine offenen Anfragen.");
            }

            UpdateDetails();
        }

    private static Control Row(BookingRequestInfo r)
    {
        var bold = r.Status == BookingStatus.Pending ? FontWeight.Bold : FontWeight.Normal;
        // Five star columns with weights summing to 100, one per cell below, in the same order.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("28*,18*,20*,22*,12*") };
        string[] cells = [When(r), r.TypeName, r.CustomerName, r.CustomerEmail, StatusText(r.Status)];
        for (var i = 0; i < cells.Length; i++)
        {
            var label = new TextBlock
            {
                Text = cells[i],
                FontWeight = bold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Avalonia.Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(label, i);
            grid.Children.Add(label);
        }

        return grid;
    }

    /// <summary>
    /// Formats the start as weekday, date and time and appends only the end time after a dash, both
    /// in local time.
    /// </summary>
    private static string When(BookingRequestInfo r) =>
        r.StartUtc.ToLocalTime().ToString("ddd dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.CurrentCulture) +
        "–" + r.EndUtc.ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.CurrentCulture);

    private static string StatusText(BookingStatus status) => status switch
    {
        BookingStatus.Pending => L.T("offen"),
        BookingStatus.Confirmed => L.T("bestätigt"),
        BookingStatus.Rejected => L.T("abgelehnt"),
        _ => L.T("zurückgezogen")
    };

    private void UpdateDetails()
    {
        var item = Selected;
        // Optional lines such as phone, message and decision note become empty strings when blank
        // and are then dropped by the Where filter.
        DetailsBox.Text = item is null
            ? string.Empty
            : string.Join("\n",
                new[]
                {
                    $"{item.TypeName}, {When(item)}",
                    $"{item.CustomerName} <{item.CustomerEmail}>",
                    item.CustomerPhone.Length > 0 ? L.T("Telefon: ") + item.CustomerPhone : string.Empty,
                    L.T("Eingegangen: ") + item.CreatedUtc.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture),
                    item.Message.Length > 0 ? L.T("Nachricht: ") + item.Message : string.Empty,
                    item.DecisionNote.Length > 0 ? L.T("Antwort: ") + item.DecisionNote : string.Empty
                }
                .Where(line => line.Length > 0));

        // Decision controls are enabled only for a pending request while no server call is
        // running.
        var pending = item is not null && item.Status == BookingStatus.Pending && !_busy;
        ConfirmButton.IsEnabled = pending;
        RejectButton.IsEnabled = pending;
        NoteBox.IsEnabled = pending;
    }

    private void SetBusy(bool busy, string text)
    {
        _busy = busy;
        Cursor = busy ? new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait) : Avalonia.Input.Cursor.Default;
        RefreshButton.IsEnabled = !busy;
        InfoText.Text = text;
        // Calling UpdateDetails here lets the busy flag disable or re-enable the decision buttons
        // immediately.
        UpdateDetails();
    }

    private async System.Threading.Tasks.Task DecideAsync(bool confirm)
    {
        var item = Selected;
        if (_session is null || item is null || item.Status != BookingStatus.Pending)
        {
            return;
        }

        SetBusy(true, L.T("Wird gesendet …"));
        try
        {
            // The server returns the updated request; the note text is sent as an empty string
            // when the box is null.
            var updated = await new BookingSync(_session).DecideAsync(item.Id, confirm, NoteBox.Text ?? string.Empty);
            var index = _requests.FindIndex(r => r.Id == updated.Id);
            if (index >= 0)
            {
                _requests[index] = updated;
            }

            NoteBox.Text = string.Empty;
            SetBusy(false, confirm ? L.T("Bestätigt — der Kunde wurde per Mail benachrichtigt.") : L.T("Abgelehnt — der Kunde wurde per Mail benachrichtigt."));
        }
        catch (Exception ex) when (ex is BookingApiException or System.Net.Http.HttpRequestException
            or TaskCanceledException)
        {
            SetBusy(false, ex is BookingApiException
                ? ex.Message
                : L.T("Der Terminserver ist nicht erreichbar."));
            // On failure the method returns before Fill, so the list and the entered note stay
            // unchanged for another attempt.
            return;
        }
        catch (Exception ex)
        {
            SetBusy(false, string.Empty);
            await Dialogs.ErrorAsync(this, L.T("Terminanfragen"), ex);
            return;
        }

        // Rebuilding applies the new status; unless ShowAllBox is checked, the decided request
        // drops out of the list.
        Fill();
    }
}
