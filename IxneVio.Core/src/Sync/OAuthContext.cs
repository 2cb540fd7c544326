using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Sync;

/// <summary>
/// Everything an OAuth provider needs from the running profile:
/// the settings and — for Harbor — the functions that load and
/// persist account data. Built from a <see cref="SyncContext"/> during sync and from a
/// <see cref="ProfileSession"/> elsewhere.
/// </summary>
public sealed class OAuthContext
{
    public AppSettings Settings { get; init; } = null!;

    /// <summary>Loads the current account data.</summary>
    public Func<string, Task<MailAccount>>? LoadAccount { get; init; }

    /// <summary>
    /// Writes token data back into the live profile data — but only if someone else has not
    /// already written something newer there in the meantime.
    /// </summary>
    public Func<MailAccount, Task>? SaveTokens { get; init; }

    /// <summary>
    /// Settings only: LoadAccount and SaveTokens stay null, so a provider can neither reload the
    /// account nor persist refreshed tokens.
    /// </summary>
    public static OAuthContext Of(AppSettings settings) => new() { Settings = settings };

    /// <summary>Context for everything around a profile that is running (account dialogs, rules, …).</summary>
    public static OAuthContext Of(ProfileSession session) => new()
    {
        Settings = session.Settings,
        LoadAccount = id => session.Store.GetAsync<MailAccount>(Collections.Accounts, id),
        SaveTokens = async account =>
        {
            // Rereads the stored record and copies only the token fields, so changes others made
            // to the other fields meanwhile are kept.
            var live = await session.Store.GetAsync<MailAccount>(Collections.Accounts, account.Id).ConfigureAwait(false);
            // A deleted account is not recreated, and an equal or newer timestamp wins, so an
            // older refresh never overwrites a newer token.
            if (live is null || live.HarborTokenUtc >= account.HarborTokenUtc)
                return;
            live.HarborProtectedRefreshToken = account.HarborProtectedRefreshToken;
            live.HarborTokenUtc = account.HarborTokenUtc;
            live.HarborUser = account.HarborUser;
            await session.Store.UpsertAsync(Collections.Accounts, live).ConfigureAwait(false);
        }
    };

    /// <summary>
    /// Sync uses the same session-backed load and save as the dialogs.
    /// </summary>
    public static OAuthContext Of(SyncContext ctx) => Of(ctx.Session);
}
