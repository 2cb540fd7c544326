/*
 * Handles the account dialog's sign-in and sign-out buttons, copies the dialog's inputs into a
 * MailAccount, and checks the alias, shared-mailbox and Entra ID fields. ReadInto is the only path
 * from the controls to the model. The admin consent button runs it on a clone, so the edited
 * account is not changed by that probe. The Harbor login also works on a clone and copies only the
 * sign-in fields back on success. _harborCts doubles as the "login running" flag, so a second
 * click cancels instead of starting again. Discovery results are shown through
 * ShowDiscoveredMailboxes, which compares found mailboxes with the manually entered list.
 */
using System.Diagnostics;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;
using MimeKit;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class AccountEditDialog : Form
{
    // Client-Id der mitgelieferten Standard-App-Registrierung (leer = keine hinterlegt)
    private const string StandardGraphClientId = "<graph-client-id>";

    /// <summary>
    /// Works as a toggle: the first click starts an interactive browser login, and a click while it
    /// runs cancels it through the shared token source instead of starting a second login.
    /// </summary>
    private async void btnHarborLogin_Click(object? sender, EventArgs e)
    {
        IxneVioAppContext? app = IxneVioAppContext.Current;
        if (_account is null || app is null) return;
        if (_harborCts is not null)                   // läuft schon → abbrechen
        {
            _harborCts.Cancel();
            return;
        }

        // The login writes its tokens into a clone, so a failed or cancelled attempt leaves
        // _account unchanged; only the four sign-in fields are copied back below.
        MailAccount temp = DialogHelper.Clone(_account);
        CancellationTokenSource cts = new();
        try
        {
            // The source is published before the first await, which is what lets a second click
            // reach the cancel branch above.
            _harborCts = cts;
            // The status is updated with no error before the attempt and again with the outcome's
            // message, or null, afterwards.
            UpdateHarborStatus(null);
            string? error = null;
            try
            {
                await HarborAuth.LoginInteractiveAsync(temp,
                    url =>
                    {
                        // Im Standardbrowser öffnen.
                        _ = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    },
                    cts.Token,
                    app.Settings);
                // The dialog may have been closed while the browser login was pending; in that
                // case nothing is copied back and no status is shown.
                if (IsDisposed) return;
                _account.HarborProtectedRefreshToken = temp.HarborProtectedRefreshToken;
                _account.HarborTokenUtc = temp.HarborTokenUtc;
                _account.HarborUser = temp.HarborUser;
                _account.NeedsLogin = false;
            }
            catch (OperationCanceledException oce)
            {
                // A cancellation caused by this dialog's own token gets the friendly message; an
                // OperationCanceledException raised for any other reason keeps its own text.
                error = cts.IsCancellationRequested
                    ? L.T("Die Anmeldung wurde abgebrochen.") : oce.Message;
            }
            catch (Exception ex)
            {
                error = L.T("Anmeldung fehlgeschlagen: ") + ex.Message;
            }
            finally
            {
                // This is cleared in every outcome, so the next click starts a fresh login instead
                // of cancelling.
                _harborCts = null;
            }
            if (!IsDisposed) UpdateHarborStatus(error);
        }
        finally
        {
            // The source is disposed only after _harborCts no longer refers to it, so a later
            // click can never cancel a disposed source.
            cts.Dispose();
        }
    }

    private async void btnHarborLogout_Click(object? sender, EventArgs e)
    {
        if (_account is null) return;
        if (!HarborAuth.IsSignedIn(_account)) return;
        if (MessageBox.Show(this,
                L.T("Von MySecureHarbor abmelden ({0})?{1}{2}",
                    HarborAuth.UserOfAccount(_account), Environment.NewLine, Environment.NewLine)
                + L.T("Das Konto wird danach erst wieder nach einer neuen Anmeldung im Browser abgeglichen."),
                "MySecureHarbor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        // The button is disabled before the await so the logout cannot be started twice while it
        // runs.
        btnHarborLogout.Enabled = false;
        await HarborAuth.LogoutAsync(_account, IxneVioAppContext.Current?.Settings);
        if (!IsDisposed) UpdateHarborStatus(null);
    }

    private async void btnGoogleLogout_Click(object? sender, EventArgs e)
    {
        if (_account is null) return;
        if (!GoogleAuth.IsSignedIn(_account)) return;
        if (MessageBox.Show(this,
                L.T("Von Google abmelden ({0})?{1}{2}",
                    GoogleAuth.AddressOf(_account), Environment.NewLine, Environment.NewLine)
                + L.T("Google-Meet-Links für dieses Konto entstehen danach erst wieder nach einer neuen Anmeldung. ")
                + L.T("Bestehende Besprechungslinks bleiben gültig."),
                "Google-Anmeldung", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        btnGoogleLogout.Enabled = false;
        await GoogleAuth.LogoutAsync(_account);
        _googleLoginClientId = txtGoogleClientId.Text.Trim();
        if (!IsDisposed) UpdateGoogleStatus(null);
    }

    // Kurzanleitung für einen eigenen Google-OAuth-Client, mit Rückfrage
    // „Text in die Zwischenablage kopieren?“.
    private void lnkGoogleHelp_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // The text is built once and used for the message box and, unchanged, for the clipboard,
        // so the copied text leaves out the closing question.
        string text = string.Join(Environment.NewLine,
            L.T("Normalerweise genügt die Vorgabe (Felder leer lassen). Einen eigenen OAuth-Client braucht es nur,"),
            L.T("wenn Ihre Organisation (Google Workspace) fremde Apps nicht zulässt. So wird er eingerichtet:"),
            "",
            L.T("• Google Cloud Console (console.cloud.google.com) → Projekt anlegen oder wählen"),
            L.T("• APIs und Dienste → Bibliothek → „Google Meet REST API“ aktivieren"),
            L.T("• OAuth-Zustimmungsbildschirm: Nutzertyp „Intern“ (nur Ihre Organisation) oder „Extern“,"),
            L.T("  Bereiche: openid, email, …/auth/meetings.space.created;"),
            L.T("  bei „Extern“ auf „In Produktion“ stellen (im Testmodus verfällt die Anmeldung nach 7 Tagen)"),
            L.T("• Anmeldedaten → Anmeldedaten erstellen → OAuth-Client-ID → Anwendungstyp „Desktop-App“"),
            "",
            L.T("Client-Id und Clientschlüssel hier eintragen (oder für alle Benutzer in appsettings.json unter"),
            L.T("Google:ClientId und Google:ClientSecret). Danach bei Google anmelden."));

        if (MessageBox.Show(this, text + Environment.NewLine + Environment.NewLine
                + L.T("Text in die Zwischenablage kopieren?"),
                L.T("Eigener Google-OAuth-Client"), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            Clipboard.SetText(text);
    }

    // Überträgt die Eingaben des Dialogs in das Konto.
    private void ReadInto(MailAccount account)
    {
        // All text fields are trimmed. The e-mail address is set first because the name falls back
        // to it: a blank name field yields a Name equal to the trimmed address.
        account.EmailAddress = txtEmail.Text.Trim();
        account.Name = txtAccountName.Text.Trim().Length > 0 ? txtAccountName.Text.Trim() : account.EmailAddress;
        account.SenderName = txtSenderName.Text.Trim();
        account.ReplyTo = txtReplyTo.Text.Trim();
        account.Aliases = AliasAddresses();
        account.Enabled = chkEnabled.Checked;
        account.ShowAliasInList = chkShowAlias.Checked;
        // Signature ids change only when the combo holds a ComboEntry<string>; with no selection
        // the account keeps its current ids.
        if (cboSigNew.SelectedItem is ComboEntry<string> sigNew)
            account.SignatureIdNew = sigNew.Value;
        if (cboSigReply.SelectedItem is ComboEntry<string> sigReply)
            account.SignatureIdReply = sigReply.Value;

        // A value of 0 means no line height was chosen. With a base font, the height is merged
        // into a copy of that font. Without one, a ComposeFont holding only the line height is
        // created. If the height is also 0, ComposeFont becomes null.
        double lineHeight = cboComposeLineHeight.SelectedItem is ComboEntry<double> height ? height.Value : 0d;
        if (_composeFont is not null)
            account.ComposeFont = ComposeService.FromBaseFont(_composeFont with { LineHeight = lineHeight });
        else
            account.ComposeFont = lineHeight > 0 ? new ComposeFont { LineHeight = lineHeight } : null;

        // The default calendar and contact folder are written only when the dialog offered that
        // choice and an entry is selected; otherwise the stored ids stay as they are.
        if (_calendarChoice && cboDefaultCalendar.SelectedItem is ComboEntry<string> calendar)
            account.DefaultCalendarId = calendar.Value;
        if (_contactChoice && cboDefaultContacts.SelectedItem is ComboEntry<string> contacts)
            account.DefaultContactFolderId = contacts.Value;

        // Microsoft 365 accounts take the tenant, client id and shared mailboxes; all other kinds
        // take the server fields. The fields of the branch not taken are left untouched on the
        // account.
        if (account.Kind == AccountKind.Microsoft365)
        {
            account.TenantId = txtTenant.Text.Trim();
            account.ClientId = txtClientId.Text.Trim();
            account.SharedMailboxes = SharedAddresses();
        }
        else
        {
            account.IncomingHost = txtInHost.Text.Trim();
            account.IncomingPort = (int)numInPort.Value;
            // SelectedIndex is -1 when nothing is selected; Math.Max maps that to enum value 0.
            account.IncomingSecurity = (ConnectionSecurity)Math.Max(0, cboInSecurity.SelectedIndex);
            account.UserName = txtUser.Text.Trim();
            account.SmtpHost = txtOutHost.Text.Trim();
            account.SmtpPort = (int)numOutPort.Value;
            account.SmtpSecurity = (ConnectionSecurity)Math.Max(0, cboOutSecurity.SelectedIndex);
            account.SmtpRequiresAuthentication = chkSmtpAuth.Checked;
            account.SmtpUseIncomingCredentials = chkSmtpSame.Checked;
            account.SmtpUserName = txtSmtpUser.Text.Trim();
        }

        account.SyncIntervalMinutes = (int)numInterval.Value;
        // The index is clamped into ChoiceDays, so an unselected combo (-1) picks the first choice
        // and an index past the end picks the last.
        account.OfflineDays = OfflineWindow.ChoiceDays[
            Math.Clamp(cboOffline.SelectedIndex, 0, OfflineWindow.ChoiceDays.Length - 1)];
        account.LeaveOnServer = chkLeaveOnServer.Checked;
        // Deletion after N days applies only while mail is kept on the server. Leave-on-server
        // unchecked with remove checked still stores 0.
        account.RemoveFromServerDays = chkLeaveOnServer.Checked && chkRemoveFromServer.Checked
            ? (int)numRemoveDays.Value : 0;
        account.SaveSentOnServer = chkSaveSent.Checked;
        account.UseIdle = chkIdle.Checked;
        account.SyncJunk = chkSyncJunk.Checked;
        // Maps the combo index to seconds: 0 gives 0, 1 gives 15 and 3 gives 60. Index 2, -1 and
        // any other value fall back to 30.
        account.QuickPollSeconds = cboQuickPoll.SelectedIndex switch
        {
            0 => 0,
            1 => 15,
            3 => 60,
            _ => 30,
        };
        // Accepting all certificates is never stored for Microsoft 365 accounts, even when the box
        // is checked.
        account.AcceptAllCertificates = chkAcceptAll.Checked && account.Kind != AccountKind.Microsoft365;
        // The Google fields are read last and for every account kind.
        ReadGoogleInto(account);
    }

    private void chkLeaveOnServer_CheckedChanged(object? sender, EventArgs e) => UpdateRemoveFromServer();

    private void chkRemoveFromServer_CheckedChanged(object? sender, EventArgs e) => UpdateRemoveFromServer();

    /// <summary>
    /// Removal is editable only while leave-on-server is checked, and the days field only when both
    /// boxes are checked. This matches the rule ReadInto applies to RemoveFromServerDays.
    /// </summary>
    private void UpdateRemoveFromServer()
    {
        chkRemoveFromServer.Enabled = chkLeaveOnServer.Checked;
        numRemoveDays.Enabled = lblRemoveDays.Enabled = chkLeaveOnServer.Checked
            && chkRemoveFromServer.Checked;
    }

    // Passwort aus dem Feld; leer = vorhandenes gespeichertes bleibt
    private string IncomingPassword => txtPassword.Text.Length > 0
        ? txtPassword.Text : SecretProtector.Unprotect(_account?.ProtectedPassword);

    /// <summary>
    /// Same fallback as IncomingPassword: an empty field means the stored SMTP password is
    /// unprotected and used instead.
    /// </summary>
    private string SmtpPassword => txtSmtpPassword.Text.Length > 0
        ? txtSmtpPassword.Text : SecretProtector.Unprotect(_account?.SmtpProtectedPassword);

    // Freigegebene Postfächer aus dem Feld, kleingeschrieben und ohne Doppelte.
    private List<string> SharedAddresses() => [.. txtShared.Text
        .Split(['\r', '\n', ';', ',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => s.ToLowerInvariant())
        .Distinct()];

    /// <summary>
    /// Splits on line breaks, semicolons, commas and spaces like SharedAddresses, and also drops
    /// the account's own address, compared case-insensitively. Two spellings of one alias plus the
    /// own address therefore yield a single lowercase entry.
    /// </summary>
    private List<string> AliasAddresses() => [.. txtAliases.Text
        .Split(['\r', '\n', ';', ',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => s.ToLowerInvariant())
        .Where(s => !string.Equals(s, txtEmail.Text.Trim(), StringComparison.OrdinalIgnoreCase))
        .Distinct()];

    /// <summary>
    /// An entry fails if it cannot be parsed as a mailbox or the parsed address has no '@'. On the
    /// first failure the dialog switches to the General tab before warning about txtAliases.
    /// </summary>
    private bool ValidateAliases()
    {
        string? bad = AliasAddresses().FirstOrDefault(s =>
            !MailboxAddress.TryParse(s, out MailboxAddress? m) || !m.Address.Contains('@'));
        if (bad is null) return true;
        tabs.SelectedTab = tabGeneral;
        DialogHelper.Warn(this, L.T("„{0}“ ist keine gültige E-Mail-Adresse.", bad), txtAliases);
        return false;
    }

    private bool ValidateShared()
    {
        // Uses the same parse check as ValidateAliases, but does not switch tabs.
        string? bad = SharedAddresses().FirstOrDefault(s =>
            !MailboxAddress.TryParse(s, out MailboxAddress? m) || !m.Address.Contains('@'));
        if (bad != null)
        {
            DialogHelper.Warn(this, L.T("„{0}“ ist keine gültige E-Mail-Adresse.", bad), txtShared);
            return false;
        }
        // The account's own mailbox is rejected here with a warning, whereas AliasAddresses
        // silently drops it from the aliases.
        if (SharedAddresses().Contains(txtEmail.Text.Trim().ToLowerInvariant()))
        {
            DialogHelper.Warn(this, L.T("Das eigene Postfach muss nicht als freigegebenes Postfach eingetragen werden."), txtShared);
            return false;
        }
        return true;
    }

    // Prüft Client-Id und Mandant der App-Registrierung in Microsoft Entra ID.
    private bool ValidateEntra()
    {
        // A non-empty client id must parse as a GUID. An empty one is allowed only when a fallback
        // exists, either in the app settings or in StandardGraphClientId.
        string clientId = txtClientId.Text.Trim();
        if (clientId.Length > 0 && !Guid.TryParse(clientId, out _))
        {
            DialogHelper.Warn(this, L.T("Die Client-Id ist die „Anwendungs-ID (Client-ID)“ der App-Registrierung, eine GUID wie 1b2c3d4e-…."), txtClientId);
            return false;
        }
        if (clientId.Length == 0
            && string.IsNullOrWhiteSpace(IxneVioAppContext.Current?.Settings.Graph.ClientId)
            && StandardGraphClientId.Length == 0)
        {
            DialogHelper.Warn(this, L.T("Bitte die Client-Id der App-Registrierung eintragen – es ist weder eine Standard-App noch eine Vorgabe in appsettings.json hinterlegt."), txtClientId);
            return false;
        }
        string tenant = txtTenant.Text.Trim();
        // The tenant is accepted if it is empty, the literal organizations or common, a GUID, or
        // anything with a dot and no space, treated as a domain. A single word fails; a dotted
        // name passes.
        bool tenantOk = tenant.Length == 0 || tenant == "organizations" || tenant == "common"
            || Guid.TryParse(tenant, out _)
            || (tenant.Contains('.') && !tenant.Contains(' '));
        if (!tenantOk)
        {
            DialogHelper.Warn(this, L.T("Als Mandant bitte „organizations“, „common“, die Verzeichnis-ID (Mandanten-ID, GUID) oder die Domäne (z. B. firma.onmicrosoft.com) eintragen."), txtTenant);
            return false;
        }
        return true;
    }

    private void UpdateClientIdHint()
    {
        // The hint follows the same order as ValidateEntra's fallback: the configured settings id
        // first, then StandardGraphClientId, otherwise a request to enter an id.
        string configured = IxneVioAppContext.Current?.Settings.Graph.ClientId ?? string.Empty;
        lblClientIdHint.Text = configured.Length > 0
            ? L.T("Leer = Vorgabe aus appsettings.json ({0}).", configured)
            : StandardGraphClientId.Length > 0
                ? L.T("Leer = Standard-App von WelnoTix.at (empfohlen).")
                : L.T("Leer = Standard-App – in dieser Version ist noch keine hinterlegt, bitte Client-Id eintragen.");
    }

    // Zeigt, welche Postfächer mit Zugriffsrechten die automatische Suche gefunden hat und welche
    // Einträge oben dadurch überflüssig sind.
    private void ShowDiscoveredMailboxes(MailAccount account)
    {
        // Entries are lowercased for comparison and sorted ordinally so the list reads the same on
        // every refresh.
        var discovered = account.DiscoveredMailboxes
            .Select(s => s.ToLowerInvariant()).OrderBy(s => s, StringComparer.Ordinal).ToList();
        if (discovered.Count == 0)
        {
            lblSharedFound.Text = L.T("Automatisch gefunden: noch keine (die Suche braucht die "
                + "Zustimmung des Administrators zum Verzeichniszugriff und läuft stündlich). "
                + "Solange gilt nur die Liste oben.");
            return;
        }
        // Manually entered mailboxes that discovery also found are named as unnecessary. Each
        // entry is trimmed and lowercased before the lookup.
        var overlap = account.SharedMailboxes.Select(s => s.Trim().ToLowerInvariant())
            .Where(discovered.Contains).ToList();
        lblSharedFound.Text = L.T("Automatisch gefunden: ") + string.Join(", ", discovered) + "."
            + (overlap.Count > 0 ? L.T(" Diese Einträge oben sind daher nicht nötig: ")
                + string.Join(", ", overlap) + "." : string.Empty);
    }

    // Öffnet die Administratorzustimmung für eine Kopie des Kontos mit den eingegebenen Werten
    // und aktualisiert danach die Anzeige.
    private async void btnAdminConsent_Click(object? sender, EventArgs e)
    {
        IxneVioAppContext? app = IxneVioAppContext.Current;
        // ValidateEntra runs first, so consent is never requested with a malformed client id or
        // tenant.
        if (_account is null || app is null || !ValidateEntra()) return;
        MailAccount probe = DialogHelper.Clone(_account);
        // The probe carries the unsaved field values, so consent uses what is typed rather than
        // what is stored.
        ReadInto(probe);
        AdminConsentDialog.ShowFor(this, probe, app.Settings, false);
        // The consent state is refreshed after the dialog returns, unless this form was closed in
        // the meantime.
        if (!IsDisposed) await UpdateConsentAsync();
    }

    // Sucht sofort nach Postfächern mit Zugriffsrechten und meldet, was neu hinzugekommen ist.
    private async void btnDiscoverNow_Click(object? sender, EventArgs e)
    {
        WelnoTix.MailClient.IxneVio.Session.ProfileSession? session = IxneVioAppContext.Current?.Session;
        if (_account is null || session is null) return;
        // A snapshot is taken before the search so newly found mailboxes can be told apart from
        // known ones afterwards.
        var known = _account.DiscoveredMailboxes.Select(m => m.ToLowerInvariant()).ToHashSet();
        btnDiscoverNow.Enabled = false;
        lblSharedFound.Text = L.T("Suche nach Postfächern mit Zugriffsrechten läuft…");
        List<string>? found = null;
        Exception? error = null;
        try
        {
            using CancellationTokenSource cts = new(TimeSpan.FromMinutes(3));
            found = await GraphConnector.DiscoverMailboxesNowAsync(session, _account, cts.Token);
        }
        catch (Exception ex) { error = ex; }
        if (IsDisposed) return;
        btnDiscoverNow.Enabled = true;
        // The label is rebuilt from the account's list, then one sentence is appended: the
        // failure, a null result meaning not signed in or no consent, or the new entries.
        ShowDiscoveredMailboxes(_account);
        if (error != null)
            lblSharedFound.Text += " " + L.T("Die Suche ist fehlgeschlagen: {0}", error.Message);
        else if (found == null)
            lblSharedFound.Text += " " + L.T("Die Suche war nicht möglich: Das Konto ist nicht "
                + "angemeldet, oder es fehlt die Zustimmung des Administrators zum Verzeichniszugriff.");
        else
        {
            // Only results missing from the lowercased snapshot are reported as new.
            var fresh = found.Where(m => !known.Contains(m)).ToList();
            lblSharedFound.Text += " " + (fresh.Count > 0
                ? L.T("Neu: {0} – erscheint beim nächsten Abgleich.", string.Join(", ", fresh))
                : L.T("Nichts Neues. Neu vergebene Rechte wirken bei Microsoft oft erst nach bis zu einer Stunde."));
        }
    }

    private void lnkConsentWhy_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // The explanation link reuses the consent button's handler, including its validation.
        btnAdminConsent_Click(sender, e);
    }

    // Kurzanleitung zur App-Registrierung in Microsoft Entra ID (Berechtigungen, Weiterleitungs-URI),
    // mit Rückfrage „Text in die Zwischenablage kopieren?“.
    private void lnkEntraHelp_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // A typed client id takes precedence over the settings value for the status line at the
        // end of the text.
        string clientId = txtClientId.Text.Trim().Length > 0
            ? txtClientId.Text.Trim()
            : IxneVioAppContext.Current?.Settings.Graph.ClientId ?? string.Empty;
        string text = string.Join(Environment.NewLine,
            L.T("Normalerweise genügt die Standard-App von WelnoTix.at (Felder leer lassen). Eine eigene"),
            L.T("App-Registrierung in Microsoft Entra ID (Entra Admin Center → App-Registrierungen) braucht es nur,"),
            L.T("wenn Ihre Organisation fremde Apps nicht zulässt. Sie muss so eingerichtet sein:"),
            "",
            L.T("• Unterstützte Kontotypen: nur dieses Organisationsverzeichnis (Mandant = Verzeichnis-ID)"),
            L.T("  oder mehrinstanzenfähig (Mandant = organizations)"),
            L.T("• Authentifizierung → Plattform „Mobile Anwendungen und Desktopanwendungen“,"),
            "  Umleitungs-URI: http://localhost",
            L.T("• Kein geheimer Clientschlüssel, kein Zertifikat (öffentlicher Client)"),
            "• API-Berechtigungen → Microsoft Graph → Delegiert:",
            L.T("  User.Read, Mail.ReadWrite, Mail.Send, Calendars.ReadWrite,"),
            L.T("  Contacts.ReadWrite, Tasks.ReadWrite, MailboxSettings.ReadWrite,"),
            L.T("  Mail.ReadWrite.Shared, Mail.Send.Shared, Calendars.ReadWrite.Shared,"),
            L.T("  Contacts.ReadWrite.Shared (Kontakte freigegebener Postfächer),"),
            L.T("  User.ReadBasic.All (Postfächer mit Zugriffsrechten automatisch finden)"),
            L.T("• „Administratorzustimmung erteilen“ klicken"),
            "",
            L.T("Die „Anwendungs-ID (Client-ID)“ von der Übersichtsseite hier als Client-Id eintragen"),
            L.T("(oder für alle Konten in appsettings.json unter Graph:ClientId)."),
            clientId.Length > 0
                ? L.T("Derzeit eingetragene eigene Client-Id: {0}", clientId)
                : StandardGraphClientId.Length > 0
                    ? L.T("Derzeit wird die Standard-App von WelnoTix.at verwendet.")
                    : L.T("Derzeit ist keine App-Registrierung hinterlegt."));

        if (MessageBox.Show(this, text + Environment.NewLine + Environment.NewLine
                + L.T("Text in die Zwischenablage kopieren?"),
                L.T("Einstellungen für Entra ID"), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            Clipboard.SetText(text);
    }
}
