/*
 * Fills the account dialog's server fields by detection and runs the browser sign-ins for
 * Microsoft and Google, plus the status display for the Harbor sign-in. The auto-detect button
 * branches by account type: CalDAV/CardDAV and JMAP use network discovery, MAPI/HTTP uses
 * Autodiscover with the typed password, and other accounts use the provider table with discovery
 * as a fallback. Network searches share one cancellation source, _discoverCts, so starting a new
 * search cancels the running one. Each await is followed by an IsDisposed check because the dialog
 * can close in the meantime. Fields are filled with _loading set so that change handlers which
 * test it stay quiet, and sign-ins work on a cloned account, copying only the results back on
 * success.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using WelnoTix.MailClient;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using WelnoTix.MailClient.IxneVio.Sync.Jmap;
using WelnoTix.MailClient.IxneVio.Sync.MapiHttp;
using MailKit.Net.Smtp;
using WelnoTix.Localization;
using WelnoTix.Windows.Forms.Extensions;
using SysEnv = System.Environment;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class AccountEditDialog : Form
{
    /// <summary>Erkennt Serveradresse und Ports aus der E-Mail-Adresse, prüft erkannte Dienste (JMAP/IMAP/SMTP und CalDAV/CardDAV) und füllt die Registerkarten. Bei unbekannter Domain werden die üblichen Servernamen eingetragen.</summary>
    private async void btnAutoDetect_Click(object? sender, EventArgs e)
    {
        // Nothing to fill without a bound account; the later code relies on _account being
        // non-null.
        if (_account == null) { return; }
        string email = txtEmail.Text.Trim();
        string domain = MailProviderDetector.DomainOf(email);
        // A domain without a dot, such as "user@localhost" or an empty address, is rejected before
        // any network lookup is started.
        if (domain.Length == 0 || !domain.Contains('.'))
        {
            DialogHelper.Warn(this, L.T("Bitte zuerst die E-Mail-Adresse eintragen (Registerkarte „Allgemein“)."), txtEmail);
            return;
        }

        // CalDAV/CardDAV: die Suche übernimmt <see cref="ServerDiscovery"/>.
        if (IsDav)
        {
            // No status label is passed, so DetectDavAsync reports its result in a message box;
            // the mail-table path below is skipped entirely.
            await DetectDavAsync(txtInHost, null);
            return;
        }
        // MAPI/HTTP: Der Abrufserver ist NICHT der Mailhost – Autodiscover erfragt ihn (MS-OXDISCO).
        if (IsMapi)
        {
            await DetectMapiAsync(email);
            return;
        }

        // JMAP: Die Serveradresse liegt unter der Domain hinter einem Well-Known-Ziel.
        if (IsJmap)
        {
            string? found = await DiscoverAsync(btnAutoDetect, ct => JmapClient.DiscoverAsync(email, ct));
            // The dialog may have closed during the search; writing to its controls then must be
            // avoided.
            if (IsDisposed) { return; }
            if (found != null)
            {
                txtInHost.Text = found;
            }
            else
            {
                DialogHelper.Warn(this, L.T("Für „{0}“ wurde kein JMAP-Dienst gefunden. Bitte die Serveradresse eintragen.", domain), txtInHost);
            }
            return;
        }

        // Table lookup first; its result is kept even when unknown, so a failed discovery still
        // leaves the usual server names from Detect to fill in.
        MailServerSettings settings = MailProviderDetector.Detect(email);
        if (!settings.Known)
        {
            // Keine Tabelle dafür: die Servereinstellungen werden gesucht – längst nicht jeder Anbieter antwortet.
            MailServerSettings? discovered = await DiscoverAsync(btnAutoDetect, ct => ServerDiscovery.DiscoverMailAsync(email, ct));
            if (IsDisposed) { return; }
            if (discovered != null)
            {
                settings = discovered;
            }
        }

        // Set while the fields are written so handlers that check _loading, such as
        // chkDav_CheckedChanged, do not react to these programmatic changes; the finally resets it
        // even on the early return below.
        _loading = true;
        try
        {
            // Abruf des Eingangs: ein POP-Konto braucht einen POP-Server – den IMAP-Server für POP einzutragen
            // (und den POP-Port von Hand nachzupflegen) ist die häufigste Fehlbedienung. Anbieter ohne POP
            // werden erklärt, Port und Verschlüsselung kommen kontogenau aus der Anbietertabelle.
            bool pop = _account.Kind == AccountKind.Pop3;
            // Only a POP account whose provider has no POP host stops here; the return still
            // passes through the finally block.
            if (pop && settings.Pop3Host == null)
            {
                DialogHelper.Warn(this, L.T("{0} bietet kein POP3 an. Bitte legen Sie ein IMAP-Konto an.", settings.Provider), null);
                return;
            }
            txtInHost.Text = pop ? settings.Pop3Host! : settings.ImapHost;
            numInPort.Value = pop ? settings.Pop3Port : settings.ImapPort;
            // The enum's numeric value is used directly as the combo index, so the combo items
            // must stay in the enum's order.
            cboInSecurity.SelectedIndex = (int)(pop ? settings.Pop3Security : settings.ImapSecurity);

            txtOutHost.Text = settings.SmtpHost;
            numOutPort.Value = settings.SmtpPort;
            cboOutSecurity.SelectedIndex = (int)settings.SmtpSecurity;
            // Sending always gets authentication with the incoming credentials after detection,
            // overriding whatever was checked before.
            chkSmtpAuth.Checked = true;
            chkSmtpSame.Checked = true;

            // An existing user name is never overwritten; an empty one gets the provider's pattern
            // or, failing that, the full address.
            if (txtUser.Text.Trim().Length == 0)
            {
                txtUser.Text = settings.UserName.Length > 0 ? settings.UserName : email;
            }
        }
        finally
        {
            _loading = false;
            // Runs after _loading is cleared so the SMTP controls' enabled state follows the new
            // checkbox values.
            UpdateSmtpEnabled();
        }

        // For an unknown provider the message quotes the host now in txtInHost, which is the IMAP
        // or POP host just written.
        string message = settings.Known
            ? L.T("Die Servereinstellungen für {0} wurden eingetragen.", settings.Provider)
            : L.T("Für „{0}“ ist kein Anbieter hinterlegt. Eingetragen wurden die üblichen Servernamen ({1}, {2}) – ", domain, txtInHost.Text, settings.SmtpHost)
              + L.T("bitte prüfen Sie die Angaben, z. B. mit „Verbindung testen“.");
        if (settings.Note.Length > 0)
        {
            message += SysEnv.NewLine + SysEnv.NewLine + settings.Note;
        }
        // Google schließt „weniger sichere Apps" seit Jahren aus – der Eintrag genügt nicht.
        MailAccount google = GoogleDraft();
        // The hint is added only for a Google account whose OAuth client is configured, judged
        // from the unsaved draft built from the current fields.
        if (GoogleAuth.IsGoogleAccount(google) && IxneVioAppContext.Current is { } googleApp && GoogleAuth.IsConfigured(google, googleApp.Settings))
        {
            message += SysEnv.NewLine + SysEnv.NewLine + L.T("Einfacher geht es ohne App-Passwort: Registerkarte „Google“ → „E-Mail (IMAP/SMTP) mit der Google-Anmeldung abrufen und senden“ einschalten und „Bei Google anmelden…“ wählen.");
        }

        // Die URL in die CalDAV/CardDAV-Registerkarte eintragen, wenn sie leer ist.
        if (tabs.TabPages.Contains(tabDav) && chkDav.Checked && txtDavUrl.Text.Trim().Length == 0)
        {
            // Passing lblDavStatus means the DAV result goes to that label, so only the summary
            // message box below is shown.
            await DetectDavAsync(txtDavUrl, lblDavStatus);
            if (IsDisposed) { return; }
        }

        MessageBox.Show(this, message, L.T("Automatisch ermitteln"), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>Erfragt den MAPI/HTTP-Server per Autodiscover; ein leerer Postausgangsserver wird mit demselben Host (Port 587, STARTTLS) vorbelegt.</summary>
    private async Task DetectMapiAsync(string email)
    {
        // Autodiscover needs credentials, so the search is refused up front rather than failing
        // with an authentication error.
        string password = IncomingPassword;
        if (password.Length == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte zuerst das Kennwort eintragen – Autodiscover verlangt eine Anmeldung."), txtPassword);
            return;
        }

        // Works on a clone filled with the dialog's current values, so the search uses unsaved
        // input without changing _account.
        MailAccount temp = DialogHelper.Clone(_account!);
        ReadInto(temp);
        temp.EmailAddress = email;
        if (temp.UserName.Length == 0) { temp.UserName = email; }

        // Cancels any search still running, since both DetectMapiAsync and DiscoverAsync use this
        // same field; the new source cancels itself after 40 seconds.
        _discoverCts?.Cancel();
        _discoverCts = new CancellationTokenSource(TimeSpan.FromSeconds(40));
        CancellationToken ct = _discoverCts.Token;
        btnAutoDetect.Enabled = false;
        UseWaitCursor = true;
        string host;
        try
        {
            // Runs on the thread pool so the discovery cannot block the UI thread; the result
            // comes back to the dialog after the await.
            host = await Task.Run(() => MapiClient.DiscoverHostAsync(temp, password, ct), ct);
        }
        catch (Exception ex)
        {
            if (IsDisposed) { return; }
            // A timeout or cancel is shown as a localized reason; any other error shows the
            // innermost exception's message.
            string reason = ex is OperationCanceledException ? L.T("keine Antwort (Zeitüberschreitung)") : ex.GetBaseException().Message;
            MessageBox.Show(this, L.T("Autodiscover hat keinen Server gefunden.") + SysEnv.NewLine + SysEnv.NewLine + reason,
                L.T("Automatisch ermitteln"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        finally
        {
            // Controls are restored only while the form exists; after Dispose they must not be
            // touched.
            if (!IsDisposed)
            {
                UseWaitCursor = false;
                btnAutoDetect.Enabled = true;
            }
        }
        if (IsDisposed) { return; }

        _loading = true;
        bool smtpFilled = false;
        try
        {
            txtInHost.Text = host;
            if (txtUser.Text.Trim().Length == 0) { txtUser.Text = email; }
            // SMTP is filled only when the outgoing host is empty, so values entered by hand are
            // kept; smtpFilled records this for the message.
            if (txtOutHost.Text.Trim().Length == 0)
            {
                txtOutHost.Text = host;
                numOutPort.Value = 587;
                cboOutSecurity.SelectedIndex = 2; // STARTTLS
                chkSmtpAuth.Checked = true;
                chkSmtpSame.Checked = true;
                smtpFilled = true;
            }
        }
        finally
        {
            _loading = false;
            UpdateSmtpEnabled();
        }

        string message = L.T("Gefunden: {0}", host);
        if (smtpFilled)
        {
            message += SysEnv.NewLine + SysEnv.NewLine + L.T("Als Postausgangsserver wurde {0} (Port 587, STARTTLS) eingetragen – bitte mit „Verbindung testen“ prüfen.", host);
        }
        MessageBox.Show(this, message, L.T("Automatisch ermitteln"), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>Führt eine Suche mit 40 Sekunden Zeitlimit aus – eine gleichzeitig; Abbruch und HTTP-Fehler ergeben <c>null</c>.</summary>
    private async Task<TResult?> DiscoverAsync<TResult>(Control button, Func<CancellationToken, Task<TResult?>> search) where TResult : class
    {
        // Only one search runs at a time: the previous token is cancelled and replaced, and the
        // previous caller then gets null from its own catch.
        _discoverCts?.Cancel();
        _discoverCts = new CancellationTokenSource(TimeSpan.FromSeconds(40));
        CancellationToken ct = _discoverCts.Token;
        button.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // Exceptions other than cancellation and HttpRequestException are not caught here and
            // reach the caller.
            return await search(ct);
        }
        catch (Exception ex) when (ex is OperationCanceledException or HttpRequestException)
        {
            return null;
        }
        finally
        {
            // The passed button and the wait cursor are restored on every exit, but only while the
            // form is not disposed.
            if (!IsDisposed)
            {
                UseWaitCursor = false;
                button.Enabled = true;
            }
        }
    }

    // CalDAV/CardDAV ---------------------------------------------------------------------

    /// <summary>Sucht die CalDAV/CardDAV-Adresse und trägt sie in <paramref name="target"/> ein; das Ergebnis steht in <paramref name="status"/> oder in einer Meldung.</summary>
    private async Task DetectDavAsync(TextBox target, Label? status)
    {
        string email = txtEmail.Text.Trim();
        string domain = MailProviderDetector.DomainOf(email);
        // Unlike btnAutoDetect_Click, an empty domain is caught here only because it contains no
        // dot.
        if (!domain.Contains('.'))
        {
            DialogHelper.Warn(this, L.T("Bitte zuerst die E-Mail-Adresse eintragen (Registerkarte „Allgemein“)."), txtEmail);
            return;
        }

        string mailHost = txtInHost.Text.Trim();
        // The mail host is passed as a hint only when it looks like a host name; a DAV account's
        // field or any value containing a scheme is a URL, so an empty string is sent instead.
        if (IsDav || mailHost.Contains("://"))
        {
            mailHost = string.Empty;
        }

        if (status != null)
        {
            status.ForeColor = Theme.TextMuted;
            status.Text = L.T("Suche läuft …");
        }

        // The button that started the search is the one disabled meanwhile: the main auto-detect
        // button for DAV accounts, the DAV tab's own button otherwise.
        DavEndpoint? endpoint = await DiscoverAsync(IsDav ? btnAutoDetect : btnDavDetect,
            ct => ServerDiscovery.DiscoverDavAsync(email, mailHost, ct));
        if (IsDisposed) { return; }

        if (endpoint is not null)
        {
            // The found URL overwrites the target box; the message names both the URL and where
            // discovery found it.
            target.Text = endpoint.Url;
            string message = L.T("Gefunden: {0}", endpoint.Url) + SysEnv.NewLine + L.T("Quelle: {0}", endpoint.Source);
            if (status != null)
            {
                status.ForeColor = Theme.Accent;
                status.Text = message;
            }
            else
            {
                MessageBox.Show(this, message, L.T("Automatisch ermitteln"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        else
        {
            string message = L.T("Für diese Domain wurde kein CalDAV/CardDAV-Dienst gefunden. Bitte die Adresse des Servers von Hand eintragen (z. B. https://server/SOGo/dav/).");
            if (status != null)
            {
                status.ForeColor = Theme.Danger;
                status.Text = message;
            }
            else
            {
                MessageBox.Show(this, message, L.T("Automatisch ermitteln"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }

    private void UpdateDavEnabled()
    {
        // All DAV tab controls follow the checkbox, including the status label.
        lblDavUrl.Enabled = txtDavUrl.Enabled = btnDavDetect.Enabled = lblDavStatus.Enabled = chkDav.Checked;
    }

    private async void chkDav_CheckedChanged(object? sender, EventArgs e)
    {
        UpdateDavEnabled();
        // Beim Einschalten direkt die Suche starten, solange nicht bereits eine Adresse feststeht.
        if (chkDav.Checked && txtDavUrl.Text.Trim().Length == 0 && !_loading)
        {
            await DetectDavAsync(txtDavUrl, lblDavStatus);
        }
    }

    private async void btnDavDetect_Click(object? sender, EventArgs e)
    {
        await DetectDavAsync(txtDavUrl, lblDavStatus);
    }

    /// <summary>
    /// Öffnet die Anmeldung im Browser – Microsoft 365 über Microsoft Entra ID.
    /// Die Anmeldedaten gehen in das bearbeitete Konto.
    /// </summary>
    private async void btnLogin_Click(object? sender, EventArgs e)
    {
        IxneVioAppContext? app = IxneVioAppContext.Current;
        if (_account == null || app == null) { return; }
        // Stops before opening the browser if ValidateEntra rejects the input.
        if (!ValidateEntra()) { return; }

        MailAccount temp = DialogHelper.Clone(_account); // beim Abbruch bleibt das Konto unberührt
        ReadInto(temp);

        btnLogin.Enabled = false;
        lblLoginStatus.ForeColor = Theme.TextMuted;
        lblLoginStatus.Text = L.T("Anmeldung im Browser läuft …");
        _cts?.Dispose();
        // The previous source is disposed and a new one replaces it; the browser sign-in is
        // cancelled after five minutes.
        _cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
        try
        {
            await GraphAuth.LoginInteractiveAsync(temp, app.Settings, Handle, _cts.Token);
            if (IsDisposed) { return; }

            // Only the sign-in result is copied back; the other values read into temp stay in the
            // dialog fields until the dialog saves them.
            _account.MsalAccountId = temp.MsalAccountId;
            _account.NeedsLogin = false;
            // Empty address and account-name boxes take the signed-in address; filled ones are
            // left as typed.
            if (txtEmail.Text.Trim().Length == 0) { txtEmail.Text = temp.EmailAddress; }
            if (txtAccountName.Text.Trim().Length == 0) { txtAccountName.Text = temp.EmailAddress; }
            _account.EmailAddress = txtEmail.Text.Trim();
            UpdateLoginStatus(null);
            await UpdateConsentAsync();
        }
        catch (OperationCanceledException)
        {
            UpdateLoginStatus(L.T("Die Anmeldung wurde abgebrochen."));
        }
        catch (Exception consentEx) when ((GraphAuth.IsConsentRequired(consentEx)))
        {
            if (IsDisposed) { return; }
            UpdateLoginStatus(L.T("Ihre Organisation muss IxneVio erst freigeben (Administratorzustimmung)."));
            AdminConsentDialog.ShowFor(this, temp, app.Settings, true);
        }
        catch (Exception ex)
        {
            if (!IsDisposed) { UpdateLoginStatus(L.T("Anmeldung fehlgeschlagen: ") + ex.Message); }
        }
        finally
        {
            if (!IsDisposed) { btnLogin.Enabled = true; }
        }
    }

    /// <summary>Kopie des Kontos mit den gerade eingetragenen Google-Angaben – noch nicht gespeichert.</summary>
    private MailAccount GoogleDraft()
    {
        // Combines the saved account with the Google tab and the typed address and hosts, so
        // checks see the current input without saving it.
        MailAccount temp = DialogHelper.Clone(_account!);
        ReadGoogleInto(temp);
        temp.EmailAddress = txtEmail.Text.Trim();
        temp.IncomingHost = txtInHost.Text.Trim();
        temp.SmtpHost = txtOutHost.Text.Trim();
        return temp;
    }

    private void ReadGoogleInto(MailAccount a)
    {
        a.GoogleMailOAuth = chkGoogleMail.Checked;
        string id = txtGoogleClientId.Text.Trim(), secret = txtGoogleSecret.Text.Trim();
        a.GoogleClientId = id;
        // Clearing the client id also clears the stored secret, so the two are never kept apart.
        if (id.Length == 0)
        {
            a.GoogleProtectedClientSecret = string.Empty;
        }
        else if (secret.Length > 0)
        {
            // Leer bedeutet: Der gespeicherte Schlüssel bleibt.
            a.GoogleProtectedClientSecret = SecretProtector.Protect(secret);
        }
    }

    private void UpdateGoogleStatus(string? error)
    {
        IxneVioAppContext? app = IxneVioAppContext.Current;
        if (_account == null || app == null) { return; }
        MailAccount temp = GoogleDraft();
        bool signedIn = GoogleAuth.IsSignedIn(_account);
        bool configured = GoogleAuth.IsConfigured(temp, app.Settings);
        // A non-null _googleCts means a sign-in is running; btnGoogleLogin_Click sets and clears
        // it around the browser sign-in.
        bool loggingIn = _googleCts != null;

        // The same button starts a sign-in, cancels a running one or switches accounts, depending
        // on the state.
        btnGoogleLogin.Text = loggingIn ? L.T("Anmeldung &abbrechen") : signedIn
            ? L.T("Anderes &Google-Konto wählen…")
            : L.T("Bei &Google anmelden…");
        // The button stays usable while signing in so it can cancel, even if the client is not
        // configured.
        btnGoogleLogin.Enabled = loggingIn || configured;
        btnGoogleLogout.Enabled = signedIn && !loggingIn;

        // The branches are checked in order, so the first match wins: for example, a signed-in
        // account whose client id differs from _googleLoginClientId shows the re-sign-in warning
        // before the mail-access check is reached.
        if (loggingIn)
        {
            lblGoogleStatus.ForeColor = Theme.TextMuted;
            lblGoogleStatus.Text = L.T("Anmeldung im Browser läuft … Wählen Sie dort Ihr Google-Konto und bestätigen Sie den Zugriff.");
        }
        else if (error != null)
        {
            lblGoogleStatus.ForeColor = Theme.Danger;
            lblGoogleStatus.Text = error;
        }
        else if (!configured)
        {
            lblGoogleStatus.ForeColor = Theme.Danger;
            lblGoogleStatus.Text = L.T("Kein Google-OAuth-Client hinterlegt – bitte unten Client-Id und Clientschlüssel eintragen.");
        }
        else if (signedIn && temp.GoogleClientId != _googleLoginClientId)
        {
            lblGoogleStatus.ForeColor = Theme.Danger;
            lblGoogleStatus.Text = L.T("Der OAuth-Client wurde geändert – bitte erneut bei Google anmelden.");
        }
        else if (signedIn && GoogleAuth.UsesMailOAuth(temp) && !_account.GoogleMailGranted)
        {
            lblGoogleStatus.ForeColor = Theme.Danger;
            lblGoogleStatus.Text = L.T("Angemeldet als {0}, aber ohne Zugriff auf das Postfach – bitte erneut anmelden und den Zugriff auf Gmail bestätigen.", GoogleAuth.AddressOf(_account));
        }
        else if (signedIn && GoogleAuth.UsesMailOAuth(temp))
        {
            lblGoogleStatus.ForeColor = Theme.Accent;
            lblGoogleStatus.Text = L.T("Angemeldet als {0}. E-Mail und Google Meet laufen über diese Anmeldung.", GoogleAuth.AddressOf(_account));
        }
        else if (signedIn)
        {
            lblGoogleStatus.ForeColor = Theme.Accent;
            lblGoogleStatus.Text = L.T("Angemeldet als {0}. Google-Meet-Links entstehen automatisch.", GoogleAuth.AddressOf(_account));
        }
        else if (GoogleAuth.IsGoogleAccount(temp))
        {
            lblGoogleStatus.ForeColor = Theme.TextMuted;
            lblGoogleStatus.Text = L.T("Nicht angemeldet. Sonst startet die Anmeldung beim ersten Google-Meet-Termin von selbst.");
        }
        else
        {
            lblGoogleStatus.ForeColor = Theme.TextMuted;
            lblGoogleStatus.Text = L.T("Nicht angemeldet – für Google Meet bitte bei Google anmelden.");
        }
    }

    private void UpdateGoogleClientHint()
    {
        string id = IxneVioAppContext.Current?.Settings.Google.ClientId.Trim() ?? string.Empty;
        const string embeddedClientId = "";
        lblGoogleClientHint.Text = id.Length > 0
            ? L.T("Leer = Vorgabe aus appsettings.json ({0}).", id)
            : embeddedClientId.Length > 0
                ? L.T("Leer = Standard-App von WelnoTix.at (empfohlen).")
                : L.T("Leer = Standard-App – in dieser Version ist noch keine hinterlegt, bitte eigenen Client eintragen.");
    }

    private void chkGoogleMail_CheckedChanged(object? sender, EventArgs e)
    {
        // Ignores changes made while the dialog fills its fields, so the status is not rebuilt
        // halfway through loading.
        if (!_loading) { UpdateGoogleStatus(null); }
    }

    private void txtGoogleClient_TextChanged(object? sender, EventArgs e)
    {
        if (!_loading) { UpdateGoogleStatus(null); }
    }

    private bool ValidateGoogle()
    {
        string id = txtGoogleClientId.Text.Trim();
        // An empty id skips all checks here.
        if (id.Length == 0) { return true; } // Standard-App hinterlegt
        // Example: "abc.apps.googleusercontent.com" passes in any letter case; "abc" fails and
        // moves the user to the Google tab.
        if (!id.EndsWith(".apps.googleusercontent.com", StringComparison.OrdinalIgnoreCase))
        {
            tabs.SelectedTab = tabGoogle;
            DialogHelper.Warn(this, L.T("Die Client-Id eines Google-OAuth-Clients endet auf „.apps.googleusercontent.com“."), txtGoogleClientId);
            return false;
        }
        // True when the typed id equals the saved one and a protected secret is already stored;
        // e.g. the saved id with an empty secret box passes, while a changed id with an empty box
        // fails below.
        bool stored = id == (_account?.GoogleClientId ?? string.Empty) && _account?.GoogleProtectedClientSecret.Length > 0;
        if (txtGoogleSecret.Text.Trim().Length == 0 && !stored)
        {
            tabs.SelectedTab = tabGoogle;
            DialogHelper.Warn(this, L.T("Bitte den Clientschlüssel zur Client-Id eintragen."), txtGoogleSecret);
            return false;
        }
        return true;
    }

    private async void btnGoogleLogin_Click(object? sender, EventArgs e)
    {
        IxneVioAppContext? app = IxneVioAppContext.Current;
        if (_account == null || app == null) { return; }
        // A second click while a sign-in runs cancels it; the running call then ends in the cancel
        // branch.
        if (_googleCts != null) // laufende Anmeldung abbrechen
        {
            _googleCts.Cancel();
            return;
        }
        if (!ValidateGoogle()) { return; }

        MailAccount temp = GoogleDraft();
        // Clone taken before sign-in so the old Google identity can be signed out if a different
        // one is chosen.
        MailAccount previous = DialogHelper.Clone(_account); // bisherige Anmeldung
        CancellationTokenSource cts = new();
        try
        {
            // Set before UpdateGoogleStatus so the button already shows the cancel text and stays
            // enabled.
            _googleCts = cts;
            UpdateGoogleStatus(null);
            string? error = null;
            try
            {
                // Die Anmeldung schreibt in die Kopie – beim Abbruch bleibt der Token des Kontos unangetastet.
                await GoogleAuth.LoginInteractiveAsync(temp, app.Settings, url => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }), cts.Token);
                if (IsDisposed) { return; }
                // Only token, address and mail grant are copied back, and the client id used is
                // remembered for the mismatch check in UpdateGoogleStatus.
                _account.GoogleProtectedRefreshToken = temp.GoogleProtectedRefreshToken;
                _account.GoogleEmail = temp.GoogleEmail;
                _account.GoogleMailGranted = temp.GoogleMailGranted;
                _googleLoginClientId = temp.GoogleClientId;
                // The earlier Google account is signed out only when it was signed in and the new
                // address differs.
                if (GoogleAuth.IsSignedIn(previous) && previous.GoogleEmail != temp.GoogleEmail)
                {
                    GoogleAuth.LogoutAsync(previous); // bisheriges Google-Konto abmelden
                }
            }
            catch (OperationCanceledException ex)
            {
                // Only a cancellation from this source counts as the user's cancel; any other
                // cancellation shows its own message.
                error = cts.IsCancellationRequested ? L.T("Die Anmeldung wurde abgebrochen.") : ex.Message;
            }
            catch (Exception ex)
            {
                error = L.T("Anmeldung fehlgeschlagen: ") + ex.Message;
            }
            finally
            {
                // Cleared before the status is rebuilt so the button returns to its sign-in text.
                _googleCts = null;
            }
            if (!IsDisposed) { UpdateGoogleStatus(error); }
        }
        finally
        {
            cts?.Dispose();
        }
    }

    private void UpdateHarborStatus(string? error)
    {
        bool harbor = _account != null && HarborAuth.UsesHarbor(_account);
        // For Harbor accounts the password box is hidden and the sign-in buttons and status take
        // its place.
        txtPassword.Visible = !harbor;
        if (harbor) { lblPasswordHint.Visible = false; }
        lblPassword.Text = harbor ? L.T("Anmeldung:") : L.T("Kenn&wort:");
        btnHarborLogin.Visible = btnHarborLogout.Visible = lblHarborStatus.Visible = harbor;
        // The remaining logic reads Harbor sign-in state and runs only for accounts that use it.
        if (!harbor) { return; }

        bool loggingIn = _harborCts != null;
        bool signedIn = HarborAuth.IsSignedIn(_account!);
        btnHarborLogin.Text = loggingIn ? L.T("Abbrechen") : signedIn ? L.T("Erneut an&melden…") : L.T("Im Browser an&melden…");
        btnHarborLogout.Enabled = signedIn && !loggingIn;
        lblHarborStatus.ForeColor = error != null ? Color.Firebrick : SystemColors.ControlText;
        // An error text takes priority; otherwise the text depends on whether a sign-in is running
        // and then on whether the account is signed in.
        lblHarborStatus.Text = error ?? (loggingIn
            ? L.T("Bitte im Browser bei MySecureHarbor anmelden …")
            : signedIn
                ? L.T("Angemeldet über MySecureHarbor als {0} – kein Kennwort im Programm gespeichert.", HarborAuth.UserOfAccount(_account!))
                : L.T("Nicht angemeldet. Bitte im Browser bei MySecureHarbor anmelden."));
    }
}
