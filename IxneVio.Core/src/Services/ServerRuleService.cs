using System.Text.Json;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Session;
using WelnoTix.MailClient.IxneVio.Sync;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Regeln, die der Server des Kontos selbst anwendet. Jeder Auftrag geht über den Sync-Besitzer
/// (<see cref="ProfileSession.RunServerRequestAsync"/>), der ihn an den Connector weitergibt.
/// </summary>
public sealed class ServerRuleService
{
    private readonly ProfileSession _session;

    public ServerRuleService(ProfileSession session) => _session = session;

    /// <summary>Verwaltet der Server dieses Kontos Regeln? Nur der Microsoft-365-Connector kennt sie.</summary>
    public static bool IsSupported(MailAccount account) => account.Kind == AccountKind.Microsoft365;

    /// <summary>Die Regeln des Servers.</summary>
    public async Task<List<MailRule>> ListAsync(string accountId)
    {
        var json = await RunAsync(accountId, new ServerRulesRequest { Action = "list" }).ConfigureAwait(false);
        return json.Length == 0 ? new List<MailRule>() : JsonSerializer.Deserialize<List<MailRule>>(json) ?? new List<MailRule>();
    }

    public Task CreateAsync(string accountId, MailRule rule)
        => RunAsync(accountId, new ServerRulesRequest { Action = "create", Rule = rule });

    public Task UpdateAsync(string accountId, MailRule rule)
        => RunAsync(accountId, new ServerRulesRequest { Action = "update", Rule = rule });

    /// <summary>Ändert nur Reihenfolge und/oder Ein/Aus; null lässt den Wert unverändert.</summary>
    public Task PatchAsync(string accountId, string ruleId, int? sequence = null, bool? enabled = null)
        => RunAsync(accountId, new ServerRulesRequest { Action = "patch", RuleId = ruleId, Sequence = sequence, Enabled = enabled });

    public Task DeleteAsync(string accountId, string ruleId)
        => RunAsync(accountId, new ServerRulesRequest { Action = "delete", RuleId = ruleId });

    private async Task<string> RunAsync(string accountId, ServerRulesRequest request)
    {
        var result = await _session.RunServerRequestAsync(new PendingOperation
        {
            AccountId = accountId, Kind = PendingOperationKind.ServerRules,
            Priority = 10, Data = JsonSerializer.Serialize(request)
        }, CancellationToken.None).ConfigureAwait(false);
        // Der Sync-Besitzer meldet Fehler des Servers im Ergebnis statt als Ausnahme.
        if (result.Error.Length > 0)
            throw new InvalidOperationException(result.Error);
        return result.Json;
    }
}
