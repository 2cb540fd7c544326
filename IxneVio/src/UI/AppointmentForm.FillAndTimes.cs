/*
 * Loads the edited event into the form's controls, converts between the date/time pickers and
 * start/end values, and tracks whether anything has changed. FillFromEvent and SetPickers set the
 * pickers while _loading is true, so the picker change handlers do not react to programmatic
 * updates. _duration is the state those handlers share: moving the start shifts the end by it, and
 * editing the end recomputes it. UpdateMode derives enabled, visible and info-text state from
 * whether the event is received, new, or part of a series. The "more calendars" menu is rebuilt on
 * each click and keeps _extraCalendars in dropdown order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.Winform;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>Formular zum Bearbeiten eines Termins bzw. einer Besprechung.</summary>
    public partial class AppointmentForm : Form
    {
        /// <summary>
        /// Returns the bare address when the name is blank or equal to it. Names containing list or
        /// angle-bracket characters are quoted, with inner double quotes turned into single ones;
        /// for example "Doe, Jane" with x@y becomes "\"Doe, Jane\" &lt;x@y&gt;".
        /// </summary>
        private static string FormatAddress(string name, string address)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Equals(address, StringComparison.OrdinalIgnoreCase))
                return address;
            if (name.IndexOfAny([',', ';', '"', '<', '>']) >= 0)
                return $"\"{name.Replace("\"", "'")}\" <{address}>";
            return $"{name} <{address}>";
        }

        /// <summary>
        /// Assumes _event is set; every control is written from it, and attendee names are recorded
        /// in _names before the list is rendered.
        /// </summary>
        private void FillFromEvent()
        {
            var e = _event;
            txtSubject.Text = e.Subject;
            cboLocation.Text = e.Location;
            // Clamping keeps an enum value beyond the combo's item count from throwing; it selects
            // the last item instead.
            cboOnline.SelectedIndex = Math.Clamp((int)e.OnlineMeetingProvider, 0, cboOnline.Items.Count - 1);
            txtOnlineUrl.Text = e.OnlineMeetingUrl;
            foreach (var p in e.Attendees.Where(a => a.Name.Length > 0))
                _names[p.Address] = p.Name;
            RenderAttendees(e.Attendees, false);
            chkAllDay.Checked = e.AllDay;
            var start = LocalOf(e.StartUtc, e.AllDay);
            var end = LocalOf(e.EndUtc, e.AllDay);
            // All-day ends are exclusive midnights, so an end not after the start is widened to
            // one day, while a timed end before the start collapses to zero length.
            if (e.AllDay && end <= start)
                end = start.AddDays(1);
            if (!e.AllDay && end < start)
                end = start;
            SetPickers(start, end, e.AllDay);
            _duration = end - start;
            UpdateTimeVisibility();
            cboShowAs.SelectedIndex = Math.Clamp((int)e.ShowAs, 0, cboShowAs.Items.Count - 1);
            // A reminder value not offered yet is appended to both _reminderValues and the combo,
            // so the two stay index-parallel; for example 45 minutes becomes a new last entry. A
            // missing reminder with no match falls back to index 0.
            var idx = _reminderValues.IndexOf(e.ReminderMinutes);
            if (idx < 0 && e.ReminderMinutes.HasValue)
            {
                _reminderValues.Add(e.ReminderMinutes);
                cboReminder.Items.Add(ReminderText(e.ReminderMinutes.Value));
                idx = _reminderValues.Count - 1;
            }
            cboReminder.SelectedIndex = Math.Max(0, idx);
            // The pattern and its DaysOfWeek list are copied, so recurrence edits in the form do
            // not touch _event until it is saved.
            _recurrence = ClonePattern(e.Recurrence);
            lnkRecurrence.Text = RecurrenceExpander.Describe(_recurrence);
            btnPrivate.Checked = e.IsPrivate;
            btnHigh.Checked = e.Importance == Importance.High;
            btnLow.Checked = e.Importance == Importance.Low;
            _categories = e.Categories.ToList();
            UpdateCategoryLabel();
        }

        /// <summary>
        /// Whole days take precedence over whole hours, and 0 falls through to minutes: 2880 gives
        /// 2 days, 120 gives 2 hours, 90 gives 90 minutes.
        /// </summary>
        private static string ReminderText(int minutes)
            => minutes % 1440 == 0 && minutes > 0 ? L.T("{0} Tag(e)", minutes / 1440)
             : minutes % 60 == 0 && minutes > 0 ? $"{minutes / 60} Stunde(n)"
             : L.T("{0} Minuten", minutes);

        /// <summary>
        /// Null stays null; DaysOfWeek is copied into a new list rather than shared.
        /// </summary>
        private static RecurrencePattern ClonePattern(RecurrencePattern p)
            => p == null ? null : new RecurrencePattern
            {
                Frequency = p.Frequency,
                Interval = p.Interval,
                DaysOfWeek = p.DaysOfWeek.ToList(),
                DayOfMonth = p.DayOfMonth,
                Month = p.Month,
                EndDate = p.EndDate,
                Count = p.Count,
            };

        /// <summary>
        /// Raises _loading so the picker handlers ignore these assignments, then restores the
        /// previous value so a call nested inside another loading phase does not end it early.
        /// </summary>
        private void SetPickers(DateTime start, DateTime end, bool allDay)
        {
            var wasLoading = _loading;
            _loading = true;
            dtpStartDate.Value = start.Date;
            // The time pickers carry only the time of day, placed on today's date.
            dtpStartTime.Value = DateTime.Today.Add(start.TimeOfDay);
            // For all-day events the exclusive end is shown as the last included day: start Monday
            // and end Wednesday 00:00 display as Monday to Tuesday. An all-day end not after the
            // start shows the start date.
            var endDate = allDay && end > start ? end.AddDays(-1) : (allDay ? start : end);
            dtpEndDate.Value = endDate.Date;
            dtpEndTime.Value = DateTime.Today.Add(end.TimeOfDay);
            _loading = wasLoading;
        }

        /// <summary>
        /// Seconds are dropped; all-day starts are midnight of the start date.
        /// </summary>
        private DateTime GetStart()
            => chkAllDay.Checked ? dtpStartDate.Value.Date : dtpStartDate.Value.Date + new TimeSpan(dtpStartTime.Value.Hour, dtpStartTime.Value.Minute, 0);

        /// <summary>
        /// All-day ends add one day to the end picker's date, the inverse of the subtraction in
        /// SetPickers.
        /// </summary>
        private DateTime GetEnd()
            => chkAllDay.Checked ? dtpEndDate.Value.Date.AddDays(1) : dtpEndDate.Value.Date + new TimeSpan(dtpEndTime.Value.Hour, dtpEndTime.Value.Minute, 0);

        private void UpdateTimeVisibility()
            => dtpStartTime.Visible = dtpEndTime.Visible = !chkAllDay.Checked;

        private void UpdateCategoryLabel()
        {
            // The label's colour comes from the first category, matched case-insensitively against
            // _allCategories; no match or no categories uses the theme's text colour.
            lblCategoryList.Text = _categories.Count == 0 ? L.T("Keine") : string.Join(", ", _categories);
            var first = _categories.Count > 0 ? _allCategories.FirstOrDefault(c => c.Name.Equals(_categories[0], StringComparison.OrdinalIgnoreCase)) : null;
            lblCategoryList.ForeColor = first != null ? Theme.FromArgbInt(first.Color) : Theme.Text;
        }

        private static string ResponseText(AttendeeResponse r) => r switch
        {
            AttendeeResponse.Accepted => "angenommen",
            AttendeeResponse.Tentative => L.T("mit Vorbehalt angenommen"),
            AttendeeResponse.Declined => "abgelehnt",
            _ => L.T("noch nicht beantwortet"),
        };

        /// <summary>
        /// Received events make the attendee fields read-only and show the response group. Times
        /// are editable only as TimesEditable allows.
        /// </summary>
        private void UpdateMode()
        {
            var received = IsReceived;
            UpdateInvitationButtons();
            grpRespond.Visible = received;
            btnAccept.Checked = received && _event.MyResponse == AttendeeResponse.Accepted;
            btnTentative.Checked = received && _event.MyResponse == AttendeeResponse.Tentative;
            btnDecline.Checked = received && _event.MyResponse == AttendeeResponse.Declined;
            btnDelete.Text = _isNew ? L.T("Verwerfen") : L.T("Löschen");
            txtAttendees.ReadOnly = txtOptional.ReadOnly = received;
            btnRecurrence.Enabled = lnkRecurrence.Enabled = CanRecur;
            var timesEditable = TimesEditable;
            dtpStartDate.Enabled = dtpStartTime.Enabled = dtpEndDate.Enabled = dtpEndTime.Enabled = chkAllDay.Enabled = timesEditable;
            cboCalendar.Enabled = _isNew;
            chkAllCalendars.Visible = _isNew && _calendarChoices.Any(c => !c.Folder.IsVisible);
            // When the all-calendars checkbox is shown it sits right-aligned against the link, and
            // the calendar combo is narrowed to end 6 pixels before it.
            var linkRight = lnkMoreCalendars.Right;
            if (chkAllCalendars.Visible)
            {
                chkAllCalendars.Left = linkRight - chkAllCalendars.Width;
                linkRight = chkAllCalendars.Left - 6;
            }
            cboCalendar.Width = linkRight - cboCalendar.Left;
            lnkMoreCalendars.Visible = _isNew && MoreCalendarChoices().Any();
            UpdateMoreCalendarsText();
            UpdateOnline();
            // The first matching case wins: received invitation, series opened from an occurrence,
            // series, single occurrence, then an existing meeting with its accepted and declined
            // counts. The info panel is hidden when none applies.
            string info = null;
            if (received)
            {
                var organizer = _event.OrganizerName.Length > 0 ? _event.OrganizerName : _event.OrganizerAddress;
                info = L.T("Einladung von {0}. Ihre Antwort: {1}.", organizer, ResponseText(_event.MyResponse));
            }
            else if (_mode == AppointmentEditMode.Series && _event.IsOccurrence)
                info = L.T("Sie bearbeiten die ganze Serie. Beginn, Ende und Wiederholung der Serie können hier nicht geändert werden.");
            else if (_mode == AppointmentEditMode.Series)
                info = L.T("Sie bearbeiten die ganze Serie.");
            else if (_mode == AppointmentEditMode.Occurrence)
                info = L.T("Sie bearbeiten nur dieses Vorkommen der Serie.");
            else if (!_isNew && _event.Attendees.Count > 0)
            {
                var accepted = _event.Attendees.Count(a => a.Response == AttendeeResponse.Accepted);
                var declined = _event.Attendees.Count(a => a.Response == AttendeeResponse.Declined);
                info = L.T("Besprechung mit {0} Teilnehmer(n): {1} angenommen, {2} abgelehnt.", _event.Attendees.Count, accepted, declined);
            }
            lblInfo.Text = info ?? string.Empty;
            pnlInfo.Visible = info != null;
            UpdateTitle();
        }

        private void UpdateTitle()
        {
            var subject = string.IsNullOrWhiteSpace(txtSubject.Text) ? L.T("Unbenannt") : txtSubject.Text.Trim();
            Text = subject + (HasAttendees ? L.T(" – Besprechung") : L.T(" – Termin"));
        }

        // ------------------------------------------------------------------ meeting mode
        private bool MeetByApi => _host != null && MeetingApi.IsConfigured(SelectedOnline, _host.App.Settings);

        private bool MeetAutomatic => MeetByGoogle || MeetByApi;

        /// <summary>
        /// Whitespace and stray semicolons do not count as attendees; " ; " trims to an empty
        /// string.
        /// </summary>
        private bool HasAttendees => txtAttendees.Text.Trim().Trim(';').Trim().Length > 0
            || txtOptional.Text.Trim().Trim(';').Trim().Length > 0;

        /// <summary>
        /// Invitations are sent only for new events with attendees that were not received from
        /// someone else.
        /// </summary>
        private bool SendsInvitation => _isNew && HasAttendees && !IsReceived;

        private void UpdateInvitationButtons()
        {
            var send = SendsInvitation;
            btnSaveClose.Text = send ? L.T("Senden") : L.T("Speichern && schließen");
            btnSaveClose.Icon = send ? MailIcon.Send : MailIcon.Save;
            toolTip.SetToolTip(btnSaveClose, send
                ? L.T("Speichern, Einladung an die Teilnehmer senden und schließen")
                : L.T("Speichern und schließen (Strg+S speichert ohne zu schließen)"));
            // The invite button and its group appear only while there are no attendees and the
            // event is not received.
            btnInvite.Visible = !HasAttendees && !IsReceived;
            grpInvite.Visible = btnInvite.Visible;
        }

        /// <summary>
        /// Fields are joined with the unit separator so adjacent values cannot run together;
        /// IsDirty compares the result with the stored _snapshot. The recurrence text carries its
        /// frequency so that a change of frequency shows up as an edit.
        /// </summary>
        private string Snapshot()
        {
            const string sep = "\x1f";
            return string.Join(sep,
                txtSubject.Text,
                cboLocation.Text,
                cboOnline.SelectedIndex,
                txtOnlineUrl.Text,
                txtAttendees.Text,
                txtOptional.Text,
                chkAllDay.Checked,
                GetStart().Ticks,
                GetEnd().Ticks,
                cboShowAs.SelectedIndex,
                cboReminder.SelectedIndex,
                btnPrivate.Checked,
                btnHigh.Checked,
                btnLow.Checked,
                string.Join(",", _categories),
                _bodyEdits,
                RecurrenceExpander.Describe(_recurrence) + (_recurrence?.Frequency ?? 0),
                (cboCalendar.SelectedItem as CalendarChoice)?.Folder.Id ?? string.Empty,
                string.Join(",", _extraCalendars.Select(c => c.Folder.Id)));
        }

        /// <summary>Snapshot der Termin-Parameter, für die ein Online-Besprechungslink von einem Anbieter
        /// entsteht bzw. entstehen kann.</summary>
        private string MeetingSnapshot()
            => string.Join("\x1f", txtSubject.Text.Trim(), cboLocation.Text.Trim(), cboOnline.SelectedIndex, txtOnlineUrl.Text.Trim(),
                txtAttendees.Text.Trim(), txtOptional.Text.Trim(),
                chkAllDay.Checked, GetStart().Ticks, GetEnd().Ticks, _bodyEdits,
                RecurrenceExpander.Describe(_recurrence) + (_recurrence?.Frequency ?? 0));

        /// <summary>
        /// Never dirty while loading or without a host, so programmatic filling does not count as
        /// an edit.
        /// </summary>
        private bool IsDirty => !_loading && _host != null && Snapshot() != _snapshot;

        private void txtSubject_TextChanged(object sender, EventArgs e) => UpdateTitle();

        private void dtpStart_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            var start = GetStart();
            // Keeps the current length: moving a 09:00–10:00 start to 11:00 moves the end to
            // 12:00.
            SetPickers(start, start + _duration, chkAllDay.Checked);
        }

        private void dtpEnd_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            var d = GetEnd() - GetStart();
            // A negative span leaves _duration unchanged, so a later start change restores the
            // previous length.
            if (d >= TimeSpan.Zero) _duration = d;
        }

        private void chkAllDay_CheckedChanged(object sender, EventArgs e)
        {
            // Visibility follows the checkbox even while loading; only the value adjustments below
            // are skipped.
            UpdateTimeVisibility();
            if (_loading) return;
            var day = dtpStartDate.Value.Date;
            if (chkAllDay.Checked)
            {
                // An end date before the start counts as the start day; the duration covers whole
                // days including the end date.
                var end = dtpEndDate.Value.Date < day ? day : dtpEndDate.Value.Date;
                _duration = end.AddDays(1) - day;
                // ShowAs index 2 is switched to index 0 when turning all-day on, and back when
                // turning it off.
                if (cboShowAs.SelectedIndex == 2) cboShowAs.SelectedIndex = 0;
            }
            else
            {
                var start = GetStart();
                // A midnight start is moved to the configured workday start hour, or 8 without a
                // host, with _loading raised so dtpStart_ValueChanged does not react.
                if (start.TimeOfDay == TimeSpan.Zero)
                {
                    start = day.AddHours(_host?.Options.WorkDayStartHour ?? 8);
                    var was = _loading;
                    _loading = true;
                    dtpStartTime.Value = DateTime.Today.Add(start.TimeOfDay);
                    _loading = was;
                }
                var end = GetEnd();
                // The existing span is kept only if positive and under 24 hours; otherwise the
                // configured default length is used, at least 5 minutes and 30 without a host.
                _duration = end > start && (end - start).TotalHours < 24
                    ? end - start
                    : TimeSpan.FromMinutes(Math.Max(5, _host?.Options.DefaultAppointmentMinutes ?? 30));
                SetPickers(start, start + _duration, false);
                if (cboShowAs.SelectedIndex == 0) cboShowAs.SelectedIndex = 2;
            }
        }

        private void cboCalendar_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only new events can change calendar; the new primary calendar is dropped from the
            // extra calendars so it is not listed twice.
            if (cboCalendar.SelectedItem is CalendarChoice c && _isNew)
            {
                _remote = c.Remote;
                _extraCalendars.Remove(c);
                if (!_loading) UpdateMode();
            }
        }

        private void UpdateMoreCalendarsText()
        {
            lnkMoreCalendars.Text = _extraCalendars.Count == 0 ? L.T("Auch in weiteren Kalendern eintragen…")
                : L.T("Auch in: ") + string.Join(", ", _extraCalendars.Select(c => c.Folder.Name));
            toolTip.SetToolTip(lnkMoreCalendars, _extraCalendars.Count == 0
                ? L.T("Den neuen Termin zusätzlich in weitere Kalender eintragen")
                : L.T("Zusätzlich eingetragen in:\n") + string.Join("\n", _extraCalendars.Select(c => c.Text)));
        }

        /// <summary>
        /// Offers every writable calendar except the one selected as primary.
        /// </summary>
        private IEnumerable<CalendarChoice> MoreCalendarChoices()
            => _calendarChoices.Where(c => c != cboCalendar.SelectedItem && !c.Folder.ReadOnly);

        private void lnkMoreCalendars_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The menu is rebuilt on every click, so the old items are disposed first.
            foreach (var old in cmsMoreCalendars.Items.Cast<ToolStripItem>().ToList()) old.Dispose();
            cmsMoreCalendars.Items.Clear();
            var choices = MoreCalendarChoices().ToList();
            // Hidden calendars are offered when the user asked for all of them or when no visible
            // calendar is available.
            var showAll = _moreCalendarsAll || !choices.Any(c => c.Folder.IsVisible);
            // The "all calendars" toggle is offered only when the choices mix hidden and visible
            // calendars.
            if (choices.Any(c => !c.Folder.IsVisible) && choices.Any(c => c.Folder.IsVisible))
            {
                var item = new ToolStripMenuItem(L.T("Alle Kalender")) { CheckOnClick = true, Checked = showAll };
                item.ToolTipText = L.T("Auch die Kalender anbieten, die in der Kalenderansicht ausgeblendet sind");
                item.CheckedChanged += MoreCalendarsAll_CheckedChanged;
                cmsMoreCalendars.Items.Add(item);
                cmsMoreCalendars.Items.Add(new ToolStripSeparator());
            }
            foreach (var c in choices)
            {
                var item = new ToolStripMenuItem(c.Text) { CheckOnClick = true, Checked = _extraCalendars.Contains(c), Tag = c };
                item.Visible = showAll || c.Folder.IsVisible || item.Checked; // an explicit selection stays
                item.CheckedChanged += MoreCalendarItem_CheckedChanged;
                cmsMoreCalendars.Items.Add(item);
            }
            cmsMoreCalendars.Show(lnkMoreCalendars, new Point(0, lnkMoreCalendars.Height));
        }

        private void MoreCalendarsAll_CheckedChanged(object sender, EventArgs e)
        {
            // Recomputes visibility of the calendar items without rebuilding the menu; the toggle
            // item has no CalendarChoice tag and is skipped.
            if (sender is not ToolStripMenuItem all) return;
            _moreCalendarsAll = all.Checked;
            foreach (var item in cmsMoreCalendars.Items.OfType<ToolStripMenuItem>())
            {
                if (item.Tag is not CalendarChoice c) continue; // the „Alle Kalender" item itself
                item.Visible = _moreCalendarsAll || c.Folder.IsVisible || item.Checked;
            }
        }

        private void MoreCalendarItem_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem item || item.Tag is not CalendarChoice c) return;
            // Removing first keeps a re-checked calendar from being added twice; the list is then
            // sorted by each calendar's position in _calendarChoices.
            _extraCalendars.Remove(c);
            if (item.Checked)
            {
                _extraCalendars.Add(c);
                var order = _calendarChoices; // keep the dropdown order when re-adding
                _extraCalendars.Sort((a, b) => order.IndexOf(a).CompareTo(order.IndexOf(b)));
            }
            UpdateMoreCalendarsText();
        }
    }
}
