/*
 * Reads the account form into a MailAccount, validates it, tests the connection and saves it, as
 * partial members of the account window. ReadInto copies every control into an account object, and
 * the kind of account decides which server fields it reads. ValidateInputAsync runs first in both
 * TestAsync and OkAsync. It stops at the first problem it finds, shows one warning next to the
 * control that caused it, and returns false. TestAsync reads into a clone and reports each step,
 * so the edited account stays unchanged. OkAsync reads into the real account, stores the passwords
 * in protected form, builds an optional DAV companion account and, when the window is set to save,
 * adds or updates the account through the session.
 */
using WelnoTix.MailClient.IxneVio.Sync.Jmap;
using WelnoTix.MailClient.IxneVio.Sync.Ews;
using WelnoTix.MailClient.IxneVio.Sync.ActiveSync;
using WelnoTix.MailClient.IxneVio.Sync.MapiHttp;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using WelnoTix.Licensing.Client;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Sync;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountWindow : Window
{
    private void ReadInto(MailAccount a)
    {
        a.EmailAddress = Text(EmailBox);
        // The account name falls back to the email address when the name box is empty.
        a.Name = Text(AccountNameBox).Length > 0 ? Text(AccountNameBox) : a.EmailAddress;
        a.SenderName = Text(SenderNameBox);
        a.ReplyTo = Text(ReplyToBox);
        a.Aliases = AliasAddresses();
        a.Enabled = EnabledBox.IsChecked == true;
        a.ShowAliasInList = ShowAliasBox.IsChecked == true;
        if (SigNewBox.SelectedItem is Entry<string> sn) a.SignatureIdNew = sn.Value;
        if (SigReplyBox.SelectedItem is Entry<string> sr) a.SignatureIdReply = sr.Value;
        // A line height of 0 means no line height was chosen. When no compose font is set either,
        // ComposeFont stays null rather than holding an empty object.
        double lh = LineHeightBox.SelectedItem is Entry<double> l ? l.Value : 0;
        a.ComposeFont = _composeFont is { } f ? (f with { LineHeight = lh }).ToComposeFont()
            : (lh > 0 ? new ComposeFont { LineHeight = lh } : null);
        if (_calendarChoice && DefaultCalendarBox.SelectedItem is Entry<string> cs) a.DefaultCalendarId = cs.Value;
        if (_contactChoice && DefaultContactsBox.SelectedItem is Entry<string> ct) a.DefaultContactFolderId = ct.Value;
        if (a.Kind == AccountKind.Microsoft365)
        {
            a.TenantId = Text(TenantBox);
            a.ClientId = Text(ClientIdBox);
            a.SharedMailboxes = SharedAddresses();
        }
        else
        {
            a.IncomingHost = Text(InHostBox);
            // An empty port box yields 1. Validation does not check port values.
            a.IncomingPort = (int)(InPortBox.Value ?? 1);
            // A security box with no selection (index -1) is clamped to 0, the first
            // ConnectionSecurity value.
            a.IncomingSecurity = (ConnectionSecurity)Math.Max(0, InSecurityBox.SelectedIndex);
            a.UserName = Text(UserBox);
            a.SmtpHost = Text(OutHostBox);
            a.SmtpPort = (int)(OutPortBox.Value ?? 1);
            a.SmtpSecurity = (ConnectionSecurity)Math.Max(0, OutSecurityBox.SelectedIndex);
            a.SmtpRequiresAuthentication = SmtpAuthBox.IsChecked == true;
            a.SmtpUseIncomingCredentials = SmtpSameBox.IsChecked == true;
            a.SmtpUserName = Text(SmtpUserBox);
        }
        a.SyncIntervalMinutes = (int)(IntervalBox.Value ?? 1);
        // The offline choice index is clamped to the ChoiceDays array, so index -1 or any index
        // past the end still picks a valid entry.
        a.OfflineDays = OfflineWindow.ChoiceDays[Math.Clamp(OfflineBox.SelectedIndex, 0, OfflineWindow.ChoiceDays.Length - 1)];
        a.LeaveOnServer = LeaveOnServerBox.IsChecked == true;
        // Days are only kept when the mail stays on the server and automatic removal is ticked. An
        // empty days box gives 14, and in every other case the value is 0.
        a.RemoveFromServerDays = a.LeaveOnServer && RemoveFromServerBox.IsChecked == true
            ? (int)(RemoveDaysBox.Value ?? 14) : 0;
        a.SaveSentOnServer = SaveSentBox.IsChecked == true;
        a.UseIdle = IdleBox.IsChecked == true;
        a.SyncJunk = SyncJunkBox.IsChecked == true;
        // Any index not listed, including 2 and -1, maps to 30 seconds. For example, index 1 gives
        // 15 and index 3 gives 60.
        a.QuickPollSeconds = QuickPollBox.SelectedIndex switch { 0 => 0, 1 => 15, 3 => 60, _ => 30 };
        // Microsoft 365 accounts never accept all certificates, even when the box is ticked.
        a.AcceptAllCertificates = AcceptAllBox.IsChecked == true && a.Kind != AccountKind.Microsoft365;
        ReadGoogleInto(a);
    }

    /// <summary>
    /// An empty password box falls back to the stored protected password, so a user who leaves the
    /// box blank keeps testing and validating with the saved secret.
    /// </summary>
    private string IncomingPassword =>
        string.IsNullOrEmpty(PasswordBox.Text) ? SecretProtector.Unprotect(_account?.ProtectedPassword) : PasswordBox.Text;

    private string SmtpPassword =>
        string.IsNullOrEmpty(SmtpPasswordBox.Text) ? SecretProtector.Unprotect(_account?.SmtpProtectedPassword) : SmtpPasswordBox.Text;

    private List<string> AliasAddresses() => Text(AliasesBox)
        .Split(['\r', '\n', ';', ',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => s.ToLowerInvariant())
        .Where(s => !string.Equals(s, Text(EmailBox), StringComparison.OrdinalIgnoreCase)).Distinct().ToList();

    /// <summary>
    /// An address counts only when MimeKit parses it and the parsed address has an '@', so a bare
    /// local name that parses is still rejected.
    /// </summary>
    private static bool IsAddress(string s) => MailboxAddress.TryParse(s, out var a) && a.Address.Contains('@');

    private async Task<bool> ValidateAliasesAsync()
    {
        // Only the first invalid alias is reported, and the warning is placed on the aliases box.
        var bad = AliasAddresses().FirstOrDefault(s => !IsAddress(s));
        if (bad is null) return true;
        await WarnAsync(L.T("„{0}“ ist keine gültige E-Mail-Adresse.", bad), AliasesBox);
        return false;
    }

    private async Task<bool> ValidateSharedAsync()
    {
        var bad = SharedAddresses().FirstOrDefault(s => !IsAddress(s));
        if (bad is not null)
        {
            await WarnAsync(L.T("„{0}“ ist keine gültige E-Mail-Adresse.", bad), SharedBox);
            return false;
        }
        // This is an exact match against the lowercased own address, so it depends on how
        // SharedAddresses normalises its entries.
        if (SharedAddresses().Contains(Text(EmailBox).ToLowerInvariant()))
        {
            await WarnAsync(L.T("Das eigene Postfach muss nicht als freigegebenes Postfach eingetragen werden."), SharedBox);
            return false;
        }
        return true;
    }

    private async Task<bool> ValidateEntraAsync()
    {
        const string defaultClientId = "00000000-0000-0000-0000-000000000000";
        string clientId = Text(ClientIdBox);
        // The client id is optional, but when one is given it must parse as a GUID.
        if (clientId.Length > 0 && !Guid.TryParse(clientId, out _))
        {
            await WarnAsync(L.T("Die Client-Id ist die „Anwendungs-ID (Client-ID)“ der App-Registrierung, eine GUID wie 1b2c3d4e-…."), ClientIdBox);
            return false;
        }
        if (clientId.Length == 0 && string.IsNullOrWhiteSpace(Program.Settings.Graph.ClientId) &&
            defaultClientId.Length == 0)
        {
            await WarnAsync(L.T("Bitte die Client-Id der App-Registrierung eintragen" +
                                " – es ist weder eine Standard-App noch eine Vorgabe in appsettings.json hinterlegt."), ClientIdBox);
            return false;
        }
        string tenant = Text(TenantBox);
        // Accepts an empty tenant, "organizations", "common", a GUID, or any text with a dot and
        // no space. For example, "firma.onmicrosoft.com" passes and "my tenant" fails.
        if (!(tenant.Length == 0 || tenant == "organizations" || tenant == "common" ||
              Guid.TryParse(tenant, out _) || (tenant.Contains('.') && !tenant.Contains(' '))))
        {
            await WarnAsync(L.T("Als Mandant bitte „organizations“, „common“, die Verzeichnis-ID (Mandanten-ID, GUID) oder die Domäne (z. B. firma.onmicrosoft.com) eintragen."), TenantBox);
            return false;
        }
        return true;
    }

    private async Task<bool> ValidateInputAsync()
    {
        // Without a loaded account nothing can be validated, so callers treat this as failed and
        // do nothing.
        if (_account is null) return false;
        if (!await ValidateAliasesAsync()) return false;
        string email = Text(EmailBox);

        // For Microsoft 365 the email may be left empty, but only when a sign-in has already
        // stored an MSAL account id.
        if (IsM365)
        {
            if (email.Length > 0 && !email.Contains('@'))
            {
                await WarnAsync(L.T("Bitte eine gültige E-Mail-Adresse eingeben."), EmailBox);
                return false;
            }
            if (email.Length == 0 && string.IsNullOrEmpty(_account.MsalAccountId))
            {
                await WarnAsync(L.T("Bitte die E-Mail-Adresse eingeben oder sich über „Anmelden…“ anmelden."), EmailBox);
                return false;
            }
            // The && chain runs Entra, then shared mailboxes, then Google, and stops at the first
            // failure, so the user sees one warning at a time.
            if (await ValidateEntraAsync() && await ValidateSharedAsync() && await ValidateGoogleAsync()) return true;
            return false;
        }
        if (IsDav || IsEas || IsEws || IsJmap)
        {
            // Exchange-Protokolle und JMAP melden sich mit einer E-Mail-Adresse an – ohne "@" geht
            // das nicht. DAV dagegen läuft auch mit einem bloßen Benutzernamen.
            if ((IsEas || IsEws || IsJmap) && (email.Length == 0 || !email.Contains('@')))
            {
                await WarnAsync(L.T("Bitte eine gültige E-Mail-Adresse eingeben."), EmailBox);
                return false;
            }
            if (Text(InHostBox).Length == 0)
            {
                await WarnAsync(L.T("Bitte die Serveradresse angeben."), InHostBox);
                return false;
            }
            // The user name defaults to the email. For DAV, which accepts an empty email, both can
            // still be empty, and the next check catches that case.
            if (Text(UserBox).Length == 0) UserBox.Text = email;
            if (Text(UserBox).Length == 0)
            {
                await WarnAsync(L.T("Bitte den Benutzernamen angeben."), UserBox);
                return false;
            }
            return true;
        }

        if (email.Length == 0 || !email.Contains('@'))
        {
            await WarnAsync(L.T("Bitte eine gültige E-Mail-Adresse eingeben."), EmailBox);
            return false;
        }
        if (Text(InHostBox).Length == 0)
        {
            await WarnAsync(L.T("Bitte den Posteingangsserver angeben (oder „Automatisch ermitteln“ verwenden)."), InHostBox);
            return false;
        }
        // This fills the user name box itself, so ReadInto later stores the email as the user
        // name.
        if (Text(UserBox).Length == 0) UserBox.Text = email;

        // Google mail OAuth is decided from a draft of the current Google settings. The decision
        // relaxes the password checks below and blocks DAV.
        bool googleOAuth = GoogleAuth.UsesMailOAuth(GoogleDraft());
        if (GoogleMailBox.IsChecked == true && !googleOAuth)
        {
            await WarnAsync(L.T("Die Google-Anmeldung für E-Mail gibt es nur für Gmail- und Google-Workspace-Konten (IMAP oder POP3 bei Google)."), GoogleMailBox);
            return false;
        }
        // No incoming password is needed when Google OAuth or HarborAuth handles sign-in. The
        // check also passes when a stored password exists, because IncomingPassword falls back to
        // it.
        if (IncomingPassword.Length == 0 && !googleOAuth && !HarborAuth.UsesHarbor(_account))
        {
            await WarnAsync(L.T("Bitte das Kennwort für den Posteingangsserver eingeben."), PasswordBox);
            return false;
        }
        if (Text(OutHostBox).Length == 0)
        {
            await WarnAsync(L.T("Bitte den Postausgangsserver (SMTP) angeben."), OutHostBox);
            return false;
        }
        // Separate SMTP credentials are only checked when SMTP needs authentication and does not
        // reuse the incoming credentials.
        if (SmtpAuthBox.IsChecked == true && SmtpSameBox.IsChecked != true)
        {
            if (Text(SmtpUserBox).Length == 0)
            {
                await WarnAsync(L.T("Bitte den Benutzernamen für den Postausgangsserver angeben."), SmtpUserBox);
                return false;
            }
            if (SmtpPassword.Length == 0 && !googleOAuth)
            {
                await WarnAsync(L.T("Bitte das Kennwort für den Postausgangsserver eingeben."), SmtpPasswordBox);
                return false;
            }
        }
        // The DAV companion is validated only when its tab is shown and ticked. It needs a URL and
        // a password, so Google OAuth is refused here.
        if (DavTab.IsVisible && DavBox.IsChecked == true)
        {
            if (Text(DavUrlBox).Length == 0)
            {
                await WarnAsync(L.T("Bitte die Serveradresse für Kalender und Kontakte angeben (oder „Automatisch suchen“ verwenden)."), DavUrlBox);
                return false;
            }
            if (googleOAuth)
            {
                await WarnAsync(L.T("Kalender und Kontakte brauchen ein Kennwort; mit der Google-Anmeldung ist das nicht möglich."), DavBox);
                return false;
            }
        }
        return await ValidateGoogleAsync();
    }

    // ------------------------------------------------------------ Verbindung testen

    private async Task TestAsync()
    {
        // Reading into a clone lets the test use the current form values without changing the
        // account being edited.
        if (_account is null || !await ValidateInputAsync()) return;
        var temp = Clone(_account);
        ReadInto(temp);
        var settings = Program.Settings;
        string inPassword = IncomingPassword;
        // When the incoming credentials are reused, SMTP gets the incoming user name and password.
        // Otherwise it gets the separate SMTP user and SmtpPassword, which has its own fallback to
        // the stored secret.
        string smtpUser = temp.SmtpUseIncomingCredentials ? temp.UserName : temp.SmtpUserName;
        string smtpPassword = temp.SmtpUseIncomingCredentials ? inPassword : SmtpPassword;

        // The buttons are disabled so that no second test or save starts during the test. The
        // finally block turns them back on.
        TestButton.IsEnabled = OkButton.IsEnabled = false;
        Cursor = new Cursor(StandardCursorType.Wait);
        var lines = new List<string>();
        bool allOk = true;
        // One 45-second token covers every step, so a slow first step leaves less time for the
        // steps after it.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(45));
        var ct = cts.Token;

        // Each step catches its own exception and adds a ✓ or ✗ line, so a failing step still lets
        // the next steps run. Any failure clears allOk.
        async Task Step(string title, Func<Task> action)
        {
            try
            {
                await action();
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
                await Step(L.T("Microsoft 365 (Anmeldung)"), async () =>
                {
                    // Throws when the sign-in is missing or has expired.
                    await GraphAuth.GetTokenAsync(temp, settings, ct);
                });
            }
            else if (temp.Kind == AccountKind.ExchangeMapiHttp)
            {
                // The email stands in for an empty user name on the clone only, and the same holds
                // for the other Exchange, JMAP and DAV branches.
                if (temp.UserName.Length == 0) temp.UserName = temp.EmailAddress;
                string? exchangeSummary = null;
                await Step(L.T("Exchange MAPI over HTTP {0}", temp.IncomingHost ?? ""), async () =>
                    exchangeSummary = await MapiClient.TestAsync(temp, inPassword, ct));
                // lines[^1] is the line this step just added. The summary stays null when the step
                // threw, so only a successful line gets the summary appended.
                if (exchangeSummary is not null)
                    lines[^1] += " (" + exchangeSummary + ")";
                await Step(L.T("Postausgangsserver (SMTP) {0}:{1}", temp.SmtpHost ?? "", temp.SmtpPort), () =>
                    // Without SMTP authentication the connection stays anonymous.
                    SmtpSender.TestAsync(temp, smtpUser, smtpPassword, ct, settings));
            }
            else if (temp.Kind == AccountKind.ExchangeActiveSync)
            {
                if (temp.UserName.Length == 0) temp.UserName = temp.EmailAddress;
                string? easSummary = null;
                await Step(L.T("Exchange ActiveSync {0}", temp.IncomingHost ?? ""), async () =>
                    easSummary = await ActiveSyncConnector.TestAsync(temp, inPassword, ct));
                if (easSummary is not null)
                    lines[^1] += " (" + easSummary + ")";
            }
            else if (temp.Kind == AccountKind.ExchangeEws)
            {
                if (temp.UserName.Length == 0) temp.UserName = temp.EmailAddress;
                string? ewsSummary = null;
                await Step(L.T("Exchange-Webdienste (EWS) {0}", temp.IncomingHost ?? ""), async () =>
                    ewsSummary = await EwsConnector.TestAsync(temp, inPassword, ct));
                if (ewsSummary is not null)
                    lines[^1] += " (" + ewsSummary + ")";
            }
            else if (temp.Kind == AccountKind.Jmap)
            {
                if (temp.UserName.Length == 0) temp.UserName = temp.EmailAddress;
                string? jmapSummary = null;
                await Step(L.T("JMAP {0}", temp.IncomingHost ?? ""), async () =>
                    jmapSummary = await JmapConnector.TestAsync(temp, inPassword, ct));
                if (jmapSummary is not null)
                    lines[^1] += " (" + jmapSummary + ")";
            }
            else if (temp.Kind == AccountKind.CalDav)
            {
                if (temp.UserName.Length == 0) temp.UserName = temp.EmailAddress;
                string? davSummary = null;
                await Step(L.T("CalDAV/CardDAV {0}", temp.IncomingHost ?? ""), async () =>
                    davSummary = await DavConnector.TestAsync(temp, inPassword, ct));
                if (davSummary is not null)
                    lines[^1] += " (" + davSummary + ")";
            }
            else
            {
                if (temp.Kind == AccountKind.Pop3)
                {
                    await Step(L.T("Posteingangsserver (POP3) {0}:{1}", temp.IncomingHost ?? "", temp.IncomingPort), async () =>
                    {
                        // A POP3 check is a full connect, authenticate and disconnect. MailOAuth
                        // receives the password and the OAuth context and performs the login.
                        using var pop = new MailKit.Net.Pop3.Pop3Client();
                        SmtpSender.ConfigureCertificates(pop, temp);
                        await pop.ConnectAsync(temp.IncomingHost, temp.IncomingPort,
                            SmtpSender.Map(temp.IncomingSecurity, temp.IncomingPort), ct);
                        await MailOAuth.AuthenticateAsync(pop, temp, temp.UserName, inPassword, OAuthContext.Of(settings), ct);
                        await pop.DisconnectAsync(true, ct);
                    });
                }
                else
                {
                    await Step(L.T("Posteingangsserver (IMAP) {0}:{1}", temp.IncomingHost ?? "", temp.IncomingPort), async () =>
                    {
                        // The IMAP connector connects and signs in. The test then only disconnects
                        // cleanly.
                        using var imap = await ImapConnector.ConnectAsync(temp, temp.UserName, inPassword, ct, settings);
                        await imap.DisconnectAsync(true, ct);
                    });
                }
                await Step(L.T("Postausgangsserver (SMTP) {0}:{1}", temp.SmtpHost ?? "", temp.SmtpPort), () =>
                    SmtpSender.TestAsync(temp, smtpUser, smtpPassword, ct, settings));
                if (DavTab.IsVisible && DavBox.IsChecked == true)
                {
                    // The companion account is built from the clone and the DAV URL and is tested
                    // with the incoming password, matching the password rule that validation
                    // enforces.
                    var dav = AccountService.CreateDavCompanion(temp, Text(DavUrlBox));
                    string? davSummary = null;
                    await Step(L.T("CalDAV/CardDAV {0}", dav.IncomingHost ?? ""), async () =>
                        davSummary = await DavConnector.TestAsync(dav, inPassword, ct));
                    if (davSummary is not null)
                        lines[^1] += " (" + davSummary + ")";
                }
            }
        }
        finally
        {
            // This runs even when a step escapes Step, so the wait cursor and the disabled buttons
            // are never left behind.
            Cursor = Cursor.Default;
            TestButton.IsEnabled = OkButton.IsEnabled = true;
        }

        // If the window was closed during the test, no result dialog is shown.
        if (!IsVisible) return;
        // Ohne erfolgreiche Anmeldung bekommt der Nutzer den konkreten Hinweis, wie er sich anmeldet.
        if (temp.Kind == AccountKind.Microsoft365 && !allOk)
            lines.Add(L.T("Bitte melden Sie sich über „Anmelden…“ (Registerkarte „Microsoft 365“) an."));
        // The step lines are separated by blank lines.
        await Dialogs.InfoAsync(this, L.T("Verbindung testen"), string.Join(Environment.NewLine + Environment.NewLine, lines));
    }

    // ------------------------------------------------------------ Übernehmen

    private async Task OkAsync()
    {
        if (_account is null || !await ValidateInputAsync()) return;
        // From here on the edited account itself is changed, even if saving later fails.
        ReadInto(_account);
        // Ein geänderter Google-Loginclient macht vorhandene Anmeldedaten ungültig.
        if (GoogleAuth.IsSignedIn(_account) && _account.GoogleClientId != _googleLoginClientId)
        {
            // Clearing the stored token and Google email forces a new Google sign-in with the new
            // client.
            _account.GoogleProtectedRefreshToken = string.Empty;
            _account.GoogleEmail = string.Empty;
        }
        if (_account.Kind != AccountKind.Microsoft365)
        {
            // The stored password is only overwritten when something was typed, and an empty box
            // keeps the existing protected password.
            if (!string.IsNullOrEmpty(PasswordBox.Text))
                _account.ProtectedPassword = SecretProtector.Protect(PasswordBox.Text);
            // The SMTP password is stored only when SMTP uses its own credentials. When
            // credentials are reused, any old SMTP secret is left in place.
            if (_account.SmtpRequiresAuthentication && !_account.SmtpUseIncomingCredentials && !string.IsNullOrEmpty(SmtpPasswordBox.Text))
                _account.SmtpProtectedPassword = SecretProtector.Protect(SmtpPasswordBox.Text);
        }
        // DavAccount is set whether or not this window saves, so the caller can read it
        // afterwards. Without a URL it is null.
        DavAccount = DavTab.IsVisible && DavBox.IsChecked == true && Text(DavUrlBox).Length > 0
            ? AccountService.CreateDavCompanion(_account, Text(DavUrlBox))
            : null;
        // Without _saveOnOk or a session, the window just closes with success and the caller
        // persists the result.
        if (_saveOnOk && _session is not null)
        {
            try
            {
                IsEnabled = false;
                // A new account is added before its DAV companion. When an existing account is
                // updated, the companion is not added here.
                if (_isNew)
                {
                    await _session.Accounts.AddAsync(_account);
                    if (DavAccount is not null) await _session.Accounts.AddAsync(DavAccount);
                }
                else
                    await _session.Accounts.UpdateAsync(_account);
            }
            catch (Exception ex)
            {
                // On failure the window is enabled again and stays open with the error shown, so
                // the user can correct the input and retry.
                IsEnabled = true;
                await Dialogs.ErrorAsync(this, L.T("Konto speichern"), ex);
                return;
            }
        }
        // Closing with true signals success to whoever awaits the dialog.
        Close(true);
    }
}
