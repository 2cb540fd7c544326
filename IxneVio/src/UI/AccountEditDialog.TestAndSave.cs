/*
 * Checks the account dialog's inputs according to the account kind, tests the connection against a
 * copy of the account, and writes the form back into the account when OK is pressed. Both button
 * handlers call ValidateInput first. The test fills a clone through ReadInto, so the edited
 * account stays unchanged until OK. Each test probe adds one result line, and the lines are shown
 * together in a message box. Closing the form cancels the dialog's pending operations through its
 * cancellation token sources.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WelnoTix.Localization;
using System.Windows.Forms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Sync.ActiveSync;
using WelnoTix.MailClient.IxneVio.Sync.Ews;
using WelnoTix.MailClient.IxneVio.Sync.Jmap;
using WelnoTix.MailClient.IxneVio.Sync.MapiHttp;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class AccountEditDialog : Form
{
	/// <summary>Prüft alle Eingaben.</summary>
	private bool ValidateInput()
	{
		// With no account loaded, validation fails silently and no warning is shown.
		if (_account == null)
		{
			return false;
		}

		if (!ValidateAliases())
		{
			return false;
		}

		var email = txtEmail.Text.Trim();


		// For Microsoft 365 the address may be empty once a sign-in has stored MsalAccountId. If
		// an address is typed, it must contain '@'.
		if (IsM365)
		{
			if (email.Length > 0 && !email.Contains('@'))
			{
				DialogHelper.Warn(this, L.T("Bitte eine gültige E-Mail-Adresse eingeben."), txtEmail);
				return false;
			}
			if (email.Length == 0 && string.IsNullOrEmpty(_account.MsalAccountId))
			{
				DialogHelper.Warn(this, L.T("Bitte die E-Mail-Adresse eingeben oder sich über „Anmelden…“ anmelden."), txtEmail);
				return false;
			}
			// The checks short-circuit, so only the first failing check shows its warning.
			return ValidateEntra()
				&& ValidateShared()
				&& ValidateGoogle();
		}

		// DAV accounts may leave the address empty, while EAS, EWS and JMAP need one with '@'. No
		// password is required on this path.
		if (IsDav || IsEas || IsEws || IsJmap)
		{
			if ((IsEas || IsEws || IsJmap) && (email.Length == 0 || !email.Contains('@')))
			{
				DialogHelper.Warn(this,
					L.T("Bitte eine gültige E-Mail-Adresse eingeben."), txtEmail);
				return false;
			}

			if (txtInHost.Text.Trim().Length == 0)
			{
				tabs.SelectedTab = tabServer;
				DialogHelper.Warn(this,
					L.T("Bitte die Serveradresse angeben."), txtInHost);
				return false;
			}

			// The user name falls back to the address. The second check still fails when both are
			// empty, for example a DAV account with no address.
			if (txtUser.Text.Trim().Length == 0)
			{
				txtUser.Text = email;
			}

			if (txtUser.Text.Trim().Length == 0)
			{
				tabs.SelectedTab = tabServer;
				DialogHelper.Warn(this,
					L.T("Bitte den Benutzernamen angeben."), txtUser);
				return false;
			}

			return true;
		}

		// The remaining kinds are IMAP and POP3, which need an address, incoming and outgoing
		// hosts, and credentials.
		if (email.Length == 0 || !email.Contains('@'))
		{
			DialogHelper.Warn(this, L.T("Bitte eine gültige E-Mail-Adresse eingeben."), txtEmail);
			return false;
		}
		if (txtInHost.Text.Trim().Length == 0)
		{
			DialogHelper.Warn(this, L.T("Bitte den Posteingangsserver angeben (oder „Automatisch ermitteln“ verwenden)."), txtInHost);
			return false;
		}
		if (txtUser.Text.Trim().Length == 0)
		{
			txtUser.Text = email;
		}

		// signingIn is true when Google OAuth applies to the current form state. It relaxes the
		// password rules below and rules out DAV.
		var signingIn = GoogleAuth.UsesMailOAuth(GoogleDraft());
		if (chkGoogleMail.Checked && !signingIn)
		{
			tabs.SelectedTab = tabGoogle;
			DialogHelper.Warn(this, L.T("Die Google-Anmeldung für E-Mail gibt es nur für Gmail- und Google-Workspace-Konten (IMAP oder POP3 bei Google)."), chkGoogleMail);
			return false;
		}

		// An empty incoming password is accepted only with Google sign-in or when HarborAuth
		// applies to the account.
		if (IncomingPassword.Length == 0 && !signingIn && !HarborAuth.UsesHarbor(_account))
		{
			DialogHelper.Warn(this, L.T("Bitte das Kennwort für den Posteingangsserver eingeben."), txtPassword);
			return false;
		}
		if (txtOutHost.Text.Trim().Length == 0)
		{
			DialogHelper.Warn(this, L.T("Bitte den Postausgangsserver (SMTP) angeben."), txtOutHost);
			return false;
		}
		// Separate SMTP credentials are checked only when SMTP authentication is on and the
		// incoming credentials are not reused.
		if (chkSmtpAuth.Checked && !chkSmtpSame.Checked)
		{
			if (txtSmtpUser.Text.Trim().Length == 0)
			{
				DialogHelper.Warn(this, L.T("Bitte den Benutzernamen für den Postausgangsserver angeben."), txtSmtpUser);
				return false;
			}
			if (SmtpPassword.Length == 0 && !signingIn)
			{
				DialogHelper.Warn(this, L.T("Bitte das Kennwort für den Postausgangsserver eingeben."), txtSmtpPassword);
				return false;
			}
		}
		// DAV fields count only when the DAV tab is shown and enabled.
		if (tabs.TabPages.Contains(tabDav) && chkDav.Checked)
		{
			if (txtDavUrl.Text.Trim().Length == 0)
			{
				tabs.SelectedTab = tabDav;
				DialogHelper.Warn(this, L.T("Bitte die Serveradresse für Kalender und Kontakte angeben (oder „Automatisch suchen“ verwenden)."), txtDavUrl);
				return false;
			}
			if (signingIn)
			{
				tabs.SelectedTab = tabDav;
				DialogHelper.Warn(this, L.T("Kalender und Kontakte brauchen ein Kennwort; mit der Google-Anmeldung ist das nicht möglich."), chkDav);
				return false;
			}
		}
		return ValidateGoogle();
	}

	private async void btnTest_Click(object? sender, EventArgs e)
	{
		var app = IxneVioAppContext.Current;
		if (_account == null || !ValidateInput())
		{
			return;
		}

		// The test runs on a clone filled from the form, so nothing typed reaches _account before
		// OK.
		var temp = DialogHelper.Clone(_account);
		ReadInto(temp);

		var inPassword = IncomingPassword;
		// When SMTP reuses the incoming credentials, the incoming user name and password are sent;
		// otherwise the SMTP fields are used.
		var smtpUser = temp.SmtpUseIncomingCredentials ? temp.UserName : temp.SmtpUserName;
		var smtpPassword = temp.SmtpUseIncomingCredentials ? inPassword : SmtpPassword;

		// Both buttons are disabled so a second test or an OK cannot start while probes run. The
		// finally block turns them back on.
		btnTest.Enabled = btnOk.Enabled = false;
		UseWaitCursor = true;
		var lines = new List<string>();
		var allOk = true;
		// A single 45-second timeout covers all probes together, so later probes get only the time
		// that is left.
		using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(45));
		var ct = cts.Token;

		// Jede Prüfung schreibt genau eine Zeile (✓ oder ✗ mit Grund); ein Fehler hält die weiteren nicht auf.
		async Task Probe(string title, Func<Task> test)
		{
			try
			{
				await test();
				lines.Add("✓ " + title);
			}
			catch (Exception ex)
			{
				allOk = false;
				lines.Add("✗ " + title + ": " + ErrorText.Describe(ex));
			}
		}

		try
		{
			if (temp.Kind == AccountKind.Microsoft365)
			{
				// Without an app context the handler returns with no message. The finally block
				// still restores the buttons.
				if (app == null)
				{
					return;
				}
				await Probe(
					L.T("Microsoft 365 (Anmeldung)"),
					() => GraphAuth.GetTokenAsync(temp, app.Settings, ct));
			}
			else if (temp.Kind == AccountKind.ExchangeMapiHttp)
			{
				// Ohne Benutzernamen meldet Connectivity schlicht „keine Berechtigung“ (401) — den
				// Zugangsnamen aber kennt der Benutzer selbst nicht, also leiten wir ihn wie sonst
				// aus der E-Mail-Adresse her.
				if (temp.UserName.Length == 0)
				{
					// Connectivity needs a user name, so the address fills in for an empty one on
					// the clone only.
					temp.UserName = temp.EmailAddress;
				}
				string? summary = null;
				await Probe(
					L.T("Exchange MAPI over HTTP {0}", temp.IncomingHost),
					async () => summary = await MapiClient.TestAsync(temp, inPassword, ct));
				// summary is set only when the test returned a value, so the summary is appended
				// to the ✓ line just added.
				if (summary != null)
				{
					lines[^1] += $" ({summary})";
				}
				await Probe(
					L.T("Postausgangsserver (SMTP) {0}:{1}", temp.SmtpHost, temp.SmtpPort),
					() => SmtpSender.TestAsync(temp, smtpUser, smtpPassword, ct, app?.Settings));
			}
			else if (temp.Kind == AccountKind.ExchangeActiveSync)
			{
				if (temp.UserName.Length == 0)
				{
					temp.UserName = temp.EmailAddress;
				}
				string? easSummary = null;
				await Probe(
					L.T("Exchange ActiveSync {0}", temp.IncomingHost),
					async () => easSummary = await ActiveSyncConnector.TestAsync(temp, inPassword, ct));
				if (easSummary != null)
				{
					lines[^1] += $" ({easSummary})";
				}
			}
			else if (temp.Kind == AccountKind.ExchangeEws)
			{
				if (temp.UserName.Length == 0)
				{
					temp.UserName = temp.EmailAddress;
				}
				string? ewsSummary = null;
				await Probe(
					L.T("Exchange-Webdienste (EWS) {0}", temp.IncomingHost),
					async () => ewsSummary = await EwsConnector.TestAsync(temp, inPassword, ct));
				if (ewsSummary != null)
				{
					lines[^1] += $" ({ewsSummary})";
				}
			}
			else if (temp.Kind == AccountKind.Jmap)
			{
				if (temp.UserName.Length == 0)
				{
					temp.UserName = temp.EmailAddress;
				}
				string? jmapSummary = null;
				await Probe(
					L.T("JMAP {0}", temp.IncomingHost),
					async () => jmapSummary = await JmapConnector.TestAsync(temp, inPassword, ct));
				if (jmapSummary != null)
				{
					lines[^1] += $" ({jmapSummary})";
				}
			}
			else if (temp.Kind == AccountKind.CalDav)
			{
				// Ohne Benutzernamen meldet der Server schlicht „keine Berechtigung“ (401, § 19.14).
				var davLogin = temp.UserName.Length > 0 ? temp.UserName : temp.EmailAddress;
				// The chosen login is written back so DavConnector uses it as the user name.
				temp.UserName = davLogin;
				string? davSummary = null;
				await Probe(
					L.T("CalDAV/CardDAV {0}", temp.IncomingHost),
					async () => davSummary = await DavConnector.TestAsync(temp, inPassword, ct));
				if (davSummary != null)
				{
					lines[^1] += $" ({davSummary})";
				}
			}
			else
			{
				if (temp.Kind == AccountKind.Pop3)
				{
					await Probe(
						L.T("Posteingangsserver (POP3) {0}:{1}", temp.IncomingHost, temp.IncomingPort),
						async () =>
						{
							using var pop = new MailKit.Net.Pop3.Pop3Client();
							// Certificate handling is set up before connecting so it applies to
							// the TLS handshake.
							SmtpSender.ConfigureCertificates(pop, temp);
							await pop.ConnectAsync(temp.IncomingHost, temp.IncomingPort,
								SmtpSender.Map(temp.IncomingSecurity, temp.IncomingPort), ct);
							// MailOAuth authenticates with either the Google token or the
							// password, depending on the account.
							await MailOAuth.AuthenticateAsync(pop, temp, temp.UserName, inPassword, OAuthContext.Of(app?.Settings), ct);
							// Passing true disconnects cleanly by sending QUIT before closing.
							await pop.DisconnectAsync(true, ct);
						});
				}
				else
				{
					await Probe(
						L.T("Posteingangsserver (IMAP) {0}:{1}", temp.IncomingHost, temp.IncomingPort),
						async () =>
						{
							using var imap = await ImapConnector.ConnectAsync(temp, temp.UserName, inPassword, ct, app?.Settings);
							await imap.DisconnectAsync(true, ct);
						});
				}

				await Probe(
					L.T("Postausgangsserver (SMTP) {0}:{1}", temp.SmtpHost, temp.SmtpPort),
					() => SmtpSender.TestAsync(temp, smtpUser, smtpPassword, ct, app?.Settings));

				// Eine eigene Serveradresse für Kalender und Kontakte wird so geprüft, wie sie im
				// Feld steht — gegen das Kopie-Konto, nicht gegen _account selbst.
				if (tabs.TabPages.Contains(tabDav) && chkDav.Checked)
				{
					// The DAV companion is derived from the clone and the URL as typed, not from
					// the saved account.
					var dav = AccountService.CreateDavCompanion(temp, txtDavUrl.Text);
					string? davSummary = null;
					await Probe(
						L.T("CalDAV/CardDAV {0}", dav.IncomingHost),
						async () => davSummary = await DavConnector.TestAsync(dav, inPassword, ct));
					if (davSummary != null)
					{
						lines[^1] += $" ({davSummary})";
					}
				}
			}
		}
		finally
		{
			// The form may have closed during the awaits, so controls are touched only while it
			// still exists.
			if (!IsDisposed)
			{
				UseWaitCursor = false;
				btnTest.Enabled = btnOk.Enabled = true;
			}
		}
		if (IsDisposed)
		{
			return;
		}

		// A failed Microsoft 365 test adds a hint to sign in again.
		if (temp.Kind == AccountKind.Microsoft365 && !allOk)
		{
			lines.Add(L.T("Bitte melden Sie sich über „Anmelden…“ (Registerkarte „Microsoft 365“) an."));
		}

		// Results are separated by blank lines. The warning icon appears if any probe failed.
		MessageBox.Show(this,
			string.Join(Environment.NewLine + Environment.NewLine, lines),
			L.T("Verbindung testen"),
			MessageBoxButtons.OK,
			allOk ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
	}

	private void btnOk_Click(object? sender, EventArgs e)
	{
		if (_account == null || !ValidateInput())
		{
			return;
		}

		// From here on the real account is changed, and validation has already passed.
		ReadInto(_account);

		// Wurde welnoTix-Client-ID geändert, gehört der eingetragene Anmeldestatus zu einer
		// anderen Anwendungsregistrierung. Deshalb: Eintrag weg.
		if (GoogleAuth.IsSignedIn(_account) && _account.GoogleClientId != _googleLoginClientId)
		{
			_account.GoogleProtectedRefreshToken = string.Empty;
			_account.GoogleEmail = string.Empty;
		}

		if (_account.Kind != AccountKind.Microsoft365)
		{
			// A password is replaced only when its field is non-empty, so an empty field keeps the
			// stored protected password. Microsoft 365 accounts skip this step.
			var inPass = txtPassword.Text;
			if (inPass.Length > 0)
			{
				_account.ProtectedPassword = SecretProtector.Protect(inPass);
			}
			// A separate SMTP password is stored only when SMTP authentication uses its own
			// credentials.
			if (_account.SmtpRequiresAuthentication && !_account.SmtpUseIncomingCredentials)
			{
				var smtpPass = txtSmtpPassword.Text;
				if (smtpPass.Length > 0)
				{
					_account.SmtpProtectedPassword = SecretProtector.Protect(smtpPass);
				}
			}
		}

		// DavAccount is created only when the DAV tab is shown, enabled and has a URL. Otherwise
		// it is null, and the caller can read it after DialogResult.OK.
		DavAccount = tabs.TabPages.Contains(tabDav) && chkDav.Checked && txtDavUrl.Text.Trim().Length > 0
			? AccountService.CreateDavCompanion(_account, txtDavUrl.Text)
			: null;
		DialogResult = DialogResult.OK;
	}

	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		// The base handler runs first, then background work is cancelled. The discovery and
		// general sources are also disposed and cleared, while the Google and Harbor sources are
		// only cancelled.
		base.OnFormClosed(e);
		_googleCts?.Cancel();
		_harborCts?.Cancel();
		_discoverCts?.Cancel();
		_discoverCts?.Dispose();
		_discoverCts = null;
		_cts?.Cancel();
		_cts?.Dispose();
		_cts = null;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
}
