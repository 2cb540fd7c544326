/*
 * Collects meeting time proposals for a new mail and returns them as an HTML block. Enable gives
 * the new-mail form a provider that first asks the IxneVio bridge, and opens this dialog only when
 * the bridge returns no response at all. The dialog signs in to the Microsoft calendar once, loads
 * busy times off the UI thread, lets MeetingSlots generate free slots and shows them for ticking.
 * Proposal ids from the bridge go into a list that both the provider and the Sent handler capture;
 * the handler reports and empties that list after sending. Settings read at OK are kept in a
 * static field and preset in the next dialog.
 */
using System.Text.Json;
using WelnoTix.Localization;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient;

/// <summary>
/// Dialog für Terminvorschläge: liest die freien Zeiten im Kalender des gewählten Postfachs ein
/// — je nach Einstellungen (Dauer, Zeitfenster, Wochentage, Zeitraum, Puffer zum Umfeld) — und
/// fügt die angehakten davon als Vorschlagsblock in die Nachricht ein.
/// </summary>
public partial class MeetingSlotsDialog : Form
{
    // die zuletzt benutzten Einstellungen bleiben für den nächsten Dialog stehen
    private static MeetingSlotSettings _lastSettings = new();

    private readonly string? _email;
    /// <summary>
    /// Stays null until the first successful sign-in and is reset to null after any failed search,
    /// so the next search signs in again.
    /// </summary>
    private string? _token; // der Microsoft-Token, einmal geholt
    private string _accountName = string.Empty;
    /// <summary>
    /// Each search appends its results here and passes the list to Generate, so the list grows for
    /// the lifetime of this dialog instance.
    /// </summary>
    private List<CalendarSlot> _shown = new(); // schon vorgeschlagene Zeiten (sie kommen nicht zweimal)
    /// <summary>
    /// Blocks a second search from starting while one is running, whether it was started from Shown
    /// or from the button.
    /// </summary>
    private bool _searching;

    /// <summary>Das fertige HTML des Vorschlagsblocks, wenn der Dialog mit OK schließt.</summary>
    public string? Html { get; private set; }

    // ------------------------------------------------------------- Verdrahtung im NewMailForm

    /// <summary>
    /// Verdrahtet den Dialog im Neue-Nachricht-Fenster: der Knopf „Terminvorschläge…" holt die
    /// Vorschläge und trägt sie in die Nachricht ein, das Senden meldet und vergisst die Liste der Vorschläge.
    /// </summary>
    public static void Enable(NewMailForm form)
    {
        // fürs Buchen per E-Mail wird mitgezählt, welche Vorschläge in die Nachricht gekommen sind,
        // das Senden meldet die Nummern dem IxneVio
        var proposals = new List<string>();
        form.MeetingSuggestionProvider = async owner =>
        {
            // zuerst den IxneVio fragen; erreicht ihn die Brücke nicht, sucht der Dialog
            // selbst im Microsoft-Kalender
            var viaClient = await ProposeViaIxneVioAsync(owner, form, proposals);
            // Handled is also true when the bridge cancelled or reported an error, so the provider
            // returns null then without opening the dialog.
            if (viaClient.Handled) return viaClient.Html;
            using var dialog = new MeetingSlotsDialog(form.From?.Email);
            return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Html : null;
        };
        form.Sent += async (_, message) =>
        {
            if (proposals.Count == 0) return;
            // The ids are copied and the list is cleared before the await, so proposals added
            // while the report is running are kept for the next send.
            var toReport = proposals.ToList();
            proposals.Clear();
            // If the report fails, only a notice is shown; the ids are already gone from the list
            // and are not retried here.
            if (!await IxneVioLink.ReportSentAsync(message, toReport))
                MessageBox.Show(L.T("Der IxneVio läuft nicht. Die Terminvorschläge werden " +
                                    "beim nächsten Start des IxneVio eingetragen und die " +
                                    "Links zum Buchen erst dann freigeschaltet."),
                                L.T("Terminvorschläge"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        };
    }

    /// <summary>
    /// Fragt den IxneVio nach Terminvorschlägen. Handled ist wahr, wenn die Brücke eine Antwort
    /// geliefert hat — dann zählt ihr Ergebnis (Vorschlag, Abbruch oder Fehler), der Rückweg fällt weg.
    /// </summary>
    private static async Task<(bool Handled, string? Html)> ProposeViaIxneVioAsync(
        IWin32Window owner, NewMailForm form, List<string> proposals)
    {
        // The cursor is restored in finally, so the wait cursor disappears even when the request
        // throws.
        var previous = Cursor.Current;
        DcLinkResponse? response;
        try
        {
            Cursor.Current = Cursors.WaitCursor;
            response = await IxneVioLink.SendAsync(new DcLinkRequest
            {
                Command = "proposeMeeting",
                Subject = form.Subject,
                From = form.From?.Email ?? string.Empty,
                // die Empfänger aus dem Empfängerfeld
                To = DcLinkRecipient.From(form.ToRecipients)
            });
        }
        catch (Exception e) when (e is IOException or JsonException)
        {
            // IO and JSON failures become an error response, so they end in the warning below and
            // count as handled; other exceptions propagate to the caller.
            response = new DcLinkResponse { Error = e.Message };
        }
        finally
        {
            Cursor.Current = previous;
        }
        // A null response is the only case where the dialog opens as the fallback.
        if (response == null)
            return (false, null);
        if (response.Cancelled)
            return (true, null);
        if (!response.Ok)
        {
            MessageBox.Show(owner, L.T("Der IxneVio konnte die Terminvorschläge nicht erstellen:{0}{1}",
                                       Environment.NewLine, response.Error),
                            L.T("Terminvorschläge"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return (true, null);
        }
        // An empty id is not recorded, so nothing is reported for that proposal when the mail is
        // sent.
        if (response.ProposalId.Length > 0)
            proposals.Add(response.ProposalId);
        return (true, response.Html);
    }

    public MeetingSlotsDialog()
    {
        InitializeComponent();
        // mehrsprachig: die Texte der Oberfläche werden übersetzt
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
        Font = MailTheme.UiFont;
    }

    /// <summary>
    /// Chains to the parameterless constructor so controls, translation and font are set up before
    /// the stored settings are shown.
    /// </summary>
    public MeetingSlotsDialog(string? email) : this()
    {
        _email = email;
        ShowSettings(_lastSettings);
    }

    // ------------------------------------------------------------------ Aktionen

    private async void MeetingSlotsDialog_Shown(object? sender, EventArgs e)
    {
        // The search starts as soon as the dialog appears, without waiting for a click.
        await SearchAsync();
    }

    private async void btnSearch_Click(object? sender, EventArgs e)
    {
        await SearchAsync();
    }

    private async Task SearchAsync()
    {
        if (_searching)
            return;
        var settings = ReadSettings();
        if (settings.Days.Count == 0)
        {
            lblStatus.Text = L.T("Bitte mindestens einen Wochentag wählen.");
            return;
        }
        // Example: a window from 9 to 10 o'clock gives 60 minutes, so a duration of 90 is rejected
        // before any sign-in.
        if (settings.ToMinutes - settings.FromMinutes < settings.DurationMinutes)
        {
            lblStatus.Text = L.T("Das Zeitfenster ist kürzer als die Dauer.");
            return;
        }
        _searching = true;
        btnSearch.Enabled = false;
        btnOk.Enabled = false;
        UseWaitCursor = true;
        try
        {
            if (_token == null)
            {
                lblStatus.Text = L.T("Anmeldung an Microsoft 365...");
                var (signInToken, account) = await GraphCalendar.SignInAsync(this, _email);
                _token = signInToken;
                _accountName = account;
            }
            lblStatus.Text = L.T("Kalender wird gelesen...");
            var now = DateTime.Now;
            // Example: with StartDays 2 and RangeDays 14, start is midnight two days ahead, from
            // is midnight tomorrow, and to is midnight 17 days ahead. The busy window therefore
            // begins one day before the first possible day and ends one day after the range. A
            // negative StartDays counts as 0.
            var start = now.Date.AddDays(Math.Max(0, settings.StartDays));
            var from = start.AddDays(-1);
            var to = now.Date.AddDays(Math.Max(0, settings.StartDays) + settings.RangeDays + 1);
            // The token is copied to a local so the background task uses the value read here.
            var token = _token;
            var busy = await Task.Run(() => GraphCalendar.LoadBusyAsync(token!, from, to));
            var proposals = MeetingSlots.Generate(settings, busy, now, _shown);
            _shown = _shown.Concat(proposals).ToList();
            clbSlots.BeginUpdate();
            clbSlots.Items.Clear();
            // Every new slot is added already ticked, and the previous list is replaced rather
            // than extended.
            foreach (var slot in proposals)
                clbSlots.Items.Add(new SlotItem(slot), true);
            clbSlots.EndUpdate();
            lblStatus.Text = proposals.Count == 0
                ? L.T("Im gewählten Zeitraum ist nichts frei ({0}).", _accountName)
                : L.T("Freie Zeiten aus dem Kalender von {0}.", _accountName);
            // The sign-in hint is appended to whichever status text was set above.
            var reason = GraphCalendar.LastInteractiveReason;
            if (reason != null)
                lblStatus.Text += " " + L.T("Anmeldung im Browser nötig: {0}", reason);
        }
        catch (Exception e)
        {
            _token = null;
            lblStatus.Text = L.T("Die Terminvorschläge konnten nicht ermittelt werden.");
            MessageBox.Show(this, e.Message, L.T("Terminvorschläge"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            // Runs after success and after failure, so the buttons are always enabled again.
            _searching = false;
            UseWaitCursor = false;
            btnSearch.Enabled = true;
            btnOk.Enabled = true;
        }
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // The chosen slots are sorted by start, whatever order the list shows.
        var chosen = clbSlots.CheckedItems.OfType<SlotItem>()
            .Select(x => x.Slot).OrderBy(x => x.Start).ToList();
        if (chosen.Count == 0)
        {
            MessageBox.Show(this, L.T("Bitte mindestens einen Vorschlag anhaken."),
                L.T("Terminvorschläge"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        var settings = ReadSettings();
        // Settings are kept only when the dialog closes with OK; a cancelled dialog leaves the
        // previous settings in place.
        _lastSettings = settings;
        Html = MeetingSlots.ToHtml(chosen, settings.IntroText, settings.Location, settings.OutroText);
        DialogResult = DialogResult.OK;
        Close();
    }

    // ------------------------------------------------------------ Einstellungen

    private void ShowSettings(MeetingSlotSettings settings)
    {
        // Every stored value is clamped to the control's range, because setting
        // NumericUpDown.Value outside Minimum and Maximum throws. Minutes are divided by 60 and
        // truncated to hours, for example 570 becomes 9.
        numDuration.Value = Math.Clamp(settings.DurationMinutes, (int)numDuration.Minimum, (int)numDuration.Maximum);
        numFromHour.Value = Math.Clamp(settings.FromMinutes / 60, (int)numFromHour.Minimum, (int)numFromHour.Maximum);
        numToHour.Value = Math.Clamp(settings.ToMinutes / 60, (int)numToHour.Minimum, (int)numToHour.Maximum);
        foreach (var (box, day) in DayBoxes())
            box.Checked = settings.Days.Contains(day);
        numStartDays.Value = Math.Clamp(settings.StartDays, (int)numStartDays.Minimum, (int)numStartDays.Maximum);
        numRangeDays.Value = Math.Clamp(settings.RangeDays, (int)numRangeDays.Minimum, (int)numRangeDays.Maximum);
        numCount.Value = Math.Clamp(settings.Count, (int)numCount.Minimum, (int)numCount.Maximum);
        numBefore.Value = Math.Clamp(settings.BeforeMinutes, (int)numBefore.Minimum, (int)numBefore.Maximum);
        numAfter.Value = Math.Clamp(settings.AfterMinutes, (int)numAfter.Minimum, (int)numAfter.Maximum);
        cmbLocation.Text = settings.Location;
        txtIntro.Text = settings.IntroText;
        txtOutro.Text = settings.OutroText;
    }

    /// <summary>
    /// The hour fields are turned back into minutes, for example 17 becomes 1020, so any minutes
    /// within an hour from older settings are lost.
    /// </summary>
    private MeetingSlotSettings ReadSettings() => new()
    {
        DurationMinutes = (int)numDuration.Value,
        FromMinutes = (int)numFromHour.Value * 60,
        ToMinutes = (int)numToHour.Value * 60,
        Days = DayBoxes().Where(x => x.Box.Checked).Select(x => x.Day).ToList(),
        StartDays = (int)numStartDays.Value,
        RangeDays = (int)numRangeDays.Value,
        Count = (int)numCount.Value,
        BeforeMinutes = (int)numBefore.Value,
        AfterMinutes = (int)numAfter.Value,
        Location = cmbLocation.Text.Trim(),
        IntroText = txtIntro.Text,
        OutroText = txtOutro.Text
    };

    /// <summary>
    /// Pairs each checkbox with its weekday in a fixed Monday to Sunday order, used both for
    /// reading and for presetting the days.
    /// </summary>
    private IEnumerable<(CheckBox Box, DayOfWeek Day)> DayBoxes()
    {
        yield return (chkMonday, DayOfWeek.Monday);
        yield return (chkTuesday, DayOfWeek.Tuesday);
        yield return (chkWednesday, DayOfWeek.Wednesday);
        yield return (chkThursday, DayOfWeek.Thursday);
        yield return (chkFriday, DayOfWeek.Friday);
        yield return (chkSaturday, DayOfWeek.Saturday);
        yield return (chkSunday, DayOfWeek.Sunday);
    }

    // ----------------------------------------------------------------- Aufräumen
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>Ein Eintrag der Vorschlagsliste; zeigt die Zeit lesbar formatiert.</summary>
    private sealed record SlotItem(CalendarSlot Slot)
    {
        /// <summary>
        /// The checked list box shows this text, so the display format comes entirely from
        /// MeetingSlots.Format.
        /// </summary>
        public override string ToString() => MeetingSlots.Format(Slot);
    }
}
