/*
 * Fills an account settings dialog from a MailAccount and wires its controls to their actions.
 * Wire attaches the control handlers, and LoadValues copies the account into the controls, hiding
 * tabs and fields that do not apply to its kind. While LoadValues runs, the _loading flag keeps
 * the DAV and Google handlers from reacting to its own changes. OpenedAsync then focuses an input
 * and loads signatures, calendars, contact folders and, for M365 accounts, the consent state.
 * SelectNearest and SelectValue pick combo entries, and LoadCalendarsAsync builds the
 * default-calendar list.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using L = WelnoTix.Localization.L;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using SkiaSharp;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountWindow
{
	private void Wire()
	{
		InSecurityBox.SelectionChanged += (_, _) => InSecurityChanged();
		OutSecurityBox.SelectionChanged += (_, _) => OutSecurityChanged();
		SmtpAuthBox.IsCheckedChanged += (_, _) => UpdateSmtpEnabled();
		LeaveOnServerBox.IsCheckedChanged += (_, _) => UpdateRemoveFromServer();
		RemoveFromServerBox.IsCheckedChanged += (_, _) => UpdateRemoveFromServer();
		SmtpSameBox.IsCheckedChanged += (_, _) => UpdateSmtpEnabled();
		AutoDetectButton.Click += async (_, _) => await AutoDetectAsync();
		DavDetectButton.Click += async (_, _) => await DetectDavAsync(DavUrlBox, DavStatus);
		DavBox.IsCheckedChanged += async (_, _) =>
		{
			UpdateDavEnabled();
			// Auto-detection runs only when the user ticks the box with an empty URL. LoadValues
			// ticks DavBox before it fills DavUrlBox, so without the _loading check loading a
			// suggested URL would start a detection.
			if (DavBox.IsChecked == true && Text(DavUrlBox).Length == 0 && !_loading)
			{
				await DetectDavAsync(DavUrlBox, DavStatus);
			}
		};
		LoginButton.Click += async (_, _) => await LoginAsync();
		AdminConsentButton.Click += async (_, _) => await AdminConsentAsync();
		DiscoverNowButton.Click += async (_, _) => await DiscoverNowAsync();
		ConsentWhyLink.Click += async (_, _) => await AdminConsentAsync();
		EntraHelpLink.Click += async (_, _) => await EntraHelpAsync();
		HarborLoginButton.Click += async (_, _) => await HarborLoginAsync();
		HarborLogoutButton.Click += async (_, _) => await HarborLogoutAsync();
		GoogleLoginButton.Click += async (_, _) => await GoogleLoginAsync();
		GoogleLogoutButton.Click += async (_, _) => await GoogleLogoutAsync();
		GoogleHelpLink.Click += async (_, _) => await GoogleHelpAsync();
		// These three handlers do nothing while loading; LoadValues calls UpdateGoogleStatus once
		// after _loading is cleared.
		GoogleMailBox.IsCheckedChanged += (_, _) => { if (!_loading) { UpdateGoogleStatus(null); } };
		GoogleClientIdBox.TextChanged += (_, _) => { if (!_loading) { UpdateGoogleStatus(null); } };
		GoogleSecretBox.TextChanged += (_, _) => { if (!_loading) { UpdateGoogleStatus(null); } };
		ComposeFontButton.Click += async (_, _) => await ChooseComposeFontAsync();
		ComposeFontResetButton.Click += (_, _) =>
		{
			// Clearing the font and redrawing its label resets the compose font to none.
			_composeFont = null;
			ShowComposeFont();
		};
		TestButton.Click += async (_, _) => await TestAsync();
		OkButton.Click += async (_, _) => await OkAsync();
		CancelButton.Click += (_, _) => Close(false);
	}

	private void LoadValues()
	{
		// Without an account the controls keep their designed defaults.
		if (_account == null)
		{
			return;
		}
		MailAccount account = _account;
		_loading = true;
		Title = (_isNew ? L.T("Neues Konto – ") : L.T("Konto ändern – ")) + AccountsWindow.KindText(account.Kind);
		// M365 accounts hide the server tab, and all other kinds hide the M365 tab.
		if (IsM365)
		{
			ServerTab.IsVisible = false;
			TestButton.Content = L.T("Anmeldung prüfen");
		}
		else
		{
			M365Tab.IsVisible = false;
		}
		// The DAV tab is shown only when creating an IMAP or POP3 account.
		DavTab.IsVisible = _isNew && (account.Kind == AccountKind.Imap || account.Kind == AccountKind.Pop3);
		if (SuggestedDavUrl.Length > 0 && DavTab.IsVisible)
		{
			DavBox.IsChecked = true;
			DavUrlBox.Text = SuggestedDavUrl;
		}
		UpdateDavEnabled();
		if (IsMapi)
		{
			GoogleTab.IsVisible = false;
			// MAPI needs only a host, so port and security are hidden and the detect button is
			// docked left beside the host box.
			InPortCaption.IsVisible = InPortBox.IsVisible = InSecurityCaption.IsVisible = InSecurityBox.IsVisible = false;
			AutoDetectButton.SetValue(DockPanel.DockProperty, Dock.Left);
			AutoDetectButton.Margin = new Thickness(0, 3);
			InHostBox.PlaceholderText = "mail.example.com";
		}
		// These kinds take a full URL, so the outgoing server and the port and security fields are
		// hidden.
		if (IsDav || IsEas || IsEws || IsJmap)
		{
			GoogleTab.IsVisible = false;
			OutgoingPanel.IsVisible = false;
			InPortCaption.IsVisible = InPortBox.IsVisible = InSecurityCaption.IsVisible = InSecurityPanel.IsVisible = false;
			InHostCaption.Text = L.T("Serveradresse (URL):");
			InHostBox.PlaceholderText = IsEas ? "https://mail.example.com/Microsoft-Server-ActiveSync" : IsEws ? "https://mail.example.com/EWS/Exchange.asmx" : IsJmap ? "mail.example.com" : "https://mail.example.com/SOGo/dav/";
		}
		AccountNameBox.Text = account.Name;
		SenderNameBox.Text = account.SenderName;
		EmailBox.Text = account.EmailAddress;
		ReplyToBox.Text = account.ReplyTo;
		AliasesBox.Text = string.Join(", ", account.Aliases);
		// Discovered aliases that are not already entered, compared case-insensitively, appear
		// only as placeholder text and are not put into the box.
		List<string> discovered = account.DiscoveredAliases.Where((string s) => !account.Aliases.Contains(s, StringComparer.OrdinalIgnoreCase)).ToList();
		if (discovered.Count > 0)
		{
			AliasesBox.PlaceholderText = "automatisch: " + string.Join(", ", discovered);
		}
		EnabledBox.IsChecked = account.Enabled;
		ShowAliasBox.IsChecked = account.ShowAliasInList;
		// A font is kept only when its family is not blank. Its line height is zeroed because
		// LineHeightBox edits it separately.
		_composeFont = ((!string.IsNullOrWhiteSpace(account.ComposeFont?.Family)) ? (ComposeBaseFont.From(account.ComposeFont) with
		{
			LineHeight = 0.0
		}) : null);
		ShowComposeFont();
		List<Entry<double>> choices = new List<Entry<double>>
		{
			new Entry<double>(L.T("Ohne Angabe"), 0.0)
		};
		choices.AddRange(from v in ComposeBaseFont.LineHeights
			select new Entry<double>(ComposeBaseFont.LineHeightText(v), v));
		LineHeightBox.ItemsSource = choices;
		// Doubles are matched within 0.001, so a stored 1.5 selects the 1.5 entry if LineHeights
		// has one. With no match the first entry, value 0.0, is selected.
		LineHeightBox.SelectedItem = choices.FirstOrDefault((Entry<double> e) => Math.Abs(e.Value - (account.ComposeFont?.LineHeight ?? 0.0)) < 0.001) ?? choices[0];
		IncomingGroup.Text = ((account.Kind == AccountKind.ExchangeMapiHttp) ? L.T("Server (Exchange MAPI over HTTP)") : ((account.Kind == AccountKind.ExchangeActiveSync) ? L.T("Server (Exchange ActiveSync)") : ((account.Kind == AccountKind.ExchangeEws) ? L.T("Server (Exchange-Webdienste, EWS)") : ((account.Kind == AccountKind.Jmap) ? L.T("Server (JMAP)") : ((account.Kind == AccountKind.CalDav) ? L.T("Server (CalDAV/CardDAV)") : ((account.Kind != AccountKind.Pop3) ? L.T("Posteingangsserver (IMAP)") : L.T("Posteingangsserver (POP3)")))))));
		InHostBox.Text = account.IncomingHost;
		// Ports are clamped to 1–65535, so a stored 0 shows as 1.
		InPortBox.Value = Math.Clamp(account.IncomingPort, 1, 65535);
		// The enum value is used as the index, so the combo items must follow the enum order.
		InSecurityBox.SelectedIndex = (int)account.IncomingSecurity;
		UserBox.Text = account.UserName;
		OutHostBox.Text = account.SmtpHost;
		OutPortBox.Value = Math.Clamp(account.SmtpPort, 1, 65535);
		OutSecurityBox.SelectedIndex = (int)account.SmtpSecurity;
		SmtpAuthBox.IsChecked = account.SmtpRequiresAuthentication;
		SmtpSameBox.IsChecked = account.SmtpUseIncomingCredentials;
		SmtpUserBox.Text = account.SmtpUserName;
		// Stored passwords are never loaded into the boxes; the hint only shows that one exists.
		PasswordHint.IsVisible = account.ProtectedPassword.Length > 0;
		SmtpPasswordHint.IsVisible = account.SmtpProtectedPassword.Length > 0;
		UpdateHarborStatus(null);
		// The tenant is shown only with a custom client id, so it is blank when the default app is
		// used.
		TenantBox.Text = ((account.ClientId.Length > 0) ? account.TenantId : string.Empty);
		TenantBox.PlaceholderText = L.T("nur mit eigener Client-Id, z. B. firma.onmicrosoft.com");
		ClientIdBox.PlaceholderText = L.T("leer = Standard-App von WelnoTix.at");
		ClientIdBox.Text = account.ClientId;
		SharedBox.Text = string.Join(Environment.NewLine, account.SharedMailboxes);
		ShowDiscoveredMailboxes(account);
		DiscoverNowButton.IsVisible = !_isNew;
		UpdateClientIdHint();
		UpdateLoginStatus(null);
		_googleLoginClientId = account.GoogleClientId.Trim();
		GoogleMailBox.IsChecked = account.GoogleMailOAuth;
		GoogleClientIdBox.Text = account.GoogleClientId;
		GoogleClientIdBox.PlaceholderText = L.T("leer = Vorgabe (siehe unten)");
		GoogleSecretBox.PlaceholderText = ((account.GoogleProtectedClientSecret.Length > 0) ? L.T("gespeichert – leer lassen zum Beibehalten") : string.Empty);
		GoogleAppGroup.Text = ((account.GoogleClientId.Length > 0) ? L.T("Eigener Google-OAuth-Client (aktiv)") : L.T("Erweitert: eigener Google-OAuth-Client (nur falls nötig)"));
		UpdateGoogleClientHint();
		IntervalBox.Value = Math.Clamp(account.SyncIntervalMinutes, 1, 1440);
		int offline = OfflineWindow.Days(account);
		// A 0 in both the choices and the account value becomes 100000, so 0 is treated as larger
		// than any other choice. A stored 0 still matches the 0 choice exactly.
		SelectNearest(OfflineBox, OfflineWindow.ChoiceDays.Select((int v) => (v == 0) ? 100000 : v).ToArray(), (offline == 0) ? 100000 : offline);
		LeaveOnServerBox.IsChecked = account.LeaveOnServer;
		RemoveFromServerBox.IsChecked = account.RemoveFromServerDays > 0;
		// With removal off the checkbox is cleared and the days box shows 14. An enabled value is
		// clamped to 1–3650.
		RemoveDaysBox.Value = ((account.RemoveFromServerDays > 0) ? Math.Clamp(account.RemoveFromServerDays, 1, 3650) : 14);
		SaveSentBox.IsChecked = account.SaveSentOnServer;
		IdleBox.IsChecked = account.UseIdle;
		SyncJunkBox.IsChecked = account.SyncJunk;
		// Seconds map to indexes: 0 or less gives 0, 1–15 gives 1, 16–30 gives 2, and over 30
		// gives 3. For example, 20 selects index 2.
		QuickPollBox.SelectedIndex = ((account.QuickPollSeconds > 30) ? 3 : ((account.QuickPollSeconds > 15) ? 2 : ((account.QuickPollSeconds <= 0) ? 0 : 1)));
		QuickPollCaption.IsVisible = (QuickPollBox.IsVisible = (QuickPollHint.IsVisible = account.Kind == AccountKind.ExchangeMapiHttp));
		AcceptAllBox.IsChecked = account.AcceptAllCertificates;
		LeaveOnServerBox.IsVisible = (RemoveFromServerPanel.IsVisible = account.Kind == AccountKind.Pop3);
		UpdateRemoveFromServer();
		OfflineCaption.IsVisible = (OfflineBox.IsVisible = (OfflineHint.IsVisible = account.Kind != AccountKind.Pop3));
		SaveSentBox.IsVisible = (IdleBox.IsVisible = (SyncJunkBox.IsVisible = account.Kind == AccountKind.Imap || account.Kind == AccountKind.Jmap));
		if (IsJmap)
		{
			IdleBox.Content = L.T("Push (EventSource) für neue Nachrichten verwenden");
		}
		AcceptAllBox.IsVisible = (AcceptAllHint.IsVisible = !IsM365);
		// _loading is cleared first so that these two updates run once with all final values.
		_loading = false;
		UpdateSmtpEnabled();
		UpdateGoogleStatus(null);
		Tabs.SelectedItem = GeneralTab;
	}

	private async Task OpenedAsync()
	{
		(_isNew ? EmailBox : AccountNameBox).Focus();
		await LoadSignaturesAsync();
		await LoadCalendarsAsync();
		await LoadContactFoldersAsync();
		if (IsM365)
		{
			await UpdateConsentAsync();
		}
	}

	private static void SelectNearest(ComboBox combo, IReadOnlyList<int> values, int value)
	{
		// The comparison is strict, so on a tie the earlier index wins. For example, values [1, 7,
		// 30] and value 4 select index 0.
		int best = 0;
		for (int i = 1; i < values.Count; i++)
		{
			if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value))
			{
				best = i;
			}
		}
		combo.SelectedIndex = best;
	}

	private static void SelectValue<T>(ComboBox combo, T value)
	{
		// A null ItemsSource gives an empty list and so no selection. When no value matches, the
		// first entry is selected.
		List<Entry<T>> entries = combo.ItemsSource?.Cast<Entry<T>>().ToList() ?? new List<Entry<T>>();
		combo.SelectedItem = entries.FirstOrDefault((Entry<T> e) => EqualityComparer<T>.Default.Equals(e.Value, value)) ?? entries.FirstOrDefault();
	}

	private async Task UpdateConsentAsync()
	{
		if (_account == null)
		{
			return;
		}
		bool granted = false;
		// Consent is checked only for a signed-in account that does not need a new login.
		// Otherwise granted stays false and the consent controls show.
		if (!string.IsNullOrEmpty(_account.MsalAccountId) && !_account.NeedsLogin)
		{
			try
			{
				using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(30.0));
				// Both tokens must be obtained. Because of &&, the shared-contact token is
				// requested only after a group token is returned.
				granted = await GraphAuth.TryGetGroupTokenAsync(_account, Program.Settings, cts.Token) != null && await GraphAuth.TryGetSharedContactTokenAsync(_account, Program.Settings, cts.Token) != null;
			}
			catch (Exception)
			{
			}
		}
		// Any failure or timeout above leaves granted false, which shows the hint, the link and
		// the consent button.
		ConsentHint.IsVisible = (ConsentWhyLink.IsVisible = !granted);
		AdminConsentButton.IsVisible = !granted;
	}

	private async Task LoadCalendarsAsync()
	{
		List<FolderItem> calendars = new List<FolderItem>();
		try
		{
			// Calendars are queried only for an existing account with a session; otherwise the
			// list stays empty.
			if (_session != null && _account != null && !_isNew)
			{
				List<FolderItem> folders = await _session.Items.GetFoldersAsync(FolderKind.Calendar);
				// Only this account's writable calendars are kept. Those with an empty Mailbox
				// sort first (false before true), then by name ignoring case.
				calendars = folders
					.Where(f => f.AccountId == _account.Id && !f.ReadOnly)
					.OrderBy(f => f.Mailbox.Length > 0)
					.ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
					.ToList();
			}
		}
		catch (Exception ex)
		{
			// A load error is shown, and the list is still built from the calendars gathered so
			// far.
			await Dialogs.ErrorAsync(this, L.T("Kalender laden"), ex);
		}
		if (_account == null)
		{
			return;
		}
		// The main calendar becomes the first entry with an empty value and is left out of the
		// remaining entries, which carry folder ids.
		FolderItem main = ItemService.MainCalendar(calendars);
		List<Entry<string>> entries = new List<Entry<string>>
		{
			new Entry<string>(((main != null) ? ("Hauptkalender (" + main.Name + ")") : L.T("Hauptkalender")), string.Empty)
		};
		entries.AddRange(from f in calendars
			where f != main
			select new Entry<string>(f.Name, f.Id));
		DefaultCalendarBox.ItemsSource = entries;
		// An empty DefaultCalendarId matches the main entry. An id not in the list also falls back
		// to the first entry.
		SelectValue(DefaultCalendarBox, _account.DefaultCalendarId);
		// The choice is shown only when more than one writable calendar exists.
		_calendarChoice = calendars.Count > 1;
		DefaultCalendarCaption.IsVisible = (DefaultCalendarBox.IsVisible = _calendarChoice);
	}
}
