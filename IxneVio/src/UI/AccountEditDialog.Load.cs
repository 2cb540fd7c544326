/*
 * Fills the account edit form from the stored account when the form loads. The handler first
 * removes tab pages and hides controls that do not apply to the account kind. It then copies each
 * setting into its control, clamping numbers into control ranges. Only after `_loading` is cleared
 * do the Update helpers run, so they see the finished form. After setting focus and the first tab,
 * it awaits signatures, calendars and contact folders one after another, then the consent state
 * for Microsoft 365 accounts.
 */
using System;
using System.Windows.Forms;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using System.Linq;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using MailKit.Search;
using Microsoft.Win32;
using MimeKit;
using MongoDB.Driver;

namespace WelnoTix.MailClient.IxneVio.UI;

public partial class AccountEditDialog : Form
{
    /// <summary>
    /// As an async void event handler, the form keeps opening once the first await yields, and
    /// nothing awaits the loads at the end.
    /// </summary>
    private async void AccountEditDialog_Load(object? sender, EventArgs e)
    {
        // Without an account the controls keep their designer state, and `_loading` is never set.
        if (_account is null) return;
        // Stays true until every control is filled, and is cleared only before the Update helpers
        // run.
        _loading = true;
        Text = (_isNew ? L.T("Neues Konto – ") : L.T("Konto ändern – ")) + AccountsDialog.KindText(_account.Kind);

        // Kontotypen halten nur den zu ihnen passenden Reiter; für sie sind die
        // entfernten Angaben (Haupt- bzw. SMTP-Server) unsichtbar.
        if (IsM365)
        {
            // Microsoft 365 accounts lose the server tab and every other kind loses the M365 tab,
            // so only one of the two remains.
            tabs.TabPages.Remove(tabServer);
            btnTest.Text = L.T("Anmeldung &prüfen");
        }
        else
        {
            tabs.TabPages.Remove(tabM365);
        }

        // Exchange MAPI-HTTP nutzt nur den Anmelde-/Konto-Reiter.
        if (IsMapi)
        {
            tabs.TabPages.Remove(tabGoogle);
            // MAPI accounts keep only the host box, and the auto-detect button moves to the host
            // box's left coordinate.
            lblInPort.Visible = numInPort.Visible = lblInSecurity.Visible = cboInSecurity.Visible = false;
            btnAutoDetect.Left = txtInHost.Left;
            txtInHost.PlaceholderText = "mail.example.com";
        }

        // CalDAV/CardDAV-Reiter nur bei der Neueinrichtung von IMAP- und POP3-Konten.
        if (!_isNew || (_account.Kind != AccountKind.Imap && _account.Kind != AccountKind.Pop3))
            tabs.TabPages.Remove(tabDav);

        // Exchange ActiveSync, EWS, JMAP und CalDAV/CardDAV: nur der Konto-Reiter zählt –
        // der Server ist eine Webadresse, kein Posteingang-/Ausgang-Satz.
        if (IsDav || IsEas || IsEws || IsJmap)
        {
            tabs.TabPages.Remove(tabGoogle);
            grpOutgoing.Visible = false;
            lblInPort.Visible = numInPort.Visible = lblInSecurity.Visible = cboInSecurity.Visible = false;
            lblInHost.Text = L.T("Serveradresse (URL):");
            // The placeholder is chosen in the order EAS, EWS, JMAP, then DAV. JMAP's is a bare
            // host name rather than a URL.
            txtInHost.PlaceholderText = IsEas ? "https://mail.example.com/Microsoft-Server-ActiveSync"
                : IsEws ? "https://mail.example.com/EWS/Exchange.asmx"
                : IsJmap ? "mail.example.com"
                : "https://mail.example.com/SOGo/dav/";
        }

        txtAccountName.Text = _account.Name;
        txtSenderName.Text = _account.SenderName;
        txtEmail.Text = _account.EmailAddress;
        txtReplyTo.Text = _account.ReplyTo;
        // Zusätzliche Absenderadressen; vom Server gefundene, nicht eingetragene
        // erscheinen als Platzhalter.
        txtAliases.Text = string.Join(", ", _account.Aliases);
        var discovered = _account.DiscoveredAliases.Where(s =>
            !_account.Aliases.Contains(s, StringComparer.OrdinalIgnoreCase)).ToList();
        if (discovered.Count > 0)
            txtAliases.PlaceholderText = "automatisch: " + string.Join(", ", discovered);
        chkEnabled.Checked = _account.Enabled;
        chkShowAlias.Checked = _account.ShowAliasInList;

        // A stored font counts only with a family. Its line height is zeroed because the
        // line-height combo below holds that value separately.
        _composeFont = string.IsNullOrWhiteSpace(_account.ComposeFont?.Family)
            ? null
            : ComposeService.ToBaseFont(_account.ComposeFont) with { LineHeight = 0 };
        ShowComposeFont();

        // Einfacher Zeilenabstand der Nachrichten. „Ohne Angabe" (0) heißt: der
        // Programmstandard gilt.
        cboComposeLineHeight.Items.Add(new ComboEntry<double>(L.T("Ohne Angabe"), 0));
        foreach (var factor in MailBaseFont.LineHeights)
            cboComposeLineHeight.Items.Add(new ComboEntry<double>(MailBaseFont.LineHeightText(factor), factor));
        // Selects the stored factor, or the "no value" entry 0 when no compose font is stored.
        DialogHelper.SelectValue(cboComposeLineHeight, _account.ComposeFont?.LineHeight ?? 0);

        grpIncoming.Text = _account.Kind == AccountKind.ExchangeMapiHttp ? L.T("Server (Exchange MAPI over HTTP)")
            : _account.Kind == AccountKind.ExchangeActiveSync ? L.T("Server (Exchange ActiveSync)")
            : _account.Kind == AccountKind.ExchangeEws ? L.T("Server (Exchange-Webdienste, EWS)")
            : _account.Kind == AccountKind.Jmap ? L.T("Server (JMAP)")
            : _account.Kind == AccountKind.CalDav ? L.T("Server (CalDAV/CardDAV)")
            : _account.Kind == AccountKind.Pop3 ? L.T("Posteingangsserver (POP3)")
            : L.T("Posteingangsserver (IMAP)");
        txtInHost.Text = _account.IncomingHost;
        // Keeps the port within 1–65535, so a stored 0 shows as 1.
        numInPort.Value = Math.Clamp(_account.IncomingPort, 1, 65535);
        // Relies on the enum's numeric values matching the order of the combo's items.
        cboInSecurity.SelectedIndex = (int)_account.IncomingSecurity;
        txtUser.Text = _account.UserName;
        txtOutHost.Text = _account.SmtpHost;
        numOutPort.Value = Math.Clamp(_account.SmtpPort, 1, 65535);
        cboOutSecurity.SelectedIndex = (int)_account.SmtpSecurity;
        chkSmtpAuth.Checked = _account.SmtpRequiresAuthentication;
        chkSmtpSame.Checked = _account.SmtpUseIncomingCredentials;
        txtSmtpUser.Text = _account.SmtpUserName;
        // The hints only signal that a password is stored; no password text is put into a box.
        lblPasswordHint.Visible = _account.ProtectedPassword.Length > 0;
        lblSmtpPasswordHint.Visible = _account.SmtpProtectedPassword.Length > 0;
        UpdateHarborStatus(null);
        // A tenant is shown only alongside a custom client id; otherwise the box stays empty even
        // if a tenant is stored.
        txtTenant.Text = _account.ClientId.Length > 0 ? _account.TenantId : string.Empty;
        txtTenant.PlaceholderText = L.T("nur mit eigener Client-Id, z. B. firma.onmicrosoft.com");
        txtClientId.PlaceholderText = L.T("leer = Standard-App von WelnoTix.example");
        txtClientId.Text = _account.ClientId;
        txtShared.Text = string.Join(Environment.NewLine, _account.SharedMailboxes);
        // Gefundene Postfächer anzeigen.
        ShowDiscoveredMailboxes(_account);
        btnDiscoverNow.Visible = !_isNew;
        UpdateClientIdHint();
        UpdateLoginStatus(null);

        // Google-Anmeldung (nur Reiter Google Mail): eigener OAuth-Client,
        // Schalter gmail.com-Anmeldung, Mail per XOAUTH2 am IMAP-Server.
        _googleLoginClientId = _account.GoogleClientId.Trim();
        chkGoogleMail.Checked = _account.GoogleMailOAuth;
        txtGoogleClientId.Text = _account.GoogleClientId;
        txtGoogleClientId.PlaceholderText = L.T("leer = Vorgabe (siehe unten)");
        txtGoogleSecret.PlaceholderText = _account.GoogleProtectedClientSecret.Length > 0 ? L.T("gespeichert – leer lassen zum Beibehalten") : string.Empty;
        grpGoogleApp.Text = _account.GoogleClientId.Length > 0
            ? L.T("Eigener Google-OAuth-Client (aktiv)")
            : L.T("Erweitert: eigener Google-OAuth-Client (nur falls nötig)");
        UpdateGoogleClientHint();

        // Limits the interval to between one minute and one day.
        numInterval.Value = Math.Clamp(_account.SyncIntervalMinutes, 1, 1440);
        var stored = OfflineWindow.Days(_account);
        // A value of 0 means no limit. Mapping it to 100000 makes the nearest-match search treat
        // it as the largest choice, so stored 0 selects the 0 entry instead of the smallest day
        // count.
        DialogHelper.SelectNearest(cboOffline, OfflineWindow.ChoiceDays.Select(v => v == 0 ? 100000 : v).ToArray(), stored == 0 ? 100000 : stored);
        chkLeaveOnServer.Checked = _account.LeaveOnServer;
        chkRemoveFromServer.Checked = _account.RemoveFromServerDays > 0;
        // When removal is off, the box shows 14 as a default. Otherwise the stored days are
        // clamped to the control's bounds.
        numRemoveDays.Value = _account.RemoveFromServerDays > 0
            ? Math.Clamp(_account.RemoveFromServerDays, (int)numRemoveDays.Minimum, (int)numRemoveDays.Maximum)
            : 14;
        // „Gesendet in Sent-Ordner aufnehmen" – die Abwahl muss hier explizit geladen
        // werden, das Designer-Häkchen im Formular ist nur der Vorlagenstand.
        chkSaveSent.Checked = _account.SaveSentOnServer;
        // Stand zeitkritischer Verbindungen: Idle, Junk, Schnellabrufwert.
        chkIdle.Checked = _account.UseIdle;
        chkSyncJunk.Checked = _account.SyncJunk;
        // Buckets the seconds into four entries. For example, 0 gives index 0, 20 gives 2 and 45
        // gives 3.
        cboQuickPoll.SelectedIndex = _account.QuickPollSeconds switch
        {
            <= 0 => 0,
            <= 15 => 1,
            <= 30 => 2,
            _ => 3
        };
        // Quick polling is offered only for Microsoft 365 accounts.
        lblQuickPoll.Visible = cboQuickPoll.Visible = lblQuickPollHint.Visible = _account.Kind == AccountKind.Microsoft365;
        chkAcceptAll.Checked = _account.AcceptAllCertificates;
        chkLeaveOnServer.Visible = _account.Kind == AccountKind.Pop3;
        lblRemoveDays.Visible = numRemoveDays.Visible = chkRemoveFromServer.Visible = _account.Kind == AccountKind.Pop3;
        UpdateRemoveFromServer();
        // Offlinezeitraum nicht bei POP3 (immer vollständig).
        lblOffline.Visible = cboOffline.Visible = lblOfflineHint.Visible =
            _account.Kind != AccountKind.Pop3;
        // Gesendetes spiegeln, Idle und Junk nur bei IMAP und JMAP.
        chkSaveSent.Visible = chkIdle.Visible = chkSyncJunk.Visible =
            _account.Kind is AccountKind.Imap or AccountKind.Jmap;
        if (IsJmap) chkIdle.Text = L.T("&Push (EventSource) für neue Nachrichten verwenden");
        lblAcceptAllHint.Visible = chkAcceptAll.Visible = !IsM365;

        // gefundenes CalDAV/CardDAV-Ziel einer neuen Einrichtung vorausfüllen
        if (SuggestedDavUrl.Length > 0 && tabs.TabPages.Contains(tabDav))
        {
            chkDav.Checked = true;
            txtDavUrl.Text = SuggestedDavUrl;
        }
        // Cleared before the Update helpers so they work on the fully loaded values.
        _loading = false;
        UpdateSmtpEnabled();
        UpdateDavEnabled();
        UpdateGoogleStatus(null);
        ActiveControl = _isNew ? txtEmail : txtAccountName;
        tabs.SelectedTab = tabGeneral;
        // Each load completes before the next begins.
        await LoadSignaturesAsync();
        await LoadCalendarsAsync();
        await LoadContactFoldersAsync();
        // Consent is checked only for Microsoft 365 accounts, as the last step.
        if (IsM365) await UpdateConsentAsync();
    }
}
