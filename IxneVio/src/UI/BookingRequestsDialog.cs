/*
 * Loads booking requests from the booking server through BookingSync, keeps them in memory, and
 * lets one pending request be confirmed or rejected with an optional note. ReloadAsync replaces
 * the cached list, Fill rebuilds the grid from it, and UpdateDetails fills the detail box and
 * switches the decision controls on only for a pending row while no call is running. DecideAsync
 * sends the decision, swaps the server's returned record into the cached list, and refills the
 * grid. SetBusy is the one place that sets the busy flag, so every state change passes through it
 * before the buttons are re-evaluated.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using WelnoTix.Booking; using WelnoTix.Localization; using WelnoTix.Localization.WinForms;

using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>
/// Zeigt die vom Kunden im Terminplaner eingegangenen Anfragen und lässt sie bestätigen,
/// ablehnen oder mit einem eigenen Text versehen. Die Entscheidung wird am Terminserver
/// hinterlegt; der Kunde wird per Mail benachrichtigt.
/// </summary>
public partial class BookingRequestsDialog : Form
{
    /// <summary>
    /// A fixed culture keeps weekday names and date formats the same whatever the UI language is.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-AT");

    /// <summary>
    /// Null when the parameterless constructor is used; ReloadAsync and DecideAsync then return
    /// without doing anything.
    /// </summary>
    private readonly ProfileSession? _session;
    /// <summary>
    /// Holds the unfiltered list, so toggling the checkbox only refilters in Fill and never calls
    /// the server.
    /// </summary>
    private List<BookingRequestInfo> _requests = new();
    /// <summary>
    /// Empty until settings have loaded; Fill disables the open-page button while it is empty.
    /// </summary>
    private string _pageUrl = string.Empty;
    private bool _busy;
    /// <summary>
    /// Created on the first pending row and shared by every pending row, so it is disposed only
    /// once, when the form closes.
    /// </summary>
    private Font? _bold;

    public BookingRequestsDialog()
    {
        InitializeComponent();
        Localizer.Apply(this);
        Icon = IxneVioAppContext.WindowIcon;
    }

    public BookingRequestsDialog(ProfileSession session) : this()
    {
        _session = session;
    }

    /// <summary>
    /// Reads the request from the row Tag set in Fill; MultiSelect is off, so at most one row
    /// counts.
    /// </summary>
    private BookingRequestInfo? Selected
        => gridRequests.SelectedRows.Count > 0 ? gridRequests.SelectedRows[0].Tag as BookingRequestInfo : null;

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        base.OnFormClosed(e);
        _bold?.Dispose();
    }

    private async void BookingRequestsDialog_Load(object sender, EventArgs e)
    {
        await ReloadAsync();
    }

    private async void btnRefresh_Click(object sender, EventArgs e)
    {
        await ReloadAsync();
    }

    private void chkShowAll_CheckedChanged(object sender, EventArgs e)
    {
        Fill();
    }

    private void btnOpenPage_Click(object sender, EventArgs e)
    {
        if (_pageUrl.Length == 0)
        {
            return;
        }
        Process.Start(new ProcessStartInfo(_pageUrl) { UseShellExecute = true });
    }

    private async Task ReloadAsync()
    {
        if (_session is null)
        {
            return;
        }

        SetBusy(true, L.T("Anfragen werden geladen …"));
        try
        {
            // Settings are read again on each reload, so a changed page URL is picked up on
            // refresh.
            var settings = await BookingSettings.LoadAsync(_session.Store);
            _pageUrl = settings.PageUrl;

            var sync = new BookingSync(_session);
            // Without a configured page the list is emptied and the hint stays in the info label,
            // because Fill only writes its own text when the label is empty.
            if (!sync.IsConnected(settings))
            {
                SetBusy(false, L.T("Noch keine Buchungsseite eingerichtet (Datei → Terminvereinbarung)."));
                _requests = new List<BookingRequestInfo>();
                Fill();
                return;
            }

            var loaded = await sync.GetRequestsAsync();
            _requests = loaded;
            SetBusy(false);
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException)
        {
            // On failure the previous list is kept and shown again by the Fill below, with the
            // error left in the info label.
            SetBusy(false, ex is BookingApiException ? ex.Message : L.T("Der Terminserver ist nicht erreichbar."));
        }

        // The await may finish after the dialog was closed; filling disposed controls would throw.
        if (IsDisposed)
        {
            return;
        }
        Fill();
    }

    private void Fill()
    {
        // Captured before Rows.Clear, which drops the selection, so the same request can be
        // reselected by Id afterwards.
        string? selectedId = Selected?.Id;

        gridRequests.Rows.Clear();
        foreach (var request in _requests
                     .Where(r => chkShowAll.Checked || r.Status == BookingStatus.Pending)
                     .OrderBy(r => r.StartUtc))
        {
            // Rows.Add returns the index of the new row, which is used to fetch the row and set
            // its Tag.
            var row = gridRequests.Rows[gridRequests.Rows.Add(
                When(request), request.TypeName, request.CustomerName, request.CustomerEmail, StatusText(request.Status))];
            row.Tag = request;
            if (request.Status == BookingStatus.Pending)
            {
                row.DefaultCellStyle.Font = _bold ?? (_bold = new Font(gridRequests.Font, FontStyle.Bold));
            }
            if (request.Id == selectedId)
            {
                row.Selected = true;
            }
        }

        btnOpenPage.Enabled = _pageUrl.Length > 0;
        // The empty-list text is only written when no busy, hint or error message already occupies
        // the label.
        if (gridRequests.Rows.Count == 0 && lblInfo.Text.Length == 0)
        {
            lblInfo.Text = chkShowAll.Checked
                ? L.T("Keine Anfragen.")
                : L.T("Keine offenen Anfragen.");
        }
        UpdateDetails();
    }

    private static string When(BookingRequestInfo request)
    {
        // Only the time of the end is shown, giving "ddd dd.MM.yyyy HH:mm–HH:mm"; both ends are
        // converted to local time first.
        return $"{request.StartUtc.ToLocalTime().ToString("ddd dd.MM.yyyy HH:mm", German)}–"
             + request.EndUtc.ToLocalTime().ToString("HH:mm", German);
    }

    private static string StatusText(BookingStatus status)
    {
        // Any status not matched earlier falls through to the last label.
        return status switch
        {
            BookingStatus.Pending => "offen",
            BookingStatus.Confirmed => L.T("bestätigt"),
            BookingStatus.Rejected => "abgelehnt",
            _ => L.T("zurückgezogen"),
        };
    }

    private void gridRequests_SelectionChanged(object sender, EventArgs e)
    {
        UpdateDetails();
    }

    private void UpdateDetails()
    {
        var request = Selected;
        if (request is null)
        {
            txtDetails.Text = string.Empty;
        }
        else
        {
            var lines = new List<string>
            {
                $"{request.TypeName}, {When(request)}",
                $"{request.CustomerName} <{request.CustomerEmail}>",
            };
            // The phone, message and answer lines appear only when they are non-empty.
            if (request.CustomerPhone.Length > 0)
            {
                lines.Add(L.T("Telefon: ") + request.CustomerPhone);
            }
            lines.Add(L.T("Eingegangen: ") + request.CreatedUtc.ToLocalTime().ToString("g", German));
            if (request.Message.Length > 0)
            {
                // The multiline TextBox breaks lines only at Environment.NewLine, so bare line
                // feeds are replaced.
                lines.Add(L.T("Nachricht: ") + request.Message.Replace("\n", Environment.NewLine));
            }
            if (request.DecisionNote.Length > 0)
            {
                lines.Add(L.T("Antwort: ") + request.DecisionNote.Replace("\n", Environment.NewLine));
            }
            txtDetails.Text = string.Join(Environment.NewLine, lines);
        }

        // Decisions stay disabled during a server call, so a second click cannot send another
        // request.
        var pending = request is not null && request.Status == BookingStatus.Pending && !_busy;
        btnConfirm.Enabled = pending;
        btnReject.Enabled = pending;
        txtNote.Enabled = pending;
    }

    private void SetBusy(bool busy, string text = "")
    {
        _busy = busy;
        UseWaitCursor = busy;
        btnRefresh.Enabled = !busy;
        lblInfo.Text = text;
        UpdateDetails();
    }

    private async void btnConfirm_Click(object sender, EventArgs e)
    {
        await DecideAsync(confirm: true);
    }

    private async void btnReject_Click(object sender, EventArgs e)
    {
        // Rejecting asks for confirmation first; confirming goes straight to DecideAsync.
        var request = Selected;
        if (request is null
            || !DialogHelper.Confirm(this,
                L.T("Die Anfrage von {0} ablehnen? {1} wird per Mail benachrichtigt.", request.CustomerName, request.CustomerName),
                Text))
        {
            return;
        }
        await DecideAsync(confirm: false);
    }

    private async Task DecideAsync(bool confirm)
    {
        if (_session is null || Selected is not { } request)
        {
            return;
        }

        SetBusy(true, confirm ? L.T("Wird bestätigt …") : L.T("Wird abgelehnt …"));
        try
        {
            // The note is trimmed, so a note of only whitespace is sent as an empty string.
            var result = await new BookingSync(_session).DecideAsync(request.Id, confirm, txtNote.Text.Trim());
            // The returned record is matched by Id; if none matches, the cached list is left
            // unchanged.
            int index = _requests.FindIndex(r => r.Id == result.Id);
            if (index >= 0)
            {
                _requests[index] = result;
            }
            // The note is cleared only on success, so the text survives a failed attempt.
            txtNote.Text = string.Empty;
            SetBusy(false, confirm
                ? L.T("Bestätigt – {0} wird benachrichtigt.", result.CustomerName)
                : L.T("Abgelehnt – {0} wird benachrichtigt.", result.CustomerName));
        }
        catch (Exception ex) when (ex is BookingApiException or HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            SetBusy(false);
            MessageBox.Show(this, ex is HttpRequestException or TaskCanceledException
                ? L.T("Der Terminserver ist nicht erreichbar: ") + ex.Message
                : ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Same guard as in ReloadAsync, because the dialog may have closed during the await.
        if (IsDisposed)
        {
            return;
        }
        Fill();
    }
}
