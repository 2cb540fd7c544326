/*
 * Handles the online-meeting, location, body text, priority, recurrence, category and attendee
 * parts of the appointment form. Choosing a meeting provider cancels any running link creation,
 * clears the URL and calls UpdateOnline, which redraws the URL box, its placeholder and the action
 * button. Link creation runs in the background with a CancellationTokenSource held in _meetCts;
 * UpdateOnline reads that field and _meetLogin to show progress or a login prompt.
 * ApplyOnlineMeetingAsync writes the chosen meeting into the event and rewrites the body HTML,
 * adding or removing a join block. The _loading flag stops change handlers from reacting while the
 * code sets controls itself, and _bodyEdits counts body changes.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.UI;

/// <summary>Teilnehmer, Kategorien, Erinnerungen und Serientermine der Termin-Maske.</summary>
public partial class AppointmentForm {
    private void cmsMoreCalendars_Closing(object sender, ToolStripDropDownClosingEventArgs e) {
        // Anklicken eines Eintrags schließt das Menü nicht:
        // mehrere Kalender lassen sich ankreuzen.
        if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) {
            // Other close reasons, such as a click outside the menu or Escape, still close it.
            e.Cancel = true;
        }
    }

    private void cmsMoreCalendars_Closed(object sender, ToolStripDropDownClosedEventArgs e) {
        // Runs once the menu has closed, so the summary text shows every calendar ticked while it
        // was open.
        UpdateMoreCalendarsText();
    }

    /// <summary>
    /// Loops over a snapshot because entries are removed inside the loop. Each choice is removed
    /// only after its copy is saved, so if a save throws, only calendars without a saved copy stay
    /// in _extraCalendars.
    /// </summary>
    private async Task SaveExtraCalendarsAsync() {
        // Erzeugt je angekreuztem Kalender eine Kopie des Termins.
        foreach (var choice in _extraCalendars.ToList()) {
            var copy = CalendarActions.CopyForCalendar(_event, choice.Folder, false, false);
            copy.ReminderMinutes = null; // der Kopie bliebe sonst die Erinnerung der Vorlage
            // The copy is marked with the original's folder before it is saved.
            await CalendarCopying.MarkCopiedFromAsync(_host.Session, copy, _event.FolderId);
            await _host.Session.Items.SaveEventAsync(copy, false);
            _extraCalendars.Remove(choice);
        }
    }

    private void UpdateOnline() {
        var provider = SelectedOnline;
        var received = IsReceived;
        var url = this.txtOnlineUrl.Text.Trim();

        // The provider can't be changed for a received invitation or when Teams is fixed.
        cboOnline.Enabled = !received && !TeamsFixed;
        this.txtOnlineUrl.Enabled = provider != OnlineMeetingProvider.None;
        // Read-only when the invitation was received or the server creates the Teams link on save.
        this.txtOnlineUrl.ReadOnly = received || TeamsByServer;
        // The first matching arm wins. A pending browser login comes before a pending creation,
        // which comes before "created on save". The Google arms must stay above the general arms,
        // which would match Google Meet too.
        this.txtOnlineUrl.PlaceholderText = provider switch {
            OnlineMeetingProvider.Teams when TeamsByServer => L.T("Wird beim Speichern von Microsoft 365 erstellt"),
            OnlineMeetingProvider.Teams => L.T("Link der Teams-Besprechung einfügen"),
            OnlineMeetingProvider.GoogleMeet when _meetCts is not null && _meetLogin
                => L.T("Bitte im Browser bei Google anmelden ({0})…",
                    GoogleAccount is null ? string.Empty : GoogleAuth.AddressOf(GoogleAccount)),
            OnlineMeetingProvider.GoogleMeet when _meetCts is not null => L.T("Google-Meet-Link wird erstellt…"),
            OnlineMeetingProvider.GoogleMeet when MeetByGoogle
                => L.T("Wird beim Speichern über Google erstellt ({0})", GoogleAuth.AddressOf(GoogleAccount)),
            _ when _meetCts is not null && _meetLogin
                => L.T("Bitte im Browser bei {0} anmelden…", OnlineMeetings.Name(provider)),
            _ when _meetCts is not null => L.T("{0}-Link wird erstellt…", OnlineMeetings.Name(provider)),
            _ when MeetByApi => L.T("Wird beim Speichern über {0} erstellt", OnlineMeetings.Name(provider)),
            _ => OnlineMeetings.LinkHint(provider)
        };

        // While a creation is running, the button cancels it.
        if (_meetCts is not null) {
            this.btnOnlineLink.Text = L.T("Abbrechen");
            this.btnOnlineLink.Visible = true;
        } else if (OnlineMeetings.IsRemoteSupport(provider)) {
            this.btnOnlineLink.Text = L.T("Download-Seite");
            this.btnOnlineLink.Visible = true;
        } else {
            var hasUrl = Uri.TryCreate(url, UriKind.Absolute, out var link) && link.Scheme == Uri.UriSchemeHttps;
            this.btnOnlineLink.Text = hasUrl ? L.T("Beitreten") : L.T("Link erstellen…");
            // The button is also shown with no link when a link can still be created: a provider
            // is chosen, the server does not create it, and the event is not a received one.
            this.btnOnlineLink.Visible = hasUrl || (provider != OnlineMeetingProvider.None && !TeamsByServer && !received);
        }
        // The maps button depends on the provider, so it is refreshed here as well.
        UpdateMaps();
    }

    /// <summary>Fertige Webadresse zum Ort, sonst <c>null</c>.</summary>
    private string? LocationLink => LocationChoices.FindLink(cboLocation.Text);

    /// <summary>Schaltfläche beim eingetragenen Ort: <c>https://…</c> des Ortes, sonst Google Maps.</summary>
    private void UpdateMaps() {
        var link = LocationLink;
        // With an online meeting chosen, the maps button shows only when the location has its own
        // ready link.
        var visible = SelectedOnline == OnlineMeetingProvider.None || link is not null;
        btnMaps.Visible = visible;
        btnMaps.Enabled = cboLocation.Text.Trim().Length > 0;
        toolTip.SetToolTip(btnMaps, link is not null ? L.T("Link öffnen: {0}", link) : L.T("In Google Maps öffnen"));
        // The location box ends 6 px before the visible button, or takes over the button's space
        // up to its right edge when the button is hidden.
        cboLocation.Width = (visible ? btnMaps.Left - 6 : btnMaps.Right) - cboLocation.Left;
    }

    private async Task RefreshLocationsAsync() {
        if (_host is null) return;
        try {
            // Suggestions come from the configured locations and the attendee addresses; parse
            // errors are ignored.
            var cities = await LocationChoices.BuildAsync(
                _host.Session, _host.Options.MeetingSuggestions.Locations, ParseAttendees(out _).Select(a => a.Address));
            // Clearing Items can change the combo's text, so the text, caret and _loading flag are
            // saved first.
            var text = cboLocation.Text;
            var start = cboLocation.SelectionStart;
            var loading = _loading;

            // Keeps cboLocation_TextChanged from calling UpdateMaps while the list is refilled.
            _loading = true;
            cboLocation.BeginUpdate();
            cboLocation.Items.Clear();
            cboLocation.Items.AddRange(cities.Cast<object>().ToArray());
            cboLocation.EndUpdate();
            cboLocation.Text = text;
            // Clamps the caret in case the restored text is shorter than the saved position.
            cboLocation.SelectionStart = Math.Min(start, text.Length);
            // Restores the earlier value rather than false, so a surrounding load keeps its flag.
            _loading = loading;
        } catch (Exception ex) {
            // A failure is only logged; the box keeps its text.
            Log.Error("Ortsvorschläge", ex);
        }
    }

    private void cboLocation_TextChanged(object? sender, EventArgs e) {
        if (!_loading) UpdateMaps();
    }

    /// <summary>Öffnet in Google Maps nach dem eingetragenen Ort – bzw. den fertigen Webadressen des Ortes.</summary>
    private void btnMaps_Click(object? sender, EventArgs e) {
        var location = cboLocation.Text.Trim();
        // An empty location opens nothing.
        if (location.Length == 0) return;
        var link = LocationLink;
        try {
            // Uses the location's ready link if it has one, otherwise a Maps search for the text.
            Process.Start(new ProcessStartInfo(link ?? LocationChoices.MapsUrl(location)) { UseShellExecute = true });
        } catch (Exception ex) {
            Program.ShowError(link is not null ? L.T("Link öffnen") : L.T("In Google Maps öffnen"), ex);
        }
    }

    private void cboOnline_SelectedIndexChanged(object? sender, EventArgs e) {
        // Ignores selection changes made while the form is being filled.
        if (_loading) return;
        // A running creation belongs to the old provider; its run also compares SelectedOnline
        // before writing a link.
        _meetCts?.Cancel();
        this.txtOnlineUrl.Text = string.Empty;
        UpdateOnline();
        // Google Meet links are created at once; for other providers the URL box gets focus so a
        // link can be pasted.
        if (MeetByGoogle && !IsReceived) _ = CreateGoogleMeetAsync();
        else if (this.txtOnlineUrl.Enabled && !this.txtOnlineUrl.ReadOnly) this.txtOnlineUrl.Focus();
    }

    private void txtOnlineUrl_TextChanged(object? sender, EventArgs e) {
        if (!_loading) UpdateOnline();
    }

    private async void btnOnlineLink_Click(object? sender, EventArgs e) {
        // While a creation is running, the same button acts as Cancel.
        if (_meetCts is not null) {
            _meetCts.Cancel();
            return;
        }
        var url = this.txtOnlineUrl.Text.Trim();
        // An empty URL with automatic creation makes the link instead of opening a page.
        if (url.Length == 0 && MeetAutomatic) {
            await CreateMeetLinkAsync();
            return;
        }
        if (url.Length == 0) {
            // Otherwise opens the provider's new-meeting page and focuses the box so the link can
            // be pasted back, except for remote support.
            url = OnlineMeetings.NewUrl(SelectedOnline);
            if (!OnlineMeetings.IsRemoteSupport(SelectedOnline)) this.txtOnlineUrl.Focus();
        }
        try {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        } catch (Exception ex) {
            Program.ShowError(L.T("Online-Besprechung öffnen"), ex);
        }
    }

    /// <summary>
    /// Legt die Besprechung über Google oder über die Schnittstelle des Anbieters an und trägt deren Link ein.
    /// </summary>
    private Task<bool> CreateMeetLinkAsync() =>
        MeetByGoogle ? CreateGoogleMeetAsync() : CreateApiMeetAsync();

    /// <summary>Legt die Besprechung über die REST-Schnittstelle des Anbieters an und hängt den Link ein.</summary>
    private Task<bool> CreateApiMeetAsync() {
        // A second call while a creation is still running and not cancelled gets the same task
        // back, so double clicks don't start two creations.
        if (_meetTask is { IsCompleted: false } && _meetCts is not null && !_meetCts.IsCancellationRequested)
            return _meetTask;
        return _meetTask = RunCreateApiMeetAsync();
    }

    private async Task<bool> RunCreateApiMeetAsync() {
        var provider = SelectedOnline;
        if (_host is null) return false;
        // The source is disposed when the run ends; the finally block removes the shared reference
        // first.
        using var cts = new CancellationTokenSource();
        try {
            // Publishing the source lets UpdateOnline show the Cancel button and progress text.
            _meetCts = cts;
            _meetLogin = false;
            UpdateOnline();
            // The form's times are treated as local times and sent as UTC.
            var request = new MeetingRequest(
                this.txtSubject.Text.Trim(),
                DateTime.SpecifyKind(GetStart(), DateTimeKind.Local).ToUniversalTime(),
                DateTime.SpecifyKind(GetEnd(), DateTimeKind.Local).ToUniversalTime());
            // The first callback opens a login page in the browser; the second switches the
            // placeholder to the login prompt.
            var url = await MeetingApi.CreateAsync(_host.Session, _host.App.Settings, provider, request,
                u => Process.Start(new ProcessStartInfo(u) { UseShellExecute = true }),
                () => {
                    _meetLogin = true;
                    UpdateOnline();
                }, cts.Token);
            // The link is dropped if the user cancelled or picked another provider in the
            // meantime.
            if (cts.IsCancellationRequested || SelectedOnline != provider) return false;
            this.txtOnlineUrl.Text = url;
            return true;
        } catch (OperationCanceledException ex) {
            // A cancel that didn't come from this token is shown as a message; the user's own
            // cancel stays silent.
            if (!cts.IsCancellationRequested && !IsDisposed)
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        } catch (Exception ex) {
            if (!IsDisposed) Program.ShowError(L.T("{0}-Besprechung anlegen",
                OnlineMeetings.Name(provider)), ex);
            return false;
        } finally {
            // Clears the shared state only if it still belongs to this run, since a newer run may
            // have replaced _meetCts.
            if (ReferenceEquals(_meetCts, cts)) { _meetCts = null; _meetLogin = false; }
            if (!IsDisposed) UpdateOnline();
        }
    }

    /// <summary>Holt vom angemeldeten Google-Konto den Besprechungslink und hängt ihn ein.</summary>
    /// <remarks>Ist eine Anmeldung nötig, geschieht sie im Browser.</remarks>
    private Task<bool> CreateGoogleMeetAsync() {
        if (_meetTask is { IsCompleted: false } && _meetCts is not null && !_meetCts.IsCancellationRequested)
            return _meetTask;
        return _meetTask = RunCreateGoogleMeetAsync();
    }

    private async Task<bool> RunCreateGoogleMeetAsync() {
        var account = GoogleAccount;
        // Creation needs a host and a chosen Google account; without them it returns false at
        // once.
        if (_host is null || account is null) return false;
        using var cts = new CancellationTokenSource();
        try {
            _meetCts = cts;
            _meetLogin = false;
            UpdateOnline();
            var url = await _host.App.CreateGoogleMeetAsync(account, () => {
                _meetLogin = true;
                UpdateOnline();
            }, cts.Token);
            if (cts.IsCancellationRequested || SelectedOnline != OnlineMeetingProvider.GoogleMeet) return false;
            this.txtOnlineUrl.Text = url;
            // Reloads the account list after success, because the run may have included a login.
            _googleAccounts = await _host.App.GetGoogleMeetAccountsAsync();
            return true;
        } catch (OperationCanceledException ex) {
            if (!cts.IsCancellationRequested && !IsDisposed)
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        } catch (Exception ex) {
            if (!IsDisposed) Program.ShowError(L.T("Google-Meet-Besprechung anlegen"), ex);
            return false;
        } finally {
            if (ReferenceEquals(_meetCts, cts)) { _meetCts = null; _meetLogin = false; }
            if (!IsDisposed) UpdateOnline();
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
        // Stops a running creation so it doesn't touch the form after it closes.
        _meetCts?.Cancel();
        base.OnFormClosed(e);
    }

    /// <summary>Zeile über dem Aufrufer in der Beschreibung; <see cref="RemoveJoinBlock(string,string)"/> erkennt sie wieder.</summary>
    private static string JoinHeader(OnlineMeetingProvider provider) =>
        L.T("Online-Besprechung mit {0}", OnlineMeetings.Name(provider));

    /// <summary>Eigener Aufrufer als <c>&lt;p&gt;</c>-Block.</summary>
    private static string JoinBlock(OnlineMeetingProvider provider, string url) {
        // The URL is encoded once and used both as href and as link text. The data-dc-join
        // attribute is how RemoveJoinBlock finds the block again.
        var link = WebUtility.HtmlEncode(url);
        return $"<p data-dc-join=\"1\">{JoinSeparator}<br>{WebUtility.HtmlEncode(JoinHeader(provider))}"
             + $"<br>{WebUtility.HtmlEncode(L.T("Jetzt teilnehmen: "))}<a href=\"{link}\">{link}</a></p>";
    }

    /// <summary>Entfernt den Aufrufer-Block – als &lt;p&gt; oder in &lt;div&gt;-Zeilen.</summary>
    private static string RemoveJoinBlock(string html, string url) {
        // Searches for the URL in the same encoded form JoinBlock writes, escaped for use in the
        // regex.
        var link = Regex.Escape(WebUtility.HtmlEncode(url));
        // Matches a paragraph with the data-dc-join attribute; the link must come before that
        // paragraph's first </p>, so the match can't reach into another paragraph.
        var block = new Regex(@"<p[^>]*data-dc-join[^>]*>(?:(?!</p>).)*?" + link + @".*?</p>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Only the first matching block is removed.
        if (block.IsMatch(html)) return block.Replace(html, string.Empty, 1);

        // Fallback for when the editor turned the paragraph into div lines: an optional separator
        // div, an optional header div in group 1, then the div holding the link.
        var divBlock = new Regex(
            $@"(?:<div>\s*{JoinSeparator}\s*</div>\s*)?" +
            $@"(?:<div>([^<]*)</div>\s*)?" +
            $@"<div>[^<]*{link}[^<]*</div>",
            RegexOptions.IgnoreCase);
        var m = divBlock.Match(html);
        if (!m.Success) return html;

        var header = WebUtility.HtmlDecode(m.Groups[1].Value).Trim();
        // The header div is removed only if it equals a JoinHeader text for one of the providers.
        var ours = Enum.GetValues<OnlineMeetingProvider>().Any(p => p != OnlineMeetingProvider.None && header == JoinHeader(p));
        var replacement = m.Groups[1].Success && !ours ? "<div>" + m.Groups[1].Value + "</div>" : string.Empty;
        return html.Substring(0, m.Index) + replacement + html.Substring(m.Index + m.Length);
    }

    private async Task ApplyOnlineMeetingAsync(CalendarEvent ev) {
        // Received invitations and fixed Teams meetings keep their body and meeting data.
        if (IsReceived || TeamsFixed) return;
        var provider = SelectedOnline;
        var support = OnlineMeetings.IsRemoteSupport(provider);
        // With no provider the URL becomes empty, so an old join block is removed.
        var url = provider == OnlineMeetingProvider.None ? string.Empty : this.txtOnlineUrl.Text.Trim();
        var oldUrl = ev.OnlineMeetingUrl;
        var oldSupport = OnlineMeetings.IsRemoteSupport(ev.OnlineMeetingProvider);

        var html = await BodyHtmlAsync();
        var save = html;
        // If the old or new provider is remote support, the body changes only when the provider or
        // URL changed. The old support HTML and an old plain join block are removed, then the new
        // support or join block is added.
        if (oldSupport || support) {
            if (provider != ev.OnlineMeetingProvider || url != oldUrl) {
                save = OnlineMeetings.RemoveSupportHtml(save);
                if (!oldSupport && oldUrl.Length > 0) save = RemoveJoinBlock(save, oldUrl);
                if (support) save += OnlineMeetings.SupportHtml(provider, url);
                else if (url.Length > 0) save += JoinBlock(provider, url);
            }
        } else {
            // An old block is removed only when the URL changed; a new one is added only if the
            // encoded URL isn't in the body yet.
            if (oldUrl.Length > 0 && oldUrl != url) save = RemoveJoinBlock(save, oldUrl);
            // Gegen doppelten Aufrufer nur hinzufügen, wenn die URL fehlt.
            if (url.Length > 0 && !save.Contains(WebUtility.HtmlEncode(url), StringComparison.OrdinalIgnoreCase))
                save += JoinBlock(provider, url);
        }
        // The body is written only when it changed, because SetBodyHtmlAsync raises _bodyEdits and
        // so marks the content as changed.
        if (save != html) await SetBodyHtmlAsync(save);
        ev.OnlineMeetingProvider = provider;
        ev.OnlineMeetingUrl = url;
    }

    private async Task LoadBodyAsync() {
        // Without the rich editor the form edits plain text and hides the format bar.
        if (!editor.IsRichAvailable) {
            barFormat.Visible = false;
            editor.PlainTextMode = true;
        }
        await SetBodyHtmlAsync(_event.BodyHtml);

        // Nur Bearbeitungen des Benutzers machen den Inhalt "geändert" – das Laden nicht.
        _bodyEdits = _savedBodyEdits = 0;
        // The reset counters must be in place before the ribbon state is computed.
        UpdateRibbonState();
    }

    private async Task SetBodyHtmlAsync(string? html) {
        // ContentChanged events raised while this loads are not counted, because _bodyLoaded is
        // false until the finally block.
        _bodyLoaded = false;
        try {
            if (this.editor.PlainTextMode) this.editor.PlainText = HtmlUtil.ToText(html);
            else {
                await editor.SetHtmlAsync(html);
                await editor.GetHtmlAsync();
            }
        } finally { _bodyLoaded = true; }
        // Each programmatic set counts as one edit; LoadBodyAsync resets the count afterwards.
        _bodyEdits++;
    }

    private async Task<string?> BodyHtmlAsync() {
        // In plain-text mode the text is converted to HTML, so callers always get HTML.
        return this.editor.PlainTextMode
            ? HtmlUtil.FromText(await this.editor.GetPlainTextAsync())
            : await this.editor.GetHtmlAsync();
    }

    private void editor_ContentChanged(object? sender, EventArgs e) {
        if (_bodyLoaded) _bodyEdits++;
    }

    // --- Wichtigkeit-/Vertraulichkeit-Schaltflächen ---------------------------

    private void btnHigh_Click(object? sender, EventArgs e) {
        btnHigh.Checked = !btnHigh.Checked;
        // High and low exclude each other, but both can be off.
        if (btnHigh.Checked) btnLow.Checked = false;
    }

    private void btnLow_Click(object? sender, EventArgs e) {
        btnLow.Checked = !btnLow.Checked;
        if (btnLow.Checked) btnHigh.Checked = false;
    }

    private void btnPrivate_Click(object? sender, EventArgs e) => btnPrivate.Checked = !btnPrivate.Checked;

    /// <summary>Füllt das Menü mit den Einträgen der Auswahlliste, z. B. "Anzeigen als" / "Erinnerung".</summary>
    private static void FillChoiceMenu(ContextMenuStrip menu, ComboBox combo) {
        menu.Items.Clear();
        for (var i = 0; i < combo.Items.Count; i++) {
            // The loop variable is copied so each click handler selects its own index.
            var index = i;
            menu.Items.Add(new ToolStripMenuItem(combo.Items[i]?.ToString(), null, (_, _) => combo.SelectedIndex = index) {
                Checked = combo.SelectedIndex == i
            });
        }
    }

    private void ctxShowAs_Opening(object? sender, CancelEventArgs e) => FillChoiceMenu(ctxShowAs, cboShowAs);

    private void ctxReminder_Opening(object? sender, CancelEventArgs e) => FillChoiceMenu(ctxReminder, cboReminder);

    // --- Serientermin ---------------------------------------------------------

    private void lnkRecurrence_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) => EditRecurrence();

    private void btnRecurrence_Click(object? sender, EventArgs e) => EditRecurrence();

    private void EditRecurrence() {
        // Does nothing when the event can't recur; the dialog starts from the current start time.
        if (!CanRecur) return;
        if (RecurrenceDialog.Edit(this, _recurrence, GetStart(), out var result)) {
            // The rule and its description change only when the dialog confirms.
            _recurrence = result;
            lnkRecurrence.Text = RecurrenceExpander.Describe(_recurrence);
        }
    }

    // --- Kategorien-Menü ------------------------------------------------------

    private void ctxCategories_Opening(object? sender, CancelEventArgs e) {
        // The menu is rebuilt each time it opens, so it shows the current assignments.
        ctxCategories.Items.Clear();
        var names = _allCategories.Select(c => c.Name).ToList();

        // Zugeordnete, aber nicht in der Liste stehende Kategorien anhängen.
        foreach (var name in _categories.Where(c => !names.Contains(c, StringComparer.OrdinalIgnoreCase)))
            names.Add(name);

        foreach (var name in names) {
            // Names appended from assignments have no known category and get color value 0.
            var item = _allCategories.FirstOrDefault(c => c.Name == name);
            var menu = new ToolStripMenuItem(name) {
                Checked = _categories.Contains(name, StringComparer.OrdinalIgnoreCase),
                Image = CategoryImage(item?.Color ?? 0)
            };
            menu.Click += (_, _) => {
                // Toggles by case-insensitive match, so an assignment that differs only in case is
                // removed rather than added twice.
                var existing = _categories.FirstOrDefault(c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (existing is null) _categories.Add(name); else _categories.Remove(existing);
                UpdateCategoryLabel();
            };
            ctxCategories.Items.Add(menu);
        }

        // An empty list gets one disabled placeholder entry.
        if (names.Count == 0)
            ctxCategories.Items.Add(new ToolStripMenuItem(L.T("(keine Kategorien vorhanden)")) { Enabled = false });

        ctxCategories.Items.Add(new ToolStripSeparator());
        // "Remove all" is enabled only when categories are assigned.
        var clear = new ToolStripMenuItem(L.T("Alle Kategorien entfernen")) { Enabled = _categories.Count > 0 };
        clear.Click += (_, _) => { _categories.Clear(); UpdateCategoryLabel(); };
        ctxCategories.Items.Add(clear);
    }

    internal static Bitmap CategoryImage(int argb) {
        // Draws a 12×12 rounded square with corner radius 3, 2 px in from each edge of a 16×16
        // bitmap; the caller owns the bitmap.
        var bmp = new Bitmap(16, 16);
        using var g = System.Drawing.Graphics.FromImage(bmp);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using var brush = new SolidBrush(Theme.FromArgbInt(argb));
        using var path = Theme.RoundedRect(new Rectangle(2, 2, 12, 12), 3);
        g.FillPath(brush, path);
        return bmp;
    }

    // --- Einladung ------------------------------------------------------------

    private void btnInvite_Click(object? sender, EventArgs e) => txtAttendees.Focus();

    /// <summary>Ersetzt oder entfernt Zeichen, die in Namen wie ein Feldtrenner aussehen.</summary>
    private static string CleanName(string name) =>
        name.Replace(';', ',').Replace('<', '(').Replace('>', ')').Replace("\"", string.Empty).Trim();

    /// <summary>
    /// Zeigt Pflicht- und optionale Teilnehmer je in ihrem Feld. Auf Wunsch wird im aktiven Feld
    /// ein nachfolgender Trenner angehängt, damit die nächste Eingabe
    /// sofort als neuer Teilnehmer beginnt.
    /// </summary>
    private void RenderAttendees(IEnumerable<Attendee> attendees, bool trailingSeparator = false) {
        // The shown-attendee list is rebuilt from scratch for both boxes.
        _shown.Clear();
        var list = attendees.ToList();
        // Only the box that is currently active gets the trailing separator.
        RenderAttendees(txtAttendees, list.Where(a => a.Required), trailingSeparator && _attendeeBox == txtAttendees);
        RenderAttendees(txtOptional, list.Where(a => !a.Required), trailingSeparator && _attendeeBox == txtOptional);
        // Buttons and title depend on the attendees, so they are refreshed after both boxes are
        // drawn.
        UpdateInvitationButtons();
        UpdateTitle();
    }
}
