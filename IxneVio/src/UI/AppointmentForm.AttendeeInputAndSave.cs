/*
 * Turns the two attendee text boxes of the appointment dialog into Attendee objects and back, and
 * saves the appointment. Typing restarts suggestTimer; each tick asks the session for address
 * suggestions and shows them in lstSuggest under the active box, where keys or a click accept one.
 * Parsing resolves bare display names through _shown and the _names cache, and rendering writes
 * them back as short names where that stays unambiguous. While text is written from code, _loading
 * is set so that txtAttendees_TextChanged ignores the change. SaveAsync validates the input,
 * copies the controls into _event, saves it either as a changed occurrence or through
 * CalendarCopies, sends an invitation or update if needed, and then resets the snapshots.
 */
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Termin-Dialog.</summary>
public partial class AppointmentForm
{
    #region Teilnehmer: Anzeige, Eingabe, Namen

    /// <summary>
    /// Listet Teilnehmer in einem Eingabefeld auf. trailingSeparator: nach den Adressen
    /// ein Trennzeichen anhängen, damit die Eingabe weitergehen kann. Alle Adressen stehen
    /// mit ihrem Status im Tooltip.
    /// </summary>
    private void RenderAttendees(TextBox box, IEnumerable<Attendee> attendees, bool trailingSeparator)
    {
        var parts = new List<string>();
        var statuses = new List<string>();
        foreach (var a in attendees)
        {
            // The attendee's own name is used first, then the cached name for its address, and
            // CleanName is applied to either.
            var name = CleanName(a.Name.Length > 0 ? a.Name : _names.GetValueOrDefault(a.Address, string.Empty));
            // Each tooltip line reads "Name <address>", or just the address if there is no name,
            // followed by " – " and the response text unless the response is None.
            statuses.Add((name.Length > 0 ? $"{name} <{a.Address}>" : a.Address)
                + (a.Response == AttendeeResponse.None ? string.Empty : " – " + ResponseText(a.Response)));
            // With no name, or a name equal to the address, the bare address is shown.
            if (name.Length == 0 || name.Equals(a.Address, StringComparison.OrdinalIgnoreCase))
                parts.Add(a.Address);
            else if (_shown.TryGetValue(name, out var prevAddress) && !prevAddress.Equals(a.Address, StringComparison.OrdinalIgnoreCase))
                parts.Add(FormatAddress(name, a.Address));
            else
            {
                // A new name, or one already bound to this same address, is shown alone and
                // remembered so ParseAttendees can map it back. A name already shown for a
                // different address takes the full form above, which keeps two people who share a
                // name apart.
                _shown[name] = a.Address;
                parts.Add(name);
            }
        }
        var text = string.Join("; ", parts) + (trailingSeparator && parts.Count > 0 ? "; " : string.Empty);
        // The text is written only when it differs, so the caret and TextChanged are left alone
        // when nothing changed.
        if (box.Text != text)
        {
            // The previous _loading value is restored instead of cleared, so a caller that already
            // set it keeps it set after this call.
            var loading = _loading;
            _loading = true;
            box.Text = text;
            box.SelectionStart = text.Length;
            _loading = loading;
        }
        // The tooltip is refreshed even when the text stayed the same, because response states can
        // change without the text changing.
        toolTip.SetToolTip(box, string.Join(Environment.NewLine, statuses));
    }

    /// <summary>Sucht Namen zu Adressen ohne Namen über die Adressvorschläge.</summary>
    private async Task LookupNamesAsync(IEnumerable<string> addresses)
    {
        if (_host == null) return;
        // Only addresses not yet in _names are looked up, each once regardless of case. ToList
        // fixes the list before _names is written inside the loop.
        foreach (var address in addresses.Where(a => !_names.ContainsKey(a)).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
        {
            try
            {
                // From at most five suggestions, the first one with exactly this address (ignoring
                // case) and a non-blank name wins. A failed lookup is logged, and the loop goes on
                // to the next address.
                var hit = (await _host.Session.Items.SuggestAddressesAsync(address, 5))
                    .FirstOrDefault(s => s.Address.Equals(address, StringComparison.OrdinalIgnoreCase) && s.Name.Trim().Length > 0);
                if (hit != null) _names[address] = hit.Name.Trim();
            }
            catch (Exception ex) { Log.Error("Teilnehmername suchen", ex); }
        }
    }

    /// <summary>Feld verlassen: Teilnehmer erhalten ihre Namen angehängt.</summary>
    private async Task NormalizeAttendeesAsync()
    {
        if (txtAttendees.ReadOnly) return;
        var attendees = ParseAttendees(out var invalid);
        // If any entry is invalid, the text stays exactly as typed.
        if (invalid.Count > 0) return;
        // Both fields are joined with a control character so that any edit made during the await
        // below can be detected.
        var before = txtAttendees.Text + "\x1f" + txtOptional.Text;
        await LookupNamesAsync(attendees.Where(a => a.Name.Length == 0).Select(a => a.Address));
        // Focus back in either field also counts as ongoing input.
        if (txtAttendees.Text + "\x1f" + txtOptional.Text != before || txtAttendees.Focused || txtOptional.Focused) return; // Tipperei nicht überschreiben
        RenderAttendees(attendees, false);
    }

    /// <summary>Alle Adressen beider Felder; ungültige Einträge landen in invalid.</summary>
    private List<Attendee> ParseAttendees(out List<string> invalid)
    {
        invalid = new List<string>();
        var result = new List<Attendee>();
        // The required field is parsed first. Because duplicates are skipped later, an address in
        // both fields ends up as required.
        ParseAttendees(txtAttendees, true, result, invalid);
        ParseAttendees(txtOptional, false, result, invalid);
        return result;
    }

    /// <summary>
    /// Appends the entries of one box to result, and adds each token that cannot be read as an
    /// address to invalid.
    /// </summary>
    private void ParseAttendees(TextBox box, bool required, List<Attendee> result, List<string> invalid)
    {
        var tokens = new List<string>();
        foreach (var token in box.Text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!token.Contains('<') && !token.Contains('"') && token.Count(c => c == '@') > 1)
                tokens.AddRange(token.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            else
                tokens.Add(token);
        }
        foreach (var token in tokens)
        {
            var shownName = token.Trim('"', ' ');
            // The address comes from _shown first, then from the first cached name that matches
            // after CleanName, ignoring case. With no match, the default pair has a null Key.
            var knownAddress = _shown.GetValueOrDefault(shownName)
                ?? _names.FirstOrDefault(n => CleanName(n.Value).Equals(shownName, StringComparison.OrdinalIgnoreCase)).Key;
            MailboxAddress mailbox;
            // A bare name with a known address is built directly. Anything else must parse with
            // MimeKit and contain '@', or it lands in invalid.
            if (!shownName.Contains('@') && knownAddress != null)
                mailbox = new MailboxAddress(shownName, knownAddress);
            else if (!MailboxAddress.TryParse(token, out mailbox) || !mailbox.Address.Contains('@'))
            {
                invalid.Add(token);
                continue;
            }
            // Names typed together with an address update the cache.
            if (!string.IsNullOrWhiteSpace(mailbox.Name))
                _names[mailbox.Address] = mailbox.Name.Trim();
            if (!result.Any(a => a.Address.Equals(mailbox.Address, StringComparison.OrdinalIgnoreCase)))
            {
                // The attendee from the stored event supplies the name fallback and keeps its
                // earlier response.
                var old = _event.Attendees.FirstOrDefault(a => a.Address.Equals(mailbox.Address, StringComparison.OrdinalIgnoreCase));
                result.Add(new Attendee
                {
                    Name = !string.IsNullOrWhiteSpace(mailbox.Name) ? mailbox.Name : (old?.Name ?? string.Empty),
                    Address = mailbox.Address,
                    Required = required,
                    Response = old?.Response ?? AttendeeResponse.None
                });
            }
        }
    }
    #endregion

    #region Teilnehmer: Vorschlagsliste
    private string CurrentToken()
    {
        var text = _attendeeBox.Text;
        var separator = text.LastIndexOf(';');
        // Returns the trimmed text after the last ';', for example "bo" for "Anna; bo".
        return (separator >= 0 ? text[(separator + 1)..] : text).Trim();
    }

    private void txtAttendees_TextChanged(object sender, EventArgs e)
    {
        if (_loading || txtAttendees.ReadOnly) return;
        // Both boxes share this handler, so _attendeeBox records the one that was typed in last.
        if (sender is TextBox box) _attendeeBox = box;
        UpdateInvitationButtons();
        UpdateTitle();
        suggestTimer.Stop();
        // Stop followed by Start delays the search until typing pauses.
        suggestTimer.Start();
    }

    private async void suggestTimer_Tick(object sender, EventArgs e)
    {
        suggestTimer.Stop();
        if (_host == null) return;
        var token = CurrentToken();
        // Fewer than two characters, or a finished "Name <address>" entry, hides the list instead
        // of searching.
        if (token.Length < 2 || (token.Contains('@') && token.EndsWith('>')))
        {
            lstSuggest.Visible = false;
            return;
        }
        // Every tick raises the counter, so the result of an older, slower query is dropped when
        // it arrives.
        var version = ++_suggestVersion;
        try
        {
            var suggestions = await _host.Session.Items.SuggestAddressesAsync(token, 10);
            var box = _attendeeBox;
            if (version != _suggestVersion || !box.Focused) return; // inzwischen weitergetippt
            lstSuggest.Items.Clear();
            _suggestions = suggestions;
            foreach (var s in suggestions)
                lstSuggest.Items.Add(FormatAddress(s.Name, s.Address));
            if (lstSuggest.Items.Count == 0)
            {
                lstSuggest.Visible = false;
                return;
            }
            // The point just below the box is converted from the coordinates of the box's parent
            // into form coordinates.
            var screen = box.Parent.PointToScreen(new Point(box.Left, box.Bottom + 1));
            lstSuggest.Location = PointToClient(screen);
            // The width is half the box but at least 300, and never wider than the box: 800 gives
            // 400, and 250 gives 250.
            lstSuggest.Width = Math.Min(box.Width, Math.Max(300, box.Width / 2));
            // At most eight rows are visible, plus 4 pixels for the border.
            lstSuggest.Height = Math.Min(8, lstSuggest.Items.Count) * lstSuggest.ItemHeight + 4;
            // The first entry is preselected so that Enter or Tab accepts it at once.
            lstSuggest.SelectedIndex = 0;
            lstSuggest.Visible = true;
            lstSuggest.BringToFront();
        }
        catch (Exception ex) { Log.Error("Adressvorschläge", ex); }
    }

    /// <summary>Übernimmt den markierten Vorschlag in das aktuelle Token und hängt ein Trennzeichen an.</summary>
    private void AcceptSuggestion()
    {
        var index = lstSuggest.SelectedIndex;
        // The index is checked against _suggestions because the list and the stored results can
        // differ.
        if (index < 0 || index >= _suggestions.Count) return;
        var hit = _suggestions[index];
        if (hit.Name.Trim().Length > 0) _names[hit.Address] = hit.Name.Trim();
        var box = _attendeeBox;
        var text = box.Text;
        var separator = text.LastIndexOf(';');
        // Everything up to and including the last ';' is kept, so "Anna; bo" becomes "Anna; "
        // followed by the chosen address.
        var head = separator >= 0 ? text[..(separator + 1)] + " " : string.Empty;
        _loading = true; // keine neue Vorschlagssuche auslösen
        box.Text = head + FormatAddress(hit.Name, hit.Address);
        _loading = false;
        lstSuggest.Visible = false;
        var attendees = ParseAttendees(out var invalid);
        // If every entry parses, the whole field is re-rendered with short names and a trailing
        // separator. Otherwise only "; " is appended, and the invalid entries stay for the user to
        // fix.
        if (invalid.Count == 0) RenderAttendees(attendees, true);
        else
        {
            _loading = true;
            box.Text += "; ";
            _loading = false;
            box.SelectionStart = box.Text.Length;
        }
        box.Focus();
    }

    private void txtAttendees_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
        // Marking these keys as input keys lets KeyDown receive them instead of the dialog using
        // them for navigation or the default button.
        if (lstSuggest.Visible && e.KeyCode is Keys.Up or Keys.Down or Keys.Tab or Keys.Enter)
            e.IsInputKey = true;
    }

    private void txtAttendees_KeyDown(object sender, KeyEventArgs e)
    {
        if (!lstSuggest.Visible) return;
        switch (e.KeyCode)
        {
            case Keys.Down: lstSuggest.SelectedIndex = Math.Min(lstSuggest.Items.Count - 1, lstSuggest.SelectedIndex + 1); break;
            case Keys.Up: lstSuggest.SelectedIndex = Math.Max(0, lstSuggest.SelectedIndex - 1); break;
            case Keys.Escape: lstSuggest.Visible = false; break;
            case Keys.Enter or Keys.Tab: AcceptSuggestion(); break;
            // Other keys return here, so they reach the box and typing goes on as normal.
            default: return;
        }
        e.Handled = e.SuppressKeyPress = true;
    }

    /// <summary>
    /// Once focus has left both boxes and the list, the list is hidden, names are filled in, and
    /// then the locations are refreshed.
    /// </summary>
    private void txtAttendees_Leave(object sender, EventArgs e)
        // erst nach dem Fokuswechsel prüfen, wohin der Fokus gegangen ist
        => BeginInvoke(async () =>
        {
            if (lstSuggest.Focused || txtAttendees.Focused || txtOptional.Focused) return;
            lstSuggest.Visible = false;
            await NormalizeAttendeesAsync();
            await RefreshLocationsAsync();
        });

    private void lstSuggest_MouseClick(object sender, MouseEventArgs e)
    {
        var index = lstSuggest.IndexFromPoint(e.Location);
        // IndexFromPoint gives a negative value when the click misses every item.
        if (index < 0) return;
        lstSuggest.SelectedIndex = index;
        AcceptSuggestion();
    }
    #endregion

    #region Speichern
    /// <summary>
    /// Checks run in order, and the first failure shows a message and returns false. After an early
    /// failure, attendees stays empty.
    /// </summary>
    private bool ValidateInput(out List<Attendee> attendees)
    {
        attendees = new List<Attendee>();
        // End before start is checked only while the times can be edited.
        if (TimesEditable && GetEnd() < GetStart())
        {
            MessageBox.Show(this, L.T("Das Ende liegt vor dem Beginn."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            dtpEndDate.Focus();
            return false;
        }
        if (_isNew && cboCalendar.SelectedItem is not CalendarChoice)
        {
            MessageBox.Show(this, L.T("Bitte einen Kalender auswählen."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        // Onlinebesprechung: Link prüfen
        if (!IsReceived && !TeamsFixed && SelectedOnline != OnlineMeetingProvider.None && !TeamsByServer)
        {
            // An empty link is allowed when Meet creates it automatically or the provider is
            // remote support. Any link that is present must match the provider's format.
            var name = OnlineMeetings.Name(SelectedOnline);
            var url = txtOnlineUrl.Text.Trim();
            if (url.Length == 0 && !MeetAutomatic && !OnlineMeetings.IsRemoteSupport(SelectedOnline))
            {
                MessageBox.Show(this, L.T("Bitte den Link der {0}-Besprechung eintragen.\n\nÜber „Link erstellen…“ legen Sie im Browser eine neue Besprechung an und kopieren deren Link hierher.", name),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtOnlineUrl.Focus();
                return false;
            }
            if (url.Length > 0 && !OnlineMeetings.IsValidUrl(SelectedOnline, url))
            {
                MessageBox.Show(this, L.T("Der Link ist kein gültiger {0}-Besprechungslink.", name), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtOnlineUrl.Focus();
                return false;
            }
        }
        // Attendees are parsed last, so the date and link errors are reported first.
        attendees = ParseAttendees(out var invalid);
        if (invalid.Count > 0)
        {
            MessageBox.Show(this, L.T("Diese Teilnehmer sind unbekannt oder die Adressen ungültig:\n") + string.Join("\n", invalid),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            txtAttendees.Focus();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the dialog controls into _event without saving it.
    /// </summary>
    private async Task ApplyToEventAsync(List<Attendee> attendees)
    {
        var e = _event;
        e.Subject = txtSubject.Text.Trim();
        e.Location = cboLocation.Text.Trim();
        if (TimesEditable)
        {
            var allDay = chkAllDay.Checked;
            var start = RecurrenceExpander.ToStored(GetStart(), allDay);
            // A change of start or all-day clears the dismissed reminder and the snooze.
            if (start != e.StartUtc || allDay != e.AllDay)
            {
                e.ReminderDismissedUntilUtc = null;   // Verschiebung erneuert die Erinnerung
                e.SnoozedUntilUtc = null;
                // If a local series keeps its all-day state, its exception dates move by the same
                // offset as the start: moving 10:00 to 11:30 shifts each exception by 1:30.
                if (CalendarActions.IsLocalSeries(e) && allDay == e.AllDay && e.ExceptionDatesUtc.Count > 0)
                {
                    // ganze Serie verschoben: Ausnahmen um den gleichen Versatz mitnehmen
                    var delta = GetStart() - LocalOf(e.StartUtc, allDay);
                    e.ExceptionDatesUtc = e.ExceptionDatesUtc
                        .Select(x => RecurrenceExpander.ToStored(LocalOf(x, allDay) + delta, allDay)).ToList();
                }
            }
            e.AllDay = allDay;
            e.StartUtc = start;
            e.EndUtc = RecurrenceExpander.ToStored(GetEnd(), allDay);
        }
        // No selection (-1) maps to the first ShowAs value.
        e.ShowAs = (ShowAs)Math.Max(0, cboShowAs.SelectedIndex);
        // The index is clamped into the range of _reminderValues.
        e.ReminderMinutes = _reminderValues[Math.Clamp(cboReminder.SelectedIndex, 0, _reminderValues.Count - 1)];
        if (CanRecur)
        {
            // A frequency of None removes the recurrence, and with it the exception dates.
            e.Recurrence = _recurrence != null && _recurrence.Frequency != RecurrenceFrequency.None ? _recurrence : null;
            if (e.Recurrence == null) e.ExceptionDatesUtc.Clear();
        }
        e.IsPrivate = btnPrivate.Checked;
        e.Importance = btnHigh.Checked ? Importance.High : btnLow.Checked ? Importance.Low : Importance.Normal;
        e.Categories = _categories.ToList();
        if (_isNew && cboCalendar.SelectedItem is CalendarChoice pick) _remote = pick.Remote;
        await ApplyOnlineMeetingAsync(e);
        // The body HTML is rebuilt only when the edit counter differs from its value at the last
        // save.
        if (_bodyEdits != _savedBodyEdits) e.BodyHtml = await BodyHtmlAsync();
        if (_isNew && cboCalendar.SelectedItem is CalendarChoice c)
        {
            e.FolderId = c.Folder.Id;
            e.AccountId = c.Folder.AccountId;
            _remote = c.Remote;
        }
        // eigene Termine: Teilnehmer übernehmen, Organisator aus dem sendenden Konto
        if (!IsReceived)
        {
            e.Attendees = attendees;
            e.MyResponse = AttendeeResponse.Accepted;
            // The organizer is set only while empty and only when there are attendees, taken from
            // the event's own account for remote calendars and from the sending account otherwise.
            if (e.OrganizerAddress.Length == 0 && attendees.Count > 0)
            {
                var account = _remote
                    ? await _host.Session.Mail.GetAccountAsync(e.AccountId)
                    : await CalendarActions.GetSendingAccountAsync(_host, e);
                if (account != null)
                {
                    e.OrganizerName = account.SenderName.Length > 0 ? account.SenderName : account.DisplayName;
                    e.OrganizerAddress = account.EmailAddress;
                }
            }
        }
    }

    /// <summary>
    /// Speichert den Termin: ein einzelnes Vorkommen als Ausnahme der Serie, sonst über
    /// CalendarCopies; verschickt bei Bedarf Einladung oder Aktualisierung.
    /// </summary>
    private async Task<bool> SaveAsync(bool sendInvitation)
    {
        // _busy blocks a second save from starting while one is still running.
        if (_host == null || _busy) return false;
        if (!ValidateInput(out var attendees)) return false;
        if (sendInvitation && attendees.Count == 0)
        {
            MessageBox.Show(this, L.T("Bitte mindestens einen Teilnehmer eintragen."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            txtAttendees.Focus();
            return false;
        }
        _busy = true;
        UseWaitCursor = true;
        try
        {
            // wasNew is read first because saving clears _isNew.
            var wasNew = _isNew;
            // Meet-Link vor dem Speichern erstellen; scheitert das, wird nicht gespeichert
            if (!IsReceived && MeetAutomatic && txtOnlineUrl.Text.Trim().Length == 0 && !await CreateMeetLinkAsync())
                return false;
            // Removed attendees are stored attendees whose address, ignoring case, is no longer
            // listed. They are passed to the update mail.
            var removed = _savedAttendees.Where(a => attendees.All(n => !n.Address.Equals(a.Address, StringComparison.OrdinalIgnoreCase))).ToList();
            // By default, notification follows an explicit send, or a new appointment that has
            // attendees.
            var notify = sendInvitation || (wasNew && attendees.Count > 0);
            // For an existing own meeting whose meeting data changed, the user decides whether to
            // notify. A null answer cancels before anything is written.
            if (!wasNew && !sendInvitation && !IsReceived && (attendees.Count > 0 || removed.Count > 0) && MeetingSnapshot() != _meetingSnapshot)
            {
                var ask = await CalendarActions.AskUpdateAsync(this, _host, _event);
                if (ask == null) return false;
                notify = ask.Value;
            }
            await ApplyToEventAsync(attendees);
            var items = _host.Session.Items;
            if (_mode == AppointmentEditMode.Occurrence && _master != null)
            {
                // nur dieses Vorkommen: Ausnahme in der Serie vermerken, dann das Vorkommen speichern
                if (!_exceptionSaved && _occurrenceStartUtc.HasValue)
                {
                    // The reloaded series is used if available, otherwise the held one.
                    // _exceptionSaved keeps a second save from marking the exception again.
                    var master = await CalendarActions.ReloadAsync(_host, _master.Id) ?? _master;
                    if (!master.ExceptionDatesUtc.Contains(_occurrenceStartUtc.Value))
                        master.ExceptionDatesUtc.Add(_occurrenceStartUtc.Value);
                    await items.SaveEventAsync(master, false);
                    _exceptionSaved = true;
                }
                await items.SaveEventAsync(_event, false); // das geänderte Vorkommen
            }
            else
                await CalendarCopies.SaveAsync(_host.Session, _event,
                    q => Task.FromResult(CalendarActions.AskCopies(this, q)),
                    () => items.SaveEventAsync(_event, _mode == AppointmentEditMode.Series && _event.IsOccurrence));
            _isNew = false;
            if (wasNew) await SaveExtraCalendarsAsync();
            if (!IsReceived && notify)
            {
                // A new appointment goes out as a REQUEST, and an existing one as an update that
                // includes the removed attendees.
                if (wasNew) await CalendarActions.SendAsync(_host, _event, "REQUEST");
                else await CalendarActions.SendUpdateAsync(_host, _event, removed);
            }
            _savedBodyEdits = _bodyEdits;
            _snapshot = Snapshot();
            _meetingSnapshot = MeetingSnapshot();
            _savedAttendees = _event.Attendees.ToList();
            // Rendering can rewrite the field text, so both snapshots are taken again afterwards.
            if (!IsReceived) RenderAttendees(_event.Attendees, false);
            _snapshot = Snapshot();
            _meetingSnapshot = MeetingSnapshot();
            UpdateMode();
            return true;
        }
        catch (Exception ex)
        {
            // Errors are shown and reported as false, and the finally block clears _busy and the
            // wait cursor on every path.
            Program.ShowError(L.T("Termin speichern"), ex);
            return false;
        }
        finally
        {
            _busy = false;
            UseWaitCursor = false;
        }
    }
    #endregion
}
