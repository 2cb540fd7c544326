/*
 * Signs a mail account in again after asking the user, choosing one path by account type:
 * Microsoft 365, MySecureHarbor, Google mail sign-in, or a typed password. PromptAsync reloads the
 * account, stops early when the secret protector is unavailable, then tries the branches in a
 * fixed order. It saves the account through the session just before each true result; every false
 * result returns without saving. SetPassword encrypts a typed password and may reuse it for the
 * outgoing server.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Profiles;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>

/// Die erneute Anmeldung an einem Konto: je nach Kontoart bei Microsoft 365, bei MySecureHarbor oder

/// bei Google, sonst mit einem abgefragten Kennwort.</summary>

public sealed class LoginFlow

{

    private readonly ProfileSession _session;

    private readonly AppSettings _settings;

    private readonly ILoginPrompts _prompts;



    public LoginFlow(ProfileSession session, AppSettings settings, ILoginPrompts prompts)

    {

        (_session, _settings, _prompts) = (session, settings, prompts);

    }



    /// <summary>Ob die Anmeldung getätigt wurde.</summary>

    public async Task<bool> PromptAsync(MailAccount account, string reason)

    {

        // Reloads the stored copy, or falls back to the passed object when none is found; all
        // later changes and the save go to this copy, not necessarily to the caller's object.
        MailAccount fresh = await _session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id) ?? account;

        string caption = L.T("Anmeldung erforderlich – ") + fresh.DisplayName;

        // Checked before every branch, so Microsoft, MySecureHarbor and Google accounts are
        // refused as well, and nothing is saved.
        if (!SecretProtector.IsAvailable)

        {

            // Eine neu eingegebene Anmeldung ließe sich nicht verschlüsselt ablegen.

            Log.Error($"Anmeldung von {fresh.DisplayName}: der Schlüssel für die gespeicherten Kennwörter fehlt – keine Kennwortabfrage.");

            await _prompts.WarnAsync(caption, L.T("Der Schlüsselbund mit dem Schlüssel für die gespeicherten Kennwörter ist zurzeit nicht erreichbar, deshalb lassen sie sich nicht entschlüsseln. Die Kennwörter bleiben gespeichert – bitte IxneVio beenden und neu starten."));

            return false;

        }

        // The checks run in order, so an account matching more than one test takes the first
        // branch that matches.
        if (fresh.Kind == AccountKind.Microsoft365)

        {

            if (!await _prompts.ConfirmAsync(caption, L.T("{0}{1}{2}Jetzt bei Microsoft 365 anmelden?", reason, Environment.NewLine, Environment.NewLine)))

                return false;

            // Only consent-required errors are caught; they lead to the admin consent prompt and a
            // false result without saving, while other exceptions propagate to the caller.
            try { await GraphAuth.LoginInteractiveAsync(fresh, _settings, _prompts.LoginParent, CancellationToken.None); }

            catch (Exception ex) when (GraphAuth.IsConsentRequired(ex))

            {

                await _prompts.ShowAdminConsentAsync(fresh);

                return false;

            }

            await _session.Accounts.UpdateAsync(fresh);

            return true;

        }

        if (HarborAuth.UsesHarbor(fresh))

        {

            if (!await _prompts.ConfirmAsync(caption, L.T("{0}{1}{2}Jetzt im Browser bei MySecureHarbor anmelden?", reason, Environment.NewLine, Environment.NewLine)))

                return false;

            // No exception is caught here, so a failed browser login propagates and the account is
            // not saved.
            await HarborAuth.LoginInteractiveAsync(fresh, _prompts.OpenBrowser, CancellationToken.None, _settings);

            await _session.Accounts.UpdateAsync(fresh);

            return true;

        }

        if (GoogleAuth.UsesMailOAuth(fresh))

        {

            if (!await _prompts.ConfirmAsync(caption, L.T("{0}{1}{2}Jetzt bei Google anmelden?", reason, Environment.NewLine, Environment.NewLine)))

                return false;

            await GoogleAuth.LoginInteractiveAsync(fresh, _settings, _prompts.OpenBrowser, CancellationToken.None);

            // The flag is read after the login call returns; if it is false, the warning is shown
            // and nothing is saved.
            if (!fresh.GoogleMailGranted)

            {

                await _prompts.WarnAsync(fresh.DisplayName,

                    L.T("Der Zugriff auf das Postfach wurde bei Google nicht bestätigt. Bitte erneut anmelden und den Zugriff auf Gmail zulassen."));

                return false;

            }

            await _session.Accounts.UpdateAsync(fresh);

            return true;

        }

        // A null result means the prompt was cancelled; any other string, even an empty one, is
        // encrypted and saved.
        string typed = await _prompts.AskPasswordAsync(fresh, reason);

        if (typed == null) return false;

        SetPassword(fresh, typed);

        await _session.Accounts.UpdateAsync(fresh);

        return true;

    }



    /// <summary>

    /// Das Kennwort verschlüsselt ablegen. Hat der Ausgangsserver eigene Zugangsdaten, aber noch kein

    /// Kennwort, bekommt er dasselbe.

    /// </summary>

    public static void SetPassword(MailAccount account, string password)

    {

        // Example: SmtpUseIncomingCredentials is false and the outgoing password decrypts to
        // empty, so it receives the same encrypted value; an existing outgoing password is kept.
        account.ProtectedPassword = SecretProtector.Protect(password);

        if (!account.SmtpUseIncomingCredentials && string.IsNullOrEmpty(SecretProtector.Unprotect(account.SmtpProtectedPassword)))

            account.SmtpProtectedPassword = account.ProtectedPassword;

    }

}
