/*
 * Works out how a mail address can be set up, builds the matching account, and checks the login
 * before the account is returned. FindChoicesAsync turns an address into a list of SetupChoice
 * entries, from the built-in provider table, from parallel network discovery, or as unverified
 * suggestions. CreateAccount turns the chosen entry into a MailAccount. CompleteAsync,
 * TestHarborAsync and RunAsync then fill in servers and test them through the private Test*
 * helpers, which share Apply, Host and Message. Every test turns failures into an AutoSetupResult
 * with a Problem text, but lets cancellation of the caller's token propagate.
 */
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;

using System.Linq;

using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Automatische Konfiguration einer E-Mail-Adresse: Die Servereinstellungen werden aus der Adresse
/// abgeleitet (bekannte Anbieter, automatische Serversuche, Provider-Datenbank), die Anmeldung wird
/// an den erkannten Servern geprüft.
/// </summary>
public static class AccountAutoSetup
{
    /// <summary>
    /// Ermittelt die möglichen Einrichtungswege (IMAP, POP3, Exchange, JMAP …) zu einer Adresse.
    /// </summary>
    public static async System.Threading.Tasks.Task<List<SetupChoice>> FindChoicesAsync(
        string email, AppSettings settings, System.IProgress<string>? progress, System.Threading.CancellationToken ct)
    {
        // The address is trimmed first so that provider detection and every discovery call see the
        // same value as CreateAccount and RunAsync, which trim as well.
        email = email.Trim();
        progress?.Report(L.T("Server werden gesucht …"));
        var known = MailProviderDetector.Detect(email);
        var choices = new List<SetupChoice>();
        // Google sign-in is offered only when settings exist and GoogleAuth reports it as
        // configured. The check uses a blank account, so only app-wide settings can decide it.
        var googleReady = settings is not null
            && WelnoTix.MailClient.IxneVio.Sync.GoogleAuth.IsConfigured(new MailAccount(), settings);

        // Microsoft 365 (Outlook.com)
        if (known.Known && known.ImapHost == "outlook.office365.com")
        {
            // For this host the method returns at once with just the Microsoft 365 and IMAP
            // entries, so no network discovery runs.
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.Microsoft365, Found = true, Detail = "Outlook.com" });
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.Imap, Found = true, Mail = known, Detail = known.ImapHost });
            return choices;
        }

        // Google Mail: Anmeldung mit Google, sofern eingerichtet, daneben IMAP und POP3
        if (known.Known && known.ImapHost == "imap.gmail.com")
        {
            // Without Google configured, Gmail addresses still get IMAP and POP3, and IMAP comes
            // first in the list.
            if (googleReady)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Google, Found = true, Mail = known,
                    Detail = "Gmail" });
            }
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.Imap, Found = true, Mail = known, Detail = known.ImapHost });
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.Pop3, Found = true, Mail = known, Detail = known.Pop3Host ?? string.Empty });
            return choices;
        }

        // Any other provider from the table skips discovery; POP3 is listed only if the table
        // names a POP3 host.
        if (known.Known)
        {
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.Imap, Found = true, Mail = known, Detail = known.ImapHost });
            if (!string.IsNullOrEmpty(known.Pop3Host))
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Pop3, Found = true, Mail = known, Detail = known.Pop3Host! });
            }
            return choices;
        }

        // A linked source lets the three discovery tasks below be cancelled on their own, while
        // the caller's token still cancels them too.
        var autoconfigCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            // The three lookups start here without awaiting, so they run at the same time as the
            // Exchange probe below.
            var autoconfigTask = ServerDiscovery.DiscoverMailAsync(email, autoconfigCts.Token);
            var jmapTask = WelnoTix.MailClient.IxneVio.Sync.Jmap.JmapClient.DiscoverAsync(email, autoconfigCts.Token);
            var harborTask = WelnoTix.MailClient.IxneVio.Sync.HarborAuth.DiscoverAsync(email, autoconfigCts.Token);

            // Unbekannte Adresse: Autodiscover-Dienste am Provider werden abgefragt — nur die
            // Rückmeldung entscheidet über die Auswahl, nicht die Bezeichnung des Dienstes
            var probe = await ExchangeDiscovery.ProbeAsync(email, ct).ConfigureAwait(false);

            // Stays null when the probe finds Microsoft 365 or Google, and also when autoconfig
            // finds nothing. The IMAP/POP3 branch further down treats both cases as "not found".
            MailServerSettings? mail = null;
            if (probe.Microsoft365 || probe.Google)
            {
                // Once the probe has settled on Microsoft 365 or Google, the other lookups are no
                // longer needed and are cancelled.
                autoconfigCts.Cancel();
                // Reading t.Exception in a continuation marks a fault or cancellation of the
                // abandoned task as observed, so it does not surface later as an unobserved task
                // exception.
                autoconfigTask.ContinueWith(t => t.Exception, System.Threading.Tasks.TaskScheduler.Default);
                jmapTask.ContinueWith(t => t.Exception, System.Threading.Tasks.TaskScheduler.Default);
                harborTask.ContinueWith(t => t.Exception, System.Threading.Tasks.TaskScheduler.Default);
            }
            else
            {
                // Only the autoconfig task is awaited here; the Harbor and JMAP tasks are awaited
                // further down, after the probe's early returns.
                mail = await autoconfigTask.ConfigureAwait(false);
            }

            // A Microsoft 365 hit ends the search with a single entry, labelled with the address's
            // domain.
            if (probe.Microsoft365)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Microsoft365, Found = true,
                    Detail = MailProviderDetector.DomainOf(email) });
                return choices;
            }
            if (probe.Google)
            {
                // The probe shows the domain is hosted by Google, so the server data of a plain
                // Gmail address is borrowed for IMAP.
                var google = MailProviderDetector.Detect("x@gmail.com");
                if (googleReady)
                {
                    choices.Add(new SetupChoice { Kind = SetupChoiceKind.Google, Found = true, Mail = google,
                        Detail = "Google Workspace" });
                }
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Imap, Found = true, Mail = google,
                    Detail = google.ImapHost });
                return choices;
            }

            // Harbor: als eigene Verbindungsart über JMAP und über IMAP
            var harbor = await harborTask.ConfigureAwait(false);
            // A Harbor result can yield up to two entries: JMAP when a session URL is present, and
            // IMAP when IMAP data is present.
            if (harbor is not null)
            {
                if (harbor.JmapSessionUrl.Length > 0)
                {
                    choices.Add(new SetupChoice { Kind = SetupChoiceKind.Harbor, Found = true,
                        Harbor = harbor, Url = harbor.JmapSessionUrl, Detail = harbor.Host });
                }
                if (harbor.Imap is not null)
                {
                    choices.Add(new SetupChoice { Kind = SetupChoiceKind.HarborImap, Found = true,
                        Harbor = harbor, Detail = harbor.Imap.Host });
                }
            }

            // The JMAP lookup has been running since the start, so this await usually only
            // collects a result that is already there.
            var jmapUrl = await jmapTask.ConfigureAwait(false);
            if (jmapUrl is not null)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Jmap, Found = true,
                    Url = jmapUrl, Detail = new System.Uri(jmapUrl).Host });
            }
            // The probe signals "no EWS endpoint" with an empty string, not null, so the check is
            // on length.
            if (probe.EwsUrl.Length > 0)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Ews, Found = true,
                    Url = probe.EwsUrl, Detail = new System.Uri(probe.EwsUrl).Host });
            }
            if (probe.EasUrl.Length > 0)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.ActiveSync, Found = true,
                    Url = probe.EasUrl, Detail = new System.Uri(probe.EasUrl).Host });
            }

            // IMAP and POP3 entries confirmed by autoconfig are marked Found.
            if (mail is not null)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Imap, Found = true, Mail = mail, Detail = mail.ImapHost });
                if (!string.IsNullOrEmpty(mail.Pop3Host))
                {
                    choices.Add(new SetupChoice { Kind = SetupChoiceKind.Pop3, Found = true, Mail = mail, Detail = mail.Pop3Host! });
                }
            }
            else
            {
                // Without autoconfig data, the detector's result for the unknown address is
                // offered for IMAP and POP3 without Found and labelled as guessed.
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Imap, Mail = known,
                    Detail = L.T("{0} (vermutet)", known.ImapHost) });
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Pop3, Mail = known,
                    Detail = L.T("{0} (vermutet)", known.Pop3Host ?? string.Empty) });
            }
            // Noch ohne Ermittlung: Exchange/JMAP werden zwar angeboten — aber es steht nicht fest,
            // ob die Domain überhaupt so einen Dienst bietet.
            if (probe.EwsUrl.Length == 0)
            {
                // EWS and ActiveSync stay selectable without a URL; CompleteAsync then runs
                // authenticated Autodiscover with the entered password.
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Ews, Detail = L.T("Adresse per Autodiscover") });
            }
            if (probe.EasUrl.Length == 0)
            {
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.ActiveSync, Detail = L.T("Adresse per Autodiscover") });
            }

            // With no URL, CreateAccount leaves IncomingHost empty and TestJmapAsync tries common
            // host names of the domain.
            if (jmapUrl is null)
            {
                // löst sich beim ersten Anmelden auf: gefunden oder vollständig ausgeschlossen
                choices.Add(new SetupChoice { Kind = SetupChoiceKind.Jmap, Detail = L.T("Adresse wird gesucht") });
            }

            // Microsoft 365 is still offered, not found, for domains the anonymous probe did not
            // recognise.
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.Microsoft365 });

            // CalDAV has no URL here; TestDavAsync looks for the server only after the user picks
            // this entry.
            choices.Add(new SetupChoice { Kind = SetupChoiceKind.CalDav, Detail = L.T("Adresse wird gesucht") });

            // Gefundenes zuerst
            return [.. choices.OrderBy(c => c.Found ? 0 : 1)];
        }
        finally
        {
            // Disposing here covers every exit from the try block, including the early Microsoft
            // 365 and Google returns and any exception from the probe.
            autoconfigCts.Dispose();
        }
    }

    /// <summary>Erstellt das Konto für die gewählte Einrichtungsart.</summary>
    public static MailAccount CreateAccount(SetupChoice choice, string name, string email, string harborClientId = "", string accountName = "")
    {
        // Account name falls back to the address when accountName is blank. The ports and security
        // set below are defaults that Apply replaces whenever the choice carries server data.
        email = email.Trim();
        var account = new MailAccount
        {
            Kind = choice.AccountKind,
            Name = accountName.Trim().Length > 0 ? accountName.Trim() : email,
            SenderName = name.Trim(),
            EmailAddress = email,
            UserName = email,
            IncomingPort = choice.Kind == SetupChoiceKind.Pop3 ? 995 : 993,
            IncomingSecurity = ConnectionSecurity.SslTls,
            SmtpPort = 587,
            SmtpSecurity = ConnectionSecurity.StartTls,
        };
        // Apply takes the POP3 host, port and security only for POP3 choices whose data actually
        // names a POP3 host.
        if (choice.Mail is not null)
        {
            Apply(account, choice.Mail, choice.Kind == SetupChoiceKind.Pop3);
        }
        if (choice.Kind == SetupChoiceKind.Google)
        {
            account.GoogleMailOAuth = true;
        }
        // For these kinds the discovered endpoint URL becomes the incoming host. An entry without
        // a URL leaves it for CompleteAsync or TestJmapAsync to fill in.
        if (choice.Kind is SetupChoiceKind.Ews or SetupChoiceKind.ActiveSync or SetupChoiceKind.Jmap)
        {
            account.IncomingHost = choice.Url;
        }
        // Harbor choices are finished by HarborAuth, told whether to use the IMAP variant and
        // given the client id passed in by the caller.
        if (choice is not null && choice.IsHarbor && choice.Harbor is { } harbor)
        {
            WelnoTix.MailClient.IxneVio.Sync.HarborAuth.Configure(account, harbor,
                choice.Kind == SetupChoiceKind.HarborImap, harborClientId);
        }
        return account;
    }

    /// <summary>
    /// Prüft die Anmeldung an den Servern eines Harbor-Kontos.
    /// </summary>
    public static async System.Threading.Tasks.Task<AutoSetupResult> TestHarborAsync(
        MailAccount account, WelnoTix.MailClient.IxneVio.Sync.OAuthContext oauth,
        System.IProgress<string>? progress, System.Threading.CancellationToken ct)
    {
        // A Harbor-specific user name, if one was set, replaces the address as login name for both
        // tests below.
        if (account.HarborUser.Length > 0)
        {
            account.UserName = account.HarborUser;
        }
        // Host strips the scheme and path, so the message shows a bare server name even when
        // IncomingHost is a URL.
        progress?.Report(L.T("Anmeldung am Server {0} …", Host(account.IncomingHost)));
        try
        {
            // Harbor accounts log in with an empty password and the OAuth context. JMAP accounts
            // get one test; all others get IMAP and, if an outgoing host is set, SMTP.
            if (account.Kind == AccountKind.Jmap)
            {
                await WelnoTix.MailClient.IxneVio.Sync.Jmap.JmapConnector.TestAsync(
                    account, string.Empty, ct, oauth).ConfigureAwait(false);
            }
            else
            {
                using (var client = await WelnoTix.MailClient.IxneVio.Sync.ImapConnector.ConnectAsync(
                    account, account.UserName, string.Empty, ct, oauth).ConfigureAwait(false))
                {
                    // A clean logout after connecting confirms the session; the client is disposed
                    // when the using block ends.
                    await client.DisconnectAsync(true, ct).ConfigureAwait(false);
                }

                if (account.SmtpHost.Length > 0)
                {
                    progress?.Report(L.T("Anmeldung am Postausgangsserver …"));
                    await WelnoTix.MailClient.IxneVio.Sync.SmtpSender.TestAsync(
                        account, account.UserName, string.Empty, ct, oauth.Settings).ConfigureAwait(false);
                }
            }
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
            // Any failure, whether of IMAP or SMTP, is reported against the incoming host.
            // Cancellation caused by ct is not caught and propagates to the caller.
            return new AutoSetupResult
            {
                Account = account,
                Problem = L.T("Server {0}: {1}", Host(account.IncomingHost), Message(ex)),
            };
        }
        return new AutoSetupResult { Account = account, Complete = true };
    }

    /// <summary>Richtet ein IMAP-, POP3-, Exchange- oder JMAP-Konto ein und prüft die Anmeldung.</summary>
    public static async System.Threading.Tasks.Task<AutoSetupResult> CompleteAsync(
        SetupChoice choice, string name, string email, string user, string password,
        AppSettings settings, System.IProgress<string>? progress, System.Threading.CancellationToken ct,
        string accountName = "")
    {
        // Unlike RunAsync, this path trusts the user's choice and does not check that the address
        // has a dotted domain.
        var account = CreateAccount(choice, name, email, accountName: accountName);
        // A non-blank user name from the form wins over both the address and any user name from
        // the server data.
        if (user.Trim().Length > 0)
        {
            account.UserName = user.Trim();
        }
        // Only the protected form of the password is stored on the account; the plain password is
        // passed to each test directly.
        account.ProtectedPassword = SecretProtector.Protect(password);

        // IMAP and POP3 reuse TestMailAsync, which appends the provider note to an inbox error.
        if (choice.Kind is SetupChoiceKind.Imap or SetupChoiceKind.Pop3)
        {
            return await TestMailAsync(account, choice.Kind == SetupChoiceKind.Pop3,
                choice.Mail?.Note ?? string.Empty, password, settings, progress, ct).ConfigureAwait(false);
        }
        if (choice.Kind == SetupChoiceKind.CalDav)
        {
            return await TestDavAsync(account, password, progress, ct).ConfigureAwait(false);
        }
        if (choice.Kind == SetupChoiceKind.Jmap)
        {
            return await TestJmapAsync(account, password, progress, ct).ConfigureAwait(false);
        }

        // Every kind not handled above, including EWS and ActiveSync, reaches the Autodiscover
        // step.
        progress?.Report(L.T("Exchange-Server werden gesucht (Autodiscover) …"));
        ExchangeEndpoints? endpoints = null;
        try
        {
            // Discovery errors are swallowed on purpose; the URL from the chosen entry, if any, is
            // still in IncomingHost as a fallback.
            endpoints = await ExchangeDiscovery.AutodiscoverAsync(
                account.EmailAddress, account.UserName, password, false, ct).ConfigureAwait(false);
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
        }

        // The ActiveSync URL is used for every kind except EWS. A non-empty discovered URL
        // replaces the one from the choice.
        var url = choice.Kind == SetupChoiceKind.Ews ? endpoints?.EwsUrl : endpoints?.EasUrl;
        if (!string.IsNullOrEmpty(url))
        {
            account.IncomingHost = url;
        }
        // Neither the choice nor Autodiscover supplied a server, so no login can be tried.
        if (account.IncomingHost.Length == 0)
        {
            return new AutoSetupResult
            {
                Account = account,
                Problem = L.T("Autodiscover hat keinen Server gefunden."),
            };
        }

        progress?.Report(L.T("Anmeldung am Server {0} …", Host(account.IncomingHost)));
        try
        {
            // Only EWS goes to the EWS connector; any other kind that gets this far is tested as
            // ActiveSync.
            if (choice.Kind == SetupChoiceKind.Ews)
            {
                await WelnoTix.MailClient.IxneVio.Sync.Ews.EwsConnector.TestAsync(
                    account, password, ct).ConfigureAwait(false);
            }
            else
            {
                await WelnoTix.MailClient.IxneVio.Sync.ActiveSync.ActiveSyncConnector.TestAsync(
                    account, password, ct).ConfigureAwait(false);
            }
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
            return new AutoSetupResult
            {
                Account = account,
                Problem = L.T("Server {0}: {1}", Host(account.IncomingHost), Message(ex)),
            };
        }
        return new AutoSetupResult { Account = account, Complete = true };
    }

    /// <summary>Richtet ein JMAP-Konto ein — das HTTP-Postfach und den DAV-Server des Anbieters.</summary>
    private static async System.Threading.Tasks.Task<AutoSetupResult> TestJmapAsync(
        MailAccount account, string password, System.IProgress<string>? progress,
        System.Threading.CancellationToken ct)
    {
        // With no known address, three hosts are tried in order, e.g. for "example.org":
        // "example.org", "mail.example.org", "jmap.example.org".
        var domain = MailProviderDetector.DomainOf(account.EmailAddress);
        // Ohne bekannte Adresse werden verbreitete Dienstnamen der Domain probiert.
        var hosts = account.IncomingHost.Length > 0
            ? new List<string> { account.IncomingHost }
            : new List<string> { domain, "mail." + domain, "jmap." + domain };

        System.Exception? error = null;
        // IncomingHost is overwritten on each try, so after a success it holds the host that
        // worked.
        foreach (var candidate in hosts)
        {
            account.IncomingHost = candidate;
            progress?.Report(L.T("Anmeldung am Server {0} …", Host(candidate)));
            try
            {
                await WelnoTix.MailClient.IxneVio.Sync.Jmap.JmapConnector.TestAsync(
                    account, password, ct).ConfigureAwait(false);
                // A later success clears errors from earlier hosts.
                error = null;
                break;
            }
            catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
            {
                // Only the first error is kept; it is usually more telling than the ones from the
                // guessed hosts after it.
                error ??= ex;
                if (ex is WelnoTix.MailClient.IxneVio.Sync.LoginRequiredException)
                {
                    // nicht am Pfad liegt der Fehler, sondern in den Zugangsdaten — ein anderer
                    // Host ginge auch nicht anders
                    error = ex;
                    break;
                }
            }
        }
        // No host accepted the login, so DAV discovery is skipped.
        if (error is not null)
        {
            return new AutoSetupResult { Account = account, Problem = L.T("Server {0}: {1}", Host(account.IncomingHost), Message(error)) };
        }

        // Kalender, Kontakte und Aufgaben des Anbieters — nicht fatal, wenn nichts gefunden wird
        progress?.Report(L.T("Kalender und Kontakte werden gesucht …"));
        // Leaving dav null while davUrl is set tells the caller that a DAV server was found but
        // its login failed. An empty davUrl means none was found.
        MailAccount? dav = null;
        var davUrl = string.Empty;
        try
        {
            // The JMAP host's name is passed as a hint, so the search can also look at the same
            // server.
            var endpoint = await ServerDiscovery.DiscoverDavAsync(account.EmailAddress, Host(account.IncomingHost), ct).ConfigureAwait(false);
            if (endpoint is not null)
            {
                davUrl = endpoint.Url;
                var candidate = AccountService.CreateDavCompanion(account, endpoint.Url);
                await WelnoTix.MailClient.IxneVio.Sync.DavConnector.TestAsync(candidate, password, ct).ConfigureAwait(false);
                dav = candidate;
            }
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
        }

        return new AutoSetupResult { Account = account, DavAccount = dav, DavUrl = davUrl, Complete = true };
    }

    /// <summary>Sucht den DAV-Server und richtet ein CalDAV/CardDAV-Konto ein.</summary>
    private static async System.Threading.Tasks.Task<AutoSetupResult> TestDavAsync(
        MailAccount account, string password, System.IProgress<string>? progress, System.Threading.CancellationToken ct)
    {
        progress?.Report(L.T("Kalender und Kontakte werden gesucht …"));
        // Here the search gets only the address, with no host hint, unlike the JMAP and mail
        // paths.
        var endpoint = await ServerDiscovery.DiscoverDavAsync(account.EmailAddress, ct: ct).ConfigureAwait(false);
        // Nothing is tested when no DAV service turns up; the result carries only a problem text.
        if (endpoint is null)
        {
            return new AutoSetupResult
            {
                Account = account,
                Problem = L.T("Für „{0}“ wurde kein CalDAV/CardDAV-Dienst gefunden.", MailProviderDetector.DomainOf(account.EmailAddress)),
            };
        }
        account.IncomingHost = endpoint.Url;
        progress?.Report(L.T("Anmeldung am Server {0} …", Host(endpoint.Url)));
        try
        {
            await WelnoTix.MailClient.IxneVio.Sync.DavConnector.TestAsync(account, password, ct).ConfigureAwait(false);
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
            // DavUrl is set on failure too, so the caller still sees which server refused the
            // login.
            return new AutoSetupResult { Account = account, DavUrl = endpoint.Url, Problem = L.T("Server {0}: {1}", Host(endpoint.Url), Message(ex)) };
        }
        return new AutoSetupResult { Account = account, DavUrl = endpoint.Url, Complete = true };
    }

    /// <summary>Hostname einer Server-Adresse (Schema und Pfad entfernt).</summary>
    private static string Host(string url)
    {
        return System.Uri.TryCreate(url.Contains("://") ? url : "https://" + url, UriKind.Absolute, out var u)
            ? u.Host : url;
    }

    /// <summary>Richtet ein Konto aus einer E-Mail-Adresse ein und prüft die Anmeldung.</summary>
    public static async System.Threading.Tasks.Task<AutoSetupResult> RunAsync(
        string name, string email, string password, AppSettings settings,
        System.IProgress<string>? progress, System.Threading.CancellationToken ct)
    {
        // The Name field below falls back to the address when no display name is given.
        email = email.Trim();
        var account = new MailAccount
        {
            Kind = AccountKind.Imap,
            Name = name.Trim().Length > 0 ? name.Trim() : email,
            SenderName = name.Trim(),
            EmailAddress = email,
            UserName = email,
            ProtectedPassword = SecretProtector.Protect(password),
            IncomingPort = 993,
            IncomingSecurity = ConnectionSecurity.SslTls,
            SmtpPort = 587,
            SmtpSecurity = ConnectionSecurity.StartTls,
        };

        // Rejects addresses with no domain or a domain without a dot, e.g. "user@localhost",
        // before any network lookup.
        var domain = MailProviderDetector.DomainOf(email);
        if (domain.Length == 0 || !domain.Contains('.'))
        {
            return new AutoSetupResult { Account = account, Problem = L.T("Bitte eine gültige E-Mail-Adresse eingeben.") };
        }

        progress?.Report(L.T("Server werden gesucht …"));
        var detected = MailProviderDetector.Detect(email);
        // Provider table first, network autoconfig only for unknown domains.
        if (!detected.Known)
        {
            var discovered = await ServerDiscovery.DiscoverMailAsync(email, ct).ConfigureAwait(false);
            if (discovered is null)
            {
                // The guessed settings are put on the account anyway, so the returned account
                // already holds a starting point for manual entry.
                Apply(account, detected);
                return new AutoSetupResult
                {
                    Account = account,
                    Problem = L.T("Für „{0}“ wurden die Servereinstellungen nicht gefunden.", domain),
                };
            }
            detected = discovered;
        }
        Apply(account, detected);

        // RunAsync always tests IMAP, never POP3.
        return await TestMailAsync(account, false, detected.Note, password, settings, progress, ct).ConfigureAwait(false);
    }

    /// <summary>Prüft Posteingang (IMAP oder POP3) und Postausgang, danach DAV am selben Server.</summary>
    private static async System.Threading.Tasks.Task<AutoSetupResult> TestMailAsync(
        MailAccount account, bool pop3, string note, string password, AppSettings settings,
        System.IProgress<string>? progress, System.Threading.CancellationToken ct)
    {
        // UserName may already have been replaced by a user name from the server data or by the
        // form's user field.
        var user = account.UserName;
        progress?.Report(L.T("Anmeldung am Posteingangsserver …"));
        try
        {
            if (pop3)
            {
                // POP3 has no connector of its own here. The client is built directly, with the
                // certificate handling and security mapping from SmtpSender, and disposed at the
                // end of the block.
                using var pop = new Pop3Client();
                WelnoTix.MailClient.IxneVio.Sync.SmtpSender.ConfigureCertificates(pop, account);
                await pop.ConnectAsync(account.IncomingHost, account.IncomingPort,
                    WelnoTix.MailClient.IxneVio.Sync.SmtpSender.Map(account.IncomingSecurity, account.IncomingPort), ct).ConfigureAwait(false);
                await pop.AuthenticateAsync(user, password, ct).ConfigureAwait(false);
                await pop.DisconnectAsync(true, ct).ConfigureAwait(false);
            }
            else
            {
                using var client = await WelnoTix.MailClient.IxneVio.Sync.ImapConnector.ConnectAsync(
                    account, user, password, ct, settings).ConfigureAwait(false);
                await client.DisconnectAsync(true, ct).ConfigureAwait(false);
            }
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
            // The provider's note, if any, follows the error after a blank line, e.g. a hint that
            // an app password is needed.
            return new AutoSetupResult
            {
                Account = account,
                Problem = L.T("Posteingangsserver {0}:{1}: {2}", account.IncomingHost, account.IncomingPort, Message(ex))
                    + (note.Length > 0 ? Environment.NewLine + Environment.NewLine + note : string.Empty),
                DavUrl = string.Empty,
            };
        }

        // The outgoing test runs only after the incoming login worked, so a failure message names
        // exactly one server.
        progress?.Report(L.T("Anmeldung am Postausgangsserver …"));
        try
        {
            await WelnoTix.MailClient.IxneVio.Sync.SmtpSender.TestAsync(
                account, user, password, ct, settings).ConfigureAwait(false);
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
            return new AutoSetupResult
            {
                Account = account,
                Problem = L.T("Postausgangsserver {0}:{1}: {2}", account.SmtpHost, account.SmtpPort, Message(ex)),
            };
        }

        // DAV lookup runs only once both mail logins succeeded, and a failure here does not stop
        // the setup.
        progress?.Report(L.T("Kalender und Kontakte werden gesucht …"));
        MailAccount? dav = null;
        var davUrl = string.Empty;
        try
        {
            // The incoming mail host is passed as a hint, so DAV can be looked for on the same
            // server.
            var endpoint = await ServerDiscovery.DiscoverDavAsync(account.EmailAddress, account.IncomingHost, ct).ConfigureAwait(false);
            if (endpoint is not null)
            {
                davUrl = endpoint.Url;
                var candidate = AccountService.CreateDavCompanion(account, endpoint.Url);
                await WelnoTix.MailClient.IxneVio.Sync.DavConnector.TestAsync(candidate, password, ct).ConfigureAwait(false);
                dav = candidate;
            }
        }
        catch (System.Exception ex) when (!(ex is System.OperationCanceledException && ct.IsCancellationRequested))
        {
        }

        return new AutoSetupResult { Account = account, DavAccount = dav, DavUrl = davUrl, Complete = true };
    }

    /// <summary>
    /// Nimmt die ermittelten Serverdaten in das Konto auf. Bei <paramref name="pop3"/> werden die
    /// POP3-Werte verwendet, sofern der Server sie einträgt.
    /// </summary>
    private static void Apply(MailAccount account, MailServerSettings s, bool pop3 = false)
    {
        // Each of the three incoming fields falls back to the IMAP value when no POP3 host is
        // given, even for a POP3 account. Host, port and security therefore always come from the
        // same protocol.
        account.IncomingHost = pop3 && !string.IsNullOrEmpty(s.Pop3Host) ? s.Pop3Host! : s.ImapHost;
        account.IncomingPort = pop3 && !string.IsNullOrEmpty(s.Pop3Host) ? s.Pop3Port : s.ImapPort;
        account.IncomingSecurity = pop3 && !string.IsNullOrEmpty(s.Pop3Host) ? s.Pop3Security : s.ImapSecurity;
        account.SmtpHost = s.SmtpHost;
        account.SmtpPort = s.SmtpPort;
        account.SmtpSecurity = s.SmtpSecurity;
        // Outgoing mail is always set to log in with the incoming credentials, which is what
        // TestMailAsync then checks through SmtpSender.
        account.SmtpRequiresAuthentication = true;
        account.SmtpUseIncomingCredentials = true;
        // An empty user name in the server data keeps the login name the account already has.
        if (s.UserName.Length > 0)
        {
            account.UserName = s.UserName;
        }
    }

    /// <summary>
    /// All problem texts in this class use this one error description.
    /// </summary>
    private static string Message(System.Exception ex) => ErrorText.Describe(ex);
}
