/*
 * Drives the appointment editor's side panels and body. It shows category chips and lets the user
 * add extra calendars that receive copies of the appointment on save. It keeps the map button, the
 * online-meeting provider box, the link box and the link button in step with each other. Meeting
 * links are created through Google or a provider API, and only one creation runs at a time,
 * coordinated through `_meetTask` and `_meetCts`. Join blocks in the body HTML are added or
 * removed to match the chosen link, and the body editor is loaded while tracking edit counts and
 * the base font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using WelnoTix.Localization;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Window for editing an appointment.</summary>
public partial class AppointmentWindow : Window
{
    private async Task ShowCategoriesAsync()
    {
        // The category list is fetched even when `_categories` is empty, because the fetch runs
        // before the empty check.
        var categories = await Session.Items.GetCategoriesAsync();
        CategoryPanel.Children.Clear();
        // With no categories, a single muted placeholder text replaces the chips.
        if (_categories.Count == 0)
        {
            CategoryPanel.Children.Add(new TextBlock { Text = L.T("Keine"), Foreground = AppTheme.Brush("TextMuted"), VerticalAlignment = VerticalAlignment.Center });
            return;
        }
        foreach (var name in _categories)
        {
            // Names are matched case-insensitively. An unknown name, or a category with color 0,
            // falls back to the fixed grey below.
            int color = categories.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Color ?? 0;
            var brush = color != 0 ? Colors2.Brush(color) : new SolidColorBrush(Color.FromRgb(150, 156, 158));
            CategoryPanel.Children.Add(new Border { Background = brush, CornerRadius = new CornerRadius(9), Padding = new Thickness(9, 2), Margin = new Thickness(0, 2, 6, 2), Child = new TextBlock { Text = name, Foreground = Brushes.White, FontSize = 12 } });
        }
    }

    /// <summary>
    /// Offers every calendar except the one currently selected in `CalendarBox` (compared by
    /// reference) and except read-only folders.
    /// </summary>
    private IEnumerable<CalendarChoice> MoreCalendarChoices()
        => _calendarChoices.Where(c => !ReferenceEquals(c, CalendarBox.SelectedItem) && !c.Folder.ReadOnly);

    private void UpdateMoreCalendarsText()
    {
        MoreCalendarsLink.Content = _extraCalendars.Count == 0
            ? L.T("Auch in weiteren Kalendern eintragen…")
            : L.T("Auch in: ") + string.Join(", ", _extraCalendars.Select(c => c.Folder.Name));
        ToolTip.SetTip(MoreCalendarsLink, _extraCalendars.Count == 0 ? L.T("Den neuen Termin zusätzlich in weitere Kalender eintragen")
            : L.T("Zusätzlich eingetragen in:\n") + string.Join("\n", _extraCalendars.Select(c => c.Text)));
    }

    private void ShowMoreCalendars()
    {
        // The menu is rebuilt on every open, so checked states always come from `_extraCalendars`.
        var choices = MoreCalendarChoices().ToList();
        var menu = new MenuFlyout();
        var items = new List<(MenuItem Item, CalendarChoice Choice)>();
        // Hidden calendars are listed when the user chose to see all of them, or when no offered
        // calendar is visible at all.
        bool all = _moreCalendarsAll || !choices.Any(c => c.Folder.IsVisible);
        // The "all calendars" toggle only appears when the choices mix hidden and visible folders.
        // Otherwise there is nothing for it to switch.
        if (choices.Any(c => !c.Folder.IsVisible))
        {
            if (choices.Any(c => c.Folder.IsVisible))
            {
                var allItem = new MenuItem { Header = L.T("Alle Kalender"), ToggleType = MenuItemToggleType.CheckBox, IsChecked = all, StaysOpenOnClick = true };
                ToolTip.SetTip(allItem, L.T("Auch die Kalender anbieten, die in der Kalenderansicht ausgeblendet sind"));
                allItem.Click += (_, _) =>
                {
                    // Visibility is recomputed from each item's current checked state. A hidden
                    // calendar that is already checked therefore stays listed when the toggle is
                    // turned off.
                    _moreCalendarsAll = allItem.IsChecked;
                    foreach (var (item, choice) in items)
                        item.IsVisible = _moreCalendarsAll || choice.Folder.IsVisible || item.IsChecked;
                };
                menu.Items.Add(allItem);
                menu.Items.Add(new Separator());
            }
        }
        foreach (var choice in choices)
        {
            // `StaysOpenOnClick` lets several calendars be ticked in one opening of the flyout.
            var item = new MenuItem { Header = choice.Text, ToggleType = MenuItemToggleType.CheckBox, IsChecked = _extraCalendars.Contains(choice), StaysOpenOnClick = true };
            item.IsVisible = all || choice.Folder.IsVisible || item.IsChecked;
            item.Click += (_, _) =>
            {
                if (item.IsChecked) _extraCalendars.Add(choice);
                else _extraCalendars.Remove(choice);
                UpdateMoreCalendarsText();
            };
            items.Add((item, choice));
            menu.Items.Add(item);
        }
        menu.ShowAt(MoreCalendarsLink);
    }

    /// <summary>Writes the appointment into the checked extra calendars as further copies of the master.</summary>
    private async Task SaveExtraCalendarsAsync()
    {
        // Iterates over a snapshot because each saved choice is removed from `_extraCalendars`
        // inside the loop. If a save throws, that choice and the later ones stay in the list, so a
        // retry writes only those.
        foreach (var choice in _extraCalendars.ToList())
        {
            var copy = CalendarEditing.CopyForCalendar(_event, choice.Folder, false, false);
            // The reminder is cleared on each copy, and the copy is marked as coming from the
            // master's folder before it is saved.
            copy.ReminderMinutes = null;
            await CalendarCopying.MarkCopiedFromAsync(Session, copy, _event.FolderId);
            await Session.Items.SaveEventAsync(copy, false);
            _extraCalendars.Remove(choice);
        }
    }

    /// <summary>The link behind the picked room/place, or null when it carries none.</summary>
    private string LocationLink => LocationChoices.FindLink(LocationBox.Text);

    private void UpdateMaps()
    {
        string link = LocationLink;
        // The map button stays visible when there is no online meeting. When a meeting is chosen,
        // it shows only if the picked location carries its own link.
        MapsButton.IsVisible = SelectedOnline == OnlineMeetingProvider.None || link != null;
        // The button is disabled for a blank or whitespace-only location.
        MapsButton.IsEnabled = (LocationBox.Text ?? string.Empty).Trim().Length > 0;
        ToolTip.SetTip(MapsButton, link != null ? L.T("Link öffnen: {0}", link) : L.T("In Google Maps öffnen"));
    }

    private void OpenMaps()
    {
        string location = (LocationBox.Text ?? string.Empty).Trim();
        if (location.Length > 0)
            Shell.Open(LocationLink ?? LocationChoices.MapsUrl(location));
    }

    private void UpdateOnline()
    {
        var provider = SelectedOnline;
        bool received = IsReceived;
        string url = (OnlineUrlBox.Text ?? string.Empty).Trim();
        // The provider cannot be changed on a received appointment or when `TeamsFixed` is set.
        OnlineBox.IsEnabled = !received && !TeamsFixed;
        OnlineUrlBox.IsEnabled = provider != OnlineMeetingProvider.None;
        // The link box is read-only when the link comes from the server (`TeamsByServer`) or the
        // appointment was received.
        OnlineUrlBox.IsReadOnly = received || TeamsByServer;
        // Switch arms are tried in order. For example, Google Meet with a running creation and
        // `_meetLogin` set shows the sign-in prompt before the "being created" text.
        OnlineUrlBox.PlaceholderText = provider switch
        {
            OnlineMeetingProvider.Teams when TeamsByServer => L.T("Wird beim Speichern von Microsoft 365 erstellt"),
            OnlineMeetingProvider.Teams => L.T("Link der Teams-Besprechung einfügen"),
            OnlineMeetingProvider.GoogleMeet when _meetCts != null && _meetLogin => L.T("Bitte im Browser bei Google anmelden ({0})…", GoogleAccount != null ? GoogleAuth.AddressOf(GoogleAccount) : string.Empty),
            OnlineMeetingProvider.GoogleMeet when _meetCts != null => L.T("Google-Meet-Link wird erstellt…"),
            OnlineMeetingProvider.GoogleMeet when MeetByGoogle => L.T("Wird beim Speichern über Google erstellt ({0})", GoogleAuth.AddressOf(GoogleAccount)),
            _ when _meetCts != null && _meetLogin => L.T("Bitte im Browser bei {0} anmelden…", OnlineMeetings.Name(provider)),
            _ when _meetCts != null => L.T("{0}-Link wird erstellt…", OnlineMeetings.Name(provider)),
            _ when MeetByApi => L.T("Wird beim Speichern über {0} erstellt", OnlineMeetings.Name(provider)),
            _ => OnlineMeetings.LinkHint(provider)
        };
        // While a creation is running, the link button becomes its cancel button.
        if (_meetCts != null)
        {
            OnlineLinkButton.Content = L.T("Abbrechen");
            OnlineLinkButton.IsVisible = true;
        }
        else if (OnlineMeetings.IsRemoteSupport(provider))
        {
            OnlineLinkButton.Content = L.T("Download-Seite");
            OnlineLinkButton.IsVisible = true;
        }
        else
        {
            bool joinable = Uri.TryCreate(url, UriKind.Absolute, out var join) && join.Scheme == Uri.UriSchemeHttps;
            OnlineLinkButton.Content = joinable ? L.T("Beitreten") : L.T("Link erstellen…");
            OnlineLinkButton.IsVisible = joinable || (provider != OnlineMeetingProvider.None && !TeamsByServer && !received);
        }
        // Map button visibility depends on the provider, so it is refreshed here too.
        UpdateMaps();
    }

    private void OnlineChanged()
    {
        // Only a change by the user counts; the fields are set while the form loads.
        if (_loading) return;
        // Any running creation is cancelled and the old link cleared, since a link belongs to the
        // previous provider.
        _meetCts?.Cancel();
        OnlineUrlBox.Text = string.Empty;
        UpdateOnline();
        // Google Meet creation starts on its own as fire-and-forget. Its errors are reported
        // inside `RunCreateGoogleMeetAsync`.
        if (MeetByGoogle && !IsReceived) { _ = CreateGoogleMeetAsync(); return; }
        if (OnlineUrlBox.IsEnabled && !OnlineUrlBox.IsReadOnly) OnlineUrlBox.Focus();
    }

    private async Task OnlineLinkAsync()
    {
        // Once it is running the button stops it instead of starting it again.
        if (_meetCts != null) { _meetCts.Cancel(); return; }
        string url = (OnlineUrlBox.Text ?? string.Empty).Trim();
        // With an empty box, either an automatic creation runs, or the provider's page for a new
        // meeting opens and the box gets focus so the resulting link can be pasted in. A non-empty
        // box is opened as the join link.
        if (url.Length == 0 && MeetAutomatic) { await CreateMeetLinkAsync(); return; }
        if (url.Length == 0)
        {
            url = OnlineMeetings.NewUrl(SelectedOnline);
            if (!OnlineMeetings.IsRemoteSupport(SelectedOnline)) OnlineUrlBox.Focus();
        }
        Shell.Open(url);
    }

    /// <summary>Creates the meeting link through Google or the provider's API.</summary>
    private Task<bool> CreateMeetLinkAsync()
        => MeetByGoogle ? CreateGoogleMeetAsync() : CreateApiMeetAsync();

    private Task<bool> CreateApiMeetAsync()
    {
        var task = _meetTask;
        // An unfinished creation that has not been cancelled is shared rather than started twice.
        // A cancelled one still winding down is replaced by a fresh run.
        if (task is { IsCompleted: false } && _meetCts is { IsCancellationRequested: false }) return _meetTask;
        return _meetTask = RunCreateApiMeetAsync();
    }

    private async Task<bool> RunCreateApiMeetAsync()
    {
        // The provider is captured so that a result arriving after the user switched provider can
        // be discarded.
        var provider = SelectedOnline;
        using var cts = new CancellationTokenSource();
        _meetCts = cts;
        _meetLogin = false;
        UpdateOnline();
        try
        {
            // The start and end from the form are treated as local time and sent as UTC.
            var request = new MeetingRequest((SubjectBox.Text ?? string.Empty).Trim(),
                DateTime.SpecifyKind(GetStart(), DateTimeKind.Local).ToUniversalTime(),
                DateTime.SpecifyKind(GetEnd(), DateTimeKind.Local).ToUniversalTime());
            // The login callback may fire off the UI thread, so it posts to the dispatcher before
            // setting `_meetLogin` and refreshing the placeholder.
            string link = await MeetingApi.CreateAsync(Session, Program.Settings, provider, request, Shell.Open,
                () => Dispatcher.UIThread.Post(() => { _meetLogin = true; UpdateOnline(); }), cts.Token);
            if (cts.IsCancellationRequested || SelectedOnline != provider) return false;
            OnlineUrlBox.Text = link;
            return true;
        }
        catch (OperationCanceledException ex)
        {
            // A cancellation this run requested stays silent. Any other
            // `OperationCanceledException` is shown as information, and dialogs only appear while
            // the window is visible.
            if (!cts.IsCancellationRequested && IsVisible) await Dialogs.InfoAsync(this, Title ?? string.Empty, ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            if (IsVisible) await Dialogs.ErrorAsync(this, L.T("{0}-Besprechung anlegen", OnlineMeetings.Name(provider)), ex);
            return false;
        }
        finally
        {
            // `_meetCts` is only cleared if it still belongs to this run, so a newer run that
            // replaced it keeps its state.
            if (ReferenceEquals(_meetCts, cts)) { _meetCts = null; _meetLogin = false; }
            UpdateOnline();
        }
    }

    private Task<bool> CreateGoogleMeetAsync()
    {
        var task = _meetTask;
        if (task is { IsCompleted: false } && _meetCts is { IsCancellationRequested: false }) return _meetTask;
        return _meetTask = RunCreateGoogleMeetAsync();
    }

    private async Task<bool> RunCreateGoogleMeetAsync()
    {
        var account = GoogleAccount;
        // Without a Google account there is nothing to create, and the result is `false`.
        if (account == null) return false;
        using var cts = new CancellationTokenSource();
        _meetCts = cts;
        _meetLogin = false;
        UpdateOnline();
        try
        {
            string link = await GoogleMeet.CreateAsync(Session, Program.Settings, account, Shell.Open,
                () => Dispatcher.UIThread.Post(() => { _meetLogin = true; UpdateOnline(); }), cts.Token);
            if (cts.IsCancellationRequested || SelectedOnline != OnlineMeetingProvider.GoogleMeet) return false;
            OnlineUrlBox.Text = link;
            // After a successful creation, the account list is reloaded into `_googleAccounts`.
            _googleAccounts = await GoogleMeet.AccountsAsync(Session, Program.Settings);
            return true;
        }
        catch (OperationCanceledException ex)
        {
            if (!cts.IsCancellationRequested && IsVisible) await Dialogs.InfoAsync(this, Title ?? string.Empty, ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            if (IsVisible) await Dialogs.ErrorAsync(this, L.T("Google-Meet-Besprechung anlegen"), ex);
            return false;
        }
        finally
        {
            if (ReferenceEquals(_meetCts, cts)) { _meetCts = null; _meetLogin = false; }
            UpdateOnline();
        }
    }

    /// <summary>The join block appended to the body, carrying the provider's header and the link.</summary>
    private static string JoinBlock(OnlineMeetingProvider provider, string url)
    {
        // The URL is HTML-encoded once and used for both the `href` and the visible text. The
        // `data-dc-join` marker lets `RemoveJoinBlock` find the paragraph later.
        string encoded = System.Net.WebUtility.HtmlEncode(url);
        return $"<p data-dc-join=\"1\">────────────────────────────────────────<br>{System.Net.WebUtility.HtmlEncode(OnlineMeetings.JoinHeader(provider))}"
            + $"<br>{System.Net.WebUtility.HtmlEncode(L.T("Jetzt teilnehmen: "))}<a href=\"{encoded}\">{encoded}</a></p>";
    }

    /// <summary>Removes a join block carrying the given link — the marked one, or an older plain one.</summary>
    private static string RemoveJoinBlock(string html, string url)
    {
        // The encoded URL is regex-escaped so that characters such as `?` or `.` in the link match
        // literally.
        string encoded = System.Text.RegularExpressions.Regex.Escape(System.Net.WebUtility.HtmlEncode(url));
        // The tempered part `(?:(?!</p>).)*?` stops the match from starting in one marked
        // paragraph and running on to the link in a later one. Only the first match is removed.
        var marked = new System.Text.RegularExpressions.Regex(
            "<p[^>]*data-dc-join[^>]*>(?:(?!</p>).)*?" + encoded + ".*?</p>",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        if (marked.IsMatch(html)) return marked.Replace(html, string.Empty, 1);
        string dash = "────────────────────────────────────────";
        // The fallback matches an older layout of div lines: an optional dash line, an optional
        // header line (group 1), then the div containing the link.
        var old = new System.Text.RegularExpressions.Regex(
            $"(?:<div>\\s*{dash}\\s*</div>\\s*)?(?:<div>([^<]*)</div>\\s*)?<div>[^<]*{encoded}[^<]*</div>",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        var match = old.Match(html);
        if (!match.Success) return html;
        // The line before the link goes only when it is a known join header;
        // any other text there is kept.
        string header = System.Net.WebUtility.HtmlDecode(match.Groups[1].Value).Trim();
        bool withKnownHeader = System.Enum.GetValues<OnlineMeetingProvider>()
            .Any(p => p != OnlineMeetingProvider.None && header == OnlineMeetings.JoinHeader(p));
        string addressee = match.Groups[1].Success && !withKnownHeader ? "<div>" + match.Groups[1].Value + "</div>" : string.Empty;
        return html[..match.Index] + addressee + html[(match.Index + match.Length) ..];
    }

    private async Task ApplyOnlineMeetingAsync(CalendarEvent ev)
    {
        // Received appointments and those with `TeamsFixed` keep their body and meeting fields
        // unchanged.
        if (IsReceived || TeamsFixed) return;
        var provider = SelectedOnline;
        // Remote support carries its own notice instead of a join block.
        bool support = OnlineMeetings.IsRemoteSupport(provider);
        string url = provider == OnlineMeetingProvider.None ? string.Empty : (OnlineUrlBox.Text ?? string.Empty).Trim();
        string oldUrl = ev.OnlineMeetingUrl;
        bool oldSupport = OnlineMeetings.IsRemoteSupport(ev.OnlineMeetingProvider);

        string html = await BodyHtmlAsync();
        string updated = html;
        // When remote support is involved on either side, the body is only rewritten if the
        // provider or URL changed. The support notice is swapped, and a previous join block is
        // removed only when the old setting was not remote support.
        if (oldSupport || support)
        {
            if (provider != ev.OnlineMeetingProvider || url != oldUrl)
            {
                updated = OnlineMeetings.RemoveSupportHtml(updated);
                if (!oldSupport && oldUrl.Length > 0) updated = RemoveJoinBlock(updated, oldUrl);
                if (support) updated += OnlineMeetings.SupportHtml(provider, url);
                else if (url.Length > 0) updated += JoinBlock(provider, url);
            }
        }
        else
        {
            // The old block goes only when the link changed. A new block is appended unless the
            // encoded link already appears anywhere in the body (case-insensitive), which avoids
            // duplicating a link the user typed in.
            if (oldUrl.Length > 0 && oldUrl != url) updated = RemoveJoinBlock(updated, oldUrl);
            if (url.Length > 0 && !updated.Contains(System.Net.WebUtility.HtmlEncode(url), StringComparison.OrdinalIgnoreCase)) updated += JoinBlock(provider, url);
        }
        // The body is written only on a real change, because every `SetBodyHtmlAsync` counts as an
        // edit.
        if (updated != html) await SetBodyHtmlAsync(updated);
        ev.OnlineMeetingProvider = provider;
        ev.OnlineMeetingUrl = url;
    }

    private async Task LoadBodyAsync()
    {
        // When the editor fails to initialize, the formatting bar is hidden.
        if (!await Editor.InitializeAsync()) FormatBar.IsVisible = false;
        await ApplyBaseFontAsync(ComposeBaseFont.Default);
        await SetBodyHtmlAsync(_event.BodyHtml);
        // The counters are reset after the load, which itself counted an edit, so a freshly opened
        // body does not look modified.
        _bodyEdits = _savedBodyEdits = 0;
        UpdateRibbonState();
    }

    private async Task SetBodyHtmlAsync(string html)
    {
        // `_bodyLoaded` is false while the markup is being replaced, and is set back in `finally`
        // even if the editor throws.
        _bodyLoaded = false;
        try
        {
            await Editor.SetHtmlAsync(html);
            if (Editor.IsRich)
            {
                // Wait until the rich editor has taken the markup over.
                await Editor.GetHtmlAsync();
                // Reading the HTML back and yielding at Background priority lets queued UI work
                // run before `_bodyLoaded` turns true.
                await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
            }
        }
        finally { _bodyLoaded = true; }
        // The edit is counted only when setting the markup did not throw.
        _bodyEdits++;
    }

    /// <summary>The current body HTML from the editor.</summary>
    private Task<string> BodyHtmlAsync() => Editor.GetHtmlAsync();

    private async Task ApplyBaseFontAsync(ComposeBaseFont font)
    {
        await Editor.SetBaseStyleAsync(font.Css);
        // `_updatingFont` is true while the combo boxes are filled and selected programmatically.
        _updatingFont = true;
        var fonts = ComposeFormatting.Fonts.ToList();
        // A family or size missing from the standard lists is appended so the box can still show
        // it as selected.
        if (!fonts.Contains(font.Family)) fonts.Add(font.Family);
        FontBox.ItemsSource = fonts;
        FontBox.SelectedItem = font.Family;
        // Sizes are formatted with "0.#" in the current culture. For example, 10.5 becomes "10,5"
        // under a German culture and 11 becomes "11".
        var sizes = ComposeFormatting.FontSizes.Select(s => s.ToString("0.#", System.Globalization.CultureInfo.CurrentCulture)).ToList();
        if (!sizes.Contains(font.SizeText)) sizes.Add(font.SizeText);
        SizeBox.ItemsSource = sizes;
        SizeBox.SelectedItem = font.SizeText;
        _updatingFont = false;
    }

    private void RenderAttendees(IEnumerable<Attendee> attendees)
    {
        // The attendees are materialized once, because the sequence is enumerated twice below.
        var list = attendees.ToList();
        // The previous `_loading` value is restored rather than set to false, so a call made
        // during the form load leaves that load flag intact.
        bool loading = _loading;
        _loading = true;
        RequiredBox.SetRecipients(list.Where(a => a.Required).Select(a => new AddressInfo(a.Name, a.Address)));
        OptionalBox.SetRecipients(list.Where(a => !a.Required).Select(a => new AddressInfo(a.Name, a.Address)));
        _loading = loading;
    }
}
