/*
 * Checks that the mailbox Graph reports for the signed-in user belongs to the account in the sync
 * context. The user's mail, principal name and smtp proxy addresses form a case-insensitive set.
 * If neither the account's address nor its aliases appear in it, another enabled Microsoft 365
 * account matching the set causes an exception naming both addresses.
 */
using System.Text.Json;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Storage;
using static WelnoTix.Localization.L;

namespace WelnoTix.MailClient.IxneVio.Sync;

public sealed partial class GraphConnector : IAccountConnector, IAsyncDisposable
{
    private static async Task CheckMailboxIdentityAsync(GraphHttp http, SyncContext ctx, CancellationToken ct)
    {
        // An account with no address skips the check before any request is made.
        if (ctx.Account.EmailAddress.Length == 0) return;
        MailAccount account = ctx.Account;
        HashSet<string> identities;
        try
        {
            using JsonDocument doc = await http.GetAsync("/me?$select=mail,userPrincipalName,proxyAddresses", ct).ConfigureAwait(false);
            identities = new(StringComparer.OrdinalIgnoreCase);
            foreach (string p in new[] { "mail", "userPrincipalName" })
                if (doc.RootElement.TryGetProperty(p, out JsonElement v) && v.ValueKind == JsonValueKind.String)
                    identities.Add((v.GetString() ?? string.Empty).Trim());
            if (doc.RootElement.TryGetProperty("proxyAddresses", out JsonElement prox) && prox.ValueKind == JsonValueKind.Array)
                foreach (JsonElement e in prox.EnumerateArray())
                {
                    string? s = e.GetString();
                    // Only smtp: entries count, and the five-character prefix is cut, so
                    // "SMTP:name" gives "name".
                    if (s != null && s.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase)) identities.Add(s.Substring(5).Trim());
                }
        }
        catch (Exception ex) when (ex is GraphException or HttpRequestException) { return; }
        // Drops blanks left by null or whitespace-only values.
        identities.Remove(string.Empty);
        bool MatchesIdentity(MailAccount a) => identities.Contains(a.EmailAddress) || a.Aliases.Any(s => identities.Contains(s.Trim()));
        // When no identity is reported there is nothing to compare, so there is no error.
        if (identities.Count == 0) return;
        if (MatchesIdentity(account)) return;
        List<MailAccount> all = await ctx.Store.GetAccountsAsync().ConfigureAwait(false);
        MailAccount? clash = all.FirstOrDefault(a => a.Id != account.Id && a.Enabled && a.Kind == AccountKind.Microsoft365 && a.EmailAddress.Length > 0
            && MatchesIdentity(a));
        if (clash != null) throw new InvalidOperationException(T("Das Konto „{0}“ ist mit dem Postfach von „{1}“ angemeldet und würde dessen Nachrichten und Termine doppelt anlegen. Bitte das Konto neu anmelden, im Microsoft-Fenster mit dem richtigen Benutzer ({0}).", account.EmailAddress, clash.EmailAddress));
    }
}
