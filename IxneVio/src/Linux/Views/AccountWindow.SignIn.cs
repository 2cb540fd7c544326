/*
 * Provides the sign-in side of the account window for three kinds of login: Microsoft via Entra ID
 * (with admin consent and discovery of shared mailboxes), Google OAuth (for Meet links and
 * optionally mail), and the Harbor browser sign-in. Each login clones `_account`, fills the clone
 * from the form fields, and hands the clone to the matching auth service. Only after that call
 * succeeds are the resulting token and identity fields copied back to `_account`, so a failed or
 * cancelled attempt leaves the account unchanged. The fields `_cts`, `_googleCts` and `_harborCts`
 * hold the running login's cancellation source. The status methods read them, so they must be set
 * or cleared before the status is refreshed.
 */
using Avalonia.Controls;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class AccountWindow : Window
{
    /// <summary>
    /// In this file only the Length of these two constants is read, to pick which hint or help
    /// sentence appears. Neither value is passed to a sign-in call here.
    /// </summary>
    private const string DefaultGraphClientId = "00000000-0000-0000-0000-000000000000";
    private const string DefaultGoogleClientId = "";

    /// <summary>
    /// Validates the Entra fields first, then signs in with a clone that carries the current form
    /// values. On success only `MsalAccountId`, `NeedsLogin` and `EmailAddress` are written to
    /// `_account`.
    /// </summary>
    private async Task LoginAsync()
    {
        if (_account is null) return;

        if (!await ValidateEntraAsync()) return;

        // The clone lets unsaved edits, such as a changed client id, take part in the login
        // without committing them to the account.
        var temp = Clone(_account);
        ReadInto(temp);

        LoginButton.IsEnabled = false;
        LoginStatus.Foreground = Muted;
        LoginStatus.Text = L.T("Anmeldung im Browser läuft …");

        // The previous source is disposed before it is replaced. The new token is cancelled after
        // five minutes, so a browser login that is never finished does not wait forever.
        _cts?.Dispose();
        _cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
        try
        {
            await GraphAuth.LoginInteractiveAsync(temp, Program.Settings, null, _cts.Token);
            _account.MsalAccountId = temp.MsalAccountId;
            _account.NeedsLogin = false;
            if (Text(EmailBox).Length == 0) EmailBox.Text = temp.EmailAddress;
            if (Text(AccountNameBox).Length == 0) AccountNameBox.Text = temp.EmailAddress;
            _account.EmailAddress = Text(EmailBox);
            UpdateLoginStatus();
            await UpdateConsentAsync();
        }
        catch (OperationCanceledException)
        {
            UpdateLoginStatus(L.T("Die Anmeldung wurde abgebrochen."));
        }
        catch (Exception ex) when (GraphAuth.IsConsentRequired(ex))
        {
            UpdateLoginStatus(L.T("Ihre Organisation muss IxneVio erst freigeben (Administratorzustimmung)."));
            await AdminConsentWindow.ShowForAsync(this, temp, Program.Settings, afterFailedLogin: true);
        }
        catch (Exception ex)
        {
            Services.Log.Error("Microsoft-Anmeldung", ex);
            UpdateLoginStatus(L.T("Anmeldung fehlgeschlagen: ") + ex.Message);
        }
        finally
        {
            // Runs on every path, including cancellation and consent errors, so the button never
            // stays disabled.
            LoginButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Öffnet den Genehmigungslink nach Microsoft Entra ID — auch ohne Anmeldung möglich.
    /// </summary>
    private async Task AdminConsentAsync()
    {
        // Needs no prior sign-in; only the Entra fields must be valid. The consent state is
        // refreshed afterwards, because the window may have changed it.
        if (_account is null || !await ValidateEntraAsync()) return;

        var temp = Clone(_account);
        ReadInto(temp);
        await AdminConsentWindow.ShowForAsync(this, temp, Program.Settings);
        await UpdateConsentAsync();
    }

    /// <summary>
    /// Anleitung für die Einrichtung der App-Registrierung.
    /// </summary>
    private async Task EntraHelpAsync()
    {
        // Prefers the form's client id over the one from settings. A null setting becomes an empty
        // string, which selects one of the other two closing sentences.
        var current = Text(ClientIdBox).Length > 0 ? Text(ClientIdBox) : Program.Settings.Graph.ClientId ?? string.Empty;

        var instructions = string.Join(Environment.NewLine,
            L.T("Normalerweise genügt die Standard-App von WelnoTix.at (Felder leer lassen). Eine eigene"),
            L.T("App-Registrierung in Microsoft Entra ID (Entra Admin Center → App-Registrierungen) braucht es nur,"),
            L.T("wenn Ihre Organisation fremde Apps nicht zulässt. Sie muss so eingerichtet sein:"),
            string.Empty,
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
            string.Empty,
            L.T("Die „Anwendungs-ID (Client-ID)“ von der Übersichtsseite hier als Client-Id eintragen"),
            L.T("(oder für alle Konten in appsettings.json unter Graph:ClientId)."),
            current.Length > 0
                ? L.T("Derzeit eingetragene eigene Client-Id: {0}", current)
                : DefaultGraphClientId.Length > 0
                    ? L.T("Derzeit wird die Standard-App von WelnoTix.at verwendet.")
                    : L.T("Derzeit ist keine App-Registrierung hinterlegt."));

        // The appended question is only shown in the dialog; the copied text is `instructions`
        // alone, and only if the user confirms.
        if (await Dialogs.ConfirmAsync(this, L.T("Einstellungen für Entra ID"),
            instructions + Environment.NewLine + Environment.NewLine + L.T("Text in die Zwischenablage kopieren?")))
        {
            await CopyAsync(instructions);
        }
    }

    private System.Collections.Generic.List<string> SharedAddresses() =>
        Text(SharedBox).Split(new[] { '\r', '\n', ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => s.ToLowerInvariant()).Distinct().ToList();

    /// <summary>Zeigt die automatisch gefundenen freigegebenen Postfächer mit deren persönlichem Zugriff.</summary>
    private void ShowDiscoveredMailboxes(MailAccount account)
    {
        // Lowercased and sorted ordinally so the list reads the same on every refresh. Duplicates
        // are not removed here.
        var discovered = account.DiscoveredMailboxes.Select(s => s.ToLowerInvariant()).OrderBy(s => s, StringComparer.Ordinal).ToList();
        if (discovered.Count == 0)
        {
            SharedFound.Text = L.T("Automatisch gefunden: noch keine (die Suche braucht die Zustimmung des Administrators zum Verzeichniszugriff und läuft stündlich). Solange gilt nur die Liste oben.");
            return;
        }
        var manual = account.SharedMailboxes.Select(s => s.Trim().ToLowerInvariant()).Where(discovered.Contains).ToList();
        SharedFound.Text = L.T("Automatisch gefunden: ") + string.Join(", ", discovered) + "."
            + (manual.Count > 0 ? L.T(" Diese Einträge oben sind daher nicht nötig: ") + string.Join(", ", manual) + "." : string.Empty);
    }

    /// <summary>Sucht sofort und zeigt das Ergebnis (unabhängig vom stündlichen Abgleich).</summary>
    private async Task DiscoverNowAsync()
    {
        // Discovery needs both an edited account and a live session.
        if (_account is null || _session is null) return;

        // This snapshot is taken before the search. It lets the results below say which addresses
        // this search added, and the found entries are compared against it as returned.
        var known = _account.DiscoveredMailboxes.Select(m => m.ToLowerInvariant()).ToHashSet();
        DiscoverNowButton.IsEnabled = false;
        SharedFound.Text = L.T("Suche nach Postfächern mit Zugriffsrechten läuft…");

        // The exception is stored instead of thrown, so the button is re-enabled and the list is
        // redrawn on every outcome.
        List<string>? found = null;
        Exception? error = null;
        try
        {
            // The search has a three-minute limit; the source is disposed when the try block ends.
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(3));
            found = await GraphConnector.DiscoverMailboxesNowAsync(_session, _account, cts.Token);
        }
        catch (Exception ex) { error = ex; }

        DiscoverNowButton.IsEnabled = true;
        // Rebuilds `SharedFound` from the account first, and the outcome sentence is then appended
        // to it. A null result without an exception means the search could not run at all.
        ShowDiscoveredMailboxes(_account);
        if (error is not null)
        {
            SharedFound.Text += " " + L.T("Die Suche ist fehlgeschlagen: {0}", error.Message);
        }
        else if (found is null)
        {
            SharedFound.Text += " " + L.T("Die Suche war nicht möglich: Das Konto ist nicht angemeldet, oder es fehlt die Zustimmung des Administrators zum Verzeichniszugriff.");
        }
        else
        {
            var fresh = found.Where(m => !known.Contains(m)).ToList();
            SharedFound.Text += " " + (fresh.Count > 0
                ? L.T("Neu: {0} – erscheint beim nächsten Abgleich.", string.Join(", ", fresh))
                : L.T("Nichts Neues. Neu vergebene Rechte wirken bei Microsoft oft erst nach bis zu einer Stunde."));
        }
    }

    /// <summary>
    /// Hint precedence: a client id from appsettings comes first, then whether the built-in default
    /// has any length.
    /// </summary>
    private void UpdateClientIdHint()
    {
        var server = Program.Settings.Graph.ClientId ?? string.Empty;
        ClientIdHint.Text = server.Length > 0
            ? L.T("Leer = Vorgabe aus appsettings.json ({0}).", server)
            : DefaultGraphClientId.Length > 0
                ? L.T("Leer = Standard-App von WelnoTix.at (empfohlen).")
                : L.T("Leer = Standard-App – in dieser Version ist noch keine hinterlegt, bitte Client-Id eintragen.");
    }

    /// <summary>Die Google-Felder als Entwurf (inkl. bisher erteilter Anmeldung), ohne das Original zu verändern.</summary>
    private MailAccount GoogleDraft()
    {
        // Uses the null-forgiving operator, so callers must check `_account` first, as
        // `UpdateGoogleStatus` and `GoogleLoginAsync` do. The address and hosts come from the form
        // because the Google checks on the draft read them.
        var draft = Clone(_account!);
        ReadGoogleInto(draft);
        draft.EmailAddress = Text(EmailBox);
        draft.IncomingHost = Text(InHostBox);
        draft.SmtpHost = Text(OutHostBox);
        return draft;
    }

    /// <summary>Übernimmt die Google-Eingaben ins Konto. Der Clientschlüssel wird verschlüsselt – und der
    /// bisherige nur geleert, wenn das Feld als Client-Id leer ist (sonst bliebe der fremde Schlüssel hängen,
    /// und nach Leeren des Felds ein eigener Client ohne Schlüssel, der unbenutzbar ist).</summary>
    private void ReadGoogleInto(MailAccount a)
    {
        a.GoogleMailOAuth = GoogleMailBox.IsChecked == true;
        a.GoogleClientId = Text(GoogleClientIdBox);
        if (a.GoogleClientId.Length == 0)
        {
            a.GoogleProtectedClientSecret = string.Empty;
        }
        else if (Text(GoogleSecretBox).Length > 0)
        {
            a.GoogleProtectedClientSecret = SecretProtector.Protect(Text(GoogleSecretBox));
        }
    }

    /// <summary>
    /// Branch order sets priority: a running login, then an explicit error, then missing
    /// configuration, a changed client, a missing Gmail grant, and finally the signed-in and
    /// signed-out texts. Sign-in state comes from the saved account, while configuration and mail
    /// use come from the form draft.
    /// </summary>
    private void UpdateGoogleStatus(string? error = null)
    {
        if (_account is null) return;

        var draft = GoogleDraft();
        var signedIn = GoogleAuth.IsSignedIn(_account);
        var configured = GoogleAuth.IsConfigured(draft, Program.Settings);
        var busy = _googleCts is not null;

        GoogleLoginButton.Content = busy ? L.T("Anmeldung abbrechen") : signedIn ? L.T("Anderes Google-Konto wählen…") : L.T("Bei Google anmelden…");
        // While busy the button stays enabled because it then works as "cancel"; otherwise it
        // needs a configured client.
        GoogleLoginButton.IsEnabled = busy || configured;
        GoogleLogoutButton.IsEnabled = signedIn && !busy;

        if (busy)
        {
            GoogleStatus.Foreground = Muted;
            GoogleStatus.Text = L.T("Anmeldung im Browser läuft … Wählen Sie dort Ihr Google-Konto und bestätigen Sie den Zugriff.");
        }
        else if (error is not null)
        {
            GoogleStatus.Foreground = Danger;
            GoogleStatus.Text = error;
        }
        else if (!configured)
        {
            GoogleStatus.Foreground = Danger;
            GoogleStatus.Text = L.T("Kein Google-OAuth-Client hinterlegt – bitte unten Client-Id und Clientschlüssel eintragen.");
        }
        else if (signedIn && draft.GoogleClientId != _googleLoginClientId)
        {
            GoogleStatus.Foreground = Danger;
            GoogleStatus.Text = L.T("Der OAuth-Client wurde geändert – bitte erneut bei Google anmelden.");
        }
        else if (signedIn && GoogleAuth.UsesMailOAuth(draft) && !_account.GoogleMailGranted)
        {
            GoogleStatus.Foreground = Danger;
            GoogleStatus.Text = L.T("Angemeldet als {0}, aber ohne Zugriff auf das Postfach – bitte erneut anmelden und den Zugriff auf Gmail bestätigen.", GoogleAuth.AddressOf(_account));
        }
        else if (signedIn && GoogleAuth.UsesMailOAuth(draft))
        {
            GoogleStatus.Foreground = Accent;
            GoogleStatus.Text = L.T("Angemeldet als {0}. E-Mail und Google Meet laufen über diese Anmeldung.", GoogleAuth.AddressOf(_account));
        }
        else if (signedIn)
        {
            GoogleStatus.Foreground = Accent;
            GoogleStatus.Text = L.T("Angemeldet als {0}. Google-Meet-Links entstehen automatisch.", GoogleAuth.AddressOf(_account));
        }
        else if (GoogleAuth.IsGoogleAccount(draft))
        {
            GoogleStatus.Foreground = Muted;
            GoogleStatus.Text = L.T("Nicht angemeldet. Sonst startet die Anmeldung beim ersten Google-Meet-Termin von selbst.");
        }
        else
        {
            GoogleStatus.Foreground = Muted;
            GoogleStatus.Text = L.T("Nicht angemeldet – für Google Meet bitte bei Google anmelden.");
        }
    }

    private void UpdateGoogleClientHint()
    {
        // Unlike the Graph setting, this value is trimmed and has no null fallback.
        var server = Program.Settings.Google.ClientId.Trim();
        GoogleClientHint.Text = server.Length > 0
            ? L.T("Leer = Vorgabe aus appsettings.json ({0}).", server)
            : DefaultGoogleClientId.Length > 0
                ? L.T("Leer = Standard-App von WelnoTix.at (empfohlen).")
                : L.T("Leer = Standard-App – in dieser Version ist noch keine hinterlegt, bitte eigenen Client eintragen.");
    }

    /// <summary>Prüft die Google-Felder: eine eigene Client-Id hat die Form „….apps.googleusercontent.com“ und
    /// braucht einen Clientschlüssel (neu eingetragen oder schon gespeichert).</summary>
    private async Task<bool> ValidateGoogleAsync()
    {
        // An empty id means the default client, so there is nothing to check. The suffix check
        // ignores case, and a secret is required only if none is stored yet.
        string clientId = Text(GoogleClientIdBox);
        if (clientId.Length == 0) return true;
        if (!clientId.EndsWith(".apps.googleusercontent.com", StringComparison.OrdinalIgnoreCase))
        {
            await WarnAsync(L.T("Die Google-Client-Id endet auf „.apps.googleusercontent.com“."), GoogleClientIdBox);
            return false;
        }
        if (Text(GoogleSecretBox).Length == 0 && string.IsNullOrEmpty(_account?.GoogleProtectedClientSecret))
        {
            await WarnAsync(L.T("Bitte zur eigenen Client-Id auch den Clientschlüssel eintragen."), GoogleSecretBox);
            return false;
        }
        return true;
    }

    private async Task GoogleLoginAsync()
    {
        if (_account is null) return;

        // A second click while a login runs only cancels it; the finally blocks of the running
        // call then reset the state.
        if (_googleCts is not null)
        {
            // Laufende Anmeldung abbrechen (Button „Anmeldung abbrechen“)
            _googleCts.Cancel();
            return;
        }

        if (!await ValidateGoogleAsync()) return;

        var temp = GoogleDraft();           // Anmeldung mit den jetzt eingetragenen Werten
        var previous = Clone(_account);     // bisherige Anmeldung, falls das Konto gewechselt wird
        var cts = new CancellationTokenSource();
        string? error;
        try
        {
            // Set before the status update, so the button already shows "cancel" and the status
            // shows the browser hint.
            _googleCts = cts;
            UpdateGoogleStatus();

            error = null;
            try
            {
                await GoogleAuth.LoginInteractiveAsync(temp, Program.Settings, Shell.Open, cts.Token);
                // Only the token, address and Gmail grant move to `_account`; its client id is not
                // changed here. `_googleLoginClientId` remembers which client the new token
                // belongs to.
                _account.GoogleProtectedRefreshToken = temp.GoogleProtectedRefreshToken;
                _account.GoogleEmail = temp.GoogleEmail;
                _account.GoogleMailGranted = temp.GoogleMailGranted;
                _googleLoginClientId = temp.GoogleClientId;
                // If a different Google account was chosen, the old sign-in is revoked. The task
                // is discarded, so the window does not wait for it and its outcome is not checked.
                if (GoogleAuth.IsSignedIn(previous) && previous.GoogleEmail != temp.GoogleEmail)
                {
                    _ = GoogleAuth.LogoutAsync(previous);   // anderes Konto: alte Anmeldung widerrufen
                }
            }
            catch (OperationCanceledException ex) { error = cts.IsCancellationRequested ? L.T("Die Anmeldung wurde abgebrochen.") : ex.Message; }
            catch (Exception ex)
            {
                Services.Log.Error("Google-Anmeldung", ex);
                error = L.T("Anmeldung fehlgeschlagen: ") + ex.Message;
            }
            finally { _googleCts = null; }

            // Skipped when the window was closed during the browser login.
            if (IsVisible) UpdateGoogleStatus(error);
        }
        finally { cts.Dispose(); }
    }

    /// <summary>
    /// For non-Harbor accounts only the password controls are made visible and the method returns.
    /// `PasswordHint` is hidden for Harbor but not shown again here.
    /// </summary>
    private void UpdateHarborStatus(string? error = null)
    {
        var harbor = _account is not null && HarborAuth.UsesHarbor(_account);
        PasswordBox.IsVisible = !harbor;
        if (harbor) PasswordHint.IsVisible = false;
        HarborPanel.IsVisible = harbor;
        PasswordCaption.Text = harbor ? L.T("Anmeldung:") : L.T("Kennwort:");
        if (!harbor) return;

        var busy = _harborCts is not null;
        var signedIn = HarborAuth.IsSignedIn(_account!);

        HarborLoginButton.Content = busy ? L.T("Abbrechen")
            : signedIn ? L.T("Erneut anmelden…")
            : L.T("Im Browser anmelden…");
        HarborLogoutButton.IsEnabled = signedIn && !busy;
        // A passed error replaces every other status text.
        HarborStatus.Text = error
            ?? (busy ? L.T("Bitte im Browser bei MySecureHarbor anmelden …")
                : signedIn ? L.T("Angemeldet über MySecureHarbor als {0} – kein Kennwort im Programm gespeichert.", HarborAuth.UserOfAccount(_account!))
                : L.T("Nicht angemeldet. Bitte im Browser bei MySecureHarbor anmelden."));
    }

    /// <summary>
    /// Follows the same pattern as the Google login: a second click cancels, and tokens reach
    /// `_account` only on success. It has no separate validation step and clears `NeedsLogin` when
    /// it succeeds.
    /// </summary>
    private async Task HarborLoginAsync()
    {
        if (_account is null) return;
        if (_harborCts is not null)
        {
            _harborCts.Cancel();
            return;
        }

        var temp = Clone(_account);
        var cts = new CancellationTokenSource();
        string? error;
        try
        {
            _harborCts = cts;
            UpdateHarborStatus();

            error = null;
            try
            {
                await HarborAuth.LoginInteractiveAsync(temp, Shell.Open, cts.Token, Program.Settings);
                _account.HarborProtectedRefreshToken = temp.HarborProtectedRefreshToken;
                _account.HarborTokenUtc = temp.HarborTokenUtc;
                _account.HarborUser = temp.HarborUser;
                _account.NeedsLogin = false;
            }
            catch (OperationCanceledException ex) { error = cts.IsCancellationRequested ? L.T("Die Anmeldung wurde abgebrochen.") : ex.Message; }
            catch (Exception ex)
            {
                Services.Log.Error("MySecureHarbor-Anmeldung", ex);
                error = L.T("Anmeldung fehlgeschlagen: ") + ex.Message;
            }
            finally { _harborCts = null; }

            if (IsVisible) UpdateHarborStatus(error);
        }
        finally { cts.Dispose(); }
    }

    private async Task HarborLogoutAsync()
    {
        if (_account is null || !HarborAuth.IsSignedIn(_account)) return;

        var confirmed = await Dialogs.ConfirmAsync(this, "MySecureHarbor", L.T("Von MySecureHarbor abmelden ({0})?{1}{2}", HarborAuth.UserOfAccount(_account), Environment.NewLine, Environment.NewLine)
            + L.T("Das Konto wird danach erst wieder nach einer neuen Anmeldung im Browser abgeglichen."));
        if (!confirmed) return;

        // Disabled while the logout is awaited; `UpdateHarborStatus` sets it again from the new
        // sign-in state.
        HarborLogoutButton.IsEnabled = false;
        await HarborAuth.LogoutAsync(_account, Program.Settings);
        UpdateHarborStatus();
    }

    private async Task GoogleLogoutAsync()
    {
        if (_account is null || !GoogleAuth.IsSignedIn(_account)) return;

        var confirmed = await Dialogs.ConfirmAsync(this, "Google-Anmeldung",
            L.T("Von Google abmelden ({0})?{1}{2}", GoogleAuth.AddressOf(_account), Environment.NewLine, Environment.NewLine)
            + L.T("Google-Meet-Links für dieses Konto entstehen danach erst wieder nach einer neuen Anmeldung. ")
            + L.T("Bestehende Besprechungslinks bleiben gültig."));
        if (!confirmed) return;

        GoogleLogoutButton.IsEnabled = false;
        await GoogleAuth.LogoutAsync(_account);
        // After the logout the remembered client id matches the form field again.
        _googleLoginClientId = Text(GoogleClientIdBox);
        UpdateGoogleStatus();
    }

    /// <summary>
    /// Unlike the Entra help, this text does not mention the currently entered client; it is copied
    /// only after confirmation.
    /// </summary>
    private async Task GoogleHelpAsync()
    {
        var instructions = string.Join(Environment.NewLine,
            L.T("Normalerweise genügt die Vorgabe (Felder leer lassen). Einen eigenen OAuth-Client braucht es nur,"),
            L.T("wenn Ihre Organisation (Google Workspace) fremde Apps nicht zulässt. So wird er eingerichtet:"),
            string.Empty,
            L.T("• Google Cloud Console (console.cloud.google.com) → Projekt anlegen oder wählen"),
            L.T("• APIs und Dienste → Bibliothek → „Google Meet REST API“ aktivieren"),
            L.T("• OAuth-Zustimmungsbildschirm: Nutzertyp „Intern“ (nur Ihre Organisation) oder „Extern“,"),
            L.T("  Bereiche: openid, email, …/auth/meetings.space.created;"),
            L.T("  bei „Extern“ auf „In Produktion“ stellen (im Testmodus verfällt die Anmeldung nach 7 Tagen)"),
            L.T("• Anmeldedaten → Anmeldedaten erstellen → OAuth-Client-ID → Anwendungstyp „Desktop-App“"),
            string.Empty,
            L.T("Client-Id und Clientschlüssel hier eintragen (oder für alle Benutzer in appsettings.json unter"),
            L.T("Google:ClientId und Google:ClientSecret). Danach bei Google anmelden."));

        if (await Dialogs.ConfirmAsync(this, L.T("Eigener Google-OAuth-Client"),
            instructions + Environment.NewLine + Environment.NewLine + L.T("Text in die Zwischenablage kopieren?")))
        {
            await CopyAsync(instructions);
        }
    }
}
