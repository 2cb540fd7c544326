using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.Localization;
using WelnoTix.Licensing;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Fordert den Lizenzschlüssel für IxneVio über den Lizenzdienst und zusätzlich per E-Mail an; bei einer
/// Lizenzform mit Zahlung kommt zuerst der Zahlungslink, der Schlüssel folgt nach der Zahlung. Kann die
/// Anforderung weder über den Dienst noch per E-Mail gesendet werden, wird sie in die Zwischenablage kopiert.
/// Ein bereits erhaltener Schlüssel lässt sich hier eintragen.
/// </summary>
public partial class LicenseWindow : Window
{
	private readonly LicenseClient? _license;
	private IBrush? _normalForeground;
	private bool _closed;

	/// <summary>Akzentfarbe des Statustextes bei gültiger Lizenz (Ressource DcAccentDark).</summary>
	private static IBrush? Accent => AppTheme.Brush("AccentDark");

	/// <summary>Die Lizenzanforderung – wird in OnOpened geladen.</summary>
	private LicenseData _data = new();

	/// <summary>Entwurfsinstanz für den XAML-Designer.</summary>
	public LicenseWindow()
	{
		InitializeComponent();
	}

	/// <param name="license">Lizenz-Client, über den Anforderung, Speicherung und Schlüssel laufen.</param>
	public LicenseWindow(LicenseClient license) : this()
	{
		_license = license;
		UiText.Apply(this);
		LogoImage.Source = AppIcon.Logo;
		TitleText.Text = L.T("{0} lizenzieren", "IxneVio");
		HintText.Text = L.T("Die Anforderung wird über Ihr E-Mail-Konto an {0} gesendet, der Lizenzschlüssel kommt an diese Adresse.", "license@vendor.example");

		// Die normale Schriftfarbe der Statuszeile merken; der Lizenz-Hinweis wird in Akzentfarbe angezeigt.
		_normalForeground = StatusText.Foreground;

		PlanBox.SelectionChanged += (_, _) => ShowPlanInfo();
		RequestButton.Click += async (_, _) => await RequestAsync();
		HaveKeyButton.Click += async (_, _) => await HaveKeyAsync();
		LaterButton.Click += (_, _) => Close(false);
		Opened += (_, _) => OnOpened();
	}

	/// <summary>Der verwendete Client – im Konstruktor gesetzt, solange das Fenster angezeigt wird.</summary>
	private LicenseClient License => _license ?? throw new System.InvalidOperationException();

	/// <summary>Öffnet das Fenster für die gespeicherte Anforderung und holt bei Verbindung die angebotenen
	/// Lizenzformen vom Server.</summary>
	private void OnOpened()
	{
		_data = License.Load();
		NameBox.Text = _data.Name;
		CompanyBox.Text = _data.Company;
		AddressBox.Text = _data.Address;
		EmailBox.Text = _data.Email;
		if (_data.Name.Length == 0 && _data.Email.Length == 0)
			PrefillAsync();
		UpdateStatus();
		LoadPlansAsync();
		RefreshKeyAsync();
		NameBox.Focus();
	}

	/// <summary>Vermerkt den Abbau des Fensters, damit ein zu spät eintreffender Server-Aufruf die gerade beendete Seite nicht noch umbaut.</summary>
	protected override void OnClosed(System.EventArgs e)
	{
		_closed = true;
		base.OnClosed(e);
	}

	/// <summary>
	/// Holt die angebotenen Lizenzformen und füllt die Auswahl. Ein nicht erreichbarer Server ist kein
	/// Fehler – die Anforderung geht dann per E-Mail.
	/// </summary>
	private async System.Threading.Tasks.Task LoadPlansAsync()
	{
		PlanBox.IsEnabled = false;
		if (!License.IsConfigured)
		{
			PlanInfoText.Text = L.T("Die Lizenzform wird per E-Mail vereinbart.");
			return;
		}
		try
		{
			var plans = await License.GetPlansAsync();
			// The window can close while the plan request is pending; OnClosed sets _closed, so a
			// late reply leaves the closed window's controls alone.
			if (_closed) return;
			// Preselection order: the stored plan id (case-insensitive), then the plan flagged
			// IsDefault, then the first one. An empty list selects nothing.
			PlanBox.ItemsSource = plans;
			// Vorauswahl: zuletzt gewählter Tarif, sonst der Standardtarif des Servers, sonst der erste.
			var selected = plans.FirstOrDefault(p => string.Equals(p.Id, _data.Plan, System.StringComparison.OrdinalIgnoreCase))
				?? plans.FirstOrDefault(p => p.IsDefault)
				?? plans.FirstOrDefault();
			PlanBox.SelectedItem = selected;
			PlanBox.IsEnabled = plans.Count > 1;
			if (selected is null) PlanInfoText.Text = string.Empty;
			else ShowPlanInfo();
		}
		catch (System.Exception ex) when (ex is System.Net.Http.HttpRequestException or System.Threading.Tasks.TaskCanceledException or System.Text.Json.JsonException)
		{
			LinuxServices.WriteLog(L.T("Lizenzformen laden"), ex);
			if (!_closed)
				PlanInfoText.Text = L.T("Die Lizenzformen sind gerade nicht erreichbar – die Anforderung geht per E-Mail.");
		}
	}

	/// <summary>Gleicht beim Öffnen die Lizenz mit dem Server ab und holt dabei den Schlüssel; bei einer Änderung wird die Anzeige aktualisiert.</summary>
	private async System.Threading.Tasks.Task RefreshKeyAsync()
	{
		try
		{
			var changed = await License.RefreshAsync(fetchKey: true);
			// The request data is reloaded only when the refresh reports a change.
			if (!changed || _closed) return;
			_data = License.Load();
			UpdateStatus();
		}
		catch (System.Exception ex)
		{
			LinuxServices.WriteLog(L.T("Lizenz verlängern"), ex);
		}
	}

	/// <summary>Zeigt unter der Lizenzform ihre Beschreibung – bei Lizenzformen mit Zahlung ergänzt um den Ablauf.</summary>
	private void ShowPlanInfo()
	{
		if (PlanBox.SelectedItem is not LicensePlanInfo plan) return;
		var info = plan.Description;
		// The space is added only after a non-empty description, e.g. "" + null + hint gives just
		// the hint with no leading blank.
		if (plan.RequiresPayment)
			info += (info.Length > 0 ? " " : null)
				+ (plan.TrialDays > 0
					? L.T("Zum Testen {0} Tage gleich mit Schlüssel, danach nach Zahlung.", plan.TrialDays)
					: L.T("Den Schlüssel erhalten Sie nach der Zahlung."));
		PlanInfoText.Text = info;
	}

	/// <summary>
	/// Schlägt Name und E-Mail-Adresse vor. Nur ausfüllen, wenn in den Feldern noch nichts steht.
	/// </summary>
	private async System.Threading.Tasks.Task PrefillAsync()
	{
		try
		{
			var contact = await LinuxServices.SuggestContactAsync();
			if (contact is null || _closed) return;
			if (string.IsNullOrEmpty(NameBox.Text)) NameBox.Text = contact.Value.Name;
			// Only empty fields are filled, because the user may have typed while the suggestion
			// was being fetched.
			if (string.IsNullOrEmpty(EmailBox.Text)) EmailBox.Text = contact.Value.Email;
		}
		catch (System.Exception ex)
		{
			LinuxServices.WriteLog(L.T("Lizenz: Name und Adresse vorschlagen"), ex);
		}
	}

	/// <summary>Stellt im Statustext dar, für welche Adresse die Lizenz gilt, ob sie abgelaufen ist oder wann sie angefordert wurde.</summary>
	private void UpdateStatus()
	{
		var licensed = License.LicensedEmail(_data);
		var key = License.KeyInfo(_data);
		// Reset on every call, because an earlier call may have switched the text to the accent
		// colour.
		StatusText.Foreground = _normalForeground;
		// A key exists but LicensedEmail returns null for it; this branch shows that key as
		// expired with its ValidUntilUtc date.
		if (licensed is null && key is not null)
		{
			StatusText.Text = L.T("Die Lizenz für {0} ist am {1:d} abgelaufen – bitte verlängern.",
				key.Email, key.ValidUntilUtc!.Value.ToLocalTime());
			HaveKeyButton.Content = L.T("Lizenzschlüssel ändern…");
			return;
		}
		if (licensed is not null)
		{
			StatusText.Text = L.T("Lizenziert für ") + licensed
				+ (key?.ValidUntilUtc is { } validUntil ? L.T(", gültig bis {0:d}", validUntil.ToLocalTime()) : null)
				+ L.T(" – vielen Dank!");
			StatusText.Foreground = Accent;
			HaveKeyButton.Content = L.T("Lizenzschlüssel ändern…");
			LaterButton.Content = L.T("Schließen");
			// Once licensed, Enter closes the window instead of sending another request.
			RequestButton.IsDefault = false;
			RequestButton.Classes.Remove("accent");
			LaterButton.IsDefault = true;
			return;
		}
		if (_data.RequestedUtc is { } requestedUtc)
			StatusText.Text = L.T("Lizenz angefordert am {0:d} – noch kein Lizenzschlüssel eingetragen.", requestedUtc.ToLocalTime());
		else
			StatusText.Text = L.T("Noch kein Lizenzschlüssel eingetragen.");
	}

	/// <summary>Übernimmt die Eingabefelder in die Anforderung.</summary>
	private void TakeFields()
	{
		_data.Name = (NameBox.Text ?? string.Empty).Trim();
		_data.Company = (CompanyBox.Text ?? string.Empty).Trim();
		_data.Address = (AddressBox.Text ?? string.Empty).Trim();
		_data.Email = (EmailBox.Text ?? string.Empty).Trim();
	}

	/// <summary>Prüft, ob der eingegebene Text eine gültige E-Mail-Adresse ist, und liefert die Adresse ohne Anzeigenamen.</summary>
	private static bool TryParseAddress(string text, out string address)
	{
		address = string.Empty;
		try
		{
			var parsed = new System.Net.Mail.MailAddress(text);
			address = parsed.Address;
			return address.Contains('@');
		}
		catch (System.FormatException)
		{
			return false;
		}
	}

	/// <summary>Überschrift der Hinweisdialoge – der Fenstertitel.</summary>
	private string Caption => Title ?? L.T("Lizenz");

	/// <summary>Übernimmt die Felder und sendet die Anforderung an den Lizenzdienst und zusätzlich per E-Mail – bei einer Lizenzform mit Zahlung erhält man den Zahlungslink, der Schlüssel kommt nach der Zahlung.</summary>
	private async System.Threading.Tasks.Task RequestAsync()
	{
		TakeFields();
		if (_data.Name.Length == 0 && _data.Company.Length == 0)
		{
			await Dialogs.InfoAsync(this, Caption, L.T("Bitte geben Sie Ihren Namen oder Ihre Firma an."));
			NameBox.Focus();
			return;
		}
		if (!TryParseAddress(_data.Email, out var address))
		{
			await Dialogs.InfoAsync(this, Caption, L.T("Bitte geben Sie eine gültige E-Mail-Adresse an – an sie wird der Lizenzschlüssel gesendet."));
			EmailBox.Focus();
			return;
		}
		var name = _data.Name.Length > 0 ? _data.Name : _data.Company;
		var plan = PlanBox.SelectedItem as LicensePlanInfo;
		// With no plan selected, an empty Plan is stored, and the next opening falls back to the
		// server's default plan.
		_data.Plan = plan?.Id ?? string.Empty;
		// Disabled so a second click cannot start a parallel request. The finally block re-enables
		// it on every path, early returns included.
		RequestButton.IsEnabled = false;
		Cursor = new Cursor(StandardCursorType.Wait);
		try
		{
			// Zuerst die Lizenz-API; lehnt sie die Anforderung ab, wird abgebrochen.
			// Die E-Mail geht in jedem anderen Fall zusätzlich.
			var serviceResult = L.T("nicht verwendet (keine Adresse eingestellt)");
			var serviceSent = false;
			var paymentRequired = false;
			if (License.IsConfigured)
			{
				try
				{
					var result = await License.RequestAsync(_data, address, LinuxServices.AppVersion, plan?.Id);
					// On rejection, no mail is sent and nothing is saved. The finally block still
					// restores the cursor and the button.
					if (!result.Sent)
					{
						await Dialogs.InfoAsync(this, Caption, L.T("Die Lizenzanforderung wurde abgelehnt: ") + result.Error);
						return;
					}
					serviceSent = true;
					paymentRequired = result.PaymentRequired;
					serviceResult = paymentRequired
						? L.T("erfolgreich – Zahlungslink für „{0}“ automatisch an {1} gesendet", plan?.Name, address)
						: L.T("erfolgreich – Lizenzschlüssel automatisch an {0} gesendet", address);
				}
				catch (System.Exception ex) when (ex is System.Net.Http.HttpRequestException or System.Threading.Tasks.TaskCanceledException
					or System.Text.Json.JsonException)
				{
					// Only network, timeout and JSON failures fall through to the mail path; any
					// other exception aborts through the outer catch.
					LinuxServices.WriteLog(L.T("Lizenz über die Lizenz-API anfordern – weiter per E-Mail"), ex);
					serviceResult = L.T("nicht erfolgreich – ") + ex.Message;
				}
			}

			var text = License.RequestText(_data, LinuxServices.AppVersion) + System.Environment.NewLine
				+ "Lizenz-API: " + serviceResult;
			var subject = L.T("Lizenzanforderung {0} – ", "IxneVio") + name
				+ (serviceSent ? L.T(" – Schlüssel automatisch gesendet") : L.T(" – bitte Schlüssel senden"));
			string? mailSender = null;
			// The catch only applies when the service already accepted the request. Otherwise a
			// mail exception goes to the outer catch, which shows an error dialog and skips the
			// clipboard copy below.
			try
			{
				mailSender = await LinuxServices.SendMailAsync(new VendorMail("license@vendor.example", subject, text, name, address,
					System.Array.Empty<WelnoTix.Feedback.Client.FeedbackAttachment>()));
				if (mailSender is not null)
					LinuxServices.WriteLog(L.T("Lizenzanforderung per E-Mail über {0} für {1} (Lizenz-API: {2})", mailSender, address, serviceSent ? "erfolgreich" : "nicht erfolgreich"));
			}
			catch (System.Exception ex) when (serviceSent)
			{
				// Die Anforderung liegt bereits beim Lizenzdienst – ein Fehler der zusätzlichen Mail wird nur protokolliert.
				LinuxServices.WriteLog(L.T("Lizenzanforderung per E-Mail nach erfolgreichem API-Aufruf"), ex);
			}
			// The clipboard path is reached only when the service was not used or failed with a
			// network, timeout or JSON error, and SendMailAsync returned null.
			if (!serviceSent && mailSender is null)
			{
				// Weder der Lizenzdienst noch eine Mail hat geholfen: Inhalt in die Zwischenablage und Anforderung vormerken.
				if (Clipboard is { } clipboard)
					await clipboard.SetTextAsync("An: license@vendor.example" + System.Environment.NewLine
						+ L.T("Betreff: ") + subject + System.Environment.NewLine + System.Environment.NewLine + text);
				// Fields and plan are saved, but RequestedUtc is left unset, so the status line
				// does not claim a request was sent.
				License.Save(_data);
				await Dialogs.InfoAsync(this, Caption,
					L.T("Die Lizenzanforderung konnte nicht gesendet werden. Sie wurde in die Zwischenablage kopiert – ")
					+ L.T("bitte senden Sie sie an {0}.", "license@vendor.example"));
				return;
			}
			// RequestedUtc is set only after the service or the mail actually took the request.
			_data.RequestedUtc = System.DateTime.UtcNow;
			License.Save(_data);
			// Abschlussmeldung je nach Weg, auf dem die Anforderung gesendet wurde.
			var sep = System.Environment.NewLine + System.Environment.NewLine;
			string message;
			if (paymentRequired)
				message = L.T("Vielen Dank! Der Zahlungslink für „{0}“ wurde soeben per E-Mail an {1} gesendet.", plan?.Name, address) + sep
					+ L.T("Nach der Zahlung erhalten Sie den Lizenzschlüssel per E-Mail. Falls die E-Mail nicht in wenigen Minuten ") + L.T("ankommt, sehen Sie bitte auch im Junk-E-Mail-Ordner nach.") + sep
					+ L.T("Nach erfolgter Zahlung erhalten Sie selbstverständlich eine offizielle, umsatzsteuerkonforme Rechnung.");
			else if (serviceSent)
				message = L.T("Vielen Dank! Ihr Lizenzschlüssel wurde soeben per E-Mail an {0} gesendet.", address) + sep
					+ L.T("Falls er nicht in wenigen Minuten ankommt, sehen Sie bitte auch im Junk-E-Mail-Ordner nach. ") + L.T("Tragen Sie ihn dann hier unter „Ich habe bereits einen Lizenzschlüssel“ ein.");
			else
				message = L.T("Vielen Dank! Die Lizenzanforderung wurde über {0} an {1} gesendet.", mailSender, "license@vendor.example") + sep
					+ L.T("Sie erhalten den Lizenzschlüssel per E-Mail an {0}. Tragen Sie ihn dann hier unter „Ich habe bereits einen Lizenzschlüssel“ ein.", address);
			await Dialogs.InfoAsync(this, Caption, message);
			Close(true);
		}
		catch (System.Exception ex)
		{
			LinuxServices.WriteLog(L.T("Lizenz anfordern"), ex);
			await Dialogs.InfoAsync(this, Caption, L.T("Die Lizenz konnte nicht angefordert werden: ") + ex.Message);
		}
		finally
		{
			Cursor = Cursor.Default;
			RequestButton.IsEnabled = true;
		}
	}

	/// <summary>Speichert die Felder, öffnet die Eingabe des Schlüssels und schließt das Fenster, sobald er eingetragen ist.</summary>
	private async System.Threading.Tasks.Task HaveKeyAsync()
	{
		TakeFields();
		// Saved before the key dialog opens, so the entered fields persist even if that dialog is
		// cancelled.
		License.Save(_data);
		// The address of an earlier key takes precedence over the request address.
		var entry = new LicenseKeyWindow(License, _data.KeyEmail.Length > 0 ? _data.KeyEmail : _data.Email);
		if (await entry.ShowDialog<bool>(this))
		{
			_data = License.Load();
			UpdateStatus();
			await Dialogs.InfoAsync(this, Caption,
				L.T("Vielen Dank! Der Lizenzschlüssel wurde eingetragen – der Lizenzhinweis erscheint nicht mehr."));
			Close(true);
		}
	}
}
