/*
 * Finds the mail accounts that can host a Google Meet conference and creates a meeting with one of
 * them. When the first attempt reports that a login is required, it falls back to an interactive
 * login and then retries once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Konferenz für Google: die Konten, die dazu angemeldet sind.
/// </summary>
public static class GoogleMeet
{
    public static async Task<List<MailAccount>> AccountsAsync(
        ProfileSession session, AppSettings settings)
    {
        return [.. (await session.Accounts.GetAllAsync().ConfigureAwait(false))
            .Where(a => a.Enabled
                && Sync.GoogleAuth.IsConfigured(a, settings)
                && (Sync.GoogleAuth.IsSignedIn(a) || Sync.GoogleAuth.IsGoogleAccount(a)))
            .OrderBy(a => a.SortOrder)];
    }

    public static async Task<string> CreateAsync(
        ProfileSession session, AppSettings settings, MailAccount account,
        Action<string> openBrowser, Action loginStarted, CancellationToken ct)
    {
        try
        {
            return await Sync.GoogleAuth.CreateMeetingAsync(account, settings, ct);
        }
        catch (Sync.LoginRequiredException)
        {
            loginStarted?.Invoke();
            // The stored copy is reloaded so the login works on the latest saved state; if the
            // account is no longer stored, the passed object is used.
            MailAccount? loaded = await session.Store.GetAsync<MailAccount>(
                Storage.Collections.Accounts, account.Id);
            MailAccount fresh = loaded ?? account;
            await Sync.GoogleAuth.LoginInteractiveAsync(fresh, settings, openBrowser, ct);
            await session.Store.UpsertAsync(Storage.Collections.Accounts, fresh);
            // There is only one retry: a second login-required error from this call is not caught
            // and reaches the caller.
            return await Sync.GoogleAuth.CreateMeetingAsync(fresh, settings, ct);
        }
    }
}
